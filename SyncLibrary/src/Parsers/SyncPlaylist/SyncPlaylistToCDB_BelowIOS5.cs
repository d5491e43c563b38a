/*
 * Loads device playlists into the LoadMediaLibrary playlists. It reads every "Playlist_" file
 * without "cig" in its name, and then Playlist.plist. Each file is copied to the temp folder and
 * parsed. A playlist is then created, or an existing one emptied, and filled with the tracks found
 * by persistent id. Recorded paths are deleted by CleanUp after StartSync.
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
    class SyncPlaylistToCDB_BelowIOS5: ISyncPlaylistToCDB
    {
        protected IPhone _iPod;
        protected List<string> filePaths = new List<string>();

        public SyncPlaylistToCDB_BelowIOS5(IPhone iPod)
        {
            _iPod = iPod;
        }
        #region IPlaylist 成员

        public void StartSync()
        {
            // Needs a non-null device, because unlike the above-iOS-5 class there is no null check
            // here. The factory builds this class only for a non-null device.
            List<IPhoneFileInfo> iDevicePlaylist = _iPod.GetItemsInDirectory("iTunes_Control/iTunes/", DirectoryItems.Files);
            if (null != iDevicePlaylist)
            {
                foreach (IPhoneFileInfo file in iDevicePlaylist)
                {
                    if (file.Name.StartsWith("Playlist_") && file.Name.LastIndexOf("cig") < 0)
                    {
                        filePaths.Add(file.Path);
                        SnycPlaylist(file.Name, file.Path);
                    }
                }
            }
            if (_iPod.ItemExists(Path.Combine("iTunes_Control/iTunes/", "Playlist.plist")))
            {
                string playList = Path.Combine(Path.Combine("iTunes_Control/iTunes/", "Playlist.plist"));
                filePaths.Add(playList);
                SnycPlaylist("Playlist.plist", playList);
            }
        }

        private void SnycPlaylist(string fileName, string path)
        {
            if (_iPod.ItemExists(path))
            {
                string playListPath = System.IO.Path.Combine(Tools.GetTempPath(), fileName);
                _iPod.CopyFileFromDevice(path, playListPath);
                Dictionary<string, object> _dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(playListPath);
                string playlistName = "";
                // The whole import sits inside this check, so a plist without a "name" key changes
                // nothing. In the above-iOS-5 On-The-Go path the name is optional.
                if (_dictionary.ContainsKey("name"))
                {
                    playlistName = (string)_dictionary["name"];
                    if ("SYNC_MARKER".Equals(playlistName))
                    {
                        return;
                    }

                    // The cast requires the key to be present and boxed as a long.
                    long playListPersisitentId = (long)_dictionary["playlistPersistentID"];
                    //playlist track ids
                    List<object> keys = new List<object>();
                    if (_dictionary["trackPersistentIDs"] != null)
                    {
                        keys = (List<object>)_dictionary["trackPersistentIDs"];
                    }

                    // An existing playlist is emptied first, so the file's track list replaces its
                    // contents.
                    Playlist iDocumentPlaylist = LoadMediaLibrary.Instence().Playlists.GetPlaylistById(Convert.ToInt64(playListPersisitentId));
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
        /// Deletes only the recorded paths; ".cig" companions are not deleted here.
        /// </summary>
        public void CleanUp()
        {
            foreach (string filePath in filePaths)
            {
                _iPod.DeleteFile(filePath);
            }
        }
        #endregion
    }
}
