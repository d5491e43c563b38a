/*
 * Settings dialog whose save button hands persistence to the SettingWindowViewModel found in
 * DataContext. The close button sets the public result field to false, so a caller can read it
 * after the window closes.
 */
using System.Windows;
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudModernUI.Windows.Controls;

namespace AndroidTransfer.View.WindowView
{
    public partial class SettingWindow : ModernWindow
    {
        public bool result;

        public SettingWindow()
        {
            InitializeComponent();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            Close();
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingWindowViewModel viewModel = DataContext as SettingWindowViewModel;
            if (viewModel != null)
            {
                viewModel.SaveSettingMethod();
                Close();
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
