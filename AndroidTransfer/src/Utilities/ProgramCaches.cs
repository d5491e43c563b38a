/*
 * Holds process-wide application state in one shared object: status flags, messages, and
 * references to the main window, controls and view models that other code sets and reads.
 * getInstence creates that object lazily, and a few static members live beside it. ClosePopups and
 * SetVisibility run their work on the WPF dispatcher with a synchronous Invoke, so callers on
 * worker threads wait until the UI thread has done it. iCloud login view models are kept in a
 * dictionary keyed by account name, with helpers to add, look up, check and remove entries. The
 * class raises no change notifications.
 */
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using SyncLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Utilities
{
    public class ProgramCaches
    {
        #region singleton

        /// <summary>
        /// Set on the first getInstence call. The constructor is public, so other instances can
        /// still be created, and they do not share this state.
        /// </summary>
        private static ProgramCaches _instence = null;

        public static ProgramCaches getInstence()
        {
            if (_instence == null)
            {
                _instence = new ProgramCaches();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }




        private int _transferType = 1;
        public int TransferType
        {
            get { return _transferType; }
            set { _transferType = value; }
        }

        //for AirSync
        private bool _isAirSyncing = false;
        public bool IsAirSyncing
        {
            get { return _isAirSyncing; }
            set
            {
                _isAirSyncing = value;
            }
        }

        private bool _isTransferComplete = false;
        public bool IsTransferComplete
        {
            get { return _isTransferComplete; }
            set
            {
                _isTransferComplete = value;
                // Setting true dereferences AndroidWindowVM, so that view model must be assigned
                // first; it then enables the back button. Setting false leaves IsBackEnable as it
                // was.
                if (_isTransferComplete)
                {
                    AndroidWindowVM.IsBackEnable = true;
                }
            }
        }

        private List<string> _loadedDeviceList = new List<string>();
        /// <summary>
        /// The setter replaces the list reference, so code holding the old list no longer sees
        /// changes made through this property.
        /// </summary>
        public List<string> LoadedDeviceList
        {
            get { return _loadedDeviceList; }
            set { _loadedDeviceList = value; }
        }

        private bool _install64Driver = false;
        public bool Install64Driver
        {
            get { return _install64Driver; }
            set { _install64Driver = value; }
        }

        private bool _firstStartup = true;
        public bool FirstStartup
        {
            get { return _firstStartup; }
            set { _firstStartup = value; }
        }

        private bool _firstload = true;
        public bool FirstLoad
        {
            get { return _firstload; }
            set { _firstload = value; }
        }

        private bool _isAllToContentDevice;
        public bool IsAllToContentDevice
        {
            get { return _isAllToContentDevice; }
            set { _isAllToContentDevice = value; }
        }

        private int _animationSeed;
        public int AnimationSeed
        {
            set { this._animationSeed = value; }
            get { return _animationSeed; }
        }

        /// <summary>
        /// Holds IntPtr.Zero until a caller stores a handle.
        /// </summary>
        private IntPtr _windowIntPtr = IntPtr.Zero;
        public IntPtr WindowIntPtr
        {
            get { return _windowIntPtr; }
            set { _windowIntPtr = value; }
        }

        private bool _isDfuError = false;
        public bool IsDfuError
        {
            get { return _isDfuError; }
            set { _isDfuError = value; }
        }

        private bool _noiTunesDrivers = false;
        public bool NoiTunesDrivers
        {
            get { return _noiTunesDrivers; }
            set { _noiTunesDrivers = value; }
        }

        private bool _isSupportiTunes = false;
        public bool IsSupportiTunes
        {
            get { return _isSupportiTunes; }
            set { this._isSupportiTunes = value; }
        }

        private bool _isUpdateMsg = false;
        public bool IsUpdateMsg
        {
            get { return _isUpdateMsg; }
            set { this._isUpdateMsg = value; }
        }

        private bool _reInstal;
        public bool ReInstal
        {
            set { _reInstal = value; }
            get { return _reInstal; }
        }

        private bool _reInstaliTunes;
        public bool ReInstaliTunes
        {
            get { return _reInstaliTunes; }
            set { _reInstaliTunes = value; }
        }

        private bool _isDownFull = false;
        public bool IsDownFull
        {
            get { return _isDownFull; }
            set { _isDownFull = value; }
        }

        private bool _isUnkownError = false;
        public bool IsUnkownError
        {
            get { return _isUnkownError; }
            set { _isUnkownError = value; }
        }

        private bool _isSupportDevice = false;
        public bool IsSupportDevice
        {
            get { return _isSupportDevice; }
            set { this._isSupportDevice = value; }
        }

        private string _supportMessage = "";
        public string SupportMessage
        {
            get { return _supportMessage; }
            set { _supportMessage = value; }
        }

        private bool _isInputPassWord = false;
        public bool IsInputPassWord
        {
            get { return _isInputPassWord; }
            set { _isInputPassWord = value; }
        }

        private bool _isConnectFailed = false;
        public bool IsConnectFailed
        {
            get { return _isConnectFailed; }
            set { _isConnectFailed = value; }
        }

        private string _loadedMsg = "";
        public string LoadedMsg
        {
            get { return this._loadedMsg; }
            set { this._loadedMsg = value; }
        }

        private bool _isTransfering;
        public bool IsTransfering
        {
            set { this._isTransfering = value; }
            get { return this._isTransfering; }
        }

        private bool _isAirBackupEnable = true;
        public bool IsAirBackupEnable
        {
            get { return _isAirBackupEnable; }
            set { _isAirBackupEnable = value; }
        }

        private bool _isCloneAndroidDevice = false;
        public bool IsCloneAndroidDevice
        {
            get { return _isCloneAndroidDevice; }
            set { _isCloneAndroidDevice = value; }
        }

        private bool _isCDBDamaged;
        public bool IsCDBDamaged
        {
            get { return _isCDBDamaged; }
            set { _isCDBDamaged = value; }
        }

        private string _damagedTips = "";
        public string DamagedTips
        {
            get { return _damagedTips; }
            set { _damagedTips = value; }
        }

        private string _moverActivityURL;
        public string MoverActivityURL
        {
            get { return _moverActivityURL; }
            set { _moverActivityURL = value; }
        }

        private MainWindow _mainWindowObject;
        public MainWindow MainWindowObject
        {
            get { return _mainWindowObject; }
            set { _mainWindowObject = value; }
        }

        private DeviceControl _deviceControlObject;
        public DeviceControl DeviceControlObject
        {
            get { return _deviceControlObject; }
            set { _deviceControlObject = value; }
        }

        private DeviceViewModel _deviceVMObject;
        public DeviceViewModel DeviceVMObject
        {
            get { return _deviceVMObject; }
            set { _deviceVMObject = value; }
        }

        private HomeMainViewModel _mainWindowVM;
        public HomeMainViewModel MainWindowVM
        {
            get { return _mainWindowVM; }
            set { _mainWindowVM = value; }
        }

        private MoveToiOSViewModel _androidWindowVM;
        /// <summary>
        /// Same type as MoveToiOSVM but a separate field; setting one does not set the other, and
        /// IsTransferComplete uses only this one.
        /// </summary>
        public MoveToiOSViewModel AndroidWindowVM
        {
            get { return _androidWindowVM; }
            set { _androidWindowVM = value; }
        }

        //for button status

        public DetailControlViewModel detailContorlVM { get; set; }

        private MoveToiOSViewModel _moveToiOSVM;
        public MoveToiOSViewModel MoveToiOSVM
        {
            get { return _moveToiOSVM; }
            set { _moveToiOSVM = value; }
        }

        /// <summary>
        /// Returns null while the main view model or its MenuTabControlVM is unset; otherwise
        /// MenuTabControlVM does the lookup.
        /// </summary>
        public IPod GetCurrSelDeviceIPod()
        {
            if (this.MainWindowVM == null)
            {
                return null;
            }
            if (MainWindowVM.MenuTabControlVM == null)
            {
                return null;
            }
            return MainWindowVM.MenuTabControlVM.GetCurrDeviceIPod();
        }

        private AndroidFileManagerControl _fileManagerControl;
        public AndroidFileManagerControl FileManagerControl
        {
            get { return _fileManagerControl; }
            set { _fileManagerControl = value; }
        }

        private iTunesLibraryControl _iTunesLibObject;
        public iTunesLibraryControl ITunesLibObject
        {
            get { return _iTunesLibObject; }
            set { _iTunesLibObject = value; }
        }

        /// <summary>
        /// Code outside this assembly can read this value but cannot set it.
        /// </summary>
        public bool OpenActivationView { get; internal set; } = false;

        /// <summary>
        /// close popup window
        /// </summary>
        public void ClosePopups()
        {
            // Does nothing when no WPF Application exists. Invoke waits for the UI thread, and
            // MainWindowObject is read inside the lambda on that thread.
            if (Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (MainWindowObject != null)
                    {
                        MainWindowObject.ClosePopupOperateMenu();
                    }
                });
            }
        }

        /// <summary>
        /// set the buy and help buttons visible when the search control is hidden
        /// </summary>
        /// <param name="isShow"></param>
        public void SetSeachControlVisibility(bool isShow)
        {
            if (this.MainWindowObject != null)
            {
                // Only hiding changes anything; showing leaves both buttons as they are. When
                // hidden, the buy button is collapsed for registered software and shown otherwise,
                // and help is shown.
                if (!isShow)
                {
                    this.MainWindowObject.BuyBtn.Visibility = ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister ? Visibility.Collapsed : Visibility.Visible;
                    this.MainWindowObject.helpBtn.Visibility = Visibility.Visible;
                }
            }
        }

        public void SetSearchControlText(string searchData)
        {
        }

        /// <summary>
        /// Scrolls the ScrollViewer that UITools.FindVisualChild returns for the list to the top or
        /// bottom; if none is returned, nothing moves. It touches WPF controls without the
        /// dispatcher, so call it on the UI thread.
        /// </summary>
        public void SetListViewVoffset(ListView listView, bool isToTop)
        {
            var scr = UITools.FindVisualChild<ScrollViewer>(listView);
            if (scr != null)
            {
                if (isToTop)
                {
                    scr.ScrollToHome();
                }
                else
                {
                    scr.ScrollToEnd();
                }
            }
        }





        /// <summary>
        /// Creates a new settings window and view model on each call and passes them, with tag, to
        /// ToolsHelperView.OpenTipsWindow. It does not use the dispatcher, so call it on the UI
        /// thread.
        /// </summary>
        public void OpenSettingWindow(string tag)
        {
            var windowView = new View.WindowView.Setting.SettingWindow();
            var windowViewModel = new SettingViewModel();
            windowView.DataContext = windowViewModel;
            ToolsHelperView.OpenTipsWindow(windowView, tag);
        }

        #endregion

        //is discount view
        private bool _isDiscountView;

        /// <summary>
        /// The getter forces this static flag to false once ProgramValidTools reports no free items
        /// or no free days, for example FreeItems 3 with FreeDays 0. The setter can set it true
        /// again, but each read checks again and clears it while either count is zero or below.
        /// </summary>
        public static bool IsShowFirstSatrt
        {
            get
            {
                if (ProgramValidTools.getInstance().FreeItems <= 0 || ProgramValidTools.getInstance().FreeDays <= 0)
                {
                    isShowFirstSatrt = false;
                }
                return isShowFirstSatrt;
            }
            set
            {
                isShowFirstSatrt = value;
            }
        }

        public bool IsDiscountView
        {
            get { return _isDiscountView; }
            set { _isDiscountView = value; }
        }

        //is get remot data end
        private bool _isGetDataEnd;

        public bool IsGetDataEnd
        {
            set { this._isGetDataEnd = value; }
            get { return _isGetDataEnd; }
        }

        //register initialize sign
        private bool _isRegisterThreadEnd;

        public bool IsRegisterThreadEnd
        {
            get { return _isRegisterThreadEnd; }
            set { _isRegisterThreadEnd = value; }
        }

        /// <summary>
        /// Public, so code can change it directly without these helpers. Keys are account names,
        /// and Dictionary methods throw on a null key.
        /// </summary>
        public Dictionary<string, iCloudDetailViewModel> iCloudLoginCacheViewModel = new Dictionary<string, iCloudDetailViewModel>();

        /// <summary>
        /// Adds or replaces: a second call with the same key overwrites the cached view model
        /// instead of throwing.
        /// </summary>
        public void AddiCloudLoginCache(string key, iCloudDetailViewModel viewModel)
        {
            if (iCloudLoginCacheViewModel.ContainsKey(key))
            {
                iCloudLoginCacheViewModel[key] = viewModel;
            }
            else
            {
                iCloudLoginCacheViewModel.Add(key, viewModel);
            }
        }

        /// <summary>
        /// A non-empty name returns its entry, or null when it is absent. An empty or null name
        /// returns whichever entry the dictionary enumerates first, which need not be the first one
        /// added, or null when the cache is empty.
        /// </summary>
        public iCloudDetailViewModel GetiCloudDetailViewModel(string accountName)
        {

            iCloudDetailViewModel detailModel = null;
            if (!string.IsNullOrEmpty(accountName) && iCloudLoginCacheViewModel.ContainsKey(accountName))
            {
                detailModel = iCloudLoginCacheViewModel[accountName];
            }
            else if (string.IsNullOrEmpty(accountName) && iCloudLoginCacheViewModel.Count > 0)
            {
                detailModel = iCloudLoginCacheViewModel.First().Value;
            }
            return detailModel;
        }

        /// <summary>
        /// Only an exact key match counts; an empty or null name returns false even when accounts
        /// are cached.
        /// </summary>
        public bool CheckiCloudLogined(string accountName)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(accountName) && iCloudLoginCacheViewModel.ContainsKey(accountName))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Removing an absent id does nothing; a null id throws from ContainsKey.
        /// </summary>
        public void RemoveiCloudAccount(string id)
        {
            if (iCloudLoginCacheViewModel.ContainsKey(id))
            {
                iCloudLoginCacheViewModel.Remove(id);
            }
        }

        private bool _isOpenDeviceStatusWindow = true;

        public bool IsOpenDeviceStatusWindow
        {
            get { return _isOpenDeviceStatusWindow; }
            set { _isOpenDeviceStatusWindow = value; }
        }


        private bool _isDistinctSelect = false;

        public bool IsDistinctSelect
        {
            get { return _isDistinctSelect; }
            set { _isDistinctSelect = value; }
        }

        public static readonly bool isUseNewHarassment = true;

        public static bool isStartControlLoaded = false;

        /// <summary>
        /// Backing field for IsShowFirstSatrt; it starts false, so the getter returns false until a
        /// caller sets it.
        /// </summary>
        private static bool isShowFirstSatrt = false;

        /// <summary>
        /// Static and separate from the instance property IsTransferComplete; setting that property
        /// does not update this field.
        /// </summary>
        public static bool isTransferComplete = false;

        public static bool isWindowsStore = false;

        public static string analysisPath;

        private bool _isCloseLanguageWindow;

        public bool IsCloseLanguageWindow
        {
            get { return _isCloseLanguageWindow; }
            set { _isCloseLanguageWindow = value; }
        }
        public ARDetailBaseControl ARBaseView { get; set; }
        public IOSMoveToAndroidControl androidMoverMainView { get; set; }
        public AndroidTransferExportControl ARTransferView1 { get; set; }
        public AndroidFileManagerControl ARFileView { get; set; }
        public AddAndroidContentControl ARAddContentView { get; set; }
        public TransferAllManagerControl ARTransferView2 { get; set; }

        /// <summary>
        /// Passes load to each of the four transfer and file views that is set, on the UI thread
        /// through a synchronous Invoke. Views that are not set are skipped, and ARBaseView and
        /// androidMoverMainView are left alone.
        /// </summary>
        public void SetVisibility(bool load)
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ARTransferView1?.SetBtnVisibility(load);
                    ARFileView?.SetBtnVisibility(load);
                    ARAddContentView?.SetBtnVisibility(load);
                    ARTransferView2?.SetBtnVisibility(load);
                });
            }
        }
        public bool IsUpdateExeRuning { get; set; } = false;

        /// <summary>
        /// Does no setup; defaults come from the field initializers.
        /// </summary>
        public ProgramCaches()
        {

        }
    }
}
