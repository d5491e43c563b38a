/*
 * Writes Safari history into a target device backup, merged with or cloned over existing data, and
 * then updates the backup manifests for the written database file. Both public routines follow one
 * path: check the data access object and the source and target backup paths held by
 * InfoHelpSingle, load source backup information (or only the source iOS version for iCloud9
 * backups), run the DAL's merge or clone, then call UpdateSafariManifest. The manifest step reads
 * dbPath, dbKeyName and isOverTenVersion from the DAL to copy the database and find its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.SafariHistory
{
    public class SafarihistoryRecoverDetail:RecoveryDeviceBase, IRecoverDetail
    {
        #region Variable

        /// <summary>
        /// recover data access object.
        /// </summary>
        private SafariHistoryDataDAL _recoverDataDal;

        #endregion

        #region construction method

        /// <summary>
        /// construction method.
        /// </summary>
        /// <param name="recoverDataDal">safari history data access object.</param>
        public SafarihistoryRecoverDetail(SafariHistoryDataDAL recoverDataDal)
        {
            _recoverDataDal = recoverDataDal;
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
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return false;
            }
            InfoHelpSingle targetInfoHelp = InfoHelpSingle.CreateInstence();
            // Either path being empty stops the routine before anything is read or written.
            if (string.IsNullOrEmpty(targetInfoHelp.SourceBackupPath) || string.IsNullOrEmpty(targetInfoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // For other backups the DAL reads the source backup's information from disk using its
            // iOS version; an iCloud9 backup only has the version assigned directly.
            if (!targetInfoHelp.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(targetInfoHelp.SourceiOSVersion, targetInfoHelp.SourceBackupPath);
            }
            else
            {
                _recoverDataDal._sourceVersion = targetInfoHelp.SourceiOSVersion;
            }

            try
            {
                LogMessager.WriteInfo(
                    "----Step----:Merge SafariHistoryData start");
                _recoverDataDal.MergeDadaBaseTables();
                LogMessager.WriteInfo(
                    "----Step----:Merge SafariHistoryData finished");
            }
            catch (Exception ex)
            {
                // A merge exception is logged and the method returns false.
                LogMessager.WriteInfo(
                    "Insert SafariHistory data Failed. Message:" + ex.ToString());
                return false;
            }
            // The manifest update runs only after the merge succeeded, and its result becomes this
            // method's result.
            return UpdateSafariManifest();
        }

        /// <summary>
        /// Clone data
        /// </summary>
        public bool StartCloneData()
        {
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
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
                _recoverDataDal._sourceVersion = targetInfoHelp.SourceiOSVersion;
            }

            try
            {
                LogMessager.WriteInfo(
                    "----Step----:Clone SafariHistoryData start");
                _recoverDataDal.CloneDataBaseTables();
                LogMessager.WriteInfo(
                    "----Step----:Clone SafariHistoryData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(
                    "Insert SafariHistory data Failed. Message:" + ex.ToString());
                return false;
            }

            // As with merge, manifests are updated only after the clone succeeded, and their
            // result is returned.
            return UpdateSafariManifest();
        }

        /// <summary>
        /// Update Safari Manifest file data.
        /// </summary>
        private bool UpdateSafariManifest()
        {
            InfoHelpSingle targetInfoHelp = InfoHelpSingle.CreateInstence();

            try
            {
                // With no target path nothing is copied or updated, and the method still returns
                // true.
                if (!string.IsNullOrEmpty(targetInfoHelp.TargetBackupPath))
                {
                    string targetMBDBPath =  "";
                    string currTargetBackupPath = "";

                    // In the newer layout a file sits in a subfolder named by the first two
                    // characters of its key, so a key starting "ab" goes to
                    // TargetBackupPath\ab\<key>; otherwise it sits directly in the backup folder.
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        string subDir = _recoverDataDal.dbKeyName.Substring(0, 2);
                        currTargetBackupPath = Path.Combine(targetInfoHelp.TargetBackupPath, subDir);
                        targetMBDBPath = Path.Combine(currTargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        currTargetBackupPath = targetInfoHelp.TargetBackupPath;
                        targetMBDBPath = Path.Combine(targetInfoHelp.TargetBackupPath, _recoverDataDal.dbKeyName);

                    }
                    // The DAL's working database replaces the target copy; FileInfo.CopyTo without
                    // overwrite throws if the file exists, so the old file is deleted first and
                    // nothing is copied if that deletion fails.
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_recoverDataDal.dbPath);
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(targetMBDBPath))
                        {
                            info.CopyTo(targetMBDBPath);
                            
                        }
                    }
                    string currSourceBackupDBPath = "";
                    // The source layout follows the source iOS major version, independently of the
                    // target's isOverTenVersion, so source and target can use different layouts.
                    if (targetInfoHelp.SourceiOSVersion.Major >= 10)
                    {
                        string subDir = _recoverDataDal.dbKeyName.Substring(0, 2);
                        currSourceBackupDBPath = Path.Combine(targetInfoHelp.SourceBackupPath, subDir);
                    }
                    else
                    {
                        currSourceBackupDBPath = targetInfoHelp.SourceBackupPath;
                    }
                    // CheckDBIsOpen is given the source copy of the database before that copy's
                    // manifest entry is rewritten.
                    CheckDBIsOpen(Path.Combine(currSourceBackupDBPath, _recoverDataDal.dbKeyName));

                    //update source backup files.
                    if (targetInfoHelp.SourceiOSVersion.Major >= 10)
                    {
                        long targetFileSize;
                        byte[] fileHash;
                        // UpdateManifestDBFile hands back the file size and hash through out
                        // parameters, and UpdateManifestDB records them for the key in the
                        // manifest at the backup root.
                        UpdateManifestDBFile(currSourceBackupDBPath,
                            _recoverDataDal.dbKeyName, out targetFileSize, out fileHash);
                        _recoverDataDal.UpdateManifestDB(targetInfoHelp.SourceBackupPath,
                        _recoverDataDal.dbKeyName, targetFileSize, fileHash);

                    }
                    else
                    {
                        // Older backups list their files in an MBDB file, which is updated for the
                        // key in place of the manifest database.
                        UpdateTargetBackupItemMBDBFile(currSourceBackupDBPath, _recoverDataDal.dbKeyName);
                    }

                    //update target backup files.
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        long targetFileSize;
                        byte[] fileHash;
                        UpdateManifestDBFile(currTargetBackupPath,
                            _recoverDataDal.dbKeyName, out targetFileSize, out fileHash);
                        _recoverDataDal.UpdateManifestDB(targetInfoHelp.TargetBackupPath,
                        _recoverDataDal.dbKeyName, targetFileSize, fileHash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(currTargetBackupPath, _recoverDataDal.dbKeyName);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure while copying or updating a manifest is logged and returned, so the
                // start methods report it to the caller.
                LogMessager.WriteInfo(
                    "InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }

        #endregion
    }
}
