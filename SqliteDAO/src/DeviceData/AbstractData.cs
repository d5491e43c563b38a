using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.Security.Cryptography;
using ToolsHelper.BackupTools;
using iOSBackup.Manifest.Model;
using IPhoneConnector;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SqliteDAO.DeviceData
{
    public abstract class AbstractData
    {
        /// <summary>
        /// 数据源连接
        /// </summary>
        protected SQLiteConnection sourceConnection;

        /// <summary>
        /// 目标连接
        /// </summary>
        protected SQLiteConnection dbConnection;
        /// <summary>
        /// 关注的表字段
        /// </summary>
        protected int[] careColumnArray;

        /// <summary>
        /// 关注的字段长度
        /// </summary>
        protected int careLen;

        /// <summary>
        /// 需要被删除的模型
        /// </summary>
        protected List<TableModel> tableDelModels;
        protected string tableName = "";
        /// <summary>
        /// 解密标识
        /// </summary>
        protected bool _isEncrypt;

        /// <summary>
        /// IOS10版本之上
        /// </summary>
        public bool isOverTenVersion;

        /// <summary>
        /// 成功导出的数量
        /// </summary>
        public int SuccessCount;

        /// <summary>
        /// 删除的数量
        /// </summary>
        public int DelSuccessCount;

        /// <summary>
        /// 是否从源数据同步而来
        /// </summary>
        public bool IsFromSource;

        /// <summary>
        /// 当前数据所属的备份文件
        /// </summary>
        public MBFileRecord DBMbfile;
        public event Func<MBFileRecord, string, string, object, bool> EventDecryptFile;

        private string _attchBackupPath = "SocailAttach";

        /// <summary>
        /// 社交软件附件备份化名
        /// </summary>
        public string AttchBackupPath
        {
            get { return _attchBackupPath; }
            set { _attchBackupPath = value; }
        }

        protected Dictionary<string, string> _triggerDic = new Dictionary<string, string>();

        /// <summary>
        /// ALL backup Dir
        /// </summary>
        protected string _backupPath = "";

        /// <summary>
        /// 是否验证插入数据
        /// </summary>
        public bool isCheckInsertData = false;

        /// <summary>
        /// 是否跳过
        /// </summary>
        private bool _isSkip = false;

        /// <summary>
        /// 是否跳过
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 暂定线程
        /// </summary>
        public bool IsSuspend;

        private bool isClearTrigger;

        /// <summary>
        /// 存储已生成过无 groupId domain
        /// </summary>
        public List<object> GroupKeys { get; set; }

        public void ResetThread()
        {
            if (autoReset != null)
                autoReset.Set();
        }

        /// <summary>
        /// This blocks the caller while IsSuspend is set, until ResetThread signals. The
        /// AutoResetEvent releases one waiter per Set.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                autoReset.WaitOne();
            }
        }

        /// <summary>
        /// 字符判空
        /// 根据是否为空返回相应的where条件语句
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected string GetSQLStr(string field, string value)
        {
            // An empty or null value produces a condition that matches both '' and SQL NULL.
            string strSql;
            if (string.IsNullOrEmpty(value))
            {
                strSql = string.Format("({0} = '' OR {0} ISNULL)", field);
            }
            else
            {
                strSql = string.Format("{0} = '{1}'", field, GetNewStr(value));
            }

            return strSql;
        }

        /// <summary>
        /// 字符处理
        /// 目的是为了应对whatsapp表中的特殊字符
        /// </summary>
        /// <param name="oldStr"></param>
        /// <returns></returns>
        protected string GetNewStr(string oldStr)
        {
            string newstr = oldStr;
            if (!string.IsNullOrEmpty(oldStr))
            {
                // Single quotes are doubled for SQL literals, so O'Neil becomes O''Neil.
                newstr = oldStr.Replace("'", "''");
            }
            return newstr;
        }

        /// <summary>
        /// 打开当前数据库连接
        /// 或数据源连接
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="isCurrent">false:源数据库连接</param>
        /// <returns></returns>
        protected bool OpenDBCon(string dbPath, bool isCurrent = true)
        {
            bool res = false;
            if (isCurrent)
            {
                if (string.IsNullOrEmpty(dbPath)) return false;
                if (!File.Exists(dbPath)) return false;
                try
                {
                    // WAL mode keeps recent commits in the -wal file. That is why the copy steps
                    // also carry the -wal and -shm files alongside the main file.
                    dbConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
                    if (dbConnection != null)
                    {
                        dbConnection.Open();
                        res = true;
                        using (SQLiteCommand pragmaCmd = new SQLiteCommand("PRAGMA journal_mode = WAL;", dbConnection))
                        {
                            pragmaCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        res = false;
                    }
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + dbPath);
                    // After a failed open the field is set back to null, so later null checks
                    // treat the connection as absent.
                    if (dbConnection != null) dbConnection.Dispose();
                    dbConnection = null;
                    res = false;

                }
            }
            else
            {
                if (string.IsNullOrEmpty(dbPath)) return false;
                if (!File.Exists(dbPath)) return false;
                try
                {
                    sourceConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
                    if (sourceConnection != null)
                    {
                        sourceConnection.Open();
                        res = true;
                        using (SQLiteCommand pragmaCmd = new SQLiteCommand("PRAGMA journal_mode = WAL;", sourceConnection))
                        {
                            pragmaCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        res = false;
                    }
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Open Database Is Error.DataBase Path:" + dbPath);
                    if (sourceConnection != null) sourceConnection.Dispose();
                    sourceConnection = null;
                    res = false;

                }
            }

            return res;
        }

        /// <summary>
        /// 假如连接对象为空就关闭
        /// </summary>
        /// <param name="isCurrent">false:源数据库连接</param>
        protected void CloseDBCon(bool isCurrent = true)
        {
            try
            {
                if (isCurrent)
                {
                    if (dbConnection != null)
                    {
                        dbConnection.Close();
                        dbConnection.Dispose();
                        dbConnection = null;
                    }
                }
                else
                {
                    if (sourceConnection != null)
                    {
                        sourceConnection.Close();
                        sourceConnection.Dispose();
                        sourceConnection = null;
                    }
                }

                // This runs even when no connection was open.
                ReleaseResources();
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Close database failed.isCurrent:{0},Message{1},Stack:{2}", isCurrent, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// 检查当前数据库是否存在指定的表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected bool CheckTableExist(string tableName)
        {
            if (dbConnection == null)
            {
                return false;
            }
            bool bFinded = false;
            try
            {
                // LIKE with % on both sides matches substrings, so "message" also matches a table
                // named "message_attachment_join".
                StringBuilder strSql = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");

                using (SQLiteCommand cmd = new SQLiteCommand(strSql.ToString(), dbConnection))
                {
                    cmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                    var result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        bFinded = true;
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, bFinded));
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
            }
            return bFinded;
        }

        /// <summary>
        /// 检查表中列是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="cloumNameList"></param>
        /// <returns></returns>
        protected bool CheckClomnsExist(string tableName, params string[] cloumNameList)
        {
            // The result is true only when every name is found, and false for an empty list. The
            // check stops at the first missing column.
            bool res = false;
            if (cloumNameList == null || cloumNameList.Length == 0)
            {
                return res;
            }
            int count = 0;
            foreach (string item in cloumNameList)
            {
                if (!CheckClomnExist(tableName, item))
                {
                    break;
                }
                count++;
            }
            if (count == cloumNameList.Length)
            {
                res = true;
            }
            return res;
        }

        protected bool CheckClomnExist(string tableName, string cloumName)
        {
            // The column name is searched anywhere in the table's CREATE statement. A name that
            // appears inside another column name, a type or a constraint also counts as found.
            string sql = "select name from sqlite_master where name like @tableName and sql like @cloumName";
            if (dbConnection == null)
            {
                return false;
            }
            bool bFinded = false;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    cmd.Parameters.AddWithValue("@tableName", tableName);
                    cmd.Parameters.AddWithValue("@cloumName", "%" + cloumName + "%");
                    var result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        bFinded = true;
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", tableName, bFinded));
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
            }
            return bFinded;
        }

        /// <summary>
        /// 查询制定数据表中制定列的列信息
        /// </summary>
        /// <param name="ColumnNames"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected List<TableModel> QueryTableColumnIndex(List<string> ColumnNames, string tableName)
        {
            // Null or empty input returns null, but a failed query returns an empty list. Column
            // names in the result are lowercased.
            if (ColumnNames == null || ColumnNames.Count == 0)
            {
                return null;
            }
            List<TableModel> columns = new List<TableModel>();
            string sql = "PRAGMA table_info (" + tableName + ")";
            try
            {
                if (dbConnection != null)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string cname = reader["name"] != DBNull.Value ? reader["name"].ToString().ToLower() : "";
                                if (!string.IsNullOrEmpty(cname) && !string.IsNullOrEmpty(ColumnNames.Find(c => c.ToLower() == cname)))
                                {
                                    TableModel tmod = new TableModel();
                                    tmod.Cid = reader["cid"] != DBNull.Value ? Convert.ToInt32(reader["cid"]) : 0;
                                    tmod.Name = cname;
                                    tmod.Type = reader["type"] != DBNull.Value ? reader["type"].ToString() : "";
                                    columns.Add(tmod);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get" + tableName + " table info failed.Message:" + ex.ToString());
            }

            return columns;
        }

        /// <summary>
        /// 将指定的表数据删除
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="tableName"></param>
        public void ClearTable(SQLiteCommand targetCmd, string tableName)
        {
            try
            {
                targetCmd.CommandText = "delete from " + tableName;
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }

        /// <summary>
        /// 备份并替换数据库
        /// </summary>
        /// <param name="dbTypeEnum">DataBaseName</param>
        /// <param name="backupPath">BackUp Folder Path</param>
        /// <param name="dbName">database name</param>
        /// <param name="isCheckExist">is check file exist,default false</param>
        /// <returns></returns>
        protected string BackupChangeDataBase(DBTypeEnum dbTypeEnum, string backupPath, string dbName, bool isCheckExist = false)
        {
            // With isCheckExist the expected path is only computed. Nothing is copied and nothing
            // is cached, and the file may not exist.
            string backupDBPath = "";
            if (isCheckExist)
            {
                if (isOverTenVersion)
                {
                    string folderName = dbName.Substring(0, 2);
                    backupDBPath = Path.Combine(Path.Combine(backupPath, folderName), dbName);
                }
                else
                {
                    backupDBPath = Path.Combine(backupPath, dbName);
                }
            }
            else
            {
                backupDBPath = BackupDataBaseToFolder(backupPath, dbName);
                // The copy is cached only if it really exists. BackupDataBaseToFolder returns the
                // ChangeFiles path even when no copy was made.
                if (System.IO.File.Exists(backupDBPath))
                {
                    DataCachesSingle.CreateInstence().AddDataBasePathToCaches(dbTypeEnum, backupDBPath, backupPath);
                }
            }
            return backupDBPath;
        }


        /// <summary>
        /// 备份数据库至专属文件夹
        /// </summary>
        /// <param name="backupPath"></param>
        /// <param name="dbName"></param>
        private string BackupDataBaseToFolder(string backupPath, string dbName)
        {
            if (string.IsNullOrEmpty(backupPath) || !Directory.Exists(backupPath))
            {
                return "";
            }
            string sourceDBPath = Path.Combine(backupPath, dbName);
            string backupDBPath = "";

            // When the file is not at the top level, the iOS 10+ layout is tried, with the file
            // under a folder named after the first two characters of dbName.
            if (!File.Exists(sourceDBPath))
            {
                string folderName = dbName.Substring(0, 2);
                sourceDBPath = Path.Combine(Path.Combine(backupPath, folderName), dbName);
            }

            string CFRDir = "FilesRecording";
            string CFRPath = Path.Combine(backupPath, CFRDir);
            if (!Directory.Exists(CFRPath))
            {
                Directory.CreateDirectory(CFRPath);
            }

            string backupDir = Path.Combine(CFRPath, "BackupFiles");
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            string changeDir = Path.Combine(CFRPath, "ChangeFiles");
            if (!Directory.Exists(changeDir))
            {
                Directory.CreateDirectory(changeDir);
            }


            Thread.Sleep(100);

            string targetDBPath = Path.Combine(backupDir, dbName);
            backupDBPath = Path.Combine(changeDir, dbName);

            if (File.Exists(sourceDBPath))
            {
                // Each copy happens only when the old target was removed or absent, as reported by
                // TryDeleteFile. Otherwise the stale copy stays.
                if (Tools.TryDeleteFile(targetDBPath))
                {
                    Thread.Sleep(100);
                    Tools.TryCopyFile(sourceDBPath, targetDBPath);
                }
                if (Tools.TryDeleteFile(backupDBPath))
                {
                    Thread.Sleep(100);
                    // For encrypted backups the working copy is produced by the decrypt handler.
                    // With no handler or no cached record, ChangeFiles gets no file.
                    if (_isEncrypt && EventDecryptFile != null)
                    {
                        var password = DataCachesSingle.CreateInstence().GetDecriptionAbove4(backupPath);
                        var fileRecord = DataCachesSingle.CreateInstence().GetBackupFileRecord(backupPath, dbName);
                        if (fileRecord != null)
                        {
                            EventDecryptFile?.Invoke(fileRecord, sourceDBPath, backupDBPath, password);
                        }
                    }
                    else
                    {
                        // The -wal and -shm files are copied so that commits not yet checkpointed
                        // travel with the main file.
                        Tools.TryCopyFile(sourceDBPath, backupDBPath);
                        CopyDBAdditional(sourceDBPath, backupDBPath, "-wal");
                        CopyDBAdditional(sourceDBPath, backupDBPath, "-shm");
                    }

                }
            }

            return backupDBPath;
        }

        private void CopyDBAdditional(string sourcePath, string targetPath, string ext)
        {
            // Only the main source file's existence is checked; the side file may be absent.
            if (!File.Exists(sourcePath)) return;
            var sourceWal = sourcePath + ext;
            var targetWal = targetPath + ext;
            Tools.TryCopyFile(sourceWal, targetWal);
        }

        public virtual T QueryCompareSimplifyData<T>()
        {
            return default(T);
        }
        /// <summary>
        /// ios10 之上版本，读取Manifest.db中备份文件信息
        /// </summary>
        /// <param name="manifestPath"></param>
        public List<MBFileRecord> ReadManifestDB(string manifestPath)
        {
            // Cached records are returned first, and Manifest.db is read only when the cache is
            // empty.
            var casedFile = DataCachesSingle.CreateInstence().GetBackupFileRecords(manifestPath);
            if (casedFile?.Count > 0)
            {
                return casedFile;
            }
            return new iOSBackup.Manifest.ManifestDB(manifestPath).QueryRecords();
        }

        /// <summary>
        /// 将传入的XML格式的数据转换为MAC可识别的字节格式
        /// </summary>
        /// <param name="databyte"></param>
        /// <returns></returns>
        public static byte[] FormatPlistFromXMLData(byte[] databyte)
        {
            // This converts XML plist bytes to binary plist through CoreFoundation. Every CF
            // object created is released on every path. The result is null if any conversion
            // returns a null handle.
            byte[] plistdatabyte = null;

            //XMLdata转换为CFDATA
            IntPtr cfdata = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);

            if (cfdata != IntPtr.Zero)
            {
                char[] error = new char[1000];
                //CFDATA转换为CFPropertyListRef
                IntPtr pList = AppleMobileDeviceAPI.CFPropertyListCreateFromXMLData(IntPtr.Zero, cfdata, 0, error);
                //注：亲测不可以使用IntPtr.Zero参数传入错误信息

                if (pList != IntPtr.Zero)
                {
                    char[] dataError = new char[1000];
                    //CFPropertyListRef转换为MAC可识别字节数据
                    IntPtr binaryData = AppleMobileDeviceAPI.CFPropertyListCreateData(IntPtr.Zero, pList, 200, 0, dataError);

                    if (binaryData != IntPtr.Zero)
                    {
                        int len = AppleMobileDeviceAPI.CFDataGetLength(binaryData);//长度
                        if (len > 0)
                        {
                            IntPtr ptr = AppleMobileDeviceAPI.CFDataGetBytePtr(binaryData);//获取第一个地址
                            // The array is allocated before the pointer check, so a null byte
                            // pointer yields len zero bytes rather than null.
                            plistdatabyte = new byte[len];
                            if (ptr != IntPtr.Zero)//假如不为空表示可以获取数据
                            {
                                for (int i = 0; i < len; i++)
                                {
                                    byte bb = System.Runtime.InteropServices.Marshal.ReadByte(ptr, i);
                                    plistdatabyte[i] = bb;
                                }
                            }
                        }

                        AppleMobileDeviceAPI.CFRelease(binaryData);
                    }
                    AppleMobileDeviceAPI.CFRelease(pList);
                }

                AppleMobileDeviceAPI.CFRelease(cfdata);
            }


            return plistdatabyte;
        }

        /// <summary>
        /// 将字节转换为XMLdata格式
        /// </summary>
        /// <param name="databyte"></param>
        /// <returns></returns>
        public byte[] FormatPlistToXMLData(byte[] databyte)
        {
            byte[] xmlbyte = null;
            if (databyte != null && databyte.Length > 0)
            {
                //making an unmanaged copy of the plist buffer
                IntPtr cfdata = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
                if (cfdata != IntPtr.Zero)
                {
                    char[] error = new char[1000];
                    //CFDATA to CFPropertyList
                    IntPtr pList = AppleMobileDeviceAPI.CFPropertyListCreateWithData(IntPtr.Zero, cfdata, 0, IntPtr.Zero, error);
                    //to xml
                    IntPtr xmldata = pList != IntPtr.Zero ? AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, pList) : IntPtr.Zero;//转换为XML

                    if (xmldata != IntPtr.Zero)
                    {
                        int len = AppleMobileDeviceAPI.CFDataGetLength(xmldata);
                        IntPtr ptr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmldata);
                        xmlbyte = new byte[len];
                        if (ptr != IntPtr.Zero)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                byte cb = System.Runtime.InteropServices.Marshal.ReadByte(ptr, i);
                                xmlbyte[i] = cb;
                            }
                        }

                        AppleMobileDeviceAPI.CFRelease(xmldata);
                    }
                    if (pList != IntPtr.Zero)
                    {
                        AppleMobileDeviceAPI.CFRelease(pList);
                    }
                    AppleMobileDeviceAPI.CFRelease(cfdata);
                }
            }

            return xmlbyte;
        }

        /// <summary>
        /// [Ios10 ..]遍历当前备份包含在domain域名下的所有文件
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="domainName"></param>
        /// <param name="otherDomain"></param>
        /// <returns></returns>
        public List<MBFileRecord> CreateManifestMBDBObject(string manifestPath, string domainName, string otherDomain = "")
        {
            List<MBFileRecord> aalist = new List<MBFileRecord>();
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        bool bFinded = false;
                        try
                        {
                            StringBuilder sqlStr = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
                            sqlStr.Append("files");
                            sqlStr.Append("%'");

                            cmd.CommandText = sqlStr.ToString();
                            var result = cmd.ExecuteScalar();
                            if (result != null && result != DBNull.Value)
                            {
                                bFinded = true;
                            }
                            else
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", "files", bFinded));
                            }
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
                        }
                        if (bFinded)
                        {
                            string sqlstr = "";
                            if (!string.IsNullOrEmpty(otherDomain))
                            {
                                sqlstr = "select fileID,domain,relativePath,flags,file from files where domain=@domain or domain =@otherDomain";
                                cmd.CommandText = sqlstr;
                                cmd.Parameters.AddWithValue("@domain", domainName);
                                cmd.Parameters.AddWithValue("@otherDomain", otherDomain);
                            }
                            else
                            {
                                sqlstr = "select fileID,domain,relativePath,flags,file from files where domain=@domain";
                                cmd.CommandText = sqlstr;
                                cmd.Parameters.AddWithValue("@domain", domainName);
                            }

                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {

                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MBFileRecord mbfile = new MBFileRecord();
                                        string fileid = reader["fileID"] != DBNull.Value ? reader["fileID"].ToString() : "";
                                        mbfile.key = fileid;
                                        string domainstr = reader["domain"] != DBNull.Value ? reader["domain"].ToString() : "";
                                        mbfile.Domain = domainstr;
                                        mbfile.DomainBytes = Encoding.UTF8.GetBytes(domainstr);
                                        // The length is cast to a byte, so a domain over 255 UTF-8
                                        // bytes wraps, e.g. 300 is stored as 44.
                                        mbfile.DomainByte1 = (byte)mbfile.DomainBytes.Length;
                                        string path = reader["relativePath"] != DBNull.Value ? reader["relativePath"].ToString() : "";
                                        mbfile.Path = path;
                                        mbfile.PathBytes = Encoding.UTF8.GetBytes(path);
                                        mbfile.PathByte1 = (byte)mbfile.PathBytes.Length;
                                        mbfile.AlwaysByte0 = 255;
                                        mbfile.AlwaysByte1 = 255;
                                        mbfile.LinkByte0 = 255;
                                        mbfile.LinkByte1 = 255;
                                        mbfile.propertybyte = new byte[1] { 0 };
                                        mbfile.Properties = new MBFileRecord.Property[0] { };
                                        // The flags column is read and the value discarded. The
                                        // flags later come from ProtectionClass in the plist.
                                        if (!reader.IsDBNull(3))
                                        {
                                            reader.GetInt32(3);
                                        }
                                        //获取当前文件的内容
                                        byte[] contentByte = reader["file"] as byte[];
                                        mbfile.fileByte = contentByte;
                                        //对内容信息进行，plist的解析处理,获得大小和访问时间等等
                                        //获得xmlData
                                        byte[] xmlDataByte = FormatPlistToXMLData(contentByte);
                                        if (xmlDataByte != null)
                                        {
                                            GetIOSTenMBDBValue(xmlDataByte, mbfile);
                                        }

                                        aalist.Add(mbfile);
                                    }
                                }
                            }
                        }
                    }
                    conn.Close();
                    ReleaseResources();
                }
            }
            return aalist;
        }

        public List<MBFileRecord> CreateLikeManifestMBDBObject(string manifestPath, string likeDomainName)
        {
            List<MBFileRecord> aalist = new List<MBFileRecord>();
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        bool bFinded = false;
                        try
                        {
                            StringBuilder sqlStr = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
                            sqlStr.Append("files");
                            sqlStr.Append("%'");

                            cmd.CommandText = sqlStr.ToString();
                            var result = cmd.ExecuteScalar();
                            if (result != null && result != DBNull.Value)
                            {
                                bFinded = true;
                            }
                            else
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Check {0} Table Exist:{1}", "files", bFinded));
                            }
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(tableName + "table error!Message:" + ex.ToString());
                        }
                        if (bFinded)
                        {
                            string sqlstr = "";

                            sqlstr = "select fileID,domain,relativePath,flags,file from files where domain like @likeDomain";
                            cmd.CommandText = sqlstr;
                            cmd.Parameters.AddWithValue("@likeDomain", "%" + likeDomainName + "%");
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {

                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MBFileRecord mbfile = new MBFileRecord();
                                        string fileid = reader["fileID"] != DBNull.Value ? reader["fileID"].ToString() : "";
                                        mbfile.key = fileid;
                                        string domainstr = reader["domain"] != DBNull.Value ? reader["domain"].ToString() : "";
                                        mbfile.Domain = domainstr;
                                        mbfile.DomainBytes = Encoding.UTF8.GetBytes(domainstr);
                                        mbfile.DomainByte1 = (byte)mbfile.DomainBytes.Length;
                                        string path = reader["relativePath"] != DBNull.Value ? reader["relativePath"].ToString() : "";
                                        mbfile.Path = path;
                                        mbfile.PathBytes = Encoding.UTF8.GetBytes(path);
                                        mbfile.PathByte1 = (byte)mbfile.PathBytes.Length;
                                        mbfile.AlwaysByte0 = 255;
                                        mbfile.AlwaysByte1 = 255;
                                        mbfile.LinkByte0 = 255;
                                        mbfile.LinkByte1 = 255;
                                        mbfile.propertybyte = new byte[1] { 0 };
                                        mbfile.Properties = new MBFileRecord.Property[0] { };
                                        if (!reader.IsDBNull(3))
                                        {
                                            reader.GetInt32(3);
                                        }
                                        //获取当前文件的内容
                                        byte[] contentByte = reader["file"] as byte[];
                                        mbfile.fileByte = contentByte;
                                        //对内容信息进行，plist的解析处理,获得大小和访问时间等等
                                        //获得xmlData
                                        byte[] xmlDataByte = FormatPlistToXMLData(contentByte);
                                        if (xmlDataByte != null)
                                        {
                                            GetIOSTenMBDBValue(xmlDataByte, mbfile);
                                        }

                                        aalist.Add(mbfile);
                                    }
                                }
                            }
                        }
                    }
                    conn.Close();
                    ReleaseResources();
                }
            }
            return aalist;
        }

        /// <summary>
        /// 获取Manifest.mbdb文件中的属性值
        /// </summary>
        /// <param name="xmlDataByte"></param>
        /// <param name="mbfile"></param>
        private void GetIOSTenMBDBValue(byte[] xmlDataByte, MBFileRecord mbfile)
        {
            Dictionary<string, object> dic = null;

            //读取plist文件
            object plistObject = PListReadWrite.readPlist(xmlDataByte);
            if (plistObject != null)
            {
                if (plistObject is Dictionary<string, object>)
                {
                    dic = plistObject as Dictionary<string, object>;
                    if (dic == null)
                    {
                        return;
                    }

                    //$objects
                    if (dic.ContainsKey("$objects"))
                    {
                        var tempResource = dic["$objects"];
                        if (tempResource != null)
                        {
                            if (tempResource is List<object>)
                            {
                                var objects = dic["$objects"] as List<object>;
                                foreach (var item in objects)
                                {
                                    if (item is Dictionary<string, object>)
                                    {
                                        Dictionary<string, object> fileProperties = item as Dictionary<string, object>;
                                        if (fileProperties != null)
                                        {
                                            if (fileProperties.ContainsKey("Size"))
                                            {
                                                // This direct cast requires the plist reader to box
                                                // Size as long. Any other boxed type throws
                                                // InvalidCastException.
                                                mbfile.FileLength = (long)fileProperties["Size"];//文件大小
                                            }

                                            //C time
                                            if (fileProperties.ContainsKey("Birth"))
                                            {
                                                mbfile.aTimeSpan = Convert.ToInt32(fileProperties["Birth"]);
                                                mbfile.aTime = Tools.ConvertLowToTime(mbfile.aTimeSpan);
                                            }


                                            //mtime
                                            if (fileProperties.ContainsKey("LastModified"))
                                            {
                                                mbfile.bTimeSpan = Convert.ToInt32(fileProperties["LastModified"]);
                                                mbfile.bTime = Tools.ConvertLowToTime(mbfile.bTimeSpan);
                                            }

                                            //GroupId
                                            if (fileProperties.ContainsKey("GroupID"))
                                            {
                                                // Negative group and user ids are stored as 0,
                                                // because the fields are unsigned.
                                                if (Convert.ToInt32(fileProperties["GroupID"]) < 0)
                                                {
                                                    mbfile.GroupId = 0;
                                                }
                                                else
                                                {
                                                    mbfile.GroupId = Convert.ToUInt32(fileProperties["GroupID"]);
                                                }
                                            }

                                            //UserId
                                            if (fileProperties.ContainsKey("UserID"))
                                            {

                                                if (Convert.ToInt32(fileProperties["UserID"]) < 0)
                                                {
                                                    mbfile.UserId = 0;
                                                }
                                                else
                                                {
                                                    mbfile.UserId = Convert.ToUInt32(fileProperties["UserID"]);
                                                }
                                            }

                                            //inode
                                            if (fileProperties.ContainsKey("InodeNumber"))
                                            {
                                                mbfile.inode = Convert.ToUInt64(fileProperties["InodeNumber"]);
                                            }

                                            //LastStatusChange/cTimeSpan
                                            if (fileProperties.ContainsKey("LastStatusChange"))
                                            {
                                                mbfile.cTimeSpan = Convert.ToInt32(fileProperties["LastStatusChange"]);
                                                mbfile.cTime = Tools.ConvertLowToTime(mbfile.cTimeSpan);
                                            }

                                            //Mode
                                            if (fileProperties.ContainsKey("Mode"))
                                            {
                                                mbfile.Mode = Convert.ToUInt16(fileProperties["Mode"]);
                                            }

                                            //flag
                                            if (fileProperties.ContainsKey("ProtectionClass"))
                                            {
                                                // Convert.ToByte throws for a ProtectionClass
                                                // outside 0–255.
                                                mbfile.flag = Convert.ToByte(Convert.ToInt32(fileProperties["ProtectionClass"]));
                                                mbfile.flagbyte = new byte[1] { mbfile.flag };
                                            }
                                        }
                                    }
                                }

                                List<byte> mbdbByte = new List<byte>();

                                //Mode
                                byte[] aBytes = new Byte[2];
                                // The 2-byte ushort comes out of BitConverter little-endian, and
                                // ReverseBytes turns it into big-endian. For example, Mode 0x81A4
                                // gives 81 A4.
                                aBytes = ReverseBytes(BitConverter.GetBytes(mbfile.Mode), 0, aBytes.Length);
                                mbdbByte.AddRange(aBytes);

                                //unknown:4byte
                                byte[] bBytes = new byte[4];
                                // Four zero bytes fill the field between Mode and inode. Since
                                // every byte is zero, byte order does not matter here.
                                bBytes = BitConverter.GetBytes(0);
                                mbdbByte.AddRange(bBytes);

                                //inode:4byte
                                byte[] cBytes = new Byte[4];
                                // BitConverter gives 8 bytes for the 64-bit inode, and only the
                                // first 4 are reversed. The record therefore holds the low 32 bits
                                // big-endian, so 0x0000000100000002 becomes 00 00 00 02.
                                cBytes = ReverseBytes(BitConverter.GetBytes(mbfile.inode), 0, cBytes.Length);
                                mbdbByte.AddRange(cBytes);

                                //UserId:4byte
                                byte[] dBytes = new Byte[4];
                                dBytes = ReverseBytes(BitConverter.GetBytes(mbfile.UserId), 0, dBytes.Length);
                                mbdbByte.AddRange(dBytes);

                                //GroupId
                                byte[] eBytes = new Byte[4];
                                eBytes = ReverseBytes(BitConverter.GetBytes(mbfile.GroupId), 0, eBytes.Length);
                                mbdbByte.AddRange(eBytes);

                                //Times 12bytes
                                byte[] fBytes = new Byte[4];
                                fBytes = ReverseBytes(BitConverter.GetBytes(mbfile.aTimeSpan), 0, fBytes.Length);
                                mbdbByte.AddRange(fBytes);

                                byte[] gBytes = new Byte[4];
                                gBytes = ReverseBytes(BitConverter.GetBytes(mbfile.bTimeSpan), 0, gBytes.Length);
                                mbdbByte.AddRange(gBytes);

                                byte[] hBytes = new Byte[4];
                                hBytes = ReverseBytes(BitConverter.GetBytes(mbfile.cTimeSpan), 0, hBytes.Length);
                                mbdbByte.AddRange(hBytes);

                                // The record is always 30 bytes: 2 + 4 + 4 + 4 + 4 + 3×4. Any
                                // change to field order or size here must also be made in
                                // CreateAndroidMBFileObject and CreateLockedNoteMBFileObject.
                                mbfile.dbyte = mbdbByte.ToArray();
                                // The group sizes place a space before byte indexes 2, 6, 10, 14,
                                // 18, 22 and 26. The result is eight hex groups such as "81A4
                                // 00000000 ...". The 8, 1 and 1 sizes are never reached with 30
                                // bytes.
                                mbfile.data = toHex(mbfile.dbyte, 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A space goes in before byte i once i equals the running sum of the group sizes used so
        /// far. For example, {AB 01 FF} with spaces {2} gives "AB01 FF". Bytes past the last group
        /// are written without further spaces.
        /// </summary>
        private static string toHex(byte[] data, params int[] spaces)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            int nextSpace = 0;
            int index = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (nextSpace < spaces.Length && i == (index + spaces[nextSpace]))
                {
                    sb.Append(' ');
                    index += spaces[nextSpace];
                    nextSpace++;
                }
                sb.Append(toHex(data[i] >> 4));
                sb.Append(toHex(data[i] & 0x0f));
            }

            return sb.ToString();
        }

        private static char toHex(int value)
        {
            // Only the low nibble is kept, so callers can pass data[i] >> 4 without masking. The
            // result is always uppercase 0-9A-F.
            value &= 0xf;
            if (value >= 0 && value <= 9)
                return (char)('0' + value);
            else
                return (char)('A' + (value - 0x0a));
        }

        /// <summary>
        /// 将指定的byte数组进行内容倒序输出
        /// </summary>
        /// <param name="inArray"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            // This returns a new array of count bytes holding inArray[offset..offset+count) in
            // reverse. The input must have at least offset+count bytes.
            int i = count;
            byte[] _arr = new byte[count];

            for (int j = offset; j < offset + count; j++)
                _arr[--i] = inArray[j];

            return _arr;
        }

        /// <summary>
        ///  [Ios10 ..]遍历当前备份Domain域名下的所有文件
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public List<MBFileRecord> CreateManifestMBDBObject(string manifestPath, string domainName)
        {
            List<MBFileRecord> aalist = new List<MBFileRecord>();
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                    {
                        conn.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            string sqlstr = "select fileID,domain,relativePath,flags,file from files where domain=@domain";

                            cmd.CommandText = sqlstr;
                            cmd.Parameters.AddWithValue("@domain", domainName);

                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {

                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        MBFileRecord mbfile = new MBFileRecord();
                                        string fileid = reader["fileID"] != DBNull.Value ? reader["fileID"].ToString() : "";
                                        mbfile.key = fileid;

                                        string domainstr = reader["domain"] != DBNull.Value ? reader["domain"].ToString() : "";
                                        mbfile.Domain = domainstr;

                                        mbfile.DomainBytes = Encoding.UTF8.GetBytes(domainstr);
                                        mbfile.DomainByte1 = (byte)mbfile.DomainBytes.Length;
                                        string path = reader["relativePath"] != DBNull.Value ? reader["relativePath"].ToString() : "";

                                        mbfile.Path = path;
                                        mbfile.PathBytes = Encoding.UTF8.GetBytes(path);
                                        mbfile.PathByte1 = (byte)mbfile.PathBytes.Length;
                                        mbfile.AlwaysByte0 = 255;
                                        mbfile.AlwaysByte1 = 255;
                                        mbfile.LinkByte0 = 255;
                                        mbfile.LinkByte1 = 255;
                                        mbfile.propertybyte = new byte[1] { 0 };
                                        mbfile.Properties = new MBFileRecord.Property[0] { };

                                        if (!reader.IsDBNull(3))
                                        {
                                            reader.GetInt32(3);
                                        }
                                        //获取当前文件的内容
                                        byte[] contentByte = reader["file"] as byte[];
                                        mbfile.fileByte = contentByte;

                                        //对内容信息进行，plist的解析处理,获得大小和访问时间等等
                                        //获得xmlData
                                        byte[] xmlDataByte = FormatPlistToXMLData(contentByte);

                                        GetIOSTenMBDBValue(xmlDataByte, mbfile);

                                        aalist.Add(mbfile);
                                    }
                                }
                            }
                        }

                        conn.Close();
                        ReleaseResources();
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Read Manifest.db file exception:" + ex.Message);
                }
            }
            return aalist;
        }


        /// <summary>
        /// 修改Manifest.db数据库中对应的备份数据库文件
        /// PS:文件大小和Hash值
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="DBKey"></param>
        /// <param name="size"></param>
        /// <param name="hashStr"></param>
        public void UpdateManifestDB(string manifestPath, string DBKey, long size, byte[] hashStr)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        byte[] sqldata = null;/*数据库file内容*/
                        byte[] changebyte = null;/*更改数据库内容*/
                        cmd.CommandText = "select file from files where fileID=@fileID";
                        cmd.Parameters.AddWithValue("@fileID", DBKey);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // If several rows share the fileID, the last row's plist is the
                                // one edited.
                                while (reader.Read())
                                {
                                    sqldata = reader["file"] as byte[];
                                    changebyte = FormatPlistToXMLData(sqldata);
                                }
                            }
                        }
                        Dictionary<string, object> recordMain = null;

                        //读取plist文件
                        object plistObject = PListReadWrite.readPlist(changebyte);
                        if (plistObject != null)
                        {
                            if (plistObject is Dictionary<string, object>)
                            {
                                recordMain = plistObject as Dictionary<string, object>;
                                if (recordMain == null)
                                {
                                    return;
                                }
                                //替换为新的File-JuHash hashStr
                                //$objects
                                var tempResource = recordMain["$objects"];
                                if (tempResource != null)
                                {
                                    if (tempResource is List<object>)
                                    {
                                        #region Ios11.x 之前为List<object>类型
                                        var tempobj11L = recordMain["$objects"] as List<object>;

                                        if (tempobj11L != null)
                                        {
                                            //是否已经替换
                                            bool isfind_replace = false;
                                            for (int i = 0; i < tempobj11L.Count; i++)
                                            {
                                                //IOS 10.3.3 以下版本，hash存在于此
                                                if (tempobj11L[i] is byte[])
                                                {
                                                    var bytestemp = tempobj11L[i] as byte[];
                                                    // 20 bytes is the SHA-1 digest length. The first
                                                    // 20-byte blob found is taken as the stored hash and
                                                    // replaced.
                                                    if (bytestemp.Length == 20)
                                                    {
                                                        tempobj11L[i] = hashStr;
                                                        isfind_replace = true;
                                                        break;
                                                    }
                                                }//IOS 10.3.3 以上下，hash存在于旁类型中
                                                else
                                                {
                                                    var cdic = tempobj11L[i] as Dictionary<string, object>;
                                                    if (cdic != null)
                                                    {
                                                        //修改file大小
                                                        if (cdic.ContainsKey("Size"))
                                                        {
                                                            // Size is updated in every dictionary met before the
                                                            // hash is found, because the loop stops only at the
                                                            // hash replacement.
                                                            cdic["Size"] = size;
                                                        }

                                                        if (cdic.ContainsKey("NS.data"))
                                                        {
                                                            //通过File-JuHash 原始的KEY生成SHA1值，赋值给IOS 10.3.3版本之上的Key 值为NS.Data，在回填的备份文件中
                                                            var oldHashvalue = cdic["NS.data"] as byte[];
                                                            if (oldHashvalue != null)
                                                            {
                                                                if (oldHashvalue.Length == 20)
                                                                {
                                                                    cdic["NS.data"] = hashStr;
                                                                    isfind_replace = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                            // When no 20-byte hash exists, the new hash is
                                            // appended to $objects. Nothing in the archive refers
                                            // to that appended entry.
                                            if (!isfind_replace)
                                            {
                                                if (hashStr != null && hashStr.Length > 0)
                                                {
                                                    //直接附加
                                                    tempobj11L.Add(hashStr);
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }

                        //最后再将plist对象转换为二进制，写回Manifest.db
                        byte[] writebyte = WriteBinaryManifestPlist(plistObject);

                        // The row is rewritten only if re-serialization produced bytes. A failed
                        // parse leaves Manifest.db unchanged.
                        if (writebyte != null && writebyte.Length > 0)
                        {
                            cmd.CommandText = "UPDATE Files SET file=@file WHERE fileID=@sourcefileID";
                            cmd.Parameters.AddWithValue("@file", writebyte);
                            cmd.Parameters.AddWithValue("@sourcefileID", DBKey);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                    ReleaseResources();

                }
            }
        }

        /// <summary>
        /// Forcing a collection lets finalizable SQLite objects release their file handles, so the
        /// database files can be copied or deleted afterwards.
        /// </summary>
        private void ReleaseResources()
        {
            GC.Collect();
        }

        /// <summary>
        /// 插入恢复数据库对象到Manifest.db
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="updateFile"></param>
        public void InsertManifestDB(string manifestPath, List<MBFileRecord> updateFile)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        CheckFolder(updateFile, cmd);

                        foreach (var item in updateFile)
                        {
                            //不存则添加，存在则修改
                            //存在则先删除，后插入
                            cmd.CommandText = "select Count(*) from files where fileID=@fileID";
                            cmd.Parameters.AddWithValue("@fileID", item.key);

                            bool isInsert = false;
                            // ExecuteScalar runs twice, so the count query is issued twice per
                            // item. The second result is the one used.
                            var checkresult = Convert.IsDBNull(cmd.ExecuteScalar()) ? null : cmd.ExecuteScalar();
                            if (checkresult == null)
                            {
                                isInsert = true;
                            }
                            else if (Convert.ToInt32(checkresult) == 0)
                            {
                                isInsert = true;
                            }
                            else if (Convert.ToInt32(checkresult) == 1)
                            {
                                cmd.CommandText = "delete from files where fileID=@fileID";
                                cmd.Parameters.AddWithValue("@fileID", item.key);
                                if (cmd.ExecuteNonQuery() == 1)
                                {
                                    isInsert = true;
                                }
                            }

                            if (isInsert)
                            {
                                try
                                {
                                    string insertSql = "insert into files(fileID,domain,relativePath,flags,file) values(@fileID,@domain,@relativePath,@flags,@file)";
                                    cmd.CommandText = insertSql;

                                    // The top four Mode bits are the file type. 0x4000 (16384) is
                                    // a directory and is written as flags 2, and 0x8000 (32768) is
                                    // a regular file and is written as flags 1.
                                    int tempMode = item.Mode & 0xF000;

                                    // fileID must have at least two characters. Backup files live
                                    // under a folder named after its first two characters, e.g.
                                    // "ab12..." goes in "ab/ab12...".
                                    string folderpath = Path.Combine(manifestPath, item.key.Substring(0, 2));
                                    string targetPath = Path.Combine(folderpath, item.key);
                                    byte[] writebyte = null;

                                    if (item.fileByte != null)
                                    {
                                        writebyte = item.fileByte;
                                    }
                                    else
                                    {
                                        long resultSizeLength = 0;
                                        byte[] resultHashStr = null;
                                        if (File.Exists(targetPath))
                                        {
                                            // The builder is chosen by substring of the lowercased
                                            // path or domain. The order of these checks matters,
                                            // because a path with both "sms" and "recordings"
                                            // takes the sms branch.
                                            if (item.Path.ToLower().Contains("sms"))
                                            {
                                                // UpdateMessageManifestDBFile returns the file's raw
                                                // content, not a digest, and that content goes into
                                                // the NS.data slot. For .jpg paths isCreateHash is
                                                // true and the extra data objects are written;
                                                // otherwise they are left out.
                                                resultHashStr = UpdateMessageManifestDBFile(folderpath, item.key);
                                                if (item.Path.ToLower().EndsWith(".jpg"))
                                                {
                                                    writebyte = CreateMessageManifestFileBytes(item, resultHashStr, true);//洗白短信图片
                                                }
                                                else
                                                {
                                                    writebyte = CreateMessageManifestFileBytes(item, resultHashStr, false);//短信数据库
                                                }
                                            }
                                            else if (item.Path.ToLower().Contains("voicemail") || item.Domain.ToLower().Contains("line"))
                                            {
                                                // Voicemail and line-domain records get the SHA-1 of
                                                // the file on disk as their Digest. The size output
                                                // is not used here; FileLength comes from the item.
                                                UpdateManifestDBFile(folderpath, item.key, out resultSizeLength, out resultHashStr);
                                                writebyte = CreateVoiceMailManifestFileBytes(item, resultHashStr);
                                            }
                                            else if (item.Path.ToLower().Contains("recordings"))
                                            {
                                                // The Voice Memo record stores the UTF-8 bytes of
                                                // the fileID itself in its data slot.
                                                writebyte = CreateVoiceMemoManifestFileBytes(item, System.Text.Encoding.UTF8.GetBytes(item.key));
                                            }
                                            else if (item.Domain.ToLower().Contains("whatsapp") || item.Domain.ToLower().Contains("viber"))
                                            {
                                                UpdateManifestDBFile(folderpath, item.key, out resultSizeLength, out resultHashStr);
                                                writebyte = CreateWhatsAppManifestFileBytes(item, resultHashStr);
                                            }
                                            else
                                            {
                                                writebyte = CreateNoteManifestFileBytes(item);
                                            }
                                        }
                                        else
                                        {
                                            // When no file exists under the two-character folder,
                                            // the record is built as a non-file entry with
                                            // ProtectionClass 0.
                                            if (item.Path.ToLower().Contains("sms"))
                                            {
                                                writebyte = CreateMessageManifestFileBytes(item, resultHashStr, false, false);//短信图片
                                            }
                                            else if (item.Domain.ToLower().Contains("whatsapp") || item.Domain.ToLower().Contains("viber"))
                                            {
                                                writebyte = CreateWhatsAppManifestFileBytes(item, resultHashStr, false);
                                            }
                                            else
                                            {
                                                writebyte = CreateNoteManifestFileBytes(item, false);
                                            }
                                        }
                                    }

                                    cmd.Parameters.AddWithValue("@fileID", item.key);
                                    cmd.Parameters.AddWithValue("@domain", item.Domain);
                                    cmd.Parameters.AddWithValue("@relativePath", item.Path);
                                    if (tempMode == 16384)
                                    {
                                        cmd.Parameters.AddWithValue("@flags", 2);
                                    }
                                    else if (tempMode == 32768)
                                    {
                                        cmd.Parameters.AddWithValue("@flags", 1);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@flags", item.flag);
                                    }
                                    cmd.Parameters.AddWithValue("@file", writebyte);

                                    cmd.ExecuteNonQuery();


                                }
                                catch (Exception ex)
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                }
                            }
                        }
                    }

                    conn.Close();
                    ReleaseResources();
                }
            }
        }

        /// <summary>
        /// 检查当前BackupPath记录中是否存在对应的数据表
        /// </summary>
        /// <param name="DbPath"></param>
        /// <param name="DbNames"></param>
        /// <param name="groupkeys"></param>
        /// <returns></returns>
        public string CheckDbExisOfManifestDB(string DbPath, List<string> DbNames, List<object> groupkeys)
        {
            var filePath = "";
            string manifestDb = Path.Combine(DbPath, "manifest.db");
            string mbdbPath = Path.Combine(DbPath, "manifest.mbdb");
            try
            {
                if (File.Exists(manifestDb))
                {
                    foreach (var dbId in groupkeys)
                    {
                        foreach (var tableName in DbNames)
                        {
                            string appDomainGroup = "AppDomainGroup-" + dbId;
                            // A new connection is opened for every group/name pair.
                            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + manifestDb
                                + ";Version=3;"))
                            {
                                conn.Open();
                                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                                {
                                    StringBuilder sqlstr = new StringBuilder();

                                    sqlstr.Append("select fileID from files where " +
                                        "domain=@domain " + "and relativePath like @relativePath");

                                    cmd.CommandText = sqlstr.ToString();
                                    cmd.Parameters.AddWithValue("@domain", appDomainGroup);
                                    cmd.Parameters.AddWithValue("@relativePath", "%" + tableName + "%");

                                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                string fileID = reader["fileID"] != DBNull.Value ?
                                                        reader["fileID"].ToString() : "";

                                                if (!string.IsNullOrEmpty(fileID))
                                                {
                                                    string temp_filePath = "";
                                                    temp_filePath = Path.Combine(DbPath, fileID.Substring(0, 2), fileID);
                                                    // A matching row whose file is missing ends the scan
                                                    // for that pair instead of trying later rows.
                                                    if (!File.Exists(temp_filePath))
                                                    {
                                                        break;
                                                    }
                                                    filePath = temp_filePath;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                conn.Close();
                            }
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Without Manifest.db, the older Manifest.mbdb index is searched, using each
                    // record's LocalPath.
                    if (File.Exists(mbdbPath))
                    {
                        //IOS10.2.和11.0版本
                        List<MBFileRecord> mbFileList = mbdb.ReadMBDB(DbPath);
                        if (mbFileList != null && mbFileList.Count > 0)
                        {
                            foreach (var dbId in groupkeys)
                            {
                                foreach (var DbName in DbNames)
                                {
                                    string appDomainGroup = "AppDomainGroup-" + dbId;

                                    MBFileRecord model = mbFileList.Find(p => p.Path.Contains(DbName) && p.Domain == appDomainGroup);
                                    if (model != null && !string.IsNullOrEmpty(model.LocalPath) && File.Exists(model.LocalPath))
                                    {
                                        filePath = model.LocalPath;
                                    }

                                    if (!string.IsNullOrEmpty(filePath))
                                    {
                                        break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                filePath = "";
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("CheckDbExisOfManifest Exception:{0}", ex.Message));
            }
            finally
            {
                System.GC.Collect();
            }


            return filePath;
        }

        /// <summary>
        /// This inserts in the same way as InsertManifestDB, except that only sms and recordings
        /// paths with a file on disk get a data record. Missing files are written as non-file
        /// entries.
        /// </summary>
        public void InsertAndroidManifestDB(string manifestPath, List<MBFileRecord> updateFile)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        CheckFolder(updateFile, cmd);

                        foreach (var item in updateFile)
                        {
                            //不存则添加，存在则修改
                            //存在则先删除，后插入
                            cmd.CommandText = "select Count(*) from files where fileID=@fileID";
                            cmd.Parameters.AddWithValue("@fileID", item.key);

                            bool isInsert = false;
                            var checkresult = Convert.IsDBNull(cmd.ExecuteScalar()) ? null : cmd.ExecuteScalar();
                            if (checkresult == null)
                            {
                                isInsert = true;
                            }
                            else if (Convert.ToInt32(checkresult) == 0)
                            {
                                isInsert = true;
                            }
                            else if (Convert.ToInt32(checkresult) == 1)
                            {
                                cmd.CommandText = "delete from files where fileID=@fileID";
                                cmd.Parameters.AddWithValue("@fileID", item.key);
                                if (cmd.ExecuteNonQuery() == 1)
                                {
                                    isInsert = true;
                                }
                            }

                            if (isInsert)
                            {
                                try
                                {
                                    string insertSql = "insert into files(fileID,domain,relativePath,flags,file) values(@fileID,@domain,@relativePath,@flags,@file)";
                                    cmd.CommandText = insertSql;

                                    int tempMode = item.Mode & 0xF000;

                                    string folderpath = Path.Combine(manifestPath, item.key.Substring(0, 2));
                                    string targetPath = Path.Combine(folderpath, item.key);
                                    byte[] writebyte = null;
                                    byte[] hashStr = null;
                                    if (File.Exists(targetPath))
                                    {
                                        if (item.Path.ToLower().Contains("sms"))
                                        {
                                            hashStr = UpdateMessageManifestDBFile(folderpath, item.key);
                                            if (item.Path.ToLower().EndsWith(".jpg"))
                                            {
                                                writebyte = CreateMessageManifestFileBytes(item, hashStr, true);//洗白短信图片
                                            }
                                            else
                                            {
                                                writebyte = CreateMessageManifestFileBytes(item, hashStr, false);//短信数据库
                                            }
                                        }
                                        else if (item.Path.ToLower().Contains("recordings"))
                                        {
                                            hashStr = UpdateMessageManifestDBFile(folderpath, item.key);
                                            writebyte = CreateVoiceMemoManifestFileBytes(item, hashStr);
                                        }
                                    }
                                    else
                                    {
                                        writebyte = CreateNoteManifestFileBytes(item, false);
                                    }


                                    cmd.Parameters.AddWithValue("@fileID", item.key);
                                    cmd.Parameters.AddWithValue("@domain", item.Domain);
                                    cmd.Parameters.AddWithValue("@relativePath", item.Path);
                                    if (tempMode == 16384)
                                    {
                                        cmd.Parameters.AddWithValue("@flags", 2);
                                    }
                                    else if (tempMode == 32768)
                                    {
                                        cmd.Parameters.AddWithValue("@flags", 1);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@flags", item.flag);
                                    }

                                    cmd.Parameters.AddWithValue("@file", writebyte);

                                    cmd.ExecuteNonQuery();


                                }
                                catch (Exception ex)
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                }
                            }
                        }

                    }

                    conn.Close();

                }
            }
        }

        /// <summary>
        /// This adds a directory record for every ancestor folder of each regular file that is
        /// missing from updateFiles and from Manifest.db. The new records are appended to
        /// updateFiles, so callers see the list grow.
        /// </summary>
        private void CheckFolder(List<MBFileRecord> updateFiles, SQLiteCommand cmd)
        {
            List<MBFileRecord> tempFile = new List<MBFileRecord>();
            foreach (var item in updateFiles)
            {
                int tempMode = item.Mode & 0xF000;
                if (tempMode == 0x8000)
                {
                    string filePath = item.Path;
                    if (filePath.Contains("/"))
                    {
                        string folder = filePath.Substring(0, filePath.LastIndexOf("/"));

                        // Each generated folder takes the file's inode + 1000 + n, where n is its
                        // 1-based position on the way up. For example, inode 50 gives 1051 and
                        // then 1052.
                        var ino = item.inode + 1000;
                        // The loop stops once no '/' remains, so the top-level segment is never
                        // added. For "a/b/c.txt" only "a/b" is considered.
                        while (folder.Contains("/"))
                        {
                            if (updateFiles.Find(mb => mb.Path == folder) != null || tempFile.Find(mb => mb.Path == folder) != null)
                            {
                                folder = folder.Substring(0, folder.LastIndexOf("/"));
                                continue;
                            }
                            else
                            {
                                ino = ino + 1;
                                // The lookup compares fileID with the folder path itself, not with
                                // a hashed key.
                                cmd.CommandText = "select fileID from files where fileID=@relativePath";
                                cmd.Parameters.AddWithValue("@relativePath", folder);

                                if (cmd.ExecuteScalar() == null)
                                {
                                    MBFileRecord folderItem = new MBFileRecord();
                                    folderItem.Domain = item.Domain;
                                    folderItem.FileLength = 0;
                                    folderItem.UserId = 501;
                                    folderItem.GroupId = 501;
                                    folderItem.Path = folder;
                                    folderItem.ProtectionClass = 0;
                                    // 16877 is 0x41ED, a directory with 0755 permission bits. User
                                    // and group 501 are fixed for every generated folder.
                                    folderItem.Mode = 16877;
                                    folderItem.inode = ino;
                                    folderItem.flag = 2;
                                    string fileNameKey = string.Format("{0}-{1}", folderItem.Domain, folderItem.Path);
                                    // The key is the lowercase hex SHA-1 of "domain-relativePath".
                                    // This must match how fileIDs are formed for the folder to
                                    // line up with its files.
                                    folderItem.key = CreateManifestFileKey(fileNameKey).ToLower();

                                    tempFile.Add(folderItem);
                                }
                                folder = folder.Substring(0, folder.LastIndexOf("/"));
                            }
                        }
                    }
                }
            }
            updateFiles.AddRange(tempFile);
        }

        public void CreateAndroidMBFileObject(MBFileRecord mbfile)
        {
            List<byte> mbdbByte = new List<byte>();

            //Mode
            byte[] aBytes = new Byte[2];
            aBytes = ReverseBytes(BitConverter.GetBytes(mbfile.Mode), 0, aBytes.Length);
            mbdbByte.AddRange(aBytes);

            //unknown:4byte
            byte[] bBytes = new byte[4];
            bBytes = BitConverter.GetBytes(0);
            mbdbByte.AddRange(bBytes);

            //inode:4byte
            byte[] cBytes = new Byte[4];
            cBytes = ReverseBytes(BitConverter.GetBytes(mbfile.inode), 0, cBytes.Length);
            mbdbByte.AddRange(cBytes);

            //UserId:4byte
            byte[] dBytes = new Byte[4];
            dBytes = ReverseBytes(BitConverter.GetBytes(mbfile.UserId), 0, dBytes.Length);
            mbdbByte.AddRange(dBytes);

            //GroupId
            byte[] eBytes = new Byte[4];
            eBytes = ReverseBytes(BitConverter.GetBytes(mbfile.GroupId), 0, eBytes.Length);
            mbdbByte.AddRange(eBytes);

            //aTimeSpan
            byte[] fBytes = new Byte[4];
            fBytes = ReverseBytes(BitConverter.GetBytes(mbfile.aTimeSpan), 0, fBytes.Length);
            mbdbByte.AddRange(fBytes);

            //bTimeSpan
            byte[] gBytes = new Byte[4];
            gBytes = ReverseBytes(BitConverter.GetBytes(mbfile.bTimeSpan), 0, gBytes.Length);
            mbdbByte.AddRange(gBytes);

            //cTimeSpan
            byte[] hBytes = new Byte[4];
            hBytes = ReverseBytes(BitConverter.GetBytes(mbfile.cTimeSpan), 0, hBytes.Length);
            mbdbByte.AddRange(hBytes);

            mbfile.dbyte = mbdbByte.ToArray();
            mbfile.data = toHex(mbfile.dbyte, 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);

        }

        /// <summary>
        /// 创建备份文件时使用
        /// </summary>
        /// <param name="source"></param>
        /// <param name="isFile"> true:文件 反之文件夹</param>
        /// <returns></returns>
        public byte[] CreateNoteManifestFileBytes(MBFileRecord source, bool isFile = true)
        {
            // This builds an NSKeyedArchiver MBFile plist. $objects is ["$null", MBFile dict,
            // path, class dict]. UID 1 is the root dict, 2 is the path and 3 is the class, so the
            // UID numbers must follow any reordering of $objects.
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();
            fourvodDic.Add("CF$UID", 3);
            firstVodDic.Add("$class", fourvodDic);
            firstVodDic.Add("Birth", source.aTimeSpan);
            firstVodDic.Add("Flags", 0);
            firstVodDic.Add("GroupID", source.GroupId);
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", source.bTimeSpan);
            firstVodDic.Add("LastStatusChange", source.cTimeSpan);
            firstVodDic.Add("Mode", source.Mode);
            // Files get ProtectionClass 3 and folders get 0.
            if (isFile)
                firstVodDic.Add("ProtectionClass", 3);
            else
                firstVodDic.Add("ProtectionClass", 0);

            Dictionary<string, object> secondOddDic = new Dictionary<string, object>();
            secondOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", secondOddDic);


            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);


            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);


            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }


        /// <summary>
        /// 创建短信数据库/voiceMail/创建URL
        /// </summary>
        /// <param name="source"></param>
        /// <param name="targethashStr"></param>
        /// <param name="isCreateHash"></param>
        /// <param name="isFile"></param>
        /// <returns></returns>
        private byte[] CreateMessageManifestFileBytes(MBFileRecord source, byte[] targethashStr, bool isCreateHash = true, bool isFile = true)
        {
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();
            // With the hash, $objects is [$null, dict, path, data, NSMutableData class, MBFile
            // class]. That puts the MBFile class at UID 5 and the data at UID 3; without the hash
            // the class sits at 3.
            if (isCreateHash)
            {
                fourvodDic.Add("CF$UID", 5);
            }
            else
            {
                fourvodDic.Add("CF$UID", 3);
            }
            firstVodDic.Add("$class", fourvodDic);
            firstVodDic.Add("Birth", source.aTimeSpan);

            if (isCreateHash)
            {
                Dictionary<string, object> eightOddDic = new Dictionary<string, object>();
                eightOddDic.Add("CF$UID", 3);
                firstVodDic.Add("ExtendedAttributes", eightOddDic);
            }
            firstVodDic.Add("GroupID", source.GroupId);
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", source.bTimeSpan);
            firstVodDic.Add("LastStatusChange", source.cTimeSpan);
            firstVodDic.Add("Mode", source.Mode);
            if (isFile)
                firstVodDic.Add("ProtectionClass", 3);
            else
                firstVodDic.Add("ProtectionClass", 0);

            Dictionary<string, object> firstOddDic = new Dictionary<string, object>();
            firstOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", firstOddDic);

            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);

            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);

            if (isCreateHash)
            {
                Dictionary<string, object> fiveDic = new Dictionary<string, object>();
                Dictionary<string, object> hahedClassDic = new Dictionary<string, object>();
                hahedClassDic.Add("CF$UID", 4);
                fiveDic.Add("$class", hahedClassDic);
                fiveDic.Add("NS.data", targethashStr);

                Dictionary<string, object> muatableData = new Dictionary<string, object>();
                List<object> classObjects = new List<object>();
                classObjects.Add("NSMutableData");
                classObjects.Add("NSData");
                classObjects.Add("NSObject");
                muatableData.Add("$classes", classObjects);
                muatableData.Add("$classname", "NSMutableData");
                firstArrary.Add(fiveDic);
                firstArrary.Add(muatableData);
            }

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);

            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }


        /// <summary>
        /// 创建Voicemail在备份Manifest.db表中的对象
        /// </summary>
        /// <param name="source"></param>
        /// <param name="targethashStr"></param>
        /// <param name="isFile"></param>
        /// <returns></returns>
        private byte[] CreateVoiceMailManifestFileBytes(MBFileRecord source, byte[] targethashStr, bool isFile = true)
        {
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();
            // The class UID 5 and Digest UID 3 assume the same six-entry layout as the hashed
            // message record. Files use ProtectionClass 4.
            fourvodDic.Add("CF$UID", 5);
            firstVodDic.Add("$class", fourvodDic);
            firstVodDic.Add("Birth", source.aTimeSpan);

            if (isFile)
            {
                Dictionary<string, object> eightOddDic = new Dictionary<string, object>();
                eightOddDic.Add("CF$UID", 3);
                firstVodDic.Add("Digest", eightOddDic);
            }
            firstVodDic.Add("GroupID", source.GroupId);
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", source.bTimeSpan);
            firstVodDic.Add("LastStatusChange", source.cTimeSpan);
            firstVodDic.Add("Mode", source.Mode);
            if (isFile)
                firstVodDic.Add("ProtectionClass", 4);
            else
                firstVodDic.Add("ProtectionClass", 0);

            Dictionary<string, object> firstOddDic = new Dictionary<string, object>();
            firstOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", firstOddDic);

            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);

            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);

            if (isFile)
            {
                Dictionary<string, object> fiveDic = new Dictionary<string, object>();
                Dictionary<string, object> hahedClassDic = new Dictionary<string, object>();
                hahedClassDic.Add("CF$UID", 4);
                fiveDic.Add("$class", hahedClassDic);
                fiveDic.Add("NS.data", targethashStr);

                Dictionary<string, object> muatableData = new Dictionary<string, object>();
                List<object> classObjects = new List<object>();
                classObjects.Add("NSMutableData");
                classObjects.Add("NSData");
                classObjects.Add("NSObject");
                muatableData.Add("$classes", classObjects);
                muatableData.Add("$classname", "NSMutableData");
                firstArrary.Add(fiveDic);
                firstArrary.Add(muatableData);
            }

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);


            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }

        private byte[] CreateVoiceMemoManifestFileBytes(MBFileRecord source, byte[] targethashStr)
        {
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();
            // $objects is [$null, dict, path, raw bytes, class], so the class is at UID 4.
            fourvodDic.Add("CF$UID", 4);
            firstVodDic.Add("$class", fourvodDic);
            firstVodDic.Add("Birth", source.aTimeSpan);
            firstVodDic.Add("GroupID", source.GroupId);
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", source.bTimeSpan);
            firstVodDic.Add("LastStatusChange", source.cTimeSpan);
            firstVodDic.Add("Mode", source.Mode);
            firstVodDic.Add("ProtectionClass", 3);

            Dictionary<string, object> firstOddDic = new Dictionary<string, object>();
            firstOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", firstOddDic);

            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);

            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);

            firstArrary.Add(targethashStr);

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);


            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }


        /// <summary>
        /// 创建whatsapp
        /// </summary>
        /// <param name="source"></param>
        /// <param name="targethashStr"></param>
        /// <param name="isCreateHash"></param>
        /// <returns></returns>
        private byte[] CreateWhatsAppManifestFileBytes(MBFileRecord source, byte[] targethashStr, bool isCreateHash = true)
        {
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();
            // As in messages, the hash data and its class take UIDs 3 and 4 when the hash is
            // created, which moves the MBFile class from 3 to 5.
            fourvodDic.Add("CF$UID", isCreateHash ? 5 : 3);
            firstVodDic.Add("$class", fourvodDic);
            // Birth, LastModified and LastStatusChange are set to the current time rather than
            // taken from source. ProtectionClass comes from source.flag.
            firstVodDic.Add("Birth", (int)Tools.ConvertCurrentToLowTime());
            firstVodDic.Add("Flags", 0);
            firstVodDic.Add("GroupID", source.GroupId);

            if (isCreateHash)
            {
                Dictionary<string, object> eightOddDic = new Dictionary<string, object>();
                eightOddDic.Add("CF$UID", 3);
                firstVodDic.Add("ExtendedAttributes", eightOddDic);
            }
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", (int)Tools.ConvertCurrentToLowTime());
            firstVodDic.Add("LastStatusChange", (int)Tools.ConvertCurrentToLowTime());
            firstVodDic.Add("Mode", source.Mode);
            firstVodDic.Add("ProtectionClass", (int)source.flag);

            Dictionary<string, object> fiveOddDic = new Dictionary<string, object>();
            fiveOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", fiveOddDic);
            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);

            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);

            if (isCreateHash)
            {
                Dictionary<string, object> fiveDic = new Dictionary<string, object>();
                Dictionary<string, object> hahedClassDic = new Dictionary<string, object>();
                hahedClassDic.Add("CF$UID", 4);
                fiveDic.Add("$class", hahedClassDic);
                fiveDic.Add("NS.data", targethashStr);

                Dictionary<string, object> muatableData = new Dictionary<string, object>();
                List<object> classObjects = new List<object>();
                classObjects.Add("NSMutableData");
                classObjects.Add("NSData");
                classObjects.Add("NSObject");
                muatableData.Add("$classes", classObjects);
                muatableData.Add("$classname", "NSMutableData");
                firstArrary.Add(fiveDic);
                firstArrary.Add(muatableData);
            }

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);

            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }



        public byte[] CreateDBFileBytes(MBFileRecord source, bool isDB = false, byte[] hashByte = null)
        {
            Dictionary<string, object> aaOriginalDic = new Dictionary<string, object>();
            aaOriginalDic.Add("$archiver", "NSKeyedArchiver");
            List<object> firstArrary = new List<object>();
            firstArrary.Add("$null");

            Dictionary<string, object> firstVodDic = new Dictionary<string, object>();
            Dictionary<string, object> fourvodDic = new Dictionary<string, object>();

            if (isDB)
            {
                fourvodDic.Add("CF$UID", 4);
            }
            else
            {
                fourvodDic.Add("CF$UID", 3);
            }
            firstVodDic.Add("$class", fourvodDic);
            firstVodDic.Add("Birth", source.aTimeSpan);
            firstVodDic.Add("Flags", 0);
            firstVodDic.Add("GroupID", source.GroupId);
            firstVodDic.Add("InodeNumber", source.inode);
            firstVodDic.Add("LastModified", source.bTimeSpan);
            firstVodDic.Add("LastStatusChange", source.cTimeSpan);
            firstVodDic.Add("Mode", source.Mode);
            // DB records use ProtectionClass 3 and others use 4. When isDB is set, hashByte is
            // added to $objects after the path.
            if (isDB)
            {
                firstVodDic.Add("ProtectionClass", 3);
            }
            else
            {
                firstVodDic.Add("ProtectionClass", 4);
            }

            Dictionary<string, object> fiveOddDic = new Dictionary<string, object>();
            fiveOddDic.Add("CF$UID", 2);
            firstVodDic.Add("RelativePath", fiveOddDic);
            firstVodDic.Add("Size", source.FileLength);
            firstVodDic.Add("UserID", source.UserId);

            if (isDB == true)
            {
                Dictionary<string, object> fouOddDic = new Dictionary<string, object>();
                fouOddDic.Add("CF$UID", 3);
                firstVodDic.Add("Digest", fouOddDic);
            }

            firstArrary.Add(firstVodDic);
            firstArrary.Add(source.Path);
            if (isDB == true)
            {
                firstArrary.Add(hashByte);
            }

            Dictionary<string, object> fistChildDic = new Dictionary<string, object>();
            List<object> fistChildArrary = new List<object>();
            fistChildArrary.Add("MBFile");
            fistChildArrary.Add("NSObject");
            fistChildDic.Add("$classes", fistChildArrary);
            fistChildDic.Add("$classname", "MBFile");

            firstArrary.Add(fistChildDic);
            aaOriginalDic.Add("$objects", firstArrary);


            Dictionary<string, object> topDic = new Dictionary<string, object>();
            Dictionary<string, object> toppChildDic = new Dictionary<string, object>();
            toppChildDic.Add("CF$UID", 1);
            topDic.Add("root", toppChildDic);
            aaOriginalDic.Add("$top", topDic);
            aaOriginalDic.Add("$version", 100000);
            return WriteBinaryManifestPlist(aaOriginalDic);
        }

        /// <summary>
        /// 生成Key
        /// </summary>
        /// <param name="fileNameKeyStr"></param>
        /// <returns></returns>
        public string CreateManifestFileKey(string fileNameKeyStr)
        {
            string filenameKeyStr = "";

            try
            {
                SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[] aabytefile = System.Text.Encoding.UTF8.GetBytes(fileNameKeyStr);
                string strEncrypt = "";
                byte[] bytehash = sha1.ComputeHash(aabytefile);
                for (int i = 0; i < bytehash.Length; i++)
                {
                    strEncrypt += bytehash[i].ToString("x2");
                }
                filenameKeyStr = strEncrypt.ToUpper();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create manifest filename key exception:" + ex.Message);
            }

            return filenameKeyStr;
        }

        /// <summary>
        /// 为数据表更改创建Size和Key
        /// </summary>
        /// <param name="targetBackupPath"></param>
        /// <param name="dbKey"></param>
        public void UpdateManifestDBFile(string targetBackupPath, string dbKey, out long sizeLength, out byte[] hashStr)
        {
            sizeLength = 0;
            hashStr = new byte[0];
            string targetDBPath = Path.Combine(targetBackupPath, dbKey);

            if (File.Exists(targetDBPath))
            {
                if (File.Exists(targetDBPath))
                {
                    System.IO.FileInfo informationAboutFile = new System.IO.FileInfo(targetDBPath);

                    long fileSize = informationAboutFile.Length;

                    sizeLength = fileSize;
                    try
                    {
                        SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

                        FileStream fileStream = new FileStream(targetDBPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                        byte[] stateInformationAboutFile = new byte[fileSize];
                        var binaryReader = new BinaryReader(fileStream);
                        binaryReader.Read(stateInformationAboutFile, 0, (int)fileSize);
                        binaryReader.Close();
                        fileStream.Close();
                        byte[] hashvalue = sha1.ComputeHash(stateInformationAboutFile);
                        hashStr = hashvalue;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 为信息数据表更改创建Size和Key
        /// </summary>
        /// <param name="targetBackupPath"></param>
        /// <param name="dbKey"></param>
        public byte[] UpdateMessageManifestDBFile(string targetBackupPath, string dbKey)
        {
            byte[] hashStrByte = new byte[0];
            string targetDBPath = Path.Combine(targetBackupPath, dbKey);

            if (File.Exists(targetDBPath))
            {
                System.IO.FileInfo informationAboutFile = new System.IO.FileInfo(targetDBPath);

                long fileSize = informationAboutFile.Length;
                try
                {
                    FileStream fileStream = new FileStream(targetDBPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    byte[] stateInformationAboutFile = new byte[fileSize];
                    var binaryReader = new BinaryReader(fileStream);
                    binaryReader.Read(stateInformationAboutFile, 0, (int)fileSize);
                    binaryReader.Close();
                    fileStream.Close();
                    hashStrByte = stateInformationAboutFile;//这里要直接写入流文件，不然无法使用
                }
                catch (Exception)
                {
                }
            }

            return hashStrByte;
        }

        /// <summary>
        /// The object is serialized to XML and then converted to binary plist through
        /// CoreFoundation. The result is null if either step fails, and the exception is logged.
        /// </summary>
        public byte[] WriteBinaryManifestPlist(object manifest)
        {
            byte[] resultbyte = null;
            try
            {
                string writexml = PListReadWrite.writeXml(manifest);
                byte[] writeXml = System.Text.Encoding.UTF8.GetBytes(writexml);

                if (writeXml != null && writeXml.Length > 0)
                {
                    resultbyte = FormatPlistFromXMLData(writeXml);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }


            return resultbyte;
        }

        /// <summary>
        /// 删除数据库对象
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="deleteMBList"></param>
        public void DeleteManifestDB(string manifestPath, List<MBFileRecord> deleteMBList)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        //删除记录及对应的备份文件
                        foreach (MBFileRecord item in deleteMBList)
                        {
                            cmd.CommandText = "delete from files where fileID=@fileID";
                            cmd.Parameters.AddWithValue("@fileID", item.key);
                            cmd.ExecuteNonQuery();
                            try
                            {
                                string targetFilePath = Path.Combine(Path.Combine(manifestPath, item.key.Substring(0, 2)), item.key);
                                if (File.Exists(targetFilePath))
                                {
                                    File.Delete(targetFilePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace,
                                    ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            }
                        }
                    }

                    conn.Close();
                    ReleaseResources();
                }
            }
        }

        /// <summary>
        /// 删除偏好数据库将要恢复的数据
        /// </summary>
        /// <param name="manifestPath"></param>
        public void DeletePreferenceManifestDB(string manifestPath)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        //删除偏好设置数据
                        try
                        {
                            // All domains are logged before deleting, as a record of what existed.
                            cmd.CommandText = "SELECT DISTINCT Domain FROM Files";
                            using (SQLiteDataReader r = cmd.ExecuteReader())
                            {
                                StringBuilder stringBuilder = new StringBuilder();
                                stringBuilder.Append($"Query All Domains:\n\t");
                                while (r.Read())
                                {
                                    stringBuilder.Append(r.GetString(0) + "\n\t");
                                }
                                ToolsHelper.SysLog.LogMessager.WriteDebug($"Delete ALL ManifestDB:{stringBuilder}");
                            }
                            // Only preference files under Library/Preferences in Apple or
                            // Home/Root/Wireless domains are removed. Only index rows are removed;
                            // the backup files stay on disk.
                            cmd.CommandText = "DELETE FROM Files WHERE (domain LIKE '%com.apple.%' OR domain IN('HomeDomain','RootDomain','WirelessDomain'))" +
                                "AND relativePath LIKE 'Library/Preferences%'";

                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }

                    conn.Close();
                    ReleaseResources();
                }
            }
        }

        public void DeletePreferenceManifestDB(string manifestPath, string sqlStr)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        //删除偏好设置数据
                        try
                        {
                            // sqlStr is taken as the complete WHERE clause.
                            cmd.CommandText = "DELETE FROM Files WHERE " + sqlStr;

                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }

                    conn.Close();
                    ReleaseResources();
                }
            }
        }

        /// <summary>
        /// 删除危险域名对象
        /// </summary>
        /// <param name="manifestPath"></param>
        /// <param name="likeNoDeleteDomain"></param>
        /// <param name="noDeleteDomain"></param>
        /// <param name="likeDeleteDomain"></param>
        /// <param name="deleteDomain"></param>
        public void DeleteAppDomainManifestDB(string manifestPath, string[] likeNoDeleteDomain, string[] noDeleteDomain, string[] likeDeleteDomain, string[] deleteDomain)
        {
            string sqlitedb = Path.Combine(manifestPath, "Manifest.db");
            if (File.Exists(sqlitedb))
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitedb + ";Version=3;"))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        //删除域名数据
                        try
                        {
                            cmd.CommandText = CreateSQl(likeNoDeleteDomain, noDeleteDomain, likeDeleteDomain, deleteDomain);
                            ToolsHelper.SysLog.LogMessager.WriteInfo("DeleteAppDomainManifestDB Sql String :" + cmd.CommandText);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }
                    conn.Close();
                    ReleaseResources();
                }
            }
        }

        /// <summary>
        /// 拼接删除所需要的sql语句
        /// </summary>
        /// <param name="likeNoDeleteDomain"></param>
        /// <param name="noDeleteDomain"></param>
        /// <param name="likeDeleteDomain"></param>
        /// <param name="deleteDomain"></param>
        /// <returns></returns>
        public string CreateSQl(string[] likeNoDeleteDomain, string[] noDeleteDomain, string[] likeDeleteDomain, string[] deleteDomain)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM Files WHERE ");
            sql.Append("(");
            // With no delete domains the condition becomes "()", which SQLite rejects. The caller
            // then logs the error and nothing is deleted.
            if (likeDeleteDomain != null && likeDeleteDomain.Length > 0)
            {
                sql.Append("(");
                for (int i = 0; i < likeDeleteDomain.Length; i++)
                {
                    sql.Append("domain LIKE '%" + GetNewStr(likeDeleteDomain[i]) + "%'");
                    if (i != (likeDeleteDomain.Length - 1))
                    {
                        sql.Append(" OR ");
                    }
                }
                sql.Append(")");
            }
            if (deleteDomain != null && deleteDomain.Length > 0)
            {
                if (likeDeleteDomain != null && likeDeleteDomain.Length > 0)
                {
                    sql.Append(" OR ");
                }
                sql.Append(" domain in (");
                for (int i = 0; i < deleteDomain.Length; i++)
                {
                    sql.Append("'" + GetNewStr(deleteDomain[i]) + "'");
                    if (i != (deleteDomain.Length - 1))
                    {
                        sql.Append(",");
                    }
                }
                sql.Append(")");
            }
            sql.Append(")");
            // The AND group opens whenever either keep array is non-null, even if both are empty.
            if (likeNoDeleteDomain != null || noDeleteDomain != null)
            {
                sql.Append(" AND ");
                sql.Append("(");
            }
            if (likeNoDeleteDomain != null && likeNoDeleteDomain.Length > 0)
            {
                sql.Append("(");
                for (int i = 0; i < likeNoDeleteDomain.Length; i++)
                {
                    sql.Append("domain NOT LIKE '%" + GetNewStr(likeNoDeleteDomain[i]) + "%'");
                    if (i != (likeNoDeleteDomain.Length - 1))
                    {
                        sql.Append(" AND ");
                    }
                }
                sql.Append(")");
            }
            if (noDeleteDomain != null && noDeleteDomain.Length > 0)
            {
                if (likeNoDeleteDomain != null && likeNoDeleteDomain.Length > 0)
                {
                    sql.Append(" AND");
                }
                sql.Append(" domain NOT in (");
                for (int i = 0; i < noDeleteDomain.Length; i++)
                {
                    sql.Append("'" + GetNewStr(noDeleteDomain[i]) + "'");
                    if (i != (noDeleteDomain.Length - 1))
                    {
                        sql.Append(",");
                    }
                }
                sql.Append(")");
            }
            if (likeNoDeleteDomain != null || noDeleteDomain != null)
            {
                sql.Append(")");
            }
            return sql.ToString();
        }

        /// <summary>
        /// 拷贝当前数据库文件至临时目录下
        /// </summary>
        /// <param name="dbTypeEnum"></param>
        /// <param name="backupPath"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        protected string GetIncreaseDataBasePath(DBTypeEnum dbTypeEnum, string backupPath, string dbName)
        {
            if (string.IsNullOrEmpty(backupPath) || !Directory.Exists(backupPath))
            {
                return "";
            }

            string sourcePath = "";

            if (isOverTenVersion)
            {
                string folderName = dbName.Substring(0, 2);
                sourcePath = Path.Combine(Path.Combine(backupPath, folderName), dbName);
            }
            else
            {
                sourcePath = Path.Combine(backupPath, dbName);
            }


            string Folder = "FilesRecording";
            string FolderPath = Path.Combine(backupPath, Folder);
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }

            string temPath = Path.Combine(FolderPath, "Temp");
            if (!Directory.Exists(temPath))
            {
                Directory.CreateDirectory(temPath);
            }
            string targetTempPath = Path.Combine(temPath, dbName);


            //存在源文件则拷贝
            if (File.Exists(sourcePath))
            {
                if (Tools.TryDeleteFile(targetTempPath))
                {
                    Thread.Sleep(100);
                    Tools.TryCopyFile(sourcePath, targetTempPath);
                    Tools.TryCopyFile(sourcePath + "-wal", targetTempPath + "-wal");
                    Tools.TryCopyFile(sourcePath + "-shm", targetTempPath + "-shm");
                }
            }

            return targetTempPath;

        }

        /// <summary>
        /// 根据UUID 和IncresseList 判断全局数据是否可用于增量比对。
        /// 同样设置当前model的SQLiteDAL和DataType
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="uuid"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected bool IsDataAvailable(List<IncreasseModel> idList, string uuid, DataBaseModel model)
        {
            bool isAvailable = false;

            if (idList == null)
            {
                isAvailable = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(uuid))
                {
                    foreach (var item in idList)
                    {
                        if (!item.IsCompared && uuid == item.DataGuid)
                        {
                            model.DataType = item.DataType;
                            item.IsCompared = true;
                            isAvailable = true;
                            break;
                        }
                    }
                }
                else
                {
                    isAvailable = true;
                }
            }
            model.SQLiteDAL = this;
            return isAvailable;
        }

        /// <summary>
        /// 获得解密文件存储目录
        /// ios10用iOSbackup解密需要设置的解密存储文件
        /// </summary>
        /// <param name="BackupPath"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string GetUnlockPath(string BackupPath, MBFileRecord model)
        {
            string folderPath = "";
            string DBKey = model.key;
            string targetFolderPath = "";
            if (!BackupPath.EndsWith("DBTemp"))
            {
                targetFolderPath = Path.Combine(BackupPath, "DBTemp");
            }
            else
            {
                targetFolderPath = BackupPath;
            }
            if (isOverTenVersion)
            {
                if (!Directory.Exists(targetFolderPath))
                {
                    Directory.CreateDirectory(targetFolderPath);
                }
                folderPath = Path.Combine(targetFolderPath, DBKey.Substring(0, 2));

            }
            else
            {
                if (!Directory.Exists(targetFolderPath))
                {
                    Directory.CreateDirectory(targetFolderPath);
                }
                folderPath = targetFolderPath;
            }
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return Path.Combine(folderPath, DBKey);
        }

        /// <summary>
        /// 判断是否为加密备份
        /// </summary>
        /// <returns></returns>
        public bool GetBackupEnctyptionType()
        {
            return _isEncrypt;
        }

        public void CreateLockedNoteMBFileObject(MBFileRecord mbfile)
        {
            List<byte> mbdbByte = new List<byte>();

            //Mode
            byte[] aBytes = new Byte[2];
            aBytes = ReverseBytes(BitConverter.GetBytes(mbfile.Mode), 0, aBytes.Length);
            mbdbByte.AddRange(aBytes);

            //unknown:4byte
            byte[] bBytes = new byte[4];
            bBytes = BitConverter.GetBytes(0);
            mbdbByte.AddRange(bBytes);

            //inode:4byte
            byte[] cBytes = new Byte[4];
            cBytes = ReverseBytes(BitConverter.GetBytes(mbfile.inode), 0, cBytes.Length);
            mbdbByte.AddRange(cBytes);

            //UserId:4byte
            byte[] dBytes = new Byte[4];
            dBytes = ReverseBytes(BitConverter.GetBytes(mbfile.UserId), 0, dBytes.Length);
            mbdbByte.AddRange(dBytes);

            //GroupId
            byte[] eBytes = new Byte[4];
            eBytes = ReverseBytes(BitConverter.GetBytes(mbfile.GroupId), 0, eBytes.Length);
            mbdbByte.AddRange(eBytes);

            //aTimeSpan
            byte[] fBytes = new Byte[4];
            fBytes = ReverseBytes(BitConverter.GetBytes(mbfile.aTimeSpan), 0, fBytes.Length);
            mbdbByte.AddRange(fBytes);

            //bTimeSpan
            byte[] gBytes = new Byte[4];
            gBytes = ReverseBytes(BitConverter.GetBytes(mbfile.bTimeSpan), 0, gBytes.Length);
            mbdbByte.AddRange(gBytes);

            //cTimeSpan
            byte[] hBytes = new Byte[4];
            hBytes = ReverseBytes(BitConverter.GetBytes(mbfile.cTimeSpan), 0, hBytes.Length);
            mbdbByte.AddRange(hBytes);

            mbfile.dbyte = mbdbByte.ToArray();
            mbfile.data = toHex(mbfile.dbyte, 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);

        }


        /// <summary>
        /// This returns null when no decrypt handler is attached.
        /// </summary>
        public bool? OnEventDecryptFile(MBFileRecord fileRecord, string backFolderPath, string sourcePath, string savePath)
        {
            var password = DataCachesSingle.CreateInstence().GetDecriptionAbove4(backFolderPath);
            return EventDecryptFile?.Invoke(fileRecord, sourcePath, savePath, password);
        }

        /// <summary>
        /// 判断源备份包中文件是否加密，存在则获取解密文件
        /// </summary>
        /// <param name="sourceFolderPath"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public string CheckSourceBackupIsEncrypt(string sourceFolderPath, string dbName)
        {
            string sourcePath = Path.Combine(sourceFolderPath, dbName);
            bool bIsv10 = false;
            if (!File.Exists(sourcePath))
            {
                sourcePath = Path.Combine(sourceFolderPath, dbName.Substring(0, 2), dbName);
                if (File.Exists(sourcePath))
                {
                    bIsv10 = true;
                }
            }
            string filePath = sourcePath;

            var CacheData = DataCachesSingle.CreateInstence();
            if (CacheData.IsExistsRecord(sourceFolderPath))
            {
                var mb = CacheData.GetBackupFileRecord(sourceFolderPath, dbName);
                if (mb != null)
                {
                    //获取解密文件文件夹下将要存放的源文件
                    var unlockFolderPath = CacheData.GetUnlockedFolderPath(sourceFolderPath);
                    if (bIsv10)
                    {
                        unlockFolderPath = Path.Combine(unlockFolderPath, dbName.Substring(0, 2));
                    }
                    Directory.CreateDirectory(unlockFolderPath);
                    filePath = Path.Combine(unlockFolderPath, dbName);
                    OnEventDecryptFile(mb, sourceFolderPath, sourcePath, filePath);
                }
            }
            return filePath;
        }

        /// <summary>
        /// 判断备份是否加密
        /// </summary>
        /// <returns></returns>
        public bool IsBackupEncrypt(string folderPath)
        {
            bool result = false;
            Dictionary<string, object> dic = null;
            if (!string.IsNullOrEmpty(folderPath))
            {
                string manifestFilePath = Path.Combine(folderPath, "Manifest.plist");
                if (File.Exists(manifestFilePath))
                {
                    try
                    {
                        dic = (Dictionary<string, object>)PListReadWrite.readPlist(manifestFilePath);
                    }
                    catch (Exception ex)
                    {
                        dic = null;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Read Manifest.plist exception:" + ex.Message);
                    }
                }
            }
            if (dic != null && dic.Count > 0 && dic.ContainsKey("IsEncrypted") && dic["IsEncrypted"] != null)
            {
                result = Convert.ToBoolean(dic["IsEncrypted"]);
            }

            return result;
        }

        /// <summary>
        /// This drops all triggers so bulk edits do not fire them, keeping their CREATE SQL for
        /// CreateTrigger. The flag makes a second call a no-op until CreateTrigger runs, so the
        /// saved SQL is not lost.
        /// </summary>
        public void ClearTrigger(SQLiteCommand command)
        {
            if (isClearTrigger)
            {
                return;
            }
            isClearTrigger = true;
            command.CommandText = "SELECT name,sql FROM sqlite_master where type = 'trigger'";
            using (var reader = command.ExecuteReader())
            {
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        _triggerDic[reader["name"].ToString()] = reader["sql"].ToString();
                    }
                }
            }

            if (_triggerDic.Count > 0)
            {
                foreach (string key in _triggerDic.Keys)
                {

                    try
                    {
                        command.CommandText = "DROP TRIGGER " + key;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// This replays the saved CREATE TRIGGER statements and clears them. It must run on the
        /// same database that ClearTrigger read from.
        /// </summary>
        public void CreateTrigger(SQLiteCommand command)
        {
            try
            {
                isClearTrigger = false;
                if (_triggerDic.Count > 0)
                {
                    foreach (string value in _triggerDic.Values)
                    {
                        try
                        {
                            command.CommandText = value;
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
                        }
                    }
                    _triggerDic.Clear();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteWarn($"create trigger ex:{ex}");
            }

        }

        protected List<string> MatchLikeColumnNames(SQLiteConnection connection, string tableName, string clumnName)
        {
            var resultList = new List<string>();
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                cmd.CommandText = "PRAGMA table_info (" + tableName + ")";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string cname = reader["name"] != DBNull.Value ? reader["name"].ToString() : "";
                        // The name is used as an unanchored regex, and the digit part may be
                        // empty. So any column whose name contains clumnName matches, e.g. "data"
                        // matches "data", "data2" and "metadata".
                        if (!string.IsNullOrEmpty(cname) && Regex.IsMatch(cname.ToLower(), clumnName.ToLower() + "[0-9]{0,}"))
                        {
                            resultList.Add(cname);
                        }
                    }
                }
            }
            return resultList;
        }
    }
}
