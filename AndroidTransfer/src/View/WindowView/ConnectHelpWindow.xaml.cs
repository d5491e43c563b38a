/*
 * Shows a plain connection help dialog that can be dragged with the left mouse button and closed
 * by either its close or OK button; its height tracks the content panel.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    public partial class ConnectHelpWindow : ModernWindow
    {
        public ConnectHelpWindow()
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

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps 25 units of window height beyond the panel, so a 300-high panel yields a
            // 325-high window.
            base.Height = e.NewSize.Height + 25;
        }
    }
}
