/*
 * Drives the Android side of the Move to iOS screen: it listens to the USB and Wi-Fi device
 * monitors, turns their events into dialogs and status text, and decides which control CurrControl
 * shows. MonitorAndroid subscribes the handlers on a background thread. Connect, disconnect, error
 * and driver events then update three placeholder controls (noConnectView, AM_noConnectView,
 * AndroidConnectView), the shared menu tab view model reached through ProgramCaches, and a
 * per-serial control cache. Connected devices are queued in connectedAndroidList and loaded in
 * turn, gated by loadCount and the data-complete callback. Many handlers block their own thread in
 * WaitMainWindowLoaded or Thread.Sleep and marshal UI work through Dispatcher.Invoke.
 */
using AdHttpCommLibrary.Communicate.Permission;
using AdHttpCommLibrary.MonitorDevice;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.Utilities.ModuleDownload;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using AdCommLibrary.Communicate;
using AdCommLibrary.MonitorDevice;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel {
    public class MoveToiOSViewModel : ViewModelBase {
        /// <summary>
        /// Created by MonitorAndroid and null until that thread runs. GetMonitorDevice, the USB
        /// branch of RemoveDeviceNotification, debug-window subscription and successful driver
        /// completion all need MonitorAndroid to have been called first.
        /// </summary>
        public ARMonitorDevice _deviceMonitor;
        public MoveToiOSControl MoveToiOSView;
        public ConnectView AndroidConnectView;
        public AndroidNoConnectControl noConnectView;
        AndroidManagerControl _adDeviceView;
        public AndroidNoConnectControl AM_noConnectView;
        /// <summary>
        /// Set to true by the connecting handler when a device starts connecting while the main
        /// view is not the Android view.
        /// </summary>
        public bool isSupend = false;
        /// <summary>
        /// Counts connected events since the last data-complete callback. Only the event that
        /// raises it to 1 starts loading; later events only store their device in
        /// connectedAndroidList. It is reset to 0 by AdDeviceVM_InitDataCompleteEvent and when the
        /// last queued device disconnects.
        /// </summary>
        int loadCount = 0;
        HttpGrantedPermission _grantAPKPermission;
        private UserControl _currControl;
        private ICommand _backCommand;
        WiFiDisconnectView wifiDisConnectWindow;
        public AutoResetEvent waitConnectEvent = new AutoResetEvent(false);

        /// <summary>
        /// Records which kind of content is active: NoConnectView after CreateNoConnectView,
        /// AndroidDeviceView once a device connects. Handlers update noConnectView and
        /// AM_noConnectView only while this is NoConnectView, but update AndroidConnectView
        /// whenever it exists.
        /// </summary>
        ControlViewEnum currentViewType = ControlViewEnum.NoConnectView;

        /// <summary>
        /// Manual-reset gate used by the connected handler while the language window is open.
        /// WaitContinue blocks until SetContinue opens the gate, then closes it again. So one
        /// SetContinue lets the current waiters through, and the next WaitContinue blocks again.
        /// </summary>
        EventWaitHandle _eventWait = new EventWaitHandle(false, EventResetMode.ManualReset);
        public void WaitContinue() {
            _eventWait.WaitOne();
            _eventWait.Reset();
        }
        public void SetContinue() {
            _eventWait.Set();
        }
        /// <summary>
        /// Maps each lowercased serial number to its device info for every connected device not yet
        /// removed, and serves as the pending queue for loading. Example: A connects and loads; B
        /// connects while A loads and is only stored; when A's data completes, A is removed and B,
        /// the entry returned by Last(), is loaded.
        /// </summary>
        private Dictionary<string, ARDeviceInfo> connectedAndroidList = new Dictionary<string, ARDeviceInfo>();
         /// <summary>
         /// Holds driver install state per device, matched by DeviceUniqueId, which is filled with
         /// the vpid. An entry with IsAlreadyInstalDriver set short-circuits a new install request.
         /// InstallDriverComplete updates the first entry still marked IsInstalling.
         /// </summary>
         private List<InstallADBDriverStatusModel> deviceInstallDriverDic = new List<InstallADBDriverStatusModel>();
        /// <summary>
        /// Holds the last app status code seen for each serial number. HttpDevice_ARAppStatusEvent
        /// reads it to decide how a 902 code is handled.
        /// </summary>
        private Dictionary<string, int> lastCodeRecord = new Dictionary<string, int>();

        #region Property
        /// <summary>
        /// Content shown by the bound view; the setter raises CurrControl so the host swaps the
        /// control. Every assignment in this class happens inside Dispatcher.Invoke, except in
        /// OnBackCommand, which runs from BackCommand.
        /// </summary>
        public UserControl CurrControl {
            get { return _currControl; }
            set {
                _currControl = value;
                base.OnPropertyChanged("CurrControl");
            }
        }

        /// <summary>
        /// Starts collapsed, and OnBackCommand collapses it again after each step back.
        /// </summary>
        private Visibility _backVisual = Visibility.Collapsed;
        public Visibility BackVisual {
            get { return _backVisual; }
            set {
                _backVisual = value;
                this.OnPropertyChanged("BackVisual");
            }
        }

        private bool isBackEnable = true;
        public bool IsBackEnable {
            get { return isBackEnable; }
            set {
                this.isBackEnable = value;
                this.OnPropertyChanged("IsBackEnable");
            }
        }

        /// <summary>
        /// The getter builds a new RelayCommand on every read; the command ignores its parameter
        /// and calls OnBackCommand.
        /// </summary>
        public ICommand BackCommand {
            get {
                return new RelayCommand((p) => {
                    OnBackCommand();
                });
            }
            set {
                _backCommand = value;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Registers this instance as ProgramCaches.MoveToiOSVM so other view models can reach it.
        /// It then builds the placeholder controls with isFirst true, so no panel animation plays
        /// during construction.
        /// </summary>
        public MoveToiOSViewModel() {
            ProgramCaches.getInstence().MoveToiOSVM = this;
            this.CreateNoConnectView(true);
        }
        #endregion

        #region 新建NoConnectView
        /// <summary>
        /// Creates the two no-connect controls on first use and re-initialises them afterwards,
        /// marks currentViewType as NoConnectView and shows noConnectView. The panel animation
        /// plays only when isFirst is false and the current control is not already an
        /// AndroidNoConnectControl, so repeated calls while disconnected do not animate. Does
        /// nothing when no WPF Application exists.
        /// </summary>
        void CreateNoConnectView(bool isFirst = false) {
            if (Application.Current == null) { return; }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (noConnectView == null) {
                    noConnectView = new AndroidNoConnectControl(false);
                } else {
                    noConnectView.InitNoConnectView();
                }
                currentViewType = ControlViewEnum.NoConnectView;
                if (!isFirst) {
                    if (!(CurrControl is AndroidNoConnectControl)) {
                        MoveToiOSView?.AnimationConnectedPanel();
                    }
                }
                CurrControl = noConnectView;

                // Removes the main window's top border while the no-connect screen is shown;
                // skipped if the main window view model is not set yet.
                ProgramCaches pCach = ProgramCaches.getInstence();
                if (pCach.MainWindowVM != null) {
                    pCach.MainWindowVM.TopBorderThickness = new Thickness(0);
                }

                if (AM_noConnectView == null) {
                    AM_noConnectView = new AndroidNoConnectControl(true);
                } else {
                    AM_noConnectView.InitNoConnectView();
                }
            }));
        }
        #endregion

        #region SubCallBack
        /// <summary>
        /// Starts a named background thread that wires every monitor event to this class and then
        /// registers the device monitor. The Wi-Fi HTTP monitor singleton and the USB
        /// ARMonitorDevice feed the same connected, disconnected, connecting and app-status
        /// handlers, so those handlers must not assume a connection type. Because the thread is a
        /// background thread, it does not keep the process alive.
        /// </summary>
        public void MonitorAndroid() {
            Thread thnd = new Thread(new ThreadStart(() => {
                #region Http监听
                var httpMonitor = ARMonitorHttpWifiDevice.getInstence();
                httpMonitor.ARConnectedWifiEvent += new ARMonitorHttpWifiDevice.ARConnectedWifiHandler(deviceMonitor_ARDeviceConnectedEvent);
                httpMonitor.ARDisconnectWifiEvent += new ARMonitorHttpWifiDevice.ARDisconnectWifiHandler(deviceMonitor_ARDeviceDisconnectEvent);
                httpMonitor.ARConnectingWifiEvent += new ARMonitorHttpWifiDevice.ARConnectingWifiHandler(deviceMonitor_ARDeviceConnectingEvent);
                httpMonitor.ARConnectErrorWifiEvent += new ARMonitorHttpWifiDevice.ARConnectErrorWifiHandler(HttpWifiDevice_ARConnectErrorWifiEvent);
                httpMonitor.ARAppStatusEvent += HttpDevice_ARAppStatusEvent;
                #endregion

                // A new ARMonitorDevice is created on each call and stored in _deviceMonitor.
                // Later handlers use it for disconnection, driver re-detection and the
                // debug-complete event.
                _deviceMonitor = new ARMonitorDevice(SupportDeviceEnum.Android);
                _deviceMonitor.ARAppStatusEvent += HttpDevice_ARAppStatusEvent;
                _deviceMonitor.QRScanConnectEvent += new ARMonitorDevice.QRScanConnectHandler(deviceMonitor_QRScanConnectEvent);
                _deviceMonitor.ARDeviceConnectingEvent += new ARMonitorDevice.ARDeviceConnectingHandler(deviceMonitor_ARDeviceConnectingEvent);
                _deviceMonitor.ARDeviceConnectedEvent += new ARMonitorDevice.ARDeviceConnectedHandler(deviceMonitor_ARDeviceConnectedEvent);
                _deviceMonitor.ARDeviceDisconnectEvent += new ARMonitorDevice.ARDeviceDisconnectHandler(deviceMonitor_ARDeviceDisconnectEvent);
                _deviceMonitor.ARChangeConnectTypeEvent += _deviceMonitor_ARChangeConnectTypeEvent;
                _deviceMonitor.ARInstallADBDriveEvent += new ARMonitorDevice.ARInstallADBDriveHandler(deviceMonitor_ARInstallADBDriveEvent);
                _deviceMonitor.AROpenDebugModelEvent += new ARMonitorDevice.AROpenDebugModelHandler(deviceMonitor_AROpenDebugModelEvent);
                _deviceMonitor.ARDeviceOffLineEvent += new ARMonitorDevice.ARDeviceOffLineHandler(deviceMonitor_DeviceOffLineEvent);
                _deviceMonitor.ARDeviceConnectErrorEvent += new ARMonitorDevice.ARDeviceConnectErrorHandler(deviceMonitor_ARDeviceConnectErrorEvent);
                _deviceMonitor.ARNormalConnectErrorEvent += new ARMonitorDevice.ARNormalConnectErrorHandler(deviceMonitor_ARNormalConnectErrorEvent);
                _deviceMonitor.ARInstallAPKDeniedEvent += new ARMonitorDevice.ARInstallAPKDeniedHandler(deviceMonitor_ARInstallAPKDeniedEvent);
                _deviceMonitor.ARInstallAPKFailedEvent += new ARMonitorDevice.ARInstallAPKFailedHandler(deviceMonitor_ARInstallAPKFailedEvent);
                _deviceMonitor.ARConnectMessageEvent += new ARMonitorDevice.ARConnectMessageHandler(deviceMonitor_ARConnectMessageEvent);
                // RegisterDevicesMonitor returns a state code. -1 and -2 show the re-download
                // alert, -3 shows the registration failure alert, and any other value shows
                // nothing.
                int registerState = _deviceMonitor.RegisterDevicesMonitor();
                if (registerState == -1 || registerState == -2) {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MG_reDownloadSoftware_tips"), ButtonType.Ok, false, "", ImageType.Alert);
                } else if (registerState == -3) {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("REGISTRE_MONITOR_FAILED"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            })) {
                Name = "MonitorAndroid",
                IsBackground = true,
            };
            thnd.Start();
        }

        /// <summary>
        /// Shows or closes a per-device tips window tagged "wd:" plus the serial, based on the app
        /// status code and the previous code for that serial. Ignored when deviceInfo is null or
        /// the ProgramCaches device status window flag is off. The code record is read and updated
        /// inside the dispatcher call, so within this class lastCodeRecord is only touched on that
        /// thread.
        /// </summary>
        private void HttpDevice_ARAppStatusEvent(ARDeviceInfo deviceInfo, int statusCode) {
            if (deviceInfo == null) { return; }
            if (!ProgramCaches.getInstence().IsOpenDeviceStatusWindow) { return; }
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    // The previous code is read before it is overwritten. A serial seen for the
                    // first time counts as previous code 0.
                    int lastCode = 0;
                    if (lastCodeRecord.ContainsKey(deviceInfo.SerialNumber)) {
                        lastCode = lastCodeRecord[deviceInfo.SerialNumber];
                    }
                    if (lastCodeRecord.ContainsKey(deviceInfo.SerialNumber)) {
                        lastCodeRecord[deviceInfo.SerialNumber] = statusCode;
                    } else {
                        lastCodeRecord.Add(deviceInfo.SerialNumber, statusCode);
                    }
                    string vpid = deviceInfo.SerialNumber;
                    string deviceName = deviceInfo.DeviceName;
                    // 900 closes the tagged window and 901 opens a new one. 902 opens one unless
                    // the previous code was 900, in which case it closes it: 900 then 902 closes,
                    // while 901 then 902 opens again. Any other code only updates the record.
                    switch (statusCode) {
                        case 900:
                            ToolsHelperView.CloseChildWindow("wd:" + vpid);
                            break;
                        case 901:
                            wifiDisConnectWindow = new WiFiDisconnectView(1, deviceName);
                            ToolsHelperView.OpenTipsWindow(wifiDisConnectWindow, "wd:"+vpid);
                            break;
                        case 902:
                            if (lastCode != 900) {
                                wifiDisConnectWindow = new WiFiDisconnectView(1, deviceName);
                                ToolsHelperView.OpenTipsWindow(wifiDisConnectWindow, "wd:" + vpid);
                            } else {
                                ToolsHelperView.CloseChildWindow("wd:" + vpid);
                            }
                            break;
                    }
                }));
            }
        }

        /// <summary>
        /// Forwards the device's new ConnectType to the menu tab so its entry reflects it. Skips
        /// null device info or a missing menu tab view model; the main window view model itself
        /// must already be set.
        /// </summary>
        private void _deviceMonitor_ARChangeConnectTypeEvent(ARDeviceInfo deviceInfo) {
            var htVM = ProgramCaches.getInstence().MainWindowVM;
            if (deviceInfo != null && htVM.MenuTabControlVM != null) {
                htVM.MenuTabControlVM.UpdateAndroidDeviceType(deviceInfo.SerialNumber, deviceInfo.ConnectType);
            }
        }

        #region DeviceMonitor
        /// <summary>
        /// Opens an MTPWindow as a tips window on the main thread through FunctionInvoke, using an
        /// empty tag.
        /// </summary>
        private void deviceMonitor_AROpenUsbMTPModelEvent(string deviceName) {
            FunctionInvoke.InvokeByMainThread(new Action(() => {
                ToolsHelperView.OpenTipsWindow(new MTPWindow(), "");
            }));
        }
        #endregion

        /// <summary>
        /// Goes one level back. From a detail control it returns to the cached device manager
        /// control with the panel animation and hides the back button. From the manager control it
        /// records the usage event and collapses the manager's detail panel. Nothing happens for
        /// any other control, or when no device view has been built yet.
        /// </summary>
        public void OnBackCommand() {
            if (CurrControl is ARDetailBaseControl) {
                if (_adDeviceView != null) {
                    ProgramCaches pCach = ProgramCaches.getInstence();
                    MoveToiOSView?.AnimationConnectedPanel();
                    //获取当前选中的安卓设备序列号
                    pCach.MainWindowVM.MenuTabControlVM.GetCurrAndroidDeviceSerialNumber();
                    CurrControl = _adDeviceView;
                    BackVisual = Visibility.Collapsed;
                }
            } else if (CurrControl is AndroidManagerControl) {
                UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_ConnectedMainPanel);
                BackVisual = Visibility.Collapsed;
                AndroidManagerControl managerControl = CurrControl as AndroidManagerControl;
                managerControl.AnimationDetailPanel(false);
            }
        }

        /// <summary>
        /// 浏览多文件控件
        /// 备份还原控件
        /// </summary>
        private void OnCloseTransferViewNotice() {
            // Asks the main window to close its transfer control view; nothing happens before the
            // main window object is registered in ProgramCaches.
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null) {
                mainWindow.CloseTransferControlView(false);
            }
        }

        #endregion
        #region DeviceMonitor
        /// <summary>
        /// 停止adb/更新client.jar 消息提示
        /// </summary>
        /// <param name="resourceName"></param>
        private void deviceMonitor_ARConnectMessageEvent(string resourceName) {
            // Shows a localised status message, looked up by resourceName, on the placeholder
            // controls. Any control showing its error layout is switched back first so the message
            // is visible, and the resource key is passed along with the text. Exceptions from the
            // dispatcher call are logged rather than passed back into the monitor.
            if (Application.Current == null) { return; }
            try {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    string message = LanguageResManager.GetResourceValue(resourceName);
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        if (noConnectView.isErrorControl) {
                            noConnectView.SwitchControl(false, "", "", "", false);
                        }
                        noConnectView.SetMsgToConnect(message, resourceName);
                    }
                    if (AndroidConnectView != null) {
                        if (AndroidConnectView.isErrorControl) {
                            AndroidConnectView.SwitchControl(false, "", "", "");
                        }
                        AndroidConnectView.SetMsgToConnect(message, resourceName);
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        if (AM_noConnectView.isErrorControl) {
                            AM_noConnectView.SwitchControl(false, "", "", "", false);
                        }
                        AM_noConnectView.SetMsgToConnect(message, resourceName);
                    }
                }));
            } catch (Exception ex) {
                LogMessager.WriteInfo(String.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Android安装apk权限拒绝事件
        /// </summary>
        /// <returns>是否继续操作</returns>
        private bool deviceMonitor_ARInstallAPKDeniedEvent(string deviceName) {
            // Runs on the caller's thread and blocks there until the main window is ready. It
            // stops the switching timers on the placeholder controls before prompting, then
            // returns the OK/Cancel result of the confirm window to the monitor as whether to
            // continue.
            WaitMainWindowLoaded();
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.CloseSwitchTimer();
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.CloseSwitchTimer();
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.CloseSwitchTimer();
                    }

                }));
            }
            return ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("ALLOW_INSTALL_APK"), ButtonType.OkCancel, false, "");
        }

        /// <summary>
        /// Android安装手机助手失败
        /// </summary>
        /// <returns></returns>
        private bool deviceMonitor_ARInstallAPKFailedEvent() {
            // Resets the placeholder controls, waits one second, then opens the connection help
            // window. Returns true once the help window has been opened, or false if the WPF
            // application is gone after the pause.
            WaitMainWindowLoaded();
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.InitNoConnectView();
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.InitNoConnectView();
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.InitNoConnectView();
                    }
                }));
            }
            Thread.Sleep(1000);
            if (Application.Current == null) { return false; }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                ProgramCaches.getInstence();
                ToolsHelperView.OpenTipsWindow(new ConnectHelpWidthOther(), "");
            }));
            return true;
        }

        /// <summary>
        /// Status code 101 opens a WiFiDisconnectView tagged "error:" plus the serial, which the
        /// connected handler closes when that device later connects. Any other code shows the
        /// generic Wi-Fi failure message.
        /// </summary>
        private void HttpWifiDevice_ARConnectErrorWifiEvent(ARDeviceInfo deviceInfo, int statusCode) {
            if (deviceInfo == null) { return; }
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (statusCode == 101) {//wifiConnect error 101
                        ToolsHelperView.OpenTipsWindow(new WiFiDisconnectView(), "error:"+ deviceInfo.SerialNumber);
                    } else {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("WiFiConnect_failed_Text"), ButtonType.Ok, false);
                    }
                }));
            }
        }

        /// <summary>
        /// Switches the placeholder controls to their error layout with the device's serial, vpid
        /// and name, skipping any that are already in that layout. isBanAdbBridge becomes true only
        /// when noConnectView was switched here, and that flag is passed as the last argument to
        /// AM_noConnectView's switch.
        /// </summary>
        private void deviceMonitor_ARNormalConnectErrorEvent(string devicename, string serialNumber, string vpid) {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (AndroidConnectView != null) {
                    if (!AndroidConnectView.isErrorControl) {
                        AndroidConnectView.SwitchControl(true, serialNumber, vpid, devicename);
                    }
                }
                bool isBanAdbBridge = false;
                if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                    if (!noConnectView.isErrorControl) {
                        isBanAdbBridge = true;
                        noConnectView.SwitchControl(true, serialNumber, vpid, devicename, false);
                    }
                }
                if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                    if (!AM_noConnectView.isErrorControl) {
                        AM_noConnectView.SwitchControl(true, serialNumber, vpid, devicename, isBanAdbBridge);
                    }
                }
            }));
        }

        /// <summary>
        /// 设备连接失败
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="errorCode"></param>
        /// <param name="level">错误等级(0-提示,1-错误</param>
        private void deviceMonitor_ARDeviceConnectErrorEvent(string errorMsg, string errorCode, int level) {
            // Reports the code and message to analytics, waits for the main window and stops the
            // switching timers. It then shows a dialog chosen by errorCode and finally pushes the
            // chosen text, with resourceKey, to the placeholder controls.
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push, "Other Error", $"{errorCode}:{errorMsg}");
            WaitMainWindowLoaded();
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.CloseSwitchTimer();
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.CloseSwitchTimer();
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.CloseSwitchTimer();
                    }
                }));
            }
            string message = "";
            string resourceKey = "";
            LogMessager.WriteInfo($"Device connect error message:{errorMsg},  error code:{errorCode} ");
            // resourceKey starts as errorCode and changes only when the code has no resource text.
            // NOTSUPPORTDEVICE and ADBPORT_OCCUPY format their resource with errorMsg in an OK
            // dialog. ConnectError shows nothing and leaves message empty. Any other non-empty
            // code uses its resource, or falls back to UNABLE_READ_DEVICEINFO, in an OK/Cancel
            // dialog. An empty code shows errorMsg as it is. Example: a code with no resource text
            // yields resourceKey UNABLE_READ_DEVICEINFO.
            resourceKey = errorCode;
            if (errorCode == "NOTSUPPORTDEVICE") {
                message = string.Format(LanguageResManager.GetResourceValue(errorCode), errorMsg);
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok, false, "");
            } else if (errorCode == "ADBPORT_OCCUPY") {
                message = string.Format(LanguageResManager.GetResourceValue(errorCode), errorMsg);
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok, false, "");
            } else if (!string.IsNullOrEmpty(errorCode)) {
                if (errorCode != "ConnectError") {
                    message = LanguageResManager.GetResourceValue(errorCode);
                    if (string.IsNullOrEmpty(message)) {
                        resourceKey = "UNABLE_READ_DEVICEINFO";
                        message = LanguageResManager.GetResourceValue("UNABLE_READ_DEVICEINFO");
                    }
                    ToolsHelperView.OpenConfirmWindow(message, ButtonType.OkCancel, false, "");
                }
            } else {
                message = errorMsg;
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.OkCancel, false, "");
            }

            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.SetMsgToConnect(message, resourceKey, errorMsg);
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.SetMsgToConnect(message, resourceKey, errorMsg);
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.SetMsgToConnect(message, resourceKey, errorMsg);
                    }
                }));
            }
        }

        /// <summary>
        /// 设备处于离线状态
        /// </summary>
        private void deviceMonitor_DeviceOffLineEvent(string serialNumber, string vpid) {
            // Follows the same sequence as the connect error handler for an offline device. It
            // waits for the main window and stops the timers, shows the ADBCONNECT_OFFLINE message
            // in an OK dialog, then shows it on the placeholder controls.
            WaitMainWindowLoaded();
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.CloseSwitchTimer();
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.CloseSwitchTimer();
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.CloseSwitchTimer();
                    }
                }));
            }
            LogMessager.WriteInfo("Device off line");
            string message = LanguageResManager.GetResourceValue("ADBCONNECT_OFFLINE");
            ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok, false);
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.SetMsgToConnect(message, "ADBCONNECT_OFFLINE");
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.SetMsgToConnect(message, "ADBCONNECT_OFFLINE");
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.SetMsgToConnect(message, "ADBCONNECT_OFFLINE");
                    }

                }));
            }
        }

        /// <summary>
        /// 设备正在连接
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void deviceMonitor_ARDeviceConnectingEvent(CommonModelLibrary.Model.ARDeviceInfo deviceInfo) {
            // Runs when a device starts connecting; a null device is only logged. The placeholder
            // controls get the formatted connecting message, and the menu tab shows the connecting
            // text if no Android entry exists yet in the Android view. Listeners are notified, and
            // USB connections switch the connecting image. Exceptions in these steps are logged.
            if (deviceInfo == null) {
                LogMessager.WriteInfo("Curr connect device lost.");
                return;
            }
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;
            LogMessager.WriteInfo("---------------------Connecting:" + deviceInfo.DeviceName + "---------------------------");
            try {
                // The device name is substituted into the MG_connecting_tips resource. The same
                // name is also passed as the third argument, so each view receives the key and its
                // argument along with the text.
                string message = string.Format(LanguageResManager.GetResourceValue("MG_connecting_tips"), deviceInfo.DeviceName); 
                if (Application.Current == null) { return; }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        if (noConnectView.isErrorControl) {
                            noConnectView.SwitchControl(false, "", "", "", false);
                        }
                        noConnectView.SetMsgToConnect(message, "MG_connecting_tips", deviceInfo.DeviceName);
                    }
                    if (AndroidConnectView != null) {
                        if (AndroidConnectView.isErrorControl) {
                            AndroidConnectView.SwitchControl(false, "", "", "");
                        }
                        AndroidConnectView.SetMsgToConnect(message, "MG_connecting_tips", deviceInfo.DeviceName);
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        if (AM_noConnectView.isErrorControl) {
                            AM_noConnectView.SwitchControl(false, "", "", "", false);
                        }
                        AM_noConnectView.SetMsgToConnect(message,"MG_connecting_tips", deviceInfo.DeviceName);
                    }
                }));
                if (Application.Current == null) { return; }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView && mainVM.MenuTabControlVM != null) {
                        // The title switches to the connecting text only when the menu lists no
                        // Android device, so a second device connecting does not replace the name
                        // of one already shown.
                        if (mainVM.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count() == 0) {
                            mainVM.selectDeviceNameKey = "noconnect_connecting";
                            mainVM.SelDeviceName = LanguageResManager.GetResourceValue("noconnect_connecting");
                            mainVM.ConnectMessage = LanguageResManager.GetResourceValue("noconnect_connecting");
                        }
                    }
                }));

                // Notifies RadioNotification listeners that a device is connecting before the
                // connecting images are switched.
                RadioNotification.getInstence().OnConnectingDeviceEvent();
                if (Application.Current != null) {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        // The no-connect views switch images only while one of them is on screen.
                        // All three controls switch only for USB connections; Wi-Fi connections
                        // keep the message set above.
                        if (CurrControl is AndroidNoConnectControl) {
                            if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                                if (noConnectView.isErrorControl) {
                                    noConnectView.SwitchControl(false, "", "", "", false);
                                }
                                if (deviceInfo.ConnectType == DeviceConnectEnum.USB) {
                                    noConnectView.ConnetingSwitchImage(deviceInfo);
                                }
                            }
                            if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                                if (AM_noConnectView.isErrorControl) {
                                    AM_noConnectView.SwitchControl(false, "", "", "", false);
                                }
                                if (deviceInfo.ConnectType == DeviceConnectEnum.USB) {
                                    AM_noConnectView.ConnetingSwitchImage(deviceInfo);
                                }
                            }
                        }
                        if (AndroidConnectView != null) {
                            if (AndroidConnectView.isErrorControl) {
                                AndroidConnectView.SwitchControl(false, "", "", "");
                            }
                            if (deviceInfo.ConnectType == DeviceConnectEnum.USB) {
                                AndroidConnectView.ConnetingSwitchImage(deviceInfo);
                            }
                        }

                    }));
                }
            } catch (Exception ex) {
                LogMessager.WriteInfo(String.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
            }
            // Outside the try block, so it runs even after a logged exception: isSupend is set
            // when the connection starts while the main view is not the Android view.
            if (mainVM.CurrViewEnum != ControlViewEnum.AndroidView) {
                isSupend = true;
            }
        }

        /// <summary>
        /// 设备连接成功
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void deviceMonitor_ARDeviceConnectedEvent(ARDeviceInfo deviceInfo) {
            //语言弹出框弹出后不开始连接
            if (!ProgramCaches.getInstence().IsCloseLanguageWindow) {
                // Blocks the monitor's thread on _eventWait until SetContinue is called. The null
                // check comes after this wait, so even a null device waits here.
                this.WaitContinue();
            }
            if (deviceInfo == null || string.IsNullOrEmpty(deviceInfo.SerialNumber)) { return; }
            // Closes leftover tips windows for this device before checking whether it is
            // supported. Devices whose Android major version is below 4 get an unsupported message
            // and stop here, so they are never stored or loaded.
            CloseTipWindows(deviceInfo);
            if (deviceInfo.DeviceBaseData != null) {
                // Only the major part of the converted version is compared, so 4.0 passes and 3.2
                // is rejected.
                if (ToolsHelperView.ConverStringToVersion(deviceInfo.DeviceBaseData.androidVersion).Major < 4) {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("NonSupport_MinAndroid"), ButtonType.Ok, false);
                    return;
                }
            }
            if (Application.Current == null) { return; }
            // Logs the device details and stores version, brand and model in CommonInfo for the
            // rest of the program. The logged name falls back to the upper-cased deviceFirm when
            // deviceName is empty.
            LogMessager.WriteInfo("===================DeviceInfo=======================");
            if (deviceInfo.DeviceBaseData != null) {
                DeviceBaseInfo baseInfo = deviceInfo.DeviceBaseData;
                string brand = deviceInfo.DeviceBaseData.deviceFirm;
                string brandUpper = !string.IsNullOrEmpty(brand) ? brand.ToUpper() : "";
                string deviceName = String.IsNullOrEmpty(deviceInfo.DeviceBaseData.deviceName) ? brandUpper : deviceInfo.DeviceBaseData.deviceName;

                LogMessager.WriteInfo("DeviceName: " + deviceName);
                LogMessager.WriteInfo("Version: " + baseInfo.androidVersion);
                LogMessager.WriteInfo("Brand: " + baseInfo.deviceBrand);
                LogMessager.WriteInfo("DeviceModel: " + baseInfo.deviceModel);

                CommonInfo.GetInstance().DeviceVersion = baseInfo.androidVersion;
                CommonInfo.GetInstance().Brand = baseInfo.deviceBrand;
                CommonInfo.GetInstance().DeviceMod = baseInfo.deviceModel;

                // Analytics separates Wi-Fi matches from other matched connections and labels each
                // with the device brand.
                if (deviceInfo.ConnectType == DeviceConnectEnum.WiFi) {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push, "Wifi Matched Connection", baseInfo.deviceBrand);
                } else {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push, "Matched Connection", baseInfo.deviceBrand);
                }

                //关闭无法投射窗口
                ToolsHelperView.CloseChildWindow("wd:"+deviceInfo.SerialNumber);
                // Together with the line above, closes windows by tag: "wd:" from the app-status
                // handler, "d:" from the Wi-Fi disconnect notice and "error:" from the Wi-Fi error
                // 101 notice.
                ToolsHelperView.CloseChildWindow("d:" + deviceInfo.SerialNumber);
                ToolsHelperView.CloseChildWindow("error:"+deviceInfo.SerialNumber);
            }
            // Storage details are logged only when the device reports at least one storage entry.
            if (deviceInfo.DeviceStorage != null && deviceInfo.DeviceStorage.Count > 0) {
                foreach (StorageModel aStorage in deviceInfo.DeviceStorage) {
                    LogMessager.WriteInfo($"------------Storage \"{aStorage.storageKind}\"--------------------");
                    LogMessager.WriteInfo("TotalSize: " + aStorage.totalSize);
                    LogMessager.WriteInfo("Available: " + aStorage.available);
                }
            }
            LogMessager.WriteInfo("========================================");
            // Keys are lowercased so that disconnect and completion lookups match regardless of
            // case. A repeat connection of the same serial replaces its info without adding a
            // second entry.
            if (!connectedAndroidList.ContainsKey(deviceInfo.SerialNumber.ToLower())) {
                connectedAndroidList.Add(deviceInfo.SerialNumber.ToLower(), deviceInfo);
            } else {
                connectedAndroidList[deviceInfo.SerialNumber.ToLower()] = deviceInfo;
            }
            // From here on, handlers that check currentViewType stop updating the two no-connect
            // views.
            currentViewType = ControlViewEnum.AndroidDeviceView;
            if (deviceInfo.ConnectType == DeviceConnectEnum.WiFi) {
                // A Wi-Fi connection closes the window tagged wificonnect, which the QR-scan and
                // driver-failure handlers open.
                CloseWifiDeviceWindow("wificonnect");
            }

            // Stops the switching timers and closes AndroidConnectView now that a device is
            // attached.
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    noConnectView?.CloseSwitchTimer();
                    AM_noConnectView?.CloseSwitchTimer();
                    AndroidConnectView?.CloseSwitchTimer();
                    AndroidConnectView?.Close();
                }));
            }
            // Only the first connection since the last completion loads immediately. Others wait
            // in connectedAndroidList until AdDeviceVM_InitDataCompleteEvent picks them up.
            if (++loadCount == 1) {
                LoadDeviceDataToMenuTab(deviceInfo);
                OnLoadDeviceData(deviceInfo);
            }
        }


        /// <summary>
        /// 关闭错误提示窗口
        /// </summary>
        /// <param name="deviceInfo"></param>
        void CloseTipWindows(ARDeviceInfo deviceInfo) {
            // Closes windows owned by the main window that are tagged USBNotAvaliable or "wb:"
            // plus this serial; untagged windows stay open. The work is marshalled through
            // FunctionInvoke to the main thread.
            FunctionInvoke.InvokeByMainThread((Action)(() => {
                Window window = ProgramCaches.getInstence().MainWindowObject;
                if (window != null) {
                    // Null windows and empty tags are skipped, and tags are compared as plain
                    // strings.
                    foreach (Window win in window.OwnedWindows) {
                        string tag = win?.Tag?.ToString();
                        if (!string.IsNullOrEmpty(tag)) {
                            if (tag == "USBNotAvaliable") {
                                win.Close();
                            } else if (tag == "wb:" + deviceInfo.SerialNumber) {
                                win.Close();
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// 每次有一个设备连接的时候该函数被调用一次
        /// </summary>
        public void LoadDeviceDataToMenuTab(ARDeviceInfo deviceInfo) {
            // Adds the device to the shared menu tab, creating the menu tab view model on first
            // use. A serial already present is only logged, so repeated loads of the same device
            // do not duplicate the entry.
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;
            if (mainVM.MenuTabControlVM == null) {
                mainVM.MenuTabControlVM = new MenuTabControlViewModel(false);
            }
            var strSerialNumber = deviceInfo.SerialNumber;
            DeviceDataViewModel deviceDataViewModel = mainVM.MenuTabControlVM.CreateConnectedDeviceData(deviceInfo);

            // Duplicates are detected by a DeviceIdentity equal to the serial number, compared
            // case-sensitively.
            if (mainVM.MenuTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == strSerialNumber) == null) {
                mainVM.MenuTabControlVM.AddDeviceToMenuContent(deviceDataViewModel);
                // In the Android view, the Android nav button is checked on the dispatcher thread
                // and the new entry becomes the current device.
                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView) {
                    if (Application.Current != null) {
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            if (pCach.MainWindowObject != null) {
                                pCach.MainWindowObject.navBtnControl.androidBtn.IsChecked = true;
                            }
                        }));
                    }

                    mainVM.MenuTabControlVM.SetCurrentAndriodDevice();
                }
                mainVM.ConnectMessage = "";
                if (mainVM.MenuTabControlVM != null) {
                    // When this is the only Android entry, its name, capacity scale and data view
                    // model become the main window's selection. With more entries, the existing
                    // selection is kept.
                    if (mainVM.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count() == 1) {
                        mainVM.selectDeviceNameKey = string.Empty;
                        mainVM.SelDeviceName = deviceDataViewModel.DeviceName;
                        mainVM.CurrUseCapacityScale = deviceDataViewModel.UseCapacityScale;
                        mainVM.DeviceDataItemVM = deviceDataViewModel;
                    }
                }

            } else {
                LogMessager.WriteInfo(String.Format("{0} already exist, menu tab control.", strSerialNumber));
            }
        }


        /// <summary>
        /// 加载安卓设备数据
        /// </summary>
        private void OnLoadDeviceData(ARDeviceInfo deviceInfo) {
            // Builds the device view model and starts its data load, subscribing to the completion
            // event that drives the queue. On the dispatcher it then creates and binds the manager
            // control and caches it by serial. The control is shown only when it belongs to the
            // sole Android device and the screen is in the device or no-connect state.
            AndroidDeviceViewModel adDeviceVM = new AndroidDeviceViewModel(this, deviceInfo);
            adDeviceVM.InitDataCompleteEvent += AdDeviceVM_InitDataCompleteEvent;
            adDeviceVM.LoadDeviceData();
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;

            Application.Current.Dispatcher.Invoke(new Action(() => {
                _adDeviceView = new AndroidManagerControl();
                _adDeviceView.DataContext = adDeviceVM;
                adDeviceVM.viewAndroidManagerControl = _adDeviceView;
                // SwitchAndroidDeviceView later fetches this cached control by serial, and
                // RemoveMenuTabDevice drops it on disconnect.
                CacheControlManger.getInstence().AddContentControl(ControlViewEnum.AndroidDeviceView, _adDeviceView, deviceInfo.SerialNumber);


                int devicesCount = 0;
                if (mainVM.MenuTabControlVM != null) {
                    if (mainVM.MenuTabControlVM.DeviceCollection != null) {
                        devicesCount = mainVM.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count();
                    }
                    if (devicesCount == 1) {
                        // The device becomes the visible content only while it is the sole Android
                        // device. With several devices, the current selection stays and the new
                        // control waits in the cache.
                        if (currentViewType == ControlViewEnum.AndroidDeviceView || currentViewType == ControlViewEnum.NoConnectView) {
                            mainVM.MenuTabControlVM.CurrSerialNumber = deviceInfo.SerialNumber;

                            MoveToiOSView?.AnimationConnectedPanel();
                            CurrControl = _adDeviceView;
                            if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView && mainVM.MenuTabControlVM != null) {
                                mainVM.MenuTabControlVM.SetCurrentAndriodDevice();
                            }
                        }
                    }


                    // Runs for every loaded device whenever the menu tab view model exists, even
                    // if its control is not shown.
                    adDeviceVM.CheckDevicePermission();
                }
                // Notifies listeners of the connected Android device whether or not the menu tab
                // exists.
                RadioNotification.getInstence().OnConnectAllDeviceEvent(MenuTabEnum.AndroidDevice, deviceInfo.SerialNumber);
            }));
        }
        /// <summary>
        /// Adb数据加载结果
        /// </summary>
        /// <param name="serialNumber"></param>
        private void AdDeviceVM_InitDataCompleteEvent(string serialNumber) {
            // Finishes one queued load. It resets loadCount, removes the completed serial, loads
            // the entry Last() returns if any remain, then checks local modules. The next device
            // is loaded directly, so loadCount stays 0 during that load.
            loadCount = 0;
            if (connectedAndroidList.ContainsKey(serialNumber.ToLower())) {
                connectedAndroidList.Remove(serialNumber.ToLower());
            }
            // Example: the queue holds A and B and A completes, so A is removed and B is loaded.
            // If A had already been removed by a disconnect, the Remove is skipped and the
            // remaining entry is still loaded.
            ARDeviceInfo deviceInfo = connectedAndroidList.Count > 0 ? connectedAndroidList.Last().Value : null;
            if (deviceInfo != null) {
                LoadDeviceDataToMenuTab(deviceInfo);
                OnLoadDeviceData(deviceInfo);
            }
            ModuleHelper.getInstence().CheckLocalModule();
        }

        /// <summary>
        /// 设备连接断开
        /// </summary>
        /// <param name="deviceInfo"></param>
        public void deviceMonitor_ARDeviceDisconnectEvent(ARDeviceInfo deviceInfo) {
            // Handles a USB or Wi-Fi disconnect. It tells the matching monitor, removes the
            // device's dialog and updates the queue and menu tab. For Wi-Fi, it replaces a visible
            // "wd:" notice with a "d:" disconnect notice.
            if (deviceInfo == null) { return; }
            LogMessager.WriteInfo("---------------------Disconnect:" + deviceInfo.DeviceName + "---------------------------");

            RemoveDeviceNotification(deviceInfo);

            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;
            if (mainVM != null) {
                mainVM.RemoveDeviceDialog(deviceInfo.SerialNumber);
            }
            if (mainVM.MenuTabControlVM != null) {
                RadioNotification notice = RadioNotification.getInstence();
                // If the device was still queued, another queued device (the one Last() returns)
                // is loaded in its place. Example: A and B are queued, A disconnects, and B is
                // loaded.
                if (connectedAndroidList != null && connectedAndroidList.ContainsKey(deviceInfo.SerialNumber.ToLower())) {
                    connectedAndroidList.Remove(deviceInfo.SerialNumber.ToLower());
                    var aDeviceInfo = connectedAndroidList.Count > 0 ? connectedAndroidList.Last().Value : null;
                    if (aDeviceInfo != null) {
                        LoadDeviceDataToMenuTab(aDeviceInfo);
                        OnLoadDeviceData(aDeviceInfo);
                    }
                }
                var arDeviceVM = pCach.MainWindowVM?.MenuTabControlVM?.GetCurrAndroidDeviceObject();
                // With nothing queued, the title falls back to MainWindow_id_10 when no current
                // Android device remains. loadCount is reset so the next connection loads at once.
                if (connectedAndroidList.Count == 0) {
                    if (arDeviceVM == null) {
                        pCach.MainWindowVM.selectDeviceNameKey = "MainWindow_id_10";
                        pCach.MainWindowVM.SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                    }
                    loadCount = 0;
                }

                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView) {
                    notice.OnDisconnectDeviceEvent(deviceInfo.SerialNumber);
                }
                try {
                    if (mainVM.MenuTabControlVM != null) {
                        // The menu entry is matched by the exact serial, unlike the lowercased
                        // queue keys. Exceptions while removing it are logged, and the
                        // notifications below still run.
                        DeviceDataViewModel deVM = mainVM.MenuTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == deviceInfo.SerialNumber);
                        if (deVM != null) {
                            RemoveMenuTabDevice(deVM, deviceInfo.SerialNumber);
                        }
                    }
                } catch (Exception ex) {
                    LogMessager.WriteInfo("Device disconnect exception:" + ex.Message);
                }
                notice.OnDisconnectRemoveTabEvent(deviceInfo.SerialNumber);
                notice.OnDisconnectAllDeviceEvent(MenuTabEnum.AndroidDevice, deviceInfo.SerialNumber);
            } else {
                LogMessager.WriteInfo("Ui currentViewType：" + currentViewType.ToString());
                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView && currentViewType == ControlViewEnum.NoConnectView) {
                    mainVM.selectDeviceNameKey = "MainWindow_id_10";
                    mainVM.SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                    this.CreateNoConnectView();
                }
                LogMessager.WriteInfo("Ui current device is null.");
            }

            //弹出提示窗口
            if (deviceInfo.ConnectType == DeviceConnectEnum.WiFi) {
                // CloseChildWindow reports whether a "wd:" window was closed. Only then is the
                // disconnect notice opened, tagged "d:" so the connected handler can close it.
                if (ToolsHelperView.CloseChildWindow("wd:" + deviceInfo.SerialNumber)) {
                    if (Application.Current != null) {
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            ToolsHelperView.OpenTipsWindow(new WiFiDisconnectView(1, deviceInfo.DeviceName), "d:" + deviceInfo.SerialNumber);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Routes the disconnect to the monitor that owns the connection type; other connection
        /// types are ignored. The USB branch needs _deviceMonitor to exist.
        /// </summary>
        private void RemoveDeviceNotification(ARDeviceInfo deviceInfo) {
            if (deviceInfo.ConnectType == DeviceConnectEnum.USB) {
                _deviceMonitor.DisConnection(deviceInfo);
            } else if (deviceInfo.ConnectType == DeviceConnectEnum.WiFi) {
                ARMonitorHttpWifiDevice.getInstence().DisConnection(deviceInfo);
            }
        }

        /// <summary>
        /// 触发设备断开提示窗口
        /// </summary>
        /// <param name="deviceDataVM"></param>
        /// <param name="serialNumber"></param>
        public void RemoveMenuTabDevice(DeviceDataViewModel deviceDataVM, string serialNumber) {
            // Removes a device's menu entry and cached control, then chooses what to show. For an
            // Android entry, isSelectView ends true only when no Android entries remain; then the
            // no-connect view is built, the help button shown and, if the menu is empty in the
            // Android or Move to Android view, the title reset. If entries remain and the removed
            // one was selected, selection moves to another device.
            ProgramCaches pCach = ProgramCaches.getInstence();
            pCach.MainWindowVM.MenuTabControlVM.RemoveDeviceDataViewModel(serialNumber);
            int devicesCount = 0;
            // Counted after removal, so 0 means the removed device was the last Android entry.
            if (deviceDataVM.MenuTypeEnum == MenuTabEnum.AndroidDevice) {
                devicesCount = pCach.MainWindowVM.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count();
            }
            CacheControlManger cCahceControl = CacheControlManger.getInstence();
            if (deviceDataVM.MenuTypeEnum == MenuTabEnum.AndroidDevice) {
                cCahceControl.RemoverControl(ControlViewEnum.AndroidDeviceView, serialNumber);
                bool isSelectView = false;
                if (deviceDataVM.SelectDevice) {
                    if (devicesCount > 0) {
                        SwitchToNextDeviceView(serialNumber);
                    } else {
                        isSelectView = true;
                    }
                } else {
                    isSelectView = devicesCount > 0 ? false : true;
                }
                if (isSelectView) {
                    if (deviceDataVM.MenuTypeEnum == MenuTabEnum.AndroidDevice) {
                        this.CreateNoConnectView();
                    }
                    if (Application.Current != null) {
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            if (pCach.MainWindowObject != null) {
                                pCach.MainWindowObject.helpBtn.Visibility = Visibility.Visible;
                            }
                        }));
                    }

                    //判断是否是非安卓界面切换
                    if (pCach.MainWindowVM.MenuTabControlVM.DeviceCollection.Count() == 0 &&
                        (pCach.MainWindowVM.CurrViewEnum == ControlViewEnum.AndroidView ||
                            pCach.MainWindowVM.CurrViewEnum == ControlViewEnum.MoveToAndroidView)) {
                        pCach.MainWindowVM.selectDeviceNameKey = "MainWindow_id_10";
                        pCach.MainWindowVM.SelDeviceName = LanguageResManager.GetResourceValue("MainWindow_id_10");
                    }
                } else {
                    if (deviceDataVM.SelectDevice) {
                        SwitchToNextDeviceView(serialNumber);
                    }
                }
            }

            //检测是否有设备列表
            if (pCach.MainWindowVM.MenuTabControlVM.DeviceCollection == null || pCach.MainWindowVM.MenuTabControlVM.DeviceCollection.Count <= 1) {
                // With one menu entry or none left, the multi-device mark is hidden.
                pCach.MainWindowVM.MultiDeviceMark = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Selects the first Android entry whose serial differs from the removed one and updates
        /// the title in the Android or Move to Android view. The content switches only in the
        /// Android view or while the no-connect state is active. If no other device exists, the
        /// Android view falls back to the no-connect screen.
        /// </summary>
        private void SwitchToNextDeviceView(string currentSeriaNumber) {
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;
            //切换到下一个设备
            DeviceDataViewModel nextDeviceDataVM = pCach.MainWindowVM.MenuTabControlVM.DeviceCollection.ToList().
                Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).ToList().Find(d => d.DeviceIdentity != currentSeriaNumber);
            if (nextDeviceDataVM != null) {
                nextDeviceDataVM.SelectDevice = true;
                // A hidden type label is made visible with the localised Android device name.
                if (nextDeviceDataVM.DeviceTypeVisual == Visibility.Collapsed) {
                    nextDeviceDataVM.DeviceTypeVisual = Visibility.Visible;
                    nextDeviceDataVM.deviceTypeNameKey = "nav_AndroidDevcie";
                    nextDeviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_AndroidDevcie");
                }
                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView || mainVM.CurrViewEnum == ControlViewEnum.MoveToAndroidView) {
                    mainVM.selectDeviceNameKey = string.Empty;
                    mainVM.SelDeviceName = nextDeviceDataVM.DeviceName;
                }
                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView || currentViewType == ControlViewEnum.NoConnectView) {
                    SwitchAndroidDeviceView();
                }
            } else {
                if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView) {
                    this.CreateNoConnectView();
                }
            }
        }

        /// <summary>
        /// Asks the user to enable debugging or trust the computer, and returns whether the monitor
        /// should continue; returns false at once without an application. An unauthorized device
        /// gets the trust window, and the result is its IsResult value after OpenTipsWindow
        /// returns. Otherwise the debug window flow runs, and a false answer resets the placeholder
        /// controls.
        /// </summary>
        private bool deviceMonitor_AROpenDebugModelEvent(string deviceName, string serialNumber, string vpid, bool isUnauthorized, bool isCheckDrive) {
            if (Application.Current == null) { return false; }
            WaitMainWindowLoaded();
            bool isContinue = false;
            if (isUnauthorized) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    TrustAndroidWindow window = new TrustAndroidWindow();
                    ToolsHelperView.OpenTipsWindow(window,"");
                    isContinue = window.IsResult;
                }));
            } else {
                isContinue = ShowDebugModelUI(isCheckDrive, deviceName, serialNumber, vpid);
                if (!isContinue) {
                    if (Application.Current != null) {
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                                noConnectView.InitNoConnectView();
                            }
                            if (AndroidConnectView != null) {
                                AndroidConnectView.InitNoConnectView();
                            }
                            if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                                AM_noConnectView.InitNoConnectView();
                            }
                        }));
                    }
                }
            }
            return isContinue;
        }

        /// <summary>
        /// Opens the debug-mode window unless an owned CommonLayeredWindow already carries this
        /// serial as its tag, which is the tag given to the window opened here, so each device gets
        /// one prompt. Half-second pauses surround the dispatcher call. When isCheckDrive is true,
        /// the driver install flow runs and false is returned whatever the user answered. When the
        /// window is skipped, the result stays true.
        /// </summary>
        private bool ShowDebugModelUI(bool isCheckDrive, string deviceName, string serialNumber, string vpid) {
            Thread.Sleep(500);
            bool isContinue = true;
            if (Application.Current == null) { return false; }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                bool isContinue2 = true;
                MainWindow win = ProgramCaches.getInstence().MainWindowObject;
                // The duplicate search runs only when the main window exists and the serial is
                // non-empty; otherwise the window is opened.
                if (win != null && win.OwnedWindows != null && !string.IsNullOrEmpty(serialNumber)) {
                    foreach (Window child in win.OwnedWindows) {
                        CommonLayeredWindow aWindow = child as CommonLayeredWindow;
                        if (aWindow != null && aWindow.Tag != null) {
                            string tag = aWindow.Tag.ToString();
                            if (serialNumber.Equals(tag)) {
                                isContinue2 = false;
                                break;
                            }
                        }
                    }
                }

                if (isContinue2) {
                    // Subscribed each time a window opens; deviceMonitor_AROpenDebugCompleteEvent
                    // removes the subscription when the event fires.
                    this._deviceMonitor.AROpenDebugCompleteEvent += new ARMonitorDevice.AROpenDebugCompleteHandler(deviceMonitor_AROpenDebugCompleteEvent);
                    ProgramCaches.getInstence();
                    OpenDebugWindow window = new OpenDebugWindow(deviceName);
                    ToolsHelperView.OpenTipsWindow(window,serialNumber);
                    isContinue = window.isContinue;
                }
            }));
            Thread.Sleep(500);
            if (isCheckDrive) {
                deviceMonitor_ARInstallADBDriveEvent(serialNumber, deviceName, vpid, false);
                return false;
            }
            return isContinue;
        }

        /// <summary>
        /// Unsubscribes itself. Then, while the no-connect state is active, it plays the panel
        /// animation and shows noConnectView again.
        /// </summary>
        private void deviceMonitor_AROpenDebugCompleteEvent() {
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (this._deviceMonitor != null) {
                        this._deviceMonitor.AROpenDebugCompleteEvent -= new ARMonitorDevice.AROpenDebugCompleteHandler(deviceMonitor_AROpenDebugCompleteEvent);
                    }
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        if (noConnectView == null) {
                            noConnectView = new AndroidNoConnectControl(false);
                        }
                        MoveToiOSView?.AnimationConnectedPanel();  //播放动画

                        CurrControl = noConnectView;
                    }
                }));
            }
        }

        /// <summary>
        /// 安卓安装usb驱动
        /// </summary>
        private void deviceMonitor_ARInstallADBDriveEvent(string serialNumber, string driverName, string vpid, bool isUniversal) {
            // Starts the ADB driver installer for a device identified by vpid. If the device's
            // status entry already reports an installed driver, the installer is skipped and
            // InstallDriverComplete(false) runs directly. Universal installs skip the
            // confirmation; others need the user's OK. The status entry is created or reused and
            // marked installing before the installer opens.
            if (Application.Current == null) { return; }
            // Lookup is by vpid, so a device reported again under the same vpid reuses its entry.
            InstallADBDriverStatusModel deviceStatusM = deviceInstallDriverDic.Find(d => d.DeviceUniqueId == vpid);
            if (deviceStatusM != null && deviceStatusM.IsAlreadyInstalDriver) {
                InstallDriverComplete(false);
                return;
            }
            WaitMainWindowLoaded();
            Application.Current.Dispatcher.Invoke(new Action(() => {
                bool isContinue = false;
                if (isUniversal) {
                    isContinue = true;
                } else {
                    isContinue = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("DeviceDriveInstallTips"),
                   ButtonType.OkCancel, false, "", ImageType.Alert);
                }
                if (isContinue) {
                    try {
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push,
                            "Driver Install",$"Start: [{driverName}_{ vpid}_{serialNumber}]");
                        MainWindow window = ProgramCaches.getInstence().MainWindowObject;
                        if (window != null) {
                            if (deviceStatusM == null) {
                                deviceStatusM = new InstallADBDriverStatusModel();
                                deviceStatusM.DeviceUniqueId = vpid;
                                deviceStatusM.DeviceSeriaNumber = serialNumber;
                                deviceStatusM.DriverName = driverName;
                                deviceStatusM.IsInstalling = true;
                                deviceInstallDriverDic.Add(deviceStatusM);
                            } else {
                                deviceStatusM.IsInstalling = true;
                            }
                            // RegisterHook runs before the installer opens, and the installer gets
                            // the main window's native handle as its parent.
                            window.RegisterHook();
                            IntPtr parent = new WindowInteropHelper(window).Handle;
                            InstallDriverTool.getInstence().OpenInstallDriverWindow(parent, driverName, vpid, isUniversal);
                        }
                    } catch (Exception ex) {
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push,
                            "Driver Install",$"Exception:{ex.Message}");
                        LogMessager.WriteInfo($"Message:{ex.Message},Stack{ex.StackTrace}");
                    }
                }
            }));
        }

        /// <summary>
        /// 驱动安装完成
        /// </summary>
        /// <param name="isSuccess"></param>
        public void InstallDriverComplete(bool isSuccess) {
            // Finishes an install using the first status entry still marked installing, clearing
            // that flag. On success with an entry, the monitor re-reads that device by serial and
            // vpid; on success without one, a success message is shown. On failure, a
            // NoConnectWindow tagged wificonnect is opened, which a later Wi-Fi connection closes.
            string driverName = "";
            string deviceVpid = "";
            InstallADBDriverStatusModel deviceInstallDriveM = deviceInstallDriverDic.Find(d => d.IsInstalling);
            if (deviceInstallDriveM != null) {
                deviceInstallDriveM.IsInstalling = false;
                deviceInstallDriveM.InstallStatus = false;
                driverName = deviceInstallDriveM.DriverName;
                deviceVpid = deviceInstallDriveM.DeviceUniqueId;
            }
            if (isSuccess) {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push,
                    "Driver_Install", $"Success: [{driverName}_{ deviceVpid}]");
                if (deviceInstallDriveM != null) {
                    deviceInstallDriveM.InstallStatus = true;
                    // _deviceMonitor must already exist here, as MonitorAndroid creates it.
                    _deviceMonitor.ReGetConnectedDevice(deviceInstallDriveM.DeviceSeriaNumber, deviceInstallDriveM.DeviceUniqueId);
                } else {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("INSTALLTING_ADB_DRIVE_SUCCESS"),
                            ButtonType.Ok, false, "");
                }
            } else {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Push,
                    "Driver_Install", $"Failed: [{driverName}_{ deviceVpid}]");
                if (deviceInstallDriveM != null) {
                    deviceInstallDriveM.InstallStatus = false;
                }
                if (Application.Current != null) {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        ToolsHelperView.OpenTipsWindow(new NoConnectWindow {
                            WindowsTitle = { Text = LanguageResManager.GetResourceValue("ScanQRWindowInstallDriverFailedTitle") },
                        }, "wificonnect");
                    }));
                }
            }
        }
        #endregion
        #region MobileHome
        /// <summary>
        /// Opens the NoConnectWindow tagged wificonnect with the driver-failure title and resets
        /// the placeholder controls. The tag lets CloseWifiDeviceWindow close the window when a
        /// Wi-Fi device connects.
        /// </summary>
        private void deviceMonitor_QRScanConnectEvent() {
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    ToolsHelperView.OpenTipsWindow(new NoConnectWindow {
                        WindowsTitle = { Text = LanguageResManager.GetResourceValue("ScanQRWindowInstallDriverFailedTitle") },
                    },"wificonnect");
                    if (noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        noConnectView.InitNoConnectView();
                    }
                    if (AndroidConnectView != null) {
                        AndroidConnectView.InitNoConnectView();
                    }
                    if (AM_noConnectView != null && currentViewType == ControlViewEnum.NoConnectView) {
                        AM_noConnectView.InitNoConnectView();
                    }
                }));
            }
        }
        #endregion
        #region SwitchView
        /// <summary>
        /// Shows the cached manager control of the current Android device. If the state says device
        /// view but no Android device exists, CreateNoConnectView runs first (animating when
        /// isAnimation is true). That sets the state to NoConnectView, so the second block is
        /// skipped. The control lookup happens on the caller's thread; only the assignment and
        /// animation run on the dispatcher.
        /// </summary>
        public void SwitchAndroidDeviceView(bool isAnimation = true) {
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = pCach.MainWindowVM;
            CacheControlManger cCahceControl = CacheControlManger.getInstence();
            if (currentViewType == ControlViewEnum.AndroidDeviceView) {
                if (mainVM.MenuTabControlVM == null || !mainVM.MenuTabControlVM.CheckExistAndroidDevice()) {
                    this.CreateNoConnectView(!isAnimation);
                }
            }
            if (currentViewType == ControlViewEnum.AndroidDeviceView && mainVM.MenuTabControlVM != null) {
                var serialN = mainVM.MenuTabControlVM.GetCurrAndroidDeviceSerialNumber();

                UserControl deviceControl = cCahceControl.GetContentControl(ControlViewEnum.AndroidDeviceView, serialN);
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (isAnimation) {
                        MoveToiOSView?.AnimationConnectedPanel();
                    }
                    CurrControl = deviceControl;
                    if (mainVM.CurrViewEnum == ControlViewEnum.AndroidView && mainVM.MenuTabControlVM != null) {
                        mainVM.MenuTabControlVM.SetCurrentAndriodDevice();
                    }
                }));
            }
        }

        /// <summary>
        /// 切换到设备视图 包含返回和切换设备 安卓文件管理显示
        /// </summary>
        public void OnBackToDeviceView() {
            // Entry point for going back or switching devices; runs SwitchAndroidDeviceView with
            // animation on the dispatcher thread.
            if (Application.Current == null) { return; }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                SwitchAndroidDeviceView();
            }));
        }
        #endregion

        #region Method

        #region 等待主页面加载完成后显示
        /// <summary>
        /// 等待主页面完成后弹出提示信息
        /// </summary>
        void WaitMainWindowLoaded() {
            // Polls every three seconds until the main window object exists and its GuideBorder is
            // not visible; returns at once if the application is gone. Each pass sleeps the
            // calling thread, so the caller waits at least three seconds even when the window is
            // ready. Calling it on the dispatcher thread would freeze the UI for that time.
            ProgramCaches pCach = ProgramCaches.getInstence();
            bool isWait = true;
            bool isLoadedWindow = false;
            while (isWait) {
                if (Application.Current == null) {
                    isWait = false;
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (pCach.MainWindowObject != null) {
                        isLoadedWindow = true;
                    }
                }));
                Thread.Sleep(3000);

                //提示安卓连接设备
                if (isLoadedWindow) {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        // The wait continues for as long as GuideBorder is visible.
                        if (pCach.MainWindowObject.GuideBorder.Visibility != Visibility.Visible) {
                            isWait = false;
                        }
                    }));
                }
                if (!isWait) {
                    break;
                }
            }
        }

        /// <summary>
        /// 提示安卓连接设备操作步骤
        /// </summary>
        void TipAndoidConnected() {
            // Schedules the Move to iOS tips when the home view's base control is not already a
            // MoveToiOSControl. A new thread waits for the main window, pauses one second, then
            // asks the main window to open the tips.
            if (Application.Current == null) { return; }
            bool isTipConnect = true;
            ProgramCaches pCach = ProgramCaches.getInstence();
            HomeMainViewModel homeMainVM = pCach.MainWindowVM;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (homeMainVM.BaseControl is MoveToiOSControl) {
                    isTipConnect = false;
                }
            }));
            if (isTipConnect) {
                Thread thnd = new Thread(new ThreadStart(() => {
                    WaitMainWindowLoaded();
                    Thread.Sleep(1000);
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        if (pCach.MainWindowObject != null) {
                            pCach.MainWindowObject.OpenMoveToiOSTips();
                        }
                    }));
                })) {
                    Name = "TipAndroidThread"
                };
                thnd.Start();
            }
        }

        /// <summary>
        /// 检测设备版本是否小于6.0
        /// </summary>
        /// <returns></returns>
        public bool CheckDeviceLessThan6Version() {
            // Returns true only when a current Android device with base data reports a version
            // below 6.0.0 after ToolsHelperView.ConverStringToVersion. No current device, or no
            // base data, gives false; for example a converted 5.1.1 gives true.
            bool result = false;
            DeviceDataViewModel ddVM = ProgramCaches.getInstence().MainWindowVM.MenuTabControlVM?.GetCurrAndroidDeviceObject();
            if (ddVM != null && ddVM._arDevice.DeviceBaseData != null) {
                Version md = new Version("6.0.0");
                if (ToolsHelperView.ConverStringToVersion(ddVM._arDevice.DeviceBaseData.androidVersion) >= md) {
                    result = false;
                } else {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Closes, on the dispatcher thread, the first owned CommonLayeredWindow whose tag equals
        /// tag. Other windows and any later matches stay open.
        /// </summary>
        public void CloseWifiDeviceWindow(string tag) {
            if (Application.Current == null) { return; }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                var map = (mainWindow).OwnedWindows;
                if (map != null && map.Count > 0) {
                    foreach (Window win in map) {
                        if (win is CommonLayeredWindow) {
                            var child = win as CommonLayeredWindow;
                            if (child.Tag != null) {
                                if (child.Tag.ToString() == tag) {
                                    child.Close();
                                    break;
                                }
                            }
                        }
                    }
                }
            }));
        }

        #endregion
        #region Interface
        /// <summary>
        /// Returns the device monitor, which is null until MonitorAndroid's thread has created it.
        /// </summary>
        public ARMonitorDevice GetMonitorDevice() {
            if (_deviceMonitor != null) {
                return _deviceMonitor;
            }
            return null;
        }

        /// <summary>
        /// Disposes the query configuration and drops the reference to the device manager control.
        /// The monitors and event subscriptions are left as they are.
        /// </summary>
        public void DisposeData() {
            QueryConfigManager.Dispose();
            _adDeviceView = null;
        }
        #endregion
        #region 搜索文件
        /// <summary>
        /// 搜索文件
        /// </summary>
        /// <param name="searchData">文件名称</param>
        public void SearchData(string searchData) {
            // Passes the search text down the chain of manager control, AndroidDeviceViewModel,
            // ARDetailBaseControlViewModel and current DetailManagerBase. If any link is missing
            // or of another type, nothing happens. The search runs on the dispatcher, and
            // lastSearchData is stored afterwards on the caller's thread.
            if (CurrControl != null && CurrControl is AndroidManagerControl) {
                AndroidManagerControl managerControl = CurrControl as AndroidManagerControl;
                if (managerControl.DataContext is AndroidDeviceViewModel) {
                    AndroidDeviceViewModel aDeviceVM = managerControl.DataContext as AndroidDeviceViewModel;
                    if (aDeviceVM.ArDetailBaseView.DataContext is ARDetailBaseControlViewModel) {
                        ARDetailBaseControlViewModel detaileBaseVM = aDeviceVM.ArDetailBaseView.DataContext as ARDetailBaseControlViewModel;
                        if (detaileBaseVM.CurrDetailView != null && detaileBaseVM.CurrDetailView.DataContext is DetailManagerBase) {
                            DetailManagerBase ARDetailViewModel = detaileBaseVM.CurrDetailView.DataContext as DetailManagerBase;
                            if (Application.Current != null) {
                                Application.Current.Dispatcher.Invoke(new Action(() => {
                                    ARDetailViewModel.SearchData(searchData);
                                }));
                            }
                            ARDetailViewModel.lastSearchData = searchData;
                        }
                    }
                }
            }
        }
        #endregion
        int _clickcount = 0;
        /// <summary>
        /// Reports success at once with a null sender; no permission check takes place here.
        /// </summary>
        public void CheckDevicePermission(ARDeviceInfo aRDeviceInfo, Action<object, bool> resultAction) {
            if (resultAction != null) {
                resultAction(null, true);
            }
        }

        /// <summary>
        /// Opens the permission check window for the given address and port, and closes it from the
        /// callback that forwards the result and this instance to resultAction. _clickcount rejects
        /// calls that arrive before a previous call has reset it to 0. If the callback already ran
        /// before this point, the window is not opened.
        /// </summary>
        public void CheckDeviceStatus(string iPAddressPort, Action<object, bool> resultAction) {
            if (_clickcount++ > 0) { return; }
            bool isChecking = false;
            CheckPermissionsView window = new CheckPermissionsView(iPAddressPort, (sender, isRet) => {
                isChecking = true;
                (sender as CheckPermissionsView)?.Close();
                resultAction?.Invoke(this, isRet);
            });
            if (!isChecking) {
                ToolsHelperView.OpenTipsWindow(window,"");
            }
            _clickcount = 0;
        }
        #endregion

    }
}
