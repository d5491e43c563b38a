// SyncLibrary's voice memos of an iOS device (its callers name the namespace
// CalrivioPodLib.Parsers.Recordings): the recordings in the device's /Recordings folder, listed in
// its Recordings.db (table ZRECORDING, keyed by Z_PK).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using IPhoneConnector;
using SyncLibrary.DataTypes;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Recordings
{
    /// <summary>
    /// Works on a temporary copy of Recordings.db pulled from the device. GetRecordings only reads
    /// that copy. DeleteRecording edits it and then pushes it back in place of the device's
    /// database.
    /// </summary>
    public class RecordingFile
    {
        internal const string RecordingsDBPath = "/Recordings/Recordings.db";

        private readonly IPhone iphone;

        /// <summary>
        /// Keeps only the device connection of the IPod it is given; all file and database access
        /// goes through it.
        /// </summary>
        public RecordingFile(IPod ipod)
        {
            iphone = ipod.iPhoneObject;
        }

        /// <summary>
        /// Lists the recordings of Recordings.db as tracks: DBId is the row's Z_PK, FilePath the
        /// recording's file on the device; rows whose file is gone are left out.
        /// </summary>
        public List<Track> GetRecordings()
        {
            List<Track> tracks = new List<Track>();
            if (!iphone.ItemExists(RecordingsDBPath))
            {
                return tracks;
            }
            // Each call gets a new GUID name, so two calls never share a temp file. The finally
            // block deletes it.
            string localDB = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                iphone.CopyFileFromDevice(RecordingsDBPath, localDB);
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + localDB + ";Version=3;"))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT Z_PK, ZPATH, ZCUSTOMLABEL, ZDATE FROM ZRECORDING", connection))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row whose ZPATH is null is skipped as well, because DevicePath
                            // passes null through unchanged.
                            string path = DevicePath(reader["ZPATH"] as string);
                            if (string.IsNullOrEmpty(path) || !iphone.ItemExists(path))
                            {
                                continue;
                            }
                            string label = reader["ZCUSTOMLABEL"] as string;
                            Track track = new Track();
                            // Z_PK becomes DBId, which is the key DeleteRecording expects back.
                            track.DBId = Convert.ToInt64(reader["Z_PK"]);
                            track.MediaType = MediaType.VoiceMemo;
                            track.FilePath = path;
                            track.Title = string.IsNullOrEmpty(label) ? Path.GetFileNameWithoutExtension(path) : label;
                            // The size comes from the file on the device, not from the database.
                            track.FileSize = new IPodTrackSize((uint)iphone.GetFileSize(path));
                            if (reader["ZDATE"] != DBNull.Value)
                            {
                                // Core Data keeps dates as seconds since 2001-01-01 (UTC).
                                track.DateAdded = new IPodDateTime(new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToDouble(reader["ZDATE"])).ToLocalTime());
                            }
                            tracks.Add(track);
                        }
                    }
                }
                // Closes pooled connections to the temp database before the file is deleted.
                SQLiteConnection.ClearAllPools();
            }
            catch (Exception ex)
            {
                // On any failure the tracks read so far are still returned, and the error is only
                // logged.
                LogMessager.WriteInfo("GetRecordings exception:" + ex.Message);
            }
            finally
            {
                try { File.Delete(localDB); } catch { }
            }
            return tracks;
        }

        /// <summary>
        /// Deletes the recordings (key: their Z_PK, value: the path of their file on the device)
        /// and their rows of Recordings.db; returns how many were deleted.
        /// </summary>
        public int DeleteRecording(Dictionary<int, string> items)
        {
            // Null or empty input returns 0 without touching the device.
            if (items == null || items.Count == 0)
            {
                return 0;
            }
            string localDB = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // Without a database only the files are deleted. The connection is then never opened
            // and no rows are touched.
            bool hasDB = iphone.ItemExists(RecordingsDBPath);
            if (hasDB)
            {
                iphone.CopyFileFromDevice(RecordingsDBPath, localDB);
            }
            int count = 0;
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + localDB + ";Version=3;"))
                {
                    if (hasDB)
                    {
                        connection.Open();
                    }
                    foreach (KeyValuePair<int, string> item in items)
                    {
                        string path = DevicePath(item.Value);
                        // A file that is already gone is not an error; its row is still deleted.
                        if (!string.IsNullOrEmpty(path) && iphone.ItemExists(path))
                        {
                            iphone.DeleteFile(path);
                        }
                        if (hasDB)
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM ZRECORDING WHERE Z_PK = @key", connection))
                            {
                                cmd.Parameters.AddWithValue("@key", item.Key);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // Counted whether or not a file existed. The result is therefore the
                        // number of items handled, not the number of files removed.
                        count++;
                    }
                }
                // The device database is replaced only after every row has been deleted. If any
                // step throws, the device keeps its old Recordings.db, while files deleted before
                // the failure stay deleted.
                if (hasDB)
                {
                    // Pooled connections are closed before the temp file is copied to the device.
                    SQLiteConnection.ClearAllPools();
                    iphone.DeleteFile(RecordingsDBPath);
                    iphone.CopyFileToDevice(localDB, RecordingsDBPath);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the count reached so far is returned.
                LogMessager.WriteInfo("DeleteRecording exception:" + ex.Message);
            }
            finally
            {
                try { File.Delete(localDB); } catch { }
            }
            return count;
        }

        /// <summary>The database names files by their full path (/var/mobile/Media/Recordings/x.m4a); the device's media folder is the root here.</summary>
        private static string DevicePath(string path)
        {
            // The prefix match ignores case, so "/VAR/mobile/Media/Recordings/b.m4a" also gives
            // "/Recordings/b.m4a". Other paths, and null, come back unchanged.
            const string mediaRoot = "/var/mobile/Media";
            if (path != null && path.StartsWith(mediaRoot, StringComparison.OrdinalIgnoreCase))
            {
                return path.Substring(mediaRoot.Length);
            }
            return path;
        }
    }
}
