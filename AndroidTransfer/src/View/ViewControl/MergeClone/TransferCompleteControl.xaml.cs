/*
 * Shows the end screen of a transfer and handles its buttons: closing clears share and restart
 * state, closes the transfer view, and resets the cached move-to-Android control. On load it
 * either shows the standard content or, when the new harassment flag is on and the copy is
 * unregistered, hides it and adds a BuyOptimize completion control with the same DataContext. A
 * DataContext change gives a TransferCompleteViewModel a reference back to this control.
 */
namespace AndroidTransfer.View.ViewControl.MergeClone
{
	using AndroidTransfer.View.ViewControl.BuyOptimize.First;
	using AndroidTransfer.Utilities;
	using AndroidTransfer.AnyDroid.Share;
	using ToolsHelper.SysLog;
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media.Animation;
	using AndroidTransfer.View.ViewControl.AndroidControl;
	using AndroidTransfer.ViewModel.AndroidViewModel;
	using AndroidTransfer.ViewModel.WindowViewModel;
	using AndroidTransfer.Utilities.BrowserTool;
	using AndroidTransfer.Utilities.TransferReStart;

	public partial class TransferCompleteControl : UserControl
	{
		public TransferCompleteControl()
		{
			this.InitializeComponent();
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{

		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			ShareHelper.GetInstence().CheckIsShare();
			// Clears restart data before closing, so the retry state does not carry over to a
			// later transfer.
			TransferRestartManager.GetInstance().ClearData(true);
            ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("");
            BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");

			MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
			// Set before the transfer view is closed.
			ProgramCaches.isTransferComplete = true;
			if (mainWindow != null)
			{
				mainWindow.CloseTransferControlView(false, false);
			}
			// The cached control is reset only if it is an IOSMoveToAndroidControl whose
			// DataContext is an IOSMoveToAndroidViewModel; otherwise nothing more happens.
			object moveToAndroidObject = Utilities.ViewCaches.CacheControlManger.getInstence().GetContentControl(ControlViewEnum.MoveToAndroidView, null);
			IOSMoveToAndroidControl iosMoveToAndroidControl = moveToAndroidObject as IOSMoveToAndroidControl;
			if (iosMoveToAndroidControl != null)
			{
				if (iosMoveToAndroidControl.DataContext is IOSMoveToAndroidViewModel)
				{
					iosMoveToAndroidControl.AnimationChooseMenuItemPanel(false, null);
				}
			}
		}

		private void FontButtonControl_Click(object sender, RoutedEventArgs e)
		{
			ToolsHelperView.OpenResultWindow();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Retry is offered only when the restart manager allows it.
			this.btn_tryAgainBtn.Visibility = TransferRestartManager.GetInstance().IsShowReTryButton
				? Visibility.Visible : Visibility.Collapsed;

			if (ProgramCaches.isUseNewHarassment
				&& !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
			{
				this.ContentPanel.Visibility = Visibility.Hidden;

				AndroidTransfer.View.ViewControl.BuyOptimize.First.TransferCompleteControl tcc = new AndroidTransfer.View.ViewControl.BuyOptimize.First.TransferCompleteControl();
				tcc.DataContext = this.DataContext;
				this.P_NewPanel.Children.Add(tcc);
			}
			else
			{
				this.P_NewPanel.Visibility = Visibility.Hidden;
			}
		}

		private void ContactUS_Click(object sender, RoutedEventArgs e)
		{
			string url = LanguageResManager.GetResourceValue("SupportUrl");
			// A culture domain containing "jp" swaps in the Japanese support address; an empty
			// address opens nothing.
			if (LanguageResManager.GetCultureDomainName().Contains("jp"))
			{
				url = LanguageResManager.GetResourceValue("SupportUrl_JP");
			}
			if (!string.IsNullOrEmpty(url))
			{
				ToolsHelperView.OpenWebPage(url);
			}
		}

		private void u_Transfer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any other DataContext type is ignored, and the view model keeps its last reference.
			TransferCompleteViewModel vm = this.DataContext as TransferCompleteViewModel;
			if (vm !=null)
			{
				vm.CompleteControl = this;
			}
		}

        private void btn_tryAgainBtn_Click(object sender, RoutedEventArgs e)
        {
            TransferRestartManager.GetInstance().RestartTransfer();
        }
    }
}
