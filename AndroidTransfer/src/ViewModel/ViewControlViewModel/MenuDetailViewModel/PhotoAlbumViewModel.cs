/*
 * Drives the photo-album page for one connected device. It reads albums from the device's photo
 * database into PhotoAlbumList and loads the chosen album's photos into PhotosInAlbum on a
 * background thread. It also exports, imports, deletes and previews photos. Loading starts in the
 * constructor through InitPhotoData, and Refresh repeats it on a worker thread after imports or
 * deletes finish; collection changes are marshalled through Application.Current.Dispatcher, while
 * visibility flags are set straight from worker threads. Selection flows through GetSelectCount
 * into _selectPhotoList, which the delete, export and to-device paths then read, and inherited
 * counters such as totalSize and copySize feed the progress events.
 */
using AndroidTransfer.Export;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.View.Windows;
using CalrivioLib.Parsers.Photo;
using SyncLibrary;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.Photo;
using ToolsHelper.SysLog;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using SyncLibrary.Converter.FFMPEGEncoderAsync;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using ToolsHelper.RegisterInfo;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class PhotoAlbumViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region 标志参数

        /// <summary>
        /// Placeholder thumbnail, built once on the UI thread in LoadPhotoDataToView and shared by
        /// every new photo row until ReadImgThumbnailData swaps in the real image.
        /// </summary>
        private BitmapImage _defaultPhotoImage;

        public bool IsRefreshLoad
        {
            get { return _isRefreshLoad; }
            set { _isRefreshLoad = value; }
        }
        /// <summary>
        /// Set true by InitPhotoData and at the start of LoadPhotoDataToView; cleared only after
        /// every row of an album has been added.
        /// </summary>
        private bool _isRefreshLoad;

        /// <summary>
        /// Paths recorded during a GIF export of live photos; after the export loop each one is
        /// handed to Tools.TryDeleteFile.
        /// </summary>
        private List<string> _currConvertFilePath;
        /// <summary>
        /// Title of the album last chosen in SwitchAlbumPhoto or created in the add-album dialog.
        /// The single-album export uses it as the target folder name, and GetOperationItems may
        /// strip its spaces.
        /// </summary>
        private string _selectAlbumName = "";

        /// <summary>
        /// Key of the album last passed to SwitchAlbumPhoto.
        /// </summary>
        private int _selectKey;

        /// <summary>
        /// Serializes album-photo loader threads so that only one fills PhotosInAlbum at a time.
        /// </summary>
        private readonly object _switchLoadLock = new object();
        /// <summary>
        /// Raised with Interlocked.Increment on every SwitchAlbumPhoto call. A loader compares its
        /// own number against it to tell whether a newer album choice has taken its place.
        /// </summary>
        private int _switchLoadVersion;

        /// <summary>
        /// Photos of the currently shown album. Each loader thread replaces it, SwitchAlbumPhoto
        /// empties it first, and the constructor reads it for the menu count and size.
        /// </summary>
        private List<CalrivioLib.Parsers.Photo.NewPhoto> _cacheAlbumPhotos;
        /// <summary>
        /// Photo objects behind the selected rows, rebuilt by GetSelectCount only when at least one
        /// row is selected. Delete, GetOperationItems and the export paths read it, and the
        /// single-album export sets it to null when done.
        /// </summary>
        private List<CalrivioLib.Parsers.Photo.NewPhoto> _selectPhotoList;
        /// <summary>
        /// Photo database for this device serial, set by ReadPhotoDataBase and replaced by Refresh.
        /// Every read, thumbnail fetch and delete goes through it, and SwitchAlbumPhoto does
        /// nothing while it is null.
        /// </summary>
        private PhotoDataAccess _photoDataAccess;
        /// <summary>
        /// FFmpeg wrapper, created on the first live photo of a single-album export and set back to
        /// null once that export's loop ends.
        /// </summary>
        private ConvertEncoder convertEncoder;

        /// <summary>
        /// Photo IDs appended by GetSelectTracks.
        /// </summary>
        private List<int> deletePhotoList = new List<int>();

        /// <summary>
        /// Busy indicator for the photo pane: a LoadingControl while IsRightDataLoading is Visible,
        /// and null otherwise.
        /// </summary>
        private UserControl _rightLoadingControl;
        public UserControl RightLoadingControl
        {
            get { return _rightLoadingControl; }
            set { _rightLoadingControl = value; OnPropertyChanged("RightLoadingControl"); }
        }

        /// <summary>
        /// Layout flag read by the loaders: when true the tile view is shown, when false the grid
        /// view. Both switch methods toggle it rather than set it.
        /// </summary>
        private bool isGridView = true;

        /// <summary>
        /// 左侧Button的可见参数
        /// </summary>
        private Visibility _addAlbumBtnVisual = Visibility.Collapsed;
        public Visibility AddAlbumBtnVisual
        {
            get { return _addAlbumBtnVisual; }
            set { _addAlbumBtnVisual = value; OnPropertyChanged("AddAlbumBtnVisual"); }
        }

        /// <summary>
        /// 右侧是否显示
        /// </summary>
        private Visibility _isGridViewVisiable = Visibility.Collapsed;
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set { _isGridViewVisiable = value; OnPropertyChanged("IsGridViewVisiable"); }
        }
        /// <summary>
        /// 右侧是否显示
        /// </summary>
        private Visibility _isTileViewVisiable = Visibility.Collapsed;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set { _isTileViewVisiable = value; OnPropertyChanged("IsTileViewVisiable"); }
        }
        /// <summary>
        /// 分割线是否显示
        /// </summary>
        private Visibility _isShowSplitter = Visibility.Collapsed;
        public Visibility IsShowSplitter
        {
            get { return _isShowSplitter; }
            set { _isShowSplitter = value; OnPropertyChanged("IsShowSplitter"); }
        }

        /// <summary>
        /// 原数据不包含任何具有指定匹配条件的元素
        /// </summary>
        private Visibility _isNoPhotoData = Visibility.Collapsed;
        public Visibility IsNoPhotoData
        {
            get { return _isNoPhotoData; }
            set { _isNoPhotoData = value; OnPropertyChanged("IsNoPhotoData"); }
        }

        private bool _alreadyLoad;
        public bool AlreadyLoad
        {
            get { return _alreadyLoad; }
            set { _alreadyLoad = value; }
        }

        private double _itemPhotoWidth = 140;
        public double ItemPhotoWidth
        {
            get { return _itemPhotoWidth; }
            set { _itemPhotoWidth = value; }
        }
        private double _itemPhotoHeight = 140;
        public double ItemPhotoHeight
        {
            get { return _itemPhotoHeight; }
            set { _itemPhotoHeight = value; }
        }

        private double _vwpItemWidth = 152;
        public double VwpItemWidth
        {
            get { return _vwpItemWidth; }
            set { _vwpItemWidth = value; OnPropertyChanged("VwpItemWidth"); }
        }
        private double _vwpItemHeight = 152;
        public double VwpItemHeight
        {
            get { return _vwpItemHeight; }
            set { _vwpItemHeight = value; OnPropertyChanged("VwpItemHeight"); }
        }

        private bool _isAllowDrop = true;
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set { _isAllowDrop = value; OnPropertyChanged("IsAllowDrop"); }
        }
        /// <summary>
        /// Worker threads set this directly. The setter then creates or drops RightLoadingControl
        /// through SetRightLoadingControlToView, so the indicator follows the flag.
        /// </summary>
        private Visibility _isRightDataLoading;
        public Visibility IsRightDataLoading
        {
            get { return _isRightDataLoading; }
            set
            {
                _isRightDataLoading = value;
                OnPropertyChanged("IsRightDataLoading");
                if (_isRightDataLoading == Visibility.Visible)
                {
                    SetRightLoadingControlToView(true);
                }
                else
                {
                    SetRightLoadingControlToView(false);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke, so the caller waits until
        /// the control exists or is gone. An existing LoadingControl is reused when shown again,
        /// and with no running Application nothing changes.
        /// </summary>
        private void SetRightLoadingControlToView(bool isLoaded)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (isLoaded)
                {
                    if (RightLoadingControl == null)
                    {
                        RightLoadingControl = new LoadingControl();
                    }
                }
                else
                {
                    RightLoadingControl = null;
                }
            }));
        }

        #endregion 标志参数

        #region PhotoAlbumModel

        /// <summary>
        /// Albums shown on the left. ReadPhotoDataBase fills it on the UI thread with only the
        /// albums that hold photos, and the add-album dialog appends to it.
        /// </summary>
        private ObservableCollection<PhotoAlbumModel> _photoAlbumList = new ObservableCollection<PhotoAlbumModel>();
        public ObservableCollection<PhotoAlbumModel> PhotoAlbumList
        {
            get { return _photoAlbumList; }
            set
            {
                _photoAlbumList = value;
                OnPropertyChanged("PhotoAlbumList");
            }
        }
        /// <summary>
        /// Rows for the selected album, newest first. Every add and clear goes through the
        /// dispatcher because the loaders run on worker threads.
        /// </summary>
        private ObservableCollection<PhotoItemViewModel> _photosInAlbum = new ObservableCollection<PhotoItemViewModel>();

        public ObservableCollection<PhotoItemViewModel> PhotosInAlbum
        {
            get { return _photosInAlbum; }
            set
            {
                _photosInAlbum = value;
                OnPropertyChanged("PhotosInAlbum");
            }
        }
        #endregion PhotoAlbumModel

        #region PhotoAlbumCommand

        private ICommand _addAlbumCommand;
        /// <summary>
        /// Each read of the getter builds a new RelayCommand that opens the add-album dialog.
        /// </summary>
        public ICommand AddAlbumCommand
        {
            get
            {
                return new RelayCommand(param => this.AddPhotoAlbumCommand());
            }
            set
            {
                _addAlbumCommand = value;
                this.OnPropertyChanged("AddAlbumCommand");
            }
        }

        private ICommand _deleteAlbumCommand;
        /// <summary>
        /// Each read of the getter returns a fresh RelayCommand that calls DeletePhotoAlbumCommand.
        /// </summary>
        public ICommand DeleteAlbumCommand
        {
            get
            {
                return new RelayCommand(param => this.DeletePhotoAlbumCommand());
            }
            set
            {
                _deleteAlbumCommand = value;
                this.OnPropertyChanged("DeleteAlbumCommand");
            }
        }
        #endregion PhotoAlbumCommand

        //用于Delete重构的类
        DeleteDataManager delDataManager;

        #region PhotoAlbumViewModel

        /// <summary>
        /// Builds the no-data pane bound to the add-album command, then runs the full album load on
        /// the calling thread before returning.
        /// </summary>
        public PhotoAlbumViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Drop import is turned off for these three categories by writing the backing field,
            // so no change notice fires while the object is still being built.
            if (menuItemModel.ItemCategory == MenuItemCategory.PhotoShare ||
                menuItemModel.ItemCategory == MenuItemCategory.Panoramas ||
                menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts)
            {
                _isAllowDrop = false;
            }

