using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// TrustAndroidWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrustAndroidWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// IsResult stays false unless Yes is clicked, so the close button and Cancel both report a
        /// refusal; the caller reads it after the window closes.
        /// </summary>
        private bool _isResult = false;

        public bool IsResult
        {
            get { return _isResult; }
            set { _isResult = value; }
        }

        public TrustAndroidWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 鼠标左键按下消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The handler runs on left-button-down, which DragMove requires, so the window can be
            // moved by dragging it.
            this.DragMove();
        }

        /// <summary>
        /// 窗口Loaded消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 关闭窗口消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }

        /// <summary>
        /// 点击【Yes】响应消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = true;
            this.Close();
        }

        /// <summary>
        /// 点击【Cancel】响应消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }

        /// <summary>
        /// 设置窗口高度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height follows the content panel, so the dialog grows and shrinks with
            // its content.
            this.Height = e.NewSize.Height;
        }

    }
}
