/*
 * Confirmation dialog that reports the user's choice through the public isContinue field, which
 * the caller reads after the window closes. Button_Click sets it to false, while both
 * continue_Click and the close button set it to true.
 */
using System.Windows;
using System.Windows.Input;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// iCloudHarasmentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudHarasmentWindow : Window
    {
        public bool isContinue = false;

        public iCloudHarasmentWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The flag is assigned after Close returns, so any Closing or Closed handler still
            // sees the previous value.
            this.Close();
            this.isContinue = false;
        }

        private void continue_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.isContinue = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.isContinue = true;
        }
    }
}
