// Stands in for the photo models of the absent CalrivioLib library (CalrivioLib.Parsers.Photo): the
// albums and photos of an iOS device's photo library, and the photo records of iCloud's web service.
using System;
using System.Collections.Generic;

namespace CalrivioLib.Parsers.Photo
{
    public enum AlbumTypeEnum
    {
        ALLPHOTOS,
        CAMERAROLL,
        /// <summary>An album the device fills by itself (favorites, videos ...), see CustomerType.</summary>
        Smart,
        SmartAlbum = Smart,
        UserAlbum,
        /// <summary>The photo stream.</summary>
        UserDefine,
        PhotoBursts
    }

    public enum CustomerTypeEnum
    {
        NormalAlbum,
        FAVORITE,
        Favorites = FAVORITE,
        LIVE_PHOTO,
        LivePhotoAlbum = LIVE_PHOTO,
        SCREEN_SHOT,
        ScreenShots = SCREEN_SHOT,
        SELFIES,
        Selfies = SELFIES,
        LOCATION,
        LocationPhotos = LOCATION,
        VIDEOS,
        TIME_LAPSE,
        SLO_MO,
        PANORAMAS
    }

    public enum PhotoTypeEnum
    {
        Photo,
        Video,
        LivePhoto,
        LIVEPHOTO = LivePhoto,
        /// <summary>The video part of a live photo.</summary>
        LIVEPHOTOVIDEO,
        Panoramas,
        SlowMovie,
        TimeLapse,
        MUSICVIDEO
    }

    public class NewPhotoAlbum
    {
        public int Key { get; set; }
        public string Title { get; set; }
        public AlbumTypeEnum AlbumType { get; set; }
        public CustomerTypeEnum CustomerType { get; set; }
        public int PhotoCount { get; set; }
        /// <summary>True for albums made on the device, false for ones synced from a computer.</summary>
        public bool IsDeviceAlbum { get; set; }
    }

    public class NewPhoto
    {
        public int Key { get; set; }
        public string AlbumTitle { get; set; }
        /// <summary>The device folder, e.g. "/DCIM/100APPLE".</summary>
        public string Directory { get; set; }
        public string FileName { get; set; }
        public string FileNameNoExtension { get; set; }
        public string FileExtension { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime CreateDateTime { get { return CreateDate; } }
        public string CreateTime { get { return CreateDate.ToString("yyyy-MM-dd HH:mm:ss"); } }
        public PhotoTypeEnum PhotoType { get; set; }
        public bool IsVideo { get; set; }
        public bool IsICloudPhoto { get; set; }
        public bool IsSelected { get; set; }
        public int OriginalWidth { get; set; }
        public int OriginalHeigth { get; set; }
        /// <summary>The device's thumbnail of the photo.</summary>
        public string ThumFilePath { get; set; }
        public string ThumbnailImageDirectory { get; set; }
        /// <summary>The edited versions of the photo on the device.</summary>
        public List<string> AdjustmentsList { get; set; } = new List<string>();
    }

    /// <summary>A photo record of iCloud's web service (CloudKit JSON): its fields, its master record, when it was made.</summary>
    public class PhotoRecordModel
    {
        public PhotoFieldsModel fields { get; set; }
        public PhotoTimestampModel created { get; set; }
        public PhotoRecordModel MasterRecordItem { get; set; }
    }

    public class PhotoTimestampModel
    {
        public long timestamp { get; set; }
    }

    public class PhotoFieldValue<T>
    {
        public T value { get; set; }
    }

    /// <summary>A file of a record: where it is downloaded and its size.</summary>
    public class PhotoResourceModel
    {
        public string downloadURL { get; set; }
        public long size { get; set; }
    }

    public class PhotoFieldsModel
    {
        /// <summary>The file name, base64 encoded as CloudKit gives it.</summary>
        public PhotoFieldValue<string> filenameEnc { get; set; }
        public PhotoFieldValue<PhotoResourceModel> resJPEGThumbRes { get; set; }
        public PhotoFieldValue<PhotoResourceModel> resOriginalRes { get; set; }
        public PhotoFieldValue<string> resOriginalFileType { get; set; }
        public PhotoFieldValue<int> resOriginalWidth { get; set; }
        public PhotoFieldValue<int> resOriginalHeight { get; set; }
    }
}
