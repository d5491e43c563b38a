using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using SyncLibrary.Parsers.Photo;
using SyncLibrary.Transfer.MediaTrans;
using Xunit;

namespace SyncLibrary.Tests
{
    public class AirSyncPlistTests
    {
        [Fact]
        public void APlaylistImportInsertsEachExistingFileAndAPlaylistOfThem()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string song = Path.Combine(folder, "song.mp3");
            File.WriteAllBytes(song, new byte[10]);
            // The pod is built without running its constructor, so no device is needed.
            // PrepareData must therefore work from the playlists alone.
            IPod pod = (IPod)FormatterServices.GetUninitializedObject(typeof(IPhonePod));
            var playlists = new Dictionary<string, List<NewTrack>>
            {
                { "Road", new List<NewTrack> { new NewTrack { FilePath = song, Title = "Song" }, new NewTrack { FilePath = Path.Combine(folder, "gone.mp3") } } },
            };
            AirSync sync = new AirSync(pod, SyncCtrType.Manual, SyncLibrary.CommonEnum.Nodes.Music, playlists);

            Assert.True(sync.PrepareData());
            var track = (Dictionary<string, object>)sync.SyncOperations[0];
            var playlist = (Dictionary<string, object>)sync.SyncOperations[1];
            Assert.Equal(2, sync.SyncOperations.Count);
            Assert.Equal("insert_track", track["operation"]);
            Assert.Equal("Song", ((Dictionary<string, object>)track["item"])["title"]);
            Assert.Equal("Road", ((Dictionary<string, object>)playlist["playlist"])["name"]);
            // The playlist entry refers to the inserted track by the same pid.
            Assert.Equal(track["pid"], ((Dictionary<string, object>)((List<object>)playlist["playlist_items"]).Single())["item_pid"]);

            File.Delete(song);
            // Once the only existing file is gone, there is nothing to sync and PrepareData
            // returns false.
            Assert.False(new AirSync(pod, SyncCtrType.Manual, SyncLibrary.CommonEnum.Nodes.Music, playlists).PrepareData());
            Directory.Delete(folder, true);
        }
    }
}
