/*
 * Shows an install or uninstall prompt whose title and subtitle come from localized resources
 * chosen by the type code given to the constructor. The code is stored before InitializeComponent,
 * and the text is filled right after it, so the named text blocks already exist when they are set.
 * Every button handler sets IsResult and then closes, so a caller reads IsResult once the window
 * has closed. The window resizes itself to its content panel and can be dragged with the left
 * mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// AppComfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppComfirmWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Type code: 1 selects the uninstall texts and 2 the install texts; any other value leaves
        /// whatever text the XAML defines.
        /// </summary>
        private int _type = 0;
        private bool isResult = false;

        /// <summary>
        /// Plain stored flag with no side effects, meant to be read by the opener after Close.
        /// </summary>
        public bool IsResult
        {
            get { return isResult; }
            set { isResult = value; }
        }

        public AppComfirmWindow(int type)
        {
            _type = type;
            InitializeComponent();
            InitScreenText();
        }

        /// <summary>
        /// 设置各种显示状态的文字
        /// </summary>
        private void InitScreenText()
        {
            // Each case sets both title and subtitle from resource keys, so a new type needs its
            // own case and key pair.
            switch (_type)
            {
                case 1:
                    this.tbx_title.Text = LanguageResManager.GetResourceValue("MSG_COM_Uninstal_APP_Title");
                    this.tbx_subtitle.Text = LanguageResManager.GetResourceValue("MSG_COM_Uninstal_APP_SubTitle");
                    break;
                case 2:
                    this.tbx_title.Text = LanguageResManager.GetResourceValue("MSG_COM_Install_APP_Title");
                    this.tbx_subtitle.Text = LanguageResManager.GetResourceValue("MSG_COM_Install_APP_SubTitle");
                    break;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }
        /// <summary>
        /// Copies the panel's new size onto the window, so the window always matches its content; a
        /// panel of 320 by 180 gives a window of 320 by 180.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height;
            this.Width = e.NewSize.Width;
        }
        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is pressed, which holds here because
            // this runs from the MouseLeftButtonDown handler.
            this.DragMove();
        }
    }
}
