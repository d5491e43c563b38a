/*
 * Keeps a plist that maps serial numbers to a bool and rewrites it in full on each update. All
 * access goes through the singleton, and its lock also serializes the read-modify-write, so
 * updates through it run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AirBackupManager.Manager
{
    /// <summary>
    /// Records per device whether its first Wi-Fi backup has completed, in AirBackupRecord.plist
    /// under the application data folder.
    /// </summary>
    public class AirBackupRecordTool
    {
        private static AirBackupRecordTool _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// getInstance sets this on first use, and assigning another path redirects later updates.
        /// </summary>
        public string RecordPath { get; set; }

        public static AirBackupRecordTool getInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new AirBackupRecordTool();
                    _instance.RecordPath = Path.Combine(Tools.GetAPPDATAPath(), "AirBackupRecord.plist");
                }
                return _instance;
            }
        }

        public void UpdateFirstBackupStatus(string serialNumber, bool isBackup)
        {
            lock (_lock)
            {
                try
                {
                    Dictionary<string, object> record = null;
                    if (File.Exists(RecordPath))
                    {
                        // A file whose root isn't a dictionary reads as null here and is then
                        // replaced by a fresh dictionary holding only this entry.
                        record = PListReadWrite.readPlist(RecordPath) as Dictionary<string, object>;
                    }
                    if (record == null)
                    {
                        record = new Dictionary<string, object>();
                    }
                    // Any earlier value for the same serial number is overwritten.
                    record[serialNumber] = isBackup;
                    PListReadWrite.writeXml(record, RecordPath);
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the caller can't tell the update
                    // failed.
                    LogMessager.WriteInfo("UpdateFirstBackupStatus failed:" + ex.Message);
                }
            }
        }
    }
}
