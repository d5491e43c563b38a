/*
 * Manages one connected Android device for the main window. The constructor builds the menu items,
 * and LoadDeviceData creates or reuses the detail control and its view model. A permission check
 * then runs over HTTP through HttpGrantedPermission, and its result arrives through an event. For
 * result codes "0000" and "0003" the detail view model starts loading device data. For any other
 * code a confirm window is shown, and on acceptance the screen is woken and the check runs again.
 * OperationDeviceData sends each toolbar command to an export, import or file manager flow, which
 * places a control in the main window's slide panel. The arDetailBaseVM and grantAPKPermission
 * fields are shared by these flows, so LoadDeviceData has to run before permission results can
 * start loading.
 */
using AdCommLibrary.MonitorDevice;
using AdHttpCommLibrary.Communicate.Permission;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsHelper.GoogleTracing;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    /// <summary>
    /// Holds one device's menu, its welcome text and detail panel, and the two permission check
    /// flows. One flow runs at connection and ends by loading data. The other runs before an
    /// operation and ends in a caller-supplied callback.
    /// </summary>
    public class AndroidDeviceViewModel : ViewModelBase
    {

        /// <summary>
        /// Signature of InitDataCompleteEvent; the argument is the serial number that the detail
        /// view model reported when its data load finished.
        /// </summary>
        public delegate void InitDataCompleteHandler(string serialNumber);


        /// <summary>
        /// Raised from arDetailBaseVM_InitDataCompleteEvent after this device's tab entry has been
        /// enabled in the main menu.
        /// </summary>
        public event AndroidDeviceViewModel.InitDataCompleteHandler InitDataCompleteEvent;


        /// <summary>
        /// Callback for the operation permission flow. It is invoked with (currDevice, true) when
        /// the result code is "0000" and with (currDevice, false) when the user declines the
        /// permission window. It is only replaced when a non-null callback is passed, so an earlier
        /// callback stays in place otherwise.
        /// </summary>
        public event Action<object, bool> PermissionResultAction;
        /// <summary>
        /// Backing list for the menu. InitMenuItems replaces it as a whole, and the theme and
        /// language handlers update its items in place.
        /// </summary>
        private ObservableCollection<MenuItemModel> _menuItemCollection = new ObservableCollection<MenuItemModel>();

        /// <summary>
        /// 菜单显示
        /// </summary>
        public ObservableCollection<MenuItemModel> MenuItemCollection
        {
            get { return _menuItemCollection; }
            set { _menuItemCollection = value; OnPropertyChanged("MenuItemCollection"); }
        }

        private bool _menuViewChecked = false;
        public bool MenuViewChecked
        {
            get { return _menuViewChecked; }
            set { _menuViewChecked = value; OnPropertyChanged("MenuViewChecked"); }
        }


        private bool _toolButtonViewChecked = true;
        /// <summary>
        /// 工具栏按钮显示
        /// </summary>
        public bool ToolButtonViewChecked
        {
            get { return _toolButtonViewChecked; }
            set { _toolButtonViewChecked = value; OnPropertyChanged("ToolButtonViewChecked"); }
        }


        /// <summary>
        /// Assigned from outside this class; OnClickMenuToView uses it only through ?., so leaving
        /// it unset just skips the panel animation.
        /// </summary>
        public AndroidTransfer.View.ViewControl.AndroidControl.AndroidManagerControl viewAndroidManagerControl { get; set; }

        /// <summary>
        /// The device this view model serves. Its IPAddressPort is the endpoint for every
        /// permission check, and its SerialNumber tags the menu items and the permission window.
        /// InitMenuItems dereferences it without a null check, so the constructor needs a non-null
        /// device.
        /// </summary>
        public CommonModelLibrary.Model.ARDeviceInfo currDevice;

        /// <summary>
        /// Shared by both permission flows. Every check creates a fresh instance here, and the
        /// result handlers detach from it and set it to null.
        /// </summary>
        private HttpGrantedPermission grantAPKPermission;

        /// <summary>
        /// Created on the first file manager request and reused afterwards, so later opens keep the
        /// same view model bound to currDevice.
        /// </summary>
        private AndroidFileManagerControl fileManageControl;


        private MoveToiOSViewModel _moveToiOSVM;
        public MoveToiOSViewModel MoveToiOSVM
        {
            get { return _moveToiOSVM; }
            set { _moveToiOSVM = value; }
        }

        /// <summary>
        /// Null until LoadDeviceData runs. While it is null, permission results start no data load
        /// and OperationDeviceData does nothing.
        /// </summary>
        public ARDetailBaseControlViewModel arDetailBaseVM;
        private ARDetailBaseControl _arDetailBaseView;
        public ARDetailBaseControl ArDetailBaseView
        {
            get { return _arDetailBaseView; }
            set { _arDetailBaseView = value; }
        }

        private bool _thisDeviceBtnEnabled;
        /// <summary>
        /// The setter raises no property change notification, so a binding only sees the value it
        /// reads at the time.
        /// </summary>
        public bool ThisDeviceBtnEnabled
        {
            get { return _thisDeviceBtnEnabled; }
            set { _thisDeviceBtnEnabled = value; }
        }


        private string textWelcomeDevice;
        public string TextWelcomeDevice
        {
            get { return textWelcomeDevice; }
            set
            {
                textWelcomeDevice = value;
                OnPropertyChanged("TextWelcomeDevice");
            }
        }


        private UserControl detailControl;
        public UserControl DetailControl
        {
            get { return detailControl; }
            set
            {
                detailControl = value;
                OnPropertyChanged("DetailControl");
            }
        }


        private ICommand installiTunesCommand;
        public ICommand InstalliTunesCommand
        {
            get { return installiTunesCommand; }
            set { installiTunesCommand = value; }
        }


        /// <summary>
        /// Stores the device and the parent view model, and builds the menu. It also subscribes to
        /// the RadioNotification singleton's language and theme events so the menu text and images
        /// follow those switches.
        /// </summary>
        public AndroidDeviceViewModel(MoveToiOSViewModel moveToiOSVM, ARDeviceInfo loadInfoDevice)
        {
            currDevice = loadInfoDevice;
            _moveToiOSVM = moveToiOSVM;
            InitMenuItems();


            RadioNotification notification = RadioNotification.getInstence();
            notification.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(radioNotification_UpdateLanguageEvent);

            notification.SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(RadioNotification_SwitchThemeEvent);

            // Fills the localized title with the device name. Through ?. a null name or device
            // passes null, which string.Format renders as empty text.
            TextWelcomeDevice = string.Format(LanguageResManager.GetResourceValue("DM_Connect_Title_1"), currDevice?.DeviceName);


        }

        /// <summary>
        /// Rebuilds each menu item's three image paths after a theme change by joining a
        /// theme-specific folder resource with the stored image name. An empty name is skipped, so
        /// that item keeps its old path. Unlike the language handler, this runs on the thread that
        /// raised the event.
        /// </summary>
        private void RadioNotification_SwitchThemeEvent()
        {
            if (this.MenuItemCollection != null && this.MenuItemCollection.Count > 0)
            {
                for (int i = 0; i < this.MenuItemCollection.Count; i++)
                {
                    if (!string.IsNullOrEmpty(this.MenuItemCollection[i].ImgName))
                    {
                        // For example, a folder value of "Dark/" and an ImgName of "a.png" give an
                        // ImagePath of "Dark/a.png".
                        this.MenuItemCollection[i].ImagePath = LanguageResManager.GetResourceValue("MoveToiOSDeviceMenuDictPath") + this.MenuItemCollection[i].ImgName;
                    }

                    if (!string.IsNullOrEmpty(this.MenuItemCollection[i].DetailImgName))
                    {
                        this.MenuItemCollection[i].DetailImgPath = LanguageResManager.GetResourceValue("MoveToiOSDetailMenuDictPath") + this.MenuItemCollection[i].DetailImgName;
                    }

                    if (!string.IsNullOrEmpty(this.MenuItemCollection[i].TransferImgName))
                    {
                        this.MenuItemCollection[i].TransferImgPath = LanguageResManager.GetResourceValue("MoveToiOSTransferImageDictPath") + this.MenuItemCollection[i].TransferImgName;
                    }

                }

            }
        }


        /// <summary>
        /// Re-resolves the welcome text on the raising thread. It then re-resolves each menu item's
        /// name from its ResourceName on the UI thread, because the items are bound to the view.
        /// </summary>
        void radioNotification_UpdateLanguageEvent()
        {
            TextWelcomeDevice = string.Format(LanguageResManager.GetResourceValue("DM_Connect_Title_1"), currDevice?.DeviceName);

            // With no current WPF application, the menu names keep their old language, though the
            // welcome text has already been updated.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.MenuItemCollection != null && this.MenuItemCollection.Count > 0)
                {
                    foreach (MenuItemModel item in MenuItemCollection)
                    {
                        item.MenuItemName = LanguageResManager.GetResourceValue(item.ResourceName);
                    }
                }
            });


        }


        /// <summary>
        /// 菜单显示
        /// </summary>
        public void InitMenuItems()
        {
            // Builds the Android menu. Each item is stamped with the device's address and serial
            // number so that later flows can reach the device through the item alone.
            DeviceMenuManager mm = new DeviceMenuManager();
            List<MenuItemModel> collList = mm.CreateAndroidMenuItems();
            if (collList != null && collList.Count > 0)
            {
                foreach (MenuItemModel item in collList)
                {
                    item.IPAddressPort = currDevice.IPAddressPort;
                    item.SerialNo = currDevice.SerialNumber;
                }
            }

            // An empty list gives an empty menu. ObservableCollection's constructor throws
            // ArgumentNullException on null, so CreateAndroidMenuItems must return a list.
            MenuItemCollection = new ObservableCollection<MenuItemModel>(collList);
        }


        /// <summary>
        /// 加载设备信息
        /// </summary>
        public void LoadDeviceData()
        {
            // Runs on the UI thread because WPF controls must be created there. Dispatcher.Invoke
            // is synchronous, so arDetailBaseVM is set by the time this method returns.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches program = ProgramCaches.getInstence();

                // The detail control and its view model are created once. Later calls recover the
                // view model from DataContext, so the same view and view model pair keeps its
                // loaded data.
                if (this._arDetailBaseView == null)
                {
                    arDetailBaseVM = new ARDetailBaseControlViewModel(this);
                    _arDetailBaseView = new ARDetailBaseControl();
                    _arDetailBaseView.DataContext = arDetailBaseVM;
                }
                else
                {
                    // The as cast yields null if DataContext holds some other type, and the
                    // permission handlers then skip loading.
                    arDetailBaseVM = _arDetailBaseView.DataContext as ARDetailBaseControlViewModel;
                }

            });
        }


        /// <summary>
        /// 根据菜单项切换详情界面
        /// </summary>
        /// <param name="menuItemModel"></param>
        public void OnClickMenuToView(MenuItemModel menuItemModel)
        {
            // Expects LoadDeviceData to have created _arDetailBaseView, because the next line
            // dereferences it without a check.
            if (_moveToiOSVM == null || menuItemModel == null)
            {
                return;
            }

            ARDetailBaseControlViewModel arDetail = this._arDetailBaseView.DataContext as ARDetailBaseControlViewModel;

            if (arDetail != null)
            {
                // When the detail view model refuses the switch, the method returns before the
                // back button, animation and detail content change, so the current panel stays as
                // it is.
                if (!arDetail.SwitchViewControl(menuItemModel))
                {
                    return;
                }
            }

            //显示按钮
            _moveToiOSVM.BackVisual = Visibility.Visible;


            // Starts the slide-in animation, then assigns the detail control so the bound
            // ContentControl shows it.
            this.viewAndroidManagerControl?.AnimationDetailPanel(true);
            DetailControl = _arDetailBaseView;
        }


        /// <summary>
        /// 检查用户权限
        /// </summary>
        public void CheckDevicePermission()
        {
            // Runs the check on a background thread so the HTTP call does not block the UI. The
            // outcome is delivered through PermissionResultEvent, not through the return value. An
            // exception is only logged, so no handler runs and no data load starts.
            Thread apkConnThread = new Thread(() =>
            {
                //开启设备监控
                _moveToiOSVM.GetMonitorDevice();

                //2：是否具备授权
                ToolsHelper.SysLog.LogMessager.WriteInfo("start CheckDevicePermission method.");
                int result = 0;
                try
                {
                    grantAPKPermission = new HttpGrantedPermission(currDevice.IPAddressPort);
                    // Removing the handler before adding it keeps exactly one subscription.
                    // Delegates compare by target and method, so the removal with a new delegate
                    // object matches an existing one.
                    grantAPKPermission.PermissionResultEvent -= new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultEvent);
                    grantAPKPermission.PermissionResultEvent += new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultEvent);
                    // The numeric result is only logged; grantAPKPermission_PermissionResultEvent
                    // handles the outcome.
                    result = grantAPKPermission.CheckDevicePermisson();
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Check device permisson result:" + result);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Request apk permission exception:" + ex.Message);
                }
            })
            {
                // A named background thread, so it shows up in diagnostics and does not keep the
                // process alive at exit.
                Name = "CheckApkPermissionThread",
                IsBackground = true,
            };
            apkConnThread.Start();

        }


        /// <summary>
        /// 做操作时是否有权限
        /// </summary>
        /// <param name="resultAction"></param>
        public void CheckDevicePermissionOper(Action<object, bool> resultAction)
        {
            try
            {
                if (resultAction != null)
                {
                    this.PermissionResultAction = resultAction;
                }
                grantAPKPermission = new HttpGrantedPermission(currDevice.IPAddressPort);
                grantAPKPermission.PermissionResultEvent -= new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultOperEvent);
                grantAPKPermission.PermissionResultEvent += new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultOperEvent);

                grantAPKPermission.CheckDevicePermisson();
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Re-check used after the user accepts the operation permission window. It keeps the
        /// existing PermissionResultAction, and it swallows exceptions, so a failed re-check
        /// produces no callback.
        /// </summary>
        private void CheckDevicePermissionOper()
        {
            try
            {
                grantAPKPermission = new HttpGrantedPermission(currDevice.IPAddressPort);
                grantAPKPermission.PermissionResultEvent -= new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultOperEvent);
                grantAPKPermission.PermissionResultEvent += new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultOperEvent);
                grantAPKPermission.CheckDevicePermisson();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles results of the operation check on the UI thread. It detaches and clears
        /// grantAPKPermission so the next check starts from a fresh instance. Only "0000" counts as
        /// granted here; every other code, "0003" included, opens the permission window.
        /// </summary>
        private void grantAPKPermission_PermissionResultOperEvent(string resultStr)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                //判断权限
                ToolsHelper.SysLog.LogMessager.WriteInfo("start CheckDevicePermissionOper end.Check result:" + resultStr);
                if (grantAPKPermission != null)
                {
                    grantAPKPermission.PermissionResultEvent -= new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultOperEvent);
                    grantAPKPermission = null;
                }

                if (resultStr == "0000")
                {
                    //加载数据
                    ToolsHelper.SysLog.LogMessager.WriteInfo("PermissionResultAction allowed to load data");
                    this.PermissionResultAction?.Invoke(currDevice, true);
                }
                else
                {
                    //打开操作提示窗口

                    OpenPermissionOperWindows();
                }
            });
        }



        /// <summary>
        /// Runs once the detail view model has finished loading. It enables this view model's
        /// device button and the matching DeviceDataViewModel in the main menu tab, found by
        /// DeviceIdentity, then raises InitDataCompleteEvent and unsubscribes itself.
        /// </summary>
        private void arDetailBaseVM_InitDataCompleteEvent(string serialNumber)
        {
            ThisDeviceBtnEnabled = true;

            ProgramCaches program = ProgramCaches.getInstence();
            if (program.MainWindowVM != null && program.MainWindowVM.MenuTabControlVM != null)
            {
                MenuTabControlViewModel mainMenuViewModel = program.MainWindowVM.MenuTabControlVM;
                if (mainMenuViewModel.DeviceCollection != null && mainMenuViewModel.DeviceCollection.Count > 0)
                {
                    // Find returns the first entry whose DeviceIdentity equals the serial number,
                    // or null, so an unknown serial number changes nothing.
                    DeviceDataViewModel deviceViewModel = mainMenuViewModel.DeviceCollection.ToList().Find(d => d.DeviceIdentity == serialNumber);
                    if (deviceViewModel != null)
                    {
                        deviceViewModel.IsDeviceDetailEnable = true;
                    }
                }
            }


            if (InitDataCompleteEvent != null)
            {
                InitDataCompleteEvent(serialNumber);
            }

            //取消注册
            if (arDetailBaseVM != null)
            {
                // Each path that calls InitialDevice subscribes first, so unsubscribing here keeps
                // one handler per load and stops repeated loads from raising the event more than
                // once.
                arDetailBaseVM.InitDataCompleteEvent -= new ARDetailBaseControlViewModel.InitDataCompleteHandler(arDetailBaseVM_InitDataCompleteEvent);
            }
        }

        /// <summary>
        /// Handles results of the connection-time check on the UI thread. "0000" and "0003" both
        /// start the data load; for "0003" the code's own note says the user must enter a password.
        /// Any other code opens the permission window and only then sets IsOfficial, after
        /// OpenPermissionWindows returns.
        /// </summary>
        private void grantAPKPermission_PermissionResultEvent(string resultStr)
        {

            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                //判断权限
                ToolsHelper.SysLog.LogMessager.WriteInfo("start CheckDevicePermission end.Check result:" + resultStr);
                if (grantAPKPermission != null)
                {
                    grantAPKPermission.PermissionResultEvent -= new HttpGrantedPermission.PermissionResultHandler(grantAPKPermission_PermissionResultEvent);
                    grantAPKPermission = null;
                }

                if (resultStr == "0000")
                {

                    if (arDetailBaseVM != null)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Permission allowed to load data");

                        arDetailBaseVM.InitDataCompleteEvent += new ARDetailBaseControlViewModel.InitDataCompleteHandler(arDetailBaseVM_InitDataCompleteEvent);
                        // IsOfficial is true only when appStore equals "google" ignoring case; a
                        // null appStore makes the comparison false. DeviceBaseData itself is
                        // dereferenced without a check.
                        arDetailBaseVM.IsOfficial = (currDevice.DeviceBaseData.appStore?.ToLower() == "google");
                        // ToList passes a snapshot of the menu, so later changes to
                        // MenuItemCollection do not reach the list handed to InitialDevice.
                        arDetailBaseVM.InitialDevice(MenuItemCollection.ToList(), currDevice.SerialNumber);
                    }

                }
                else if (resultStr == "0003")  //需要用户输入密码授权
                {
                    // This branch checks currDevice for null before loading and logs when it is
                    // missing; the "0000" branch does not check it.
                    if (currDevice != null && arDetailBaseVM != null)
                    {
                        arDetailBaseVM.InitDataCompleteEvent += new ARDetailBaseControlViewModel.InitDataCompleteHandler(arDetailBaseVM_InitDataCompleteEvent);
                        arDetailBaseVM.IsOfficial = (currDevice.DeviceBaseData.appStore?.ToLower() == "google");
                        arDetailBaseVM.InitialDevice(MenuItemCollection.ToList(), currDevice.SerialNumber);
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("currDevice is null");
                    }
                }
                else
                {
                    //打开操作提示窗口
                    OpenPermissionWindows();

                    if (arDetailBaseVM != null)
                    {
                        arDetailBaseVM.IsOfficial = (currDevice.DeviceBaseData.appStore?.ToLower() == "google");
                    }
                }

            });
        }


        /// <summary>
        /// Shows the permission confirm window for the connection flow. IsOpenDeviceStatusWindow is
        /// false while the window is up and true after OpenTipsWindow returns. If the user accepts,
        /// the device screen is woken and CheckDevicePermission runs again on a new thread, which
        /// can lead back here. If the user declines, the data load starts anyway.
        /// </summary>
        private void OpenPermissionWindows()
        {

            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = false;
                PermissionComfirmWindow confirmWin = new PermissionComfirmWindow();

                // confirmWin.IsResult is read after this call, so the outcome depends on
                // OpenTipsWindow returning only after the user answers.
                ToolsHelperView.OpenTipsWindow(confirmWin, currDevice?.SerialNumber);
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = true;

                if (confirmWin.IsResult)
                {

                    ARMonitorDevice monitorDevice = _moveToiOSVM.GetMonitorDevice();
                    if (monitorDevice != null)
                    {
                        monitorDevice.WakeupDeviceScreen(currDevice.SerialNumber);//设备唤醒
                    }

                    //重新检查
                    CheckDevicePermission();
                }
                else
                {
                    if (arDetailBaseVM != null)
                    {
                        arDetailBaseVM.InitDataCompleteEvent += new ARDetailBaseControlViewModel.InitDataCompleteHandler(arDetailBaseVM_InitDataCompleteEvent);
                        arDetailBaseVM.InitialDevice(MenuItemCollection.ToList(), currDevice.SerialNumber);
                    }
                }
            });
        }

        /// <summary>
        /// Same window for the operation flow. Acceptance wakes the device and re-checks through
        /// the private overload, so the stored callback still gets the final answer. Declining
        /// invokes the callback with false.
        /// </summary>
        public void OpenPermissionOperWindows()
        {


            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = false;
                PermissionComfirmWindow confirmWin = new PermissionComfirmWindow();

                ToolsHelperView.OpenTipsWindow(confirmWin, currDevice?.SerialNumber);
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = true;

                if (confirmWin.IsResult)
                {

                    ARMonitorDevice monitorDevice = _moveToiOSVM.GetMonitorDevice();
                    if (monitorDevice != null)
                    {
                        monitorDevice.WakeupDeviceScreen(currDevice.SerialNumber);//设备唤醒
                    }

                    //重新检查
                    CheckDevicePermissionOper();
                }
                else
                {
                    this.PermissionResultAction?.Invoke(this.currDevice, false);
                }
            });
        }

        /// <summary>
        /// 操作设备上的数据
        /// </summary>
        /// <param name="operationType"></param>
        public void OperationDeviceData(CommandType operationType)
        {
            TracingUserAction.getInstence().SwitchCurrentPage = operationType.ToString();
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.NaviBarBtn, EventAction.Click, operationType.ToString(), false);
            if (arDetailBaseVM != null)
            {
                ResultDataManager.getInstence().ReleaseResultData();
                switch (operationType)
                {
                    // These three commands fall through to break and do nothing in this method
                    // apart from the analytics and the result data release above.
                    case CommandType.ContentToiTunes: /*Android导出到iTunes*/
                    case CommandType.Merge: /*合并到this device*/
                    case CommandType.RecoverToDevice: /*备份（this device备份文件）恢复到其他设备*/
                        break;

                    case CommandType.ContentToPC: /*设备数据导出到PC*/
                        OperationDataToPC();
                        break;

                    case CommandType.ContentToDevice: /*设备内容导出到设备*/
                        // ContentToDevice and Clone share one flow and differ only in the export
                        // type passed on.
                        OperationDataToDevice(ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.ContentToDevice);
                        break;

                    case CommandType.Clone: /*this device内容导出到iOS设备*/
                        OperationDataToDevice(ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.Clone);
                        break;

                    case CommandType.AddToDevice: /*添加内容到Android*/
                        OperationDataImportToDevice();
                        break;

                    case CommandType.FileManager:  /*文件管理器*/
                        // The file manager view model is bound to currDevice, so it is only opened
                        // when a device is present.
                        if (currDevice != null)
                        {
                            OpenAndroidFileManager();
                        }
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// 导出数据到PC/iTunes
        /// </summary>
        private void OperationDataToPC()
        {

            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel mainWindow = program.MainWindowVM;

            List<MenuItemModel> collList = this.MenuItemCollection.ToList().FindAll(p => p.CountNumber > 0);

            if (collList == null)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"),
                                  ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            TransferAllManagerViewModel alManagerVM =
                new TransferAllManagerViewModel(collList, ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.ExportToPC);

            // Only ContinueTransfer opens the transfer panel and NoCategories shows an alert; any
            // other result returns without a message.
            TransferToDeviceStopEnum res = alManagerVM.InitSelectDevicesPanel();
            if (res == TransferToDeviceStopEnum.ContinueTransfer)
            {
                if (mainWindow.MenuTabControlVM != null)
                {
                    // The panel is only shown when the main menu tab has a current Android device,
                    // and its serial number is taken from that entry.
                    DeviceDataViewModel itemDeviceVM = mainWindow.MenuTabControlVM.GetCurrAndroidDeviceObject();
                    if (itemDeviceVM != null)
                    {
                        string serialNumber = itemDeviceVM._arDevice.SerialNumber;
                        TransferAllManagerControl userControlView = new TransferAllManagerControl();
                        // The serial number goes in Tag so the transfer control can tell which
                        // device it belongs to.
                        userControlView.Tag = serialNumber;
                        userControlView.DataContext = alManagerVM;

                        MainWindow winView = program.MainWindowObject;
                        if (winView != null)
                        {
                            // The language menu is disabled while the transfer panel is shown.
                            mainWindow.LanguageMenuEnabled = false;
                            winView.CommonSlideControl.Content = userControlView;
                            Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationOpenDetailPage(winView.SlideBorder, winView.ContentViewControl);
                        }
                    }
                }
            }
            else if (res == TransferToDeviceStopEnum.NoCategories)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"));
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"),
                                ButtonType.Ok, false, "", ImageType.Alert);

            }
        }


        /// <summary>
        /// 导出数据到设备
        /// </summary>
        /// <param name="operateType">导出数据到设备类型</param>
        private void OperationDataToDevice(ViewControlViewModel.ContentToPCVM.AllExportTypeEnum operateType)
        {
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel mainWindow = program.MainWindowVM;

            List<MenuItemModel> collList =
                this.MenuItemCollection.ToList().FindAll(p => p.CountNumber > 0 && p.IsToDeviceBtn == true);

            if (collList == null)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"),
                                  ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            TransferAllManagerViewModel alManagerVM =
                new TransferAllManagerViewModel(collList, operateType);

            TransferToDeviceStopEnum res = alManagerVM.InitSelectDevicesPanel();

            if (res == TransferToDeviceStopEnum.ContinueTransfer)
            {
                if (operateType == AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.Clone)
                {
                    program.IsCloneAndroidDevice = true;
                }

                // Unlike the export to PC flow, this dereferences the current Android device
                // without a null check, so one must be selected.
                string serialNumber = mainWindow.MenuTabControlVM.GetCurrAndroidDeviceObject()._arDevice.SerialNumber;
                TransferAllManagerControl userControlView = new TransferAllManagerControl(operateType);
                userControlView.Tag = serialNumber;
                userControlView.DataContext = alManagerVM;

                MainWindow winView = program.MainWindowObject;
                if (winView != null)
                {
                    mainWindow.LanguageMenuEnabled = false;
                    winView.OpenTransferControlView(userControlView, false);
                }
            }
            else if (res == TransferToDeviceStopEnum.NoIosDevice)
            {
                string message = LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips");
                ToolsHelper.SysLog.LogMessager.WriteInfo(message);

                ToolsHelperView.OpenConfirmWindow(message,
                                ButtonType.Ok, false, "", ImageType.Alert);
            }
            else if (res == TransferToDeviceStopEnum.NoCategories)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"));
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MergeDevice_NO_Item"),
                                ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// 添加数据到设备
        /// </summary>
        private void OperationDataImportToDevice()
        {
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel mainWindow = program.MainWindowVM;
            _ = mainWindow.BaseControl.DataContext;

            // The target comes from the main menu tab's current Android device, not from
            // currDevice, and the method logs and stops if there is none.
            DeviceDataViewModel deviceVM = mainWindow.MenuTabControlVM.GetCurrAndroidDeviceObject();

            if (deviceVM == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("AddContent to device method current device is null.");
                return;
            }

            //是否导入多个文件（默认是true）
            string[] resultStr = null;
            resultStr = ToolsHelperView.FileChooseDialog(ToolsHelperView.getAndroidAddContentFilter(), true);
            if (resultStr == null || resultStr.Count() == 0)
            {
                return;
            }

            string serialNumber = deviceVM._arDevice.SerialNumber;
            AddAndroidContentViewModel addAndroidCVM = new AddAndroidContentViewModel(resultStr, deviceVM._arDevice);
            program.MainWindowVM.SetTopTitle("DM_Connect_Title_5");

            AddAndroidContentControl userControlView = new AddAndroidContentControl();
            userControlView.Tag = serialNumber;
            userControlView.DataContext = addAndroidCVM;

            MainWindow winView = program.MainWindowObject;
            if (winView != null)
            {
                mainWindow.LanguageMenuEnabled = false;
                winView.CommonSlideControl.Content = userControlView;
                Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationOpenDetailPage(winView.SlideBorder, winView.ContentViewControl);
            }
        }

        /// <summary>
        /// 打开Android文件管理器
        /// </summary>
        private void OpenAndroidFileManager()
        {
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel mainWindow = program.MainWindowVM;

            if (fileManageControl == null)
            {
                fileManageControl = new AndroidFileManagerControl();
                AndroidFileManageViewModel fileManageVM = new AndroidFileManageViewModel(currDevice);
                fileManageControl.DataContext = fileManageVM;
            }
            // Resets any nested content opened in the previous session, so each open starts at the
            // file manager's first view.
            fileManageControl.ClearNextContentControlToView();
            MainWindow winView = program.MainWindowObject;
            if (winView != null)
            {
                mainWindow.LanguageMenuEnabled = false;
                program.MainWindowVM.SetTopTitle("DM_Connect_Title_7");
                winView.CommonSlideControl.Content = fileManageControl;
                Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationOpenDetailPage(winView.SlideBorder, winView.ContentViewControl);
            }
        }
    }
}
