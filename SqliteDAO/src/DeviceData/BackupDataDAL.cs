using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// What the data classes of one backup database share: the file key by iOS version, the
    /// working copy (InitNormalDataBase), the source backup of a transfer and the table copy of
    /// Clone/Merge.
    /// </summary>
    public abstract class BackupDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// db文件的key
        /// </summary>
        public string dbKeyName;

        /// <summary>
        /// 源db文件的key
        /// </summary>
        public string sourceDBKeyName;

        /// <summary>
        /// 数据库文件路径
        /// </summary>
        public string dbPath = "";

        /// <summary>
        /// 源数据库文件路径
        /// </summary>
        public string sourceDBPath = "";

        /// <summary>
        /// 备份的IOS系统
        /// </summary>
        public Version _iosVersion;

        /// <summary>
        /// 源备份的系统版本
        /// </summary>
        public Version _sourceVersion;

        /// <summary>
        /// 源备份文件路径
        /// </summary>
        protected string sourceBackupPath;

        protected BackupDataDAL(Version iOSVersion)
        {
            this._iosVersion = iOSVersion;
        }

        protected BackupDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : this(iOSVersion)
        {
            this._backupPath = backupPath;
            this._isEncrypt = isEncrypt;
            this.EventDecryptFile += EventDecrypt;
        }

        /// <summary>
        /// Cache key of the working copy.
        /// </summary>
        protected abstract DBTypeEnum DBType { get; }

        /// <summary>
        /// File key (SHA-1 of domain-relativePath) of the database in a backup of that iOS version.
        /// </summary>
        protected abstract string GetDBKeyName(Version version, string backupPath);

        /// <summary>
        /// Tables copied by Clone/Merge, in the order they are copied, each with the column that
        /// tells one row from another ("" where none does); null for every table of the source.
        /// </summary>
        protected virtual Dictionary<string, string> TransferTables
        {
            get { return new Dictionary<string, string>(); }
        }

        /// <summary>
        /// Columns of the copied tables that hold the row id of a row of another copied table
        /// ("table.column", that table): the copy writes the id the same row has in the target.
        /// </summary>
        protected virtual Dictionary<string, string> TransferLinks
        {
            get { return new Dictionary<string, string>(); }
        }

        public bool InitNormalDataBase(string backupPath, bool isCheckExist = false)
        {
            this.isOverTenVersion = _iosVersion != null && _iosVersion.Major >= 10;
            if (string.IsNullOrEmpty(this._backupPath))
            {
                this._backupPath = backupPath;
            }
            this.dbKeyName = GetDBKeyName(_iosVersion, backupPath);
            if (string.IsNullOrEmpty(this.dbKeyName))
            {
                return false;
            }
            this.dbPath = base.BackupChangeDataBase(DBType, backupPath, dbKeyName, isCheckExist);
            return !string.IsNullOrEmpty(this.dbPath) && File.Exists(this.dbPath);
        }

        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null || !dictPath.ContainsKey(DBType))
            {
                return false;
            }
            this.dbPath = dictPath[DBType];
            return true;
        }

        /// <summary>
        /// 加载并检查源备份路径
        /// </summary>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            this.sourceBackupPath = sourcebackupPath;
            this._sourceVersion = sourceVersion;
            this.sourceDBKeyName = GetDBKeyName(sourceVersion, sourcebackupPath);
            this.sourceDBPath = this.CheckSourceBackupIsEncrypt(sourcebackupPath, sourceDBKeyName);
            return File.Exists(this.sourceDBPath);
        }

        /// <summary>
        /// 克隆数据库表: the target tables get the source rows in place of their own.
        /// </summary>
        public void CloneDataBaseTables()
        {
            TransferDataBaseTables(true);
        }

        /// <summary>
        /// 合并数据库表: source rows the target lacks are added.
        /// </summary>
        public void MergeDadaBaseTables()
        {
            TransferDataBaseTables(false);
        }

        /// <summary>
        /// 复制数据库: the source rows the target lacks are added.
        /// </summary>
        public void CopyDataBase()
        {
            TransferDataBaseTables(false);
        }

        /// <summary>
        /// Looks up the file key of the first file of domain whose path ends so, in the backup's
        /// Manifest.db (for databases whose path holds an account folder).
        /// </summary>
        protected static string FindManifestKey(string backupPath, string domain, string pathEnd)
        {
            string manifest = Path.Combine(backupPath ?? "", "Manifest.db");
            if (!File.Exists(manifest))
            {
                return "";
            }
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + manifest + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT fileID FROM Files WHERE domain=@domain AND relativePath LIKE @path LIMIT 1", conn))
                {
                    cmd.Parameters.AddWithValue("@domain", domain);
                    cmd.Parameters.AddWithValue("@path", "%" + pathEnd);
                    object key = cmd.ExecuteScalar();
                    return key == null ? "" : key.ToString();
                }
            }
        }

        private void TransferDataBaseTables(bool isClone)
        {
            if (!OpenDBCon(dbPath, true))
            {
                LogMessager.WriteInfo("Transfer tables, open target database failed:" + dbPath);
                return;
            }
            try
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                {
                    targetCmd.CommandText = "ATTACH DATABASE @source AS source";
                    targetCmd.Parameters.AddWithValue("@source", sourceDBPath);
                    targetCmd.ExecuteNonQuery();
                    targetCmd.Parameters.Clear();
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                    {
                        this.ClearTrigger(targetCmd);
                        Dictionary<string, string> tables = TransferTables;
                        if (tables == null)
                        {
                            tables = new Dictionary<string, string>();
                            targetCmd.CommandText = "SELECT name FROM source.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'";
                            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    tables[reader.GetString(0)] = "";
                                }
                            }
                        }
                        foreach (KeyValuePair<string, string> table in tables)
                        {
                            CheckSuspendThread();
                            SuccessCount += TransferTable(targetCmd, table.Key, tables, isClone);
                        }
                        this.CreateTrigger(targetCmd);
                        transaction.Commit();
                    }
                    targetCmd.CommandText = "DETACH DATABASE source";
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer tables failed.Message:" + ex.ToString());
                throw;
            }
            finally
            {
                CloseDBCon(true);
            }
        }

        /// <summary>
        /// Copies the rows of one table from the attached source; the integer primary key is left
        /// for the target to number, and a linked row id becomes the target's id of that row (a
        /// row whose link finds none is left out). A merge adds the rows whose key the target
        /// lacks, or, in a table without a key, the rows the target lacks, but not a row a unique
        /// index of the target refuses (the target's row stays). Returns the rows written.
        /// </summary>
        private int TransferTable(SQLiteCommand targetCmd, string table, Dictionary<string, string> tables, bool isClone)
        {
            string keyColumn = tables[table];
            List<string> columns = CopiedColumns(targetCmd, table);
            if (columns.Count == 0)
            {
                return 0;
            }
            if (isClone)
            {
                ClearTable(targetCmd, table);
            }
            Dictionary<string, string> links = TransferLinks;
            List<string> values = new List<string>();
            List<string> conditions = new List<string>();
            foreach (string column in columns)
            {
                string parent;
                if (!links.TryGetValue(table + "." + column, out parent))
                {
                    values.Add("x." + column);
                    continue;
                }
                string targetId = TargetId(targetCmd, parent, "x." + column, tables, links);
                values.Add("IFNULL(" + targetId + ",x." + column + ")");
                conditions.Add("(IFNULL(x." + column + ",0)=0 OR " + targetId + " IS NOT NULL)");
            }
            string columnList = string.Join(",", columns);
            if (!isClone && columns.Contains(keyColumn))
            {
                conditions.Add("x." + keyColumn + " NOT IN (SELECT " + keyColumn + " FROM main." + table + " WHERE " + keyColumn + " IS NOT NULL)");
            }
            string sql = "INSERT " + (isClone ? "" : "OR IGNORE ") + "INTO main." + table + "(" + columnList + ") SELECT " + string.Join(",", values) + " FROM source." + table + " x";
            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }
            if (!isClone && !columns.Contains(keyColumn))
            {
                sql += " EXCEPT SELECT " + columnList + " FROM main." + table;
            }
            targetCmd.CommandText = sql;
            return targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Columns the copy of a table writes: those the target and the source share, but the
        /// integer primary key.
        /// </summary>
        private static List<string> CopiedColumns(SQLiteCommand cmd, string table)
        {
            List<string> sourceColumns = TableColumns(cmd, "source", table);
            return TableColumns(cmd, "main", table).Where(c => sourceColumns.Contains(c) && c != "ROWID" && c != "Z_PK" && c != "UID").ToList();
        }

        /// <summary>
        /// SQL giving the target's row id of the source row sourceId of parent: the row with the same
        /// key, or, in a table without one, the row with the same values, its own links followed.
        /// </summary>
        private static string TargetId(SQLiteCommand cmd, string parent, string sourceId, Dictionary<string, string> tables, Dictionary<string, string> links)
        {
            string key = tables[parent];
            if (key != "")
            {
                return "(SELECT t.ROWID FROM main." + parent + " t JOIN source." + parent + " s ON s." + key + "=t." + key + " WHERE s.ROWID=" + sourceId + ")";
            }
            string joins = "";
            List<string> same = new List<string>();
            foreach (string column in CopiedColumns(cmd, parent))
            {
                string link;
                if (!links.TryGetValue(parent + "." + column, out link))
                {
                    same.Add("t." + column + " IS s." + column);
                    continue;
                }
                joins += " LEFT JOIN source." + link + " s_" + column + " ON s_" + column + ".ROWID=s." + column +
                    " LEFT JOIN main." + link + " t_" + column + " ON t_" + column + "." + tables[link] + "=s_" + column + "." + tables[link];
                same.Add("t." + column + " IS t_" + column + ".ROWID");
            }
            return "(SELECT t.ROWID FROM source." + parent + " s" + joins + " JOIN main." + parent + " t ON " + string.Join(" AND ", same) + " WHERE s.ROWID=" + sourceId + ")";
        }

        /// <summary>
        /// Column names of a table of the given schema (main, or an attached database).
        /// </summary>
        internal static List<string> TableColumns(SQLiteCommand cmd, string schema, string table)
        {
            List<string> columns = new List<string>();
            cmd.CommandText = "PRAGMA " + schema + ".table_info(" + table + ")";
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader["name"].ToString());
                }
            }
            return columns;
        }

        /// <summary>
        /// Runs a query on the working copy and hands each row to read; false when the database
        /// or the table is missing or the query fails.
        /// </summary>
        protected bool QueryRows(string tableName, string sql, Action<SQLiteDataReader> read, params SQLiteParameter[] parameters)
        {
            if (!OpenDBCon(dbPath, true))
            {
                return false;
            }
            try
            {
                if (!CheckTableExist(tableName))
                {
                    return false;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
                {
                    cmd.Parameters.AddRange(parameters);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                break;
                            }
                            read(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug("Query " + tableName + " failed.Message:" + ex.Message + ",StackTrace:" + ex.StackTrace);
                return false;
            }
            finally
            {
                CloseDBCon(true);
            }
        }

        /// <summary>
        /// Where the backup keeps the file domain-relativePath; "" when it is not there.
        /// </summary>
        protected string GetBackupFilePath(string domain, string relativePath)
        {
            string key = CreateManifestFileKey(domain + "-" + relativePath).ToLower();
            string path = isOverTenVersion ? Path.Combine(Path.Combine(_backupPath, key.Substring(0, 2)), key) : Path.Combine(_backupPath, key);
            return File.Exists(path) ? path : "";
        }

        protected static string GetString(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            return value == DBNull.Value || value == null ? "" : value.ToString();
        }

        protected static long GetLong(SQLiteDataReader reader, string column)
        {
            object value = GetStoredValue(reader, column);
            return value == DBNull.Value || value == null ? 0 : Convert.ToInt64(value);
        }

        protected static double GetDouble(SQLiteDataReader reader, string column)
        {
            object value = GetStoredValue(reader, column);
            return value == DBNull.Value || value == null ? 0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// A stored number as it is stored, whatever type the column declares (the reader would
        /// turn the numbers of a TIMESTAMP column into dates, and fail on them).
        /// </summary>
        private static object GetStoredValue(SQLiteDataReader reader, string column)
        {
            int i = reader.GetOrdinal(column);
            switch (reader.GetFieldAffinity(i))
            {
                case TypeAffinity.Int64: return reader.GetInt64(i);
                case TypeAffinity.Double: return reader.GetDouble(i);
                default: return reader[i];
            }
        }
    }
}
