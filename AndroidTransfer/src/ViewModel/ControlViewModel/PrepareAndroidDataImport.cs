/*
 * Sorts file paths into import groups for an Android device. Each path's extension, or for an
 * extensionless file the format the media info library reports, is checked against a
 * semicolon-separated support list for the current node and mapped to a category. Each supported
 * file is appended to the one ImportAndroidTempData of its category in PrepareTracks. Callers
 * share one instance from getInstence and call InitPrepareData first, since that loads the support
 * list. PrepareImportTracks opens the media library, walks the files, releases the library and
 * raises PrepareCompleteEvent, while IsSkip and IsSuspend let another thread stop or pause the
 * walk between files.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using SyncLibrary;
using SyncLibrary.CommonEnum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using ToolsHelper.Tool;
using ToolsHelper.MediaInfo;
using Microsoft.Win32;
using ToolsHelper.SysLog;
using System.Windows;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public class PrepareAndroidDataImport
    {
        /// <summary>
        /// Selects which support list InitSupportData loads; CheckIsSupportImportFile can change it
        /// from AndroidMarketing to AndroidDataExchange, and that change stays for later files and
        /// calls.
        /// </summary>
        private SyncLibrary.CommonEnum.Nodes _nodes = SyncLibrary.CommonEnum.Nodes.Android;

        /// <summary>
        /// Type of Support File Extension
        /// </summary>
        private string[] _supportExt = null;

        /// <summary>
        /// Check if support media convert
        /// </summary>
        private bool _isSupportConvert = false;

        /// <summary>
        /// Check ifi Device Support Video
        /// </summary>
        private bool _deviceSupportVideo = false;

        /// <summary>
        /// Media Info Helper Dll
        /// </summary>
        private MediaTypeDll MI = null;

        /// <summary>
        /// Total Count of Files
        /// </summary>
        private int _totalCount = 0;

        /// <summary>
        /// Starts unsignaled, so a paused loop waits until ResetThread sets it; an AutoResetEvent
        /// releases one wait per Set and then resets itself.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Check if want to skip the remain files
        /// </summary>
        private bool _isSkip = false;
        /// <summary>
        /// Read before each file in CommonPrepareImportMethod, so the files still left are not
        /// prepared once it is true; only OnDispose sets it back to false, so until then later
        /// batches stop at once too.
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        /// <summary>
        /// Check if want to suspend the thread
        /// </summary>
        private bool _isSuspend = false;
        /// <summary>
        /// Checked once per file; setting it to false does not wake a loop that is already waiting,
        /// ResetThread must also be called, and while it stays true every following file waits
        /// again.
        /// </summary>
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        /// <summary>
        /// Releases a loop blocked in CheckSuspendThread; if none is waiting, the event stays set
        /// and the next wait passes straight through.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
                autoReset.Set();
        }

        /// <summary>
        /// Blocks the thread running the file loop, not the caller of IsSuspend.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
                autoReset.WaitOne();
        }

        /// <summary>
        /// Holds at most one entry per category (iBooks, PhotoLibrary, Music, Movies), each listing
        /// paths in the order they were prepared.
        /// </summary>
        private List<AndroidTransfer.Model.ImportAndroidTempData> _prepareTracks = new List<AndroidTransfer.Model.ImportAndroidTempData>();
        /// <summary>
        /// Prepare To Import Tracks
        /// </summary>
        public List<AndroidTransfer.Model.ImportAndroidTempData> PrepareTracks
        {
            get { return _prepareTracks; }
            set { _prepareTracks = value; }
        }

        #region Creat Instance of PrepareAndroidDataImport
        /// <summary>
        /// Single instance of PrepareAndroid
        /// </summary>
        private static PrepareAndroidDataImport _instence;

        /// <summary>
        /// Get Single instance of PrepareAndroid
        /// </summary>
        /// <returns>instance</returns>
        public static PrepareAndroidDataImport getInstence()
        {
            // Creates the instance on the first call and returns that same instance on every later
            // call.
            if (_instence == null)
            {
                _instence = new PrepareAndroidDataImport();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }
        #endregion

        #region Delegate Callback
        public delegate void TrackPrepareCompleteHandler(object prepareObject, StateType stateType);
        public event TrackPrepareCompleteHandler TrackPrepareCompleteEvent;

        public delegate void NoticeMessageHandler(string message);
        public event NoticeMessageHandler NoticeMessageEvent;

        public delegate void NoticeProgressHandler(int curr, int total);
        public event NoticeProgressHandler NoticeProgressEvent;

        /// <summary>
        /// Raised at the end of both PrepareImportTracks overloads after the media library is
        /// released, including when IsSkip stopped the loop early.
        /// </summary>
        public delegate void PrepareCompleteHandler();
        public event PrepareCompleteHandler PrepareCompleteEvent;
        #endregion

        #region Methods

        /// <summary>
        /// Must run before preparing: with the default Android node and no loaded list, _supportExt
        /// stays null and every file fails the support check.
        /// </summary>
        public void InitPrepareData(SyncLibrary.CommonEnum.Nodes nodes)
        {
            _nodes = nodes;
            InitSupportData();
        }

        /// <summary>
        /// Init Some Support Data
        /// </summary>
        private void InitSupportData()
        {
            // An empty result leaves _supportExt as it was. Each entry is later compared after
            // removing '*' and trimming, so an entry such as "*.mp3" matches ".mp3".
            string file = CommonTools.GetAndroidSupportFile(_nodes.ToString());
            if (!string.IsNullOrEmpty(file))
                _supportExt = file.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// InitSomeData For Prepare Media
        /// </summary>
        private void InitMediaInfo()
        {
            // A failed version query is only logged and setup continues; the results of the two
            // later Option calls are not used.
            MI = new MediaTypeDll();
            if (MI.Option("Info_Version", "").Length == 0)
                LogMessager.WriteInfo("Init MediaType Dll Is Error.");
            MI.Option("Info_Parameters");
            MI.Option("Info_Codecs");
        }

        /// <summary>
        /// Release All Res
        /// </summary>
        private void ReleaseMediaInfo()
        {
            // Only clears the reference; PrepareSingleFile creates a new library if it later meets
            // a file without an extension.
            if (MI != null)
            {
                MI = null;
            }
        }

        /// <summary>
        /// Release Prepare Data
        /// </summary>
        private void UnReleasePrepareData()
        {
            ReleaseMediaInfo();
            GC.Collect();
        }

        /// <summary>
        /// Clearing the list here means PrepareTracks holds only this batch's results.
        /// </summary>
        private void CommonPrepareMehtod(int fileCount)
        {
            _prepareTracks.Clear();
            _totalCount = 0;
            _totalCount = fileCount;
            InitMediaInfo();
        }

        /// <summary>
        /// Prepare To Import Tracks
        /// </summary>
        public void PrepareImportTracks(string[] fileArray)
        {
            // fileArray must not be null, since Count() would throw before any work starts.
            CommonPrepareMehtod(fileArray.Count());

            CommonPrepareImportMethod(fileArray);

            UnReleasePrepareData();

            if (PrepareCompleteEvent != null)
                PrepareCompleteEvent();
        }

        /// <summary>
        /// Unlike the array overload this does not clear PrepareTracks, so the file is added to
        /// whatever groups are already there.
        /// </summary>
        public void PrepareImportTracks(string filePath)
        {
            InitMediaInfo();
            PrepareSingleFile(filePath);
            UnReleasePrepareData();
            if (PrepareCompleteEvent != null)
                PrepareCompleteEvent();
        }


        /// <summary>
        /// Common PrepareMethod 
        /// </summary>
        /// <param name="fileArray">files list</param>
        public void CommonPrepareImportMethod(string[] fileArray)
        {
            // A file that waited on a pause is still prepared once released, even if IsSkip was
            // set meanwhile; the skip takes effect from the next file. Called directly, the media
            // library is not opened ahead, but PrepareSingleFile creates it when needed.
            foreach (string item in fileArray)
            {
                if (IsSkip)
                    break;

                CheckSuspendThread();

                PrepareSingleFile(item);
            }
        }

        private void PrepareSingleFile(string item)
        {           
            string fileName = Tools.TryGetFileNameWithoutExtension(item);
            string extension = Tools.TryGetExtension(item);
            // Without an extension the file must exist, and its reported General format, lowered
            // and trimmed, stands in: a Format of " MP3 " becomes "mp3". It then matches only a
            // support entry that is exactly "mp3" after '*' removal and trimming.
            if (string.IsNullOrEmpty(extension))
            {
                if (System.IO.File.Exists(item))
                {
                    if (MI == null)
                    {
                        InitMediaInfo();
                    }
                    MI.Open(item);
                    string format = MI.Get(StreamKind.General, 0, "Format");
                    if (!string.IsNullOrEmpty(format))
                        extension = format.ToLower().Trim();

                    if (MI != null)
                    {
                        MI.Close();
                    }

                    // A file whose format the library cannot report is dropped.
                    if (string.IsNullOrEmpty(extension))
                        return;
                }
                else
                {
                    return;
                }
            }

            // Extensions not listed in CheckImportFileType map to Media and so land in the Music
            // group.
            ImportType importType = CheckImportFileType(extension);
            // Unsupported files are dropped whatever their type; this check may also switch the
            // node and reload the support list.
            if (!string.IsNullOrEmpty(CheckIsSupportImportFile(extension)))
            {
                switch (importType)
                {
                    // Supported app files are accepted but added to no group.
                    case ImportType.App:
                        break;
                    case ImportType.Book:
                        // Reuses the category's existing group or creates it on first use, so each
                        // category appears once; the photo, media and video cases below follow the
                        // same pattern.
                        AndroidTransfer.Model.ImportAndroidTempData booktemp = PrepareTracks.Find(t => t.ItemCategory == MenuItemCategory.iBooks);
                        if (booktemp == null)
                        {
                            booktemp = new ImportAndroidTempData();
                            booktemp.ItemCategory = MenuItemCategory.iBooks;
                            PrepareTracks.Add(booktemp);
                        }
                        booktemp.ImportDatas.Add(item);
                        break;
                    case ImportType.Photo:
                        AndroidTransfer.Model.ImportAndroidTempData phototemp = PrepareTracks.Find(t => t.ItemCategory == MenuItemCategory.PhotoLibrary);
                        if (phototemp == null)
                        {
                            phototemp = new ImportAndroidTempData();
                            phototemp.ItemCategory = MenuItemCategory.PhotoLibrary;
                            PrepareTracks.Add(phototemp);
                        }
                        phototemp.ImportDatas.Add(item);
                        break;
                    case ImportType.Media:
                        // Media files, including any unrecognised extension, are grouped under
                        // Music.
                        AndroidTransfer.Model.ImportAndroidTempData mediatemp = PrepareTracks.Find(t => t.ItemCategory == MenuItemCategory.Music);
                        if (mediatemp == null)
                        {
                            mediatemp = new ImportAndroidTempData();
                            mediatemp.ItemCategory = MenuItemCategory.Music;
                            PrepareTracks.Add(mediatemp);
                        }
                        mediatemp.ImportDatas.Add(item);
                        break;
                    case ImportType.Video:
                        AndroidTransfer.Model.ImportAndroidTempData videotemp = PrepareTracks.Find(t => t.ItemCategory == MenuItemCategory.Movies);
                        if (videotemp == null)
                        {
                            videotemp = new ImportAndroidTempData();
                            videotemp.ItemCategory = MenuItemCategory.Movies;
                            PrepareTracks.Add(videotemp);
                        }
                        videotemp.ImportDatas.Add(item);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Check Is Support Import File
        /// </summary>
        /// <param name="extension">file extension need to check</param>
        /// <returns>file format</returns>
        private string CheckIsSupportImportFile(string extension)
        {
            string fileExt = "";
            bool isSupport = false;

            // Only the incoming extension is lowered, so support entries containing upper-case
            // letters never match.
            fileExt = extension.ToLower();
            if (!string.IsNullOrEmpty(fileExt) && _supportExt != null)
            {
                try
                {
                    // Any exception while scanning the list counts as unsupported rather than
                    // stopping the batch.
                    isSupport = _supportExt.Where<string>(new Func<string, bool>(e => e.Replace('*', ' ').Trim() == fileExt)).ToList().Count > 0;
                }
                catch
                {
                    isSupport = false;
                }
            }

            if (isSupport)
                return fileExt;

            // A miss under AndroidMarketing permanently switches to the AndroidDataExchange list
            // and retries once; the recursion ends because the node is no longer AndroidMarketing.
            // If that list is empty, the AndroidMarketing entries stay loaded and the retry
            // returns "".
            if (_nodes == SyncLibrary.CommonEnum.Nodes.AndroidMarketing)
            {
                _nodes = SyncLibrary.CommonEnum.Nodes.AndroidDataExchange;
                InitSupportData();
                return CheckIsSupportImportFile(extension);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Check ImportFileType
        /// </summary>
        /// <param name="extension">file extension</param>
        /// <returns>import type of the file</returns>
        private ImportType CheckImportFileType(string extension)
        {
            // An empty or unknown extension yields Media.
            ImportType type = ImportType.Media;
            string ext = "";
            if (!string.IsNullOrEmpty(extension))
            {
                ext = extension.ToLower();
                // All dots are removed, so ".MP3" becomes "mp3" before matching the case labels.
                ext = ext.Replace(".", "");
                switch (ext)
                {
                    case "pdf":
                    case "epub":
                        type = ImportType.Book;
                        break;
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        type = ImportType.Photo;
                        break;
                    case "ipa":
                    case "pxl":
                        type = ImportType.App;
                        break;
                    case "mp3":
                    case "m4a":
                    case "m4b":
                    case "m4r":
                    case "wav":
                    case "wma":
                    case "rm":
                    case "mdi":
                    case "m4p":
                    case "amr":
                    case "ape":
                    case "aac":
                    case "ogg":
                    case "ac3":
                    case "mka":
                    case "flac":
                        type = ImportType.Media;
                        break;
                    case "mp4":
                    case "m4v":
                    case "mov":
                    case "wmv":
                    case "rmvb":
                    case "mkv":
                    case "avi":
                    case "flv":
                        type = ImportType.Video;
                        break;
                    default:
                        type = ImportType.Media;
                        break;
                }
            }
            return type;
        }


        /// <summary>
        /// Clears the groups, the support list and the skip flag but not IsSuspend or the node, so
        /// InitPrepareData must run again before the next preparation.
        /// </summary>
        public void OnDispose()
        {
            if (PrepareTracks != null && PrepareTracks.Count > 0)
                PrepareTracks.Clear();

            _supportExt = null;
            _totalCount = 0;

            IsSkip = false;
            GC.Collect();
        }
        #endregion
    }

}
