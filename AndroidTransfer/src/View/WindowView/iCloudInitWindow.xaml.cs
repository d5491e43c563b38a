/*
 * Shows a guide that switches between new-device and old-device instructions. It does this by
 * loading a different step-two image from the language resources. Whichever button matches the
 * image on show is disabled, so only the other choice can be clicked. The top close and OK buttons
 * both just close the window and return no result.
 */
namespace AndroidTransfer.View.WindowView {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using AndroidTransfer.Utilities;

	/// <summary>
	/// iCloudInitWindow.xaml 的交互逻辑
	/// </summary>
	public partial class iCloudInitWindow : Window {
		public iCloudInitWindow() {
			this.InitializeComponent();
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			DragMove();
		}

		private void topCloseBtn_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
		}

		private void OkBtn_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void newDeviceBtn_Click(object sender, RoutedEventArgs e) {
			oldDeviceBtn.IsEnabled = true;
			newDeviceBtn.IsEnabled = false;
			// Disabling this button and enabling the other keeps exactly one choice available
			// after each switch.
			iCloudSetup2Img.Source = LanguageResManager.GetImageSourceValue("InitiCloud_new_setup2_ImageSource");
		}

		private void oldDeviceBtn_Click(object sender, RoutedEventArgs e) {
			oldDeviceBtn.IsEnabled = false;
			newDeviceBtn.IsEnabled = true;
			iCloudSetup2Img.Source = LanguageResManager.GetImageSourceValue("InitiCloud_old_setup2_ImageSource");
		}
	}
}
