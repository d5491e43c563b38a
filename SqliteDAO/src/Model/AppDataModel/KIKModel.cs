/*
 * Plain data holders for one chat store: KikChatModel holds a chat's fields and its list of
 * KikMessageModel entries, and each message owns one KikAttachModel. KikGroupModel and the empty
 * KikModel hold no links to the others. Only KikMessageModel derives from DataBaseModel, and only
 * it marks some properties with PropertyMapping MatchName strings. No member validates or converts
 * its value; lists and attachments start non-null, but any setter can replace them with null.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Has no members, so an instance carries no data.
    /// </summary>
    public class KikModel
    {
        
    }
    /// <summary>
    /// One chat plus its messages; A_ZPK and B_ZPK are two separate ints, and nothing here links
    /// either one to a message's ZChat.
    /// </summary>
    public class KikChatModel
    {
        private int a_ZPK;
        public int A_ZPK { get { return a_ZPK; } set { a_ZPK = value; } }

        private int b_ZPK;
        public int B_ZPK { get { return b_ZPK; } set { b_ZPK = value; } }

        private bool _isDeleted;
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        private int _zTYPE;
        public int ZTYPE { get { return _zTYPE; } set { _zTYPE = value; } }

        private int _zunRead;
        public int ZUnRead { get { return _zunRead; } set { _zunRead = value; } }

        /// <summary>
        /// Stored as decimal, like ZTimeStamp on messages, so the raw number is kept without binary
        /// floating-point rounding; no date conversion happens here.
        /// </summary>
        private decimal _zLastupdated;
        public decimal ZLastUpdated { get { return _zLastupdated; } set { _zLastupdated = value; } }

        private string _zLastMessage = "";
        public string ZLastMessage { get { return _zLastMessage; } set { _zLastMessage = value; } }

        private int _zuserType;
        public int ZUserType { get { return _zuserType; } set { _zuserType = value; } }

        private string _zname = "";
        public string ZNAME { get { return _zname; } set { _zname = value; } }

        private string _zpictureUrl = "";
        public string ZPictureUrl { get { return _zpictureUrl; } set { _zpictureUrl = value; } }

        private string _chatImage = "";
        public string ChatImage { get { return _chatImage; } set { _chatImage = value; } }

        /// <summary>
        /// Starts as an empty list, so adding to a fresh chat needs no null check; assigning null
        /// through the setter removes that guarantee.
        /// </summary>
        private List<KikMessageModel> _msgModelList = new List<KikMessageModel>();
        public List<KikMessageModel> MsgModelList { get { return _msgModelList; } set { _msgModelList = value; } }

        private int _chatUser;
        public int ChatUser { get { return _chatUser; } set { _chatUser = value; } }
    }

    public class KikMessageModel : DataBaseModel
    {
        private int _zpk;
        public int ZPK { get { return _zpk; } set { _zpk = value; } }

        /// <summary>
        /// Starts at -1 rather than 0, so an instance whose value was never set reads -1.
        /// </summary>
        private int _messageUser = -1;
        /// <summary>
        /// The MatchName ZUSER differs from the property name MessageUser, and renaming the
        /// property leaves that string unchanged.
        /// </summary>
        [PropertyMapping(MatchName = "ZUSER")]
        public int MessageUser { get { return _messageUser; } set { _messageUser = value; } }

        private string _messageSender = "";
        public string MessageSender { get { return _messageSender; } set { _messageSender = value; } }

        private int _zcontentType;
        public int ZContentType { get { return _zcontentType; } set { _zcontentType = value; } }

        private int _zsendStatus;
        public int ZSendStatus { get { return _zsendStatus; } set { _zsendStatus = value; } }

        private decimal _ztimeStamp;
        [PropertyMapping(MatchName = "ZTIMESTAMP")]
        public decimal ZTimeStamp { get { return _ztimeStamp; } set { _ztimeStamp = value; } }

        private int _zchat;
        public int ZChat { get { return _zchat; } set { _zchat = value; } }

        private int _zsender;
        /// <summary>
        /// The MatchName is ZTYPE although the property is called ZSender, so the attribute string,
        /// not the property name, carries that name.
        /// </summary>
        [PropertyMapping(MatchName = "ZTYPE")]
        public int ZSender { get { return _zsender; } set { _zsender = value; } }

        private string _zid = "";
        public string ZID { get { return _zid; } set { _zid = value; } }

        private string _msgText = "";
        /// <summary>
        /// MatchName ZBODY is attached to MsgText, whose empty-string default stays when no value
        /// is assigned.
        /// </summary>
        [PropertyMapping(MatchName = "ZBODY")]
        public string MsgText { get { return _msgText; } set { _msgText = value; } }

        /// <summary>
        /// Each message gets its own new KikAttachModel. Reading attachment fields on a message
        /// without an attachment therefore gives empty strings and zeros, not a null reference.
        /// </summary>
        private KikAttachModel _msgAttachment = new KikAttachModel();
        public KikAttachModel MsgAttachment { get { return _msgAttachment; } set { _msgAttachment = value; } }

    }

    /// <summary>
    /// Has the same four members as GroupModel in LineModel.cs but is a separate type, so values
    /// must be copied field by field to move between them.
    /// </summary>
    public class KikGroupModel
    {
        private int _zid;
        public int ZID { get { return _zid; } set { _zid = value; } }

        private decimal _zcreatedTime;
        public decimal ZCreatedTime { get { return _zcreatedTime; } set { _zcreatedTime = value; } }

        private string _contactName = "";
        public string ContactName { get { return _contactName; } set { _contactName = value; } }

        private string _zpictureStatus = "";
        public string ZPictureStatus { get { return _zpictureStatus; } set { _zpictureStatus = value; } }
    }

    public class KikAttachModel
    {
        private string _attachMsgId = "";
        public string AttachMsgId { get { return _attachMsgId; } set { _attachMsgId = value; } }

        private string _attachLocalPath = "";
        public string AttachLocalPath { get { return _attachLocalPath; } set { _attachLocalPath = value; } }

        private string _attachPath = "";
        public string AttachPath { get { return _attachPath; } set { _attachPath = value; } }

        private string _attachThumbPath = "";
        public string AttachThumbPath { get { return _attachThumbPath; } set { _attachThumbPath = value; } }

        private string _attachTitle = "";
        public string AttachTitle { get { return _attachTitle; } set { _attachTitle = value; } }

        private long _attachFileSize;
        public long AttachFileSize { get { return _attachFileSize; } set { _attachFileSize = value; } }

        private int _attachType;
        public int AttachType { get { return _attachType; } set { _attachType = value; } }

        /// <summary>
        /// Starts null, unlike the string fields here, so code that reads the bytes must handle
        /// null.
        /// </summary>
        private byte[] _attachByte;
        public byte[] AttachByte { get { return _attachByte; } set { _attachByte = value; } }

        /// <summary>
        /// Backed by _attacFileType; AttachType above is a separate int, and both default to 0.
        /// </summary>
        private int _attacFileType;
        public int AttachFileType { get { return _attacFileType; } set { _attacFileType = value; } }
    }
}
