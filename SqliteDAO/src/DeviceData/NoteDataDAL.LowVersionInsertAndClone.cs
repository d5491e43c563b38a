/*
 * Moves note records between two SQLite note databases with different schemas: a legacy layout
 * (ZNOTE plus ZNOTEBODY) and a newer layout (ZICCLOUDSYNCINGOBJECT plus ZICNOTEDATA). Columns and
 * statements are chosen from the major versions in _sourceVersion and _iosVersion. One converter
 * turns a legacy note into a new-layout note and another does the reverse; both read one source
 * row by primary key through sourceCmd and write through targetCmd, keeping the Z_MAX counters in
 * Z_PRIMARYKEY in step with each inserted row. CheckNote confirms source notes in the target by
 * title and content and prunes the key list. CloneDataBaseTables empties note data in the target
 * before calling MergeDadaBaseTables, and UpdateNoteAttachmentDic records how attachment paths map
 * between versions.
 */
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using SqliteDAO.Interface;
using SqliteDAO.Utility;
using System.Linq;
using System.Security.Cryptography;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        ///  备忘录表插入数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private int InsertLowToZICCLOUDSYNCINGOBJECTRecords(int item, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Returns a positive id only for a fresh insert. It returns -1 when the source key has
            // no row or when an existing target note is found. The id is also returned when a
            // later step of a fresh insert throws after the new key was read.
            int noteID = -1;
            // Holds ZMARKEDFORDELETION of the matching target row; it is -1 when nothing matches
            // or the column is NULL.
            int isdeleteFlag = -1;
            // Both branches read the legacy columns with ZNOTEBODY left-joined through ZBODY, so
            // ZCONTENT carries the body text. The date reads below rely on ZCREATIONDATE and
            // ZMODIFICATIONDATE sitting at ordinals 10 and 11.
            if (_sourceVersion.Major >= 7)
            {
                sourceCmd.CommandText = "SELECT ZNOTE.Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE,ZCONTENT FROM ZNOTE left join ZNOTEBODY on ZNOTE.ZBODY==ZNOTEBODY.Z_PK where ZNOTE.Z_PK=@Z_PK";
            }
            else if (_sourceVersion.Major < 7)
            {
                sourceCmd.CommandText = "SELECT ZNOTE.Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS,ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE,ZCONTENT FROM ZNOTE left join ZNOTEBODY on ZNOTE.ZBODY==ZNOTEBODY.Z_PK where ZNOTE.Z_PK=@Z_PK";
            }
            // There are three insert shapes for the target, chosen after the duplicate check. ic10
            // is for targets below 10 and uses ZCREATIONDATE and ZLEGACYNOTEINTEGERID. ic11 is for
            // 10 and adds the version, attachment-view and user-record flags. ic12 is for 11 and
            // above and also adds ZFOLDER.
            string ic10NoteInsert = "insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMARKEDFORDELETION,ZACCOUNT2,ZNOTEDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZLEGACYNOTEINTEGERID,ZNOTEHASCHANGES)\r\n" +
              "                                        values( @Z_ENT, @Z_OPT,@ZMARKEDFORDELETION,@ZACCOUNT2,@ZNOTEDATA,@ZCREATIONDATE,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZLEGACYNOTEINTEGERID,@ZNOTEHASCHANGES)";
            string ic11NoteInsert = "insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMINIMUMSUPPORTEDNOTESVERSION,ZMARKEDFORDELETION,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZATTACHMENTVIEWTYPE,ZACCOUNT2,ZNOTEDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZNOTEHASCHANGES)\r\n" +
              "                                        values( @Z_ENT, @Z_OPT,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZMARKEDFORDELETION,@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZATTACHMENTVIEWTYPE,@ZACCOUNT2,@ZNOTEDATA,@ZCREATIONDATE1,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNOTEHASCHANGES)";
            string ic12NoteInsert = "insert into ZICCLOUDSYNCINGOBJECT( Z_ENT, Z_OPT,ZMINIMUMSUPPORTEDNOTESVERSION,ZMARKEDFORDELETION,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZATTACHMENTVIEWTYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,ZNEEDSINITIALFETCHFROMCLOUD,ZNOTEHASCHANGES)\r\n" +
              "                                        values( @Z_ENT, @Z_OPT,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZMARKEDFORDELETION,@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZATTACHMENTVIEWTYPE,@ZACCOUNT2,@ZFOLDER,@ZNOTEDATA,@ZCREATIONDATE1,@ZMODIFICATIONDATE1,@ZIDENTIFIER,@ZSNIPPET,@ZTITLE1,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNOTEHASCHANGES)";
            // The ICNote entity number is read once; it becomes Z_ENT of the new row and is also
            // passed to InsertICloudState.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNote'";
            object noteEntObj = targetCmd.ExecuteScalar();
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // Parameters for every insert shape are bound before the statement is chosen,
                    // so the same parameter set serves whichever of the three inserts runs.
                    targetCmd.Parameters.AddWithValue("@Z_ENT", noteEntObj);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", dr["Z_OPT"]);
                    // The legacy deleted flag becomes the new row's deletion mark.
                    targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", dr["ZDELETEDFLAG"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT2", localAccountID);
                    if (_iosVersion.Major >= 11)
                    {
                        // For targets 11 and above, the note is placed in defaultfolderID.
                        targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                        targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", 1);
                        targetCmd.Parameters.AddWithValue("@ZISPINNED", 0);
                    }
                    // ZNOTEDATA starts at 0 and is replaced with the ZICNOTEDATA key once that row
                    // exists.
                    targetCmd.Parameters.AddWithValue("@ZNOTEDATA", 0);
                    // Targets 10 and above need the flags that only the ic11 and ic12 inserts
                    // list.
                    if (_iosVersion.Major >= 10)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                        targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", 1);
                        targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                    }
                    // A creation date that is NULL, non-positive or unreadable falls back to
                    // ConvertCurrentToHightTime. For example, 0.0 in the source gives the current
                    // time, while 5e8 is kept. Targets 10 and above store it in ZCREATIONDATE1,
                    // older targets in ZCREATIONDATE.
                    double dm = 0.0;
                    try
                    {
                        dm = (dr.IsDBNull(10)) ? 0.0 : dr.GetDouble(10);
                    }
                    catch
                    {

                    }
                    if (dm > 0)
                    {
                        if (_iosVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", dm);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", dm);
                        }
                    }
                    else
                    {
                        if (_iosVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", ToolsHelper.Tool.Tools.ConvertCurrentToHightTime());
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", ToolsHelper.Tool.Tools.ConvertCurrentToHightTime());
                        }

                    }

                    // The modification date follows the same rule but always goes to
                    // ZMODIFICATIONDATE1. dm is not reset first, so if reading column 11 throws,
                    // the creation value just read is used.
                    try
                    {
                        dm = (dr.IsDBNull(11)) ? 0.0 : dr.GetDouble(11);
                    }
                    catch
                    {

                    }
                    if (dm > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", dm);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", ToolsHelper.Tool.Tools.ConvertCurrentToHightTime());
                    }

                    // A fresh uppercase GUID becomes the new row's identifier, so it differs from
                    // the source ZGUID used in the lookup below.
                    targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", Guid.NewGuid().ToString().ToUpper());
                    targetCmd.Parameters.AddWithValue("@ZTITLE1", dr["ZTITLE"]);
                    // The snippet is filled with the body text.
                    targetCmd.Parameters.AddWithValue("@ZSNIPPET", dr["ZCONTENT"]);

                    targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", 0);
                    // Only targets below 10 use ic10NoteInsert, the one insert that has
                    // ZLEGACYNOTEINTEGERID.
                    if (_iosVersion.Major < 10)
                    {
                        targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", 0);
                    }


                    targetCmd.Parameters.AddWithValue("@ZNOTEHASCHANGES", 0);
                    // The body text is turned into note-data bytes and compressed with ZipHelper.
                    // A null result skips compression and is handed on unchanged.
                    byte[] zip = NoteDataManager.WirteNoteDateToContent(dr["ZCONTENT"].ToString());
                    if (zip != null)
                    {
                        zip = ZipHelper.Compress(zip);
                    }
                    try
                    {
                        string sql = "";
                        // The lookup column is ZIDENTIFIER4 only when the target version equals
                        // 9.0.0, and ZIDENTIFIER otherwise. A target row whose identifier equals
                        // the source ZGUID counts as the same note.
                        if (_iosVersion == Version.Parse("9.0.0"))
                        {
                            sql = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER4 = @NOTEGUID";
                        }
                        else
                        {
                            sql = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = @NOTEGUID";
                        }
                        targetCmd.CommandText = sql;
                        targetCmd.Parameters.AddWithValue("@NOTEGUID", dr["ZGUID"]?.ToString());
                        // value stays 0 when nothing matches; if several rows match, the last one
                        // read wins.
                        int value = 0;
                        using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                isdeleteFlag = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
                                value = reader.GetInt32(0);
                            }
                        }
                        // For an existing note nothing new is inserted or counted. The row is
                        // reused, its note data is rewritten through UpdateNewZICNOTEDATARecords
                        // with the source key, target key and compressed bytes, and -1 is
                        // returned.
                        if (value > 0)
                        {
                            noteID = value;
                            // A target row marked for deletion is revived by clearing the mark
                            // through its rowid.
                            if (isdeleteFlag == 1)
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION where rowid=@ROWID";
                                targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
                                targetCmd.Parameters.AddWithValue("@ROWID", noteID);
                                targetCmd.ExecuteNonQuery();
                            }
                            // Update12NOTESRecord is called only for targets below 11.
                            if (_iosVersion.Major < 11)
                            {
                                Update12NOTESRecord(noteID, targetCmd);
                            }
                            UpdateNewZICNOTEDATARecords(item, noteID, zip, targetCmd);
                            return -1;
                        }
                        // The target version picks the insert. For example, 11.4 gives
                        // ic12NoteInsert, 10.3 gives ic11NoteInsert and 9.3 gives ic10NoteInsert.
                        if (_iosVersion.Major >= 11)
                        {
                            targetCmd.CommandText = ic12NoteInsert;
                        }
                        else if (_iosVersion.Major >= 10)
                        {
                            targetCmd.CommandText = ic11NoteInsert;
                        }
                        else
                        {
                            targetCmd.CommandText = ic10NoteInsert;
                        }

                        // SuccessCount rises as soon as the note row is inserted, before the note
                        // data and cloud state are written.
                        if (targetCmd.ExecuteNonQuery() > 0)
                        {
                            SuccessCount++;
                            // LAST_INSERT_ROWID on the same connection gives the new Z_PK. It is
                            // written as Z_MAX of ICCloudSyncingObject so the key counter covers
                            // the new row.
                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                            object lastRowId = targetCmd.ExecuteScalar();
                            if (lastRowId != null)
                            {
                                noteID = Convert.ToInt32(lastRowId);
                                targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                targetCmd.Parameters.AddWithValue("@Z_MAX", noteID);
                                targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudSyncingObject");
                                targetCmd.ExecuteNonQuery();
                                // InsertICloudState gets the new row key and the ICNote entity;
                                // its return value is written to zcloudstate at the end.
                                int state = InsertICloudState(targetCmd, noteID, Convert.ToInt32(noteEntObj));
                                // The compressed body goes into a new ZICNOTEDATA row that points
                                // to the note through ZNOTE.
                                targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNoteData'";
                                object noteDataentObj = targetCmd.ExecuteScalar();
                                targetCmd.CommandText = "insert into ZICNOTEDATA( Z_ENT,Z_OPT,ZNOTE,ZDATA) values( @Z_ENT,@Z_OPT,@ZNOTE,@ZDATA)";
                                targetCmd.Parameters.AddWithValue("@Z_ENT", noteDataentObj);
                                targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                                targetCmd.Parameters.AddWithValue("@ZNOTE", noteID);
                                targetCmd.Parameters.AddWithValue("@ZDATA", zip);

                                if (targetCmd.ExecuteNonQuery() > 0)
                                {
                                    // The new ZICNOTEDATA key is read back by owner and recorded
                                    // as Z_MAX of ICNoteData. It is then stored on the note with
                                    // the cloud state, which links the note to its data in both
                                    // directions.
                                    targetCmd.CommandText = "select z_pk from ZICNOTEDATA where ZNOTE=@ZNOTE";
                                    targetCmd.Parameters.AddWithValue("@ZNOTE", noteID);
                                    int noteDataId = Convert.ToInt32(targetCmd.ExecuteScalar());

                                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                    targetCmd.Parameters.AddWithValue("@Z_MAX", noteDataId);
                                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICNoteData");
                                    targetCmd.ExecuteNonQuery();
                                    targetCmd.CommandText = "UPDATE ZICCLOUDSYNCINGOBJECT SET zcloudstate=@zcloudstate,znotedata=@znotedata WHERE Z_PK=@Z_PK";
                                    targetCmd.Parameters.AddWithValue("@zcloudstate", state);
                                    targetCmd.Parameters.AddWithValue("@znotedata", noteDataId);
                                    targetCmd.Parameters.AddWithValue("@Z_PK", noteID);
                                    targetCmd.ExecuteNonQuery();

                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Any failure in the lookup, insert or follow-up writes is logged and
                        // swallowed. Rows already written are not removed here, and noteID keeps
                        // the value it had reached.
                        ToolsHelper.SysLog.LogMessager.WriteInfo("ZNOTE to ZICCLOUDSYNCINGOBJECT Exception StackTrace:" + e.StackTrace + "\r\n Message:" + e.Message);
                    }
                }
            }
            return noteID;
        }

        /// <summary>
        ///  备忘录表插入数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private int InsertAvove9ToZNOTERecords(int item, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Works in the reverse direction: one new-layout note becomes a legacy ZNOTE row plus
            // a ZNOTEBODY row. Returns -1 in four cases: the source row is missing, it has no
            // cloud state, its entity is not noteZENT, or the insert fails before the key is read.
            int noteID = -1;

            // The three queries differ only in column names. sqlText5 is for a 9.0.0 source
            // (ZIDENTIFIER4), sqlText4 for sources 10 and above (ZCREATIONDATE1), and sqlText3 for
            // the rest (ZCREATIONDATE). All skip rows whose ZCLOUDSTATE is NULL, and all left-join
            // ZICNOTEDATA so ZDATA holds the stored note bytes.
            string sqlText3 = "SELECT note.Z_OPT,ZMARKEDFORDELETION,ZNOTEDATA,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,note.Z_ENT FROM ZICCLOUDSYNCINGOBJECT as note left join ZICNOTEDATA as noteData on note.ZNOTEDATA=noteData.Z_PK where note.Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL";
            string sqlText4 = "SELECT note.Z_OPT,ZMARKEDFORDELETION,ZNOTEDATA,ZDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZSNIPPET,ZTITLE1,note.Z_ENT FROM ZICCLOUDSYNCINGOBJECT as note left join ZICNOTEDATA as noteData on note.ZNOTEDATA=noteData.Z_PK where note.Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL";
            string sqlText5 = "SELECT note.Z_OPT,ZMARKEDFORDELETION,ZNOTEDATA,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER4,ZSNIPPET,ZTITLE1,note.Z_ENT FROM ZICCLOUDSYNCINGOBJECT as note left join ZICNOTEDATA as noteData on note.ZNOTEDATA=noteData.Z_PK where note.Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL";

            string noteInsertcmd = "insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE,ZDELETEDFLAG,ZISBOOKKEEPINGENTRY,ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE,ZGUID, ZTITLE)\r\n" +
             "                                        values( @Z_ENT, @Z_OPT,@ZCONTAINSCJK,@ZCONTENTTYPE,@ZDELETEDFLAG,@ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZGUID, @ZTITLE )";

            // The target entity number and the local store key are read once, before the source
            // row.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='Note'";
            object noteEntObj = targetCmd.ExecuteScalar();
            // Every converted note goes into the store named LOCAL_NOTES_STORE; if that row is
            // absent, storeObj is null.
            targetCmd.CommandText = "select Z_PK from ZSTORE where ZNAME='LOCAL_NOTES_STORE'";
            object storeObj = targetCmd.ExecuteScalar();

            if (_sourceVersion == Version.Parse("9.0.0"))
            {
                sourceCmd.CommandText = sqlText5;
            }
            else if (_sourceVersion.Major >= 10)
            {
                sourceCmd.CommandText = sqlText4;
            }
            else
            {
                sourceCmd.CommandText = sqlText3;
            }
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);
            using (SQLiteDataReader dr = sourceCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // ZICCLOUDSYNCINGOBJECT holds more than notes, so only rows whose Z_ENT equals
                    // noteZENT are converted.
                    if (Convert.ToInt32(dr["Z_ENT"]) == noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@Z_ENT", noteEntObj);
                        // Z_OPT of the ZNOTE row is fixed at 1; the source Z_OPT goes to the body
                        // row instead.
                        targetCmd.Parameters.AddWithValue("@Z_OPT", 1);
                        targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", 0);
                        targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", 0);
                        targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", 0);
                        // A NULL deletion mark becomes 0.
                        if (dr["ZMARKEDFORDELETION"] == DBNull.Value)
                        {
                            targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", 0);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", dr["ZMARKEDFORDELETION"]);
                        }

                        // ZBODY starts at 0 and is pointed at the body row after that row is
                        // inserted.
                        targetCmd.Parameters.AddWithValue("@ZBODY", 0);
                        targetCmd.Parameters.AddWithValue("@ZSTORE", storeObj);
                        // Dates that are NULL, unreadable or at most 0.010 fall back to the
                        // current time. For example, 0.005 is replaced and 0.02 is kept. Ordinals
                        // 4 and 5 are the creation and modification columns in all three queries.
                        double dm = 0.0;
                        try
                        {
                            dm = (dr.IsDBNull(4)) ? 0.0 : dr.GetDouble(4);
                        }
                        catch
                        {

                        }
                        if (dm > 0.010)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", dm);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", ToolsHelper.Tool.Tools.ConvertCurrentToHightTime());
                        }
                        dm = 0.0;
                        try
                        {
                            dm = (dr.IsDBNull(5)) ? 0.0 : dr.GetDouble(5);
                        }
                        catch
                        {

                        }
                        if (dm > 0.010)
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", dm);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", ToolsHelper.Tool.Tools.ConvertCurrentToHightTime());
                        }
                        // The legacy GUID copies the source identifier, taken from ZIDENTIFIER4
                        // for a 9.0.0 source.
                        if (_sourceVersion == Version.Parse("9.0.0"))
                        {
                            targetCmd.Parameters.AddWithValue("@ZGUID", dr["ZIDENTIFIER4"]);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZGUID", dr["ZIDENTIFIER"]);
                        }

                        targetCmd.Parameters.AddWithValue("@ZTITLE", dr["ZTITLE1"]);
                        try
                        {
                            // The insert text is set only after all ZNOTE parameters are bound.
                            targetCmd.CommandText = noteInsertcmd;
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                // The note is counted once the ZNOTE row exists, before its body
                                // is written.
                                SuccessCount++;
                                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                object lastRowId = targetCmd.ExecuteScalar();

                                if (lastRowId != null)
                                {

                                    noteID = Convert.ToInt32(lastRowId);
                                    // The body row points back to the new note through ZOWNER.
                                    targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='NoteBody'";
                                    object bodyEntObj = targetCmd.ExecuteScalar();
                                    targetCmd.CommandText = "insert into ZNOTEBODY( Z_ENT, Z_OPT, ZOWNER, ZCONTENT)\r\n" +
                "                values( @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT)";
                                    targetCmd.Parameters.AddWithValue("@Z_ENT", bodyEntObj);
                                    targetCmd.Parameters.AddWithValue("@Z_OPT", dr["Z_OPT"]);
                                    targetCmd.Parameters.AddWithValue("@ZOWNER", noteID);
                                    // Body text comes from AnalysisNoteData on the ZDATA bytes;
                                    // the as-cast yields null when ZDATA is not a byte array. When
                                    // the parsed text is null or empty, the title is stored as the
                                    // body.
                                    object objDataNote = dr["ZDATA"];
                                    if (objDataNote != null)
                                    {
                                        string strZContent = NoteDataManager.AnalysisNoteData(objDataNote as byte[], true);
                                        if (string.IsNullOrEmpty(strZContent))
                                        {
                                            targetCmd.Parameters.AddWithValue("@ZCONTENT", dr["ZTITLE1"]);
                                        }
                                        else
                                        {
                                            targetCmd.Parameters.AddWithValue("@ZCONTENT", strZContent);
                                        }
                                    }
                                    else
                                    {
                                        targetCmd.Parameters.AddWithValue("@ZCONTENT", System.DBNull.Value);
                                    }

                                    // The body key is looked up by owner and written into the
                                    // note's ZBODY. This runs whenever the body insert returns
                                    // without throwing.
                                    if (targetCmd.ExecuteNonQuery() >= 0)
                                    {
                                        targetCmd.CommandText = "select z_pk from znotebody where ZOWNER=@zowner";
                                        targetCmd.Parameters.AddWithValue("@zowner", noteID);
                                        int noteBodyId = Convert.ToInt32(targetCmd.ExecuteScalar());

                                        targetCmd.CommandText = "update znote set zbody=@zbody where z_pk=@z_pk";
                                        targetCmd.Parameters.AddWithValue("@zbody", noteBodyId);
                                        targetCmd.Parameters.AddWithValue("@z_pk", noteID);
                                        targetCmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Failures are logged only. A ZNOTE row inserted before the failure
                            // stays, and its key is still returned.
                            ToolsHelper.SysLog.LogMessager.WriteInfo("ZICCLOUDSYNCINGOBJECT to ZNOTE Exception StackTrace:" + e.StackTrace + "\r\n Message:" + e.Message);
                        }
                    }
                }
            }
            return noteID;
        }
        /// <summary>
        /// 检查备忘录数据是否插入成功
        /// </summary>
        /// <param name="keyList"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void CheckNote(List<int> keyList, SQLiteCommand source, SQLiteCommand target)
        {

            // Runs only when isCheckInsertData is set and there are keys. Keys confirmed in the
            // target, or whose source row has neither title nor content, are removed from keyList.
            // The caller is left holding the keys that could not be matched.
            if (isCheckInsertData && keyList.Count > 0)
            {
                // The IN list is led by -1 so each key can be appended after a comma. For example,
                // keys 5 and 8 give (-1,5,8).
                StringBuilder strBufWhere = new StringBuilder();
                strBufWhere.Append("(" + -1);
                foreach (int key in keyList)
                {
                    strBufWhere.Append("," + key);
                }
                strBufWhere.Append(")");
                // New-layout sources are read from ZICCLOUDSYNCINGOBJECT, limited to the ICNote
                // entity. Legacy sources come from ZNOTE joined to ZNOTEBODY, where keys are
                // matched against ZBODY, so in that case the list holds body keys.
                if (_sourceVersion.Major >= 9 && _sourceIsNewNote)
                {
                    source.CommandText = "select Z_PK AS Note_ID,ZTITLE1 AS Note_Title,ZSNIPPET AS Note_Content from ZICCLOUDSYNCINGOBJECT where Z_PK in " + strBufWhere.ToString() + " and Z_ENT IN(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = 'ICNote')";
                }
                else
                {
                    source.CommandText = "SELECT A.ZBODY AS Note_ID,ZTITLE AS Note_Title,ZCONTENT AS Note_Content FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK where A.ZBODY in " + strBufWhere.ToString();
                }
                using (SQLiteDataReader dataReader = source.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            // index stays -1 when Note_ID is NULL, and that blocks both removals
                            // below.
                            int index = -1;
                            if (dataReader["Note_ID"] != DBNull.Value)
                                int.TryParse(dataReader["Note_ID"].ToString(), out index);
                            // A source note with neither title nor content has nothing to compare,
                            // so it is dropped from the list without being counted.
                            if (index != -1 && dataReader["Note_Title"] == DBNull.Value && dataReader["Note_Content"] == DBNull.Value)
                            {
                                keyList.Remove(index);
                                continue;
                            }

                            // The target is searched by exact title and content. SQL equality
                            // never matches NULL, so a note with only one of the two NULL is never
                            // confirmed.
                            if (_iosVersion.Major >= 9 && _isNewNote)
                            {
                                target.CommandText = "SELECT * FROM ZICCLOUDSYNCINGOBJECT WHERE ZTITLE1 = @Title and ZSNIPPET = @Content";
                            }
                            else
                            {
                                target.CommandText = "SELECT ZTITLE,ZCONTENT FROM ZNOTE AS A left join ZNOTEBODY AS B on A.ZBODY = B.Z_PK where ZTITLE = @Title and ZCONTENT = @Content";
                            }

                            target.Parameters.AddWithValue("@Title", dataReader["Note_Title"]);
                            target.Parameters.AddWithValue("@Content", dataReader["Note_Content"]);
                            using (SQLiteDataReader reader = target.ExecuteReader())
                            {
                                // Any matching row confirms the note: SuccessCount rises, the
                                // title is recorded as Note_SUCCESS and the key leaves keyList.
                                // Remove drops only the first copy of a duplicated key.
                                if (reader.HasRows && index != -1)
                                {
                                    SuccessCount++;
                                    ResultDataManager.getInstence().AddTransferResult(EnumTransferResult.Note_SUCCESS, dataReader["Note_Title"] as string);
                                    keyList.Remove(index);
                                }
                            }
                        }
                    }
                }
            }
        }
        private bool UpdateNoteAttachmentDic(String ztype, Object identifier, String fallback)
        {
            // Maps an attachment's path in the target layout, built from _iosVersion, to its path
            // in the source layout, built from _sourceVersion, inside NoteAttachmentDic. Returns
            // true only when a new mapping is added.
            string strIdentiefy = "";
            string targetLegacy = "";
            string sourceFolder = string.Empty;
            string sourcefile = string.Empty;
            // The attachment type picks the fallback folder and file name. Any other type leaves
            // both empty, so the four-part paths below then have empty segments.
            switch (ztype)
            {
                case "com.apple.paper.doc.scan":
                    sourceFolder = "FallbackPDFs";
                    sourcefile = "FallbackPDF.pdf";
                    break;
                case "com.apple.paper":
                    sourceFolder = "FallbackImages";
                    sourcefile = "FallbackImage.png";
                    break;
                default:
                    break;
            }
            // Targets 17 and above list the bundle path once and map it to itself, then use the
            // four-part path. For example, type com.apple.paper, identifier A and fallback F give
            // FallbackImages/A/F/FallbackImage.png. Targets 15 and 16 use FallbackImage/A.png, and
            // older targets get an empty path.
            string strIdentiefy16 = string.Format("Paper/Bundles/{0}.bundle", identifier);
            if (_iosVersion.Major >= 17)
            {
                if (!attachmentIdentifierList.Contains(strIdentiefy16))
                {
                    attachmentIdentifierList.Add(strIdentiefy16);
                }
                if (!NoteAttachmentDic.ContainsKey(strIdentiefy16))
                {
                    NoteAttachmentDic[strIdentiefy16] = strIdentiefy16;
                }
                strIdentiefy = string.Format("{0}/{1}/{2}/{3}", sourceFolder, identifier, fallback, sourcefile);
            }
            else if (_iosVersion.Major >= 15)
            {
                strIdentiefy = string.Format("FallbackImage/{0}.png", identifier);
            }
            // The path is listed before any check, so empty or already-mapped paths are listed
            // too, possibly more than once.
            attachmentIdentifierList.Add(strIdentiefy);
            // Empty or already-mapped paths return false and leave the dictionary unchanged.
            if (string.IsNullOrEmpty(strIdentiefy) || NoteAttachmentDic.ContainsKey(strIdentiefy))
            {
                return false;
            }

            // The four-part source path needs a source of 17 or above and a non-empty fallback;
            // otherwise sources 15 and above use FallbackImage/{identifier}.png, and older sources
            // map to an empty string. For example, a 17 target and a 16 source with identifier A
            // and fallback F map FallbackImages/A/F/FallbackImage.png to FallbackImage/A.png.
            if (_sourceVersion.Major >= 17 && !String.IsNullOrEmpty(fallback))
            {
                targetLegacy = string.Format("{0}/{1}/{2}/{3}", sourceFolder, identifier, fallback, sourcefile);
            }
            else if (_sourceVersion.Major >= 15)
            {
                targetLegacy = string.Format("FallbackImage/{0}.png", identifier);
            }
            NoteAttachmentDic[strIdentiefy] = targetLegacy;
            return true;
        }

        public void CloneDataBaseTables()
        {
            // Only targets above 9 have their tables cleared, but every version still reaches
            // MergeDadaBaseTables at the end.
            if (_iosVersion.Major > 9)
            {
                // The source connection is opened first and closed last. Each CloseDBCon takes the
                // same flag as its OpenDBCon, so the target closes before the source.
                if (OpenDBCon(sourceDBPath, false))
                {
                    if (OpenDBCon(dbPath, true))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer Note DB");

                        using (SQLiteCommand sourceCmd = new SQLiteCommand(sourceConnection))
                        {
                            using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                            {
                                //清空历史数据
                                if (_iosVersion.Major >= 10)
                                {
                                    // Z_11NOTES is cleared only if CheckNoteTableExist finds it in
                                    // the target.
                                    if (CheckNoteTableExist(targetCmd, "Z_11NOTES"))
                                    {
                                        ClearTable(targetCmd, "Z_11NOTES");
                                    }
                                }
                                else
                                {
                                    ClearTable(targetCmd, "Z_4PREVIEWIMAGES");
                                    ClearTable(targetCmd, "Z_12NOTES");
                                }
                                // Cloud-state and note-data rows are emptied outright, alongside
                                // the object rows deleted below.
                                ClearTable(targetCmd, "ZICCLOUDSTATE");
                                ClearTable(targetCmd, "ZICNOTEDATA");

                                // The account, folder and tombstone entity numbers are kept in
                                // fields and must be read before the delete, which keeps only rows
                                // of those three entities. A missing name gives a null scalar, and
                                // Convert.ToInt32 turns that into 0.
                                targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAccount'";
                                acountTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());
                                targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICFolder'";
                                folderTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());
                                targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICLegacyTombstone'";
                                legacyTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());
                                //清除账户、文件夹和旧版墓碑外的所有数据
                                targetCmd.CommandText = $"delete from ZICCLOUDSYNCINGOBJECT where Z_ENT not in({acountTargetZENT},{folderTargetZENT},{legacyTargetZENT})";
                                targetCmd.ExecuteNonQuery();
                            }
                        }

                        CloseDBCon(true);
                    }
                    CloseDBCon(false);
                }
            }
            // The merge runs after both connections are closed, whether or not the connections
            // opened or the tables were cleared.
            MergeDadaBaseTables();

        }
    }

}
