/*
 * Writes call history into a target device backup and then updates the backup's manifest to match
 * the changed database files. StartMergeData, StartCloneData and StartInsertData each change the
 * call database through CallHistoryDataDAL. UpdateCallManifest then copies that database into the
 * target backup and updates the manifest records for both the call database and the call contact
 * database, on the source side and the target side. When the target runs iOS 13 or later,
 * StartMergeData takes a separate route: InsertDataToIos13 copies fixed files from the source
 * backup and adds their rows to the target Manifest.db. Paths and versions come from the shared
 * InfoHelpSingle instance.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using ToolsHelper.SysLog;
using DeviceRecoverDLL.Utility;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.CallHistory
{
    using System = global::System;
    public class CallRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        /// <summary>
        /// Data access for the call database. When it is null, every public entry point logs and
        /// returns false.
        /// </summary>
        private CallHistoryDataDAL _recoverDataDal;

        /// <summary>
        /// 恢复详情
        /// </summary>
        public CallRecoverDetail(CallHistoryDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// 恢复详情
        /// </summary>
        public CallRecoverDetail(CallHistoryDataDAL recoverDataDal, IncreaseBackupInfo backupInfo)
        {
            this._recoverDataDal = recoverDataDal;
            // Stores the incremental backup info in the inherited field and marks the instance as
            // incremental.
            _backupInfo = backupInfo;
            _isIncrease = true;
        }

        #region 公共方法

        /// <summary>
        /// 按原有备份路径还原
        /// </summary>
        /// <returns></returns>
        public bool StartMergeData()
        {

            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            // Both backup paths are required, also for the iOS 13 route, which may read the source
            // backup's Manifest.db.
            if (string.IsNullOrEmpty(infoHelp.SourceBackupPath) || string.IsNullOrEmpty(infoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // The target's major version picks the route. Version 13 or later goes through
            // InsertDataToIos13 and skips both the table merge and UpdateCallManifest; earlier
            // targets merge tables and then update the manifest.
            if (infoHelp.TargetIOSVersion.Major >= 13)
            {
                // Errors on this route are logged, and the method still goes on to return true.
                try
                {
                    LogMessager.WriteInfo("----Step----: Merge CallHistoryData To 13 start");

                    this.InsertDataToIos13();

                    LogMessager.WriteInfo("----Step----: Merge CallHistoryData To 13 finished");

                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo("Insert call data To 13 Failed. Message:" + e.ToString());
                }
            }
            else
            {
                // For a regular source backup, the data access object is given the source version
                // and a location: SourceBackupEncrypted when the source is encrypted, otherwise
                // SourceBackupPath. For the other case, only the source version is set.
                if (!infoHelp.IsiCloud9Backup)
                {
                    _recoverDataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion,
                        infoHelp.IsSourceBackupEncrypted ? infoHelp.SourceBackupEncrypted : infoHelp.SourceBackupPath);
                }
                else
                {
                    _recoverDataDal._sourceVersion = infoHelp.SourceiOSVersion;
                }
                try
                {
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData start");

                    _recoverDataDal.MergeDadaBaseTables();

                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData finished");
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                    return false;
                }
                // Reached only when the merge went through, so the manifest gets the merged
                // database file.
                UpdateCallManifest();
            }
            return true;
        }

        /// <summary>
        /// 按原有备份路径还原
        /// </summary>
        /// <returns></returns>
        public bool StartCloneData()
        {
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            if (string.IsNullOrEmpty(infoHelp.SourceBackupPath) || string.IsNullOrEmpty(infoHelp.TargetBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // Unlike StartMergeData, this passes SourceBackupPath whether or not the source is
            // encrypted, and it has no separate route for newer targets.
            if (!infoHelp.IsiCloud9Backup)
            {
                _recoverDataDal.GetSourceBackupInfo(infoHelp.SourceiOSVersion,
                   infoHelp.SourceBackupPath);
            }
            else
            {
                _recoverDataDal._sourceVersion = infoHelp.SourceiOSVersion;
            }
            try
            {
                LogMessager.WriteInfo("----Step----:Clone CallHistoryData start");

                _recoverDataDal.CloneDataBaseTables();

                LogMessager.WriteInfo("----Step----:Clone CallHistoryData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                return false;
            }
            UpdateCallManifest();

            return true;
        }

        /// <summary>
        /// Inserts the given records into the call database. An insert error is only logged; the
        /// manifest is updated and true is returned either way.
        /// </summary>
        public bool StartInsertData(List<CallHistoryModel> insertData)
        {
            LogMessager.WriteInfo("StartInsertData method,start insert call data.");
            if (_recoverDataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }

            try
            {
                LogMessager.WriteInfo("----Step----:Insert CallData start");

                _recoverDataDal.InsertRecovertDeletedData(insertData);

                LogMessager.WriteInfo("----Step----:Insert CallData finished");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert call data failed. Message:" + ex.ToString());
            }

            this.UpdateCallManifest();

            return true;
        }

        /// <summary>
        /// Update Manifest
        /// </summary>
        private void UpdateCallManifest()
        {
            //Update manifest
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                // With no target path, nothing is copied or updated.
                if (!string.IsNullOrEmpty(infoHelp.TargetBackupPath))
                {
                    string dbFilePath = "";
                    string targetSubFolderName = "";
                    // Backups flagged isOverTenVersion keep each file in a subfolder named by the
                    // first two characters of its key, so a key starting ab goes to
                    // TargetBackupPath/ab/key. Otherwise the file sits directly under
                    // TargetBackupPath.
                    if (this._recoverDataDal.isOverTenVersion)
                    {
                        string domainName = this._recoverDataDal.dbKeyName.Substring(0, 2);
                        targetSubFolderName = Path.Combine(infoHelp.TargetBackupPath, domainName);
                        dbFilePath = Path.Combine(targetSubFolderName, this._recoverDataDal.dbKeyName);
                    }
                    else
                    {
                        targetSubFolderName = infoHelp.TargetBackupPath;
                        dbFilePath = Path.Combine(infoHelp.TargetBackupPath, this._recoverDataDal.dbKeyName);
                    }

                    // The working database at dbPath replaces the target copy. The copy is made
                    // only when TryDeleteFile reports success for the old file.
                    if (File.Exists(_recoverDataDal.dbPath))
                    {
                        FileInfo splitDbFile = new FileInfo(_recoverDataDal.dbPath);
                        if (Tools.TryDeleteFile(dbFilePath))
                        {
                            splitDbFile.CopyTo(dbFilePath);
                        }
                    }

                    // The source backup's manifest is updated for both databases as well. Its
                    // layout is chosen by the source's own major version, not by isOverTenVersion.
                    if (infoHelp.SourceiOSVersion != null)
                    {
                        string sourceBackupPath = "";
                        if (infoHelp.SourceiOSVersion.Major >= 10)
                        {
                            string domainName = this._recoverDataDal.dbKeyName.Substring(0, 2);
                            sourceBackupPath = Path.Combine(infoHelp.SourceBackupPath, domainName);
                        }
                        else
                        {
                            sourceBackupPath = infoHelp.SourceBackupPath;
                        }
                        // CheckDBIsOpen runs on both source database files before their manifest
                        // entries are updated.
                        this.CheckDBIsOpen(Path.Combine(sourceBackupPath, this._recoverDataDal.dbKeyName));
                        this.CheckDBIsOpen(Path.Combine(sourceBackupPath, this._recoverDataDal.callContactDBKeyName));
                        if (infoHelp.SourceiOSVersion.Major >= 10)
                        {
                            long dataLength;
                            byte[] key;
                            // UpdateManifestDBFile produces a length and a key for the file in the
                            // given folder, and UpdateManifestDB records them against the backup
                            // root. The contact database gets its own subfolder, taken from the
                            // first two characters of its key.
                            this.UpdateManifestDBFile(sourceBackupPath, this._recoverDataDal.dbKeyName, out dataLength, out key);
                            this._recoverDataDal.UpdateManifestDB(infoHelp.SourceBackupPath, this._recoverDataDal.dbKeyName, dataLength, key);

                            long dataContactLength;
                            byte[] contactKey;
                            string contactDomainName = this._recoverDataDal.callContactDBKeyName.Substring(0, 2);
                            string contactBackupPath = Path.Combine(infoHelp.SourceBackupPath, contactDomainName);
                            this.UpdateManifestDBFile(contactBackupPath, this._recoverDataDal.callContactDBKeyName, out dataContactLength, out contactKey);
                            this._recoverDataDal.UpdateManifestDB(infoHelp.SourceBackupPath, this._recoverDataDal.callContactDBKeyName, dataContactLength, contactKey);

                        }
                        else
                        {
                            // For source versions below 10, both databases go through the MBDB
                            // update instead of the Manifest.db pair.
                            this.UpdateTargetBackupItemMBDBFile(sourceBackupPath, this._recoverDataDal.dbKeyName);
                            this.UpdateTargetBackupItemMBDBFile(sourceBackupPath, this._recoverDataDal.callContactDBKeyName);
                        }
                    }
                    // The target side repeats the same pair of updates, choosing between the
                    // Manifest.db calls and the MBDB call by isOverTenVersion, with the subfolder
                    // computed above.
                    if (this._recoverDataDal.isOverTenVersion)
                    {
                        long dataLength;
                        byte[] key;
                        this.UpdateManifestDBFile(targetSubFolderName, this._recoverDataDal.dbKeyName, out dataLength, out key);
                        this._recoverDataDal.UpdateManifestDB(infoHelp.TargetBackupPath, this._recoverDataDal.dbKeyName, dataLength, key);

                        long dataContactLength;
                        byte[] contactKey;
                        string contactDomainName = this._recoverDataDal.callContactDBKeyName.Substring(0, 2);
                        string contactBackupPath = Path.Combine(infoHelp.TargetBackupPath, contactDomainName);
                        this.UpdateManifestDBFile(contactBackupPath, this._recoverDataDal.callContactDBKeyName, out dataContactLength, out contactKey);
                        this._recoverDataDal.UpdateManifestDB(infoHelp.TargetBackupPath, this._recoverDataDal.callContactDBKeyName, dataContactLength, contactKey);
                    }
                    else
                    {
                        this.UpdateTargetBackupItemMBDBFile(targetSubFolderName, this._recoverDataDal.dbKeyName);
                        this.UpdateTargetBackupItemMBDBFile(targetSubFolderName, this._recoverDataDal.callContactDBKeyName);
                    }
                }
            }
            catch (Exception)
            {
                // A failure at any step leaves the later steps undone; callers are not told and
                // keep their own result.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }

        /// <summary>
        /// Carries three fixed entries under Library/CallHistoryDB from the source backup into the
        /// target backup. Each entry with Flag 1 is copied into the target's two-character
        /// subfolder, and its blob is read from the source Manifest.db. Every entry that passes
        /// IsInsert then gets a new row in the target Manifest.db, and each inserted file has its
        /// manifest data updated. Finally the recovered count is taken from
        /// RecoveryCaches.CallHistoryCount. Any exception is logged and ends this step.
        /// </summary>
        private void InsertDataToIos13()
        {
            InfoHelpSingle infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            // The Id values serve both as manifest keys and as file names, and their first two
            // characters name the subfolder.
            List<CopyInfoModel> copyInfoModelList = new List<CopyInfoModel>()
            {
                new CopyInfoModel(){
                     Id="9ac59c75f6c16aefec93cdb610d94fc2c115c6cf",
                     Domain="HomeDomain",
                     Path= "Library/CallHistoryDB",
                     Flag= 2
                }, new CopyInfoModel() {
                     Id="5a4935c78a5255723f707230a451d79c540d2741",
                     Domain="HomeDomain",
                     Path="Library/CallHistoryDB/CallHistory.storedata",
                     Flag=1
                },
                new CopyInfoModel()
                {
                     Id="a3388bc3048d99c38f0f6c485177ebcc64de0514",
                     Domain="HomeDomain",
                     Path="Library/CallHistoryDB/com.apple.callhistory.databaseInfo.plist",
                     Flag=1
                }
            };
            string sourceManifestDbFilePath = "";
            string targetManifestDbFilePath = Path.Combine(infoHelp.TargetBackupPath, "Manifest.db");
            try
            {
                // Files are copied and blobs read only when the source's major version is 10 or
                // later. Otherwise the Flag 1 entries keep a null FileByte, IsInsert rejects them,
                // and only the Flag 2 entry is inserted.
                if (infoHelp.SourceiOSVersion.Major >= 10)
                {

                    if (infoHelp.IsSourceBackupEncrypted)
                    {
                        // An encrypted source backup's manifest is read from the folder returned
                        // by GetUnlockedFolderPath.
                        sourceManifestDbFilePath = Path.Combine(SqliteDAO.Utility.DataCachesSingle.CreateInstence().GetUnlockedFolderPath(infoHelp.SourceBackupPath), "Manifest.db");
                    }
                    else
                    {
                        sourceManifestDbFilePath = Path.Combine(infoHelp.SourceBackupPath, "Manifest.db");
                    }
                    foreach (var item in copyInfoModelList)
                    {
                        if (item.Flag == 1)
                        {
                            item.SourceFilePath = this.GetSourceFilePath(item.Id);
                            // The target location is TargetBackupPath, then the first two
                            // characters of the Id, then the Id; an Id starting ab lands in
                            // subfolder ab.
                            item.TargetFilePath = Path.Combine(infoHelp.TargetBackupPath, item.Id.Substring(0, 2), item.Id);
                            Tools.TryCopyFile(item.SourceFilePath, item.TargetFilePath);
                        }
                    }
                    using (SQLiteConnection connction = new SQLiteConnection("Data Source=" + sourceManifestDbFilePath + ";Version=3;"))
                    {
                        connction.Open();
                        using (SQLiteCommand command = new SQLiteCommand(connction))
                        {
                            foreach (var item in copyInfoModelList)
                            {
                                // Reads the stored blob for each entry by fileID. If several rows
                                // match, the last one read is kept; if none match, FileByte stays
                                // null.
                                command.CommandText = "select file from files where fileID=@id";
                                command.Parameters.AddWithValue("@id", item.Id);
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        item.FileByte = reader["file"] as byte[];
                                    }
                                }
                            }
                        }
                    }
                }
                using (SQLiteConnection connction = new SQLiteConnection("Data Source=" + targetManifestDbFilePath + ";Version=3;"))
                {
                    connction.Open();
                    using (SQLiteCommand command = new SQLiteCommand(connction))
                    {
                        foreach (var item in copyInfoModelList)
                        {
                            if (item.IsInsert)
                            {
                                // The insert is positional, so the files table must have exactly
                                // these columns in this order: id, domain, path, flag, file blob.
                                command.CommandText = "INSERT INTO files values (@id,@domain,@path,@flag,@file)";
                                command.Parameters.AddWithValue("@id", item.Id);
                                command.Parameters.AddWithValue("@domain", item.Domain);
                                command.Parameters.AddWithValue("@path", item.Path);
                                command.Parameters.AddWithValue("@flag", item.Flag);
                                command.Parameters.AddWithValue("@file", item.FileByte);
                                command.ExecuteNonQuery();

                            }
                        }
                    }

                }
                // Only file entries that were copied and inserted are updated, using the folder
                // each file was copied into.
                foreach (var item in copyInfoModelList)
                {
                    if (item.Flag == 1 && item.IsInsert)
                    {
                        long dataLength;
                        byte[] key;
                        this.UpdateManifestDBFile(Path.GetDirectoryName(item.TargetFilePath), item.Id, out dataLength, out key);
                        this._recoverDataDal.UpdateManifestDB(infoHelp.TargetBackupPath, item.Id, dataLength, key);
                    }
                }
                // The data access object's success count is taken from the shared cache instead of
                // being counted here.
                this._recoverDataDal.SuccessCount = RecoveryCaches.CreateInstence().CallHistoryCount;
            }
            catch (Exception es)
            {
                LogMessager.WriteInfo("Insert Call Data To Ios13 failed. " + es.ToString());
            }
        }
        /// <summary>
        /// One backup entry to carry over: its manifest key, domain and relative path, its Flag,
        /// the source and target file paths, and the blob read from the source manifest.
        /// </summary>
        class CopyInfoModel
        {
            public string Id { get; set; } = "";
            public string Domain { get; set; } = "";
            public string Path { get; set; } = "";
            public int Flag { get; set; }

            public string SourceFilePath { get; set; } = "";
            public string TargetFilePath { get; set; } = "";
            public byte[] FileByte { get; set; }

            /// <summary>
            /// A Flag 1 entry qualifies only when a blob was found and the copied file exists in
            /// the target. An entry with any other Flag always qualifies.
            /// </summary>
            public bool IsInsert
            {
                get
                {
                    bool result = false;
                    if (this.Flag == 1)
                    {
                        if (this.FileByte != null && System.IO.File.Exists(this.TargetFilePath))
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                    return result;
                }
            }
        }
        #endregion
    }
}
