/*
 * Copies a note's related rows from a source Notes database into a target one, using two SQLite
 * commands: sourceCmd reads the source and targetCmd writes the target. The helpers re-point
 * attachments to a note, copy or overwrite the note's body row in ZICNOTEDATA, link a note to the
 * default folder through a join table whose name depends on the iOS major version, link
 * attachments and preview images, and add ZICCLOUDSTATE rows. After each insert of a keyed row,
 * the helpers set that entity's Z_PRIMARYKEY.Z_MAX to the new key. Every method overwrites
 * CommandText and adds parameters on the command it receives, so one command can only serve one of
 * these calls at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using ToolsHelper;
using ToolsHelper.Tool;
using SqliteDAO.Interface;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// 更新附件所属笔记
        /// </summary>
        void UpdateAttachNoteCloumn(int attachId, int noteId, SQLiteCommand targetCmd)
        {
            // ZICCLOUDSYNCINGOBJECT holds both notes and attachments, keyed by Z_PK. Setting ZNOTE
            // on the attachment row (Z_PK = attachId) makes noteId its owning note.
            targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZNOTE=@ZNOTE where Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@Z_PK", attachId);
            targetCmd.Parameters.AddWithValue("@ZNOTE", noteId);
            targetCmd.ExecuteNonQuery();
        }
        void InsertZICNOTEDATARecords(int item, int newNoteID, int icloudState,SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Copies the body row of source note item into the target's ZICNOTEDATA for newNoteID,
            // then points the target note at the new row and sets its cloud state. Z_ENT is taken
            // from the target's Z_PRIMARYKEY rather than from the source row, because entity
            // numbers are read per database. Z_OPT, ZDATA and, when present, the crypto columns
            // are copied as they are, and ZNOTE becomes newNoteID. If the source note has no body
            // row, the reader yields nothing and the target is left unchanged.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            targetCmd.CommandText= "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNoteData'";            
            object Z_ENT = targetCmd.ExecuteScalar();
            // A single flag picks both the SELECT column list here and the INSERT column list
            // below. This keeps the two lists matched, so every column that is read has a
            // parameter to write.
            bool ishaveNoteColumn = CheckClomnsExist("ZICNOTEDATA", new[] { "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" });//新版本多了两个字段ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG
            if (ishaveNoteColumn)
            {
                // The subquery follows the source note's ZNOTEDATA pointer in
                // ZICCLOUDSYNCINGOBJECT to its body row in ZICNOTEDATA.
                sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            }
            else
            {
                sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            }
            sourceCmd.Parameters.AddWithValue("@z_pk", item);
            // The reader stays open on sourceCmd while targetCmd runs several statements inside
            // the loop. The two must therefore be distinct command objects.
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    targetCmd.CommandText = ishaveNoteColumn
                        ? "insert into ZICNOTEDATA( Z_ENT,Z_OPT,ZNOTE,ZDATA,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG) values( @Z_ENT,@Z_OPT,@ZNOTE,@ZDATA,@ZCRYPTOINITIALIZATIONVECTOR,@ZCRYPTOTAG)"
                        : "insert into ZICNOTEDATA( Z_ENT,Z_OPT,ZNOTE,ZDATA) values( @Z_ENT,@Z_OPT,@ZNOTE,@ZDATA)";
                    targetCmd.Parameters.AddWithValue("@Z_ENT", Z_ENT);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZDATA", sourceReader["ZDATA"]);
                    if (ishaveNoteColumn)
                    {
                        targetCmd.Parameters.AddWithValue("@ZCRYPTOINITIALIZATIONVECTOR", sourceReader["ZCRYPTOINITIALIZATIONVECTOR"]);
                        targetCmd.Parameters.AddWithValue("@ZCRYPTOTAG", sourceReader["ZCRYPTOTAG"]);
                    }
                    if (targetCmd.ExecuteNonQuery() > 0)
                    {
                        // The new row's key is read back by ZNOTE rather than by
                        // LAST_INSERT_ROWID. This relies on newNoteID having only the row just
                        // inserted; otherwise ExecuteScalar returns the first z_pk the query
                        // yields.
                        targetCmd.CommandText = "select z_pk from ZICNOTEDATA where ZNOTE=@ZNOTE";
                        targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
                        int insertED = Convert.ToInt32(targetCmd.ExecuteScalar());

                        // Core Data keeps the highest key handed out per entity in
                        // Z_PRIMARYKEY.Z_MAX. Raising it to the new key keeps later inserts of
                        // ICNoteData from being given the same number.
                        targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                        targetCmd.Parameters.AddWithValue("@Z_MAX", insertED);
                        targetCmd.Parameters.AddWithValue("@Z_NAME", "ICNoteData");
                        targetCmd.ExecuteNonQuery();

                        // The note row gets both the caller's icloudState and the key of its new
                        // body row. For example, if insertED is 57, then znotedata = 57 on the row
                        // Z_PK = newNoteID.
                        targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZCLOUDSTATE=@ZCLOUDSTATE,znotedata=@znotedata WHERE Z_PK=@Z_PK";
                        targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", icloudState);
                        targetCmd.Parameters.AddWithValue("@znotedata", insertED);
                        targetCmd.Parameters.AddWithValue("@Z_PK", newNoteID);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        void UpdateZICNOTEDATARecords(int item, int newNoteID,SQLiteCommand sourceCmd,SQLiteCommand targetCmd)
        {
            // Overwrites the body bytes of the target note newNoteID with the ZDATA of source note
            // item. No row is created: if the target has no ZICNOTEDATA row with ZNOTE =
            // newNoteID, the update affects nothing.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            bool ishaveNoteColumn = CheckClomnsExist("ZICNOTEDATA",new[] { "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" });//新版本多了两个字段ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG
            if(ishaveNoteColumn)
            {
                sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            }
            else
            {
                sourceCmd.CommandText = "SELECT Z_ENT,Z_OPT,ZNOTE,ZDATA FROM ZICNOTEDATA where z_pk in(select ZNOTEDATA from ZICCLOUDSYNCINGOBJECT where z_pk=@z_pk)";
            }
            sourceCmd.Parameters.AddWithValue("@z_pk", item);
            using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
            {
                while (sourceReader.Read())
                {
                    // This statement writes only ZDATA, and it matches by ZNOTE, so every body row
                    // of newNoteID receives the source bytes.
                    targetCmd.CommandText = "update ZICNOTEDATA set ZDATA=@ZDATA where ZNOTE=@ZNOTE";
                    targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZDATA", sourceReader["ZDATA"]);
                    if (ishaveNoteColumn)
                    {
                        targetCmd.Parameters.AddWithValue("@ZCRYPTOINITIALIZATIONVECTOR", sourceReader["ZCRYPTOINITIALIZATIONVECTOR"]);
                        targetCmd.Parameters.AddWithValue("@ZCRYPTOTAG", sourceReader["ZCRYPTOTAG"]);
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        void UpdateNewZICNOTEDATARecords(int item, int newNoteID, byte[] contentbyte, SQLiteCommand targetCmd)
        {
            // Writes caller-supplied bytes as the body of target note newNoteID instead of reading
            // them from the source. Like the update above, it matches by ZNOTE and creates no row.
            targetCmd.CommandText = "update ZICNOTEDATA set ZDATA=@ZDATA where ZNOTE=@ZNOTE";
            targetCmd.Parameters.AddWithValue("@ZNOTE", newNoteID);
            targetCmd.Parameters.AddWithValue("@ZDATA", contentbyte);
            targetCmd.ExecuteNonQuery();
        }

        void UpdateZICLOUDSTATE(int newNoteID, int icloudState, SQLiteCommand targetCmd)
        {
            // Changes only ZCLOUDSTATE on the note row. The ZNOTEDATA pointer and other columns
            // are kept.
            targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZCLOUDSTATE=@ZCLOUDSTATE WHERE Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", icloudState);
            targetCmd.Parameters.AddWithValue("@Z_PK", newNoteID);
            targetCmd.ExecuteNonQuery();
        }
        void Insert12NOTESRecord(int noteId, SQLiteCommand targetCmd)
        {
            // Puts noteId in defaultfolderID through the folder–note join table. Major version 10
            // or above uses Z_11NOTES (Z_11FOLDERS, Z_8NOTES); lower versions use Z_12NOTES
            // (Z_12FOLDERS, Z_9NOTES). For example, 9.3 goes to Z_12NOTES. This method always
            // inserts, so use it only when the note has no link yet; Update12NOTESRecord checks
            // first.
            if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = "insert into Z_11NOTES (Z_11FOLDERS, Z_8NOTES)values(@Z_11FOLDERS, @Z_8NOTES)";
                targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
            }
            else
            {
                targetCmd.CommandText = "insert into Z_12NOTES (Z_12FOLDERS, Z_9NOTES)values(@Z_12FOLDERS, @Z_9NOTES)";
                targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
            }
            targetCmd.ExecuteNonQuery();
        }
        void Update12NOTESRecord(int noteId, SQLiteCommand targetCmd)
        {
            // Works as an upsert. It counts the join rows for noteId in the version-chosen table;
            // if any exist, all of them are moved to defaultfolderID, and otherwise one link is
            // inserted. For example, on 12.x with one existing row, Z_11NOTES is updated.
            if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = "select Count(*) from Z_11NOTES where Z_8NOTES=@Z_8NOTES";
                targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
            }
            else
            {
                targetCmd.CommandText = "select Count(*) from Z_12NOTES where Z_9NOTES=@Z_9NOTES";
                targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
            }
            
            object remarkObj = targetCmd.ExecuteScalar();
            // A null or DBNull count is treated like zero and leads to the insert path.
            if (remarkObj != null && !Convert.IsDBNull(remarkObj) && Convert.ToInt64(remarkObj) > 0)
            {
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.CommandText = "update Z_11NOTES set Z_11FOLDERS=@Z_11FOLDERS where Z_8NOTES=@Z_8NOTES";                   
                    targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
                }
                else
                {
                    targetCmd.CommandText = "update Z_12NOTES set Z_12FOLDERS=@Z_12FOLDERS where Z_9NOTES=@Z_9NOTES";
                    targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
                }
            }
            else
            {
                if (_iosVersion.Major >= 10)
                {
                    targetCmd.CommandText = "insert into Z_11NOTES (Z_11FOLDERS, Z_8NOTES)values(@Z_11FOLDERS, @Z_8NOTES)";
                    targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_8NOTES", noteId);
                }
                else
                {
                    targetCmd.CommandText = "insert into Z_12NOTES (Z_12FOLDERS, Z_9NOTES)values(@Z_12FOLDERS, @Z_9NOTES)";
                    targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", defaultfolderID);
                    targetCmd.Parameters.AddWithValue("@Z_9NOTES", noteId);
                }
            }
            // This single execution runs whichever update or insert was prepared above.
            targetCmd.ExecuteNonQuery();
        }
        void Insert4PREVIEWIMAGESRecord(int attachId, int previewKey, SQLiteCommand targetCmd)
        {
            // Adds the join row that links attachment attachId to preview image previewKey in
            // Z_4PREVIEWIMAGES.
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge  Z_4PREVIEWIMAGES table");
            targetCmd.CommandText = "insert into Z_4PREVIEWIMAGES (Z_4ATTACHMENTS, Z_5PREVIEWIMAGES)values(@Z_4ATTACHMENTS, @Z_5PREVIEWIMAGES)";            
            // Any exception from the insert is logged and swallowed, so the caller carries on
            // without the link and is not told.
            try
            {
                targetCmd.Parameters.AddWithValue("@Z_4ATTACHMENTS", attachId);
                targetCmd.Parameters.AddWithValue("@Z_5PREVIEWIMAGES", previewKey);
                targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }      
        }
        void UpdateZATTACHMENT(int attachId, int previewKey, SQLiteCommand targetCmd)
        {
            // Writes the back-pointer on the preview-image row (Z_PK = previewKey), setting its
            // ZATTACHMENT to attachId.
            targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET ZATTACHMENT=@ZATTACHMENT WHERE Z_PK=@Z_PK";
            targetCmd.Parameters.AddWithValue("@ZATTACHMENT", attachId);
            targetCmd.Parameters.AddWithValue("@Z_PK", previewKey);
            targetCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// 插入一条Icloud state记录
        /// </summary>
        int InsertICloudState(SQLiteCommand targetCmd, int noteId,int z_ent)
        {
            // Adds one ZICCLOUDSTATE row for object noteId and returns its new key, or 0 if the
            // insert affects no row or throws. z_ent both classifies the object and is stored as
            // its entity: media gets Z_OPT 2 and version 2, preview gets 1 and 0 with a null date,
            // attachment gets 4 and 6, and anything else gets 4 and 20.
            int state = 0;
            // This lookup runs outside the try block, so a failure here reaches the caller, while
            // failures in the insert below are only logged.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICCloudState'";      
            object ZENT = targetCmd.ExecuteScalar();
            try
            {
                //ios13.0续采到17.0的机器笔记有验证笔记都会走到这里来。所以此版本的也要兼容	ios17.6.1分折的数据库跟ios13.0一样的。所以不管ios13.0-17.6都可以适配
                if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
                {
                    // Major versions 10 through 18 name the entity column Z2_CLOUDSYNCINGOBJECT;
                    // any other version uses Z3_CLOUDSYNCINGOBJECT. For example, 17 uses Z2 and 9
                    // uses Z3. The parameter added below follows the same test, so the name always
                    // matches the SQL.
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z2_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                else
                {
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z3_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z3_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                targetCmd.Parameters.AddWithValue("@Z_ENT", ZENT);
                // Z_OPT is chosen by testing mediaZENT first and then preViewZENT; anything else,
                // including attachments, gets 4.
                if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                }
                else if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 4);
                }
                // ZCURRENTLOCALVERSION is chosen by testing preview, then attachment, then media;
                // anything else, such as a note, gets 20.
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 0);
                }
                else if (z_ent == attachZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 6);
                }
                else if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 2);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 20);
                }

                targetCmd.Parameters.AddWithValue("@ZINCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZLATESTVERSIONSYNCEDTOCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZCLOUDSYNCINGOBJECT", noteId);
                if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
                {
                    targetCmd.Parameters.AddWithValue("@Z2_CLOUDSYNCINGOBJECT", z_ent);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z3_CLOUDSYNCINGOBJECT", z_ent);
                }
                //预留
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE",DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE",Tools.ConvertCurrentToHightTime());
                }
                               
                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    // LAST_INSERT_ROWID reports the row inserted last on this connection. It is
                    // read right after the insert, before any other statement runs, so it is the
                    // new ZICCLOUDSTATE key.
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    state = Convert.ToInt32(targetCmd.ExecuteScalar());

                    // This keeps the ICCloudState counter in Z_PRIMARYKEY at the key just used.
                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_MAX", state);
                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudState");
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert ZICCLOUDSTATE Failed.Message:"+ex.Message);               
            }
            return state;
        }
        int InsertCommonICloudState(SQLiteCommand targetCmd, int noteId, int z_ent,int currentzent)
        {
            // Works like InsertICloudState, except that the entity column receives currentzent.
            // z_ent still chooses Z_OPT, ZCURRENTLOCALVERSION and the date. For example, z_ent =
            // attachZENT with a different currentzent writes Z_OPT 4, version 6, the current time
            // and currentzent. The method returns the new key, or 0 on no insert or failure.
            int state = 0;
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICCloudState'";
            object ZENT = targetCmd.ExecuteScalar();
            try
            {
                if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
                {
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z2_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                else
                {
                    targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z3_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z3_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
                }
                targetCmd.Parameters.AddWithValue("@Z_ENT", ZENT);
                if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 2);
                }
                else if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z_OPT", 4);
                }
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 0);
                }
                else if (z_ent == attachZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 6);
                }
                else if (z_ent == mediaZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 2);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", 20);
                }

                targetCmd.Parameters.AddWithValue("@ZINCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZLATESTVERSIONSYNCEDTOCLOUD", 0);
                targetCmd.Parameters.AddWithValue("@ZCLOUDSYNCINGOBJECT", noteId);
                if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
                {
                    // The value written here is currentzent, not z_ent; this is the only way this
                    // method differs from InsertICloudState.
                    targetCmd.Parameters.AddWithValue("@Z2_CLOUDSYNCINGOBJECT", currentzent);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@Z3_CLOUDSYNCINGOBJECT", currentzent);
                }
                //预留
                if (z_ent == preViewZENT)
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", DBNull.Value);
                }
                else
                {
                    targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", Tools.ConvertCurrentToHightTime());
                }

                if (targetCmd.ExecuteNonQuery() > 0)
                {
                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                    // The key comes from this connection's last insert, the ZICCLOUDSTATE row just
                    // added, and it is also returned to the caller.
                    state = Convert.ToInt32(targetCmd.ExecuteScalar());

                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                    targetCmd.Parameters.AddWithValue("@Z_MAX", state);
                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudState");
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // A failed insert is only logged, and state stays 0, so a caller sees 0 both when
                // the insert affected no row and when it threw.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert ZICCLOUDSTATE Failed.Message:" + ex.Message);
            }
            return state;
        }
    }
}
