/*
 * SearchVideoModel is the bindable row for one search result. It holds the name, channel, size,
 * duration, views, creation time, thumbnail and separate lists of downloadable video and audio
 * formats. Plain public fields track the source VideoInfo and which loads have finished, apart
 * from the notifying IsLoading properties. Each DownloadListModel is built from one VideoItem. Its
 * constructor turns the rate and size strings into display text once, and a caller attaches the
 * download command later.
 */
using AndroidTransfer.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AndroidTransfer.Utilities;
namespace AndroidTransfer.Model.YoutobeModel
{
    public class SearchVideoModel:ViewModelBase
    {
        /// <summary>
        /// Public fields here raise no change notification, unlike the properties below.
        /// </summary>
        public VideoInfo SearchVideoInfo;
        /// <summary>
        /// Completion flags for thumbnail and size loading. They are separate from IsLoadingThumb
        /// and IsLoadingSize, which notify the view while a load runs.
        /// </summary>
        public bool isThumbLoaded = false;
        public bool isSizeLoaded = false;
        public bool isDownloadedVideo = false;
        public string SearchGuid;
        public DownloadEntity VideoDownloadEntity;
        private string _videoName;
        public string VideoName
        {
            get { return _videoName; }
            set
            {
                _videoName = value;
                OnPropertyChanged("VideoName");
            }
        }
        /// <summary>
        /// "--" shows until a channel is assigned.
        /// </summary>
        private string _videoChannel="--";
        public string VideoChannel
        {
            get { return _videoChannel; }
            set
            {
                _videoChannel = value;
                OnPropertyChanged("VideoChannel");
            }
        }

        private long _videoSize;

        public long VideoSize
        {
            get { return _videoSize; }
            set
            {
                _videoSize = value;
                OnPropertyChanged("VideoSize");

            }
        }

 

        private string _videoDurition;

        public string VideoDurition
        {
            get { return _videoDurition; }
            set
            {
                _videoDurition = value;
                OnPropertyChanged("VideoDurition");
            }
        }

        private string _videoViews;

        /// <summary>
        /// Appends the localized Detail_Views suffix, so "1200" is stored as "1200" followed by
        /// that text. A null or empty value keeps the previous text but still raises
        /// PropertyChanged.
        /// </summary>
        public string VideoViews
        {
            get { return _videoViews; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    string views = value + LanguageResManager.GetResourceValue("Detail_Views");
                    _videoViews = views;
                }
                OnPropertyChanged("VideoViews");
            }
        }
        /// <summary>
        /// "--" shows until a creation time is assigned.
        /// </summary>
        private string _videoCreateTime = "--";

        public string VideoCreateTime
        {
            get { return _videoCreateTime; }
            set
            {
                _videoCreateTime = value;
                OnPropertyChanged("VideoCreateTime");
            }
        }
        /// <summary>
        /// Auto-property without change notification.
        /// </summary>
        public string videoDownloadUrl
        {
            get;set;
        }
        /// <summary>
        /// Assigned by a caller; null until then.
        /// </summary>
        private ICommand commandSelect;

        public ICommand CommandSelect
        {
            get { return commandSelect; }
            set { commandSelect = value;
                OnPropertyChanged("CommandSelect");
            }
        }

 

        private ImageSource _videoThumb;

        public ImageSource VideoThumb
        {
            get { return _videoThumb; }
            set
            {
                _videoThumb = value;
                OnPropertyChanged("VideoThumb");
            }
        }

        private string _videoBigThumbUrl;

        public string VideoBigThumbUrl
        {
            get { return _videoBigThumbUrl; }
            set
            {
                _videoBigThumbUrl = value;
                OnPropertyChanged("VideoBigThumbUrl");
            }
        }

        private string _rate;

        public string Rate
        {
            get { return _rate; }
            set
            {
                _rate = value;
                OnPropertyChanged("Rate");
            }
        }
        private bool isLoadingThumb = false;

        public bool IsLoadingThumb
        {
            get {
                return isLoadingThumb;
            }

            set {
                isLoadingThumb = value;
                OnPropertyChanged("IsLoadingThumb");
            }
        }
        private bool isLoadingSize = false;

        public bool IsLoadingSize
        {
            get {
                return isLoadingSize;
            }

            set {
                isLoadingSize = value;
                OnPropertyChanged("IsLoadingSize");
            }
        }
        private bool isDownLoadEnable;

        public bool IsDownLoadEnable
        {
            get {
                return isDownLoadEnable;
            }

            set {
                isDownLoadEnable = value;
                OnPropertyChanged("IsDownLoadEnable");
            }
        }

        /// <summary>
        /// Both format lists start empty and non-null. Replacing a list raises PropertyChanged,
        /// while adding items notifies through ObservableCollection.
        /// </summary>
        private ObservableCollection<DownloadListModel> _videoDownloadList = new ObservableCollection<DownloadListModel>();