#region 创建右侧无数据View

            //创建右侧无数据View
            CreateNoDataControl(AddAlbumCommand);

#endregion 创建右侧无数据View
            InitPhotoData();

            // The menu count and total byte size are overwritten from the photo cache only when
            // the cache was filled by the time InitPhotoData returned. Otherwise the album-count
            // sum from ReadPhotoDataBase stands.
            if (_cacheAlbumPhotos != null)
            {
                menuItemModel.CountNumber = _cacheAlbumPhotos.Count;
                menuItemModel.FileSize = _cacheAlbumPhotos.Sum((NewPhoto s) => s.FileSize);
            }
        }

#endregion PhotoAlbumViewModel

        #region InitPhotoData

        /// <summary>
        /// Shared load sequence for the constructor and Refresh: reset the count and show the
        /// loading state, read the albums, then re-enable the detail tools and report the count
        /// with a size of zero. It runs on whatever thread calls it, and the visibility setters are
        /// called straight from that thread.
        /// </summary>
        private void InitPhotoData()
        {
            menuItemModel.CountNumber = 0;
            IsDataLoading = Visibility.Visible;
            IsHasData = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Collapsed;
            IsGridViewVisiable = Visibility.Collapsed;
            _isRefreshLoad = true;
            UpdateLoadDataProgress();
            ReadPhotoDataBase();

            SetDetailToolsBtnEnable(true);
            StatisticalDatas(menuItemModel.CountNumber, (long)0);
            LoadComplete();
        }

#region ReadPhotoDataBase

        /// <summary>
        /// Looks up the device and its photo database, picks the albums for this menu category,
        /// totals their photo counts into CountNumber and fills PhotoAlbumList on the UI thread.
        /// Without a running Application it returns right after the device lookup. Without a
        /// database, nothing happens after the list is cleared.
        /// </summary>
        private void ReadPhotoDataBase()
        {
                string serial = menuItemModel.SerialNo;
                _ipod = CIPodManager.getInstence().GetCIPodByKey(serial);
                if (Application.Current == null)
                {
                    return;
                }
                // Invoke blocks until the count is zeroed and the old albums are removed, so the
                // additions below never mix with entries from a previous load.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    menuItemModel.CountNumber = 0;
                    if (PhotoAlbumList != null)
                    {
                        PhotoAlbumList.Clear();
                    }
                }));
                var photomanager = PhotoManage.getInstence();
                _photoDataAccess = photomanager.GetPhotoDataAccess(serial);
                if (_photoDataAccess != null)
                {
                    List<NewPhotoAlbum> itemsAlbum = null;
                    // The category decides the album set. PhotoShare takes user albums,
                    // PhotoBursts asks for burst albums, and MyAlbums takes smart albums of the
                    // normal customer type. Any other category leaves the set null, which leads to
                    // the no-data branch. Only MyAlbums shows the add-album button.
                    switch (menuItemModel.ItemCategory)
                    {
                        case Utilities.MenuItemCategory.PhotoShare:
                            AddAlbumBtnVisual = Visibility.Collapsed;
                            itemsAlbum = _photoDataAccess.PhotoAlbumList.FindAll(p => p.AlbumType == AlbumTypeEnum.UserAlbum);
                            break;
                        case Utilities.MenuItemCategory.PhotoBursts:
                            AddAlbumBtnVisual = Visibility.Collapsed;
                            itemsAlbum = _photoDataAccess.GetPhotoBurstsAlbums();
                            break;
                        case Utilities.MenuItemCategory.MyAlbums:
                            AddAlbumBtnVisual = Visibility.Visible;
                            itemsAlbum = _photoDataAccess.PhotoAlbumList.FindAll(p => p.AlbumType == AlbumTypeEnum.SmartAlbum
                                                                                            && p.CustomerType == CustomerTypeEnum.NormalAlbum);
                            break;
                        default:
                            break;
                    }
                    if (itemsAlbum != null && itemsAlbum.Count > 0)
                    {

                        IsShowSplitter = Visibility.Visible;

                        // Burst albums are counted with their own query; other albums use the
                        // per-album count. The album whose title equals the localized
                        // default-album name has its key stored as the default album for this
                        // device serial.
                        if (menuItemModel.ItemCategory != (Utilities.MenuItemCategory.PhotoBursts))
                        {
                            string nameAlbum = LanguageResManager.GetResourceValue("MSG_AddPhotoToDefaultAlbum");
                            foreach (var item in itemsAlbum)
                            {
                                item.PhotoCount = _photoDataAccess.GetPhotoInfoByAlbumCount(item);
                                menuItemModel.CountNumber += item.PhotoCount;
                                if (item.Title == nameAlbum)
                                {
                                    PhotoOperateInfo.getInstence().SetDefAlbumKey(_ipod?.DeviceInfo?.SerialNumber, item.Key);
                                }
                            }
                        }
                        else//PhotoBursts
                        {
                            foreach (var item in itemsAlbum)
                            {
                                item.PhotoCount = _photoDataAccess.GetPhotoBurstsAlbumCount(item);
                                menuItemModel.CountNumber += item.PhotoCount;
                            }
                        }


                        // Device albums come first. OrderByDescending is a stable sort, so albums
                        // keep their database order within each group. Example: [sync A, device B,
                        // sync C] becomes [device B, sync A, sync C].
                        List<NewPhotoAlbum> OrderByPhotos = itemsAlbum.OrderByDescending(p => p.IsDeviceAlbum).ToList();
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {

                                foreach (var item in OrderByPhotos)
                                {
                                    // Albums whose photo count is zero get no entry in the list.
                                    if (item.PhotoCount > 0)
                                    {
                                        var photoAlbumItem = new PhotoAlbumModel(item);
                                        photoAlbumItem.AlbumKey = item.Key;
                                        photoAlbumItem.AlbumTitle = item.Title;
                                        photoAlbumItem.AlbumCount = item.PhotoCount;
                                        PhotoAlbumList.Add(photoAlbumItem);
                                    }
                                }
                                if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                                {
                                    // As in the SwitchAlbumPhoto loader, isGridView true shows the
                                    // tile view and hides the grid.
                                    if (isGridView)
                                    {
                                        this.IsGridViewVisiable = Visibility.Collapsed;
                                        this.IsTileViewVisiable = Visibility.Visible;
                                    }
                                    else
                                    {
                                        this.IsGridViewVisiable = Visibility.Visible;
                                        this.IsTileViewVisiable = Visibility.Collapsed;
                                    }
                                    IsShowSplitter = Visibility.Visible;
                                    // The first album starts out selected. AddData, Delete and
                                    // DeletePhotoAlbumCommand later pick their target album from
                                    // IsSelected.
                                    this.PhotoAlbumList.First().IsSelected = true;
                                    this.IsHasData = Visibility.Collapsed;

                                }
                                else
                                {
                                    if (Application.Current == null)
                                    {
                                        return;
                                    }
                                    // This branch already runs inside a dispatcher callback, so
                                    // BeginInvoke queues the clear to run after the current
                                    // callback finishes rather than at once.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        if (PhotosInAlbum != null)
                                        {
                                            PhotosInAlbum.Clear();
                                        }
                                    }));


                                    this.IsGridViewVisiable = Visibility.Collapsed;
                                    IsShowSplitter = Visibility.Collapsed;
                                    this.IsHasData = Visibility.Visible;
                                    this.IsDataLoading = Visibility.Collapsed;
                                }
                            }));
                        }
                    }
                    else
                    {
                        if (Application.Current == null)
                        {
                            return;
                        }
                        // No album matched the category. The photo rows are cleared
                        // asynchronously, both photo views and the splitter are hidden, and the
                        // no-data pane is shown.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (PhotosInAlbum != null)
                            {
                                PhotosInAlbum.Clear();
                            }
                        }));


                        IsTileViewVisiable = Visibility.Collapsed;
                        this.IsGridViewVisiable = Visibility.Collapsed;
                        IsShowSplitter = Visibility.Collapsed;
                        this.IsHasData = Visibility.Visible;
                        this.IsDataLoading = Visibility.Collapsed;
                    }
                }

        }
