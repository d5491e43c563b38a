/*
 * Holds one conversation: its identifiers, group status, a summary of the last message, contact
 * icon bytes, its message list and a list of participants for group chats. Most properties pass
 * straight to their fields, with three exceptions. The GroupId setter also sets IsGroupChat.
 * ContactName falls back to the target identifier when no name is stored. MessageCount counts
 * flagged messages on every read. RowId and MemberId start at -1 and both lists start empty, while
 * the identifier and last-message strings start null.
 */
using System.Collections.Generic;
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    ///Viber Chat Model
    /// </summary>
    public class ViberChatModel : DataBaseModel
    {
        /// <summary>
        /// Both ids start at -1 rather than 0, so code that reads them before assignment gets -1.
        /// </summary>
        private int _rowId = -1;
        private int _memberId=-1;
        private string _chatIdentifier;
        private string _chatTargetIdentifier;
        private bool _isGroupChat;
        private string _groupId;
        private string _contactName = "";
        private double _lastMsgDate;
        private string _lastMessageText;
        /// <summary>
        /// The last message is kept both as this model and as separate text, type and date fields;
        /// setting one does not update the others.
        /// </summary>
        private ViberMessageModel _lastMessageModel;
        private string _lastMessageType;
        private string _targetContactIconId;
        private List<ViberMessageModel> _msgModelList = new List<ViberMessageModel>();
        /// <summary>
        /// Arrays are reference types, so ImageBytes stores and returns this same array, and later
        /// changes a caller makes to its elements show up here.
        /// </summary>
        byte[] _imageBytes;
        private bool? _isSelected = true;

        /// <summary>
        /// Separate from MsgModelList: filling the messages does not fill this list, and it stays
        /// empty unless a caller adds to it or replaces it.
        /// </summary>
        private List<InterlocutorModel> _contactList = new List<InterlocutorModel>();//群聊通讯录列表

        /// <summary>
        /// 聊天窗口ID
        /// </summary>
        public string ChatIdentifier
        {
            get { return _chatIdentifier; }
            set { _chatIdentifier = value; }
        }
        /// <summary>
        /// 消息表ID路
        /// </summary>
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }
        /// <summary>
        /// 第二个标识
        /// </summary>
        public int MemberId
        {
            get { return _memberId; }
            set { _memberId = value; }
        }
        /// <summary>
        /// 目标ID
        /// </summary>
        public string ChatTargetIdentifier
        {
            get { return _chatTargetIdentifier; }
            set { _chatTargetIdentifier = value; }
        }
        /// <summary>
        /// 是否群聊
        /// </summary>
        public bool IsGroupChat
        {
            get { return _isGroupChat; }
            set { _isGroupChat = value; }
        }
        /// <summary>
        /// 群聊ID
        /// </summary>
        public string GroupId
        {
            get { return _groupId; }
            set
            {
                // Assigning GroupId also decides IsGroupChat: any non-empty id sets it true, and
                // null or empty sets it false. Example: GroupId = "g1" makes IsGroupChat true, and
                // a later GroupId = "" turns it back to false. Because of this, a direct
                // IsGroupChat assignment only lasts if it comes after the last GroupId assignment.
                _groupId = value;
                if (!string.IsNullOrEmpty(_groupId))
                {
                    IsGroupChat = true;
                }
                else
                {
                    IsGroupChat = false;
                }
            }
        }

        /// <summary>
        /// 联系人姓名
        /// </summary>
        public string ContactName
        {
            get {
                // The fallback happens only on read; the field keeps the raw value. Example: after
                // ContactName = "" and ChatTargetIdentifier = "123", reading ContactName returns
                // "123". If both are empty, the identifier's value comes back, which can be null.
                if (string.IsNullOrEmpty(_contactName))
                {
                    return _chatTargetIdentifier;
                }
                else {
                    return _contactName;
                }
            }
            set { _contactName = value; }
        }

        /// <summary>
        /// 最后一条消息时间
        /// </summary>
        public double LastMsgDate
        {
            get { return _lastMsgDate; }
            set { _lastMsgDate = value; }
        }

        /// <summary>
        /// 最后一条消息
        /// </summary> 
        public string LastMessageText
        {
            get { return _lastMessageText; }
            set { _lastMessageText = value; }
        }

        /// <summary>
        /// 最后一条消息模型
        /// </summary>
        public ViberMessageModel LastMessageModel
        {
            get { return _lastMessageModel; }
            set { _lastMessageModel = value; }
        }

        /// <summary>
        /// 最后一条消息类型
        /// </summary>
        public string LastMessageType
        {
            get { return _lastMessageType; }
            set { _lastMessageType = value; }
        }

        /// <summary>
        /// 头像ID
        /// </summary>
        public string TargetContactIconId
        {
            get { return _targetContactIconId; }
            set { _targetContactIconId = value; }
        }

        /// <summary>
        /// 头像二进制流
        /// </summary>
        public byte[] ImageBytes
        {
            get
            {
                return _imageBytes;

            }
            set
            {

                _imageBytes = value;
            }

        }

        /// <summary>
        /// 消息模型 列表
        /// </summary>
        public List<ViberMessageModel> MsgModelList
        {
            get { return _msgModelList; }
            set { _msgModelList = value; }
        }
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool? IsSelected
        {
            // Nullable, so it can hold null as well as true or false; a new chat starts as true.
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        //群聊使用的通讯录列表
        public List<InterlocutorModel> ContactList
        {
            get { return _contactList; }
            set { _contactList = value; }
        }

        /// <summary>
        /// Recomputed on each read by counting messages whose IsRevoverChecked is true; for
        /// example, three flagged out of eight gives 3. MsgModelList here has no lazy guard, so
        /// after it is set to null the check below leaves the count at 0.
        /// </summary>
        public int MessageCount
        {
            get
            {
                int count = 0;

                if (MsgModelList != null)
                {
                    // FindAll allocates a new list on every read, so reading MessageCount inside a
                    // loop repeats the full scan each time.
                    var list = MsgModelList.FindAll(p => p.IsRevoverChecked);

                    if (list != null)
                    {
                        count = list.Count;
                    }
                }

                return count;
            }
           
        }
    }
}
