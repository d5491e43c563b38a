/*
 * Reads recordings from a backup's voice memo SQLite database and writes recordings into it,
 * including rows merged from a second (source) backup and rows passed in by the caller. A
 * constructor sets the backup's major version, which picks the database key, the table (ZRECORDING
 * before 12, ZCLOUDRECORDING from 12) and the columns. InitNormalDataBase or InitDFUDataBase sets
 * dbPath; QueryDataBaseData then fills VoiceMemoItemList, and GetMBData matches each row to a
 * Manifest entry to find its file in the backup. A merge needs GetSourceBackupInfo before
 * MergeDadaBaseTables, which copies source rows into the target and records old and new paths in
 * voiceMemosAttaList. QueryKeyWorld lists rows by ZUNIQUEID and gives each entry a callback that
 * later computes the recording file's MD5.
 */
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// 录音数据库
    /// </summary>
    public class VoiceMemoDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// db文件的key
        /// </summary>
        public string dbKeyName;

        /// <summary>
        ///  备份的IOS系统
        /// </summary>
        private System.Version _version;

        /// <summary>
        /// 录音数据库文件路径
        /// </summary>
        public string dbPath = "";

        /// <summary>
        /// 源录音数据库文件路径
        /// </summary>
        public string sourceDBPath = "";

        /// <summary>
        /// Filled by QueryDataBaseData, which creates it when null and then only appends, so a
        /// second query adds to the rows of the first.
        /// </summary>
        public List<VoiceMemoModel> VoiceMemoItemList { get; set; }

        /// <summary>
        /// Manifest数据库列表
        /// </summary>
        private List<ManifestDataModel> _manifestDatas;

        /// <summary>
        /// 备份文件的路径
        /// </summary>
        private string currentPath;

        /// <summary>
        /// 源备份文件路径
        /// </summary>
        private string sourceBackupPath;

        /// <summary>
        /// 源备份的系统版本
        /// </summary>
        public System.Version _sourceVersion;

        private Version targetIOSVersion;

        /// <summary>
        /// Used for a normal or encrypted backup: stores the encryption flag, backup path and
        /// version, and adds EventDecrypt to EventDecryptFile (adding null leaves the event
        /// unchanged). It also sets the version on the object ManifestManager.CreateInstence
        /// returns, the same object later used to read the Manifest.
        /// </summary>
        public VoiceMemoDataDAL(string backuppath, Version iOSVersion, bool isEncrypt = false,
            Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
        {
            this._isEncrypt = isEncrypt;
            this.EventDecryptFile += EventDecrypt;
            this._backupPath = backuppath;
            this._version = iOSVersion;
            ManifestManager.CreateInstence().iosVersion = this._version;
        }
        /// <summary>
        /// Raised once for each recording that QueryDataBaseData accepts, just before it is added
        /// to VoiceMemoItemList.
        /// </summary>
        public delegate void AnalysisProgressHanlder(VoiceMemoModel photoItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Takes an already loaded Manifest list, so GetMBData skips reading the Manifest as long
        /// as the list is non-empty; the backup path is not set here.
        /// </summary>
        public VoiceMemoDataDAL(List<ManifestDataModel> manifestDatas, System.Version version)
        {
            _manifestDatas = manifestDatas;
            _version = version;
        }

        /// <summary>
        /// Sets only the version; QueryKeyWorld later supplies the backup path and encryption flag
        /// itself.
        /// </summary>
        public VoiceMemoDataDAL(Version targetIOSVersion)
        {
            _version = targetIOSVersion;
        }

        /// <summary>
        /// Maps a ZPATH written to the target database to the file it came from: the source ZPATH
        /// in InsertRecoverData, or the model's BackupPath in InsertRecovertDeletedData. Only
        /// InsertRecoverData clears it, at its start. Writes go through the indexer, so a repeated
        /// key keeps the last value.
        /// </summary>
        public Dictionary<string, string> voiceMemosAttaList = new Dictionary<string, string>();

        /// <summary>
        /// Filled with Add in InsertRecovertDeletedData, so a path already present throws.
        /// </summary>
        public Dictionary<string, string> attaDataDict = new Dictionary<string, string>();

        /// <summary>
        /// Prepares the target database for querying. The major version sets isOverTenVersion and
        /// the Manifest key of the database file; the base class then produces dbPath. Returns true
        /// only when that path is non-empty and the file exists.
        /// </summary>
        public bool InitNormalDataBase(string backupPath, bool isCheckExist = false)
        {
            // With a null version isOverTenVersion keeps whatever value it had before; from 10 up,
            // GetMBData looks for backup files in a two-character subfolder.
            if (_version != null)
            {
                if (_version.Major >= 10)
                {
                    this.isOverTenVersion = true;
                }
                else
                {
                    this.isOverTenVersion = false;
                }
            }
            bool dbExists = false;
            this.currentPath = backupPath;
            // Keys are chosen by the highest threshold reached: 17 and up, 15–16, 12–14, then
            // everything lower. For example 16.3 has Major 16 and takes the 15 branch. A null
            // version takes the same key as the lowest range.
            if (_version != null)
            {
                if (_version.Major >= 17)
                {
                    dbKeyName = "0184f304aede0effc040e5afb4acf16f210f8472";
                }
        else if (_version.Major >= 15)
                {
                    dbKeyName = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
                }
                else if (_version.Major >= 12)
                {
                    dbKeyName = "d772584b01fa324f5e88f2775869130f56a46e02";
                }
                else
                {
                    dbKeyName = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
                }
            }
            else
            {
                dbKeyName = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
            }
            // BackupChangeDataBase receives the key and the isCheckExist flag and returns the
            // database path this object will open; an empty result makes the method return false.
            this.dbPath = base.BackupChangeDataBase(DBTypeEnum.VoiceMemos, backupPath, dbKeyName, isCheckExist);
            //备份sqlite文件
            if (!string.IsNullOrEmpty(this.dbPath) && System.IO.File.Exists(this.dbPath))
            {
                dbExists = true;
            }
            // Both returns give dbExists, so the result is true exactly when the file was found.
            if (!dbExists) return false;
            return dbExists;

        }

        /// <summary>
        /// 初始化DFU数据库
        /// </summary>
        /// <returns></returns>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if(dictPath == null)
            {
                return false;
            }
            if (dictPath.ContainsKey(DBTypeEnum.VoiceMemos))
            {
                this.dbPath = dictPath[DBTypeEnum.VoiceMemos];
            }
            else
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public bool QueryDataBaseData(List<IncreasseModel> idList = null)
        {
            try
            {
                // Every entry is first marked as not compared, so IsDataAvailable can mark the
                // entries it matches during this pass.
                if (idList != null)
                {
                    idList.ForEach(p =>
                    {
                        p.IsCompared = false;
                    });
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("---------Query Voice Memo Datas----------");
                if (this.VoiceMemoItemList == null)
                {
                    this.VoiceMemoItemList = new List<VoiceMemoModel>();
                }
                // The true flag selects the target connection, dbConnection; InsertRecoverData
                // passes false to open sourceDBPath on sourceConnection.
                if (this.OpenDBCon(this.dbPath, true))
                {
                    // If neither table exists, nothing is read, and the method still closes the
                    // connection and returns true with an unchanged list.
                    if (this.CheckTableExist("ZRECORDING")|| this.CheckTableExist("ZCLOUDRECORDING"))
                    {
                        string sql = string.Empty;
                        // From 17 the query adds ZENCRYPTEDTITLE, from 12 it reads ZCLOUDRECORDING
                        // but only rows whose eviction date is NULL, and below 12 or with no
                        // version it reads ZRECORDING without the audio blob columns. In all
                        // three, ordinal 1 is ZDATE and ordinal 2 is ZDURATION, which the
                        // GetDouble calls rely on.
                        if (_version != null)
                        {
                            if (_version.Major >= 17)
                            {
                                sql = "Select Z_PK,ZDATE,ZDURATION,ZENCRYPTEDTITLE,ZCUSTOMLABEL,ZPATH,ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST" +
                              " from ZCLOUDRECORDING Where zevictiondate is null";
                            }
                            else if (_version.Major >= 12)
                            {
                                sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH,ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST" +
                               " from ZCLOUDRECORDING Where zevictiondate is null";
                            }
                            else
                            {
                                sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH,ZUNIQUEID" +
                                " from ZRECORDING";

                            }
                        }
                        else
                        {
                            sql = "Select Z_PK,ZDATE,ZDURATION,ZCUSTOMLABEL,ZPATH,ZUNIQUEID" +
                            " from ZRECORDING";

                        }

                        using (var cmd = new SQLiteCommand(sql, this.dbConnection))
                        {
                            using (var dataReader = cmd.ExecuteReader())
                            {
                                if (dataReader.HasRows)
                                {
                                    while (dataReader.Read())
                                    {
                                        // CheckSuspendThread can hold the loop here; when IsSkip
                                        // is set the loop stops, and the rows read so far stay in
                                        // the list and the method returns true.
                                        CheckSuspendThread();
                                        if (IsSkip)
                                        {
                                            break;
                                        }
                                        VoiceMemoModel voiceModel = new VoiceMemoModel();
                                        string id = dataReader["ZUNIQUEID"] != null ? dataReader["ZUNIQUEID"].ToString() : "";
                                        // IsDataAvailable receives the row's ZUNIQUEID and the new
                                        // model and decides whether this row is taken.
                                        if (IsDataAvailable(idList, id, voiceModel))
                                        {
                                            voiceModel.ZPK = dataReader["Z_PK"] != null ? Convert.ToInt32(dataReader["Z_PK"]) : 0;
                                            // GetDouble on a NULL ZDATE or ZDURATION throws, which
                                            // ends the whole query in the catch below with a false
                                            // result.
                                            var columnValue = dataReader.GetDouble(1);
                                            if (!string.IsNullOrEmpty(columnValue.ToString()))
                                            {
                                                voiceModel.Date = dataReader.GetDouble(1);
                                            }
                                            columnValue = dataReader.GetDouble(2);
                                            if (!string.IsNullOrEmpty(columnValue.ToString()))
                                            {
                                                voiceModel.Duration = dataReader.GetDouble(2);
                                            }

                                            voiceModel.Path = dataReader["ZPATH"] != null ? dataReader["ZPATH"].ToString() : "";
                                            // A NULL column comes back as DBNull, which is not
                                            // null and whose ToString is empty, so a missing label
                                            // falls through to the file name.
                                            string customLabel = dataReader["ZCUSTOMLABEL"] != null ? dataReader["ZCUSTOMLABEL"].ToString() : "";

                                            // On 17 and up a non-empty ZENCRYPTEDTITLE replaces
                                            // ZCUSTOMLABEL as the display name.
                                            if (this._version.Major >= 17)
                                            {
                                                string title = dataReader["ZENCRYPTEDTITLE"] != null ? dataReader["ZENCRYPTEDTITLE"].ToString() : "";
                                                if (!string.IsNullOrEmpty(title))
                                                {
                                                    customLabel = title;
                                                }
                                            }

                                            // For example, ZPATH "Recordings/abc.m4a" gives
                                            // FileName "abc.m4a", and that name becomes Name when
                                            // no label is found; GetMBData matches on FileName.
                                            string fileName = System.IO.Path.GetFileName(voiceModel.Path);
                                            if (!string.IsNullOrEmpty(customLabel))
                                            {
                                                voiceModel.Name = customLabel;
                                            }
                                            else
                                            {
                                                voiceModel.Name = fileName;
                                            }
                                            voiceModel.FileName = fileName;
                                            // The blobs are read only from 12, because the older
                                            // query does not select these columns; a value that is
                                            // not a byte array becomes null through the as cast.
                                            voiceModel.ZAUDIOFUTURE = _version != null && _version.Major >= 12 && dataReader["ZAUDIOFUTURE"] != DBNull.Value ? dataReader["ZAUDIOFUTURE"] as byte[] : null;
                                            voiceModel.ZAUDIODIGEST = _version != null && _version.Major >= 12 && dataReader["ZAUDIODIGEST"] != DBNull.Value ? dataReader["ZAUDIODIGEST"] as byte[] : null;
                                            // GetMBData sets BackupPath and Size and replaces Path
                                            // with the Manifest's relative path, or leaves the
                                            // model unchanged when no matching file exists.
                                            GetMBData(voiceModel);
                                            if (!string.IsNullOrEmpty(voiceModel.BackupPath))
                                            {
                                                // For encrypted backups the existence check is
                                                // skipped, so a model is kept as soon as GetMBData
                                                // has set its BackupPath.
                                                if (_isEncrypt || System.IO.File.Exists(voiceModel.BackupPath))
                                                {
                                                    if (this.AnalysisProgressEvent != null)
                                                    {
                                                        this.AnalysisProgressEvent(voiceModel);
                                                    }
                                                    this.VoiceMemoItemList.Add(voiceModel);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    CloseDBCon(true);
                }
                else
                {
                    // Only an open failure gets here; a missing table still reaches the success
                    // logging and returns true.
                    return false;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Voice Memo data count:" + this.VoiceMemoItemList.Count.ToString());
                ToolsHelper.SysLog.LogMessager.WriteInfo("---------Query Voice Memo Data end.-----------");
                return true;

            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("==================Query VoiceMemo Data Error =========");
                ToolsHelper.SysLog.LogMessager.WriteDebug("Message：" + e.Message);
                ToolsHelper.SysLog.LogMessager.WriteDebug("StackTrace:" + e.StackTrace);
                ToolsHelper.SysLog.LogMessager.WriteDebug("Source:" + e.Source);
                return false;
            }
        }

        /// <summary>
        /// 获取Manifest数据
        /// </summary>
        /// <param name="model"></param>
        private void GetMBData(VoiceMemoModel model)
        {
            if (this._manifestDatas == null || _manifestDatas.Count == 0)
            {
                string _manifestPath = this._backupPath;
                // ReadManifestDataBaseNew gets a callback that reads the Manifest database at the
                // same path.
                _manifestDatas = ManifestManager.CreateInstence().ReadManifestDataBaseNew(_manifestPath, () => ReadManifestDB(_manifestPath));
                // For an encrypted backup an empty result is retried from the DBTemp subfolder of
                // the backup path.
                if (_manifestDatas == null || !_manifestDatas.Any())
                {
                    if (this._isEncrypt)
                    {
                        _manifestPath = System.IO.Path.Combine(this._backupPath, "DBTemp");
                        _manifestDatas = ManifestManager.CreateInstence().ReadManifestDataBaseNew(_manifestPath, () => ReadManifestDB(_manifestPath));
                    }
                }
            }
            ManifestDataModel manifestmodel = null;
            // For example, FileName "abc.m4a" matches "Library/Recordings/abc.m4a". An empty
            // FileName reduces the test to "Recordings/" and takes the first such entry. Find
            // returns the first match, and a null list gives null.
            manifestmodel = _manifestDatas?.Find(m => m.FilePath.Contains("Recordings/" + model.FileName));
            if (manifestmodel != null)
            {
                string filePath = "";
                if (!string.IsNullOrEmpty(_backupPath))
                {
                    if (isOverTenVersion)
                    {
                        // From 10 the file lies in a folder named after the first two characters
                        // of the key, for example backup/ab/ab12…; older backups keep it directly
                        // in the backup folder.
                        filePath = Path.Combine(Path.Combine(_backupPath, manifestmodel.Filekey.Substring(0, 2)), manifestmodel.Filekey);
                    }
                    else
                    {
                        filePath = Path.Combine(_backupPath, manifestmodel.Filekey);
                    }
                    // When the file is missing, nothing on the model changes, so the empty
                    // BackupPath makes callers drop it.
                    if (File.Exists(filePath))
                    {
                        FileInfo info = new FileInfo(filePath);
                        model.Path = manifestmodel.FilePath;
                        model.Size = info.Length;
                        // For encrypted backups BackupPath is the unlock path that GetUnlockPath
                        // builds for this record, and OnEventDecryptFile receives the record, the
                        // current path, the encrypted file and that target path; EncryptionPath
                        // keeps the encrypted original.
                        if (_isEncrypt)
                        {
                            model.MBFile = manifestmodel.MbFileRecord;
                            model.EncryptionPath = filePath;
                            model.BackupPath = GetUnlockPath(currentPath, manifestmodel.MbFileRecord);
                            OnEventDecryptFile(manifestmodel.MbFileRecord, currentPath, filePath, model.BackupPath);
                        }
                        else
                        {
                            model.BackupPath = filePath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加载并检查源备份路径
        /// </summary>
        /// <param name="sourceVersion"></param>
        /// <param name="sourcebackupPath"></param>
        /// <returns></returns>
        public bool GetSourceBackupInfo(Version sourceVersion, string sourcebackupPath)
        {
            this.sourceBackupPath = sourcebackupPath;
            bool hasSourceDBPath = false;
            this._sourceVersion = sourceVersion;
            string dbKey = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
            // The version branches test _sourceVersion but are entered only when _version is set;
            // otherwise the lowest-range key above is kept.
            if (_version != null)
            {
                if (_sourceVersion.Major >= 17)
                {
                    dbKey = "0184f304aede0effc040e5afb4acf16f210f8472";
                }
                else if (_sourceVersion.Major >= 15)
                {
                    dbKey = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
                }
                else if (_sourceVersion.Major >= 12)
                {
                    dbKey = "d772584b01fa324f5e88f2775869130f56a46e02";
                }
            }
            if (_sourceVersion.Major >= 10)
            {
                string dbFolder = System.IO.Path.Combine(sourcebackupPath, dbKey.Substring(0, 2));
                this.sourceDBPath = System.IO.Path.Combine(dbFolder, dbKey);
            }
            else
            {
                this.sourceDBPath = System.IO.Path.Combine(sourcebackupPath, dbKey);
            }
            if (!string.IsNullOrEmpty(this.sourceDBPath))
            {
                // This replaces the path built above with whatever CheckSourceBackupIsEncrypt
                // returns for the source folder and key.
                this.sourceDBPath = this.CheckSourceBackupIsEncrypt(sourcebackupPath, dbKey);
                hasSourceDBPath = true;
            }
            return hasSourceDBPath;
        }

        /// <summary>
        /// 克隆数据库表结构
        /// </summary>
        public void CloneDataBaseTables()
        {
        }

        /// <summary>
        /// 合并数据库表
        /// </summary>
        public void MergeDadaBaseTables()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("MergeDadaBaseTables method,insert voicememo start .");
            this.InsertRecoverData();
            ToolsHelper.SysLog.LogMessager.WriteInfo("MergeDadaBaseTables method,insert voicememo end .");
        }

        /// <summary>
        /// 往目标表插入比对记录
        /// </summary>
        private void InsertRecoverData()
        {
            this.voiceMemosAttaList.Clear();
            ToolsHelper.SysLog.LogMessager.WriteInfo("InsertRecoverData method,start insert compare voicemail .");

            string _manifestPath = this.sourceBackupPath;
            // The source Manifest is read so that, after each insert, the row's file can be
            // confirmed; when that read is empty, DBTemp under the target backup path is tried.
            List<ManifestDataModel> _sourceManifestDatas = ManifestManager.CreateInstence().ReadManifestDataBaseNew(_manifestPath, () => ReadManifestDB(_manifestPath));
            if (_sourceManifestDatas == null || !_sourceManifestDatas.Any())
            {
                _manifestPath = System.IO.Path.Combine(this._backupPath, "DBTemp");
                _sourceManifestDatas = ManifestManager.CreateInstence().ReadManifestDataBaseNew(_manifestPath, () => ReadManifestDB(_manifestPath));
            }

            // The source opens first on the false flag (sourceConnection), then the target on true
            // (dbConnection); if the source fails, nothing is inserted.
            if (this.OpenDBCon(this.sourceDBPath, false))
            {
                if (this.OpenDBCon(this.dbPath, true))
                {
                    // The table name follows the target version only; the same name is used to
                    // select from the source.
                    string currentTable = "ZRECORDING";
                    if (_version.Major >= 12)
                    {
                        currentTable = "ZCLOUDRECORDING";
                    }
                    StringBuilder fields = new StringBuilder();
                    // Source columns by version: ZDATEFORSORTING exists only below 16,
                    // ZAUDIOFUTURE from 12, ZAUDIODIGEST from 15, ZENCRYPTEDTITLE and
                    // ZLOCALDURATION from 16, playback columns from 18, the last four from 26.
                    // Z_ENT, Z_OPT, ZFLAGS, ZDATE always come first, so ZDATE is always ordinal 3.
                    if (this._sourceVersion.Major >= 26)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE," +
                          "ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION,ZSILENCEREMOVERENABLED,ZPLAYBACKPOSITION," +
                          "ZPLAYBACKRATE,ZSKIPSILENCEENABLED,ZAUDIOFUTUREFLAGS,ZPLAYBACKSPEED,ZAUDIOFUTUREUUIDS");
                    }
                    else if (this._sourceVersion.Major >= 18)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE," +
                          "ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION,ZSILENCEREMOVERENABLED,ZPLAYBACKPOSITION," +
                          "ZPLAYBACKRATE");
                    }
                    else if (this._sourceVersion.Major >= 16)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE," +
                           "ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION");
                    }
                    else if (this._sourceVersion.Major >= 15)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE," +
                           "ZUNIQUEID,ZAUDIOFUTURE,ZAUDIODIGEST");
                    }
                    else if (this._sourceVersion.Major >= 12)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE," +
                           "ZUNIQUEID,ZAUDIOFUTURE");
                    }
                    else
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZEVICTIONDATE");
                    }


                    var sql = SqlCreater.CreateSql(SqlType.Select, currentTable, fields);
                    // The builder is reused for the target column list, so it must be emptied
                    // between the two statements.
                    fields.Clear();

                    // The target list follows the same thresholds but leaves out ZEVICTIONDATE, so
                    // that column is never copied from the source; the parameters added below use
                    // these column names.
                    if (_version.Major >= 26)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZUNIQUEID," +
                         "ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION,ZSILENCEREMOVERENABLED,ZPLAYBACKPOSITION," +
                         "ZPLAYBACKRATE,ZSKIPSILENCEENABLED,ZAUDIOFUTUREFLAGS,ZPLAYBACKSPEED,ZAUDIOFUTUREUUIDS");
                    }
                    else if (_version.Major >= 18)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZUNIQUEID," +
                         "ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION,ZSILENCEREMOVERENABLED,ZPLAYBACKPOSITION," +
                         "ZPLAYBACKRATE");
                    }
                    else if (_version.Major >= 16)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZUNIQUEID," +
                            "ZAUDIOFUTURE,ZAUDIODIGEST,ZENCRYPTEDTITLE,ZLOCALDURATION");
                    }
                    else if (_version.Major >= 15)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZUNIQUEID," +
                             "ZAUDIOFUTURE,ZAUDIODIGEST");
                    }
                    else if (_version.Major >= 12)
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH,ZUNIQUEID," +
                             "ZAUDIOFUTURE");
                    }
                    else
                    {
                        fields.Append("Z_ENT,Z_OPT,ZFLAGS,ZDATE,ZDATEFORSORTING,ZDURATION,ZCUSTOMLABEL,ZCUSTOMLABELFORSORTING,ZPATH");
                    }
                    var insertSql = SqlCreater.CreateSql(SqlType.Insert, currentTable, fields);

                    using (var querycmd = new System.Data.SQLite.SQLiteCommand(this.sourceConnection))
                    {
                        using (var insertcmd = new System.Data.SQLite.SQLiteCommand(this.dbConnection))
                        {
                            // Only the target connection runs in the transaction; reads from the
                            // source are outside it.
                            using (var trans = insertcmd.Connection.BeginTransaction())
                            {
                                // ClearTrigger runs before the inserts and CreateTrigger before
                                // the commit, both inside the transaction, so a rollback undoes
                                // what ClearTrigger changed in the database as well.
                                this.ClearTrigger(insertcmd);
                                querycmd.CommandText = sql;
                                insertcmd.CommandText = insertSql;
                                try
                                {
                                    using (var dataReader = querycmd.ExecuteReader())
                                    {
                                        while (dataReader.Read())
                                        {
                                            CheckSuspendThread();
                                            string zpath = "";
                                            // Source rows with a NULL ZPATH are logged and skipped
                                            // and never counted.
                                            var temppath = dataReader["ZPATH"] != DBNull.Value ? dataReader["ZPATH"]?.ToString() : null;
                                            if (temppath == null)
                                            {
                                                ToolsHelper.SysLog.LogMessager.WriteWarn("voice memo path is null, skip insert");
                                                continue;
                                            }
                                            int ordinal = 3;
                                            insertcmd.Parameters.AddWithValue("@Z_ENT", 1);
                                            // Z_ENT is always 1; Z_OPT is 6 for targets from 15
                                            // and 4 below.
                                            int z_opt = 4;
                                            if (_version.Major >= 15)
                                            {
                                                z_opt = 6;
                                            }
                                            insertcmd.Parameters.AddWithValue("@Z_OPT", z_opt);
                                            // ZFLAGS is set to 4 when either side is 16 or newer;
                                            // otherwise the source value is copied as is.
                                            if (_version.Major >= 16 || this._sourceVersion.Major >= 16)
                                            {
                                                insertcmd.Parameters.AddWithValue("@ZFLAGS", 4);
                                            }
                                            else
                                            {
                                                insertcmd.Parameters.AddWithValue("@ZFLAGS", dataReader["ZFLAGS"]);
                                            }
                                            // Reads ZDATE at ordinal 3 and leaves ordinal at 4,
                                            // which is ZDATEFORSORTING when the source is below
                                            // 16.
                                            insertcmd.Parameters.AddWithValue("@ZDATE", dataReader.GetDouble(ordinal++));

                                            // ZDATEFORSORTING is written only to targets below 16.
                                            // A source below 16 supplies its own column 4; a newer
                                            // source has none, so ordinal - 1 reads ZDATE again.
                                            // For example, source 17 into target 14 puts the ZDATE
                                            // value in both.
                                            if (_version.Major < 16)
                                            {
                                                if (this._sourceVersion.Major < 16)
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZDATEFORSORTING", dataReader.GetDouble(ordinal++));
                                                }
                                                else
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZDATEFORSORTING", dataReader.GetDouble(ordinal - 1));
                                                }
                                            }
                                            // ZDURATION is found by name because its position
                                            // moves: ordinal 5 when the source has
                                            // ZDATEFORSORTING, 4 otherwise.
                                            int durationOrdinal = dataReader.GetOrdinal("ZDURATION");
                                            double zduration = dataReader.GetDouble(durationOrdinal);
                                            insertcmd.Parameters.AddWithValue("@ZDURATION", zduration);

                                            // The label comes from ZCUSTOMLABEL, then
                                            // ZCUSTOMLABELFORSORTING, then ZENCRYPTEDTITLE on
                                            // sources from 16; NULLs read as empty text and fall
                                            // through. The same value fills both label columns
                                            // and, from target 16, ZENCRYPTEDTITLE.
                                            var customLabel = dataReader["ZCUSTOMLABEL"]?.ToString();
                                            if (string.IsNullOrEmpty(customLabel))
                                            {
                                                customLabel = dataReader["ZCUSTOMLABELFORSORTING"]?.ToString();
                                            }
                                            if (string.IsNullOrEmpty(customLabel) && this._sourceVersion.Major >= 16)
                                            {
                                                customLabel = dataReader["ZENCRYPTEDTITLE"]?.ToString();
                                            }
                                            insertcmd.Parameters.AddWithValue("@ZCUSTOMLABEL", customLabel);
                                            insertcmd.Parameters.AddWithValue("@ZCUSTOMLABELFORSORTING", customLabel);

                                            // The source ZUNIQUEID is not copied; each merged row
                                            // gets a new upper-case GUID.
                                            insertcmd.Parameters.AddWithValue("@ZUNIQUEID", Guid.NewGuid().ToString().ToUpper());
                                            // The blob values come from sources that have those
                                            // columns (digest from 15, future from 12) and are
                                            // NULL otherwise.
                                            insertcmd.Parameters.AddWithValue("@ZAUDIODIGEST", this._sourceVersion.Major >= 15 ? dataReader["ZAUDIODIGEST"] : DBNull.Value);
                                            insertcmd.Parameters.AddWithValue("@ZAUDIOFUTURE", this._sourceVersion.Major >= 12 ? dataReader["ZAUDIOFUTURE"] : DBNull.Value);

                                            // The path is rewritten for the target. Up to 16 it is
                                            // the full device path with .m4a, for 17–18 the bare
                                            // name with .m4a, and from 19 the original file name
                                            // with its extension. For example,
                                            // "/var/mobile/Library/Recordings/abc.qta" becomes
                                            // "/var/mobile/Library/Recordings/abc.m4a" for 16,
                                            // "abc.m4a" for 18, and "abc.qta" for 19.
                                            zpath = dataReader["ZPATH"]?.ToString();
                                            if (!string.IsNullOrEmpty(zpath))
                                            {
                                                string filenamenotext = Path.GetFileNameWithoutExtension(zpath);
                                                if (_version.Major <= 16)
                                                {
                                                    temppath = "/var/mobile/Library/Recordings/" + filenamenotext + ".m4a";
                                                }
                                                else if (_version.Major <= 18)
                                                {
                                                    temppath = System.IO.Path.GetFileNameWithoutExtension(zpath) + ".m4a";
                                                }
                                                else
                                                {
                                                    temppath = System.IO.Path.GetFileName(zpath);
                                                }
                                                insertcmd.Parameters.AddWithValue("@ZPATH", temppath);
                                            }

                                            if (_version.Major >= 12)
                                            {
                                                insertcmd.Parameters.AddWithValue("@ZAUDIOFUTURE", this._sourceVersion.Major >= 12 ? dataReader["ZAUDIOFUTURE"] : DBNull.Value);
                                            }
                                            if (_version.Major >= 15)
                                            {
                                                insertcmd.Parameters.AddWithValue("@ZAUDIODIGEST", this._sourceVersion.Major >= 15 ? dataReader["ZAUDIODIGEST"] : DBNull.Value);
                                            }
                                            // From target 16 ZLOCALDURATION comes from the source
                                            // column when the source has one; otherwise ZDURATION
                                            // is used.
                                            if (_version.Major >= 16)
                                            {
                                                if (this._sourceVersion.Major >= 16)
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZLOCALDURATION", dataReader["ZLOCALDURATION"]);
                                                }
                                                else
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZLOCALDURATION", dataReader["ZDURATION"]);
                                                }
                                                insertcmd.Parameters.AddWithValue("@ZENCRYPTEDTITLE", customLabel);
                                            }
                                            // From target 18 the playback columns get fixed
                                            // values: silence remover off, position 0, rate 1.
                                            if (_version.Major >= 18)
                                            {
                                                insertcmd.Parameters.AddWithValue("@ZSILENCEREMOVERENABLED", 0);
                                                insertcmd.Parameters.AddWithValue("@ZPLAYBACKPOSITION", 0.0);
                                                insertcmd.Parameters.AddWithValue("@ZPLAYBACKRATE", 1.0);
                                            }
                                            // From target 26 the audio-future flags and UUIDs are
                                            // copied from a 26 source; older sources get 0 and
                                            // NULL. Skip-silence is off and speed is 1.
                                            if(_version.Major >= 26)
                                            {
                                                if (this._sourceVersion.Major >= 26)
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZAUDIOFUTUREFLAGS", dataReader["ZAUDIOFUTUREFLAGS"]);
                                                    insertcmd.Parameters.AddWithValue("@ZAUDIOFUTUREUUIDS", dataReader["ZAUDIOFUTUREUUIDS"]);
                                                }
                                                else
                                                {
                                                    insertcmd.Parameters.AddWithValue("@ZAUDIOFUTUREFLAGS", 0);
                                                    insertcmd.Parameters.AddWithValue("@ZAUDIOFUTUREUUIDS", DBNull.Value);
                                                }
                                                insertcmd.Parameters.AddWithValue("@ZSKIPSILENCEENABLED", 0);
                                                insertcmd.Parameters.AddWithValue("@ZPLAYBACKSPEED", 1.0);
                                            }
                                            // Only an inserted row whose file name ends some path
                                            // in the source Manifest is put in voiceMemosAttaList
                                            // and counted in SuccessCount; other inserted rows
                                            // stay in the table uncounted.
                                            if (insertcmd.ExecuteNonQuery() > 0)
                                            {
                                                if (_sourceManifestDatas?.FirstOrDefault(p => p.MbFileRecord.Path.EndsWith(Path.GetFileName(zpath))) != null)
                                                {
                                                    // The key is the rewritten target path and the value
                                                    // the original source ZPATH, for example "abc.m4a" →
                                                    // "/var/mobile/Library/Recordings/abc.qta".
                                                    if (!string.IsNullOrEmpty(zpath))
                                                        voiceMemosAttaList[temppath] = zpath;
                                                    SuccessCount++;
                                                }
                                            }

                                        }
                                    }
                                    this.CreateTrigger(insertcmd);
                                    trans.Commit();
                                }
                                catch (Exception e)
                                {
                                    this.SuccessCount = 0;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:Merge insert voicemail error:" + e.StackTrace.ToString() + e.Message);
                                    trans.Rollback();
                                }
                                // Runs after the commit or rollback and outside the transaction:
                                // the CloudRecording counter in Z_PRIMARYKEY is set to the table's
                                // highest Z_PK, so it matches the rows now present.
                                if (_version.Major >= 12)
                                {
                                    insertcmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZCLOUDRECORDING) where Z_NAME=@Z_NAME";
                                    insertcmd.Parameters.AddWithValue("@Z_NAME", "CloudRecording");
                                    insertcmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                // The target closes only when the source opened; the source close follows in every
                // case.
                this.CloseDBCon(true);
            }
            this.CloseDBCon(false);
            ToolsHelper.SysLog.LogMessager.WriteInfo("InsertRecoverData method,insert compare voicemail end.");
        }

        /// <summary>
        /// 插入已删除的数据
        /// </summary>
        public void InsertRecovertDeletedData(List<VoiceMemoModel> dataList)
        {
            if (OpenDBCon(this.dbPath, true))
            {
                if (dataList != null)
                {
                    using (var cmd = new System.Data.SQLite.SQLiteCommand(dbConnection))
                    {


                        cmd.CommandText = "select z_ent from z_primarykey where z_name='Recording'";
                        // A missing row gives a null scalar, which Convert.ToInt32 turns into 0.
                        var z_ent = Convert.ToInt32(cmd.ExecuteScalar());
                        using (var trans = cmd.Connection.BeginTransaction())
                        {
                            try
                            {
                                ClearTrigger(cmd);
                                var insertSql = "Insert into ZCLOUDRECORDING(Z_ENT,Z_OPT,ZFLAGS,ZITUNESPERSISTENTID,ZSHAREDFLAGS,ZFOLDER,ZDATE,ZDURATION,ZEVICTIONDATE,ZCUSTOMLABEL,ZPATH,ZUNIQUEID,ZAUDIODIGEST,ZAUDIOFUTURE) " +
                                                   "values(@Z_ENT,@Z_OPT,@ZFLAGS,@ZITUNESPERSISTENTID,@ZSHAREDFLAGS,@ZFOLDER,@ZDATE,@ZDURATION,@ZEVICTIONDATE,@ZCUSTOMLABEL,@ZPATH,@ZUNIQUEID,@ZAUDIODIGEST,@ZAUDIOFUTURE)";
                                foreach (var item in dataList)
                                {
                                    cmd.Parameters.AddWithValue("@Z_ENT", 1);
                                    cmd.Parameters.AddWithValue("@Z_OPT", 4);
                                    cmd.Parameters.AddWithValue("@ZFLAGS", item.Flag);
                                    cmd.Parameters.AddWithValue("@ZITUNESPERSISTENTID", 0);
                                    cmd.Parameters.AddWithValue("@ZSHAREDFLAGS", 0);
                                    cmd.Parameters.AddWithValue("@ZFOLDER", DBNull.Value);
                                    cmd.Parameters.AddWithValue("@ZDATE", item.Date);
                                    cmd.Parameters.AddWithValue("@ZDURATION", item.Duration);
                                    cmd.Parameters.AddWithValue("@ZCUSTOMLABEL", item.Name);
                                    // The file name keeps its own extension here, unlike the
                                    // forced .m4a of the merge. For example, "Recordings/abc.m4a"
                                    // becomes "/var/mobile/Library/Recordings/abc.m4a" up to 16
                                    // and "abc.m4a" from 17. The new path is written back into the
                                    // caller's model.
                                    string filenamenotext = Path.GetFileName(item.Path);
                                    if (_version.Major <= 16)
                                    {
                                        item.Path = "/var/mobile/Library/Recordings/" + filenamenotext;
                                    }
                                    else
                                    {
                                        item.Path = filenamenotext;
                                    }
                                    cmd.Parameters.AddWithValue("@ZPATH", item.Path);
                                    cmd.Parameters.AddWithValue("@ZUNIQUEID", Guid.NewGuid().ToString().ToUpper());
                                    // A null or zero-length blob is stored as NULL rather than as
                                    // an empty blob.
                                    if (item.ZAUDIODIGEST != null && item.ZAUDIODIGEST.Length > 0)
                                    {
                                        cmd.Parameters.AddWithValue("@ZAUDIODIGEST", item.ZAUDIODIGEST);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@ZAUDIODIGEST", DBNull.Value);
                                    }

                                    if (item.ZAUDIOFUTURE != null && item.ZAUDIOFUTURE.Length > 0)
                                    {
                                        cmd.Parameters.AddWithValue("@ZAUDIOFUTURE", item.ZAUDIOFUTURE);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@ZAUDIOFUTURE", DBNull.Value);
                                    }
                                    //插入删除录音时，应该将ZEVICTIONDATE设置为NULL
                                    if (item.ZEVICTIONDATE == 0)
                                    {
                                        cmd.Parameters.AddWithValue("@ZEVICTIONDATE", DBNull.Value);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@ZEVICTIONDATE", item.ZEVICTIONDATE);
                                    }
                                    cmd.CommandText = insertSql;
                                    // The indexer overwrites a repeated path, but the Add on
                                    // attaDataDict below throws on one, which rolls back the whole
                                    // batch in the catch.
                                    voiceMemosAttaList[item.Path] = item.BackupPath;

                                    //attaDataDict是存储已删除录音real data附件的对应关系，insert之后再clear
                                    this.attaDataDict.Add(item.Path, item.BackupPath);
                                    cmd.ExecuteNonQuery();
                                    // Counts each executed insert; the count is not reset when the
                                    // batch is rolled back.
                                    SuccessCount++;
                                }
                                this.CreateTrigger(cmd);
                                trans.Commit();

                                // After the commit, the CloudRecording counter in Z_PRIMARYKEY is
                                // brought up to the highest Z_PK, covering the rows just added.
                                cmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=(select max(Z_PK) from ZCLOUDRECORDING) where Z_NAME=@Z_NAME";
                                cmd.Parameters.AddWithValue("@Z_NAME", "CloudRecording");
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                trans.Rollback();
                                // Errors are logged as a warning and not rethrown, so the caller
                                // sees no failure apart from SuccessCount and the maps.
                                ToolsHelper.SysLog.LogMessager.WriteWarn(string.Format("Insert Memos Warn :{0}", e));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询数据库关键字
        /// </summary>
        /// <param name="backupPath"></param>
        /// <param name="isEncrypted"></param>
        /// <returns></returns>
        public List<IncreasseModel> QueryKeyWorld(string backupPath, bool isEncrypted)
        {
            this.isOverTenVersion = this._version.Major >= 10;
            this._isEncrypt = isEncrypted;
            this._backupPath = backupPath;
            if (this._version.Major >= 17)
            {
                dbKeyName = "0184f304aede0effc040e5afb4acf16f210f8472";
            }
            else if (this._version.Major >= 15)
            {
                dbKeyName = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
            }
            else if (this._version.Major >= 12)
            {
                dbKeyName = "d772584b01fa324f5e88f2775869130f56a46e02";
            }
            else
            {
                dbKeyName = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
            }

            if (_isEncrypt)
            {
                dbPath = GetIncreaseDataBasePath(DBTypeEnum.VoiceMail, Path.Combine(backupPath, "DBTemp"), dbKeyName);
            }
            else
            {
                dbPath = GetIncreaseDataBasePath(DBTypeEnum.VoiceMail, backupPath, dbKeyName);
            }

            List<IncreasseModel> keywordList = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo("Query voicemail keyworlds.");
            try
            {
                if (OpenDBCon(dbPath, true))
                {
                    keywordList = new List<IncreasseModel>();
                    // Only ZCLOUDRECORDING is read, so a database that has just ZRECORDING gives
                    // an empty list.
                    if (CheckTableExist("ZCLOUDRECORDING"))
                    {
                        using (var command = new SQLiteCommand(dbConnection))
                        {
                            var sql = "select rowid,ZDATE,ZUNIQUEID,ZPATH from ZCLOUDRECORDING";
                            command.CommandText = sql;
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    CheckSuspendThread();
                                    VoiceMemoModel voiceModel = new VoiceMemoModel();
                                    var path = dataReader["ZPath"] != DBNull.Value ? dataReader["ZPath"].ToString() : "";
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        voiceModel.FileName = Tools.TryGetFileName(path);
                                    }
                                    // Matching the file here also loads and caches the Manifest
                                    // and, in encrypted backups, raises the decrypt callback for
                                    // each row.
                                    GetMBData(voiceModel);
                                    var model = new IncreasseModel();
                                    // The MD5 is not computed now; IncreasseModel calls this
                                    // handler when it needs one for a given DataGuid.
                                    model.MeasureGuidEvent = Model_MeasureGuidEvent;
                                    // Ordinal 1 is ZDATE in this select; a NULL value throws and
                                    // ends in the catch, leaving the list with the rows read so
                                    // far.
                                    var columnValue = dataReader.GetDouble(1);
                                    if (!string.IsNullOrEmpty(columnValue.ToString()))
                                    {
                                        model.ModifyData = dataReader.GetDouble(1);
                                    }
                                    model.DataGuid = dataReader["ZUNIQUEID"] != null ? dataReader["ZUNIQUEID"].ToString() : "";
                                    // A NULL ZUNIQUEID reads as empty text through
                                    // DBNull.ToString, and such rows are left out.
                                    if (!string.IsNullOrEmpty(model.DataGuid))
                                    {
                                        keywordList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("Query voicemail keyworlds exception.");
                ToolsHelper.SysLog.LogMessager.WriteDebug("Message：" + e.Message);
                ToolsHelper.SysLog.LogMessager.WriteDebug("StackTrace:" + e.StackTrace);
                ToolsHelper.SysLog.LogMessager.WriteDebug("Source:" + e.Source);

            }

            CloseDBCon(true);
            // The working copy is deleted after closing, but dbPath still holds its path.
            Tools.TryDeleteFile(dbPath);
            return keywordList;
        }

        /// <summary>
        /// Computes the MD5 of the recording file for the model's DataGuid. Each call picks the key
        /// again, gets a new working copy, looks up ZPATH by ZUNIQUEID, resolves the file through
        /// GetMBData and hashes it. Returns null if the row, the table or the file is missing or an
        /// error occurs. The copy is deleted at the end, and dbPath is overwritten as a side
        /// effect.
        /// </summary>
        string Model_MeasureGuidEvent(IncreasseModel model)
        {
            string md5 = null;

            string dbKey = "303e04f2a5b473c5ca2127d65365db4c3e055c05";
            if (_version != null)
            {
                if (this._version.Major >= 17)
                {
                    dbKey = "0184f304aede0effc040e5afb4acf16f210f8472";
                }
                else if (this._version.Major >= 15)
                {
                    dbKey = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
                }
                else if (this._version.Major >= 12)
                {
                    dbKey = "d772584b01fa324f5e88f2775869130f56a46e02";
                }
            }
            if (_isEncrypt)
            {
                dbPath = GetIncreaseDataBasePath(DBTypeEnum.VoiceMemos, Path.Combine(this._backupPath, "DBTemp"), dbKey);
            }
            else
            {
                dbPath = GetIncreaseDataBasePath(DBTypeEnum.VoiceMemos, this._backupPath, dbKey);
            }
           
            ToolsHelper.SysLog.LogMessager.WriteInfo("Query voicemail keyworlds.");
            try
            {
                // A failed open or a missing table skips the query, and the method goes on to
                // close, delete and return null.
                if (OpenDBCon(dbPath, true) && CheckTableExist("ZCLOUDRECORDING"))
                {
                    using (var command = new SQLiteCommand(dbConnection))
                    {
                        var sql = "select ZPATH from ZCLOUDRECORDING where ZUNIQUEID = @ZUNIQUEID";

                        command.CommandText = sql;
                        command.Parameters.AddWithValue("@ZUNIQUEID", model.DataGuid);
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {

                                var path = dataReader["ZPath"] != DBNull.Value ? dataReader["ZPath"].ToString() : "";
                                VoiceMemoModel voiceModel = new VoiceMemoModel();
                                if (!string.IsNullOrEmpty(path))
                                {
                                    voiceModel.FileName = Tools.TryGetFileName(path);
                                }
                                GetMBData(voiceModel);
                                // A row whose file cannot be found stops the loop with md5 left at
                                // its earlier value, which is null for the first row; when several
                                // rows share the GUID, the last one hashed wins.
                                if (string.IsNullOrEmpty(voiceModel.BackupPath) || !File.Exists(voiceModel.BackupPath))
                                {
                                    break;
                                }
                                md5 = CommonTools.GetFileMd5(voiceModel.BackupPath);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("Query voicemail keyworlds exception.");
                ToolsHelper.SysLog.LogMessager.WriteDebug("Message：" + e.Message);
                ToolsHelper.SysLog.LogMessager.WriteDebug("StackTrace:" + e.StackTrace);
                ToolsHelper.SysLog.LogMessager.WriteDebug("Source:" + e.Source);

            }

            // Every call closes and removes its own working copy, so calls do not share an open
            // connection.
            CloseDBCon(true);
            Tools.TryDeleteFile(dbPath);
            return md5;
        }
    }
}
