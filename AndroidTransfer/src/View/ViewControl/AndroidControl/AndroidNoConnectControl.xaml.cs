/*
 * Implements the WPF view shown while no Android device is connected, in one of two variants
 * (mover or device manager) chosen once in the constructor. A checkbox toggles animated USB and
 * Wi-Fi guidance panels. ConnetingSwitchImage switches to a "connecting" state and stops the
 * one-minute wait timer, while CloseSwitchTimer and InitNoConnectView reset the view and restart
 * that timer. SwitchControl(true) enters an error state and stores the failing device's serial,
 * VPID and driver name, which InstallDriver_Click later needs to launch the driver installer.
 * Wi-Fi monitor events and language-change notifications arrive from singletons and update the
 * view on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using ToolsHelper.SysLog;
using CommonModelLibrary.Model;
using System.Windows.Threading;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.ViewControl.AndroidMover;
using System.IO;
using System.IO.Ports;
using AdHttpCommLibrary.MonitorDevice;
using AndroidTransfer.ViewModel.AndroidViewModel;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Collections;
using ToolsHelper.GoogleTracing;
using ToolsHelper.Plist;
using System.Windows.Controls.Primitives;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// AndroidNoConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class AndroidNoConnectControl : UserControl
    {
        /// <summary>
        /// Set true only on the error path of SwitchControl, and back to false by InitNoConnectView
        /// or SwitchControl(false).
        /// </summary>
        public bool isErrorControl = false;
        private bool isAMView = false;
        /// <summary>
        /// Static, so it is shared by every instance; once set by a Wi-Fi connecting event or the
        /// "never mention" button, the QR tip is collapsed whenever it becomes visible in any
        /// instance.
        /// </summary>
        private static bool isNoShowTip = false;
        /// <summary>
        /// Resource key and format argument of the current tip, kept so
        /// RadioNotification_UpdateLanguageEvent can re-resolve the text in the new language;
        /// CloseAnimation clears them.
        /// </summary>
        private string notConnectKey = string.Empty;
        private string notConnectValue = string.Empty;
        /// <summary>
        /// Records which guidance panel is showing; written by AnimationConnectTypePanel, and set
        /// to false by ConnetingSwitchImage when the control is not loaded yet.
        /// </summary>
        private bool isWifiConnectShow = true;
        /// <summary>
        /// Created lazily by CreateConnectWaitTimer and set back to null whenever it is stopped, so
        /// null means no wait timer exists.
        /// </summary>
        DispatcherTimer _connectWaitTimer = null;

        /// <summary>
        /// Guards ConnetingSwitchImage so the connecting state is entered once; CloseAnimation and
        /// the error path of SwitchControl reset it.
        /// </summary>
        bool isConnected;
        private ARDeviceInfo _aRDevice;
        private bool isAnimation;
        public AndroidNoConnectControl(bool isAndroidMoverView)
        {
            InitializeComponent();
            this.isAMView = isAndroidMoverView;
            this.SetTextDisplay(isAMView);
            ARMonitorHttpWifiDevice monitorDeviceObj2 = ARMonitorHttpWifiDevice.getInstence();
            // The Wi-Fi monitor is a process-wide singleton, so each constructed control adds its
            // own three handlers to it here, once per instance rather than per load.
            monitorDeviceObj2.ARConnectingWifiEvent += new ARMonitorHttpWifiDevice.ARConnectingWifiHandler(ConnectControl_ARConnectingWifiEvent);
            monitorDeviceObj2.ARWifiQRInvalidEvent += new ARMonitorHttpWifiDevice.ARWifiQRInvalidHandler(ConnectControl_ARWifiQRInvalidEvent);
            monitorDeviceObj2.ARConnectErrorWifiEvent += new ARMonitorHttpWifiDevice.ARConnectErrorWifiHandler(ConnectControl_ARConnectErrorWifiEvent);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
        }

        private bool isErrorLoaded = false;
        /// <summary>
        /// Identity of the device that failed to connect, filled by SwitchControl(true) and cleared
        /// by SwitchControl(false); InstallDriver_Click refuses to start when all three are empty.
        /// </summary>
        private string connectFailedNumber = "";
        private string connectFailedVPID = "";
        private string connectFailedName = "";
        /// <summary>
        /// Separate from FrameworkElement.IsLoaded: it becomes true on the first Loaded event and
        /// is never reset here, and SwitchControl and ConnectType_Checked use it to defer or skip
        /// UI work.
        /// </summary>
        private bool isLoaded = false;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isAMView)
                UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_NotConnect_AndroidMover);
            else
                UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_NotConnect_DeviceManager);
            this.CheckQRTipsShow();
            isLoaded = true;
            RadioNotification currentRadioNotifi = RadioNotification.getInstence();
            // Removing before adding keeps repeated Loaded events from stacking duplicate
            // handlers; the removal matches because delegates compare equal by target and method.
            currentRadioNotifi.UpdateLanguageEvent -= new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);
            currentRadioNotifi.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);

            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowVM != null)
            {
                cache.MainWindowVM.TopBorderThickness = new Thickness(0);
            }
            // Each load starts the wait timer, reusing the existing instance if one is still held.
            CreateConnectWaitTimer();
        }

        /// <summary>
        /// Shows the mover panel or the device-manager panel and picks the matching title resource
        /// key.
        /// </summary>
        private void SetTextDisplay(bool isAMView)
        {
            if (isAMView)
            {
                DM_Panel.Visibility = System.Windows.Visibility.Collapsed;
                AM_Panel.Visibility = System.Windows.Visibility.Visible;
                TitleTips.Text = LanguageResManager.GetResourceValue("AM_Disconnect_Title_1");
            }
            else
            {
                DM_Panel.Visibility = System.Windows.Visibility.Visible;
                AM_Panel.Visibility = System.Windows.Visibility.Collapsed;
                TitleTips.Text = LanguageResManager.GetResourceValue("DM_Disconnect_Title_2");
            }
        }

        /// <summary>
        /// The language event may be raised off the UI thread, so the update is marshalled with a
        /// synchronous Dispatcher.Invoke.
        /// </summary>
        private void RadioNotification_UpdateLanguageEvent()
        {
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (!string.IsNullOrEmpty(notConnectKey) && NoconnectTip.Visibility == System.Windows.Visibility.Visible)
                {
                    string differentText = LanguageResManager.GetResourceValue(notConnectKey);
                    // Resources containing a placeholder are formatted with the stored value, e.g.
                    // "Device {0} not found" with value "ABC" becomes "Device ABC not found".
                    if (differentText.Contains("{"))
                        differentText = String.Format(differentText, notConnectValue);
                    NoconnectTip.Text = differentText;
                    NoconnectTip.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // With no stored key, or with the tip already hidden, the tip stays collapsed
                    // rather than being re-resolved.
                    NoconnectTip.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The title is re-resolved on every language change, whatever the tip state.
                TitleTips.Text = isAMView ? LanguageResManager.GetResourceValue("AM_Disconnect_Title_1") : LanguageResManager.GetResourceValue("DM_Disconnect_Title_2");
            }));
        }

        /// <summary>
        /// Resets to the normal no-connect view; it must run on the UI thread because it touches
        /// the elements directly.
        /// </summary>
        public void InitNoConnectView()
        {
            this.isErrorControl = false;
            ErrorControl.Content = null;
            // Passing null to BeginAnimation removes any running or held opacity animation;
            // without it, the local Opacity value set next would be overridden by the animation.
            ErrorControl.BeginAnimation(UIElement.OpacityProperty, null);
            ErrorControl.Opacity = 0;
            ErrorControl.Visibility = System.Windows.Visibility.Collapsed;
            this.NoConnectGrid.Visibility = System.Windows.Visibility.Visible;
            this.NoConnectGrid.BeginAnimation(UIElement.OpacityProperty, null);
            this.NoConnectGrid.Opacity = 1;
            this.isErrorLoaded = true;
            // The connecting indicator and tip are reset asynchronously by CloseSwitchTimer, so
            // that part finishes after this method returns.
            CloseSwitchTimer();
        }

        /// <summary>
        /// An empty or null Message leaves the current tip, key and value untouched; otherwise the
        /// key and value are kept for relocalization. The tip is written directly, so callers must
        /// be on the UI thread.
        /// </summary>
        public void SetMsgToConnect(string Message, string Key, string value = null)
        {
            if (!string.IsNullOrEmpty(Message))
            {
                notConnectKey = Key;
                notConnectValue = value;
                NoconnectTip.Text = Message;
                NoconnectTip.Visibility = System.Windows.Visibility.Visible;
                if (Application.Current == null)
                    return;
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                }));
            }
        }
        /// <summary>
        /// Called when a device starts connecting; the device is stored and the wait timer is torn
        /// down (handler detached, stopped, nulled) so it cannot tick during the connection.
        /// </summary>
        public void ConnetingSwitchImage(ARDeviceInfo aRDevice)
        {
            this._aRDevice = aRDevice;
            if (_connectWaitTimer != null)
            {
                _connectWaitTimer.Tick -= OnConnectWaitTime;
                _connectWaitTimer.Stop();
                _connectWaitTimer = null;
            }
            // Only the first call after a reset changes the UI; later calls just replace _aRDevice
            // until CloseAnimation or SwitchControl clears isConnected.
            if (!isConnected)
            {
                // Before the first load, only the flag is recorded instead of changing the switch.
                if (isLoaded)
                    switchType.IsChecked = true;
                else
                    isWifiConnectShow = false;
                isConnected = true;
                P_USBPanel_connecting.Visibility = Visibility.Visible;
                P_USBPanel_connecting.IsChecked = true;
            }
        }
        /// <summary>
        /// The reset work is handed to a background thread, which immediately dispatches
        /// CloseAnimation's body to the UI thread and blocks until it finishes; callers therefore
        /// return before the view has changed.
        /// </summary>
        public void CloseSwitchTimer()
        {
            Thread closeThread = new System.Threading.Thread(new ThreadStart(CloseAnimation))
            {
                Name = "CloseAnimationThread",
                IsBackground = true,
            };
            closeThread.Start();
        }

        /// <summary>
        /// Clears the stored tip, clears isConnected so ConnetingSwitchImage can act again,
        /// restarts the wait timer, and swaps the connecting indicator back to the USB panel.
        /// </summary>
        private void CloseAnimation()
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                this.notConnectKey = string.Empty;
                this.notConnectValue = string.Empty;
                NoconnectTip.Visibility = System.Windows.Visibility.Collapsed;
                this.isConnected = false;
                CreateConnectWaitTimer();

                P_USBPanel_usb.Visibility = System.Windows.Visibility.Visible;
                P_USBPanel_connecting.IsChecked = false;
                P_USBPanel_connecting.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// One timer with a one-minute interval is built lazily; a DispatcherTimer raises Tick on
        /// the dispatcher of the thread that created it, here the UI thread.
        /// </summary>
        private void CreateConnectWaitTimer()
        {
            if (_connectWaitTimer == null)
            {
                _connectWaitTimer = new DispatcherTimer();
                _connectWaitTimer.Tick += new EventHandler(OnConnectWaitTime);
                _connectWaitTimer.Interval = TimeSpan.FromMinutes(1);
            }
            _connectWaitTimer.Start();
        }

        /// <summary>
        /// The timer is one-shot: it is stopped and dropped on the first tick, so the next
        /// CreateConnectWaitTimer builds a new one. The method then filters the main view model's
        /// device collection for Android entries.
        /// </summary>
        private void OnConnectWaitTime(object sender, EventArgs e)
        {
            if (_connectWaitTimer != null)
            {
                _connectWaitTimer.Stop();
                _connectWaitTimer = null;
            }
            HomeMainViewModel CurrentMainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (CurrentMainViewModel != null)
            {
                if (CurrentMainViewModel.MenuTabControlVM != null && CurrentMainViewModel.MenuTabControlVM.DeviceCollection != null)
                {
                    var CurrentDevice = CurrentMainViewModel.MenuTabControlVM.DeviceCollection.ToList().FindAll(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                    if (CurrentDevice != null && CurrentDevice.Count > 0)
                    {
                       
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal dialog, centred on the main window when one is cached and at the default
        /// position otherwise; ShowDialog blocks until it closes.
        /// </summary>
        private void OpenUnableToConnectDevcieTips()
        {
            ProgramCaches cache = ProgramCaches.getInstence();
            var NoConnectWindow = new NoConnectWindow();
            if (cache.MainWindowObject != null)
            {
                NoConnectWindow.Owner = cache.MainWindowObject;
                NoConnectWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            NoConnectWindow.ShowDialog();
        }


        private void OtherInstal_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new ConnectHelpWidthOther(), "");
        }

        /// <summary>
        /// Records an analytics action for switching to Wi-Fi, tagged with the current culture
        /// domain.
        /// </summary>
        private void Wifi_QR_Init()
        {
            string currentLanguage = AndroidTransfer.Utilities.LanguageResManager.GetCultureDomainName();
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.SwitchDriver, "Switch Wifi Connect", currentLanguage);
        }

        /// <summary>
        /// 切换控制
        /// </summary>
        /// <param name="isError">true错误提示页面false正常提示链接页面</param>
        public void SwitchControl(bool isError, string SerialNumber = "", string vpid = "", string driverName = "", bool isOpened = false)
        {
            DoubleAnimation animation1 = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(500)
            };
            DoubleAnimation animation2 = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(500),
                BeginTime = TimeSpan.FromMilliseconds(300)
            };

            // The error path runs as a task so it can wait for the view without blocking the
            // caller.
            if (isError)
            {
                FunctionInvoke.InvokeByTaskFactory(new Action(() =>
                {
                    // Before the first load it polls once per second until MainWindowObject is
                    // set, then waits up to five more seconds (n counts 1 to 5) for isLoaded
                    // before continuing either way.
                    if (!isLoaded)
                    {
                        while (true)
                        {
                            if (ProgramCaches.getInstence().MainWindowObject == null)
                            {
                                Thread.Sleep(1000);
                            }
                            else
                            {
                                int n = 0;
                                while (!isLoaded && n < 5)
                                {
                                    n++;
                                    Thread.Sleep(1000);
                                }
                                break;
                            }
                        }
                    }
                    FunctionInvoke.InvokeByMainThread(new Action(() =>
                    {
                        // Stores the failing device identity, returns the indicator to the USB
                        // panel, and marks the control as being in the error state.
                        this.connectFailedNumber = SerialNumber;
                        this.connectFailedVPID = vpid;
                        this.connectFailedName = driverName;
                        P_USBPanel_usb.Visibility = Visibility.Visible;
                        P_USBPanel_connecting.IsChecked = false;
                        P_USBPanel_connecting.Visibility = Visibility.Collapsed;
                        NoconnectTip.Visibility = Visibility.Collapsed;
                        this.isErrorControl = true;
                        isConnected = false;
                        // The USB-unavailable dialog appears only when the caller has not opened
                        // one already and the control is loaded; a true result unchecks switchType
                        // on both views held by MoveToiOSVM, and any exception there is only
                        // logged.
                        if (!isOpened && isLoaded && ToolsHelperView.OpenConfirmWindow("", ButtonType.OkTryWiFi, false, "USBNotAvaliable", ImageType.Alert))
                        {
                            ProgramCaches ca = ProgramCaches.getInstence();
                            if (ca.MoveToiOSVM != null)
                            {
                                try
                                {
                                    ca.MoveToiOSVM.noConnectView.switchType.IsChecked = false;
                                    ca.MoveToiOSVM.AM_noConnectView.switchType.IsChecked = false; 
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo(string.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
                                }
                            }
                        }
                    }));
                }), 0);
            }
            else
            {
                // Clearing the identity makes InstallDriver_Click show the no-device alert instead
                // of starting an install.
                this.connectFailedNumber = "";
                this.connectFailedVPID = "";
                this.connectFailedName = "";
                this.isErrorControl = false;
            }
        }
        private void OpacityAnimation_Completed1(object sender, EventArgs e)
        {
            // Resets the error state after a fade-out and drops the error content.
            isErrorLoaded = false;
            ErrorControl.Content = null;
            ErrorControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void OpacityAnimation_Completed(object sender, EventArgs e)
        {
            // Hides the normal grid once its fade has ended and marks the error view as loaded.
            this.isErrorLoaded = true;
            this.NoConnectGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        internal void initErrorInfo(string SerialNumber, string vpid)
        {

        }
        /// <summary>
        /// Analytics fire only for Wi-Fi and only when the built-in IsLoaded is true, while the
        /// panel swap depends on the isLoaded field.
        /// </summary>
        private void ConnectType_Checked(bool isWifi)
        {
            if (isWifi && this.IsLoaded)
                this.Wifi_QR_Init();
            if (isLoaded)
                AnimationConnectTypePanel(isWifi);
        }
        /// <summary>
        /// Fades the outgoing panel to 0 over 100 ms from its current opacity; only when that
        /// finishes are the visibilities swapped and the incoming panel faded to 1 over 200 ms. For
        /// example, isWifiConnect true hides USB_Panel and shows Wifi_Panel.
        /// </summary>
        private void AnimationConnectTypePanel(bool isWifiConnect)
        {
            this.isWifiConnectShow = isWifiConnect;
            Panel hiddenPanel = !isWifiConnect ? Wifi_Panel : (Panel)USB_Panel;
            Panel displayPanel = (!isWifiConnect ? USB_Panel : (Panel)Wifi_Panel);

            QuadraticEase ease = new QuadraticEase();
            ease.EasingMode = EasingMode.EaseOut;

            QuadraticEase displayEase = new QuadraticEase();
            displayEase.EasingMode = EasingMode.EaseIn;

            DoubleAnimation showAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(100));
            showAnimation.EasingFunction = ease;
            showAnimation.Completed += delegate (object sender, EventArgs e)
            {
                hiddenPanel.Visibility = System.Windows.Visibility.Collapsed;
                displayPanel.Visibility = System.Windows.Visibility.Visible;
                DoubleAnimation showAnimation1 = new DoubleAnimation(1, TimeSpan.FromMilliseconds(200));
                showAnimation1.EasingFunction = displayEase;
                displayPanel.BeginAnimation(UIElement.OpacityProperty, showAnimation1);
            };
            hiddenPanel.BeginAnimation(UIElement.OpacityProperty, showAnimation);
        }
        /// <summary>
        /// A checked switch selects the USB panel and an unchecked switch selects Wi-Fi.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.ConnectType_Checked(false);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ConnectType_Checked(true);
        }
        /// <summary>
        /// Places the popup directly above the target (y equals minus the popup height). Otherwise
        /// it is centred: for a popup 200 wide over a target 40 wide, x = -(200-40)/2 = -80. When
        /// the culture domain contains "ar", x = -(200+40)/2 = -120.
        /// </summary>
        private CustomPopupPlacement[] PopupPlacementCallBack(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[1];
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                ttplaces[0] = new CustomPopupPlacement(new Point(-(popupSize.Width + targetSize.Width) / 2, -popupSize.Height), PopupPrimaryAxis.None);
            }
            else
            {
                ttplaces[0] = new CustomPopupPlacement(new Point(-(popupSize.Width - targetSize.Width) / 2, -popupSize.Height), PopupPrimaryAxis.None);
            }
            return ttplaces;
        }

        private void OpenUSBDebug_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new OpenDebugWindow(), "");
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            string webUrl = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("SupportUrl");
            string currentLanguage = AndroidTransfer.Utilities.LanguageResManager.GetCultureDomainName();
            // A culture domain containing "jp" switches to the JP support resource; nothing opens
            // if the chosen value is empty.
            if (currentLanguage.Contains("jp"))
            {
                webUrl = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("SupportUrl_JP");
            }

            if (!String.IsNullOrEmpty(webUrl))
                AndroidTransfer.Utilities.ToolsHelperView.OpenWebPage(webUrl);
        }

        private void OpenMTP_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new MTPWindow(), "");
        }

        private void InstallDriver_Click(object sender, RoutedEventArgs e)
        {
            // Without a failing device recorded by SwitchControl(true), there is nothing to
            // install, so only an alert is shown.
            if (string.IsNullOrEmpty(this.connectFailedVPID) && string.IsNullOrEmpty(this.connectFailedNumber) && string.IsNullOrEmpty(this.connectFailedName))
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iTunes_Nothave_toDevices"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            // The install starts only if the user answers yes, and it also needs a cached main
            // window, whose handle owns the installer window.
            if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Connect_Fail_UsbModel_Tip"), ButtonType.YesNO, false, "", ImageType.Alert))
            {
                try
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.SwitchDriver, "Driver Install", "Start: [" + connectFailedName + "_" + connectFailedVPID + "_" + connectFailedNumber + "]");
                    MainWindow window = ProgramCaches.getInstence().MainWindowObject;
                    if (window != null)
                    {
                        InstallADBDriverStatusModel driverModel = new InstallADBDriverStatusModel();
                        driverModel.DeviceUniqueId = this.connectFailedVPID;
                        driverModel.DeviceSeriaNumber = this.connectFailedNumber;
                        driverModel.DriverName = this.connectFailedName;
                        driverModel.IsInstalling = true;
                        // The hook is registered on the main window before the installer is opened
                        // with that window's handle.
                        window.RegisterHook();

                        IntPtr currentHwnd = new WindowInteropHelper(window).Handle;
                        InstallDriverTool.getInstence().OpenInstallDriverWindow(currentHwnd, this.connectFailedName, this.connectFailedVPID, false);
                    }
                }
                catch (Exception ex)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.SwitchDriver, "Driver Install", "Exception:" + ex.Message);
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
                }
            }


        }

        #region QrToolTips

        private void CheckQRTipsShow()
        {
        }

        /// <summary>
        /// Raised by the Wi-Fi monitor, possibly off the UI thread, so the collapse is dispatched
        /// to the main thread; the static flag also keeps the tip hidden in other instances.
        /// </summary>
        private void ConnectControl_ARConnectingWifiEvent(ARDeviceInfo deviceInfo)
        {
            isNoShowTip = true;
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                QrTipBorder.Visibility = System.Windows.Visibility.Collapsed;
            }));
        }

        private void ConnectControl_ARConnectErrorWifiEvent(ARDeviceInfo deviceInfo, int StatusCode)
        {
        }

        private void ConnectControl_ARWifiQRInvalidEvent(bool isInvalid)
        {
        }

        /// <summary>
        /// Whenever the QR tip becomes visible while the static flag is set, it is collapsed again
        /// at once.
        /// </summary>
        private void QrTipBorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool)
            {
                bool boolValue = (bool)e.NewValue;
                if (boolValue && AndroidNoConnectControl.isNoShowTip)
                {
                    this.QrTipBorder.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Hides the tip for the session, then persists the choice in the config plist if the file
        /// exists.
        /// </summary>
        private void NeverMentionBtn_Click(object sender, RoutedEventArgs e)
        {
            isNoShowTip = true;
            QrTipBorder.Visibility = System.Windows.Visibility.Collapsed;

            if (File.Exists(ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath))
            {
                object plistObj = null;
                Dictionary<string, object> configDic = null;
                try
                {
                    plistObj = PListReadWrite.readPlist(ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath);
                    if (plistObj != null && plistObj is Dictionary<string, object>)
                    {
                        configDic = plistObj as Dictionary<string, object>;
                        // The entry is written only when the key is absent; an existing IsQRTip
                        // value is left as it is, and read or write errors are logged as ERROR.
                        if (!configDic.ContainsKey("IsQRTip"))
                        {
                            configDic.Add("IsQRTip", "true");
                            PListReadWrite.writeBinary(configDic, ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath);
                        }
                    }
                }
                catch (Exception ex) { LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR); }
            }
        }
        #endregion
    }
}
