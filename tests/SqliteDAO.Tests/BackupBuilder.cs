using System;
using System.Data.SQLite;
using System.IO;

namespace SqliteDAO.Tests
{
    /// <summary>
    /// A backup folder in the iOS 10+ layout (files under the first two characters of their key),
    /// with databases made from SQL.
    /// </summary>
    public sealed class BackupBuilder : IDisposable
    {
        /// <summary>
        /// Each builder gets a unique temp folder, deleted in Dispose.
        /// </summary>
        public string Path { get; }

        public BackupBuilder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sqdao_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// The key needs at least two characters, or Substring throws. The file lands at
        /// Path/&lt;first two&gt;/&lt;key&gt;, e.g. "5a4935…" under "5a".
        /// </summary>
        public string AddDatabase(string key, string sql, params object[] blobs)
        {
            string folder = System.IO.Path.Combine(Path, key.Substring(0, 2));
            Directory.CreateDirectory(folder);
            string file = System.IO.Path.Combine(folder, key);
            Execute(file, sql, blobs);
            return file;
        }

        public static void Execute(string file, string sql, params object[] values)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            // Pooled connections can keep database files open and block the delete below, so the
            // pools are cleared first.
            SQLiteConnection.ClearAllPools();
            // Delete failures are ignored so cleanup cannot replace a test's own result.
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
