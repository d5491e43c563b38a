/*
 * Loads one settings object on first request and keeps it for the life of the program. GetInstance
 * creates it under a lock and calls Load with the plist path in the application data folder. Load
 * reads the root dictionary through PListReadWrite, takes BackupPath when present, logs any read
 * failure, and falls back to the iTunes backup folder from Tools whenever no non-empty value was
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.Model
{
    /// <summary>
    /// Program settings read from Setting.plist in the application data folder; without a
    /// "BackupPath" there, backups go to the iTunes backup folder.
    /// </summary>
    public class SettingTools
    {
        private static SettingTools _instance;
        private static readonly object _lock = new object();

        public string BackupPath { get; set; }

        public static SettingTools GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new SettingTools();
                    // Load runs inside the lock, so a second caller waits until BackupPath is set
                    // rather than seeing a half-built instance.
                    _instance.Load(Path.Combine(Tools.GetAPPDATAPath(), "Setting.plist"));
                }
                return _instance;
            }
        }

        private void Load(string path)
        {
            try
            {
                Dictionary<string, object> setting = File.Exists(path) ? PListReadWrite.readPlist(path) as Dictionary<string, object> : null;
                // ContainsKey first avoids a KeyNotFoundException; a null value is treated like a
                // missing key.
                if (setting != null && setting.ContainsKey("BackupPath") && setting["BackupPath"] != null)
                {
                    BackupPath = setting["BackupPath"].ToString();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read Setting.plist failed:" + ex.Message);
            }
            // This check runs after the catch as well, so a corrupt plist or an empty string in
            // the file still leaves a usable path.
            if (string.IsNullOrEmpty(BackupPath))
            {
                BackupPath = Tools.GetiTunesBackupPath();
            }
        }
    }
}
