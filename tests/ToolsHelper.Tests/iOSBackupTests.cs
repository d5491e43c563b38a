using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using calriVio.Core.BackupDecryption;
using iOSBackup.Manifest;
using iOSBackup.Manifest.Model;
using ToolsHelper.Plist;
using Xunit;

namespace ToolsHelper.Tests
{
    public class iOSBackupTests
    {
        [Fact]
        public void ManifestDBListsRecordsByDomainAndFileID()
        {
            string backup = TestData.NewFolder();
            string notes = ManifestDB.BuildFileKey("HomeDomain", "Library/Notes/notes.sqlite");
            string app = ManifestDB.BuildFileKey("AppDomain-net.whatsapp.WhatsApp", "Documents/ChatStorage.sqlite");
            byte[] key = TestData.Random(44);
            TestData.CreateManifestDb(Path.Combine(backup, "Manifest.db"),
                (notes, "HomeDomain", "Library/Notes/notes.sqlite", 1, TestData.FileBlob("Library/Notes/notes.sqlite", 5, key, 3)),
                (app, "AppDomain-net.whatsapp.WhatsApp", "Documents/ChatStorage.sqlite", 1, TestData.FileBlob("Documents/ChatStorage.sqlite", 9)),
                ("0000000000000000000000000000000000000000", "HomeDomain", "Library", 2, null));

            var records = new ManifestDB(backup).QueryRecords();
            Assert.Equal(2, records.Count); // the row without a file blob is dropped
            Assert.Equal(key, records.Single(r => r.key == notes).Encryption_Key);
            Assert.Equal(3, records.Single(r => r.key == notes).ProtectionClass);

            Assert.Equal(new[] { notes }, ManifestDB.QueryRecordByDomain(backup, "HomeDomain").Select(r => r.key));
            Assert.Equal(new[] { app }, ManifestDB.QueryRecordByLikeDomain(Path.Combine(backup, "Manifest.db"), "whatsapp").Select(r => r.key));
            Assert.Equal("Documents/ChatStorage.sqlite", new ManifestDB(backup).QueryRecordByFileID(app.ToUpper()).Path);
        }

        [Fact]
        public void UnlockKeyKeepsANewPasswordForTheSameKeyAfterRestart()
        {
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestData.NewFolder());
            try
            {
                Func<BackupUnlockKey> start = () => (BackupUnlockKey)Activator.CreateInstance(typeof(BackupUnlockKey), true);
                byte[] key = TestData.Random(32);
                start().Add("ABC", "old", key);
                start().Add("abc", "new", key);
                Assert.Equal(key, start().Get("abc", "new"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            }
        }

        [Fact]
        public void WhatsAppRecordPointsItsHashAndClassAtTheRightObjects()
        {
            var builder = Activator.CreateInstance(typeof(ManifestDB).Assembly.GetType("iOSBackup.Manifest.FileByteBuilder.FBBWhatsApp"), true);
            byte[] sha1 = TestData.Random(20);
            var archive = (Dictionary<string, object>)builder.GetType().GetMethod("OnBuild", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(builder, new object[] { new MBFileRecord { Path = "Documents/ChatStorage.sqlite" }, new FileByteParameter { SHA1 = sha1 } });
            var objects = (List<object>)archive["$objects"];
            var file = (Dictionary<string, object>)objects[1];
            Func<string, Dictionary<string, object>> target = name => (Dictionary<string, object>)objects[(int)((Dictionary<string, object>)file[name])["CF$UID"]];
            Assert.Equal(sha1, target("ExtendedAttributes")["NS.data"]);
            Assert.Equal("MBFile", target("$class")["$classname"]);
        }

        /// <summary>
        /// An iOS 10+ encrypted backup: class keys wrapped under the password key, Manifest.db and
        /// one file encrypted under keys wrapped by those class keys.
        /// </summary>
        private static string MakeEncryptedBackup(string password, byte[] content, out string fileID)
        {
            string backup = TestData.NewFolder();
            byte[] dpsl = TestData.Random(20), salt = TestData.Random(20);
            byte[] passcodeKey;
            using (var step1 = new HMACSHA256(Encoding.UTF8.GetBytes(password)))
                passcodeKey = Pbkdf2(step1, dpsl, 3);
            passcodeKey = new Rfc2898DeriveBytes(passcodeKey, salt, 5).GetBytes(32);
            byte[] class3 = TestData.Random(32), class4 = TestData.Random(32);

            var bag = new List<byte>();
            void Tag(string tag, byte[] value) { bag.AddRange(Encoding.ASCII.GetBytes(tag)); bag.AddRange(TestData.BigEndian(value.Length)); bag.AddRange(value); }
            Tag("VERS", TestData.BigEndian(3)); Tag("TYPE", TestData.BigEndian(1)); Tag("UUID", TestData.Random(16));
            Tag("WRAP", TestData.BigEndian(0)); Tag("SALT", salt); Tag("ITER", TestData.BigEndian(5));
            Tag("DPWT", TestData.BigEndian(1)); Tag("DPIC", TestData.BigEndian(3)); Tag("DPSL", dpsl);
            foreach (var cls in new[] { (3, class3), (4, class4) })
            {
                Tag("UUID", TestData.Random(16)); Tag("CLAS", TestData.BigEndian(cls.Item1)); Tag("WRAP", TestData.BigEndian(2));
                Tag("KTYP", TestData.BigEndian(0)); Tag("WPKY", TestData.AesWrap(passcodeKey, cls.Item2));
            }

            fileID = ManifestDB.BuildFileKey("HomeDomain", "Library/secret.txt");
            byte[] fileKey = TestData.Random(32);
            byte[] wrappedFileKey = BitConverter.GetBytes(3).Concat(TestData.AesWrap(class3, fileKey)).ToArray();
            string plainDb = Path.Combine(TestData.NewFolder(), "Manifest.db");
            TestData.CreateManifestDb(plainDb, (fileID, "HomeDomain", "Library/secret.txt", 1, TestData.FileBlob("Library/secret.txt", content.Length, wrappedFileKey, 3)));

            byte[] dbKey = TestData.Random(32);
            File.WriteAllBytes(Path.Combine(backup, "Manifest.db"), TestData.AesCbc(File.ReadAllBytes(plainDb), dbKey, new byte[16], true));
            Directory.CreateDirectory(Path.Combine(backup, fileID.Substring(0, 2)));
            File.WriteAllBytes(Path.Combine(backup, fileID.Substring(0, 2), fileID), TestData.AesCbc(content, fileKey, new byte[16], true));
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "IsEncrypted", true },
                { "BackupKeyBag", bag.ToArray() },
                { "ManifestKey", BitConverter.GetBytes(4).Concat(TestData.AesWrap(class4, dbKey)).ToArray() }
            }, Path.Combine(backup, "Manifest.plist"));
            return backup;
        }

