/*
 * Copies items from the selected device into a folder on the PC and registers each copied file
 * with the iTunes library through a COM wrapper, counting successes and recording failures in the
 * shared result collection. The constructor picks the export folder from the menu category and
 * settings. CheckDataToiTunes must then return true before any method adds to the library, since
 * those methods dereference the TrackCOM it creates. Each export method builds a target path, adds
 * a (0), (1)… suffix when the name is taken, raises TransferFileInfoEvent with the chosen name,
 * copies or compresses the source, adds the result to iTunes and returns a numeric code. Progress
 * while an app is archived or a book is compressed is relayed through AppProgressEvent and
 * CompressProgressEvent.
 */
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using SyncLibrary;
using SyncLibrary.Applications;
using SyncLibrary.Transfer.MediaTrans;
using iTunesAnalyze.iTunesLibCom;
using iTunesAnalyze.iTunesLibCom.Model;
using System;
using AndroidTransfer.Controls;
using System.Diagnostics;
using System.Windows;
using System.IO;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System.Security;
using ToolsHelper.Tool;
using System.Linq;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;

namespace AndroidTransfer.Export
{
    /// <summary>
    /// An instance is tied at construction to one menu category's folder. SuccessCount, trackCOM,
    /// playlistCOM and appManager persist across every item exported through it, so counts and COM
    /// objects accumulate over the whole run.
    /// </summary>
    public class ExportToiTunesManager
    {
        /// <summary>
        /// Raised by one after the library accepts a file, or after the playlist accepts it in
        /// playlist exports. Listeners receive it through TransferResultEvent.
        /// </summary>
        private int _successCount;

        /// <summary>
        ///     导出目标目录
        /// </summary>
        private string _exportFolder = "";

        /// <summary>
        /// Created lazily by InitiTunesCOM and shared by every library add. It stays null if
        /// creation throws. Export methods call it without a null check, so CheckDataToiTunes has
        /// to succeed first.
        /// </summary>
        private TrackCOM trackCOM;
        /// <summary>
        /// Created by the constructor only for the Playlists category. When it is non-null,
        /// ExportPlaylistToiTunes takes the playlist add result as the item's outcome.
        /// </summary>
        public PlaylistCOM playlistCOM;
        /// <summary>
        /// PhysicalExternal when the export-apps-only-to-PC setting is on, Object otherwise. Object
        /// also adds the "-full" suffix to exported app names. It keeps its default value if the
        /// constructor returns early.
        /// </summary>
        private IPhoneConnector.ArchiveTypeEnum archiveType;

        /// <summary>
        /// Root for all exported files. It stays empty when no default iTunes export path is
        /// available, in which case paths built from it are relative.
        /// </summary>
        public string ExportFolder
        {
            get
            {
                return _exportFolder;
            }
            set
            {
                _exportFolder = value;
            }
        }
        /// <summary>
        /// If the caller leaves this null, the first app export fills it from the device's
        /// AppObject and later exports reuse it.
        /// </summary>
        public AppManager appManager;
        /// <summary>
        /// The public setter lets callers reset the count. The export methods only raise it by
        /// one, for an item the library took.
        /// </summary>
        public int SuccessCount
        {
            get
            {
                return _successCount;
            }
            set
            {
                _successCount = value;
            }
        }

        /// <summary>
        /// 文件转换信息
        /// </summary>
        public event TransferFileInfoHandler TransferFileInfoEvent;

        /// <summary>
        /// 文件转移结果
        /// </summary>
        public event TransferResultHandler TransferResultEvent;



        /// <summary>
        /// 压缩文件信息处理
        /// </summary>
        public event CompressProgressHandler CompressProgressEvent;

        /// <summary>
        /// Playlist that ExportPlaylistToiTunes passes to playlistCOM; it must be set before
        /// playlist items are exported.
        /// </summary>
        public PlaylistModel currentPlaylistModel;

