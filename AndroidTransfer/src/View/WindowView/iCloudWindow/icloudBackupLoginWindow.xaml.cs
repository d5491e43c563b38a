/*
 * A login or choice dialog for iCloud backup. It reports its outcome through its
 * iCloudBackupLoginViewModel DataContext, not through a return value. Next sets isNext before
 * closing, so the caller can tell it apart from a plain close. A per-device remove button drops
 * the account from the program cache and from the view model, and closes the window when the view
 * model reports success. The window can be dragged by its background.
 */
namespace AndroidTransfer.View.WindowView.iCloudWindow
{
    using AndroidTransfer.Model;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.ViewModel.WindowViewModel.iCloudWindow;
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public partial class icloudBackupLoginWindow : ModernWindow
    {
        public icloudBackupLoginWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            iCloudBackupLoginViewModel viewMdoel = this.DataContext as iCloudBackupLoginViewModel;
            if (viewMdoel != null)
            {
                // Without a view model the window still closes and isNext is never set.
                viewMdoel.isNext = true;
            }
            this.Close();
        }

        private void SelectBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private CustomPopupPlacement[] SetPopupPlace(Size popupSize, Size targetSize, Point offset)
        {
            // Puts the popup 4 px left of the target and 10 px above its bottom edge. For example,
            // a target 30 px high gives y 20. Popup size and offset are not used.
            return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(-4, (targetSize.Height - 10)), PopupPrimaryAxis.None) };
        }

        private void SelectIDChange_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ExistiCloud_Click(object sender, RoutedEventArgs e)
        {
            iCloudBackupLoginViewModel viewMdoel = this.DataContext as iCloudBackupLoginViewModel;
            if (viewMdoel != null)
            {
                var winBtn = sender as Button;
                // Each remove button's DataContext is the device row it belongs to.
                var Device = winBtn.DataContext as DeviceDataViewModel;
                if (Device != null)
                {
                    // The cache entry is removed by device name before the view model call, so it
                    // is gone even when the view model returns false and the window stays open.
                    ProgramCaches.getInstence().RemoveiCloudAccount(Device.DeviceName);
                    if (viewMdoel.RemoveiCloudAccount(Device))
                        this.Close();
                }
            }
        }
    }

}
