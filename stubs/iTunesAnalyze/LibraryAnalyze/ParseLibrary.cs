// Stands in for iTunesAnalyze.LibraryAnalyze.ParseLibrary of the absent iTunesAnalyze library:
// reads the iTunes library. The .itl file is checked for its "hdfm" header (IsItlDamage when it
// lacks it); the tracks and playlists are read from the XML library iTunes writes beside it
// ("iTunes Library.xml" or "iTunes Music Library.xml", a property list, read with ToolsHelper's
// PListReadWrite).
using iTunesAnalyze.Entity;
using iTunesAnalyze.Model;
using iTunesAnalyze.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ToolsHelper.Plist;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class ParseLibrary
    {
        public bool IsItlDamage { get; private set; }

        private static readonly string[] XmlNames = { "iTunes Library.xml", "iTunes Music Library.xml" };

        /// <summary>The library beside the .itl file, or null when there is no XML library to read.</summary>
        public Library parse(FileInfo itlFile)
        {
            IsItlDamage = !Hdfm.IsLibraryFile(itlFile.FullName);
            string xmlPath = XmlNames.Select(n => Path.Combine(itlFile.DirectoryName, n)).FirstOrDefault(File.Exists);
            if (xmlPath == null)
            {
                return null;
            }
            Dictionary<string, object> plist = (Dictionary<string, object>)PListReadWrite.readPlist(xmlPath);
            Library library = new Library();
            object folder;
            if (plist.TryGetValue("Music Folder", out folder))
            {
                library.MusicFolder = UtilTool.UrlToLocalPath((string)folder);
            }
            object tracks;
            if (plist.TryGetValue("Tracks", out tracks))
            {
                foreach (Dictionary<string, object> item in ((Dictionary<string, object>)tracks).Values)
                {
                    Track track = Fill(new Track(), item);
                    object playDate;
                    if (item.TryGetValue("Play Date", out playDate))
                    {
                        track.Lastplaydate = (int)Convert.ToInt64(playDate);
                    }
                    track.Location = track.Localurl = UtilTool.UrlToLocalPath(track.Location);
                    library.Tracks.Add(track);
                }
            }
            object playlists;
            if (plist.TryGetValue("Playlists", out playlists))
            {
                Dictionary<int, Track> byId = library.Tracks.GroupBy(t => t.Trackid).ToDictionary(g => g.Key, g => g.First());
                foreach (Dictionary<string, object> item in (List<object>)playlists)
                {
                    Playlist playlist = Fill(new Playlist(), item);
                    object items;
                    if (item.TryGetValue("Playlist Items", out items))
                    {
                        foreach (Dictionary<string, object> entry in (List<object>)items)
                        {
                            int id = (int)Convert.ToInt64(entry["Track ID"]);
                            playlist.Items.Add(id);
                            Track track;
                            if (byId.TryGetValue(id, out track))
                            {
                                track.Playlistlist.Add(playlist);
                            }
                        }
                    }
                    library.Playlists.Add(playlist);
                }
            }
            return library;
        }

        /// <summary>Sets each writable property whose name is a key without its spaces (case aside).</summary>
        private static T Fill<T>(T target, Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> pair in values)
            {
                PropertyInfo property = typeof(T).GetProperty(pair.Key.Replace(" ", ""), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite || pair.Value is List<object> || pair.Value is Dictionary<string, object>)
                {
                    continue;
                }
                Type type = property.PropertyType;
                property.SetValue(target, type == typeof(string) ? Convert.ToString(pair.Value) : Convert.ChangeType(pair.Value, type));
            }
            return target;
        }
    }
}
