/*
 * Builds and caches lists of ManifestDataModel entries describing the files in an iOS backup
 * folder. ReadManifestDataBaseNew keys its cache by folder path and by the MD5 of Manifest.db or
 * Manifest.mbdb, and on a miss it runs ReadManifestDataBase on a temporary ManifestManager. That
 * method groups MBFileRecord entries by domain, queues one thread-pool work item per group, and
 * polls once a second until every group has reported back. Each work item fills its models through
 * GetBackUpFileInfo, then appends them to the shared list and result dictionary under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.Tool;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using System.IO;
using iOSBackup.Manifest.Model;

namespace ToolsHelper.BackupTools
{
    /// <summary>
    /// Cache entry that ties a backup folder path to the MD5 of its manifest file and to the models
    /// read from it.
    /// </summary>
    class BackupCacheModel
    {
        public List<ManifestDataModel> Datas { get; set; } = new List<ManifestDataModel>();
        public string FolderPath { get; set; }

        public string MD5 { get; set; }
        /// <summary>
        /// Empties the model list but keeps FolderPath and MD5, so an emptied entry fails the
        /// non-empty check and is rebuilt on the next read.
        /// </summary>
        internal void Clear()
        {
            if (Datas != null)
            {
                Datas.Clear();
            }
        }

        /// <summary>
        /// Refreshes an existing entry in place: the passed models are copied into the current
        /// Datas list and the new manifest hash is recorded.
        /// </summary>
        internal void Update(string key, List<ManifestDataModel> mbFileModelList)
        {
            Datas.Clear();
            this.MD5 = key;
            Datas.AddRange(mbFileModelList);
        }
    }
    /// <summary>
    /// Either used as a lazily created shared instance via CreateInstence or constructed directly;
    /// ReadManifestDataBaseNew creates throwaway instances for each rebuild.
    /// </summary>
    public class ManifestManager
    {
        /// <summary>
        /// Selects the manifest format. At major 10 and above records come from MbFileList and
        /// files sit in two-level paths; below 10, records are read from the backup root through
        /// mbdb.ReadMBDB when MbFileList is still null.
        /// </summary>
        public Version iosVersion = null;
        public List<MBFileRecord> MbFileList;

        public List<ManifestDataModel> MbFileModelList = new List<ManifestDataModel>();
        public string BackUpFolder = "";
        /// <summary>
        /// Number of domain groups whose work item has finished; reset by each ReadManifestDataBase
        /// call and compared with the group count to end its wait.
        /// </summary>
        private int readCount = 0;
        private bool isError = false;
        /// <summary>
        /// Shared instance handed out by CreateInstence; CleanData sets it back to null, so the
        /// next call creates a new one.
        /// </summary>
        private static ManifestManager _instence;
        private object readLock = new object();
        /// <summary>
        /// Per-folder cache; a changed hash updates the folder's existing entry, so only one entry
        /// is added per folder path.
        /// </summary>
        List<BackupCacheModel> manifeastDictionary = new List<BackupCacheModel>();

        public static ManifestManager CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new ManifestManager();
                return _instence;
            }
            else
                return _instence;
        }

        public ManifestManager(string backupDir)
        {
            this.BackUpFolder = backupDir;
        }
        public ManifestManager()
        {
        }

        /// <summary>
        /// Clears and drops the model list, empties every cache entry and the cache itself, and
        /// detaches the shared instance. MbFileModelList stays null afterwards until
        /// ReadManifestDataBase recreates it.
        /// </summary>
        public void CleanData()
        {
            if (MbFileModelList != null)
            {
                MbFileModelList.Clear();
            }
            MbFileModelList = null;
            foreach (var d in manifeastDictionary)
            {
                d.Clear();
            }
            manifeastDictionary.Clear();
            _instence = null;
        }

        /// <summary>
        /// Returns the cached models for folder p, rebuilding them when no entry matches both the
        /// folder and the current manifest hash, or when the matching entry is empty. An empty
        /// path, or a folder with neither manifest file, yields a new empty list that is not
        /// cached.
        /// </summary>
        public List<ManifestDataModel> ReadManifestDataBaseNew(string p, Func<List<MBFileRecord>> reloadManifest = null)
        {
            var backupFolder = p;
            if (string.IsNullOrEmpty(backupFolder))
            {
                return new List<ManifestDataModel>();
            }

            // Serializes cache checks and rebuilds on this instance, so concurrent callers do not
            // read the same manifest twice.
            lock (readLock)
            {
                string Key = GetBackupMD5(backupFolder);
                if (string.IsNullOrEmpty(Key))
                    return new List<ManifestDataModel>();
                BackupCacheModel backupCache = new BackupCacheModel();
                backupCache.FolderPath = backupFolder;
                // A hit needs the same path, the same MD5 and at least one model; e.g. a folder
                // whose Manifest.db changed since the last read fails the MD5 test and is read
                // again.
                if (!manifeastDictionary.Any(o => o.FolderPath.Equals(backupCache.FolderPath) && o.MD5.Equals(Key) && o.Datas.Count > 0))
                {
                    List<MBFileRecord> mbFiles = new List<MBFileRecord>();
                    ManifestManager tempManager = new ManifestManager();

                    // iosVersion is dereferenced here, so it must be set before calling. At major
                    // 10 and above the records come from reloadManifest when given, otherwise from
                    // this instance's MbFileList, and are copied into a new list for the temporary
                    // manager; below 10 the temporary manager reads the records itself.
                    if (iosVersion.Major >= 10)
                    {
                        if (reloadManifest != null)
                        {
                            this.MbFileList = reloadManifest();
                        }
                        if (MbFileList != null)
                        {
                            foreach (var model in MbFileList)
                            {
                                mbFiles.Add(model);
                            }
                        }
                        tempManager.MbFileList = mbFiles;
                    }
                    tempManager.iosVersion = iosVersion;
                    tempManager.BackUpFolder = backupFolder;
                    tempManager.ReadManifestDataBase();

                    // Reuses the folder's existing entry instead of adding a second one for the
                    // same path.
                    if (manifeastDictionary.Any(o => o.FolderPath.Equals(backupCache.FolderPath)))
                    {
                        manifeastDictionary.FirstOrDefault(o => o.FolderPath.Equals(backupCache.FolderPath)).Update(Key, tempManager.MbFileModelList);
                    }
                    else
                    {
                        manifeastDictionary.Add(new BackupCacheModel() { FolderPath = backupCache.FolderPath, MD5 = Key, Datas = tempManager.MbFileModelList });
                    }
                }
            }
            // Runs after the lock is released and returns the cached list itself, not a copy, so
            // callers share that list with the cache.
            return manifeastDictionary.FirstOrDefault(o => o.FolderPath.Equals(backupFolder)).Datas;
        }

        /// <summary>
        /// Hashes Manifest.db when it exists, otherwise Manifest.mbdb; returns an empty string when
        /// neither exists, which the caller treats as no readable backup.
        /// </summary>
        private string GetBackupMD5(string backupFolder)
        {
            string md5 = "";
            var manifestDbPath = Path.Combine(backupFolder, "Manifest.db");
            if (File.Exists(manifestDbPath))
            {
                md5 = CommonTools.GetFileMd5(manifestDbPath);
            }
            else
            {
                manifestDbPath = Path.Combine(backupFolder, "Manifest.mbdb");
                if (File.Exists(manifestDbPath))
                    md5 = CommonTools.GetFileMd5(manifestDbPath);
            }
            return md5;
        }

        private object _lockAddMbFile = new object();

        /// <summary>
        /// Rebuilds MbFileModelList for BackUpFolder and also returns the same models grouped by
        /// domain. An empty or missing folder yields an empty dictionary; an exception is logged
        /// and whatever was collected up to that point is returned.
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> ReadManifestDataBase()
        {
            this.readCount = 0;
            this.isError = false;
            // Clearing the existing list instead of replacing it means any other reference to this
            // list sees the refreshed contents.
            if (MbFileModelList != null && MbFileModelList.Count > 0)
            {
                MbFileModelList.Clear();
            }
            if (MbFileModelList == null)
            {
                MbFileModelList = new List<ManifestDataModel>();
            }
            Dictionary<string, List<ManifestDataModel>> dic = new Dictionary<string, List<ManifestDataModel>>();
            try
            {
                if (!string.IsNullOrEmpty(BackUpFolder))
                {

                    if (Directory.Exists(BackUpFolder))
                    {
                        string backupRoot = "";
                        // For a folder ending in DBTemp the models point at its parent, e.g.
                        // X/DBTemp resolves to X.
                        if (BackUpFolder.EndsWith("DBTemp"))
                        {
                            backupRoot = Path.GetDirectoryName(BackUpFolder);
                        }
                        else
                        {
                            backupRoot = BackUpFolder;
                        }
                        // Only pre-10 backups with no preset list read records here; a null
                        // iosVersion skips this step and leaves MbFileList as it was.
                        if (MbFileList == null && iosVersion != null && iosVersion.Major < 10)
                        {
                            this.MbFileList = mbdb.ReadMBDB(backupRoot, null);
                        }

                        if (MbFileList != null && MbFileList.Count > 0)
                        {
                            var groupMbFile = MbFileList.GroupBy(p => p.Domain);

                            // Local lock shared by every work item queued in this call, used only
                            // to guard the readCount increments.
                            object lockCount = new object();
                            foreach (var item in groupMbFile)
                            {
                                var records = item.ToList();

                                // One work item per domain; the tuple passes the group, the result
                                // dictionary, the counter lock and the root path to
                                // CreateManifestDataModel.
                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CreateManifestDataModel), (item, dic, lockCount, backupRoot));
                            }

                            // Polls once a second until the finished count equals the number of
                            // groups. Each work item increments the count even after an exception,
                            // so a failing group does not stall this loop.
                            while (true)
                            {
                                if (groupMbFile.Count() == readCount || isError)
                                {
                                    break;
                                }
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (iosVersion == null)
                {
                    LogMessager.WriteInfo(string.Format("ReadManifestDataBase failed.Version:{0},Message:{1},Stack:{2}", null, ex.Message, ex.StackTrace));
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("ReadManifestDataBase failed.Version:{0},Message:{1},Stack:{2}", iosVersion.ToString(), ex.Message, ex.StackTrace));
                }
            }
            return dic;
        }

        /// <summary>
        /// Worker callback that builds one model per record in a domain group, then publishes the
        /// whole group at once, so MbFileModelList and the dictionary gain that domain's models
        /// together.
        /// </summary>
        private void CreateManifestDataModel(object state)
        {
            var (item, dic, lockCount, backupRoot) = ((System.Linq.IGrouping<string, MBFileRecord>, Dictionary<string, List<ManifestDataModel>>, object, string))state;

            try
            {
                
                List<ManifestDataModel> manifestDataList = new List<ManifestDataModel>();
                foreach (var record in item)
                {
                    ManifestDataModel manifestDataItem = new ManifestDataModel(record);
                    manifestDataItem.Filekey = record.key;
                    manifestDataItem.FilePath = record.Path;
                    manifestDataItem.BackupPath = backupRoot;
                    manifestDataItem.FileDomain = record.Domain;
                    GetBackUpFileInfo(backupRoot, record.key, record.Path, manifestDataItem);
                    manifestDataList.Add(manifestDataItem);
                }
                // Shared by all work items, because List and Dictionary are not safe for
                // concurrent writes; GroupBy yields each domain once, so each key is added once.
                lock (_lockAddMbFile)
                {
                    MbFileModelList.AddRange(manifestDataList);
                    dic.Add(item.Key, manifestDataList);
                }
            }
            catch (Exception ex)
            {
                WriteLog("create model failed, domain: " + item.Key + ", message: "+ex.Message);
            }
            // Counted after success or failure alike, so the waiting loop in ReadManifestDataBase
            // always reaches the group count.
            lock (lockCount)
            {
                readCount++;
            }
            
           
        }
        /// <summary>
        /// Sets the on-disk location and, when the file exists, its name, size and time. At major
        /// 10 and above the file sits in a subfolder named by the key's first two characters, e.g.
        /// key ab12 maps to root/ab/ab12; earlier versions use root/key.
        /// </summary>
        private void GetBackUpFileInfo(string BackUpFolder, string key, string path, ManifestDataModel ManifestDataItem)
        {
            if (string.IsNullOrEmpty(BackUpFolder)) { return; }

            string backup_file_path = "";
            if (iosVersion.Major >= 10)
            {
                backup_file_path = Path.Combine(Path.Combine(BackUpFolder, key.Substring(0, 2)), key);
            }
            else
            {
                backup_file_path = Path.Combine(BackUpFolder, key);
            }
            ManifestDataItem.FileBackUpPath = backup_file_path; //文件在设备中存放路径
            if (File.Exists(backup_file_path))
            {
                // The name is the last segment after '/', with forbidden file-name characters
                // stripped when any are present.
                string[] pathArray = path.Split('/');
                if (pathArray != null && pathArray.Length > 0)
                {
                    string fileName = pathArray[pathArray.Length - 1];
                    if (CheckSpecialChar(fileName, false))
                    {
                        fileName = GetCurrentCharsName(fileName, false);
                    }
                    ManifestDataItem.FileName = fileName;
                }
                try
                {
                    FileInfo fi = new FileInfo(backup_file_path);
                    ManifestDataItem.FileSize = fi.Length;
                    // EditTime uses the backup file's creation time, not its modification time,
                    // formatted as yyyy-MM-dd HH:mm:ss.
                    ManifestDataItem.EditTime = fi.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception es)
                {
                    LogMessager.WriteInfo("Manifest file size and tiem exception:" + es.Message);
                }
                ManifestDataItem.IsFile = true;
                ManifestDataItem.IsFileExist = true;
            }
            else
            {
                // When the backup file is missing, EditTime is read from the backup folder path
                // instead and IsFile keeps whatever value it already had.
                FileInfo backupFolderInfo = new FileInfo(BackUpFolder);
                ManifestDataItem.EditTime = backupFolderInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                ManifestDataItem.IsFileExist = false;
            }
        }

        /// <summary>
        /// Reports whether the string contains any of the characters Windows forbids in file names;
        /// folder mode also flags '.', and the scan stops at the first match.
        /// </summary>
        public bool CheckSpecialChar(string ValidateString, bool Folder)
        {
            string[] MatchChar = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };
            string[] MatchFolderChar = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", "." };
            bool hasSpecialChar = false;

            if (Folder)
            {
                foreach (string item in MatchFolderChar)
                {
                    if (ValidateString.Contains(item))
                    {
                        hasSpecialChar = true;
                        break;
                    }
                }
                return hasSpecialChar;
            }

            foreach (string item in MatchChar)
            {
                if (ValidateString.Contains(item))
                {
                    hasSpecialChar = true;
                    break;
                }
            }
            return hasSpecialChar;
        }

        /// <summary>
        /// 删除不合法字符后，重命名
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public string GetCurrentCharsName(string resourceName, bool isFolder)
        {
            {
                // Keeps each character that is not in the forbidden set for the chosen mode, and
                // in both modes also drops U+FFFD, DEL (0x7F), '|' and control code 5; e.g.
                // "a:b?.txt" becomes "ab.txt" for a file and "abtxt" for a folder.
                string[] validCharArr = isFolder
                    ? new string[] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", "." }
                    : new string[] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < resourceName.Length; i++)
                {
                    char item = resourceName[i];

                    int j = (Int32)item;

                    if (j == 65533) continue;
                    if (j == 0x7f) continue;
                    if (j == ((int)'|'))
                    {
                        continue;
                    }
                    if (j == 5)
                    {
                        continue;
                    }

                    Boolean isValid = true;
                    foreach (var t in validCharArr)
                    {
                        if (t == item + "")
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                        sb.Append(item);
                }
                resourceName = sb.ToString();
                
            }
            return resourceName;
        }

        /// <summary>
        /// Worker failures go to the error log with a fixed prefix that marks this class as the
        /// source.
        /// </summary>
        private void WriteLog(string message)
        {
            LogMessager.WriteError("manifest manager: " + message);
        }
    }

    /// <summary>
    /// Plain data holder for one backup file entry; its string fields start out empty rather than
    /// null, except FileDomain.
    /// </summary>
    public class ManifestDataModel
    {
        private string _filekey = "";
        private string _fileName = "";
        private string _filePath = "";
        private string _fileBackUpPath = "";
        private string _editTime = "";
        private string _decryptionPath = "";
        private string _displayFilePath = "";
        private string _displayFileName = "";
        private string _backupPath = "";
        private bool _isFileExist;
        private long _fileSize;
        private string _fileDomain;
        private MBFileRecord _mbFileRecord;
        private bool _isFile;
        public ManifestDataModel() { }

        /// <summary>
        /// Keeps the source record; the remaining fields are filled in separately by
        /// ManifestManager.
        /// </summary>
        public ManifestDataModel(MBFileRecord record)
        {
            this.MbFileRecord = record;
        }

        public string Filekey
        {
            get { return _filekey; }
            set { _filekey = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileBackUpPath
        {
            get { return _fileBackUpPath; }
            set { _fileBackUpPath = value; }
        }

        public bool IsFileExist
        {
            get { return _isFileExist; }
            set { _isFileExist = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }

        public string EditTime {
            get
            {
                return _editTime;
            }

            set
            {
                _editTime = value;
            }
        }

        public string DecryptionPath {
            get
            {
                return _decryptionPath;
            }

            set
            {
                _decryptionPath = value;
            }
        }

        public MBFileRecord MbFileRecord
        {
            get
            {
                return _mbFileRecord;
            }

            set
            {
                _mbFileRecord = value;
            }
        }

        public bool IsFile
        {
            get
            {
                return _isFile;
            }

            set
            {
                _isFile = value;
            }
        }

        public string DisplayFilePath
        {
            get
            {
                return _displayFilePath;
            }

            set
            {
                _displayFilePath = value;
            }
        }

        public string DisplayFileName
        {
            get
            {
                return _displayFileName;
            }

            set
            {
                _displayFileName = value;
            }
        }

        public string BackupPath
        {
            get
            {
                return _backupPath;
            }

            set
            {
                _backupPath = value;
            }
        }
    }
}
