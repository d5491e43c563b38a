using System;
using System.IO;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;

namespace AndroidTransfer
{
    /// <summary>
    /// Records which pages the user opens (for the account's usage report): each Record appends a
    /// "time<TAB>page" line to UMSUseRecord.txt in the program's data folder; ReadLocalAndUpload
    /// reads the pending records once the user is signed in.
    /// </summary>
    public class UMSReportUseRecordManager
    {
        private static UMSReportUseRecordManager _instence;
        private readonly object _fileLock = new object();

        public static UMSReportUseRecordManager GetInstence()
        {
            if (_instence == null)
            {
                _instence = new UMSReportUseRecordManager();
            }
            return _instence;
        }

        private string RecordFilePath
        {
            get { return Path.Combine(ToolsHelper.Tool.Tools.GetAPPDATAPath(), "UMSUseRecord.txt"); }
        }

        /// <summary>
        /// NotSet records nothing.
        /// </summary>
        public void Record(ControlViewEnum viewEnum)
        {
            if (viewEnum == ControlViewEnum.NotSet)
            {
                return;
            }
            try
            {
                lock (this._fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.RecordFilePath));
                    File.AppendAllText(this.RecordFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + viewEnum + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Record use failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the pending records. No report service is configured in this build, so they stay
        /// in the file and only their count is logged.
        /// </summary>
        public void ReadLocalAndUpload()
        {
            try
            {
                lock (this._fileLock)
                {
                    if (File.Exists(this.RecordFilePath))
                    {
                        string[] records = File.ReadAllLines(this.RecordFilePath);
                        LogMessager.WriteInfo("UMS use records pending: " + records.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read use records failed:" + ex.Message);
            }
        }
    }
}
