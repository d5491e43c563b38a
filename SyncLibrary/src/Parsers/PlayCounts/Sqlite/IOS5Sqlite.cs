/*
 * Copies the device's MediaLibrary.sqlitedb together with its -shm and -wal companions into the
 * temp folder, opens the local copy with SQLite, and reads per-track play statistics from it. The
 * constructor does all the copying, and it throws OutOfDiskSpaceException before writing anything
 * if the temp drive lacks room. The open connection is kept in the inherited
 * _mediaLibraryConnection. GetPlayCoutsAndRating runs its query on that connection, so it only
 * works on an instance whose constructor completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPhoneConnector;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.IO;
using SyncLibrary.Exceptions;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// MediaLibrary.sqlitedb file, this is a sqlite3 databse, runs in IOS5
    /// </summary>
    public class IOS5Sqlite : SqliteTables
    {
        /// <summary>
        /// The local copies share one temp folder and keep the device file names, so SQLite, which
        /// looks for a database's -wal and -shm files next to it, finds them beside the main file.
        /// </summary>
        protected string _localLibraryFile;
        protected string _localLibrarySHMFile;
        protected string _localLibraryWALFile;
        protected string _localArtWorkDatFile;
        public IOS5Sqlite(IPhone pod)
            : base(pod)
        {
            //check space
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Tools.GetTempPath());
            // Free space is measured on the drive that holds the temp folder, since all three
            // copies are written there.
            DriveInfo drive = new DriveInfo(di.Root.ToString());
            long diskFreeSpace = drive.AvailableFreeSpace;
            long mediaLibraryFileLength = 0;
            long mediaLibrarySHMFileLength = 0;
            long mediaLibraryWALFileLength = 0;
            long totalLength = 0;           
            // A file absent on the device counts as zero bytes, both in the space total and as the
            // expected size of its copy.
            if (_iPod.ItemExists(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb"))
                mediaLibraryFileLength = _iPod.GetFileSize(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb");
            if (_iPod.ItemExists(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-shm"))
                mediaLibrarySHMFileLength = _iPod.GetFileSize(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-shm");
            if (_iPod.ItemExists(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-wal"))
                mediaLibraryWALFileLength = _iPod.GetFileSize(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-wal");
            totalLength = mediaLibraryFileLength + mediaLibrarySHMFileLength + mediaLibraryWALFileLength;
            // The test is strictly greater: with 12,000,000 free bytes and files of 10,000,000,
            // 32,768 and 2,000,000 bytes (12,032,768 in total), the constructor throws.
            if (diskFreeSpace > totalLength)
            {
                string localFolder = Tools.GetTempPath();
                _localLibraryFile = Path.Combine(localFolder, "MediaLibrary.sqlitedb");
                _localLibrarySHMFile = Path.Combine(localFolder, "MediaLibrary.sqlitedb-shm");
                _localLibraryWALFile = Path.Combine(localFolder, "MediaLibrary.sqlitedb-wal");

                // Up to three attempts (i = 3, 2, 1). The loop stops as soon as the copy's length
                // matches the device size, and after three mismatches it moves on with whatever
                // file is there.
                for (int i = 3; i > 0; i--)
                {
                        // The stale copy is removed first so the existence and length checks below
                        // judge only this attempt's copy; a failed delete is only logged, and the
                        // copy still runs.
                        if (File.Exists(_localLibraryFile))
                        {
                            try
                            {
                                File.Delete(_localLibraryFile);
                            }
                            catch (Exception _e)
                            {
                                LogMessager.Write(_e.Message, LogMessager.LogMessageType.Exception);
                            }
                        }
                        _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb", _localLibraryFile);
                        if (File.Exists(_localLibraryFile))
                        {
                            if (new FileInfo(_localLibraryFile).Length == mediaLibraryFileLength)
                            {
                                break;
                            }
                        }                       
                }
                for (int i = 3; i > 0; i--)
                {
                        if (File.Exists(_localLibrarySHMFile))
                        {
                            try
                            {
                                File.Delete(_localLibrarySHMFile);
                            }
                            catch (Exception _e)
                            {
                                LogMessager.Write(_e.Message, LogMessager.LogMessageType.Exception);
                            }
                        }
                        _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-shm", _localLibrarySHMFile);
                        if (File.Exists(_localLibrarySHMFile))
                        {
                            if (new FileInfo(_localLibrarySHMFile).Length == mediaLibrarySHMFileLength)
                            {
                                break;
                            }
                        }
                }
                for (int i = 3; i > 0; i--)
                {
                        if (File.Exists(_localLibraryWALFile))
                        {
                            try
                            {
                                File.Delete(_localLibraryWALFile);
                            }
                            catch (Exception _e)
                            {
                                LogMessager.Write(_e.StackTrace, LogMessager.LogMessageType.Exception);
                            }
                        }


                        _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-wal", _localLibraryWALFile);
                        if (File.Exists(_localLibraryWALFile))
                        {
                            if (new FileInfo(_localLibraryWALFile).Length == mediaLibraryWALFileLength)
                            {
                                break;
                            }
                        }
                }
                // Opened only after all three copies are in place, so the database is read
                // together with its write-ahead log; the connection stays open in the base-class
                // field for later queries.
                _mediaLibraryConnection = new SQLiteConnection("Data Source=" + _localLibraryFile + ";Version=3;");
                _mediaLibraryConnection.Open();
            }
            else
            {
                // The drive name is passed as the message argument for the resource key.
                throw new OutOfDiskSpaceException("MSG_COM_System_Out_Of_Space", new string[] { drive.Name });
            }
        }

        /// <summary>
        /// get counts
        /// </summary>
        /// <returns></returns>
        public override List<Entry> GetPlayCoutsAndRating()
        {
            List<Entry> entries = new List<Entry>();
            // The inner join keeps only stats rows whose item_pid also exists in item, and rows
            // come back sorted by item_pid.
            string sql = @"select a.item_pid, date_played, play_count_user, user_rating from item_stats as a inner join item as b on a.item_pid=b.item_pid order by a.item_pid";
            using (SQLiteCommand comm = new SQLiteCommand(sql, _mediaLibraryConnection))
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    Entry entry = null;
                    while (dr.Read())
                    {
                        try
                        {
                            entry = new Entry();
                            // The 64-bit pid is stored as its decimal string.
                            entry.PersistentID = dr.GetInt64(0).ToString();
                            try
                            {
                                // date_played is rounded to whole seconds and converted to uint. A
                                // NULL, negative or too-large value throws here, and the empty
                                // inner catch keeps the row without setting DateLastPlayed.
                                entry.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(dr.GetDecimal(1))));
                            }
                            catch { }
                            // A count or rating that GetInt32 cannot read jumps to the outer
                            // catch, so the row is logged and left out of the list.
                            entry.PlayCount = dr.GetInt32(2);
                            entry.Rating = dr.GetInt32(3);
                            entries.Add(entry);
                        }
                        catch (Exception _e)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", _e.StackTrace, _e.Message), LogMessager.LogMessageType.Exception);
                        }
                    }
                }
            }
            return entries;
        }
    }
}
