/*
 * Reads Notes data out of an iOS device backup or iCloud backup into the shared NoteItemList of
 * the partial NoteDataDAL class, and finds where note attachment files sit in that backup. Two
 * query paths fill the list: one opens the database at dblastPath on its own connection, the other
 * reads over the shared dbConnection and filters by a GUID list. Each accepted row becomes a
 * NoteModel, is appended to NoteItemList and is passed to AnalysisProgressEvent, while
 * CheckSuspendThread and IsSkip are checked per row so a caller can pause or stop the scan.
 * Lookups of the manifest records, the folder listing and the iCloud download table are cached in
 * fields (mbFileRecords, _noteFileList, iCloudCacheList), so later calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using iOSBackup.Manifest.Model;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, Interface.IDataBase
    {
        /// <summary>
        /// Finds the ZICCLOUDSYNCINGOBJECT row whose ZIDENTIFIER starts with id, reads its
        /// ZGENERATION, reloads the manifest records and returns the first file record whose path
        /// contains that generation string. It returns null when no row matches, when ZGENERATION
        /// is empty (the Where predicate then rejects every record), or when any exception is
        /// thrown, because the catch swallows it.
        /// </summary>
        private ManifestDataModel FindScanSourcePath(string id)
        {
            // The inner select only narrows the columns; ZWIDTH is used purely for ordering, so
            // LIMIT 1 keeps the widest matching object.
            string sql = "SELECT ZGENERATION,Z_PK,ZIDENTIFIER FROM (SELECT Z_PK,ZMEDIA,ZTYPEUTI,ZIDENTIFIER,ZGENERATION,ZWIDTH,ZHEIGHT,ZSCALE FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER like @identifier ) ORDER BY ZWIDTH DESC LIMIT 1";
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = sql;
                    // The trailing % turns LIKE into a prefix match: id "AB" matches both "AB" and
                    // "AB-2". The value goes in as a parameter, not spliced into the SQL text.
                    command.Parameters.AddWithValue("@identifier", id + "%");
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string ZGENERATION = ((reader["ZGENERATION"] != DBNull.Value) ? reader["ZGENERATION"].ToString() : "");
                                // The manifest is reread on every call, and the result overwrites
                                // mbFileRecords, the same cache GetNoteChildDBPath uses.
                                ManifestManager manifest = ManifestManager.CreateInstence();
                                // On iOS 10 and later, MbFileList must be loaded from the manifest
                                // database before ReadManifestDataBaseNew is called.
                                if (_iosVersion.Major >= 10)
                                {
                                    manifest.MbFileList = ReadManifestDB(currentPath);
                                }
                                mbFileRecords = manifest.ReadManifestDataBaseNew(currentPath);
                                // Returning inside the loop means only the first row is ever used;
                                // FirstOrDefault yields null when no record matches.
                                return mbFileRecords.Where((ManifestDataModel J) => !string.IsNullOrEmpty(ZGENERATION) && J.FilePath.Contains(ZGENERATION) && J.IsFile).ToList().FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Reads notes from the database at dblastPath and adds them to NoteItemList. It does
        /// nothing when dblastPath is null or empty, and skips a row whose title or content
        /// duplicates a note already in the list. Errors are logged, not thrown.
        /// </summary>
        private void QueryLowVersionNoteData()
        {
            LogMessager.WriteInfo("QueryLowVersionNoteData method start query note data.");
            // The ZDELETEDFLAG test sits in the LEFT JOIN's ON clause, not in WHERE, so rows that
            // fail it still come back, with their ZNOTEBODY columns NULL.
            string querySql = "SELECT A.Z_PK,ZDELETEDFLAG,ZTITLE,IFNULL(ZCREATIONDATE,0),ZMODIFICATIONDATE,ZCONTENT FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK and ZDELETEDFLAG!=1";
            try
            {
                if (!string.IsNullOrEmpty(dblastPath))
                {
                    using (SQLiteConnection dbConnectionlast = new SQLiteConnection("Data Source=" + dblastPath + ";Version=3;"))
                    {
                        dbConnectionlast.Open();
                        using (SQLiteCommand sqlStatement = new SQLiteCommand(dbConnectionlast))
                        {
                            sqlStatement.CommandText = querySql;
                            using (SQLiteDataReader sqliteData = sqlStatement.ExecuteReader())
                            {
                                while (sqliteData.Read())
                                {
                                    // CheckSuspendThread runs before each row, so a pause takes
                                    // effect between rows; when IsSkip is set, the else branch
                                    // breaks out of the loop.
                                    CheckSuspendThread();
                                    if (!IsSkip)
                                    {
                                        NoteModel noteModelVM = new NoteModel();
                                        int RowId = ((sqliteData["Z_PK"] != DBNull.Value) ? Convert.ToInt32(sqliteData["Z_PK"]) : 0);
                                        string title = ((sqliteData["ZTITLE"] != DBNull.Value) ? sqliteData["ZTITLE"].ToString() : "");
                                        if (!string.IsNullOrEmpty(title))
                                        {
                                            // Titles are normalized before comparing: "
                                            // Shop\r\nlist " becomes "Shoplist".
                                            title = title.Trim().Replace("\n", "").Replace("\r", "");
                                        }
                                        // Deduplicates by normalized title, including the empty
                                        // title: once a note with an empty title is in the list,
                                        // every later row with an empty title is skipped.
                                        IEnumerable<NoteModel> tmpNoteModels = NoteItemList.Where((NoteModel n) => n.Title == title);
                                        if (tmpNoteModels == null || tmpNoteModels.Count() <= 0)
                                        {
                                            try
                                            {
                                                // Ordinals 3 and 4 match IFNULL(ZCREATIONDATE,0) and
                                                // ZMODIFICATIONDATE in the SELECT, so reordering
                                                // those columns would read the wrong values.
                                                double createDate = (sqliteData.IsDBNull(3) ? 0.0 : sqliteData.GetDouble(3));
                                                double modifyDate = (sqliteData.IsDBNull(4) ? 0.0 : sqliteData.GetDouble(4));
                                                string content = ((sqliteData["ZCONTENT"] != DBNull.Value) ? sqliteData["ZCONTENT"].ToString() : "");
                                                noteModelVM.RowId = RowId;
                                                noteModelVM.CreatDate = createDate;
                                                noteModelVM.ModifyDate = modifyDate;
                                                noteModelVM.Title = title;
                                                noteModelVM.Content = content;
                                                noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                                                noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);
                                            }
                                            catch (Exception)
                                            {
                                                // A conversion failure drops only this row; the loop
                                                // continues with the next one.
                                                LogMessager.WriteInfo("Get Note createTime error.");
                                                continue;
                                            }
                                            // A row with neither title nor content is not added.
                                            if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                                            {
                                                // A second check, on content: a note whose content
                                                // equals an existing note's content is skipped even
                                                // if its title differs.
                                                NoteModel existModel = NoteItemList.Find((NoteModel d) => d.Content == noteModelVM.Content);
                                                if (existModel == null)
                                                {
                                                    NoteItemList.Add(noteModelVM);
                                                    if (AnalysisProgressEvent != null)
                                                    {
                                                        AnalysisProgressEvent(noteModelVM);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        dbConnectionlast.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("query low note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Collects file paths depth-first, listing a folder's own files before recursing into each
        /// subfolder, and appends them to fileList. Directory.GetFiles throws when folderPath does
        /// not exist, and that exception reaches the caller.
        /// </summary>
        private void GetRecursionNote(string folderPath, ref List<string> fileList)
        {
            string[] files = Directory.GetFiles(folderPath);
            if (files != null && files.Count() > 0)
            {
                fileList.AddRange(files);
            }
            string[] directories = Directory.GetDirectories(folderPath);
            if (directories != null && directories.Count() > 0)
            {
                foreach (string dirPath in directories)
                {
                    GetRecursionNote(dirPath, ref fileList);
                }
            }
        }

        /// <summary>
        /// Loads every row of the download_file table in iCloudData.db, found under the manifest's
        /// BackUpFolder, into iCloudCacheList. The caller must create that list first, because this
        /// method only appends to it. Nothing happens when BackUpFolder is empty.
        /// </summary>
        private void ReadiCloudDataBase()
        {
            ManifestManager manager = ManifestManager.CreateInstence();
            if (!string.IsNullOrEmpty(manager.BackUpFolder))
            {
                string db = Path.Combine(manager.BackUpFolder, "iCloudData.db");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand sqlStatement = new SQLiteCommand(conn))
                    {
                        sqlStatement.CommandText = "select * from download_file";
                        SQLiteDataReader sqliteData = sqlStatement.ExecuteReader();
                        while (sqliteData.Read())
                        {
                            iCloudCacheModel model = new iCloudCacheModel();
                            model.Domain = ((sqliteData["Domain"] != DBNull.Value) ? sqliteData["Domain"].ToString() : "");
                            model.FileName = ((sqliteData["FileName"] != DBNull.Value) ? sqliteData["FileName"].ToString() : "");
                            // Convert.ToInt32 throws OverflowException for sizes beyond the int
                            // range, and nothing here catches it.
                            model.FileSize = ((sqliteData["FileSize"] != DBNull.Value) ? Convert.ToInt32(sqliteData["FileSize"]) : 0);
                            model.RelativePath = ((sqliteData["RelativePath"] != DBNull.Value) ? sqliteData["RelativePath"].ToString() : "");
                            model.SavePath = ((sqliteData["SavePath"] != DBNull.Value) ? sqliteData["SavePath"].ToString() : "");
                            iCloudCacheList.Add(model);
                        }
                    }
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Resolves a note attachment's file path from one of three sources: a recursive folder
        /// listing (iCloud 9 backups), the iCloudData.db cache (other iCloud backups), or manifest
        /// records (local backups). The folder-listing branch can return null when no path contains
        /// PathName. In the local branch, mBFile receives the matched record.
        /// </summary>
        public string GetNoteChildDBPath(string PathName, string identifier, ref MBFileRecord mBFile)
        {
            string savePath = "";
            if (FromiCloudBackup)
            {
                if (string.IsNullOrEmpty(PathName))
                {
                    return "";
                }
                if (IsCloud9Backup)
                {
                    // The folder listing is built on the first call and cached in _noteFileList
                    // for every later call.
                    if (_noteFileList == null)
                    {
                        _noteFileList = new List<string>();
                        string iCloudPath = Path.Combine(BackupPath, "AppDomainGroup-group.com.apple.notes");
                        GetRecursionNote(iCloudPath, ref _noteFileList);
                    }
                    // An empty listing returns "". The list stays cached, so later calls also
                    // return "" without rescanning.
                    if (_noteFileList == null || _noteFileList.Count == 0)
                    {
                        return "";
                    }
                    // Returns the first path containing PathName as a substring, in
                    // GetRecursionNote order.
                    savePath = _noteFileList.Find((string f) => f.Contains(PathName));
                }
                else
                {
                    if (iCloudCacheList == null)
                    {
                        // The list is created before ReadiCloudDataBase runs because that method
                        // appends to it. If the table yields no rows, the list stays empty but
                        // non-null, so the database is not read again.
                        iCloudCacheList = new List<iCloudCacheModel>();
                        ReadiCloudDataBase();
                    }
                    if (iCloudCacheList == null || iCloudCacheList.Count == 0)
                    {
                        return "";
                    }
                    // Matches by substring of RelativePath; the first cached row that matches
                    // wins.
                    iCloudCacheModel cacheModel = iCloudCacheList.Find((iCloudCacheModel f) => f.RelativePath.Contains(PathName));
                    if (cacheModel != null)
                    {
                        savePath = cacheModel.SavePath;
                    }
                }
            }
            else
            {
                string domainName = "AppDomainGroup-group.com.apple.notes";
                // The manifest is loaded only when the cache is empty; FindScanSourcePath may
                // already have filled it.
                if (mbFileRecords == null || mbFileRecords.Count == 0)
                {
                    ManifestManager manager = ManifestManager.CreateInstence();
                    if (_iosVersion.Major >= 10)
                    {
                        manager.MbFileList = ReadManifestDB(currentPath);
                    }
                    mbFileRecords = manager.ReadManifestDataBaseNew(currentPath);
                }
                if (mbFileRecords.Count > 0)
                {
                    ManifestDataModel tmpRecord;
                    // When identifier is given, the path must contain both PathName and
                    // identifier, which narrows matches among files with similar names.
                    if (!string.IsNullOrEmpty(identifier))
                        tmpRecord = mbFileRecords.Find((ManifestDataModel m) => !(m.FileDomain != domainName) && m.FilePath.Contains(PathName) && m.FilePath.Contains(identifier) && m.IsFile);
                    else
                        tmpRecord = mbFileRecords.Find((ManifestDataModel m) => !(m.FileDomain != domainName) && m.FilePath.Contains(PathName) && m.IsFile);

                    // When no record matches, mBFile keeps whatever value the caller passed in,
                    // and that value is used below.
                    if (tmpRecord != null)
                    {
                        mBFile = tmpRecord.MbFileRecord;
                    }
                }
                if (mBFile != null && !string.IsNullOrEmpty(mBFile.key))
                {
                    if (!string.IsNullOrEmpty(_backupPath))
                    {
                        // Before iOS 10 the backup file sits directly under _backupPath; from iOS
                        // 10 it sits in a folder named by the key's first two characters, so key
                        // "3f9a..." resolves to _backupPath/3f/3f9a....
                        if (_iosVersion.Major < 10)
                        {
                            savePath = Path.Combine(_backupPath, mBFile.key);
                        }
                        else
                        {
                            savePath = Path.Combine(_backupPath, mBFile.key.Substring(0, 2), mBFile.key);
                        }
                    }
                    // For encrypted backups the file is decrypted to the unlock path. Only a true
                    // result switches savePath; false or null leaves the encrypted path.
                    if (_isEncrypt)
                    {
                        string unLockPath = GetUnlockPath(_backupPath, mBFile);
                        bool? boolVal = OnEventDecryptFile(mBFile, _backupPath, savePath, unLockPath);
                        if (boolVal == true)
                        {
                            savePath = unLockPath;
                        }
                    }
                }
            }
            return savePath;
        }

        /// <summary>
        /// Reads notes over the shared connection, keeping only rows whose ZGUID is in idList. A
        /// null idList adds no filter, so every row is read. Unlike QueryLowVersionNoteData, this
        /// method does no title or content deduplication.
        /// </summary>
        private void QueryLastVersionNoteData(List<IncreasseModel> idList)
        {
            LogMessager.WriteInfo("QueryLastVersionNoteData method start query note data.");
            StringBuilder idStr = new StringBuilder();
            if (idList != null)
            {
                bool hasNullGuid = false;
                // If any entry has a null or empty GUID, rows whose ZGUID is NULL are also
                // included. The extra parentheses keep that "or" from escaping the leading "and".
                if (idList.FirstOrDefault((IncreasseModel p) => string.IsNullOrEmpty(p.DataGuid)) != null)
                {
                    hasNullGuid = true;
                }
                idStr.Append(hasNullGuid ? " and (A.ZGUID in (" : " and A.ZGUID in (");
                // The seed '1' keeps the IN list non-empty and lets every entry start with a
                // comma: GUIDs "x" and "y" give " and A.ZGUID in ('1','x','y')".
                idStr.Append("'1'");
                foreach (IncreasseModel noteModel in idList)
                {
                    idStr.Append(",'");
                    // Doubling single quotes keeps each GUID inside its literal; a null DataGuid
                    // appends nothing and yields ''.
                    idStr.Append(noteModel.DataGuid?.Replace("'", "''"));
                    idStr.Append("'");
                }
                idStr.Append(hasNullGuid ? ") or A.ZGUID ISNULL)" : ")");
            }
            string querySql = "SELECT A.Z_PK,ZDELETEDFLAG,ZTITLE,IFNULL(ZCREATIONDATE,0),ZMODIFICATIONDATE,ZCONTENT,A.ZGUID FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK" + idStr.ToString();
            try
            {
                using (SQLiteCommand sqlStatement = new SQLiteCommand(dbConnection))
                {
                    sqlStatement.CommandText = querySql;
                    using (SQLiteDataReader sqliteData = sqlStatement.ExecuteReader())
                    {
                        while (sqliteData.Read())
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }
                            string guid = ((sqliteData["ZGUID"] != DBNull.Value) ? sqliteData["ZGUID"].ToString() : "");
                            NoteModel noteModelVM = new NoteModel();
                            // Rows that IsDataAvailable rejects for this GUID are skipped before
                            // any other column is read.
                            if (!IsDataAvailable(idList, guid, noteModelVM))
                            {
                                continue;
                            }
                            int RowId = ((sqliteData["Z_PK"] != DBNull.Value) ? Convert.ToInt32(sqliteData["Z_PK"]) : 0);
                            string title = ((sqliteData["ZTITLE"] != DBNull.Value) ? sqliteData["ZTITLE"].ToString() : "");
                            if (!string.IsNullOrEmpty(title))
                            {
                                title = title.Trim().Replace("\n", "").Replace("\r", "");
                            }
                            try
                            {
                                double createDate = (sqliteData.IsDBNull(3) ? 0.0 : sqliteData.GetDouble(3));
                                double modifyDate = (sqliteData.IsDBNull(4) ? 0.0 : sqliteData.GetDouble(4));
                                string content = ((sqliteData["ZCONTENT"] != DBNull.Value) ? sqliteData["ZCONTENT"].ToString() : "");
                                // An empty body falls back to the title, so a note that has only a
                                // title still gets non-empty Content.
                                if (string.IsNullOrEmpty(content))
                                {
                                    content = title;
                                }
                                noteModelVM.RowId = RowId;
                                noteModelVM.CreatDate = createDate;
                                noteModelVM.ModifyDate = modifyDate;
                                noteModelVM.Title = title;
                                noteModelVM.Content = content;
                                noteModelVM.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(createDate);
                                noteModelVM.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifyDate);
                            }
                            catch (Exception)
                            {
                                LogMessager.WriteInfo("Get Note createTime error.");
                                continue;
                            }
                            if (!string.IsNullOrEmpty(noteModelVM.Title) || !string.IsNullOrEmpty(noteModelVM.Content))
                            {
                                NoteItemList.Add(noteModelVM);
                                if (AnalysisProgressEvent != null)
                                {
                                    AnalysisProgressEvent(noteModelVM);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("query low note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the ZLOCALVERSIONDATE of the ZICCLOUDSTATE row for noteID, formatted as text. If
        /// several rows match, the last one read wins; if none match or the query fails, "" is
        /// returned.
        /// </summary>
        private string QueryLOCALVERSIONDATE(int noteID)
        {
            string time = "";
            try
            {
                using (SQLiteCommand sqlStatement = new SQLiteCommand(dbConnection))
                {
                    sqlStatement.CommandText = "SELECT ZLOCALVERSIONDATE FROM ZICCLOUDSTATE WHERE ZCLOUDSYNCINGOBJECT=" + noteID;
                    using (SQLiteDataReader sqliteData = sqlStatement.ExecuteReader())
                    {
                        while (sqliteData.Read())
                        {
                            double createDate = (sqliteData.IsDBNull(0) ? 0.0 : sqliteData.GetDouble(0));
                            // Values at or below 0.001, including the 0 used for NULL, count as
                            // missing and are replaced by the current UTC time of day.
                            if (createDate > 0.001)
                            {
                                time = CommonTool.ConvertDecimalDateTimeToString(createDate);
                            }
                            else
                            {
                                time = DateTime.UtcNow.ToLongTimeString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("QueryLOCALVERSIONDATE method failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
            return time;
        }

        /// <summary>
        /// Turns CRLF-separated text into div markup: "a\r\nb" becomes "a&lt;/div&gt;&lt;div&gt;b",
        /// then "a&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;", then, after the first "&lt;/div&gt;" is
        /// removed, "a&lt;div&gt;b&lt;/div&gt;". Text without CRLF is returned unchanged, and null
        /// or empty input returns "".
        /// </summary>
        private string CovertNoteContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // str.Count() counts characters, so the insert position equals the length and
                    // "</div>" is appended at the end.
                    str = str.Insert(str.Count(), "</div>");
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    // Empty lines become line breaks: "a\r\n\r\nb" ends as
                    // "a<div><br></div><div>b</div>".
                    str = str.Replace("<div></div>", "<div><br></div>");
                }
                return str;
            }
            return "";
        }

        /// <summary>
        /// The checks run in order, so a type containing "movie" is Video even if it also names a
        /// table. Every unmatched type, including unknown ones, maps to Image, and a null type
        /// throws NullReferenceException.
        /// </summary>
        private NoteAttachmentType GetAttachType(string type)
        {
            if (type.Contains("movie"))
            {
                return NoteAttachmentType.Video;
            }
            if (type.Contains("com.apple.notes.table"))
            {
                return NoteAttachmentType.Table;
            }
            return NoteAttachmentType.Image;
        }

        /// <summary>
        /// Sets the source backup's database path fields from fixed key names and reports whether a
        /// path was set. _sourceIsNewNote is re-evaluated only when the major version is 9 or
        /// later; otherwise it keeps its earlier value.
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            bool hasData = false;
            LogMessager.WriteInfo("---------Get note backup info----------");
            _sourceVersion = sourceVersion;
            if (_sourceVersion.Major >= 9)
            {
                _sourceIsNewNote = CheckiOSNotIsNewVersion(sourcebackupPath, false, true);
            }
            if (_sourceIsNewNote)
            {
                sourcedbKeyName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
                // From iOS 10 on, each file sits in a subfolder named by the first two characters
                // of its key, so both paths are built the same way.
                if (_sourceVersion.Major >= 10)
                {
                    string sourceFolder = Path.Combine(sourcebackupPath, sourcedbKeyName.Substring(0, 2));
                    sourceDBPath = Path.Combine(sourceFolder, sourcedbKeyName);
                    string sourceLastFolder = Path.Combine(sourcebackupPath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c".Substring(0, 2));
                    sourceLastDBPath = Path.Combine(sourceLastFolder, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                else
                {
                    sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                    sourceLastDBPath = Path.Combine(sourcebackupPath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                // Path.Combine with a non-empty key name yields a non-empty string, so once the
                // paths are built this branch runs and hasData becomes true.
                if (!string.IsNullOrEmpty(sourceDBPath) || !string.IsNullOrEmpty(sourceLastDBPath))
                {
                    // sourceDBPath is replaced by the result of CheckSourceBackupIsEncrypt, while
                    // sourceLastDBPath keeps the path built above.
                    sourceDBPath = CheckSourceBackupIsEncrypt(sourcebackupPath, sourcedbKeyName);
                    hasData = true;
                }
            }
            else
            {
                // The older format uses a single database at a flat path, with no iOS 10 subfolder
                // and no last-version path.
                sourcedbKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
                sourceDBPath = Path.Combine(sourcebackupPath, sourcedbKeyName);
                if (!string.IsNullOrEmpty(sourceDBPath))
                {
                    sourceDBPath = CheckSourceBackupIsEncrypt(sourcebackupPath, sourcedbKeyName);
                    hasData = true;
                }
            }
            return hasData;
        }
    }
}
