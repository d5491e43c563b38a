/*
 * A confirm dialog for opening the SD card. After the window closes, the caller reads isResult,
 * which is true only when OK was clicked. Cancel and the close button both leave it false.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;

    public partial class OpenSdCardWindow : ModernWindow
    {
        /// <summary>
        /// False by default, so closing the window any other way also counts as a refusal.
        /// </summary>
        public bool isResult = false;
        public OpenSdCardWindow()
        {
            this.InitializeComponent();
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.isResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.isResult = true;
            this.Close();
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.isResult = false;
            this.Close();
        }
    }
}
