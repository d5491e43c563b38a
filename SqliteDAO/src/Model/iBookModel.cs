/*
 * Holds one book entry: author, title, snippet, content, raw data bytes, dates and file details,
 * with selection, deletion and backup-location state from DataBaseModel. Its shape follows
 * NoteModel, including FolderZpk defaulting to -1 and an info dictionary that starts empty, but
 * the two classes share no code.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model {
    public class iBookModel:DataBaseModel {

        private int _rowId;
        public int RowId {
            get {
                return _rowId;
            }

            set {
                _rowId = value;
            }
        }

        private string _author = "";
        public string Author {
            get {
                return _author;
            }

            set {
                _author = value;
            }
        }

        private string _title = "";
        public string Title {
            get {
                return _title;
            }

            set {
                _title = value;
            }
        }

        private string _ibookSnippet = "";
        public string iBookSnippet {
            get {
                return _ibookSnippet;
            }

            set {
                _ibookSnippet = value;
            }
        }

        private string _content = "";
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
        /// The property CreateDate is backed by the field _creatDate, while NoteModel spells the
        /// same property CreatDate.
        /// </summary>
        private double _creatDate=0;
        public double CreateDate {
            get {
                return _creatDate;
            }

            set {
                _creatDate = value;
            }
        }

        private double _modifyDate=0;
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
        private string _ibookCreateTime = "";
        public string iBookCreateTime { get { return _ibookCreateTime; } set { _ibookCreateTime = value; } }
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
        /// Only code in the same assembly can assign Path, while any code can read it.
        /// </summary>
        public string Path { get; internal set; }
        public bool isThumbLoaded { get; set; }
        public bool isLoadingThumb { get; set; }

        /// <summary>
        /// Typed as object, so callers must cast or type-check the value they read.
        /// </summary>
        public object FormatType { get; set; }

        /// <summary>
        /// An int, while NoteAttachment and PhotoModel store FileSize as long. Files larger than
        /// Int32.MaxValue bytes do not fit here.
        /// </summary>
        public int FileSize { get; set; }

        public int FolderZpk { get; set; } = -1;

        /// <summary>
        /// Starts true and reads true until something sets it to false.
        /// </summary>
        public bool IsFileExist { get; set; } = true;
        public Dictionary<string, object> iBookEncryptInfo { get; set; } = new Dictionary<string, object>();
    }
}
