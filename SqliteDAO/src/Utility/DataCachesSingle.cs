/*
 * Keeps one process-wide cache, reached through CreateInstence, with two separate parts. One is a
 * per-device table from DBTypeEnum to a database file path; the other is a list of UnlockModel
 * records for unlocked backups. Database paths are added once and read back by device ID and type.
 * Unlock records are added or replaced by their source path (UnlockBackupPath), and lookups return
 * the password, file records, description or unlocked folder. GetBackupPassword and
 * GetBackupFileRecord match only the source path; the other lookups also accept the unlocked
 * copy's path (UnlockedBackupPath). ClearCaches empties both parts.
 */
namespace SqliteDAO.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using SqliteDAO.Interface;
    using SqliteDAO.Model.CacheModel;
    using ToolsHelper.SysLog;

    public class DataCachesSingle
    {
        private static DataCachesSingle _instence;
        /// <summary>
        /// Outer key is the device ID, inner key the database type, and each pair keeps the first
        /// path added for it.
        /// </summary>
        private Dictionary<string, Dictionary<DBTypeEnum, string>> _dbPathDict =
            new Dictionary<string, Dictionary<DBTypeEnum, string>>();

        private object lockReadManifest = new object();

        //父路径依据source不同而不同
        private List<UnlockModel> unlockFileCacheList = new List<UnlockModel>();

        /// <summary>
        /// Created on the first call; every later call returns that same instance with its cached
        /// data.
        /// </summary>
        public static DataCachesSingle CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new DataCachesSingle();
                return _instence;
            }

            return _instence;
        }

        public Dictionary<string, Dictionary<DBTypeEnum, string>> DbPathDict
        {
            get
            {
                return _dbPathDict;
            }
            set
            {
                _dbPathDict = value;
            }
        }

        public void AddDataBasePathToCaches(DBTypeEnum dbTypeEnum, string dbPath, string deviceID)
        {
            if (string.IsNullOrEmpty(deviceID))
            {
                return;
            }

            if (string.IsNullOrEmpty(dbPath))
            {
                return;
            }

            try
            {
                // A second path for a device and type already present is ignored, not overwritten,
                // and raises no error.
                lock (this)
                {
                    if (!this.DbPathDict.ContainsKey(deviceID))
                    {
                        this.DbPathDict.Add(
                            deviceID,
                            new Dictionary<DBTypeEnum, string>() { { dbTypeEnum, dbPath } });
                    }
                    else if (!this.DbPathDict[deviceID].ContainsKey(dbTypeEnum))
                    {
                        this.DbPathDict[deviceID].Add(dbTypeEnum, dbPath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteWarn(string.Format("Add DataBase to Caches Warn:{0}", ex));
            }

        }

        public string GetDataBasePath(DBTypeEnum dbTypeEnum, string deviceID)
        {
            // Returns "" when the device or type is missing; a null deviceID makes ContainsKey
            // throw ArgumentNullException.
            if (this.DbPathDict.ContainsKey(deviceID)
                && this.DbPathDict[deviceID].ContainsKey(dbTypeEnum))
            {
                return this.DbPathDict[deviceID][dbTypeEnum];
            }

            return "";
        }

        /// <summary>
        /// Clears the caches.
        /// </summary>
        public void ClearCaches(string deviceID = "")
        {
            if (DbPathDict.Count > 0)
            {
                DbPathDict.Clear();
            }

            // Each record's FileRecords is emptied in place before the list is dropped, which also
            // empties any list earlier handed out by GetBackupFileRecords.
            unlockFileCacheList.ForEach(p => { p.FileRecords.Clear(); });
            unlockFileCacheList.Clear();
        }

        /// <summary>
        /// Adds the backup unlock record.
        /// </summary>
        /// <param name="model">The model.</param>
        public void AddBackupUnlockData(UnlockModel model)
        {
            // Matches on the source path only. The older record's FileRecords is emptied in place,
            // so holders of that list see it empty, and the new model goes to the end of the list.
            UnlockModel existModel = this.unlockFileCacheList.FirstOrDefault(p => model.UnlockBackupPath == p.UnlockBackupPath);
            if (existModel != null)
            {
                existModel.FileRecords?.Clear();
                this.unlockFileCacheList.Remove(existModel);
            }

            unlockFileCacheList.Add(model);
        }

        public string GetBackupPassword(string foldePath)
        {
            string password = "";
            if (!string.IsNullOrEmpty(foldePath))
            {
                // Compares only the source path: an unknown path gives null, while a null or empty
                // path gives "".
                password = this.unlockFileCacheList.FirstOrDefault(p => foldePath == p.UnlockBackupPath)?.BackupPassword;
            }

            return password;
        }

        public List<iOSBackup.Manifest.Model.MBFileRecord> GetBackupFileRecords(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return null;
            }

            // Returns the cached list itself, not a copy, so a later replace or clear empties what
            // the caller holds; null when nothing matches.
            return this.unlockFileCacheList.FirstOrDefault(p => p.UnlockBackupPath == folderPath || p.UnlockedBackupPath == folderPath)?.FileRecords;
        }

        /// <summary>
        /// Gets the backup file record.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>MBFileRecord.</returns>
        public iOSBackup.Manifest.Model.MBFileRecord GetBackupFileRecord(string folderPath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }


            iOSBackup.Manifest.Model.MBFileRecord mbRecord = null;
            // Searches only the record whose source path matches, comparing each file record's
            // key. The scan stops at that record whether or not the file was found, so the result
            // is the matching record or null.
            for (int i = 0; i < unlockFileCacheList.Count; i++)
            {
                if (unlockFileCacheList[i].UnlockBackupPath == folderPath)
                {
                    for (int j = 0; j < unlockFileCacheList[i].FileRecords.Count; j++)
                    {
                        if (unlockFileCacheList[i].FileRecords[j].key == fileName)
                        {
                            mbRecord = unlockFileCacheList[i].FileRecords[j];
                            break;
                         }
                    }
                    break;
                }
            }

            return mbRecord;
        }

        /// <summary>
        /// Gets the decription above4.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>System.Object.</returns>
        public object GetDecriptionAbove4(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return null;
            }

            // Accepts either the source or the unlocked path and returns the record's description
            // as an untyped object, or null.
            return this.unlockFileCacheList.FirstOrDefault(p => p.UnlockBackupPath == folderPath || p.UnlockedBackupPath == folderPath)?.Decription;
        }

        /// <summary>
        /// Determines whether [is exists record] [the specified folder path].
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>bool.</returns>
        public bool IsExistsRecord(string folderPath)
        {
            if (this.unlockFileCacheList.FirstOrDefault(p => p.UnlockBackupPath == folderPath || p.UnlockedBackupPath == folderPath) != null)
            {
                return true;
            }

            return false;
        }

        public string GetUnlockedFolderPath(string sourceFolderPath)
        {
            // Given either path, returns the unlocked copy's path, so passing an unlocked path
            // returns that same path; null when unknown.
            return this.unlockFileCacheList.FirstOrDefault(p => p.UnlockBackupPath == sourceFolderPath || p.UnlockedBackupPath == sourceFolderPath)?.UnlockedBackupPath;
        }

        public void RemoveBackupRecord(string folderPath)
        {
            // Unlike AddBackupUnlockData, removal leaves the record's FileRecords intact, so lists
            // already handed out stay filled.
            UnlockModel existModel = this.unlockFileCacheList.FirstOrDefault(p => p.UnlockBackupPath == folderPath || p.UnlockedBackupPath == folderPath);
            if (existModel != null)
            {
                this.unlockFileCacheList.Remove(existModel);
            }
        }
    }
}
