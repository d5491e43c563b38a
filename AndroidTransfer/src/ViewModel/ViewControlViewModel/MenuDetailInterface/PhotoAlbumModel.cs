using System.Windows.Media;
using CalrivioLib.Parsers.Photo;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface
{
    /// <summary>
    /// One photo album in the album list: its id on the device, title, count and icons, and the
    /// flags for the hidden album and the album the program adds photos to.
    /// </summary>
    public class PhotoAlbumModel : ViewModelBase
    {
        public PhotoAlbumModel()
        {
        }

        /// <summary>An album of an iOS device's photo library.</summary>
        public PhotoAlbumModel(NewPhotoAlbum photoAlbum)
        {
            PhotoAlbum = photoAlbum;
        }

        /// <summary>The iOS album this row shows; null for an album of an Android phone.</summary>
        public NewPhotoAlbum PhotoAlbum { get; private set; }

        /// <summary>The album's id on the phone (the companion app's albumId).</summary>
        public string AlbumId { get; set; }

        /// <summary>The album's key in a device database; -1000 for an album of an Android phone.</summary>
        public int AlbumKey { get; set; }

        private string _albumTitle;
        public string AlbumTitle
        {
            get { return _albumTitle; }
            set { _albumTitle = value; OnPropertyChanged("AlbumTitle"); }
        }

        /// <summary>The language key of a title that is a resource text (the hidden album).</summary>
        public string AlbumTitleKey { get; set; }

        private int _albumCount;
        public int AlbumCount
        {
            get { return _albumCount; }
            set { _albumCount = value; OnPropertyChanged("AlbumCount"); }
        }

        public bool IsHideImgAlbum { get; set; }

        /// <summary>The album's folder on the phone ("/DCIM/name").</summary>
        public string PhotoAlbumNode { get; set; }

        public bool IsFromAnytransAlbum { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        /// <summary>The album can be renamed or deleted.</summary>
        public bool ItemChangeEnable { get; set; } = true;

        public string iconImageKey;
        public string iconHoverImageKey;

        private ImageSource _iconImage;
        public ImageSource IconImage
        {
            get { return _iconImage; }
            set { _iconImage = value; OnPropertyChanged("IconImage"); }
        }

        private ImageSource _iconHoverImage;
        public ImageSource IconHoverImage
        {
            get { return _iconHoverImage; }
            set { _iconHoverImage = value; OnPropertyChanged("IconHoverImage"); }
        }
    }
}
