using System.Collections.Generic;
using System.IO;
using SyncLibrary.Parsers.PlayCounts;

namespace SyncLibrary.Parsers.ITunesDBLib
{
    /// <summary>
    /// The Play Counts file the device writes between syncs: an "mhdp" header (header size, record
    /// size, record count) and one record per track of the media database, in its order.
    /// </summary>
    class Header
    {
        private List<Entry> _entries = new List<Entry>();

        public List<Entry> Entries
        {
            get { return _entries; }
        }

        internal static Header Read(string path)
        {
            Header header = new Header();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(reader.ReadChars(4)) != "mhdp")
                {
                    throw new InvalidDataException("Not a Play Counts file: " + path);
                }
                int headerSize = reader.ReadInt32();
                int entrySize = reader.ReadInt32();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    reader.BaseStream.Position = headerSize + (long)i * entrySize;
                    Entry entry = new Entry();
                    entry.PlayCount = reader.ReadInt32();
                    uint lastPlayed = reader.ReadUInt32();
                    if (lastPlayed > 0)
                    {
                        entry.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp(lastPlayed);
                    }
                    reader.ReadUInt32();
                    entry.Rating = entrySize >= 0x10 ? reader.ReadInt32() : -1;
                    header._entries.Add(entry);
                }
            }
            return header;
        }
    }
}
