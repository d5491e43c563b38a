using CalrivioLib.Parsers.Photo;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace Stubs.Tests
{
    public class PhotoDataAccessTests
    {
        [Fact]
        public void AlbumsAndSmartAlbumsHoldTheAssetsOfTheDatabase()
        {
            string db = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sqlite");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                new SQLiteCommand(
                    "CREATE TABLE ZASSET (Z_PK INTEGER PRIMARY KEY, ZDIRECTORY TEXT, ZFILENAME TEXT, ZDATECREATED REAL, ZKIND INTEGER, ZKINDSUBTYPE INTEGER, ZFAVORITE INTEGER, ZWIDTH INTEGER, ZHEIGHT INTEGER, ZLATITUDE REAL, ZAVALANCHEUUID TEXT, ZHASADJUSTMENTS INTEGER, ZTRASHEDSTATE INTEGER);" +
                    "CREATE TABLE ZADDITIONALASSETATTRIBUTES (Z_PK INTEGER PRIMARY KEY, ZASSET INTEGER, ZORIGINALFILESIZE INTEGER);" +
                    "CREATE TABLE ZGENERICALBUM (Z_PK INTEGER PRIMARY KEY, ZTITLE TEXT, ZKIND INTEGER, ZTRASHEDSTATE INTEGER);" +
                    "CREATE TABLE Z_28ASSETS (Z_28ALBUMS INTEGER, Z_3ASSETS INTEGER);" +
                    "INSERT INTO ZASSET VALUES (1, 'DCIM/100APPLE', 'IMG_0001.HEIC', 600000000, 0, 2, 1, 4032, 3024, 59.9, NULL, 1, 0);" +
                    "INSERT INTO ZASSET VALUES (2, 'DCIM/100APPLE', 'IMG_0002.MOV', 600000100, 1, 101, 0, 1920, 1080, -180, NULL, 0, 0);" +
                    "INSERT INTO ZASSET VALUES (3, 'DCIM/100APPLE', 'IMG_0003.JPG', 600000200, 0, 0, 0, 10, 10, -180, 'B1', 0, 0);" +
                    "INSERT INTO ZASSET VALUES (4, 'DCIM/100APPLE', 'IMG_0004.JPG', 600000300, 0, 0, 0, 10, 10, -180, 'B1', 0, 0);" +
                    "INSERT INTO ZASSET VALUES (5, 'DCIM/100APPLE', 'IMG_0005.JPG', 600000400, 0, 0, 0, 10, 10, -180, NULL, 0, 1);" +
                    "INSERT INTO ZADDITIONALASSETATTRIBUTES VALUES (1, 1, 2048);" +
                    "INSERT INTO ZGENERICALBUM VALUES (10, 'Trip', 2, 0), (11, 'Smart', 1000000201, 0);" +
                    "INSERT INTO Z_28ASSETS VALUES (10, 2), (10, 5), (11, 1);", connection).ExecuteNonQuery();
            }

            PhotoDataAccess access = new PhotoDataAccess(null, db);
            NewPhotoAlbum all = access.PhotoAlbumList.Single(a => a.AlbumType == AlbumTypeEnum.ALLPHOTOS);
            NewPhotoAlbum trip = access.PhotoAlbumList.Single(a => a.AlbumType == AlbumTypeEnum.UserAlbum);
            NewPhoto live = access.GetPhotoInfoByAlbum(all).Single(p => p.Key == 1);

            Assert.Equal(4, access.GetPhotoInfoByAlbumCount(all));
            Assert.Equal("Trip", trip.Title);
            Assert.Equal(new[] { "IMG_0002.MOV" }, access.GetPhotoInfoByAlbum(trip).Select(p => p.FileName));
            Assert.Equal("/DCIM/100APPLE/IMG_0001.HEIC", live.FilePath);
            Assert.Equal(PhotoTypeEnum.LivePhoto, live.PhotoType);
            Assert.Equal(2048, live.FileSize);
            Assert.Single(live.AdjustmentsList);
            Assert.Equal(new[] { 1 }, access.GetPhotoInfoByAlbum(access.PhotoAlbumList.Single(a => a.CustomerType == CustomerTypeEnum.FAVORITE)).Select(p => p.Key));
            Assert.Equal(new[] { 1 }, access.GetPhotoInfoByAlbum(access.PhotoAlbumList.Single(a => a.CustomerType == CustomerTypeEnum.LOCATION)).Select(p => p.Key));
            Assert.Equal(PhotoTypeEnum.SlowMovie, access.GetPhotoInfoByAlbum(access.PhotoAlbumList.Single(a => a.CustomerType == CustomerTypeEnum.SLO_MO)).Single().PhotoType);
            NewPhotoAlbum burst = access.GetPhotoBurstsAlbums().Single();
            Assert.Equal(2, access.GetPhotoBurstsAlbumCount(burst));
        }
    }
}
