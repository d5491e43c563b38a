/*
 * Rebuilds Viber conversations from the backup's chat database as ViberChatModel objects, each
 * holding its messages. QueryDataBaseData first loads every ZCONVERSATION row into a dictionary
 * keyed by Z_PK, then streams ZVIBERMESSAGE rows in date order into the matching chat, so the last
 * message seen becomes that chat's latest. Only chats with at least one message go into
 * ViberChatItemList, and AnalysisProgressEvent fires once for each of them after both queries have
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Viber chats of a backup (AppDomain-com.viber Documents/Contacts.data): ZCONVERSATION with its
    /// ZVIBERMESSAGE rows.
    /// </summary>
    public class ViberDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(ViberChatModel chatItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<ViberChatModel> ViberChatItemList { get; set; }

        public List<ViberChatModel> ViberDelItemList { get; set; }

        public List<ViberChatModel> AddViberChatItemList { get; set; }

        /// <summary>
        /// Attachment files: path in the app domain to the file in the backup
        /// </summary>
        public Dictionary<string, string> viberAttaList = new Dictionary<string, string>();

        public ViberDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public ViberDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Viber; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // Returned regardless of the version or backupPath passed in.
            return "b39bac0d347adfaf172527f97c3a5fa3df726a3a";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // Pairs each table with a column for the base class: conversations with ZGROUPID,
            // messages with ZTOKEN.
            get { return new Dictionary<string, string>() { { "ZCONVERSATION", "ZGROUPID" }, { "ZVIBERMESSAGE", "ZTOKEN" } }; }
        }

        /// <summary>
        /// 查询Viber聊天
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Viber Datas----------");
            if (ViberChatItemList == null)
            {
                // Created only when null and never cleared, so a second call appends the chats
                // again.
                ViberChatItemList = new List<ViberChatModel>();
            }
            // Keyed by Z_PK so that each message row can find its conversation through
            // ZCONVERSATION.
            Dictionary<long, ViberChatModel> chats = new Dictionary<long, ViberChatModel>();
            bool result = QueryRows("ZCONVERSATION", "SELECT Z_PK,ZGROUPID,ZNAME FROM ZCONVERSATION", reader =>
            {
                ViberChatModel chat = new ViberChatModel();
                chat.RowId = (int)GetLong(reader, "Z_PK");
                chat.GroupId = GetString(reader, "ZGROUPID");
                // A chat counts as a group only when ZGROUPID is non-empty and not "0": "0" or an
                // empty value gives false, and any other id gives true.
                chat.IsGroupChat = !string.IsNullOrEmpty(chat.GroupId) && chat.GroupId != "0";
                chat.ContactName = GetString(reader, "ZNAME");
                chat.ChatIdentifier = chat.RowId.ToString();
                chat.MsgModelList = new List<ViberMessageModel>();
                chats[chat.RowId] = chat;
            });
            // If the conversation query fails, nothing is added and false is returned; the message
            // query's result is not checked, so past this point the method returns true.
            if (!result)
            {
                return false;
            }
            // Ascending ZDATE order is what makes the last assignment in this callback the newest
            // message of each chat.
            QueryRows("ZVIBERMESSAGE", "SELECT Z_PK,ZCONVERSATION,ZTEXT,ZDATE,ZSTATE FROM ZVIBERMESSAGE ORDER BY ZDATE", reader =>
            {
                ViberChatModel chat;
                // Messages whose ZCONVERSATION matches no loaded conversation are dropped.
                if (!chats.TryGetValue(GetLong(reader, "ZCONVERSATION"), out chat))
                {
                    return;
                }
                ViberMessageModel message = new ViberMessageModel();
                message.RowId = (int)GetLong(reader, "Z_PK");
                message.MsgText = GetString(reader, "ZTEXT");
                message.MsgDate = GetDouble(reader, "ZDATE");
                message.MsgDateText = CommonTool.ConvertDecimalDateTimeToString(message.MsgDate);
                message.TextState = GetString(reader, "ZSTATE");
                chat.MsgModelList.Add(message);
                chat.LastMessageModel = message;
                chat.LastMessageText = message.MsgText;
                chat.LastMsgDate = message.MsgDate;
            });
            // Conversations with no messages are left out of the list and raise no event.
            foreach (ViberChatModel chat in chats.Values.Where(c => c.MsgModelList.Count > 0))
            {
                ViberChatItemList.Add(chat);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(chat);
                }
            }
            return true;
        }
    }
}
