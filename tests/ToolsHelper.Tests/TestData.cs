using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using ToolsHelper.Plist;

namespace ToolsHelper.Tests
{
    /// <summary>
    /// Builds small backups for the tests: temp folders, Manifest.db files, AES data.
    /// </summary>
    internal static class TestData
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so every call makes a folder of
            // its own.
            string path = Path.Combine(Path.GetTempPath(), "thtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static byte[] Random(int length)
        {
            byte[] data = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(data);
            return data;
        }

        public static byte[] AesCbc(byte[] data, byte[] key, byte[] iv, bool pad, bool encrypt = true)
        {
            // With pad false the data must be a whole number of 16-byte blocks, or
            // TransformFinalBlock throws.
            using (var aes = new RijndaelManaged { Key = key, IV = iv, Mode = CipherMode.CBC, Padding = pad ? PaddingMode.PKCS7 : PaddingMode.None })
            {
                var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// RFC 3394 key wrap.
        /// </summary>
        public static byte[] AesWrap(byte[] kek, byte[] key)
        {
            // The key length must be a multiple of 8. n is the number of 64-bit blocks: a 32-byte
            // key gives n = 4 and a 40-byte result.
            int n = key.Length / 8;
            // A6 repeated eight times is the initial integrity value of the wrap.
            byte[] a = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };
            byte[] r = (byte[])key.Clone();
            using (var aes = new RijndaelManaged { Key = kek, Mode = CipherMode.ECB, Padding = PaddingMode.None })
            using (var enc = aes.CreateEncryptor())
            {
                // Six rounds, j = 0..5, each passing over all n blocks.
                for (int j = 0; j <= 5; j++)
                {
                    for (int i = 1; i <= n; i++)
                    {
                        byte[] block = new byte[16];
                        Array.Copy(a, block, 8);
                        Array.Copy(r, 8 * (i - 1), block, 8, 8);
                        byte[] b = enc.TransformFinalBlock(block, 0, 16);
                        // The step counter starts at 1: with n = 4, j = 2 and i = 3 it is 11.
                        long t = (long)n * j + i;
                        Array.Copy(b, a, 8);
                        // t is XORed big-endian into the last bytes of A, so byte 7 takes bits
                        // 0-7.
                        for (int k = 0; k < 8; k++)
                            a[7 - k] ^= (byte)(t >> (8 * k));
                        Array.Copy(b, 8, r, 8 * (i - 1), 8);
                    }
                }
            }
            byte[] result = new byte[8 + key.Length];
            Array.Copy(a, result, 8);
            Array.Copy(r, 0, result, 8, r.Length);
            return result;
        }

        public static byte[] BigEndian(int value)
        {
            // Most significant byte first: 3 gives 00 00 00 03.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// The MBFile keyed archive stored in Manifest.db's file column.
        /// </summary>
        public static byte[] FileBlob(string relativePath, long size, byte[] encryptionKey = null, int protectionClass = 0)
        {
            // The CF$UID values are indexes into $objects: 1 is this dictionary, 2 the path string
            // and 3 the class entry.
            var file = new Dictionary<string, object>
            {
                { "$class", new Dictionary<string, object> { { "CF$UID", 3 } } },
                { "RelativePath", new Dictionary<string, object> { { "CF$UID", 2 } } },
                { "Size", size },
                { "Mode", 33188 },
                { "ProtectionClass", protectionClass }
            };
            // The order of this list is fixed by the UIDs above, and index 0 is "$null".
            var objects = new List<object> { "$null", file, relativePath, new Dictionary<string, object> { { "$classname", "MBFile" }, { "$classes", new List<object> { "MBFile", "NSObject" } } } };
            if (encryptionKey != null)
            {
                // UID 4 is valid only because the key object is appended as the fifth entry, right
                // below.
                file["EncryptionKey"] = new Dictionary<string, object> { { "CF$UID", 4 } };
                objects.Add(new Dictionary<string, object> { { "NS.data", encryptionKey } });
            }
            var archive = new Dictionary<string, object>
            {
                { "$archiver", "NSKeyedArchiver" },
                { "$version", 100000 },
                { "$top", new Dictionary<string, object> { { "root", new Dictionary<string, object> { { "CF$UID", 1 } } } } },
                { "$objects", objects }
            };
            return PListReadWrite.writeBinary(archive);
        }

        /// <summary>
        /// A Manifest.db in the iOS 10 schema holding the given rows (fileID, domain, path, flags, file).
        /// </summary>
        public static void CreateManifestDb(string path, params (string fileID, string domain, string relativePath, int flags, byte[] file)[] rows)
        {
            using (var conn = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Properties is left empty; only Files receives rows.
                    cmd.CommandText = "CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB); CREATE TABLE Properties (key TEXT PRIMARY KEY, value BLOB);";
                    cmd.ExecuteNonQuery();
                    foreach (var row in rows)
                    {
                        cmd.CommandText = "INSERT INTO Files VALUES (@id, @domain, @path, @flags, @file)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id", row.fileID);
                        cmd.Parameters.AddWithValue("@domain", row.domain);
                        cmd.Parameters.AddWithValue("@path", row.relativePath);
                        cmd.Parameters.AddWithValue("@flags", row.flags);
                        cmd.Parameters.AddWithValue("@file", row.file);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // Clears pooled connections so the database file can be read or encrypted straight
            // afterwards.
            SQLiteConnection.ClearAllPools();
        }
    }
}
