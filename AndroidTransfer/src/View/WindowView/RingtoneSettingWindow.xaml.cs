/*
 * Code-behind for the ringtone settings window. On load it hands itself to its
 * RingtoneSettingViewModel and asks it to read the ringtone config; Save asks the same view model
 * to write the config and then closes. Pressing the left button anywhere lets the user drag the
 * window. When the DataContext is of another type, loading does nothing and Save leaves the window
 * open.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.ViewModel.WindowViewModel;
    using CloudModernUI.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// The ringtone settings: clip length, start time, export folder; read from and saved to the
    /// ringtone config by RingtoneSettingViewModel.
    /// </summary>
    public partial class RingtoneSettingWindow : ModernWindow
    {
        public RingtoneSettingWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RingtoneSettingViewModel)
            {
                RingtoneSettingViewModel _dataContext = this.DataContext as RingtoneSettingViewModel;
                // The view model is given the window before it reads the config.
                _dataContext.RingtoneSettingView = this;
                _dataContext.ReadRingtoneConfig();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the exception is
                // swallowed so a quick click just does nothing.
                this.DragMove();
            }
            catch
            {
            }
        }

        private void SaveSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RingtoneSettingViewModel)
            {
                (this.DataContext as RingtoneSettingViewModel).SaveRingtoneConfig();
                this.Close();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
