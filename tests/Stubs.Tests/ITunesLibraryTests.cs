using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Stubs.Tests
{
    public class ITunesLibraryTests
    {
        private static string MakeLibrary(string header)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "iTunes Library.itl"), Encoding.ASCII.GetBytes(header + "\0\0\0\0"));
            string song = Path.Combine(dir, "a b.mp3");
            File.WriteAllText(song, "x");
            string url = "file://localhost/" + song.TrimStart('/').Replace(" ", "%20");
            File.WriteAllText(Path.Combine(dir, "iTunes Library.xml"),
                "<?xml version=\"1.0\"?><plist version=\"1.0\"><dict>" +
                "<key>Music Folder</key><string>file://localhost/music/</string>" +
                "<key>Tracks</key><dict>" +
                "<key>7</key><dict><key>Track ID</key><integer>7</integer><key>Name</key><string>Song</string>" +
                "<key>Total Time</key><integer>185000</integer><key>Size</key><integer>1234</integer>" +
                "<key>Location</key><string>" + url + "</string></dict>" +
                "<key>8</key><dict><key>Track ID</key><integer>8</integer><key>Name</key><string>Gone</string>" +
                "<key>Location</key><string>file://localhost/nowhere/x.mp3</string></dict>" +
                "</dict><key>Playlists</key><array>" +
                "<dict><key>Name</key><string>Library</string><key>Master</key><true/><key>Playlist ID</key><integer>1</integer>" +
                "<key>Playlist Items</key><array><dict><key>Track ID</key><integer>7</integer></dict><dict><key>Track ID</key><integer>8</integer></dict></array></dict>" +
                "<dict><key>Name</key><string>Music</string><key>Distinguished Kind</key><integer>4</integer><key>Playlist ID</key><integer>2</integer>" +
                "<key>Playlist Items</key><array><dict><key>Track ID</key><integer>7</integer></dict></array></dict>" +
                "</array></dict></plist>");
            return Path.Combine(dir, "iTunes Library.itl");
        }

        [Fact]
        public void ParsesTracksAndPlaylistsBesideTheLibraryFile()
        {
            ParseLibrary parser = new ParseLibrary();
            Library library = parser.parse(new FileInfo(MakeLibrary("hdfm")));

            Assert.False(parser.IsItlDamage);
            Assert.Equal(2, library.Tracks.Count);
            var song = library.Tracks.Single(t => t.Trackid == 7);
            Assert.Equal("Song", song.Name);
            Assert.Equal(1234, song.Size);
            Assert.Equal("3:05", song.MediaTime);
            Assert.True(song.IsExist);
            Assert.False(library.Tracks.Single(t => t.Trackid == 8).IsExist);
            Assert.Equal(new[] { "Library", "Music" }, song.Playlistlist.Select(p => p.Name));
            var music = library.Playlists.Single(p => p.Distinguishedkind == 4);
            Assert.Equal(new[] { 7 }, music.Items);
            Assert.True(library.Playlists.Single(p => p.Playlistid == 1).Master);
        }
    }
}
