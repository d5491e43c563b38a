/*
 * Moves notes between two Notes databases and reads the notes marked as deleted in a backup.
 * MergeDadaBaseTables collects the keys of the source's live notes and hands them to
 * InsertRecoverData. QueryDataBaseDelData fills NoteDelItemList from the database at dbPath.
 * CloneNoteTable copies whole tables, mapping each entity number through the entity names of both
 * Z_PRIMARYKEY tables. UpdatePrimerKey raises Z_PRIMARYKEY.Z_MAX to the highest key each entity
 * now uses.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// The merge entry, the deleted notes and the table copies the other parts call.
    /// </summary>
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Notes marked for deletion (Recently Deleted) of a NoteStore.sqlite
        /// </summary>
        public List<NoteModel> NoteDelItemList { get; set; }

        /// <summary>
        /// A target whose backup path InitNormalDataBase gives.
        /// </summary>
        public NoteDataDAL(Version iOSVersion) : this("", iOSVersion)
        {
        }

        /// <summary>
        /// 合并数据库表: every note of the source backup goes into the target.
        /// </summary>
        public void MergeDadaBaseTables()
        {
            // Stays empty when the source can't be opened or its query throws, and is still handed
            // on below.
            List<int> keyList = new List<int>();
            // The source is opened with false and closed with the same flag in the finally block,
            // so the connection is released even when reading fails.
            if (OpenDBCon(sourceDBPath, false))
            {
                try
                {
                    using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                    {
                        // _sourceIsNewNote chooses between two layouts. In the newer one, a note
                        // is a ZICCLOUDSYNCINGOBJECT row whose Z_ENT is the entity named ICNote,
                        // and rows with ZMARKEDFORDELETION=1 are skipped; IFNULL keeps rows where
                        // that column is NULL. In the older layout, every ZNOTE row is a note.
                        sourceCmd.CommandText = _sourceIsNewNote
                            ? "SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') AND IFNULL(ZMARKEDFORDELETION,0)!=1"
                            : "SELECT Z_PK FROM ZNOTE";
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                keyList.Add(Convert.ToInt32(reader[0]));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed read is only logged, so the merge goes on with the keys read so
                    // far.
                    LogMessager.WriteInfo("MergeDadaBaseTables read source notes failed.Message:" + ex.Message);
                }
                finally
                {
                    CloseDBCon(false);
                }
            }
            // Runs after the source connection is closed, whether the read succeeded or not.
            InsertRecoverData(keyList);
        }

        /// <summary>
        /// 查询已删除备忘录
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            // Rows are appended to any list already set, so a second call adds the deleted notes
            // again.
            if (NoteDelItemList == null)
            {
                NoteDelItemList = new List<NoteModel>();
            }
            // Opens dbPath with true and closes it with true in the finally block; a failed open
            // is the only early false.
            if (!OpenDBCon(dbPath, true))
            {
                return false;
            }
            try
            {
                // A database without ZICCLOUDSYNCINGOBJECT counts as success with no deleted notes
                // added.
                if (!CheckTableExist("ZICCLOUDSYNCINGOBJECT"))
                {
                    return true;
                }
                // The LEFT JOIN keeps deleted notes that have no ZICNOTEDATA row; for those, ZDATA
                // reads as DBNull.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT A.Z_PK,A.ZTITLE1,B.ZDATA,A.ZMODIFICATIONDATE1 FROM ZICCLOUDSYNCINGOBJECT AS A LEFT JOIN ZICNOTEDATA AS B ON A.ZNOTEDATA=B.Z_PK " +
                    "WHERE A.Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') AND A.ZMARKEDFORDELETION=1", dbConnection))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        NoteModel model = new NoteModel();
                        model.IsDeleteData = true;
                        model.RowId = Convert.ToInt32(reader["Z_PK"]);
                        model.Title = reader["ZTITLE1"] != DBNull.Value ? reader["ZTITLE1"].ToString() : "";
                        // Only a byte[] ZDATA is parsed; otherwise the title stands in as the
                        // content, which is "" when the title is NULL too.
                        model.Content = reader["ZDATA"] is byte[] ? NoteDataManager.AnalysisNoteData((byte[])reader["ZDATA"], true) : model.Title;
                        // A NULL modification date becomes 0, and that 0 is also what gets
                        // formatted as the date text.
                        double modifydate = reader["ZMODIFICATIONDATE1"] != DBNull.Value ? Convert.ToDouble(reader["ZMODIFICATIONDATE1"]) : 0;
                        model.ModifyDate = modifydate;
                        model.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifydate);
                        NoteDelItemList.Add(model);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query deleted notes failed.Message:" + ex.Message);
                return false;
            }
            finally
            {
                CloseDBCon(true);
            }
        }

        /// <summary>
        /// Sets Z_PRIMARYKEY.Z_MAX of each entity to the highest Z_PK its rows now use, so the
        /// phone numbers new objects after the inserted ones.
        /// </summary>
        private void UpdatePrimerKey(SQLiteCommand targetCmd)
        {
            // Table names are gathered before any update runs because the same command object is
            // reused for the updates.
            List<string> tables = new List<string>();
            // Any table whose CREATE statement mentions both Z_ENT and Z_PK is taken; Z_PRIMARYKEY
            // itself is excluded.
            targetCmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND sql LIKE '%Z_ENT%' AND sql LIKE '%Z_PK%' AND name!='Z_PRIMARYKEY'";
            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(reader.GetString(0));
                }
            }
            foreach (string table in tables)
            {
                // Z_MAX only ever grows. If Z_MAX is 10 and the table's highest Z_PK for that
                // entity is 15, it becomes 15; if Z_MAX is 20, it stays 20. The IN clause leaves
                // alone entities with no rows in this table.
                targetCmd.CommandText = "UPDATE Z_PRIMARYKEY SET Z_MAX=(SELECT MAX(Z_PK) FROM " + table + " WHERE Z_ENT=Z_PRIMARYKEY.Z_ENT) " +
                    "WHERE Z_ENT IN (SELECT Z_ENT FROM " + table + ") AND IFNULL(Z_MAX,0)<(SELECT MAX(Z_PK) FROM " + table + " WHERE Z_ENT=Z_PRIMARYKEY.Z_ENT)";
                targetCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives the same result as UpdatePrimerKey on the same command.
        /// </summary>
        private void UpdateHigthPrimerKey(SQLiteCommand targetCmd)
        {
            UpdatePrimerKey(targetCmd);
        }

        private bool CheckAttachmentViewTypeExist(SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('ZICCLOUDSYNCINGOBJECT') WHERE name='ZATTACHMENTVIEWTYPE'";
            return Convert.ToInt32(targetCmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Passes both keys unchanged to Insert4PREVIEWIMAGESRecord.
        /// </summary>
        private void InsertClone4PREVIEWIMAGESTable(int attachPK, int previewPK, SQLiteCommand targetCmd)
        {
            Insert4PREVIEWIMAGESRecord(attachPK, previewPK, targetCmd);
        }

        /// <summary>
        /// Each of these one-line methods copies one whole table through CloneNoteTable; they
        /// differ only in the table name passed.
        /// </summary>
        private void TransferZICNOTECHANGETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICNOTECHANGE"); }
        private void TransferZICPERSONTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICPERSON"); }
        private void TransferZICDDEVICETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICDEVICE"); }
        private void TransferZICGROUPTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICGROUP"); }
        private void TransferZICLOCATIONTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICLOCATION"); }
        private void TransferZICNOTEDATATable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICNOTEDATA"); }
        private void TransferZICSEARCHINDEXTRANSACTIONTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICSEARCHINDEXTRANSACTION"); }
        private void TransferZICSERVERCHANGETOKENTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZICSERVERCHANGETOKEN"); }
        private void TransferZNEXTIDTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd) { CloneNoteTable(sourceCmd, targetCmd, "ZNEXTID"); }

        /// <summary>
        /// Replaces the rows of a table with the source's, column by column where both have it;
        /// Z_ENT is mapped through the entity names of both Z_PRIMARYKEY tables.
        /// </summary>
        private void CloneNoteTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string table)
        {
            LogMessager.WriteInfo("----Step----:Clone Note " + table + " table");
            try
            {
                // Only columns both tables share are copied, in the source's column order; a table
                // with no shared column is left untouched.
                List<string> targetColumns = BackupDataDAL.TableColumns(targetCmd, "main", table);
                List<string> columns = BackupDataDAL.TableColumns(sourceCmd, "main", table).Where(c => targetColumns.Contains(c)).ToList();
                if (columns.Count == 0)
                {
                    return;
                }
                // Maps each source Z_ENT to the target's Z_ENT for the same Z_NAME. For example,
                // if ICNote is 9 in the source and 11 in the target, then 9 maps to 11. A name the
                // target lacks maps to null.
                Dictionary<long, object> entMap = new Dictionary<long, object>();
                sourceCmd.CommandText = "SELECT Z_ENT,Z_NAME FROM Z_PRIMARYKEY";
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Runs against the target connection while the source reader is still
                        // open; the parameter is cleared after each lookup so the next name binds
                        // cleanly.
                        targetCmd.CommandText = "SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME=@Z_NAME";
                        targetCmd.Parameters.AddWithValue("@Z_NAME", reader["Z_NAME"]);
                        entMap[Convert.ToInt64(reader["Z_ENT"])] = targetCmd.ExecuteScalar();
                        targetCmd.Parameters.Clear();
                    }
                }
                // The target's existing rows of this table are cleared before the copy begins.
                ClearTable(targetCmd, table);
                sourceCmd.CommandText = "SELECT " + string.Join(",", columns) + " FROM " + table;
                // One INSERT text with a parameter per column is reused for every row; parameters
                // are rebuilt and cleared per row.
                targetCmd.CommandText = "INSERT INTO " + table + "(" + string.Join(",", columns) + ") VALUES(" + string.Join(",", columns.Select(c => "@" + c)) + ")";
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        while (sourceReader.Read())
                        {
                            foreach (string column in columns)
                            {
                                object value = sourceReader[column];
                                if (column == "Z_ENT" && value != DBNull.Value && entMap.ContainsKey(Convert.ToInt64(value)))
                                {
                                    // A source entity that has no target match keeps its own
                                    // number through ??. Z_ENT values not found in the map pass
                                    // through unchanged.
                                    value = entMap[Convert.ToInt64(value)] ?? value;
                                }
                                targetCmd.Parameters.AddWithValue("@" + column, value);
                            }
                            targetCmd.ExecuteNonQuery();
                            targetCmd.Parameters.Clear();
                        }
                    }
                    // All inserted rows become visible together; an exception before this point
                    // skips the commit and is only logged below.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
            }
        }
    }
}
