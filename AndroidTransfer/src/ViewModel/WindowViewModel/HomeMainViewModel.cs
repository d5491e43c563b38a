/*
 * Central view model of the main window: it tracks which content view is showing, swaps cached
 * user controls into BaseControl, and keeps the header text, device name, icon and menu-enabled
 * flags in step with that view. A background thread started by MonitoredDevice subscribes to the
 * device connector; finished device loads queue in connectList and, gated by loadCount, are built
 * one at a time into the iOS menu tab and a cached DeviceControl. Each load-complete or disconnect
 * callback advances that queue or tears the device down. A separate set of file watchers turns a
 * drag out of the app into an export to the folder where a marker file appears. Most members run
 * on worker threads and reach the UI through Application.Current.Dispatcher, and they return early
 * when Application.Current is null.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.ViewControl.DownLoadFunc;
using AndroidTransfer.View.ViewControl.MenuDetailControl;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.calriVioUMSViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SyncLibrary;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.Photo;
using IPhoneConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// Shared state lives both in instance fields and in process-wide singletons (ProgramCaches,
    /// CacheControlManger, RadioNotification, CIPodManager), so a view switch here changes what
    /// other view models read from those caches.
    /// </summary>
    public class HomeMainViewModel : ViewModelBase
    {
        #region =====member variables=====

        /// <summary>
        /// Gate for serial device loading: OnIpodFinished only proceeds when this becomes exactly
        /// 1, and it is reset to 0 when a load completes or the device turns out disconnected, then
        /// set back to 1 when the next queued device starts.
        /// </summary>
        private int loadCount = 0;
        public UserControl CachesBaseControl;
        /// <summary>
        /// Replaced with a fresh UpdateViewModel every time ManualUpdateFile runs.
        /// </summary>
        public UpdateViewModel _updateVM;
        private WatcherProcess _watcherProcess;
        /// <summary>
        /// Set by deviceVM_InitDeviceDataCompleteEvent to the device it looks up; OnIpodFinished
        /// declares a local of the same name and does not write this field.
        /// </summary>
        public IPod ipod;
        public bool _isBackiCloud = false;
        public bool _isiCloudDetail = false;
        /// <summary>
        /// Serial of the selected iOS device that vanished during a transfer;
        /// LoadDeviceDataToMenuTab matches a reconnecting device against it (ignoring case) to
        /// re-add it as the restore device and then clears it.
        /// </summary>
        private string restoreDisconnectSeriaNum = string.Empty;
        /// <summary>
        /// Set when the device that disconnected mid-transfer had its type marker visible, and
        /// passed to AddRestoreDevice on reconnection before being reset to false.
        /// </summary>
        private bool isFirstIOSDevice = false;
        private bool isSetAirbackupLanguage = false;
        /// <summary>
        /// Kept across visits so every iTunesLibraryControl built by InitFirstRadioBtClick binds to
        /// the same view model instead of reloading a new one.
        /// </summary>
        public AndroidTransfer.ViewModel.ViewControlViewModel.iTunesLibraryViewModel _itunesLibraryVM;

        #endregion

        #region =====events=====
        //Restore function of disconnecting iphone device 
        public delegate void NoticeDeviceConnectionHandler(IPod iphone);
        /// <summary>
        /// Raised from deviceVM_InitDeviceDataCompleteEvent with the device whose data just
        /// finished loading, only when a subscriber exists and the device is still found in
        /// CIPodManager.
        /// </summary>
        public event NoticeDeviceConnectionHandler NoticeRestoreConnectionEvent;

        public delegate void RemoveDeviceHandler(string deviceNumber);
        /// <summary>
        /// Raised with the serial before any cleanup in DeviceDisconnectHanlder, so subscribers
        /// still see the device in the menu tab and caches.
        /// </summary>
        public event RemoveDeviceHandler RemoveDeviceEvent;
        #endregion


        #region =====methods=====
        
        /// <summary>
        /// Process-wide connector singleton; MonitoredDevice attaches this class's handlers to it
        /// and starts listening.
        /// </summary>
        private CIPodConnect _iPodConnect = CIPodConnect.GetInstance();
        /// <summary>
        /// Starts as AndroidView to match the control the constructor places in BaseControl; most
        /// methods branch on it and SwitchContentControlView and ReturnContentControlView overwrite
        /// it.
        /// </summary>
        public ControlViewEnum CurrViewEnum = ControlViewEnum.AndroidView;
        /// <summary>
        /// Serials of devices whose basic load finished but that still wait to be turned into a
        /// device view; key and value are the same serial, and entries leave when a load completes
        /// or the device disconnects.
        /// </summary>
        private Dictionary<string, string> connectList = new Dictionary<string, string>();
        /// <summary>
        /// Marker file name prefix: both the temp-folder watcher and the per-drive watchers only
        /// react to files matching this prefix followed by anything and ending in .tmp.
        /// </summary>
        internal const string DRAG_SOURCE_PREFIX = "__ATADragNDrop__Temp__";
        /// <summary>
        /// Cleared after every detected drop in OnFileDropPathFound.
        /// </summary>
        internal static object objDragItem;
        /// <summary>
        /// Static and shared by all instances; keys run contiguously from "file_watcher0" upward,
        /// which ClearFileWatchers depends on when it rebuilds the keys by index. Null means the
        /// drive watchers have not been created yet.
        /// </summary>
        public static Hashtable watchers = null;
        /// <summary>
        /// Static so ClearFileWatchers can delete the last marker file if it is still present.
        /// </summary>
        private static string _dropedFilePath = string.Empty;
        private FileSystemWatcher tempDirectoryWatcher;
        private CommandType transferType = CommandType.Clone;
        private DeviceDataViewModel _deviceDataItemVM = null;
        private bool isTransfering = false;
        private bool isTransferComplete = false;
        private bool isRestoreProgress = false;
        private double _currUseCapacityScale = 0.0;
        /// <summary>
        /// Resource key behind SelDeviceName; empty when SelDeviceName holds a literal device name.
        /// The language handler re-resolves only non-empty keys, and the SelDeviceName setter reads
        /// it to pick the checkbox visibility, so it must be assigned before SelDeviceName.
        /// </summary>
        public string selectDeviceNameKey = "MainWindow_id_3";
        private string _selDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
        private string _seliCloudName = string.Empty;
        private bool _languageMenuEnabled = true;
        private bool _isSkinMenuEnabled = true;
        private bool _isPageBtnEnable = true;
        private Visibility _multiDeviceMark = Visibility.Collapsed;
        private Visibility _deviceCheckBoxVisual = Visibility.Collapsed;
        private string _connectMessage = string.Empty;
        private bool _updateMenuEnabled = true;
        private Visibility _downloadDisplayCountVisibility = Visibility.Collapsed;
        private Thickness _topBorderThickness = new Thickness(0);
        private string _downloadCount = string.Empty;
        private bool isShowDwonloadDot = false;
        /// <summary>
        /// Remembers which resource key produced BoxIconPath so a theme switch can reload the same
        /// icon from the new theme's resources.
        /// </summary>
        private string boxIconPathKey = string.Empty;
        private BitmapSource _boxIconPath = null;
        private bool isIOSDetailUI = false;
        private bool _selDeviceEnabled = true;
        private Visibility _noDeviceCheckBoxArrow = Visibility.Collapsed;
        /// <summary>
        /// Plain flag without change notification, so bindings do not refresh when it is set.
        /// </summary>
        private bool _switchAirbackup = false;
        /// <summary>
        /// Holds a resource key, not display text; the CurrentTransferContent getter translates it
        /// on every read.
        /// </summary>
        private string currentTransferContent = string.Empty;
        private UMSViewModel calriVioUserInfo;
        private UserControl _baseControl;
        private MenuTabControlViewModel _menuTabControlVM;
        private MenuTabControlViewModel _menuIOSTabControlVM;

        /// <summary>
        /// Like IsTransfering, IsTransferComplete, TransferType and IsRestoreProgress below, a
        /// plain field wrapper without change notification; the methods in this class consult
        /// ProgramCaches.IsTransfering, not the IsTransfering property here.
        /// </summary>
        public DeviceDataViewModel DeviceDataItemVM
        {
            get
            {
                return _deviceDataItemVM;
            }
            set
            {
                _deviceDataItemVM = value;

            }
        }

        public bool IsTransfering
        {
            get { return isTransfering; }
            set { isTransfering = value; }
        }

        public bool IsTransferComplete
        {
            get { return isTransferComplete; }
            set { isTransferComplete = value; }
        }

        public CommandType TransferType
        {
            get { return transferType; }
            set { transferType = value; }
        }

        public bool IsRestoreProgress
        {
            get { return isRestoreProgress; }
            set { isRestoreProgress = value; }
        }

        public string SelDeviceName
        {
            // Each read also refreshes BoxIconPath for the current view through getDiveceIcon, so
            // binding to this property keeps the header icon in step with the view.
            get
            {
                getDiveceIcon(CurrViewEnum);
                return _selDeviceName;
            }
            set
            {
                // The checkbox arrow is hidden while the name comes from a resource key and shown
                // when it is a real device name, which is why callers set selectDeviceNameKey
                // first.
                if (!string.IsNullOrEmpty(selectDeviceNameKey))
                    DeviceCheckBoxVisual = Visibility.Collapsed;
                else
                    DeviceCheckBoxVisual = Visibility.Visible;
                _selDeviceName = value;
                base.OnPropertyChanged("SelDeviceName");
            }
        }

        public double CurrUseCapacityScale
        {
            get { return _currUseCapacityScale; }
            // Rounds the value to a whole number and scales it by 128/176; for example 88.4 rounds
            // to 88 and becomes 88 * 128 / 176 = 64. Math.Round rounds halves to even, so 88.5
            // also gives 64.
            set
            {
                double scale = Math.Round(value) * 128 / 176;
                _currUseCapacityScale = scale;
                this.OnPropertyChanged("CurrUseCapacityScale");
            }
        }

        public string SeliCloudName
        {
            get
            {
                return _seliCloudName;
            }
            set
            {
                _seliCloudName = value;
                base.OnPropertyChanged("SeliCloudName");
            }
        }

        public bool LanguageMenuEnabled
        {
            get
            {
                return _languageMenuEnabled;
            }
            set
            {
                _languageMenuEnabled = value;
                base.OnPropertyChanged("LanguageMenuEnabled");
            }
        }

        public bool IsSkinMenuEnabled
        {
            get
            {
                return _isSkinMenuEnabled;
            }
            set
            {
                _isSkinMenuEnabled = value;
                base.OnPropertyChanged("IsSkinMenuEnabled");
            }
        }

        public bool IsPageBtnEnable
        {
            get
            {
                return _isPageBtnEnable;
            }
            set
            {
                // Besides storing the flag, this mirrors it onto the Android mover's back button
                // and, when more than one device is listed, onto the device selector.
                _isPageBtnEnable = value;

                // The Android mover view model is cached in ProgramCaches by InitMoveToiOSContent,
                // so it is null only before that has run.
                MoveToiOSViewModel movetoIOSDataVM = ProgramCaches.getInstence().AndroidWindowVM;
                if (movetoIOSDataVM != null)
                {
                    movetoIOSDataVM.IsBackEnable = _isPageBtnEnable;
                }
                // menu tab
                if (MenuTabControlVM != null && MenuTabControlVM.DeviceCollection.Count() > 1)
                {
                    // With a single device the selector stays as it is, since there is nothing to
                    // switch to.
                    SelDeviceEnabled = _isPageBtnEnable;
                }
                base.OnPropertyChanged("IsPageBtnEnable");
            }
        }

        public Visibility MultiDeviceMark
        {
            get
            {
                return _multiDeviceMark;
            }
            set
            {
                _multiDeviceMark = value;
                base.OnPropertyChanged("MultiDeviceMark");
            }
        }

        public Visibility DeviceCheckBoxVisual
        {
            get
            {
                return _deviceCheckBoxVisual;
            }
            set
            {
                _deviceCheckBoxVisual = value;

                // Hiding the device checkbox also closes the main window's popup operation menu,
                // so the popup cannot stay open without its anchor.
                if (_deviceCheckBoxVisual == Visibility.Collapsed)
                {
                    MainWindow mainUI = ProgramCaches.getInstence().MainWindowObject;
                    if (mainUI != null)
                    {
                        mainUI.ClosePopupOperateMenu();
                    }
                }
                this.OnPropertyChanged("DeviceCheckBoxVisual");
            }
        }

        public string ConnectMessage
        {
            get
            {
                return _connectMessage;
            }
            set
            {
                _connectMessage = value;
                base.OnPropertyChanged("ConnectMessage");
            }
        }

        public bool UpdateMenuEnabled
        {
            get
            {
                return _updateMenuEnabled;
            }
            set
            {
                _updateMenuEnabled = value;
                base.OnPropertyChanged("UpdateMenuEnabled");
            }
        }

        public Visibility DownloadDisplayCountVisibility
        {
            get
            {
                return _downloadDisplayCountVisibility;
            }
            set
            {
                _downloadDisplayCountVisibility = value;
                base.OnPropertyChanged("DownloadDisplayCountVisibility");
            }
        }

        public string DownloadCount
        {
            get
            {
                return _downloadCount;
            }
            set
            {
                _downloadCount = value;
                OnPropertyChanged("DownloadCount");
            }
        }

        public bool IsShowDwonloadDot
        {
            get
            {
                return isShowDwonloadDot;
            }
            set
            {
                isShowDwonloadDot = value;
                OnPropertyChanged("IsShowDwonloadDot");
            }
        }

        public Thickness TopBorderThickness
        {
            get
            {
                return _topBorderThickness;
            }
            set
            {
                _topBorderThickness = value;
                OnPropertyChanged("TopBorderThickness");
            }
        }

        public BitmapSource BoxIconPath
        {
            get
            {
                return _boxIconPath;
            }
            set
            {
                _boxIconPath = value;
                OnPropertyChanged("BoxIconPath");
            }
        }

        /// <summary>
        /// Plain flag without change notification; RemoveMenuTabDevice clears it when the selected
        /// device is removed.
        /// </summary>
        public bool IsIOSDetailUI
        {
            get
            {
                return isIOSDetailUI;
            }
            set
            {
                isIOSDetailUI = value;
            }
        }

        public bool SelDeviceEnabled
        {
            get
            {
                return _selDeviceEnabled;
            }
            set
            {
                _selDeviceEnabled = value;
                OnPropertyChanged("SelDeviceEnabled");
            }
        }

        public Visibility NoDeviceCheckBoxArrow
        {
            get
            {
                return _noDeviceCheckBoxArrow;
            }
            set
            {
                _noDeviceCheckBoxArrow = value;
                OnPropertyChanged("NoDeviceCheckBoxArrow");
            }
        }

        public bool SwitchAirbackup
        {
            get
            {
                return _switchAirbackup;
            }
            set
            {
                _switchAirbackup = value;

            }
        }

        public string CurrentTransferContent
        {
            get
            {
                // Translates the stored key on every read, so after a language change re-raising
                // the property is enough to show new text.
                return LanguageResManager.GetResourceValue(currentTransferContent);
            }
            set
            {
                currentTransferContent = value;
                OnPropertyChanged("CurrentTransferContent");
            }
        }

        public UMSViewModel CalriVioUserInfo
        {
            get
            {
                return calriVioUserInfo;
            }
            set
            {
                calriVioUserInfo = value;
                OnPropertyChanged("CalriVioUserInfo");
            }
        }

        public UserControl BaseControl
        {
            get
            {
                return _baseControl;
            }
            // Assigning a control here is what swaps the main content area; the view switching
            // methods compute a control and assign it last.
            set
            {
                _baseControl = value;
                base.OnPropertyChanged("BaseControl");
            }
        }

        public MenuTabControlViewModel MenuTabControlVM
        {
            // Never assigned in this class; when it is null, the view switching code falls back to
            // "no device" texts.
            get
            {
                return _menuTabControlVM;
            }
            set
            {
                _menuTabControlVM = value;
                base.OnPropertyChanged("MenuTabControlVM");
            }
        }

        public MenuTabControlViewModel MenuIOSTabControlVM
        {
            get
            {
                return _menuIOSTabControlVM;
            }
            // Created lazily by LoadDeviceDataToMenuTab on the first finished iOS device; the iOS
            // device entries, restore handling and removal all go through this instance.
            set
            {
                _menuIOSTabControlVM = value;
                base.OnPropertyChanged("MenuIOSTabControlVM");
            }
        }
        #endregion

        /// <summary>
        /// The order matters: the Android mover control is built and shown first, then the
        /// broadcast handlers are hooked, and the temp-folder watcher is started last.
        /// </summary>
        public HomeMainViewModel()
        {
            // Sets BaseControl to the Android mover control on the UI thread; without a running
            // Application nothing is shown.
            InitMoveToiOSContent();

            RadioNotification radioNotification = RadioNotification.getInstence();
            radioNotification.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(radioNotification_UpdateLanguageEvent);
            radioNotification.SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(RadioNotification_SwitchThemeEvent);
            radioNotification.ConnectAllDeviceEvent += new RadioNotification.ConnectAllDeviceHandler(RadioNotification_ConnectAllDeviceEvent);



            calriVioUserInfo = new UMSViewModel();
            // Arms the drag-and-drop detection by watching the temp folder for marker files.
            FileWatcher();
        }

        /// <summary>
        /// True only while the connection tip window is being opened, so a second iOS connect event
        /// arriving during that call does not start another one.
        /// </summary>
        private bool isAlreadyopen = false;
        /// <summary>
        /// Reacts to an iOS device becoming available by showing a tip window, but only when no
        /// Android device is listed in MenuTabControlVM; other device types are ignored.
        /// </summary>
        private void RadioNotification_ConnectAllDeviceEvent(MenuTabEnum connectedType, string seriaNumber)
        {
            if (!isAlreadyopen && connectedType == MenuTabEnum.IOSDevice)
            {
                // Runs on the UI thread: looks up the iOS entry by serial and only then decides
                // whether the tip window is needed.
                Action runMethod = delegate
                {
                    if (MenuIOSTabControlVM != null && MenuIOSTabControlVM.DeviceCollection != null)
                    {
                        var ddvm = MenuIOSTabControlVM.DeviceCollection.FirstOrDefault(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice && d.DeviceIdentity == seriaNumber);
                        if (ddvm != null)
                        {
                            string deviceName = ddvm.DeviceName;
                            bool isHaveAndroidSource = false;
                            // True when MenuTabControlVM holds at least one Android entry; the tip
                            // window is skipped in that case.
                            if (MenuTabControlVM != null && MenuTabControlVM.DeviceCollection != null)
                                isHaveAndroidSource = MenuTabControlVM.DeviceCollection.FirstOrDefault(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice) == null ? false : true;
                            isAlreadyopen = true;
                            if (!isHaveAndroidSource)
                                ToolsHelperView.OpenTipsWindow(new IosConnectView(deviceName, isHaveAndroidSource));
                            isAlreadyopen = false;
                        }
                    }
                };

                // The main window may not exist or be loaded yet when devices connect at startup,
                // so the wait is done on a pool task rather than on the event thread.
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                Action waitThread = delegate
                {
                    if (mainWindow == null || mainWindow.IsWindowLoaded == false)
                    {
                        // Polls once a second with no upper limit until the cached main window
                        // exists and reports itself loaded.
                        for (; ; )
                        {
                            mainWindow = ProgramCaches.getInstence().MainWindowObject;
                            if (mainWindow != null && mainWindow.IsWindowLoaded)
                                break;
                            else
                                Thread.Sleep(1000);
                        }
                    }
                    FunctionInvoke.InvokeByMainThread(runMethod);
                };
                FunctionInvoke.InvokeByTaskFactory(waitThread);
            }
        }

        

        /// <summary>
        /// Reloads the header icon from the new theme's resources using the remembered key; with no
        /// key yet, nothing changes.
        /// </summary>
        private void RadioNotification_SwitchThemeEvent()
        {
            if (!string.IsNullOrEmpty(boxIconPathKey))
            {
                BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue(boxIconPathKey)));
            }
        }

        /// <summary>
        /// Picks the header icon for a view and remembers its key for theme switches; BuyView and
        /// views without a case keep the previous icon.
        /// </summary>
        private void getDiveceIcon(ControlViewEnum _enum)
        {

            switch (_enum)
            {
                case ControlViewEnum.DeviceView:
                    boxIconPathKey = "MainWindowDeviceico_Apple";
                    BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_Apple")));
                    break;
                case ControlViewEnum.NoConnectView:
                    boxIconPathKey = "MainWindowDeviceico_noconnect";
                    BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));
                    break;
                case ControlViewEnum.BuyView:
                    break;
                case ControlViewEnum.DownLoadView:
                case ControlViewEnum.SkinManageView:
                    // Download and skin views show the Android icon only when MenuTabControlVM
                    // reports an Android device, otherwise the not-connected icon.
                    if (MenuTabControlVM != null)
                    {
                        int deviceCount = MenuTabControlVM.DeviceCollection.Count();
                        if (MenuTabControlVM.CheckExistAndroidDevice())
                        {
                            boxIconPathKey = "MainWindowDeviceico_Android";
                            BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_Android")));
                        }
                        else
                        {
                            boxIconPathKey = "MainWindowDeviceico_noconnect";
                            BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));
                        }
                    }
                    else
                    {
                        boxIconPathKey = "MainWindowDeviceico_noconnect";
                        BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));
                    }
                    break;
                case ControlViewEnum.iCloudView:
                    boxIconPathKey = "MainWindowDeviceico_icloud";
                    BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_icloud")));
                    break;
            }
        }

        /// <summary>
        /// Watches only the top of the temp folder for marker files; the first one seen triggers
        /// creation of the per-drive watchers.
        /// </summary>
        private void FileWatcher()
        {
            tempDirectoryWatcher = new FileSystemWatcher();
            tempDirectoryWatcher.Path = Path.GetTempPath();
            tempDirectoryWatcher.Filter = string.Format("{0}*.tmp", DRAG_SOURCE_PREFIX);
            tempDirectoryWatcher.NotifyFilter = NotifyFilters.FileName;
            tempDirectoryWatcher.IncludeSubdirectories = false;
            tempDirectoryWatcher.EnableRaisingEvents = true;
            tempDirectoryWatcher.Created += new FileSystemEventHandler(TempDirectoryWatcherCreated);
        }

        /// <summary>
        /// Errors while creating the drive watchers are logged and swallowed so the watcher thread
        /// keeps running.
        /// </summary>
        private void TempDirectoryWatcherCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                CreateFileWatchers();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        private void FileWatcherCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                OnFileDropPathFound(e.FullPath);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// Creates one watcher per existing logical drive, each covering all subfolders, that
        /// reports marker files being created; this runs only while watchers is null, so repeated
        /// marker files do not add duplicate watchers.
        /// </summary>
        public void CreateFileWatchers()
        {
            try
            {
                if (watchers == null)
                {
                    int i = 0;
                    Hashtable tempWatchers = new Hashtable();
                    foreach (var d in Directory.GetLogicalDrives())
                    {
                        // Drives that do not exist as directories, such as empty removable drives,
                        // are skipped; i only advances for drives that get a watcher, keeping keys
                        // contiguous.
                        if (Directory.Exists(d))
                        {
                            FileSystemWatcher folderDropWatcher = new FileSystemWatcher();
                            folderDropWatcher.Filter = string.Format("{0}*.tmp", DRAG_SOURCE_PREFIX);
                            folderDropWatcher.NotifyFilter = NotifyFilters.FileName;
                            folderDropWatcher.Created += new FileSystemEventHandler(FileWatcherCreated);
                            folderDropWatcher.IncludeSubdirectories = true;
                            folderDropWatcher.Path = d;
                            folderDropWatcher.EnableRaisingEvents = true;
                            tempWatchers.Add("file_watcher" + i, folderDropWatcher);
                            i++;
                        }
                    }
                    // The table is published only after every watcher is built, so readers never
                    // see a half-filled table.
                    watchers = tempWatchers;
                    tempWatchers = null;
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// The folder that received the marker file is taken as the drop target: the marker is
        /// deleted, the desktop is refreshed when the target is the desktop, and the export runs on
        /// a new thread so the watcher callback returns at once.
        /// </summary>
        private void OnFileDropPathFound(string dropedFilePath)
        {
            try
            {
                // A blank path skips the export, but objDragItem is still cleared afterwards.
                if (dropedFilePath.Trim() != string.Empty)
                {
                    _dropedFilePath = dropedFilePath;
                    string dropPath = Path.GetDirectoryName(_dropedFilePath);
                    if (File.Exists(_dropedFilePath))
                        File.Delete(_dropedFilePath);
                    string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    // Compared as exact strings, so only a drop straight onto the desktop folder,
                    // not a subfolder, refreshes the desktop.
                    if (dropPath == desktopPath)
                    {
                        ToolsHelperView.RefreshDeskTop();
                    }
                    Thread dragSnapThread = new Thread(new ThreadStart(delegate()
                    {
                        this.DragExportSelectedItems(dropPath);
                    }));
                    dragSnapThread.Start();
                }
                objDragItem = null;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// Disposes every drive watcher by rebuilding its key from the index, empties and nulls the
        /// table so CreateFileWatchers will build a new set, and deletes the last marker file if it
        /// remains.
        /// </summary>
        public static void ClearFileWatchers()
        {
            try
            {
                if (watchers != null && watchers.Count > 0)
                {
                    for (int i = 0; i < watchers.Count; i++)
                    {
                        FileSystemWatcher deleteWatcher = (FileSystemWatcher)watchers["file_watcher" + i];
                        deleteWatcher.Dispose();
                    }
                    watchers.Clear();
                    watchers = null;
                    if (File.Exists(_dropedFilePath))
                        File.Delete(_dropedFilePath);
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// Routes an export to the drop folder according to the current view; views other than the
        /// device and Android views ignore the drop, as does a null or empty path.
        /// </summary>
        private void DragExportSelectedItems(string dropPath)
        {
            if (!string.IsNullOrEmpty(dropPath))
            {
                CacheControlManger cacheControlMger = CacheControlManger.getInstence();
                UserControl contentControl = null;
                if (this.CurrViewEnum == ControlViewEnum.DeviceView)
                {
                    if (MenuTabControlVM != null)
                    {
                        // The cached device control is looked up by the serial currently selected
                        // in MenuTabControlVM.
                        contentControl = cacheControlMger.GetContentControl(ControlViewEnum.DeviceView, MenuTabControlVM.CurrSerialNumber);
                        if (contentControl != null && contentControl is DeviceControl)
                        {
                            if (Application.Current == null) return;
                            // The detail view model is only flagged with the target folder here;
                            // the export itself is left to that view model.
                            Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                DeviceViewModel deviceVM = (contentControl as DeviceControl).DataContext as DeviceViewModel;
                                if (deviceVM != null && deviceVM.detailManagerVM != null)
                                {
                                    AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.DetailControlViewModel detailControlVM = deviceVM.detailManagerVM;
                                    detailControlVM.isDragExport = true;
                                    detailControlVM.dragExportPath = dropPath;
                                }
                            });
                            // Returns right after flagging, so a device view never falls through
                            // to the Android drop path.
                            return;
                        }
                    }
                }
                else if (this.CurrViewEnum == ControlViewEnum.AndroidView)
                {
                    if (MenuTabControlVM != null)
                    {
                        if (Application.Current == null) return;
                        // The Android drop helper is invoked on the UI thread because the export
                        // reads UI-bound selections.
                        Application.Current.Dispatcher.Invoke((Action)delegate ()
                        {
                            AndroidTransfer.Utilities.FileDropHelper.CreatInstance().DropToPC(dropPath);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Re-resolves every piece of localized header text on the UI thread after the language
        /// changes.
        /// </summary>
        private void radioNotification_UpdateLanguageEvent()
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                // Only key-based names are re-translated; a literal device name is left untouched.
                if (!string.IsNullOrEmpty(selectDeviceNameKey))
                    SelDeviceName = LanguageResManager.GetResourceValue(selectDeviceNameKey);

                // The header message follows the type of control now shown; any control not listed
                // clears the message.
                if (BaseControl is NoConnectControl)
                {
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                }
                else if (BaseControl is BuyControl)
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_8");
                else if (BaseControl is AnalyzeMediaControl)
                {
                    DownloadDisplayCountVisibility = Visibility.Visible;
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_download_id");
                }
                else
                    ConnectMessage = "";
                // Raising the change is enough because the getter translates the stored key each
                // time.
                if (!string.IsNullOrEmpty(CurrentTransferContent))
                {
                    OnPropertyChanged("CurrentTransferContent");

                }
            });

        }

        /// <summary>
        /// Verifies the program validity on a background thread.
        /// </summary>
        public void AutoUpdateInfo()
        {
            //开启线程验证
            new Thread(new ThreadStart(delegate
            {
                // Runs on a named background thread so validation does not block the caller.
                ProgramValidTools.getInstance().VerifyProgramValid();
            })) { Name = "UpdateInfoThread" }.Start();
        }

        /// <summary>
        /// Initializes the home view.
        /// </summary>
        private void InitHomeViewContent()
        {
            // Builds the not-connected control, registers it in the control cache under
            // NoConnectView and shows it.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                NoConnectControl nocControl = new NoConnectControl();
                NoConnectViewModel nconnVM = new NoConnectViewModel();
                nocControl.DataContext = nconnVM;
                // Cache to caches pool container
                CacheControlManger.getInstence().AddContentControl(ControlViewEnum.NoConnectView, nocControl, null);
                CurrViewEnum = ControlViewEnum.NoConnectView;
                BaseControl = nocControl;
            });
        }

        /// <summary>
        /// Initializes the android view.
        /// </summary>
        private void InitMoveToiOSContent()
        {
            // Builds the Android mover control, publishes its view model through ProgramCaches so
            // IsPageBtnEnable can reach it, caches the control, starts Android monitoring and
            // shows it.
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                MoveToiOSViewModel moveto_IOSVM = new MoveToiOSViewModel();
                MoveToiOSControl moveto_iosControl = new MoveToiOSControl();

                ProgramCaches.getInstence().AndroidWindowVM = moveto_IOSVM;
                moveto_iosControl.DataContext = moveto_IOSVM;
                CacheControlManger.getInstence().AddContentControl(ControlViewEnum.AndroidView, moveto_iosControl, null);
                moveto_IOSVM.MonitorAndroid();
                CurrViewEnum = ControlViewEnum.AndroidView;
                BaseControl = moveto_iosControl;
            });
        }

        /// <summary>
        /// Initializes the ios to android view.
        /// </summary>
        private void InitMoveToAndroidContent()
        {
            // Only builds and caches the iOS-to-Android control; it is shown later when
            // SwitchContentControlView selects MoveToAndroidView.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                IOSMoveToAndroidViewModel AndroidMoveToiOSVM = new IOSMoveToAndroidViewModel();
                IOSMoveToAndroidControl AndroidMoveToiOSControl = new IOSMoveToAndroidControl();
                
                AndroidMoveToiOSControl.DataContext = AndroidMoveToiOSVM;
                // Cache to caches pool container
                CacheControlManger.getInstence().AddContentControl(ControlViewEnum.MoveToAndroidView, AndroidMoveToiOSControl, null);
            });
        }

        /// <summary>
        /// Failures starting the process watcher are logged and do not stop the caller.
        /// </summary>
        public void RegWatcherProcess()
        {
            try
            {
                _watcherProcess = new WatcherProcess();
                _watcherProcess.ProcessKillEvent += new WatcherProcess.ProcesskillHanlder(_watcherProcess_ProcessKillEvent);
                _watcherProcess.StartWatcherProcess();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("RegWatcherProcess exception:" + ex.Message);
            }
        }

        private void _watcherProcess_ProcessKillEvent()
        {
            if (ProgramCaches.getInstence().IsTransfering)
            {
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    MainWindow main = ProgramCaches.getInstence().MainWindowObject;
                    if (main != null && main.CommonSlideControl != null && main.CommonSlideControl.Content is ToDevcieTransferControl)
                    {
                        UserControl slideControl = main.CommonSlideControl.Content as UserControl;
                    }
                });
            }
        }
        
        /// <summary>
        /// Starts device monitoring on a named background thread: it checks support, loads the
        /// device library, and when the driver check passes attaches all connector handlers before
        /// listening, so no early connect event is missed. The window handle is passed to the
        /// connector's device-change listener.
        /// </summary>
        public void MonitoredDevice(IntPtr winHandle)
        {
            Thread thread = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    _iPodConnect.VerifyCigSupport();
                    ToolsHelper.RegisterInfo.SoftwareInfo.LoadiTunesMobiedll();
                    // When the driver check fails, no connector handlers are attached and iOS
                    // devices are never reported.
                    if (ToolsHelperView.VerifyIsiTunesDriverInstall())
                    {
                        _iPodConnect.OnIPodConnected += new CIPodConnect.DeviceConnectedHandler(OnMonitorConnected);
                        _iPodConnect.OnIPodDisconnected += new CIPodConnect.DeviceDisconnectedHandlder(OnMonitorCloseConnected);
                        _iPodConnect.OnIPodCreatedFinished += new CIPodConnect.IPodCreatedFinishedEventHander(OnIpodFinished);
                        _iPodConnect.NeedCreateXMLEvent += new CIPodConnect.NeedCreateXMLExtentionHandler(OnNeedCreateXMLEvent);
                        IPhoneConnector.IPhoneConnectionListener.FailToConnect += new IPhoneConnector.IPhoneConnectionListener.FailToConnectHandler(OnFailToConnect);
                        IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildEvent += new IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildHandler(OnOpenServiceFaild);
                        IPhoneConnector.IPhoneConnectionListener.IPhoneNeedInputPasscodeEvent += new IPhoneConnector.IPhoneConnectionListener.IPhoneNeedInputPasscodeHandler(OnIPhoneNeedInputPasscodeEvent);

                        // Without a running Application the thread returns here, which also skips
                        // building the iOS-to-Android view.
                        if (Application.Current == null) return;
                        Application.Current.Dispatcher.Invoke((Action)delegate()
                        {
                            // Device change listening is registered on the UI thread, which owns
                            // the window handle.
                            _iPodConnect.ListenForDeviceChanges(winHandle);
                        });

                        _iPodConnect.StartListen();
                        // Asks the connector to connect devices already plugged in, loading only
                        // basic data.
                        _iPodConnect.ConnectedAllIPod(SyncLibrary.IPodLoadAction.BasicDataT);
                    }
                    else
                    {
                        ProgramCaches pc = ProgramCaches.getInstence();

                        // The missing-driver flag is raised only when the 64-bit driver install
                        // flag is not set.
                        if (!pc.Install64Driver)
                            pc.NoiTunesDrivers = true;

                    }
                    // Runs whether or not the driver was found, so the iOS-to-Android view is
                    // cached either way.
                    InitMoveToAndroidContent();
                }
                catch (Exception mex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", mex.StackTrace, mex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            })) { Name = "MonitoredThread" };
            thread.Start();

        }

        /// <summary>
        /// Called when a device starts connecting: a not-connected view becomes the device view and
        /// then shows the connecting message, and both connecting broadcasts are raised.
        /// </summary>
        private void OnMonitorConnected(object sender, EventArgs e)
        {
            // iOS
            if (CurrViewEnum == ControlViewEnum.NoConnectView)
                CurrViewEnum = ControlViewEnum.DeviceView;
            if (CurrViewEnum == ControlViewEnum.DeviceView)
                ConnectMessage = LanguageResManager.GetResourceValue("noconnect_connecting");

            RadioNotification radioNotification = RadioNotification.getInstence();
            radioNotification.OnConnectingDeviceEvent();
            radioNotification.OnConnectingIOSDeviceEvent();
        }

        /// <summary>
        /// Called when a device's basic load finishes. It records the serial as loaded, broadcasts
        /// it, and queues it in connectList once. Only the call that moves loadCount to 1 goes on
        /// to build a device view; later calls just queue. For devices A then B: A sets loadCount 1
        /// and is built, B makes it 2 and returns, and A's completion handler later resets the
        /// count and starts B.
        /// </summary>
        private void OnIpodFinished(string serialnumber)
        {
            if (string.IsNullOrEmpty(serialnumber))
                return;
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            if (ipod == null)
                return;

            ProgramCaches pCache = ProgramCaches.getInstence();
            // The loaded-device list stays free of duplicates.
            if (!pCache.LoadedDeviceList.Contains(serialnumber))
                pCache.LoadedDeviceList.Add(serialnumber);
            RadioNotification.getInstence().OnConnectdeviceEvent(ipod);

            string deviceNO = ipod.DeviceInfo.SerialNumber;
            // Device details are logged and the serial queued only the first time it is seen; an
            // empty serial is neither logged nor queued.
            if (!string.IsNullOrEmpty(deviceNO) && !connectList.ContainsKey(deviceNO))
            {
                string version = ipod.DeviceInfo.Version;
                string pName = ipod.DeviceInfo.DeviceName;
                string isRestore = ipod.DeviceInfo.ProType;
                SyncLibrary.IPodFamily family = ipod.DeviceInfo.Family;
                string fam = family.ToString();

                ToolsHelper.SysLog.LogMessager.WriteInfo("===============================================");
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("DeviceName: {0}", pName));
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Family: {0}", fam));
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Serial Number: {0}", ipod.DeviceInfo.SerialNumber));
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("UUID: {0}", ipod.DeviceInfo.UniqueChipID));
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Version: {0}", version));
                ToolsHelper.SysLog.LogMessager.WriteInfo("===============================================");
                connectList.Add(deviceNO, deviceNO);
            }



            loadCount += 1;
            if (loadCount != 1)
                return;

            // The device chosen is the last entry in the dictionary's enumeration order, which can
            // differ from the serial just reported.
            string key = connectList.Count > 0 ? connectList.Last().Value : null;
            if (!string.IsNullOrEmpty(key))
            {
                ipod = CIPodManager.getInstence().GetCIPodByKey(key);
                if (ipod == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Connect device error!");
                    return;
                }
                bool isConnect = false;
                // iOS devices report connection through their phone object, others through the
                // device object; a missing phone object counts as disconnected.
                if (ipod.DeviceInfo.IsIosDevice)
                {
                    IPhone device = ipod.iPhoneObject;
                    isConnect = device != null ? device.IsConnected : false;
                }
                else
                    isConnect = ipod.IsConnected;
                // When the loaded main window still shows the not-connected control, the thread
                // waits three seconds before continuing.
                bool isSleep = false;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke((Action)delegate ()
                    {
                        MainWindow main = ProgramCaches.getInstence().MainWindowObject;
                        if (main != null && main.IsWindowLoaded)
                        {
                            if (BaseControl is NoConnectControl)
                                isSleep = true;
                        }
                    });
                }
                if (isSleep)
                    Thread.Sleep(3000);

                // A device that disconnected while queued is dropped, and the next queued serial,
                // if any, is loaded instead, with loadCount set to 1 so further finished loads
                // keep queuing.
                if (!isConnect)
                {
                    loadCount = 0;
                    if (connectList.ContainsKey(key))
                        connectList.Remove(key);
                    if (connectList.Count > 0)
                    {
                        // 当有多个设备的情况下，拔出后，连接到最新的设备
                        var nextkey = connectList.First().Value;
                        SyncLibrary.IPod nextIPod = CIPodManager.getInstence().GetCIPodByKey(nextkey);
                        if (nextIPod == null)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Connect device error!");
                            return;
                        }
                        loadCount = 1;
                        LoadDeviceDataToMenuTab(nextIPod);
                        SwitchToDeviceControl(nextIPod);
                    }
                    else
                    {
                        // With nothing left in the queue, device and not-connected views fall back
                        // to the not-connected header text.
                        if (CurrViewEnum == ControlViewEnum.DeviceView || CurrViewEnum == ControlViewEnum.NoConnectView)
                        {
                            selectDeviceNameKey = "MainWindow_id_3";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                        }
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                if (BaseControl is NoConnectControl)
                                    (BaseControl as NoConnectControl).CloseSwitchTimer();
                            });
                        }
                    }
                }
                else
                {
                    // The connected device is added to the menu tab first and then gets its cached
                    // device control.
                    LoadDeviceDataToMenuTab(ipod);
                    SwitchToDeviceControl(ipod);
                }
            }
        }

        /// <summary>
        /// Asks the user whether to run the bundled driver installer; on yes, it stops any running
        /// installer, launches it with the main window handle and a fixed executable name as
        /// arguments, and hooks the main window. The not-connected hint in the iOS-to-Android view
        /// is switched to its link form whatever the answer.
        /// </summary>
        public void OpenDriverInstall()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("OpenDriverInstall method ");
            // Formatting with an empty argument array only processes escapes and placeholders in
            // the resource text.
            string messageTxt = string.Format(LanguageResManager.GetResourceValue("Connect_No_Driver_Txt"), new object[] { });
            if (ToolsHelperView.OpenConfirmWindow(messageTxt, ButtonType.YesNO, false))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Start progress DriverInstall.exe");
                string startPath = ToolsHelperView.GetStartupPath();
                if (!string.IsNullOrEmpty(startPath))
                {
                    string driveEXE = Path.Combine(startPath, "DriverInstall.exe");
                    if (File.Exists(driveEXE))
                    {
                        MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                        if (mainWindow != null)
                        {
                            try
                            {
                                KilliTunesDriverInstall();
                                IntPtr intPtr = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
                                long winValue = intPtr.ToInt64();
                                string exeName = "AnyDroid";
                                // The handle is passed as a decimal number, followed by a space
                                // and the executable name.
                                string arguments = winValue.ToString() + " " + exeName + ".exe";
                                ToolsHelperView.OpenStartProcessS(driveEXE, arguments);

                                // The hook is registered only after the installer process is
                                // started.
                                mainWindow.RegisterHook();
                            }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
            }

            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                // Only touches the nested not-connected control of the iOS-to-Android view; other
                // views are left unchanged.
                if (BaseControl is IOSMoveToAndroidControl)
                {
                    IOSMoveToAndroidViewModel iosMoveToAndroidVM = (BaseControl as IOSMoveToAndroidControl).DataContext as IOSMoveToAndroidViewModel;
                    if (iosMoveToAndroidVM != null)
                    {
                        if (iosMoveToAndroidVM.CurrControl is NoConnectControl)
                        {
                            NoConnectViewModel noConnVM = (iosMoveToAndroidVM.CurrControl as NoConnectControl).DataContext as NoConnectViewModel;
                            if (noConnVM != null)
                            {
                                noConnVM.ConnectTextVisual = Visibility.Collapsed;
                                noConnVM.HyperlinkVisible = Visibility.Visible;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Terminates every process returned for that name; any failure is logged instead of
        /// thrown.
        /// </summary>
        private void KilliTunesDriverInstall()
        {
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Kill DriverInstall.exe proress.");
                Process[] processes = Process.GetProcessesByName("DriverInstall.exe");
                if (processes != null && processes.Length > 0)
                {
                    foreach (Process p in processes)
                        p.Kill();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Each call shows the update window with a new view model, dropping the previous one.
        /// </summary>
        public void ManualUpdateFile()
        {
            if (_updateVM != null)
                _updateVM = null;
            _updateVM = new UpdateViewModel();
            UpdateWindow updateWnd = new UpdateWindow(true);
            ProgramCaches processCaches = ProgramCaches.getInstence();

            updateWnd.DataContext = _updateVM;
            ToolsHelperView.OpenTipsWindow(updateWnd);

        }

        /// <summary>
        /// Returns true and shows a message when the version is unsupported. Empty versions return
        /// true with no message; versions starting with 1. to 4. get the minimum-version message;
        /// others are compared with the maximum in the resources, so "17.1" is unsupported only if
        /// it is greater than that maximum.
        /// </summary>
        private bool CheckDeviceNewIos(string version)
        {
            bool isNotifySupported = false;
            if (string.IsNullOrEmpty(version))
                return true;
            ProgramCaches programCache = ProgramCaches.getInstence();
            if (version.StartsWith("1.") || version.StartsWith("2.") || version.StartsWith("3.") || version.StartsWith("4."))
            {
                programCache.SupportMessage = LanguageResManager.GetResourceValue("NonSupport_MiniOS");
                isNotifySupported = true;
            }
            else
            {
                // Both strings must parse as System.Version, which needs at least major and minor
                // parts.
                Version s = new Version(LanguageResManager.GetResourceValue("Support_MaxiOSVersion"));
                Version s2 = new Version(version);
                if (s2 > s)
                {
                    programCache.SupportMessage = LanguageResManager.GetResourceValue("NonSupport_MaxiOS");
                    isNotifySupported = true;
                }
                else
                    isNotifySupported = false;
            }

            // The message box is opened on the UI thread; the result returns after the user closes
            // it.
            if (isNotifySupported && Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    ToolsHelperView.OpenConfirmWindow(programCache.SupportMessage, ButtonType.Ok, false);
                });
            }
            return isNotifySupported;
        }

        /// <summary>
        /// Registers the click event into device switch menu tab.
        /// </summary>
        /// <param name="ipod">The ipod.</param>
        public void LoadDeviceDataToMenuTab(SyncLibrary.IPod ipod)
        {
            // The iOS menu tab view model is created the first time an iOS device finishes
            // loading.
            if (MenuIOSTabControlVM == null)
                MenuIOSTabControlVM = new ControlViewModel.MenuTabControlViewModel(true);
            ProgramCaches pCache = ProgramCaches.getInstence();
            string deviceNo = ipod.DeviceInfo.SerialNumber;

            // The device entry is created before the duplicate check, but only added when the
            // serial is not already listed.
            DeviceDataViewModel ddvm = MenuIOSTabControlVM.CreateConnectedDeviceData(ipod);

            if (MenuIOSTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == deviceNo) == null)
            {
                // A device that vanished mid-transfer and comes back is re-added as the restore
                // device and the method stops here, leaving the header and selection untouched.
                if (pCache.IsTransfering && !string.IsNullOrEmpty(restoreDisconnectSeriaNum) && deviceNo.ToLower() == restoreDisconnectSeriaNum.ToLower())
                {
                    // clean, iPhone device VM disconnected and restore device over, switch bind Restore event.
                    restoreDisconnectSeriaNum = string.Empty;
                    MenuIOSTabControlVM.AddRestoreDevice(ddvm, isFirstIOSDevice);
                    isFirstIOSDevice = false;
                    return;
                }
                MenuIOSTabControlVM.AddDeviceToMenuContent(ddvm);
                // Counted after the add, so 1 means this is the only iOS device.
                int count = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                if (CurrViewEnum == ControlViewEnum.DeviceView || CurrViewEnum == ControlViewEnum.NoConnectView)
                {
                    // Only the first device takes over the header name and becomes the default
                    // item; later devices leave the current selection alone.
                    if (count == 1)
                    {
                        selectDeviceNameKey = string.Empty;
                        SelDeviceName = ddvm.DeviceName;
                        ConnectMessage = "";

                        if (_deviceDataItemVM == null)
                            _deviceDataItemVM = ddvm;
                    }
                }
                else if (CurrViewEnum != ControlViewEnum.AndroidView)
                {
                    // In the cloud view the header only switches to the cloud prompt when no cloud
                    // account entry exists.
                    if (CurrViewEnum == ControlViewEnum.iCloudView)
                    {
                        int scount = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.iCloudAccount).Count();
                        if (scount == 0)
                        {
                            ConnectMessage = "";
                            selectDeviceNameKey = "MainWindow_id_9";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                        }
                    }
                    else
                        InitTipsMessageForMenuTable();
                }
            }
            else
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} already exist, menu tab control.", deviceNo));
        }

        /// <summary>
        /// Creates and loads the device view model, then, if the device is still connected, builds
        /// and caches a DeviceControl on the UI thread and shows it only when this is the single
        /// iOS device and a device or not-connected view is active.
        /// </summary>
        private void SwitchToDeviceControl(SyncLibrary.IPod ipod)
        {
            string deviceNo = ipod.DeviceInfo.SerialNumber;
            DeviceViewModel deviceVM = new DeviceViewModel(ipod);
            // The completion handler is attached before loading starts so the completion callback
            // that drives the load queue cannot be missed.
            deviceVM.InitDeviceDataCompleteEvent += new DeviceViewModel.InitDeviceDataCompleteHandler(deviceVM_InitDeviceDataCompleteEvent);
            deviceVM.LoadDeviceData(ipod);

            bool isConnect = false;
            if (ipod.DeviceInfo.IsIosDevice)
            {
                IPhone device = ipod.iPhoneObject;
                isConnect = device != null ? device.IsConnected : false;
            }
            else
                isConnect = ipod.IsConnected;
            // A disconnected device keeps its view model but gets no cached control.
            if (!isConnect)
                return;
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                DeviceControl deviceControl = new DeviceControl();
                deviceControl.DataContext = deviceVM;
                ProgramCaches.getInstence().DeviceVMObject = deviceVM;
                // Cache to caches pool container
                CacheControlManger.getInstence().AddContentControl(ControlViewEnum.DeviceView, deviceControl, deviceNo);
                if (BaseControl is NoConnectControl)
                    (BaseControl as NoConnectControl).CloseSwitchTimer();
                RadioNotification rnotification = RadioNotification.getInstence();
                // This broadcast also reaches this class's own tip window handler.
                rnotification.OnConnectAllDeviceEvent(MenuTabEnum.IOSDevice, deviceNo);

                int totalCount = 0;
                if (MenuIOSTabControlVM.DeviceCollection != null)
                {
                    totalCount = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                }
                if (totalCount == 1)
                {
                    if (CurrViewEnum == ControlViewEnum.DeviceView || CurrViewEnum == ControlViewEnum.NoConnectView)
                    {
                        MenuIOSTabControlVM.CurrSerialNumber = deviceNo;
                        BaseControl = deviceControl;
                    }
                }
            });
        }

        /// <summary>
        /// Runs when a device view model finishes loading. On success the finished serial leaves
        /// the queue and the last remaining queued device is loaded next; on failure the device is
        /// handled as disconnected. loadCount is reset first so a failed lookup leaves the gate
        /// open for the next finished load.
        /// </summary>
        private void deviceVM_InitDeviceDataCompleteEvent(string serialNo, bool isSuccess)
        {
            if (NoticeRestoreConnectionEvent != null)
            {
                ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Restore device connected.");
                if (ipod != null)
                {
                    NoticeRestoreConnectionEvent(ipod);
                }
            }

            loadCount = 0;
            if (connectList.ContainsKey(serialNo))
                connectList.Remove(serialNo);
            // Example: with A finished and B queued, A is removed, B is loaded and loadCount
            // becomes 1 again; with nothing queued, loadCount stays 0.
            if (isSuccess)
            {
                string key = connectList.Count > 0 ? connectList.Last().Value : null;
                if (!string.IsNullOrEmpty(key))
                {
                    ipod = CIPodManager.getInstence().GetCIPodByKey(key);
                    if (ipod == null)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Connect device error!");
                        return;
                    }

                    loadCount = 1;
                    LoadDeviceDataToMenuTab(ipod);
                    SwitchToDeviceControl(ipod);
                }
            }
            else
                DeviceDisconnectHanlder(serialNo);
        }

        //break down connect to ios device
        public void OnFailToConnect(string errMsg)
        {
            // Empty messages are ignored; otherwise a background thread waits for the main window
            // and shows the message only while the iOS-to-Android view is active.
            if (!string.IsNullOrEmpty(errMsg))
            {
                new Thread(new ThreadStart(delegate
                {
                    ProgramCaches programCaches = ProgramCaches.getInstence();
                    bool isWait = true;
                    // Polls once a second until the main window object exists, sleeping at least
                    // once even when it already exists; the loop ends early if the Application is
                    // gone.
                    while (isWait)
                    {
                        if (Application.Current == null)
                        {
                            isWait = false;
                            break;
                        }
                        Application.Current.Dispatcher.Invoke((Action)delegate()
                        {
                            if (programCaches.MainWindowObject != null)
                                isWait = false;
                        });

                        Thread.Sleep(1000);
                        if (!isWait) break;
                    }
                    if (CurrViewEnum == ControlViewEnum.MoveToAndroidView)
                    {
                        // The error text is treated as a resource key; an unknown key falls back
                        // to a generic failure message.
                        string tracMsg = LanguageResManager.GetResourceValue(errMsg);
                        if (!string.IsNullOrEmpty(tracMsg))
                        {
                            ToolsHelperView.OpenConfirmWindow(tracMsg, ButtonType.Ok, false);
                            // For this one key a help page from the resources is opened after the
                            // message.
                            if (errMsg == "Message_Ex_DriverVersionTooLow")
                                ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("calriVio_Faq_iTunes_Url"));
                        }
                        else
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_TranResult_UnknownFailed"), ButtonType.Ok, false);
                    }
                })) { Name = "ThreadOpenService" }.Start();
            }
        }

        /// <summary>
        /// Same wait as OnFailToConnect, then the message is queued asynchronously on the UI thread
        /// and only shown while the iOS-to-Android view is active.
        /// </summary>
        public void OnOpenServiceFaild(int rel)
        {
            new Thread(new ThreadStart(delegate
            {
                ProgramCaches programCaches = ProgramCaches.getInstence();
                bool isWait = true;
                while (isWait)
                {
                    if (Application.Current == null)
                    {
                        isWait = false;
                        break;
                    }
                    Application.Current.Dispatcher.Invoke((Action)delegate ()
                    {
                        if (programCaches.MainWindowObject != null)
                            isWait = false;
                    });

                    Thread.Sleep(1000);
                    if (!isWait) break;
                }
                if (Application.Current == null) return;
                Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                {
                    if (CurrViewEnum == ControlViewEnum.MoveToAndroidView)
                    {
                        string errMsg = string.Empty;

                        // The code -10 opens the system services console along with its own
                        // message; every other code gets the generic service failure message.
                        if (rel == -10)
                        {
                            errMsg = LanguageResManager.GetResourceValue("StartAppleService");
                            ToolsHelperView.OpenWebPage(@"C:\WINDOWS\system32\services.msc");
                        }
                        else
                            errMsg = LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_Failed");

                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            ToolsHelperView.OpenConfirmWindow(errMsg, ButtonType.Ok, false);
                        }
                    }
                });
            })) { Name = "ThreadOpenService" }.Start();
        }

        /// <summary>
        /// Blocks the connector's calling thread until the main window exists, then asks on the UI
        /// thread whether to continue; the answer goes back through isContinue. Outside the
        /// iOS-to-Android view the answer is false. A fixed 4.5 second pause follows before
        /// returning.
        /// </summary>
        private void OnIPhoneNeedInputPasscodeEvent(ref bool isContinue, IPhone iPhone)
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            bool isWait = true;
            while (isWait)
            {
                if (Application.Current == null)
                {
                    isWait = false;
                    break;
                }
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    if (programCaches.MainWindowObject != null)
                        isWait = false;
                });

                Thread.Sleep(1000);
                if (!isWait) break;
            }

            bool continueRel = false;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    //iPhone page open
                    if (CurrViewEnum == ControlViewEnum.MoveToAndroidView)
                    {
                        // When the device reports the passcode as already entered, the user is
                        // only told and the connection continues; otherwise the trust dialog
                        // decides.
                        if (iPhone.IsInputPass)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("common_id_33"), ButtonType.Ok, false);
                            continueRel = true;
                        }
                        else
                            continueRel = OpenTrustWindow();
                    }
                });
            }
            isContinue = continueRel;
            Thread.Sleep(4500);
        }

        /// <summary>
        /// Shows the trust prompt modally, centered on the main window when it exists, and returns
        /// the choice recorded by the prompt.
        /// </summary>
        private bool OpenTrustWindow()
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            TrustWindow trustWindow = new TrustWindow(true);

            TrustWindowViewModel twVM = new TrustWindowViewModel();
            trustWindow.DataContext = twVM;

            CommonLayeredWindow commonWindow = new CommonLayeredWindow(trustWindow);
            if (programCaches.MainWindowObject != null)
                commonWindow.Owner = programCaches.MainWindowObject;
            commonWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            commonWindow.ShowDialog();

            return trustWindow.IsContinue;
        }

        /// <summary>
        /// The connector passes the serial as the sender; nothing happens when no iOS menu tab or
        /// entries exist or the sender is not a string.
        /// </summary>
        public void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            if (sender == null || MenuIOSTabControlVM == null) return;
            if (MenuIOSTabControlVM.DeviceCollection == null || MenuIOSTabControlVM.DeviceCollection.Count == 0) return;
            if (sender is string)
                DeviceDisconnectHanlder(sender as string);
        }

        /// <summary>
        /// Tears a device down in a fixed order: notify subscribers, drop it from the queue and
        /// loaded list, wait 800 ms, broadcast the disconnect when the device view is active, close
        /// its dialogs, remove its menu entry, and finally raise the general disconnect and tab
        /// removal broadcasts.
        /// </summary>
        private void DeviceDisconnectHanlder(string serialNumber)
        {
            if (RemoveDeviceEvent != null)
                RemoveDeviceEvent(serialNumber);

            if (connectList != null && connectList.ContainsKey(serialNumber))
                connectList.Remove(serialNumber);
            ProgramCaches pCache = ProgramCaches.getInstence();
            if (pCache.LoadedDeviceList.Contains(serialNumber))
                pCache.LoadedDeviceList.Remove(serialNumber);
            Thread.Sleep(800);
            RadioNotification rn = RadioNotification.getInstence();

            if (CurrViewEnum == ControlViewEnum.DeviceView)
                rn.OnDisconnectDeviceEvent(serialNumber);

            RemoveDeviceDialog(serialNumber);
            try
            {
                // A failure while removing the menu entry is logged, and the closing broadcasts
                // still go out.
                DeviceDataViewModel ddvm = MenuIOSTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == serialNumber);
                if (ddvm != null)
                {
                    RemoveMenuTabDevice(ddvm, serialNumber);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Device disconnect exception:" + ex.Message);
            }
            rn.OnDisconnectAllDeviceEvent(MenuTabEnum.IOSDevice, serialNumber);
            rn.OnDisconnectRemoveTabEvent(serialNumber);
        }

        /// <summary>
        /// Removes a menu entry and, for iOS devices, its cached control, photo cache and device
        /// object, then decides which device or the not-connected view to show.
        /// </summary>
        public void RemoveMenuTabDevice(DeviceDataViewModel deviceDataVM, string serialNumber)
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            // Counted before removal, so a value above 1 means another device of the same type
            // remains; two iOS devices with the selected one removed give 2, and the other is
            // switched in.
            int deviceCount = 0;
            if (deviceDataVM.MenuTypeEnum == MenuTabEnum.AndroidDevice)
            {
                deviceCount = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count();
            }
            else if (deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                deviceCount = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
            MenuIOSTabControlVM.RemoveDeviceDataViewModel(serialNumber);
            CacheControlManger controlManger = CacheControlManger.getInstence();
            if (deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
            {
                // remove pool container device control
                controlManger.RemoverControl(ControlViewEnum.DeviceView, serialNumber);
                //Remove the iPhone Photos cache data.
                PhotoManage.getInstence().RemovePhotoDataCaches(serialNumber);
                CIPodManager.getInstence().DestoryCIPodByKey(serialNumber);
                // A selected device lost during a transfer is remembered for restore and the
                // method returns here, leaving the view and the multi-device mark as they are.
                if (programCaches.IsTransfering && deviceDataVM.SelectDevice)
                {
                    restoreDisconnectSeriaNum = serialNumber;
                    if (deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice && deviceDataVM.DeviceTypeVisual == Visibility.Visible)
                        isFirstIOSDevice = true;
                    return;
                }
                bool isNoIOSDevice = false;
                if (deviceDataVM.SelectDevice == true)
                {
                    IsIOSDetailUI = false;
                    if (deviceCount > 1)
                    {
                        DeviceDataViewModel firstViewModel = null;
                        firstViewModel = MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).ToList().Find(d => d.DeviceIdentity != serialNumber);
                        if (firstViewModel != null)
                            MenuIOSTabControlVM.RemoveDeviceSwitchContent(firstViewModel);
                    }
                    else
                        isNoIOSDevice = true;
                }
                else
                {
                    // For an unselected device the view only changes when it was the last one of
                    // its type.
                    if (deviceCount > 1)
                        isNoIOSDevice = false;
                    else
                        isNoIOSDevice = true;
                }

                if (isNoIOSDevice)
                {
                    _deviceDataItemVM = null;
                    // Only the device view falls back to the cached not-connected control; other
                    // views keep their content.
                    if (CurrViewEnum == ControlViewEnum.DeviceView && deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        TopBorderThickness = new Thickness(0);
                        CurrViewEnum = ControlViewEnum.NoConnectView;
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                UserControl uControl = controlManger.GetContentControl(ControlViewEnum.NoConnectView, null);
                                if (uControl is NoConnectControl)
                                {
                                    NoConnectControl noConn = uControl as NoConnectControl;
                                    noConn.CloseSwitchTimer();
                                    BaseControl = noConn;
                                }
                            });
                        }
                    }
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke((Action)delegate ()
                        {
                            if (programCaches.MainWindowObject != null)
                                programCaches.MainWindowObject.helpBtn.Visibility = Visibility.Visible;
                        });
                    }

                    int count = MenuIOSTabControlVM.DeviceCollection.Count();
                }
            }

            // The multi-device mark is hidden once at most one entry remains.
            if (MenuIOSTabControlVM.DeviceCollection == null || MenuIOSTabControlVM.DeviceCollection.Count <= 1)
            {
                MultiDeviceMark = Visibility.Collapsed;
            }

        }

        public void OnNeedCreateXMLEvent(ref bool RunHelperExe)
        {
        }

        /// <summary>
        /// Removes all popup dialog.
        /// </summary>
        public void RemoveDeviceDialog(string serialNumber)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                if (mainWindow != null && mainWindow.OwnedWindows != null)
                {
                    // Every layered window owned by the main window is closed; other owned windows
                    // close only when their Tag text equals this serial.
                    for (int i = 0; i < mainWindow.OwnedWindows.Count; i++)
                    {
                        if (mainWindow.OwnedWindows[i] is CommonLayeredWindow)
                        {
                            (mainWindow.OwnedWindows[i] as CommonLayeredWindow).CloseLayerWindow();
                        }
                        else if (mainWindow.OwnedWindows[i] != null)
                        {
                            Window removeWind = mainWindow.OwnedWindows[i];
                            if (removeWind.Tag != null && removeWind.Tag.ToString() == serialNumber)
                                removeWind.Close();
                        }
                    }
                }


                
            });
        }
        /// <summary>
        /// Records the page name for tracking on every switch and sends an analytics event only for
        /// the three named views.
        /// </summary>
        private void SwitchAction(string sign)
        {
            string action1 = "";
            string evenLabel = "";
            string actionKey = "";
            if (sign == "MoveToAndroidView")
            {
                action1 = "Android Mover";
                evenLabel = "Switch";
                actionKey = "Android Mover";
            }
            else if (sign == "DownLoadView")
            {
                action1 = "Media Downloader";
                evenLabel = "Switch";
                actionKey = "Media Downloader";
            }
            else if (sign == "AndroidView")
            {
                action1 = "Device Manager";
                evenLabel = "Switch";
                actionKey = "Device Manager";
            }
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().SwitchCurrentPage = sign;
            if (!string.IsNullOrEmpty(action1))
            {
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(action1, evenLabel, actionKey);

            }

        }

        /// <summary>
        /// Switches the main content to the named view. Cached views are reused with header text
        /// set per view, first visits are built by InitFirstRadioBtClick, and the slide direction
        /// follows the view being left. The user view only opens the login and restores the
        /// previous view.
        /// </summary>
        public void SwitchContentControlView(string deviceEnum)
        {
            // Entering a view always re-enables the page buttons, which also re-enables the device
            // selector.
            if (!IsPageBtnEnable)
                IsPageBtnEnable = true;
            bool? isAniMoveToRight = null;
            ControlViewEnum currEnum = CurrViewEnum;
            ControlViewEnum lastEnum = CurrViewEnum;
            CacheControlManger manger = CacheControlManger.getInstence();
            // Enum.Parse throws for a name that is not a ControlViewEnum member.
            CurrViewEnum = (ControlViewEnum)Enum.Parse(typeof(ControlViewEnum), deviceEnum);
            UserControl contentControl = null;
            if (CurrViewEnum != lastEnum)
            {
                // Leaving AndroidView slides one way, leaving DownLoadView the other; leaving
                // MoveToAndroidView depends on the target. Any other source, or no change, leaves
                // the value null and skips the animation.
                switch (lastEnum)
                {
                    case ControlViewEnum.AndroidView:
                        isAniMoveToRight = false;
                        break;
                    case ControlViewEnum.MoveToAndroidView:
                        if (CurrViewEnum == ControlViewEnum.AndroidView)
                            isAniMoveToRight = true;
                        else
                            isAniMoveToRight = false;
                        break;
                    case ControlViewEnum.DownLoadView:
                        isAniMoveToRight = true;
                        break;
                }
            }
            // The download counter is hidden by default and only shown again for the download
            // view.
            DownloadDisplayCountVisibility = Visibility.Collapsed;
            if (manger.CheckInitControl(CurrViewEnum))
            {
                if (CurrViewEnum == ControlViewEnum.AndroidView)
                {
                    if (MenuTabControlVM != null)
                    {
                        int deviceCount = MenuTabControlVM.DeviceCollection.Count();
                        if (MenuTabControlVM.CheckExistAndroidDevice())
                            ConnectMessage = "";
                        else
                        {
                            selectDeviceNameKey = "MainWindow_id_10";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                        }
                    }
                    else
                    {
                        selectDeviceNameKey = "MainWindow_id_10";
                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_10");
                        SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                    }
                    SetSearchControlVisibility(false);
                    contentControl = manger.GetContentControl(CurrViewEnum, null);
                    if (contentControl is MoveToiOSControl)
                    {
                        MoveToiOSViewModel moveVM = (contentControl as MoveToiOSControl).DataContext as MoveToiOSViewModel;
                        // The mover is told true when no slide happens, that is, when re-entering
                        // the same view or coming from a view without a direction.
                        if (moveVM != null)
                        {
                            // 检测有Andriod设备,但它不是“马上连接手机”列表中的设备，将其显示为连接中。
                            moveVM.SwitchAndroidDeviceView(!isAniMoveToRight.HasValue);

                            // A suspended Android mover is resumed whenever its view is shown
                            // again.
                            if (moveVM.isSupend == true)
                                moveVM.isSupend = false;
                        }
                    }
                    if (contentControl != null && MenuTabControlVM != null)
                        MenuTabControlVM.SetCurrentAndriodDevice();
                }
                else if (CurrViewEnum == ControlViewEnum.MoveToAndroidView)
                {
                    // Sets the same Android header text as the Android view, but builds the
                    // iOS-to-Android control on demand if the cache has none yet.
                    if (MenuTabControlVM != null)
                    {
                        int deviceCount = MenuTabControlVM.DeviceCollection.Count();
                        if (MenuTabControlVM.CheckExistAndroidDevice())
                            ConnectMessage = "";
                        else
                        {
                            selectDeviceNameKey = "MainWindow_id_10";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                        }
                    }
                    else
                    {
                        selectDeviceNameKey = "MainWindow_id_10";
                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_10");
                        SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                    }
                    SetSearchControlVisibility(false);
                    contentControl = manger.GetContentControl(CurrViewEnum, null);
                    if (contentControl == null)
                    {
                        InitMoveToAndroidContent();
                        contentControl = manger.GetContentControl(CurrViewEnum, null);
                    }
                    if (contentControl != null && MenuTabControlVM != null)
                        MenuTabControlVM.SetCurrentAndriodDevice();
                }
                else
                {
                    // Other cached views refresh the device label first; the cloud view then
                    // overrides the header when no cloud account is listed.
                    InitTipsMessageForMenuTable();
                    if (CurrViewEnum == ControlViewEnum.iCloudView)
                    {
                        if (MenuTabControlVM != null)
                        {
                            if (MenuTabControlVM.DeviceCollection.Count() != 0)
                            {
                                ConnectMessage = "";
                                if (MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.iCloudAccount).Count() == 0)
                                {
                                    selectDeviceNameKey = "MainWindow_id_9";
                                    SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                                }
                            }
                            else
                            {
                                selectDeviceNameKey = "MainWindow_id_9";
                                ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_9");
                                SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                            }
                        }
                        else
                        {
                            selectDeviceNameKey = "MainWindow_id_9";
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_9");
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                        }
                    }
                    else if (CurrViewEnum == ControlViewEnum.DownLoadView)
                    {
                        DownloadDisplayCountVisibility = Visibility.Visible;
                    }
                    contentControl = manger.GetContentControl(CurrViewEnum, null);
                }
            }
            else
            {
                // First visit: the control is created and cached, and the language menu is
                // re-enabled.
                contentControl = InitFirstRadioBtClick();
                LanguageMenuEnabled = true;
            }

            // The user view never becomes the content; the previous view is restored and no
            // tracking event is sent.
            if (CurrViewEnum == ControlViewEnum.UMSView)
            {
                CurrViewEnum = currEnum;
                return;
            }
            if (contentControl != null)
            {
                // A bottom border is the default; the not-connected and device controls drop it,
                // and the Android mover keeps it only while its detail control is shown.
                TopBorderThickness = new Thickness(0, 0, 0, 1);
                if (contentControl is iTunesLibraryControl)
                {
                    SetSearchControlVisibility(true);
                    iTunesLibraryControl itLibControl = contentControl as iTunesLibraryControl;
                    if (itLibControl.DataContext is iTunesLibraryViewModel)
                    {
                        iTunesLibraryViewModel itLibVM = itLibControl.DataContext as iTunesLibraryViewModel;
                        if (itLibVM.IsDefualtView == Visibility.Collapsed && itLibVM.DefaultiTunesView != null)
                        {
                            itLibVM.InitiTunesData();
                        }
                    }
                }
                if (contentControl is NoConnectControl)
                {
                    TopBorderThickness = new Thickness(0);
                }
                else if (contentControl is DeviceControl)
                {
                    TopBorderThickness = new Thickness(0);
                }
                else if(contentControl is MoveToiOSControl)
                {
                    MoveToiOSViewModel moveVM = (contentControl as MoveToiOSControl).DataContext as MoveToiOSViewModel;
                    if (moveVM != null) {
                        if (moveVM.CurrControl is ARDetailBaseControl)
                        {
                            TopBorderThickness = new Thickness(0, 0, 0, 1);
                        }
                        else
                        {
                            TopBorderThickness = new Thickness(0);
                        }
                    }
                }
                // Any control other than the detail manager resets the buy and help buttons.
                if (!(contentControl is DetailManagerControl))
                    SetSearchControlVisibility(false);
                else
                {
                    DetailManagerControl detaliMagager = contentControl as DetailManagerControl;
                    if (detaliMagager.DataContext is DetailControlViewModel)
                    {
                        DetailControlViewModel detailControlVM = detaliMagager.DataContext as DetailControlViewModel;
                    }
                }
                // The slide runs before BaseControl changes, only when a direction was chosen and
                // the main window exists.
                if (isAniMoveToRight.HasValue)
                    ProgramCaches.getInstence().MainWindowObject?.AnimationContentSlider(isAniMoveToRight.Value);

                BaseControl = contentControl;
            }

            SwitchAction(deviceEnum);

        }
        /// <summary>
        /// Builds the control for a view's first visit and caches it: the iTunes view gets a
        /// download control when iTunes is not installed and the library control otherwise, buy and
        /// download views get their controls, and the user view opens the login window and returns
        /// null. Then the device label is set for the view.
        /// </summary>
        private UserControl InitFirstRadioBtClick()
        {
            UserControl tempUserControl = null;
            CacheControlManger controlMger = CacheControlManger.getInstence();
            switch (CurrViewEnum)
            {
                case ControlViewEnum.iTunesView:
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsInstallITunes)
                    {
                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_5");
                        iTunesDownLoadControl iTDown = new iTunesDownLoadControl();
                        iTunesDownloadViewModel itDownVM = new iTunesDownloadViewModel();
                        iTDown.DataContext = itDownVM;
                        // Cache to caches pool container
                        controlMger.AddContentControl(this.CurrViewEnum, iTDown, null);
                        tempUserControl = iTDown;
                    }
                    else
                    {

                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_5");
                        iTunesLibraryControl iTLibrary = new iTunesLibraryControl();
                        // The shared library view model is created once and reused;
                        // FirstTimeLoading runs on each build.
                        if (_itunesLibraryVM == null)
                            _itunesLibraryVM = new iTunesLibraryViewModel();
                        iTLibrary.DataContext = _itunesLibraryVM;
                        _itunesLibraryVM.FirstTimeLoading();
                        // Cache to caches pool container
                        controlMger.AddContentControl(this.CurrViewEnum, iTLibrary, null);
                        ProgramCaches.getInstence().ITunesLibObject = iTLibrary;
                        tempUserControl = iTLibrary;
                    }
                    break;

                case ControlViewEnum.BuyView:
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_8");
                    BuyControl bControl = new BuyControl();
                    // Cache to caches pool container
                    controlMger.AddContentControl(this.CurrViewEnum, bControl, null);
                    tempUserControl = bControl;
                    break;

                case ControlViewEnum.DownLoadView:
                    DownloadDisplayCountVisibility = Visibility.Visible;
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_download_id");
                    AnalyzeMediaControl dlControl = new AnalyzeMediaControl();
                    AnalyzeMediaViewModel mediaVM = new AnalyzeMediaViewModel(dlControl);
                    dlControl.DataContext = mediaVM;
                    controlMger.AddContentControl(this.CurrViewEnum, dlControl, null);
                    tempUserControl = dlControl;
                    break;
                // Usage is recorded for sign-in before opening the login and reset afterwards; no
                // control is created.
                case ControlViewEnum.UMSView:
                    UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMSSignInView);
                    CalriVioUserInfo.OpenLoginWindow();
                    UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.NotSet);
                    break;

            }

            switch (CurrViewEnum)
            {
                case ControlViewEnum.iCloudView:
                    selectDeviceNameKey = "MainWindow_id_9";
                    SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                    break;
                case ControlViewEnum.iTunesView:
                case ControlViewEnum.BackupView:
                case ControlViewEnum.DownLoadView:
                case ControlViewEnum.BuyView:
                case ControlViewEnum.SkinManageView:
                    if (MenuTabControlVM != null && MenuTabControlVM.DeviceCollection != null)
                    {
                        // Without a running Application the built control is still returned, only
                        // the label update is skipped.
                        if (Application.Current == null) return tempUserControl;
                        Application.Current.Dispatcher.Invoke((Action)delegate ()
                        {
                            // The label shows the selected iOS device listed in MenuTabControlVM;
                            // if none is selected, the label is left as it was.
                            var ddvm = MenuTabControlVM.DeviceCollection.ToList().Find(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice && d.SelectDevice == true);
                            if (ddvm != null)
                            {
                                if (ddvm != null)
                                {
                                    selectDeviceNameKey = string.Empty;
                                    SelDeviceName = ddvm.DeviceName;
                                    boxIconPathKey = "MainWindowDeviceico_Android";
                                    BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_Android")));
                                }
                                else
                                {
                                    selectDeviceNameKey = "MainWindow_id_3";
                                    SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                                    boxIconPathKey = "MainWindowDeviceico_noconnect";
                                    BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));
                                }
                            }
                        });
                    }
                    break;
            }
            return tempUserControl;
        }

        /// <summary>
        /// Sets the device label and icon for the current view: listing views show the selected
        /// Android device or the not-connected label, the cloud view shows its prompt, and device
        /// or detail views fall back to the not-connected label only when no device exists.
        /// </summary>
        private void InitTipsMessageForMenuTable()
        {
            switch (CurrViewEnum)
            {
                case ControlViewEnum.iTunesView:
                case ControlViewEnum.BackupView:
                case ControlViewEnum.DownLoadView:
                case ControlViewEnum.BuyView:
                case ControlViewEnum.SkinManageView:
                    if (MenuTabControlVM != null)
                    {
                        var ddvm = MenuTabControlVM.DeviceCollection.ToList().Find(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice && d.SelectDevice == true);
                        if (ddvm != null)
                        {
                            selectDeviceNameKey = string.Empty;
                            SelDeviceName = ddvm.DeviceName;
                            if (Application.Current == null) return;
                            Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                boxIconPathKey = "MainWindowDeviceico_Android";
                                BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_Android")));
                            });
                        }
                        else
                        {
                            selectDeviceNameKey = "MainWindow_id_3";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                            if (Application.Current == null) return;
                            Application.Current.Dispatcher.Invoke((Action)delegate ()
                            {
                                boxIconPathKey = "MainWindowDeviceico_noconnect";
                                BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));

                            });

                        }

                    }
                    else
                    {
                        selectDeviceNameKey = "MainWindow_id_3";
                        SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                        if (Application.Current == null) return;
                        Application.Current.Dispatcher.Invoke((Action)delegate ()
                        {
                            boxIconPathKey = "MainWindowDeviceico_noconnect";
                            BoxIconPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindowDeviceico_noconnect")));
                        });

                    }
                    break;
                case ControlViewEnum.iCloudView:
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_9");
                    // The cloud prompt replaces the device name only while the device selector is
                    // disabled.
                    if (!SelDeviceEnabled)
                    {
                        selectDeviceNameKey = "MainWindow_id_9";
                        SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_9");
                    }
                    break;
                case ControlViewEnum.NoConnectView:
                    selectDeviceNameKey = "MainWindow_id_3";
                    SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                    break;
                case ControlViewEnum.BackupDetailView:
                case ControlViewEnum.iCloudBackupView:
                case ControlViewEnum.iCloudDetailView:
                case ControlViewEnum.iCloudDriveView:
                case ControlViewEnum.DeviceView:
                default:
                    if (MenuTabControlVM == null || !MenuTabControlVM.CheckExistDevice())
                    {
                        selectDeviceNameKey = "MainWindow_id_3";
                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                        SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                    }
                    // Device and detail views also clear the current serial so no device is marked
                    // as current.
                    if (MenuTabControlVM != null)
                    {
                        MenuTabControlVM.CurrSerialNumber = "";
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns to a view without animation or tracking. Cached views get their header text; the
        /// device view shows the control of the current iOS serial. When not cached, only the
        /// download and buy views are built; any other view keeps the current content.
        /// </summary>
        public void ReturnContentControlView(ControlViewEnum reViewEnum)
        {
            CurrViewEnum = reViewEnum;
            UserControl contentControl = null;
            CacheControlManger manger = CacheControlManger.getInstence();
            MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (manger.CheckInitControl(reViewEnum))
            {
                if (CurrViewEnum == ControlViewEnum.DeviceView)
                {
                    ConnectMessage = "";
                    if (MenuTabControlVM != null)
                    {
                        // If no control is cached for that serial, the selection is not changed
                        // and BaseControl stays as it is.
                        string serialNo = MenuTabControlVM.GetCurrIOSDeviceSerialNumber();
                        contentControl = manger.GetContentControl(CurrViewEnum, serialNo);
                        if (contentControl != null)
                        {
                            MenuTabControlVM.SetCurrentSelectedDevice(serialNo);
                        }
                    }
                }
                else if (CurrViewEnum == ControlViewEnum.AndroidView)
                {
                    if (MenuTabControlVM != null)
                    {
                        int deviceCount = MenuTabControlVM.DeviceCollection.Count();
                        // With an Android device the header clears; with other devices only, the
                        // label falls back to the not-connected text; with none the message shows
                        // it.
                        if (MenuTabControlVM.CheckExistAndroidDevice())
                            ConnectMessage = "";
                        else if (deviceCount != 0)
                        {
                            ConnectMessage = "";
                            selectDeviceNameKey = "MainWindow_id_3";
                            SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_3");
                        }
                        else
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                    }
                    else
                        ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                    SetSearchControlVisibility(false);
                    contentControl = manger.GetContentControl(CurrViewEnum, null);
                    if (contentControl != null && MenuTabControlVM != null)
                    {
                        MenuTabControlVM.SetCurrentAndriodDevice();
                    }
                }
                else
                {
                    // The language menu is enabled by default and only the iTunes view disables
                    // it.
                    LanguageMenuEnabled = true;
                    switch (reViewEnum)
                    {
                        case ControlViewEnum.iTunesView:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_5");
                            SetSearchControlVisibility(true);
                            LanguageMenuEnabled = false;
                            break;
                        case ControlViewEnum.iCloudView:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_6");
                            break;
                        case ControlViewEnum.BackupView:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_7");
                            break;
                        case ControlViewEnum.BuyView:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_8");
                            break;
                        case ControlViewEnum.DownLoadView:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_download_id");
                            break;
                        default:
                            ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_3");
                            break;
                    }

                    contentControl = manger.GetContentControl(reViewEnum, null);
                }
            }
            else
            {
                if (reViewEnum == ControlViewEnum.DownLoadView)
                {
                    DownloadDisplayCountVisibility = Visibility.Visible;
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_download_id");
                    AnalyzeMediaControl dlControl = new AnalyzeMediaControl();
                    AnalyzeMediaViewModel mediaVM = new AnalyzeMediaViewModel(dlControl);
                    dlControl.DataContext = mediaVM;
                    manger.AddContentControl(this.CurrViewEnum, dlControl, null);
                    contentControl = dlControl;

                }
                else if (reViewEnum == ControlViewEnum.BuyView)
                {
                    ConnectMessage = LanguageResManager.GetResourceValue("MainWindow_id_8");
                    BuyControl bControl = new BuyControl();
                    // Cache to caches pool container
                    manger.AddContentControl(reViewEnum, bControl, null);
                    contentControl = bControl;
                }
                LanguageMenuEnabled = true;
            }

            if (contentControl != null)
            {
                SetSearchControlVisibility(false);
                BaseControl = contentControl;
            }

        }

        public void SwitchDetailMainControlView(MenuItemModel menuItemModel)
        {
            string serialNo = menuItemModel.SerialNo;
            CacheControlManger manger = CacheControlManger.getInstence();
            // When BaseControl already shows a DeviceControl while the view is still marked
            // not-connected, the view is advanced to DeviceView so the cache lookup uses the
            // device entry.
            if (CurrViewEnum == ControlViewEnum.NoConnectView)
            {
                if (BaseControl is DeviceControl)
                    CurrViewEnum = ControlViewEnum.DeviceView;
            }
            UserControl contentControl = manger.GetContentControl(CurrViewEnum, serialNo);
            DetailManagerControl detailManagerControl = null;
            if (contentControl != null && contentControl.DataContext is DeviceViewModel)
            {
                detailManagerControl = (contentControl.DataContext as DeviceViewModel).DetailControlBase;
            }
            if (detailManagerControl == null) return;
            var detailVM = detailManagerControl.DataContext;
        }

        /// <summary>
        /// Gets the device detail manage view model.
        /// </summary>
        /// <returns>The device detail manage view model.</returns>
        /// <param name="ipod">Ipod.</param>
        public DetailControlViewModel GetDeviceDetailManageViewModel(SyncLibrary.IPod ipod)
        {
            string serialNo = string.Empty;
            // iOS devices are looked up by serial only; other devices fall back to their drive
            // letter when no control is cached under the serial.
            if (ipod.DeviceInfo.IsIosDevice)
            {
                serialNo = ipod.DeviceInfo.SerialNumber;
                return CommonGetDeviceDetailVM(serialNo);
            }
            else
            {
                serialNo = ipod.DeviceInfo.SerialNumber;
                DetailControlViewModel detailContorlVM = CommonGetDeviceDetailVM(serialNo);
                if (detailContorlVM == null)
                {
                    serialNo = ipod.FileSystem.DriveLetter;
                    detailContorlVM = CommonGetDeviceDetailVM(serialNo);
                }
                return detailContorlVM;
            }


        }

        /// <summary>
        /// Gets the device detail manage view model.
        /// </summary>
        /// <returns>The device detail manage view model.</returns>
        /// <param name="serialNo">Serial no.</param>
        public DetailControlViewModel GetDeviceDetailManageViewModel(string serialNo)
        {
            return CommonGetDeviceDetailVM(serialNo);
        }

        /// <summary>
        /// get  current iosdevice DataManageViewModel
        /// </summary>
        /// <returns>The application device detail V.</returns>
        /// <param name="serialNo">Serial no.</param>
        public DetailControlViewModel GetApplicationDeviceDetailVM(string serialNo)
        {
            // Unlike the other lookups this uses the current view as the cache key and reads
            // DataContext on the calling thread, so it finds a device's detail model only while
            // the device view is current.
            UserControl deviceControl = CacheControlManger.getInstence().GetContentControl(this.CurrViewEnum, serialNo);
            DetailManagerControl detailControl = null;
            DetailControlViewModel detailControlVM = null;
            if (deviceControl != null && deviceControl.DataContext is DeviceViewModel)
            {
                detailControl = (deviceControl.DataContext as DeviceViewModel).DetailControlBase;
            }
            if (detailControl != null)
            {
                if (detailControl.DataContext != null)
                {
                    detailControlVM = detailControl.DataContext as DetailControlViewModel;
                }
            }
            return detailControlVM;
        }

        /// <summary>
        /// Reads the cached device control's detail view model on the UI thread, because
        /// DataContext belongs to the UI thread; returns null when the Application is gone or any
        /// link in the chain is missing.
        /// </summary>
        private DetailControlViewModel CommonGetDeviceDetailVM(string serialNo)
        {
            CacheControlManger manger = CacheControlManger.getInstence();
            UserControl deviceControl = manger.GetContentControl(ControlViewEnum.DeviceView, serialNo);
            DetailManagerControl detailControl = null;
            DetailControlViewModel detailControlVM = null;
            if (Application.Current == null) return null;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                if (deviceControl != null)
                {
                    DeviceViewModel devicevm = deviceControl.DataContext as DeviceViewModel;
                    if (deviceControl.DataContext is DeviceViewModel)
                    {
                        detailControl = (deviceControl.DataContext as DeviceViewModel).DetailControlBase;
                    }
                }
                if (detailControl != null)
                {
                    if (detailControl.DataContext != null)
                    {
                        detailControlVM = detailControl.DataContext as DetailControlViewModel;
                    }
                }
            });
            return detailControlVM;
        }

        public ARDetailBaseControlViewModel GetAndroidDetailManageViewModel(string seriaNumber)
        {
            return CommonGetAndroidDeviceDetailVM(seriaNumber);
        }

        private ARDetailBaseControlViewModel CommonGetAndroidDeviceDetailVM(string seriaNumber)
        {
            CacheControlManger manger = CacheControlManger.getInstence();
            // Android controls are cached under AndroidDeviceView by serial; their DataContext is
            // either a device view model carrying the detail model or the detail model itself, and
            // both shapes are handled.
            UserControl deviceControl = manger.GetContentControl(ControlViewEnum.AndroidDeviceView, seriaNumber);
            ARDetailBaseControlViewModel detailControlVM = null;
            if (Application.Current == null) return null;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                if (deviceControl != null)
                {
                    AndroidDeviceViewModel androidDevice;
                    if ((androidDevice = deviceControl.DataContext as AndroidDeviceViewModel) != null)
                    {
                        if (androidDevice != null && androidDevice.arDetailBaseVM != null)
                            detailControlVM = androidDevice.arDetailBaseVM;
                    }
                    else
                    {
                        ARDetailBaseControlViewModel vm;
                        if ((vm = deviceControl.DataContext as ARDetailBaseControlViewModel) != null)
                        {
                            detailControlVM = vm;
                        }
                    }
                }
            });
            return detailControlVM;
        }

        /// <summary>
        /// Searchs the scan data.
        /// </summary>
        /// <param name="searchData">Search data.</param>
        public void SearchScanData(string searchData)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                // In the detail manager the text is only stored as the last search on its data
                // view model; in the Android mover it is passed on to start a search.
                if (BaseControl is DetailManagerControl)
                {
                    DetailControlViewModel detailControlVM = (BaseControl as DetailManagerControl).DataContext as DetailControlViewModel;
                    if (detailControlVM != null)
                    {
                        DetailManagerBase detailManage = detailControlVM.DetailBaseControl.DataContext as DetailManagerBase;
                        if (detailManage != null)
                        {
                            detailManage.lastSearchData = searchData;
                        }
                    }
                }
                else if (BaseControl is MoveToiOSControl)
                {
                    MoveToiOSControl uiAndroidControl = BaseControl as MoveToiOSControl;
                    if (uiAndroidControl.DataContext is MoveToiOSViewModel)
                    {
                        (uiAndroidControl.DataContext as MoveToiOSViewModel).SearchData(searchData);
                    }
                }
            });
        }

        /// <summary>
        /// Switchs the down load data page.
        /// Get and reset media from switch downloadload
        /// </summary>
        public void SwitchDownLoadDataPage()
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                // Only acts while the media analysis control is shown.
                if (BaseControl is AnalyzeMediaControl)
                {
                    AnalyzeMediaControl analyzeMediaControl = BaseControl as AnalyzeMediaControl;
                    if (analyzeMediaControl != null)
                        analyzeMediaControl.StartSwitchToDownLoadPanelView();
                }
            });
        }

        /// <summary>
        /// Sets the search control visibility.
        /// </summary>
        /// <param name="isView">If set to <c>true</c> is view.</param>
        public void SetSearchControlVisibility(bool isView)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                MainWindow main = ProgramCaches.getInstence().MainWindowObject;
                // Only acts when hiding: the buy button shows unless the software is registered,
                // and the help button shows except in the download view. Passing true changes
                // nothing.
                if (main != null && !isView)
                {
                    main.BuyBtn.Visibility = ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister ? Visibility.Collapsed : Visibility.Visible;
                    if (CurrViewEnum != ControlViewEnum.DownLoadView)
                        main.helpBtn.Visibility = Visibility.Visible;
                }

            });
        }

        /// <summary>
        /// Closes the menu.
        /// </summary>
        public void CloseMenu()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    MainWindow mainUI = ProgramCaches.getInstence().MainWindowObject;
                    if (mainUI != null)
                        mainUI.ClosePopupOperateMenu();
                });
            }
        }

        /// <summary>
        /// Gets the ios device.
        /// </summary>
        /// <returns>The ios device.</returns>
        public List<DeviceDataViewModel> getIOSDevice()
        {
            // Reads the main view model from ProgramCaches, not this instance; returns null when
            // it or its iOS menu tab is missing, else a list of real iOS entries, possibly empty.
            var mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM == null) return null;
            if (mainVM.MenuIOSTabControlVM == null) return null;
            List<DeviceDataViewModel> iosDevices = new List<DeviceDataViewModel>();
            var vm = mainVM.MenuIOSTabControlVM.DeviceCollection.Where(c => c.MenuTypeEnum == MenuTabEnum.IOSDevice);
            if (vm == null) return null;
            if (vm.Count() > 0)
            {
                foreach (var d in vm)
                {
                    // Entries without a device object or whose device is not iOS are skipped; each
                    // returned entry is unselected as a side effect.
                    if (d._ipod != null && d._ipod.DeviceInfo.IsIosDevice)
                    {
                        d.IsSelected = false;
                        iosDevices.Add(d);
                    }
                }
            }

            return iosDevices;
        }

        /// <summary>
        /// Sets the top title.
        /// </summary>
        /// <param name="title">Title.</param>
        public void SetTopTitle(string title)
        {
            // The title is stored as a resource key and translated on read.
            CurrentTransferContent = title;
        }

        /// <summary>
        /// Sets the transfer control state.
        /// </summary>
        /// <param name="isTransfering">If set to <c>true</c> is transfering.</param>
        public void SetTransferControlState(bool isTransfering)
        {
            // One flag drives four controls: starting a transfer disables page buttons, skin and
            // language menus and clears the completion flag; ending it reverses all four.
            IsPageBtnEnable = !isTransfering;
            IsSkinMenuEnabled = !isTransfering;
            IsTransferComplete = !isTransfering;
            LanguageMenuEnabled = !isTransfering;
        }    
    }

}
