/*
 * Reads the encryption metadata of locked note attachments from the notes SQLite database and
 * collects the backup file paths of those attachments and their preview rows. It also adjusts a
 * target notes database after rows have been copied into it from a source database. The
 * copy-related helpers share state through `_zpkList`, which maps a target Z_PK (the key) to a
 * source Z_PK (the value), and through `_defualAccountZPK`, `_defualAccountFolderZPK`,
 * `_iosVersion` and `_sourceVersion`. `UpdateNoteInfo` drives the merge. It runs
 * `LoadTargetDefualtAccountInfo` first, and then runs the folder, attachment-link, appearance and
 * account updates inside one target transaction. Most methods catch their own exceptions and
 * either log them or ignore them, so a failing step leaves the later steps to run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;
using EncryptMgrDLL;
using iOSBackup.Manifest.Model;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// 设置备忘录附件加密信息
        /// </summary>
        /// <param name="noteModel"></param>
        /// <param name="reader"></param>
        private void SetNoteAttachmentEncryptInfo(NoteAttachment noteModel, SQLiteDataReader reader)
        {
            // Any exception here is swallowed. For example, if the model already holds these keys
            // because several rows matched, `Dictionary.Add` throws on the first key, and the
            // earlier values and `IsLocked` are left as they were.
            try
            {
                // `DBNull` is turned into a C# null, so the presence checks below can treat absent
                // and NULL columns the same way.
                object paramZASSETCRYPTOINITIALIZATIONVECTOR = reader["ZASSETCRYPTOINITIALIZATIONVECTOR"] != DBNull.Value ? reader["ZASSETCRYPTOINITIALIZATIONVECTOR"] : null;
                object paramZASSETCRYPTOTAG = reader["ZASSETCRYPTOTAG"] != DBNull.Value ? reader["ZASSETCRYPTOTAG"] : null;
                object paramZCRYPTOSALT = reader["ZCRYPTOSALT"] != DBNull.Value ? reader["ZCRYPTOSALT"] : null;
                object paramZCRYPTOWRAPPEDKEY = reader["ZCRYPTOWRAPPEDKEY"] != DBNull.Value ? reader["ZCRYPTOWRAPPEDKEY"] : null;
                object paramZCRYPTOINITIALIZATIONVECTOR = reader["ZCRYPTOINITIALIZATIONVECTOR"] != DBNull.Value ? reader["ZCRYPTOINITIALIZATIONVECTOR"] : null;
                object paramZCRYPTOTAG = reader["ZCRYPTOTAG"] != DBNull.Value ? reader["ZCRYPTOTAG"] : null;
                // The asset-specific IV and tag take precedence over the general ones. For
                // example, a NULL `ZASSETCRYPTOINITIALIZATIONVECTOR` with a non-NULL
                // `ZCRYPTOINITIALIZATIONVECTOR` yields the latter as `paramZIV`.
                object paramZIV = paramZASSETCRYPTOINITIALIZATIONVECTOR != null ? paramZASSETCRYPTOINITIALIZATIONVECTOR : paramZCRYPTOINITIALIZATIONVECTOR;
                object paramZTAG = paramZASSETCRYPTOTAG != null ? paramZASSETCRYPTOTAG : paramZCRYPTOTAG;
                // All four values are required. If any is missing, nothing is added and `IsLocked`
                // is left unchanged rather than set to false.
                if (paramZIV != null && paramZTAG != null && paramZCRYPTOSALT != null && paramZCRYPTOWRAPPEDKEY != null)
                {
                    // The raw reader values are stored under short keys: n_v holds the IV, n_t the
                    // tag, n_s the salt and n_w the wrapped key.
                    noteModel.NoteAttachmentEncryptInfo.Add("n_v", paramZIV);
                    noteModel.NoteAttachmentEncryptInfo.Add("n_t", paramZTAG);
                    noteModel.NoteAttachmentEncryptInfo.Add("n_s", paramZCRYPTOSALT);
                    noteModel.NoteAttachmentEncryptInfo.Add("n_w", paramZCRYPTOWRAPPEDKEY);
                    noteModel.IsLocked = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取解密附件
        /// </summary>
        /// <returns>返回解密路径</returns>
        public string GetUnLockAttachment(string sourcePath)
        {
            // The lookup is delegated to `LockNoteTools.FindUnLockAttach`. Its path is returned
            // only when it is non-empty and a file actually exists there.
            string unLockPath = LockNoteTools.FindUnLockAttach(sourcePath);
            if (!string.IsNullOrEmpty(unLockPath) && File.Exists(unLockPath))//解密后目标文件存在 则返回解密后目标目录路径
            {
                return unLockPath;
            }
            return "";//解密失败 或目标文件不存在 则返回空字符串
        }

        private byte[] GetUnLockContent(byte[] lockBytes, Dictionary<string, object> unLockInfo)
        {
            return null;
        }

        private bool GetUnLockInfo(SQLiteCommand sourceCmd, int item,Dictionary<string, object> info, bool isAttach = false)
        {
            return false;
        }

        /// <summary>
        /// 添加来源路径
        /// </summary>
        /// <param name="note"></param>
        private void AddLockedAttSourcePath(NoteModel note)
        {
            // Only locked notes are processed. A null or unlocked note returns at once without
            // opening any connection.
            if (note != null && note.IsLocked)
            {
                try {
                    // `OpenDBCon` opens the shared `dbConnection` that the query helpers below
                    // also use. The finally block calls `CloseDBCon(true)` even when this open
                    // returns false.
                    if (note != null && OpenDBCon(dbPath, true))
                    {
                        using (SQLiteCommand sourceCmd = new SQLiteCommand(dbConnection))
                        {
                            // Failures in this first phase are swallowed on their own, so the
                            // second phase (collecting source paths by note row) still runs.
                            try
                            {
                                if (note.AttachmentList != null)
                                {
                                    // Each attachment already on the note is looked up by its
                                    // identifier, and its encryption fields are copied from the
                                    // matching row(s).
                                    foreach (NoteAttachment model in note.AttachmentList)
                                    {
                                        sourceCmd.CommandText = "SELECT Z_PK,ZNOTE,ZMEDIA,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = @ZIDENTIFIER";
                                        sourceCmd.Parameters.AddWithValue("@ZIDENTIFIER", model.Identifer);
                                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                SetNoteAttachmentEncryptInfo(model, reader);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            { 
                            
                            }

                            // The second phase selects every object row whose ZNOTE equals the
                            // note's RowId. `RowId` is an integer, so it is concatenated into the
                            // SQL as plain digits.
                            sourceCmd.CommandText = "SELECT Z_PK,ZNOTE,ZMEDIA,ZTYPEUTI,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT WHERE ZNOTE = " + note.RowId.ToString();
                            // These locals are declared outside the loop and are overwritten by
                            // each row. A NULL column becomes -1 or an empty string.
                            int z_pk = -1;
                            int zmedia = -1;
                            string zTypeUTI = "";
                            using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    z_pk = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : -1;
                                    int zNote = reader["ZNOTE"] != DBNull.Value ? Convert.ToInt32(reader["ZNOTE"]) : -1;
                                    zmedia = reader["ZMEDIA"] != DBNull.Value ? Convert.ToInt32(reader["ZMEDIA"]) : -1;
                                    zTypeUTI = reader["ZTYPEUTI"] != DBNull.Value ? reader["ZTYPEUTI"].ToString() : "";

                                    // ZMEDIA points at the media row of this attachment row.
                                    // `QueryLockedAttachInfo` returns that row with its encryption
                                    // info and backup path, or null when the row or the crypto
                                    // columns are absent.
                                    NoteAttachment attModel = QueryLockedAttachInfo(zmedia, zTypeUTI);
                                    if (attModel != null)
                                    {
                                        note.SourceAttBackupPathList.Add(attModel);
                                    }

                                    // Preview rows are those whose ZATTACHMENT equals this row's
                                    // Z_PK. Only previews whose backup file exists are returned,
                                    // and they go into the same `SourceAttBackupPathList` as the
                                    // media entries.
                                    List<NoteAttachment> attprewModelList = QueryLockedAttachPrewList(z_pk);
                                    if (attprewModelList != null && attprewModelList.Count > 0)
                                    {
                                        note.SourceAttBackupPathList.AddRange(attprewModelList);
                                    }
                                }
                            }
                        }
                    }
                } catch (Exception) {
                }
                finally {
                    // The connection is closed on every path out of the try, including exceptions
                    // and a failed open.
                    CloseDBCon(true);
                }
            }
        }

        /// <summary>
        /// 查询加密附件预览图信息
        /// </summary>
        /// <param name="z_pk"></param>
        /// <returns></returns>
        private List<NoteAttachment> QueryLockedAttachPrewList(int z_pk)
        {
            // The list is created up front, so callers get an empty list, never null, when the
            // columns are absent, no rows match or an exception occurs.
            List<NoteAttachment> attModelList = new List<NoteAttachment>();
            try
            {
                // The command runs on the shared `dbConnection`, which must already be open. In
                // this file the caller `AddLockedAttSourcePath` opens it.
                using (SQLiteCommand sourceCmd = new SQLiteCommand(dbConnection))
                {
                    // The query runs only when the table has these crypto columns. On a schema
                    // without them the method returns the empty list.
                    if (CheckClomnsExist("ZICCLOUDSYNCINGOBJECT", new string[] { "ZASSETCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOSALT", "ZCRYPTOWRAPPEDKEY", "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" }))
                    {
                        // Rows whose ZATTACHMENT equals the given Z_PK are the preview objects
                        // linked to that attachment row.
                        sourceCmd.CommandText = "SELECT Z_PK,ZIDENTIFIER,ZFILENAME,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT WHERE ZATTACHMENT = " + z_pk.ToString();
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                NoteAttachment model = new NoteAttachment();
                                model.RowID = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : -1;
                                string identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                SetNoteAttachmentEncryptInfo(model, reader);
                                model.Identifer = identifer;
                                MBFileRecord MBFile = null;
                                // `GetNoteChildDBPath` turns the identifier into a backup file
                                // path and fills the `MBFile` record through the ref argument.
                                model.BackupPath = GetNoteChildDBPath(model.Identifer, null, ref MBFile);
                                model.MBFile = MBFile;
                                // A preview is kept only if its backup file exists on disk, so a
                                // listed entry always had a real file at the time of the check.
                                if (!string.IsNullOrEmpty(model.BackupPath) && File.Exists(model.BackupPath))
                                {
                                    attModelList.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return attModelList;
        }

        /// <summary>
        /// 查询加密附件信息
        /// </summary>
        /// <param name="z_pk"></param>
        /// <returns></returns>
        private NoteAttachment QueryLockedAttachInfo(int z_pk, string fileType = "")
        {
            // The method returns null when no row matches, when the crypto columns are absent or
            // when an exception is thrown.
            NoteAttachment model = null;
            try
            {
                using (SQLiteCommand sourceCmd = new SQLiteCommand(dbConnection))
                {
                    if (CheckClomnsExist("ZICCLOUDSYNCINGOBJECT", new string[] { "ZASSETCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOSALT", "ZCRYPTOWRAPPEDKEY", "ZCRYPTOINITIALIZATIONVECTOR", "ZCRYPTOTAG" }))
                    {
                        sourceCmd.CommandText = "SELECT ZIDENTIFIER,ZFILENAME,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG FROM ZICCLOUDSYNCINGOBJECT WHERE Z_PK = " + z_pk.ToString();
                        using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            // Only the first row is used; the loop exits through the break at the
                            // end of the body.
                            while (reader.Read())
                            {
                                model = new NoteAttachment();
                                model.RowID = z_pk;
                                string identifer = reader["ZIDENTIFIER"] != DBNull.Value ? reader["ZIDENTIFIER"].ToString() : "";
                                string fileName = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                                // When ZFILENAME is empty, the identifier stands in for the file
                                // name in the fallback path below.
                                if (string.IsNullOrEmpty(fileName))
                                {
                                    fileName = identifer;
                                }
                                SetNoteAttachmentEncryptInfo(model, reader);
                                model.Identifer = identifer;
                                MBFileRecord MBFile = null;

                                model.BackupPath = GetNoteChildDBPath(model.Identifer, null, ref MBFile);
                                // If the path built from the identifier alone does not exist, a
                                // second lookup uses "identifier/fileName". For example,
                                // identifier A1 with file name IMG.jpeg gives A1/IMG.jpeg, and
                                // with an empty file name gives A1/A1. `MBFile` is reset first so
                                // that a record from the first lookup is not kept. Unlike the
                                // preview list, the model is returned even if this second path
                                // does not exist either.
                                if (!File.Exists(model.BackupPath))
                                {
                                    MBFile = null;
                                    model.BackupPath = GetNoteChildDBPath(string.Format("{0}/{1}", model.Identifer, fileName), null, ref MBFile);
                                }
                                model.MBFile = MBFile;
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
            return model;
        }

        /// <summary>
        /// 获取文件拓展名
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetFileSuffix(string type)
        {
            string suffix = "";
            // Matching is case-insensitive through `ToLower`, so "Public.JPEG" gives ".jpeg". Any
            // unlisted type gives an empty string, and a null type throws `NullReferenceException`
            // before the switch.
            switch (type.ToLower())
            {
                case "public.mpeg-4":
                    suffix = ".mp4";
                    break;
                case "public.jpeg":
                    suffix = ".jpeg";
                    break;
                case "public.png":
                    suffix = ".png";
                    break;
                case "com.apple.quicktime-movie":
                    suffix = ".mov";
                    break;
                case "public.mp3":
                    suffix = ".mp3";
                    break;
                case "public.mpeg-4-audio":
                    suffix = ".m4a";
                    break;
            }
            return suffix;
        }


        /// <summary>
        /// 更新表ZICNOTEDATA/ZICACCOUNT/ZICCLOUDSYNCINGOBJEC信息
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void UpdateNoteInfo(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                // With no mapped rows there is nothing to adjust, and no transaction is opened.
                if (_zpkList.Count == 0)
                {
                    return;
                }
                // The transaction is on the target connection only. The reads through `sourceCmd`
                // are not part of it.
                using (SQLiteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
                {
                    try
                    {
                        // The four update steps run only when both the default account key and the
                        // default folder key are positive after this call.
                        LoadTargetDefualtAccountInfo(targetCmd);
                        if(_defualAccountZPK > 0 && _defualAccountFolderZPK > 0)
                        {
                            // Each of the four helpers catches and logs its own exceptions, so one
                            // failing step does not stop the next ones from running.
                            UpdateLockedFolder(sourceCmd, targetCmd);
                            // 附件是否删除信息更新
                            UpdateZATTACHMENT1(sourceCmd, targetCmd);
                            // 处理接受的共享的笔记 ZAPPEARANCETYPE 为NULL
                            UpdateZAPPEARANCETYPE(targetCmd);
                            // 更新Account 信息
                            UpdateAccountInfo(sourceCmd, targetCmd);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions that the helpers do not catch reach this point, such as
                        // those from `LoadTargetDefualtAccountInfo`.
                        LogMessager.WriteInfo("----Error----:UpdateNoteInfo Exception:" + ex.ToString());
                        sqlTransaction.Rollback();
                    }
                    sqlTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // This outer handler logs failures from beginning or committing the transaction,
                // or from the rollback path.
                LogMessager.WriteInfo("UpdateNoteInfo Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新LockedFolder
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void UpdateLockedFolder(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                if (_zpkList.Count == 0)
                {
                    return;
                }
                // The target's iteration count for the default account row is read first. If it
                // already equals 20000, the method returns without touching the target.
                targetCmd.CommandText = "select ZCRYPTOITERATIONCOUNT from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER= @DEFUALTACCOUNTZIDENTIFIER";
                targetCmd.Parameters.AddWithValue("@DEFUALTACCOUNTZIDENTIFIER", DefualtAccountZIDENTIFIER);
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int iCount = reader["ZCRYPTOITERATIONCOUNT"] != DBNull.Value ? Convert.ToInt32(reader["ZCRYPTOITERATIONCOUNT"]) : 0;
                        if (iCount == 20000)
                        {
                            return;
                        }
                    }
                }
                // The same row is then read from the source. The salt, hint and verifier are
                // copied into the target only when the source count is 20000. For example, target
                // 0 and source 20000 leads to an update, while target 0 and source 0 leads to
                // none.
                sourceCmd.CommandText = "select ZCRYPTOITERATIONCOUNT,ZCRYPTOSALT,ZPASSWORDHINT,ZCRYPTOVERIFIER from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER= @DEFUALTACCOUNTZIDENTIFIER";
                sourceCmd.Parameters.AddWithValue("@DEFUALTACCOUNTZIDENTIFIER", DefualtAccountZIDENTIFIER);
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int iCount = reader["ZCRYPTOITERATIONCOUNT"] != DBNull.Value ? Convert.ToInt32(reader["ZCRYPTOITERATIONCOUNT"]) : 0;
                        if (iCount == 20000)
                        {
                            // The update reuses the `@DEFUALTACCOUNTZIDENTIFIER` parameter that
                            // was added to `targetCmd` for the first query. The values are copied
                            // exactly as read, including `DBNull`.
                            string sql = "update ZICCLOUDSYNCINGOBJECT set ZCRYPTOITERATIONCOUNT=20000,ZCRYPTOSALT = @ZCRYPTOSALT,ZPASSWORDHINT = @ZPASSWORDHINT,ZCRYPTOVERIFIER = @ZCRYPTOVERIFIER where ZIDENTIFIER= @DEFUALTACCOUNTZIDENTIFIER";
                            targetCmd.CommandText = sql;
                            targetCmd.Parameters.AddWithValue("@ZCRYPTOSALT", reader["ZCRYPTOSALT"]);
                            targetCmd.Parameters.AddWithValue("@ZPASSWORDHINT", reader["ZPASSWORDHINT"]);
                            targetCmd.Parameters.AddWithValue("@ZCRYPTOVERIFIER", reader["ZCRYPTOVERIFIER"]);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so `UpdateNoteInfo` continues with the next
                // step.
                LogMessager.WriteError("UpdateLockedFolder Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新ZATTACHMENT1 附件是否删除信息
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void UpdateZATTACHMENT1(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                // This step runs only for a target with iOS major version 13 or later and only
                // when rows have been mapped.
                if (_zpkList.Count > 0 && (_iosVersion.Major >= 13))
                {
                    // Every source row that links to another row through ZATTACHMENT1 is read, and
                    // its link is translated into target keys.
                    sourceCmd.CommandText = "select Z_PK,ZATTACHMENT1 from ZICCLOUDSYNCINGOBJECT where ZATTACHMENT1 NOT NULL";
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int z_pk = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : -1;
                            int z_attachment1 = reader["ZATTACHMENT1"] != DBNull.Value ? Convert.ToInt32(reader["ZATTACHMENT1"]) : -1;
                            if (z_pk > 0)
                            {
                                int target_z_pk = -1;
                                int target_attachment1 = -1;
                                // `_zpkList` is keyed by target Z_PK, so both source keys are
                                // found by scanning the values. For example, with the map {105→5,
                                // 110→9}, the source row 5 with ZATTACHMENT1 9 gives the target
                                // row 105 with ZATTACHMENT1 set to 110.
                                foreach (KeyValuePair<int, int> item in _zpkList)
                                {
                                    if (item.Value == z_pk)
                                    {
                                        target_z_pk = item.Key;
                                    }
                                    if (item.Value == z_attachment1)
                                    {
                                        target_attachment1 = item.Key;
                                    }
                                    // The scan stops as soon as both target keys are found. If
                                    // several target keys map to the same source key, the first
                                    // one found wins.
                                    if (target_z_pk > 0 && target_attachment1 > 0)
                                    {
                                        break;
                                    }
                                }
                                // The link is written only when both ends were mapped. Links to
                                // rows that were not copied are left unchanged in the target.
                                if (target_z_pk > 0 && target_attachment1 > 0)
                                {
                                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZATTACHMENT1=@ZATTACHMENT1 where Z_PK = @Z_PK";
                                    targetCmd.Parameters.AddWithValue("@ZATTACHMENT1", target_attachment1);
                                    targetCmd.Parameters.AddWithValue("@Z_PK", target_z_pk);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("UpdateZATTACHMENT1 Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新Account相关的表字段AND移动文件并添加相关数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void UpdateAccountInfo(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                // `exstItem` refers to the same dictionary as `_zpkList`; it is not a copy.
                Dictionary<int, int> exstItem = _zpkList;
                if (exstItem.Count > 0 && (_iosVersion.Major >= 13))
                {
                    int localDefualtZpk = _defualAccountZPK;
                    int localDefualtFOLDERZpk = _defualAccountFolderZPK;
                    if (localDefualtZpk > 0 && localDefualtFOLDERZpk > 0)
                    {
                        List<int> noteList = new List<int>();
                        // The target rows whose entity is ICNote are found through the entity
                        // number looked up by name in Z_PRIMARYKEY. Only those that are keys in
                        // the map, meaning rows brought over from the source, are kept.
                        targetCmd.CommandText = "select Z_PK from ZICCLOUDSYNCINGOBJECT where  z_ent in (select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNote')";
                        using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int noteId = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : -1;
                                if (noteId > 0 && exstItem.ContainsKey(noteId))
                                {
                                    noteList.Add(noteId);
                                }
                            }
                        }
                        // The kept keys are joined with commas. For example, [12, 15, 20] becomes
                        // "12,15,20", which is then used in the IN clause.
                        string zpkIdList = "";
                        for (int i = 0; i < noteList.Count; i++)
                        {
                            if (i > 0)
                            {
                                zpkIdList += "," + noteList[i].ToString();
                            }
                            else
                            {
                                zpkIdList += noteList[i].ToString();
                            }
                        }
                        // If no copied notes were found, the string stays empty and no update is
                        // issued.
                        if (!string.IsNullOrEmpty(zpkIdList))
                        {
                            // For iOS 15 and later the account reference column is ZACCOUNT7, and
                            // for earlier versions it is ZACCOUNT3. In both cases the notes are
                            // moved to the default account and its default folder.
                            if (_iosVersion.Major >= 15)
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZACCOUNT7=@ZACCOUNT7,ZFOLDER=@ZFOLDER where Z_PK in (" + zpkIdList + ")";
                                targetCmd.Parameters.AddWithValue("@ZACCOUNT7", localDefualtZpk);
                            }
                            else
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZACCOUNT3=@ZACCOUNT3,ZFOLDER=@ZFOLDER where Z_PK in (" + zpkIdList + ")";
                                targetCmd.Parameters.AddWithValue("@ZACCOUNT3", localDefualtZpk);
                            }
                            targetCmd.Parameters.AddWithValue("@ZFOLDER", localDefualtFOLDERZpk);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("UpdateAccountInfo Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新ZAPPEARANCETYPE
        /// </summary>
        /// <param name="targetCmd"></param>
        private void UpdateZAPPEARANCETYPE(SQLiteCommand targetCmd)
        {
            try
            {
                // This step runs under the same conditions as `UpdateZATTACHMENT1`: mapped rows
                // exist and the target's iOS major version is 13 or later.
                if (_zpkList.Count > 0 && (_iosVersion.Major >= 13))
                {
                    // 处理接受的共享的笔记 ZAPPEARANCETYPE 为NULL
                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZAPPEARANCETYPE = 0 where ZATTACHMENT NOT NULL AND ZAPPEARANCETYPE IS NULL";
                    // The update is not limited to mapped rows. Every target row that has a
                    // ZATTACHMENT and a NULL ZAPPEARANCETYPE gets 0.
                    targetCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("UpdateZATTACHMENT1 Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新本地账户下的共享的内容 暂未启用
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void UpdateLocalFolder(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            try
            {
                // The target's column list drives the INSERT built below, so every target column
                // is looked up by name in the source row.
                Dictionary<string, string> dicTable = GetTableInfoList(targetCmd.Connection, "ZICCLOUDSYNCINGOBJECT");
                int localIdentifier4Zent = -1;
                // The target's entity number for ICAccount is used to stamp the Z_ENT of the
                // copied rows. If it is not found, the method does nothing.
                targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAccount'";
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        localIdentifier4Zent = reader.GetInt32(0);
                    }
                }
                if (localIdentifier4Zent > 0)
                {
                    // Databases whose version equals exactly 9.0.0 keep the identifier in
                    // ZIDENTIFIER4; all other versions use ZIDENTIFIER.
                    string sIdUid = _sourceVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                    string iIdUid = _iosVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                    int localDefualtZpk = _defualAccountZPK;
                    // The source query selects the ICFolder rows whose ZACCOUNT4 is the Z_PK of
                    // the row identified as LocalAccount.
                    sourceCmd.CommandText = "select * from ZICCLOUDSYNCINGOBJECT where  z_ent in (select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICFolder') AND ZACCOUNT4 = (select Z_PK from ZICCLOUDSYNCINGOBJECT where " + sIdUid + "= 'LocalAccount')";
                    using (SQLiteDataReader selectReader = sourceCmd.ExecuteReader())
                    {
                        while (selectReader.Read())
                        {
                            targetCmd.CommandText = "select z_pk from ZICCLOUDSYNCINGOBJECT where " + sIdUid + "= @ZIDENTIFIER)";
                            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", selectReader[iIdUid]);
                            bool isExistLocalAccout = false;
                            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    isExistLocalAccout = true;
                                }
                            }
                            if (!isExistLocalAccout)
                            {
                                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        string insertSql = "insert into ZICCLOUDSYNCINGOBJECT({0}) value({1})";
                                        string filedSql = "";
                                        string filedValSql = "";
                                        bool isOne = true;
                                        int oldZpk = -1;
                                        // One column name and one parameter are added for every
                                        // target column other than Z_PK. The source Z_PK is kept
                                        // aside as `oldZpk` for the key mapping.
                                        foreach (var column in dicTable)
                                        {
                                            string fieldName = column.Key;
                                            if (fieldName.ToLower().Equals("Z_PK"))
                                            {
                                                oldZpk = reader[fieldName] != DBNull.Value ? Convert.ToInt32(reader[fieldName]) : -1;
                                            }
                                            else
                                            {
                                                if (isOne)
                                                {
                                                    filedSql += fieldName;
                                                    filedValSql += "@" + fieldName;
                                                    isOne = false;
                                                }
                                                else
                                                {
                                                    filedSql += "," + fieldName;
                                                    filedValSql += ",@" + fieldName;
                                                }
                                                try
                                                {
                                                    object fieldVal = reader[fieldName];
                                                    if (fieldName.ToUpper().Equals("Z_ENT"))
                                                    {
                                                        // Z_ENT is replaced with the target's ICAccount
                                                        // entity number, and ZACCOUNT4 and ZOWNER are
                                                        // pointed at the target's default account key.
                                                        fieldVal = localIdentifier4Zent;
                                                    }
                                                    if (fieldName.ToUpper().Equals("ZACCOUNT4"))
                                                    {
                                                        fieldVal = localDefualtZpk;
                                                    }
                                                    if (fieldName.ToUpper().Equals("ZOWNER"))
                                                    {
                                                        fieldVal = localDefualtZpk;
                                                    }
                                                    targetCmd.Parameters.AddWithValue("@" + fieldName, fieldVal);
                                                }
                                                catch (Exception)
                                                {
                                                    // If reading the column from the source row throws,
                                                    // for example because the source lacks that column,
                                                    // NULL is bound instead.
                                                    targetCmd.Parameters.AddWithValue("@" + fieldName, DBNull.Value);
                                                }
                                            }
                                        }

                                        insertSql = string.Format(insertSql, filedSql, filedValSql);
                                        if (targetCmd.ExecuteNonQuery() > 0)
                                        {
                                            // ZPK 映射
                                            targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                            // `LAST_INSERT_ROWID()` returns the rowid of the last
                                            // insert on this connection, which becomes the target
                                            // Z_PK for the mapping.
                                            var insertId = targetCmd.ExecuteScalar();
                                            if (insertId != null)
                                            {
                                                int afterInsertZpk = Convert.ToInt32(insertId);
                                                // The new target key is mapped back to the source
                                                // key only when both are positive and the target key
                                                // is not already in the map, so `Dictionary.Add`
                                                // cannot throw on a duplicate.
                                                if (oldZpk > 0 && afterInsertZpk > 0 && !_zpkList.ContainsKey(afterInsertZpk))
                                                {
                                                    _zpkList.Add(afterInsertZpk, oldZpk);
                                                }
                                                // 更改 Z_PRIMARYKEY 的最大值
                                                targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                                targetCmd.Parameters.AddWithValue("@Z_MAX", afterInsertZpk);
                                                targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudSyncingObject");
                                                targetCmd.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("UpdateLocalFolder Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// 检查备忘录是否已存在
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <returns></returns>
        private bool CheckedTargetIsExistZIDENTIFIER(int item, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // The method returns true when the target has a row whose identifier equals that of
            // the source row with Z_PK `item`. If an exception is thrown afterwards, it still
            // returns whatever value had been set before the exception.
            bool isInsert = false;
            try
            {
                string sZIDENTIFIER = "";
                string tZIDENTIFIER = "";
                // The identifier column is chosen separately for the source (from
                // `_sourceVersion`) and for the target (from `_iosVersion`), because exactly 9.0.0
                // uses ZIDENTIFIER4.
                string sIdUid = _sourceVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                int itemSZMARKEDFORDELETION = -1;
                sourceCmd.CommandText = "select z_pk," + sIdUid + ",ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where z_pk = @zpk";
                sourceCmd.Parameters.AddWithValue("@zpk", item);
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (_sourceVersion == new Version("9.0.0"))
                        {
                            sZIDENTIFIER = reader["ZIDENTIFIER4"].ToString();
                        }
                        else
                        {
                            sZIDENTIFIER = reader["ZIDENTIFIER"].ToString();
                        }
                        // A NULL deletion flag is read as -1, so a NULL flag compares equal to
                        // another NULL flag.
                        itemSZMARKEDFORDELETION = reader["ZMARKEDFORDELETION"] != DBNull.Value ? Convert.ToInt32(reader["ZMARKEDFORDELETION"]) : -1;
                    }
                }
                string tIdUid = _iosVersion == new Version("9.0.0") ? "ZIDENTIFIER4" : "ZIDENTIFIER";
                tZIDENTIFIER = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where " + tIdUid + " = @TZIDENTIFIER";
                targetCmd.CommandText = tZIDENTIFIER;
                targetCmd.Parameters.AddWithValue("@TZIDENTIFIER", sZIDENTIFIER);
                int itemTZMARKEDFORDELETION = -1;
                int targetZpk = -1;
                using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL ZMARKEDFORDELETION is read as -1, the same as for the source flag.
                        int tzpk = reader.GetInt32(0);
                        itemTZMARKEDFORDELETION = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
                        // The first matching target row with a positive Z_PK decides both the
                        // result and which row may be updated below.
                        if (tzpk > 0)
                        {
                            targetZpk = tzpk;
                            isInsert = true;
                            break;
                        }
                    }
                }
                if (isInsert && (itemSZMARKEDFORDELETION != itemTZMARKEDFORDELETION))// 权重表中存在时 如果是标记是否删除不一致也认为存在
                {
                    // When the deletion flags differ, the source flag is written into the target
                    // and the row is moved to the default folder. For example, source 1 and target
                    // 0 writes 1, and a NULL source flag writes -1. Without a positive default
                    // folder key only a warning is logged, and true is still returned.
                    int localDefualtFOLDERZpk = _defualAccountFolderZPK;
                    if (localDefualtFOLDERZpk > 0)
                    {
                        targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION,ZFOLDER=@ZFOLDER where Z_PK = @Z_PK";
                        targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", itemSZMARKEDFORDELETION);
                        targetCmd.Parameters.AddWithValue("@ZFOLDER", localDefualtFOLDERZpk);
                        targetCmd.Parameters.AddWithValue("@Z_PK", targetZpk);
                        targetCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        LogMessager.WriteWarn("CheckedTargetIsExistZIDENTIFIER localDefualtFOLDERZpk Not Exist");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, as a warning, and the method still returns its
                // current result.
                LogMessager.WriteWarn("CheckedTargetIsExistZIDENTIFIER Exception:" + ex.Message);
            }
            return isInsert;
        }

        /// <summary>
        /// 获取表字段信息
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetTableInfoList(SQLiteConnection connection, string tableName)
        {
            Dictionary<string, string> dicTable = new Dictionary<string, string>();
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + tableName + ")", connection))
                {
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            dicTable.Add(dr["name"].ToString(), dr["type"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the dictionary is returned with the columns read so far, possibly none,
                // so the caller always receives a non-null dictionary.
                LogMessager.WriteInfo("GetTableInfoList " + tableName + " Exception :" + ex.ToString());
            }
            return dicTable;
        }
    }
}
