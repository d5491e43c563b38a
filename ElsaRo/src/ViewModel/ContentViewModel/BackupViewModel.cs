/*
 * Runs a device backup through DeviceBackUp and passes its progress, errors and completion on to
 * the UI. StartBackup creates and wires the tool once and then prepares the backup. StopBackup
 * sets a flag and kills the backup, and the flag suppresses the completion event that follows.
 */
using IPhoneConnector;
using ToolsHelper.Backup;
using ToolsHelper.Model;
using ToolsHelper.SysLog;

namespace ElsaRo.ViewModel.ContentViewModel
{
    /// <summary>
    /// Backs the device up into the backup folder of the settings, under its device id.
    /// </summary>
    public class BackupViewModel : ViewModelBase
    {
        public delegate void ProgressErrorMessageHandler(string messID, object[] parms);
        public event ProgressErrorMessageHandler ProgressErrorMessageEvent;

        public delegate void BackUpCompeleteHandler(bool complete);
        public event BackUpCompeleteHandler BackUpCompleteEvent;

        private IPhone iphone;
        private DeviceBackUp deviceBackupTool;
        private int _progress;
        private bool isStop;

        public BackupViewModel(IPhone _iphone)
        {
            iphone = _iphone;
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; this.OnPropertyChanged("Progress"); }
        }

        /// <summary>
        /// Started by the backup view when it is shown.
        /// </summary>
        public void StartBackup()
        {
            // The tool is never cleared, so this view model backs up at most once, even after
            // StopBackup or completion.
            if (deviceBackupTool != null)
            {
                return;
            }
            isStop = false;
            deviceBackupTool = new DeviceBackUp(iphone.DeviceId, PipeType.Win);
            deviceBackupTool.BackupPath = SettingTools.GetInstance().BackupPath;
            deviceBackupTool.ProgressValueEvent += value => Progress = value;
            deviceBackupTool.ProgressErrorEvent += (messID, parms) => ProgressErrorMessageEvent?.Invoke(messID, parms);
            deviceBackupTool.ProgressCompleteEvent += () =>
            {
                // When the user stopped the backup, the completion is not reported, so a killed
                // backup is not treated as finished.
                if (!isStop)
                {
                    BackUpCompleteEvent?.Invoke(true);
                }
            };
            try
            {
                deviceBackupTool.PrepareBackUp();
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo("Backup device failed:" + ex.Message);
                // Failures while preparing are sent as an error with "-1" as message id and
                // parameter.
                ProgressErrorMessageEvent?.Invoke("-1", new object[] { "-1" });
            }
        }

        public void StopBackup()
        {
            // The flag is set before the kill, so a completion raised by the kill is already
            // suppressed.
            isStop = true;
            if (deviceBackupTool != null)
            {
                deviceBackupTool.KilliMobieBackUp();
            }
        }
    }
}
