using System.IO;
using System.Linq;
using System.Text;
using IPhoneConnector;
using SyncLibrary.Parsers.Books;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Purchases;
using Xunit;

namespace SyncLibrary.Tests
{
    public class BooksAndPurchasesTests
    {
        [Fact]
        public void APdfCoverIsTheFirstJpegStreamAfterObjectsWithoutOne()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0xFF, 0xD9 };
            // Latin-1 maps each character to exactly one byte, so the text and the raw JPEG bytes
            // line up in the stream.
            Encoding latin = Encoding.GetEncoding("ISO-8859-1");
            MemoryStream pdf = new MemoryStream();
            // Object 1 names DCTDecode but has no stream, so it must be skipped. The cover is the
            // eight bytes of object 2's stream, matching its /Length 8.
            byte[] head = latin.GetBytes("%PDF-1.4\n1 0 obj << /Filter /DCTDecode >> endobj\n"
                + "2 0 obj << /Type /XObject /Filter /DCTDecode /Length 8 >>\nstream\r\n");
            pdf.Write(head, 0, head.Length);
            pdf.Write(jpeg, 0, jpeg.Length);
            byte[] tail = latin.GetBytes("endstream\nendobj\n%%EOF");
            pdf.Write(tail, 0, tail.Length);

            Assert.Equal(jpeg, IBookManager.FirstJpeg(pdf.ToArray()));
            // Only a FlateDecode stream is present, so no cover is found and null is returned.
            Assert.Null(IBookManager.FirstJpeg(latin.GetBytes("%PDF-1.4\n1 0 obj << /Filter /FlateDecode >>\nstream\nxx\nendstream\nendobj")));
        }

        [Fact]
        public void PurchasedMediaFilesBecomeTracksOfTheirKind()
        {
            PurchasesInfo purchases = new PurchasesInfo();
            // The extension test ignores case, so Clip.M4V becomes a video. Purchases.plist is not
            // media and yields no track.
            purchases.Files.Add(new IPhoneFileInfo { Name = "Song.m4a", Size = 3000 });
            purchases.Files.Add(new IPhoneFileInfo { Name = "Clip.M4V", Size = 9000 });
            purchases.Files.Add(new IPhoneFileInfo { Name = "Purchases.plist", Size = 10 });

            Track[] tracks = purchases.PurchasesTracks.ToArray();

            Assert.Equal(new[] { "Song", "Clip" }, tracks.Select(t => t.Title));
            Assert.Equal(new[] { MediaType.Audio, MediaType.Video }, tracks.Select(t => t.MediaType).ToArray());
            // The path keeps the file name's original case under /Purchases/.
            Assert.Equal("/Purchases/Clip.M4V", tracks[1].AvailablePath);
            Assert.Equal(9000, tracks[1].FileSize.ByteCount);
            Assert.True(tracks.All(t => t.IsPurchaseFile));
        }
    }
}