#endregion ReadPhotoDataBase

#endregion InitPhotoData

#region Other method

        /// <summary>
        /// Returns an empty filter when no device object is known. Otherwise it returns the
        /// file-dialog filter for this category, chosen with the device's video support.
        /// </summary>
        public string GetPhotoFilter()
        {
            if (_ipod == null)
            {
                return string.Empty;
            }
            bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, isSupportVideo);
        }

        /// <summary>
        /// Gives an album its normal and hover icons from resource URIs, chosen by customer type.
        /// Normal device albums use the burst icon in the PhotoBursts category and the album icon
        /// otherwise, and non-device albums use the sync-album icon. Live-photo albums also get a
        /// localized title, and unlisted types keep their icons.
        /// </summary>
        private void MatchPhotoAlbumImage(PhotoAlbumModel photoAlbumItem, CustomerTypeEnum customerType)
        {
            switch (customerType)
            {
                case CustomerTypeEnum.NormalAlbum:
                    if (photoAlbumItem.PhotoAlbum.IsDeviceAlbum)
                    {
                        if (menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts)
                        {
                            photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewBursts")));
                            photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewBursts2")));
                        }
                        else
                        {
                            photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewAlbum")));
                            photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewAlbum2")));
                        }
                    }
                    else
                    {
                        photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSyncAlbum")));
                        photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSyncAlbum2")));
                    }
                    break;
                case CustomerTypeEnum.ScreenShots:
                    photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewScreenshot")));
                    photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewScreenshot2")));
                    break;
                case CustomerTypeEnum.Selfies:
                    photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSelfies")));
                    photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSelfies2")));
                    break;
                case CustomerTypeEnum.LocationPhotos:
                    photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewLocation")));
                    photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewLocation2")));
                    break;
                case CustomerTypeEnum.LivePhotoAlbum:
                    photoAlbumItem.AlbumTitle = LanguageResManager.GetResourceValue("MenuItem_id_63");
                    photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewLivePhoto")));
                    photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewLivePhoto2")));
                    break;
                case CustomerTypeEnum.Favorites:
                    photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewFavorite")));
                    photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewFavorite2")));
                    break;
                default:
                    break;
            }
        }
#endregion Other method

