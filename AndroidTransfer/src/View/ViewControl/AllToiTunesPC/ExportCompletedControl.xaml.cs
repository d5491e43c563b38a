/*
 * Shows the export-finished screen and picks one of two panels when loaded. SetIsDisHarassment
 * must run before loading; it sets the flag only when at least one item was exported and every
 * item succeeded. An unregistered copy with the new-harassment setting on then shows a
 * TransferCompleteControl instead of the regular panel. The support button opens a web page, using
 * a separate resource when the culture domain contains "jp".
 */
using AndroidTransfer.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.ViewControl.AllToiTunesPC
{
    /// <summary>
    /// ExportCompletedControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExportCompletedControl : UserControl
    {
        public ExportCompletedControl()
        {
            InitializeComponent();
            IsDisHarassment = false;
        }

        public bool IsDisHarassment { get; set; }

        public void SetIsDisHarassment(int success, int total)
        {
            // For example, 5 of 5 gives true, while 4 of 5 and 0 of 0 give false.
            Boolean value = (success > 0) && (success == total);

            IsDisHarassment = value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ProgramCaches.isUseNewHarassment && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && IsDisHarassment)
            {
                this.P_CompletePanel.Visibility = Visibility.Hidden;
                this.P_NewCompletePanel.Content = new BuyOptimize.First.TransferCompleteControl();
            }
            else
            {
                this.P_NewCompletePanel.Visibility = Visibility.Hidden;
            }
        }

        private void ContactUS_Click(object sender, RoutedEventArgs e)
        {
            string weburl = LanguageResManager.GetResourceValue("SupportUrl");
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                weburl = LanguageResManager.GetResourceValue("SupportUrl_JP");
            }
            if (!string.IsNullOrEmpty(weburl))
            {
                ToolsHelperView.OpenWebPage(weburl);
            }

        }
    }
}
