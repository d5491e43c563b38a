/*
 * Backs the Android file manager screen: it lists device folders through one shared HttpDocument
 * client and drives import, delete, rename, new folder, move, export to PC and preview. The
 * constructor builds the toolbar buttons, the category tabs and the storage roots, then opens the
 * first root. GetChildrenRoot loads each folder on a worker thread with paged queries, keeps a
 * copy per path and publishes the rows to DataItems through the UI dispatcher. Most commands first
 * pass a device-status check and an SD card permission check, then make their HttpDocument calls
 * on their own thread. Those threads and the UI share the selection, the history lists, the
 * counters and the IsSkip and IsSuspend flags.
 */
using SqliteDAO.Utility;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MainFuncViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolsHelper.GoogleTracing;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate
{
    /// <summary>
    /// Derives from ViewModelBase, whose OnPropertyChanged each bindable setter here calls after
    /// storing its value. Setters that never call it, such as IsSkip, IsSuspend or IsDropImport,
    /// are plain flags and the view is not told when they change.
    /// </summary>
    public class AndroidFileManageViewModel : ViewModelBase
    {
        #region Event
        /// <summary>
        /// Guards OnRefreshCommandMethod: while it is true, a System-category refresh starts no new
        /// loader thread. It is set when a refresh thread starts. The GetChildrenRoot worker clears
        /// it after a device query, but its cache-hit path returns before reaching that point.
        /// </summary>
        private bool _isRefresh;
        /// <summary>
        /// TransferTitleChangedEvent receives localized status text from ExportToPC and
        /// SkipCommand. TransferFileNameEvent and TransferProgressEvent relay the client's item and
        /// progress callbacks during export. TransferCompleteEvent is raised once at the end of
        /// ExportToPC with the final SucessCount and TotalCount, on whatever thread ran the export.
        /// </summary>
        public event TransferTitleChangedHandle TransferTitleChangedEvent;
        public event TransferFileNameHandle TransferFileNameEvent;
        public event TransferProgressHandle TransferProgressEvent;
        public event TransferCompleteHandle TransferCompleteEvent;
        public delegate void TransferTitleChangedHandle(string title);
        public delegate void TransferFileNameHandle(string fileName);
        public delegate void TransferProgressHandle(double progress);
        public delegate void TransferCompleteHandle(double successCount, double totalCount);

        /// <summary>
        /// True while the import thread works through its queue. OnAddCommandMethod reads it to add
        /// new picks to the running queue instead of starting a second thread, and
        /// CanExcuteForwardBack blocks history navigation while it is set. The import thread clears
        /// it when its loop ends, and CleanCaches clears it too.
        /// </summary>
        public bool isOperating = false;
        /// <summary>
        /// One HTTP client for the device, shared by every command, loader and worker thread.
        /// Several methods create it again from the device address when it is null. Its SD card
        /// flag is shared state: callers set it to true just before an SD card call and back to
        /// false right after, and GetHttpDocuments sets it from CurrMenuItem on every query.
        /// </summary>
        public HttpDocument _httpDocument;

        /// <summary>
        /// The view that hosts this model. It is assigned from outside and may be null. This class
        /// uses it for the transfer panel, the search box, list focus and sliding the export panel
        /// away. CleanCaches clears it.
        /// </summary>
        public AndroidFileManagerControl androidFileManagerControl = null;

        private CommonModelLibrary.Model.ARDeviceInfo _currentAndroidDevice;
        private ImportSystemFileViewModel transferVM = null;

        /// <summary>
        /// Records which kind of operation was started last: OnAddCommandMethod sets Adding and
        /// OnToPCCommandMethod sets Topc.
        /// </summary>
        public OperateTypeEnum fastDriveOperate = OperateTypeEnum.Adding;

        #endregion

        #region 界面变量
        /// <summary>
        /// 根目录
        /// </summary>
        private FolderItemViewModel rootDirectory = null;

        /// <summary>
        /// 当前菜单项
        /// </summary>
        public FolderItemViewModel _currMenuItem;
        /// <summary>
        /// The storage root being browsed, internal storage or an SD card. CreateDiskList and
        /// SwitchPathContent assign it. Its IsSDCard flag decides whether device calls carry the SD
        /// card flag and whether CheckSdCardPermission runs a real check. The setter copies
        /// TitleName into SelCategoryText, so assigning null throws.
        /// </summary>
        public FolderItemViewModel CurrMenuItem
        {
            get { return _currMenuItem; }
            set
            {
                _currMenuItem = value;
                SelCategoryText = _currMenuItem.TitleName;
            }
        }

        /// <summary>
        /// 当前选择菜单名字
        /// </summary>
        public string _selCategoryText = "";
        public string SelCategoryText
        {
            get { return _selCategoryText; }
            set
            {
                _selCategoryText = value;
                OnPropertyChanged("SelCategoryText");
            }
        }

        
        /// <summary>
        /// 数据视图包含列表
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel> _dataItems =
            new System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel>();
        /// <summary>
        /// Rows shown in the file list. Code either clears and refills it in place or replaces it
        /// with a new ObservableCollection, and a replacement raises the DataItems change so the
        /// view rebinds. Rows whose DownLoadingVisibility is Visible are import placeholders, and
        /// the selection helpers leave them out.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        /// <summary>
        /// 当前选中的文件类别
        /// </summary>
        private AndroidFileTypeModel selectFileTypeModel;

        /// <summary>
        /// 菜单栏面板包含角标列表
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<AndroidFileTypeModel> _fileTypeList =
            new System.Collections.ObjectModel.ObservableCollection<AndroidFileTypeModel>();
        /// <summary>
        /// Category tabs, filled once by CreateFileTypeList. Index 0 is the System (all files)
        /// entry. InitRootFolder, GetChildrenRoot, CheckIsCanMoveFile, OnRefreshCommandMethod and
        /// MoveFileWindow_LoadSucessEvent reach the root folder list through FileTypeList[0], so
        /// that entry must stay first.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AndroidFileTypeModel> FileTypeList
        {
            get { return _fileTypeList; }
            set
            {
                _fileTypeList = value;
                OnPropertyChanged("FileTypeList");
            }
        }

        /// <summary>
        /// 菜单栏列表
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel> _menuItemCollection =
          new System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel>();
        /// <summary>
        /// Storage roots built by CreateDiskList, one per distinct root path. SwitchPathContent
        /// compares the selected folder with these items by reference to tell that a root was
        /// chosen.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel> MenuItemCollection
        {
            get { return _menuItemCollection; }
            set
            {
                _menuItemCollection = value;
                OnPropertyChanged("MenuItemCollection");
            }
        }

        /// <summary>
        ///  Excute pathbuttons to PathUserControl
        /// </summary>
        private System.Windows.Controls.UserControl _pathUserControl;
        /// <summary>
        /// Breadcrumb shown above the list. SwitchPathContent builds a new UserControl for it on
        /// each navigation.
        /// </summary>
        public System.Windows.Controls.UserControl PathUserControl
        {
            get { return _pathUserControl; }
            set
            {
                _pathUserControl = value;
                OnPropertyChanged("PathUserControl");
            }
        }

        /// <summary>
        /// 是否停止传输
        /// </summary>
        private bool _isSkip;
        /// <summary>
        /// Stop flag for the import loop and the export. SkipCommand sets it. OnAddCommandMethod
        /// and ExportToPC reset it to false before they start, so a stop only affects the transfer
        /// running at that time.
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        /// <summary>
        /// 是否暂停传输
        /// </summary>
        private bool _isSuspend;
        /// <summary>
        /// Pause flag read by CheckSuspendThread. PauseCommand sets it. StartCommand and
        /// SkipCommand clear it and then release the waiting worker through ResetThread.
        /// </summary>
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        /// <summary>
        /// Releases a worker blocked in CheckSuspendThread. One Set on an AutoResetEvent lets
        /// exactly one waiting thread through and then resets. If no thread is waiting, the event
        /// stays signalled and the next WaitOne returns at once.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                this.autoReset.Set();
            }
        }

        /// <summary>
        /// The import loop calls this at the start of each pass, so a pause takes effect between
        /// files rather than inside one. The worker blocks until StartCommand or SkipCommand calls
        /// ResetThread.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                this.autoReset.WaitOne();
            }
        }

        /// <summary>
        /// 限制弹窗常量
        /// </summary>
        private bool _isLimitWinOcurd;
        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        /// <summary>
        /// Icon cache shared by all instances. The key is "folder" or the type string from
        /// FileImageManager.GetFileType, so each icon is created once per process and every row of
        /// that type reuses the same ImageSource.
        /// </summary>
        private static Dictionary<string, ImageSource> allFileIcons = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Starts unsignalled, so the first CheckSuspendThread call made while IsSuspend is true
        /// blocks until ResetThread is called.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 传输进度背景色
        /// </summary>
        private string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        public string ProcessForeGround
        {
            get { return _processForeGround; }
            set
            {
                _processForeGround = value;
                OnPropertyChanged("ProcessForeGround");
            }
        }

        private string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        public string CompleteForeGround
        {
            get { return _completeForeGround; }
            set
            {
                _completeForeGround = value;
                OnPropertyChanged("CompleteForeGround");
            }
        }

        /// <summary>
        /// The folder whose contents are listed. Navigation, loading, import targets, new folder
        /// and rename checks all read it. Import rows use it as their destination.
        /// </summary>
        private FolderItemViewModel _selectedFileItem;
        public FolderItemViewModel SelectedFileItem
        {
            get { return _selectedFileItem; }
            set
            {
                _selectedFileItem = value;
                OnPropertyChanged("SelectedFileItem");
            }
        }

        private bool? _isSelectedAll = false;
        public bool? IsSelectedAll
        {
            get { return _isSelectedAll; }
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged("IsSelectedAll");
            }
        }

        /// <summary>
        ///  当前文件夹类别
        /// </summary>
        public ImageSource _curFolderTypeIcon = LanguageResManager.GetImageSourceValue("MD_FileManager_ISImage");
        /// <summary>
        /// SwitchPathContent sets this to the SD card image or the internal storage image whenever
        /// a storage root becomes current.
        /// </summary>
        public ImageSource CurFolderTypeIcon
        {
            get { return _curFolderTypeIcon; }
            set
            {
                _curFolderTypeIcon = value;
                OnPropertyChanged("CurFolderTypeIcon");
            }
        }

        /// <summary>
        ///  SD Card can import char
        /// </summary>
        private bool _isSwitch;
        public bool IsSwitch
        {
            get { return _isSwitch; }
            set { _isSwitch = value; }
        }

        /// <summary>
        /// drag,导入标志位
        /// </summary>
        private bool _isDropImport;
        /// <summary>
        /// Drag-and-drop import: the view sets this together with DropFilePathes before calling
        /// OnAddCommandMethod. That method then takes the dropped paths instead of opening a file
        /// dialog, and it clears both fields so the next Add opens the dialog again.
        /// </summary>
        public bool IsDropImport
        {
            get { return _isDropImport; }
            set { _isDropImport = value; }
        }

        /// <summary>
        ///  导入列表
        /// </summary>
        private string[] _dropFilePathes;
        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }

        /// <summary>
        /// drag,是否允许拖动导入
        /// </summary>
        private bool _isAllowFileDrop = true;
        public bool IsAllowFileDrop
        {
            get { return _isAllowFileDrop; }
            set
            {
                _isAllowFileDrop = value;
                OnPropertyChanged("IsAllowFileDrop");
            }
        }

        private Visibility _isGridViewVisiable = Visibility.Collapsed;
        /// <summary>
        /// Grid and tile visibility are set as a pair by SwitchMediaViewToGrieViewMethod and
        /// SwitchMediaViewToTileViewMethod, so after either call at most one of them is Visible.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable = Visibility.Collapsed;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }

        private Visibility _isDataLoading = Visibility.Collapsed;
        /// <summary>
        /// Every set, even to the same value, also updates the main window's top border line and
        /// the LoadingControl. Visible removes the line and creates the spinner; any other value
        /// restores the line and drops the spinner. GetChildrenRoot sets it to Visible only when it
        /// loads a storage root.
        /// </summary>
        public Visibility IsDataLoading
        {
            get { return _isDataLoading; }
            set
            {
                _isDataLoading = value;
                OnPropertyChanged("IsDataLoading");

                if (_isDataLoading == Visibility.Visible)
                {
                    SetMainWindowLineVisibility(false);
                    SetLoadingControlToView(true);
                }
                else
                {
                    SetMainWindowLineVisibility(true);
                    SetLoadingControlToView(false);
                }
            }
        }

        /// <summary>
        /// SetLoadingControlToView creates this only when it is null, so repeated Visible requests
        /// keep one spinner instance.
        /// </summary>
        private System.Windows.Controls.UserControl _loadingControl = null;
        public System.Windows.Controls.UserControl LoadingControl
        {
            get { return _loadingControl; }
            set
            {
                _loadingControl = value;
                OnPropertyChanged("LoadingControl");
            }
        }

        private System.Windows.Controls.UserControl _noDataTemplete;
        public System.Windows.Controls.UserControl NoDataTemplete
        {
            get { return _noDataTemplete; }
            set
            {
                _noDataTemplete = value;
                OnPropertyChanged("NoDataTemplete");
            }
        }

        private Visibility _isHasBorder = Visibility.Visible;
        public Visibility IsHasBorder
        {
            get { return _isHasBorder; }
            set
            {
                _isHasBorder = value;
                OnPropertyChanged("IsHasBorder");
            }
        }

        private Visibility _isHasData = Visibility.Collapsed;
        /// <summary>
        /// Visible here means the empty-state view is shown: the border is hidden and a
        /// NoDataControl for the selected category is created. Any other value restores the border
        /// and removes the template. The template work runs synchronously on the dispatcher, so
        /// worker threads can set this property directly. Without an Application, only the field
        /// and the notification change.
        /// </summary>
        public Visibility IsHasData
        {
            get { return _isHasData; }
            set
            {
                _isHasData = value;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (_isHasData == Visibility.Visible)
                        {
                            IsHasBorder = Visibility.Hidden;
                            if (selectFileTypeModel != null)
                            {
                                NoDataTemplete = new NoDataControl(false, selectFileTypeModel.FileGroupType);
                            }
                        }
                        else
                        {
                            IsHasBorder = Visibility.Visible;
                            NoDataTemplete = null;
                        }
                    }));
                }
                OnPropertyChanged("IsHasData");
            }
        }

        private bool _isGridViewChecked = false;
        public bool IsGridViewChecked
        {
            get { return _isGridViewChecked; }
            set
            {
                _isGridViewChecked = value;
                OnPropertyChanged("IsGridViewChecked");
            }
        }

        /// <summary>
        /// 当前选中试图列表
        /// </summary>
        private bool _isTileViewChecked = true;
        public bool IsTileViewChecked
        {
            get { return _isTileViewChecked; }
            set
            {
                _isTileViewChecked = value;
                OnPropertyChanged("IsTileViewChecked");
            }
        }

        private bool _isDragExport = false;
        /// <summary>
        /// Set by the view for a drag export. ExportToPC then takes DragExportFolderPath as the
        /// target and clears this flag, so the next export falls back to the configured folder.
        /// </summary>
        public bool IsDragExport
        {
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }

        private string _dragExportFolderPath = string.Empty;
        public string DragExportFolderPath
        {
            get { return _dragExportFolderPath; }
            set { _dragExportFolderPath = value; }
        }

        private bool _isRefreshEnable = true;
        /// <summary>
        /// Setting this also sets IsMoveEnable to the same value. The import thread turns both off
        /// while it runs and back on when its loop ends.
        /// </summary>
        public bool IsRefreshEnable
        {
            get { return _isRefreshEnable; }
            set
            {
                _isRefreshEnable = value;
                IsMoveEnable = value;
                OnPropertyChanged("IsRefreshEnable");
            }
        }

        private bool _isRenameEnable = true;
        public bool IsRenameEnable
        {
            get { return _isRenameEnable; }
            set
            {
                _isRenameEnable = value;
                OnPropertyChanged("IsRenameEnable");
            }
        }

        private bool _isMoveEnable = true;
        public bool IsMoveEnable
        {
            get { return _isMoveEnable; }
            set
            {
                _isMoveEnable = value;
                OnPropertyChanged("IsMoveEnable");
            }
        }

        private bool _isToPCEnabled = true;
        public bool IsToPCEnabled
        {
            get { return _isToPCEnabled; }
            set
            {
                _isToPCEnabled = value;
                OnPropertyChanged("IsToPCEnabled");
            }
        }

        /// <summary>
        /// 用于菜单、工具栏、SD卡下拉区域等界面级别的Loading
        /// </summary>
        private System.Windows.Controls.UserControl _childLoadingControl;
        public System.Windows.Controls.UserControl ChildLoadingControl
        {
            get { return _childLoadingControl; }
            set
            {
                _childLoadingControl = value;
                OnPropertyChanged("ChildLoadingControl");
            }
        }

        /// <summary>
        /// 用于菜单、工具栏等界面级别的Loading是否显示
        /// </summary>
        private Visibility _childLoadingVisibility = Visibility.Collapsed;
        /// <summary>
        /// Visible disables the category tabs, creates a new LoadingControl on the dispatcher and
        /// forces IsHasData to Collapsed, so the empty-state view does not sit under the spinner.
        /// Collapsed enables the tabs again and removes the control. Several CanExecute methods
        /// read this value to block commands while a child load runs.
        /// </summary>
        public Visibility ChildLoadingVisibility
        {
            get { return _childLoadingVisibility; }
            set
            {
                _childLoadingVisibility = value;
                IsGroupTypeEnable = value == Visibility.Visible ? false : true;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ChildLoadingControl = value == Visibility.Visible ? new LoadingControl() : null;
                    }));
                }

                if (value == Visibility.Visible)
                {
                    IsHasData = Visibility.Collapsed;
                }
                OnPropertyChanged("ChildLoadingVisibility");
            }
        }

        private bool _isGroupTypeEnable = true;
        /// <summary>
        /// Turned off while ChildLoadingVisibility is Visible or while a refresh runs. The
        /// device-query path of GetChildrenRoot turns it back on.
        /// </summary>
        public bool IsGroupTypeEnable
        {
            get { return _isGroupTypeEnable; }
            set
            {
                _isGroupTypeEnable = value;
                OnPropertyChanged("IsGroupTypeEnable");
            }
        }

        private Visibility _visibilityNavigation = Visibility.Collapsed;
        public Visibility VisibilityNavigation
        {
            get { return _visibilityNavigation; }
            set
            {
                _visibilityNavigation = value;
                OnPropertyChanged("VisibilityNavigation");
            }
        }

        public int _selectedCount = 0;
        /// <summary>
        /// Set by SetSelectedCount from the checked rows of DataItems.
        /// </summary>
        public int SelectedCount
        {
            get { return _selectedCount; }
            set
            {
                _selectedCount = value;
                OnPropertyChanged("SelectedCount");
            }
        }

        private bool _isSelCategoryTextEnable = false;
        public bool IsSelCategoryTextEnable
        {
            get { return _isSelCategoryTextEnable; }
            set
            {
                _isSelCategoryTextEnable = value;
                OnPropertyChanged("IsSelCategoryTextEnable");
            }
        }

        private Visibility _visibilitySDBar = Visibility.Collapsed;
        public Visibility VisibilitySDBar
        {
            get { return _visibilitySDBar; }
            set
            {
                _visibilitySDBar = value;
                OnPropertyChanged("VisibilitySDBar");
            }
        }

        private double _pathBoxWidth = 335;
        /// <summary>
        /// Width of the breadcrumb box. CreateDiskList sets 280 when the SD card selector is shown
        /// and 425 otherwise. UserControl_Loaded keeps the breadcrumb within this width minus 40.
        /// </summary>
        public double PathBoxWidth
        {
            get { return _pathBoxWidth; }
            set
            {
                _pathBoxWidth = value;
                OnPropertyChanged("PathBoxWidth");
            }
        }

        private Visibility _isVisibileHome = Visibility.Collapsed;
        /// <summary>
        /// ExportToPC sets this to Visible just before it raises TransferCompleteEvent, and only
        /// when that event has a subscriber.
        /// </summary>
        public Visibility IsVisibileHome
        {
            get { return _isVisibileHome; }
            set
            {
                _isVisibileHome = value;
                OnPropertyChanged("IsVisibileHome");
            }
        }
        #endregion

        /// <summary>
        /// Per-folder copy of the list, keyed by folder FilePath. GetChildrenRoot stores a copy of
        /// DataItems after each device load and reads it for non-refresh navigation.
        /// RemoveDeletedListItem and SearchScanData use it too. Once it holds more than 100
        /// entries, GetChildrenRoot removes the entry enumerated first before each device load.
        /// </summary>
        private Dictionary<string, List<FolderItemViewModel>> _cacheDicList = new Dictionary<string, List<FolderItemViewModel>>();

        #region Init
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="currDevice"></param>
        public AndroidFileManageViewModel(ARDeviceInfo currDevice)
        {
            // Order matters here. The device is stored before the client is built from its
            // address. The button cache is built before any toolbar layout is requested.
            // CreateFileTypeList runs before InitRootFolder because InitRootFolder clears
            // FileTypeList[0]. InitRootFolder invokes on Application.Current.Dispatcher without a
            // null check, so construction needs a running WPF application.
            _currentAndroidDevice = currDevice;
            _httpDocument = new HttpDocument(_currentAndroidDevice.IPAddressPort);
            BindingToolMenuButton();
            CreateFileTypeList();
            InitRootFolder();
            LogMessager.WriteInfo("Init Android document complete.");
        }

        /// <summary>
        /// 初始化文件类别
        /// </summary>
        private void CreateFileTypeList()
        {
            // Builds the seven category tabs. Each resource key gives a localized name and an
            // image. FileGroupType selects behaviour elsewhere, and MenuItemType is the type
            // string that GetOtherHttpDocuments passes to SearchFile when a non-System tab loads.
            AndroidFileTypeModel fileTypeModel = new AndroidFileTypeModel();
            fileTypeModel.keyFileTypeName = "MenuItem_id_31";
            fileTypeModel.keyFileTypeImage = "MyFilesGroupALL";
            fileTypeModel.FileGroupName = LanguageResManager.GetResourceValue(fileTypeModel.keyFileTypeName);
            fileTypeModel.FileGroupImage = LanguageResManager.GetResourceValue(fileTypeModel.keyFileTypeImage);
            fileTypeModel.FileGroupType = MenuItemCategory.System;
            fileTypeModel.MenuItemType = "all";
            // The System (all files) tab starts selected and becomes selectFileTypeModel, so
            // folder browsing, add and rename are available before any tab is clicked.
            fileTypeModel.IsSelected = true;
            selectFileTypeModel = fileTypeModel;
            FileTypeList.Add(fileTypeModel);

            AndroidFileTypeModel documentType = new AndroidFileTypeModel();
            documentType.keyFileTypeName = "downloadVideoPath_Document";
            documentType.keyFileTypeImage = "MyFilesGroupDocument";
            documentType.FileGroupName = LanguageResManager.GetResourceValue(documentType.keyFileTypeName);
            documentType.FileGroupImage = LanguageResManager.GetResourceValue(documentType.keyFileTypeImage);
            documentType.FileGroupType = MenuItemCategory.Document;
            documentType.MenuItemType = "document";
            FileTypeList.Add(documentType);

            AndroidFileTypeModel photoType = new AndroidFileTypeModel();
            photoType.keyFileTypeName = "MenuItem_id_12";
            photoType.keyFileTypeImage = "MyFilesGroupPhoto";
            photoType.FileGroupName = LanguageResManager.GetResourceValue(photoType.keyFileTypeName);
            photoType.FileGroupImage = LanguageResManager.GetResourceValue(photoType.keyFileTypeImage);
            photoType.FileGroupType = MenuItemCategory.PhotoLibrary;
            photoType.MenuItemType = "image";
            FileTypeList.Add(photoType);

            AndroidFileTypeModel musicType = new AndroidFileTypeModel();
            musicType.keyFileTypeName = "MenuItem_id_1";
            musicType.keyFileTypeImage = "MyFilesGroupMusic";
            musicType.FileGroupName = LanguageResManager.GetResourceValue(musicType.keyFileTypeName);
            musicType.FileGroupImage = LanguageResManager.GetResourceValue(musicType.keyFileTypeImage);
            musicType.FileGroupType = MenuItemCategory.Music;
            musicType.MenuItemType = "audio";
            FileTypeList.Add(musicType);

            AndroidFileTypeModel videoType = new AndroidFileTypeModel();
            videoType.keyFileTypeName = "MenuItem_id_6";
            videoType.keyFileTypeImage = "MyFilesGroupVideo";
            videoType.FileGroupName = LanguageResManager.GetResourceValue(videoType.keyFileTypeName);
            videoType.FileGroupImage = LanguageResManager.GetResourceValue(videoType.keyFileTypeImage);
            videoType.FileGroupType = MenuItemCategory.Movies;
            videoType.MenuItemType = "video";
            FileTypeList.Add(videoType);

            AndroidFileTypeModel apkType = new AndroidFileTypeModel();
            apkType.keyFileTypeName = "MyFilesGroupNameAPK";
            apkType.keyFileTypeImage = "MyFilesGroupAPP";
            apkType.FileGroupName = LanguageResManager.GetResourceValue(apkType.keyFileTypeName);
            apkType.FileGroupImage = LanguageResManager.GetResourceValue(apkType.keyFileTypeImage);
            apkType.FileGroupType = MenuItemCategory.Apk;
            apkType.MenuItemType = "apk";
            FileTypeList.Add(apkType);

            AndroidFileTypeModel compressedType = new AndroidFileTypeModel();
            compressedType.keyFileTypeName = "MenuItem_id_87";
            compressedType.keyFileTypeImage = "MyFilesGroupCompress";
            compressedType.FileGroupName = LanguageResManager.GetResourceValue(compressedType.keyFileTypeName);
            compressedType.FileGroupImage = LanguageResManager.GetResourceValue(compressedType.keyFileTypeImage);
            compressedType.FileGroupType = MenuItemCategory.Compressed;
            compressedType.MenuItemType = "zip";
            FileTypeList.Add(compressedType);
        }
        #endregion

        #region 工具按钮

        private ObservableCollection<ToolButtonModel> _toolButtonList =
             new ObservableCollection<ToolButtonModel>();
        public ObservableCollection<ToolButtonModel> ToolButtonList
        {
            get { return _toolButtonList; }
            set
            {
                _toolButtonList = value;
                OnPropertyChanged("ToolButtonList");
            }
        }

        private ObservableCollection<ToolButtonModel> _fileMenuList =
            new ObservableCollection<ToolButtonModel>();
        public ObservableCollection<ToolButtonModel> FileMenuList
        {
            get { return _fileMenuList; }
            set
            {
                _fileMenuList = value;
                OnPropertyChanged("FileMenuList");
            }
        }

        /// <summary>
        /// 构造工具按钮的模型
        /// </summary>
        public List<ToolButtonModel> cachesToolBtnList = new List<ToolButtonModel>();

        /// <summary>
        /// 绑定Toolbar按钮
        /// </summary>
        public void BindingToolMenuButton()
        {
            // CreateButtonItems adds to cachesToolBtnList without clearing it. List.Find returns
            // the first match, so if this ran twice, the buttons created first would remain the
            // ones shown.
            CreateButtonItems();
            CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
        }

        /// <summary>
        /// 构造所有的toolButtons按钮
        /// </summary>
        internal void CreateButtonItems()
        {
            // Creates one button model per toolbar action: refresh, add, new folder, to PC, rename
            // and delete. Each button calls the same On...Command method as the matching ICommand
            // property, so the toolbar and the bound commands share one code path.
            ToolButtonModel refreshToolBtnModel = new ToolButtonModel();
            refreshToolBtnModel.StyleName = "refreshStyle";
            refreshToolBtnModel.IsBtnEnabled = true;
            refreshToolBtnModel.ToolBtnType = ToolButtonType.Refresh;
            refreshToolBtnModel.ToolBtnNameKey = "Common_id_1";
            refreshToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_1");
            refreshToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnRefreshCommand();
            });
            cachesToolBtnList.Add(refreshToolBtnModel);

            ToolButtonModel addToolBtnModel = new ToolButtonModel();
            addToolBtnModel = new ToolButtonModel();
            addToolBtnModel.StyleName = "addStyle";
            addToolBtnModel.IsBtnEnabled = true;
            addToolBtnModel.ToolBtnType = ToolButtonType.Add;
            addToolBtnModel.ToolBtnNameKey = "Common_id_7";
            addToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_7");
            addToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnAddCommand();
            });
            cachesToolBtnList.Add(addToolBtnModel);

            ToolButtonModel addFolderToolBtnModel = new ToolButtonModel();
            addFolderToolBtnModel.StyleName = "createDirStyle";
            addFolderToolBtnModel.IsBtnEnabled = true;
            addFolderToolBtnModel.ToolBtnType = ToolButtonType.Create;
            addFolderToolBtnModel.ToolBtnNameKey = "icloud_greateFile";
            addFolderToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("icloud_greateFile");
            addFolderToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnAddFolderCommand();
            });
            cachesToolBtnList.Add(addFolderToolBtnModel);


            ToolButtonModel toPCToolBtnModel = new ToolButtonModel();
            toPCToolBtnModel = new ToolButtonModel();
            toPCToolBtnModel.StyleName = "topcStyle";
            toPCToolBtnModel.IsBtnEnabled = true;
            toPCToolBtnModel.ToolBtnType = ToolButtonType.ToPC;
            toPCToolBtnModel.ToolBtnNameKey = "Menu_ToPc";
            toPCToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("Menu_ToPc");
            toPCToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnToPCCommand();
            });
            cachesToolBtnList.Add(toPCToolBtnModel);


            ToolButtonModel renameToolBtnModel = new ToolButtonModel();
            renameToolBtnModel.StyleName = "renameFileStyle";
            renameToolBtnModel.IsBtnEnabled = true;
            renameToolBtnModel.ToolBtnType = ToolButtonType.Rename;
            renameToolBtnModel.ToolBtnNameKey = "Common_id_8";
            renameToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_8");
            renameToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnRenameCommand();
            });
            cachesToolBtnList.Add(renameToolBtnModel);

            ToolButtonModel deleteToolBtnModel = new ToolButtonModel();
            deleteToolBtnModel = new ToolButtonModel();
            deleteToolBtnModel.StyleName = "deleteStyle";
            deleteToolBtnModel.IsBtnEnabled = true;
            deleteToolBtnModel.ToolBtnType = ToolButtonType.Delete;
            deleteToolBtnModel.ToolBtnNameKey = "Menu_Delete";
            deleteToolBtnModel.ToolBtnName = LanguageResManager.GetResourceValue("Menu_Delete");
            deleteToolBtnModel.ToolButtonCommand = new RelayCommand((object param) =>
            {
                OnDeleteCommand();
            });
            cachesToolBtnList.Add(deleteToolBtnModel);
        }

        /// <summary>
        /// 构建工具栏
        /// </summary>
        public void CreateToolBtnVarDifFile(ToolBtnShowEnum toolBtn)
        {
            // Both lists are cleared and refilled with the same model instances, so the toolbar
            // and the file menu show the same buttons and share their enabled state. Default gives
            // refresh, new folder and add. File and Folder give refresh, add, rename, to PC and
            // delete; the plural forms and FileAndFolder leave out rename. Any other value leaves
            // both lists empty.
            this.ToolButtonList.Clear();
            this.FileMenuList.Clear();

            if (toolBtn == ToolBtnShowEnum.Default)
            {
                CreateDefaultToolBtn();
            }
            else if (toolBtn == ToolBtnShowEnum.File)
            {
                CreateFileToolBtn();
            }
            else if (toolBtn == ToolBtnShowEnum.Files)
            {
                CreateFileToolBtn(true);
            }
            else if (toolBtn == ToolBtnShowEnum.Folder)
            {
                CreateFolderToolBtn();
            }
            else if (toolBtn == ToolBtnShowEnum.Folders)
            {
                CreateFolderToolBtn(true);
            }
            else if (toolBtn == ToolBtnShowEnum.FileAndFolder)
            {
                CreateFileAndFolderToolBtn();
            }
        }

        private void CreateDefaultToolBtn()
        {
            ToolButtonModel tempRefreshToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Refresh);
            if (tempRefreshToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempRefreshToolBtnModel);
                this.FileMenuList.Add(tempRefreshToolBtnModel);
            }

            ToolButtonModel tempSettingToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Setting);
            if (tempSettingToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempSettingToolBtnModel);
                this.FileMenuList.Add(tempSettingToolBtnModel);
            }

            ToolButtonModel tempCreateToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Create);
            if (tempCreateToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempCreateToolBtnModel);
                this.FileMenuList.Add(tempCreateToolBtnModel);
            }

            ToolButtonModel tempAddToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Add);
            if (tempAddToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempAddToolBtnModel);
                this.FileMenuList.Add(tempAddToolBtnModel);
            }
        }

        /// <summary>
        /// isMoreCount is true for a multi-item selection. Rename is left out then, because rename
        /// works on a single item.
        /// </summary>
        private void CreateFolderToolBtn(bool isMoreCount = false)
        {
            ToolButtonModel tempRefreshToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Refresh);
            if (tempRefreshToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempRefreshToolBtnModel);
                this.FileMenuList.Add(tempRefreshToolBtnModel);
            }

            ToolButtonModel tempAddToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Add);
            if (tempAddToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempAddToolBtnModel);
                this.FileMenuList.Add(tempAddToolBtnModel);
            }

            if (isMoreCount == false)
            {
                ToolButtonModel tempRenameToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Rename);
                if (tempRenameToolBtnModel != null)
                {
                    this.ToolButtonList.Add(tempRenameToolBtnModel);
                    this.FileMenuList.Add(tempRenameToolBtnModel);
                }
            }

            ToolButtonModel tempSendToPCToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.ToPC);
            if (tempSendToPCToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempSendToPCToolBtnModel);
                this.FileMenuList.Add(tempSendToPCToolBtnModel);
            }

            ToolButtonModel tempDeleteToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Delete);
            if (tempDeleteToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempDeleteToolBtnModel);
                this.FileMenuList.Add(tempDeleteToolBtnModel);
            }
        }

        /// <summary>
        /// Produces the same sequence as CreateFolderToolBtn: refresh, add, rename unless
        /// isMoreCount is true, to PC, delete.
        /// </summary>
        private void CreateFileToolBtn(bool isMoreCount = false)
        {
            ToolButtonModel tempRefreshToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Refresh);
            if (tempRefreshToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempRefreshToolBtnModel);
                this.FileMenuList.Add(tempRefreshToolBtnModel);
            }

            ToolButtonModel tempAddToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Add);
            if (tempAddToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempAddToolBtnModel);
                this.FileMenuList.Add(tempAddToolBtnModel);
            }

            if (isMoreCount == false)
            {
                ToolButtonModel tempRenameToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Rename);
                if (tempRenameToolBtnModel != null)
                {
                    this.ToolButtonList.Add(tempRenameToolBtnModel);
                    this.FileMenuList.Add(tempRenameToolBtnModel);
                }
            }

            ToolButtonModel tempSendToPCToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.ToPC);
            if (tempSendToPCToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempSendToPCToolBtnModel);
                this.FileMenuList.Add(tempSendToPCToolBtnModel);
            }

            ToolButtonModel tempDeleteToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Delete);
            if (tempDeleteToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempDeleteToolBtnModel);
                this.FileMenuList.Add(tempDeleteToolBtnModel);
            }
        }

        /// <summary>
        /// Mixed file and folder selection: refresh, add, to PC and delete, with no rename.
        /// </summary>
        private void CreateFileAndFolderToolBtn()
        {
            ToolButtonModel tempRefreshToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Refresh);
            if (tempRefreshToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempRefreshToolBtnModel);
                this.FileMenuList.Add(tempRefreshToolBtnModel);
            }

            ToolButtonModel tempAddToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Add);
            if (tempAddToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempAddToolBtnModel);
                this.FileMenuList.Add(tempAddToolBtnModel);
            }

            ToolButtonModel tempSendToPCToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.ToPC);
            if (tempSendToPCToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempSendToPCToolBtnModel);
                this.FileMenuList.Add(tempSendToPCToolBtnModel);
            }

            ToolButtonModel tempDeleteToolBtnModel = this.cachesToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.Delete);
            if (tempDeleteToolBtnModel != null)
            {
                this.ToolButtonList.Add(tempDeleteToolBtnModel);
                this.FileMenuList.Add(tempDeleteToolBtnModel);
            }
        }
        
        /// <summary>
        /// Each get returns a new RelayCommand wired to OnAddCommand, with CanExcuteAddCommand as
        /// its can-execute check. A value given to the setter is stored in _addCommand and raises a
        /// change notification. The other command properties below follow the same pattern.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand(param => OnAddCommand(),
                    p => CanExcuteAddCommand());
            }
            set
            {
                _addCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }

        /// <summary>
        /// Returns true only when the selected tab is the System (all files) category, so add is
        /// not offered in category views such as photos or music.
        /// </summary>
        private bool CanExcuteAddCommand()
        {
            bool canExe = false;
            canExe = ChildLoadingVisibility == Visibility.Visible ? false : true;
            if (selectFileTypeModel != null && selectFileTypeModel.FileGroupType == MenuItemCategory.System)
            {
                canExe = true;
            }
            else
            {
                canExe = false;
            }
            return canExe;
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param => OnDeleteCommand(),
                     p => CanExcuteDeleteCommand());
            }
            set
            {
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        /// <summary>
        /// Delete is allowed in any category whenever no child load is showing its spinner.
        /// </summary>
        private bool CanExcuteDeleteCommand()
        {
            if (ChildLoadingVisibility != Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses CanExcuteRenameCommand, which also chooses renameModel as a side effect.
        /// </summary>
        public ICommand RenameCommand
        {
            get
            {
                return new RelayCommand(param => OnRenameCommand(),
                 param => CanExcuteRenameCommand());
            }
            set
            {
                _renameCommand = value;
                OnPropertyChanged("RenameCommand");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(param => OnRefreshCommand(),
                  p => CanExcuteRefreshCommand());
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        private bool CanExcuteRefreshCommand()
        {
            if (ChildLoadingVisibility != Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public ICommand ToPCCommand
        {
            get
            {
                return new RelayCommand(param => OnToPCCommand(),
                    p => CanExcuteToPCCommand());
            }
            set
            {
                _toPCCommand = value;
                OnPropertyChanged("ToPCCommand");
            }
        }

        private bool CanExcuteToPCCommand()
        {
            if (ChildLoadingVisibility != Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The view switches have no can-execute check and are always enabled.
        /// </summary>
        public ICommand SwitchTileCommand
        {
            get
            {
                return new RelayCommand(param => SwitchMediaViewToTileViewMethod());
            }
            set
            {
                _switchTileCommand = value;
                OnPropertyChanged("SwitchTileCommand");
            }
        }

        public ICommand SwitchListCommand
        {
            get
            {
                return new RelayCommand(param => SwitchMediaViewToGrieViewMethod());
            }
            set
            {
                _switchListCommand = value;
                OnPropertyChanged("SwitchListCommand");
            }
        }

        public ICommand AddFolderCommand
        {
            get
            {
                return new RelayCommand(param => OnAddFolderCommand(),
                    param => CanExcuteAddFolderCommand()
                );
            }
            set
            {
                _addFolderCommand = value;
                OnPropertyChanged("AddFolderCommand");
            }
        }

        public ICommand SettingCommand
        {
            get
            {
                return new RelayCommand(param => OnSettingCommand());
            }
            set
            {
                _settingCommand = value;
            }
        }
        #endregion

        #region Driver

        /// <summary>
        /// Backing fields for the command setters. The getters build a new RelayCommand on every
        /// read.
        /// </summary>
        private ICommand _addCommand;
        private ICommand _deleteCommand;
        private ICommand _renameCommand;
        private ICommand _refreshCommand;
        private ICommand _toPCCommand;
        private ICommand _switchTileCommand;
        private ICommand _switchListCommand;
        private ICommand _addFolderCommand;
        private ICommand _settingCommand;

        /// <summary>
        /// 待导入的文件列表
        /// </summary>
        private List<string> exportItems;

        /// <summary>
        /// 待传输队列
        /// </summary>
        private Queue<FolderItemViewModel> addList = new Queue<FolderItemViewModel>();

        /// <summary>
        /// Add runs only when the cached MoveToiOSViewModel exists and its device check passes true
        /// to the callback; otherwise nothing happens. Delete, refresh and to PC are gated the same
        /// way.
        /// </summary>
        public void OnAddCommand()
        {
            MoveToiOSViewModel mtoVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (mtoVM != null)
            {
                mtoVM.CheckDeviceStatus(_currentAndroidDevice.IPAddressPort, (sender, isRet) =>
                {
                    if (isRet == true)
                    {
                        OnAddCommandMethod();
                    }
                });
            }
        }

        /// <summary>
        /// 添加命令
        /// </summary>
        private void OnAddCommandMethod()
        {
            // Import flow: collect paths (dropped or picked), cap them for unregistered copies,
            // then either add them to a running import or start a new one through TransferData.
            // The usage event is recorded and IsSkip is reset even when the user then cancels the
            // dialog.
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Add");
            IsSkip = false;
            fastDriveOperate = OperateTypeEnum.Adding;
            bool isFiles = true;
            List<string> filePathes = new List<string>();
            // Dropped paths are taken once. Clearing both fields here means a later click on Add
            // opens the dialog instead of reusing old paths.
            if (IsDropImport == true)
            {
                if (DropFilePathes != null)
                {
                    filePathes = DropFilePathes.ToList();
                }
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                #region Open File
                if (isFiles == true)
                {
                    // Multi-select file dialog. Cancel returns without touching exportItems or the
                    // queue.
                    System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
                    openFileDlg.Multiselect = true;
                    var dlgResult = openFileDlg.ShowDialog();
                    if (dlgResult == System.Windows.Forms.DialogResult.OK)
                    {
                        filePathes = openFileDlg.FileNames.ToList();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                    var dlgResult = folderDialog.ShowDialog();
                    if (dlgResult == System.Windows.Forms.DialogResult.OK)
                    {
                        filePathes.Add(folderDialog.SelectedPath);
                    }
                    else
                    {
                        return;
                    }
                }
                #endregion
            }

            if (IsDropImport == true)
            {
                IsDropImport = false;
            }

            // An empty selection, such as a drop whose path array was null, is logged and stops
            // here.
            if (filePathes == null || filePathes.Count() == 0)
            {
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
            {
                var prgamValid = ProgramValidTools.getInstance();

                // Unregistered copies keep only the first FreeItems paths. Example: with FreeItems
                // 5 and 8 picked paths, IsExceedLimit becomes true and exportItems holds paths 0
                // to 4; with 3 picked paths, all three are kept.
                if (filePathes.Count() > prgamValid.FreeItems)
                {
                    prgamValid.IsExceedLimit = true;
                    this.exportItems = filePathes.GetRange(0, prgamValid.FreeItems);
                }
                else
                {
                    this.exportItems = filePathes;
                }
            }
            else
            {
                this.exportItems = filePathes;
            }

            // While an import thread is running, the new rows go into the queue that thread is
            // already draining, so no second thread starts.
            if (this.isOperating == true)
            {
                //正在操作，存入缓存处，当操作完成后再接着操作
                this.AddCachesData();
            }
            else
            {
                // For unregistered copies, the limit view is shown instead of a transfer when free
                // days or free items are used up, or when the first-start flag is set. exportItems
                // stays filled, but no transfer starts from here.
                bool isShowPop = false;
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
                {
                    if (ProgramValidTools.getInstance().FreeDays == 0 || ProgramValidTools.getInstance().FreeItems == 0 || ProgramCaches.IsShowFirstSatrt)
                    {
                        isShowPop = true;
                    }
                }
                if (isShowPop)
                {
                    this.androidFileManagerControl.TransferPanel.Visibility = Visibility.Visible;
                    this.androidFileManagerControl.EnterHarassmentView();
                }
                else
                {
                    this.TransferData();
                }
            }
        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        private void AddCachesData()
        {
            // Runs synchronously on the UI dispatcher because it adds to DataItems. For each path
            // it builds a placeholder row with the name, the current time, a progress bar and a
            // cancel button. It adds that row to the list, to addList and to templateDowmList, and
            // adds one to TotalCount.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Second free-limit check. Example: with FreeItems 3 and four paths, the first
                // three are queued; on the fourth, tempCount reaches 4, IsExceedLimit is set and
                // the whole loop returns, so nothing after that path is queued.
                int freeCount = ProgramValidTools.getInstance().FreeItems;
                int tempCount = 0;

                Brush progressValue = LanguageResManager.GetBrushValue("iCloudProgressBarValColor");
                foreach (var item in this.exportItems)
                {
                    if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
                    {
                        tempCount++;
                        if (tempCount > freeCount)
                        {
                            ProgramValidTools.getInstance().IsExceedLimit = true;
                            return;
                        }
                    }

                    string fileName = System.IO.Path.GetFileName(item);

                    FolderItemViewModel folderItemModel = new FolderItemViewModel();
                    folderItemModel.Title = fileName;
                    folderItemModel.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    folderItemModel.ProgressValueBackground = progressValue;
                    folderItemModel.ItemSize = "-";
                    folderItemModel.ItemByteLenth = 0;
                    folderItemModel.FilePath = item;
                    folderItemModel.IsEnable = false;
                    // ParentPath is set to the selected item's path only when that item is a
                    // folder. AddDownLoadingFiles later compares ParentPath with the folder on
                    // screen to show the row again after the list reloads.
                    if (this.SelectedFileItem != null)
                    {
                        string parentPath = this.SelectedFileItem.ParentPath;

                        if (SelectedFileItem.IsFolder == true)
                        {
                            folderItemModel.ParentPath = this.SelectedFileItem.FilePath;
                        }
                    }

                    // Directory.Exists marks a picked or dropped folder. That row gets the folder
                    // icon and type text instead of an icon chosen by extension.
                    if (Directory.Exists(item))
                    {
                        folderItemModel.IsFolder = true;
                    }
                    if (folderItemModel.IsFolder == true)
                    {
                        folderItemModel.ItemType = LanguageResManager.GetResourceValue("Bookmark_id_6");
                        if (!allFileIcons.ContainsKey("folder"))
                        {
                            var img = FileImageManager.GetIcon(FileImageManager.GetFileType("folder", true), "");
                            allFileIcons.Add("folder", img);
                        }
                        folderItemModel.FolderItemIcon = allFileIcons["folder"];
                    }
                    else
                    {
                        // Takes the text from the last '.' to the end, with the dot included:
                        // "C:\a\song.mp3" gives ".mp3", and a path with no dot gives an empty
                        // string.
                        string fileNameOld = folderItemModel.FilePath;
                        string filex = "";
                        if ((fileNameOld.LastIndexOf('.') >= 0) && (fileNameOld.Length - fileNameOld.LastIndexOf('.') > 0))
                        {
                            filex = fileNameOld.Substring(fileNameOld.LastIndexOf('.'), fileNameOld.Length - fileNameOld.LastIndexOf('.'));
                        }
                        string ext = FileImageManager.GetFileType(filex, false);
                        if (!allFileIcons.ContainsKey(ext))
                        {
                            var img = FileImageManager.GetIcon(ext, "");
                            allFileIcons.Add(ext, img);
                        }
                        folderItemModel.FolderItemIcon = allFileIcons[ext];
                        // The type column shows the extension in upper case without its dot:
                        // "song.mp3" gives "MP3", and a file with no extension gives an empty
                        // string.
                        folderItemModel.ItemType = Path.GetExtension(item).ToUpper().Replace(".", "");
                    }
                    // Visible marks the row as waiting or transferring. The import loop only
                    // transfers rows that are still Visible, and CancelMethod hides a row to skip
                    // it. GetSelectCount, GetSelectItems and GetOperationItems leave Visible rows
                    // out of any selection.
                    folderItemModel.DownLoadingVisibility = Visibility.Visible;
                    // Each row's cancel command captures its own row, so a cancel acts on that row
                    // only.
                    folderItemModel.CancelDownloadCommand = new RelayCommand((object param) =>
                    {
                        CancelMethod(folderItemModel);
                    });
                    this.DataItems.Add(folderItemModel);
                    if (IsHasData == Visibility.Visible)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    // The same row object goes into the transfer queue and into templateDowmList,
                    // so progress written by the loop shows wherever the row is listed.
                    addList.Enqueue(folderItemModel);
                    templateDowmList.Add(folderItemModel);
                    TotalCount++;
                }
            }));
        }

        /// <summary>
        /// 迁移数据
        /// </summary>
        public void TransferData()
        {
            // Starts an import run. It resets SucessCount, checks SD card permission and, on a
            // result of 0 or 1, creates the worker from inside a dispatcher call. The worker is a
            // foreground thread named FastDriveThread, so it keeps the process alive until its
            // loop finishes.
            if (_httpDocument == null)
            {
                _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
            }

            SucessCount = 0;

            // The callback runs on the permission-check thread for an SD card, or synchronously on
            // the caller's thread for internal storage. Any result other than 0 or 1 starts no
            // import.
            CheckSdCardPermission((int isRet) =>
            {
                if (isRet == 0 || isRet == 1)
                {
                    if (Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Thread transferThread = new Thread(() =>
                            {
                                Thread.Sleep(500);

                                // AddCachesData is called from the worker, but it invokes onto the
                                // dispatcher synchronously, so the rows are listed and queued
                                // before the loop reads addList.
                                this.AddCachesData();
                                // These handlers stay attached only for this run and are removed
                                // after the loop, so later export calls on the same client do not
                                // change import counts or the import progress bar.
                                this._httpDocument.SingleTransferSuccessEvent += AddDocumentCompletetEvent;
                                this._httpDocument.TransferProgressEvent += _adDocument_TransferProgressEvent;
                                while (true)
                                {
                                    // Each pass waits while paused, stops if IsSkip is set, resets
                                    // the client's connection state, then takes the next row. An
                                    // empty queue ends the run.
                                    CheckSuspendThread();

                                    if (IsSkip)
                                    {
                                        break;
                                    }

                                    if (this._httpDocument != null)
                                    {
                                        this._httpDocument.DisposeAndroidCommunicate();
                                    }
                                    if (addList.Count == 0) break;
                                    currentTransferFile = addList.Dequeue();
                                    if (currentTransferFile != null)
                                    {
                                        // Rows hidden by CancelMethod before their turn are taken
                                        // from the queue and dropped without a transfer.
                                        if (currentTransferFile.DownLoadingVisibility == Visibility.Visible)
                                        {
                                            currentTransferFile.IsTransfering = true;
                                            this.isOperating = true;
                                            IsRefreshEnable = false;
                                            // The SD card flag covers just this ImportDocument
                                            // call. It is cleared right after, so later calls on
                                            // the shared client are not sent as SD card calls.
                                            if (CurrMenuItem.IsSDCard == true)
                                            {
                                                this._httpDocument.SetIsSdCard(true);
                                            }

                                            // The destination is read from SelectedFileItem for
                                            // each file, so it is whatever folder is selected when
                                            // that file starts.
                                            this._httpDocument.ImportDocument(currentTransferFile.FilePath, this.SelectedFileItem.FilePath);

                                            this._httpDocument.SetIsSdCard(false);

                                            if (currentTransferFile != null)
                                            {
                                                // Hiding the progress bar marks the row as done;
                                                // from then on the selection helpers and
                                                // CanExcuteRenameCommand treat it as an ordinary
                                                // item.
                                                currentTransferFile.DownLoadingVisibility = Visibility.Hidden;
                                            }
                                        }
                                    }
                                }
                                // After the loop, the handlers are removed, the client is reset,
                                // isOperating is cleared, refresh is enabled again and both
                                // tracking lists are emptied, including rows a stop left
                                // untransferred.
                                currentTransferFile = null;
                                this._httpDocument.SingleTransferSuccessEvent -= AddDocumentCompletetEvent;
                                this._httpDocument.TransferProgressEvent -= _adDocument_TransferProgressEvent;
                                this._httpDocument.DisposeAndroidCommunicate();
                                this.isOperating = false;
                                IsRefreshEnable = true;

                                #region 变量初始化
                                if (IsDropImport == true)
                                {
                                    IsDropImport = false;
                                }
                                addList.Clear();
                                templateDowmList.Clear();
                                #endregion

                                // The remaining free allowance is recorded after the run. Example:
                                // FreeItems 10 with 3 successful files records 7.
                                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
                                {
                                    int freeItems = ProgramValidTools.getInstance().FreeItems;
                                    int remainCount = freeItems - SucessCount;
                                    ProgramValidTools.getInstance().RecordTransFreeCount(remainCount);
                                }

                                // Reloads the currently selected folder from the device; isRefresh
                                // defaults to true and skips the cache, so the imported files
                                // appear with device data.
                                this.GetChildrenRoot(SelectedFileItem);
                            })
                            { Name = "FastDriveThread" };
                            transferThread.Start();
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// The row being imported. The progress handlers write into it, and it is null between
        /// runs.
        /// </summary>
        FolderItemViewModel currentTransferFile;

        /// <summary>
        /// 进度条宽度
        /// </summary>
        private int _probarWidth = 50;

        /// <summary>
        /// Maps percent progress (0 to 100) to a bar width. Example: 40 gives 50 * 40 / 100 = 20;
        /// 100 or more is clamped to 50. Nothing happens when no row is being transferred.
        /// </summary>
        private void _adDocument_TransferProgressEvent(double progress)
        {
            if (currentTransferFile != null)
            {
                int probarWidth = this._probarWidth;
                double progressValue = probarWidth * progress / 100;
                if (progressValue >= probarWidth)
                {
                    currentTransferFile.DownloadProgressPercent = probarWidth;
                }
                else
                {
                    currentTransferFile.DownloadProgressPercent = progressValue;
                }
            }
        }

        /// <summary>
        /// 完成添加
        /// </summary>
        /// <param name="count"></param>
        /// <param name="totalCount"></param>
        private void AddDocumentCompletetEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess == true)
            {
                SucessCount++;
            }
        }

        private void transferVM_OnFileErrorMessageEvent(string messageEx, string deviename)
        {
            this.SkipCommand();
            ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue(messageEx), deviename), ButtonType.Ok, false, "", ImageType.Alert);
        }

        private void transferVM_FastDriveTransferProgressEvent(long copySize, long totalSize)
        {
            double transfserPercent = (double)copySize / (double)totalSize;
            currentTransferFile.ItemSize = ToolsHelperView.GetFileSizeString(copySize, 2, true);
            int probarWidth = this._probarWidth;
            double progressValue = probarWidth * transfserPercent;
            if (progressValue >= probarWidth)
            {
                currentTransferFile.DownloadProgressPercent = probarWidth;
            }
            else
            {
                currentTransferFile.DownloadProgressPercent = progressValue;
            }
        }

        private void transferVM_FastDriveImportCompletedEvent(int SuccessCount, int TotalCount)
        {
            if (transferVM != null)
            {
                transferVM.ImportCompletedEvent -= transferVM_FastDriveImportCompletedEvent;
            }
            this.SucessCount += SuccessCount;
            if (currentTransferFile != null)
            {
                currentTransferFile.DownLoadingVisibility = Visibility.Hidden;
                currentTransferFile = null;
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="model"></param>
        private void CancelMethod(FolderItemViewModel model)
        {
            // A row in transfer asks the client to skip its current file; a waiting row is hidden
            // so the import loop drops it when taken from the queue. Either way the row leaves the
            // visible list, but it stays in addList and templateDowmList until the run ends.
            if (model.IsTransfering == true)
            {
                this.SkipCurrentCommand();
            }
            else
            {
                model.DownLoadingVisibility = Visibility.Hidden;
            }
            if (this.DataItems != null)
            {
                this.DataItems.Remove(model);
            }
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        public void OnDeleteCommand()
        {
            MoveToiOSViewModel mtoVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (mtoVM != null)
            {
                mtoVM.CheckDeviceStatus(_currentAndroidDevice.IPAddressPort, (sender, isRet) =>
                {
                    if (isRet == true)
                    {
                        OnDeleteCommandMethod();
                    }
                });
            }
        }

        private void OnDeleteCommandMethod()
        {
            // Delete runs only when the SD card permission check passes with 0 or 1. The
            // selection, the confirmation and the progress window are then handled on the UI
            // dispatcher.
            CheckSdCardPermission((int isRet) =>
            {
                if (isRet == 0 || isRet == 1)
                {
                    if (Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Delete");
                            // GetSelectItems returns a deferred query over DataItems, so deleItems
                            // is evaluated again each time it is enumerated, including on the
                            // delete thread. Placeholder rows of a running import are never part
                            // of it.
                            this.deleItems = GetSelectItems(false);
                            if (this.deleItems != null && this.deleItems.Count() > 0)
                            {
                                string msg = "";
                                // One selected item gets the singular confirmation text, more than
                                // one the plural text.
                                if (this.deleItems.Count() == 1)
                                {
                                    msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                                }
                                else
                                {
                                    msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                                }
                                // The delete itself starts from DeleteWindow_LoadSucessEvent once
                                // the progress window shown through OpenTipsWindow has loaded.
                                // Declining the prompt deletes nothing.
                                if (ToolsHelperView.OpenConfirmWindow(msg, ButtonType.YesNO, false, "", ImageType.Alert))
                                {
                                    this.deleteWindow = new DeleteProgressWindow();
                                    this.deleteWindow.LoadSucessEvent += DeleteWindow_LoadSucessEvent;
                                    ToolsHelperView.OpenTipsWindow(this.deleteWindow, "");
                                }
                            }
                            else
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                            }
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// Selection captured by OnDeleteCommandMethod and read by the delete thread. The progress
        /// window field below is shared by delete and move.
        /// </summary>
        private IEnumerable<FolderItemViewModel> deleItems = null;
        private DeleteProgressWindow deleteWindow = null;
        private string deleteName = "";
        /// <summary>
        /// Deletes on a background thread. It collects each item's device document, leaving out
        /// items without one, and sends them all in one Delete call, with the SD card flag set when
        /// needed. It then closes the progress window and removes every path the device reports as
        /// deleted from the local lists.
        /// </summary>
        private void DeleteWindow_LoadSucessEvent()
        {
            Thread deleteThread = new Thread(() =>
            {
                if (this._httpDocument != null && this.deleItems != null && this.deleItems.Count() > 0)
                {
                    // TotalCount is the number of selected items. SucessCount is raised later by
                    // RemoveDeletedListItem, once per path the device reports.
                    TotalCount = this.deleItems.Count();
                    SucessCount = 0;

                    List<HttpDocumentModel> httpDocumentList = new List<HttpDocumentModel>();
                    foreach (var item in this.deleItems)
                    {
                        if (item.androidDocument != null)
                        {
                            httpDocumentList.Add(item.androidDocument);
                        }
                    }

                    // As with the other device calls, the SD card flag is on only for the Delete
                    // call and is cleared straight after it.
                    if (CurrMenuItem.IsSDCard == true)
                    {
                        this._httpDocument.SetIsSdCard(true);
                    }

                    string result = this._httpDocument.Delete(httpDocumentList);

                    this._httpDocument.SetIsSdCard(false);

                    LogMessager.WriteInfo("Delete document result:" + result);
                    this._httpDocument.DisposeAndroidCommunicate();

                    // The progress window is closed on the UI thread before the lists change, and
                    // even when the result is empty.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (this.deleteWindow != null)
                            {
                                this.deleteWindow.Close();
                            }
                        }));
                    }

                    // The result is a JSON array of deleted paths; a null or empty result leaves
                    // the lists untouched. ClearSearch(true) then clears the search box and
                    // rebuilds DataItems from the current folder, so a filtered view does not keep
                    // old rows.
                    if (!string.IsNullOrEmpty(result))
                    {
                        List<string> deletedList = JsonSerializer.Parse<List<string>>(result);

                        if (deletedList != null && deletedList.Count > 0)
                        {
                            RemoveDeletedListItem(deletedList);
                            
                            ClearSearch(true);
                        }
                    }
                }
            })
            { Name = "DeleteDocumentThread", IsBackground = true };
            deleteThread.Start();
        }

        /// <summary>
        /// 删除已删数据
        /// </summary>
        /// <param name="deleteList"></param>
        public void RemoveDeletedListItem(List<string> deleteList)
        {
            // Removes each deleted path from every place a row can live: the selected category
            // list, the current folder's Children and its cached copy, the visible list (on the
            // dispatcher) and the forward history. Paths are matched exactly against FilePath.
            // SucessCount grows by one per reported path, whether or not a local row matched.
            if (deleteList != null)
            {
                foreach (var item in deleteList)
                {
                    FolderItemViewModel temp = null;
                    this.SucessCount++;
                    if (selectFileTypeModel != null)
                    {
                        temp = selectFileTypeModel.FileChildList.FirstOrDefault(p => item == p.FilePath);
                        if (temp != null)
                        {
                            selectFileTypeModel.FileChildList.Remove(temp);
                        }
                    }

                    if (SelectedFileItem != null && SelectedFileItem.Children != null)
                    {
                        // The folder's Children and its cached copy are separate lists, so both
                        // must lose the row; otherwise navigating back through the cache would
                        // show it again.
                        temp = SelectedFileItem.Children.ToList().Find(p => p.FilePath == item);
                        SelectedFileItem.Children.Remove(temp);

                        string thisPath = this.SelectedFileItem.FilePath;
                        if (!string.IsNullOrEmpty(thisPath))
                        {
                            if (_cacheDicList != null && _cacheDicList.ContainsKey(thisPath))
                            {
                                List<FolderItemViewModel> cacheFloders = _cacheDicList[thisPath];
                                temp = cacheFloders.ToList().Find(p => p.FilePath == item);
                                cacheFloders.Remove(temp);
                            }
                        }
                    }

                    if (this.DataItems != null && this.DataItems.Count > 0)
                    {
                        temp = this.DataItems.FirstOrDefault(p => item == p.FilePath);
                        if (temp != null)
                        {
                            if (Application.Current != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.DataItems.Remove(temp);
                                }));
                            }
                        }
                        // The empty-state view is shown as soon as the visible list has no rows
                        // left.
                        if (DataItems.Count == 0)
                        {
                            this.IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            this.IsHasData = Visibility.Collapsed;
                        }
                    }

                    // Forward history is cut at the deleted folder, dropping that entry and every
                    // entry after it. Example: forward history [A, B, C] with B deleted leaves
                    // [A].
                    temp = this.forwardHistory.FirstOrDefault(p => p.FilePath == item);
                    if (temp != null)
                    {
                        int deleteIndex = this.forwardHistory.IndexOf(temp);
                        this.forwardHistory.RemoveRange(deleteIndex, this.forwardHistory.Count - deleteIndex);
                    }

                    this.CheckForwardAndBackwardButtonEnable();
                }
            }
        }

        /// <summary>
        /// 重命名命令
        /// </summary>
        public bool CanExcuteRenameCommand()
        {
            // Rename needs the System category, no child load running and exactly one selected
            // item that is not an import placeholder. As a side effect it stores that item in
            // renameModel, which OnRenameCommand uses, and updates IsRenameEnable.
            if (selectFileTypeModel == null || selectFileTypeModel.FileGroupType != MenuItemCategory.System)
            {
                return false;
            }

            if (this.ChildLoadingVisibility == Visibility.Visible)
            {
                return false;
            }

            // GetSelectCount also refreshes _selectItems, which the checks below read, so it must
            // run first.
            if (GetSelectCount() > 1)
            {
                renameModel = null;
                IsRenameEnable = false;
                return false;
            }

            if (_selectItems != null && _selectItems.Count() > 0)
            {
                renameModel = _selectItems.First();
                // A row whose transfer bar is still visible cannot be renamed.
                if (renameModel.DownLoadingVisibility == Visibility.Visible)
                {
                    renameModel = null;
                    IsRenameEnable = false;
                    return false;
                }
                else
                {
                    IsRenameEnable = true;
                    return true;
                }
            }
            else
            {
                renameModel = null;
                IsRenameEnable = false;
                return false;
            }
        }

        /// <summary>
        /// The single item chosen for rename by CanExcuteRenameCommand; null when rename is not
        /// possible.
        /// </summary>
        public FolderItemViewModel renameModel = null;
        public void OnRenameCommand()
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Rename");
            // Runs only for the item CanExcuteRenameCommand chose, and only once its transfer bar
            // is hidden. The name window is modal and starts with the current title. The handler
            // is attached only while the window is open.
            if (this.renameModel != null && this.renameModel.DownLoadingVisibility == Visibility.Hidden)
            {
                this.addTextWindow = new AddTextWindow(this.renameModel.Title, MenuItemCategory.System);
                this.addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                this.addTextWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addTextWindow.AddingContentEvent += renameWindow_AddingContentEvent;
                this.addTextWindow.ShowDialog();
                addTextWindow.AddingContentEvent -= renameWindow_AddingContentEvent;
            }
        }

        /// <summary>
        /// Renames on a background thread once the window reports a name. It rejects reserved
        /// characters and names already used in the current folder, builds the new path, calls the
        /// device and, on success, updates the row and its device document.
        /// </summary>
        private void renameWindow_AddingContentEvent(string addContent)
        {
            Thread renameThread = new Thread(() =>
            {
                // When the window's IsCancel is set, nothing is renamed.
                if (addTextWindow.IsCancel == false)
                {
                    if (CheckSpecialChar(addContent, renameModel.IsFolder))
                    {
                        #region 弹窗说明

                        // The alert lists the disallowed characters; the list includes '.' only
                        // for folders, matching CheckSpecialChar.
                        string specialChars = renameModel.IsFolder ? " \\ / : * ? \" < > | ." : " \\ / : * ? \" < > |";
                        ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), specialChars), ButtonType.Ok, false, "", ImageType.Alert);

                        #endregion

                        return;
                    }

                    // An unchanged name, or an item with no title, skips the device call.
                    if (renameModel.Title != addContent && !string.IsNullOrEmpty(renameModel.Title))
                    {
                        if (this.SelectedFileItem != null && this.SelectedFileItem.Children != null)
                        {
                            // The name clash check compares exact, case-sensitive titles among the
                            // current folder's children.
                            FolderItemViewModel temp = this.SelectedFileItem.Children.FirstOrDefault(p => p.Title == addContent);

                            if (temp != null)
                            {
                                this.SystemOperationComplete();
                                string msg = "";
                                if (temp.IsFolder)
                                {
                                    msg = LanguageResManager.GetResourceValue("FileManagerHasSameFolderName");
                                }
                                else
                                {
                                    msg = LanguageResManager.GetResourceValue("FileManagerHasSameFileName");
                                }

                                if (!string.IsNullOrEmpty(msg))
                                {
                                    ToolsHelperView.OpenConfirmWindow(msg, ButtonType.Ok, false, "", ImageType.Alert);
                                }

                                return;
                            }
                        }

                        // Replaces the last occurrence of the old title in the path. Example:
                        // "/sdcard/Docs/a.txt" with title "a.txt" renamed to "b.txt" gives
                        // "/sdcard/Docs/b.txt". Using the last occurrence leaves an earlier folder
                        // of the same name unchanged, as in "/x/a/a".
                        int filePathLastIndex = renameModel.FilePath.LastIndexOf(renameModel.Title);
                        string newPath = renameModel.FilePath.Substring(0, filePathLastIndex) + addContent + renameModel.FilePath.Substring(filePathLastIndex + renameModel.Title.Length);

                        if (this._httpDocument != null)
                        {
                            if (CurrMenuItem.IsSDCard == true)
                            {
                                this._httpDocument.SetIsSdCard(true);
                            }

                            string renameResult = this._httpDocument.RenameFileOrFolder(renameModel.FilePath, newPath);

                            this._httpDocument.SetIsSdCard(false);

                            // A result containing "0000" counts as success; one containing "0024"
                            // shows the same-name alert; any other result leaves the row unchanged
                            // and shows no message.
                            if (renameResult.Contains("0000"))
                            {
                                renameModel.Title = addContent;
                                renameModel.FilePath = newPath;
                                // The device document is updated too, so later export and preview
                                // use the new name: the name before "?category=download" in the
                                // download URL is replaced, and displayName and filePath take the
                                // new values.
                                var renameModelDocument = renameModel.androidDocument;
                                if (renameModelDocument != null)
                                {
                                    string downloadUrl = renameModelDocument.downloadUrl;
                                    downloadUrl = downloadUrl.Replace(renameModelDocument.displayName + "?category=download", addContent + "?category=download");
                                    renameModelDocument.downloadUrl = downloadUrl;
                                    renameModelDocument.displayName = addContent;
                                    renameModelDocument.filePath = newPath;
                                }
                            }
                            else if (renameResult.Contains("0024"))
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("FileManagerHasSameName"), ButtonType.Ok, false, "", ImageType.Alert);
                            }
                        }

                        this.SystemOperationComplete();
                    }
                }
            })
            { Name = "ReNameThread", IsBackground = true };
            renameThread.Start();
        }

        private void OnRenameEvent()
        {
            this.SystemOperationComplete();
        }

        /// <summary>
        /// Returns true if the name contains any reserved character: \ / : * ? " &lt; &gt; |, plus
        /// '.' for folders. Example: "a.txt" passes as a file name but is rejected as a folder
        /// name. A null name throws.
        /// </summary>
        public bool CheckSpecialChar(string ValidateString, bool Folder)
        {
            string[] withOut = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };
            string[] withOut1 = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", "." };
            bool IsExists = false;

            if (Folder)
            {
                foreach (string st in withOut1)
                {
                    if (ValidateString.Contains(st))
                    {
                        IsExists = true;
                        break;
                    }
                }
                return IsExists;
            }
            else
            {
                foreach (string st in withOut)
                {
                    if (ValidateString.Contains(st))
                    {
                        IsExists = true;
                        break;
                    }
                }
                return IsExists;
            }
        }

        /// <summary>
        /// Stops the name window's animation and closes it on the UI thread. The rename and
        /// new-folder workers call this when a request finishes.
        /// </summary>
        private void SystemOperationComplete()
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (addTextWindow != null)
                {
                    addTextWindow.StopAnimation();
                    addTextWindow.Close();
                }
            }));
        }

        /// <summary>
        /// The name window shared by rename and new folder; the worker threads read its IsCancel
        /// and InputValue and close it through SystemOperationComplete.
        /// </summary>
        private AddTextWindow addTextWindow = null;

        /// <summary>
        /// New folder needs no child load running, the System category, and a selected folder with
        /// a path to create it in.
        /// </summary>
        private bool CanExcuteAddFolderCommand()
        {
            bool isAvailable = true;
            if (ChildLoadingVisibility == Visibility.Visible)
            {
                return false;
            }
            if (selectFileTypeModel == null || selectFileTypeModel.FileGroupType != MenuItemCategory.System)
            {
                isAvailable = false;
            }
            else if (SelectedFileItem == null || string.IsNullOrEmpty(SelectedFileItem.FilePath))
            {
                isAvailable = false;
            }

            return isAvailable;
        }

        /// <summary>
        /// Carries only the default title and the IsFolder flag used for the character check; it is
        /// never added to any list.
        /// </summary>
        FolderItemViewModel addNewFolder = null;
        public void OnAddFolderCommand()
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Create Folder");
            if (SelectedFileItem == null || string.IsNullOrEmpty(SelectedFileItem.FilePath))
            {
                return;
            }

            CheckSdCardPermission((int isRet) =>
            {
                if (isRet == 0 || isRet == 1)
                {
                    if (Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The window starts with the localized default folder name.
                            addNewFolder = new FolderItemViewModel();
                            addNewFolder.IsFolder = true;
                            addNewFolder.Title = LanguageResManager.GetResourceValue("Common_id_19");

                            this.addTextWindow = new AddTextWindow(addNewFolder.Title, MenuItemCategory.System);
                            this.addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                            this.addTextWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            addTextWindow.AddingContentEvent += AddNewFolderNameChangeEvent;
                            this.addTextWindow.ShowDialog();
                            addTextWindow.AddingContentEvent -= AddNewFolderNameChangeEvent;
                        }));
                    }
                }
            });
        }

        private FolderItemViewModel newFolder = null;
        private List<FolderItemViewModel> _canMoveFolderList = null;
        private string newName = "";

        /// <summary>
        /// New-folder worker. It checks for reserved characters and rejects a name that a folder in
        /// the current folder already has. Otherwise it creates the folder on the device and, on a
        /// non-null result, reloads the folder from the device.
        /// </summary>
        private void AddNewFolderNameChangeEvent(string addContent)
        {
            Thread addFolderThread = new Thread(() =>
            {
                if (addTextWindow.IsCancel == false)
                {
                    if (CheckSpecialChar(addContent, addNewFolder.IsFolder))
                    {
                        #region 弹窗提示

                        string specialChars = addNewFolder.IsFolder ? " \\ / : * ? \" < > | ." : " \\ / : * ? \" < > |";
                        ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), specialChars), ButtonType.Ok, false, "", ImageType.Alert);

                        #endregion

                        return;
                    }

                    // The name sent to the device is read from the window's InputValue.
                    newName = this.addTextWindow.InputValue;

                    if (this._httpDocument != null)
                    {
                        string filePath = SelectedFileItem.FilePath;

                        // Only folders with the same title count as a clash here; a file with that
                        // name does not block creation.
                        bool isExistFolder = IsExistFolder(SelectedFileItem.Children, newName);
                        if (isExistFolder == true)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("FileManagerHasSameName"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else
                        {
                            if (CurrMenuItem.IsSDCard == true)
                            {
                                this._httpDocument.SetIsSdCard(true);
                            }

                            // As with the other device calls, the SD card flag is on only for this
                            // call.
                            var isRet = this._httpDocument.CreateFolder(filePath, newName);

                            this._httpDocument.SetIsSdCard(false);

                            // A non-null result is taken as success, and the selected folder is
                            // reloaded from the device, bypassing the cache. A null result logs an
                            // error and shows a failure alert.
                            if (isRet != null)
                            {
                                GetChildrenRoot(SelectedFileItem);
                            }
                            else
                            {
                                LogMessager.Write("CreateFolder Failed", LogMessager.LogMessageType.Error);
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("FileManagerCreateFolderFailed"), ButtonType.Ok, false, "", ImageType.Alert);
                            }
                        }
                    }

                    this.SystemOperationComplete();
                }
            })
            { Name = "AddFolderThread", IsBackground = true };
            addFolderThread.Start();
        }

        /// <summary>
        /// True when a folder (not a file) in the list has exactly this title. A null list gives
        /// false.
        /// </summary>
        private bool IsExistFolder(List<FolderItemViewModel> folders, string newName)
        {
            bool isExist = false;
            if (folders != null)
            {
                foreach (var folfer in folders)
                {
                    if ((folfer.Title == newName) && (folfer.IsFolder == true))
                    {
                        isExist = true;
                        break;
                    }
                }
            }
            return isExist;
        }

        /// <summary>
        /// Destination folders offered by the move window; CheckIsCanMoveFile rebuilds it.
        /// </summary>
        public List<FolderItemViewModel> CanMoveFolderList
        {
            get { return _canMoveFolderList; }
            set { _canMoveFolderList = value; }
        }

        /// <summary>
        /// 数据移动判断
        /// </summary>
        public void CheckIsCanMoveFile()
        {
            // Splits the current state into items to move and possible destinations, then sets the
            // move and to-PC buttons. Both buttons start disabled, and selectMoveFolderList is
            // rebuilt from scratch on each call.
            IsMoveEnable = false;
            IsToPCEnabled = false;
            if (selectMoveFolderList != null)
            {
                selectMoveFolderList.Clear();
            }

            // From the System root list, selected items join the move set and unselected folders
            // become destinations, so a selected folder is never offered as its own destination.
            if (FileTypeList[0].FileChildList != null && FileTypeList[0].FileChildList.Count() > 0)
            {
                if (selectMoveFolderList == null)
                {
                    selectMoveFolderList = new List<FolderItemViewModel>();
                }
                else
                {
                    selectMoveFolderList.Clear();
                }

                if (CanMoveFolderList == null)
                {
                    CanMoveFolderList = new List<FolderItemViewModel>();
                }
                else
                {
                    CanMoveFolderList.Clear();
                }

                for (int a = 0; a < FileTypeList[0].FileChildList.Count(); a++)
                {
                    if (FileTypeList[0].FileChildList[a].IsSelected == true)
                    {
                        selectMoveFolderList.Add(FileTypeList[0].FileChildList[a]);
                    }
                    else if (FileTypeList[0].FileChildList[a].IsFolder == true)
                    {
                        CanMoveFolderList.Add(FileTypeList[0].FileChildList[a]);
                    }
                }
            }

            // Checked children of the current folder join the move set too.
            if (this.SelectedFileItem != null)
            {
                for (int a = 0; a < SelectedFileItem.Children.Count; a++)
                {
                    var folderItem = SelectedFileItem.Children[a];
                    if (folderItem.IsSelected && selectMoveFolderList != null)
                    {
                        selectMoveFolderList.Add(folderItem);
                    }
                }
            }

            // To PC needs any selection. Move also needs at least one destination folder.
            if (selectMoveFolderList != null && selectMoveFolderList.Count() > 0)//选择的可以移动，左边有可以移动去的文件夹就可以点击MoveTo
            {
                IsToPCEnabled = true;
                if (CanMoveFolderList != null && CanMoveFolderList.Count() > 0)
                {
                    FolderItemViewModel ft = CanMoveFolderList.FirstOrDefault(p => p.IsFolder);
                    if (ft != null)
                    {
                        IsMoveEnable = true;
                    }
                }
            }
            else
            {
                IsMoveEnable = false;
            }
        }

        /// <summary>
        /// Items to move, filled by CheckIsCanMoveFile and read by PrepareMoveFile and the move
        /// thread.
        /// </summary>
        List<FolderItemViewModel> selectMoveFolderList = null;
        /// <summary>
        /// Asks for a destination in a modal window whose DataContext is this model, then confirms
        /// and moves. The confirmation is singular for zero or one item and plural for more. If the
        /// window closes without a chosen folder, selectFolder is null and nothing moves.
        /// </summary>
        public void PrepareMoveFile()
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Move File");
            if (this.selectMoveFolderList != null)
            {
                string moveMsg = "";
                if (this.selectMoveFolderList.Count <= 1)
                {
                    moveMsg = LanguageResManager.GetResourceValue("FileManagerMenuItem_MoveConfirm");
                }
                else
                {
                    moveMsg = LanguageResManager.GetResourceValue("FileManagerMenuItem_MoveConfirm1");
                }

                FileSystemCanMovedFolderWindow fSwindow = new FileSystemCanMovedFolderWindow();
                fSwindow.DataContext = this;
                CommonLayeredWindow w = new CommonLayeredWindow(fSwindow);
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    w.Owner = ProgramCaches.getInstence().MainWindowObject;
                    if (this._currentAndroidDevice != null)
                    {
                        w.Tag = this._currentAndroidDevice.SerialNumber;
                    }
                    w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                w.ShowDialog();

                // The chosen destination is kept in newFolder, which MoveFile and the move thread
                // read.
                newFolder = fSwindow.selectFolder;
                if (newFolder != null)
                {
                    if (ToolsHelperView.OpenConfirmWindow(moveMsg, ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        MoveFile();
                    }
                }
            }
        }

        /// <summary>
        /// Counters shared by import, delete, move and export. Each of these resets SucessCount
        /// before it starts counting.
        /// </summary>
        private int SucessCount = 0, TotalCount = 0;
        /// <summary>
        /// 移动文件
        /// </summary>
        private void MoveFile()
        {
            // Opens the progress window with the move label. The move itself starts from
            // MoveFileWindow_LoadSucessEvent when the window has loaded.
            this.SucessCount = 0;
            if (this.newFolder != null && this.selectMoveFolderList != null && this.selectMoveFolderList.Count() > 0)
            {
                if (this._httpDocument != null)
                {
                    this.deleteWindow = new DeleteProgressWindow();
                    this.deleteWindow.deleteTip.Text = LanguageResManager.GetResourceValue("FileManagerMoveFile");

                    this.deleteWindow.LoadSucessEvent += MoveFileWindow_LoadSucessEvent;
                    ToolsHelperView.OpenTipsWindow(this.deleteWindow, "");
                }
            }
        }

        private void MoveFileWindow_LoadSucessEvent()
        {
            // Moves each selected item on a background thread, one device call per item. It then
            // shows the success count for one second and closes the window.
            Thread moveFileThread = new Thread(() =>
            {
                if (this._httpDocument != null)
                {
                    FolderItemViewModel temp = null;
                    string desFilePath = "";
                    foreach (var item in this.selectMoveFolderList)
                    {
                        // The destination is the chosen folder plus the item name. Example:
                        // "/sdcard/Music" and "a.mp3" give "/sdcard/Music/a.mp3".
                        desFilePath = this.newFolder.FilePath + "/" + item.Title;
                        String isRet = this._httpDocument.MoveFileOrFolder(item.androidDocument, desFilePath);
                        // Only an exact "0000" result changes local state; after a failed move the
                        // item stays where it was in every list.
                        if (isRet == "0000")
                        {
                            //将视图删除
                            this.SucessCount++;
                            // The moved item leaves the root list by title match, on the UI
                            // thread; the empty-state view then follows the root list count.
                            if (FileTypeList[0].FileChildList != null && FileTypeList[0].FileChildList.Count > 0)
                            {
                                temp = this.FileTypeList[0].FileChildList.FirstOrDefault(p => p.Title == item.Title);
                                if (temp != null)
                                {
                                    if (Application.Current != null)
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.FileTypeList[0].FileChildList.Remove(temp);
                                        }));
                                    }
                                }

                                if (this.FileTypeList[0].FileChildList.Count == 0)
                                {
                                    this.IsHasData = Visibility.Visible;
                                }
                                else
                                {
                                    this.IsHasData = Visibility.Collapsed;
                                }
                            }

                            // Forward history is cut at an entry with the moved item's title, as
                            // in RemoveDeletedListItem.
                            temp = this.forwardHistory.FirstOrDefault(p => p.Title == item.Title);
                            if (temp != null)
                            {
                                int deleteIndex = this.forwardHistory.IndexOf(temp);
                                this.forwardHistory.RemoveRange(deleteIndex, this.forwardHistory.Count - deleteIndex);
                            }

                            this.CheckForwardAndBackwardButtonEnable();

                            // The local tree is updated without a reload: the item leaves its old
                            // parent's children and joins the destination's, whose Children list
                            // is created if needed.
                            if (item.Parent != null)
                            {
                                item.Parent.Children.Remove(item);
                            }

                            item.Parent = this.newFolder;
                            if (this.newFolder.Children == null)
                            {
                                this.newFolder.Children = new List<FolderItemViewModel>();
                            }
                            this.newFolder.Children.Add(item);
                        }
                    }
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (this.deleteWindow != null)
                            {
                                this.deleteWindow.deleteTip.Visibility = Visibility.Collapsed;
                                this.deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("FileManagerMoveFileSuccessCount"), this.SucessCount);
                                this.deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                                this.deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                                this.deleteWindow.StopWaitAnimation();
                            }
                        }));
                    }
                    // Keeps the success message on screen for one second before the window closes.
                    Thread.Sleep(1000);
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (this.deleteWindow != null)
                            {
                                this.deleteWindow.Close();
                            }
                        }));
                    }
                }
            })
            { Name = "MoveFileThread", IsBackground = true };
            moveFileThread.Start();
        }

        /// <summary>
        /// 刷新命令
        /// </summary>
        public void OnRefreshCommand()
        {
            MoveToiOSViewModel mtoVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (mtoVM != null)
            {
                mtoVM.CheckDeviceStatus(_currentAndroidDevice.IPAddressPort, (sender, isRet) =>
                {
                    if (isRet == true)
                    {
                        OnRefreshCommandMethod();
                    }
                });
            }
        }

        /// <summary>
        /// Refresh. For category tabs, the loaded flags are reset and the tab reloads through
        /// LoadSelectionGroupContent. For the System view, the visible and root lists are cleared
        /// and reloaded from the device.
        /// </summary>
        private void OnRefreshCommandMethod()
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "Refresh");
            if (selectFileTypeModel != null && selectFileTypeModel.FileGroupType != MenuItemCategory.System)
            {
                selectFileTypeModel.isLoadingData = false;
                selectFileTypeModel.IsAlreadyLoaded = false;
                LoadSelectionGroupContent(selectFileTypeModel);
            }
            else
            {
                if (this.DataItems != null)
                {
                    this.DataItems.Clear();
                }

                if (FileTypeList[0].FileChildList != null)
                {
                    FileTypeList[0].FileChildList.Clear();
                }
                
                // Only one System refresh runs at a time; a second click while loading only clears
                // the lists.
                if (_isRefresh == false)
                {
                    ClearSearch(false);
                    this.CheckForwardAndBackwardButtonEnable();
                    _isRefresh = true;
                    this.IsGroupTypeEnable = false;
                    // The thread reloads the selected folder from the device, bypassing the cache.
                    // With no selected folder it empties the root node, drops it if it has no
                    // path, and reloads the current storage root instead.
                    Thread refreshThread = new Thread(() =>
                    {
                        if (SelectedFileItem != null && !string.IsNullOrEmpty(SelectedFileItem.FilePath))
                        {
                            this.GetChildrenRoot(SelectedFileItem);
                        }
                        else
                        {
                            if (rootDirectory != null && rootDirectory.Children != null)
                            {
                                rootDirectory.Children.Clear();
                            }
                            if (rootDirectory != null && string.IsNullOrEmpty(rootDirectory.FilePath))
                            {
                                rootDirectory = null;
                            }
                            this.GetChildrenRoot(CurrMenuItem);
                        }
                    })
                    { Name = "SystemRefreshThread" };
                    refreshThread.Start();
                }
            }
        }

        /// <summary>
        /// Export panel built by OnToPCCommandMethod or ExportMethod; ExportToPC starts its wait
        /// animation.
        /// </summary>
        private AndroidTransferExportControl transferExportControl;
        /// <summary>
        /// Free item allowance captured at the start of ExportToPC and read by GetSelectItems.
        /// </summary>
        private int freeCount;

        /// <summary>
        /// 数据到电脑
        /// </summary>
        public void OnToPCCommand()
        {
            MoveToiOSViewModel mtoVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (mtoVM != null)
            {
                mtoVM.CheckDeviceStatus(_currentAndroidDevice.IPAddressPort, (sender, isRet) =>
                {
                    if (isRet == true)
                    {
                        OnToPCCommandMethod();
                    }
                });
            }
        }

        /// <summary>
        /// Opens the export panel inside the file manager for the current selection, with its
        /// cancel and tool buttons hidden. An empty selection shows a prompt instead. Closing the
        /// panel slides it away through MoveToHideBorder.
        /// </summary>
        private void OnToPCCommandMethod()
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.one_step_operate, "My Files", "to PC");
            fastDriveOperate = OperateTypeEnum.Topc;
            var selectFolders = GetOperationItems();
            if (selectFolders != null && selectFolders.Count > 0)
            {
                String imgURL = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath") + "filesystem_system.png";
                this.transferExportControl = new AndroidTransferExportControl(imgURL);
                transferExportControl.btnCancel.Visibility = Visibility.Collapsed;
                transferExportControl.btnTool.Visibility = Visibility.Collapsed;
                AndroidExportViewModel ex = new AndroidExportViewModel(this);
                ex.CloseExportViewEvent += ExportViewModel_CloseExportViewEvent;
                transferExportControl.DataContext = ex;
                androidFileManagerControl.CreateNextContentControlToView(transferExportControl, true);
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Export_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// Opens the same export panel in the main window's transfer view; here only the cancel
        /// button is hidden.
        /// </summary>
        public void ExportMethod()
        {
            String imgURL = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath") + "filesystem_system.png";
            this.transferExportControl = new AndroidTransferExportControl(imgURL);
            transferExportControl.btnCancel.Visibility = Visibility.Collapsed;
            AndroidExportViewModel ex = new AndroidExportViewModel(this);
            ex.CloseExportViewEvent += ExportViewModel_CloseExportViewEvent;
            transferExportControl.DataContext = ex;
            MainWindow main = ProgramCaches.getInstence().MainWindowObject;
            if (main != null)
            {
                main.OpenTransferControlView(transferExportControl);
            }
        }

        private void ExportViewModel_CloseExportViewEvent(AndroidExportViewModel exportVM)
        {
            if (androidFileManagerControl != null)
            {
                androidFileManagerControl.MoveToHideBorder(500);
            }
        }

        /// <summary>
        /// Exports the selection to the PC and blocks the calling thread until the client's Export
        /// call returns. Old skip records are released first, so the new result list does not
        /// repeat earlier entries.
        /// </summary>
        public void ExportToPC()
        {
            ResultDataManager.getInstence().ReleaseResultData();   //防止数据重复

            // freeCount must be read before GetSelectItems(true) below, which uses it to cap the
            // selection.
            freeCount = ProgramValidTools.getInstance().FreeItems;

            // The wait animation is started only for the System category.
            if (transferExportControl != null)
            {
                if (selectFileTypeModel != null && selectFileTypeModel.FileGroupType == MenuItemCategory.System)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            transferExportControl.StartWaitAnimation();
                        }));
                    }
                }
            }

            IsSkip = false;
            if (TransferTitleChangedEvent != null)
            {
                String startStr = LanguageResManager.GetResourceValue("FileManagerStartTraansfer");
                TransferTitleChangedEvent(startStr);
            }

            SucessCount = 0;
            TotalCount = 0;

            // Example for an unregistered copy with freeCount 3 and five selected items: items
            // four and five are recorded as skipped, and only the first three are exported.
            _selectItems = GetSelectItems(true);

            if (_selectItems != null && _selectItems.ToList().Count >= 0)
            {
                string selectedFolderPath = "";
                // A drag export target is used once and then cleared; otherwise the configured
                // export folder is used.
                if (IsDragExport == true)
                {
                    selectedFolderPath = DragExportFolderPath;
                    IsDragExport = false;
                }

                if (string.IsNullOrEmpty(selectedFolderPath))
                {
                    selectedFolderPath = SingleTransfer.GetInstance().GetExportPath(MenuItemCategory.FileSystemFolder);
                }

                // The three handlers are attached only for this Export call. They forward names
                // and progress to this model's events and take the counts from the client.
                // TotalCount starts as the number of documents, and the client's success callback
                // may replace it.
                if (this._httpDocument != null)
                {
                    this._httpDocument.SingleTransferItemEvent += ExportToPCFileNameEvent;
                    this._httpDocument.SingleTransferSuccessEvent += ExportToPCSuccessEvent;
                    this._httpDocument.TransferProgressEvent += ExportToPCProgressEvent;
                    List<FolderItemViewModel> selectFiles = _selectItems.ToList();
                    List<HttpDocumentModel> exportList = new List<HttpDocumentModel>();
                    foreach (var item in selectFiles)
                    {
                        exportList.Add(item.androidDocument);
                    }
                    TotalCount = exportList.Count;
                    this._httpDocument.Export(selectedFolderPath, exportList);

                    this._httpDocument.TransferProgressEvent -= ExportToPCProgressEvent;
                    this._httpDocument.SingleTransferSuccessEvent -= ExportToPCSuccessEvent;
                    this._httpDocument.SingleTransferItemEvent -= ExportToPCFileNameEvent;
                    this._httpDocument.DisposeAndroidCommunicate();
                }
            }

            // IsVisibileHome and the completion event are only touched when the event has a
            // subscriber.
            if (TransferCompleteEvent != null)
            {
                IsVisibileHome = Visibility.Visible;
                TransferCompleteEvent(SucessCount, TotalCount);
            }
        }

        private void GetExportItemsChild(FolderItemViewModel folder, string folderPath)
        {
            if (IsSkip == true)
            {
                return;
            }
            if (folder.IsFolder)
            {
                folderPath = Path.Combine(folderPath, Tools.CorrectFileName(folder.Title));
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            else
            {
                TotalCount++;
            }

            if (folder.IsAlreadyAddChild == false)
            {
                GetExportFolderChild(folder);
                if (folder.Children != null && folder.Children.Count > 0)
                {
                    foreach (FolderItemViewModel childFolder in folder.Children)
                    {
                        if (IsSkip == true)
                        {
                            return;
                        }
                        if (childFolder.IsFolder)
                        {
                            GetExportItemsChild(childFolder, folderPath);
                        }
                        else
                        {
                            TotalCount++;
                        }
                    }
                }
            }
            else
            {
                if (folder.Children != null)
                {
                    foreach (FolderItemViewModel childFolder in folder.Children)
                    {
                        if (IsSkip == true)
                        {
                            return;
                        }
                        if (childFolder.IsFolder)
                        {
                            GetExportItemsChild(childFolder, folderPath);
                        }
                        else
                        {
                            TotalCount++;
                        }
                    }
                }
            }
        }

        private void GetExportFolderChild(FolderItemViewModel parent, bool isCreateImage = true)
        {
            if (_httpDocument == null)
            {
                _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
            }
            List<HttpDocumentModel> documentList = GetHttpDocuments(parent.FilePath);
            if (documentList != null)
            {
                FolderItemViewModel fItem = null;
                foreach (HttpDocumentModel documentModel in documentList)
                {
                    if (!documentModel.folder)
                    {
                        fItem = CreateFileModel(documentModel, MenuItemCategory.System, isCreateImage);
                    }
                    else
                    {
                        fItem = CreateFloder(documentModel, isCreateImage);
                    }

                    if (parent.Children == null)
                    {
                        parent.Children = new List<FolderItemViewModel>();
                    }
                    fItem.Parent = parent;
                    parent.Children.Add(fItem);
                    parent.IsAlreadyAddChild = true;
                }
            }
        }

        private void ExportFileToPC(FolderItemViewModel folder, string folderPath)
        {
            if (this.IsSkip == true)
            {
                return;
            }
            if (!folder.IsFolder)//File
            {
                _httpDocument.Export(folderPath, folder.androidDocument);
            }
            else//Folder
            {
                if (folder.IsAlreadyAddChild == true)
                {
                    string folderName = Tools.CorrectFileName(folder.Title);

                    folderPath = System.IO.Path.Combine(folderPath, folderName);

                    if (!System.IO.Directory.Exists(folderPath))
                    {
                        System.IO.Directory.CreateDirectory(folderPath);
                    }
                    if (folder.Children != null && folder.Children.Count > 0)
                    {
                        foreach (FolderItemViewModel child in folder.Children)
                        {
                            if (this.IsSkip == true)
                            {
                                return;
                            }
                            if (child.IsFolder)
                            {
                                ExportFileToPC(child, folderPath);
                            }
                            else
                            {
                                _httpDocument.Export(folderPath, child.androidDocument);
                            }
                        }
                    }
                }
            }
        }

        private void ExportFileToPC(List<FolderItemViewModel> selectFolders, string folderPath)
        {
            if (selectFolders == null || selectFolders.Count == 0)
            {
                return;
            }

            foreach (FolderItemViewModel childFolder in selectFolders)
            {
                CheckSuspendThread();

                if (IsSkip)
                {
                    if (selectFileTypeModel != null)
                    {
                        if (selectFileTypeModel.FileGroupType == MenuItemCategory.System)
                        {
                            TotalCount++;
                        }
                    }
                    ResultDataManager.getInstence().AddSkipToCollection(childFolder.Title);
                    continue;
                }

                if (!childFolder.IsFolder)
                {
                    _httpDocument.Export(folderPath, childFolder.androidDocument);

                    if (selectFileTypeModel != null)
                    {
                        if (selectFileTypeModel.FileGroupType == MenuItemCategory.System)
                        {
                            TotalCount++;

                            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false && TotalCount >= freeCount)
                            {
                                IsSkip = true;
                            }
                        }
                    }
                }
            }

            foreach (FolderItemViewModel childFolder in selectFolders)
            {
                CheckSuspendThread();

                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(childFolder.Title);
                    continue;
                }

                if (childFolder.IsFolder)
                {
                    if (childFolder.IsAlreadyAddChild == false)
                    {
                        GetExportFolderChild(childFolder, false);
                    }
                    childFolder.IsAlreadyAddChild = false;
                    string folderName = Tools.CorrectFileName(childFolder.Title);

                    string newPath = System.IO.Path.Combine(folderPath, folderName);

                    try
                    {
                        if (!System.IO.Directory.Exists(folderPath))
                        {
                            System.IO.Directory.CreateDirectory(folderPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Create folder failed, message: " + ex.Message);
                    }

                    ExportFileToPC(childFolder.Children, newPath);

                    if (childFolder.Children != null)
                    {
                        childFolder.Children.Clear();
                        childFolder.Children = null;
                    }
                }
            }
        }

        private void ExportFolderOrFileToPC(List<FolderItemViewModel> selectFolders, string folderPath)
        {
            if (selectFolders == null || selectFolders.Count == 0)
            {
                return;
            }

            List<HttpDocumentModel> exportList = new List<HttpDocumentModel>();
            selectFolders.ForEach(p =>
            {
                exportList.Add(p.androidDocument);
            });

            _httpDocument.Export(folderPath, exportList);
        }

        /// <summary>
        /// Forwards the name of the item the client is exporting.
        /// </summary>
        private void ExportToPCFileNameEvent(string itemName)
        {
            if (TransferFileNameEvent != null)
            {
                TransferFileNameEvent(itemName);
            }
        }

        /// <summary>
        /// Forwards export progress as the client reports it.
        /// </summary>
        private void ExportToPCProgressEvent(double progress)
        {
            if (TransferProgressEvent != null)
            {
                TransferProgressEvent(progress);
            }
        }

        /// <summary>
        /// Takes both counts from the client instead of counting locally: TotalCount is always
        /// replaced, and SucessCount is replaced only when the item succeeded.
        /// </summary>
        private void ExportToPCSuccessEvent(bool isSucess, int count, int totalCount)
        {
            TotalCount = totalCount;
            if (isSucess == true)
            {
                this.SucessCount = count;
            }
        }

        /// <summary>
        /// Progress window and file for the current preview, set by PreviewFileMethod and read by
        /// the preview thread.
        /// </summary>
        DeleteProgressWindow previewWindow = null;
        FolderItemViewModel previewFileModel = null;
        /// <summary>
        /// Previews one file; only non-folders with a device document qualify. A modal progress
        /// window is shown, and the download starts from its loaded event.
        /// </summary>
        public void PreviewFileMethod(FolderItemViewModel folder)
        {
            if (folder != null && folder.IsFolder == false && folder.androidDocument != null)
            {
                previewFileModel = folder;
                previewWindow = new DeleteProgressWindow();
                previewWindow.deleteTip.Text = LanguageResManager.GetResourceValue("Transfer_text_id_1");
                previewWindow.LoadSucessEvent += PreviewWindow_LoadSucessEvent;
                CommonLayeredWindow w = new CommonLayeredWindow(previewWindow);
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    w.Owner = ProgramCaches.getInstence().MainWindowObject;
                }
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
        }

        /// <summary>
        /// Downloads the file into the program's temp folder on a background thread and closes the
        /// progress window. It then opens the file with Process.Start only if the file lies inside
        /// the temp folder and exists.
        /// </summary>
        private void PreviewWindow_LoadSucessEvent()
        {
            Thread previewThread = new Thread(() =>
            {
                if (this._httpDocument != null)
                {
                    string path = CommonTools.GetProgramTempPath();

                    this._httpDocument.Export(path, previewFileModel.androidDocument);

                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (this.previewWindow != null)
                            {
                                this.previewWindow.Close();
                            }
                        }));
                    }

                    // The device's display name decides the local path. Example: "..\a.exe"
                    // resolves to the temp folder's parent and is rejected by IsPathInsideFolder.
                    // A rooted name is rejected too, since Path.Combine returns it unchanged.
                    string previewFilePath = Path.Combine(path, previewFileModel.androidDocument.displayName);
                    if (!IsPathInsideFolder(path, previewFilePath))
                    {
                        LogMessager.WriteInfo("Preview skipped, file is outside the temp folder.");
                    }
                    else if (File.Exists(previewFilePath))
                    {
                        try
                        {
                            // Process.Start with a file path opens the file with its associated
                            // program. Failures are only logged.
                            Process.Start(previewFilePath);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(String.Format("Preview failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                        }
                    }
                }
            })
            { Name = "PreviewDocumentThread", IsBackground = true };
            previewThread.Start();
        }

        /// <summary>
        /// True when filePath resolves to a place inside folder. Both are made absolute with
        /// GetFullPath, and the base gets exactly one trailing separator, so "C:\Temp2\x" is not
        /// inside "C:\Temp". The comparison ignores case. An empty folder means the current
        /// directory, and any exception, such as one for invalid characters, gives false.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string filePath)
        {
            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void CleanCaches()
        {
            // Drops the references to the view and the pending transfer objects, clears the
            // operation flags, then forces a garbage collection.
            transferVM = null;
            androidFileManagerControl = null;
            isOperating = false;
            IsLimitWinOcurd = false;
            GC.Collect();
        }
        #endregion

        #region 文件操作

        #region TreeView文件列表
        /// <summary>
        /// 初始化左侧树根文件夹
        /// </summary>
        private void InitRootFolder()
        {
            // Runs on the dispatcher without a null check on Application.Current. It clears the
            // root list and both history lists and disables the navigation buttons, then builds
            // the storage roots and opens the first one.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.FileTypeList[0].FileChildList.Clear();
                this.forwardHistory.Clear();
                this.backwardHistory.Clear();
                this.CheckForwardAndBackwardButtonEnable();
            }));

            CreateDiskList();

            if (MenuItemCollection.Count > 0)
            {
                // SwitchPathContent loads with isRefresh false, so a cached copy is used if one
                // exists.
                SwitchPathContent(MenuItemCollection[0], false);
            }
        }

        /// <summary>
        /// 打开根目录文件夹
        /// </summary>
        public void OpenFolder(FolderItemViewModel folder)
        {
            // Opens a folder from the tree. The folder becomes the selection, forward history is
            // cleared and the folder is pushed onto backward history. The toolbar returns to the
            // Default layout because nothing is selected in the new folder.
            if (folder == null)
            {
                return;
            }

            this.SelectedFileItem = folder;

            this.forwardHistory.Clear();
            this.backwardHistory.Add(folder);
            this.CheckForwardAndBackwardButtonEnable();

            if (folder.IsFolder == true)
            {
                SwitchPathContent(folder, false);
            }

            this.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
        }
        #endregion

        #region 右侧据视图文件

        public bool BackwardButtonEnable
        {
            get { return _backwardButtonEnable; }
            set
            {
                _backwardButtonEnable = value;
                OnPropertyChanged("BackwardButtonEnable");
            }
        }

        public bool ForwardButtonEnable
        {
            get { return _forwardButtonEnable; }
            set
            {
                _forwardButtonEnable = value;
                OnPropertyChanged("ForwardButtonEnable");
            }
        }

        public ICommand BackwardCommand
        {
            get
            {
                return new RelayCommand((object param) => this.Backward(), (object param) => this.CanExcuteForwardBack());
            }
            set
            {
                _backwardCommand = value;
                OnPropertyChanged("BackwardCommand");
            }
        }

        public ICommand ForwardCommand
        {
            get
            {
                return new RelayCommand((object param) => this.Forward(), (object param) => this.CanExcuteForwardBack());
            }
            set
            {
                _forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        private bool _backwardButtonEnable = false;
        private bool _forwardButtonEnable = false;

        private ICommand _backwardCommand;
        private ICommand _forwardCommand;

        /// <summary>
        /// Filled by GetSelectCount and read by CanExcuteRenameCommand; it is a deferred query over
        /// DataItems.
        /// </summary>
        private IEnumerable<FolderItemViewModel> _selectItems = null;

        /// <summary>
        /// Backward history holds the folders entered by OpenFolder, the latest at the end.
        /// Example: opening A from the root gives backward [A]; Backward moves A to forward and
        /// shows the root's children; Forward moves A back and shows A's children.
        /// </summary>
        private List<FolderItemViewModel> backwardHistory = new List<FolderItemViewModel>();
        private List<FolderItemViewModel> forwardHistory = new List<FolderItemViewModel>();

        /// <summary>
        /// Goes back to the parent of the most recently entered folder, using the children already
        /// in memory; no device query is made. A folder without a parent shows the root node's
        /// children.
        /// </summary>
        public void Backward()
        {
            if (this.backwardHistory.Count > 0)
            {
                FolderItemViewModel backwardLastItem = this.backwardHistory.Last();
                this.forwardHistory.Add(backwardLastItem);
                this.backwardHistory.Remove(backwardLastItem);
                this.DataItems.Clear();

                if (backwardLastItem.Parent == null)
                {
                    DataItems = new System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel>(rootDirectory.Children);
                    this.SelectedFileItem = rootDirectory;
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    // An empty parent shows the empty-state view and leaves DataItems cleared.
                    if (backwardLastItem.Parent.Children != null && backwardLastItem.Parent.Children.Count > 0)
                    {
                        this.DataItems = new System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel>(backwardLastItem.Parent.Children);
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    this.SelectedFileItem = backwardLastItem.Parent;
                }

                this.CheckForwardAndBackwardButtonEnable();
            }
        }

        /// <summary>
        /// Enters again the folder left most recently, using its in-memory children. An empty
        /// folder shows the empty-state view.
        /// </summary>
        public void Forward()
        {
            if (this.forwardHistory.Count > 0)
            {
                FolderItemViewModel forwardLastItem = this.forwardHistory.Last();
                this.backwardHistory.Add(forwardLastItem);
                this.forwardHistory.Remove(forwardLastItem);

                this.DataItems.Clear();

                if (forwardLastItem.Children != null && forwardLastItem.Children.Count > 0)
                {
                    this.DataItems = new System.Collections.ObjectModel.ObservableCollection<FolderItemViewModel>(forwardLastItem.Children);
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }

                this.SelectedFileItem = forwardLastItem;

                this.CheckForwardAndBackwardButtonEnable();
            }
        }

        /// <summary>
        /// History navigation is disabled while an import runs, while a child load is showing, and
        /// outside the System category.
        /// </summary>
        private bool CanExcuteForwardBack()
        {
            if (this.isOperating == true || this.ChildLoadingVisibility == Visibility.Visible || selectFileTypeModel == null || selectFileTypeModel.FileGroupType != MenuItemCategory.System)
            {
                return false;
            }

            return true;
        }

        private bool CanForward()
        {
            return true;
        }

        /// <summary>
        /// Each button is enabled exactly when its history list is not empty.
        /// </summary>
        private void CheckForwardAndBackwardButtonEnable()
        {
            BackwardButtonEnable = this.backwardHistory.Count > 0 ? true : false;
            ForwardButtonEnable = this.forwardHistory.Count > 0 ? true : false;
        }

        /// <summary>
        /// Creates the spinner only if none exists, and clears it otherwise, always on the UI
        /// thread.
        /// </summary>
        private void SetLoadingControlToView(bool isLoaded)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (isLoaded)
                {
                    if (LoadingControl == null)
                    {
                        LoadingControl = new LoadingControl();
                    }
                }
                else
                {
                    LoadingControl = null;
                }
            }));
        }

        /// <summary>
        /// Counts selected rows that are not import placeholders, and leaves the query in
        /// _selectItems for callers that read it next.
        /// </summary>
        public int GetSelectCount()
        {
            if (DataItems == null || DataItems.Count == 0)
            {
                return 0;
            }

            _selectItems = DataItems.Where(d => d.IsSelected == true && d.DownLoadingVisibility == Visibility.Hidden);

            if (_selectItems != null) return _selectItems.Count();

            return 0;
        }

        /// <summary>
        /// Returns the selected rows, minus import placeholders, as a deferred query. For
        /// non-System categories it also sets TotalCount to the selection size. With
        /// isCheckRegister true on an unregistered copy, rows past freeCount are recorded as
        /// skipped and the result is cut to the first freeCount rows.
        /// </summary>
        public IEnumerable<FolderItemViewModel> GetSelectItems(bool isCheckRegister)
        {
            if (DataItems == null || DataItems.Count == 0)
            {
                return null;
            }
            var selectItems = DataItems.Where(d => d.IsSelected == true && d.DownLoadingVisibility == Visibility.Hidden);

            if (selectItems != null)
            {
                if (selectFileTypeModel != null && selectFileTypeModel.FileGroupType != MenuItemCategory.System)
                {
                    TotalCount = selectItems.Count();
                }

                bool isRegisterd = ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister;
                if (isCheckRegister == true && (isRegisterd == false && selectItems.Count() > freeCount))
                {
                    for (int i = freeCount; i < selectItems.Count(); i++)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(selectItems.ToList()[i].Title);
                    }
                    selectItems = selectItems.Take(freeCount);
                }

                return selectItems;
            }

            return null;
        }

        /// <summary>
        /// Returns the selection, without placeholders, as a list, or null when nothing is
        /// selected.
        /// </summary>
        private List<FolderItemViewModel> GetOperationItems()
        {
            List<FolderItemViewModel> selectFolders = null;
            var selectItems = DataItems.Where(d => d.IsSelected == true && d.DownLoadingVisibility == Visibility.Hidden);

            if (selectItems != null)
            {
                selectFolders = selectItems.ToList();
            }

            if (selectFolders != null && selectFolders.Count() > 0)
            {
                return selectFolders;
            }

            return null;
        }

        private TextBlock _viewFileTextBlock;
        public TextBlock ViewFileTextBlock
        {
            get
            {
                return _viewFileTextBlock;
            }
            set
            {
                _viewFileTextBlock = value;
                OnPropertyChanged("ViewFileTextBlock");
            }
        }

        private string _fastDriveViewTips = "";
        public string FastDriveViewTips
        {
            get { return _fastDriveViewTips; }
            set
            {
                _fastDriveViewTips = value;
                OnPropertyChanged("FastDriveViewTips");
            }
        }

        public void SetFastDriveTips()
        {
            if (GetSelectCount() == 0)
            {
                string culture = LanguageResManager.Culture;
                if (DataItems.Count > 1)
                {
                    ViewFileTextBlock = new TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run = new Run();
                    ViewFileTextBlock.Inlines.Add(run);
                }
                else
                {
                    ViewFileTextBlock = new TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run = new Run();
                    ViewFileTextBlock.Inlines.Add(run);
                }
            }
            else if (DataItems.Count > 1)
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                Run run = new Run();
                ViewFileTextBlock.Inlines.Add(run);
            }
            else
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                Run run = new Run();
                ViewFileTextBlock.Inlines.Add(run);
            }
        }

        #region 视图切换
        /// <summary>
        /// Shows the grid list and hides the tile view; the tile switch below does the reverse.
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }

        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }
        #endregion

        #region 传输表单

        /// <summary>
        /// Pauses the import loop at its next CheckSuspendThread call, which comes between files.
        /// </summary>
        public void PauseCommand()
        {
            IsSuspend = true;
            if (transferVM != null)
            {
                transferVM.PauseFastDriveCommand();
            }
        }

        /// <summary>
        /// IsSkip is set before the worker is released, so a paused worker that wakes sees the stop
        /// flag and leaves its loop. The client is also told to skip its current transfer.
        /// </summary>
        public void SkipCommand()
        {
            this.IsSkip = true;
            IsSuspend = false;
            ResetThread(); // 传输暂停状态下，点击stop停止，需要结束暂停状态。
            if (this._httpDocument != null)
            {
                this._httpDocument.SkipCommand();
            }

            if (TransferTitleChangedEvent != null)
            {
                string stopTransferStr = LanguageResManager.GetResourceValue("FileManagerStoppingTraansfer");
                TransferTitleChangedEvent(stopTransferStr);
            }
        }

        /// <summary>
        /// Resumes by clearing the pause flag and releasing the worker waiting in
        /// CheckSuspendThread.
        /// </summary>
        public void StartCommand()
        {
            IsSuspend = false;
            ResetThread();
            if (transferVM != null)
            {
                transferVM.StartFastDriveCommand();
            }
        }

        /// <summary>
        /// Skips only the file in progress on the client; the import loop continues with the next
        /// queued row.
        /// </summary>
        public void SkipCurrentCommand()
        {
            if (transferVM != null)
            {
                transferVM.SkipFastDriveCommand();
            }
            if (this._httpDocument != null)
            {
                this._httpDocument.SkipCommand();
            }
        }
        #endregion
        #endregion

        #region 右键菜单栏文件列表及方法

        #region 下拉可滑动文件列表

        /// <summary>
        /// The main window's top border is one pixel at the bottom when shown and zero while the
        /// data loader is visible.
        /// </summary>
        private void SetMainWindowLineVisibility(bool isShow)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HomeMainViewModel homeVM = ProgramCaches.getInstence().MainWindowVM;
                    if (homeVM != null)
                    {
                        if (isShow == true)
                        {
                            homeVM.TopBorderThickness = new Thickness(0, 0, 0, 1);
                        }
                        else
                        {
                            homeVM.TopBorderThickness = new Thickness(0, 0, 0, 0);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 菜单栏命令设置
        /// </summary>
        private void OnSettingCommand()
        {
            // Opens the settings window with this device's serial number (empty without a device),
            // then reloads the recovery configuration.
            string sn = string.Empty;
            if (_currentAndroidDevice != null)
            {
                sn = _currentAndroidDevice.SerialNumber;
            }

            AndroidTransfer.Utilities.ProgramCaches.getInstence().OpenSettingWindow(sn);
            RecoverySingle.CreateInstence().InitRecoveryConfig();
        }

        /// <summary>
        /// Switches the visible list to a category tab. System shows the current folder's children
        /// from memory. Other categories show their list if it is already loaded, show the spinner
        /// while a load is under way, or start a background load.
        /// </summary>
        public void LoadSelectionGroupContent(AndroidFileTypeModel fileTypeModel)
        {
            selectFileTypeModel = fileTypeModel;
            if (fileTypeModel.FileGroupType == MenuItemCategory.System)
            {
                if (SelectedFileItem != null)
                {
                    this.DataItems = new ObservableCollection<FolderItemViewModel>(SelectedFileItem.Children);
                }
                else
                {
                    this.DataItems.Clear();
                }

                ChildLoadingVisibility = Visibility.Collapsed;
            }
            else
            {
                if (fileTypeModel.isLoadingData == true)
                {
                    ChildLoadingVisibility = Visibility.Visible;
                }
                else
                {
                    if (fileTypeModel.IsAlreadyLoaded == true)
                    {
                        this.DataItems = new ObservableCollection<FolderItemViewModel>(fileTypeModel.FileChildList);
                    }
                    else
                    {
                        // The background load fills the tab's own list first, so the result stays
                        // with that tab even if the user switches away.
                        Thread loadingThread = new Thread(() =>
                        {
                            GetSelectionGroupData(fileTypeModel);

                            // The result is shown only if the user is still on a tab of the same
                            // group type when the load finishes, so a late result does not replace
                            // another tab's list.
                            if (selectFileTypeModel != null && selectFileTypeModel.FileGroupType == fileTypeModel.FileGroupType)
                            {
                                this.DataItems = new ObservableCollection<FolderItemViewModel>(fileTypeModel.FileChildList);
                                if (this.DataItems.Count > 0)
                                {
                                    IsHasData = Visibility.Collapsed;
                                }
                                else
                                {
                                    IsHasData = Visibility.Visible;
                                }

                                ChildLoadingVisibility = Visibility.Collapsed;
                            }

                            // List focus is set on the UI thread after the load, when the view is
                            // attached.
                            if (Application.Current != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (androidFileManagerControl != null)
                                    {
                                        androidFileManagerControl.ListViewFileGroup.Focus();
                                    }
                                }));
                            }
                        })
                        {
                            IsBackground = true
                        };
                        loadingThread.Start();
                    }
                }
            }

            // This part runs right after the background thread starts, before its data arrives, so
            // the empty state here reflects the list at this moment; the thread sets it again when
            // it finishes.
            if (fileTypeModel.FileGroupType != MenuItemCategory.System && fileTypeModel.isLoadingData == false)
            {
                ChildLoadingVisibility = Visibility.Collapsed;
            }
            if (DataItems.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads a category's files once. It marks the tab as loading, shows the spinner, clears
        /// the tab's list, fetches every page of that type and builds the rows on the dispatcher.
        /// An empty result still marks the tab loaded, so it is not fetched again until refresh
        /// resets IsAlreadyLoaded.
        /// </summary>
        private void GetSelectionGroupData(AndroidFileTypeModel androidFileType)
        {
            if (androidFileType == null || androidFileType.IsAlreadyLoaded)
            {
                return;
            }

            if (androidFileType.isLoadingData == true)
            {
                ChildLoadingVisibility = Visibility.Visible;
            }
            else
            {
                androidFileType.isLoadingData = true;
                ChildLoadingVisibility = Visibility.Visible;

                if (_httpDocument == null)
                {
                    _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
                }

                androidFileType.FileChildList.Clear();

                List<HttpDocumentModel> documentList = GetOtherHttpDocuments(androidFileType.MenuItemType);

                if (documentList != null && documentList.Count > 0)
                {
                    if (Application.Current != null)
                    {
                        // Rows are built on the UI thread because FileChildList feeds the bound
                        // list.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            FolderItemViewModel fItem = null;
                            foreach (HttpDocumentModel documentModel in documentList)
                            {
                                fItem = CreateFileModel(documentModel, androidFileType.FileGroupType);
                                androidFileType.FileChildList.Add(fItem);
                            }
                        }));
                    }
                }
            }

            androidFileType.IsAlreadyLoaded = true;
            androidFileType.isLoadingData = false;
        }

        /// <summary>
        /// Lists one folder. The SD card flag follows the current root during the query and is
        /// cleared afterwards. An empty path asks the client for its top-level listing in one call;
        /// any other path is read in pages of 100.
        /// </summary>
        private List<HttpDocumentModel> GetHttpDocuments(string path)
        {
            if (_httpDocument == null)
            {
                _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
            }

            List<HttpDocumentModel> result = new List<HttpDocumentModel>();

            bool isSdCard = false;
            if (CurrMenuItem != null)
            {
                isSdCard = CurrMenuItem.IsSDCard;
            }

            _httpDocument.SetIsSdCard(isSdCard);

            if (string.IsNullOrEmpty(path))
            {
                result = _httpDocument.Query<List<HttpDocumentModel>>();
            }
            else
            {
                int start = 0;
                int index = start;
                int count = 100;


                HttpDocumentRoot document = _httpDocument.QueryList<HttpDocumentRoot>(path, index, count);

                // The server returns the next offset in start, and -1 after the last page. Example
                // with 250 entries: (0, 100) returns start 100, (100, 100) returns 200, (200, 100)
                // returns -1, and 250 entries are collected. A null page also ends the loop, and
                // null entries are dropped.
                while (document != null)
                {
                    start = document.start;
                    if (document.list != null)
                    {
                        document.list.ForEach(p =>
                        {
                            if (p != null)
                            {
                                result.Add(p);
                            }
                        });
                    }

                    if (document.start == -1)
                    {
                        break;
                    }
                    else
                    {
                        index = start;
                        document = _httpDocument.QueryList<HttpDocumentRoot>(path, index, count);
                    }

                }
            }

            _httpDocument.SetIsSdCard(false);
            return result;
        }

        /// <summary>
        /// Same paging as GetHttpDocuments, but by category type through SearchFile. It leaves the
        /// SD card flag alone and keeps null entries.
        /// </summary>
        private List<HttpDocumentModel> GetOtherHttpDocuments(string type)
        {
            if (_httpDocument == null)
            {
                _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
            }

            List<HttpDocumentModel> result = new List<HttpDocumentModel>();

            int start = 0;
            int index = start;
            int count = 100;

            HttpDocumentRoot document = _httpDocument.SearchFile<HttpDocumentRoot>(type, index, count);

            while (document != null)
            {
                start = document.start;
                if (document.list != null)
                {
                    document.list.ForEach(p =>
                    {
                        result.Add(p);
                    });
                }

                if (document.start == -1)
                {
                    break;
                }
                else
                {
                    index = start;
                    document = _httpDocument.SearchFile<HttpDocumentRoot>(type, index, count);
                }
            }

            return result;
        }
        #endregion

        #region path路径下拉面板

        /// <summary>
        /// Returns a copy of the storage roots, so changes to the returned list do not affect
        /// MenuItemCollection.
        /// </summary>
        public List<FolderItemViewModel> GetDiskListMenuList()
        {
            return MenuItemCollection.ToList();
        }

        /// <summary>
        /// Rebuilds the storage roots from the device storage list, starting at index 1 and
        /// skipping any root path already added. The entry at index 1 is selected and becomes
        /// CurrMenuItem. Titles come from the device description, with localized fallbacks when it
        /// is empty.
        /// </summary>
        public void CreateDiskList()
        {
            if (MenuItemCollection != null)
            {
                MenuItemCollection.Clear();
            }
            var deviceInfo = _currentAndroidDevice;
            if(deviceInfo != null && deviceInfo.DeviceStorage != null)
            {
                for (int i = 0; i < deviceInfo.DeviceStorage.Count; i++)
                {
                    if (i > 0)
                    {
                        if (MenuItemCollection.ToList().Find(p => p.FilePath.Equals(deviceInfo.DeviceStorage[i].rootPath)) == null)
                        {
                            FolderItemViewModel dItem = new FolderItemViewModel();
                            dItem.IsRoot = true;
                            dItem.FilePath = deviceInfo.DeviceStorage[i].rootPath;
                            dItem.TitleName = deviceInfo.DeviceStorage[i].description;
                            // Only a storageKind of exactly "SDCARD" marks a root as an SD card.
                            dItem.IsSDCard = deviceInfo.DeviceStorage[i].storageKind == "SDCARD" ? true : false;

                            if (string.IsNullOrEmpty(dItem.TitleName))
                            {
                                if (i == 1)
                                {
                                    dItem.TitleName = LanguageResManager.GetResourceValue("fileManager_internalstroge");
                                }
                                else if (i > 1)
                                {
                                    // Fallback card labels are numbered from index 2: i = 2 gives
                                    // no suffix, i = 3 gives " 1", i = 4 gives " 2".
                                    int j = i - 2;
                                    string cardSuffix = " " + j.ToString();

                                    if (j == 0)
                                    {
                                        cardSuffix = "";
                                    }

                                    dItem.TitleName = string.Format(LanguageResManager.GetResourceValue("fileManager_sdCard"), cardSuffix);
                                }
                            }

                            if (i == 1)
                            {
                                dItem.IsSelected = true;
                                CurrMenuItem = dItem;
                            }

                            this.MenuItemCollection.Add(dItem);
                        }
                    }
                }
            }

            // With more than one root, the SD bar and the title selector are shown and the
            // breadcrumb narrows to 280; otherwise they are hidden and it widens to 425.
            if (MenuItemCollection.Count > 1)
            {
                VisibilitySDBar = Visibility.Visible;
                IsSelCategoryTextEnable = true;
                PathBoxWidth = 280;
            }
            else
            {
                VisibilitySDBar = Visibility.Collapsed;
                IsSelCategoryTextEnable = false;
                PathBoxWidth = 425;
            }
        }

        private ICommand _backspaceCommand;

        /// <summary>
        /// Goes up one level through SwitchPathContent with isBack true. It is disabled when the
        /// selected item has no parent, and it does nothing when there is no selection.
        /// </summary>
        public ICommand BackspaceCommand
        {
            get
            {
                return new RelayCommand((object param) => SwitchPathContent(SelectedFileItem, true),
                                 (object param) => CanExcuteBackspace());
            }
            set
            {
                _backspaceCommand = value;
                OnPropertyChanged("BackspaceCommand");
            }
        }

        private bool CanExcuteBackspace()
        {
            if (SelectedFileItem != null && SelectedFileItem.Parent == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used to switch for Grid from TreeView and Method，every time can either from Path or TreeView to switch
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="isBack"></param>
        public void SwitchPathContent(FolderItemViewModel folder, bool isBack = false)
        {
            // Navigates to a folder and rebuilds the breadcrumb. It creates WPF elements, so it
            // must run on the UI thread. The folder is loaded with isRefresh false, so a cached
            // copy is shown when one exists.
            if (folder == null)
            {
                return;
            }

            string previewStr = "";

            //反向点击时
            if (isBack && folder.Parent != null)
            {
                // Going back selects the parent and builds the breadcrumb from the parent's path;
                // otherwise the folder itself is selected.
                previewStr = folder.ParentPath;
                this.SelectedFileItem = folder.Parent;
            }
            //正向点击时
            else
            {
                previewStr = folder.FilePath;
                this.SelectedFileItem = folder;
            }

            //点击到语言栏，文件的时候进行判断
            FolderItemViewModel tempItemModel = this.MenuItemCollection.FirstOrDefault(p => p == this.SelectedFileItem);
            // A storage root chosen directly becomes CurrMenuItem, gets the matching icon and an
            // empty relative path. Any other folder has the root path removed from its path.
            // Example: root "/storage/emulated/0" and folder "/storage/emulated/0/DCIM/Camera"
            // give "/DCIM/Camera".
            if (tempItemModel != null)
            {
                CurrMenuItem = this.SelectedFileItem;
                if (CurrMenuItem.IsSDCard == true)
                {
                    CurFolderTypeIcon = LanguageResManager.GetImageSourceValue("MD_FileManager_SdImage");
                }
                else
                {
                    CurFolderTypeIcon = LanguageResManager.GetImageSourceValue("MD_FileManager_ISImage");
                }
                previewStr = "";
            }
            else
            {
                //在SD卡下，替掉路径最前面的部分
                previewStr = previewStr.Replace(CurrMenuItem.FilePath, "");
            }


            string tempPath = CurrMenuItem.FilePath;
            // The root's label is its last path segment, "0" for "/storage/emulated/0", unless the
            // root has a TitleName that differs from its path.
            string devicePathFolder = tempPath.Substring(tempPath.LastIndexOf('/') + 1, tempPath.Length - tempPath.LastIndexOf('/') - 1);
            //sd卡需要显示 internal storge 和 SD Card
            if (!string.IsNullOrEmpty(CurrMenuItem.TitleName) && !CurrMenuItem.TitleName.Equals(CurrMenuItem.FilePath))
            {
                devicePathFolder = CurrMenuItem.TitleName;
            }
            //设备名字 + 文件路径
            previewStr = devicePathFolder + "/" + previewStr;


            //按照文件夹目录一级一级查询输出
            string[] stringSeparators = new string[] { "/" };
            // Continuing the example with the label "Phone": "Phone//DCIM/Camera" splits into
            // "Phone", "", "DCIM" and "Camera", and empty parts are skipped. The label starts
            // dataContext at the root path without adding a button. DCIM and Camera each get an
            // arrow and a button, whose DataContext is the root path plus "/DCIM" and plus
            // "/DCIM/Camera".
            string[] resultFolderString = previewStr.Split(stringSeparators, StringSplitOptions.None);

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.HorizontalAlignment = HorizontalAlignment.Left;

            // Buttons take the BTN_PathStyle resource when it is found.
            Style stytle = System.Windows.Application.Current.FindResource("BTN_PathStyle") as Style;

            UserControl ctl = new UserControl();
            int number = 0;
            string dataContext = "";
            foreach (var fileName in resultFolderString)
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    number++;
                    if (number == 1)
                    {
                        //第一个文件名为盘符
                        dataContext += CurrMenuItem.FilePath;
                    }
                    else
                    {
                        #region
                        // An 8 by 10 arrow separates each segment from the one before.
                        Image img = new Image();
                        img.Source = LanguageResManager.GetImageSourceValue("MyFilesDefaultFilesArrowImg");
                        img.Width = 8;
                        img.Height = 10;
                        img.Margin = new Thickness(2, 1, 2, 0);
                        panel.Children.Add(img);

                        // Segment buttons are capped at 140 wide; clicks go to Button_Click, which
                        // navigates to the path stored in DataContext.
                        Button btFilePath = new Button();
                        btFilePath.MaxWidth = 140;
                        btFilePath.Content = fileName;
                        btFilePath.Click += new RoutedEventHandler(Button_Click);
                        //如果是第一个，则dataContext盘符就可以了，不需要拼接操作了
                        if (number == 1)
                        {
                            dataContext += CurrMenuItem.FilePath;
                            btFilePath.DataContext = dataContext;
                        }
                        else
                        {
                            dataContext = dataContext + "/" + fileName;
                            btFilePath.DataContext = dataContext;
                        }
                        if (stytle != null)
                        {
                            btFilePath.Style = stytle;
                        }
                        panel.Children.Add(btFilePath);
                        #endregion
                    }
                }
            }

            // Once laid out, the panel moves left when it is wider than the box; see
            // UserControl_Loaded.
            panel.Loaded += new RoutedEventHandler(UserControl_Loaded);
            ctl.Content = panel;

            PathUserControl = ctl;

            // The selected folder is loaded with isRefresh false, so a cached copy is used when
            // one exists.
            GetChildrenRoot(SelectedFileItem, false);
        }



        /// <summary>
        /// Keeps the deepest breadcrumb segments visible. Example: PathBoxWidth 280 gives a limit
        /// of 240, and a 300-wide panel gets a left margin of -60, hiding its first 60 units.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            double maxPath = PathBoxWidth - 40;
            if (frameworkElement.ActualWidth > maxPath)
            {  
                double removeWidth = frameworkElement.ActualWidth - maxPath;
                frameworkElement.Margin = new Thickness(-removeWidth, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns to the top of the current storage root and does nothing if the root is already
        /// selected. Otherwise it finds the root node up the parent chain, or makes a placeholder
        /// with only the path, marks it IsRoot and navigates.
        /// </summary>
        public void ClickRootPath()
        {
            if (CurrMenuItem != null)
            {
                if (this.androidFileManagerControl != null)
                {
                    this.androidFileManagerControl.btn_Search.CloseSearch();
                }

                string parentPath = CurrMenuItem.FilePath;
                if (SelectedFileItem != null)
                {
                    if (SelectedFileItem.FilePath == parentPath)
                    {
                        return;
                    }
                }
                FolderItemViewModel itemModel = FindParentPath(parentPath, SelectedFileItem);

                if (parentPath == CurrMenuItem.FilePath)
                {
                    itemModel.IsRoot = true;
                }
                SwitchPathContent(itemModel);
            }
        }

        /// <summary>
        /// Breadcrumb button click. The button's DataContext holds the full device path for that
        /// segment, and a click on the current folder does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.androidFileManagerControl != null)
            {
                this.androidFileManagerControl.btn_Search.CloseSearch();
            }

            Button bt = sender as Button;
            if (bt != null && bt.DataContext != null)
            {
                string parentPath = bt.DataContext.ToString();

                if (SelectedFileItem != null)
                {
                    if (SelectedFileItem.FilePath == parentPath)
                    {
                        return;
                    }
                }

                FolderItemViewModel itemModel = FindParentPath(parentPath, SelectedFileItem);

                // A path equal to the root's path is marked IsRoot, which makes GetChildrenRoot
                // load it as the root node with the full-page loader.
                if (parentPath == CurrMenuItem.FilePath)
                {
                    itemModel.IsRoot = true;
                }
                SwitchPathContent(itemModel);
            }
        }

        /// <summary>
        /// Walks up the Parent chain of the selection, comparing FilePath exactly. Example:
        /// selection /r/A/B with parent /r/A and grandparent /r returns the /r node when asked for
        /// "/r". If the chain ends without a match, a new item holding only the path is returned,
        /// with no parent or children, for GetChildrenRoot to fill.
        /// </summary>
        private FolderItemViewModel FindParentPath(string parentPath, FolderItemViewModel curSelectedFileItem)
        {
            FolderItemViewModel item = null;
            if (curSelectedFileItem != null && curSelectedFileItem.Parent != null)
            {
                if (curSelectedFileItem.Parent.FilePath == parentPath)
                {
                    item = curSelectedFileItem.Parent;
                }
                else
                {
                    item = FindParentPath(parentPath, curSelectedFileItem.Parent);
                }
            }
            else
            {
                item = new FolderItemViewModel();
                item.FilePath = parentPath;
            }

            return item;
        }

        /// <summary>
        /// Counts every checked row, including import placeholders, unlike GetSelectCount.
        /// </summary>
        public void SetSelectedCount()
        {
            List<FolderItemViewModel> selectedList = DataItems.ToList().FindAll(p => p.IsSelected == true);
            if (selectedList != null)
            {
                SelectedCount = selectedList.Count;
            }
            else
            {
                SelectedCount = 0;
            }
        }

        /// <summary>
        /// Filters the current folder by name. The base list is restored first: the folder's
        /// children, or its cached copy when the Children list is empty. An empty name just
        /// restores the list and updates the empty state.
        /// </summary>
        public void SearchScanData(string name)
        {
            if (SelectedFileItem != null && SelectedFileItem.Children != null)
            {
                if (SelectedFileItem.Children.Count == 0)
                {
                    // When the Children list is empty and no cached copy exists, DataItems keeps
                    // whatever it held before.
                    if (_cacheDicList.ContainsKey(SelectedFileItem.FilePath))
                    {
                        DataItems = new ObservableCollection<FolderItemViewModel>(_cacheDicList[SelectedFileItem.FilePath]);
                    }
                }
                else
                {
                    DataItems = new ObservableCollection<FolderItemViewModel>(SelectedFileItem.Children);
                }
            }
            else
            {
                this.DataItems.Clear();
            }

            if (string.IsNullOrEmpty(name))
            {
                if (DataItems.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }

                return;
            }

            List<FolderItemViewModel> searchList = new List<FolderItemViewModel>();

            if (DataItems != null && DataItems.Count > 0)
            {
                foreach (var item in DataItems)
                {
                    // Matching ignores case, and spaces are removed from titles and from the
                    // search text. "myfile" and "my file" both match "My File.txt".
                    if (item.Title.Trim().ToLower().Replace(" ", "").Contains(name.Trim().ToLower().Replace(" ", "")))
                    {
                        searchList.Add(item);
                    }
                }
            }

            // The matches are copied back into the same collection instance, so bindings to
            // DataItems keep working.
            DataItems.Clear();

            foreach (var item in searchList)
            {
                DataItems.Add(item);
            }

            if (DataItems.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
        }

        /// <summary>
        /// When the current root is not an SD card, the action runs with 1 at once, on the caller's
        /// thread. For an SD card the check runs on a background thread and the manager raises the
        /// action with its result; callers continue only on 0 or 1. The device-status window flag
        /// is turned off around the CheckIsSetSdCard call.
        /// </summary>
        public void CheckSdCardPermission(SetSdCardPermissionManager.CheckISSetSdCardCompleteHandler action)
        {
            if (CurrMenuItem.IsSDCard == false)
            {
                action(1);
                return;
            }

            Thread thread = new Thread(() =>
            {
                SetSdCardPermissionManager spManager = new SetSdCardPermissionManager(_httpDocument);
                spManager.CheckISSetSdCardCompleteEvent += action;
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = false;
                spManager.CheckIsSetSdCard();
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = true;
            })
            { IsBackground = true, Name = "CheckSdCardPermissionThread" };

            thread.Start();
        }

        CancellationTokenSource loadIconCancel = null;
        //加载右侧文件列表的文件图片
        public void LoadFileIcon()
        {
            if (SelectedFileItem == null)
            {
                return;
            }

            if (SelectedFileItem.Children == null) return;

            List<FolderItemViewModel> folderItemList = new List<FolderItemViewModel>(SelectedFileItem.Children);

            //CancellationTokenSource 向CancellationToken发送取消请求
            if (loadIconCancel != null && !loadIconCancel.IsCancellationRequested)
            {
                loadIconCancel.Cancel();
            }

            CancellationTokenSource cancelToken = new CancellationTokenSource();
            CancellationToken ct = cancelToken.Token;

            loadIconCancel = cancelToken;

            // The registration only writes a console line when the load is cancelled.
            ct.Register(() =>
            {
                Console.WriteLine("FileManager LoadFileIcon Canceled");
            });

            //以Task获取对应文件缩略图
            Task task = new Task(() =>
            {
                for (int i = 0; i < folderItemList.Count; i++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }
                    GetThumbnail(folderItemList[i]);
                }
            } ,ct);

            task.Start();
        }

        /// <summary>
        /// Downloads one thumbnail on the worker thread and decodes it on the UI thread, so the
        /// BitmapSource belongs to that thread. Items without a document or thumbnail URL, a null
        /// download or a failed decode keep their current icon.
        /// </summary>
        private void GetThumbnail(FolderItemViewModel folderItem)
        {
            if (folderItem.androidDocument == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(folderItem.androidDocument.thumbnailUrl))
            {
                return;
            }

            byte[] imageByte = _httpDocument.GetThumbnailData(folderItem.androidDocument);

            if (imageByte != null)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BitmapSource imgSource = ImageHelper.GetBitmapSource(imageByte);
                        if (imgSource != null)
                        {
                            folderItem.FolderItemIcon = imgSource;
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// 正在传输的文件列表
        /// </summary>
        private List<FolderItemViewModel> templateDowmList = new List<FolderItemViewModel>();

        /// <summary>
        /// 添加正在下载的文件
        /// </summary>
        private void AddDownLoadingFiles()
        {
            // After a folder reload, puts back the import placeholders whose ParentPath equals the
            // folder on screen, so an import into this folder stays visible. Example: during an
            // import into /sdcard/DCIM, leaving that folder and coming back adds the pending rows
            // again.
            if (SelectedFileItem == null)
            {
                return;
            }

            // When the selection is not a folder, its parent path is used for the comparison.
            string path = SelectedFileItem.ParentPath;
            if (SelectedFileItem.IsFolder)
            {
                path = SelectedFileItem.FilePath;
            }

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (templateDowmList != null)
                    {
                        var downList = templateDowmList;
                        for (int a = 0; a < downList.Count; a++)
                        {
                            if (downList[a].ParentPath == path)
                            {
                                DataItems.Add(downList[a]);
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Clears the search box on the UI thread. With isDelete true it also rebuilds DataItems
        /// from the current folder through SearchScanData("").
        /// </summary>
        public void ClearSearch(bool isDelete)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.androidFileManagerControl != null)
                    {
                        this.androidFileManagerControl.btn_Search.ClearText(false);
                    }
                    if (isDelete == true)
                    {
                        SearchScanData("");
                    }
                }));
            }
        }
        #endregion

        #endregion

        #region 数据加载方法

        /// <summary>
        /// 获取当前父目录的所有子对象
        /// </summary>
        /// <param name="parent">文件夹</param>
        /// <param name="isRefresh">是否为最新数据</param>
        private void GetChildrenRoot(FolderItemViewModel parent, bool isRefresh = true)
        {
            // Loads one folder on a new thread. Without isRefresh, a cached copy is shown and the
            // method ends. Otherwise the list is cleared, the device is queried and rows are built
            // on the dispatcher. The result becomes the visible list and its cached copy, and the
            // loaders, the refresh guard and thumbnails are handled at the end.
            ClearSearch(false);
            // ClearSearch above runs synchronously before the thread starts, so an old filter
            // never applies to the new list.
            Thread dataLoadThread = new Thread(() =>
            {
                if (parent == null)
                {
                    return;
                }

                // 非刷新，并接在存在缓存情况下，返回缓存内容，不再通过通信获取，便于用户快速操作。如果刷新，则跳过下面逻辑，通过通信获取数据
                if (isRefresh == false && _cacheDicList.ContainsKey(parent.FilePath))
                {
                    // The cache path returns before the loader and refresh-guard resets below; it
                    // only adds the pending import rows back.
                    if (_cacheDicList[parent.FilePath].Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    this.DataItems = new ObservableCollection<FolderItemViewModel>(_cacheDicList[parent.FilePath]);
                    AddDownLoadingFiles();
                    return;
                }

                // Keeps the cache near 100 entries by dropping one before each device load once it
                // holds more than 100.
                if(_cacheDicList.Count>100){
                    var temp = _cacheDicList;
                    var keyValue = _cacheDicList.First();
                    temp.Remove(keyValue.Key);
                }
                if (Application.Current != null)
                {
                    // The lists are emptied before the query, so the old folder is not shown
                    // during the load; the root node's children are emptied too, since a root load
                    // fills them again.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.DataItems == null)
                        {
                            this.DataItems = new ObservableCollection<FolderItemViewModel>();
                        }
                        else
                        {
                            this.DataItems.Clear();
                        }

                        if (rootDirectory != null)
                        {
                            if (rootDirectory.Children == null)
                            {
                                rootDirectory.Children = new List<FolderItemViewModel>();
                            }
                            else
                            {
                                rootDirectory.Children.Clear();
                            }
                        }

                        SetSelectedCount();
                    }));
                }

                // A root gets the full-page loader; any other folder gets the smaller child
                // spinner.
                if (parent.IsRoot)
                {
                    IsDataLoading = Visibility.Visible;
                    ChildLoadingVisibility = Visibility.Collapsed;
                }
                else
                {
                    IsDataLoading = Visibility.Collapsed;
                    ChildLoadingVisibility = Visibility.Visible;
                }

                if (_currentAndroidDevice != null)
                {
                    if (_httpDocument == null)
                    {
                        _httpDocument = new HttpDocument(this._currentAndroidDevice.IPAddressPort);
                    }

                    List<HttpDocumentModel> documentList = null;

                    if (parent != null && !string.IsNullOrEmpty(parent.FilePath))
                    {
                        //有时候documentList为空，导致父目录为root，是因为在这个界面取documentList的时候，Adr端报错（设备连接不上/文件夹没有权限）,导致为空
                        documentList = GetHttpDocuments(parent.FilePath);
                    }

                    // A non-root folder loaded before drops its old children before the new ones
                    // are added, so repeated loads do not duplicate rows.
                    if (!parent.IsRoot)
                    {
                        //清空子文件夹
                        if (parent.IsAlreadyAddChild == true)
                        {
                            if (parent.Children != null)
                            {
                                parent.Children.Clear();
                            }
                        }
                        parent.IsAlreadyAddChild = true;
                    }

                    if (documentList != null && documentList.Count > 0)
                    {
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                FolderItemViewModel fItem = null;
                                foreach (HttpDocumentModel documentModel in documentList)
                                {
                                    if (!documentModel.folder)
                                    {
                                        fItem = CreateFileModel(documentModel, MenuItemCategory.System);
                                    }
                                    else
                                    {
                                        fItem = CreateFloder(documentModel);
                                    }

                                    // For a root, the root node's path is taken from the
                                    // parentName the device reports with each entry, and every
                                    // entry becomes its child. The node is created when it is
                                    // missing or has no path.
                                    if (parent.IsRoot)
                                    {
                                        if (rootDirectory == null || string.IsNullOrEmpty(rootDirectory.FilePath))
                                        {
                                            rootDirectory = new FolderItemViewModel();
                                            rootDirectory.FilePath = documentModel.parentName;
                                            rootDirectory.ParentPath = documentModel.parentName;
                                        }

                                        if (rootDirectory.Children == null)
                                        {
                                            rootDirectory.Children = new List<FolderItemViewModel>();
                                        }

                                        rootDirectory.FilePath = documentModel.parentName;
                                        rootDirectory.ParentPath = documentModel.parentName;
                                        fItem.Parent = rootDirectory;
                                        rootDirectory.Children.Add(fItem);
                                        rootDirectory.IsAlreadyAddChild = true;
                                    }
                                    else
                                    {
                                        if (parent.Children == null)
                                        {
                                            parent.Children = new List<FolderItemViewModel>();
                                        }
                                        fItem.Parent = parent;
                                        parent.Children.Add(fItem);
                                    }
                                }
                                // A root load makes the root node the selection. In both branches
                                // FileTypeList[0].FileChildList becomes the root node's Children
                                // list itself, so the move logic sees the same objects.
                                if (parent.IsRoot)
                                {
                                    if (rootDirectory.Children != null && rootDirectory.Children.Count > 0)
                                    {
                                        this.DataItems = new ObservableCollection<FolderItemViewModel>(rootDirectory.Children);
                                        FileTypeList[0].FileChildList = rootDirectory.Children;
                                        SelectedFileItem = rootDirectory;
                                        IsHasData = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        IsHasData = Visibility.Visible;
                                    }
                                }
                                else if (parent.Children != null && parent.Children.Count > 0)
                                {
                                    FileTypeList[0].FileChildList = rootDirectory.Children;
                                    this.DataItems = new ObservableCollection<FolderItemViewModel>(parent.Children);
                                    IsHasData = Visibility.Collapsed;
                                }
                                else
                                {
                                    IsHasData = Visibility.Visible;
                                }

                                // The cached copy is a new list built from DataItems, so later
                                // changes to DataItems do not alter it.
                                if (_cacheDicList.ContainsKey(parent.FilePath))
                                {
                                    _cacheDicList[parent.FilePath] = new List<FolderItemViewModel>(DataItems);
                                }
                                else
                                {
                                    _cacheDicList.Add(parent.FilePath, new List<FolderItemViewModel>(DataItems));
                                }
                                SetFastDriveTips();
                            }));
                        }
                    }
                    else
                    {
                        // No entries, or a failed query, shows the empty-state view.
                        IsHasData = Visibility.Visible;
                    }

                    // Pending import rows for this folder are added after the device rows.
                    AddDownLoadingFiles();
                }

                // End of a device load: refresh and tab switching are allowed again, both loaders
                // are hidden, the list gets focus, and thumbnail loading starts for the new
                // children.
                _isRefresh = false;
                IsGroupTypeEnable = true;

                IsDataLoading = Visibility.Collapsed;
                ChildLoadingVisibility = Visibility.Collapsed;
                if (this.androidFileManagerControl != null)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            androidFileManagerControl.ListViewFileGroup.Focus();
                        }));
                    }
                }

                //加载图片
                LoadFileIcon();
            });
            dataLoadThread.Start();
        }

        /// <summary>
        /// Builds a folder row. Size and date show "--", and Children starts as an empty list so
        /// the folder can be filled later. The shared folder icon is skipped when isCreateImage is
        /// false.
        /// </summary>
        private FolderItemViewModel CreateFloder(HttpDocumentModel documentModel , bool isCreateImage = true)
        {
            FolderItemViewModel fItem = new FolderItemViewModel(documentModel);
            fItem.Title = documentModel.displayName;
            fItem.FilePath = documentModel.filePath;
            fItem.ParentPath = documentModel.parentName;
            fItem.ItemSize = "--";
            fItem.ModifyDate = "--";
            fItem.IsFolder = true;
            fItem.Children = new List<FolderItemViewModel>();
            fItem.ItemTypeKey = "Bookmark_id_6";
            if (isCreateImage)
            {
                if (!allFileIcons.ContainsKey("folder"))
                {
                    var imgs = FileImageManager.GetIcon(FileImageManager.GetFileType("folder", true), "");
                    allFileIcons.Add("folder", imgs);
                }
                fItem.FolderItemIcon = allFileIcons["folder"];
            }
            return fItem;
        }

        private FolderItemViewModel CreateFileModel(HttpDocumentModel documentModel, MenuItemCategory itemCategory, bool isCreateImage = true)
        {
            FolderItemViewModel fItem = new FolderItemViewModel(documentModel);
            #region 获取文件子类型
            fItem.Extension = documentModel.mimeType;
            #endregion
            fItem.Title = documentModel.displayName;
            // Device times longer than 10 digits are scaled down to 10 digits. Example: a 13-digit
            // value is divided by 1000 and a 16-digit value by 1000000; values of 10 digits or
            // fewer are used unchanged.
            double interval = 0;
            if (documentModel.time.ToString().Length > 10)
            {
                int lengInterval = documentModel.time.ToString().Length - 10;
                string divCountStr = "1";
                for (int i = 0; i < lengInterval; i++)
                {
                    divCountStr += "0";
                }
                interval = documentModel.time / Convert.ToInt32(divCountStr);
            }
            else
            {
                interval = documentModel.time;
            }
            // The scaled value goes to GetDateTimeFromTimeStamp1970 and is shown as month/day/year
            // with the time.
            fItem.ModifyDate = ToolsHelperView.GetDateTimeFromTimeStamp1970((long)interval).ToString("MM/dd/yyyy hh:mm:ss");
            fItem.FilePath = documentModel.filePath;
            fItem.ParentPath = documentModel.parentName;
            SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001(interval).ToString("MM/dd/yyyy hh:mm:ss");
            fItem.ItemByteLenth = documentModel.fileSize;
            fItem.IsFolder = documentModel.folder;

            // The type text is the MIME type in upper case, for example "image/jpeg" becomes
            // "IMAGE/JPEG". Without a MIME type, a resource key is used instead.
            if (!string.IsNullOrEmpty(documentModel.mimeType))
            {
                fItem.ItemType = documentModel.mimeType.ToUpper();
            }
            else
            {
                fItem.ItemTypeKey = "MenuItem_id_81";
            }

            if (isCreateImage)
            {
                // The icon comes from the extension at the end of the device path, with the same
                // extraction and the same shared cache as AddCachesData.
                string fileNameOld = fItem.FilePath;
                string filex = "";
                if ((fileNameOld.LastIndexOf('.') >= 0) && (fileNameOld.Length - fileNameOld.LastIndexOf('.') > 0))
                {
                    filex = fileNameOld.Substring(fileNameOld.LastIndexOf('.'), fileNameOld.Length - fileNameOld.LastIndexOf('.'));
                }
                string ext = FileImageManager.GetFileType(filex, false);
                if (!allFileIcons.ContainsKey(ext))
                {
                    var img = FileImageManager.GetIcon(ext, "");
                    allFileIcons.Add(ext, img);
                }
                fItem.FolderItemIcon = allFileIcons[ext];
            }

            return fItem;
        }

        #endregion

        #endregion
    }
}
