/*
 * View-model classes for a WPF notes list. NoteItemViewModel holds one note from one of three
 * sources: a NoteRecords object, a parsed backup Note, or an iCloud NotesData. Each constructor
 * copies what it needs from its source into display properties, whose setters call
 * OnPropertyChanged with the property name. iCloudNoteAttachmentModel holds one attachment's
 * metadata, thumbnail and raw image bytes, and NoteItemViewModel.AttachmentList holds those
 * models. In both classes, some setters notify and others only store the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using AndroidTransfer.Model;
using SqliteDAO.Model;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class NoteItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the backup-note constructor or by the NoteItem setter; it stays null for the
        /// other constructors.
        /// </summary>
        private SyncLibrary.Parsers.Information.Model.Note _noteItem;

        /// <summary>
        /// Stays false unless the backup-note constructor finds non-empty content that lacks the
        /// marker character.
        /// </summary>
        private bool _isEditNote = false;

        private iCloud.Model.NotesData _icloudNote;

        private iCloud.Model.HighNoteAttachment _noteAttachment;
        /// <summary>
        /// Only the NoteRecords constructor sets this, and it copies none of the record into the
        /// display properties.
        /// </summary>
        public iCloud.Model.NoteRecords NoteRecordModel { get; set; }

        public SyncLibrary.Parsers.Information.Model.Note NoteItem
        {
            get { return _noteItem; }
            set { _noteItem = value; }
        }

        public bool IsEditNote
        {
            get { return _isEditNote; }
            set { _isEditNote = value ; }
        }

        public iCloud.Model.NotesData IcloudNote
        {
            get
            {
                return _icloudNote;
            }

            set
            {
                _icloudNote = value;
            }
        }

        /// <summary>
        /// Leaves every string property null. CreateDateTime and ModifyDateTime hold the time at
        /// which the object was built.
        /// </summary>
        public NoteItemViewModel()
        {

        }

        /// <summary>
        /// 本地备份文件的实例化方法
        /// </summary>
        public NoteItemViewModel(iCloud.Model.NoteRecords noteRecord)
        {
            // No title, content or dates are derived here, so NoteTitle and the other display
            // strings stay null.
            NoteRecordModel = noteRecord;
        }
        /// <summary>
        /// ios备份文件的实例化方法
        /// </summary>
        public NoteItemViewModel(SyncLibrary.Parsers.Information.Model.Note noteItem)
        {
            this._noteItem = noteItem;

            // noteItem must be non-null; it and its Subject are dereferenced without checks.
            NoteKey = noteItem.NoteKey;

            // Strips CR and LF so a multi-line subject shows as one line; the NoteTitle getter
            // strips them again on read.
            NoteTitle = noteItem.Subject.Replace("\n", "").Replace("\r","");

            // With empty content, the raw Subject is shown instead, still with any line breaks,
            // and IsEditNote keeps its default of false.
            if (string.IsNullOrEmpty(noteItem.Content))
            {
                NoteContent = noteItem.Subject;
            }
            else
            {
               // The content is passed through FilterHTMLText, and the result is both shown and
               // tested for the marker character.
               string filterContent = SqliteDAO.Utility.FilterHTML.FilterHTMLText(noteItem.Content);
               this.NoteContent =filterContent ;
               // Filtered text that contains the character in this literal marks the note as not
               // editable; any other text marks it editable.
               if (filterContent.Contains("￼"))
               {
                   this.IsEditNote = false;
               }
               else
               {
                   this.IsEditNote = true;
               }
            }

            // The DateTime values keep full precision for sorting or comparison, while the strings
            // below are short dates in the current culture.
            CreateDateTime = noteItem.DateCreated;
            ModifyDateTime = noteItem.DateModified;

            CreateDate = noteItem.DateCreated.ToShortDateString();
            ModifyDate = noteItem.DateModified.ToShortDateString();

        }

        public NoteItemViewModel(iCloud.Model.NotesData noteItem)
        {
            IcloudNote = noteItem;

            // noteItem and its DetailContent must be non-null. This constructor sets no
            // CreateDate, and both DateTime properties keep the construction time.
            NoteKey = noteItem.NoteId;

            NoteTitle = noteItem.Subject;

            // Same fallback as the backup constructor: an empty body shows the subject.
            if (string.IsNullOrEmpty(noteItem.DetailContent.Content))
            {
                NoteContent = noteItem.Subject;
            }
            else
            {
                NoteContent = noteItem.DetailContent.Content;
            }

            // Only values containing '+' are parsed; any other value is shown exactly as received.
            if (noteItem.DateModified.Contains("+"))
            {
                try
                {

                    // Keeps the text before the first '+'. Because empty entries are removed,
                    // "+0800" yields "0800", which then fails to convert and falls into the catch.
                    string[] dateArr = noteItem.DateModified.Split(new string[] { "+" }, StringSplitOptions.RemoveEmptyEntries);
                    // A value made only of '+' signs gives an empty array, so ModifyDate is left
                    // unset (null) rather than given the raw text.
                    if (dateArr != null && dateArr.Count() > 0)
                    {
                        // Convert.ToDateTime parses with the current culture. Any trailing space
                        // before the '+' is tolerated, and the result is reformatted to minute
                        // precision.
                        DateTime aTime = Convert.ToDateTime(dateArr[0]);
                        ModifyDate = aTime.ToString("yyyy-MM-dd HH:mm");
                    }
                }
                catch
                {
                    // On any parse failure, the unmodified string, offset included, is shown.
                    ModifyDate = noteItem.DateModified;
                }
            }
            else
            {
                ModifyDate = noteItem.DateModified;
            }
        
        }


        /// <summary>
        /// 笔记附件信息
        /// </summary>
        public iCloud.Model.HighNoteAttachment NoteAttachment
        {
            get { return _noteAttachment; }
            set { _noteAttachment = value; }
        }

        /// <summary>
        /// Holds a style name string that the view resolves; it defaults to "AllCBStyle".
        /// </summary>
        private string _checkBoxStyle = "AllCBStyle";
        public string CheckBoxStyle
        {
            get
            {
                return _checkBoxStyle;
            }
            set
            {
                this._checkBoxStyle = value;
                base.OnPropertyChanged("CheckBoxStyle");
            }
        } 

        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set {
                   _isCheck = value;
                   OnPropertyChanged("IsCheck"); 
                }
        }

        private string _noteKey;
        public string NoteKey
        {
            get
            {
                return _noteKey;
            }
            set
            {
                _noteKey = value;
                base.OnPropertyChanged("NoteKey");
            }
        }

        private string _noteTitle;
        public string NoteTitle
        {
            get
            {
                // Returns null while no title has been set. The parameterless and NoteRecords
                // constructors leave it null. Any
                // CR or LF in the stored title is removed on every read.
                return _noteTitle == null ? null : _noteTitle.Replace("\r","").Replace("\n","");
            }
            set
            {
                this._noteTitle = value;
                base.OnPropertyChanged("NoteTitle");
            }
        }

        private string _noteContent;
        public string NoteContent
        {
            get
            {
                return _noteContent;
            }
            set
            {
                this._noteContent = value;
                base.OnPropertyChanged("NoteContent");
            }
        }

        private string _createdDate;
        public string CreateDate
        {
            get
            {
                return _createdDate;
            }
            set
            {
                this._createdDate = value;
                base.OnPropertyChanged("CreateDate");
            }
        }

        /// <summary>
        /// The field initializer runs for every constructor, so this is the construction time
        /// unless a constructor overwrites it.
        /// </summary>
        private DateTime _createDateTime = DateTime.Now;
        public DateTime CreateDateTime
        {
            get
            {
                return _createDateTime;
            }
            set
            {
                this._createDateTime = value;
                base.OnPropertyChanged("CreateDateTime");
            }
        }

        private DateTime _modifyDateTime = DateTime.Now;
        public DateTime ModifyDateTime
        {
            get
            {
                return _modifyDateTime;
            }
            set
            {
                this._modifyDateTime = value;
                base.OnPropertyChanged("ModifyDateTime");
            }
        }

        private string _modifyDate;
        public string ModifyDate
        {
            get
            {
                return _modifyDate;
            }
            set
            {
                this._modifyDate = value;
                base.OnPropertyChanged("ModifyDate");
            }
        }

        /// <summary>
        /// Starts empty, so it is never null unless the setter assigns null. The setter raises no
        /// notification, so replacing the list does not update bindings, and adding items does not
        /// either.
        /// </summary>
        List<iCloudNoteAttachmentModel> _attachmentList = new List<iCloudNoteAttachmentModel>();
        public List<iCloudNoteAttachmentModel> AttachmentList
        {
            get { return _attachmentList; }
            set { _attachmentList = value; }
        }
    }

    /// <summary>
    /// Per-attachment data for a note. Only IsSelected, ModifyTime, SizeString, ImageWH,
    /// IsLoadedThumbnail and ImgSourceByte notify on change.
    /// </summary>
    public class iCloudNoteAttachmentModel:ViewModelBase
    {
        public iCloudNoteAttachmentModel() { }

        /// <summary>
        /// Unlike IsSelected, changes here raise no notification, so a bound view reads it only
        /// when it fetches the value itself.
        /// </summary>
        bool _isCheck = false;
        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; }
        }

        bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private int _rowID = 0;
        /// <summary>
        /// 记录行号
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        /// <summary>
        /// Timestamp as a double, set independently of ModifyTime; this class does no conversion
        /// between the two.
        /// </summary>
        double _modifyDate = 0;
        /// <summary>
        /// 修改时间戳
        /// </summary>
        public double ModifyDate
        {
            get { return _modifyDate; }
            set { _modifyDate = value; }
        }

        string _fileName = null;
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        DateTime _modifyTime ;
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime
        {
            get { return _modifyTime; }
            set {
                _modifyTime = value;
                OnPropertyChanged("ModifyTime");
            }
        }

        string _sizeString = "";
        /// <summary>
        /// 附件大小文本
        /// </summary>
        public string SizeString
        {
            get
            {
                return _sizeString;
            }
            set
            {
                _sizeString = value;
                OnPropertyChanged("SizeString");
            }
        }

        /// <summary>
        /// "--" is shown until the dimensions are known.
        /// </summary>
        string _imageWH = "--";
        /// <summary>
        /// 图片尺寸文本
        /// </summary>
        public string ImageWH
        {
            get
            {
               return _imageWH;
            }
            set
            {
                _imageWH = value;
                OnPropertyChanged("ImageWH");
            }
        }

       
        string _identiferName = "";
        /// <summary>
        /// 附件的唯一id号,该附件对应的iCloud的recordType
        /// </summary>
        public string Identifer
        {
            get { return _identiferName; }
            set { _identiferName = value; }
        }

        NoteAttachmentType _attachmentMenu;
        /// <summary>
        /// 附件的类型
        /// </summary>
        public NoteAttachmentType AttachmentType
        {
            get { return _attachmentMenu; }
            set { _attachmentMenu = value; }
        }

        long  _fileSize = 0 ;
        /// <summary>
        /// 附件的大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        string _backUpFilePath = "";
        /// <summary>
        /// 附件上传到本地的临时路径
        /// </summary>
        public string BackUpFilePath
        {
            get { return _backUpFilePath; }
            set { _backUpFilePath = value; }
        }

        /// <summary>
        /// Both preview lists start empty rather than null.
        /// </summary>
        List<int> previewRowList = new List<int>();
        /// <summary>
        /// 预览性附件的行列表
        /// </summary>
        public List<int> PreviewRowList
        {
            get { return previewRowList; }
            set { previewRowList = value; }
        }

        List<string> previewBackupPathList = new List<string>();
        /// <summary>
        /// 预览预览附件的本地电脑路径
        /// </summary>
        public List<string> PreviewBackupPathList
        {
            get { return previewBackupPathList; }
            set { previewBackupPathList = value; }
        }

        /// <summary>
        /// Notifies separately from AttachmentThumbnail, whose setter raises nothing, so a view can
        /// react to this flag after the thumbnail is stored.
        /// </summary>
        bool _isLoadedThumbnail = false;
        /// <summary>
        /// 是否已加载预览图
        /// </summary>
        public bool IsLoadedThumbnail
        {
            get { return _isLoadedThumbnail; }
            set
            {
                _isLoadedThumbnail = value;
                OnPropertyChanged("IsLoadedThumbnail");
            }
        }

        BitmapSource _attachmentThumbnail = null;
        /// <summary>
        /// 附件的预览源
        /// </summary>
        public BitmapSource AttachmentThumbnail
        {
            get { return _attachmentThumbnail; }
            set
            { 
                _attachmentThumbnail = value;
            }
        }

        /// <summary>
        /// Stores the caller's array reference, so later changes to that array are visible through
        /// this property.
        /// </summary>
        private byte[] _imgSourceByte;
        /// <summary>
        /// 图片的源数据
        /// </summary>
        public byte[] ImgSourceByte
        {
            get { return _imgSourceByte; }
            set
            {
                _imgSourceByte = value;
                OnPropertyChanged("ImgSourceByte");
            }
        }
      
    }
}
