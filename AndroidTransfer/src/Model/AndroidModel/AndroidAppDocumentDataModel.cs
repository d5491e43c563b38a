/*
 * Wraps an HttpDocumentModel entry for a list view that tracks whether each entry is a file
 * through IsFile. FileName, ParentName, FilePath, FileSize and IsFile read straight from the
 * wrapped entry, and their setters only keep a private copy and call OnPropertyChanged. The two
 * check states, the child count, the type label and the icon are held only in this object.
 * FileForeGround is looked up from the language resources on every read.
 */
using AdHttpCommLibrary.Model;
using System.Windows.Media;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidAppDocumentDataModel : AndroidBaseDataModel
    {
        HttpDocumentModel documentmodel;

        public HttpDocumentModel Documentmodel
        {
            get { return documentmodel; }
            set { documentmodel = value; }
        }
        string _fileName;
        string parentName;
        string filePath;
        long fileSize;
        bool isFile;
        bool ischecked;
        /// <summary>
        /// Nullable so it can hold a third, undetermined state besides true and false.
        /// </summary>
        bool? ischeckfilename;
        int childcount;
        string _filetypecount;
        ImageSource _fileTypeImage;
        string _fileForeGround = "#000000";
        public AndroidAppDocumentDataModel(HttpDocumentModel model)
        {
            // Both check states start true. They are assigned through their setters, so change
            // notifications are already raised while the object is being built.
            this.Documentmodel = model;

            Ischeckfilename = true;
            IsChecked = true;

        }
        public string FileName
        {
            get
            {
                // Dereferences the wrapped entry without a null check, as do the other
                // pass-through getters.
                return Documentmodel.displayName;
            }
            set
            {
                _fileName = value;
                this.OnPropertyChanged("FileName");
            }
        }
        public string ParentName
        {
            get
            {
                return Documentmodel.parentName;
            }
            set
            {
                parentName = value;
                this.OnPropertyChanged("ParentName");
            }
        }
        public string FilePath
        {
            get { return Documentmodel.filePath; }
            set
            {
                filePath = value;
                this.OnPropertyChanged("FilePath");
            }
        }
        public long FileSize
        {
            get { return Documentmodel.fileSize; }
            set
            {
                fileSize = value;
                this.OnPropertyChanged("FileSize");
            }
        }
        public bool IsFile
        {
            get { return Documentmodel.isFile; }
            set
            {
                isFile = value;
                this.OnPropertyChanged("IsFile");
            }
        }
        public bool IsChecked

        {
            get
            {

                return ischecked;
            }
            set
            {
                ischecked = value;
                this.OnPropertyChanged("IsChecked");

            }
        }
        public bool? Ischeckfilename
        {
            get { return ischeckfilename; }
            set

            {
                ischeckfilename = value;
                this.OnPropertyChanged("Ischeckfilename");
              }
        }
        public int Childcount
        {
            // Held locally, starting at 0, and not taken from the wrapped entry.
            get { return childcount; }
            set
            {
                childcount = value;
                this.OnPropertyChanged("Childcount");
            }
        }

        /// <summary>
        /// Display text kept locally; nothing in this class derives it from the entry.
        /// </summary>
        public string Filetypecount
        {
            get { return _filetypecount; }
            set
            {
                _filetypecount = value;
                this.OnPropertyChanged("Filetypecount");
            }
        }

        public ImageSource FileTypeImage
        {
            get { return _fileTypeImage; }
            set
            {
                _fileTypeImage = value;
                this.OnPropertyChanged("FileTypeImage");
            }
        }

        public string FileForeGround
        {
            get {
                // Resolves the "RoutineStrFontColor" resource on each read, so the colour follows
                // whichever resource set is currently loaded. The "#000000" default and any
                // assigned value stay in the field and are not returned here.
                return LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }

    }
}
