// Stands in for iTunesAnalyze.Util of the absent iTunesAnalyze library: the parsed library and
// where iTunes keeps its library file and media folder.
using iTunesAnalyze.Entity;
using System;
using System.Collections.Generic;
using System.IO;

namespace iTunesAnalyze.Util
{
    public class Library
    {
        public List<Track> Tracks { get; set; } = new List<Track>();
        public List<Playlist> Playlists { get; set; } = new List<Playlist>();
        /// <summary>"Music Folder" of the library, as a local path.</summary>
        public string MusicFolder { get; set; }
    }

    public static class UtilTool
    {
        /// <summary>The iTunes folder, Music\iTunes.</summary>
        public static string GetiTunesFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
        }

        public static string GetiTunesLibraryItlFilePath()
        {
            return Path.Combine(GetiTunesFolder(), "iTunes Library.itl");
        }

        /// <summary>The library's media folder, or iTunes Media beside the library file.</summary>
        public static string GetiTunesMediaFolder()
        {
            FileInfo itl = new FileInfo(GetiTunesLibraryItlFilePath());
            if (itl.Exists)
            {
                Library library = new LibraryAnalyze.ParseLibrary().parse(itl);
                if (library != null && !string.IsNullOrEmpty(library.MusicFolder))
                {
                    return library.MusicFolder;
                }
            }
            return Path.Combine(GetiTunesFolder(), "iTunes Media");
        }

        /// <summary>file://localhost/C:/Music/a%20b.mp3 to C:\Music\a b.mp3.</summary>
        public static string UrlToLocalPath(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            string path = url;
            foreach (string prefix in new[] { "file://localhost/", "file:///" })
            {
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(prefix.Length);
                    break;
                }
            }
            path = Uri.UnescapeDataString(path);
            if (!(path.Length > 1 && path[1] == ':'))
            {
                path = "/" + path;
            }
            return path.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
