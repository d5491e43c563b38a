/*
 * Writes reminder data into the target backup through the ReminderDataDAL passed in, either by
 * merging or cloning tables from the source backup or by inserting a given list of items. It then
 * copies the changed database file into the target backup and recomputes manifest entries in both
 * backups. Merge and clone first check the shared InfoHelpSingle backup paths and give the DAL the
 * source version before touching any table. An exception in the table step is logged and returns
 * false before any file is copied. UpdateCalendarManifest reads dbPath, dbKeyName and
 * isOverTenVersion from the DAL to find the files it updates.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using System.IO;

namespace DeviceRecoverDLL.RecoveryDevice.Reminder
{
    /// <summary>
    /// Merges, clones or inserts reminder data into the target backup, then refreshes both backups'
    /// manifests for the database file.
    /// </summary>
    public class ReminderRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        #region Variable

        /// <summary>
        /// recover data access object.
        /// </summary>
        private ReminderDataDAL _recoverDataDal;

        #endregion

        #region construction method

        /// <summary>
        /// construction method.
        /// </summary>
        /// <param name="recoverDataDal">reminder data access object.</param>
        /// <param name="backupInfo">increase backup info.</param>
        public ReminderRecoverDetail(ReminderDataDAL recoverDataDal, IncreaseBackupInfo backupInfo = null)
        {
            _recoverDataDal = recoverDataDal;
            // The backup info goes into an inherited field and stays null when omitted, as it does
            // when ReminderRecover builds this class.
            _backupInfo = backupInfo;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Merge data
        /// </summary>
        public bool StartMergeData()
        {
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            InfoHelpSingle targetInfoHelp = InfoHelpSingle.CreateInstence();
            // Both paths are required because the manifest step writes to both backups. This check
            // runs before any table is changed.
            if (string.IsNullOrEmpty(targetInfoHelp.SourceBackupPath) || string.IsNullOrEmpty(targetInfoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            if (!targetInfoHelp.IsiCloud9Backup)
            {
                // Merge reads from the encrypted source location when the source backup is
                // encrypted. Clone always reads from SourceBackupPath.
                _recoverDataDal.GetSourceBackupInfo(targetInfoHelp.SourceiOSVersion, targetInfoHelp.IsSourceBackupEncrypted ? targetInfoHelp.SourceBackupEncrypted : targetInfoHelp.SourceBackupPath);
            }
            else
            {
                // With the iCloud flag set, only the version is handed over and nothing is read
                // from the source folder.
                _recoverDataDal._sourceVersion = targetInfoHelp.SourceiOSVersion;
            }

            try
            {
                LogMessager.WriteInfo(
                    "----Step----:Merge calendarData start");
                // Runs inside the try so that a failure returns before the manifest step. The
                // target database file is then not replaced by this class.
                _recoverDataDal.MergeDadaBaseTables();
                LogMessager.WriteInfo(
                    "----Step----:Merge calendarData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(
                    "Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            // A successful merge still returns false if the manifest step throws.
            return UpdateCalendarManifest();
        }

        /// <summary>
        /// Insert data
        /// </summary>
        public bool StartInsertData(List<CalendarModel> insertData)
        {
            LogMessager.WriteInfo("StartInsertData method,start insert calendar data.");
            // Unlike merge and clone, insert neither checks the backup paths nor loads source
            // info. An empty target path only makes the manifest step do nothing and return true.
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }

            try
            {
                LogMessager.WriteInfo(
                    "----Step----:Insert CalendarData start");
                _recoverDataDal.InsertRecovertDeletedData(insertData);
                LogMessager.WriteInfo(
                    "----Step----:Insert CalendarData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(
                    "Insert Calendar data failed. Message:" + ex.ToString());
                return false;
            }
            // The manifest result becomes the insert result, so false here can mean the rows were
            // written but the files were not refreshed.
            return UpdateCalendarManifest();
        }

        /// <summary>
        /// Clone data
        /// </summary>
        public bool StartCloneData()
        {
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }

            InfoHelpSingle targetInfoHelp = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(targetInfoHelp.SourceBackupPath) || string.IsNullOrEmpty(targetInfoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            if (!targetInfoHelp.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(targetInfoHelp.SourceiOSVersion, targetInfoHelp.SourceBackupPath);
            }
            else
            {
                // Same version hand-off as in merge, so the clone also runs without reading source
                // details when the iCloud flag is set.
                _recoverDataDal._sourceVersion = targetInfoHelp.SourceiOSVersion;
            }

            try
            {
                LogMessager.WriteInfo(
                    "----Step----:Clone calendarData start");
                _recoverDataDal.CloneDataBaseTables();
                LogMessager.WriteInfo(
                    "----Step----:Clone calendarData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(
                    "Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }

            return UpdateCalendarManifest();
        }

        /// <summary>
        /// Update calendar manifest file data; false when that failed.
        /// </summary>
        private bool UpdateCalendarManifest()
        {
            InfoHelpSingle targetInfoHelp = InfoHelpSingle.CreateInstence();

            try
            {
                // An empty target path skips all copying and manifest work and still returns true.
                if (!string.IsNullOrEmpty(targetInfoHelp.TargetBackupPath))
                {
                    string targetMBDBPath = "";
                    string currTargetBackupPath = "";

                    if (_recoverDataDal.isOverTenVersion)
                    {
                        // Newer backups store each file in a subfolder named by the first two
                        // characters of its key, so key "ab12..." goes under "ab". A key shorter
                        // than two characters throws here, and the catch returns false.
                        string subDir = _recoverDataDal.dbKeyName.Substring(0, 2);
                        currTargetBackupPath = Path.Combine(targetInfoHelp.TargetBackupPath, subDir);
                        targetMBDBPath = Path.Combine(currTargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        currTargetBackupPath = targetInfoHelp.TargetBackupPath;
                        // Older backups keep every file directly in the backup root.
                        targetMBDBPath = Path.Combine(targetInfoHelp.TargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                    // If the working database file is missing, nothing is copied, but the
                    // manifests below are still recomputed from whatever file the backups already
                    // hold.
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_recoverDataDal.dbPath);
                        // The copy is skipped if the old target file cannot be deleted. The
                        // manifest below is still recomputed from the old file.
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(targetMBDBPath))
                        {
                            info.CopyTo(targetMBDBPath);
                        }
                    }

                    // The source manifest is updated only when a source version is known. The
                    // target manifest is always updated.
                    if (targetInfoHelp.SourceiOSVersion != null)
                    {
                        string currSourceBackupDBPath = "";
                        // The source layout is chosen from the source major version, while the
                        // target layout uses isOverTenVersion. The two backups can therefore use
                        // different layouts.
                        if (targetInfoHelp.SourceiOSVersion.Major >= 10)
                        {
                            string subDir = _recoverDataDal.dbKeyName.Substring(0, 2);
                            currSourceBackupDBPath = Path.Combine(targetInfoHelp.SourceBackupPath, subDir);
                        }
                        else
                        {
                            currSourceBackupDBPath = targetInfoHelp.SourceBackupPath;
                        }
                        // Runs the open-database check on the source copy before its size and hash
                        // are read.
                        CheckDBIsOpen(Path.Combine(currSourceBackupDBPath, _recoverDataDal.dbKeyName));

                        //update source backup files.
                        if (targetInfoHelp.SourceiOSVersion.Major >= 10)
                        {
                            long targetFileSize;
                            byte[] fileHash;
                            // Size and hash are computed from the file inside the key subfolder.
                            // UpdateManifestDB is then given the backup root, where the manifest
                            // database lives.
                            UpdateManifestDBFile(currSourceBackupDBPath,
                                _recoverDataDal.dbKeyName, out targetFileSize, out fileHash);
                            _recoverDataDal.UpdateManifestDB(targetInfoHelp.SourceBackupPath,
                            _recoverDataDal.dbKeyName, targetFileSize, fileHash);

                        }
                        else
                        {
                            // Before version 10, the MBDB manifest entry for the key is rewritten
                            // instead of a manifest database row.
                            UpdateTargetBackupItemMBDBFile(currSourceBackupDBPath, _recoverDataDal.dbKeyName);
                        }
                    }
                    //update target backup files.
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        long targetFileSize;
                        byte[] fileHash;
                        // Recomputed after the copy above, so the target manifest matches the file
                        // now on disk, or the old file if the copy was skipped.
                        UpdateManifestDBFile(currTargetBackupPath,
                            _recoverDataDal.dbKeyName, out targetFileSize, out fileHash);
                        _recoverDataDal.UpdateManifestDB(targetInfoHelp.TargetBackupPath,
                        _recoverDataDal.dbKeyName, targetFileSize, fileHash);
                    }
                    else
                    {
                        // Same pre-10 path as the source branch, using the target root.
                        UpdateTargetBackupItemMBDBFile(currTargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here can come after the source manifest was already rewritten. The
                // false result does not undo that earlier write.
                LogMessager.WriteInfo(
                    "InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }

        #endregion
    }
}
