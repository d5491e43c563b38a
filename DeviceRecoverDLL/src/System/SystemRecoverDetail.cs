/*
 * Copies a rebuilt system database into an iOS backup and refreshes its manifest entries. It also
 * moves camera roll files and selected system settings files from a source backup into a target
 * backup. Every method reads the backup paths and iOS versions from the InfoHelpSingle instance.
 * The database work goes through the SystemDataDAL passed to the constructor. Each method picks
 * one of two backup layouts by the iOS major version. At 10 and above, a file sits in a subfolder
 * named by the first two characters of its key, and records are kept through the DAL's manifest
 * database calls. Below 10, files sit directly in the backup folder, and the record list is read
 * and rewritten through mbdb. StartCloneData has to run before UpdateSystemManifest can have a
 * database file to copy, and it calls UpdateSystemManifest itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DeviceRecoverDLL;
using ToolsHelper;
using iOSBackup;
using iOSBackup.Manifest.Model;
using ToolsHelper.Tool;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using SqliteDAO.DeviceData;
using ToolsHelper.Plist;

namespace DeviceRecoverDLL.RecoveryDevice.System
{
    /// <summary>
    /// Carries out the system part of a device recovery. It combines the cloning of database tables
    /// with file copying and manifest upkeep between a source backup and a target backup.
    /// </summary>
    public class SystemRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        #region private variables

        /// <summary>
        /// Supplies the cloned database (dbPath, dbKeyName), the isOverTenVersion flag and every
        /// manifest database read and write used here. When it is null, StartCloneData stops at its
        /// first check.
        /// </summary>
        private SystemDataDAL _recoverDataDal = null;
        /// <summary>
        /// Domain of the HomeDomain records, which the second and later file groups in
        /// UpdateDeviceSystemRecord are matched against.
        /// </summary>
        private const String _systemDomainName = "HomeDomain";
        #endregion


        /// <summary>
        /// Keeps the DAL without checking it. A null value is only caught later, in StartCloneData.
        /// </summary>
        public SystemRecoverDetail(SystemDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }


        #region IRecoverDetail interface implementation
        /// <summary>
        /// DB copy resume file
        /// </summary>
        /// <returns></returns>
        public bool StartCloneData()
        {
            // Returns false before touching any path when no DAL was given, so no database or
            // manifest work happens.
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("SystemDataDAL is null.");
                return false;
            }
            // Shared instance that holds the source and target backup paths, the iOS versions and
            // the iCloud flag that steer every branch below.
            InfoHelpSingle modelhelp = InfoHelpSingle.CreateInstence();
            // Both backup paths must be set, because the clone reads from the source and
            // UpdateSystemManifest writes into the target.
            if (String.IsNullOrEmpty(modelhelp.SourceBackupPath) || String.IsNullOrEmpty(modelhelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // For a local backup, the DAL loads the source backup's details from disk. For an
            // iCloud backup, only the source iOS version is handed to the DAL, so the backup
            // folder is not read at this step.
            if (!modelhelp.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(modelhelp.SourceiOSVersion, modelhelp.SourceBackupPath);
            }
            else
            {
                _recoverDataDal._sourceVersion = modelhelp.SourceiOSVersion;
            }
            // A clone failure is logged and reported as false, and the manifest update is skipped,
            // so the target keeps its old database file.
            try
            {
                LogMessager.WriteInfo("----Step----:Clone systemDB start");
                _recoverDataDal.CloneDataBaseTables();
                LogMessager.WriteInfo("----Step----:Clone systemDB finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert systemDatabase data Failed. Message:" + ex.ToString());
                return false;
            }

            // Success now depends on the copy and the manifest refresh as well. A false from
            // UpdateSystemManifest becomes the result of the whole clone.
            return UpdateSystemManifest();
        }

        /// <summary>
        /// Puts the cloned database file into the target backup, then refreshes its size and hash
        /// entry in both the source manifest and the target manifest. It returns false on any
        /// exception, and true otherwise, including when the target path is empty and nothing is
        /// done.
        /// </summary>
        public bool UpdateSystemManifest()
        {
            var modelhelp = InfoHelpSingle.CreateInstence();
            try
            {
                // With an empty target path, the method skips all of the work below and still
                // returns true.
                if (!String.IsNullOrEmpty(modelhelp.TargetBackupPath))
                {
                    var fileTargetPath = "";
                    var fileTargetHeaderPath = "";
                    // The target layout follows the DAL's isOverTenVersion flag, not
                    // TargetIOSVersion. For example, the key "ab12cd" gives
                    // TargetBackupPath/ab/ab12cd with the flag set, and TargetBackupPath/ab12cd
                    // without it. Substring(0, 2) throws on a key shorter than two characters, and
                    // the catch below turns that into false.
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        var fileNameHeader = _recoverDataDal.dbKeyName.Substring(0, 2);
                        fileTargetHeaderPath = Path.Combine(modelhelp.TargetBackupPath, fileNameHeader);
                        fileTargetPath = Path.Combine(fileTargetHeaderPath, _recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        fileTargetHeaderPath = modelhelp.TargetBackupPath;
                        fileTargetPath = Path.Combine(modelhelp.TargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                    // The copy happens only when the cloned file exists and the old target file
                    // could be removed. If TryDeleteFile returns false, the target keeps its old
                    // file, but its manifest entry is still refreshed below.
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        FileInfo file = new FileInfo(_recoverDataDal.dbPath);
                        if (Tools.TryDeleteFile(fileTargetPath))
                        {
                            file.CopyTo(fileTargetPath);
                        }
                    }

                    //Update source system backup file
                    var fileSourcePath = "";
                    // The source layout is chosen by SourceiOSVersion.Major rather than by the DAL
                    // flag used for the target.
                    if (modelhelp.SourceiOSVersion.Major >= 10)
                    {
                        var fileNameHeader = _recoverDataDal.dbKeyName.Substring(0, 2);
                        fileSourcePath = Path.Combine(modelhelp.SourceBackupPath, fileNameHeader);
                    }
                    else
                    {
                        fileSourcePath = modelhelp.SourceBackupPath;
                    }
                    CheckDBIsOpen(Path.Combine(fileSourcePath, _recoverDataDal.dbKeyName));
                    // For sources at iOS 10 and above, the size and hash of the file are read from
                    // the two-character subfolder and written into the source manifest database
                    // under the same key. Older sources update their record list through
                    // UpdateTargetBackupItemMBDBFile.
                    if (modelhelp.SourceiOSVersion.Major >= 10)
                    {
                        Int64 dataFileSize;
                        Byte[] dataHash;
                        UpdateManifestDBFile(fileSourcePath, _recoverDataDal.dbKeyName, out dataFileSize,
                            out dataHash);
                        _recoverDataDal.UpdateManifestDB(modelhelp.SourceBackupPath, _recoverDataDal.dbKeyName,
                            dataFileSize, dataHash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(fileSourcePath, _recoverDataDal.dbKeyName);
                    }

                    //update target  backup manifest file
                    if ( _recoverDataDal.isOverTenVersion)
                    {
                        Int64 dataFileSize;
                        Byte[] dataHash;
                        UpdateManifestDBFile(fileTargetHeaderPath, _recoverDataDal.dbKeyName, out dataFileSize,
                            out dataHash);
                        _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, _recoverDataDal.dbKeyName,
                            dataFileSize, dataHash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(fileTargetHeaderPath, _recoverDataDal.dbKeyName);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure aborts the rest of the manifest work without rethrowing.
                // The failure is returned so StartCloneData can report it in its result.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Update CameraRollBackup
        /// </summary>
        public void UpdateCameraRollBackupData()
        {
            // Replaces every CameraRollDomain file in the target backup with the source's
            // CameraRollDomain files. It deletes the target files and their records, copies the
            // source files under their own keys, and then saves the new records. The method has no
            // try block, so exceptions from file access or from Substring on a short key reach the
            // caller.
            LogMessager.WriteInfo("UpdateCameraRollBackupData method.");
            var modelhelp = InfoHelpSingle.CreateInstence();
            List<MBFileRecord> mbTargetItems = null;
            List<MBFileRecord> mbSourceItems = null;
            List<MBFileRecord> sourceMbdbItems = null;
            List<MBFileRecord> targetMbdbItems = null;
            List<MBFileRecord> updateMbItems = new List<MBFileRecord>();

            // For sources at iOS 10 and above, the domain's records come straight from the DAL.
            // For older sources, the full record list is read and then filtered.
            if (modelhelp.SourceiOSVersion.Major >= 10)
            {
                mbSourceItems = _recoverDataDal.CreateManifestMBDBObject(modelhelp.SourceBackupPath,
                    "CameraRollDomain");
            }
            else
            {
                // Records with an empty Path are left out of the source set, so only real files
                // are copied and inserted.
                sourceMbdbItems = mbdb.ReadMBDB(modelhelp.SourceBackupPath);
                if (sourceMbdbItems != null && sourceMbdbItems.Count > 0)
                {
                    mbSourceItems =
                        sourceMbdbItems.FindAll(t => t.Domain == "CameraRollDomain" && !String.IsNullOrEmpty(t.Path));
                }
            }

            // For targets below 10, the filter keeps empty-path records as well. The loop below
            // uses such a record as an anchor for inserting the source records.
            if (modelhelp.TargetIOSVersion.Major >= 10)
            {
                mbTargetItems = _recoverDataDal.CreateManifestMBDBObject(modelhelp.TargetBackupPath,
                    "CameraRollDomain");
            }
            else
            {
                targetMbdbItems = mbdb.ReadMBDB(modelhelp.TargetBackupPath);
                if (targetMbdbItems != null && targetMbdbItems.Count > 0)
                {
                    mbTargetItems = targetMbdbItems.FindAll(t => t.Domain == "CameraRollDomain");
                }
            }
            // Holds the last empty-path target record met in the loop. It stays null when there is
            // none.
            MBFileRecord headerItem = null;
            List<MBFileRecord> removeItems = new List<MBFileRecord>();
            // Every target camera roll file is deleted from disk before the source files are
            // copied in, so files that exist only on the target are not kept.
            if (mbTargetItems != null && mbTargetItems.Count > 0)
            {
                for (int i = 0; i < mbTargetItems.Count; i++)
                {
                    MBFileRecord mbItem = mbTargetItems[i];
                    // An empty-path record has no file. It is remembered as the header and neither
                    // deleted nor removed here.
                    if (String.IsNullOrEmpty(mbItem.Path))
                    {
                        headerItem = mbItem;
                        continue;
                    }
                    var itemKeyPath = "";
                    if (modelhelp.TargetIOSVersion.Major >= 10)
                    {
                        itemKeyPath = Path.Combine(Path.Combine(modelhelp.TargetBackupPath, mbItem.key.Substring(0, 2)), mbItem.key);
                    }
                    else
                    {
                        itemKeyPath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key);
                    }
                    if (File.Exists(itemKeyPath))
                    {
                        File.Delete(itemKeyPath);
                    }
                    // Records at iOS 10 and above are gathered for a single DeleteManifestDB call.
                    // Older records are removed from the full list, which is later written back as
                    // a whole.
                    if (modelhelp.TargetIOSVersion.Major >= 10)
                    {
                        removeItems.Add(mbItem);
                    }
                    else
                    {
                        // mbTargetItems is a separate list built by FindAll, so removing from
                        // targetMbdbItems does not disturb the loop index.
                        targetMbdbItems.Remove(mbItem);
                    }
                }
            }

            // The manifest database is only called when at least one file record was collected.
            if (removeItems.Count > 0)
            {
                _recoverDataDal.DeleteManifestDB(modelhelp.TargetBackupPath, removeItems);
            }

            // targetMbdbItems is only set for pre-10 targets; iOS 10+ targets enter this block
            // through the version check.
            if (modelhelp.TargetIOSVersion.Major >= 10 || (targetMbdbItems != null && targetMbdbItems.Count > 0))
            {
                if (mbSourceItems != null && mbSourceItems.Count > 0)
                {
                    // Sorting by Path fixes the order in which the source records are inserted.
                    // The files themselves are copied below in the original source order.
                    var newMbSourceItems = mbSourceItems.OrderBy(t => t.Path);
                    // For iOS 10 and above, targetMbdbItems is null, so the index is -1 and the
                    // version check decides alone. IndexOf(null) also gives -1 when no header was
                    // found.
                    var indexHeader = targetMbdbItems != null ? targetMbdbItems.IndexOf(headerItem) : -1;
                    // For pre-10 targets the header must sit after position 0. If it was not found
                    // (IndexOf returns -1) or it is the very first record, no records are inserted,
                    // but the files are still copied below.
                    if (indexHeader > 0 || modelhelp.TargetIOSVersion.Major >= 10)
                    {
                        if (modelhelp.TargetIOSVersion.Major >= 10)
                        {
                            updateMbItems = newMbSourceItems.ToList();
                        }
                        else
                        {
                            // Example: after the removals the list is [A, H, B] with header H at
                            // index 1. Inserting sorted sources S1 and S2 at index 2 gives [A, H,
                            // S1, S2, B], and removing H leaves [A, S1, S2, B]. The source records
                            // take the place of the header.
                            targetMbdbItems.InsertRange(indexHeader + 1, newMbSourceItems);
                            targetMbdbItems.Remove(headerItem);
                        }
                    }
                    // Each source file is copied to the target under the same key, in the folder
                    // layout of the target's version. The source and target may differ in layout
                    // when their iOS versions do.
                    foreach (MBFileRecord mbItem in mbSourceItems)
                    {
                        var sourceFilePath = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            sourceFilePath = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, mbItem.key.Substring(0, 2)), mbItem.key);
                        }
                        else
                        {
                            sourceFilePath = Path.Combine(modelhelp.SourceBackupPath, mbItem.key);
                        }
                        // A record whose file is missing from the source is skipped. Its record is
                        // still inserted above.
                        if (File.Exists(sourceFilePath))
                        {
                            var targetFilePath = "";
                            if (modelhelp.TargetIOSVersion.Major >= 10)
                            {
                                targetFilePath = Path.Combine(Path.Combine(modelhelp.TargetBackupPath, mbItem.key.Substring(0, 2)), mbItem.key);
                            }
                            else
                            {
                                targetFilePath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key);
                            }
                            if (File.Exists(targetFilePath))
                            {
                                File.Delete(targetFilePath);
                            }
                            File.Copy(sourceFilePath, targetFilePath);
                        }
                    }
                }
                // For iOS 10 and above, the sorted source records are added to the target manifest
                // database. Older targets get their whole edited record list written back.
                if (modelhelp.TargetIOSVersion.Major >= 10)
                {
                    if (updateMbItems.Count > 0)
                    {
                        _recoverDataDal.InsertManifestDB(modelhelp.TargetBackupPath, updateMbItems);
                    }
                }
                else
                {
                    WriteNewBackupItemMbdbFiles(targetMbdbItems, modelhelp.TargetBackupPath);
                }
            }
        }

        /// <summary>
        /// UpdateDeviceSystemRecord
        /// </summary>
        /// <param name="updateDeviceName"></param>
        public void UpdateDeviceSystemRecord(String updateDeviceName)
        {
            // Sets the device name in the target backup and copies a fixed set of
            // SystemPreferencesDomain and HomeDomain files from the source. It then refreshes each
            // affected manifest entry. Any exception is logged by the outer catch and ends the
            // method early. Work done before that point, including files already copied, is kept.
            LogMessager.WriteInfo("UpdateDeviceSystemRecord method.");
            var modelhelp = InfoHelpSingle.CreateInstence();
            List<MBFileRecord> mbdbFileRecordlist = new List<MBFileRecord>();
            List<MBFileRecord> sourceMbdbItems = null;
            try
            {
                // Each backup is read in the format of its own iOS version. Both lists are needed,
                // because every file below is matched by record in both backups.
                if (modelhelp.SourceiOSVersion.Major >= 10)
                {
                    sourceMbdbItems = _recoverDataDal.ReadManifestDB(modelhelp.SourceBackupPath);
                }
                else
                {
                    sourceMbdbItems = mbdb.ReadMBDB(modelhelp.SourceBackupPath);
                }
                List<MBFileRecord> targetMbdbItems = null;
                if (modelhelp.TargetIOSVersion.Major >= 10)
                {
                    targetMbdbItems = _recoverDataDal.ReadManifestDB(modelhelp.TargetBackupPath);
                }
                else
                {
                    targetMbdbItems = mbdb.ReadMBDB(modelhelp.TargetBackupPath);
                }
                // If either list is missing or empty, the method stops before any file is changed.
                if (sourceMbdbItems == null || sourceMbdbItems.Count == 0)
                {
                    LogMessager.WriteInfo("read source manifest file failed!");
                    return;
                }
                if (targetMbdbItems == null || targetMbdbItems.Count == 0)
                {
                    LogMessager.WriteInfo("read target manifest file failed!");
                    return;
                }
                #region modify com.apple.mobilegestalt.plist
                // Only the target's mobilegestalt plist is edited. The source copy of this file is
                // never read.
                MBFileRecord mbItem = targetMbdbItems.Find(t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith("com.apple.mobilegestalt.plist"));
                if (mbItem != null)
                {
                    var targetFilePath = "";
                    var targetItemPath = "";
                    if (modelhelp.TargetIOSVersion.Major >= 10)
                    {
                        targetItemPath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key.Substring(0, 2));
                        targetFilePath = Path.Combine(targetItemPath, mbItem.key);
                    }
                    else
                    {
                        targetFilePath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key);
                    }
                    // When the file is absent, the device name is left unchanged, and the method
                    // goes on to the file groups.
                    if (File.Exists(targetFilePath))
                    {
                        mbItem.fileByte = null;
                        var readMobilegstalt = PListReadWrite.readPlist(targetFilePath);
                        // The plist must read as a dictionary. Any other root type is left alone.
                        if (readMobilegstalt != null && readMobilegstalt is Dictionary<string, object>)
                        {
                            var mobilegstaltDic = readMobilegstalt as Dictionary<string, object>;
                            // The name is set only when the key is already present, so a plist
                            // without UserAssignedDeviceName is not rewritten.
                            if (mobilegstaltDic.ContainsKey("UserAssignedDeviceName"))
                            {
                                mobilegstaltDic["UserAssignedDeviceName"] = updateDeviceName;
                                // The old file must be deleted before writeBinary writes the new
                                // one. If the delete fails, the file and its manifest entry are
                                // both left unchanged.
                                if (Tools.TryDeleteFile(targetFilePath))
                                {
                                    PListReadWrite.writeBinary(mobilegstaltDic, targetFilePath);
                                    // The hash and size are refreshed only when the rewrite
                                    // produced a file.
                                    if (File.Exists(targetFilePath))
                                    {
                                        if (modelhelp.TargetIOSVersion.Major >= 10)
                                        {
                                            Int64 dataFileSize;
                                            Byte[] dataHash;
                                            UpdateManifestDBFile(targetItemPath, mbItem.key, out dataFileSize,
                                                out dataHash);
                                            _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, mbItem.key,
                                                dataFileSize, dataHash);
                                        }
                                        else
                                        {
                                            // Below iOS 10, the new hash is stored on the record
                                            // in memory. It reaches disk when the whole list is
                                            // written back at the end.
                                            mbItem.DataHash = mbdb.UpdateMBDBContentFileInfo(targetFilePath, mbItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                // First group: SystemPreferencesDomain files matched by the end of their path. A
                // file is copied only when both backups have a record for it.
                string[] targetFileArray = new string[] { "preferences.plist", "OSThermalStatus.plist", "com.apple.wifi.plist", "com.apple.accounts.exists.plist", "com.apple.captive.probe.plist" };
                for (int i = 0; i < targetFileArray.Length; i++)
                {
                    var fileName = targetFileArray[i];
                    // Find returns the first record in list order, so only one file per name is
                    // handled.
                    MBFileRecord sourceItem =
                        sourceMbdbItems.Find(
                            t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith(fileName));
                    MBFileRecord targetItem =
                        targetMbdbItems.Find(
                            t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith(fileName));
                    if (targetItem != null && sourceItem != null)
                    {
                        var fileTargetPath = "";
                        var fileSourcePath = "";
                        var fileItemPath = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            fileSourcePath = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, sourceItem.key.Substring(0, 2)), sourceItem.key);
                        }
                        else
                        {
                            fileSourcePath = Path.Combine(modelhelp.SourceBackupPath, sourceItem.key);
                        }
                        if (modelhelp.TargetIOSVersion.Major >= 10)
                        {
                            fileItemPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key.Substring(0, 2));
                            fileTargetPath = Path.Combine(fileItemPath, targetItem.key);
                        }
                        else
                        {
                            fileTargetPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key);
                        }

                        // A record whose source file is missing is skipped, and the target is left
                        // as it was.
                        if (File.Exists(fileSourcePath))
                        {
                            FileInfo file = new FileInfo(fileSourcePath);
                            // With an existing target file, the entry is updated in place. If
                            // TryDeleteFile fails, the copy is skipped but the hash is still
                            // recomputed from the old file.
                            if (File.Exists(fileTargetPath))
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                targetItem.fileByte = null;
                                if (modelhelp.TargetIOSVersion.Major >= 10)
                                {
                                    Int64 dataFileSize;
                                    Byte[] dataHash;
                                    UpdateManifestDBFile(fileItemPath, targetItem.key, out dataFileSize,
                                        out dataHash);
                                    _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, targetItem.key,
                                        dataFileSize, dataHash);
                                }
                                else
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }
                            }
                            else
                            {
                                // When the target file is missing, the copy creates it. The hash
                                // is computed through mbdb for both layouts, and the record is
                                // queued for insertion at the end.
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                if (File.Exists(fileTargetPath))
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }
                                mbdbFileRecordlist.Add(targetItem);
                            }
                        }
                    }
                }

                // Second group: HomeDomain files matched by Contains. Because of this,
                // IconState.plist also matches a path such as DesiredIconState.plist, and
                // whichever record comes first in the list is used.
                targetFileArray = new string[] { "OriginalLockBackground.cpbitmap", "LockoutStateJournal.plist", "LockBackgroundThumbnail.jpg", "LockBackground.cpbitmap", "IconState.plist" };
                for (int i = 0; i < targetFileArray.Length; i++)
                {
                    var fileName = targetFileArray[i];
                    MBFileRecord sourceItem =
                        sourceMbdbItems.Find(
                            t => t.Domain == _systemDomainName && t.Path.Contains(fileName));
                    MBFileRecord targetItem =
                        targetMbdbItems.Find(
                            t => t.Domain == _systemDomainName && t.Path.Contains(fileName));
                    if (targetItem != null && sourceItem != null)
                    {
                        var fileTargetPath = "";
                        var fileItemPath = "";
                        var fileSourcePath = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            fileSourcePath = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, sourceItem.key.Substring(0, 2)), sourceItem.key);
                        }
                        else
                        {
                            fileSourcePath = Path.Combine(modelhelp.SourceBackupPath, sourceItem.key);
                        }
                        if (modelhelp.TargetIOSVersion.Major >= 10)
                        {
                            fileItemPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key.Substring(0, 2));
                            fileTargetPath = Path.Combine(fileItemPath, targetItem.key);
                        }
                        else
                        {
                            fileTargetPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key);
                        }
                        // The same rules as the first group apply: the target file is replaced, or
                        // created and queued, only when the source file exists.
                        if (File.Exists(fileSourcePath))
                        {
                            FileInfo file = new FileInfo(fileSourcePath);
                            if (File.Exists(fileTargetPath))
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                targetItem.fileByte = null;

                                if (modelhelp.TargetIOSVersion.Major >= 10)
                                {
                                    Int64 dataFileSize;
                                    Byte[] dataHash;
                                    UpdateManifestDBFile(fileItemPath, targetItem.key, out dataFileSize,
                                        out dataHash);
                                    _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, targetItem.key,
                                        dataFileSize, dataHash);
                                }
                                else
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }
                            }
                            else
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                if (File.Exists(fileTargetPath))
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }
                                mbdbFileRecordlist.Add(targetItem);
                            }
                        }
                    }
                }
                // DesiredIconState.plist is handled by itself. The target's copy is overwritten
                // either from the source's DesiredIconState.plist or, if the source has none, from
                // the source's IconState.plist.
                MBFileRecord sourceDesiredIconStateItem = sourceMbdbItems.Find(t => t.Domain == _systemDomainName && t.Path.Contains("DesiredIconState.plist"));

                // The source has no DesiredIconState record in HomeDomain. Only a target that does
                // have one is changed here.
                if (sourceDesiredIconStateItem == null)
                {
                    MBFileRecord targetDesiredItem =
                        targetMbdbItems.Find(t => t.Domain == _systemDomainName && t.Path.Contains("DesiredIconState.plist"));
                    if (targetDesiredItem != null)
                    {
                        // The source has no DesiredIconState path here, so this Contains match can
                        // only pick an IconState.plist record. If there is none, reading its key
                        // throws, and the outer catch logs the error and ends the method.
                        var sourceIconStateItem = sourceMbdbItems.Find(
                            t => t.Domain == _systemDomainName && t.Path.Contains("IconState.plist"));
                        var fileSourcePath4 = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            fileSourcePath4 = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, sourceIconStateItem.key.Substring(0, 2)), sourceIconStateItem.key);
                        }
                        else
                        {
                            fileSourcePath4 = Path.Combine(modelhelp.SourceBackupPath, sourceIconStateItem.key);
                        }
                        if (File.Exists(fileSourcePath4))
                        {
                            var fileTargetPath4 = "";
                            var fileTargetHeaderPath4 = "";
                            if (modelhelp.TargetIOSVersion.Major >= 10)
                            {
                                fileTargetHeaderPath4 = Path.Combine(modelhelp.TargetBackupPath, targetDesiredItem.key.Substring(0, 2));
                                fileTargetPath4 = Path.Combine(fileTargetHeaderPath4, targetDesiredItem.key);
                            }
                            else
                            {
                                fileTargetPath4 = Path.Combine(modelhelp.TargetBackupPath, targetDesiredItem.key);
                            }
                            // The target file must already exist. Exceptions in the copy are
                            // logged by the inner catch and do not stop the last group.
                            if (File.Exists(fileTargetPath4))
                            {
                                try
                                {
                                    targetDesiredItem.fileByte = null;
                                    // Both existence checks were already passed above, so the
                                    // existing-file branch is the one taken in normal use.
                                    if (File.Exists(fileSourcePath4))
                                    {
                                        FileInfo file = new FileInfo(fileSourcePath4);
                                        if (File.Exists(fileTargetPath4))
                                        {
                                            if (Tools.TryDeleteFile(fileTargetPath4))
                                            {
                                                file.CopyTo(fileTargetPath4);
                                            }
                                            targetDesiredItem.fileByte = null;
                                            if (modelhelp.TargetIOSVersion.Major >= 10)
                                            {
                                                Int64 dataFileSize;
                                                Byte[] dataHash;
                                                UpdateManifestDBFile(fileTargetHeaderPath4, targetDesiredItem.key,
                                                    out dataFileSize,
                                                    out dataHash);
                                                _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath,
                                                    targetDesiredItem.key,
                                                    dataFileSize, dataHash);
                                            }
                                            else
                                            {
                                                targetDesiredItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath4, targetDesiredItem);
                                            }

                                        }
                                        else
                                        {
                                            if (Tools.TryDeleteFile(fileTargetPath4))
                                            {
                                                file.CopyTo(fileTargetPath4);
                                            }
                                            if (File.Exists(fileTargetPath4))
                                            {
                                                targetDesiredItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath4, targetDesiredItem);
                                            }
                                            mbdbFileRecordlist.Add(targetDesiredItem);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Update DesiredIconState.plist Exception. Error Message:" +
                                                          ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The source has its own DesiredIconState.plist, which replaces the target's
                    // file under the target's key.
                    MBFileRecord targetDesiredItem =
                        targetMbdbItems.Find(t => t.Domain == _systemDomainName && t.Path.Contains("DesiredIconState.plist"));
                    if (targetDesiredItem != null)
                    {
                        var fileTargetPath = "";
                        var fileTargetHeaderPath = "";
                        var fileSourcePath = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            fileSourcePath = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, sourceDesiredIconStateItem.key.Substring(0, 2)), sourceDesiredIconStateItem.key);
                        }
                        else
                        {
                            fileSourcePath = Path.Combine(modelhelp.SourceBackupPath, sourceDesiredIconStateItem.key);
                        }
                        if (modelhelp.TargetIOSVersion.Major >= 10)
                        {
                            fileTargetHeaderPath = Path.Combine(modelhelp.TargetBackupPath, targetDesiredItem.key.Substring(0, 2));
                            fileTargetPath = Path.Combine(fileTargetHeaderPath, targetDesiredItem.key);
                        }
                        else
                        {
                            fileTargetPath = Path.Combine(modelhelp.TargetBackupPath, targetDesiredItem.key);
                        }
                        // The same replace-or-create rules apply as for the file groups. A created
                        // file is queued for insertion.
                        if (File.Exists(fileSourcePath))
                        {
                            FileInfo file = new FileInfo(fileSourcePath);
                            if (File.Exists(fileTargetPath))
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                targetDesiredItem.fileByte = null;
                                if (modelhelp.TargetIOSVersion.Major >= 10)
                                {
                                    Int64 dataFileSize;
                                    Byte[] dataHash;
                                    UpdateManifestDBFile(fileTargetHeaderPath, targetDesiredItem.key, out dataFileSize,
                                        out dataHash);
                                    _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, targetDesiredItem.key,
                                        dataFileSize, dataHash);
                                }
                                else
                                {
                                    targetDesiredItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetDesiredItem);
                                }

                            }
                            else
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                if (File.Exists(fileTargetPath))
                                {
                                    targetDesiredItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath,
                                        targetDesiredItem);
                                }
                                mbdbFileRecordlist.Add(targetDesiredItem);
                            }
                        }
                    }
                }

                // Last group: HomeDomain files matched by Contains, copied by the same rules as
                // the earlier groups.
                targetFileArray = new string[] { "UserSettings.plist", "LockdownParameters.plist", "EffectiveUserSettings.plist", "AppAccessibilityParameters.plist" };
                for (int i = 0; i < targetFileArray.Length; i++)
                {
                    var fileName = targetFileArray[i];
                    MBFileRecord sourceItem =
                        sourceMbdbItems.Find(
                            t => t.Domain == _systemDomainName && t.Path.Contains(fileName));
                    MBFileRecord targetItem =
                        targetMbdbItems.Find(
                            t => t.Domain == _systemDomainName && t.Path.Contains(fileName));
                    if (targetItem != null && sourceItem != null)
                    {
                        var fileTargetPath = "";
                        var fileSourcePath = "";
                        var fileItemPath = "";
                        if (modelhelp.SourceiOSVersion.Major >= 10)
                        {
                            fileSourcePath = Path.Combine(Path.Combine(modelhelp.SourceBackupPath, sourceItem.key.Substring(0, 2)), sourceItem.key);
                        }
                        else
                        {
                            fileSourcePath = Path.Combine(modelhelp.SourceBackupPath, sourceItem.key);
                        }
                        if (modelhelp.TargetIOSVersion.Major >= 10)
                        {
                            fileItemPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key.Substring(0, 2));
                            fileTargetPath = Path.Combine(fileItemPath, targetItem.key);
                        }
                        else
                        {
                            fileTargetPath = Path.Combine(modelhelp.TargetBackupPath, targetItem.key);
                        }
                        // A record whose source file is missing is skipped, and the target file is
                        // left unchanged.
                        if (File.Exists(fileSourcePath))
                        {
                            FileInfo file = new FileInfo(fileSourcePath);
                            if (File.Exists(fileTargetPath))
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                targetItem.fileByte = null;
                                if (modelhelp.TargetIOSVersion.Major >= 10)
                                {
                                    Int64 dataFileSize;
                                    Byte[] dataHash;
                                    UpdateManifestDBFile(fileItemPath, targetItem.key, out dataFileSize,
                                        out dataHash);
                                    _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, targetItem.key,
                                        dataFileSize, dataHash);
                                }
                                else
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }

                            }
                            else
                            {
                                if (Tools.TryDeleteFile(fileTargetPath))
                                {
                                    file.CopyTo(fileTargetPath);
                                }
                                if (File.Exists(fileTargetPath))
                                {
                                    targetItem.DataHash = mbdb.UpdateMBDBContentFileInfo(fileTargetPath, targetItem);
                                }
                                mbdbFileRecordlist.Add(targetItem);
                            }
                        }
                    }
                }
                // For iOS 10 and above, only the records whose target files were created are
                // inserted, because entries for replaced files were already updated. Older targets
                // get the whole record list written back, with every hash changed in memory.
                if (modelhelp.TargetIOSVersion.Major >= 10)
                {
                    if (mbdbFileRecordlist.Count > 0)
                    {
                        _recoverDataDal.InsertManifestDB(modelhelp.TargetBackupPath, mbdbFileRecordlist);
                    }
                }
                else
                {
                    WriteNewBackupItemMbdbFiles(targetMbdbItems, modelhelp.TargetBackupPath);
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged. The caller is not told about
                // the failure, because the method returns void.
                LogMessager.WriteInfo(string.Format("Update System config failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// UpdateIOSDeviceSettingFromAndroid
        /// </summary>
        /// <param name="updateDeviceName"></param>
        public void UpdateIOSDeviceSettingFromAndroid(String updateDeviceName)
        {
            // Sets the device name in the target backup's mobilegestalt plist and refreshes that
            // file's manifest entry. No source backup is read. The method has no try block, so
            // errors in reading or writing reach the caller.
            LogMessager.WriteInfo("UpdateIOSDeviceSettingFromAndroid method.");
            var modelhelp = InfoHelpSingle.CreateInstence();
            List<MBFileRecord> mbdbFileRecordlist = new List<MBFileRecord>();
            List<MBFileRecord> targetMbdbItems = null;
            // Only the target manifest is read, in the format of the target's iOS version. An
            // empty or missing list ends the method before any change.
            if (modelhelp.TargetIOSVersion.Major >= 10)
            {
                targetMbdbItems = _recoverDataDal.ReadManifestDB(modelhelp.TargetBackupPath);
            }
            else
            {
                targetMbdbItems = mbdb.ReadMBDB(modelhelp.TargetBackupPath);
            }
            if (targetMbdbItems == null || targetMbdbItems.Count == 0)
            {
                LogMessager.WriteInfo("read source manifest file failed!");
                return;
            }

            #region modify com.apple.mobilegestalt.plist
            // The record is matched by SystemPreferencesDomain and a path ending in the plist's
            // name. When none is found, only the final manifest step runs.
            MBFileRecord mbItem = targetMbdbItems.Find(t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith("com.apple.mobilegestalt.plist"));
            if (mbItem != null)
            {
                var targetFilePath = "";
                var targetItemPath = "";
                if (modelhelp.TargetIOSVersion.Major >= 10)
                {
                    targetItemPath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key.Substring(0, 2));
                    targetFilePath = Path.Combine(targetItemPath, mbItem.key);
                }
                else
                {
                    targetFilePath = Path.Combine(modelhelp.TargetBackupPath, mbItem.key);
                }
                // When the file is missing, the name is not changed.
                if (File.Exists(targetFilePath))
                {
                    mbItem.fileByte = null;
                    var readMobilegstalt = PListReadWrite.readPlist(targetFilePath);
                    // The name is set only when the plist is a dictionary that already has the
                    // key.
                    if (readMobilegstalt != null && readMobilegstalt is Dictionary<string, object>)
                    {
                        var mobilegstaltDic = readMobilegstalt as Dictionary<string, object>;
                        if (mobilegstaltDic.ContainsKey("UserAssignedDeviceName"))
                        {
                            mobilegstaltDic["UserAssignedDeviceName"] = updateDeviceName;
                            // The file is rewritten in binary form only after the old file has
                            // been deleted. After that, the size and hash, or the DataHash, are
                            // refreshed from the new file.
                            if (Tools.TryDeleteFile(targetFilePath))
                            {
                                PListReadWrite.writeBinary(mobilegstaltDic, targetFilePath);
                                if (File.Exists(targetFilePath))
                                {
                                    if (modelhelp.TargetIOSVersion.Major >= 10)
                                    {
                                        Int64 dataFileSize;
                                        Byte[] dataHash;
                                        UpdateManifestDBFile(targetItemPath, mbItem.key, out dataFileSize, out dataHash);
                                        _recoverDataDal.UpdateManifestDB(modelhelp.TargetBackupPath, mbItem.key, dataFileSize, dataHash);
                                    }
                                    else
                                    {
                                        mbItem.DataHash = mbdb.UpdateMBDBContentFileInfo(targetFilePath, mbItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Nothing is ever added to mbdbFileRecordlist here, so for iOS 10 and above no insert
            // takes place. The entry was already updated in place above.
            if (modelhelp.TargetIOSVersion.Major >= 10)
            {
                if (mbdbFileRecordlist.Count > 0)
                {
                    _recoverDataDal.InsertManifestDB(modelhelp.TargetBackupPath, mbdbFileRecordlist);
                }
            }
            else
            {
                // Below iOS 10, the whole target list is written back, carrying the mobilegestalt
                // record's new hash when one was computed.
                WriteNewBackupItemMbdbFiles(targetMbdbItems, modelhelp.TargetBackupPath);
            }
        }

        #endregion


    }

}
