/*
 * Holds one playlist of the media database and converts it between its binary form and objects.
 * Read keeps the header bytes, takes the name from its name child, keeps the other string children
 * as raw bytes, and resolves each item to a Track of the already loaded track list. Write rebuilds
 * the section from those parts, with fresh items and sizes. The kind properties (master, podcast,
 * smart, voice memo and so on) are derived from the header bytes, the kept children or the tracks
 * the playlist holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// One playlist (mhyp section): a name, a persistent id and its tracks in order.
    /// </summary>
    public class Playlist
    {
        private byte[] _header;
        private List<Track> _tracks = new List<Track>();
        private List<byte[]> _otherChildren = new List<byte[]>();

        internal Playlist(long id, string name)
        {
            // A blank header of 0x6C bytes, so IsMaster and IsPodcastPlaylist are false for a new
            // playlist.
            _header = new byte[0x6C];
            Id = id;
            Name = name;
        }

        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The master playlist holds every track and is flagged hidden.
        /// </summary>
        public bool IsMaster
        {
            get { return _header[0x14] == 1; }
        }

        public List<Track> Tracks
        {
            get { return _tracks; }
        }

        public IEnumerable<Track> BindingTrackList
        {
            get { return _tracks; }
        }

        public int TrackCount
        {
            get { return _tracks.Count; }
        }

        /// <summary>Flagged as the podcasts playlist (the header's podcast flag).</summary>
        public bool IsPodcastPlaylist
        {
            get { return _header.Length > 0x2A && _header[0x2A] == 1; }
        }

        /// <summary>A smart playlist: it holds its rules (string children of type 50 and 51).</summary>
        public bool IsSmartPlaylist
        {
            // A child's type sits at offset 0x0C. Children shorter than 0x10 bytes are not
            // checked.
            get { return _otherChildren.Any(c => c.Length >= 0x10 && (BitConverter.ToInt32(c, 0x0C) == 50 || BitConverter.ToInt32(c, 0x0C) == 51)); }
        }

        public bool IsVoiceMemoPlaylist
        {
            get { return HoldsOnly(MediaType.VoiceMemo); }
        }

        public bool IsAudiobookPlaylist
        {
            get { return HoldsOnly(MediaType.Audiobook); }
        }

        public bool IsiTunesUPlaylist
        {
            get { return HoldsOnly(MediaType.iTunesU) || HoldsOnly(MediaType.iTunesUVideo); }
        }

        /// <summary>Holds only tracks bought on the device.</summary>
        public bool IsPurchases
        {
            get { return _tracks.Count > 0 && _tracks.All(t => t.IsPurchaseFile); }
        }

        private bool HoldsOnly(MediaType type)
        {
            // The master playlist and an empty playlist never count, even when every track is of
            // that type.
            return !IsMaster && _tracks.Count > 0 && _tracks.All(t => t.MediaType == type);
        }

        public void AddTrack(Track track)
        {
            _tracks.Add(track);
        }

        public void RemoveAllItems()
        {
            _tracks.Clear();
        }

        internal void Read(BinaryReader reader, TrackList tracks)
        {
            long start = reader.BaseStream.Position;
            reader.ReadBytes(4);
            int headerSize = reader.ReadInt32();
            int sectionSize = reader.ReadInt32();
            reader.BaseStream.Position = start;
            _header = reader.ReadBytes(headerSize);
            // The id is taken from the header. Name stays as constructed until a name child is
            // read.
            Id = BitConverter.ToInt64(_header, 0x1C);
            // Children are read up to the section's declared end, not by a count.
            while (reader.BaseStream.Position < start + sectionSize)
            {
                long childStart = reader.BaseStream.Position;
                string identifier = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int childHeader = reader.ReadInt32();
                int childSize = reader.ReadInt32();
                if (identifier == "mhip")
                {
                    // An mhip's size covers its position child (mhod type 100) too.
                    reader.BaseStream.Position = childStart + 0x18;
                    // Items name tracks by Track.Id. An item whose track is not in the list is
                    // dropped, so it is missing on the next Write.
                    Track track = tracks.FindById(reader.ReadUInt32());
                    if (track != null)
                    {
                        _tracks.Add(track);
                    }
                    reader.BaseStream.Position = childStart + childSize;
                    continue;
                }
                int type = reader.ReadInt32();
                reader.BaseStream.Position = childStart;
                byte[] child = reader.ReadBytes(childSize);
                if (identifier == "mhod" && type == 1 && childSize >= 0x28)
                {
                    // UTF-16 text starting at offset 0x28. The byte length at 0x1C is capped to
                    // the child's size.
                    Name = Encoding.Unicode.GetString(child, 0x28, Math.Min(BitConverter.ToInt32(child, 0x1C), childSize - 0x28));
                }
                else if (identifier == "mhod")
                {
                    // Only mhod children are kept; a child with any other identifier is skipped
                    // and not written back.
                    _otherChildren.Add(child);
                }
            }
            reader.BaseStream.Position = start + sectionSize;
        }

        internal void Write(BinaryWriter writer)
        {
            List<byte[]> children = new List<byte[]>();
            // The name child always comes first, even for an empty name, followed by the kept
            // children in read order.
            children.Add(Helpers.CreateStringSection(1, Name ?? ""));
            children.AddRange(_otherChildren);
            int sectionSize = _header.Length;
            foreach (byte[] child in children)
            {
                sectionSize += child.Length;
            }
            List<byte[]> items = new List<byte[]>();
            for (int i = 0; i < _tracks.Count; i++)
            {
                // Each item is 0x78 bytes: a 0x4C-byte item header followed by its 0x2C-byte
                // position child.
                byte[] item = new byte[0x4C + 0x2C];
                Encoding.ASCII.GetBytes("mhip").CopyTo(item, 0);
                BitConverter.GetBytes(0x4C).CopyTo(item, 0x04);
                BitConverter.GetBytes(0x4C + 0x2C).CopyTo(item, 0x08);
                BitConverter.GetBytes(1).CopyTo(item, 0x0C);
                BitConverter.GetBytes(_tracks[i].Id).CopyTo(item, 0x18);
                // The position child (mhod type 100) of each item.
                Encoding.ASCII.GetBytes("mhod").CopyTo(item, 0x4C);
                BitConverter.GetBytes(0x18).CopyTo(item, 0x4C + 0x04);
                BitConverter.GetBytes(0x2C).CopyTo(item, 0x4C + 0x08);
                BitConverter.GetBytes(100).CopyTo(item, 0x4C + 0x0C);
                // Positions are 1-based, in list order.
                BitConverter.GetBytes(i + 1).CopyTo(item, 0x4C + 0x18);
                items.Add(item);
                // For example, a 0x6C header, a 40-byte name child and 3 tracks give 108 + 40 +
                // 360 = 508.
                sectionSize += item.Length;
            }
            Encoding.ASCII.GetBytes("mhyp").CopyTo(_header, 0);
            BitConverter.GetBytes(_header.Length).CopyTo(_header, 0x04);
            BitConverter.GetBytes(sectionSize).CopyTo(_header, 0x08);
            // The header counts children and tracks separately; items are not counted among the
            // children.
            BitConverter.GetBytes(children.Count).CopyTo(_header, 0x0C);
            BitConverter.GetBytes(_tracks.Count).CopyTo(_header, 0x10);
            BitConverter.GetBytes(Id).CopyTo(_header, 0x1C);
            writer.Write(_header);
            foreach (byte[] child in children)
            {
                writer.Write(child);
            }
            foreach (byte[] item in items)
            {
                writer.Write(item);
            }
        }
    }
}
