/*
 * Builds a fixed list of databases to look for in a backup folder. A worker thread then finds each
 * file and counts the rows of its table, and the found files can later be copied to a new folder.
 * InitAnalysisItemData sets the folder and the list and must run first. CreateAnalysisItem runs
 * the count and raises AnalysisCompleteEvent, and RecoveryData copies from each item's FilePath.
 * The folder path and the skip flag are shared between the caller's thread and the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using ElsaRo.Common;
using ElsaRo.Utilities;
using iOSBackup.Manifest;
using ToolsHelper.SysLog;

namespace ElsaRo.ViewModel.ContentViewModel
{
    /// <summary>
    /// One kind of data in a backup: the database that holds it and how many records it has.
    /// </summary>
    public class AnalysisItem : ViewModelBase
    {
        private int _count;

        public string Name { get; set; }
        /// <summary>
        /// Domain and RelativePath together pick the file inside the backup through
        /// ManifestDB.BuildFileKey. Table is the table whose rows are counted.
        /// </summary>
        public string Domain { get; set; }
        public string RelativePath { get; set; }
        public string Table { get; set; }

        /// <summary>
        /// The database file in the backup; null when the backup does not hold it.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Set from the worker thread during an analysis as well as from the caller's thread.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; this.OnPropertyChanged("Count"); }
        }
    }

    /// <summary>
    /// Counts the records of each kind of data in a backup folder, then recovers the found
    /// databases to the computer.
    /// </summary>
    public class AnalysisViewModel : ViewModelBase
    {
        public delegate void AnalysisCompleteHanlder();
        public event AnalysisCompleteHanlder AnalysisCompleteEvent;

        private bool _isAnalysing;
        /// <summary>
        /// The worker reads this only between items, so a skip takes effect once the current item
        /// finishes.
        /// </summary>
        private bool isSkip;
        /// <summary>
        /// Set by InitAnalysisItemData, read by AnalyseItem, and replaced by RecoveryData when a
        /// different folder is chosen.
        /// </summary>
        private string backupPath;

        public ObservableCollection<AnalysisItem> AnalysisItems { get; set; }

        public bool IsAnalysing
        {
            get { return _isAnalysing; }
            set { _isAnalysing = value; this.OnPropertyChanged("IsAnalysing"); }
        }

        public AnalysisViewModel()
        {
            AnalysisItems = new ObservableCollection<AnalysisItem>();
        }

        /// <summary>
        /// Calling this again clears earlier results: every item starts with no file and a count of
        /// 0. The list must not change while an analysis is running, because changing an
        /// ObservableCollection while it is enumerated throws.
        /// </summary>
        public void InitAnalysisItemData(AnalysisTypeEnum analysisType)
        {
            backupPath = MainWindowManager.getInstence().AnalysisBackupPath;
            AnalysisItems.Clear();
            AnalysisItems.Add(new AnalysisItem { Name = "Contacts", Domain = "HomeDomain", RelativePath = "Library/AddressBook/AddressBook.sqlitedb", Table = "ABPerson" });
            AnalysisItems.Add(new AnalysisItem { Name = "Messages", Domain = "HomeDomain", RelativePath = "Library/SMS/sms.db", Table = "message" });
            AnalysisItems.Add(new AnalysisItem { Name = "CallHistory", Domain = "HomeDomain", RelativePath = "Library/CallHistoryDB/CallHistory.storedata", Table = "ZCALLRECORD" });
            AnalysisItems.Add(new AnalysisItem { Name = "Notes", Domain = "HomeDomain", RelativePath = "Library/Notes/notes.sqlite", Table = "ZNOTE" });
            AnalysisItems.Add(new AnalysisItem { Name = "Calendar", Domain = "HomeDomain", RelativePath = "Library/Calendar/Calendar.sqlitedb", Table = "CalendarItem" });
            AnalysisItems.Add(new AnalysisItem { Name = "Bookmarks", Domain = "HomeDomain", RelativePath = "Library/Safari/Bookmarks.db", Table = "bookmarks" });
        }

        /// <summary>
        /// Starts the analysis on a background thread; AnalysisCompleteEvent follows.
        /// </summary>
        public void CreateAnalysisItem()
        {
            // Set before the thread starts, so CompleteAnalysis sees true and raises the event.
            // isSkip is reset so that a skip from an earlier run does not stop this one.
            IsAnalysing = true;
            isSkip = false;
            Thread thread = new Thread(() =>
            {
                foreach (AnalysisItem item in AnalysisItems)
                {
                    if (isSkip)
                    {
                        break;
                    }
                    AnalyseItem(item);
                }
                CompleteAnalysis();
            });
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private void AnalyseItem(AnalysisItem item)
        {
            // Reset first, so that a missing or unreadable file leaves null and 0 rather than the
            // values of an earlier run.
            item.FilePath = null;
            item.Count = 0;
            if (string.IsNullOrEmpty(backupPath))
            {
                return;
            }
            string key = ManifestDB.BuildFileKey(item.Domain, item.RelativePath);
            // Looks first in a subfolder named by the key's first two characters, then at the top
            // of the folder. For key "ab12…" the tries are backupPath\ab\ab12… and then
            // backupPath\ab12…. A key shorter than 2 characters makes Substring throw.
            string path = Path.Combine(backupPath, key.Substring(0, 2), key);
            if (!File.Exists(path))
            {
                path = Path.Combine(backupPath, key);
            }
            if (!File.Exists(path))
            {
                return;
            }
            // Set before the count is taken, so a file that exists but cannot be counted is still
            // copied by RecoveryData, with Count 0.
            item.FilePath = path;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path + ";Read Only=True"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM " + item.Table, conn))
                    {
                        // COUNT(*) comes back as a 64-bit integer. Convert.ToInt32 throws above
                        // int.MaxValue, and the catch then leaves Count at 0.
                        item.Count = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the loop goes on with the next item.
                LogMessager.WriteInfo("Analysis " + item.Name + " failed:" + ex.Message);
            }
        }

        private void CompleteAnalysis()
        {
            // If IsAnalysing was cleared before this point, no event is raised, so a run raises
            // its completion event at most once.
            if (!IsAnalysing)
            {
                return;
            }
            IsAnalysing = false;
            // Raised on the worker thread. Handlers that touch WPF controls must dispatch to the
            // UI thread.
            AnalysisCompleteEvent?.Invoke();
        }

        /// <summary>
        /// Stops the analysis; the recovery works with what was found so far.
        /// </summary>
        public void OnSkipAnalysisRecoveryData()
        {
            isSkip = true;
        }

        /// <summary>
        /// To the computer: copies each found database into a dated folder under Documents\ElsaRo.
        /// </summary>
        public void RecoveryData(RecoveryToMenu recoveryTo, int fromType, string selectPath)
        {
            if (recoveryTo != RecoveryToMenu.Computer)
            {
                LogMessager.WriteInfo("Recovery to device is not available.");
                return;
            }
            // A different non-empty folder makes every item be analysed again, synchronously on
            // the calling thread, before copying. A null, empty or unchanged path reuses the
            // existing results.
            if (!string.IsNullOrEmpty(selectPath) && selectPath != backupPath)
            {
                backupPath = selectPath;
                foreach (AnalysisItem item in AnalysisItems)
                {
                    AnalyseItem(item);
                }
            }
            // The folder name has the local time down to seconds, so two recoveries in the same
            // second share one folder, and the copy's overwrite flag replaces earlier files.
            string exportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ElsaRo", DateTime.Now.ToString("yyyyMMddHHmmss"));
            foreach (AnalysisItem item in AnalysisItems)
            {
                if (item.FilePath != null && File.Exists(item.FilePath))
                {
                    // The folder is created only when there is a file to copy, but the log line
                    // names it even if nothing was copied.
                    Directory.CreateDirectory(exportDir);
                    // The file name is the item's Name plus the extension of its RelativePath:
                    // Contacts becomes "Contacts.sqlitedb" and CallHistory becomes
                    // "CallHistory.storedata".
                    File.Copy(item.FilePath, Path.Combine(exportDir, item.Name + Path.GetExtension(item.RelativePath)), true);
                }
            }
            LogMessager.WriteInfo("Recovery data to " + exportDir);
        }
    }
}
