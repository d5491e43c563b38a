/*
 * Reads playlist plists from the device's iTunes_Control/iTunes folder. Each file is copied into
 * the temp folder and parsed as a dictionary. On-The-Go playlist files are loaded into the
 * LoadMediaLibrary playlists: a playlist is created, or an existing one is emptied, and then
 * filled with the tracks found by persistent id. "Playlist_" files and Playlist.plist go through
 * SnycDeletedPlaylist, which only reads the name and makes no change to the library. Every device
 * path handled is recorded in filePaths, and CleanUp deletes each one with its ".cig" companion,
 * so CleanUp belongs after StartSync. filePaths is never cleared, so a second StartSync adds the
 * paths again.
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
    class SyncPlaylistToCDB_AboveIOS5: ISyncPlaylistToCDB
    {
        protected IPhone _iPod;
        protected List<string> filePaths = new List<string>();

        public SyncPlaylistToCDB_AboveIOS5(IPhone iPod)
        {
            _iPod = iPod;
        }
        #region IPlaylist 成员

        public void StartSync()
        {
            LogMessager.WriteInfo("Begin Sync PlayListToCDB");
            if (null == _iPod) {
                LogMessager.WriteInfo("Current Device NotExist!");
                return;
            }
            if (null != _iPod)
            {
                //get follder file Playlist_*
                LogMessager.WriteInfo("Sync File is exist，get information from iTunes");
                List<IPhoneFileInfo> iDevicePlaylist = _iPod.GetItemsInDirectory("iTunes_Control/iTunes/", DirectoryItems.Files);
                if (null != iDevicePlaylist)
                {
                    foreach (IPhoneFileInfo file in iDevicePlaylist)
                    {
                        // LastIndexOf("cig") < 0 means "cig" appears nowhere in the name. For
                        // example, "Playlist_1" is taken and "Playlist_1.cig" is skipped.
                        if (file.Name.StartsWith("Playlist_") && file.Name.LastIndexOf("cig") < 0)
                        {
                            filePaths.Add(file.Path);
                            SnycDeletedPlaylist(file.Name, file.Path); //remove normal playlist
                        }
                        else if (file.Name.StartsWith("OnTheGoPlaylist_") && file.Name.LastIndexOf("cig") < 0)
                        {
                            filePaths.Add(file.Path);
                            SnycOnTheGoPlaylist(file.Name, file.Path);
                        }
                    }                    
                }
                
                //is exist onthego playlist file
                if (_iPod.ItemExists(Path.Combine("iTunes_Control/iTunes/", "OnTheGoPlaylist.plist")))
                {
                    // The fixed name does not start with "OnTheGoPlaylist_", so the directory scan
                    // above never handles this file a second time.
                    string onthego = Path.Combine("iTunes_Control/iTunes/", "OnTheGoPlaylist.plist");
                    filePaths.Add(onthego);
                    SnycOnTheGoPlaylist("OnTheGoPlaylist.plist", onthego);
                }

                //remove playlist
                if (_iPod.ItemExists(Path.Combine("iTunes_Control/iTunes/", "Playlist.plist")))
                {
                    // "Playlist.plist" does not start with "Playlist_", so it is handled only
                    // here.
                    string playList = Path.Combine(Path.Combine("iTunes_Control/iTunes/", "Playlist.plist"));
                    filePaths.Add(playList);
                    SnycDeletedPlaylist("Playlist.plist", playList);
                }

                LogMessager.WriteInfo("Sync PlayListToCDB Completed!");
            }
        }

        /// <summary>
        /// Copies the file into the temp folder under its own name and reads its dictionary. It
        /// returns at the sync marker and otherwise leaves the media library unchanged. The cast
        /// throws if the plist root is not a dictionary.
        /// </summary>
        private void SnycDeletedPlaylist(string fileName, string path)
        {
            if (_iPod.ItemExists(path))
            {
                LogMessager.WriteInfo(string.Format("Check isExist {0} File!", path));
                string playListPath = System.IO.Path.Combine(Tools.GetTempPath(), fileName);
                _iPod.CopyFileFromDevice(path, playListPath);
                LogMessager.WriteInfo(string.Format("Copy file from {0} to {1}", path, playListPath));
                Dictionary<string, object> _dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(playListPath);
                if (_dictionary.ContainsKey("name"))
                {
                    string playlistName = (string)_dictionary["name"];
                    if ("SYNC_MARKER".Equals(playlistName))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one library playlist from an On-The-Go plist. A file named "SYNC_MARKER" is
        /// skipped. Without a "name" key, a new playlist gets an empty name.
        /// </summary>
        private void SnycOnTheGoPlaylist(string fileName, string path)
        {
            if (_iPod.ItemExists(path))
            {
                LogMessager.WriteInfo(System.String.Format("Check {0} File isExist and AddorDelete Music!", path));
                string playListPath = System.IO.Path.Combine(Tools.GetTempPath(), fileName);
                _iPod.CopyFileFromDevice(path, playListPath);
                Dictionary<string, object> _dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(playListPath);
                string playlistName = "";
                if (_dictionary.ContainsKey("name"))
                {
                    playlistName = (string)_dictionary["name"];
                    if ("SYNC_MARKER".Equals(playlistName))
                    {
                        return;
                    }
                }

                // The key must be present and boxed as a long. A boxed int would throw on this
                // unboxing cast.
                long playListPersisitentId = (long)_dictionary["playlistPersistentID"];
                //playlist track ids
                List<object> keys = new List<object>();
                // The indexer throws when the key is absent rather than returning null. If the
                // value is null, keys stays empty and no tracks are added.
                if (_dictionary["trackPersistentIDs"] != null)
                {
                    keys = (List<object>)_dictionary["trackPersistentIDs"];
                }
                // When the id already exists, the playlist is cleared before being refilled. Its
                // items then match the file instead of adding to the old contents.
                Playlist iDocumentPlaylist = LoadMediaLibrary.Instence().Playlists.GetPlaylistById(Convert.ToInt64(playListPersisitentId));
                if (iDocumentPlaylist == null)
                {
                    iDocumentPlaylist = LoadMediaLibrary.Instence().Playlists.Add(playListPersisitentId, playlistName);
                }
                else
                {
                    iDocumentPlaylist.RemoveAllItems();
                }

                LogMessager.WriteInfo("Add Music");
                foreach (object key in keys)
                {
                    // Ids with no track in the library are skipped without error. The other tracks
                    // keep their order from the file.
                    Track track = LoadMediaLibrary.Instence().Tracks.FindByDBId((long)key);
                    if (track != null)
                    {
                        iDocumentPlaylist.AddTrack(track);                        
                    }
                }                
            }
        }

        /// <summary>
        /// For example, a recorded "iTunes_Control/iTunes/Playlist_1" deletes that path and
        /// "iTunes_Control/iTunes/Playlist_1.cig".
        /// </summary>
        public void CleanUp()
        {
            foreach (string filePath in filePaths)
            {
                _iPod.DeleteFile(filePath);
                _iPod.DeleteFile(filePath + ".cig");
            }
        }
        #endregion
    }
}
