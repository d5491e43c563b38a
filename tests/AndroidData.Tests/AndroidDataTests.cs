using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AdHttpCommLibrary.Tests;
using Android.Data;
using Project.Enums.Data;
using Xunit;

namespace AndroidData.Tests
{
    public class AndroidDataTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh server and folder, and Dispose stops the server.
        /// </summary>
        private readonly StandInPhone _phone = new StandInPhone();

        public void Dispose()
        {
            _phone.Dispose();
        }

        [Fact]
        public void GetDataServiceMergesEveryCategoryAndReportsItsCount()
        {
            _phone.PhoneFile("/.records/contact.json", "[{\"id\":\"1\",\"displayname\":{\"value\":\"Ann\"},\"phoneData\":[{\"value\":\"555\"}]},{\"id\":\"2\",\"displayname\":{\"value\":\"Bob\"}}]");
            _phone.PhoneFile("/.records/calllog.json", "[{\"id\":\"1\",\"number\":\"555\",\"type\":\"1\",\"Date\":\"1000\",\"duration\":\"5\"},{\"id\":\"2\",\"number\":\"556\"},{\"id\":\"3\",\"number\":\"557\"}]");
            _phone.PhoneFile("/.records/sms.json", "[{\"id\":1,\"recipients\":[\"555\"],\"smsList\":[{\"body\":\"hi\"},{\"body\":\"yo\"}]},{\"id\":2,\"recipients\":[\"556\"],\"smsList\":[{\"body\":\"ok\"}]}]");
            _phone.PhoneFile("/DCIM/Camera/a.jpg", "a");
            _phone.PhoneFile("/DCIM/Camera/b.jpg", "b");
            _phone.PhoneFile("/DCIM/Screenshots/c.png", "c");
            _phone.PhoneFile("/Music/song.mp3", "m");
            _phone.PhoneFile("/Ringtones/ring.ogg", "r");

            var data = new Android.Data.AndroidData(_phone.Address);
            var events = new List<Tuple<DataCategory, int>>();
            // The lock guards against counts raised from several threads at once.
            data.QueryCompletedEvent += (category, count) => { lock (events) events.Add(Tuple.Create(category, count)); };

            var device = data.GetDataService(new List<DataCategory> { DataCategory.Contact, DataCategory.CallLog, DataCategory.Photo, DataCategory.SmsChat, DataCategory.Audio });

            // Five categories are asked for but six counts arrive, because Audio also reports
            // Ringtone.
            Assert.Equal(6, events.Count);
            var counts = events.ToDictionary(p => p.Item1, p => p.Item2);
            Assert.Equal(2, counts[DataCategory.Contact]);
            // Call log entries without a type, date or duration still count.
            Assert.Equal(3, counts[DataCategory.CallLog]);
            // Photos count across albums: two in Camera plus one in Screenshots.
            Assert.Equal(3, counts[DataCategory.Photo]);
            // SmsChat counts messages, not conversations: 2 + 1 = 3.
            Assert.Equal(3, counts[DataCategory.SmsChat]);
            // Audio counts only the music file; the ringtone is counted on its own.
            Assert.Equal(1, counts[DataCategory.Audio]);
            Assert.Equal(1, counts[DataCategory.Ringtone]);
            Assert.Equal(new[] { "Camera", "Screenshots" }, device.Album.Select(p => p.Name).OrderBy(p => p));
            // Bob has no phoneData, so only Ann's number is checked.
            Assert.Equal("555", device.Contact.Single(p => p.Name == "Ann").Phone.Single());
        }

        [Fact]
        public void DeviceThatDoesNotAnswerRaisesNoCountButMessages()
        {
            // With the server stopped, every request to the address fails.
            _phone.Dispose();
            var data = new Android.Data.AndroidData(_phone.Address);
            var events = new List<Tuple<DataCategory, int>>();
            data.QueryCompletedEvent += (category, count) => { lock (events) events.Add(Tuple.Create(category, count)); };

            var device = data.GetDataService(new List<DataCategory> { DataCategory.Contact, DataCategory.SmsChat });

            // Only SmsChat reports, with 0; Contact raises no count at all.
            Assert.Equal(Tuple.Create(DataCategory.SmsChat, 0), events.Single());
            Assert.Empty(device.Contact);
        }

        [Fact]
        public void RestoreUploadsRecordsAndFilesAndCopiesOnThePhone()
        {
            // The PC-side folder lies beside the server's folder, not in it, and is deleted in
            // finally.
            string local = Path.Combine(_phone.Folder + "-pc", "Contact");
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, "contacts.vcf"), "BEGIN:VCARD");
            try
            {
                var restore = new HttpRestore(_phone.Address, true);
                // The relative path is kept under /.restore/contact/ on the phone.
                Assert.True(restore.UploadInfo(null, DataCategory.Contact, Path.GetDirectoryName(local), "Contact/contacts.vcf"));
                Assert.Equal("BEGIN:VCARD", File.ReadAllText(_phone.Server.Storage.Resolve("/.restore/contact/Contact/contacts.vcf")));

                // A space in the phone path must survive the request.
                Assert.True(restore.UploadFile(null, new MemoryStream(new byte[] { 1, 2, 3 }), "/Download/a b.bin"));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(_phone.Server.Storage.Resolve("/Download/a b.bin")));

                // This overload copies a file already on the phone; a missing source gives false.
                Assert.True(restore.UploadFile("/Download/a b.bin", "/Backup/c.bin"));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(_phone.Server.Storage.Resolve("/Backup/c.bin")));
                Assert.False(restore.UploadFile("/Download/none.bin", "/Backup/d.bin"));
            }
            finally
            {
                Directory.Delete(_phone.Folder + "-pc", true);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PauseHoldsAnUploadUntilResumedAndSkipEndsIt(bool skip)
        {
            var restore = new HttpRestore(_phone.Address, true);
            var firstBlock = new ManualResetEvent(false);
            int blocks = 0;
            restore.UploadSizeEvent += (task, size) =>
            {
                // Only the first block pauses, so any further block would show in the count.
                if (Interlocked.Increment(ref blocks) == 1)
                {
                    restore.PauseThread();
                    firstBlock.Set();
                }
            };
            bool? result = null;
            // Without a leading slash the phone file still lands at /big.bin.
            var upload = new Thread(() => result = restore.UploadFile("task", new MemoryStream(new byte[1024 * 1024]), "big.bin"));
            upload.Start();

            Assert.True(firstBlock.WaitOne(10000));
            // The sleep gives an upload that did not stop time to send another block; blocks stays
            // 1 only if the pause holds.
            Thread.Sleep(300);
            Assert.Equal(1, blocks);
            if (skip) restore.SkipThread(null, null); else restore.ResumeThread();
            Assert.True(upload.Join(20000));

            // Skip makes the upload return false and leave no file; resume lets it finish.
            Assert.Equal(!skip, result);
            Assert.Equal(!skip, File.Exists(_phone.Server.Storage.Resolve("/big.bin")));
        }
    }
}
