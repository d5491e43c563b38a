/*
 * Backs a window that lists content categories for a transfer and lets the user tick them, and,
 * when exporting to a computer, shows and changes the export folder. Each of the three
 * constructors copies a source view model's menu list into AllExportMenuItems. That setter runs
 * SelectItemHandle, which derives the tri-state select-all flag and rebuilds the selected-count
 * text block. The constructor then picks the title text and which panels show, by transfer type or
 * command type. The export folder is kept in the RecoverySingle singleton and the
 * distinct-selection flag in ProgramCaches, so both outlive this instance; callers read the choice
 * through GetSelectedMenuItems.
 */
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Model;
    using AndroidTransfer.Transfer;
    using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
    using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
    using AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// 菜单列表窗口VM
    /// </summary>
    public class SelectMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the path returned by ToolsHelperView.GetDownLoadTempPath; it is set only in
        /// InitDownLoadType and becomes the path of the Downloads entry.
        /// </summary>
        private string videoTempSavePath = "";

        #region 字段
        /// <summary>
        /// 默认下载路径
        /// </summary>
        public DownLoadToModel CurrentDownLoadType;

        /// <summary>
        /// 当前设备Model
        /// </summary>
        private AndroidTransfer.Model.DeviceDataViewModel _currentDeviceObject;

        /// <summary>
        /// 目标设备Model
        /// </summary>
        private AndroidTransfer.Model.DeviceDataViewModel _targetDeviceObject;

        /// <summary>
        /// 标题文字
        /// </summary>
        private string _selectMenuTitleDescript = "";

        /// <summary>
        /// 底部提示文本 ：读取文件更多信息
        /// </summary>
        private TextBlock _txtCaution;

        /// <summary>
        /// 底部提示文本显示隐藏
        /// </summary>
        private Visibility _txtCautionVisibilty;

        /// <summary>
        /// 选择导出路径控价显示隐藏
        /// </summary>
        private Visibility _selPathVisibilty = Visibility.Collapsed;

        /// <summary>
        /// 导出路径
        /// </summary>
        private string _exportLocation = "";

        /// <summary>
        /// 选择导出路径
        /// </summary>
        private ICommand _selectExportPathCommand;

        /// <summary>
        /// 菜单列表
        /// </summary>
        private ObservableCollection<MenuItemModel> _allExportMenuItems = new ObservableCollection<MenuItemModel>();

        /// <summary>
        /// 全选/全部选择
        /// </summary>
        private bool? _isSelectAll = false;

        /// <summary>
        /// 全选按钮是否可用
        /// </summary>
        private bool _isSelectAllEnable;

        /// <summary>
        /// 是否是差异化传输：是否选择文件后导出与已有的文件数据合集
        /// </summary>
        private bool _isDistinctSelect = ProgramCaches.getInstence().IsDistinctSelect;

        /// <summary>
        /// 私有字段：差异化导出选择
        /// </summary>
        private Visibility _distinctSelectVisibilty;

        /// <summary>
        /// Destination choices for the download combo box; InitDownLoadType clears and refills it,
        /// so calling that method again does not add duplicate entries.
        /// </summary>
        private ObservableCollection<DownLoadToModel> _downLoadToType = new ObservableCollection<DownLoadToModel>();

        /// <summary>
        /// 下载文件夹类型是个可选的下拉框
        /// </summary>
        public ObservableCollection<DownLoadToModel> DownLoadToType
        {
            get { return _downLoadToType; }
            set
            {
                _downLoadToType = value;
                OnPropertyChanged("DownLoadToType");
            }
        }

        /// <summary>
        /// 设备备份时候显示的文件夹(电脑上显示)
        /// </summary>
        private string _currentDownLoadStr;

        /// <summary>
        /// 设备备份时候显示的文件夹(电脑上显示)
        /// </summary>
        public string CurrentDownLoadStr
        {
            get { return _currentDownLoadStr; }
            set
            {
                _currentDownLoadStr = value;
                OnPropertyChanged("CurrentDownLoadStr");
            }
        }

        /// <summary>
        /// 右下脚文本统计文本块
        /// </summary>
        private TextBlock _textCountTextBlock;

        /// <summary>
        /// 右下脚文本统计文本块
        /// </summary>
        public TextBlock TextCountTextBlock
        {
            // Each call to CreateSelecteCoutTextBlock assigns a new TextBlock here instead of
            // editing the old one, so the change notification hands the view a whole new element
            // to display.
            get { return _textCountTextBlock; }
            set
            {
                _textCountTextBlock = value;
                base.OnPropertyChanged("TextCountTextBlock");
            }
        }

        #endregion 字段

        #region 公共属性
        /// <summary>
        /// 标题文字
        /// </summary>
        public string SelectMenuTitleDescript
        {
            get { return _selectMenuTitleDescript; }
            set
            {
                _selectMenuTitleDescript = value;
                OnPropertyChanged("SelectMenuTitleDescript");
            }
        }

        /// <summary>
        /// 设备数据Model
        /// </summary>
        public AndroidTransfer.Model.DeviceDataViewModel CurrentDeviceObject
        {
            get { return _currentDeviceObject; }
            set
            {
                _currentDeviceObject = value;
                OnPropertyChanged("CurrentDeviceObject");
            }
        }

        /// <summary>
        /// 目标设备Model
        /// </summary>
        public AndroidTransfer.Model.DeviceDataViewModel TargetDeviceObject
        {
            get { return _targetDeviceObject; }
            set
            {
                _targetDeviceObject = value;
                OnPropertyChanged("TargetDeviceObject");
            }
        }

        /// <summary>
        ///  底部提示文本 ：读取文件更多信息
        /// </summary>
        public TextBlock TxtCaution
        {
            get { return _txtCaution; }
            set
            {
                _txtCaution = value;
                OnPropertyChanged("TxtCaution");
            }
        }

        /// <summary>
        /// 导出位置:如果是导出到电脑显示，不是显示隐藏
        /// </summary>
        public Visibility SelPathVisibilty
        {
            get { return _selPathVisibilty; }
            set
            {
                _selPathVisibilty = value;
                OnPropertyChanged("SelPathVisibilty");
            }
        }

        /// <summary>
        /// 底部提示文本显示隐藏
        /// </summary>
        public Visibility TxtCautionVisibilty
        {
            get { return _txtCautionVisibilty; }
            set
            {
                _txtCautionVisibilty = value;
                OnPropertyChanged("TxtCautionVisibilty");
            }
        }

        /// <summary>
        /// 导出路径
        /// </summary>
        public string ExportLocation
        {
            get { return _exportLocation; }
            set
            {
                _exportLocation = value;
                OnPropertyChanged("ExportLocation");
            }
        }

        /// <summary>
        /// 选择导出路径
        /// </summary>
        public ICommand SelectExportPathCommand
        {
            // Each read returns a new RelayCommand that runs SelectExportPath, so the command the
            // view binds to always opens the folder dialog.
            get
            {
                return new RelayCommand((param) =>
                {
                    SelectExportPath();
                });
            }
            set
            {
                _selectExportPathCommand = value;
                OnPropertyChanged("SelectExportPathCommand");
            }
        }

        /// <summary>
        /// 菜单列表
        /// </summary>
        public ObservableCollection<MenuItemModel> AllExportMenuItems
        {
            get { return _allExportMenuItems; }
            // Assigning a new list immediately recomputes IsSelectAll, IsSelectAllEnable and the
            // count text through SelectItemHandle. Changing an item's IsSelected later does not
            // trigger this, so whoever changes selection must call SelectItemHandle again.
            set
            {
                _allExportMenuItems = value;
                this.SelectItemHandle();
                base.OnPropertyChanged("AllExportMenuItems");
            }
        }

        /// <summary>
        /// 全选/全部选择
        /// </summary>
        public bool? IsSelectAll
        {
            get { return _isSelectAll; }
            set
            {
                _isSelectAll = value;
                OnPropertyChanged("IsSelectAll");
            }
        }

        /// <summary>
        /// 全选按钮是否可用
        /// </summary>
        public bool IsSelectAllEnable
        {
            get { return _isSelectAllEnable; }
            set
            {
                _isSelectAllEnable = value;
                OnPropertyChanged("IsSelectAllEnable");
            }
        }

        /// <summary>
        /// 公共属性：差异化导出选择
        /// </summary>
        public bool IsDistinctSelect
        {
            get
            {
                return this._isDistinctSelect;
            }

            // Writing the value back to the ProgramCaches singleton lets the next instance start
            // with the same choice, because the field's initial value is read from there.
            set
            {
                this._isDistinctSelect = value;
                ProgramCaches.getInstence().IsDistinctSelect = this._isDistinctSelect;
                this.OnPropertyChanged("IsDistinctSelect");
            }
        }


        /// <summary>
        /// 公共属性：差异化导出选择
        /// </summary>
        public Visibility DistinctSelectVisibilty
        {
            get
            {
                return this._distinctSelectVisibilty;
            }

            set
            {
                this._distinctSelectVisibilty = value;
                OnPropertyChanged("DistinctSelectVisibilty");
            }
        }
        #endregion 公共属性

        #region 构造方法

        /// <summary>
        /// 传入ViewModel
        /// </summary>
        /// <param name="allToPCiTunesVM">全部功能VM</param>
        public SelectMenuViewModel(TransferAllManagerViewModel allToPCiTunesVM)
        {
            // The ObservableCollection constructor copies the source items into a new collection,
            // so adding or removing items here leaves the source view model's list unchanged.
            this.AllExportMenuItems = new ObservableCollection<MenuItemModel>(allToPCiTunesVM.AllExportMenuItems);
            string exportType = "";
            // Device-to-device transfers (content to device and clone) take an early exit at the
            // end of this branch. Because of that, the shared title and caution lines at the end
            // of the constructor never run for them.
            if (allToPCiTunesVM.transferType == AllExportTypeEnum.ContentToDevice || allToPCiTunesVM.transferType == AllExportTypeEnum.Clone)
            {
                string tspName = allToPCiTunesVM.TargetDeviceObject.DeviceName;
                if (!string.IsNullOrEmpty(tspName))
                {
                    // Names longer than 20 characters are cut to their first 19 characters plus
                    // "...". For example, a 25-character name becomes 22 characters, while a name
                    // of exactly 20 characters is kept whole.
                    if (tspName.Count() > 20)
                    {
                        tspName = tspName.Substring(0, 19) + "...";
                    }
                }



                // deviceName is used only for the content-to-device title. The clone title below
                // formats the bare, truncated name instead.
                string deviceName = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Descript_TODevice"), tspName);

                switch (allToPCiTunesVM.transferType)
                {
                    //传输到设备显示和克隆设备略有不同
                    case AllExportTypeEnum.ContentToDevice:
                        {
                            SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("ToDeviceiTunes_SelectDeviceItem_Descript"), deviceName);
                            //底部提示隐藏
                            TxtCautionVisibilty = Visibility.Collapsed;
                            break;
                        }
                    case AllExportTypeEnum.Clone:
                        {
                            // Only the clone path builds the caution text. It never sets
                            // TxtCautionVisibilty, so that property keeps the enum's default
                            // value, Visibility.Visible, and the caution shows.
                            CreateCautionText();
                            //克隆提示文言不同
                            SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("CloneDevice_SelectDeviceItem_Descript"), tspName);
                            break;
                        }

                }
                //选择导出位置隐藏
                SelPathVisibilty = Visibility.Collapsed;
                // Returning here skips the title assignment at the end, so the title set in the
                // switch above is the one that stays.
                return;
            }
            else if (allToPCiTunesVM.transferType == AllExportTypeEnum.ExportToPC)
            {

                #region 差异化处理
                // Only this path collapses the distinct-selection option. Every other path leaves
                // the field at its default, Visibility.Visible.
                DistinctSelectVisibilty = Visibility.Collapsed;

                #endregion

                exportType = LanguageResManager.GetResourceValue("ToTransfer_Descript_TOPC");
                SelPathVisibilty = Visibility.Visible;
                RecoverySingle recoverySingleobj = RecoverySingle.CreateInstence();
                // InitRecoveryConfig is called only when no export path is stored yet, and it runs
                // before ExportPath is copied into the bound ExportLocation.
                if (String.IsNullOrEmpty(recoverySingleobj.ExportPath))
                {
                    recoverySingleobj.InitRecoveryConfig();
                }
                ExportLocation = recoverySingleobj.ExportPath;
                // Fills the download destination list, which only the export-to-computer path of
                // this constructor uses.
                InitDownLoadType();
            }
            else
            {
                SelPathVisibilty = Visibility.Collapsed;
                exportType = LanguageResManager.GetResourceValue("ToTransfer_Title_TOiTunes");
            }
            // Reached only by the export-to-computer and iTunes paths, since the device paths
            // returned earlier.
            SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("ToDeviceiTunes_SelectDeviceItem_Descript"), exportType);
            TxtCautionVisibilty = Visibility.Collapsed;
        }

        /// <summary>
        /// 传入ViewModel
        /// </summary>
        /// <param name="allToPCiTunesVM">全部功能VM</param>
        /// <param name="commandType">操作类型 导出到PC和导出到iTunes可以选择导出位置,菜单文案不同</param>
        public SelectMenuViewModel(AllToPCiTunesViewModel allToPCiTunesVM, CommandType commandType)
        {
            // Same flow as the constructor below it, but the menu list comes from CanExportMenus
            // of this view model type.
            this.AllExportMenuItems = new ObservableCollection<MenuItemModel>(allToPCiTunesVM.CanExportMenus);
            string exportType = "";
            // The export wording depends on the view model's AllExportType, while the visibility
            // of the path selector below depends on commandType; the two are chosen separately.
            if (allToPCiTunesVM.AllExportType == AllExportTypeEnum.ExportToPC)
            {
                exportType = LanguageResManager.GetResourceValue("ToTransfer_Descript_TOPC");
            }
            else
            {
                exportType = LanguageResManager.GetResourceValue("ToTransfer_Title_TOiTunes");
            }
            SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_SelectDeviceItem_Descript"), exportType);

            RecoverySingle recoverySingleobj = RecoverySingle.CreateInstence();
            if (String.IsNullOrEmpty(recoverySingleobj.ExportPath))
            {
                recoverySingleobj.InitRecoveryConfig();
            }
            ExportLocation = recoverySingleobj.ExportPath;
            TxtCautionVisibilty = Visibility.Collapsed;
            // The folder selector shows only for the ExportToPC and AddToPC command types; for any
            // other command it is collapsed, even though ExportLocation is still filled in.
            if (commandType == CommandType.ExportToPC || commandType == CommandType.AddToPC)
            {
                //是导出到电脑 显示导出位置
                SelPathVisibilty = Visibility.Visible;

             
            }
            else
            {
                SelPathVisibilty = Visibility.Collapsed;
            }


        }

        /// <summary>
        /// 传入ViewModel
        /// </summary>
        /// <param name="allToPCiTunesVM">全部功能VM</param>
        /// <param name="commandType">操作类型 导出到PC和导出到iTunes可以选择导出位置,菜单文案不同</param>
        public SelectMenuViewModel(AndriodToPCiTunesViewModel allToPCiTunesVM, CommandType commandType)
        {
            // Mirrors the AllToPCiTunesViewModel constructor for the Android view model type: same
            // title key, same export-path loading, same rule for when the selector shows.
            this.AllExportMenuItems = new ObservableCollection<MenuItemModel>(allToPCiTunesVM.CanExportMenus);
            string exportType = "";
            if (allToPCiTunesVM.AllExportType == AllExportTypeEnum.ExportToPC)
            {
                exportType = LanguageResManager.GetResourceValue("ToTransfer_Descript_TOPC");
            }
            else
            {
                exportType = LanguageResManager.GetResourceValue("ToTransfer_Title_TOiTunes");
            }
            SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_SelectDeviceItem_Descript"), exportType);

            RecoverySingle recoverySingleobj = RecoverySingle.CreateInstence();
            if (String.IsNullOrEmpty(recoverySingleobj.ExportPath))
            {
                recoverySingleobj.InitRecoveryConfig();
            }
            ExportLocation = recoverySingleobj.ExportPath;
            TxtCautionVisibilty = Visibility.Collapsed;
            // As in the other command-type constructor, only ExportToPC and AddToPC show the
            // export folder selector.
            if (commandType == CommandType.ExportToPC || commandType == CommandType.AddToPC)
            {
                //是导出到电脑 显示导出位置
                SelPathVisibilty = Visibility.Visible;


            }
            else
            {
                SelPathVisibilty = Visibility.Collapsed;
            }
        }
        #endregion 构造方法

        #region 方法

        /// <summary>
        /// 创建底部文字
        /// </summary>
        private void CreateCautionText()
        {
            // Builds the clone warning in code as a fixed-width (548), wrapping TextBlock exposed
            // through TxtCaution. It holds a red first part, two parts in the explain color each
            // starting with a space, and then an inline button that opens the instructions page.
            string tip1 = LanguageResManager.GetResourceValue("MergeDevice_SelectDeviceItem_Caution");
            string tip2 = " " + LanguageResManager.GetResourceValue("MergeDevice_SelectDeviceItem_Caution1");
            string tip3 = LanguageResManager.GetResourceValue("MergeDevice_SelectDeviceItem_Caution2");
            TxtCaution = new TextBlock();
            TxtCaution.Width = 548;
            TxtCaution.TextWrapping = System.Windows.TextWrapping.Wrap;
            Run run1 = new Run();
            run1.Text = tip1;
            run1.Foreground = new SolidColorBrush(Colors.Red);
            Run run2 = new Run();
            run2.Text = tip2;
            run2.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");

            // The button is embedded through InlineUIContainer so it flows with the wrapped text,
            // and its command calls OpenReadMoreWebPage when clicked.
            FontButtonControl fontButton = UITools.CreateReviewBtn("ReadMoreStyle");
            fontButton.Command = new RelayCommand((parms) =>
            {
                OpenReadMoreWebPage();
            });
            fontButton.Margin = new Thickness(4, 0, 0, -3);
            TxtCaution.Inlines.Add(run1);
            TxtCaution.Inlines.Add(run2);
            TxtCaution.Inlines.Add(new Run(" " + tip3) { Foreground = LanguageResManager.GetBrushValue("ExplainFontColor") });
            TxtCaution.Inlines.Add(new InlineUIContainer(fontButton));
        }

        private void OpenReadMoreWebPage()
        {
            // The culture name is tested with Contains in the order de, fr, jp, es, and the first
            // match picks the URL. For example, a name containing "fr" and no "de" gets
            // Clone_Instruction_Url_fr; a name matching none of them keeps the default URL.
            string operaName = LanguageResManager.GetCultureDomainName();
            string url = LanguageResManager.GetResourceValue("Clone_Instruction_Url");
            if (operaName.Contains("de"))
            {
                url = LanguageResManager.GetResourceValue("Clone_Instruction_Url_de");
            }
            else if (operaName.Contains("fr"))
            {
                url = LanguageResManager.GetResourceValue("Clone_Instruction_Url_fr");
            }
            else if (operaName.Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("Clone_Instruction_Url_jp");
            }
            else if (operaName.Contains("es"))
            {
                url = LanguageResManager.GetResourceValue("Clone_Instruction_Url_es");
            }
            // If the resource lookup gives an empty or null URL, no page is opened.
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        /// <summary>
        /// 获取当前选择的菜单列表
        /// </summary>
        /// <returns>当前选择的菜单列表</returns>
        public List<MenuItemModel> GetSelectedMenuItems()
        {
            // Returns null when the list is missing or empty, but an empty list when items exist
            // and none are selected. Callers must handle both cases.
            if (AllExportMenuItems == null || AllExportMenuItems.Count == 0)
            {
                return null;
            }
            // Compares with == true because IsSelected is matched exactly; only items whose flag
            // is set are returned, in list order.
            return AllExportMenuItems.Where(m => m.IsSelected == true).ToList();
        }

        /// <summary>
        /// 选择导出路径
        /// </summary>
        private void SelectExportPath()
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog result is not checked; a cancelled dialog is caught by the empty
            // SelectedPath test below, because a new dialog starts with no path.
            folderDialog.ShowDialog();
            if (!string.IsNullOrEmpty(folderDialog.SelectedPath))
            {
                RecoverySingle rsg = RecoverySingle.CreateInstence();

                // The folder is accepted only if CheckIsCanCreateFile passes. It is then written
                // to the config, stored on the singleton for the other constructors to read, and
                // shown through ExportLocation, in that order. If the check fails, an alert opens
                // and the old path stays.
                if (SingleTransfer.GetInstance().CheckIsCanCreateFile(folderDialog.SelectedPath))
                {
                    rsg.WirteExportLocalToConfig(folderDialog.SelectedPath);
                    rsg.ExportPath = folderDialog.SelectedPath;
                    ExportLocation = folderDialog.SelectedPath;
                }
                else
                {
                    string content = LanguageResManager.GetResourceValue("CreateFileError");
                    ToolsHelperView.OpenConfirmWindow(content, ButtonType.Ok, false, "", ImageType.Alert);
                }

            }
        }

        #endregion 方法

        #region 新需求

        /// <summary>
        /// 菜单列表加载完成处理：检测是否可全选
        /// </summary>
        public void SelectItemHandle()
        {
            // Sets the tri-state select-all flag: true when every item is selected, null when only
            // some are, false when none are. For example, 2 of 5 selected gives null and 5 of 5
            // gives true. An empty or null list disables the select-all box and clears it.
            if (AllExportMenuItems != null && AllExportMenuItems.Count > 0)
            {
                IsSelectAllEnable = true;

                List<MenuItemModel> selectMenu = AllExportMenuItems.ToList().FindAll(p => p.IsSelected);
                if (selectMenu != null && selectMenu.Count > 0)
                {
                    if (selectMenu.Count == AllExportMenuItems.Count)
                    {
                        IsSelectAll = true;
                    }
                    else
                    {
                        IsSelectAll = null;
                    }
                }
                else
                {
                    IsSelectAll = false;
                }
            }
            else
            {
                //取消全选功能
                IsSelectAllEnable = false;
                IsSelectAll = false;
            }
            // The count text is rebuilt at every check, so it always matches the selection state
            // that was just computed.
            CreateSelecteCoutTextBlock();
        }

        public void InitDownLoadType()
        {
            // Builds four entries in a fixed order: Documents, Downloads, Desktop, Other.
            // CurrentDownLoadStr is set to the Downloads label, to match the default chosen below.
            this.DownLoadToType.Clear();
            this.videoTempSavePath = ToolsHelperView.GetDownLoadTempPath();
            this.CurrentDownLoadStr = LanguageResManager.GetResourceValue("downloadVideoPath_Download");
            DownLoadToModel doucment = new DownLoadToModel();
            doucment.ResourceKeyName = "downloadVideoPath_Document";
            doucment.DisplayType = LanguageResManager.GetResourceValue(doucment.ResourceKeyName);
            doucment.DownloadType = DownLoadType.Documents;
            string userDocument = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (String.IsNullOrEmpty(userDocument) || !Directory.Exists(userDocument))
            {
                userDocument = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            // The Documents entry's path is the user's Personal special folder.
            doucment.DownLoadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this.DownLoadToType.Add(doucment);
            DownLoadToModel download = new DownLoadToModel();
            download.ResourceKeyName = "downloadVideoPath_Download";
            download.DisplayType = LanguageResManager.GetResourceValue(download.ResourceKeyName);
            download.DownloadType = DownLoadType.Downloads;
            //低内存 下载视频文件到download文件夹
            download.DownLoadPath = this.videoTempSavePath;
            // Downloads is the default destination. CurrentDownLoadType is a plain field with no
            // change notification, so the view is not told when it changes.
            this.CurrentDownLoadType = download;
            this.DownLoadToType.Add(download);
            DownLoadToModel desk = new DownLoadToModel();
            desk.ResourceKeyName = "downloadVideoPath_Desk";
            desk.DisplayType = LanguageResManager.GetResourceValue(desk.ResourceKeyName);
            desk.DownloadType = DownLoadType.Desktop;
            desk.DownLoadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            this.DownLoadToType.Add(desk);
            // The Other entry is given no DownLoadPath; only its label, from the resource key, and
            // its DownloadType are set.
            DownLoadToModel other = new DownLoadToModel();
            other.ResourceKeyName = "MenuItem_id_30";
            other.DisplayType = LanguageResManager.GetResourceValue(other.ResourceKeyName);
            other.DownloadType = DownLoadType.Other;
            this.DownLoadToType.Add(other);
        }

        /// <summary>
        /// 获取目录名
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public string GetDirectoryName(string directoryPath)
        {
            // Path.GetFileName returns the last path segment. For example, "D:\Export\Videos"
            // gives "Videos", while a path ending in a separator, such as "D:\Export\", gives an
            // empty string.
            return Path.GetFileName(directoryPath);
        }
        #endregion

        #region 右下角统计信息
        /// <summary>
        /// 创建已选项统计的文本块 "4 Selected items"
        /// </summary>
        public void CreateSelecteCoutTextBlock()
        {
            // Adds up CountNumber over the selected items rather than counting the items
            // themselves. For example, two selected categories holding 3 and 5 entries give 8.
            int SelectCount = 0;
            if (AllExportMenuItems != null)
            {
                foreach (var item in AllExportMenuItems)
                {
                    if (item.IsSelected)
                    {
                        SelectCount += item.CountNumber;
                    }
                }
            }
            TextCountTextBlock = new TextBlock();
            TextCountTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
            TextCountTextBlock.FontSize = 12;
            // The plural resource is used only for counts above 1, so both 0 and 1 use the
            // singular text.
            string formatDeviceName = LanguageResManager.GetResourceValue(SelectCount > 1 ? "DM_Selected_items" : "DM_Selected_item");
            // Splitting on the placeholder lets the number be shown as its own colored Run. For a
            // text such as "Selected: {0} items", the parts "Selected: " and " items" surround the
            // count.
            var formats = formatDeviceName.Split(new[] { "{0}" }, StringSplitOptions.None);
            if (formats.Length == 2)
            {
                Run run1 = new Run();
                run1.Text = formats[0];
                TextCountTextBlock.Inlines.Add(run1);
                Run run2 = new Run();
                run2.Text = SelectCount.ToString();
                run2.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                TextCountTextBlock.Inlines.Add(run2);
                Run run3 = new Run();
                run3.Text = formats[1];
                TextCountTextBlock.Inlines.Add(run3);
            }
            else
            {
                // If the text has no placeholder or more than one, it is formatted as a single
                // plain string, and the number gets no separate color.
                TextCountTextBlock.Text = string.Format(formatDeviceName, SelectCount);
            }
        }
        #endregion 右下脚文本统计信息
    }
}
