using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.iTunesCDB.Sync
{
    /// <summary>
    /// A photo of the computer queued for the device: its file, the asset id the device asks for
    /// it by, and its creation time.
    /// </summary>
    public class PhotoModel
    {
        public string AssetId { get; set; }
        public string PhotoPath { get; set; }
        public DateTime CreateDateTime { get; set; }
    }

    /// <summary>
    /// A photo row of the device's Photos.sqlite.
    /// </summary>
    public class PhotoInfo
    {
        public int PhotoKeys { get; set; }
        public string PhotoUUID { get; set; }
        public decimal CreateDate { get; set; }
        public decimal ModificationDate { get; set; }
        public string FileName { get; set; }
        public string PhotoPath { get; set; }
    }

    /// <summary>
    /// An album row of the device's Photos.sqlite.
    /// </summary>
    public class PhotoAlbumInfo
    {
        public int Zkey { get; set; }
        public string AlbumName { get; set; }
        public int AlbumKIND { get; set; }
        public string PhotoUUID { get; set; }
    }

    /// <summary>
    /// The UUIDs of the photos already in the device's library, so that a photo is not added twice.
    /// </summary>
    public class PhotoUUIDTools
    {
        private static PhotoUUIDTools _instence;

        private List<string> _photoUUID = new List<string>();

        public static PhotoUUIDTools getInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoUUIDTools();
            }
            return _instence;
        }

        public string PhotoDBPath { get; set; }

        public List<string> PhotoUUID
        {
            get { return _photoUUID; }
        }

        /// <summary>
        /// Adds the UUID of every photo of the open library (ZGENERICASSET, or ZASSET on newer
        /// systems) that is not in the list yet.
        /// </summary>
        public void QuickAllPhotosUUIDs(SQLiteConnection connection)
        {
            if (connection == null)
            {
                return;
            }
            string table = "ZGENERICASSET";
            using (SQLiteCommand check = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name", connection))
            {
                check.Parameters.AddWithValue("@name", table);
                if (Convert.ToInt32(check.ExecuteScalar()) == 0)
                {
                    table = "ZASSET";
                }
            }
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT ZUUID FROM " + table + " WHERE ZUUID IS NOT NULL", connection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object value = reader[0];
                    string uuid = value is byte[] ? new Guid((byte[])value).ToString().ToUpper() : value.ToString();
                    if (!_photoUUID.Contains(uuid))
                    {
                        _photoUUID.Add(uuid);
                    }
                }
            }
        }
    }
}
