using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zlib;

namespace SyncLibrary.Tests
{
    /// <summary>
    /// Builds small device database files (iTunesCDB, Play Counts) in a temp folder.
    /// </summary>
    static class MediaDatabaseFiles
    {
        public static string NewFolder()
        {
            // Each call makes a new GUID-named folder under the temp path, so tests do not share
            // or overwrite each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "SyncLibraryTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Every section starts with a 4-byte ASCII id, the header size at offset 4 and the total
        /// size at 8. The total is the header plus all children, so a 0x184 header with children of
        /// 0x30 and 0x34 bytes gives 0x1E8.
        /// </summary>
        static byte[] Section(string id, int headerSize, Action<BinaryWriter> header, params byte[][] children)
        {
            byte[] head = new byte[headerSize];
            Encoding.ASCII.GetBytes(id).CopyTo(head, 0);
            BitConverter.GetBytes(headerSize).CopyTo(head, 4);
            int total = headerSize;
            foreach (byte[] child in children) total += child.Length;
            BitConverter.GetBytes(total).CopyTo(head, 8);
            // The stream wraps the fixed header array and cannot grow, so a callback that writes
            // past headerSize throws. Writes below offset 12 would overwrite the id and the sizes.
            using (BinaryWriter w = new BinaryWriter(new MemoryStream(head)))
            {
                header(w);
            }
            MemoryStream all = new MemoryStream();
            all.Write(head, 0, head.Length);
            foreach (byte[] child in children) all.Write(child, 0, child.Length);
            return all.ToArray();
        }

        public static byte[] StringChild(int type, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            // The text follows a 0x28-byte header as UTF-16LE, and its byte count goes at 0x1C.
            // For "Ab" that is 4 bytes, giving a 0x2C-byte child. The size field at 4 holds 0x18,
            // not 0x28.
            byte[] child = new byte[0x28 + bytes.Length];
            Encoding.ASCII.GetBytes("mhod").CopyTo(child, 0);
            BitConverter.GetBytes(0x18).CopyTo(child, 4);
            BitConverter.GetBytes(child.Length).CopyTo(child, 8);
            BitConverter.GetBytes(type).CopyTo(child, 12);
            BitConverter.GetBytes(1).CopyTo(child, 0x18);
            BitConverter.GetBytes(bytes.Length).CopyTo(child, 0x1C);
            bytes.CopyTo(child, 0x28);
            return child;
        }

        public static byte[] Track(uint id, long dbId, string title, string artist, uint playCount)
        {
            return Section("mhit", 0x184, w =>
            {
                // The tests read back 0x28 as the length in milliseconds, 0x50 as the play count
                // and 0x70 as the 8-byte DBId.
                w.BaseStream.Position = 0x0C; w.Write(2);
                w.BaseStream.Position = 0x10; w.Write(id);
                w.BaseStream.Position = 0x28; w.Write(215000u);
                w.BaseStream.Position = 0x50; w.Write(playCount);
                w.BaseStream.Position = 0x70; w.Write(dbId);
                w.BaseStream.Position = 0xD0; w.Write(1);
            }, StringChild(1, title), StringChild(4, artist));
        }

        public static byte[] Playlist(long persistentId, string name, params uint[] trackIds)
        {
            List<byte[]> children = new List<byte[]> { StringChild(1, name) };
            foreach (uint trackId in trackIds)
            {
                // Each item is a fixed 0x4C-byte record with the track id at 0x18, and the order
                // of trackIds becomes the playlist order.
                byte[] item = new byte[0x4C];
                Encoding.ASCII.GetBytes("mhip").CopyTo(item, 0);
                BitConverter.GetBytes(0x4C).CopyTo(item, 4);
                BitConverter.GetBytes(0x4C).CopyTo(item, 8);
                BitConverter.GetBytes(trackId).CopyTo(item, 0x18);
                children.Add(item);
            }
            return Section("mhyp", 0x6C, w =>
            {
                w.BaseStream.Position = 0x0C; w.Write(1);
                // There is no seek, so the item count lands at 0x10, directly after the 4-byte
                // value at 0x0C.
                w.Write(trackIds.Length);
                w.BaseStream.Position = 0x1C; w.Write(persistentId);
            }, children.ToArray());
        }

        static byte[] ListSection(int type, string listId, params byte[][] items)
        {
            byte[] list = new byte[0x5C];
            Encoding.ASCII.GetBytes(listId).CopyTo(list, 0);
            BitConverter.GetBytes(0x5C).CopyTo(list, 4);
            // Unlike Section, the list header stores its item count at offset 8, not a byte size.
            BitConverter.GetBytes(items.Length).CopyTo(list, 8);
            List<byte[]> children = new List<byte[]> { list };
            children.AddRange(items);
            return Section("mhsd", 0x60, w => { w.BaseStream.Position = 0x0C; w.Write(type); }, children.ToArray());
        }

        /// <summary>
        /// An iTunesCDB: tracks, playlists and one section of another kind (type 4), compressed after the header.
        /// </summary>
        public static string WriteCDB(string folder, byte[][] tracks, byte[][] playlists)
        {
            MemoryStream body = new MemoryStream();
            // The order is tracks (1), playlists (2), then an empty type 4 section. The round-trip
            // test checks that this unread section is kept.
            foreach (byte[] section in new[] { ListSection(1, "mhlt", tracks), ListSection(2, "mhlp", playlists), ListSection(4, "mhla") })
            {
                body.Write(section, 0, section.Length);
            }
            // Only the body is zlib-compressed. The 0xF4-byte header stays raw, and its total-size
            // field counts the compressed bytes.
            byte[] compressed = ZlibStream.CompressBuffer(body.ToArray());
            byte[] header = new byte[0xF4];
            Encoding.ASCII.GetBytes("mhbd").CopyTo(header, 0);
            BitConverter.GetBytes(0xF4).CopyTo(header, 4);
            BitConverter.GetBytes(0xF4 + compressed.Length).CopyTo(header, 8);
            // The save test checks that this value at 0x14 survives a round trip.
            BitConverter.GetBytes(3).CopyTo(header, 0x14);
            string path = Path.Combine(folder, "iTunesCDB");
            using (FileStream file = File.Create(path))
            {
                file.Write(header, 0, header.Length);
                file.Write(compressed, 0, compressed.Length);
            }
            return path;
        }

        /// <summary>
        /// A Play Counts file: one 16-byte record (plays, last played, bookmark, rating) per track.
        /// </summary>
        public static string WritePlayCounts(string folder, params (int plays, uint lastPlayed, int rating)[] records)
        {
            string path = Path.Combine(folder, "Play Counts");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The header is id, header size 0x60, record size 0x10 and record count, padded
                // with zeros to 0x60 bytes.
                w.Write(Encoding.ASCII.GetBytes("mhdp"));
                w.Write(0x60);
                w.Write(0x10);
                w.Write(records.Length);
                w.Write(new byte[0x60 - 16]);
                foreach (var record in records)
                {
                    w.Write(record.plays);
                    w.Write(record.lastPlayed);
                    // The bookmark field is always written as zero.
                    w.Write(0);
                    w.Write(record.rating);
                }
            }
            return path;
        }
    }
}