#region SwitchAlbumPhoto 切换相册读取数据

        /// <summary>
        /// 选中Album 设置右侧Photo数据
        /// </summary>
        /// <param name="photoAlbumVM"></param>
        public void SwitchAlbumPhoto(PhotoAlbumModel photoAlbumVM)
        {
            // Empties the cache and queues a clear of the rows before starting a new loader, so
            // the old album's rows are gone before new ones arrive. Nothing happens without a
            // database, an album or a running Application. The key and title are stored only after
            // those checks pass.
            if (_photoDataAccess == null)
            {
                return;
            }
            if (photoAlbumVM == null)
            {
                return;
            }
            if (_cacheAlbumPhotos != null && _cacheAlbumPhotos.Count > 0)
            {
                _cacheAlbumPhotos.Clear();
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (PhotosInAlbum != null)
                {
                    PhotosInAlbum.Clear();
                }
            }));

            _selectKey = photoAlbumVM.AlbumKey;
            _selectAlbumName = photoAlbumVM.AlbumTitle;
            GetDetailControlVM();
            // Photos are read on a background thread so the album list stays responsive. The
            // visibility flags are set from that thread. Loaders run one at a time, and a loader
            // whose album is no longer the latest choice stops without adding rows.
            int loadVersion = Interlocked.Increment(ref _switchLoadVersion);
            Thread loadThread = new Thread(new ThreadStart(() =>
            {
                // A loader starts only after the previous one has finished, including its
                // 1.5-second pause in LoadPhotoDataToView. Example: clicks on A then B give
                // versions 1 and 2. If A is still reading when B is clicked, A sees 2 at its
                // second check and leaves without adding rows, and then B runs.
                lock (_switchLoadLock)
                {
                    if (loadVersion != _switchLoadVersion)
                    {
                        return;
                    }
                    IsRightDataLoading = Visibility.Visible;
                    // Burst albums need their own query. For other albums a null PhotoAlbum leaves
                    // the cache as it was, which after the clear above is an empty list or null.
                    if (menuItemModel.ItemCategory != MenuItemCategory.PhotoBursts)
                    {
                        if (photoAlbumVM.PhotoAlbum != null)
                        {
                            _cacheAlbumPhotos = _photoDataAccess.GetPhotoInfoByAlbum(photoAlbumVM.PhotoAlbum);
                        }
                    }
                    else
                    {
                        _cacheAlbumPhotos = _photoDataAccess.GetPhotoInfoByPhotoBurstsAlbum(photoAlbumVM.PhotoAlbum);
                    }
                    // Checked again after the database read, which can take long. The loading
                    // indicator is left on, and the newer loader that runs next resets it.
                    if (loadVersion != _switchLoadVersion)
                    {
                        return;
                    }
                    // An album with no photos shows the no-photo pane. Otherwise the view chosen
                    // by isGridView is shown before any rows are added.
                    if (_cacheAlbumPhotos != null && _cacheAlbumPhotos.Count > 0)
                    {
                        if (isGridView)
                        {
                            IsGridViewVisiable = Visibility.Collapsed;
                            IsTileViewVisiable = Visibility.Visible;
                            IsNoPhotoData = Visibility.Collapsed;
                            IsRightDataLoading = Visibility.Collapsed;
                        }
                        else
                        {
                            IsGridViewVisiable = Visibility.Visible;
                            IsTileViewVisiable = Visibility.Collapsed;
                            IsNoPhotoData = Visibility.Collapsed;
                            IsRightDataLoading = Visibility.Collapsed;
                        }
                        LoadPhotoDataToView(_cacheAlbumPhotos);
                    }
                    else
                    {
                        IsGridViewVisiable = Visibility.Collapsed;
                        IsTileViewVisiable = Visibility.Collapsed;
                        IsNoPhotoData = Visibility.Visible;
                        IsRightDataLoading = Visibility.Collapsed;
                    }
                }
            })) { Name = "LoadPhotoDataThread" };
            loadThread.Start();
        }

        /// <summary>
        /// Returns the device detail view model from the main window view model for this serial. It
        /// returns null when the serial is empty or no main window view model is cached.
        /// </summary>
        private DetailControlViewModel GetDetailControlVM()
        {
            string serial = menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serial))
            {
                return null;
            }
            if (ProgramCaches.getInstence().MainWindowVM != null)
            {
                return ProgramCaches.getInstence().MainWindowVM.GetApplicationDeviceDetailVM(serial);
            }
            return null;
        }

        /// <summary>
        /// Sets ItemChangeEnable on every album entry; with no albums nothing changes.
        /// </summary>
        private void SetAlbumChangeEnable(bool IsChangeEnable)
        {
            if (PhotoAlbumList !=null && PhotoAlbumList.Count > 0)
            {
                foreach (var item in PhotoAlbumList)
                {
                    item.ItemChangeEnable = IsChangeEnable;
                }
            }
            
        }

        /// <summary>
        /// Builds one row per photo, newest CreateDate first, on the calling worker thread. Each
        /// row is added to PhotosInAlbum with a synchronous Invoke, so rows appear one by one.
        /// Album switching stays disabled for the whole run and is re-enabled 1.5 seconds later,
        /// also after a logged exception. If no Application is running at the first check, the
        /// method returns early and album switching stays disabled.
        /// </summary>
        public void LoadPhotoDataToView(List<NewPhoto> albumPhotos)
        {
            try
            {
                SetAlbumChangeEnable(false);
                this._isRefreshLoad = true;
                var itemsPhoto = albumPhotos.OrderByDescending(p => p.CreateDate).ToList();
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (_defaultPhotoImage == null)
                    {
                        //载入默认图片
                        _defaultPhotoImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
                    }
                }));

                // Rows start with the shared placeholder image and the fixed item size. Real
                // thumbnails arrive later through GetPhotoThumbnail.
                IsDataLoading = Visibility.Collapsed;
                foreach (var item in itemsPhoto)
                {
                    PhotoItemViewModel photoItemVM = new PhotoItemViewModel(item);
                    photoItemVM.PhotoID = item.Key;
                    photoItemVM.FileName = item.FileName;
                    photoItemVM.AlbumName = item.AlbumTitle;
                    photoItemVM.FilePath = item.FilePath;
                    photoItemVM.OriginalWidth = item.OriginalWidth;
                    photoItemVM.OriginalHeigth = item.OriginalHeigth;
                    photoItemVM.PhotoTime = item.CreateDate;
                    photoItemVM.CreateDate = item.CreateTime;
                    photoItemVM.FileSize = item.FileSize;
                    photoItemVM.PhotoIsVideo = item.IsVideo;
                    photoItemVM.PhotoThumbnail = _defaultPhotoImage;
                    photoItemVM.PhotoHeight = ItemPhotoHeight;
                    photoItemVM.PhotoWidth = ItemPhotoWidth;
                    photoItemVM.PhotoThumbnailDirectory = item.ThumbnailImageDirectory;
                    // If the application shuts down mid-loop, no more rows are added, but the
                    // refresh flag is still cleared and the load marked done.
                    if (Application.Current == null)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        this.PhotosInAlbum.Add(photoItemVM);
                    }));
                }
                this._isRefreshLoad = false;
                AlreadyLoad = true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Load PhotoData to view exception:" + ex.Message);
            }
            // The sleep runs on the loader thread while SwitchAlbumPhoto holds _switchLoadLock, so
            // the next loader also waits out these 1.5 seconds.
            Thread.Sleep(1500);
            SetAlbumChangeEnable(true);
        }

#region GetPhotoThumbnail 异步获取Thumbnail

        /// <summary>
        /// Null rows are ignored; otherwise the thumbnail is fetched on the calling thread and
        /// shown through the dispatcher.
        /// </summary>
        public void GetPhotoThumbnail(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel == null)
            {
                return;
            }
            ReadImgThumbnailData(photoItemViewModel);
        }

        /// <summary>
        /// Loads the thumbnails of the given rows one after another, in list order, on the calling
        /// thread.
        /// </summary>
        public void GetPhotosThumbnail(List<PhotoItemViewModel> photoItemsList)
        {
            for (int i = 0; i < photoItemsList.Count; i++)
            {
                if (i > photoItemsList.Count)
                {
                    break;
                }
                ReadImgThumbnailData(photoItemsList[i]);
            }
        }

        /// <summary>
        /// Fetches the thumbnail bytes from the device only once per row, caches them in
        /// ImgDataByte, then decodes them on the UI thread. Live-photo video rows are flagged to
        /// the reader, and a row with no photo object passes an empty thumbnail path.
        /// </summary>
        private void ReadImgThumbnailData(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel.ImgDataByte == null)
            {
                bool IsLivePhoto = photoItemViewModel.NewPhotoItem.PhotoType == CalrivioLib.Parsers.Photo.PhotoTypeEnum.LIVEPHOTOVIDEO;
                string thumFilePath = photoItemViewModel.NewPhotoItem != null ? photoItemViewModel.NewPhotoItem.ThumFilePath : "";
                photoItemViewModel.ImgDataByte = _photoDataAccess.GetPhotoThumbnailData(photoItemViewModel.FilePath, thumFilePath, IsLivePhoto);
            }
            if (photoItemViewModel.ImgDataByte != null)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            // IsLoadedThumbnail keeps a row from being decoded twice. A decode
                            // failure resets it, so a later call retries with the cached bytes.
                            if (!photoItemViewModel.IsLoadedThumbnail)
                            {
                                photoItemViewModel.PhotoThumbnail = ImageHelper.ConvertBytesToBitmapSource(photoItemViewModel.ImgDataByte);
                                photoItemViewModel.IsLoadedThumbnail = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            photoItemViewModel.IsLoadedThumbnail = false;
                            LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                        }
                    }));
                }
            }
        }
#endregion GetPhotoThumbnail异步获取Thumbnail

#endregion SwitchAlbumPhoto 切换相册读取数据

