// SyncLibrary's bookmark service of an iOS device (its callers name it
// CalrivioPodLib.Parsers.Information.Service.Service_Bookmark): the com.apple.Bookmarks data class,
// whose bookmark and folder records point at their parent folder.
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Model;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Parsers.Information.Service
{
    /// <summary>
    /// Folders and bookmarks are two entity types in one data class, told apart by IsFolder; a
    /// folder is written the same way as a bookmark except that it carries no url.
    /// </summary>
    public class Service_Bookmark : InformationService, IServiceBookmark
    {
        public delegate void AddBoomarkCompleteHandler(string bookmarkName);
        /// <summary>Raised with the bookmark's name for each bookmark an insert sends.</summary>
        public event AddBoomarkCompleteHandler AddBoomarkCompleteEvent;

        private const string BookmarkEntityName = "com.apple.bookmarks.Bookmark";
        private const string FolderEntityName = "com.apple.bookmarks.Folder";

        protected override string DataClass { get { return "com.apple.Bookmarks"; } }

        public bool OpenBookmarkService()
        {
            return OpenService();
        }

        public void CloseBookmarkService()
        {
            CloseService();
        }

        /// <summary>
        /// Returns the IsSyncRefused result as it stands, with no other test.
        /// </summary>
        public bool CheckBookmarkValid()
        {
            return IsSyncRefused();
        }

        public object getBookmarkObject()
        {
            return this;
        }

        /// <summary>
        /// Folders come first in the list, then bookmarks; if either pull returns null, the whole
        /// query returns null rather than a partial list.
        /// </summary>
        public List<Bookmark> QueryBookmarks()
        {
            var folders = PullRecords(FolderEntityName);
            var bookmarks = PullRecords(BookmarkEntityName);
            if (folders == null || bookmarks == null)
            {
                return null;
            }
            return folders.Select(p => ToBookmark(p, true)).Concat(bookmarks.Select(p => ToBookmark(p, false))).ToList();
        }

        /// <summary>
        /// Name, url and parent links are read the same way for both kinds, so the url key is
        /// looked up for folders too.
        /// </summary>
        private static Bookmark ToBookmark(KeyValuePair<string, Dictionary<string, object>> record, bool isFolder)
        {
            return new Bookmark
            {
                Key = record.Key,
                Name = GetString(record.Value, "name"),
                Url = GetString(record.Value, "url"),
                IsFolder = isFolder,
                ParentKeys = GetLinks(record.Value, "parent")
            };
        }

        /// <summary>Folders and bookmarks in one session; a parent key that is a new folder's is sent as its new id.</summary>
        public bool InsertBookmarks(List<Bookmark> bookmarks)
        {
            // Unlike the other services, this insert keeps a key the caller set, so a child can
            // name a folder from the same batch by that key; inserted is handed to PushRecords and
            // rewritten afterwards.
            List<Bookmark> inserted = new List<Bookmark>();
            Dictionary<string, string> remap = PushRecords(bookmarks, (changes, bookmark) =>
            {
                AddRecord(changes, bookmark);
                AddBoomarkCompleteEvent?.Invoke(bookmark.Name);
            }, inserted);
            foreach (Bookmark bookmark in inserted)
            {
                bookmark.Key = Remapped(remap, bookmark.Key);
                bookmark.ParentKeys = bookmark.ParentKeys.Select(k => Remapped(remap, k)).ToList();
            }
            // Success here means only that PushRecords returned a non-null map.
            return remap != null;
        }

        public bool ModifyBookmarks(List<Bookmark> bookmarks)
        {
            // Every bookmark goes through AddRecord, so a bookmark without a key gets a fresh one
            // from Bookmark.GetBookmarkKey.
            return PushRecords(bookmarks, AddRecord) != null;
        }

        public bool DeleteBookmarks(List<Bookmark> bookmarks)
        {
            // Bookmarks without a key are left out, each key maps to null, and a key listed twice
            // makes ToDictionary throw before anything is sent.
            return PushChanges(bookmarks.Where(b => b.Key != null).ToDictionary(b => b.Key, b => (object)null)) != null;
        }

        private static void AddRecord(Dictionary<string, object> changes, Bookmark bookmark)
        {
            bookmark.Key = bookmark.Key ?? Bookmark.GetBookmarkKey();
            Dictionary<string, object> r = NewRecord(bookmark.IsFolder ? FolderEntityName : BookmarkEntityName);
            Set(r, "name", bookmark.Name);
            if (!bookmark.IsFolder)
            {
                Set(r, "url", bookmark.Url);
            }
            // An empty ParentKeys leaves the record without a parent entry; ParentKeys must not be
            // null, or Count throws.
            if (bookmark.ParentKeys.Count > 0)
            {
                r["parent"] = bookmark.ParentKeys.Cast<object>().ToList();
            }
            changes[bookmark.Key] = r;
        }
    }
}
