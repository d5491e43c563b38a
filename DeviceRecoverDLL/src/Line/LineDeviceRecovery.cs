/*
 * Moves an app's chat data, identified by the domain constants below, from a source iOS backup
 * folder into the current (target) backup folder and then re-registers the touched files in both
 * backups' file indexes. LineDataDAL does the database work, while this class copies attachment
 * files and builds their index records. Older backups (iOS major below 10) keep files flat under
 * the backup folder, listed in an MBDB record list; newer ones keep each file in a subfolder named
 * after the first two characters of its key, listed in a manifest database. Merge and clone both
 * run the database step, then one of four attachment routines chosen by source and target major
 * version, then UpdateManifest. The NeedReplace field is state shared across those calls.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteDAO;
using iOSBackup.Manifest.Model;
using System.Text;
using ToolsHelper.Tool;
using ToolsHelper;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
namespace DeviceRecoverDLL.RecoveryDevice.Line
{
    /// <summary>
    /// Merge and clone recovery for the app's data, built on RecoveryDeviceBase, which supplies
    /// _isEncrypt and the helpers WriteNewBackupItemMbdbFiles, UpdateManifestDBFile,
    /// UpdateTargetBackupItemMBDBFile and CheckDBIsOpen. Every public entry point first checks that
    /// _dataDal is set.
    /// </summary>
    public class LineDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// The DAL does the database merge or copy and holds the results that later steps read: the
        /// attachment map lineAttaList, the database paths and keys, and the source version flags.
        /// </summary>
        LineDataDAL _dataDal;
        /// <summary>
        /// Exact domain string. The Transfer* routines keep only source records whose Domain equals
        /// this value, and the voicemail pass uses it to pick out records.
        /// </summary>
        const string _lineDomainName = "AppDomain-jp.naver.line";
        /// <summary>
        /// App-group domain. The Copy*ToLow routines use it to find the target's user database
        /// record in MBDB lists.
        /// </summary>
        const string _lineOtherDomainName = "AppDomainGroup-group.com.linecorp.line";
        /// <summary>
        /// Substring, not a full domain. It goes to CreateLikeManifestMBDBObject and to
        /// Domain.Contains checks, so it can match every domain whose text contains "line".
        /// </summary>
        const string _lineLikeDomainName = "line";

        /// <summary>
        /// Backup being read from. Left empty by the list-only constructor, which makes merge and
        /// clone return false at their path check.
        /// </summary>
        string _sourceBackupPath = "";
        /// <summary>
        /// Backup being written into. Attachment copies, the copied database file and the new index
        /// records all land under this folder.
        /// </summary>
        string _currentBackupPath = "";
        #region  exe app recovery
        /// <summary>
        /// When true, the Copy* routines copy only message attachment and thumbnail records and
        /// rewrite the source user ID to the target's. A Copy* routine sets it false when no target
        /// user ID is found, and then it copies every matched record unchanged.
        /// CloneAppDataToDataBase resets it to true before each run.
        /// </summary>
        private bool NeedReplace = true;
        /*=========================================
         * Just for line exe recovery
         =========================================*/
        public LineDeviceRecovery(LineDataDAL dataDal)
        {
            // Only the DAL is stored here. The backup paths stay empty and _isEncrypt is not set,
            // so this instance can serve the two list getters but cannot merge or clone.
            _dataDal = dataDal;
        }
        #endregion

        /// <summary>
        /// Line Recovery Construction
        /// </summary>
        /// <param name="dataDal"></param>
        /// <param name="sourceBackupPath"></param>
        /// <param name="currentBackupPath"></param>
        public LineDeviceRecovery(LineDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            // Read once at construction. The Copy* routines use it, when NeedReplace is false, to
            // decide whether to clear fileByte on reused records.
            this._isEncrypt = _dataDal.GetBackupEnctyptionType();
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// Get recover data list
        /// Just for exe recover list
        /// </summary>
        /// <returns>null object or exist objec</returns>
        public List<LineChatModel> GetRecoverDeviceData()
        {
            // A null DAL gives null. A DAL without AddLineItemList gives an empty list, so callers
            // must handle both cases.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("LineDataDAL is null.");
                return null;
            }
            List<LineChatModel> retuList = new List<LineChatModel>();
            if (_dataDal.AddLineItemList != null)
            {
                // Selected rows that are not deleted data. GetRecoverDeletedDeviceData applies the
                // same filter with IsDeleteData set to true, so the two lists never share an item.
                var alllist = _dataDal.AddLineItemList.FindAll(n => n.IsSelected == true && n.IsDeleteData == false);
                if (alllist != null)
                {
                    foreach (var item in alllist)
                    {
                        retuList.Add(item);
                    }
                }
            }
            return retuList;
        }

        /// <summary>
        /// Get Line recover data
        /// Just for exe recover delete item
        /// </summary>
        /// <returns>null object or delete objec</returns>
        public List<LineChatModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("LineDataDAL is null.");
                return null;
            }
            List<LineChatModel> retuList = new List<LineChatModel>();
            if (_dataDal.AddLineItemList != null)
            {
                // The mirror of GetRecoverDeviceData: selected rows whose IsDeleteData is true.
                var alllist = _dataDal.AddLineItemList.FindAll(n => n.IsSelected == true && n.IsDeleteData == true);
                if (alllist != null)
                {
                    foreach (var item in alllist)
                    {
                        retuList.Add(item);
                    }
                }
            }
            return retuList;
        }

        /// <summary>
        /// Merge Line Device Data
        /// </summary>
        /// <returns></returns>
        public override bool MergeInsertDataToDataBase()
        {
            // Merge path order: check the inputs, set the source version on the DAL, merge the
            // tables, copy the attachments when the DAL reports any, then update both indexes. The
            // method returns false only when a guard fails or the table merge throws. Attachment
            // and index failures are logged inside their own methods and still give true.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("LineDataDAL is null.");
                return false;
            }
            // Both paths are needed, because later steps read files from the source folder and
            // write into the current one.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            var tmpInfoHelp = InfoHelpSingle.CreateInstence();
            // For a backup flagged IsiCloud9Backup, the source version comes straight from
            // InfoHelpSingle. Otherwise the DAL reads source backup info itself from the source
            // folder.
            if (!tmpInfoHelp.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(tmpInfoHelp.SourceiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = tmpInfoHelp.SourceiOSVersion;
            }

            //Transfer line data
            try
            {
                // The database merge must finish before any file copy, because it fills
                // lineAttaList and the dbPath and key fields that the attachment routines and
                // UpdateManifest read.
                _dataDal.MergeDadaBaseTables();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert line data Failed. Message:" + ex.ToString());
                return false;
            }
            //Transfer line attachment
            if (_dataDal.lineAttaList != null && _dataDal.lineAttaList.Count > 0)
            {
                // Branch choice, traced: with source 9.3 and target 11.0, source Major is 9, below
                // 10, and target Major is 11, at least 10, so the third branch runs
                // TransferAttachmentLowToHight. The four conditions cover every pair of majors, so
                // exactly one branch runs.
                if (tmpInfoHelp.SourceiOSVersion.Major < 10 && tmpInfoHelp.TargetIOSVersion.Major < 10)
                {
                    TransferLineAttachement();
                }
                else if (tmpInfoHelp.SourceiOSVersion.Major >= 10 && tmpInfoHelp.TargetIOSVersion.Major < 10)
                {
                    TransferAttachmentHightToLow();
                }
                else if (tmpInfoHelp.SourceiOSVersion.Major < 10 && tmpInfoHelp.TargetIOSVersion.Major >= 10)
                {
                    TransferAttachmentLowToHight();
                }
                else if (tmpInfoHelp.SourceiOSVersion.Major >= 10 && tmpInfoHelp.TargetIOSVersion.Major >= 10)
                {
                    TransferAttachmentHightToHight();
                }
            }
            // Runs even when an attachment routine returned early, so the copied database file is
            // always re-registered after a successful merge.
            UpdateManifest();
            return true;
        }

        /// <summary>
        /// Clone Line Device Data
        /// </summary>
        /// <returns></returns>
        public override bool CloneAppDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("LineDataDAL is null.");
                return false;
            }
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // Set before the copy so a false value left by an earlier clone on this instance does
            // not carry into this run.
            NeedReplace = true;
            var tmpInfoHelp = InfoHelpSingle.CreateInstence();
            if (!tmpInfoHelp.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(tmpInfoHelp.SourceiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = tmpInfoHelp.SourceiOSVersion;
            }
            //Transfer Line Data
            try
            {
                // A whole-database copy instead of the table merge. Any exception ends the clone
                // with false before any attachment is touched.
                _dataDal.CopyDataBase();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert line data Failed. Message:" + ex.ToString());
                return false;
            }
            // Clone picks a Copy* routine without checking lineAttaList, because those routines
            // find files by domain and user ID rather than through the attachment map. Example:
            // source 12.1 and target 8.4 gives majors 12 and 8, so CopyAttachmentHightToLow runs.
            if (tmpInfoHelp.SourceiOSVersion.Major < 10 && tmpInfoHelp.TargetIOSVersion.Major < 10)
            {
                CopyAttachmentLowToLow();
            }
            else if (tmpInfoHelp.SourceiOSVersion.Major >= 10 && tmpInfoHelp.TargetIOSVersion.Major < 10)
            {
                CopyAttachmentHightToLow();
            }
            else if (tmpInfoHelp.SourceiOSVersion.Major < 10 && tmpInfoHelp.TargetIOSVersion.Major >= 10)
            {
                CopyAttachmentLowToHight();
            }
            else if (tmpInfoHelp.SourceiOSVersion.Major >= 10 && tmpInfoHelp.TargetIOSVersion.Major >= 10)
            {
                CopyAttachmentHightToHight();
            }
            LogMessager.WriteError("Next UpdateManifest() 221");
            // Same index update as merge. Its outcome does not change the true result.
            UpdateManifest();
            LogMessager.WriteError("End UpdateManifest() 221");
            return true;
        }

        /// <summary>
        /// Update Line Device Manifest File.
        /// </summary>
        private void UpdateManifest()
        {
            // Copies the DAL's working database file into the target backup's slot for dbKeyName,
            // then refreshes the index entry for the source database key in the source backup and
            // for dbKeyName in the target backup. Every exception is caught and logged, so a
            // caller cannot tell whether it succeeded.
            var tmpInfoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string DbMainfestFilePath = "";
                    string DbMainfestFilePath1 = "";
                    // The target layout follows the DAL's isOverTenVersion flag, while the source
                    // layout below follows SourceiOSVersion.Major. The two are decided separately
                    // because source and target can differ.
                    if (_dataDal.isOverTenVersion)
                    {
                        // Subfolder layout, traced: dbKeyName "3fa91c…" gives KeyCode "3f", so the
                        // file goes to <current>/3f/3fa91c…. DbMainfestFilePath1 keeps the folder
                        // because UpdateManifestDBFile takes the folder and the key separately.
                        string KeyCode = _dataDal.dbKeyName.Substring(0, 2);
                        DbMainfestFilePath1 = Path.Combine(_currentBackupPath, KeyCode);
                        DbMainfestFilePath = Path.Combine(DbMainfestFilePath1, _dataDal.dbKeyName);
                    }
                    else
                    {
                        DbMainfestFilePath1 = _currentBackupPath;
                        DbMainfestFilePath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }
                    // Only when the DAL's working database exists. The old copy is deleted first,
                    // and the new one is copied only if that delete reports success, so CopyTo
                    // never meets an existing file.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo tmpInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(DbMainfestFilePath))
                        {
                            tmpInfo.CopyTo(DbMainfestFilePath);
                        }
                    }
                    var MainfestFilePath = "";
                    // Folder of the source database file: a two-character key subfolder for major
                    // 10 and above, or the source backup root for older backups.
                    if (tmpInfoHelp.SourceiOSVersion.Major >= 10)
                    {
                        string SourceKeyCode = _dataDal.sourceDBKeyName.Substring(0, 2);
                        MainfestFilePath = Path.Combine(_sourceBackupPath, SourceKeyCode);
                    }
                    else
                    {
                        MainfestFilePath = _sourceBackupPath;
                    }
                    // Called on the source database path before its length and bytes are read for
                    // the index update.
                    CheckDBIsOpen(Path.Combine(MainfestFilePath, _dataDal.sourceDBKeyName));
                    if (tmpInfoHelp.SourceiOSVersion.Major >= 10)
                    {
                        // UpdateManifestDBFile returns the file's length and bytes through out
                        // parameters, and the DAL writes them into the source backup's manifest
                        // database row for sourceDBKeyName.
                        UpdateManifestDBFile(MainfestFilePath, _dataDal.sourceDBKeyName, out long fileLength, out byte[] fileBytes);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.sourceDBKeyName, fileLength, fileBytes);
                    }
                    else
                    {
                        // Older source backups get their MBDB entry for the database key updated
                        // instead.
                        UpdateTargetBackupItemMBDBFile(MainfestFilePath, _dataDal.sourceDBKeyName);
                    }
                    // The same two-way update for the target database key, with the layout chosen
                    // by isOverTenVersion.
                    if (_dataDal.isOverTenVersion)
                    {
                        UpdateManifestDBFile(DbMainfestFilePath1, _dataDal.dbKeyName, out long fileLength, out byte[] fileBytes);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, fileLength, fileBytes);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(DbMainfestFilePath1, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }

        /// <summary>
        /// Transfer line attachment for low version.
        /// </summary>
        private void TransferLineAttachement()
        {
            // Attachment transfer when both backups are below major 10. Both indexes are MBDB
            // lists: new records are appended to the target list in memory, and the whole list is
            // written back once at the end.
            var attList = _dataDal.lineAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferLineAttachement method.Merge Line copy attachement files");
            if (attList == null || attList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both lists are read before any copy. A null for either stops the transfer with no
            // files copied.
            var sourceMbFileRecords = mbdb.ReadMBDB(_sourceBackupPath);
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            var targetMbFileRecords = mbdb.ReadMBDB(_currentBackupPath);
            if (sourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            foreach (var item in attList)
            {
                // Each attachment map entry maps an old path fragment (Key) to a new one (Value).
                // Every source record whose Path contains the Key and whose Domain is exactly
                // _lineDomainName is a candidate.
                var currsourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _lineDomainName);
                if (currsourceMbFileRecords == null || currsourceMbFileRecords.Count == 0)
                {
                    continue;
                }
                //Copy attachment to dest path
                foreach (var tmpmb in currsourceMbFileRecords)
                {
                    if (tmpmb == null)
                    {
                        continue;
                    }
                    var srcFilePath = Path.Combine(_sourceBackupPath, tmpmb.key);
                    // The new path replaces every occurrence of the Key. For example, Key "chat/A"
                    // and Value "chat/B" turn "Library/chat/A/img.jpg" into
                    // "Library/chat/B/img.jpg". The cloned record then gets a new key from its
                    // domain and new path.
                    var newPath = tmpmb.Path.Replace(item.Key, item.Value);
                    var mb = CreateMBFileRecordObject(tmpmb, newPath);
                    var dstFilePath = Path.Combine(_currentBackupPath, mb.key);
                    // An existing destination file is neither overwritten nor registered again.
                    // The record is added only when no target record has the same Path and Domain.
                    if (!File.Exists(dstFilePath))
                    {
                        if (targetMbFileRecords.Find(t => t.Path == mb.Path && t.Domain == mb.Domain) == null)
                        {
                            targetMbFileRecords.Add(mb);
                        }
                        // TryCopyFile returns 0 on success. The no-space code stops the remaining
                        // records for this map entry, and the next entry is still tried. Other
                        // non-zero codes are ignored and the loop moves on.
                        int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Voicemail records of the exact domain are taken out of the target list, sorted by
            // Path, refreshed and appended again, so they sit together at the end of the written
            // list in path order.
            var voicemailRecords = targetMbFileRecords.FindAll(t => t.Domain == _lineDomainName
            && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();
            for (var i = 0; i < voicemailRecords.Count; i++)
            {
                targetMbFileRecords.Remove(voicemailRecords[i]);
            }
            //Update MBDB
            try
            {
                foreach (var tmpmb in voicemailRecords)
                {
                    var targChatDbFile = Path.Combine(_currentBackupPath, tmpmb.key);
                    if (File.Exists(targChatDbFile))
                    {
                        // UpdateMBDBContentFileInfo computes a hash from the copied file and the
                        // record. The record keeps that hash only if it differs, and only when the
                        // file exists in the target.
                        string dataHash = mbdb.UpdateMBDBContentFileInfo(targChatDbFile, tmpmb);
                        if (tmpmb.DataHash != dataHash)
                        {
                            tmpmb.DataHash = dataHash;
                        }
                    }
                    // Re-appended only when no record with the same key is left in the list. The
                    // earlier Remove call took these out, so each one normally comes back.
                    if (targetMbFileRecords.Find(t => t.key == tmpmb.key) == null)
                    {
                        targetMbFileRecords.Add(tmpmb);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer voiceMail attachment failed.Message:" + ex.ToString());
            }
            // Rewrites the target's MBDB from the in-memory list. This runs even if the voicemail
            // pass threw, because that exception is caught above.
            WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);
        }

        /// <summary>
        /// Transfer attachment for low to high version
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            // Transfer from an older source (MBDB list, flat files) into a newer target (manifest
            // database, key subfolders). New records are collected in saveDbMbFileRecords and
            // inserted into the target manifest database rather than written as an MBDB list.
            var attList = _dataDal.lineAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge line copy attachement files");
            if (attList == null || attList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            List<MBFileRecord> sourceMbFileRecords = null;
            List<MBFileRecord> targetMbFileRecords = null;
            List<MBFileRecord> saveDbMbFileRecords = null;
            try
            {
                LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                sourceMbFileRecords = mbdb.ReadMBDB(_sourceBackupPath);
                // The target's existing records, limited to the exact domain. They are used only
                // to skip paths already registered.
                targetMbFileRecords = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _lineDomainName);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }
            // Only new records go here. The duplicate check below looks in both this list and the
            // target list, so no key is added twice.
            saveDbMbFileRecords = new List<MBFileRecord>();
            if (sourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            foreach (var item in attList)
            {
                var currsourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _lineDomainName);
                if (currsourceMbFileRecords == null || currsourceMbFileRecords.Count == 0)
                {
                    continue;
                }
                //Copy attachment to dest path
                foreach (var tmpmb in currsourceMbFileRecords)
                {
                    if (tmpmb == null)
                    {
                        continue;
                    }
                    string srcFilePath = Path.Combine(_sourceBackupPath, tmpmb.key);
                    var newPath = tmpmb.Path.Replace(item.Key, item.Value);
                    var mb = CreateMBFileRecordObject(tmpmb, newPath);
                    // Newer layout, traced: a record key "c47e…" becomes <current>/c4/c47e…. The
                    // source path stays flat as <source>/<key>.
                    var dstFilePath = Path.Combine(Path.Combine(_currentBackupPath, mb.key.Substring(0, 2)), mb.key);
                    if (!File.Exists(dstFilePath))
                    {
                        if (targetMbFileRecords.Find(t => t.Path == mb.Path && t.Domain == mb.Domain) == null
                             && saveDbMbFileRecords.Find(mbob => mbob.key == mb.key) == null)
                        {
                            saveDbMbFileRecords.Add(mb);
                        }
                        int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                break;
                            }
                        }
                    }
                }
                //Update MBDB
                try
                {
                    // Runs once per attachment map entry, each time with the whole list gathered
                    // so far. An exception is logged and the next entry still runs.
                    _dataDal.InsertManifestDB(_currentBackupPath, saveDbMbFileRecords);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Transfer Line attachment failed.Message:" + ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Transfer attachment for high to low version.
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            // Transfer from a newer source (manifest database, key subfolders) into an older
            // target (MBDB list, flat files). The rest follows TransferLineAttachement: append to
            // the in-memory list, refresh voicemail records, write the MBDB once.
            var attList = _dataDal.lineAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge line copy attachement files");
            if (attList == null || attList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The target MBDB is read first. A null ends the method before the source manifest
            // database is queried.
            var targetMbFileRecords = mbdb.ReadMBDB(_currentBackupPath);
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            List<MBFileRecord> sourceMbFileRecords = null;
            sourceMbFileRecords = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _lineDomainName);
            if (sourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            if (sourceMbFileRecords != null && sourceMbFileRecords.Count > 0)
            {
                foreach (var item in attList)
                {
                    var currsourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _lineDomainName);
                    if (currsourceMbFileRecords == null || currsourceMbFileRecords.Count == 0)
                    {
                        continue;
                    }
                    //Copy attachment to dest path
                    foreach (var tmpmb in currsourceMbFileRecords)
                    {
                        if (tmpmb == null)
                        {
                            continue;
                        }
                        // The source file sits in the two-character key subfolder, and the copy
                        // lands flat in the target root under the new key.
                        var srcFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tmpmb.key.Substring(0, 2)), tmpmb.key);
                        var newPath = tmpmb.Path.Replace(item.Key, item.Value);
                        var mb = CreateMBFileRecordObject(tmpmb, newPath);
                        var dstFilePath = Path.Combine(_currentBackupPath, mb.key);
                        if (!File.Exists(dstFilePath))
                        {
                            if (targetMbFileRecords.Find(t => t.Path == mb.Path && t.Domain == mb.Domain) == null)
                            {
                                targetMbFileRecords.Add(mb);
                            }
                            int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                            if (ret != 0)
                            {
                                if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Same voicemail regrouping as in TransferLineAttachement: pulled out, sorted by Path,
            // hash refreshed, appended again.
            var voicemailRecords = targetMbFileRecords.FindAll(t => t.Domain == _lineDomainName
            && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();
            for (var i = 0; i < voicemailRecords.Count; i++)
            {
                targetMbFileRecords.Remove(voicemailRecords[i]);
            }
            //Update MBDB
            try
            {
                foreach (var tmpmb in voicemailRecords)
                {
                    var targChatDbFile = Path.Combine(_currentBackupPath, tmpmb.key);
                    if (File.Exists(targChatDbFile))
                    {
                        string dataHash = mbdb.UpdateMBDBContentFileInfo(targChatDbFile, tmpmb);
                        if (tmpmb.DataHash != dataHash)
                        {
                            tmpmb.DataHash = dataHash;
                        }
                    }
                    if (targetMbFileRecords.Find(t => t.key == tmpmb.key) == null)
                    {
                        targetMbFileRecords.Add(tmpmb);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
            // Runs after the voicemail step whether or not it threw.
            WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);
        }

        /// <summary>
        /// Transfer attachment for high to high version.
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            // Transfer when both backups are major 10 and above. Both sides are read from manifest
            // databases, files go between key subfolders, and new records are inserted with one
            // InsertManifestDB call at the end.
            var attList = _dataDal.lineAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge line copy attachement files");
            if (attList == null || attList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            var infoHelp = InfoHelpSingle.CreateInstence();
            // Existing target records of the exact domain, used only to skip paths already
            // registered.
            var targetMbFileRecords = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _lineDomainName);
            var saveDbMbFileRecords = new List<MBFileRecord>();
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            List<MBFileRecord> sourceMbFileRecords = null;
            sourceMbFileRecords = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _lineDomainName);
            if (sourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            foreach (var item in attList)
            {
                var currsourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _lineDomainName);
                if (currsourceMbFileRecords == null || currsourceMbFileRecords.Count == 0)
                {
                    continue;
                }
                //Copy attachment to dest path
                foreach (var tmpmb in currsourceMbFileRecords)
                {
                    if (tmpmb == null)
                    {
                        continue;
                    }
                    // Both sides use the subfolder layout, so the source key's first two
                    // characters and the new key's first two characters can differ, because the
                    // key is rebuilt from the rewritten path.
                    var srcFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tmpmb.key.Substring(0, 2)), tmpmb.key);
                    var newPath = tmpmb.Path.Replace(item.Key, item.Value);
                    var mb = CreateMBFileRecordObject(tmpmb, newPath);
                    var dstFilePath = Path.Combine(Path.Combine(_currentBackupPath, mb.key.Substring(0, 2)), mb.key);
                    if (!File.Exists(dstFilePath))
                    {
                        if (targetMbFileRecords.Find(t => t.Path == mb.Path && t.Domain == mb.Domain) == null)
                        {
                            saveDbMbFileRecords.Add(mb);
                        }
                        int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            try
            {
                // One insert covering every attachment map entry, skipped when nothing new was
                // found. An exception is logged and the method returns normally.
                if (saveDbMbFileRecords.Count > 0)
                {
                    _dataDal.InsertManifestDB(_currentBackupPath, saveDbMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// CopyAttachment From Hight To Hight
        /// </summary>
        private void CopyAttachmentHightToHight()
        {
            // Clone of attachments between two backups of major 10 and above. It finds the user ID
            // in each backup from the path of its user database record. With both IDs it copies
            // attachment and thumbnail records, renaming paths to the target ID. Without a target
            // ID it copies the matching records unchanged.
            LogMessager.WriteInfo("Start CopyAttachment line atta.");
            // Records whose domain contains the "line" substring, so the app's main and group
            // domains are both included.
            var targetMbFileRecords = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _lineLikeDomainName);
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            // Any record whose path holds one of the two user database names. The last match
            // supplies the ID here and in the source lookup below.
            var targUserFileRecords = targetMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            string targUserId = "";
            if (targUserFileRecords != null && targUserFileRecords.Count >= 1)
            {
                // The user ID is the fourth path segment. For example, "Library/Application
                // Support/PrivateStore/U1/Messages/Line.sqlite" splits on '/' into segments whose
                // index 3 is "U1". A path with fewer than four segments leaves the ID empty.
                string[] attArry = targUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });

                if (attArry.Length >= 4)
                {
                    targUserId = attArry[3];
                }
            }
            // With no target ID there is nothing to rename to, so this clone switches to copying
            // records unchanged, and the flag stays false until the next CloneAppDataToDataBase
            // resets it.
            if (string.IsNullOrEmpty(targUserId))
            {
                NeedReplace = false;
                LogMessager.WriteInfo("Target UserID Not Found.");
            }
            var saveDbMbFileRecords = new List<MBFileRecord>();
            var sourceMbFileRecords = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _lineLikeDomainName);
            // In rename mode only paths containing "Message Attachments" or "Message Thumbnails"
            // are candidates. In copy-as-is mode the whole like-domain source list is.
            var currsourceMbFileRecords = NeedReplace ? sourceMbFileRecords.
    FindAll(d => d.Path.Contains("Message Attachments") || d.Path.Contains("Message Thumbnails")) : sourceMbFileRecords;
            if (currsourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (currsourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            string sourceUserId = "";
            // The source ID is searched in the full source list, not the filtered one. Without it
            // the method returns in both modes, because every record test below starts with a
            // Contains check on it.
            var sourceUserFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            if (sourceUserFileRecords != null && sourceUserFileRecords.Count >= 1)
            {
                string[] attArry = sourceUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    sourceUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(sourceUserId))
            {
                LogMessager.WriteInfo("Source UserID Not Found.");
                return;
            }
            LogMessager.WriteInfo("Next foreach CurrsourceMbFileRecords");
            foreach (var tmpmb in currsourceMbFileRecords)
            {
                var srcFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tmpmb.key.Substring(0, 2)), tmpmb.key);
                //Replace sourceUserID in TargetmbFileRecord Path Items.
                int isMode = tmpmb.Mode & 61440;
                // A record is taken if its path holds the source user ID. In copy-as-is mode it is
                // also taken if its path ends in PrivateStore, Application Support or Documents,
                // or if its masked mode is not 32768.
                if (tmpmb.Path.Contains(sourceUserId) || (!NeedReplace && (tmpmb.Path.EndsWith("PrivateStore") ||
                    tmpmb.Path.EndsWith("Application Support") || tmpmb.Path.EndsWith("Documents") || isMode != 32768)))
                {
                    MBFileRecord tmpMbFile = null;
                    if (NeedReplace)
                    {
                        // Every occurrence of the source ID becomes the target ID, and
                        // CreateMBFileRecordObject builds a new record with a key derived from the
                        // rewritten path. For example, ".../PrivateStore/U1/Message Attachments/x"
                        // becomes ".../PrivateStore/U2/Message Attachments/x".
                        var newPath = tmpmb.Path.Replace(sourceUserId, targUserId);
                        tmpMbFile = CreateMBFileRecordObject(tmpmb, newPath);
                    }
                    else
                    {
                        // The source record object itself is reused, so its key and destination
                        // match the source. For a masked mode of 32768 in an encrypted backup, its
                        // fileByte is set to null before it is saved.
                        tmpMbFile = tmpmb;
                        if (isMode == 32768)
                        {
                            if (_isEncrypt)
                            {
                                tmpMbFile.fileByte = null;
                            }
                        }
                    }
                    var dstFilePath = Path.Combine(Path.Combine(_currentBackupPath, tmpMbFile.key.Substring(0, 2)), tmpMbFile.key);
                    // The copy happens only when the destination file is absent and no target
                    // record has the same Path and Domain. The record is queued before the copy
                    // and is kept whatever the copy returns, except when the no-space code ends
                    // the loop.
                    if (!File.Exists(dstFilePath)
                        && targetMbFileRecords.Find(t => t.Path == tmpMbFile.Path && t.Domain == tmpMbFile.Domain) == null)
                    {
                        saveDbMbFileRecords.Add(tmpMbFile);
                        //File not found.
                        int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            try
            {
                // Every queued record is inserted with one call. An empty list skips the call.
                if (saveDbMbFileRecords.Count > 0)
                {
                    _dataDal.InsertManifestDB(_currentBackupPath, saveDbMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment Heigh to Heigh failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// CopyAttachment From Low To Hight
        /// </summary>
        private void CopyAttachmentLowToHight()
        {
            // Clone from an older source (MBDB list, flat files) into a newer target (manifest
            // database, key subfolders). The rules are those of CopyAttachmentHightToHight, but
            // the source list comes from the MBDB and is filtered by domain substring.
            LogMessager.WriteInfo("Start CopyAttachment line Low to Heigh atta.");
            var targetMbFileRecords = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _lineLikeDomainName);
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            // An empty target list also stops this clone, so no attachment is copied into a target
            // with no records of the app.
            if (targetMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Target mbdb file is Zero.");
                return;
            }
            var targUserFileRecords = targetMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            string targUserId = "";
            // The target ID is taken only when exactly one user database record matches. Two or
            // more matches leave it empty and switch the clone to copy-as-is mode.
            if (targUserFileRecords != null && targUserFileRecords.Count == 1)
            {
                string[] attArry = targUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    targUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(targUserId))
            {
                NeedReplace = false;
                LogMessager.WriteInfo("Target UserID Not Found.");
            }
            var saveDbMbFileRecords = new List<MBFileRecord>();
            var sourceMbFileRecords = mbdb.ReadMBDB(_sourceBackupPath);
            // Keeps records whose Domain contains "line", the same reach as
            // CreateLikeManifestMBDBObject on the newer side.
            sourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Domain.Contains(_lineLikeDomainName));
            var currsourceMbFileRecords = NeedReplace ? sourceMbFileRecords.
    FindAll(d => d.Path.Contains("Message Attachments") || d.Path.Contains("Message Thumbnails")) : sourceMbFileRecords;
            if (currsourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (currsourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            string sourceUserId = "";
            var sourceUserFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            if (sourceUserFileRecords != null && sourceUserFileRecords.Count >= 1)
            {
                string[] attArry = sourceUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    sourceUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(sourceUserId))
            {
                LogMessager.WriteInfo("Source UserID Not Found.");
                return;
            }
            foreach (MBFileRecord tmpmb in currsourceMbFileRecords)
            {
                // Older source layout: the file is read flat as <source>/<key>, and it is written
                // below into the target's two-character subfolder.
                string srcFilePath = Path.Combine(_sourceBackupPath, tmpmb.key);
                //Replace sourceUserID in TargetmbFileRecord Path Items.
                int isMode = tmpmb.Mode & 61440;
                if (tmpmb.Path.Contains(sourceUserId) || (!NeedReplace && (tmpmb.Path.EndsWith("PrivateStore") ||
                    tmpmb.Path.EndsWith("Application Support") || tmpmb.Path.EndsWith("Documents") || isMode != 32768)))
                {
                    MBFileRecord tmpMbFile = null;
                    if (NeedReplace)
                    {
                        var newPath = tmpmb.Path.Replace(sourceUserId, targUserId);
                        tmpMbFile = CreateMBFileRecordObject(tmpmb, newPath);
                    }
                    else
                    {
                        tmpMbFile = tmpmb;
                        if (isMode == 32768)
                        {
                            if (_isEncrypt)
                            {
                                tmpMbFile.fileByte = null;
                            }
                        }
                    }
                    var dstFilePath = Path.Combine(Path.Combine(_currentBackupPath, tmpMbFile.key.Substring(0, 2)), tmpMbFile.key);
                    if (!File.Exists(dstFilePath))
                    {
                        // Here the existing-record check compares Path only, not Domain. The copy
                        // still runs when a record already exists, as long as the file is missing.
                        if (targetMbFileRecords.Find(t => t.Path == tmpMbFile.Path) == null)
                        {
                            saveDbMbFileRecords.Add(tmpMbFile);
                        }
                        //File not found.
                        int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                        if (ret != 0)
                        {
                            if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            try
            {
                if (saveDbMbFileRecords.Count > 0)
                {
                    _dataDal.InsertManifestDB(_currentBackupPath, saveDbMbFileRecords);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment Low to Heigh failed.Message:" + ex.ToString());
            }
        }
        
        /// <summary>
        /// CopyAttachment From Hight To Low
        /// </summary>
        private void CopyAttachmentHightToLow()
        {
            // Clone from a newer source (manifest database, key subfolders) into an older target
            // (MBDB list, flat files). Copied records are appended to the target's in-memory MBDB
            // list with refreshed hashes, and the list is written once at the end.
            LogMessager.WriteInfo("Start CopyAttachment line atta.");
            var targetMbFileRecords = mbdb.ReadMBDB(_currentBackupPath);
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            if (targetMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Target mbdb file is Zero.");
                return;
            }
            // Target records of the app-group domain only. Only these are searched for the user
            // database record.
            var targUserFileRecords = targetMbFileRecords.FindAll(p => p.Domain == _lineOtherDomainName
                || p.Domain == _lineOtherDomainName);
            if (targUserFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            var targetUserFile = targUserFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            string targUserId = "";
            // As in CopyAttachmentLowToHight, the target ID needs exactly one matching record,
            // while the source ID below accepts the last of any number.
            if (targetUserFile != null && targetUserFile.Count == 1)
            {
                string[] attArry = targetUserFile.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    targUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(targUserId))
            {
                NeedReplace = false;
                LogMessager.WriteInfo("Target UserID Not Found.");
            }
            var sourceMbFileRecords = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _lineLikeDomainName);
            var currsourceMbFileRecords = NeedReplace ? sourceMbFileRecords.
    FindAll(d => d.Path.Contains("Message Attachments") || d.Path.Contains("Message Thumbnails")) : sourceMbFileRecords;
            if (currsourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (currsourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            string sourceUserId = "";
            var sourceUserFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            if (sourceUserFileRecords != null && sourceUserFileRecords.Count >= 1)
            {
                string[] attArry = sourceUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    sourceUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(sourceUserId))
            {
                LogMessager.WriteInfo("Source UserID Not Found.");
                return;
            }
            try
            {
                LogMessager.WriteInfo("Next Foreach CurrsourceMbFileRecords");
                foreach (var tmpmb in currsourceMbFileRecords)
                {
                    // The source file sits in its key subfolder, and the destination is flat under
                    // the target root.
                    var srcFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tmpmb.key.Substring(0, 2)), tmpmb.key);
                    //Replace sourceUserID in TargetmbFileRecord Path Items.
                    int isMode = tmpmb.Mode & 61440;
                    if (tmpmb.Path.Contains(sourceUserId) || (!NeedReplace && (tmpmb.Path.EndsWith("PrivateStore") ||
                        tmpmb.Path.EndsWith("Application Support") || tmpmb.Path.EndsWith("Documents") || isMode != 32768)))
                    {
                        MBFileRecord tmpMbFile = null;
                        if (NeedReplace)
                        {
                            var newPath = tmpmb.Path.Replace(sourceUserId, targUserId);
                            tmpMbFile = CreateMBFileRecordObject(tmpmb, newPath);
                        }
                        else
                        {
                            tmpMbFile = tmpmb;
                            if (isMode == 32768)
                            {
                                if (_isEncrypt)
                                {
                                    tmpMbFile.fileByte = null;
                                }
                            }
                        }
                        var dstFilePath = Path.Combine(_currentBackupPath, tmpMbFile.key);
                        if (!File.Exists(dstFilePath))
                        {
                            //File not found.
                            int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                            if (ret != 0)
                            {
                                if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                                {
                                    break;
                                }
                                continue;
                            }
                            else
                            {
                                if (File.Exists(dstFilePath))
                                {
                                    // After a successful copy, the record's hash is recomputed
                                    // from the copied file, and the record is appended if no
                                    // target record has the same Path and Domain.
                                    string dataHash = mbdb.UpdateMBDBContentFileInfo(dstFilePath, tmpMbFile);
                                    if (tmpMbFile.DataHash != dataHash)
                                    {
                                        tmpMbFile.DataHash = dataHash;
                                    }
                                }
                                if (targetMbFileRecords.Find(t => t.Path == tmpMbFile.Path
                                && t.Domain == tmpMbFile.Domain) == null)
                                {
                                    targetMbFileRecords.Add(tmpMbFile);
                                }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("End Foreach CurrsourceMbFileRecords");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment Heigh to Low failed.Message:" + ex.ToString());
            }
            LogMessager.WriteInfo("Next WriteNewBackupItemMbdbFiles");
            // Writes the target MBDB even if the copy loop threw, so records gathered before the
            // exception are kept.
            WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);
        }

        /// <summary>
        /// CopyAttachment from Low To Low
        /// </summary>
        private void CopyAttachmentLowToLow()
        {
            // Clone when both backups are below major 10. Both sides are MBDB lists with flat
            // files. It follows CopyAttachmentHightToLow except that source paths are flat and the
            // existing-record check compares Path only.
            LogMessager.WriteInfo("Start CopyAttachment line atta.");
            var targetMbFileRecords = mbdb.ReadMBDB(_currentBackupPath);
            if (targetMbFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            if (targetMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Target mbdb file is Zero.");
                return;
            }
            var targUserFileRecords = targetMbFileRecords.FindAll(p => p.Domain == _lineOtherDomainName
                || p.Domain == _lineOtherDomainName);
            if (targUserFileRecords == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            var targetUserFile = targUserFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            string targUserId = "";
            if (targetUserFile != null && targetUserFile.Count == 1)
            {
                string[] attArry = targetUserFile.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    targUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(targUserId))
            {
                NeedReplace = false;
                LogMessager.WriteInfo("Target UserID Not Found.");
            }
            // The full source MBDB, narrowed to domains containing "line" before the attachment
            // filter and the user ID search.
            var sourceMbFileRecords = mbdb.ReadMBDB(_sourceBackupPath);
            sourceMbFileRecords = sourceMbFileRecords.FindAll(p => p.Domain.Contains(_lineLikeDomainName));
            var currsourceMbFileRecords = NeedReplace ? sourceMbFileRecords.
    FindAll(d => d.Path.Contains("Message Attachments") || d.Path.Contains("Message Thumbnails")) : sourceMbFileRecords;

            if (currsourceMbFileRecords == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (currsourceMbFileRecords.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            string sourceUserId = "";
            var sourceUserFileRecords = sourceMbFileRecords.FindAll(p => p.Path.Contains("Messages/Line.sqlite") ||
            p.Path.Contains("talk.sqlite"));
            if (sourceUserFileRecords != null && sourceUserFileRecords.Count >= 1)
            {
                string[] attArry = sourceUserFileRecords.LastOrDefault().Path.Split(new char[] { '/' });
                if (attArry.Length >= 4)
                {
                    sourceUserId = attArry[3];
                }
            }
            if (string.IsNullOrEmpty(sourceUserId))
            {
                LogMessager.WriteInfo("Source UserID Not Found.");
                return;
            }
            try
            {
                LogMessager.WriteInfo("Next foreach CurrsourceMbFileRecords 1294");
                foreach (var tmpmb in currsourceMbFileRecords)
                {
                    // Flat source path, and the destination below is flat too.
                    var srcFilePath = Path.Combine(_sourceBackupPath, tmpmb.key);
                    //Replace sourceUserID in TargetmbFileRecord Path Items.
                    int isMode = tmpmb.Mode & 61440;
                    if (tmpmb.Path.Contains(sourceUserId) || (!NeedReplace && (tmpmb.Path.EndsWith("PrivateStore") ||
                        tmpmb.Path.EndsWith("Application Support") || tmpmb.Path.EndsWith("Documents") || isMode != 32768)))
                    {
                        MBFileRecord tmpMbFile = null;
                        if (NeedReplace)
                        {
                            var newPath = tmpmb.Path.Replace(sourceUserId, targUserId);
                            tmpMbFile = CreateMBFileRecordObject(tmpmb, newPath);
                        }
                        else
                        {
                            tmpMbFile = tmpmb;
                            if (isMode == 32768)
                            {
                                if (_isEncrypt)
                                {
                                    tmpMbFile.fileByte = null;
                                }
                            }
                        }
                        var dstFilePath = Path.Combine(_currentBackupPath, tmpMbFile.key);
                        if (!File.Exists(dstFilePath))
                        {
                            //File not found.
                            int ret = Tools.TryCopyFile(srcFilePath, dstFilePath);
                            if (ret != 0)
                            {
                                if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                                {
                                    break;
                                }
                                continue;
                            }
                            else
                            {
                                if (File.Exists(dstFilePath))
                                {
                                    string dataHash = mbdb.UpdateMBDBContentFileInfo(dstFilePath, tmpMbFile);
                                    if (tmpMbFile.DataHash != dataHash)
                                    {
                                        tmpMbFile.DataHash = dataHash;
                                    }
                                }
                                // A record is appended only when no target record shares its Path,
                                // whatever its Domain.
                                if (targetMbFileRecords.Find(t => t.Path == tmpMbFile.Path) == null)
                                {
                                    targetMbFileRecords.Add(tmpMbFile);
                                }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("End foreach CurrsourceMbFileRecords 1367");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer line attachment Low to Low failed.Message:" + ex.ToString());
            }
            LogMessager.WriteInfo("Next WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);");
            // Always reached, so the target MBDB is rewritten even when no file was copied.
            WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);
            LogMessager.WriteInfo("End WriteNewBackupItemMbdbFiles(targetMbFileRecords, _currentBackupPath);");

        }

        /// <summary>
        /// Builds a record for a renamed path: every metadata field is taken from source, while the
        /// path text, its UTF-8 bytes, the length byte and the key are recomputed. Callers use the
        /// new key to place the copied file and to check for duplicates.
        /// </summary>
        private MBFileRecord CreateMBFileRecordObject(MBFileRecord source, string path)
        {
            var newMbFileRecord = new MBFileRecord();
            newMbFileRecord.Domain = source.Domain;
            newMbFileRecord.DomainBytes = source.DomainBytes;
            newMbFileRecord.DomainByte1 = source.DomainByte1;
            newMbFileRecord.Path = path;
            newMbFileRecord.PathBytes = Encoding.UTF8.GetBytes(path);
            // The (byte) cast keeps the low 8 bits of the UTF-8 length, so a 40-byte path stores
            // 40 while a 300-byte path stores 44.
            newMbFileRecord.PathByte1 = (byte)newMbFileRecord.PathBytes.Length;
            // The key input is Domain and Path joined by a hyphen. CreateManifestFileKey turns it
            // into the key, and it is lowercased because the two-character subfolder names are
            // taken from it.
            string fileShaName = string.Format("{0}-{1}", newMbFileRecord.Domain, newMbFileRecord.Path);
            newMbFileRecord.key = _dataDal.CreateManifestFileKey(fileShaName).ToLower();
            // The remaining fields are assigned from source as they are, so timestamps, owner,
            // mode, length and hash match the original record. DataHash is later replaced where a
            // caller recomputes it from the copied file.
            newMbFileRecord.AlwaysByte0 = source.AlwaysByte0;
            newMbFileRecord.AlwaysByte1 = source.AlwaysByte1;
            newMbFileRecord.AlwaysBytes = source.AlwaysBytes;
            newMbFileRecord.LinkByte0 = source.LinkByte0;
            newMbFileRecord.LinkByte1 = source.LinkByte1;
            newMbFileRecord.propertybyte = source.propertybyte;
            newMbFileRecord.Properties = source.Properties;
            newMbFileRecord.PropertyCount = source.PropertyCount;
            newMbFileRecord.aTimeSpan = source.aTimeSpan;
            newMbFileRecord.aTime = source.aTime;
            newMbFileRecord.bTimeSpan = source.bTimeSpan;
            newMbFileRecord.bTime = source.bTime;
            newMbFileRecord.cTimeSpan = source.cTimeSpan;
            newMbFileRecord.cTime = source.cTime;
            newMbFileRecord.UserId = source.UserId;
            newMbFileRecord.GroupId = source.GroupId;
            newMbFileRecord.Mode = source.Mode;
            newMbFileRecord.flag = source.flag;
            newMbFileRecord.flagbyte = source.flagbyte;
            newMbFileRecord.FileLength = source.FileLength;
            newMbFileRecord.inode = source.inode;
            newMbFileRecord.data = source.data;
            newMbFileRecord.dbyte = source.dbyte;
            newMbFileRecord.Encryption_Key = source.Encryption_Key;
            newMbFileRecord.DataHash = source.DataHash;
            return newMbFileRecord;
        }

        /// <summary>
        /// Recovery of deleted data is not done by this class. The override always reports false.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            return false;
        }
    }
}
