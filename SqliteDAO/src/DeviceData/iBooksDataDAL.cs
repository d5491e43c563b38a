/*
 * Reads the iBooks library asset table from an iOS backup's SQLite database and turns each
 * qualifying row into an iBookModel whose file inside the backup has been located. The full
 * constructor loads the backup manifest, and book paths are later matched against it. Callers run
 * InitNormalDataBase to set dbPath, then QueryDataBaseData, which appends books to iBookItemList
 * and raises AnalysisProgressEvent for each one. QueryKeyWorld is a separate pass: it finds its
 * own copy of the database, collects asset IDs and titles, then deletes that copy.
 */
using System;
using System.Linq;
using SqliteDAO.Model;
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Interface;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using System.IO;
using ToolsHelper.BackupTools;
using iOSBackup.Manifest.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Connection handling (OpenDBCon, CloseDBCon, CheckTableExist, dbConnection) and the pause and
    /// skip checks come from AbstractData.
    /// </summary>
    public class iBooksDataDAL : AbstractData, IDataBase
    {
        public bool _sourceIsNewNote;
        private Version _iosVersion;
        public Version _sourceVersion;
        List<MBFileRecord> mbFileRecords;
        private string dbKeyName;
        public bool IsCloud9Backup = false;
        public bool FromiCloudBackup;
        public string dbPath = "";
        public string dblastPath = "";
        string currentPath = "";
        /// <summary>
        /// Created on first query and never cleared, so repeated queries keep appending to the same
        /// list.
        /// </summary>
        public List<SqliteDAO.Model.iBookModel> iBookItemList { get; set; }
        public string BackupPath = "";
        private List<iCloudCacheModel> iCloudCacheList;
        /// <summary>
        /// Set only by the full constructor. It is the first place looked up when resolving a
        /// book's file path.
        /// </summary>
        List<ManifestDataModel> _manifestDatas;

        /// <summary>
        /// Raised once for each book just before it is added to iBookItemList, so handlers see the
        /// resolved BackupPath and IsFileExist.
        /// </summary>
        public delegate void AnalysisProgressHanlder(iBookModel photoItem);// 定义委托
        public event AnalysisProgressHanlder AnalysisProgressEvent;// 定义事件
        /// <summary>
        /// Optional fallback lookup, matched by title stem. When it is null the null-conditional
        /// call yields null and the book keeps no backup path.
        /// </summary>
        public List<ManifestDataModel> ExportManifestItems;

        /// <summary>
        /// A null EventDecrypt combines into EventDecryptFile without error and leaves the event
        /// unchanged.
        /// </summary>
        public iBooksDataDAL(string backuppath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
        {
            _isEncrypt = isEncrypt;
            this.EventDecryptFile += EventDecrypt;
            this._backupPath = backuppath;
            BackupPath = backuppath;
            LogMessager.WriteInfo("---------Query iBook Datas----------");
            this._iosVersion = iOSVersion;

            // The field is still null during construction, so the manifest is always loaded here.
            if (_manifestDatas == null)
            {
                ManifestManager manifestManager = ManifestManager.CreateInstence();
                manifestManager.iosVersion = iOSVersion;

                // Encrypted backups are read from the decrypted databases in the DBTemp subfolder,
                // not from the backup root.
                string dbFolderPath = isEncrypt ? Path.Combine(backuppath, "DBTemp") : backuppath;

                manifestManager.BackUpFolder = dbFolderPath;
                manifestManager.iosVersion = _iosVersion;
                // From iOS 10 on, the manifest database is read first so the manager has its
                // MbFileList before building the manifest data.
                if (_iosVersion.Major >= 10)
                {
                    manifestManager.MbFileList = ReadManifestDB(dbFolderPath);
                }
                // The raw backup path is passed here even for encrypted backups, while
                // BackUpFolder holds the DBTemp path.
                _manifestDatas = manifestManager.ReadManifestDataBaseNew(_backupPath, null);
               
            }

        }

        /// <summary>
        /// Sets only the version; no manifest is loaded, and dbPath stays empty until
        /// InitNormalDataBase or QueryKeyWorld assigns it.
        /// </summary>
        public iBooksDataDAL(Version iOSVersion)
        {
            _iosVersion = iOSVersion;
        }

        /// <summary>
        /// Check current table is contained in current database connection.
        /// </summary>
        /// <returns></returns>
        private bool CheckiBookTableExist(SQLiteCommand sourceCmd, string tableName)
        {
            // The pattern wraps the name in % on both sides, so it matches substrings. For example
            // "ASSET" matches "ZBKLIBRARYASSET". ExecuteScalar returns null when no row matches.
            string sql = "SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName";
            sourceCmd.CommandText = sql;
            sourceCmd.Parameters.Clear();
            sourceCmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
            if (sourceCmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            return false;
        }

        public bool InitNormalDataBase(string backupPath, bool isCheckExist = false)
        {
            LogMessager.WriteInfo("Init iBook database from ChangeFiles directory.");

            // With no version set, isOverTenVersion keeps whatever value it already had.
            if (_iosVersion != null)
            {
                if (_iosVersion.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                {
                    isOverTenVersion = false;
                }
            }

            if (backupPath.EndsWith("DBTemp"))
            {
                var _originaPath = Path.GetDirectoryName(backupPath);
            }

            bool isSuccess = false;
            // Fixed name of the iBooks database inside the backup; QueryKeyWorld uses the same
            // literal.
            dbKeyName = "1fa8656eab4eef2f4f6388aea16cc5389bb78123";
            // Success requires both a non-empty returned path and an existing file there.
            dbPath = BackupChangeDataBase(DBTypeEnum.iBook, backupPath, dbKeyName, isCheckExist);

            currentPath = backupPath;

            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool CheckiOSiBookIsNewVersion(string checkPath)
        {
            return true;
        }

        /// <summary>
        /// Both table methods are no-ops for this data type.
        /// </summary>
        public void CloneDataBaseTables() { }

        public void MergeDadaBaseTables() { }

        /// <summary>
        /// Returns true even when the database cannot be opened, leaving the list as it was. Only
        /// an exception yields false, after its details are logged.
        /// </summary>
        public bool QueryDataBaseData(List<IncreasseModel> idList = null)
        {
            try
            {
                if (iBookItemList == null)
                {
                    iBookItemList = new List<iBookModel>();
                }
                if (OpenDBCon(dbPath, true))
                {
                    QueryNewVersioniBookData(idList);
                    CloseDBCon(true);
                }
                LogMessager.WriteInfo("QueryDataBaseData method get iBook data count:" + iBookItemList.Count.ToString());
                return true;
            }
            catch (Exception e)
            {
                LogMessager.WriteDebug("==================Query iBook Data Error =========");
                LogMessager.WriteDebug("Message：" + e.Message);
                LogMessager.WriteDebug("StackTrace:" + e.StackTrace);
                LogMessager.WriteDebug("Source:" + e.Source);
                return false;
            }
        }

        //no cloudkit table
        private void QueryNewVersioniBookData(List<IncreasseModel> idList)
        {
            // Reads ZBKLIBRARYASSET row by row. A book is kept only when its asset ID passes
            // IsDataAvailable, its ZPATH gives a file name, and that name resolves to a backup
            // path.
            LogMessager.WriteInfo("---------Query iBooks Datas----------");
            if (iBookItemList == null)
            {
                iBookItemList = new List<iBookModel>();
            }

            if (OpenDBCon(dbPath, true))
            {
                // When the table is missing, nothing is added and only the current count is
                // logged.
                if (CheckTableExist("ZBKLIBRARYASSET"))
                {
                    // Only rows with ZCONTENTTYPE 0, 1, 3 or 4 and ZSTATE 1 or 2 are read.
                    // Ordinals 1 to 3 are read by position below, so the column order must stay as
                    // written.
                    string sql = "";
                    if (_iosVersion != null)
                    {
                        if (_iosVersion.Major >= 12)
                        {
                            sql = "Select Z_PK,ZCREATIONDATE,ZCONTENTTYPE,ZFILESIZE,ZTITLE,ZAUTHOR,ZSTATE,ZPATH,ZLASTOPENDATE,ZASSETID from ZBKLIBRARYASSET where ZCONTENTTYPE in (0,1,3,4) and ZSTATE in (1,2)";
                        }
                        else
                        {
                            sql = "Select Z_PK,ZCREATIONDATE,ZCONTENTTYPE,ZFILESIZE,ZTITLE,ZAUTHOR,ZSTATE,ZPATH,ZLASTOPENDATE,ZASSETID from ZBKLIBRARYASSET where ZCONTENTTYPE in (0,1,3,4) and ZSTATE in (1,2)";
                        }
                    }
                    else
                    {
                        sql = "Select Z_PK,ZCREATIONDATE,ZCONTENTTYPE,ZFILESIZE,ZTITLE,ZAUTHOR,ZSTATE,ZPATH,ZLASTOPENDATE,ZASSETID from ZBKLIBRARYASSET where ZCONTENTTYPE in (0,1,3,4) and ZSTATE in (1,2)";
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Blocks while the thread is suspended. A skip request stops
                                    // reading, but books already added stay in the list.
                                    CheckSuspendThread();
                                    if (IsSkip) { break; }

                                    SqliteDAO.Model.iBookModel book = new iBookModel();
                                    book.RowId = reader["Z_PK"] != null ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    string dataguid = reader["ZASSETID"] != DBNull.Value ? reader["ZASSETID"].ToString() : "";
                                    // Filters by asset ID against the incremental id list; the
                                    // book is otherwise dropped.
                                    if (IsDataAvailable(idList, dataguid, book))
                                    {
                                        // GetDouble and GetInt32 throw on a NULL column, so a NULL
                                        // creation date, content type or size is left at its
                                        // default instead of being read.
                                        if (!reader.IsDBNull(1))
                                        {
                                            book.CreateDate = reader.GetDouble(1);
                                        }
                                        book.Path = reader["ZPATH"] != null ? reader["ZPATH"].ToString() : "";
                                        book.Author = reader["ZAUTHOR"] != null ? reader["ZAUTHOR"].ToString() : "";

                                        if (!reader.IsDBNull(2))
                                        {
                                            book.FormatType = reader.GetInt32(2);
                                        }

                                        if (!reader.IsDBNull(3))
                                        {
                                            book.FileSize = reader.GetInt32(3);
                                        }

                                        string title = reader["ZTITLE"] != null ? reader["ZTITLE"].ToString() : "";
                                        string fileName = Path.GetFileName(book.Path);

                                        // An empty title falls back to the file name. For example,
                                        // an empty ZTITLE with ZPATH "Books/abc.epub" gives the
                                        // title "abc.epub".
                                        if (!string.IsNullOrEmpty(title))
                                        {
                                            book.Title = title;
                                        }
                                        else
                                        {
                                            book.Title = fileName;
                                        }

                                        // A row whose path yields no file name is never added.
                                        if (!string.IsNullOrEmpty(fileName))
                                        {
                                            // Matches on path suffix and takes the first hit in
                                            // manifest order. "abc.epub" matches both
                                            // "Books/abc.epub" and "x/abc.epub", and the earlier
                                            // entry wins.
                                            List<ManifestDataModel> _modelList = _manifestDatas.FindAll(m => { return m.FilePath.EndsWith(fileName); });
                                            if (_modelList != null && _modelList.Count > 0)
                                            {
                                                book.BackupPath = _modelList.First().FileBackUpPath;
                                            }
                                            else
                                            {
                                                // Fallback: the title with its extension stripped is
                                                // searched for inside each exported item's
                                                // BackupPath. An empty stem skips the search.
                                                string searchName = Tools.TryGetFileNameWithoutExtension(title, true);
                                                _modelList = string.IsNullOrEmpty(searchName) ? null : this.ExportManifestItems?.FindAll(m => { return m.BackupPath.Contains(searchName); });
                                                if (_modelList != null && _modelList.Count > 0)
                                                {
                                                    book.BackupPath = _modelList.First().BackupPath;
                                                }
                                            }

                                            // Only books with a resolved path are reported and
                                            // stored. IsFileExist records whether the file is on
                                            // disk, and books whose file is absent are still
                                            // added.
                                            if (!string.IsNullOrEmpty(book.BackupPath))
                                            {
                                                book.IsFileExist = File.Exists(book.BackupPath);
                                                if (this.AnalysisProgressEvent != null)
                                                {
                                                    this.AnalysisProgressEvent(book);
                                                }
                                                iBookItemList.Add(book);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Closes the connection this method opened; QueryDataBaseData then calls
                // CloseDBCon again.
                CloseDBCon(true);
            }
            LogMessager.WriteInfo("Get iBook data count:" + iBookItemList.Count.ToString());
            LogMessager.WriteInfo("---------Query iBooks Data end.-----------");
        }


        /// <summary>
        /// Needs _iosVersion to be set. Returns null if the database cannot be opened or an
        /// exception occurs before the list is created, and an empty list when the table is
        /// missing.
        /// </summary>
        public List<IncreasseModel> QueryKeyWorld(string backupPath, bool isEncrypted)
        {
            this.isOverTenVersion = this._iosVersion.Major >= 10;
            if (isEncrypted)
            {
                // The database is located through the incremental lookup, not
                // BackupChangeDataBase, under DBTemp for encrypted backups.
                this.dbPath = this.GetIncreaseDataBasePath(DBTypeEnum.iBook, Path.Combine(backupPath, "DBTemp"), "1fa8656eab4eef2f4f6388aea16cc5389bb78123");
            }
            else
            {
                this.dbPath = this.GetIncreaseDataBasePath(DBTypeEnum.iBook, backupPath, "1fa8656eab4eef2f4f6388aea16cc5389bb78123");
            }
            List<IncreasseModel> ids = null;
            LogMessager.WriteInfo("Query bookmark keyworlds.");
            try
            {
                if (OpenDBCon(this.dbPath, true))
                {
                    ids = new List<IncreasseModel>();
                    if (CheckTableExist("ZBKLIBRARYASSET"))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(this.dbConnection))
                        {
                            var sql = "Select Z_PK,ZTITLE,ZAUTHOR,ZSTATE,ZASSETID,ZCONTENTTYPE from ZBKLIBRARYASSET where ZCONTENTTYPE in (0,1,3,4) and ZSTATE in (1,2)";
                            cmd.CommandText = sql;
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Honors pause requests per row; skip is not checked, so the
                                    // whole table is scanned.
                                    CheckSuspendThread();
                                    var increaseModelItem = new IncreasseModel();
                                    increaseModelItem.DataGuid = reader["ZASSETID"] != DBNull.Value ? reader["ZASSETID"].ToString() : "";
                                    // Rows without an asset ID are left out, since the ID is what
                                    // IsDataAvailable later matches against.
                                    if (!string.IsNullOrEmpty(increaseModelItem.DataGuid))
                                    {
                                        increaseModelItem.Title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";
                                        ids.Add(increaseModelItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ea)
            {
                LogMessager.WriteDebug("Query bookmark keyworlds exception.");
                LogMessager.WriteDebug("Message：" + ea.Message);
                LogMessager.WriteDebug("StackTrace:" + ea.StackTrace);
                LogMessager.WriteDebug("Source:" + ea.Source);
            }
            // Close and delete run whether or not the query succeeded.
            CloseDBCon(true);
            // dbPath still holds this deleted file's path afterwards, so InitNormalDataBase must
            // set it again before QueryDataBaseData can read data.
            Tools.TryDeleteFile(this.dbPath);
            return ids;
        }
    }
}
