/*
 * Holds one album's group of photos waiting to sync: its key, its name and the photos added to it.
 * PhotoOperateInfo.AddSyncPhotos finds or creates these groups by key and name.
 */
using System.Collections.Generic;
using SyncLibrary.Parsers.iTunesCDB.Sync;

namespace SyncLibrary.Parsers.Photo
{
    public class PhotoSyncModel
    {
        private int _albumKey;
        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        private string _albumName = "";
        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        private List<PhotoModel> _photoLists = new List<PhotoModel>();

        public List<PhotoModel> PhotoLists
        {
            get { return _photoLists; }
            set { _photoLists = value; }
        }
    }
}
