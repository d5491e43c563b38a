using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.Backup
{
    /// <summary>
    /// Backs up one device into BackupPath\&lt;device id&gt; through the backup program
    /// calriVioBackUp.exe beside this program (a host program). It is started as
    /// calriVioBackUp.exe "&lt;device id&gt;" "&lt;BackupPath&gt;" &lt;PipeType&gt; and writes one line per
    /// state on its standard output: "BackupProgress:&lt;0-100&gt;", "BackupError:&lt;code&gt;" or
    /// "BackupComplete:". An end without either of the last two is an error with the exit code.
    /// </summary>
    public class DeviceBackUp
    {
        public const string BackupProgramName = "calriVioBackUp.exe";

        public delegate void ProgressValueHandler(int provalue);
        public event ProgressValueHandler ProgressValueEvent;

        public delegate void ProgressErrorHandler(string messID, params object[] parms);
        public event ProgressErrorHandler ProgressErrorEvent;

        public delegate void ProgressCompleteHandler();
        public event ProgressCompleteHandler ProgressCompleteEvent;

        private readonly string deviceId;
        private readonly PipeType pipeType;
        private Process backupProcess;

        public string BackupPath { get; set; }

        public DeviceBackUp(string serialNumberForHashing, PipeType type)
        {
            deviceId = serialNumberForHashing;
            pipeType = type;
        }

        /// <summary>
        /// Starts the backup and returns; the events follow from a background thread. Throws when
        /// the backup program cannot be started.
        /// </summary>
        public void PrepareBackUp()
        {
            if (!Directory.Exists(BackupPath))
            {
                Directory.CreateDirectory(BackupPath);
            }
            string exe = Path.Combine(Tools.GetStartupPath(), BackupProgramName);
            ProcessStartInfo info = new ProcessStartInfo(exe, string.Format("\"{0}\" \"{1}\" {2}", deviceId, BackupPath, pipeType))
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Tools.GetStartupPath()
            };
            LogMessager.WriteInfo("Start backup: " + info.FileName + " " + info.Arguments);
            backupProcess = Process.Start(info);
            Thread thread = new Thread(ReadBackupOutput);
            thread.Name = "DeviceBackUpThread";
            thread.IsBackground = true;
            thread.Start(backupProcess);
        }

        private void ReadBackupOutput(object state)
        {
            Process process = (Process)state;
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                int index = line.IndexOf(':');
                string key = index < 0 ? line : line.Substring(0, index);
                string value = index < 0 ? "" : line.Substring(index + 1).Trim();
                if (key == "BackupProgress")
                {
                    int progress;
                    if (int.TryParse(value, out progress))
                    {
                        ProgressValueEvent?.Invoke(progress);
                    }
                }
                else if (key == "BackupError")
                {
                    ProgressErrorEvent?.Invoke("BackupError", value);
                    return;
                }
                else if (key == "BackupComplete")
                {
                    ProgressCompleteEvent?.Invoke();
                    return;
                }
            }
            process.WaitForExit();
            ProgressErrorEvent?.Invoke("BackupExit", process.ExitCode.ToString());
        }

        /// <summary>
        /// Ends the backup program this object started.
        /// </summary>
        public void KilliMobieBackUp()
        {
            try
            {
                if (backupProcess != null && !backupProcess.HasExited)
                {
                    backupProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Kill backup program failed:" + ex.Message);
            }
        }
    }
}
