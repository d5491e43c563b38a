/*
 * A photo settings dialog whose work is done by a PhotosSettingViewModel data context. On Loaded
 * it gives the view model this window and loads the saved config. Save writes the config and then
 * closes. Cancel and close just close without saving.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.ViewModel.WindowViewModel;
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public partial class PhotosSettingWindow : ModernWindow
    {
        public PhotosSettingWindow()
        {
            this.InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With any other data context, nothing is loaded.
            if (this.DataContext is PhotosSettingViewModel)
            {
                PhotosSettingViewModel _dataContext = this.DataContext as PhotosSettingViewModel;
                _dataContext.photosSettingsWindow = this;
                _dataContext.ReadPhotosConfig();
            }
            
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception from DragMove is swallowed, so a failed drag leaves the window where
            // it is.
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }

        void txtExportTip_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each event with a width above 160 takes another 50 off the current width: 300
            // becomes 250, then 200.
            if (e.NewSize.Width > 160)
            {
                this.txtExportPath.Width = this.txtExportPath.Width - 50;
            }
        }

        private void CancelSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SaveSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only when the data context is a PhotosSettingViewModel; otherwise
            // the click does nothing.
            if (this.DataContext is PhotosSettingViewModel)
            {
                PhotosSettingViewModel _dataContext = this.DataContext as PhotosSettingViewModel;
                _dataContext.SavePhotosConfig();
                this.Close();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window height equal to the StackPanel's measured height.
            base.Height = e.NewSize.Height;
        }
    }
}
