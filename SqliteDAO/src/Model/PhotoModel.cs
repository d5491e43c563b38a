/*
 * Holds one photo or video asset from a backup, and inherits selection, deletion and
 * backup-location state from DataBaseModel. It keeps paths for the source image and for a
 * thumbnail. Each has its own encryption path and MBFileRecord, next to the base class's single
 * pair. It also holds dimensions, times and type flags. Zpk, PhotoKind, Width and Height start at
 * -1, so unset values can be told apart from 0.
 */
using iOSBackup.Manifest.Model;
using System.Collections.Generic;
using ToolsHelper.BackupTools;

namespace SqliteDAO.Model
{
    public class PhotoModel:DataBaseModel
    {
        private int _zpk = -1;
        public int Zpk {
            get {
                return _zpk;
            }

            set {
                _zpk = value;
            }
        }

        private string _path = "";
        public string Path {
            get {
                return _path;
            }

            set {
                _path = value;
            }
        }

        private string _name = "";
        public string Name {
            get {
                return _name;
            }

            set {
                _name = value;
            }
        }

        /// <summary>
        /// Width and Height start at -1, so a caller can tell an asset whose size was never read
        /// from one with a real size.
        /// </summary>
        private int _width = -1;
        public int Width {
            get {
                return _width;
            }

            set {
                _width = value;
            }
        }

        private int _height = -1;
        public int Height {
            get {
                return _height;
            }

            set {
                _height = value;
            }
        }

        private long _fileSize;
        public long FileSize {
            get {
                return _fileSize;
            }

            set {
                _fileSize = value;
            }
        }

        private double _creatTime = 0;
        public double CreatTime {
            get {
                return _creatTime;
            }

            set {
                _creatTime = value;
            }
        }

        private double _modifyTime = 0;
        public double ModifyTime {
            get {
                return _modifyTime;
            }

            set {
                _modifyTime = value;
            }
        }

        private double _duration = 0;
        public double Duration {
            get {
                return _duration;
            }

            set {
                _duration = value;
            }
        }

        /// <summary>
        /// IsVideo and IsVideoFormat are separate flags, each set on its own. Nothing here keeps
        /// them equal.
        /// </summary>
        private bool _isVideo = false;
        public bool IsVideo {
            get {
                return _isVideo;
            }

            set {
                _isVideo = value;
            }
        }

        /// <summary>
        /// Starts as PhotoType.Other, so an asset that was never classified still has a type.
        /// </summary>
        private PhotoType _type = PhotoType.Other;
        public PhotoType Type {
            get {
                return _type;
            }

            set {
                _type = value;
            }
        }

        private string _thumbnailImageDirectory = "";
        public string ThumbnailImageDirectory {
            get {
                return _thumbnailImageDirectory;
            }

            set {
                _thumbnailImageDirectory = value;
            }
        }

        private string _backupThumbnailPath = "";
        public string BackupThumbnailPath {
            get {
                return _backupThumbnailPath;
            }

            set {
                _backupThumbnailPath = value;
            }
        }

        private bool _isDeletedPhoto;
        public bool IsDeletedPhoto {
            get {
                return _isDeletedPhoto;
            }

            set {
                _isDeletedPhoto = value;
            }
        }

        private int photoKind = -1;
        public int PhotoKind {
            get { return photoKind; }
            set { photoKind = value; }
        }

        private bool _isVideoFormat;
        public bool IsVideoFormat {
            get {
                return _isVideoFormat;
            }

            set {
                _isVideoFormat = value;
            }
        }

        private string _sourceImgPath = "";
        public string SourceImgPath {
            get {
                return _sourceImgPath;
            }

            set {
                _sourceImgPath = value;
            }
        }

        /// <summary>
        /// SourceImgEncryptionPath, SourceImgMBFile, ThumbnailEncryptionPath and ThumbnailMBFile
        /// are separate from the base class's EncryptionPath and MBFile. Each file of an asset can
        /// therefore point at its own backup record.
        /// </summary>
        public string SourceImgEncryptionPath { get; set; }

        public MBFileRecord SourceImgMBFile { get; set; }

        public string ThumbnailEncryptionPath { get; set; }
        public MBFileRecord ThumbnailMBFile { get; set; }

        /// <summary>
        /// Has no initializer and starts null, unlike the dictionaries in the note models, so it
        /// must be checked before any lookup.
        /// </summary>
        public Dictionary<string, ManifestDataModel> AdjustmentsList { get; set; }

        /// <summary>
        /// BackupThumbRealPath is a separate string from BackupThumbnailPath, and isThumbRealHEIC
        /// is a flag stored on its own. Neither is derived here.
        /// </summary>
        private string backupThumbRealPath;
        public string BackupThumbRealPath {
            get { return backupThumbRealPath; }
            set { backupThumbRealPath = value; }
        }

        public bool isThumbRealHEIC { get; set; }

        /// <summary>
        /// An int, not a bool, that reads 0 until set.
        /// </summary>
        public int HasAdjustments { get; set; }

        public bool IsRAW { get; set; } = false;
        /// <summary>
        /// The internal setter means only code in the same assembly can assign it, while any code
        /// can read it.
        /// </summary>
        public string OriginalFileName { get; internal set; }
    }
}
