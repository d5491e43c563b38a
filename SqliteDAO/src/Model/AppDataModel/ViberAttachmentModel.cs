/*
 * Plain settable record for one message attachment: the message it belongs to, its own row, size,
 * video length, type, transfer state, several storage paths and a title, plus a selection flag.
 * Each property is a direct get/set with no validation or derivation, so setting one path never
 * updates another. Path and title strings start empty, MimeType and TransferState start null, and
 * IsSelected starts true.
 */
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    public class ViberAttachmentModel
    {
        /// <summary>
        /// Holds the owning message's row id, separate from RowID below; nothing here checks that
        /// either refers to an existing row.
        /// </summary>
        private int _msgID;
        /// <summary>
        /// 消息ID
        /// 消息表的行ID
        /// </summary>
        public int MsgID
        {
            get { return _msgID; }
            set { _msgID = value; }
        }
        private int _rowID;
        /// <summary>
        /// 行ID
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }
        /// <summary>
        /// Kept as a long so sizes beyond int range fit; no unit is applied or checked here, and it
        /// stays 0 until set.
        /// </summary>
        private long _attaFileSize;
        /// <summary>
        /// 附件大小
        /// </summary>
        public long AttaFileSize
        {
            get { return _attaFileSize; }
            set { _attaFileSize = value; }
        }
        /// <summary>
        /// A double, so fractional lengths are kept as given; it stays 0 when nothing is set.
        /// </summary>
        private double _attaVideoDuration;
        /// <summary>
        /// 视屏时间
        /// </summary>
        public double AttaVideoDuration
        {
            get { return _attaVideoDuration; }
            set { _attaVideoDuration = value; }
        }

        private string _attZNAME = "";
        /// <summary>
        /// ZNAME
        /// </summary>
        public string AttZNAME
        {
            get { return _attZNAME; }
            set { _attZNAME = value; }
        }
        /// <summary>
        /// 文件类型
        /// </summary>
        private string _mimeType;
        /// <summary>
        /// 文件类型
        /// </summary>
        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }


        /// <summary>
        /// Stored as text rather than a number and left null until set, unlike the path fields, so
        /// compare it as a string and allow for null.
        /// </summary>
        private string _transferState ;
        /// <summary>
        /// _transferState
        /// </summary>
        public string TransferState
        {
            get { return _transferState; }
            set { _transferState = value; }
        }
        /// <summary>
        /// The backup, true, download, cache, thumbnail and thumbnail-directory paths are separate
        /// strings. None is derived from another, and which one is used is left to the caller.
        /// </summary>
        private string _attaBackupPath = "";
        /// <summary>
        /// 备份文件相对路径
        /// </summary>
        public string AttaBackupPath
        {
            get { return _attaBackupPath; }
            set { _attaBackupPath = value; }
        }
        private string _attaTruePath = "";
        /// <summary>
        /// 真实路径
        /// </summary>
        public string AttaTruePath
        {
            get { return _attaTruePath; }
            set { _attaTruePath = value; }
        }
        private string _attaDownloadPath = "";
        /// <summary>
        /// 相对路径
        /// </summary>
        public string AttaDownloadPath
        {
            get { return _attaDownloadPath; }
            set { _attaDownloadPath = value; }
        }
        private string _attCachePath = "";
        /// <summary>
        /// AttCachePath
        /// </summary>
        public string AttCachePath
        {
            get { return _attCachePath; }
            set { _attCachePath = value; }
        }
        /// <summary>
        /// Kept as an opaque string; this class neither parses nor checks its format.
        /// </summary>
        private string _attPhotoLibUUID = "";
        /// <summary>
        /// AttPhotoLibUUID
        /// </summary>
        public string AttPhotoLibUUID
        {
            get { return _attPhotoLibUUID; }
            set { _attPhotoLibUUID = value; }
        }
        private string _attaThumbPath = "";
        /// <summary>
        /// AttaThumbPath
        /// </summary>
        public string AttaThumbPath
        {
            get { return _attaThumbPath; }
            set { _attaThumbPath = value; }
        }
        private string _attaThumbnailDirectory ="" ;
        /// <summary>
        ///_attaThumbnailDirectory 缩略图路径？
        /// </summary>
        public string AttaThumbnailDirectory
        {
            get { return _attaThumbnailDirectory; }
            set { _attaThumbnailDirectory = value; }
        }
        /// <summary>
        /// Starts empty rather than null, so it can be compared or concatenated without a null
        /// check.
        /// </summary>
        private string _attachTitle = "";
        /// <summary>
        /// 标题
        /// </summary>
        public string AttachTitle
        {
            get { return _attachTitle; }
            set { _attachTitle = value; }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        private bool _isSelected = true;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            // Non-nullable here, unlike the bool? selection flags on the chat and message models,
            // so it is only ever true or false; it starts true.
            get { return _isSelected; }
            set { _isSelected = value; }
        }


    }
}
