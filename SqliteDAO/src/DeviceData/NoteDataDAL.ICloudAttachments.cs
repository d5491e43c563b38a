/*
 * Writes iCloud-style note attachment rows into a target Notes SQLite database and finds which
 * account and folder new notes should belong to. LoadTargetDefualtAccountInfo picks an account
 * row, then GetDefualtFolderZPK finds that account's default folder. InsertICloudAttachRecords
 * builds, for each attachment, an attachment row, a media row and optional preview-image rows, all
 * through InsertICloudAttachRecordItem. The rows are linked by Z_PK values read back after each
 * insert. Every method shares one SQLiteCommand, overwriting its CommandText and adding parameters
 * to it, and column names depend on the shared _iosVersion field.
 */
using ToolsHelper;
using ToolsHelper.SysLog;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 备忘录
    /// </summary>
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        public delegate void AnalysisFolderHanlder(NoteFolderModel folderModel);

        public delegate void AnalysisProgressHanlder(NoteModel noteItem);


        /// <summary>
        /// Stores the chosen account's Z_PK in _defualAccountZPK and, when found, its default
        /// folder's Z_PK in _defualAccountFolderZPK; errors are logged and swallowed, so those
        /// fields may keep earlier or partial values.
        /// </summary>
        private void LoadTargetDefualtAccountInfo(SQLiteCommand targetCmd)
        {
            int accountPk = -1;
            string defaultIdentifier = "";
            try
            {
                // Only an exact Version match with 9.0.0 reads ZIDENTIFIER4; any other version,
                // including 9.1, reads ZIDENTIFIER.
                string strZIdentifier = _iosVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                // Z_PRIMARYKEY maps entity names to Z_ENT numbers, so this selects every account
                // row without hard-coding the entity number.
                targetCmd.CommandText = "select * from ZICCLOUDSYNCINGOBJECT where  z_ent in (select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAccount')";
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string accountIdentifier = reader[strZIdentifier] != DBNull.Value ? reader[strZIdentifier].ToString() : "";
                        // The first row is taken as a fallback, and any row identified as
                        // "LocalAccount" replaces it; with several such rows the last one read
                        // wins. If the first row has a null Z_PK, accountPk stays -1 and the next
                        // row is taken instead.
                        if (accountPk == -1|| accountIdentifier.Equals("LocalAccount"))
                        {
                            defaultIdentifier = accountIdentifier;
                            accountPk = reader["Z_PK"] != DBNull.Value
                            ? Convert.ToInt32(reader["Z_PK"]) : -1;
                        }
                    }
                }

                // Assigned even when no account was found, leaving -1.
                _defualAccountZPK = accountPk;
                // An empty identifier does not overwrite a value already held in
                // DefualtAccountZIDENTIFIER.
                if (!string.IsNullOrEmpty(defaultIdentifier))
                {
                    DefualtAccountZIDENTIFIER = defaultIdentifier;
                }
                // The folder lookup runs only for a real positive key, so -1 never reaches the
                // ZOWNER filter.
                if (_defualAccountZPK > 0)
                {
                    _defualAccountFolderZPK = GetDefualtFolderZPK(targetCmd, _defualAccountZPK);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("GetLocalAccountZPK Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the Z_PK of the first folder owned by account zpk whose identifier starts with
        /// "DefaultFolder-", or -1 when there is none or the query fails.
        /// </summary>
        private int GetDefualtFolderZPK(SQLiteCommand targetCmd, int zpk)
        {
            int folderPk = -1;
            try
            {
                string strZIdentifier = _iosVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                targetCmd.CommandText = string.Format("select Z_PK from ZICCLOUDSYNCINGOBJECT where {0} like 'DefaultFolder-%' and ZOWNER=@ZOWNER", strZIdentifier);
                targetCmd.Parameters.AddWithValue("@ZOWNER", zpk);
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        folderPk = reader["Z_PK"] != DBNull.Value
                        ? Convert.ToInt32(reader["Z_PK"]) : -1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("GetLocalAccountDefualtFolderZPK Exception:" + ex.ToString());
            }
            return folderPk;
        }


        /// <summary>
        /// For each attachment: it inserts an attachment row linked to note z_note and a media row
        /// holding the file. It then points the attachment at the media row and adds one preview
        /// row per entry in AttachProptiesDict. The media and preview entries, with their relative
        /// paths, are appended to _noteAttList. A failing attachment is logged and skipped, and the
        /// loop goes on to the next.
        /// </summary>
        private void InsertICloudAttachRecords(NoteModel item, int z_note, SQLiteCommand targetCmd)
        {
            try
            {
                if (item.AttachmentList != null)
                {
                    foreach (NoteAttachment att in item.AttachmentList)
                    {
                        try
                        {
                            //添加Attachment记录
                            string identifier = Guid.NewGuid().ToString().ToUpper();
                            InsertICloudAttachRecordItem(att, -1, z_note, -1, 0, targetCmd, identifier);
                            // RowID is set only by a successful insert, so the media and preview
                            // steps run only once the attachment row exists.
                            if (att.RowID > 0)
                            {
                                //添加media记录
                                NoteAttachment media = new NoteAttachment
                                {
                                    BackupPath = att.BackupPath,
                                    ModifyDate = att.ModifyDate
                                };
                                string identifierMedia = Guid.NewGuid().ToString().ToUpper();
                                // Type 1 gives the media row the ICMedia entity and its own GUID
                                // as ZFILENAME; it stays linked to the note rather than to the
                                // attachment.
                                InsertICloudAttachRecordItem(media, -1, z_note, -1, 1, targetCmd, identifierMedia);
                                if (media.RowID > 0)
                                {
                                    // The attachment row is inserted before its media row exists,
                                    // so its ZMEDIA is filled in afterwards with the media row's
                                    // key.
                                    UpdateICloudAttachMediaID(att.RowID, media.RowID, targetCmd);
                                    //记录media的文件地址
                                    media.DBPath = string.Format(@"Media/{0}/{1}", identifierMedia, identifierMedia + this.GetFileSuffix(att.UTI));
                                    _noteAttList.Add(media);
                                    //添加图片预览记录
                                    if (att.AttachProptiesDict != null)
                                    {
                                        int pageNo = 1;
                                        foreach (KeyValuePair<string, object> kv in att.AttachProptiesDict)
                                        {
                                            NoteAttachment preview = new NoteAttachment();
                                            preview.ModifyDate = att.ModifyDate;
                                            preview.BackupPath = kv.Key;
                                            // Each dictionary key is the preview's backup path;
                                            // its value supplies Width and Height. A missing or
                                            // unconvertible value falls back to pageNo, so the
                                            // second entry with no sizes yields "2x2-0", while 640
                                            // by 480 yields "640x480-0".
                                            string identifierPreview = this.GetValue<int>(kv.Value as Dictionary<string, object>, @"Width", pageNo) + @"x" + this.GetValue<int>(kv.Value as Dictionary<string, object>, @"Height", pageNo) + "-0";
                                            // Prefixing the attachment's GUID ties the preview
                                            // identifier to its attachment, for example
                                            // "G-640x480-0".
                                            identifierPreview = identifier + "-" + identifierPreview;
                                            // Preview rows are linked through ZATTACHMENT to the
                                            // attachment row and get no note or media link.
                                            InsertICloudAttachRecordItem(preview, att.RowID, -1, -1, 2, targetCmd, identifierPreview);
                                            if (preview.RowID > 0)
                                            {
                                                preview.DBPath = string.Format(@"Previews/{0}.png", identifierPreview);
                                                _noteAttList.Add(preview);
                                            }
                                            pageNo++;
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteError("InsertICloudAttachRecords Item Failed:" + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inserts one row with type 0 = ICAttachment, 1 = ICMedia, 2 = ICAttachmentPreviewImage. A
        /// value of -1 for zNOTE or zMEDIA stores NULL. z_pk is used as ZATTACHMENT only for type
        /// 2. On success, the new Z_PK is written back to att.RowID.
        /// </summary>
        private void InsertICloudAttachRecordItem(NoteAttachment att, int z_pk, int zNOTE, int zMEDIA, int type, SQLiteCommand targetCmd, 
            string guid){
            int zPK = -1;
            string count_sql = "insert into ZICCLOUDSYNCINGOBJECT(Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZMINIMUMSUPPORTEDNOTESVERSION,ZNEEDSINITIALFETCHFROMCLOUD,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZMEDIA,ZNOTE,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZCREATIONDATE1,ZIDENTIFIER,ZFILENAME,ZATTACHMENT,ZTYPEUTI) values(@Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZMEDIA,@ZNOTE,@ZDURATION,@ZMODIFICATIONDATE,@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZCREATIONDATE1,@ZIDENTIFIER,@ZFILENAME,@ZATTACHMENT,@ZTYPEUTI)";
            // Below iOS 10 the insert leaves out ZMINIMUMSUPPORTEDNOTESVERSION. Replacing
            // "ZCREATIONDATE1" renames both the column and the @ZCREATIONDATE1 placeholder to
            // ZCREATIONDATE.
            if (_iosVersion.Major < 10)
            {
                count_sql = count_sql.Replace(",@ZMINIMUMSUPPORTEDNOTESVERSION", "");
                count_sql = count_sql.Replace(",ZMINIMUMSUPPORTEDNOTESVERSION", "");
                count_sql = count_sql.Replace("ZCREATIONDATE1", "ZCREATIONDATE");
            }
            object zZNote = zNOTE;
            if(zNOTE == -1)
            {
                zZNote = DBNull.Value;
            }
            object zMedia = zMEDIA;
            if (zMEDIA == -1)
            {
                zMedia = DBNull.Value;
            }
            
            // The entity number is looked up on the same command first; CommandText is replaced by
            // the insert later, and the lookup's parameter stays in the collection.
            targetCmd.CommandText = "select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME=@Z_NAME";
            targetCmd.Parameters.AddWithValue("@Z_NAME", type == 1 ? "ICMedia" : type == 2 ? "ICAttachmentPreviewImage" : "ICAttachment");
            object eNT = targetCmd.ExecuteScalar();
            targetCmd.Parameters.AddWithValue("@Z_ENT", eNT);
            targetCmd.Parameters.AddWithValue("@Z_OPT", 4);
            targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
            // The creation-date parameter name must match the SQL text chosen above for the same
            // version.
            if (_iosVersion.Major >= 10)
            {
                targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", att.ModifyDate);
            }else
            {
                targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", att.ModifyDate);
            }
            targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", 0);
            targetCmd.Parameters.AddWithValue("@ZCHECKEDFORLOCATION", 1);
            object zFILESIZE = DBNull.Value;
            // A size of zero or less is stored as NULL rather than as 0.
            if (att.FileSize > 0)
            {
                zFILESIZE = att.FileSize;
            }
            targetCmd.Parameters.AddWithValue("@ZFILESIZE", zFILESIZE);
            targetCmd.Parameters.AddWithValue("@ZORIENTATION", 0);
            targetCmd.Parameters.AddWithValue("@ZSECTION", 1);

            targetCmd.Parameters.AddWithValue("@ZMEDIA", zMedia);
            targetCmd.Parameters.AddWithValue("@ZNOTE", zZNote);
            targetCmd.Parameters.AddWithValue("@ZDURATION", att.Duration);
            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", att.ModifyDate);
            targetCmd.Parameters.AddWithValue("@ZORIGINX", 0.0);
            targetCmd.Parameters.AddWithValue("@ZORIGINY", 0.0);
            targetCmd.Parameters.AddWithValue("@ZPREVIEWUPDATEDATE", att.ModifyDate);
            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", guid);
            if (type == 2 && z_pk > 0)
            {
                targetCmd.Parameters.AddWithValue("@ZATTACHMENT", z_pk);
            }else
            {
                targetCmd.Parameters.AddWithValue("@ZATTACHMENT", DBNull.Value);
            }
            if (type == 1)
            {
                targetCmd.Parameters.AddWithValue("@ZFILENAME", guid);
            }else
            {
                targetCmd.Parameters.AddWithValue("@ZFILENAME", DBNull.Value);
            }
            if (type == 0&&!string.IsNullOrEmpty(att.UTI))
            {
                targetCmd.Parameters.AddWithValue("@ZTYPEUTI", att.UTI);
            }else
            {
                targetCmd.Parameters.AddWithValue("@ZTYPEUTI", DBNull.Value);
            }
            targetCmd.CommandText = count_sql;
            if (targetCmd.ExecuteNonQuery() > 0)
            {
                // LAST_INSERT_ROWID returns the key of the row just inserted on this connection,
                // which callers use to link later rows.
                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                object zlastObj = targetCmd.ExecuteScalar();
                if (zlastObj != null)
                {
                    zPK = Convert.ToInt32(zlastObj);
                    att.RowID = zPK;
                }
            }
        }

        /// <summary>
        /// Links attachment row z_pk to media row mediaId by setting its ZMEDIA column.
        /// </summary>
        private void UpdateICloudAttachMediaID(int z_pk, int mediaId, SQLiteCommand targetCmd)
        {
            targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMEDIA = @ZMEDIA where Z_PK = @Z_PK";
            targetCmd.Parameters.AddWithValue("@ZMEDIA", mediaId);
            targetCmd.Parameters.AddWithValue("@Z_PK", z_pk);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Converts dict[key] with Convert.ChangeType, so a string "640" becomes 640. It returns
        /// def when dict is null, the key is missing or the conversion throws.
        /// </summary>
        private T GetValue<T>(Dictionary<string, object> dict,string key, T def = default(T))
        {
            try
            {
                if (dict != null && dict.ContainsKey(key))
                    return (T)Convert.ChangeType(dict[key], typeof(T));
            }
            catch (Exception)
            {
            }


            return def;
        }
    }
}
