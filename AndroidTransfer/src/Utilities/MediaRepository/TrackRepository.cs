/*
 * Loads the track list of a connected device, splits it by media kind for display, and fetches
 * artwork for single tracks. InitDeviceMediaData fills the source list with tracks whose file
 * exists. On devices whose version major number is below 9, it also appends the purchased tracks
 * to that list; purchases are kept separately as well for the purchase view. GetTrackListCount and
 * QueryItemTracks map a node name to the same media-type filters, one to count the tracks and one
 * to return them. GetTrackListByMediaType wraps the query result in TrackModel objects.
 * RefreshData reloads the device first, then clears the lists and rebuilds them.
 */
using AndroidTransfer.Model;
using SyncLibrary;
using SyncLibrary.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.MediaRepository
{
    public class TrackRepository
    {
        // 記錄 所以音頻的集合信息
        #region 成員變量
        private List<Track> _sourceTracks = new List<Track>();
        /// <summary>
        /// Purchased tracks read from the device. The PurchaseMusic node counts and lists from this
        /// list instead of the source list.
        /// </summary>
        private List<Track> _purchaseTracks = new List<Track>();
        /// <summary>
        /// Display models rebuilt by GetTrackListByMediaType. The list is cleared rather than
        /// replaced, so anyone holding it sees the new contents.
        /// </summary>
        private List<TrackModel> _trackModelList = new List<TrackModel>();
        #endregion

        #region 屬性
        public List<Track> SourceTracks
        {
            get { return _sourceTracks; }
            set { this._sourceTracks = value; }
        }

        public List<Track> PurchaseTracks
        {
            get { return _purchaseTracks; }
            set { this._purchaseTracks = value; }
        }

        public List<TrackModel> TrackModelList
        {
            get { return _trackModelList; }
            set { this._trackModelList = value; }
        }
        #endregion

        /// <summary>
        /// 重新加载刷新數據
        /// </summary>
        /// <param name="ipod"></param>
        public void RefreshData(IPod ipod)
        {
            // Device data is refreshed before anything is cleared, so the rebuild below reads the
            // reloaded track and artwork state.
            ipod.RefreshMusic();
            ipod.RefreshArtWork(false);
            CleanMediaData();
            InitDeviceMediaData(ipod);
        }

        /// <summary>
        /// 初始化音頻集合信息數據
        /// </summary>
        /// <param name="ipod">裝置實例化對象</param>
        public void InitDeviceMediaData(IPod ipod)
        {
            if (ipod == null)
            {
                LogMessager.WriteInfo("device ipod object is null.");
                return;
            }
            if ((ipod.Tracks != null) && (ipod.Tracks.BindingList != null))
            {
                // Tracks whose file is missing on the device are dropped here, so no view or count
                // includes them. If the device's track collection is null, the previous list
                // stays.
                this._sourceTracks = ipod.Tracks.BindingList.Where((t) => t.FileIsExist == true).ToList();
            }
            // Example: a version whose Major part is 8 merges purchases into the source list
            // below. A Major of 10 leaves them only in PurchaseTracks.
            var version = CommonTools.ConverStringToVersion(ipod.DeviceInfo.Version);
            // 獲取購買的 音頻文件集合
            if (ipod.Purchase != null)
            {
                PurchaseTracks = ipod.Purchase.PurchasesTracks;
                // On these older devices the purchased tracks also appear under Music and the
                // other views built from the source list, because those filters read the merged
                // list.
                if (version.Major < 9 && PurchaseTracks != null && PurchaseTracks.Count() > 0)
                {
                    _sourceTracks.AddRange(PurchaseTracks);
                }
            }
        }

        /// <summary>
        /// 刷新當前裝置的音頻數據並結束同步
        /// </summary>
        public void QueryMediaOrPlayList(string IdentifyKey, SyncLibrary.CommonEnum.Nodes SelectType, bool IsRefresh)
        {
            // The device is looked up by its key in the shared device manager. Nothing happens
            // when no device matches.
            var ipod = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(IdentifyKey);
            if (ipod != null)
            {
                if (IsRefresh)
                {
                    // Music is reloaded only on request. EndSync runs either way once a device is
                    // found.
                    ipod.RefreshMusic();
                }
                ipod.EndSync();
            }
        }

        /// <summary>
        /// 獲取相應類型文件數
        /// </summary>
        /// <param name="selectType"></param>
        /// <returns></returns>
        public int GetTrackListCount(string selectType)
        {
            var countNum = 0;
            // An empty or null source list returns 0 before the type is checked. This holds even
            // for PurchaseMusic, whose count otherwise comes from PurchaseTracks.
            if ((_sourceTracks != null) && (_sourceTracks.Count() > 0))
            {
                // The node name is compared with enum member names, so a string that matches no
                // branch leaves the count at 0. These filters repeat those in QueryItemTracks, so
                // a change to one must also be made to the other, or counts and lists will
                // disagree.
                if (selectType == SyncLibrary.CommonEnum.Nodes.Music.ToString())
                {
                    countNum = _sourceTracks.Count(
                        t =>
                            t.MediaType == MediaType.Audio || t.MediaType == MediaType.MusicVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PurchaseMusic.ToString())
                {
                    countNum =
                        PurchaseTracks.Count(
                            t =>
                                t.MediaType == MediaType.Audio || t.MediaType == MediaType.MusicVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.MovieRent.ToString())
                {
                    countNum = _sourceTracks.Count(t => t.MediaType == MediaType.Movie);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PodcastRent.ToString())
                {
                    // Comparisons that cast both sides to int match on the numeric value of the
                    // media type.
                    countNum = _sourceTracks.Count(t => (int)t.MediaType == (int)MediaType.PodcastRental);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.iTunes_YU.ToString())
                {
                    countNum = _sourceTracks.Count(t => t.MediaType == MediaType.iTunesU || t.MediaType == MediaType.ITunesU_LectureInstallment);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.AudioBooks.ToString())
                {
                    countNum = _sourceTracks.Count(t => t.MediaType == MediaType.AudioBook);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.Podcasts.ToString())
                {
                    countNum = _sourceTracks.Count(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.PodcastVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.TVShow.ToString())
                {
                    countNum = _sourceTracks.Count(
                        t =>
                            (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.PurchasedTVShowSeason || (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.TVShow2 ||
                            (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.TVShow);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PrivateVedios.ToString())
                {
                    countNum = _sourceTracks.Count(t => t.MediaType == MediaType.HomeVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.MusicVideos.ToString())
                {
                    countNum = _sourceTracks.Count(t => (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.MusicVideos);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.Movies.ToString())
                {
                    // The Movies node takes HD rentals and Movie2, while MovieRent above takes
                    // Movie. ReadTrackArtworkData skips artwork for exactly these Movies types.
                    countNum = _sourceTracks.Count(t => (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.HDVideoRental || (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.Movie2);
                }
            }
            return countNum;
        }

        /// <summary>
        /// 依類型重新建立音頻Model集合
        /// </summary>
        /// <param name="selectType"></param>
        public void GetTrackListByMediaType(string selectType)
        {
            // Cleared in place, so the same list object is refilled below.
            if (TrackModelList!=null)
            {
                TrackModelList.Clear();
            }
            // An unknown node name or an empty source list gives no items, which leaves
            // TrackModelList empty.
            var items = QueryItemTracks(selectType);
            if (items != null && items.Count > 0)
            {
                foreach (Track track in items)
                {
                    var model = new TrackModel(track);
                    TrackModelList.Add(model);
                }
            }
            else
            {
                TrackModelList.Clear();
            }
        }

        /// <summary>
        /// 當為IOS4.x及4.x版本以下時，圖標無法獲取。故直接傳IPOD對象。
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="track"></param>
        public void ReadTrackArtworkData(IPod ipod, TrackModel track)
        {
                // Nothing is loaded when the model has no track.
                if (track.TrackItem == null)
                {
                    return;
                }
                //  影片類型不創建artworkByte
                if ((int)track.TrackItem.MediaType==(int)MediaType.HDVideoRental || (int)track.TrackItem.MediaType==(int)MediaType.Movie2)
                {
                    return;
                }
                if (track.TrackItem != null)
                {
                    // When CheckIos5below is false, artwork is read through the device as bytes.
                    // Purchased files use the purchase source, and others use album artwork as
                    // PNG. Otherwise a bitmap is filled instead, so callers need to check both
                    // ArtworkByte and ArtworkBitmap.
                    if (!ToolsHelperView.CheckIos5below(ipod))
                    {
                        if (track.TrackItem.IsPurchaseFile)
                        {
                            track.TrackItem.GetIOSMediaPurchaseArtwork(ipod);
                        }
                        else
                        {
                            track.TrackItem.GetIosMediaAlbumArtwork(ipod, SyncLibrary.Parsers.iTunesDB.ArtworkFormat.PNG);
                        }
                        track.ArtworkByte = track.TrackItem.ArtworkByteData;
                    }
                    else
                    {
                        track.TrackItem.GetPodMediaAlbumArtwork(SyncLibrary.Parsers.iTunesDB.ArtworkFormat.PNG);
                        track.ArtworkBitmap = track.TrackItem.ArtworkBitmap;
                    }
                }
            
        }

        /// <summary>
        /// 归类查询返回对应类型数据集合
        /// </summary>
        /// <param name="selectType"></param>
        /// <returns></returns>
        public List<Track> QueryItemTracks(string selectType)
        {
            // Starts as an empty list, so an unknown node name or a null source list returns an
            // empty list, not null.
            List<Track> TrackList = new List<Track>();

            if (_sourceTracks != null)
            {
                if (selectType == SyncLibrary.CommonEnum.Nodes.Music.ToString())
                {
                    TrackList = _sourceTracks.FindAll(
                        t =>
                            t.MediaType == MediaType.Audio || t.MediaType == MediaType.MusicVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PurchaseMusic.ToString())
                {
                    // Purchased music comes from PurchaseTracks rather than the source list, so
                    // purchases are listed even on devices where they were not merged.
                    TrackList =
                        PurchaseTracks.FindAll(
                            t =>
                                t.MediaType == MediaType.Audio || t.MediaType == MediaType.MusicVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.MovieRent.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => t.MediaType == MediaType.Movie);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PodcastRent.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => (int)t.MediaType == (int)MediaType.PodcastRental);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.iTunes_YU.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => t.MediaType == MediaType.iTunesU || t.MediaType == MediaType.ITunesU_LectureInstallment);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.AudioBooks.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => t.MediaType == MediaType.AudioBook);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.Podcasts.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.PodcastVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.TVShow.ToString())
                {
                    TrackList = _sourceTracks.FindAll(
                        t =>
                            (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.PurchasedTVShowSeason || (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.TVShow2 ||
                            (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.TVShow);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.PrivateVedios.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => t.MediaType == MediaType.HomeVideo);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.MusicVideos.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.MusicVideos);
                }
                else if (selectType == SyncLibrary.CommonEnum.Nodes.Movies.ToString())
                {
                    TrackList = _sourceTracks.FindAll(t => (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.HDVideoRental || (int)t.MediaType == (int)SyncLibrary.Parsers.iTunesDB.MediaType.Movie2);
                }
            }
            return TrackList;
        }

        /// <summary>
        /// 清除數據
        /// </summary>
        public void CleanMediaData()
        {
            // The source list is emptied and then set to null. InitDeviceMediaData assigns a new
            // list only when the device has a track collection. TrackModelList is only emptied and
            // keeps its object.
            if (_sourceTracks!=null)
            {
                _sourceTracks.Clear();
                _sourceTracks = null;
            }
            if (TrackModelList!=null)
            {
                TrackModelList.Clear();
            }
            // Forces a full garbage collection after the track lists are dropped.
            GC.Collect();
        }
    }
}
