/*
 * Loads voicemail records from a device's local backup database into a flat list. It then groups
 * them by callback number into conversations, and on a background thread renames those
 * conversations and sets their images from entries found in the contacts page's view model.
 * GetDatas drives the load: it clears VoiceMailList, opens the backup through VoiceMailDAL, and
 * receives each parsed record through a progress event that appends it on the UI dispatcher. After
 * that, MatchVoiceMail and ClassifyVoiceMail run in that order on the dispatcher. Export to PC
 * takes either all items or the checked ones, caps them for unregistered builds, sums their sizes
 * for progress and copies each file. Search filters conversations by title against a cached copy
 * of DataItems, which is restored when the search text becomes empty.
 */
using SyncLibrary;
using SyncLibrary.CPod;
using QuickMenuLib.Model;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.Export;
using ToolsHelper.ResultData;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Controls;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Keeps two views of the same records: VoiceMailList holds one item per voicemail, and
    /// DataItems holds conversations that each own the items sharing a callback number.
    /// </summary>
    public class VoicemailViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Result code from ExportToPCManager.ExportToPCFromComputer that ExportToPC treats as
        /// running out of disk space; once it is seen, the current item and all later items are
        /// recorded as skipped and the loop ends.
        /// </summary>
        private const int NoDiskSpaceError = -39;

        /// <summary>
        /// Deferred LINQ query over the checked items of VoiceMailList, set by GetSelectCount;
        /// because it is lazy, every Count() or ToList() re-reads the IsChecked flags at that
        /// moment rather than when the query was built.
        /// </summary>
        IEnumerable<VoiceMailItemModel> _selectTrackList;
        /// <summary>
        /// Snapshot of the full conversation list taken on the first search; SearchData filters
        /// this copy instead of DataItems, and sets it back to null when the search text is
        /// cleared, so the next search takes a fresh snapshot.
        /// </summary>
        List<VoiceMailConversationModel> CachesVoiceMail;
        /// <summary>
        /// 语音信箱操作数据库
        /// </summary>
        VoiceMailDataDAL _voiceMialDAL = null;
        /// <summary>
        /// Created in the constructor from the device's OS version; GetDatas calls into it, so it
        /// has to be set before a load runs.
        /// </summary>
        public VoiceMailDataDAL VoiceMailDAL
        {
            get { return _voiceMialDAL; }
            set { _voiceMialDAL = value; }
        }

        /// <summary>
        /// Backup folder of the connected device, derived from its hashing serial number; GetDatas
        /// tries to resolve it again if it is still empty.
        /// </summary>
        private string currentDeviceBackupPath = "";

        /// <summary>
        /// Time of the last backup, read in GetDatas only when records were found; the
        /// language-change handler reuses it to rebuild the tip text without reading the backup
        /// folder again.
        /// </summary>
        DateTime backupTime;
        string _backupProgressTips = "";
        /// <summary>
        /// Bottom tip text: either the no-data resource text or the last-backup notice formatted
        /// with backupTime.
        /// </summary>
        public string BackupProgressTips
        {
            get
            {

                return _backupProgressTips;
            }
            set
            {
                _backupProgressTips = value;
                this.OnPropertyChanged("BackupProgressTips");
            }
        }

        /// <summary>
        /// Flat list of voicemail items, filled one record at a time by
        /// VoiceMailDAL_AnalysisProgressEvent during a load; statistics, selection counts and
        /// export all read from this list, not from DataItems.
        /// </summary>
        private ObservableCollection<VoiceMailItemModel> _voiceMailList = new ObservableCollection<VoiceMailItemModel>();
        public ObservableCollection<VoiceMailItemModel> VoiceMailList
        {
            get
            {
                return _voiceMailList;
            }
            set
            {
                _voiceMailList = value;
                this.OnPropertyChanged("VoiceMailList");
            }
        }

        /// <summary>
        /// Conversations built by MatchVoiceMail from VoiceMailList; SearchData replaces its
        /// contents with filtered results, so at times it shows only a subset of the conversations.
        /// </summary>
        private ObservableCollection<VoiceMailConversationModel> _dataItems = new ObservableCollection<VoiceMailConversationModel>();
        public ObservableCollection<VoiceMailConversationModel> DataItems
        {
            get
            {
                return _dataItems;
            }
            set
            {
                _dataItems = value;
                this.OnPropertyChanged("DataItems");
            }
        }

        ICommand _importCommand;

        /// <summary>
        /// Command handed to the no-data control; running it calls AddData.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(
                          param => { this.AddData(); }
                          );
            }
            set
            {
                _importCommand = value;
            }
        }

        private VoiceMailConversationModel _selectedVoiceMail;
        /// <summary>
        /// Conversation shown in the detail pane; MatchVoiceMail and SearchData set it to the first
        /// entry of DataItems whenever that list is rebuilt and is not empty.
        /// </summary>
        public VoiceMailConversationModel SelectedVoiceMail
        {
            get { return _selectedVoiceMail; }
            set
            {
                _selectedVoiceMail = value;
                this.OnPropertyChanged("SelectedVoiceMail");
            }
        }
        /// <summary>
        /// Looks up the device by the menu item's serial number. Only when it is found does it
        /// resolve the backup path, build the data-access object for the device's version and load
        /// the data synchronously. The language and theme handlers are subscribed whether or not a
        /// device was found.
        /// </summary>
        public VoicemailViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            // The no-data control is created before any loading, with ImportCommand as its action.
            CreateNoDataControl(ImportCommand);

            if (_ipod != null)
            {
                string serialNumber = _ipod.DeviceInfo.SerialNumberForHashing;

                this.currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(serialNumber);
                // new Version parses the device's version string; a string it cannot parse throws
                // from inside this constructor.
                VoiceMailDAL = new SqliteDAO.DeviceData.VoiceMailDataDAL(new Version(_ipod.DeviceInfo.Version));

                if (VoiceMailDAL != null)
                {
                    GetDatas();
                }
            }
            menuItemModel.IsBtnEnabled = true;
            // The handlers are attached to a singleton, which holds a reference to this view model
            // for as long as they stay attached.
            RadioNotification radio = RadioNotification.getInstence();
            radio.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(Radio_UpdateLanguageEvent);
            radio.SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(Radio_SwitchThemeEvent);
        }
        /// <summary>
        /// On a theme change, reloads the default contact image from its resource key and applies
        /// it only to conversations flagged isDefaultImage, so contact photos set by
        /// ClassifyVoiceMail are left as they are.
        /// </summary>
        void Radio_SwitchThemeEvent()
        {
            BitmapSource headImagae = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactDefaultImg")));
            if (DataItems != null && DataItems.Count > 0)
            {
                foreach (VoiceMailConversationModel item in DataItems)
                {
                    if (item.isDefaultImage)
                    {
                        item.HeadImage = headImagae;
                    }
                }
            }
        }
        /// <summary>
        /// On a language change, rebuilds the tip in the new language: the no-data text when the
        /// list is empty, otherwise the last-backup notice with the stored backupTime in yyyy-MM-dd
        /// HH:mm:ss form.
        /// </summary>
        void Radio_UpdateLanguageEvent()
        {
            if ((VoiceMailList == null) || (VoiceMailList.Count == 0))
            {
                this.BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
                return;
            }
            this.BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// Runs the whole load: clear the list, query the backup, set the tips, update statistics,
        /// then group items into conversations and finally start contact matching.
        /// Dispatcher.Invoke is synchronous, so each UI step finishes before the next begins;
        /// ClassifyVoiceMail relies on this because it copies the DataItems that MatchVoiceMail has
        /// just built. With no WPF application, it returns at once and changes nothing.
        /// </summary>
        public void GetDatas()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Cleared on the UI thread because the list is bound to the view; the items come
                // back one by one through the progress handler during the query.
                this.VoiceMailList.Clear();
            }
            ));

            // The loading indicator and disabled tool buttons stay for the whole query; both are
            // restored further down even if the query threw, because the catch below only logs.
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            menuItemModel.IcloudVisibiliy = Visibility.Collapsed;

            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query voicemail from backup");
                bool isInitList = false;
                if (string.IsNullOrEmpty(currentDeviceBackupPath))
                {
                    // Resolved again here in case the constructor ended up with an empty path.
                    currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(_ipod.DeviceInfo.SerialNumberForHashing);
                }
                if (!string.IsNullOrEmpty(currentDeviceBackupPath))
                {
                    // InitNormalDataBase reports whether the backup database could be opened; when
                    // it is false, no query runs, the list stays empty and the no-data branch
                    // below is taken.
                    isInitList = this.VoiceMailDAL.InitNormalDataBase(currentDeviceBackupPath);
                }
                if (isInitList)
                {
                    // The handler is attached only for the span of QueryDataBaseData, which
                    // reports each parsed record through it. Detaching afterwards keeps a later
                    // GetDatas call from adding every record twice; removal with a new delegate
                    // instance works because delegates with the same target and method compare
                    // equal.
                    VoiceMailDAL.AnalysisProgressEvent += new VoiceMailDataDAL.AnalysisProgressHanlder(VoiceMailDAL_AnalysisProgressEvent);
                    isInitList = VoiceMailDAL.QueryDataBaseData();
                    VoiceMailDAL.AnalysisProgressEvent -= new VoiceMailDataDAL.AnalysisProgressHanlder(VoiceMailDAL_AnalysisProgressEvent);
                }

                if (VoiceMailList != null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query voicemail from backup end.count:" + VoiceMailList.Count);
                }

                // Which tip is shown depends only on whether any item arrived, not on the value
                // returned by the query.
                if ((VoiceMailList == null) || (VoiceMailList.Count == 0))
                {
                    NoDataBottomTipsVisibility = Visibility.Visible;
                    HasDataBottomTipsVisibility = Visibility.Collapsed;
                    this.BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    NoDataBottomTipsVisibility = Visibility.Collapsed;
                    HasDataBottomTipsVisibility = Visibility.Visible;
                    // The last backup date is read from the backup folder only when there is data
                    // to describe.
                    backupTime = AirBackupManager.Utility.BakcupTools.GetLastBackupDate(currentDeviceBackupPath);
                    this.BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    IsHasData = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the method carries on to statistics and grouping with
                // whatever items were added before the failure.
                ToolsHelper.SysLog.LogMessager.WriteInfo(("Query Device voicemail Is Error. Exception:" + ex.Message));
            }
            // Runs on the calling thread after the query, so the totals cover every item added so
            // far.
            StatisticalData();

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MatchVoiceMail();
                }
                ));
            }

            IsDataLoading = Visibility.Collapsed;
            SetDetailToolsBtnEnable(true);
            /********* Find out the corresponding contact in the voicemail *********/
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ClassifyVoiceMail();
                }
                ));
            }
        }
        /// <summary>
        /// Rebuilds DataItems from scratch by grouping VoiceMailList on an exact CallbackNum match.
        /// For example, items with numbers A, B, A give two conversations: A with two items and
        /// ItemsCount 2, and B with one. It must run on the UI thread because it changes the bound
        /// DataItems and reads application resources.
        /// </summary>
        void MatchVoiceMail()
        {
            if (VoiceMailList != null && VoiceMailList.Count > 0)
            {
                if (DataItems == null)
                {
                    DataItems = new ObservableCollection<VoiceMailConversationModel>();
                }
                else
                {
                    DataItems.Clear();
                }
                VoiceMailConversationModel newVm = null;

                // The select-all checkbox template is looked up once and given to every item; when
                // the resource is missing or is not a ControlTemplate, the items get null.
                object result = System.Windows.Application.Current.TryFindResource("SelectAllCheckBox");
                ControlTemplate tep = null;
                if (result != null && result is ControlTemplate)
                {
                    tep = (ControlTemplate)result;
                }
                string unknowStr = LanguageResManager.GetResourceValue("Common_id_10");
                // One image instance is shared by all new conversations; the theme handler later
                // swaps it only where isDefaultImage is set.
                BitmapSource headImagae = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactDefaultImg")));
                foreach (var voiceMailItem in VoiceMailList)
                {
                    voiceMailItem.CheckBoxTemplete = tep;
                    // Linear search over the conversations built so far, so grouping n items costs
                    // up to n times the number of distinct numbers.
                    newVm = DataItems.FirstOrDefault(a => a.TitleName.Equals(voiceMailItem.CallbackNum));
                    if (newVm == null)//匹配不到会话model
                    {
                        newVm = new VoiceMailConversationModel();
                        newVm.TitleName = voiceMailItem.CallbackNum;
                        // An item with an empty number gets the localized unknown text as both its
                        // number and its title; the lookup above compared its raw empty number,
                        // which matches no title, so each such item opens a conversation of its
                        // own.
                        if (string.IsNullOrEmpty(newVm.TitleName))
                        {
                            newVm.TitleName = unknowStr;
                            voiceMailItem.CallbackNum = unknowStr;
                        }
                        newVm.HeadImage = headImagae;

                        newVm.VoiceMailList.Add(voiceMailItem);
                        newVm.ItemsCount++;
                        DataItems.Add(newVm);
                    }
                    else
                    {
                        newVm.VoiceMailList.Add(voiceMailItem);
                        newVm.ItemsCount++;
                    }
                }
                if (DataItems != null && DataItems.Count > 0)
                {
                    // The first conversation is selected so the detail pane is filled after a
                    // load.
                    DataItems[0].IsSelected = true;
                    this.SelectedVoiceMail = DataItems[0];
                }
            }
        }
        /// <summary>
        /// Reaches the contacts page view model step by step: the Contacts menu entry of the cached
        /// device view model, that device's detail view model from the main window, its cached page
        /// for the serial number, and then the page view model for the menu category. Any missing
        /// link, or a page that is not a ContactViewModel, ends the method quietly and leaves the
        /// titles as numbers.
        /// </summary>
        void ClassifyVoiceMail()
        {
            if (VoiceMailList != null && VoiceMailList.Count > 0)
            {
                ProgramCaches programCache = ProgramCaches.getInstence();
                if (programCache.DeviceVMObject != null)
                {
                    DeviceViewModel deviceViewModel = programCache.DeviceVMObject;
                    if (deviceViewModel.AllMenuItemsList != null)
                    {
                        var menuItem = deviceViewModel.AllMenuItemsList.FirstOrDefault(a => a.MenuDetailView == ControlViewEnum.ContactsView);
                        if (menuItem != null)
                        {
                            DetailControlViewModel detailControlVM = null;
                            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                            if (mainVM != null)
                            {
                                // This local _ipod hides the inherited field and is looked up by
                                // the contacts menu item's serial number.
                                var _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItem.SerialNo);
                                if (_ipod != null)
                                {
                                    detailControlVM = mainVM.GetDeviceDetailManageViewModel(_ipod);
                                    if (detailControlVM != null)
                                    {
                                        CachePageModel cacheContactModel = detailControlVM.FindCachePage(_ipod.DeviceInfo.SerialNumber);
                                        if (cacheContactModel != null)
                                        {
                                            // Page view models in the cache are keyed by the
                                            // category name of the contacts menu item.
                                            DetailManagerBase contactDetail = cacheContactModel.GetPageViewModel(menuItem.ItemCategory.ToString());
                                            if (contactDetail != null && contactDetail is ContactViewModel)
                                            {
                                                ContactViewModel contactDetailViewModel = contactDetail as ContactViewModel;
                                                if (contactDetailViewModel != null && contactDetailViewModel.Contacts != null && DataItems != null && DataItems.Count > 0)
                                                {
                                                    // Matching runs on a background thread so the nested
                                                    // contact loops do not block the UI. It iterates
                                                    // a copy of DataItems, so it must start only after the
                                                    // conversations have been built.
                                                    List<VoiceMailConversationModel> conversations = DataItems.ToList();
                                                    Thread thread = new Thread(new ThreadStart(() =>
                                                    {
                                                        // For each conversation, scans contacts and their
                                                        // numbers until one matches; isFind stops further
                                                        // scanning for that conversation, and the break
                                                        // after a match leaves the phone loop.
                                                        foreach (VoiceMailConversationModel item in conversations)
                                                        {
                                                            if (!string.IsNullOrEmpty(item.TitleName))
                                                            {
                                                                foreach (var contact in contactDetailViewModel.Contacts)
                                                                {
                                                                    if (item.isFind)
                                                                        break;
                                                                    if (contact.PhoneNumbers != null && contact.PhoneNumbers.Count > 0)
                                                                    {
                                                                        foreach (var phoneNumber in contact.PhoneNumbers)
                                                                        {
                                                                            if (!item.isFind && !string.IsNullOrEmpty(phoneNumber.Value))
                                                                            {
                                                                                // Both sides are compared after removing spaces and
                                                                                // the characters that ReplaceString filters out.
                                                                                string pnStr = ReplaceString(phoneNumber.Value.ToString().Replace(" ", ""));
                                                                                if (!string.IsNullOrEmpty(pnStr))
                                                                                {
                                                                                    string titleNameStr = ReplaceString(item.TitleName.Replace(" ", ""));
                                                                                    // Suffix match: the contact's number is cut from the
                                                                                    // end to the title's length, so a stored number with
                                                                                    // a longer prefix still matches. Example: title
                                                                                    // 5551234 against contact number 15555551234 keeps
                                                                                    // the last 7 characters, 5551234, and matches. A
                                                                                    // title longer than the contact's number is not
                                                                                    // compared at all.
                                                                                    if (!string.IsNullOrEmpty(titleNameStr) && titleNameStr.Length <= pnStr.Length)
                                                                                    {
                                                                                        pnStr = pnStr.Substring(pnStr.Length - titleNameStr.Length);
                                                                                        if (titleNameStr.Equals(pnStr))//找到联系人
                                                                                        {
                                                                                            item.isFind = true;
                                                                                        }
                                                                                    }
                                                                                    // The title prefers FullName, then FirstName, then
                                                                                    // LastName, and keeps the number when all three are
                                                                                    // empty; these writes happen on the background
                                                                                    // thread.
                                                                                    if (item.isFind)//匹配上则修改标题,图片，为“是否是默认图片”字段赋值
                                                                                    {
                                                                                        if (string.IsNullOrEmpty(contact.FullName))
                                                                                        {
                                                                                            if (string.IsNullOrEmpty(contact.FirstName))
                                                                                            {
                                                                                                item.TitleName = string.IsNullOrEmpty(contact.LastName) ? item.TitleName : contact.LastName;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                item.TitleName = contact.FirstName;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            item.TitleName = contact.FullName;
                                                                                        }

                                                                                        // The contact's photo replaces the default image
                                                                                        // only when it exists, while isDefaultImage records
                                                                                        // whether the contact has its own image so the theme
                                                                                        // handler knows which conversations to refresh.
                                                                                        if (contact.ContactHead != null)
                                                                                        {
                                                                                            item.HeadImage = contact.ContactHead;
                                                                                        }
                                                                                        item.isDefaultImage = !contact._isHasContactImage;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }));
                                                    // A background thread does not keep the process
                                                    // alive when the application exits; nothing waits
                                                    // for it, so GetDatas returns while matching may
                                                    // still be running.
                                                    thread.IsBackground = true;
                                                    thread.Start();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a copy of the string without each character whose hash code equals the constant
        /// below; null or empty input gives an empty string. Callers remove spaces before calling.
        /// </summary>
        string ReplaceString(string str)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(str))
            {
                char[] charArr = str.ToCharArray();
                sb.Clear();
                for (int i = 0; i < charArr.Count(); i++)
                {
                    // The test compares the character's GetHashCode value, not the character
                    // itself.
                    if (charArr[i].GetHashCode() != 10485920)
                    {
                        sb.Append(charArr[i]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Called by VoiceMailDataDAL during QueryDataBaseData once for each parsed record. It
        /// wraps the record in a VoiceMailItemModel on the calling thread, then appends it through
        /// a synchronous Dispatcher.Invoke so the bound list changes only on the UI thread. Null
        /// records, or a missing application, are ignored.
        /// </summary>
        private void VoiceMailDAL_AnalysisProgressEvent(VoiceMailModel voiceMailItem)
        {
            if (System.Windows.Application.Current == null || voiceMailItem == null)
            {
                return;
            }
            var info = new VoiceMailItemModel(voiceMailItem);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                VoiceMailList.Add(info);
            }
            ));
        }


        /// <summary>
        /// 统计语音信箱数据
        /// </summary>
        private void StatisticalData()
        {
            // The item count and the sum of Size over all items go to the base class; both stay
            // zero when the list is empty.
            int soundNum = 0;
            long soundSize = 0;
            if (VoiceMailList != null && VoiceMailList.Count > 0)
            {
                soundNum = VoiceMailList.Count;
                soundSize = VoiceMailList.Sum(v => v.Size);
            }
            StatisticalDatas(soundNum, soundSize);
            menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// 返回获得的时间长度
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static string GetTimeDuration(double duration)
        {
            // Builds h:mm:ss above an hour and mm:ss above a minute, with a two-digit minutes part
            // in both: 3725 gives 1:02:05, and 125 gives 02:05. Zero or a negative duration leaves
            // the seconds empty and gives 00:.
            string hour = "";
            string min = "00:";
            string second = "";

            if (duration > 3600)
            {
                hour = (((int)duration / 3600).ToString() + ":");
                min = ((int)duration % 3600 / 60).ToString("00") + ":";
                second = ((int)duration % 60).ToString("00");
            }
            else if (duration > 60)
            {
                min = ((int)duration / 60).ToString("00") + ":";
                second = ((int)duration % 60).ToString("00");
            }
            else if (duration > 10)
            {
                // At or below a minute, the seconds come from the double as it is, so a fraction
                // is kept: 30 gives 00:30, and 30.5 gives 00:30.5.
                second = (Convert.ToString((double)duration / 1));
            }
            else if (duration > 0)
            {
                // Small values get a leading zero: 5 gives 00:05.
                second = "0" + (Convert.ToString((double)duration / 1));
            }
            return hour + min + second;
        }


        #region 备份数据到itunes
        public override void AddData()
        {
        }
        #endregion

        #region 导出数据到本地

        public override void AddToiTunes(bool isAllExport)
        {
        }
        /// <summary>
        /// Exports the chosen voicemails to a PC folder. It resets the counters, gets the items and
        /// totals through GetOperationItems, resolves the export folder, then copies each file with
        /// an .amr extension while forwarding file names and byte progress to the base-class
        /// events. With nothing to export, it reports progress 1 and stops. A skip request records
        /// every remaining item as skipped, one per iteration.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            // Reset before GetOperationItems, which sets totalSize and totalCount; the progress
            // handler and the final count rely on those values.
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transferring {0} to pc start!", this.menuItemModel.MenuItemName));
            List<VoiceMailItemModel> selectTracks = GetOperationItems(isAllExport);
            if ((selectTracks == null) || (selectTracks.Count() == 0))
            {
                OnTransferProgressEvent(1);
                return;
            }
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));
            ExportToPCManager exportManager = new ExportToPCManager(this.menuItemModel);
            // An empty ExportFolder is treated as a failed folder creation: the flag is cleared
            // and -1, -1 is reported in place of counts.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                this.isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }
            else
            {
                // 若为拖拽导出方式，应设置拖拽文件夹路径。
                if (IsDragExport && !string.IsNullOrEmpty(this.DragExportFolderPath))
                {
                    exportManager.ExportFolder = DragExportFolderPath;
                }

                // These events arrive during ExportToPCFromComputer and are forwarded as file
                // names and byte progress.
                exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;

                exportManager.CompressProgressEvent += new ExportToPCManager.CompressProgressHandler(FileSystem_FileCopyProgress);
                for (int i = 0; i < selectTracks.Count; i++)
                {
                    VoiceMailItemModel voicemailItem = selectTracks[i];
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(voicemailItem.RemoteUid);
                        continue;
                    }

                    // Called before each file, so any suspension the base class applies takes
                    // effect between files rather than inside one.
                    base.CheckSuspendThread();
                    int result = exportManager.ExportToPCFromComputer(voicemailItem.FilePath, voicemailItem.RemoteUid, ".amr");
                    if (result == NoDiskSpaceError)
                    {
                        // Starts at i, so the file that failed is recorded with the out-of-disk
                        // reason along with every file after it; for example, with 5 items failing
                        // at index 2, items 2, 3 and 4 are skipped.
                        for (int j = i; j < selectTracks.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(selectTracks[j].RemoteUid, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }
                // Handlers are detached before the manager is dropped, so it no longer calls into
                // this view model.
                exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
                exportManager.CompressProgressEvent -= new ExportToPCManager.CompressProgressHandler(FileSystem_FileCopyProgress);
                // The success count is taken from the manager rather than counted in the loop
                // above.
                this.successCount = exportManager.SuccessCount;

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
                this.OnTransferCountEvent(exportManager.SuccessCount, this.totalCount);
                this.RecoveryInitStatus();
            }
            _selectTrackList = null;
            exportManager = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transferring {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds each reported chunk to copySize and reports the fraction copySize / totalSize; for
        /// example, 3 MB copied of 12 MB reports 0.25. Both operands are doubles, so a zero
        /// totalSize yields infinity or NaN rather than an exception.
        /// </summary>
        void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double percent = ((double)copySize / (double)totalSize);
            OnTransferProgressEvent(percent);
        }
        #endregion

        #region 导出数据到设备
        public override void ImportToDevice()
        {
        }
        #endregion

        #region 刷新
        public void Refresh()
        {
        }
        #endregion

        #region 删除
        public bool Delete()
        {
            return false;
        }
        #endregion

        #region 获取选中的数量
        /// <summary>
        /// Stores a deferred query of the checked items in _selectTrackList and returns how many
        /// are checked, re-running the query for each Count() call. When the list is empty, it
        /// returns 0 and leaves _selectTrackList as it was.
        /// </summary>
        public override int GetSelectCount()
        {
            if (VoiceMailList != null && VoiceMailList.Count > 0)
            {
                _selectTrackList = from m in VoiceMailList
                                   where m.IsChecked
                                   select m;

                if (_selectTrackList != null && _selectTrackList.Count() > 0)
                {
                    return _selectTrackList.Count();
                }
            }
            return 0;
        }
        #endregion

        #region 获取右键菜单中操作的对象
        /// <summary>
        /// Picks either all items or the checked ones. For a build that is neither registered nor a
        /// free program, it caps the result at FreeItems and sets IsExceedLimit: 12 items with
        /// FreeItems 10 give the first 10. It then sets totalCount and totalSize for progress, and
        /// returns null for an empty result, which ExportToPC treats as nothing to do.
        /// </summary>
        private List<VoiceMailItemModel> GetOperationItems(bool isAllItem)
        {
            List<VoiceMailItemModel> operateTracks = null;
            if (isAllItem)
            {
                //免费版导出数量限制
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    ProgramValidTools vailTool = ProgramValidTools.getInstance();
                    if (VoiceMailList.Count > vailTool.FreeItems)
                    {
                        vailTool.IsExceedLimit = true;
                        operateTracks = VoiceMailList.ToList().GetRange(0, vailTool.FreeItems);
                    }
                    else
                    {
                        operateTracks = VoiceMailList.ToList();
                    }
                }
                else
                {
                    operateTracks = VoiceMailList.ToList();
                }
            }
            else
            {
                // Called only to refresh _selectTrackList; its count is not needed here.
                GetSelectCount();
                if (_selectTrackList != null)
                {
                    //免费版导出数量限制
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                    {
                        ProgramValidTools vailTool = ProgramValidTools.getInstance();
                        if (_selectTrackList.Count() > vailTool.FreeItems)
                        {
                            vailTool.IsExceedLimit = true;
                            operateTracks = _selectTrackList.ToList().GetRange(0, vailTool.FreeItems);
                        }
                        else
                        {
                            operateTracks = _selectTrackList.ToList();
                        }
                    }
                    else
                    {
                        operateTracks = _selectTrackList.ToList();
                    }
                }
            }

            if (operateTracks != null && operateTracks.Count() > 0)
            {
                totalCount = operateTracks.Count();
                totalSize = operateTracks.Sum(t => t.Size);
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Total Size:{0} Total Count:{1}", this.totalSize, this.totalCount));
                return operateTracks;
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region 搜索
        /// <summary>
        /// Keeps conversations whose title contains the search text, comparing both lowercased with
        /// ToLower. The first call takes a snapshot of DataItems so that later filters start from
        /// the full list; an empty search text puts the snapshot back, restores the saved
        /// IsSelected flags and drops the snapshot. Returns true when the result has entries, and
        /// for every empty search, and raises the search-changed notification on each path except a
        /// missing application.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (CachesVoiceMail == null)
            {
                // The snapshot holds the same conversation objects, so titles renamed by contact
                // matching are searchable by contact name as well as by number.
                CachesVoiceMail = DataItems.ToList();
            }
            if (System.Windows.Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                //先记录查找后选择状态
                if (CachesVoiceMail != null && CachesVoiceMail.Count > 0)
                {
                    foreach (var item in CachesVoiceMail)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                }
                //如果搜索内容为空，先还原选择状态，再清除已搜索的Model和与其相关联的记录状态
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataItems.Clear();
                    foreach (var item in CachesVoiceMail)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        DataItems.Add(item);
                    }
                    CachesVoiceMail.Clear();
                    CachesVoiceMail = null;
                    if (DataItems.Count > 0)
                    {
                        DataItems[0].IsSelected = true;
                        this.SelectedVoiceMail = DataItems[0];
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }));
                RadioNotification.getInstence().OnSearchDataChangedNotification();
                return true;
            }
            //查找符合条件的
            string lowerSearchContent = searchContent.ToLower();
            // ToLower uses the current culture's casing rules for both sides.
            List<VoiceMailConversationModel> searchVoiceMail = CachesVoiceMail.FindAll(b => b.TitleName.ToLower().Contains(lowerSearchContent));
            if (searchVoiceMail != null && searchVoiceMail.Count > 0)
            {
                //先记录业务所有项的选择状态
                foreach (var item in searchVoiceMail)
                {
                    item.IsSearchSelected = item.IsSelected;
                }
                if (System.Windows.Application.Current != null)
                {

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataItems.Clear();
                        foreach (var item in searchVoiceMail)
                        {
                            item.IsSelected = item.IsSearchSelected;
                            DataItems.Add(item);
                        }
                    }));
                }
            }
            else
            {
                DataItems.Clear();
            }
            // Whatever the filter left, the first remaining conversation is selected; an empty
            // result switches to the no-data state.
            if (DataItems != null && DataItems.Count > 0)
            {
                DataItems[0].IsSelected = true;
                this.SelectedVoiceMail = DataItems[0];
                IsHasData = Visibility.Collapsed;
                RadioNotification.getInstence().OnSearchDataChangedNotification();
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
                RadioNotification.getInstence().OnSearchDataChangedNotification();
                return false;
            }
        }
        #endregion

        #region 预览
        public override void PreViewData()
        {
        }
        #endregion

        #region Move To IOS Device
        public override void MoveToIOSDevice(bool isAll)
        {
        }
        #endregion

        /// <summary>
        /// Tip shown when records exist; GetDatas always sets it opposite to
        /// NoDataBottomTipsVisibility.
        /// </summary>
        private Visibility _hasDataBottomTipsVisibility = Visibility.Collapsed;
        public Visibility HasDataBottomTipsVisibility
        {
            get
            {
                return _hasDataBottomTipsVisibility;
            }
            set
            {

                _hasDataBottomTipsVisibility = value;
                this.OnPropertyChanged("HasDataBottomTipsVisibility");
            }
        }

        /// <summary>
        /// Starts at the default enum value, Visible, until GetDatas sets it.
        /// </summary>
        private Visibility _noDataBottomTipsVisibility;
        public Visibility NoDataBottomTipsVisibility
        {
            get
            {

                return _noDataBottomTipsVisibility;
            }
            set
            {
                _noDataBottomTipsVisibility = value;
                this.OnPropertyChanged("NoDataBottomTipsVisibility");
            }
        }
    }
}
