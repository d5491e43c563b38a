/*
 * Rebuilds WhatsApp chat sessions from the backup's shared chat database, together with their
 * messages and media files. QueryDataBaseData runs three queries in a fixed order: sessions into a
 * dictionary keyed by Z_PK, then messages attached to their session, then media rows attached to
 * their message. Each step looks up keys filled by the step before. Every message is recorded
 * twice, as a WAMessageModel in the chat's MsgModelList and as a WAMessage in the chat's WAChat,
 * and media rows fill both forms. Media found in the backup are also listed in whatsappAttaList,
 * and only sessions with messages reach WAChatItemList and AnalysisProgressEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calriVio.DB.WhatsApp.Model;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model.AppDataModel;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// WhatsApp chats of a backup (AppDomainGroup-group.net.whatsapp.WhatsApp.shared ChatStorage.sqlite):
    /// ZWACHATSESSION with its ZWAMESSAGE rows and their ZWAMEDIAITEM files. Each chat carries them
    /// also as a WAChat in OriginalData, which the HTML and PDF exports read.
    /// </summary>
    public class WhatsAppDataDAL : BackupDataDAL
    {
        /// <summary>
        /// The app group domain used for every backup file lookup of thumbnails and media.
        /// </summary>
        private const string Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";

        public delegate void AnalysisProgressHanlder(ChatSessionModel chatItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<ChatSessionModel> WAChatItemList { get; set; }

        public List<ChatSessionModel> WhatsAppDelItemList { get; set; }

        public List<ChatSessionModel> AddWhatsAppItemList { get; set; }

        /// <summary>
        /// Media files: path in the app domain to the file in the backup
        /// </summary>
        public Dictionary<string, string> whatsappAttaList = new Dictionary<string, string>();

        public WhatsAppDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        /// <summary>
        /// Passes no decrypt callback to the base constructor, unlike the four-argument
        /// constructor.
        /// </summary>
        public WhatsAppDataDAL(Version iOSVersion, string backupPath, bool isEncrypt)
            : base(backupPath, iOSVersion, isEncrypt)
        {
        }

        public WhatsAppDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.WhatsApp; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // Returned whatever version or backupPath is given.
            return "7c7fba66680ef796b916b067077cc246adacf01d";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // Pairs sessions with ZCONTACTJID and messages with ZSTANZAID for the base class.
            get { return new Dictionary<string, string>() { { "ZWACHATSESSION", "ZCONTACTJID" }, { "ZWAMESSAGE", "ZSTANZAID" } }; }
        }

        /// <summary>
        /// 查询WhatsApp聊天
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query WhatsApp Datas----------");
            if (WAChatItemList == null)
            {
                // Created only when null and never cleared, so a repeated call appends the
                // sessions again.
                WAChatItemList = new List<ChatSessionModel>();
            }
            // Sessions keyed by Z_PK; the message query looks them up through ZCHATSESSION.
            Dictionary<long, ChatSessionModel> chats = new Dictionary<long, ChatSessionModel>();
            bool result = QueryRows("ZWACHATSESSION", "SELECT Z_PK,ZCONTACTJID,ZPARTNERNAME,ZLASTMESSAGEDATE,ZLASTMESSAGETEXT,ZSESSIONTYPE,ZUNREADCOUNT FROM ZWACHATSESSION", reader =>
            {
                ChatSessionModel chat = new ChatSessionModel();
                chat.ZPK = (int)GetLong(reader, "Z_PK");
                chat.ContactJid = GetString(reader, "ZCONTACTJID");
                chat.ChatName = GetString(reader, "ZPARTNERNAME");
                // ContactNames starts as the partner name; no other names are added here.
                chat.ContactNames = chat.ChatName;
                chat.LastMessageDate = (decimal)GetDouble(reader, "ZLASTMESSAGEDATE");
                chat.LastMsgText = GetString(reader, "ZLASTMESSAGETEXT");
                chat.SessionType = (int)GetLong(reader, "ZSESSIONTYPE");
                chat.UnReadCount = (int)GetLong(reader, "ZUNREADCOUNT");
                chat.MsgModelList = new List<WAMessageModel>();
                // Each session gets its own WAChat, to which the message query appends the
                // WAMessage forms.
                chat.OriginalData = new WAChat();
                chats[chat.ZPK] = chat;
            });
            // A failed session query returns false before any message is read; the message and
            // media query results are not checked.
            if (!result)
            {
                return false;
            }
            // Both dictionaries are keyed by message Z_PK, so the media query can reach a message
            // in either form.
            Dictionary<long, WAMessageModel> messages = new Dictionary<long, WAMessageModel>();
            Dictionary<long, WAMessage> originals = new Dictionary<long, WAMessage>();
            // Ascending ZMESSAGEDATE keeps MsgModelList and the WAChat messages in time order.
            QueryRows("ZWAMESSAGE", "SELECT Z_PK,ZCHATSESSION,ZISFROMME,ZMESSAGETYPE,ZMESSAGESTATUS,ZMESSAGEDATE,ZSENTDATE,ZFROMJID,ZTOJID,ZPUSHNAME,ZSTANZAID,ZTEXT FROM ZWAMESSAGE ORDER BY ZMESSAGEDATE", reader =>
            {
                ChatSessionModel chat;
                // Messages that point at an unloaded session are dropped, and so are their media,
                // because those messages never enter the dictionaries.
                if (!chats.TryGetValue(GetLong(reader, "ZCHATSESSION"), out chat))
                {
                    return;
                }
                WAMessageModel message = new WAMessageModel();
                message.ZPK = (int)GetLong(reader, "Z_PK");
                message.ChatSession = chat.ZPK;
                message.IsFromMe = (int)GetLong(reader, "ZISFROMME");
                message.MsgType = (int)GetLong(reader, "ZMESSAGETYPE");
                message.MsgStatus = (int)GetLong(reader, "ZMESSAGESTATUS");
                message.MsgDate = (decimal)GetDouble(reader, "ZMESSAGEDATE");
                message.MsgSentDate = (decimal)GetDouble(reader, "ZSENTDATE");
                message.FromJID = GetString(reader, "ZFROMJID");
                message.ToJID = GetString(reader, "ZTOJID");
                message.PushName = GetString(reader, "ZPUSHNAME");
                message.StanzaID = GetString(reader, "ZSTANZAID");
                message.MsgText = GetString(reader, "ZTEXT");
                message.MsgAttachList = new List<WAmessageAttachModel>();
                chat.MsgModelList.Add(message);
                messages[message.ZPK] = message;
                // The WAMessage keeps only Z_PK, the mapped kind and the text; for example,
                // ZMESSAGETYPE 15 gives MessageType.Image.
                WAMessage original = new WAMessage { iOSData = new WAMessageiOSData { Z_PK = message.ZPK }, MessageType = ToMessageType(message.MsgType), Text = message.MsgText };
                ((WAChat)chat.OriginalData).Messages.Add(original);
                originals[message.ZPK] = original;
            });
            QueryRows("ZWAMEDIAITEM", "SELECT Z_PK,ZMESSAGE,ZMEDIALOCALPATH,ZTHUMBNAILLOCALPATH,ZMEDIAURL,ZTITLE,ZFILESIZE,ZMOVIEDURATION,ZVCARDNAME,ZVCARDSTRING,ZLATITUDE,ZLONGITUDE FROM ZWAMEDIAITEM", reader =>
            {
                WAMessageModel message;
                // Media rows whose ZMESSAGE is not a loaded message are skipped.
                if (!messages.TryGetValue(GetLong(reader, "ZMESSAGE"), out message))
                {
                    return;
                }
                WAmessageAttachModel attach = new WAmessageAttachModel();
                attach.AttachZpk = (int)GetLong(reader, "Z_PK");
                attach.AttachMsgId = message.ZPK;
                // The attachment takes its kind from the message's ZMESSAGETYPE, not from the
                // media row.
                attach.AttachType = message.MsgType;
                attach.AttachLocalPath = GetString(reader, "ZMEDIALOCALPATH");
                // AttName is taken from the relative path before that path is replaced by the
                // backup path below.
                attach.AttName = Path.GetFileName(attach.AttachLocalPath);
                // The thumbnail is looked up under Message/ in the app group domain.
                attach.AttachThumbPath = GetBackupFilePath(Domain, "Message/" + GetString(reader, "ZTHUMBNAILLOCALPATH"));
                attach.AttachUrl = GetString(reader, "ZMEDIAURL");
                attach.AttachTitle = GetString(reader, "ZTITLE");
                attach.AttachFileSize = GetLong(reader, "ZFILESIZE");
                attach.Duration = (int)GetLong(reader, "ZMOVIEDURATION");
                attach.AttachVcardName = GetString(reader, "ZVCARDNAME");
                attach.AttachVcardString = GetString(reader, "ZVCARDSTRING");
                if (!string.IsNullOrEmpty(attach.AttachLocalPath))
                {
                    // Stored paths are relative to Message/: a ZMEDIALOCALPATH of Media/a/b.jpg
                    // gives the device path Message/Media/a/b.jpg, which is then resolved in the
                    // backup.
                    attach.AttachDevicePath = "Message/" + attach.AttachLocalPath;
                    attach.RealPath = GetBackupFilePath(Domain, attach.AttachDevicePath);
                    attach.RealAttachLocalPath = attach.RealPath;
                    // From here on, AttachLocalPath holds the backup path, which may be empty,
                    // instead of the database value.
                    attach.AttachLocalPath = attach.RealPath;
                    // Only resolved files are listed in whatsappAttaList, keyed by device path.
                    if (!string.IsNullOrEmpty(attach.RealPath))
                    {
                        whatsappAttaList[attach.AttachDevicePath] = attach.RealPath;
                    }
                }
                // Every media row adds an attachment, but the WAChat message holds a single
                // WAMedia, so when one message has several media rows, the last row read wins
                // there.
                message.MsgAttachList.Add(attach);
                // WhatsApp keeps no MIME type here; an empty one exports as a plain document
                originals[message.ZPK].Media = new WAMedia { MediaName = attach.AttachTitle, MediaCaption = attach.AttachTitle, MediaUrl = attach.AttachUrl, MimeType = "",
                    FileSize = attach.AttachFileSize, VCardName = attach.AttachVcardName, VCardString = attach.AttachVcardString, Latitude = GetDouble(reader, "ZLATITUDE"), Longitude = GetDouble(reader, "ZLONGITUDE") };
            });
            // Sessions left without messages are dropped here.
            foreach (ChatSessionModel chat in chats.Values.Where(c => c.MsgModelList.Count > 0))
            {
                WAChatItemList.Add(chat);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(chat);
                }
            }
            LogMessager.WriteInfo("Get WhatsApp chat count:" + WAChatItemList.Count);
            return true;
        }

        /// <summary>
        /// The kind of message a ZMESSAGETYPE code stands for (11 is a GIF, 15 a sticker, 10 a call).
        /// </summary>
        private static MessageType ToMessageType(int type)
        {
            // Unlisted codes such as 0 or 9 fall back to MessageType.Text; paired cases map two
            // codes to one kind, so 2 and 11 both give Video.
            switch (type)
            {
                case 1: case 15: return MessageType.Image;
                case 2: case 11: return MessageType.Video;
                case 3: return MessageType.Audio;
                case 4: return MessageType.Contact;
                case 5: return MessageType.Location_Live;
                case 6: case 10: return MessageType.System;
                case 7: return MessageType.Link;
                case 8: return MessageType.Document;
                default: return MessageType.Text;
            }
        }
    }
}
