#nullable disable warnings
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.DownLoadMedia;
using AndroidTransfer.View.ViewControl.DownLoadFunc;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using SyncLibrary;
using SyncLibrary.Converter.FFMPEGEncoderAsync;
using SyncLibrary.Converter.MediaEntity;
using SyncLibrary.Converter.MediaInfo;
using SyncLibrary.Parsers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.MediaInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using VideoDownload;
using VideoDownload.EventHandle;
using VideoDownload.Model;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia
{
    /// <summary>
    /// Bindable state lives in properties whose setters raise OnPropertyChanged with the property
    /// name as a literal string, so a renamed property needs its string changed too or its bindings
    /// stop updating.
    /// </summary>
    public class AnalyzeMediaViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by SwitchToCompletePanel: true when the completion text was stored in the view's
        /// tempTextBlock to be shown later, false when the user is already looking at the open
        /// analyze panel of the download view.
        /// </summary>
        public bool isShowDownLoadComplete;
        /// <summary>
        /// Folder for thumbnails of download-list rows; OnCommandDownload copies a chosen item's
        /// thumbnail here so it survives the clearing of the search cache.
        /// </summary>
        string pathDownloadThumbnial;
        /// <summary>
        /// Subfolder of pathDownloadThumbnial for search-result thumbnails; ClearCache empties it
        /// when the view model is built and GetVideoThumb saves GUID-named images into it.
        /// </summary>
        string pathSearchThumbnial;

        private string _downloadListCountTips;
        /// <summary>
        /// Text for the download list button; SetDownloadListCountTipText is the only code that
        /// sets it, choosing the singular or plural resource.
        /// </summary>
        public string DownloadListCountTips
        {
            get
            {
                return _downloadListCountTips;
            }
            set
            {
                _downloadListCountTips = value;
                this.OnPropertyChanged("DownloadListCountTips");
            }
        }

        /// <summary>
        /// Folder for the Downloads target and for every device-bound download; InitDownLoadType
        /// fills it from ToolsHelperView.GetDownLoadTempPath.
        /// </summary>
        private string videoTempSavePath = ""; 
        /// <summary>
        /// Full path of DownloadHistory.plist in the media cache folder; every history read and
        /// write goes through this single file.
        /// </summary>
        private string videoConfigPath = "";

        /// <summary>
        /// The owning control. Code below drives its panels, animations, scroll bar and tip text
        /// directly, and several methods dereference it without a null check.
        /// </summary>
        private AndroidTransfer.View.ViewControl.DownLoadFunc.AnalyzeMediaControl _downloadManageView;

        /// <summary>
        /// Target for new downloads; InitDownLoadType starts it at Downloads, and device disconnect
        /// handlers move it back to Downloads.
        /// </summary>
        public DownLoadToModel CurrentDownLoadType;
        /// <summary>
        /// Entity whose link is being fetched; FechURLCallback and ErrorCallback compare its Guid
        /// with the callback's guid to drop results of older fetches, and clear it once they handle
        /// a match.
        /// </summary>
        VideoEntity CurrentAnalyzeModel;

        /// <summary>
        /// Downloads finished since the completion panel last appeared; DownProgressCallback loads
        /// and increments it and SwitchToCompletePanel resets it to zero once it reaches the
        /// activity threshold.
        /// </summary>
        int successDownLoadCount;

        /// <summary>
        /// Timer made by ControlCancelAnalyzeVisibiliy for each search; a successful search stops
        /// the most recent one.
        /// </summary>
        private DispatcherTimer _waitDispatcher;

        /// <summary>
        /// Process id from an Anytrans_anlyzing_pid message, or -1 when the text in that message
        /// did not parse as an integer.
        /// </summary>
        private int _currentAnalyzeProcessID = -1;

        /// <summary>
        /// Re-entry counter for OnCommandDownload; while one click is handled, the count rises
        /// above one and further clicks return at once.
        /// </summary>
        private int clickCount;


        #region 属性定义
        /// <summary>
        /// Pixel width of a row's progress bar. A progress p from 0 to 1 gives a fill width of 224
        /// p and a background left margin of -224 + 224 p, so p = 0.5 yields width 112 and margin
        /// -112.
        /// </summary>
        private int _probarWidth = 224;

        private bool _isURLTextboxEnabled = true;
        /// <summary>
        /// 连接按钮是否可点击
        /// </summary>
        public bool IsURLTextboxEnabled
        {
            get
            {
                return _isURLTextboxEnabled;
            }
            set
            {
                this._isURLTextboxEnabled = value;
                this.OnPropertyChanged("IsURLTextboxEnabled");
            }
        }

        /// <summary>
        /// 是否没有数据
        /// </summary>
        private Visibility _isHasData = Visibility.Collapsed;
        /// <summary>
        /// Visible means the download list is empty. The setter keeps IsHasBorder as the opposite
        /// value, so the empty image and the bordered list never show together.
        /// </summary>
        public Visibility IsHasData
        {
            get
            {
                return _isHasData;
            }
            set
            {
                _isHasData = value;
                if (_isHasData == Visibility.Visible)
                {
                    IsHasBorder = Visibility.Collapsed;
                }
                else
                {
                    IsHasBorder = Visibility.Visible;
                }
                this.OnPropertyChanged("IsHasData");
            }
        }

        private Visibility _isHasBorder;
        public Visibility IsHasBorder
        {
            get
            {
                return _isHasBorder;
            }
            set
            {
                _isHasBorder = value;
                this.OnPropertyChanged("IsHasBorder");
            }
        }


        private string _currentDownLoadStr;
        /// <summary>
        /// Display name of CurrentDownLoadType; every place that changes the target here sets both
        /// so the menu text matches the real target.
        /// </summary>
        public string CurrentDownLoadStr
        {
            get
            {
                return _currentDownLoadStr;
            }
            set
            {
                _currentDownLoadStr = value;
                this.OnPropertyChanged("CurrentDownLoadStr");
            }
        }


        private Visibility _backimgVisibility = Visibility.Collapsed;
        /// <summary>
        /// 初始化页面url和download列表和背景图片显示
        /// </summary>
        private Visibility _webURLVisibility = Visibility.Collapsed;
        /// <summary>
        /// url输入面板显示
        /// </summary>
        public Visibility WebURLVisibility
        {
            get
            {
                return _webURLVisibility;
            }
            set
            {
                _webURLVisibility = value;
                this.OnPropertyChanged("WebURLVisibility");
            }
        }

        private Visibility _analyzeListVisibility = Visibility.Collapsed;
        /// <summary>
        /// 资源列表显示
        /// </summary>
        public Visibility AnalyzeListVisibility
        {
            get
            {
                return _analyzeListVisibility;
            }
            set
            {
                _analyzeListVisibility = value;
                this.OnPropertyChanged("AnalyzeListVisibility");
            }
        }
        /// <summary>
        /// 初始化页面url和download列表背景图片显示
        /// </summary>
        public Visibility BackimgVisibility
        {
            get
            {
                return _backimgVisibility;
            }
            set
            {
                _backimgVisibility = value;
                this.OnPropertyChanged("BackimgVisibility");
            }
        }

        private Visibility _cancelAnalyzeBtnVisibility = Visibility.Hidden;
        /// <summary>
        /// 查询分析资源取消按钮显示
        /// </summary>
        public Visibility CancelAnalyzeBtnVisibility
        {
            get
            {
                return _cancelAnalyzeBtnVisibility;
            }
            set
            {
                _cancelAnalyzeBtnVisibility = value;
                this.OnPropertyChanged("CancelAnalyzeBtnVisibility");
            }
        }

        private string _downLoadTxtTips;
        /// <summary>
        /// 下载页面提示
        /// </summary>
        public string DownLoadTxtTips
        {
            get
            {
                return _downLoadTxtTips;
            }
            set
            {
                _downLoadTxtTips = value;
                this.OnPropertyChanged("DownLoadTxtTips");
            }
        }

        /// <summary>
        /// 转移提示文字
        /// </summary>
        private string _downLoadCompleteDescriptTips;
        public string DownLoadCompleteDescriptTips
        {
            get
            {
                return _downLoadCompleteDescriptTips;
            }
            set
            {
                _downLoadCompleteDescriptTips = value;
                this.OnPropertyChanged("DownLoadCompleteDescriptTips");
            }
        }

        private MediaDetailModel selectedMedia;
        public MediaDetailModel SelectedMedia
        {
            get
            {
                return selectedMedia;
            }
            set
            {
                selectedMedia = value;
                this.OnPropertyChanged("SelectedMedia");
            }
        }

        private bool isLoadingData;
        /// <summary>
        /// While true, the setter disables the URL box and the back button and clears IsNoData, so
        /// a running fetch or search never shows the no-result message; setting false re-enables
        /// both controls but leaves IsNoData as it is.
        /// </summary>
        public bool IsLoadingData
        {
            get
            {
                return isLoadingData;
            }
            set
            {
                IsURLTextboxEnabled = !value;
                IsBackEnabled = !value;
                isLoadingData = value;
                if (value)
                {
                    IsNoData = false;
                }
                OnPropertyChanged("IsLoadingData");
            }
        }

        private bool isBackEnabled = true;
        /// <summary>
        /// 返回按钮是否可点击
        /// </summary>
        public bool IsBackEnabled
        {
            get
            {
                return isBackEnabled;
            }
            set
            {
                isBackEnabled = value;
                OnPropertyChanged("IsBackEnabled");
            }
        }

        private bool isNoData;
        public bool IsNoData
        {
            get
            {
                return isNoData;
            }
            set
            {
                isNoData = value;
                OnPropertyChanged("IsNoData");
            }
        }

        private bool isHasNextPage;
        public bool IsHasNextPage
        {
            get
            {
                return isHasNextPage;
            }
            set
            {
                isHasNextPage = value;
                OnPropertyChanged("IsHasNextPage");
            }
        }

        private string searchResultErrokKey;
        /// <summary>
        /// Holds a resource key, not text. Each get looks the key up again, so the shown message
        /// follows the current language whenever the binding re-reads it.
        /// </summary>
        public string SearchResultError
        {
            get
            {
                return LanguageResManager.GetResourceValue(searchResultErrokKey);
            }
            set
            {
                searchResultErrokKey = value;
                OnPropertyChanged("SearchResultError");
            }
        }

        private string _allListSizeStr = "--MB";
        /// <summary>
        /// Formatted total size of successful downloads. The setter also sends the text and the
        /// current row count to the view's tip, so the tip changes whenever the total is
        /// reformatted.
        /// </summary>
        public string AllListSizeStr
        {
            get
            {
                return _allListSizeStr;
            }
            set
            {
                _allListSizeStr = value;
                _downloadManageView?.UpdateTips(_allListSizeStr,VideoProcessList.Count);
                this.OnPropertyChanged("AllListSizeStr");
            }
        }

        private long _allListSize;
        /// <summary>
        /// Byte total of rows in Success state: ReadDownLoadedVideo rebuilds it from the history,
        /// UpdateVideoInfo adds a finished row and VideoProcessList_CollectionChanged subtracts a
        /// removed successful row.
        /// </summary>
        public long AllListSize
        {
            get
            {
                return _allListSize;
            }
            set
            {
                _allListSize = value;
                this.OnPropertyChanged("AllListSize");
            }
        }

        /// <summary>
        /// 搜索的视频列表
        /// </summary>
        private ObservableCollection<VideoEntity> _videoList = new ObservableCollection<VideoEntity>();
        /// <summary>
        /// Search results; a new search clears it and SearchVideo_SearchCallback refills it, each
        /// entity getting a fresh Guid.
        /// </summary>
        public ObservableCollection<VideoEntity> VideoList
        {
            get
            {
                return _videoList;
            }
            set
            {
                _videoList = value;
                this.OnPropertyChanged("VideoList");
            }
        }

        /// <summary>
        /// Download rows, newest first because OnCommandDownload inserts at index 0; history rows
        /// keep the plist's dictionary order.
        /// </summary>
        private ObservableCollection<VideoProcess> _videoProcessList = new ObservableCollection<VideoProcess>();
        /// <summary>
        /// url下载列表
        /// </summary>
        public ObservableCollection<VideoProcess> VideoProcessList
        {
            get
            {
                return _videoProcessList;
            }
            set
            {
                _videoProcessList = value;
                this.OnPropertyChanged("VideoProcessList");
            }
        }

        private ObservableCollection<DownLoadToModel> _downLoadToType = new ObservableCollection<DownLoadToModel>();
        /// <summary>
        /// The four targets built by InitDownLoadType, in the order Documents, Downloads, Desktop,
        /// Other; disconnect handlers look up the Downloads entry here by type.
        /// </summary>
        public ObservableCollection<DownLoadToModel> DownLoadToType
        {
            get
            {
                return _downLoadToType;
            }
            set
            {
                _downLoadToType = value;
                this.OnPropertyChanged("DownLoadToType");
            }
        }

        private ObservableCollection<InternetURLModel> _internetWebUrlList = new ObservableCollection<InternetURLModel>();
        public ObservableCollection<InternetURLModel> InternetWebUrlList
        {
            get
            {
                return _internetWebUrlList;
            }
            set
            {
                _internetWebUrlList = value;
                this.OnPropertyChanged("InternetWebUrlList");
            }
        }

        #endregion


        /// <summary>
        /// Shared fetch manager instance. Its error and fetch events are hooked once in the
        /// constructor and serve every FetchURL call made through DownloadCommandMethod.
        /// </summary>
        VideoDownloadManager vdManager = VideoDownloadManager.instance;

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="downloadManageView"></param>
        public AnalyzeMediaViewModel(AndroidTransfer.View.ViewControl.DownLoadFunc.AnalyzeMediaControl downloadManageView)
        {
            // Sets up targets and cache folders, starts loading the history and hooks device,
            // theme and fetch events. The view is stored before AsycRead runs because loading the
            // history sets AllListSizeStr, whose setter updates that view's tip.
            DownLoadTxtTips = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips2");
            

            // Builds the targets first so CurrentDownLoadType and videoTempSavePath are set before
            // anything creates a row.
            InitDownLoadType();

            string downloadCacheFolder = ToolsHelperView.GetMediaDownLoadCacheFolder();
            // Creates the Thumbnail folder and its Cache subfolder when missing, since later
            // copies into them and ClearCache's re-creation assume the parent exists.
            pathDownloadThumbnial = Path.Combine(downloadCacheFolder, "Thumbnail");
            
            if (!Directory.Exists(pathDownloadThumbnial))
            {
                Directory.CreateDirectory(pathDownloadThumbnial);
            }

            pathSearchThumbnial = Path.Combine(pathDownloadThumbnial, "Cache");
            if (!Directory.Exists(pathSearchThumbnial))
            {
                Directory.CreateDirectory(pathSearchThumbnial);
            }
            
            videoConfigPath = Path.Combine(downloadCacheFolder, "DownloadHistory.plist");
            
            if (downloadManageView != null)
            {
                _downloadManageView = downloadManageView;
            }
            
            // Starts the history load on a pool thread; the list itself fills later on the UI
            // thread.
            AsycRead();
            // Android disconnects arrive through the device monitor of the cached
            // MoveToiOSViewModel; when that view model is not cached yet, no disconnect handler is
            // attached here.
            MoveToiOSViewModel moveToIOSData = ProgramCaches.getInstence().MoveToiOSVM;
            if (moveToIOSData != null)
            {
                moveToIOSData._deviceMonitor.ARDeviceDisconnectEvent += _deviceMonitor_ARDeviceDisconnectEvent;
            }

            // Keeps the size total and list tip in step with row removals and other list changes.
            VideoProcessList.CollectionChanged += VideoProcessList_CollectionChanged;

            RadioNotification radioNotification = RadioNotification.getInstence();
            radioNotification.ConnectdeviceEvent += radioNotification_ConnectdeviceEvent;
            radioNotification.SwitchThemeEvent += radioNotification_SwitchThemeEvent;

            // Empties the search thumbnail folder in the background so images from an earlier run
            // are dropped.
            ClearCache();
            // Both manager events report by guid; the handlers match it against
            // CurrentAnalyzeModel or a row's UniqueID.
            vdManager.errorEvent += new VideoDownloadManager.ErrorEventHandler(ErrorCallback);
            vdManager.fetchURLEvent += new VideoDownloadManager.FechURLEventHandler(FechURLCallback);
        }

        private void DeviceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals matter: each removed iOS-device entry passes its serial number to
            // radioNotification_DisconnectDeviceEvent, and entries of other menu types are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DeviceDataViewModel item in e.OldItems)
                {
                    DeviceDataViewModel deviceData = item as DeviceDataViewModel;
                    if (deviceData != null && deviceData.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        radioNotification_DisconnectDeviceEvent(deviceData._ipod.DeviceInfo?.SerialNumber);
                    }
                }
            }
        }

        private void _deviceMonitor_ARDeviceDisconnectEvent(ARDeviceInfo deviceInfo)
        {
            // Moves every row that targets the lost Android device to the Downloads target and
            // sets the current target back to Downloads. A row's own ToAndroidDeviceObject is
            // checked first and its target's object second.
            string serialNumber = deviceInfo?.SerialNumber;
            // Without a serial number there is nothing to match, so the event is dropped.
            if (serialNumber == null) return;

            // Runs on the UI thread because it changes rows and bound target properties.
            FunctionInvoke.InvokeByMainThread(() =>
            {
                List<VideoProcess> tmpModelList = _videoProcessList.ToList().FindAll(p =>
                {
                    bool isFind = false;
                    if (p.DownloadTypeModel != null && p.DownloadTypeModel.DownloadType == DownLoadType.Device)
                    {
                        ARDeviceInfo devInfo = p.ToAndroidDeviceObject;
                        if (devInfo == null)
                        {
                            devInfo = p.DownloadTypeModel.ToAndroidDeviceObject;
                        }
                        if (devInfo.SerialNumber == serialNumber)
                        {
                            isFind = true;
                        }
                    }
                    return isFind;
                });
                // FindAll returns a list, empty when nothing matched, never null, so this block
                // runs on every disconnect and the current target returns to Downloads even if no
                // row pointed at the device.
                if (tmpModelList != null)
                {
                    foreach (VideoProcess vModel in tmpModelList)
                    {
                        vModel.DownloadTypeModel.DownloadType = DownLoadType.Downloads;
                    }
                    DownLoadToModel mode = DownLoadToType.ToList().Find(downloadType => downloadType.DownloadType == DownLoadType.Downloads);
                    CurrentDownLoadType = mode;
                    CurrentDownLoadStr = mode.DisplayType;
                }
            });

            // Rebuilds the target menu so the lost device no longer appears in it.
            _downloadManageView?.CreateCategoryMenuItems();

            // Second check for a target tied to a ToDeviceObject with the same serial number,
            // which also falls back to Downloads.
            if (CurrentDownLoadType != null && CurrentDownLoadType.ToDeviceObject != null && CurrentDownLoadType.ToDeviceObject.DeviceInfo.SerialNumber == serialNumber)
            {
                DownLoadToModel mode = DownLoadToType.ToList().Find(downloadType => downloadType.DownloadType == DownLoadType.Downloads);
                CurrentDownLoadType = mode;
                CurrentDownLoadStr = mode.DisplayType;
            }         
        }

        private void VideoProcessList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals subtract the sizes of removed Success rows and reformat the total; for
            // example a 300 MB total minus a removed successful 100 MB row becomes 200 MB. Failed
            // rows never counted, so they subtract nothing.
            if (NotifyCollectionChangedAction.Remove == e.Action)
            {
                foreach (VideoProcess videoProcess in e.OldItems)
                {
                    VideoProcess video = videoProcess as VideoProcess;
                    if (video != null)
                    {
                        if (video.DownloadState == DownLoadMeidaState.Success)
                        {
                            AllListSize -= video.FileSize;
                        }
                    }
                }
                AllListSizeStr = ToolsHelperView.GetFileSizeString(AllListSize, 0,false);
            }
            else
            {
                // Adds, moves and resets only refresh the tip with the existing size text and the
                // new count; the total is left unchanged.
                if (!string.IsNullOrEmpty(AllListSizeStr))
                {
                    _downloadManageView?.UpdateTips(AllListSizeStr, (sender as ObservableCollection<VideoProcess>).Count);
                }                
            }
        }

        private void ClearCache()
        {
            // Deletes and re-creates the search thumbnail folder on a task; a folder in use or
            // missing only logs the error.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                try
                {
                    Directory.Delete(pathSearchThumbnial, true);
                    Directory.CreateDirectory(pathSearchThumbnial);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Media download clear cache failed, message: " + ex.Message);
                }
            });
        }

        private void radioNotification_SwitchThemeEvent()
        {
            // The default image is looked up again after a theme switch and given only to results
            // still flagged IsDefaultImage, so loaded thumbnails stay.
            if (VideoList != null && VideoList.Count > 0)
            {
                BitmapImage Resource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadVideoDefaultImage")));
                
                foreach(VideoEntity video in VideoList)
                {
                    if (video.IsDefaultImage)
                    {
                        video.MediaIcon = Resource;
                    }
                }
            }

            // Refreshes the empty-state flag, the main window download indicator and the list tip.
            ControlMainWindowDisplay();
        }

        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {           
            // Rebuilds the target menu, then moves the current target back to Downloads if it was
            // the removed device.
            _downloadManageView?.CreateCategoryMenuItems();

            if(CurrentDownLoadType != null && CurrentDownLoadType.ToDeviceObject != null && CurrentDownLoadType.ToDeviceObject.DeviceInfo.SerialNumber == serialNumber)
            {
                DownLoadToModel mode = DownLoadToType.ToList().Find(downloadType => downloadType.DownloadType == DownLoadType.Downloads);
                CurrentDownLoadType = mode;
                CurrentDownLoadStr = mode.DisplayType;
            }
        }

        private void radioNotification_ConnectdeviceEvent(IPod ipod)
        {
            // A new device only needs to show up in the target menu; no row changes.
            _downloadManageView?.CreateCategoryMenuItems();
        }
       
        public void InitDownLoadType()
        {            
            // Clears the list first, so calling this again rebuilds the four targets rather than
            // adding duplicates.
            DownLoadToType.Clear();
            videoTempSavePath = ToolsHelperView.GetDownLoadTempPath();
            // Current target text starts as the Downloads name to match the default target set
            // below.
            CurrentDownLoadStr = LanguageResManager.GetResourceValue("downloadVideoPath_Download");

            DownLoadToModel documentsTarget = new DownLoadToModel();
            documentsTarget.ResourceKeyName = "downloadVideoPath_Document";
            documentsTarget.DisplayType = LanguageResManager.GetResourceValue(documentsTarget.ResourceKeyName);
            documentsTarget.DownloadType = DownLoadType.Documents;
            // Documents uses the user's personal documents folder.
            documentsTarget.DownLoadPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            DownLoadToType.Add(documentsTarget);

            DownLoadToModel downloadsTarget = new DownLoadToModel();
            downloadsTarget.ResourceKeyName = "downloadVideoPath_Download";
            downloadsTarget.DisplayType = LanguageResManager.GetResourceValue(downloadsTarget.ResourceKeyName);
            downloadsTarget.DownloadType = DownLoadType.Downloads;
            // Downloads points at the app's temp download folder and becomes the default target.
            downloadsTarget.DownLoadPath = videoTempSavePath;
            CurrentDownLoadType = downloadsTarget;
            DownLoadToType.Add(downloadsTarget);           

            DownLoadToModel desktopTarget = new DownLoadToModel();
            desktopTarget.ResourceKeyName = "downloadVideoPath_Desk";
            desktopTarget.DisplayType = LanguageResManager.GetResourceValue(desktopTarget.ResourceKeyName);
            desktopTarget.DownloadType = DownLoadType.Desktop;
            desktopTarget.DownLoadPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DownLoadToType.Add(desktopTarget);

            // Other gets no DownLoadPath here; a path for it has to be set before
            // CreateVideoProcess uses it.
            DownLoadToModel otherTarget = new DownLoadToModel();
            otherTarget.ResourceKeyName = "MenuItem_id_30";
            otherTarget.DisplayType = LanguageResManager.GetResourceValue(otherTarget.ResourceKeyName);
            otherTarget.DownloadType = DownLoadType.Other;
            DownLoadToType.Add(otherTarget);
        }

        public delegate void AysnDownloadDelegate();
        /// <summary>
        /// 异步操作
        /// </summary>
        public void AsycRead()
        {
            // Runs ReadDownLoadedVideo through the delegate's BeginInvoke, which queues it on a
            // thread-pool thread, and passes the delegate as state so ReadComplete can end the
            // call.
            AysnDownloadDelegate d = new AysnDownloadDelegate(ReadDownLoadedVideo);
            d.BeginInvoke(new AsyncCallback(ReadComplete), d);
        }

        private void ReadComplete(IAsyncResult result)
        {
            // EndInvoke completes the asynchronous call and rethrows on this callback thread any
            // exception ReadDownLoadedVideo raised.
            AysnDownloadDelegate dd = result.AsyncState as AysnDownloadDelegate;
            if (dd != null)
            {
                dd.EndInvoke(result);
            }
        }

        private void IsDownLoadSuccess(Dictionary<string, object> data)
        {
            // Keeps each history file that is marked Success and still exists, and deletes every
            // other file in directoryPath. For example, with a.mp4 Success and present, b.mp4
            // Fail, and c.tmp untracked, both b.mp4 and c.tmp are deleted.
            List<string> downloadPaths = new List<string>();
            string directoryPath = string.Empty;
            if (data != null && data.Count > 0)
            {
                foreach (KeyValuePair<string, object> info in data)
                {
                    VideoProcess vProcess = new VideoProcess();
                    vProcess.UniqueID = info.Key;
                    Dictionary<string, object> infoData = info.Value as Dictionary<string, object>;
                    if (infoData != null && infoData.Values.Count > 0)
                    {
                        if (infoData.ContainsKey("VideoDirectoryPath"))
                        {
                            // directoryPath ends as the VideoDirectoryPath of the last entry that
                            // has one, so only that folder is pruned.
                            directoryPath = vProcess.VideoDownLoadFilePath = infoData["VideoDirectoryPath"].ToString();
                        }
                        if (infoData.ContainsKey("VideoFilePath"))
                        {
                            vProcess.VideoToDevicePath = infoData["VideoFilePath"].ToString();
                        }
                        if (infoData.ContainsKey("DownLoadState") && infoData["DownLoadState"].ToString() == "Success" && File.Exists(vProcess.VideoToDevicePath))
                        {
                            downloadPaths.Add(vProcess.VideoToDevicePath);
                        }
                    }
                }
                
                // Except compares full path strings exactly, so a kept file listed under a
                // different spelling or case of the same path is still deleted.
                string[] infos = Directory.GetFiles(directoryPath);
                if (infos != null && infos.Count() > 0)
                {
                    foreach (string filePath in infos.ToList().Except(downloadPaths.ToList()).ToList())
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
        }

        public void ReadDownLoadedVideo() 
        {
            // Reads and parses the plist on the calling pool thread, then builds every row on the
            // UI thread because VideoProcessList is bound.
            object downLoadData = ReadDownLoadConfigPlist();
            FunctionInvoke.InvokeByMainThread(() =>
            {
                // Clearing first means a reload replaces the list rather than appending
                // duplicates.
                VideoProcessList.Clear();
                Dictionary<String, Object> configInfo = null;
                // A missing history file leaves the list empty and only updates the tips and empty
                // state below.
                if (!string.IsNullOrEmpty(videoConfigPath) && File.Exists(videoConfigPath))
                {
                    if (downLoadData != null && downLoadData is Dictionary<string, object>)
                    {
                        configInfo = downLoadData as Dictionary<string, object>;
                        if (configInfo != null)
                        {
                            // The total is rebuilt from scratch and only Success rows whose file
                            // still exists add to it.
                            AllListSize = 0;
                            foreach (var info in configInfo)
                            {
                                // Skips the counter that ControlDownLoadConfig keeps in the same
                                // dictionary; every other key is a row's UniqueID.
                                if (info.Key == "DownloadSuccessCount")
                                {
                                    continue;
                                }

                                VideoProcess vProcess = new VideoProcess();
                                vProcess.UniqueID = info.Key;
                                Dictionary<string, object> infoData = info.Value as Dictionary<string, object>;
                                if (infoData != null)
                                {
                                    if (infoData.ContainsKey("VideoName"))
                                    {
                                        vProcess.Name = infoData["VideoName"].ToString();
                                    }
                                    if (infoData.ContainsKey("VideoSize"))
                                    {
                                        // VideoSize is parsed as whole bytes; a value that does
                                        // not parse keeps FileSize 0 and leaves SizeVisibility at
                                        // its default.
                                        vProcess.Size = infoData["VideoSize"].ToString();
                                        long fileSize = 0;
                                        if (Int64.TryParse(vProcess.Size, out fileSize))
                                        {
                                            vProcess.FileSize = fileSize;
                                            vProcess.SizeVisibility = Visibility.Visible;
                                        }
                                    }
                                    else
                                    {
                                        vProcess.SizeVisibility = Visibility.Collapsed;
                                    }
                                    if (infoData.ContainsKey("DownloadURL"))
                                    {
                                        vProcess.DownloadUrl = infoData["DownloadURL"].ToString();
                                    }
                                    if (infoData.ContainsKey("VideoDuration"))
                                    {
                                        vProcess.Duration = infoData["VideoDuration"].ToString();
                                        vProcess.DurationVisibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        vProcess.DurationVisibility = Visibility.Collapsed;
                                    }

                                    vProcess.VideoResolutionVisibility = Visibility.Collapsed;
                                    if (infoData.ContainsKey("VideoResolution"))
                                    {
                                        vProcess.CodeRate = infoData["VideoResolution"].ToString();
                                        // The text "--" marks an unknown resolution, so it stays
                                        // hidden like an empty one.
                                        if (!string.IsNullOrEmpty(vProcess.CodeRate) && vProcess.CodeRate != "--")
                                        {
                                            vProcess.VideoResolutionVisibility = Visibility.Visible;
                                        }
                                    }

                                    vProcess.FormatVisibility = Visibility.Collapsed;
                                    if (infoData.ContainsKey("Format"))
                                    {
                                        vProcess.Format = infoData["Format"].ToString();
                                        if (!string.IsNullOrEmpty(vProcess.Format))
                                        {
                                            vProcess.FormatVisibility = Visibility.Visible;
                                        }
                                    }
                                    if (infoData.ContainsKey("VideoDirectoryPath"))
                                    {
                                        vProcess.VideoDownLoadFilePath = infoData["VideoDirectoryPath"].ToString();
                                    }
                                    if (infoData.ContainsKey("VideoFilePath"))
                                    {
                                        vProcess.VideoToDevicePath = infoData["VideoFilePath"].ToString();
                                    }
                                    if (infoData.ContainsKey("ThumbnailPath"))
                                    {
                                        vProcess.Thumbnail = infoData["ThumbnailPath"].ToString();
                                    }
                                    // Success with the file present counts toward the total.
                                    // Success with the file gone becomes Fail with a
                                    // file-not-found message. Any other state, or no state key, is
                                    // Fail, which covers downloads interrupted before
                                    // UpdateVideoInfo wrote a final state.
                                    if (infoData.ContainsKey("DownLoadState"))
                                    {
                                        if (infoData["DownLoadState"].ToString() == "Success")
                                        {
                                            if (File.Exists(vProcess.VideoToDevicePath))
                                            {
                                                AllListSize += vProcess.FileSize;
                                                vProcess.DownloadState = DownLoadMeidaState.Success;
                                            }
                                            else
                                            {
                                                vProcess.Progress = LanguageResManager.GetResourceValue("SkipData_FileNotExists");
                                                vProcess.DownloadState = DownLoadMeidaState.Fail;
                                            }
                                        }
                                        else
                                            vProcess.DownloadState = DownLoadMeidaState.Fail;
                                    }
                                    else
                                        vProcess.DownloadState = DownLoadMeidaState.Fail;

                                    // Failed rows show the continue panel and state text; a
                                    // message already set, such as file-not-found, is kept and
                                    // otherwise the generic failure text is used.
                                    if (vProcess.DownloadState == DownLoadMeidaState.Fail)
                                    {
                                        if (string.IsNullOrEmpty(vProcess.Progress))
                                        {
                                            vProcess.Progress = LanguageResManager.GetResourceValue("downloadFailTips");
                                        }
                                        vProcess.progressKey = "downloadFailTips";
                                        vProcess.progressCombainString = string.Empty;
                                        vProcess.ProgressPanelVisibility = System.Windows.Visibility.Collapsed;
                                        vProcess.PermisionPanelVisibility = System.Windows.Visibility.Collapsed;
                                        vProcess.ContinuePanelVisibility = System.Windows.Visibility.Visible;
                                        vProcess.VideoInfoVisibility = System.Windows.Visibility.Collapsed;
                                        vProcess.VideoStateTextVisibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        // Successful rows show the finished layout with file
                                        // actions and media info.
                                        vProcess.ProgressPanelVisibility = System.Windows.Visibility.Collapsed;
                                        vProcess.PermisionPanelVisibility = System.Windows.Visibility.Visible;
                                        vProcess.ContinuePanelVisibility = System.Windows.Visibility.Collapsed;
                                        vProcess.VideoInfoVisibility = System.Windows.Visibility.Visible;
                                        vProcess.VideoStateTextVisibility = System.Windows.Visibility.Collapsed;
                                    }
                                    try
                                    {
                                        // The text "unknown" marks a missing thumbnail; when no
                                        // image loads the default image is used, and a failing
                                        // load only logs, leaving the icon empty.
                                        if (!string.IsNullOrEmpty(vProcess.Thumbnail) && vProcess.Thumbnail != "unknown")
                                            vProcess.MediaIcon = ImageHelper.GetDownLoadThumbnailData(vProcess.Thumbnail, 80, 130);
                                        if (vProcess.MediaIcon == null)
                                        {
                                            ImageSource Thumbnail = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadVideoDefaultImage")));
                                            vProcess.MediaIcon = Thumbnail;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LogMessager.WriteInfo("Read video artwork exception:"+e.Message);
                                    }

                                    // Each command closes over this row, so the buttons act on the
                                    // row that created them.
                                    vProcess.ToDeviceEnable = true;
                                    vProcess.DownloadFinderCommand = new RelayCommand((param) =>
                                    {
                                        OpenFolderInWindowExplor(vProcess);
                                    });
                                    vProcess.DownloadDeleteCommand = new RelayCommand((param) =>
                                    {
                                        DeleteVideoFile(vProcess);
                                    });
                                    vProcess.DownloadToDeviceCommand = new RelayCommand((param) =>
                                    {
                                        ToDevice(vProcess);
                                    });
                                    vProcess.ContinueDownloadCommand = new RelayCommand((param) =>
                                    {
                                        ContinueDownLoad(vProcess);
                                    });
                                    vProcess.CancelDownloadCommand = new RelayCommand((param) =>
                                    {
                                        CancelDownLoad(vProcess);
                                    });
                                    VideoProcessList.Add(vProcess);
                                }
                            }
                            // The size text is updated only for a positive total; an empty or
                            // all-failed history keeps the earlier text.
                            if (AllListSize > 0)
                            {
                                AllListSizeStr = ToolsHelperView.GetFileSizeString(AllListSize, 0,false);
                            }
                        }
                    }
                }
                // Tips and the empty-state image are refreshed even when no history file exists.
                this.SetDownloadListCountTipText();

                if (VideoProcessList == null || VideoProcessList.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            });
        }
        #endregion

        private Visibility _isNormalImgVisibility = Visibility.Collapsed;
        /// <summary>
        /// 搜索
        /// </summary>
        public Visibility IsNormalImgVisibility
        {
            get
            {
                return _isNormalImgVisibility;
            }
            set
            {
                _isNormalImgVisibility = value;
                this.OnPropertyChanged("IsNormalImgVisibility");
            }
        }

        private string _downloadURLPath = "";
        /// <summary>
        /// Text of the URL or keyword box; AnalyzeMediaCommand trims it in place before searching,
        /// and FechURLCallback may overwrite it with the fetched media name.
        /// </summary>
        public string DownloadURLPath
        {
            get
            {
                return _downloadURLPath;
            }
            set
            {
                _downloadURLPath = value;
                this.OnPropertyChanged("DownloadURLPath");
            }
        }

        /// <summary>
        /// When non-empty, FechURLCallback puts the fetched media name into the URL box.
        /// </summary>
        public string lastSearchText = "";

        private ICommand _analyzeCommand;
        public ICommand AnalyzeCommand
        {
            get
            {
                // Each get returns a fresh command that calls AnalyzeMediaCommand.
                return new RelayCommand((param) =>
                {
                    AnalyzeMediaCommand();
                });
            }
            set
            {
                _analyzeCommand = value;
                this.OnPropertyChanged("AnalyzeCommand");
            }
        }

        /// <summary>
        /// 分析资源命令
        /// </summary>
        public void AnalyzeMediaCommand()
        {
            // Starts a search only for non-empty text and when no fetch or search is loading;
            // otherwise it re-enables the box and hides the cancel button.
            if (!string.IsNullOrEmpty(DownloadURLPath) && !IsLoadingData)
            {
                IsLoadingData = true;
                DownloadURLPath = DownloadURLPath.Trim();
                VideoList.Clear();
                string urlRules = "^http(s)?://(www\\.)?.*";
                Match m = Regex.Match(DownloadURLPath, urlRules); // 匹配相应的URl格式字符串

                // Raising this flag makes GetVideoThumb and the result loop in
                // SearchVideo_SearchCallback stop work for the previous search.
                isStartNewSearch = true;
                SearchVideoWidthKeyWorlds(DownloadURLPath, m.Success);
            }
            else
            {
                IsURLTextboxEnabled = true;
                LogMessager.WriteInfo("Download URL Path Is Null.");
                CancelAnalyzeBtnVisibility = Visibility.Hidden;
            }
        }

        private void ControlCancelAnalyzeVisibiliy()
        {
            // Shows the cancel button if a search is still running after 10 seconds.
            _waitDispatcher = new DispatcherTimer();
            _waitDispatcher.Tick += new EventHandler(OnWaitTime);
            _waitDispatcher.Interval = TimeSpan.FromSeconds(10);
            _waitDispatcher.Start();
        }

        private void OnWaitTime(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            // The button appears only while the normal image is hidden, which a running search
            // keeps, and the button is still hidden.
            if (IsNormalImgVisibility == Visibility.Collapsed && CancelAnalyzeBtnVisibility == Visibility.Hidden)
            {
                CancelAnalyzeBtnVisibility = Visibility.Visible;
            }
        }

        private VideoDownload.VideoOperation searchVideo;
        /// <summary>
        /// True when the last text was a link; fetch and error handlers use it to restore the
        /// normal image and the URL box.
        /// </summary>
        public bool isSrarchURL = false;
        private void SearchVideoWidthKeyWorlds(string searchText, bool isUrl)
        {
            // Picks a link fetch or a keyword search and switches the view's panels to match, on a
            // background thread. Without internet it shows the no-network message but still
            // switches panels; only the network call is skipped.
            _downloadManageView.SetScrollBar();

            bool isHasInternet = true;

            if (!RegisterManage.VerifyInternetConnected())
            {
                VideoList.Clear();
                SearchResultError = "MediaSearch_NoData_Title_Internet";
                IsNoData = true;
                IsLoadingData = false;
                IsURLTextboxEnabled = true;
                isStartNewSearch = false;
                isHasInternet = false;
            }
            else
            {
                // The box stays disabled while a search or fetch runs; callbacks re-enable it.
                IsURLTextboxEnabled = false;
            }

            isSrarchURL = isUrl;            
            DownLoadTxtTips = LanguageResManager.GetResourceValue("downloadpagebtnAnalyze_id");
            IsNormalImgVisibility = Visibility.Collapsed;            
            ControlCancelAnalyzeVisibiliy();

            // The operation object and its three handlers are created once and reused;
            // ContinueDownLoad creates it the same way if a resumed download comes first.
            if (searchVideo == null)
            {
                searchVideo = new VideoDownload.VideoOperation();
                searchVideo.SearchCallback += SearchVideo_SearchCallback;
                searchVideo.FinishEvent += SearchVideo_FinishEvent;
                searchVideo.Progress += SearchVideo_Progress;
            }
            
            Thread t = new Thread(new ThreadStart(() =>
             {
                 // Every search gets a new SearchTextModel; LoadNextPage reuses this object and
                 // SearchVideo_SearchCallback compares its guids with callback results.
                 youtubeStarchModel = new VideoDownload.Model.SearchTextModel();
                 youtubeStarchModel.SearchText = searchText;

                 if (isUrl)
                 {
                     // A link opens the detail panel. From the result list it swaps panels
                     // directly; from the start page it also plays the enlarge animation from the
                     // search panel to the analyze panel.
                     FunctionInvoke.InvokeByMainThread(() =>
                     {
                         if (!_downloadManageView.isDetailPanelOpened)
                         {
                             _downloadManageView.isDetailPanelOpened = true;
                             if (_downloadManageView.isResultListViewOpened)
                             {
                                 _downloadManageView.isResultListViewOpened = false;
                                 _downloadManageView.P_SearchResultListView.Visibility = Visibility.Collapsed;
                                 _downloadManageView.P_SearchResultListView.RenderTransform = null;

                                 _downloadManageView.P_SearchDetailInfoPanel.Visibility = Visibility.Visible;
                                 _downloadManageView.P_SearchDetailInfoPanel.BeginAnimation(Grid.OpacityProperty, null);
                                 _downloadManageView.P_SearchDetailInfoPanel.RenderTransform = null;
                             }
                             else
                             {
                                 _downloadManageView.P_SearchDetailInfoPanel.Visibility = Visibility.Visible;
                                 _downloadManageView.P_SearchDetailInfoPanel.BeginAnimation(Grid.OpacityProperty, null);
                                 _downloadManageView.P_SearchDetailInfoPanel.RenderTransform = null;
                                 Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationEnlarge(_downloadManageView.P_SearchResultPanel, _downloadManageView.analyzePanel, null);
                             }
                         }
                     });
                     if (isHasInternet)
                     {
                         // A link becomes a temporary entity with a fresh Guid so its fetch result
                         // can be matched in FechURLCallback.
                         VideoEntity tmpVideoEntity = new VideoEntity();
                         tmpVideoEntity.DownloadURl = DownloadURLPath;
                         tmpVideoEntity.Guid = Guid.NewGuid().ToString("N");
                         DownloadCommandMethod(tmpVideoEntity);
                     }                    
                 }
                 else
                 {
                     FunctionInvoke.InvokeByMainThread(() =>
                     {
                         // A keyword shows the result list: swapped in directly from the detail
                         // panel, or with the enlarge animation when neither view is open yet.
                         if (_downloadManageView.isDetailPanelOpened)
                         {
                             _downloadManageView.isDetailPanelOpened = false;
                             _downloadManageView.isResultListViewOpened = true;
                             _downloadManageView.P_SearchResultListView.Visibility = Visibility.Visible;
                             _downloadManageView.P_SearchResultListView.BeginAnimation(Grid.OpacityProperty, null);
                             _downloadManageView.P_SearchResultListView.RenderTransform = null;
                             _downloadManageView.P_SearchDetailInfoPanel.Visibility = Visibility.Collapsed;
                             _downloadManageView.P_SearchDetailInfoPanel.RenderTransform = null;
                         }
                         else
                         {
                             if (!_downloadManageView.isResultListViewOpened)
                             {
                                 _downloadManageView.isResultListViewOpened = true;
                                 _downloadManageView.P_SearchResultListView.Visibility = Visibility.Visible;
                                 _downloadManageView.P_SearchResultListView.BeginAnimation(Grid.OpacityProperty, null);
                                 _downloadManageView.P_SearchResultListView.RenderTransform = null;
                                 _downloadManageView.P_SearchDetailInfoPanel.Visibility = Visibility.Collapsed;
                                 _downloadManageView.P_SearchDetailInfoPanel.RenderTransform = null;
                                 Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationEnlarge(_downloadManageView.P_SearchResultPanel, _downloadManageView.analyzePanel, null);
                             }
                         }
                     });
                     if (isHasInternet)
                     {                         
                         searchVideo.SearchVideo(youtubeStarchModel);
                     }
                 }
             }));
            t.IsBackground = true;
            t.Name = "ThreadSearchAudio";
            t.Start();
        }

        private SearchTextModel youtubeStarchModel;
        private void SearchVideo_Progress(ProgressEventhandler progress)
        {
            // Updates every downloading row whose task id matches; LoadSize is rounded to two
            // places, so 42.567 shows as 42.57%.
            for (int i = 0; i < VideoProcessList.Count; i++)
            {
                if (VideoProcessList[i].DownloadState == DownLoadMeidaState.DownLoading && VideoProcessList[i].DownloadParameter != null && VideoProcessList[i].DownloadParameter.taskid == progress.TaskId)
                {
                    VideoProcessList[i].IsWaitting = false;
                    VideoProcessList[i].OperationProgress = Math.Round(progress.LoadSize, 2);
                    VideoProcessList[i].Progress = string.Format(LanguageResManager.GetResourceValue("DownloadListPageDownLoadProgressTips"), VideoProcessList[i].OperationProgress.ToString("0.00")) + "%";
                }
            }
        }

        private void SearchVideo_FinishEvent(FinishEventhandler downloadResult)
        {
            // Finds rows by task id and applies success or failure; a null result only refreshes
            // the window state.
            if (downloadResult != null)
            {
                for (int i = 0; i < VideoProcessList.Count; i++)
                {
                    VideoProcess vProcess = VideoProcessList[i];
                    if (vProcess.DownloadParameter != null && vProcess.DownloadParameter.taskid == downloadResult.TaskId)
                    {
                        if (downloadResult.Success)
                        {
                            // The file path is rebuilt from the same folder, name and extension
                            // given to the download, for example <folder>\clip (1) .mp4 when
                            // CreateDownloadParrmeter chose the name "clip (1) ".
                            vProcess.VideoToDevicePath = Path.Combine(vProcess.DownloadParameter.localSavePath, vProcess.DownloadParameter.name + "." + vProcess.DownloadParameter.extension);
                            vProcess.ProgressPanelVisibility = Visibility.Collapsed;
                            vProcess.PermisionPanelVisibility = Visibility.Visible;
                            vProcess.ContinuePanelVisibility = Visibility.Collapsed;
                            vProcess.VideoInfoVisibility = Visibility.Visible;
                            vProcess.VideoStateTextVisibility = Visibility.Collapsed;
                            vProcess.DownloadState = DownLoadMeidaState.Success;
                            // Writes the Success state and paths to the plist and adds the row's
                            // size to the total.
                            UpdateVideoInfo(vProcess);

                            if (vProcess.DownloadTypeModel != null)
                            {
                                LogMessager.WriteInfo(" choose downloadtype:" + vProcess.DownloadTypeModel.DownloadType.ToString());
                                // A device target queues the file for import at once; other
                                // targets just enable the send-to-device button.
                                if (vProcess.DownloadTypeModel.DownloadType == DownLoadType.Device)
                                {
                                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.DownloadAndPushToAndroid, "1", false);
                                    vProcess.IsImportToDevice = true;
                                    ToDevice(vProcess);
                                }
                                else
                                {
                                    vProcess.ToDeviceEnable = true;
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("Not choose downloadtype.");
                                vProcess.ToDeviceEnable = true;
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Download media failed, Name:" + vProcess.Name + ", result: " + downloadResult.Destination);
                            // Only rows still downloading get new failure text, so a row the user
                            // canceled keeps its canceled message.
                            if (vProcess.DownloadState == DownLoadMeidaState.DownLoading)
                            {
                                vProcess.DownloadState = DownLoadMeidaState.Fail;

                                // A forbidden result gets its own message, replaced by the expired
                                // message when the URL's expire value is in the past.
                                if (downloadResult.Destination.ToLower() == "forbidden")
                                {         
                                    vProcess.Progress = LanguageResManager.GetResourceValue("MediaDownload_Task_Forbiden");
                                    vProcess.progressKey = "MediaDownload_Task_Forbiden";
                                    // Takes the first expire=<digits> in the download URL.
                                    Regex rxExpite = new Regex(@"expire=[0-9]{1,}");
                                    var matchesExpire = rxExpite.Matches(vProcess.DownloadParameter.url);
                                    if (matchesExpire.Count > 0)
                                    {
                                        long expireticks = 0;
                                        if(long.TryParse(matchesExpire[0].ToString().Replace("expire=",""),out expireticks))
                                        {
                                            // Treats the digits as seconds: multiplies by
                                            // 10,000,000 ticks per second, adds a fixed tick
                                            // offset and compares the result with the current UTC
                                            // time.
                                            DateTime expiretime = new DateTime(expireticks * 10000000L + 621355968000000000L);
                                            if (DateTime.Now.ToUniversalTime() > expiretime)
                                            {
                                                vProcess.Progress = LanguageResManager.GetResourceValue("MediaDownload_Task_Expired");
                                                vProcess.progressKey = "MediaDownload_Task_Expired";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    vProcess.Progress = LanguageResManager.GetResourceValue("downloadFailTips");
                                    vProcess.progressKey = "downloadFailTips";
                                }
                            }
                            vProcess.ProgressPanelVisibility = Visibility.Collapsed;
                            vProcess.PermisionPanelVisibility = Visibility.Collapsed;
                            vProcess.ContinuePanelVisibility = Visibility.Visible;
                            vProcess.VideoInfoVisibility = Visibility.Collapsed;
                            vProcess.VideoStateTextVisibility = Visibility.Visible;
                            vProcess.progressCombainString = string.Empty;
                        }
                    }
                }
                // When no row is downloading any more and the completion panel is not open, the
                // main window gets its download dot.
                if (VideoProcessList.FirstOrDefault(p => p.DownloadState == DownLoadMeidaState.DownLoading) == null)
                {
                    if (!_downloadManageView.isDownloadCompletePanelOpened)
                    {
                        HomeMainViewModel temp = ProgramCaches.getInstence().MainWindowVM;
                        if (temp != null)
                        {
                            temp.IsShowDwonloadDot = true;
                        }
                    }
                }
            }
            // Always refreshes the empty state, indicator and count on the UI thread.
            FunctionInvoke.InvokeByMainThread(() =>
            {                
                ControlMainWindowDisplay();
            });
        }

        /// <summary>
        /// Set by AnalyzeMediaCommand and cleared when a search callback or a no-network check
        /// ends; loops over results stop while it is set.
        /// </summary>
        private bool isStartNewSearch;
        private void SearchVideo_SearchCallback(SearchEventHandler searchResult)
        {
            string guid = searchResult.SearchModel.SearchGuid;
            // A non-empty search token means more pages can be loaded.
            IsHasNextPage = !string.IsNullOrEmpty(searchResult.SearchModel.SearchToken);
            if (!searchResult.SearchModel.IsSearchSuccess)
            {
                // A failed next-page request is recognised by its SearchNextPagrGuid and clears
                // the paging flag; any failure shows the error message and unlocks the box.
                if (youtubeStarchModel.SearchNextPagrGuid != null && searchResult.SearchModel.SearchNextPagrGuid == youtubeStarchModel.SearchNextPagrGuid)
                {
                    IsLoadingNextPage = false;
                }
                IsURLTextboxEnabled = true;
                this.isStartNewSearch = false;
                LogMessager.WriteInfo("Search with key worlds error: " + searchResult.SearchModel.ErrorMessage);
                IsLoadingData = false;
                SearchResultError = "MediaSearch_NoData_Title_Error";
                IsNoData = true;
                IsNormalImgVisibility = Visibility.Visible;
            }
            else
            {
                // Results whose guid differs from the current search model belong to an older
                // search and are ignored.
                if (!guid.Equals(youtubeStarchModel.SearchGuid))
                {
                    return;
                }
                IsLoadingNextPage = false;
                isStartNewSearch = false;
                CancelAnalyzeBtnVisibility = Visibility.Hidden;
                DownLoadTxtTips = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips2");
                IsNormalImgVisibility = Visibility.Visible;
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    BitmapImage Resource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadVideoDefaultImage")));

                    // Every result starts with the default image; GetVideoThumb replaces it later.
                    // The loop stops if another search starts while it runs.
                    foreach (var searchResultItem in searchResult.SearchModel.SearchResultList)
                    {
                        if (isStartNewSearch)
                        {
                            break;
                        }
                        VideoEntity tempVideo = new VideoEntity(searchResultItem);
                        tempVideo.Guid = Guid.NewGuid().ToString("N");
                        tempVideo.MediaIcon = Resource;
                        VideoList.Add(tempVideo);
                    }
                    WebURLVisibility = Visibility.Collapsed;
                    BackimgVisibility = Visibility.Collapsed;

                    if (_waitDispatcher != null)
                    {
                        _waitDispatcher.Stop();
                    }

                    // Exactly one result is fetched straight away as if chosen, and the method
                    // returns before IsLoadingData is cleared because DownloadCommandMethod keeps
                    // it set for the fetch.
                    if (VideoList.Count == 1)
                    {
                        DownloadCommandMethod(VideoList[0]);
                        IsNoData = false;
                        return;
                    }
                    else if (VideoList.Count > 1)
                    {
                        IsNoData = false;
                    }
                    else
                    {
                        SearchResultError = "MediaSearch_NoData_Title";
                        IsNoData = true;
                    }
                    IsLoadingData = false;
                    IsURLTextboxEnabled = true;
                });
            }
        }

        public void GetVideoThumb(List<VideoEntity> modelList)
        {
            // Loads result thumbnails on a task, one at a time, stopping as soon as a new search
            // starts.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {              
                foreach (VideoEntity item in modelList)
                {
                    if (isStartNewSearch)
                    {
                        break;
                    }
                    // Skips items already loading and items whose saved image still exists, so
                    // repeated calls for visible rows do not fetch twice.
                    if (!item.IsLoadingThumbnail)
                    {
                        if (item.IsThumbnailLoaded && File.Exists(item.ThumbnailLocalPath))
                        {
                            continue;
                        }
                        item.IsLoadingThumbnail = true;
                        // The image bytes are saved under a GUID name in the search cache folder;
                        // the bound properties change on the UI thread.
                        byte[] stream = searchVideo.GetThumb(item.Thumbnail);
                        if (stream != null && !isStartNewSearch)
                        {
                            item.ThumbnailLocalPath = Path.Combine(pathSearchThumbnial, Guid.NewGuid().ToString("N"));
                            using (MemoryStream ms = new MemoryStream(stream))
                            {
                                System.Drawing.Image.FromStream(ms).Save(item.ThumbnailLocalPath);
                                FunctionInvoke.InvokeByMainThread(() =>
                                {
                                    item.Thumbnail = item.ThumbnailLocalPath;
                                    item.MediaIcon = ImageHelper.GetDownLoadThumbnailData(item.ThumbnailLocalPath, 130, 198);
                                    item.IsDefaultImage = false;
                                });
                                item.IsThumbnailLoaded = true;
                            }
                        }
                        item.IsLoadingThumbnail = false;
                    }
                }
            });
        }


        private bool isLoadingNextPage;
        public bool IsLoadingNextPage
        {
            get
            {
                return isLoadingNextPage;
            }
            set
            {
                isLoadingNextPage = value;
                OnPropertyChanged("IsLoadingNextPage");
            }
        }

        public void LoadNextPage()
        {
            // Pages only after a search with results and when no page request is pending.
            if (youtubeStarchModel == null || VideoList.Count == 0 || IsLoadingNextPage)
            {
                return;
            }

            IsLoadingNextPage = true;
            // A fresh SearchNextPagrGuid lets SearchVideo_SearchCallback tell a failed page
            // request from a failed new search.
            youtubeStarchModel.SearchNextPagrGuid = Guid.NewGuid().ToString("N");

            Thread t = new Thread(new ThreadStart(() =>
            {
                searchVideo.SearchVideo(youtubeStarchModel);
            }));
            t.IsBackground = true;
            t.Name = "ThreadSearchNextPageAudio";
            t.Start();
        }

        public void DownProgressCallback(string processStr)
        {
            // Messages are '$'-separated with the kind first and the row id second; every message
            // must have at least two fields, since the id is read before the kind is checked.
            string[] processParams = processStr.Split('$');
            string uniqueId = processParams[1];
            if (processParams[0] == "Anytrans_download_completed")
            {
                // The stored counter, when non-zero, replaces the in-memory count before the
                // increment; a stored 3 becomes 4 here.
                int savedCount = ControlDownLoadConfig();
                if (savedCount != 0)
                {
                    successDownLoadCount = savedCount;
                }
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.DownloadSuccess, DownloadURLPath, false);
                successDownLoadCount++;
                LogMessager.WriteInfo("DownLoad complete.");
                VideoAssemble videoAssemble = new VideoAssemble();
                // Rows are matched with IsEqual, so ids carrying a '#' suffix still find their
                // row.
                VideoProcess vProcess = _videoProcessList.FirstOrDefault(p => IsEqual(p.UniqueID, uniqueId));
                if (vProcess != null)
                {
                    // For folder F, Name "clip" and Format "mp4", the assemble source is
                    // F\video.mp4 and the target is F\clip.mp4.
                    string ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");
                    string assembleSourcePath = Path.Combine(vProcess.VideoDownLoadFilePath, "video." + vProcess.Format);
                    string videoFilePath = vProcess.VideoDownLoadFilePath + "\\" + vProcess.Name + "." + vProcess.Format;
                    // Without ffmpeg.static.exe in the app folder, no state change happens for the
                    // row, though the window refresh below still runs.
                    if (File.Exists(ffmpeg))
                    {
                        int assembleResult = 0;
                        // Only multi_video rows are assembled; a result of 1 is the value the code
                        // treats as success, and other rows take that value directly.
                        if (vProcess.VideoKind == "multi_video")
                        {
                            LogMessager.WriteInfo("MultiVideo Assemble.Assemble Path:" + videoFilePath);
                            assembleResult = videoAssemble.Assemble(ffmpeg, vProcess.VideoDownLoadFilePath, assembleSourcePath, videoFilePath);
                        }
                        else
                        {
                            assembleResult = 1;
                        }
                        if (assembleResult == 1)
                        {
                            try
                            {
                                string[] files = new string[] { File.Exists(videoFilePath) ? videoFilePath : assembleSourcePath };
                                // Takes the item's own file: "<Name>.<Format>" when it exists,
                                // otherwise "video.<Format>". It is renamed to
                                // "<Name>.<Format>" only when its name differs from Name and its
                                // path contains the format text; otherwise it is used as is.
                                // Example: the folder holds "video.mp4", Name is "clip" and Format
                                // is "mp4", so the file is moved to "clip.mp4". A missing file
                                // throws at the move; the catch only logs it and the finally block still
                                // runs.
                                if (Path.GetFileNameWithoutExtension(files[0]) != vProcess.Name && files[0].Contains(vProcess.Format))
                                {
                                    FileInfo fileInfo = new FileInfo(files[0]);
                                    fileInfo.MoveTo(videoFilePath);
                                    vProcess.VideoToDevicePath = videoFilePath;
                                }
                                else
                                {
                                    vProcess.VideoToDevicePath = files[0];
                                }
                                // Switches the row to the finished layout before reading media
                                // details, so the user sees success even if a later step throws.
                                vProcess.ProgressPanelVisibility = Visibility.Collapsed;
                                vProcess.PermisionPanelVisibility = Visibility.Visible;
                                vProcess.ContinuePanelVisibility = Visibility.Collapsed;
                                vProcess.VideoInfoVisibility = Visibility.Visible;
                                vProcess.VideoStateTextVisibility = Visibility.Collapsed;
                                vProcess.DownloadState = DownLoadMeidaState.Success;
                                // A known download process is killed first, and file details and
                                // thumbnail are read only after a kill succeeds. A failed first
                                // kill gets up to three more tries; if all fail, those two steps
                                // are skipped but the plist is still updated.
                                if (vProcess.ProcessId > 0)
                                {
                                    if (KillProcessTreeById(vProcess.ProcessId))
                                    {
                                        GetDownloadItemOtherProperty(vProcess);
                                        GetDownloadItemThumbnail(vProcess);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < 3; i++)
                                        {
                                            if (KillProcessTreeById(vProcess.ProcessId))
                                            {
                                                GetDownloadItemOtherProperty(vProcess);
                                                GetDownloadItemThumbnail(vProcess);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    GetDownloadItemOtherProperty(vProcess);
                                    GetDownloadItemThumbnail(vProcess);
                                }
                                UpdateVideoInfo(vProcess);
                            }
                            catch (Exception e)
                            {
                                LogMessager.WriteInfo("vProcess Exception:" + e.Message);
                            }
                            finally
                            {
                                // Runs even when moving or reading the file threw, so a device
                                // target still queues the import and other targets still enable
                                // the send button.
                                if (vProcess.DownloadTypeModel != null)
                                {
                                    LogMessager.WriteInfo(" choose downloadtype:" + vProcess.DownloadTypeModel.DownloadType.ToString());
                                    if (vProcess.DownloadTypeModel.DownloadType == DownLoadType.Device)
                                    {
                                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.DownloadAndPushToAndroid, vProcess.DownloadSuccessTraceLable, false);
                                        vProcess.IsImportToDevice = true;
                                        ToDevice(vProcess);
                                    }
                                    else
                                    {
                                        vProcess.ToDeviceEnable = true;
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("Not choose downloadtype.");
                                    vProcess.ToDeviceEnable = true;
                                }
                            }
                        }
                        else
                        {
                            // A failed assemble marks the row as failed with the generic failure
                            // text.
                            string errorMessage = "DownLoadError:vAssemble.Assemble failed. error code: -1";
                            LogMessager.WriteInfo(errorMessage);
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.VideoDownloadFail, string.Format("{0}:{1}", vProcess.DownloadURl, errorMessage), false);
                            vProcess.DownloadState = DownLoadMeidaState.Fail;
                            vProcess.ProgressPanelVisibility = Visibility.Collapsed;
                            vProcess.PermisionPanelVisibility = Visibility.Collapsed;
                            vProcess.ContinuePanelVisibility = Visibility.Visible;
                            vProcess.VideoInfoVisibility = Visibility.Collapsed;
                            vProcess.VideoStateTextVisibility = Visibility.Visible;
                            vProcess.Progress = LanguageResManager.GetResourceValue("downloadFailTips");
                        }
                    }
                    // Refresh happens for every completed row, with or without ffmpeg.
                    ControlMainWindowDisplay();
                    // During an activity with at least one success, the count is saved and the
                    // completion panel is checked on the UI thread.
                    if (Utilities.ActivityTool.ActivityHelp.getInstence().IsShowActivity && successDownLoadCount > 0)
                    {
                        ControlDownLoadConfig(successDownLoadCount);
                        if (System.Windows.Application.Current != null)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                SwitchToCompletePanel();
                            });
                        }
                    }
                }
            }
            else if (processParams[0] == "Anytrans_downloading_video")
            {
                // Fields three and four are the current block and the block count used by
                // ChangeVideoProcess.
                string block = processParams[2];
                string totalBlock = processParams[3];
                ChangeVideoBlock(uniqueId, block, totalBlock);
            }
            else if (processParams[0] == "Anytrans_download_pid")
            {
                VideoProcess vProcess = _videoProcessList.FirstOrDefault(p => IsEqual(p.UniqueID, uniqueId));
                if (vProcess != null)
                {
                    // The download's process id is kept so the completion step can kill it.
                    vProcess.ProcessId = Convert.ToInt32(processParams[2]);
                }
            }
            else if (processParams[0] == "Anytrans_anlyzing_pid")
            {
                // For this kind the pid is in the second field, where other kinds carry the row
                // id.
                if (!int.TryParse(processParams[1], out _currentAnalyzeProcessID))
                {
                    _currentAnalyzeProcessID = -1;
                }
            }
            else
            {
                // Any other kind is a progress line with the percent in the third field and the
                // speed in the fifth; lines without '%' are ignored.
                string percent = processParams[2];
                string speed = processParams[4];
                if (percent.Contains("%"))
                {
                    ChangeVideoProcess(uniqueId, percent, speed);
                }
            }
        }

        private bool IsEqual(string id,string uniqueID)
        {
            // Exact match, or, when the reported id contains '#', the parts before the first '+'
            // of both ids must match. For example "abc+1" and "abc+2#x" match because both start
            // with "abc".
            if(id == uniqueID)
            {
                return true;
            }
            else
            {
                if (uniqueID.Contains("#"))
                {
                    string item_1 = id.Split('+')[0];
                    string item_2 = uniqueID.Split('+')[0];
                    if (item_1 == item_2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ChangeVideoBlock(string uniqueID,string block,string totalBlock)
        {
            // Updates every matching row on the UI thread; a block text that is not an integer
            // makes int.Parse throw inside the dispatcher call.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < _videoProcessList.Count; i++)
                {
                    if (IsEqual(_videoProcessList[i].UniqueID, uniqueID))
                    {
                        _videoProcessList[i].Block = int.Parse(block);
                        _videoProcessList[i].TotalBlock = int.Parse(totalBlock);
                    }
                }
            });
        }

        private float StringToFloat(string dataStr)
        {
            // Parses "a.b" as a + b x 0.1^len(b), so "12.5" gives 12 + 5 x 0.1 = 12.5 and "3.25"
            // gives 3 + 25 x 0.01 = 3.25. Text with more than one dot, or any parse error, yields
            // 0.
            float result = 0;
            try
            {
                if (dataStr.Contains('.'))
                {
                    string[] temParams = dataStr.Split('.');
                    if (temParams.Length == 2)
                    {
                        result = float.Parse(temParams[0]) + float.Parse(temParams[1]) * (float)Math.Pow(0.1, temParams[1].Length);
                    }
                }
                else
                {
                    result = float.Parse(dataStr);
                }
            }
            catch (Exception e)
            {
            }
            return result;
        }

        private void ChangeVideoProcess(string uniqueID,string percent,string speed)
        {
            // Overall progress combines block and percent: block 2 of 4 at "50%" gives 1/4 + 1/4 x
            // 0.5 = 0.375, shown as "37.50 %", with fill width 224 x 0.375 = 84 and margin -140.
            if (System.Windows.Application.Current == null) return;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < _videoProcessList.Count; i++)
                {
                    if (IsEqual(_videoProcessList[i].UniqueID, uniqueID))
                    {
                        // A failed row ignores late progress lines so its failure layout stays.
                        if (_videoProcessList[i].DownloadState == DownLoadMeidaState.Fail)
                        {
                            break;
                        }
                        _videoProcessList[i].Speed = speed;
                        int block = _videoProcessList[i].Block;
                        int totalBlock = _videoProcessList[i].TotalBlock;
                        string originPercent = percent.Replace("%","");
                        double processValue = (block - 1) * 1.0 / totalBlock + 1.0f / totalBlock * StringToFloat(originPercent) * 0.01;
                        // Values within 0.0001 of 1 snap to exactly 1 so the final line shows
                        // 100.00 %.
                        if(Math.Abs(1.0 - processValue) < 0.0001)
                        {
                            processValue = 1.0;
                        }
                        string processStr = (processValue * 100).ToString("0.00") + " %";
                        _videoProcessList[i].Progress = string.Format(LanguageResManager.GetResourceValue("DownloadListPageDownLoadProgressTips"), processStr);
                        
                        double backGroundLocation = _probarWidth * processValue;
                        // The fill only moves forward; a smaller value, such as the start of a
                        // later block's retry, updates the text but not the bar.
                        if(backGroundLocation >= _videoProcessList[i].DownloadProgressPercent)
                        {
                            if (backGroundLocation >= _probarWidth)
                            {
                                Thickness bgMargin = new Thickness(0, 0, 0, 0);
                                _videoProcessList[i].DownloadProgressBgMargin = bgMargin;
                                _videoProcessList[i].DownloadProgressPercent = _probarWidth;
                            }
                            else
                            {
                                Thickness bgMargin = new Thickness(-_probarWidth + backGroundLocation, 0, 0, 0);
                                _videoProcessList[i].DownloadProgressBgMargin = bgMargin;
                                _videoProcessList[i].DownloadProgressPercent = backGroundLocation;
                            }
                            // Stops after the first row whose bar moved; a row whose bar did not
                            // move lets the loop continue to later matches.
                            return;
                        }
                    }
                }
            });
        }

        #region 创建下载链接对象
        private VideoProcess CreateVideoProcess()
        {
            // Each row gets a new GUID id and the current target; its commands close over the row
            // itself.
            VideoProcess vProcess = new VideoProcess();
            vProcess.UniqueID = Guid.NewGuid().ToString("N");
            vProcess.DownloadTypeModel = CurrentDownLoadType;
            vProcess.ProgressPanelVisibility = Visibility.Visible;
            vProcess.PermisionPanelVisibility = Visibility.Collapsed;
            vProcess.ContinuePanelVisibility = Visibility.Collapsed;
            vProcess.VideoInfoVisibility = Visibility.Visible;
            vProcess.VideoStateTextVisibility = Visibility.Collapsed;
            string book_url = "";
            // Non-device targets save into their own folder; device targets and a missing target
            // use videoTempSavePath. The folder is created if absent.
            if(CurrentDownLoadType != null && CurrentDownLoadType.DownloadType != DownLoadType.Device)
            {
                book_url = CurrentDownLoadType.DownLoadPath;
            }
            else
            {
                book_url = videoTempSavePath;
            }
            if (!Directory.Exists(book_url))
            {
                Directory.CreateDirectory(book_url);
            }
            vProcess.VideoDownLoadFilePath = book_url;
            vProcess.DownloadFinderCommand = new RelayCommand((param) =>
            {
                OpenFolderInWindowExplor(vProcess);
            });
            vProcess.DownloadDeleteCommand = new RelayCommand((param) =>
            {
                DeleteVideoFile(vProcess);
            });
            vProcess.DownloadToDeviceCommand = new RelayCommand((param) =>
            {
                ToDevice(vProcess);
            });
            vProcess.ContinueDownloadCommand = new RelayCommand((param) =>
            {
                ContinueDownLoad(vProcess);
            });
            vProcess.CancelDownloadCommand = new RelayCommand((param) =>
            {
                CancelDownLoad(vProcess);
            });

            return vProcess;
        }
        #endregion

        #region 打开下载路径
        private void OpenFolderInWindowExplor(VideoProcess videoModel)
        {
            // Explorer's /select argument opens the containing folder with the file selected; a
            // missing file falls back to the temp download folder.
            if (!string.IsNullOrEmpty(videoModel.VideoToDevicePath) && File.Exists(videoModel.VideoToDevicePath))
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.OpenFinder, "1", false);
                System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + videoModel.VideoToDevicePath + "\"");
            }
            else
            {
                LogMessager.WriteInfo("Cant find video file Path:" + videoModel.VideoToDevicePath);
                LogMessager.WriteInfo("videoTempSavePath:" + videoTempSavePath);
                System.Diagnostics.Process.Start("Explorer", string.Format("/select,{0}", videoTempSavePath));
            }
        }

        #endregion

        #region 杀死进程
        public bool KillProcessTreeById(int pid)
        {
            // Kills the process itself; if that throws, for example because it already exited, it
            // queries WMI for processes whose parent is that pid and kills each. With pid 4321
            // already gone and no children, the query finds nothing and the result is still true.
            bool isKilled = false;
            try
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(pid);
                if (process != null)
                {
                    process.Kill();
                }
                isKilled = true;
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("Kill process exception:" + e.Message);
                isKilled = false;
            }
            if (!isKilled)
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid);
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(Convert.ToInt32(mo["ProcessID"]));
                        process.Kill();
                    }
                    isKilled = true;
                }
                catch (Exception e)
                {
                    isKilled = false;
                    LogMessager.WriteInfo("Again kill process exception:" + e.Message);
                }
            }
            // True when either step finished without an exception.
            return isKilled;
        }
        #endregion

        #region 其他逻辑
        private string GetDefaultDownLoadPath()
        {
            return "";
        }

        public string GetDirectoryName(string directoryPath)
        {
            // Returns the last path segment, so "C:\a\b" gives "b" and a path ending in a
            // separator gives an empty string.
            return Path.GetFileName(directoryPath);
        }
        #endregion

        public void SetDownloadListCountTipText()
        {
            // Zero and one use the singular resource, larger counts the plural one; both are
            // format strings filled with the count.
            int videoCount = 0;
            if(VideoProcessList != null && VideoProcessList.Count > 0)
            {
                videoCount = VideoProcessList.Count;
            }
            if(videoCount <= 1)
            {
                DownloadListCountTips = string.Format(LanguageResManager.GetResourceValue("DownloadListPageBtnCountTip"), videoCount);
            }
            else if(videoCount > 1)
            {
                DownloadListCountTips = string.Format(LanguageResManager.GetResourceValue("DownloadListPageBtnCountTips"), videoCount);
            }
        }

        #region 删除视频文件
        private void DeleteVideoFile(VideoProcess videoModel)
        {
            // Asks for confirmation, then drops the plist entry and the row; the file on disk
            // stays because DeleteVideoConfig is called with false.
            string CONFIRM_IS_DeleteFile_tips = LanguageResManager.GetResourceValue("downloadPage_View_Delete_Tips");

            ProgramCaches mgr = ProgramCaches.getInstence();

            ConfirmViewModel VM = new ConfirmViewModel(CONFIRM_IS_DeleteFile_tips, ButtonType.YesNO, false);
            
                Window currentApp = new ConfirmWindow(videoModel.DownloadState == DownLoadMeidaState.Success,1)
                {
                    DataContext = VM,
                    Owner = mgr.MainWindowObject,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // The dialog is modal, so the checks below run only after it closes.
                currentApp.ShowDialog();
            

            if (VM.ConfirmResult)
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.Delete, "1", false);
                
                DeleteVideoConfig(videoModel, false);

                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (VideoProcessList != null && VideoProcessList.Count > 0)
                        {
                            // Removing the row fires CollectionChanged, which subtracts a
                            // successful row's size from the total.
                            VideoProcessList.Remove(videoModel);
                        }
                    });
                }
                if (VideoProcessList == null || VideoProcessList.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
                this.SetDownloadListCountTipText();
            }
        }
        #endregion

        /// <summary>
        /// Row passed from ToDevice to ToDeviceCommand; it is the only link between the two calls.
        /// </summary>
        private VideoProcess currentTransferVideo;
        #region 下载软件识别视频设备INPOD转移
        public void ToDevice(VideoProcess videoModel)
        {
            // Stores the row and queues it; ToDeviceCommand does the work.
            currentTransferVideo = videoModel;
            ToDeviceCommand();
        }
        #endregion

        public void ToDeviceCommand()
        {
            // Needs a ToDeviceObject or a target model; without either the row is only logged and
            // nothing is queued.
            if (currentTransferVideo != null)
            {
                if (currentTransferVideo.ToDeviceObject != null || currentTransferVideo.DownloadTypeModel != null)
                {
                    currentTransferVideo.ImportToDeviceBgVisibility = Visibility.Visible;
                    currentTransferVideo.IsImportToDevice = true;
                    // The row waits in downloadQue; ImportToDevice starts it now only when no
                    // other import runs, otherwise the running import's end event picks it up.
                    downloadQue.Enqueue(currentTransferVideo);
                    currentTransferVideo.ProgressPanelVisibility = Visibility.Visible;
                    currentTransferVideo.PermisionPanelVisibility = Visibility.Collapsed;
                    currentTransferVideo.ContinuePanelVisibility = Visibility.Collapsed;
                    currentTransferVideo.VideoInfoVisibility = Visibility.Visible;
                    currentTransferVideo.VideoStateTextVisibility = Visibility.Collapsed;
                    currentTransferVideo.Progress = LanguageResManager.GetResourceValue("VideoDownload_Transfer_Waitting");
                    // The full-width fill shows the waiting state until import progress arrives.
                    currentTransferVideo.DownloadProgressPercent = _probarWidth;
                    currentTransferVideo.ImportToDeviceBgVisibility = Visibility.Visible;
                    if (!isImportingVideo)
                    {
                        ImportToDevice();
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Import failed.ToDeviceObject is null.");
                }
            }
        }

        #region 继续下载
        /// <summary>
        /// 继续下载 
        /// </summary>
        /// <param name="videoModel"></param>
        private void ContinueDownLoad(VideoProcess videoModel)
        {
            // Creates the search operation the same way as a search does, so a resumed download
            // works before any search has run.
            if (searchVideo == null)
            {
                searchVideo = new VideoDownload.VideoOperation();
                searchVideo.SearchCallback += SearchVideo_SearchCallback;
                searchVideo.FinishEvent += SearchVideo_FinishEvent;
                searchVideo.Progress += SearchVideo_Progress;
            }

            // Rows loaded from history have no download parameters, so they are rebuilt from the
            // row's own name, format, size and URL.
            if (videoModel.DownloadParameter == null)
            {
                CreateDownloadParrmeter(videoModel, videoModel);
            }

            videoModel.DownloadState = DownLoadMeidaState.DownLoading;
            videoModel.ProgressPanelVisibility = Visibility.Visible;
            videoModel.PermisionPanelVisibility = Visibility.Collapsed;
            videoModel.ContinuePanelVisibility = Visibility.Collapsed;
            videoModel.OperationProgress = 0;
            videoModel.VideoInfoVisibility = Visibility.Visible;
            videoModel.VideoStateTextVisibility = Visibility.Collapsed;
            ControlMainWindowDisplay();
            // The text tells whether the task must wait for a free slot or is about to start.
            if (searchVideo.GetIsTaksNeedWaitting())
            {
                videoModel.Progress = LanguageResManager.GetResourceValue("VideoDownload_Transfer_Waitting");
                videoModel.progressKey = "VideoDownload_Transfer_Waitting";
            }
            else
            {
                videoModel.Progress = LanguageResManager.GetResourceValue("downloadVideoWaitingTips");
                videoModel.progressKey = "downloadVideoWaitingTips";
            }             
            videoModel.progressCombainString = string.Empty;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.Resume, "1", false);
            // RestartTask runs on a task; IsWaitting is true for its duration.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                videoModel.IsWaitting = true;
                searchVideo.RestartTask(videoModel.DownloadParameter);
                videoModel.IsWaitting = false;
            });
        }
        #endregion

        #region 取消下载
        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="videoModel"></param>
        private void CancelDownLoad(VideoProcess videoModel)
        {
            // Handles three cases: an import in progress, an import still queued, or a download.
            // Only the first and last ask for confirmation.
            if (videoModel != null)
            {
                if (videoModel.IsImportToDevice)
                {
                    if (videoModel.IsImporting)
                    {
                        // The import flags are cleared before the prompt, so even a declined stop
                        // leaves the row out of the import state.
                        videoModel.ImportToDeviceBgVisibility = Visibility.Collapsed;
                        videoModel.IsImporting = false;
                        isImportingVideo = false;
                        if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("downloadPage_import_stop_Tips"),
                            ButtonType.YesNO, false, "", ImageType.Alert))
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.StopImport, "Stop");
                            if (transferVM != null)
                            {
                                transferVM.SkipCommand();
                            }
                        }
                    }
                    else
                    {
                        // A queued row only loses its import flag; ImportToDevice skips rows
                        // without it when it dequeues them.
                        videoModel.IsImportToDevice = false;
                        videoModel.IsImporting = false;
                        videoModel.ImportToDeviceBgVisibility = Visibility.Collapsed;
                        if (System.Windows.Application.Current != null)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                videoModel.ProgressPanelVisibility = Visibility.Collapsed;
                                videoModel.PermisionPanelVisibility = Visibility.Visible;
                                videoModel.ContinuePanelVisibility = Visibility.Collapsed;
                                videoModel.TransferPanelVisibility = Visibility.Collapsed;
                                videoModel.VideoInfoVisibility = Visibility.Collapsed;
                                videoModel.VideoStateTextVisibility = Visibility.Collapsed;
                            });
                        }
                    }
                }
                else
                {
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("VideoDownload_Stop_Tip"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        // A download that finished while the dialog was open is left as it is.
                        if(videoModel.DownloadState == DownLoadMeidaState.Success)
                        {
                            return;
                        }
                        if (searchVideo != null && videoModel.DownloadParameter != null)
                        {
                            searchVideo.StopDownload(videoModel.DownloadParameter.taskid);
                        }
                        if (SelectedMedia != null)
                        {
                            if (videoModel.IsVideo)
                            {
                                // Clears the waiting flag on the matching row of the detail panel,
                                // linked through ID, which OnCommandDownload set to that row's
                                // UniqueID.
                                VideoProcess vProcess = SelectedMedia.VideoList.FirstOrDefault(p => p.UniqueID == videoModel.ID);
                                if (vProcess != null)
                                {
                                    vProcess.IsWaitting = false;
                                }
                            }
                            else
                            {
                                VideoProcess vProcess = SelectedMedia.AudioList.FirstOrDefault(p => p.UniqueID == videoModel.ID);
                                if (vProcess != null)
                                {
                                    vProcess.IsWaitting = false;
                                }
                            }
                        }
                        videoModel.IsWaitting = false;
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.Stop, "Stop");
                        // A canceled download uses the Fail state with the canceled message and
                        // shows the continue panel so it can be resumed.
                        videoModel.DownloadState = DownLoadMeidaState.Fail;
                        videoModel.Progress = LanguageResManager.GetResourceValue("MediaDownload_Task_Canceled");
                        videoModel.progressKey = "MediaDownload_Task_Canceled";
                        videoModel.progressCombainString = string.Empty;
                        videoModel.ProgressPanelVisibility = Visibility.Collapsed;
                        videoModel.PermisionPanelVisibility = Visibility.Collapsed;
                        videoModel.ContinuePanelVisibility = Visibility.Visible;
                        videoModel.VideoInfoVisibility = Visibility.Collapsed;
                        videoModel.VideoStateTextVisibility = Visibility.Visible;
                        ControlMainWindowDisplay();
                    }
                }
            }
        }
        #endregion
        public async Task DownloadCommandMethod(VideoEntity model)
        {
            // Starts a link fetch and returns; FechURLCallback or ErrorCallback finishes it,
            // matched by the entity's Guid. Without internet it shows the no-network message and
            // starts nothing.
            if (!RegisterManage.VerifyInternetConnected())
            {
                SearchResultError = "MediaSearch_NoData_Title_Internet";
                IsNoData = true;
                IsLoadingData = false;
                IsURLTextboxEnabled = true;
                this.isStartNewSearch = false;
                return;
            }

            IsLoadingData = true;
            CurrentAnalyzeModel = model;
            ControlMainWindowDisplay();
            vdManager.FetchURL(model.DownloadURl, model.Guid);
        }


        public void StopAnalyze()
        { 
            // Asks the manager on a task to stop the fetch for the current entity; nothing happens
            // when no fetch is tracked.
            FunctionInvoke.InvokeByTaskFactory(() => 
            {
                if (CurrentAnalyzeModel != null)
                {
                    vdManager.StopFetchURL(CurrentAnalyzeModel.Guid);
                }
            });
        }

        public void ErrorCallback(string guid, string errorMsg)
        {
            // Error text containing final_exception_anytrans is split on ':' into kind and id;
            // "…final_exception_anytrans:down:abc123" is a download failure for row abc123, any
            // other kind is an analyze failure.
            Match match = Regex.Match(errorMsg, "final_exception_anytrans.*");
            if (!string.IsNullOrEmpty(match.Value))
            {
                string[] errors = match.Value.Split(':');
                if (errors[1] == "down")
                {
                    LogMessager.WriteInfo("DownLoadError!ErrorUrl:" + DownloadURLPath);
                    string uniqueID = errors[2].Trim();

                    // The failed row is found with IsEqual after trimming the id.
                    VideoProcess videoProcess = _videoProcessList.FirstOrDefault(p => IsEqual(p.UniqueID, uniqueID));
                    if (videoProcess != null)
                    {
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.VideoDownloadFail, string.Format("{0}:{1}", videoProcess.DownloadURl, errorMsg), false);
                        videoProcess.DownloadState = DownLoadMeidaState.Fail;
                        videoProcess.ProgressPanelVisibility = Visibility.Collapsed;
                        videoProcess.PermisionPanelVisibility = Visibility.Collapsed;
                        videoProcess.ContinuePanelVisibility = Visibility.Visible;
                        videoProcess.VideoInfoVisibility = Visibility.Collapsed;
                        videoProcess.VideoStateTextVisibility = Visibility.Visible;
                        videoProcess.Progress = LanguageResManager.GetResourceValue("downloadFailTips");
                    }
                    ControlMainWindowDisplay();
                    if (Utilities.ActivityTool.ActivityHelp.getInstence().IsShowActivity && successDownLoadCount > 0)
                    {
                        // The completion panel shows only when no row is still downloading or
                        // importing.
                        IEnumerable<VideoProcess> ProgressList = VideoProcessList.Where(video => (video.DownloadState == DownLoadMeidaState.DownLoading || video.IsImportToDevice));

                        if (ProgressList == null || ProgressList.Count() == 0)
                        {
                            if (System.Windows.Application.Current != null)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // More than one success uses the plural resource.
                                    if (successDownLoadCount > 1)
                                    {
                                        DownLoadCompleteDescriptTips = string.Format(LanguageResManager.GetResourceValue("DownLoadCompleteDescriptTips"), successDownLoadCount);
                                    }
                                    else                                    
                                    {
                                        DownLoadCompleteDescriptTips = string.Format(LanguageResManager.GetResourceValue("DownLoadCompleteDescriptTips_1"), successDownLoadCount);
                                    }
                                    SwitchToCompletePanel();
                                });
                            }
                        }
                    }
                }
                else
                {
                    // An analyze failure resets the search state and shows a modal alert.
                    IsNoData = true;
                    IsLoadingData = false;
                    if(isSrarchURL)
                    {
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            IsNormalImgVisibility = Visibility.Visible;
                            IsURLTextboxEnabled = true;
                        });
                    }
                    
                    IsURLTextboxEnabled = true;
                    DownLoadTxtTips = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips2");
                    IsNormalImgVisibility = Visibility.Visible;
                    LogMessager.WriteInfo("AnalyzeError!ErrorUrl:" + DownloadURLPath);
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.AnalyzeFail, string.Format("{0}:{1}", DownloadURLPath, errorMsg), false);
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("downloadAnalyzeFailTips"),
                        ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            else
            {
                // Without the marker, only an error for the fetch being tracked is handled; errors
                // for older fetches are ignored.
                if (CurrentAnalyzeModel != null && CurrentAnalyzeModel.Guid == guid)
                {
                    SearchResultError = "MediaSearch_NoData_Title_Error";
                    IsNoData = true;
                    IsLoadingData = false;
                    if (isSrarchURL)
                    {
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            IsNormalImgVisibility = Visibility.Visible;
                            IsURLTextboxEnabled = true;
                        });
                    }
                    CurrentAnalyzeModel = null;
                    IsURLTextboxEnabled = true;
                    DownLoadTxtTips = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips2");
                    IsNormalImgVisibility = Visibility.Visible;
                    
                    LogMessager.WriteInfo("AnalyzeError!ErrorUrl:" + DownloadURLPath);
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.AnalyzeFail, string.Format("{0}:{1}", DownloadURLPath, errorMsg), false);
                }
            }
        }

        private void FechURLCallback(string guid, string urlPath)
        {
            // Parses the fetch result file into a MediaDetailModel with video and audio rows;
            // results for a different or canceled fetch are dropped.
            if (CurrentAnalyzeModel != null && CurrentAnalyzeModel.Guid == guid)
            {
                // A fetch that already ended, with IsLoadingData false, ignores this late result.
                if (!IsLoadingData)
                {
                    return;
                }
                CurrentAnalyzeModel = null;
                IsLoadingData = false;

                if (!string.IsNullOrEmpty(urlPath) && File.Exists(urlPath))
                {
                    MediaDetailModel searchModel = new MediaDetailModel();
                    // Opened with read-write sharing so the file can be read while another process
                    // still has it open.
                    using (FileStream fs = new FileStream(urlPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        // Lines up to and including the first one containing #AnyTransVDL# are
                        // header and skipped.
                        StreamReader sr = new StreamReader(fs);
                        string headerLine;
                        while ((headerLine = sr.ReadLine()) != null && !headerLine.Contains("#AnyTransVDL#"));
                        // Each record has a lead line that must be non-empty, then title, size,
                        // two unused lines, thumbnail, duration, media id, one unused line, update
                        // time, views, source, then format lines. Running out of lines mid-record
                        // throws and ends parsing through the catch.
                        try
                        {
                            while (true)
                            {
                                if(string.IsNullOrEmpty(sr.ReadLine()))
                                {
                                    break;
                                }
                                String title = sr.ReadLine();
                                // Name is made safe for file names; with several records the last
                                // one's values win.
                                string name = Tools.CorrectFileName(title);
                                searchModel.Name = name;

                                try
                                {
                                    // Consumes the size line; row sizes come from the format lines
                                    // instead.
                                    long size = 0;
                                    Int64.TryParse(sr.ReadLine(), out size);
                                }
                                catch (Exception e)
                                {
                                    LogMessager.WriteInfo("Parse Size failed.");
                                }

                                sr.ReadLine();
                                sr.ReadLine();
                                // The thumbnail line may be a local file, loaded from disk, or a
                                // URI, loaded as a bitmap on the UI thread.
                                String Thumbnail = sr.ReadLine();
                                if (!string.IsNullOrEmpty(Thumbnail))
                                {
                                    FunctionInvoke.InvokeByMainThread(() =>
                                    {
                                        if (File.Exists(Thumbnail))
                                        {
                                            searchModel.MediaIcon = ImageHelper.GetThumSource(Thumbnail);
                                        }
                                        else
                                        {
                                            searchModel.MediaIcon = new BitmapImage(new Uri(Thumbnail));
                                        }
                                    });
                                }
                                string time = sr.ReadLine();
                                if (time.Contains('.'))
                                {
                                    // The duration keeps only its whole part, so "125.40" becomes
                                    // "125".
                                    time = time.Substring(0, time.IndexOf('.'));
                                }
                                try
                                {
                                    long time_long = 0;
                                    Int64.TryParse(time, out time_long);
                                    searchModel.Duration = Helpers.GetTimeString(time_long);
                                }
                                catch (Exception e)
                                {
                                    LogMessager.WriteInfo("Parse Duration failed.");
                                }

                                searchModel.MediaID = sr.ReadLine() ;

                                sr.ReadLine();
                                searchModel.UpdateTime = sr.ReadLine() ;
                                searchModel.MediaViews = sr.ReadLine();
                                searchModel.MediaPublishSource = sr.ReadLine() ;

                                string format = null;
                                // Format lines run until "$$$", an empty line or a line without
                                // '#'.
                                while((format = sr.ReadLine()) != "$$$")
                                {
                                    if (string.IsNullOrEmpty(format))
                                    {
                                        break;
                                    }

                                    if (!format.Contains("#"))
                                        break;
                                    // Fields after the '#' split are: unused, format, kind, size,
                                    // rate, byte size, URL. A line like
                                    // "x#mp4#video#s#720#1048576#u" gives an mp4 video row at 720P
                                    // of 1048576 bytes.
                                    string[] info = format.Split('#');
                                    VideoProcess media = CreateVideoProcess();
                                    media.Format = info[1];
                                    // Kinds containing "audio" get a kbps rate, other kinds
                                    // containing "only" are skipped, and the rest are videos with
                                    // a "P" rate.
                                    if (info[2].Contains("audio"))
                                    {
                                        string size = info[3];
                                        string code = info[4];
                                        media.CodeRate = code + "kbps";
                                    }
                                    else if (info[2].Contains("only"))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        media.IsVideo = true;
                                        string size = info[3];
                                        string code = info[4];
                                        media.CodeRate = code + "P";
                                    }
                                    // A byte size that does not parse becomes "--", which
                                    // CheckItemSize treats as unknown.
                                    media.Size = info[5];
                                    long size_tem = 0;

                                    if (Int64.TryParse(media.Size, out size_tem))
                                    {
                                        media.FileSize = size_tem;
                                    }
                                    else
                                    {
                                        media.Size = "--";
                                    }                                    

                                    media.DownloadUrl = info[6];
                                    // Each format row downloads itself through OnCommandDownload.
                                    media.CommandDownload = new RelayCommand((p) =>
                                    {
                                        OnCommandDownload(media);
                                    });
                                    if (media.IsVideo)
                                    {
                                        searchModel.VideoList.Add(media);
                                    }
                                    else
                                    {
                                        searchModel.AudioList.Add(media);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogMessager.WriteInfo("Anlaysis Url Detail Error:" + e.Message);
                        }
                    }
                    SelectedMedia = searchModel;
                    if (!string.IsNullOrEmpty(lastSearchText))
                    {
                        DownloadURLPath = SelectedMedia.Name;
                    }

                    if(isSrarchURL)
                    {
                        IsNormalImgVisibility = Visibility.Visible;
                        IsURLTextboxEnabled = true;
                    }
                                       
                    // No usable format shows the no-detail message instead of the panels.
                    if (SelectedMedia.AudioList.Count == 0 && SelectedMedia.VideoList.Count == 0)
                    {
                        IsNoData = true;
                        SearchResultError = "MediaSearch_NoData_DetailInfo_URL";
                    }
                    else
                    {
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            // The audio panel shows only when audio formats exist.
                            if (SelectedMedia.AudioList.Count > 0)
                            {
                                _downloadManageView.P_DetailAudioPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                _downloadManageView.P_DetailAudioPanel.Visibility = Visibility.Collapsed;
                            }

                            // A keyword search opens the detail panel here; a link fetch already
                            // opened it when the search started.
                            if (!isSrarchURL)
                            {
                                _downloadManageView.isResultListViewOpened = false;
                                _downloadManageView.isDetailPanelOpened = true;
                                _downloadManageView.P_SearchDetailInfoPanel.Visibility = Visibility.Visible;
                                _downloadManageView.P_SearchDetailInfoPanel.RenderTransform = null;
                                _downloadManageView.P_SearchDetailInfoPanel.BeginAnimation(Grid.OpacityProperty, null);
                            }
                        });
                        // Sizes are checked on two tasks, one per list, so a slow server does not
                        // block the UI.
                        FunctionInvoke.InvokeByTaskFactory(() =>
                        {
                            CheckItemSize(SelectedMedia.VideoList.ToList());
                        });
                        FunctionInvoke.InvokeByTaskFactory(() =>
                        {
                            CheckItemSize(SelectedMedia.AudioList.ToList());
                        });

                    }
                }
                else
                {
                    // A missing or empty result path also shows the no-detail message.
                    IsNoData = true;
                    SearchResultError = "MediaSearch_NoData_DetailInfo_URL";
                }
            }
        }

        private MediaDetailModel GetSearchMediaInfo(string result1)
        {
            MediaDetailModel searchModel = new MediaDetailModel();
            // Parses one result string into a MediaDetailModel; any exception returns null and
            // empty input returns an empty model.
            if (!string.IsNullOrEmpty(result1))
            {
                try
                {
                    string[] result1Params = result1.Split(new string[] { "#AnyTransVDL#" }, StringSplitOptions.None);
                    // Needs exactly one #AnyTransVDL# marker.
                    if (result1Params.Length == 2)
                    {
                        // Splits on '#' and newlines dropping empty entries; more than 11 fields
                        // are required for the fixed header fields.
                        string[] sourceParams = result1Params[1].Split(new string[] { "#", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (sourceParams.Length > 11)
                        {
                            searchModel.Name = sourceParams[1];
                            string size = sourceParams[3];
                            searchModel.Duration = sourceParams[6];
                            string time = sourceParams[8];
                            // The update time is parsed as a date and shown as MM/dd/yyyy;
                            // unparsable text throws and makes the result null.
                            searchModel.UpdateTime = Convert.ToDateTime(sourceParams[9]).ToString("MM/dd/yyyy");
                            searchModel.MediaViews = sourceParams[10];
                            searchModel.MediaPublishSource = sourceParams[11];

                            // Fields from index 12 onward are the format groups.
                            string[] result2Params = new string[sourceParams.Length - 12];
                            Array.Copy(sourceParams, 12, result2Params, 0, result2Params.Length);
                            if (result2Params.Length > 7)
                            {
                                // Each group is read by pre-increments: a skipped lead field,
                                // format, kind, size, rate, a frame field for non-audio kinds,
                                // byte size and URL, so audio groups span 7 fields and video
                                // groups 8.
                                for (int i = 0; i < result2Params.Length; i++)
                                {
                                    VideoProcess media = CreateVideoProcess();
                                    if (result2Params.Length - i < 7) break;
                                    media.Format = result2Params[++i];
                                    if (result2Params[++i].Contains("audio"))
                                    {
                                        size = result2Params[++i];
                                        string code = result2Params[++i];
                                        media.CodeRate = code + "kbps";
                                    }
                                    else
                                    {
                                        size = result2Params[++i];
                                        string code = result2Params[++i];
                                        string frame = result2Params[++i];
                                        media.CodeRate = code + "P";
                                    }

                                    media.Size = result2Params[++i].ToString();
                                    media.DownloadUrl = result2Params[++i];

                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo("Analyze Media DetialInfo Error:" + e.ToString());
                    searchModel = null;
                }
            }
            return searchModel;
        }

        private void CheckItemSize(List<VideoProcess> list)
        {
            // Rows with a known size just enable their download button.
            foreach (VideoProcess item in list)
            {
                if (!string.IsNullOrEmpty(item.Size) && item.Size != "--")
                {
                    item.IsDwonloadButtonEnabled = true;
                    item.SizeVisibility = Visibility.Visible;
                    continue;
                }
                try
                {
                    int number = 0;
                    while(true)
                    {
                        // Unknown sizes are asked from the server's Content-Length, up to four
                        // requests; a missing length returns -1 and counts as a miss, and any
                        // exception leaves the row's button disabled.
                        WebResponse web = WebRequest.Create(item.DownloadUrl).GetResponse();
                        long contentLength = web.ContentLength;
                        web.Close();
                        if (contentLength > 0)
                        {
                            item.Size = contentLength.ToString();
                            break;
                        }
                        else
                        {
                            if (number > 2)
                            {
                                break;
                            }
                        }
                        number++;
                    }
                    long size;
                    // The button enables only when the size parses as a number.
                    if (Int64.TryParse(item.Size, out size))
                    {
                        item.FileSize = size;
                        item.SizeVisibility = Visibility.Visible;
                        item.IsDwonloadButtonEnabled = true;
                    }
                }
                catch
                {

                }
            }
        }

        private void OnCommandDownload(VideoProcess videoProcess)
        {
            // Ignores clicks that arrive while another click is being handled, and clicks on a
            // format row that is already waiting.
            if (++clickCount > 1)
                return;
            if (videoProcess.IsWaitting)
            {
                clickCount = 0;
                return;
            }

            // Starting a download hides the main window's download dot.
            ProgramCaches.getInstence().MainWindowVM.IsShowDwonloadDot = false;
            videoProcess.IsWaitting = true;
            // Copies the media name onto the chosen format row so CreateDownloadParrmeter names
            // the file after the media.
            videoProcess.Name = SelectedMedia.Name;
            VideoProcess media = CreateVideoProcess();
            media.MediaIcon = SelectedMedia.MediaIcon;
            media.TitleName = SelectedMedia.Name;
            media.Name = SelectedMedia.Name;
            media.Duration = SelectedMedia.Duration;
            if (File.Exists(videoProcess.Thumbnail))
            {
                // The thumbnail copy drops the extension; an existing copy with the same name is
                // reused rather than overwritten.
                media.Thumbnail = Path.Combine(pathDownloadThumbnial, Path.GetFileNameWithoutExtension(videoProcess.Thumbnail));
                if (!File.Exists(media.Thumbnail))
                {
                    File.Copy(videoProcess.Thumbnail, media.Thumbnail);
                }
            }
            media.DownloadState = DownLoadMeidaState.DownLoading;
            // ID ties the list row to the detail-panel row for CancelDownLoad.
            media.ID = videoProcess.UniqueID;
            media.IsVideo = videoProcess.IsVideo;
            media.DurationVisibility = videoProcess.DurationVisibility;
            media.SizeVisibility = videoProcess.SizeVisibility;
            media.FormatVisibility = videoProcess.FormatVisibility;
            media.VideoResolutionVisibility = videoProcess.VideoResolutionVisibility;
            media.progressCombainString = string.Empty;
            media.Size = videoProcess.Size;
            media.FileSize = videoProcess.FileSize;
            media.Format = videoProcess.Format;
            media.CodeRate = videoProcess.CodeRate;
            media.DownloadUrl = videoProcess.DownloadUrl;
            if (searchVideo.GetIsTaksNeedWaitting())
            {
                media.Progress = LanguageResManager.GetResourceValue("VideoDownload_Transfer_Waitting");
                media.progressKey = "VideoDownload_Transfer_Waitting";
            }
            else
            {
                media.Progress = LanguageResManager.GetResourceValue("downloadVideoWaitingTips");
                media.progressKey = "downloadVideoWaitingTips";
            }
            media.IsWaitting = true;
            // For a device target, the folder used by the name check in CreateDownloadParrmeter
            // becomes the common documents folder; the row itself still saves under
            // videoTempSavePath, chosen in CreateVideoProcess.
            if (CurrentDownLoadType.DownloadType == DownLoadType.Device)
            {
                CurrentDownLoadType.DownLoadPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            }

            // Parameters must exist before SaveDownLoadInfo, since CreateVideoInfoDic reads
            // DownloadParameter.name.
            CreateDownloadParrmeter(media, videoProcess);
            SaveDownLoadInfo(media);
            VideoProcessList.Insert(0, media);
            ControlMainWindowDisplay();
            clickCount = 0;

            // DownloadVideo runs on a task; the format row stays waiting until it returns.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                searchVideo.DownloadVideo(media.DownloadParameter);
                videoProcess.IsWaitting = false;
            });
        }

        private void CreateDownloadParrmeter(VideoProcess downloadPar, VideoProcess source)
        {
            // Picks a file name that is free both on disk in the current target folder and among
            // rows saving to the same folder. With "clip.mp4" present, it tries "clip (1) " and
            // then "clip (2) "; the trailing space is part of the name.
            downloadPar.DownloadParameter = new DownloadEntity();
            downloadPar.DownloadParameter.extension = source.Format;
            downloadPar.DownloadParameter.localSavePath = downloadPar.VideoDownLoadFilePath;
            downloadPar.DownloadParameter.name = source.Name;
            int nameIndex = 1;
            string tempName = source.Name;
            while(true)
            {
                if(File.Exists(Path.Combine(CurrentDownLoadType.DownLoadPath, tempName + "." + source.Format)))
                {
                    tempName = source.Name + " (" + nameIndex + ") ";
                    nameIndex++;
                }
                else
                {
                    bool isExistSameNameUploading = false;
                    for (int i = 0; i < VideoProcessList.Count; i++)
                    {
                        if (VideoProcessList[i].DownloadParameter != null &&
                            VideoProcessList[i].DownloadParameter.localSavePath == source.VideoDownLoadFilePath &&
                            tempName == VideoProcessList[i].DownloadParameter.name)
                        {
                            isExistSameNameUploading = true;
                            break;
                        }
                    }
                    if (!isExistSameNameUploading)
                    {
                        downloadPar.DownloadParameter.name = tempName;
                        break;
                    }
                    else
                    {
                        tempName = source.Name + " (" + nameIndex + ") ";
                        nameIndex++;
                    }
                }
            }
            downloadPar.DownloadParameter.size = source.FileSize;
            // A new task id on every call, so a resumed download reports under a fresh id.
            downloadPar.DownloadParameter.taskid = Guid.NewGuid().ToString("N");
            downloadPar.DownloadParameter.url = source.DownloadUrl;

            // The source row shares the same parameter object, so both rows see the chosen name
            // and task id.
            source.DownloadParameter = downloadPar.DownloadParameter;
        }

        private void SaveDownLoadInfo(VideoProcess videoModel)
        {
            // Adds the row to the history once; an existing key is left untouched. If the file
            // exists but cannot be read as a dictionary, nothing is saved.
            Dictionary<String, Object> configInfo = null;
            if (!string.IsNullOrEmpty(videoConfigPath) && File.Exists(videoConfigPath))
            {
                object downLoadData = ReadDownLoadConfigPlist();
                if (downLoadData != null && downLoadData is Dictionary<string, object>)
                {
                    configInfo = downLoadData as Dictionary<string, object>;
                    if (configInfo != null)
                    {
                        if (!configInfo.ContainsKey(videoModel.UniqueID))
                        {
                            Dictionary<string, Object> infoData = CreateVideoInfoDic(videoModel);
                            configInfo.Add(videoModel.UniqueID, infoData);
                            WriteDownLoadConfigBinaryPlist(downLoadData);
                        }
                    }
                }
            }
            else
            {
                // With no history file yet, a new dictionary holding only this row is written.
                configInfo = new Dictionary<string, Object>();
                Dictionary<string, Object> infoData = CreateVideoInfoDic(videoModel);
                if (configInfo != null)
                {
                    configInfo.Add(videoModel.UniqueID, infoData);
                    WriteDownLoadConfigBinaryPlist(configInfo);
                }
            }
            
        }

        private static Dictionary<string, object> CreateVideoInfoDic(VideoProcess videoModel)
        {
            // Maps a row to plist keys; optional fields are written only when their visibility
            // says they are known. VideoSize is stored as a double here and as a long by
            // UpdateVideoInfo; ReadDownLoadedVideo parses either through its string form.
            Dictionary<string, Object> infoData = new Dictionary<string, object>();
            infoData.Add("VideoName", videoModel.DownloadParameter.name);
            if (videoModel.SizeVisibility == Visibility.Visible)
            {
                infoData.Add("VideoSize", (double)videoModel.FileSize);
            }
            if (videoModel.DurationVisibility == Visibility.Visible)
            {
                infoData.Add("VideoDuration", videoModel.Duration);
            }
            infoData.Add("VideoDirectoryPath", videoModel.VideoDownLoadFilePath);
            infoData.Add("DownloadURL", videoModel.DownloadUrl);
            infoData.Add("UniqueID", videoModel.UniqueID);
            if (videoModel.FormatVisibility == Visibility.Visible)
            {
                infoData.Add("Format", videoModel.Format);
            }
            if (!string.IsNullOrEmpty(videoModel.VideoToDevicePath))
            {
                infoData.Add("VideoFilePath", videoModel.VideoToDevicePath);
            }
            // No DownLoadState is written at this point; UpdateVideoInfo adds it when the download
            // ends, so a row without it loads as failed.
            infoData.Add("ThumbnailPath", videoModel.Thumbnail);

            if (videoModel.VideoResolutionVisibility == Visibility.Visible)
            {
                infoData.Add("VideoResolution", videoModel.CodeRate);
            }
            return infoData;
        }

        private object ReadDownLoadConfigPlist()
        {
            // Reads the whole file with read-write sharing and parses it as a plist; a missing
            // file, read error or parse error returns null.
            byte[] data = null;
            try
            {
                if (File.Exists(videoConfigPath))
                {
                    FileStream fs = new FileStream(videoConfigPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    BinaryReader br = new BinaryReader(fs);
                    data = br.ReadBytes((int)fs.Length);
                    br.Close();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Debug);
            }
            if (data != null)
            {
                try
                {
                    return PListReadWrite.readPlist(data);
                }
                catch (Exception e)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Debug);
                }
            }
            return null;
        }

        private bool WriteDownLoadConfigBinaryPlist(object downLoadData)
        {
            // Deletes the old file, then writes the data as a binary plist. A failed delete skips
            // the write and returns false; a null argument also returns false after the delete.
            bool succ = true;
            if (File.Exists(videoConfigPath))
            {
                try
                {
                    File.Delete(videoConfigPath);
                }
                catch (Exception e)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Debug);
                    succ = false;
                }
            }
            if (downLoadData == null)
            {
                succ = false;
            }
            if (succ)
            {
                try
                {
                    PListReadWrite.writeBinary(downLoadData, videoConfigPath);
                }
                catch (Exception e)
                {
                    succ = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Debug);
                }
            }
            return succ;
        }

        private void UpdateVideoInfo(VideoProcess videoModel)
        {
            // Rewrites the row's path, thumbnail, size, duration, state and resolution in the
            // history, and adds the row's size to the running total on success.
            Dictionary<String, Object> configInfo = null;
            if (!string.IsNullOrEmpty(videoConfigPath) && File.Exists(videoConfigPath))
            {
                object downLoadData = ReadDownLoadConfigPlist();
                if (downLoadData != null && downLoadData is Dictionary<string, object>)
                {
                    configInfo = downLoadData as Dictionary<string, object>;
                    if (configInfo != null)
                    {
                        if (configInfo.ContainsKey(videoModel.UniqueID))
                        {
                            Dictionary<String, Object> infoData = configInfo[videoModel.UniqueID] as Dictionary<String, Object>;
                            if (infoData != null)
                            {
                                if (infoData.ContainsKey("VideoFilePath"))
                                {
                                    infoData["VideoFilePath"] = videoModel.VideoToDevicePath;
                                }
                                else
                                {
                                    infoData.Add("VideoFilePath", videoModel.VideoToDevicePath);
                                }
                                if (infoData.ContainsKey("ThumbnailPath"))
                                {
                                    infoData["ThumbnailPath"] = videoModel.Thumbnail;
                                }
                                else if (!string.IsNullOrEmpty(videoModel.Thumbnail))
                                {
                                    infoData.Add("ThumbnailPath", videoModel.Thumbnail);
                                }
                                // The size is written only when it is shown and has text.
                                if (videoModel.SizeVisibility == Visibility.Visible && !string.IsNullOrEmpty(videoModel.Size))
                                {
                                    if (infoData.ContainsKey("VideoSize"))
                                    {
                                        infoData["VideoSize"] = videoModel.FileSize;
                                    }
                                    else
                                    {
                                        infoData.Add("VideoSize", videoModel.FileSize);
                                    }
                                }

                                if (!string.IsNullOrEmpty(videoModel.Duration))
                                {
                                    if (infoData.ContainsKey("VideoDuration"))
                                    {
                                        infoData["VideoDuration"] = videoModel.Duration;
                                    }
                                    else
                                    {
                                        infoData.Add("VideoDuration", videoModel.Duration);
                                    }
                                }

                                // The state is stored by enum name, which ReadDownLoadedVideo
                                // compares with "Success".
                                if (infoData.ContainsKey("DownLoadState"))
                                {
                                    infoData["DownLoadState"] = videoModel.DownloadState.ToString();
                                }
                                else
                                {
                                    infoData.Add("DownLoadState", videoModel.DownloadState.ToString());
                                }

                                if(videoModel.DownloadState == DownLoadMeidaState.Success)
                                {
                                    AllListSize += videoModel.FileSize;
                                }
                                // The size text is reformatted on every update, even for failures.
                                AllListSizeStr = ToolsHelperView.GetFileSizeString(AllListSize, 0, false);

                                // An existing resolution key always takes the new rate; a new key
                                // is added only when VideoResolution has text.
                                if (infoData.ContainsKey("VideoResolution"))
                                {
                                    infoData["VideoResolution"] = videoModel.CodeRate;
                                }
                                else if (!string.IsNullOrEmpty(videoModel.VideoResolution))
                                {
                                    infoData.Add("VideoResolution", videoModel.CodeRate);
                                }
                            }
                        }
                        // The file is rewritten even when the row was not found.
                        WriteDownLoadConfigBinaryPlist(downLoadData);
                    }
                }
            }
        }
        #region 删除配置项目表记录
        private void DeleteVideoConfig(VideoProcess videoModel, bool isDeleteFile = false)
        {
            // Removes the row's history entry; with isDeleteFile set, also deletes its thumbnail
            // and file, except for multi-video rows. Deletion errors only log.
            string thumbPath = videoModel.Thumbnail;
            string videoFilePath = videoModel.VideoToDevicePath;
            Dictionary<String, Object> configInfo = null;
            if (!string.IsNullOrEmpty(videoConfigPath) && File.Exists(videoConfigPath))
            {
                object downLoadData = ReadDownLoadConfigPlist();
                if (downLoadData != null && downLoadData is Dictionary<string, object>)
                {
                    configInfo = downLoadData as Dictionary<string, object>;
                    if (configInfo != null)
                    {
                        if (configInfo.ContainsKey(videoModel.UniqueID))
                        {
                            if (isDeleteFile)
                            {
                                try
                                {
                                    if (!videoModel.IsMultiVideo)
                                    {
                                        if (File.Exists(thumbPath))
                                        {
                                            File.Delete(thumbPath);
                                        }
                                        //删除视频文件
                                        if (File.Exists(videoFilePath))
                                        {
                                            File.Delete(videoFilePath);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogMessager.WriteInfo("Delete pkl file fail.Message:" + e.Message);
                                }
                            }
                            // The entry is removed whether or not deleting its files worked.
                            configInfo.Remove(videoModel.UniqueID);
                        }
                        WriteDownLoadConfigBinaryPlist(downLoadData);
                    }
                }
            }
        }
        #endregion

        #region 清理按钮
        private ICommand _cleanAnalyzeListCommand;
        public ICommand CleanAnalyzeListCommand
        {
            get
            {
                // Each get returns a fresh command.
                return new RelayCommand((param) =>
                {
                    CleanAllAnalyzeListCommand();
                });
            }
            set
            {
                _cleanAnalyzeListCommand = value;
                this.OnPropertyChanged("CleanAnalyzeListCommand");
            }
        }

        private ICommand _cleanListCommand;
        public ICommand CleanListCommand
        {
            get
            {
                // Each get returns a fresh command calling CleanAllDownLoadListCommand.
                return new RelayCommand((param) =>
                {
                    CleanAllDownLoadListCommand();
                });
            }
            set
            {
                _cleanListCommand = value;
                this.OnPropertyChanged("CleanListCommand");
            }
        }

        private void CleanAllDownLoadListCommand()
        {
            // Offers to clear finished and failed rows that are not being imported; the dialog
            // gets their count and may ask to delete files as well.
            if (VideoProcessList.Count == 0)
            {
                return;
            }
            // The query is lazy: it runs against VideoProcessList each time it is enumerated.
            IEnumerable<VideoProcess> ProgressList = VideoProcessList.Where(video =>
                ((video.DownloadState == DownLoadMeidaState.Success || video.DownloadState == DownLoadMeidaState.Fail) && !video.IsImportToDevice));

            string CONFIRM_ALL_Tip = LanguageResManager.GetResourceValue("VideoDownload_CleanList_Tip");
            ProgramCaches mgr = ProgramCaches.getInstence();

            ConfirmViewModel VM = new ConfirmViewModel(CONFIRM_ALL_Tip, ButtonType.YesNO, false);

            
                Window currentApp = new ConfirmWindow(true, ProgressList == null ? 0 : ProgressList.Count())
                {
                    DataContext = VM,
                    Owner = mgr.MainWindowObject,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                currentApp.ShowDialog();
            

            if (VM.ConfirmResult)
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, VideoDownloadActionEnum.Clean, "Clean List History");
                // Confirming always returns to the start page layout, even when nothing matched.
                WebURLVisibility = Visibility.Visible;
                AnalyzeListVisibility = Visibility.Collapsed;
                BackimgVisibility = Visibility.Visible;
                // Indexes are collected first because removing rows while enumerating the lazy
                // query would throw.
                List<int> indexForDeleteCache = new List<int>();
                if (ProgressList != null && ProgressList.Count() > 0)
                {
                    foreach (VideoProcess progress in ProgressList) 
                    {
                        DeleteVideoConfig(progress, VM.IsDeleteFile);
                        if (VideoProcessList != null && VideoProcessList.Count > 0)
                        {
                            int index = VideoProcessList.IndexOf(progress);
                            indexForDeleteCache.Add(index);
                        }
                    }
                    // Removing from the highest index down keeps the remaining indexes valid; for
                    // indexes 1 and 3, row 3 goes first, then row 1. Each removal subtracts a
                    // successful row's size.
                    foreach (int index in indexForDeleteCache.OrderByDescending(s => s).ToList())
                    {
                        VideoProcessList.RemoveAt(index);
                    }

                    if (VideoProcessList == null || VideoProcessList.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }

                    SetDownloadListCountTipText();
                }
            }
        }
    
        private void CleanAllAnalyzeListCommand()
        {
        }
        #endregion


        /// <summary>
        /// Rows waiting to be pushed, in the order ToDeviceCommand queued them.
        /// </summary>
        private Queue<VideoProcess> downloadQue = new Queue<VideoProcess>();
        /// <summary>
        /// Import for the current row; the end handlers detach from it and set it to null.
        /// </summary>
        private AndroidImportViewModel transferVM;
        #region ImportToDevice
        /// <summary>
        /// True while a row is being pushed; ToDeviceCommand and the end handlers start the next
        /// push only when it is false.
        /// </summary>
        private bool isImportingVideo = false;
        VideoProcess currentImportVideo = null;
        public void ImportToDevice()
        {
            // Takes the next queued row and starts its push, or, with the queue empty, ends the
            // import run.
            if (downloadQue.Count > 0)
            {
                currentImportVideo = downloadQue.Dequeue();
                // A row that lost its import flag, canceled while queued, is skipped by moving to
                // the next one.
                if (currentImportVideo.IsImportToDevice)
                {
                    isImportingVideo = true;
                    currentImportVideo.IsImporting = true;
                    // Null when the file is missing, which ends the row as failed below.
                    ImportAndroidTempData importData = GetImportFileInfo(currentImportVideo.VideoToDevicePath);

                    if (importData != null)
                    {
                        ARDeviceInfo deviceInfo = null;
                        // The target's Android device comes first, then the row's own.
                        if (currentImportVideo.DownloadTypeModel != null && currentImportVideo.DownloadTypeModel.ToAndroidDeviceObject != null)
                        {
                            deviceInfo = currentImportVideo.DownloadTypeModel.ToAndroidDeviceObject;
                        }
                        else
                        {
                            deviceInfo = currentImportVideo.ToAndroidDeviceObject;
                        }

                        if (deviceInfo != null)
                        {
                            bool isDeviceConnect = false;
                            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                            if (mainVM != null)
                            {
                                // The device counts as connected only if an Android entry with the
                                // same serial number is in the main window's device list.
                                foreach (var modeItem in mainVM.MenuTabControlVM.DeviceCollection)
                                {
                                    if (modeItem._arDevice != null)
                                    {
                                        if (deviceInfo.SerialNumber == modeItem._arDevice.SerialNumber)
                                        {
                                            isDeviceConnect = true;
                                        }
                                    }
                                }
                            }
                            if (!isDeviceConnect)
                            {
                                // A disconnected device ends the row through the error handler,
                                // which also starts the next row.
                                transferVM_ImportDownLoadErrorEvent();
                                return;
                            }
                            LogMessager.WriteInfo(string.Format("Begin improt {0} to device.", currentImportVideo.Name));
                            currentImportVideo.Progress = LanguageResManager.GetResourceValue("ImportSync_id_20");
                            currentImportVideo.progressKey = "ImportSync_id_20";
                            currentImportVideo.progressCombainString = string.Empty;
                            List<ImportAndroidTempData> datas = new List<ImportAndroidTempData>();
                            datas.Add(importData);
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.VideoDownload, "Manual Import", "Import");
                            // One import view model per file; its three events end this row and
                            // continue the queue.
                            transferVM = new AndroidImportViewModel(datas, deviceInfo);
                            transferVM.ImportDownLoadCompletedEvent += transferVM_ImportDownLoadCompletedEvent;
                            transferVM.ImportDownLoadProgressValueEvent += transferVM_ImportDownLoadProgressValueEvent;
                            transferVM.ImportDownLoadErrorEvent += transferVM_ImportDownLoadErrorEvent;
                            // The push runs on its own thread, so progress and end events arrive
                            // off the UI thread.
                            FunctionInvoke.InvokeByThread(() =>
                              {
                                  transferVM.StartProgress();
                              }, "ThreadMediaDownloadToAndroid");
                            return;
                        }
                        else
                        {
                            // No device object: the row is flagged as an error and the completed
                            // handler shows the failure and moves on.
                            isImportingVideo = false;
                            LogMessager.WriteInfo("Device lost, video import stop!");
                            currentImportVideo.IsOcurredError = true;
                            transferVM_ImportDownLoadCompletedEvent();
                            return;
                        }
                    }
                    else
                    {
                        // A missing file also ends through the completed handler with the failure
                        // flag set.
                        isImportingVideo = false;
                        LogMessager.WriteInfo(string.Format("Import video {0} not exist.", currentImportVideo.VideoToDevicePath));
                        currentImportVideo.IsOcurredError = true;
                        transferVM_ImportDownLoadCompletedEvent();
                        return;
                    }
                }
                else
                {
                    ImportToDevice();
                }
            }
            else
            {
                // Empty queue: the import run ends. For unregistered copies, the completion panel
                // shows once nothing is downloading or importing.
                isImportingVideo = false;
                if (!SoftwareInfo.IsRegister)
                {
                    IEnumerable<VideoProcess> ProgressList = VideoProcessList.Where(video => video.DownloadState == DownLoadMeidaState.DownLoading || video.IsImportToDevice);
                    if (ProgressList == null || ProgressList.Count() == 0)
                    {
                        if (System.Windows.Application.Current != null)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                DownLoadCompleteDescriptTips = string.Format(LanguageResManager.GetResourceValue("DownLoadCompleteDescriptTips"), successDownLoadCount);
                                SwitchToCompletePanel();
                            });
                        }
                    }
                }
            }
        }

        private ImportAndroidTempData GetImportFileInfo(string filePath)
        {
            // Builds import data for one file: Movies for video types, Music otherwise. Files with
            // no extension or .webm are probed with the media info library.
            if (!File.Exists(filePath))
            {
                return null;
            }
            MediaTypeDll mediaTypeDll = new MediaTypeDll();
            ImportAndroidTempData tempData = null;
            string extension = Tools.TryGetExtension(filePath);
            // 增加parse视频文件 视频内嵌音频文件处理
            bool isMutilMedia = false;
            // The general format, lowercased, replaces the extension, and any video stream forces
            // the Movies category.
            if (string.IsNullOrEmpty(extension) || extension == ".webm")
            {
                if (File.Exists(filePath))
                {
                    mediaTypeDll.Open(filePath);
                    string extensionMedia = mediaTypeDll.Get(StreamKind.General, 0, "Format");
                    string extensionVideo = mediaTypeDll.Get(StreamKind.Video, 0, "Format");
                    if (!string.IsNullOrEmpty(extensionVideo))
                    {
                        isMutilMedia = true;
                    }

                    if (!string.IsNullOrEmpty(extensionMedia))
                    {
                        extension = extensionMedia.ToLower().Trim();
                    }
                }
                else
                {
                    return null;
                }
            }
            if (mediaTypeDll != null)
            {
                mediaTypeDll.Close();
            }
            // For example "clip.mkv" maps to Video and Movies, while "song.mp3" falls to the
            // default and gets Music.
            ContentEnum fileType = CheckImportFileType(extension);
            tempData = new ImportAndroidTempData();
            if (fileType == ContentEnum.Video)
            {
                tempData.ItemCategory = MenuItemCategory.Movies;
            }
            else
            {
                tempData.ItemCategory = MenuItemCategory.Music;
            }
            if(isMutilMedia)
            {
                tempData.ItemCategory = MenuItemCategory.Movies;
            }
            List<string> data = new List<string>();
            data.Add(filePath);
            tempData.ImportDatas = data;
            return tempData;
        }

        private ContentEnum CheckImportFileType(string extension)
        {
            // Lowercases and strips all dots before matching, so ".MP4" and "mp4" both map to
            // Video; unknown or empty input gives Music.
            ContentEnum contentEnum = ContentEnum.Music;
            string temp = "";
            if (!string.IsNullOrEmpty(extension))
            {
                temp = extension.ToLower();
                temp = temp.Replace(".", "");
                switch (temp)
                {
                    case "pdf":
                    case "epub":
                        contentEnum = ContentEnum.Book;
                        break;
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        contentEnum = ContentEnum.Photo;
                        break;
                    case "apk":
                        contentEnum = ContentEnum.Application;
                        break;
                    case "mp4":
                    case "m4v":
                    case "mov":
                    case "mkv":
                    case "flv":
                    case "avi":
                    case "wmv":
                    case "3gp":
                        contentEnum = ContentEnum.Video;
                        break;
                    case "m4a":
                        contentEnum = ContentEnum.VoiceMemo;
                        break;
                    case "vcf":
                        contentEnum = ContentEnum.Contact;
                        break;
                    default:
                        contentEnum = ContentEnum.Music;
                        break;
                }
            }
            return contentEnum;
        }

        /// <summary>
        /// Ends the current push as failed: clears its import flags, shows the transfer-failed tip
        /// and icon, restores the main window and starts the next queued row.
        /// </summary>
        private void transferVM_ImportDownLoadErrorEvent()
        {
            LogMessager.WriteInfo(string.Format("Import {0} to device failed.", currentImportVideo.Name));
            // The import view model still raises its completed event when its run ends, after the
            // next queued item may have started; it is detached so that event cannot end that item.
            if (transferVM != null)
            {
                transferVM.ImportDownLoadCompletedEvent -= transferVM_ImportDownLoadCompletedEvent;
                transferVM.ImportDownLoadProgressValueEvent -= transferVM_ImportDownLoadProgressValueEvent;
                transferVM.ImportDownLoadErrorEvent -= transferVM_ImportDownLoadErrorEvent;
            }
            transferVM = null;
            currentImportVideo.IsOcurredError = true;
            currentImportVideo.IsImportToDevice = false;
            currentImportVideo.IsImporting = false;
            currentImportVideo.ImportToDeviceBgVisibility = Visibility.Collapsed;
            isImportingVideo = false;
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    currentImportVideo.ProgressPanelVisibility = Visibility.Collapsed;
                    currentImportVideo.PermisionPanelVisibility = Visibility.Collapsed;
                    currentImportVideo.ContinuePanelVisibility = Visibility.Collapsed;
                    currentImportVideo.TransferPanelVisibility = Visibility.Visible;
                    currentImportVideo.VideoInfoVisibility = Visibility.Visible;
                    currentImportVideo.VideoStateTextVisibility = Visibility.Collapsed;
                    currentImportVideo.TransferTips = LanguageResManager.GetResourceValue("downloadpageTransferFailedTips");
                    ImageSource TransferTipsIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadPageImportFailImg")));
                    currentImportVideo.TransferTipsIcon = TransferTipsIcon;
                });
            }
            // Clears IsAirSyncing and re-enables the page buttons, skin and language menus, and
            // calls SetSearchControlVisibility(false).
            ProgramCaches proCache = ProgramCaches.getInstence();
            proCache.IsAirSyncing = false;
            HomeMainViewModel mainVM = proCache.MainWindowVM;
            if (mainVM != null)
            {
                if (!isImportingVideo)
                {
                    mainVM.IsPageBtnEnable = true;
                    mainVM.IsSkinMenuEnabled = true;
                    mainVM.SetSearchControlVisibility(false);
                    mainVM.LanguageMenuEnabled = true;
                }
            }
            // isImportingVideo was just cleared, so the next queued row always starts here.
            if (!isImportingVideo)
            {
                ImportToDevice();
            }
        }

        private void transferVM_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            // Progress from 0 to 1 moves the row's bar; 0.5 gives fill 112, margin -112 and "50.00
            // %". Values above 1 are ignored.
            double backGroundLocation = _probarWidth * progressValue;
            if (backGroundLocation > _probarWidth)
            {
                return;
            }
            Thickness bgMargin = new Thickness(-_probarWidth + backGroundLocation, 0, 0, 0);
            currentImportVideo.DownloadProgressBgMargin = bgMargin;
            currentImportVideo.DownloadProgressPercent = backGroundLocation;
            string processStr = (progressValue * 100).ToString("0.00") + " %";
            // The text names the device transfer or the conversion step; a full bar during
            // conversion shows the waiting-for-transfer text.
            if (isTransferToDevice)
            {
                currentImportVideo.Progress = string.Format(LanguageResManager.GetResourceValue("DownloadListPageImportProgressTips"), processStr);
            }
            else
            {
                currentImportVideo.Progress = string.Format(LanguageResManager.GetResourceValue("DownloadListPageImportConvertTips"), processStr);
                if (backGroundLocation == _probarWidth)
                {
                    currentImportVideo.Progress = LanguageResManager.GetResourceValue("ImportSync_id_20");
                }
            }
        }

        /// <summary>
        /// Ends the current push: clears its import flags, refreshes the main window state and
        /// starts the next queued item. A pushed item goes back to its normal panel; an item that
        /// ImportToDevice has already flagged IsOcurredError shows the failure tip and icon.
        /// </summary>
        private void transferVM_ImportDownLoadCompletedEvent()
        {
            LogMessager.WriteInfo(string.Format(currentImportVideo.IsOcurredError ? "Import {0} to device failed." : "Import {0} to device completed.", currentImportVideo.Name));
            // The import view model raises this event once for the pushed file and again when its
            // run ends, after the next queued item may have started; only the first ends the push.
            if (transferVM != null)
            {
                transferVM.ImportDownLoadCompletedEvent -= transferVM_ImportDownLoadCompletedEvent;
                transferVM.ImportDownLoadProgressValueEvent -= transferVM_ImportDownLoadProgressValueEvent;
                transferVM.ImportDownLoadErrorEvent -= transferVM_ImportDownLoadErrorEvent;
            }
            transferVM = null;
            currentImportVideo.IsImportToDevice = false;
            currentImportVideo.IsImporting = false;
            currentImportVideo.ImportToDeviceBgVisibility = Visibility.Collapsed;
            isImportingVideo = false;
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    currentImportVideo.ProgressPanelVisibility = Visibility.Collapsed;
                    currentImportVideo.PermisionPanelVisibility = currentImportVideo.IsOcurredError ? Visibility.Collapsed : Visibility.Visible;
                    currentImportVideo.ContinuePanelVisibility = Visibility.Collapsed;
                    currentImportVideo.TransferPanelVisibility = currentImportVideo.IsOcurredError ? Visibility.Visible : Visibility.Collapsed;
                    currentImportVideo.VideoInfoVisibility = Visibility.Visible;
                    currentImportVideo.VideoStateTextVisibility = Visibility.Collapsed;
                    if (currentImportVideo.IsOcurredError)
                    {
                        currentImportVideo.TransferTips = LanguageResManager.GetResourceValue("downloadpageTransferFailedTips");
                        ImageSource TransferTipsIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadPageImportFailImg")));
                        currentImportVideo.TransferTipsIcon = TransferTipsIcon;
                    }
                    // Refreshes the main window's download indicator after the row leaves the push
                    // state.
                    ControlMainWindowDisplay();
                });
            }
            if (!isImportingVideo)
            {
                ImportToDevice();
            }
        }
        #endregion

        public void SwitchToCompletePanel()
        {
            // Does nothing until the success count reaches the activity's download threshold; then
            // it builds the completion text, decides whether to defer it, and resets the count.
            if (_downloadManageView != null)
            {
                int countResult = Utilities.ActivityTool.ActivityHelp.getInstence().MediaDownloadInfo.DonwloadCount;
                HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                    if (successDownLoadCount >= countResult)
                    {
                        bool isEn = true;
                        string culture = LanguageResManager.Culture;
                        if (!string.IsNullOrEmpty(culture))
                        {
                            // en-US selects the Tips resources, other cultures the Titles
                            // resources, each with a singular and plural form.
                            isEn = culture == "en-US";
                        }
                        if (successDownLoadCount > 1)
                        {
                            DownLoadCompleteDescriptTips = isEn ? string.Format(LanguageResManager.GetResourceValue("VideosDownLoadCompleteActivity_Tips"), successDownLoadCount) :
                                  string.Format(LanguageResManager.GetResourceValue("VideosDownLoadCompleteActivity_Titles"), successDownLoadCount);
                        }
                        else
                        {
                            DownLoadCompleteDescriptTips = isEn ? string.Format(LanguageResManager.GetResourceValue("VideosDownLoadCompleteActivity_Tip"), successDownLoadCount) :
                                       string.Format(LanguageResManager.GetResourceValue("VideosDownLoadCompleteActivity_Title"), successDownLoadCount);
                        }
                        TextBlock completeTextBlock = new TextBlock();
                        // The text is split on XXXX: the part before, the count in its own color
                        // and the part after become three runs, so "A XXXX B" with count 3 gives
                        // "A", "3", "B". Text without XXXX leaves the block empty.
                        string[] tips = DownLoadCompleteDescriptTips.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        if (tips != null && tips.Length > 1)
                        {
                            Run containResource = null;
                            if (!string.IsNullOrEmpty(tips[0]))
                            {
                                containResource = new Run();
                                containResource.Text = tips[0];
                                containResource.Foreground = LanguageResManager.GetBrushValue("ActivityTitleColor");
                                completeTextBlock.Inlines.Add(containResource);
                            }
                            containResource = new Run();
                            containResource.Text = successDownLoadCount + "";
                            containResource.Foreground = new BrushConverter().ConvertFromString(LanguageResManager.GetResourceValue("ExploreBtnNormalColor")) as SolidColorBrush;
                            completeTextBlock.Inlines.Add(containResource);
                            containResource = new Run();
                            containResource.Text = tips[1];
                            containResource.Foreground = LanguageResManager.GetBrushValue("ActivityTitleColor");
                            completeTextBlock.Inlines.Add(containResource);
                        }
                        // On the download view with the analyze panel fully visible, nothing is
                        // deferred; otherwise the block is stored on the view for later display.
                        if (mainVM.CurrViewEnum == ControlViewEnum.DownLoadView && _downloadManageView.analyzePanel.Opacity == 1)
                        {
                            isShowDownLoadComplete = false;
                        }
                        else
                        {
                            _downloadManageView.tempTextBlock = completeTextBlock;
                            isShowDownLoadComplete = true;
                        }
                        successDownLoadCount = 0;
                }
            }
        }

        #region 获取最新的插件
        /// <summary>
        /// 获取缓存插件的路径
        /// </summary>
        /// <returns></returns>
        private string GetUpdateCachePath()
        {
            // Returns the AutoUpdate folder under the app data path, creating it if missing; an
            // empty app data path is returned as is.
            string tmpPath = CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(tmpPath))
            {
                tmpPath = Path.Combine(tmpPath, "AutoUpdate");
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
            }
            return tmpPath;
        }
        #endregion

        #region 控制下载配置表
        public int ControlDownLoadConfig(int count = 999)
        {
            // A count of 999 reads the stored success counter and returns it; any other count
            // updates the counter only if the key already exists, returning 0.
            int value = 0;
            string folderPath = Tools.GetAPPDATAPath();
            Dictionary<String, Object> configInfo = null;
            //检查配置文件夹是否存在
            if (!string.IsNullOrEmpty(folderPath))
            {
                // When the DownLoadConfig folder had to be created, nothing is read and 0 is
                // returned.
                folderPath = Path.Combine(folderPath, "DownLoadConfig");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                else
                {
                    string downLoadConfigPath = Path.Combine(folderPath, "DownLoadConfig.plist");
                    // Only when DownLoadConfig.plist exists in that folder is the dictionary from
                    // ReadDownLoadConfigPlist consulted.
                    if (File.Exists(downLoadConfigPath))
                    {
                        object downLoadData = ReadDownLoadConfigPlist();
                        if (downLoadData != null && downLoadData is Dictionary<string, object>)
                        {
                            configInfo = downLoadData as Dictionary<string, object>;
                            if (configInfo != null && configInfo.Count > 0)
                            {
                                if (count == 999)
                                {
                                    if (configInfo.ContainsKey("DownloadSuccessCount") && configInfo["DownloadSuccessCount"] != null)
                                    {
                                        value = Convert.ToInt32(configInfo["DownloadSuccessCount"]);
                                    }
                                    else
                                    {
                                        configInfo.Add("DownloadSuccessCount", count);
                                        WriteDownLoadConfigBinaryPlist(configInfo);
                                    }
                                }
                                else
                                {
                                    if (configInfo.ContainsKey("DownloadSuccessCount") && configInfo["DownloadSuccessCount"] != null)
                                    {
                                        configInfo["DownloadSuccessCount"] = count;
                                        WriteDownLoadConfigBinaryPlist(configInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return value;
        }
        #endregion

        #region 转换抓取视频数据
        private void GetDownloadItemOtherProperty(VideoProcess vProcess)
        {
            // Fills size, duration and resolution from the downloaded file, but only for values
            // still hidden, so known values are never replaced. An exception or no media info
            // leaves the row unchanged.
            MediaInfoTool mediaInfoTool = MediaInfoTool.getInstence();
            MediaFile mediaFile = null;
            try
            {
                mediaFile = mediaInfoTool.GetDownLoadMediaInfo(vProcess.VideoToDevicePath);
            }
            catch (Exception e)
            {
                mediaFile = null;
                LogMessager.WriteInfo("Get Download item property exception:" + e.Message);
            }
            if (mediaFile == null)
            {
                return;
            }

            if (vProcess.SizeVisibility == Visibility.Collapsed && mediaFile.FileLength > 0)
            {
                vProcess.VideoSize = mediaFile.FileLength;
                vProcess.Size = ToolsHelperView.GetFileSizeString(mediaFile.FileLength, 2, true);
                vProcess.SizeVisibility = Visibility.Visible;
            }
            if (vProcess.DurationVisibility == Visibility.Collapsed && mediaFile.ConvertLength > 0)
            {
                vProcess.Duration = Helpers.GetTimeString((long)mediaFile.ConvertLength);
                vProcess.DurationVisibility = Visibility.Visible;
            }
            if (vProcess.VideoResolutionVisibility == Visibility.Collapsed && !string.IsNullOrEmpty(mediaFile.VideoResolution))
            {
                vProcess.VideoResolution = mediaFile.VideoResolution;
                vProcess.VideoResolutionVisibility = Visibility.Visible;
            }
        }
        #endregion

        #region 获取下载视频缩略图
        private void GetDownloadItemThumbnail(VideoProcess vProcess)
        {
            // Makes a thumbnail with ffmpeg when the row has no existing thumbnail file.
            if (vProcess == null)
            {
                return;
            }

            string ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");
            if (!File.Exists(ffmpeg))
            {
                LogMessager.WriteInfo("ffmpeg.exe not exist!");
                return;
            }

            bool isCreateThumb = false;
            if (!string.IsNullOrEmpty(vProcess.Thumbnail) && File.Exists(vProcess.Thumbnail))
            {
                isCreateThumb = false;
            }
            else
            {
                isCreateThumb = true;
            }

            if (isCreateThumb)
            {
                string filePath = vProcess.VideoToDevicePath;
                string ThumnailCachesPath = Path.Combine(CommonTools.GetAPPDATAPath(), "ThumnailCachesPath");
                if (!Directory.Exists(ThumnailCachesPath))
                {
                    Directory.CreateDirectory(ThumnailCachesPath);
                }

                // Cached under the app data folder as <row ID>_thumbnail.jpg; an existing cache
                // file ends the method before any new extraction.
                string thumFilePath = Path.Combine(ThumnailCachesPath, vProcess.ID + "_thumbnail.jpg");

                if (File.Exists(thumFilePath))
                {
                    return;
                }
                try
                {
                    ConvertEncoder converter = new ConvertEncoder();
                    converter.FFmpegPath = ffmpeg;

                    // On success the row keeps the path and the icon is loaded on the UI thread;
                    // without a running application only the path is set.
                    if (converter.GetVideoThumbnail(filePath, thumFilePath))
                    {
                        vProcess.Thumbnail = thumFilePath;
                        if (System.Windows.Application.Current == null)
                        {
                            return;
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            BitmapSource thumNaile = ImageHelper.GetDownLoadThumbnailData(thumFilePath, 80, 130);
                            if (thumNaile != null)
                            {
                                vProcess.MediaIcon = thumNaile;
                            }
                        });
                    }
                    else
                    {
                        LogMessager.WriteInfo("Get Video Download Thumbnail Error.");
                    }
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo("Get Video Download Thumbnail Exception:" + e.Message);
                }
            }

        }
        #endregion

        private void ControlMainWindowDisplay()
        {
            // Updates the empty-state image, shows or hides the main window's download progress,
            // sets the downloading count and refreshes the list tip.
            if (VideoProcessList == null || VideoProcessList.Count == 0)
            {
                IsHasData = Visibility.Visible;
            }
            else
            {
                IsHasData = Visibility.Collapsed;
            }
            ProgramCaches procache = ProgramCaches.getInstence();
            HomeMainViewModel homeVM = procache.MainWindowVM;
            MainWindow mainW = procache.MainWindowObject;
            // Lazy query: it is counted inside the dispatcher call, so it sees the row states at
            // that moment.
            IEnumerable<VideoProcess> videoProgressList = VideoProcessList.Where(video => video.DownloadState == DownLoadMeidaState.DownLoading);
            if (System.Windows.Application.Current == null) return;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (videoProgressList == null || videoProgressList.Count() == 0)
                {
                    if (homeVM != null)
                    {
                        if (mainW != null)
                        {
                            mainW.downLoadBtn.DownLoadProgressVisibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    if (homeVM != null)
                    {
                        if (mainW != null)
                        {
                            mainW.downLoadBtn.DownLoadProgressVisibility = Visibility.Visible;
                        }
                        // The count is only updated while something downloads; when none does, the
                        // indicator is hidden and the old count stays.
                        homeVM.DownloadCount = videoProgressList.Count().ToString();
                    }
                }
            });
            SetDownloadListCountTipText();
        }
    }
}
