/*
 * Confirmation dialog whose OK button stays disabled while a background thread counts down from
 * waitTime. The thread updates the button caption once per second through the UI dispatcher, then
 * enables the button. On load, the permission illustration depends on whether the shared
 * MoveToiOSVM reports a device below version 6. IsResult becomes true only through OK, while
 * Cancel and the close control set it false before closing. A link button asks the current Android
 * device, by its IP address and port, to switch to its app settings screen.
 */
using AndroidTransfer.Utilities;
using CloudModernUI.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Threading;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    public partial class PermissionComfirmWindow : ModernWindow
    {
        DropShadowEffect shadowEffect;
        /// <summary>
        /// Stays false unless BtnOK_Click runs, so Cancel, the close control, or a close that
        /// bypasses these handlers reports no confirmation.
        /// </summary>
        bool isResult = false;

        public bool IsResult
        {
            get { return isResult; }
            set { isResult = value; }
        }

        /// <summary>
        /// Countdown length in seconds. It is both the first number shown on the OK button and the
        /// number of one-second ticks before the button is enabled.
        /// </summary>
        int waitTime = 10;
        public PermissionComfirmWindow()
        {
        
            InitializeComponent();
            // OK starts disabled and shows the full count, so it cannot be pressed before the
            // countdown thread finishes.
            BtnOK.IsEnabled = false;
            BtnOK.Content = string.Format("{0} ({1})", LanguageResManager.GetResourceValue("Button_Ok"), waitTime);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var programCaches = ProgramCaches.getInstence();
            // When MoveToiOSVM is null the device is treated as not below version 6, so the
            // standard image is used.
            bool isLowthanSix = programCaches.MoveToiOSVM != null && programCaches.MoveToiOSVM.CheckDeviceLessThan6Version();

            if (isLowthanSix)
            {
                SetDeviceTypeImg(true);
                permissionImg.Source = LanguageResManager.GetImageSourceValue("Allow_Apk_PermissionImg_low");
            }
            else
            {
                SetDeviceTypeImg(false);
                permissionImg.Source = LanguageResManager.GetImageSourceValue("Allow_Apk_PermissionImg");
            }

            WaitFiveSeconds();

        }

        /// <summary>
        /// Runs on a dedicated named thread so the one-second sleeps do not block the UI. Each
        /// caption change goes through Dispatcher.Invoke, which waits for the UI thread to apply
        /// it. With waitTime 10, the button reads 10, 9, down to 1 at one-second intervals. The
        /// loop ends when i reaches 10 after the tenth sleep, and then the plain caption and the
        /// enabled state follow. If Application.Current becomes null, the loop stops and the final
        /// enable is skipped.
        /// </summary>
        private void WaitFiveSeconds()
        {
            Thread thread = new Thread(() =>
            {
                int i = 0;
                // freeTime counts down while i counts up, so their sum stays equal to waitTime.
                int freeTime = waitTime;
                string btnContent = LanguageResManager.GetResourceValue("Button_Ok");
                while (true)
                {
                    if (Application.Current == null || i == waitTime)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BtnOK.Content = string.Format("{0} ( {1} )", btnContent, freeTime);

                    }));
                    System.Threading.Thread.Sleep(1000);
                    i++;
                    freeTime = freeTime - 1;
                }
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtnOK.Content = btnContent;
                    BtnOK.IsEnabled = true;
                }));
            })
            {
                Name = "WaitThread"
            };
            thread.Start();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Activation and deactivation each replace the border's shadow with a new effect. The
            // active one has a blur of 10 and a small depth, the inactive one a blur of 8 and no
            // depth.
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 10;
            shadowEffect.Color = System.Windows.Media.Colors.Black;
            shadowEffect.ShadowDepth = 0.2;
            shadowEffect.Opacity = 0.5;
            borderMain.Effect = shadowEffect;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 8;
            shadowEffect.Color = System.Windows.Media.Colors.Black;
            shadowEffect.ShadowDepth = 0.0;
            shadowEffect.Opacity = 0.5;
            borderMain.Effect = shadowEffect;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            IsResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsResult = false;
            this.Close();
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            IsResult = false;
            this.Close();
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Copies the panel's new size onto the window, so the window's outer size tracks
            // whatever size its content panel takes.
            this.Height = e.NewSize.Height;
            this.Width = e.NewSize.Width;
        }

        private void btnFontBtn_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently when there is no main window model or the current device has no
            // _arDevice. Otherwise it sends the switch-to-settings request to that device's IP
            // address and port.
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM == null)
                return;
            var curDevice = programCaches.MainWindowVM.MenuTabControlVM.GetCurrAndroidDeviceObject();
            if (curDevice._arDevice == null)
                return;
            AdHttpCommLibrary.Communicate.HttpSendActionToDevice.SendSwitchAPPSettingView(curDevice._arDevice.IPAddressPort);
        }

        /// <summary>
        /// Sets permissionImg to the low-version image; Window_Loaded assigns the final image right
        /// after calling this.
        /// </summary>
        private void SetDeviceTypeImg(bool isLowVer = false)
        {
            permissionImg.Source = LanguageResManager.GetImageSourceValue("Allow_Apk_PermissionImg_low");            
        }
    }
}
