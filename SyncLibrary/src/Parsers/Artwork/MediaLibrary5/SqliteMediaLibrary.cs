/*
 * Copies the device's media library SQLite database into a local temp folder and reads cover image
 * records from it. The constructor fetches the main file with its -shm and -wal companions and
 * opens a connection. GetArtWorkInfo runs one join query, turns each row into an ArtWork_5, and
 * closes the connection whether or not the query succeeds. An instance therefore serves a single
 * read: construct it, then call GetArtWorkInfo once.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using IPhoneConnector;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Artwork.MediaLibrary5
{
    /// <summary>
    /// Holds one row of the query in GetArtWorkInfo. Each property mirrors a column, and columns
    /// that are NULL become 0, except the pid.
    /// </summary>
    public class ArtWork_5  
    {
        public long CacheId { get; set; }

        public long FormatId { get; set; }

        public long Length { get; set; }

        public int FileOffset { get; set; }

        public int Extra_length { get; set; }

        public int Width { get; set; }

        public int Heigth { get; set; }

        public int Origin_x { get; set; }

        public int Origin_y { get; set; }

        public long Pid { get; set; }

    }

    public class SqliteMediaLibrary
    {
        protected IPhone _iPod;
        /// <summary>
        /// Opened by the constructor and closed in GetArtWorkInfo's finally block.
        /// </summary>
        protected SQLiteConnection _libraryConnection;
        protected string _localLibraryFile;
        protected string _localLibrarySHMFile;
        protected string _localLibraryWALFile;

        protected string _localArtWorkDataFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteMediaLibrary"/> class.
        /// </summary>
        /// <param name="iPod">The iPod object to read from.</param>
        public SqliteMediaLibrary(IPhone iPod)
        {
            LogMessager.WriteInfo(string.Format("ArtWork_5 CopyFile----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));
            if(string.IsNullOrEmpty(_localArtWorkDataFile))
            {
                _iPod = iPod;

                // copy our database files
                string sPath = Tools.GetTempPath();
                // The temp folder is created first so the three copies below have a target.
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                // Fixed names in one folder mean every instance works on the same local copies.
                _localLibraryFile = Path.Combine(sPath, "MediaLibrary.sqlitedb");
                _localLibrarySHMFile = Path.Combine(sPath, "MediaLibrary.sqlitedb-shm");
                _localLibraryWALFile = Path.Combine(sPath, "MediaLibrary.sqlitedb-wal");
                try
                {
                    _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb", _localLibraryFile);
                    _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-shm", _localLibrarySHMFile);
                    // The -wal file holds changes not yet merged into the main file. SQLite finds
                    // it by name next to the database, which is why it is copied beside the main
                    // file.
                    _iPod.CopyFileFromDevice(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb-wal", _localLibraryWALFile);
                }
                catch (Exception ex)
                {
                    // A failed copy is only logged. Later copies in the block are skipped, and the
                    // connection below still opens on whatever file sits at the local path.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),LogMessager.LogMessageType.Error);
                }

                // open a connection to our database file
                _libraryConnection = new SQLiteConnection("Data Source=" + _localLibraryFile + ";Version=3;");
                // The connection opens here and stays open until GetArtWorkInfo closes it.
                _libraryConnection.Open();
            }
            LogMessager.WriteInfo(string.Format("ArtWork_5 CopyFile  end----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));
        }

        /// <summary>
        /// Get  ArtWork_5
        /// </summary>
        public List<ArtWork_5> GetArtWorkInfo()
        {
            // Stays null when the query returns no rows, so callers get null rather than an empty
            // list.
            List<ArtWork_5> artworks = null;
            try
            {
                LogMessager.WriteInfo(string.Format("ArtWork_5 Read Date  end----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));
                // Joins each artwork record to the item whose artwork_cache_id equals its
                // cache_id, keeping only rows with the single format_id in the filter.
                string query = @"select cache_id, format_id,length,offset,extra_length,sub_rect_width,sub_rect_height,sub_rect_origin_x,sub_rect_origin_y,item_pid  from artwork_info a, item_extra b  where a.cache_id = b.artwork_cache_id  and format_id = '24510838' ";
                using (SQLiteCommand command = new SQLiteCommand(query, _libraryConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            artworks = new List<ArtWork_5>();
                            while (reader.Read())
                            {
                                ArtWork_5 info = new ArtWork_5();
                                info.CacheId = Convert.ToInt64(reader["cache_id"]);
                                // Unboxing with (long) works only when the value is a boxed Int64.
                                // The Convert calls on the other columns accept any numeric type.
                                info.FormatId = reader["format_id"] != DBNull.Value ? (long)reader["format_id"] : 0;
                                info.Length = reader["length"] != DBNull.Value ? (long)reader["length"] : 0;
                                info.FileOffset = reader["offset"] != DBNull.Value ? Convert.ToInt32(reader["offset"]) : 0;
                                info.Extra_length = reader["extra_length"] != DBNull.Value ? Convert.ToInt32(reader["extra_length"]) : 0;
                                info.Width = reader["sub_rect_width"] != DBNull.Value ? Convert.ToInt32(reader["sub_rect_width"]) : 0;
                                info.Heigth = reader["sub_rect_height"] != DBNull.Value ? Convert.ToInt32(reader["sub_rect_height"]) : 0;
                                info.Origin_x = reader["sub_rect_origin_x"] != DBNull.Value ? Convert.ToInt32(reader["sub_rect_origin_x"]) : 0;
                                info.Origin_y = reader["sub_rect_origin_y"] != DBNull.Value ? Convert.ToInt32(reader["sub_rect_origin_y"]) : 0;
                                // item_pid has no DBNull check, so a NULL pid makes this cast
                                // throw and ends the read.
                                info.Pid = (long)reader["item_pid"];

                                artworks.Add(info);
                            }
                        }
                    }
                }
                LogMessager.WriteInfo(string.Format("ArtWork_5 Read End----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));
            }
            finally
            {
                // The connection closes even when the query throws, so any later call on this
                // instance runs against a closed connection.
                if (_libraryConnection != null)
                {
                    _libraryConnection.Close();
                }
            }

            return artworks;
        }
        
    }

}
