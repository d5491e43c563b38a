/*
 * Keeps one shared playlist collection for the connected device and narrows it to the playlists a
 * user created. InitPlaylistRepository must run first to take the list from the device. Until then
 * GetUserAddPlaylist returns null.
 */
using SyncLibrary;
using SyncLibrary.Databinding;
using SyncLibrary.Parsers.iTunesDB;
using System.Collections.Generic;
using System.ComponentModel;

namespace AndroidTransfer.Utilities.MediaRepository
{
    public class PlaylistRepository
    {
        #region 建構單例模式

        private static PlaylistRepository _instence;

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static PlaylistRepository CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new PlaylistRepository();
                return _instence;
            }
            return _instence;
        }

        #endregion

        #region 成員變量
        private IPod _ipod; // 裝置操作類
        public DataBoundList<Playlist> PlaylistData // 播放列表集合
        {
            get { return _playlistData; }
            set { this._playlistData = value; }
        }
        private DataBoundList<Playlist> _playlistData;
        #endregion

        #region 方法

        /// <summary>
        /// 初始化播放列表數據
        /// </summary>
        /// <param name="ipod">裝置實例化對象</param>
        public void InitPlaylistRepository(IPod ipod)
        {
            _ipod = ipod;
            // If the device or its playlist collection is null, the previous list is kept,
            // although the device reference is still replaced.
            if ((_ipod != null) && _ipod.Playlists != null)
            {
                this._playlistData = _ipod.Playlists.BindingList;
            }
        }

        /// <summary>
        ///  獲取用戶添加的播放列表數據
        /// </summary>
        /// <returns></returns>
        public List<Playlist> GetUserAddPlaylist()
        {
            if (_playlistData == null)
            {
                return null;
            }
            var currentPlaylists = new List<Playlist>();
            foreach (var playlist in _playlistData)
            {
                // A playlist flagged as podcast, voice memo, audiobook, iTunes U, smart, master or
                // purchases is skipped, and whatever remains counts as user-added. An empty device
                // list gives an empty, non-null result.
                if (playlist.IsPodcastPlaylist || playlist.IsVoiceMemoPlaylist || playlist.IsAudiobookPlaylist || playlist.IsiTunesUPlaylist ||
                    playlist.IsSmartPlaylist || playlist.IsMaster || playlist.IsPurchases)
                {
                    continue;
                }
                currentPlaylists.Add(playlist);
            }
            return currentPlaylists;
        }
        #endregion
    }
}
