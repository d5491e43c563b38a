/*
 * Holds the state of one photo sync and removal run. Photos waiting to sync are grouped by album
 * key and album name into PhotoSyncModel entries, and GetPhotoItem searches those groups by asset
 * id. Photo ids to remove are gathered per album key in a private map; the three Get methods read
 * that map back as album keys, as one flat list, or for a single album. getInstence creates one
 * shared instance on its first call. ReleaseData resets only the delete flag, AlbumKey and the
 * removal map. The pending photo list, the album dictionary and the other flags keep their values
 * between runs.
 */
using System.Collections.Generic;

using System.Linq;
using ToolsHelper.SysLog;
using SyncLibrary.Parsers.iTunesCDB.Sync;

namespace SyncLibrary.Parsers.Photo
{
    public class PhotoOperateInfo
    {
        private bool _isCreateAlbums = false;
        /// <summary>
        /// 创建相册标识
        /// </summary>
        public bool IsCreateAlbums
        {
            get { return _isCreateAlbums; }
            set { _isCreateAlbums = value; }
        }

        private bool _isAddToDefAlbum = true;
        /// <summary>
        /// 默认同步到相册标识,“最近添加”相册
        /// </summary>
        public bool IsAddToDefAlbum
        {
            get { return _isAddToDefAlbum; }
            set { _isAddToDefAlbum = value; }
        }

        private int _defAddAlbumKey = -1000;
        /// <summary>
        /// 同步默认相册标识
        /// </summary>
        public int DefAddAlbumKey
        {
            get { return _defAddAlbumKey; }
            set { _defAddAlbumKey = value; }
        }

        /// <summary>The device's album that photos go to by default (the one the program named
        /// MSG_AddPhotoToDefaultAlbum); the import that follows is to that device.</summary>
        public void SetDefAlbumKey(string serialNumber, int albumKey)
        {
            DefAddAlbumKey = albumKey;
        }

        private bool _isDelAlbum = false;
        /// <summary>
        /// 移除相册标识
        /// </summary>
        public bool IsDelAlbum
        {
            get { return _isDelAlbum; }
            set { _isDelAlbum = value; }
        }

        private int _albumKey = 0;
        /// <summary>
        /// 操作指定相册标识
        /// </summary>
        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        private string _albumName = "";
        /// <summary>
        /// 操作指定相册名称
        /// </summary>
        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        private List<PhotoSyncModel> _syncPhotoList = new List<PhotoSyncModel>();
        /// <summary>
        /// 待同步图片列表
        /// </summary>
        public List<PhotoSyncModel> SyncPhotoList
        {
            get { return _syncPhotoList; }
            set { _syncPhotoList = value; }
        }

        private Dictionary<string, string[]> _albumDictionary = new Dictionary<string, string[]>();
        /// <summary>
        /// 相册字典
        /// </summary>
        public Dictionary<string, string[]> AlbumDictionary
        {
            get { return _albumDictionary; }
            set { _albumDictionary = value; }
        }

        private Dictionary<int, List<int>> removePhotos = new Dictionary<int,List<int>>();

        private static PhotoOperateInfo _instence;
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// The constructor is public, so other separate instances can still be created.
        /// </summary>
        public static PhotoOperateInfo getInstence()
        {
            if (_instence == null) {
                _instence = new PhotoOperateInfo();
            }
            return _instence;
        }

        /// <summary>
        /// 添加待同步图片
        /// </summary>
        /// <param name="albumKey">Album Key</param>
        public void AddSyncPhotos(int albumKey, string albumName,PhotoModel photoItem)
        {
            // A group matches only when both key and name are equal. For example, key 5 with name
            // "A" and key 5 with name "B" end up as two separate entries.
            PhotoSyncModel item = SyncPhotoList.Find(s => s.AlbumKey == albumKey && s.AlbumName == albumName);
            if (item == null) {
                item = new PhotoSyncModel();
                item.AlbumKey = albumKey;
                item.AlbumName = albumName;
                item.PhotoLists.Add(photoItem);
                SyncPhotoList.Add(item);
            } else {
                item.PhotoLists.Add(photoItem);
            }
        }

        /// <summary>
        /// 根据AssetID返回图片信息
        /// </summary>
        public PhotoModel GetPhotoItem(string AssetID)
        {
            PhotoModel mediaItem = null;
            foreach (PhotoSyncModel item in SyncPhotoList) {
                // Returns the first match, following list order and then photo order. If the same
                // asset id is in two groups, the earlier group wins; if it is in none, the result
                // is null.
                mediaItem = item.PhotoLists.Find(p => p.AssetId == AssetID);
                if (mediaItem != null) {
                    break;
                }
            }
            return mediaItem;
        }

        /// <summary>
        /// Duplicates are not checked. Adding photo 7 to album 3 twice stores [7, 7] under key 3.
        /// </summary>
        public void AddRemovePhotos(int PhotoId, int AlbumKey)
        {
            if (this.removePhotos.ContainsKey(AlbumKey)) {
                this.removePhotos[AlbumKey].Add(PhotoId);
                return;
            }
            List<int> Photos = new List<int>();
            Photos.Add(PhotoId);
            this.removePhotos.Add(AlbumKey, Photos);
        }

        /// <summary>
        /// The ids are copied into a list owned by this class. Later changes to the caller's list
        /// do not affect what is stored.
        /// </summary>
        public void AddRemovePhotos(List<int> Photos, int AlbumKey)
        {
            if (this.removePhotos.ContainsKey(AlbumKey)) {
                this.removePhotos[AlbumKey].AddRange(Photos);
                return;
            }
            List<int> albumPhotos = new List<int>();
            albumPhotos.AddRange(Photos);
            this.removePhotos.Add(AlbumKey, albumPhotos);
        }

        public List<int> GetRemoveAlbums()
        {
            if (this.removePhotos == null)
            {
                return null;
            }

            // Returns a new list of the album keys that have pending removals. It is empty after
            // ReleaseData.
            return Enumerable.ToList<int>(removePhotos.Keys);
        }

        /// <summary>
        /// Joins all albums' ids into one new list and keeps duplicates. For example, {1: [4, 5],
        /// 2: [5]} gives [4, 5, 5].
        /// </summary>
        public List<int> GetRemovePhotoList()
        {
            List<int> photoIds = new List<int>();
            foreach (KeyValuePair<int, List<int>> pair in this.removePhotos)
            {
                photoIds.AddRange(pair.Value);
            }
            return photoIds;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it also changes the pending
        /// removals. Returns null when the album has no entry.
        /// </summary>
        public List<int> GetAlbumRemovePhotos(int AlbumKey)
        {
            if (this.removePhotos.ContainsKey(AlbumKey))
            {
                return this.removePhotos[AlbumKey];
            }
            return null;
        }

        /// <summary>
        /// SyncPhotoList, AlbumDictionary, AlbumName and the create and default-album flags are not
        /// reset here.
        /// </summary>
        public void ReleaseData()
        {
            this.IsDelAlbum = false;
            this.AlbumKey = 0;
            if (this.removePhotos != null)
            {
                this.removePhotos.Clear();
            }
        }
    }
}
