using System;

namespace SqliteDAO.Model
{
    /// <summary>
    /// One message row; paired names let the same fields load from both the plain and the madrid
    /// column sets.
    /// </summary>
    public class SMSCachesModel : DataBaseModel
    {

        private string _smsText = "";
        /// <summary>
        /// text:Indicates the message text received in this 
        /// smsmessage or madridsmessage tables
        /// </summary>
        [PropertyMapping(MatchName = "text")]
        public string SmsText
        {
            get { return _smsText; }
            set { _smsText = value; }
        }

        private string _address = "";
        /// <summary>
        /// address:Indicates the column address phone number of the sms message
        /// id:indicates the send caches id
        /// </summary>
        [PropertyMapping(MatchName = "address,id")]
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Starts at -1 so a row with no handle_id or rowid can be told apart from id 0.
        /// </summary>
        private int _handleId = -1;
        /// <summary>
        /// handle_id:Indicates the send caches roomid
        /// rowid: Indicates the information of SMSMesssage interface controller queried when 
        /// viewing the message
        /// </summary>
        [PropertyMapping(MatchName = "handle_id,rowid")]
        public int HandleId
        {
            get { return _handleId; }
            set { _handleId = value; }
        }

        private int _groupId;
        /// <summary>
        /// group_id
        /// </summary>
        [PropertyMapping(MatchName = "group_id")]
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        private int _flags;
        /// <summary>
        /// flags
        /// </summary>
        [PropertyMapping(MatchName = "flags")]
        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        private string _madridHandle = "";
        /// <summary>
        /// madrid_handle
        /// </summary>
        [PropertyMapping(MatchName = "madrid_handle")]
        public string MadridHandle
        {
            get { return _madridHandle; }
            set { _madridHandle = value; }
        }
        private byte[] _attributedBody;
        /// <summary>
        /// AttributedBody
        /// </summary>
        [PropertyMapping(MatchName = "attributedBody,madrid_attributedBody")]
        public byte[] AttributedBody
        {
            get { return _attributedBody; }
            set { _attributedBody = value; }
        }

        private string _service = "";
        /// <summary>
        /// service or madrid_service
        /// </summary>
        [PropertyMapping(MatchName = "service,madrid_service")]
        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        private string _account = "";
        /// <summary>
        /// account
        /// </summary>
        [PropertyMapping(MatchName = "account,madrid_account")]
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        private string _country = "";
        /// <summary>
        /// country
        /// </summary>
        [PropertyMapping(MatchName = "country")]
        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }

        private int _date;
        /// <summary>
        /// date
        /// </summary>
        [PropertyMapping(MatchName = "date")]
        public int Date
        {
            get { return _date; }
            set { _date = value; }
        }
        private int _dateRead;
        /// <summary>
        /// date_read or madrid_date_read
        /// </summary>
        [PropertyMapping(MatchName = "date_read,madrid_date_read")]
        public int DateRead
        {
            get { return _dateRead; }
            set { _dateRead = value; }
        }
        /// <summary>
        /// Defaults to 1 when no column fills it; with madrid_date_delivered it takes a date value
        /// rather than a flag.
        /// </summary>
        private int _isdelivered = 1;
        /// <summary>
        /// is_delivered or delevied date
        /// </summary>
        [PropertyMapping(MatchName = "is_delivered,madrid_date_delivered")]
        public int IsDelivered
        {
            get { return _isdelivered; }
            set { _isdelivered = value; }
        }

        /// <summary>
        /// These default to 1, so rows missing the column look sent by the owner.
        /// </summary>
        private int _isFromMe = 1;
        /// <summary>
        /// is_from_me
        /// </summary>
        [PropertyMapping(MatchName = "is_from_me")]
        public int IsFromMe
        {
            get { return _isFromMe; }
            set
            {
                _isFromMe = value;
            }
        }
        private int _isRead;
        /// <summary>
        /// is_read
        /// </summary>
        [PropertyMapping(MatchName = "is_read,read")]
        public int IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        private int _isSent = 1;
        /// <summary>
        /// is_sent
        /// </summary>
        [PropertyMapping(MatchName = "is_sent")]
        public int IsSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }
        private string _cacheRoomNames;
        /// <summary>
        /// cache_roomnames
        /// </summary>
        [PropertyMapping(MatchName = "cache_roomnames,madrid_roomnames")]
        public string CacheRoomNames
        {
            get { return _cacheRoomNames; }
            set { _cacheRoomNames = value; }
        }

        /// <summary>
        /// Starts selected for restore.
        /// </summary>
        private bool _isSelected = true;
        /// <summary>
        /// select restore
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
    }
}
