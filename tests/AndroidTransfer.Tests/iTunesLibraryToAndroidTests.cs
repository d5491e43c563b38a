using System;
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate.Audio;
using AdHttpCommLibrary.Tests;
using AndroidTransfer.Utilities.iTunesUtiliti;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class iTunesLibraryToAndroidTests
    {
        [Fact]
        public void PresentTracksOfTheITunesLibraryGoToThePhone()
        {
            // The iTunes library lies in the user's music folder (under Mono: XDG_MUSIC_DIR).
            string music = Path.Combine(Path.GetTempPath(), "a2-music-" + Guid.NewGuid().ToString("N"));
            string itunes = Path.Combine(music, "iTunes");
            Directory.CreateDirectory(itunes);
            // The variable is process-wide. The old value is put back in finally.
            string saved = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", music);
            try
            {
                using (StandInPhone phone = new StandInPhone())
                {
                    File.WriteAllText(Path.Combine(itunes, "iTunes Library.itl"), "hdfm");
                    // gone.mp3 is listed and placed in the playlist but never written, so
                    // File.Exists drops it.
                    string[] names = { "a b.mp3", "c.mp3", "gone.mp3" };
                    File.WriteAllText(Path.Combine(music, names[0]), "a");
                    File.WriteAllText(Path.Combine(music, names[1]), "c");
                    // Spaces in Location are written as %20, so "a b.mp3" is only found if the URL
                    // is decoded.
                    string tracks = string.Concat(names.Select((n, i) => "<key>" + (i + 1) + "</key><dict><key>Track ID</key><integer>" + (i + 1)
                        + "</integer><key>Name</key><string>" + n + "</string><key>Location</key><string>file://localhost" + Path.Combine(music, n).Replace(" ", "%20") + "</string></dict>"));
                    File.WriteAllText(Path.Combine(itunes, "iTunes Library.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Tracks</key><dict>" + tracks
                        + "</dict><key>Playlists</key><array><dict><key>Name</key><string>Music</string><key>Distinguished Kind</key><integer>4</integer><key>Playlist Items</key><array>"
                        + "<dict><key>Track ID</key><integer>1</integer></dict><dict><key>Track ID</key><integer>2</integer></dict><dict><key>Track ID</key><integer>3</integer></dict></array></dict></array></dict></plist>");

                    CommoniTunes.getInstence().LoadiTunesLib(true);
                    // As the library page selects tracks (GetSelectItem): those whose Location is a file here.
                    var selected = CommoniTunes.getInstence().Library.Tracks.Select(t => t.Location).Where(File.Exists).ToList();
                    Assert.Equal("0000", new HttpAudio(phone.Address).Import(selected));

                    // Sorted, the phone's names equal the first two: "a b.mp3" sorts before
                    // "c.mp3".
                    Assert.Equal(names.Take(2), Directory.GetFiles(phone.Server.Storage.Resolve("/Music")).Select(Path.GetFileName).OrderBy(n => n));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", saved);
                try { Directory.Delete(music, true); } catch (IOException) { }
            }
        }
    }
}
