/*
 * Writes recovered calendar data into an iOS backup and then refreshes the backup's file records.
 * Merge, clone and insert each run one data-layer operation on the working calendar database, then
 * call UpdateCalendarManifest. That method copies the database into the target backup and updates
 * the manifest entries of both the source and target backups. The manifest step must follow the
 * data step so the copied file holds the new rows. Backup paths and versions come from the shared
 * InfoHelpSingle instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.Calendar
{
    public class CalendarRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        /// <summary>
        /// Supplies the database path, key name and version flags used throughout; each public
        /// method returns false when it is null.
        /// </summary>
        private CalendarDataDAL _recoverDataDal;

        public CalendarRecoverDetail(CalendarDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// Also stores the backup info and marks the run as incremental, using fields from the base
        /// class.
        /// </summary>
        public CalendarRecoverDetail(CalendarDataDAL recoverDataDal, IncreaseBackupInfo backupInfo)
        {
            this._recoverDataDal = recoverDataDal;
            this._backupInfo = backupInfo;
            this._isIncrease = true;
        }
        public bool StartMergeData()
        {
            if (this._recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // Both the source and the target backup paths must be set before merging.
            if (string.IsNullOrEmpty(infoHelp.SourceBackupPath) || string.IsNullOrEmpty(infoHelp.TargetBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // For iCloud9 backups, only the source iOS version is passed to the data layer.
            // Otherwise source backup info is read from disk, using the encrypted-backup path when
            // the source is encrypted.
            if (!infoHelp.IsiCloud9Backup)
                this._recoverDataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion, (infoHelp.IsSourceBackupEncrypted ? infoHelp.SourceBackupEncrypted : infoHelp.SourceBackupPath));
            else
                this._recoverDataDal._sourceVersion = infoHelp.SourceiOSVersion;
            // Errors here are logged and the method returns false.
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData start");
                this._recoverDataDal.MergeDadaBaseTables();
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData finished");
                this.UpdateCalendarManifest();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }
        public bool StartCloneData()
        {
            if (this._recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelp.SourceBackupPath) || string.IsNullOrEmpty(infoHelp.TargetBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // Unlike the merge, the clone always reads source info from SourceBackupPath, even
            // when the source is encrypted.
            if (!infoHelp.IsiCloud9Backup)
                this._recoverDataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion, (infoHelp.SourceBackupPath));
            else
                this._recoverDataDal._sourceVersion = infoHelp.SourceiOSVersion;
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone calendarData start");
                this._recoverDataDal.CloneDataBaseTables();
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone calendarData finished");
                this.UpdateCalendarManifest();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }
        public bool StartInsertData(List<CalendarModel> insertData)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("StartInsertData method,start insert calendar data.");
            // Inserting checks only the data layer, not the backup paths; UpdateCalendarManifest
            // skips its work when TargetBackupPath is empty.
            if (this._recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Insert CalendarData start");
                this._recoverDataDal.InsertRecovertDeletedData(insertData);
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Insert CalendarData finished");
                this.UpdateCalendarManifest();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert Calendar data failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the working database into the target backup, then updates the source and target
        /// manifests. Every error is logged and rethrown.
        /// </summary>
        private void UpdateCalendarManifest()
        {
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(infoHelp.TargetBackupPath))
                {
                    string Targetpath = "";
                    string Path_Last = "";
                    // In this layout the file sits in a subfolder named after the first two
                    // characters of its key, so a key starting "ab" goes to
                    // TargetBackupPath\ab\key. Otherwise it sits directly in TargetBackupPath.
                    // dbKeyName needs at least two characters for Substring here.
                    if (this._recoverDataDal.isOverTenVersion)
                    {
                        string dbKeyNameFrist = this._recoverDataDal.dbKeyName.Substring(0, 2);
                        Path_Last = Path.Combine(infoHelp.TargetBackupPath, dbKeyNameFrist);
                        Targetpath = Path.Combine(Path_Last, this._recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        Path_Last = infoHelp.TargetBackupPath;
                        Targetpath = Path.Combine(infoHelp.TargetBackupPath, this._recoverDataDal.dbKeyName);
                    }

                    // The working database is copied only if it exists and any existing target
                    // file could be deleted; otherwise the target keeps its old file.
                    if (File.Exists(this._recoverDataDal.dbPath))
                    {
                        FileInfo dbFile = new FileInfo(this._recoverDataDal.dbPath);
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(Targetpath))
                        {
                            dbFile.CopyTo(Targetpath);
                        }
                    }
                    if (infoHelp.SourceiOSVersion != null)
                    {
                        string Sourcepath = "";
                        // The source layout is chosen from the source iOS major version; 10 or
                        // higher uses the two-character subfolder.
                        if (infoHelp.SourceiOSVersion.Major >= 10)
                        {
                            string dbKeyNameFrist = this._recoverDataDal.dbKeyName.Substring(0, 2);
                            Sourcepath = Path.Combine(infoHelp.SourceBackupPath, dbKeyNameFrist);
                        }
                        else
                            Sourcepath = infoHelp.SourceBackupPath;
                        // Runs on the source copy of the database before its manifest entry is
                        // recomputed.
                        CheckDBIsOpen(Path.Combine(Sourcepath, this._recoverDataDal.dbKeyName));

                        // Version 10 and later keep file records in a manifest database, updated
                        // with the file's length and hash. Earlier versions have their MBDB entry
                        // updated instead.
                        if (infoHelp.SourceiOSVersion.Major >= 10)
                        {
                            long fileLength;
                            byte[] fileHash;
                            // Reads the database file's length and SHA-1 hash, which UpdateManifestDB
                            // then writes into the backup's manifest.
                            UpdateManifestDBFile(Sourcepath, this._recoverDataDal.dbKeyName, out fileLength, out fileHash);
                            this._recoverDataDal.UpdateManifestDB(infoHelp.SourceBackupPath, this._recoverDataDal.dbKeyName, fileLength, fileHash);
                        }
                        else
                            UpdateTargetBackupItemMBDBFile(Sourcepath, this._recoverDataDal.dbKeyName);
                    }
                    // The target side uses isOverTenVersion, matching the path chosen for the copy
                    // above.
                    if (this._recoverDataDal.isOverTenVersion)
                    {
                        long fileLength;
                        byte[] fileHash;
                        UpdateManifestDBFile(Path_Last, this._recoverDataDal.dbKeyName, out fileLength, out fileHash);
                        this._recoverDataDal.UpdateManifestDB(infoHelp.TargetBackupPath, this._recoverDataDal.dbKeyName, fileLength, fileHash);
                    }
                    else
                        UpdateTargetBackupItemMBDBFile(Path_Last, this._recoverDataDal.dbKeyName);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing lets the calling method's try block log its own message and return
                // false.
                ToolsHelper.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                throw;
            }
        }
    }
}
