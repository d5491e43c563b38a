/*
 * Builds the empty-state view of a list page: an image chosen by menu category and a localized
 * message, sometimes followed by an inline button. Each constructor only records flags and a
 * category and subscribes to the language event; the content is built on Loaded and rebuilt on
 * each language change. CreateNoDataTips resets _ret and runs MatchNoDataImage, which sets the
 * image and may raise _ret. MatchNoDataItemName then turns the category into the noun used in the
 * title, and a TextBlock is assembled into noDataBorder. The download-video and hidden-photo modes
 * show a single resource string instead.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView.Dialog;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// Interaction logic for NoDataControl.xaml
    /// </summary>
    public partial class NoDataControl : UserControl
    {
        /// <summary>
        /// Three states. Null adds no subtitle and no button. Any value appends the noData_subTitle
        /// sentence to the title, except in the Arabic _ret case and the Android iBooks case. True
        /// also adds a button that opens NoDataDialogWindow, unless _isAddData is set.
        /// </summary>
        private bool? _isMoveToIOS = null;
        /// <summary>
        /// When true, the message ends in a comma (except for zh and ar cultures) and is followed
        /// by a button showing NO_DATA_TITLE_2, or NO_DATA_TITLE_3 for Backups. UpdateNoDataView
        /// clears it.
        /// </summary>
        private bool _isAddData = false;
        /// <summary>
        /// Stays false until UpdateNoDataView sets it. It then selects iTunesMusicImg and
        /// NoDataMoviesImg over the generic images for non-Android Music, CloudMusic, VoiceMemos
        /// and Movies.
        /// </summary>
        private bool _isiTunes = false;
        /// <summary>
        /// The noun formatted into the title. A constructor value reaches the text only while
        /// _itemCategory is None, because CreateNoDataTips otherwise overwrites it through
        /// MatchNoDataItemName. The download-video page shows it verbatim as the whole message.
        /// </summary>
        private string _noDataType = "";
        /// <summary>
        /// Reset to false at the start of each build and set true by MatchNoDataImage for
        /// PhotoBursts, Podcasts and iTunesU. Only the Arabic branch reads it: it picks
        /// NO_DATA_TITLE_1_1 when _isMoveToIOS is null, or drops the subtitle when _isMoveToIOS has
        /// a value.
        /// </summary>
        private bool _ret = false ;
        /// <summary>
        /// Bound to the add button only when non-null; otherwise that button is shown without a
        /// command.
        /// </summary>
        private ICommand _addCommand = null;
        /// <summary>
        /// None skips both image and noun matching, which leaves NoDataImg's source unchanged and
        /// keeps the constructor's _noDataType.
        /// </summary>
        private MenuItemCategory _itemCategory = MenuItemCategory.None;
        /// <summary>
        /// Stored by UpdateNoDataView and passed back to it when the language changes.
        /// </summary>
        private int _itemKind = 0;
        /// <summary>
        /// Set only by the category-only constructor. It routes both Loaded and language changes to
        /// CreateDownLoadVideoNoDataTips.
        /// </summary>
        private bool isDownLoadVideoPage = false;
        /// <summary>
        /// Read only for MyAlbums, where true selects MenuItem_id_77 as the noun.
        /// </summary>
        private bool _isChildItem = false;
        /// <summary>
        /// Passed to NoDataDialogWindow by the move-to-iOS button; while null that button's click
        /// does nothing.
        /// </summary>
        private MenuItemModel _itemModel = null;
        /// <summary>
        /// Holds the last message built by CreateNoDataTips, so SwitchToNormalPhotoTips can put it
        /// back after the hidden-photo text.
        /// </summary>
        private TextBlock _selectTipText;

        /// <summary>
        /// Set by the last constructor and also writable from outside. It selects Android images in
        /// MatchNoDataImage and the MenuItem_id_13 noun for iBooks. A change after load shows only
        /// on the next rebuild.
        /// </summary>
        public bool isAndroidDevice = false;
        public TextBlock SelectTipText
        {
            get { return _selectTipText; }
            set { _selectTipText = value; }
        }

        /// <summary>
        /// While true, CreateNoDataTips still builds SelectTipText but displays the hidden-photo
        /// text instead. CreateHidenPhotoTips sets it and SwitchToNormalPhotoTips clears it.
        /// </summary>
        public bool isHidenPhotoTips =  false;
        
        #region NoDataControl Constructor

        /// <summary>
        /// Defaults to the MenuItem_id_1 noun with category None, so no image is matched and that
        /// noun is used as it stands.
        /// </summary>
        public NoDataControl()
        {
            // Only the noun string is prepared here; NoDataImg and noDataBorder are touched later,
            // on Loaded.
            _noDataType = LanguageResManager.GetResourceValue("MenuItem_id_1");
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// Download-video mode: the message is just downloadpageNoDataTips, reloaded on each
        /// language change, and the image follows itemCategory.
        /// </summary>
        public NoDataControl(MenuItemCategory itemCategory)
        {
            isDownLoadVideoPage = true;
            _noDataType = LanguageResManager.GetResourceValue("downloadpageNoDataTips");
            _itemCategory = itemCategory;
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts from MenuItem_id_81, which MatchNoDataItemName replaces for every category other
        /// than None.
        /// </summary>
        public NoDataControl(bool isAddData,MenuItemCategory itemCategory)
        {
            _isAddData = isAddData;
            _noDataType = LanguageResManager.GetResourceValue("MenuItem_id_81");
            _itemCategory = itemCategory;
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// Same as the previous overload, plus isChildItem, which affects only the MyAlbums noun.
        /// </summary>
        public NoDataControl(bool isAddData, MenuItemCategory itemCategory, bool isChildItem)
        {
            _isAddData = isAddData;
            _noDataType = LanguageResManager.GetResourceValue("MenuItem_id_81");
            _itemCategory = itemCategory;
            _isChildItem = isChildItem;
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// noDataType is shown only when itemCategory is None; for any other category the matched
        /// noun replaces it.
        /// </summary>
        public NoDataControl(bool isAddData, string noDataType,MenuItemCategory itemCategory)
        {
            _noDataType = noDataType;
            _isAddData = isAddData;
            _itemCategory = itemCategory;
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// addCommand is bound to the add button, which appears only while isAddData stays true,
        /// that is, until UpdateNoDataView clears it.
        /// </summary>
        public NoDataControl(bool isAddData, string noDataType, ICommand addCommand, MenuItemCategory itemCategory)
        {
            _noDataType = noDataType;
            _isAddData = isAddData;
            _addCommand = addCommand;
            _itemCategory = itemCategory;
            ListenLanguageChange();
            this.InitializeComponent();
        }

        /// <summary>
        /// The only overload that sets _isMoveToIOS, _itemModel and isAndroidDevice. A true
        /// isMoveToIOS together with a non-null itemModel makes the inline button open
        /// NoDataDialogWindow.
        /// </summary>
        public NoDataControl(bool isAddData, MenuItemCategory itemCategory, bool? isMoveToIOS, MenuItemModel itemModel, bool isAndroidDevice = false)
        {
            this.isAndroidDevice = isAndroidDevice;
            _itemModel = itemModel;
            _isMoveToIOS = isMoveToIOS;
            _isAddData = isAddData;
            _noDataType = LanguageResManager.GetResourceValue("MenuItem_id_81");
            _itemCategory = itemCategory;
            ListenLanguageChange();
            this.InitializeComponent();
        }
        #endregion

        #region ListenLanguageChange

        private void ListenLanguageChange()
        {
            // This runs before InitializeComponent. The handler rebuilds the whole message on every
            // language change, through UpdateNoDataView or the download-video layout.
            RadioNotification.getInstence().UpdateLanguageEvent += Radio_UpdateLanguageEvent;
        }

        /// <summary>
        /// Re-reads the download-video text, or re-runs UpdateNoDataView with the last stored kind.
        /// That second path also sets _isAddData false and _isiTunes true, so after a language
        /// change the add button is gone and the iTunes images apply.
        /// </summary>
        void Radio_UpdateLanguageEvent()
        {
            if (isDownLoadVideoPage)
            {
                _noDataType = LanguageResManager.GetResourceValue("downloadpageNoDataTips");
                CreateDownLoadVideoNoDataTips();
                return;
            }
            UpdateNoDataView(_itemKind);
        }
        #endregion

        #region UpdateNoDataView

        /// <summary>
        /// Public refresh: records the kind, clears _isAddData, sets _isiTunes and rebuilds. It
        /// touches NoDataImg and noDataBorder, so InitializeComponent must already have run.
        /// </summary>
        public void UpdateNoDataView(int ItemKind)
        {
            _itemKind = ItemKind;
            _isAddData = false;
            _isiTunes = true;
            CreateNoDataTips();
        }

        #endregion

        /// <summary>
        /// Order matters here. _ret is reset, MatchNoDataImage may set it, and MatchNoDataItemName
        /// refreshes _noDataType before either value is read below.
        /// </summary>
        private void CreateNoDataTips()
        {
            _ret = false;
            MatchNoDataImage();
            if (_itemCategory != MenuItemCategory.None)
            {
                MatchNoDataItemName(_itemCategory);
            }
            string noData_itemName;
            string lanCulture;

            // Cultures whose name contains "ar" follow their own title rules; every other culture
            // uses the else branch.
            if (Utilities.LanguageResManager.Culture.Contains("ar"))
            {
                if (_isMoveToIOS.HasValue)
                {
                    // With _ret set only the title is shown; otherwise the subtitle follows after
                    // a plain period with no space.
                    noData_itemName = _ret ? String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), _noDataType) : String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), _noDataType)
                        + "." + String.Format(LanguageResManager.GetResourceValue("noData_subTitle"), _noDataType);
                }
                else
                {
                    if (_ret)
                    {
                        // For iBooks on an Android device the noun is MenuItem_id_13 instead of
                        // _noDataType.
                        if (_itemCategory == MenuItemCategory.iBooks && isAndroidDevice)
                        {
                            noData_itemName = String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1_1"), LanguageResManager.GetResourceValue("MenuItem_id_13"));
                        }
                        else
                        {
                            noData_itemName = String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1_1"), _noDataType);
                        }
                        
                    }
                    else
                    {
                        if (_itemCategory == MenuItemCategory.iBooks && isAndroidDevice)
                        {
                            noData_itemName = String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), LanguageResManager.GetResourceValue("MenuItem_id_13"));
                        }
                        else
                        {
                            noData_itemName = String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), _noDataType);
                        }
                    }
                }
            }
            else
            {
                // The joiner between title and subtitle depends on the domain name. One containing
                // "jp" gives the ideographic full stop; any other gives a period and a space.
                string endChar = LanguageResManager.GetCultureDomainName();
                if (endChar.Contains("jp"))
                {
                    endChar = "。";
                }
                else
                {
                    endChar = ". ";
                }
                if (_itemCategory == MenuItemCategory.iBooks && isAndroidDevice)
                {
                    noData_itemName = String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), LanguageResManager.GetResourceValue("MenuItem_id_13"));
                }
                else
                {
                    // Example: with _isMoveToIOS false, title T and subtitle S, this yields T + ".
                    // " + S; with _isMoveToIOS null it yields just T.
                    noData_itemName = !_isMoveToIOS.HasValue ? String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), _noDataType) :
                        String.Format(LanguageResManager.GetResourceValue("NO_DATA_TITLE_1"), _noDataType) + endChar + String.Format(LanguageResManager.GetResourceValue("noData_subTitle"), _noDataType);
                }
            }
            // The closing mark depends on _isAddData. A comma leads into the add button, and zh
            // and ar cultures get no comma. Otherwise a full stop is added, ideographic for zh and
            // ja cultures.
            lanCulture = LanguageResManager.Culture;
            if (_isAddData)
            {
                if (!lanCulture.Contains("zh") && !lanCulture.Contains("ar"))
                {
                    noData_itemName = noData_itemName + ',';
                }
            }
            else
            {
                if (lanCulture.Contains("zh") || lanCulture.Contains("ja"))
                {
                    noData_itemName = noData_itemName + "。";
                }
                else
                {
                    noData_itemName = noData_itemName + '.';
                }
            }
            // A new TextBlock is built on each call and replaces the one stored in SelectTipText.
            SelectTipText = new TextBlock();
            Run runFirst = new Run();
            runFirst.Text = noData_itemName;
            runFirst.FontSize = 13;
            // The foreground is set only when the brush resource resolves; otherwise the Run keeps
            // its inherited color.
            Brush fontColor = LanguageResManager.GetBrushValue("RoutineFontColor");
            if (fontColor != null)
            {
                runFirst.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            }

            if (_isAddData)
            {
                // Add-data button: it gets a command only when one was passed in, and no Click
                // handler is attached here.
                FontButtonControl tip = UITools.CreateReviewBtn("NoDataStyle");
                if (_itemCategory == MenuItemCategory.Backups)
                {
                    tip.ButtonText = LanguageResManager.GetResourceValue("NO_DATA_TITLE_3");
                }
                else
                {
                    tip.ButtonText = LanguageResManager.GetResourceValue("NO_DATA_TITLE_2");
                }

                // The 4-unit left margin spaces the button from the preceding text.
                tip.Margin = new Thickness(4, 0, 0, -3);
                tip.FontSize = 13;
                if (_addCommand != null)
                {
                    tip.Command = _addCommand;
                }
                SelectTipText.Inlines.Add(runFirst);
                SelectTipText.Inlines.Add(tip);
            }
            else
            {
                // The move-to-iOS button appears only when _isAddData is false. The title is then
                // drawn in ExplainFontColor, replacing the RoutineFontColor set above.
                if (_isMoveToIOS == true)
                {
                    FontButtonControl tip = UITools.CreateReviewBtn("NoDataStyle");
                    if (_itemCategory == MenuItemCategory.Backups)
                    {
                        tip.ButtonText = LanguageResManager.GetResourceValue("NO_DATA_TITLE_3");
                    }
                    else
                    {
                        tip.ButtonText = LanguageResManager.GetResourceValue("noData_subTitle1");
                    }

                    tip.Margin = new Thickness(4, 0, 0, -3);
                    // This button works through Click, not Command; Button_Click opens the dialog.
                    tip.Click += Button_Click;
                    tip.FontSize = 13;
                    runFirst.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    SelectTipText.Inlines.Add(runFirst);
                    SelectTipText.Inlines.Add(tip);
                }
                else
                {
                    SelectTipText.Inlines.Add(runFirst);
                }
            }

            // Text wraps and is centered within a 460-unit maximum width, the same layout that
            // CreateHidenPhotoTips uses.
            SelectTipText.TextWrapping = TextWrapping.Wrap;
            SelectTipText.TextAlignment = TextAlignment.Center;
            SelectTipText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            SelectTipText.MaxWidth = 460;
            // In hidden-photo mode the freshly built text is kept in SelectTipText but not
            // displayed.
            if (isHidenPhotoTips)
            {
                CreateHidenPhotoTips();
            }
            else
            {
                this.noDataBorder.Child = SelectTipText;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenPortableDeviceWindow();
        }

        /// <summary>
        /// Does nothing when _itemModel is null. Only the last constructor can set it, so every
        /// other overload leaves the button inert.
        /// </summary>
        void OpenPortableDeviceWindow()
        {
            if (_itemModel != null)
            {
                ProgramCaches.getInstence();
                ToolsHelperView.OpenTipsWindow(new NoDataDialogWindow(_itemModel), "");
            }
        }

        #region MatchNoDataItemName

        /// <summary>
        /// Resolves the noun in two passes. The first switch starts from MenuItem_id_81, so
        /// unlisted categories keep that key, and its result is lowercased except in German. The
        /// second switch then overwrites the noun for further categories without lowercasing. For
        /// None it yields MenuItem_id_1, but CreateNoDataTips never calls it with None.
        /// </summary>
        public void MatchNoDataItemName(MenuItemCategory itemCategory)
        {
            _noDataType = LanguageResManager.GetResourceValue("MenuItem_id_81");
            string domain = "MenuItem_id_";
            switch (itemCategory)
            {
                case MenuItemCategory.Music:
                case MenuItemCategory.CloudMusic:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "1"));
                    break;
                case MenuItemCategory.RingTones:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "79"));
                    break;
                case MenuItemCategory.Playlists:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "84"));
                    break;
                case MenuItemCategory.VoiceMemos:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "74"));
                    break;
                case MenuItemCategory.Movies:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "70"));
                    break;
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.PhotoLibrary:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77"));
                    break;
                // A child item uses MenuItem_id_77; otherwise zh cultures use MenuItem_id_26 and
                // all others MenuItem_id_80.
                case MenuItemCategory.MyAlbums:
                    if (_isChildItem)
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77"));
                    }
                    else if (Utilities.LanguageResManager.Culture.Contains("zh"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "26"));
                    }
                    else
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "80"));
                    }
                    break;
                case MenuItemCategory.Apps:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "75"));
                    break;
                case MenuItemCategory.Podcasts:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "72"));
                    break;
                case MenuItemCategory.Bookmarks:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "59"));
                    break;
                case MenuItemCategory.Notes:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "60"));
                    break;
                case MenuItemCategory.VoiceMail:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "27"));
                    break;
                case MenuItemCategory.Message:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "76"));
                    break;
                case MenuItemCategory.Contacts:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "61"));
                    break;
                case MenuItemCategory.Calendar:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "62"));
                    break;
                case MenuItemCategory.System:
                case MenuItemCategory.JailbreakSystem:
                case MenuItemCategory.UserStorage:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "81"));
                    break;
                case MenuItemCategory.CallHistory:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "18"));
                    break;
                case MenuItemCategory.Backups:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "69"));
                    break;
                default:
                    break;
            }

            string lanCulture = LanguageResManager.Culture;
            // ToLower uses the current culture; a resource value "Music", for example, becomes
            // "music".
            if (!lanCulture.Contains("de"))
            {
                _noDataType = _noDataType.ToLower();
            }
            // Nouns set here are assigned after the lowercasing, so they keep their resource
            // casing in every culture.
            switch (itemCategory)
            {
                case MenuItemCategory.None:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "1"));
                    break;
                case MenuItemCategory.iTunesU:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "16"));
                    break;
                case MenuItemCategory.AudioBooks:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "73"));
                    break;
                case MenuItemCategory.SafariHistory:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "37"));
                    break;
                case MenuItemCategory.HomeVideo:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "50"));
                    break;
                case MenuItemCategory.TVShows:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "71"));
                    break;
                case MenuItemCategory.MusicVideos:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "78"));
                    break;
                case MenuItemCategory.PhotoVideo:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "24"));
                    break;
                // Compound nouns are joined from two keys with a space, or without a separator in
                // zh. Some ar and zh branches use only the first key.
                case MenuItemCategory.PhotoBursts:
                    if (Utilities.LanguageResManager.Culture.Contains("ar"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "47"));
                    }
                    else if (Utilities.LanguageResManager.Culture.Contains("zh"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "47"));
                    }
                    else
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "47")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77"));
                    }
                    break;
                // Arabic puts MenuItem_id_77 first. zh concatenates MenuItem_id_49 and
                // MenuItem_id_77 with no space, and the rest join them in that order with a space.
                case MenuItemCategory.Panoramas:
                    if (lanCulture.Contains("ar"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "49"));
                    }
                    else if (Utilities.LanguageResManager.Culture.Contains("zh"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "49")) + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77"));
                    }
                    else
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "49")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "77"));
                    }
                    break;
                case MenuItemCategory.PhotoTimeLapse:
                    if (Utilities.LanguageResManager.Culture.Contains("ar"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "48"));
                    }
                    else if (Utilities.LanguageResManager.Culture.Contains("zh"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "48")) + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "82"));
                    }
                    else
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "48")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "82"));
                    }
                    break;
                case MenuItemCategory.SlowMovie:
                    if (Utilities.LanguageResManager.Culture.Contains("ar"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "51"));
                    }
                    else if (Utilities.LanguageResManager.Culture.Contains("zh"))
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "51"));
                    }
                    else
                    {
                        _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "51")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(domain, "82"));
                    }
                    break;
                case MenuItemCategory.iBooks:
                    _noDataType = LanguageResManager.GetResourceValue(SplicingResourceName(domain, "55"));
                    break;
                // iCloud uses a view-title key rather than a MenuItem_id_ key.
                case MenuItemCategory.iCloud:
                    _noDataType = LanguageResManager.GetResourceValue("iCloudBackup_View_Title");
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Concatenates prefix and suffix into a resource key; "MenuItem_id_" and "77" give
        /// "MenuItem_id_77".
        /// </summary>
        private string SplicingResourceName(string beginString, string name)
        {
            StringBuilder buidler = new StringBuilder();
            buidler.Append(beginString);
            buidler.Append(name);
            return buidler.ToString();
        }

        #region MatchNoDataImage

        /// <summary>
        /// 根据数据类型来绑定不同的提示图片
        /// </summary>
        private void MatchNoDataImage()
        {
            // Each branch builds a BitmapImage from a URI held as a resource string. The Uri
            // constructor throws if that string is not a valid absolute URI. None leaves NoDataImg
            // unchanged, and any unlisted category falls to NoDataBoxImg.
            if (_itemCategory != MenuItemCategory.None)
            {
                switch (_itemCategory)
                {
                    case MenuItemCategory.Music:
                    case MenuItemCategory.CloudMusic:
                    case MenuItemCategory.VoiceMemos:
                        // Android always gets NoDataAuidoImg; other devices get iTunesMusicImg
                        // once UpdateNoDataView has set _isiTunes.
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataAuidoImg")));
                        }
                        else
                        {
                            if (_isiTunes)
                            {
                                NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("iTunesMusicImg")));
                            }
                            else
                            {
                                NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataAuidoImg")));
                            }
                        }
                        break;
                    case MenuItemCategory.RingTones:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataRingtonesImg")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataRingtonesImg")));
                        }
                        break;
                    case MenuItemCategory.AudioBooks:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataAudioBookImg")));
                        break;
                    case MenuItemCategory.Playlists:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesPlaylistImg")));
                        break;
                    case MenuItemCategory.Movies:
                        // Android gets AndroidNoData_Movies; other devices get NoDataMoviesImg
                        // after UpdateNoDataView, and NoDataVideoImg before it.
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidNoData_Movies")));
                        }
                        else 
                        {
                            if (_isiTunes)
                            {
                                NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataMoviesImg")));
                            }
                            else
                            {
                                NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataVideoImg")));
                            }
                        }
                        break;
                    case MenuItemCategory.HomeVideo:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataVideoImg")));
                        break;
                    case MenuItemCategory.TVShows:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataTVShowImg")));
                        break;
                    case MenuItemCategory.SlowMovie:
                    case MenuItemCategory.MusicVideos:
                    case MenuItemCategory.PhotoVideo:
                    case MenuItemCategory.PhotoTimeLapse:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataVideoImg")));
                        break;
                    case MenuItemCategory.CameraRoll:
                    case MenuItemCategory.PhotoStream:
                    case MenuItemCategory.PhotoShare:
                    case MenuItemCategory.MyAlbums:
                    case MenuItemCategory.Panoramas:
                    case MenuItemCategory.PhotoLibrary:
                        // Photo categories share one image per platform: AndroidNoData_Photo on
                        // Android, NoDataPhotoImg otherwise.
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidNoData_Photo")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataPhotoImg")));
                        }
                        break;
                    case MenuItemCategory.PhotoBursts:
                        // PhotoBursts, Podcasts and iTunesU are the categories that set _ret. The
                        // Arabic title reads it after this method returns, so this method must run
                        // before the text is built.
                        _ret = true;
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataPhotoImg")));
                        break;
                    case MenuItemCategory.iBooks:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesBook")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesBook")));
                        }
                        break;
                    case MenuItemCategory.Apps:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesAppImg")));
                        break;
                    case MenuItemCategory.Apk:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataApkIcon")));
                        break;
                    case MenuItemCategory.Podcasts:
                        _ret = true;
                        if (_isiTunes)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesPodCastImg")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesPodCastImg")));
                        }
                        break;
                    case MenuItemCategory.iTunesU:
                        _ret = true;
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataiTunesUImg")));
                        break;
                    case MenuItemCategory.Bookmarks:
                    case MenuItemCategory.SafariHistory:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataSafariImg")));
                        break;
                    case MenuItemCategory.Notes:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataNoteImg")));
                        break;
                    case MenuItemCategory.VoiceMail:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataVoicemailImg")));
                        break;
                    case MenuItemCategory.Message:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidNoData_Message")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataMessageImg")));
                        }
                        break;
                    case MenuItemCategory.Contacts:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataContactImg")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataContactImg")));
                        }
                        break;
                    case MenuItemCategory.Calendar:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataCalendarImg")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataCalendarImg")));
                        }
                        break;
                    case MenuItemCategory.CallHistory:
                        if (isAndroidDevice)
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataCallHistoryImg")));
                        }
                        else
                        {
                            NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataCallHistoryImg")));
                        }
                        break;
                    case MenuItemCategory.JailbreakSystem:
                    case MenuItemCategory.UserStorage:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataBoxImg")));
                        break;
                    case MenuItemCategory.System:
                    case MenuItemCategory.FastDrive:
                    case MenuItemCategory.Document:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataFastDriveImg")));
                        break;
                    case MenuItemCategory.DownLoadVideo:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataDownLoadVideoImg")));
                        break;
                    case MenuItemCategory.iCloud:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoData_iCloudBackUp")));
                        break;
                    case MenuItemCategory.Compressed:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidNoData_Compress")));
                        break;
                    // Any other category except None shows NoDataBoxImg.
                    default:
                        NoDataImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoDataBoxImg")));
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the content once the named XAML elements exist. Loaded can fire again when the
        /// control re-enters the visual tree, and each time it rebuilds.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isDownLoadVideoPage)
            {
                CreateDownLoadVideoNoDataTips();
            }
            else
            {
                CreateNoDataTips();
            }
        }

        /// <summary>
        /// Download-video message: the category image plus _noDataType verbatim, with no title
        /// formatting, punctuation, wrapping or button. SelectTipText is left untouched.
        /// </summary>
        private void CreateDownLoadVideoNoDataTips()
        {
            _ret = false;
            MatchNoDataImage();
            TextBlock selectTipText = new TextBlock();
            Run runFirst = new Run();
            runFirst.Text = _noDataType;
            runFirst.FontSize = 13;
            Brush fontColor = LanguageResManager.GetBrushValue("RoutineFontColor");
            if (fontColor != null)
            {
                runFirst.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            }
            selectTipText.Inlines.Add(runFirst);
            this.noDataBorder.Child = selectTipText;
        }

        /// <summary>
        /// Shows hidenphoto_nodata_tips with the normal layout and sets isHidenPhotoTips. Later
        /// rebuilds, such as on a language change, then keep showing this text, reloaded in the new
        /// language, while SelectTipText is refreshed behind it.
        /// </summary>
        public void CreateHidenPhotoTips()
        {
            TextBlock selectTipText = new TextBlock();
            Run run = new Run();
            run.Text = LanguageResManager.GetResourceValue("hidenphoto_nodata_tips"); ;
            run.FontSize = 13;
            Brush fontColor = LanguageResManager.GetBrushValue("RoutineFontColor");
            if (fontColor != null)
            {
                run.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            }
            selectTipText.Inlines.Add(run);
            selectTipText.TextWrapping = TextWrapping.Wrap;
            selectTipText.TextAlignment = TextAlignment.Center;
            selectTipText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            selectTipText.MaxWidth = 460;
            this.noDataBorder.Child = selectTipText;

            isHidenPhotoTips = true;
        }

        /// <summary>
        /// Restores the last normal message without rebuilding it. Before CreateNoDataTips has run,
        /// SelectTipText is still null and the border is emptied.
        /// </summary>
        public void SwitchToNormalPhotoTips()
        {
            isHidenPhotoTips = false;
            this.noDataBorder.Child = SelectTipText;
        }
    }
}
