/*
 * Drives one device backup run for the backup screen. OnStartBackupDevice locks the main window's
 * page buttons and skin menu, shows a waiting animation and hands the device's serial number and a
 * backup folder to a DeviceBackUp tool. The tool's progress, error and complete events then move
 * the progress value, stop the waiting animation and build the heading and detail text blocks the
 * view binds to. The complete event and OnStopBackupDevice unlock the main window again, and the
 * error path does so when a view is attached. The view is closed, or pointed at the backup folder,
 * through CloseBackupViewEvent and ExploreBackupViewEvent, and UI work goes through the
 * application dispatcher and is skipped when no application is running.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using SyncLibrary;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.Backup;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public class BackupContentViewModel : ViewModelBase
    {
        /// <summary>
        /// View whose animations are started and stopped here. It is assigned from outside; when it
        /// is null, the animation calls are skipped, and so is the unlocking of the main window
        /// inside CompleteBackup.
        /// </summary>
        public BackupControl BackupControlView;

        public SyncLibrary.IPod _ipod;
        private bool _isLoadSMS = false;
        /// <summary>
        /// Read only by the complete event. When true, no completion text is built, but the main
        /// window is still unlocked.
        /// </summary>
        public  bool _isCancel = false;
        /// <summary>
        /// Set by the error path and cleared before each new backup tool is made. It stops a later
        /// complete event from showing success, and it picks the error heading when the language
        /// changes.
        /// </summary>
        private bool _isBackupError = false;
        /// <summary>
        /// Progress on a 0 to 360 scale, filled from the tool's percentage by the progress handler.
        /// </summary>
        double _transferProgress = 0;
        public double TransferProgress
        {
            get
            {
                return _transferProgress;
            }
            set
            {
                _transferProgress = value;
                base.OnPropertyChanged("TransferProgress");
            }
        }
        string _transferMsg = "";
        public string TransferMsg
        {
            get
            {
                return _transferMsg;
            }
            set
            {
                _transferMsg = value;
                base.OnPropertyChanged("TransferMsg");
            }
        }
        System.Windows.Controls.TextBlock _completeTextBlock;

        public TextBlock CompleteTextBlock
        {
            get
            {
                return _completeTextBlock;
            }
            set
            {
                _completeTextBlock = value;
                base.OnPropertyChanged("CompleteTextBlock");
            }
        }
        System.Windows.Controls.TextBlock _viewFileTextBlock;

        public TextBlock ViewFileTextBlock
        {
            get
            {
                return _viewFileTextBlock;
            }
            set
            {
                _viewFileTextBlock = value;
                base.OnPropertyChanged("ViewFileTextBlock");
            }
        }
        public BackupContentViewModel(SyncLibrary.IPod ipod, bool isLoadSMS)
        {
            // The language handler is attached even when no device is given, so a view model made
            // with null still refreshes its heading. Only the device message and the fields below
            // are skipped.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);
            if (ipod == null)
            {
                return;
            }
            TransferMsg = string.Format(LanguageResManager.GetResourceValue("CloneMerge_Backup_Message"), ipod.DeviceInfo.DeviceName);
            TransferProgress = 0;
            _ipod = ipod;
            _isLoadSMS = isLoadSMS;
        }
        /// <summary>
        /// Rebuilds the device message when a device is set, and the completion or error heading if
        /// one exists, in the new language.
        /// </summary>
        private void RadioNotification_UpdateLanguageEvent()
        {
            if (_ipod != null)
            {
                TransferMsg = string.Format(LanguageResManager.GetResourceValue("CloneMerge_Backup_Message"), _ipod.DeviceInfo.DeviceName);
            }
            if (CompleteTextBlock != null)
            {
                CompleteTextBlock.Text = LanguageResManager.GetResourceValue(_isBackupError ? "backup_error_text_tips" : "Transfer_text_Backup_complete");
            }
        }

        private void WaitBackup()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // Puts the full 360 value in place while the waiting animation runs, before the
                // tool reports any real percentage.
                TransferProgress = Math.Round(2 * 180.0, 2);
                if (BackupControlView != null)
                {
                    BackupControlView.StartWaitAnimation();
                }
            }));
        }

        public void OnStartBackupDevice()
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            // The page buttons and skin menu stay disabled until the complete event, an error with
            // a view attached, or OnStopBackupDevice turns them back on.
            programCaches.MainWindowVM.IsPageBtnEnable = false;
            programCaches.MainWindowVM.IsSkinMenuEnabled = false;
            WaitBackup();
            BackupDeviceData(_ipod);
        }

        string currBackupPath = "";
        private DeviceBackUp deviceBackupTool;
        bool isBackupSuccess = true;
        private void BackupDeviceData(SyncLibrary.IPod iPod)
        {
            // The folder comes from the shared RecoverySingle instance and is created here if it
            // does not exist yet.
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            currBackupPath = recoverySingle.BackupPath;
            // With an empty backup path, no backup tool is created; the error path is run
            // directly.
            if (string.IsNullOrEmpty(currBackupPath))
            {
                sourceDeviceBackupTool_ProgressErrorEvent("backup path is empty");
                return;
            }
            if (!Directory.Exists(currBackupPath))
            {
                Directory.CreateDirectory(currBackupPath);
            }
            // Cleared here rather than in the constructor, so a repeated run does not inherit the
            // error flag of the previous one.
            _isBackupError = false;
            // The tool is keyed by the device serial number, and its three events are attached
            // before PrepareBackUp is called.
            deviceBackupTool = new DeviceBackUp(iPod.DeviceInfo.SerialNumberForHashing, PipeType.ClassicLib);
            deviceBackupTool.BackupPath = currBackupPath;
            deviceBackupTool.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
            deviceBackupTool.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
            deviceBackupTool.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
            try
            {
                // An exception here is logged and then shown through the error path.
                deviceBackupTool.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----: Backup device unknow error:" + ex.StackTrace.ToString() + ex.Message);
                sourceDeviceBackupTool_ProgressErrorEvent(ex.Message);
            }
        }

        private void sourceDeviceBackupTool_ProgressValueEvent(int provalue)
        {
            // Every report above 1 percent stops the waiting animation again. Reports of 0 and 1
            // leave it running.
            if (provalue > 1)
            {
                CloseWaitProgress();
            }

            // Maps a percentage onto the 0 to 360 scale, e.g. 25 becomes 90 and 100 becomes 360.
            TransferProgress = Math.Round(360.0 * provalue / 100.0, 2);
        }


        private void sourceDeviceBackupTool_ProgressCompleteEvent()
        {
            // A cancelled or failed run builds no success text here, but the main window is
            // unlocked either way.
            if (!(_isCancel || _isBackupError))
            {
                CompleteBackup(null);
            }
            ProgramCaches programCaches = ProgramCaches.getInstence();
            programCaches.MainWindowVM.IsPageBtnEnable = true;
            programCaches.MainWindowVM.IsSkinMenuEnabled = true;
        }

        private void sourceDeviceBackupTool_ProgressErrorEvent(string messID, params object[] parms)
        {
            // Also called directly from BackupDeviceData with only a message. In that case no
            // parameter is passed and the code defaults to "-2".
            LogMessager.WriteInfo("backup error:" + messID);
            string errorMess = "";
            string errorCode = "";
            // Only the first extra parameter is read, and it is turned into a string, so an int 1
            // and the text "1" both match below.
            if (parms != null && parms.Count() > 0)
            {
                errorCode = parms[0].ToString();
            }
            else
            {
                errorCode = "-2";
            }
            // Codes -1 and 1 get the first error text. Every other code, including -36, 36 and the
            // default -2, gets the second text with the code filled in; e.g. code 5 gives that
            // text formatted with "5".
            if (errorCode == "-1" || errorCode == "1")
            {
                errorMess = LanguageResManager.GetResourceValue("backup_error_text_1");
            }
            else if (errorCode == "-36" || errorCode == "36")
            {
                errorMess = string.Format(LanguageResManager.GetResourceValue("backup_error_text_2"), errorCode);
            }
            else
            {
                errorMess = string.Format(LanguageResManager.GetResourceValue("backup_error_text_2"), errorCode);
            }
            // Set before CompleteBackup, so the language handler and any later complete event both
            // see the failure.
            _isBackupError = true;
            CompleteBackup(errorMess);
        }

        private void CloseWaitProgress()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (BackupControlView != null)
                {
                    BackupControlView.StopWaitAnimation();
                }
            }));
        }

        public void OnStopBackupDevice()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (BackupControlView != null)
                {
                    BackupControlView.StopAnimationContorl();
                }
                ProgramCaches programCaches = ProgramCaches.getInstence();
                programCaches.MainWindowVM.IsPageBtnEnable = true;
                programCaches.MainWindowVM.IsSkinMenuEnabled = true;
            }));

            // Raised after the synchronous dispatcher call has finished, and even when no view is
            // attached.
            if (CloseBackupViewEvent != null)
            {
                CloseBackupViewEvent();
            }
        }

        private void CompleteBackup(string completeMsg)
        {
            if (Application.Current == null)
            {
                return;
            }
            // The animation is stopped and the main window unlocked only when a view is attached.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (BackupControlView != null)
                {
                    BackupControlView.StopAnimationContorl();
                    ProgramCaches programCaches = ProgramCaches.getInstence();
                    programCaches.MainWindowVM.IsPageBtnEnable = true;
                    programCaches.MainWindowVM.IsSkinMenuEnabled = true;
                }
            }));
            // In SMS loading mode, a successful run closes the backup view at once through
            // OnStopBackupDevice instead of showing completion text, while errors still show their
            // text. In the other mode, a null or empty message builds the success text and
            // anything else builds the error text.
            if (_isLoadSMS)
            {
                if (string.IsNullOrEmpty(completeMsg))
                {
                    OnStopBackupDevice();
                }
                else
                {
                    CreateExportViewFiles(completeMsg);
                }
            }
            else
            {
                CreateExportViewFiles(completeMsg);
            }
            // A full garbage collection is forced after each finished or failed run.
            GC.Collect();
        }

        private void CreateExportViewFiles(string completeMsg)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // A null or empty message means success: a heading plus an explore button that
                // raises ExploreBackupViewEvent. Otherwise the message itself is shown under the
                // error heading, wrapped and centred at most 560 wide.
                if (string.IsNullOrEmpty(completeMsg))
                {
                    string completeText = LanguageResManager.GetResourceValue("Transfer_text_Backup_complete");
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.FontSize = 24;
                    CompleteTextBlock.FontWeight = FontWeights.Light;
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.Text = completeText;

                    ViewFileTextBlock = new TextBlock();
                    FontButtonControl exploreBtn = UITools.CreateReviewBtn("ExploreBtnStyle");
                    exploreBtn.Margin = new Thickness(0, 0, 0, -4);
                    exploreBtn.Command = new RelayCommand((parms) =>
                    {
                        OnViewFileCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(exploreBtn);
                }
                else
                {
                    string completeText = LanguageResManager.GetResourceValue("backup_error_text_tips");
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.FontSize = 24;
                    CompleteTextBlock.FontWeight = FontWeights.Light;
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.Text = completeText;

                    ViewFileTextBlock = new TextBlock();
                    ViewFileTextBlock.FontSize = 12;
                    ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Text = completeMsg;
                    ViewFileTextBlock.MaxWidth = 560;
                    ViewFileTextBlock.TextWrapping = TextWrapping.Wrap;
                    ViewFileTextBlock.TextAlignment = TextAlignment.Center;
                    ViewFileTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    ViewFileTextBlock.LineHeight = 19;
                }
            }));
        }

        public delegate void CloseBackupViewHandler();
        public event CloseBackupViewHandler CloseBackupViewEvent;

        /// <summary>
        /// Raised by the explore button built in CreateExportViewFiles.
        /// </summary>
        private void OnViewFileCommand()
        {
            if (ExploreBackupViewEvent != null)
            {
                ExploreBackupViewEvent();
            }
        }
        public void OnBackViewCommand()
        {
            // Closes the view through the same event as OnStopBackupDevice, but without stopping
            // animations or unlocking the main window.
            if (CloseBackupViewEvent != null)
            {
                CloseBackupViewEvent();
            }
        }
        public delegate void ExploreBackupViewHandler();
        public event ExploreBackupViewHandler ExploreBackupViewEvent;
    }
}
