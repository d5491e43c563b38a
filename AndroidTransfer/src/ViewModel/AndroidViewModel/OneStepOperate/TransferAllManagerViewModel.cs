/*
 * Drives a step-by-step wizard that moves the selected content categories from the current Android
 * device either to the PC (ExportToPC) or to another connected device (ContentToDevice and Clone).
 * Progress is held in _currentStep, which runs selectDevice, selectFiles, transfering, complete,
 * and SetTransferStepForeGroud turns it into the four step-label colours. Each step's UserControl
 * is handed to the hosting TransferAllManagerControl in ToDeviceControl, with pages for the select
 * steps cached by step name. A run goes InitSelectDevicesPanel, then ForwordCommandMethod and
 * OnForwordCommandMethod, then StartTransferDeviceData. That leads either to an
 * AllExportingViewModel or, after a permission check and an optional SMS default-app check, to
 * ContinueTransferMethod and an AndroidToAndroidDeviceViewModel. Completion events come back onto
 * the UI thread, and pause, skip and start are forwarded to whichever inner view model exists
 * while an AutoResetEvent gates worker threads.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate
{
    /// <summary>
    /// Shared state such as _currentStep, the cached pages, targetPod and the transfer flags is
    /// read and written by the UI commands and by completion callbacks. Those callbacks may arrive
    /// on other threads and switch to the dispatcher before touching UI state.
    /// </summary>
    public class TransferAllManagerViewModel : ViewModelBase
    {
        #region Field

        /// <summary>
        /// Other connected devices that can be chosen as the target, rebuilt by QueryOtherDevices;
        /// the entry whose IsSelected is true is treated as the target by InitSelectDevicesPanel
        /// and InitMenuItems.
        /// </summary>
        private ObservableCollection<DeviceDataViewModel> _deviceList = new ObservableCollection<DeviceDataViewModel>();

        /// <summary>
        /// Categories offered for selection; InitMenuItems refills it from _menuItems with every
        /// item marked selected.
        /// </summary>
        private ObservableCollection<MenuItemModel> _allExportMenuItems = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// Source categories given to the constructor; the first item's IPAddressPort decides
        /// whether ForwordCommandMethod checks the device status before advancing.
        /// </summary>
        private List<MenuItemModel> _menuItems;
        /// <summary>
        /// Source device for the device-to-device modes, taken from the current device tab; its
        /// serial number finds the source detail view model, and it is passed to
        /// CheckDevicePermission.
        /// </summary>
        private ARDeviceInfo _aDeviceInfo;
        /// <summary>
        /// Target device, set from the selected DeviceList entry by InitMenuItems or by a tab
        /// click; it is given to the SMS default-app check and to the transfer view model.
        /// </summary>
        public ARDeviceInfo targetPod;

        /// <summary>
        /// Set when a completion callback finishes; CleanCaches resets it to false.
        /// </summary>
        public bool isTransferComplete;
        /// <summary>
        /// Guards ContinueTransferMethod so a second call does not start a second transfer; the
        /// ExportToPC path and both completion callbacks also set it.
        /// </summary>
        public bool isTransfering;
        /// <summary>
        /// Host control that displays each step's content; most calls check it for null before use,
        /// and CleanCaches drops it.
        /// </summary>
        public TransferAllManagerControl ToDeviceControl;

        public ObservableCollection<DeviceDataViewModel> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                OnPropertyChanged("DeviceList");
            }
        }

        public ObservableCollection<MenuItemModel> AllExportMenuItems
        {
            get { return _allExportMenuItems; }
            set
            {
                _allExportMenuItems = value;
                OnPropertyChanged("AllExportMenuItems");
            }
        }

        /// <summary>
        /// Categories the user ticked, refreshed from SelectFileVM.GetSelectedMenuItems before a
        /// transfer starts; both transfer paths iterate this list.
        /// </summary>
        private List<MenuItemModel> _selectedMenuItems = new List<MenuItemModel>();

        public List<MenuItemModel> SelectedMenuItems
        {
            get { return _selectedMenuItems; }
            set { _selectedMenuItems = value; }
        }

        /// <summary>
        /// Source device entry from the current tab, set by InitSelectDevicesPanel in the
        /// device-to-device modes.
        /// </summary>
        private DeviceDataViewModel _currentDeviceObject;

        public DeviceDataViewModel CurrentDeviceObject
        {
            get { return _currentDeviceObject; }
            set { _currentDeviceObject = value; }
        }

        /// <summary>
        /// Selected target entry, kept in step with targetPod by InitMenuItems and
        /// OnClickTabCommandMethod.
        /// </summary>
        private DeviceDataViewModel _targetDeviceObject;

        public DeviceDataViewModel TargetDeviceObject
        {
            get { return _targetDeviceObject; }
            set { _targetDeviceObject = value; }
        }

        /// <summary>
        /// View model of the device-selection page, created once per cache key by
        /// GetSelectDeviceControl.
        /// </summary>
        private ViewModelBase _selectDeviceVM;

        public ViewModelBase SelectDeviceVM
        {
            get { return _selectDeviceVM; }
            set { _selectDeviceVM = value; }
        }

        /// <summary>
        /// View model of the category page; OnForwordCommandMethod replaces it on each move from
        /// selectDevice, and StartTransferDeviceData reads the selection from it.
        /// </summary>
        private SelectMenuViewModel _selectFileVM;

        public SelectMenuViewModel SelectFileVM
        {
            get { return _selectFileVM; }
            set { _selectFileVM = value; }
        }

        private bool _backBtnEnable;

        public bool BackBtnEnable
        {
            get { return _backBtnEnable; }
            set
            {
                _backBtnEnable = value;
                OnPropertyChanged("BackBtnEnable");
            }
        }

        private bool _forwordBtnEnable;

        public bool ForwordBtnEnable
        {
            get { return _forwordBtnEnable; }
            set
            {
                _forwordBtnEnable = value;
                OnPropertyChanged("ForwordBtnEnable");
            }
        }

        /// <summary>
        /// The first step label starts in the routine colour and the other three in the explain
        /// colour, so the first step shows as reached; SetTransferStepForeGroud changes them later.
        /// </summary>
        private string _selectDeviceForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");

        public string SelectDeviceForeGround
        {
            get { return _selectDeviceForeGround; }
            set
            {
                _selectDeviceForeGround = value;
                OnPropertyChanged("SelectDeviceForeGround");
            }
        }

        private string _selectFileForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        public string SelectFileForeGround
        {
            get { return _selectFileForeGround; }
            set
            {
                _selectFileForeGround = value;
                OnPropertyChanged("SelectFileForeGround");
            }
        }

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
        /// Set by the constructor from a resource that depends on the mode; Clone leaves it empty.
        /// </summary>
        private string _thirdStepTitle = "";

        public string ThirdStepTitle
        {
            get { return _thirdStepTitle; }
            set
            {
                _thirdStepTitle = value;
                this.OnPropertyChanged("ThirdStepTitle");
            }
        }

        /// <summary>
        /// Hidden at first; OnForwordCommandMethod shows it on entering selectFiles, and going back
        /// or starting a transfer hides it again.
        /// </summary>
        private Visibility _leftBackBtnVisibility = Visibility.Collapsed;

        public Visibility LeftBackBtnVisibility
        {
            get { return _leftBackBtnVisibility; }
            set
            {
                _leftBackBtnVisibility = value;
                OnPropertyChanged("LeftBackBtnVisibility");
            }
        }

        private Visibility _rightNextBtnVisibility;

        public Visibility RightNextBtnVisibility
        {
            get { return _rightNextBtnVisibility; }
            set
            {
                _rightNextBtnVisibility = value;
                OnPropertyChanged("RightNextBtnVisibility");
            }
        }

        private Visibility _deviceTextVisibility;

        public Visibility DeviceTextVisibility
        {
            get { return _deviceTextVisibility; }
            set
            {
                _deviceTextVisibility = value;
                OnPropertyChanged("DeviceTextVisibility");
            }
        }

        private ICommand _forwordCommand;

        /// <summary>
        /// The getter builds a new RelayCommand bound to ForwordCommandMethod on every read.
        /// </summary>
        public ICommand ForwordCommand
        {
            get
            {
                return new RelayCommand(param => this.ForwordCommandMethod());
            }
            set
            {
                _forwordCommand = value;
                this.OnPropertyChanged("ExportToPcCommand");
            }
        }

        private ICommand _backCommand;

        /// <summary>
        /// The getter builds a new RelayCommand bound to BackCommandMethod on every read.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(param => this.BackCommandMethod());
            }
            set
            {
                _backCommand = value;
                this.OnPropertyChanged("ExportToPcCommand");
            }
        }

        /// <summary>
        /// Chooses the path through the wizard: ExportToPC skips device selection, while
        /// ContentToDevice and Clone go through a target device.
        /// </summary>
        public AllExportTypeEnum transferType = AllExportTypeEnum.Unknown;

        /// <summary>
        /// Current wizard step, read by the back and forward handlers and turned into label colours
        /// by SetTransferStepForeGroud.
        /// </summary>
        public TransferStepEnum _currentStep = TransferStepEnum.selectDevice;

        /// <summary>
        /// 缓存视图页面
        /// </summary>
        private Dictionary<string, UserControl> cachesPage = new Dictionary<string, UserControl>();

        /// <summary>
        /// Starts unsignalled; CheckSuspendThread blocks on it while IsSuspend is true, and
        /// ResetThread's Set lets one waiting thread through before it resets.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Set by SkipCommand; nothing here clears it.
        /// </summary>
        private bool _isSkip = false;

        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        /// <summary>
        /// Set by PauseCommand and cleared by SkipCommand and StartCommand; CheckSuspendThread only
        /// waits while it is true.
        /// </summary>
        private bool _isSuspend = false;

        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }
        #endregion

        /// <summary>
        /// Stores the source categories and mode, and picks the third-step title resource:
        /// DM_Connect_Title_3 for ExportToPC, DM_Connect_Title_5 for ContentToDevice. Clone sets no
        /// title and leaves key at its initial value.
        /// </summary>
        public TransferAllManagerViewModel(List<MenuItemModel> menuItems, AllExportTypeEnum allExportEnum)
        {
            this._menuItems = menuItems;
            this.transferType = allExportEnum;
            string key = "";
            switch (transferType)
            {
                case AllExportTypeEnum.ExportToPC:
                    this.ThirdStepTitle = LanguageResManager.GetResourceValue("DM_Connect_Title_3");
                    key = "DM_Connect_Title_3";
                    break;
                case AllExportTypeEnum.ContentToDevice:
                    this.ThirdStepTitle = LanguageResManager.GetResourceValue("DM_Connect_Title_5");
                    key = "DM_Connect_Title_5";
                    break;
                case AllExportTypeEnum.Clone:
                    break;
            }
            // The same resource key is passed to the main window so its top title matches the
            // third step.
            ProgramCaches.getInstence().MainWindowVM.SetTopTitle(key);
        }

        /// <summary>
        /// Prepares the first step and reports whether the wizard can go on: ContinueTransfer,
        /// NoCategories or NoDevice. For example, in ContentToDevice with two other devices,
        /// QueryOtherDevices selects the first one, it becomes TargetDeviceObject, the step is
        /// selectDevice and the device page is cached. With no other device, NoDevice is returned.
        /// ExportToPC hides the device text, starts at selectFiles and fails only when
        /// InitMenuItems finds no categories.
        /// </summary>
        public TransferToDeviceStopEnum InitSelectDevicesPanel()
        {
            this.DeviceTextVisibility = Visibility.Visible;
            ProgramCaches caches = ProgramCaches.getInstence();
            TransferToDeviceStopEnum retEnum = TransferToDeviceStopEnum.ContinueTransfer;

            if (this.transferType == AllExportTypeEnum.ContentToDevice || this.transferType == AllExportTypeEnum.Clone)
            {

                // The device on the current tab is the source; _aDeviceInfo stays unchanged if
                // there is none.
                CurrentDeviceObject = caches.MainWindowVM.MenuTabControlVM.GetCurrAndroidDeviceObject();

                if (CurrentDeviceObject != null)
                {
                    _aDeviceInfo = CurrentDeviceObject._arDevice;
                }

                //查询其他连接的设备
                QueryOtherDevices();
                // With exactly one target, InitMenuItems runs at once; it sets targetPod and
                // isInitCatagory, so the later forward step does not rebuild the categories.
                if (DeviceList.Count == 1)
                {
                    //直接进行后续项目传输
                    if (InitMenuItems())
                    {
                        this._currentStep = TransferStepEnum.selectDevice;
                        GetSelectDeviceControl(this._currentStep.ToString());
                        BackBtnEnable = false;
                        ForwordBtnEnable = true;
                    }
                    else
                    {
                        retEnum = TransferToDeviceStopEnum.NoCategories;
                    }

                }
                else if (DeviceList.Count > 1)
                {
                    // QueryOtherDevices has already selected the first entry, so this finds it.
                    // targetPod is not set here; InitMenuItems sets it on the first forward step
                    // because isInitCatagory is still false.
                    var device = DeviceList.ToList().Find(d => d.IsSelected == true);

                    this.TargetDeviceObject = device;
                    this._currentStep = TransferStepEnum.selectDevice;
                    GetSelectDeviceControl(this._currentStep.ToString());
                    BackBtnEnable = false;
                    ForwordBtnEnable = true;
                }
                else
                {
                    // No target device: the buttons are still set, and the caller is told
                    // NoDevice.
                    BackBtnEnable = false;
                    ForwordBtnEnable = true;
                    retEnum = TransferToDeviceStopEnum.NoDevice;
                }

            }
            else
            {
                // Export to PC has no target device, so the wizard begins on the category step.
                this.DeviceTextVisibility = Visibility.Collapsed;
                this._currentStep = TransferStepEnum.selectFiles;
                
                if (!InitMenuItems())
                {
                    retEnum = TransferToDeviceStopEnum.NoCategories;
                }
                SetTransferStepForeGroud(_currentStep);
            }

            // Logs the outcome whichever branch was taken.
            LogMessager.WriteInfo("Check continue transfer result:" + retEnum);
            return retEnum;
        }

        /// <summary>
        /// 查询其他连接的设备
        /// </summary>
        void QueryOtherDevices()
        {
            // Without a running WPF application the list is left as it is.
            if (Application.Current == null)
            {
                return;
            }

            // The clear goes through the dispatcher because DeviceList is bound to the UI; the
            // adds below run on the caller's thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DeviceList.Clear();
            }));

            var homeMainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (homeMainViewModel != null)
            {

                // Skips tabs whose SelectDevice flag is true and, in the loop, entries that have
                // no _arDevice; each remaining device gets a fresh DeviceDataViewModel.
                var list = homeMainViewModel.MenuTabControlVM.DeviceCollection.Where(d => d.SelectDevice == false).ToList();
                foreach (var device in list)
                {
                    if (device._arDevice != null)
                    {

                        var deviceItem = new DeviceDataViewModel();
                        deviceItem._arDevice = device._arDevice;
                        deviceItem.DeviceName = device.DeviceName;

                        // The command captures this deviceItem, so clicking a tab makes that entry
                        // the target.
                        deviceItem.ClickTabCommand = new RelayCommand(param => this.OnClickTabCommandMethod(deviceItem));

                        DeviceList.Add(deviceItem);
                    }
                }

                // The first remaining device is the default target.
                if (DeviceList.Count > 0)
                {
                    DeviceList.First().IsSelected = true;
                }
            }
        }

        /// <summary>
        /// 设置选择设备
        /// </summary>
        /// <param name="currentKey"></param>
        /// <returns></returns>
        public UserControl GetSelectDeviceControl(string currentKey)
        {
            // Returns the page cached under currentKey, or builds a SelectDevcieControl with a new
            // SelectDeviceViewModel and caches it. Repeat calls with the same key therefore reuse
            // the page and keep the existing SelectDeviceVM until CleanCaches empties the cache.
            UserControl userControl = null;
            if (cachesPage.ContainsKey(currentKey))
            {
                userControl = cachesPage[currentKey];
            }
            else
            {
                userControl = new SelectDevcieControl();

                this.SelectDeviceVM = new SelectDeviceViewModel(this);
                userControl.DataContext = this.SelectDeviceVM;

                if (!cachesPage.ContainsKey(currentKey))
                {
                    cachesPage.Add(currentKey, userControl);
                }
            }

            return userControl;
        }
        /// <summary>
        /// 切换到其他设备
        /// </summary>
        /// <param name="deviceItem"></param>
        void OnClickTabCommandMethod(DeviceDataViewModel deviceItem)
        {
            // Updates targetPod and TargetDeviceObject together and marks the clicked entry
            // selected; a null item changes nothing.
            if(deviceItem!=null)
            {
                targetPod = deviceItem._arDevice;
                this.TargetDeviceObject = deviceItem;
                deviceItem.IsSelected = true;
            }
            
        }

        /// <summary>
        /// 设置分类
        /// </summary>
        /// <param name="currentKey"></param>
        /// <returns></returns>
        public UserControl GetSelectMenuControl(string currentKey)
        {
            // Same caching pattern as GetSelectDeviceControl, but with a SelectMenuCategoryControl
            // and a new SelectMenuViewModel; OnForwordCommandMethod builds its own category page
            // instead of using this cache.
            UserControl userControl = null;
            if (cachesPage.ContainsKey(currentKey))
            {
                userControl = cachesPage[currentKey];
            }
            else
            {
                userControl = new SelectMenuCategoryControl();

                this.SelectFileVM = new SelectMenuViewModel(this);

                userControl.DataContext = this.SelectFileVM;                

                if (!cachesPage.ContainsKey(currentKey))
                {
                    cachesPage.Add(currentKey, userControl);
                }
            }

            return userControl;
        }

        /// <summary>
        /// 初始化菜单项
        /// </summary>
        /// <returns></returns>
        private bool InitMenuItems()
        {
            // Returns false when there are no source items, when a device-to-device mode has no
            // selected target, or when the item list is empty; otherwise it fills
            // AllExportMenuItems and returns true.
            if (this._menuItems == null)
            {
                return false;
            }

            if (this.transferType == AllExportTypeEnum.ContentToDevice || this.transferType == AllExportTypeEnum.Clone)
            {
                // Selecting categories in the device modes also fixes the target: targetPod and
                // TargetDeviceObject come from the selected DeviceList entry.
                var targetDevice = DeviceList.ToList().Find(d => d.IsSelected == true);
                if (targetDevice == null)
                {
                    return false;
                }
                targetPod = targetDevice._arDevice;
                this.TargetDeviceObject = targetDevice;
            }

            // Set before filling, so an empty _menuItems list still counts as initialised;
            // OnForwordCommandMethod then does not call this again.
            this.isInitCatagory = true;
            AllExportMenuItems.Clear();
            foreach (var item in _menuItems)
            {
                // Marks each shared MenuItemModel selected, so every category starts ticked even
                // if an earlier pass unticked it.
                item.IsSelected = true;
                AllExportMenuItems.Add(item);
            }

            if (AllExportMenuItems.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tells OnForwordCommandMethod whether InitMenuItems has already run.
        /// </summary>
        bool isInitCatagory = false;

        /// <summary>
        /// 上一步事件
        /// </summary>
        void BackCommandMethod()
        {

            // Back only has an effect from selectFiles, returning to the cached device page with
            // the back button hidden; from other steps only the colours are refreshed.
            if (this._currentStep == TransferStepEnum.selectFiles)
            {
                this._currentStep = TransferStepEnum.selectDevice;
                this.LeftBackBtnVisibility = Visibility.Collapsed;
                UserControl uc = GetSelectDeviceControl(this._currentStep.ToString());
                if (uc != null && this.ToDeviceControl != null)
                {
                    this.ToDeviceControl.CreateBackContentControlToView(uc);
                }
            }

            SetTransferStepForeGroud(_currentStep);
        }

        /// <summary>
        /// 下一步按钮事件处理
        /// </summary>
        public void ForwordCommandMethod()
        {
            // If the first source item has an IPAddressPort, advancing waits for
            // MoveToiOSVM.CheckDeviceStatus and happens only when its callback reports true; if
            // MoveToiOSVM is null, nothing happens. With no address the wizard advances at once.
            string ipAddressPort = "";
            ProgramCaches pCaches = ProgramCaches.getInstence();
            //检查写入设备权限
            if (this._menuItems != null && this._menuItems.Count > 0)
            {
                ipAddressPort = this._menuItems[0].IPAddressPort;

            }
            if (!string.IsNullOrEmpty(ipAddressPort))
            {
                MoveToiOSViewModel moveToiOSVM = ProgramCaches.getInstence().MoveToiOSVM;
                if (moveToiOSVM != null)
                {
                    moveToiOSVM.CheckDeviceStatus(ipAddressPort, delegate(object sender, bool isRet)
                    {
                        if (isRet)
                        {
                            this.OnForwordCommandMethod();
                        }
                    });
                }
            }
            else
            {
                this.OnForwordCommandMethod();
            }

        }

        /// <summary>
        /// 执行下一步方法
        /// </summary>
        private void OnForwordCommandMethod()
        {
            //执行下一步
            if (this._currentStep == TransferStepEnum.selectDevice)
            {
                //目标设备处理
                if (!this.isInitCatagory)
                {
                    // Catches the multi-device case, where InitSelectDevicesPanel did not build
                    // the categories or set targetPod.
                    InitMenuItems();
                }

                // Entering selectFiles shows the back button and always builds a new category page
                // and SelectFileVM, so selections made on an earlier page are not carried over.
                this.LeftBackBtnVisibility = Visibility.Visible;
                _currentStep = TransferStepEnum.selectFiles;

                SelectMenuCategoryControl selectMenuControl = new SelectMenuCategoryControl();
                this.SelectFileVM = new SelectMenuViewModel(this);
                selectMenuControl.DataContext = this.SelectFileVM;

                if (this.ToDeviceControl != null)
                {
                    this.ToDeviceControl.CreateNextContentControlToView(selectMenuControl, true);
                }
            }
            else if (this._currentStep == TransferStepEnum.selectFiles)
            {
                // Unregistered copies check that something is selected and then show the
                // harassment view instead of transferring; both returns leave _currentStep at
                // selectFiles and skip the colour update below.
                if (!SoftwareInfo.IsRegister)
                {
                    if (this.SelectFileVM != null)
                    {
                        SelectedMenuItems = this.SelectFileVM.GetSelectedMenuItems();
                        if (SelectedMenuItems == null || SelectedMenuItems.Count == 0)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"), ButtonType.Ok, false, "",ImageType.Alert);
                            return;
                        }
                    }
                    
                    this.ToDeviceControl.ShowHarassmentView();
                    return;
                }

                // Registered copies start the transfer; the step changes inside
                // StartTransferDeviceData or in its callbacks.
                StartTransferDeviceData();

            }
            else if (this._currentStep == TransferStepEnum.transfering)
            {
                // A forward command during the transfer step calls StartTransferDeviceData again.
                StartTransferDeviceData();
            }

            // Refreshes the step labels after any step change made above.
            SetTransferStepForeGroud(_currentStep);
        }

        public void StartTransferDeviceData()
        {
            // Reads the current selection once more and stops with an alert when it is empty; if
            // SelectFileVM is null, the previous SelectedMenuItems is used.
            if (this.SelectFileVM != null)
            {
                SelectedMenuItems = this.SelectFileVM.GetSelectedMenuItems();
                if (SelectedMenuItems == null || SelectedMenuItems.Count == 0)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
            }
            
            if (this.ToDeviceControl != null)
            {
                this.ToDeviceControl.freetryImg.Visibility = Visibility.Collapsed;
            }
            // Device-to-device modes check permission on the source device first; if the callback
            // reports false, nothing further happens.
            if (this.transferType == AllExportTypeEnum.ContentToDevice || this.transferType == AllExportTypeEnum.Clone)
            {
                ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(_aDeviceInfo, delegate(object devicInfo, bool result)
                {
                    if (result)
                    {
                        // When messages are selected, the SMS default-app check runs on a
                        // background thread and its completion event continues the transfer; this
                        // return leaves only the callback.
                        var smsMenus = SelectedMenuItems.FindAll(i => i.ItemCategory == MenuItemCategory.Message);
                        if ((smsMenus != null) && (smsMenus.Count > 0))
                        {
                            new Thread(new ThreadStart(() =>
                            {
                                SetAndroidSMSDefaultAppManager setSimUnlockMgr = new SetAndroidSMSDefaultAppManager(targetPod);
                                setSimUnlockMgr.CheckISSetSMSDefaultAppCompleteEvent += new SetAndroidSMSDefaultAppManager.CheckISSetSMSDefaultAppCompleteHandler(SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent);
                                setSimUnlockMgr.CheckIsDefaultAPK();
                            }))
                            { IsBackground = true }.Start();
                            return;
                        }
                        else
                        {
                            // Without messages the step moves straight to transfering before the
                            // transfer view is built.
                            _currentStep = TransferStepEnum.transfering;
                        }

                        ContinueTransferMethod();

                    }
                });
            }
            else if (this.transferType == AllExportTypeEnum.ExportToPC )
            {
                // Export to PC: the navigation buttons are hidden, the exporting view model is
                // created with the selection, and its completion handler is attached before the
                // progress page is shown.
                this.LeftBackBtnVisibility = Visibility.Collapsed;
                this.RightNextBtnVisibility = Visibility.Collapsed;

                RecoverySingle recoverySingle = RecoverySingle.CreateInstence();

                this.RightNextBtnVisibility = Visibility.Collapsed;
                this.isTransfering = true;

                _allExportingVM = new AllExportingViewModel(SelectedMenuItems, transferType);
                _allExportingVM.ExportCompletedEvent += new AllExportingViewModel.ExportCompletedHandler(allExportingVM_ExportCompletedEvent);

                AllExportingControl allExportingControl = new AllExportingControl();
                allExportingControl.DataContext = this._allExportingVM;

                if (this.ToDeviceControl != null)
                {
                    this.ToDeviceControl.BtnRightNext.Visibility = Visibility.Collapsed;
                    this.ToDeviceControl.BtnLeftBack.Visibility = Visibility.Collapsed;

                    LogMessager.WriteInfo("Create transfer UI for topc.");
                    this.ToDeviceControl.CreateNextContentControlToView(allExportingControl, true);
                }

                // Set after the progress page is shown; when reached through
                // OnForwordCommandMethod, its closing SetTransferStepForeGroud call shows this
                // step.
                _currentStep = TransferStepEnum.transfering;

            }
        }

        /// <summary>
        /// Device-to-device transfer view model created by ContinueTransferMethod; the pause, skip
        /// and start commands are forwarded to it, and CleanCaches clears it.
        /// </summary>
        public ControlViewModel.AndroidToAndroidDeviceViewModel transferVM;
        /// <summary>
        /// Detaches itself first so the handler does its work once per subscription. The rest runs
        /// on the UI thread: it clears the transferring flags here, in the main view model and in
        /// ProgramCaches, deletes the files in the Temp folder under ExportPath, moves to the
        /// complete step, and shows the completion page with the exported and total counts.
        /// </summary>
        void TransferVM_CloneAllProgressFinishedEvent(int exportCount, int totalCount)
        {
            if (transferVM != null)
            {
                transferVM.CloneAllProgressFinishedEvent -= TransferVM_CloneAllProgressFinishedEvent;
            }
            
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgramCaches caches = ProgramCaches.getInstence();
                this.ToDeviceControl.btnCancel.Visibility = Visibility.Visible;

                HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
                if (mainViewModel != null)
                {
                    mainViewModel.IsTransferComplete = true;
                    mainViewModel.IsTransfering = false;
                }

                this.isTransfering = false;
                this.isTransferComplete = true;
                caches.IsTransfering = false;
                caches.IsCloneAndroidDevice = false;
                string fileName = System.IO.Path.Combine(RecoverySingle.CreateInstence().ExportPath, "Temp");
                if (!string.IsNullOrEmpty(fileName) && System.IO.Directory.Exists(fileName))
                {
                    ToolsHelperView.DeleteFolderFiles(fileName);
                }
                this.TransferComplete();

                TransferCompleteControl transferCompleteControl = new TransferCompleteControl();
                TransferCompleteViewModel transferCompleteVM = new TransferCompleteViewModel(exportCount, totalCount, this.transferType, "");
                transferCompleteVM.SetCurrentImg("Transfer_Complete_Android");
                transferCompleteControl.DataContext = transferCompleteVM;
                this.ToDeviceControl.CreateNextContentControlToView(transferCompleteControl, true);
            }));
        }
        public AllExportingViewModel _allExportingVM = null;
        /// <summary>
        /// Export-to-PC completion handler: after detaching, it sets the flags and the completion
        /// label colour on the UI thread and shows ExportCompletedControl with the counts;
        /// _currentStep is not changed here.
        /// </summary>
        void allExportingVM_ExportCompletedEvent(int exportCount, int totalCount)
        {
            if (_allExportingVM != null)
            {
                _allExportingVM.ExportCompletedEvent -= allExportingVM_ExportCompletedEvent;
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                isTransfering = false;
                isTransferComplete = true;
                this.CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                ExportCompletedViewModel exportCompletedVM = new ExportCompletedViewModel(exportCount, totalCount, transferType);
                ExportCompletedControl exportCompletedControl = new ExportCompletedControl();
                exportCompletedControl.SetIsDisHarassment(exportCount, totalCount);
                    exportCompletedControl.DataContext = exportCompletedVM;

                if (this.ToDeviceControl != null)
                {
                    this.ToDeviceControl.CreateNextContentControlToView(exportCompletedControl, true);
                }
            }));
        }

        /// <summary>
        /// Flags reset by CleanCaches.
        /// </summary>
        public bool isToDeviceComplete = false;
        public bool isToDeviceing = false;

        /// <summary>
        /// May be raised on the background thread started in StartTransferDeviceData, so the step
        /// is set first and the UI work and the transfer start go through the dispatcher; without
        /// an Application nothing continues.
        /// </summary>
        private void SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent(SetAndroidSMSDefaultAppManager setSMSApp)
        {
            setSMSApp.CheckISSetSMSDefaultAppCompleteEvent -= SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent;
           
            _currentStep = TransferStepEnum.transfering;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetTransferStepForeGroud(_currentStep);
                    ContinueTransferMethod();
                }));
            }
        }

        /// <summary>
        /// 开始传输
        /// </summary>
        void ContinueTransferMethod()
        {

            // Only one transfer view model is built per run, because isTransfering is set below
            // before any return path.
            if (!this.isTransfering)
            {
                LogMessager.WriteInfo(string.Format("ContinueTransferMethod ,transferType:{0}", transferType.ToString()));
                
                this.LeftBackBtnVisibility = Visibility.Collapsed;
                this.RightNextBtnVisibility = Visibility.Collapsed;

                Dictionary<MenuItemCategory, DetailManagerBase> transferVMDictionDary = new Dictionary<MenuItemCategory, DetailManagerBase>();


                //copy对应菜单项
                //将菜单项组装成源列表
                //获取当前设备的视图管理器
                ARDetailBaseControlViewModel currARDetailVM = ProgramCaches.getInstence().MainWindowVM.GetAndroidDetailManageViewModel(_aDeviceInfo.SerialNumber);

                // Maps each selected category to the source device's detail view model; categories
                // with no detail view model are left out, and two selected items sharing an
                // ItemCategory would make Dictionary.Add throw ArgumentException.
                if (currARDetailVM != null)
                {
                    foreach (MenuItemModel menuItem in SelectedMenuItems)
                    {
                        //获取菜单项对应的视图VM
                        DetailManagerBase oriDetailVM = currARDetailVM.GetSingleMenuItemDetailVM(menuItem);
                        if (oriDetailVM != null)
                        {
                            transferVMDictionDary.Add(menuItem.ItemCategory, oriDetailVM);
                        }
                    }
                }

                // Set before building the transfer, so re-entry through the forward command or the
                // SMS callback is ignored.
                this.isTransfering = true;
                transferVM = new AndroidTransfer.ViewModel.ControlViewModel.AndroidToAndroidDeviceViewModel(targetPod, transferVMDictionDary, true);
                foreach (MenuItemModel sourceMenuItem in SelectedMenuItems)
                {
                    // Registers the target device's page view model for each selected category;
                    // the result of each check is not used here.
                    InformationToDeviceCheck(sourceMenuItem, targetPod, transferVM);
                }

                // Subscribed before the progress page is shown; the handler detaches itself when
                // the transfer finishes.
                this.transferVM.CloneAllProgressFinishedEvent += TransferVM_CloneAllProgressFinishedEvent;

                TransferingControl tfcontrol = new TransferingControl();
                tfcontrol.DataContext = transferVM;

                if (this.ToDeviceControl != null)
                {
                    this.ToDeviceControl.BtnRightNext.Visibility = Visibility.Collapsed;
                    this.ToDeviceControl.BtnLeftBack.Visibility = Visibility.Collapsed;
                    this.ToDeviceControl.CreateNextContentControlToView(tfcontrol, true);
                }
            }

        }


        /// <summary>
        /// 检查是否含信息项
        /// </summary>
        /// <param name="sourceMenuItem"></param>
        /// <param name="targetIpod"></param>
        /// <param name="toDeviceVM"></param>
        bool InformationToDeviceCheck(MenuItemModel sourceMenuItem, ARDeviceInfo targetIpod, AndroidTransfer.ViewModel.ControlViewModel.AndroidToAndroidDeviceViewModel toDeviceVM)
        {
            //根据目标Pod检查传输是否会覆盖原有数据                            
            bool falg = true;
            //联系人等信息默认打开，不做询问覆盖项处理
            ARDetailBaseControlViewModel ardetailVM = null;
            // Finds the target device's detail view model by serial number, then its cached page
            // and the page view model for this category, and adds it to toDeviceInfors once per
            // category. Without a detail view model for the target it shows an alert and returns
            // false; a missing cache page or category view model still returns true without adding
            // anything.
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if(mainViewModel != null)
            {
                ardetailVM = mainViewModel.GetAndroidDetailManageViewModel(targetIpod.SerialNumber);
            }

            if (ardetailVM != null)
            {
                CachePageModel cachemodel = ardetailVM.FindCachePage(targetIpod.SerialNumber);
                if (cachemodel != null)
                {
                    DetailManagerBase targetMM = cachemodel.GetPageViewModel(sourceMenuItem.ItemCategory.ToString());
                    if (targetMM != null)
                    {
                        if (!toDeviceVM.toDeviceInfors.ContainsKey(sourceMenuItem.ItemCategory))
                        {
                            InformationCacheModel model = new InformationCacheModel();
                            model.TargetInformationVM = targetMM;
                            toDeviceVM.toDeviceInfors.Add(sourceMenuItem.ItemCategory, model);
                        }
                    }
                }
            }
            else
            {
                falg = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("TransferAllManagerViewModel there is no device 2");

                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert); 
                    return falg;
                
                
            }

            return falg;
        }


        /// <summary>
        /// 完成传输
        /// </summary>
        public void TransferComplete()
        {
            // Hides both navigation buttons and marks every step label as reached.
            this.LeftBackBtnVisibility = Visibility.Collapsed;
            this.RightNextBtnVisibility = Visibility.Collapsed;
            _currentStep = TransferStepEnum.complete;

            SetTransferStepForeGroud(_currentStep);
        }


        /// <summary>
        /// Reused by SplicingResourceName between calls.
        /// </summary>
        private StringBuilder builder;

        /// <summary>
        /// 拼接名称
        /// </summary>
        /// <param name="beginString"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private string SplicingResourceName(string beginString, string name)
        {
            // Joins the two strings using one shared builder that is cleared on each call, so for
            // example "A" and "B" give "AB".
            if (builder == null)
            {
                builder = new System.Text.StringBuilder();
            }
            else
            {
                builder.Clear();
            }
            builder.Append(beginString);
            builder.Append(name);

            return builder.ToString();
        }


        /// <summary>
        /// 设置传输步骤前景色
        /// </summary>
        /// <param name="stepEnum"></param>
        private void SetTransferStepForeGroud(TransferStepEnum stepEnum)
        {

            // Each step shows itself and all earlier steps in the routine colour and later steps
            // in the explain colour; for example, transfering colours the first three labels
            // routine and the complete label explain.
            if (stepEnum == TransferStepEnum.selectDevice)
            {
                this.SelectDeviceForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.SelectFileForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
                this.ProcessForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
                this.CompleteForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
            }
            else if (stepEnum == TransferStepEnum.selectFiles)
            {
                this.SelectDeviceForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.SelectFileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.ProcessForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
                this.CompleteForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
            }
            else if (stepEnum == TransferStepEnum.transfering)
            {
                this.SelectDeviceForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.SelectFileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.CompleteForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
            }
            else if (_currentStep == TransferStepEnum.complete)
            {
                this.SelectDeviceForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.SelectFileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                this.CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
        }

        /// <summary>
        /// 清理引用
        /// </summary>
        public void CleanCaches()
        {
            // Resets the completion flags here and in the main view model, detaches the host
            // control and transfer view model, and empties the page cache so the next
            // GetSelectDeviceControl or GetSelectMenuControl call builds new pages.
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (mainViewModel != null)
            {
                mainViewModel.IsTransferComplete = false;
            }

            ProgramCaches caches = ProgramCaches.getInstence();
            this.isToDeviceComplete = false;
            this.isTransferComplete = false;
            if (transferVM!=null)
            {
                transferVM.currentDetailInfo = null;
            }
            this.ToDeviceControl = null;
            transferVM = null;

            cachesPage.Clear();
            // Forces a garbage collection after the references are dropped.
            GC.Collect();
        }

        /// <summary>
        /// Lets one thread blocked in CheckSuspendThread continue.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Called by worker code between units of work; while IsSuspend is true it blocks the
        /// calling thread until ResetThread signals, and otherwise it returns at once.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend == true)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// Pauses here and forwards the pause to whichever of the two transfer view models exists.
        /// </summary>
        public void PauseCommand()
        {
            IsSuspend = true;
            if (transferVM != null)
            {
                transferVM.PauseCommand();
            }

            if (_allExportingVM != null)
            {
                _allExportingVM.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the pause and releases a waiting thread before forwarding the skip, so a paused
        /// worker can move on.
        /// </summary>
        public void SkipCommand()
        {
            IsSkip = true;
            IsSuspend = false;
            ResetThread();
            if (transferVM != null)
            {
                transferVM.SkipCommand();
            }
            if (_allExportingVM != null)
            {
                _allExportingVM.SkipCommand();
            }
        }
        /// <summary>
        /// Resumes by clearing IsSuspend, releasing a waiting thread and forwarding the start to
        /// both inner view models where present.
        /// </summary>
        public void StartCommand()
        {
            IsSuspend = false;
            ResetThread();
            if (transferVM != null)
            {
                transferVM.StartCommand();
            }
            if (_allExportingVM != null)
            {
                _allExportingVM.StartCommand();
            }
        }
    }
}
