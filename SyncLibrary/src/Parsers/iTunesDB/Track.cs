/*
 * Represents one track of the media database, and also serves the purchase, recording and book
 * code as a plain record. Read copies the raw header, lifts the known fields out of it, and sorts
 * the string children into _strings or raw bytes. Write puts the fields back at the same header
 * offsets and rebuilds the children, so bytes this class does not know survive a round trip. The
 * artwork helpers read files from the device through its connection and store either the bytes or
 * an image on the track.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IPhoneConnector;
using SyncLibrary.DataTypes;
using SyncLibrary.Entity;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// One track (mhit section) of the device media database. The header is kept as read and the
    /// known fields are written back in place; string children (mhod) that are not known are kept
    /// byte for byte.
    /// </summary>
    public class Track
    {
        private byte[] _header;
        /// <summary>
        /// Children that are not known strings, kept raw and written back after the strings.
        /// </summary>
        private List<byte[]> _otherChildren = new List<byte[]>();
        /// <summary>
        /// Keyed by string child type. The typed properties read and write it, and a missing key
        /// reads as an empty string.
        /// </summary>
        private Dictionary<int, string> _strings = new Dictionary<int, string>();
        private List<ArtworkEntity> _artworkList = new List<ArtworkEntity>();

        /// <summary>
        /// The string children this class reads and writes; any other child is kept as it is.
        /// </summary>
        private static readonly int[] StringTypes = { 1, 2, 3, 4, 5, 8, 12, 22 };

        public Track()
        {
            // A new track gets a blank header of full size, so every field offset that Write uses
            // fits.
            _header = new byte[0x184];
        }

        /// <summary>
        /// Id links playlist items to this track. DBId is the 64-bit id stored at 0x70; on-the-go
        /// playlists match against it, and recordings set it from Z_PK.
        /// </summary>
        public uint Id { get; set; }
        public long DBId { get; set; }
        public MediaType MediaType { get; set; }
        public IPodRating Rating { get; set; }
        public IPodTrackSize _fileSize = new IPodTrackSize(0);
        public IPodTrackSize FileSize { get { return _fileSize; } set { _fileSize = value; } }
        public IPodTrackLength Length { get; set; }
        public uint TrackNumber { get; set; }
        public uint AlbumTrackCount { get; set; }
        public uint Year { get; set; }
        public uint Bitrate { get; set; }
        public uint SampleRate { get; set; }
        public int PlayCount { get; set; }
        public uint DiscNumber { get; set; }
        public uint TotalDiscCount { get; set; }
        public IPodDateTime DateLastPlayed { get; set; }
        public IPodDateTime DateAdded { get; set; }
        public uint Artworkcacheid { get; set; }

        public string Title { get { return GetString(1); } set { _strings[1] = value; } }
        public string FilePath { get { return GetString(2); } set { _strings[2] = value; } }
        public string Album { get { return GetString(3); } set { _strings[3] = value; } }
        public string Artist { get { return GetString(4); } set { _strings[4] = value; } }
        public string Genre { get { return GetString(5); } set { _strings[5] = value; } }
        public string Comment { get { return GetString(8); } set { _strings[8] = value; } }
        public string Composer { get { return GetString(12); } set { _strings[12] = value; } }
        public string AlbumArtist { get { return GetString(22); } set { _strings[22] = value; } }

        /// <summary>False once the track's file is found missing on the device.</summary>
        public bool FileIsExist { get; set; } = true;
        /// <summary>Bought on the device (listed in its purchases) rather than synced.</summary>
        public bool IsPurchaseFile { get; set; }
        /// <summary>The id the device's plists name the item by (books, ringtones).</summary>
        public string PersistentID { get; set; }
        public string GUID { get; set; }
        /// <summary>A book's size: its file, or all the files of its folder (epub).</summary>
        public long BookSize { get; set; }
        /// <summary>A book's kind as its plist gives it (e.g. "epub", "pdf").</summary>
        public string FileType { get; set; }
        /// <summary>The cover read by GetIosMediaAlbumArtwork or GetIOSMediaPurchaseArtwork.</summary>
        public byte[] ArtworkByteData { get; set; }
        /// <summary>The cover read by GetPodMediaAlbumArtwork.</summary>
        public System.Drawing.Bitmap ArtworkBitmap { get; set; }

        /// <summary>Reads the cover (an ArtworkList file: Small to Large by their order, PNG the largest) into ArtworkByteData.</summary>
        public void GetIosMediaAlbumArtwork(IPod ipod, ArtworkFormat format)
        {
            ArtworkByteData = ReadArtwork(ipod.iPhoneObject, format);
        }

        /// <summary>Reads the cover of a device whose media library is loaded (LoadMediaLibrary) into ArtworkBitmap.</summary>
        public void GetPodMediaAlbumArtwork(ArtworkFormat format)
        {
            // Uses the library's own device connection, so the image is null when no device is
            // loaded.
            byte[] data = ReadArtwork(LoadMediaLibrary.Instence().Iphone, format);
            ArtworkBitmap = data == null ? null : new System.Drawing.Bitmap(new MemoryStream(data));
        }

        /// <summary>Reads the cover a bought file holds (its MP4 "covr" atom) into ArtworkByteData.</summary>
        public void GetIOSMediaPurchaseArtwork(IPod ipod)
        {
            ArtworkByteData = null;
            byte[] file = ReadDeviceFile(ipod.iPhoneObject, AvailablePath);
            // Only the first "covr" bytes found in the whole file are used.
            int covr = file == null ? -1 : IndexOf(file, Encoding.ASCII.GetBytes("covr"));
            // covr holds a "data" atom: size (4), "data" (4), type (4), locale (4), then the image.
            if (covr >= 0 && covr + 20 <= file.Length)
            {
                // The data atom's size is big-endian. For example, 5016 gives 5016 − 16 = 5000
                // image bytes, capped to what the file holds after covr + 20.
                int size = (file[covr + 4] << 24) | (file[covr + 5] << 16) | (file[covr + 6] << 8) | file[covr + 7];
                int length = Math.Min(size - 16, file.Length - covr - 20);
                // ArtworkByteData stays null when no atom is found or its size leaves no bytes.
                if (length > 0)
                {
                    ArtworkByteData = new byte[length];
                    Array.Copy(file, covr + 20, ArtworkByteData, 0, length);
                }
            }
        }

        private byte[] ReadArtwork(IPhone iphone, ArtworkFormat format)
        {
            if (iphone == null || _artworkList.Count == 0)
            {
                return null;
            }
            // The format's value picks the entry, capped at the last one: with two entries, any
            // value of 1 or more picks index 1.
            ArtworkEntity artwork = _artworkList[Math.Min((int)format, _artworkList.Count - 1)];
            // Stored paths may use backslashes; the device needs forward slashes.
            return ReadDeviceFile(iphone, artwork.FilePath.Replace('\\', '/'));
        }

        private static byte[] ReadDeviceFile(IPhone iphone, string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath) || !iphone.ItemExists(devicePath))
            {
                return null;
            }
            return iphone.ReadFileFromDevice(devicePath);
        }

        private static int IndexOf(byte[] data, byte[] pattern)
        {
            // A plain scan that returns the first index of the pattern, or -1.
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The path of the track's file on the device (the database writes ":iTunes_Control:Music:F00:X.mp3").</summary>
        public string AvailablePath
        {
            // For example, ":Purchases:song.m4a" becomes "/Purchases/song.m4a".
            get { return FilePath.Replace(':', '/'); }
        }

        /// <summary>A file name for the track on a computer, without extension: its title, else its file's name.</summary>
        public string AvailableName
        {
            get
            {
                // Characters not allowed in file names become '_', so "AC/DC" gives "AC_DC".
                string name = string.IsNullOrEmpty(Title) ? Path.GetFileNameWithoutExtension(AvailablePath) : Title;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    name = name.Replace(c, '_');
                }
                return name;
            }
        }

        /// <summary>The extension of the track's file, with its dot.</summary>
        public string Extension
        {
            get { return Path.GetExtension(AvailablePath); }
        }

        public bool IsVideo
        {
            get
            {
                MediaType type = MediaType;
                return type == MediaType.Video || type == MediaType.VideoPodcast || type == MediaType.MusicVideo
                    || type == MediaType.TVShow || type == MediaType.HomeVideo || type == MediaType.iTunesUVideo;
            }
        }

        public List<ArtworkEntity> ArtworkList
        {
            get { return _artworkList; }
        }

        private string GetString(int type)
        {
            string value;
            return _strings.TryGetValue(type, out value) ? value : "";
        }

        internal void Read(BinaryReader reader)
        {
            long start = reader.BaseStream.Position;
            reader.ReadBytes(4);
            int headerSize = reader.ReadInt32();
            int sectionSize = reader.ReadInt32();
            // The fourth header value is the number of children that follow.
            int childCount = reader.ReadInt32();
            reader.BaseStream.Position = start;
            _header = reader.ReadBytes(headerSize);
            Id = Get32(0x10);
            Rating = new IPodRating(_header[0x1F]);
            FileSize = new IPodTrackSize(Get32(0x24));
            Length = new IPodTrackLength(Get32(0x28));
            TrackNumber = Get32(0x2C);
            AlbumTrackCount = Get32(0x30);
            Year = Get32(0x34);
            Bitrate = Get32(0x38);
            // The sample rate is stored shifted 16 bits left, so 44100 is kept as 0xAC440000.
            SampleRate = Get32(0x3C) >> 16;
            PlayCount = (int)Get32(0x50);
            DateLastPlayed = new IPodDateTime(Get32(0x58));
            DateAdded = new IPodDateTime(Get32(0x68));
            DiscNumber = Get32(0x5C);
            TotalDiscCount = Get32(0x60);
            DBId = BitConverter.ToInt64(_header, 0x70);
            // A header too short to hold the media type field reads as Audio.
            MediaType = headerSize >= 0xD4 ? (MediaType)Get32(0xD0) : MediaType.Audio;
            // A header too short for this field gives 0.
            Artworkcacheid = headerSize >= 0x164 ? Get32(0x160) : 0;
            // Children are read one after another, by the count in the header.
            for (int i = 0; i < childCount; i++)
            {
                long childStart = reader.BaseStream.Position;
                reader.ReadBytes(4);
                int childHeader = reader.ReadInt32();
                int childSize = reader.ReadInt32();
                int type = reader.ReadInt32();
                reader.BaseStream.Position = childStart;
                byte[] child = reader.ReadBytes(childSize);
                // A known string child shorter than 0x28 bytes is kept raw, like an unknown one.
                if (Array.IndexOf(StringTypes, type) >= 0 && childSize >= 0x28)
                {
                    int length = BitConverter.ToInt32(child, 0x1C);
                    // The encoding flag sits at 0x18: 2 means UTF-8, anything else UTF-16. The
                    // byte length at 0x1C is capped to the child's size.
                    Encoding encoding = BitConverter.ToInt32(child, 0x18) == 2 ? Encoding.UTF8 : Encoding.Unicode;
                    _strings[type] = encoding.GetString(child, 0x28, Math.Min(length, childSize - 0x28));
                }
                else
                {
                    _otherChildren.Add(child);
                }
            }
            // Positioned by the declared size, so the next track starts at the right place
            // whatever the children covered.
            reader.BaseStream.Position = start + sectionSize;
        }

        internal void Write(BinaryWriter writer)
        {
            List<byte[]> children = new List<byte[]>();
            foreach (KeyValuePair<int, string> item in _strings)
            {
                // An empty string produces no child, so clearing a property removes it from the
                // file on write.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    children.Add(Helpers.CreateStringSection(item.Key, item.Value));
                }
            }
            // Rebuilt strings come first, then the kept children in read order; the original order
            // of children is not kept.
            children.AddRange(_otherChildren);
            int sectionSize = _header.Length;
            foreach (byte[] child in children)
            {
                sectionSize += child.Length;
            }
            Encoding.ASCII.GetBytes("mhit").CopyTo(_header, 0);
            // Header size, total size and child count are recomputed from what is written.
            Set32(0x04, (uint)_header.Length);
            Set32(0x08, (uint)sectionSize);
            Set32(0x0C, (uint)children.Count);
            Set32(0x10, Id);
            _header[0x1F] = (byte)(Rating == null ? 0 : Rating.Ratingnum);
            Set32(0x24, FileSize == null ? 0 : (uint)FileSize.ByteCount);
            Set32(0x28, Length == null ? 0 : Length.MilliSeconds);
            Set32(0x2C, TrackNumber);
            Set32(0x30, AlbumTrackCount);
            Set32(0x34, Year);
            Set32(0x38, Bitrate);
            // Shifted back into the stored form; Read undoes the shift.
            Set32(0x3C, SampleRate << 16);
            Set32(0x50, (uint)PlayCount);
            Set32(0x58, DateLastPlayed == null ? 0 : DateLastPlayed.TimeStamp);
            Set32(0x68, DateAdded == null ? 0 : DateAdded.TimeStamp);
            Set32(0x5C, DiscNumber);
            Set32(0x60, TotalDiscCount);
            BitConverter.GetBytes(DBId).CopyTo(_header, 0x70);
            // A header read shorter than 0xD4 bytes is not grown, so MediaType is not stored for
            // it.
            if (_header.Length >= 0xD4)
            {
                Set32(0xD0, (uint)MediaType);
            }
            writer.Write(_header);
            foreach (byte[] child in children)
            {
                writer.Write(child);
            }
        }

        private uint Get32(int offset)
        {
            // An offset past the end of a short header reads as 0 instead of throwing, and Set32
            // likewise skips it.
            return offset + 4 <= _header.Length ? BitConverter.ToUInt32(_header, offset) : 0;
        }

        private void Set32(int offset, uint value)
        {
            if (offset + 4 <= _header.Length)
            {
                BitConverter.GetBytes(value).CopyTo(_header, offset);
            }
        }
    }
}
