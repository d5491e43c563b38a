using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Threading;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Tests;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.Utilities.APKModelConvert;
using AndroidTransfer.Utilities.DownLoadMedia;
using AndroidTransfer.Utilities.NewiCloud;
using SqliteDAO.DeviceData;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class BackupToAndroidTests : IDisposable
    {
        private readonly string backup = Path.Combine(Path.GetTempPath(), "a2-backup-" + Guid.NewGuid().ToString("N"));

        public BackupToAndroidTests()
        {
            Directory.CreateDirectory(backup);
        }

        public void Dispose()
        {
            try { Directory.Delete(backup, true); } catch (IOException) { }
        }

        private static string Key(string domainPath)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(domainPath))).Replace("-", "").ToLower();
            }
        }

        /// <summary>Puts a file into the backup under its key, in the iOS 10+ layout.</summary>
        private string AddFile(string domain, string relativePath, Action<string> write)
        {
            string key = Key(domain + "-" + relativePath);
            string folder = Path.Combine(backup, key.Substring(0, 2));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, key);
            write(path);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(backup, "Manifest.db")))
            {
                conn.Open();
                Exec(conn, "CREATE TABLE IF NOT EXISTS Files (fileID TEXT, domain TEXT, relativePath TEXT)");
                Exec(conn, "INSERT INTO Files VALUES ('" + key + "','" + domain + "','" + relativePath + "')");
            }
            return path;
        }

        private static void Exec(SQLiteConnection conn, string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void PhotosOfAnITunesBackupAreFoundWithTheirBackupFiles()
        {
            AddFile("CameraRollDomain", "Media/PhotoData/Photos.sqlite", path =>
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
                {
                    conn.Open();
                    Exec(conn, "CREATE TABLE ZGENERICASSET (Z_PK INTEGER, ZDIRECTORY TEXT, ZFILENAME TEXT, ZKIND INTEGER, ZWIDTH INTEGER, ZHEIGHT INTEGER, ZDATECREATED REAL, ZMODIFICATIONDATE REAL, ZDURATION REAL, ZTRASHEDSTATE INTEGER)");
                    Exec(conn, "INSERT INTO ZGENERICASSET VALUES (1,'DCIM/100APPLE','IMG_0001.JPG',0,4,3,1.0,1.0,0,0)");
                    Exec(conn, "INSERT INTO ZGENERICASSET VALUES (2,'DCIM/100APPLE','IMG_0002.MOV',1,4,3,2.0,2.0,5,0)");
                    Exec(conn, "INSERT INTO ZGENERICASSET VALUES (3,'DCIM/100APPLE','IMG_0003.JPG',0,4,3,3.0,3.0,0,1)");
                }
            });
            string photoFile = AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", path => File.WriteAllBytes(path, new byte[] { 1, 2, 3 }));

            PhotoDataDAL dal = new PhotoDataDAL(new Version(12, 4), backup);
            List<PhotoModel> reported = new List<PhotoModel>();
            dal.AnalysisProgressEvent += reported.Add;
            Assert.True(dal.InitNormalDataBase(backup));
            Assert.True(dal.QueryDataBaseData());

            // The trashed photo is left out; the video is flagged; only files the backup holds have a path.
            Assert.Equal(2, reported.Count);
            Assert.Equal(photoFile, reported[0].BackupPath);
            Assert.False(reported[0].IsVideo);
            Assert.True(reported[1].IsVideo);
            Assert.Equal("", reported[1].BackupPath);
        }

        [Fact]
        public void ContactsOfAnITunesBackupReachThePhoneWithTheirAddressCompanyAndJob()
        {
            AddFile("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", path =>
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
                {
                    conn.Open();
                    Exec(conn, "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY, First TEXT, Last TEXT, Middle TEXT, Nickname TEXT, Organization TEXT, Department TEXT, JobTitle TEXT, Note TEXT, Birthday TEXT, ModificationDate REAL, guid TEXT);" +
                        "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT);" +
                        "CREATE TABLE ABMultiValueLabel (value TEXT);CREATE TABLE ABMultiValueEntryKey (value TEXT);CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT);" +
                        "INSERT INTO ABPerson VALUES (1,'Ann',NULL,NULL,NULL,'Acme',NULL,'Engineer',NULL,NULL,0,'G1');" +
                        "INSERT INTO ABMultiValueLabel VALUES ('_$!<Home>!$_');INSERT INTO ABMultiValue VALUES (1,1,5,0,1,NULL);" +
                        "INSERT INTO ABMultiValueEntryKey VALUES ('Street');INSERT INTO ABMultiValueEntryKey VALUES ('City');" +
                        "INSERT INTO ABMultiValueEntry VALUES (1,1,'1 Ann St');INSERT INTO ABMultiValueEntry VALUES (1,2,'Annville')");
                }
            });
            // As the move reads the backup (BackupContactViewModel), converts each contact and imports them.
            ContactDataDAL dal = new ContactDataDAL(new Version(12, 4));
            Assert.True(dal.InitNormalDataBase(backup));
            Assert.True(dal.QueryDataBaseData());
            using (StandInPhone phone = new StandInPhone())
            {
                HttpContact contact = new HttpContact(phone.Address);
                Assert.Equal("0000", contact.Import(dal.ContactItemList.Select(APKModelConvertHelper.ConvertToContact).ToList()));

                HttpContactModel ann = contact.Query<List<HttpContactModel>>().Single();
                Assert.Equal("1 Ann St Annville", ann.addressData.Single().value);
                Assert.Equal(new[] { "Acme", "Engineer" }, new[] { ann.companyName.value, ann.companyJob.value });
            }
        }

        [Fact]
        public void AContactPhotoThatCannotBeDecodedIsSentUnscaled()
        {
            // Contact photos over 300,000 bytes are scaled before upload; one that is no image
            // is sent as it is instead of ending the upload thread.
            byte[] photo = Encoding.ASCII.GetBytes(new string('x', 300001));
            Assert.Same(photo, ImageHelper.GetScalingImageData(photo, 60, 60));
        }

        [Fact]
        public void ALocalFileIsReadWholeOrNotAtAll()
        {
            string part = Path.Combine(backup, "part.jpg");
            File.WriteAllBytes(part, new byte[] { 1, 2, 3 });
            byte[] data;
            ImageHelper.ReadLocalDataMap(part, 3, out data);
            Assert.Equal(new byte[] { 1, 2, 3 }, data);

            // A file that cannot be read (here: too big for one array) gives no data, not zeros.
            string big = Path.Combine(backup, "big.jpg");
            using (FileStream stream = new FileStream(big, FileMode.Create))
            {
                stream.SetLength(3L << 30);
            }
            ImageHelper.ReadLocalData(big, 3, out data);
            Assert.Null(data);
        }

        [Theory]
        [InlineData("package:com.example.app.pro", "0000")]
        [InlineData("package:com.example.app", "0002")]
        public void AnAppIsSkippedOnlyWhenThePhoneHasThatVeryPackage(string listed, string expected)
        {
            // A stand-in adb.exe beside the program: the phone lists one package, is attached and
            // takes the install.
            string adb = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe");
            File.WriteAllText(adb, "#!/bin/sh\ncase \"$*\" in\n*\"pm list packages\"*) printf '" + listed + "\\r\\n';;\n"
                + "*devices*) printf 'S1\\tdevice\\r\\n';;\n*install*) echo Success;;\nesac\n");
            Process.Start("chmod", "+x " + adb).WaitForExit();
            try
            {
                Assert.Equal(expected, AndroidAppHelper.InstallOrUpdateApp("S1", "com.example.app", "app.apk", ""));
            }
            finally
            {
                File.Delete(adb);
            }
        }

        [Fact]
        public void DownloadedICloudBackupGivesTheDatabasesItHolds()
        {
            string sms = AddFile("HomeDomain", "Library/SMS/sms.db", path => File.WriteAllText(path, "x"));
            CachesFileTool tool = CachesFileTool.getInstence();
            tool.InitDownloadConfig(backup);

            Assert.Equal(sms, tool.GetSMSDBPath()[DBTypeEnum.SMS]);
            // Not downloaded: no entry, so the category reads nothing.
            Assert.Empty(tool.GetContactDBPath());
        }

        [Fact]
        public void VideoAnalysisWithoutTheDownloaderReportsAnError()
        {
            string guid = Guid.NewGuid().ToString("N");
            string error = null;
            VideoDownloadManager.ErrorEventHandler handler = (g, message) => { if (g == guid) error = message; };
            VideoDownloadManager.instance.errorEvent += handler;
            try
            {
                VideoDownloadManager.instance.FetchURL("https://example.com/watch?v=1", guid);
            }
            finally
            {
                VideoDownloadManager.instance.errorEvent -= handler;
            }
            Assert.Contains(VideoDownloadManager.HelperProgram, error);
        }

        [Fact]
        public void TheDownloaderProgramIsReportedEndedOnceWhenItEnds()
        {
            // A line on its error stream is no exit: the analysis reads the result file only at exit.
            string written = Path.Combine(backup, "result.txt");
            List<bool> exits = new List<bool>();
            AsyncExe exe = new AsyncExe("guid");
            exe.ExitedEvent += id => { lock (exits) exits.Add(File.Exists(written)); };
            Assert.Equal("OK", exe.Run("/bin/sh", "-c \"echo warning >&2; sleep 1; echo x > '" + written + "'\""));
            for (int i = 0; i < 100 && !File.Exists(written); i++) Thread.Sleep(50);
            Thread.Sleep(500);
            Assert.Equal(new[] { true }, exits);
        }
    }
}
