using System.IO;
using System.Linq;
using SyncLibrary.Parsers.iTunesDB;
using Xunit;

namespace SyncLibrary.Tests
{
    public class MediaLibraryArtworkTests
    {
        [Fact]
        public void ArtworkPathsComeFromTheTokenOfTheTrackOrOfItsStoreItem()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            string mediaDb = Path.Combine(folder, "MediaLibrary.sqlitedb");
            // Track 1001 owns token t1 directly through entity_pid. Track 1002 is reached only
            // through item_store, whose item_pid 42 owns t2. Track 1003 has no token, so it gets
            // no artwork.
            DeviceStandIn.Execute(mediaDb, @"
                CREATE TABLE item_store (item_pid INTEGER, sync_id INTEGER);
                CREATE TABLE artwork_token (artwork_token TEXT, entity_pid INTEGER);
                CREATE TABLE artwork (artwork_token TEXT, relative_path TEXT);
                INSERT INTO item_store VALUES (42, 1002);
                INSERT INTO artwork_token VALUES ('t1', 1001), ('t2', 42);
                INSERT INTO artwork VALUES ('t1', 'a1/first.jpeg'), ('t2', 'b2/second.jpeg');");
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(MediaDatabaseFiles.WriteCDB(folder,
                new[] { MediaDatabaseFiles.Track(10, 1001, "One", "A", 0), MediaDatabaseFiles.Track(11, 1002, "Two", "B", 0), MediaDatabaseFiles.Track(12, 1003, "Three", "C", 0) },
                new byte[0][]));
            // The path goes on a shared instance, which the helper created next reads.
            LoadMediaLibrary.Instence().MediaDBPath = mediaDb;

            MediaLibraryDBHelper helper = new MediaLibraryDBHelper(DeviceStandIn.Disconnected("9.3"));
            Assert.True(helper.OpenDataBase());
            helper.ReadiOS9ArtworkItems(db.TracksList.FindAll(t => true));
            helper.CloseDB();

            // The expected path is relative_path joined onto the device's Originals folder.
            string originals = "/iTunes_Control/iTunes/Artwork/Originals";
            Assert.Equal(Path.Combine(originals, "a1/first.jpeg"), db.TracksList.FindByDBId(1001).ArtworkList.Single().FilePath);
            Assert.Equal(Path.Combine(originals, "b2/second.jpeg"), db.TracksList.FindByDBId(1002).ArtworkList.Single().FilePath);
            Assert.Empty(db.TracksList.FindByDBId(1003).ArtworkList);
        }
    }
}
