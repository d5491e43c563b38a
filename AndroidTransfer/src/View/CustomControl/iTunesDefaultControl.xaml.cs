/*
 * On Loaded it removes the main window's top border through the shared main view model, if one
 * exists. On each resize it sets the background border and image to the control's new width, and
 * their height is left to layout.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// iTunesDefaultControl.xaml 的交互逻辑
    /// </summary>
    public partial class iTunesDefaultControl : UserControl
    {

        public iTunesDefaultControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                mainVM.TopBorderThickness = new Thickness(0);
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double widthResult = e.NewSize.Width;
            double heightResult = e.NewSize.Height;

            // Only the width follows the control; the height values taken from the event are not
            // applied.
            this.BgBorder.Width = widthResult;
            this.BgImg.Width = widthResult;

        }
    }
}
