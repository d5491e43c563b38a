/*
 * Writes recovered deleted notes back into a backup's note database and lists the notes already
 * present in it. InsertRecovertDeletedData opens the database, looks up the local account and
 * folder primary keys if they are not yet known, and inserts every note inside one transaction.
 * For the newer cloud-object schema on iOS 9 and later it uses InsertToHightRecords; for the older
 * ZNOTE and ZNOTEBODY schema it uses InsertToLowRecords. Both inserters share one SQLiteCommand,
 * keep Z_PRIMARYKEY.Z_MAX in step with each new row, and add to SuccessCount. QueryKeyWorld reads
 * identifiers and modification dates for increase comparison, and SetNoteEncryptInfo copies a
 * locked note's crypto columns into NoteEncryptInfo.
 */
using System.Collections.Generic;
using ToolsHelper.ResultData;
using System;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;
using System.Data.SQLite;
using System.Data.Common;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using System.IO;
using System.Data;
using ToolsHelper.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 提供导入导出笔记数据库存储相关数据
    /// Note.sqlite
    /// </summary>
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// 数据恢复后插入已经删除的备忘录数据
        /// </summary>
        /// <param name="deletedList"></param>
        public void InsertRecovertDeletedData(List<NoteModel> deletedList)
        {
            LogMessager.WriteInfo("InsertRecovertDeletedData method,start insert deleted note .");
            LogMessager.WriteInfo("Current device is newNote:" + _isNewNote.ToString());
            // Nothing is written when the connection cannot be opened or the list is null, but the
            // connection is still closed afterwards.
            if (OpenDBCon(this.dbPath, true) && deletedList != null)
            {

                using (SQLiteCommand targetCmd = new SQLiteCommand(this.dbConnection))
                {
                    // One transaction covers every note, so a single failure rolls back the whole
                    // batch.
                    using (SQLiteTransaction trans = targetCmd.Connection.BeginTransaction())
                    {
                        try
                        {
                            // Account and folder lookup applies only to the newer schema, and only
                            // while localAccountID or defaultfolderID is still 0. Values found on
                            // an earlier call are reused.
                            if (_iosVersion.Major >= 9 && _isNewNote)
                            {
                                if (this.localAccountID == 0 || this.defaultfolderID == 0)
                                {
                                    try
                                    {
                                        string ios9Sql = "SELECT Z_PK,Z_ENT,ZIDENTIFIER5,ZIDENTIFIER6 FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT IN(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAccount' OR Z_NAME='ICFolder')";
                                        string iosHightSql = "SELECT Z_PK,Z_ENT,ZIDENTIFIER FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT IN(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAccount' OR Z_NAME='ICFolder')";
                                        using (var findCmd = new SQLiteCommand(this.dbConnection))
                                        {
                                            Int32 accountEnt = 0;
                                            // First pass: find the Z_ENT number of the ICAccount
                                            // entity, so that account rows can be told apart from
                                            // folder rows in the second pass.
                                            findCmd.CommandText = "select Z_ENT,Z_NAME from Z_PRIMARYKEY where Z_NAME='ICAccount' OR Z_NAME='ICFolder'";
                                            using (SQLiteDataReader sqlReader = findCmd.ExecuteReader())
                                            {
                                                while (sqlReader.Read())
                                                {
                                                    int Z_ENT = sqlReader["Z_ENT"] != null ? Convert.ToInt32(sqlReader["Z_ENT"]) : 0;
                                                    string Z_NAME = sqlReader["Z_NAME"] == System.DBNull.Value ? "" : sqlReader["Z_NAME"].ToString();
                                                    if (Z_NAME == "ICAccount")
                                                    {
                                                        accountEnt = Z_ENT;
                                                    }
                                                }
                                            }
                                            // Only a version equal to 9.0.0 reads the ZIDENTIFIER5
                                            // and ZIDENTIFIER6 columns; every other version reads
                                            // ZIDENTIFIER.
                                            if (_iosVersion == new Version("9.0.0"))
                                            {
                                                findCmd.CommandText = ios9Sql;
                                            }
                                            else
                                            {
                                                findCmd.CommandText = iosHightSql;
                                            }
                                            using (SQLiteDataReader sqlReader = findCmd.ExecuteReader())
                                            {
                                                while (sqlReader.Read())
                                                {
                                                    int Z_PK = sqlReader["Z_PK"] != null ? Convert.ToInt32(sqlReader["Z_PK"]) : 0;
                                                    int Z_ENT = sqlReader["Z_ENT"] != null ? Convert.ToInt32(sqlReader["Z_ENT"]) : 0;
                                                    string IDENTIFIER = "";
                                                    if (_iosVersion == new Version("9.0.0"))
                                                    {
                                                        IDENTIFIER = sqlReader["ZIDENTIFIER5"] != System.DBNull.Value ? sqlReader["ZIDENTIFIER5"].ToString() : sqlReader["ZIDENTIFIER6"].ToString(); ;
                                                    }
                                                    else
                                                    {
                                                        IDENTIFIER = sqlReader["ZIDENTIFIER"] != System.DBNull.Value ? sqlReader["ZIDENTIFIER"].ToString() : "";
                                                    }
                                                    // A row identified as LocalAccount always sets
                                                    // localAccountID. Without one, the first row of the
                                                    // account entity is used. For example, an account
                                                    // row with Z_PK 3 followed by a LocalAccount row
                                                    // with Z_PK 7 ends with 7.
                                                    if (IDENTIFIER == "LocalAccount")
                                                    {
                                                        this.localAccountID = Z_PK;
                                                    }
                                                    if (this.localAccountID == 0 && Z_ENT == accountEnt)
                                                    {
                                                        this.localAccountID = Z_PK;
                                                    }
                                                    // Matching uses Contains, so any identifier that
                                                    // includes DefaultFolder or TrashFolder qualifies,
                                                    // and the last matching row wins.
                                                    if (IDENTIFIER.Contains("DefaultFolder"))
                                                    {
                                                        this.defaultfolderID = Z_PK;
                                                    }
                                                    if (IDENTIFIER.Contains("TrashFolder"))
                                                    {
                                                        this.trashFolderID = Z_PK;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the IDs keep their previous values, possibly
                                        // 0, and the inserts below still run with them.
                                        LogMessager.WriteInfo("Query note acount failed.Message:" + ex.ToString());
                                    }
                                }
                            }
                            foreach (NoteModel noteModel in deletedList)
                            {
                                if (_iosVersion.Major >= 9 && _isNewNote)
                                {
                                    Int32 notePk = InsertToHightRecords(noteModel, targetCmd);
                                    // Only iOS 9 and 10 get the extra Insert12NOTESRecord link. A
                                    // note skipped as a duplicate returns -1 and gets no link.
                                    if (_iosVersion.Major < 11 && notePk > 0)
                                    {
                                        Insert12NOTESRecord(notePk, targetCmd);
                                    }
                                }
                                else
                                {
                                    InsertToLowRecords(noteModel, targetCmd);
                                }
                            }
                            // Commits only after every note has been written.
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // After a rollback nothing was kept, so the count of written notes is
                            // reset to 0.
                            SuccessCount = 0;
                            trans.Rollback();
                            LogMessager.WriteInfo(string.Format("insert deleted note data failed.stack:{0}message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                }
            }
            this.CloseDBCon(true);
            LogMessager.WriteInfo("InsertRecovertDeletedData method,insert deleted note end .");
        }

        /// <summary>
        /// 插入数据到高版本的表1
        /// </summary>
        /// <param name="item"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private int InsertToHightRecords(NoteModel item, SQLiteCommand targetCmd)
        {
            // Title, snippet and content pass through GetNewStr before both the duplicate check
            // and the insert, so both work on the same values.
            item.Title = GetNewStr(item.Title);
            item.NoteSnippet = GetNewStr(item.NoteSnippet);
            item.Content = GetNewStr(item.Content);
            // A note whose title and snippet match an existing row counts as a success and is
            // recorded as REPEAT. It is not inserted, and -1 is returned so the caller skips the
            // follow-up link.
            if (isCheckInsertData)
            {
                string TITLE1 = GetSQLStr("ZTITLE1", item.Title);
                string SNIPPET = GetSQLStr("ZSNIPPET", item.NoteSnippet);
                targetCmd.CommandText = string.Format("select * from ZICCLOUDSYNCINGOBJECT where {0} and {1}", TITLE1, SNIPPET);
                using (SQLiteDataReader sqlReader = targetCmd.ExecuteReader())
                {//检查重复数据
                    if (sqlReader.HasRows == true)
                    {
                        SuccessCount += 1;
                        ResultDataManager.getInstence().AddTransferResult(EnumTransferResult.REPEAT, item.Title);
                        return -1;
                    }
                }
            }
            int zNotePk = -1;
            // Three column sets by major version. Before iOS 10 the note gets ZCREATIONDATE and
            // ZLEGACYNOTEINTEGERID. From iOS 10 it gets ZCREATIONDATE1 and the view and version
            // columns. From iOS 11 it also gets ZISPINNED, ZPAPERSTYLETYPE and ZFOLDER.
            string sqlPK = @"insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMARKEDFORDELETION,ZACCOUNT2,ZNOTEDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZLEGACYNOTEINTEGERID,ZNOTEHASCHANGES)
                                        values( @Z_ENT, @Z_OPT,@ZMARKEDFORDELETION,@ZACCOUNT2,@ZNOTEDATA,@ZCREATIONDATE,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZLEGACYNOTEINTEGERID,@ZNOTEHASCHANGES)";
            string sqlPK10 = @"insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMINIMUMSUPPORTEDNOTESVERSION,ZMARKEDFORDELETION,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZATTACHMENTVIEWTYPE,ZACCOUNT2,ZNOTEDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZNOTEHASCHANGES)
                                        values( @Z_ENT, @Z_OPT,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZMARKEDFORDELETION,@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZATTACHMENTVIEWTYPE,@ZACCOUNT2,@ZNOTEDATA,@ZCREATIONDATE1,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNOTEHASCHANGES)";
            string sqlPK11 = @"insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMINIMUMSUPPORTEDNOTESVERSION,ZMARKEDFORDELETION,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZATTACHMENTVIEWTYPE,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZNOTEHASCHANGES)
                                        values( @Z_ENT, @Z_OPT,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZMARKEDFORDELETION,@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZATTACHMENTVIEWTYPE,@ZISPINNED,@ZPAPERSTYLETYPE,@ZACCOUNT2,@ZFOLDER,@ZNOTEDATA,@ZCREATIONDATE1,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNOTEHASCHANGES)";
            #region 写ZICCLOUDSYNCINGOBJECT表
            // The entity number of ICNote is read from Z_PRIMARYKEY rather than fixed, because
            // each database carries its own numbering.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNote'";
            object entValue = targetCmd.ExecuteScalar();

            // All parameters are bound on the shared command first, and the version-matching
            // INSERT text is chosen afterwards.
            targetCmd.Parameters.AddWithValue("@Z_ENT", entValue);
            targetCmd.Parameters.AddWithValue("@Z_OPT", 4);
            targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
            targetCmd.Parameters.AddWithValue("@ZACCOUNT2", this.localAccountID);
            targetCmd.Parameters.AddWithValue("@ZNOTEDATA", 0);
            if (_iosVersion.Major >= 10)
            {
                targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", 1);
                targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", item.CreatDate);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", item.CreatDate);
            }
            if (_iosVersion.Major >= 11)
            {
                targetCmd.Parameters.AddWithValue("@ZFOLDER", this.defaultfolderID);
                targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", 1);
                targetCmd.Parameters.AddWithValue("@ZISPINNED", 0);
            }
            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", item.ModifyDate);
            // Each recovered note gets a fresh uppercase GUID as its identifier, so two inserts
            // never share one.
            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", Guid.NewGuid().ToString().ToUpper());
            targetCmd.Parameters.AddWithValue("@ZTITLE1", item.Title);
            targetCmd.Parameters.AddWithValue("@ZSNIPPET", item.NoteSnippet);
            targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", 0);
            if (_iosVersion.Major < 10)
            {
                targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", 0);
            }
            targetCmd.Parameters.AddWithValue("@ZNOTEHASCHANGES", 0);
            if (_iosVersion.Major >= 11)
            {
                targetCmd.CommandText = sqlPK11;
            }
            else if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = sqlPK10;
            }
            else
            {
                targetCmd.CommandText = sqlPK;
            }
            // SuccessCount grows as soon as the main row is written, before the note-data rows.
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                SuccessCount += 1;
                // LAST_INSERT_ROWID runs on the same connection right after the insert, so it
                // returns the Z_PK of the note row just written.
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                object pkValue = targetCmd.ExecuteScalar();
                if (pkValue != null)
                {
                    zNotePk = Convert.ToInt32(pkValue);
                    #region 写Z_PRIMARYKEY表,ZICCLOUDSYNCINGOBJECT对应的值，不写会在某些系统上由于数据不依赖会被Notes抛弃，导致看不到内容

                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_MAX", zNotePk);
                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudSyncingObject");
                    targetCmd.ExecuteNonQuery();

                    #endregion
                    // The value returned here is written into the note's ZCLOUDSTATE column
                    // further down, once the note-data row exists.
                    Int32 zCloudState = InsertICloudState(targetCmd, zNotePk, Convert.ToInt32(entValue));

                    #region 写ICNoteData表

                    targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNoteData'";
                    object noteDataEnt = targetCmd.ExecuteScalar();

                    // ZNOTE links the note-data row back to the note row inserted above.
                    targetCmd.CommandText = @"insert into ZICNOTEDATA( Z_ENT,Z_OPT,ZNOTE,ZDATA) values( @Z_ENT,@Z_OPT,@ZNOTE,@ZDATA)";
                    targetCmd.Parameters.AddWithValue("@Z_ENT", noteDataEnt);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 3);
                    targetCmd.Parameters.AddWithValue("@ZNOTE", zNotePk);
                    //取出编码过的2进制内容
                    if (!string.IsNullOrEmpty(item.Content))
                    {
                        byte[] contentData = NoteDataManager.WirteNoteDateToContent(item.Content);
                        if (contentData != null)
                        {
                            contentData = ZipHelper.Compress(contentData);
                        }
                        targetCmd.Parameters.AddWithValue("@ZDATA", contentData);
                    }
                    else
                    {
                        byte[] keywordData = NoteDataManager.WirteNoteDateToContent(item.Title);
                        if (keywordData != null)
                        {
                            keywordData = ZipHelper.Compress(keywordData);
                        }
                        targetCmd.Parameters.AddWithValue("@ZDATA", keywordData);
                    }
                    if (targetCmd.ExecuteNonQuery() > 0)
                    {
                        #region 写Z_PRIMARYKEY表

                        // The new note-data Z_PK is read back by its ZNOTE link, then recorded as
                        // the ICNoteData Z_MAX.
                        targetCmd.CommandText = "select z_pk from ZICNOTEDATA where ZNOTE=@ZNOTE";
                        targetCmd.Parameters.AddWithValue("@ZNOTE", zNotePk);
                        int znotedata = Convert.ToInt32(targetCmd.ExecuteScalar());
                        targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                        targetCmd.Parameters.AddWithValue("@Z_MAX", znotedata);
                        targetCmd.Parameters.AddWithValue("@Z_NAME", "ICNoteData");
                        targetCmd.ExecuteNonQuery();

                        // Completes the two-way link: the note row now points at its cloud state
                        // and its note-data row.
                        targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET zcloudstate=@zcloudstate,znotedata=@znotedata WHERE Z_PK=@Z_PK";
                        targetCmd.Parameters.AddWithValue("@zcloudstate", zCloudState);
                        targetCmd.Parameters.AddWithValue("@znotedata", znotedata);
                        targetCmd.Parameters.AddWithValue("@Z_PK", zNotePk);
                        targetCmd.ExecuteNonQuery();
                        #endregion
                    }
                    #endregion
                }
            }
            #endregion
            // Returns the new note's Z_PK, or -1 when the insert wrote nothing or no row id was
            // returned.
            return zNotePk;
        }
        /// <summary>
        /// 插入数据到低版本的表1
        /// </summary>
        /// <param name="item"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private int InsertToLowRecords(NoteModel item, SQLiteCommand targetCmd)
        {
            // Values are normalised the same way as for the newer schema before the duplicate
            // check and the insert.
            item.Title = GetNewStr(item.Title);
            item.NoteSnippet = GetNewStr(item.NoteSnippet);
            item.Content = GetNewStr(item.Content);
            if (isCheckInsertData)
            {
                string title = GetSQLStr("ZTITLE", item.Title);
                string notesnippet = GetSQLStr("ZCONTENT", item.NoteSnippet);
                // A duplicate is a ZNOTE row whose title matches and whose joined body ZCONTENT
                // matches the snippet. It counts as a success, is recorded as REPEAT, and -1 is
                // returned.
                targetCmd.CommandText = string.Format("SELECT ZTITLE,ZCONTENT FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK where {0} and {1}", title, notesnippet);
                using (SQLiteDataReader sqlReader = targetCmd.ExecuteReader())
                {//检查重复数据
                    if (sqlReader.HasRows == true)
                    {
                        SuccessCount += 1;
                        ResultDataManager.getInstence().AddTransferResult(EnumTransferResult.REPEAT, item.Title);
                        return -1;
                    }
                }
            }
            int zNotePk = -1;
            string sqlPK = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE,ZDELETEDFLAG,ZISBOOKKEEPINGENTRY,ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZTITLE)
                                        values( @Z_ENT, @Z_OPT,@ZCONTAINSCJK,@ZCONTENTTYPE,@ZDELETEDFLAG,@ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZTITLE )";
            #region 写ZNOTE表
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Note'";
            object entValue = targetCmd.ExecuteScalar();

            // The note is placed in the store named LOCAL_NOTES_STORE. If that row is missing, the
            // scalar is null and is bound as ZSTORE.
            targetCmd.CommandText = "select Z_PK from ZSTORE where ZNAME='LOCAL_NOTES_STORE'";
            object zstoreValue = targetCmd.ExecuteScalar();


            targetCmd.Parameters.AddWithValue("@Z_ENT", entValue);
            targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
            targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", 0);
            targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", 0);
            targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", 0);
            targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", 0);
            // ZBODY starts at 0 and is set to the real ZNOTEBODY key once the body row has been
            // inserted.
            targetCmd.Parameters.AddWithValue("@ZBODY", 0);

            targetCmd.Parameters.AddWithValue("@ZSTORE", zstoreValue);
            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", item.CreatDate);
            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", item.ModifyDate);
            targetCmd.Parameters.AddWithValue("@ZGUID", Guid.NewGuid().ToString().ToUpper());
            targetCmd.Parameters.AddWithValue("@ZTITLE", item.Title);
            targetCmd.CommandText = sqlPK;
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                SuccessCount += 1;
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                object pkValue = targetCmd.ExecuteScalar();
                if (pkValue != null)
                {
                    zNotePk = Convert.ToInt32(pkValue);
                    // Z_MAX for the Note entity is set to the new row's key.
                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_MAX", zNotePk);
                    targetCmd.Parameters.AddWithValue("@Z_NAME", "Note");
                    targetCmd.ExecuteNonQuery();

                    #region 写ZNOTEBODY表
                    targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteBody'";
                    object noteBodyEnt = targetCmd.ExecuteScalar();

                    targetCmd.CommandText = @"insert into ZNOTEBODY( Z_ENT, Z_OPT, ZOWNER, ZCONTENT)
                values( @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT)";
                    targetCmd.Parameters.AddWithValue("@Z_ENT", noteBodyEnt);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                    targetCmd.Parameters.AddWithValue("@ZOWNER", zNotePk);
                    targetCmd.Parameters.AddWithValue("@ZCONTENT", item.Content);
                    // The link steps run whenever the body insert returns without throwing,
                    // whatever the affected-row count.
                    if (targetCmd.ExecuteNonQuery() >= 0)
                    {
                        // The body's Z_PK is found through ZOWNER, which holds the new note's key.
                        targetCmd.CommandText = "select z_pk from znotebody where ZOWNER=@zowner";
                        targetCmd.Parameters.AddWithValue("@zowner", zNotePk);
                        int znotedata = Convert.ToInt32(targetCmd.ExecuteScalar());

                        targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                        targetCmd.Parameters.AddWithValue("@Z_MAX", znotedata);
                        targetCmd.Parameters.AddWithValue("@Z_NAME", "NoteBody");
                        targetCmd.ExecuteNonQuery();

                        // Links the note to its body, replacing the ZBODY placeholder of 0.
                        targetCmd.CommandText = "update znote set zbody=@zbody where z_pk=@z_pk";
                        targetCmd.Parameters.AddWithValue("@zbody", znotedata);
                        targetCmd.Parameters.AddWithValue("@z_pk", zNotePk);
                        targetCmd.ExecuteNonQuery();
                    }
                    #endregion
                }
            }
            #endregion
            // The caller does not use this return value.
            return zNotePk;
        }

        /// <summary>
        /// 查询数据库中关键字(Z_IDENTIFIER)
        /// </summary>
        /// <param name="backupPath"></param>
        /// <param name="isNewNote"></param>
        /// <param name="isEncrypted"></param>
        /// <returns></returns>
        public List<IncreasseModel> QueryKeyWorld(string backupPath, bool isNewNote, bool isEncrypted)
        {
            // Sets _isEncrypt and isOverTenVersion as instance state that other members of the
            // class can read.
            _isEncrypt = isEncrypted;
            isOverTenVersion = _iosVersion.Major >= 10 ? true : false;
            bool newNote = isNewNote;
            string sql = "";
            // When the caller reports the older format, the backup is checked again and may still
            // turn out to use the newer one.
            if (!isNewNote)
            {
                newNote = CheckiOSNotIsNewVersion(backupPath, true, false);
            }
            if (newNote)
            {
                // One of two fixed manifest key names, chosen by note format and used to locate
                // the database file.
                dbKeyName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
            }
            else
            {
                dbKeyName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
            }
            // Encrypted backups are read from the DBTemp folder under the backup path instead of
            // the backup path itself.
            if (isEncrypted)
            {
                dbPath = GetIncreaseDataBasePath(newNote ? DBTypeEnum.Note_New : DBTypeEnum.Note, Path.Combine(backupPath, "DBTemp"), dbKeyName);
            }
            else
            {
                dbPath = GetIncreaseDataBasePath(newNote ? DBTypeEnum.Note_New : DBTypeEnum.Note, backupPath, dbKeyName);
            }
            List<IncreasseModel> keywordList = null;
            LogMessager.WriteInfo("Query note keyworlds.");
            try
            {
                if (OpenDBCon(dbPath, true))
                {
                    if (newNote)
                    {
                        // Both schema branches lead to the same query. It joins each ICNote row to
                        // its ZICNOTEDATA row and leaves out rows with ZMARKEDFORDELETION set to
                        // 1.
                        if (CheckTableExist("Z_11FOLDERS") || !CheckTableExist("Z_12NOTES"))
                        {
                            sql = "SELECT A.Z_PK,A.ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZTITLE1 AS Note_Title,ZDATA AS Note_Content FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1";
                        }
                        else
                        {
                            sql = "SELECT A.Z_PK,A.ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZTITLE1 AS Note_Title,ZDATA AS Note_Content FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1";
                        }
                    }
                    else
                    {
                        // The LEFT JOIN keeps notes that have no body row; their Note_Content is
                        // null.
                        sql = "SELECT A.ZGUID,A.Z_PK,ZDELETEDFLAG,ZTITLE AS Note_Title,IFNULL(ZCREATIONDATE,0),ZMODIFICATIONDATE,ZCONTENT AS Note_Content FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK";
                    }
                    // The list stays null if the database cannot be opened, and is empty if the
                    // note table is missing.
                    keywordList = new List<IncreasseModel>();
                    if (CheckTableExist(newNote ? "ZICCLOUDSYNCINGOBJECT" : "ZNOTE"))
                    {
                        using (SQLiteCommand command = new SQLiteCommand(this.dbConnection))
                        {
                            command.CommandText = sql;
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    CheckSuspendThread();
                                    bool isNoData = false;
                                    // A row is kept when it has a title, or else when its content
                                    // is non-empty. For the newer format that content is decoded
                                    // from the ZDATA blob. A row with title "" and content
                                    // decoding to "" is dropped.
                                    string keyTitle = reader["Note_Title"] != DBNull.Value ? reader["Note_Title"].ToString() : "";
                                    if (string.IsNullOrEmpty(keyTitle))
                                    {
                                        string keyContent = "";
                                        if (newNote)
                                        {
                                            object keyValueO = reader["Note_Content"];
                                            if (keyValueO != null)
                                            {
                                                if (keyValueO is byte[])
                                                {
                                                    keyContent = NoteDataManager.AnalysisNoteData(keyValueO as byte[], true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            keyContent = reader["Note_Content"] != DBNull.Value ? reader["Note_Content"].ToString() : "";
                                        }
                                        isNoData = string.IsNullOrEmpty(keyContent) ? true : false;
                                    }
                                    if (!isNoData)
                                    {
                                        IncreasseModel model = new IncreasseModel();
                                        // The identifier comes from ZIDENTIFIER in the newer
                                        // format and ZGUID in the older one, and is empty when
                                        // null.
                                        model.DataGuid = reader[newNote ? "ZIDENTIFIER" : "ZGUID"] != DBNull.Value ? reader[newNote ? "ZIDENTIFIER" : "ZGUID"].ToString() : "";
                                        try
                                        {
                                            // Ordinals follow the SELECT lists. Column 1 is
                                            // ZMODIFICATIONDATE1 in the newer query; column 5 is
                                            // ZMODIFICATIONDATE in the older one. A read failure
                                            // leaves ModifyData at its default.
                                            model.ModifyData = reader.IsDBNull(newNote ? 1 : 5) ? 0 : reader.GetDouble(newNote ? 1 : 5);
                                        }
                                        catch
                                        {

                                        }
                                        keywordList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and whatever was collected before the failure is
                // returned.
                LogMessager.WriteDebug("Query note keyworlds exception.");
                LogMessager.WriteDebug("Message：" + ex.Message);
                LogMessager.WriteDebug("StackTrace:" + ex.StackTrace);
                LogMessager.WriteDebug("Source:" + ex.Source);
            }
            // The connection is closed and the file at dbPath is removed on every path, whether
            // the query succeeded or not.
            CloseDBCon(true);
            Tools.TryDeleteFile(dbPath);
            return keywordList;
        }

        /// <summary>
        /// 设置笔记数据的加密信息
        /// </summary>
        /// <param name="noteModel"></param>
        /// <param name="reader"></param>
        private void SetNoteEncryptInfo(NoteModel noteModel, SQLiteDataReader reader, bool isExistZDATA = true)
        {
            // Any failure, such as a column missing from the reader, is swallowed and leaves
            // whatever entries were added before it.
            try
            {
                object zData = null;
                if (isExistZDATA)
                {
                    // With isExistZDATA false the ZDATA column is never read, for queries that do
                    // not select it.
                    zData = reader["ZDATA"] == DBNull.Value ? null : reader["ZDATA"];
                }
                object zCryptosalt = reader["ZCRYPTOSALT"] == DBNull.Value ? null : reader["ZCRYPTOSALT"];
                object zCryptowrappedkey = reader["ZCRYPTOWRAPPEDKEY"] == DBNull.Value ? null : reader["ZCRYPTOWRAPPEDKEY"];
                object zCryptoinitializationvector = reader["ZCRYPTOINITIALIZATIONVECTOR"] == DBNull.Value ? null : reader["ZCRYPTOINITIALIZATIONVECTOR"];
                object zCryptotag = reader["ZCRYPTOTAG"] == DBNull.Value ? null : reader["ZCRYPTOTAG"];
                if (isExistZDATA && zData != null)
                {
                    noteModel.NoteEncryptInfo.Add("n_d", zData);
                }
                // The four crypto values are stored, and the note is marked locked, only when all
                // four are present; with any one missing none of them is added.
                if (zCryptosalt != null && zCryptowrappedkey != null && zCryptoinitializationvector != null && zCryptotag != null)
                {
                    noteModel.NoteEncryptInfo.Add("n_s", zCryptosalt);
                    noteModel.NoteEncryptInfo.Add("n_w", zCryptowrappedkey);
                    noteModel.NoteEncryptInfo.Add("n_v", zCryptoinitializationvector);
                    noteModel.NoteEncryptInfo.Add("n_t", zCryptotag);
                    noteModel.IsLocked = true;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
