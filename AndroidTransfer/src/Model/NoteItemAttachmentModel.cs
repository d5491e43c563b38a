/*
 * Wraps one NoteAttachment from the database layer for binding. Most getters read straight from
 * the wrapped attachment, and IsSelected writes through to it with a change notice. Display values
 * such as ModifyTime, SizeString, ImageWH and the thumbnail data are kept on this object and
 * notify the view when set. The constructor does not check its argument, so every property that
 * reads the attachment needs a non-null one.
 */
using System;
using System.Collections.Generic;
using AndroidTransfer.ViewModel;
using SqliteDAO.Model;

namespace AndroidTransfer.Model
{
    public class NoteItemAttachmentModel: ViewModelBase
    {

        public SqliteDAO.Model.NoteAttachment noteAttachement;

        public NoteItemAttachmentModel(NoteAttachment noteAtt)
        {
            noteAttachement = noteAtt;

           
        }

        /// <summary>
        /// IsCheck is kept only on this wrapper and raises no notice, unlike IsSelected, which is
        /// stored on the attachment.
        /// </summary>
        private bool _isCheck = false;

        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; }
        }
        public bool IsSelected
        {
            get { return noteAttachement.IsSelected; }
            set { noteAttachement.IsSelected = value; OnPropertyChanged("IsSelected");
            }
        }
        private int _rowID = 0;

        /// <summary>
        /// The getter reads the attachment's RowID, while the setter updates a local field that no
        /// getter reads, so assigning RowID does not change what it returns. MediaId, ModifyDate,
        /// FileName, Identifer, AttachmentType, FileSize, BackUpFilePath and both preview lists
        /// work the same way.
        /// </summary>
        public int RowID
        {
            get { return noteAttachement.RowID; }
            set { _rowID = value;}
        }
        private int _mediaId = 0;

        public int MediaId
        {
            get { return noteAttachement.MediaId; }
            set { _mediaId = value; }
        }

        private double _modifyDate = 0.0;

        public double ModifyDate
        {
            get { return noteAttachement.ModifyDate; }
            set { _modifyDate = value; }
        }
        private string _fileName;

        public string FileName
        {
            get { return noteAttachement.FileName; }
            set { this._fileName = value; }
        }
        private DateTime _modifyTime;

        public DateTime ModifyTime
        {
            get { return _modifyTime; }
            set { _modifyTime = value; OnPropertyChanged("ModifyTime"); }
        }
        private string _identiferName;

        public string Identifer
        {
            get { return noteAttachement.Identifer; }
            set { _identiferName = value; }
        }

        private NoteAttachmentType _attachmentMenu;

        public NoteAttachmentType AttachmentType
        {
            get { return noteAttachement.AttachmentType; }
            set { _attachmentMenu = value; }
        }

        private long _fileSize = 0;

        public long FileSize
        {
            get { return noteAttachement.FileSize; }
            set { _fileSize = value; }
        }

        private string _sizeString = "";

        public string SizeString
        {
            get { return _sizeString; }
            set { _sizeString = value; OnPropertyChanged("SizeString"); }
        }

        /// <summary>
        /// Shows "--" until image dimensions are set.
        /// </summary>
        private string _imageWH = "--";

        public string ImageWH
        {
            get { return _imageWH; }
            set { _imageWH = value; OnPropertyChanged("ImageWH"); }
        }

        private string _backUpFilePath = "";

        public string BackUpFilePath
        {
            get { return noteAttachement.BackupPath; }
            set { _backUpFilePath = value; }
        }

        List<int> previewRowList = new List<int>();

        public List<int> PreviewRowList
        {
            get { return noteAttachement.PreviewRowList; }
            set { previewRowList = value; }
        }

        List<string> previewBackupPathList = new List<string>();

        public List<string> PreviewBackupPathList
        {
            get { return noteAttachement.PreviewBackupPathList; }
            set { previewBackupPathList = value; }
        }



        #region 

        private bool _isLoadedThumbnail = false;

        /// <summary>
        /// Raises a notice when changed, as ImgSourceByte does; AttachmentThumbnail's setter below
        /// raises none.
        /// </summary>
        public bool IsLoadedThumbnail
        {
            get { return _isLoadedThumbnail; }
            set { _isLoadedThumbnail = value; OnPropertyChanged("IsLoadedThumbnail"); }
        }

        private System.Windows.Media.Imaging.BitmapSource _attachmentThumbnail;

        public System.Windows.Media.Imaging.BitmapSource AttachmentThumbnail
        {
            get { return _attachmentThumbnail; }
            set { _attachmentThumbnail = value; }
        }

        private byte[] _imgSourceByte;

        public byte[] ImgSourceByte
        {
            get { return _imgSourceByte; }
            set
            {
                _imgSourceByte = value; 
                OnPropertyChanged("ImgSourceByte"); 
            }
        }

        #endregion
    }
}
