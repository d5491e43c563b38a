/*
 * Copies selected notes from a source notes database into a target one, choosing a copy path by
 * the note schema on each side. InsertRecoverData opens both connections and reads the target's
 * local account, default folder and trash folder keys. It maps source attachments to their preview
 * images and records the entity numbers for notes, attachments, media and preview images of both
 * databases in shared fields. It then hands the key list to one of four Merge methods, each of
 * which runs its inserts inside one transaction on the target and, on an exception reaching its
 * catch, rolls back and zeroes SuccessCount. InsertZNOTERecords and InsertZNOTEBODYRecords do the
 * ZNOTE/ZNOTEBODY copy used by MergeNoteLowToLow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using SqliteDAO.Interface;
using ToolsHelper.Tool;

using System.Data.Common;

using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Returns false when keyList is null or either OpenDBCon call fails, and true otherwise,
        /// even when the chosen merge rolled back; a failed merge shows only as SuccessCount reset
        /// to 0 and a log line. OpenDBCon is called for sourceDBPath with false before dbPath with
        /// true, and CloseDBCon closes them in the reverse order.
        /// </summary>
        public bool InsertRecoverData(List<int> keyList)
        {
            // NoteAttachmentDic is emptied on every call, before the null check, so it is cleared
            // even when this call returns false at once.
            NoteAttachmentDic.Clear();
            if (keyList == null)
            {
                return false;
            }
            LogMessager.WriteInfo("InsertRecoverData method,start insert compare note .");
            List<int> allKeyList = keyList;
            // Maps a source attachment key to the keys of its preview images; it stays empty
            // unless the source uses the newer note schema, and only MergeNoteHightToHight
            // receives it.
            Dictionary<int, List<int>> attachmentImages = new Dictionary<int, List<int>>();
            if (OpenDBCon(sourceDBPath, false))
            {
                if (OpenDBCon(dbPath, true))
                {
                    // Account and folder keys are looked up only when the target is at major
                    // version 9 or above with _isNewNote set; otherwise localAccountID,
                    // defaultfolderID and trashFolderID keep whatever values they already had.
                    if (_iosVersion.Major >= 9 && _isNewNote)
                    {
                        try
                        {
                            string accountIos9 = "SELECT Z_PK,Z_ENT,ZIDENTIFIER5,ZIDENTIFIER6 FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT IN(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAccount' OR Z_NAME='ICFolder')";
                            string accountIosNot9 = "SELECT Z_PK,Z_ENT,ZIDENTIFIER FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT IN(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAccount' OR Z_NAME='ICFolder')";
                            using (SQLiteCommand cmd_ = new SQLiteCommand(dbConnection))
                            {
                                // Holds the target's entity number for ICAccount, used below to
                                // recognise an account row when no row is named LocalAccount; it
                                // stays 0 if Z_PRIMARYKEY has no ICAccount row.
                                int identifierEnumr = 0;
                                // Only the ICAccount row is kept from this query; ICFolder rows
                                // are read but ignored.
                                cmd_.CommandText = "select Z_ENT,Z_NAME from Z_PRIMARYKEY where Z_NAME='ICAccount' OR Z_NAME='ICFolder'";
                                using (SQLiteDataReader rd = cmd_.ExecuteReader())
                                {
                                    while (rd.Read())
                                    {
                                        int zent1 = rd["Z_ENT"] != null ? Convert.ToInt32(rd["Z_ENT"]) : 0;
                                        string zname = rd["Z_NAME"] == DBNull.Value ? "" : rd["Z_NAME"].ToString();
                                        if (zname == "ICAccount")
                                        {
                                            identifierEnumr = zent1;
                                        }
                                    }
                                }
                                // The Version comparison is exact, so only a target equal to 9.0.0
                                // is read through ZIDENTIFIER5 and ZIDENTIFIER6; every other
                                // version at or above 9 uses ZIDENTIFIER.
                                if (_iosVersion == new Version("9.0.0"))
                                {
                                    cmd_.CommandText = accountIos9;
                                }
                                else
                                {
                                    cmd_.CommandText = accountIosNot9;
                                }

                                using (SQLiteDataReader sdr = cmd_.ExecuteReader())
                                {
                                    while (sdr.Read())
                                    {
                                        int zpk = sdr["Z_PK"] != null ? Convert.ToInt32(sdr["Z_PK"]) : 0;
                                        int zent = sdr["Z_ENT"] != null ? Convert.ToInt32(sdr["Z_ENT"]) : 0;
                                        string identifier = "";
                                        if (_iosVersion == new Version("9.0.0"))
                                        {
                                            // ZIDENTIFIER6 is used when ZIDENTIFIER5 is null; if
                                            // both are null the identifier becomes an empty
                                            // string, since DBNull converts to an empty string.
                                            identifier = sdr["ZIDENTIFIER5"] != DBNull.Value ? sdr["ZIDENTIFIER5"].ToString() : sdr["ZIDENTIFIER6"].ToString();
                                        }
                                        else
                                        {
                                            identifier = sdr["ZIDENTIFIER"] != DBNull.Value ? sdr["ZIDENTIFIER"].ToString() : "";
                                        }

                                        // A row named LocalAccount always sets localAccountID,
                                        // overriding any key the fallback below set on an earlier
                                        // row.
                                        if (identifier == "LocalAccount")
                                        {
                                            localAccountID = zpk;
                                        }

                                        // Fallback while no key is set: the first row whose entity
                                        // is ICAccount is taken. Example: rows (pk 3, ICAccount
                                        // entity, other id) then (pk 5, LocalAccount) give 3 after
                                        // the first row and 5 after the second. localAccountID is
                                        // not reset in this method, so a nonzero value left from
                                        // an earlier call keeps this fallback from running.
                                        if (localAccountID == 0)
                                        {
                                            if (zent == identifierEnumr)
                                            {
                                                localAccountID = zpk;
                                            }
                                        }

                                        // Contains rather than equality, so any identifier holding
                                        // DefaultFolder or TrashFolder matches, and the last
                                        // matching row wins.
                                        if (identifier.Contains("DefaultFolder"))
                                        {
                                            defaultfolderID = zpk;
                                        }
                                        if (identifier.Contains("TrashFolder"))
                                        {
                                            trashFolderID = zpk;
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here is only logged; the merge below still runs with
                            // whatever account and folder keys were set.
                            LogMessager.WriteInfo("Query note acount failed.Message:" + ex.ToString());
                        }
                    }
                    //查询要恢复出来的note中存在的文件夹的次数 对应现有版本的note attachment关联关系
                    if (_sourceVersion.Major >=9 && _sourceIsNewNote)
                    {
                        // Sources below major version 10 keep the attachment–preview link in the
                        // Z_4PREVIEWIMAGES join table; major 10 and above store it as the
                        // ZATTACHMENT column of preview-image rows, where rows with
                        // ZMARKEDFORDELETION set are skipped.
                        if (_sourceVersion.Major < 10)
                        {
                            using (SQLiteCommand scmd = new SQLiteCommand("SELECT Z_4ATTACHMENTS,Z_5PREVIEWIMAGES FROM Z_4PREVIEWIMAGES", sourceConnection))
                            {
                                using (SQLiteDataReader dr = scmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        int attachmentID = dr["Z_4ATTACHMENTS"] != DBNull.Value && dr["Z_4ATTACHMENTS"] != null ? Convert.ToInt32(dr["Z_4ATTACHMENTS"]) : 0;
                                        int imagesID = dr["Z_5PREVIEWIMAGES"] != DBNull.Value && dr["Z_5PREVIEWIMAGES"] != null ? Convert.ToInt32(dr["Z_5PREVIEWIMAGES"]) : 0;
                                        // Rows with a null or zero key on either side are ignored.
                                        // Example: rows (7,20), (7,21), (0,22), (8,30) give {7:
                                        // [20, 21], 8: [30]}.
                                        if (attachmentID != 0 && imagesID != 0)
                                        {
                                            if (!attachmentImages.Keys.Contains(attachmentID))
                                            {
                                                List<int> pks = new List<int>();
                                                pks.Add(imagesID);
                                                attachmentImages.Add(attachmentID, pks);
                                            }
                                            else
                                            {
                                                // The list is the same object already stored, so the
                                                // Remove and Add leave the map holding it under the
                                                // same key with the new image appended.
                                                List<int> pks = attachmentImages[attachmentID];
                                                pks.Add(imagesID);
                                                attachmentImages.Remove(attachmentID);
                                                attachmentImages.Add(attachmentID, pks);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                       else if (_sourceVersion.Major >= 10)
                        {
                            using (SQLiteCommand scmd = new SQLiteCommand("select Z_PK,ZATTACHMENT FROM ZICCLOUDSYNCINGOBJECT WHERE ZMARKEDFORDELETION==0 AND Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachmentPreviewImage')", sourceConnection))
                            {
                                using (SQLiteDataReader dr = scmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        int attachmentID = dr["ZATTACHMENT"] != DBNull.Value && dr["ZATTACHMENT"] != null ? Convert.ToInt32(dr["ZATTACHMENT"]) : 0;
                                        int imagesID = dr["Z_PK"] != DBNull.Value && dr["Z_PK"] != null ? Convert.ToInt32(dr["Z_PK"]) : 0;

                                        // Same filtering and grouping as the join-table branch,
                                        // with ZATTACHMENT as the attachment key and the preview
                                        // row's Z_PK as the image key.
                                        if (attachmentID != 0 && imagesID != 0)
                                        {
                                            if (!attachmentImages.Keys.Contains(attachmentID))
                                            {
                                                List<int> pks = new List<int>();
                                                pks.Add(imagesID);
                                                attachmentImages.Add(attachmentID, pks);
                                            }
                                            else
                                            {
                                                List<int> pks = attachmentImages[attachmentID];
                                                pks.Add(imagesID);
                                                attachmentImages.Remove(attachmentID);
                                                attachmentImages.Add(attachmentID, pks);
                                            }

                                        }

                                    }
                                }
                            }

                        }

                       
                        //拷出的note的Z_ENT
                        try
                        {
                            // Entity numbers are read from each database separately rather than
                            // assumed equal; source values go to noteZENT, attachZENT, mediaZENT
                            // and preViewZENT, target values to the matching Target fields, and a
                            // name with no row leaves its field unchanged.
                            string entQuery = "SELECT Z_ENT,Z_NAME FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote' OR Z_NAME='ICAttachment' OR Z_NAME='ICMedia' OR Z_NAME='ICAttachmentPreviewImage'";
                            using (SQLiteCommand scmd = new SQLiteCommand(sourceConnection))
                            {
                                scmd.CommandText = entQuery;
                                using (SQLiteDataReader dr = scmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        int zent = dr["Z_ENT"] != DBNull.Value ? Convert.ToInt32(dr["Z_ENT"]) : 0;
                                        string zname = dr["Z_NAME"] == DBNull.Value ? "" : dr["Z_NAME"].ToString();
                                        if (zname == "ICNote")
                                        {
                                            noteZENT = zent;
                                        }
                                        else if (zname == "ICAttachment")
                                        {
                                            attachZENT = zent;
                                        }
                                        else if (zname == "ICMedia")
                                        {
                                            mediaZENT = zent;
                                        }
                                        else if (zname == "ICAttachmentPreviewImage")
                                        {
                                            preViewZENT = zent;
                                        }
                                    }
                                }
                            }
                            using (SQLiteCommand scmd = new SQLiteCommand(dbConnection))
                            {
                                scmd.CommandText = entQuery;
                                using (SQLiteDataReader dr = scmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        int zent = dr["Z_ENT"] != null ? Convert.ToInt32(dr["Z_ENT"]) : 0;
                                        string zname = dr["Z_NAME"] == DBNull.Value ? "" : dr["Z_NAME"].ToString();
                                        if (zname == "ICNote")
                                        {
                                            noteTargetZENT = zent;
                                        }
                                        else if (zname == "ICAttachment")
                                        {
                                            attachTargetZENT = zent;
                                        }
                                        else if (zname == "ICMedia")
                                        {
                                            mediaTargetZENT = zent;
                                        }
                                        else if (zname == "ICAttachmentPreviewImage")
                                        {
                                            preViewTargetZENT = zent;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are only logged; the merge still runs with whatever entity
                            // numbers were read before the error.
                            LogMessager.WriteInfo("Query noteattachment zpk failed.Message:" + ex.ToString());
                        }
                        //end

                        if (_iosVersion.Major >= 9)//高 -- 高
                        {
                            if (_isNewNote)
                            {
                                MergeNoteHightToHight(sourceConnection, dbConnection, allKeyList, attachmentImages);
                            }
                            else
                            {
                                MergeNoteHightToLow(sourceConnection, dbConnection, allKeyList);
                            }

                        }

                        else//低 -- 低
                        {
                            if (_sourceIsNewNote)
                            {
                                MergeNoteHightToLow(sourceConnection, dbConnection, allKeyList);
                            }
                            else
                            {
                                MergeNoteLowToLow(sourceConnection, dbConnection, allKeyList);
                            }
                        }
                    }
                    else//高 -- 低  
                    {
                        // Dispatch for an older-schema source (major below 9 or not flagged new):
                        // only a target at major 9 or above with _isNewNote uses
                        // MergeNoteLowToHight; all others use MergeNoteLowToLow.
                        if (_iosVersion.Major >= 9)
                        {
                            if (_isNewNote)
                            {
                                MergeNoteLowToHight(sourceConnection, dbConnection, allKeyList);
                            }
                            else
                            {
                                MergeNoteLowToLow(sourceConnection, dbConnection, allKeyList);
                            }
                        }

                        else//低 -- 低
                        {
                            MergeNoteLowToLow(sourceConnection, dbConnection, allKeyList);
                        }
                    }

                    // Reached whether the merge committed or rolled back, since each Merge method
                    // catches exceptions from its transaction body itself.
                    CloseDBCon(true);
                }
                else
                {
                    return false;
                }

                CloseDBCon(false);
            }
            else
            {
                return false;
            }
            LogMessager.WriteInfo("InsertRecoverData method,insert compare note end .");
            return true;
        }

        /// <summary>
        /// 高到高复制note
        /// </summary>
        /// <param name="sourceConn">源</param>
        /// <param name="targetConn">目标</param>
        /// <param name="sourceTableKeyList">要恢复的</param>
        private void MergeNoteHightToHight(SQLiteConnection sourceConn, SQLiteConnection targetConn, List<int> sourceTableKeyList, Dictionary<int, List<int>> attachmentImages)
        {
            // Both commands are reused for every statement of every note, so all helper methods
            // share one CommandText and one parameter collection per connection.
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    // Only the target gets a transaction: an exception reaching the catch below
                    // rolls back every note inserted in this call, not just the one that failed.
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())//开启事务，保存数据
                    {
                        try
                        {
                            LoadTargetDefualtAccountInfo(targetCmd);

                            // Keys are copied in ascending order only on this path; e.g. [12, 3,
                            // 7] is processed as 3, 7, 12. The caller's list itself is not
                            // reordered.
                            List<int> orderList = sourceTableKeyList.OrderBy(s => s).ToList();
                            // CheckNote receives the whole sorted list before any note is
                            // inserted.
                            CheckNote(orderList, sourceCmd, targetCmd);
                            foreach (int item in orderList)//note
                            {
                                // Only notes for which CheckedTargetIsExistZIDENTIFIER returns
                                // false are inserted, together with the attachment-to-preview map
                                // built by the caller.
                                if (!CheckedTargetIsExistZIDENTIFIER(item, sourceCmd, targetCmd))
                                {
                                    //insert
                                    InsertZICCLOUDSYNCINGOBJECTRecords(item, attachmentImages, sourceCmd, targetCmd);
                                }

                            }
                            transaction.Commit();//退出前提交事务
                        }
                        catch (Exception ex)
                        {
                            // Zeroed because the rollback discards every insert counted so far in
                            // this call.
                            SuccessCount = 0;
                            LogMessager.WriteInfo("----Error----:MergeNoteHightToHight insert note error:" + ex.StackTrace.ToString() + ex.Message);
                            transaction.Rollback();

                        }
                    }
                    // Runs after the transaction is disposed, so it is reached after both a commit
                    // and a rollback, and its statements are not part of that transaction.
                    UpdateNoteInfo(sourceCmd, targetCmd);
                }
            }
        }

        /// <summary>
        /// 高到低复制note
        /// </summary>
        /// <param name="sourceConn">源</param>
        /// <param name="targetConn">目标</param>
        /// <param name="sourceTableKeyList">要恢复的</param>
        void MergeNoteHightToLow(SQLiteConnection sourceConn, SQLiteConnection targetConn, List<int> sourceTableKeyList)
        {
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())//开启事务，保存数据
                    {
                        try
                        {

                            // No sorting on this path: notes are processed in the order the caller
                            // passed them.
                            CheckNote(sourceTableKeyList, sourceCmd, targetCmd);
                            foreach (int item in sourceTableKeyList)//note
                            {
                                InsertAvove9ToZNOTERecords(item, sourceCmd, targetCmd);
                            }
                            // Runs once after all notes and still inside the transaction, so a
                            // later failure rolls it back with them.
                            UpdatePrimerKey(targetCmd);
                            transaction.Commit();//退出前提交事务
                        }
                        catch (Exception ex)
                        {
                            SuccessCount = 0;
                            LogMessager.WriteInfo("----Error----:MergeNoteHightToLow insert note error:" + ex.StackTrace.ToString() + ex.Message);
                            transaction.Rollback();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 低到高复制note
        /// </summary>
        /// <param name="sourceConn">源</param>
        /// <param name="targetConn">目标</param>
        /// <param name="sourceTableKeyList">要恢复的</param>
        void MergeNoteLowToHight(SQLiteConnection sourceConn, SQLiteConnection targetConn, List<int> sourceTableKeyList)
        {
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())//开启事务，保存数据
                    {
                        try
                        {


                            CheckNote(sourceTableKeyList, sourceCmd, targetCmd);
                            foreach (int item in sourceTableKeyList)//note
                            {
                                int newNoteID = InsertLowToZICCLOUDSYNCINGOBJECTRecords(item, sourceCmd, targetCmd);
                                // Only a target below major version 11 gets the extra record from
                                // Insert12NOTESRecord, and only when the insert returned a
                                // positive key. This path makes no UpdatePrimerKey call, unlike
                                // MergeNoteHightToLow and MergeNoteLowToLow.
                                if (_iosVersion.Major <11 && newNoteID > 0)
                                {
                                    Insert12NOTESRecord(newNoteID, targetCmd);
                                }


                            }
                            transaction.Commit();//退出前提交事务
                        }
                        catch (Exception ex)
                        {
                            SuccessCount = 0;
                            LogMessager.WriteInfo("----Error----:MergeNoteLowToHight insert note error:" + ex.StackTrace.ToString() + ex.Message);
                            transaction.Rollback();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 低到低复制note
        /// </summary>
        /// <param name="sourceConn">源</param>
        /// <param name="targetConn">目标</param>
        /// <param name="sourceTableKeyList">要恢复的</param>
        void MergeNoteLowToLow(SQLiteConnection sourceConn, SQLiteConnection targetConn, List<int> sourceTableKeyList)
        {
            using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConn))
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(targetConn))
                {
                    using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())//开启事务，保存数据
                    {
                        try
                        {
                            CheckNote(sourceTableKeyList, sourceCmd, targetCmd);
                            foreach (int item in sourceTableKeyList)//note
                            {
                                // InsertZNOTERecords returns -1 when the source row is missing or
                                // its insert failed before the key was read; the body is copied
                                // only for a positive key, so that note is skipped while the rest
                                // of the batch continues.
                                int newNoteID = InsertZNOTERecords(item, sourceCmd, targetCmd);
                                if (newNoteID > 0)
                                {
                                    InsertZNOTEBODYRecords(item, newNoteID, sourceCmd, targetCmd);
                                }

                            }
                            // Runs once after all notes, inside the transaction, before the
                            // commit.
                            UpdatePrimerKey(targetCmd);
                            transaction.Commit();//退出前提交事务
                        }
                        catch (Exception ex)
                        {
                            SuccessCount = 0;
                            LogMessager.WriteInfo("----Error----:MergeNoteLowToLow insert note error:" + ex.StackTrace.ToString() + ex.Message);
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the body of source note item into the target and points the new note newNoteID at
        /// it. Z_ENT comes from the target's NoteBody row, and ZOWNER is rewritten to newNoteID. If
        /// the source note has no body row, nothing is inserted and the new note keeps the ZBODY
        /// value copied from the source.
        /// </summary>
        void InsertZNOTEBODYRecords(int item, int newNoteID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteBody'";
            object zent = targetCmd.ExecuteScalar();

            // The body is located through the source note's ZBODY column, and only the first
            // returned row is copied.
            sourceCmd.CommandText = @"SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION FROM ZNOTEBODY where z_pk in(select zbody from znote where z_pk=@z_pk);";
            sourceCmd.Parameters.AddWithValue("@z_pk", item);

            using (SQLiteDataReader read = sourceCmd.ExecuteReader())
            {
                if (read.Read())//note
                {
                    targetCmd.CommandText = @"insert into ZNOTEBODY( Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION)
                values( @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT, @ZEXTERNALCONTENTREF, @ZEXTERNALREPRESENTATION )";
                    targetCmd.Parameters.AddWithValue("@Z_ENT", zent);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", read["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZOWNER", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZCONTENT", read["ZCONTENT"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALCONTENTREF", read["ZEXTERNALCONTENTREF"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALREPRESENTATION", read["ZEXTERNALREPRESENTATION"]);
                    targetCmd.ExecuteNonQuery();

                    // The new body key is found by its owner and written back into the note's
                    // ZBODY, so the note refers to the target's body row instead of the source key
                    // it was inserted with.
                    targetCmd.CommandText = @"select z_pk from znotebody where ZOWNER=@zowner";
                    targetCmd.Parameters.AddWithValue("@zowner", newNoteID);
                    int zpk = Convert.ToInt32(targetCmd.ExecuteScalar());

                    targetCmd.CommandText = @"update znote set zbody=@zbody where z_pk=@z_pk";
                    targetCmd.Parameters.AddWithValue("@zbody", zpk);
                    targetCmd.Parameters.AddWithValue("@z_pk", newNoteID);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies one source ZNOTE row into the target and returns the new row's key, or -1 when
        /// the source row does not exist or the insert fails before its key is read. Insert errors
        /// are caught and logged here, so they never reach the caller's catch; the caller's
        /// transaction still commits without that note.
        /// </summary>
        int InsertZNOTERecords(int item, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            int lastInsertId = -1;
            // The two selects differ only in ZEXTERNALSEQUENCENUMBER, which selectSql11 omits;
            // both keep ZCREATIONDATE and ZMODIFICATIONDATE at ordinals 5 and 6, which the date
            // reads below depend on.
            string selectSql = @"SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZCREATIONDATE, ZMODIFICATIONDATE, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK";
            string selectSql11 = @"SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG,ZCREATIONDATE, ZMODIFICATIONDATE, ZEXTERNALFLAGS,ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK";

            // insertSql154 writes ZEXTERNALSEQUENCENUMBER and insertSql150 does not; otherwise
            // they list the same columns.
            string insertSql154 = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSEQUENCENUMBER, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";
            string insertSql150 = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE,@ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";

            //note
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Note'";
            // Z_ENT is taken from the target's Note row, so the inserted row carries the target's
            // entity number; the Z_ENT selected from the source is not used.
            object zent = targetCmd.ExecuteScalar();


            targetCmd.CommandText = "select max(zbody) from znote";
            targetCmd.ExecuteScalar();

            // Every copied note is placed in the target store named LOCAL_NOTES_STORE, whatever
            // store it had in the source.
            targetCmd.CommandText = "select Z_PK from ZSTORE where ZNAME='LOCAL_NOTES_STORE'";
            object zstore = targetCmd.ExecuteScalar();

            // A source at major 7 or above is read with the ZEXTERNALSEQUENCENUMBER column; an
            // older source uses selectSql11 without it.
            if (_sourceVersion.Major >= 7)//非assetdb，来源为低版本    撤回7.0备份恢复
            {
                sourceCmd.CommandText = selectSql;
            }
            else if (_sourceVersion.Major < 7)//assetdb
            {
                sourceCmd.CommandText = selectSql11;
            }

            sourceCmd.Parameters.AddWithValue("@Z_PK", item);

            using (SQLiteDataReader read = sourceCmd.ExecuteReader())
            {
                if (read.Read())//note
                {
                    // Every column but Z_ENT, ZSTORE, ZEXTERNALSEQUENCENUMBER and the two dates is
                    // copied straight from the source row, including ZBODY, which still holds the
                    // source body key until InsertZNOTEBODYRecords rewrites it.
                    targetCmd.Parameters.AddWithValue("@Z_ENT", zent);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", read["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", read["ZCONTAINSCJK"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", read["ZCONTENTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", read["ZDELETEDFLAG"]);

                    targetCmd.Parameters.AddWithValue("@ZEXTERNALFLAGS", read["ZEXTERNALFLAGS"]);
                    // The sequence number is copied only when both sides are at major 7 or above
                    // and set to NULL when only the target is; a target below 7 gets no such
                    // parameter, matching insertSql150, which has none.
                    if (_iosVersion.Major >= 7 && _sourceVersion.Major >= 7)//10.2.1导出ios10.2.1
                    {
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", read["ZEXTERNALSEQUENCENUMBER"]);
                    }
                    else if (_iosVersion.Major >= 7 && _sourceVersion.Major < 7)
                    {
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", DBNull.Value);
                    }
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALSERVERINTID", read["ZEXTERNALSERVERINTID"]);
                    targetCmd.Parameters.AddWithValue("@ZINTEGERID", read["ZINTEGERID"]);
                    targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", read["ZISBOOKKEEPINGENTRY"]);
                    targetCmd.Parameters.AddWithValue("@ZBODY", read["ZBODY"]);

                    targetCmd.Parameters.AddWithValue("@ZSTORE", zstore);

                    // Null or non-positive dates are replaced by the value of
                    // Tools.ConvertCurrentToHightTime; e.g. a NULL ZCREATIONDATE reads as 0 and is
                    // replaced, while 5.2e8 is copied as is.
                    double creationDate = read.IsDBNull(5) ? 0 : read.GetDouble(5);
                    if (creationDate > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", creationDate);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", Tools.ConvertCurrentToHightTime());
                    }
                    double modificationDate = read.IsDBNull(6) ? 0 : read.GetDouble(6);
                    if (modificationDate > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", modificationDate);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", Tools.ConvertCurrentToHightTime());
                    }


                    targetCmd.Parameters.AddWithValue("@ZGUID", read["ZGUID"]);
                    targetCmd.Parameters.AddWithValue("@ZSERVERID", read["ZSERVERID"]);
                    targetCmd.Parameters.AddWithValue("@ZSUMMARY", read["ZSUMMARY"]);
                    targetCmd.Parameters.AddWithValue("@ZTITLE", read["ZTITLE"]);
                    try
                    {
                        // The two conditions are exclusive, so exactly one insert text is set,
                        // chosen by the target's major version alone.
                        if (_iosVersion.Major >= 7)
                        {
                            targetCmd.CommandText = insertSql154; //低到高
                        }
                        if (_iosVersion.Major < 7)
                        {
                            targetCmd.CommandText = insertSql150; //低到低
                        }

                        // SuccessCount counts only notes whose ZNOTE insert affected a row; a
                        // later rollback in the caller resets it to 0.
                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            //记录成功恢复的文件数
                            SuccessCount++;

                            // LAST_INSERT_ROWID is read on the same connection right after the
                            // insert, so it returns this note's new key.
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            //得出最后的备忘录主键Z_PK
                            object idobj = targetCmd.ExecuteScalar();
                            if (idobj != null)
                            {
                                lastInsertId = Convert.ToInt32(idobj);

                                // Z_MAX for Note is set to the new key, e.g. a note inserted as
                                // key 42 stores 42, keeping the counter in Z_PRIMARYKEY at the
                                // latest inserted note.
                                targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                targetCmd.Parameters.AddWithValue("@Z_MAX", lastInsertId);
                                targetCmd.Parameters.AddWithValue("@Z_NAME", "Note");
                                targetCmd.ExecuteNonQuery();

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed; lastInsertId stays -1 unless the
                        // note row was already inserted and only the Z_MAX update failed.
                        LogMessager.WriteInfo("ZNOTE Transfer Exception StackTrace:" + ex.StackTrace + "\r\n Message:" + ex.Message);
                    }
                }
            }
            return lastInsertId;
        }
    }
}
