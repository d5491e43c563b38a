/*
 * Wraps one document entry received over HTTP so a WPF list can show it. The received model is
 * kept as it is, while bindable properties such as title, path, size, MIME type, icon, package
 * name and version raise change notifications through the base class. A multi-line tooltip is put
 * together on each read from these properties and from localized labels. The text colour is also
 * read from the language resources rather than stored per item.
 */
using AndroidTransfer.ViewModel;
using System.Windows;
using AndroidTransfer.Utilities;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidDocumentDataModel : AndroidBaseDataModel
    {
        /// <summary>
        /// Holds the HTTP model passed to the constructor. The constructor does not fill any of the
        /// bindable properties from it, so they must be set separately after construction.
        /// </summary>
        public AdHttpCommLibrary.Model.HttpDocumentModel _documentM;
        public AndroidDocumentDataModel(AdHttpCommLibrary.Model.HttpDocumentModel documentM)
        {
            _documentM = documentM;
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // A null title is stored as a single space, so SongTips and bindings never read
                // null from here. An empty string is kept as empty.
                value = value == null ? " " : value;
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        private string _url;
        public string Url
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged("Url"); }
        }
        private long _size;
        public long Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged("Size"); }
        }
        private string _mimetype;
        public string Mimetype
        {
            get { return _mimetype; }
            set
            {
                // Same null rule as Title: null becomes one space, and any other value, including
                // "", is stored unchanged.
                value = value == null ? " " : value;
                _mimetype = value;
                OnPropertyChanged("Mimetype");
            }
        }

        private string _fileForeGround = "#000000";
        public string FileForeGround
        {
            // The getter looks up the font colour in the language resources on every access, so
            // the colour follows the resource set that is current when the binding reads it.
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }
            set { _fileForeGround = value; OnPropertyChanged("FileForeGround"); }
        }


        private string _time;
        public string Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged("Time"); }
        }

        private string _songTips = "";
        public string SongTips
        {
            get
            {
                // Built fresh on each read and has no change notification of its own. It holds the
                // title, then the size formatted by GetFileSizeString(Size, 2, true), then the
                // path, each on its own line and each after a localized label.
                string temp = this.Title + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(this.Size, 2, true) + "\n" + LanguageResManager.GetResourceValue("ListToolTip_path") + ": " + Url ?? "";
                // The package name and version lines are added only when they are non-empty. Both
                // fields default to "", so a document without them gets just the three base lines.
                if (!string.IsNullOrEmpty(this.PackName))
                {
                    temp += "\n" + LanguageResManager.GetResourceValue("List_Header_id_PackageName") + ": " + PackName ?? "";
                }
                if (!string.IsNullOrEmpty(this.VersionName))
                {
                    temp += "\n" + LanguageResManager.GetResourceValue("List_Header_id_Version") + ": " + VersionName ?? "";
                }
                return temp;
            }
        }

        bool _isLoadedIcon = false;

        /// <summary>
        /// Plain flag with no change notification, so a binding to it does not refresh when code
        /// changes it.
        /// </summary>
        public bool IsLoadedIcon
        {
            get { return _isLoadedIcon; }
            set { _isLoadedIcon = value; }
        }

        private BitmapSource _fileIcon;

        public BitmapSource FileIcon
        {
            get { return _fileIcon; }
            set { _fileIcon = value; OnPropertyChanged("FileIcon"); }
        }
        private string _versionName = "";

        public string VersionName
        {
            get { return _versionName; }
            set { _versionName = value; OnPropertyChanged("VersionName"); }
        }
        private string _packName = "";

        public string PackName
        {
            get { return _packName; }
            set { _packName = value; OnPropertyChanged("PackName"); }
        }
    }
}
