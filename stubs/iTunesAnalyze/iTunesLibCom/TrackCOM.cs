// Stands in for iTunesAnalyze.iTunesLibCom of the absent iTunesAnalyze library: adds files and
// playlists to iTunes. iTunes is the host program: it is reached through its COM automation
// object ("iTunes.Application"), late bound, as on any Windows machine where iTunes is installed.
using iTunesAnalyze.iTunesLibCom.Model;
using System;
using System.Threading;

namespace iTunesAnalyze.iTunesLibCom.Model
{
    public enum iTunesLibState
    {
        Normal,
        NotInstalled
    }
}

namespace iTunesAnalyze.iTunesLibCom
{
    internal static class ITunesApp
    {
        /// <summary>Starts or attaches to iTunes; throws when it is not installed.</summary>
        public static dynamic Create()
        {
            Type type = Type.GetTypeFromProgID("iTunes.Application");
            if (type == null)
            {
                throw new InvalidOperationException("iTunes is not installed.");
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>Waits for an IITOperationStatus and tells whether it added any track.</summary>
        public static dynamic WaitTracks(dynamic status)
        {
            if (status == null)
            {
                return null;
            }
            while (status.InProgress)
            {
                Thread.Sleep(100);
            }
            dynamic tracks = status.Tracks;
            return tracks != null && tracks.Count > 0 ? tracks : null;
        }
    }

    public class TrackCOM
    {
        private readonly dynamic app;

        public iTunesLibState LibState { get; private set; }

        public TrackCOM()
        {
            app = ITunesApp.Create();
            LibState = iTunesLibState.Normal;
        }

        /// <summary>Adds a file to the library, then sets its album and artist when given.</summary>
        public bool AddFileToiTunesLib(string filePath, string album = null, string artist = null, int IsPodcast = 0)
        {
            dynamic tracks = ITunesApp.WaitTracks(app.LibraryPlaylist.AddFile(filePath));
            if (tracks == null)
            {
                return false;
            }
            dynamic track = tracks[1];
            if (!string.IsNullOrEmpty(album))
            {
                track.Album = album;
            }
            if (!string.IsNullOrEmpty(artist))
            {
                track.Artist = artist;
            }
            return true;
        }

        public void CloseiTunesApp()
        {
            app.Quit();
        }
    }

    public class PlaylistModel
    {
        public string Name { get; set; }
        internal dynamic ComPlaylist { get; set; }
    }

    public class PlaylistCOM
    {
        private readonly dynamic app;

        public PlaylistCOM()
        {
            app = ITunesApp.Create();
        }

        public bool CheckPlayListIsExist(string name)
        {
            return FindPlaylist(name) != null;
        }

        public PlaylistModel CreatePlayList(string name)
        {
            return new PlaylistModel { Name = name, ComPlaylist = app.CreatePlaylist(name) };
        }

        public PlaylistModel FindPlaylist(string name)
        {
            dynamic playlist = app.LibrarySource.Playlists.ItemByName(name);
            return playlist == null ? null : new PlaylistModel { Name = name, ComPlaylist = playlist };
        }

        public bool AddTrackToPlaylist(string filePath, PlaylistModel playlist)
        {
            return playlist?.ComPlaylist != null && ITunesApp.WaitTracks(playlist.ComPlaylist.AddFile(filePath)) != null;
        }
    }
}
