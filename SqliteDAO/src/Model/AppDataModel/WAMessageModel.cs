/*
 * Holds one message row: keys, status and type codes, sender and receiver ids, text, dates, size
 * and a list of attachments. Several properties carry a PropertyMapping attribute with a MatchName
 * string, while ZPK, AttachmentItem, MsgSentDate and MessageSize carry none. MessageType derives
 * an enum value from the raw MsgType code. GetMsgAttachmentItem searches MsgAttachList for the
 * attachment whose AttachMsgId equals this message's ZPK, so ZPK must be set before that lookup.
 */
using System.Collections.Generic;
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// 微信消息模型
    /// </summary>
    public class WAMessageModel : DataBaseModel
    {
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }

        private int _msgStatus;
        /// <summary>
        /// 消息状态
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGESTATUS")]
        public int MsgStatus
        {
            get { return _msgStatus; }
            set { _msgStatus = value; }
        }

        private int _msgType;
        /// <summary>
        /// 消息类型
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGETYPE")]
        public int MsgType
        {
            get { return _msgType; }
            set { _msgType = value; }
        }

        private MessageTypeEnum _messageType;

        /// <summary>
        /// Derived from MsgType on every read and has no setter, so changing MsgType changes the
        /// result immediately.
        /// </summary>
        public MessageTypeEnum MessageType
        {
            get 
            {
                // Codes 15 and 10 are cast straight to the enum, 11 maps to Video, any other code
                // above 6 or below 0 maps to File, and 0 to 6 are cast as they are. Examples: 3
                // gives (MessageTypeEnum)3, 11 gives Video, and 8 or -1 gives File. The 15/10 test
                // must run before the range test, or those codes would fall into File.
                if (MsgType == 15 || MsgType == 10)
                {
                    return (MessageTypeEnum)MsgType;
                }
                else if (MsgType == 11)
                {
                    return MessageTypeEnum.Video;
                }
                else if (MsgType > 6 || MsgType < 0)
                {
                    return MessageTypeEnum.File;
                }
                else
                {
                    return (MessageTypeEnum)MsgType;
                }              
            }
        }

        private int _chatSession;
        /// <summary>
        /// 会话外键
        /// </summary>
       [PropertyMapping(MatchName = "ZCHATSESSION")]
        public int ChatSession
        {
            get { return _chatSession; }
            set { _chatSession = value; }
        }

        private int _isFromMe;
        /// <summary>
        /// 是否为自己发送
        /// </summary>
        [PropertyMapping(MatchName = "ZISFROMME")]
        public int IsFromMe
        {
            get { return _isFromMe; }
            set { _isFromMe = value; }
        }

        private int _attachmentItem;
        /// <summary>
        /// 外键关联附加信息
        /// 
        /// 发现这个属性暂时无使用
        /// </summary>
        public int AttachmentItem
        {
            get { return _attachmentItem; }
            set { _attachmentItem = value; }
        }
        /// <summary>
        /// MsgDate and MsgSentDate are separate decimals; neither is derived from or checked
        /// against the other.
        /// </summary>
        private decimal _msgDate;
        /// <summary>
        /// 消息时间
        /// </summary>
        [PropertyMapping(MatchName = "ZMESSAGEDATE")]
        public decimal MsgDate
        {
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        private string _fromJID="";
        /// <summary>
        /// 发送者ID
        /// </summary>
       [PropertyMapping(MatchName = "ZFROMJID")]
        public string FromJID
        {
            get { return _fromJID; }
            set { _fromJID = value; }
        }

        private string _toJID="";
        /// <summary>
        /// 接受者ID
        /// </summary>
       [PropertyMapping(MatchName = "ZTOJID")]
        public string ToJID
        {
            get { return _toJID; }
            set { _toJID = value; }
        }

        private string _pushName="";
        /// <summary>
        /// 发送者名称
        /// </summary>
        [PropertyMapping(MatchName = "ZPUSHNAME")]
        public string PushName
        {
            get { return _pushName; }
            set { _pushName = value; }
        }

        private string _stanzaID="";
        /// <summary>
        /// ID
        /// </summary>
         [PropertyMapping(MatchName = "ZSTANZAID")]
        public string StanzaID
        {
            get { return _stanzaID; }
            set { _stanzaID = value; }
        }

        private string _msgText="";
        /// <summary>
        /// 文本内容
        /// </summary>
        [PropertyMapping(MatchName="ZTEXT")]
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        private decimal _msgSentDate;
        /// <summary>
        /// 消息发送时间
        /// </summary>
        public decimal MsgSentDate
        {
            get { return _msgSentDate; }
            set { _msgSentDate = value; }
        }
        private long _messageSize;
        /// <summary>
        /// 图像语音附件消息的大小
        /// </summary>
        public long MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }
        /// <summary>
        /// Starts empty, but the setter accepts null, and after that GetMsgAttachmentItem throws on
        /// its Count check.
        /// </summary>
        private List<WAmessageAttachModel> _msgAttachList = new List<WAmessageAttachModel>();
        /// <summary>
        /// 消息附件 多个附件
        /// </summary>
        public List<WAmessageAttachModel> MsgAttachList
        {
            get { return _msgAttachList; }
            set { _msgAttachList = value; }
        }

        public WAmessageAttachModel GetMsgAttachmentItem()
        {
            
            // An empty list returns null without searching. Otherwise Find returns the first
            // attachment whose AttachMsgId equals ZPK, or null if none matches. Example: ZPK 42
            // with attachments pointing at 41 and 42 returns the one for 42.
            if (MsgAttachList.Count > 0)
            {
                return MsgAttachList.Find(a => a.AttachMsgId == this.ZPK);
            }
            return null;
        }

        /// <summary>
        /// Auto-property, false by default; ChatSessionModel.MessageCount counts the messages where
        /// it is true.
        /// </summary>
        public bool IsRevoverChecked { get; set; }

        public int GroupEventType { get; set; }
        /// <summary>
        /// Typed as object, so the stored value's type is left to the caller and must be cast when
        /// read.
        /// </summary>
        public object GroupMemberID { get; set; }
    }
}
