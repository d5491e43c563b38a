/*
 * Modal choice dialog whose answer comes back as DialogResult: OK gives true, while Cancel and the
 * close button give false. Setting DialogResult only works on a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// AppInstallCategoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppInstallCategoryWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        #region construct
        public AppInstallCategoryWindow()
        {
            InitializeComponent();
        }
        #endregion

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();

        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The window's height tracks the content panel, so the dialog resizes with whatever the
        /// panel holds.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height;
        }
    }
}
