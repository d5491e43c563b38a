/*
 * Displays a dialog that either reports a dropped Wi-Fi connection for a named device or shows a
 * larger connection-failed panel. The chosen constructor decides which panel is visible and the
 * starting size, and the window then resizes itself to match its panel. The window can be dragged
 * by its background grid and closes from either button.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using CloudModernUI.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl
{
    public partial class WiFiDisconnectView : ModernWindow
    {
        /// <summary>
        /// Chooses the message set: 1 selects the first title and tip, and any other value selects
        /// the second.
        /// </summary>
        private int disconnectType = 1;

        public WiFiDisconnectView(int type, string name)
        {
            this.InitializeComponent();
            this.P_DisConnect.Visibility = Visibility.Visible;
            this.P_ConnectFailed.Visibility = Visibility.Collapsed;
            base.Width = 531;
            base.Height = 370;
            this.disconnectType = type;
            // Only names longer than 17 characters are cut, and they are cut to 16: an
            // 18-character name becomes 16 characters, while a 17-character name is kept whole.
            if (name.Length > 17)
            {
                name = name.Substring(0, 16);
            }
            this.SetText(type, name);
        }

        public WiFiDisconnectView()
        {
            this.InitializeComponent();
            this.P_DisConnect.Visibility = Visibility.Collapsed;
            this.P_ConnectFailed.Visibility = Visibility.Visible;
            base.Width = 668;
            base.Height = 402;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void IknowBtn_Click(object sender, RoutedEventArgs e)
        {
            switch (this.disconnectType)
            {
                // Every type takes this branch, so the button always closes the window.
                default:
                    base.Close();
                    break;
            }
        }

        private void SetText(int type, string name)
        {
            if (type == 1)
            {
                this.P_Title.Text = LanguageResManager.GetResourceValue("WiFi_DisConnect_Title1");
                this.P_Tip.Text = string.Format(LanguageResManager.GetResourceValue("WiFi_DisConnect_Tip1"), name);
                return;
            }
            this.P_Title.Text = LanguageResManager.GetResourceValue("WiFi_DisConnect_Title2");
            this.P_Tip.Text = string.Format(LanguageResManager.GetResourceValue("WiFi_DisConnect_Tip2"), name);
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a press on the Grid itself starts a drag, not a press on its child elements, so
            // buttons and text still get their clicks.
            if (e.OriginalSource is Grid && e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void DisconnectPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height follows the disconnect panel; its width stays at 531.
            base.Height = e.NewSize.Height;
        }

        private void WiFiConnectFailedPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.Height = e.NewSize.Height;
            base.Width = e.NewSize.Width;
        }
    }
}
