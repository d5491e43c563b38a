/*
 * Copies voice memo recordings from a source device backup into a target backup and registers them
 * in the target backup's file manifest. Each public entry point (merge, clone or insert of deleted
 * records) first has the shared VoiceMemoDataDAL write the recording database, then copies the
 * attachment files, then runs UpdateVoiceMailManifest. That last step puts the edited database
 * file into the target backup and refreshes its manifest entry. Backup paths and iOS versions come
 * from the InfoHelpSingle instance. Recording lists, the database key and the working database
 * path are read from the DAL after its table step has run, so that step must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using iOSBackup.Manifest.Model;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper;
using SysLog = ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.Voicemail
{
    using System = global::System;
    /// <summary>
    /// Implements IRecoverDetail for voice memos. The DAL passed in holds all state that the copy
    /// and manifest steps read: voiceMemosAttaList, attaDataDict, dbPath, dbKeyName and
    /// isOverTenVersion.
    /// </summary>
    public class VoicememosRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        #region ivar
        /// <summary>
        /// Domain written into every manifest record built by InsertToHight.
        /// TransferAttachmentHightToHight instead asks ManifestDomainName for a domain that depends
        /// on the iOS version.
        /// </summary>
        private const string _voiceMemoDomainName = "MediaDomain";

        /// <summary>
        /// Set by both constructors. Every public entry point returns false at once when it is
        /// null.
        /// </summary>
        private VoiceMemoDataDAL _recoverDataDal;

        #endregion

        public VoicememosRecoverDetail(VoiceMemoDataDAL recoverDataDal)
        {
            _recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// Used for incremental backups. It stores the backup info and sets the incremental flag
        /// declared on RecoveryDeviceBase.
        /// </summary>
        public VoicememosRecoverDetail(VoiceMemoDataDAL recoverDataDal, IncreaseBackupInfo backupInfo)
        {
            _recoverDataDal = recoverDataDal;
            _backupInfo = backupInfo;
            _isIncrease = true;
        }

        /// <summary>
        /// Merges the source recordings into the target database. File copying runs only when both
        /// backups are at major version 10 or later, and a database error is logged and returns
        /// false before the manifest update.
        /// </summary>
        public bool StartMergeData()
        {
            // Checked before the singleton is read, so a missing DAL fails without touching any
            // paths.
            if (_recoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("VoiceMemoDataDAL is null.");
                return false;
            }
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(info.SourceBackupPath) || string.IsNullOrEmpty(info.TargetBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            if (!info.IsiCloud9Backup)
            {
                // For an encrypted source the DAL is pointed at SourceBackupEncrypted instead of
                // SourceBackupPath. StartCloneData always passes the plain path.
                this._recoverDataDal.GetSourceBackupInfo(info.SourceiOSVersion, info.IsSourceBackupEncrypted ? info.SourceBackupEncrypted : info.SourceBackupPath);
            }
            else
            {
                // iCloud backups skip reading the source backup, so only the version is handed to
                // the DAL.
                this._recoverDataDal._sourceVersion = info.SourceiOSVersion;
            }

            try
            {
                SysLog.LogMessager.WriteInfo("----Step----:Merge VoiceMailData start");
                this._recoverDataDal.MergeDadaBaseTables();
                SysLog.LogMessager.WriteInfo("----Step----:Merge VoiceMailData finished");
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + e.ToString());
                return false;
            }

            // voiceMemosAttaList is filled during MergeDadaBaseTables, so this test only means
            // something after the merge has succeeded.
            if (_recoverDataDal.voiceMemosAttaList.Count > 0 && info.SourceiOSVersion.Major >= 10 && info.TargetIOSVersion.Major >= 10)
            {
                TransferAttachmentHightToHight();
            }

            // This runs whether or not any attachments were copied, because the merged database
            // file itself still has to reach the target backup.
            UpdateVoiceMailManifest();

            return true;
        }

        /// <summary>
        /// Follows the same path as StartMergeData, but calls CloneDataBaseTables. A failure there
        /// is only logged, so the attachment and manifest steps still run and the method returns
        /// true once the null and path checks pass.
        /// </summary>
        public bool StartCloneData()
        {
            if (_recoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("VoiceMemoDataDAL is null.");
                return false;
            }

            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(info.SourceBackupPath) || string.IsNullOrEmpty(info.TargetBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            if (!info.IsiCloud9Backup)
            {
                this._recoverDataDal.GetSourceBackupInfo(info.SourceiOSVersion, info.SourceBackupPath);
            }
            else
            {
                this._recoverDataDal._sourceVersion = info.SourceiOSVersion;
            }

            try
            {
                SysLog.LogMessager.WriteInfo("----Step----:Clone VoiceMailData start");
                this._recoverDataDal.CloneDataBaseTables();
                SysLog.LogMessager.WriteInfo("----Step----:Clone VoiceMailData finished");
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + e.ToString());
            }

            if (_recoverDataDal.voiceMemosAttaList.Count > 0 && info.SourceiOSVersion.Major >= 10 && info.TargetIOSVersion.Major >= 10)
            {
                TransferAttachmentHightToHight();
            }

            UpdateVoiceMailManifest();


            return true;
        }

        /// <summary>
        /// Writes the caller's recovered rows through InsertRecovertDeletedData. Unlike the merge
        /// and clone paths it checks neither backup path, and for attachments it tests only the
        /// target version.
        /// </summary>
        public bool StartInsertData(List<VoiceMemoModel> insertData)
        {
            SysLog.LogMessager.WriteInfo("StartInsertData method,start insert VoiceMail data.");
            if (_recoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("VoiceMemoDataDAL is null.");
                return false;
            }

            try
            {
                SysLog.LogMessager.WriteInfo("----Step----:Insert VoiceMailData start");
                this._recoverDataDal.InsertRecovertDeletedData(insertData);
                SysLog.LogMessager.WriteInfo("----Step----:Insert VoiceMailData finished");
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("Insert VoiceMail data failed. Message:" + e.ToString());
            }

            // Reads the version from the singleton at this point. InsertToHight is used here
            // instead of TransferAttachmentHightToHight because the file bytes come from
            // attaDataDict rather than from a source manifest.
            if (InfoHelpSingle.CreateInstence().TargetIOSVersion.Major >= 10 && _recoverDataDal.voiceMemosAttaList.Count > 0)
            {
                InsertToHight();
            }

            UpdateVoiceMailManifest();

            return true;
        }

        /// <summary>
        /// Writes recovered attachment bytes into the target backup as hashed files and adds
        /// manifest records for them. It needs two DAL maps: voiceMemosAttaList gives the device
        /// paths to create, and attaDataDict maps source keys to readable file paths.
        /// </summary>
        void InsertToHight()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            Dictionary<string, string> copyTableDict = _recoverDataDal.voiceMemosAttaList;
            Dictionary<string, string> sourceTableDict = _recoverDataDal.attaDataDict;
            SysLog.LogMessager.WriteInfo("-----Step-----:InsertToHight method.Merge Message copy attachement files");
            if (copyTableDict == null || copyTableDict.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            if (sourceTableDict == null || sourceTableDict.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            // Existing MediaDomain records in the target. These are used only to avoid adding a
            // record whose path and domain are already present.
            List<MBFileRecord> randomTargetList = _recoverDataDal.CreateManifestMBDBObject(info.TargetBackupPath, _voiceMemoDomainName);
            List<MBFileRecord> hasInsertList = new List<MBFileRecord>();
            List<string> targetPathList = new List<string>();
            try
            {
                foreach (string path in copyTableDict.Keys)
                {
                    string name = path;
                    // Device paths are made relative to the domain. For example,
                    // "/var/mobile/Library/Recordings/a.m4a" becomes "Library/Recordings/a.m4a".
                    if (path.StartsWith("/var/mobile/Library"))
                    {
                        name = path.Replace("/var/mobile/Library", "Library");
                    }
                    // GetUniquePath is inherited. Its result is read only through targetPathList,
                    // which is sorted below so that records and their inode numbers come out in
                    // path order.
                    GetUniquePath(targetPathList, name, true);
                }
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("get mbdb path exception." + e.Message);
                return;
            }

            var resultPathList = targetPathList.OrderBy(p => p).ToList();
            // Without a Manifest.db in the target nothing is written, so this path only serves
            // backups that use the database-style manifest.
            if (File.Exists(Path.Combine(info.TargetBackupPath, "Manifest.db")))
            {
                // Inode numbers start at 1000 and go up by one for each record that reaches the
                // assignment below. Paths skipped because their file already exists use no number.
                int inode = 1000;
                foreach (var path in resultPathList)
                {
                    var tempMBRecor = CreateMBFileRecordObject(path);
                    // The backup stores each file under a folder named after the first two
                    // characters of its key. A key starting "ab" goes to
                    // TargetBackupPath/ab/<key>.
                    var directory = Path.Combine(info.TargetBackupPath, tempMBRecor.key.Substring(0, 2));
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    string targetFileName = Path.Combine(directory, tempMBRecor.key);
                    if (File.Exists(targetFileName))
                    {
                        // An existing hashed file is left as it is, and no manifest record is
                        // built for it.
                        continue;
                    }
                    byte[] attaData = null;
                    foreach (var sourceKey in sourceTableDict.Keys)
                    {
                        // Matching is by suffix. The first source key ending with the relative
                        // path wins, and the loop breaks after it even if reading that file fails.
                        if (!sourceKey.EndsWith(path))
                        {
                            continue;
                        }
                        try
                        {
                            if (!string.IsNullOrEmpty(sourceTableDict[sourceKey]) && File.Exists(sourceTableDict[sourceKey]))
                            {
                                attaData = File.ReadAllBytes(sourceTableDict[sourceKey]);
                            }
                        }
                        catch (Exception e)
                        {
                            SysLog.LogMessager.WriteError("ReadAllBytes SMS Atta Exception: " + e.ToString());
                        }
                        break;
                    }
                    if (attaData != null)
                    {
                        // Records whose bytes were found are marked with flag 1, this mode value
                        // and the real length, and the bytes are written to the hashed file name.
                        tempMBRecor.flag = 1;
                        tempMBRecor.flagbyte = new byte[] { tempMBRecor.flag };
                        tempMBRecor.Mode = 0x81A4;
                        tempMBRecor.FileLength = attaData.Length;
                        using (FileStream fs = new FileStream(targetFileName, FileMode.Create))
                        {
                            fs.Write(attaData, 0, attaData.Length);
                        }
                    }
                    else
                    {
                        // With no bytes, the record is still created with flag 2, the other mode
                        // value and length 0, and no file is written.
                        tempMBRecor.flag = 2;
                        tempMBRecor.flagbyte = new byte[] { tempMBRecor.flag };
                        tempMBRecor.Mode = 0x41C0;
                        tempMBRecor.FileLength = 0;
                    }
                    if (tempMBRecor == null)
                    {
                        continue;
                    }
                    tempMBRecor.inode = (ulong)inode;
                    inode++;
                    // The record is passed to the DAL here whether or not it is later added to the
                    // insert list.
                    _recoverDataDal.CreateAndroidMBFileObject(tempMBRecor);
                    MBFileRecord res = randomTargetList.Find(t => t.Path == tempMBRecor.Path && t.Domain == tempMBRecor.Domain);
                    if (res != null)
                    {
                        continue;
                    }
                    else
                    {
                        hasInsertList.Add(tempMBRecor);
                    }
                }
                try
                {
                    // Runs once after the loop with all collected records, even when the list is
                    // empty. A failure is logged and not rethrown.
                    _recoverDataDal.InsertAndroidManifestDB(info.TargetBackupPath, hasInsertList);
                }
                catch (Exception ex1)
                {
                    SysLog.LogMessager.WriteInfo("Transfer sms attachment failed.Message:" + ex1.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a MediaDomain record for a relative path. The key is the DAL's hash of
        /// "MediaDomain-&lt;path&gt;" in lower case. The single length bytes come from a byte cast,
        /// so a UTF-8 path longer than 255 bytes wraps. All three timestamps are set to the current
        /// time, with owner and group 501.
        /// </summary>
        private MBFileRecord CreateMBFileRecordObject(string path)
        {
            MBFileRecord tempMBRecor = new MBFileRecord();
            tempMBRecor.Domain = _voiceMemoDomainName;
            tempMBRecor.DomainBytes = Encoding.UTF8.GetBytes(tempMBRecor.Domain);
            tempMBRecor.DomainByte1 = (byte)tempMBRecor.DomainBytes.Length;
            tempMBRecor.Path = path;
            tempMBRecor.PathBytes = Encoding.UTF8.GetBytes(path);
            tempMBRecor.PathByte1 = (byte)tempMBRecor.PathBytes.Length;
            string manifestKeySource = String.Format("{0}-{1}", tempMBRecor.Domain, tempMBRecor.Path);
            tempMBRecor.key = _recoverDataDal.CreateManifestFileKey(manifestKeySource).ToLower();
            tempMBRecor.AlwaysByte0 = 255;
            tempMBRecor.AlwaysByte1 = 255;
            tempMBRecor.LinkByte0 = 255;
            tempMBRecor.LinkByte1 = 255;
            tempMBRecor.propertybyte = new byte[] { 0 };
            tempMBRecor.Properties = new iOSBackup.Manifest.Model.MBFileRecord.Property[] { };
            tempMBRecor.aTimeSpan = (int)Tools.ConvertCurrentToLowTime();
            tempMBRecor.aTime = Tools.ConvertLowToTime(tempMBRecor.aTimeSpan);
            tempMBRecor.bTimeSpan = (int)Tools.ConvertCurrentToLowTime();
            tempMBRecor.bTime = Tools.ConvertLowToTime(tempMBRecor.bTimeSpan);
            tempMBRecor.cTimeSpan = (int)Tools.ConvertCurrentToLowTime();
            tempMBRecor.cTime = Tools.ConvertLowToTime(tempMBRecor.cTimeSpan);
            tempMBRecor.UserId = 501;
            tempMBRecor.GroupId = 501;
            return tempMBRecor;
        }

        /// <summary>
        /// Puts the edited database file into the target backup, then refreshes the manifest entry
        /// for that file in both the source and the target backups. Any exception is caught and
        /// logged, so callers still return true.
        /// </summary>
        void UpdateVoiceMailManifest()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(info.TargetBackupPath))
                {
                    string filePath = "";
                    string directoryPath = "";

                    // For backups flagged as version 10 or later, files sit in two-character
                    // subfolders. Older backups keep them flat at the backup root.
                    if (_recoverDataDal.isOverTenVersion)
                    {
                        string dbformatName = _recoverDataDal.dbKeyName.Substring(0, 2);
                        directoryPath = Path.Combine(info.TargetBackupPath, dbformatName);
                        filePath = Path.Combine(directoryPath, _recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        directoryPath = info.TargetBackupPath;
                        filePath = Path.Combine(info.TargetBackupPath, _recoverDataDal.dbKeyName);
                    }

                    //文件不为空则复制表到备份文件中
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(_recoverDataDal.dbPath);
                        // The working copy at dbPath replaces the backup file only when the old
                        // file can be removed. If the delete fails, the copy is skipped without an
                        // error.
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(filePath))
                        {
                            file.CopyTo(filePath);
                        }
                    }

                    //修改源数据库文件

                    string sourceDirectory = "";
                    // The source database is looked up under the same dbKeyName as the target. Its
                    // layout follows the source major version, while the target layout follows
                    // isOverTenVersion.
                    if (info.SourceiOSVersion.Major >= 10)
                    {
                        string dbformatName = _recoverDataDal.dbKeyName.Substring(0, 2);
                        sourceDirectory = Path.Combine(info.SourceBackupPath, dbformatName);
                    }
                    else
                    {
                        sourceDirectory = info.SourceBackupPath;
                    }

                    // Called on the source database file before its manifest entry is rewritten.
                    CheckDBIsOpen(Path.Combine(sourceDirectory, _recoverDataDal.dbKeyName));

                    if (info.SourceiOSVersion.Major >= 10)
                    {
                        //主机备份是10及10以上处理
                        long size;
                        byte[] fileByteData;
                        // For the Manifest.db layout, the size and bytes from the rebuilt file are
                        // passed to UpdateManifestDB for this key.
                        UpdateManifestDBFile(sourceDirectory, _recoverDataDal.dbKeyName, out size, out fileByteData);
                        _recoverDataDal.UpdateManifestDB(info.SourceBackupPath, _recoverDataDal.dbKeyName, size, fileByteData);
                    }
                    else
                    {
                        //主机备份是9处理
                        UpdateTargetBackupItemMBDBFile(sourceDirectory, _recoverDataDal.dbKeyName);
                    }

                    if (_recoverDataDal.isOverTenVersion)
                    {
                        //手机备份是10及10以上处理
                        long size;
                        byte[] fileByteData;
                        UpdateManifestDBFile(directoryPath, _recoverDataDal.dbKeyName, out size, out fileByteData);
                        _recoverDataDal.UpdateManifestDB(info.TargetBackupPath, _recoverDataDal.dbKeyName, size, fileByteData);
                    }
                    else
                    {
                        //手机备份是9处理
                        UpdateTargetBackupItemMBDBFile(directoryPath, _recoverDataDal.dbKeyName);
                    }
                }

            }
            catch (Exception)
            {
                SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }

        /// <summary>
        /// Copies recording files named in voiceMemosAttaList from the source backup's hashed
        /// storage into the target. It rewrites each matched source manifest record to its target
        /// domain, path and key, and inserts those records into the target Manifest.db. Both
        /// domains depend on their own iOS version.
        /// </summary>
        void TransferAttachmentHightToHight()
        {
            Dictionary<string, string> copyTableDict = _recoverDataDal.voiceMemosAttaList;
            SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge voiceMail copy attachement files");
            if (copyTableDict == null || copyTableDict.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            string sourceDomain = ManifestDomainName.VoiceMemo(info.SourceiOSVersion);
            string targetDomain = ManifestDomainName.VoiceMemo(info.TargetIOSVersion);

            SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            //读取源备份的sbdb文件和目标备份的mbdb文件
            List<MBFileRecord> sourceMBDB = _recoverDataDal.CreateManifestMBDBObject(info.SourceBackupPath, sourceDomain);
            // Existing target records, used to skip paths already in the target manifest.
            List<MBFileRecord> randomTargetList = _recoverDataDal.CreateManifestMBDBObject(info.TargetBackupPath, targetDomain);
            List<MBFileRecord> hasInsertList = new List<MBFileRecord>();

            if (sourceMBDB == null)
            {
                SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            //包含路径信息的集合
            List<AssociationPathModel> associationList = new List<AssociationPathModel>();
            List<string> targetPathList = new List<string>();
            try
            {
                foreach (string path in copyTableDict.Keys)
                {
                    // Unlike InsertToHight, the prefix is replaced on every key without a
                    // StartsWith test.
                    string name = path.Replace("/var/mobile/Library", "Library");
                    // GetFileHierarchy is inherited. It fills associationList with entries
                    // carrying Path, IsFile and SourcePath, and only those fields are used below.
                    GetFileHierarchy(associationList, name, copyTableDict[path], true);
                    GetUniquePath(targetPathList, name, true);
                }
            }
            catch (Exception e)
            {
                SysLog.LogMessager.WriteInfo("get mbdb path exception." + e.Message);
                return;
            }

            targetPathList.OrderBy(p => p).ToList();
            // Entries are handled in path order.
            associationList = associationList.OrderBy(p => p.Path).ToList();

            foreach (var attInfo in associationList)
            {
                // Source records are matched by name. Folders use the name without extension.
                // Files use ".m4a" appended to the name, except that sources at major version 26
                // or later keep the real file name of SourcePath with its own extension.
                string path = Path.GetFileNameWithoutExtension(attInfo.Path);
                if (attInfo.IsFile)
                {
                    if (info.SourceiOSVersion.Major >= 26)
                    {
                        path = Path.GetFileName(attInfo.SourcePath);
                    }
                    else
                    {
                        path = path + ".m4a";
                    }
                }
                // EndsWith can match more than one record, for example both "x/1.m4a" and
                // "x/11.m4a" for "1.m4a". Each match is processed in turn.
                var allSourceRecords = sourceMBDB.FindAll(p => p.Path.EndsWith(path));
                if (allSourceRecords == null || allSourceRecords.Count == 0)
                {
                    SysLog.LogMessager.WriteWarn("voicememo " + path + " is not find in source");
                    continue;
                }

                foreach (var souceRecord in allSourceRecords)
                {
                    if (souceRecord == null)
                    {
                        continue;
                    }

                    //遍历所有语音成员
                    string souceFileName = GetSourceFilePath(souceRecord.key);

                    // For targets at 18 or later the entry's Path is rewritten in place to
                    // "Recordings/<name>". Later matches for the same entry reuse it, and the key
                    // below is built from it.
                    if (info.TargetIOSVersion.Major >= 18)
                    {
                        attInfo.Path = "Recordings/" + Path.GetFileName(attInfo.Path);
                    }

                    // Built the same way as CreateMBFileRecordObject builds keys: the lower-case
                    // hash of "<targetDomain>-<path>", stored under its first two characters.
                    string targetkey = _recoverDataDal.CreateManifestFileKey(targetDomain + "-" + attInfo.Path).ToLower();
                    string targetFileName = Path.Combine(Path.Combine(info.TargetBackupPath, targetkey.Substring(0, 2)), targetkey);
                    MBFileRecord res = randomTargetList.Find(t => t.Path == attInfo.Path && t.Domain == targetDomain);
                    //复制文件
                    if (!File.Exists(targetFileName))
                    {
                        bool createM4a = false;
                        // A source at 26 or later going to a target below 26 is checked for a
                        // QuickTime container. Its first 16 bytes are read as text, and if they
                        // contain "ftypqt" the file is converted to a temporary .m4a before the
                        // copy.
                        if (info.SourceiOSVersion.Major >= 26 && info.TargetIOSVersion.Major < 26 && File.Exists(souceFileName))
                        {
                            byte[] sBytes = new byte[16];
                            using (FileStream fs = File.OpenRead(souceFileName))
                            {
                                fs.Read(sBytes, 0, sBytes.Length);
                            }

                            if (Encoding.UTF8.GetString(sBytes).ToLower().Contains("ftypqt"))
                            {
                                string convertedFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + ".m4a";
                                ConvertTom4a(souceFileName, convertedFile);
                                if (File.Exists(convertedFile))
                                {
                                    // Only when ffmpeg produced the file is the copy source
                                    // switched. Otherwise the original file is copied unchanged.
                                    souceFileName = convertedFile;
                                    createM4a = true;
                                }
                            }
                        }
                        int copyResult = Tools.TryCopyFile(souceFileName, targetFileName);
                        if (createM4a)
                        {
                            // The temporary converted file is deleted after the copy, whether the
                            // copy worked or not.
                            Tools.TryDeleteFile(souceFileName);
                        }
                        if (copyResult != 0)
                        {
                            hasInsertList.Remove(souceRecord);
                            // A no-space result stops the loop over this entry's source records,
                            // but the outer loop goes on with the next entry. Any other failure
                            // skips only this record.
                            if (copyResult == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                SysLog.LogMessager.WriteInfo("TransferAttachmentLowToHight method.Copy voicemail attache failed.disk space fill.");
                                break;
                            }
                            continue;
                        }
                    }

                    //判断目标文件是否已添加至manifest.db中
                    if ((res == null) && hasInsertList.Find(mbob => mbob.key == souceRecord.key) == null)
                    {
                        // The source record is changed in place, so it now describes the target
                        // file. fileByte is cleared before the record is handed to
                        // InsertManifestDB.
                        souceRecord.Path = attInfo.Path;
                        souceRecord.Domain = targetDomain;
                        souceRecord.key = targetkey;
                        souceRecord.fileByte = null;
                        hasInsertList.Add(souceRecord);
                    }
                }

                // hasInsertList is not cleared between entries, so each insert call gets every
                // record gathered so far, not just this entry's.
                if (hasInsertList.Count == 0)
                {
                    continue;
                }

                //插入manifest.db
                try
                {
                    _recoverDataDal.InsertManifestDB(info.TargetBackupPath, hasInsertList);
                }
                catch (Exception ex1)
                {
                    SysLog.LogMessager.WriteInfo("TransferAttachmentLowToHight method.Transfer Voicemail attachment failed.Message:" + ex1.ToString());
                }
            }
        }

        /// <summary>
        /// Runs ffmpeg.static.exe from the application folder with the plain "-i source target"
        /// form. It returns silently if the executable is missing or fails to start, so callers
        /// check whether the target file exists.
        /// </summary>
        private void ConvertTom4a(string source, string target)
        {
            string ffmidexe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");
            if (!System.IO.File.Exists(ffmidexe))
            {
                return;
            }
            ProcessStartInfo start = new ProcessStartInfo(ffmidexe, "-i \"" + source + "\" \"" + target + "\"");
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            try
            {
                Process proc = Process.Start(start);
                // Standard error is read to the end before WaitForExit. A redirected stream left
                // unread can fill its pipe buffer and block the child process.
                string result = proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies every field of an existing record except the path, path bytes and key, which are
        /// rebuilt from the new path. The domain, times, mode, flag, length and inode therefore
        /// stay those of the source record.
        /// </summary>
        private MBFileRecord CreateMBFileRecordObject(MBFileRecord source, string path)
        {
            MBFileRecord tempMBRecord = new MBFileRecord();
            tempMBRecord.Domain = source.Domain;
            tempMBRecord.DomainBytes = source.DomainBytes;
            tempMBRecord.DomainByte1 = source.DomainByte1;
            tempMBRecord.Path = path;
            tempMBRecord.PathBytes = Encoding.UTF8.GetBytes(path);
            tempMBRecord.PathByte1 = (byte)tempMBRecord.PathBytes.Length;
            string manifestKeySource = String.Format("{0}-{1}", tempMBRecord.Domain, tempMBRecord.Path);
            tempMBRecord.key = _recoverDataDal.CreateManifestFileKey(manifestKeySource).ToLower();
            tempMBRecord.AlwaysByte0 = source.AlwaysByte0;
            tempMBRecord.AlwaysByte1 = source.AlwaysByte1;
            tempMBRecord.AlwaysBytes = source.AlwaysBytes;
            tempMBRecord.LinkByte0 = source.LinkByte0;
            tempMBRecord.LinkByte1 = source.LinkByte1;
            tempMBRecord.propertybyte = source.propertybyte;
            tempMBRecord.Properties = source.Properties;
            tempMBRecord.PropertyCount = source.PropertyCount;
            tempMBRecord.aTimeSpan = (source.aTimeSpan);
            tempMBRecord.aTime = (source.aTime);
            tempMBRecord.bTimeSpan = (source.bTimeSpan);
            tempMBRecord.bTime = (source.bTime);
            tempMBRecord.cTimeSpan = (source.cTimeSpan);
            tempMBRecord.cTime = (source.cTime);
            tempMBRecord.UserId = source.UserId;
            tempMBRecord.GroupId = source.GroupId;
            tempMBRecord.Mode = source.Mode;
            tempMBRecord.flag = source.flag;
            tempMBRecord.FileLength = source.FileLength;
            tempMBRecord.inode = source.inode;
            tempMBRecord.data = source.data;
            tempMBRecord.DataHash = source.DataHash;
            return tempMBRecord;
        }
    }
}
