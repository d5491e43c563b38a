/*
 * Defines the note models: NoteModel for a note, NoteAttachment for its attachments, PreviewImages
 * linking an attachment to preview row ids, and NoteFolderModel for a folder. NoteModel and
 * NoteAttachment derive from DataBaseModel and so carry its selection, deletion and backup-path
 * state. A note refers to its folder by FolderZpk. It holds attachments in two separate lists,
 * AttachmentList and SourceAttBackupPathList, which nothing here keeps in step. Every list and
 * dictionary starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model {
    public class NoteModel:DataBaseModel {
        private int _rowId;
        public int RowId {
            get {
                return _rowId;
            }

            set {
                _rowId = value;
            }
        }

        private string _author="";
        public string Author {
            get {
                return _author;
            }

            set {
                _author = value;
            }
        }

        private string _title="";
        public string Title {
            get {
                return _title;
            }

            set {
                _title = value;
            }
        }

        private string _noteSnippet="";
        public string NoteSnippet {
            get {
                return _noteSnippet;
            }

            set {
                _noteSnippet = value;
            }
        }

        /// <summary>
        /// Content, NoteSnippet and Title are independent strings. Nothing here derives the snippet
        /// or the title from Content or from the NoteData bytes.
        /// </summary>
        private string _content="";
        public string Content {
            get {
                return _content;
            }

            set {
                _content = value;
            }
        }

        private byte[] _noteData;
        public byte[] NoteData {
            get {
                return _noteData;
            }

            set {
                _noteData = value;
            }
        }

        private string _zowner = "";
        public string Zowner {
            get {
                return _zowner;
            }

            set {
                _zowner = value;
            }
        }

        /// <summary>
        /// CreatDate and ModifyDate are doubles with a default of 0. NoteCreateTime and
        /// ModifyDateText below are separate display strings, each set on its own.
        /// </summary>
        private double _creatDate = 0;
        public double CreatDate {
            get {
                return _creatDate;
            }

            set {
                _creatDate = value;
            }
        }

        private double _modifyDate = 0;
        public double ModifyDate {
            get {
                return _modifyDate;
            }

            set {
                _modifyDate = value;
            }
        }
        private string _modifyDateText = "";
        public string ModifyDateText { get { return _modifyDateText; } set { _modifyDateText = value; } }
        private string _noteCreateTime = "";
        public string NoteCreateTime { get { return _noteCreateTime; } set { _noteCreateTime = value; } }
        private List<NoteAttachment> _attachmentList = new List<NoteAttachment>();
        public List<NoteAttachment> AttachmentList {
            get {
                return _attachmentList;
            }

            set {
                _attachmentList = value;
            }
        }

        private string dataGuid;
        public string DataGuid {
            get {
                return dataGuid;
            }
            set {
                dataGuid = value;
            }
        }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Starts at -1 rather than 0, the same default as NoteFolderModel.Z_Pk. An unassigned note
        /// and an unassigned folder therefore match each other on this key.
        /// </summary>
        public int FolderZpk { get; set; } = -1;

        /// <summary>
        /// Starts as an empty dictionary with untyped values, so readers must cast each value they
        /// take out.
        /// </summary>
        public Dictionary<string,object> NoteEncryptInfo { get; set; } = new Dictionary<string, object>();

        private List<NoteAttachment> sourceAttBackupPathList = new List<NoteAttachment>();

        public List<NoteAttachment> SourceAttBackupPathList {
            get {
                return sourceAttBackupPathList;
            }
            set {
                sourceAttBackupPathList = value;
            }
        }

        public int TableRows { get; set; }
    }

    public class NoteAttachment : DataBaseModel {

        private int _rowID;
        public int RowID {
            get {
                return _rowID;
            }

            set {
                _rowID = value;
            }
        }

        /// <summary>
        /// MediaId, NoteID and PreviewId are plain ints with a default of 0. Nothing here checks
        /// them against RowID or against a NoteModel's RowId.
        /// </summary>
        private int _mediaId;
        public int MediaId {
            get { return _mediaId; }
            set { _mediaId = value; }
        }

        private int _noteID;
        public int NoteID {
            get {
                return _noteID;
            }

            set {
                _noteID = value;
            }
        }

        private int _previewId;
        public int PreviewId {
            get {
                return _previewId;
            }

            set {
                _previewId = value;
            }
        }

        private double _modifyDate;
        public double ModifyDate {
            get {
                return _modifyDate;
            }

            set {
                _modifyDate = value;
            }
        }

        private string _fileName;
        public string FileName {
            get {
                return _fileName;
            }

            set {
                _fileName = value;
            }
        }

        private string _identiferName;
        public string Identifer {
            get {
                return _identiferName;
            }

            set {
                _identiferName = value;
            }
        }

        /// <summary>
        /// The property AttachmentType is backed by the field _attachmentMenu, so a search for the
        /// property name will not find its storage.
        /// </summary>
        private NoteAttachmentType _attachmentMenu;
        public NoteAttachmentType AttachmentType {
            get { return _attachmentMenu; }
            set { _attachmentMenu = value; }
        }

        private long _fileSize;
        public long FileSize {
            get {
                return _fileSize;
            }

            set {
                _fileSize = value;
            }
        }

        /// <summary>
        /// PreviewRowList and PreviewBackupPathList are separate lists. Nothing here ties their
        /// lengths or orders together.
        /// </summary>
        private List<int> previewRowList = new List<int>();
        public List<int> PreviewRowList {
            get {
                return previewRowList;
            }

            set {
                previewRowList = value;
            }
        }

        private List<string> previewBackupPathList = new List<string>();
        public List<string> PreviewBackupPathList {
            get {
                return previewBackupPathList;
            }

            set {
                previewBackupPathList = value;
            }
        }

        /// <summary>
        /// Defaults to true and hides the base class's IsSelected, which defaults to false. Code
        /// holding the object as a DataBaseModel reads and writes the base property instead, so the
        /// two values can differ.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected {
            get {
                return _isSelected;
            }

            set {
                _isSelected = value;
            }
        }

        private string summary;
        public string Summary {
            get {
                return summary;
            }
            set {
                summary = value;
            }
        }

        public bool IsLocked { get; set; }

        public string DBPath { get; set; } = "";

        public string UTI { get; set; } = "";

        public Dictionary<string, object> NoteAttachmentEncryptInfo { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// A public field, not a property, set to an empty dictionary. It is independent of
        /// NoteAttachmentEncryptInfo.
        /// </summary>
        public Dictionary<string, object> AttachProptiesDict = new Dictionary<string, object>();

        /// <summary>
        /// Width, Height and Duration are doubles that read 0 until set, and this class fixes no
        /// unit for them.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public double Duration { get; set; }
    }

    /// <summary>
    /// Links an attachment id and a shown image id to a list of preview row ids. It does not derive
    /// from DataBaseModel.
    /// </summary>
    public class PreviewImages {
        private int _attachmentID;
        public int AttachmentID {
            get {
                return _attachmentID;
            }

            set {
                _attachmentID = value;
            }
        }

        private int _showImageId;
        public int ShowImageId {
            get {
                return _showImageId;
            }

            set {
                _showImageId = value;
            }
        }

        private List<int> previewRowList = new List<int>();
        public List<int> PreviewRowList {
            get {
                return previewRowList;
            }

            set {
                previewRowList = value;
            }
        }
    }
    #region 备忘录文件夹Model
    /// <summary>
    /// Z_Pk defaults to -1, and Name and Guid default to empty, so a folder built without values
    /// has no usable key.
    /// </summary>
    public class NoteFolderModel {
        /// <summary>
        /// 文件夹Z_PK
        /// </summary>
        public int Z_Pk { get; set; } = -1;
        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// 文件夹GUID
        /// </summary>
        public string Guid { get; set; } = "";
    }
    #endregion
}