#region AddData

        /// <summary>
        /// While the no-data pane is showing, the add action opens the create-album dialog instead
        /// of importing. Otherwise files come from the last drop or from a multi-select file dialog
        /// and go into the first selected album through ImportViewModel and a transfer view.
        /// </summary>
        public override void AddData()
        {
            if (IsHasData == Visibility.Visible)
            {
                this.AddPhotoAlbumCommand();
            }
            else
            {
                var ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
                if (ipod == null)
                {
                    LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    OnTransferProgressEvent(1);
                    return;
                }
                LogMessager.WriteInfo("Add Album Photoes Start;");
                //选择文件 设置过滤
                string mediaFilter = ToolsHelperView.GetMediaFilter(Utilities.MenuItemCategory.MyAlbums, false);
                if (string.IsNullOrEmpty(mediaFilter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                LogMessager.WriteInfo("Get PhotoFiles for Adding Album Photoes!");
                string[] addFiles = null;
                if (IsDropImport)
                {
                    if (DropFilePathes != null)
                    {
                        addFiles = DropFilePathes;
                    }
                }
                else
                {
                    addFiles = ToolsHelperView.FileChooseDialog(mediaFilter, true);
                }

                // An empty choice also ends drop mode, so the next add opens the dialog again.
                if (addFiles == null || addFiles.Count() == 0)
                {
                    IsDropImport = false;
                    LogMessager.WriteInfo("Choose Files Is Null.");
                    return;
                }


                // Above the AddDataCount resource limit only a notice is shown; the import goes on
                // with every chosen file.
                if (addFiles.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))),
                                                            Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
                }
                LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", menuItemModel.ItemCategory.ToString(), addFiles.Count()));
                var albums = PhotoAlbumList.Where(a => a.IsSelected);
                if (albums == null || albums.Count() == 0)
                {
                    LogMessager.WriteInfo("Not find select photo album.");
                    return;
                }
                var photoAlbum = albums.First();
                LogMessager.WriteInfo("Import Selected Photoes!");
                // The target album is written to the shared PhotoOperateInfo instance, with the
                // default-album flag off, before ImportViewModel is created.
                var operateInfo = PhotoOperateInfo.getInstence();
                operateInfo.IsAddToDefAlbum = false;
                operateInfo.AlbumKey = photoAlbum.AlbumKey;
                operateInfo.AlbumName = photoAlbum.AlbumTitle;
                transferVM = new ImportViewModel(addFiles, menuItemModel.ItemCategory, ipod, null);
                transferVM.ImportCompletedEvent += new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
                transferVM.CloseExportViewEvent += new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
                TransferExportControl transferControl = new TransferExportControl(menuItemModel);
                transferControl.DataContext = transferVM;
                OnOpenTransferViewEvent(transferControl);
            }
        }

        /// <summary>
        /// Detaches both handlers, drops the import view model and closes the transfer view.
        /// Removing with new delegate instances works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            transferVM.CloseExportViewEvent -= new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            transferVM.ImportCompletedEvent -= new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            transferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// After an import, the drop paths are cleared, the drop flag is reset and the whole page
        /// is reloaded through Refresh.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            Refresh();
            IsDropImport = false;
            GC.Collect();
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

