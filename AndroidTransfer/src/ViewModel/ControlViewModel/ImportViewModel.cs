/*
 * Imports media, photos, playlists and apps into a connected device and drives the progress view
 * while doing so. A constructor records what to import. StartProgress checks that input and starts
 * a worker thread. That thread has the PrepareImport singleton prepare and filter the items,
 * converts media through MediaConverter when needed, transfers tracks through AirSync or
 * FileImporter, installs apps through AppManager, and then builds the completion text and links.
 * TransferProgress is a width out of _probarWidth; when both media and apps are present, media and
 * apps each get half of it. A second flow, started by StartImportDownLoadProgress, imports one
 * downloaded file and reports only through the ImportDownLoad events. Each stage subscribes its
 * handlers on shared singletons and removes them when that stage ends, so one import should run at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using ToolsHelper.RegisterInfo;
using SyncLibrary;
using SyncLibrary.Applications;
using SyncLibrary.CommonEnum;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.MediaEntity;
using SyncLibrary.Parsers.iTunesDB;
using System.Threading;
using ToolsHelper.SysLog;
using SyncLibrary.Transfer.MediaTrans;
using SyncLibrary.Parsers.Application;
using IPhoneConnector;
using System.Linq;
using ToolsHelper.ResultData;
using System.IO;
using SyncLibrary.Parsers.Photo;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// View model for one import run; the fields set by whichever constructor was used decide which
    /// branch AnalyseImportFiles and StartProgress take.
    /// </summary>
    public class ImportViewModel : ImportViewModelBase
    {
        /// <summary>
        /// Set only by the dictionary-only constructor; when true, StartProgress and
        /// AnalyseImportFiles use _importDatas as playlist input and ignore the file and album
        /// fields.
        /// </summary>
        private bool _isImportPlaylist;
        private bool _isAgainImport;
        private int _totalCount;
        /// <summary>
        /// Target playlist passed to AirSync or FileImporter in track mode; only the playlistID
        /// constructor sets it, so it stays 0 otherwise.
        /// </summary>
        private long _playlistID = 0;
        /// <summary>
        /// Share of _probarWidth used by media transfer; ImportTrackFile sets it to half or all of
        /// the bar, and it stays 0 when only apps are transferred.
        /// </summary>
        private double _mediaWidth = 0;
        /// <summary>
        /// Share of _probarWidth used by app installs, split evenly across _appCount apps in
        /// TransferApps and appmanager_TransAppValueEvent.
        /// </summary>
        private double _appWidth = 0;
        /// <summary>
        /// Bar width already used when the current app starts: it begins at _mediaWidth and grows
        /// by _appWidth / _appCount after each app. With 180/180 and 3 apps it goes 180, 240, 300,
        /// 360.
        /// </summary>
        private double _cacheWidth = 0;
        /// <summary>
        /// Set to the converter queue length when encoding starts, lowered by one per finished
        /// encode, and clamped to 0 before transfer; the download flow adds what is left of it to
        /// TotalCount.
        /// </summary>
        private int _convertCount = 0;
        /// <summary>
        /// Divisor for the per-app bar share; TransferApps sets it from the app list before any
        /// progress callback uses it.
        /// </summary>
        private int _appCount = 0;
        /// <summary>
        /// Plain file paths from the PC constructors; StartProgress accepts an empty array only
        /// when _importPhotoAlbum has entries.
        /// </summary>
        private string[] _importFiles;
        /// <summary>
        /// Album name mapped to photo paths; kept only when the dictionary passed to the first
        /// constructor is non-empty.
        /// </summary>
        private Dictionary<string, List<string>> _importPhotoAlbum = null;
        /// <summary>
        /// Playlist input used when _isImportPlaylist is true; each value list adds its count to
        /// TotalCount.
        /// </summary>
        private Dictionary<string, List<string>> _importDatas; 
        /// <summary>
        /// Items used when importWay is FromiTunes; only their FilePath values are passed to
        /// PrepareImportTracks.
        /// </summary>
        private List<ImportAppleFileModel> _importAppleFiles;
        /// <summary>
        /// Export view control whose animations are started and stopped here; every use is
        /// null-checked, so the view model also runs without it.
        /// </summary>
        public TransferExportControl ExprotControl;
        /// <summary>
        /// 导入方式：0，表示从PC导入，1，表示从iTunes导入
        /// </summary>
        public ImportWay importWay = ImportWay.FromPC;
        #region 属性
        /// <summary>
        /// Overwritten by ConvertViewEnum at the start of each analysis; the value is passed to
        /// PrepareImport, MediaConverter and the transfer objects.
        /// </summary>
        private SyncLibrary.CommonEnum.Nodes _nodes = SyncLibrary.CommonEnum.Nodes.MEDIA_LIBRARY;
        /// <summary>
        /// Full bar width in the same units as TransferProgress; progress values are widths, not
        /// percentages, and completion sets TransferProgress to this value.
        /// </summary>
        private double _probarWidth = 360;
        /// <summary>
        /// 开始导入的时间
        /// </summary>
        private DateTime startDateTime = DateTime.Now;
        /// <summary>
        /// Name of the app being installed, read by appmanager_TransAppValueEvent to build the
        /// per-percent message.
        /// </summary>
        private string _transferName = "";
        /// <summary>
        /// Path set only by the string constructor; StartImportDownLoadProgress does nothing while
        /// it is empty.
        /// </summary>
        private string downloadFilePath = "";
        #endregion

        #region 委托
        public delegate void CloseExportViewHandler();
        public delegate void ImportCompletedHandler(int successCount, int totalCount);
        public delegate void ImportDownLoadCompletedHandler();
        public delegate void ImportDownLoadErrorHandler();
        public delegate void ImportDownLoadMessageHandler(string message);
        /// <summary>
        /// progressValue is a fraction from 0 to 1; isTransferToDevice is true for device-transfer
        /// progress and false for conversion progress.
        /// </summary>
        public delegate void ImportDownLoadProgressValueHandler(double progressValue, bool isTransferToDevice);
        public delegate void ImportTrackCompletedHandler(Track track);
        #endregion

        #region 事件
        /// <summary>
        /// 关闭导出界面事件句柄
        /// </summary>
        public event CloseExportViewHandler CloseExportViewEvent;
        /// <summary>
        /// 每导入成功一个文件，触发该事件
        /// </summary>
        public event ImportTrackCompletedHandler ImportTrackCompletedEvent;
        /// <summary>
        /// 导入完成事件句柄
        /// </summary>
        public event ImportCompletedHandler ImportCompletedEvent;
        /// <summary>
        /// 导入简介下载文件完成
        /// </summary>
        public event ImportDownLoadCompletedHandler ImportDownLoadCompletedEvent;
        /// <summary>
        /// downLoad进度改变
        /// </summary>
        public event ImportDownLoadProgressValueHandler ImportDownLoadProgressValueEvent;
        /// <summary>
        /// 下载消息
        /// </summary>
        public event ImportDownLoadMessageHandler ImportDownLoadMessageEvent;
        /// <summary>
        /// downLoad错误
        /// </summary>
        public event ImportDownLoadErrorHandler ImportDownLoadErrorEvent;
        #endregion
        #region 私有方法
        /// <summary>
        /// 初始化内部变量
        /// </summary>
        private void InitImportVal()
        {
            // Every constructor calls this, so counters start at zero and the shared result and
            // prepare singletons drop data left from an earlier import.
            _isAgainImport = false;//重置导入状态
            TotalCount = 0;
            CurrCount = 0;
            ResultDataManager.getInstence().ReleaseResultData();
            PrepareImport.getInstence().OnDispose();//清空prepareimport
        }

        /// <summary>
        /// 检查类型
        /// </summary>
        /// <param name="menuType"></param>
        private void CheckImportTypes(MenuItemCategory menuType)
        {
            // The chosen CacheTransfer type is stored on the process-wide ProgramCaches object,
            // not on this instance.
            ProgramCaches programCaches = ProgramCaches.getInstence();

            switch (menuType)
            {             
                case MenuItemCategory.Music:
                case MenuItemCategory.RingTones:
                case MenuItemCategory.AudioBooks:         
                case MenuItemCategory.Playlists:         
                case MenuItemCategory.VoiceMemos:
                    programCaches.TransferType = CacheTransfer.Music;
                    break;
                case MenuItemCategory.Videos:
                case MenuItemCategory.MusicVideos:
                case MenuItemCategory.Movies:
                case MenuItemCategory.HomeVideo:
                case MenuItemCategory.TVShows:
                case MenuItemCategory.PhotoVideo:
                case MenuItemCategory.PhotoTimeLapse:
                case MenuItemCategory.SlowMovie:
                    programCaches.TransferType = CacheTransfer.Video;
                    break;
                case MenuItemCategory.Photos:
                case MenuItemCategory.PhotoLibrary:
                case MenuItemCategory.PhotoBursts:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.MyAlbums:
                case MenuItemCategory.Panoramas:
                case MenuItemCategory.CameraRoll:
                    programCaches.TransferType = CacheTransfer.Photo;
                    break;
                default:
                    // Reads the field, not the parameter; every constructor that calls this method
                    // assigns menuItem first, so the two agree. The string constructor never calls
                    // this method, so TransferType keeps its previous value.
                    if (this.menuItem == MenuItemCategory.AllMedia)
                    {
                        programCaches.TransferType = CacheTransfer.Video;
                    }
                    else
                    {
                        programCaches.TransferType = CacheTransfer.App;
                    }
                    break;
            }
        }

        /// <summary>
        /// 分析将要导入的文件
        /// </summary>
        private void AnalyseImportFiles()
        {
            // Runs on the calling thread before the worker starts, so _nodes is fixed before
            // PrepareImport reads it.
            _nodes = this.ConvertViewEnum();
            ToolsHelper.SysLog.LogMessager.WriteInfo("Analyse type:" + _nodes.ToString());
            this.TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("iCloud_id_14");
            ResultDataManager dataManager = ResultDataManager.getInstence();
            // Preparation, conversion and transfer all run on this thread or on callbacks it
            // triggers; UI changes go through the dispatcher in each handler.
            Thread th = new Thread(o =>
            {
                DateTime dt = DateTime.Now;
                ProgramValidTools proTool = ProgramValidTools.getInstance();
                PrepareImport prepareImport = PrepareImport.getInstence();
                // InitPrepareData must come before the Prepare calls below, because they work with
                // the node type and device set here.
                prepareImport.InitPrepareData(_nodes, targetPod);
                // Removed in TransferComplete; NoticeMessageEvent is removed in
                // iProgress_FileProgressCompleteEvent.
                prepareImport.TrackPrepareCompleteEvent += new PrepareImport.TrackPrepareCompleteHandler(prepareImport_TrackPrepareCompleteEvent);
                prepareImport.NoticeMessageEvent += new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);
                if (_isImportPlaylist)//导入播放列表
                {
                    // The filtered dictionary is both counted and prepared, so TotalCount matches
                    // what PreparePlaylist receives. Null value lists add nothing.
                    Dictionary<string,List<string>> filterImportData= proTool.CheckImportDictionaryData(_importDatas);
                    foreach (var entry in filterImportData)
                    {
                        if (entry.Value != null)
                        {
                            TotalCount += entry.Value.Count;
                        }
                    }
                    prepareImport.PrepareImportPlaylist(filterImportData);
                }
                else if (importWay == ImportWay.FromiTunes)
                {
                    List<ImportAppleFileModel> needImportAppleData = proTool.CheckImportDeviceData(_importAppleFiles);
                    // Assigned rather than added, because the iTunes branch is the only source of
                    // items in this mode.
                    TotalCount = needImportAppleData.Count;
                    prepareImport.PrepareImportTracks(needImportAppleData.Select(p => p.FilePath).ToArray());
                }
                else
                {
                    if (_importFiles != null && _importFiles.Count() > 0)
                    {
                        // Only the filtered array is prepared, but TotalCount grows by the length
                        // of the original _importFiles array.
                        string[] filterImportData = proTool.CheckImportDeviceData(_importFiles);
                        prepareImport.PrepareImportTracks(filterImportData);
                        TotalCount += _importFiles.Count();
                    }

                    //导入相册中的照片
                    if (_importPhotoAlbum != null && _importPhotoAlbum.Count>0)
                    {
                        // Album settings live on a shared singleton and are rewritten before each
                        // album is prepared, so PreparePhotoAlbumImportTracks must run while the
                        // matching name is set.
                        PhotoOperateInfo photoInfo = PhotoOperateInfo.getInstence();
                        photoInfo.IsAddToDefAlbum = false;
                        photoInfo.IsCreateAlbums = true;//照片是根据相册创建的
                        foreach (var item in _importPhotoAlbum)
                        {
                            photoInfo.AlbumName = item.Key;
                            photoInfo.AlbumKey = -1000;//相册的唯一标识
                            // Albums whose filtered list is null or empty are skipped entirely and
                            // add nothing to TotalCount.
                            string[] filterImportData = proTool.CheckImportDeviceData(item.Value.ToArray());
                            if (filterImportData != null && filterImportData.Count() > 0)
                            {
                                prepareImport.PreparePhotoAlbumImportTracks(filterImportData);
                                TotalCount += filterImportData.Count();//照片算进去
                            }
                        }
                    }
                }


                TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_4");

                // If ConvertMediaFiles returns true, ImportTrackFile is not called here;
                // OnAllEncodeFinishedEvent calls it once encoding ends. A false return means
                // nothing was queued, so the transfer starts at once.
                if (!IsSkip)
                {
                    if (prepareImport.ConvertTracks.Count > 0)
                    {
                        if (!ConvertMediaFiles())
                        {
                            ImportTrackFile();
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("no need convert file.");
                        ImportTrackFile();
                    }
                }
                else//文件用户跳过的情况
                {
                    TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_5");
                    // A skip before conversion jumps straight to the completion view without
                    // transferring anything or updating the free-count record.
                    this.TransferComplete();
                }
            });

            // Named so the thread can be told apart in diagnostics; it is a foreground thread
            // because IsBackground is left unset.
            th.Name = "ImportThread";
            th.Start();
        }

        /// <summary>
        /// Raised by PrepareImport on the worker thread; Dispatcher.Invoke runs the update on the
        /// UI thread and blocks the worker until it finishes.
        /// </summary>
        void prepareImport_NoticeMessageEvent(string message)
        {
            // Without a WPF Application object there is no dispatcher, so the message is dropped.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.CurrTranferFile = string.Format(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_3"), message);
                if (this.ImportDownLoadMessageEvent != null)
                {
                    this.ImportDownLoadMessageEvent(this.CurrTranferFile);
                }
            }));
        }

        /// <summary>
        /// Records prepared items that are unsupported or failed in the skip list, so they appear
        /// in the result window; other states and object types are ignored.
        /// </summary>
        void prepareImport_TrackPrepareCompleteEvent(object prepareObject, StateType stateType)
        {
            if (Application.Current == null)
            {
                return;
            }
            if (prepareObject == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                ResultDataManager dataManager = ResultDataManager.getInstence();
                if (prepareObject is NewTrack)
                {
                    NewTrack track = prepareObject as NewTrack;
                    // A rejected track is logged as skipped, not failed, with a fixed resource key
                    // as the reason.
                    if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                    {
                        dataManager.AddSkipToCollection(track.FileName, "Ex_Op_NotAllowed_File_Invalided");
                        return;
                    }
                }
                else if (prepareObject is AppModel)
                {
                    AppModel appModel = prepareObject as AppModel;
                    if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                    {
                        if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                        {
                            dataManager.AddSkipToCollection(appModel.AppName, "Ex_Op_NotAllowed_File_Invalided");
                        }
                    }
                }
            }));
        }

       
        /// <summary>
        /// Acts only on the transfer object created by TransferMedia or TransferDownLoadMedia;
        /// before one exists the call does nothing, and conversion and app installs are not reached
        /// from here.
        /// </summary>
        public void StopImportFile()
        {
            if (iProgress != null)
            {
                iProgress.SyncCancel();
            }
        }
        /// <summary>
        /// 传输文件
        /// </summary>
        private void ImportTrackFile()
        {
            // IsAirSyncing stays true until TransferComplete resets it.
            PrepareImport prepareImport = PrepareImport.getInstence();
            ProgramCaches.getInstence().IsAirSyncing = true;
            // The encode-finished handlers lower _convertCount once per finished file, so it can
            // drop below zero; it is clamped here before later use.
            if (_convertCount < 0)
            {
                _convertCount = 0;
            }
            LogMessager.WriteInfo("ImportTrackFile method.import count:" + TotalCount);
            // TotalSize is the sum of all prepared track sizes and is the denominator for
            // iProgress_ProgressValueEvent; null entries are skipped.
            if (prepareImport.PrepareTracks != null)
            {
                foreach (var item in prepareImport.PrepareTracks)
                {
                    if (item != null)
                    {
                        TotalSize += item.fileSize;
                    }
                }

                // Splits the bar by which work is pending. With tracks and 2 apps each half is
                // 180; with tracks only media gets all 360; with apps only apps get all 360.
                if ((prepareImport.PrepareTracks.Count > 0 || 
                    prepareImport.PreparePlaylists.Count>0) && prepareImport.TransApps.Count>0)
                {
                    _mediaWidth = _probarWidth / 2;
                    _appWidth = this._probarWidth / 2;
                }
                else if (prepareImport.PrepareTracks.Count > 0 || prepareImport.PreparePlaylists.Count > 0)
                {
                    _mediaWidth = this._probarWidth;
                }
                else if (prepareImport.TransApps.Count > 0)
                {
                    _appWidth = this._probarWidth;
                }
            }

            // Media goes first; when media has finished, iProgress_FileProgressCompleteEvent
            // starts TransferApps. With nothing to do, the counts are reported and the view
            // completes at once.
            if ((prepareImport.PrepareTracks.Count > 0) || (prepareImport.PreparePlaylists.Count > 0))
            {
                TransferMedia();
            }
            else
            {
                if (prepareImport.TransApps.Count > 0)
                {
                    TransferApps();
                }
                else
                {
                    OnTransferCountEvent(this.SuccessCount, this.TotalCount);
                    TransferComplete();
                }
            }
        }

        /// <summary>
        /// 媒体传输
        /// </summary>
        private void TransferMedia()
        {
            TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_6");
            PrepareImport prepareImport = PrepareImport.getInstence();

            // CheckIsSyncDevice chooses between the AirSync and FileImporter transfer objects;
            // both get the same arguments.
            if (CheckIsSyncDevice())
            {
                // In playlist mode the prepared playlists are sent and _playlistID is not passed;
                // otherwise the tracks go to _playlistID.
                if (prepareImport.PreparePlaylist)
                {
                    iProgress = new AirSync(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    iProgress = new AirSync(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }
            else
            {
                if (prepareImport.PreparePlaylist)
                {
                    iProgress = new FileImporter(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    iProgress = new FileImporter(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }

            // The progress, message, file-name, track-created and complete handlers are removed
            // again in iProgress_FileProgressCompleteEvent.
            iProgress.ProgressValueEvent += new AbstractProgress.ProgressValueHandler(iProgress_ProgressValueEvent);
            iProgress.SyncCigErrorMsgEvent += new AbstractProgress.SyncCigErrorMsgHandler(iProgress_SyncCigErrorMsgEvent);
            iProgress.StartProgressEvent += new AbstractProgress.StartProgressHandler(iProgress_StartProgressEvent);
            iProgress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
            iProgress.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
            iProgress.ProgressFileNameEvent += new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
            iProgress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
            iProgress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);

            // A false return means no completion event will arrive, so the complete handler is
            // called directly with null arguments; this keeps the app stage and the completion
            // view reachable.
            bool isTransferFinished = iProgress.startProgress();
            if (isTransferFinished == false)
            {
                iProgress_FileProgressCompleteEvent(null, null);
            }
            
        }
        /// <summary>
        /// 转换媒体文件
        /// </summary>
        /// <returns></returns>
        private bool ConvertMediaFiles()
        {
            // Returns false when no encoding was started, so the caller transfers at once; true
            // means ImportTrackFile will run from OnAllEncodeFinishedEvent.
            this.TransferProgress = 0;
            PrepareImport prepareImport = PrepareImport.getInstence();
            // Without the encoder executable, every file that needed conversion is recorded as
            // failed by file name, and only the files already playable are transferred.
            if (CheckNeedConvert() == false)
            {
                LogMessager.WriteInfo("ffmpeg.static.exe not find");
                foreach (var item in prepareImport.ConvertTracks)
                {
                    string fileName = Path.GetFileName(item.FilePath);
                    ResultDataManager.getInstence().AddFailedToCollection(fileName);
                }
                return false;
            }

            TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_10");
            LogMessager.WriteInfo("Convert track file .Need convert count:" + prepareImport.ConvertTracks.Count);
            MediaConverter converter = MediaConverter.getInstence();
            // The shared converter needs the node type before CreateConvertInfo builds its queue.
            converter._nodes = _nodes;
            for (int i = 0; i < prepareImport.ConvertTracks.Count; i++)
            {
                NewTrack track = prepareImport.ConvertTracks[i];
                // Once the user skips, this track and every later one are recorded as skipped, and
                // the loop stops queuing.
                if (IsSkip)/*文件用户跳过的情况*/
                {

                    for (int j = i; j < prepareImport.ConvertTracks.Count; j++)
                    {
                        //转换跳过
                        ResultDataManager.getInstence().AddSkipToCollection(prepareImport.ConvertTracks[j].FileName);
                    }
                    break;
                }
                else
                {
                    // Called between files, so a pause requested through the base class can take
                    // effect before the next file is queued.
                    CheckSuspendThread();
                }

                // The last CreateConvertInfo argument is true only for song tracks and false for
                // every other media type; the support flags from PrepareImport are passed the same
                // way in both calls.
                if (track.DBMediaType == SyncLibrary.CommonEnum.TrackMediaType.Song)
                {
                    //用于mp3 转换
                    converter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert,/*表示支持视频转换*/
                                                        prepareImport.SupportAudioConvert,/*表示支持音频转换*/
                                                        prepareImport.SupportVideo,
                                                        prepareImport.SupportAudio,
                                                      true);
                }
                else
                {
                    //用于视频转换
                    converter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert,/*表示支持视频转换*/
                                                        prepareImport.SupportAudioConvert,/*表示支持音频转换*/
                                                        prepareImport.SupportVideo,
                                                        prepareImport.SupportAudio,
                                                       false);
                }
            }

            // Handlers are attached only when there is work; OnAllEncodeFinishedEvent removes all
            // five of them.
            if (converter.ConvertDescrQueue.Length > 0 && IsSkip == false)
            {
                _convertCount = converter.ConvertDescrQueue.Length;
                converter.EncodeProgressEvent += new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
                converter.EncodeFinishedEvent += new MediaConverter.EncodeFinishedHandler(OnEncodeFinishedEvent);
                converter.EncodeProgressMessageEvent += new MediaConverter.EncodeProgressMessageHandler(OnEncodeProgressMessageEvent);
                converter.EncodePopupEvent += new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
                converter.AllEncodeFinishedEvent += new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
                // An exception from cleaning or converting is logged here, and the transfer then
                // goes on as after a finished conversion; the method still returns true.
                try
                {
                        converter.CleanConvertThumbnail();//清除缩略图（只有媒体文件）
                        converter.ConvertMedia();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    OnAllEncodeFinishedEvent(null);
                }
            }
            else
            {
                // An empty queue, or a skip during queuing, returns false, and the caller then
                // transfers whatever was already prepared.
                LogMessager.WriteInfo("MediaConverter object ConvertDescrQueue colle lentgh <=0");
                return false;
            }

            return true;
        }
        /// <summary>
        /// 安装app
        /// </summary>
        private void TransferApps()
        {
            // Reached either from ImportTrackFile when there is no media, or from
            // iProgress_FileProgressCompleteEvent after media has finished.
            PrepareImport prepareImport = PrepareImport.getInstence();
            List<AppModel> apps = prepareImport.TransApps;
            if (apps != null && apps.Count > 0)
            {
                // Starts the app part of the bar where the media part ended; with no media,
                // _mediaWidth is 0 and app progress starts from _cacheWidth's current value.
                if (_mediaWidth > 0)
                {
                    _cacheWidth = _mediaWidth;
                }
                _appCount = apps.Count;
                AppManager appmanager = null;//app管理
                // Uses the device's existing AppManager when there is one, so its state is shared
                // with other users of that device object.
                if (targetPod.AppObject == null)
                {
                    appmanager = new AppManager(targetPod);
                }
                else
                {
                    appmanager = targetPod.AppObject;
                }

                // Devices at version 8.3.0 or later always use the app-only archive type; older
                // devices follow the user setting.
                Version deviceVersion = CommonTools.ConverStringToVersion(targetPod.DeviceInfo.Version);
                ArchiveTypeEnum installType = ArchiveTypeEnum.APP_ARCHIVE;
                if (deviceVersion >= new Version("8.3.0"))
                {
                    installType = ArchiveTypeEnum.APP_ONLY_ARCHIVE;
                }
                else
                {
                    installType = SettingModel.GetInstance().IsExportAppOnlyToOtherDevice ? ArchiveTypeEnum.APP_ONLY_ARCHIVE :
                        ArchiveTypeEnum.APP_ARCHIVE;
                }

                // All three handlers are removed after the loop, once InstallSingeAppComplete has
                // run.
                appmanager.AppMessageEvent += new AppManager.AppMessageHandle(appmanager_AppMessageEvent);
                appmanager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(appmanager_TransAppValueEvent);

                appmanager.AppCofirmMessageEvent+=new AppManager.AppCofirmMessageHandle(appManager_AppCofirmMessageEvent);
                int count = 0;
                // Installs run one by one on the calling thread; each call blocks until that app's
                // install ends.
                for (int i = 0; i < apps.Count(); i++)
                {
                    AppModel appModel = apps[i];
                    // After a skip, this app and every remaining one are recorded as skipped, and
                    // the loop ends.
                    if (IsSkip) /*文件用户跳过的情况*/
                    {
                        for (int j = i; j < apps.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(apps[j].AppName);
                        }
                        break;
                    }
                    _transferName = appModel.AppName;
                    CheckSuspendThread();
                    // Without an Application object the loop stops; the completion step below
                    // still runs.
                    if (Application.Current == null)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CurrTranferFile = GetMessageText("MSG_App_Installing", appModel.AppName);
                    }));
                    // A successful install counts as one success through the same handler used for
                    // created tracks; a failure is recorded by app name.
                    if (appmanager.InstallApplication(installType, appModel, true))
                    {
                        count++;
                        iProgress_TrackCreateCompletedEvent(null);
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(appModel.AppName);
                    }
                    // Moves the bar base to the end of this app's share. With _appWidth 180 and 3
                    // apps, each app adds 60, whether it succeeded or not.
                    _cacheWidth += (_appWidth / _appCount);
                }
                // Completion runs before TransApps is cleared, so listeners of
                // ImportCompletedEvent still see the app list.
                InstallSingeAppComplete();
                appmanager.AppMessageEvent -= new AppManager.AppMessageHandle(appmanager_AppMessageEvent);
                appmanager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(appmanager_TransAppValueEvent);
                appmanager.AppCofirmMessageEvent -= new AppManager.AppCofirmMessageHandle(appManager_AppCofirmMessageEvent);
                prepareImport.TransApps.Clear();
            }
        }

        /// <summary>
        /// copyByte is a delta. CopySize keeps a running total, so the bar shows the overall
        /// fraction of TotalSize, rounded to 4 places and scaled to the media share. Example: 50 of
        /// 200 MB gives 0.25, and with _mediaWidth 180 the width is 45.
        /// </summary>
        private void iProgress_ProgressValueEvent(long copyByte)
        {
            CopySize += copyByte;
            double value = Math.Round((double)this.CopySize / this.TotalSize, 4);
            double fixedWidth = _mediaWidth * value;
            // Values past the media share are dropped, so media progress never spills into the app
            // part of the bar.
            if (fixedWidth > _mediaWidth)
            {
                return;
            }
            else
            {
                
                // Every progress tick checks the wait animation, so it stops once the bar is more
                // than 1 unit wide.
                OnCloseProgressWaitAnimation(fixedWidth);
                if (fixedWidth > _mediaWidth)
                {
                    TransferProgress = _mediaWidth;
                }
                else
                {
                    TransferProgress = fixedWidth;
                }
            }
        }
        /// <summary>
        /// Code -1 shows one message; -2 and every other code show the same other message. The
        /// alert is modal and runs on the UI thread.
        /// </summary>
        void iProgress_SyncCigErrorMsgEvent(int errorCode)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string message = "";
                if (errorCode == -2)
                {
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_1");
                }
                else if (errorCode == -1)
                {
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_2");
                }
                else
                {//SyncErrorCode.CIG_ERROR_SYNC_STOP
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_1");
                }
                ToolsHelperView.OpenConfirmWindow(message,ButtonType.Ok, false, "", ImageType.Alert);
            }));
        }
        /// <summary>
        /// Changes only the status text when the transfer object reports that it has started.
        /// </summary>
        void iProgress_StartProgressEvent()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_12");
            }));
        }
        /// <summary>
        /// The message id and its arguments are turned into display text by GetMessageText and
        /// shown as the current file line.
        /// </summary>
        void iProgress_FileErrorMessageEvent(string messID, params object[] parms)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = GetMessageText(messID, parms);
            }));
        }
        void iProgress_ProgressFileNameEvent(string fileName)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = fileName;
            }));
        }
        void iProgress_FileProgressMessageEvent(string messID, params object[] parms)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = GetMessageText(messID, parms);
            }));
        }
        /// <summary>
        /// 导入lib文件=track创建成功，导入成功数增加
        /// </summary>
        /// <param name="track"></param>
        void iProgress_TrackCreateCompletedEvent(object track)
        {
            // Each created track, and each installed app through TransferApps, adds one;
            // OnTransferCountEvent later clamps the total against TotalCount.
            this.SuccessCount += 1;
        }
        /// <summary>
        /// 文件传输完成
        /// </summary>
        /// <param name="messID">信息ID</param>
        /// <param name="parms">参数</param>
        void iProgress_FileProgressCompleteEvent(string messID, params object[] parms)
        {
            // The sync help window opens only when a second argument is present; direct calls with
            // null arguments skip it.
            if (parms != null && parms.Count() > 1 && parms[1] != null)
            {
                ToolsHelperView.OpenSyncHelpWindow();
            }
            // Sets the bar to the full width even when app installs still follow; TransferApps
            // then updates from _cacheWidth.
            this.TransferProgress = this._probarWidth;
            iProgress.ProgressValueEvent -= new AbstractProgress.ProgressValueHandler(iProgress_ProgressValueEvent);
            iProgress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            iProgress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
            iProgress.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
            iProgress.ProgressFileNameEvent -= new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
            iProgress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
            PrepareImport prepareImport = PrepareImport.getInstence();
            // The prepared lists are cleared before the app stage, so a later ImportTrackFile call
            // sees no media left to send.
            prepareImport.PrepareTracks.Clear();
            prepareImport.PreparePlaylists.Clear();
            prepareImport.NoticeMessageEvent -= new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);
            // Apps wait until media has finished, so the two stages never run at the same time.
            if (prepareImport.TransApps.Count > 0)
            {
                LogMessager.WriteInfo("Import apps to device.");
                TransferApps();
            }
            else
            {
                #region 导入结束

                DateTime dt = DateTime.Now;

                // Elapsed time from construction to now; Duration makes it non-negative even
                // though start minus now is negative.
                TimeSpan startTime = new TimeSpan(startDateTime.Ticks);
              
                TimeSpan now1 = new TimeSpan(dt.Ticks);
           
                TimeSpan nowMinusStartNow = startTime.Subtract(now1).Duration();
                LogMessager.WriteInfo("Import Time:" + nowMinusStartNow.TotalSeconds);
                ResultDataManager dataManager = ResultDataManager.getInstence();

                #endregion
                // Counts are reported before TransferComplete, so the completion text exists when
                // the completed view is shown.
                this.OnTransferCountEvent(SuccessCount, TotalCount);
                this.TransferComplete();
            }

        }
        /// <summary>
        /// Called by AppManager during an install; Invoke blocks the install thread until the user
        /// answers, and the dialog's result is returned to AppManager.
        /// </summary>
        bool appManager_AppCofirmMessageEvent(string messID, params object[] parms)
        {
            bool result=false;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string message = GetMessageText(messID, parms);
                result = ToolsHelperView.OpenConfirmWindow(message, ButtonType.OkCancel, false, "", ImageType.Alert);
            }));
            return result;
        }
        /// <summary>
        /// 安装完成
        /// </summary>
        private void InstallSingeAppComplete()
        {
            OnTransferCountEvent(SuccessCount, TotalCount);
            TransferComplete();
        }

        void appmanager_AppMessageEvent(string messID, params object[] parms)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = GetMessageText(messID, parms);
            }));
        }

        /// <summary>
        /// transValue is the current app's percent. Width = _cacheWidth + (_appWidth / _appCount) *
        /// percent / 100; with 180, 180, 3 apps and 50 percent that is 180 + 60 * 0.5 = 210.
        /// </summary>
        void appmanager_TransAppValueEvent(long transValue)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string percent = transValue + "%";
                CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("MSG_App_Installing_Progres"), _transferName, percent);
                }));
            double value = transValue;
            double fixedWidth = this._cacheWidth + (_appWidth / _appCount) * (value / 100);
            //进度条等待动画效果
            this.OnCloseProgressWaitAnimation(fixedWidth);
            // Clamped to the full bar, so rounding across many apps cannot push TransferProgress
            // past _probarWidth.
            if (fixedWidth >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = fixedWidth;
            }
        }

        /// <summary>
        /// Uses the whole bar for the current file's percent: 40 percent gives 144 of 360. The bar
        /// follows each file, not the whole queue.
        /// </summary>
        private void OnEncodeProgressEvent(string FileName, double SingleProgressValue)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = FileName + " " + SingleProgressValue + "%";
            }));

            double fixedWidth = this._probarWidth * SingleProgressValue / 100;
            if (fixedWidth > _probarWidth)
            {
                return;
            }
            else
            {
                OnCloseProgressWaitAnimation(fixedWidth);

                if (fixedWidth > _probarWidth)
                {
                    TransferProgress = _probarWidth;
                }
                else
                {
                    TransferProgress = fixedWidth;
                }
            }
        }

        /// <summary>
        /// The message id and arguments become the current file text; the error level is not used
        /// here.
        /// </summary>
        private void OnEncodePopupEvent(string messID, SyncLibrary.CommonEnum.ErrorLevelEnum errLevel, params object[] parms)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = GetMessageText(messID, parms);
            }));
        }

        /// <summary>
        /// Each finished encode is handed to PrepareImport whether or not Success is true, so the
        /// output can join PrepareTracks for transfer.
        /// </summary>
        void OnEncodeFinishedEvent(bool Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog, MediaTypeEnum convertMediaType)
        {

            PrepareImport.getInstence().PrepareConvertSingleFile(EncodedMediaPath, ThumbnailPath, convertMediaType);
            _convertCount--;
        }

        /// <summary>
        /// 消息值切换
        /// </summary>
        /// <param name="fileName"></param>
        private void OnEncodeProgressMessageEvent(string fileName)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = fileName;
            }));
        }

        /// <summary>
        /// Also called from the catch block in ConvertMediaFiles with a null message. In both cases
        /// the handlers are removed before ImportTrackFile starts the transfer, on whatever thread
        /// raised this call.
        /// </summary>
        private void OnAllEncodeFinishedEvent(string messID, params object[] parms)
        {
            TransferProgress = _probarWidth;
            LogMessager.WriteInfo("OnAllEncodeFinishedEvent method.all files convert complete.");
            MediaConverter converter = MediaConverter.getInstence();
            converter.EncodePopupEvent -= new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
            converter.EncodeProgressEvent -= new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
            converter.EncodeFinishedEvent -= new MediaConverter.EncodeFinishedHandler(OnEncodeFinishedEvent);
           
            converter.AllEncodeFinishedEvent -= new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
            converter.EncodeProgressMessageEvent -= new MediaConverter.EncodeProgressMessageHandler(OnEncodeProgressMessageEvent);
            GC.Collect();
            ImportTrackFile();
        }

        /// <summary>
        /// 打开导出文件夹路径
        /// </summary>
        /// <param name="convertPath"></param>
        private void OpenConvertFolder(string convertPath)
        {
            try
            {
                System.Diagnostics.Process.Start("Explorer", string.Format("/select,{0}", convertPath));
            }
            catch
            {

            }
        }
        /// <summary>
        /// ffmpeg 库是否存在
        /// </summary>
        /// <returns></returns>
        private bool CheckNeedConvert()
        {
            // Conversion is possible only when ffmpeg.static.exe sits in the program's startup
            // folder.
            if (File.Exists(Path.Combine(ToolsHelperView.GetStartupPath(), "ffmpeg.static.exe")))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 导出的数目
        /// </summary>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            if (success < 0)
            {
                success = 0;
            }
            if (success > transferCount)
            {
                success = transferCount;
            }
            if (transferCount == 0)
            {
                success = 0;
            }

            // For unregistered copies the remaining free count is recorded as FreeItems minus this
            // run's successes: 20 free and 5 done records 15.
            if (SoftwareInfo.IsRegister == false)
            {
                int totalFree = ProgramValidTools.getInstance().FreeItems;
                int transSuccessCount = success;
                int currFreeValue = totalFree - transSuccessCount;
                ProgramValidTools.getInstance().RecordTransFreeCount(currFreeValue);
            }
            string strText = "";
            // The plural template is used only for more than one success; 0 and 1 use the singular
            // one.
            if (success > 1)
            {
                strText = LanguageResManager.GetResourceValue("Transfer_text_complete_tips"); //后加s
            }
            else
            {
                strText = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            // XXXX marks where the count goes. Empty parts are dropped, so a template starting
            // with the marker gives one part and the count is placed first.
            string[] arrayText = strText.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            // An empty template leaves CompleteTextBlock unchanged.
            if (arrayText == null || arrayText.Length == 0)
            {
                return;
            }

            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.CompleteTextBlock = new TextBlock();
                this.CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                this.CompleteTextBlock.FontSize =13;
                // One part gives "5 / 7" followed by the text; two parts give the first text, then
                // the count, then the second text. Any further parts are not shown.
                if (arrayText.Length == 1)
                {
                    Run rOridinal = new Run();//创建对象
                    rOridinal.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rOridinal);

                    Run r = new Run();
                    r.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(r);
                }
                else
                {
                    Run r1 = new Run();
                    r1.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(r1);

                    Run rOridinal = new Run();//创建对象
                    rOridinal.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rOridinal);

                    Run r = new Run();
                    r.Text = arrayText[1];
                    CompleteTextBlock.Inlines.Add(r);
                }
            }));
        }

        /// <summary>
        /// 媒体文件传输完成界面切换
        /// </summary>
        private void TransferComplete()
        {
            // Runs on the worker thread or the install thread; it raises ImportCompletedEvent with
            // raw counts, which are not clamped as the displayed text is.
            this.IsTransferComplete = true;
            TransferProgress = _probarWidth;
            this.TransferCompleteVisual = Visibility.Visible;
            this.TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = System.Windows.Visibility.Visible;
            TransferImgVisual = System.Windows.Visibility.Hidden;

            CreateExportViewFiles();
            StopTransferAnimation();
            if (ImportCompletedEvent != null)
            {
                ImportCompletedEvent(SuccessCount, TotalCount);
            }
            // Reset here, which ends the IsAirSyncing flag set in ImportTrackFile.
            ProgramCaches.getInstence().IsAirSyncing = false;
            // Removing this handler here, after the transfer, lets late prepare failures still
            // reach the skip list.
            PrepareImport.getInstence().TrackPrepareCompleteEvent -= new PrepareImport.TrackPrepareCompleteHandler(prepareImport_TrackPrepareCompleteEvent);
            GC.Collect();
        }

        /// <summary>
        /// Stops the export control's animation on the UI thread; without the control, nothing
        /// happens.
        /// </summary>
        private void StopTransferAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.ExprotControl != null)
                {
                    this.ExprotControl.StopAnimationContorl();
                }
            }));
        }

        /// <summary>
        /// 导出跳过和失败弹出界面跳转连接
        /// </summary>
        private void CreateExportViewFiles()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ViewFileTextBlock = new TextBlock()
                {
                    FontSize = 13
                };

                ResultDataManager dataMgr = ResultDataManager.getInstence();
                // Skip and failure counts come from the shared ResultDataManager, which
                // InitImportVal cleared at construction.
                if (dataMgr.SkipCount > 0 || dataMgr.FailedCount > 0)//追加打开文件夹
                {
                    FontButtonControl btnView = UITools.CreateReviewBtn("BackViewBtnStyle");
                    btnView.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    btnView.Margin = new Thickness(0, 0, 0, -3);
                    btnView.Command = new RelayCommand(parms =>
                    {
                        this.OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(btnView);

                    FontButtonControl btnSperate = UITools.CreateReviewBtn("BackViewBtnStyle");
                    btnSperate.ButtonText = "|";
                    btnSperate.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(btnSperate);

                    FontButtonControl btnResult = UITools.CreateReviewBtn("BackViewBtnStyle");
                    btnResult.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    btnResult.Margin = new Thickness(0, 0, 0, -3);
                    btnResult.Command = new RelayCommand(parms =>
                    {
                        this.OnResultWindowCommand();
                    });

                    ViewFileTextBlock.Inlines.Add(btnResult);
                }
                else
                {
                    string strTex = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    // Returning inside the lambda leaves ViewFileTextBlock as the empty block
                    // created above.
                    if (String.IsNullOrEmpty(strTex))
                    {
                        return;
                    }
                    // Split with None, so a leading marker gives an empty first part; only that
                    // first part is shown before the button.
                    string[] arrTex = strTex.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run rFirs = new Run();
                    rFirs.Text = arrTex[0];
                    rFirs.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(rFirs);

                    FontButtonControl btnView = UITools.CreateReviewBtn("BackViewBtnStyle");
                    btnView.Margin = new Thickness(0, 0, 0, -3);
                    btnView.Command = new RelayCommand(parms =>
                    {
                        this.OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(btnView);
                }
            }));
        }

        void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }
        /// <summary>
        /// 关闭导出界面
        /// </summary>
        public void OnBackViewCommand()
        {
            if(CloseExportViewEvent!=null)
            {
                CloseExportViewEvent();
            }
            CleanCaches();
            ProgramCaches pCaches = ProgramCaches.getInstence();
            pCaches.MainWindowVM.SetSearchControlVisibility(true);
            pCaches.MainWindowVM.LanguageMenuEnabled = false;
        }

        /// <summary>
        /// 启动等待动画
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
           {
               if (this.ExprotControl != null)
               {
                   this.TransferProgress = _probarWidth;
                   this.ExprotControl.StartWaitAnimation();
               }
           }));
        }
        /// <summary>
        /// 关闭等待动画
        /// </summary>
        /// <param name="width"></param>
        private void OnCloseProgressWaitAnimation(double width)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (width > 1 && this.ExprotControl != null && this.ExprotControl.IsAnimation == true)
                {
                    this.ExprotControl.StopWaitAnimation();
                }
            }));
        }
        
        /// <summary>
        /// 清除cache
        /// </summary>
        public void CleanCaches()
        {
            this.IsTransferComplete = false;
            this.IsLimitWinOcurd = false;
            MediaConverter converter = MediaConverter.getInstence();
            if (Directory.Exists(converter.ConvertTempPath))
            {
                ToolsHelperView.DeleteFolder(converter.ConvertTempPath);
            }
            GC.Collect();
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// PC import of plain files, photo albums, or both; an empty album dictionary is treated as
        /// no albums. Only when the category's numeric value is 0 is a title built from the device
        /// name.
        /// </summary>
        public ImportViewModel(string[] ImportFiles, MenuItemCategory menuType, IPod ipod, Dictionary<string, List<string>> ImportDatas=null)
        {
            _importFiles = ImportFiles;
            if (ImportDatas != null && ImportDatas.Count > 0)
            {
                _importPhotoAlbum = ImportDatas;
            }
            this.menuItem = menuType;
            this.TransferCompleteVisual = Visibility.Collapsed;
            this.TransferInfoVisual = Visibility.Visible;
            this.TransferProgress = 0;
            targetPod = ipod;
            CheckImportTypes(menuType);
            InitImportVal();
            // Compares the enum's underlying value, so this depends on the order of
            // MenuItemCategory's members.
            if ((int)menuType == 0)
            {
                var deviceName = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"),
                    ipod.DeviceInfo.DeviceName);
                this.TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"),
                    deviceName);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ImportFiles">文件列表</param>
        /// <param name="menuType">菜单项</param>
        public ImportViewModel(List<ImportAppleFileModel> ImportFiles, MenuItemCategory menuType, IPod ipod)
        {
            _importAppleFiles = ImportFiles;
            this.menuItem = menuType;
            targetPod = ipod;
            CheckImportTypes(menuType);
            InitImportVal();
        }
        /// <summary>
        /// Playlist import; setting _isImportPlaylist makes StartProgress and AnalyseImportFiles
        /// ignore every other input field.
        /// </summary>
        public ImportViewModel(Dictionary<string, List<string>> ImportDatas, MenuItemCategory menuType, IPod ipod)
        {
            _importDatas = ImportDatas;
            this.menuItem = menuType;
            targetPod = ipod;
            _isImportPlaylist = true;
            CheckImportTypes(menuType);
            InitImportVal();
        }
        /// <summary>
        /// Gets the device from the main window's current tab instead of a parameter; if that
        /// returns null, StartProgress returns without doing anything.
        /// </summary>
        public ImportViewModel(string[] ImportFiles, MenuItemCategory menuType, long playlistID)
        {
            _importFiles = ImportFiles;
            _playlistID = playlistID;
            menuItem = menuType;
            CheckImportTypes(menuType);
            targetPod = ProgramCaches.getInstence().MainWindowVM.MenuTabControlVM.GetCurrDeviceIPod();
            InitImportVal();
        }
        /// <summary>
        /// Sets up the download flow only; CheckImportTypes is not called, and
        /// StartImportDownLoadProgress is the entry point to use.
        /// </summary>
        public ImportViewModel(string ImportFiles, MenuItemCategory menuType, IPod ipod)
        {
            downloadFilePath = ImportFiles;
            this.menuItem = menuType;
            targetPod = ipod;
            InitImportVal();
        }
        #endregion
        #region 公共函数
        /// <summary>
        /// 启动进度条
        /// </summary>
        public void StartProgress()
        {
            // Every check below returns silently, so a caller gets no signal when there was
            // nothing to import or no device.
            if (targetPod == null)
            {
                return;
            }
            if (_isImportPlaylist)
            {
                if (_importDatas == null || _importDatas.Count() == 0)
                {
                    return;
                }
            }
            else
            {
                if (importWay == ImportWay.FromiTunes)
                {
                    if (_importAppleFiles == null || _importAppleFiles.Count() == 0)
                    {
                        return;
                    }
                }
                else
                {
                    // PC mode runs if either plain files or photo albums are present.
                    if (_importFiles == null || _importFiles.Count() == 0)
                    {
                        if (_importPhotoAlbum == null || _importPhotoAlbum.Count == 0)
                        {
                            return;
                        }
                    }
                }
            }

            this.WarnTips = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            ProgramCaches programCaches = ProgramCaches.getInstence();
            // Main window menus, paging and search are disabled for the run; OnBackViewCommand
            // shows the search control again.
            programCaches.MainWindowVM.IsSkinMenuEnabled = false;
            programCaches.MainWindowVM.IsPageBtnEnable = false;
            programCaches.MainWindowVM.SetSearchControlVisibility(false);
            programCaches.MainWindowVM.LanguageMenuEnabled = false;
            // The wait animation starts before analysis so the bar shows activity while the worker
            // prepares files.
            OnProgressWaitAnimation();
            AnalyseImportFiles();
        }

        /// <summary>
        /// 启动下载文件的导入
        /// </summary>
        public void StartImportDownLoadProgress()
        {
            // The download flow needs a device and a non-empty path; otherwise it returns
            // silently.
            if (targetPod == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(downloadFilePath))
            {
                return;
            }
            AnalyseDownLoadImportFiles();
        }

        #endregion


        #region  下载导入
        /// <summary>
        /// 下载进度改变
        /// </summary>
        /// <param name="copyByte"></param>
        private void iProgress_DownLoadFileProgressValueEvent(long copyByte)
        {
            CopySize += copyByte;
            double value = Math.Round((double)this.CopySize / this.TotalSize, 4);//导入并转换
            if (this.ImportDownLoadProgressValueEvent != null)
            {
                this.ImportDownLoadProgressValueEvent(value,true);
            }
        }
        /// <summary>
        /// Same code-to-message mapping as iProgress_SyncCigErrorMsgEvent; after the modal alert
        /// closes, ImportDownLoadErrorEvent is raised.
        /// </summary>
        void iProgress_DownLoadFileSyncCigErrorMsgEvent(int errorCode)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string message = "";
                if (errorCode == -2)
                {
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_1");
                }
                else if (errorCode == -1)
                {
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_2");
                }
                else//SyncErrorCode.CIG_ERROR_SYNC_STOP
                {
                    message = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Transfer_error_id_1");
                }
                ToolsHelperView.OpenConfirmWindow(message,ButtonType.Ok, false, "", ImageType.Alert);
                if (this.ImportDownLoadErrorEvent != null)
                {
                    this.ImportDownLoadErrorEvent();
                }
            }));
        }

        /// <summary>
        /// Changes only the status text when the transfer object reports that it has started.
        /// </summary>
        void iProgress_DownLoadFileStartProgressEvent()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("ImportSync_id_12");
            }));
        }

        /// <summary>
        /// Shows the message and raises ImportDownLoadErrorEvent for each file error reported by
        /// the transfer object.
        /// </summary>
        void iProgress_DownLoadFileFileErrorMessageEvent(string messID, params object[] parms)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = GetMessageText(messID, parms);
                if (this.ImportDownLoadErrorEvent != null)
                {
                    this.ImportDownLoadErrorEvent();
                }
            }));
        }

        /// <summary>
        /// 导入lib文件=track创建成功，导入成功数增加
        /// </summary>
        /// <param name="track"></param>
        void iProgress_DownLoadFileTrackCreateCompletedEvent(object track)
        {
            this.SuccessCount += 1;
        }

        /// <summary>
        /// 文件传输完成
        /// </summary>
        /// <param name="messID">信息ID</param>
        /// <param name="parms">参数</param>
        void iProgress_DownLoadFileFileProgressCompleteEvent(string messID, params object[] parms)
        {
            if (parms != null && parms.Count() > 1 && parms[1] != null)
            {
                ToolsHelperView.OpenSyncHelpWindow();
            }

            iProgress.ProgressValueEvent -= new AbstractProgress.ProgressValueHandler(iProgress_DownLoadFileProgressValueEvent);
            iProgress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_DownLoadFileFileProgressCompleteEvent);
            iProgress.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(iProgress_DownLoadFileFileErrorMessageEvent);
            iProgress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(iProgress_DownLoadFileTrackCreateCompletedEvent);
            PrepareImport prepareImport = PrepareImport.getInstence();
            prepareImport.PrepareTracks.Clear();
            prepareImport.PreparePlaylists.Clear();
            if (this.ImportDownLoadCompletedEvent != null)
            {
                this.ImportDownLoadCompletedEvent();
            }          
        }

        /// <summary>
        /// 分析将要导入的文件
        /// </summary>
        private void AnalyseDownLoadImportFiles()
        {
            // Preparation runs on its own thread; the next step happens in
            // prepareImport_PrepareCompleteEvent, not after PrepareImportTracks returns.
            _nodes = this.ConvertViewEnum();
            ToolsHelper.SysLog.LogMessager.WriteInfo("Analyse type:DownLoadFile");
            this.TransferMsg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("iCloud_id_14");
            Thread th = new Thread(o =>
            {
                ProgramValidTools proTool = ProgramValidTools.getInstance();
                PrepareImport prepareImport = PrepareImport.getInstence();
                prepareImport.InitPrepareData(_nodes, targetPod);
                prepareImport.NoticeMessageEvent += new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);
                // Both handlers are removed at the start of prepareImport_PrepareCompleteEvent, so
                // each preparation triggers that handler once.
                prepareImport.PrepareCompleteEvent +=new PrepareImport.PrepareCompleteHandler(prepareImport_PrepareCompleteEvent);
                prepareImport.PrepareImportTracks(downloadFilePath);
            });

            th.Name = "ImportDownLoadThread";
            th.Start();
        }

        /// <summary>
        /// Same convert-or-transfer choice as the main flow; a skip raises
        /// ImportDownLoadCompletedEvent without transferring anything.
        /// </summary>
        private void prepareImport_PrepareCompleteEvent()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            prepareImport.NoticeMessageEvent -= new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);
            prepareImport.PrepareCompleteEvent -= new PrepareImport.PrepareCompleteHandler(prepareImport_PrepareCompleteEvent);
            if (!IsSkip)
            {
                if (prepareImport.ConvertTracks.Count > 0)
                {
                    if (!ConvertDownLoadMediaFiles())
                    {
                        ImportDownLoadTrackFile();
                    }
                }
                else
                {
                    LogMessager.WriteInfo("no need convert file.");
                    ImportDownLoadTrackFile();
                }
            }
            else
            {
                if (this.ImportDownLoadCompletedEvent != null)
                {
                    this.ImportDownLoadCompletedEvent();
                }
            }
        }

        /// <summary>
        /// 传输文件
        /// </summary>
        private void ImportDownLoadTrackFile()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            if (_convertCount < 0)
            {
                _convertCount = 0;
            }
            // Counts tracks, apps and any encodes still unfinished. After all encodes finish,
            // _convertCount is 0, so 2 tracks and no apps give 2. Apps are only counted here; this
            // flow never installs them.
            TotalCount = prepareImport.PrepareTracks.Count + prepareImport.TransApps.Count + _convertCount;
            LogMessager.WriteInfo("ImportTrackFile method.import count:" + TotalCount);
            if (prepareImport.PrepareTracks != null && prepareImport.PrepareTracks.Count>0)
            {
                foreach (var item in prepareImport.PrepareTracks)
                {
                    if (item != null)
                    {
                        TotalSize += item.fileSize;
                    }
                }
            }
            // With no tracks, for example when every conversion failed, the flow completes at
            // once.
            if (prepareImport.PrepareTracks.Count > 0)
            {
                TransferDownLoadMedia();
            }
            else
            {
                if (this.ImportDownLoadCompletedEvent != null)
                {
                    this.ImportDownLoadCompletedEvent();
                }
               
            }
        }
        /// <summary>
        /// 媒体传输
        /// </summary>
        private void TransferDownLoadMedia()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            // Set here because this flow does not pass through ImportTrackFile, where the main
            // flow sets it.
            ProgramCaches.getInstence().IsAirSyncing = true;
            if (CheckIsSyncDevice())
            {
                if (prepareImport.PreparePlaylist)
                {
                    iProgress = new AirSync(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    iProgress = new AirSync(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }
            else
            {
                if (prepareImport.PreparePlaylist)
                {
                    iProgress = new FileImporter(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    iProgress = new FileImporter(this.targetPod, SyncCtrType.Manual, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }

            iProgress.ProgressValueEvent += new AbstractProgress.ProgressValueHandler(iProgress_DownLoadFileProgressValueEvent);
            iProgress.SyncCigErrorMsgEvent += new AbstractProgress.SyncCigErrorMsgHandler(iProgress_DownLoadFileSyncCigErrorMsgEvent);
            iProgress.StartProgressEvent += new AbstractProgress.StartProgressHandler(iProgress_DownLoadFileStartProgressEvent);
            iProgress.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(iProgress_DownLoadFileFileErrorMessageEvent);
            iProgress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(iProgress_DownLoadFileTrackCreateCompletedEvent);
            iProgress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(iProgress_DownLoadFileFileProgressCompleteEvent);

            bool isTransferFinished = iProgress.startProgress();
            if (isTransferFinished == false)
            {
                iProgress_DownLoadFileFileProgressCompleteEvent(null, null);
            }

        }
        /// <summary>
        /// 转换媒体文件
        /// </summary>
        /// <returns></returns>
        private bool ConvertDownLoadMediaFiles()
        {
            // Unlike ConvertMediaFiles, a missing encoder records no failures, and the flow then
            // transfers only files already prepared.
            PrepareImport prepareImport = PrepareImport.getInstence();
            if (CheckNeedConvert() == false)
            {
                LogMessager.WriteInfo("ffmpeg.static.exe not find");
                return false;
            }
            LogMessager.WriteInfo("Convert track file .Need convert count:" + prepareImport.ConvertTracks.Count);
            MediaConverter converter = MediaConverter.getInstence();
            // Every track is queued with the last argument false, whatever its media type.
            for (int i = 0; i < prepareImport.ConvertTracks.Count; i++)
            {
                NewTrack track = prepareImport.ConvertTracks[i];
                if (IsSkip)/*文件用户跳过的情况*/
                {
                    break;
                }
                else
                {
                    this.CheckSuspendThread();
                }

                converter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert,/*表示支持视频转换*/
                                                    prepareImport.SupportAudioConvert,/*表示支持音频转换*/
                                                    prepareImport.SupportVideo,
                                                    prepareImport.SupportAudio,
                                                   false);
            }

            // Returns true only after encoding has started; ImportDownLoadTrackFile then runs from
            // OnDownLoadAllEncodeFinishedEvent.
            if (converter.ConvertDescrQueue.Length > 0 && IsSkip == false)
            {
                _convertCount = converter.ConvertDescrQueue.Length;
                converter.EncodeProgressEvent += new MediaConverter.EncodeProgressHandler(OnDownLoadEncodeProgressEvent);
                converter.EncodeFinishedEvent += new MediaConverter.EncodeFinishedHandler(OnDownLoadEncodeFinishedEvent);
                converter.EncodeProgressMessageEvent += new MediaConverter.EncodeProgressMessageHandler(OnDownLoadEncodeProgressMessageEvent);
                converter.EncodePopupEvent += new MediaConverter.EncodePopupHandler(OnDownLoadEncodePopupEvent);
                converter.AllEncodeFinishedEvent += new MediaConverter.AllEncodeFinishedHandler(OnDownLoadAllEncodeFinishedEvent);
                try
                {
                    converter.CleanConvertThumbnail();
                    converter.ConvertMedia();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    OnDownLoadAllEncodeFinishedEvent(null);
                }
            }
            else
            {
                LogMessager.WriteInfo("MediaConverter object ConvertDescrQueue colle lentgh <=0");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends the current file's percent as a fraction with false; 50 becomes 0.5.
        /// </summary>
        private void OnDownLoadEncodeProgressEvent(string FileName, double SingleProgressValue)
        {
            double value = Math.Round(SingleProgressValue/100 , 4);
            if (this.ImportDownLoadProgressValueEvent != null)
            {
                this.ImportDownLoadProgressValueEvent(value,false);
            }
        }
        /// <summary>
        /// Only successful encodes are added for transfer, but every finished encode lowers
        /// _convertCount.
        /// </summary>
        void OnDownLoadEncodeFinishedEvent(bool Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog, MediaTypeEnum convertMediaType)
        {
            if (Success)
            {
                PrepareImport.getInstence().PrepareConvertSingleFile(EncodedMediaPath, ThumbnailPath, convertMediaType);
            }
            _convertCount--;
        }
        /// <summary>
        /// Any popup from the converter becomes ImportDownLoadErrorEvent; its message and level are
        /// not passed on.
        /// </summary>
        private void OnDownLoadEncodePopupEvent(string messID, SyncLibrary.CommonEnum.ErrorLevelEnum errLevel, params object[] parms)
        {
            if (this.ImportDownLoadErrorEvent != null)
            {
                this.ImportDownLoadErrorEvent();
            }
        }
        private void OnDownLoadEncodeProgressMessageEvent(string fileName)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = fileName;
            }));
        }

        /// <summary>
        /// Mirrors OnAllEncodeFinishedEvent for the download handlers, then counts and transfers
        /// the prepared tracks.
        /// </summary>
        private void OnDownLoadAllEncodeFinishedEvent(string messID, params object[] parms)
        {
            TransferProgress = _probarWidth;
            LogMessager.WriteInfo("OnAllEncodeFinishedEvent method.all files convert complete.");
            MediaConverter converter = MediaConverter.getInstence();
            converter.EncodePopupEvent -= new MediaConverter.EncodePopupHandler(OnDownLoadEncodePopupEvent);
            converter.EncodeProgressEvent -= new MediaConverter.EncodeProgressHandler(OnDownLoadEncodeProgressEvent);
            converter.EncodeFinishedEvent -= new MediaConverter.EncodeFinishedHandler(OnDownLoadEncodeFinishedEvent);
            converter.AllEncodeFinishedEvent -= new MediaConverter.AllEncodeFinishedHandler(OnDownLoadAllEncodeFinishedEvent);
            converter.EncodeProgressMessageEvent -= new MediaConverter.EncodeProgressMessageHandler(OnDownLoadEncodeProgressMessageEvent);
            GC.Collect();
            ImportDownLoadTrackFile();
        }
        #endregion
    }
}
