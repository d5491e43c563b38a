/*
 * Reads the Messages database of a backup into chat models. Chats are loaded first, then their
 * addresses, messages and attachments, each attached by ROWID through dictionaries. Messages that
 * no chat joins are gathered as deleted and grouped into one chat per address. MatchContactName
 * names chats from the same backup's contacts, and CreateSMSAllData passes every chat to
 * AnalysisProgressEvent, so both read what the two queries filled. InsertRecovertDeletedData
 * writes chats back, reusing handle and chat rows found by address.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Messages of a backup (HomeDomain Library/SMS/sms.db): chats, their messages and attachments.
    /// </summary>
    public class SMSDataDAL : BackupDataDAL
    {
        /// <summary>
        /// Raised by CreateSMSAllData once for each chat, with that chat.
        /// </summary>
        public delegate void AnalysisProgressHanlder(SMSChatModel smsItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Chats with their messages
        /// </summary>
        public List<SMSChatModel> SMSItemList { get; set; }

        /// <summary>
        /// Deleted messages that belong to no chat of SMSItemList
        /// </summary>
        public List<SMSChatModel> SMSDelItemList { get; set; }

        public List<SMSChatModel> AddSMSItemList { get; set; }

        /// <summary>
        /// Set only by the two constructors that take a backup path; otherwise it stays "".
        /// </summary>
        public string currentBackupPath = "";
        public bool isiCloud9;
        public bool FromiCloudBackup;
        public string iCloudLocalPath = "";

        public SMSDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public SMSDataDAL(Version iOSVersion, string backupPath) : base(backupPath, iOSVersion)
        {
            this.currentBackupPath = backupPath;
        }

        public SMSDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
            this.currentBackupPath = backupPath;
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.SMS; } }

        /// <summary>
        /// Ignores both the version and the path and always returns the same fixed key name.
        /// </summary>
        protected override string GetDBKeyName(Version version, string backupPath)
        {
            return "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        }

        protected override Dictionary<string, string> TransferTables
        {
            get
            {
                // Each table is paired with a column; the three join tables are paired with an
                // empty string.
                return new Dictionary<string, string>() { { "handle", "id" }, { "chat", "guid" }, { "message", "guid" }, { "attachment", "guid" },
                    { "chat_handle_join", "" }, { "chat_message_join", "" }, { "message_attachment_join", "" } };
            }
        }

        protected override Dictionary<string, string> TransferLinks
        {
            get
            {
                // Each "table.column" entry is paired with the table whose rows that column points
                // at, such as message.handle_id pointing at handle.
                return new Dictionary<string, string>() { { "message.handle_id", "handle" }, { "chat_handle_join.chat_id", "chat" }, { "chat_handle_join.handle_id", "handle" },
                    { "chat_message_join.chat_id", "chat" }, { "chat_message_join.message_id", "message" },
                    { "message_attachment_join.message_id", "message" }, { "message_attachment_join.attachment_id", "attachment" } };
            }
        }

        /// <summary>
        /// 查询短信: one SMSChatModel per chat, its messages in date order.
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query SMS Datas----------");
            if (SMSItemList == null)
            {
                SMSItemList = new List<SMSChatModel>();
            }
            // Keyed by chat ROWID so the later queries can find a chat from their chat_id column.
            Dictionary<long, SMSChatModel> chats = new Dictionary<long, SMSChatModel>();
            // Only a failure of this first query makes the method return false; the later queries
            // run regardless.
            bool result = QueryRows("chat", "SELECT ROWID,guid,style,chat_identifier,service_name,room_name FROM chat", reader =>
            {
                SMSChatModel chat = new SMSChatModel();
                chat.RowId = (int)GetLong(reader, "ROWID");
                chat.ChatGuid = GetString(reader, "guid");
                chat.ChatStyle = (int)GetLong(reader, "style");
                chat.ChatIdentifier = GetString(reader, "chat_identifier");
                chat.HandleService = GetString(reader, "service_name");
                chat.CacheRoomNames = GetString(reader, "room_name");
                chat.IsSMS = chat.HandleService == "SMS";
                // A style of 43 marks a group chat; any other style does not.
                chat.IsGroupMsg = chat.ChatStyle == 43;
                // The identifier serves as the name until MatchContactName replaces it with a
                // contact's name.
                chat.ContactName = chat.ChatIdentifier;
                chats[chat.RowId] = chat;
            });
            if (!result)
            {
                return false;
            }
            // Adds each handle id joined to a chat to that chat's addresses; join rows for unknown
            // chats are skipped.
            QueryRows("chat_handle_join", "SELECT j.chat_id,h.id FROM chat_handle_join j JOIN handle h ON h.ROWID=j.handle_id", reader =>
            {
                SMSChatModel chat;
                if (chats.TryGetValue(GetLong(reader, "chat_id"), out chat))
                {
                    chat.AddressList.Add(GetString(reader, "id"));
                }
            });
            Dictionary<long, MessageModel> messages = new Dictionary<long, MessageModel>();
            // The inner join on chat_message_join leaves out messages that no chat joins, which
            // QueryDataBaseDelData reads instead. ORDER BY date makes each chat's list
            // chronological.
            QueryRows("message", "SELECT m.ROWID,m.text,m.handle_id,m.service,m.date,m.date_read,m.is_from_me,m.is_read,m.is_sent,m.is_delivered,m.cache_has_attachments,m.attributedBody,h.id AS address,j.chat_id " +
                "FROM message m JOIN chat_message_join j ON j.message_id=m.ROWID LEFT JOIN handle h ON h.ROWID=m.handle_id ORDER BY m.date", reader =>
            {
                SMSChatModel chat;
                // Messages joined to a chat that wasn't loaded are skipped.
                if (!chats.TryGetValue(GetLong(reader, "chat_id"), out chat))
                {
                    return;
                }
                MessageModel message = new MessageModel();
                message.RowId = (int)GetLong(reader, "ROWID");
                message.MsgText = GetString(reader, "text");
                message.HandleId = (int)GetLong(reader, "handle_id");
                message.TargetChatId = chat.RowId;
                message.Service = GetString(reader, "service");
                // date and date_read pass through ToSeconds, so both storage forms come out in
                // seconds.
                message.MsgDate = ToSeconds(GetLong(reader, "date"));
                message.MsgReadDate = ToSeconds(GetLong(reader, "date_read"));
                message.MsgDateText = CommonTool.ConvertDecimalDateTimeToString(message.MsgDate);
                message.IsFromMe = (int)GetLong(reader, "is_from_me");
                message.IsRead = (int)GetLong(reader, "is_read");
                message.IsSent = (int)GetLong(reader, "is_sent");
                message.IsDelivered = (int)GetLong(reader, "is_delivered");
                message.IsAttachments = GetLong(reader, "cache_has_attachments") == 1;
                message.AttributedBody = reader["attributedBody"] as byte[];
                message.Address = GetString(reader, "address");
                message.PhoneNumber = message.Address;
                message.AttachmentList = new List<AttachmentModel>();
                chat.MsgModelList.Add(message);
                // Rows arrive in date order, so this ends as the date of the chat's newest
                // message.
                chat.LastMsgDate = message.MsgDate;
                // Keyed by ROWID so attachments can find their message.
                messages[message.RowId] = message;
            });
            // Attachments reach a message only through message_attachment_join; those whose
            // message was skipped above are dropped.
            QueryRows("attachment", "SELECT j.message_id,a.ROWID,a.guid,a.created_date,a.start_date,a.filename,a.uti,a.mime_type,a.transfer_state,a.is_outgoing,a.transfer_name,a.total_bytes " +
                "FROM attachment a JOIN message_attachment_join j ON j.attachment_id=a.ROWID", reader =>
            {
                MessageModel message;
                if (!messages.TryGetValue(GetLong(reader, "message_id"), out message))
                {
                    return;
                }
                AttachmentModel attachment = new AttachmentModel();
                attachment.MsgID = message.RowId;
                attachment.RowID = (int)GetLong(reader, "ROWID");
                attachment.AttGUID = GetString(reader, "guid");
                attachment.CreateDate = ToSeconds(GetLong(reader, "created_date"));
                attachment.CreateDateText = CommonTool.ConvertDecimalDateTimeToString(attachment.CreateDate);
                attachment.StartDate = ToSeconds(GetLong(reader, "start_date"));
                attachment.FileName = GetString(reader, "filename");
                attachment.UtiName = GetString(reader, "uti");
                attachment.MimeType = GetString(reader, "mime_type");
                attachment.TransferState = (int)GetLong(reader, "transfer_state");
                attachment.IsOutgoing = (int)GetLong(reader, "is_outgoing");
                attachment.TransferName = GetString(reader, "transfer_name");
                attachment.FileSize = GetLong(reader, "total_bytes");
                message.AttachmentList.Add(attachment);
            });
            // Chats with no loaded message are left out; the rest are appended to any list already
            // set.
            SMSItemList.AddRange(chats.Values.Where(c => c.MsgModelList.Count > 0));
            LogMessager.WriteInfo("Get SMS chat count:" + SMSItemList.Count);
            return true;
        }

        /// <summary>
        /// From iOS 11 message dates are nanoseconds since 2001, before seconds.
        /// </summary>
        private static long ToSeconds(long date)
        {
            // Anything above 10^12 counts as nanoseconds. For example, 600000000000000000 becomes
            // 600000000, while a seconds value such as 600000000 is returned as is.
            return date > 1000000000000L ? date / 1000000000L : date;
        }

        /// <summary>
        /// 查询已删除短信: messages no chat joins any more (the row is kept, the join is gone).
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            if (SMSDelItemList == null)
            {
                SMSDelItemList = new List<SMSChatModel>();
            }
            Dictionary<string, SMSChatModel> chats = new Dictionary<string, SMSChatModel>();
            // Selects messages whose ROWID is missing from every chat_message_join row, oldest
            // first.
            return QueryRows("message", "SELECT m.ROWID,m.text,m.date,m.is_from_me,h.id AS address FROM message m LEFT JOIN handle h ON h.ROWID=m.handle_id " +
                "WHERE m.ROWID NOT IN (SELECT message_id FROM chat_message_join) ORDER BY m.date", reader =>
            {
                string address = GetString(reader, "address");
                SMSChatModel chat;
                // The first orphan message from an address creates a deleted chat and appends it
                // at once, so these chats follow the order of their earliest message.
                if (!chats.TryGetValue(address, out chat))
                {
                    chat = new SMSChatModel();
                    chat.IsDeleteData = true;
                    chat.ChatIdentifier = address;
                    chat.ContactName = address;
                    chat.AddressList.Add(address);
                    chats[address] = chat;
                    SMSDelItemList.Add(chat);
                }
                MessageModel message = new MessageModel();
                message.IsDeleteData = true;
                message.RowId = (int)GetLong(reader, "ROWID");
                message.MsgText = GetString(reader, "text");
                message.MsgDate = ToSeconds(GetLong(reader, "date"));
                message.MsgDateText = CommonTool.ConvertDecimalDateTimeToString(message.MsgDate);
                message.IsFromMe = (int)GetLong(reader, "is_from_me");
                message.Address = address;
                chat.MsgModelList.Add(message);
            });
        }

        /// <summary>
        /// Names each chat after the contact of its address, from the address book of the same backup.
        /// </summary>
        public void MatchContactName()
        {
            // Nothing is matched when no chats are loaded or no backup path is known.
            if (SMSItemList == null || string.IsNullOrEmpty(_backupPath))
            {
                return;
            }
            // A separate contact reader is opened on the same backup; if it can't be opened or
            // queried, the chat names stay as they are.
            ContactDataDAL contactDAL = new ContactDataDAL(_backupPath, _iosVersion, _isEncrypt);
            if (!contactDAL.InitNormalDataBase(_backupPath) || !contactDAL.QueryDataBaseData())
            {
                return;
            }
            // Maps each normalized contact value to its contact. When two contacts share a value,
            // the first one read keeps it.
            Dictionary<string, ContactDALModel> byValue = new Dictionary<string, ContactDALModel>();
            foreach (ContactDALModel contact in contactDAL.ContactItemList)
            {
                foreach (ContactDetailModel detail in contact.ContactDetailList)
                {
                    string key = NormalizeAddress(detail.Value);
                    if (!string.IsNullOrEmpty(key) && !byValue.ContainsKey(key))
                    {
                        byValue.Add(key, contact);
                    }
                }
            }
            // Deleted chats are matched too; a null deleted list counts as empty.
            foreach (SMSChatModel chat in SMSItemList.Concat(SMSDelItemList ?? new List<SMSChatModel>()))
            {
                ContactDALModel contact;
                // Only the chat identifier is looked up, normalized the same way as the contact
                // values.
                if (byValue.TryGetValue(NormalizeAddress(chat.ChatIdentifier), out contact))
                {
                    chat.ContactName = contact.ContactName;
                    chat.FirstName = contact.FirstName;
                    chat.LastName = contact.LastName;
                    chat.MiddName = contact.MiddleName;
                }
            }
        }

        private static string NormalizeAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return "";
            }
            // Addresses containing @ are compared case-insensitively and otherwise kept whole.
            if (address.Contains("@"))
            {
                return address.ToLower();
            }
            // Only digits are kept, and at most the last ten. For example, "+1 (555) 123-4567"
            // gives "15551234567", which becomes "5551234567", so it matches a number stored
            // without the country code.
            string digits = new string(address.Where(char.IsDigit).ToArray());
            return digits.Length > 10 ? digits.Substring(digits.Length - 10) : digits;
        }

        /// <summary>
        /// Hands every chat, the deleted ones after the others, to AnalysisProgressEvent.
        /// </summary>
        public void CreateSMSAllData()
        {
            if (SMSItemList == null)
            {
                return;
            }
            if (SMSDelItemList != null)
            {
                // Deleted chats are appended to SMSItemList itself unless it already contains
                // them, so the list stays merged after the call.
                SMSItemList.AddRange(SMSDelItemList.Where(d => !SMSItemList.Contains(d)));
            }
            foreach (SMSChatModel model in SMSItemList)
            {
                // The event is checked for each chat; with no subscriber, the loop does nothing.
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(model);
                }
            }
        }

        /// <summary>
        /// 插入短信: each chat gets its handle and chat rows (found by address, or added), then
        /// its messages. Dates are written in the iOS 11+ nanosecond form.
        /// </summary>
        public void InsertRecovertDeletedData(List<SMSChatModel> dataList)
        {
            // The method returns without writing when the list is null or empty, or when the
            // database can't be opened.
            if (dataList == null || dataList.Count == 0 || !OpenDBCon(dbPath, true))
            {
                return;
            }
            try
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    // Triggers are cleared before any row is written and created again before the
                    // commit, all through the command that runs under this transaction.
                    this.ClearTrigger(targetCmd);
                    foreach (SMSChatModel chat in dataList)
                    {
                        // The chat's first address is used, or its identifier when it has none.
                        string address = chat.AddressList.Count > 0 ? chat.AddressList[0] : chat.ChatIdentifier;
                        string service = string.IsNullOrEmpty(chat.HandleService) ? "SMS" : chat.HandleService;
                        // An existing handle is found by id alone; the service is only written
                        // when a new handle is added, with id also used as uncanonicalized_id.
                        long handleId = GetOrInsertRow(targetCmd, "SELECT ROWID FROM handle WHERE id=@id", "INSERT INTO handle(id,service,uncanonicalized_id) VALUES(@id,@service,@id)", address, service);
                        // A new chat gets a guid of service, ";-;", and address, for example
                        // "SMS;-;5551234567", and style 45, which QueryDataBaseData doesn't count
                        // as a group.
                        long chatId = GetOrInsertRow(targetCmd, "SELECT ROWID FROM chat WHERE chat_identifier=@id", "INSERT INTO chat(guid,style,chat_identifier,service_name) VALUES(@service || ';-;' || @id,45,@id,@service)", address, service);
                        targetCmd.Parameters.Clear();
                        // OR IGNORE skips the pair if it would break a constraint of
                        // chat_handle_join, such as one already present.
                        targetCmd.CommandText = "INSERT OR IGNORE INTO chat_handle_join(chat_id,handle_id) VALUES(@chat_id,@handle_id)";
                        targetCmd.Parameters.AddWithValue("@chat_id", chatId);
                        targetCmd.Parameters.AddWithValue("@handle_id", handleId);
                        targetCmd.ExecuteNonQuery();
                        foreach (MessageModel message in chat.MsgModelList)
                        {
                            targetCmd.Parameters.Clear();
                            targetCmd.CommandText = "INSERT INTO message(guid,text,handle_id,service,date,date_read,is_from_me,is_read,is_sent,is_delivered,is_finished) " +
                                "VALUES(@guid,@text,@handle_id,@service,@date,@date_read,@is_from_me,@is_read,@is_sent,1,1)";
                            // Each inserted message gets a fresh upper-case GUID; is_delivered and
                            // is_finished are always written as 1.
                            targetCmd.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString().ToUpper());
                            targetCmd.Parameters.AddWithValue("@text", message.MsgText);
                            targetCmd.Parameters.AddWithValue("@handle_id", handleId);
                            targetCmd.Parameters.AddWithValue("@service", service);
                            // Seconds are multiplied back to nanoseconds. For example, 600000000
                            // becomes 600000000000000000, which ToSeconds reads back as 600000000.
                            targetCmd.Parameters.AddWithValue("@date", message.MsgDate * 1000000000L);
                            targetCmd.Parameters.AddWithValue("@date_read", message.MsgReadDate * 1000000000L);
                            targetCmd.Parameters.AddWithValue("@is_from_me", message.IsFromMe);
                            targetCmd.Parameters.AddWithValue("@is_read", message.IsRead);
                            targetCmd.Parameters.AddWithValue("@is_sent", message.IsSent);
                            targetCmd.ExecuteNonQuery();
                            // The ROWID the INSERT just created, which links the message to its
                            // chat below.
                            long messageId = dbConnection.LastInsertRowId;
                            targetCmd.Parameters.Clear();
                            targetCmd.CommandText = "INSERT INTO chat_message_join(chat_id,message_id) VALUES(@chat_id,@message_id)";
                            targetCmd.Parameters.AddWithValue("@chat_id", chatId);
                            targetCmd.Parameters.AddWithValue("@message_id", messageId);
                            targetCmd.ExecuteNonQuery();
                            // Counts one for each message written.
                            SuccessCount++;
                        }
                    }
                    this.CreateTrigger(targetCmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // If anything throws, the transaction is disposed without Commit, so the rows are
                // not kept; the error is only logged.
                LogMessager.WriteInfo("Insert sms failed.Message:" + ex.ToString());
            }
            finally
            {
                CloseDBCon(true);
            }
        }

        private long GetOrInsertRow(SQLiteCommand cmd, string selectSql, string insertSql, string id, string service)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = selectSql;
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@service", service);
            object rowId = cmd.ExecuteScalar();
            // ExecuteScalar gives null when the lookup finds no row, which leads to the insert.
            if (rowId != null)
            {
                return Convert.ToInt64(rowId);
            }
            cmd.CommandText = insertSql;
            cmd.ExecuteNonQuery();
            return dbConnection.LastInsertRowId;
        }
    }
}
