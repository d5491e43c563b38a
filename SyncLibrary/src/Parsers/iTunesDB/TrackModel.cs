// SyncLibrary's track as a list shows it (its callers name it CalrivioPodLib.Parsers.iTunesDB.TrackModel):
// the track with its cover as read (ArtworkByte, ArtworkBitmap), the cover image shown and the
// selection marks of the list.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SyncLibrary.Parsers.iTunesDB
{
    public class TrackModel : INotifyPropertyChanged
    {
        private BitmapSource artworkImg;
        private bool isSelected;
        private bool isSearchSelected;

        public TrackModel(Track track)
        {
            TrackItem = track;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Track TrackItem { get; private set; }
        private string name;
        private string fileExtension;
        /// <summary>The name shown; the track's title until a list sets it.</summary>
        public string Name { get { return name ?? TrackItem.Title; } set { name = value; } }
        public string Artist { get { return TrackItem.Artist; } }
        public string AlbumName { get { return TrackItem.Album; } }
        public string FileExtension { get { return fileExtension ?? TrackItem.Extension; } set { fileExtension = value; } }
        public long ByteCount { get { return TrackItem.FileSize == null ? 0 : TrackItem.FileSize.ByteCount; } }

        public byte[] ArtworkByte { get; set; }
        public Bitmap ArtworkBitmap { get; set; }
        /// <summary>The track's own cover once converted from ArtworkByte or ArtworkBitmap.</summary>
        public BitmapSource CacheArtworkImg { get; set; }

        /// <summary>The cover shown: the track's own (CacheArtworkImg) or a default one.</summary>
        public BitmapSource ArtworkImg
        {
            get { return artworkImg; }
            set { artworkImg = value; OnPropertyChanged("ArtworkImg"); }
        }

        /// <summary>True while the cover shown is not the track's own; a list clears it once it shows the real cover.</summary>
        public bool isDefaultImage { get; set; } = true;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsSearchSelected
        {
            get { return isSearchSelected; }
            set { isSearchSelected = value; OnPropertyChanged("IsSearchSelected"); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
