using ToolsBag.IOHelper;
using ToolsBag.SysLog;
using SyncLibrary.Parsers.PlayCounts.Sqlite;
using DeviceConnector;
using SyncLibrary.Exceptions;
using ToolsBag.Tool;
using SyncLibrary.Parsers.ITunesDBLib;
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
        }

        /// <summary>
        /// merge play-counts and ratings in PlayCount.plist into _iTunesDB
        /// </summary>
        public void MergeChanges() {
            // With no header parsed there are no play-count records to read, so the merge returns
            // at once and leaves the device database unchanged.
            if (_header == null)
                return;
        }
    }
}
