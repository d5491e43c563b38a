namespace AndroidTransfer.View.WindowView
{
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Asks the user to make the phone app the default SMS app, which the phone needs before
    /// messages can be written to it. isResult is true when the user confirms it is done.
    /// </summary>
    public partial class SetSMSAPPWindow : ModernWindow
    {
        public bool isResult = false;

        /// <param name="isCheckDefault">true: the app is not the default SMS app on deviceName yet;
        /// false: making it the default failed and may be tried again.</param>
        public SetSMSAPPWindow(bool isCheckDefault, string deviceName)
        {
            this.InitializeComponent();
            this.txtMessage.Text = isCheckDefault
                ? string.Format("To write messages to {0}, set the phone app as the default SMS app on the phone, then click OK.", deviceName)
                : "The phone app could not be set as the default SMS app. Allow it on the phone, then click OK to try again.";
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

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            isResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            isResult = false;
            this.Close();
        }
    }
}