#endregion AddData

        #region ExportToPC

        /// <summary>
        /// Resets the progress counters, then exports either every album or the selected photos. A
        /// missing device object ends the export with only a log entry.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            var ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return;
            }
            if (isAllExport)
            {
                this.ExportMultiAlbumToPC(ipod);
            }
            else
            {
                this.ExportSingleAlbumToPC(ipod);
            }
        }

        /// <summary>
        /// 获取所有相册的照片(指定照片操作)
        /// </summary>
        /// <returns></returns>
        private List<ExportAlbumModel> GetPhotoAlbumInfo()
        {
            // Reads every listed album's photos and packs them per album under a file-safe folder
            // name, skipping empty albums. When IsRegister is false, the local running total is
            // capped at FreeItems. Example: with FreeItems 20 and albums of 15 and 10 photos, the
            // second album keeps 10 - (25 - 20) = 5 photos and the loop stops there. The kept
            // counts and sizes are added to this.totalCount and totalSize.
            var items = new List<ExportAlbumModel>();
            if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
            {
                var totalCount = 0;
                var IsOutOfLimit = false;
                foreach (PhotoAlbumModel photoAlbum in PhotoAlbumList)
                {
                    List<NewPhoto> Photos = new List<NewPhoto>();
                    if (menuItemModel.ItemCategory != MenuItemCategory.PhotoBursts)
                    {
                        if (photoAlbum.PhotoAlbum != null)
                        {
                            Photos = _photoDataAccess.GetPhotoInfoByAlbum(photoAlbum.PhotoAlbum);
                        }
                    }
                    else
                    {
                        Photos = _photoDataAccess.GetPhotoInfoByPhotoBurstsAlbum(photoAlbum.PhotoAlbum);
                    }

                    if (Photos == null || Photos.Count() == 0)
                    {
                        continue;
                    }
                    totalCount += Photos.Count;
                    if (!SoftwareInfo.IsRegister)
                    {
                        var validObj = ProgramValidTools.getInstance();
                        if (totalCount > validObj.FreeItems)
                        {
                            Photos = Photos.GetRange(0, Photos.Count - (totalCount - validObj.FreeItems));
                            IsOutOfLimit = true;
                        }
                    }
                    this.totalCount += Photos.Count();
                    totalSize += Photos.Sum(t => t.FileSize);

                    var exportAlbumItem = new ExportAlbumModel();
                    exportAlbumItem.AlbumName = Tools.CorrectFileName(photoAlbum.AlbumTitle);
                    exportAlbumItem.ExportPhotos = Photos;
                    items.Add(exportAlbumItem);
                    if (IsOutOfLimit)
                    {
                        break;
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Copies each album into its own subfolder of the export folder. Byte progress is reported
        /// through FileCopyProgress and file names through TransferFileInfoEvent. Both handlers are
        /// attached before the loop and removed before returning.
        /// </summary>
        private void ExportMultiAlbumToPC(IPod ipod)
        {
            this.isCreateFloderSuccess = true;
            LogMessager.WriteInfo(string.Format("Transfer Single Photo Album {0} to pc start!", _selectAlbumName));
            var exportItems = GetPhotoAlbumInfo();
            if (exportItems == null || exportItems.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            var exportManager = new ExportToPCManager(menuItemModel, ipod);
            // The default export folder must exist even for a drag export, because the drag path
            // replaces it only after this check. A missing folder reports -1, -1 as the count.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                if (ipod != null)
                {
                    ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                }
                this.isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            if (IsDragExport && !String.IsNullOrEmpty(DragExportFolderPath))
            {
                exportManager.ExportFolder = DragExportFolderPath;
            }
            exportManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            var singleTransfer = Transfer.SingleTransfer.GetInstance();
            SettingModel setting = SettingModel.GetInstance();
            for (int i = 0; i < exportItems.Count; i++)
            {
                var exportModel = exportItems[i];
                // Once IsSkip is set, every photo of this album and all later albums is logged as
                // skipped, and the loop ends.
                if (IsSkip)
                {
                    for (int j = i; j < exportItems.Count; j++)
                    {
                        for (int k = 0; k < exportItems[j].ExportPhotos.Count; k++)
                        {
                            var item = exportItems[j].ExportPhotos[k];
                            string filePath = "";
                            // When the full-size file is absent on the device, the thumbnail file
                            // path is exported in its place. The check uses the _ipod field, not
                            // the ipod parameter.
                            if (!_ipod.FileSystem.FileExists(item.FilePath))
                            {
                                filePath = item.ThumFilePath;
                            }
                            else
                            {
                                filePath = item.FilePath;
                            }
                            ResultDataManager.getInstence().AddSkipToCollection(filePath);
                        }
                    }
                    break;
                }
                else
                {
                    CheckSuspendThread();
                    OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), exportModel.AlbumName));
                    var albumName = Tools.CorrectFileName(exportModel.AlbumName);
                    var creatExportPath = singleTransfer.CreatFolder(exportManager.ExportFolder, albumName);
                    List<NewPhoto> fileItems = null;
                    // A second cap applies per album when IsRegister is false: an album over
                    // FreeItems is cut to its first FreeItems photos, and IsExceedLimit is set.
                    if (!SoftwareInfo.IsRegister)
                    {
                        var validObj = ProgramValidTools.getInstance();
                        if (exportModel.ExportPhotos.Count() > validObj.FreeItems)
                        {
                            validObj.IsExceedLimit = true;
                            fileItems = exportModel.ExportPhotos.GetRange(0, validObj.FreeItems);
                        }
                        else
                        {
                            fileItems = exportModel.ExportPhotos;
                        }
                    }
                    else
                    {
                        fileItems = exportModel.ExportPhotos;
                    }
                    if (fileItems == null || fileItems.Count() == 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < fileItems.Count; j++)
                    {
                        var item = fileItems[j];
                        string filePath = "";
                        if (!_ipod.FileSystem.FileExists(item.FilePath))
                        {
                            filePath = item.ThumFilePath;
                        }
                        else
                        {
                            filePath = item.FilePath;
                        }
                        if (this.IsSkip)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(filePath);
                        }
                        else
                        {
                            CheckSuspendThread();
                            int result = 0;
                            if (setting.IsKeepSourceDate)
                            {
                                result = exportManager.ExportAlbumToPCFromDeviceHoldCreateTime(filePath,
                                item.FileNameNoExtension, item.FileExtension, creatExportPath, item.CreateDateTime);
                            }
                            else
                            {
                                result = exportManager.ExportAlbumToPCFromDevice(filePath,
                                item.FileNameNoExtension, item.FileExtension, creatExportPath);
                            }

                            // On -39, every remaining file of the current album, the failed one
                            // included, is logged as skipped with the no-disk-space reason, and
                            // the per-file loop ends. The outer loop still moves on to the next
                            // album.
                            if (result == -39) //无硬盘空间可用
                            {
                                //将剩余
                                for (int k = j; k < fileItems.Count(); k++)
                                {
                                    var fileItem = fileItems[k];
                                    string filePath1 = "";
                                    if (!_ipod.FileSystem.FileExists(fileItem.FilePath))
                                    {
                                        filePath1 = fileItem.ThumFilePath;
                                    }
                                    else
                                    {
                                        filePath1 = fileItem.FilePath;
                                    }
                                    ResultDataManager.getInstence().AddSkipToCollection(filePath1, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                                break;
                            }
                        }
                    }
                }
            }

            exportManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            // SuccessCount comes from the export manager, while totalCount holds what
            // GetPhotoAlbumInfo added to it.
            this.successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            this.OnTransferCountEvent(successCount, totalCount);

#region 重置参数

            RecoveryInitStatus();
            exportItems.Clear();
            exportItems = null;
            exportManager = null;
#endregion 重置参数
            LogMessager.WriteInfo(string.Format("Transfer Single Photo Album {0} to pc end!", _selectAlbumName));
        }

        /// <summary>
        /// 导出单个相册的照片
        /// </summary>
        /// <param name="ipod"></param>
        private void ExportSingleAlbumToPC(IPod ipod)
        {
            // Exports the selected photos of the current album into one folder named after
            // _selectAlbumName. When the GIF setting is chosen, each exported live-photo video is
            // also converted to a GIF beside it. Handlers are detached on every exit, and a failed
            // folder creation reports -1, -1.
            this.isCreateFloderSuccess = true;
            LogMessager.WriteInfo(string.Format("Transfer Single Photo Album {0} to pc start!", _selectAlbumName));
            // GetOperationItems also sets totalCount and totalSize, which the progress handler
            // divides by.
            var selectItems = GetOperationItems();
            if (selectItems == null || selectItems.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }

            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, ipod);
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                if (ipod != null)
                {
                    ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                }
                this.isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            if (IsDragExport && !String.IsNullOrEmpty(DragExportFolderPath))
            {
                exportManager.ExportFolder = DragExportFolderPath;
            }
            exportManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            Transfer.SingleTransfer singleTransfer = Transfer.SingleTransfer.GetInstance();
            SettingModel setting = SettingModel.GetInstance();
            var NewFolerName = Tools.CorrectFileName(_selectAlbumName);
            var creatExportPath = singleTransfer.CreatFolder(exportManager.ExportFolder, NewFolerName);
            if (string.IsNullOrEmpty(creatExportPath))
            {
                exportManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                if (ipod != null)
                {
                    ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                }
                this.isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            for (int i = 0; i < selectItems.Count(); i++)
            {
                var item = selectItems[i];
                string filePath = "";

                if (!_ipod.FileSystem.FileExists(item.FilePath))
                {
                    filePath = item.ThumFilePath;
                }
                else
                {
                    filePath = item.FilePath;
                }
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(filePath);
                }
                else
                {
                    CheckSuspendThread();
                    int result = 0;
                    if (setting.IsKeepSourceDate)
                    {
                        result = exportManager.ExportAlbumToPCFromDeviceHoldCreateTime(filePath, item.FileNameNoExtension, item.FileExtension,
                           creatExportPath, item.CreateDateTime);
                    }
                    else
                    {
                        result = exportManager.ExportAlbumToPCFromDevice(filePath, item.FileNameNoExtension, item.FileExtension,
                           creatExportPath);
                    }
                    // Here every remaining selected photo from index i on is logged as skipped
                    // with the no-disk-space reason, and the whole export loop stops.
                    if (result == -39) //无硬盘空间可用
                    {
                        //将剩余
                        for (int k = i; k < selectItems.Count(); k++)
                        {
                            var fileItem = selectItems[k];
                            string filePath1 = "";
                            if (!_ipod.FileSystem.FileExists(fileItem.FilePath))
                            {
                                filePath1 = fileItem.ThumFilePath;
                            }
                            else
                            {
                                filePath1 = fileItem.FilePath;
                            }
                            ResultDataManager.getInstence().AddSkipToCollection(filePath1, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }

                    //当设置Gif格式
                    if (item.PhotoType == CalrivioLib.Parsers.Photo.PhotoTypeEnum.LIVEPHOTO)
                    {
                        if (convertEncoder == null)
                        {
                            convertEncoder = new ConvertEncoder();
                            convertEncoder.FFmpegPath = "ffmpeg.static.exe";
                        }

                        string ExportFilePath = item.FileNameNoExtension + item.FileExtension;
                        string ExportPath = Path.Combine(creatExportPath, ExportFilePath);
                        if (SettingModel.GetInstance().SetLivePhotoFormat == "GIF")
                        {
                            if (File.Exists(ExportPath))
                            {
                                if (_currConvertFilePath == null)
                                {
                                    _currConvertFilePath = new List<string>();
                                }
                                _currConvertFilePath.Add(item.FilePath);
                                string GifFileName = item.FileNameNoExtension + ".GIF";
                                string GifExportPath = Path.Combine(creatExportPath, GifFileName);
                                convertEncoder.ConvertVideoToGif(ExportPath, GifExportPath, 0, 10);
                            }
                        }
                    }
                }
            }
            
            //设置Gif格式时，删除Live到Pc的视频临时文件
            if (convertEncoder != null)
            {
                convertEncoder = null;
                if (_currConvertFilePath != null && _currConvertFilePath.Count() > 0)
                {
                    foreach (string path in _currConvertFilePath)
                    {
                        Tools.TryDeleteFile(path);
                    }
                }
            }

            exportManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            this.successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            this.OnTransferCountEvent(successCount, totalCount);

#region 重置参数

            RecoveryInitStatus();
            _selectPhotoList = null;
            exportManager = null;
#endregion 重置参数
            LogMessager.WriteInfo(string.Format("Transfer Single Photo Album {0} to pc end!", _selectAlbumName));
        }
        /// <summary>
        /// Forwards each transferred file name to the page's own file-info event.
        /// </summary>
        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds each chunk to copySize and reports the fraction of totalSize. Example: 5 MB copied
        /// of 20 MB gives 0.25. With totalSize zero, the double division yields infinity or NaN
        /// rather than throwing.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double transferProgress = (double)copySize / (double)totalSize;
            OnTransferProgressEvent(transferProgress);
        }
#endregion ExportToPC

#region ImportToDevice

        public override void ImportToDevice()
        {
        }
#endregion ImportToDevice

        /// <summary>
        /// Deletes the selected photos after a confirmation worded for one or several items. With
        /// nothing selected it shows a tip and returns false; otherwise it returns true, whether or
        /// not the user confirms. When every row is selected, IsDelAlbum is set on
        /// PhotoOperateInfo. The page reloads when DeleteDataManager reports completion.
        /// </summary>
        public bool Delete()
        {
            // GetSelectCount also rebuilds _selectPhotoList, which the delete call below consumes.
            var count = GetSelectCount();
            var confirmMsg = "";
            if (count == 0)
            {
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory))
                                                            , Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips")
                                                            , Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
                }
                return false;
            }
            else if (count == 1)
            {
                confirmMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                confirmMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            if (ToolsHelperView.OpenConfirmWindow(confirmMsg, Utilities.ButtonType.YesNO, false, "", Utilities.ImageType.Alert))
            {
                int albumKey = 0;
                var albums = PhotoAlbumList.Where(a => a.IsSelected);
                if (albums != null)
                {
                    albumKey = albums.First().AlbumKey;
                    if (this.PhotosInAlbum.Count == this._selectPhotoList.Count)
                    {
                        PhotoOperateInfo.getInstence().IsDelAlbum = true;
                    }
                }
                delDataManager = new DeleteDataManager();
                delDataManager.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                delDataManager.DeletePhoto(this._photoDataAccess, albumKey, this._selectPhotoList);
            }
            return true;
        }
        /// <summary>
        /// Detaches itself from the finished manager and reloads the page.
        /// </summary>
        private void deleteM_ProcedureCompeleteEvent()
        {
            if (delDataManager != null)
            {
                delDataManager.ProcedureCompeleteEvent -= new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                delDataManager = null;
            }

            Refresh();
        }

        /// <summary>
        /// Clears both collections synchronously on the UI thread, then reloads on a new
        /// RefreshThread. That thread shows the loading state, disables the tools, re-reads the
        /// database through RefreshPhotoData and repeats InitPhotoData, which re-enables the tools.
        /// ReadPhotoDataBase then fetches the database object again with GetPhotoDataAccess.
        /// </summary>
        public void Refresh()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                    {
                        PhotosInAlbum.Clear();
                    }

                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                    {
                        PhotoAlbumList.Clear();
                    }
                }));
            }

            Thread loadThread = new Thread(new ThreadStart(() =>
            {
                IsDataLoading = Visibility.Visible;
                IsHasData = Visibility.Collapsed;
                IsShowSplitter = Visibility.Collapsed;
                this.SetDetailToolsBtnEnable(false);
                var serial = menuItemModel.SerialNo;
                var photomanager = PhotoManage.getInstence();
                _photoDataAccess = photomanager.RefreshPhotoData(serial);
                InitPhotoData();
            }));
            loadThread.Name = "RefreshThread";
            loadThread.Start();
        }

        /// <summary>
        /// Counts the selected rows that carry a photo object and stores those objects in a new
        /// _selectPhotoList. Example: three selected rows, one without NewPhotoItem, give 2. With
        /// nothing selected it returns 0 and leaves the earlier list untouched.
        /// </summary>
        public override int GetSelectCount()
        {
            if (PhotosInAlbum == null || PhotosInAlbum.Count == 0)
            {
                return 0;
            }
            var list = PhotosInAlbum.Where(m => m.IsSelected);
            if (list != null && list.Count() > 0)
            {
                _selectPhotoList = new List<CalrivioLib.Parsers.Photo.NewPhoto>();
                foreach (var item in list)
                {
                    if (item.NewPhotoItem != null)
                    {
                        _selectPhotoList.Add(item.NewPhotoItem);
                    }
                }
                return _selectPhotoList.Count();
            }
            return 0;
        }

        /// <summary>
        /// Appends the IDs of selected non-group rows to deletePhotoList without clearing earlier
        /// entries.
        /// </summary>
        private void GetSelectTracks()
        {
            var list = PhotosInAlbum.Where(p => p.IsSelected && p.IsGroupName ==
             Visibility.Collapsed);
            if (list != null && list.Count() > 0)
            {
                foreach (var item in list)
                {
                    deletePhotoList.Add(item.PhotoID);
                }
            }
        }

        /// <summary>
        /// 获取当前操作项
        /// </summary>
        /// <returns></returns>
        private List<CalrivioLib.Parsers.Photo.NewPhoto> GetOperationItems()
        {
            // Returns the selected photos, capped to the first FreeItems when IsRegister is false,
            // and stores their count and byte total for progress. Returns null when nothing is
            // selected.
            List<CalrivioLib.Parsers.Photo.NewPhoto> selectItems = null;
            if (GetSelectCount() == 0)
            {
                return null;
            }
            if (!SoftwareInfo.IsRegister)
            {
                var validObj = ProgramValidTools.getInstance();
                if (_selectPhotoList.Count() > validObj.FreeItems)
                {
                    validObj.IsExceedLimit = true;
                    selectItems = _selectPhotoList.ToList().GetRange(0, validObj.FreeItems);
                }
                else
                {
                    selectItems = _selectPhotoList;
                }
            }
            else
            {
                selectItems = _selectPhotoList;
            }
            if (selectItems != null && selectItems.Count() > 0)
            {
                var fileTemp = selectItems.First();
                // The first selected photo decides. If it is a live photo and the format setting
                // is not JPG, every selected photo whose .MOV twin exists on the device is
                // redirected to that video; for example, IMG_0001.JPG becomes IMG_0001.MOV in the
                // same directory. Replace is case-sensitive, so .jpg names stay as they are. The
                // changes are made on the selected photo objects themselves.
                if (fileTemp != null && fileTemp.PhotoType == CalrivioLib.Parsers.Photo.PhotoTypeEnum.LIVEPHOTO
                && SettingModel.GetInstance().SetLivePhotoFormat != "JPG")
                {
                    foreach (var itemPhoto in selectItems)
                    {
                        string liveFileName = itemPhoto.FileName.Replace(".JPG", ".MOV").Replace(".PNG", ".MOV");
                        string livePhotoFilePath = itemPhoto.Directory + "/" + liveFileName;
                        if (!string.IsNullOrEmpty(livePhotoFilePath) && _ipod.iPhoneObject.ItemExists(livePhotoFilePath))
                        {
                            itemPhoto.FileName = liveFileName;
                            itemPhoto.FilePath = livePhotoFilePath;
                            itemPhoto.FileExtension = ".MOV";
                            IPhoneConnector.IPhoneFileInfo fileSizeObj = this._ipod.iPhoneObject.GetFileInfo(livePhotoFilePath);
                            if (fileSizeObj != null && fileSizeObj.Size > 0)
                            {
                                itemPhoto.FileSize = fileSizeObj.Size;
                            }
                            // Spaces are stripped from the album title, which the single-album
                            // export then uses as its folder name.
                            _selectAlbumName = _selectAlbumName.Replace(" ", "");
                        }
                    }
                }
                this.totalCount = selectItems.Count;
                this.totalSize = selectItems.Sum(t => t.FileSize);
                LogMessager.WriteInfo("Total Size:" + this.totalSize + " Total Count:" + this.totalCount);
                return selectItems;
            }
            return null;
        }
