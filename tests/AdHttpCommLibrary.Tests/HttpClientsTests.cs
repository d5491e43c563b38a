using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Apk;
using AdHttpCommLibrary.Communicate.Audio;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Communicate.iBook;
using AdHttpCommLibrary.Communicate.Permission;
using AdHttpCommLibrary.Communicate.Photo;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;
using CommonModelLibrary.WindowModel;
using Xunit;

namespace AdHttpCommLibrary.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own phone and its own PC
    /// folder, and Dispose removes both.
    /// </summary>
    public class HttpClientsTests : IDisposable
    {
        private readonly StandInPhone phone = new StandInPhone();
        /// <summary>
        /// A fresh folder name for each test keeps exports from different tests or runs apart. Some
        /// tests never create the folder.
        /// </summary>
        private readonly string pcFolder = Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            phone.Dispose();
            // Deleting a folder that was never created throws DirectoryNotFoundException, which is
            // an IOException, so the catch covers that case as well.
            try { Directory.Delete(pcFolder, true); } catch (IOException) { }
        }

        private static HttpContactModel Contact(string name, string number)
        {
            return new HttpContactModel
            {
                displayname = new HttpStringValues { value = name },
                phoneData = new List<HttpLableValues> { new HttpLableValues { labletype = "2", value = number } }
            };
        }

        [Fact]
        public void Contacts_ImportWithHeadImage_ListEditDelete()
        {
            HttpContact contact = new HttpContact(phone.Address);
            HttpContactModel ann = Contact("Ann", "123");
            string headId;
            // "0000" is the success code these clients return. The head image goes up first
            // because the contact refers to it by the id the upload returns.
            Assert.Equal("0000", contact.UploadContatHeadImg(new byte[] { 1, 2, 3 }, out headId));
            ann.headImage = new HttpStringValues { value = headId };
            int succeeded = 0;
            contact.SingleTransferSuccessEvent += (ok, count, total) => succeeded += ok ? count : 0;

            Assert.Equal("0000", contact.Import(new List<HttpContactModel> { ann, Contact("Bob", "456") }));
            // Distinct skips a contact the phone already has.
            contact.Distinct();
            contact.Import(new List<HttpContactModel> { Contact("Ann", "123") });

            List<HttpContactModel> listed = contact.Query<List<HttpContactModel>>();
            Assert.Equal(new[] { "Ann", "Bob" }, listed.Select(p => p.displayname.value));
            Assert.Equal(headId, listed[0].headImage.value);
            Assert.Equal("123", listed[0].phoneData[0].value);
            // Two contacts come from the first import and one from the repeated Ann. Distinct
            // keeps that Ann out of the list, yet it is still counted as transferred.
            Assert.Equal(3, succeeded);

            listed[1].note = new HttpStringValues { value = "friend" };
            Assert.Equal("0000", contact.Edit(new List<HttpContactModel> { listed[1] }));
            List<string> deletedIds = new List<string>();
            contact.SingleDeleteADTrackEvent += id => deletedIds.Add(id);
            contact.Delete(new List<HttpContactModel> { listed[0] });

            listed = contact.Query<List<HttpContactModel>>();
            Assert.Equal("Bob", Assert.Single(listed).displayname.value);
            Assert.Equal("friend", listed[0].note.value);
            // The delete event carries the deleted contact's id, which is "1" for Ann here.
            Assert.Equal(new[] { "1" }, deletedIds);
        }

        [Fact]
        public void Messages_ImportAfterAskingToBeTheDefaultSmsApp()
        {
            // A transfer asks the phone to make its app the default SMS app, then sends each
            // thread after its attachments.
            Assert.Equal("0000", new HttpGrantedPermission(phone.Address).CheckIsSetSMSImport(true));
            HttpSMS sms = new HttpSMS(phone.Address);
            // A picture added from the PC, and one copied from another phone (its path there).
            HttpPartModel picture = new HttpPartModel { name = "a.jpg", _data = new byte[] { 1, 2, 3 } };
            HttpPartModel copied = new HttpPartModel { name = "b.jpg", _data = new byte[] { 4, 5, 6 }, attachmentUrl = "/.attachments/on-phone-a.jpg" };
            foreach (HttpPartModel part in new[] { picture, copied })
            {
                string id;
                Assert.Equal("0000", sms.UploadSMSAtta(part, out id));
                // Import refers to each attachment by the id its upload returned, so that id
                // replaces the file name before the thread is sent.
                part.name = id;
            }
            HttpSMSModel hello = new HttpSMSModel { address = "123", body = "hello", partList = new List<HttpPartModel> { picture, copied } };
            Assert.Equal("0000", sms.Import(new List<HttpThreadsEntity> { new HttpThreadsEntity { threadsname = "Ann", smsList = new List<HttpSMSModel> { hello } } }));

            HttpSMSModel listed = Assert.Single(Assert.Single(sms.Query<List<HttpThreadsEntity>>()).smsList);
            Assert.Equal("hello", listed.body);
            // The message page reads each picture by its attachmentUrl.
            Assert.Equal(new byte[] { 1, 2, 3 }, sms.GetMsgAttachment(listed.partList[0].attachmentUrl));
            // The copied picture returns the uploaded bytes, not what lay at its path on the other
            // phone.
            Assert.Equal(new byte[] { 4, 5, 6 }, sms.GetMsgAttachment(listed.partList[1].attachmentUrl));
        }

        [Fact]
        public void Photos_QueryPagesAndExportKeepsDate()
        {
            string a = phone.PhoneFile("/DCIM/Camera/a.jpg", "photo-a");
            phone.PhoneFile("/DCIM/Camera/b.jpg", "photo-b");
            phone.PhoneFile("/DCIM/Trip/c.jpg", "photo-c");
            DateTime taken = new DateTime(2020, 5, 6, 7, 8, 9);
            File.SetLastWriteTime(a, taken);
            HttpPhoto photo = new HttpPhoto(phone.Address);

            List<HttpPhotoAlbumModel> albums = photo.Query<List<HttpPhotoAlbumModel>>();
            // An album is named after its folder, and its count is the number of photos in that
            // folder.
            Assert.Equal(new[] { "Camera:2", "Trip:1" }, albums.Select(p => p.name + ":" + p.count));
            HttpPhotoRoot first = photo.QueryList<HttpPhotoRoot>("Camera", 0, 1);
            // With a page size of 1, start is the offset of the next page, and -1 means there are
            // no further pages.
            HttpPhotoRoot last = photo.QueryList<HttpPhotoRoot>("Camera", first.start, 1);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, first.list.Concat(last.list).Select(p => p.name));
            Assert.Equal(-1, last.start);

            // IsKeepCreateDate gives the exported file the modification time of the phone's file.
            // With isGetPath set, exportPath holds the last file exported.
            photo.IsKeepCreateDate = true;
            photo.isGetPath = true;
            List<string> items = new List<string>();
            photo.SingleTransferItemEvent += name => items.Add(name);
            Assert.Equal("0000", photo.Export(pcFolder, first.list.Concat(last.list).ToList()));

            Assert.Equal(new[] { "a.jpg", "b.jpg" }, items);
            Assert.Equal("photo-a", File.ReadAllText(Path.Combine(pcFolder, "a.jpg")));
            Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(pcFolder, "a.jpg")));
            Assert.Equal(Path.Combine(pcFolder, "b.jpg"), photo.exportPath);
            // A second export of the same photo does not overwrite the first.
            photo.Export(pcFolder, first.list[0]);
            Assert.True(File.Exists(Path.Combine(pcFolder, "a(1).jpg")));
        }

        [Fact]
        public void Photos_ImportToAlbum_HideShowAndDelete()
        {
            Directory.CreateDirectory(pcFolder);
            string local = Path.Combine(pcFolder, "new.jpg");
            File.WriteAllText(local, "new");
            HttpPhoto photo = new HttpPhoto(phone.Address);

            // Importing into an album puts the file in a folder of that name under /DCIM (see the
            // path at deletion).
            Assert.Equal("0000", photo.ImportDocument(new List<string> { local }, "Holiday", true));
            HttpPhotoModel imported = Assert.Single(photo.QueryList<HttpPhotoRoot>("Holiday", 0, 10).list);

            photo.Hide(new List<HttpPhotoModel> { imported });
            // The hidden photos come back as the album the program knows by its title (photoView_id_7).
            HttpPhotoAlbumModel hidden = Assert.Single(photo.Query<List<HttpPhotoAlbumModel>>());
            Assert.Equal("Hidden", hidden.name);
            // Hidden photos are listed through the hidden album's id, and Show returns them to the
            // album they came from.
            photo.Show(photo.QueryList<HttpPhotoRoot>(hidden.albumId, 0, 10).list);
            Assert.Equal("Holiday", Assert.Single(photo.Query<List<HttpPhotoAlbumModel>>()).name);

            List<string> deleted = new List<string>();
            photo.SingleDeleteADTrackEvent += id => deleted.Add(id);
            photo.Delete(new List<HttpPhotoModel> { imported });
            Assert.Equal(new[] { "/DCIM/Holiday/new.jpg" }, deleted);
            Assert.False(File.Exists(phone.Server.Storage.Resolve("/DCIM/Holiday/new.jpg")));
        }

        [Fact]
        public void Photos_LoadedAlbumIsRenamedThenDeleted()
        {
            phone.PhoneFile("/DCIM/Trip/a.jpg", "a");
            phone.PhoneFile("/DCIM/Trip/b.jpg", "b");
            HttpPhoto photo = new HttpPhoto(phone.Address);
            List<bool> reported = new List<bool>();
            photo.SingleTransferSuccessEvent += (ok, count, total) => reported.Add(ok);

            // As the photo page renames a loaded album: its folder on the internal storage.
            HttpPhotoModel first = photo.QueryList<HttpPhotoRoot>("Trip", 0, 10).list[0];
            // Photo urls are relative to the storage root, while the rename takes full folder
            // paths. For "/DCIM/Trip/a.jpg" this gives "/storage/emulated/0/DCIM/Trip".
            string folder = "/storage/emulated/0" + first.url.Substring(0, first.url.LastIndexOf('/'));
            Assert.Equal("0000", photo.RenameAlbumGroup(folder, folder.Replace("Trip", "Beach")));
            Assert.Equal("Beach", Assert.Single(photo.Query<List<HttpPhotoAlbumModel>>()).name);

            // And deletes the album: the ids of its photos.
            photo.Delete(photo.QueryList<HttpPhotoRoot>("Beach", 0, 10).list.Select(p => p.id).ToList());
            Assert.Empty(photo.Query<List<HttpPhotoAlbumModel>>());
            Assert.Equal(new[] { true, true }, reported);
        }

        [Fact]
        public void Apps_InstallListExportUninstall()
        {
            Directory.CreateDirectory(pcFolder);
            string apk = Path.Combine(pcFolder, "com.example.notes.apk");
            File.WriteAllText(apk, "apk-bytes");
            HttpApp app = new HttpApp(phone.Address);

            Assert.Equal("0000", app.InstallApk(apk));
            HttpAppModel installed = Assert.Single(app.Query<List<HttpAppModel>>());
            Assert.Equal("com.example.notes", installed.pname);

            string backup = Path.Combine(pcFolder, "backup");
            // Export creates the folder it is given and names each file after the app's package
            // name plus ".apk".
            Assert.Equal("0000", app.Export(backup, new List<HttpAppModel> { installed }));
            Assert.Equal("apk-bytes", File.ReadAllText(Path.Combine(backup, "com.example.notes.apk")));

            app.Delete(installed.pname);
            Assert.Empty(app.Query<List<HttpAppModel>>());

            // The add-apps and copy-to-phone paths install by importing the apk.
            Assert.Equal("0000", app.Import(new List<string> { apk }));
            Assert.Equal("com.example.notes", Assert.Single(app.Query<List<HttpAppModel>>()).pname);
        }

        [Fact]
        public void Documents_QueryRaisesEachFile_FolderOperations()
        {
            phone.PhoneFile("/Download/a.zip", "zip");
            phone.PhoneFile("/Books/b.epub", "book");
            // The phone's own settings (device information, permissions) are none of its files.
            int status;
            ARMonitorHttpWifiDevice.RequestDeviceBaseInfo(phone.Address, out status);
            new AdHttpCommLibrary.Communicate.Permission.HttpGrantedPermission(phone.Address).CheckDevicePermisson();
            HttpDocument document = new HttpDocument(phone.Address);
            List<HttpDocumentModel> seen = new List<HttpDocumentModel>();
            document.DocumentChangedEvent += seen.Add;

            document.Query<HttpDocumentModel>();
            // Files are raised in ordinal path order, and parentName carries the file's category.
            Assert.Equal(new[] { "/Books/b.epub:BOOK", "/Download/a.zip:COMPRESSED" }, seen.Select(p => p.filePath + ":" + p.parentName));
            Assert.Equal("/Download/a.zip", Assert.Single(document.SearchFile<HttpDocumentRoot>("zip", 0, 10).list).filePath);

            Assert.Equal("0000", document.CreateFolder("/Download", "Old"));
            // seen[1] is a.zip, going by the order asserted above.
            Assert.Equal("0000", document.MoveFileOrFolder(seen[1], "/Download/Old"));
            // Renaming a folder takes its contents along, so a.zip ends up under Archive.
            Assert.Equal("0000", document.RenameFileOrFolder("/Download/Old", "/Download/Archive"));
            HttpDocumentRoot root = document.QueryList<HttpDocumentRoot>("/Download/Archive", 0, 10);
            Assert.Equal("/Download/Archive/a.zip", Assert.Single(root.list).filePath);
        }

        [Fact]
        public void Documents_FileManagerGroupsAndDocumentCategoryFindTheirFiles()
        {
            string[] files = { "/Download/report.pdf", "/DCIM/Camera/a.jpg", "/Music/b.mp3", "/Movies/c.mp4", "/Download/d.apk", "/Download/e.7z" };
            string[] office = { "/Documents/letter.docx", "/Documents/sheet.xlsx", "/Documents/slides.pptx" };
            foreach (string file in files.Concat(office))
            {
                phone.PhoneFile(file, "x");
            }
            HttpDocument document = new HttpDocument(phone.Address);
            Func<string, IEnumerable<string>> search = group => document.SearchFile<HttpDocumentRoot>(group, 0, 100).list.Select(p => p.filePath);

            Assert.Equal(files.Concat(office).OrderBy(p => p, StringComparer.Ordinal), search("all"));
            // Each group finds exactly one file here, in the same order as the files after the
            // pdf.
            Assert.Equal(files.Skip(1), new[] { "image", "audio", "video", "apk", "zip" }.Select(p => Assert.Single(search(p))));
            // The document group and the Document category list documents wherever they lie, Word, Excel and PowerPoint files too.
            string[] documents = office.Concat(files.Take(1)).ToArray();
            // Ordinal order puts "/Documents" ahead of "/Download" ('c' comes before 'w'), so the
            // Office files come before report.pdf.
            Assert.Equal(documents, search("document"));
            Assert.Equal(documents, new HttpiBook(phone.Address).Query<List<HttpDocumentModel>>().Select(p => p.filePath));
        }

        [Fact]
        public void Media_ArtworkIsThePictureTheFileHolds()
        {
            byte[] cover = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            phone.PhoneFile("/Music/b.mp3", "no tag");
            File.WriteAllBytes(phone.Server.Storage.Resolve("/Music/a.mp3"), Id3WithPicture(cover));
            HttpAudio audio = new HttpAudio(phone.Address);
            List<HttpAudioModel> songs = audio.Query<List<HttpAudioModel>>();

            // The songs are listed a.mp3 first. A file with no tag gives an empty array, not null.
            Assert.Equal(cover, audio.QueryAudioArtWork(songs[0]));
            Assert.Empty(audio.QueryAudioArtWork(songs[1]));
        }

        /// <summary>An ID3v2.3 tag holding one picture (APIC frame), before an MPEG frame header.</summary>
        private static byte[] Id3WithPicture(byte[] picture)
        {
            // The frame body holds a text-encoding byte, the MIME type ended by a zero, a
            // picture-type byte, an empty description (its terminating zero) and then the picture.
            List<byte> frame = new List<byte> { 0 };
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes("image/png\0"));
            frame.AddRange(new byte[] { 3, 0 });
            frame.AddRange(picture);
            List<byte> tag = new List<byte>(System.Text.Encoding.ASCII.GetBytes("APIC"));
            // In ID3v2.3 a frame size is a plain big-endian count of 8-bit bytes. For the 7-byte
            // cover the body is 1+10+2+7 = 20 bytes, so the size reads 0,0,0,20.
            tag.AddRange(new[] { 24, 16, 8, 0 }.Select(shift => (byte)(frame.Count >> shift)));
            // These are the two flag bytes of the frame header.
            tag.AddRange(new byte[2]);
            tag.AddRange(frame);
            List<byte> file = new List<byte>(System.Text.Encoding.ASCII.GetBytes("ID3")) { 3, 0, 0 };
            // The tag size is synchsafe, 7 bits per byte, and counts everything after the 10-byte
            // header: 4+4+2+20 = 30, giving 0,0,0,30.
            file.AddRange(new[] { 21, 14, 7, 0 }.Select(shift => (byte)((tag.Count >> shift) & 0x7F)));
            file.AddRange(tag);
            file.AddRange(new byte[] { 0xFF, 0xFB, 0x90, 0x00 });
            file.AddRange(new byte[413]);
            return file.ToArray();
        }

        [Fact]
        public void Export_MissingFileOrNoDevice_IsReported()
        {
            HttpPhoto photo = new HttpPhoto(phone.Address);
            List<string> errors = new List<string>();
            photo.SingleTransferItemErrorEvent += (message, code) => errors.Add(code);
            HttpPhotoModel gone = new HttpPhotoModel { id = "/DCIM/x/gone.jpg", url = "/DCIM/x/gone.jpg", name = "gone.jpg" };

            // "0001" is the code for a file missing on the phone. No file is left behind in the PC
            // folder.
            Assert.Equal("0001", photo.Export(pcFolder, new List<HttpPhotoModel> { gone }));
            Assert.Equal(new[] { "0001" }, errors);
            Assert.False(File.Exists(Path.Combine(pcFolder, "gone.jpg")));
            // "0002" is the code when there is no device address.
            Assert.Equal("0002", new HttpPhoto(null).Export(pcFolder, new List<HttpPhotoModel> { gone }));
        }

        [Fact]
        public void Import_FailedItemIsReportedWithItsCategory()
        {
            // The retry list files each failed item under the category it is reported with.
            HttpPhoto photo = new HttpPhoto(phone.Address);
            List<string> failed = new List<string>();
            photo.ImportFailedEvent += (type, data) => failed.Add(type + ":" + data);
            string missing = Path.Combine(pcFolder, "gone.jpg");

            Assert.Equal("0001", photo.ImportDocument(new List<string> { missing }, "Camera", true));
            // The failure carries the numeric category value along with the PC path that failed.
            Assert.Equal(new[] { (int)CategoryDataType.Photo + ":" + missing }, failed);
        }

        [Fact]
        public void WifiMonitor_ConnectsThePhoneOfTheSetting()
        {
            // The setting is process-wide, so it is set before the monitor is fetched and cleared
            // in finally, out of the way of other tests.
            Environment.SetEnvironmentVariable(ARMonitorHttpWifiDevice.AddressSetting, phone.Address);
            using (System.Threading.ManualResetEvent connected = new System.Threading.ManualResetEvent(false))
            {
                ARDeviceInfo device = null;
                // The monitor is a single shared instance that outlives this test, so the handler
                // is removed in finally.
                ARMonitorHttpWifiDevice.ARConnectedWifiHandler handler = info => { device = info; connected.Set(); };
                ARMonitorHttpWifiDevice monitor = ARMonitorHttpWifiDevice.getInstence();
                monitor.ARConnectedWifiEvent += handler;
                try
                {
                    // The connection arrives on another thread. The test waits up to 15 seconds
                    // for it, then fails.
                    Assert.True(connected.WaitOne(15000));
                    Assert.Equal(phone.Address, device.IPAddressPort);
                    Assert.Equal(DeviceConnectEnum.WiFi, device.ConnectType);
                    Assert.Equal("AndroidDevice", device.DeviceName);
                    Assert.Equal(0, new AdHttpCommLibrary.Communicate.Permission.HttpGrantedPermission(device.IPAddressPort).CheckDevicePermisson());
                    // The file manager lists the storages after the first (the whole phone) and opens each at its root.
                    phone.PhoneFile("/DCIM/Camera/a.jpg", "a");
                    Assert.Equal(2, device.DeviceStorage.Count);
                    HttpDocumentRoot root = new HttpDocument(device.IPAddressPort).QueryList<HttpDocumentRoot>(device.DeviceStorage[1].rootPath, 0, 100);
                    Assert.Equal("/DCIM", Assert.Single(root.list).filePath);
                }
                finally
                {
                    monitor.ARConnectedWifiEvent -= handler;
                    Environment.SetEnvironmentVariable(ARMonitorHttpWifiDevice.AddressSetting, null);
                }
            }
        }
    }
}
