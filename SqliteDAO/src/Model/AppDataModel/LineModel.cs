/*
 * Plain data holders for a second chat store shaped like the Kik models. LineChatModel holds a
 * chat's fields and its LineMessageModel list, each message owns a LineAttachModel, and GroupModel
 * and the empty LineModel stand apart. LineChatModel adds a selection flag, group fields and a
 * computed MessageCount, which is the only logic in the file. Each mapped LineMessageModel
 * property carries a PropertyMapping MatchName that is its upper-cased name, except ZPK, which is
 * paired with Z_PK. The coordinates, the attachment and the check flag carry no MatchName.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Has no members, so an instance carries no data.
    /// </summary>
    public class LineModel
    {

    }
    public class LineChatModel : DataBaseModel
    {
        /// <summary>
        /// Nullable and true by default, so a chat can be selected, unselected or neither.
        /// </summary>
        private bool? _isSelected = true;
        public bool? IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        private int a_ZPK;
        public int A_ZPK { get { return a_ZPK; } set { a_ZPK = value; } }

        private int b_ZPK;
        public int B_ZPK { get { return b_ZPK; } set { b_ZPK = value; } }

        private int _zTYPE;
        public int ZTYPE { get { return _zTYPE; } set { _zTYPE = value; } }

        private int _zunRead;
        public int ZUnRead { get { return _zunRead; } set { _zunRead = value; } }

        private decimal _zLastupdated;
        public decimal ZLastUpdated { get { return _zLastupdated; } set { _zLastupdated = value; } }

        private string _zLastMessage = "";
        public string ZLastMessage { get { return _zLastMessage; } set { _zLastMessage = value; } }

        private string _mId = "";
        public string MId { get { return _mId; } set { _mId = value; } }

        private int _zuserType;
        public int ZUserType { get { return _zuserType; } set { _zuserType = value; } }

        private string _zname = "";
        public string ZNAME { get { return _zname; } set { _zname = value; } }

        private string _zpictureUrl = "";
        public string ZPictureUrl { get { return _zpictureUrl; } set { _zpictureUrl = value; } }

        private string _chatImage = "";
        public string ChatImage { get { return _chatImage; } set { _chatImage = value; } }

        /// <summary>
        /// Starts empty, and MessageCount reads this list, so replacing it changes the count on the
        /// next read.
        /// </summary>
        private List<LineMessageModel> _msgModelList = new List<LineMessageModel>();
        public List<LineMessageModel> MsgModelList { get { return _msgModelList; } set { _msgModelList = value; } }

        /// <summary>
        /// Counts messages whose IsRevoverChecked is true, recomputed on every read and never
        /// stored. For example, four messages flagged true, false, true, false give 2. A null list
        /// gives 0 because FindAll is skipped.
        /// </summary>
        public int MessageCount
        {
            get
            {
                int count = 0;
                if (MsgModelList != null)
                {
                    // FindAll builds a new list, which is empty when nothing matches, so no match
                    // gives 0 and the stored list is left as it is.
                    List<LineMessageModel> tempData = MsgModelList.FindAll(p => p.IsRevoverChecked == true);
                    if (tempData != null)
                    {
                        count = tempData.Count;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// An auto-property with no link to MsgModelList, so it is not derived from the messages
        /// and stays 0 unless set.
        /// </summary>
        public int GroupMemberCount { get; set; }

        /// <summary>
        /// A public field that backs IsGroupMember, so writing either one changes the value both
        /// read.
        /// </summary>
        public bool _isGroupMember = false;
        public bool IsGroupMember { get { return _isGroupMember; } set { _isGroupMember = value; } }
    }

    public class LineMessageModel : DataBaseModel
    {
        private int _zpk;
        /// <summary>
        /// Z_PK, with an underscore, is the one MatchName here that is not simply the upper-cased
        /// property name.
        /// </summary>
        [PropertyMapping(MatchName = "Z_PK")]
        public int ZPK { get { return _zpk; } set { _zpk = value; } }

        private int _zcontentType;
        [PropertyMapping(MatchName = "ZCONTENTTYPE")]
        public int ZContentType{get{return _zcontentType;}set{_zcontentType = value;}}

        private int _zreadCount;
        [PropertyMapping(MatchName = "ZREADCOUNT")]
        public int ZReadCount { get { return _zreadCount; } set { _zreadCount = value; } }

        private int _zsendStatus;
        [PropertyMapping(MatchName = "ZSENDSTATUS")]
        public int ZSendStatus { get { return _zsendStatus; } set { _zsendStatus = value; } }

        private decimal _ztimeStamp;
        [PropertyMapping(MatchName = "ZTIMESTAMP")]
        public decimal ZTimeStamp { get { return _ztimeStamp; } set { _ztimeStamp = value; } }

        private int _zchat;
        [PropertyMapping(MatchName = "ZCHAT")]
        public int ZChat { get { return _zchat; } set { _zchat = value; } }

        private int _zsender;
        [PropertyMapping(MatchName = "ZSENDER")]
        public int ZSender { get { return _zsender; } set { _zsender = value; } }

        private string _zid = "";
        [PropertyMapping(MatchName = "ZID")]
        public string ZID { get { return _zid; } set { _zid = value; } }

        private int _zmessageType;
        [PropertyMapping(MatchName = "ZMESSAGETYPE")]
        public int ZMessageType { get { return _zmessageType; } set { _zmessageType = value; } }

        private string _msgText = "";
        [PropertyMapping(MatchName = "ZTEXT")]
        public string MsgText { get { return _msgText; } set { _msgText = value; } }

        private string _zcontentMetaData = "";
        [PropertyMapping(MatchName = "ZCONTENTMETADATA")]
        public string ZContentMetaData { get { return _zcontentMetaData; } set { _zcontentMetaData = value; } }

        /// <summary>
        /// ZLatitude and ZLongitute have no PropertyMapping and default to 0.0, so an unset
        /// location reads as zero rather than as missing.
        /// </summary>
        public double ZLatitude { get; set; }

        public double ZLongitute { get; set; }

        /// <summary>
        /// Each message gets a fresh LineAttachModel, which keeps MsgAttachment non-null until a
        /// setter assigns null.
        /// </summary>
        private LineAttachModel _msgAttachment = new LineAttachModel();
        public LineAttachModel MsgAttachment { get { return _msgAttachment; } set { _msgAttachment = value; } }

        /// <summary>
        /// The flag that MessageCount on LineChatModel counts; it is false by default, so a new
        /// message adds nothing to the count until it is set.
        /// </summary>
        public bool IsRevoverChecked { get; set; }
    }

    /// <summary>
    /// Has the same members as KikGroupModel but is a distinct type.
    /// </summary>
    public class GroupModel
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

    public class LineAttachModel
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

        /// <summary>
        /// Defaults to -1, while KikAttachModel's AttachType defaults to 0, so an unset value reads
        /// -1 here but 0 there.
        /// </summary>
        private int _attachType = -1;
        public int AttachType { get { return _attachType; } set { _attachType = value; } }
    }
}
