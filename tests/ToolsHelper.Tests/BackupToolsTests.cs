using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using iOSBackup.Manifest;
using iOSBackup.Manifest.Model;
using ToolsHelper.BackupTools;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using Xunit;

namespace ToolsHelper.Tests
{
    public class BackupToolsTests
    {
        private static byte[] Hex(string hex)
        {
            // Each two hex characters become one byte. An odd trailing character is dropped, so
            // "abc" gives the single byte 0xAB.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        [Fact]
        public void AesToolEncryptsAndDecryptsCbcBlocks()
        {
            // NIST SP 800-38A, CBC-AES128, first two blocks.
            byte[] key = Hex("2b7e151628aed2a6abf7158809cf4f3c");
            byte[] iv = Hex("000102030405060708090a0b0c0d0e0f");
            byte[] plain = Hex("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e51");
            byte[] cipher = Hex("7649abac8119b246cee98e9b12e9197d5086cb9b507219ee95db113a917678b2");

            Assert.Equal(cipher, new AES_Tool(key, iv).EncryptCBC(plain));
            Assert.Equal(plain, new AES_Tool(key, iv).DecryptCBC(cipher));
            // Ten bytes is not a whole 16-byte AES block, so decryption must throw.
            Assert.ThrowsAny<CryptographicException>(() => new AES_Tool(key, iv).DecryptCBC(new byte[10]));
        }

        [Fact]
        public void EndianConvertersReadTheirByteOrder()
        {
            byte[] data = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            // Reading four bytes from offset 1 sees 01 02 03 04. Big-endian reads that as
            // 0x01020304 and little-endian as 0x04030201.
            Assert.Equal(0x01020304, BigEndianBitConverter.ToInt32(data, 1));
            Assert.Equal((ushort)0x0708, BigEndianBitConverter.ToUInt16(data, 7));
            Assert.Equal(0x0102030405060708L, BigEndianBitConverter.ToInt64(data, 1));
            Assert.Equal(0x04030201, LittleEndianBitConverter.ToInt32(data, 1));
            Assert.Equal((ushort)0x0807, LittleEndianBitConverter.ToUInt16(data, 7));
            // This returns the 3 bytes starting at offset 1 in reverse order.
            Assert.Equal(new byte[] { 0x03, 0x02, 0x01 }, BigEndianBitConverter.ReverseBytes(data, 1, 3));
        }

        [Fact]
        public void ManifestManagerIndexesAnIos10Backup()
        {
            string backup = TestData.NewFolder();
            string key1 = ManifestDB.BuildFileKey("HomeDomain", "Library/Notes/notes.sqlite");
            string key2 = ManifestDB.BuildFileKey("CameraRollDomain", "Media/DCIM/a.jpg");
            TestData.CreateManifestDb(Path.Combine(backup, "Manifest.db"),
                (key1, "HomeDomain", "Library/Notes/notes.sqlite", 1, TestData.FileBlob("Library/Notes/notes.sqlite", 5)),
                (key2, "CameraRollDomain", "Media/DCIM/a.jpg", 1, TestData.FileBlob("Media/DCIM/a.jpg", 3)));
            // Files in this layout sit in a subfolder named by the first two characters of the
            // key. Only key1 gets a file, so key2 must report as missing.
            Directory.CreateDirectory(Path.Combine(backup, key1.Substring(0, 2)));
            File.WriteAllText(Path.Combine(backup, key1.Substring(0, 2), key1), "notes");

            // In these tests, version 10.3 is read through Manifest.db, while 9.3 further down is
            // read from Manifest.mbdb.
            var manager = new ManifestManager { iosVersion = new Version(10, 3) };
            var models = manager.ReadManifestDataBaseNew(backup, () => new ManifestDB(backup).QueryRecords());

            Assert.Equal(2, models.Count);
            var notes = models.Single(m => m.Filekey == key1);
            Assert.True(notes.IsFileExist);
            Assert.Equal(5, notes.FileSize);
            Assert.Equal("notes.sqlite", notes.FileName);
            Assert.Equal("HomeDomain", notes.FileDomain);
            Assert.False(models.Single(m => m.Filekey == key2).IsFileExist);
        }

        [Fact]
        public void ManifestManagerIndexesAnOldMbdbBackup()
        {
            string backup = TestData.NewFolder();
            var record = new MBFileRecord { Domain = "HomeDomain", Path = "Library/SMS/sms.db", Mode = 0x81A4, inode = 77, UserId = 501, GroupId = 501, aTimeSpan = 1400000000, FileLength = 0, flag = 4 };
            record.Properties = new[] { new MBFileRecord.Property { Name = "com.apple.assetsd.UUID", Value = "ABC" } };
            var folder = new MBFileRecord { Domain = "HomeDomain", Path = "Library/SMS", Mode = 0x41ED };
            string key = ManifestDB.BuildFileKey("HomeDomain", "Library/SMS/sms.db");
            // The key is pinned to a fixed value, so any change in how keys are derived from
            // domain and path fails here.
            Assert.Equal("3d0d7e5fb2ce288813306e4d4636395e047a3d28", key);
            // Here the file sits directly in the backup folder under its key, with no subfolder.
            File.WriteAllText(Path.Combine(backup, key), "sms data");
            // The record was built with FileLength 0. After this call it reads back as 8, the size
            // of "sms data".
            string hash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(backup, key), record);
            // Mode 0x81A4 is a regular file and 0x41ED a directory, which is why the second record
            // reads back as a folder.
            Assert.True(mbdb.WriteMBDB(new List<MBFileRecord> { record, folder }, null, Path.Combine(backup, "Manifest.mbdb")));

            var read = mbdb.ReadMBDB(backup);
            Assert.Equal(2, read.Count);
            // Records come back in the order they were written.
            Assert.Equal(key, read[0].key);
            Assert.Equal(hash, read[0].DataHash);
            Assert.Equal(8, read[0].FileLength);
            Assert.Equal((ulong)77, read[0].inode);
            Assert.Equal(1400000000, read[0].aTimeSpan);
            Assert.Equal("ABC", read[0].Properties[0].Value);
            Assert.True(read[1].IsFolder);

            var manager = new ManifestManager { iosVersion = new Version(9, 3) };
            var models = manager.ReadManifestDataBaseNew(backup);
            Assert.Equal(2, models.Count);
            var sms = models.Single(m => m.Filekey == key);
            Assert.True(sms.IsFileExist);
            Assert.Equal(8, sms.FileSize);
        }

