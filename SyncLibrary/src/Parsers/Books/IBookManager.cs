// SyncLibrary's books of an iOS device (its callers name the namespace CalrivioPodLib.Parsers.Books):
// the books the device lists in /Books/Books.plist (and /Books/Purchases/Purchases.plist for the
// bought ones), as tracks, sorted into the book app's three collections: e-books (epub), books made
// with iBooks Author (.ibooks) and PDFs. A PDF's cover is the first JPEG image it holds, cached in
// the temp folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using IPhoneConnector;
using SyncLibrary.Applications;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Books
{
    /// <summary>
    /// The three collections of CreateBooksCollections; CollectionOf picks one for each track by
    /// its file type.
    /// </summary>
    public enum CollectionEnum
    {
        EBook,
        Ebook_iBookAuthor,
        PDFBook
    }

    /// <summary>The media type a book track gets by its kind.</summary>
    public static class BookTypeEnum
    {
        public const MediaType EBook = MediaType.Books;
        public const MediaType PDFBook = MediaType.PDFBooks;
    }

    /// <summary>
    /// What CreateBooksCollections hands out for each collection: its key, shown name and kind.
    /// </summary>
    public interface IBookCollection
    {
        long CollectionKey { get; }
        string CollectionName { get; }
        CollectionEnum CollectionType { get; }
    }

    public class IBookManager
    {
        private const string BooksFolder = "/Books";
        /// <summary>
        /// Read in this order; a book listed in both keeps its entry from Books.plist, since
        /// GetiBooksByPlist drops later tracks with a PersistentID already read.
        /// </summary>
        private static readonly string[] BookPlists = { "/Books/Books.plist", "/Books/Purchases/Purchases.plist" };

        private class BookCollection : IBookCollection
        {
            public long CollectionKey { get; set; }
            public string CollectionName { get; set; }
            public CollectionEnum CollectionType { get; set; }
        }

        private readonly IPod ipod;
        private readonly IPhone iphone;

        public IBookManager(IPod ipod)
        {
            this.ipod = ipod;
            iphone = ipod.iPhoneObject;
        }

        public List<IBookCollection> BookCollectionList { get; private set; } = new List<IBookCollection>();
        public List<Track> BookTracks { get; private set; } = new List<Track>();

        /// <summary>True when the device has the book app.</summary>
        public bool HasInstalled
        {
            get
            {
                // Looks for the app key among the user apps first, and among the system apps only
                // when that finds nothing; a null list counts as no match.
                Func<bool, bool> has = isSystem =>
                {
                    List<ApplicationEntry> apps = ipod.AppObject.ParseAppList(isSystem);
                    return apps != null && apps.Any(a => a.AppKey == "com.apple.iBooks");
                };
                return has(false) || has(true);
            }
        }

        /// <summary>The three collections; key 0 and below stand for all books.</summary>
        public void CreateBooksCollections()
        {
            // Fixed keys 1 to 3; the list is replaced on each call.
            BookCollectionList = new List<IBookCollection>
            {
                new BookCollection { CollectionKey = 1, CollectionName = "Books", CollectionType = CollectionEnum.EBook },
                new BookCollection { CollectionKey = 2, CollectionName = "Textbooks", CollectionType = CollectionEnum.Ebook_iBookAuthor },
                new BookCollection { CollectionKey = 3, CollectionName = "PDFs", CollectionType = CollectionEnum.PDFBook }
            };
        }

        /// <summary>Reads the books the device lists into BookTracks.</summary>
        public void GetiBooksByPlist()
        {
            // Each call starts from an empty list, so books no longer listed disappear.
            BookTracks = new List<Track>();
            foreach (string plistPath in BookPlists)
            {
                Dictionary<string, object> plist = ReadDevicePlist(plistPath);
                // A plist that is missing, fails to read or has no Books array is skipped; entries
                // that are not dictionaries are skipped below.
                List<object> books = plist != null && plist.ContainsKey("Books") ? plist["Books"] as List<object> : null;
                if (books == null)
                {
                    continue;
                }
                // The plist's folder, "/Books" or "/Books/Purchases", to which each book's Path is
                // relative.
                string folder = plistPath.Substring(0, plistPath.LastIndexOf('/'));
                foreach (Dictionary<string, object> book in books.OfType<Dictionary<string, object>>())
                {
                    Track track = CreateTrack(book, folder);
                    if (track != null && !BookTracks.Any(t => t.PersistentID == track.PersistentID))
                    {
                        BookTracks.Add(track);
                    }
                }
            }
        }

        /// <summary>The books of a collection; a key of 0 or below gives every book.</summary>
        public List<Track> GetCollectionBooks(long collectionKey, CollectionEnum collectionType)
        {
            if (collectionKey <= 0)
            {
                return BookTracks.ToList();
            }
            // Above 0 the key itself is not used further; only collectionType picks the books.
            return BookTracks.Where(t => CollectionOf(t) == collectionType).ToList();
        }

        /// <summary>
        /// Null when no book has this PersistentID.
        /// </summary>
        public Track GetBookTracks(string persistentID)
        {
            return BookTracks.FirstOrDefault(t => t.PersistentID == persistentID);
        }

        /// <summary>The cover saved for the PDF earlier, or null.</summary>
        public BitmapSource CheckKPDFArtworkImage(Track track)
        {
            string path = CoverPath(track);
            if (!File.Exists(path))
            {
                return null;
            }
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file at EndInit and releases it, so
            // ConvertBitmapToSourceAndSaveFile can overwrite the cover later.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(path);
            image.EndInit();
            return image;
        }

        /// <summary>The first JPEG image of the PDF (most PDFs of scanned or illustrated books open with their cover), or null.</summary>
        public Bitmap GetPDFArtworkImage(Track track)
        {
            try
            {
                // The whole PDF is read from the device into memory; any failure of the read, the
                // search or the decoding is logged and gives null.
                byte[] jpeg = FirstJpeg(iphone.ReadFileFromDevice(track.AvailablePath));
                return jpeg == null ? null : new Bitmap(new MemoryStream(jpeg));
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("GetPDFArtworkImage exception:" + ex.Message);
                return null;
            }
        }

        /// <summary>Saves the cover where CheckKPDFArtworkImage finds it and gives it as a BitmapSource.</summary>
        public BitmapSource ConvertBitmapToSourceAndSaveFile(Track track, Bitmap bitmap)
        {
            string path = CoverPath(track);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Saved as PNG, overwriting an earlier cover, then read back through
            // CheckKPDFArtworkImage.
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return CheckKPDFArtworkImage(track);
        }

        private static CollectionEnum CollectionOf(Track track)
        {
            // Only the types "pdf" and "ibooks" are told apart; epub and any other or missing type
            // count as EBook.
            string kind = (track.FileType ?? "").ToLowerInvariant();
            if (kind == "pdf")
            {
                return CollectionEnum.PDFBook;
            }
            return kind == "ibooks" ? CollectionEnum.Ebook_iBookAuthor : CollectionEnum.EBook;
        }

        private Track CreateTrack(Dictionary<string, object> book, string folder)
        {
            // A value that is present but not a string is taken by ToString; an absent or null
            // value gives null.
            Func<string, string> get = key => book.ContainsKey(key) && book[key] != null ? book[key].ToString() : null;
            string path = get("Path");
            // An entry without Path gives no track.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Track track = new Track();
            track.Title = get("Name") ?? Path.GetFileNameWithoutExtension(path);
            track.Artist = get("Artist") ?? "";
            track.Genre = get("Genre") ?? "";
            // Device path with colons as separators: folder /Books and Path abc.epub give
            // :Books:abc.epub.
            track.FilePath = (folder + "/" + path).Replace('/', ':');
            // Without a Persistent ID the relative Path becomes the key used for duplicates and
            // cover file names.
            track.PersistentID = get("Persistent ID") ?? path;
            // Extension without the dot, in lower case: abc.EPUB gives epub.
            track.FileType = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            track.MediaType = track.FileType == "pdf" ? BookTypeEnum.PDFBook : BookTypeEnum.EBook;
            // Books from Purchases.plist are marked as bought by their folder.
            track.IsPurchaseFile = folder.EndsWith("/Purchases");
            string devicePath = folder + "/" + path;
            track.FileIsExist = iphone.ItemExists(devicePath);
            // BookSize is set only when the file is on the device.
            if (track.FileIsExist)
            {
                long size = 0;
                iphone.GetItemSize(devicePath, ref size);
                track.BookSize = size;
            }
            return track;
        }

        /// <summary>
        /// Null when the file is absent, unreadable or not a dictionary at the top; read errors are
        /// logged.
        /// </summary>
        private Dictionary<string, object> ReadDevicePlist(string devicePath)
        {
            if (!iphone.ItemExists(devicePath))
            {
                return null;
            }
            try
            {
                return PListReadWrite.readPlist(iphone.ReadFileFromDevice(devicePath)) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read " + devicePath + " exception:" + ex.Message);
                return null;
            }
        }

        private string CoverPath(Track track)
        {
            // Named by PersistentID, or by Title when there is none; characters not allowed in
            // file names become '_', so ABC/1 gives ABC_1.png.
            string name = track.PersistentID ?? track.Title;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            // Kept per device serial under the temp folder; a null serial puts the covers straight
            // into BookCovers.
            return Path.Combine(Path.GetTempPath(), "BookCovers", ipod.DeviceInfo.SerialNumber ?? "", name + ".png");
        }

        /// <summary>The data of the first stream filtered with DCTDecode (a JPEG), or null.</summary>
        internal static byte[] FirstJpeg(byte[] pdf)
        {
            // ISO-8859-1 maps each byte to exactly one character, so every index found in text is
            // also the byte offset in pdf.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            int filter = text.IndexOf("/DCTDecode", StringComparison.Ordinal);
            while (filter >= 0)
            {
                int stream = text.IndexOf("stream", filter, StringComparison.Ordinal);
                int nextObject = text.IndexOf("endobj", filter, StringComparison.Ordinal);
                // When endobj comes before the next stream, this filter's object has no stream of
                // its own and the search moves to the next /DCTDecode.
                if (stream < 0 || (nextObject >= 0 && nextObject < stream))
                {
                    filter = text.IndexOf("/DCTDecode", filter + 1, StringComparison.Ordinal);
                    continue;
                }
                int start = stream + "stream".Length;
                // Skips the end-of-line after the stream keyword: two bytes for \r\n, one for \n.
                start += text[start] == '\r' ? 2 : 1;
                // The data runs up to endstream; without it the result is null.
                int end = text.IndexOf("endstream", start, StringComparison.Ordinal);
                if (end < 0)
                {
                    return null;
                }
                byte[] data = new byte[end - start];
                Array.Copy(pdf, start, data, 0, data.Length);
                return data;
            }
            return null;
        }
    }
}
