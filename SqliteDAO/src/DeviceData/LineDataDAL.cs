/*
 * Loads the chats and their messages from a backup's chat database into LineChatModel objects.
 * Chats are read first, joined to ZUSER for a display name, and held in a dictionary keyed by
 * Z_PK. Every ZMESSAGE row is then attached to its chat in timestamp order. Only chats that ended
 * up with at least one message are appended to LineChatItemList, and each one is announced through
 * AnalysisProgressEvent. The database file is found in the manifest under the app group domain,
 * and TransferTables pairs each table with a key column for the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model.AppDataModel;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Line chats of a backup (AppDomainGroup-group.com.linecorp.line .../Messages/Line.sqlite, the
    /// folder named after the account): ZCHAT with its ZMESSAGE rows and the ZUSER names.
    /// </summary>
    public class LineDataDAL : BackupDataDAL
    {
        /// <summary>
        /// Manifest domain that GetDBKeyName searches together with the /Messages/Line.sqlite
        /// suffix.
        /// </summary>
        private const string Domain = "AppDomainGroup-group.com.linecorp.line";

        public delegate void AnalysisProgressHanlder(LineChatModel chatItem);
        /// <summary>
        /// Raised once per published chat, after all messages have been attached, so a subscriber
        /// always receives a chat with its complete message list.
        /// </summary>
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<LineChatModel> LineChatItemList { get; set; }

        public List<LineChatModel> LineDelItemList { get; set; }

        public List<LineChatModel> AddLineItemList { get; set; }

        /// <summary>
        /// Attachment files: path in the app domain to the file in the backup
        /// </summary>
        public Dictionary<string, string> lineAttaList = new Dictionary<string, string>();

        public LineDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public LineDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Line; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            return FindManifestKey(backupPath, Domain, "/Messages/Line.sqlite");
        }

        protected override Dictionary<string, string> TransferTables
        {
            // A new dictionary is built on every read, so changing the returned instance has no
            // lasting effect.
            get { return new Dictionary<string, string>() { { "ZCHAT", "ZMID" }, { "ZMESSAGE", "ZID" } }; }
        }

        /// <summary>
        /// 查询Line聊天
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Line Datas----------");
            // Existing entries are kept, so each call appends the chats it finds to whatever the
            // list already holds.
            if (LineChatItemList == null)
            {
                LineChatItemList = new List<LineChatModel>();
            }
            // Keyed by ZCHAT.Z_PK, which is the value ZMESSAGE.ZCHAT refers to when messages are
            // matched below.
            Dictionary<long, LineChatModel> chats = new Dictionary<long, LineChatModel>();
            // The LEFT JOIN keeps chats that have no matching ZUSER row; for those ZNAME comes
            // back empty and is handled just below.
            bool result = QueryRows("ZCHAT", "SELECT c.Z_PK,c.ZMID,c.ZTYPE,c.ZUNREAD,c.ZLASTUPDATED,c.ZLASTRECEIVEDMESSAGEID,u.ZNAME FROM ZCHAT c LEFT JOIN ZUSER u ON u.ZMID=c.ZMID", reader =>
            {
                LineChatModel chat = new LineChatModel();
                chat.A_ZPK = (int)GetLong(reader, "Z_PK");
                chat.MId = GetString(reader, "ZMID");
                chat.ZTYPE = (int)GetLong(reader, "ZTYPE");
                chat.ZUnRead = (int)GetLong(reader, "ZUNREAD");
                chat.ZLastUpdated = (decimal)GetDouble(reader, "ZLASTUPDATED");
                chat.ZNAME = GetString(reader, "ZNAME");
                // Falls back to the ZMID identifier, so a chat with no user row is still shown
                // under its ZMID rather than a blank name.
                if (string.IsNullOrEmpty(chat.ZNAME))
                {
                    chat.ZNAME = chat.MId;
                }
                chat.MsgModelList = new List<LineMessageModel>();
                // Uses the indexer, so a repeated Z_PK replaces the earlier chat instead of
                // throwing.
                chats[chat.A_ZPK] = chat;
            });
            // Only a failed chat query aborts the method. The result of the message query is not
            // checked: if it fails, no chat gets messages, nothing is published, and the method
            // still returns true.
            if (!result)
            {
                return false;
            }
            QueryRows("ZMESSAGE", "SELECT Z_PK,ZCHAT,ZSENDER,ZTEXT,ZTIMESTAMP,ZID,ZMESSAGETYPE,ZCONTENTTYPE,ZREADCOUNT,ZSENDSTATUS,ZCONTENTMETADATA FROM ZMESSAGE ORDER BY ZTIMESTAMP", reader =>
            {
                LineChatModel chat;
                // Messages whose ZCHAT matches no loaded chat are skipped.
                if (!chats.TryGetValue(GetLong(reader, "ZCHAT"), out chat))
                {
                    return;
                }
                LineMessageModel message = new LineMessageModel();
                message.ZPK = (int)GetLong(reader, "Z_PK");
                message.ZChat = chat.A_ZPK;
                message.ZSender = (int)GetLong(reader, "ZSENDER");
                message.MsgText = GetString(reader, "ZTEXT");
                message.ZTimeStamp = (decimal)GetDouble(reader, "ZTIMESTAMP");
                message.ZID = GetString(reader, "ZID");
                message.ZMessageType = (int)GetLong(reader, "ZMESSAGETYPE");
                message.ZContentType = (int)GetLong(reader, "ZCONTENTTYPE");
                message.ZReadCount = (int)GetLong(reader, "ZREADCOUNT");
                message.ZSendStatus = (int)GetLong(reader, "ZSENDSTATUS");
                message.ZContentMetaData = GetString(reader, "ZCONTENTMETADATA");
                chat.MsgModelList.Add(message);
                // Because rows arrive ordered by ZTIMESTAMP, the last assignment wins. For
                // messages stamped 10 and 20, ZLastMessage ends up holding the text of the message
                // stamped 20, even when that text is null.
                chat.ZLastMessage = message.MsgText;
            });
            // Chats without any message are left out of the result and raise no event.
            foreach (LineChatModel chat in chats.Values.Where(c => c.MsgModelList.Count > 0))
            {
                LineChatItemList.Add(chat);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(chat);
                }
            }
            return true;
        }
    }
}
