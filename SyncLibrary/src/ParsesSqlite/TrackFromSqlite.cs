using SyncLibrary.DataTypes;
using SyncLibrary.Parsers.iTunesDB;

namespace SyncLibrary.ParsesSqlite
{
    /// <summary>
    /// A track row of an iTunes library database on the computer: where the file is (library path
    /// and location in it), its tags and play data.
    /// </summary>
    public class TrackFromSqlite
    {
        public string Path { get; set; }
        public string Location { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Comment { get; set; }
        public string Kind { get; set; }
        public uint Bitrate { get; set; }
        public uint SampleRate { get; set; }
        public uint Year { get; set; }
        public uint TrackNumber { get; set; }
        public uint TrackCount { get; set; }
        public uint DiscNumber { get; set; }
        public uint DiscCount { get; set; }
        public IPodTrackLength TrackLength { get; set; }
        public int PlayCountUser { get; set; }
        public int UserRating { get; set; }
        public IPodDateTime DatePlayed { get; set; }
        public MediaType Mediakind { get; set; }
    }
}
