/*
 * Completion screen for other languages. Its button opens a fixed upgrade page chosen from the
 * current UI culture, and the title's top margin follows the control's height in the same way as
 * in ToiOSCompleteControl.
 */
using AndroidTransfer.Utilities;
using System.Windows;
using System.Windows.Controls;
namespace AndroidTransfer.View.ViewControl.AndroidControl.TransferCompleteControl
{
    /// <summary>
    /// ToiOSCompleteOtherLanguageControl.xaml 的交互逻辑
    /// </summary>
    public partial class ToiOSCompleteOtherLanguageControl : UserControl
    {

        protected double widthProgress = 0.4364;
        protected double heightProgress = 0.469;

        public ToiOSCompleteOtherLanguageControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string url = string.Empty;
            // The checks run in order and test for a substring of the culture name, so the first
            // matching language code wins; a culture that matches none of the five leaves url
            // empty, and the click opens nothing.
            if (LanguageResManager.Culture.Contains("ja"))
            {
                url = "https://www.vendor-jp.example/promotion/ios-mover-ad.htm";
            }
            else if(LanguageResManager.Culture.Contains("fr"))
            {
                url = "https://www.vendor-fr.example/anytrans/upgrade/android-to-ios.htm";
            }
            else if(LanguageResManager.Culture.Contains("ar"))
            {
                url = "https://ar.vendor.example/anytrans/upgrade/android-to-ios.htm";
            }
            else if(LanguageResManager.Culture.Contains("de"))
            {
                url = "https://www.vendor-de.example/anytrans/upgrade/android-to-ios.htm";
            }
            else if(LanguageResManager.Culture.Contains("es"))
            {
                url = "https://www.vendor-es.example/anytrans/upgrade/android-to-ios.htm";
            }
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a height of 680 gives a top margin of 100 - 100 * 0.25 = 75.
            double tmp = 100 - (e.NewSize.Height - 580) * 0.25;
            TitleContent.Margin = new Thickness(0, tmp, 0, 0);
        }
    }
}
