/*
 * Asks the user to act on a Find My iPhone tip and records the answer in IsContinue. Only the
 * Continue button sets it true; Cancel and the top close button set it false, and it stays false
 * if the window closes any other way. The constructor flag decides whether Cancel is shown, and
 * that flag is applied when the window loads.
 */
namespace AndroidTransfer.View.WindowView {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using AndroidTransfer.Utilities;

	/// <summary>
	/// FindMyIPhoneWindow.xaml 的交互逻辑
	/// </summary>
	public partial class FindMyIPhoneWindow : Window {
		private bool _isContinue;
		//是否显示取消按钮
		private bool _isContinueCancel;

		/// <summary>
		/// 是否继续下一步操作
		/// </summary>
		public bool IsContinue {
			get { return _isContinue; }
			set { _isContinue = value; }
		}

		/// <summary>
		/// 默认显示取消按钮
		/// </summary>
		public FindMyIPhoneWindow() {
			// The parameterless constructor always shows the Cancel button.
			this._isContinueCancel = true;
			this.InitializeComponent();

			// The tip resource is inserted into the placeholder of the CloseiCloud_id_5 format
			// resource.
			string tips = string.Format(LanguageResManager.GetResourceValue("CloseiCloud_id_5"), LanguageResManager.GetResourceValue("FindMyiPhone_Tips"));
			this.TxtCloseItem.Text = tips;
		}

		/// <summary>
		/// 设定是否显示取消按钮
		/// </summary>
		/// <param name="IsContinueCancel">是否显示取消按钮</param>
		public FindMyIPhoneWindow(bool IsContinueCancel) {
			InitializeComponent();
			// This only records the flag; buttons change in Window_Loaded, after the XAML exists.
			_isContinueCancel = IsContinueCancel;
			this.TxtCloseItem.Text = string.Format(LanguageResManager.GetResourceValue("CloseiCloud_id_5"), LanguageResManager.GetResourceValue("FindMyiPhone_Tips"));
		}

		private void ContinueBtn_Click(object sender, RoutedEventArgs e) {
			this.IsContinue = true;
			Close();
		}

		private void CancelBtn_Click(object sender, RoutedEventArgs e) {
			this.IsContinue = false;
			Close();
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Any left press on the window that reaches this handler starts a drag.
			DragMove();
		}

		private void topCloseBtn_Click(object sender, RoutedEventArgs e) {
			this.IsContinue = false;
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			if (_isContinueCancel) {
				ContinueBtn.Visibility = Visibility.Visible;
				CancelBtn.Visibility = Visibility.Visible;
			} else {
				ContinueBtn.Visibility = Visibility.Visible;
				// With Cancel collapsed, the Continue button's margin is cleared as it is the only
				// button.
				ContinueBtn.Margin = new Thickness(0);
				CancelBtn.Visibility = Visibility.Collapsed;
			}
		}
	}
}
