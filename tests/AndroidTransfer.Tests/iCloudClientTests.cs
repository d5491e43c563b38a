using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using AndroidTransfer.iCloud;
using AndroidTransfer.iCloud.Model;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class iCloudClientTests
    {
        [Fact]
        public void RefusedSignInListsNoBackupAndDownloadsNothing()
        {
            // iCloud backup -> Android: the backup list and the download need a signed-in account.
            iCloudClient client = new iCloudClient("someone@example.com", "secret");
            // The code callback answers any prompt. The sign-in still fails, shown by a non-zero
            // result.
            Assert.NotEqual(0, client.SecurityCheckLogin((code, send) => "123456"));
            Assert.False(client.iCloudLogin("someone@example.com", "secret"));

            List<string> errors = new List<string>();
            List<iCloudBackup> listed = new List<iCloudBackup>();
            client.DownloadErrorEvent += errors.Add;
            client.DownloadItemCompletedEvent += listed.Add;
            client.GetBackupList();
            Assert.Empty(listed);
            // The refused list raises exactly one error and lists nothing.
            Assert.Single(errors);

            string folder = "";
            // The ref folder is left as it was when the download fails. That adds the second
            // error.
            Assert.False(client.DownloadBackup(new iCloudBackup { SnapshotID = 1, SerialNumber = "X" }, null, Path.GetTempPath(), ref folder));
            Assert.Equal("", folder);
            Assert.Equal(2, errors.Count);
            // Without a session no service is asked.
            Assert.Null(client.GetContactsPost("", "", 0));
        }

        [Fact]
        public void NoteBodyInZlibIsDecompressed()
        {
            // iCloud notes -> Android: the newer notes service sends each body zlib-compressed.
            byte[] text = Encoding.UTF8.GetBytes("Shopping list: milk, bread");
            MemoryStream body = new MemoryStream();
            // DeflateStream writes raw deflate without the zlib header, so the two header bytes go
            // in first. No Adler-32 trailer follows, so deCompressBytes must read a body without
            // one.
            body.WriteByte(0x78);
            body.WriteByte(0x9C);
            // leaveOpen keeps body usable for ToArray. Disposing the deflate stream flushes the
            // last block.
            using (DeflateStream deflate = new DeflateStream(body, CompressionMode.Compress, true))
            {
                deflate.Write(text, 0, text.Length);
            }
            Assert.Equal(text, ZlibTools.deCompressBytes(body.ToArray()));
        }
    }
}
