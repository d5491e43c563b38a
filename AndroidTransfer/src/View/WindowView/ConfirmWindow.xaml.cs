/*
 * Code-behind for a confirmation dialog whose layout depends on the constructor used: a try-Wi-Fi
 * panel replacing the main grid, a delete option with a count-dependent label, or the default. On
 * load it gives a ConfirmViewModel in DataContext a reference to the window, then raises
 * LoadDataEvent so callers can fill the window. While the view model shows its Yes button, Enter
 * and Escape set ConfirmResult to true or false and close the dialog.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Handler type for LoadDataEvent; it receives the window being loaded.
        /// </summary>
        public delegate void LoadDataHandler(ConfirmWindow confirmWindow);

        private DropShadowEffect shadowEffect;

        public ConfirmWindow()
        {
            InitializeComponent();
        }

        public ConfirmWindow(ButtonType buttonType)
        {
            InitializeComponent();
            if (buttonType == ButtonType.OkTryWiFi)
            {
                MainGrid.Visibility = Visibility.Collapsed;
                TryWifi_Panel.Visibility = Visibility.Visible;
                // Panel and window are both fixed at 472 x 170 so the window fits the Wi-Fi panel
                // alone.
                TryWifi_Panel.Height = 170;
                TryWifi_Panel.Width = 472;
                this.Width = 472;
                this.Height = 170;
            }
        }

        public ConfirmWindow(bool isCheckDelete, int count)
        {
            InitializeComponent();
            if (isCheckDelete)
            {
                P_CheckDelete.Visibility = Visibility.Visible;
            }
            // The label is set even when the control stays hidden; a count above 1 picks the
            // "MediaDownload_TheSameDeleteFile1" text, while 1, 0 or less picks the other.
            P_CheckDelete.Content = count > 1
                ? LanguageResManager.GetResourceValue("MediaDownload_TheSameDeleteFile1")
                : LanguageResManager.GetResourceValue("MediaDownload_TheSameDeleteFile");
        }

        public event LoadDataHandler LoadDataEvent;

        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The back-reference is set before LoadDataEvent fires, so handlers can reach the
            // window through the view model.
            ConfirmViewModel model = this.DataContext as ConfirmViewModel;
            if (model != null)
            {
                model.ConfirmInstence = this;
            }
            if (LoadDataEvent != null)
            {
                LoadDataEvent(this);
            }
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ConfirmViewModel model = this.DataContext as ConfirmViewModel;
            if (model != null)
            {
                // Keys act only while the Yes button is visible; otherwise Enter and Escape pass
                // through unhandled.
                if (model.YesBtnVisual == Visibility.Visible)
                {
                    if (e.Key == Key.Return)
                    {
                        model.ConfirmResult = true;
                        this.Close();
                        // Marking the key handled stops it from reaching other elements after the
                        // dialog closes.
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Escape)
                    {
                        model.ConfirmResult = false;
                        this.Close();
                        e.Handled = true;
                    }
                }
            }
        }

        private void ContactUS_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("SupportUrl");
            // Substring test on the domain name: any name containing "jp" gets the Japanese
            // support URL.
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("SupportUrl_JP");
            }
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }
    }
}
