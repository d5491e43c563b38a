/*
 * Builds and reserves output locations on disk for exported data, and writes line lists to text
 * files. A single shared instance keeps the current export root in _exportFolder, plus a cache
 * (IsSameTurn, SameTurnPath) that holds one dated root folder across calls. The usual path is:
 * GetTargetFolder or GetPhotosTargetFolder picks a base directory and creates the dated root
 * through CreatFolder2. GetExportPath then adds a uniquely named category subfolder through
 * CreatFolder, and the GetGenarateFilePath or CommonSaveFilePath overloads pick a file name that
 * does not collide. CommonSaveDataToFile finally writes the lines and returns 0 or a negative
 * error code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ToolsHelper.SysLog;
using System.IO;
using ToolsHelper.RegisterInfo;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.Transfer
{
    public class SingleTransfer
    {
        /// <summary>
        /// Lazily created shared instance; every caller of GetInstance sees the same export root,
        /// last path and cache fields.
        /// </summary>
        private static SingleTransfer instance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// The constructor is private, so this is the only way to get an instance.
        /// </summary>
        public static SingleTransfer GetInstance()
        {
            if (instance == null)
            {
                instance = new SingleTransfer();
            }
            return instance;
        }


        private SingleTransfer()
        {
        }

        /// <summary>
        /// The dated export root currently in use. GetExportPath and CommonSaveFilePath call
        /// GetTargetFolder to fill it when it is empty, and GetExportPath(MenuItemCategory)
        /// recomputes it on every call.
        /// </summary>
        private string _exportFolder = "";
        public string ExportFolder
        {
            get { return _exportFolder; }
            set { _exportFolder = value; }
        }


        private string _exportToiTunesFolder = "";
        public string ExportToiTunesFolder
        {
            get { return _exportToiTunesFolder; }
            set { _exportToiTunesFolder = value; }
        }


        /// <summary>
        /// Holds the category folder most recently returned by GetExportPath(MenuItemCategory). It
        /// is null if that call could not create a folder.
        /// </summary>
        private string _singleLastPath = "";
        public string SingleLastPath
        {
            get { return _singleLastPath; }
            set { _singleLastPath = value; }
        }

        /// <summary>
        /// Set to true by CreatFolder2 after its first creation attempt. While it is true,
        /// CreatFolder2 skips folder creation and returns SameTurnPath, so all exports in one turn
        /// share one root.
        /// </summary>
        private bool _isSameTurn = false;
        public bool IsSameTurn
        {
            get { return _isSameTurn; }
            set { _isSameTurn = value; }
        }

        /// <summary>
        /// The folder, or null on failure, that CreatFolder2 produced on its first call of the
        /// turn. A non-empty value alone is also enough to make CreatFolder2 return it, so both
        /// this and IsSameTurn have to be cleared before a new root folder can be made.
        /// </summary>
        private string _sameTurnPath = "";
        public string SameTurnPath
        {
            get { return _sameTurnPath; }
            set { _sameTurnPath = value; }
        }

        /// <summary>
        /// Picks the base directory for a general export and stores the dated root in
        /// _exportFolder. In the free program it asks through a folder dialog on every call.
        /// Otherwise it reads RecoverySingle.ExportPath, loading the config first if that is empty.
        /// An empty base leaves _exportFolder unchanged.
        /// </summary>
        public void GetTargetFolder()
        {
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            string exportPathString = "";
            if(SoftwareInfo.IsFreeProgram())
            {
                exportPathString = ToolsHelperView.folderDialog();
            }
            else
            {
                // ExportPath is only loaded from config when it has no value yet, so a path
                // already set on the RecoverySingle instance is kept.
                if (string.IsNullOrEmpty(recoverySingle.ExportPath))
                {
                    recoverySingle.InitRecoveryConfig();
                }
                exportPathString = recoverySingle.ExportPath;
            }
            if (!string.IsNullOrEmpty(exportPathString))
            {
                string productName = LanguageResManager.GetResourceValue("Product_Name");
                // The root name is Product_Name, a dash, Common_id_14, a dash, then today's date
                // as yyyyMMdd. Its resource values are read at call time, so the name follows the
                // current language.
                string singleRecoveryName = productName + "-" + LanguageResManager.GetResourceValue("Common_id_14") + "-" + DateTime.Now.ToString("yyyyMMdd");
                // Because CreatFolder2 returns the cached SameTurnPath once a turn has started, a
                // different base picked here is ignored until the cache is cleared.
                this._exportFolder = CreatFolder2(exportPathString, singleRecoveryName);
            }

        }

        /// <summary>
        /// Same flow as GetTargetFolder, but for photo categories the non-free base comes from
        /// PhotoConfigSingle.ExportLocation, read from config when empty. The root name and the
        /// CreatFolder2 caching are the same.
        /// </summary>
        public void GetPhotosTargetFolder()
        {
            PhotoConfigSingle photoConfigSingle = PhotoConfigSingle.CreateInstence();
            string exportPathString = "";
            if(SoftwareInfo.IsFreeProgram())
            {
                exportPathString = ToolsHelperView.folderDialog();
            }
            else
            {
                if (string.IsNullOrEmpty(photoConfigSingle.ExportLocation))
                {
                    photoConfigSingle.ReadConfigData();
                }
                exportPathString = photoConfigSingle.ExportLocation;
            }
            if (!string.IsNullOrEmpty(exportPathString))
            {
                string productName = LanguageResManager.GetResourceValue("Product_Name");
                string singleRecoveryName = productName + "-" + LanguageResManager.GetResourceValue("Common_id_14") + "-" + DateTime.Now.ToString("yyyyMMdd");
                this._exportFolder = CreatFolder2(exportPathString, singleRecoveryName);
            }
        }

        /// <summary>
        /// Rebuilds the dated root from RecoverySingle.ExportPath without any dialog or config
        /// load. It returns true when ExportPath is empty, since nothing was attempted. It returns
        /// false only when CreatFolder2 yields null or empty, which includes a cached null from a
        /// failed earlier creation.
        /// </summary>
        public bool UpdateExportFolder()
        {
            bool isSuccess = true;
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();

            string exportPathString = recoverySingle.ExportPath;
            if (!string.IsNullOrEmpty(exportPathString))
            {
                string productName = LanguageResManager.GetResourceValue("Product_Name");
                string singleRecoveryName = productName + "-" + LanguageResManager.GetResourceValue("Common_id_14") + "-" + DateTime.Now.ToString("yyyyMMdd");
                this._exportFolder = CreatFolder2(exportPathString, singleRecoveryName);

                if (string.IsNullOrEmpty(this._exportFolder))
                {
                    isSuccess = false;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Tests whether the given directory is writable by creating a fixed-name subfolder in it
        /// and deleting it again. It returns true only if both steps succeed, and false for a null
        /// or empty path or for any exception.
        /// </summary>
        public bool CheckIsCanCreateFile(string path)
        {
            bool isSuccess = false;
            if (path == null || path.Length == 0)
            {
                return isSuccess;
            }
            path = System.IO.Path.Combine(path, "Cyvevio Sync");
            try
            {
                System.IO.Directory.CreateDirectory(path);
                isSuccess = true;
                try
                {
                    // Directory.Delete without recursion only removes an empty folder. If the
                    // subfolder cannot be removed, the path counts as not usable.
                    System.IO.Directory.Delete(path);
                }
                catch (Exception)
                {
                    isSuccess = false;
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }


            return isSuccess;
        }

        /// <summary>
        /// Creates a uniquely named folder under fatherFolderPath and caches it for the rest of the
        /// turn. A null or empty parent returns null before the cache is checked. After that, any
        /// active cache short-circuits everything else. On the first call of a turn the result,
        /// even null, is stored in SameTurnPath.
        /// </summary>
        public string CreatFolder2(string fatherFolderPath, string folderName)
        {
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                return null;
            }
            // An empty name falls back to the MenuItem_id_30 resource, otherwise CorrectFileName
            // cleans the given name before it is used in a path.
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = LanguageResManager.GetResourceValue("MenuItem_id_30");
            }
            else
            {
                folderName = ToolsHelper.Tool.Tools.CorrectFileName(folderName);
            }
            string new_folderName = folderName;
            string new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_folderName);
            int no = 1;

            // Either flag is enough. Once a turn is marked, the arguments are not used and no
            // directory is touched.
            if (IsSameTurn || (!string.IsNullOrEmpty(SameTurnPath)))
            {
                return SameTurnPath;
            }

            // Numbering starts at 1 and keeps climbing until a free name is found. For example,
            // with Export and Export(1) present, it tries Export(1), then Export(2), and creates
            // Export(2).
            while (System.IO.Directory.Exists(new_FullpathFolder))
            {
                new_folderName = folderName + "(" + no + ")";
                new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_folderName);
                no++;
            }


            try
            {
                System.IO.Directory.CreateDirectory(new_FullpathFolder);
            }
            catch (Exception)
            {
                // A creation failure is reported as null rather than thrown. Callers such as
                // UpdateExportFolder and GetExportPath check for null or empty.
                new_FullpathFolder = null;
            }

            // These lines run even when creation failed, so a null result is cached and returned
            // by later calls until the fields are reset.
            IsSameTurn = true;
            SameTurnPath = new_FullpathFolder;
            return new_FullpathFolder;
        }

        /// <summary>
        /// Uncached form of CreatFolder2. It applies the same name fallback and cleaning and the
        /// same (1), (2) numbering, then creates the folder. Each call makes a new folder, which is
        /// why repeated exports of one category give Name, Name(1), and so on. It returns null for
        /// an empty parent or if creation throws.
        /// </summary>
        public string CreatFolder(string fatherFolderPath, string folderName)
        {
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                return null;
            }
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = LanguageResManager.GetResourceValue("MenuItem_id_30");
            }
            else
            {
                folderName = ToolsHelper.Tool.Tools.CorrectFileName(folderName);
            }
            string new_folderName = folderName;
            string new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_folderName);
            int no = 1;

            while (System.IO.Directory.Exists(new_FullpathFolder))
            {
                new_folderName = folderName + "(" + no + ")";
                new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_folderName);
                no++;
            }


            try
            {
                System.IO.Directory.CreateDirectory(new_FullpathFolder);
            }
            catch (Exception)
            {
                new_FullpathFolder = null;
            }

            return new_FullpathFolder;
        }

        /// <summary>
        /// Returns a full file path under fatherFolderPath that does not collide with an existing
        /// file. It creates the parent directory if it is missing and returns "" for an empty
        /// parent. The file itself is not created, so two callers asking before either writes can
        /// receive the same path. A null suffix adds no extension, and a non-null suffix is
        /// appended as given, including its dot.
        /// </summary>
        public string CreatFilePath(string fatherFolderPath, string fileName, string suffix)
        {
            string new_fileName = "";
            string new_FullpathFolder = "";
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }
            // Creating the parent here can throw, because this call sits outside the try block
            // below.
            if (!System.IO.Directory.Exists(fatherFolderPath))
            {
                System.IO.Directory.CreateDirectory(fatherFolderPath);
            }
            try
            {
                new_fileName = ToolsHelper.Tool.Tools.CorrectFileName(fileName);
                // If cleaning leaves nothing, the Common_id_10 resource becomes both the base name
                // and the name used for numbering.
                if (string.IsNullOrEmpty(new_fileName))
                {
                    fileName = LanguageResManager.GetResourceValue("Common_id_10");
                    new_fileName = fileName;
                }
                if (suffix == null)
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName);
                }
                else
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName + suffix);
                }
            }
            catch (Exception ex)
            {
                // Any exception while cleaning or combining falls back to the Common_id_10 name,
                // is logged, and then goes through the same collision loop.
                fileName = LanguageResManager.GetResourceValue("Common_id_10");
                new_fileName = fileName;
                if (suffix == null)
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName);
                }
                else
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName + suffix);
                }
                LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }
            int no = 1;
            // Collisions get a dash and a counter before the suffix. For example, if Report.csv
            // and Report-1.csv exist, the loop tries Report-1.csv, then Report-2.csv, and returns
            // Report-2.csv.
            while (System.IO.File.Exists(new_FullpathFolder))
            {
                new_fileName = fileName + "-" + no;
                if (suffix == null)
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName);
                }
                else
                {
                    new_FullpathFolder = System.IO.Path.Combine(fatherFolderPath, new_fileName + suffix);
                }
                no++;
            }
            return new_FullpathFolder;
        }

        /// <summary>
        /// Builds a default report file name from a category resource plus today's date as
        /// yyyy-MM-dd, which differs from the yyyyMMdd form used for root folders. Only the eight
        /// listed categories get a name. Safari and all other categories fall back to the
        /// Common_id_10 resource with no date.
        /// </summary>
        private string GetFileName(MenuItemCategory category)
        {
            string fileName = "";
            string dateString = System.DateTime.Now.ToString("yyyy-MM-dd");
            switch (category)
            {
                case MenuItemCategory.Bookmarks:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_21") + "-" + dateString;
                    break;
                case MenuItemCategory.SafariHistory:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_37") + "-" + dateString;
                    break;
                case MenuItemCategory.CallHistory:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_18") + "-" + dateString;
                    break;
                case MenuItemCategory.Message:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_19") + "-" + dateString;
                    break;
                case MenuItemCategory.Notes:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_17") + "-" + dateString;
                    break;
                case MenuItemCategory.Calendar:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_22") + "-" + dateString;
                    break;
                case MenuItemCategory.Contacts:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_20") + "-" + dateString;
                    break;
                case MenuItemCategory.VoiceMail:
                    fileName = LanguageResManager.GetResourceValue("MenuItem_id_27") + "-" + dateString;
                    break;
                case MenuItemCategory.Safari:
                    break;

                default:
                    break;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = LanguageResManager.GetResourceValue("Common_id_10");
            }
            return fileName;
        }

        /// <summary>
        /// Maps the output format to its file extension, dot included. Any format not listed, as
        /// well as Txt, yields .txt, so the result is never empty.
        /// </summary>
        private string GetFileSuffix(GenerateEnum GenerateType)
        {
            string fileSuffix = "";
            switch (GenerateType)
            {
                case GenerateEnum.Csv:
                    fileSuffix = ".csv";
                    break;
                case GenerateEnum.Html:
                    fileSuffix = ".html";
                    break;
                case GenerateEnum.Txt:
                    fileSuffix = ".txt";
                    break;
                case GenerateEnum.PDF:
                    fileSuffix = ".pdf";
                    break;
                case GenerateEnum.Vcf:
                    fileSuffix = ".vcf";
                    break;
                default:
                    fileSuffix = ".txt";
                    break;
            }
            return fileSuffix;
        }
        /// <summary>
        /// Returns a new, uniquely numbered subfolder named CategoryName, or MenuItem_id_30 when it
        /// is empty, under the export root. It fills the root through GetTargetFolder only if the
        /// root is empty, and returns null if the root is still empty afterwards.
        /// </summary>
        public string GetExportPath(string CategoryName)
        {
            if (string.IsNullOrEmpty(_exportFolder))
            {
                GetTargetFolder();
            }
            if (string.IsNullOrEmpty(_exportFolder))
            {
                return null;
            }

            if (string.IsNullOrEmpty(CategoryName))
            {
                return CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_30"));
            }
            else
            {
                return CreatFolder(_exportFolder, CategoryName);
            }
        }


        /// <summary>
        /// Photo-type categories take their base from the photo config through
        /// GetPhotosTargetFolder, and every other category uses GetTargetFolder. With the cache
        /// active, both end up with the same SameTurnPath.
        /// </summary>
        private void ExportPathFolder(MenuItemCategory category)
        {
            switch (category)
            {
                case MenuItemCategory.Photos:
                case MenuItemCategory.LivePhoto:
                case MenuItemCategory.Screenshot:
                case MenuItemCategory.Selfies:
                case MenuItemCategory.Location:
                case MenuItemCategory.Favorite:
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.MyAlbums:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.Panoramas:
                case MenuItemCategory.PhotoLibrary:
                    {
                        GetPhotosTargetFolder();
                    }
                    break;

                default:
                    {
                        GetTargetFolder();
                    }
                    break;

            }
        }

        /// <summary>
        /// Refreshes the export root for the category, maps the category to a localized folder
        /// name, and creates a new numbered subfolder for it under _exportFolder. Categories with
        /// no case, None included, and names that resolve empty use MenuItem_id_30. The result is
        /// also stored in SingleLastPath.
        /// </summary>
        public string GetExportPath(MenuItemCategory category)
        {
            ExportPathFolder(category);
            string folderName = "";
            switch (category)
            {
                case MenuItemCategory.Audio:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_28");
                    break;
                case MenuItemCategory.Videos:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_29");
                    break;
                case MenuItemCategory.Photos:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_9");
                    break;
                case MenuItemCategory.Thumbnail:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_86");
                    break;
                case MenuItemCategory.System:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_35");
                    break;
                case MenuItemCategory.UserStorage:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_41");
                    break;
                case MenuItemCategory.Apps:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_14");
                    break;
                case MenuItemCategory.Podcasts:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_15");
                    break;
                case MenuItemCategory.iTunesU:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_16");
                    break;
                case MenuItemCategory.Notes:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_17");
                    break;
                case MenuItemCategory.CallHistory:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_18");
                    break;
                case MenuItemCategory.Message:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_19");
                    break;
                case MenuItemCategory.Contacts:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_20");
                    break;
                case MenuItemCategory.Bookmarks:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_21");
                    break;
                case MenuItemCategory.SafariHistory:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_37");
                    break;
                case MenuItemCategory.Calendar:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_22");
                    break;
                case MenuItemCategory.Backups:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_23");
                    break;

                case MenuItemCategory.Music:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_1");
                    break;
                case MenuItemCategory.RingTones:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_2");
                    break;
                case MenuItemCategory.AudioBooks:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_3");
                    break;
                case MenuItemCategory.Playlists:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_4");
                    break;
                case MenuItemCategory.VoiceMemos:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_5");
                    break;
                case MenuItemCategory.VoiceMail:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_27");
                    break;
                case MenuItemCategory.Movies:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_6");
                    break;
                case MenuItemCategory.TVShows:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_7");
                    break;
                case MenuItemCategory.MusicVideos:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_8");
                    break;

                case MenuItemCategory.CameraRoll:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_10");
                    break;
                case MenuItemCategory.PhotoStream:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_11");
                    break;
                case MenuItemCategory.PhotoVideo:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_24");
                    break;
                case MenuItemCategory.PhotoShare:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_25");
                    break;
                case MenuItemCategory.MyAlbums:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_26");
                    break;
                case MenuItemCategory.PhotoLibrary:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_12");
                    break;

                case MenuItemCategory.HomeVideo:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_50");
                    break;
                case MenuItemCategory.PhotoTimeLapse:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_48");
                    break;
                case MenuItemCategory.SlowMovie:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_50");
                    break;
                case MenuItemCategory.PhotoBursts:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_47");
                    break;
                case MenuItemCategory.Panoramas:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_49");
                    break;

                case MenuItemCategory.iBooks:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_13");
                    break;
                case MenuItemCategory.CrashLogs:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_45");
                    break;

                case MenuItemCategory.ItunesLibrary:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_34");
                    break;
                case MenuItemCategory.Reminder:
                    folderName = LanguageResManager.GetResourceValue("iCloudViewReminder");
                    break;


                case MenuItemCategory.LivePhoto:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_63");
                    break;
                case MenuItemCategory.Screenshot:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_64");
                    break;
                case MenuItemCategory.Selfies:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_94");
                    break;
                case MenuItemCategory.Location:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_95");
                    break;
                case MenuItemCategory.Favorite:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_96");
                    break;

                case MenuItemCategory.FileSystemFolder:
                    folderName = LanguageResManager.GetResourceValue("Device_Main_id_10");
                    break;
                case MenuItemCategory.Document:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_88");
                    break;
                case MenuItemCategory.Compressed:
                    folderName = LanguageResManager.GetResourceValue("MenuItem_id_87");
                    break;
                case MenuItemCategory.Apk:
                    folderName = LanguageResManager.GetResourceValue("MyFilesGroupNameAPK");
                    break;
                case MenuItemCategory.None:
                default:
                    break;

            }
            // A resource lookup that comes back empty is handled like an unmapped category, so
            // CreatFolder never receives an empty name from this method.
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = LanguageResManager.GetResourceValue("MenuItem_id_30");
            }

            // If the category folder cannot be created, one retry is made with the fallback name.
            // When _exportFolder itself is empty both calls return null, and null is stored and
            // returned.
            string _folderPath = CreatFolder(_exportFolder, folderName);
            if (string.IsNullOrEmpty(_folderPath))
            {
                _folderPath = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_30"));
            }

            SingleLastPath = _folderPath;
            return _folderPath;

        }

        /// <summary>
        /// Builds a collision-free report file path inside an existing folder, using the
        /// category-based name from GetFileName and the extension from GetFileSuffix. It returns ""
        /// when the folder is empty or does not exist, and unlike CreatFilePath it does not create
        /// the folder.
        /// </summary>
        public string GetGenarateFilePath(string folder, GenerateEnum generateEnum, MenuItemCategory category)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!System.IO.Directory.Exists(folder))
            {
                return "";
            }
            string fileName = GetFileName(category);
            string fileSuffix = GetFileSuffix(generateEnum);
            return CreatFilePath(folder, fileName, fileSuffix);
        }

        /// <summary>
        /// Same existence checks as the category overload, but the caller supplies the name and
        /// suffix. A null suffix gives a path with no extension.
        /// </summary>
        public string GetGenarateFilePath(string folder, string name, string suffix)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!System.IO.Directory.Exists(folder))
            {
                return "";
            }
            return CreatFilePath(folder, name, suffix);
        }

        /// <summary>
        /// Returns folder/name+suffix as a directory, creating the parent and the directory when
        /// missing. There is no numbering, so an existing directory with that name is returned and
        /// reused as it is.
        /// </summary>
        public string GetGenarateDirectoryPath(string folder, string name, string suffix)
        {
            string tempDir = "";
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            tempDir = Path.Combine(folder, name + suffix);
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        /// <summary>
        /// Splits a full file name into its base and extension before the collision check. For
        /// example, "a.b.txt" becomes "a.b" and ".txt", so a clash gives "a.b-1.txt". A name with
        /// no extension gets an empty suffix.
        /// </summary>
        public string GetGenarateFilePath(string folder, string nameWithExtension)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!System.IO.Directory.Exists(folder))
            {
                return "";
            }
            string name = Path.GetFileNameWithoutExtension(nameWithExtension);
            string suffix = Path.GetExtension(nameWithExtension);
            return CreatFilePath(folder, name, suffix);
        }



        /// <summary>
        /// Resolves the folder (falling back to the export root through GetTargetFolder when
        /// folderPath is empty) and returns a collision-free file path in it. It returns null when
        /// no folder can be resolved, when filename is empty, or when CreatFilePath returns "".
        /// </summary>
        public string CommonSaveFilePath(string folderPath, string filename, string fileSuffix, bool isFile)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                GetTargetFolder();
                folderPath = _exportFolder;
            }
            // GetTargetFolder may leave _exportFolder empty, for example when no base directory is
            // configured, so the folder is checked again after the fallback.
            if (string.IsNullOrEmpty(folderPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save recovery data folder is null.");
                return null;
            }
            if (string.IsNullOrEmpty(filename))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save File Name is Null. source Name:" + filename);
                return null;
            }
            string savePath = CreatFilePath(folderPath, filename, fileSuffix);
            if (string.IsNullOrEmpty(savePath))
            {

                return null;
            }
            return savePath;
        }
        /// <summary>
        /// Writes the lines as UTF-8. Returns 0 on success, -1 for a null or empty list, -39 or -10
        /// for file errors.
        /// </summary>
        public int CommonSaveDataToFile(string savePath, List<string> DataList)
        {
            return SaveDatatoFile(savePath, DataList, true);
        }

        /// <summary>
        /// Lets the caller choose between UTF-8 and the StreamWriter default encoding; the return
        /// codes are the same as in the other overload.
        /// </summary>
        public int CommonSaveDataToFile(string savePath, List<string> DataList, bool isUTF8)
        {
            return SaveDatatoFile(savePath, DataList, isUTF8);
        }
        /// <summary>
        /// Writes each string as one line to a new file at savePath. The return codes are -1 for a
        /// null or empty list, -39 when HResultPublic reports 0x70, -10 for any other failure, and
        /// 0 on success. On a successful write or a write error the caller's list is emptied, while
        /// errors before writing leave it intact.
        /// </summary>
        private static int SaveDatatoFile(string savePath, List<string> DataList, bool isUTF8)
        {
            // Nothing is written and no file is created for an empty list.
            if (DataList == null || DataList.Count == 0)
            {

                return -1;
            }
            int result = 0;
            FileStream stream = null;
            try
            {
                // FileMode.CreateNew throws if the file already exists, so an existing file is
                // never overwritten. Getting the path from CreatFilePath first avoids that case.
                stream = new System.IO.FileStream(savePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
            }
            catch (System.IO.IOException ex)
            {
                // The same HResult check is done when opening and when writing, so both stages map
                // errors to the same codes.
                if (ToolsHelper.Tool.Tools.HResultPublic(ex) == 0x70)
                {
                    result = -39;
                }
                else
                {
                    result = -10;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Recovery IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception e)
            {
                stream = null;
                result = -10;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Recovery Exception:" + e.Message + "\r\nStackTrace:" + e.StackTrace);

            }
            // An open failure returns at once; nothing has been written and the list is left as it
            // was.
            if (result != 0)
            {
                return result;
            }
            System.IO.StreamWriter writer = null;
            try
            {
                // Encoding.UTF8 writes a byte order mark at the start of the file; the default
                // StreamWriter encoding does not.
                if (isUTF8)
                {
                    writer = new System.IO.StreamWriter(stream, Encoding.UTF8);
                }
                else
                {
                    writer = new System.IO.StreamWriter(stream);
                }
                foreach (string line in DataList)
                {
                    writer.WriteLine(line);
                }
                // Closing the writer flushes the buffered lines and also closes the underlying
                // stream. Closing the stream again in finally still runs when the write loop
                // throws before this point.
                if (writer != null)
                {
                    writer.Close();
                }
                result = 0;
            }
            catch (System.IO.IOException exp)
            {
                if (ToolsHelper.Tool.Tools.HResultPublic(exp) == 0x70)
                {
                    result = -39;
                }
                else
                {
                    result = -10;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Recovery Writer IOException:" + exp.Message + "\r\nStackTrace:" + exp.StackTrace);
            }
            catch (Exception exp)
            {
                result = -10;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Recovery Writer Exception:" + exp.Message + "\r\nStackTrace:" + exp.StackTrace);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // Clearing empties the list object the caller passed in. Setting the parameter to null
            // only affects the local copy of the reference.
            DataList.Clear();
            DataList = null;
            return result;
        }

    }
}