        [Fact]
        public void PListReadWriteKeepsValuesInXmlAndBinary()
        {
            var date = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var plist = new Dictionary<string, object>
            {
                { "name", "Ünïcode" }, { "count", 42 }, { "big", 5000000000L }, { "ok", true }, { "ratio", 0.5 },
                { "when", date }, { "data", new byte[] { 1, 2, 3 } }, { "list", new List<object> { "a", 1 } },
                { "uid", new Dictionary<string, object> { { "CF$UID", 7 } } }
            };
            string folder = TestData.NewFolder();
            PListReadWrite.writeBinary(plist, Path.Combine(folder, "b.plist"));
            PListReadWrite.writeXml(plist, Path.Combine(folder, "x.plist"));
            Assert.StartsWith("bplist00", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(folder, "b.plist")), 0, 8));
            Assert.Contains("<key>count</key>", File.ReadAllText(Path.Combine(folder, "x.plist")));

            foreach (var file in new[] { "b.plist", "x.plist" })
            {
                var read = (Dictionary<string, object>)PListReadWrite.readPlist(Path.Combine(folder, file));
                Assert.Equal("Ünïcode", read["name"]);
                Assert.Equal(42, read["count"]);
                Assert.Equal(5000000000L, read["big"]);
                Assert.Equal(true, read["ok"]);
                Assert.Equal(0.5, read["ratio"]);
                // The date is compared in UTC so the result does not depend on the DateTimeKind
                // the reader returns.
                Assert.Equal(date, ((DateTime)read["when"]).ToUniversalTime());
                Assert.Equal(new byte[] { 1, 2, 3 }, read["data"]);
                Assert.Equal(new List<object> { "a", 1 }, read["list"]);
                Assert.Equal(7, ((Dictionary<string, object>)read["uid"])["CF$UID"]);
            }
            // A null byte array yields null rather than an exception.
            Assert.Null(PListReadWrite.readPlist((byte[])null));
        }

        [Fact]
        public void LogMessagerWritesToItsLogFile()
        {
            string folder = TestData.NewFolder();
            // The log file is created directly in the given folder, with entries tagged [Error] or
            // [Info].
            LogMessager.Init(folder);
            LogMessager.WriteError("disk is full");
            LogMessager.Write("plain message");

            string text = File.ReadAllText(LogMessager.LogFilePath);
            Assert.Equal(folder, Path.GetDirectoryName(LogMessager.LogFilePath));
            Assert.Contains("[Error] disk is full", text);
            Assert.Contains("[Info] plain message", text);
        }
    }
}
