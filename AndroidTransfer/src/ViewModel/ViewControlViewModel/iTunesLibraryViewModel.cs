/*
 * Drives the WPF screen that shows the local iTunes library and sends its items elsewhere. A
 * worker thread parses the library through the shared CommoniTunes singleton. The dispatcher then
 * rebuilds three bound collections: the left-hand category menu, the user playlists, and the track
 * rows for whichever entry is current. Selection lives on the track view models. Export to a PC
 * folder, import to an Android device and import to an iOS device each read that selection, apply
 * the unregistered-copy item limit and open a transfer control in the main window. Loading,
 * switching and searching share the track collection and a search snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.iTunesUtiliti;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using SyncLibrary;
using SyncLibrary.Converter.MediaInfo;
using SyncLibrary.IPodDevice.FileSystems;
using iTunesAnalyze;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    /// <summary>
    /// Derives from DetailManagerBase and overrides its export, import, search and count hooks. The
    /// class is not partial, so members it uses without declaring are inherited from that base:
    /// IsDataLoading, transferVM, copySize, totalSize, totalCount, successCount, menuItemModel,
    /// IsDropImport, DropFilePathes and the On...Event raisers.
    /// </summary>
    public class iTunesLibraryViewModel : MenuDetailViewModel.DetailManagerBase
    {
        #region 属性

        #region 字段
        /// <summary>
        /// Holds the process-wide parser returned by getInstence. LoadiTunesLib fills its Library
        /// property, and every later lookup here reads that property. A load must therefore have
        /// run before menus, counts or file lists can be built from it.
        /// </summary>
        private CommoniTunes _commoniTunes = CommoniTunes.getInstence();

        /// <summary>
        /// 是否存在Library.itl文件
        /// </summary>
        private bool isITLFileExist = false;

        /// <summary>
        /// The menu or playlist entry whose tracks are shown. SwitchItunesLibraryContentItems sets
        /// it, and the track-loading methods write the shown row count back into its
        /// PlayListMediaCount. Its StyleResourceKey becomes the analytics category for switch,
        /// export and import events.
        /// </summary>
        public iTunesLibraryPlaylistItemViewModel _currPlaylist = null;
        
        public static bool IsAddedDataToiTunes = false;

        public iTunesLibraryControl iTunesControlView;
        /// <summary>
        /// Target folder for a drag export. ExportToPC uses it instead of the configured export
        /// folder only while isDragExport is true and this is non-empty. Both are cleared when the
        /// export view closes, and also when an export is attempted with nothing checked.
        /// </summary>
        public string dragPath = "";

        /// <summary>   
        /// 存储已选择的媒体项
        /// </summary>
        private IEnumerable<iTunesLibraryTrackItemViewModel> _selectiTunesTracks;
         
        /// <summary>
        /// 缓存音乐资料显示
        /// </summary>
        private List<iTunesLibraryTrackItemViewModel> CachesLibraryTrack;

        /// <summary>
        /// 判断是否拖拽导出
        /// </summary>
        public bool isDragExport = false;

        private string _dragExportFolderPath = string.Empty;

        private bool _isRefresh;

        private bool _initLibraryStatus;

        private Visibility _damageImgVisibility = Visibility.Collapsed;

        /// <summary>
        /// Kind of the menu entry to reselect after a reload. Starting at 4 means the entry
        /// LoadItunesMenuItems styles as Music is shown first. SwitchItunesLibraryContentItems
        /// overwrites it only when the user picks a left-menu entry.
        /// </summary>
        private int _distinguishedkind = 4;

        private int _itemsCount = 0;
        private long _itemsSize = 0;
        private string _categoryName;

        private Visibility _isHasData = Visibility.Collapsed;
        private Visibility _isHasBorder;
        private Visibility _isMusicPlaylistVisiable = Visibility.Collapsed;

        private UserControl _tranferUserControl;

        private UserControl _defaultiTunesView;
        
        /// <summary>
        /// 默认什么数据都没有的界面
        /// </summary>
        private Visibility _isDefualtView = Visibility.Collapsed;

        /// <summary>
        /// True only when iTunesToAndroid was given an explicit file list.
        /// ImportViewModel_ImportCompletedEvent raises TransferCompleteEvent just in that case.
        /// </summary>
        private bool isAllExport;

        public delegate void LoadingFinishedHandler();

        public delegate void TransferCompleteHandle(int successCount,int totalCount);

        /// <summary>
        /// Raised after a library load. The constructor subscribes the handler that restores the
        /// menu selection and loads its rows. FirstTimeLoading raises it from its worker thread,
        /// while OnLoadDataEvent raises it inside a dispatcher call.
        /// </summary>
        public event LoadingFinishedHandler LoadingFinishedEvent;

        public event LoadingFinishedHandler FirstTimeLoadingFinishedEvent;

        /// <summary>
        /// Carries the success and total counts of an Android transfer that was started with an
        /// explicit file list.
        /// </summary>
        public event TransferCompleteHandle TransferCompleteEvent;
        #endregion

        #region 公开属性
        public bool IsRefresh
        {
            set { _isRefresh = value; }
            get { return _isRefresh; }
        }

        /// <summary>
        /// 记录itunes是否初始化
        /// </summary>
        public bool InitLibraryStatus
        {
            set { _initLibraryStatus = value; }
            get { return _initLibraryStatus; }
        }

        public string DragExportFolderPath
        {
            set { _dragExportFolderPath = value; }
            get { return _dragExportFolderPath; }
        }


        /// <summary>
        /// 播放列表曲目总数
        /// </summary>
        public int ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                _itemsCount = value;
                OnPropertyChanged("ItemsCount");
            }
        }

        /// <summary>
        /// 播放列表曲目总大小
        /// </summary>
        public long ItemsSize
        {
            get { return _itemsSize; }
            set
            {
                _itemsSize = value;
                OnPropertyChanged("ItemsSize");
            }
        }
        /// <summary>
        /// 播放列表类别名称
        /// </summary>
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                _categoryName = value;
                OnPropertyChanged("CategoryName");
            }
        }


        public Visibility DamageImgVisibility
        {
            get
            {
                return _damageImgVisibility;
            }
            set
            {
                _damageImgVisibility = value;
                OnPropertyChanged("DamageImgVisibility");
            }
        }

        public int Distinguishedkind
        {
            set
            {
                _distinguishedkind = value;
            }
            get
            {
                return _distinguishedkind;
            }
        }

        /// <summary>
        /// 当前播放列表曲目是否为空时显示的界面
        /// </summary>
        public Visibility IsHasData
        {
            get
            {
                return _isHasData;
            }
            set
            {
                // Visible here means the empty-list placeholder is showing, so the inner border is
                // hidden while it is visible and shown otherwise. IsHasBorder raises its own
                // change notification before IsHasData raises this one.
                _isHasData = value;

                //如果开关设置为为空时则隐藏内边框
                if (_isHasData == Visibility.Visible)
                {
                    IsHasBorder = Visibility.Hidden;
                }
                else
                {
                    IsHasBorder = Visibility.Visible;
                }

                OnPropertyChanged("IsHasData");
            }
        }


        public Visibility IsHasBorder
        {
            get
            {
                return _isHasBorder;
            }
            set
            {
                _isHasBorder = value;
                OnPropertyChanged("IsHasBorder");
            }
        }

        /// <summary>
        /// 是否显示音乐播放列表
        /// </summary>
        public Visibility IsMusicPlaylistVisiable
        {
            get
            {
                return _isMusicPlaylistVisiable;
            }
            set
            {
                _isMusicPlaylistVisiable = value;
                OnPropertyChanged("IsMusicPlaylistVisiable");
            }
        }


        /// <summary>
        /// 传输进度界面
        /// </summary>
        public UserControl TranferUserControl
        {
            get
            {
                return _tranferUserControl;
            }
            set
            {
                _tranferUserControl = value;
                OnPropertyChanged("TranferUserControl");
            }
        }


        /// <summary>
        /// 默认itunesLibrary界面
        /// </summary>
        public UserControl DefaultiTunesView
        {
            get
            {
                return _defaultiTunesView;
            }
            set
            {
                _defaultiTunesView = value;
                OnPropertyChanged("DefaultiTunesView");
            }
        }

        public Visibility IsDefualtView
        {
            get
            {
                return _isDefualtView;
            }
            set
            {
                _isDefualtView = value;
                OnPropertyChanged("IsDefualtView");
            }
        }

        #region 绑定的Command

        /// <summary>
        /// 刷新命令
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // Each read builds a fresh RelayCommand. A press goes through FirstTimeLoading, so
                // it is ignored while a load is running or within five minutes of the last
                // completed one.
                return new RelayCommand(new Action<object>(param =>
                {
                    //Itunes按钮自动刷新
                    FirstTimeLoading();
                }));
            }
            set
            {
                this._refreshCommand = value;
            }
        }

        /// <summary>
        /// Forced reload path. InitiTunesData sets the refresh flag and reparses on a new thread,
        /// without the loading guard, the five-minute throttle or the category statistics that
        /// FirstTimeLoading applies.
        /// </summary>
        private void RefreshCommandMethod()
        {
            InitiTunesData();
        }


        /// <summary>
        /// 导出到电脑命令
        /// </summary>
        public ICommand ExportToPcCommand
        {
            get
            {
                // Each read builds a fresh command. The export view opens only when GetSelectCount
                // finds checked rows; otherwise a warning is shown.
                return new RelayCommand(new Action<object>(param =>
                {
                    ExportiTunesLibraryToPC();
                }));
            }
            set
            {
                this._exportToPcCommand = value;
                OnPropertyChanged("ExportToPcCommand");
            }
        }

        /// <summary>
        /// 导出到安卓手机
        /// </summary>
        public ICommand ToDeviceCommand
        {
            get
            {
                // Each read builds a fresh command. ImportToDevice chooses between a device picker
                // and a direct transfer based on how many Android devices are connected.
                return new RelayCommand(new Action<object>(param =>
                {
                    ImportToDevice();
                }));
            }
            set
            {
                this._toDeviceCommand = value;
            }
        }


        #endregion

        /// <summary>
        /// Itunes左侧菜单Item的集合
        /// </summary>
        public ObservableCollection<iTunesLibraryPlaylistItemViewModel> ItunesMenuItems
        {
            get { return _itunesMenuItems; }
            set
            {
                _itunesMenuItems = value;
                OnPropertyChanged("ItunesMenuItems");
            }
        }

        /// <summary>
        /// Itunes音乐列表的集合
        /// </summary>
        public ObservableCollection<iTunesLibraryPlaylistItemViewModel> ItunesPlaylistItems
        {
            get { return _itunesPlaylistItems; }
            set
            {
                _itunesPlaylistItems = value;
                OnPropertyChanged("ItunesPlaylistItems");
            }
        }

        /// <summary>
        /// Itunes媒体资料的集合
        /// </summary>
        public ObservableCollection<iTunesLibraryTrackItemViewModel> ItunesTrackItems
        {
            get { return _itunesTrackItems; }
            set
            {
                _itunesTrackItems = value;
                OnPropertyChanged("ItunesTrackItems");
            }
        }

        #region 私有

        private ICommand _refreshCommand;
        private ICommand _exportToPcCommand;
        private ICommand _toDeviceCommand;

        private MenuTabControlViewModel _menuTabControlVM;

        /// <summary>
        /// The loads clear these collections on the dispatcher and refill them there.
        /// LoadMusicPlaylist replaces the playlist collection outright, and the property setter's
        /// change notification moves the binding to the new instance.
        /// </summary>
        private ObservableCollection<iTunesLibraryPlaylistItemViewModel> _itunesMenuItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>();
        private ObservableCollection<iTunesLibraryPlaylistItemViewModel> _itunesPlaylistItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>();
        private ObservableCollection<iTunesLibraryTrackItemViewModel> _itunesTrackItems = new ObservableCollection<iTunesLibraryTrackItemViewModel>();
        #endregion

        /// <summary>
        /// Seven fixed category models built by CreateMenuItem. StatisticsDataCount matches their
        /// iTunesTypeKey values against Playlist.Distinguishedkind to fill counts and button
        /// states. GetSelectedFiles uses the same match to collect paths for every checked
        /// category.
        /// </summary>
        public List<MenuItemModel> iTunesMenuList = new List<MenuItemModel>();

        /// <summary>
        /// 上次刷新时间
        /// </summary>
        public DateTime? lastRefreshTime = null;

        /// <summary>
        /// Guards FirstTimeLoading against overlapping runs. It is set before the worker thread
        /// starts and cleared at the end of that thread, together with lastRefreshTime.
        /// lastRefreshTime is null until the first run completes and then drives the five-minute
        /// throttle.
        /// </summary>
        public bool isLoadingData = false;

        public MenuTabControlViewModel MenuTabControlVM
        {
            get
            {
                return _menuTabControlVM;
            }
            set
            {
                _menuTabControlVM = value;
                OnPropertyChanged("MenuTabControlVM");
            }
        }
        /// <summary>
        /// Target device for iTunesToAndroid, which does nothing while this is null. ImportToDevice
        /// sets it when exactly one Android device exists. Otherwise the picker's selection event
        /// sets it.
        /// </summary>
        public DeviceDataViewModel selectAndroidDevice = null;
        #endregion


        /// <summary>
        /// Checks for the library file once and stores the answer in isITLFileExist. Nothing else
        /// assigns that private field, so a library file that appears later is not seen by
        /// FirstTimeLoading. The constructor also subscribes the selection-restoring handler, hooks
        /// device removal if the main view model is already cached, and builds the category list.
        /// Parsing waits for FirstTimeLoading or InitiTunesData.
        /// </summary>
        public iTunesLibraryViewModel()
        {
            //初始状态itunes监控视一监控就启动app的机制，减少加载时间是的用户等待
            isITLFileExist = CheckItunesITLFile();
            LogMessager.WriteInfo("iTunes Library.itl file:" + isITLFileExist.ToString());              

            LoadingFinishedEvent += iTunesLibraryViewModel_LoadingFinishedEvent;   
           
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (mainViewModel != null)
            {
                mainViewModel.RemoveDeviceEvent += HomeMainVM_RemoveDeviceEvent;
            }

            CreateMenuItem();
        }

        /// <summary>
        /// Each model pairs a localized name and three icon paths with an iTunesTypeKey: 4, 2, 48,
        /// 3, 10, 5 and 31 in order. A key only shows a count if the parsed library has a playlist
        /// with that Distinguishedkind. A key with no matching playlist gets count zero and a
        /// disabled button in StatisticsDataCount.
        /// </summary>
        private void CreateMenuItem()
        {
            string deviceTopMenuDictionaryPath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath");
            string deviceDetailMenuDictionaryPath = LanguageResManager.GetResourceValue("DeviceViewDetailMenuDictPath");
            string deviceTransferDictionaryPath = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");
            //Itunes
            MenuItemModel itemMusic = new MenuItemModel();
            itemMusic.ItemCategory = MenuItemCategory.Music;
            itemMusic.ResourceName = "MenuItem_id_1";
            itemMusic.MenuItemName = LanguageResManager.GetResourceValue(itemMusic.ResourceName);
            itemMusic.ImgName = "music.png";
            itemMusic.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "music.png");
            itemMusic.DetailImgName = "music.png";
            itemMusic.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "music.png");
            itemMusic.TransferImgName = "music.png";
            itemMusic.TransferImgPath = SplicingResourceName(deviceTopMenuDictionaryPath, "music.png");
            itemMusic.InitLoadItem = true;
            itemMusic.iTunesTypeKey = 4;
            iTunesMenuList.Add(itemMusic);
            MenuItemModel itemMovie = new MenuItemModel();
            itemMovie.ItemCategory = MenuItemCategory.Movies;
            itemMovie.ResourceName = "MenuItem_id_6";
            itemMovie.MenuItemName = LanguageResManager.GetResourceValue(itemMovie.ResourceName);
            itemMovie.ImgName = "select_movies.png";
            itemMovie.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "select_movies.png");
            itemMovie.DetailImgName = "select_movies.png";
            itemMovie.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "select_movies.png");
            itemMovie.TransferImgName = "select_movies.png";
            itemMovie.TransferImgPath = SplicingResourceName(deviceTopMenuDictionaryPath, "select_movies.png");
            itemMovie.InitLoadItem = true;
            itemMovie.iTunesTypeKey = 2;
            iTunesMenuList.Add(itemMovie);
            MenuItemModel itemHomeVideos = new MenuItemModel();
            itemHomeVideos.ItemCategory = MenuItemCategory.Movies;
            itemHomeVideos.ResourceName = "MenuItem_id_50";
            itemHomeVideos.MenuItemName = LanguageResManager.GetResourceValue(itemHomeVideos.ResourceName);
            itemHomeVideos.ImgName = "video_homevideo.png";
            itemHomeVideos.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "video_homevideo.png");
            itemHomeVideos.DetailImgName = "video_homevideo.png";
            itemHomeVideos.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "video_homevideo.png");
            itemHomeVideos.TransferImgName = "video_homevideo.png";
            itemHomeVideos.TransferImgPath = SplicingResourceName(deviceTransferDictionaryPath, "video_homevideo.png");
            itemHomeVideos.InitLoadItem = true;
            itemHomeVideos.iTunesTypeKey = 48;
            iTunesMenuList.Add(itemHomeVideos);
            MenuItemModel itemTVShow = new MenuItemModel();
            itemTVShow.ItemCategory = MenuItemCategory.Movies;
            itemTVShow.ResourceName = "MenuItem_id_7";
            itemTVShow.MenuItemName = LanguageResManager.GetResourceValue(itemTVShow.ResourceName);
            itemTVShow.ImgName = "video_tvshow.png";
            itemTVShow.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "video_tvshow.png");
            itemTVShow.DetailImgName = "video_tvshow.png";
            itemTVShow.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "video_tvshow.png");
            itemTVShow.TransferImgName = "video_tvshow.png";
            itemTVShow.TransferImgPath = SplicingResourceName(deviceTransferDictionaryPath, "video_tvshow.png");
            itemTVShow.InitLoadItem = true;
            itemTVShow.iTunesTypeKey = 3;
            iTunesMenuList.Add(itemTVShow);
            MenuItemModel itemPodcast = new MenuItemModel();
            itemPodcast.ItemCategory = MenuItemCategory.Movies;
            itemPodcast.ResourceName = "MenuItem_id_15";
            itemPodcast.MenuItemName = LanguageResManager.GetResourceValue(itemPodcast.ResourceName);
            itemPodcast.ImgName = "podcasts.png";
            itemPodcast.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "podcasts.png");
            itemPodcast.DetailImgName = "podcasts.png";
            itemPodcast.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "podcasts.png");
            itemPodcast.TransferImgName = "podcasts.png";
            itemPodcast.TransferImgPath = SplicingResourceName(deviceTransferDictionaryPath, "podcasts.png");
            itemPodcast.InitLoadItem = true;
            itemPodcast.iTunesTypeKey = 10;
            iTunesMenuList.Add(itemPodcast);
            MenuItemModel itemBookAudio = new MenuItemModel();
            itemBookAudio.ItemCategory = MenuItemCategory.Music;
            itemBookAudio.ResourceName = "MenuItem_id_3";
            itemBookAudio.MenuItemName = LanguageResManager.GetResourceValue(itemBookAudio.ResourceName);
            itemBookAudio.ImgName = "audiobook.png";
            itemBookAudio.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "audiobook.png");
            itemBookAudio.DetailImgName = "audiobook.png";
            itemBookAudio.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "audiobook.png");
            itemBookAudio.TransferImgName = "audiobook.png";
            itemBookAudio.TransferImgPath = SplicingResourceName(deviceTransferDictionaryPath, "audio_book.png");
            itemBookAudio.InitLoadItem = true;
            itemBookAudio.iTunesTypeKey = 5;
            iTunesMenuList.Add(itemBookAudio);
            MenuItemModel itemITunesU = new MenuItemModel();
            itemITunesU.ItemCategory = MenuItemCategory.Music;
            itemITunesU.ResourceName = "MenuItem_id_16";
            itemITunesU.MenuItemName = LanguageResManager.GetResourceValue(itemITunesU.ResourceName);
            itemITunesU.ImgName = "iTunesU.png";
            itemITunesU.ImagePath = SplicingResourceName(deviceTopMenuDictionaryPath, "iTunesU.png");
            itemITunesU.DetailImgName = "iTunesU.png";
            itemITunesU.DetailImgPath = SplicingResourceName(deviceDetailMenuDictionaryPath, "iTunesU.png");
            itemITunesU.TransferImgName = "iTunesU.png";
            itemITunesU.TransferImgPath = SplicingResourceName(deviceTransferDictionaryPath, "iTunesU.png");
            itemITunesU.InitLoadItem = true;
            itemITunesU.iTunesTypeKey = 31;
            iTunesMenuList.Add(itemITunesU);
        }
        /// <summary>
        /// With exactly two tabs in the device picker, the whole picker view model is dropped. With
        /// any other positive count, only the tab whose DeviceIdentity equals the removed serial is
        /// taken out, on the dispatcher. If no tab matches, Find returns null, and removing null
        /// from the ObservableCollection returns false and leaves the collection unchanged.
        /// </summary>
        private void HomeMainVM_RemoveDeviceEvent(string deviceNumber)
        {
            if (MenuTabControlVM != null && MenuTabControlVM.DeviceCollection.Count > 0)
            {
                if (MenuTabControlVM.DeviceCollection.Count == 2)
                {
                    MenuTabControlVM = null;
                }
                else
                {
                    var deviceVMItem = MenuTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == deviceNumber);
                    //解决多线程报错问题
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MenuTabControlVM.DeviceCollection.Remove(deviceVMItem);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// 左侧菜单重置
        /// </summary>
        private void iTunesLibraryViewModel_LoadingFinishedEvent()
        {
            // First clears IsSelected on every selected menu entry. It then selects and displays
            // only the first entry whose DistinguishedKind equals the remembered
            // Distinguishedkind. If none matches, no entry stays selected and the rows are not
            // reloaded. Example: after the user picks Movies (kind 2), a reload reselects the
            // kind-2 entry rather than the All entry that LoadItunesMenuItems marks selected.
            if (this.ItunesMenuItems != null)
            {
                //清理数据
                List<iTunesLibraryPlaylistItemViewModel> playListMenus = this.ItunesMenuItems.ToList().FindAll(x => x.IsSelected == true);
                if (playListMenus != null)
                {
                    for (int i = 0; i < playListMenus.Count; i++)
                    {
                        playListMenus[i].IsSelected = false;
                    }
                }
            }

            for (int j = 0; j < this.ItunesMenuItems.Count; j++)
            {
                if (ItunesMenuItems[j].DistinguishedKind == this.Distinguishedkind)
                {
                    ItunesMenuItems[j].IsSelected = true;
                    SwitchItunesLibraryContentItems(ItunesMenuItems[j]);
                    return;
                }
            }
        }

        /// <summary>
        /// 检查用户电脑上是否存在itlibrary
        /// </summary>
        /// <returns></returns>
        private bool CheckItunesITLFile()
        {
            // Returns whether a file exists at the path UtilTool reports. When the first check
            // misses, the path is logged and the existence test is repeated for the answer.
            string itlibraryPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (!File.Exists(itlibraryPath))
            {
                LogMessager.WriteInfo("itunes itl file not exist:" + itlibraryPath);
                if (File.Exists(itlibraryPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }


        public void FirstTimeLoading()
        {
            // A call made while a previous run is still on its worker thread returns at once.
            if (isLoadingData)
            {
                return;
            }
            if (this.lastRefreshTime != null)
            {
                // Skips the refresh unless five minutes have passed since the last completed run.
                // Example: if a run finished 3 minutes ago, last plus 5 lies 2 minutes ahead of
                // now, so the call returns. After 6 minutes, last plus 5 is in the past and
                // loading proceeds.
                DateTime lastRefreshTime = (DateTime)this.lastRefreshTime;
                DateTime currentTime = DateTime.Now;
                //大于指定时间（5分钟）才自动刷新界面
                if (lastRefreshTime.AddMinutes(5) > currentTime)
                {
                    return;
                }
            }
            // Puts every category model into its loading look and sets isLoadingData before the
            // thread starts. A second call made before the thread gets going is therefore already
            // rejected.
            this.SetMenuItemState();
            this.isLoadingData = true;
            //启动线程
            Thread inititunesThread = new Thread(new ThreadStart(() =>
            {
                Library tracks = null;
                if (isITLFileExist)
                {
                    IsDataLoading = Visibility.Visible;

                    // Passing true asks the parser to reload. The result is not returned; it is
                    // read back from the singleton's Library property on the next line.
                    _commoniTunes.LoadiTunesLib(true);
                    LogMessager.WriteInfo("Load iTunes library succeed");
                    tracks = _commoniTunes.Library;
                    if (tracks != null)
                    {
                        if (tracks.Tracks != null && tracks.Tracks.Count > 0)
                        {
                            LogMessager.WriteInfo("iTunes library Tracks Count:" + tracks.Tracks.Count);

                            //左侧菜单
                            List<Playlist> playListMenuItems = tracks.Playlists.FindAll(p => p.Distinguishedkind == 4 || p.Distinguishedkind == 2 || p.Distinguishedkind == 48 || p.Distinguishedkind == 3 || p.Distinguishedkind == 57 || p.Distinguishedkind == 59 || p.Distinguishedkind == 6 || p.Distinguishedkind == 10 || p.Distinguishedkind == 31 || p.Distinguishedkind == 58 || p.Distinguishedkind == 17 || p.Distinguishedkind == 18);
                            // The filter above keeps kinds 4, 2, 48, 3, 57, 59, 6, 10, 31, 58, 17
                            // and 18 as left-menu categories. This one keeps every kind except 4,
                            // 2, 3, 5, 6, 10, 31 and 18 as user playlists. Kinds 48, 57, 58, 59
                            // and 17 pass both filters, and kind 0 lands only in the playlist
                            // list.
                            List<Playlist> musicPlaylistItems = tracks.Playlists.FindAll(p => p.Distinguishedkind != 4 && p.Distinguishedkind != 2 && p.Distinguishedkind != 3 && p.Distinguishedkind != 5 && p.Distinguishedkind != 6 && p.Distinguishedkind != 10 && p.Distinguishedkind != 31 && p.Distinguishedkind != 18);
                            if (Application.Current != null)
                            {
                                // The collections are bound to the view, so they are cleared and
                                // refilled on the dispatcher. The menu is built before
                                // LoadingFinishedEvent fires later in this thread, which is what
                                // lets that handler find the entry to reselect.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ItunesMenuItems.Clear();
                                    ItunesPlaylistItems.Clear();
                                    ItunesTrackItems.Clear();
                                    this.LoadItunesMenuItems(playListMenuItems);
                                    this.LoadMusicPlaylist(musicPlaylistItems);
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Library is null here. The parser's IsDamage flag decides whether the
                        // damaged-library image shows. IsDataLoading is still collapsed and
                        // InitLibraryStatus still set true afterwards.
                        if (this._commoniTunes.IsDamage)
                        {
                            DamageImgVisibility = Visibility.Visible;
                        }
                        else
                        {
                            DamageImgVisibility = Visibility.Collapsed;
                        }

                        LogMessager.WriteInfo("----Error----:Load iTunesload itunes Library empty library is null");
                    }
                    IsDataLoading = Visibility.Collapsed;

                    InitLibraryStatus = true;

                    // When tracks were parsed, the dispatcher block above has just cleared the
                    // rows, so this branch is taken. It inspects the left menu to choose between
                    // the empty-library placeholder and the normal view. If the menu is empty, the
                    // placeholder is shown.
                    if (ItunesTrackItems == null || ItunesTrackItems.Count == 0)
                    {
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (ItunesMenuItems != null && ItunesMenuItems.Count > 0)
                            {
                                foreach (iTunesLibraryPlaylistItemViewModel pListVM in ItunesMenuItems)
                                {
                                    // Both synthetic entries carry PlaylistId 0, but All sits at
                                    // index 0 and Playlists at index 1, so All is the one found.
                                    // Its summed item count decides: a positive count hides the
                                    // placeholder and gives the main window a bottom-only top
                                    // border. A count of zero shows iTunesDefaultControl.
                                    if (pListVM.PlaylistId == 0)
                                    {
                                        if (pListVM.PlayListMediaCount > 0)
                                        {
                                            DefaultiTunesView = null;
                                            IsDefualtView = Visibility.Collapsed;
                                            //解决itunes顶部菜单合并边框的问题
                                            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                                            if (mainVM != null)
                                            {
                                                mainVM.TopBorderThickness = new Thickness(0, 0, 0, 1);
                                            }
                                        }
                                        else
                                        {
                                            IsDefualtView = Visibility.Visible;
                                            DefaultiTunesView = new iTunesDefaultControl();
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                IsDefualtView = Visibility.Visible;
                                DefaultiTunesView = new iTunesDefaultControl();
                            }
                        }));
                    }
                    else
                    {
                        // Rows are still present, which happens when this run parsed no tracks and
                        // earlier rows were left in place. The normal view is kept.
                        DefaultiTunesView = null;
                        IsDefualtView = Visibility.Collapsed;
                        //解决itunes顶部菜单合并边框的问题
                        HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                        if (mainVM != null)
                        {
                            mainVM.TopBorderThickness = new Thickness(0, 0, 0, 1);
                        }

                    }
                }
                else
                {
                    // Without a library file nothing is parsed. The status is marked uninitialised
                    // and only the placeholder is shown. tracks stays null, so StatisticsDataCount
                    // below zeroes every category.
                    InitLibraryStatus = false;
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IsDefualtView = Visibility.Visible;
                        DefaultiTunesView = new iTunesDefaultControl();
                       
                    }));
                }

                // Counts are computed on the worker thread for every outcome, and then
                // LoadingFinishedEvent restores the selected category. lastRefreshTime is stamped
                // only after all of this, so the throttle measures from completion, not from the
                // click.
                StatisticsDataCount(tracks);
                //初次加载itunes触发
                if (this.LoadingFinishedEvent != null)
                {
                    this.LoadingFinishedEvent();
                }

                this.lastRefreshTime = DateTime.Now;
                this.isLoadingData = false;
            }));
            inititunesThread.Name = "FirstLoadiTunesLibrary";
            inititunesThread.Start();
        }

        /// <summary>
        /// Resets each category to an unloaded look: count hidden and button disabled. IsHasData is
        /// set provisionally to true until StatisticsDataCount replaces it with the real result.
        /// </summary>
        private void SetMenuItemState()
        {
            foreach (MenuItemModel item in iTunesMenuList)
            {
                item.IsLoadComplete = false;
                item.IsHasData = true;
                item.IsOnlyForShow = false;
                item.CountVisibiliy = Visibility.Collapsed;
                item.IsBtnEnabled = false;
            }
        }

        private void StatisticsDataCount(Library itunesTrack)
        {
            foreach (MenuItemModel item in iTunesMenuList)
            {
                // For each category, the first playlist whose Distinguishedkind equals
                // iTunesTypeKey supplies track ids. Each id adds the number of tracks with that
                // Trackid whose IsExist flag is set. Example: ids 7, 9 and 12, where track 9 is
                // absent from disk, give CountNumber 2, a visible count and an enabled button. A
                // null library, or a playlist that is absent or empty, gives 0, deselects the
                // model and disables it.
                Playlist playlist = itunesTrack != null ? itunesTrack.Playlists.FirstOrDefault(p => (int)item.iTunesTypeKey == ((Playlist)p).Distinguishedkind) : null;
                if (playlist != null && playlist.Items.Count > 0)
                {
                    int trackCount = 0;
                    foreach (Int32 id in playlist.Items)
                    {
                        List<Track> tracks = itunesTrack.Tracks.FindAll(p => id == p.Trackid && p.IsExist);
                        if (tracks != null)
                        {
                            trackCount += tracks.Count;
                        }
                    }
                    item.CountNumber = trackCount;
                    item.CountVisibiliy = trackCount > 0 ? Visibility.Visible : Visibility.Collapsed;
                    item.IsHasData = trackCount > 0 ? true : false;
                    item.IsBtnEnabled = trackCount > 0 ? true : false;
                }
                else
                {
                    item.CountNumber = 0;
                    item.IsSelected = false;
                    item.CountVisibiliy = Visibility.Collapsed;
                    item.IsHasData = false;
                    item.IsBtnEnabled = false;
                }
                //是否加载完毕
                item.IsLoadComplete = true;
            }
        }

        /// <summary>
        /// 获取当前选中的文件
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedFiles()
        {
            // Builds paths from the checked category models in iTunesMenuList, not from track
            // rows. For each checked category it takes the matching playlist and adds the Location
            // of every existing track per id. A repeated id, or a track in two checked categories,
            // adds its path twice. It reads _commoniTunes.Library directly, so a load must have
            // happened first.
            List<string> fileList = new List<string>();
            //多个选择的情况
            foreach (MenuItemModel item in iTunesMenuList)
            {
                if (item.IsSelected)
                {
                    //循环找到哪一个pList是selected
                    Playlist selectedPList = _commoniTunes.Library.Playlists.FirstOrDefault(p => item.iTunesTypeKey == p.Distinguishedkind);
                    //取出已选中列表对应的曲目，确保对应列表的数据不为空
                    if (selectedPList != null && selectedPList.Items.Count > 0)
                    {
                        //循环遍历pList,找到Track相应的traceID（s）
                        foreach (Int32 id in selectedPList.Items)
                        {
                            List<Track> selectedTrackList = _commoniTunes.Library.Tracks.FindAll(p => id == p.Trackid && p.IsExist);
                            if (selectedTrackList != null)
                            {
                                //得到选中的曲目
                                foreach (Track track in selectedTrackList)
                                {
                                    fileList.Add(track.Location);
                                }
                            }
                        }
                    }
                }
            }
            return fileList;
        }

        public void InitiTunesData()
        {
            // Sets the refresh flag before starting the thread that passes it to LoadiTunesLib.
            // This method only ever sets it to true.
            _isRefresh = true;
            OnLoadDataEvent();
        }

        /// <summary>
        /// Same parsing and filtering as FirstTimeLoading, but with no guard flag, no throttle and
        /// no category statistics. With tracks present, LoadingFinishedEvent is raised inside the
        /// dispatcher call right after the menus are rebuilt, and the placeholder is then hidden.
        /// </summary>
        private void OnLoadDataEvent()
        {
            //启动线程
            Thread inititunesThread = new Thread(new ThreadStart(() =>
            {
                IsDataLoading = Visibility.Visible;

                //解析____xml文件
                _commoniTunes.LoadiTunesLib(_isRefresh);

                //解析___itl文件
                Library tracks = _commoniTunes.Library;
                if (tracks != null)
                {
                    if (tracks.Tracks != null && tracks.Tracks.Count > 0)
                    {
                        List<Playlist> playListMenuItems = tracks.Playlists.FindAll(p => p.Distinguishedkind == 4 || p.Distinguishedkind == 2 || p.Distinguishedkind == 48 || p.Distinguishedkind == 3 || p.Distinguishedkind == 57 || p.Distinguishedkind == 59 || p.Distinguishedkind == 6 || p.Distinguishedkind == 10 || p.Distinguishedkind == 31 || p.Distinguishedkind == 58 || p.Distinguishedkind == 17 || p.Distinguishedkind == 18);
                        List<Playlist> musicPlaylistItems = tracks.Playlists.FindAll(p => p.Distinguishedkind != 4 && p.Distinguishedkind != 2 && p.Distinguishedkind != 3 && p.Distinguishedkind != 5 && p.Distinguishedkind != 6 && p.Distinguishedkind != 10 && p.Distinguishedkind != 31 && p.Distinguishedkind != 18);

                        //调用ui线程加载左侧Item项的数据源
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ItunesMenuItems.Clear();
                            ItunesPlaylistItems.Clear();
                            ItunesTrackItems.Clear();
                            //加载左侧Menu
                            this.LoadItunesMenuItems(playListMenuItems);
                            //加载音乐列表
                            this.LoadMusicPlaylist(musicPlaylistItems);
                            //类型选中状态设置
                            if (LoadingFinishedEvent != null)
                            {
                                LoadingFinishedEvent();
                            }
                            IsDefualtView = Visibility.Collapsed;
                            DefaultiTunesView = null;
                        }));
                    }
                    else
                    {
                        // A library with no tracks shows the placeholder. The existing menus and
                        // rows are left untouched, and no LoadingFinishedEvent is raised.
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsDefualtView = Visibility.Visible;

                            DefaultiTunesView = new iTunesDefaultControl();
                        }));
                    }
                }
                else
                {

                    // A null library updates the damage image and shows the placeholder. It still
                    // raises LoadingFinishedEvent on the dispatcher, so the remembered selection
                    // is reapplied to whatever menu entries remain from a previous load.
                    if (this._commoniTunes.IsDamage)
                    {
                        DamageImgVisibility = Visibility.Visible;
                    }
                    else
                    {
                        DamageImgVisibility = Visibility.Collapsed;
                    }

                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IsDefualtView = Visibility.Visible;

                        DefaultiTunesView = new iTunesDefaultControl();
                    }));

                    //没有解析到Itunes资料库
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (LoadingFinishedEvent != null)
                        {
                            LoadingFinishedEvent();
                        }
                    }));
                }

                IsDataLoading = Visibility.Collapsed;

            }));
            inititunesThread.Name = "RefreshiTunes_LibView";
            inititunesThread.Start();
        }

        /// <summary>
        /// 加载itunes音乐列表
        /// </summary>
        /// <param name="musicPlaylistItems"></param>
        private void LoadMusicPlaylist(List<Playlist> musicPlaylistItems)
        {
            // Wraps each playlist in a view model flagged as a music playlist. Kind 0 gets the
            // new-playlist style and any other kind the device-playlist style. The list is sorted
            // by PlayListMediaCount, largest first, and the first entry is selected. Example:
            // playlists with 40, 5 and 120 items appear as 120, 40, 5, with the 120-item one
            // selected. A null or empty input leaves ItunesPlaylistItems as the caller left it.
            LogMessager.WriteInfo("load itunes music playlist");
            if (musicPlaylistItems != null && musicPlaylistItems.Count > 0)
            {
                List<iTunesLibraryPlaylistItemViewModel> tempParentPListMenuItems = new List<iTunesLibraryPlaylistItemViewModel>();
                foreach (Playlist list in musicPlaylistItems)
                {
                    iTunesLibraryPlaylistItemViewModel tempItem = new iTunesLibraryPlaylistItemViewModel(list);
                    if (list.Distinguishedkind == 0)
                    {
                        tempItem.StyleResourceKey = "iTunesViewNewPlaylistStyle";
                    }
                    else
                    {
                        tempItem.StyleResourceKey = "iTunesViewDeviceMusicPlaylistStyle";
                    }

                    tempItem.IsMusicPlaylist = true;
                    tempParentPListMenuItems.Add(tempItem);
                }

                //播放最多排在上面
                var orderPlayListMenu = tempParentPListMenuItems.OrderByDescending(p => p.PlayListMediaCount);

                // OrderByDescending is a stable sort, so playlists with equal counts keep the
                // library's order. The setter replaces the bound collection and raises its change
                // notification.
                this.ItunesPlaylistItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>(orderPlayListMenu);
                //默认选择
                this.ItunesPlaylistItems[0].IsSelected = true;
            }
        }

        /// <summary>
        /// 加载itunes左侧的菜单项
        /// </summary>
        /// <param name="playListMenuItems"></param>
        private void LoadItunesMenuItems(List<Playlist> playListMenuItems)
        {
            if (playListMenuItems != null && playListMenuItems.Count > 0)
            {
                // The All entry's count is the sum of item counts over every menu playlist, not a
                // count of distinct tracks. A track listed in two menu playlists is counted twice.
                // Example: menu playlists of 100, 20 and 3 items give 123.
                int musicPlaylistItemsCount = 0;
                foreach (Playlist list in playListMenuItems)
                {
                    musicPlaylistItemsCount += list.Items.Count;
                }

                // All is a synthetic entry with DistinguishedKind -1, PlaylistId 0 and persistent
                // id "-1". SwitchItunesLibraryContentItems treats -1 as "load every parsed track".
                // The entry starts selected.
                iTunesLibraryPlaylistItemViewModel allTempMenuItem = new iTunesLibraryPlaylistItemViewModel();
                allTempMenuItem.PlayListMediaCount = musicPlaylistItemsCount;
                allTempMenuItem.Name = LanguageResManager.GetResourceValue("ItunesLibrary_id_1");
                allTempMenuItem.PlaylistId = 0;
                allTempMenuItem.PlaylistPersistentId = "-1";
                allTempMenuItem.DistinguishedKind = -1;
                allTempMenuItem.Music = "";
                allTempMenuItem.StyleResourceKey = "iTunesViewAllMediaStyle";
                allTempMenuItem.IsTvShow = false;
                allTempMenuItem.IsVisible = false;
                allTempMenuItem.IsSelected = true;
                ItunesMenuItems.Add(allTempMenuItem);

                foreach (Playlist list in playListMenuItems)
                {
                    // A kind-59 playlist is folded into an already added kind-57 entry by
                    // recording 59 as that entry's PDFDistinguishedKind, so the entry later loads
                    // the kind-59 playlist's tracks. This depends on order. If the kind-57
                    // playlist comes later in the list, or does not exist, the kind-59 playlist
                    // falls through to the default case below and is not added.
                    if (list.Distinguishedkind == 59)
                    {
                        iTunesLibraryPlaylistItemViewModel tempPListItem = ItunesMenuItems.ToList().Find(i => i.DistinguishedKind == 57);
                        if (tempPListItem != null)
                        {
                            tempPListItem.PDFDistinguishedKind = 59;
                            continue;
                        }
                    }
                    iTunesLibraryPlaylistItemViewModel tempMenuItem = new iTunesLibraryPlaylistItemViewModel(list);
                    // Each recognised kind gets its own style key. A kind without a case, such as
                    // 59 when no kind-57 entry exists, gets an empty key and is left out of the
                    // menu.
                    switch (list.Distinguishedkind)
                    {
                        case 4:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewMusicStyle";
                                break;
                            }
                        case 2:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewMovieStyle";
                                break;
                            }
                        case 48:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewHomeVideoStyle";
                                break;
                            }
                        case 3:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewTvShowStyle";
                                break;
                            }
                        case 57:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewBooksStyle";
                                break;
                            }
                        case 58:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewAudioBookStyle";
                                break;
                            }
                        case 17:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewVoiceMemosStyle";
                                break;
                            }
                        case 6:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewRingTonePlaylistStyle";
                                break;
                            }
                        case 10:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewPodcastStyle";
                                break;
                            }
                        case 31:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewItunesUStyle";
                                break;
                            }
                        case 18:
                            {
                                tempMenuItem.StyleResourceKey = "iTunesViewAppsStyle";
                                break;
                            }
                        default:
                            {
                                tempMenuItem.StyleResourceKey = "";
                                break;
                            }
                    }
                    if (!string.IsNullOrEmpty(tempMenuItem.StyleResourceKey))
                    {
                        ItunesMenuItems.Add(tempMenuItem);
                    }
                }

                iTunesLibraryPlaylistItemViewModel playlistTempMenuItem = new iTunesLibraryPlaylistItemViewModel();
                playlistTempMenuItem.IsSelected = false;

                int playlistCount = 0;
                // The Playlists entry's count is the number of library playlists not used as menu
                // categories. Example: 25 playlists, 8 of them menu categories, give 17. It reads
                // the singleton's Library, the same object the caller took the playlists from.
                playlistCount = CommoniTunes.getInstence().Library.Playlists.Count - playListMenuItems.Count;
                
                playlistTempMenuItem.PlayListMediaCount = playlistCount;
                playlistTempMenuItem.Name = LanguageResManager.GetResourceValue("ItunesLibrary_id_2");
                playlistTempMenuItem.PlaylistId = 0;
                playlistTempMenuItem.PlaylistPersistentId = "-2";
                playlistTempMenuItem.DistinguishedKind = -2;
                playlistTempMenuItem.Music = "";
                playlistTempMenuItem.StyleResourceKey = "iTunesViewPlaylistStyle";
                playlistTempMenuItem.IsTvShow = false;
                playlistTempMenuItem.IsVisible = false;
                // Inserted at index 1, directly under All. DistinguishedKind -2 is what
                // SwitchItunesLibraryContentItems and GetToDeviceMenuCategory recognise as the
                // playlists view.
                ItunesMenuItems.Insert(1, playlistTempMenuItem);
            }
        }


        /// <summary>
        /// 显示选中的Itunes播放列表的数据到右侧区域
        /// </summary>
        /// <param name="playlistItemVM">itunes列表项</param>
        public void SwitchItunesLibraryContentItems(iTunesLibraryPlaylistItemViewModel playlistItemVM)
        {
            LogMessager.WriteInfo("Loading iTunes contents");

            // Records the entry, drops any search snapshot and reports an analytics switch event,
            // all before rows are touched. The event's category is derived from the entry's style
            // key.
            this._currPlaylist = playlistItemVM;
            CachesLibraryTrack = null;
            if (_currPlaylist != null)
            {
                string category = SwitchCategoryString(_currPlaylist.StyleResourceKey);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Itunes, EventAction.ItunesSwitch, category, false);
            }
            //获取解析后的Itunes资料库证书
            Library library = CommoniTunes.getInstence().Library;
            // A null library is only logged here. The branches below then dereference library, and
            // the resulting exception is caught and logged at the end of this method.
            if (library == null)
            {
                LogMessager.WriteInfo("-----error----:load itunes library error while switch itunes library page.");
            }

            //是否已经搜索了的情况
            // Application.Current.Dispatcher ：为了解决dispatcherobject must calling thread cannot access 问题  
            // ui相关的更新都放到Application.Current.Dispatcher.Invoke(new Action(this.ListCampared.Clear));里面  
            if (Application.Current != null)
            {
                //解决多线程报错问题
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Rows are unchecked before the collection is cleared, so the row objects no
                    // longer report themselves as selected. Without an Application, the same work
                    // runs on the calling thread.
                    if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
                    {
                        for (int j = 0; j < ItunesTrackItems.Count; j++)
                        {
                            ItunesTrackItems[j].IsSelected = false;
                        }
                        ItunesTrackItems.Clear();
                    }
                }));
            }
            else
            {
                if (ItunesTrackItems != null)
                {
                    for (int j = 0; j < ItunesTrackItems.Count; j++)
                    {
                        ItunesTrackItems[j].IsSelected = false;
                    }
                    ItunesTrackItems.Clear();
                }
            }

            // The header shows the entry's name. The -2 branch below replaces it with the selected
            // playlist's name.
            this.CategoryName = playlistItemVM.Name;
            // Distinguishedkind changes only when the entry is one of the left-menu items,
            // compared by reference. Picking a user playlist keeps the kind of the last menu entry
            // chosen, so a reload reselects that menu entry rather than the playlist.
            foreach (iTunesLibraryPlaylistItemViewModel listMenu in ItunesMenuItems)
            {
                if (listMenu == playlistItemVM)
                {
                    this.Distinguishedkind = playlistItemVM.DistinguishedKind;
                }
            }

            try
            {
                // All entry: hides the playlist pane and loads every parsed track, including
                // tracks whose IsExist flag is false. StatisticsDataCount, by contrast, counts
                // only existing tracks.
                if (playlistItemVM.DistinguishedKind == -1)
                {
                    IsMusicPlaylistVisiable = Visibility.Collapsed;
                    LogMessager.WriteInfo("Load iTunes All Tracks!Track Count:" + library.Tracks.Count);

                    LoadAllTracks(library.Tracks);
                }
                else if (playlistItemVM.DistinguishedKind == -2)
                {
                    // Playlists entry: shows the playlist pane and loads the rows of every
                    // playlist marked selected. If several are marked, their rows are appended one
                    // after another, and CategoryName and ItemsCount end up describing the last
                    // one.
                    IsMusicPlaylistVisiable = Visibility.Visible;

                    foreach (iTunesLibraryPlaylistItemViewModel playItem in this.ItunesPlaylistItems)
                    {
                        if (playItem.IsSelected)
                        {
                            CategoryName = playItem.Name;
                            ItemsCount = playItem.PlayListMediaCount;
                            Playlist selectedPlaylist = playItem._playList;
                            LoadPlaylistTrackItems(library.Tracks, selectedPlaylist);
                        }
                    }
                }
                else
                {
                    // Any other entry: the pane is hidden unless the entry is itself a user
                    // playlist. An entry carrying PDFDistinguishedKind loads the playlist of that
                    // kind instead of its own. Otherwise the playlist is matched on both kind and
                    // name, and a failed match passes null, which LoadPlaylistTrackItems ignores,
                    // leaving no rows.
                    if (!playlistItemVM.IsMusicPlaylist)
                    {
                        IsMusicPlaylistVisiable = Visibility.Collapsed;
                    }
                    //加载Other item资料
                    if (playlistItemVM.PDFDistinguishedKind.HasValue)
                    {
                        var playlist = library.Playlists.Find(p => p.Distinguishedkind == playlistItemVM.PDFDistinguishedKind);
                        LoadPlaylistTrackItems(library.Tracks, playlist);
                    }
                    else
                    {
                        var playlist = library.Playlists.Find(p => p.Distinguishedkind == playlistItemVM.DistinguishedKind && p.Name == playlistItemVM.Name);
                        LoadPlaylistTrackItems(library.Tracks, playlist);
                    }

                }
                LogMessager.WriteInfo("Loading iTunes contents end!");
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo(string.Format("Stack:{0},Message:{1}", e.StackTrace, e.Message));
            }
        }

        //加载全部媒体库
        private void LoadAllTracks(List<Track> list)
        {
            // Wraps each track in a row view model and adds it straight to the bound collection.
            // After every addition it updates the entry's count and the placeholder flag. With an
            // empty input, neither the count nor IsHasData changes.
            LogMessager.WriteInfo("Get all library music.");
            foreach (Track track in list)
            {
                iTunesLibraryTrackItemViewModel itemvm = new iTunesLibraryTrackItemViewModel(track);
                ItunesTrackItems.Add(itemvm);

                if (ItunesTrackItems != null)
                {
                    _currPlaylist.PlayListMediaCount = ItunesTrackItems.Count;
                    if (ItunesTrackItems.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// 加载用户选中播放列表的音乐到右侧
        /// </summary>
        /// <param name="TrackList"></param>
        /// <param name="selectedPlaylist"></param>
        private void LoadPlaylistTrackItems(List<Track> TrackList, Playlist selectedPlaylist)
        {
            // Resolves each playlist id to the first track with that Trackid and adds a row for
            // it; ids with no parsed track are skipped. The entry's count then becomes the number
            // of rows now shown, and the placeholder appears when that number is zero. Example:
            // ids 3, 8, 8 and 20 with no track 20 add three rows, with track 8 twice. Nothing
            // happens for a null playlist or without an Application.
            LogMessager.WriteInfo("Load iTunes Playlist Tracks!");

            if (selectedPlaylist != null && Application.Current != null)
            {
                //解决多线程报错问题
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (Int32 id in selectedPlaylist.Items)
                    {
                        Track playItem = TrackList.Find(p => p.Trackid == id);
                        if (playItem != null)
                        {
                            iTunesLibraryTrackItemViewModel tempPListTrackItemVM = new iTunesLibraryTrackItemViewModel(playItem);
                            ItunesTrackItems.Add(tempPListTrackItemVM);
                        }
                    }

                    if (ItunesTrackItems != null)
                    {
                        _currPlaylist.PlayListMediaCount = ItunesTrackItems.Count;
                        if (ItunesTrackItems.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 选中和不选中全部的数据
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetTracksCheckbox(bool isChecked)
        {
            // Affects only the rows currently shown. During a search, rows held only in the
            // snapshot keep their state.
            if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
            {
                foreach (iTunesLibraryTrackItemViewModel trackItemVM in ItunesTrackItems)
                {
                    trackItemVM.IsSelected = isChecked;
                }
            }
        }

        #region 重写父类方法
        public override void PreViewData()
        {

        }

        public override void AddData()
        {

        }

        public override void AddToiTunes(bool isAllExport)
        {
           
        }

        #region 导出itunes到电脑

        /// <summary>
        /// this Command trigger ,while clicked
        /// Export selected musiclist to computer
        /// 导出Itunes到电脑
        /// </summary>
        public void ExportiTunesLibraryToPC()
        {
            // GetSelectCount both tests for checked rows and stores the selection query that
            // ExportToPC enumerates. ExportToPC returns at once while that query is null. Drag
            // mode is passed to the export view model, the language menu is disabled while the
            // transfer control is open, and the close handler resets the drag state. With nothing
            // checked, the drag state is reset and a warning is shown.
            if (this.GetSelectCount() > 0)
            {
                ExportViewModel exportVM = new ExportViewModel(this);
                if (isDragExport)
                {
                    exportVM.isDragExport = true;
                }
                exportVM.CloseExportViewEvent += exportVM_CloseExportViewEvent;

                TransferExportControl exportUserControl = new TransferExportControl();
                exportUserControl.DataContext = exportVM;
                MainWindow win = ProgramCaches.getInstence().MainWindowObject;
                if (win != null)
                {
                    if (win.DataContext is HomeMainViewModel)
                    {
                        var buttonVM = win.DataContext as HomeMainViewModel;
                        if (buttonVM != null)
                        {
                            buttonVM.LanguageMenuEnabled = false;
                        }
                    }
                    win.OpenTransferControlView(exportUserControl, false);
                }
            }
            else
            {
                //导出设置警告
                dragPath = "";
                isDragExport = false;
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }


        private string MatchNoDataItemName(MenuItemCategory itemCategory)
        {
            // Maps a category to a localized label by appending a number to "MenuItem_id_".
            // MenuItem_id_81 is the fallback for categories without a case. Example: Movies builds
            // MenuItem_id_70. The label is lowercased unless the culture name contains "de". That
            // is a substring test, so any culture code containing those two letters keeps its
            // casing.
            string noDataName = LanguageResManager.GetResourceValue("MenuItem_id_81");
            string beginString = "MenuItem_id_";
            switch (itemCategory)
            {
                case MenuItemCategory.Music: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "1"));
                    break;
                case MenuItemCategory.RingTones: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "79"));
                    break;
                case MenuItemCategory.AudioBooks: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "73"));
                    break;
                case MenuItemCategory.Playlists: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "85"));
                    break;
                case MenuItemCategory.VoiceMemos: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "74"));
                    break;
                case MenuItemCategory.Movies: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "70"));
                    break;
                case MenuItemCategory.HomeVideo: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "51"));
                    break;
                case MenuItemCategory.TVShows: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "71"));
                    break;
                case MenuItemCategory.MusicVideos:
                case MenuItemCategory.PhotoVideo:
                case MenuItemCategory.PhotoTimeLapse: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "82"));
                    break;
                case MenuItemCategory.SlowMovie: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "50"));
                    break;
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.PhotoLibrary: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "77"));
                    break;
                case MenuItemCategory.MyAlbums: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "80"));
                    break;
                case MenuItemCategory.PhotoBursts: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "47"));
                    break;
                case MenuItemCategory.Panoramas: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "49"));
                    break;
                case MenuItemCategory.iBooks: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "55"));
                    break;
                case MenuItemCategory.Apps: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "75"));
                    break;
                case MenuItemCategory.Podcasts: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "72"));
                    break;
                case MenuItemCategory.iTunesU: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "16"));
                    break;
                case MenuItemCategory.Bookmarks: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "59"));
                    break;
                case MenuItemCategory.SafariHistory: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "37"));
                    break;
                case MenuItemCategory.Notes: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "60"));
                    break;
                case MenuItemCategory.VoiceMail: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "27"));
                    break;
                case MenuItemCategory.Message: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "76"));
                    break;
                case MenuItemCategory.Contacts: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "61"));
                    break;
                case MenuItemCategory.Calendar: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "62"));
                    break;
                case MenuItemCategory.System:
                case MenuItemCategory.JailbreakSystem:
                case MenuItemCategory.UserStorage: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "81"));
                    break;
                case MenuItemCategory.Backups:
                case MenuItemCategory.iCloud: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "69"));
                    break;
                case MenuItemCategory.CallHistory: noDataName = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "18"));
                    break;

            }
            if (!LanguageResManager.Culture.Contains("de"))
            {
                noDataName = noDataName.ToLower();
            }
            return noDataName;
        }

        /// <summary>
        /// Plain concatenation, used both for icon paths (folder prefix plus file name) and
        /// resource keys ("MenuItem_id_" plus "70" gives "MenuItem_id_70"). No separator is
        /// inserted, so a folder prefix must already end with one.
        /// </summary>
        private string SplicingResourceName(string beginString, string name)
        {
            StringBuilder resourceName = new StringBuilder();
            resourceName.Append(beginString);
            resourceName.Append(name);
            return resourceName.ToString();
        }
        /// <summary>
        /// Unsubscribes first so the export view model can no longer call back. It then closes the
        /// transfer control and clears the drag state, so the next export falls back to the
        /// configured folder. Assigning null to the parameter affects only the local copy.
        /// </summary>
        private void exportVM_CloseExportViewEvent(ExportViewModel exportVM)
        {
            exportVM.CloseExportViewEvent -= exportVM_CloseExportViewEvent;

            MainWindow win = ProgramCaches.getInstence().MainWindowObject;
            if (win != null)
            {
                win.CloseTransferControlView(false, false);
            }
            exportVM = null;
            dragPath = "";
            isDragExport = false;
        }


        public override void ExportToPC(bool isAllExport)
        {
            // Resets the inherited transfer counters for this run. isCreateFloderSuccess stays
            // true unless no export folder can be determined below.
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0L;
            successCount = 0;
            // The query is null until GetSelectCount has run on a non-empty row list, and this
            // method sets it back to null at the end. While it is null, nothing is exported and no
            // event is raised.
            if (_selectiTunesTracks == null)
            {
                return;
            }

            #region 免费版验证
            // Unregistered copies export at most FreeItems tracks. Take keeps the first ones in
            // row order. Example: 25 checked rows with FreeItems 10 export the first 10.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                if (_selectiTunesTracks.Count() > validTools.FreeItems)
                {
                    _selectiTunesTracks = _selectiTunesTracks.Take(validTools.FreeItems);
                }
            }
            #endregion

            LogMessager.WriteInfo(string.Format("Transfer iTunesLibrary {0} to pc start!", CategoryName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), CategoryName));

            // totalCount is taken after the free-version cut, so the reported counts refer to the
            // tracks actually attempted.
            totalCount = _selectiTunesTracks.Count();

            #region 获取总的size 
            // Sizes are summed into totalSize, which the progress handler divides by. An exception
            // while enumerating is logged, and totalSize keeps whatever had been added before it.
            try
            {
                foreach (var item in _selectiTunesTracks)
                {
                    totalSize += item.Size;
                }               
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Message:" + ex.ToString());
            }
            #endregion

            //导出数据为空
            if (_selectiTunesTracks == null || _selectiTunesTracks.Count() == 0)
            {
                //报告传输进度
                OnTransferProgressEvent(1);
                // An empty selection reports progress 1 and ends without a count event.
                return;
            }

            if (_currPlaylist != null)
            {
                // The export analytics event carries the count about to be attempted. The
                // success-count event follows after the loop.
                string category = SwitchCategoryString(_currPlaylist.StyleResourceKey);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Itunes, EventAction.ItunesExport, DetailOp.ItunesNull, category, totalCount);
            }
            SingleTransfer singleEx = SingleTransfer.GetInstance();

            ExportToPCManager exportManager = new ExportToPCManager();
            // A drag export writes to dragPath. Otherwise SingleTransfer supplies the folder
            // configured for the ItunesLibrary category. If that folder is empty, folder creation
            // is marked failed and counts of -1 and -1 are reported before returning.
            if (isDragExport && !string.IsNullOrEmpty(dragPath))
            {
                exportManager.ExportFolder = dragPath;
            }
            else
            {
                exportManager.ExportFolder = singleEx.GetExportPath(MenuItemCategory.ItunesLibrary);
                if (string.IsNullOrEmpty(exportManager.ExportFolder))
                {
                    isCreateFloderSuccess = false;
                    OnTransferCountEvent(-1, -1);
                    return;
                }
            }

            // Both handlers are attached only for the loop and detached after it, so this
            // manager's progress cannot reach the view model once the run ends.
            exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
            exportManager.CompressProgressEvent += exportManager_CompressProgressEvent;
            foreach (iTunesLibraryTrackItemViewModel track in _selectiTunesTracks)
            {
                //获取文件路径
                string extension = Tools.TryGetExtension(track.Location);
                // Each track is exported under its display name, with the extension taken from its
                // file path. A return of -39 ends the loop at once. The remaining tracks are not
                // attempted but are still part of totalCount.
                int result = exportManager.ExportToPCFromComputer(track.Location, track.Name, extension);
                if (result == -39)
                {
                    break;
                }
            }
            exportManager.CompressProgressEvent -= exportManager_CompressProgressEvent;
            exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
            // The manager's success count is reported, followed by the success analytics event.
            // The selection query is then dropped, so GetSelectCount must run again before the
            // next export.
            OnTransferCountEvent(exportManager.SuccessCount, totalCount);

            if (_currPlaylist != null)
            {
                string category = SwitchCategoryString(_currPlaylist.StyleResourceKey);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Itunes, EventAction.ItunesSucCount, DetailOp.ItunesNull, category, exportManager.SuccessCount);
            }
            _selectiTunesTracks = null;
            exportManager = null;
            LogMessager.WriteInfo(string.Format("Transfer iTunesLibrary {0} to pc end!", CategoryName));
        }

        /// <summary>
        /// Turns a style key into the analytics category name. Any key without a case, including
        /// the playlist styles set by LoadMusicPlaylist and the Playlists entry's style, is
        /// reported as Music.
        /// </summary>
        private string SwitchCategoryString(string currPlaylist)
        {
            string category = "";
            switch (currPlaylist)
            {
                case "iTunesViewAllMediaStyle":
                    category = "AllMedia";
                    break;

                case "iTunesViewMusicStyle":
                    category = "Music";
                    break;
                case "iTunesViewMovieStyle":
                    category = "Movie";
                    break;
                case "iTunesViewHomeVideoStyle":
                    category = "HomeVideo";
                    break;
                case "iTunesViewTvShowStyle":
                    category = "TvShow";
                    break;
                case "iTunesViewBooksStyle":
                    category = "Books";
                    break;
                case "iTunesViewAudioBookStyle":
                    category = "AudioBook";
                    break;
                case "iTunesViewVoiceMemosStyle":
                    category = "VoiceMemos";
                    break;
                case "iTunesViewRingTonePlaylistStyle":
                    category = "RingTone";
                    break;
                case "iTunesViewPodcastStyle":
                    category = "Podcast";
                    break;
                case "iTunesViewItunesUStyle":
                    category = "ItunesU";
                    break;
                case "iTunesViewAppsStyle":
                    category = "Apps";
                    break;
                default:
                    category = "Music";
                    break;
            }
            return category;
        }

        void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }


        /// <summary>
        /// Adds the bytes reported for each chunk to copySize. It reports the ratio of copySize to
        /// totalSize, the total that ExportToPC summed before the loop.
        /// </summary>
        void exportManager_CompressProgressEvent(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double progress = copySize / totalSize;
            OnTransferProgressEvent(progress);
        }
        #endregion

        #region 导出itunes到手机
        /// <summary>
        /// Without a main view model or its tab control, the no-Android-device warning is shown.
        /// With two or more Android devices, a picker tab is added per device and the transfer
        /// waits for MenuTabControlVM_SelectionDeviceChangedEvent. With exactly one, the picker is
        /// discarded, that device is selected and iTunesToAndroid runs at once on the checked rows.
        /// </summary>
        public override void ImportToDevice()
        {
            HomeMainViewModel parentVM = ProgramCaches.getInstence().MainWindowVM;
            List<DeviceDataViewModel> androidDeviceVMList = null;
            if (parentVM == null || parentVM.MenuTabControlVM == null)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_iosToAndroid_noAndroidTips"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            androidDeviceVMList = parentVM.MenuTabControlVM.GetALLAndroidDeviceDataVM();
            if (androidDeviceVMList != null && androidDeviceVMList.Count > 0)
            {
                if (androidDeviceVMList.Count > 1)
                {
                    foreach (var androidDeviceVM in androidDeviceVMList)
                    {
                        CreateDeviceMenuTab(androidDeviceVM._arDevice);
                    }
                }
                else
                {
                    MenuTabControlVM = null;
                    selectAndroidDevice = androidDeviceVMList.First();
                    iTunesToAndroid();
                }
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_iosToAndroid_noAndroidTips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// Collects the Locations of checked rows whose path is non-empty and exists on disk; other
        /// rows are dropped without notice. For unregistered copies the list is cut to FreeItems.
        /// Example: 12 existing paths with FreeItems 5 call RemoveRange(5, 7), keeping the first 5.
        /// </summary>
        private List<string> GetSelectItem()
        {
            List<string> selectItem = new List<string>();
            var selectItems = this.ItunesTrackItems.Where(t => t.IsSelected);
            if (selectItems != null && selectItems.Count() > 0)
            {
                foreach (iTunesLibraryTrackItemViewModel itemVM in selectItems)
                {
                    if (!string.IsNullOrEmpty(itemVM.Location) && System.IO.File.Exists(itemVM.Location))
                    {
                        selectItem.Add(itemVM.Location);
                    }
                }
            }

            #region 免费版的数量限制
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int freeCount = ProgramValidTools.getInstance().FreeItems;

                if (selectItem.Count > freeCount)
                {
                    selectItem.RemoveRange(freeCount, selectItem.Count - freeCount);
                }
            }
            #endregion
            return selectItem;
        }

        /// <summary>
        /// A null fileList means the checked rows are used. A supplied list is sent as is and marks
        /// the run as isAllExport, which later lets the completion handler raise
        /// TransferCompleteEvent.
        /// </summary>
        public void iTunesToAndroid(List<string> fileList = null)
        {
            if (this.selectAndroidDevice == null)
            {
                return;
            }

            isAllExport = false;
            List<string> selectItem;
            if (fileList == null)
            {
                selectItem = this.GetSelectItem();
            }
            else
            {
                isAllExport = true;
                selectItem = fileList; 
            }
            #region 免费版验证
            bool isOpen = true;

            // For an unregistered copy with no free days or no free items left, isOpen becomes
            // false. The empty-selection warning below is then skipped, and the code goes on to
            // open the transfer control.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                if (ProgramValidTools.getInstance().FreeDays == 0 || ProgramValidTools.getInstance().FreeItems == 0)
                {
                    isOpen = false;
                }
            }
            #endregion

            if (isOpen)
            {
                if (selectItem == null || selectItem.Count == 0)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
            }

            if (_currPlaylist != null)
            {
                string category = SwitchCategoryString(_currPlaylist.StyleResourceKey);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Itunes, EventAction.ItunesExport, DetailOp.ItunesExportToAndroid, category, selectItem.Count);
            }

            // GetFilesList groups the paths by category for the import view model. A supplied list
            // is shown in a TransferingControl with default device types. Checked rows use an
            // AndroidTransferExportControl built from menuItemModel.
            AndroidImportViewModel transferVM = new AndroidImportViewModel(GetFilesList(selectItem), this.selectAndroidDevice._arDevice);
            transferVM.ImportCompletedEvent += ImportViewModel_ImportCompletedEvent;
            transferVM.CloseExportViewEvent += ImportViewModel_CloseExportViewEvent;
            UserControl exportUserControl;
            if (fileList != null)
            {
                exportUserControl = new TransferingControl(default(DeviceTypeEnum), default(DeviceTypeEnum));
                exportUserControl.DataContext = transferVM;
            }
            else
            {
                exportUserControl = new AndroidTransferExportControl(this.menuItemModel);
                exportUserControl.DataContext = transferVM;
            }
            MainWindow win = ProgramCaches.getInstence().MainWindowObject;
            if (win != null)
            {
                if (win.DataContext is HomeMainViewModel)
                {
                    var buttonVM = win.DataContext as HomeMainViewModel;
                    if (buttonVM != null)
                    {
                        buttonVM.LanguageMenuEnabled = false;
                    }
                }
                win.OpenTransferControlView(exportUserControl, false);
            }
        }

        /// <summary>
        /// Reports the success analytics event whenever a current entry exists.
        /// TransferCompleteEvent is raised only for runs started with an explicit file list.
        /// </summary>
        private void ImportViewModel_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (_currPlaylist != null)
            {
                string category = SwitchCategoryString(_currPlaylist.StyleResourceKey);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Itunes, EventAction.ItunesSucCount, DetailOp.ItunesExportToAndroid, category, successCount);
            }
            if (this.isAllExport)
            {
                if (this.TransferCompleteEvent != null)
                {
                    this.TransferCompleteEvent(successCount, totalCount);
                }
            }
        }

        /// <summary>
        /// Closes the transfer control in the main window. Both handlers stay attached to the
        /// import view model that raised this.
        /// </summary>
        private void ImportViewModel_CloseExportViewEvent()
        {
            MainWindow win = ProgramCaches.getInstence().MainWindowObject;
            if (win != null)
            {
                win.CloseTransferControlView(false, false);
            }
        }

        /// <summary>
        /// Assigns each path a category and keeps one ImportAndroidTempData per category. When a
        /// path has no extension and the file exists, MediaInfo's general Format field, lowercased
        /// and trimmed, is used as the extension. Example: a.mp3, b.mp4 and c.m4a give a Music
        /// entry holding a and c, and a Movies entry holding b.
        /// </summary>
        private List<ImportAndroidTempData> GetFilesList(List<string> selectFiles)
        {
            List<ImportAndroidTempData> importList = new List<ImportAndroidTempData>();
            if (selectFiles != null && selectFiles.Count > 0)
            {
                ToolsHelper.MediaInfo.MediaTypeDll mediaInfo = new ToolsHelper.MediaInfo.MediaTypeDll();
                ImportAndroidTempData importAndroid = null;
                foreach (string path in selectFiles)
                {
                    string extension = Tools.TryGetExtension(path);
                    if (string.IsNullOrEmpty(extension) && File.Exists(path))
                    {
                        mediaInfo.Open(path);
                        string mediaFormat = mediaInfo.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Format");
                        if (!string.IsNullOrEmpty(mediaFormat))
                        {
                            extension = mediaFormat.ToLower().Trim();
                        }
                    }

                    ContentEnum contentEnum = CheckImportFileType(extension);
                    importAndroid = new ImportAndroidTempData();
                    // Photo, Application and Contact results leave ItemCategory as the new object
                    // has it, so all such paths end up grouped in one entry.
                    switch (contentEnum)
                    {
                        case ContentEnum.Video:
                            {
                                importAndroid.ItemCategory = MenuItemCategory.Movies;
                                break;
                            }
                        case ContentEnum.Music:
                            {
                                importAndroid.ItemCategory = MenuItemCategory.Music;
                                break;
                            }
                        case ContentEnum.Book:
                            {
                                importAndroid.ItemCategory = MenuItemCategory.iBooks;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                    ImportAndroidTempData tempVM = importList.FirstOrDefault(p => p.ItemCategory == importAndroid.ItemCategory);

                    // A new entry is kept only when no entry of its category exists yet. Otherwise
                    // the path is appended to that earlier entry and the new object is discarded.
                    if (tempVM == null)
                    {
                        importAndroid.ImportDatas.Add(path);
                        importList.Add(importAndroid);
                    }
                    else
                    {
                        tempVM.ImportDatas.Add(path);
                    }
                }
                // One MediaInfo instance serves every probe in the loop and is closed once
                // afterwards.
                if (mediaInfo != null)
                {
                    mediaInfo.Close();
                }
            }
            return importList;
        }

        /// <summary>
        /// Lowercases the extension and removes every dot before matching, so ".MP4" becomes "mp4"
        /// and maps to Video. An empty extension maps to Music, and so does any unlisted one such
        /// as mp3, as well as m4a, m4b and m4r explicitly.
        /// </summary>
        private ContentEnum CheckImportFileType(string extension)
        {
            ContentEnum importctEnum = ContentEnum.Music;
            string lowerExtension = "";
            if (!string.IsNullOrEmpty(extension))
            {
                lowerExtension = extension.ToLower();
                lowerExtension = lowerExtension.Replace(".", "");
                switch (lowerExtension)
                {
                    case "pdf":
                    case "epub":
                        importctEnum = ContentEnum.Book;
                        break;
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        importctEnum = ContentEnum.Photo;
                        break;
                    case "apk":
                        importctEnum = ContentEnum.Application;
                        break;
                    case "mp4":
                    case "m4v":
                    case "mov":
                    case "mkv":
                    case "flv":
                    case "avi":
                    case "wmv":
                        importctEnum = ContentEnum.Video;
                        break;
                    case "m4a":
                    case "m4b":
                    case "m4r":
                        importctEnum = ContentEnum.Music;
                        break;
                    case "vcf":
                        importctEnum = ContentEnum.Contact;
                        break;
                    default:
                        importctEnum = ContentEnum.Music;
                        break;
                }
            }

            return importctEnum;
        }
        #endregion



        #region 导出itunes到Ios
        /// <summary>
        /// Takes the checked rows for an iOS target and resolves the target category from
        /// Distinguishedkind. Only files that exist locally and are not yet on the device are sent.
        /// With nothing checked, the message depends on IsHasData: the category-specific text when
        /// the list is empty, the generic selection tip otherwise.
        /// </summary>
        public void ImportFilesToDevice(SyncLibrary.IPod toiPod)
        {
            if (toiPod != null)
            {
                MenuItemCategory toDevicemenuItemCategory = GetToDeviceMenuCategory();
                LogMessager.WriteInfo(string.Format("--------------iTunesLibraryViewModel Export selected {0} to {1}", _currPlaylist != null ? _currPlaylist.Name : "", toiPod != null ? toiPod.DeviceInfo.DeviceName : "-------------------------"));

                List<ImportAppleFileModel> exportFilesList = null;
                List<ImportAppleFileModel> selectFiles = GetSelectedTrackFiles(toiPod);
                //判断是否合法
                if (selectFiles == null || selectFiles.Count() == 0)
                {
                    if (IsHasData == Visibility.Visible)
                    {
                        ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_transfer"), GetToDeviceMenuCategory()), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    return;
                }
                else
                {
                    // When every checked file is absent locally or already on the device, nothing
                    // is transferred. One alert is shown for each reason present, so both can
                    // appear in turn.
                    exportFilesList = selectFiles.FindAll(f => f.IsLocalExist && !f.IsAlreadyExist);
                    if (exportFilesList == null || exportFilesList.Count == 0)
                    {
                        List<ImportAppleFileModel> notExistFiles = selectFiles.FindAll(f => !f.IsLocalExist);
                        List<ImportAppleFileModel> alreadyExistFiles = selectFiles.FindAll(f => f.IsAlreadyExist);
                        if (notExistFiles != null && notExistFiles.Count() > 0)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_NotExistDisk_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        if (alreadyExistFiles != null && alreadyExistFiles.Count() > 0)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Exist_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        return;
                    }
                    else
                    {
                        ProgramCaches parentVM = ProgramCaches.getInstence();
                        // An AirSync in progress blocks the transfer. Otherwise OpenRegisterWindow
                        // with TimingEnum.PrepareT decides, and a false result ends without
                        // opening any view.
                        if (parentVM.IsAirSyncing)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("AirsyncTips"), ButtonType.Ok, false, "", ImageType.Alert);
                            return;
                        }
                        else
                        {
                            //使用TimingEnum.PrepareT，表示此时还在准备数据，尚未开始真正的传输
                            if (ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT))
                            {
                                // The import view model goes into the inherited transferVM field
                                // so its close and completion handlers can unsubscribe from it
                                // later. importWay marks the source as iTunes.
                                transferVM = new ImportViewModel(exportFilesList, toDevicemenuItemCategory, toiPod);
                                transferVM.importWay = ImportWay.FromiTunes;
                                transferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
                                transferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;

                                TransferExportControl exportUserControl = new TransferExportControl();
                                exportUserControl.DataContext = transferVM;
                                MainWindow win = parentVM.MainWindowObject;
                                if (win != null)
                                {
                                    win.OpenTransferControlView(exportUserControl, false);
                                }
                            }



                        }
                    }
                }
                LogMessager.WriteInfo(string.Format("--------------iTunesLibraryViewModel Export to {0} Completed!", toiPod != null ? toiPod.DeviceInfo.DeviceName : ""));
                // exportFilesList is a separate list built by FindAll, so clearing the selection
                // list here leaves the opened import untouched.
                selectFiles.Clear();
                selectFiles = null;
            }
        }

        /// <summary>
        /// Creates the picker view model on first use and subscribes the selection handler once, at
        /// that point. A tab is added only when no existing tab has the same serial number. For an
        /// existing tab, its IsSelected is set to false instead.
        /// </summary>
        private void CreateDeviceMenuTab(ARDeviceInfo androidDevice)
        {
            if (this.MenuTabControlVM == null)
            {
                this.MenuTabControlVM = new MenuTabControlViewModel(false);
                MenuTabControlVM.SelectionDeviceChangedEvent += MenuTabControlVM_SelectionDeviceChangedEvent;
            }

            string serialNumber = androidDevice.SerialNumber;
            DeviceDataViewModel newDeviceMenuTabItem = new DeviceDataViewModel(androidDevice);
            newDeviceMenuTabItem.DeviceIdentity = serialNumber;
            if (newDeviceMenuTabItem._arDevice != null)
            {
                newDeviceMenuTabItem.DeviceName = newDeviceMenuTabItem._arDevice.DeviceName;
            }
            DeviceDataViewModel alreadyDeviceMenuTab = MenuTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == serialNumber);

            if (alreadyDeviceMenuTab == null)
            {
                MenuTabControlVM.AddDetailDeviceToMenuContent(newDeviceMenuTabItem);
            }
            else
            {
                alreadyDeviceMenuTab.IsSelected = false;
            }
        }

        /// <summary>
        /// Closes the popup menu first. A non-null selection is then recorded as the target and the
        /// transfer starts with the checked rows; a null selection only closes the menu.
        /// </summary>
        private void MenuTabControlVM_SelectionDeviceChangedEvent(DeviceDataViewModel deviceDataVM)
        {
            CloseMenu();
            if (deviceDataVM != null)
            {
                selectAndroidDevice = deviceDataVM;
                iTunesToAndroid();
            }
        }

        public void CloseMenu()
        {
            // Closes the popup on the cached library control when one exists; with no cached
            // control this does nothing.
            iTunesLibraryControl win = ProgramCaches.getInstence().ITunesLibObject;
            if (win != null)
            {
                win.ClosePopupOperateMenu();
            }
        }

        /// <summary>
        /// Unsubscribes, closes the transfer control and drops the reference. The completion
        /// handler detaches itself separately in transferVM_ImportCompletedEvent.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            transferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;

            MainWindow win = ProgramCaches.getInstence().MainWindowObject;
            if (win != null)
            {
                win.CloseTransferControlView(false, false);
            }
            transferVM = null;
        }

        /// <summary>
        /// Detaches itself and clears drag-and-drop import state. DropFilePathes is cleared only
        /// when the import came from a drop, and IsDropImport is reset either way.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            transferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;

            if (this.IsDropImport)
            {
                this.DropFilePathes = null;
            }
            this.IsDropImport = false;
        }
        #endregion

        #endregion

        #region 公共方法

        /// <summary>
        /// Returns the number of checked rows and, as a side effect, stores the selection query in
        /// _selectiTunesTracks for ExportToPC. That is a deferred LINQ query, not a copy, so each
        /// later Count() or enumeration follows the current IsSelected flags. With no rows, the
        /// stored query is left as it was and 0 is returned.
        /// </summary>
        public override int GetSelectCount()
        {
            if (this.ItunesTrackItems == null || this.ItunesTrackItems.Count == 0)
            {
                return 0;
            }
            _selectiTunesTracks = this.ItunesTrackItems.Where(t => t.IsSelected);
            if (_selectiTunesTracks != null && _selectiTunesTracks.Count() > 0)
            {
                return _selectiTunesTracks.Count();
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Maps the remembered Distinguishedkind to a device category. 4 or 200 give Music; 2, 3 or
        /// 205 give MusicVideos; 10 gives Podcasts; 5 gives iBooks; 6 gives RingTones; 18 gives
        /// Apps; 17 gives VoiceMemos; -2 gives Playlists. Anything else, including the All entry's
        /// -1 and kind 48, gives AllMedia.
        /// </summary>
        public MenuItemCategory GetToDeviceMenuCategory()
        {
            MenuItemCategory itemCategory = MenuItemCategory.AllMedia;
            if (Distinguishedkind == 200 || Distinguishedkind == 4)
            {
                itemCategory = MenuItemCategory.Music;
            }
            else if (Distinguishedkind == 205 || Distinguishedkind == 2 || Distinguishedkind == 3)
            {
                itemCategory = MenuItemCategory.MusicVideos;
            }
            else if (Distinguishedkind == 10)
            {
                itemCategory = MenuItemCategory.Podcasts;
            }
            else if (Distinguishedkind == 5)
            {
                itemCategory = MenuItemCategory.iBooks;
            }
            else if (Distinguishedkind == 6)
            {
                itemCategory = MenuItemCategory.RingTones;
            }
            else if (Distinguishedkind == 18)
            {
                itemCategory = MenuItemCategory.Apps;
            }
            else if (Distinguishedkind == 17)
            {
                itemCategory = MenuItemCategory.VoiceMemos;
            }
            else if (Distinguishedkind == -2)
            {
                itemCategory = MenuItemCategory.Playlists;
            }
            return itemCategory;
        }


        /// <summary>
        /// Builds one ImportAppleFileModel per checked row, carrying path, play count, rating and
        /// last-played value. A file counts as already on the device when some device track has the
        /// same Title and Album. That check runs only for files present on disk, and a null or
        /// empty device track list marks nothing as existing.
        /// </summary>
        private List<ImportAppleFileModel> GetSelectedTrackFiles(SyncLibrary.IPod toiPod)
        {
            List<ImportAppleFileModel> exportFileList = new List<ImportAppleFileModel>();
            var selectTrackItems = this.ItunesTrackItems.Where(t => t.IsSelected);
            if (selectTrackItems != null && selectTrackItems.Count() > 0)
            {
                List<SyncLibrary.Parsers.iTunesDB.Track> allTracks = null;
                if (toiPod != null && toiPod.Tracks != null)
                {
                    allTracks = toiPod.Tracks.BindingList != null ? toiPod.Tracks.BindingList.ToList() : new List<SyncLibrary.Parsers.iTunesDB.Track>();
                }
                foreach (var item in selectTrackItems)
                {
                    ImportAppleFileModel tempFile = new ImportAppleFileModel();
                    tempFile.FilePath = item.Location;
                    tempFile.PlayCount = item.Playcount;
                    tempFile.Rating = item.Rating;
                    tempFile.LastPlayedInt = (uint)item.Lastplaydate;
                    if (File.Exists(item.Location))
                    {
                        //与已导入目标iPod媒体库里的曲目比较
                        if (allTracks != null && allTracks.Count > 0 && allTracks.Find(a => a.Title == item.Name && a.Album == item.Album) != null)
                        {
                            tempFile.IsAlreadyExist = true;
                        }
                        tempFile.IsLocalExist = true;
                    }
                    else
                    {
                        tempFile.IsLocalExist = false;
                    }

                    exportFileList.Add(tempFile);
                }
            }
            return exportFileList;
        }
        #endregion


        #region 右侧搜索
        /// <summary>
        /// CachesLibraryTrack being null means no search is active. The first call snapshots the
        /// full row list, and later calls filter from that snapshot rather than from the rows
        /// shown, so both narrowing and widening the text work. Matching is a case-insensitive
        /// substring test on Name, and rows with a null Name never match. Switching entries nulls
        /// the snapshot, so a new entry starts fresh.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (CachesLibraryTrack == null)
            {
                CachesLibraryTrack = ItunesTrackItems.ToList();
            }
            if (Application.Current == null)
            {
                return false;
            }
            // Empty text restores the snapshot and then discards it. IsSearchSelected carries each
            // row's checkbox across the clear and refill, so selections made while filtered
            // survive.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesLibraryTrack != null && CachesLibraryTrack.Count() > 0)
                {
                    foreach (iTunesLibraryTrackItemViewModel item in CachesLibraryTrack)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ItunesTrackItems.Clear();
                    foreach (iTunesLibraryTrackItemViewModel item in CachesLibraryTrack)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        ItunesTrackItems.Add(item);
                    }
                    CachesLibraryTrack.Clear();
                    CachesLibraryTrack = null;
                }));
                return true;
            }
            else
            {
                // When nothing matches, the shown rows are left as they are and the return value
                // reflects them. Example: searching "love" over 50 rows shows the 3 whose names
                // contain Love or LOVE, and returns true.
                List<iTunesLibraryTrackItemViewModel> contactVMList = CachesLibraryTrack.FindAll(b => b.Name != null && b.Name.ToLower().Contains(searchContent.ToLower()));
                if (contactVMList != null && contactVMList.Count > 0)
                {
                    foreach (iTunesLibraryTrackItemViewModel item in contactVMList)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ItunesTrackItems.Clear();
                            foreach (iTunesLibraryTrackItemViewModel item in contactVMList)
                            {
                                item.IsSelected = item.IsSearchSelected;
                                ItunesTrackItems.Add(item);
                            }

                        }));
                    }
                }
                if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 移动到IOS


        public override void MoveToIOSDevice(bool isAll)
        {

        }
        #endregion
        #endregion
    }
}
