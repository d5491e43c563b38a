using CloudModernUI.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace AndroidTransfer.AnyDroid.Share
{
    /// <summary>
    /// The share prompt shown after a large transfer: the picture and title of ShareViewModel.
    /// Closing it without sharing counts one more refusal; after three it is no longer shown.
    /// </summary>
    public partial class ShareWindow : ModernWindow
    {
        public ShareWindow()
        {
            this.InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            AndroidTransfer.Properties.Settings.Default.UnsharedTimes++;
            AndroidTransfer.Properties.Settings.Default.Save();
            this.Close();
        }
    }
}
