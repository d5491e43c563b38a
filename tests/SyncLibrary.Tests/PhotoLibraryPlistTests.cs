using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SyncLibrary.Transfer.Util.Photo;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using SyncLibrary.Parsers.Photo;
using ToolsHelper.Plist;
using Xunit;

namespace SyncLibrary.Tests
{
    public class PhotoLibraryPlistTests
    {
        private const string PhotosSchema = @"
                CREATE TABLE Z_METADATA (Z_VERSION INTEGER, Z_UUID TEXT);
                INSERT INTO Z_METADATA VALUES (1, 'LIBRARY-UUID-1');
                CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER, Z_NAME TEXT);
                CREATE TABLE ZGENERICALBUM (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, ZKIND INTEGER, ZTITLE TEXT, ZUUID TEXT);
                CREATE TABLE ZADDITIONALASSETATTRIBUTES (Z_PK INTEGER PRIMARY KEY, ZORIGINALFILENAME TEXT);
                CREATE TABLE ZGENERICASSET (Z_PK INTEGER PRIMARY KEY, ZUUID TEXT, ZDATECREATED REAL, ZMODIFICATIONDATE REAL,
                    ZFILENAME TEXT, ZDIRECTORY TEXT, ZSAVEDASSETTYPE INTEGER, ZADDITIONALATTRIBUTES INTEGER);";

        [Fact]
        public void TwoQueuedPhotosBecomeAssetsOfANewAlbumInPhotoLibraryPlist()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            string photosDb = Path.Combine(folder, "Photos.sqlite");
            DeviceStandIn.Execute(photosDb, PhotosSchema);
            DateTime taken = new DateTime(2021, 3, 4, 10, 0, 0);
            PhotoOperateInfo queue = PhotoOperateInfo.getInstence();
            queue.ReleaseData();
            queue.AddSyncPhotos(-1000, "Holiday", new PhotoModel { PhotoPath = Path.Combine(folder, "beach.jpg"), CreateDateTime = taken });
            queue.AddSyncPhotos(-1000, "Holiday", new PhotoModel { PhotoPath = Path.Combine(folder, "hill.jpg"), CreateDateTime = taken });

            SyncPhotoPlistBuilder builder = new SyncPhotoPlistBuilder(DeviceStandIn.Disconnected("9.3", new Dictionary<string, string> { { "TimeZoneOffsetFromUTC", "3600" } }), true);
            builder.PhotoDBPath = photosDb;
            string plistPath = Path.Combine(folder, "PhotoLibrary.plist");
            Assert.True(builder.CreatePlistHeadAndContent(plistPath));

