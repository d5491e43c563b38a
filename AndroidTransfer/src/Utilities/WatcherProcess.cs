using System;
using System.Management;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Watches (through WMI) for the end of the processes a transfer depends on, adb.exe among
    /// them, and raises ProcessKillEvent when one of them stops.
    /// </summary>
    public class WatcherProcess
    {
        public delegate void ProcesskillHanlder();

        public event ProcesskillHanlder ProcessKillEvent;

        public static string[] WatchedProcessNames = new string[] { "adb.exe" };

        private ManagementEventWatcher _watcher;

        public void StartWatcherProcess()
        {
            StopWatcherProcess();
            string where = string.Join(" OR ", Array.ConvertAll(WatchedProcessNames, n => "ProcessName='" + n + "'"));
            _watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace WHERE " + where));
            _watcher.EventArrived += (sender, e) =>
            {
                LogMessager.WriteInfo("Watched process stopped:" + e.NewEvent.Properties["ProcessName"].Value);
                ProcessKillEvent?.Invoke();
            };
            _watcher.Start();
        }

        public void StopWatcherProcess()
        {
            if (_watcher != null)
            {
                _watcher.Stop();
                _watcher.Dispose();
                _watcher = null;
            }
        }
    }
}
