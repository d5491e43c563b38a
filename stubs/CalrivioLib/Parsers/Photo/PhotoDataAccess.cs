// Stands in for CalrivioLib.Parsers.Photo.PhotoDataAccess of the absent CalrivioLib library: reads
// a copy of an iOS device's photo library database (Photos.sqlite: the assets table ZGENERICASSET,
// ZASSET from iOS 14, the albums ZGENERICALBUM and their Z_nASSETS join table) into albums and
// photos, and reads thumbnails from the device through the IPhone. The device's own smart albums
// (favorites, videos, screenshots ...) are filled from the assets' kind and subtype (1 panorama,
// 2 live photo, 10 screenshot; for videos 101 slo-mo, 102 time-lapse) and flags.
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace CalrivioLib.Parsers.Photo
{
    public class PhotoDataAccess
    {
        private const int UserAlbumKind = 2;
        private const int PhotoStreamKind = 1505;
        private static readonly DateTime CocoaEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly IPhone iphone;
        private readonly List<NewPhoto> photos = new List<NewPhoto>();
        private readonly Dictionary<int, List<int>> albumPhotoKeys = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, Func<NewPhoto, bool>> builtInAlbums = new Dictionary<int, Func<NewPhoto, bool>>();
        private readonly Dictionary<int, List<NewPhoto>> bursts = new Dictionary<int, List<NewPhoto>>();
        private readonly Dictionary<int, string> burstIds = new Dictionary<int, string>();
        private readonly HashSet<int> favorites = new HashSet<int>();
        private readonly HashSet<int> located = new HashSet<int>();
        private readonly HashSet<int> screenshots = new HashSet<int>();

        public List<NewPhotoAlbum> PhotoAlbumList { get; private set; } = new List<NewPhotoAlbum>();

        /// <summary>No device: only GetThumbnailDataFromStream is of use (iCloud's photos).</summary>
        public PhotoDataAccess()
        {
        }

        /// <summary>Reads the database copied from the device to databasePath; iphone reads the thumbnails.</summary>
        public PhotoDataAccess(IPhone iphone, string databasePath)
        {
            this.iphone = iphone;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Read Only=True"))
            {
                connection.Open();
                ReadPhotos(connection);
                ReadAlbums(connection);
            }
            AddBuiltInAlbums();
        }

        private void ReadPhotos(SQLiteConnection connection)
        {
            string table = TableExists(connection, "ZASSET") ? "ZASSET" : "ZGENERICASSET";
            HashSet<string> columns = Columns(connection, table);
            Func<string, string> column = name => columns.Contains(name) ? "a." + name : "NULL";
            string sizeJoin = "";
            string size = "NULL";
            if (TableExists(connection, "ZADDITIONALASSETATTRIBUTES") && Columns(connection, "ZADDITIONALASSETATTRIBUTES").Contains("ZORIGINALFILESIZE"))
            {
                sizeJoin = " LEFT JOIN ZADDITIONALASSETATTRIBUTES x ON x.ZASSET = a.Z_PK";
                size = "x.ZORIGINALFILESIZE";
            }
            string trashed = columns.Contains("ZTRASHEDSTATE") ? " WHERE a.ZTRASHEDSTATE = 0 OR a.ZTRASHEDSTATE IS NULL" : "";
            string sql = string.Format("SELECT a.Z_PK, a.ZDIRECTORY, a.ZFILENAME, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9} FROM {10} a{11}{12}",
                column("ZDATECREATED"), column("ZKIND"), column("ZKINDSUBTYPE"), column("ZFAVORITE"), column("ZWIDTH"), column("ZHEIGHT"),
                column("ZLATITUDE"), column("ZAVALANCHEUUID"), column("ZHASADJUSTMENTS"), size, table, sizeJoin, trashed);
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string directory = "/" + (reader[1] as string ?? "").Trim('/');
                    string fileName = reader[2] as string ?? "";
                    int kind = ToInt(reader[4]);
                    int subtype = ToInt(reader[5]);
                    NewPhoto photo = new NewPhoto
                    {
                        Key = ToInt(reader[0]),
                        Directory = directory,
                        FileName = fileName,
                        FileNameNoExtension = Path.GetFileNameWithoutExtension(fileName),
                        FileExtension = Path.GetExtension(fileName),
                        FilePath = directory + "/" + fileName,
                        CreateDate = reader[3] is DBNull ? DateTime.MinValue : CocoaEpoch.AddSeconds(Convert.ToDouble(reader[3])).ToLocalTime(),
                        IsVideo = kind == 1,
                        PhotoType = TypeOf(kind, subtype),
                        OriginalWidth = ToInt(reader[7]),
                        OriginalHeigth = ToInt(reader[8]),
                        FileSize = reader[12] is DBNull ? 0 : Convert.ToInt64(reader[12]),
                        ThumbnailImageDirectory = "/PhotoData/Thumbnails/V2" + directory + "/" + fileName
                    };
                    photo.ThumFilePath = photo.ThumbnailImageDirectory + "/5005.JPG";
                    if (ToInt(reader[11]) == 1)
                    {
                        photo.AdjustmentsList.Add("/PhotoData/Mutations" + directory + "/" + photo.FileNameNoExtension + "/Adjustments/FullSizeRender" + (photo.IsVideo ? ".mov" : ".jpg"));
                    }
                    if (ToInt(reader[6]) == 1)
                    {
                        favorites.Add(photo.Key);
                    }
                    if (kind == 0 && subtype == 10)
                    {
                        screenshots.Add(photo.Key);
                    }
                    if (!(reader[9] is DBNull) && Math.Abs(Convert.ToDouble(reader[9])) <= 90)
                    {
                        located.Add(photo.Key);
                    }
                    string burst = reader[10] as string;
                    if (!string.IsNullOrEmpty(burst))
                    {
                        burstIds[photo.Key] = burst;
                    }
                    photos.Add(photo);
                }
            }
        }

        private static PhotoTypeEnum TypeOf(int kind, int subtype)
        {
            if (kind == 1)
            {
                return subtype == 101 ? PhotoTypeEnum.SlowMovie : subtype == 102 ? PhotoTypeEnum.TimeLapse : PhotoTypeEnum.Video;
            }
            return subtype == 1 ? PhotoTypeEnum.Panoramas : subtype == 2 ? PhotoTypeEnum.LivePhoto : PhotoTypeEnum.Photo;
        }

        private void ReadAlbums(SQLiteConnection connection)
        {
            if (!TableExists(connection, "ZGENERICALBUM"))
            {
                return;
            }
            string sql = "SELECT Z_PK, ZTITLE, ZKIND FROM ZGENERICALBUM WHERE ZKIND IN (@user, @stream)"
                + (Columns(connection, "ZGENERICALBUM").Contains("ZTRASHEDSTATE") ? " AND (ZTRASHEDSTATE = 0 OR ZTRASHEDSTATE IS NULL)" : "");
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@user", UserAlbumKind);
                command.Parameters.AddWithValue("@stream", PhotoStreamKind);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        bool isStream = ToInt(reader[2]) == PhotoStreamKind;
                        PhotoAlbumList.Add(new NewPhotoAlbum
                        {
                            Key = ToInt(reader[0]),
                            Title = reader[1] as string,
                            AlbumType = isStream ? AlbumTypeEnum.UserDefine : AlbumTypeEnum.UserAlbum,
                            CustomerType = CustomerTypeEnum.NormalAlbum,
                            IsDeviceAlbum = true
                        });
                        albumPhotoKeys[ToInt(reader[0])] = new List<int>();
                    }
                }
            }
            string joinTable = TableNames(connection).FirstOrDefault(n => n.StartsWith("Z_") && n.EndsWith("ASSETS")
                && Columns(connection, n).Any(c => c.EndsWith("ALBUMS")));
            if (joinTable == null)
            {
                return;
            }
            HashSet<string> joinColumns = Columns(connection, joinTable);
            string albumColumn = joinColumns.First(c => c.EndsWith("ALBUMS"));
            string assetColumn = joinColumns.First(c => c.EndsWith("ASSETS"));
            using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT {0}, {1} FROM {2}", albumColumn, assetColumn, joinTable), connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    List<int> keys;
                    if (albumPhotoKeys.TryGetValue(ToInt(reader[0]), out keys))
                    {
                        keys.Add(ToInt(reader[1]));
                    }
                }
            }
        }

        /// <summary>All photos and the camera roll, then the smart albums the device fills itself, keyed below zero.</summary>
        private void AddBuiltInAlbums()
        {
            AddBuiltInAlbum(-1, "All Photos", AlbumTypeEnum.ALLPHOTOS, CustomerTypeEnum.NormalAlbum, p => true);
            AddBuiltInAlbum(-2, "Camera Roll", AlbumTypeEnum.CAMERAROLL, CustomerTypeEnum.NormalAlbum, p => p.Directory.StartsWith("/DCIM"));
            AddBuiltInAlbum(-3, "Favorites", AlbumTypeEnum.Smart, CustomerTypeEnum.FAVORITE, p => favorites.Contains(p.Key));
            AddBuiltInAlbum(-4, "Videos", AlbumTypeEnum.Smart, CustomerTypeEnum.VIDEOS, p => p.IsVideo);
            AddBuiltInAlbum(-5, "Live Photos", AlbumTypeEnum.Smart, CustomerTypeEnum.LIVE_PHOTO, p => p.PhotoType == PhotoTypeEnum.LivePhoto);
            AddBuiltInAlbum(-6, "Panoramas", AlbumTypeEnum.Smart, CustomerTypeEnum.PANORAMAS, p => p.PhotoType == PhotoTypeEnum.Panoramas);
            AddBuiltInAlbum(-7, "Slo-mo", AlbumTypeEnum.Smart, CustomerTypeEnum.SLO_MO, p => p.PhotoType == PhotoTypeEnum.SlowMovie);
            AddBuiltInAlbum(-8, "Time-lapse", AlbumTypeEnum.Smart, CustomerTypeEnum.TIME_LAPSE, p => p.PhotoType == PhotoTypeEnum.TimeLapse);
            AddBuiltInAlbum(-9, "Places", AlbumTypeEnum.Smart, CustomerTypeEnum.LOCATION, p => located.Contains(p.Key));
            AddBuiltInAlbum(-10, "Screenshots", AlbumTypeEnum.Smart, CustomerTypeEnum.SCREEN_SHOT, p => screenshots.Contains(p.Key));
            int index = 0;
            foreach (IGrouping<string, NewPhoto> group in photos.Where(p => burstIds.ContainsKey(p.Key)).GroupBy(p => burstIds[p.Key]))
            {
                bursts[-100 - index++] = group.ToList();
            }
        }

        private void AddBuiltInAlbum(int key, string title, AlbumTypeEnum type, CustomerTypeEnum customerType, Func<NewPhoto, bool> contains)
        {
            builtInAlbums[key] = contains;
            PhotoAlbumList.Add(new NewPhotoAlbum { Key = key, Title = title, AlbumType = type, CustomerType = customerType, IsDeviceAlbum = true });
        }

        public List<NewPhoto> GetPhotoInfoByAlbum(NewPhotoAlbum album)
        {
            List<NewPhoto> result;
            Func<NewPhoto, bool> contains;
            List<int> keys;
            if (album == null)
            {
                return new List<NewPhoto>();
            }
            if (builtInAlbums.TryGetValue(album.Key, out contains))
            {
                result = photos.Where(contains).ToList();
            }
            else if (albumPhotoKeys.TryGetValue(album.Key, out keys))
            {
                HashSet<int> set = new HashSet<int>(keys);
                result = photos.Where(p => set.Contains(p.Key)).ToList();
            }
            else
            {
                result = new List<NewPhoto>();
            }
            result.ForEach(p => p.AlbumTitle = album.Title);
            return result;
        }

        public int GetPhotoInfoByAlbumCount(NewPhotoAlbum album)
        {
            return GetPhotoInfoByAlbum(album).Count;
        }

        /// <summary>One album for each burst: the photos the camera took together.</summary>
        public List<NewPhotoAlbum> GetPhotoBurstsAlbums()
        {
            return bursts.Select(b => new NewPhotoAlbum
            {
                Key = b.Key,
                Title = b.Value[0].FileNameNoExtension,
                AlbumType = AlbumTypeEnum.PhotoBursts,
                PhotoCount = b.Value.Count,
                IsDeviceAlbum = true
            }).ToList();
        }

        public int GetPhotoBurstsAlbumCount(NewPhotoAlbum album)
        {
            return GetPhotoInfoByPhotoBurstsAlbum(album).Count;
        }

        public List<NewPhoto> GetPhotoInfoByPhotoBurstsAlbum(NewPhotoAlbum album)
        {
            List<NewPhoto> burst;
            return album != null && bursts.TryGetValue(album.Key, out burst) ? burst.ToList() : new List<NewPhoto>();
        }

        /// <summary>
        /// A small JPEG of the photo: from the device's thumbnail when it has one, else from the
        /// photo itself (a live photo's still). Null when neither can be read.
        /// </summary>
        public byte[] GetPhotoThumbnailData(string filePath, string thumbnailPath, bool isLivePhoto)
        {
            if (iphone == null)
            {
                return null;
            }
            string path = !string.IsNullOrEmpty(thumbnailPath) && iphone.ItemExists(thumbnailPath) ? thumbnailPath : filePath;
            if (string.IsNullOrEmpty(path) || !iphone.ItemExists(path))
            {
                return null;
            }
            byte[] data = iphone.ReadFileFromDevice(path);
            return data == null ? null : GetThumbnailDataFromStream(data, false);
        }

        /// <summary>The image scaled to at most 200 pixels a side as JPEG, or with isOriginalSize as it is; the data unchanged when it is no image.</summary>
        public byte[] GetThumbnailDataFromStream(byte[] data, bool isOriginalSize)
        {
            if (data == null || isOriginalSize)
            {
                return data;
            }
            try
            {
                using (MemoryStream input = new MemoryStream(data))
                using (Image image = Image.FromStream(input))
                {
                    double scale = Math.Min(1.0, 200.0 / Math.Max(image.Width, image.Height));
                    using (Bitmap thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                    using (MemoryStream output = new MemoryStream())
                    {
                        thumbnail.Save(output, ImageFormat.Jpeg);
                        return output.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                return data;
            }
        }

        private static int ToInt(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        private static bool TableExists(SQLiteConnection connection, string table)
        {
            return TableNames(connection).Contains(table);
        }

        private static List<string> TableNames(SQLiteConnection connection)
        {
            List<string> names = new List<string>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            return names;
        }

        private static HashSet<string> Columns(SQLiteConnection connection, string table)
        {
            HashSet<string> columns = new HashSet<string>();
            using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(" + table + ")", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(1));
                }
            }
            return columns;
        }
    }
}
