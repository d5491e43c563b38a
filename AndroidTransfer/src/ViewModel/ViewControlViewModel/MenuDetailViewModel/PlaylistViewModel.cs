/*
 * Manages the playlists of one connected device for a WPF detail view. It reads the device
 * playlists from PlaylistRepository into PlayListCollections: the master playlist first, then
 * smart playlists, then user playlists. It loads the tracks of the chosen playlist on a worker
 * thread, and a shared version counter stops loads that a newer load or a clear has replaced.
 * Creating, renaming and deleting playlists goes through PlaylistManager behind modal windows, and
 * each completion handler closes its window and calls Refresh. Exports to iTunes or a PC report
 * progress by adding up file-copy callbacks against the inherited totalSize, which must be
 * computed before the copy loop starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AndroidTransfer.Export;
using AndroidTransfer.Export.Playlist;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.MediaRepository;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using SyncLibrary.CommonEnum;
using SyncLibrary.CPod;
using SyncLibrary.Databinding;
using SyncLibrary.IPodDevice.FileSystems;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Members used here but not declared, such as IsDataLoading, IsHasData, totalCount, totalSize,
    /// copySize, successCount, IsSkip and transferVM, come from DetailManagerBase. Refresh and
    /// Delete are the entry points that IRefreshAndDel asks for.
    /// </summary>
    public class PlaylistViewModel : DetailManagerBase,IRefreshAndDel
    {
        /// <summary>
        /// Builds the whole playlist list synchronously during construction. The loading methods
        /// send each collection change through Application.Current.Dispatcher, so the constructor
        /// can run on the UI thread or on a worker thread.
        /// </summary>
        public PlaylistViewModel(MenuItemModel menuItem)
        {
            _isGridViewVisiable = Visibility.Visible;
            _isTileViewVisiable = Visibility.Visible;

            menuItemModel = menuItem;
            ItemName = menuItem.MenuItemName;
            // Looks up the device by the menu item's serial number. When no device matches, _ipod
            // stays null, and InitDevicePlaylistData and Refresh then return without loading
            // anything.
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            CreateNoDataControl(null);

            InitDevicePlaylistData();

            if (CachesPlaylist != null)
            {
                // CachesPlaylist is only set by SearchData and is reset to null by
                // CleanCollectionData, so this count is taken only when a search snapshot exists
                // at this point.
                menuItemModel.CountNumber = CachesPlaylist.Count;
            }

            if (Application.Current != null)
            {
                // The default cover comes from a resource URI and is created through the
                // dispatcher, so the bitmap belongs to the UI thread that later shows it in
                // PlaylistTracks.
                Application.Current.Dispatcher.Invoke(() => { DefaultArtworkImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MediaAlbumShow"))); });
            }

            // Registers on a singleton notifier, so a theme change swaps the placeholder cover for
            // this instance as well.
            RadioNotification.getInstence().SwitchThemeEvent += PlaylistViewModel_SwitchThemeEvent;
        }

        /// <summary>
        /// Rebuilds the placeholder from the current theme's resource and puts it only on tracks
        /// still flagged isDefaultImage. Tracks whose real artwork GetMediaItemArtWork has already
        /// set keep that artwork.
        /// </summary>
        void PlaylistViewModel_SwitchThemeEvent()
        {
            DefaultArtworkImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MediaAlbumShow")));
            //修改已加载的图片
            if (PlaylistTracks != null && PlaylistTracks.Count > 0)
            {
                foreach (TrackModel trackItem in PlaylistTracks)
                {
                    if (trackItem.isDefaultImage)
                    {
                        trackItem.ArtworkImg = DefaultArtworkImage;
                    }
                }
            }
        }

        #region member

        /// <summary>
        /// Id of the playlist that the next add-tracks or rename call targets. SwitchPlaylist,
        /// AddTrackToPlaylistCommondMethod and UpdatePlaylistAlbumCommandMethod each overwrite it.
        /// </summary>
        private long _currPlID; //歌单ID
        private Playlist _currentPlaylist; //歌单
        /// <summary>
        /// Shared placeholder cover. Each new TrackModel starts with it before any artwork is
        /// extracted.
        /// </summary>
        public BitmapImage DefaultArtworkImage;
        /// <summary>
        /// Playlist list owned by PlaylistRepository. Every call to InitDevicePlaylistData replaces
        /// the reference.
        /// </summary>
        private DataBoundList<Playlist> _playlistData; //歌单源数据
        /// <summary>
        /// Lazy LINQ query over PlaylistTracks that GetSelectCount creates. It is evaluated again
        /// each time it is enumerated, so it reflects the IsSelected flags at that moment. Exports
        /// set it back to null.
        /// </summary>
        private IEnumerable<TrackModel> _selectTrackList; //被选中的歌曲列表
        /// <summary>
        /// Full track list of the current playlist, captured on the first search and put back when
        /// the search text is cleared. Null means no search is active.
        /// </summary>
        private List<TrackModel> CachesPlaylist; //缓冲歌曲列表
        /// <summary>
        /// Playlist whose tracks the loader thread is filling. Its TracksCount is set to the
        /// filtered track count when a load completes.
        /// </summary>
        private PlaylistCollection _selectedPlayList = null;//被选中的歌单
        /// <summary>
        /// Node type derived from the menu category. Delete passes it to
        /// DeleteDataManager.DeleteMedia.
        /// </summary>
        private Nodes _nodeEnum = Nodes.Music; //节点类型
        private bool _isFromMenuToDevice; //来自于菜单直接到设备的导入
        private Visibility _damageImgVisibility = Visibility.Collapsed; //损坏图片视图显示状态
        private Visibility _isGridViewVisiable;
        private Visibility _isTileViewVisiable;
        private PlaylistCollection _currentSelectedPlaylist;
        private ObservableCollection<PlaylistCollection> _playListCollections = new ObservableCollection<PlaylistCollection>(); //歌单对象
        private ObservableCollection<TrackModel> _playlistTracks = new ObservableCollection<TrackModel>();//歌单下的歌曲列表
        /// <summary>
        /// Ids collected by GetDeletePlaylistAlbumId just before the confirm dialog opens. The
        /// delete completion handler clears them.
        /// </summary>
        private List<long> DelPlaylist = new List<long>(); //删除的歌单ID列表
        /// <summary>
        /// Device Track objects behind the selected rows, rebuilt by GetSelectTracks for each
        /// Delete call.
        /// </summary>
        private List<Track> deleteTrackList = new List<Track>();
        /// <summary>
        /// Lazy query of the selected tracks. It is only turned into a list on the add thread,
        /// after the wait window has loaded.
        /// </summary>
        private IEnumerable<TrackModel> _addTracks; //要添加到播放列表的歌曲
        /// <summary>
        /// The dialogs and the manager are fields because the method that opens a window and the
        /// event handler that later closes it both need them.
        /// </summary>
        private AddTextWindow addPlWindow;
        private DeletingWaitWindow deleteWindow;
        private PlaylistManager playlistManager;
        /// <summary>
        /// Version counter for track loading. Each load captures the value after an increment, and
        /// CleanCollectionData also increments it. A loader thread whose captured value no longer
        /// matches stops adding rows. Example: a load captures 5, the user picks another playlist
        /// and the counter becomes 6, so the first thread exits at its next check.
        /// </summary>
        private volatile int _loadPlaylistVersion; //歌曲加载批次
        #endregion

        #region 属性

        /// <summary>
        /// 是否为菜单到设备的导入
        /// </summary>
        public bool IsFromMenuToDevice
        {
            get { return _isFromMenuToDevice; }
            set { _isFromMenuToDevice = value; }
        }

        /// <summary>
        /// 媒体视图损坏图片控件显示状态
        /// </summary>
        public Visibility DamageImgVisibility
        {
            get { return _damageImgVisibility; }
            set
            {
                _damageImgVisibility = value;
                OnPropertyChanged("DamageImgVisibility");
            }
        }

        /// <summary>
        /// SwitchMediaViewToGrieViewMethod and SwitchMediaViewToTileViewMethod keep exactly one of
        /// the two views visible. The constructor starts with both visible.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }
        /// <summary>
        /// 当前选中的播放列表
        /// </summary>
        public PlaylistCollection CurrentSelectedPlaylist
        {
            get { return _currentSelectedPlaylist; }
            set
            {
                _currentSelectedPlaylist = value;
                OnPropertyChanged("CurrentSelectedPlaylist");
            }
        }
        #endregion

        #region 视图功能部分

        /// <summary>
        /// 添加播放列表命令
        /// </summary>
        private ICommand _addPlaylistAlbumCommand;

        /// <summary>
        /// Each read builds a new RelayCommand that calls AddPlaylistAlbumCommandMethod. The setter
        /// writes _addPlaylistAlbumCommand and raises PropertyChanged, but reads never use that
        /// field.
        /// </summary>
        public ICommand AddPlaylistAlbumCommand
        {
            get
            {
                return new RelayCommand(c =>
                {
                    AddPlaylistAlbumCommandMethod();
                });
            }
            set
            {
                _addPlaylistAlbumCommand = value;
                OnPropertyChanged("AddPlaylistAlbumCommand");
            }
        }

        /// <summary>
        /// 删除播放列表命令
        /// </summary>
        private ICommand _deletePlaylistAlbumCommand;

        /// <summary>
        /// Works like AddPlaylistAlbumCommand: each read returns a new RelayCommand that calls
        /// DelPlaylistCommandMethod, and the stored field is not read back.
        /// </summary>
        public ICommand DeletePlaylistAlbumCommand
        {
            get
            {
                return new RelayCommand(c =>
                {
                    DelPlaylistCommandMethod();
                });
            }
            set
            {
                _deletePlaylistAlbumCommand = value;
                OnPropertyChanged("DeletePlaylistAlbumCommand");
            }
        }
        /// <summary>
        /// 播放列表集合源
        /// </summary>
        public ObservableCollection<PlaylistCollection> PlayListCollections
        {
            get { return _playListCollections; }
            set
            {
                _playListCollections = value;
                OnPropertyChanged("PlayListCollections");
            }
        }

        /// <summary>
        /// 歌单下的歌曲source
        /// </summary>
        public ObservableCollection<TrackModel> PlaylistTracks
        {
            get { return _playlistTracks; }
            set
            {
                _playlistTracks = value;
                OnPropertyChanged("PlaylistTracks");
            }
        }

        #endregion

        #region method

        /// <summary>
        /// 初始化设备播放列表数据
        /// </summary>
        private void InitDevicePlaylistData()
        {
            // Without a device there is nothing to read. The collections keep whatever they held
            // before.
            if (_ipod == null)
            {
                return;
            }
            // Order matters: the repository is initialised for this device before PlaylistData is
            // read, and the view collections are rebuilt before LoadComplete signals the end of
            // loading. This method runs on whichever thread calls it: the constructor, the Refresh
            // thread or the import completion handler.
            _nodeEnum = AndroidTransfer.Utilities.ToolsHelperView.ConvertNodesEnumByName(menuItemModel.ItemCategory);
            UpdateLoadDataProgress();
            PlaylistRepository playListRepository = PlaylistRepository.CreateInstence();
            playListRepository.InitPlaylistRepository(_ipod);
            _playlistData = playListRepository.PlaylistData;
            LoadInitPlaylistData();
            LoadComplete();
        }

        /// <summary>
        /// 加载初始显示播放列表及歌曲数据
        /// </summary>
        private void LoadInitPlaylistData()
        {
            //初始化视图数据
            CleanCollectionData();
            // The master playlist is marked selected only when LoadPlaylistCollections reports
            // that playlists were loaded. If the list has no master, nothing is selected.
            if (LoadPlaylistCollections())
            {
                //选中主播放列表
                IEnumerable<PlaylistCollection> query = from PlaylistCollection p in PlayListCollections where p.IsMaster == true select p;
                if (query != null && query.Count() > 0)
                {
                    PlaylistCollection masterP = query.First();
                    masterP.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// 清理集合数据
        /// </summary>
        private void CleanCollectionData()
        {
            // Outside a running WPF application nothing is cleared, and the track-load version is
            // not advanced either.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
           {
               // Incrementing the version first makes any running track loader drop its remaining
               // rows, so none of them land in the list after it is cleared.
               _loadPlaylistVersion++;
               CachesPlaylist = null;
               if (PlayListCollections != null)
               {
                   PlayListCollections.Clear();
               }
               if (PlaylistTracks != null)
               {
                   PlaylistTracks.Clear();
               }
           }));
        }

        /// <summary>
        /// 获取播放列表数据并过滤回放列表
        /// </summary>
        private bool LoadPlaylistCollections()
        {
            // The indicator is hidden again on both return paths that reach the end of the method.
            // The early return taken when the application is gone skips that step.
            IsDataLoading = Visibility.Visible;
            if (_playlistData != null && _playlistData.Count > 0)
            {
                // The master playlist is added first so that it heads the list. It is not checked
                // against the podcast, audiobook, iTunes U or voice-memo flags the way the other
                // playlists are.
                Playlist masterPlaylist = _playlistData.Find(p => p.IsMaster == true);//获取主列表
                if (masterPlaylist != null)
                {
                    //加载播放列表
                    if (Application.Current == null)
                    {
                        return false;
                    }
                    // PlayListCollections is bound to the view, so each item is built and added
                    // through the dispatcher instead of on the calling thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        PlaylistCollection playItem = new PlaylistCollection(masterPlaylist);
                        // The file-name-safe version of the name is used later as the folder name
                        // when playlists are exported to a PC.
                        playItem.AvailablePlaylistName = ToolsHelper.Tool.Tools.CorrectFileName(playItem.PlaylistName);
                        CreatePlayListIcon(playItem);
                        playItem.TracksCount = playItem.PlaylistItem.TrackCount;
                        PlayListCollections.Add(playItem);
                    });
                }
                // Smart playlists come next, then the user playlists. Within both groups,
                // playlists flagged as podcast, audiobook, iTunes U or voice memo are left out of
                // the view.
                List<Playlist> smart = _playlistData.FindAll(p => p.IsSmartPlaylist == true); //获取智能列表
                if (smart != null && smart.Count > 0)
                {
                    foreach (Playlist playItem in smart)
                    {
                        if (playItem.IsPodcastPlaylist || playItem.IsAudiobookPlaylist || playItem.IsiTunesUPlaylist || playItem.IsVoiceMemoPlaylist)
                        {
                            continue;
                        }
                        if (String.IsNullOrEmpty(playItem.Name))
                        {
                            // An empty name is replaced with a localized default on the
                            // repository's Playlist object itself, not only on its view wrapper.
                            playItem.Name = LanguageResManager.GetResourceValue("Playlist_id_18");
                        }
                        if (Application.Current == null)
                        {
                            // If the application shuts down in the middle, the remaining playlists
                            // are not added, but the method still returns true further down.
                            break;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            PlaylistCollection playlistItem = new PlaylistCollection(playItem);
                            playlistItem.AvailablePlaylistName = ToolsHelper.Tool.Tools.CorrectFileName(playlistItem.PlaylistName);
                            CreatePlayListIcon(playlistItem);
                            playlistItem.TracksCount = playlistItem.PlaylistItem.TrackCount;
                            PlayListCollections.Add(playlistItem);
                        });
                    }
                }
                // User playlists are all the others: neither smart nor master. Purchase playlists
                // fall in this group.
                List<Playlist> other = _playlistData.FindAll(p => p.IsSmartPlaylist == false && p.IsMaster == false);  //自定义的播放列表
                if (other != null && other.Count > 0)
                {
                    foreach (Playlist playItem in other)
                    {
                        if (playItem.IsPodcastPlaylist || playItem.IsAudiobookPlaylist||playItem.IsiTunesUPlaylist||playItem.IsVoiceMemoPlaylist)
                        {
                            continue;
                        }
                        if (String.IsNullOrEmpty(playItem.Name))
                        {
                            playItem.Name = LanguageResManager.GetResourceValue("Playlist_id_18");
                        }
                        if (Application.Current == null)
                        {
                            break;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                       {

                           PlaylistCollection playlistItem = new PlaylistCollection(playItem);
                           playlistItem.AvailablePlaylistName = ToolsHelper.Tool.Tools.CorrectFileName(playlistItem.PlaylistName);
                           CreatePlayListIcon(playlistItem);
                           playlistItem.TracksCount = playlistItem.PlaylistItem.TrackCount;
                           PlayListCollections.Add(playlistItem);
                       });
                    }
                }
                IsDataLoading = Visibility.Collapsed;
                // Updates the overall track count from the playlists just added, before any
                // playlist's tracks are loaded.
                StatisticalData();//统计数据
                return true;
            }
            else
            {
                IsDataLoading = Visibility.Collapsed;
                // With no repository data the menu badge shows 0 and the caller leaves the empty
                // collections as they are.
                menuItemModel.CountNumber = 0;
                return false;
            }
        }

        /// <summary>
        /// 创建播放列表图标
        /// </summary>
        /// <param name="playlistItem"></param>
        private void CreatePlayListIcon(PlaylistCollection playlistItem)
        {
            if (playlistItem == null)
            {
                return;
            }
            // Each branch sets an icon and its hover icon from a pair of resource keys, the hover
            // key ending in 2. The master icon depends on the device type and reads
            // _ipod.DeviceInfo, so this is only reached after InitDevicePlaylistData has confirmed
            // a device. iPhone and Android share the phone icon, iPad has its own, and every other
            // type gets the pod icon.
            if (playlistItem.IsMaster)//是主列表
            {
                if (_ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone || _ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Android)
                {
                    playlistItem.PlaylistIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPhone")));
                    playlistItem.PlaylistIconHover = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPhone2")));
                }
                else if (_ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad)
                {
                    playlistItem.PlaylistIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPad")));
                    playlistItem.PlaylistIconHover = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPad2")));
                }
                else
                {
                    playlistItem.PlaylistIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPod")));
                    playlistItem.PlaylistIconHover = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPod2")));
                }
            }
            else
            {
                // Purchase and smart playlists reuse the pod icon. Only user playlists get the
                // new-playlist icon.
                if (playlistItem.IsPurchases || playlistItem.IsSmartPlaylist)
                {
                    playlistItem.PlaylistIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPod")));
                    playlistItem.PlaylistIconHover = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPlaylistPod2")));
                }
                else
                {
                    playlistItem.PlaylistIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewNewPlaylist")));
                    playlistItem.PlaylistIconHover = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewNewPlaylist2")));
                }
            }
        }
        /// <summary>
        /// 选中播放列表
        /// </summary>
        /// <param name="playList"></param>
        public void SwitchPlaylist(PlaylistCollection playlist)
        {
            // A wrapper without an underlying Playlist is ignored, and the current track list is
            // left unchanged.
            if (playlist == null || playlist.PlaylistItem == null)
            {
                return;
            }
            // PlaylistTracks is cleared directly here, not through the dispatcher, so this method
            // is expected to run on the UI thread.
            if (PlaylistTracks.Count > 0)
            {
                PlaylistTracks.Clear();
            }
            // Dropping the search snapshot keeps a later search from restoring tracks that belong
            // to the playlist that was shown before.
            CachesPlaylist = null;
            _selectedPlayList = playlist;
            playlist.IsSelected = true;
            _currPlID = playlist.PlaylistItem.Id;
            _currentPlaylist = playlist.PlaylistItem;
            LoadPlaylistTrcks(playlist.PlaylistItem);

        }

        /// <summary>
        /// 加载播放列表里面的歌曲
        /// </summary>
        /// <param name="playlistItem"></param>
        private void LoadPlaylistTrcks(Playlist playlistItem)
        {
            // The loader keeps this value for itself. Any later increment, from another
            // SwitchPlaylist or from CleanCollectionData, makes this thread stop at its next
            // check.
            int generation = ++_loadPlaylistVersion;
            Thread loadPlaylistThread = new Thread(() =>
            {
                if (playlistItem.BindingTrackList !=null && playlistItem.BindingTrackList.Count() > 0)
                {
                    // Sorting by number of artwork entries, highest first, puts tracks that have
                    // covers at the front. The 100-cover limit further down therefore goes to
                    // tracks that can actually show one. The query is lazy and is sorted when the
                    // foreach starts.
                    IEnumerable<Track> sortedPlayTracks = from Track t in playlistItem.BindingTrackList orderby t.ArtworkList.Count() descending select t;
                    if (Application.Current == null)
                    {
                        // Without an application there is no dispatcher to add rows through, so
                        // the thread ends before touching counts or statistics.
                        return;
                    }
                    int index = 0;
                    foreach (Track trackItem in sortedPlayTracks)
                    {
                        // Checked before each track so that a replaced load stops quickly, without
                        // extracting artwork it would then throw away.
                        if (generation != _loadPlaylistVersion)
                        {
                            return;
                        }
                        //不处理下列媒体类型
                        if (trackItem.MediaType == MediaType.Podcast || trackItem.MediaType == MediaType.Audiobook
                            || trackItem.MediaType == MediaType.Ringtone || trackItem.MediaType == MediaType.PurchasedMusic
                            || trackItem.MediaType == MediaType.Ringtone || trackItem.MediaType == MediaType.Photo
                            || trackItem.MediaType == MediaType.Voice || trackItem.MediaType == MediaType.Video
                            || trackItem.MediaType == MediaType.Ringtones)
                        {
                            continue;
                        }
                        //不处理影视类
                        bool isEnterIt = false;
                        // Movies are filtered in a separate step after the list above. Both skips
                        // leave the track out of PlaylistTracks and do not advance index.
                        if (trackItem.MediaType == MediaType.Movie)
                        {
                            isEnterIt = true;
                        }
                        if (isEnterIt)
                        {
                            continue;
                        }
                        TrackModel trackModel = new TrackModel(trackItem);
                        trackModel.ArtworkImg = DefaultArtworkImage;
                        // index counts only tracks that passed the filters. Example: in a
                        // 250-track playlist, rows 0 to 99 try artwork extraction on this worker
                        // thread, and rows 100 to 249 keep the placeholder.
                        if (index < 100) //只在加载100条以内条目时提取封面图片，可以防止大量的用户iTunes资料库中条目众多的情况
                        {
                            GetMediaItemArtWork(trackModel);//获取封面数据
                        }
                        if (Application.Current == null)
                        {
                            // Leaving the loop this way reaches the final section, which returns
                            // at its own Application check without updating statistics.
                            break;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            //加载到源中
                            if (generation == _loadPlaylistVersion)
                            {
                                PlaylistTracks.Add(trackModel);
                            }
                        });
                        // Counts only rows that were actually handed to the dispatcher.
                        index++;
                    }
                }
                if (generation != _loadPlaylistVersion)
                {
                    return;
                }
                // The playlist's displayed count becomes the number of rows shown after filtering,
                // which can be smaller than the raw track count of the Playlist.
                _selectedPlayList.TracksCount = PlaylistTracks.Count;
                if (PlaylistTracks != null)
                {
                    // IsHasData controls the empty-data control. Visible means the list is empty.
                    if (PlaylistTracks.Count() == 0)//为0时就显示空数据控件
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Statistics are recomputed on the UI thread after the last row has been
                    // queued.
                    StatisticalData();//统计数据
                });
            });
            loadPlaylistThread.Name = "LoadPlaylistThread";
            loadPlaylistThread.Start();
        }

        /// <summary>
        /// 读取封面数据，并保存封面到Stream
        /// </summary>
        public void GetMediaItemArtWork(TrackModel track)
        {
            // Called from the loader thread. The result is only assigned through the dispatcher,
            // so without an application nothing happens.
            if (Application.Current == null)
            {
                return;
            }
            if (track == null || track.TrackItem == null)
            {
                return;
            }
            // Photo and video items never get a cover from here. Only other media types go through
            // extraction.
            if (track.TrackItem.MediaType != MediaType.Photo && track.TrackItem.MediaType!=MediaType.Video)
            {
                if (_ipod != null)
                {
                    // Devices that pass CheckIos5below use the older route, which produces a
                    // bitmap. All other devices get PNG bytes, read from the purchase artwork for
                    // purchased files and from the album artwork otherwise. In both routes the
                    // value is fetched only while the TrackModel does not already hold it, so a
                    // second call reuses it.
                    if (!AndroidTransfer.Utilities.ToolsHelperView.CheckIos5below(_ipod))
                    {
                        if (track.ArtworkByte == null)
                        {
                            if (track.TrackItem.IsPurchaseFile)
                            {
                                track.TrackItem.GetIOSMediaPurchaseArtwork(_ipod);
                            }
                            else
                            {
                                track.TrackItem.GetIosMediaAlbumArtwork(_ipod, ArtworkFormat.PNG);
                            }
                            track.ArtworkByte = track.TrackItem.ArtworkByteData;
                        }
                    }
                    else
                    {
                        if (track.ArtworkBitmap == null)
                        {
                            track.TrackItem.GetPodMediaAlbumArtwork(ArtworkFormat.PNG);
                            track.ArtworkBitmap = track.TrackItem.ArtworkBitmap;
                        }
                    }
                }
                // Conversion goes ahead when ArtworkByte is non-empty with a non-zero first byte, or
                // when there are no bytes but an ArtworkBitmap. Otherwise the default cover stays.
                if ((track.ArtworkByte == null || track.ArtworkByte.Length == 0) && track.ArtworkBitmap == null
                    || (track.ArtworkByte != null && track.ArtworkByte.Length > 0 && track.ArtworkByte[0] == 0))
                {
                    return;
                }
                // The conversion runs on the calling thread. Only the assignment to the bound
                // ArtworkImg goes through the dispatcher.
                var imgSource = ConvertTrackArtwork(track);
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (imgSource != null)
                    {
                        track.ArtworkImg = imgSource;
                        // Clearing the flag keeps a later theme switch from replacing this real
                        // cover with the placeholder.
                        track.isDefaultImage = false;
                    }
                   
                });
            }
        }

        /// <summary>
        /// 转换媒体封面格式
        /// </summary>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapSource ConvertTrackArtwork(TrackModel trackModel)
        {
            // Bytes take priority. The bitmap is used only when there are no bytes, and null means
            // neither exists.
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length != 0)
            {
                return ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }
            else
            {
                if (trackModel.ArtworkBitmap != null)
                {
                    return ImageHelper.TransForm(trackModel.ArtworkBitmap);
                }
            }
            return null;
        }

        /// <summary>
        /// 切换媒体内容显示视图为平铺视图
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            // Shows the grid view and hides the tile view. SwitchMediaViewToTileViewMethod does
            // the reverse.
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }
        /// <summary>
        ///  切换媒体内容显示视图为网格视图
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        /// <summary>
        /// 统计数据
        /// </summary>
       private void StatisticalData()
        {
            // Counts the tracks of every listed playlist, the master included, using the same
            // media-type filters as the loader. A track that is in several playlists is counted
            // once for each. Example: master with 10 songs and 2 podcasts, plus one user playlist
            // with 3 songs, gives 13.
            int total = 0;
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                foreach (PlaylistCollection playlist in PlayListCollections)
                {
                    foreach (Track trackItem in playlist.PlaylistItem.BindingTrackList)
                    {
                        //不处理下列媒体类型
                        if (trackItem.MediaType == MediaType.Podcast || trackItem.MediaType == MediaType.Audiobook
                            || trackItem.MediaType == MediaType.Ringtone || trackItem.MediaType == MediaType.PurchasedMusic
                            || trackItem.MediaType == MediaType.Ringtone || trackItem.MediaType == MediaType.Photo
                            || trackItem.MediaType == MediaType.Voice || trackItem.MediaType == MediaType.Video
                            || trackItem.MediaType == MediaType.Ringtones)
                        {
                            continue;
                        }
                        //不处理影视类
                        if (trackItem.MediaType == MediaType.Movie)
                        {
                            continue;
                        }
                        total++;
                    }
                }
            }
            // The second argument to StatisticalDatas is always 0 from this view.
            StatisticalDatas(total, 0);
        }

        #endregion

        #region 添加到播放列表

        /// <summary>
        /// 添加媒体到播放列表
        /// </summary>
        /// <param name="playlistID"></param>
        public void AddTrackToPlaylistCommondMethod(long playlistID)
        {
            // An id of 0 is treated as no target playlist, and nothing happens.
            if (playlistID == 0)
            {
                return;
            }
            _currPlID = playlistID;
            // This query is not run yet. It is read when the add thread builds addPList, so it
            // uses the selection as it is at that point.
            _addTracks = from TrackModel p in PlaylistTracks where p.IsSelected == true select p;
            if (_addTracks != null && _addTracks.Count() > 0)
            {
                // The add itself starts from LoadSucessEvent, once this modal wait window has
                // loaded. ShowDialog blocks here until the completion handler closes the window.
                deleteWindow = new DeletingWaitWindow(LanguageResManager.GetResourceValue("Playlist_id_9"));
                deleteWindow.LoadSucessEvent += AddTrackToPlaylist_LoadSucessEvent;
                deleteWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                deleteWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                deleteWindow.ShowDialog();
            }
            else
            {
                // Nothing is selected: an alert is shown and no window opens.
                ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_COM_transfer"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        void AddTrackToPlaylist_LoadSucessEvent()
        {
            // Unsubscribing first makes this handler run only once for this window.
            deleteWindow.LoadSucessEvent -= AddTrackToPlaylist_LoadSucessEvent;
            // The manager gets the wait window, so the add operation runs in the context of the
            // dialog the user is looking at.
            playlistManager = new PlaylistManager(deleteWindow);
            Thread addThread = new Thread(() =>
            {
                List<Track> addPList = new List<Track>();
                foreach (TrackModel playItem in _addTracks)
                {
                    addPList.Add(playItem.TrackItem);
                }
                // The completion handler is attached before the add starts, so a fast completion
                // is not missed.
                playlistManager.ProcedureCompeleteEvent += addTrackToPlaylist_ProcedureCompeleteEvent;
                playlistManager.AddTrackToPlaylistAlbum(addPList, _currPlID);
            });
            addThread.Name = "AddTrackToPlaylistThread";
            addThread.Start();
        }

        void addTrackToPlaylist_ProcedureCompeleteEvent()
        {
            // Ends the add operation by dropping the manager and the selection query. Closing the
            // window and Refresh then run on the UI thread.
            if (playlistManager != null)
            {
                playlistManager.ProcedureCompeleteEvent -= deleteM_ProcedureCompeleteEvent;
                playlistManager = null;
                if (_addTracks != null)
                {
                    _addTracks = null;
                }
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.StopAnimation();
                    deleteWindow.Close();
                }
                // Reloads everything from the device so the target playlist's counts include the
                // added tracks.
                Refresh(); //更新
            });
        }
        #endregion

        #region 播放列表

        public void transferVM_ImportTrackCompletedEvent(Track track)
        {
            // Called once for each imported track. The new row is added through the dispatcher,
            // and the empty-data control is hidden as soon as the list has a row.
            Application.Current.Dispatcher.Invoke(() =>
           {
               TrackModel trackModel = new TrackModel(track);
               PlaylistTracks.Add(trackModel);
               if (PlaylistTracks != null)
               {
                   if (PlaylistTracks.Count == 0)//为0时就显示空数据控件
                   {
                       IsHasData = Visibility.Visible;
                   }
                   else
                   {
                       IsHasData = Visibility.Collapsed;
                   }
               }

           });
        }

        /// <summary>
        /// 增加播放列表
        /// </summary>
        public void AddPlaylistAlbumCommandMethod()
        {
            // ShowDialog blocks until the window closes, so the handler is attached just before it
            // and removed right after it. The device serial goes along in Tag.
            addPlWindow = new AddTextWindow(MenuItemCategory.Playlists); //创建视图窗口
            addPlWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
            addPlWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner; 
            addPlWindow.AddingContentEvent += addPlWindow_AddingContentEvent; //添加事件
            addPlWindow.Tag = menuItemModel.SerialNo;
            addPlWindow.ShowDialog();
            addPlWindow.AddingContentEvent -= addPlWindow_AddingContentEvent;
        }

        /// <summary>
        /// 修改播放列表
        /// </summary>
        public void UpdatePlaylistAlbumCommandMethod()
        {
            // Only the first selected playlist is renamed.
            IEnumerable<PlaylistCollection> pQuery = from PlaylistCollection p in PlayListCollections where p.IsSelected == true select p;
            if (pQuery != null && pQuery.Count() > 0)
            {
                PlaylistCollection updatePlayList = pQuery.First();
                if (updatePlayList != null)
                {
                    // The master playlist and smart playlists cannot be renamed, and nothing is
                    // shown for them.
                    if (updatePlayList.IsMaster || updatePlayList.IsSmartPlaylist)
                    {
                        return;
                    }
                    // The handler reads the rename target from _currPlID, so it must be set before
                    // the dialog opens.
                    _currPlID = updatePlayList.PlaylistId;
                    addPlWindow = new AddTextWindow(updatePlayList.PlaylistName, MenuItemCategory.Playlists);
                    addPlWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                    addPlWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    addPlWindow.AddingContentEvent += updatePlWindow_UpdatingContentEvent;
                    addPlWindow.ShowDialog();
                    addPlWindow.AddingContentEvent -= updatePlWindow_UpdatingContentEvent;
                }
            }
        }
        /// <summary>
        /// Unlike adding, the rename runs on the thread that raised the event. Its completion
        /// shares addPlaylist_ProcedureCompeleteEvent, which closes addPlWindow and refreshes.
        /// </summary>
        void updatePlWindow_UpdatingContentEvent(String inputValue)
        {
            playlistManager = new PlaylistManager();
            playlistManager.ProcedureCompeleteEvent += addPlaylist_ProcedureCompeleteEvent;
            playlistManager.UpdatePlaylistAlbum(inputValue, _currPlID);
        }

        /// <summary>
        /// 添加播放窗口添加事件
        /// </summary>
        /// <param name="inputValue"></param>
        void addPlWindow_AddingContentEvent(String inputValue)
        {
            // The duplicate-name check and the create call run on a worker thread while the dialog
            // stays open.
            Thread addThread = new Thread(() =>
            {
                List<PlaylistCollection> playlists = PlayListCollections.ToList<PlaylistCollection>();
                // Names are compared with plain string equality, so case matters. Example: "Road"
                // already exists, "road" is created and a second "Road" is refused.
                if (playlists.Find(play => play.PlaylistName == inputValue) == null)
                {
                    playlistManager = new PlaylistManager();
                    playlistManager.ProcedureCompeleteEvent += addPlaylist_ProcedureCompeleteEvent;
                    playlistManager.AddPlaylistAlbum(inputValue);
                }
                else
                {
                    // A duplicate closes the dialog after the alert, and no refresh follows.
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MG_playlistSameName_tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (addPlWindow != null)
                        {
                            addPlWindow.StopAnimation();
                            addPlWindow.Close();
                        }
                    });
                }
            });
            addThread.Name = "AddPlaylistAlbumThead";
            addThread.Start();
        }

        void addPlaylist_ProcedureCompeleteEvent()
        {
            // Closes the add or rename dialog and reloads from the device. It is used for both
            // operations.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (addPlWindow != null)
                {
                    addPlWindow.StopAnimation();
                    addPlWindow.Close();
                }
                Refresh(); //更新
            });
        }

        /// <summary>
        /// 删除播放列表
        /// </summary>
        public void DelPlaylistCommandMethod()
        {
            LogMessager.WriteInfo("DelPlaylistCommandMethod method.delete playlist album.");
            // With no playlists loaded there is nothing to choose from, so an alert appears and no
            // ids are collected.
            if (PlayListCollections == null || PlayListCollections.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }
            // Rebuilds DelPlaylist from the current selection. The count then chooses between a
            // no-selection alert, the single-item confirm text and the multi-item confirm text.
            GetDeletePlaylistAlbumId();
            string tipString = "";
            if (DelPlaylist.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert); //没有选择任何播放列表
                return;
            }
            else if (DelPlaylist.Count == 1)
            {
                tipString = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                tipString = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            // Only an explicit OK starts the deletion. Cancel or closing the dialog leaves
            // DelPlaylist filled until the next call rebuilds it.
            bool? result = ToolsHelperView.OpenConfirmWindow(tipString, ButtonType.OkCancel, false, "", ImageType.Alert);
            if (result == true)
            {
                deleteWindow = new DeletingWaitWindow(LanguageResManager.GetResourceValue("Playlist_id_16"));
                deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                deleteWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                deleteWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                deleteWindow.Tag = menuItemModel.SerialNo;
                // The deletion starts from deleteWindow_LoadSucessEvent once the modal wait window
                // has loaded.
                deleteWindow.ShowDialog();
            }
        }
        void deleteWindow_LoadSucessEvent()
        {
            // DeletePlaylist runs on the thread that raised the load event, with the id list
            // gathered before the confirm dialog.
            playlistManager = new PlaylistManager();
            playlistManager.ProcedureCompeleteEvent += deleteM_ProcedureCompeleteEvent;
            playlistManager.DeletePlaylist(DelPlaylist);
        }

        /// <summary>
        /// 删除播放列表完成事件
        /// </summary>
        void deleteM_ProcedureCompeleteEvent()
        {
            // This handler also serves track deletion from Delete. The manager cleanup and the
            // clearing of DelPlaylist run only while a PlaylistManager is set.
            if (playlistManager != null)
            {
                playlistManager.ProcedureCompeleteEvent -= deleteM_ProcedureCompeleteEvent;
                playlistManager = null;
                DelPlaylist.Clear();
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
           {
               if (deleteWindow != null)
               {
                   deleteWindow.StopAnimation();
                   deleteWindow.Close();
               }
               // The reload goes through the device, so playlists that were removed disappear from
               // the list.
               Refresh(); //更新
           });
        }

        #endregion

        #region 重载公有方法

        /// <summary>
        /// 添加数据
        /// </summary>
        public override void AddData()
        {
            // Imports go into the playlist shown as current. Without one, nothing happens.
            if (CurrentSelectedPlaylist != null)
            {
                long playlistID = CurrentSelectedPlaylist.PlaylistId;
                bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
                // The file filter depends on whether the device supports video. An empty filter
                // stops the import after a log entry.
                string fileter = ToolsHelperView.GetMediaFilter(MenuItemCategory.Playlists, isSupportVideo);
                if (string.IsNullOrEmpty(fileter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                string[] filterPath = null;
                // Dropped files skip the file dialog. Their paths come from DropFilePathes.
                if (IsDropImport)
                {
                    //拖拽进来的文件
                    if (DropFilePathes != null)
                    {
                        filterPath = DropFilePathes;
                    }
                }
                else
                {
                    filterPath = ToolsHelperView.FileChooseDialog(fileter, true);
                }
                // Choosing nothing also resets the drop flag, so the next import opens the dialog
                // again.
                if (filterPath == null || filterPath.Count() == 0)
                {
                    IsDropImport = false;
                    LogMessager.WriteInfo("Choose Files Is Null.");
                    return;
                }
                // Going over the configured AddDataCount limit only shows a notice. filterPath is
                // passed on unchanged afterwards.
                if (filterPath.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
                {
                    ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
                }
                //导入
                ProgramCaches pCaches = ProgramCaches.getInstence();
                // ImportViewModel gets the playlist id so that imported files are added to this
                // playlist. The transfer view is opened through the base class event with this
                // view model as its DataContext.
                transferVM = new ImportViewModel(filterPath, menuItemModel.ItemCategory, playlistID);
                transferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
                transferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
                TransferExportControl exportControl = new TransferExportControl(menuItemModel);
                exportControl.DataContext = transferVM;
                OnOpenTransferViewEvent(exportControl);
            }
        }

        void transferVM_CloseExportViewEvent()
        {
            // Detaches and drops the import view model before the base class closes the transfer
            // view.
            transferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
            transferVM = null;
            OnCloseTransferViewEvent();
        }

        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (transferVM != null)
            {
                // Runs once per import. After the handler is detached, the repository is
                // re-initialised, the playlists are rebuilt and statistics are updated, then
                // Refresh reloads again on a worker thread after re-reading music and artwork from
                // the device.
                transferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            }
            if (IsDropImport)
            {
                // Dropped paths are used only once. The flag itself is cleared further down.
                DropFilePathes = null;
            }
            PlaylistRepository playlistRepository = PlaylistRepository.CreateInstence();
            if (playlistRepository != null)
            {
                playlistRepository.InitPlaylistRepository(_ipod);
            }
            InitDevicePlaylistData();
            StatisticalData();
            IsDropImport = false;
            Refresh();
        }

        /// <summary>
        /// 导出到 iTunes
        /// </summary>
        /// <param name="isAll"></param>
        public override void AddToiTunes(bool isAllExport)
        {
            // Progress and result counters are reset before either export path, because both add
            // to them.
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            totalCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            List<TrackModel> exportItems = null;
            if (isAllExport)
            {
                // For a full export, exportItems is filled but not used afterwards.
                // ExportAllItemToiTunes walks the user playlists instead.
                exportItems = PlaylistTracks.ToList();
                GetCustomPlaylistInfo();
                LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                ExportAllItemToiTunes();
            }
            else
            {
                // GetOperationItems refreshes _selectTrackList through GetSelectCount, which the
                // next two lines depend on. The totals are then computed again from the full
                // selection.
                exportItems = GetOperationItems();
                totalCount = _selectTrackList.Count();
                totalSize = _selectTrackList.Sum(t => t.TrackItem.FileSize.ByteCount);
                LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                ExportSelectedItemToiTunes(exportItems);
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// 获取播放嗯列表数据
        /// </summary>
        private void GetCustomPlaylistInfo()
        {
            // Totals cover only user playlists, so they match the tracks that
            // ExportAllItemToiTunes tries to export. totalSize becomes the denominator for the
            // copy progress.
            totalCount = 0;
            totalSize = 0;
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                foreach (PlaylistCollection playlist in PlayListCollections)
                {
                    if (!playlist.IsMaster && !playlist.IsSmartPlaylist)
                    {
                        var trackData = playlist.PlaylistItem.BindingTrackList;
                        if (trackData != null && trackData.Count() > 0)
                        {
                            totalCount += trackData.Count();
                            totalSize += trackData.Sum(t => t.FileSize.ByteCount);
                        }
                    }
                }
            }
        }

        private void ExportAllItemToiTunes()
        {
            // With no playlists loaded nothing is exported and no count event is raised.
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                LogMessager.WriteInfo("Step:export all playlist to iTunes ");
                OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
                if (_ipod != null)
                {
                    // Copy progress from the device file system is routed to this view for the
                    // duration of the export. It is detached again after the loops.
                    _ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
                }
                ExportToiTunesManager exportManager = new ExportToiTunesManager(menuItemModel);
                // If iTunes cannot be prepared, every track is recorded as failed instead,
                // covering all listed playlists.
                if(exportManager.CheckDataToiTunes())
                {
                    exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
                    exportManager.TransferResultEvent += exportManager_TransferResultEvent;
                    foreach (PlaylistCollection playList in PlayListCollections)
                    {
                        if (playList.IsMaster == false && playList.IsSmartPlaylist == false)
                        {
                            // Each user playlist is matched by name to an iTunes playlist, which
                            // is created if missing. The tracks exported next go into
                            // currentPlaylistModel.
                            if (exportManager.playlistCOM != null && exportManager.playlistCOM.CheckPlayListIsExist(playList.PlaylistName) == false)
                            {
                                exportManager.currentPlaylistModel = exportManager.playlistCOM.CreatePlayList(playList.PlaylistName);
                            }
                            else
                            {
                                exportManager.currentPlaylistModel = exportManager.playlistCOM.FindPlaylist(playList.PlaylistName);
                            }
                            List<Track> exportPlaylists = playList.PlaylistItem.BindingTrackList.ToList();
                            for (int iL = 0; iL < exportPlaylists.Count; iL++)
                            {
                                var playTrack = exportPlaylists[iL];
                                // Once skip is requested, each remaining track is only recorded as
                                // skipped, and the loops keep going to the end.
                                if (IsSkip)
                                {
                                    ResultDataManager.getInstence().AddSkipToCollection(playTrack.Title);
                                    continue;
                                }
                                // Pause point between files for a suspended transfer.
                                CheckSuspendThread();
                                TrackModel track = new TrackModel(playTrack);
                                // The extension is read from the device path, rooted at the drive
                                // letter, with backslashes turned into forward slashes.
                                string extension = ToolsHelper.Tool.Tools.TryGetExtension(Path.Combine(_ipod.DriveLetter, playTrack.FilePath.Replace("\\", "/")));
                                int result = exportManager.ExportPlaylistToiTunes(playTrack.AvailablePath, playTrack.Title, extension, track.AlbumName, track.Artist);
                                // A -39 result marks this track and every later track of the same
                                // playlist as skipped with the given reason key. Only this
                                // playlist's loop stops, and the next playlist is still tried.
                                if (result == -39)
                                {
                                    for (int j = iL; j < exportPlaylists.Count(); j++)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(exportPlaylists[j].Title, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
                }
                else
                {
                    foreach (PlaylistCollection playList in PlayListCollections)
                    {
                        List<Track> exportPlaylists = playList.PlaylistItem.BindingTrackList.ToList();
                        if (exportPlaylists != null && exportPlaylists.Count > 0)
                        {
                            for (int iL = 0; iL < exportPlaylists.Count; iL++)
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(exportPlaylists[iL].Title, "Ex_Op_InitiTuensAppFail_ToiTunes");
                            }
                        }
                    }
                }
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
                }
                // The success count comes from the export manager, and the total comes from
                // GetCustomPlaylistInfo.
                successCount = exportManager.SuccessCount;
                LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
                OnTransferCountEvent(successCount, totalCount);
                RecoveryInitStatus();
                _selectTrackList = null;
                exportManager = null;
                LogMessager.WriteInfo("Step:export all playlist to iTunes over");
            }
        }

        /// <summary>
        /// 导出导iTunes
        /// </summary>
        /// <param name="exportItems"></param>
        private void ExportSelectedItemToiTunes(List<TrackModel> exportItems)
        {
            // An empty selection jumps straight to full progress and returns without a count
            // event.
            if (exportItems == null || exportItems.Count() == 0)
            {
                OnTransferProgressEvent(1.0);
                return;
            }
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
            }
            ExportToiTunesManager exportManager = new ExportToiTunesManager(menuItemModel);
            if (exportManager.CheckDataToiTunes())
            {
                exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;//文件信息事件
                exportManager.TransferResultEvent += exportManager_TransferResultEvent; //结果事件
                // The target iTunes playlist is the one currently selected in the view, found by
                // name or created. Without a selection, no target playlist is set before the
                // export.
                if (CurrentSelectedPlaylist != null)
                {
                    if (exportManager.playlistCOM != null && exportManager.playlistCOM.CheckPlayListIsExist(CurrentSelectedPlaylist.PlaylistName) == false)
                    {
                        exportManager.currentPlaylistModel = exportManager.playlistCOM.CreatePlayList(CurrentSelectedPlaylist.PlaylistName);
                    }
                    else
                    {
                        exportManager.currentPlaylistModel = exportManager.playlistCOM.FindPlaylist(CurrentSelectedPlaylist.PlaylistName);
                    }
                }
                for (int i = 0; i < exportItems.Count; i++)
                {
                    TrackModel track = exportItems[i];
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(track.Name);
                        continue;
                    }
                    CheckSuspendThread();
                    if (track.TrackItem != null)
                    {
                        string trackPath = Path.Combine(_ipod.DriveLetter, track.TrackItem.FilePath.Replace("\\", "/"));
                        int result = exportManager.ExportPlaylistToiTunes(track.TrackItem.AvailablePath, track.Name, track.TrackItem.Extension, track.AlbumName, track.Artist);
                        // A -39 result marks the current item and all later ones as skipped with
                        // the reason key, then stops the export.
                        if (result == -39)
                        {
                            for (int j = i; j < exportItems.Count(); j++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(exportItems[j].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                    }
                }
                exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
            }
            else
            {
                // If iTunes cannot be prepared, each selected item is recorded as failed with the
                // iTunes-initialisation reason key.
                for (int i = 0; i < exportItems.Count; i++)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(exportItems[i].Name, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }
            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
            }
            successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
            exportManager = null;
        }

        /// <summary>
        /// 导出媒体到iTunes过程中结果事件
        /// </summary>
        /// <param name="successCount"></param>
        void exportManager_TransferResultEvent(double successCount)
        {
            // Progress is the share of reported successes out of totalCount. Example: 3 of 12
            // gives 0.25.
            double pregress = successCount / totalCount;
            OnTransferProgressEvent(pregress);
        }

        /// <summary>
        /// 导出到PC
        /// </summary>
        /// <param name="isAll"></param>
        public override void ExportToPC(bool isAllExport)
        {
            // GetPlaylistTrackInfo adds to these counters without resetting them, so resetting
            // them here is what keeps totals from a previous export out.
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            totalCount = 0;
            List<TrackModel> exportItems = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            if (isAllExport)
            {
                // Totals are computed before the export so that the copy-progress ratio has its
                // denominator.
                GetPlaylistTrackInfo();
                ExportAllItemToPC();
            }
            else
            {
                exportItems = GetOperationItems();
                ExportSelectedItemToPC(exportItems);
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", menuItemModel.MenuItemName));
        }
        /// <summary>
        /// 获取播放列表歌曲数据
        /// </summary>

        private void GetPlaylistTrackInfo()
        {
            // Adds the track count and byte size of every user playlist, skipping the master and
            // smart playlists. Example: two user playlists with 4 and 6 tracks give totalCount 10.
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                foreach (PlaylistCollection playlist in PlayListCollections)
                {
                    if (!playlist.IsMaster && !playlist.IsSmartPlaylist)
                    {
                        var trackData = playlist.PlaylistItem.BindingTrackList;
                        if (trackData != null && trackData.Count() > 0)
                        {
                            totalCount += trackData.Count();
                            totalSize += trackData.Sum(t => t.FileSize.ByteCount);
                        }
                    }
                }
            }
        }

        private void ExportAllItemToPC()
        {
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                LogMessager.WriteInfo("Step:export all playlist to pc ");
                OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
                }
                SettingModel setting = SettingModel.GetInstance();
                SingleTransfer transferManager = SingleTransfer.GetInstance();
                ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, _ipod);
                // Without an export folder the method returns before any file is copied.
                if (string.IsNullOrEmpty(exportManager.ExportFolder))
                {
                    return;
                }
                exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
                for (int j = 0; j < PlayListCollections.Count; j++)
                {
                    // Skip during a full PC export records every track of the user playlists not
                    // yet started as skipped, then stops the whole export.
                    if (IsSkip)
                    {
                        for (int i = j; i < PlayListCollections.Count; i++)
                        {
                            if (PlayListCollections[i].PlaylistItem.BindingTrackList != null && !PlayListCollections[i].IsMaster && !PlayListCollections[i].IsSmartPlaylist)
                            {
                                for (int k = 0; k < PlayListCollections[i].PlaylistItem.Tracks.Count; k++)
                                {
                                    Track trackItem = PlayListCollections[i].PlaylistItem.Tracks[k];
                                    ResultDataManager.getInstence().AddSkipToCollection(trackItem.AvailableName);
                                }
                            }
                        }
                        break;
                    }
                    // Pause point between playlists. The track loop has its own pause point as
                    // well.
                    CheckSuspendThread();
                    PlaylistCollection playList = PlayListCollections[j];
                    if (!playList.IsMaster && !playList.IsSmartPlaylist)
                    {
                        List<Track> exportPlaylists = playList.PlaylistItem.BindingTrackList.ToList();
                        if (exportPlaylists == null || exportPlaylists.Count == 0)
                        {
                            continue;
                        }
                        List<Track> tracks = null;
                        // Unregistered copies export at most FreeItems tracks per playlist.
                        // Example: with FreeItems 20, a 35-track playlist exports its first 20 and
                        // sets IsExceedLimit.
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            ProgramValidTools valid = ProgramValidTools.getInstance();
                            if (exportPlaylists.Count > valid.FreeItems)
                            {
                                valid.IsExceedLimit = true;
                                tracks = exportPlaylists.GetRange(0, valid.FreeItems);
                            }
                            else
                            {
                                tracks = exportPlaylists.ToList();
                            }
                        }
                        else
                        {
                            tracks = exportPlaylists.ToList();
                        }
                        if (tracks == null || tracks.Count == 0)
                        {
                            continue;
                        }
                        // Each user playlist gets its own folder, named by the file-name-safe
                        // playlist name, inside the export folder.
                        string mediaFolder = transferManager.CreatFolder(exportManager.ExportFolder, playList.AvailablePlaylistName);
                        for (int i = 0; i < tracks.Count; i++)
                        {
                            Track playTrack = tracks[i];
                            if (IsSkip)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(playTrack.AvailableName);
                                continue;
                            }

                            CheckSuspendThread();
                            int result = 0;
                            // With the keep-source-date setting, files get the track's DateAdded,
                            // or the current time when it is missing. Otherwise the plain copy is
                            // used.
                            if (setting.IsKeepSourceDate)
                            {
                                DateTime date = DateTime.Now;
                                if (playTrack.DateAdded != null)
                                {
                                    date = playTrack.DateAdded.DateTime;
                                }
                                result = exportManager.ExportAlbumToPCFromDeviceHoldCreateTime(playTrack.AvailablePath, playTrack.AvailableName, playTrack.Extension, mediaFolder, date);
                            }
                            else
                            {
                                result = exportManager.ExportAlbumToPCFromDevice(playTrack.AvailablePath, playTrack.AvailableName, playTrack.Extension, mediaFolder);
                            }
                            // A -39 result marks the rest of this playlist as skipped with the
                            // reason key and moves on to the next playlist.
                            if (result == -39)
                            {
                                for (int j1 = i; j1 < tracks.Count(); j1++)
                                {
                                    ResultDataManager.getInstence().AddSkipToCollection(tracks[j1].AvailableName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                                break;
                            }
                        }
                    }
                }
                exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
                }
                successCount = exportManager.SuccessCount;
                LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
                OnTransferCountEvent(successCount, totalCount);
                RecoveryInitStatus();
                _selectTrackList = null;
                exportManager = null;
                LogMessager.WriteInfo("Step:export all playlist to pc over");
            }
        }

        /// <summary>
        /// 导出媒体到PC
        /// </summary>
        /// <param name="exportItems"></param>
        private void ExportSelectedItemToPC(List<TrackModel> exportItems)
        {
            // The flag starts true for each call and becomes false only when no export folder is
            // available.
            isCreateFloderSuccess = true;
            //如果没有选择中的数据项则直接返回
            if (exportItems == null || exportItems.Count() == 0)
            {
                OnTransferProgressEvent(1.0);
                return;
            }
            if (CurrentSelectedPlaylist == null)
            {
                OnTransferProgressEvent(1.0);
                return;
            }
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
            }
            SingleTransfer transferManager = SingleTransfer.GetInstance();
            SettingModel setting = SettingModel.GetInstance();
            ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, _ipod);
            // A missing export folder is reported with a count event of -1 and -1.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            //拖拽导出的文件位置
            if (IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath))
            {
                exportManager.ExportFolder = DragExportFolderPath;
            }
            // All selected tracks go into one folder named after the current playlist.
            string mediaFolder = transferManager.CreatFolder(exportManager.ExportFolder, CurrentSelectedPlaylist.AvailablePlaylistName);
            exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
            for (int i = 0; i < exportItems.Count; i++)
            {//导出歌曲
                TrackModel track = exportItems[i];
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(track.Name);
                    continue;
                }
                CheckSuspendThread();
                if (track.TrackItem != null)
                {
                    int result = 0;
                    if (setting.IsKeepSourceDate)
                    {
                        DateTime date = DateTime.Now;
                        if (track.TrackItem.DateAdded != null)
                        {
                            date = track.TrackItem.DateAdded.DateTime;
                        }
                        result = exportManager.ExportAlbumToPCFromDeviceHoldCreateTime(track.TrackItem.AvailablePath, track.TrackItem.AvailableName, track.TrackItem.Extension, mediaFolder, date);
                    }
                    else
                    {
                        result = exportManager.ExportAlbumToPCFromDevice(track.TrackItem.AvailablePath, track.TrackItem.AvailableName, track.TrackItem.Extension, mediaFolder);
                    }
                    // A -39 result records the current item and all later ones as skipped, this
                    // time without a reason key, and stops the export.
                    if (result == -39)
                    {
                        for (int j = i; j < exportItems.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItems[j].Name);
                        }
                        break;
                    }
                    // A -2 result is logged as a missing source file, and the loop moves on to the
                    // next track.
                    if (result == -2)
                    {
                        LogMessager.WriteInfo(string.Format("{0} don't exist.", track.TrackItem.AvailablePath));
                    }
                }
            }
            exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
            }
            successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
            exportManager = null;
        }

        /// <summary>
        /// 导出数据过程中传输文件回调事件
        /// </summary>
        /// <param name="FileName"></param>
        void exportManager_TransferFileInfoEvent(String FileName)
        {
            // Forwards the name of the file being copied to the transfer view through the base
            // class.
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// 传输回调过程
        /// </summary>
        /// <param name="fileLength"></param>
        /// <param name="copiedsize"></param>
        /// <param name="byteCopy"></param>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            // Adds each chunk to copySize and reports the running share of totalSize. Example:
            // three 1,048,576-byte chunks with totalSize 10,485,760 report 0.3.
            copySize += byteCopy;
            double pregress = (double)copySize / (double)totalSize;
            OnTransferProgressEvent(pregress);
        }


        /// <summary>
        /// Does nothing. Imports in this view start from AddData.
        /// </summary>
        public override void ImportToDevice()
        {

        }
        #endregion

        #region 工具栏部分

        /// <summary>
        /// 刷新命令
        /// </summary>
        public void Refresh()
        {
            if (_ipod == null)
            {
                return;
            }
            // The reload runs on a worker thread with the loading indicator shown and the toolbar
            // disabled. Music and artwork are read again from the device before the playlists are
            // rebuilt.
            Thread refreshThread = new Thread(() =>
            {
                IsDataLoading = Visibility.Visible;
                SetDetailToolsBtnEnable(false);
                if (_ipod != null)
                {
                    _ipod.RefreshMusic();
                    _ipod.RefreshArtWork();
                }
                InitDevicePlaylistData();
                IsDataLoading = Visibility.Collapsed;
                SetDetailToolsBtnEnable(true);
            });
            refreshThread.Name = "PlaylistRefreshThread";
            refreshThread.Start();
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        public bool Delete()
        {
            // Deletes selected tracks, not playlists. It returns false when nothing is shown or
            // nothing is selected, and true otherwise, also when the user answers No.
            if (PlaylistTracks == null || PlaylistTracks.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            GetSelectTracks();
            string tipString = "";
            if (deleteTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            else if (deleteTrackList.Count == 1)
            {
                tipString = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                tipString = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            bool? result = ToolsHelperView.OpenConfirmWindow(tipString, ButtonType.YesNO, false, "", ImageType.Alert);
            if (result == true)
            {
                // Completion is routed to deleteM_ProcedureCompeleteEvent, which closes
                // deleteWindow if it is set and refreshes from the device.
                DeleteDataManager deleteM = new DeleteDataManager();
                deleteM.ProcedureCompeleteEvent += deleteM_ProcedureCompeleteEvent;
                deleteM.DeleteMedia(deleteTrackList, _nodeEnum);
            }
            return true;
        }

        /// <summary>
        /// 获取选取中度条目数
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            if (PlaylistTracks == null || PlaylistTracks.Count == 0)
            {
                return 0;
            }
            // Replaces _selectTrackList with a new lazy query. Count() goes through PlaylistTracks
            // each time it is called.
            _selectTrackList = from TrackModel m in PlaylistTracks where m.IsSelected == true select m;
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }

        /// <summary>
        /// 搜索命令
        /// </summary>
        /// <param name="searchContent"></param>
        public override bool SearchData(String searchContent)
        {
            // The first search keeps the full list. Every later search filters that snapshot, so
            // changing "ab" to "abc" or to "xy" always searches all tracks of the playlist.
            if (CachesPlaylist == null)
            {
                CachesPlaylist = PlaylistTracks.ToList();
            }
            if (Application.Current == null)
            {
                return false;
            }
            // Empty search text puts the snapshot back and ends the search state. It returns true
            // even when the restored list is empty.
            if (String.IsNullOrEmpty(searchContent))
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        PlaylistTracks.Clear();
                        foreach (TrackModel trackItem in CachesPlaylist)
                        {
                            PlaylistTracks.Add(trackItem);
                        }
                        CachesPlaylist.Clear();
                        CachesPlaylist = null;
                        if (PlaylistTracks.Count > 0)
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                        else
                        {
                            IsHasData = Visibility.Visible;
                        }
                    });
                }
                return true;
            }
            else
            {
                // Both the stored fields and searchContent are lowercased, so matching ignores
                // case.
                string lowerContent = searchContent.ToLower();
                // A track matches when its title, artist or album contains the text. Example:
                // "queen" matches a track whose artist is "Queen".
                List<TrackModel> SearchPlayListTracks = CachesPlaylist.FindAll(b => b.Name.ToLower().Contains(lowerContent) || b.Artist.ToLower().Contains(lowerContent) || b.AlbumName.ToLower().Contains(lowerContent));
                if (SearchPlayListTracks != null && SearchPlayListTracks.Count > 0)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            PlaylistTracks.Clear();
                            foreach (TrackModel trackItem in SearchPlayListTracks)
                            {
                                PlaylistTracks.Add(trackItem);
                            }
                        });
                    }
                }
                else
                {
                    // When nothing matches, the list is emptied and the method returns false with
                    // the empty-data control shown.
                    PlaylistTracks.Clear();
                }
                if (PlaylistTracks != null && PlaylistTracks.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                    return true;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                    return false;
                }
            }
        }
        /// <summary>
        /// 获取要删除的播放列表ID
        /// </summary>
        private void GetDeletePlaylistAlbumId()
        {
            // The id list is rebuilt from the playlists selected now, so ids left over from a
            // cancelled deletion are dropped.
            List<PlaylistCollection> pQuery = (from PlaylistCollection p in PlayListCollections where p.IsSelected == true select p).ToList<PlaylistCollection>();
            if (DelPlaylist != null && DelPlaylist.Count > 0)
            {
                DelPlaylist.Clear();
            }
            if (pQuery != null && pQuery.Count() > 0)
            {
                foreach (PlaylistCollection delPlaylist in pQuery)
                {
                    DelPlaylist.Add(delPlaylist.PlaylistId);
                }
            }
        }
        /// <summary>
        /// 获取选中的歌曲列表
        /// </summary>
        private void GetSelectTracks()
        {
            // Rebuilds the list of device Track objects for the selected rows. Rows without a
            // Track are left out.
            if (deleteTrackList.Count > 0)
            {
                deleteTrackList.Clear();
            }
            List<TrackModel> selectTracks = PlaylistTracks.ToList().FindAll(p => p.IsSelected == true);
            if (selectTracks != null && selectTracks.Count > 0)
            {
                foreach (TrackModel track in selectTracks)
                {
                    if (track.TrackItem != null)
                    {
                        deleteTrackList.Add(track.TrackItem);
                    }
                }
            }
        }
        /// <summary>
        /// 获取操作项列表
        /// </summary>
        /// <returns></returns>
        public List<TrackModel> GetOperationItems()
        {
            // Calling GetSelectCount first refreshes _selectTrackList, which the rest of the
            // method reads. With nothing selected the result is null, not an empty list.
            if (GetSelectCount() > 0)
            {
                List<TrackModel> operationModel = null;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    //没有注册
                    ProgramValidTools valid = ProgramValidTools.getInstance();
                    // Unregistered copies export at most FreeItems entries. Example: FreeItems 20
                    // with 30 selected returns the first 20, sets IsExceedLimit and sets
                    // totalCount to 20.
                    if (_selectTrackList.Count() > valid.FreeItems)
                    {
                        //免费版要导出超过指定的条数
                        valid.IsExceedLimit = true;
                        operationModel = _selectTrackList.ToList().GetRange(0, valid.FreeItems);
                    }
                    else
                    {
                        operationModel = _selectTrackList.ToList(); ;
                    }
                }
                else
                {
                    operationModel = _selectTrackList.ToList(); ;
                }
                if (operationModel != null && operationModel.Count() > 0)
                {
                    // The totals describe exactly the returned list, so progress for selected
                    // exports measures against these bytes.
                    totalCount = operationModel.Count();
                    totalSize = operationModel.Sum(t => t.TrackItem.FileSize.ByteCount);
                    return operationModel;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取非当前正在查看的播放列表
        /// </summary>
        /// <returns></returns>
        public List<Playlist> GetOtherPlaylistData(bool isAll)
        {
            List<Playlist> otherPlaylists = new List<Playlist>();
            IEnumerable<PlaylistCollection> operationModel = null;
            if (isAll)
            {
                // Only user playlists count here: not smart, not master and not purchases. With
                // isAll false, only the selected ones among them are returned.
                operationModel = from PlaylistCollection p in PlayListCollections where p.IsSmartPlaylist == false && p.IsMaster == false && p.IsPurchases==false select p;
            }
            else
            {
                operationModel = from PlaylistCollection p in PlayListCollections where p.IsSelected == true && p.IsSmartPlaylist == false && p.IsMaster == false && p.IsPurchases == false select p;
            }
            if (operationModel != null && operationModel.Count() > 0)
            {
                foreach (PlaylistCollection pList in operationModel)
                {
                    if (pList.PlaylistItem !=null)
                    {
                        otherPlaylists.Add(pList.PlaylistItem);
                    }                    
                }
            }
            // Returns an empty list, never null, when nothing qualifies.
            return otherPlaylists;
        }
        #endregion

        /// <summary>
        /// Does nothing in this view.
        /// </summary>
        public override void PreViewData()
        {
        }

        /// <summary>
        /// Does nothing in this view.
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {

        }
    }
}
