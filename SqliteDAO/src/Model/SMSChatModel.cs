/*
 * Holds one conversation: names, ids, handle and account strings, images, participants and the
 * list of MessageModel entries in MsgModelList. The lists start empty, while ImageBytes,
 * Participants, CacheRoomNames and ChatIdentifier start null. No member checks or converts the
 * value it is given.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class SMSChatModel : DataBaseModel
    {
        /// <summary>
        /// Nullable and false by default, so a chat is not a group unless set, and null is a third
        /// state.
        /// </summary>
        private bool? _isGroupMsg = false;
        public bool? IsGroupMsg { get { return _isGroupMsg; } set { _isGroupMsg = value; } }

        private string _contactName = "";
        public string ContactName { get { return _contactName; } set { _contactName = value; } }

        private string _firstName = "";
        public string FirstName { get { return _firstName; } set { _firstName = value; } }

        private string _lastName = "";
        public string LastName { get { return _lastName; } set { _lastName = value; } }

        private string _middName = "";
        public string MiddName { get { return _middName; } set { _middName = value; } }

        /// <summary>
        /// Starts true, and nothing here changes it when messages are added.
        /// </summary>
        private bool _isNewDate = true;
        public bool IsNewDate { get { return _isNewDate; } set { _isNewDate = value; } }

        /// <summary>
        /// Starts at long.MinValue, so any real message date compares greater; for example,
        /// Math.Max of this start value and 100 is 100.
        /// </summary>
        private long _lastMsgDate = long.MinValue;
        public long LastMsgDate { get { return _lastMsgDate; } set { _lastMsgDate = value; } }

        /// <summary>
        /// RowId, iMessageRowRowId and ChatStyle start at -1, so an unset value reads -1 rather
        /// than 0; GroupId starts at 0.
        /// </summary>
        private int _rowId = -1;
        public int RowId { get { return _rowId; } set { _rowId = value; } }

        private int _iMessageRowId = -1;
        public int iMessageRowRowId { get { return _iMessageRowId; } set { _iMessageRowId = value; } }

        private int _groupId = 0;
        public int GroupId { get { return _groupId; } set { _groupId = value; } }

        private string _chatGuid = "";
        public string ChatGuid { get { return _chatGuid; } set { _chatGuid = value; } }

        private string _handleId = "";
        public string HandleId { get { return _handleId; } set { _handleId = value; } }

        private string _handleService = "";
        public string HandleService { get { return _handleService; } set { _handleService = value; } }

        private string _accountLogin = "";
        public string AccountLogin { get { return _accountLogin; } set { _accountLogin = value; } }

        private string _cacheRoomNames;
        public string CacheRoomNames { get { return _cacheRoomNames; } set { _cacheRoomNames = value; } }

        private byte[] _imageBytes;
        public byte[] ImageBytes { get { return _imageBytes; } set { _imageBytes = value; } }

        private string _chatIdentifier;
        public string ChatIdentifier { get { return _chatIdentifier; } set { _chatIdentifier = value; } }

        private int _chatStyle = -1;
        public int ChatStyle { get { return _chatStyle; } set { _chatStyle = value; } }

        private List<string> _addressList = new List<string>();
        public List<string> AddressList { get { return _addressList; } set { _addressList = value; } }

        private List<byte[]> _imageBytesList = new List<byte[]>();
        public List<byte[]> ImageBytesList { get { return _imageBytesList; } set { _imageBytesList = value; } }

        /// <summary>
        /// Raw participant bytes with no parsing here; null until set.
        /// </summary>
        private byte[] _participants;
        public byte[] Participants { get { return _participants; } set { _participants = value; } }

        private string _country = "";
        public string Country { get { return _country; } set { _country = value; } }

        private List<MessageModel> _msgModelList = new List<MessageModel>();
        public List<MessageModel> MsgModelList { get { return _msgModelList; } set { _msgModelList = value; } }

        /// <summary>
        /// True by default and not tied to HandleService, so the two can disagree.
        /// </summary>
        private bool _isSMS = true;
        public bool IsSMS { get { return _isSMS; } set { _isSMS = value; } }

        /// <summary>
        /// Starts empty and, like AddressList, holds plain strings with no rule on order or
        /// duplicates.
        /// </summary>
        private List<string> _concateList = new List<string>();
        public List<string> ConcateList { get { return _concateList; } set { _concateList = value; } }
    }
}
