/*
 * Copies the device's Dynamic.itdb from the iTunes Library.itlp folder into the temp folder, opens
 * the copy with SQLite, and reads per-track play statistics from it. The constructor first checks
 * the temp drive's free space against the device file size and throws OutOfDiskSpaceException when
 * it is short. The open connection is kept in the inherited _dynamicConnection, which
 * GetPlayCoutsAndRating queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPhoneConnector;
using ToolsHelper.Tool;
using System.IO;
using SyncLibrary.Exceptions;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Dynamic.itdb file, this is a sqlite3 databse, runs in IOS4
    /// </summary>
    public class IOSSqlite : SqliteTables
    {
        protected string _localDynamicFile;
        public IOSSqlite(IPhone pod)
            : base(pod)
        {
            //check space
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Tools.GetTempPath());
            DriveInfo drive = new DriveInfo(di.Root.ToString());
            long diskFreeSpace = drive.AvailableFreeSpace;
            // Stays 0 when the device has no such file, and that 0 is also the length the copy is
            // checked against.
            long dynamicFileLength = 0;
            long totalLength = 0;
            if (_iPod.ItemExists(@"\ipod_control\iTunes\iTunes Library.itlp\Dynamic.itdb"))
                dynamicFileLength = _iPod.GetFileSize(@"\ipod_control\iTunes\iTunes Library.itlp\Dynamic.itdb");
            totalLength = dynamicFileLength;
            // The test is strictly greater: 5,000,000 free bytes against a 5,000,000-byte file
            // throws.
            if (diskFreeSpace > totalLength)
            {
                _localDynamicFile = Path.Combine(Tools.GetTempPath(), "dynamic.itdb");
                // Unlike IOS5Sqlite, any exception from the copy loop, such as a device read
                // error, is caught and logged, and the constructor still goes on to open the
                // connection.
                try
                {
                    // Up to three attempts, ending early once the local length equals the device
                    // size.
                    for (int i = 3; i > 0; i--)
                    {

                        // Deleting first means the checks after the copy see only this attempt's
                        // result; a failed delete is just logged.
                        if (File.Exists(_localDynamicFile))
                        {
                            try
                            {
                                File.Delete(_localDynamicFile);
                            }
                            catch (Exception _e)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(_e.Message, ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                            }
                        }
                        _iPod.CopyFileFromDevice(@"\ipod_control\iTunes\iTunes Library.itlp\Dynamic.itdb", _localDynamicFile);
                        if (File.Exists(_localDynamicFile))
                        {
                            if (new FileInfo(_localDynamicFile).Length == dynamicFileLength)
                            {
                                break;
                            }
                        }  

                    }
                }
                catch (Exception _e)
                {
                    ToolsHelper.SysLog.LogMessager.Write(_e.Message, ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                }
                // Opened after the loop whether or not any attempt produced a matching length.
                _dynamicConnection = new SQLiteConnection("Data Source=" + _localDynamicFile + ";Version=3;");
                _dynamicConnection.Open();
            }
            else
            {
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
            // There is no join here, so every item_stats row is read, ordered by item_pid.
            string sql = @"select item_pid, date_played, play_count_user, user_rating from item_stats order by item_pid";
            using (SQLiteCommand comm = new SQLiteCommand(sql, _dynamicConnection))
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    Entry entry = null;
                    while (dr.Read())
                    {
                        try
                        {
                            entry = new Entry();
                            entry.PersistentID = dr.GetInt64(0).ToString();
                            try
                            {
                                // A NULL, negative or oversized date_played throws, and the empty
                                // inner catch keeps the row with DateLastPlayed unset.
                                entry.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(dr.GetDecimal(1))));
                            }
                            catch { }
                            // A count or rating that GetInt32 cannot read drops the row through
                            // the outer catch, which logs it.
                            entry.PlayCount = dr.GetInt32(2);
                            entry.Rating = dr.GetInt32(3);
                            entries.Add(entry);
                        }
                        catch (Exception _e)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", _e.StackTrace, _e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                        }
                    }
                }
            }
            return entries;
        }
    }
}
