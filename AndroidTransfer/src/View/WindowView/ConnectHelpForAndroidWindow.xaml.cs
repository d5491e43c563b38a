/*
 * Shows a help dialog for Android connection problems that the user can drag, close from either
 * button, or use to open a localized troubleshooting page. The page URL comes from a resource
 * template that receives a domain chosen from the current culture. The window height follows the
 * height of its content panel.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    public partial class ConnectHelpForAndroidWindow : ModernWindow
    {
        public ConnectHelpForAndroidWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void fontBtnGuide_Click(object sender, RoutedEventArgs e)
        {
            string cultureDomainName = LanguageResManager.GetCultureDomainName();
            string domain = "com";

            // Cultures whose domain name contains "jp" get "jp". All others keep "com", which
            // fills the placeholder of the connectFail_url resource.
            if (cultureDomainName.Contains("jp"))
                domain = "jp";

            string url = string.Format(LanguageResManager.GetResourceValue("connectFail_url"), domain);
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds 25 to the panel height, so a 400-high panel gives a 425-high window.
            base.Height = e.NewSize.Height + 25;
        }
    }
}