            Dictionary<string, object> root = (Dictionary<string, object>)PListReadWrite.readPlist(plistPath);
            Assert.Equal("Folder", root["libraryKind"]);
            Assert.Equal("LIBRARY-UUID-1", root["libraryUUID"]);
            List<Dictionary<string, object>> updates = ((List<object>)root["updates"]).Cast<Dictionary<string, object>>().ToList();
            List<Dictionary<string, object>> assets = updates.Where(u => (string)u["itemType"] == "Asset").ToList();
            Assert.Equal(new[] { "hill.jpg", "beach.jpg" }, assets.Select(a => (string)a["originalFileName"]));
            Dictionary<string, object> album = updates.Single(u => (string)u["itemType"] == "Album");
            Assert.Equal("Holiday", album["albumName"]);
            Assert.False(album.ContainsKey("albumKey"));
            List<object> albumAssets = (List<object>)album["assetUUIDs"];
            Assert.Equal(assets.Select(a => a["uuid"]).Reverse(), albumAssets);
            // Each queued photo learns the asset id the device will ask for.
            Assert.Equal(albumAssets, queue.SyncPhotoList.Single().PhotoLists.Select(p => (object)p.AssetId));
            queue.ReleaseData();
        }

        [Fact]
        public void EachQueuedPhotoGoesOnlyIntoTheExistingAlbumItWasQueuedFor()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            string photosDb = Path.Combine(folder, "Photos.sqlite");
            DeviceStandIn.Execute(photosDb, PhotosSchema + @"
                CREATE TABLE Z_16ASSETS (Z_16ALBUMS INTEGER, Z_23ASSETS INTEGER);
                INSERT INTO ZGENERICALBUM VALUES (7, 1, 1550, 'Beach', 'ALBUM-7'), (8, 1, 1550, 'Hills', 'ALBUM-8');");
            PhotoOperateInfo queue = PhotoOperateInfo.getInstence();
            queue.ReleaseData();
            queue.AddSyncPhotos(7, "Beach", new PhotoModel { PhotoPath = Path.Combine(folder, "beach.jpg") });
            queue.AddSyncPhotos(8, "Hills", new PhotoModel { PhotoPath = Path.Combine(folder, "hill.jpg") });

            SyncPhotoPlistBuilder builder = new SyncPhotoPlistBuilder(DeviceStandIn.Disconnected("9.3", new Dictionary<string, string> { { "TimeZoneOffsetFromUTC", "0" } }), true);
            builder.PhotoDBPath = photosDb;
            string plistPath = Path.Combine(folder, "PhotoLibrary.plist");
            Assert.True(builder.CreatePlistHeadAndContent(plistPath));

            List<object> updates = (List<object>)((Dictionary<string, object>)PListReadWrite.readPlist(plistPath))["updates"];
            foreach (PhotoSyncModel group in queue.SyncPhotoList)
            {
                Dictionary<string, object> album = updates.Cast<Dictionary<string, object>>().Single(u => (string)u["itemType"] == "Album" && (string)u["albumName"] == group.AlbumName);
                Assert.Equal(group.PhotoLists.Select(p => (object)p.AssetId), (List<object>)album["assetUUIDs"]);
            }
            queue.ReleaseData();
        }

        [Fact]
        public void DeleteModeLeavesTheRemovedPhotoOutOfTheLibraryItSends()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            string photosDb = Path.Combine(folder, "Photos.sqlite");
            DeviceStandIn.Execute(photosDb, PhotosSchema + @"
                INSERT INTO ZGENERICALBUM VALUES (7, 1, 1552, 'Synced', 'ALBUM-UUID');
                INSERT INTO ZGENERICASSET VALUES (1, 'PHOTO-UUID-1', 1, 1, 'IMG_0001.JPG', 'PhotoData/Sync/100SYNCD', 256, NULL);
                INSERT INTO ZGENERICASSET VALUES (2, 'PHOTO-UUID-2', 2, 2, 'IMG_0002.JPG', 'PhotoData/Sync/100SYNCD', 256, NULL);");
            PhotoOperateInfo queue = PhotoOperateInfo.getInstence();
            queue.ReleaseData();
            queue.AddRemovePhotos(1, 7);

            SyncPhotoPlistBuilder builder = new SyncPhotoPlistBuilder(DeviceStandIn.Disconnected("9.3", new Dictionary<string, string> { { "TimeZoneOffsetFromUTC", "3600" } }), false);
            builder.PhotoDBPath = photosDb;
            builder.CreatePlistHeadAndContent(Path.Combine(folder, "PhotoLibrary.plist"));

            Assert.Equal(new[] { "PHOTO-UUID-2" }, builder.LibraryDictionary.Keys);
            queue.ReleaseData();
        }

        [Fact]
        public void AnOldDeviceReadsTheSourcePhotoToBuildItsThumbnails()
        {
            string photo = Path.Combine(MediaDatabaseFiles.NewFolder(), "beach.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            PhotoUsuallyAirlock airlock = new PhotoUsuallyAirlock(DeviceStandIn.Disconnected("6.1"), (SyncLibrary.Transfer.MediaTrans.AirSync)null);
            airlock.UpdateSyncPhotoItem(new PhotoModel { PhotoPath = photo }, "1a2b");
            Assert.True(airlock.isFullCreate);

            // CreateSyncImage decodes these bytes before it opens the device file; the decoding
            // itself needs WPF imaging, which Mono lacks, so only the read is checked.
            BindingFlags inside = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(PhotoUsuallyAirlock).GetMethod("ReadOriginalImageData", inside).Invoke(airlock, null);
            Assert.Equal(File.ReadAllBytes(photo), (byte[])typeof(PhotoUsuallyAirlock).GetField("imgByte", inside).GetValue(airlock));
        }
    }
}
