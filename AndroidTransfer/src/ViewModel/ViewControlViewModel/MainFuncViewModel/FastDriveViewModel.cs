/*
 * Presents a browsable view of a storage folder on the connected device and lets the user copy PC
 * files into the folder being shown, and delete, rename and export selected items. The constructor
 * builds the storage path from the device drive letter, creates the folder through the phone
 * provider if it is missing, and loads it. Every listing goes through GetChildren, which sets the
 * shared currentExpandedFolder and CurrentPath and then starts a background thread that fills
 * DataItems through the UI dispatcher. Imports put placeholder rows into addList, and one worker
 * thread takes them out one at a time, handing each to an ImportSystemFileViewModel whose progress
 * and completion events update currentTransferFile. Pause, resume and skip work through the
 * IsSuspend and IsSkip flags and the autoReset event, while isOperating tells delete, refresh,
 * rename and navigation whether an import is running.
 */
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.MainFunc;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using ToolsHelper.RegisterInfo;
using SyncLibrary;
using SyncLibrary.Entity;
using SyncLibrary.IPodDevice.FileSystems;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MainFuncViewModel
{
    /// <summary>
    /// FastDrive视图模型
    /// </summary>
    public class FastDriveViewModel : ViewModelBase
    {
        #region 全局变量字段
        //记录需要展开的节点的位置
        FolderItemViewModel currentExpandedFolder = null;
        /// <summary>
        /// Device file system taken from the IPod in the constructor; folder listing and renaming
        /// go through it, and its provider is cast to _iphone below.
        /// </summary>
        DeviceFileSystem fileSystem = null;
        /// <summary>
        /// Phone provider cast from fileSystem; used for existence checks, folder sizes and
        /// creating the storage folder.
        /// </summary>
        IPhoneConnector.IPhone _iphone = null;
        //存储路径
        string _userSotragePath = string.Empty;
        /// <summary>
        /// Read only when the root folder item is built; its value is then copied into IsJailbreak
        /// on every row listed or added beneath that root.
        /// </summary>
        bool isjailbreak = false;
        /// <summary>
        /// 刷新标识
        /// </summary>
        bool _isRefresh = false;
        /// <summary>
        /// 标记是否在进行操作
        /// </summary>
        public bool isOperating = false;
        /// <summary>
        /// Ipod实例
        /// </summary>
        public IPod _ipod = null;
        /// <summary>
        /// FastDrive控件
        /// </summary>
        public FastDriveControl FastDriveControlControl = null;
        /// <summary>
        /// 导入操作类
        /// </summary>
        ImportSystemFileViewModel transferVM = null;
        /// <summary>
        /// 记录操作状态
        /// </summary>
        public OperateTypeEnum fastDriveOperate = OperateTypeEnum.Non;
        /// <summary>
        /// 取消操作
        /// </summary>
        bool _isSkip = false;
        /// <summary>
        /// 暂停操作
        /// </summary>
        bool _isSuspend = false;

        /// <summary>
        /// Icon cache keyed by name. Only the key "folder" is ever stored, so every folder row
        /// shares the icon extracted for the first folder listed, while file icons are extracted
        /// again for each file.
        /// </summary>
        private Dictionary<string, ImageSource> allFileIcons = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Rows shown for the folder being viewed. The code here changes it through the UI
        /// dispatcher, while currentExpandedFolder.Children holds the same row objects so back and
        /// forward can show them again without a device reload.
        /// </summary>
        private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();
        #endregion

        #region 属性
        /// <summary>
        /// FastDrive视图列表集合
        /// </summary>
        public ObservableCollection<FolderItemViewModel> DataItems
        {
            get { return _dataItems; }
            // The setter notifies bindings of a new collection, but the methods in this class only
            // clear and refill the existing instance.
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }
        /// <summary>
        /// 取消操作
        /// </summary>
        public bool IsSkip
        {
            // Read by the import worker at the top of each loop pass; once true, the worker leaves
            // its loop and the remaining queue is cleared. OnAddCommand resets it to false so a
            // new import can run after a skip.
            get { return _isSkip; }
            set { _isSkip = value; }
        }
        /// <summary>
        /// 暂停操作
        /// </summary>
        public bool IsSuspend
        {
            // When true, the import worker blocks on autoReset at its next CheckSuspendThread
            // call. The flag alone does not stop a file that has already been handed to the
            // importer; PauseCommand pauses that separately.
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }
        /// <summary>
        /// 恢复线程操作
        /// </summary>
        public void ResetThread()
        {
            // Sets autoReset so a worker blocked in CheckSuspendThread continues. As an
            // AutoResetEvent, one Set releases one waiter, and a Set with no waiter stays
            // signalled so the next WaitOne returns at once.
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }
        /// <summary>
        /// 暂停线程操作
        /// </summary>
        public void CheckSuspendThread()
        {
            // The flag is read only between files, so a pause takes hold before the next queued
            // file is taken, and WaitOne then blocks the worker thread until StartCommand or
            // SkipCommand calls ResetThread.
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }
        /// <summary>
        /// 用于控制是否可以返回首页或者其它模块
        /// </summary>
        bool _isLimitWinOcurd = false;
        /// <summary>
        /// Plain flag with no change notification; inside this class it is only reset to false by
        /// CleanCaches.
        /// </summary>
        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }
        /// <summary>
        /// AutoResetEvent
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Both colour strings start from the same resource value and raise change notification
        /// when set; nothing in this class assigns them after initialisation.
        /// </summary>
        string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        public string ProcessForeGround
        {
            get { return _processForeGround; }
            set
            {
                _processForeGround = value;
                this.OnPropertyChanged("ProcessForeGround");
            }
        }

        string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        public string CompleteForeGround
        {
            get { return _completeForeGround; }
            set
            {
                _completeForeGround = value;
                this.OnPropertyChanged("CompleteForeGround");
            }
        }
        /// <summary>
        /// 被操作的item
        /// </summary>
        FolderItemViewModel _selectedFileItem = null;
        /// <summary>
        /// Bound selection property; the delete, rename and export paths here read IsSelected on
        /// the rows in DataItems rather than this value.
        /// </summary>
        public FolderItemViewModel SelectedFileItem
        {
            get { return _selectedFileItem; }
            set
            {
                _selectedFileItem = value;
                OnPropertyChanged("SelectedFileItem");
            }
        }

        /// <summary>
        /// 命令框是否开启
        /// </summary>
        bool _isSwitch = false;
        /// <summary>
        /// Plain flag without change notification; this class only stores it for callers.
        /// </summary>
        public bool IsSwitch
        {
            get { return _isSwitch; }
            set { _isSwitch = value; }
        }

        /// <summary>
        /// 是否为拖放导入文件
        /// </summary>
        bool _isDropImport = false;
        /// <summary>
        /// When the caller sets this before OnAddCommand, the paths come from DropFilePathes
        /// instead of a file dialog. OnAddCommand clears it after reading the paths, and the import
        /// worker clears it again when its run ends.
        /// </summary>
        public bool IsDropImport
        {
            get { return _isDropImport; }
            set { _isDropImport = value; }
        }
        /// <summary>
        /// 拖放文件的路径
        /// </summary>
        string[] _dropFilePathes = null;
        /// <summary>
        /// Read only when IsDropImport is true; a null value leaves the chosen list empty, which
        /// makes OnAddCommand log and return without importing.
        /// </summary>
        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }
        /// <summary>
        /// 设置是否可以拖放的方法
        /// </summary>
        bool _isAllowFileDrop = true;
        /// <summary>
        /// Bound flag that controls whether the view accepts dropped files; it notifies on change.
        /// </summary>
        public bool IsAllowFileDrop
        {
            get { return _isAllowFileDrop; }
            set
            {
                _isAllowFileDrop = value;
                OnPropertyChanged("IsAllowFileDrop");
            }
        }

        /// <summary>
        /// 资源管理器模式是否可见
        /// </summary>
        Visibility _isGridViewVisiable = Visibility.Collapsed;
        /// <summary>
        /// The two Switch methods always set grid and tile visibility to opposite values; the
        /// matching checked flags further down are separate and are not changed by them.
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
        /// <summary>
        /// 平铺模式是否可见
        /// </summary>
        Visibility _isTileViewVisiable = Visibility.Visible;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }
        /// <summary>
        /// 获取数据项的可见性状态
        /// </summary>
        Visibility _isDataLoading = Visibility.Visible;
        /// <summary>
        /// Besides notifying, the setter creates or drops the loading control. It is set from the
        /// loading thread, so SetLoadingControlToView moves that work onto the dispatcher.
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
                    SetLoadingControlToView(true);
                }
                else
                {
                    SetLoadingControlToView(false);
                }
            }
        }
        /// <summary>
        /// 加载动态界面控件
        /// </summary>
        UserControl _loadingControl = null;
        public UserControl LoadingControl
        {
            get { return _loadingControl; }
            set
            {
                _loadingControl = value;
                OnPropertyChanged("LoadingControl");
            }
        }
        /// <summary>
        /// 没有数据的状态
        /// </summary>
        UserControl _noDataTemplete = null;
        /// <summary>
        /// Exposed for binding as the empty-state content; nothing in this class assigns it.
        /// </summary>
        public UserControl NoDataTemplete
        {
            get { return _noDataTemplete; }
            set
            {
                _noDataTemplete = value;
                OnPropertyChanged("NoDataTemplete");
            }
        }

        /// <summary>
        /// 获取设置边框的可见性状态
        /// </summary>
        Visibility _isHasBorder = Visibility.Visible;
        /// <summary>
        /// Driven by IsHasData: hidden while the empty-state view is visible and visible otherwise.
        /// </summary>
        public Visibility IsHasBorder
        {
            get { return _isHasBorder; }
            set
            {
                _isHasBorder = value;
                OnPropertyChanged("IsHasBorder");
            }
        }
        /// <summary>
        /// 是否有数据
        /// </summary>
        Visibility _isHasData = Visibility.Collapsed;
        /// <summary>
        /// Visible here means the current folder has no rows.
        /// </summary>
        public Visibility IsHasData
        {
            get { return _isHasData; }
            set
            {
                _isHasData = value;
                // The border is switched before the change notification is raised, so bindings see
                // both values updated together.
                if (_isHasData == Visibility.Visible)
                {
                    IsHasBorder = Visibility.Hidden;
                }
                else
                {
                    IsHasBorder = Visibility.Visible;
                }
                OnPropertyChanged("IsHasData");
            }
        }
        /// <summary>
        /// 设置选项按钮的选择状态
        /// </summary>
        bool _isGridViewChecked = false;
        /// <summary>
        /// Radio-button state for the grid view; only bindings change it, since the switch methods
        /// set visibility, not these flags.
        /// </summary>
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
        /// 设置选项按钮的选择状态
        /// </summary>
        bool _isTileViewChecked = true;
        public bool IsTileViewChecked
        {
            get { return _isTileViewChecked; }
            set
            {
                _isTileViewChecked = value;
                OnPropertyChanged("IsTileViewChecked");
            }
        }
        /// <summary>
        /// 是否为拖放导出文件
        /// </summary>
        bool _isDragExport = false;
        /// <summary>
        /// When true and DragExportFolderPath is not empty, ExportMethod writes into the drag
        /// target folder instead of the configured export folder; ExportMethod resets it to false
        /// after exporting.
        /// </summary>
        public bool IsDragExport
        {
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }
        /// <summary>
        /// 拖出文件导出的文件夹路径
        /// </summary>
        string _dragExportFolderPath = string.Empty;
        /// <summary>
        /// Destination folder chosen by dragging items out of the view; read only by ExportMethod
        /// while IsDragExport is true.
        /// </summary>
        public string DragExportFolderPath
        {
            get { return _dragExportFolderPath; }
            set { _dragExportFolderPath = value; }
        }

        /// <summary>
        /// 刷新按钮可用状态
        /// </summary>
        bool _isRefreshEnable = true;
        /// <summary>
        /// Turned off by the import worker for each file it starts and turned back on when the
        /// queue is finished; OnRefreshCommand itself does not check it.
        /// </summary>
        public bool IsRefreshEnable
        {
            get { return _isRefreshEnable; }
            set
            {
                _isRefreshEnable = value;
                OnPropertyChanged("IsRefreshEnable");
            }
        }
        /// <summary>
        /// 重命名按钮可用状态
        /// </summary>
        bool _isRenameEnable = true;
        /// <summary>
        /// Kept in line with the result of CanExcuteRenameCommand each time the command system asks
        /// whether rename can run.
        /// </summary>
        public bool IsRenameEnable
        {
            get { return _isRenameEnable; }
            set
            {
                _isRenameEnable = value;
                OnPropertyChanged("IsRenameEnable");
            }
        }
        #endregion

        /// <summary>
        /// 待导入文件列队
        /// </summary>
        Queue<FolderItemViewModel> addList = new Queue<FolderItemViewModel>();
        /// <summary>
        /// 待导入的文件路径
        /// </summary>
        List<string> exportItems = null;
        /// <summary>
        /// 进度条宽度
        /// </summary>
        int _probarWidth = 50;
        #region 构造函数
        /// <summary>
        /// Sets up device access and loads the root storage folder synchronously in the caller's
        /// thread, apart from the listing itself, which runs on a background thread.
        /// </summary>
        public FastDriveViewModel(IPod ipod)
        {
            _ipod = ipod;
            this.fileSystem = _ipod.FileSystem;
            string userPath = "general_storage";
            // The storage path is the drive letter with "general_storage" appended and no
            // separator inserted, so the result depends on how DriveLetter ends.
            this._userSotragePath = _ipod.FileSystem.DriveLetter + userPath;

            // A null provider leaves _iphone null and skips the existence check; a provider of
            // another type makes the cast throw.
            this._iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider();
            if (_iphone != null)
            {
                // Creates the storage folder if it is absent so the first listing has a folder to
                // read.
                if (!_iphone.ItemExists(_userSotragePath))
                {
                    _iphone.CreateDirectory(_userSotragePath);
                }
            }

            // Clears navigation history and starts the first asynchronous listing through
            // GetChildren.
            this.InitRootFolder();
            ToolsHelper.SysLog.LogMessager.WriteInfo("Init complete.");
        }
        #endregion

        #region function Memthod
        /// <summary>
        /// 添加文件消息
        /// </summary>
        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand that calls OnAddCommand.
                return new RelayCommand(param => this.OnAddCommand());
            }
            set
            {
                _addCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }
        /// <summary>
        /// 删除文件消息
        /// </summary>
        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param => this.OnDeleteCommand());
            }
            set
            {
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }
        /// <summary>
        /// 重命名
        /// </summary>
        private ICommand _renameCommand;
        public ICommand RenameCommand
        {
            get
            {
                // CanExcuteRenameCommand runs as the can-execute check and also sets renameModel
                // and IsRenameEnable, so OnRenameCommand uses whatever row that check picked last.
                return new RelayCommand(param => this.OnRenameCommand(), param => this.CanExcuteRenameCommand());
            }
            set
            {
                _renameCommand = value;
                OnPropertyChanged("RenameCommand");
            }
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                // Each read returns a new command that reloads the current folder from the device.
                return new RelayCommand(param => this.OnRefreshCommand());
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 导出到PC
        /// </summary>
        private ICommand _toPCCommand;
        public ICommand ToPCCommand
        {
            get
            {
                // Each read returns a new command that starts the export-to-PC path.
                return new RelayCommand(param => this.OnToPCCommand());
            }
            set
            {
                _toPCCommand = value;
                OnPropertyChanged("ToPCCommand");
            }
        }

        /// <summary>
        /// 平铺模式
        /// </summary>
        private ICommand _switchTileCommand;
        public ICommand SwitchTileCommand
        {
            get
            {
                // Returns a command that shows the tile layout and hides the grid layout.
                return new RelayCommand(param => this.SwitchMediaViewToTileViewMethod());
            }
            set
            {
                _switchTileCommand = value;
                OnPropertyChanged("SwitchTileCommand");
            }
        }
        /// <summary>
        /// 列表模式
        /// </summary>
        private ICommand _switchListCommand;
        public ICommand SwitchListCommand
        {
            get
            {
                // Returns a command that shows the grid layout and hides the tile layout.
                return new RelayCommand(param => this.SwitchMediaViewToGrieViewMethod());
            }
            set
            {
                _switchListCommand = value;
                OnPropertyChanged("SwitchListCommand");
            }
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        public void OnAddCommand()
        {
            // Clearing IsSkip first lets a new import run after an earlier run was skipped.
            this.IsSkip = false;
            fastDriveOperate = OperateTypeEnum.Adding;
            bool IsChooseFile = true;

            List<string> chosenItems = new List<string>();
            // Drag-and-drop paths come from DropFilePathes; otherwise a multi-select file dialog
            // picks files, and cancelling the dialog returns before anything is queued.
            if (IsDropImport)//拖放导入
            {
                if (DropFilePathes != null)
                {
                    chosenItems = DropFilePathes.ToList();
                }
            }
            else
            {
                if (IsChooseFile)//文件导入
                {
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Multiselect = true;
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        chosenItems = openFileDialog.FileNames.ToList();
                    }
                    else
                    {
                        return;
                    }
                }
                else//文件夹导入
                {
                    System.Windows.Forms.FolderBrowserDialog fileDialog = new System.Windows.Forms.FolderBrowserDialog();
                    if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        chosenItems.Add(fileDialog.SelectedPath);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Cleared here so that a later add through the dialog is not treated as a drop.
            if (IsDropImport)
            {
                IsDropImport = false;
            }
            // An empty selection, for example a drop with a null path array, is logged and ends
            // the add.
            if (chosenItems == null || chosenItems.Count() == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            // Unregistered builds keep only the first FreeItems paths: with FreeItems 3 and five
            // chosen paths, exportItems holds the first three and IsExceedLimit is set.
            if (!SoftwareInfo.IsRegister)//未注册版本限制数量
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                if (chosenItems.Count() > validTools.FreeItems)
                {
                    validTools.IsExceedLimit = true;
                    exportItems = chosenItems.GetRange(0, validTools.FreeItems);
                }
                else
                {
                    exportItems = chosenItems;
                }
            }
            else
            {
                exportItems = chosenItems;
            }
            // If a worker is already running, the new paths are only added to the queue it is
            // draining, so they are copied in the same run and no second worker thread is started.
            if (isOperating)//管理操作线程
            {
                AddCachesData();
                return;
            }
            // Unregistered builds that reach this point see the registration panel instead, so a
            // new worker is started from here only for registered builds.
            if (!SoftwareInfo.IsRegister)
            {
                //进入未注册提示界面
                FastDriveControlControl.fastDrivePanel.Visibility = Visibility.Collapsed;
                FastDriveControlControl.transferPanel.Visibility = Visibility.Visible;
                FastDriveControlControl.EnterHarassmentView();
                return;
            }
            // TotalCount holds the number of paths queued by this call.
            TotalCount = exportItems.Count();
            // Queues placeholder rows and starts the worker thread.
            TransferData();
        }
        /// <summary>
        /// 导入文件
        /// </summary>
        private void AddCachesData()
        {
            // Builds one placeholder row for each path in exportItems on the UI thread and queues
            // it. Dispatcher.Invoke is synchronous, so addList is filled before the caller goes
            // on, and the rows appear in DataItems and the current folder's Children before their
            // copy starts.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (string disFile in exportItems)
                {
                    string titleName = Path.GetFileName(disFile);

                    FolderItemViewModel trackModel = new FolderItemViewModel();
                    trackModel.Title = titleName;
                    trackModel.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    trackModel.ItemSize = "-";
                    trackModel.ItemByteLenth = 0;
                    // Parent and jailbreak flag come from the folder shown now; the target folder
                    // path handed to the importer is read later, when the worker takes the row
                    // from the queue.
                    trackModel.IsJailbreak = currentExpandedFolder.IsJailbreak;
                    trackModel.Parent = currentExpandedFolder;
                    trackModel.FilePath = disFile;
                    //默认设置为不可以点击操作
                    trackModel.IsEnable = false;
                    // A path that exists as a local directory is marked as a folder and gets the
                    // folder label and icon; any other path is treated as a file.
                    if (Directory.Exists(disFile))
                    {
                        trackModel.IsFolder = true;
                    }
                    if (trackModel.IsFolder)
                    {
                        trackModel.ItemType = LanguageResManager.GetResourceValue("Bookmark_id_6");
                        ImageSource iamgesource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FastDriveAddingFolderImg")));
                        trackModel.FolderItemIcon = iamgesource;
                    }
                    else
                    {
                        ImageSource iamgesource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FastDriveAddingImg")));
                        trackModel.FolderItemIcon = iamgesource;
                        // Type label is the upper-case extension without the dot, for example
                        // "photo.jpg" gives "JPG"; a name with no extension gives an empty label.
                        trackModel.ItemType = Path.GetExtension(disFile).ToUpper().Replace(".", "");
                    }
                    // Visible progress marks the row as pending: the worker only copies rows still
                    // in this state, and the selection queries leave such rows out.
                    trackModel.DownLoadingVisibility = Visibility.Visible;
                    // Each row's cancel command captures its own row, so cancelling acts on that
                    // item only.
                    trackModel.CancelDownloadCommand = new RelayCommand((param) =>
                    {
                        this.CancelMethod(trackModel);
                    });
                    this.DataItems.Add(trackModel);
                    currentExpandedFolder.Children.Add(trackModel);

                    // Adding a row ends the empty state, so the no-data view is hidden.
                    if (IsHasData == Visibility.Visible)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    addList.Enqueue(trackModel);
                }
            }));
        }
        /// <summary>
        /// 导入文件
        /// </summary>
        public void TransferData()
        {
            // The success count restarts at zero for each run; completion events add to it, and
            // the total is used for the free-count bookkeeping after the loop.
            SucessCount = 0;
            AddCachesData();
            // isOperating is set before the worker starts so a second OnAddCommand adds to addList
            // instead of starting another worker.
            isOperating = true;
            new Thread(() =>
            {
                // The worker waits one second before taking the first queued row.
                Thread.Sleep(1000);
                while (true)
                {
                    // The loop ends on skip or when the queue is empty; rows queued by
                    // AddCachesData while it runs are still taken as long as the queue is not
                    // empty at this check.
                    if (IsSkip || addList.Count == 0)
                    {
                        break;
                    }
                    //检测是否操作暂停
                    CheckSuspendThread();

                    // currentTransferFile is shared with the progress and completion handlers,
                    // which update that row from the importer's callbacks.
                    currentTransferFile = addList.Dequeue();
                    if (currentTransferFile != null)
                    {
                        // Rows cancelled before their turn have already had their progress hidden
                        // by CancelMethod, so they are taken off the queue here without being
                        // copied.
                        if (currentTransferFile.DownLoadingVisibility == Visibility.Visible)
                        {
                            currentTransferFile.IsTransfering = true;
                            string filePath = currentTransferFile.FilePath.ToString();

                            isOperating = true;
                            IsRefreshEnable = false;
                            // A new importer is built for every file, copying the local path into
                            // the folder shown at this moment; the handlers are attached before
                            // FastDriveTransfer so progress, completion and errors reach this
                            // class.
                            transferVM = new ImportSystemFileViewModel(filePath, currentExpandedFolder.FilePath, _ipod);
                            //缓存进度
                            transferVM.FastDriveTransferProgressEvent += transferVM_FastDriveTransferProgressEvent;
                            //缓存完成
                            transferVM.ImportCompletedEvent += transferVM_FastDriveImportCompletedEvent;
                            //全局异常处理
                            transferVM.OnFileErrorMessageEvent += transferVM_OnFileErrorMessageEvent;
                            //fastdrive文件;
                            transferVM.FastDriveTransfer();
                        }
                    }
                }
                // After the loop the flags are restored so refresh, navigation and a new worker
                // are allowed again.
                isOperating = false;
                IsRefreshEnable = true;
                if (IsDropImport)
                {
                    IsDropImport = false;
                }
                // Clearing the queue drops rows left behind by a skip; their placeholders go away
                // when the refresh below rebuilds the listing.
                addList.Clear();
                //减少使用量
                if (!SoftwareInfo.IsRegister)
                {
                    //免费版剩余次数
                    int freeItem = ProgramValidTools.getInstance().FreeItems;
                    // The remaining allowance is the old allowance minus this run's successes:
                    // FreeItems 5 and SucessCount 2 records 3.
                    int transItem = SucessCount;
                    int result = freeItem - transItem;
                    ProgramValidTools.getInstance().RecordTransFreeCount(result);
                }
                // Reloading the folder from the device replaces the placeholder rows with the real
                // entries.
                OnRefreshCommand();
            })
            { Name = "FastDriveThread" }.Start();
        }

        /// <summary>
        /// 文件导入异常处理事件
        /// </summary>
        /// <param name="messageEx">异常消息描述</param>
        void transferVM_OnFileErrorMessageEvent(string messageEx, string deviename)
        {
            // An import error ends the whole run by skipping, then shows the message stored under
            // the resource key messageEx, with the device name filled into its placeholder.
            this.SkipCommand();
            ToolsHelperView.OpenConfirmWindow(
                string.Format(LanguageResManager.GetResourceValue(messageEx), deviename),
                ButtonType.Ok, false, "", ImageType.Alert);
        }

        /// <summary>
        /// 导入缓存进度通知
        /// </summary>
        /// <param name="copySize"></param>
        /// <param name="totalSize"></param>
        void transferVM_FastDriveTransferProgressEvent(long copySize, long totalSize)
        {
            // The bar is _probarWidth units long, so the copied fraction is scaled to that width
            // and capped: 3 MB of 4 MB gives 0.75 × 50 = 37.5. With totalSize 0, double division
            // gives Infinity, which the cap turns into 50, or NaN when copySize is also 0.
            double pro = (double)copySize / (double)totalSize;
            // The size column shows the bytes copied so far rather than the file's full size while
            // the copy runs.
            currentTransferFile.ItemSize = ToolsHelperView.GetFileSizeString(copySize, 2, true);
            double realPro = this._probarWidth * pro;
            if (realPro >= this._probarWidth)
            {
                currentTransferFile.DownloadProgressPercent = this._probarWidth;
            }
            else
            {
                currentTransferFile.DownloadProgressPercent = realPro;
            }
        }

        /// <summary>
        /// 导入缓存完成通知
        /// </summary>
        /// <param name="SuccessCount">成功"条数"</param>
        /// <param name="TotalCount">总"条数"</param>
        void transferVM_FastDriveImportCompletedEvent(int SuccessCount, int TotalCount)
        {
            // The completion handler detaches itself; the progress and error handlers stay on this
            // importer, which the worker replaces for the next file.
            if (transferVM != null)
            {
                transferVM.ImportCompletedEvent -= transferVM_FastDriveImportCompletedEvent;
            }
            // Adds this file's success count to the run total read at the end of TransferData.
            SucessCount += SuccessCount;
            //单个导入进度可见性
            if (currentTransferFile != null)
            {
                // Hiding the progress marks the row as finished, which makes it selectable for
                // delete, rename and export.
                currentTransferFile.DownLoadingVisibility = Visibility.Hidden;
                currentTransferFile = null;
            }
        }

        /// <summary>
        /// 取消进度条的方法
        /// </summary>
        /// <param name="model"></param>
        private void CancelMethod(FolderItemViewModel model)
        {
            // A row being copied is skipped through the importer; a row still waiting is only
            // hidden, and the worker drops it when it comes off the queue.
            if (model.IsTransfering)
            {
                SkipCurrentCommand();
            }
            else
            {
                model.DownLoadingVisibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        public void OnDeleteCommand()
        {
            // GetSelectItems returns a lazy query, so every Count and ToList below evaluates it
            // again against the current DataItems.
            deleItems = GetSelectItems();
            if (deleItems != null && deleItems.Count() > 0)
            {
                string tips = "";
                // One selected item uses the single-item confirmation text; more than one uses the
                // plural text.
                if (deleItems.Count() == 1)
                {
                    tips = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    tips = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(tips, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    DeleteDataManager deleteM = new DeleteDataManager();
                    // While an import runs, the manager also gets a handler that removes each
                    // deleted row directly, because the completion handler does not reload the
                    // folder during an import.
                    if (isOperating)
                    {
                        deleteM.FastDriveDeleteProgressEvent += deleteM_FastDriveDeleteProgressEvent;
                    }
                    deleteM.ProcedureCompeleteEvent += deleteM_ProcedureCompeleteEvent;
                    // isOperating is passed on so the manager knows an import is running; the
                    // completion handler is detached as soon as this call returns.
                    deleteM.DeleteSystemFile(deleItems.ToList(), isOperating);
                    deleteM.ProcedureCompeleteEvent -= deleteM_ProcedureCompeleteEvent;
                }
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),
                    ButtonType.Ok, false, "", ImageType.Alert);
            }
        }
        /// <summary>
        /// 删除缓存进度通知
        /// </summary>
        /// <param name="fileVM"></param>
        void deleteM_FastDriveDeleteProgressEvent(FolderItemViewModel fileVM)
        {
            // Rows are matched by FilePath and removed from both DataItems and the current
            // folder's Children on the UI thread; exceptions during the lookup are swallowed.
            if (isOperating)
            {
                try
                {
                    FolderItemViewModel trackModel = DataItems.FirstOrDefault(m => m.FilePath == fileVM.FilePath);
                    if (trackModel != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.DataItems.Remove(trackModel);
                            currentExpandedFolder.Children.Remove(trackModel);
                        }));
                    }
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// 删除缓存完成通知
        /// </summary>
        void deleteM_ProcedureCompeleteEvent()
        {
            // Outside an import the folder is reloaded from the device after deleting; during an
            // import the progress handler has already removed the rows.
            if (!isOperating)
            {
                this.OnRefreshCommand();
            }
            // Drops the deleted selection so it is not kept after the operation.
            deleItems = null;
        }

        /// <summary>
        /// 判断当前能否进行重命名
        /// </summary>
        /// <returns></returns>
        bool CanExcuteRenameCommand()
        {
            // GetSelectCount also stores the selection query in _selectItems, which the next
            // branch reads, so rename is allowed only when exactly one finished row is selected.
            if (GetSelectCount() > 1)
            {
                this.renameModel = null;
                this.IsRenameEnable = false;
                return false;
            }
            else if (this._selectItems != null && this._selectItems.Count() > 0)
            {
                this.renameModel = this._selectItems.First();

                // A row whose progress is still shown is not renamed while its import is pending
                // or running.
                if (this.renameModel.DownLoadingVisibility == Visibility.Visible)
                {
                    this.renameModel = null;
                    this.IsRenameEnable = false;
                    return false;
                }
                else
                {
                    this.IsRenameEnable = true;
                    return true;
                }
            }
            else
            {
                this.renameModel = null;
                this.IsRenameEnable = false;
                return false;
            }
        }
        /// <summary>
        /// 重命名文件
        /// </summary>
        public void OnRenameCommand()
        {
            // The dialog is modal over the main window, and the input handler is attached only
            // while ShowDialog runs, so the rename happens while the dialog is still open and
            // SystemOperationComplete closes it.
            if (renameModel != null && renameModel.DownLoadingVisibility == Visibility.Hidden)
            {
                addTextWindow = new AddTextWindow(renameModel.Title, MenuItemCategory.System, false);
                addTextWindow.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                addTextWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addTextWindow.AddingContentEvent += this.renameWindow_AddingContentEvent;
                addTextWindow.ShowDialog();
                addTextWindow.AddingContentEvent -= this.renameWindow_AddingContentEvent;
            }
        }
        /// <summary>
        /// 重命名窗口，确认输入之后操作
        /// </summary>
        /// <param name="addContent"></param>
        void renameWindow_AddingContentEvent(string addContent)
        {
            // A cancelled dialog does nothing; a name with forbidden characters shows the list of
            // those characters, and a name equal to the current title is ignored.
            if (!addTextWindow.IsCancel)
            {
                if (CheckSpecialChar(addContent, renameModel.IsFolder))
                {
                    // Folders also forbid the dot, so their list of forbidden characters shown to
                    // the user ends with it.
                    string spCharTips = renameModel.IsFolder ? " \\ / : * ? \" < > | ." : " \\ / : * ? \" < > |";
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), spCharTips)
                        , ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
                else if (renameModel.Title != addContent)
                {
                    // The new name is taken from the window's InputValue rather than from the
                    // event argument checked above.
                    newName = addTextWindow.InputValue;
                    OnRenameEvent();
                }
            }
        }
        /// <summary>
        /// 重命名事件
        /// </summary>
        void OnRenameEvent()
        {
            // The target is built inside the folder shown now; if something with that name already
            // exists, no rename is attempted and the dialog is simply closed and the folder
            // reloaded.
            string newPath = Path.Combine(currentExpandedFolder.FilePath, newName);
            if (!_iphone.ItemExists(newPath))
            {
                try
                {
                    //重命名操作
                    fileSystem.Rename(renameModel.FilePath, newPath);
                    //数据刷新需求
                    renameModel.Title = newName;
                }
                catch (Exception ex)
                {
                    // A failed rename is logged with its message and stack trace, and the row
                    // keeps its old name.
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("rename filesystem error!---StackTrace:{0}---Message:{1}",
                        ex.StackTrace, ex.Message));
                }
                // After the rename the device is checked again: only when the old path is gone and
                // the new one exists does the row take the new name and a slash-separated path.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_iphone.ItemExists(renameModel.FilePath) && _iphone.ItemExists(newPath))
                    {
                        renameModel.Title = newName;
                        //刷新"源文件路径"
                        renameModel.FilePath = newPath.Replace("\\", "/");
                    }
                }));
            }
            // Runs whether or not a rename happened, closing the dialog and reloading the folder
            // when no import is running.
            SystemOperationComplete();
        }
        /// <summary>
        /// 判断字符串是否包含文件和文件夹名不允许存在的特殊字符
        /// </summary>
        /// <param name="ValidateString"></param>
        /// <param name="Folder">是否为文件夹</param>
        /// <returns></returns>
        public bool CheckSpecialChar(string ValidateString, bool Folder)
        {
            // Returns true when a forbidden character is found: "a:b" is rejected for files and
            // folders, "v1.2" only for folders, and an empty string passes.
            string[] spStr = new string[] { @"\", @"/", @":", @"*", @"?", @"""", @"<", @">", @"|" };
            string[] spFolserStr = new string[] { @"\", @"/", @":", @"*", @"?", @"""", @"<", @">", @"|", @"." };
            bool IsValidate = false;
            if (Folder)
            {
                foreach (string specialChar in spFolserStr)
                {
                    if (ValidateString.Contains(specialChar))
                    {
                        IsValidate = true;
                        break;
                    }
                }
                return IsValidate;
            }
            else
            {
                foreach (string specialChar in spStr)
                {
                    if (ValidateString.Contains(specialChar))
                    {
                        IsValidate = true;
                        break;
                    }
                }
                return IsValidate;
            }
        }
        /// <summary>
        /// 系统操作完毕
        /// </summary>
        void SystemOperationComplete()
        {
            // Without a current Application there is no dispatcher to close the dialog or reload
            // on, so nothing is done.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (addTextWindow != null)
                {
                    addTextWindow.StopAnimation();//此处关闭此动画可以解决灰色框影响其它窗口问题，每个关闭的窗口都需要如此做
                    addTextWindow.Close();
                }
                // During an import the reload is left to the worker, which refreshes when its
                // queue is done.
                if (!isOperating)
                {
                    //刷新当前列表
                    this.OnRefreshCommand();
                }
            }));
        }

        /// <summary>
        /// 刷新当前界面
        /// </summary>
        public void OnRefreshCommand()
        {
            // _isRefresh stops a second refresh from starting until the loading thread clears it
            // at the end of its load; requests in between are dropped, not queued.
            if (!_isRefresh)
            {
                _isRefresh = true;
                new Thread(() =>
                {
                    // Clearing Children and IsAlreadyAddChild makes the loader fill the folder's
                    // cached child list again from the device.
                    currentExpandedFolder.Children.Clear();
                    currentExpandedFolder.IsAlreadyAddChild = false;
                    GetChildren(currentExpandedFolder);
                })
                { Name = "SystemRefreshThread" }.Start();
            }
        }

        public void OnToPCCommand()
        {
            // Marks the current operation as an export to the PC before the selection is checked.
            this.fastDriveOperate = OperateTypeEnum.Topc;
            List<FolderItemViewModel> exportItems = GetOperationItems();
            // GetOperationItems already applies the free-item cap; unregistered builds still go to
            // the registration panel instead of exporting.
            if (exportItems != null && exportItems.Count > 0)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    //进入未注册提示界面
                    FastDriveControlControl.fastDrivePanel.Visibility = Visibility.Collapsed;
                    FastDriveControlControl.transferPanel.Visibility = Visibility.Visible;
                    FastDriveControlControl.EnterHarassmentView();
                }
                else
                {
                    ExportMethod();
                }
            }
            else
            {
                // With no finished row selected, a notice is shown and nothing is exported.
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Export_View_Selected_Tips"),
                    ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// 导出操作
        /// </summary>
        public void ExportMethod()
        {
            // The selection is collected again here rather than taken from OnToPCCommand.
            List<FolderItemViewModel> exportItems = GetOperationItems();
            if (exportItems != null)
            {
                ExportToPCManager exprotM = new ExportToPCManager();
                //导出路径
                SingleTransfer mainM = SingleTransfer.GetInstance();
                // An empty configured export folder stops the export even when a drag target is
                // set, because the drag override is applied only after this check.
                exprotM.ExportFolder = mainM.GetExportPath("FastDrive");
                if (string.IsNullOrEmpty(exprotM.ExportFolder))
                {
                    return;
                }
                if (IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath))
                {
                    exprotM.ExportFolder = DragExportFolderPath;
                }
                // Exports the selected rows into the chosen folder; IsDragExport is then reset so
                // the next export uses the configured folder.
                exprotM.ExportFastDriveSystemFile(exportItems);
                IsDragExport = false;
            }
        }
        #endregion

        /// <summary>
        /// 清理缓存数据
        /// </summary>
        public void CleanCaches()
        {
            // Drops the references to the importer and the control and clears the operation flags;
            // the rows and navigation history are kept.
            transferVM = null;
            FastDriveControlControl = null;
            this.isOperating = false;
            IsLimitWinOcurd = false;
            // Forces a full garbage collection after the references are dropped.
            GC.Collect();
        }

        #region FastDrive 资源管理器模式下的相关操作
        /// <summary>
        /// 记录当前路径
        /// </summary>
        string _currentPath = "";
        public string CurrentPath
        {
            get { return _currentPath; }
            set
            {
                _currentPath = value;
                // The display path replaces every "general_storage" in the path with a localized
                // resource value, so a path ending in general_storage/Docs shows that value
                // followed by /Docs.
                CurrentFolderPath = _currentPath.Replace("general_storage", LanguageResManager.GetResourceValue("Fast_Drive_id_1"));
                OnPropertyChanged("CurrentPath");
            }
        }
        /// <summary>
        /// 当前文件夹文路径
        /// </summary>
        string _currentFolderPath = "";
        public string CurrentFolderPath
        {
            get { return _currentFolderPath; }
            set
            {
                _currentFolderPath = value;
                OnPropertyChanged("CurrentFolderPath");
            }
        }
        /// <summary>
        /// 初始化根目录
        /// </summary>
        private void InitRootFolder()
        {
            // History and rows are reset on the UI thread before the root item is made; the root
            // is a new item each time, so its Children cache starts empty.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DataItems.Clear();
                forwardHistory.Clear();
                ForwardButtonEnable = false;
                backwardHistory.Clear();
                BackwardButtonEnable = false;
            }));
            // With no device, only the reset above takes place.
            if (_ipod == null)
            {
                return;
            }

            string path = _userSotragePath;
            // The root item is marked as the top folder and as a folder, and inherits isjailbreak
            // for the rows loaded beneath it.
            FolderItemViewModel folderItem = new FolderItemViewModel()
            {
                FilePath = path,
                IsTopFolder = true,
                IsJailbreak = isjailbreak,
                IsFolder = true,
            };
            //获取第一层文件夹;
            GetChildren(folderItem);
        }
        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="folder"></param>
        public void OpenFolder(FolderItemViewModel folder)
        {
            // Opening a folder pushes the current folder onto the back history and clears the
            // forward history; null and non-folder items are ignored.
            if (folder != null && folder.IsFolder)
            {
                forwardHistory.Clear();
                ForwardButtonEnable = false;
                backwardHistory.Add(currentExpandedFolder);
                BackwardButtonEnable = true;
                GetChildren(folder);
            }
        }
        /// <summary>
        /// 获取子文件夹和文件
        /// </summary>
        /// <param name="parent"></param>
        private void GetChildren(FolderItemViewModel parent)
        {
            if (parent != null)
            {
                // The shared currentExpandedFolder and CurrentPath are set first because the
                // loader reads currentExpandedFolder to decide what to list.
                this.currentExpandedFolder = parent;
                this.CurrentPath = parent.FilePath;
                if (System.Windows.Application.Current != null)
                {
                    // Dispatcher.Invoke only starts the loading thread; the listing itself runs on
                    // that thread, so this returns before the rows arrive.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadingWindow_LoadDataEvent();
                    }));
                }
            }
        }
        private void _loadingWindow_LoadDataEvent()
        {
            // loadFolder captures the folder at start, so a navigation that changes
            // currentExpandedFolder later does not redirect this load.
            FolderItemViewModel loadFolder = currentExpandedFolder;
            Thread loadThread = new Thread(() =>
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //清理数据
                        this.DataItems.Clear();
                    }));
                }
                // Shows the loading control while the device is being read.
                IsDataLoading = Visibility.Visible;
                // Folders are listed first, then files; a listing that throws comes back as null
                // and is treated as an empty folder.
                List<FileInfoEntity> allFolders = GetAllFolders(loadFolder.FilePath, loadFolder.IsJailbreak);
                if (allFolders != null && allFolders.Count > 0)
                {
                    for (int i = 0; i < allFolders.Count; i++)
                    {
                        if (i >= allFolders.Count)
                        {
                            break;
                        }
                        var forderInfo = allFolders[i];
                        if (System.Windows.Application.Current == null)
                        {
                            break;
                        }
                        // Rows whose FilePath is already in DataItems are skipped, so a path
                        // already shown is not added twice.
                        var isExitItem = DataItems.Where(d => d.FilePath == forderInfo.FilePath);
                        if (isExitItem == null || isExitItem.Count() <= 0)
                        {
                            long filesize = 0;
                            // Folder sizes are asked of the phone provider by path and written
                            // into filesize through the ref argument.
                            _iphone.GetItemSize(forderInfo.FilePath, ref filesize);

                            // LastEditedTime is parsed after dropping its last nine characters,
                            // then turned into a date using the device's UTC offset.
                            long dateLong = long.Parse(forderInfo.LastEditedTime.Substring(0, forderInfo.LastEditedTime.Length - 9));
                            DateTime lastDate = ToolsHelperView.GetDateTimeFromTimeStamp1970(dateLong, _ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                            if (System.Windows.Application.Current != null)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    FolderItemViewModel filemodel = new FolderItemViewModel();
                                    filemodel.Title = forderInfo.FileName;
                                    filemodel.ModifyDate = lastDate.ToString("yyyy-MM-dd HH:mm");
                                    filemodel.ItemSize = ToolsHelperView.GetFileSizeString(filesize, 2, true);
                                    filemodel.ItemByteLenth = filesize;
                                    filemodel.IsJailbreak = loadFolder.IsJailbreak;
                                    filemodel.Parent = loadFolder;
                                    filemodel.FilePath = forderInfo.FilePath;
                                    filemodel.ItemType = LanguageResManager.GetResourceValue("Bookmark_id_6");
                                    filemodel.IsFolder = true;

                                    // The folder icon is extracted once for the first folder
                                    // listed and reused for all later folder rows.
                                    if (!allFileIcons.ContainsKey("folder"))
                                    {
                                        ImageSource folderImg = Converts.IconConvert.IconExtractor.GetIcon(forderInfo.FilePath, false, true);
                                        allFileIcons.Add("folder", folderImg);
                                    }
                                    filemodel.FolderItemIcon = allFileIcons["folder"];

                                    this.DataItems.Add(filemodel);
                                    // Children is filled only on the first load of a folder; after
                                    // that IsAlreadyAddChild is true and only DataItems is filled,
                                    // so Children keeps the rows of the first load until a refresh
                                    // clears it.
                                    if (!loadFolder.IsAlreadyAddChild)
                                    {
                                        loadFolder.Children.Add(filemodel);
                                    }
                                }));
                            }
                        }
                    }
                }
                // Files come from the IPod's file system and carry their own byte length, so no
                // separate size call is needed.
                List<FileInfoEntity> allFiles = GetAllFiles(loadFolder.FilePath, loadFolder.IsJailbreak);
                if (allFiles != null && allFiles.Count > 0)
                {
                    for (int i = 0; i < allFiles.Count; i++)
                    {
                        if (i >= allFiles.Count)
                        {
                            break;
                        }
                        var fileInfo = allFiles[i];
                        // The date is parsed before the duplicate check, so it is parsed for every
                        // file, including ones already shown.
                        long dateLong = long.Parse(allFiles[i].LastEditedTime.Substring(0, fileInfo.LastEditedTime.Length - 9));

                        var isExitItem = DataItems.Where(d => d.FilePath == fileInfo.FilePath);
                        if (isExitItem == null || isExitItem.Count() <= 0)
                        {
                            if (System.Windows.Application.Current == null)
                            {
                                break;
                            }
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DateTime lastDate = ToolsHelperView.GetDateTimeFromTimeStamp1970(dateLong, _ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                                FolderItemViewModel filemodel = new FolderItemViewModel();
                                filemodel.Title = fileInfo.FileName;
                                filemodel.ModifyDate = lastDate.ToString("yyyy-MM-dd HH:mm");
                                filemodel.ItemSize = ToolsHelperView.GetFileSizeString(fileInfo.ByteLenth, 2, true);
                                filemodel.ItemByteLenth = fileInfo.ByteLenth;
                                filemodel.IsJailbreak = loadFolder.IsJailbreak;
                                filemodel.Parent = loadFolder;
                                filemodel.FilePath = fileInfo.FilePath;
                                filemodel.IsFolder = false;
                                filemodel.ItemType = Path.GetExtension(fileInfo.FilePath).ToUpper().Replace(".", "");

                                // File icons are extracted per file path and are not cached.
                                ImageSource iconSource = Converts.IconConvert.IconExtractor.GetIcon(fileInfo.FilePath, false, false);
                                filemodel.FolderItemIcon = iconSource;

                                this.DataItems.Add(filemodel);
                                if (!loadFolder.IsAlreadyAddChild)
                                {
                                    loadFolder.Children.Add(filemodel);
                                }
                            }));
                        }
                    }
                }
                // Marks the folder's Children as complete; Backward and Forward show those cached
                // rows without reloading.
                loadFolder.IsAlreadyAddChild = true;
                // Hides the loading control once both lists have been processed.
                this.IsDataLoading = Visibility.Collapsed;
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // An empty folder shows the no-data view, which also switches IsHasBorder
                        // through the IsHasData setter.
                        if (this.DataItems != null)
                        {
                            if (this.DataItems.Count == 0)
                            {
                                this.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                this.IsHasData = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            this.IsHasData = Visibility.Visible;
                        }
                    }));
                }
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                // The summary text is rebuilt after the rows are in place so its counts match the
                // new listing.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.SetFastDriveTips();
                }));
                // Cleared at the end of a load so the next OnRefreshCommand can start.
                _isRefresh = false;
            });
            loadThread.Start();
        }

        /// <summary>
        /// 获取所有文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <param name="jailBreak"></param>
        /// <returns></returns>
        private List<FileInfoEntity> GetAllFolders(string path, bool jailBreak)
        {
            try
            {
                // Any exception from the device listing is caught and turned into null, which the
                // loader treats as no folders.
                return fileSystem.GetAllFolders(path);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 获取当前文件夹下所有文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="jailBreak"></param>
        /// <returns></returns>
        private List<FileInfoEntity> GetAllFiles(string path, bool jailBreak)
        {
            try
            {
                // Same pattern as GetAllFolders: a failing file listing returns null and the
                // loader shows no files.
                return this._ipod.FileSystem.GetAllFiles(path);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Backward && Forward
        /// <summary>
        /// 后退历史记录
        /// </summary>
        List<FolderItemViewModel> backwardHistory = new List<FolderItemViewModel>();
        /// <summary>
        /// 前进历史记录
        /// </summary>
        List<FolderItemViewModel> forwardHistory = new List<FolderItemViewModel>();
        /// <summary>
        /// 回退按钮可用状态
        /// </summary>
        bool _backwardButtonEnable = false;
        /// <summary>
        /// Bound enable state for the back button; set when history is pushed and cleared when the
        /// back list empties.
        /// </summary>
        public bool BackwardButtonEnable
        {
            get { return _backwardButtonEnable; }
            set
            {
                _backwardButtonEnable = value;
                OnPropertyChanged("BackwardButtonEnable");
            }
        }
        /// <summary>
        /// 前进按钮可用状态
        /// </summary>
        bool _forwardButtonEnable = false;
        /// <summary>
        /// Bound enable state for the forward button; it also depends on the forward target still
        /// existing on the device.
        /// </summary>
        public bool ForwardButtonEnable
        {
            get { return _forwardButtonEnable; }
            set
            {
                _forwardButtonEnable = value;
                OnPropertyChanged("ForwardButtonEnable");
            }
        }
        /// <summary>
        /// 回退命令
        /// </summary>
        private ICommand _backwardCommand;
        public ICommand BackwardCommand
        {
            get
            {
                // Both back and forward can run only when no import is running; the button enable
                // flags are tracked separately.
                return new RelayCommand(param => this.Backward(), param => this.CanExcuteForwardBack());
            }
            set
            {
                _backwardCommand = value;
                OnPropertyChanged("BackwardCommand");
            }
        }
        /// <summary>
        /// 前进命令
        /// </summary>
        private ICommand _forwardCommand;
        public ICommand ForwardCommand
        {
            get
            {
                return new RelayCommand(param => this.Forward(), param => this.CanExcuteForwardBack());
            }
            set
            {
                _forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        /// <summary>
        /// 回退操作
        /// </summary>
        public void Backward()
        {
            // The folder being left becomes the forward target, and forward is enabled only if
            // that folder still exists on the device.
            if (backwardHistory.Count > 0)
            {
                forwardHistory.Add(currentExpandedFolder);
                if (_iphone.ItemExists(forwardHistory.Last().FilePath))
                {
                    ForwardButtonEnable = true;
                }
                else
                {
                    ForwardButtonEnable = false;
                }

                // The previous folder is shown from its cached Children without a device reload.
                currentExpandedFolder = backwardHistory.Last();
                CurrentPath = backwardHistory.Last().FilePath;

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataItems.Clear();
                    foreach (var item in backwardHistory.Last().Children)
                    {
                        DataItems.Add(item);
                    }
                    if (DataItems != null)
                    {
                        if (DataItems.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    // The back entry is removed inside the dispatcher call, after its rows have
                    // been displayed, and back is disabled when the list is empty.
                    backwardHistory.RemoveAt(backwardHistory.Count - 1);
                    if (backwardHistory.Count == 0)
                    {
                        BackwardButtonEnable = false;
                    }
                }));
            }
        }
        /// <summary>
        /// 前近操作
        /// </summary>
        public void Forward()
        {
            if (forwardHistory.Count > 0)
            {
                // A forward target that no longer exists is not opened; the forward button is
                // disabled and the entry stays in the list.
                if (_iphone.ItemExists(forwardHistory.Last().FilePath))
                {
                    // Moving forward pushes the current folder onto the back history, so back
                    // returns to it.
                    backwardHistory.Add(currentExpandedFolder);
                    BackwardButtonEnable = true;
                    currentExpandedFolder = forwardHistory.Last();
                    CurrentPath = forwardHistory.Last().FilePath;

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataItems.Clear();
                        foreach (var item in forwardHistory.Last().Children)
                        {
                            DataItems.Add(item);
                        }
                        if (DataItems != null)
                        {
                            if (DataItems.Count == 0)
                            {
                                IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                IsHasData = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            IsHasData = Visibility.Visible;
                        }
                        // The forward entry is removed after its rows are shown, and forward is
                        // disabled once the list is empty.
                        forwardHistory.RemoveAt(forwardHistory.Count - 1);
                        if (forwardHistory.Count == 0)
                        {
                            ForwardButtonEnable = false;
                        }
                    }));
                }
                else
                {
                    ForwardButtonEnable = false;
                }
            }
        }

        /// <summary>
        /// 判断是否可以"前进"或"后退"
        /// </summary>
        /// <returns></returns>
        bool CanExcuteForwardBack()
        {
            // Navigation is refused while an import is running.
            if (isOperating)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 判断是否可以"前进"
        /// </summary>
        /// <returns></returns>
        bool CanForward()
        {
            // Returns false when there is no forward entry or the last one is gone from the
            // device; with no phone provider it returns true.
            if (_iphone != null)
            {
                if (forwardHistory != null && forwardHistory.Count > 0)
                {
                    if (!_iphone.ItemExists(forwardHistory.Last().FilePath))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 设置加载控件
        /// </summary>
        void SetLoadingControlToView(bool isLoaded)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // While loading, a single LoadingControl is created and kept; when loading ends
                // the control is dropped.
                if (isLoaded)
                {
                    if (this.LoadingControl == null)
                    {
                        this.LoadingControl = new LoadingControl();
                    }
                    return;
                }
                this.LoadingControl = null;
            }));
        }

        /// <summary>
        /// 重命名控件
        /// </summary>
        AddTextWindow addTextWindow = null;
        /// <summary>
        /// 重命名的项目
        /// </summary>
        FolderItemViewModel renameModel = null;
        /// <summary>
        /// 重命名项目名称
        /// </summary>
        string newName = "";

        /// <summary>
        /// 当前正在选择项的列表
        /// </summary>
        IEnumerable<FolderItemViewModel> _selectItems = null;
        /// <summary>
        /// 返回正在选中项目的数量
        /// </summary>
        /// <returns></returns>
        public int GetSelectCount()
        {
            // Selected rows count only when their progress is hidden, so pending or running
            // imports are left out; the query is also stored in _selectItems for
            // CanExcuteRenameCommand.
            if (DataItems == null || DataItems.Count == 0)
            {//当数据项目为零时返回0
                return 0;
            }
            _selectItems = from d in DataItems
                           where (d.IsSelected && d.DownLoadingVisibility == System.Windows.Visibility.Hidden)
                           select d;
            if (_selectItems != null)
            {
                return _selectItems.Count();
            }
            return 0;
        }
        /// <summary>
        /// 返回正在选中的项目
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FolderItemViewModel> GetSelectItems()
        {
            // Returns a lazy query rather than a list, so its result follows later changes to
            // DataItems; null is returned only when DataItems is empty.
            if (DataItems == null || DataItems.Count == 0)
            {
                return null;
            }
            var validItems = from d in DataItems
                             where (d.IsSelected && d.DownLoadingVisibility == System.Windows.Visibility.Hidden)
                             select d;
            if (validItems != null)
            {
                return validItems;
            }
            return null;
        }
        /// <summary>
        /// 获取待操作的数据
        /// </summary>
        /// <returns></returns>
        List<FolderItemViewModel> GetOperationItems()
        {
            // Applies the same free-item cap as OnAddCommand and returns null instead of an empty
            // list when nothing qualifies; both callers check for null.
            List<FolderItemViewModel> exportItems = null;
            IEnumerable<FolderItemViewModel> validItems = from d in DataItems
                                                          where (d.IsSelected && d.DownLoadingVisibility == System.Windows.Visibility.Hidden)
                                                          select d;
            if (validItems != null)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    if (validItems.Count() > validTools.FreeItems)
                    {
                        validTools.IsExceedLimit = true;
                        // With FreeItems 2 and four selected finished rows, the first two are kept
                        // and IsExceedLimit is set.
                        exportItems = validItems.ToList().GetRange(0, validTools.FreeItems);
                    }
                    else
                    {
                        exportItems = validItems.ToList();
                    }
                }
                else
                {
                    exportItems = validItems.ToList();
                }
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                return exportItems;
            }
            return null;
        }

        /// <summary>
        /// 浏览文件view
        /// </summary>
        TextBlock _viewFileTextBlock = null;
        public TextBlock ViewFileTextBlock
        {
            get { return _viewFileTextBlock; }
            set
            {
                _viewFileTextBlock = value;
                OnPropertyChanged("ViewFileTextBlock");
            }
        }
        /// <summary>
        /// Summary text exposed for binding; SetFastDriveTips builds a TextBlock instead of setting
        /// this string.
        /// </summary>
        string _fastDriveViewTips = null;
        public string FastDriveViewTips
        {
            get { return _fastDriveViewTips; }
            set
            {
                _fastDriveViewTips = value;
                OnPropertyChanged("FastDriveViewTips");
            }
        }
        /// <summary>
        /// 设置概览的文本
        /// </summary>
        public void SetFastDriveTips()
        {
            // A new TextBlock is built and assigned each time, so bindings receive a fresh element
            // with the current counts and free space.
            int selectsCount = GetSelectCount();
            if (selectsCount == 0)
            {
                // With nothing selected, the text uses the Fast_Drive_id_2 format with the row
                // count, a word resource picked by count (MSG_Item_id_2 above one row,
                // MSG_Item_id_1 otherwise) and the free space.
                if (this.DataItems.Count > 1)
                {
                    ViewFileTextBlock = new System.Windows.Controls.TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run2 = new Run();
                    run2.Text = string.Format(LanguageResManager.GetResourceValue("Fast_Drive_id_2"), this.DataItems.Count, LanguageResManager.GetResourceValue("MSG_Item_id_2"), ToolsHelperView.GetFileSizeString(_ipod.DeviceInfo.TotalDataAvailable, 2, true));
                    ViewFileTextBlock.Inlines.Add(run2);
                }
                else
                {
                    ViewFileTextBlock = new System.Windows.Controls.TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run1 = new Run();
                    run1.Text = string.Format(LanguageResManager.GetResourceValue("Fast_Drive_id_2"), this.DataItems.Count, LanguageResManager.GetResourceValue("MSG_Item_id_1"), ToolsHelperView.GetFileSizeString(_ipod.DeviceInfo.TotalDataAvailable, 2, true));
                    ViewFileTextBlock.Inlines.Add(run1);
                }
            }
            else if (selectsCount > 0)
            {
                // With a selection, both branches format Fast_Drive_id_3 the same way with the
                // selected count, the row count and the free space.
                if (this.DataItems.Count > 1)
                {
                    ViewFileTextBlock = new System.Windows.Controls.TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run2 = new Run();
                    run2.Text = string.Format(LanguageResManager.GetResourceValue("Fast_Drive_id_3"), selectsCount, this.DataItems.Count, ToolsHelperView.GetFileSizeString(_ipod.DeviceInfo.TotalDataAvailable, 2, true));
                    ViewFileTextBlock.Inlines.Add(run2);
                }
                else
                {
                    ViewFileTextBlock = new System.Windows.Controls.TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run run1 = new Run();
                    run1.Text = string.Format(LanguageResManager.GetResourceValue("Fast_Drive_id_3"), selectsCount, this.DataItems.Count, ToolsHelperView.GetFileSizeString(_ipod.DeviceInfo.TotalDataAvailable, 2, true));
                    ViewFileTextBlock.Inlines.Add(run1);
                }
            }
        }

        /// <summary>
        /// 切换到列表模式的命令操作
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            // Shows the grid layout and hides the tile layout.
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }
        /// <summary>
        /// 切换到平铺模式的命令操作
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        /// <summary>
        /// 记录成功"条数"
        /// </summary>
        int SucessCount = 0;
        /// <summary>
        /// 记录总"条数"
        /// </summary>
        int TotalCount = 0;
        /// <summary>
        /// 当前正在传输的文件
        /// </summary>
        FolderItemViewModel currentTransferFile = null;
        /// <summary>
        /// 暂停操作
        /// </summary>
        public void PauseCommand()
        {
            // Sets the flag the worker checks between files and also pauses the importer working
            // on the current file.
            this.IsSuspend = true;
            if (transferVM != null)
            {
                transferVM.PauseFastDriveCommand();
            }
        }
        /// <summary>
        /// 跳过操作
        /// </summary>
        public void SkipCommand()
        {
            // Sets skip and clears pause, wakes a worker blocked in CheckSuspendThread, and tells
            // the current importer to skip; the worker leaves its loop at its next IsSkip check.
            this.IsSkip = true;
            this.IsSuspend = false;
            this.ResetThread();
            if (transferVM != null)
            {
                transferVM.SkipFastDriveCommand();
            }
        }
        /// <summary>
        /// 继续操作
        /// </summary>
        public void StartCommand()
        {
            // Clears the pause flag, wakes the blocked worker and resumes the importer of the
            // current file.
            this.IsSuspend = false;
            this.ResetThread();
            if (transferVM != null)
            {
                transferVM.StartFastDriveCommand();
            }
        }
        /// <summary>
        /// 跳过当前操作单个文件的操作
        /// </summary>
        public void SkipCurrentCommand()
        {
            // Only the importer is told to skip; IsSkip stays false, so the worker goes on with
            // the next queued row.
            if (transferVM != null)
            {
                transferVM.SkipFastDriveCommand();
            }
        }

        /// <summary>
        /// 待删除的文件
        /// </summary>
        IEnumerable<FolderItemViewModel> deleItems = null;
    }
}
