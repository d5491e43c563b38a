using System;
using SyncLibrary.Parsers.iTunesDB;

namespace SyncLibrary.Parsers.Photo
{
    /// <summary>
    /// A file of the computer prepared for import to the device: its tags, media kind, artwork
    /// and play data, read from the file before it is sent.
    /// </summary>
    public class NewTrack
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Comments { get; set; }
        public uint Year { get; set; }
        public uint TrackNumber { get; set; }
        public uint AlbumTrackCount { get; set; }
        public uint DiscNumber { get; set; }
        public uint TotalDiscCount { get; set; }
        public uint Length { get; set; }
        public uint Bitrate { get; set; }
        public int SampleRate { get; set; }
        public int Rating { get; set; }
        public int PlayCount { get; set; }
        public uint LastPlayedInt { get; set; }
        public int AlbumKey { get; set; }
        public long fileSize { get; set; }
        public DateTime CreateTime { get; set; }
        public bool? IsVideo { get; set; }
        public MediaType DBMediaType { get; set; }
        public byte[] AlbumArtData { get; set; }
        public string ArtworkFile { get; set; }
        /// <summary>True when the file is read from the device itself, not from the computer.</summary>
        public bool IsToDevice { get; set; }
        /// <summary>The photo's key in the photo library of the device it is read from.</summary>
        public int photoKey { get; set; }
    }
}
