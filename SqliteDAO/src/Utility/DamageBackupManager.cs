/*
 * Scans a backup folder for files that look like camera roll photos, photo videos or voice memos
 * and collects their paths in three lists. GetBackupData is the entry point: it fills the header
 * tags, picks either the folder itself or each of its subfolders, and GetFolderContentSize asks a
 * media info tool for each file's formats, maps them to a FileType, then confirms the type by
 * checking the file's first 16 bytes against a header tag. A single shared instance comes from
 * getInstance, IsSkip stops a scan between files, and the lists grow across scans until
 * DisposeData clears them and resets the flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SqliteDAO.Utility
{
    /// <summary>
    ///quick look for backup file
    /// </summary>
    public class DamageBackupManager
    {
        /// <summary>
        /// whether skip load data
        /// </summary>
        private bool _isSkip;
        /// <summary>
        /// Checked before each subfolder and each file, so setting it true during a scan stops it
        /// after the current file; DisposeData sets it back to false.
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }


        /// <summary>
        /// Set to true by InitSupportFormat and back to false by DisposeData.
        /// </summary>
        public bool isLoadData;
        /// <summary>
        /// support camreoll photo format
        /// </summary>
        private List<string> supportFormats;
        #region public property
        /// <summary>
        /// The three result lists start empty and only grow during scans; the setters replace a
        /// list outright, and DisposeData clears them.
        /// </summary>
        private List<string> _photoFiles = new List<string>();
        private List<string> _photoVideoFiles = new List<string>();
        private List<string> _voiceMemoFiles = new List<string>();

        private static DamageBackupManager _instence;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so every
        /// caller shares the lists and flags.
        /// </summary>
        public static DamageBackupManager getInstance() {
            if (_instence == null) {
                _instence = new DamageBackupManager();
                return _instence;
            } else {
                return _instence;
            }
        }

        public List<string> PhotoFiles {
            get {
                return _photoFiles;
            }
            set {
                _photoFiles = value;
            }
        }

        public List<string> PhotoVideoFiles {
            get {
                return _photoVideoFiles;
            }
            set {
                _photoVideoFiles = value;
            }
        }

        public List<string> VoiceMemoFiles {
            get {
                return _voiceMemoFiles;
            }
            set {
                _voiceMemoFiles = value;
            }
        }
        #endregion

        #region private property
        /// <summary>
        /// fileHeader plus camerollHeader eque camreo file
        /// </summary>
        private byte[] fileByte = new byte[4];//FF D8 FF E1
        /// <summary>
        /// fileByte and camerollByte are allocated empty and only get their values in
        /// InitSupportFormat, which must run before CheckFileIsCameroll compares against them.
        /// </summary>
        private byte[] camerollByte = new byte[8];
        /// <summary>
        /// photo video header
        /// </summary>
        private byte[] photovivdoByte = new byte[16] { 0x00, 0x00, 0x00, 0x14, 0x66, 0x74, 0x79, 0x70, 0x71, 0x74, 0x20, 0x20, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// This tag and the photo video tag above are each 16 bytes, as long as the block read from
        /// a file, so a match means the file's first 16 bytes equal the tag exactly.
        /// </summary>
        private byte[] voicememoByte = new byte[16] { 0x00, 0x00, 0x00, 0x20, 0x66, 0x74, 0x79, 0x70, 0x4D, 0x34, 0x41, 0x20, 0x00, 0x00, 0x00, 0x00 };

        #endregion

        #region method
        /// <summary>
        /// init support image format
        /// </summary>
        private void InitSupportFormat() {

            // Resets the supported format list and fills the two photo header tags; GetBackupData
            // calls it before every scan and GetFolderContentSize calls it again if the list is
            // empty.
            isLoadData = true;
            supportFormats = new List<string>();
            supportFormats.Add("*.png;");
            supportFormats.Add("*.jpg;");
            supportFormats.Add("*.gif;");
            supportFormats.Add("*.jpeg;");
            supportFormats.Add("*.bmp;");
            supportFormats.Add("*.tiff;");
            fileByte[0] = 0xFF;
            fileByte[1] = 0xD8;
            fileByte[2] = 0xFF;
            fileByte[3] = 0xE1;
            camerollByte[0] = 0x69;
            camerollByte[1] = 0x66;
            camerollByte[2] = 0x00;
            camerollByte[3] = 0x00;
            camerollByte[4] = 0x4D;
            camerollByte[5] = 0x4D;
            camerollByte[6] = 0x00;
            camerollByte[7] = 0x2A;
        }

        /// <summary>
        /// get all camreo file
        /// </summary>
        /// <param name="_backupPath"></param>
        public void GetBackupData(string _backupPath) {
            try {
                InitSupportFormat();
                LogMessager.WriteInfo("start get damage backup data");
                LogMessager.WriteInfo("start datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
                // More than 10 subfolders means each subfolder's own files are scanned and files
                // directly in the root are not; 10 or fewer means only the root's files are
                // scanned. For example 16 subfolders give 16 scans, while 3 subfolders give one
                // scan of the root.
                string[] childDir = Directory.GetDirectories(_backupPath);
                if (childDir != null && childDir.Length > 10) {
                    //ios10
                    foreach (string dir in childDir) {
                        if (IsSkip) {
                            break;
                        }
                        GetFolderContentSize(dir);
                    }
                } else {
                    GetFolderContentSize(_backupPath);
                }
              
                // Any exception from the directory calls, such as a missing path, jumps past this
                // line to an empty catch, so it is not logged and the lists keep whatever was
                // already found.
                LogMessager.WriteInfo("end datetime:" + DateTime.Now.ToString("yyyymmhhssmmss"));
            } catch (Exception) {
            }



        }

        private void GetFolderContentSize(string Path)
        {
            // The media info tool is obtained once per folder and reused for every file in it.
            MediaDllTool m = MediaDllTool.CreateInstence();
            // GetFiles is not recursive, so only files directly inside Path are examined.
            string[] files = Directory.GetFiles(Path);
            if (files != null && files.Length > 0) {
                foreach (string finfo in files) {
                    if (IsSkip) {
                        break;
                    }
                    try {
                        //get file meidainfo
                        string vInfo = "";
                        string fInfo = "";
                        // If the file cannot be opened as media, both format strings stay empty
                        // and the file is skipped by the check below.
                        if (m.OpenMediaFile(finfo)) {
                            //video
                            vInfo = m.GetImageProperty(ToolsHelper.MediaInfo.StreamKind.Visual, "Format");
                            fInfo = m.GetImageProperty(ToolsHelper.MediaInfo.StreamKind.General, "Format");
                        }
                        if (string.IsNullOrEmpty(fInfo)) {
                            continue;
                        } else {

                            // Rebuilds the format list and header tags if they are missing, so the
                            // header checks below never run against unset tags.
                            if (supportFormats == null || supportFormats.Count == 0) {
                                InitSupportFormat();
                            }
                            // The general format is lowercased and trimmed; a whitespace-only
                            // value becomes empty and the file is skipped.
                            string fextetion = fInfo.ToLower().Trim();
                            if (string.IsNullOrEmpty(fextetion)) {
                                continue;
                            }
                            // A non-empty visual format classifies the file as PhotoVideo without
                            // consulting CheckFileType; otherwise the general format name decides,
                            // for example "jpeg" gives Photo and "mpeg-4" gives VoiceMemos.
                            FileType fileTypeInfo = FileType.unknown;
                            //check type
                            if (!string.IsNullOrEmpty(vInfo) && !string.IsNullOrEmpty(fextetion)) {
                                //import video info file type is video
                                fileTypeInfo = FileType.PhotoVideo;

                            } else {
                                //check file extetion is image
                                fileTypeInfo = CheckFileType(fextetion);
                            }

                            // The media info type alone never adds a file: each case also requires
                            // its header check to pass, and unknown types are dropped.
                            switch (fileTypeInfo) {
                                case FileType.Photo:
                                    if (CheckFileIsCameroll(finfo)) {
                                        this.PhotoFiles.Add(finfo);

                                    }
                                    break;
                                case FileType.VoiceMemos:
                                    if (CheckFileIsVoicememos(finfo)) {
                                        this.VoiceMemoFiles.Add(finfo);
                                    }
                                    break;
                                case FileType.PhotoVideo:
                                    if (CheckFileIsPhotoVideo(finfo)) {
                                        this.PhotoVideoFiles.Add(finfo);
                                    }
                                    break;
                                default:
                                    //not supported
                                    break;
                            }


                        }

                    } catch (Exception ex) {

                        // A failure on one file is logged and the loop moves on to the next file.
                        LogMessager.WriteInfo(" backup GetFolderContentSize method error.Message:" + ex.ToString());
                        //have error continue load next file
                    }


                }
            }
        }

        /// <summary>
        /// Applies the same more-than-10-subfolders rule as GetBackupData, scanning each subfolder
        /// or else Path itself, but without initializing the tags or logging.
        /// </summary>
        private void GetIOS10FolderContentSize(string Path)
        {
            string[] childDir = Directory.GetDirectories(Path);
            if(childDir != null && childDir.Length > 10)
            {
                //ios10
                foreach (string dir in childDir)
                {
                    if (IsSkip)
                    {
                        break;
                    }
                    GetFolderContentSize(dir);
                }
            }
            else
            {
                GetFolderContentSize(Path);
            }
            
        }
        /// <summary>
        /// check file is cameroll
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool CheckFileIsCameroll(string path) {
            // Reads the first 16 bytes, turns them and both tags into hyphen-separated hex text
            // with BitConverter.ToString (bytes 0xAB, 0x01 become "AB-01"), and returns true only
            // if both tags appear somewhere in that text. Because every byte takes three
            // characters, a match always starts on a byte boundary; the two tags may appear in
            // either order.
            bool isPhoto = false;

            try {
                bool isdotnext = true;
                byte[] dataByteArray = null;
                // Opened for reading only and shared with other readers and writers, so read-only
                // or open files can still be checked.
                using (System.IO.FileStream _FileStream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    // Files of 16 bytes or fewer are never read further and return false.
                    if (_FileStream.Length > 16) {
                        using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream)) {
                            dataByteArray = _BinaryReader.ReadBytes(16);
                        }
                    } else {
                        isdotnext = false;
                    }


                }
                if (isdotnext) {
                    string dataString = BitConverter.ToString(dataByteArray);
                    string normalTagString = BitConverter.ToString(fileByte);
                    string validTagString = BitConverter.ToString(camerollByte);
                    int normalIndex = dataString.IndexOf(normalTagString);
                    int validIndex = dataString.IndexOf(validTagString);
                    //check tag
                    if (normalIndex >= 0 && validIndex >= 0) {
                        isPhoto = true;
                    }
                }
            } catch (Exception ex) {
                // Any read error is logged and the method returns false.
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }



            return isPhoto;
        }
        /// <summary>
        /// check file is voice memo
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool CheckFileIsVoicememos(string path) {
            // Same 16-byte read as CheckFileIsCameroll, but returns true only when those bytes
            // equal the voice memo tag exactly, since tag and block are the same length.
            bool isVoic = false;

            try {
                bool isdotnext = true;
                byte[] dataByteArray = null;

                using (System.IO.FileStream _FileStream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    if (_FileStream.Length > 16) {
                        using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream)) {
                            dataByteArray = _BinaryReader.ReadBytes(16);
                        }
                    } else {
                        isdotnext = false;
                    }
                }

                if (isdotnext) {
                    string dataString = BitConverter.ToString(dataByteArray);
                    string tagString = BitConverter.ToString(voicememoByte);
                    if (dataString.IndexOf(tagString) >= 0) {

                        isVoic = true;

                    }
                }
            } catch (Exception ex) {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }



            return isVoic;
        }

        /// <summary>
        /// check file is photoVideo
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool CheckFileIsPhotoVideo(string path) {
            // Same as CheckFileIsVoicememos but compared against the photo video tag.
            bool isPhotoVideo = false;

            try {
                bool isdotnext = true;
                byte[] dataByteArray = null;

                using (System.IO.FileStream _FileStream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {

                    if (_FileStream.Length > 16) {
                        using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_FileStream)) {
                            dataByteArray = _BinaryReader.ReadBytes(16);
                        }
                    } else {
                        isdotnext = false;
                    }
                }

                if (isdotnext) {
                    string dataString = BitConverter.ToString(dataByteArray);
                    string tagString = BitConverter.ToString(photovivdoByte);
                    if (dataString.IndexOf(tagString) >= 0) {

                        isPhotoVideo = true;

                    }
                }
            } catch (Exception ex) {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }



            return isPhotoVideo;
        }
       
        /// <summary>
        /// check file type
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private FileType CheckFileType(string extension) {
            // Lowercases the input and removes every dot before matching, so ".JPG" and "jpg" both
            // give Photo; "m4v", "mov" and "avc" give PhotoVideo, "mpeg-4" gives VoiceMemos, and
            // any other value, including null or empty, gives unknown.
            FileType type = FileType.unknown;
            string extensionValues = "";
            if (!string.IsNullOrEmpty(extension)) {
                extensionValues = extension.ToLower();
                extensionValues = extensionValues.Replace(".", "");
                switch (extensionValues) {
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        type = FileType.Photo;
                        break;
                    case "mpeg-4":
                        type = FileType.VoiceMemos;
                        break;
                    case "m4v":
                    case "mov":
                    case "avc":
                        type = FileType.PhotoVideo;
                        break;

                }
            }
            return type;
        }

        /// <summary>
        /// dispose data
        /// </summary>
        public void DisposeData() {
            // Resets both flags and empties the three result lists in place, so references handed
            // out earlier see the lists become empty.
            isLoadData = false;
            IsSkip = false;
            if (VoiceMemoFiles.Count > 0) {
                VoiceMemoFiles.Clear();
            }
            if (PhotoVideoFiles.Count > 0) {
                PhotoVideoFiles.Clear();
            }
            if (PhotoFiles.Count > 0) {
                PhotoFiles.Clear();
            }
        }
        #endregion
    }
}
