/*
 * Holds one message with its text, dates, flags, handle and attachments as plain properties;
 * SMSChatModel keeps a list of these in MsgModelList. There is no logic, and each value is read
 * back as it was set. Dates appear both as long numbers and as separate strings, and nothing here
 * keeps the two in step.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class MessageModel : DataBaseModel
    {
        /// <summary>
        /// PhoneNumber and ShotDateTime start null, unlike most string fields here, which start
        /// empty.
        /// </summary>
        private string _phoneNumber;
        public string PhoneNumber { get { return _phoneNumber; } set { _phoneNumber = value; } }

        private string _shotDateTime;
        public string ShotDateTime { get { return _shotDateTime; } set { _shotDateTime = value; } }

        private string _sendDateTime = "";
        public string SendDateTime { get { return _sendDateTime; } set { _sendDateTime = value; } }

        /// <summary>
        /// A nullable selection flag, true by default, which also allows a third null state.
        /// </summary>
        private bool? _isSelected = true;
        public bool? IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        private int _rowId;
        public int RowId { get { return _rowId; } set { _rowId = value; } }

        private string _msgText = "";
        public string MsgText { get { return _msgText; } set { _msgText = value; } }

        private int _handleId;
        public int HandleId { get { return _handleId; } set { _handleId = value; } }

        private int _targetChatId = 0;
        public int TargetChatId { get { return _targetChatId; } set { _targetChatId = value; } }

        private string _subject = "";
        public string Subject { get { return _subject; } set { _subject = value; } }

        /// <summary>
        /// GroupMsgDate is nullable and GroupMsgDateString also starts null, so both need a check
        /// before use.
        /// </summary>
        private DateTime? _groupMsgDate;
        public DateTime? GroupMsgDate { get { return _groupMsgDate; } set { _groupMsgDate = value; } }

        public string GroupMsgDateString { get; set; }

        /// <summary>
        /// MsgDate and MsgReadDate are raw longs, while MsgDateStr, MsgDateText and MsgReadDateText
        /// are separate strings, so setting a number does not update its text.
        /// </summary>
        private long _msgDate;
        public long MsgDate { get { return _msgDate; } set { _msgDate = value; } }

        private string _msgDateStr = "";
        public string MsgDateStr { get { return _msgDateStr; } set { _msgDateStr = value; } }

        private long _msgReadDate;
        public long MsgReadDate { get { return _msgReadDate; } set { _msgReadDate = value; } }

        private long _textMsgSize;
        public long TextMsgSize { get { return _textMsgSize; } set { _textMsgSize = value; } }

        private string _msgDateText = "";
        public string MsgDateText { get { return _msgDateText; } set { _msgDateText = value; } }

        private string _msgReadDateText = "";
        public string MsgReadDateText { get { return _msgReadDateText; } set { _msgReadDateText = value; } }

        private bool _isTextMedia;
        public bool IsTextMedia { get { return _isTextMedia; } set { _isTextMedia = value; } }

        private bool _isHeartImg;
        public bool IsHeartImg { get { return _isHeartImg; } set { _isHeartImg = value; } }

        private bool _isBalloonUrl;
        public bool IsBalloonUrl { get { return _isBalloonUrl; } set { _isBalloonUrl = value; } }

        /// <summary>
        /// IsDelivered, IsFinished and IsRead are ints that start at 1, while IsSent and IsFromMe
        /// start at 0. Nothing limits any of them to 0 or 1.
        /// </summary>
        private int _isDelivered = 1;
        public int IsDelivered { get { return _isDelivered; } set { _isDelivered = value; } }

        private int _isFinished = 1;
        public int IsFinished { get { return _isFinished; } set { _isFinished = value; } }

        private bool _isAttachments;
        public bool IsAttachments { get { return _isAttachments; } set { _isAttachments = value; } }

        private int _isRead = 1;
        public int IsRead { get { return _isRead; } set { _isRead = value; } }

        private int _isSent;
        public int IsSent { get { return _isSent; } set { _isSent = value; } }

        private string _service = "";
        public string Service { get { return _service; } set { _service = value; } }

        private int _isFromMe;
        public int IsFromMe { get { return _isFromMe; } set { _isFromMe = value; } }

        private string _cacheRoomNames;
        public string CacheRoomNames { get { return _cacheRoomNames; } set { _cacheRoomNames = value; } }

        /// <summary>
        /// Raw bytes with no decoding here; null until set.
        /// </summary>
        private byte[] _attributedBody;
        public byte[] AttributedBody { get { return _attributedBody; } set { _attributedBody = value; } }

        private bool _isDeleteData;
        public bool IsDeleteData { get { return _isDeleteData; } set { _isDeleteData = value; } }

        private bool _isEdited;
        public bool IsEdited { get { return _isEdited; } set { _isEdited = value; } }

        /// <summary>
        /// Starts null, unlike the lists in SMSChatModel, so a caller must create the dictionary
        /// before adding keys.
        /// </summary>
        private Dictionary<string, object> _attachmentInfoDic;
        public Dictionary<string, object> AttachmentInfoDic { get { return _attachmentInfoDic; } set { _attachmentInfoDic = value; } }

        private long _madridDateDelivered = 0;
        public long MadridDateDelivered { get { return _madridDateDelivered; } set { _madridDateDelivered = value; } }

        private string _madridHandle = "";
        public string MadridHandle { get { return _madridHandle; } set { _madridHandle = value; } }

        private string _address = "";
        public string Address { get { return _address; } set { _address = value; } }

        /// <summary>
        /// Also starts null, so a list must be assigned before an AttachmentModel can be added.
        /// </summary>
        private List<AttachmentModel> _attachmentList;
        public List<AttachmentModel> AttachmentList { get { return _attachmentList; } set { _attachmentList = value; } }

        private byte[] _payload_data;
        public byte[] Payload_data { get { return this._payload_data; } set { this._payload_data = value; } }

        /// <summary>
        /// A public field, true by default, that is read and written directly rather than through a
        /// property.
        /// </summary>
        public bool isInsert = true;
    }
}
