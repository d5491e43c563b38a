/*
 * Shows the about dialog. On load it fills the version text from localized resources, and its two
 * link handlers build localized web addresses and open them in a browser. The support handler
 * first asks a native mail export to compose a message, and opens the contact web page only when
 * that call returns false or throws. The load handler and both link handlers branch on whether the
 * current culture name contains "ar"; that choice reverses the version order and selects separate
 * resource keys.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CloudModernUI.Windows.Controls;
using AndroidTransfer.Utilities;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : ModernWindow
    {
        /// <summary>
        /// Native entry point imported with the C calling convention. A true result counts as
        /// success, so only a false result or an exception sends the support handler to the web
        /// page.
        /// </summary>
        [DllImport(@"SendMail.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SendMail(string address, string subject, string head, string attach);
        private DropShadowEffect shadowEffect;
        public AboutWindow()
        {
            InitializeComponent();
        }
        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string version = LanguageResManager.GetResourceValue("Product_Version"); ;
            string releaseDate = LanguageResManager.GetResourceValue("Product_ReleaseDate"); ;
            string version_tip = LanguageResManager.GetResourceValue("Update_Window_Text4");
            // Uses Contains rather than equality, so any culture name holding "ar" takes this
            // branch. With a version of 2.1 and a date of 0512, this branch gives "0512.2.1" and
            // the other gives "2.1.0512".
            if (LanguageResManager.Culture.Contains("ar"))
            {
                this.txtVersion.Text = string.Format(version_tip, releaseDate + "." + version);
            }
            else
            {
                this.txtVersion.Text = string.Format(version_tip, version + "." + releaseDate);
            }
            string contryName = LanguageResManager.GetCultureDomainName();
            
            this.TxthomeLink.Text = "https://www.product-home.example/";
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void supportLink_Click(object sender, RoutedEventArgs e)
        {
            // Starts false, so a successful native call leaves the web-page fallback skipped.
            bool isSupport = false;
            try
            {
              
                string productName = LanguageResManager.GetResourceValue("Product_Name");
                string produceVersion = LanguageResManager.GetResourceValue("Product_Version");

                string sendMailUrl = LanguageResManager.GetResourceValue("sendlog_url");
                bool sendMailResult = SendMail(sendMailUrl, "123", "124", null);
                isSupport = !sendMailResult;
            }
            catch (Exception ex)
            {
                // A native load or call that throws is treated the same as a false result, and the
                // contact page is opened instead.
                isSupport = true;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Open support mail exception:" + ex.Message);
            }
            if (isSupport)
            {
                string contryName = LanguageResManager.GetCultureDomainName();
                string contactusUrl = LanguageResManager.GetResourceValue("contactus_url");
                if (LanguageResManager.Culture.Contains("ar"))
                {
                    contactusUrl = LanguageResManager.GetResourceValue("contactus_url_ar");
                }
                else
                {
                    // The general contact resource is a format string whose {0} receives the
                    // culture domain name. The separate resource for "ar" cultures is used
                    // unchanged.
                    contactusUrl = string.Format(contactusUrl, contryName);
                }
                ToolsHelperView.OpenWebPage(contactusUrl);
            }
        }

        private void homeLink_Click(object sender, RoutedEventArgs e)
        {
            string contryName = LanguageResManager.GetCultureDomainName();
            string calrivioHome = LanguageResManager.GetResourceValue("calrivio_home");
          
            if (LanguageResManager.Culture.Contains("ar"))
            {
                calrivioHome = LanguageResManager.GetResourceValue("calrivio_home_ar");
            }
            // When the resolved home resource is empty, the domain passed to the format call below
            // becomes "com".
            if (string.IsNullOrEmpty(calrivioHome))
            {
                contryName = "com";
            }
            calrivioHome = string.Format(calrivioHome, contryName);
            ToolsHelperView.OpenWebPage(calrivioHome);
        }

    }
}
