/*
 * Reads chat conversations and their messages from one messaging app's SQLite database inside an
 * iOS backup, and recovers deleted message rows from the same database. The constructor loads or
 * reuses the shared backup manifest, then picks the database's file key. InitNormalDataBase or
 * InitDFUDataBase must run next to set dbPath, which QueryDataBaseData and QueryDataBaseDelData
 * both open. Live chats are built from joined queries, and avatars and attachments are matched to
 * backup files through the manifest entries. Deleted rows come back as JSON through the
 * GetResultJson callback and are merged into the same KikchactItemList. CreateKikAllData then
 * raises AnalysisProgressEvent once for each chat collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SqliteDAO.DataType;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using SqliteDAO.Model.AppDataModel;


namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Relies on AbstractData for the connection (OpenDBCon, CloseDBCon, dbConnection), table
    /// checks, pause and skip checks, and the tableName, careColumnArray, careLen and
    /// tableDelModels settings shared with deleted-row recovery.
    /// </summary>
    public class KikDataDAL :  AbstractData, IDataBase
    {
        #region Delegate
        /// <summary>
        /// Data progress event handler.
        /// </summary>
        /// <param name="contactItem"></param>
        public delegate void AnalysisProgressHanlder(KikChatModel contactItem);
        #endregion

        #region Event

        /// <summary>
        /// Event,scan valid data once + 1.
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;
        #endregion

        #region Member
        /// <summary>
        /// Database path.
        /// </summary>
        public string dbPath = "";
        /// <summary>
        /// Kik attachment path
        /// </summary>
        private string _attachmentPath = "";

        /// <summary>
        /// Dbhash file key,can found in Mbdb file.
        /// </summary>
        private List<ManifestDataModel> manifestData;
        /// <summary>
        /// iOS version given to the constructor. InitNormalDataBase sets isOverTenVersion from its
        /// major number, and a null version leaves that flag as it was.
        /// </summary>
        private System.Version version;
        /// <summary>
        /// Older domain key. InitScanData falls back to the first manifest entry whose domain
        /// contains it, and does not check the file name.
        /// </summary>
        private string _keyDomain = "AppDomain-jp.naver.Kik";
        /// <summary>
        /// Newer group domain key. InitScanData prefers it when a matching database entry exists,
        /// and it is the only domain GetChatImage searches.
        /// </summary>
        private string _keynewDomain = "AppDomainGroup-group.com.kik.chat";
        /// <summary>
        /// Collected chats. Nothing here clears the list: QueryDataBaseData and GetResultJson both
        /// append to it, so repeated calls add to the same list.
        /// </summary>
        public List<KikChatModel> KikchactItemList { get; set; }

        /// <summary>
        /// Manifest file key of the chat database, chosen by InitScanData and passed to
        /// BackupChangeDataBase. It stays null when no manifest entry matches.
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// False when the key came from the newer group domain and true when it came from the older
        /// domain. It is not set when neither domain matched.
        /// </summary>
        private bool _isOrder;
        /// <summary>
        /// Is ios 9.3,for display data in view.
        /// </summary>
        public bool IsiCloud9Backup;
        /// <summary>
        /// Is iCloud 9.3,for display data in view.
        /// </summary>
        public bool FromiCloudBackup;
        /// <summary>
        /// Refilled from the message model's public instance properties for each recovered column
        /// in GetResultJson.
        /// </summary>
        private PropertyInfo[] properties;
        /// <summary>
        /// File convert to byte,use check plist
        /// </summary>
        private byte[] fileByte = new byte[6];
        private List<int> handleIdList;
        #endregion

        /// <summary>
        /// Init kik data.
        /// </summary>
        /// <param name="backupPath">Backup path</param>
        public KikDataDAL(Version iOsVersion , string backupPath)
        {
            // Stored first so that InitNormalDataBase can read the major version later.
            version     = iOsVersion;
            // Builds the attachment folder chain on disk as a side effect of construction.
            _attachmentPath = GetAttachmentTempFolder();
            // CreateInstence returns a shared manager, so the iOS version and the loaded entries
            // set here are seen by every class that uses it.
            ManifestManager manifestManager = ManifestManager.CreateInstence();
            manifestManager.iosVersion =iOsVersion;
            // The shared manifest is read when nothing is loaded yet or when the loaded one
            // belongs to a different backup.
            if (manifestManager.MbFileModelList == null || manifestManager.MbFileModelList.Count == 0
                || manifestManager.BackUpFolder != backupPath)
            {
                // ReadManifestDB is used only when the backup folder holds Manifest.db. Otherwise
                // MbFileList is set to null, and ReadManifestDataBase runs in both cases to fill
                // MbFileModelList.
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    manifestManager.MbFileList = ReadManifestDB(backupPath);
                }
                else
                {
                    manifestManager.MbFileList = null;
                }
                // Recording the folder lets the next instance built for the same backup skip the
                // reload.
                manifestManager.BackUpFolder = backupPath;
                manifestManager.ReadManifestDataBase();
            }
            // The manifest list must be taken before InitScanData runs, because that method reads
            // only this field.
            manifestData = manifestManager.MbFileModelList;
            InitScanData();
        }

        /// <summary>
        /// Get temp folder for attachment.
        /// </summary>
        /// <returns></returns>
        public string GetAttachmentTempFolder()
        {
            // Builds three nested folders under the user's temp directory, creating each level
            // that is missing, and returns the deepest one. Later calls find the folders already
            // present and only return the path.
            string tempFolder = Path.GetTempPath();
            tempFolder = Path.Combine(tempFolder, "calriVio");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            tempFolder = Path.Combine(tempFolder, "PhoneRescue");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            tempFolder = Path.Combine(tempFolder, "KikAttach");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        #region Init data
        /// <summary>
        /// Init member data,get database key,scan directory.
        /// </summary>
        private void InitScanData()
        {
            // Any exception, such as a manifest entry whose FileDomain or FilePath is null, is
            // swallowed and leaves dbKeyName as it was.
            try
            {
                // A null manifest leaves dbKeyName unset, and InitNormalDataBase then returns
                // false unless dbPath was already set.
                if (manifestData != null)
                {
                    // Preferred match: an entry in the newer group domain whose path contains the
                    // database file name. Find returns only the first such entry.
                    ManifestDataModel model = manifestData.Find(m => (m.FileDomain.Contains(_keynewDomain) && m.FilePath.Contains("kik.sqlite")));
                    if (model != null)
                    {
                        dbKeyName = model.Filekey;
                        _isOrder = false;
                    }
                    else
                    {
                        // Fallback: the first entry of the older domain, whatever its path,
                        // supplies the key.
                        ManifestDataModel oldModel = manifestData.Find(m => (m.FileDomain.Contains(_keyDomain)));
                        if (oldModel != null)
                        {
                            dbKeyName = oldModel.Filekey;
                            _isOrder = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets dbPath for a normal backup. For example, version 10.3 sets isOverTenVersion to true
        /// and 9.3 sets it to false. It returns true only when dbPath is non-empty and the file
        /// exists; with no dbKeyName, dbPath keeps any earlier value.
        /// </summary>
        public bool InitNormalDataBase(string backupPath)
        {
            if (version != null)
            {
                if (version.Major >= 10)
                {
                    isOverTenVersion = true;
                }
                else
                {
                    isOverTenVersion = false;
                }
            }
            if (!string.IsNullOrEmpty(dbKeyName))
            {
                // BackupChangeDataBase is an AbstractData member. It receives the database type,
                // the backup folder and the manifest key, and returns the path stored in dbPath.
                dbPath = BackupChangeDataBase(DBTypeEnum.Kik, backupPath, dbKeyName);
            }
            if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                return true;

            return false;
        }
        /// <summary>
        /// Init Datebase,open connection
        /// </summary>
        /// <param name="dictPath"></param>
        /// <returns></returns>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            // Unlike InitNormalDataBase, this takes the path straight from the dictionary without
            // checking that the file exists. It returns false only for a null dictionary or a
            // dictionary with no Kik entry.
            if (dictPath == null)
                return false;
            //get kik database path
            if (dictPath.ContainsKey(DBTypeEnum.Kik))
            {
                //DB Open
                if (dictPath.ContainsKey(DBTypeEnum.Kik))
                {
                    dbPath = dictPath[DBTypeEnum.Kik];
                }
            }
            else
                return false;
            return true;
        }

        #endregion
        #region Get valid data
        /// <summary>
        /// Get valid data(all)
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData()
        {
            // Every query in this method and its helpers runs on the single dbConnection opened
            // here, so the helpers may only be called while it is open. The method returns true
            // whether or not the open succeeded.
            if (OpenDBCon(dbPath, true))
            {
                // The tables read by the queries below must all exist.
                if (CheckTableExist("ZKIKCHAT") && CheckTableExist("Z_4MESSAGES") && CheckTableExist("ZKIKUSER") && CheckTableExist("Z_9MEMBERS") && CheckTableExist("ZKIKMESSAGE"))
                {
                    
                    handleIdList = new List<int>();
                    // Chats are read with the most recently updated first, so live chats enter
                    // KikchactItemList in that order.
                    string searchPrimaryIdSql = "select a.Z_PK,a.ZUSER,a.ZDATEUPDATED from ZKIKCHAT a order by a.ZDATEUPDATED desc;";
                    using (SQLiteCommand cmd = new SQLiteCommand(searchPrimaryIdSql, dbConnection))
                    {
                        using (SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            if(KikchactItemList == null)
                                KikchactItemList = new List<KikChatModel>();
                            while (dr.Read())
                            {
                                // Pause and cancel are checked once per chat. IsSkip ends the
                                // scan, and the connection is still closed afterward.
                                CheckSuspendThread();
                                if (IsSkip)
                                    break;
                                // A null primary key ends the whole scan, not only this row.
                                if (dr["Z_PK"] == DBNull.Value)
                                    break;
                                // Chats with no row in the Z_4MESSAGES link table are skipped
                                // here.
                                if (IsChatExists(Convert.ToInt32(dr["Z_PK"])))
                                {
                                    KikChatModel m = new KikChatModel();
                                    // The left joins give one row per linked message, carrying
                                    // that message's columns, its sender and the chat's update
                                    // time. Column index 9 is ZDATEUPDATED.
                                    SQLiteCommand chatCmd = new SQLiteCommand("select b.Z_4CHAT, b.Z_6MESSAGES,c.ZBODY,c.ZFLAGS,c.ZSTATE,c.ZTYPE,c.ZTIMESTAMP,d.ZDISPLAYNAME,d.ZJID,a.ZDATEUPDATED from ZKIKCHAT a left join Z_4MESSAGES b on b.Z_4CHAT = a.Z_PK left join ZKIKMESSAGE c on c.Z_PK == b.Z_6MESSAGES left join ZKIKUSER d on d.ZEXTRA==c.ZUSER where a.Z_PK == @pk;", dbConnection);
                                    chatCmd.Parameters.AddWithValue("@pk", Convert.ToInt32(dr["Z_PK"]));
                                    SQLiteDataReader dataReader = chatCmd.ExecuteReader();
                                    string groupName = "";
                                    // The chat's ZTYPE is 2 when its user has member rows and 1
                                    // otherwise. Only group chats get the concatenated group name.
                                    m.ZTYPE = IsGroupChat(Convert.ToInt32(dr["ZUSER"]));
                                    if (m.ZTYPE == 2)
                                    {
                                        groupName = GetGroupName(Convert.ToInt32(dr["ZUSER"]));
                                    }
                                    m.ChatUser = Convert.ToInt32(dr["ZUSER"]);
                                    // Chat-level fields are overwritten on every row, so the last
                                    // row read sets ZLastMessage, ZNAME, ChatImage and
                                    // ZLastUpdated. For example, with three rows whose message
                                    // ZTYPE is 1, 2 and 3, two messages are kept, but ZLastMessage
                                    // comes from the third row.
                                    while (dataReader.Read())
                                    {
                                        m.A_ZPK = dataReader["Z_4CHAT"] != DBNull.Value ? Convert.ToInt32(dataReader["Z_4CHAT"]) : 0;
                                        m.IsDeleted = false;
                                        m.ZLastMessage = dataReader["ZBODY"] != DBNull.Value ? dataReader["ZBODY"].ToString() : "";
                                        if (m.ZTYPE == 1)
                                            m.ZNAME = dataReader["ZDISPLAYNAME"] != DBNull.Value ? dataReader["ZDISPLAYNAME"].ToString() : "";
                                        else
                                            m.ZNAME = groupName;
                                        // The avatar path is looked up from this row's sender JID.
                                        // It is empty when the JID is null or has no manifest
                                        // match.
                                        m.ChatImage = GetChatImage(dataReader["ZJID"] != DBNull.Value ? dataReader["ZJID"].ToString() : "");
                                        m.ZLastUpdated = dataReader.GetDecimal(9);
                                        KikMessageModel model = new KikMessageModel();
                                        model.MessageSender = dataReader["ZDISPLAYNAME"] != DBNull.Value ? dataReader["ZDISPLAYNAME"].ToString() : "";
                                        model.ZSendStatus = dataReader["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dataReader["ZTYPE"]) : 0;
                                        // Only messages whose ZTYPE is below 3 are kept. The same
                                        // ZTYPE value is stored as both ZSendStatus and ZSender.
                                        if (model.ZSendStatus < 3)
                                        {
                                            model.ZPK = dataReader["Z_6MESSAGES"] != DBNull.Value ? Convert.ToInt32(dataReader["Z_6MESSAGES"]) : 0;
                                            model.ZContentType = dataReader["ZFLAGS"] != DBNull.Value ? Convert.ToInt32(dataReader["ZFLAGS"]) : 0;
                                            // A ZFLAGS value of 4 triggers an attachment lookup by
                                            // the message key in ZPK, which is set on the line
                                            // above.
                                            if (model.ZContentType == 4)
                                            {
                                                model.MsgAttachment = GetChatAttachment(model);
                                            }
                                            model.MsgText = dataReader["ZBODY"] != DBNull.Value ? dataReader["ZBODY"].ToString() : "";
                                            model.ZSender = dataReader["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dataReader["ZTYPE"]) : 0;
                                            // Column 6 is ZTIMESTAMP. A chat row that has no
                                            // joined message gets 0.
                                            model.ZTimeStamp = dataReader["ZTIMESTAMP"] != DBNull.Value ? dataReader.GetDecimal(6) : 0;
                                            m.MsgModelList.Add(model);
                                        }
                                    }
                                    // A chat is added only when at least one of its messages
                                    // passed the ZTYPE filter.
                                    if (m.MsgModelList != null && m.MsgModelList.Count > 0)
                                        KikchactItemList.Add(m);
                                }
                            }
                        }
                    }
                }
                // Reached only after a successful open, so the connection is closed on both the
                // skip path and the normal path.
                CloseDBCon(true);
            }
            return true;
        }
        #region Set properties
        /// <summary>
        /// Check kik chat table has chat content.
        /// </summary>
        /// <param name="PK"></param>
        /// <returns></returns>
        private bool IsChatExists(int PK)
        {
            // Returns true on the first linked row found. Because the where clause filters on
            // a.Z_PK, the left join keeps only link rows that point at this chat.
            string searchPrimaryIdSql = "select b.Z_4CHAT from Z_4MESSAGES b left join ZKIKCHAT a on b.Z_4CHAT == a.Z_PK where a.Z_PK == @pk;";
            using (SQLiteCommand cmd = new SQLiteCommand(searchPrimaryIdSql, dbConnection))
            {
                cmd.Parameters.AddWithValue("@pk", PK);
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Is group chat? yes,set data
        /// </summary>
        /// <param name="User"></param>
        private int IsGroupChat(int User)
        {
            // Runs the same member query as GetGroupName but only tests whether any row comes
            // back: one or more rows give 2, and none keeps 1.
            int resultID = 1;
            SQLiteCommand groupCmd = new SQLiteCommand("select a.Z_9MEMBERSINVERSE,a.Z_9MEMBERS,c.ZDISPLAYNAME from Z_9MEMBERS a left join ZKIKCHAT b on a.Z_9MEMBERSINVERSE==b.ZUSER left join ZKIKUSER c on c.ZEXTRA == a.Z_9MEMBERS where b.ZUSER == @user;", dbConnection);
            groupCmd.Parameters.AddWithValue("@user", User);
            SQLiteDataReader dataReader = groupCmd.ExecuteReader();
            while (dataReader.Read())
            {
                resultID = 2;
            }
            return resultID;
        }
        /// <summary>
        /// is group chat ,Set groupName
        /// </summary>
        /// <param name="User"></param>
        private string  GetGroupName(int User)
        {
            // Concatenates the display names of all member rows with no separator, and null names
            // add nothing. For example, members named "x" and "y" give "xy".
            string resultID = "";
            SQLiteCommand groupCmd = new SQLiteCommand("select a.Z_9MEMBERSINVERSE,a.Z_9MEMBERS,c.ZDISPLAYNAME from Z_9MEMBERS a left join ZKIKCHAT b on a.Z_9MEMBERSINVERSE==b.ZUSER left join ZKIKUSER c on c.ZEXTRA == a.Z_9MEMBERS where b.ZUSER == @user;", dbConnection);
            groupCmd.Parameters.AddWithValue("@user", User);
            SQLiteDataReader dataReader = groupCmd.ExecuteReader();
            while (dataReader.Read())
            {
                resultID = resultID + (dataReader["ZDISPLAYNAME"] != DBNull.Value ? dataReader["ZDISPLAYNAME"].ToString() : "");
            }
            return resultID;
        }
        /// <summary>
        /// GetChatImage
        /// </summary>
        /// <param name="ZJID"></param>
        /// <returns></returns>
        private string GetChatImage(string ZJID)
        {
            // Returns the backup file path of the first newer-domain manifest entry whose path
            // contains the JID. It returns "" for an empty JID, a null manifest, no match, or any
            // exception.
            string resultID = "";
            if (string.IsNullOrEmpty(ZJID))
                return "";
            try
            {
                if (manifestData != null)
                {
                    ManifestDataModel model = manifestData.Find(m =>(m.FileDomain.Contains(_keynewDomain) && m.FilePath.Contains(ZJID)));
                    if (model != null)
                    {
                        resultID = model.FileBackUpPath;
                    }               
                }
            }
            catch (Exception) { }
            return resultID;
        }
        /// <summary>
        /// Get chat attachment information.
        /// </summary>
        /// <param name="messageModel"></param>
        /// <returns></returns>
        private KikAttachModel GetChatAttachment(KikMessageModel messageModel)
        {
            // Returns null when the message has no attachment rows, the manifest is null, or
            // ZCONTENT is empty. With several attachment rows, each row replaces attachData, so
            // the last row wins.
            KikAttachModel attachData = null;
            string sql = "select a.ZCONTENT,a.ZTYPE from ZKIKATTACHMENT a left join ZKIKMESSAGE b on a.ZMESSAGE == b.Z_PK where b.Z_PK = @pk;";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
            {
                cmd.Parameters.AddWithValue("@pk", messageModel.ZPK);
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (manifestData != null)
                        {
                            // ZCONTENT is matched as a substring of manifest file paths in every
                            // domain, not only the app's domains.
                            if (!string.IsNullOrEmpty(dr["ZCONTENT"]!=DBNull.Value ? dr["ZCONTENT"].ToString():""))
                            {
                                //find attachment real path form backup
                                List<ManifestDataModel> resultModelList = manifestData.FindAll(m=> ( m.FilePath.Contains(dr["ZCONTENT"].ToString())));
                                if (resultModelList != null && resultModelList.Count() > 0)
                                {
                                    // With a single match, the same backup file becomes both the
                                    // thumbnail and the main file, as in the branch below.
                                    ManifestDataModel fileModel = resultModelList.First();
                                    attachData = new KikAttachModel();
                                    attachData.AttachType = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                    // Several matches: paths containing data_cache supply the
                                    // thumbnail, and any other match supplies the main file. The
                                    // local path and size come from the main file match.
                                    if (resultModelList.Count() > 1)
                                    {
                                        foreach (ManifestDataModel temp in resultModelList)
                                        {
                                            string fileName = temp.FilePath;
                                            if (!string.IsNullOrEmpty(fileName) && fileName.Contains("data_cache"))
                                            {
                                                attachData.AttachThumbPath = temp.FileBackUpPath;
                                                attachData.AttachTitle = temp.FileName;
                                            }
                                            else
                                            {
                                                // Each later non-cache match overwrites the earlier
                                                // one. For example, with matches A (main) then B
                                                // (data_cache), the thumbnail is B's backup path,
                                                // the local path and size come from A, and the title
                                                // is B's name because B was visited last.
                                                attachData.AttachPath = fileName;
                                                attachData.AttachFileSize = temp.FileSize;
                                                attachData.AttachLocalPath = temp.FileBackUpPath;
                                                attachData.AttachTitle = temp.FileName;
                                                attachData.AttachFileSize = temp.FileSize;
                                                attachData.AttachType = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                                // The file type is worked out from the backup copy's
                                                // content, as described at CheckFileIsPlist.
                                                attachData.AttachFileType = CheckFileIsPlist(attachData.AttachLocalPath);
                                            }

                                        }
                                        attachData.AttachMsgId = messageModel.ZID;
                                    }
                                    else
                                    {
                                        attachData.AttachMsgId = messageModel.ZID;
                                        attachData.AttachTitle = fileModel.FileName;
                                        // With one match, the thumbnail and the local path point
                                        // at the same backup file.
                                        attachData.AttachThumbPath = fileModel.FileBackUpPath;
                                        attachData.AttachPath = fileModel.FilePath;
                                        attachData.AttachLocalPath = fileModel.FileBackUpPath;
                                        attachData.AttachFileSize = fileModel.FileSize;
                                        attachData.AttachType = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                        attachData.AttachFileType = CheckFileIsPlist(attachData.AttachLocalPath);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(messageModel.MsgText))
                                {
                                    // Fallback when ZCONTENT matches nothing: the file-name part
                                    // of the message text is searched as a path substring.
                                    // attachData is created with that title even when nothing
                                    // matches, and its other fields then keep their defaults.
                                    string memoAttach = Path.GetFileName(messageModel.MsgText);
                                    List<ManifestDataModel> memoModelList = manifestData.FindAll(m => ( m.FilePath.Contains(memoAttach)));
                                    attachData = new KikAttachModel();
                                    attachData.AttachTitle = memoAttach;
                                    if (memoModelList != null && memoModelList.Count() > 0)
                                    {
                                        ManifestDataModel fileModel = memoModelList.First();
                                        attachData.AttachMsgId = messageModel.ZID;
                                        attachData.AttachThumbPath = fileModel.FileBackUpPath;
                                        attachData.AttachPath = fileModel.FilePath;
                                        attachData.AttachLocalPath = fileModel.FileBackUpPath;
                                        attachData.AttachFileSize = fileModel.FileSize;
                                        attachData.AttachType = dr["ZTYPE"] != DBNull.Value ? Convert.ToInt32(dr["ZTYPE"]) : 0;
                                        attachData.AttachFileType = CheckFileIsPlist(attachData.AttachLocalPath);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return attachData;
        }
        /// <summary>
        /// Init data which use for build to byte file to compare check file;
        /// </summary>
        private void InitiByteData()
        {
            // Fills the fixed six-byte signature that CheckFileIsPlist compares against the start
            // of a file.
            fileByte[0] = 98;
            fileByte[1] = 112;
            fileByte[2] = 108;
            fileByte[3] = 105;
            fileByte[4] = 115;
            fileByte[5] = 116;
        }

        /// <summary>
        /// Check file is plist file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private int CheckFileIsPlist(string path)
        {
            // Returns 0 when the file has six bytes or fewer, or cannot be opened or read. It
            // returns 1 when the first six bytes equal the signature and 2 otherwise. The stream
            // asks for read-write access, and any exception is logged and leaves 0.
            int fileType = 0; //The other
            InitiByteData();
            try
            {
                bool isReadBytes = true;
                byte[] fileBytes = null;
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    // For example, a 6-byte file gives 0 without being compared, while a 7-byte
                    // file has its first six bytes compared.
                    if (fileStream.Length > 6)
                    {
                        using (BinaryReader reader = new BinaryReader(fileStream))
                        {
                            fileBytes = reader.ReadBytes(6);
                        }
                    }
                    else
                        isReadBytes = false;
                }
                if (isReadBytes)
                {
                    // Both arrays become hyphenated hex text of the same length, so IndexOf
                    // finding a match means all six bytes are equal.
                    string tempString = BitConverter.ToString(fileBytes);
                    string boolplist = BitConverter.ToString(fileByte);
                    if (tempString.IndexOf(boolplist) >= 0)
                    {
                        fileType = 1;
                    }
                    else
                    {
                        fileType = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }
            return fileType;
        }
        /// <summary>
        /// Get valid data,with imp group data.
        /// </summary>
        public void CreateKikAllData()
        {
            // Call after the queries: it raises the event once per chat, in list order, for live
            // and recovered chats alike. Nothing is raised when there are no subscribers.
            if (KikchactItemList != null && KikchactItemList.Count > 0)
            {
                foreach (KikChatModel model in KikchactItemList)
                {
                    //Send data event
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(model);
                    }

                }
            }
        }

        #endregion
        #endregion
        #region Get deleted data
        /// <summary>
        /// Get deleted data of current database.
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseDelData()
        {
            LogMessager.WriteInfo("QueryDataBaseDelData method.start query Kik deleted datas.");
            bool isQuery = false;
            // DelDataSingleStand is a shared instance that performs the recovery and later calls
            // back into GetResultJson.
            DelDataSingleStand singleInstance = DelDataSingleStand.CreateInstence();
            if (OpenDBCon(dbPath, true))
            {
                // QueryCareTableModel sets tableName, careColumnArray, careLen and tableDelModels,
                // which QueryDelData and GetResultJson read, so it must run first on the open
                // connection.
                if (QueryCareTableModel())
                {
                    //Method point to GetResultJson
                    isQuery = singleInstance.QueryDelData(dbPath, tableName, new DelDataSingleStand.GetJson(GetResultJson), careColumnArray, careLen, true);
                }
                // The connection is closed once QueryDelData returns, so any callbacks into
                // GetResultJson run before the close.
                CloseDBCon(true);
            }
            else
                return false;
            // False when the database does not open or the care columns are not found; otherwise
            // the result of QueryDelData.
            return isQuery;
        }
        /// <summary>
        /// Bind to GetJson method,get deleted data.
        /// </summary>
        /// <param name="jsonString"></param>
        internal void GetResultJson(string jsonString)
        {
            //The empty string, return null
            if (string.IsNullOrEmpty(jsonString))
                return;
            // The same shared instance decodes each recovered column's hex text into a value.
            DelDataSingleStand convertHelper = DelDataSingleStand.CreateInstence();
            if (KikchactItemList == null)
                KikchactItemList = new List<KikChatModel>();
            //Conversion results
            Dictionary<string, List<Column>> resultModelDictionary = JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
            // Each dictionary entry is one recovered row, given as a list of columns identified by
            // columnIndex.
            if (resultModelDictionary != null)
            {
                foreach (string rKey in resultModelDictionary.Keys)
                {
                    List<Column> columns = resultModelDictionary[rKey];
                    if (columns != null && columns.Count != 0)
                    {
                        //Causes the parent thread to hang up
                        CheckSuspendThread();
                        //Stop executing(dispose)
                        if (IsSkip)
                            break;
                        // Every non-empty row becomes one message flagged as deleted.
                        KikMessageModel model = new KikMessageModel();
                        model.IsDeleteData = true;     //delete data(flag)
                        // For each column in tableDelModels, the row's column with the same Cid is
                        // decoded. Columns that are absent or decode to null are skipped.
                        foreach (TableModel delTableModel in tableDelModels)
                        {
                            //find property;
                            Column columnFind = columns.Find(t => t.columnIndex == delTableModel.Cid);
                            if (columnFind != null) //rowIndexOrData
                            {
                                object oriColumnValue = null;
                                //convert hex text to byte then convert to object
                                oriColumnValue = convertHelper.ConvertColumnHexTextToObject(columnFind);
                                if (oriColumnValue == null)
                                    continue;
                                //find property by current container data object type
                                properties = model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                                //check display choice
                                foreach (PropertyInfo o in properties)
                                {
                                    // The value goes to the first property, in reflection order,
                                    // whose lowercased MatchName contains the lowercased column
                                    // name.
                                    PropertyMappingAttribute[] customArrtibute = (PropertyMappingAttribute[])o.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
                                    if (customArrtibute != null && customArrtibute.Count() != 0 && !string.IsNullOrEmpty(customArrtibute[0].MatchName))
                                    {
                                        if ((!string.IsNullOrEmpty(customArrtibute[0].MatchName) ? customArrtibute[0].MatchName.ToLower() : "").Contains(delTableModel.Name.ToLower()))
                                        {
                                            try
                                            {
                                                //This type is required before binding
                                                if (convertHelper.CheckPropertyTypeIsEqual(o, oriColumnValue))
                                                {
                                                    //convert string type, format the string
                                                    if (o.PropertyType.Name.ToLower() == "string")
                                                    {
                                                        // String values pass through FilterTextContent
                                                        // before they are assigned.
                                                        oriColumnValue = CommonTool.FilterTextContent(oriColumnValue.ToString());
                                                    }
                                                    o.SetValue(model, oriColumnValue, null);
                                                }
                                                // The loop breaks after the first matching property,
                                                // whether or not the types matched or the assignment
                                                // threw, so one column never fills two properties.
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                oriColumnValue = null;
                            }
                        }
                        // Recovered rows without message text are dropped.
                        if (!string.IsNullOrEmpty(model.MsgText))
                        {
                            // Deleted messages join an existing chat by user, or else start a chat
                            // flagged as deleted.
                            KikChatModel result = KikchactItemList.Find(chat => chat.ChatUser == model.MessageUser);
                            if (result == null)
                            {
                                result = new KikChatModel();
                                result.IsDeleted = true;
                                result.ChatUser = model.MessageUser;
                                result.ZLastMessage = model.MsgText;
                                // A new deleted chat takes its last message and last-updated time
                                // from the first recovered message that created it.
                                result.ZLastUpdated = model.ZTimeStamp;
                                result.MsgModelList.Add(model);
                                KikchactItemList.Add(result);
                            }
                            else
                            {
                                {
                                    // A recovered message with the same text and timestamp as one
                                    // already in the chat is not added. This covers a deleted row
                                    // that equals a live message or is recovered twice.
                                    var innerMessageModel = result.MsgModelList.Find(smsModel => smsModel.MsgText == model.MsgText && smsModel.ZTimeStamp == model.ZTimeStamp);
                                    if (innerMessageModel == null)
                                        result.MsgModelList.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            // The logged count covers every chat in the list, live and recovered.
            LogMessager.WriteInfo("Get deleted WhatsApp Chat count:" + KikchactItemList.Count);
        }

        /// <summary>
        /// Kik deleted sql ,sqlite 3.13 have not more judgement .
        /// </summary>
        /// <returns></returns>
        public bool QueryCareTableModel()
        {
            // isFind starts true and becomes false only when the four-column lookup finds nothing.
            // If CreateCareColumn fails, the method still returns true and tableDelModels keeps
            // what it held before.
            bool isFind = true;
            //ZtimeStamp,time
            List<string> careArray = new List<string>();
            // These three columns become the care indexes passed to QueryDelData. ZBODY is added
            // only to tableDelModels, which decides which values GetResultJson maps.
            careArray.Add("ZTYPE");
            careArray.Add("ZUSER");
            careArray.Add("ZTIMESTAMP");
            // tableName is shared with CreateCareColumn and QueryDelData, so it must be set before
            // either uses it.
            tableName = "ZKIKMESSAGE";
            if (CreateCareColumn(careArray))
            {
                List<string> careColumn = new List<string>();
                careColumn.Add("ZTYPE");
                careColumn.Add("ZUSER");
                careColumn.Add("ZTIMESTAMP");
                careColumn.Add("ZBODY");
                tableDelModels = QueryTableColumnIndex(careColumn, tableName);
                if (tableDelModels == null || tableDelModels.Count == 0)
                {
                    isFind = false;
                }
            }
            return isFind;
        }
        /// <summary>
        /// Change Index
        /// </summary>
        /// <param name="careColumn"></param>
        /// <returns></returns>
        private bool CreateCareColumn(List<string> careColumn)
        {
            // Returns false for a null or empty list, or when no columns resolve. In those cases
            // careColumnArray and careLen are left unchanged.
            if (careColumn == null || careColumn.Count == 0)
                return false;
            List<TableModel> tableModels = QueryTableColumnIndex(careColumn, tableName);
            if (tableModels == null || tableModels.Count == 0)
                return false;
            List<int> columnIndexArray = new List<int>();
            foreach (TableModel temp in tableModels)
            {
                columnIndexArray.Add(temp.Cid);
            }
            // Indexes are kept in the order QueryTableColumnIndex returns them. For example, Cid
            // values 5, 3 and 8 give careColumnArray {5, 3, 8} and careLen 3.
            careColumnArray = columnIndexArray.ToArray();
            careLen = columnIndexArray.Count;
            return true;
        }
        #endregion      
    }
}
