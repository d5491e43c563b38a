/*
 * Holds one message attachment as plain data: message and row ids, a GUID, creation and start
 * times as raw longs plus a text form of the creation time, file name, size, type names, transfer
 * state and direction, raw bytes or a URL, and a list of AttachDetailModel entries. Some strings
 * start empty and others null, so readers must check each one.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class AttachmentModel
    {
        private int _msgID;
        private int _rowID;
        private string _attGUID = "";
        private long _createDate;
        private string _createDateText = "";
        private long _startDate;
        /// <summary>
        /// FileName, UtiName and MimeType have no initializer and stay null until set, unlike the
        /// empty-string fields.
        /// </summary>
        private string _fileName;
        private long _fileSize;
        private string _utiName;
        private string _mimeType;
        private int _transferState;
        /// <summary>
        /// Starts at -1, which stays in place until a reader assigns a value.
        /// </summary>
        private int _isOutgoing = -1;
        private string _transferName = "";
        /// <summary>
        /// Null until assigned; AttaUrl is another way to carry the content.
        /// </summary>
        private byte[] _attaData;
        /// <summary>
        /// Starts as an empty list so callers can add entries directly. The setter can still
        /// replace it with null.
        /// </summary>
        private List<AttachDetailModel> _attachDetailList = new List<AttachDetailModel>();
        /// <summary>
        /// New attachments start selected.
        /// </summary>
        private bool _isSelected = true;
        public AttachmentModel()
        {
        }

        public int MsgID
        {
            get { return _msgID; }
            set { _msgID = value; }
        }

        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        public string AttGUID
        {
            get { return _attGUID; }
            set { _attGUID = value; }
        }

        public long CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        public string CreateDateText
        {
            get { return _createDateText; }
            set { _createDateText = value; }
        }

        public long StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string UtiName
        {
            get { return _utiName; }
            set { _utiName = value; }
        }

        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }

        public int TransferState
        {
            get { return _transferState; }
            set { _transferState = value; }
        }

        public int IsOutgoing
        {
            get { return _isOutgoing; }
            set { _isOutgoing = value; }
        }

        public string TransferName
        {
            get { return _transferName; }
            set { _transferName = value; }
        }

        public byte[] AttaData
        {
            get { return _attaData; }
            set { _attaData = value; }
        }

        public string AttaUrl { get; set; }

        public List<AttachDetailModel> AttachDetailList
        {
            get { return _attachDetailList; }
            set { _attachDetailList = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
    }
}