        /// <summary>
        ///     导出管理器构造函数
        /// </summary>
        /// <param name="menuItemModel">导出的菜单项</param>
        public ExportToiTunesManager(MenuItemModel menuItemModel)
        {

            // Photo library items go straight to My Pictures. Every other category goes to a
            // subfolder named after the menu item under the default path, e.g. a menu item named
            // Music gives "<default>\Music".
            var mediaInfo = SingleTransfer.GetInstance();
            string defaultFolder = ToolsHelperView.ExportDefaultiTunesPath();
            // With no default path the constructor stops here. ExportFolder stays empty, the
            // singleton is not updated, playlistCOM stays null and archiveType keeps its default.
            if (string.IsNullOrEmpty(defaultFolder))
            {
                LogMessager.WriteInfo("To iTunes: Get path is empty.");
                return;
            }
            if (MenuItemCategory.PhotoLibrary == menuItemModel.ItemCategory)
            {
                //CameraRoll文件夹需要直接导出到我的图片文件夹下
                ExportFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            else
            {
                ExportFolder = Path.Combine(defaultFolder, menuItemModel.MenuItemName);
            }
            // Publishes the chosen folder on the shared SingleTransfer instance before the folder
            // is created.
            mediaInfo.ExportToiTunesFolder = ExportFolder;
            // Created up front so every later Path.Combine and File.Exists check works under an
            // existing folder.
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            // Only the Playlists category gets a PlaylistCOM, which switches
            // ExportPlaylistToiTunes into playlist mode.
            if (menuItemModel.ItemCategory == MenuItemCategory.Playlists)
            {
                playlistCOM = new PlaylistCOM();
            }

            var settingInfo = SettingModel.GetInstance();
            // The app archive type is fixed once per manager, so changing the setting afterwards
            // has no effect on this instance.
            if (settingInfo.IsExportAppOnlyToPC)
            {
                archiveType = IPhoneConnector.ArchiveTypeEnum.PhysicalExternal;
            }
            else
            {
                archiveType = IPhoneConnector.ArchiveTypeEnum.Object;
            }
        }

        #region Initialize iTunes

        /// <summary>
        /// Creates the TrackCOM only if none exists yet. A construction exception is logged and
        /// leaves the field null, which is how CheckDataToiTunes detects the failure.
        /// </summary>
        private void InitiTunesCOM()
        {
            try
            {
                if (trackCOM == null)
                {
                    trackCOM = new TrackCOM();
                }
            }
            catch (Exception ex)
            {
                trackCOM = null;
                LogMessager.WriteInfo("Init iTunes library exception:" + ex.Message);
            }
        }

        /// <summary>
        /// 检测转移至iTunes（打开；结构可用)
        /// </summary>
        /// <returns></returns>
        public bool CheckDataToiTunes()
        {
            // One retry: if the first creation fails, every process named iTunes is killed and
            // creation is tried once more. A TrackCOM that exists but whose library state is not
            // Normal gets no retry.
            InitiTunesCOM();
            if (trackCOM == null)
            {
                KilliTunesProcess();
                InitiTunesCOM();
            }
            if (trackCOM != null)
            {
                // Success needs both a created TrackCOM and a Normal library state; anything else
                // falls through to the alert.
                if (trackCOM.LibState == iTunesLibState.Normal)
                {
                    return true;
                }
            }
            // Shows the localized InitiTunesError alert with only an OK button, then returns false
            // so the caller skips the export.
            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("InitiTunesError"), ButtonType.Ok, false, "", ImageType.Alert);

            return false;
        }

        #endregion

        #region Kill iTunes

