using System.Windows.Media;
using AndroidTransfer.ViewModel;
using SyncLibrary.Parsers.iTunesDB;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// One row of the playlist page: a device playlist with its icon, its file-safe name and the
    /// count of songs the page shows for it.
    /// </summary>
    public class PlaylistCollection : ViewModelBase
    {
        private ImageSource _playlistIcon;
        private ImageSource _playlistIconHover;
        private int _tracksCount;

        public PlaylistCollection(Playlist playlist)
        {
            PlaylistItem = playlist;
        }

        public Playlist PlaylistItem { get; private set; }

        public long PlaylistId
        {
            get { return PlaylistItem.Id; }
        }

        public string PlaylistName
        {
            get { return PlaylistItem.Name; }
        }

        /// <summary>
        /// The name made safe for a file name; the folder a PC export writes the playlist to.
        /// </summary>
        public string AvailablePlaylistName { get; set; }

        public bool IsMaster
        {
            get { return PlaylistItem.IsMaster; }
        }

        public bool IsSmartPlaylist
        {
            get { return PlaylistItem.IsSmartPlaylist; }
        }

        public bool IsPurchases
        {
            get { return PlaylistItem.IsPurchases; }
        }

        public int TracksCount
        {
            get { return _tracksCount; }
            set { _tracksCount = value; OnPropertyChanged("TracksCount"); }
        }

        public ImageSource PlaylistIcon
        {
            get { return _playlistIcon; }
            set { _playlistIcon = value; OnPropertyChanged("PlaylistIcon"); }
        }

        public ImageSource PlaylistIconHover
        {
            get { return _playlistIconHover; }
            set { _playlistIconHover = value; OnPropertyChanged("PlaylistIconHover"); }
        }
    }
}
