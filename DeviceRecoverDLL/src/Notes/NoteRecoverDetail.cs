/*
 * Moves notes data from a source device backup into a target backup and keeps the target's file
 * index in step. Each public entry point (merge, clone, or insert of user-chosen deleted items)
 * first has the NoteDataDAL rewrite the notes database. Merge and clone then copy attachment files
 * by a route chosen from the source and target iOS major versions. UpdateManifest then copies the
 * working database into the target and refreshes the manifest or mbdb index of both backups.
 * Backup paths and versions come from the InfoHelpSingle instance, which each method fetches again
 * instead of caching. The attachment transfers convert paths between the flat layout below major
 * version 10 and the two-character folder layout from 10 on, and add or strip the
 * Accounts/LocalAccount prefix when crossing major version 13.
 */
using DeviceRecoverDLL.RecoveryDevice;
using iOSBackup.Manifest.Model;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceRecoverDLL.RecoveryDevice.Notes
{
    using System = global::System;
    /// <summary>
    /// Implements IRecoverDetail for notes on top of RecoveryDeviceBase. It calls the base helpers
    /// GetUniquePath, GetSourceFilePath, CheckDBIsOpen, UpdateManifestDBFile,
    /// UpdateTargetBackupItemMBDBFile and WriteNewBackupItemMbdbFiles, and does all database work
    /// through the one NoteDataDAL passed to the constructor.
    /// </summary>
    public class NoteRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        #region Private Variable
        /// <summary>
        /// Domain that every record lookup in this class filters on. It is also the first half of
        /// the "domain-path" identifier that is hashed into a file key whenever a record is given a
        /// new path.
        /// </summary>
        private const string _noteDomainName = @"AppDomainGroup-group.com.apple.notes";
        /// <summary>
        /// Shared by every method. The public entry points check it for null, but most private
        /// helpers assume it is set. It also carries state between steps: the attachment
        /// identifiers filled during the database step, and the dbPath and dbKeyName that
        /// UpdateManifest reads.
        /// </summary>
        private SqliteDAO.DeviceData.NoteDataDAL _recoverDataDal = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Plain constructor; the base fields for incremental backups stay at their defaults.
        /// </summary>
        public NoteRecoverDetail(NoteDataDAL recoverDataDal)
            : base()
        {
            _recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// Incremental-backup constructor: stores the backup info in the base field and sets the
        /// base flag _isIncrease.
        /// </summary>
        public NoteRecoverDetail(NoteDataDAL recoverDataDal, IncreaseBackupInfo backupInfo)
            : base()
        {
            _recoverDataDal = recoverDataDal;
            _backupInfo = backupInfo;
            _isIncrease = true;
        }
        #endregion


        #region Implement IRecoverDeetail

        /// <summary>
        /// 合并Note数据
        /// </summary>
        /// <returns></returns>
        public bool StartMergeData()
        {
            // Without the DAL nothing can run, so failure is reported before any backup is
            // touched.
            if (_recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return false;
            }

            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            // Both paths are required because the merge reads the source and UpdateManifest writes
            // the target; an empty one ends the merge with false.
            if (string.IsNullOrEmpty(infoHelper.SourceBackupPath) || string.IsNullOrEmpty(infoHelper.TargetBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // For a local backup the DAL loads the source backup info, reading the decrypted copy
            // when the source is encrypted. For an iCloud backup only the version is handed over.
            if (!infoHelper.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(infoHelper.SourceiOSVersion,
                    infoHelper.IsSourceBackupEncrypted ? infoHelper.SourceBackupEncrypted : infoHelper.SourceBackupPath);
            }
            else
            {
                _recoverDataDal._sourceVersion = infoHelper.SourceiOSVersion;
            }

            #region Step 2 : 合并数据库
            // Any exception from the table merge is logged and turns into false, so no attachments
            // are copied and no manifest is updated for a half-merged database.
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge Note start");
                _recoverDataDal.MergeDadaBaseTables();
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge Note finished");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert note data Failed. Message:" + ex.ToString());
                return false;
            }
            #endregion

            #region 处理附件
            // The merge keeps its attachments in a dictionary that the DAL fills during the table
            // merge, so this check must come after it. The dictionary route is taken whatever the
            // versions are, and an empty dictionary skips copying.
            if (_recoverDataDal.NoteAttachmentDic.Count() > 0)
            {
                TransferAttachmentHightToHight_Dic();
            }
            #endregion
                        // Reached only when the merge went through, so the target gets the merged
                        // database.
                        UpdateManifest(_recoverDataDal.dbKeyName);
            return true;
        }

        /// <summary>
        /// 克隆Note数据
        /// </summary>
        /// <returns></returns>
        public bool StartCloneData()
        {
            // Same guards as the merge; returning false here happens before the DAL has read
            // anything.
            if (_recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return false;
            }

            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelper.SourceBackupPath) || string.IsNullOrEmpty(infoHelper.TargetBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // A local backup needs its source info loaded before CloneDataBaseTables; an iCloud
            // backup only passes on the version.
            if (!infoHelper.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(infoHelper.SourceiOSVersion,
                    infoHelper.SourceBackupPath);
            }
            else
            {
                _recoverDataDal._sourceVersion = infoHelper.SourceiOSVersion;
            }


            #region Step 2 : 克隆数据库
            // The clone fills attachmentIdentifierList, which all four version branches below
            // read.
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note start");
                _recoverDataDal.CloneDataBaseTables();
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note finished");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert note data Failed. Message:" + ex.ToString());
                return false;
            }
            #endregion

            #region 处理附件
            // The four branches cover every pairing of source and target major version on either
            // side of 10. For example, source 9 with target 12 takes TransferAttachmentLowToHight,
            // and source 12 with target 9 takes TransferAttachmentHightToLow. Each runs only when
            // the clone produced at least one attachment identifier.
            if (infoHelper.SourceiOSVersion.Major < 10 && infoHelper.TargetIOSVersion.Major < 10)
            {
                if (_recoverDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferNoteAttachement();
                }
            }
            else if (infoHelper.SourceiOSVersion.Major >= 10 && infoHelper.TargetIOSVersion.Major < 10)
            {
                if (_recoverDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (infoHelper.SourceiOSVersion.Major < 10 && infoHelper.TargetIOSVersion.Major >= 10)
            {
                if (_recoverDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (infoHelper.SourceiOSVersion.Major >= 10 && infoHelper.TargetIOSVersion.Major >= 10)
            {
                if (_recoverDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }
            #endregion
                        // Runs even when an attachment transfer stopped early, because the
                        // transfer methods log their failures instead of returning them.
                        UpdateManifest(_recoverDataDal.dbKeyName);
            return true;
        }

        /// <summary>
        /// 插入用户选择导出数据。
        /// </summary>
        /// <param name="insertData">用户选择导出数据。</param>
        /// <returns></returns>
        public bool StartInsertData(List<NoteModel> insertData)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("StartInsertData method,start insert note data.");
            if (_recoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return false;
            }
            // No backup path check here. The DAL inserts the chosen items into its working
            // database, and any exception becomes false before the manifest step.
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Insert NoteData start");
                _recoverDataDal.InsertRecovertDeletedData(insertData);
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Insert NoteData finished");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert Note data failed. Message:" + ex.ToString());
                return false;
            }
                        // Copies the updated database into the target and refreshes both indexes,
                        // as after a merge or clone.
                        UpdateManifest(_recoverDataDal.dbKeyName);
            return true;
        }
        #endregion

        #region Private

        /// <summary>
        /// 更新Manifest。更新DB、目标版本mbdb文件和备份库mabdb文件。
        /// </summary>
        /// <param name="dbKeyName"></param>
        private void UpdateManifest(string dbKeyName)
        {
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            try
            {
                // Without a target path nothing is written. Every failure below, including a
                // dbKeyName shorter than two characters, lands in the catch and is only logged, so
                // callers still return true.
                if (!string.IsNullOrEmpty(infoHelper.TargetBackupPath))
                {
                    string dbPath = "";
                    string targetDBPath = "";
                    // From major version 10 a backup keeps each file in a subfolder named by the
                    // first two characters of its key; older backups keep it directly in the
                    // backup folder. For key "ab34..." that is "<target>/ab/ab34..." versus
                    // "<target>/ab34...". targetDBPath is the folder, later passed to the index
                    // update.
                    if (infoHelper.TargetIOSVersion.Major >= 10)
                    {
                        string dir = dbKeyName.Substring(0, 2);
                        targetDBPath = System.IO.Path.Combine(infoHelper.TargetBackupPath, dir);
                        dbPath = System.IO.Path.Combine(targetDBPath, dbKeyName);
                    }
                    else
                    {
                        targetDBPath = infoHelper.TargetBackupPath;
                        dbPath = System.IO.Path.Combine(infoHelper.TargetBackupPath, dbKeyName);
                    }

                    // The DAL's working database replaces the target's copy, but only when that
                    // file exists and the old target file could be removed. A failed delete leaves
                    // the old database in place.
                    if (System.IO.File.Exists(_recoverDataDal.dbPath))
                    {
                        var sourceFile = new System.IO.FileInfo(_recoverDataDal.dbPath);
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(dbPath))
                        {
                            sourceFile.CopyTo(dbPath);
                        }
                    }

                    // The source backup's index is refreshed too, using the same layout rule for
                    // the source version. CheckDBIsOpen runs on the source database file before
                    // its index entry is updated.
                    if (infoHelper.SourceiOSVersion != null)
                    {
                        string sourceDBPath = "";
                        if (infoHelper.SourceiOSVersion.Major >= 10)
                        {
                            string dir = dbKeyName.Substring(0, 2);
                            sourceDBPath = System.IO.Path.Combine(infoHelper.SourceBackupPath, dir);
                        }
                        else
                        {
                            sourceDBPath = infoHelper.SourceBackupPath;
                        }
                        CheckDBIsOpen(System.IO.Path.Combine(sourceDBPath, dbKeyName));
                        // For 10 and up, the base helper reads the database file in the folder and
                        // yields a row id and manifest bytes, which the DAL writes into that
                        // backup's manifest database. Older backups get their mbdb file rewritten
                        // instead.
                        if (infoHelper.SourceiOSVersion.Major >= 10)
                        {//更新Manifest
                            long lastRowId;
                            byte[] manifestBytes;
                            UpdateManifestDBFile(sourceDBPath,
                            dbKeyName,
                            out lastRowId, out manifestBytes);
                            _recoverDataDal.UpdateManifestDB(infoHelper.SourceBackupPath,
                             dbKeyName, lastRowId,
                             manifestBytes);
                        }
                        else
                        {
                            //更新mbdb 9.x之前
                            UpdateTargetBackupItemMBDBFile(sourceDBPath, dbKeyName);
                        }
                    }

                    // The target index update follows the same split by target major version and
                    // uses the folder chosen above.
                    if (infoHelper.TargetIOSVersion.Major >= 10)
                    {//更新Manifest
                        long lastRowId;
                        byte[] manifestBytes;
                        UpdateManifestDBFile(targetDBPath,
                        dbKeyName,
                        out lastRowId, out manifestBytes);
                        _recoverDataDal.UpdateManifestDB(infoHelper.TargetBackupPath,
                         dbKeyName, lastRowId,
                         manifestBytes);
                    }
                    else
                    {
                        //更新mbdb 9.x之前
                        UpdateTargetBackupItemMBDBFile(targetDBPath, dbKeyName);
                    }

                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }

        #region 附件处理

        /// <summary>
        /// Step3 : Transfer attachment files
        /// </summary>
        private void TransferNoteAttachement()
        {
            // Used when both backups are below major version 10. Both indexes are mbdb files read
            // as record lists, files sit directly under the backup folder, and the target list is
            // written back as a whole at the end.
            List<string> attachmentFiles = _recoverDataDal.attachmentIdentifierList;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferNoteAttachement Note copy attachement files");
            // Keys of files actually copied. If it is still empty at the end, the target mbdb is
            // not rewritten.
            List<string> fileKeys = new List<string>();
            if (attachmentFiles == null || attachmentFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            List<iOSBackup.Manifest.Model.MBFileRecord> sourceMbFileRecords = ToolsHelper.BackupTools.mbdb.ReadMBDB(infoHelper.SourceBackupPath);
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<iOSBackup.Manifest.Model.MBFileRecord> targetMbFileRecords = ToolsHelper.BackupTools.mbdb.ReadMBDB(infoHelper.TargetBackupPath);

            // Either unreadable index ends the transfer before any file is copied.
            if (sourceMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (targetMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<string> filePathList = new List<string>();
            // GetUniquePath adds the paths to look up for each identifier to filePathList; an
            // exception there aborts the whole transfer.
            try
            {
                foreach (string attachmentPath in attachmentFiles)
                {
                    GetUniquePath(filePathList, attachmentPath, true);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            List<string> mbfilekeys = new List<string>();
            foreach (var item in sourceMbFileRecords)
            {
                mbfilekeys.Add(item.key);
            }

            // Paths are handled in sorted order. A source record matches only on an exact path in
            // the notes domain, and several records may share a path.
            foreach (var item in filePathList.OrderBy(p => p).ToList())
            {
                List<iOSBackup.Manifest.Model.MBFileRecord> matchedRecords = sourceMbFileRecords.FindAll((p) => { return item == p.Path && p.Domain == _noteDomainName; });
                if (matchedRecords == null || matchedRecords.Count == 0)
                {
                    continue;
                }
                foreach (var iosbackup in matchedRecords)
                {
                    if (iosbackup == null)
                    {
                        continue;
                    }

                    // The source file is found from the record's key. The destination is flat and
                    // named by the same key, since both layouts here are below 10.
                    string srcFileName = GetSourceFilePath(iosbackup.key);
                    string desFileName = System.IO.Path.Combine(infoHelper.TargetBackupPath, iosbackup.key);

                    // An existing destination file is left alone and its record is not added, so a
                    // rerun adds no duplicates. A new record is appended only when no target
                    // record has the same path and domain.
                    if (!System.IO.File.Exists(desFileName))
                    {
                        if (!fileKeys.Contains(iosbackup.key))
                        {
                            fileKeys.Add(iosbackup.key);
                        }
                        if (targetMbFileRecords.Find((t) => { return t.Path == iosbackup.Path && t.Domain == iosbackup.Domain; }) == null)
                        {
                            targetMbFileRecords.Add(iosbackup);
                        }
                        // Copy failures other than lack of disk space are passed over. Lack of
                        // space breaks out of the loop over this path's records, and the outer
                        // loop goes on with the next path.
                        int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcFileName, desFileName);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC) //磁盘空间不足
                            {
                                ToolsHelper.SysLog.LogMessager.WriteWarn("not enough space to copy note attachment.");
                                break;
                            }
                        }
                    }
                }
            }


            // Every notes-domain record whose path contains Media or Previews is pulled out in
            // path order and re-appended after its hash refresh, so these records end up last,
            // sorted by path. For example, "Media/2/a.jpg" lands after "Media/1/b.jpg".
            if (fileKeys.Count > 0)
            {
                List<iOSBackup.Manifest.Model.MBFileRecord> updateList = targetMbFileRecords.FindAll((t) =>
                {
                    return t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"));
                }).OrderBy(s => s.Path).ToList();

                for (int i = 0; i < updateList.Count; i++)
                {
                    targetMbFileRecords.Remove(updateList[i]);
                }

                try
                {
                    foreach (iOSBackup.Manifest.Model.MBFileRecord item in updateList)
                    {
                        string filePath = System.IO.Path.Combine(infoHelper.TargetBackupPath, item.key);
                        // For a file present in the target folder, UpdateMBDBContentFileInfo
                        // recomputes its hash. The record is re-added only if no remaining record
                        // has its key.
                        if (System.IO.File.Exists(filePath))
                        {
                            string dataHash = ToolsHelper.BackupTools.mbdb.UpdateMBDBContentFileInfo(filePath, item);
                            if (item.DataHash != dataHash)
                            {
                                item.DataHash = dataHash;
                            }
                        }
                        if (targetMbFileRecords.Find((t) => { return t.key == item.key; }) == null)
                        {
                            targetMbFileRecords.Add(item);
                        }
                    }
                }
                catch (Exception re)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + re.ToString());
                }

                // The whole target list, not just the changes, is written back as the new mbdb.
                WriteNewBackupItemMbdbFiles(targetMbFileRecords, infoHelper.TargetBackupPath);
            }
        }

        /// <summary>
        /// Makes sure the target will have directory records for Accounts and then
        /// Accounts/LocalAccount, parent first. A record is created only when neither the source
        /// (in the notes domain) nor the target (in any domain) already has that path, and created
        /// records go into updateMbFileRecords. Returns false when a record cannot be built, which
        /// makes TransferAttachmentLowToHight stop before copying anything.
        /// </summary>
        private bool CreateAccountFolder(List<iOSBackup.Manifest.Model.MBFileRecord> targetMbFileRecords, List<iOSBackup.Manifest.Model.MBFileRecord> sourceMbFileRecords, List<iOSBackup.Manifest.Model.MBFileRecord> updateMbFileRecords)
        {
            iOSBackup.Manifest.Model.MBFileRecord sourceRecord = sourceMbFileRecords.Find((t) => { return t.Path == "Accounts" && t.Domain == _noteDomainName; });
            iOSBackup.Manifest.Model.MBFileRecord targetRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts"; });
            if (sourceRecord == null && targetRecord == null)
            {
                targetRecord = CreateOneNoteRecord("Accounts");
                if (targetRecord != null)
                {
                    updateMbFileRecords.Add(targetRecord);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts.");
                    return false;
                }
            }
            sourceRecord = sourceMbFileRecords.Find((t) => { return t.Path == "Accounts/LocalAccount" && t.Domain == _noteDomainName; });
            targetRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts/LocalAccount"; });
            if (sourceRecord == null && targetRecord == null)
            {
                targetRecord = CreateOneNoteRecord("Accounts/LocalAccount");
                if (targetRecord != null)
                {
                    updateMbFileRecords.Add(targetRecord);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts/LocalAccount.");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Strips the account prefix from every record path in the list, changing the records in
        /// place. First it collects, for each path under Accounts ending in Previews or Media, the
        /// text up to and including its last slash: "Accounts/LocalAccount/Media" gives
        /// "Accounts/LocalAccount/".
        /// </summary>
        private void BuildLowPath(List<iOSBackup.Manifest.Model.MBFileRecord> sourceMbFileRecords)
        {
            HashSet<string> needRemovePathSet = new HashSet<string>();
            foreach (var item in sourceMbFileRecords)
            {
                if (!string.IsNullOrEmpty(item.Path))
                {
                    if (item.Path.StartsWith("Accounts"))
                    {
                        if (item.Path.EndsWith("Previews") || item.Path.EndsWith("Media"))
                        {
                            if (item.Path.Contains('/'))
                            {
                                int index = item.Path.LastIndexOf('/');
                                string path = item.Path.Substring(0, index + 1);
                                needRemovePathSet.Add(path);
                            }
                        }
                    }
                }
            }

            foreach (var item in sourceMbFileRecords)
            {
                if (!string.IsNullOrEmpty(item.Path))
                {
                    foreach (var path in needRemovePathSet)
                    {
                        // Each collected prefix is removed wherever it occurs, so
                        // "Accounts/LocalAccount/Media/x/y.jpg" becomes "Media/x/y.jpg". The key
                        // is recomputed from "domain-path", and the previous key is kept in
                        // oldKey, which the transfer methods use to find the source file.
                        var oldpath = item.Path;
                        item.Path = item.Path.Replace(path, "");
                        string srcIdentifier = string.Format("{0}-{1}", item.Domain, item.Path);
                        item.oldKey = item.key;
                        item.key = _recoverDataDal.CreateManifestFileKey(srcIdentifier).ToLower();

                        //update fileytebytes
                        if (item.fileByte != null)
                        {
                            // The record's file data is a plist whose $objects array holds the
                            // path. The first string equal to the old path is replaced and the
                            // plist is re-serialised. When no string matches or writing fails, the
                            // old bytes stay and both paths are logged.
                            bool isOk = false;
                            var plist = ToolsHelper.Plist.PListReadWrite.readPlist(_recoverDataDal.FormatPlistToXMLData(item.fileByte));
                            bool isChangeValue = false;
                            if (plist != null)
                            {
                                var dic = plist as Dictionary<string, object>;
                                if (dic != null)
                                {
                                    var objects = dic["$objects"];
                                    if (objects != null)
                                    {
                                        var dlist = objects as List<object>;
                                        if (dlist != null)
                                        {
                                            for (int i = 0; i < dlist.Count; i++)
                                            {
                                                var value = dlist[i] as string;
                                                if (value != null)
                                                {
                                                    if (value == oldpath)
                                                    {
                                                        dlist[i] = item.Path;
                                                        isChangeValue = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (isChangeValue)
                            {
                                var bytes = _recoverDataDal.WriteBinaryManifestPlist(plist);
                                if (bytes != null)
                                {
                                    item.fileByte = bytes;
                                    isOk = true;
                                }
                            }
                            if (!isOk)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_2 Error.");
                                ToolsHelper.SysLog.LogMessager.WriteInfo("OldPath: " + oldpath + " NewPath: " + item.Path);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 9.x转10.x
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            // Source below 10, target 10 or higher. The source index is read as an mbdb list, the
            // target records come from its manifest through the DAL, and new records collect in
            // updateMbFileRecords to be inserted into the target manifest at the end.
            List<string> attachmentFiles = _recoverDataDal.attachmentIdentifierList;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight Note copy attachement files");
            if (attachmentFiles == null || attachmentFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            List<MBFileRecord> sourceMbFileRecords = ToolsHelper.BackupTools.mbdb.ReadMBDB(infoHelper.SourceBackupPath);
            List<MBFileRecord> targetMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.TargetBackupPath, _noteDomainName);
            List<MBFileRecord> updateMbFileRecords = new List<MBFileRecord>();

            if (sourceMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            List<string> filePathList = new List<string>();
            try
            {
                foreach (string attachmentPath in attachmentFiles)
                {
                    GetUniquePath(filePathList, attachmentPath, true);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            // From target major 13 the notes files live under Accounts/LocalAccount. The folder
            // records are ensured first and every path gets that prefix, for example
            // "Media/1/a.jpg" becomes "Accounts/LocalAccount/Media/1/a.jpg".
            bool isUseuseraccount = infoHelper.TargetIOSVersion.Major >= 13;

            if (isUseuseraccount)
            {
                if (!CreateAccountFolder(targetMbFileRecords, sourceMbFileRecords, updateMbFileRecords))
                {
                    return;
                }
            }
            foreach (var item in filePathList.OrderBy(p => p).ToList())
            {
                List<iOSBackup.Manifest.Model.MBFileRecord> matchedRecords = sourceMbFileRecords.FindAll((p) => { return item == p.Path && p.Domain == _noteDomainName; });
                if (matchedRecords == null || matchedRecords.Count == 0)
                {

                    continue;
                }
                string _filePath = item;
                if (isUseuseraccount)
                {
                    _filePath = "Accounts/LocalAccount/" + _filePath;
                }
                foreach (var iosbackup in matchedRecords)
                {
                    if (iosbackup == null)
                    {
                        continue;
                    }
                    // The source file is located before the record is rewritten, using oldKey when
                    // an earlier path rewrite saved one, because the key is about to change.
                    var oldKey = string.IsNullOrEmpty(iosbackup.oldKey) ? iosbackup.key : iosbackup.oldKey;
                    string srcFileName = GetSourceFilePath(oldKey);
                    bool isSave = false;
                    // A record is queued only if the target has no record with the final path.
                    // Below 13 the source record is queued as it is. From 13 it first gets the
                    // prefixed path and key, fresh timestamps and newly built file data, and it is
                    // dropped if either step fails.
                    if (targetMbFileRecords.Find((t) => { return t.Path == _filePath; }) == null)
                    {
                        isSave = true;
                        if (isUseuseraccount)
                        {
                            isSave = false;
                            var oldPath = iosbackup.Path;
                            if (UpdateFileRecordValue_1(iosbackup, _filePath))
                            {
                                var time = ToolsHelper.Tool.Tools.ConvertCurrentToLowTime();
                                iosbackup.aTimeSpan = (int)time;
                                iosbackup.bTimeSpan = (int)time;
                                iosbackup.cTimeSpan = (int)time;


                                var filebytes = _recoverDataDal?.CreateNoteManifestFileBytes(iosbackup, System.IO.File.Exists(srcFileName));

                                if (filebytes != null)
                                {
                                    iosbackup.fileByte = filebytes;
                                    isSave = true;
                                }

                            }
                        }
                    }
                    // The destination uses the two-character folder of the possibly rewritten key,
                    // so the copied file sits where the new record points.
                    string desFileName = System.IO.Path.Combine(
                        System.IO.Path.Combine(infoHelper.TargetBackupPath, iosbackup.key.Substring(0, 2)), iosbackup.key);

                    // As in the other transfers, an existing destination skips both queueing and
                    // copying.
                    if (!System.IO.File.Exists(desFileName))
                    {
                        if (isSave)
                            updateMbFileRecords.Add(iosbackup);
                        int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcFileName, desFileName);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC) //磁盘空间不足
                            {
                                ToolsHelper.SysLog.LogMessager.WriteWarn("not enough space to copy note attachment1.");
                                break;
                            }
                        }
                    }
                }
            }

            // Insert failures are only logged; files already copied stay in place either way.
            try
            {
                if (updateMbFileRecords.Count > 0)
                {
                    _recoverDataDal.InsertManifestDB(infoHelper.TargetBackupPath, updateMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
            }
        }

        private void TransferAttachmentHightToLow()
        {
            // Source 10 or higher, target below 10. The target mbdb is read as a list and
            // rewritten as a whole at the end, while the source records come from its manifest.
            List<string> attachmentFiles = _recoverDataDal.attachmentIdentifierList;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow Note copy attachement files");
            if (attachmentFiles == null || attachmentFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            List<MBFileRecord> targetMbFileRecords = ToolsHelper.BackupTools.mbdb.ReadMBDB(infoHelper.TargetBackupPath);
            if (targetMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbFileRecords = null;
            List<string> filePathList = new List<string>();
            try
            {
                foreach (string attachmentPath in attachmentFiles)
                {
                    GetUniquePath(filePathList, attachmentPath, true);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            sourceMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.SourceBackupPath, _noteDomainName);

            if (sourceMbFileRecords != null && sourceMbFileRecords.Count > 0)
            {
                // A source from 13 on keeps files under an account prefix, so source paths are
                // matched by suffix rather than equality. For example, identifier path
                // "Media/1/a.jpg" matches "Accounts/LocalAccount/Media/1/a.jpg".
                bool isSourceiOS13orHigher = infoHelper.SourceiOSVersion.Major >= 13;
                foreach (var item in filePathList)
                {
                    string fileItem = item;
                    List<iOSBackup.Manifest.Model.MBFileRecord> matchedRecords = sourceMbFileRecords.FindAll((p) => { return !string.IsNullOrEmpty(p.Path) && p.Path.EndsWith(item) && p.Domain == _noteDomainName; });
                    if (matchedRecords == null || matchedRecords.Count == 0)
                    {
                        continue;
                    }
                    foreach (var mbFileRecord in matchedRecords)
                    {
                        if (mbFileRecord == null)
                        {
                            continue;
                        }

                        // The source file path is taken before any rename below changes the key.
                        string srcFileName = GetSourceFilePath(string.IsNullOrEmpty(mbFileRecord.oldKey) ? mbFileRecord.key : mbFileRecord.oldKey);
                        bool isSave = false;
                        // When the target lacks the path, a source below 13 is queued unchanged.
                        // From 13 the record is first renamed to the bare path and rekeyed, and it
                        // is kept only if that worked.
                        if (targetMbFileRecords.Find((t) => { return t.Path == fileItem && t.Domain == mbFileRecord.Domain; }) == null)
                        {
                            isSave = true;
                            if (isSourceiOS13orHigher)
                            {
                                isSave = false;
                                if (UpdateFileRecordValue_1(mbFileRecord, fileItem))
                                {
                                    isSave = true;
                                }
                            }

                        }

                        // The destination is the flat path "TargetBackupPath/key", the same place
                        // the rebuilt mbdb further down reads for its hash update.
                        string desFileName = System.IO.Path.Combine(infoHelper.TargetBackupPath, mbFileRecord.key);

                        if (!System.IO.File.Exists(desFileName))
                        {
                            if (isSave)
                                targetMbFileRecords.Add(mbFileRecord);
                            int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcFileName, desFileName);
                            if (ret != 0)
                            {
                                if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC) //磁盘空间不足
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Same reordering as in TransferNoteAttachement: media and preview records move to the
            // end in path order with refreshed hashes. Here it runs even when nothing was copied,
            // so the mbdb is rewritten whenever the method gets past reading the target and
            // building the paths.
            List<iOSBackup.Manifest.Model.MBFileRecord> updateList = targetMbFileRecords.FindAll((t) =>
            {
                return t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"));
            }).OrderBy(s => s.Path).ToList();

            for (int i = 0; i < updateList.Count; i++)
            {
                targetMbFileRecords.Remove(updateList[i]);
            }

            try
            {
                foreach (iOSBackup.Manifest.Model.MBFileRecord item in updateList)
                {
                    string filePath = System.IO.Path.Combine(infoHelper.TargetBackupPath, item.key);
                    if (System.IO.File.Exists(filePath))
                    {
                        string dataHash = ToolsHelper.BackupTools.mbdb.UpdateMBDBContentFileInfo(filePath, item);
                        if (item.DataHash != dataHash)
                        {
                            item.DataHash = dataHash;
                        }
                    }
                    if (targetMbFileRecords.Find((t) => { return t.key == item.key; }) == null)
                    {
                        targetMbFileRecords.Add(item);
                    }
                }
            }
            catch (Exception re)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + re.ToString());
            }

            WriteNewBackupItemMbdbFiles(targetMbFileRecords, infoHelper.TargetBackupPath);
        }



        private void TransferAttachmentHightToHight()
        {
            // Both backups at 10 or higher. Both record lists come from the manifests, and only
            // new records are inserted into the target manifest.
            List<string> attachmentFiles = _recoverDataDal.attachmentIdentifierList;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight Note copy attachement files");
            if (attachmentFiles == null || attachmentFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            List<MBFileRecord> targetMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.TargetBackupPath, _noteDomainName);
            List<MBFileRecord> updateMbFileRecords = new List<MBFileRecord>();
            if (targetMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbFileRecords = null;

            sourceMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.SourceBackupPath, _noteDomainName);

            if (sourceMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbFileRecords.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            bool isSourceiOS13orHigher = infoHelper.SourceiOSVersion.Major >= 13;
            bool isTargetiOS13orHigher = infoHelper.TargetIOSVersion.Major >= 13;

            // Moving from below 13 to 13 or higher needs the Accounts and Accounts/LocalAccount
            // folder records in the target. They are looked up only among the target's notes
            // records and are queued before any file record, parent first.
            if (!isSourceiOS13orHigher & isTargetiOS13orHigher)
            {
                var sourceRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts" && t.Domain == _noteDomainName; });
                if (sourceRecord == null)
                {
                    sourceRecord = CreateOneNoteRecord("Accounts");
                    if (sourceRecord != null)
                    {
                        updateMbFileRecords.Add(sourceRecord);
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts.");
                        return;
                    }
                }
                sourceRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts/LocalAccount" && t.Domain == _noteDomainName; });
                if (sourceRecord == null)
                {
                    sourceRecord = CreateOneNoteRecord("Accounts/LocalAccount");
                    if (sourceRecord != null)
                    {
                        updateMbFileRecords.Add(sourceRecord);
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts/LocalAccount.");
                        return;
                    }
                }
            }

            // When both sides are 13 or higher, the folder holding each Media or Previews
            // directory under Accounts is added to the identifier list. For example,
            // "Accounts/LocalAccount/Media" adds "Accounts/LocalAccount".
            if (isSourceiOS13orHigher & isTargetiOS13orHigher)
            {
                foreach (var item in sourceMbFileRecords)
                {
                    if (!string.IsNullOrEmpty(item.Path))
                    {
                        if (item.Path.StartsWith("Accounts"))
                        {
                            if (item.Path.EndsWith("Previews") || item.Path.EndsWith("Media"))
                            {
                                if (item.Path.Contains('/'))
                                {
                                    int index = item.Path.LastIndexOf('/');
                                    string path = item.Path.Substring(0, index);
                                    if (!attachmentFiles.Contains(path))
                                    {
                                        attachmentFiles.Add(path);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            List<string> filePathList = new List<string>();
            try
            {
                foreach (string attachmentPath in attachmentFiles)
                {
                    GetUniquePath(filePathList, attachmentPath, true);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            // Matching is by path suffix within the notes domain, so one identifier can pick up
            // several source records.
            foreach (var item in filePathList.OrderBy(p => p).ToList())
            {
                string _filePath;
                if (!string.IsNullOrEmpty(item))
                {
                    List<iOSBackup.Manifest.Model.MBFileRecord> matchedRecords = sourceMbFileRecords.FindAll((p) => { return !string.IsNullOrEmpty(p.Path) && p.Path.EndsWith(item) && p.Domain == _noteDomainName; });
                    if (matchedRecords == null || matchedRecords.Count == 0)
                    {
                        continue;
                    }
                    _filePath = item;
                    foreach (var mbFileRecord in matchedRecords)
                    {
                        if (mbFileRecord == null)
                        {
                            continue;
                        }

                        // Target path for each record: below 13 to 13 or higher adds the
                        // LocalAccount prefix, both at 13 or higher keeps the source path, and any
                        // other pairing uses the identifier path itself.
                        if (!isSourceiOS13orHigher & isTargetiOS13orHigher)
                        {
                            _filePath = "Accounts/LocalAccount/" + item;
                        }
                        else if (isSourceiOS13orHigher & isTargetiOS13orHigher)
                        {
                            _filePath = mbFileRecord.Path;
                        }

                        string srcFilePath = System.IO.Path.Combine(infoHelper.SourceBackupPath, mbFileRecord.key.Substring(0, 2));
                        // srcFileName uses the key as read from the source manifest, before any
                        // rewrite below.
                        string srcFileName = GetSourceFilePath(mbFileRecord.key);
                        bool isSave = false;

                        // A path missing from the target queues the record. If both sides are 13
                        // or higher it is queued unchanged. Otherwise its path and key are
                        // rewritten and the path inside its file data is replaced, and it is
                        // queued only when both steps succeed. oldPath is saved before the rewrite
                        // because the plist update searches for it.
                        if (targetMbFileRecords.Find((t) => { return t.Path == _filePath && t.Domain == mbFileRecord.Domain; }) == null)
                        {
                            isSave = true;
                            if (!(isSourceiOS13orHigher & isTargetiOS13orHigher))
                            {
                                isSave = false;
                                var oldPath = mbFileRecord.Path;
                                if (UpdateFileRecordValue_1(mbFileRecord, _filePath) && UpdateFileRecordValue_2(mbFileRecord, oldPath))
                                {
                                    isSave = true;
                                }
                            }
                        }

                        string desFileName = System.IO.Path.Combine(
                            System.IO.Path.Combine(infoHelper.TargetBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);

                        if (!System.IO.File.Exists(desFileName))
                        {
                            if (isSave)
                                updateMbFileRecords.Add(mbFileRecord);
                            int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcFileName, desFileName);
                            if (ret != 0)
                            {
                                if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC) //磁盘空间不足
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                if (updateMbFileRecords.Count > 0)
                {
                    _recoverDataDal.InsertManifestDB(infoHelper.TargetBackupPath, updateMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
            }
        }

        private void TransferAttachmentHightToHight_Dic()
        {
            // Merge variant of the 10-and-higher transfer. Identifiers are dictionary keys, each
            // mapped to the suffix that source record paths must end with, and most entries map to
            // themselves. The target file name is derived from the notes domain and the final
            // path, not from the source record's key.
            Dictionary<string, string> attachmentFiles = _recoverDataDal.NoteAttachmentDic;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight Note copy attachement files");
            if (attachmentFiles == null || attachmentFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            var infoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            List<MBFileRecord> targetMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.TargetBackupPath, _noteDomainName);
            // Queued records, including any folder records added first, are inserted into the
            // target manifest in one call at the end.
            List<MBFileRecord> updateMbFileRecords = new List<MBFileRecord>();
            if (targetMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbFileRecords = null;

            sourceMbFileRecords = _recoverDataDal.CreateManifestMBDBObject(infoHelper.SourceBackupPath, _noteDomainName);

            if (sourceMbFileRecords == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbFileRecords.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            bool isSourceiOS13orHigher = infoHelper.SourceiOSVersion.Major >= 13;
            bool isTargetiOS13orHigher = infoHelper.TargetIOSVersion.Major >= 13;

            if (!isSourceiOS13orHigher & isTargetiOS13orHigher)
            {
                var sourceRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts" && t.Domain == _noteDomainName; });
                if (sourceRecord == null)
                {
                    sourceRecord = CreateOneNoteRecord("Accounts");
                    if (sourceRecord != null)
                    {
                        updateMbFileRecords.Add(sourceRecord);
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts.");
                        return;
                    }
                }
                sourceRecord = targetMbFileRecords.Find((t) => { return t.Path == "Accounts/LocalAccount" && t.Domain == _noteDomainName; });
                if (sourceRecord == null)
                {
                    sourceRecord = CreateOneNoteRecord("Accounts/LocalAccount");
                    if (sourceRecord != null)
                    {
                        updateMbFileRecords.Add(sourceRecord);
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts/LocalAccount.");
                        return;
                    }
                }
            }

            // Adds the folder of each Media or Previews directory under Accounts as a self-mapped
            // entry, as in the list-based variant.
            if (isSourceiOS13orHigher & isTargetiOS13orHigher)
            {
                foreach (var item in sourceMbFileRecords)
                {
                    if (!string.IsNullOrEmpty(item.Path))
                    {
                        if (item.Path.StartsWith("Accounts"))
                        {
                            if (item.Path.EndsWith("Previews") || item.Path.EndsWith("Media"))
                            {
                                if (item.Path.Contains('/'))
                                {
                                    int index = item.Path.LastIndexOf('/');
                                    string path = item.Path.Substring(0, index);
                                    if (!attachmentFiles.ContainsKey(path))
                                    {
                                        attachmentFiles[path] = path;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            List<string> filePathList = new List<string>();
            try
            {
                //处理 .bundle
                foreach (var bundle in attachmentFiles.Keys.ToList().FindAll(p => p.Contains(".bundle")))
                {
                    foreach (iOSBackup.Manifest.Model.MBFileRecord item in sourceMbFileRecords.FindAll(p => !string.IsNullOrEmpty(p.Path) && p.Path.Contains(bundle)))
                    {
                        var path = item.Path.Substring(item.Path.IndexOf("Paper"));
                        if (!string.IsNullOrEmpty(path) && !attachmentFiles.ContainsKey(path))
                        {
                            attachmentFiles[path] = path;
                        }
                    }
                }
                foreach (var keyPair in attachmentFiles)
                {
                    GetUniquePath(filePathList, keyPair.Key, true);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            foreach (var item in filePathList.OrderBy(p => p).ToList())
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                // Paths from GetUniquePath that are not keys yet are added, mapped to themselves,
                // so the suffix lookup below has a value for every path.
                if (!attachmentFiles.ContainsKey(item))
                {
                    attachmentFiles[item] = item;
                }

                string _filePath;
                List<iOSBackup.Manifest.Model.MBFileRecord> matchedRecords = sourceMbFileRecords.FindAll((p) => { return !string.IsNullOrEmpty(p.Path) && p.Path.EndsWith(attachmentFiles[item]) && p.Domain == _noteDomainName; });
                if (matchedRecords == null || matchedRecords.Count == 0)
                {
                    continue;
                }
                _filePath = item;
                foreach (var mbFileRecord in matchedRecords)
                {
                    if (mbFileRecord == null)
                    {
                        continue;
                    }

                    if (!isSourceiOS13orHigher & isTargetiOS13orHigher)
                    {
                        _filePath = "Accounts/LocalAccount/" + item;
                    }
                    else if (isSourceiOS13orHigher & isTargetiOS13orHigher)
                    {
                        // When both sides are 13 or higher, a record whose path equals the mapped
                        // value keeps that path. Any other match is placed under
                        // Accounts/LocalAccount: entry "Media/1" matching "Accounts/A/Media/1"
                        // becomes "Accounts/LocalAccount/Media/1".
                        if (attachmentFiles[item] == mbFileRecord.Path)
                        {
                            _filePath = mbFileRecord.Path;
                        }
                        else
                        {
                            _filePath = "Accounts/LocalAccount/" + item;
                        }


                    }

                    string srcFilePath = System.IO.Path.Combine(infoHelper.SourceBackupPath, mbFileRecord.key.Substring(0, 2));
                    string srcFileName = GetSourceFilePath(mbFileRecord.key);
                    bool isSave = false;

                    var targetRecord = targetMbFileRecords.Find((t) => { return t.Path == _filePath && t.Domain == mbFileRecord.Domain; });
                    // The destination key is hashed from "domain-path" for the final path and
                    // lowercased, so the copy lands in that key's two-character folder in the
                    // target even when the record itself is not rewritten.
                    string targetkey = _recoverDataDal.CreateManifestFileKey(_noteDomainName + "-" + _filePath).ToLower();
                    string desFileName = System.IO.Path.Combine(
                        System.IO.Path.Combine(infoHelper.TargetBackupPath, targetkey.Substring(0, 2)), targetkey);

                    if (!System.IO.File.Exists(desFileName))
                    {
                        // Only a path the target lacks is queued. Sources below 13 get their path,
                        // key and file data rewritten as in the list variant. With both sides at
                        // 13 or higher, the record is retargeted to the final path, the notes
                        // domain and the new key, and its file data is cleared, unless a queued
                        // record already holds that key.
                        if (targetRecord == null)
                        {
                            isSave = true;
                            if (!(isSourceiOS13orHigher & isTargetiOS13orHigher))
                            {
                                isSave = false;
                                var oldPath = mbFileRecord.Path;
                                if (UpdateFileRecordValue_1(mbFileRecord, _filePath) && UpdateFileRecordValue_2(mbFileRecord, oldPath))
                                {
                                    isSave = true;
                                }
                            }
                            else if (updateMbFileRecords.Find(mbob => mbob.key == targetkey) == null)
                            {
                                mbFileRecord.Path = _filePath;
                                mbFileRecord.Domain = _noteDomainName;
                                mbFileRecord.key = targetkey;
                                mbFileRecord.fileByte = null;
                            }
                        }
                        if (isSave)
                            updateMbFileRecords.Add(mbFileRecord);
                        // The copy runs whenever the destination is missing, even if the target
                        // already has a record for the path.
                        int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcFileName, desFileName);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC) //磁盘空间不足
                            {
                                break;
                            }
                        }
                    }
                }
            }

            try
            {
                if (updateMbFileRecords.Count > 0)
                {
                    _recoverDataDal.InsertManifestDB(infoHelper.TargetBackupPath, updateMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Renames a record to newPath and sets its key to the lowercased CreateManifestFileKey of
        /// "domain-newPath". It also refreshes PathBytes (UTF-8) and PathByte1, which, as a byte
        /// cast, holds the length only up to 255. An unchanged path returns true and touches
        /// nothing. When no key comes back, including when the DAL is null, it logs and returns
        /// false, leaving the record as it was.
        /// </summary>
        private bool UpdateFileRecordValue_1(MBFileRecord record, string newPath)
        {
            bool result = true;
            if (record.Path != newPath)
            {
                string idStr = string.Format("{0}-{1}", record.Domain, newPath);
                string id = _recoverDataDal?.CreateManifestFileKey(idStr).ToLower();
                if (!string.IsNullOrEmpty(id))
                {
                    record.key = id; //文件hash
                    record.Path = newPath;
                    record.PathBytes = Encoding.UTF8.GetBytes(record.Path);
                    record.PathByte1 = (byte)record.PathBytes.Length;
                }
                else
                {
                    result = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_1 Error.");
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Domain: " + record.Domain + " NewPath: " + newPath);
                }
            }
            return result;
        }

        /// <summary>
        /// Second half of a rename: it must run after UpdateFileRecordValue_1, given the path from
        /// before that call. It rewrites the first string in the record's plist $objects array that
        /// equals oldPath to the current path and stores the re-serialised bytes, for example
        /// "Media/1/a.jpg" to "Accounts/LocalAccount/Media/1/a.jpg". Returns true when the path did
        /// not change or the rewrite was stored. A plist without that string, a failed write or any
        /// exception gives false.
        /// </summary>
        private bool UpdateFileRecordValue_2(MBFileRecord record, string oldPath)
        {
            if (record.Path == oldPath)
            {
                return true;
            }

            bool isOk = false;
            try
            {
                var plist = ToolsHelper.Plist.PListReadWrite.readPlist(_recoverDataDal.FormatPlistToXMLData(record.fileByte));
                bool isChangeValue = false;
                if (plist != null)
                {
                    var dic = plist as Dictionary<string, object>;
                    if (dic != null)
                    {
                        var objects = dic["$objects"];
                        if (objects != null)
                        {
                            var dlist = objects as List<object>;
                            if (dlist != null)
                            {
                                for (int i = 0; i < dlist.Count; i++)
                                {
                                    var value = dlist[i] as string;
                                    if (value != null)
                                    {
                                        if (value == oldPath)
                                        {
                                            dlist[i] = record.Path;
                                            isChangeValue = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (isChangeValue)
                {
                    var bytes = _recoverDataDal.WriteBinaryManifestPlist(plist);
                    if (bytes != null)
                    {
                        record.fileByte = bytes;
                        isOk = true;
                    }
                }
                if (!isOk)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_2 Error.");
                    ToolsHelper.SysLog.LogMessager.WriteInfo("OldPath: " + oldPath + " NewPath: " + record.Path);
                }
            }
            catch (Exception ex)
            {
                isOk = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_2 Exception: " + ex.Message);
            }
            return isOk;
        }

        /// <summary>
        /// Builds a directory record for path in the notes domain. The key and path bytes come from
        /// UpdateFileRecordValue_1; owner, group, mode and zero length are fixed; an inode is set
        /// only for the two account paths; all three timestamps get the current time as converted
        /// by the helper. The DAL generates the file data with false as its second argument. Null
        /// is returned when the key or that data cannot be made, and callers treat that as a reason
        /// to stop.
        /// </summary>
        private MBFileRecord CreateOneNoteRecord(string path)
        {
            MBFileRecord record = new MBFileRecord();
            record.Domain = _noteDomainName;
            if (UpdateFileRecordValue_1(record, path))
            {
                record.UserId = (uint)501;
                record.GroupId = (uint)501;
                record.Mode = 16877;
                record.FileLength = 0;

                if (path == "Accounts")
                {
                    record.inode = 213902;
                }
                else if (path == "Accounts/LocalAccount")
                {
                    record.inode = 213903;
                }
                var time = ToolsHelper.Tool.Tools.ConvertCurrentToLowTime();
                record.aTimeSpan = (int)time;
                record.bTimeSpan = (int)time;
                record.cTimeSpan = (int)time;

                var filebytes = _recoverDataDal?.CreateNoteManifestFileBytes(record, false);

                if (filebytes != null)
                {
                    record.fileByte = filebytes;
                    return record;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }


        #endregion

        #region Note 解锁
        /// <summary>
        /// Asks the DAL for the unlocked counterpart of a source path; without a DAL the result is
        /// an empty string.
        /// </summary>
        private string GetUnLockAttachementPath(string sourcePath)
        {
            string unLockAttachment = "";
            if (_recoverDataDal != null)
            {
                unLockAttachment = _recoverDataDal.GetUnLockAttachment(sourcePath);
            }
            return unLockAttachment;
        }

        /// <summary>
        /// Drops every ".encrypted" occurrence, so "Media/1/a.jpg.encrypted" becomes
        /// "Media/1/a.jpg". A null path falls into the catch and comes back as null.
        /// </summary>
        private string RemoveLockedPath(string path)
        {
            try
            {
                return path.Replace(".encrypted", "");
            }
            catch (Exception e)
            {
                return path;
            }
        }

        /// <summary>
        /// Builds a new record for the unlocked version of a locked attachment instead of editing
        /// the given one. The path with ".encrypted" removed is written back through path and
        /// rekeyed from "domain-path". Domain, timestamps, owner, group, protection class and inode
        /// are copied from the original; properties are left empty.
        /// </summary>
        private MBFileRecord UpdateLockedMBFileRecord(MBFileRecord record, ref string path, string unlockedPath)
        {
            try
            {
                path = RemoveLockedPath(path);

                MBFileRecord updatedRecord = new MBFileRecord();
                updatedRecord.Domain = record.Domain;
                updatedRecord.DomainBytes = record.DomainBytes;
                updatedRecord.DomainByte1 = record.DomainByte1;

                updatedRecord.Path = path;
                string idStr = string.Format("{0}-{1}", updatedRecord.Domain, updatedRecord.Path);
                updatedRecord.key = _recoverDataDal.CreateManifestFileKey(idStr).ToLower();
                updatedRecord.PathBytes = Encoding.UTF8.GetBytes(updatedRecord.Path);
                updatedRecord.PathByte1 = (byte)updatedRecord.PathBytes.Length;

                updatedRecord.AlwaysByte0 = 0XFF;
                updatedRecord.AlwaysByte1 = 0XFF;
                updatedRecord.LinkByte0 = 0XFF;
                updatedRecord.LinkByte1 = 0XFF;
                updatedRecord.propertybyte = new byte[1] { 0x00 };
                updatedRecord.Properties = new MBFileRecord.Property[0];
                updatedRecord.aTimeSpan = record.aTimeSpan;
                updatedRecord.aTime = record.aTime;
                updatedRecord.bTimeSpan = record.bTimeSpan;
                updatedRecord.bTime = record.bTime;
                updatedRecord.cTimeSpan = record.cTimeSpan;
                updatedRecord.cTime = record.cTime;
                updatedRecord.UserId = record.UserId;
                updatedRecord.GroupId = record.GroupId;
                updatedRecord.ProtectionClass = record.ProtectionClass;

                // An unlocked file on disk gives the first flag value, the original mode and the
                // file's real byte count. Without that file the record gets the other flag value,
                // a fixed mode and zero length.
                if (System.IO.File.Exists(unlockedPath))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(unlockedPath);

                    updatedRecord.flag = 0x01;
                    updatedRecord.flagbyte = new byte[1] { updatedRecord.flag };
                    updatedRecord.Mode = record.Mode;
                    updatedRecord.FileLength = bytes.Length;
                }
                else
                {
                    updatedRecord.flag = 0x02;
                    updatedRecord.flagbyte = new byte[1] { updatedRecord.flag };
                    updatedRecord.Mode = 16832;
                    updatedRecord.FileLength = 0;
                }
                updatedRecord.inode = record.inode;

                // The DAL completes the record and builds its file data; without a DAL the record
                // is returned without that data.
                if (_recoverDataDal != null)
                {
                    _recoverDataDal.CreateLockedNoteMBFileObject(updatedRecord);
                    updatedRecord.fileByte = _recoverDataDal.CreateNoteManifestFileBytes(updatedRecord, true);
                }

                return updatedRecord;
            }
            catch (Exception e)
            {
                // On any exception, path is reset to the original record's path and the original
                // record is returned, so the returned path and record match again.
                path = record.Path;
                return record;
            }
        }

        private bool CheckUseAccount(List<MBFileRecord> targetMbFileRecords)
        {
            // True when any target record lies under "Accounts/", meaning the backup already uses
            // the account layout.
            return targetMbFileRecords.Any(p => p.Path.StartsWith("Accounts/"));
        }
        #endregion

        #endregion
    }
}
