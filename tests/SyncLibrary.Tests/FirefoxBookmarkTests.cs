using SyncLibrary.Parsers.Information.Model;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace SyncLibrary.Tests
{
    public class FirefoxBookmarkTests
    {
        [Fact]
        public void ReadsRootFoldersWithoutTagsAndFolderContentsInOrder()
        {
            // The file does not exist yet; opening the connection creates it.
            string db = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sqlite");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                new SQLiteCommand(
                    "CREATE TABLE moz_places (id INTEGER PRIMARY KEY, url TEXT);" +
                    "CREATE TABLE moz_bookmarks (id INTEGER PRIMARY KEY, type INTEGER, fk INTEGER, parent INTEGER, position INTEGER, title TEXT, guid TEXT);" +
                    "INSERT INTO moz_places VALUES (1, 'https://a.example/'), (2, 'https://b.example/');" +
                    "INSERT INTO moz_bookmarks VALUES (1, 2, NULL, 0, 0, '', 'root________');" +
                    "INSERT INTO moz_bookmarks VALUES (2, 2, NULL, 1, 0, 'menu', 'menu________');" +
                    "INSERT INTO moz_bookmarks VALUES (4, 2, NULL, 1, 1, 'tags', 'tags________');" +
                    "INSERT INTO moz_bookmarks VALUES (10, 1, 2, 2, 1, 'B', 'b');" +
                    "INSERT INTO moz_bookmarks VALUES (11, 1, 1, 2, 0, 'A', 'a');" +
                    "INSERT INTO moz_bookmarks VALUES (12, 3, NULL, 2, 2, NULL, 's');", connection).ExecuteNonQuery();
            }

            FirefoxBookmarkDbReader reader = new FirefoxBookmarkDbReader(db);
            var roots = reader.GetRootBookmarks();
            var menu = reader.GetFolderBookmarks(roots.Single().Key);

            Assert.Equal("menu", roots.Single().Name);
            Assert.True(roots[0].IsFolder);
            Assert.Equal(new[] { "A", "B" }, menu.Select(b => b.Name));
            Assert.Equal("https://a.example/", menu[0].Url);
            Assert.False(menu[0].IsFolder);
        }
    }
}
