/*
 * Holds the bindable state behind a media download screen and a few asynchronous helper routines.
 * VideoProcess carries one downloadable item's text, sizes, visibilities and commands.
 * MediaDetailModel groups such items into separate video and audio lists. DownLoadToModel
 * describes a download destination, and InternetURLModel describes a link entry. Most setters call
 * OnPropertyChanged after storing the value, but several store silently, so a bound view only
 * learns of those values when something else notifies. DownLoadMediaViewModel is separate: it
 * reads the start of a file through one shared buffer and runs methods through delegate
 * BeginInvoke/EndInvoke pairs, with EndInvoke called in completion callbacks.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using CommonModelLibrary.Model;
using SyncLibrary;
using SyncLibrary.Model;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VideoDownload.Model;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia
{
    /// <summary>
    /// One downloadable media item as the view sees it. Text fields start as "--" or an empty
    /// string, and the panel visibilities start Collapsed. Visibility fields with no initializer
    /// take the enum's default, Visible. ID, ProcessId, Block, TotalBlock, VideoSize, Thumbnail,
    /// VideoID, DownloadURl, LinearGradientBrushBg, DownloadState, FileSize, DownloadUrl, CodeRate
    /// and DownloadParameter store their value without calling OnPropertyChanged. Changing any of
    /// them after the view has read it leaves the display unchanged until another notification
    /// arrives.
    /// </summary>
    public class VideoProcess : ViewModelBase
    {
        private string _uniqueID = "";

        private string _id = "";

        /// <summary>
        /// -1 is the starting value until a caller assigns a process id; nothing in this class sets
        /// it.
        /// </summary>
        private int _processId = -1;

        private string _name = "--";

        /// <summary>
        /// Public fields, not properties, so writes to them bypass OnPropertyChanged entirely.
        /// </summary>
        public string progressKey = string.Empty;

        public string progressCombainString = string.Empty;

        private string _progress = "";

        private double _downloadProgressPercent;

        /// <summary>
        /// The left margin starts at -224 with the other three sides at zero; the setter below
        /// replaces the whole Thickness and notifies.
        /// </summary>
        private Thickness _downloadProgressBgMargin = new Thickness(-224.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// Block and TotalBlock both start at 1 and are plain storage here; no code in this class
        /// reads or checks them.
        /// </summary>
        private int _block = 1;

        private int _totalBlock = 1;

        private string _speed = "--";

        private string _size = "--";

        private long _videoSize;

        /// <summary>
        /// No initializer, so this starts as Visibility.Visible (the enum's zero value), unlike the
        /// panel visibilities further down, which start Collapsed.
        /// </summary>
        private Visibility _sizeVisibility;

        private string _format = "--";

        private string _displayFormat = "--";

        private Visibility _formatVisibility;

        private string _thumbnail = "";

        private ImageSource _meidaIcon;

        private string _duration = "";

        private Visibility _durationVisibility;

        private string _videoResolution = "";

        private Visibility _videoResolutionVisibility;

        private string _videoKind = "";

        private string _videoID = "";

        private IPod _toDeviceObject;

        private DownLoadToModel _downloadTypeModel;

        private string _videoDownLoadFilePath = "";

        private string _videoToDevicePath = "";

        private Visibility _progressPanelVisibility = Visibility.Collapsed;

        private Visibility _permisionPanelVisibility = Visibility.Collapsed;

        private Visibility _continuePanelVisibility = Visibility.Collapsed;

        private Visibility _transferPanelVisibility = Visibility.Collapsed;

        private Visibility _videoInfoVisibility;

        private Visibility _videoStateTextVisibility = Visibility.Collapsed;

        private string _transferTips;

        private ImageSource _transferTipsIcon;

        private bool _todeviceEnable;

        private bool _isImportToDevice;

        private bool _isImporting;

        private bool _isOcurredError;

        private string _downloadURl = "";

        private Visibility _importToDeviceBgVisibility = Visibility.Collapsed;

        private LinearGradientBrush _linearGradientBrushBg;

        /// <summary>
        /// Starts at NoState, and its setter does not notify, so the view has to read it
        /// indirectly.
        /// </summary>
        private DownLoadMeidaState _downloadState = DownLoadMeidaState.NoState;
        /// <summary>
        /// This field group backs the properties near the end of the class; fileSize, downloadUrl
        /// and codeRate feed DownloadSuccessTraceLable.
        /// </summary>
        long fileSize;
        string downloadUrl;
        /// <summary>
        /// Starts as "--" like the other placeholder text, so DownloadSuccessTraceLable shows "--"
        /// until a rate is assigned.
        /// </summary>
        string codeRate = "--";

        bool isWaitting;
        bool isBestResult;
        bool _isMultiVideo;
        ICommand commandDownload;
        bool isVideo;
        DownloadEntity downloadParameter;
        double operationProgress;
        bool isDwonloadButtonEnabled;

        ICommand _downloadFinderCommand;

        ICommand _downloadDeleteCommand;

        ICommand _downloadToDeviceCommand;

        ICommand _continueDownloadCommand;

        ICommand _cancelDownloadCommand;
        ARDeviceInfo _toAndroidDeviceObject;

        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
            set
            {
                _uniqueID = value;
                OnPropertyChanged("UniqueID");
            }
        }

        /// <summary>
        /// Stores silently; no change notification is raised for ID.
        /// </summary>
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public bool IsMultiVideo
        {
            get
            {
                return _isMultiVideo;
            }
            set
            {
                _isMultiVideo = value;
            }
        }

        public int ProcessId
        {
            get
            {
                return _processId;
            }
            set
            {
                _processId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public double DownloadProgressPercent
        {
            get
            {
                return _downloadProgressPercent;
            }
            set
            {
                _downloadProgressPercent = value;
                OnPropertyChanged("DownloadProgressPercent");
            }
        }

        public Thickness DownloadProgressBgMargin
        {
            get
            {
                return _downloadProgressBgMargin;
            }
            set
            {
                _downloadProgressBgMargin = value;
                OnPropertyChanged("DownloadProgressBgMargin");
            }
        }

        public int Block
        {
            get
            {
                return _block;
            }
            set
            {
                _block = value;
            }
        }

        public int TotalBlock
        {
            get
            {
                return _totalBlock;
            }
            set
            {
                _totalBlock = value;
            }
        }

        public string Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Raw byte count kept apart from the Size display string; setting one does not update the
        /// other.
        /// </summary>
        public long VideoSize
        {
            get
            {
                return _videoSize;
            }
            set
            {
                _videoSize = value;
            }
        }

        public Visibility SizeVisibility
        {
            get
            {
                return _sizeVisibility;
            }
            set
            {
                _sizeVisibility = value;
                OnPropertyChanged("SizeVisibility");
            }
        }

        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
                OnPropertyChanged("Format");
            }
        }

        public string DisplayFormat
        {
            get
            {
                return _displayFormat;
            }
            set
            {
                _displayFormat = value;
                OnPropertyChanged("DisplayFormat");
            }
        }

        public Visibility FormatVisibility
        {
            get
            {
                return _formatVisibility;
            }
            set
            {
                _formatVisibility = value;
                OnPropertyChanged("FormatVisibility");
            }
        }

        public string Thumbnail
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
            }
        }

        public ImageSource MediaIcon
        {
            get
            {
                return _meidaIcon;
            }
            set
            {
                _meidaIcon = value;
                OnPropertyChanged("MediaIcon");
            }
        }

        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public Visibility DurationVisibility
        {
            get
            {
                return _durationVisibility;
            }
            set
            {
                _durationVisibility = value;
                OnPropertyChanged("DurationVisibility");

            }
        }

        public string VideoResolution
        {
            get
            {
                return _videoResolution;
            }
            set
            {
                _videoResolution = value;
                OnPropertyChanged("VideoResolution");
            }
        }

        public Visibility VideoResolutionVisibility
        {
            get
            {
                return _videoResolutionVisibility;
            }
            set
            {
                _videoResolutionVisibility = value;
                OnPropertyChanged("VideoResolutionVisibility");
            }
        }

        public string VideoKind
        {
            get
            {
                return _videoKind;
            }
            set
            {
                _videoKind = value;
                OnPropertyChanged("VideoKind");
            }
        }

        public string VideoID
        {
            get
            {
                return _videoID;
            }
            set
            {
                _videoID = value;
            }
        }

        public IPod ToDeviceObject
        {
            get
            {
                return _toDeviceObject;
            }
            set
            {
                _toDeviceObject = value;
                OnPropertyChanged("ToDeviceObject");
            }
        }

        public DownLoadToModel DownloadTypeModel
        {
            get
            {
                return _downloadTypeModel;
            }
            set
            {
                _downloadTypeModel = value;
                OnPropertyChanged("DownloadTypeModel");
            }
        }

        public string VideoDownLoadFilePath
        {
            get
            {
                return _videoDownLoadFilePath;
            }
            set
            {
                _videoDownLoadFilePath = value;

                OnPropertyChanged("VideoDownLoadFilePath");
            }
        }

        public string VideoToDevicePath
        {
            get
            {
                return _videoToDevicePath;
            }
            set
            {
                _videoToDevicePath = value;
                OnPropertyChanged("VideoToDevicePath");
            }
        }

        public Visibility ProgressPanelVisibility
        {
            get
            {
                return _progressPanelVisibility;
            }
            set
            {
                _progressPanelVisibility = value;
                OnPropertyChanged("ProgressPanelVisibility");
            }
        }

        public Visibility PermisionPanelVisibility
        {
            get
            {
                return _permisionPanelVisibility;
            }
            set
            {
                _permisionPanelVisibility = value;

                OnPropertyChanged("PermisionPanelVisibility");
            }
        }

        public Visibility ContinuePanelVisibility
        {
            get
            {
                return _continuePanelVisibility;
            }
            set
            {
                _continuePanelVisibility = value;
                OnPropertyChanged("ContinuePanelVisibility");
            }
        }

        public Visibility TransferPanelVisibility
        {
            get
            {
                return _transferPanelVisibility;
            }
            set
            {
                _transferPanelVisibility = value;
                OnPropertyChanged("TransferPanelVisibility");
            }
        }

        public Visibility VideoInfoVisibility
        {
            get
            {
                return _videoInfoVisibility;
            }
            set
            {
                _videoInfoVisibility = value;
                OnPropertyChanged("VideoInfoVisibility");
            }
        }

        public Visibility VideoStateTextVisibility
        {
            get
            {
                return _videoStateTextVisibility;
            }
            set
            {
                _videoStateTextVisibility = value;
                OnPropertyChanged("VideoStateTextVisibility");
            }
        }

        public string TransferTips
        {
            get
            {
                return _transferTips;
            }
            set
            {
                _transferTips = value;
                OnPropertyChanged("TransferTips");
            }
        }

        public ImageSource TransferTipsIcon
        {
            get
            {
                return _transferTipsIcon;
            }
            set
            {
                _transferTipsIcon = value;
                OnPropertyChanged("TransferTipsIcon");
            }
        }

        public bool ToDeviceEnable
        {
            get
            {
                return _todeviceEnable;
            }
            set
            {
                _todeviceEnable = value;
                OnPropertyChanged("ToDeviceEnable");
            }
        }

        public bool IsImportToDevice
        {
            get
            {
                return _isImportToDevice;
            }
            set
            {
                _isImportToDevice = value;
                OnPropertyChanged("IsImportToDevice");
            }
        }

        public bool IsImporting
        {
            get
            {
                return _isImporting;
            }
            set
            {
                _isImporting = value;
                OnPropertyChanged("IsImporting");
            }
        }

        public bool IsOcurredError
        {
            get
            {
                return _isOcurredError;
            }
            set
            {
                _isOcurredError = value;
                OnPropertyChanged("IsOcurredError");
            }
        }

        public string DownloadURl
        {
            get
            {
                return _downloadURl;
            }
            set
            {
                _downloadURl = value;
            }
        }

        public Visibility ImportToDeviceBgVisibility
        {
            get
            {
                return _importToDeviceBgVisibility;
            }
            set
            {
                _importToDeviceBgVisibility = value;
                OnPropertyChanged("ImportToDeviceBgVisibility");
            }
        }

        public LinearGradientBrush LinearGradientBrushBg
        {
            get
            {
                return _linearGradientBrushBg;
            }
            set
            {
                _linearGradientBrushBg = value;
            }
        }

        /// <summary>
        /// No OnPropertyChanged call, so bindings on DownloadState will not refresh when it
        /// changes.
        /// </summary>
        public DownLoadMeidaState DownloadState
        {
            get
            {
                return _downloadState;
            }
            set
            {
                _downloadState = value;
            }
        }

        public ICommand DownloadFinderCommand
        {
            get
            {
                return _downloadFinderCommand;
            }
            set
            {
                _downloadFinderCommand = value;
                OnPropertyChanged("DownloadFinderCommand");
            }
        }

        public ICommand DownloadDeleteCommand
        {
            get
            {
                return _downloadDeleteCommand;
            }
            set
            {
                _downloadDeleteCommand = value;
                OnPropertyChanged("DownloadDeleteCommand");
            }
        }

        public ICommand DownloadToDeviceCommand
        {
            get
            {
                return _downloadToDeviceCommand;
            }
            set
            {
                _downloadToDeviceCommand = value;
                OnPropertyChanged("DownloadToDeviceCommand");
            }
        }

        public ICommand ContinueDownloadCommand
        {
            get
            {
                return _continueDownloadCommand;
            }
            set
            {
                _continueDownloadCommand = value;
                OnPropertyChanged("ContinueDownloadCommand");
            }
        }

        public ICommand CancelDownloadCommand
        {
            get
            {
                return _cancelDownloadCommand;
            }
            set
            {
                _cancelDownloadCommand = value;
                OnPropertyChanged("CancelDownloadCommand");
            }
        }

        /// <summary>
        /// Feeds DownloadSuccessTraceLable, but setting it does not raise a notification for either
        /// property.
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }
        public string DownloadUrl
        {
            get { return downloadUrl; }
            set { downloadUrl = value; }
        }

        /// <summary>
        /// Stores without any notification, including for DownloadSuccessTraceLable, which reads
        /// this value.
        /// </summary>
        public string CodeRate
        {
            get { return codeRate; }
            set
            {
                codeRate = value;

            }
        }

        /// <summary>
        /// Setting IsWaitting also sets IsDwonloadButtonEnabled to the opposite value, so the
        /// button notification fires first and IsWaitting's second. For example, true disables the
        /// button. The two stay opposite only while IsDwonloadButtonEnabled is not set on its own.
        /// </summary>
        public bool IsWaitting
        {
            get { return isWaitting; }
            set {
                isWaitting = value;
                IsDwonloadButtonEnabled = !value;
                OnPropertyChanged("IsWaitting");
             }
        }

        public bool IsBestResult
        {
            get { return isBestResult; }
            set
            {
                isBestResult = value;
                OnPropertyChanged("IsBestResult");
            }
        }

        public ICommand CommandDownload
        {
            get { return commandDownload; }
            set {
                commandDownload = value;
                OnPropertyChanged("CommandDownload");
            }
        }

        public bool IsVideo
        {
            get { return isVideo; }
            set {
                isVideo = value;
                OnPropertyChanged("IsVideo");
            }
        }

        public DownloadEntity DownloadParameter
        {
            get { return downloadParameter; }
            set { downloadParameter = value; }
        }

        public double OperationProgress
        {
            get { return operationProgress; }
            set
            {
                operationProgress = value;
                OnPropertyChanged("OperationProgress");
            }
        }

        /// <summary>
        /// Written directly or through IsWaitting's setter; the last write wins.
        /// </summary>
        public bool IsDwonloadButtonEnabled
        {
            get { return isDwonloadButtonEnabled; }
            set {
                isDwonloadButtonEnabled = value;
                OnPropertyChanged("IsDwonloadButtonEnabled");
            }
        }

        /// <summary>
        /// Computed on every read, with no backing field and no notification of its own. It joins
        /// TitleName, a space, CodeRate, ".", Format, " - " and FileSize formatted by
        /// GetFileSizeString with arguments 2 and true. With TitleName "Clip", CodeRate "720p" and
        /// Format "mp4", the result is "Clip 720p.mp4 - " followed by that size text. TitleName is
        /// not declared in this class.
        /// </summary>
        public string DownloadSuccessTraceLable
        {
            get { return TitleName+" "+CodeRate + "." + Format + " - " + Utilities.ToolsHelperView.GetFileSizeString(FileSize,2,true); }
        }


        /// <summary>
        /// Kept separately from ToDeviceObject, with its own notification, so both target kinds can
        /// be held at once.
        /// </summary>
        public ARDeviceInfo ToAndroidDeviceObject
        {
            get
            {
                return _toAndroidDeviceObject;
            }
            set
            {
                _toAndroidDeviceObject = value;
                OnPropertyChanged("ToAndroidDeviceObject");
            }
        }

    }

    /// <summary>
    /// Describes one download destination: its type, an optional device object of either kind,
    /// display text and a path. DownloadType is the only setter that calls OnPropertyChanged, so
    /// the other members should be filled in before the object is bound.
    /// </summary>
    public class DownLoadToModel : ViewModelBase
    {
        private string _resourceKeyName = "";

        private DownLoadType _downloadType;

        private IPod _toDeviceObject;

        private string _displayType;

        private string _downloadPath;

        public DownLoadType DownloadType
        {
            get
            {
                return _downloadType;
            }
            set
            {
                _downloadType = value;
                OnPropertyChanged("DownloadType");
            }
        }

        /// <summary>
        /// Same target role as ToAndroidDeviceObject below, held in a different device type;
        /// neither setter notifies.
        /// </summary>
        public IPod ToDeviceObject
        {
            get
            {
                return _toDeviceObject;
            }
            set
            {
                _toDeviceObject = value;
            }
        }

        public string ResourceKeyName
        {
            get
            {
                return _resourceKeyName;
            }
            set
            {
                _resourceKeyName = value;
            }
        }

        public string DisplayType
        {
            get
            {
                return _displayType;
            }
            set
            {
                _displayType = value;
            }
        }

        public string DownLoadPath
        {
            get
            {
                return _downloadPath;
            }
            set
            {
                _downloadPath = value;
            }
        }

        ARDeviceInfo _toAndroidDeviceObject;

        public ARDeviceInfo ToAndroidDeviceObject
        {
            get
            {
                return _toAndroidDeviceObject;
            }
            set
            {
                _toAndroidDeviceObject = value;
            }
        }
    }

    /// <summary>
    /// Details for one media entry, together with its downloadable variants split into VideoList
    /// and AudioList. Name starts null, while the other text fields start as "--".
    /// </summary>
    public class MediaDetailModel : ViewModelBase
    {
        string name;

        string _duration = "--";

        string mediaPublishSource = "--";

        string mediaViews = "--";

        string updateTime = "--";

        private ImageSource _meidaIcon;

        /// <summary>
        /// Both lists are created up front, so callers can add items without a null check.
        /// </summary>
        private ObservableCollection<VideoProcess> videoList = new ObservableCollection<VideoProcess>();

        private ObservableCollection<VideoProcess> audioList = new ObservableCollection<VideoProcess>();

        DownloadEntity downloadVideoEntity;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public ImageSource MediaIcon
        {
            get
            {
                return _meidaIcon;
            }
            set
            {
                _meidaIcon = value;
                OnPropertyChanged("MediaIcon");
            }
        }

        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public DownloadEntity DownloadVideoEntity
        {
            get { return downloadVideoEntity; }
            set { downloadVideoEntity = value; }
        }

        public string MediaPublishSource
        {
            get
            {
                return mediaPublishSource;
            }
            set
            {
                mediaPublishSource = value;
                OnPropertyChanged("MediaPublishSource");
            }
        }

        public string MediaViews
        {
            get
            {
                return mediaViews;
            }
            set
            {
                mediaViews = value;
                OnPropertyChanged("MediaViews");
            }
        }

        public string UpdateTime
        {
            get
            {
                return updateTime;
            }
            set
            {
                updateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        /// <summary>
        /// The setter swaps in a whole new collection without notification, so a view bound to the
        /// old collection keeps showing it; adding to the existing collection is what the view
        /// observes.
        /// </summary>
        public ObservableCollection<VideoProcess> VideoList
        {
            get { return videoList; }
            set { videoList = value; }
        }

        public ObservableCollection<VideoProcess> AudioList
        {
            get { return audioList; }
            set { audioList = value; }
        }

        /// <summary>
        /// Assignable only inside this assembly and not notified, so it is set once when the model
        /// is built.
        /// </summary>
        public string MediaID { get; internal set; }
    }

    /// <summary>
    /// One link entry with a name, icon, URL, left margin and navigation command; every setter
    /// calls OnPropertyChanged.
    /// </summary>
    public class InternetURLModel : ViewModelBase
    {
        private string _internetURLName;

        private ImageSource _internetURLIcon;

        private string _internetURL;

        private int _itemMarginLeft;

        ICommand _gotoWebURlCommand;

        public string InternetURLName
        {
            get
            {
                return _internetURLName;
            }
            set
            {
                _internetURLName = value;
                OnPropertyChanged("InternetURLName");
            }
        }

        public ImageSource InternetURLIcon
        {
            get
            {
                return _internetURLIcon;
            }
            set
            {
                _internetURLIcon = value;
                OnPropertyChanged("InternetURLIcon");
            }
        }

        public string InternetURL
        {
            get
            {
                return _internetURL;
            }
            set
            {
                _internetURL = value;
                OnPropertyChanged("InternetURL");
            }
        }

        /// <summary>
        /// Whole-number left offset for the entry's layout.
        /// </summary>
        public int ItemMarginLeft
        {
            get
            {
                return _itemMarginLeft;
            }
            set
            {
                _itemMarginLeft = value;
                OnPropertyChanged("ItemMarginLeft");
            }
        }

        public ICommand GotoWebURlCommand
        {
            get
            {
                return _gotoWebURlCommand;
            }
            set
            {
                _gotoWebURlCommand = value;
                OnPropertyChanged("GotoWebURlCommand");
            }
        }
    }

    /// <summary>
    /// Holds a fixed read buffer and several asynchronous helpers. Most of them use delegate
    /// BeginInvoke, which runs the target on a thread-pool thread, and pass the delegate itself as
    /// the state object so that the completion callback can call EndInvoke on it.
    /// </summary>
    public class DownLoadMediaViewModel
    {
        /// <summary>
        /// Allocated once in the constructor and reused by every AsynReadFile call, so overlapping
        /// reads write into the same array.
        /// </summary>
        private byte[] Buffer
        {
            get;
            set;
        }

        /// <summary>
        /// Changing this after construction does not resize Buffer. AsynReadFile passes BufferSize
        /// as the read count, so a value larger than Buffer's length makes BeginRead throw.
        /// </summary>
        public int BufferSize
        {
            get;
            set;
        }

        /// <summary>
        /// A negative bufferSize makes the array allocation throw OverflowException. Zero is
        /// accepted and produces reads that return no bytes.
        /// </summary>
        public DownLoadMediaViewModel(int bufferSize)
        {
            BufferSize = bufferSize;
            Buffer = new byte[BufferSize];
        }

        /// <summary>
        /// Reads at most BufferSize bytes from the start of the file in one asynchronous call;
        /// anything beyond the first buffer is not read. A missing file only logs a message and
        /// returns without throwing.
        /// </summary>
        public void AsynReadFile(string path)
        {
            Console.WriteLine("异步读取文件 begin");

            if (File.Exists(path))
            {
                // The stream stays open after this method returns; AsyncReadCallback closes it
                // once the read completes.
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The stream is passed as the state object, and that is how the callback finds
                // which stream to end and close.
                fileStream.BeginRead(Buffer, 0, BufferSize, new AsyncCallback(AsyncReadCallback), fileStream);

            }
            else
            {
                Console.WriteLine("该文件不存在");
            }
        }

        /// <summary>
        /// Runs when the read from AsynReadFile finishes. It ends the read, closes the stream and
        /// logs the bytes decoded as UTF-8.
        /// </summary>
        private void AsyncReadCallback(IAsyncResult ar)
        {
            // The as-cast yields null when the state is not a FileStream, and in that case the
            // callback does nothing, so the stream is never ended or closed.
            FileStream fileStream = ar.AsyncState as FileStream;

            if (fileStream != null)
            {
                // Blocks the callback thread for one second before ending the read.
                Thread.Sleep(1000);
                // EndRead returns the number of bytes actually read. It can be fewer than
                // BufferSize, for example 10 for a 10-byte file with a 4096-byte buffer, and zero
                // for an empty file.
                int bytesRead = fileStream.EndRead(ar);
                // Closing here is safe for the decode below, because the data already sits in
                // Buffer.
                fileStream.Close();
                // Decodes only the first bytesRead bytes, so stale bytes from an earlier, longer
                // read are left out. A multi-byte character cut off at the buffer end decodes as a
                // replacement character.
                string returnInfo = Encoding.UTF8.GetString(Buffer, 0, bytesRead);
                Console.WriteLine("读取的文件信息：{0}", returnInfo);
            }

        }
        private void downlo()
        {

        }

        private void start()
        {
            
        }

        #region 启动新线程
        /// <summary>
        /// Delegate shape for MethodName. The out parameter shows up in both BeginInvoke and
        /// EndInvoke, and only EndInvoke delivers its value.
        /// </summary>
        private delegate string DelegateName(int Num, out int Num2);

        private delegate void DownloadMediaMethod();

        /// <summary>
        /// Copies Num into Num2 and returns a fixed string; for Num = 1, Num2 becomes 1.
        /// </summary>
        string MethodName(int Num, out int Num2)
        {
            Num2 = Num;

            return "HelloWorld";
        }


        /// <summary>
        /// Completes the call started in Run. The state object is the delegate itself, and
        /// EndInvoke fills Num2 and returns the string.
        /// </summary>
        private void CallBackMethod(IAsyncResult ar)
        {
            var del = (DelegateName)ar.AsyncState;
            int Num2;
            // Both the returned string and Num2 are discarded here. EndInvoke would rethrow any
            // exception that MethodName raised.
            del.EndInvoke(out Num2, ar);
        }

        /// <summary>
        /// Starts MethodName(1) on a thread-pool thread and returns at once; the results only
        /// become available inside CallBackMethod.
        /// </summary>
        private void Run()
        {
            DelegateName name = MethodName;
            int Num2;
            AsyncCallback cal = CallBackMethod;
            // The Num2 written by BeginInvoke is not MethodName's output. The real value, 1, is
            // only available from EndInvoke in the callback.
            name.BeginInvoke(1, out Num2, cal, name);


        }
        #endregion

        #region

        /// <summary>
        /// Matches insert's signature, so it can be invoked asynchronously from excute.
        /// </summary>
        public delegate bool Asyncdelegate();

        /// <summary>
        /// Ends the call started by excute, using the delegate stored as AsyncState, and discards
        /// the bool result.
        /// </summary>
        void CallbackMethod(IAsyncResult ar)
        {
            Asyncdelegate del = (Asyncdelegate)ar.AsyncState;

            del.EndInvoke(ar);

        }

        bool insert()
        {
            return true;
        }
        /// <summary>
        /// Queues insert on a thread-pool thread, with CallbackMethod as the completion callback,
        /// and returns without waiting.
        /// </summary>
        void excute()
        {
            Asyncdelegate del = insert;
            del.BeginInvoke(new AsyncCallback(CallbackMethod), del);

        }
        #endregion

        /// <summary>
        /// Runs synchronously on the calling thread: it logs a start message, sleeps three seconds,
        /// builds a string and logs an end message. The result does not depend on fileName, and it
        /// is never empty.
        /// </summary>
        public string Downloading(string fileName)
        {
            string resultFile = string.Empty;

            Console.WriteLine("下载事件开始执行");
            Thread.Sleep(3000);

            Random random = new Random();
            var strBuilder=new StringBuilder();
            // Only the loop index is appended, so the result is "0123…9899": 10 one-digit numbers
            // plus 90 two-digit ones, 190 characters. The random number drawn on each pass is not
            // used.
            for (int i = 0; i < 100; i++)
            {
                var randNum = random.Next(1000);
                strBuilder.Append(i);
            }

            resultFile = strBuilder.ToString();

            Console.WriteLine("下载事件执行结束");

            return resultFile;
        }

        public delegate string AysnDownloadDelegate(string fileName);

        /// <summary>
        /// Runs Downloading on a thread-pool thread and returns the IAsyncResult at once.
        /// Completion is handled in Downloaded, and callers can also wait on the returned handle.
        /// </summary>
        public IAsyncResult BeginDownloading(string fileName)
        {
            string resultFile = string.Empty;

            AysnDownloadDelegate aysnDownloadDelegate = Downloading;

            // The delegate is passed as the state object so Downloaded can cast it back and call
            // EndInvoke on the same instance.
            return aysnDownloadDelegate.BeginInvoke(fileName, Downloaded, aysnDownloadDelegate);
        }

        /// <summary>
        /// Completion callback for BeginDownloading. It recovers the delegate, collects the result
        /// and logs the file text, or logs an empty-data message.
        /// </summary>
        private void Downloaded(IAsyncResult result)
        {
            var aysnDownloadDelegate = result.AsyncState as AysnDownloadDelegate;

            // Covers a state object that is not an AysnDownloadDelegate; EndInvoke is skipped in
            // that case.
            if (aysnDownloadDelegate == null)
            {
                Console.WriteLine("下载数据为空!");
                return;
            }

            // Returns Downloading's string, or rethrows on this thread any exception that
            // Downloading raised.
            var resultFile = aysnDownloadDelegate.EndInvoke(result);

            if (!string.IsNullOrEmpty(resultFile))
            {
                Console.WriteLine("下载文件：{0}", resultFile);
            }
            else
            {
                Console.WriteLine("下载数据为空!");
            }
        }

        /// <summary>
        /// Windows Internet API call that reports whether the system has a network connection and
        /// sets a flags value describing it; the second argument is reserved and passed as zero.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out Int32 connectionDescription, Int32 reservedValue);

        /// <summary>
        /// Returns the API's true/false connection answer. The connection-description flags it
        /// fills in are discarded.
        /// </summary>
        bool isConnected()
        {
            var connceted=false;
            var connectionDescription = 0;
            connceted= InternetGetConnectedState(out connectionDescription,0);

            return connceted;
        }
        public delegate void PrintDelegate(string context);

        /// <summary>
        /// Logs the current managed thread id with the text, sleeps two seconds, then logs
        /// completion, which shows which thread ran the call.
        /// </summary>
        public void Print(string context)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;

            Console.WriteLine("当前线程ID：{0}\t{1}", threadId, context);
            Thread.Sleep(2000);
            Console.WriteLine("当前线程ID：{0}\t打印方法调用完毕", threadId);
        }

        /// <summary>
        /// Shows waiting on an asynchronous call's handle: it starts Print on a thread-pool thread,
        /// then waits on the calling thread.
        /// </summary>
        void WaitHaldleMethod()
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;

            PrintDelegate printDelegate = Print;

            Console.WriteLine("主线程ID：{0}\t开始调用打印方法。。。", threadId);

            // No callback and no state object, so the only way to learn of completion here is the
            // wait handle.
            var asyncResult = printDelegate.BeginInvoke("Hello World", null, null);

            // Waits at most five seconds. Print takes about two, so this normally returns true.
            // The return value is ignored, so the code continues the same way after a timeout.
            asyncResult.AsyncWaitHandle.WaitOne(5000, false);

            // Waits for a key press on the console before the method returns.
            Console.ReadKey();
        }
    }
}
