// SyncLibrary's deletion of photos or albums that the computer synced to an iOS device (its callers
// name the namespace CalrivioPodLib.Parsers.Recordings): the photos go into PhotoOperateInfo's
// removal lists and a photo sync in delete mode (PhotoAirSync) hands the device the library
// without them.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalrivioLib.Parsers.Photo;
using SyncLibrary.Parsers.Photo;
using SyncLibrary.Transfer.MediaOperate;
using SyncLibrary.Transfer.MediaTrans;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Recordings
{
    public class DeletePhotos : AbstractProcedure
    {
        private readonly PhotoDataAccess photoDataAccess;
        private readonly List<NewPhotoAlbum> albums;
        private readonly int albumKey;
        private readonly List<int> photoKeys;

        /// <summary>Deletes the albums with their photos.</summary>
        public DeletePhotos(IPod ipod, PhotoDataAccess photoDataAccess, List<NewPhotoAlbum> albums) : base(ipod)
        {
            this.photoDataAccess = photoDataAccess;
            this.albums = albums;
        }

        /// <summary>Deletes the photos (their keys) from the album.</summary>
        public DeletePhotos(IPod ipod, PhotoDataAccess photoDataAccess, int albumKey, List<int> photoKeys) : base(ipod)
        {
            this.photoDataAccess = photoDataAccess;
            this.albumKey = albumKey;
            this.photoKeys = photoKeys;
        }

        protected override bool UsesMediaDatabase
        {
            get { return false; }
        }

        protected internal override void Run()
        {
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            info.ReleaseData();
            if (albums != null)
            {
                info.IsDelAlbum = true;
                foreach (NewPhotoAlbum album in albums)
                {
                    info.AddRemovePhotos(photoDataAccess.GetPhotoInfoByAlbum(album).Select(p => p.Key).ToList(), album.Key);
                }
            }
            else
            {
                info.AlbumKey = albumKey;
                info.AddRemovePhotos(photoKeys, albumKey);
            }
            bool isSuccess = false;
            using (ManualResetEvent finished = new ManualResetEvent(false))
            {
                PhotoAirSync sync = new PhotoAirSync(ipod.iPhoneObject, SyncCtrType.Delete);
                sync.PhotoProgressValueEvent += percentage => OnStep((int)percentage, 100);
                sync.SyncFinishedEvent += success =>
                {
                    isSuccess = success;
                    finished.Set();
                };
                if (sync.PrepareData())
                {
                    sync.StartTransfer();
                    finished.WaitOne();
                }
                else
                {
                    LogMessager.WriteInfo("DeletePhotos: the photo library could not be prepared.");
                }
            }
            info.ReleaseData();
            if (!isSuccess)
            {
                OnError("MSG_TranResult_UnknownFailed");
            }
        }
    }
}