        /// <summary>
        /// Kills every running process named iTunes. The loop sits inside one try, so an exception
        /// from one Kill stops the remaining kills and is only logged as a warning.
        /// </summary>
        private void KilliTunesProcess()
        {
            try
            {
                Process[] process = Process.GetProcessesByName("iTunes");
                if (process != null)
                {
                    if (process.Count() > 0)
                    {
                        foreach (var process1 in process)
                        {
                            process1.Kill();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace,e.Message), LogMessager.LogMessageType.Warn);
            }
        }

        #endregion

        #region 导出Media内容到iTunes

        /// <summary>
        /// Prepares the target folder and name, then hands the actual copy to the caller's delegate
        /// instead of reading the device itself. The delegate's int result is discarded. The method
        /// returns -1 when the artist folder is empty or the delegate is null, -39 or -10 when the
        /// delegate throws, and 0 otherwise.
        /// </summary>
        public int ExportMediaToiTunes(PrimaryInfo primaryInfo, Func<Source, Target, int> copyFileToItunes)
        {
            string sourcePath = primaryInfo.SourcePath;
            string name = primaryInfo.Name;
            string extension = primaryInfo.Extension;
            string album = primaryInfo.Album;
            string artist = primaryInfo.Artist;

            int icode = 0;

            string targetDir = "";
            string targetFileName;
            string fullFilePath;
            try
            {
                // Layout is ExportFolder\Artist\Album, with one level dropped for each of artist
                // and album that is empty. The artist name is sanitized before it is used as a
                // folder.
                string artistDir = "";
                if (!string.IsNullOrEmpty(artist))
                {
                    artist = artist.CorrectFileName();
                    artistDir = Path.Combine(ExportFolder, artist);
                }
                else
                {
                    artistDir = ExportFolder;
                }
                // Only reachable when both artist and ExportFolder are empty, since Path.Combine
                // never returns an empty string for a non-empty part.
                if (string.IsNullOrEmpty(artistDir))
                {
                    return -1;
                }
                if (!Directory.Exists(artistDir))
                {
                    Directory.CreateDirectory(artistDir);
                }
                if (!string.IsNullOrEmpty(album))
                {
                    string albumdir = album;
                    albumdir = albumdir.CorrectFileName();
                    // Album folder names are cut to 30 characters, e.g. a 45-character album keeps
                    // only its first 30. Two albums that share those 30 characters end up in the
                    // same folder.
                    if (albumdir.Length > 30)
                    {
                        albumdir = albumdir.Substring(0, 30);
                    }
                    targetDir = Path.Combine(artistDir, albumdir);
                }
                else
                {
                    targetDir = artistDir;
                }
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
            }
            catch (Exception ex)
            {
                // Folder errors are logged and swallowed, and the method continues with whatever
                // targetDir holds. targetDir is still empty if the failure came before it was
                // assigned.
                LogMessager.WriteInfo("Path:" + targetDir);
                LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }

            // The extension may come with or without its dot: "mp3" and ".mp3" both give
            // "name.mp3", and an empty extension leaves just the name.
            name = name.CorrectFileName();
            targetFileName = "";
            if (string.IsNullOrEmpty(extension))
            {
                targetFileName = name;
            }
            else if (extension.StartsWith("."))
            {
                targetFileName = string.Format("{0}{1}", name, extension);
            }
            else
            {
                targetFileName = string.Format("{0}.{1}", name, extension);
            }
            fullFilePath = Path.Combine(targetDir, targetFileName);

            // Probes for a free name. If "Song.mp3" exists it tries "Song(0).mp3", then
            // "Song(1).mp3", and so on, keeping the same dot handling as above.
            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    if (string.IsNullOrEmpty(extension))
                    {
                        targetFileName = string.Format("{0}({1})", name, i);
                    }
                    else if (extension.StartsWith("."))
                    {
                        targetFileName = string.Format("{0}({1}){2}", name, i, extension);
                    }
                    else
                    {
                        targetFileName = string.Format("{0}({1}).{2}", name, i, extension);
                    }
                    fullFilePath = Path.Combine(targetDir, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            // Announces the final name, including any (n) suffix, before the copy starts.
            OnTransferFileInfoEvent(targetFileName);

            try
            {
                if (copyFileToItunes != null)
                {
                    var source = new Source();
                    // The target carries the folder and full path together with the raw album and
                    // the sanitized artist, for the delegate to use.
                    var target = new Target
                     {
                          TargetDir = targetDir,
                          FullFileName = Path.Combine(targetDir, targetFileName),
                          Album = album,
                          Artist = artist
                     };
                    // Only an exception thrown by the delegate marks the item as failed; a failing
                    // return value goes unnoticed here.
                    copyFileToItunes(source, target);
                }
                else
                {
                    LogMessager.WriteInfo("copyFileToItunes is null");
                    return -1;
                }
            }
            catch (IOException ex)
            {
                // Any exception records sourcePath as failed.
                if (ex.HResultPublic() == 112)
                {
                    //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                    // HResult 112 is recorded with the Common_id_13 message and returns -39. Every
                    // other IOException returns -10.
                    icode = -39;
                }
                else
                {
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    icode = -10;
                }
                LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception e)
            {
                // Non-IO exceptions record a generic failure and log both the source and the
                // intended target path.
                icode = -10;
                LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                LogMessager.WriteInfo("Message:" + e.Message);
                ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
            }

            return icode;
        }



        /// <summary>
        /// Library step for a file already copied to target.FullFileName, such as the Target built
        /// by the PrimaryInfo overload. It adds the file with album and artist as a non-podcast.
        /// Acceptance bumps the count, rejection records the full file name as failed, and either
        /// way listeners get the current count. A missing file is only logged. Every path returns
        /// true.
        /// </summary>
        public bool AddFileToiTunesLib(Target target)
        {
            if (File.Exists(target.FullFileName))
            {
                if (trackCOM.AddFileToiTunesLib(target.FullFileName, target.Album, target.Artist, IsPodcast: 0))
                {
                    SuccessCount++;
                }
                else
                {
                    ResultDataManager.getInstence().AddFailedToCollection(target.FullFileName);
                }
                if (TransferResultEvent != null)
                {
                    TransferResultEvent(SuccessCount);
                }
            }
            else
            {
                LogMessager.WriteInfo("-----error-----:copy file to iTunes error " + target.FullFileName);
            }


            return true;
        }
        /// <summary>
        /// 导出媒体文件到iTunes
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public int ExportMediaToiTunes(string sourcePath, string name, string extension, string album, string artist)
        {
            // Reads the file directly from the currently selected device. It returns -1 with no
            // device, -2 when the source is missing on the device, -39 or -10 when an exception is
            // caught, and 0 otherwise.
            int icode = 0;
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            string targetDir = "";
            try
            {
                artist = artist.CorrectFileName();
                // Unlike the PrimaryInfo overload, the artist gets no emptiness check and always
                // forms a folder level.
                string artistdir = Path.Combine(ExportFolder, artist);
                if (!Directory.Exists(artistdir))
                {
                    Directory.CreateDirectory(artistdir);
                }

                // A missing album is filed under the localized mediaView_id_4 folder name rather
                // than directly in the artist folder. That name is also cut to 30 characters.
                string albumdir = string.IsNullOrEmpty(album) ? LanguageResManager.GetResourceValue("mediaView_id_4") : album;
                albumdir = albumdir.CorrectFileName();
                if (albumdir.Length > 30)
                {
                    albumdir = albumdir.Substring(0, 30);
                }
                targetDir = Path.Combine(artistdir, albumdir);
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, as in the other overload; targetDir may still
                // be empty afterwards.
                LogMessager.WriteInfo("Path:" + targetDir);
                LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }

            name = name.CorrectFileName();
            // Here the extension must already include its dot, because it is appended as is, e.g.
            // ".m4a" gives "name.m4a" and a clash gives "name(0).m4a".
            string targetFileName = name + extension;
            string fullFilePath = Path.Combine(targetDir, targetFileName);

            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    targetFileName = name + "(" + i + ")" + extension;
                    fullFilePath = Path.Combine(targetDir, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            OnTransferFileInfoEvent(targetFileName);
            // The existence check on the device comes after the name was announced, so a missing
            // source still raised TransferFileInfoEvent before returning -2.
            if (sDevice.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    sDevice.FileSystem.CopyFileFromDevice(sourcePath, fullFilePath);

                    // The library add runs only if the copy left a file on disk. If it did not,
                    // only a log line is written, the count and result event are untouched, and 0
                    // is returned.
                    if (File.Exists(fullFilePath))
                    {
                        
                        // Passes the raw album and the sanitized artist as library metadata.
                        if (trackCOM.AddFileToiTunesLib(fullFilePath, album, artist, IsPodcast: 0))
                        {
                            SuccessCount++;
                        }
                        else
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        }

                        if (TransferResultEvent != null)
                        {
                            TransferResultEvent(SuccessCount);
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                    }
                }
                catch (IOException ex)
                {
                    // HResult 112 maps to the Common_id_13 message and -39. Any other IOException
                    // is a plain failure with -10.
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                        icode = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                }


                return icode;
            }
            // Reached only when the device has no file at sourcePath; recorded with the
            // not-existed message.
            ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "MSG_TranResult_Failed_Not_Existed");
            return -2;
        }

        /// <summary>
        /// Voice memos go flat into ExportFolder with no artist or album folders, and are added to
        /// the library without metadata. Unlike the device media export, a copy that leaves no
        /// local file counts as a failure, and TransferResultEvent fires whether or not the add
        /// succeeded. It returns -1, -2, -10, -39 or 0 under the same conditions.
        /// </summary>
        public int ExportVoicememosToiTunes(string sourcePath, string name, string extension)
        {
            int icode = 0;
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }

            name = name.CorrectFileName();
            string targetFileName = name + extension;
            // The name clash probe runs directly in ExportFolder, e.g. "Memo.m4a" becomes
            // "Memo(0).m4a" if taken.
            string fullFilePath = Path.Combine(ExportFolder, targetFileName);

            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    targetFileName = name + "(" + i + ")" + extension;
                    fullFilePath = Path.Combine(ExportFolder, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            OnTransferFileInfoEvent(targetFileName);
            if (sDevice.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    sDevice.FileSystem.CopyFileFromDevice(sourcePath, fullFilePath);

                    // Stays false when the copied file is missing, so that case falls into the
                    // failure branch below.
                    bool itunesState = false;
                    if (File.Exists(fullFilePath))
                    {
                        itunesState = trackCOM.AddFileToiTunesLib(fullFilePath);
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                    }

                    if (itunesState)
                    {
                        SuccessCount++;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    }

                    if (TransferResultEvent != null)
                    {
                        TransferResultEvent(SuccessCount);
                    }
                }
                catch (IOException ex)
                {
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                        icode = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                }


                return icode;
            }
            ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "MSG_TranResult_Failed_Not_Existed");
            return -2;

        }


