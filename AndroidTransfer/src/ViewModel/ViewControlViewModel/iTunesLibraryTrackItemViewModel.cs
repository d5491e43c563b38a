/*
 * Wraps an iTunes library Track for display in a list. Most properties read and write straight
 * through to the wrapped track, so edits here change the shared Track object; some setters raise
 * change notifications and others do not. Artist, Album and Genre replace English "Unknown"
 * placeholders with localized text. The file-existence flag drives both the text color and the
 * tooltip, which are recomputed from the track on every read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using AndroidTransfer.Utilities;
using iTunesAnalyze.Entity;
using Track = iTunesAnalyze.Entity.Track;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    public class iTunesLibraryTrackItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Selection state lives only in the view model, not in the track.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 加载文件歌曲信息
        /// </summary>
        public Track _track;

        private string _songTips = "";

        private bool _isFileExist;

        private string _fileForeGround = "#000000";

        /// <summary>
        /// The track is stored as given, not copied, and every pass-through property depends on it
        /// being non-null.
        /// </summary>
        public iTunesLibraryTrackItemViewModel(Track track)
        {
            _track = track;
        }

        /// <summary>
        /// 歌曲信息
        /// </summary>
        public int Trackid
        {

            get { return _track.Trackid; }
            set
            {
                _track.Trackid = value;
                OnPropertyChanged("Trackid");
            }
        }

        public string Name
        {
            get { return _track.Name; }
            set
            {
                _track.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Artist
        {
            get
            {
                // Equals is called on the track's value, so Artist must not be null. Only the
                // exact text "Unknown Artist" is replaced with the localized resource, and the
                // setter stores whatever it gets, including that placeholder. Album and Genre
                // below follow the same rule with their own placeholder and resource key.
                if (_track.Artist.Equals("Unknown Artist"))
                {
                    return LanguageResManager.GetResourceValue("mediaView_id_3");
                }
                else
                {
                    return _track.Artist;
                }
            }
            set
            {
                _track.Artist = value;
                OnPropertyChanged("Artist");
            }
        }

        public string Album
        {
            get
            {
                if (_track.Album.Equals("Unknown Album"))
                {
                    return LanguageResManager.GetResourceValue("mediaView_id_4");
                }
                else
                {
                    return _track.Album;
                }
            }
            set
            {
                _track.Album = value;
                OnPropertyChanged("Album");
            }
        }

        public string Genre
        {
            get
            {
                if (_track.Genre.Equals("Unknown Genre"))
                {
                    return LanguageResManager.GetResourceValue("mediaView_id_6");
                }
                else
                {
                    return _track.Genre;
                }
            }
            set
            {
                _track.Genre = value;
                OnPropertyChanged("Genre");
            }
        }

        public string Kind
        {
            get { return _track.Kind; }
            set
            {
                _track.Kind = value;
                OnPropertyChanged("Kind");
            }
        }

        public string Localurl
        {
            get { return _track.Localurl; }
            set
            {
                _track.Localurl = value;
                OnPropertyChanged("Localurl");
            }
        }

        public int Size
        {
            get { return _track.Size; }
            set
            {
                _track.Size = value;
                OnPropertyChanged("Size");
            }
        }

        public long Totaltime
        {
            get { return _track.Totaltime; }
            set
            {
                _track.Totaltime = value;
                OnPropertyChanged("Totaltime");
            }
        }

        public string Datemodified
        {
            get { return _track.Datemodified; }
            set
            {
                _track.Datemodified = value;
                OnPropertyChanged("Datemodified");
            }
        }

        public string Dateadded
        {
            get { return _track.Dateadded; }
            set
            {
                _track.Dateadded = value;
                OnPropertyChanged("Dateadded");
            }
        }

        public string Ituneskeywords
        {
            get { return _track.Ituneskeywords; }
            set
            {
                _track.Ituneskeywords = value;
                OnPropertyChanged("Ituneskeywords");
            }
        }

        public string Itunessubtitle
        {
            get { return _track.Itunessubtitle; }
            set
            {
                _track.Itunessubtitle = value;
                OnPropertyChanged("Itunessubtitle");
            }
        }

        public string Summary
        {
            get { return _track.Summary; }
            set
            {
                _track.Summary = value;
                OnPropertyChanged("Summary");
            }
        }

        public int Bitrate
        {
            get { return _track.Bitrate; }
            set
            {
                _track.Bitrate = value;
                OnPropertyChanged("Bitrate");
            }
        }

        public string Persistentid
        {
            get { return _track.Persistentid; }
            set
            {
                _track.Persistentid = value;
                OnPropertyChanged("Persistentid");
            }
        }

        /// <summary>
        /// From here through Lastplaydate, the setters write to the track without raising a change
        /// notification, so bindings do not refresh on these changes.
        /// </summary>
        public string Tracktype
        {
            get { return _track.Tracktype; }
            set
            {
                _track.Tracktype = value;
            }
        }

        public string Location
        {
            get { return _track.Location; }
            set
            {
                _track.Location = value;
            }
        }

        public int Filefoldercount
        {
            get { return _track.Filefoldercount; }
            set
            {
                _track.Filefoldercount = value;
            }
        }

        public int Libraryfoldercount
        {
            get { return _track.Libraryfoldercount; }
            set
            {
                _track.Libraryfoldercount = value;
            }
        }

        public List<Playlist> Playlistlist
        {
            get { return _track.Playlistlist; }
            set { _track.Playlistlist = value; }
        }

        public int Playcount
        {
            get { return _track.Playcount; }
            set { _track.Playcount = value; }
        }

        public int Lastplaydate
        {
            get { return _track.Lastplaydate; }
            set { _track.Lastplaydate = value; }
        }
        public int Rating
        {
            get { return _track.Rating; }
            set
            {
                _track.Rating = value;
                OnPropertyChanged("Rating");
            }
        }

        /// <summary>
        /// Read-only mirrors of track values; views cannot write them through this view model.
        /// </summary>
        public bool IsExist
        {
            get { return _track.IsExist; }
        }

        public bool VideoImg
        {
            get { return _track.VideoImg; }
        }

        public bool IsBooks
        {
            get { return _track.IsBooks; }
        }

        public string MediaTime
        {
            get { return _track.MediaTime; }
        }

        /// <summary>
        /// Rebuilt on each read by SetTitleToolTips, so it reflects the current name, size and
        /// location. No notification is raised when those change.
        /// </summary>
        public string SongTips
        {
            get
            {
                return SetTitleToolTips();
            }
        }

        public bool IsFileExist
        {
            // The getter always reports the track's own flag.
            get
            {
                return _track.IsExist;
            }
            set
            {
                // Setting the same value as the track's flag returns early. A different value is
                // kept in _isFileExist and raises a notification, but reads still come from the
                // track.
                if (value == _track.IsExist)
                {
                    return;
                }

                _isFileExist = value;

                OnPropertyChanged("IsFileExist");
            }
        }

        public string FileForeGround
        {
            get
            {
                // The color string is looked up in the language resources on each read, chosen by
                // the track's existence flag. The _fileForeGround field set below is not returned,
                // so setting only raises the notification.
                if (_track.IsExist)
                {
                    return LanguageResManager.GetResourceValue("RoutineStrFontColor");
                }
                else
                {
                    return LanguageResManager.GetResourceValue("RoutineStrNotExistFontColor");
                }
            }
            set
            {
                _fileForeGround = value;
                base.OnPropertyChanged("FileForeGround");
            }
        }

        private string SetTitleToolTips()
        {
            string titleString = "";

            // An existing track gives three lines: the name; "size: " plus the size formatted by
            // GetFileSizeString with 2 as its second argument; and "location: " plus the location.
            // They are joined by newlines with no trailing newline.
            if (this.IsFileExist)
            {
                titleString += this.Name + "\n";
                titleString += "size: " + ToolsHelperView.GetFileSizeString(_track.Size, 2, true) + "\n";
                titleString += "location: " + _track.Location;
                return titleString;
            }
            else
            {
                // A missing file instead gets the localized not-exist message, formatted with the
                // track name as its single argument.
                return string.Format(LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist"), this.Name);
            }
        }

    }
}
