/*
 * Reads notes and their attachments from the notes SQLite database open on dbConnection into
 * NoteItemList, then raises AnalysisProgressEvent once for each collected note.
 * QueryNewVersionNoteData works in stages over that one connection. It first gathers trash note
 * ids and a preview-image map, then loads note rows, optionally limited to the identifiers in
 * idList. It then walks the attachment rows and hangs each one on a loaded note, either as a new
 * attachment or as a preview or media file of an attachment already attached. The stages must keep
 * this order, because later ones look up notes and attachments that earlier ones built, and a
 * dictionary of attachment-to-note ids carries note ownership forward to later rows that only
 * point at an attachment. Table and column checks plus _iosVersion decide which tables, columns
 * and branches apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SqliteDAO.Interface;
using System.Data.SQLite;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.IO;
using System.Collections;
using ToolsHelper.SysLog;
using iOSBackup.Manifest.Model;
using System.Data.Common;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 备忘录数据库
    /// </summary>
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Fills NoteItemList from the database on dbConnection. A null idList loads every note
        /// that passes IsDataAvailable. A non-null list adds a ZIDENTIFIER IN filter, bound from
        /// each item's DataGuid. Exceptions raised inside the try block are logged, not rethrown.
        /// Notes collected before a failure stay in NoteItemList, but no AnalysisProgressEvent is
        /// raised for them.
        /// </summary>
        private void QueryNewVersionNoteData(List<IncreasseModel> idList)
        {
            LogMessager.WriteInfo("QueryNewVersionNoteData method start query note data.");
            // Primary keys of notes found in a trash folder. Notes whose Z_PK is in this list are
            // left out of NoteItemList later. The Contains check used while filling it keeps the
            // list free of duplicates.
            List<int> delNoteId = new List<int>(); 
            // Preview-image links read from Z_4PREVIEWIMAGES and grouped by attachment id. Only
            // the branch where IsIosMedia is false uses them, to match attachment rows to their
            // preview rows.
            List<PreviewImages> previewImagesList = new List<PreviewImages>();
            // Attachment id of the previous preview row. A row whose attachment id equals it is
            // added to the existing group instead of starting a new one.
            int attachmentTempId = 0;

            // Chooses between the two layouts handled below. True means trash links come from
            // Z_11NOTES (or are absent), note creation dates come from ZCREATIONDATE1, and
            // attachments are resolved through the ZATTACHMENT columns and media ids. False means
            // trash links come from Z_12NOTES and attachments are resolved through the
            // Z_4PREVIEWIMAGES map.
            bool IsIosMedia = false;

            try
            {
                string querySql = "";
                //最近删除的备忘录
                string deletedNoteSql = "SELECT Z_9NOTES FROM Z_12NOTES WHERE Z_12FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER6 = 'TrashFolder')";
                string deletedNoteLocalAccountSql = "SELECT Z_9NOTES FROM Z_12NOTES WHERE Z_12FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'TrashFolder-LocalAccount')";
                // Same trash lookup for the layout whose join table is Z_11NOTES. Its note column
                // is Z_8NOTES, which is why the read loop switches column names on IsIosMedia.
                string deletedNoteLocalAccountSqlNew = "SELECT Z_8NOTES FROM Z_11NOTES WHERE Z_11FOLDERS IN (SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'TrashFolder-LocalAccount')";
                // The checks run in this order: a Z_11FOLDERS hit selects the IsIosMedia layout,
                // and a Z_12NOTES hit selects the other one. If neither is found, IsIosMedia is
                // still set but querySql stays empty, so no trash ids are read and no note is
                // treated as deleted.
                if (CheckTableExist("Z_11FOLDERS"))
                {
                    #region deleted

                    IsIosMedia = true;
                    querySql = deletedNoteLocalAccountSqlNew;

                    #endregion
                }
                else if (CheckTableExist("Z_12NOTES"))
                {
                    #region deleted

                    // A null _iosVersion is handled the same way as any version other than 9.0.0.
                    if (_iosVersion != null)
                    {
                        // Version equality compares all four parts. Only a version parsed as major
                        // 9, minor 0, build 0 with no revision picks the ZIDENTIFIER6 query. A
                        // version of 9.0.1, or a two-part 9.0 whose build is -1, falls to the
                        // local-account query.
                        if (_iosVersion == new Version("9.0.0"))
                        {
                            querySql = deletedNoteSql;
                        }
                        else
                        {
                            querySql = deletedNoteLocalAccountSql;
                        }
                    }
                    else
                    {
                        querySql = deletedNoteLocalAccountSql;
                    }
                    #endregion
                }
                else
                {
                    IsIosMedia = true;
                }

                // Skipped when no trash table was found, which leaves delNoteId empty.
                if (!String.IsNullOrEmpty(querySql))
                {
                    using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                    {
                        command.CommandText = querySql;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                //数据分析相关逻辑
                                int noteId = 0;
                                // The column name must match the query chosen above: Z_8NOTES for
                                // the Z_11NOTES query, Z_9NOTES for the Z_12NOTES ones.
                                if (IsIosMedia)
                                {
                                    noteId = (reader["Z_8NOTES"] != null ? Convert.ToInt32(reader["Z_8NOTES"]) : 0);
                                }
                                else
                                {
                                    noteId = (reader["Z_9NOTES"] != null ? Convert.ToInt32(reader["Z_9NOTES"]) : 0);
                                }
                                // A note can appear in more than one trash row, so each id is kept
                                // once.
                                if (!delNoteId.Contains(noteId))
                                {
                                    delNoteId.Add(noteId);
                                }
                            }//end while
                        }
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get Trash Items Count :{0}", delNoteId.Count));

                #region PreviewImages

                string sqlPicturePreview = "SELECT Z_4ATTACHMENTS,Z_5PREVIEWIMAGES FROM Z_4PREVIEWIMAGES";
                // The map is only built when this table exists. Otherwise previewImagesList stays
                // empty and the non-IsIosMedia attachment branch finds no matches.
                if (CheckTableExist("Z_4PREVIEWIMAGES"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlPicturePreview, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int attachementId = reader["Z_4ATTACHMENTS"] != DBNull.Value ? Convert.ToInt32(reader["Z_4ATTACHMENTS"]) : 0;
                                    int showImageId = reader["Z_5PREVIEWIMAGES"] != DBNull.Value ? Convert.ToInt32(reader["Z_5PREVIEWIMAGES"]) : 0;
                                    // Rows with a null or zero id on either side are ignored,
                                    // since null is read as 0 here.
                                    if (attachementId != 0 && showImageId != 0)
                                    {
                                        // Grouping relies on rows for one attachment arriving next
                                        // to each other, because only the last attachment id is
                                        // remembered. Rows (5,10),(5,11),(7,12) give attachment 5
                                        // with ShowImageId 10 and PreviewRowList [11], plus
                                        // attachment 7 with ShowImageId 12. If attachment 5 came
                                        // back after 7, a new entry for 5 would be started.
                                        if (attachementId != attachmentTempId)
                                        {
                                            PreviewImages pModel = new PreviewImages();
                                            attachmentTempId = attachementId;
                                            pModel.AttachmentID = attachementId;
                                            pModel.ShowImageId = showImageId;
                                            previewImagesList.Add(pModel);
                                        }
                                        else
                                        {
                                            // The first row of a run becomes ShowImageId. Each
                                            // further row of the same run is appended to that
                                            // entry's PreviewRowList.
                                            previewImagesList.Find(i => i.AttachmentID == attachementId).PreviewRowList.Add(showImageId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                Dictionary<int, int> attNoteTempDic = new Dictionary<int, int>();//记录无备注ID的附件对应的备注ID
                string sqlNoteM = "";//note media

                StringBuilder sb = new StringBuilder();
                List<string> idValues = new List<string>();
                // With idList null no filter is added. Otherwise a literal '1' goes first so the
                // IN list always holds at least one value, followed by one named parameter per
                // item, numbered from 0 by the current idValues count. For two items the text is "
                // and ZIDENTIFIER in ('1',@id0,@id1)", and idValues holds the two DataGuid strings
                // in the same order, which the binding loop below relies on.
                if (idList != null)
                {
                    sb.Append(" and ZIDENTIFIER in (");
                    sb.Append("'1'");
                    foreach (IncreasseModel item in idList)
                    {
                        sb.Append(",@id");
                        sb.Append(idValues.Count);
                        idValues.Add(Convert.ToString((object)item.DataGuid));
                    }
                    sb.Append(")");
                }

                // There are four query shapes. The IsIosMedia layout reads the creation date from
                // ZCREATIONDATE1, the other layout from ZCREATIONDATE, and each adds the crypto
                // columns only when CheckClomnsExist reports them. In every shape the creation and
                // modification dates are ordinals 4 and 5, which the reads by position below
                // depend on. Rows with ZMARKEDFORDELETION = 1 are excluded.
                if (IsIosMedia)
                {
                    if (CheckClomnsExist("ZICCLOUDSYNCINGOBJECT", new string[] { "ZCRYPTOSALT", "ZCRYPTOWRAPPEDKEY", "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" }))
                        sqlNoteM = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZTHUMBNAILATTACHMENTIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZFOLDER,A.ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,A.ZCRYPTOINITIALIZATIONVECTOR,A.ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1" + sb.ToString();
                    else
                        sqlNoteM = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZFOLDER FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1" + sb.ToString();
                }
                else
                {
                    if (CheckClomnsExist("ZICCLOUDSYNCINGOBJECT", new string[] { "ZCRYPTOSALT", "ZCRYPTOWRAPPEDKEY", "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" }))
                        sqlNoteM = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZFOLDER,A.ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,A.ZCRYPTOINITIALIZATIONVECTOR,A.ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1" + sb.ToString();
                    else
                        sqlNoteM = "SELECT A.Z_PK,ZSNIPPET,ZTITLE1,ZDATA,ZCREATIONDATE,ZMODIFICATIONDATE1,ZIDENTIFIER,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZFOLDER FROM ZICCLOUDSYNCINGOBJECT AS A,ZICNOTEDATA AS B WHERE A.ZNOTEDATA=B.Z_PK AND A.Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICNote') and ZMARKEDFORDELETION!=1" + sb.ToString();
                }

                // Before major version 11, ZFOLDER is cut from the query text and FolderZpk is not
                // read. ZFOLDER sits after the date columns, so removing it does not move ordinals
                // 4 and 5.
                bool isQueryFolder = true;
                if (_iosVersion.Major < 11)
                {
                    isQueryFolder = false;
                    sqlNoteM = sqlNoteM.Replace(",ZFOLDER", "");
                }

                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = sqlNoteM;
                    // Binds @id0..@idN in the order the placeholders were written. With idList
                    // null nothing is bound, because idValues is empty.
                    for (int i = 0; i < idValues.Count; i++)
                    {
                        command.Parameters.AddWithValue("@id" + i, idValues[i]);
                    }
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteDebug("StartRead All Note;");
                            while (reader.Read())
                            {
                                // CheckSuspendThread is called before each row. When IsSkip is set
                                // the note loop stops, but the method still runs the attachment
                                // stage and raises progress events for the notes already
                                // collected.
                                CheckSuspendThread();
                                if (IsSkip)
                                    break;
                                // The row's ZIDENTIFIER is the value handed to IsDataAvailable
                                // together with idList and the fresh model.
                                string username = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                try
                                {
                                    // Rows flagged with ZNEEDSINITIALFETCHFROMCLOUD = 1 are
                                    // skipped entirely. If the value cannot be converted, the
                                    // exception is swallowed and the row is kept.
                                    int isneedCLOUD = reader["ZNEEDSINITIALFETCHFROMCLOUD"] != DBNull.Value ? Convert.ToInt32(reader["ZNEEDSINITIALFETCHFROMCLOUD"]) : 0;
                                    if (isneedCLOUD == 1)
                                    {
                                        ToolsHelper.SysLog.LogMessager.WriteDebug("isNeedCLOUD Value:1");
                                        continue;
                                    }
                                }
                                catch { }
                                #region 筛选文件
                                NoteModel nModel = new NoteModel();
                                // Only rows accepted by IsDataAvailable become notes. It receives
                                // nModel before any of the fields below are assigned.
                                if (IsDataAvailable(idList, username, nModel))
                                {
                                    // Z_PK becomes the note's RowId. Both the trash check and the
                                    // attachment ZNOTE values are compared against it.
                                    int noteId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    string snippet = reader["ZSNIPPET"] != DBNull.Value ? reader["ZSNIPPET"].ToString() : "";
                                    string title = reader["ZTITLE1"] != DBNull.Value ? reader["ZTITLE1"].ToString() : "";
                                    object data = reader["ZDATA"];
                                    double creatdate = 0;
                                    double modifydate = 0;
                                    try
                                    {
                                        // Dates are read by ordinals 4 and 5, so they must stay at
                                        // those positions in every query shape. A null or
                                        // non-numeric value leaves 0.
                                        creatdate = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);//排空
                                    }
                                    catch { }
                                    try
                                    {
                                        modifydate = reader.IsDBNull(5) ? 0 : reader.GetDouble(5);//排空
                                    }
                                    catch { }

                                    if (isQueryFolder)
                                    {
                                        // A null ZFOLDER is stored as -1.
                                        nModel.FolderZpk = reader["ZFOLDER"] != DBNull.Value ? Convert.ToInt32(reader["ZFOLDER"]) : -1;
                                    }


                                    nModel.CreatDate = creatdate;
                                    nModel.ModifyDate = modifydate;
                                    nModel.RowId = noteId;
                                    nModel.NoteSnippet = snippet;
                                    try
                                    {
                                        // Newlines and tabs become spaces and the placeholder
                                        // character is removed before trimming, so the title stays
                                        // on one line. An empty title is kept as is. A failure
                                        // only logs and leaves Title unassigned.
                                        nModel.Title = !string.IsNullOrEmpty(title) ? title.Replace('\n', ' ').Replace('\t', ' ').Replace("￼", "").Trim() : title;
                                    }
                                    catch (Exception)
                                    {
                                        LogMessager.WriteDebug("Replace Error Title：" + title);
                                    }
                                    //变换时间格式
                                    nModel.NoteCreateTime = CommonTool.ConvertDecimalDateTimeToString(creatdate);
                                    nModel.ModifyDateText = CommonTool.ConvertDecimalDateTimeToString(modifydate);

                                    SetNoteEncryptInfo(nModel, reader, true);
                                    //取出备忘录内容
                                    if (data != null && data is byte[])
                                    {
                                        // ZDATA is parsed only when it came back as a byte array.
                                        // A null column gives DBNull, which fails the type test
                                        // and leaves Content as the model had it.
                                        byte[] bodyData = data as byte[];
                                        nModel.Content = NoteDataManager.AnalysisNoteData(bodyData, true);
                                    }
                                    // An empty body falls back to the title. Otherwise every
                                    // occurrence of the title text is removed from the body and
                                    // the rest is trimmed: title "Shopping" with body
                                    // "Shopping\nmilk" gives "milk".
                                    if (String.IsNullOrEmpty(nModel.Content))
                                        nModel.Content = nModel.Title;
                                    else
                                    {
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(nModel.Title))
                                            {
                                                nModel.Content = nModel.Content.Replace(nModel.Title, "").Trim();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            LogMessager.WriteDebug("Replace Error Content：" + nModel.Content);
                                        }
                                    }                               

                                    #region PreviewImages PreviewRowList HighNote

                                    #region 最近删除的备忘录
                                    // Notes whose Z_PK is in the trash list, or that have neither
                                    // content nor title, are dropped here. Later stages only see
                                    // notes in NoteItemList, so attachments of dropped notes never
                                    // get attached.
                                    if (!delNoteId.Contains(noteId))
                                    {
                                        if (!string.IsNullOrEmpty(nModel.Content) || !string.IsNullOrEmpty(nModel.Title))
                                        {
                                            NoteItemList.Add(nModel);//加载备忘录内容
                                        }
                                    }
                                    #endregion
                                    #endregion

                                }
                                #endregion
                            }//end while
                        }
                    }
                }

                #region 获取 Attachment
                StringBuilder queryAttachmentCloumn = new StringBuilder();



                // The column list depends on two things: whether CheckClomnsExist reports all six
                // crypto columns, and the major version band (18 and up, 13, 10, 9, or lower).
                // ZATTACHMENT1 appears from 13 on and ZCheckedForLocation from 18 on, and the 9
                // band reads ZIDENTIFIER4 instead of ZIDENTIFIER. In every list ZMODIFICATIONDATE
                // is ordinal 6, which the attachment modification dates below read by position.
                if (!CheckClomnsExist("ZICCLOUDSYNCINGOBJECT", new string[] { "ZASSETCRYPTOINITIALIZATIONVECTOR", "ZASSETCRYPTOTAG", "ZCRYPTOSALT", "ZCRYPTOWRAPPEDKEY", "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" }))
                {
                    if (_iosVersion.Major >= 18)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZATTACHMENT1,ZTYPEUTI,ZSUMMARY,ZCheckedForLocation");
                    }
                    else if (_iosVersion.Major >= 13)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZATTACHMENT1,ZTYPEUTI,ZSUMMARY");
                    }
                    else if (_iosVersion.Major >= 10)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZTYPEUTI,ZSUMMARY");
                    }
                    else if (_iosVersion.Major >= 9)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER4,ZCREATIONDATE,ZMODIFICATIONDATE1");
                    }
                    else
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZTYPEUTI");
                    }
                }
                else
                {
                    if (_iosVersion.Major >= 18)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZATTACHMENT1,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZSUMMARY,ZCheckedForLocation");
                    }
                    else if (_iosVersion.Major >= 13)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZATTACHMENT1,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZSUMMARY");
                    }
                    else if (_iosVersion.Major >= 10)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZATTACHMENT,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZSUMMARY");
                    }
                    else if (_iosVersion.Major >= 9)
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER4,ZCREATIONDATE,ZMODIFICATIONDATE1,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG");
                    }
                    else
                    {
                        queryAttachmentCloumn.Append("Z_PK,ZSNIPPET,ZTITLE1,ZFILESIZE,ZNOTE,ZMEDIA,ZMODIFICATIONDATE,ZFILENAME,ZIDENTIFIER,ZCREATIONDATE,ZMODIFICATIONDATE1,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG");
                    }
                }


                // From major 13 on, only ICAttachment and ICMedia entity rows are read. Earlier
                // versions also read ICAttachmentPreviewImage rows, which then reach the matching
                // stage below as preview rows.
                string attachmentSql = "";
                if (_iosVersion.Major >= 13)
                {
                    attachmentSql = SqlCreater.CreateSql(SqlType.Select, "ZICCLOUDSYNCINGOBJECT", queryAttachmentCloumn) + " where Z_ENT in(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachment' OR Z_NAME='ICMedia')";
                }
                else
                {
                    attachmentSql = SqlCreater.CreateSql(SqlType.Select, "ZICCLOUDSYNCINGOBJECT", queryAttachmentCloumn) + " where Z_ENT in(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachment' OR Z_NAME='ICMedia' OR Z_NAME='ICAttachmentPreviewImage')";
                }
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    command.CommandText = attachmentSql;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {

                            while (reader.Read())
                            {
                                // Same suspend call and skip check as the note loop. Stopping here
                                // still lets the final pass run over every collected note.
                                CheckSuspendThread();
                                if (IsSkip)
                                    break;
                                string typeUTI = reader["ZTYPEUTI"] != DBNull.Value ? reader["ZTYPEUTI"].ToString() : "";
                                // From major 18 on, rows whose trimmed type is exactly
                                // com.apple.m4a-audio are skipped before any matching.
                                if (_iosVersion.Major >= 18)
                                {
                                    var isCheck = reader["ZCheckedForLocation"] != DBNull.Value ? Convert.ToInt32(reader["ZCheckedForLocation"]) : 0;
                                    if (typeUTI.Trim() == "com.apple.m4a-audio")
                                    {
                                        continue;
                                    }
                                }

                                bool isAdd = false;
                                // A null ZNOTE becomes -1, not 0, so it can be resolved through
                                // attNoteTempDic below. Null ZMEDIA and Z_PK become 0.
                                int noteId = reader["ZNOTE"] != DBNull.Value ? Convert.ToInt32(reader["ZNOTE"]) : -1;
                                int mediaId = (reader["ZMEDIA"] != DBNull.Value ? Convert.ToInt32(reader["ZMEDIA"]) : 0);
                                int rowId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                string uti = reader["ZTYPEUTI"] != DBNull.Value ? reader["ZTYPEUTI"].ToString() : "";
                                string fileName = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                int thumRowId = 0;
                                // The block is skipped only when ZNOTE is a stored 0, ZMEDIA is
                                // null or 0 and there is no file name. A null ZNOTE (-1) always
                                // enters it.
                                if (mediaId != 0 || noteId != 0 || !string.IsNullOrEmpty(fileName))
                                {
                                    // In the IsIosMedia layout a row points at its parent
                                    // attachment through ZATTACHMENT, ZATTACHMENT1, ZATTACHMENT2
                                    // or ZATTACHMENT3, tried in that order. The first non-null one
                                    // becomes thumRowId, and thumRowId stays 0 when none is set.
                                    if (IsIosMedia)
                                    {
                                        //IOS 9 中一次赋值会出现异常，故for 得知
                                        for (int i = 0; i < 4; i++)
                                        {
                                            string nameCol = "ZATTACHMENT";
                                            if (i > 0)
                                                nameCol += i.ToString();

                                            if (reader.GetOrdinal(nameCol) < 0)
                                            {
                                                break;
                                            }
                                            if (reader[nameCol] != DBNull.Value)
                                            {
                                                thumRowId = Convert.ToInt32(reader[nameCol]);
                                                break;
                                            }
                                        }
                                    }


                                    // Ownership passes down by row order. When attachment row 40
                                    // with ZNOTE 7 is linked, attNoteTempDic[40] = 7 is stored, so
                                    // a later row with a null ZNOTE and ZATTACHMENT 40 resolves to
                                    // note 7. A child row read before its parent is not resolved
                                    // this way and goes to the search below instead.
                                    if (noteId == -1 && attNoteTempDic.ContainsKey(thumRowId))
                                    {
                                        noteId = attNoteTempDic[thumRowId];
                                    }

                                    // Only notes that survived the note stage can own attachments.
                                    // If no note has this RowId, the row falls through to the
                                    // preview and media search.
                                    NoteModel noteItemModel = this.NoteItemList.Find(n => n.RowId == noteId);
                                    if (noteItemModel != null)
                                    {
                                        // Recorded for every row linked to a note, table rows
                                        // included, so later child rows can inherit the owner.
                                        attNoteTempDic[rowId] = noteItemModel.RowId;
                                        if (IsIosMedia)
                                        {
                                            //附件类型

                                            NoteAttachment naModel = new NoteAttachment();
                                            naModel.NoteID = noteId;
                                            naModel.RowID = rowId;//Z_11ATTACHMENT
                                            naModel.MediaId = mediaId;//Z_11MEDIA

                                            if (!string.IsNullOrEmpty(typeUTI))
                                            {
                                                naModel.AttachmentType = GetAttachType(typeUTI);
                                            }

                                            // Ordinal 6 is ZMODIFICATIONDATE in every attachment
                                            // column list, and a null value gives 0.
                                            naModel.ModifyDate = reader.IsDBNull(6) ? 0 : reader.GetDouble(6);//排空

                                            // Table attachments only add one to the note's
                                            // TableRows count and carry ZSUMMARY. They get no
                                            // backup path and skip the rest of the row handling.
                                            if (typeUTI.Contains("com.apple.notes.table"))
                                            {
                                                noteItemModel.TableRows = noteItemModel.TableRows + 1;
                                                naModel.Summary = (reader["ZSUMMARY"] != DBNull.Value ? reader["ZSUMMARY"].ToString() : "");
                                                noteItemModel.AttachmentList.Add(naModel);
                                                continue;
                                            }
                                            else if (mediaId == 0 || mediaId == -1)
                                            {
                                                if (noteId != 0)//0为不存在note的附件
                                                {
                                                    string folderName = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                    naModel.Identifer = folderName;
                                                    MBFileRecord mbFileRecord = null;
                                                    // Scanned documents take their path and file name
                                                    // from FindScanSourcePath and set no MBFile.
                                                    // Drawings, and paper documents on major 16, look up
                                                    // FallbackImages/<identifier>.jpg. Other paper
                                                    // documents look up FallbackImage.png with the
                                                    // identifier as the second argument. Anything else
                                                    // is looked up by the identifier alone.
                                                    if (typeUTI.Equals("com.apple.paper.doc.scan"))
                                                    {
                                                        var scanSourceModel = FindScanSourcePath(folderName);
                                                        if (scanSourceModel != null)
                                                        {
                                                            naModel.BackupPath = scanSourceModel.FileBackUpPath;
                                                            naModel.FileName = scanSourceModel.FileName;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (typeUTI.Contains("com.apple.drawing") || (_iosVersion.Major == 16 && typeUTI.Equals("com.apple.paper")))
                                                        {
                                                            var sourcePath = "FallbackImages/" + naModel.Identifer + ".jpg";
                                                            naModel.BackupPath = GetNoteChildDBPath(sourcePath, naModel.Identifer, ref mbFileRecord);
                                                        }
                                                        else if (typeUTI.Equals("com.apple.paper"))
                                                        {
                                                            var sourcePath = "FallbackImage.png";
                                                            naModel.BackupPath = GetNoteChildDBPath(sourcePath, naModel.Identifer, ref mbFileRecord);
                                                        }
                                                        else
                                                            naModel.BackupPath = GetNoteChildDBPath(naModel.Identifer, null, ref mbFileRecord);
                                                        naModel.MBFile = mbFileRecord;
                                                        // Name and size are filled only when the resolved
                                                        // file exists. In that case an empty ZFILENAME
                                                        // becomes <identifier>.jpg.
                                                        if (File.Exists(naModel.BackupPath))
                                                        {
                                                            if (string.IsNullOrEmpty(fileName))
                                                            {
                                                                naModel.FileName = folderName + ".jpg";
                                                            }
                                                            else
                                                            {
                                                                naModel.FileName = fileName;
                                                            }
                                                            FileInfo info = new FileInfo(naModel.BackupPath);
                                                            if (info != null)
                                                            {
                                                                naModel.FileSize = info.Length;
                                                            }
                                                        }
                                                    }
                                                    // The path is added to PreviewBackupPathList even
                                                    // when it is null or the file is missing. The final
                                                    // pass then decides on whether BackupPath is empty.
                                                    naModel.PreviewBackupPathList.Add(naModel.BackupPath);
                                                    noteItemModel.AttachmentList.Add(naModel);
                                                    continue;
                                                }

                                            }
                                            // Setting isAdd makes the row skip the search below. A
                                            // media-bearing attachment added here gets its file
                                            // later, when its media row is matched.
                                            noteItemModel.AttachmentList.Add(naModel);
                                            isAdd = true;

                                        }
                                        else
                                        {
                                            // In the other layout an attachment is linked only if
                                            // Z_4PREVIEWIMAGES listed it. PreviewId becomes the
                                            // group's first preview row, and PreviewRowList is
                                            // taken from the group.
                                            foreach (PreviewImages item in previewImagesList)
                                            {
                                                if (item.AttachmentID == rowId)
                                                {
                                                    NoteAttachment naModel = new NoteAttachment();
                                                    naModel.NoteID = noteId;//ZNOTE
                                                    naModel.RowID = rowId;//Z_11ATTACHMENT
                                                    naModel.MediaId = mediaId;//Z_11MEDIA

                                                    if (!string.IsNullOrEmpty(typeUTI))
                                                    {
                                                        naModel.AttachmentType = GetAttachType(typeUTI);
                                                    }

                                                    naModel.PreviewId = item.ShowImageId;//Z_11ATTACHMENT

                                                    naModel.ModifyDate = reader.IsDBNull(6) ? 0 : reader.GetDouble(6);//排空
                                                    naModel.PreviewRowList = item.PreviewRowList;
                                                    noteItemModel.AttachmentList.Add(naModel);
                                                    isAdd = true;
                                                    break;
                                                }//end if
                                            }
                                        }
                                        if (isAdd)
                                            continue;
                                    }
                                }

                                // Searches every attachment of every collected note for one this
                                // row serves, stopping at the first match. isDataAdd ends both
                                // loops, so a row fills at most one attachment.
                                bool isDataAdd = false;
                                if (NoteItemList != null && NoteItemList.Count > 0)
                                {
                                    foreach (NoteModel noteModel in NoteItemList)
                                    {
                                        foreach (NoteAttachment naModel in noteModel.AttachmentList)
                                        {
                                            string folderName = "";
                                            // folderName is read again for each attachment tried.
                                            // In the IsIosMedia layout it always comes from
                                            // ZIDENTIFIER.
                                            if (IsIosMedia)
                                            {
                                                folderName = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";

                                                // A row whose thumRowId equals an attachment's RowID
                                                // is a preview of it. The first such row sets the
                                                // attachment's PreviewId, its <identifier>.png file
                                                // name and its BackupPath. Later ones only add their
                                                // Z_PK to PreviewRowList and their path to
                                                // PreviewBackupPathList.
                                                if (naModel.RowID == thumRowId)
                                                {
                                                    if (naModel.PreviewId == 0)
                                                    {
                                                        naModel.PreviewId = rowId;
                                                        naModel.Identifer = folderName;
                                                        naModel.FileName = naModel.Identifer + ".png";

                                                        long fileSize = 0;
                                                        MBFileRecord mbFileRecord = null;
                                                        naModel.BackupPath = GetNoteChildDBPath(naModel.Identifer, null, ref mbFileRecord);
                                                        naModel.MBFile = mbFileRecord;

                                                        if (File.Exists(naModel.BackupPath))
                                                        {
                                                            FileInfo info = new FileInfo(naModel.BackupPath);
                                                            if (info != null)
                                                            {
                                                                fileSize = info.Length;
                                                            }
                                                            naModel.FileSize = fileSize;
                                                            // Only a first preview whose file exists is added to
                                                            // NoteAttachmentItemList, with its size.
                                                            NoteAttachmentItemList.Add(naModel);
                                                        }
                                                        else if (noteModel.AttachmentList == null)
                                                        {
                                                            noteModel.AttachmentList = new List<NoteAttachment>();
                                                        }

                                                        isDataAdd = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        naModel.PreviewRowList.Add(rowId);

                                                        long fileSize = 0;
                                                        MBFileRecord mbFileRecord = null;
                                                        var previewBackupPath = GetNoteChildDBPath(folderName, null, ref mbFileRecord);
                                                        if (!string.IsNullOrEmpty(previewBackupPath) && File.Exists(previewBackupPath))
                                                        {
                                                            // If the attachment still has no BackupPath, the
                                                            // preview's identifier gives it a name. fileSize is
                                                            // still 0 at this point, so FileSize is set to 0.
                                                            if (string.IsNullOrEmpty(naModel.BackupPath))
                                                            {
                                                                naModel.Identifer = folderName;
                                                                naModel.FileName = folderName + ".png";
                                                                naModel.FileSize = fileSize;
                                                            }
                                                            naModel.PreviewBackupPathList.Add(previewBackupPath);
                                                        }
                                                        isDataAdd = true;
                                                        break;
                                                    }

                                                }


                                                // A row whose Z_PK equals an attachment's MediaId is
                                                // that attachment's media file, looked up by
                                                // ZFILENAME under the row's identifier. An empty
                                                // ZFILENAME moves on to the next attachment instead
                                                // of ending the search.
                                                if (naModel.MediaId == rowId)
                                                {

                                                    string mediaFileName = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                                    if (string.IsNullOrEmpty(mediaFileName))
                                                    {
                                                        continue;
                                                    }
                                                    naModel.FileName = mediaFileName;
                                                    long fileSize = 0;
                                                    MBFileRecord mbFileRecord = null;
                                                    string sourcePath = GetNoteChildDBPath(naModel.FileName, folderName, ref mbFileRecord);
                                                    // Path, identifier and size are taken only when
                                                    // GetNoteChildDBPath returned an MBFileRecord and
                                                    // the file exists. This branch adds to
                                                    // NoteAttachmentItemList only while that list is
                                                    // still empty.
                                                    if (mbFileRecord != null)
                                                    {
                                                        if (File.Exists(sourcePath))
                                                        {
                                                            naModel.MBFile = mbFileRecord;
                                                            naModel.Identifer = folderName;
                                                            naModel.BackupPath = sourcePath;
                                                            FileInfo info = new FileInfo(naModel.BackupPath);
                                                            if (info != null)
                                                            {
                                                                fileSize = info.Length;
                                                            }
                                                            naModel.FileSize = fileSize;

                                                            if (NoteAttachmentItemList != null && NoteAttachmentItemList.Count == 0)
                                                            {
                                                                NoteAttachmentItemList.Add(naModel);
                                                            }
                                                            naModel.PreviewBackupPathList.Add(naModel.BackupPath);
                                                        }
                                                        else
                                                        {
                                                            if (noteModel.AttachmentList == null)
                                                            {
                                                                noteModel.AttachmentList = new List<NoteAttachment>();
                                                            }
                                                        }
                                                    }
                                                    // The match counts even when no file was found, so
                                                    // the row is not tried against other attachments.
                                                    isDataAdd = true;
                                                    break;

                                                }
                                            }
                                            else
                                            {
                                                // In the other layout a row matches by PreviewId,
                                                // which was set from Z_4PREVIEWIMAGES. The
                                                // identifier comes from ZIDENTIFIER4 only when the
                                                // version equals 9.0.0 exactly, and from ZIDENTIFIER
                                                // otherwise.
                                                if (naModel.PreviewId == rowId)
                                                {
                                                    if (_iosVersion != null)
                                                    {

                                                        if (_iosVersion == new Version("9.0.0"))
                                                        {
                                                            naModel.Identifer = reader["ZIDENTIFIER4"] != DBNull.Value ? reader["ZIDENTIFIER4"].ToString() : "";
                                                        }
                                                        else
                                                        {
                                                            naModel.Identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        naModel.Identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                    }

                                                    // The preview file is <identifier>.png, resolved by
                                                    // the identifier alone. Its size is set only if the
                                                    // file exists.
                                                    naModel.FileName = naModel.Identifer + ".png";
                                                    long fileSize = 0;
                                                    MBFileRecord mbFileRecord = null;
                                                    naModel.BackupPath = GetNoteChildDBPath(naModel.Identifer, null, ref mbFileRecord);
                                                    naModel.MBFile = mbFileRecord;

                                                    if (File.Exists(naModel.BackupPath))
                                                    {
                                                        FileInfo info = new FileInfo(naModel.BackupPath);
                                                        if (info != null)
                                                        {
                                                            fileSize = info.Length;
                                                        }
                                                        naModel.FileSize = fileSize;
                                                    }
                                                    else
                                                    {
                                                        if (noteModel.AttachmentList == null)
                                                        {
                                                            noteModel.AttachmentList = new List<NoteAttachment>();
                                                        }
                                                    }
                                                    isDataAdd = true;
                                                    break;
                                                }

                                                // Media rows here are looked up by ZFILENAME under
                                                // the row's identifier. Unlike the IsIosMedia
                                                // branch, there is no existence check: any non-empty
                                                // path returned is added to PreviewBackupPathList.
                                                if (naModel.MediaId == rowId)
                                                {
                                                    if (_iosVersion != null)
                                                    {
                                                        if (_iosVersion == new Version("9.0.0"))
                                                        {
                                                            folderName = reader["ZIDENTIFIER4"] != DBNull.Value ? reader["ZIDENTIFIER4"].ToString() : "";
                                                        }
                                                        else
                                                        {
                                                            folderName = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        folderName = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                                    }
                                                    string previewFileName = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                                    long fileSize = 0;
                                                    MBFileRecord mbFileRecord = null;
                                                    string sourcePath = GetNoteChildDBPath(previewFileName, folderName, ref mbFileRecord);
                                                    if (!string.IsNullOrEmpty(sourcePath))
                                                    {
                                                        // A name is given only when the attachment has no
                                                        // BackupPath yet, and FileSize gets the unchanged 0.
                                                        if (string.IsNullOrEmpty(naModel.BackupPath))
                                                        {
                                                            naModel.Identifer = folderName;
                                                            naModel.FileName = folderName + ".png";
                                                            naModel.FileSize = fileSize;
                                                        }
                                                        naModel.PreviewBackupPathList.Add(sourcePath);
                                                    }
                                                    isDataAdd = true;
                                                    break;
                                                }
                                            }
                                        }//end foreach
                                        if (isDataAdd)
                                            break;
                                    }
                                }

                            }//end while
                        }
                    }
                }
                #endregion

                #region
                // Final pass over all collected notes. If every attachment of a note is both
                // fileless (no BackupPath or no preview paths) and not of type Table, the note
                // loses its whole list. Two image attachments with missing files empty the list.
                // One Table attachment plus one missing image gives counts of 1 and 2, so both are
                // kept.
                foreach (var item in NoteItemList)
                {
                    if (item.AttachmentList.Count > 0)
                    {
                        if (item.AttachmentList.FindAll(a => (string.IsNullOrEmpty(a.BackupPath) || a.PreviewBackupPathList.Count == 0) && a.AttachmentType != NoteAttachmentType.Table).Count == item.AttachmentList.Count)
                        {
                            item.AttachmentList = new List<NoteAttachment>();
                        }
                    }

                    // AddLockedAttSourcePath runs for every note, including those whose list was
                    // just emptied.
                    AddLockedAttSourcePath(item);

                }
                LogMessager.WriteInfo("QueryNewVersionNoteData method query note data count:" + NoteItemList.Count);
                // Progress events are raised only after every stage has finished, so each handler
                // sees a note with its final attachment list. With no subscriber nothing happens.
                foreach (var item in NoteItemList)
                {
                    if (AnalysisProgressEvent != null)
                    {
                        AnalysisProgressEvent(item);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the stages ends the method here. It is only logged at info
                // level, with message and stack.
                LogMessager.WriteInfo(String.Format("query hight note failed.Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }
        }

    }

}
