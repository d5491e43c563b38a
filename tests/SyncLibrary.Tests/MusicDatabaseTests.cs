using System;
using System.IO;
using System.Linq;
using SyncLibrary.Parsers.ITunesDBLib;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.PlayCounts;
using SyncLibrary.Transfer.Util;
using Xunit;

namespace SyncLibrary.Tests
{
    public class MusicDatabaseTests
    {
        /// <summary>
        /// The playlist lists 11 before 10, so the order check shows that playlist order follows
        /// the items rather than the track list.
        /// </summary>
        static string CDBWithTwoTracks(string folder)
        {
            return MediaDatabaseFiles.WriteCDB(folder,
                new[] { MediaDatabaseFiles.Track(10, 1001, "First Song", "Artist A", 3), MediaDatabaseFiles.Track(11, 1002, "Second Song", "Artist B", 0) },
                new[] { MediaDatabaseFiles.Playlist(555, "Road", 11, 10) });
        }

        [Fact]
        public void ParseReadsTracksAndPlaylistsOfACompressedCDB()
        {
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(CDBWithTwoTracks(MediaDatabaseFiles.NewFolder()));

            Assert.False(db.DataBaseDamage);
            Assert.Equal(2, db.TracksList.Count);
            Track first = db.TracksList.FindByDBId(1001);
            Assert.Equal("First Song", first.Title);
            Assert.Equal("Artist A", first.Artist);
            Assert.Equal(3, first.PlayCount);
            Assert.Equal(215000u, first.Length.MilliSeconds);
            Assert.Equal(MediaType.Audio, first.MediaType);
            Playlist road = db.PlaylistsList.GetPlaylistById(555);
            Assert.Equal("Road", road.Name);
            Assert.Equal(new long[] { 1002, 1001 }, road.Tracks.Select(t => t.DBId));
        }

        [Fact]
        public void SaveWritesChangesThatParseBackAndKeepsOtherSections()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(CDBWithTwoTracks(folder));
            db.TracksList.FindByDBId(1002).Title = "Renamed";
            Playlist added = db.PlaylistsList.Add(777, "Added");
            added.AddTrack(db.TracksList.FindByDBId(1002));
            // This empties a playlist that already exists while keeping the playlist, so the
            // reparsed file must still find 555 with no tracks.
            db.PlaylistsList.GetPlaylistById(555).RemoveAllItems();
            string saved = Path.Combine(folder, "saved");
            db.Save(saved);

            MusicDatabase again = new MusicDatabase(null);
            again.Parse(saved);
            Assert.False(again.DataBaseDamage);
            Assert.Equal("Renamed", again.TracksList.FindByDBId(1002).Title);
            Assert.Equal("Artist B", again.TracksList.FindByDBId(1002).Artist);
            Assert.Empty(again.PlaylistsList.GetPlaylistById(555).Tracks);
            Assert.Equal(1002, again.PlaylistsList.GetPlaylistByName("Added").Tracks.Single().DBId);
            // The compressed body and the section the parser does not read survive the round trip.
            byte[] data = File.ReadAllBytes(saved);
            // 0x78 is the first byte of a zlib stream. Finding it right after the 0xF4-byte header
            // shows the saved body is still compressed.
            Assert.Equal(0x78, data[0xF4]);
            Assert.Equal(3, BitConverter.ToInt32(data, 0x14));
        }

        [Fact]
        public void AnUnreadableDatabaseIsMarkedDamagedAndRefusesWrites()
        {
            string path = Path.Combine(MediaDatabaseFiles.NewFolder(), "iTunesCDB");
            byte[] data = new byte[0x100];
            // Only the id and header size are set. The body is a lone 0x78 followed by zeros,
            // which cannot be inflated.
            Array.Copy(new byte[] { (byte)'m', (byte)'h', (byte)'b', (byte)'d', 0xF4, 0, 0, 0 }, data, 8);
            data[0xF4] = 0x78;
            File.WriteAllBytes(path, data);
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(path);

            Assert.True(db.DataBaseDamage);
            Assert.Throws<System.Data.ReadOnlyException>(() => db.AssertIsWritable());
        }

        [Fact]
        public void TheShippedEmptyCDBHoldsOnlyTheMasterPlaylist()
        {
            string path = UtilTools.InitResourceiTunesCDB(MediaDatabaseFiles.NewFolder());
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(path);

            Assert.False(db.DataBaseDamage);
            Assert.Equal(0, db.TracksList.Count);
            Assert.True(db.PlaylistsList.BindingList.Single().IsMaster);
        }

        [Fact]
        public void PlayCountsAddPlaysKeepTheLaterDateAndTheRatingOnlyWhenGiven()
        {
            string folder = MediaDatabaseFiles.NewFolder();
            MusicDatabase db = new MusicDatabase(null);
            db.Parse(CDBWithTwoTracks(folder));
            // The first track already has 3 plays, so merging 2 more should give 5.
            uint lastPlayed = Parsers.Helpers.GetTimeStampFromDate(new DateTime(2020, 5, 1, 12, 0, 0));
            // The second record has no plays and a rating of -1. It must leave the play count and
            // rating at 0 and must not add a date.
            Header header = Header.Read(MediaDatabaseFiles.WritePlayCounts(folder, (2, lastPlayed, 80), (0, 0, -1)));

            new PlayCounts(db, header).MergeChanges();

            Track first = db.TracksList.FindByDBId(1001);
            Assert.Equal(5, first.PlayCount);
            Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0), first.DateLastPlayed.DateTime);
            Assert.Equal(80, first.Rating.Ratingnum);
            Track second = db.TracksList.FindByDBId(1002);
            Assert.Equal(0, second.PlayCount);
            Assert.Equal(0, second.Rating.Ratingnum);
        }
    }
}
