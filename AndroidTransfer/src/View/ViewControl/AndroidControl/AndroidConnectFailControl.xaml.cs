/*
 * Code-behind for the view shown when an Android device fails to connect. It retranslates its
 * labels when the language changes and lays out four icons and an animated border as fixed
 * fractions of the current sizes. It also offers two help actions. The constructor stores the
 * device info and three driver strings. The debug-help click reads the device info, and the
 * driver-install click reads the driver strings, tracks the attempt and opens the installer window
 * owned by the main window.
 */
using AndroidTransfer.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using CommonModelLibrary.Model;
using System.Windows.Interop;


namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// AndroidConnectFailControl.xaml 的交互逻辑
    /// </summary>
    public partial class AndroidConnectFailControl : UserControl
    {
        private ARDeviceInfo device;
        /// <summary>
        /// Layout ratios: each is multiplied by a live width or height in the size-changed handlers
        /// to get a size or margin, so the layout scales with the control instead of using fixed
        /// pixels.
        /// </summary>
        double imageWidthP = 0.02830188679245283;
        double leftP = 0.014150943396226415;
        double topP = 0.37280701754385964;
        double borderHeightP = 0.4934210526315789;
        double borderWidthP = 0.1179245283018868;
        double BgimageTopP = 0.1724137931034483;
        double fromLeftP = 0.008490566037735849;
        double fromTopP1 = 0.018867924528301886;
        double fromTopP2 = 0.062264150943396226;
        double fromTopP3 = 0.10566037735849057;
        double fromTopP4 = 0.1490566037735849;
        double TextTopP = 0.08103448275862069;
        double DetailTopP = 0.09137931034482759;
        double BgBorderTopP = 0.1724137931034483;

        /// <summary>
        /// Driver identity passed to the constructor; the install click sends it to usage tracking
        /// and to the installer window.
        /// </summary>
        private string _DriverSNumber;
        private string _DriverVpid;
        private string _DriverName;
        private bool isContinue = false;

        public AndroidConnectFailControl(ARDeviceInfo deviceInfo, string serialNumber, string vpid, string driverName)
        {
            this.device = deviceInfo;
            _DriverSNumber = serialNumber;
            _DriverVpid    = vpid;
            _DriverName    = driverName;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load the control registers for language changes so the labels below can be
            // retranslated, and the main window's top border is set to zero thickness when a main
            // view model is cached.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);
            ProgramCaches cash = ProgramCaches.getInstence();
            if (cash.MainWindowVM != null)
            {
                cash.MainWindowVM.TopBorderThickness = new Thickness(0);
            }
        }

        private void RadioNotification_UpdateLanguageEvent()
        {
            // With no running application there is nothing to update; otherwise the label changes
            // run synchronously on the application's dispatcher thread, so the event may be raised
            // from any thread.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                Title.Text = LanguageResManager.GetResourceValue("Android_NotConnectTitle_Tips");
                SubTitle.Text = LanguageResManager.GetResourceValue("Connect_Fail_SubTitle");
                Detail_1.Text = LanguageResManager.GetResourceValue("Connect_Fail_Detail_1");
                Detail_2.Text = LanguageResManager.GetResourceValue("Connect_Fail_Detail_2");
                HelpBtn_OpenDebug.ButtonText = LanguageResManager.GetResourceValue("Connect_Fail_Detail_1_How");
                HelpBtn_OpenInstall.ButtonText = LanguageResManager.GetResourceValue("Connect_Fail_Detail_2_Install");
            });
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            // Each border's top margin is its ratio times the new control height, e.g. a height of
            // 600 gives TextBorder a top margin of 600 × TextTopP ≈ 48.6.
            this.BgBorder.Margin = new Thickness(0, BgimageTopP * height, 0, 0);
            this.TextBorder.Margin = new Thickness(0, TextTopP * height, 0, 0);
            this.DetailBorder.Margin = new Thickness(0, DetailTopP * height, 0, 0);
            this.BgBorder.Margin = new Thickness(0, BgBorderTopP * height, 0, 0);
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            // Icon size is width × imageWidthP capped at 55, e.g. width 1000 gives about 28.3,
            // while width 2500 would give 70.75 and is clamped to 55; all four icons stay square.
            double dWid = width * imageWidthP > 55 ? 55 : width * imageWidthP;
            this.image1.Width = this.image1.Height = dWid;
            this.image2.Width = this.image2.Height = dWid;
            this.image3.Width = this.image3.Height = dWid;
            this.image4.Width = this.image4.Height = dWid;
            // The icon margins follow this border's new width, while the animated border's height
            // and top offset use NotConnect.ActualHeight rather than the height from this event.
            SetImageMargin(width, height);
            this.BorderAnimation.Height = NotConnect.ActualHeight * borderHeightP;
            this.BorderAnimation.Width = width * borderWidthP;
            this.BorderAnimation.Margin = new Thickness(0, NotConnect.ActualHeight * topP, width * leftP, 0);
        }

        private void SetImageMargin(double toWidth, double toHeight)
        {
            this.image1.VerticalAlignment = VerticalAlignment.Top;
            this.image1.HorizontalAlignment = HorizontalAlignment.Left;
            // All four icons share one left offset and step down by their own fromTopP values, and
            // both offsets scale with width; for width 1000 the left offset is about 8.5 and the
            // tops are about 18.9, 62.3, 105.7 and 149.1.
            this.image1.Margin = new Thickness(toWidth * fromLeftP, toWidth * fromTopP1, 0, 0);

            this.image2.VerticalAlignment = VerticalAlignment.Top;
            this.image2.HorizontalAlignment = HorizontalAlignment.Left;
            this.image2.Margin = new Thickness(toWidth * fromLeftP, toWidth * fromTopP2, 0, 0);

            this.image3.VerticalAlignment = VerticalAlignment.Top;
            this.image3.HorizontalAlignment = HorizontalAlignment.Left;
            this.image3.Margin = new Thickness(toWidth * fromLeftP, toWidth * fromTopP3, 0, 0);

            this.image4.VerticalAlignment = VerticalAlignment.Top;
            this.image4.HorizontalAlignment = HorizontalAlignment.Left;
            this.image4.Margin = new Thickness(toWidth * fromLeftP, toWidth * fromTopP4, 0, 0);
        }

        private void HelpBtn_OpenDebug_Click(object sender, RoutedEventArgs e)
        {
            ProgramCaches cash = ProgramCaches.getInstence();
            string deviceName = "";
            string serialNumber = "";
            // Without device info the debug window gets empty name and serial strings rather than
            // null.
            if (device != null)
            {
                deviceName = device.DeviceName;
                serialNumber = device.SerialNumber;
            }

            View.WindowView.OpenDebugWindow w = new WindowView.OpenDebugWindow(deviceName);
            ToolsHelperView.OpenTipsWindow(w, serialNumber);
            // The flag is read back from the window once OpenTipsWindow returns.
            this.isContinue = w.isContinue;
        }

        private void HelpBtn_OpenInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tracked label joins name, vpid and serial, giving for example "Start:
                // [name_vpid_serial]".
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Android,
                    "Driver Install", "Start: [" + _DriverName + "_" + _DriverVpid + "_" + _DriverSNumber + "]");
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                // Nothing is opened when no main window is cached, because its handle becomes the
                // owner of the installer window.
                if (mainWindow != null)
                {
                    ViewModel.AndroidViewModel.InstallADBDriverStatusModel installtatus = new ViewModel.AndroidViewModel.InstallADBDriverStatusModel();
                    installtatus.DeviceUniqueId = _DriverVpid;
                    installtatus.DeviceSeriaNumber = _DriverSNumber;
                    installtatus.DriverName = _DriverName;
                    installtatus.IsInstalling = true;
                    // RegisterHook on the main window runs before the installer window is opened
                    // with that window's handle.
                    mainWindow.RegisterHook();
                    IntPtr ownHWnd = new WindowInteropHelper(mainWindow).Handle;
                    Utilities.Android.InstallDriverTool.getInstence().OpenInstallDriverWindow(ownHWnd, _DriverName, _DriverVpid, false);
                }
            }
            catch (Exception ex)
            {
                // Any failure is tracked with its message and logged with its stack trace, then
                // swallowed so the click handler does not throw.
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Android,
                       "Driver Install", "Exception:"+ex.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack{1}", ex.Message, ex.StackTrace));
            }
        }
    }

}
