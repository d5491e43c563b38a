/*
 * Confirmation dialog that shows a message and opens a web link. The message and URL come from the
 * constructor or fall back to resource strings. The Enter key and both closing buttons open the
 * link before closing, while clicking the link text opens it and leaves the window open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Utilities;
namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// LinkConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LinkConfirmWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        private System.Windows.Media.Effects.DropShadowEffect shadowEffect;
        string _message = "";
        string _url = "";
        public LinkConfirmWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The fields are set before InitializeComponent. The text box is filled later in
        /// Window_Loaded, which also covers the parameterless constructor.
        /// </summary>
        public LinkConfirmWindow(string Message,string Url)
        {
            this._url = Url;
             _message = Message;

             InitializeComponent();

        }

        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// A null or empty message falls back to the iCloud_DoubleCheck_Error resource.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_message))
            {
                _message = LanguageResManager.GetResourceValue("iCloud_DoubleCheck_Error");
            }

            txtTips.Text = _message;
        }

       

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            OpenLinkUrl();
            this.Close();
        }

        /// <summary>
        /// 敲下回车键，关闭当前窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key handled after closing stops Enter from reaching other handlers.
            if (e.Key == Key.Return)
            {
                OpenLinkUrl();
                this.Close();
                e.Handled = true;
            }
        }

        private void linkText_Click(object sender, RoutedEventArgs e)
        {
            OpenLinkUrl();
        }

        /// <summary>
        /// The fallback URL is written back into _url, so later calls skip the resource lookup.
        /// </summary>
        void OpenLinkUrl()
        {
            if (string.IsNullOrEmpty(_url))
            {
                _url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_Error_Url");
            }

            ToolsHelperView.OpenWebPage(_url);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenLinkUrl();
            this.Close();
        }

    }
}
