/*
 * Shows a dialog saying that a device named by the caller has disconnected, with wording chosen by
 * whether an Android device is also present. All three close paths (close button, OK button, timer
 * tick) go through CloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AndroidTransfer.Utilities;
using System.Management;
using ToolsHelper.GoogleTracing;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// IosConnectView.xaml 的交互逻辑
    /// </summary>
    public partial class IosConnectView : CloudModernUI.Windows.Controls.ModernWindow
    {
        private DispatcherTimer timer;

        /// <summary>
        /// isHasAndroid picks resource AM_Disconnect_Title_10 over AM_Disconnect_Title_9. The name
        /// is formatted into the chosen string, so it only appears if that string holds a
        /// placeholder for it.
        /// </summary>
        public IosConnectView(string name, bool isHasAndroid)
        {
            InitializeComponent();
            string iosDisconnectTips = isHasAndroid ?
                LanguageResManager.GetResourceValue("AM_Disconnect_Title_10"):
                LanguageResManager.GetResourceValue("AM_Disconnect_Title_9");
            this.Tips_TB.Text = string.Format(iosDisconnectTips, name);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }



        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void timer_Tick(object sender, EventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Stops and clears the timer before closing so no later tick runs against a closed window;
        /// a null timer is skipped.
        /// </summary>
        private void CloseWindow()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            this.Close();
        }

    }
}
