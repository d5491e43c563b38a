/*
 * Runs the indeterminate progress bar only while the control is loaded; on unload it stops the bar
 * and sets its value to 0, so the next load starts from a clean state.
 */
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// LoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingControl : UserControl
    {

        public LoadingControl()
        {
            InitializeComponent();
        }
        private bool isAnimation = true;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.progressBar.IsIndeterminate = true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.progressBar.IsIndeterminate = false;
            this.progressBar.Value = 0;
        }

      
    }
}
