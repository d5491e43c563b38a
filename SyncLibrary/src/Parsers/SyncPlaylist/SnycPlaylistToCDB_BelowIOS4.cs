/*
 * Reads the on-the-go playlists that a device below iOS 4 keeps as plist files, merges them into
 * the loaded media library, and then lets the caller delete those files. StartSync must run first:
 * it finds the files, records each path in filePaths and merges each file through SnycPlaylist.
 * CleanUp later deletes exactly the recorded paths. Each playlist is looked up by name in
 * LoadMediaLibrary's playlists, and its tracks are resolved by their database ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Parsers.SyncPlaylist
{
    /// <summary>
    /// Variant for iOS below 4.0. Only on-the-go playlists are read, from an absolute
    /// "/iTunes_Control" path.
    /// </summary>
    class SnycPlaylistToCDB_BelowIOS4: ISyncPlaylistToCDB
    {
        protected IPhone _iPod;
        /// <summary>
        /// Filled by StartSync and never cleared, so CleanUp deletes every path recorded since
        /// construction.
        /// </summary>
        protected List<string> filePaths = new List<string>();

        public SnycPlaylistToCDB_BelowIOS4(IPhone iPod)
        {
            _iPod = iPod;
        }
        #region IPlaylist 成员

        public void StartSync()
        {
            if (null != _iPod)
            {
                List<IPhoneFileInfo> iDevicePlaylist = _iPod.GetItemsInDirectory("/iTunes_Control/iTunes/", DirectoryItems.Files);
                if (null != iDevicePlaylist)
                {
                    foreach (IPhoneFileInfo file in iDevicePlaylist)
                    {
                        // A file whose name contains "cig" anywhere is neither read nor deleted
                        // here.
                        if (file.Name.StartsWith("OnTheGoPlaylist_") && file.Name.LastIndexOf("cig") < 0)
                        {
                            // Recorded before parsing, so CleanUp deletes the file even when it
                            // turns out to hold SYNC_MARKER or no name.
                            filePaths.Add(file.Path);
                            SnycPlaylist(file.Name, file.Path);
                        }
                    }
                }

                //is exist onthego playlist file
                if (_iPod.ItemExists(Path.Combine("/iTunes_Control/iTunes/", "OnTheGoPlaylist.plist")))
                {
                    string onthego = Path.Combine("/iTunes_Control/iTunes/", "OnTheGoPlaylist.plist");
                    filePaths.Add(onthego);
                    SnycPlaylist("OnTheGoPlaylist.plist", onthego);
                }
            }
        }

        private void SnycPlaylist(string fileName, string path)
        {
            if (_iPod.ItemExists(path))
            {
                // The copy goes into the shared temp folder under the device file's own name, so a
                // later copy with the same name overwrites it.
                string playListPath = System.IO.Path.Combine(Tools.GetTempPath(), fileName);
                _iPod.CopyFileFromDevice(path, playListPath);
                Dictionary<string, object> _dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(playListPath);
                string playlistName = "";
                // The file is ignored entirely when it has no "name" key.
                if (_dictionary.ContainsKey("name"))
                {
                    playlistName = (string)_dictionary["name"];
                    if ("SYNC_MARKER".Equals(playlistName))
                    {
                        return;
                    }

                    long playListPersisitentId = (long)_dictionary["playlistPersistentID"];
                    //playlist track ids
                    List<object> keys = new List<object>();
                    if (_dictionary["trackPersistentIDs"] != null)
                    {
                        keys = (List<object>)_dictionary["trackPersistentIDs"];
                    }

                    // Matched by name, not by persistent id. Renaming on the device therefore
                    // creates a new local playlist, and two playlists with the same name share one
                    // entry.
                    Playlist iDocumentPlaylist = LoadMediaLibrary.Instence().Playlists.GetPlaylistByName(playlistName);
                    // An existing playlist is emptied first. After the merge it holds exactly the
                    // device's list, in the device's order.
                    if (iDocumentPlaylist == null)
                    {
                        iDocumentPlaylist = LoadMediaLibrary.Instence().Playlists.Add(playListPersisitentId, playlistName);
                    }
                    else
                    {
                        iDocumentPlaylist.RemoveAllItems();
                    }

                    foreach (object key in keys)
                    {
                        // The ids are matched against each track's DBId; an id with no loaded
                        // track is skipped.
                        Track track = LoadMediaLibrary.Instence().Tracks.FindByDBId((long)key);
                        if (track != null)
                        {
                            iDocumentPlaylist.AddTrack(track);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only the files themselves. No ".cig" companions are removed in this variant.
        /// </summary>
        public void CleanUp()
        {
            // Deletes each recorded path on the device. If StartSync was never called, the list is
            // empty and nothing happens.
            foreach (string filePath in filePaths)
            {
                _iPod.DeleteFile(filePath);
            }
        }
        #endregion
    }
}