        #endregion

        #region 导出播放列表内容到iTunes

        /// <summary>
        /// Same artist/album layout and device copy as the device media export, plus a playlist
        /// step when playlistCOM exists. Return codes are the same: -1, -2, -10, -39 or 0.
        /// </summary>
        public int ExportPlaylistToiTunes(string sourcePath, string name, string extension, string album, string artist)
        {
            int icode = 0;
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            string targetDir = "";
            try
            {
                artist = artist.CorrectFileName();
                string artistdir = Path.Combine(ExportFolder, artist);
                if (!Directory.Exists(artistdir))
                {
                    Directory.CreateDirectory(artistdir);
                }

                // Empty albums use the localized mediaView_id_4 folder, and names are truncated to
                // 30 characters as in the media export.
                string albumdir = string.IsNullOrEmpty(album) ? LanguageResManager.GetResourceValue("mediaView_id_4") : album;
                albumdir = albumdir.CorrectFileName();
                if (albumdir.Length > 30)
                {
                    albumdir = albumdir.Substring(0, 30);
                }
                targetDir = Path.Combine(artistdir, albumdir);
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Path:" + targetDir);
                LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
            }

            name = name.CorrectFileName();
            string targetFileName = name + extension;
            string fullFilePath = Path.Combine(targetDir, targetFileName);

            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    targetFileName = name + "(" + i + ")" + extension;
                    fullFilePath = Path.Combine(targetDir, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            OnTransferFileInfoEvent(targetFileName);
            if (sDevice.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    sDevice.FileSystem.CopyFileFromDevice(sourcePath, fullFilePath);


                    bool itunesState = false;
                    if (File.Exists(fullFilePath))
                    {
                        // Adds the copied file with the raw album and sanitized artist as
                        // non-podcast metadata.
                        itunesState = trackCOM.AddFileToiTunesLib(fullFilePath, album, artist, IsPodcast: 0);
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                    }
                    // When playlistCOM is set, the playlist result replaces the library result, so
                    // an item counts only if it reached the playlist. This call also runs when the
                    // copied file was missing.
                    if (playlistCOM != null)
                    {
                        itunesState = playlistCOM.AddTrackToPlaylist(fullFilePath, currentPlaylistModel);
                    }

                    if (itunesState)
                    {
                        SuccessCount++;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    }
                    if (TransferResultEvent != null)
                    {
                        TransferResultEvent(SuccessCount);
                    }

                }
                catch (IOException ex)
                {
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                        icode = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                }


                return icode;
            }
            ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "MSG_TranResult_Failed_Not_Existed");
            return -2;
        }

        #endregion

        #region 导出APP内容数据到iTunes

        /// <summary>
        /// Flat export into ExportFolder. Album, author and name are sanitized first, and the file
        /// is added with album and author as metadata. Outcome handling and return codes match
        /// ExportVoicememosToiTunes.
        /// </summary>
        public int ExportToiTunes(string sourcePath, string name, string extension, string album, string author)
        {
            int icode = 0;
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            // Sanitizing album and author here means the library receives the cleaned strings,
            // unlike the media exports, which pass the raw album.
            album = album.CorrectFileName();
            author = author.CorrectFileName();
            name = name.CorrectFileName();
            string targetFileName = name + extension;
            string fullFilePath = Path.Combine(ExportFolder, targetFileName);

            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    targetFileName = name + "(" + i + ")" + extension;
                    fullFilePath = Path.Combine(ExportFolder, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            OnTransferFileInfoEvent(targetFileName);
            if (sDevice.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    sDevice.FileSystem.CopyFileFromDevice(sourcePath, fullFilePath);


                    bool itunesState = false;
                    if (File.Exists(fullFilePath))
                    {
                        itunesState = trackCOM.AddFileToiTunesLib(fullFilePath, album, author, IsPodcast: 0);
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                    }

                    if (itunesState)
                    {
                        SuccessCount++;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    }
                    if (TransferResultEvent != null)
                    {
                        TransferResultEvent(SuccessCount);
                    }

                }
                catch (IOException ex)
                {
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                        icode = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                }


                return icode;
            }
            ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "MSG_TranResult_Failed_Not_Existed");
            return -2;
        }
        #endregion

        /// <summary>
        /// Carries the single progress value the app manager raises while it archives an app.
        /// </summary>
        public delegate void AppProgressHandler(long fileLength);
        public event AppProgressHandler AppProgressEvent;
        #region 导出APP内容数据到iTunes

        /// <summary>
        /// Archives an app on the device, copies the archive to the PC as an .ipa and adds it to
        /// iTunes without metadata. Unlike the other exports it never raises TransferResultEvent,
        /// and progress arrives only while the archive is being built. It returns -1 with no
        /// device, -2 when no archive appears, -39 or -10 when an exception is caught, and 0
        /// otherwise.
        /// </summary>
        public int ExportAppToiTunes(ApplicationEntry ApplicationEntity, string appName, string appKey, string appVersion)
        {
            int icode = 0;
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }

            if (appManager == null)
            {
                appManager = sDevice.AppObject;
            }

            // Fixed device path where the archive for appKey is looked for after CompressSingleApp
            // runs.
            string sourcePath = "/ApplicationArchives/" + appKey + ".zip";

            // e.g. app "Notes" version "2.1" gives "Notes-2.1-full" with the Object archive type
            // and "Notes-2.1" with PhysicalExternal; the result is then sanitized.
            string fileName = appName + "-" + appVersion;
            
            if (archiveType == IPhoneConnector.ArchiveTypeEnum.Object)
            {
                fileName += "-full";
            }

            string targetFileNameNoneExtension = fileName.CorrectFileName();
            // The final path comes from the shared SingleTransfer helper with the .ipa extension,
            // while the announced name below has no extension.
            string fullFilePath = SingleTransfer.GetInstance().GetGenarateFilePath(ExportFolder, targetFileNameNoneExtension, ".ipa");

            OnTransferFileInfoEvent(targetFileNameNoneExtension);

            // The progress handler is attached only for the duration of CompressSingleApp and
            // detached right after it returns.
            appManager.TransSingleValueEvent += ApplicationTransSingleValueEvent;
            //如果KEY为null，IPOD库没有检测，会抛相应的错误
            appManager.CompressSingleApp(ApplicationEntity, archiveType);
            appManager.TransSingleValueEvent -= ApplicationTransSingleValueEvent;

            // If compression produced no archive at the fixed path, the item is recorded as not
            // existing and -2 is returned.
            if (sDevice.FileSystem.FileExists(sourcePath))
            {
                // Whatever happens inside, the finally block deletes the archive from the device
                // through RemoveAppArchive when it is still present.
                try
                {
                    appManager.TransSingleValueEvent -= ApplicationTransSingleValueEvent;
                    sDevice.FileSystem.AsyncCopyFileFromDevice(sourcePath, fullFilePath);

                    bool itunesState = false;
                    // The library add is attempted only when the .ipa exists locally; otherwise
                    // itunesState stays false and the archive path is recorded as failed.
                    if (File.Exists(fullFilePath))
                    {
                        itunesState = trackCOM.AddFileToiTunesLib(fullFilePath);
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                    }

                    if (itunesState)
                    {
                        SuccessCount++;
                    }
                    else
                    {
                        // Failures here are recorded under the device archive path, not the app
                        // name or the local .ipa path.
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    }
                }
                catch (IOException ex)
                {
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "Common_id_13");
                        icode = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                }
                finally
                {
                    //清除临时生成的文件
                    if (sDevice.FileSystem.FileExists(sourcePath))
                        appManager.RemoveAppArchive(appKey);
                }

                return icode;
            }
            ResultDataManager.getInstence().AddFailedToCollection(sourcePath, "MSG_TranResult_Failed_Not_Existed");

            return -2;
        }
        /// <summary>
        /// Passes each progress value from the app manager unchanged to AppProgressEvent
        /// subscribers.
        /// </summary>
        private void ApplicationTransSingleValueEvent(long transValue)
        {
            if (AppProgressEvent != null)
            {
                AppProgressEvent(transValue);
            }
        }

        #endregion

        /// <summary>
        /// Receives the final target file name, after any (n) suffix, as chosen by an export
        /// method.
        /// </summary>
        public delegate void TransferFileInfoHandler(string FileName);

        /// <summary>
        /// 转换文件结果信息
        /// </summary>
        /// <param name="fileInfo"></param>
        public void OnTransferFileInfoEvent(string fileInfo)
        {
            // Raises TransferFileInfoEvent only when someone is subscribed; every export method
            // calls this before its copy.
            if (TransferFileInfoEvent != null)
            {
                TransferFileInfoEvent(fileInfo);
            }
        }




        #region 导出书籍到iTunes

        /// <summary>
        /// Book export: compresses a folder on the device into one file in ExportFolder and adds it
        /// to iTunes with album and author. Unlike the other exports, exceptions only set the
        /// return code (-39 for HResult 112, otherwise -10) without entering the failure
        /// collection, and a missing source folder returns -2 without recording anything.
        /// </summary>
        public int ExportZIPToPCFromDevice(string sourcePath, string name, string extension, string album, string author)
        {
            IPod sDevice = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (sDevice == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to iTunes stop.");
                return -1;
            }
            DeviceZipClass zipclass = new DeviceZipClass(sDevice);
            name = name.CorrectFileName();
            string targetFileName = name + extension;
            // The name clash probe matches the flat exports, e.g. "Book.zip" becomes "Book(0).zip"
            // when taken.
            string fullFilePath = Path.Combine(ExportFolder, targetFileName);

            if (File.Exists(fullFilePath))
            {
                int i = 0;
                while (true)
                {
                    targetFileName = name + "(" + i + ")" + extension;
                    fullFilePath = Path.Combine(ExportFolder, targetFileName);
                    if (!File.Exists(fullFilePath))
                    {
                        break;
                    }
                    i++;
                }
            }
            TransferFileInfoEvent?.Invoke(targetFileName);

            if (null == sDevice)
                return -1;

            // The source must be a directory on the device; a plain file path falls through to -2.
            if (sDevice.FileSystem.DirectoryExists(sourcePath))
            {
                int icode = 0;
                // Compression progress is forwarded only while this export runs. The unsubscribe
                // after the catches is always reached because both catches swallow their
                // exceptions.
                zipclass.FileProcessValueEvent += OnFileProcessValueEvent;

                try
                {
                    zipclass.CompressDeviceFolderFiles(sourcePath, fullFilePath);

                    bool itunesState = false;
                    // A missing output file after compression is only logged; itunesState then
                    // stays false and the folder path is recorded as failed.
                    if (File.Exists(fullFilePath))
                    {
                        itunesState = trackCOM.AddFileToiTunesLib(fullFilePath, album, author, IsPodcast: 0);
                    }
                    else
                    {
                        LogMessager.WriteInfo("-----error-----:export selected book to itunes error");
                    }

                    if (itunesState)
                    {
                        SuccessCount++;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
                    }
                }
                catch (IOException ex)
                {
                    if (ex.HResultPublic() == 112)
                    {
                        //创建文件的时候IOException虽然会执行下去，往下执行new FileInfo()时会抛错
                        icode = -39;
                    }
                    else
                    {
                        icode = -10;
                    }
                    LogMessager.WriteInfo("ExportZIPToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception e)
                {
                    icode = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, fullFilePath));
                    LogMessager.WriteInfo("StackTrace:" + e.StackTrace);
                    LogMessager.WriteInfo("Message:" + e.Message);
                }

                zipclass.FileProcessValueEvent -= new DeviceZipClass.FileProcessValueHandler(OnFileProcessValueEvent);
                return icode;
            }
            return -2;
        }

        #endregion



        /// <summary>
        /// OnFileProcessValueEvent always passes 0 for copiedsize, so subscribers get only
        /// fileLength and byteCopy.
        /// </summary>
        public delegate void CompressProgressHandler(long fileLength, long copiedsize, int byteCopy);


        /// <summary>
        /// Adapts DeviceZipClass's two-value progress to CompressProgressEvent, passing fileLength
        /// and byteCopy through unchanged.
        /// </summary>
        private void OnFileProcessValueEvent(long fileLength, int byteCopy)
        {
            if (CompressProgressEvent != null)
            {
                CompressProgressEvent(fileLength, 0, byteCopy);
            }
        }



        /// <summary>
        /// Receives the running SuccessCount, which is converted from int to double when the event
        /// is raised.
        /// </summary>
        public delegate void TransferResultHandler(double successCount);
    }

}
