// SyncLibrary's reader of Firefox bookmarks (its callers name it
// CalrivioPodLib.Parsers.Information.Model.FirefoxBookmarkDbReader): reads a copy of a Firefox
// profile's places.sqlite (moz_bookmarks joined to moz_places for the URL; type 2 is a folder).
using System.Collections.Generic;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.Information.Model
{
    public class FirefoxDBBookmark
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public bool IsFolder { get; set; }
    }

    public class FirefoxBookmarkDbReader
    {
        private const int RootId = 1;
        private const string TagsGuid = "tags________";
        private readonly string dbPath;

        public FirefoxBookmarkDbReader(string dbPath)
        {
            this.dbPath = dbPath;
        }

        /// <summary>The folders under Firefox's root (menu, toolbar, other, mobile), without the tags folder.</summary>
        public List<FirefoxDBBookmark> GetRootBookmarks()
        {
            return Query(RootId, true);
        }

        /// <summary>The bookmarks and folders of one folder, in their order.</summary>
        public List<FirefoxDBBookmark> GetFolderBookmarks(int folderId)
        {
            return Query(folderId, false);
        }

        private List<FirefoxDBBookmark> Query(int parent, bool skipTags)
        {
            List<FirefoxDBBookmark> list = new List<FirefoxDBBookmark>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbPath + ";Read Only=True"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(
                    "SELECT b.id, b.type, b.title, p.url FROM moz_bookmarks b LEFT JOIN moz_places p ON b.fk = p.id " +
                    "WHERE b.parent = @parent AND b.type IN (1, 2)" + (skipTags ? " AND b.guid <> @tags" : "") + " ORDER BY b.position", connection))
                {
                    command.Parameters.AddWithValue("@parent", parent);
                    command.Parameters.AddWithValue("@tags", TagsGuid);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new FirefoxDBBookmark
                            {
                                Key = reader.GetInt32(0),
                                IsFolder = reader.GetInt32(1) == 2,
                                Name = reader.IsDBNull(2) ? "" : reader.GetString(2),
                                Url = reader.IsDBNull(3) ? null : reader.GetString(3)
                            });
                        }
                    }
                }
            }
            return list;
        }
    }
}
