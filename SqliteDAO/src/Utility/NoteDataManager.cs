/*
 * Converts between note text and the protobuf-encoded note body, using a small hand-written reader
 * and writer for the protobuf wire format. AnalysisNoteData optionally decompresses the bytes,
 * then walks three nested length-delimited fields with ReadField to reach the UTF-8 text; any
 * exception is logged and gives null. WirteNoteDateToContent builds the same nesting from the
 * inside out, so its output read back with isZip false yields the original text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ToolsHelper.SysLog;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// Reads and writes the note body of NoteStore.sqlite: a protobuf message
    /// (1: version, 2: document { 2: version, 3: note { 2: text, 5: attribute runs { 1: length } } }).
    /// </summary>
    public static class NoteDataManager
    {
        /// <summary>
        /// Gives the text of a note body; isZip tells that the bytes are still gzipped as stored.
        /// </summary>
        public static string AnalysisNoteData(byte[] data, bool isZip)
        {
            // Null or empty input gives null without any attempt to decompress.
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                byte[] proto = isZip ? ZipHelper.Decompress(data) : data;
                byte[] document = ReadField(proto, 2);
                // Each level is searched only if the level above was found, so a missing field at
                // any depth gives null.
                byte[] note = document == null ? null : ReadField(document, 3);
                byte[] text = note == null ? null : ReadField(note, 2);
                return text == null ? null : Encoding.UTF8.GetString(text);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Analysis note data failed.Message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Encodes a text as a note body (not yet gzipped).
        /// </summary>
        public static byte[] WirteNoteDateToContent(string content)
        {
            if (content == null)
            {
                return null;
            }
            byte[] text = Encoding.UTF8.GetBytes(content);
            MemoryStream run = new MemoryStream();
            // The run length is content.Length, counted in UTF-16 chars rather than UTF-8 bytes:
            // "é" gives length 1 but two text bytes.
            WriteVarintField(run, 1, content.Length);
            MemoryStream note = new MemoryStream();
            // Messages are built innermost first because each must be complete before its length
            // can be written into the parent.
            WriteBytesField(note, 2, text);
            WriteBytesField(note, 5, run.ToArray());
            MemoryStream document = new MemoryStream();
            // ReadField matches only length-delimited fields, so these varint version fields are
            // skipped on reading.
            WriteVarintField(document, 2, 0);
            WriteBytesField(document, 3, note.ToArray());
            MemoryStream store = new MemoryStream();
            WriteVarintField(store, 1, 0);
            WriteBytesField(store, 2, document.ToArray());
            return store.ToArray();
        }

        /// <summary>
        /// Scans only the top level of the message and returns a copy of the first length-delimited
        /// field with the given number, or null if none is found. Varint, 64-bit and 32-bit fields
        /// are skipped by their size; any other wire type stops the scan with null.
        /// </summary>
        private static byte[] ReadField(byte[] message, int fieldNumber)
        {
            int pos = 0;
            while (pos < message.Length)
            {
                ulong key = ReadVarint(message, ref pos);
                // The low three bits of the key are the wire type and the rest is the field
                // number: key 0x1A is field 3, wire type 2.
                int wireType = (int)(key & 7);
                int number = (int)(key >> 3);
                switch (wireType)
                {
                    case 0:
                        ReadVarint(message, ref pos);
                        break;
                    case 1:
                        pos += 8;
                        break;
                    case 2:
                        int len = (int)ReadVarint(message, ref pos);
                        if (number == fieldNumber)
                        {
                            byte[] value = new byte[len];
                            Array.Copy(message, pos, value, 0, len);
                            return value;
                        }
                        pos += len;
                        break;
                    case 5:
                        pos += 4;
                        break;
                    default:
                        return null;
                }
            }
            return null;
        }

        private static ulong ReadVarint(byte[] data, ref int pos)
        {
            // Base-128 little-endian: seven bits per byte, with the high bit set while more bytes
            // follow. Bytes AC 02 give 0x2C + (2 << 7) = 300. Reaching the end of data stops the
            // read with the bits gathered so far.
            ulong value = 0;
            int shift = 0;
            while (pos < data.Length)
            {
                byte b = data[pos++];
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) break;
                shift += 7;
            }
            return value;
        }

        private static void WriteVarint(Stream stream, ulong value)
        {
            // Emits the low seven bits with the high bit set until the value is under 0x80, so 300
            // gives AC and then 02.
            while (value >= 0x80)
            {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }

        private static void WriteVarintField(Stream stream, int number, long value)
        {
            // Wire type 0 is carried by the zero low bits, so field 1 gives key 08.
            WriteVarint(stream, (ulong)(number << 3));
            WriteVarint(stream, (ulong)value);
        }

        private static void WriteBytesField(Stream stream, int number, byte[] value)
        {
            // Field 2 gives key 0x12, followed by the length and then the raw bytes.
            WriteVarint(stream, (ulong)((number << 3) | 2));
            WriteVarint(stream, (ulong)value.Length);
            stream.Write(value, 0, value.Length);
        }
    }
}
