/*
 * Runs an update download through a helper program and shows its progress. DownloadSetAndStart
 * resets the bound state and starts DownloadUpdate on a worker task. That task copies the helper
 * into a temp folder, passes it a parameter file, starts it and blocks until it exits. Each line
 * the helper writes to standard output goes to Process_OutputDataReceived, which updates the two
 * shared flags and sends UI changes through the dispatcher. The window then ends up in the
 * downloading, completed or failed state. The install button writes "true" to the helper's
 * standard input, and closing the window kills the helper, asking first while a download is
 * running.
 */
namespace AndroidTransfer.View.WindowView {
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Shapes;

	using System.Diagnostics;
	using System.Threading.Tasks;

	using Utilities;
	using CloudModernUI.Windows.Controls;
	using ToolsHelper.Tool;
	using ToolsHelper.GoogleTracing;

	/// <summary>
	/// DownloadUpdateWindow.xaml 的交互逻辑
	/// </summary>
	public partial class DownloadUpdateWindow : ModernWindow {
		/// <summary>
		/// The bound state for the XAML lives in these dependency properties; the four Visibility
		/// ones start Collapsed, and DownloadSetAndStart, DownloadCompleted, DownloadErr and
		/// ReadyToUpdate each set all four together.
		/// </summary>
		public static readonly DependencyProperty UpdateMsgProperty = DependencyProperty.Register("UpdateMsg", typeof(string), typeof(DownloadUpdateWindow), new PropertyMetadata((string)""));
		public string UpdateMsg {
			get { return (string)GetValue(UpdateMsgProperty); }
			set { SetValue(UpdateMsgProperty, value); }
		}

		public static readonly DependencyProperty UpdateProgressProperty = DependencyProperty.Register("UpdateProgress", typeof(double), typeof(DownloadUpdateWindow), new PropertyMetadata((double)0));
		public double UpdateProgress {
			get { return (double)GetValue(UpdateProgressProperty); }
			set { SetValue(UpdateProgressProperty, value); }
		}

		public static readonly DependencyProperty InstallAndResetVisibilityProperty = DependencyProperty.Register("InstallAndResetVisibility", typeof(Visibility), typeof(DownloadUpdateWindow), new PropertyMetadata(Visibility.Collapsed));
		public Visibility InstallAndResetVisibility
		{
			get { return (Visibility)GetValue(InstallAndResetVisibilityProperty); }
			set { SetValue(InstallAndResetVisibilityProperty, value); }
		}

		public static readonly DependencyProperty UpdateVisibilityProperty = DependencyProperty.Register("UpdateVisibility", typeof(Visibility), typeof(DownloadUpdateWindow), new PropertyMetadata(Visibility.Collapsed));
		public Visibility UpdateVisibility
		{
			get { return (Visibility)GetValue(UpdateVisibilityProperty); }
			set { SetValue(UpdateVisibilityProperty, value); }
		}

		public static readonly DependencyProperty ProgressVisibilityProperty = DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(DownloadUpdateWindow), new PropertyMetadata(Visibility.Collapsed));
		public Visibility ProgressVisibility
		{
			get { return (Visibility)GetValue(ProgressVisibilityProperty); }
			set { SetValue(ProgressVisibilityProperty, value); }
		}

		public static readonly DependencyProperty WarnVisibilityProperty = DependencyProperty.Register("WarnVisibility", typeof(Visibility), typeof(DownloadUpdateWindow), new PropertyMetadata(Visibility.Collapsed));
		public Visibility WarnVisibility
		{
			get { return (Visibility)GetValue(WarnVisibilityProperty); }
			set { SetValue(WarnVisibilityProperty, value); }
		}

		/// <summary>
		/// Only chooses the analytics action name ("Download Try Again" or "Download Start") in
		/// CreateParameters.
		/// </summary>
		bool isTryAgain;

		/// <summary>
		/// Set true on the helper's "StartSuccess:" line and false on its completion line or when
		/// it exits; the Closing handler reads it to decide whether to ask before killing the
		/// helper.
		/// </summary>
		bool isDownloading;
		Process downloadProcess;
		/// <summary>
		/// Parsed from the helper's "DwonloadComplete:" line; if it is still false when the helper
		/// exits, DownloadUpdate shows the failed state.
		/// </summary>
		bool isDownloadSuccess;
		/// <summary>
		/// Assigned by CreateParameters, so it is only valid after that has run.
		/// </summary>
		string updateEXEFolder;

