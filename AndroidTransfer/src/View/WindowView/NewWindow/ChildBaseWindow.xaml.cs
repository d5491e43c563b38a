/*
 * Hosts any FrameworkElement under a close bar in a modern-style window. It passes key presses and
 * close requests to the RadioNotification singleton, which can veto closing. Title and icon come
 * from the language resources only when SetWindowTitle is called.
 */
namespace AndroidTransfer.View.WindowView.NewWindow
{
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows.Controls;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    public partial class ChildBaseWindow : ModernWindow
    {
        public ChildBaseWindow()
        {
            InitializeComponent();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ModernWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press goes to the notification singleton; the window does no key handling
            // of its own.
            RadioNotification.getInstence().OnChildWindowKeyDown(e);
        }

        public void SetWindowTitle()
        {
            Title = LanguageResManager.GetResourceValue("Product_Name");
            Icon = LanguageResManager.GetImageSourceValue("CommonWindowLogoImg");
        }

        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            // A true result cancels the close, so closing by the close button or by any other
            // route can be blocked by the singleton.
            e.Cancel = RadioNotification.getInstence().OnChildWindowClosing();
        }

        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The control the window shows under its close bar.
        /// </summary>
        public FrameworkElement ControlContent
        {
            // Yields null when the hosted content is not a FrameworkElement.
            get { return P_ControlContent.Content as FrameworkElement; }
            set { P_ControlContent.Content = value; }
        }

        public void SetCloseBtnIsVisible(Visibility visible)
        {
            Close_Btn.Visibility = visible;
        }
    }
}
