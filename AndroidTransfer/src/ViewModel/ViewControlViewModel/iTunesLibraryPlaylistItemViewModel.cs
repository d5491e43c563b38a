/*
 * Wraps an iTunes library playlist entity for binding. The constructor copies name, item count,
 * master flag, ids, kind, music, TV-show and visibility values out of the Playlist once. The
 * properties then hold their own copies, so setting one raises a change notification but leaves
 * the Playlist itself unchanged. The entity stays reachable through the public _playList field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AndroidTransfer.Utilities;
using iTunesAnalyze.Entity;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    public class iTunesLibraryPlaylistItemViewModel : ViewModelBase
    {
        public Playlist _playList;

        #region Fields

        private int _playListMediaCount;
        private string _name;

        private bool _isMaster;

        private int _playlistId;

        private string _playlistPersistentId;

        private int _dstinguishedKind;

        /// <summary>
        /// Never filled by the constructor, so it stays null until set through
        /// PDFDistinguishedKind.
        /// </summary>
        private int? _pdfDstinguishedKind;

        private string _music;
        /// <summary>
        /// Default style key used unless the property is reassigned; it is the only field the
        /// parameterless constructor leaves non-default.
        /// </summary>
        private string _styleResourceKey = "ItunesLibraryPlaylistStyle";
        private bool _isTvShow;

        private bool _isVisible;

        /// <summary>
        /// Not set by the constructor, so it is false until assigned.
        /// </summary>
        private bool _isMusicPlaylist;

        #endregion //Fields

        #region Public Interface

        public iTunesLibraryPlaylistItemViewModel(Playlist playList)
        {
            _playList = playList;
            _name = playList.Name;
            // Counts the items once at construction, so later changes to playList.Items are not
            // reflected. Items must not be null here.
            _playListMediaCount = playList.Items.Count;
            _isMaster = playList.Master;
            _playlistId = playList.Playlistid;
            _playlistPersistentId = playList.Playlistpersistentid;
            _dstinguishedKind = playList.Distinguishedkind;
            _music = playList.Music;
            _isTvShow = playList.Tvshows;
            _isVisible = playList.Visible;
        }

        /// <summary>
        /// Leaves every field at its default and _playList null, except the style key.
        /// </summary>
        public iTunesLibraryPlaylistItemViewModel()
        {

        }

        /// <summary>
        /// Setting this only changes the stored count and notifies; the playlist's items are
        /// untouched.
        /// </summary>
        public int PlayListMediaCount
        {
            get { return _playListMediaCount; }
            set
            {
                _playListMediaCount = value;
                OnPropertyChanged("PlayListMediaCount");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsMaster
        {
            get { return _isMaster; }
            set
            {
                _isMaster = value;
                OnPropertyChanged("IsMaster");
            }
        }
        /// <summary>
        /// 播放表的Id
        /// </summary>
        public int PlaylistId
        {
            get { return _playlistId; }
            set
            {
                _playlistId = value;
                OnPropertyChanged("PlaylistId");
            }
        }


        public string PlaylistPersistentId
        {
            get { return _playlistPersistentId; }
            set
            {
                _playlistPersistentId = value;
                OnPropertyChanged("PlaylistPersistentId");
            }
        }
        /// <summary>
        /// 播放表所属的类型
        /// </summary>
        public int DistinguishedKind
        {
            get { return _dstinguishedKind; }
            set
            {
                _dstinguishedKind = value;
                OnPropertyChanged("DistinguishedKind");
            }
        }

        public int? PDFDistinguishedKind
        {
            get { return _pdfDstinguishedKind; }
            set
            {
                _pdfDstinguishedKind = value;
                OnPropertyChanged("PDFDistinguishedKind");
            }
        }

        public string Music
        {
            get { return _music; }
            set
            {
                _music = value;
                OnPropertyChanged("Music");
            }
        }


        public string StyleResourceKey
        {
            get { return _styleResourceKey; }
            set
            {
                _styleResourceKey = value;
                OnPropertyChanged("StyleResourceKey");
            }
        }

        public bool IsTvShow
        {
            get { return _isTvShow; }
            set
            {
                _isTvShow = value;
                OnPropertyChanged("IsTvShow");
            }
        }




        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises no change notification, so bound views
        /// do not see updates.
        /// </summary>
        public bool IsMusicPlaylist
        {
            get { return _isMusicPlaylist; }
            set
            {
                _isMusicPlaylist = value;
            }
        }
        #endregion //Public Interface
    }
}
