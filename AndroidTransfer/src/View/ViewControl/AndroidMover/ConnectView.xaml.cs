/*
 * Shows a connection-help window with USB and Wi-Fi tabs. On load it binds to the cached
 * MoveToiOSViewModel, or creates one that starts Android monitoring, and stores itself on that
 * view model; closing clears the link. The public methods let whoever holds that reference change
 * the window. ConnetingSwitchImage shows the "connecting" panel, and CloseSwitchTimer and
 * InitNoConnectView restore the plain USB picture. SwitchControl either clears the failure state
 * or records the failing device and shows the troubleshooting buttons. InstallDriver_Click later
 * uses the recorded device to start a driver install parented to the main window.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using CloudModernUI.Windows.Controls;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;
using System.Windows.Interop;

namespace AndroidTransfer.View.ViewControl.AndroidMover
{
    public partial class ConnectView : ModernWindow
    {
        /// <summary>
        /// Preselects the Wi-Fi or USB tab from the caller's choice.
        /// </summary>
        public ConnectView(bool isWifiChecked)
        {
            this.InitializeComponent();
            if (isWifiChecked)
            {
                this.WiFi.IsChecked = new bool?(true);
            }
            else
            {
                this.USB.IsChecked = new bool?(true);
            }
        }

        /// <summary>
        /// Serial number of the last device reported as failed by SwitchControl. It is cleared on a
        /// success report, and all three failure fields empty means the driver button only shows a
        /// notice.
        /// </summary>
        private string connectFailedNumber = "";

        /// <summary>
        /// Device ID of the failed device, passed to the driver installer.
        /// </summary>
        private string connectFailedVPID = "";

        /// <summary>
        /// Driver name of the failed device, passed to the driver installer.
        /// </summary>
        private string connectFailedName = "";

        /// <summary>
        /// Set once the window has loaded. SwitchControl's error path polls it so it only touches
        /// the UI after load.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// True after SwitchControl has shown the error controls. It is reset by InitNoConnectView
        /// or by a success report.
        /// </summary>
        public bool isErrorControl = false;

        /// <summary>
        /// Makes ConnetingSwitchImage switch panels only once until CloseSwitchTimer or the error
        /// path resets it.
        /// </summary>
        private bool isConnected = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;
            // Reuses the shared view model when one is cached. Otherwise a new one is created and
            // Android monitoring is started on it.
            MoveToiOSViewModel moveToiOSViewModel = ProgramCaches.getInstence().MoveToiOSVM;
            if (moveToiOSViewModel == null)
            {
                moveToiOSViewModel = new MoveToiOSViewModel();
                moveToiOSViewModel.MonitorAndroid();
            }
            moveToiOSViewModel.AndroidConnectView = this;
            base.DataContext = moveToiOSViewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MoveToiOSViewModel moveToiOSViewModel;
            // Removes the view model's reference so it no longer points at a closed window.
            if ((moveToiOSViewModel = (base.DataContext as MoveToiOSViewModel)) != null)
            {
                moveToiOSViewModel.AndroidConnectView = null;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by any left-button press on its surface.
            base.DragMove();
        }

        public void InitNoConnectView()
        {
            // Clears the error flag and restores the idle USB picture.
            this.isErrorControl = false;
            this.CloseSwitchTimer();
        }

        public void SetMsgToConnect(string Message, string Key, string value = null)
        {
        }

        public void ConnetingSwitchImage(ARDeviceInfo aRDevice)
        {
            // Only the first call after a reset acts. It forces the USB tab and swaps the USB
            // picture for the checked "connecting" panel.
            if (!this.isConnected)
            {
                this.isConnected = true;
                this.USB.IsChecked = new bool?(true);
                this.P_USBPanel_usb.Visibility = Visibility.Hidden;
                this.P_USBPanel_connecting.Visibility = Visibility.Visible;
                this.P_USBPanel_connecting.IsChecked = new bool?(true);
            }
        }

        public void CloseSwitchTimer()
        {
            // The background thread only marshals the reset onto the UI thread with Invoke. This
            // lets the method be called from any thread. Clearing isConnected re-arms
            // ConnetingSwitchImage.
            new Thread(delegate ()
            {
                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    this.isConnected = false;
                    this.P_USBPanel_usb.Visibility = Visibility.Visible;
                    this.P_USBPanel_connecting.IsChecked = new bool?(false);
                    this.P_USBPanel_connecting.Visibility = Visibility.Hidden;
                });
            })
            {
                Name = "CloseAnimationThread",
                IsBackground = true
            }.Start();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            string resourceValue = LanguageResManager.GetResourceValue("SupportUrl");
            // Japanese culture domains use a separate support page. An empty resource value opens
            // nothing.
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                resourceValue = LanguageResManager.GetResourceValue("SupportUrl_JP");
            }
            if (!string.IsNullOrEmpty(resourceValue))
            {
                ToolsHelperView.OpenWebPage(resourceValue);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag is lowercased, so "WiFi" or "USB" in any case selects a tab. Other tags are
            // ignored.
            string connectType = (sender as RadioButton).Tag.ToString().ToLower();
            if (connectType != null)
            {
                if (!(connectType == "wifi"))
                {
                    if (!(connectType == "usb"))
                    {
                        return;
                    }
                    // Index 1 slides the underline under the USB tab and index 0 under the Wi-Fi
                    // tab.
                    this.BottomLineAnimation(1);
                    this.USB_Panel.Visibility = Visibility.Visible;
                    this.Wifi_Panel.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.BottomLineAnimation(0);
                    this.USB_Panel.Visibility = Visibility.Hidden;
                    this.Wifi_Panel.Visibility = Visibility.Visible;
                }
            }
        }

        private void BottomLineAnimation(int i)
        {
            // Any index other than 0 or 1 keeps a zero margin, sliding the underline to the left
            // edge. For example, i = 0 gives a left margin of 170 and i = 1 gives 310.
            Thickness margin = default(Thickness);
            if (i == 0)
            {
                margin = new Thickness(170d, 0d, 0d, 0d);
            }
            else if (i == 1)
            {
                margin = new Thickness(310d, 0d, 0d, 0d);
            }
            SineEase sineEase = new SineEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            new Storyboard();
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation();
            // Starts from the current margin and replaces any running margin animation, so a quick
            // tab switch glides on from the current position over 500 ms.
            thicknessAnimation.From = new Thickness?(SlideBorder.Margin);
            thicknessAnimation.To = new Thickness?(margin);
            thicknessAnimation.EasingFunction = sineEase;
            thicknessAnimation.Duration = TimeSpan.FromMilliseconds(500d);
            SlideBorder.BeginAnimation(Border.MarginProperty, thicknessAnimation);
        }

        private void OtherInstal_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new ConnectHelpWidthOther(), "");
        }

        private void OpenUSBDebug_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new OpenDebugWindow(), "");
        }

        private void OpenMTP_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new MTPWindow(), "");
        }

        private void InstallDriver_Click(object sender, RoutedEventArgs e)
        {
            // With no failed device recorded, it only shows a notice that no device is available.
            if (string.IsNullOrEmpty(this.connectFailedVPID) && string.IsNullOrEmpty(this.connectFailedNumber) && string.IsNullOrEmpty(this.connectFailedName))
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iTunes_Nothave_toDevices"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }
            // The install runs only if the user answers Yes in the confirmation dialog.
            if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Connect_Fail_UsbModel_Tip"), ButtonType.YesNO, false, "", ImageType.Alert))
            {
                try
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Global, "Driver Install", "Start: [" + this.connectFailedName + "_" + this.connectFailedVPID + "_" + this.connectFailedNumber + "]");
                    MainWindow mainWindowObject = ProgramCaches.getInstence().MainWindowObject;
                    if (mainWindowObject != null)
                    {
                        InstallADBDriverStatusModel installADBDriverStatusModel = new InstallADBDriverStatusModel();
                        installADBDriverStatusModel.DeviceUniqueId = this.connectFailedVPID;
                        installADBDriverStatusModel.DeviceSeriaNumber = this.connectFailedNumber;
                        installADBDriverStatusModel.DriverName = this.connectFailedName;
                        installADBDriverStatusModel.IsInstalling = true;
                        // The main window's hook is registered before the driver window opens, and
                        // that window gets the main window's handle.
                        mainWindowObject.RegisterHook();
                        IntPtr handle = new WindowInteropHelper(mainWindowObject).Handle;
                        InstallDriverTool.getInstence().OpenInstallDriverWindow(handle, this.connectFailedName, this.connectFailedVPID, false);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are tracked and logged, not rethrown, so the click handler never
                    // throws.
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Global, "Driver Install", "Exception:" + ex.Message);
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
                }
            }
        }

        public void SwitchControl(bool isError, string SerialNumber = "", string vpid = "", string driverName = "")
        {
            // A success report only clears the recorded device and the error flag. Panels already
            // shown stay visible.
            if (!isError)
            {
                this.connectFailedNumber = "";
                this.connectFailedVPID = "";
                this.connectFailedName = "";
                this.isErrorControl = false;
                return;
            }
            // The error path waits on a task because it may run before the window exists. It polls
            // each second first for the main window and then for isLoaded, and then switches to
            // the UI thread.
            FunctionInvoke.InvokeByTaskFactory(delegate
            {
                if (!this.isLoaded)
                {
                    while (ProgramCaches.getInstence().MainWindowObject == null)
                    {
                        Thread.Sleep(1000);
                    }
                    while (!this.isLoaded)
                    {
                        Thread.Sleep(1000);
                    }
                }
                FunctionInvoke.InvokeByMainThread(delegate
                {
                    // Records the failing device for InstallDriver_Click. It reveals the driver,
                    // USB-debug and MTP help buttons and restores the plain USB picture.
                    this.connectFailedNumber = SerialNumber;
                    this.connectFailedVPID = vpid;
                    this.connectFailedName = driverName;
                    this.P_USBPanel_InstallDriver.Visibility = Visibility.Visible;
                    this.P_USBPanel_OpenDebug.Visibility = Visibility.Visible;
                    this.P_USBPanel_OpenMTP.Visibility = Visibility.Visible;
                    this.P_USBPanel_usb.Visibility = Visibility.Visible;
                    this.P_USBPanel_connecting.IsChecked = new bool?(false);
                    this.P_USBPanel_connecting.Visibility = Visibility.Hidden;
                    // If the user picks the Wi-Fi option in the "USB not available" dialog, the
                    // Wi-Fi tab is selected.
                    if (ToolsHelperView.OpenConfirmWindow("", ButtonType.OkTryWiFi, false, "USBNotAvaliable", ImageType.Alert))
                    {
                        this.WiFi.IsChecked = new bool?(true);
                    }
                    // Clearing isConnected lets the next ConnetingSwitchImage call show the
                    // connecting panel again.
                    this.isErrorControl = true;
                    this.isConnected = false;
                });
            }, 0);
        }
    }
}
