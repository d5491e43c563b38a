using System;
using System.Collections.Generic;
using System.IO;
using AirBackupManager.Utility;
using ToolsHelper.Plist;
using Xunit;

namespace AirBackupManager.Tests
{
    public class BakcupToolsTests : IDisposable
    {
        private const string Serial = "SER123";
        private readonly string root = Path.Combine(Path.GetTempPath(), "AirBackupTests", Guid.NewGuid().ToString("N"));

        public BakcupToolsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A backup folder: Manifest.db, Info.plist with the iOS version and, when given, the
        /// predecessors; its creation time is set last, ageDays before now.
        /// </summary>
        private string MakeBackup(string name, string iosVersion, int ageDays, List<object> previous = null, bool? encrypted = null)
        {
            string dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            File.WriteAllBytes(Path.Combine(dir, "Manifest.db"), new byte[0]);
            var info = new Dictionary<string, object> { { "Product Version", iosVersion }, { "Last Backup Date", new DateTime(2024, 1, 2, 3, 4, 5) } };
            if (previous != null)
            {
                info["PreviousBackupIDList"] = previous;
            }
            PListReadWrite.writeXml(info, Path.Combine(dir, "Info.plist"));
            // The chain check reads "info.plist"; on a case-sensitive file system that is another file.
            if (!File.Exists(Path.Combine(dir, "info.plist")))
            {
                File.Copy(Path.Combine(dir, "Info.plist"), Path.Combine(dir, "info.plist"));
            }
            if (encrypted != null)
            {
                PListReadWrite.writeXml(new Dictionary<string, object> { { "IsEncrypted", encrypted.Value } }, Path.Combine(dir, "Manifest.plist"));
            }
            // Mono takes a folder's creation time from its change and write times.
            DateTime time = DateTime.Now.AddDays(-ageDays);
            Directory.SetCreationTime(dir, time);
            Directory.SetLastWriteTime(dir, time);
            return dir;
        }

        [Fact]
        public void LatestBackupIsTheNewestUsableFolderOfTheDevice()
        {
            MakeBackup(Serial + "_FullBackup_old", "12.1.2", 10);
            string expected = MakeBackup(Serial + "_FullBackup", "12.4", 5);
            MakeBackup(Serial + "_FullBackup_ios13", "13.0", 2);
            MakeBackup("OTHER_FullBackup", "12.4", 1);
            Directory.CreateDirectory(Path.Combine(root, Serial + "_FullBackup_empty"));

            Assert.Equal(expected, BakcupTools.GetLatestBackupPath(root, Serial, "12.0"));
        }

        [Fact]
        public void StaleWrongVersionAndIncompleteBackupsArePassedOver()
        {
            MakeBackup(Serial + "_FullBackup_stale", "12.4", 200);
            MakeBackup(Serial + "_FullBackup_ios13", "13.0", 1);
            Assert.Equal("", BakcupTools.GetLatestBackupPath(root, Serial, "12.4"));

            string full = MakeBackup(Serial + "_FullBackup", "12.4", 3);
            MakeBackup(Serial + "_Increase_broken", "12.4", 0, new List<object> { Serial + "_Gone" });
            Assert.Equal(full, BakcupTools.GetLatestBackupPath(root, Serial, "12.4"));

            string increase = MakeBackup(Serial + "_Increase_whole", "12.4", 0, new List<object> { Serial + "_FullBackup" });
            Directory.Delete(Path.Combine(root, Serial + "_Increase_broken"), true);
            Assert.Equal(increase, BakcupTools.GetLatestBackupPath(root, Serial, "12.4"));
            Assert.Equal("", BakcupTools.GetLatestBackupPath(root, Serial, "not a version"));
        }

        [Fact]
        public void BackupFolderAndEncryptionAreRead()
        {
            string encrypted = MakeBackup("enc", "12.4", 0, encrypted: true);
            string plain = MakeBackup("plain", "12.4", 0, encrypted: false);
            string noManifest = MakeBackup("nomanifest", "12.4", 0);

            Assert.True(BakcupTools.JudgeBackupIsEncrypt(encrypted));
            Assert.False(BakcupTools.JudgeBackupIsEncrypt(plain));
            Assert.False(BakcupTools.JudgeBackupIsEncrypt(noManifest));
            Assert.True(BakcupTools.JudgeIsBackupList(plain));
            File.Delete(Path.Combine(plain, "Manifest.db"));
            Assert.False(BakcupTools.JudgeIsBackupList(plain));
        }

        [Fact]
        public void BackupInfoIsRecordedInInfoPlist()
        {
            string dir = MakeBackup("record", "12.4", 0);

            BakcupTools.RecordBackupInfo("Product Version", "12.5", dir);
            BakcupTools.RecordBackupInfo("Backup Kind", "Wifi", dir);

            var info = (Dictionary<string, object>)PListReadWrite.readPlist(Path.Combine(dir, "info.plist"));
            Assert.Equal("12.5", info["Product Version"]);
            Assert.Equal("Wifi", info["Backup Kind"]);
            Assert.True(info.ContainsKey("Last Backup Date"));
        }

        [Fact]
        public void FinishedBackupIsCopiedToAFolderNamedByItsLastBackupDate()
        {
            string temp = MakeBackup("backupTemp", "12.4", 0);
            File.WriteAllText(Path.Combine(temp, "Snapshot.txt"), "data");
            string target = Path.Combine(root, Serial);

            string renamed = BakcupTools.GetRenameBackupFolder(temp, target);

            Assert.Equal(target + "_20240102030405_AirBackup", renamed);
            Assert.Equal("data", File.ReadAllText(Path.Combine(renamed, "Snapshot.txt")));
            long size = 0;
            BakcupTools.GetFolderSize(renamed, ref size);
            Assert.Equal(new DirectoryInfo(temp).GetFiles().Length, new DirectoryInfo(renamed).GetFiles().Length);
            Assert.True(size > 4);

            // A file named Media, under both names the copy may take, fails the copy of the Media
            // folder: the source path comes back, not the incomplete copy.
            Directory.CreateDirectory(Path.Combine(temp, "Media"));
            string other = Path.Combine(root, "OTHER");
            foreach (string date in new[] { "_20240102030405", new DirectoryInfo(temp).CreationTime.ToString("_yyyyMMddHHmmss") })
            {
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(other + date + "_AirBackup").FullName, "Media"), "");
            }
            Assert.Equal(temp, BakcupTools.GetRenameBackupFolder(temp, other));
        }
    }
}
