using ToolsHelper.SysLog;
using SyncLibrary.Parsers.PlayCounts.Sqlite;
using IPhoneConnector;
using SyncLibrary.Exceptions;
using ToolsHelper.Tool;
using SyncLibrary.Parsers.ITunesDBLib;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.DataTypes;
namespace SyncLibrary.Parsers.PlayCounts
{
    /// <summary>
    /// PlayCounts.plist
    /// 
    /// </summary>
    class PlayCounts
    {
        /// <summary>
        /// plist's header
        /// </summary>
        Header _header;
                
        /// <summary>
        /// the itunesdb file on the iPod
        /// </summary>
        MusicDatabase _iTunesDB;
        public PlayCounts(MusicDatabase iTunesDB)
        {            
            _iTunesDB = iTunesDB;
            string localPath = iTunesDB.CopyFromDevice(DevicePath);
            if (localPath != null)
            {
                _header = Header.Read(localPath);
            }
        }

        internal const string DevicePath = "/iTunes_Control/iTunes/Play Counts";

        internal PlayCounts(MusicDatabase iTunesDB, Header header)
        {
            _iTunesDB = iTunesDB;
            _header = header;
        }

        /// <summary>
        /// merge play-counts and ratings in PlayCount.plist into _iTunesDB
        /// </summary>
        public void MergeChanges() {
            // With no header parsed there are no play-count records to read, so the merge returns
            // at once and leaves the device database unchanged.
            if (_header == null)
                return;
            // Record i belongs to the i-th track of the database. Plays add up, the later play
            // date wins, and a rating of -1 (none in the file) keeps the track's own.
            for (int i = 0; i < _header.Entries.Count && i < _iTunesDB.TracksList.Count; i++)
            {
                Entry entry = _header.Entries[i];
                iTunesDB.Track track = _iTunesDB.TracksList.BindingList[i];
                track.PlayCount += entry.PlayCount;
                if (entry.DateLastPlayed > track.DateLastPlayed.DateTime)
                {
                    track.DateLastPlayed = new IPodDateTime(entry.DateLastPlayed);
                }
                if (entry.Rating >= 0)
                {
                    track.Rating = new IPodRating(entry.Rating);
                }
            }
        }
    }
}
