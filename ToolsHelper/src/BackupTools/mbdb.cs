/*
 * Converts between Manifest.mbdb bytes and MBFileRecord objects. ReadMBDB walks the file once with
 * a moving offset, using ReadString for each length-prefixed field and Take for fixed-size blocks,
 * decodes big-endian numbers, and links each record to its stored file through
 * ManifestDB.BuildFileKey. WriteMBDB emits the same fields in the same order through WriteString
 * and WriteNumber, so an unchanged record keeps its layout. UpdateMBDBContentFileInfo refreshes a
 * record's length and hash after its file changes, and HashBytes turns that hex hash back into raw
 * bytes on write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using iOSBackup.Manifest;
using iOSBackup.Manifest.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.BackupTools
{
    /// <summary>
    /// Reads and writes Manifest.mbdb, the file index of backups before iOS 10. After the header
    /// "mbdb" 05 00 each record holds domain, path, link target, data hash and encryption key as
    /// strings (2-byte big-endian length, FF FF for none), then mode, inode, user and group ids,
    /// three times, file length, protection class, and its name/value properties.
    /// </summary>
    public class mbdb
    {
        public const string MBDBName = "Manifest.mbdb";
        /// <summary>
        /// Reading compares only the first four bytes with "mbdb" and then skips all six, so the
        /// two bytes after them are never checked.
        /// </summary>
        private static readonly byte[] Header = { 0x6D, 0x62, 0x64, 0x62, 0x05, 0x00 };

        /// <summary>
        /// The records of backupFolder's Manifest.mbdb (empty when the file is missing or
        /// broken), kept only where filter says so.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupFolder, Func<MBFileRecord, bool> filter = null)
        {
            // Records added before a read error stay in the list, because the catch returns
            // whatever was parsed, so a damaged file can yield a partial list rather than an empty
            // one.
            List<MBFileRecord> records = new List<MBFileRecord>();
            string path = Path.Combine(backupFolder, MBDBName);
            if (!File.Exists(path))
                return records;
            try
            {
                byte[] data = File.ReadAllBytes(path);
                if (data.Length < Header.Length || Encoding.ASCII.GetString(data, 0, 4) != "mbdb")
                    return records;
                int pos = Header.Length;
                // Each pass consumes exactly one record; a record cut short throws out of
                // ReadString or Take into the catch.
                while (pos < data.Length)
                {
                    MBFileRecord record = new MBFileRecord();
                    byte[] bytes;
                    ReadString(data, ref pos, out record.DomainByte0, out record.DomainByte1, out record.DomainBytes);
                    record.domain = Text(record.DomainBytes);
                    ReadString(data, ref pos, out record.PathByte0, out record.PathByte1, out record.PathBytes);
                    record.relativePath = Text(record.PathBytes);
                    ReadString(data, ref pos, out record.LinkByte0, out record.LinkByte1, out record.LinkBytes);
                    record.LinkTarget = Text(record.LinkBytes);
                    byte b0, b1;
                    ReadString(data, ref pos, out b0, out b1, out bytes);
                    record.IsHashASCII = IsASCII(bytes);
                    // A missing hash stays null; printable bytes are kept as text and anything
                    // else becomes upper-case hex, so a 20-byte binary hash gives 40 characters.
                    record.DataHash = bytes == null ? null : record.IsHashASCII ? Encoding.ASCII.GetString(bytes) : ToHex(bytes);
                    ReadString(data, ref pos, out record.AlwaysByte0, out record.AlwaysByte1, out record.AlwaysBytes);
                    record.IsAlwaysASCII = IsASCII(record.AlwaysBytes);
                    // AlwaysBytes is kept raw whatever its content and is what WriteMBDB writes
                    // back; the text form exists only when every byte is printable.
                    record.alwaysNull = record.IsAlwaysASCII ? Text(record.AlwaysBytes) : null;
                    if (record.AlwaysBytes != null && record.AlwaysBytes.Length > 4)
                        record.Encryption_Key = record.AlwaysBytes;

                    // The 30 bytes split as mode 2, inode 8, user id 4, group id 4, then three
                    // 4-byte times at offsets 18, 22 and 26.
                    record.dbyte = Take(data, ref pos, 30);
                    record.Mode = BigEndianBitConverter.ToUInt16(record.dbyte, 0);
                    record.inode = (ulong)BigEndianBitConverter.ToInt64(record.dbyte, 2);
                    record.UserId = BigEndianBitConverter.ToUInt32(record.dbyte, 10);
                    record.GroupId = BigEndianBitConverter.ToUInt32(record.dbyte, 14);
                    record.aTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 18);
                    record.bTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 22);
                    record.cTimeSpan = BigEndianBitConverter.ToInt32(record.dbyte, 26);
                    record.aTime = Tools.ConvertLowToTime(record.aTimeSpan);
                    record.bTime = Tools.ConvertLowToTime(record.bTimeSpan);
                    record.cTime = Tools.ConvertLowToTime(record.cTimeSpan);
                    record.lengbyte = Take(data, ref pos, 8);
                    record.FileLength = BigEndianBitConverter.ToInt64(record.lengbyte, 0);
                    record.flagbyte = Take(data, ref pos, 1);
                    record.flags = record.flagbyte[0];
                    record.ProtectionClass = record.flagbyte[0];
                    // A single count byte limits a record to 255 properties, each a name string
                    // followed by a value string.
                    record.propertybyte = Take(data, ref pos, 1);
                    record.PropertyCount = record.propertybyte[0];
                    record.Properties = new MBFileRecord.Property[record.PropertyCount];
                    for (int i = 0; i < record.PropertyCount; i++)
                    {
                        MBFileRecord.Property property = new MBFileRecord.Property();
                        ReadString(data, ref pos, out property.NameByte0, out property.NameByte1, out property.NameBytes);
                        property.Name = Text(property.NameBytes);
                        ReadString(data, ref pos, out property.ValueByte0, out property.ValueByte1, out property.ValueBytes);
                        property.IsPropertyASCII = IsASCII(property.ValueBytes);
                        // Values follow the hash rule, printable bytes as text and others as hex,
                        // while the raw bytes stay in ValueBytes for writing.
                        property.Value = property.IsPropertyASCII ? Text(property.ValueBytes) : ToHex(property.ValueBytes);
                        record.Properties[i] = property;
                    }
                    record.IsFolder = record.is_directory();
                    // The key names the record's file in the backup folder; LocalPath is set only
                    // when that file exists there.
                    record.key = ManifestDB.BuildFileKey(record.domain, record.relativePath);
                    string localPath = Path.Combine(backupFolder, record.key);
                    if (File.Exists(localPath))
                        record.LocalPath = localPath;
                    // The filter sees the fully built record, LocalPath included, and a null
                    // filter keeps every record.
                    if (filter == null || filter(record))
                        records.Add(record);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("ReadMBDB failed: " + path + ", " + ex.Message);
            }
            return records;
        }

        /// <summary>
        /// Writes records as a new Manifest.mbdb at newPath, with the header of currentPath when
        /// that file exists.
        /// </summary>
        public static bool WriteMBDB(List<MBFileRecord> records, string currentPath, string newPath)
        {
            try
            {
                byte[] header = Header;
                if (!string.IsNullOrEmpty(currentPath) && File.Exists(currentPath))
                {
                    using (FileStream current = File.OpenRead(currentPath))
                    {
                        byte[] buffer = new byte[Header.Length];
                        // The existing file's first six bytes are reused only when all six were
                        // read and the first four spell "mbdb"; otherwise the static Header is
                        // written.
                        if (current.Read(buffer, 0, buffer.Length) == buffer.Length && Encoding.ASCII.GetString(buffer, 0, 4) == "mbdb")
                            header = buffer;
                    }
                }
                // All records are serialized in memory first, so newPath is written in a single
                // step only after every record succeeded.
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(header, 0, header.Length);
                    foreach (MBFileRecord record in records)
                    {
                        // The string fields win over the raw bytes read from disk, so edited
                        // domain, path or link text is written as UTF-8; the bytes are used only
                        // when the string is null.
                        WriteString(ms, record.domain != null ? Encoding.UTF8.GetBytes(record.domain) : record.DomainBytes);
                        WriteString(ms, record.relativePath != null ? Encoding.UTF8.GetBytes(record.relativePath) : record.PathBytes);
                        WriteString(ms, record.LinkTarget != null ? Encoding.UTF8.GetBytes(record.LinkTarget) : record.LinkBytes);
                        WriteString(ms, HashBytes(record));
                        WriteString(ms, record.AlwaysBytes);
                        WriteNumber(ms, record.Mode, 2);
                        WriteNumber(ms, record.inode, 8);
                        WriteNumber(ms, record.UserId, 4);
                        WriteNumber(ms, record.GroupId, 4);
                        // Times go out as their 32-bit pattern, so negative values round-trip
                        // unchanged.
                        WriteNumber(ms, (uint)record.aTimeSpan, 4);
                        WriteNumber(ms, (uint)record.bTimeSpan, 4);
                        WriteNumber(ms, (uint)record.cTimeSpan, 4);
                        WriteNumber(ms, (ulong)record.FileLength, 8);
                        ms.WriteByte(record.flag);
                        MBFileRecord.Property[] properties = record.Properties ?? new MBFileRecord.Property[0];
                        ms.WriteByte((byte)properties.Length);
                        foreach (MBFileRecord.Property property in properties)
                        {
                            // For properties the raw bytes win instead, so a changed Name or Value
                            // is written only when its byte array is null.
                            WriteString(ms, property.NameBytes ?? (property.Name == null ? null : Encoding.UTF8.GetBytes(property.Name)));
                            WriteString(ms, property.ValueBytes ?? (property.Value == null ? null : Encoding.UTF8.GetBytes(property.Value)));
                        }
                    }
                    File.WriteAllBytes(newPath, ms.ToArray());
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("WriteMBDB failed: " + newPath + ", " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes the size and SHA-1 of the file now at filePath into the record; returns the hash
        /// as the record's DataHash holds it (upper-case hex).
        /// </summary>
        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            // Reads the whole file to hash it, then takes its length from the same stream; a
            // missing file throws to the caller, since nothing here catches.
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                hash = sha1.ComputeHash(stream);
                record.FileLength = stream.Length;
            }
            // lengbyte is refreshed as well, though WriteMBDB writes FileLength itself.
            record.lengbyte = BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(record.FileLength), 0, 8);
            // Marking the hash non-ASCII makes HashBytes turn the 40 hex characters back into the
            // 20 hash bytes on write.
            record.IsHashASCII = false;
            record.DataHash = ToHex(hash);
            return record.DataHash;
        }

        /// <summary>
        /// Returns null for a missing hash, which WriteString writes as FF FF. A non-ASCII
        /// even-length hash is parsed as hex pairs, so "A1B2" gives A1 B2; if a pair isn't hex, or
        /// the length is odd, the text's ASCII bytes are written instead.
        /// </summary>
        private static byte[] HashBytes(MBFileRecord record)
        {
            if (string.IsNullOrEmpty(record.DataHash))
                return null;
            if (!record.IsHashASCII && record.DataHash.Length % 2 == 0)
            {
                try
                {
                    byte[] bytes = new byte[record.DataHash.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                        bytes[i] = Convert.ToByte(record.DataHash.Substring(2 * i, 2), 16);
                    return bytes;
                }
                catch (FormatException)
                {
                }
            }
            return Encoding.ASCII.GetBytes(record.DataHash);
        }

        /// <summary>
        /// The 2-byte length is big-endian: 00 05 takes the next five bytes, while FF FF means no
        /// string, leaves bytes null and consumes only the two length bytes.
        /// </summary>
        private static void ReadString(byte[] data, ref int pos, out byte b0, out byte b1, out byte[] bytes)
        {
            b0 = data[pos];
            b1 = data[pos + 1];
            pos += 2;
            bytes = null;
            if (b0 == 0xFF && b1 == 0xFF)
                return;
            bytes = Take(data, ref pos, (b0 << 8) | b1);
        }

        /// <summary>
        /// Advances pos past the copied bytes; a count running past the end of data makes
        /// Array.Copy throw.
        /// </summary>
        private static byte[] Take(byte[] data, ref int pos, int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(data, pos, bytes, 0, count);
            pos += count;
            return bytes;
        }

        /// <summary>
        /// Mirrors ReadString: null goes out as FF FF, anything else as a 2-byte big-endian length
        /// followed by the bytes.
        /// </summary>
        private static void WriteString(Stream stream, byte[] bytes)
        {
            if (bytes == null)
            {
                stream.WriteByte(0xFF);
                stream.WriteByte(0xFF);
                return;
            }
            WriteNumber(stream, (ulong)bytes.Length, 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the low size bytes of value, most significant first; 0x0102 with size 2 gives 01
        /// 02, and higher bytes are dropped.
        /// </summary>
        private static void WriteNumber(Stream stream, ulong value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                stream.WriteByte((byte)(value >> (8 * i)));
        }

        private static string Text(byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Printable means 0x20 through 0x7E; null counts as printable, so a missing field takes
        /// the text path and stays null.
        /// </summary>
        private static bool IsASCII(byte[] bytes)
        {
            if (bytes == null)
                return true;
            foreach (byte b in bytes)
            {
                if (b < 0x20 || b > 0x7E)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// BitConverter gives "A1-B2"; removing the dashes leaves the upper-case "A1B2" form that
        /// hashes and property values use.
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            return bytes == null ? null : BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
