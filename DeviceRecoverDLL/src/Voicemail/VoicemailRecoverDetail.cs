/*
 * Copies voicemail data from a source iPhone backup into a target backup after VoiceMailDataDAL
 * has merged or cloned the voicemail database tables. StartMergeData and StartCloneData run the
 * table step first. They then pick one of four attachment transfers, based on whether the source
 * and target iOS major versions are below 10 or at least 10. Last, they copy the rebuilt database
 * into the target and update its manifest entries. Pre-10 backups keep files flat and list them in
 * an mbdb record list that is rewritten whole; 10+ backups keep files in two-character subfolders
 * and get new rows through the DAL's manifest methods. Settings come from the InfoHelpSingle
 * singleton, and the DAL's map of old to new path fragments drives every transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using iOSBackup.Manifest.Model;
using SqliteDAO.DataBaseHelper;
using SqliteDAO.Model;
using ToolsHelper.Tool;
using SqliteDAO.DeviceData;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.BackupTools;
using BackupTools = ToolsHelper.BackupTools;
using System.Data.SQLite;

namespace DeviceRecoverDLL.RecoveryDevice.Voicemail
{
    /// <summary>
    /// Implements IRecoverDetail for voicemail and relies on inherited RecoveryDeviceBase helpers
    /// for source file paths, database checks and mbdb or manifest writing.
    /// </summary>
    public class VoicemailRecoverDetail: RecoveryDeviceBase,IRecoverDetail
    {
        /// <summary>
        /// Backup domain that every voicemail record lookup and filter below compares against with
        /// exact string equality.
        /// </summary>
        const string _voiceMailDomainName = "HomeDomain";
        /// <summary>
        /// Holds the working database (dbPath, dbKeyName), the attachment map voiceMailAttaList and
        /// the manifest helpers; every method here reads it, so a null value makes both Start
        /// methods return false at once.
        /// </summary>
        VoiceMailDataDAL _recoverDataDal;

        public VoicemailRecoverDetail(VoiceMailDataDAL recoverDataDal) 
        {
            this._recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// Used for incremental runs: stores the backup info in the inherited _backupInfo and sets
        /// _isIncrease, neither of which this class reads itself.
        /// </summary>
        public VoicemailRecoverDetail(VoiceMailDataDAL recoverDataDal, IncreaseBackupInfo backupInfo)
        {
            this._recoverDataDal = recoverDataDal;
            _backupInfo = backupInfo;
            _isIncrease = true;
        }

        /// <summary>
        /// Returns false when the DAL is missing, either backup path is empty, or the table merge
        /// throws. After a successful merge, errors that the transfer and manifest methods catch
        /// are only logged, and true is still returned.
        /// </summary>
        public bool StartMergeData()
        {
            if (this._recoverDataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return false;
            }

            InfoHelpSingle infoHelpSigle = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelpSigle.SourceBackupPath) || string.IsNullOrEmpty(infoHelpSigle.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // For iCloud-sourced backups the DAL only gets the source version and does not read
            // source backup info; otherwise a source flagged encrypted passes
            // SourceBackupEncrypted in place of SourceBackupPath.
            if (infoHelpSigle.IsiCloud9Backup == false)
            {
                this._recoverDataDal.GetSourceBackupInfo(infoHelpSigle.SourceiOSVersion, infoHelpSigle.IsSourceBackupEncrypted ? infoHelpSigle.SourceBackupEncrypted : infoHelpSigle.SourceBackupPath);
            }
            else
            {
                this._recoverDataDal._sourceVersion = infoHelpSigle.SourceiOSVersion;
            }

            // If the merge fails, the error is logged and false returned before attachments are
            // transferred or the index updated.
            try
            {
                LogMessager.WriteInfo("----Step----:Merge VoiceMailData start");
                this._recoverDataDal.MergeDadaBaseTables();
                LogMessager.WriteInfo("----Step----:Merge VoiceMailData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + ex.ToString());
                return false;
            }

            // The four branches cover every pairing of source and target majors split at 10, so
            // exactly one transfer runs; for example, source 9 with target 12 picks
            // TransferAttachmentLowToHight. Each transfer method repeats the empty-map check
            // itself.
            if (infoHelpSigle.SourceiOSVersion.Major < 10 && infoHelpSigle.TargetIOSVersion.Major < 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferVoiceMailAttachement();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major >= 10 && infoHelpSigle.TargetIOSVersion.Major < 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major < 10 && infoHelpSigle.TargetIOSVersion.Major >= 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major >= 10 && infoHelpSigle.TargetIOSVersion.Major >= 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }
            // Runs whether or not any attachment was moved, so after a successful table step the
            // target receives the current database file and manifest entries.
            UpdateVoiceMailManifest();

            return true;
        }

        /// <summary>
        /// Same sequence and version dispatch as StartMergeData but with CloneDataBaseTables; here
        /// GetSourceBackupInfo gets SourceBackupPath even when the source is flagged encrypted.
        /// </summary>
        public bool StartCloneData()
        {
            if (this._recoverDataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return false;
            }

            InfoHelpSingle infoHelpSigle = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelpSigle.SourceBackupPath) || string.IsNullOrEmpty(infoHelpSigle.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            if (infoHelpSigle.IsiCloud9Backup == false)
            {
                this._recoverDataDal.GetSourceBackupInfo(infoHelpSigle.SourceiOSVersion, infoHelpSigle.SourceBackupPath);
            }
            else
            {
                this._recoverDataDal._sourceVersion = infoHelpSigle.SourceiOSVersion;
            }

            try
            {
                LogMessager.WriteInfo("----Step----:Clone VoiceMailData start");
                this._recoverDataDal.CloneDataBaseTables();
                LogMessager.WriteInfo("----Step----:Clone VoiceMailData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + ex.ToString());
                return false;
            }

            if (infoHelpSigle.SourceiOSVersion.Major < 10 && infoHelpSigle.TargetIOSVersion.Major < 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferVoiceMailAttachement();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major >= 10 && infoHelpSigle.TargetIOSVersion.Major < 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major < 10 && infoHelpSigle.TargetIOSVersion.Major >= 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (infoHelpSigle.SourceiOSVersion.Major >= 10 && infoHelpSigle.TargetIOSVersion.Major >= 10)
            {
                if (this._recoverDataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }
            UpdateVoiceMailManifest();

            return true;
        }

        /// <summary>
        /// Accepts the list but does nothing with it and reports success.
        /// </summary>
        public bool StartInsertData(List<VoiceMailModel> insertData)
        {
            return true;
        }

        /// <summary>
        /// Copies the DAL's working database file (dbPath) over the target backup's copy, then
        /// updates the record for that key in both the source and target backups. In 10+ layouts
        /// the key's first two characters name the subfolder, so key 'ab34…' goes to
        /// TargetBackupPath/ab/ab34…; older layouts put it directly under the backup root. The
        /// target side follows the DAL's isOverTenVersion flag, the source side
        /// SourceiOSVersion.Major.
        /// </summary>
        void UpdateVoiceMailManifest()
        {
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(infoHelp.TargetBackupPath))
                {
                    string targetPath = "";
                    string revertPath = "";
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        // Substring throws if dbKeyName is shorter than two characters; the catch
                        // at the end turns that into a log line and skips the whole update.
                        string revertTarDic = _recoverDataDal.dbKeyName.Substring(0, 2);
                        revertPath = Path.Combine(infoHelp.TargetBackupPath, revertTarDic);
                        targetPath = Path.Combine(revertPath, _recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        revertPath = infoHelp.TargetBackupPath;
                        targetPath = Path.Combine(infoHelp.TargetBackupPath, _recoverDataDal.dbKeyName);
                    }
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        FileInfo fInfo = new FileInfo(_recoverDataDal.dbPath);
                        // FileInfo.CopyTo without an overwrite flag throws when the destination
                        // exists, so the copy is tried only after the old file was deleted; if
                        // deletion fails, the target keeps its old database and no error is
                        // logged.
                        if (Tools.TryDeleteFile(targetPath))
                        {
                            fInfo.CopyTo(targetPath);
                        }
                    }
                    string sourcePath = "";
                    if (infoHelp.SourceiOSVersion.Major >= 10)
                    {
                        string multiCallSorDic = _recoverDataDal.dbKeyName.Substring(0, 2);
                        sourcePath = Path.Combine(infoHelp.SourceBackupPath, multiCallSorDic);
                    }
                    else
                    {
                        sourcePath = infoHelp.SourceBackupPath;
                    }
                    // Checks the source backup's copy of the database, whose folder follows the
                    // source version rather than isOverTenVersion.
                    CheckDBIsOpen(Path.Combine(sourcePath, _recoverDataDal.dbKeyName));
                   
                    if (infoHelp.SourceiOSVersion.Major >= 10)
                    {
                        long size = 0;
                        byte[] data;
                        // UpdateManifestDBFile gets the subfolder and returns size and data
                        // through its out parameters, which UpdateManifestDB then records for the
                        // key under the backup root.
                        UpdateManifestDBFile(sourcePath, _recoverDataDal.dbKeyName, out size, out data);
                        _recoverDataDal.UpdateManifestDB(infoHelp.SourceBackupPath, _recoverDataDal.dbKeyName, size, data);

                    }
                    else
                    {
                        // A pre-10 source is updated through the mbdb helper instead of the
                        // manifest database calls.
                        UpdateTargetBackupItemMBDBFile(sourcePath, _recoverDataDal.dbKeyName);
                    }

                    if (_recoverDataDal.isOverTenVersion)
                    {
                        long size = 0;
                        byte[] data;
                        UpdateManifestDBFile(revertPath, _recoverDataDal.dbKeyName, out size, out data);
                        _recoverDataDal.UpdateManifestDB(infoHelp.TargetBackupPath, _recoverDataDal.dbKeyName, size, data);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(revertPath, _recoverDataDal.dbKeyName);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed copy, is logged and swallowed, so the Start
                // methods still return true.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }
        /// <summary>
        /// Pre-10 to pre-10 transfer. Both backups' mbdb lists are read, and each source file
        /// matched by the attachment map is copied flat into the target under a key built from its
        /// rewritten path. Every voicemail record is then moved to the end of the list in path
        /// order with its hash refreshed, and the whole list is written back.
        /// </summary>
        void TransferVoiceMailAttachement()
        {
            Dictionary<string, string> path = this._recoverDataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:Merge VoiceMail copy attachement files");
            if (path == null || path.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            
            InfoHelpSingle infoSv = InfoHelpSingle.CreateInstence();
            LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both lists must load; a null for either ends the transfer before any file is copied.
            List<MBFileRecord> mbdbSourceFile = BackupTools.mbdb.ReadMBDB(infoSv.SourceBackupPath);
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> mbdbTargetFile = BackupTools.mbdb.ReadMBDB(infoSv.TargetBackupPath);
            if (mbdbSourceFile == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            else if (mbdbTargetFile == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            foreach (KeyValuePair<string, string> item in path)
            {
                // Matches by substring of the record path, not by the whole path, and only within
                // HomeDomain.
                List<MBFileRecord> sourceRecords = mbdbSourceFile.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName; });
                //SourceRecords==NULL?VoiceMail文件为空：进行数据转移；
                if (sourceRecords == null || sourceRecords.Count == 0)
                    continue;
                else
                {
                    foreach (MBFileRecord mb in sourceRecords)
                    {
                        if (mb == null)
                            continue;
                        // The source file is found from the original record's key, while the
                        // destination uses the key of the new record built from the rewritten
                        // path.
                        string sourceFilePath = GetSourceFilePath(mb.key);
                        // Replace rewrites every occurrence; key 'Voicemail/1.amr' with value
                        // 'Voicemail/5.amr' turns 'Library/Voicemail/1.amr' into
                        // 'Library/Voicemail/5.amr'.
                        string targetPath = mb.Path.Replace(item.Key, item.Value);
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mb, targetPath);
                        string filepath = Path.Combine(infoSv.TargetBackupPath, tmbFileRecord.key);
                        // A destination file that already exists is neither copied nor registered,
                        // so a rerun leaves earlier copies alone. A new record is added only when
                        // no target record has the same path and domain.
                        if (!File.Exists(filepath))
                        {
                            if (mbdbTargetFile.Find(t => { return t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain; }) == null)
                                mbdbTargetFile.Add(tmbFileRecord);
                            // Only the no-space result stops work, and break leaves only this
                            // inner loop, so the next map entry is still tried.
                            int copyResult = Tools.TryCopyFile(sourceFilePath, filepath);
                            if (copyResult != (int)ErrorCode.kNoError && copyResult == (int)ErrorCode.kMBErrorNoSpace)
                            {
                                LogMessager.WriteInfo("Copy voicemail attache failed.disk space fill.");
                                break;
                            }
                        }
                    }
                }
            }
            // Uses an ordinal, case-sensitive match on 'Voicemail'. These records, old and new,
            // are pulled out and re-added at the end in path order, with hashes taken from the
            // files now on disk. A record whose key is already in the list is not re-added.
            List<MBFileRecord> findManifest = mbdbTargetFile.FindAll(t => { return t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail"); }).OrderBy(s => s.Path).ToList();
            for (int i = 0; i < findManifest.Count; i++)
            {
                mbdbTargetFile.Remove(findManifest[i]);
            }
            try
            {
                foreach (MBFileRecord tmbRecord in findManifest)
                {
                    string filepath = Path.Combine(infoSv.TargetBackupPath, tmbRecord.key);
                    if (File.Exists(filepath))
                    {
                        // UpdateMBDBContentFileInfo returns a hash for the file on disk, and the
                        // record takes it when it differs from the stored DataHash.
                        string hash = BackupTools.mbdb.UpdateMBDBContentFileInfo(filepath, tmbRecord);
                        if (tmbRecord.DataHash != hash)//若生成的文件Hash变化了就赋值新的。
                         {
                            tmbRecord.DataHash = hash;
                        }
                    }
                    if (mbdbTargetFile.Find(t => { return t.key == tmbRecord.key; }) == null)
                        mbdbTargetFile.Add(tmbRecord);
                }
            }
            catch (Exception ex)
            {
                // If an exception stops the loop, records already pulled out but not yet re-added
                // are absent from the list written below.
                LogMessager.WriteInfo("Transfer voiceMail attachment failed.Message:" + ex.ToString());
            }

            // Writes the full list, not only voicemail records, into the target backup.
            WriteNewBackupItemMbdbFiles(mbdbTargetFile, infoSv.TargetBackupPath);
        }
        /// <summary>
        /// Pre-10 source to 10+ target. Source records come from the source mbdb file and target
        /// records from the DAL's HomeDomain manifest read. Copies go into the key's two-character
        /// subfolder, and new records are gathered in mbdbTemp for InsertManifestDB instead of
        /// rewriting a whole list.
        /// </summary>
        void TransferAttachmentLowToHight()
        {
            Dictionary<string, string> path = this._recoverDataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge voiceMail copy attachement files");
            if (path == null || path.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            
            InfoHelpSingle infoSv = InfoHelpSingle.CreateInstence();
            LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            List<MBFileRecord> mbdbSourceFile = BackupTools.mbdb.ReadMBDB(infoSv.SourceBackupPath);
            List<MBFileRecord> mbdbTargetFile = this._recoverDataDal.CreateManifestMBDBObject(infoSv.TargetBackupPath, _voiceMailDomainName);
            List<MBFileRecord> mbdbTemp = new List<MBFileRecord>();
            if (mbdbSourceFile == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            foreach (KeyValuePair<string, string> item in path)
            {
                List<MBFileRecord> sourceRecords = mbdbSourceFile.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName; });
                //SourceRecords==NULL?VoiceMail文件为空：进行数据转移；
                if (sourceRecords == null || sourceRecords.Count == 0)
                    continue;
                else
                {
                    foreach (MBFileRecord mb in sourceRecords)
                    {
                        if (mb == null)
                            continue;
                        string sourceFilePath = GetSourceFilePath(mb.key);
                        string targetPath = mb.Path.Replace(item.Key, item.Value);
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mb, targetPath);
                        string filepath = Path.Combine(Path.Combine(infoSv.TargetBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);
                        if (!File.Exists(filepath))
                        {
                            // A record joins mbdbTemp only if the target has no record with the
                            // same path and domain and mbdbTemp has none with the same key, so two
                            // map entries yielding one key add it once.
                            if (mbdbTargetFile.Find(t => { return t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain; }) == null &&
                                mbdbTemp.Find(mbob => { return mbob.key == tmbFileRecord.key; }) == null)                         
                                mbdbTemp.Add(tmbFileRecord);

                            int copyResult = Tools.TryCopyFile(sourceFilePath, filepath);
                            if (copyResult != (int)ErrorCode.kNoError && copyResult == (int)ErrorCode.kMBErrorNoSpace)
                            {
                                LogMessager.WriteInfo("TransferAttachmentLowToHight method.Copy voicemail attache failed.disk space fill.");
                                break;
                            }
                        }
                    }
                    try
                    {
                        // Called once for each map entry that matched source records, each time
                        // with all of mbdbTemp gathered so far, because the list is never cleared.
                        // A failure is logged and the next entry goes on.
                        this._recoverDataDal.InsertManifestDB(infoSv.TargetBackupPath, mbdbTemp);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("TransferAttachmentLowToHight method.Transfer Voicemail attachment failed.Message:" + ex.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// 10+ source to pre-10 target. Source records come from the DAL's HomeDomain manifest read
        /// and the target from its mbdb file. Copies land flat in the target root, followed by the
        /// same reorder, rehash and full rewrite as TransferVoiceMailAttachement.
        /// </summary>
        void TransferAttachmentHightToLow()
        {
            Dictionary<string, string> path = this._recoverDataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge Voicemail copy attachement files");
            if (path == null || path.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
           
            InfoHelpSingle infoSv = InfoHelpSingle.CreateInstence();
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> mbdbTargetTemp = BackupTools.mbdb.ReadMBDB(infoSv.TargetBackupPath);
            if (mbdbTargetTemp == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> mbdbSourceFile = null;
            mbdbSourceFile = this._recoverDataDal.CreateManifestMBDBObject(infoSv.SourceBackupPath, _voiceMailDomainName);
            // A null or empty source list skips copying, but the target mbdb is still reordered
            // and rewritten below.
            if (mbdbSourceFile != null && mbdbSourceFile.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in path)
                {
                    List<MBFileRecord> sourceRecords = mbdbSourceFile.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName; });
                    //SourceRecords==NULL?VoiceMail文件为空：进行数据转移；
                    if (sourceRecords == null || sourceRecords.Count == 0)
                        continue;
                    else
                    {
                        foreach (MBFileRecord mb in sourceRecords)
                        {
                            if (mb == null)
                                continue;
                            string sourceFilePath = GetSourceFilePath(mb.key);
                            string targetPath = mb.Path.Replace(item.Key, item.Value);
                            MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mb, targetPath);
                            // Flat destination because the target is pre-10.
                            string filepath = Path.Combine(infoSv.TargetBackupPath, tmbFileRecord.key);
                            if (!File.Exists(filepath))
                            {
                                if (mbdbTargetTemp.Find(t => { return t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain; }) == null)
                                    mbdbTargetTemp.Add(tmbFileRecord);
                                int copyResult = Tools.TryCopyFile(sourceFilePath, filepath);
                                if (copyResult != (int)ErrorCode.kNoError && copyResult == (int)ErrorCode.kMBErrorNoSpace)
                                {
                                    LogMessager.WriteInfo("TransferAttachmentHightToLow method.Copy voicemail attache failed.disk space fill.");
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            List<MBFileRecord> findManifest = mbdbTargetTemp.FindAll(t => { return t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail"); }).OrderBy(s => s.Path).ToList();
            for (int i = 0; i < findManifest.Count; i++)
            {                
                mbdbTargetTemp.Remove(findManifest[i]);
            }
            try
            {
                foreach (MBFileRecord tmbRecord in findManifest)
                {
                    string filepath = Path.Combine(infoSv.TargetBackupPath, tmbRecord.key);
                    if (File.Exists(filepath))
                    {
                        string hash = BackupTools.mbdb.UpdateMBDBContentFileInfo(filepath, tmbRecord);
                        if (tmbRecord.DataHash != hash)//若生成的文件Hash变化了就赋值新的
                        {
                            tmbRecord.DataHash = hash;
                        }
                    }
                    if (mbdbTargetTemp.Find(t => { return t.key == tmbRecord.key; }) == null)
                        mbdbTargetTemp.Add(tmbRecord);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer Voicemail attachment failed.Message:" + ex.ToString());
            }

            WriteNewBackupItemMbdbFiles(mbdbTargetTemp, infoSv.TargetBackupPath);
        }

        /// <summary>
        /// 10+ to 10+ transfer. Both sides come from the DAL's manifest reads, and a null for
        /// either ends it. Copies go to the key's subfolder, and new records are inserted in one
        /// InsertManifestDB call after all map entries.
        /// </summary>
        void TransferAttachmentHightToHight()
        {
            Dictionary<string, string> path = this._recoverDataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge Voicemail copy attachement files");
            if (path == null || path.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            InfoHelpSingle infoSv = InfoHelpSingle.CreateInstence();
            List<MBFileRecord> mbdbTargetFile = this._recoverDataDal.CreateManifestMBDBObject(infoSv.TargetBackupPath, _voiceMailDomainName);
            List<MBFileRecord> mbdbTemp = new List<MBFileRecord>();
            if (mbdbTargetFile == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            List<MBFileRecord> mbdbSourceFile = null;
            mbdbSourceFile = this._recoverDataDal.CreateManifestMBDBObject(infoSv.SourceBackupPath, _voiceMailDomainName);
            if (mbdbSourceFile == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            foreach (KeyValuePair<string, string> item in path)
            {
                List<MBFileRecord> sourceRecords = mbdbSourceFile.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName; });
                //SourceRecords==NULL?VoiceMail文件为空：进行数据转移；
                if (sourceRecords == null || sourceRecords.Count == 0)
                    continue;
                else
                {
                    foreach (MBFileRecord mb in sourceRecords)
                    {
                        if (mb == null)
                            continue;
                        string sourceFilePath = GetSourceFilePath(mb.key);
                        string targetPath = mb.Path.Replace(item.Key, item.Value);
                        MBFileRecord tmbFileRecord = CreateMBFileRecordObject(mb, targetPath);
                        string filepath = Path.Combine(Path.Combine(infoSv.TargetBackupPath, tmbFileRecord.key.Substring(0, 2)), tmbFileRecord.key);
                        if (!File.Exists(filepath))
                        {
                            // Only the target list is checked, by path and domain; mbdbTemp is not
                            // checked for a key it already holds, unlike in
                            // TransferAttachmentLowToHight.
                            if (mbdbTargetFile.Find(t => { return t.Path == tmbFileRecord.Path && t.Domain == tmbFileRecord.Domain; }) == null)
                                mbdbTemp.Add(tmbFileRecord);
                            int copyResult = Tools.TryCopyFile(sourceFilePath, filepath);
                            if (copyResult != (int)ErrorCode.kNoError && copyResult == (int)ErrorCode.kMBErrorNoSpace)
                            {
                                LogMessager.WriteInfo("TransferAttachmentHightToHight method.Copy voicemail attache failed.disk space fill.");
                                break;
                            }
                        }
                    }
                }
            }
            try
            {
                // No insert is attempted when nothing new was found.
                if (mbdbTemp.Count > 0)
                {
                    this._recoverDataDal.InsertManifestDB(infoSv.TargetBackupPath, mbdbTemp);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer voicemail attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a target record from a source record and a new path. Domain, times, ownership,
        /// mode, size, properties and hash are carried over, the path fields are recomputed, and
        /// the key is made from 'Domain-Path', such as 'HomeDomain-Library/Voicemail/5.amr', then
        /// lower-cased.
        /// </summary>
        MBFileRecord CreateMBFileRecordObject(MBFileRecord source, string path)
        {
            MBFileRecord mbRecord = new MBFileRecord();

            mbRecord.Domain = source.Domain;
            mbRecord.DomainBytes = source.DomainBytes;
            mbRecord.DomainByte1 = source.DomainByte1;

            mbRecord.Path = path;
            mbRecord.PathBytes = Encoding.UTF8.GetBytes(path);
            // Stores the UTF-8 byte length, not the character count; a 20-character ASCII path
            // gives 20. In an unchecked context the byte cast keeps only the low eight bits, so a
            // 300-byte path would store 44.
            mbRecord.PathByte1 = (byte)mbRecord.PathBytes.Length;
            string filePath = string.Format("{0}-{1}", mbRecord.Domain, mbRecord.Path);
            // The key sets both the destination file name and its subfolder in the transfer
            // methods, so it has to be computed after Path is set.
            mbRecord.key = this._recoverDataDal.CreateManifestFileKey(filePath).ToLower();

            mbRecord.AlwaysByte0 = source.AlwaysByte0;
            mbRecord.AlwaysByte1 = source.AlwaysByte1;
            mbRecord.AlwaysBytes = source.AlwaysBytes;
           
            mbRecord.LinkByte0 = source.LinkByte0;
            mbRecord.LinkByte1 = source.LinkByte1;
           
            mbRecord.propertybyte = source.propertybyte;
            mbRecord.Properties = source.Properties;
            mbRecord.PropertyCount = source.PropertyCount;
           
            mbRecord.aTimeSpan = source.aTimeSpan;
            mbRecord.aTime = source.aTime;
            mbRecord.bTimeSpan = source.bTimeSpan;
            mbRecord.bTime = source.bTime;
            mbRecord.cTimeSpan = source.cTimeSpan;
            mbRecord.cTime = source.cTime;
            
            mbRecord.UserId = source.UserId;
            mbRecord.GroupId = source.GroupId;
            mbRecord.Mode = source.Mode;
            mbRecord.flag = source.flag;
            mbRecord.FileLength = source.FileLength;
            mbRecord.inode = source.inode;
            mbRecord.data = source.data;
            // This is the source file's hash; the pre-10 target transfers replace it after copying
            // when the file on disk gives a different one.
            mbRecord.DataHash = source.DataHash;

            return mbRecord;
        }
    }
}
