/*
 * Holds the data for one attachment file: its name and size, selection and preview flags,
 * attachment type, and several paths. The paths are the full file path, the cache directory, the
 * target save path, the backup file name and path, and the cached file path. It can also carry an
 * MBFileRecord from the iOSBackup manifest model. String fields start empty rather than null, new
 * items start selected, and the type defaults to AttachmentType.File; MBFile stays null until
 * assigned.
 */
using iOSBackup.Manifest.Model;

namespace SqliteDAO.Model
{
    public class AttachDetailModel
    {
        /// <summary>
        /// New items start selected, so they are included unless cleared.
        /// </summary>
        private bool _isSelected = true;
        private string _fileName = "";
        private bool _isPerviewImage;
        private long _fileSize;
        private string _attachFilePath = "";
        private string _attCachePath = "";
        private string _attSavePath = "";
        /// <summary>
        /// The type stays File unless a reader assigns another AttachmentType.
        /// </summary>
        private AttachmentType _attachmentMenu = AttachmentType.File;
        private string _backFileName = "";
        private string _backUpFilePath = "";
        private string _encryptFilePath = "";
        public AttachDetailModel()
        {
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public bool IsPerviewImage
        {
            get { return _isPerviewImage; }
            set { _isPerviewImage = value; }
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

        /// <summary>
        /// 文件完整路径
        /// </summary>
        public string AttachFilePath
        {
            get { return _attachFilePath; }
            set { _attachFilePath = value; }
        }

        /// <summary>
        /// 缓存目录路径
        /// </summary>
        public string AttCachePath
        {
            get { return _attCachePath; }
            set { _attCachePath = value; }
        }

        /// <summary>
        /// 需要保存到的文件路径
        /// </summary>
        public string AttSavePath
        {
            get { return _attSavePath; }
            set { _attSavePath = value; }
        }

        public AttachmentType AttachmentMenu
        {
            get { return _attachmentMenu; }
            set { _attachmentMenu = value; }
        }

        public string BackFileName
        {
            get { return _backFileName; }
            set { _backFileName = value; }
        }

        public string BackUpFilePath
        {
            get { return _backUpFilePath; }
            set { _backUpFilePath = value; }
        }

        /// <summary>
        /// MBFile记录
        /// </summary>
        public MBFileRecord MBFile { get; set; }

        /// <summary>
        /// 缓存的文件全路径
        /// </summary>
        public string EncryptPath
        {
            get { return _encryptFilePath; }
            set { _encryptFilePath = value; }
        }
    }
}
