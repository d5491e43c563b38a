// Stands in for iTunesAnalyze.Entity of the absent iTunesAnalyze library: a track and a playlist of
// the iTunes library. The property names are the library's keys without spaces ("Track ID" is
// Trackid, "Distinguished Kind" is Distinguishedkind); the parser fills them by that rule.
using System;
using System.Collections.Generic;
using System.IO;

namespace iTunesAnalyze.Entity
{
    public class Track
    {
        public int Trackid { get; set; }
        public string Name { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string Kind { get; set; }
        public int Size { get; set; }
        public long Totaltime { get; set; }
        public string Datemodified { get; set; }
        public string Dateadded { get; set; }
        public int Bitrate { get; set; }
        public int Playcount { get; set; }
        /// <summary>"Play Date": seconds since 1904.</summary>
        public int Lastplaydate { get; set; }
        public int Rating { get; set; }
        public string Persistentid { get; set; }
        public string Tracktype { get; set; }
        /// <summary>The file's local path (the library keeps it as a file://localhost/... URL).</summary>
        public string Location { get; set; }
        public int Filefoldercount { get; set; }
        public int Libraryfoldercount { get; set; }
        public string Ituneskeywords { get; set; }
        public string Itunessubtitle { get; set; }
        public string Summary { get; set; }
        public bool Hasvideo { get; set; }
        public string AppKey { get; set; }
        /// <summary>The file's local path, as Location.</summary>
        public string Localurl { get; set; }
        /// <summary>The playlists that hold this track.</summary>
        public List<Playlist> Playlistlist { get; set; } = new List<Playlist>();

        public bool IsExist { get { return !string.IsNullOrEmpty(Localurl) && File.Exists(Localurl); } }
        public bool VideoImg { get { return Hasvideo; } }
        public bool IsBooks { get { return Kind != null && Kind.IndexOf("book", StringComparison.OrdinalIgnoreCase) >= 0; } }
        /// <summary>Totaltime (ms) as m:ss, or h:mm:ss from an hour up.</summary>
        public string MediaTime
        {
            get
            {
                TimeSpan time = TimeSpan.FromMilliseconds(Totaltime);
                return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : ((int)time.TotalMinutes) + time.ToString(@"\:ss");
            }
        }
    }

    public class Playlist
    {
        public int Playlistid { get; set; }
        public string Playlistpersistentid { get; set; }
        public string Name { get; set; }
        public bool Master { get; set; }
        public bool Visible { get; set; } = true;
        public int Distinguishedkind { get; set; }
        public string Music { get; set; }
        public bool Tvshows { get; set; }
        /// <summary>The Track IDs of "Playlist Items", in order.</summary>
        public List<int> Items { get; set; } = new List<int>();
    }
}
