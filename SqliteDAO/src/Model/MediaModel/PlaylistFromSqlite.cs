/*
 * Describes one playlist read from an SQLite media database: its id, name, dates, flags, a kind
 * code and two track lists. Stored properties are plain get/set; IsPodcastPlaylist,
 * IsVoiceMemoPlaylist, IsAudiobookPlaylist and IsiTunesUPlaylist are derived from
 * DistinguishedKind on each read, and IsUserDefinedPlaylist is derived from those plus IsMaster
 * and IsSmartPlaylist. Each derived getter writes its result into its backing field before
 * returning it, so the field only holds the last value read.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model.MediaModel
{
    /// <summary>
    /// ios 10 playlist
    /// </summary>
     public class PlaylistFromSqlite
    {
         /// <summary>
         /// import star if chosse
         /// </summary>
         private bool? _isSelected = true;

         /// <summary>
         /// Nullable, so a third state besides selected and unselected can be stored; it starts as
         /// true.
         /// </summary>
         public bool? IsSelected
         {
             get { return _isSelected; }
             set { _isSelected = value; }
         }
        /// <summary>
        /// plalist track list
        /// </summary>
        private List<TrackFromSqlite> _trackList = new List<TrackFromSqlite>();

         /// <summary>
         /// Starts as an empty list rather than null; the setter replaces it, and a null can be
         /// assigned.
         /// </summary>
         public List<TrackFromSqlite> TrackList
         {
             get { return _trackList; }
             set { _trackList = value; }
         }
         /// <summary>
         /// playlist dbid
         /// </summary>
        private long _dbid;

        public long DBID
        {
            get { return _dbid; }
            set { _dbid = value; }
        }

        private string _name = "";

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private DateTime _dateCreated;

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        private DateTime _dateModified;

        public DateTime DateModified
        {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        private bool _isMaster;

        public bool IsMaster
        {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        private bool _isSmartPlaylist;

        public bool IsSmartPlaylist
        {
            get { return _isSmartPlaylist; }
            set { _isSmartPlaylist = value; }
        }

        private bool _isUserDefinedPlaylist;

        public bool IsUserDefinedPlaylist
        {
            get
            {
                // True only when the playlist is neither master nor smart and DistinguishedKind is
                // none of 1, 17, 30 or 34; for example kind 0 with both flags false gives true,
                // while kind 30 gives false.
                if (!IsMaster && !IsSmartPlaylist && !IsPodcastPlaylist && !IsAudiobookPlaylist && !IsiTunesUPlaylist && !IsVoiceMemoPlaylist)
                    _isUserDefinedPlaylist = true;
                else
                    _isUserDefinedPlaylist = false;
                return _isUserDefinedPlaylist;
            }
        }

        private int _distinguishedKind;

        public int DistinguishedKind
        {
            get { return _distinguishedKind; }
            set { _distinguishedKind = value; }
        }

        private bool _isPodcastPlaylist;

        public bool IsPodcastPlaylist
        {
            get
            {
                // Recomputed from DistinguishedKind on every read; there is no setter, so the kind
                // code is the only way to change it.
                _isPodcastPlaylist = DistinguishedKind == 1;
                return _isPodcastPlaylist;
            }
        }

        private bool _isVoiceMemoPlaylist;

        public bool IsVoiceMemoPlaylist
        {
            get
            {
                _isVoiceMemoPlaylist = DistinguishedKind == 17;
                return _isVoiceMemoPlaylist;
            }
        }

        private bool _isAudiobookPlaylist;

        public bool IsAudiobookPlaylist
        {
            get
            {
                _isAudiobookPlaylist = DistinguishedKind == 30;
                return _isAudiobookPlaylist;
            }
        }

        private bool _isiTunesUPlaylist;

        public bool IsiTunesUPlaylist
        {
            get
            {
                _isiTunesUPlaylist = DistinguishedKind == 34;
                return _isiTunesUPlaylist;
            }
        }

        /// <summary>
        /// A list of long values kept apart from TrackList; nothing here keeps the two in step.
        /// </summary>
        private List<long> _trackItems = new List<long>();

        public List<long> TrackItems
        {
            get { return _trackItems; }
            set { _trackItems = value; }
        }

        private bool _isDirty;

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

    }
}
