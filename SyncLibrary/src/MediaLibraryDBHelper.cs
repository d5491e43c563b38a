/*
 * Reads artwork locations for device tracks from a copy of the device's media library SQLite
 * database. The constructor records the device's major version, OpenDataBase extracts the database
 * when its path is not yet known and opens a connection, and the read methods then query that
 * connection, so they need OpenDataBase to succeed first. Artwork paths come either from a stored
 * relative_path or from a SHA-1 hex digest of a token or cache id: the first two hex characters
 * name a folder and the rest give a file name, which is checked against files on the device.
 * ReadTrackArtworkInfos fills a pid-to-cache-id dictionary that ReadTrackArtworkFileName reads and
 * UnReleaseData clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using System.IO;
using ToolsHelper.SysLog;
using SyncLibrary.Entity;
using System.Data.SQLite;
using System.Data;
using System.Security.Cryptography;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.Tool;

namespace SyncLibrary
{
    /// <summary>
    /// Holds one device, one database connection and one artwork cache; an instance serves a single
    /// device and is not shared between devices.
    /// </summary>
    public class MediaLibraryDBHelper
    {

        #region memberField
        /// <summary>
        /// Gets the versionchat.
        /// </summary>
        /// <value>The versionchat.</value>
        public int VersionChat
        {
            get { return versionchat; }
        }
        /// <summary>
        /// Stays 8 when the device reports an empty version string; otherwise GetDeviceVersion
        /// replaces it with the parsed major number.
        /// </summary>
        private int versionchat=8;//iOS7:7,iOS8:8,iOS9:9

        /// <summary>
        /// The _database connection
        /// </summary>
        private SQLiteConnection _libraryConnection;
        /// <summary>
        /// The _ipod
        /// </summary>
        private IPhone _ipod;
        /// <summary>
        /// Maps a track key to its artwork_cache_id; the key is sync_id on 7.x devices and item_pid
        /// on others, as chosen in ReadTrackArtworkInfos.
        /// </summary>
        private Dictionary<long, long> artworkDict = new Dictionary<long, long>();
        #endregion

        #region methods
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaLibraryDBHelper"/> class.
        /// </summary>
        /// <param name="ipod">The ipod.</param>
        public MediaLibraryDBHelper(IPhone ipod)
        {
            this._ipod = ipod;
            // The version is read once here, so VersionChat reflects the device as it was at
            // construction.
            this.GetDeviceVersion();
        }

        /// <summary>
        /// Gets the device version.
        /// </summary>
        private void GetDeviceVersion()
        {
            string Version = this._ipod.DeviceInfo.Version;
            if (!string.IsNullOrEmpty(Version))
            {
                // Only the Major component of the parsed version is kept.
                Version version = LoadMediaLibrary.Instence().ConverStringToVersion(Version);
                this.versionchat = version.Major;
            }
        }

        /// <summary>
        /// Opens the data base.
        /// </summary>
        /// <returns></returns>
        public bool OpenDataBase()
        {
            bool isOpened = true;
            try
            {
                if (this._ipod == null)
                {
                    return false;
                }
                // Extraction runs only when the shared database path is empty, and the path is
                // checked again afterwards, so an extraction that leaves it empty gives false
                // without throwing.
                if (string.IsNullOrEmpty(LoadMediaLibrary.Instence().MediaDBPath))
                {
                    ExtractDeviceDBFiles extract = new ExtractDeviceDBFiles(this._ipod, ExtractType.MediaLibrary);
                    extract.StartExtract();
                    if (String.IsNullOrEmpty(LoadMediaLibrary.Instence().MediaDBPath))
                    {
                        LogMessager.WriteInfo("Read MediaDataBase Is Error.");
                        return false;
                    }
                }
                // Any exception from building or opening the connection is caught and reported as
                // false; the field may then hold a connection that never opened.
                this._libraryConnection = new SQLiteConnection("Data Source=" + LoadMediaLibrary.Instence().MediaDBPath + ";Version=3;");
                this._libraryConnection.Open();
                isOpened = true;
            }
            catch (Exception ex)
            {
                isOpened = false;
            }
            return isOpened;
        }

        /// <summary>
        /// Closes the _ipod.
        /// </summary>
        public void CloseDB()
        {
            // Close is followed by Dispose, but the field keeps its reference here, unlike
            // Disposable, which also sets it to null.
            if (this._libraryConnection != null)
            {
                this._libraryConnection.Close();
                this._libraryConnection.Dispose();
            }
        }

        /// <summary>
        /// IOS9 Reads the ios9 artwork items.
        /// </summary>
        public void ReadiOS9ArtworkItems(List<Track> MediaTracks)
        {
            // Root on the device that each stored relative_path is appended to.
            string art_filepath = "/iTunes_Control/iTunes/Artwork/Originals";
            foreach (var track in MediaTracks)
            {
                long Pid=0;
                using (SQLiteCommand item_store_cmd = new SQLiteCommand("SELECT item_pid FROM item_store where sync_id = @sync_id", this._libraryConnection))
                {
                    item_store_cmd.Parameters.AddWithValue("@sync_id", track.DBId);
                    using (SQLiteDataReader reader = item_store_cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Pid = reader["item_pid"] != null ? long.Parse(reader["item_pid"].ToString()) : 0;
                            break;
                        }
                    }
                }
                if (Pid == 0)
                {
                    Pid = track.DBId;
                }


                // Records whether the direct lookup found any path; the fallback query below runs
                // only when it found none.
                bool bExit = false;
                // Looks the track's DBId up as an entity_pid. Each row with a non-empty
                // relative_path adds one ArtworkEntity, so a track can end up with several.
                using (SQLiteCommand cmd = new SQLiteCommand(@"select relative_path from artwork where artwork.artwork_token =(
select artwork_token from artwork_token where entity_pid = @entity_pid)", this._libraryConnection))
                 {
                     cmd.Parameters.AddWithValue("@entity_pid", track.DBId);
                     using (SQLiteDataReader reader = cmd.ExecuteReader())
                     {
                         while (reader.Read())
                         {
                             ArtworkEntity artwork = new ArtworkEntity();
                             // The reader yields DBNull for NULL columns, and DBNull.ToString() is
                             // empty, so the IsNullOrEmpty test below skips NULL paths.
                             string FilePath = reader["relative_path"] != null ? reader["relative_path"].ToString() : "";
                             if (!string.IsNullOrEmpty(FilePath))
                             {
                                 artwork.FilePath = Path.Combine(art_filepath, FilePath);
                                 track.ArtworkList.Add(artwork);
                                 bExit = true;
                             }
                         }
                     }
                 }
                if (!bExit)
                {
                    // Fallback that treats DBId as a sync_id: item_store maps it to item_pid,
                    // which is then used as the entity_pid. Example: a track whose DBId matched no
                    // entity_pid above, but appears in item_store, gets its artwork through this
                    // chain.
                    using (SQLiteCommand cmd = new SQLiteCommand(@"select relative_path from artwork where artwork.artwork_token =(
select artwork_token from artwork_token where entity_pid = (
select item_pid from item_store where sync_id =@sync_id))", this._libraryConnection))
                    {
                        cmd.Parameters.AddWithValue("@sync_id", track.DBId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ArtworkEntity artwork = new ArtworkEntity();
                                string FilePath = reader["relative_path"] != null ? reader["relative_path"].ToString() : "";
                                if (!string.IsNullOrEmpty(FilePath))
                                {
                                    artwork.FilePath = Path.Combine(art_filepath, FilePath);
                                    track.ArtworkList.Add(artwork);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IOS8 Reads the ios8 artwork items.
        /// </summary>
        public void ReadiOS8ArtworkItems(List<Track> MediaTracks)
        {
            string art_filepath = "/iTunes_Control/iTunes/Artwork/Originals";
            foreach (var track in MediaTracks)
            {
                // Follows one chain per track, sync_id to item_pid in item_store, item_pid to
                // sync_artwork_token in item_artwork, then to artwork.relative_path, with no
                // fallback when nothing matches.
                using (SQLiteCommand cmd = new SQLiteCommand(@"select relative_path from artwork where artwork.artwork_token =(
select sync_artwork_token from item_artwork where item_pid = (
select item_pid from item_store where sync_id =@sync_id))", this._libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@sync_id", track.DBId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ArtworkEntity artwork = new ArtworkEntity();
                            string FilePath = reader["relative_path"] != null ? reader["relative_path"].ToString() : "";
                            if (!string.IsNullOrEmpty(FilePath))
                            {
                                artwork.FilePath = Path.Combine(art_filepath, FilePath);
                                track.ArtworkList.Add(artwork);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the new ios artwork items.
        /// </summary>
        /// <param name="MediaTracks">The media tracks.</param>
        public void ReadNewIosArtworkItems(List<Track> MediaTracks)
        {
            foreach (var track in MediaTracks)
            {
                // Here the token is not looked up in the artwork table; it is hashed and turned
                // into a path by GetIos8ArtworkFileName, which probes the device for the file.
                using (SQLiteCommand cmd = new SQLiteCommand(@"select sync_artwork_token from item_artwork where item_artwork.item_pid =(select item_pid from item_store where sync_id =@sync_id)", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@sync_id", track.DBId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ArtworkEntity artwork = new ArtworkEntity();
                            string FilePath = reader["sync_artwork_token"] != null ? reader["sync_artwork_token"].ToString() : "";  
                            if (!string.IsNullOrEmpty(FilePath))
                            {
                                // Example: if the digest begins "AB12", it is lowercased to
                                // "ab12…", giving folder "ab" and a file named from the remaining
                                // 38 characters.
                                string hash = ConvertArtworkCacheID(FilePath);
                                string folderName = GetIos8ArtworkFileName(hash);
                                artwork.FilePath = folderName;
                                track.ArtworkList.Add(artwork);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each distinct format_id in artwork_info; grouping removes duplicates, and NULL
        /// or empty values are skipped.
        /// </summary>
        public List<string> ReadArtworkFormatIDs()
        {
            string formatID = "";
            List<string> formatIDList = new List<string>();
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT format_id FROM artwork_info group by format_id", _libraryConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        formatID = reader["format_id"] != System.DBNull.Value ? reader["format_id"].ToString() : "";
                        if (!string.IsNullOrEmpty(formatID))
                        {
                            formatIDList.Add(formatID);
                        }
                    }
                }
            }
            return formatIDList;
        }

        /// <summary>
        /// Reads the track artwork infos.
        /// </summary>
        public void ReadTrackArtworkInfos()
        {
            string sql = "";
            // This tests the raw version string, not versionchat. On 7.x the join keys the cache
            // by item_store.sync_id; every other version keys it by item_extra.item_pid.
            if (_ipod.DeviceInfo.Version.StartsWith("7."))
            {
                sql = "SELECT artwork_cache_id,item_store.sync_id as pid FROM item_store,item_extra where item_store.item_pid = item_extra.item_pid";
            }
            else
            {
                sql = "SELECT artwork_cache_id,item_pid as pid FROM item_extra";
            }
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _libraryConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The direct cast to long needs the column to hold an integer; NULL
                        // becomes 0.
                        long artworkCahceID = reader["artwork_cache_id"] != DBNull.Value ? (long)reader["artwork_cache_id"] : 0;
                        long pid = reader["pid"] != DBNull.Value ? (long)reader["pid"] : 0;
                        // When a key repeats, the first row read is kept and later ones are
                        // ignored.
                        if (!this.artworkDict.ContainsKey(pid))
                        {
                            this.artworkDict.Add(pid, artworkCahceID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the track artwork file name.
        /// </summary>
        /// <param name="DBId">The track id.</param>
        public string ReadTrackArtworkFileName(long DBId)
        {
            // An id missing from the cache leaves artid at 0, and the text "0" is then hashed like
            // any other id.
            long artid = 0;
            if(this.artworkDict.ContainsKey(DBId))
            {
                artid = artworkDict[DBId];
            }

            // The digest is 40 uppercase hex characters, because SHA-1 yields 20 bytes and
            // BitConverter output has its dashes removed; it is empty only if hashing threw.
            string hash = ConvertArtworkCacheID(artid.ToString());
            return GetArtworkFileName(hash);
        }

        /// <summary>
        /// Gets the artwork name of the thub with the hash.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <returns></returns>
        private string GetArtworkFileName(string hash)
        {
            // An empty hash, from an empty id or a failed hash, gives null instead of a path.
            if (string.IsNullOrEmpty(hash)) { return null; }
            hash = hash.ToLower();
            string fileName = "";
            string folderName = GetArtworkFolderName(hash);
            if (!string.IsNullOrEmpty(folderName))
            {
                // For a 40-character hash, Substring(2, 40 - 24) takes the 16 characters at
                // positions 2 to 17. Example: "ab0123…" gives folder "ab" and a 16-character
                // candidate starting "0123".
                fileName = hash.Substring(2, hash.Length - 24);
                fileName = CheckFileName(folderName, fileName);
                // When CheckFileName finds no match it returns empty, so the result is just the
                // folder name followed by a slash.
                fileName = folderName + @"/" + fileName;
            }
            return fileName;
        }

        /// <summary>
        /// Gets the artwork name of the thub with the hash.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <returns></returns>
        private string GetIos8ArtworkFileName(string hash)
        {
            if (string.IsNullOrEmpty(hash)) { return null; }
            hash = hash.ToLower();
            string fileName = "";
            string folderName = GetArtworkFolderName(hash);
            if (!string.IsNullOrEmpty(folderName))
            {
                // On non-8.x devices the folder may already have lost a leading zero in
                // GetArtworkFolderName.
                folderName = "/iTunes_Control/iTunes/Artwork/Originals/" + folderName;
                // Substring(2, Length - 2) keeps all of the hash after the folder characters, 38
                // of the 40. Only the .jpeg name is checked on the device; the .jpg name is used
                // without a check.
                fileName = hash.Substring(2, hash.Length - 2)+".jpeg";
                fileName = folderName + @"/" + fileName;
                if (!this._ipod.ItemExists(fileName))
                {
                    fileName = hash.Substring(2, hash.Length - 2)+".jpg";
                    fileName = folderName + @"/" + fileName;
                }
            }
            return fileName;
        }

        /// <summary>
        /// Gets all files in this folder.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public List<FileInfoEntity> GetAllFiles(string fileName)
        {
            // Returns null, not an empty list, when the directory has no files or the listing
            // fails, so callers must test for null.
            List<FileInfoEntity> FileList = null;
            List<IPhoneFileInfo> items = this._ipod.GetItemsInDirectory(fileName, DirectoryItems.Files);
            if (items != null && items.Count > 0)
            {
                FileList = new List<FileInfoEntity>();
                foreach (IPhoneFileInfo item in items)
                {
                    FileInfoEntity itemInfo = new FileInfoEntity()
                    {
                        FileName = item.Name,
                        FilePath = item.Path,
                        ByteLenth = item.Size,
                        FileSize = Tools.GetFileSizeString(item.Size, 0),
                        LastEditedTime = item.LastEdited.ToString()
                    };

                    FileList.Add(itemInfo);
                }
            }
            return FileList;
        }

        /// <summary>
        /// Checks the filename of the flies.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private string CheckFileName(string folderName, string fileName)
        {
            string fileTrueName = "";
            // Looks in Artwork/<folder>, not in the Originals tree used by the iOS 8 and 9
            // readers.
            string filePath = "/iTunes_Control/iTunes/Artwork/" + folderName;
            if (this._ipod.ItemExists(filePath))
            {
                List<FileInfoEntity> files = GetAllFiles(filePath);
                if (files != null)
                {
                    foreach (FileInfoEntity file in files)
                    {
                        // The part of a device file name before the first underscore is what gets
                        // compared with the expected name.
                        string[] names = file.FileName.Split('_');
                        if (names == null) continue;
                        string realName = names.First();
                        // An exact match returns the expected name. Otherwise both names are
                        // compared with every '0' removed; for example "0a1b" and "a01b" both
                        // become "a1b", and then the device's own prefix is returned. The first
                        // match in listing order wins.
                        if (realName == fileName)
                        {
                            fileTrueName = fileName;
                            break;
                        }
                        else
                        {
                            string iphoneFilename = realName.Replace("0", "");
                            string xmlName = fileName.Replace("0", "");
                            if (iphoneFilename == xmlName)
                            {
                                fileTrueName = realName;
                                break;
                            }
                        }
                    }
                }
            }
            return fileTrueName;
        }

        /// <summary>
        /// Gets the name of the artwork folder.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <returns></returns>
        private string GetArtworkFolderName(string hash)
        {
            if (string.IsNullOrEmpty(hash)) { return null; }

            // The first two hex characters of the hash name the artwork folder.
            string floder_name = hash.Substring(0, 2);
            if (!this._ipod.DeviceInfo.Version.StartsWith("8."))
            {
                // Outside 8.x one leading zero is dropped, so "0f" becomes "f"; folders on 8.x
                // keep both characters.
                if (floder_name.StartsWith("0")) floder_name = floder_name.Substring(1, floder_name.Length - 1);
            }
            return floder_name;
        }

        /// <summary>
        /// Converts the artwork id.
        /// </summary>
        /// <param name="CacheId">The cache id.</param>
        /// <returns></returns>
        private string ConvertArtworkCacheID(string CacheId)
        {
            string hash = "";
            // An empty id gives an empty hash, which GetArtworkFileName and GetIos8ArtworkFileName
            // turn into null.
            if (string.IsNullOrEmpty(CacheId)) { return hash; }
            try
            {
                //取得字符数组
                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    // Hashes the UTF-8 bytes of the id's text, such as the decimal digits of a
                    // cache id or the token string.
                    byte[] cacheIDByte = Encoding.UTF8.GetBytes(CacheId);
                    //计算哈希
                    byte[] digest = sha1.ComputeHash(cacheIDByte);
                    sha1.Clear();
                    cacheIDByte = null;
                    //转换为十六进制字符串输出
                    hash = BitConverter.ToString(digest).Replace("-", "");
                }
            }
            catch (Exception ex)
            {
                hash = "";
            }
            return hash;
        }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Disposables this instance.
        /// </summary>
        public void Disposable()
        {
            // Setting the field to null makes a later CloseDB or Disposable do nothing. The
            // artwork cache is left as it is; UnReleaseData clears it.
            if (this._libraryConnection != null)
            {
                this._libraryConnection.Dispose();
                this._libraryConnection = null;
            }
        }

        /// <summary>
        /// After this, ReadTrackArtworkFileName finds no cached ids, and every lookup hashes "0",
        /// until ReadTrackArtworkInfos runs again.
        /// </summary>
        public void UnReleaseData()
        {
            if(artworkDict!=null)
            {
                artworkDict.Clear();
            }
        }
        #endregion
    }
}