#region SwitchMediaViewToGrieViewMethod

        /// <summary>
        /// Toggles isGridView instead of setting it, then shows the grid view when photos are
        /// loaded. With no albums, every pane stays hidden.
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            this.isGridView = !this.isGridView;
            if (this.PhotoAlbumList != null && this.PhotoAlbumList.Count > 0)
            {
                IsShowSplitter = Visibility.Visible;
                if (this.PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                {
                    IsGridViewVisiable = Visibility.Visible;
                    IsTileViewVisiable = Visibility.Collapsed;
                }
                else
                {
                    IsGridViewVisiable = Visibility.Collapsed;
                    IsTileViewVisiable = Visibility.Collapsed;
                }
            }
            else
            {
                IsShowSplitter = Visibility.Collapsed;
                IsGridViewVisiable = Visibility.Collapsed;
                IsTileViewVisiable = Visibility.Collapsed;
            }
        }
#endregion SwitchMediaViewToGrieViewMethod

#region SwitchMediaViewToTileViewMethod

        /// <summary>
        /// Mirrors the grid switch: it toggles isGridView and shows the tile view when photos are
        /// loaded. Calling either switch twice leaves isGridView as it was.
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            this.isGridView = !this.isGridView;
            if (this.PhotoAlbumList != null && this.PhotoAlbumList.Count > 0)
            {
                IsShowSplitter = Visibility.Visible;
                if (this.PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                {
                    IsGridViewVisiable = Visibility.Collapsed;
                    IsTileViewVisiable = Visibility.Visible;
                }
                else
                {
                    IsGridViewVisiable = Visibility.Collapsed;
                    IsTileViewVisiable = Visibility.Collapsed;
                }
            }
            else
            {
                IsShowSplitter = Visibility.Collapsed;
                IsGridViewVisiable = Visibility.Collapsed;
                IsTileViewVisiable = Visibility.Collapsed;
            }
        }
