/*
 * Holds one message: an ordering index, a selection flag, row id, like fields, text, three date
 * forms, call and system fields, text state and attachment data. Every property is a direct
 * get/set except AttachmentId, whose setter can also raise IsHasAttachments. AttachmentList has no
 * initializer, so it stays null until a caller assigns a list.
 */
using System.Collections.Generic;
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    public class ViberMessageModel : DataBaseModel
    {
        /// <summary>
        /// 序号
        /// </summary>
        private int _phoneNumberIndex;
        /// <summary>
        /// 是否被选中
        /// </summary>
        private bool? _isSelected = true;
        /// <summary>
        /// 行ID
        /// </summary>
        private int _rowId;
        /// <summary>
        /// 星星数量
        /// </summary>
        private int _likeCount;
        /// <summary>
        /// Stored and returned as set, beside LikeCount; nothing in this class reads or combines
        /// the two.
        /// </summary>
        private int _likeType;
        /// <summary>
        /// 文本内容
        /// </summary>
        private string _msgText = "";
        /// <summary>
        /// 时间戳（对方）
        /// </summary>
        private double _msgDate;
        /// <summary>
        /// 时间（对方）
        /// </summary>
        private string _msgDateStr = "";
        /// <summary>
        /// 时间（本地）
        /// </summary>
        private string _msgDateText = "";
        /// <summary>
        /// The call count, call type and system type fields are plain storage, and the two strings
        /// start null rather than empty.
        /// </summary>
        private int _mesageCallCount;
        private string _mesageCallType;
        private string _mesageSystemType;
        /// <summary>
        /// 消息体
        /// </summary>
        private string _textState;
        /// <summary>
        /// 附件ID
        /// </summary>
        private int _attachmentId;
        /// <summary>
        /// “有附件”标示
        /// </summary>
        private bool _isHasAttachments = false;
        /// <summary>
        /// 附件列表
        /// </summary>
        private List<ViberAttachmentModel> _attachmentList;

        /// <summary>
        /// 序号
        /// </summary>
        public int PhoneNumberIndex
        {
            get { return _phoneNumberIndex; }
            set { _phoneNumberIndex = value; }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool? IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// 行ID
        /// </summary>
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        /// <summary>
        /// 星星数量
        /// </summary>
        public int LikeCount
        {
            get { return _likeCount; }
            set { _likeCount = value; }
        }

        public int LikeType 
        {
            get { return _likeType; }
            set { _likeType = value; }
        }

        /// <summary>
        /// 文本内容
        /// </summary>
        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; }
        }

        /// <summary>
        /// 时间戳（对方）
        /// </summary>
        public double MsgDate
        {
            // The numeric date and the two text forms are independent; setting MsgDate does not
            // refresh MsgDateStr or MsgDateText.
            get { return _msgDate; }
            set { _msgDate = value; }
        }

        /// <summary>
        /// 时间（对方）
        /// </summary>
        public string MsgDateStr
        {
            get { return _msgDateStr; }
            set { _msgDateStr = value; }
        }

        /// <summary>
        /// 时间（本地）
        /// </summary>
        public string MsgDateText
        {
            get { return _msgDateText; }
            set { _msgDateText = value; }
        }

        public int MesageCallCount
        {
            get { return _mesageCallCount; }
            set { _mesageCallCount = value; }
        }

        public string MesageCallType
        {
            get { return _mesageCallType; }
            set { _mesageCallType = value; }
        }

        public string MesageSystemType
        {
            get { return _mesageSystemType; }
            set { _mesageSystemType = value; }
        }

        /// <summary>
        /// 消息体
        /// </summary>
        public string TextState
        {
            get { return _textState; }
            set { _textState = value; }
        }

        /// <summary>
        /// 附件ID
        /// </summary>
        public int AttachmentId
        {
            get { return _attachmentId; }
            set 
            {
                _attachmentId = value;
                // Only -1 leaves the flag untouched; any other value, including 0, sets
                // IsHasAttachments true. The setter never sets the flag false, so assigning -1
                // after a real id keeps it true. The field's own default of 0 does not raise the
                // flag, because field initialization skips the setter.
                if (_attachmentId != -1)
                {
                    IsHasAttachments = true;
                }
            }
        }

        /// <summary>
        /// “有附件”标示
        /// </summary>
        public bool IsHasAttachments
        {
            // Can also be set directly, and a direct false sticks until the next AttachmentId
            // assignment other than -1.
            get { return _isHasAttachments; }
            set { _isHasAttachments = value; }
        }

        /// <summary>
        /// 附件列表
        /// </summary>
        public List<ViberAttachmentModel> AttachmentList
        {
            // Returns null until assigned, so callers must check before iterating or adding;
            // nothing here ties its contents to AttachmentId.
            get { return _attachmentList; }
            set { _attachmentList = value; }
        }

        /// <summary>
        /// Auto-property, false by default; the chat model's MessageCount counts the messages where
        /// this is true.
        /// </summary>
        public bool IsRevoverChecked { get; set; }
    }
}