        public ObservableCollection<DownloadListModel> VideoDownloadList
        {
            get { return _videoDownloadList; }
            set { _videoDownloadList = value;
                OnPropertyChanged("VideoDownloadList");
            }
        }


        private ObservableCollection<DownloadListModel> _audioDownloadList = new ObservableCollection<DownloadListModel>();

        public ObservableCollection<DownloadListModel> AudioDownloadList
        {
            get { return _audioDownloadList; }
            set { _audioDownloadList = value;
                OnPropertyChanged("AudioDownloadList");
            }
        }

        private bool _isAudio;

        public bool IsAudio
        {
            get { return _isAudio; }
            set { _isAudio = value;
                OnPropertyChanged("IsAudio");
            }
        }

    }




    public class DownloadListModel : ViewModelBase
    {
        /// <summary>
        /// The source format entry is kept alongside the converted values.
        /// </summary>
        VideoItem item;
        /// <summary>
        /// Field initializers run before this body, so "--" for the size and empty strings for ext
        /// and rate are in place first. Audio rates get the Kbps suffix: "128" becomes "128" plus
        /// Detail_Speed_Kbps.
        /// </summary>
        public DownloadListModel(VideoItem item,bool isAudio=false)
        {
            _isAudio = isAudio;
            this.item = item;
            _ext = item.ext;
            if (isAudio)
            {
                _displayRate = item.rate + LanguageResManager.GetResourceValue("Detail_Speed_Kbps");
            }
            else
            {
                // The video rate is read as an integer. "1080" gets the p and HD suffixes, while
                // "480" gets only p. A null rate converts to 0 and gets no HD suffix. Text that is
                // not an integer makes Convert.ToInt32 throw, and the constructor does not
                // complete.
                if (Convert.ToInt32(item.rate) >= 720)
                {
                    _displayRate = item.rate + LanguageResManager.GetResourceValue("Detail_Rate_p") + LanguageResManager.GetResourceValue("Detail_Rate_HD");

                }
                else
                {
                    _displayRate = item.rate + LanguageResManager.GetResourceValue("Detail_Rate_p");
                }

            }
            _rate = item.rate;

            // If the size text does not parse, _size stays 0.
            long.TryParse(item.size, out _size);
          
            _downloadUrl = item.url;
            // A non-empty size is formatted with ToolsHelperView.GetFileSizeString. A null or
            // empty size leaves DisplaySize at "--". Non-numeric text here makes Convert.ToInt64
            // throw.
            if (!string.IsNullOrEmpty(item.size))
            {
                _displaySize = ToolsHelperView.GetFileSizeString(Convert.ToInt64(item.size), 2, false);
            }

        }
        private string _videoName;

        public string VideoName
        {
            get { return _videoName; }
            set
            {
                _videoName = value;
                OnPropertyChanged("VideoName");
            }
        }

        private ImageSource _videoThumb;

        public ImageSource VideoThumb
        {
            get { return _videoThumb; }
            set
            {
                _videoThumb = value;
                OnPropertyChanged("VideoThumb");
            }
        }
        /// <summary>
        /// Ext and Rate are set from the item in the constructor, and their setters notify on later
        /// changes.
        /// </summary>
        private string _ext="";
        public string Ext {
            get {
                return _ext;
            }

            set {
                _ext = value;
                OnPropertyChanged("Ext");
            }
        }
        private string _rate="";

        public string Rate {
            get {
                return _rate;
            }

            set {
                _rate = value;
                OnPropertyChanged("Rate");
            }
        }

        private string _displayRate = "";

        public string DisplayRate {
            get {
                return _displayRate;
            }

            set {
                _displayRate = value;
                OnPropertyChanged("DisplayRate");
            }
        }
        private long _size;

        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }


        private string _downloadUrl;

        public string DownloadUrl
        {
            get { return _downloadUrl; }
            set
            {
                _downloadUrl = value;
                OnPropertyChanged("DownloadUrl");
            }
        }

        private string _displaySize = "--";

        public string DisplaySize
        {
            get { return _displaySize; }
            set
            {
                _displaySize = value;
                OnPropertyChanged("DisplaySize");
            }
        }
        private bool _isAudio;

        public bool IsAudio
        {
            get { return _isAudio; }
            set { _isAudio = value;
                OnPropertyChanged("IsAudio");
            }
        }
        /// <summary>
        /// Null until a caller assigns the command that starts this format's download.
        /// </summary>
        private ICommand _downloadConmond;

        public ICommand DownloadCommand
        {
            get { return _downloadConmond; }
            set { _downloadConmond = value;
                OnPropertyChanged("DownloadCommand");
            }
        }

    }
}
