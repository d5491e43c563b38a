/*
 * Confirmation dialog that reports the user's choice through IsContinue after it closes. Built
 * with the flag set, it shows Continue and Cancel. Built without it, only Continue shows. Continue
 * and the top close button both set IsContinue to true; only Cancel sets it false. The window
 * height tracks its content panel.
 */
using System.Windows;
using System.Windows.Input;
using CloudModernUI.Windows.Controls;

namespace AndroidTransfer.View.WindowView
{
    public partial class TrustWindow : ModernWindow
    {
        private bool _isContinue;
        /// <summary>
        /// Set only by the one-argument constructor. It is read once on load to choose the button
        /// layout.
        /// </summary>
        private bool _isContinueCancel;

        /// <summary>
        /// Read by the caller once the dialog has closed.
        /// </summary>
        public bool IsContinue
        {
            get { return _isContinue; }
            set { _isContinue = value; }
        }

        public TrustWindow()
        {
            InitializeComponent();
        }

        public TrustWindow(bool IsContinueCancel)
        {
            _isContinueCancel = IsContinueCancel;
            InitializeComponent();
        }

        private void ContinueBtn_Click(object sender, RoutedEventArgs e)
        {
            IsContinue = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            IsContinue = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            IsContinue = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isContinueCancel)
            {
                ContinueBtn.Visibility = Visibility.Visible;
                CancelBtn.Visibility = Visibility.Visible;
                return;
            }
            ContinueBtn.Visibility = Visibility.Visible;
            ContinueBtn.Margin = new Thickness(0);
            CancelBtn.Visibility = Visibility.Collapsed;
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Height = e.NewSize.Height + 50;
        }
    }
}
