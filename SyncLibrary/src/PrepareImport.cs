/*
 * Turns local file paths into items prepared for import to a connected device: each file is
 * classified by its extension, photos and audio or video files are read into NewTrack records with
 * tags, dates and artwork, and app packages are set aside in TransApps. A caller first runs
 * InitPrepareData, which fixes the target category and device and loads the supported-extension
 * list and capability flags. One of the PrepareImport entry points then resets or appends to
 * PrepareTracks and sends every file through PrepareSingleFile. A MediaTypeDll object kept in the
 * MI field is shared by all readers: it is created per run, opened and closed around each file,
 * and dropped when the run ends. Events report each file's name, each prepared or rejected track,
 * and the end of a full run, while IsSkip and IsSuspend let another thread stop or pause the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

using ToolsHelper.MediaInfo;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;

using IPhoneConnector;

using SyncLibrary.Converter;
using SyncLibrary.Converter.DeviceConfig;
using SyncLibrary.Converter.MediaEntity;
using SyncLibrary.Parsers;
using SyncLibrary.Parsers.Application;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Photo;
using SyncLibrary.Model;
using System.Diagnostics;

namespace SyncLibrary
{
    public class PrepareImport
    {
        /// <summary>
        /// Target category for the current run; it selects the supported-extension list, the media
        /// type given to audio and video, and whether .m4a files are checked for voice memos.
        /// CheckIsSupportImportFile can switch it from Category_iBooks to Category_Audiobook
        /// partway through a run, and it keeps that value afterwards.
        /// </summary>
        private Nodes _nodes = Nodes.Category_AllMedia;                             //记录导入导出的Nodes类型

        /// <summary>
        /// Semicolon-separated entries from CommonTools.GetSupportFile; each entry is compared
        /// after its '*' characters are removed and it is trimmed. Stays null until a non-empty
        /// list has been loaded, and in that state no file counts as supported.
        /// </summary>
        private string[] _supportExt;                                               //支持文件类型
        private string[] _convertExt;                                               //转换文件类型

        private bool _isSupportConvert;                                             //是否支持转换
        private bool _deviceSupportVideo;                                           //设备是否支持视频

        /// <summary>
        /// The MediaTypeDll object shared by every per-file reader; InitMediaInfo replaces it,
        /// ReleaseMediaInfo sets it to null, and each reader creates a new one when it finds null.
        /// </summary>
        private MediaTypeDll MI;                                                    //读取媒体信息Dll包

        private IPhone _ipod;                                                       //记录对应的设备信息

        private ConfigPlist _configPlist;

        private DeviceEntity _deviceEntity;                                          //对应的设备实体

        /// <summary>
        /// Set by IsSupportHomeVideo; AnalyCreateTrack checks the store-account tags only when this
        /// is true and the node is Category_HomeVideo.
        /// </summary>
        private bool _supportHomeVideo;                                                                                                        //记录设备是否支持家庭视频

        private int _totalCount, _currCount;                                         //记录总数 当前数

        /// <summary>
        /// Running suffix counter for audiobooks whose album matches one already prepared;
        /// CommonPrepareMehtod resets it at the start of each run.
        /// </summary>
        private int _audioBookNum = 0;

        private bool _supportVideo;

        private bool _supportAudio;

        public bool PreparePlaylist { get; set; }                                   //是否需要重建Playlist

        /// <summary>
        /// Checked before each file in CommonPrepareImportMethod; once it is true, the remaining
        /// files of the list are dropped. Only OnDispose sets it back to false.
        /// </summary>
        public bool IsSkip { get; set; }


        /// <summary>
        /// While true, CheckSuspendThread blocks the preparing thread on autoReset before each
        /// file.
        /// </summary>
        public bool IsSuspend { get; set; }                                         //是否暂停

        /// <summary>
        /// Created unsignaled, so the first wait blocks. As an AutoResetEvent it lets one waiter
        /// through per Set and then resets itself.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Resumes a loop held in CheckSuspendThread. Calling it when no thread is waiting leaves
        /// the event signaled, so the next wait returns at once.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Runs between files on the preparing thread; it returns only after another thread calls
        /// ResetThread. Clearing IsSuspend alone does not wake a thread that is already waiting.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// Filled by InitSupportData through the out parameter of CommonTools.GetSupportFile, not
        /// through this setter.
        /// </summary>
        public bool SupportVideo                                                    //记录是否支持视频格式的Nodes类型
        {
            get { return _supportVideo; }
            set { _supportVideo = value; }
        }

        public bool SupportAudio                                                    //记录是否支持音频格式的Nodes类型
        {
            get { return _supportAudio; }
            set { _supportAudio = value; }
        }

        /// <summary>
        /// Set in InitPrepareData: false only when the device config reports
        /// MediaFormatEnum.noMediaConvert, true for any other format.
        /// </summary>
        public bool SupportVideoConvert { get; set; }

        public bool SupportAudioConvert { get; set; }

        //准备生成Playlist的数据
        private Dictionary<string, List<NewTrack>> _preparePlaylists = new Dictionary<string, List<NewTrack>>();

        /// <summary>
        /// Playlist name mapped to the tracks prepared from that playlist's files; the lists hold
        /// the same NewTrack objects that appear in PrepareTracks.
        /// </summary>
        public Dictionary<string, List<NewTrack>> PreparePlaylists
        {
            get { return _preparePlaylists; }
            set { _preparePlaylists = value; }
        }

        //存储准备导入手机的音视频数据
        private List<NewTrack> _prepareTracks = new List<NewTrack>();

        /// <summary>
        /// Output of a run, in file order; CommonPrepareMehtod clears it, while
        /// PreparePhotoAlbumImportTracks and PrepareConvertSingleFile append to it.
        /// </summary>
        public List<NewTrack> PrepareTracks
        {
            get { return _prepareTracks; }
            set { _prepareTracks = value; }
        }

        /// <summary>
        /// Not cleared by CommonPrepareMehtod, so apps collect across runs until OnDispose empties
        /// the list.
        /// </summary>
        private List<AppModel> _transApps = new List<AppModel>();
        /// <summary>The apps (.ipa) among the files, to install after the media.</summary>
        public List<AppModel> TransApps
        {
            get { return _transApps; }
        }

        //存储转换的音视频数据
        private List<NewTrack> _convertTracks = new List<NewTrack>();

        public List<NewTrack> ConvertTracks
        {
            get { return _convertTracks; }
            set { _convertTracks = value; }
        }

        /// <summary>
        /// Media file path mapped to an image file; it is read only when a video-type track is
        /// analysed with isAnalyConvert set and has no artwork yet.
        /// </summary>
        private Dictionary<string, string> _convertArtwork = new Dictionary<string, string>();

        public Dictionary<string, string> ConvertArtwork
        {
            get { return _convertArtwork; }
            set { _convertArtwork = value; }
        }

        public delegate void NoticeMessageHandler(string message);

        public event NoticeMessageHandler NoticeMessageEvent;

        public delegate void NoticeProgressHandler(int curr, int total);

        public event NoticeProgressHandler NoticeProgressEvent;

        /// <summary>
        /// Raised for each file with Success just before the track is added to PrepareTracks, or
        /// with NotSupport and a placeholder track whose type could not be found.
        /// </summary>
        public delegate void TrackPrepareCompleteHandler(object prepareObject, StateType stateType);

        public event TrackPrepareCompleteHandler TrackPrepareCompleteEvent;

        public delegate void PrepareCompleteHandler();

        /// <summary>
        /// Raised only at the end of PrepareImportTracks with a non-empty list and at the end of
        /// PrepareImportPlaylist; the photo-album and single converted-file paths do not raise it.
        /// </summary>
        public event PrepareCompleteHandler PrepareCompleteEvent;

        private static PrepareImport _instence;

        /// <summary>
        /// Creates the shared instance on the first call and returns the same object afterwards.
        /// Its lists, flags and category therefore persist between runs until a Prepare method or
        /// OnDispose resets them.
        /// </summary>
        public static PrepareImport getInstence()
        {
            if (_instence == null)
            {
                _instence = new PrepareImport();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 初始化准备数据
        /// </summary>
        /// <param name="nodes"></param>
        public void InitPrepareData(Nodes nodes, IPhone ipod)
        {
            // _nodes and _ipod must be set first, because InitSupportData and IsSupportHomeVideo
            // below read them.
            this._nodes = nodes;
            this._ipod = ipod;
            
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            // Read before InitSupportData, which passes it to CommonTools.GetSupportFile when
            // building the extension list.
            this._deviceSupportVideo = this._ipod.DeviceInfo.IsSupportVideo;
            this._isSupportConvert = softInfo.IsSupportConverter;

            //检测设备连接成功后，是否支持视频
            InitSupportData();
            IsSupportHomeVideo();

            // The device config is read again on every call. SupportAudioConvert is false only for
            // MediaFormatEnum.noAudiaConvert; any other audio format means true.
            _configPlist = new ConfigPlist(_ipod);
            this.SupportVideoConvert = (_configPlist.MediaFormat == MediaFormatEnum.noMediaConvert) ? false : true;
            this.SupportAudioConvert = (_configPlist.AudioFormat == MediaFormatEnum.noAudiaConvert) ? false : true;

            _deviceEntity = new DeviceEntity(_ipod.DeviceInfo.Family);
        }

        /// <summary>
        /// An empty or missing product version counts as supported; otherwise only the major number
        /// matters. For example, "6.1.3" gives major 6 and false, and "7.0" gives 7 and true.
        /// </summary>
        private void IsSupportHomeVideo()
        {
            string productVersion = this._ipod.ProductVersion;
            if (string.IsNullOrEmpty(productVersion))
            {
                this._supportHomeVideo = true;
                return;
            }
            else
            {
                Version version = CommonTools.ConverStringToVersion(productVersion);
                if (version.Major >= 7)
                {
                    this._supportHomeVideo = true;
                    return;
                }
                else
                {
                    this._supportHomeVideo = false;
                }
            }
        }

        /// <summary>
        /// 获取当前节点对应的支持文件类型
        /// </summary>
        private void InitSupportData()
        {
            // Uses the category's name as the key and fills _supportVideo and _supportAudio
            // through out parameters.
            string supportExtensions = CommonTools.GetSupportFile(this._nodes.ToString(), out this._supportVideo, out this._supportAudio,this._deviceSupportVideo);
            if (!string.IsNullOrEmpty(supportExtensions))
            {
                // RemoveEmptyEntries drops the empty pieces from a trailing or doubled ';'. An
                // empty result leaves the previous array in place, and the same holds for
                // _convertExt below.
                this._supportExt = supportExtensions.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            string convertExtensions = CommonTools.GetConvertFile(this._nodes.ToString());
            if (!string.IsNullOrEmpty(convertExtensions))
            {
                this._convertExt = convertExtensions.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private void InitMediaInfo()
        {
            // Always builds a new object and replaces any current one. A failed version query is
            // only logged, so the run continues with that object.
            MI = new MediaTypeDll();
            if (MI.Option("Info_Version", "").Length == 0)
            {
                LogMessager.WriteInfo("Init MediaType Dll Is Error.");
            }
            MI.Option("Info_Parameters");
            MI.Option("Info_Codecs");
        }

        private void ReleaseMediaInfo()
        {
            // Only drops the reference; any reader that later finds MI null creates a new one.
            if (MI != null)
            {
                MI = null;
            }
        }

        /// <summary>
        /// 清理准备数据
        /// </summary>
        private void UnReleasePrepareData()
        {
            // Called at the end of each entry point; GC.Collect runs after the media object is
            // dropped.
            this.ReleaseMediaInfo();
            GC.Collect();
        }

        /// <summary>
        /// 初始化准备导入收入参数
        /// </summary>
        /// <param name="fileArray"></param>
        private void CommonPrepareMehtod(int fileCount)
        {
            // Per-run reset: PrepareTracks, counters and the playlist flag. TransApps and
            // PreparePlaylists keep their contents.
            this._prepareTracks.Clear();
            _totalCount = 0;
            this.PreparePlaylist = false;

            _totalCount = fileCount;
            _currCount = 0;
            _audioBookNum = 0;
            // Each run starts with a new media object, which UnReleasePrepareData drops again at
            // the end.
            InitMediaInfo();
        }

        /// <summary>
        /// 准备导入的入口方法
        /// </summary>
        /// <param name="fileArray"></param>
        public void PrepareImportTracks(List<RecoveryItemModel> fileArray)
        {
            // A null or empty list does nothing at all: nothing is reset and PrepareCompleteEvent
            // is not raised.
            if (fileArray != null && fileArray.Count > 0)
            {
                this.CommonPrepareMehtod(fileArray.Count());
                this.CommonPrepareImportMethod(fileArray);
                this.UnReleasePrepareData();

                if (PrepareCompleteEvent != null)
                {
                    // Raised even when IsSkip cut the loop short, so a handler may see fewer
                    // tracks than files.
                    PrepareCompleteEvent();
                }
            }
        }

        /// <summary>The node of a page (a CommonEnum.Nodes) as the sidebar entry it imports to.</summary>
        private static readonly Dictionary<CommonEnum.Nodes, Nodes> PageNodes = new Dictionary<CommonEnum.Nodes, Nodes>
        {
            { CommonEnum.Nodes.Music, Nodes.Category_Music }, { CommonEnum.Nodes.Song, Nodes.Category_Music },
            { CommonEnum.Nodes.Audio, Nodes.Category_Music }, { CommonEnum.Nodes.PurchaseMusic, Nodes.Category_Music },
            { CommonEnum.Nodes.CloudMusic, Nodes.Category_Music }, { CommonEnum.Nodes.Playlists, Nodes.Category_Playlist },
            { CommonEnum.Nodes.Movies, Nodes.Category_Movies }, { CommonEnum.Nodes.MovieRent, Nodes.Category_Movies },
            { CommonEnum.Nodes.MusicVideos, Nodes.Category_MusicVideo }, { CommonEnum.Nodes.HomeVideo, Nodes.Category_HomeVideo },
            { CommonEnum.Nodes.PrivateVedios, Nodes.Category_HomeVideo }, { CommonEnum.Nodes.TVShow, Nodes.Category_TVShow },
            { CommonEnum.Nodes.TVShows, Nodes.Category_TVShow }, { CommonEnum.Nodes.Podcasts, Nodes.Category_PodCasts },
            { CommonEnum.Nodes.PodcastRent, Nodes.Category_PodCasts }, { CommonEnum.Nodes.iTunesU, Nodes.Category_iTunesU },
            { CommonEnum.Nodes.iTunes_YU, Nodes.Category_iTunesU }, { CommonEnum.Nodes.AudioBooks, Nodes.Category_Audiobook },
            { CommonEnum.Nodes.Books, Nodes.Category_iBooks }, { CommonEnum.Nodes.RingTones, Nodes.Category_Ringtone },
            { CommonEnum.Nodes.VoiceMemos, Nodes.Category_VoiceMemos }, { CommonEnum.Nodes.PhotoLibrary, Nodes.Category_Photos },
            { CommonEnum.Nodes.PhotoVideo, Nodes.Category_PhotoVideo }, { CommonEnum.Nodes.Apps, Nodes.Category_Applications }
        };

        /// <summary>Prepares an import to the device from the page of that node; other nodes (the media library) take all media.</summary>
        public void InitPrepareData(CommonEnum.Nodes nodes, IPod ipod)
        {
            Nodes category;
            // Any node missing from PageNodes prepares for Category_AllMedia; for example Song
            // maps to Category_Music, and a node not listed takes all media. The device object
            // passed on is ipod.iPhoneObject.
            InitPrepareData(PageNodes.TryGetValue(nodes, out category) ? category : Nodes.Category_AllMedia, ipod.iPhoneObject);
        }

        public void PrepareImportTracks(string[] files)
        {
            // A null array becomes an empty list, which PrepareImportTracks then ignores without
            // raising an event.
            PrepareImportTracks(ToModels(files));
        }

        public void PrepareImportTracks(string file)
        {
            PrepareImportTracks(new[] { file });
        }

        /// <summary>Prepares the photos of one album (PhotoOperateInfo names it) after those of the albums before.</summary>
        public void PreparePhotoAlbumImportTracks(string[] files)
        {
            // Does not clear PrepareTracks, so each album's photos are added after those of
            // earlier calls. No completion event is raised.
            if (files != null && files.Length > 0)
            {
                InitMediaInfo();
                CommonPrepareImportMethod(ToModels(files));
                UnReleasePrepareData();
            }
        }

        /// <summary>Prepares the files of each playlist (by name) into PreparePlaylists.</summary>
        public void PrepareImportPlaylist(Dictionary<string, List<string>> playlists)
        {
            // The total counts only the non-null lists; CommonPrepareMehtod also clears
            // PrepareTracks, so the slicing below starts from zero.
            CommonPrepareMehtod(playlists.Values.Where(l => l != null).Sum(l => l.Count));
            _preparePlaylists.Clear();
            foreach (KeyValuePair<string, List<string>> playlist in playlists)
            {
                // PrepareTracks grows only by successful tracks. If playlist A yields 3 tracks and
                // B yields 2, A gets indexes 0 to 2 and B gets 3 to 4. A playlist whose files all
                // fail or are apps gets an empty list.
                int first = _prepareTracks.Count;
                CommonPrepareImportMethod(ToModels(playlist.Value));
                _preparePlaylists[playlist.Key] = _prepareTracks.Skip(first).ToList();
            }
            // Set only after all playlists are done, because CommonPrepareMehtod set it to false
            // at the start.
            PreparePlaylist = true;
            UnReleasePrepareData();
            if (PrepareCompleteEvent != null)
            {
                PrepareCompleteEvent();
            }
        }

        /// <summary>Prepares a file the converter made, with the thumbnail it made as its artwork.</summary>
        public void PrepareConvertSingleFile(string encodedMediaPath, string thumbnailPath, MediaTypeEnum mediaType)
        {
            // Marks where this file's tracks will begin, so only the newly added track is changed
            // below, even when PrepareTracks already holds others.
            int first = _prepareTracks.Count;
            if (MI == null)
            {
                InitMediaInfo();
            }
            // Goes through the same checks as any file, so an unsupported or unreadable file adds
            // nothing and the loop below does nothing.
            PrepareSingleFile(new RecoveryItemModel { FilePath = encodedMediaPath });
            foreach (NewTrack track in _prepareTracks.Skip(first))
            {
                // The caller's media type overrides the kind AnalyCreateTrack found, and the
                // thumbnail is used only when it exists on disk.
                track.IsVideo = mediaType == MediaTypeEnum.Video;
                if (!string.IsNullOrEmpty(thumbnailPath) && File.Exists(thumbnailPath))
                {
                    track.ArtworkFile = thumbnailPath;
                }
            }
        }

        private static List<RecoveryItemModel> ToModels(IEnumerable<string> files)
        {
            // Only FilePath is set, so PrepareSingleFile takes the title and extension from the
            // path.
            return (files ?? new string[0]).Select(f => new RecoveryItemModel { FilePath = f }).ToList();
        }

        /// <summary>
        /// Does not reset any state, so callers decide whether tracks build up. The skip check and
        /// pause happen before each file, not during one.
        /// </summary>
        public void CommonPrepareImportMethod(List<RecoveryItemModel> fileArray)
        {
            if (fileArray != null && fileArray.Count > 0)
            {
                foreach (RecoveryItemModel model in fileArray)
                {
                    if (IsSkip)
                    {
                        return;
                    }
                    CheckSuspendThread();
                    PrepareSingleFile(model);
                }
            }
        }

        private void PrepareSingleFile(RecoveryItemModel model)
        {
            // Null entries are skipped without any event.
            if (model == null)
            {
                return;
            }

            string filePath = model.FilePath;

            string fileTitle = "";
            // A title given by the model takes precedence over the file name.
            if (string.IsNullOrEmpty(model.FileTitle))
            {
                fileTitle = Tools.TryGetFileNameWithoutExtension(filePath);
            }
            else
            {
                fileTitle = model.FileTitle;
            }

            string extension = "";
            // A format given by the model takes precedence over the path's extension.
            if (string.IsNullOrEmpty(model.FileFormat))
            {
                extension = Tools.TryGetExtension(filePath);
                if (string.IsNullOrEmpty(extension))
                {
                    // With no extension on the path, the title is passed through the same helper
                    // once more.
                    fileTitle = Tools.TryGetFileNameWithoutExtension(fileTitle);
                }
            }
            else
            {
                extension = model.FileFormat;
            }

            NewTrack newTrack = null;

            //Media file prepare to import.
            this.NoticeMessage(fileTitle);

            //20130617简单修复发生异常问题
            //Get the meida file type.
            ImportType supportType;

            string fileFormat = "";     //Filter format

            // With no extension at all, the file content decides the type; a missing file is
            // dropped without any event.
            if (string.IsNullOrEmpty(extension))
            {
                if (File.Exists(filePath))
                {
                    if (MI == null)
                    {
                        this.InitMediaInfo();
                    }
                    // Opened here only to read the format, and closed again below before any track
                    // is built.
                    MI.Open(filePath);
                    string format = MI.Get(StreamKind.General, 0, "Format");
                    if (!string.IsNullOrEmpty(format))
                    {
                        extension = Helpers.GetFileExtension(format);
                    }
                    // If the format name has no mapped extension, the detected kind picks a
                    // default: audio becomes mp3, video mp4 and image jpeg.
                    if (string.IsNullOrEmpty(extension))
                    {
                        if (MI.MediaKind == MediaTypes.Audio)
                        {
                            extension = "mp3";
                        }
                        else if (MI.MediaKind == MediaTypes.Video)
                        {
                            extension = "mp4";
                        }
                        else if (MI.MediaKind == MediaTypes.Image)
                        {
                            extension = "jpeg";
                        }
                    }
                    if (MI != null)
                    {
                        MI.Close();
                    }
                    // Still no extension: a placeholder track carrying only the title is reported
                    // as NotSupport, and nothing is added to PrepareTracks.
                    if (string.IsNullOrEmpty(extension))
                    {
                        newTrack = new NewTrack();
                        newTrack.Title = fileTitle;
                        newTrack.FileName = fileTitle;
                        newTrack.Extension = extension;

                        if (TrackPrepareCompleteEvent != null)
                        {
                            TrackPrepareCompleteEvent(newTrack, StateType.NotSupport);
                        }
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // Classification comes before the support check, so an app package never needs to be
            // in the category's support list.
            supportType = this.CheckImportFileType(extension);
            // Apps bypass the support list and TrackPrepareCompleteEvent and are only collected
            // for installation.
            if (supportType == ImportType.App)
            {
                _transApps.Add(new AppModel { AppName = fileTitle, AppPath = filePath });
                return;
            }

           
            // Returns the lower-cased extension when supported, else "". An unsupported file is
            // dropped without any event.
            fileFormat = this.CheckIsSupportImportFile(extension);

            if (!string.IsNullOrEmpty(fileFormat))
            {
                // The album choice follows PhotoOperateInfo's flags in order: folder albums, then
                // a default album, then the album it names.
                if (supportType == ImportType.Photo)
                {
                    //Photo
                    PhotoOperateInfo photoInfo = PhotoOperateInfo.getInstence();

                    if (photoInfo.IsCreateAlbums)
                    {
                        // The name of the file's parent folder becomes the album. For example, a
                        // photo at C:\Pics\Trip\a.jpg goes to album "Trip".
                        string albumName = Path.GetDirectoryName(filePath);

                        albumName = Path.GetFileName(albumName);

                        newTrack = CreatePhotoTrack(filePath, albumName, -1000);
                    }
                    else if (photoInfo.IsAddToDefAlbum)
                    {
                        // Each photo gets a name built from the current local time at the moment
                        // it is prepared.
                        string albumName = "From PhoneRescue (" + DateTime.Now.ToString("yyyyMMddHHMMss") + ")";
                        newTrack = CreatePhotoTrack(filePath,albumName,photoInfo.DefAddAlbumKey);
                    }
                    else
                    {
                        newTrack = CreatePhotoTrack(filePath,photoInfo.AlbumName,photoInfo.AlbumKey);
                    }
                    
                }
                else if (supportType == ImportType.Media)
                {
                    // Gets the lower-cased extension, while the track's Extension below is set to
                    // the value as found.
                    newTrack = CreateMediaTrack(model, fileFormat);
                }

                // A Book-type extension that passes the support check reaches neither branch
                // above, so no track is made for it.
                if (newTrack != null)
                {
                    // Overwrites the names set during analysis, so the model's title or the file's
                    // base name becomes FileName.
                    newTrack.FileName = fileTitle;
                    newTrack.Extension = extension;
                    if (TrackPrepareCompleteEvent != null)
                    {
                        // The event fires before the add, so a handler sees the track before it is
                        // in PrepareTracks.
                        TrackPrepareCompleteEvent(newTrack,StateType.Success);
                    }
                    PrepareTracks.Add(newTrack);
                }
            }
        }

        /// <summary>
        /// check filePath whether need convert
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool CheckIsConvertFile(string extension)
        {
            bool isConvert = false;
            string fileExt = "";

            fileExt = extension.ToLower();

            if (!string.IsNullOrEmpty(fileExt))
            {
                if (this._convertExt != null)
                {
                    List<string> extList = this._convertExt.Where(e => { return e.Replace('*', ' ').Trim() == fileExt; }).ToList();
                    isConvert = extList.Count > 0;
                }
            }
            return isConvert;
        }

        /// <summary>
        /// Lower-cases the extension and looks for any support entry that contains it after '*' is
        /// removed. Being a substring test, it also matches when the extension is only part of an
        /// entry.
        /// </summary>
        private string CheckIsSupportImportFile(string extension)
        {
            string fileExt = "";

            bool isContains = false;

            fileExt = extension.ToLower();

            if (!string.IsNullOrEmpty(fileExt))
            {
                if (this._supportExt != null)
                {
                    try
                    {
                        // Any exception while matching counts as no match.
                        List<string> extList = this._supportExt.Where(e => { return e.Replace('*', ' ').Trim().Contains(fileExt); }).ToList();
                        isContains = extList.Count > 0;
                    }
                    catch
                    {
                        isContains = false;
                    }
                }
            }

            if (isContains)
            {
                return fileExt;
            }
            else
            {
                // For Category_iBooks, a miss switches the category to Category_Audiobook, reloads
                // the lists and tries once more. After the switch the category is no longer
                // iBooks, so the recursion stops there, and later files use the audiobook list.
                if (_nodes == Nodes.Category_iBooks)
                {
                    _nodes = Nodes.Category_Audiobook;
                    InitSupportData();
                    return CheckIsSupportImportFile(extension);
                }
                return "";
            }
        }

        /// <summary>
        ///  check filePath  extension type
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private ImportType CheckImportFileType(string extension)
        {
            // Lower-cases the extension and removes dots before matching. For example ".JPG"
            // becomes "jpg" and is a Photo, while an empty or unknown extension counts as Media.
            ImportType fileType = ImportType.Media;

            string f_ext = "";

            if (!string.IsNullOrEmpty(extension))
            {
                f_ext = extension.ToLower();
                f_ext = f_ext.Replace(".", "");

                switch (f_ext)
                {
                    case "pdf":
                        fileType = ImportType.Book;
                        break;
                    case "epub":
                        fileType = ImportType.Book;
                        break;
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        fileType = ImportType.Photo;
                        break;
                    case "ipa":
                        fileType = ImportType.App;
                        break;
                    case "pxl":
                        fileType = ImportType.App;
                        break;
                    default:
                        fileType = ImportType.Media;
                        break;
                }
            }

            return fileType;
        }

        /// <summary>
        /// 创建MediaTrack
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private NewTrack CreateMediaTrack(RecoveryItemModel model, string extension)
        {
            // Analysis runs with ratings off and isAnalyConvert off, so embedded cover data is
            // used and a missing video frame is made with ffmpeg.
            if (model == null)
            {
                return null;
            }

            NewTrack newTrack = null;

            try
            {
                newTrack = this.AnalyCreateTrack(model, false, extension, false);

                // Audiobook albums are made unique against the tracks prepared so far with one
                // counter for the whole run. Three files in album "Story" become "Story", "Story
                // (1)" and "Story (2)", and a later repeat of album "X" becomes "X (3)".
                if (newTrack != null && newTrack.DBMediaType == MediaType.Audiobook)
                {
                    NewTrack sameAlbumTrack = this.PrepareTracks.Find(p =>
                    {
                        return p.DBMediaType == MediaType.Audiobook && p.Album == newTrack.Album;
                    });
                    if (sameAlbumTrack != null)
                    {
                        _audioBookNum++;
                        newTrack.Album = newTrack.Album + " (" + _audioBookNum + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during analysis, such as a size tag that is not a number, turns
                // the file into a silent drop with a log entry.
                newTrack = null;
                LogMessager.WriteInfo("Analy File Tag Exception:" + ex.Message + "\r\n  StackTrace:" + ex.StackTrace);
            }

            return newTrack;
        }

        /// <summary>
        /// 创建PhotoTrack
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="fileType"></param>
        /// <param name="path"></param>
        /// <param name="fileName"></param>
        private NewTrack CreatePhotoTrack(string filePath, string albumName, int albumKey)
        {
            // Returns null when the file is missing or the media object cannot open it. In all
            // other cases it builds a Photo track whose CreateTime comes from EXIF or, failing
            // that, from the file's last write time.
            NewTrack newTrack = null;

            if (File.Exists(filePath))
            {
                if (MI == null)
                {
                    InitMediaInfo();
                }
                int isOpen = MI.Open(filePath);
                // A negative result from Open means the file could not be read, and no track is
                // made.
                if (isOpen < 0)
                {
                    return null;
                }

                FileInfo info = new FileInfo(filePath);

                string title = Tools.TryGetFileNameWithoutExtension(filePath);

                newTrack = new NewTrack();

                newTrack.fileSize = info.Length;
                newTrack.AlbumKey = albumKey;
                newTrack.Album = albumName;
                newTrack.Title = title;

                newTrack.IsVideo = false;
                newTrack.FilePath = filePath;

                //需要对photo抓取Exif中的拍摄时间
                PropertyItem[] parr = this.GetExifProperties(filePath);
                // Null means the image could not be loaded, so the file's last write time is used.
                if (parr != null)
                {
                    string takePicTimeString = GetTakePicDateTime(parr);
                    if (!string.IsNullOrEmpty(takePicTimeString)
                        && takePicTimeString != "N/A")
                    {
                        // The value may end in NUL bytes. For example "2013:06:17 10:20:30\0"
                        // becomes "2013/06/17 10:20:30" after the colons of the date part are
                        // replaced, and is then parsed.
                        takePicTimeString = takePicTimeString.Replace("\0", "");
                        string[] shootTime = takePicTimeString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        if (shootTime != null && shootTime.Length > 1)
                        {
                            StringBuilder sb = new StringBuilder();
                            try
                            {
                                sb.Append(shootTime[0].Replace(":", "/"));
                                sb.Append(" ");
                                sb.Append(shootTime[1]);
                                // Convert.ToDateTime parses with the current culture; any parse
                                // failure falls back to the last write time and logs the text.
                                DateTime shootDateTime = Convert.ToDateTime(sb.ToString());
                                newTrack.CreateTime = shootDateTime;
                            }
                            catch (Exception ex)
                            {
                                newTrack.CreateTime = info.LastWriteTime;
                                LogMessager.WriteInfo("Get photo shoot time exception:" + ex.Message + "\r\n" +
                                    " ShootTimeString:" + sb.ToString());
                            }
                        }
                        else
                        {
                            newTrack.CreateTime = info.LastWriteTime;
                        }
                    }
                    else
                    {
                        newTrack.CreateTime = info.LastWriteTime;
                    }
                }
                else
                {
                    //当无法获取时取修改时间
                    newTrack.CreateTime = info.LastWriteTime;
                }
                
                // Set after the date handling so that every photo track gets the Photo type
                // whichever branch ran.
                newTrack.DBMediaType = MediaType.Photo;
                if (MI != null)
                {
                    MI.Close();
                }
            }

            return newTrack;
        }

        /// <summary>
        /// Loads the image from a read-only stream, with embedded colour management on and
        /// image-data checking off, only to copy its property items. Any failure is logged and
        /// gives null.
        /// </summary>
        public PropertyItem[] GetExifProperties(string filePath)
        {
            PropertyItem[] propertyItes = null;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    System.Drawing.Image originImg = System.Drawing.Image.FromStream(fs, true, false);
                    propertyItes = originImg.PropertyItems;
                    fs.Close();
                    originImg.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get exif properties exception:" + ex.Message);
            }
            return propertyItes;
        }

        //图片拍摄时间属性
        //306	
        private string GetTakePicDateTime(PropertyItem[] parr)
        {
            // "N/A" is the value for both "not found" and "failed", and the caller treats both as
            // missing.
            string shootTimeString = "N/A";
            try
            {
                Encoding ascii = Encoding.ASCII;

                foreach (PropertyItem propertyItem in parr)
                {
                    // Only the first item with this Id is used; its bytes are read as ASCII.
                    if (propertyItem.Id == 306)
                    {
                        shootTimeString = ascii.GetString(propertyItem.Value);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                shootTimeString = "N/A";
                LogMessager.WriteInfo("Get take pic date exception:" + ex.Message);
            }
            return shootTimeString;
        }

        /// <summary>
        /// 手动检测检测字符串是不是数字
        /// </summary>
        /// <param name="recordedData"></param>
        /// <returns></returns>
        private bool CheckStringIsNumber(string recordedData)
        {
            bool isNumb = true;
            int length = recordedData.Length;
            for (int i = 0; i < length; i++)
            {
                if (!char.IsNumber(recordedData[i]))
                {
                    isNumb = false;
                }
            }
            return isNumb;
        }

        /// <summary>
        /// 解析生成NewTrack
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public NewTrack AnalyCreateTrack(RecoveryItemModel model,bool containRatingAndPlayCount, string extension,bool isAnalyConvert)
        {
            // Reads one media file into a NewTrack while MI holds it open. Every property read
            // must happen before the Close near the end. Videos lacking size or aspect data are
            // rejected with null, as are files that cannot be opened.
            if (model == null)
            {
                return null;
            }

            // Lets this public method be called outside a run, when no media object exists yet.
            if (MI == null)
            {
                InitMediaInfo();
            }

            string filepath = model.FilePath;

            NewTrack newTrack = new NewTrack();

            newTrack.Extension = extension;

            int isOpen = MI.Open(filepath);
            // The new track is dropped here and null is returned.
            if (isOpen < 0)
            {
                return null;
            }

            //确认Media kind
            MediaTypeEnum mediaKind = MediaTypeEnum.Audio;
            // Audio is the default, so any kind other than Video, or General with a video
            // extension, is treated as audio.
            if (MI.MediaKind == MediaTypes.Audio)
            {
                mediaKind = MediaTypeEnum.Audio;
            }
            else if (MI.MediaKind == MediaTypes.Video)
            {
                mediaKind = MediaTypeEnum.Video;
            }
            else if (MI.MediaKind == MediaTypes.General)
            {
                // A General-kind file is judged by its path's extension through IsVideoFile.
                newTrack.IsVideo = IsVideoFile(filepath);
                if (newTrack.IsVideo.Value == true)
                {
                    mediaKind = MediaTypeEnum.Video;
                }
            }

            if (mediaKind == MediaTypeEnum.Video)
            {
                newTrack.IsVideo = true;
            }
            else
            {
                newTrack.IsVideo = false;
            }

            //--20130612 对所有的视频进行screen操作
            if (mediaKind == MediaTypeEnum.Video)
            {
                // Every video must report a width, a height, and both pixel and display aspect
                // ratios, or it is skipped.
                bool isSkip = false;
                try
                {
                    string width = this.MediaGetProperty(StreamKind.Video, "Width");
                    // A missing value becomes 0, which causes the skip below; a value that is not
                    // a number throws and goes to the catch.
                    int width_ = Convert.ToInt32(string.IsNullOrEmpty(width) ? "0" : width);
                    string height = this.MediaGetProperty(StreamKind.Video, "Height");
                    int height_ = Convert.ToInt32(string.IsNullOrEmpty(height) ? "0" : height);
                    string par = "";
                    string dar = "";
                    string pixelAspect = this.MediaGetProperty(StreamKind.Video, "PixelAspectRatio");
                    if (!string.IsNullOrEmpty(pixelAspect))
                    {
                        // The raw ratio becomes "value:1", for example "1.778" becomes "1.778:1".
                        // Only whether the result is empty matters below.
                        par = string.Format("{0}:{1}", pixelAspect, 1);
                    }
                    else
                    {
                        par = "";
                    }
                    string displayAspect = this.MediaGetProperty(StreamKind.Video, "DisplayAspectRatio");
                    if (!string.IsNullOrEmpty(displayAspect))
                    {
                        dar = string.Format("{0}:{1}", displayAspect, 1);
                    }
                    else
                    {
                        dar = "";
                    }

                    //如果是家庭视频则判断是否有购买信息
                    if (this._supportHomeVideo)
                    {
                        // On a home video node, a file lacking either the store account or the
                        // catalog ID tag is marked HomeVideo here.
                        if (this._nodes == Nodes.Category_HomeVideo)
                        {
                            string appleId = this.MediaGetProperty(StreamKind.General, "AppleStoreAccount");
                            string appleAccount = (!string.IsNullOrEmpty(appleId)) ? Helpers.CheckEncode(appleId) : "";
                            string accountIDString = MediaGetProperty(StreamKind.General, "AppleStoreCatalogID");
                            string account = (!string.IsNullOrEmpty(accountIDString)) ? Helpers.CheckEncode(accountIDString) : "";
                            if (string.IsNullOrEmpty(appleAccount) || string.IsNullOrEmpty(account))
                            {
                                newTrack.DBMediaType = MediaType.HomeVideo;
                            }
                        }
                    }
                    // For example, 1280x720 with a display ratio but no pixel ratio is skipped.
                    if (width_ == 0 || height_ == 0 || string.IsNullOrEmpty(dar) || string.IsNullOrEmpty(par))
                    {
                        LogMessager.WriteInfo("File Bitrate or SampleRate not found. Skip!");
                        isSkip = true;
                    }
                }
                catch (Exception ex)
                {
                    // An exception during the checks keeps the video rather than skipping it.
                    isSkip = false;
                    LogMessager.WriteInfo("Analyse video file Exception:" + ex.Message + "\r\n StackTrace:" + ex.StackTrace);
                }

                if (isSkip)
                {
                    newTrack = null;
                    MI.Close();
                    return null;
                }
            }

            //获取FileSize
            string s_fileSize = this.MediaGetProperty(StreamKind.General, "FileSize");
            // long.Parse throws on a value that is not a number, and CreateMediaTrack then drops
            // the file.
            newTrack.fileSize = !string.IsNullOrEmpty(s_fileSize) ? long.Parse(s_fileSize) : 0;

            newTrack.FilePath = filepath;

            //获取Bitrate 考虑Int OverFolw
            string s_bitrate = this.MediaGetProperty(StreamKind.Audio, "BitRate");
            // The tag value is divided by 1000 after conversion, so "128000" becomes 128. A value
            // that cannot be read becomes 0.
            newTrack.Bitrate = this.ConvertToUInt32(!string.IsNullOrEmpty(s_bitrate) ? s_bitrate : "0") / 1000;

            //获取trackNumber
            string s_trackNumber = this.MediaGetProperty(StreamKind.General, "Track/Position");
            newTrack.TrackNumber = this.ConvertToUInt32(!string.IsNullOrEmpty(s_trackNumber) ? s_trackNumber : "0");

            //音频需要获取DiscCount
            string s_discCount = this.MediaGetProperty(StreamKind.General, "Part/Position_Total");
            newTrack.TotalDiscCount = this.ConvertToUInt32(!string.IsNullOrEmpty(s_discCount) ? s_discCount : "0");


            //获取TrackCount
            string s_trackCount = this.MediaGetProperty(StreamKind.General, "Track/Position_Total");
            newTrack.AlbumTrackCount = this.ConvertToUInt32(!string.IsNullOrEmpty(s_trackCount) ? s_trackCount : "0");

            //获取文件名称
            string title = "";
            if (string.IsNullOrEmpty(model.FileTitle))
            {
                // When the model has no title, the tag title is used; with an empty tag the
                // filename fallback below fires.
                title = this.MediaGetProperty(StreamKind.General, "Title");
            }
            else
            {
                title = model.FileTitle;
            }

            // The chosen title goes through Helpers.CheckEncode; if the result is empty, the
            // file's base name is used.
            newTrack.Title = (!string.IsNullOrEmpty(title)) ? Helpers.CheckEncode(title) : "";
            if (string.IsNullOrEmpty(newTrack.Title))
            {
                newTrack.Title = Tools.TryGetFileNameWithoutExtension(filepath);
            }

            //20130612 改进Voice Memos的 判断方式
            bool isVM = false;
            // Only files whose extension contains "m4a" and that are prepared for all media or
            // voice memos are checked for being recordings.
            if (extension.Contains("m4a"))
            {
                if (this._nodes == Nodes.Category_AllMedia || this._nodes == Nodes.Category_VoiceMemos)
                {
                    isVM = this.CheckMediaM4aIsRecording(filepath);
                }
            }

            string length = this.MediaGetProperty(StreamKind.General, "Duration");
            newTrack.Length = this.ConvertToUInt32(!string.IsNullOrEmpty(length) ? length : "0");


            string composer = this.MediaGetProperty(StreamKind.General, "Composer");
            newTrack.Composer = (!string.IsNullOrEmpty(composer)) ? Helpers.CheckEncode(composer) : "";

            string comments = this.MediaGetProperty(StreamKind.General, "Comment");
            newTrack.Comments = (!string.IsNullOrEmpty(comments)) ? Helpers.CheckEncode(comments) : "";

            // Ordinary media get tag values with placeholders for an empty album, artist or genre;
            // voice memos get fixed values instead.
            if (!isVM)
            {
                //音频特有属性
                newTrack.Album = this.MediaGetProperty(StreamKind.General, "Album");
                if (string.IsNullOrEmpty(newTrack.Album))
                {
                    newTrack.Album = "Unknown Album";
                }
                //获取artist
                newTrack.Artist = this.MediaGetProperty(StreamKind.General, "Performer");
                if (string.IsNullOrEmpty(newTrack.Artist))
                {
                    newTrack.Artist = "Unknown Artist";
                }
                //获取Genre
                newTrack.Genre = this.MediaGetProperty(StreamKind.General, "Genre");
                if (string.IsNullOrEmpty(newTrack.Genre))
                {
                    newTrack.Genre = "Unknown Genre";
                }
                //获取AlbumArtist
                string albumArtist = this.MediaGetProperty(StreamKind.General, "Album/Performer");
                newTrack.AlbumArtist = (!string.IsNullOrEmpty(albumArtist)) ? Helpers.CheckEncode(albumArtist) : "";
                // Artist has its placeholder by now, so an empty album artist takes the artist.
                // Next, GetMediaType sets DBMediaType and the artwork is read while MI is still
                // open; the artwork step needs that type to choose the video path.
                if (string.IsNullOrEmpty(newTrack.AlbumArtist))
                {
                    if (!string.IsNullOrEmpty(newTrack.Artist))
                    {
                        newTrack.AlbumArtist = newTrack.Artist;
                    }
                    else
                    {
                        newTrack.AlbumArtist = "Unknown AlbumArtist";
                    }
                }

                //获取MediaType
                this.GetMediaType(newTrack);

                //从被分析的文件中抓取ArtWork
                this.GetMediaArtWork(newTrack, MI, filepath, isAnalyConvert);
            }
            else
            {
                // Voice memos use their title as the album, are never video, and get no artwork.
                newTrack.Album = string.IsNullOrEmpty(newTrack.Title) ? "Voice Memos" : newTrack.Title; ;
                newTrack.Artist = "Voice Memos";
                newTrack.Genre = "Voice Memos";
                newTrack.AlbumArtist = "Voice Memos";
                newTrack.IsVideo = false;
                newTrack.DBMediaType = MediaType.VoiceMemo;
            }

            //获取DiscNumber
            string s_discNumber = this.MediaGetProperty(StreamKind.General, "Part/Position");
            newTrack.DiscNumber = this.ConvertToUInt32(!string.IsNullOrEmpty(s_discNumber) ? s_discNumber : "0");

            //获取SampleRate
            string s_sampleRate = this.MediaGetProperty(StreamKind.Audio, "SamplingRate");
            // ConvertToInt32 handles multi-value text. For example, "44100 / 48000" fails to
            // convert directly and gives 48000 through CheckSpecialText.
            newTrack.SampleRate = this.ConvertToInt32(!string.IsNullOrEmpty(s_sampleRate) ? s_sampleRate : "0");

            // All MI reads are above this line. The rating comes from the path alone, and play
            // data starts at zero.
            MI.Close();

            newTrack.Rating = GetAudioRating(filepath);
            newTrack.PlayCount = 0;
            newTrack.LastPlayedInt = 0;

            return newTrack;
        }

        /// <summary>
        /// 获取MediaInfo信息
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="streamKind"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private string MediaGetProperty(StreamKind streamKind, string propertyName)
        {
            // Reads the first stream of the given kind. A read that throws, such as when no media
            // object exists, is logged and gives "".
            string propertyValue = "";
            try
            {
                propertyValue = MI.Get(streamKind, 0, propertyName);
            }
            catch (Exception ex)
            {
                propertyValue = "";
                LogMessager.WriteInfo("Media get " + propertyName + " value exception:" + ex.Message);
            }
            return propertyValue;
        }

        /// <summary>
        /// 获取播放的Rating
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private int GetAudioRating(string filePath)
        {
            //20130530 经过这一点时间的测试，发现rating每次都为0，故直接返回.
            if (VerifySystemIsXp())
            {
                return 0;
            }

            string rating = "";

            if (string.IsNullOrEmpty(rating))
            {
                return 0;
            }

            string tempString = "";

	        for (int i = 0; i < rating.Length; i++)
	        {
                if (!char.IsNumber(rating[i]))
                {
                    break;
                }

                tempString += rating[i];
            }

            if (!string.IsNullOrEmpty(tempString))
            {
                return Convert.ToInt32(tempString);
            }

            return 0;
        }


        /// <summary>
        /// 获取Audio 类型的 MediaType
        /// </summary>
        /// <param name="newTrack"></param>
        /// <param name="isVideo"></param>
        private void GetMediaType(NewTrack newTrack)
        {
            // Media type follows the current category, which may have been switched to
            // Category_Audiobook during the run.
            Nodes nodeType = this._nodes;

            CheckMediaType(newTrack, nodeType);
        }

        private bool CheckMediaM4aIsRecording(string path)
        {
            // Decides from the last 116 bytes of the file; any read failure means false.
            bool isM4a = false;

            string findText = "";
            try
            {
                // Opening for ReadWrite means a file that cannot be opened for writing throws here
                // and counts as not a recording.
                FileStream fs = System.IO.File.Open(path, FileMode.Open, FileAccess.ReadWrite);
                // A file shorter than 116 bytes makes the seek position negative; the exception is
                // caught and the result is false.
                fs.Seek(fs.Length - 116, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(fs);
                byte[] findBytes = br.ReadBytes(116);
                br.Close();
                fs.Close();
                findText = Encoding.UTF8.GetString(findBytes);
            }
            catch
            {
                findText = "";
            }

            if (!string.IsNullOrEmpty(findText))
            {
                // The bytes are decoded as UTF-8 and lower-cased. Either the "voicememo" text or
                // the fixed ending marks a recording.
                findText = findText.ToLower();
                if (findText.Contains("voicememo"))
                {
                    isM4a = true;
                }
                else if (findText.EndsWith("00000000 00000000"))
                {
                    isM4a = true;
                }
                else
                {
                    isM4a = false;
                }
            }

            return isM4a;
        }

        private bool IsVideoFile(string FilePath)
        {
            // The suffix test ignores case, so "clip.MP4" is a video while "clip.mkv" is not.
            if (FilePath.EndsWith(".m4v", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (FilePath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (FilePath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (FilePath.EndsWith(".wmv", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        private void CheckMediaType(NewTrack newTrack, Nodes nodeType)
        {
            // Most categories fix the type outright. Podcasts and iTunesU split on IsVideo, which
            // AnalyCreateTrack always sets before this runs.
            switch (nodeType)
            {
                case Nodes.Category_Movies:
                    newTrack.DBMediaType = MediaType.Video;
                    break;
                case Nodes.Category_HomeVideo:
                    newTrack.DBMediaType = MediaType.HomeVideo;
                    break;
                case Nodes.Category_Music:
                    newTrack.DBMediaType = MediaType.Audio;
                    break;
                case Nodes.Category_MusicVideo:
                    newTrack.DBMediaType = MediaType.MusicVideo;
                    break;
                case Nodes.Category_PodCasts:
                    if (newTrack.IsVideo.Value)
                    {
                        newTrack.DBMediaType = MediaType.VideoPodcast;
                    }
                    else
                    {
                        newTrack.DBMediaType = MediaType.Podcast;
                    }
                    break;
                case Nodes.Category_Ringtone:
                    newTrack.DBMediaType = MediaType.Ringtone;
                    break;
                case Nodes.Category_TVShow:
                    newTrack.DBMediaType = MediaType.TVShow;
                    break;
                case Nodes.Category_VoiceMemos:
                    newTrack.DBMediaType = MediaType.VoiceMemo;
                    break;
                case Nodes.Category_Audiobook:
                    newTrack.DBMediaType = MediaType.Audiobook;
                    break;
                case Nodes.Category_iTunesU:
                    if (newTrack.IsVideo.Value)
                    {
                        newTrack.DBMediaType = MediaType.iTunesUVideo;
                    }
                    else
                    {
                        newTrack.DBMediaType = MediaType.iTunesU;
                    }
                    break;
                case Nodes.Category_AllMedia:
                    CheckMediaType(newTrack);
                    break;
                // These categories leave DBMediaType as it was.
                case Nodes.Category_FileSystem:
                    break;
                case Nodes.Category_Applications:
                    break;
                case Nodes.Category_iTunesLib:
                    break;
                default:
                    CheckMediaType(newTrack);
                    break;
            }
        }

        private void CheckMediaType(NewTrack newTrack)
        {
            // The type comes from IsVideo first; the path suffixes below then override it.
            if (newTrack.IsVideo.Value == true)
            {
                newTrack.DBMediaType = MediaType.Video;
            }
            else
            {
                newTrack.DBMediaType = MediaType.Audio;                  
            }

            // For example "book.M4B" becomes Audiobook and "tone.m4r" becomes Ringtone, whatever
            // IsVideo said.
            if (newTrack.FilePath.EndsWith(".m4b", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = MediaType.Audiobook;
            }
            else if (newTrack.FilePath.EndsWith(".m4r", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = MediaType.Ringtone;
            }               
        }

        /// <summary>
        ///  获取封面
        /// </summary>
        /// <param name="newTrack"></param>
        /// <param name="MI"></param>
        /// 
        private void GetMediaArtWork(NewTrack newTrack, MediaTypeDll MI, string filePath, bool isAnalyConvert)
        {
            // Embedded cover data is used only when not analysing for conversion. Otherwise, or
            // when there is no cover, video types get artwork from ConvertArtwork or from an
            // ffmpeg frame.
            string coverData = MI.Get(StreamKind.General, 0, "Cover_Data");
            if (!string.IsNullOrEmpty(coverData) && !isAnalyConvert)
            {
                byte[] buffer = null;
                try
                {
                    // " / " after the first character means several covers are packed together;
                    // ReadMoreArtwork decodes the first non-empty one.
                    if (coverData.IndexOf(" / ") > 0)
                    {
                        buffer = ReadMoreArtwork(coverData);
                    }
                    else
                    {
                        buffer= Convert.FromBase64String(coverData);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read Media Artwork Exception:" + ex.Message);
                    // When a single cover is not valid Base64, the split decoder is tried as a
                    // second attempt; a null or empty result leaves AlbumArtData unchanged.
                    buffer = ReadMoreArtwork(coverData);
                }
                if (buffer != null && buffer.Length != 0)
                {
                    newTrack.AlbumArtData = buffer;
                }
            }
            else
            {
                // Only these five types get a generated image; VideoPodcast and TVShow tracks
                // without a cover stay without artwork.
                if (newTrack.DBMediaType == MediaType.Video || newTrack.DBMediaType == MediaType.HomeVideo ||
                    newTrack.DBMediaType == MediaType.MusicVideo || newTrack.DBMediaType == MediaType.iTunesU ||
                    newTrack.DBMediaType == MediaType.iTunesUVideo)
                {
                    try
                    {
                        if (isAnalyConvert)
                        {
                            // A track that already has artwork keeps it; the lookup uses the exact
                            // file path as the key.
                            if (newTrack.AlbumArtData == null && this.ConvertArtwork.Count > 0 && this.ConvertArtwork.ContainsKey(filePath))
                            {
                                Bitmap artwork = this.ReadLocalArtworkDate(this.ConvertArtwork[filePath]);
                                if (artwork != null)
                                {
                                    this.CreateTrackArtworkData(artwork,newTrack);
                                }
                            }
                        }
                        else
                        {
                            GetVideoItemThumbnail(newTrack);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Read video artwork exception:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the bitmap as PNG into AlbumArtData, first shrinking it into a box when it is too
        /// large. Home videos and music videos fit 640 wide by 480 high, and Video fits 600 wide by
        /// 1024 high. For example, a 1280x720 music video frame becomes a 640x360 image centred on
        /// a 640x480 canvas.
        /// </summary>
        private void CreateTrackArtworkData(Bitmap bitmap,NewTrack newTrack)
        {
            if (bitmap != null)
            {
                if (newTrack.DBMediaType == MediaType.HomeVideo || newTrack.DBMediaType == MediaType.MusicVideo)
                {
                    // The test compares height with 480 and width with 640; GetThumbnail takes its
                    // height argument first.
                    if (bitmap.Height > 480 || bitmap.Width > 640)
                    {
                        Bitmap tempMap = this.GetThumbnail(bitmap, 480, 640);
                        if (tempMap != null)
                        {
                            using (MemoryStream memory = new MemoryStream())
                            {
                                tempMap.Save(memory, ImageFormat.Png);
                                newTrack.AlbumArtData = memory.GetBuffer();
                            }
                        }
                    }
                    else
                    {
                        using (MemoryStream memory = new MemoryStream())
                        {
                            bitmap.Save(memory, ImageFormat.Png);
                            newTrack.AlbumArtData = memory.GetBuffer();
                        }
                    }
                }
                else if (newTrack.DBMediaType == MediaType.Video)
                {
                    // A frame wider than 600 or taller than 1024 is shrunk; otherwise it is saved
                    // as it is.
                    if (bitmap.Width > 600 || bitmap.Height > 1024)
                    {
                        Bitmap tempMap = this.GetThumbnail(bitmap, 1024, 600);
                        if (tempMap != null)
                        {
                            using (MemoryStream memory = new MemoryStream())
                            {
                                tempMap.Save(memory, ImageFormat.Png);
                                newTrack.AlbumArtData = memory.GetBuffer();
                            }
                        }
                    }
                    else
                    {
                        using (MemoryStream memory = new MemoryStream())
                        {
                            bitmap.Save(memory, ImageFormat.Png);
                            newTrack.AlbumArtData = memory.GetBuffer();
                        }
                    }
                }
                else
                {
                    // Every other type keeps the bitmap's size.
                    using (MemoryStream memory = new MemoryStream())
                    {
                        bitmap.Save(memory, ImageFormat.Png);
                        newTrack.AlbumArtData = memory.GetBuffer();
                    }
                }
            }
        }

        /// <summary>
        /// MediaInfo 组合方式读取Artwork
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte[] ReadMoreArtwork(string data)
        {
            // Splits on " / " and decodes the first non-empty piece. A decoding error gives null
            // rather than trying the next piece.
            byte[] buffer = null;
            string[] artArray = null;
            try
            {
                artArray = data.Split(new string[] { 
                " / " },StringSplitOptions.RemoveEmptyEntries);
                if (artArray != null && artArray.Length != 0)
                {
                    for (int i = 0; i < artArray.Length; i++)
                    {
                        string tempData = artArray[i];
                        if (!string.IsNullOrEmpty(tempData))
                        {
                            // The loop stops after the first non-empty piece, so later covers are
                            // never read.
                            buffer = Convert.FromBase64String(tempData);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read Media Artwork Two Exception:" + ex.Message);
                buffer = null;
            }
            return buffer;
        }

        /// <summary>
        /// Returns null for a missing file, an unreadable image, or an image that does not load as
        /// a Bitmap.
        /// </summary>
        private Bitmap ReadLocalArtworkDate(string filePath)
        {
            Bitmap bitmap = null;
            if (File.Exists(filePath))
            {
                try
                {
                    FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    bitmap = System.Drawing.Image.FromStream(stream) as Bitmap;
                    stream.Close();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read Media Artwork Is Error. Exception:" + ex.Message);
                    bitmap = null;
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Gives the file's raw bytes; GetVideoItemThumbnail uses it when no PNG could be made.
        /// </summary>
        private byte[] ReadFileArtworkDate(string filePath)
        {
            byte[] buffer = null;
            if (File.Exists(filePath))
            {
                try
                {
                    FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    BinaryReader reader = new BinaryReader(stream);
                    buffer = reader.ReadBytes((int)stream.Length);
                    reader.Close();
                    stream.Close();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read Media Artwork Is Error. Exception:" + ex.Message);
                    buffer = null;
                }
            }
            return buffer;
        }


        /// <summary>
        /// Keeps only the part before the first '.'; for example "245.6" gives 245. A negative,
        /// non-numeric or overflowing value such as "4294967296" gives 0.
        /// </summary>
        private UInt32 ConvertToUInt32(string value)
        {
            UInt32 result = 0;
            try
            {
                if (value.Contains("."))
                {
                    string[] parts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Count() > 0)
                    {
                        result = Convert.ToUInt32(parts[0]);
                    }
                    else
                    {
                        result = 0;
                    }
                }
                else
                {
                    result = Convert.ToUInt32(value);
                }
            }
            catch (Exception ex)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// -1 marks a failed conversion, and CheckSpecialText then tries the multi-value form. A
        /// literal "-1" therefore also goes there and, having no '/', gives 0.
        /// </summary>
        private Int32 ConvertToInt32(string value)
        {
            Int32 result = 0;
            try
            {
                result = Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                result = -1;
            }

            if (result == -1)
            {
                result = CheckSpecialText(value);
            }

            return result;
        }

        /// <summary>
        /// Walks the '/' pieces from the last one back to the second and returns the first that
        /// parses. For example "44100 / 48000" gives 48000. Index 0 is never tried, and text
        /// without '/' gives 0.
        /// </summary>
        private Int32 CheckSpecialText(string value)
        {
            Int32 result = 0;
            if (value.Contains("/"))
            {
                string[] sampleRateArray = value.Split(new char[] { '/' });
                if (sampleRateArray != null && sampleRateArray.Length != 0)
                {
                    for (int i = sampleRateArray.Length - 1; i > 0; i--)
                    {
                        string temp = sampleRateArray[i];
                        if (!string.IsNullOrEmpty(temp))
                        {
                            try
                            {
                                result = Convert.ToInt32(temp.Trim());
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// 计算数量
        /// </summary>
        /// <returns></returns>
        public int ComputeTotalCount()
        {
            // Counts only prepared media and photo tracks; TransApps are not included.
            return this.PrepareTracks.Count();
        }

        /// <summary>
        /// 计算总大小
        /// </summary>
        /// <returns></returns>
        public long ComputeTotalSize()
        {
            // Adds up fileSize, which for media comes from the size tag and may be 0 when that tag
            // is missing.
            return (from p in PrepareTracks select p.fileSize).Sum();
        }

        private bool VerifySystemIsXp()
        {
            bool result = false;
            // Windows NT version 5.1 is Windows XP.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
            {
                //Windows XP operating system
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        private void NoticeMessage(string message)
        {
            if (NoticeMessageEvent != null)
            {
                NoticeMessageEvent(message);
            }
        }

        /// <summary>
        /// Empties the collected results and the support list and clears IsSkip. The category,
        /// device, conversion list and playlists keep their values.
        /// </summary>
        public void OnDispose()
        {
            if (this.PrepareTracks != null && this.PrepareTracks.Count > 0)
            {
                this.PrepareTracks.Clear();
            }

            if (this.ConvertTracks != null && this.ConvertTracks.Count > 0)
            {
                this.ConvertTracks.Clear();
            }

            this.ConvertArtwork.Clear();
            this._transApps.Clear();

            _supportExt = null;
            _totalCount = 0;
            _currCount = 0;

            IsSkip = false;

            GC.Collect();
        }

        /// <summary>
        /// Scales the image to fit inside the target size while keeping its aspect ratio, and
        /// centres it on a canvas of exactly that size. For example, 1280x720 into 640 wide by 480
        /// high: 1280*480 &gt; 720*640, so the width is limited, giving 640 by 640*720/1280 = 360,
        /// drawn at y = (480-360)/2 = 60.
        /// </summary>
        public Bitmap GetThumbnail(Bitmap b, int destHeight, int destWidth)
        {
            System.Drawing.Image imgSource = b;
            System.Drawing.Imaging.ImageFormat thisFormat = imgSource.RawFormat;

            int sW = 0, sH = 0;
            //按比例缩放               

            int sWidth = imgSource.Width;
            int sHeight = imgSource.Height;

            // Images that already fit keep their size and are only centred.
            if (sHeight > destHeight || sWidth > destWidth)
            {
                if ((sWidth * destHeight) > (sHeight * destWidth))
                {
                    sW = destWidth;
                    sH = (destWidth * sHeight) / sWidth;
                }
                else
                {
                    sH = destHeight;
                    sW = (sWidth * destHeight) / sHeight;
                }
            }
            else
            {
                sW = sWidth;
                sH = sHeight;
            }

            // The output is always destWidth by destHeight, so a smaller image leaves empty
            // borders.
            Bitmap outBmp = new Bitmap(destWidth, destHeight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(outBmp);
            g.Clear(Color.Transparent);

            //设置画布的描绘质量                
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(imgSource, new Rectangle((destWidth - sW) / 2, (destHeight - sH) / 2, sW, sH), 0, 0, imgSource.Width, imgSource.Height, GraphicsUnit.Pixel);
            g.Dispose();

            //以下代码为保存图片时，设置压缩质量   
            EncoderParameters encoderParams = new EncoderParameters();
            long[] quality = new long[1];
            quality[0] = 100;

            EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            encoderParams.Param[0] = encoderParam;

            // The source bitmap is disposed here, so callers must not use the bitmap they passed
            // in afterwards.
            imgSource.Dispose();
            return outBmp;
        }


        /// <summary>
        /// Grabs one frame with an ffmpeg executable from the application folder into a temp file,
        /// turns it into artwork, and deletes the temp file. Every failure is only logged and
        /// leaves the track without artwork.
        /// </summary>
        private void GetVideoItemThumbnail(NewTrack newTrack)
        {
            string videoUrl = newTrack.FilePath;
            string ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");
            if (!File.Exists(ffmpeg))
            {
                LogMessager.WriteInfo("ffmpeg.exe not exist!");
                return ;
            }
            string tempPath = Tools.GetTempPath();
             // The name depends only on the current time. If a file with that name already exists,
             // no thumbnail is made for this track.
             string tempFileName = DateTime.Now.ToString("yyyyMMddHHMMss") + "_thumbnail.jpg";
             string thumbnailPath = Path.Combine(tempPath, tempFileName);
            if (File.Exists(thumbnailPath))
            {
                return;
            }
            try
            {
                if (GetVideoThumbnail(videoUrl, thumbnailPath, ffmpeg))
                {
                    Bitmap thumbnail = ReadLocalArtworkDate(thumbnailPath);
                    if (thumbnail != null)
                    {
                        try
                        {
                            this.CreateTrackArtworkData(thumbnail,newTrack);
                        }
                        catch
                        {
                            newTrack.AlbumArtData = null;
                        }

                        // If the PNG step fails or gives nothing, the raw bytes of the frame file
                        // are used instead.
                        if (newTrack.AlbumArtData == null)
                        {
                            newTrack.AlbumArtData = ReadFileArtworkDate(thumbnailPath);
                        }
                    }

                    // Deleted whenever ffmpeg produced the file, whether or not it could be loaded
                    // as an image.
                    Tools.TryDeleteFile(thumbnailPath);
                }
                else
                {
                    LogMessager.WriteInfo("Get Video Download Thumbnail Error.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get Video Download Thumbnail Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// 获得视频缩略图.
        /// </summary>
        /// <param name="videoPath">视频路经</param>
        /// <param name="saveThumbnailTo">要保存的缩略图路径</param>
        /// <param name="ffmpegPath">ffmpeg.exe路径</param>
        /// <returns></returns>
        private bool GetVideoThumbnail(string videoPath, string saveThumbnailTo, string ffmpegPath)
        {
            string captureTime = "00:00:03";

            // Seeks to the 3-second point of the input, writes one image file, and overwrites any
            // file already there.
            string parameters = string.Format("-ss {0} -i \"{1}\" -f image2 -y \"{2}\"", captureTime, videoPath, saveThumbnailTo);

            string response = RunProcess(ffmpegPath, parameters);

            // Success is judged only by whether the output file exists; ffmpeg's text output is
            // not checked.
            if (File.Exists(saveThumbnailTo))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// run process 
        /// </summary>
        /// <param name="ffmpegPath"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        private string RunProcess(string ffmpegPath, string Parameters)
        {
            // Runs the program without a window, with stdout and stderr redirected, and returns
            // the stderr text. A failure to start gives an empty string.
            System.Diagnostics.ProcessStartInfo FFMegProcessInfo = new System.Diagnostics.ProcessStartInfo(ffmpegPath, Parameters);
            FFMegProcessInfo.UseShellExecute = false;
            FFMegProcessInfo.CreateNoWindow = true;
            FFMegProcessInfo.RedirectStandardOutput = true;
            FFMegProcessInfo.RedirectStandardError = true;

            string result = null;
            try
            {
                System.Diagnostics.Process FFMegProcess = System.Diagnostics.Process.Start(FFMegProcessInfo);
                // stderr is read to the end before WaitForExit, so the child is not blocked
                // waiting on a full stderr pipe.
                result = FFMegProcess.StandardError.ReadToEnd();
                FFMegProcess.WaitForExit();
                FFMegProcess.Close();
            }
            catch (Exception ex)
            {
                result = string.Empty;
            }

            return result;
        }
    }
}