		public DownloadUpdateWindow() {
			InitializeComponent();
		}

		private void topCloseBtn_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			if (sender == btn_install) {
				// The helper only exists after DownloadUpdate has started it; its standard input
				// is redirected there, which makes this write possible.
				if (downloadProcess != null) {
					downloadProcess.StandardInput.WriteLine("true");
				}
				ReadyToUpdate();
			} else if (sender == btn_renewed) {
					// Retry reruns the full setup with isTryAgain true, which only changes the
					// analytics action name.
					DownloadSetAndStart(true);
		}
	}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			DownloadSetAndStart(false);
		}

		private void UUpdateName_Closed(object sender, EventArgs e) {

		}

		public void DownloadSetAndStart(bool isRetry) {
			this.isTryAgain = isRetry;


			this.UpdateProgress = 0;
			this.P_Failed.Visibility = System.Windows.Visibility.Collapsed;
			this.P_Update.Visibility = System.Windows.Visibility.Visible;
			// The resource string is a format with one placeholder, filled with "0.00" here and
			// with the live percentage in DownloadWeb_progressValue.
			this.UpdateMsg = string.Format(LanguageResManager.GetResourceValue("MSG_App_Downloading"), "0.00");
			this.WarnVisibility = System.Windows.Visibility.Collapsed;
			this.InstallAndResetVisibility = System.Windows.Visibility.Collapsed;
			this.UpdateVisibility = System.Windows.Visibility.Collapsed;
			this.ProgressVisibility = System.Windows.Visibility.Visible;

			// The download runs on a pool thread because DownloadUpdate blocks in WaitForExit.
			Task.Factory.StartNew(DownloadUpdate);
		}

		private void DownloadUpdate() {
			ProcessStartInfo start = new ProcessStartInfo();
			// This must come before FileName: CreateParameters is what sets updateEXEFolder.
			start.Arguments = CreateParameters();
			start.FileName = System.IO.Path.Combine(updateEXEFolder, "UpdateHelper.exe");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardInput = true;
			start.WindowStyle = ProcessWindowStyle.Hidden;
			start.CreateNoWindow = true;

			downloadProcess = new Process();
			downloadProcess.OutputDataReceived += new DataReceivedEventHandler(this.Process_OutputDataReceived);
			downloadProcess.StartInfo = start;
			downloadProcess.Start();
			// Output lines arrive asynchronously on another thread and go to
			// Process_OutputDataReceived, so the UI is touched only through the dispatcher.
			downloadProcess.BeginOutputReadLine();
			downloadProcess.WaitForExit();

			// If the helper exits without reporting "DwonloadComplete:True", the failed state is
			// shown, including when it is killed or crashes.
			isDownloading = false;
			if (!isDownloadSuccess) {
				DownloadErr();
			}
		}

		private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e) {
			if (string.IsNullOrEmpty(e.Data)) {
				return;
			} else if (e.Data.StartsWith("StartSuccess:")) {
				isDownloading = true;
			} else if (e.Data.StartsWith("DwonloadProgress:")) {
				// The text after the prefix is parsed as the percentage, e.g.
				// "DwonloadProgress:42.5" gives 42.5.
				DownloadWeb_progressValue(Convert.ToDouble(e.Data.Replace("DwonloadProgress:", "")));
			} else if (e.Data.StartsWith("DwonloadComplete:")) {
				isDownloading = false;
				// Convert.ToBoolean takes "True" or "False" in any case, e.g.
				// "DwonloadComplete:True" gives true.
				isDownloadSuccess = Convert.ToBoolean(e.Data.Replace("DwonloadComplete:", ""));
				// An empty path means no extra "Download Error" action is submitted for a failure.
				DownloadWeb_progressCompleted(isDownloadSuccess, "");
			} else if (e.Data.StartsWith("DwonloadError:")) {
				SubmitAction("Download Error", e.Data.Replace("DwonloadError:", ""));
			} else if (e.Data.StartsWith("InstallStart:")) {
				SubmitAction("Install Start", "Start");
			}
			// Every non-empty line except progress lines is written to the log.
			if (!e.Data.StartsWith("DwonloadProgress:")) {
				ToolsHelper.SysLog.LogMessager.WriteInfo("Update messgae: " + e.Data);
			}
		}

		private string CreateParameters() {
			string guid = Guid.NewGuid().ToString("N");

			// The helper and the 7z files are run from a fixed folder under the user's temp path,
			// not from the install folder.
			string tempSetupFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calriVio", "Setup");

			// The return value of CopyFile is not checked; a missing source only logs a message.
			CopyFile("UpdateHelper.exe", tempSetupFolder);
			CopyFile("7z.exe", tempSetupFolder);
			CopyFile("7z.dll", tempSetupFolder);

			StringBuilder sb = new StringBuilder();

			string updateUrl;
			// The download URL resource depends on OS bitness, not on whether this process is
			// 64-bit.
			if ((Environment.Is64BitOperatingSystem ? 64 : 32) == 64)
				updateUrl = LanguageResManager.GetResourceValue("Update_64_Url");
			else
				updateUrl = LanguageResManager.GetResourceValue("Update_32_Url");
			SubmitAction(isTryAgain ? "Download Try Again" : "Download Start", updateUrl);

			//downloadUrl
			sb.Append(updateUrl);
			sb.Append(";");
			//currentFolderPath
			sb.Append(AppDomain.CurrentDomain.BaseDirectory);
			sb.Append(";");
			//processName
			sb.Append(AppDomain.CurrentDomain.FriendlyName);
			sb.Append(";");
			//logRecordFolder
			sb.Append(Tools.GetErrorLogPath());
			sb.Append(";");

			// Every space in the joined string becomes an underscore, including inside paths, e.g.
			// "C:\Program Files\App\" becomes "C:\Program_Files\App\".
			string parametersStr = sb.ToString().Replace(" ", "_");

			// The name is a fresh GUID, so OpenOrCreate always creates a new file here and no old
			// content can remain after the line.
			using (FileStream fs = new FileStream(System.IO.Path.Combine(tempSetupFolder, guid), System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
				using (StreamWriter sw = new StreamWriter(fs)) {
					sw.WriteLine(parametersStr);
				}
			}

			this.updateEXEFolder = tempSetupFolder;

			// Only the GUID goes on the helper's command line; the four semicolon-separated
			// parameters are in the file of that name in the helper's folder.
			return guid;
		}

		/// <summary>
		/// Called on the output-reading thread; Invoke marshals to the UI thread, and the null
		/// check skips updates once the application is gone.
		/// </summary>
		private void DownloadWeb_progressValue(double value) {
			if (Application.Current != null) {
				Application.Current.Dispatcher.Invoke(() => {
					this.UpdateProgress = value;
					this.UpdateMsg = string.Format(LanguageResManager.GetResourceValue("MSG_App_Downloading"), value.ToString("0.00"));
				});
			}
		}

		/// <summary>
		/// The filepath argument is only used to add analytics detail to a failure; the shown
		/// caller always passes an empty string.
		/// </summary>
		private void DownloadWeb_progressCompleted(bool downloadSuccess, string filepath) {
			if (Application.Current != null) {
				Application.Current.Dispatcher.Invoke(() => {

					if (downloadSuccess) {
						SubmitAction("Download Finish", "Success");

						//1.下载成功，进行安装操作
						DownloadCompleted();
					} else {
						if (!string.IsNullOrEmpty(filepath)) {
							SubmitAction("Download Error", filepath);
						}

						DownloadErr();
					}
				});
			}
		}

		/// <summary>
		/// Copies a file from the application folder into targetFolder, skipping the copy when the
		/// target exists and both MD5 strings match case-insensitively. If either MD5 is empty, it
		/// copies anyway. It returns true whenever the source exists, whether or not it copied.
		/// </summary>
		private bool CopyFile(string fileName, string targetFolder) {
			bool result = false;
			if (!Directory.Exists(targetFolder))
				Directory.CreateDirectory(targetFolder);

			string sourceFolder = System.AppDomain.CurrentDomain.BaseDirectory;
			string sourceFile = System.IO.Path.Combine(sourceFolder, fileName);
			string targetFileName = System.IO.Path.Combine(targetFolder, fileName);

			if (System.IO.File.Exists(sourceFile)) {
				bool isCopy = true;
				if (System.IO.File.Exists(targetFileName)) {
					string sourceMD5 = ToolsHelper.Tool.Tools.ComputeMD5(sourceFile);
					string targetMD5 = ToolsHelper.Tool.Tools.ComputeMD5(targetFileName);

					if (!string.IsNullOrEmpty(sourceMD5) && !string.IsNullOrEmpty(targetMD5)) {
						if (sourceMD5.ToLower() == targetMD5.ToLower()) {
							isCopy = false;
						}
					}
				}
				if (isCopy) {
					System.IO.File.Copy(sourceFile, targetFileName, true);
				}
				result = true;
			} else {
				ToolsHelper.SysLog.LogMessager.WriteInfo("Update: file noe exists, " + sourceFile);
			}
			return result;
		}

		/// <summary>
		/// Runs inside the dispatcher call from DownloadWeb_progressCompleted, so it sets
		/// properties directly; it shows the install/restart buttons and a full bar.
		/// </summary>
		private void DownloadCompleted() {
			this.UpdateMsg = LanguageResManager.GetResourceValue("MSG_App_DownloadComplete");

			this.WarnVisibility = System.Windows.Visibility.Collapsed;
			this.InstallAndResetVisibility = System.Windows.Visibility.Visible;
			this.UpdateVisibility = System.Windows.Visibility.Collapsed;
			this.ProgressVisibility = System.Windows.Visibility.Visible;
			this.UpdateProgress = 100;
		}

		/// <summary>
		/// Called from the worker thread in DownloadUpdate as well as from the UI thread, so it
		/// always goes through the dispatcher; it swaps the failed panel in and shows the warning
		/// and retry controls.
		/// </summary>
		private void DownloadErr() {
			if (Application.Current != null) {
				Application.Current.Dispatcher.Invoke(() => {
					this.P_Failed.Visibility = System.Windows.Visibility.Visible;
					this.P_Update.Visibility = System.Windows.Visibility.Collapsed;

					this.WarnVisibility = System.Windows.Visibility.Visible;
					this.InstallAndResetVisibility = System.Windows.Visibility.Collapsed;
					this.UpdateVisibility = System.Windows.Visibility.Visible;
					this.ProgressVisibility = System.Windows.Visibility.Collapsed;
					this.UpdateProgress = 0;
				});
			}
		}

		/// <summary>
		/// Runs after the "true" install signal is written; it hides every button so nothing can be
		/// clicked again, leaving a full bar.
		/// </summary>
		private void ReadyToUpdate() {
			this.UpdateMsg = LanguageResManager.GetResourceValue("MSG_App_ReadyUpdate");

			this.WarnVisibility = System.Windows.Visibility.Collapsed;
			this.InstallAndResetVisibility = System.Windows.Visibility.Collapsed;
			this.UpdateVisibility = System.Windows.Visibility.Collapsed;
			this.ProgressVisibility = System.Windows.Visibility.Visible;

			this.UpdateProgress = 100;
		}

		private void UUpdateName_Closing(object sender, CancelEventArgs e) {
			try {
				// Only an active download gets a confirmation; declining sets e.Cancel and keeps
				// the window open. In the other case the helper is killed without asking.
				if (isDownloading) {
					if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_App_ExitConfirm"), ButtonType.OkCancel, false, "", ImageType.Alert)) {
						if (downloadProcess != null) {
							downloadProcess.Kill();
						}
						SubmitAction("Download Close", "Downloading");
					} else {
						e.Cancel = true;
					}
				} else {
					if (downloadProcess != null) {
						downloadProcess.Kill();
					}
				}

			} catch (Exception) {

			}
		}

		private void GoOffical_Click(object sender, RoutedEventArgs e) {
			// The manual-download result is sent as analytics detail only when the DataContext is
			// an UpdateViewModel.
			ViewModel.WindowViewModel.UpdateViewModel updateViewModel = base.DataContext as ViewModel.WindowViewModel.UpdateViewModel;
			if (updateViewModel != null) {
				SubmitAction("Download Website", updateViewModel.ManualDownload());
			}
		}

		private void SubmitAction(string actionName, string actionParams) {
			TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.CtToolsWindow, actionName, actionParams);
		}

		private void Grid_MouseMove(object sender, MouseEventArgs e) {
			// Dragging starts only when the press is on a bare Grid, so clicks on buttons and
			// other children are not turned into drags.
			if (e.OriginalSource is Grid && e.LeftButton == MouseButtonState.Pressed) {
				this.DragMove();
			}
		}
	}
}
