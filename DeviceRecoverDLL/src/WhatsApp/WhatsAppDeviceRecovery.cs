/*
 * Restores WhatsApp data from a source backup folder into a target backup folder, either by
 * merging or by cloning. Both public entry points have the data layer copy the database first.
 * They then copy attachment files along one of four paths, chosen by whether the source and target
 * iOS major versions are at least 10, and finish with UpdateManifest. Backups at version 10 or
 * above keep each file in a subfolder named by the first two characters of its key and get new
 * records through the data layer's manifest methods; older ones keep files at the root and have
 * their whole record list rewritten. The backup paths come only from the three-argument
 * constructor, and the shared data-layer object feeds every step.
 */
using iOSBackup.Manifest.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.WhatsApp
{
    /// <summary>
    /// Members such as _isEncrypt, mbdb, CheckDBIsOpen, UpdateManifestDBFile,
    /// WriteNewBackupItemMbdbFiles and GetUniquePath are used here without a declaration, so they
    /// come from the RecoveryDeviceBase chain.
    /// </summary>
    public class WhatsAppDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// Shared by every method: it supplies the attachment map whatsappAttaList, the database
        /// path and key name, the layout flag isOverTenVersion and all manifest reads and writes.
        /// </summary>
        SqliteDAO.DeviceData.WhatsAppDataDAL _dataDal;
        /// <summary>
        /// Source-side prefix: in the Copy methods every occurrence of this text in a record path
        /// is replaced by targetLineAttaParentDir, so "Library/Preferences/a.plist" becomes
        /// "Message/Preferences/a.plist".
        /// </summary>
        const string sourceLineAttaParentDir = "Library";
        /// <summary>
        /// Also accepted as a source path prefix, so records already under this folder are copied
        /// with their path unchanged.
        /// </summary>
        const string targetLineAttaParentDir = "Message";
        /// <summary>
        /// Compared with == against record domains, so only this exact domain matches in the
        /// Transfer methods; it is also the filter passed to CreateManifestMBDBObject.
        /// </summary>
        private const string _whatsappDomainName = "AppDomain-net.whatsapp.WhatsApp";
        /// <summary>
        /// Lower-case fragment: it is matched against Domain.ToLower() with Contains, so any domain
        /// holding "whatsapp" in any case qualifies; it is also passed to
        /// CreateLikeManifestMBDBObject.
        /// </summary>
        private const string _whatsappLikeDomainName = "whatsapp";
        /// <summary>
        /// Compared with the return value of Tools.TryCopyFile; on this value the copy loop that
        /// made the call stops, while other non-zero results only skip the record.
        /// </summary>
        private const int _copyDiskFull = -39;
        /// <summary>
        /// Both paths stay empty unless the three-argument constructor sets them, and
        /// MergeInsertDataToDataBase and CloneAppDataToDataBase return false while either is empty.
        /// </summary>
        string _sourceBackupPath = "";
        string _currentBackupPath = "";

        /// <summary>
        /// Leaves both backup paths empty, so an instance built this way can serve
        /// GetRecoverDeviceData and GetRecoverDeletedDeviceData, but its merge and clone return
        /// false at the path check.
        /// </summary>
        public WhatsAppDeviceRecovery(SqliteDAO.DeviceData.WhatsAppDataDAL dataDal)
        {
            this._dataDal = dataDal;
            // dataDal is dereferenced here, so it must not be null for this constructor.
            this._isEncrypt = _dataDal.GetBackupEnctyptionType();
        }

        /// <summary>
        /// Unlike the other constructor this one does not set _isEncrypt, and it does not
        /// dereference dataDal, so a null data layer only surfaces later through the null checks.
        /// </summary>
        public WhatsAppDeviceRecovery(SqliteDAO.DeviceData.WhatsAppDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            this._dataDal = dataDal;
            this._sourceBackupPath = sourceBackupPath;
            this._currentBackupPath = currentBackupPath;
        }


        /// <summary>
        /// 获取恢复的数据
        /// </summary>
        public List<SqliteDAO.Model.AppDataModel.ChatSessionModel> GetRecoverDeviceData()
        {
            // Returns null rather than an empty list when there is no data layer, so callers must
            // handle both null and empty.
            if (this._dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("WhatsAppDataDAL is null.");
                return null;
            }

            List<SqliteDAO.Model.AppDataModel.ChatSessionModel> resultL = new List<SqliteDAO.Model.AppDataModel.ChatSessionModel>();
            // A null item list gives an empty result, not null.
            if (_dataDal.AddWhatsAppItemList != null)
            {
                // A null IsSelected counts as not selected, and deleted sessions are excluded.
                List<SqliteDAO.Model.AppDataModel.ChatSessionModel> tmpList = this._dataDal.AddWhatsAppItemList.FindAll(n => (n.IsSelected ?? false) && !n.IsDeleteData);
                if (tmpList != null && tmpList.Count > 0)
                {
                    // Only the first match is returned: with three selected, non-deleted sessions
                    // the result holds just the first of them, in list order.
                    resultL.Add(tmpList[0]);
                }
            }
            return resultL;
        }

        /// <summary>
        /// 获取恢复的数据
        /// </summary>
        public List<SqliteDAO.Model.AppDataModel.ChatSessionModel> GetRecoverDeletedDeviceData()
        {
            // Same null handling as GetRecoverDeviceData: null for a missing data layer, an empty
            // list for a missing item list.
            if (this._dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("WhatsAppDataDAL is null.");
                return null;
            }

            List<SqliteDAO.Model.AppDataModel.ChatSessionModel> resultL = new List<SqliteDAO.Model.AppDataModel.ChatSessionModel>();
            if (_dataDal.AddWhatsAppItemList != null)
            {
                List<SqliteDAO.Model.AppDataModel.ChatSessionModel> tmpList = this._dataDal.AddWhatsAppItemList.FindAll(
                    delegate(SqliteDAO.Model.AppDataModel.ChatSessionModel n)
                    {
                        // The test is true only when IsSelected holds the value true and the
                        // session is marked deleted, the same as (n.IsSelected ?? false) &&
                        // n.IsDeleteData.
                        bool? isSelect = n.IsSelected;
                        bool isTrue = true;
                        return (isSelect.GetValueOrDefault() == isTrue && isSelect.HasValue && n.IsDeleteData);
                    }
                    );
                if (tmpList != null)
                {
                    // Every match is kept, in list order, unlike GetRecoverDeviceData, which keeps
                    // only the first.
                    foreach (SqliteDAO.Model.AppDataModel.ChatSessionModel json in tmpList)
                    {
                        resultL.Add(json);
                    }
                }
            }
            return resultL;
        }


        /// <summary>
        /// 合并恢复
        /// </summary>
        public override bool MergeInsertDataToDataBase()
        {
            // Order matters: version info is set on the data layer, the database is copied,
            // attachments are moved, and the manifests are refreshed last.
            if (this._dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("WhatsAppDataDAL is null.");
                return false;
            }
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Every version test below reads the source and target iOS versions from this helper.
            ToolsHelper.Tool.InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            // The source version reaches the data layer before CopyDataBase runs: taken directly
            // for the iCloud case, otherwise through GetSourceBackupInfo with the source backup
            // path.
            if (infoHelp.IsiCloud9Backup)
                _dataDal._sourceVersion = infoHelp.SourceiOSVersion;
            else
                _dataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion, _sourceBackupPath);

            // An exception from either step is logged and the merge stops there.
            try
            {
                _dataDal.CopyDataBase();
                // The high-to-high copy runs only when both backups use the newer layout. A
                // failure in it or in the database copy ends the merge before the transfer and
                // manifest update.
                if (infoHelp.SourceiOSVersion.Major >= 10 && infoHelp.TargetIOSVersion.Major >= 10)
                {
                    // In the both-newer case a merge therefore copies all WhatsApp media here and
                    // later also runs TransferAttachmentHightToHight for the mapped attachments.
                    // With source 12 and target 14, both run.
                    CopyAttachmentHightToHight();
                }
            }
            catch (Exception ex)
            {
                // Nothing further runs on this path: no attachment transfer and no manifest
                // update.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert whatsapp data Failed. Message:" + ex.ToString());
                return false;
            }

            // Transfers run only when the data layer holds mapped attachments; each map entry
            // pairs a path fragment in the source with its replacement in the target.
            if (_dataDal.whatsappAttaList != null && _dataDal.whatsappAttaList.Count > 0)
            {
                // The four version tests cover every combination, so exactly one transfer runs.
                // With source 9 and target 11, TransferAttachmentLowToHight is chosen.
                if (infoHelp.SourceiOSVersion.Major < 10 && infoHelp.TargetIOSVersion.Major < 10)
                {
                    TransferLineAttachement();
                }
                else if (infoHelp.SourceiOSVersion.Major >= 10 && infoHelp.TargetIOSVersion.Major < 10)
                {
                    TransferAttachmentHightToLow();
                }
                else if (infoHelp.SourceiOSVersion.Major < 10 && infoHelp.TargetIOSVersion.Major >= 10)
                {
                    TransferAttachmentLowToHight();
                }
                else if (infoHelp.SourceiOSVersion.Major >= 10 && infoHelp.TargetIOSVersion.Major >= 10)
                {
                    TransferAttachmentHightToHight();
                }
            }


            // Reached only after the copy went through, so the manifests describe the merged
            // database file.
            return UpdateManifest();
        }

        /// <summary>
        ///直接复制恢复
        /// </summary>
        public override bool CloneAppDataToDataBase()
        {
            // Clone differs from merge: it copies every WhatsApp media record instead of only the
            // mapped attachments, and only a failed database copy returns false before the
            // manifest step.
            if (this._dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("WhatsAppDataDAL is null.");
                return false;
            }
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // The source version is handed to the data layer the same way as in a merge, before
            // the database copy.
            ToolsHelper.Tool.InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();

            if (infoHelp.IsiCloud9Backup)
                _dataDal._sourceVersion = infoHelp.SourceiOSVersion;
            else
                _dataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion, _sourceBackupPath);


            try
            {
                _dataDal.CopyDataBase();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert whatsapp data Failed. Message:" + ex.ToString());
                return false;
            }

            // Exactly one copy path runs. A source at 10.3 with a target at 9.x gives majors 10
            // and 9, so CopyAttachmentHightToLow runs. Exceptions thrown by these calls outside
            // their own handlers are not caught in this method.
            if (infoHelp.SourceiOSVersion.Major < 10 && infoHelp.TargetIOSVersion.Major < 10)
            {
                CopyAttachmentLowToLow();
            }
            else if (infoHelp.SourceiOSVersion.Major >= 10 && infoHelp.TargetIOSVersion.Major < 10)
            {
                CopyAttachmentHightToLow();
            }
            else if (infoHelp.SourceiOSVersion.Major < 10 && infoHelp.TargetIOSVersion.Major >= 10)
            {
                CopyAttachmentLowToHight();
            }
            else if (infoHelp.SourceiOSVersion.Major >= 10 && infoHelp.TargetIOSVersion.Major >= 10)
            {
                CopyAttachmentHightToHight();
            }

            // Runs even when a copy path logged an error, so the manifests always describe the
            // database copied above.
            return UpdateManifest();
        }

        /// <summary>
        /// Places the data layer's database file into the target folder under its key name, then
        /// updates the source and target manifests in that order. Any exception gives false; an
        /// empty target path does nothing and gives true.
        /// </summary>
        private bool UpdateManifest()
        {
            ToolsHelper.Tool.InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();

            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string backupFilePathName = "";
                    string domainDir = "";

                    // The target layout follows the data layer's isOverTenVersion flag, while the
                    // source layout below follows the source iOS version. A key starting "ab"
                    // lands in <target>/ab/<key> for the newer layout and in <target>/<key> for
                    // the older one.
                    if (_dataDal.isOverTenVersion)
                    {
                        // dbKeyName needs at least two characters; a shorter key throws, and the
                        // catch below turns that into false.
                        string domainDirName = _dataDal.dbKeyName.Substring(0, 2);
                        domainDir = Path.Combine(_currentBackupPath, domainDirName);
                        backupFilePathName = Path.Combine(domainDir, _dataDal.dbKeyName);
                    }
                    else
                    {
                        domainDir = _currentBackupPath;
                        backupFilePathName = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }

                    // When the database file at dbPath is absent nothing is copied, but both
                    // manifests are still updated.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo f = new FileInfo(_dataDal.dbPath);
                        // FileInfo.CopyTo without an overwrite flag throws if the destination
                        // exists, so the copy runs only after the old file has been removed.
                        if (Tools.TryDeleteFile(backupFilePathName))
                            f.CopyTo(backupFilePathName);
                    }

                    //再更新原始备份目录相关manifest文件
                    string pathName = "";
                    // Same two-character subfolder rule, applied to the source folder according to
                    // the source version.
                    if (infoHelp.SourceiOSVersion.Major >= 10)
                    {
                        string sourceDomainDirName = _dataDal.dbKeyName.Substring(0, 2);
                        pathName = Path.Combine(_sourceBackupPath, sourceDomainDirName);
                    }
                    else
                    {
                        pathName = _sourceBackupPath;
                    }


                    // Receives the full source-side path of the database file before its manifest
                    // entry is rewritten.
                    CheckDBIsOpen(Path.Combine(pathName, _dataDal.dbKeyName));

                    if (infoHelp.SourceiOSVersion.Major >= 10)
                    {
                        long fileLength;
                        byte[] Encryption_Key = null;
                        // The file length and key come back through the out arguments and are
                        // passed straight to UpdateManifestDB for the source backup root; the null
                        // initial value is always replaced, since out arguments must be assigned.
                        UpdateManifestDBFile(pathName, _dataDal.dbKeyName, out fileLength, out Encryption_Key);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, fileLength, Encryption_Key);

                    }
                    else
                    {
                        // Older source layout: the record list in the source root is updated for
                        // the database key instead.
                        UpdateTargetBackupItemMBDBFile(pathName, _dataDal.dbKeyName);
                    }

                    //更新新备份目录的相关manifest文件
                    if (_dataDal.isOverTenVersion)
                    {
                        long fileLength;
                        byte[] Encryption_Key = null;
                        UpdateManifestDBFile(domainDir, _dataDal.dbKeyName, out fileLength, out Encryption_Key);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, fileLength, Encryption_Key);

                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(domainDir, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the file copy and from either manifest update all end here with
                // false.
                ToolsHelper.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merge transfer between two older-layout backups. For each attachment map entry it finds
        /// source records in the exact WhatsApp domain whose path contains the key, renames them
        /// with the value, and copies any missing file into the target root. It then adds new
        /// records and rewrites the target record list.
        /// </summary>
        private void TransferLineAttachement()
        {
            Dictionary<string, string> whatsappAttachmentList = _dataDal.whatsappAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferWhatsAppAttachement method.Merge WhatsApp copy attachement files");
            if (whatsappAttachmentList == null || whatsappAttachmentList.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both lists are read before either null check, so both reads happen even when the
            // first one fails.
            List<MBFileRecord> sourceMbobjects = mbdb.ReadMBDB(_sourceBackupPath);

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> targetMbobjects = mbdb.ReadMBDB(_currentBackupPath);

            if (sourceMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (targetMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            foreach (var item in whatsappAttachmentList)
            {
                // Contains is a substring match, so one map key can select several records, and a
                // record can be selected again by another key.
                List<MBFileRecord> items = sourceMbobjects.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _whatsappDomainName);
                if (items != null && items.Count != 0)
                {
                    foreach (MBFileRecord mbRecord in items)
                    {
                        if (mbRecord == null)
                            continue;

                        // In the older layout a file sits at the folder root under its key.
                        string sourceFile = Path.Combine(_sourceBackupPath, mbRecord.key);

                        // Replace changes every occurrence of the key in the path, not just the
                        // first.
                        string path = mbRecord.Path.Replace(item.Key, item.Value);
                        // With no template, the domain comes from the source record, and the key
                        // is recomputed from that domain and the new path.
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mbRecord, null, path);

                        string targetFile = Path.Combine(_currentBackupPath, tmbFileRecord.key);

                        // Existing target files are never overwritten, and records whose source
                        // file is absent are skipped without a new entry.
                        if (!File.Exists(targetFile) && File.Exists(sourceFile))
                        {
                            // Looked up before the copy so that only a path and domain pair new to
                            // the target gets a record after a successful copy.
                            MBFileRecord targetMbRecord = targetMbobjects.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                            // When TryCopyFile returns _copyDiskFull, only the inner loop
                            // over this attachment's records stops, and the outer loop goes on to
                            // the next attachment. A record is only added after a successful copy
                            // (result 0) and only when the target has no entry with the same path
                            // and domain.
                            int result = Tools.TryCopyFile(sourceFile, targetFile);
                            if (result == 0)
                            {
                                if (targetMbRecord == null)
                                {
                                    targetMbobjects.Add(tmbFileRecord);
                                }
                            }
                            else if (result == _copyDiskFull)
                                break;
                        }
                    }
                }
            }

            // Voicemail records in the WhatsApp domain are taken out and sorted by path with the
            // default string comparer.
            List<MBFileRecord> msgVoicemailItems = targetMbobjects.FindAll(t => t.Domain == _whatsappDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();

            // Removing them and re-adding them below moves all of them to the end of the list, in
            // sorted order.
            for (int i = 0; i < msgVoicemailItems.Count; i++)
            {
                targetMbobjects.Remove(msgVoicemailItems[i]);
            }

            try
            {
                foreach (MBFileRecord item in msgVoicemailItems)
                {
                    string targetFile = Path.Combine(_currentBackupPath, item.key);
                    if (File.Exists(targetFile))
                    {
                        // The stored hash is replaced only when the file's recomputed hash
                        // differs; records without a file keep their old hash.
                        string hash = mbdb.UpdateMBDBContentFileInfo(targetFile, item);

                        if (item.DataHash != hash)
                        {
                            item.DataHash = hash;
                        }
                    }

                    // The key check keeps a record from being added twice. If an exception stops
                    // this loop, the voicemail records not yet reached are left out of the list
                    // that is written.
                    if (targetMbobjects.Find(t => t.key == item.key) == null)
                    {
                        targetMbobjects.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer WhatsApp attachment failed.Message:" + e.ToString());
            }

            // The list is written even when nothing was copied or the voicemail step failed.
            WriteNewBackupItemMbdbFiles(targetMbobjects, _currentBackupPath);
        }

        /// <summary>
        /// Merge transfer from an older-layout source to a newer-layout target. Source records come
        /// from the source record list and target records from the target manifest for the exact
        /// WhatsApp domain. Files are copied into two-character subfolders and the new records are
        /// inserted into the target manifest.
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            Dictionary<string, string> whatsappAttachmentList = _dataDal.whatsappAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge WhatsApp copy attachement files");
            if (whatsappAttachmentList == null || whatsappAttachmentList.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<MBFileRecord> sourceMbobjects = null;
            List<MBFileRecord> targetMbobjects = null;
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                sourceMbobjects = mbdb.ReadMBDB(_sourceBackupPath);

                targetMbobjects = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _whatsappDomainName);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the transfer ends without copying anything.
                ToolsHelper.SysLog.LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }

            List<MBFileRecord> newMbFileRecordList = new List<MBFileRecord>();

            if (sourceMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            // An empty source list ends the transfer without copying.
            if (sourceMbobjects.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var item in whatsappAttachmentList)
            {
                List<MBFileRecord> items = sourceMbobjects.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _whatsappDomainName);
                if (items != null && items.Count != 0)
                {
                    foreach (MBFileRecord mbRecord in items)
                    {
                        if (mbRecord == null)
                            continue;

                        string sourceFile = Path.Combine(_sourceBackupPath, mbRecord.key);

                        string path = mbRecord.Path.Replace(item.Key, item.Value);
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mbRecord, null, path);

                        // Newer target layout: a key "3f9a…" is stored at <target>/3f/3f9a….
                        string targetFile = Path.Combine(Path.Combine(_currentBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);
                        if (!File.Exists(targetFile) && File.Exists(sourceFile))
                        {
                            MBFileRecord targetMbRecord = targetMbobjects.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);
                            int result = Tools.TryCopyFile(sourceFile, targetFile);
                            if (result == 0)
                            {
                                if (targetMbRecord == null)
                                {
                                    // Besides the path and domain check against the target, the
                                    // new list is searched by key, so a record selected by two map
                                    // keys is added once.
                                    if (newMbFileRecordList.Find(mbob => mbob.key == tmbFileRecord.key) == null)
                                    {
                                        newMbFileRecordList.Add(tmbFileRecord);
                                    }
                                }
                            }
                            else if (result == _copyDiskFull)
                                break;
                        }
                    }

                    try
                    {
                        // Called once for every map entry that matched, each time with the whole
                        // list collected so far, so earlier records are passed again in later
                        // calls. It also runs after the inner loop stopped on the copy result
                        // above.
                        _dataDal.InsertManifestDB(_currentBackupPath, newMbFileRecordList);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer WhatsApp attachment failed.Message:" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Merge transfer from a newer-layout source to an older-layout target. Source records come
        /// from the source manifest for the exact WhatsApp domain and files are read from
        /// two-character subfolders. They are written to the target root, and the target record
        /// list is updated and rewritten as in TransferLineAttachement.
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            Dictionary<string, string> whatsappAttachmentList = _dataDal.whatsappAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge WhatsApp copy attachement files");
            if (whatsappAttachmentList == null || whatsappAttachmentList.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The target list is read first, and a failed read ends the transfer before the source
            // manifest is queried.
            List<MBFileRecord> targetMbobjects = mbdb.ReadMBDB(_currentBackupPath);

            if (targetMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbobjects = null;
            sourceMbobjects = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _whatsappDomainName);

            if (sourceMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbobjects.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            if (sourceMbobjects != null && sourceMbobjects.Count > 0)
            {
                foreach (var item in whatsappAttachmentList)
                {
                    List<MBFileRecord> items = sourceMbobjects.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _whatsappDomainName);
                    if (items != null && items.Count != 0)
                    {
                        foreach (MBFileRecord mbRecord in items)
                        {
                            if (mbRecord == null)
                                continue;

                            // Newer source layout: the file is read from the subfolder named by
                            // the first two characters of the source key.
                            string sourceFile = Path.Combine(Path.Combine(_sourceBackupPath, mbRecord.key.Substring(0, 2)), mbRecord.key);

                            string path = mbRecord.Path.Replace(item.Key, item.Value);
                            MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mbRecord, null, path);

                            // Older target layout: the file goes to the root, named by the key
                            // recomputed for the new path.
                            string targetFile = Path.Combine(_currentBackupPath, tmbFileRecord.key);

                            if (!File.Exists(targetFile) && File.Exists(sourceFile))
                            {
                                MBFileRecord targetMbRecord = targetMbobjects.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                                int result = Tools.TryCopyFile(sourceFile, targetFile);
                                if (result == 0)
                                {
                                    if (targetMbRecord == null)
                                    {
                                        targetMbobjects.Add(tmbFileRecord);
                                    }
                                }
                                else if (result == _copyDiskFull)
                                    break;
                            }
                        }
                    }
                }
            }

            // Voicemail records are moved to the end in path order and their hashes refreshed,
            // exactly as in TransferLineAttachement.
            List<MBFileRecord> msgVoicemailItems = targetMbobjects.FindAll(t => t.Domain == _whatsappDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();

            for (int i = 0; i < msgVoicemailItems.Count; i++)
            {
                targetMbobjects.Remove(msgVoicemailItems[i]);
            }

            try
            {
                foreach (MBFileRecord item in msgVoicemailItems)
                {
                    string targetFile = Path.Combine(_currentBackupPath, item.key);
                    if (File.Exists(targetFile))
                    {
                        string hash = mbdb.UpdateMBDBContentFileInfo(targetFile, item);

                        if (item.DataHash != hash)
                        {
                            item.DataHash = hash;
                        }
                    }

                    if (targetMbobjects.Find(t => t.key == item.key) == null)
                    {
                        targetMbobjects.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer WhatsApp attachment failed.Message:" + e.ToString());
            }

            // Written whether or not anything was copied.
            WriteNewBackupItemMbdbFiles(targetMbobjects, _currentBackupPath);
        }

        /// <summary>
        /// Merge transfer between two newer-layout backups. Both record sets come from the
        /// manifests for the exact WhatsApp domain, files are copied between two-character
        /// subfolders, and all new records are inserted in one call at the end.
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            Dictionary<string, string> whatsappAttachmentList = _dataDal.whatsappAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge WhatsApp copy attachement files");
            if (whatsappAttachmentList == null || whatsappAttachmentList.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }


            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // The target manifest is queried before the source manifest, and a null result from
            // either ends the transfer.
            List<MBFileRecord> targetMbobjects = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _whatsappDomainName);

            List<MBFileRecord> newMbFileRecordList = new List<MBFileRecord>();

            if (targetMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbobjects = null;
            sourceMbobjects = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _whatsappDomainName);

            if (sourceMbobjects == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbobjects.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var item in whatsappAttachmentList)
            {
                List<MBFileRecord> items = sourceMbobjects.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _whatsappDomainName);
                if (items != null && items.Count != 0)
                {
                    foreach (MBFileRecord mbRecord in items)
                    {
                        if (mbRecord == null)
                            continue;

                        // Both sides use the two-character subfolder layout, for the source key
                        // here and for the recomputed target key below.
                        string sourceFile = Path.Combine(Path.Combine(_sourceBackupPath, mbRecord.key.Substring(0, 2)), mbRecord.key);

                        string path = mbRecord.Path.Replace(item.Key, item.Value);
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mbRecord, null, path);

                        string targetFile = Path.Combine(Path.Combine(_currentBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);

                        if (!File.Exists(targetFile) && File.Exists(sourceFile))
                        {
                            MBFileRecord targetMbRecord = targetMbobjects.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                            int result = Tools.TryCopyFile(sourceFile, targetFile);
                            if (result == 0)
                            {
                                if (targetMbRecord == null)
                                {
                                    // Added only when the copy succeeded and the target manifest
                                    // had no entry with this path and domain.
                                    newMbFileRecordList.Add(tmbFileRecord);
                                }
                            }
                            else if (result == _copyDiskFull)
                                break;
                        }
                    }
                }
            }

            try
            {
                // The insert is skipped when nothing new was copied, and its errors are only
                // logged.
                if (newMbFileRecordList.Count > 0)
                    _dataDal.InsertManifestDB(_currentBackupPath, newMbFileRecordList);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer WhatsApp attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Clone copy between two older-layout backups. Every source record in a domain containing
        /// "whatsapp" whose path starts with Media, Library or Message is renamed from Library to
        /// Message, given the target's domain where one is found, copied to the target root, and
        /// added to the target record list, which is then rewritten.
        /// </summary>
        private void CopyAttachmentLowToLow()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start LowtoLow CopyAttachment whatsapp atta.");

            List<MBFileRecord> targetMbfilerecordlist = mbdb.ReadMBDB(_currentBackupPath);

            if (targetMbfilerecordlist == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            // This is searched across all domains; only its first entry is used, as the domain
            // template.
            List<MBFileRecord> targetWhatsAppfilerecordlist = targetMbfilerecordlist.FindAll(w => w.Path.Contains("Media"));

            // Each qualifying record is copied, whether or not it appears in the attachment map.
            List<MBFileRecord> sourceMbs = mbdb.ReadMBDB(_sourceBackupPath).FindAll(w => w.Domain.ToLower().Contains(_whatsappLikeDomainName) && (w.Path.StartsWith("Media") || w.Path.StartsWith(sourceLineAttaParentDir) || w.Path.StartsWith(targetLineAttaParentDir)));

            if (sourceMbs == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbs.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file Count is Zero.");
                return;
            }

            // With no target record containing "Media" the template is null and each copy keeps
            // its source domain. With a template in domain D, every copy takes domain D and gets
            // its key recomputed from "D-" plus the new path.
            MBFileRecord sourceMbFileRecordKeyTemplet = targetWhatsAppfilerecordlist != null ? targetWhatsAppfilerecordlist.FirstOrDefault() : null;

            try
            {
                foreach (MBFileRecord item in sourceMbs)
                {
                    string sourceitemfileName = Path.Combine(_sourceBackupPath, item.key);

                    // "Library/Preferences/a.plist" becomes "Message/Preferences/a.plist"; paths
                    // already under Media or Message are unchanged.
                    string destItemFileName = item.Path.Replace(sourceLineAttaParentDir, targetLineAttaParentDir);

                    MBFileRecord tmbFileRecord = CreateMBFileRecordObject(item, sourceMbFileRecordKeyTemplet, destItemFileName);


                    // The target file goes directly into the backup root, as this branch writes
                    // the older record list.
                    string targetFileName = Path.Combine(_currentBackupPath, tmbFileRecord.key);

                    if (!File.Exists(targetFileName) && File.Exists(sourceitemfileName))
                    {
                        MBFileRecord targetMbRecord = targetMbfilerecordlist.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                        // Here the copy result stops the whole loop, since there is only one loop
                        // over the records.
                        int result = Tools.TryCopyFile(sourceitemfileName, targetFileName);
                        if (result == 0)
                        {
                            if (targetMbRecord == null)
                            {
                                targetMbfilerecordlist.Add(tmbFileRecord);
                            }
                        }
                        else if (result == _copyDiskFull)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }

            // The list is written even after an exception in the loop, including the records added
            // before it.
            WriteNewBackupItemMbdbFiles(targetMbfilerecordlist, _currentBackupPath);
        }

        /// <summary>
        /// Clone copy from a newer-layout source to an older-layout target: source records come
        /// from the data layer's lookup of domains containing "whatsapp", files are read from
        /// two-character subfolders and written to the target root, and the target record list is
        /// rewritten.
        /// </summary>
        private void CopyAttachmentHightToLow()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start HightToLow CopyAttachment whatsapp atta.");

            List<MBFileRecord> targetMbfilerecordlist = mbdb.ReadMBDB(_currentBackupPath);

            if (targetMbfilerecordlist == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> targetWhatsAppfilerecordlist = targetMbfilerecordlist.FindAll(w => w.Path.Contains("Media"));

            // Only records whose path starts with Media, Library or Message are copied.
            List<MBFileRecord> sourceMbs = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _whatsappLikeDomainName).FindAll(w => w.Path.StartsWith("Media") || w.Path.StartsWith(sourceLineAttaParentDir) || w.Path.StartsWith(targetLineAttaParentDir));

            if (sourceMbs == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbs.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            MBFileRecord sourceMbFileRecordKeyTemplet = targetWhatsAppfilerecordlist != null ? targetWhatsAppfilerecordlist.FirstOrDefault() : null;

            try
            {
                foreach (MBFileRecord item in sourceMbs)
                {
                    // The source file sits in the subfolder named by the first two characters of
                    // its key.
                    string sourceitemfileName = Path.Combine(Path.Combine(_sourceBackupPath, item.key.Substring(0, 2)), item.key);

                    string destItemFileName = item.Path.Replace(sourceLineAttaParentDir, targetLineAttaParentDir);

                    MBFileRecord tmbFileRecord = CreateMBFileRecordObject(item, sourceMbFileRecordKeyTemplet, destItemFileName);


                    // The target file goes to the root under the key recomputed from the template
                    // domain and the renamed path.
                    string targetFileName = Path.Combine(_currentBackupPath, tmbFileRecord.key);

                    if (!File.Exists(targetFileName) && File.Exists(sourceitemfileName))
                    {
                        MBFileRecord targetMbRecord = targetMbfilerecordlist.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                        int result = Tools.TryCopyFile(sourceitemfileName, targetFileName);
                        if (result == 0)
                        {
                            if (targetMbRecord == null)
                            {
                                targetMbfilerecordlist.Add(tmbFileRecord);
                            }
                        }
                        else if (result == _copyDiskFull)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }



            WriteNewBackupItemMbdbFiles(targetMbfilerecordlist, _currentBackupPath);
        }

        /// <summary>
        /// Clone copy from an older-layout source to a newer-layout target. Copied files go into
        /// two-character subfolders, and the new records are inserted into the target manifest in
        /// one call. Exceptions in the copy loop are not caught here.
        /// </summary>
        private void CopyAttachmentLowToHight()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start CopyAttachment whatsapp atta.");

            // This target list holds only entries in domains containing "whatsapp" whose path
            // contains "Media"; it serves both as the template source and as the set checked for
            // existing entries.
            List<MBFileRecord> targetMbfilerecordlist = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _whatsappLikeDomainName).FindAll(w => w.Path.Contains("Media"));

            List<MBFileRecord> newMbfiles = new List<MBFileRecord>();

            List<MBFileRecord> sourceMbs = mbdb.ReadMBDB(_sourceBackupPath).FindAll(w => w.Domain.ToLower().Contains(_whatsappLikeDomainName) && (w.Path.StartsWith("Media") || w.Path.StartsWith(sourceLineAttaParentDir) || w.Path.StartsWith(targetLineAttaParentDir)));

            if (sourceMbs == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbs.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            // When the filtered target list is empty the template is null, and copies keep their
            // source domain.
            MBFileRecord sourceMbFileRecordKeyTemplet = targetMbfilerecordlist.FirstOrDefault();


            foreach (MBFileRecord item in sourceMbs)
            {
                string sourceitemfileName = Path.Combine(_sourceBackupPath, item.key);

                string destItemFileName = item.Path.Replace(sourceLineAttaParentDir, targetLineAttaParentDir);


                MBFileRecord tmbFileRecord = CreateMBFileRecordObject(item, sourceMbFileRecordKeyTemplet, destItemFileName);


                string targetFileName = Path.Combine(Path.Combine(_currentBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);

                if (!File.Exists(targetFileName) && File.Exists(sourceitemfileName))
                {
                    // Only the filtered target list is searched, so an existing entry whose path
                    // lacks "Media" is not seen here.
                    MBFileRecord targetMbRecord = targetMbfilerecordlist.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                    int result = Tools.TryCopyFile(sourceitemfileName, targetFileName);
                    if (result == 0)
                    {
                        if (targetMbRecord == null)
                        {
                            newMbfiles.Add(tmbFileRecord);
                        }
                    }
                    else if (result == _copyDiskFull)
                        break;
                }
            }

            try
            {
                if (newMbfiles.Count > 0)
                    _dataDal.InsertManifestDB(_currentBackupPath, newMbfiles);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Clone copy between two newer-layout backups, also run by a merge. Besides copying files,
        /// it numbers each new record's inode upward from the target's largest Media inode. It adds
        /// placeholder records for source entries without a file and for extra paths produced by
        /// GetUniquePath, and then inserts all of them in one call.
        /// </summary>
        private void CopyAttachmentHightToHight()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start CopyAttachment whatsapp atta.");

            List<MBFileRecord> targetMbfilerecordlist = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _whatsappLikeDomainName).FindAll(w => w.Path.Contains("Media"));

            List<MBFileRecord> newMbfiles = new List<MBFileRecord>();

            // Source records come from domains containing "whatsapp" with paths starting with
            // Media, Library or Message.
            List<MBFileRecord> sourceMbs = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _whatsappLikeDomainName).FindAll(w => w.Path.StartsWith("Media") || w.Path.StartsWith(sourceLineAttaParentDir) || w.Path.StartsWith(targetLineAttaParentDir));
            if (sourceMbs == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceMbs.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            // The first target Media entry supplies the domain for every copy; with none, copies
            // keep their source domain.
            MBFileRecord sourceMbFileRecordKeyTemplet = targetMbfilerecordlist.FirstOrDefault();

            // With no existing target record whose path contains "Media" the count starts at
            // zero. New records then take inode values above every inode already in that list.
            ulong maxInodr = targetMbfilerecordlist.Select(p => p.inode).DefaultIfEmpty().Max();
            foreach (MBFileRecord item in sourceMbs)
            {
                string sourceitemfileName = Path.Combine(Path.Combine(_sourceBackupPath, item.key.Substring(0, 2)), item.key);

                string destItemFileName = item.Path.Replace(sourceLineAttaParentDir, targetLineAttaParentDir);


                MBFileRecord tmbFileRecord = CreateMBFileRecordObject(item, sourceMbFileRecordKeyTemplet, destItemFileName);


                string targetFileName = Path.Combine(Path.Combine(_currentBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);


                // Existing target files are never overwritten or re-recorded.
                if (!File.Exists(targetFileName))
                {
                    // Work goes on when the source file exists, or when the target has no entry
                    // with this path in any domain, so a new path is handled even without a source
                    // file.
                    if (File.Exists(sourceitemfileName) || targetMbfilerecordlist.Find(t => t.Path == tmbFileRecord.Path) == null)
                    {
                        // These two preference paths, after the Library to Message rename, are
                        // never copied or recorded;
                        // "Library/Preferences/net.whatsapp.WhatsApp.plist" becomes the second one
                        // and is skipped.
                        if (tmbFileRecord.Path != "Message/Preferences/group.net.whatsapp.WhatsApp.shared.plist" &&
                            tmbFileRecord.Path != "Message/Preferences/net.whatsapp.WhatsApp.plist")
                        {
                            MBFileRecord targetMbRecord = targetMbfilerecordlist.Find(t => t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain);

                            int result = Tools.TryCopyFile(sourceitemfileName, targetFileName);
                            if (result == 0)
                            {
                                if (targetMbRecord == null)
                                {
                                    // Pre-increment: with a target maximum of 40 the first new
                                    // record gets inode 41 and the next 42.
                                    tmbFileRecord.inode = ++maxInodr;
                                    newMbfiles.Add(tmbFileRecord);
                                }
                            }
                            else if (result == _copyDiskFull)
                                break;

                            // A source entry without a file and without a matching target entry
                            // gets a zero-length placeholder in the shared group domain, numbered
                            // from the same inode counter.
                            if (!File.Exists(sourceitemfileName) && targetMbRecord == null)
                            {
                                MBFileRecord targetRealMbfile = new MBFileRecord();
                                targetRealMbfile.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                                targetRealMbfile.FileLength = 0;
                                targetRealMbfile.UserId = 501;
                                targetRealMbfile.GroupId = 501;
                                targetRealMbfile.Path = destItemFileName;
                                targetRealMbfile.ProtectionClass = 0;
                                targetRealMbfile.Mode = 16877;
                                targetRealMbfile.inode = ++maxInodr;
                                targetRealMbfile.flag = 0;
                                // The key is built from "domain-path" and lower-cased, the same
                                // way as in CreateMBFileRecordObject.
                                string inputKeys = string.Format("{0}-{1}", targetRealMbfile.Domain, targetRealMbfile.Path);
                                targetRealMbfile.key = _dataDal.CreateManifestFileKey(inputKeys).ToLower();
                                newMbfiles.Add(targetRealMbfile);
                            }
                        }
                    }
                }
            }

            try
            {
                if (newMbfiles.Count > 0)
                {
                    // These paths are compared below with what GetUniquePath collects, to find
                    // paths that have no new record.
                    List<string> missedNewMbfiles = newMbfiles.Select(p => p.Path).ToList();

                    List<string> attemplteNewMbfiles = new List<string>();
                    foreach (string item in missedNewMbfiles)
                    {
                        GetUniquePath(attemplteNewMbfiles, item);
                    }

                    // The extra placeholders are made only when GetUniquePath yielded at least as
                    // many paths as there are new records.
                    if (missedNewMbfiles.Count <= attemplteNewMbfiles.Count)
                    {
                        // Every record in newMbfiles took its inode from maxInodr, so this maximum
                        // equals maxInodr and the numbering continues without gaps or repeats.
                        ulong maxInodrr = newMbfiles.Max(p => p.inode);
                        foreach (string item in attemplteNewMbfiles)
                        {
                            if (!missedNewMbfiles.Contains(item))
                            {
                                ToolsHelper.SysLog.LogMessager.WriteDebug("Missed Path:" + item);
                                // A path the target already holds in the shared group domain gets
                                // no second record.
                                if (targetMbfilerecordlist.Any(p => p.Path == item && p.Domain == "AppDomainGroup-group.net.whatsapp.WhatsApp.shared"))
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteDebug("But Target Already Contains Path:" + item);
                                }
                                else
                                {
                                    MBFileRecord targetRealMbfile = new MBFileRecord();
                                    targetRealMbfile.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                                    targetRealMbfile.FileLength = 0;
                                    targetRealMbfile.UserId = 501;
                                    targetRealMbfile.GroupId = 501;
                                    targetRealMbfile.Path = item;
                                    targetRealMbfile.ProtectionClass = 0;
                                    targetRealMbfile.Mode = 16877;
                                    targetRealMbfile.inode = ++maxInodrr;
                                    targetRealMbfile.flag = 0;
                                    string inputKeys = string.Format("{0}-{1}", targetRealMbfile.Domain, targetRealMbfile.Path);
                                    targetRealMbfile.key = _dataDal.CreateManifestFileKey(inputKeys).ToLower();
                                    newMbfiles.Add(targetRealMbfile);
                                }
                            }
                        }
                    }
                    // A single insert covers copied records and placeholders alike; any failure is
                    // only logged.
                    _dataDal.InsertManifestDB(_currentBackupPath, newMbfiles);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
        }

        //copy MBFileRecordObject expect for target path
        private MBFileRecord CreateMBFileRecordObject(MBFileRecord source, MBFileRecord target, string path)
        {
            MBFileRecord tmbFileRecord = new MBFileRecord();

            if (target != null)
            {
                tmbFileRecord.Domain = target.Domain;
                tmbFileRecord.DomainBytes = target.DomainBytes;
                tmbFileRecord.DomainByte1 = target.DomainByte1;
            }
            else
            {
                tmbFileRecord.Domain = source.Domain;
                tmbFileRecord.DomainBytes = source.DomainBytes;
                tmbFileRecord.DomainByte1 = source.DomainByte1;
            }

            tmbFileRecord.Path = path;
            tmbFileRecord.PathBytes = Encoding.UTF8.GetBytes(path);
            // The length is cast to a byte, so a UTF-8 path of 300 bytes stores 44.
            tmbFileRecord.PathByte1 = (byte)tmbFileRecord.PathBytes.Length;

            // For domain "D" and path "Media/a" the key input is "D-Media/a", and the result is
            // lower-cased so keys compare consistently with the ones built elsewhere in this
            // class.
            string inputKey = string.Format("{0}-{1}", tmbFileRecord.Domain, tmbFileRecord.Path);
            tmbFileRecord.key = _dataDal.CreateManifestFileKey(inputKey).ToLower();

            tmbFileRecord.AlwaysByte0 = source.AlwaysByte0;
            tmbFileRecord.AlwaysByte1 = source.AlwaysByte1;
            tmbFileRecord.AlwaysBytes = source.AlwaysBytes;

            tmbFileRecord.LinkByte0 = source.LinkByte0;
            tmbFileRecord.LinkByte1 = source.LinkByte1;

            tmbFileRecord.propertybyte = source.propertybyte;
            tmbFileRecord.Properties = source.Properties;
            tmbFileRecord.PropertyCount = source.PropertyCount;

            tmbFileRecord.aTimeSpan = source.aTimeSpan;
            tmbFileRecord.aTime = source.aTime;

            tmbFileRecord.bTimeSpan = source.bTimeSpan;
            tmbFileRecord.bTime = source.bTime;

            tmbFileRecord.cTimeSpan = source.cTimeSpan;
            tmbFileRecord.cTime = source.cTime;

            tmbFileRecord.UserId = source.UserId;
            tmbFileRecord.GroupId = source.GroupId;
            tmbFileRecord.Mode = source.Mode;

            tmbFileRecord.flag = source.flag;
            tmbFileRecord.FileLength = source.FileLength;

            // The source inode is kept; only CopyAttachmentHightToHight replaces it with a fresh
            // number.
            tmbFileRecord.inode = source.inode;

            tmbFileRecord.data = source.data;
            tmbFileRecord.dbyte = source.dbyte;

            tmbFileRecord.Encryption_Key = source.Encryption_Key;
            tmbFileRecord.DataHash = source.DataHash;

            return tmbFileRecord;
        }

        /// <summary>
        /// Does nothing and always reports false.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            return false;
        }
    }
}