#endregion SwitchMediaViewToTileViewMethod

#region AddPhotoAlbumCommand

        /// <summary>
        /// Opens the add-album dialog modally, centered on the main window and tagged with the
        /// device serial. The handler is attached just before ShowDialog and removed after it
        /// returns, so it fires only for this dialog.
        /// </summary>
        public void AddPhotoAlbumCommand()
        {
            AddTextWindow addPlWindow = new AddTextWindow(Utilities.MenuItemCategory.MyAlbums)
            {
                Owner = ProgramCaches.getInstence().MainWindowObject,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
            };
            addPlWindow.AddingContentEvent += new AddTextWindow.AddingContentHandler(addPlWindow_AddingContentEvent);
            addPlWindow.Tag = menuItemModel.SerialNo;
            addPlWindow.ShowDialog();
            addPlWindow.AddingContentEvent -= new AddTextWindow.AddingContentHandler(addPlWindow_AddingContentEvent);
        }

        /// <summary>
        /// Rejects a title that exactly matches an existing album's, case included. The new entry
        /// exists only in the list, with AlbumKey -1000 and the sync icon for both states, and its
        /// title becomes _selectAlbumName. The first album in the list, not necessarily the new
        /// one, is then checked.
        /// </summary>
        void addPlWindow_AddingContentEvent(string inputValue)
        {
            string albumName = inputValue;
            if (PhotoAlbumList.ToList().Find(a => a.AlbumTitle == albumName) != null)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("PhotoView_id_4"), albumName),
                                                        Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
                return;
            }
            _selectAlbumName = albumName;
            var newPhotoAlbum = new PhotoAlbumModel();
            newPhotoAlbum.AlbumTitle = albumName;
            newPhotoAlbum.AlbumKey = -1000;
            newPhotoAlbum.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSyncAlbum")));
            newPhotoAlbum.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSyncAlbum")));
            PhotoAlbumList.Add(newPhotoAlbum);
            if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
            {
                PhotoAlbumList.First().IsChecked = true;
                IsHasData = Visibility.Collapsed;
                IsShowSplitter = Visibility.Visible;
            }
            else
            {
                IsHasData = Visibility.Visible;
                IsDataLoading = Visibility.Collapsed;
                IsShowSplitter = Visibility.Collapsed;
            }
        }
#endregion AddPhotoAlbumCommand

#region DeletePhotoAlbumCommand

        /// <summary>
        /// Removes the first selected album after confirmation, and an album keyed 1550 is refused
        /// with a tip. An album with photos is deleted through DeleteDataManager with its photo
        /// count, and the page reloads on completion. An empty album is just taken out of the list.
        /// </summary>
        public void DeletePhotoAlbumCommand()
        {
            LogMessager.WriteInfo("Delete PhotoAlbum Start!");
            PhotoAlbumModel photoAlbum = this.PhotoAlbumList.ToList().Find(p => p.IsSelected);

            if (photoAlbum != null)
            {
                if (1550 == photoAlbum.AlbumKey)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_DeleteLocalPhotoAlbum_Tips"),
                        Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
                    return;
                }
                if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete"),
                        Utilities.ButtonType.YesNO, false, "", Utilities.ImageType.Alert))
                {
                    if (photoAlbum.AlbumCount > 0)
                    {
                        delDataManager = new DeleteDataManager();
                        delDataManager.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                        delDataManager.DeletePhoto(_photoDataAccess, photoAlbum.PhotoAlbum, photoAlbum.AlbumCount);
                    }
                    else
                    {
                        this.PhotoAlbumList.Remove(photoAlbum);
                    }
                }
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)),
                                                        Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
            }
        }
#endregion DeletePhotoAlbumCommand

#region SearchData

        /// <summary>
        /// Always reports success without filtering anything.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            return true;
        }

#endregion SearchData

#region GetToDeviceTrackFromAlbum

        /// <summary>
        /// Maps photos to NewTrack entries marked for the device. All albums come through
        /// GetPhotoAlbumInfo, which also applies the free-item cap and adds to the counters;
        /// selected photos come through GetOperationItems. Returns null when there is nothing to
        /// map. For selected photos, the album name is the first selected album's title, or empty.
        /// </summary>
        public List<NewTrack> GetToDevicePhotoAlbumTracks(bool isAllItem)
        {
            var newtracks = new List<NewTrack>();
            if (isAllItem)
            {
                var exportItems = this.GetPhotoAlbumInfo();
                if (exportItems == null || exportItems.Count() == 0)
                {
                    return null;
                }

                foreach (var model in exportItems)
                {
                    foreach (var track in model.ExportPhotos)
                    {
                        var newTrack = new NewTrack();
                        newTrack.DBMediaType = SyncLibrary.Parsers.iTunesDB.MediaType.Photo;
                        newTrack.FilePath = track.FilePath;
                        newTrack.fileSize = track.FileSize;
                        newTrack.IsToDevice = true;
                        newTrack.Title = track.FileName;
                        newTrack.Album = model.AlbumName;
                        newTrack.photoKey = track.Key;
                        newtracks.Add(newTrack);
                    }
                }
            }
            else
            {
                var photos = GetOperationItems();
                if (photos == null || photos.Count() == 0)
                {
                    return null;
                }

                var albumName = "";
                var selectAlbum = PhotoAlbumList.Where(m => m.IsSelected);
                if (selectAlbum != null && selectAlbum.Count() > 0)
                {
                    albumName = selectAlbum.First().AlbumTitle;
                }
                foreach (var track in photos)
                {
                    var newTrack = new NewTrack();
                    newTrack.DBMediaType = SyncLibrary.Parsers.iTunesDB.MediaType.Photo;
                    newTrack.FilePath = track.FilePath;
                    newTrack.fileSize = track.FileSize;
                    newTrack.IsToDevice = true;
                    newTrack.Title = track.FileName;
                    newTrack.Album = albumName;
                    newTrack.photoKey = track.Key;
                    newtracks.Add(newTrack);
                }
            }
            return newtracks;
        }
#endregion GetToDeviceTrackFromAlbum
        /// <summary>
        /// Opens a modal preview for the first selected non-group row, passing every row and the
        /// device object. A video row shows nothing, and no selection shows a tip.
        /// </summary>
        public override void PreViewData()
        {
            if (PhotosInAlbum == null)
            {
                return;
            }
            var list = PhotosInAlbum.Where(p => p.IsSelected && p.IsGroupName ==
                        Visibility.Collapsed);
            if (list != null && list.Count() > 0)
            {
                PhotoItemViewModel firstDM = list.First();
                if (firstDM.PhotoIsVideo)
                {
                    return;
                }

                PreviewView photoDetailView = new PreviewView(firstDM, PhotosInAlbum.ToList(), this._ipod.iPhoneObject);
                var main = ProgramCaches.getInstence().MainWindowObject;
                if (main != null)
                {
                    photoDetailView.Owner = main;
                }
                photoDetailView.ShowDialog();
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),
                                                        Utilities.ButtonType.Ok, false, "", Utilities.ImageType.Alert);
            }
        }

        /// <summary>
        /// 移动到iOS设备相册[Parent]
        /// </summary>
        /// <param name="isAll">是否移动全部</param>
        public override void MoveToIOSDevice(bool isAll)
        {
        }

        #region CheckAddCheckBox
        /// <summary>
        /// 当PhotosInAlbum的数据改变时调用
        /// </summary>
        /// <returns></returns>
        public bool? CheckAllCheckBox()
        {
            // Gives the three-state value for a select-all box: true when every row is selected,
            // null when only some are, false when none are or the list is empty. Example: 3 of 5
            // selected gives null.
            bool? result = false;
            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                int all = 0;
                int countChecked = 0;
                foreach (var item in PhotosInAlbum)
                {
                    ++all;
                    if (item.IsSelected)
                    {
                        ++countChecked;
                    }
                }
                if (countChecked >= all)
                {
                    result = true;
                }
                else if (countChecked > 0)
                {
                    result = null;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion
    }
}
