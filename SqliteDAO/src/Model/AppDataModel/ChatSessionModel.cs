/*
 * Holds one chat session as a settable record: scalar fields for the session row, plus three lists
 * that carry its group info, group members and messages on the object itself. Each property is a
 * plain get/set over a private field, with two exceptions. MsgModelList rebuilds an empty list
 * when its field is null. MessageCount is computed on each read from the messages whose
 * IsRevoverChecked flag is set. String fields start empty and lists start empty, while
 * OriginalData and MyImage start null.
 */
using System.Collections.Generic;
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// 微信用户信息
    /// </summary>
    public class ChatSessionModel:DataBaseModel
    {
        /// <summary>
        /// Nullable, so besides true and false it can hold null; a new session starts as true, so
        /// it is selected until something clears it.
        /// </summary>
        private bool? _isSelected = true;
        /// <summary>
        /// 是否被用户选中
        /// </summary>
        public bool? IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// A plain int with no checks; it stays 0 until a caller sets it.
        /// </summary>
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }
        /// <summary>
        /// Typed as object, so a caller must cast it back to whatever type was stored; it starts as
        /// null.
        /// </summary>
        private object _originalData;
        /// <summary>
        /// 原始数据 含有图片
        /// </summary>
        public object OriginalData
        {
            get { return _originalData; }
            set { _originalData = value; }
        }

        private int _sessionType;
        /// <summary>
        /// ZSESSIONTYPE
        /// </summary>
        public int SessionType
        {
            get { return _sessionType; }
            set { _sessionType = value; }
        }

        
        private int _unReadCount;
        /// <summary>
        /// ZUNREADCOUNT
        /// </summary>
        public int UnReadCount
        {
            get { return _unReadCount; }
            set { _unReadCount = value; }
        }

        /// <summary>
        /// A single int, separate from the GroupinfolList collection below; nothing in this class
        /// keeps the two in step.
        /// </summary>
        private int _groupInfo;
        /// <summary>
        /// 群聊信息ID
        /// </summary>
        public int GroupInfo
        {
            get { return _groupInfo; }
            set { _groupInfo = value; }
        }
        
        private int _lastMsgId;
        public int LastMsgId
        {
            get { return _lastMsgId; }
            set { _lastMsgId = value; }
        }

        /// <summary>
        /// Stored as a decimal and returned exactly as set; nothing in this class converts or
        /// formats it.
        /// </summary>
        private decimal _lastMessageDate;
        /// <summary>
        /// 最后一条消息的时间
        /// </summary>
        public decimal LastMessageDate
        {
            get { return _lastMessageDate; }
            set { _lastMessageDate = value; }
        }

        private string _contactNames = "";
        /// <summary>
        /// 联系人名称
        /// </summary>
        public string ContactNames
        {
            get { return _contactNames; }
            set { _contactNames = value; }
        }
        /// <summary>
        /// 联系人ID
        /// </summary>
        private string _contactJid="";
        /// <summary>
        /// 联系人ID
        /// </summary>
        public string ContactJid
        {
            get { return _contactJid; }
            set { _contactJid = value; }
        }

        private string _chatName="";
        public string ChatName
        {
            get { return _chatName; }
            set { _chatName = value; }
        }
        /// <summary>
        /// 最后一条消息内容
        /// </summary>
        private string _lastMsgText="";
        /// <summary>
        /// 最后一条消息内容
        /// </summary>
        public string LastMsgText
        {
            get { return _lastMsgText; }
            set { _lastMsgText = value; }
        }

        /// <summary>
        /// A non-nullable flag that starts false; no member here reads it or changes it on its own.
        /// </summary>
        private bool _isDeleted;
        /// <summary>
        /// 是否已经被删除
        /// </summary>
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }
        private string _chatImage="";
        /// <summary>
        /// 聊天图标
        /// </summary>
        public string ChatImage
        {
            get { return _chatImage; }
            set { _chatImage = value; }
        }

        /// <summary>
        /// This list and the member list below start empty, but their setters accept null, so a
        /// caller that assigns null gets null back, unlike MsgModelList.
        /// </summary>
        private List<GroupInfoModel> _groupinfolList = new List<GroupInfoModel>();
        /// <summary>
        /// 用户信息 //本来是一个关系，但是导入不支持N跳，于是暂时直接获取内部数据显示
        /// </summary>
        public List<GroupInfoModel> GroupinfolList
        {
            get { return _groupinfolList; }
            set { _groupinfolList = value; }
        }

        private List<GroupMemberModel> _groupmemberlList = new List<GroupMemberModel>();
        /// <summary>
        /// 用户信息 //本来是一个关系，但是导入不支持N跳，于是暂时直接获取内部数据显示
        /// </summary>
        public List<GroupMemberModel> GroupmemberlList
        {
            get { return _groupmemberlList; }
            set { _groupmemberlList = value; }
        }

         private List<WAMessageModel> _msgModelList = new List<WAMessageModel>();
        /// <summary>
        /// 用户信息 //本来是一个关系，但是导入不支持N跳，于是暂时直接获取内部数据显示
        /// </summary>
        public List<WAMessageModel> MsgModelList
         {
             // If the setter stored null, the next read replaces it with a new empty list and
             // keeps that list, so readers such as MessageCount never receive null from here.
             get {
                 if (_msgModelList == null)
                 {
                     _msgModelList = new List<WAMessageModel>();
                 }
                 return _msgModelList; 
             }
             set { _msgModelList = value; }
         }

         /// <summary>
         /// Never stored, only computed on each read: it counts the messages whose IsRevoverChecked
         /// is true. Example: five messages with two flagged gives 2, and an empty list gives 0.
         /// </summary>
         public int MessageCount
         {
             get
             {
                 int count = 0;

                 if (MsgModelList != null)
                 {
                     // FindAll builds a new list on every call, so each read of MessageCount makes
                     // a full pass over the messages.
                     var list = MsgModelList.FindAll(p => p.IsRevoverChecked);

                     if (list != null)
                     {
                         count = list.Count;
                     }
                 }

                 return count;
             }
                 
         }
        
        /// <summary>
        /// 自己头像
        /// </summary>
        public string MyImage { get; set; }
    }
}
