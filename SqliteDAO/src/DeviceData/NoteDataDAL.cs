/*
 * Reads the Notes database out of an iOS backup. It decides whether the backup holds the new or
 * the older Notes store, resolves the database paths, and for encrypted backups decrypts a copy
 * into a DBTemp folder; it then reads folders from that database. Callers first run
 * InitNormalDataBase or InitDFUDataBase so that dbPath, dblastPath and _isNewNote are set, then
 * call QueryDataBaseData. That method opens dbPath, reports folders through AnalysisFolderEvent
 * and branches to the new or old note query on _isNewNote. The new-store test in
 * CheckiOSNotIsNewVersion checks for a fixed backup file key and then asks VerifyIsUpgrade whether
 * the database holds a local account row or a migration-state row. isOverTenVersion, set in
 * InitNormalDataBase, chooses between the flat backup layout and the one with a two-character
 * subfolder per file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using iOSBackup.Manifest.Model;
using SqliteDAO.Utility;
using SqliteDAO.Model;
using SqliteDAO.Interface;
using System.Data.SQLite;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// dbPath is the database QueryDataBaseData opens. dblastPath is filled only when the new
        /// store is detected, and then holds the path resolved for the older store's key.
        /// </summary>
        public string dbPath = "";
        public string dblastPath = "";
        private string currentPath = "";
        public string BackupPath = "";
        public string sourceDBPath = "";
        private string sourceLastDBPath = "";
        /// <summary>
        /// Once true, InitNormalDataBase skips the detection probe. InitDFUDataBase sets it to true
        /// whenever it is given a Notes path.
        /// </summary>
        public bool _isNewNote;
        public bool _sourceIsNewNote;
        /// <summary>
        /// The version of the backup being read. It picks the folder query shape and allows the iOS
        /// 13 shortcut in CheckiOSNotIsNewVersion, and InitNormalDataBase derives isOverTenVersion
        /// from it.
        /// </summary>
        private Version _iosVersion;
        /// <summary>
        /// Used instead of _iosVersion when CheckiOSNotIsNewVersion runs with isCurrent false. A
        /// null value falls back to the flat layout without a subfolder.
        /// </summary>
        public Version _sourceVersion;
        private int noteZENT = -1;
        private int attachZENT = -1;
        private int mediaZENT = -1;
        private int preViewZENT = -1;
        private int acountZENT = -1;
        private int folderZENT = -1;
        private int legacyZENT = -1;
        private int noteTargetZENT = -1;
        private int attachTargetZENT = -1;
        private int mediaTargetZENT = -1;
        private int preViewTargetZENT = -1;
        private int acountTargetZENT = -1;
        private int folderTargetZENT = -1;
        private int legacyTargetZENT = -1;
        private List<ManifestDataModel> mbFileRecords;
        public bool IsCloud9Backup;
        public bool FromiCloudBackup;
        private List<string> _noteFileList;
        private List<iCloudCacheModel> iCloudCacheList;
        public List<string> attachmentIdentifierList = new List<string>();
        public Dictionary<string, string> NoteAttachmentDic = new Dictionary<string, string>();
        private Dictionary<int, int> noteIDList = new Dictionary<int, int>();
        private Dictionary<int, int> mediaLists = new Dictionary<int, int>();
        private int localAccountID;
        private int defaultfolderID;
        private int trashFolderID;
        private Dictionary<int, int> sourceAttachNoteIDList = new Dictionary<int, int>();
        private Dictionary<int, int> _zpkList = new Dictionary<int, int>();
        /// <summary>
        /// The same "LocalAccount" identifier that VerifyIsUpgrade counts when testing for the new
        /// store.
        /// </summary>
        public string DefualtAccountZIDENTIFIER = "LocalAccount";
        private int _defualAccountZPK = -1;
        private int _defualAccountFolderZPK = -1;
        public List<SqliteDAO.Model.NoteAttachment> _noteAttList = new List<SqliteDAO.Model.NoteAttachment>();
        public event AnalysisProgressHanlder AnalysisProgressEvent;
        public event AnalysisFolderHanlder AnalysisFolderEvent;
        public string dbKeyName { get; set; }

        public string sourcedbKeyName { get; set; }
        /// <summary>
        /// Note list 
        /// </summary>
        public List<NoteModel> NoteItemList { get; set; }
        /// <summary>
        /// Attachment list
        /// </summary>
        public List<NoteAttachment> NoteAttachmentItemList { get; set; }

        public List<NoteModel> AddNoteItemList { get; set; }
        /// <summary>
        /// Stores the encryption flag and the decrypt callback that OnEventDecryptFile uses later,
        /// and hands the version to the instance returned by ManifestManager.CreateInstence().
        /// Adding a null EventDecrypt leaves the event unchanged, so unencrypted backups can omit
        /// it.
        /// </summary>
        public NoteDataDAL(string backuppath,Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
        {
            this._isEncrypt = isEncrypt;
            this.EventDecryptFile += EventDecrypt;
            this._backupPath = backuppath;
            this.BackupPath = backuppath;
            LogMessager.WriteInfo("---------Query Note Datas----------");
            this._iosVersion = iOSVersion;
            ManifestManager.CreateInstence().iosVersion = _iosVersion;
        }
        public event Func<string, bool> UnlockFileEvent;
        #region Get iCloud backup file decrypt path
        /// <summary>
        /// Check note is new version
        /// </summary>
        /// <param name="backupPath"></param>
        /// <param name="isCurrent">Is current device</param>
        /// <param name="isChangePath">Is local path</param>
        /// <returns></returns>
        public bool CheckiOSNotIsNewVersion(string backupPath,bool isCurrent = true, bool isChangePath = false)
        {
            // Returns true only when two things hold: the probe file key exists (or the backup is
            // iOS 13 or later), and VerifyIsUpgrade finds a local account or migration-state row
            // in the resolved database.
            string showPath = "";
            string oldBackupPath = backupPath;
            // With isChangePath set, a path ending in DBTemp is probed from its parent, e.g.
            // "C:\b\DBTemp" is probed as "C:\b". The untrimmed path is put back before the
            // database path is built.
            if (isChangePath && backupPath.EndsWith("DBTemp"))
            {
                 backupPath = Path.GetDirectoryName(backupPath);
            }
            if (isCurrent)
            {
                // isOverTenVersion is assigned in InitNormalDataBase, so for the current device
                // that method must have set it first. When true, each file lives under a subfolder
                // named by its key's first two characters, here "85".
                if (this.isOverTenVersion)
                {
                    showPath = Path.Combine(Path.Combine(backupPath, "85"), "857109b149c3a666c746569cec5ffd3cbf5955d9");
                }
                else
                {
                    showPath = Path.Combine(backupPath, "857109b149c3a666c746569cec5ffd3cbf5955d9");
                }
            }
            else//new
            {
                // The source device uses its own _sourceVersion instead of isOverTenVersion. If it
                // is null or below 10, the flat layout is used.
                if (this._sourceVersion != null && this._sourceVersion.Major >= 10)
                {
                    showPath = Path.Combine(Path.Combine(backupPath, "85"), "857109b149c3a666c746569cec5ffd3cbf5955d9");
                }
                else
                {
                    showPath = Path.Combine(backupPath, "857109b149c3a666c746569cec5ffd3cbf5955d9");
                }
            }
            // Restoring the caller's path means the database path below keeps any DBTemp segment
            // the caller passed.
            backupPath = oldBackupPath;
            bool _iscurrentEncrypt = false;
            // The `Major >= 13` check lets the probe file be absent on newer backups. Otherwise
            // the method returns false without touching any database.
            if (File.Exists(showPath) || this._iosVersion.Major >= 13)
            {
                string dbPath = "";
                if (isCurrent)
                {
                    if (isOverTenVersion)
                    {
                        // Example with encryption on: "<backup>\DBTemp\4f\<key>", and without it
                        // "<backup>\4f\<key>"; the "4f" folder is the key's first two characters.
                        dbPath = Path.Combine(Path.Combine(backupPath, (_isEncrypt == true ? "DBTemp\\" : "") + "4f98687d8ab0d6d1a371110e6b7300f6e465bef2".Substring(0, 2)), "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    }
                    else
                    {
                        dbPath = Path.Combine(backupPath, (_isEncrypt == true ? "DBTemp\\" : "") + "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    }                      
                }
                else
                {
                    // For the source device, encryption is read from that backup itself through
                    // IsBackupEncrypt instead of from this instance's _isEncrypt flag.
                    _iscurrentEncrypt = IsBackupEncrypt(backupPath);
                    if (this._sourceVersion != null && this._sourceVersion.Major >= 10)
                    {
                        dbPath = Path.Combine(Path.Combine(backupPath, (_iscurrentEncrypt == true ? "DBTemp\\" : "") + "4f98687d8ab0d6d1a371110e6b7300f6e465bef2".Substring(0, 2)), "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    }
                    else
                    {
                        dbPath = Path.Combine(backupPath, (_iscurrentEncrypt == true ? "DBTemp\\" : "") + "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    }
                }
                if (this._isEncrypt | _iscurrentEncrypt)
                {
                    // A decrypted copy left by an earlier call is reused; decryption runs only
                    // when the DBTemp target file is missing.
                    if (!File.Exists(dbPath))
                    {
                        // Removing "DBTemp\" gives the encrypted file's location inside the
                        // backup, which is passed as the decryption source.
                        string backUpPath = dbPath.Replace("DBTemp\\", "");
                        MBFileRecord fileRecord = DataCachesSingle.CreateInstence().GetBackupFileRecord(backupPath, "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");                        
                        // If the cache has no record for the key, nothing is decrypted. The file
                        // then stays missing and VerifyIsUpgrade returns false.
                        if(fileRecord != null)
                        {
                            DirectoryInfo dirinfo = Directory.GetParent(dbPath);
                            // The parent folder, e.g. "DBTemp\4f", is created first so that the
                            // decrypt callback has somewhere to write.
                            Directory.CreateDirectory(dirinfo.FullName);
                            OnEventDecryptFile(fileRecord, backupPath, backUpPath, dbPath);
                        }
                    }
                }
                if (VerifyIsUpgrade(dbPath, isCurrent))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Check Database is the version of upgrading
        /// </summary>
        /// <param name="tempPath">Backup DB tempPath</param>
        /// <param name="isCurrent"></param>
        /// <returns></returns>
        private bool VerifyIsUpgrade(string tempPath, bool isCurrent = true)
        {
            // A missing file, a failed open or a failed query all give false and are logged rather
            // than thrown.
            bool isUpgraded = false;
            if (!File.Exists(tempPath))
            {
                return false;
            }
            using (SQLiteConnection sqlite_conn = new SQLiteConnection("Data Source=" + tempPath + ";Version=3;"))
            {
                try
                {
                    sqlite_conn.Open();
                    using (SQLiteCommand sqlite_cmd = new SQLiteCommand(sqlite_conn))
                    {
                        try
                        {
                            // Which column is compared against "LocalAccount" depends only on
                            // whether the table schema mentions ZIDENTIFIER5. Both isCurrent
                            // branches choose between the same two queries.
                            bool isContainQeury = CheckZIDENTIFIER5Exist(sqlite_cmd);
                            if (isCurrent)
                            {
                                if (isContainQeury)
                                {
                                    sqlite_cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER5='LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";//note是否有数据;
                                }
                                else
                                {
                                    sqlite_cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";//note是否有数据;
                                }
                            }
                            else
                            {
                                if (isContainQeury)
                                {
                                    sqlite_cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER5='LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";//note是否有数据;
                                }
                                else
                                {
                                    sqlite_cmd.CommandText = "SELECT COUNT(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'LocalAccount' or Z_ENT=(select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICDeviceMigrationState')";//note是否有数据;
                                }

                            }
                           
                            // Example: one LocalAccount row plus no migration-state row gives a
                            // count of 1, so the result is true; a count of 0 leaves it false.
                            int folderCount = Convert.ToInt32(sqlite_cmd.ExecuteScalar());
                            if (folderCount > 0)
                            {
                                isUpgraded = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            isUpgraded = false;
                            LogMessager.WriteInfo("VerifyIsUpgrade failed.");                           
                        }                
                    }
                    sqlite_conn.Close();
                }
                catch (Exception ex)
                {
                    isUpgraded = false;
                    LogMessager.WriteInfo("VerifyIsUpgrade failed: Open Sqlite Error");
                }            
            }         
            return isUpgraded;
        }
        /// <summary>
        /// Check iOS version is lower 11
        /// </summary>
        /// <returns></returns>
        public bool CheckIs11Version(string tempPath)
        {
            // Returns true when neither a Z_11NOTES-like nor a Z_12NOTES-like table exists, and
            // also when the check throws. Open is outside the try block, so a failure to open
            // propagates to the caller.
            bool isBelow11 = false;    
            using (SQLiteConnection sqlite_conn = new SQLiteConnection("Data Source=" + tempPath + ";Version=3;"))
            {
                sqlite_conn.Open();
                using (SQLiteCommand sqlite_cmd = new SQLiteCommand(sqlite_conn))
                {
                    try
                    {
                        // Because of the %name% pattern, any table whose name merely contains
                        // "Z_11NOTES" also counts as a match.
                        bool isContianHasTable = CheckNoteTableExist(sqlite_cmd, "Z_11NOTES");
                        if (CheckNoteTableExist(sqlite_cmd, "Z_12NOTES") || isContianHasTable)
                        {
                            isBelow11 = false;
                        }
                        else
                        {
                            isBelow11 = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        isBelow11 = true;
                        LogMessager.WriteInfo("CheckIs11Version failed.");
                    }
                }
                sqlite_conn.Close();
            }
            return isBelow11;
        }
        /// <summary>
        /// Check the note table is exist.
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <returns></returns>
        private bool CheckNoteTableExist(SQLiteCommand sourceCmd,string tableName)
        {        
            string strsql = "SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName";
            sourceCmd.CommandText = strsql;
            // The command is shared with other checks, so old parameters are cleared before
            // @tableName is bound.
            sourceCmd.Parameters.Clear();
            // Wrapping the name in % makes this a substring match; SQLite's LIKE also ignores
            // ASCII case. ExecuteScalar returns null when no table matches, giving false.
            sourceCmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check the note table is exist -ZIDENTIFIER5.
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <returns></returns>
        private bool CheckZIDENTIFIER5Exist(SQLiteCommand sourceCmd)
        {
            // Matches against the stored CREATE statement text, so the table counts as soon as
            // "ZIDENTIFIER5" appears anywhere in its SQL.
            string strsql = "select name from sqlite_master where name = 'ZICCLOUDSYNCINGOBJECT' and sql like '%ZIDENTIFIER5%'";
            sourceCmd.CommandText = strsql;
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Init Backup files's
        /// <summary>
        /// Init DB path
        /// </summary>
        /// <param name="backupPath">备份文件路径</param>
        /// <param name="isCheckExist">是否检查存在</param>
        /// <returns></returns>
        public bool InitNormalDataBase(string backupPath, bool isCheckExist = false)
        {
            LogMessager.WriteInfo("Init notedatabase from ChangeFiles directory.");
            // isOverTenVersion is updated only when a version is known; with a null version it
            // keeps its previous value.
            if (_iosVersion != null)
            {
                if (_iosVersion.Major >= 10)
                {
                    this.isOverTenVersion = true;
                }
                else
                {
                    this.isOverTenVersion = false;
                }
            }
            string oldBackPath = backupPath;
            // The probe runs only while _isNewNote is false. It always checks as the current
            // device and uses the path with any trailing DBTemp removed.
            if (!_isNewNote)
            {
                if (backupPath.EndsWith("DBTemp"))
                {
                    oldBackPath = Path.GetDirectoryName(backupPath);
                }
                _isNewNote = CheckiOSNotIsNewVersion(oldBackPath, true, false);
            }
            bool dbExists = false;
            if (_isNewNote)
            {
                currentPath = backupPath;
                dbKeyName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
                // For the new store, both keys are resolved through BackupChangeDataBase. Success
                // needs only one of the two files to exist, e.g. only the older file present still
                // returns true.
                dbPath = BackupChangeDataBase(DBTypeEnum.Notes, backupPath, dbKeyName, isCheckExist);
                dblastPath = BackupChangeDataBase(DBTypeEnum.NotesLow, backupPath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c", isCheckExist);
                if (!string.IsNullOrEmpty(dbPath) || !string.IsNullOrEmpty(dblastPath))
                {
                    if (File.Exists(dbPath) || File.Exists(dblastPath))
                    {
                        dbExists = true;
                    }
                }              
            }
            else
            {                            
                // For the older store, only one database is resolved, and it becomes dbPath.
                dbKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
                dbPath = BackupChangeDataBase(DBTypeEnum.NotesLow, backupPath, dbKeyName, isCheckExist);
                if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                {
                    dbExists = true;
                }
            }          
            return dbExists;
        }
        /// <summary>
        /// Init DFU DBPath
        /// </summary>
        /// <param name="dictPath"></param>
        /// <returns></returns>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            // Takes ready-made paths keyed by DBTypeEnum instead of resolving them from the backup
            // layout. A null map, or one with neither Notes key, gives false.
            if(dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.Notes) || dictPath.ContainsKey(DBTypeEnum.NotesLow))
            {
                // When both keys are present, only Notes is taken and NotesLow is ignored.
                if (dictPath.ContainsKey(DBTypeEnum.Notes))
                {
                    _isNewNote = true;
                    dbPath = dictPath[DBTypeEnum.Notes];
                }
                else if (dictPath.ContainsKey(DBTypeEnum.NotesLow))
                {
                    // A NotesLow path on its own goes to dblastPath if an earlier step already
                    // marked the new store. Otherwise it becomes the main dbPath.
                    if (_isNewNote)
                    {
                        dblastPath = dictPath[DBTypeEnum.NotesLow];
                    }
                    else
                    {
                        dbPath = dictPath[DBTypeEnum.NotesLow];
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Get DataBase Data
        /// <summary>
        /// Query data from database
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool QueryDataBaseData(List<IncreasseModel> idList = null)
        {
            try
            {
                // The lists are created only when null, so repeated calls keep adding to the same
                // lists.
                if (NoteItemList == null)
                {
                    NoteItemList = new List<NoteModel>();
                }
                if (NoteAttachmentItemList == null)
                {
                    NoteAttachmentItemList = new List<NoteAttachment>();
                }
                // If the connection does not open, no data is read but the method still returns
                // true. False comes only from an exception escaping the steps below.
                if (OpenDBCon(dbPath, true))
                {
                    // Folders are read before notes. Errors inside QueryFolderData are logged
                    // there and do not stop the note query.
                    QueryFolderData();
                    if (_isNewNote)
                    {
                        QueryNewVersionNoteData(idList);
                    }
                    else
                    {
                        QueryLastVersionNoteData(idList);
                    }
                    CloseDBCon(true);
                }
                
                LogMessager.WriteInfo("QueryDataBaseData method get note data count:" + NoteItemList.Count);
                return true;
            }
            catch (Exception ex)
            {

                LogMessager.WriteDebug("==================Query Note Data Error =========");
                LogMessager.WriteDebug("Message：" + ex.Message);
                LogMessager.WriteDebug("StackTrace:" + ex.StackTrace);
                LogMessager.WriteDebug("Source:" + ex.Source);
                return false;
            }
        }
      
        /// <summary>
        /// Query the note's folder data
        /// </summary>
        private void QueryFolderData()
        {
            LogMessager.WriteInfo("QueryFolderData method start.");
            // Nothing is read unless ZICCLOUDSYNCINGOBJECT exists. Folders are not stored here;
            // each one is only passed to AnalysisFolderEvent.
            if (CheckTableExist("ZICCLOUDSYNCINGOBJECT"))
            {
                try
                {
                    string strSql = "";
                    // iOS 11 and later reads ZTITLE2 and includes folder type 0. iOS 9 and 10 read
                    // ZNESTEDTITLEFORSORTING and need a type above 0. Below 9 the method returns
                    // without querying. Rows are ordered by folder type.
                    if (_iosVersion.Major >= 11)
                    {
                        strSql = "SELECT Z_PK,ZFOLDERTYPE,ZNESTEDTITLEFORSORTING,ZIDENTIFIER,ZMARKEDFORDELETION,ZTITLE2 FROM ZICCLOUDSYNCINGOBJECT where ZFOLDERTYPE >= 0 order by ZFOLDERTYPE";
                    }
                    else if (_iosVersion.Major >= 9)
                    {
                        strSql = "SELECT Z_PK,ZFOLDERTYPE,ZNESTEDTITLEFORSORTING,ZIDENTIFIER,ZMARKEDFORDELETION FROM ZICCLOUDSYNCINGOBJECT where ZFOLDERTYPE > 0 order by ZFOLDERTYPE";
                    }
                    else
                    {
                        return;
                    }
                    using (SQLiteCommand command = new SQLiteCommand(strSql, dbConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    NoteFolderModel item = new NoteFolderModel();
                                    // A null Z_PK becomes -1, and null text columns become empty
                                    // strings.
                                    item.Z_Pk = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : -1;
                                    if (_iosVersion.Major >= 11)
                                    {
                                        item.Name = reader["ZTITLE2"] != DBNull.Value ? reader["ZTITLE2"].ToString() : "";
                                    }
                                    else
                                    {
                                        item.Name = reader["ZNESTEDTITLEFORSORTING"] != DBNull.Value ? reader["ZNESTEDTITLEFORSORTING"].ToString() : "";
                                    }

                                    item.Guid = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                    // A null deletion flag becomes -1 and is reported just like 0.
                                    // Only a value of 1 suppresses the event, and no event fires
                                    // when nothing is subscribed.
                                    int removeStatus = reader["ZMARKEDFORDELETION"] != DBNull.Value ? Convert.ToInt32(reader["ZMARKEDFORDELETION"]) : -1;
                                    if(AnalysisFolderEvent != null && removeStatus != 1)
                                    {
                                        AnalysisFolderEvent(item);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {                   
                    // The exception and the version are logged and then swallowed, so
                    // QueryDataBaseData carries on to the note query.
                    LogMessager.WriteInfo("query note group errorr: " + ex.ToString());
                    LogMessager.WriteInfo("query note group version: " + _iosVersion?.ToString());
                }
            }
            LogMessager.WriteInfo("QueryFolderData method end.");
        }
        #endregion
    }
}
