/*
 * Tip window about the official app. The constructor splits a localized message around the "XXXX"
 * marker into two text runs, the content panel can only grow the window, and the download button
 * opens the APK URL from resources when one is set.
 */
using System;
using System.Linq;
using AndroidTransfer.Utilities;
namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// OfficiaAppTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OfficiaAppTipWindow : CloudModernUI.Windows.Controls.ModernWindow
    {

        string Message = "";

        public OfficiaAppTipWindow()
        {

            
            this.InitializeComponent();

            this.Message = LanguageResManager.GetResourceValue("DM_Connect_Windows_Detail_OfficalApp");

            // Text before the first marker goes to Run1 and text after it goes to Run2, so "A XXXX
            // B" gives "A " and " B". With no marker, the whole message lands in Run1; parts after
            // a second marker are dropped.
            string[] msg = Message.Split(new string[] { "XXXX" }, StringSplitOptions.None);
            Run1.Text = msg[0];
            if (msg.Count() > 1)
            {
                this.Run2.Text = Message.Split(new string[] { "XXXX" }, StringSplitOptions.None)[1];
            }
             
        }

        private void CloseConfirmWindow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void ModernWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void P_ContentPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The window grows to the content height plus 80 but never shrinks. For example, 500
            // of content sets the height to 580 only if the window is currently shorter than that.
            double newHeigth = e.NewSize.Height + 80;
            if (this.Height < newHeigth)
            {
                this.Height = newHeigth;
            }
        }

        private void FontButtonControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing opens when the URL_DwonloadApk resource is null or empty.
            string url = LanguageResManager.GetResourceValue("URL_DwonloadApk");
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }
    }
}
