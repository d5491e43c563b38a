using System.IO;
using IPhoneConnector;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// One section of an iTunesDB/iTunesCDB or ArtworkDB file. Read consumes the section from the
    /// reader, Write puts it back, GetSectionSize gives the bytes Write will produce.
    /// </summary>
    abstract class BaseDatabaseElement
    {
        internal virtual void Read(IPhone iPod, BinaryReader reader)
        {
        }

        internal abstract void Write(BinaryWriter writer);

        internal abstract int GetSectionSize();
    }

    /// <summary>
    /// The common head of every section: a four-letter identifier, the header size and the size
    /// of the whole section (or, for list headers, the number of children).
    /// </summary>
    class ListContainerHeader : BaseDatabaseElement
    {
        public string Identifier { get; set; }

        public int HeaderSize { get; set; }

        public int SectionSize { get; set; }

        internal override void Read(IPhone iPod, BinaryReader reader)
        {
            Identifier = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
            HeaderSize = reader.ReadInt32();
            SectionSize = reader.ReadInt32();
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(System.Text.Encoding.ASCII.GetBytes(Identifier));
            writer.Write(HeaderSize);
            writer.Write(SectionSize);
        }

        internal override int GetSectionSize()
        {
            return 12;
        }
    }
}
