/*
 * Loads the device's media database into track and playlist lists and writes it back. Parse copies
 * the file to the temp folder, inflates the body when it is compressed, and walks its sections.
 * The header bytes, the compression flag and the section order are kept in fields, so Save can
 * rebuild the file in the same layout. Save regenerates the track and playlist sections from the
 * lists and copies every other section unchanged. A read failure sets DataBaseDamage, and Save
 * then refuses to write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zlib;
using IPhoneConnector;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// The device media database (iTunes_Control/iTunes/iTunesCDB): an mhbd header followed by
    /// mhsd sections, zlib-compressed after the header. Section 1 holds the tracks, section 2 the
    /// playlists; any other section is kept byte for byte.
    /// </summary>
    class MusicDatabase
    {
        internal const string DevicePath = "/iTunes_Control/iTunes/iTunesCDB";

        private IPhone _iPod;
        private byte[] _header;
        private bool _compressed;
        /// <summary>
        /// One entry per section, in file order. The key is the section type; the value is the raw
        /// bytes, or null for types 1 and 2, which Save rebuilds from the lists.
        /// </summary>
        private List<KeyValuePair<int, byte[]>> _sections = new List<KeyValuePair<int, byte[]>>();
        private TrackList _tracks = new TrackList();
        private PlaylistList _playlists = new PlaylistList();

        public MusicDatabase(IPhone iPod)
        {
            _iPod = iPod;
        }

        public TrackList TracksList
        {
            get { return _tracks; }
        }

        public PlaylistList PlaylistsList
        {
            get { return _playlists; }
        }

        /// <summary>
        /// Set when reading fails and never reset, so one failed parse blocks Save for the life of
        /// this object.
        /// </summary>
        public bool DataBaseDamage { get; private set; }

        /// <summary>
        /// Copies the database from the device and reads it.
        /// </summary>
        public void Parse()
        {
            // Uses a fixed temp name, so each call overwrites the previous copy.
            string localPath = Path.Combine(Tools.GetTempPath(), "iTunesCDB");
            _iPod.CopyFileFromDevice(DevicePath, localPath);
            Parse(localPath);
        }

        /// <summary>
        /// Copies a file of the device into the temp folder; null when the device has no such file.
        /// </summary>
        internal string CopyFromDevice(string devicePath)
        {
            if (!_iPod.ItemExists(devicePath))
            {
                return null;
            }
            string localPath = Path.Combine(Tools.GetTempPath(), Path.GetFileName(devicePath));
            _iPod.CopyFileFromDevice(devicePath, localPath);
            return localPath;
        }

        internal void Parse(string localPath)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(ReadUncompressed(File.ReadAllBytes(localPath)))))
                {
                    // Sections start right after the header. The decompressed buffer keeps the
                    // header in front, so offsets match those of an uncompressed file.
                    reader.BaseStream.Position = _header.Length;
                    // Every section begins with 16 bytes: identifier, header size, total size and
                    // type. Fewer than 16 bytes left ends the walk.
                    while (reader.BaseStream.Position + 16 <= reader.BaseStream.Length)
                    {
                        long start = reader.BaseStream.Position;
                        reader.ReadBytes(4);
                        int headerSize = reader.ReadInt32();
                        int sectionSize = reader.ReadInt32();
                        int type = reader.ReadInt32();
                        if (type == 1)
                        {
                            reader.BaseStream.Position = start + headerSize;
                            // The tracks section must come before the playlists section, because
                            // Playlist.Read looks its items up in _tracks.
                            ReadList(reader, r => { Track track = new Track(); track.Read(r); _tracks.BindingList.Add(track); });
                            _sections.Add(new KeyValuePair<int, byte[]>(type, null));
                        }
                        else if (type == 2)
                        {
                            reader.BaseStream.Position = start + headerSize;
                            ReadList(reader, r => { Playlist playlist = new Playlist(0, ""); playlist.Read(r, _tracks); _playlists.BindingList.Add(playlist); });
                            _sections.Add(new KeyValuePair<int, byte[]>(type, null));
                        }
                        else
                        {
                            reader.BaseStream.Position = start;
                            // Other sections are re-read from their start, so their header bytes
                            // are kept too.
                            _sections.Add(new KeyValuePair<int, byte[]>(type, reader.ReadBytes(sectionSize)));
                        }
                        // Jumping by the declared size skips any padding and anything the item
                        // readers left unread.
                        reader.BaseStream.Position = start + sectionSize;
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever was read before the failure stays in the lists.
                DataBaseDamage = true;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }
        }

        private byte[] ReadUncompressed(byte[] data)
        {
            // The header size sits at offset 4. For example, a 244-byte header means bytes 0 to
            // 243 are the header, and byte 244 decides whether the body is compressed.
            int headerSize = BitConverter.ToInt32(data, 4);
            _header = new byte[headerSize];
            Array.Copy(data, _header, headerSize);
            // A zlib stream starts with 0x78 where an uncompressed database has its first "mhsd".
            _compressed = data.Length > headerSize && data[headerSize] == 0x78;
            if (!_compressed)
            {
                return data;
            }
            // Only the body is inflated. The result is the original header followed by the
            // inflated body.
            byte[] body = ZlibStream.UncompressBuffer(SubArray(data, headerSize, data.Length - headerSize));
            byte[] result = new byte[headerSize + body.Length];
            Array.Copy(_header, result, headerSize);
            Array.Copy(body, 0, result, headerSize, body.Length);
            return result;
        }

        private static void ReadList(BinaryReader reader, Action<BinaryReader> readItem)
        {
            // A list header holds its identifier, its header size and the item count. Each item
            // reader must leave the position at the start of the next item.
            long start = reader.BaseStream.Position;
            reader.ReadBytes(4);
            int headerSize = reader.ReadInt32();
            int count = reader.ReadInt32();
            reader.BaseStream.Position = start + headerSize;
            for (int i = 0; i < count; i++)
            {
                readItem(reader);
            }
        }

        /// <summary>
        /// Throws when the database could not be read, because writing it would lose the device's
        /// library.
        /// </summary>
        public void AssertIsWritable()
        {
            // _header is null when Parse was never called, or failed before the header was read.
            if (DataBaseDamage || _header == null)
            {
                throw new System.Data.ReadOnlyException("The media database is damaged and can't be written.");
            }
        }

        /// <summary>
        /// Writes the database and copies it to the device.
        /// </summary>
        public void Save()
        {
            AssertIsWritable();
            string localPath = Path.Combine(Tools.GetTempPath(), "iTunesCDB.new");
            // Written to its own temp file, then copied over the device's database.
            Save(localPath);
            _iPod.CopyFileToDevice(localPath, DevicePath);
        }

        internal void Save(string localPath)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            foreach (KeyValuePair<int, byte[]> section in _sections)
            {
                // Sections are written in the order they were read.
                if (section.Value != null)
                {
                    writer.Write(section.Value);
                }
                else if (section.Key == 1)
                {
                    WriteSection(writer, 1, "mhlt", _tracks.Count, w => { foreach (Track track in _tracks.BindingList) track.Write(w); });
                }
                else
                {
                    WriteSection(writer, 2, "mhlp", _playlists.BindingList.Count, w => { foreach (Playlist playlist in _playlists.BindingList) playlist.Write(w); });
                }
            }
            writer.Flush();
            // Compressed again only when the device's file was compressed.
            byte[] data = _compressed ? ZlibStream.CompressBuffer(body.ToArray()) : body.ToArray();
            // The total size at offset 8 covers the header plus the body as written. For example,
            // a 244-byte header and 5000 compressed bytes give 5244. Offset 0x14 gets the number
            // of sections.
            BitConverter.GetBytes(_header.Length + data.Length).CopyTo(_header, 8);
            BitConverter.GetBytes(_sections.Count).CopyTo(_header, 0x14);
            using (FileStream stream = File.Create(localPath))
            {
                stream.Write(_header, 0, _header.Length);
                stream.Write(data, 0, data.Length);
            }
        }

        private static void WriteSection(BinaryWriter writer, int type, string listIdentifier, int count, Action<BinaryWriter> writeItems)
        {
            MemoryStream items = new MemoryStream();
            BinaryWriter itemWriter = new BinaryWriter(items);
            writeItems(itemWriter);
            itemWriter.Flush();
            // Builds the section header (0x60 bytes) and the list header (0x5C bytes) from
            // scratch. Nothing else of the headers that were read is carried over.
            byte[] sectionHeader = new byte[0x60];
            Encoding.ASCII.GetBytes("mhsd").CopyTo(sectionHeader, 0);
            BitConverter.GetBytes(0x60).CopyTo(sectionHeader, 4);
            // The total size covers both headers and the items: for 500 bytes of items, 96 + 92 +
            // 500 = 688.
            BitConverter.GetBytes(0x60 + 0x5C + (int)items.Length).CopyTo(sectionHeader, 8);
            BitConverter.GetBytes(type).CopyTo(sectionHeader, 12);
            byte[] listHeader = new byte[0x5C];
            Encoding.ASCII.GetBytes(listIdentifier).CopyTo(listHeader, 0);
            BitConverter.GetBytes(0x5C).CopyTo(listHeader, 4);
            BitConverter.GetBytes(count).CopyTo(listHeader, 8);
            writer.Write(sectionHeader);
            writer.Write(listHeader);
            writer.Write(items.ToArray());
        }

        private static byte[] SubArray(byte[] data, int offset, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }
    }
}
