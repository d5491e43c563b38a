/*
 * Loads voicemail entries from the backup's voicemail database into VoiceMailList, newest first,
 * and links each entry to its audio file in the backup. Each row becomes a VoiceMailModel; an
 * entry with a positive trashed date is flagged as deleted rather than skipped. When the backup
 * holds the audio file, its size is read and the device-path-to-backup-path pair is kept in
 * voiceMailAttaList. AnalysisProgressEvent fires for every entry as soon as it is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Voicemail of a backup (HomeDomain Library/Voicemail/voicemail.db, table voicemail), each
    /// message with its audio file Library/Voicemail/ROWID.amr.
    /// </summary>
    public class VoiceMailDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(VoiceMailModel voiceMailItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<VoiceMailModel> VoiceMailList { get; set; }

        public List<VoiceMailModel> AddVoiceMailItems { get; set; }

        /// <summary>
        /// Audio file of each message: device path to the file in the backup
        /// </summary>
        public Dictionary<string, string> voiceMailAttaList = new Dictionary<string, string>();

        public VoiceMailDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public VoiceMailDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.VoiceMail; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // The same key name is returned whatever version or backupPath is given.
            return "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // Pairs the voicemail table with its remote_uid column for the base class.
            get { return new Dictionary<string, string>() { { "voicemail", "remote_uid" } }; }
        }

        /// <summary>
        /// 查询语音信箱
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query VoiceMail Datas----------");
            if (VoiceMailList == null)
            {
                // Created only when null and never cleared, so a second call appends every entry
                // again.
                VoiceMailList = new List<VoiceMailModel>();
            }
            return QueryRows("voicemail", "SELECT ROWID,remote_uid,date,token,sender,callback_num,duration,expiration,trashed_date,flags FROM voicemail ORDER BY date DESC", reader =>
            {
                VoiceMailModel model = new VoiceMailModel();
                model.RowId = (int)GetLong(reader, "ROWID");
                model.RemoteUid = GetString(reader, "remote_uid");
                // voicemail.db counts seconds from 1970
                model.Date = GetDouble(reader, "date") - 978307200;
                model.Token = GetString(reader, "token");
                model.Sender = GetString(reader, "sender");
                model.CallbackNum = GetString(reader, "callback_num");
                model.Duration = GetDouble(reader, "duration");
                model.Expiration = GetDouble(reader, "expiration");
                model.TrashedDate = GetDouble(reader, "trashed_date");
                model.Flags = GetString(reader, "flags");
                // Any trashed_date above zero marks the entry as deleted; zero keeps it live.
                model.IsDeleteData = model.TrashedDate > 0;
                // The audio file is named after the row id: ROWID 12 gives
                // Library/Voicemail/12.amr and FileName 12.amr.
                string devicePath = "Library/Voicemail/" + model.RowId + ".amr";
                model.FileName = Path.GetFileName(devicePath);
                model.BackupPath = GetBackupFilePath("HomeDomain", devicePath);
                // Only a non-empty backup path leads to reading the file size and recording the
                // pair; with an empty one the entry is still listed, but without a size.
                if (!string.IsNullOrEmpty(model.BackupPath))
                {
                    model.FileSize = new FileInfo(model.BackupPath).Length;
                    voiceMailAttaList[devicePath] = model.BackupPath;
                }
                VoiceMailList.Add(model);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(model);
                }
            });
        }
    }
}
