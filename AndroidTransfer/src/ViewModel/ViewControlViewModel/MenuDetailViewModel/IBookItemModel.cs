/*
 * Two view models for a book list. IBookItemModel wraps one iTunesDB track for data binding, and
 * most of its properties read and write the track directly, raising a change notification from
 * most setters. Display-only values such as thumbnail sizes, visibility flags and details text
 * live in the view model's own fields. Text colour and tooltip text are looked up from language
 * resources on each read, chosen by the track's file-exists flag. BookTypeViewModel holds one
 * collection entry whose name and icons are re-read from resource keys whenever the shared
 * notifier announces a language or theme change.
 */
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Books;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Item view model for one book. The track passed to the constructor is the backing store, so
    /// an edit made here changes that track object for every other holder of it.
    /// </summary>
    public class IBookItemModel : ViewModelBase
    {
        private bool _bookSelected = false;
        private string _format = null;
        private Visibility _visibleDefault = Visibility.Collapsed;
        private Visibility _visibleCovert;
        private string _fileForeGround = "#000000";
        private string _bookDetails = "";

        private string _hiddenPath;
        private double _artwidth;
        private double _artHeight;
        private BitmapSource _iBookThumbnail;
        private double _imgHeigth;
        private double _imgWidth;
        /// <summary>
        /// Every pass-through property dereferences this field, so with a null track those getters
        /// and setters throw.
        /// </summary>
        private SyncLibrary.Parsers.iTunesDB.Track _bookTrack;

        public SyncLibrary.Parsers.iTunesDB.Track BookTrack
        {
            get { return _bookTrack; }
            set { _bookTrack = value; }
        }

        public IBookItemModel(SyncLibrary.Parsers.iTunesDB.Track track)
        {
            BookTrack = track;
        }

        public bool IsFileExist
        {
            get { return BookTrack.FileIsExist; }
            // FileForeGround and SongTips read the same flag, but this setter raises a
            // notification only for IsFileExist, so bindings to those two refresh only when
            // re-read.
            set { BookTrack.FileIsExist = value; base.OnPropertyChanged("IsFileExist"); }
        }

        public bool BookSelected
        {
            get
            { return _bookSelected; }
            set
            {
                _bookSelected = value;
                base.OnPropertyChanged("BookSelected");
            }
        }

        public SyncLibrary.Parsers.iTunesDB.MediaType BookType
        {
            get
            {
                return BookTrack.MediaType;
            }
            set
            {
                BookTrack.MediaType = value;
                base.OnPropertyChanged("BookType");
            }
        }

        public string BookName
        {
            get
            {
                // A null or an empty title both come back as "", so bindings never receive null
                // from this property.
                if (string.IsNullOrEmpty(BookTrack.Title))
                {
                    return "";
                }
                return BookTrack.Title;
            }
            set
            {
                // Assigning the current title does nothing and raises no notification; the
                // comparison is ordinal string equality.
                if (value == BookTrack.Title)
                {
                    return;
                }
                BookTrack.Title = value;
                base.OnPropertyChanged("BookName");
            }
        }

        public string BookAlbum
        {
            get
            {
                if (string.IsNullOrEmpty(BookTrack.Album))
                {
                    return "";
                }
                return BookTrack.Album;
            }
            set
            {
                if (value == BookTrack.Album)
                {
                    return;
                }
                BookTrack.Album = value;
                base.OnPropertyChanged("BookAlbum");
            }
        }

        public string Author
        {
            get
            {
                if (string.IsNullOrEmpty(BookTrack.Artist))
                {
                    return "";
                }
                return BookTrack.Artist;
            }
            set
            {
                // Unlike BookName and BookAlbum, this setter has no equality check, so it writes
                // and notifies even when the value is unchanged.
                BookTrack.Artist = value;
                base.OnPropertyChanged("Author");
            }
        }

        public string Category
        {
            get
            {
                 // The genre is returned as stored, so a missing genre reaches the binding as null
                 // rather than "".
                 return BookTrack.Genre;
            }
            set
            {
                BookTrack.Genre = value;
                base.OnPropertyChanged("Category");
            }
        }

        public string Format
        {
            get
            {
                // The format shown is taken from the media type alone: Unknow3 gives "pdf", and
                // any other type gives "epub"; the field written by the setter is not read here.
                if (BookTrack.MediaType == SyncLibrary.Parsers.iTunesDB.MediaType.Unknow3)
                {
                    return "pdf";
                }
                else
                {
                    return "epub";
                }
            }
            set
            {
                _format = value;
                base.OnPropertyChanged("Format");
            }
        }

        public Visibility VisibleDefault
        {
            get { return _visibleDefault; }
            set
            {
                _visibleDefault = value;
                base.OnPropertyChanged("VisibleDefault");
            }
        }

        public Visibility VisibleCovert
        {
            get { return _visibleCovert; }
            set
            {
                _visibleCovert = value;
                base.OnPropertyChanged("VisibleCovert");
            }
        }

        public long Size
        {
            get { return BookTrack.BookSize; }
            set
            {
                BookTrack.BookSize = value;
                base.OnPropertyChanged("Size");
            }
        }

        public string FileForeGround
        {
            get
            {
                // The colour is a resource value looked up by key on every read, so it follows the
                // currently loaded resources rather than a stored value.
                if (BookTrack.FileIsExist == true)
                {
                    return LanguageResManager.GetResourceValue("RoutineStrFontColor");
                }
                else
                {
                    return LanguageResManager.GetResourceValue("RoutineStrNotExistFontColor");
                }
            }
            set { _fileForeGround = value; OnPropertyChanged("FileForeGround"); }
        }

        public string PersistentID
        {
            get
            {
                return BookTrack.PersistentID;
            }
            // This setter writes without raising a notification, as do IsPurchased and HiddenPath
            // below, so bound views see the change only when they re-read.
            set
            {
                BookTrack.PersistentID = value;
            }
        }

        public bool IsPurchased
        {
            get
            {
                return BookTrack.IsPurchaseFile;
            }
            set
            {
                BookTrack.IsPurchaseFile = value;
            }
        }

        public string HiddenPath
        {
            get
            {
                // HiddenPath is kept in this view model only and is never written to the track.
                return _hiddenPath;
            }
            set
            {
                _hiddenPath = value;
            }
        }

        public string FilePath
        {
            get { return BookTrack.FilePath; }
            set
            {
                BookTrack.FilePath = value;
                base.OnPropertyChanged("FilePath");
            }
        }
        public string FileType
        {
            get { return BookTrack.FileType; }
            set
            {
                BookTrack.FileType = value;
                base.OnPropertyChanged("FileType");
            }
        }

        /// <summary>
        /// Layout and thumbnail values are held only in the view model; each setter notifies under
        /// its property name exactly as spelled, for example "ImgHeigth".
        /// </summary>
        public double Artwidth { get { return _artwidth; } set { _artwidth = value; base.OnPropertyChanged("Artwidth"); } }
        public double ArtHeight { get { return _artHeight; } set { _artHeight = value; base.OnPropertyChanged("ArtHeight"); } }
        public BitmapSource iBookThumbnail { get { return _iBookThumbnail; } set { _iBookThumbnail = value; base.OnPropertyChanged("iBookThumbnail"); } }
        public double ImgHeigth { get { return _imgHeigth; } set { _imgHeigth = value; base.OnPropertyChanged("ImgHeigth"); } }
        public double ImgWidth { get { return _imgWidth; } set { _imgWidth = value; base.OnPropertyChanged("ImgWidth"); } }

        public string BookDetails { get { return _bookDetails; } set { _bookDetails = value; base.OnPropertyChanged("BookDetails"); } }

        /// <summary>
        /// 提示文字---源歌曲
        /// </summary>
        public string SongTips
        {
            get
            {
                // The text is built anew on every read and nothing raises a notification for
                // "SongTips", so a bound tooltip updates only when it is re-read.
                return SetTitleToolTips();
            }
        }
        /// <summary>
        /// 设置源文件提示
        /// </summary>
        private string SetTitleToolTips()
        {
            if (BookTrack.FileIsExist == true)
            {
                // For an existing file the tip has two lines: the book name, then the size label
                // resource, ": " and BookSize formatted by the helper with the arguments 2 and
                // true.
                return this.BookName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size")+ ": " + ToolsHelperView.GetFileSizeString(BookTrack.BookSize, 2, true);
            }
            else
            {
                // For a missing file the resource text is used as a format string with the book
                // name as its argument; an empty title is passed as "".
                return string.Format(LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist"), this.BookName);
            }
        }
    }

    /// <summary>
    /// One entry in a list of book collections; the caller fills the three public key fields, which
    /// the event handlers then resolve to display text.
    /// </summary>
    public class BookTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// Resource keys; a null or empty key leaves the matching display value unchanged when an
        /// event fires.
        /// </summary>
        public string collectionIconKey;
        public string collectionIconHoverKey;
        public string collectionNameKey;
        long _collectionKey;
        CollectionEnum collectionType;
        string _collectionName;
        string _collectionIcon = "";
        string _collectionIconHover = "";

        /// <summary>
        /// The constructor resolves no keys itself, so CollectionName stays null and both icons
        /// stay "" until they are set directly or a language or theme event arrives.
        /// </summary>
        public BookTypeViewModel()
        {
            // The singleton notifier holds only a weak reference to each instance; each
            // subscription removes itself once the instance has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.IBookItemModel_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.IBookItemModel_SwitchThemeEvent());
        }

        private void IBookItemModel_SwitchThemeEvent()
        {
            // Each icon key is resolved on its own, so an entry with only one key set still
            // updates that icon.
            if (!string.IsNullOrEmpty(collectionIconKey))
            {
                CollectionIcon = LanguageResManager.GetResourceValue(collectionIconKey);
            }
            if (!string.IsNullOrEmpty(collectionIconHoverKey))
            {
                CollectionIconHover = LanguageResManager.GetResourceValue(collectionIconHoverKey);
            }
        }

        private void IBookItemModel_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(collectionNameKey))
            {
                // Only the name depends on language; the icons are refreshed by the theme handler.
                CollectionName = LanguageResManager.GetResourceValue(collectionNameKey);
            }
        }

        public long CollectionKey
        {
            get
            { return _collectionKey; }
            set { _collectionKey = value; base.OnPropertyChanged("CollectionKey"); }
        }
        public string CollectionIcon
        {
            get
            { return _collectionIcon; }
            set { _collectionIcon = value; base.OnPropertyChanged("CollectionIcon"); }
        }
        public string CollectionIconHover
        {
            get
            { return _collectionIconHover; }
            set { _collectionIconHover = value; base.OnPropertyChanged("CollectionIconHover"); }
        }
        public CollectionEnum CollectionType
        {
            get { return collectionType; }
            // This setter raises no notification, so a bound view does not see a changed
            // collection type until it re-reads.
            set { collectionType = value; }
        }
        public string CollectionName
        {
            get
            { return _collectionName; }
            set { _collectionName = value; base.OnPropertyChanged("CollectionName"); }
        }
    }
}