        private static byte[] Pbkdf2(HMAC hmac, byte[] salt, int iterations)
        {
            byte[] u = hmac.ComputeHash(salt.Concat(new byte[] { 0, 0, 0, 1 }).ToArray());
            byte[] t = (byte[])u.Clone();
            for (int i = 1; i < iterations; i++)
            {
                u = hmac.ComputeHash(u);
                for (int j = 0; j < t.Length; j++) t[j] ^= u[j];
            }
            return t;
        }

        [Fact]
        public void EncryptedBackupIsDecryptedWithTheRightPasswordOnly()
        {
            byte[] content = Encoding.UTF8.GetBytes("the secret note of this backup");
            string backup = MakeEncryptedBackup("p@ss", content, out string fileID);

            Assert.False(new DecriptionAbove4(backup).VerifyPassword("wrong"));
            var decryption = new DecriptionAbove4(backup);
            Assert.True(decryption.VerifyPassword("p@ss"));

            string unlocked = TestData.NewFolder();
            decryption.DecryptManifestDB(Path.Combine(backup, "Manifest.db"), Path.Combine(unlocked, "Manifest.db"));
            var records = new ManifestDB(backup, unlocked, (source, target) => target).QueryRecords();
            Assert.Equal(fileID, records.Single().key);

            int progress = 0;
            decryption.ProgressDetailEvent += (current, total) => progress = current;
            decryption.targetDir = unlocked;
            decryption.isOverTenVersion = true;
            decryption.DoDecription(records);
            Assert.Equal(1, progress);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(unlocked, fileID.Substring(0, 2), fileID)));

            // A file of a class the keybag holds no key for leaves no empty file behind.
            records.Single().ProtectionClass = 1;
            string locked = Path.Combine(unlocked, "locked");
            decryption.DecryptSingleFile(records.Single(), Path.Combine(backup, fileID.Substring(0, 2), fileID), locked, true);
            Assert.False(File.Exists(locked));

            // A second check of the same password is answered from the key cache; a wrong one is refused.
            Assert.True(new DecriptionAbove4(backup).VerifyPassword("p@ss"));
            Assert.False(new DecriptionAbove4(backup).VerifyPassword("other"));
        }

        /// <summary>
        /// Blob of the old format: type, size, IV, the file key encrypted with the auth key, then the data.
        /// </summary>
        private static byte[] Blob(byte[] data, byte[] authKey)
        {
            byte[] iv = TestData.Random(16), fileKey = TestData.Random(32);
            byte[] wrapped = TestData.AesCbc(fileKey.Concat(new byte[16]).ToArray(), authKey, iv, false);
            return new byte[] { 0, 1, 0, 48 }.Concat(iv).Concat(wrapped).Concat(TestData.AesCbc(data, fileKey, iv, true)).ToArray();
        }

        [Fact]
        public void OldFormatFileIsDecrypted()
        {
            string backup = TestData.NewFolder();
            byte[] salt = TestData.Random(8), iv = TestData.Random(16), authKey = TestData.Random(32);
            byte[] key = new Rfc2898DeriveBytes("old", salt, 2000).GetBytes(32);
            byte[] auth = authKey.Concat(SHA1.Create().ComputeHash(authKey)).Concat(new byte[12]).ToArray();
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "IsEncrypted", true },
                { "AuthData", salt.Concat(iv).Concat(TestData.AesCbc(auth, key, iv, false)).ToArray() }
            }, Path.Combine(backup, "Manifest.plist"));
            byte[] content = Encoding.UTF8.GetBytes("old backup file");
            byte[] metadata = PListReadWrite.writeBinary(new Dictionary<string, object> { { "Path", "Library/LockoutState" }, { "Domain", "HomeDomain" } });
            string mdinfo = Path.Combine(backup, "0983d81b.mdinfo");
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "IsEncrypted", true }, { "Metadata", Blob(metadata, authKey) } }, mdinfo);
            File.WriteAllBytes(Path.ChangeExtension(mdinfo, ".mddata"), Blob(content, authKey));

            Assert.False(new DecriptionBelow4(backup).VerifyPassword("new"));
            var decryption = new DecriptionBelow4(backup);
            Assert.True(decryption.VerifyPassword("old"));
            string target = Path.Combine(TestData.NewFolder(), "LockoutState");
            decryption.DecryptSingleFile(mdinfo, target);
            Assert.Equal(content, File.ReadAllBytes(target));
        }
    }
}
