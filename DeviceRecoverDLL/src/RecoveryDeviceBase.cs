/*
 * Recovers app data into an iOS backup and keeps that backup's manifest consistent with the
 * change. Subclasses override the three merge, clone and insert hooks. TransferDataBase merges or
 * clones a BackupDataDAL database, and UpdateDataBaseManifest then copies it into the target
 * backup and refreshes its size and SHA-1 entry in Manifest.db or Manifest.mbdb. Helper methods
 * expand file paths into parent-folder lists, and resolve record keys to readable files in plain,
 * encrypted or incremental source backups. Source and target paths and versions come from the
 * InfoHelpSingle singleton, while _isIncrease and _backupInfo steer incremental lookups.
 */
using iOSBackup.Manifest.Model;
using calriVio.Core.BackupDecryption;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ToolsHelper;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice
{
    /// <summary>
    /// Settings that GetIncreaseBackupNewStr reads to find a key across incremental backup folders.
    /// The record list and the decrypt tool are used only when IsEncrypt is true.
    /// </summary>
    public class IncreaseBackupInfo
    {
        /// <summary>
        /// Folders are searched in list order, and the first folder holding the key ends the
        /// search.
        /// </summary>
        public List<string> IncreasePathList { get; set; } = new List<string>();

        /// <summary>
        /// Decrypted copies are written here, in a two-character subfolder when the key was found
        /// in that layout.
        /// </summary>
        public string UnlockDir { get; set; } = "";

        public bool IsEncrypt { get; set; }

        /// <summary>
        /// When this is null or lacks the key, the encrypted lookup stops and returns an empty
        /// path.
        /// </summary>
        public List<MBFileRecord> FileRecordList { get; set; }

        public AbstractDecription DecryptTool { get; set; }
    }

    public abstract class RecoveryDeviceBase
    {
        protected bool _isEncrypt = false;
        /// <summary>
        /// When the source backup is not encrypted, a true value makes GetSourceFilePath use the
        /// incremental lookup instead of the source folder.
        /// </summary>
        public bool _isIncrease = false;
        public IncreaseBackupInfo _backupInfo = null;

        /// <summary>
        /// Each of the three hooks returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool MergeInsertDataToDataBase()
        {
            return false;
        }

        public virtual bool CloneAppDataToDataBase()
        {
            return false;
        }

        public virtual bool InsertDeletedDataToDataBase()
        {
            return false;
        }

        /// <summary>
        /// Adds filePath, then recursively adds each parent folder not already in the list. Note
        /// attachments climb until no '/' remains; other paths stop once the last '/' is at index
        /// 19 or less. Example: "Library/SMS/Attachments/ab/x.jpg" has its last '/' at 26, so it
        /// adds "Library/SMS/Attachments/ab"; that has its last '/' at 23, so it adds
        /// "Library/SMS/Attachments"; that has its last '/' at 11, so the climb stops. The first
        /// path is added without a duplicate check.
        /// </summary>
        protected void GetUniquePath(List<string> uniquePathDict, string filePath, bool isNoteAttach = false)
        {
            uniquePathDict.Add(filePath);
            if (filePath.Contains('/'))
            {
                int length = -1;
                length = filePath.LastIndexOf('/');
                if (isNoteAttach)
                {
                    filePath = filePath.Substring(0, length);
                    if (!uniquePathDict.Contains(filePath)) GetUniquePath(uniquePathDict, filePath, true);
                }
                else
                {
                    if (length > 19)
                    {
                        filePath = filePath.Substring(0, length);
                        if (!uniquePathDict.Contains(filePath)) GetUniquePath(uniquePathDict, filePath, false);
                    }
                }
            }
        }


        protected void GetFileHierarchy(List<AssociationPathModel> associations, string path, string source, bool isNote = false)
        {
            // Builds the file entry and its folder chain, then swaps the file's SourcePath, which
            // defaults to its own Path, for the given source.
            var file = CreateAssociationPath(associations, path, true, isNote);
            file.SourcePath = source;
        }

        /// <summary>
        /// Files always get a new entry. A folder whose path is already listed is returned as is,
        /// which also ends the climb, since that folder's parents were added with it. A parent is
        /// created only when the last '/' is past index 0, and, for non-notes, when it is past
        /// index 19, the same cutoff that GetUniquePath uses.
        /// </summary>
        private AssociationPathModel CreateAssociationPath(List<AssociationPathModel> associationPaths, string path, bool isFile, bool isNote = false)
        {
            if (!isFile && associationPaths.Any(p => p.Path.Equals(path)))
            {
                return associationPaths.First(p => p.Path.Equals(path));
            }

            AssociationPathModel item = new AssociationPathModel()
            {
                SourcePath = path,
                Path = path,
                IsFile = isFile
            };
            associationPaths.Add(item);
            int length = path.LastIndexOf("/");
            if (length > 0)
            {
                var folderPath = path.Substring(0, length);
                if (isNote || length > 19)
                {
                    CreateAssociationPath(associationPaths, folderPath, false, isNote);
                }
            }

            return item;
        }



        protected void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {
            string newMbFilePath = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            // Looks for a free name for the new file: while the candidate exists, it tries
            // Manifest-1.mbdb, Manifest-2.mbdb and so on. Each candidate is deleted first, so the
            // index only advances past a file that could not be removed.
            var i = 1;
            LogMessager.WriteInfo("Next while (File.Exists(newMbFilePath))");
            while (File.Exists(newMbFilePath))
            {
                var suffillName = "Manifest-" + i + ".mbdb";
                newMbFilePath = Path.Combine(targetBackupItemFolder, suffillName);
                Tools.TryDeleteFile(newMbFilePath);
                i++;
            }
            LogMessager.WriteInfo("End while (File.Exists(newMbFilePath))");

            var currentMBFilePath = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            // WriteMBDB receives both the current manifest path and the new one. If writing fails,
            // the existing Manifest.mbdb is left untouched.
            if (!mbdb.WriteMBDB(targetMbFileRecords, currentMBFilePath, newMbFilePath))
            {
                LogMessager.WriteInfo("write mbdb file failed. path:" + newMbFilePath);
                return;
            }
            // The old manifest is kept under Manifest-Copy.mbdb, or under the first
            // Manifest-copy-N.mbdb that can be cleared.
            var backupMBFilePath = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            Tools.TryDeleteFile(backupMBFilePath);
            var j = 1;
            LogMessager.WriteInfo("Next while (File.Exists(backupMBFilePath))");
            while (File.Exists(backupMBFilePath))
            {
                var suffillName = "Manifest-copy-" + j + ".mbdb";
                backupMBFilePath = Path.Combine(targetBackupItemFolder, suffillName);
                Tools.TryDeleteFile(backupMBFilePath);
                j++;
            }
            LogMessager.WriteInfo("End while (File.Exists(backupMBFilePath))");

            try
            {
                LogMessager.WriteInfo("Start Move (currentMBFilePath, backupMBFilePath);");
                // The order matters: the current file is moved aside before the new one takes its
                // name. If the first move throws, the second is never attempted, and the error is
                // only logged.
                File.Move(currentMBFilePath, backupMBFilePath);

                LogMessager.WriteInfo("Start Move (newMbFilePath, currentMBFilePath);");
                File.Move(newMbFilePath, currentMBFilePath);
                LogMessager.WriteInfo("end move");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("move MBFile.mbdb failed, stacktrace:" + ex.StackTrace.ToString() + "\r\n message:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the file's byte length and the SHA-1 of its whole contents. A missing file gives
        /// 0 and an empty array. A read failure keeps the length but leaves the hash empty.
        /// </summary>
        public void UpdateManifestDBFile(string targetBackupPath, string dbKey, out long sizeLength, out byte[] hashStr)
        {
            sizeLength = 0;
            hashStr = new byte[0];
            string manifestDBPath = Path.Combine(targetBackupPath, dbKey);
            if (File.Exists(manifestDBPath))
            {
                FileInfo f = new FileInfo(manifestDBPath);
                long length = f.Length;
                sizeLength = length;
                try
                {
                    global::System.Security.Cryptography.SHA1CryptoServiceProvider SHA = new global::System.Security.Cryptography.SHA1CryptoServiceProvider();
                    // The file is opened with read-write access, so a file locked by another
                    // process fails here and the hash is left empty.
                    global::System.IO.FileStream inFile = new global::System.IO.FileStream(manifestDBPath, FileMode.Open, FileAccess.ReadWrite);
                    byte[] buffer = new byte[length];
                    BinaryReader b = new BinaryReader(inFile);
                    b.Read(buffer, 0, (int)length);
                    b.Close();
                    inFile.Close();
                    var tempHashStr = SHA.ComputeHash(buffer);
                    hashStr = tempHashStr;
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Update file hash value exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The in-memory counterpart of UpdateManifestDBFile. Null data gives 0 and an empty array,
        /// and hashing errors are swallowed.
        /// </summary>
        public void InsertManifestDBFile(byte[] fileData, out long sizeLength, out byte[] hashStr)
        {
            sizeLength = 0;
            hashStr = new byte[0];
            if (fileData != null)
            {
                long length = fileData.Length;
                sizeLength = length;
                try
                {
                    global::System.Security.Cryptography.SHA1CryptoServiceProvider SHA = new global::System.Security.Cryptography.SHA1CryptoServiceProvider();
                    var tempHashStr = SHA.ComputeHash(fileData);
                    hashStr = tempHashStr;
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Rereads the target's Manifest.mbdb and recomputes the hash of the record whose key
        /// equals dbKey. The manifest is rewritten even when no record matches, but nothing is
        /// written if reading returns null.
        /// </summary>
        protected void UpdateTargetBackupItemMBDBFile(string targetBackupPath, string dbKey)
        {
            List<MBFileRecord> mbFileRecords = mbdb.ReadMBDB(targetBackupPath, null);
            if (mbFileRecords != null)
            {
                var tempMBFileRecord = mbFileRecords.Find(p => p.key == dbKey);
                if (tempMBFileRecord != null)
                {
                    string manifestDBPath = Path.Combine(targetBackupPath, dbKey);
                    if (File.Exists(manifestDBPath))
                    {
                        var hashStr = mbdb.UpdateMBDBContentFileInfo(manifestDBPath, tempMBFileRecord);
                        tempMBFileRecord.DataHash = hashStr;
                    }
                }
                WriteNewBackupItemMbdbFiles(mbFileRecords, targetBackupPath);
            }
        }

        /// <summary>
        /// Merges (or, with isClone, clones) the source backup's database into the DAL's working
        /// copy, then puts that copy into the target backup. A failed merge or clone is logged and
        /// returns false before the copy reaches the target.
        /// </summary>
        protected bool TransferDataBase(BackupDataDAL recoverDataDal, bool isClone)
        {
            if (recoverDataDal == null)
            {
                LogMessager.WriteInfo("DataDAL is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelp.SourceBackupPath) || string.IsNullOrEmpty(infoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // Outside iCloud9 backups, the DAL reads source info from the encrypted folder only
            // when the source is encrypted and a merge is running. Clones and unencrypted sources
            // use SourceBackupPath. For iCloud9 backups, only the source version is set.
            if (!infoHelp.IsiCloud9Backup)
                recoverDataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion, (infoHelp.IsSourceBackupEncrypted && !isClone ? infoHelp.SourceBackupEncrypted : infoHelp.SourceBackupPath));
            else
                recoverDataDal._sourceVersion = infoHelp.SourceiOSVersion;
            try
            {
                if (isClone)
                    recoverDataDal.CloneDataBaseTables();
                else
                    recoverDataDal.MergeDadaBaseTables();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer data base failed. Message:" + ex.ToString());
                return false;
            }
            // UpdateDataBaseManifest logs its own failures, so true here means the merge or clone
            // succeeded, not that the target backup was updated.
            UpdateDataBaseManifest(recoverDataDal);
            return true;
        }

        /// <summary>
        /// Copies the DAL's working database over its file in the target backup and records the
        /// new size and hash in the target's Manifest.db (iOS 10+) or Manifest.mbdb.
        /// </summary>
        protected void UpdateDataBaseManifest(BackupDataDAL recoverDataDal)
        {
            string targetBackupPath = InfoHelpSingle.CreateInstence().TargetBackupPath;
            try
            {
                if (string.IsNullOrEmpty(targetBackupPath) || string.IsNullOrEmpty(recoverDataDal.dbKeyName))
                    return;
                // From iOS 10, backup files sit in a subfolder named by the key's first two
                // characters; a key "abcdef" becomes target/ab/abcdef. Before iOS 10, folder is
                // the backup root.
                string folder = recoverDataDal.isOverTenVersion ? Path.Combine(targetBackupPath, recoverDataDal.dbKeyName.Substring(0, 2)) : targetBackupPath;
                string targetPath = Path.Combine(folder, recoverDataDal.dbKeyName);
                // The copy is skipped when the working database is missing or already is the
                // target file, compared by full path. The manifest update below still runs.
                if (File.Exists(recoverDataDal.dbPath) && !string.Equals(Path.GetFullPath(recoverDataDal.dbPath), Path.GetFullPath(targetPath)))
                {
                    Directory.CreateDirectory(folder);
                    File.Copy(recoverDataDal.dbPath, targetPath, true);
                }
                if (recoverDataDal.isOverTenVersion)
                {
                    long blockOffset;
                    byte[] compressedBlockResult;
                    // Passing folder, not the backup root, lets UpdateManifestDBFile find the file
                    // in its subfolder. Despite their names, blockOffset and compressedBlockResult
                    // hold the file size and the SHA-1 hash that are handed to UpdateManifestDB.
                    UpdateManifestDBFile(folder, recoverDataDal.dbKeyName, out blockOffset, out compressedBlockResult);
                    recoverDataDal.UpdateManifestDB(targetBackupPath, recoverDataDal.dbKeyName, blockOffset, compressedBlockResult);
                }
                else
                    UpdateTargetBackupItemMBDBFile(folder, recoverDataDal.dbKeyName);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Update manifest failed. Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens and closes a SQLite connection to test that the file can be opened. Errors are
        /// logged, not thrown, and a full garbage collection runs afterwards in every case.
        /// </summary>
        protected void CheckDBIsOpen(string dbPath)
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                    {
                        connection.Open();
                        if (global::System.Data.ConnectionState.Open == connection.State)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
            }
            global::System.GC.Collect();
        }

        /// <summary>
        /// Resolves a key in a fixed order: an encrypted source is decrypted, then an incremental
        /// lookup is used when _isIncrease is set, and otherwise the version-based layout applies.
        /// Any exception gives "", which includes keys shorter than two characters when a subfolder
        /// is needed.
        /// </summary>
        public string GetSourceFilePath(string keyName)
        {
            string filePath = "";
            try
            {
                InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
                if (infoHelp.IsSourceBackupEncrypted)
                {
                    filePath = DecryptAttachmen(keyName);
                }
                else
                {
                    if (_isIncrease)
                    {
                        filePath = GetIncreaseBackupNewStr(keyName);
                    }
                    else
                    {
                        if (infoHelp.SourceiOSVersion.Major >= 10)
                        {
                            filePath = Path.Combine(infoHelp.SourceBackupPath, keyName.Substring(0, 2), keyName);
                        }
                        else
                        {
                            filePath = Path.Combine(infoHelp.SourceBackupPath, keyName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("GetRealFilePath Error:" + ex.ToString());
            }
            return filePath;
        }

        /// <summary>
        /// Looks for the encrypted file first in the flat layout, then in the two-character
        /// subfolder. The decrypted copy goes to the same relative path under SourceBackupPath. The
        /// destination path is returned even when the source file, its record or a DecriptionAbove4
        /// manager is missing, so the file it names may not exist.
        /// </summary>
        public string DecryptAttachmen(string fileName)
        {
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            DataCachesSingle dataCache = DataCachesSingle.CreateInstence();
            var tempFilepath = Path.Combine(infoHelp.SourceBackupEncrypted, fileName);
            var decryFilePath = Path.Combine(infoHelp.SourceBackupPath, fileName);
            if (!File.Exists(tempFilepath))
            {
                tempFilepath = Path.Combine(infoHelp.SourceBackupEncrypted, fileName.Substring(0, 2), fileName);
                // The output subfolder is created before decryption, even if the encrypted file
                // then turns out to be absent.
                Directory.CreateDirectory(Path.Combine(infoHelp.SourceBackupPath, fileName.Substring(0, 2)));
                decryFilePath = Path.Combine(infoHelp.SourceBackupPath, fileName.Substring(0, 2), fileName);
            }
            if (File.Exists(tempFilepath))
            {
                object manager = dataCache.GetDecriptionAbove4(infoHelp.SourceBackupEncrypted);
                var mFile = dataCache.GetBackupFileRecord(infoHelp.SourceBackupEncrypted, fileName);
                if (mFile != null)
                {
                    var decriptionManager = manager as DecriptionAbove4;
                    if (decriptionManager != null)
                    {
                        decriptionManager.DecryptSingleFile(mFile, tempFilepath, decryFilePath, true);
                    }
                }
            }
            return decryFilePath;
        }

        /// <summary>
        /// Checks each incremental folder in the flat layout, then in the two-character subfolder.
        /// For a found file, it returns the file in place when unencrypted, or a copy decrypted
        /// into UnlockDir. A missing record or decrypt tool ends the whole search with "" rather
        /// than trying later folders.
        /// </summary>
        public string GetIncreaseBackupNewStr(string keyName)
        {
            string sourceFilePath = "";

            try
            {
                if (_backupInfo != null && !string.IsNullOrEmpty(keyName))
                {
                    var tempFilepath = "";
                    var decryFilePath = "";
                    foreach (var increasePath in _backupInfo.IncreasePathList)
                    {
                        tempFilepath = Path.Combine(increasePath, keyName);
                        decryFilePath = Path.Combine(_backupInfo.UnlockDir, keyName);
                        if (!File.Exists(tempFilepath))
                        {
                            tempFilepath = Path.Combine(increasePath, keyName.Substring(0, 2), keyName);
                            // A subfolder under UnlockDir is created for every folder where the
                            // flat lookup misses, whether or not the file is found there.
                            Directory.CreateDirectory(Path.Combine(_backupInfo.UnlockDir, keyName.Substring(0, 2)));
                            decryFilePath = Path.Combine(_backupInfo.UnlockDir, keyName.Substring(0, 2), keyName);
                        }
                        if (File.Exists(tempFilepath))
                        {
                            if (_backupInfo.IsEncrypt)
                            {
                                var mFile = _backupInfo.FileRecordList?.Find(p => p.key == keyName);
                                if (mFile == null)
                                {
                                    break;
                                }

                                var decriptionManager = _backupInfo.DecryptTool as DecriptionAbove4;
                                if (decriptionManager == null)
                                {
                                    break;
                                }

                                decriptionManager.DecryptSingleFile(mFile, tempFilepath, decryFilePath, true);
                                sourceFilePath = decryFilePath;
                                break;
                            }
                            else
                            {
                                sourceFilePath = tempFilepath;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through, such as a key shorter than two characters, yields an
                // empty path instead of throwing.
                sourceFilePath = "";
                LogMessager.WriteInfo("GetIncreaseBackupNewStr Error: " + ex.ToString());
            }

            return sourceFilePath;
        }
    }

    /// <summary>
    /// One entry in the path lists that CreateAssociationPath builds. Only code in the same
    /// assembly can change SourcePath, which starts equal to Path.
    /// </summary>
    public class AssociationPathModel
    {
        public string Path
        {
            get; set;
        }

        public bool IsFile
        {
            get; set;
        }

        public string SourcePath
        {
            get; internal set;
        }
    }
}
