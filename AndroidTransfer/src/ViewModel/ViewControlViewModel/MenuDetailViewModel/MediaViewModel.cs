/*
 * Backs one media category page (movies, TV shows, podcasts and similar) for a connected device.
 * It loads tracks into a TrackRepository, copies them into the bound MediaTrackList, fetches
 * artwork only when asked, and runs import, export to PC, iTunes or an Android staging folder,
 * deletion, playlist additions and keyword search. The constructor calls InitMediaData, which
 * finds the device by serial number and fills the repository; SwitchMediaDataContent then rebuilds
 * the list on a background thread and sends each collection change through the WPF dispatcher.
 * Export methods share counters from the base class (copySize, totalSize, successCount,
 * totalCount), which GetOperationItems and the FileCopyProgress handlers update.
 */
using SyncLibrary;
using SyncLibrary.CPod;
using SyncLibrary.Entity;
using SyncLibrary.IPodDevice.FileSystems;
using SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using AndroidTransfer.Export;
using AndroidTransfer.Export.Playlist;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.MediaRepository;
using AndroidTransfer.View;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Per-category view model; DetailManagerBase supplies menuItemModel, _ipod, the transfer
    /// counters and the transfer events used throughout.
    /// </summary>
    public class MediaViewModel : DetailManagerBase, AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface.IRefreshAndDel
    {
        #region  自定义媒体库对象
        /// <summary>
        /// Holds the category's tracks read from the device; InitMediaData replaces it with a new
        /// instance on every call, so each reload starts from an empty repository object.
        /// </summary>
        private TrackRepository trackRepositroy;
        #endregion

        /// <summary>
        /// Category set by InitMediaData; it selects the default artwork, whether tile view is
        /// allowed, the import file filter and the import target.
        /// </summary>
        private MenuItemCategory _menuItem;

        #region  系统默认专辑图片
        /// <summary>
        /// Placeholder artwork shared by every row; SwitchMediaDataContent builds it on the UI
        /// thread, picks it by category, and reuses it on later reloads because it is only created
        /// while null.
        /// </summary>
        public BitmapImage DefaultArtworkImage = null;
        #endregion

        private int _rowHeight = 32;

        /// <summary>
        /// Repository node for the category; its ToString() is the key passed to GetTrackListCount
        /// and GetTrackListByMediaType, and the enum itself goes to DeleteMedia.
        /// </summary>
        private SyncLibrary.CommonEnum.Nodes _nodeEnum = SyncLibrary.CommonEnum.Nodes.iTunes_Control;

        #region  绑定到界面的属性
        /// <summary>
        /// Collection bound to the grid and tile views; worker threads change it through
        /// Application.Current.Dispatcher.Invoke because a WPF-bound ObservableCollection must be
        /// changed on the UI thread.
        /// </summary>
        private ObservableCollection<TrackModel> _mediaTrackList = new ObservableCollection<TrackModel>();
        public ObservableCollection<TrackModel> MediaTrackList
        {
            get
            {
                return _mediaTrackList;
            }
            set
            {
                _mediaTrackList = value;
                this.OnPropertyChanged("MediaTrackList");
            }
        }

        /// <summary>
        /// Set to false by CheckTileButtonState for audiobooks, iTunes U and podcasts, and to true
        /// for every other category.
        /// </summary>
        private bool _isTileEnable = true;
        public bool IsTileEnable
        {
            get
            {
                return _isTileEnable;
            }
            set
            {
                _isTileEnable = value;
                this.OnPropertyChanged("IsTileEnable");
            }
        }

        /// <summary>
        /// Starts Collapsed, but the constructor sets this field and the tile field to Visible
        /// without raising change notifications; the Switch...Method helpers then toggle the pair
        /// between Visible and Hidden.
        /// </summary>
        private Visibility _isGridViewVisiable = Visibility.Collapsed;
        public Visibility IsGridViewVisiable
        {
            get
            {
                return _isGridViewVisiable;
            }
            set
            {
                _isGridViewVisiable = value;
                this.OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable = Visibility.Collapsed;
        public Visibility IsTileViewVisiable
        {
            get
            {
                return _isTileViewVisiable;
            }
            set
            {
                _isTileViewVisiable = value;
                this.OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// 界面左下角的导入按钮Command，MVVM模式
        /// </summary>
        private ICommand _importCommand;
        /// <summary>
        /// Each read builds a new RelayCommand whose action is AddData; the constructor passes it
        /// to CreateNoDataControl so the empty page can start an import.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param => this.AddData());
            }
            set
            {
                _importCommand = value;
            }
        }
        #endregion

        #region  播放列表媒体数据
        /// <summary>
        /// Keeps Refresh from starting a second reload while one is running; it is set and cleared
        /// inside the refresh thread.
        /// </summary>
        private bool isRefresh = false;
        /// <summary>
        /// Target playlist remembered between AddTracksToPlaylist and the wait window's load
        /// callback that does the work.
        /// </summary>
        private long _selPlaylistID = 0;
        /// <summary>
        /// Modal wait window for playlist additions; its LoadSucessEvent starts the work and
        /// addTrackToPlaylist_ProcedureCompeleteEvent closes it.
        /// </summary>
        private DeletingWaitWindow deleteWindow;
        private PlaylistManager playlistManager;
        #endregion

        public bool isFirstLoad = true;

        /// <summary>
        /// Set to 1 when a confirmed delete starts and back to 0 in the delete completion handler.
        /// </summary>
        public int OperateType = 0;
        /// <summary>
        /// Lazy LINQ query over MediaTrackList filtered by IsSelected; it is evaluated again each
        /// time it is enumerated, so it reflects the selection at enumeration time, not at
        /// assignment time.
        /// </summary>
        private IEnumerable<TrackModel> _selectTrackList = null;

        /// <summary>
        /// Track entities gathered by GetSelectTracks; cleared and refilled on each Delete call.
        /// </summary>
        private List<Track> deleteTrackList = new List<Track>();
        /// <summary>
        /// Snapshot of the full list taken on the first SearchData call; filters run against it,
        /// and it is restored and reset to null when the search text is emptied.
        /// </summary>
        private List<TrackModel> CachesMedia = null;

        /// <summary>
        /// Both view visibilities start Visible; CheckTileButtonState, run during InitMediaData,
        /// collapses the tile view for categories that cannot tile.
        /// </summary>
        public MediaViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            _isGridViewVisiable = Visibility.Visible;
            _isTileViewVisiable = Visibility.Visible;

            if (menuItem.ItemCategory == MenuItemCategory.CloudMusic)
            {
                //会员音乐不做导入数据工作，直接显示无数据页面。
                CreateNoDataControl(null, null, null, false);
            }
            else
            {
                // Other categories get the import command, so the empty page's button runs
                // AddData.
                CreateNoDataControl(this.ImportCommand, null, null, false);
            }

            // Loads the repository on the calling thread; MediaTrackList stays unfilled until
            // SwitchMediaDataContent runs.
            InitMediaData(menuItem.ItemCategory);
        }

        #region  加载数据

        /// <summary>
        /// Finds the device, loads its media into a new repository, and publishes the count and
        /// total size on the menu item. If no device is found it returns after starting the
        /// progress display, before IsDataLoading, the toolbar or LoadComplete are touched.
        /// </summary>
        public void InitMediaData(MenuItemCategory itemCategory)
        {
            _menuItem = itemCategory;
            // Maps the category to its repository node; the later lookups key on this value's
            // string form.
            _nodeEnum = ToolsHelperView.ConvertNodesEnumByName(itemCategory);

            UpdateLoadDataProgress();   //启动线程：显示加载数据进度条信息

            trackRepositroy = new TrackRepository();

            // Device found by serial number and stored in the inherited _ipod, which every other
            // method reads.
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);

            if (_ipod == null) return;
            IsDataLoading = Visibility.Visible;
            // Toolbar buttons stay disabled until loading finishes below.
            SetDetailToolsBtnEnable(false);

            trackRepositroy.InitDeviceMediaData(_ipod);
            // Artwork is refreshed once per device object: IsLoadArtwork is set before the
            // refresh, so later reloads of the same device skip it.
            if (!_ipod.IsLoadArtwork)
            {
                _ipod.IsLoadArtwork = true;
                _ipod.RefreshArtWork(true);
            }
            CheckTileButtonState();
            // The count comes from the repository's per-node count, not from TrackModelList; this
            // method only ever sets the badge to Visible, when the count is positive.
            menuItemModel.CountNumber = trackRepositroy.GetTrackListCount(_nodeEnum.ToString());
            if (menuItemModel.CountNumber > 0)
            {
                menuItemModel.CountVisibiliy = Visibility.Visible;
            }

            // Tracks are fetched only if InitDeviceMediaData left TrackModelList empty; FileSize
            // is the sum of ByteCount, so tracks of 3,000,000 and 5,000,000 bytes give 8,000,000.
            if (trackRepositroy.TrackModelList.Count == 0)
            {
                trackRepositroy.GetTrackListByMediaType(_nodeEnum.ToString());

                if (trackRepositroy.TrackModelList.Count() > 0)
                {
                    menuItemModel.FileSize = trackRepositroy.TrackModelList.Sum(s => s.ByteCount);
                }
            }

            IsDataLoading = Visibility.Collapsed;

            SetDetailToolsBtnEnable(true);
            //关键代码：标志数据加载完毕（隐藏自定义的Loading界面）
            LoadComplete();
        }

        /// <summary>
        /// 检查当前菜单项是否支持视图切换
        /// </summary>
        public bool CheckTileButtonState()
        {
            // Audiobooks, iTunes U and podcasts are forced to the grid view. The visibility
            // backing fields are written directly, so only IsTileEnable raises a change
            // notification. Returns true for every other category.
            if (this._menuItem == MenuItemCategory.AudioBooks || _menuItem == MenuItemCategory.iTunesU || _menuItem == MenuItemCategory.Podcasts)
            {       //此时音频媒体项不支持平铺方式
                _isGridViewVisiable = Visibility.Visible;
                _isTileViewVisiable = Visibility.Collapsed;
                IsTileEnable = false;
                return false;
            }
            else
            {
                IsTileEnable = true;
                return true;
            }
        }

        /// <summary>
        /// Rebuilds MediaTrackList from the repository on a background thread named LoadMediaThread
        /// and returns at once. Each UI change goes through the blocking Dispatcher.Invoke, so the
        /// thread waits for the UI thread on every item; the Application.Current checks stop the
        /// work when no WPF application exists, as during shutdown.
        /// </summary>
        public void SwitchMediaDataContent()
        {
            if (Application.Current==null)
            {
                return;
            }
            new Thread(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Cleared first so a reload does not append copies of rows already shown.
                    MediaTrackList?.Clear();
                }));

                // The repository is read again only when its list is empty; otherwise the tracks
                // already held are reused.
                if (trackRepositroy.TrackModelList.Count == 0)
                {
                    trackRepositroy.GetTrackListByMediaType(_nodeEnum.ToString());
                }
                if (Application.Current==null)
                {
                    return;
                }
                //整理出ImageView的专辑大图显示，如果没有专辑图片直接显示默认图片
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The placeholder is created on the UI thread and only once; Movies and Videos
                    // share one resource image, TV shows use another, and every other category
                    // uses the album image.
                    if (DefaultArtworkImage == null)
                    {
                        if (_menuItem == MenuItemCategory.Movies || _menuItem == MenuItemCategory.Videos)
                        {
                            DefaultArtworkImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MediaMoviesShowImg")));
                        }
                        else if (_menuItem == MenuItemCategory.TVShows)
                        {
                            DefaultArtworkImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MediaTVShowImg")));
                        }
                        else
                        {
                            DefaultArtworkImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MediaAlbumShow")));
                        }
                    }
                }));

                int iCount = 0;
                if (trackRepositroy.TrackModelList.Count > 0)
                {
                    if (Application.Current==null)
                    {
                        return;
                    }
                    // Tracks with more artwork entries come first; counts 2, 0, 1 give the order
                    // 2, 1, 0, and because OrderByDescending is stable, ties keep repository
                    // order.
                    IOrderedEnumerable<TrackModel> ordered = trackRepositroy.TrackModelList.OrderByDescending(t => t.TrackItem.ArtworkList.Count());
                    int ii = 0;
                    foreach (var item in ordered)
                    {
                        // Every row starts with the placeholder; GetMediaItemArtWork later swaps
                        // in the track's own artwork.
                        item.ArtworkImg = DefaultArtworkImage;
                        if (Application.Current==null)
                        {
                            break;
                        }

                        // One Invoke per item keeps each Add on the UI thread and lets rows appear
                        // one by one.
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            MediaTrackList.Add(item);
                        }));
                        ii = ii + 1;
                    }

                    // The logged count is the repository's count, not the number of rows actually
                    // added before any early break.
                    iCount = trackRepositroy.TrackModelList.Count;
                }

                // IsHasData is assigned on the worker thread; Visible shows the no-data page.
                if (MediaTrackList == null || (MediaTrackList.Count == 0))
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
                if (Application.Current==null)
                {
                    return;
                }
                // StatisticalData reads MediaTrackList, so it runs on the UI thread after every
                // row has been added.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    StatisticalData();
                }));

                LogMessager.WriteInfo(_menuItem.ToString() + ": " + iCount + " items");
            }) { Name = "LoadMediaThread" }.Start();
        }

        /// <summary>
        /// 切换表格内容：加载单个曲目专辑
        /// </summary>
        /// <param name="trackModelItem"></param>
        public void GetMediaItemArtWork(TrackModel trackModelItem)
        {
            // Loads a row's artwork when asked and caches it in CacheArtworkImg, so later calls
            // only reassign the cached image. Null device or null row returns at once.
            var readDbFlag = false;
            if (_ipod == null || trackModelItem == null) return;
            if (trackModelItem.CacheArtworkImg != null)
            {
                if (Application.Current==null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        trackModelItem.ArtworkImg = trackModelItem.CacheArtworkImg;
                    }
                ));

                return;
            }
            // When CheckIos5below returns false the byte form is checked, otherwise the bitmap
            // form; the device database is read only when the checked field is empty.
            if (!ToolsHelperView.CheckIos5below(this._ipod))
            {
                if (trackModelItem.ArtworkByte == null) 
                    readDbFlag = true;
            }
            else
            {
                if (trackModelItem.ArtworkBitmap == null) 
                    readDbFlag = true;
            }

            if (readDbFlag) trackRepositroy.ReadTrackArtworkData(_ipod, trackModelItem);

            // No artwork in either form leaves the placeholder in place.
            if ((trackModelItem.ArtworkByte == null || trackModelItem.ArtworkByte.Length == 0) && trackModelItem.ArtworkBitmap == null) return;

            // A byte payload whose first byte is 0 is not decoded and keeps the placeholder; a
            // payload starting {0, 5, ...} returns here, while {7, 1, ...} goes on to decoding.
            if (trackModelItem.ArtworkByte != null && trackModelItem.ArtworkByte.Length > 0 && trackModelItem.ArtworkByte[0]==0)
            {
                return;
            }

            // Decoding runs on the calling thread; only the assignment to ArtworkImg is sent to
            // the UI thread.
            trackModelItem.CacheArtworkImg = ConvertTrackArtwork(trackModelItem);

           

            // A null conversion result leaves the cache empty, so the next call for this row tries
            // again.
            if (trackModelItem.CacheArtworkImg != null)
            {
                if (Application.Current==null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        trackModelItem.ArtworkImg = trackModelItem.CacheArtworkImg;
                    }
                        ));
            }
        }

        /// <summary>
        /// 转换Track对象集合里的每首曲目的专辑信息
        /// </summary>
        /// <param name="trackModel"></param>
        /// <returns></returns>
        private BitmapSource ConvertTrackArtwork(TrackModel trackModel)
        {
            // Bytes win over the bitmap when both are present; returns null when neither is
            // usable.
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length > 0)
            {
                return ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }
            else if (trackModel.ArtworkBitmap != null)
            {
                return ImageHelper.TransForm(trackModel.ArtworkBitmap);
            }

            return null;
        }

        /// <summary>
        /// 判断数据库是否有损坏
        /// </summary>
        /// <returns></returns>
        public bool CheckedMediaDamage()
        {
            // False when no device is loaded; otherwise the device's MediaDamage flag.
            if (_ipod == null) return false;

            return _ipod.MediaDamage;
        }

        #region  操作SQLite的各种方式

        /// <summary>
        /// 弹出数据库损坏修复工具窗
        /// </summary>
        public void DataBaesDamageMessage()
        {
            // Runs ProgramCaches.getInstence() on the UI thread; OnLoadDataEvent calls this when
            // CheckedMediaDamage reports damage.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgramCaches.getInstence();
            }));
        }

        #endregion

        #endregion



        #region  切换UI视图
        /// <summary>
        /// 切换视图：网格视图
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            // The unused view is Hidden rather than Collapsed, so in WPF it keeps its layout space
            // while invisible.
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Hidden;
        }

        /// <summary>
        /// 切换视图：平铺视图
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            // Mirror of the grid switch: the grid becomes Hidden and the tile view Visible.
            IsGridViewVisiable = Visibility.Hidden;
            IsTileViewVisiable = Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Counts and sums the sizes of the rows currently in MediaTrackList, giving zero and zero
        /// when it is empty; rows of 2,000 and 3,000 bytes give (2, 5000). It reads the bound
        /// collection, so callers run it through the dispatcher.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = this.menuItemModel.MenuItemName;

            int itemCount = 0;
            long totalSize = 0;
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                //获取影片媒体类型文件个数
                itemCount = MediaTrackList.Count;
                //获取影片媒体类型文件总大小
                totalSize = MediaTrackList.Sum(t => t.ByteCount);
            }

            this.StatisticalDatas(itemCount, totalSize);
        }

        #region 添加数据
        /// <summary>
        /// Starts an import. File paths come from a drag-and-drop (IsDropImport with
        /// DropFilePathes) or a multi-select file dialog filtered for the category; an
        /// ImportViewModel is then created and shown in a TransferExportControl through
        /// OnOpenTransferViewEvent.
        /// </summary>
        public override void AddData()
        {
            var ipodObject = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
            // With no device, progress 1 is reported so the host treats the operation as finished.
            if (ipodObject == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                OnTransferProgressEvent(1);
                return;
            }

            string[] filePaths = null;
            // A drop with null paths leaves filePaths null and falls into the empty check below,
            // which also clears IsDropImport.
            if (this.IsDropImport)
            {
                //拖放的文件路径集合
                if (this.DropFilePathes != null)
                {
                    filePaths = this.DropFilePathes;
                }
            }
            else
            {
                //添加文件路径集合
                string filter = GetMediaFilter();
                // An empty filter ends the import before any dialog opens.
                if (string.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                filePaths = ToolsHelperView.FileChooseDialog(filter, true);
            }

            if (filePaths == null || filePaths.Count() == 0)
            {
                this.IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // Going over the AddDataCount resource limit only shows a warning; the import below
            // still goes ahead with every chosen file.
            if (filePaths.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
            }
            LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", this.menuItemModel.ItemCategory, filePaths.Count()));

            //导入数据
            this.transferVM = new ImportViewModel(filePaths, this._menuItem, ipodObject,null);
            this.transferVM.ImportCompletedEvent += new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            this.transferVM.CloseExportViewEvent += new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            //启动SelectToolsWindow.xaml载入TransferViewControl.cs所属的数据模板。
            TransferExportControl subview = new TransferExportControl(this.menuItemModel);
            subview.DataContext = transferVM;
            OnOpenTransferViewEvent(subview);
        }

        /// <summary>
        /// Unsubscribes, drops the import view model and asks the host to close the transfer view.
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            this.transferVM.CloseExportViewEvent -= new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            this.transferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Runs when the whole import ends: unsubscribes from the per-track and completion events,
        /// clears the drop state, then calls Refresh so the new tracks are loaded from the device;
        /// the counts passed in are not used.
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (this.transferVM != null)
            {
                this.transferVM.ImportTrackCompletedEvent -= new ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);
                this.transferVM.ImportCompletedEvent -= new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            if (this.IsDropImport) this.DropFilePathes = null;
            this.IsDropImport = false;

            this.Refresh();
        }

        /// <summary>
        /// Per-track hook: wraps the imported Track in a TrackModel and appends it on the UI
        /// thread; after an Add the count is at least one, so IsHasData becomes Collapsed.
        /// </summary>
        public void transferVM_ImportTrackCompletedEvent(Track track)
        {
            if (track!=null)
            {
                if (Application.Current==null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    TrackModel trackModel = new TrackModel(track);
                    MediaTrackList.Add(trackModel);
                    if (MediaTrackList.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                }));
            }
        }
        #endregion

        #region 导出iTune数据
        /// <summary>
        /// 传到iTune
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", this.menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            // GetOperationItems returns null for an empty selection; progress 1 signals the host
            // that there is nothing to do.
            var exportItemList = GetOperationItems(isAllExport);
            if (exportItemList == null || exportItemList.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }

            if (this._ipod != null)
            {
                // Byte-level copy progress goes through FileSystem_FileCopyProgress for the length
                // of the export and is detached afterwards.
                this._ipod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            var exportManager = new ExportToiTunesManager(this.menuItemModel);
            if (exportManager.CheckDataToiTunes())
            {
                exportManager.TransferFileInfoEvent += new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                exportManager.TransferResultEvent += new ExportToiTunesManager.TransferResultHandler(exportManager_TransferResultEvent);
                for (int i = 0; i < exportItemList.Count; i++)
                {
                    var trackItem = exportItemList[i];
                    // Once IsSkip is set, every remaining item is recorded as skipped instead of
                    // exported.
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(trackItem.Name);
                        continue;
                    }
                    CheckSuspendThread();
                    if (trackItem.TrackItem != null)
                    {
                        var exitValue = exportManager.ExportMediaToiTunes(trackItem.TrackItem.AvailablePath, trackItem.TrackItem.AvailableName, trackItem.TrackItem.Extension, trackItem.AlbumName, trackItem.Artist);
                        // On a return of -39 the current and every later item are recorded as
                        // skipped with the Ex_Op_NoDiskSpaceSkip_ToPCiTunes key, and the loop
                        // ends; with 5 items and -39 at index 2, items 2, 3 and 4 are recorded.
                        if (exitValue == -39)
                        {
                            for (int j = i; j < exportItemList.Count(); j++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                    }
                }
                exportManager.TransferFileInfoEvent -= new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                exportManager.TransferResultEvent -= new ExportToiTunesManager.TransferResultHandler(exportManager_TransferResultEvent);
            }
            else
            {
                // When CheckDataToiTunes fails, nothing is exported and every item is recorded as
                // failed with the Ex_Op_InitiTuensAppFail_ToiTunes key.
                for (int i = 0; i < exportItemList.Count; i++)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(exportItemList[i].Name, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }
            if (this._ipod != null)
            {
                this._ipod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            // The success count comes from the export manager's own tally.
            successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", this.successCount, this.menuItemModel.MenuItemName));
            OnTransferCountEvent(this.successCount, this.totalCount);

            RecoveryInitStatus();

            _selectTrackList = null;
            exportManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// The manager reports its running success count; divided by totalCount it gives the
        /// fraction done, so 3 of 12 gives 0.25, and because successCount is a double the division
        /// keeps the fraction.
        /// </summary>
        private void exportManager_TransferResultEvent(double successCount)
        {
            double percentage = successCount / totalCount;
            OnTransferProgressEvent(percentage);
        }
        #endregion

        #region 导出到pc
        /// <summary>
        /// 传到pc
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            this.isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            var ipodObject = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
            if (ipodObject == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                OnTransferProgressEvent(1);
                return;
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", this.menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            IEnumerable<TrackModel> exportItemList = this.GetOperationItems(isAllExport);

            if (exportItemList == null || exportItemList.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }

            DateTime dtBefor = DateTime.Now;

            var exportManager = new ExportToPCManager(this.menuItemModel, ipodObject);
            // An empty ExportFolder from the manager ends the export and reports (-1, -1) through
            // OnTransferCountEvent.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                this.isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                this.isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }
            // A drag-export folder, when set, replaces the folder the manager chose; this happens
            // after the folder check above.
            if (IsDragExport && !String.IsNullOrEmpty(DragExportFolderPath))
            {
                exportManager.ExportFolder = DragExportFolderPath;
            }

            if (ipodObject != null)
            {
                ipodObject.FileSystem.FileCopyProgress += new FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            exportManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);

            // The settings singleton is read once, so the keep-date choice is fixed for the whole
            // run.
            var settine = SettingModel.GetInstance();
            LogMessager.WriteInfo("IsKeepSourceDate:" + settine.IsKeepSourceDate);

            // Copied to a list for indexed access inside the loop.
            var itemList = exportItemList.ToList();
            LogMessager.WriteInfo("exportItemList count:" + itemList.Count);

            for (int i = 0; i < itemList.Count(); i++)
            {
                var trackItem = itemList[i];
                if (this.IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(trackItem.Name);
                    continue;
                }
                CheckSuspendThread();
                if (i > exportItemList.Count())
                {
                    for (int j = i; j < itemList.Count(); j++)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(itemList[j].Name);
                    }
                    break;
                }
                if (itemList[i].TrackItem != null)
                {
                    int exitValue = 0;
                    // With IsKeepSourceDate the create-time export variant is used with DateAdded,
                    // falling back to the current time when DateAdded is null.
                    if (settine.IsKeepSourceDate)
                    {
                        DateTime addedTime = DateTime.Now;
                        if (itemList[i].TrackItem.DateAdded != null)
                        {
                            addedTime = itemList[i].TrackItem.DateAdded.DateTime;
                        }
                        exitValue = exportManager.ExportToPCFromDeviceHoldCreateTime((itemList[i].TrackItem).AvailablePath, itemList[i].TrackItem.AvailableName, itemList[i].TrackItem.Extension, addedTime);
                    }
                    else
                    {
                        exitValue = exportManager.ExportToPCFromDevice((itemList[i].TrackItem).AvailablePath, itemList[i].TrackItem.AvailableName, itemList[i].TrackItem.Extension);
                    }
                    // A return of -39 marks the current and every later item as skipped with the
                    // Ex_Op_NoDiskSpaceSkip_ToPCiTunes key and ends the loop.
                    if (exitValue == -39)
                    {
                        for (int j = i; j < itemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(itemList[j].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }
            }

            if (ipodObject != null)
            {
                ipodObject.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            exportManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            // Progress 1 is sent even if the loop stopped early.
            this.OnTransferProgressEvent(1);

            //获取系统的时间，判断导出过程消耗的时间长短
            DateTime dtAfter = DateTime.Now;

            successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
            this.OnTransferCountEvent(this.successCount, this.totalCount);

            RecoveryInitStatus();

            _selectTrackList = null;
            exportManager = null;

            //计算消耗时间
            TimeSpan t1 = new TimeSpan(dtBefor.Ticks);

            TimeSpan t2 = new TimeSpan(dtAfter.Ticks);

            // Duration() makes the difference positive whatever the subtraction order; a start at
            // 100 s and an end at 103.5 s logs 3.5.
            TimeSpan t3 = t1.Subtract(t2).Duration();

            LogMessager.WriteInfo("Export Time:" + t3.TotalSeconds);

            LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Forwards each file name from an export manager to the base transfer event; the PC,
        /// iTunes and Android export paths all use it.
        /// </summary>
        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds each copied chunk to copySize and reports copySize over totalSize, the total
        /// GetOperationItems summed from the items' FileSize.ByteCount.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double percentage = copySize / totalSize;
            OnTransferProgressEvent(percentage);
        }

        public override void ImportToDevice()
        {

        }

        #endregion

        #region  刷新/查找/删除数据
        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            if (!this.isRefresh)
            {
                new Thread(() =>
                {
                    IsDataLoading = Visibility.Visible;
                    this.isRefresh = true;
                    trackRepositroy.RefreshData(this._ipod);
                    InitMediaData(this._menuItem);
                    SwitchMediaDataContent();
                    this.isRefresh = false;
                }) { Name = "RefreshThread" }.Start();
            }
        }

        //切换media数据加载视图后操作：1：统计菜单栏个数。2显示信息状态。3：判断媒体库是否损坏
        private void OnLoadDataEvent()
        {
            // Refreshes the repository, starts the list rebuild and then, on the UI thread, opens
            // the repair tool if the device reports a damaged media database.
            trackRepositroy.RefreshData(this._ipod);
            this.SwitchMediaDataContent();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (CheckedMediaDamage())
                {
                    DataBaesDamageMessage();
                }
            }));
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            GetSelectTracks();

            string msgBoxContent = "";
            if (deleteTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            else if (deleteTrackList.Count == 1)
            {
                // One selected track gets the singular confirmation text; several get the plural
                // one.
                msgBoxContent = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                msgBoxContent = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }

            bool result = ToolsHelperView.OpenConfirmWindow(msgBoxContent, ButtonType.OkCancel, false, "", ImageType.Alert);
            if (result)
            {
                this.successCount = 0;
                this.OperateType = 1;
                // The completion handler is attached only for the duration of the DeleteMedia call
                // and detached as soon as it returns.
                var deleteM = new DeleteDataManager();
                deleteM.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                deleteM.DeleteMedia(this.deleteTrackList, this._nodeEnum);
                deleteM.ProcedureCompeleteEvent -= new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
            }
            return true;
        }

        /// <summary>
        /// After deletion: recounts on the UI thread, reloads the repository's device data, then
        /// Refresh rebuilds the list.
        /// </summary>
        private void deleteM_ProcedureCompeleteEvent()
        {
            this.OperateType = 0;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                StatisticalData();
            }));
            if (trackRepositroy != null)
            {
                trackRepositroy.InitDeviceMediaData(this._ipod);
            }
            this.Refresh();
        }

        /// <summary>
        /// Removes the row whose TrackItem.DBId matches and updates IsHasData; the lookup runs on
        /// the calling thread and only the Remove is sent to the UI thread.
        /// </summary>
        private void deleteM_RemoveCollectionEvent(long TrackDBId)
        {
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                var model = MediaTrackList.FirstOrDefault(m => m.TrackItem.DBId == TrackDBId);
                if (model != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MediaTrackList.Remove(model);
                    }));
                    if (MediaTrackList != null)
                    {
                        if (MediaTrackList.Count == 0)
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
                }
            }
        }

        /// <summary>
        /// 添加选中项到播放列表
        /// </summary>
        /// <param name="playlistID"></param>
        public void AddTracksToPlaylist(long playlistID)
        {
            if (playlistID == 0) return;
            this._selPlaylistID = playlistID;

            this._selectTrackList = MediaTrackList.Where(p => p.IsSelected == true);
            if (this._selectTrackList != null && this._selectTrackList.Count() > 0)
            {
                this.deleteWindow = new DeletingWaitWindow(LanguageResManager.GetResourceValue("Playlist_id_9"));
                this.deleteWindow.LoadSucessEvent += new DeletingWaitWindow.LoadSuccessHandler(AddTrackToPlaylist_LoadSucessEvent);
                this.deleteWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
                this.deleteWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.deleteWindow.ShowDialog();
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// Gathers the selected Track entities on a new thread and hands them to PlaylistManager
        /// with the chosen id; IsSkip stops gathering early, and the tracks gathered so far are
        /// still added.
        /// </summary>
        private void AddTrackToPlaylist_LoadSucessEvent()
        {
            this.deleteWindow.LoadSucessEvent -= new DeletingWaitWindow.LoadSuccessHandler(AddTrackToPlaylist_LoadSucessEvent);
            this.playlistManager = new PlaylistManager(deleteWindow);
            new Thread(() =>
            {
                List<Track> selectTracks = new List<Track>();
                foreach (TrackModel item in this._selectTrackList)
                {
                    if (this.IsSkip)
                    {
                        break;
                    }
                    CheckSuspendThread();
                    selectTracks.Add(item.TrackItem);
                }
                // Subscribing before AddTrackToPlaylistAlbum ensures the completion callback is in
                // place when the work finishes.
                this.playlistManager.ProcedureCompeleteEvent += new PlaylistManager.ProcedureCompeleteHandler(addTrackToPlaylist_ProcedureCompeleteEvent);
                this.playlistManager.AddTrackToPlaylistAlbum(selectTracks, this._selPlaylistID);
            }) { Name = "AddTrackToPlaylistThread" }.Start();
        }

        /// <summary>
        /// Detaches and drops the manager, then stops the wait window's animation and closes it on
        /// the UI thread, which ends the ShowDialog call in AddTracksToPlaylist.
        /// </summary>
        private void addTrackToPlaylist_ProcedureCompeleteEvent()
        {
            if (playlistManager != null)
            {
                playlistManager.ProcedureCompeleteEvent -= new PlaylistManager.ProcedureCompeleteHandler(addTrackToPlaylist_ProcedureCompeleteEvent);
                playlistManager = null;
            }
            if (Application.Current==null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new System.Action(
            () =>
            {
                if (this.deleteWindow != null)
                {
                    this.deleteWindow.StopAnimation();
                    this.deleteWindow.Close();
                }
            }
            ));
        }

        /// <summary>
        /// 获取当前已经选中的项数
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0) return 0;
            this._selectTrackList = MediaTrackList.Where(m => m.IsSelected == true);
            if (this._selectTrackList != null && this._selectTrackList.Count() > 0)
            {
                return this._selectTrackList.Count();
            }
            return 0;
        }

        #endregion

        #region  基本方法
        /// <summary>
        /// Picks the items an export works on: every repository track for the node when isAllItem
        /// is true, else the selected rows. Unregistered copies are capped at
        /// ProgramValidTools.FreeItems by taking the first entries and setting IsExceedLimit; 25
        /// tracks with a limit of 20 give items 0 to 19. Returns null rather than an empty list.
        /// </summary>
        private List<TrackModel> GetOperationItems(bool isAllItem)
        {
            List<TrackModel> exportTrackList = null;
            if (isAllItem)
            {
                // GetTrackListByMediaType is called before TrackModelList is read.
                trackRepositroy.GetTrackListByMediaType(_nodeEnum.ToString());
                //Check Is Register
                if (!SoftwareInfo.IsRegister)
                {
                    var limit = ProgramValidTools.getInstance();
                    if (trackRepositroy.TrackModelList.Count > limit.FreeItems)
                    {
                        limit.IsExceedLimit = true;
                        exportTrackList = trackRepositroy.TrackModelList.GetRange(0, limit.FreeItems);
                    }
                    else
                    {
                        // Under the limit, the repository's own list is returned, the same object
                        // rather than a copy.
                        exportTrackList = trackRepositroy.TrackModelList;
                    }
                }
                else
                {
                    exportTrackList = trackRepositroy.TrackModelList;
                }
            }
            else
            {
                var selectTracks = MediaTrackList.Where(m => m.IsSelected == true).ToList();
                if (selectTracks != null)
                {
                    //Check Is Register
                    if (!SoftwareInfo.IsRegister)
                    {
                        var limit = ProgramValidTools.getInstance();
                        if (selectTracks.Count() > limit.FreeItems)
                        {
                            limit.IsExceedLimit = true;
                            exportTrackList = selectTracks.GetRange(0, limit.FreeItems);
                        }
                        else
                        {
                            exportTrackList = selectTracks;
                        }
                    }
                    else
                    {
                        exportTrackList = selectTracks;
                    }
                }
            }
            if (exportTrackList != null && exportTrackList.Count > 0)
            {
                this.totalCount = exportTrackList.Count;
                for (int i = 0; i < exportTrackList.Count; i++)
                {
                    // Uses += rather than =, so callers zero totalSize first; each export method
                    // does so before calling here.
                    this.totalSize += exportTrackList[i].TrackItem.FileSize.ByteCount;
                }
                LogMessager.WriteInfo("Total Size:" + this.totalSize + " Total Count:" + this.totalCount);
                return exportTrackList;
            }
            return null;
        }

        public string GetMediaFilter()
        {
            // DeviceInfo is read from _ipod with no null check, so this needs a loaded device; the
            // filter depends on category and video support.
            bool supportVideo = this._ipod.DeviceInfo.IsSupportVideo;
            return ToolsHelperView.GetMediaFilter(this._menuItem, supportVideo);
        }
        #endregion

        #region  刷新内存DB的专辑数据
        private void RefreshMediaArtwork(bool isNotReadDB)
        {
            // Runs the device artwork refresh on an unnamed worker thread and returns at once;
            // isNotReadDB is passed straight to RefreshArtWork.
            Thread loadingThread = new Thread(() =>
            {
                if (this._ipod != null)
                {
                    this._ipod.RefreshArtWork(isNotReadDB);
                }
            });
            loadingThread.Start();
        }
        #endregion

        private void GetSelectTracks()
        {
            // Cleared first so repeated deletes do not add up; filled with the Track entities of
            // the rows selected at call time.
            deleteTrackList.Clear();
            _selectTrackList = MediaTrackList.Where(t => t.IsSelected == true);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                foreach (TrackModel model in _selectTrackList)
                {
                    deleteTrackList.Add(model.TrackItem);
                }
            }
        }

        #region   ios to android
        /// <summary>
        /// Stages tracks for transfer to an Android device by exporting them into Temp under
        /// RecoverySingle's export path, in a subfolder named by category, then returns the path of
        /// every file found there. exportCount gets the number of items chosen, which can differ
        /// from the returned count if items were skipped. With an empty export path nothing is
        /// exported and the list is empty.
        /// </summary>
        public List<string> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            var list = new List<string>();
            var path = RecoverySingle.CreateInstence().ExportPath;
            var exportFolder = "";
            if (!string.IsNullOrEmpty(path))
            {
                // An export path of C:\Out with the Movies category gives C:\Out\Temp\Movies.
                exportFolder = Path.Combine(path, "Temp");
                exportFolder = Path.Combine(exportFolder, this.menuItemModel.ItemCategory.ToString());
                // Existing files are deleted so that only this run's files are returned.
                if (Directory.Exists(exportFolder))
                {
                    ToolsHelperView.DeleteFolderFiles(exportFolder);
                }
                if (!Directory.Exists(exportFolder))
                {
                    Directory.CreateDirectory(exportFolder);
                }
            }
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;

            // A null from GetOperationItems becomes an empty list, so exportCount is 0.
            var exportItemList = (GetOperationItems(isAllItem) ?? new List<TrackModel>()).ToList();
            exportCount = exportItemList.Count();
            if (!string.IsNullOrEmpty(exportFolder) && Directory.Exists(exportFolder))
            {
                var manager = new Export.IOSToAndroidExportIOSDataManager(this._ipod);
                if (this._ipod != null)
                {
                    this._ipod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(ExportIOSData_FileCopyProgress);
                }
                manager.TransferFileInfoEvent += new Export.IOSToAndroidExportIOSDataManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                LogMessager.WriteInfo("exportItemList count:" + exportItemList.Count());
                for (int i = 0; i < exportItemList.Count(); i++)
                {
                    if (this.IsSkip)
                    {
                        // Skipped items here are recorded by TrackItem.AvailableName, not by the
                        // row Name used in the PC and iTunes exports.
                        ResultDataManager.getInstence().AddSkipToCollection(exportItemList[i].TrackItem.AvailableName);
                        continue;
                    }
                    CheckSuspendThread();

                    if (i > exportItemList.Count())
                    {
                        for (int j = i; j < exportItemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].TrackItem.AvailableName);
                        }
                        break;
                    }
                    var exitValue = manager.ExportToPCFromDevice(exportItemList[i].TrackItem.AvailablePath, exportItemList[i].TrackItem.AvailableName, exportItemList[i].TrackItem.Extension, exportFolder);
                    // A return of -39 marks the current and every later item as skipped with the
                    // Ex_Op_NoDiskSpaceSkip_ToPCiTunes key and ends the loop.
                    if (exitValue == -39)
                    {
                        for (int j = i; j < exportItemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].TrackItem.AvailableName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }
                if (this._ipod != null)
                {
                    this._ipod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(ExportIOSData_FileCopyProgress);
                }
                manager.TransferFileInfoEvent -= new Export.IOSToAndroidExportIOSDataManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                RecoveryInitStatus();
                // Paths are those returned by Directory.GetFiles, each starting with exportFolder.
                var files = Directory.GetFiles(exportFolder);
                if (files != null && files.Length > 0)
                {
                    foreach (var item in files)
                    {
                        list.Add(item);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get IOS To Android {0} data to device,data count:{1}", this.menuItemModel.MenuItemName, list.Count));
            return list;
        }

        private void ExportIOSData_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            // Same running total as FileSystem_FileCopyProgress but multiplied by 100, so this
            // export reports percent rather than a fraction.
            double percentage = ((copySize / totalSize) * 100);
            OnTransferProgressEvent(percentage);
        }

        public void RebootDevice()
        {
            // Acts only for an iOS device with an iPhoneObject, calling
            // InitRestartDeviceSpringBoard(true) and then CloseRestartDeviceconnect in that order.
            if (this._ipod != null && this._ipod.DeviceInfo.IsIosDevice && this._ipod.iPhoneObject != null)
            {
                this._ipod.iPhoneObject.InitRestartDeviceSpringBoard(true);
                this._ipod.iPhoneObject.CloseRestartDeviceconnect();
            }
        }
        #endregion


        #region  按关键字筛选技术支持

        /// <summary>
        /// Filters MediaTrackList by a substring match on Name, Artist or AlbumName, run against a
        /// snapshot of the full list. IsSelected is copied to IsSearchSelected and back on each
        /// rebuild, so checkmarks survive filtering. An empty search restores the full list, drops
        /// the snapshot and returns true; otherwise the result says whether anything matched.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            // The snapshot is taken only when none exists, so each new search filters the full
            // list rather than the last result.
            if (CachesMedia == null)
            {
                CachesMedia = MediaTrackList.ToList();
            }
            if (Application.Current==null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesMedia != null && CachesMedia.Count > 0)
                {
                    foreach (var model in CachesMedia)
                    {
                        model.IsSearchSelected = model.IsSelected;
                    }
                }
                //如果没有值，则将该列表重新填充后返回。
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    MediaTrackList.Clear();
                    foreach (var trackModel in CachesMedia)
                    {
                        trackModel.IsSelected = trackModel.IsSearchSelected;
                        MediaTrackList.Add(trackModel);
                    }
                    // Dropped so the next search takes a fresh snapshot that includes any rows
                    // added since.
                    CachesMedia = null;
                    //判断数据集合里是否存在数据，如果不存在则提示用户无数据。
                    if (MediaTrackList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }));
                return true;
            }
            //将缓存List中的每一个属性域中是否包含关键词，包含的放入到列表中，以便显示过滤单个字段的对象列表数据。
            var searchTracks = CachesMedia.FindAll(
                delegate (TrackModel b)
                {
                    // The track fields and searchContent are both lowered, so matching ignores case.
                    return b.Name.ToLower().Contains(searchContent.ToLower())
                        || b.Artist.ToLower().Contains(searchContent.ToLower())
                        || b.AlbumName.ToLower().Contains(searchContent.ToLower());
                }

                );
            if (searchTracks != null && searchTracks.Count > 0)
            {
                foreach (var model in searchTracks)
                {
                    model.IsSearchSelected = model.IsSelected;
                }
                //将数据加载到数据集合里，以便显示全部相符合的数据模型对象。
                if (Application.Current!=null)
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        MediaTrackList.Clear();
                        foreach (var trackModel in searchTracks)
                        {
                            trackModel.IsSelected = trackModel.IsSearchSelected;
                            MediaTrackList.Add(trackModel);
                        }
                    }));
                }
            }
            else
            {
                // No match leaves the bound list empty, and the check below returns false.
                MediaTrackList.Clear();
            }

            //判断数据集合里是否存在数据，如果不存在则提示用户无数据。
            if (MediaTrackList != null && MediaTrackList.Count > 0)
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

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }

        #endregion

    }
}
