/*
 * Loads an Android device's photo albums over HTTP through an HttpPhoto client and shows them as
 * album tiles and thumbnail grids. It also runs export, import, hide/show, delete, rename and
 * album-creation actions on them. The constructor starts a background thread. There, GetDatas
 * pages every album into photoAlbumGroup and AllAPKDatas, LoadPhotoAlbumDataView builds the
 * ordered album list, and LoadPhotoDataToView fills a per-album cache of view models and selects
 * an album. SwitchAlbumPhoto copies that cache into PhotosInAlbum and feeds thumbnails to one
 * worker thread through a locked stack and an AutoResetEvent. Bound collections are changed inside
 * Dispatcher calls, while device calls run on worker threads.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Photo;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using AndroidTransfer.ViewModel.AndroidViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Implements IRefreshAndDel through Refresh and Delete. Loading, search, transfers and album
    /// actions read and rewrite the same fields declared here. A refresh therefore rebuilds them
    /// together in GetDatas rather than patching them one by one.
    /// </summary>
    public class ARPhotosViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Flat list of every photo model from the last query, appended album by album. Counts,
        /// statistics, whole-set exports and RemoveCollection work on it. It matches
        /// photoAlbumGroup because GetDatas rebuilds both in the same loop and
        /// AddNewFolderNameChangeEvent extends both with the same new photo.
        /// </summary>
        public List<AdHttpCommLibrary.Model.HttpPhotoModel> AllAPKDatas = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
        /// <summary>
        /// Album id mapped to the view models shown for that album, each built with the default
        /// thumbnail in LoadPhotoDataToView. SwitchAlbumPhoto copies from here, so a thumbnail
        /// already loaded and its IsDownloadSuccess flag carry over when the user switches back to
        /// an album.
        /// </summary>
        private Dictionary<string, List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>> cachesPhotoDataList = new Dictionary<string, List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>>();
        /// <summary>
        /// Snapshot of the album's full photo list, taken by SearchData when it is null or empty.
        /// Later searches then filter the whole album and not the already filtered PhotosInAlbum.
        /// GetDatas, InitSearch and an empty search set it to null so the next search takes a fresh
        /// snapshot.
        /// </summary>
        private List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> cachePhotoInAlbum = new List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
        /// <summary>
        /// Album id mapped to that album's photo models as returned by the device. Album ids that
        /// repeat in the query result are merged into one entry. Whole-set exports, skip lists and
        /// GetToDeviceTracks enumerate it.
        /// </summary>
        private Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>> photoAlbumGroup = new Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>>();
        public HttpPhoto _httpPhoto;
        public List<HttpPhotoAlbumModel> AllAlbumDatas;
        public bool isListView;
        public PhotoAlbumModel selectPhotoAlbumItem;
        /// <summary>
        /// Parent detail view model whose ToolButtonCollection gets the Add, Show and Hide buttons.
        /// The first constructor leaves it null, and every toolbar method checks for null and then
        /// does nothing.
        /// </summary>
        private ARDetailBaseControlViewModel arDetailVM;
        /// <summary>
        /// Per-device thumbnail cache folder set by InitPhotoData. It stays null when the app data
        /// path is empty; the thumbnail worker then finds no cache file and WritePhotoThumnail
        /// returns early, so thumbnails are downloaded each time.
        /// </summary>
        private string _tempSavePath;
        public ARPhotoAlbumControl viewControl;
        /// <summary>
        /// Id and title of the album last passed to SwitchAlbumPhoto. GetToDeviceTracks uses them
        /// to name the export folder when only the selected photos are sent.
        /// </summary>
        private string albumsKey = "";
        private string albumName = "";
        /// <summary>
        /// Album that was selected when GetDatas began. LoadPhotoDataToView selects it again after
        /// the reload if an album with the same id still exists, and then sets this back to null.
        /// </summary>
        public PhotoAlbumModel _upPhotoAlbumModel;
        private BitmapImage _defaultPhotoImage;
        private BitmapImage _selPhotoImage;
        private BitmapImage _hoverPhotoImage;
        private BitmapImage _selPanoramasImage;
        private BitmapImage _hoverPanoramasImage;
        private Visibility _isGridViewVisiable = Visibility.Hidden;
        /// <summary>
        /// Set true while GetDatas and the LoadPhotoDataToView thread run, and false when that
        /// thread has filled the caches.
        /// </summary>
        private bool _isRefreshLoad;
        public bool IsRefreshLoad
	    {
	        get { return _isRefreshLoad; }
	        set { _isRefreshLoad = value; }
	    }
	
        public Visibility IsGridViewVisiable 
        {
            get { return _isGridViewVisiable; }
            set { _isGridViewVisiable = value;
            this.OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set { _isTileViewVisiable = value;
            this.OnPropertyChanged("IsTileViewVisiable");
            }
        }

        private Visibility _isShowCollection = Visibility.Collapsed;
        public Visibility IsShowCollection
        {
            get { return _isShowCollection; }
            set { _isShowCollection = value;
            this.OnPropertyChanged("IsShowCollection");
            }
        }

        private Visibility _isShowPhoto = Visibility.Collapsed;
        public Visibility IsShowPhoto
        {
            get { return _isShowPhoto; }
            set { _isShowPhoto = value;
            this.OnPropertyChanged("IsShowPhoto");
            }
        }

        private Visibility _isHasPhotoData = Visibility.Collapsed;
        public Visibility IsHasPhotoData
        {
            get { return _isHasPhotoData; }
            set { _isHasPhotoData = value; 
            this.OnPropertyChanged("IsHasPhotoData");
            }
        }

        /// <summary>
        /// Set true once LoadPhotoDataToView's thread has filled the per-album caches, whether or
        /// not any photos were found.
        /// </summary>
        private bool _alreadyLoad = false;
        public bool AlreadyLoad
        {
            get { return _alreadyLoad; }
            set { _alreadyLoad = value; }
        }

        /// <summary>
        /// The default sizes below are the base for ReSetPhotoSize: a 122 photo inside a 144 cell.
        /// The same extra width is added to all four values, so the 22-unit margin around the photo
        /// never changes.
        /// </summary>
        private double defaultPhotoWidth = 122;
        private double _photoWidth = 122;
        public double PhotoWidth
        {
            get { return _photoWidth; }
            set
            {
                _photoWidth = value;
                OnPropertyChanged("PhotoWidth");
            }
        }

        private double defaultPhotoHeight = 122;
        private double _photoHeight = 122;
        public double PhotoHeight
        {
            get { return _photoHeight; }
            set
            {
                _photoHeight = value;
                OnPropertyChanged("PhotoHeight");
            }
        }

        private double defaultPhotoItemWidth = 144;
        private double _photoItemWidth = 144;
        public double PhotoItemWidth
        {
            get { return _photoItemWidth; }
            set
            {
                _photoItemWidth = value;
                this.OnPropertyChanged("PhotoItemWidth");
            }
        }

        private double defaultPhotoItemHeight = 144;
        private double _photoItemHeight = 144;
        public double PhotoItemHeight
        {
            get
            {
                return _photoItemHeight;
            }
            set
            {
                _photoItemHeight = value;
                this.OnPropertyChanged("PhotoItemHeight");
            }
        }

        /// <summary>
        /// Three-state select-all value: true when every photo in PhotosInAlbum is selected, null
        /// when only some are, and false when none are. CheckAllCheckBox computes it and
        /// IsAllCheckedEvent flips it.
        /// </summary>
        private bool? _isAllChecked = false;
        public bool? IsAllChecked
        {
            get { return _isAllChecked; }
            set
            {
                _isAllChecked = value;
                this.OnPropertyChanged("IsAllChecked");
            }
        }

        /// <summary>
        /// Placeholder shown when an album has no photos. The code switches it between the
        /// hidden-album tips and the normal tips when it holds a NoDataControl.
        /// </summary>
        private UserControl _childeNoData;
        public UserControl ChildeNoData
        {
            get { return _childeNoData; }
            set
            {

                _childeNoData = value;
                OnPropertyChanged("ChildeNoData");
            }
        }

        private ObservableCollection<PhotoAlbumModel> _photoAlbumList = new ObservableCollection<PhotoAlbumModel>();
        public ObservableCollection<PhotoAlbumModel> PhotoAlbumList
        {
            get { return _photoAlbumList; }
            set
            {
                _photoAlbumList = value;
                this.OnPropertyChanged("PhotoAlbumList");
            }
        }

        private ObservableCollection<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> _photosInAlbum = new ObservableCollection<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
        public ObservableCollection<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> PhotosInAlbum
        {
            get { return _photosInAlbum; }
            set
            {
                _photosInAlbum = value;
                this.OnPropertyChanged("PhotosInAlbum");
            }
        }

        /// <summary>
        /// Auto-reset signal that wakes the thumbnail worker after it has emptied _stackUrl.
        /// LoadPhoto2 sets it when new work arrives, and StopLoadImageThread sets it so the worker
        /// can see IsLoop turn false and exit.
        /// </summary>
        private AutoResetEvent mEvent = new AutoResetEvent(false);

        /// <summary>
        /// Pending thumbnail requests, last in first out, so the batch queued most recently is
        /// served first. Every push, pop and clear happens under thumbnailUrlLock because the UI
        /// side and the worker thread both touch it.
        /// </summary>
        private Stack<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> _stackUrl = new Stack<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
        /// <summary>
        /// Both locks are static, so all instances of this view model share them, even though each
        /// instance has its own stack and loop flag.
        /// </summary>
        private static readonly object thumbnailUrlLock = new object();
        private static readonly object isLoopLock = new object();

        /// <summary>
        /// Read and written only through IsLoop, which locks isLoopLock because the worker thread
        /// polls it while other threads clear it.
        /// </summary>
        private bool _isLoop = true;
        /// <summary>
        /// 判断线程嗖Loop循环为真继续，否则结束
        /// </summary>
        public bool IsLoop
        {
            get
            {
                lock (isLoopLock)
                {
                    return _isLoop;
                }
            }
            set
            {
                lock (isLoopLock)
                {
                    _isLoop = value;
                }
            }
        }

        /// <summary>
        /// Used without a parent detail view model, so toolbar changes are skipped. The default
        /// image must exist before InitPhotoData's thread builds view models that use it.
        /// </summary>
        public ARPhotosViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            this.CreateNoDataControl();
            CreatePhotoDefaultImage();
            InitPhotoData();
        }
        /// <summary>
        /// Same as the first constructor, but it keeps the parent view model for toolbar edits. It
        /// also starts the placeholder with hidden-photo tips, which SwitchAlbumPhoto switches back
        /// for normal albums.
        /// </summary>
        public ARPhotosViewModel(MenuItemModel menuItem, ARDetailBaseControlViewModel arControlDetailVM)
            : base(menuItem)
        {
            this.CreateNoDataControl();

            if (Application.Current != null)
            {
                // The control is built inside Dispatcher.Invoke because WPF controls must be
                // created on the UI thread. Invoke runs synchronously, so ChildeNoData is set
                // before loading begins.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ChildeNoData = new NoDataControl(false, menuItemModel.ItemCategory);
                    if (ChildeNoData is NoDataControl)
                    {
                        NoDataControl control = ChildeNoData as NoDataControl;
                        if (control != null)
                        {
                            control.CreateHidenPhotoTips();
                        }
                    }
                }));
            }
            arDetailVM = arControlDetailVM;
            CreatePhotoDefaultImage();
            InitPhotoData();
        }

        #region Init when load datas

        /// <summary>
        /// Runs the first load on a background thread named PhotoThread. It creates the cache
        /// folders and the HTTP client, then calls GetDatas. The finally block always marks the
        /// menu item loaded, hides the spinner, re-enables the tools, posts statistics and syncs
        /// the select-all box, even when the load throws.
        /// </summary>
        private void InitPhotoData()
        {
            new Thread(new ThreadStart(delegate()
            {
                try
                {
                    string appDataDir = CommonTools.GetAPPDATAPath();
                    string appCacheFilesFolderPath = "";
                    if (!string.IsNullOrEmpty(appDataDir))
                    {
                        // The cache path nests as CacheFiles, then the item category, then the
                        // serial number, and each level is created if missing. A serial such as
                        // "ab:cd" becomes the folder "ab_cd" because ':' is not allowed in Windows
                        // folder names.
                        appCacheFilesFolderPath = System.IO.Path.Combine(appDataDir, "CacheFiles");
                        if (!System.IO.Directory.Exists(appCacheFilesFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(appCacheFilesFolderPath);
                        }

                        _tempSavePath = System.IO.Path.Combine(appCacheFilesFolderPath, this.menuItemModel.ItemCategory.ToString());

                        if (!System.IO.Directory.Exists(_tempSavePath))
                        {
                            System.IO.Directory.CreateDirectory(_tempSavePath);
                        }
                        _tempSavePath = System.IO.Path.Combine(_tempSavePath, menuItemModel.SerialNo.Replace(':', '_'));
                        if (!System.IO.Directory.Exists(_tempSavePath))
                        {
                            System.IO.Directory.CreateDirectory(_tempSavePath);
                        }
                    }

                    _httpPhoto = new HttpPhoto(this.menuItemModel.IPAddressPort);
                    if (_httpPhoto == null)
                    {
                        return;
                    }
                    // Shares the client with the base class through arCommunicate, so base-class
                    // operations reach the same device connection.
                    arCommunicate = _httpPhoto;
                    GetDatas();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android photo exception:" + ex.Message);
                }
                finally
                {
                    menuItemModel.IsLoadComplete = true;
                    this.IsDataLoading = Visibility.Collapsed;
                    this.SetDetailToolsBtnEnable(true);
                    // CountNumber was set by GetDatas. The size passed here is 0; StatisticalData
                    // is the path that also sums photo sizes.
                    this.StatisticalDatas(menuItemModel.CountNumber, 0);
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (viewControl != null && viewControl.allCheckBox != null)
                            {
                                viewControl.allCheckBox.IsChecked = this.CheckAllCheckBox();
                            }
                        })); 
                    }
                }
            }))
            { Name = "PhotoThread" }
            .Start();
        }

        /// <summary>
        /// Runs on a worker thread. It shows the loading state, queries every album and pages in
        /// its photos, records the total, sets the no-data state and toolbar, and then calls
        /// LoadPhotoAlbumDataView followed by LoadPhotoDataToView. Query failures are logged, and
        /// the method goes on with whatever lists it has.
        /// </summary>
        private void GetDatas()
        {
            _isRefreshLoad = true;
            this.IsDataLoading = Visibility.Visible;
            this.IsHasData = Visibility.Collapsed;
            this.SetDetailToolsBtnEnable(false);
            this.UpdateLoadDataProgress();
            if (Application.Current == null)
            {
                return;
            }
            // Remembers the current album before the list is cleared so LoadPhotoDataToView can
            // select it again after a refresh.
            if (PhotoAlbumList != null)
            {
                _upPhotoAlbumModel = PhotoAlbumList.ToList().Find(p => p.IsSelected);
            }
            // BeginInvoke queues the clearing without waiting, so the device query below runs
            // while the UI thread empties the bound collections. Setting cachePhotoInAlbum to null
            // forces SearchData to take a new snapshot.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (PhotosInAlbum != null)
                {
                    PhotosInAlbum.Clear();
                }
                if (cachesPhotoDataList.Count > 0)
                {
                    cachesPhotoDataList.Clear();
                }
                if (PhotoAlbumList != null)
                {
                    PhotoAlbumList.Clear();
                }
                cachePhotoInAlbum = null;
            }));
            try
            {
                LogMessager.WriteInfo("Query android photo from apk");
                // The album list comes first; each album's photos are then fetched page by page by
                // GetAlbumHttpPhotoModels. An exception in any album ends the whole loop and
                // leaves the photos gathered so far.
                AllAlbumDatas = _httpPhoto.Query<List<HttpPhotoAlbumModel>>();
                if (AllAlbumDatas != null)
                {
                    if (photoAlbumGroup == null)
                    {
                        photoAlbumGroup = new Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>>();
                    }
                    if (AllAPKDatas == null)
                    {
                        AllAPKDatas = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                    }
                    photoAlbumGroup.Clear();
                    AllAPKDatas.Clear();
                    foreach (HttpPhotoAlbumModel album in AllAlbumDatas)
                    {
                        List<AdHttpCommLibrary.Model.HttpPhotoModel> albumPhotos = GetAlbumHttpPhotoModels(album);
                        // If an album id appears twice in the result, its second batch of photos
                        // is appended to the first entry instead of throwing on a duplicate key.
                        if (!photoAlbumGroup.ContainsKey(album.albumId))
                        {
                            photoAlbumGroup.Add(album.albumId, albumPhotos);
                        }
                        else
                        {
                            photoAlbumGroup[album.albumId].AddRange(albumPhotos);
                        }
                        albumPhotos.ForEach(p => { AllAPKDatas.Add(p); });
                    }
                    if (AllAPKDatas != null)
                    {
                        LogMessager.WriteInfo("Query android photo from apk end.count:" + AllAPKDatas.Count.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query Device photo Is Error. Exception:" + ex.Message);
            }
            // Zero photos, or a null list, gives the no-data state and removes the Show and Hide
            // buttons, since there is nothing to hide or show.
            menuItemModel.CountNumber = AllAPKDatas != null ? AllAPKDatas.Count : 0;
            if (menuItemModel.CountNumber > 0)
            {
                menuItemModel.CountVisibiliy = Visibility.Visible;
            }
            if (AllAPKDatas != null)
            {
                if (AllAPKDatas.Count == 0)
                {
                    RemoveShowAndHideBtn();
                    this.IsHasData = Visibility.Visible;
                    this.IsDataLoading = Visibility.Collapsed;
                }
                else
                {
                    this.IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                RemoveShowAndHideBtn();
                this.IsHasData = Visibility.Visible;
            }
            // Only a refresh (IsRefreshData set by Refresh) puts the Add button back, because an
            // earlier HideOrShowToolBtn(false) may have removed it.
            if (IsRefreshData && Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    AddToolBtn();
                }));
            }
            // The album list must be built first: LoadPhotoDataToView reads PhotoAlbumList to pick
            // and switch to the selected album once the caches are filled.
            LoadPhotoAlbumDataView();
            LoadPhotoDataToView();
            menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// These two setters are always called as a pair so that exactly one of the grid view and
        /// the tile view is visible.
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }
        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        /// <summary>
        /// Restores the Add button from the parent's button cache if it is missing. It inserts at
        /// position 2 only when the collection already has more than two buttons; otherwise the
        /// button stays absent.
        /// </summary>
        private void AddToolBtn()
        {
            if (this.arDetailVM != null)
            {
                ToolButtonModel toolModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Add);
                if (toolModel == null)
                {
                    toolModel = this.arDetailVM.FindCacheToolButton(ToolButtonType.Add);
                    if (toolModel != null && this.arDetailVM.ToolButtonCollection.Count > 2)
                    {
                        this.arDetailVM.ToolButtonCollection.Insert(2, toolModel);
                    }
                }
            }
        }
        /// <summary>
        /// Passing true restores Add (at position 2, as in AddToolBtn), adds Hide and removes Show.
        /// Passing false removes Add, adds Show and removes Hide. Show and Hide are therefore never
        /// both added by one call.
        /// </summary>
        public void HideOrShowToolBtn(bool isAddBtnEnable)
        {
            if (this.arDetailVM != null)
            {
                ToolButtonModel toolModel = null;
                if (isAddBtnEnable)
                {
                    toolModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Add);
                    if (toolModel == null)
                    {
                        toolModel = this.arDetailVM.FindCacheToolButton(ToolButtonType.Add);
                        if (toolModel != null && this.arDetailVM.ToolButtonCollection.Count > 2)
                        {
                            this.arDetailVM.ToolButtonCollection.Insert(2, toolModel);
                        }
                    }
                    ToolButtonModel exportToolModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Hide);
                    if (exportToolModel == null)
                    {
                        exportToolModel = this.arDetailVM.FindCacheToolButton(ToolButtonType.Hide);
                        if (exportToolModel != null)
                        {
                            this.arDetailVM.ToolButtonCollection.Add(exportToolModel);
                        }
                    }
                    ToolButtonModel showToolBtnModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Show);
                    if (showToolBtnModel != null)
                    {
                        this.arDetailVM.ToolButtonCollection.Remove(showToolBtnModel);
                    }
                }
                else
                {
                    toolModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Add);
                    if (toolModel != null)
                    {
                        this.arDetailVM.ToolButtonCollection.Remove(toolModel);
                    }
                    ToolButtonModel removeToolModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Show);
                    if (removeToolModel == null)
                    {
                        removeToolModel = this.arDetailVM.FindCacheToolButton(ToolButtonType.Show);
                        // Added from the cache without a null check, so a cache miss adds a null
                        // entry to the collection.
                        this.arDetailVM.ToolButtonCollection.Add(removeToolModel);                        
                    }
                    ToolButtonModel hideToolBtnModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Hide);
                    if (hideToolBtnModel != null)
                    {
                        this.arDetailVM.ToolButtonCollection.Remove(hideToolBtnModel);
                    }
                }

            }
        }
        /// <summary>
        /// Removes both the Show and the Hide button on the UI thread. GetDatas calls it when the
        /// device has no photos.
        /// </summary>
        public void RemoveShowAndHideBtn()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
           {
               if (this.arDetailVM != null)
               {
                   ToolButtonModel showToolBtnModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Show);
                   if (showToolBtnModel != null)
                   {
                       this.arDetailVM.ToolButtonCollection.Remove(showToolBtnModel);
                   }
                   ToolButtonModel hideToolBtnModel = this.arDetailVM.ToolButtonCollection.ToList().Find(t => t.ToolBtnType == ToolButtonType.Hide);
                   if (hideToolBtnModel != null)
                   {
                       this.arDetailVM.ToolButtonCollection.Remove(hideToolBtnModel);
                   }
               }
           }));
            }
        }


        /// <summary>
        /// Built once on the UI thread from a resource URI. Every view model created by
        /// LoadPhotoDataToView and AddNewFolderNameChangeEvent starts with this image until its
        /// real thumbnail arrives.
        /// </summary>
        private void CreatePhotoDefaultImage()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (_defaultPhotoImage == null)
                {
                    _defaultPhotoImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
                }
            }));
        }

        /// <summary>
        /// Rebuilds PhotoAlbumList on the UI thread from photoAlbumGroup, skipping empty albums. It
        /// sets the title, count, node path and icons, orders the albums, and then selects a
        /// default album. Nothing happens when AllAPKDatas is empty, because GetDatas has already
        /// shown the no-data state.
        /// </summary>
        private void LoadPhotoAlbumDataView()
        {
            if (this.AllAPKDatas != null && this.AllAPKDatas.Count > 0)
            {
                ImageAlbum imageAlbumDatas = new ImageAlbum();

                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {

                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                    {
                        PhotoAlbumList.Clear();
                    }

                    if (photoAlbumGroup != null && photoAlbumGroup.Count > 0)
                    {
                        // Albums are visited largest first, so ordinary albums appear in
                        // descending photo count. The special albums are then moved to the front
                        // by the insert rules below.
                        foreach (KeyValuePair<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>> item in photoAlbumGroup.OrderByDescending(d => d.Value.Count))
                        {
                            if (item.Value != null && item.Value.Count > 0)
                            {
                                PhotoAlbumModel panelAlbum = new PhotoAlbumModel();
                                panelAlbum.AlbumId = item.Key;
                                panelAlbum.AlbumKey = -1000;
                                panelAlbum.AlbumTitle = item.Key;
                                // The album's folder on the phone, as a new album's (see AddNewFolderNameChangeEvent), from its photos' path.
                                panelAlbum.PhotoAlbumNode = item.Value[0].url.Substring(0, item.Value[0].url.LastIndexOf('/'));

                                // The album id is the title until a matching entry in
                                // AllAlbumDatas supplies a display name.
                                if (AllAlbumDatas != null && AllAlbumDatas.Exists(p => p.albumId == item.Key))
                                {
                                    panelAlbum.AlbumTitle = AllAlbumDatas.Find(p => p.albumId == item.Key).name;
                                }
                                panelAlbum.AlbumCount = item.Value.Count;
                                // The hidden album is recognized only by its title matching a
                                // localized resource string, so a normal album with that same
                                // title is treated as hidden too.
                                if (panelAlbum.AlbumTitle == LanguageResManager.GetResourceValue("photoView_id_7"))
                                {
                                    panelAlbum.AlbumTitleKey = "photoView_id_7";
                                    panelAlbum.IsHideImgAlbum = true;
                                }
                                if (panelAlbum.AlbumTitle == "From AnyTrans")
                                {
                                    panelAlbum.IsFromAnytransAlbum = true;
                                }
                                if (panelAlbum.AlbumTitle == LanguageResManager.GetResourceValue("photoView_id_6"))
                                {
                                    panelAlbum.iconImageKey = "MoveToiOSPhotoAppAlbum";
                                    panelAlbum.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoAppAlbum")));
                                    panelAlbum.iconHoverImageKey = "MoveToiOSPhotoAppAlbumHover";
                                    panelAlbum.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoAppAlbumHover")));
                                }
                                else if (panelAlbum.IsHideImgAlbum)
                                {
                                    panelAlbum.iconImageKey = "AndroidPhotoHidelAlbum";
                                    panelAlbum.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidPhotoHidelAlbum")));
                                    panelAlbum.iconHoverImageKey = "AndroidPhotoHideAlbumHover";
                                    panelAlbum.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AndroidPhotoHideAlbumHover")));
                                }
                                else
                                {
                                    panelAlbum.iconImageKey = "MoveToiOSPhotoLocalAlbum";
                                    panelAlbum.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoLocalAlbum")));
                                    panelAlbum.iconHoverImageKey = "MoveToiOSPhotoLocalAlbumHover";
                                    panelAlbum.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoLocalAlbumHover")));
                                }
                                // Placement example with Camera (50 photos), the hidden album (10)
                                // and the fixed-title album (5). Camera is added, giving [Camera].
                                // The hidden album is inserted at 0, giving [Hidden, Camera]. The
                                // fixed-title album is inserted at 0, giving [fixed, Hidden,
                                // Camera]. If the fixed-title album came first, the hidden album
                                // would be inserted at index 1 instead.
                                if (panelAlbum.IsHideImgAlbum)
                                {
                                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                                    {
                                        if (PhotoAlbumList[0].IsFromAnytransAlbum)
                                        {
                                            PhotoAlbumList.Insert(1, panelAlbum);
                                        }
                                        else
                                        {
                                            PhotoAlbumList.Insert(0, panelAlbum);
                                        }
                                    }
                                    else
                                    {
                                        PhotoAlbumList.Insert(0, panelAlbum);
                                    }
                                }
                                else if (panelAlbum.IsFromAnytransAlbum)
                                {
                                    PhotoAlbumList.Insert(0, panelAlbum);
                                }
                                else
                                {
                                    PhotoAlbumList.Add(panelAlbum);
                                }
                            }
                        }
                    }
                }));

                // Invoke is synchronous, so PhotoAlbumList is complete here. An empty list happens
                // when every album had zero photos.
                if (PhotoAlbumList == null || PhotoAlbumList.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                    this.IsShowCollection = Visibility.Collapsed;
                    this.IsHasPhotoData = Visibility.Collapsed;
                    this.IsShowPhoto = Visibility.Collapsed;
                    return;
                }

                // Preselects the first non-empty ordinary album, skipping the hidden and
                // fixed-title albums. If all albums are special, none is selected here and
                // LoadPhotoDataToView falls back to the first.
                foreach (PhotoAlbumModel panelAlbum in PhotoAlbumList)
                {
                    if (panelAlbum.AlbumCount > 0 && !panelAlbum.IsFromAnytransAlbum && !panelAlbum.IsHideImgAlbum)
                    {
                        panelAlbum.IsSelected = true;
                        break;
                    }
                }
                this.IsHasData = Visibility.Collapsed;
                this.IsShowCollection = Visibility.Visible;
                this.IsHasPhotoData = Visibility.Collapsed;
                this.IsShowPhoto = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Builds the per-album view-model caches on a background thread named LoadPhotosThread,
        /// one Dispatcher call per album. It then restores or chooses the selected album and calls
        /// SwitchAlbumPhoto, and finally clears the loading and refresh flags so Refresh can run
        /// again.
        /// </summary>
        public void LoadPhotoDataToView()
        {
            try
            {
                new Thread(new ThreadStart(delegate()
                {
                    if (this.AllAPKDatas != null && this.AllAPKDatas.Count > 0)
                    {
                        _isRefreshLoad = true;
                        if (photoAlbumGroup != null)
                        {
                            foreach (var album in photoAlbumGroup)
                            {
                                if (Application.Current == null)
                                {
                                    break;
                                }
                                // Each album's view models are created on the UI thread because
                                // they take the default BitmapImage, which belongs to that thread.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> panelPhotoVMList = new List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
                                    // When an album already has a cache entry, its list is reused
                                    // and the new models are appended to it. GetDatas clears the
                                    // cache first, so normally a fresh list is created and added.
                                    if (cachesPhotoDataList.ContainsKey(album.Key))
                                    {
                                        panelPhotoVMList = cachesPhotoDataList[album.Key];
                                    }

                                    foreach (AdHttpCommLibrary.Model.HttpPhotoModel photoModel in album.Value)
                                    {
                                        AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM = new AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel(photoModel);
                                        panelPhotoVM.PhotoThumbnailImage = _defaultPhotoImage;
                                        panelPhotoVMList.Add(panelPhotoVM);
                                    }
                                    if (!cachesPhotoDataList.ContainsKey(album.Key))
                                    {
                                        cachesPhotoDataList.Add(album.Key, panelPhotoVMList);
                                    }
                                }));
                            }
                        }
                    }
                    _isRefreshLoad = false;
                    AlreadyLoad = true;
                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0 && Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // Restores the album selected before GetDatas by matching ids, which
                            // deselects every other album. Without a match, the preselection from
                            // LoadPhotoAlbumDataView stands, and failing that the first album is
                            // used.
                            if (_upPhotoAlbumModel != null && PhotoAlbumList.Any(p => p.AlbumId == _upPhotoAlbumModel.AlbumId))
                            {
                                PhotoAlbumList.ToList().ForEach(p =>
                                {
                                    p.IsSelected = p.AlbumId == _upPhotoAlbumModel.AlbumId;
                                });
                            }
                            _upPhotoAlbumModel = null;

                            PhotoAlbumModel selectAlbumVM = PhotoAlbumList.ToList().Find(p => p.IsSelected);
                            if (selectAlbumVM == null)
                            {
                                selectAlbumVM = PhotoAlbumList[0];
                                selectAlbumVM.IsSelected = true;
                            }
                            SwitchAlbumPhoto(selectAlbumVM);
                        }));
                    }
                    IsDataLoading = Visibility.Collapsed;
                    IsRefreshData = false;
                }))
                { Name = "LoadPhotosThread" }
                .Start();
            }
            catch (Exception ex)
            {
                IsDataLoading = Visibility.Collapsed;
                IsRefreshData = false;
                LogMessager.WriteInfo("Load PhotoData to view exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Pages through one album with up to 100 photos per request. Each reply's start value
        /// becomes the next request's start, and -1 ends the loop. A null reply or a null list also
        /// ends it and keeps the pages already gathered.
        /// </summary>
        public List<AdHttpCommLibrary.Model.HttpPhotoModel> GetAlbumHttpPhotoModels(HttpPhotoAlbumModel album)
        {
            List<AdHttpCommLibrary.Model.HttpPhotoModel> httpPhotos = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
            int index = 0;
            int maxCount = 100;
            int start = 0;
            AdHttpCommLibrary.Model.HttpPhotoRoot rootData;
            do
            {
                start = index;
                rootData = _httpPhoto.QueryList<HttpPhotoRoot>(album.albumId, start, maxCount);
                if (rootData == null || rootData.list == null)
                {
                    break;
                }
                index = rootData.start;
                rootData.list.ForEach(p => { httpPhotos.Add(p); });
            }
            while (rootData.start != -1);
            return httpPhotos;
        }

        /// <summary>
        /// Makes the album current: it copies its cached view models into a new PhotosInAlbum,
        /// drops pending thumbnail requests from the previous album, and queues the first page of
        /// thumbnails. An album with no cached photos shows the placeholder, using hidden-album
        /// tips for the hidden album and normal tips otherwise.
        /// </summary>
        public void SwitchAlbumPhoto(PhotoAlbumModel photoAlbumVM)
        {
            if (!photoAlbumVM.IsSelected)
            {
                photoAlbumVM.IsSelected = true;
            }
            selectPhotoAlbumItem = photoAlbumVM;
            if (PhotosInAlbum != null)
            {
                PhotosInAlbum.Clear();
            }
            albumsKey = photoAlbumVM.AlbumId;
            albumName = photoAlbumVM.AlbumTitle;
            if (cachesPhotoDataList.ContainsKey(photoAlbumVM.AlbumId))
            {
                // A new ObservableCollection over the cache list, so search and removal on
                // PhotosInAlbum do not change the cache list itself. The view models inside are
                // shared with the cache.
                PhotosInAlbum = new ObservableCollection<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>(cachesPhotoDataList[photoAlbumVM.AlbumId]);
            }

            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                IsShowPhoto = Visibility.Visible;
                IsHasPhotoData = Visibility.Collapsed;

                // Clearing under the lock stops the worker from fetching thumbnails for the album
                // the user just left.
                lock (thumbnailUrlLock)
                {
                    if (_stackUrl != null && _stackUrl.Count > 0)
                    {
                        _stackUrl.Clear();
                    }
                }

                // Only the first 20 photos are queued here: an album of 35 queues 20, and one of 7
                // queues all 7. Further thumbnails are requested through LoadPhoto2 from outside
                // this class.
                int count = PhotosInAlbum.Count >= 20 ? 20 : PhotosInAlbum.Count;

                List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> loadDatas = PhotosInAlbum.Take(count).ToList<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
                LoadPhoto2(loadDatas);
            }
            else
            {
                IsShowPhoto = Visibility.Collapsed;
                IsHasPhotoData = Visibility.Visible;
                if (photoAlbumVM.IsHideImgAlbum)
                {
                    if (ChildeNoData is NoDataControl)
                    {
                        NoDataControl control = ChildeNoData as NoDataControl;
                        if (control != null)
                        {
                            control.CreateHidenPhotoTips();
                        }
                    }
                }
                else
                {
                    if (ChildeNoData is NoDataControl)
                    {
                        NoDataControl control = ChildeNoData as NoDataControl;
                        if (control != null)
                        {
                            if (control.isHidenPhotoTips)
                            {
                                control.SwitchToNormalPhotoTips();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one thumbnail synchronously on the calling thread, without the disk cache. It
        /// does nothing for a photo already loaded or one with neither an image URL nor a thumbnail
        /// URL.
        /// </summary>
        public void LoadPhoto(AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM)
        {
            if (panelPhotoVM == null || panelPhotoVM.IsDownloadSuccess)
            {
                return;
            }
            if (string.IsNullOrEmpty(panelPhotoVM.ImageurlPM) && string.IsNullOrEmpty(panelPhotoVM.ThmburlPM))
            {
                return;
            }
            panelPhotoVM.ImageData = (byte[])_httpPhoto.GetThumbnailData(panelPhotoVM._photoModel);
            // A reply of 4 bytes or fewer is treated as no image, and the tooltip shows the
            // no-data text. Success is recorded only when the bytes decode to a bitmap.
            if (panelPhotoVM.ImageData != null && panelPhotoVM.ImageData.Length > 4)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (!string.IsNullOrEmpty(panelPhotoVM.ImageurlPM) || !string.IsNullOrEmpty(panelPhotoVM.ThmburlPM))
                    {
                        panelPhotoVM.TipsContent = panelPhotoVM.NamePM + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + CommonTools.GetFileSizeString(panelPhotoVM.Imagesize, 2);
                        BitmapSource source = ImageHelper.ConvertBytesToBitmapSource(panelPhotoVM.ImageData);
                        if (source != null)
                        {
                            panelPhotoVM.PhotoThumbnailImage = source;
                            panelPhotoVM.IsDownloadSuccess = true;
                        }
                    }
                }));
            }
            else
            {
                panelPhotoVM.TipsContent = LanguageResManager.GetResourceValue("Photo_NoData");
            }
        }

        /// <summary>
        /// Queues a batch of thumbnail requests for the worker. It first trims the stack to its top
        /// 10 entries, pushes the batch, and then either starts the worker thread or wakes it.
        /// </summary>
        public void LoadPhoto2(List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> panelPhotoVM)
        {
            if (panelPhotoVM == null || panelPhotoVM.Count <= 0)
            {
                return;
            }
            lock (thumbnailUrlLock)
            {
                // Popping 10 into newStack leaves the oldest kept item on top. Building a Stack
                // from newStack enumerates top to bottom and pushes in that order, so the original
                // order comes back. Example: with 15 queued and A on top, the new stack holds A
                // through J with A on top, and the other 5 are dropped.
                if (_stackUrl.Count > 10)
                {
                    Stack<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> newStack = new Stack<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
                    for (int i = 0; i < 10; i++)
                    {
                        newStack.Push(_stackUrl.Pop());
                    }
                    _stackUrl = new Stack<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>(newStack);
                }
                // Pushing from the last index down leaves the batch's first photo on top, so
                // photos load in display order: [p0, p1, p2] pops as p0, p1, p2.
                for (int i = panelPhotoVM.Count - 1; i > -1; i--)
                {
                    _stackUrl.Push(panelPhotoVM[i]);
                }
            }
            // _loadThumnailThread is null before the first call and after StopLoadImageThread, and
            // only then is a new worker started. Otherwise the running worker is signalled; if it
            // is busy, the signal stays set and it skips the next wait.
            if (_loadThumnailThread == null)
            {
                IsLoop = true;
                GetThumbnailFromServer();
            }
            else
            {
                mEvent.Set();
            }
        }

        private Thread _loadThumnailThread;
        /// <summary>
        /// Worker body. The inner loop pops and handles requests until the stack is empty. The
        /// outer loop then waits on mEvent and sleeps 600 ms so that rapid LoadPhoto2 calls pile up
        /// into one pass. Clearing IsLoop ends both loops after the current item.
        /// </summary>
        private void GetThumbnailFromServer()
        {
            _loadThumnailThread = new Thread(new ThreadStart(delegate()
            {
                while (IsLoop)
                {
                    while (IsLoop)
                    {
                        // The count is read without the lock only as a quick check. The pop below
                        // checks it again under the lock because SwitchAlbumPhoto or
                        // StopLoadImageThread may empty the stack in between.
                        if (_stackUrl.Count > 0)
                        {
                            AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM = null;
                            lock (thumbnailUrlLock)
                            {
                                panelPhotoVM = _stackUrl.Count > 0 ? _stackUrl.Pop() : null;
                            }
                            if (panelPhotoVM != null)
                            {
                                if (!string.IsNullOrEmpty(panelPhotoVM.ImageurlPM) || !string.IsNullOrEmpty(panelPhotoVM.ThmburlPM))
                                {
                                    // The tooltip shows the photo name and its formatted size, and
                                    // it is set on every pass for photos that have a URL.
                                    panelPhotoVM.TipsContent = panelPhotoVM.NamePM + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + CommonTools.GetFileSizeString(panelPhotoVM.Imagesize, 2);
                                }
                                if (!panelPhotoVM.IsDownloadSuccess)
                                {
                                    if (!string.IsNullOrEmpty(panelPhotoVM.ImageurlPM) || !string.IsNullOrEmpty(panelPhotoVM.ThmburlPM))
                                    {
                                        // Cache files are named by photo id and name, such as
                                        // "42_IMG.jpg". GetPathInFolder yields null for a name
                                        // that resolves outside the cache folder; this becomes an
                                        // empty path, which File.Exists reports as missing, so the
                                        // photo is downloaded.
                                        string photoFileName = panelPhotoVM.IdPM + "_" + panelPhotoVM.NamePM;
                                        string photoPath = "";
                                        if (!string.IsNullOrEmpty(_tempSavePath))
                                        {
                                            photoPath = GetPathInFolder(_tempSavePath, photoFileName) ?? "";
                                        }
                                        if (File.Exists(photoPath))
                                        {
                                            LoadLocalCachePhoto(panelPhotoVM, photoPath);
                                        }
                                        else
                                        {
                                            // The download runs on this worker thread. Only the
                                            // bitmap decode and assignment happen on the UI
                                            // thread, where the bound image property lives.
                                            panelPhotoVM.ImageData = (byte[])_httpPhoto.GetThumbnailData(panelPhotoVM._photoModel);
                                            if (panelPhotoVM.ImageData != null && panelPhotoVM.ImageData.Length > 4)
                                            {
                                                if (Application.Current != null)
                                                {
                                                    Application.Current.Dispatcher.Invoke((Action)(() =>
                                                    {
                                                        BitmapSource source = ImageHelper.ConvertBytesToBitmapSource(panelPhotoVM.ImageData);
                                                        if (source != null)
                                                        {
                                                            panelPhotoVM.PhotoThumbnailImage = source;
                                                        }
                                                    })); 
                                                }
                                                // The bytes go to disk before ImageData is cleared;
                                                // WritePhotoThumnail reads ImageData. Dropping the
                                                // bytes afterwards keeps only the decoded bitmap in
                                                // memory.
                                                WritePhotoThumnail(panelPhotoVM);

                                                panelPhotoVM.ImageData = null;
                                                panelPhotoVM.IsDownloadSuccess = true;
                                            }
                                            else
                                            {
                                                panelPhotoVM.TipsContent = LanguageResManager.GetResourceValue("Photo_NoData");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For a photo already marked as loaded, the flag is re-derived
                                    // from its cached file. The thumbnail is reloaded from disk
                                    // when that file still exists, and the flag turns false when
                                    // it does not.
                                    panelPhotoVM.IsDownloadSuccess = File.Exists(panelPhotoVM.PhotoDataLocalPath);
                                    if (panelPhotoVM.IsDownloadSuccess)
                                    {
                                        LoadLocalCachePhoto(panelPhotoVM, panelPhotoVM.PhotoDataLocalPath);
                                    }
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Reached when the stack is empty. The thread blocks here until LoadPhoto2 or
                    // StopLoadImageThread signals it.
                    this.mEvent.WaitOne();
                    Thread.Sleep(600);
                }
            }))
            {
                Name = "GetThumbnailFromServerThread"
            };
            _loadThumnailThread.Start();
        }

        /// <summary>
        /// Reads a cached thumbnail file in full and decodes it on the UI thread. Any successful
        /// read marks the photo loaded, but only files over 64 bytes are decoded. A read failure is
        /// logged and leaves the flag as it was, so the next pass tries again.
        /// </summary>
        private void LoadLocalCachePhoto(AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel photoVM, string cachePath)
        {
            FileStream fStream = null;
            BinaryReader bReader = null;
            byte[] data = null;

            try
            {
                // Opened with read and write access. If another process holds the file, the open
                // throws and the catch below logs it.
                fStream = File.Open(cachePath, FileMode.Open, FileAccess.ReadWrite);
                bReader = new BinaryReader(fStream);
                data = bReader.ReadBytes((int)fStream.Length);
                if (data != null && data.Length > 64)
                {
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            BitmapSource source = ImageHelper.ConvertBytesToBitmapSource(data);
                            if (source != null)
                            {
                                photoVM.PhotoThumbnailImage = source;
                            }
                        })); 
                    }
                }
                photoVM.IsDownloadSuccess = true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read caches photo exception:" + ex.Message);
            }
            finally
            {
                if (bReader != null)
                {
                    bReader.Close();
                }
                if (fStream != null)
                {
                    fStream.Close();
                }
                if (data != null)
                {
                    data = null;
                }
            }
        }

        /// <summary>
        /// Saves the downloaded thumbnail bytes under the cache folder with the same id and name
        /// pattern that the worker looks up. It records the file path and byte length on the view
        /// model. Nothing is written when there is no data or no cache folder, or when the name
        /// resolves outside that folder.
        /// </summary>
        private void WritePhotoThumnail(AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel photoVM)
        {
            if (photoVM == null || photoVM.ImageData == null || string.IsNullOrEmpty(_tempSavePath))
            {
                return;
            }
            string deviceSerialnumStr = menuItemModel.SerialNo;

            string photoFileName = photoVM.IdPM + "_" + photoVM.NamePM;
            try
            {
                string cachePath = GetPathInFolder(_tempSavePath, photoFileName);
                if (cachePath == null)
                {
                    return;
                }
                File.WriteAllBytes(cachePath, photoVM.ImageData);
                photoVM.PhotoDataLocalPath = cachePath;
                photoVM.MapPhotoLength = photoVM.ImageData.Length;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Wirte photo thumbnail exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Joins a folder and a name, and returns the result only if its full path stays inside the
        /// folder; otherwise it returns null. The comparison ignores case and adds a trailing
        /// separator, so a sibling folder whose name starts the same way does not count as inside.
        /// </summary>
        private static string GetPathInFolder(string basePath, string name)
        {
            string combined = System.IO.Path.Combine(basePath, name);
            string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullCombined = System.IO.Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            // Example: base "C:\Cache" and name "..\x" resolve to "C:\x", which does not start
            // with "C:\Cache\", so the result is null. A rooted name such as "D:\y" also fails,
            // because Path.Combine returns it unchanged.
            return fullCombined.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) ? combined : null;
        }

        /// <summary>
        /// Stops the thumbnail worker: it clears the loop flag, wakes the worker so it can leave
        /// its wait, and drops queued requests. Setting the thread field to null makes the next
        /// LoadPhoto2 start a new worker instead of signalling this one.
        /// </summary>
        public void StopLoadImageThread()
        {
            this.IsLoop = false;
            mEvent.Set();
            lock (thumbnailUrlLock)
            {
                if (_stackUrl != null && _stackUrl.Count > 0)
                {
                    _stackUrl.Clear();
                }
            }
            _loadThumnailThread = null;
        }
        #endregion

        #region Add datas
        /// <summary>
        /// Imports files to the device, taking them from a drag-and-drop or from a file dialog
        /// filtered by media type. Each drop path is used once and then cleared. It builds an
        /// import view model aimed at the selected album when there is one, and hands a transfer
        /// control to the host through OnOpenTransferViewEvent.
        /// </summary>
        public override void AddData()
        {
            string[] filePathes = null;
            if (IsDropImport)
            {
                if (this.DropFilePathes != null)
                {
                    filePathes = DropFilePathes;
                }
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                string filter = GetMediaFilter();

                if (string.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                filePathes = ToolsHelperView.FileChooseDialog(filter, true);
            }
            if (filePathes == null || filePathes.Count() == 0)
            {
                this.IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // Going over the AddDataCount resource limit only shows a message; the import still
            // proceeds with every chosen file.
            if (filePathes.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))));
            }
            LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", this.menuItemModel.ItemCategory, filePathes.Count()));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DetailAction, EventAction.ViewImportAction, DetailOp.AndroidToAndroid, this.menuItemModel.ItemCategory.ToString(), filePathes.Count());

            if (selectPhotoAlbumItem != null)
            {
                androidTransferVM = new AndroidImportViewModel(filePathes, this.menuItemModel, _httpPhoto, selectPhotoAlbumItem.AlbumId);
            }
            else
            {
                androidTransferVM = new AndroidImportViewModel(filePathes, this.menuItemModel, _httpPhoto);
            }
            // Both handlers unsubscribe themselves. Completion triggers a Refresh, so newly
            // imported photos appear only after a full reload.
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            AndroidTransferExportControl androidTransferExport = new AndroidTransferExportControl(menuItemModel);
            androidTransferExport.DataContext = androidTransferVM;

            OnOpenTransferViewEvent(androidTransferExport);
        }

        /// <summary>
        /// Runs when the import finishes. It logs the success count to analytics, resets
        /// drop-import state and reloads all albums from the device through Refresh.
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DetailAction, EventAction.ViewImportCountAction, DetailOp.AndroidToAndroid, menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
            {
                androidTransferVM.ImportCompletedEvent -= new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            this.IsDropImport = false;
            this.Refresh();
        }
        /// <summary>
        /// Runs when the transfer view closes. It detaches the handler, drops the import view model
        /// and tells the host to close the view.
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }


        public string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, true);
        }
        #endregion

        #region Export datas
        /// <summary>
        /// Sends photos through an AdImageToiTunes manager. The call is synchronous, so the event
        /// handlers are attached only for its duration. GetOperationItems has already set
        /// totalCount and totalSize, and trims the set for unregistered copies. An empty selection
        /// reports 100% and returns.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            this.copySize = 0;
            this.totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", this.menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            IEnumerable<AdHttpCommLibrary.Model.HttpPhotoModel> photosInAlbum = this.GetOperationItems(isAllExport);
            if (photosInAlbum == null || photosInAlbum.Count() == 0)
            {
                OnTransferProgressEvent(100);
                return;
            }
            adToiTunesManager = new AdImageToiTunes(_httpPhoto);
            adToiTunesManager.TransferProgressEvent += new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent += new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);

            adToiTunesManager.ToiTunes(menuItemModel, photosInAlbum.ToList());
            adToiTunesManager.TransferProgressEvent -= new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent -= new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);
            successCount = adToiTunesManager.successCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, this.menuItemModel.MenuItemName));

            OnTransferCountEvent(successCount, totalCount);

            RecoveryInitStatus();
            adToiTunesManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", this.menuItemModel.MenuItemName));
        }

        void adToiTunesManager_TransferProgressEvent(double process)
        {
            OnTransferProgressEvent(process);
        }
        void adToiTunesManager_SingleTransferItemEvent(string name)
        {
            OnTransferFileInfoEvent(name);
        }

        /// <summary>
        /// Here progress is a 0–1 fraction of totalCount, such as 3 of 12 giving 0.25, unlike the
        /// 0–100 values passed elsewhere.
        /// </summary>
        void exportManager_TransferResultEvent(double successCount)
        {
            double progress = successCount / totalCount;
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Used only by _adPhoto_TransferProgressEvent to scale each album's progress into overall
        /// progress across exportItems.
        /// </summary>
        double exportGroupCount = 0;
        double exportGroupTotalCount = 0;

        Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>> exportItems;
        /// <summary>
        /// Exports photos to the PC album by album, each into a folder named after the album. It
        /// resets the counters, groups the items, counts them, picks a target path from the drag
        /// target or the default export path, and calls Export once per group with the progress and
        /// success handlers attached. When the client or the album list is missing, nothing is
        /// exported but 100% and the counts are still reported.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            this.isCreateFloderSuccess = true;
            this.copySize = 0;
            this.totalSize = 0;
            this.successCount = 0;
            exportGroupCount = 0;
            exportGroupTotalCount = 0;
            exportItems = null;
            totalCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", this.menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            exportItems = GetOperationItemsByGroup(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100);
                return;
            }
            // totalCount is the sum of all group sizes. Example: groups of 3 and 4 photos give
            // exportGroupTotalCount 2 and totalCount 7.
            exportGroupTotalCount = exportItems.Count();

            foreach (var item in exportItems)
            {
                foreach (HttpPhotoModel photo in item.Value)
                {
                    totalCount++;
                }
            }

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DetailAction, EventAction.ViewExportToPCAction, DetailOp.AndroidToPC, this.menuItemModel.ItemCategory.ToString(), exportItems.Count());

            DateTime timeBefore = DateTime.Now;

            string path = "";
            bool isFormTempGetExportPath = true;
            // A drag export writes every group straight into the dropped path with no per-album
            // subfolder. The flag is cleared so the next export goes back to the default path.
            if (IsDragExport)
            {
                IsDragExport = false;
                if (DropFilePathes.Length != 0)
                {
                    isFormTempGetExportPath = false;
                    path = DropFilePathes[0];
                }
            }
            if (string.IsNullOrEmpty(path))
            {
                path = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }
            if (_httpPhoto != null && this.AllAlbumDatas != null)
            {
                _httpPhoto.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(_adPhoto_SingleTransferItemEvent);
                _httpPhoto.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(_adPhoto_TransferProgressEvent);
                _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);

                string resultFolderPath = "";
                RecoverySingle recoveryInfoVM = RecoverySingle.CreateInstence();
                // Copies the user's keep-original-time setting to the client before any group is
                // exported.
                _httpPhoto.IsKeepCreateDate = recoveryInfoVM.IsKeepOriginalTime;
                foreach (var item in exportItems)
                {
                    // The folder name is the album's display name if known, otherwise its id. An
                    // empty key falls back to the selected album's title. If GetPathInFolder
                    // rejects the name, files go straight into the export root.
                    if (isFormTempGetExportPath)
                    {
                        if (!string.IsNullOrEmpty(item.Key))
                        {
                            string folderName = item.Key;
                            HttpPhotoAlbumModel album = this.AllAlbumDatas.FirstOrDefault(p => p.albumId == item.Key);
                            if (album != null && !string.IsNullOrEmpty(album.name))
                            {
                                folderName = album.name;
                            }
                            resultFolderPath = GetPathInFolder(path, folderName) ?? path;
                        }
                        else
                        {
                            if (selectPhotoAlbumItem != null)
                            {
                                resultFolderPath = GetPathInFolder(path, selectPhotoAlbumItem.AlbumTitle) ?? path;
                            }
                            else
                            {
                                resultFolderPath = path;
                            }
                        }
                    }
                    else
                    {
                        resultFolderPath = path;
                    }

                    string result = _httpPhoto.Export(resultFolderPath, item.Value);
                    LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.", this.menuItemModel.MenuItemName, result));
                    exportGroupCount++;
                }

                _httpPhoto.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(_adPhoto_SingleTransferItemEvent);
                _httpPhoto.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(_adPhoto_TransferProgressEvent);
                _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                // Called once after all groups, since each Export call above reuses the same
                // connection.
                _httpPhoto.DisposeAndroidCommunicate();
            }


            OnTransferProgressEvent(100);
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DetailAction, EventAction.ViewExportCountAction, DetailOp.AndroidToPC, this.menuItemModel.ItemCategory.ToString(), successCount);
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, this.menuItemModel.MenuItemName));

            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", this.menuItemModel.MenuItemName));

            DateTime timeAfter = DateTime.Now;
            // Subtracting the two tick counts and taking Duration gives the elapsed time as a
            // positive span for the log.
            TimeSpan ts1 = new TimeSpan(timeBefore.Ticks);
            TimeSpan ts2 = new TimeSpan(timeAfter.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            LogMessager.WriteInfo("Export Time:" + ts3.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Turns one album's 0–100 progress into overall progress. Example: with 4 groups, the
        /// second group (exportGroupCount 1) at 50 gives (0.5 + 1) / 4 × 100 = 37.5.
        /// </summary>
        void _adPhoto_TransferProgressEvent(double progress)
        {
            progress = ((progress / 100) + exportGroupCount) / exportItems.Count() * 100;
            if (exportItems != null)
            {
                OnTransferProgressEvent(progress);
            }
        }
        void _adPhoto_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        /// <summary>
        /// Gives copySize / totalSize as a fraction, using the byte counters reset at the start of
        /// each export.
        /// </summary>
        void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double progress = copySize / totalSize;
            OnTransferProgressEvent(progress);
        }
        #endregion


        #region Import datas
        public override void ImportToDevice()
        {

        }
        /// <summary>
        /// Hides or unhides the selected photos after a progress window opens. isShow only picks
        /// the wording: true means unhide, false means hide, and null picks based on whether the
        /// selected album is the hidden one. The actual action in OperationPhoto_LoadCompleted
        /// always follows the selected album.
        /// </summary>
        internal void HideShow( bool? isShow)
        {
            hideList = this.GetADData(false);
            if (hideList != null && hideList.Count > 0)
            {
                deleteWindow = new DeleteProgressWindow();
                string messageToDeleting = "";
                if (isShow == true)
                {
                    messageToDeleting = LanguageResManager.GetResourceValue("OperationPhotoUnHiding");
                }
                else if (isShow == false)
                {
                    messageToDeleting = LanguageResManager.GetResourceValue("OperationPhotoHiding");
                }
                else
                {
                    if (this.selectPhotoAlbumItem.AlbumTitle == LanguageResManager.GetResourceValue("photoView_id_7"))
                    {
                        messageToDeleting = LanguageResManager.GetResourceValue("OperationPhotoUnHiding");
                    }
                    else
                    {
                        messageToDeleting = LanguageResManager.GetResourceValue("OperationPhotoHiding");
                    }
                }
                this.SetDeleteTip(messageToDeleting);

                ProgramCaches copyManager = ProgramCaches.getInstence();
                deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(OperationPhoto_LoadCompleted);
                deleteWindow.Closed += new EventHandler(OperationPhoto_Closed);
                // The work starts only when the window raises LoadSucessEvent. Closing it early
                // triggers OperationPhoto_Closed.
                ToolsHelperView.OpenTipsWindow(deleteWindow, "");
            }
            else
            {
                string message = "";
                if (isShow == true)
                {
                    message = LanguageResManager.GetResourceValue("Export_View_Selected_unhideTips");
                }
                else if (isShow == false)
                {
                    message = LanguageResManager.GetResourceValue("Export_View_Selected_hideTips");
                }
                else
                {
                    if (this.selectPhotoAlbumItem.AlbumTitle == LanguageResManager.GetResourceValue("photoView_id_7"))
                    {
                        message = LanguageResManager.GetResourceValue("Export_View_Selected_unhideTips");
                    }
                    else
                    {
                        message = LanguageResManager.GetResourceValue("Export_View_Selected_hideTips");
                    }
                }

                ToolsHelperView.OpenConfirmWindow(message);
            }
        }
        /// <summary>
        /// If the progress window closes before the hide or show call returns, IsSkip is set on the
        /// client so it can stop the remaining items.
        /// </summary>
        private void OperationPhoto_Closed(object sender, EventArgs e)
        {
            if (!this.isOperationPhotoFinish)
            {
                if (_httpPhoto != null)
                {
                    _httpPhoto.IsSkip = true;
                }
            }
        }

        /// <summary>
        /// Runs on a background thread named OperationPhoto. The hidden album gets Show and every
        /// other album gets Hide. Afterwards it resets the skip flag, closes the window and reloads
        /// everything, since photos move between albums.
        /// </summary>
        void OperationPhoto_LoadCompleted()
        {
            new Thread(new ThreadStart(delegate()
            {
                // Cleared before the device call so OperationPhoto_Closed can tell a window closed
                // mid-operation from one closed after the call returned.
                isOperationPhotoFinish = false;
                if (this.selectPhotoAlbumItem.IsHideImgAlbum)
                {
                    _httpPhoto.Show(hideList);
                }
                else
                {
                    _httpPhoto.Hide(hideList);
                }
                _httpPhoto.IsSkip = false;
                isOperationPhotoFinish = true;
                if (Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (deleteWindow != null)
                        {
                            deleteWindow.Close();
                        }
                    }));
                }

                hideList = null;
                Refresh();
            }))
            { Name = "OperationPhoto", IsBackground = true }.Start();

        }

        AndroidTransfer.View.WindowView.Dialog.DeleteProgressWindow deleteWindow;
        List<AdHttpCommLibrary.Model.HttpPhotoModel> arPhotoDeleteList;
        bool isOperationPhotoFinish;
        List<AdHttpCommLibrary.Model.HttpPhotoModel> hideList;
        int albumCount;
        double _totalProgress;
        /// <summary>
        /// Deletes the selected photos after the user confirms. The actual deletion runs in
        /// deleteWindow_LoadSucessEvent once the progress window raises LoadSucessEvent. With
        /// nothing selected, a tip appears instead, and it differs when the whole screen is in the
        /// no-data state. It always returns true.
        /// </summary>
        public bool Delete()
        {
            arPhotoDeleteList = GetADData(false);
            if (arPhotoDeleteList != null && arPhotoDeleteList.Count > 0)
            {
                string msg = "";
                // One photo gets the singular confirmation text and any larger count the plural.
                if (arPhotoDeleteList.Count == 1)
                {
                    msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(msg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    successCount = 0;
                    ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    msg = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    this.SetDeleteTip(msg);
                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                }
            }
            else if (this.IsHasData == Visibility.Visible)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)));
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"));
            }
            return true;
        }
        /// <summary>
        /// Returns a new list that is never null: every photo when isAllItem is true, otherwise the
        /// models behind the selected items in PhotosInAlbum. Changing the returned list does not
        /// change AllAPKDatas.
        /// </summary>
        public List<AdHttpCommLibrary.Model.HttpPhotoModel> GetADData(bool isAllItem)
        {
            List<AdHttpCommLibrary.Model.HttpPhotoModel> adPhotoDataList = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();

            List<AdHttpCommLibrary.Model.HttpPhotoModel> deletePhotos = null;
            if (isAllItem)
            {
                deletePhotos = AllAPKDatas;
            }
            else
            {
                deletePhotos = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel vm in PhotosInAlbum.Where(c => c.IsSelected).ToList())
                {
                    deletePhotos.Add(vm._photoModel);
                }
            }
            if (deletePhotos != null && deletePhotos.Count() > 0)
            {
                foreach (AdHttpCommLibrary.Model.HttpPhotoModel apkPhotoModel in deletePhotos)
                {
                    adPhotoDataList.Add(apkPhotoModel);
                }
            }
            return adPhotoDataList;
        }

        /// <summary>
        /// Runs the delete on a background thread named delete_Photo_thread. Photos in the hidden
        /// album go through DeleteHidePhoto and all others through Delete. The client reports each
        /// removed id to _adPhoto_SingleDeleteADTrackEvent, which drops it from AllAPKDatas,
        /// PhotosInAlbum and the album cache, and each success adds to successCount for the
        /// completion message.
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            new Thread(new ThreadStart(delegate()
            {
                _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                _httpPhoto.SingleDeleteADTrackEvent += new BaseHttpCommunicate.SingleDeleteADTrackHandler(_adPhoto_SingleDeleteADTrackEvent);
                if (this.selectPhotoAlbumItem.IsHideImgAlbum)
                {
                    _httpPhoto.DeleteHidePhoto(arPhotoDeleteList);
                }
                else
                {
                    _httpPhoto.Delete(arPhotoDeleteList);
                }
                _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                _httpPhoto.SingleDeleteADTrackEvent -= new BaseHttpCommunicate.SingleDeleteADTrackHandler(_adPhoto_SingleDeleteADTrackEvent);
                string messageToDeleteSucessTip = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                // successCount is final by now, so the window's completion text shows the right
                // count and the singular or plural wording.
                SetDeleteTip(messageToDeleteSucessTip, true);
                arPhotoDeleteList = null;

                StatisticalData();
                ClearSearch(true);
                // Album counts are updated here instead of by a reload. When the album becomes
                // empty, its cache entry and tile are removed and the first remaining album is
                // selected.
                if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                {
                    IsShowPhoto = Visibility.Visible;
                    IsHasPhotoData = Visibility.Collapsed;
                    this.selectPhotoAlbumItem.AlbumCount = PhotosInAlbum.Count;
                }
                else
                {
                    this.selectPhotoAlbumItem.AlbumCount = 0;
                    IsShowPhoto = Visibility.Collapsed;
                    IsHasPhotoData = Visibility.Visible;

                    if (Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (this.selectPhotoAlbumItem.IsHideImgAlbum)
                            {
                                if (ChildeNoData is NoDataControl)
                                {
                                    NoDataControl control = ChildeNoData as NoDataControl;
                                    if (control != null)
                                    {
                                        control.CreateHidenPhotoTips();
                                    }
                                }
                            }
                            else
                            {
                                if (ChildeNoData is NoDataControl)
                                {
                                    NoDataControl control = ChildeNoData as NoDataControl;
                                    if (control != null)
                                    {
                                        if(control.isHidenPhotoTips)
                                        control.SwitchToNormalPhotoTips();
                                    }
                                }
                            }
                        }));
                    }
                    //必须这样做，否则下次切换到另外的相册的时候会出错

                    if (cachesPhotoDataList.ContainsKey(this.selectPhotoAlbumItem.AlbumId))
                    {
                        cachesPhotoDataList.Remove(this.selectPhotoAlbumItem.AlbumId);
                        // Only the first tile with a matching id is removed; the loop breaks right
                        // after, which also keeps the enumerator from running over the changed
                        // list.
                        using (IEnumerator<PhotoAlbumModel> enumerator = this.PhotoAlbumList.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                PhotoAlbumModel item = enumerator.Current;
                                if (item.AlbumId == this.selectPhotoAlbumItem.AlbumId)
                                {
                                    if (Application.Current == null)
                                    {
                                        break;
                                    }
                                    Application.Current.Dispatcher.Invoke((Action)(() =>
                                    {
                                        PhotoAlbumList.Remove(item);
                                        if (PhotoAlbumList.Count > 0)
                                        {
                                            PhotoAlbumModel selectAlbumVM = PhotoAlbumList[0];
                                            SwitchAlbumPhoto(selectAlbumVM);
                                        }
                                    }));
                                    break;
                                }
                            }
                        }
                    }
                    if (PhotoAlbumList == null || PhotoAlbumList.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                        this.IsShowCollection = Visibility.Collapsed;
                        this.IsHasPhotoData = Visibility.Collapsed;
                        this.IsShowPhoto = Visibility.Collapsed;
                    }
                }
                // Syncs the select-all box with whatever selection remains after the removals.
                if (Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (viewControl != null && viewControl.allCheckBox != null)
                        {
                            viewControl.allCheckBox.IsChecked = this.CheckAllCheckBox();
                        }
                    })); 
                }
            }))
            { 
                Name = "delete_Photo_thread"
            }
            .Start();
        }

        /// <summary>
        /// Called once for each photo id the device reports as deleted.
        /// </summary>
        void _adPhoto_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Updates the progress window's text through BeginInvoke, so it can be called from any
        /// thread and returns at once. With isSucess set, it swaps the progress bar for a summary
        /// that uses the singular wording when successCount is 0 or 1 and the plural otherwise.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = System.Windows.Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = System.Windows.Visibility.Visible;

                        if (successCount <= 1)
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), @successCount);
                        }
                        else
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), @successCount);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Removes one photo id from AllAPKDatas, PhotosInAlbum and the selected album's cache list
        /// on the UI thread. The cache list is a separate list from PhotosInAlbum, so both need the
        /// removal.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
               {
                   if (this.AllAPKDatas != null && this.AllAPKDatas.Count >= 1)
                   {
                       for (int i = 0; i < this.AllAPKDatas.Count(); i++)
                       {
                           if (this.AllAPKDatas[i].id == vID)
                           {
                               this.AllAPKDatas.RemoveAt(i);
                           }
                       }
                       for (int i = 0; i < PhotosInAlbum.Count; i++)
                       {
                           if (PhotosInAlbum[i].IdPM == vID)
                           {
                               PhotosInAlbum.RemoveAt(i);
                           }
                       }
                       if (this.cachesPhotoDataList.ContainsKey(this.selectPhotoAlbumItem.AlbumId))
                       {
                           List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> removeCache = this.cachesPhotoDataList[selectPhotoAlbumItem.AlbumId];
                           if (removeCache != null)
                           {
                               for (int i = 0; i < removeCache.Count; i++)
                               {
                                   if (removeCache[i].IdPM == vID)
                                   {
                                       removeCache.RemoveAt(i);
                                   }
                               }
                           }
                       }
                   }
               }));
            }
        }

        /// <summary>
        /// Reports the item count and the summed byte size of all loaded photos to the base class;
        /// empty or null data reports 0 and 0.
        /// </summary>
        private void StatisticalData()
        {
            this.ItemName = menuItemModel.MenuItemName;
            int counts = 0;
            long totalSize = 0;

            if (this.AllAPKDatas != null && this.AllAPKDatas.Count > 0)
            {
                counts = this.AllAPKDatas.Count;
                totalSize = this.AllAPKDatas.Sum(t => t.size);
            }
            StatisticalDatas(counts, totalSize);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reloads everything on a background thread named RefreshPhotoThread. IsRefreshData blocks
        /// a second call until LoadPhotoDataToView's thread clears it, so overlapping refreshes are
        /// dropped rather than queued.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            new Thread(new ThreadStart(delegate()
            {
                IsDataLoading = Visibility.Visible;
                this.SetDetailToolsBtnEnable(false);
                GetDatas();
            }))
            { Name = "RefreshPhotoThread" }
            .Start();
        }

        /// <summary>
        /// Counts the selected photos in the album currently shown, or in the filtered list while a
        /// search is active; it is 0 when the list is empty.
        /// </summary>
        public override int GetSelectCount()
        {
            if (PhotosInAlbum == null || PhotosInAlbum.Count == 0)
            {
                return 0;
            }
            IEnumerable<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> list = PhotosInAlbum.Where(c => c.IsSelected);
            if (list != null)
            {
                return list.Count();
            }
            return 0;
        }

        /// <summary>
        /// Returns the photos for a flat transfer: every photo, or the selected ones. Unregistered
        /// copies are limited to the first FreeItems photos, and IsExceedLimit is set when that
        /// trims anything. It also sets totalCount and totalSize as a side effect and returns null
        /// instead of an empty set.
        /// </summary>
        private IEnumerable<AdHttpCommLibrary.Model.HttpPhotoModel> GetOperationItems(bool isAllItem)
        {
            IEnumerable<AdHttpCommLibrary.Model.HttpPhotoModel> list = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    if (AllAPKDatas.Count > validTool.FreeItems)
                    {
                        validTool.IsExceedLimit = true;
                        list = AllAPKDatas.GetRange(0, validTool.FreeItems);
                    }
                    else
                    {
                        list = AllAPKDatas;
                    }
                }
                else
                {
                    list = AllAPKDatas;
                }
            }
            else
            {
                List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> panelPhotoVMList = PhotosInAlbum.Where(c => c.IsSelected).ToList();
                List<AdHttpCommLibrary.Model.HttpPhotoModel> contactDatas = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM in panelPhotoVMList)
                {
                    contactDatas.Add(panelPhotoVM._photoModel);
                }
                if (contactDatas != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTool = ProgramValidTools.getInstance();
                        if (contactDatas.Count() > validTool.FreeItems)
                        {
                            validTool.IsExceedLimit = true;
                            list = contactDatas.GetRange(0, validTool.FreeItems);
                        }
                        else
                        {
                            list = contactDatas;
                        }
                    }
                    else
                    {
                        list = contactDatas;
                    }
                }
            }
            if (list != null && list.Count() > 0)
            {
                totalCount = list.Count();
                totalSize = list.Sum(t => t.size);
                LogMessager.WriteInfo("Android photo Total Size:" + this.totalSize + " Total Count:" + this.totalCount);
                return list;
            }
            return null;
        }
        
        /// <summary>
        /// Copies either every photo shown or only the selected ones and sets totalCount; it
        /// returns null when that leaves nothing.
        /// </summary>
        private List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> GetToiCloudItems(bool isAllItem)
        {
            if (PhotosInAlbum == null)
            {
                return null;
            }
            List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> apkPhotoDataList = null;
            if (isAllItem)
            {
                apkPhotoDataList = new List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>(PhotosInAlbum);
            }
            else
            {
                List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> selectItems = PhotosInAlbum.Where(m => m.IsSelected).ToList();
                if (selectItems != null)
                {
                    apkPhotoDataList = selectItems;
                }
            }
            if (apkPhotoDataList != null && apkPhotoDataList.Count() > 0)
            {
                totalCount = apkPhotoDataList.Count();
                LogMessager.WriteInfo("device to icloud Photo Total Count:" + this.totalCount);
                return new List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>(apkPhotoDataList);
            }
            return null;
        }

        /// <summary>
        /// Groups photos by album id for per-album export. Registered copies get photoAlbumGroup
        /// itself rather than a copy. Selected photos are grouped by their own albumId after
        /// trimming to FreeItems for unregistered copies.
        /// </summary>
        public Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>> GetOperationItemsByGroup(bool isAllItem)
        {
            Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>> list = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    list = new Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>>();
                    int freeItemCount = ProgramValidTools.getInstance().FreeItems;
                    // The free allowance is spent album by album in dictionary order. Example with
                    // FreeItems 5 and albums of 3 and 4: the first is taken whole, leaving 2; the
                    // second gets GetRange(0, 2), leaving -2; any later album is skipped.
                    foreach (var item in photoAlbumGroup)
                    {
                        if (freeItemCount > 0)
                        {
                            if (item.Value.Count() > freeItemCount)
                            {
                                list.Add(item.Key, item.Value.GetRange(0, freeItemCount));
                            }
                            else
                            {
                                list.Add(item.Key, item.Value);
                            }
                            freeItemCount -= item.Value.Count();
                        }
                    }
                }
                else
                {
                    list = photoAlbumGroup;
                }
            }
            else
            {
                List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> panelPhotoVMList = PhotosInAlbum.Where(c => c.IsSelected).ToList();
                if (!SoftwareInfo.IsRegister)
                {
                    int freeItemCount = ProgramValidTools.getInstance().FreeItems;
                    if (panelPhotoVMList.Count > freeItemCount)
                    {
                        panelPhotoVMList = panelPhotoVMList.GetRange(0, freeItemCount);
                    }
                }
                List<AdHttpCommLibrary.Model.HttpPhotoModel> contactDatas = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                list = new Dictionary<string, List<AdHttpCommLibrary.Model.HttpPhotoModel>>();
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM in panelPhotoVMList)
                {
                    if (!list.ContainsKey(panelPhotoVM._photoModel.albumId))
                    {
                        List<AdHttpCommLibrary.Model.HttpPhotoModel> photoList = new List<HttpPhotoModel>();
                        photoList.Add(panelPhotoVM._photoModel);
                        list.Add(panelPhotoVM._photoModel.albumId, photoList);
                    }
                    else
                    {
                        list[panelPhotoVM._photoModel.albumId].Add(panelPhotoVM._photoModel);
                    }
                }
            }
            return list;
        }
        

        /// <summary>
        /// Filters the current album's photos by name. Repeating the last search text returns false
        /// without doing anything. An empty search restores the album from its cache, or from the
        /// snapshot when no album is selected. A non-empty search replaces PhotosInAlbum with the
        /// matches and returns whether any were found.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData)
            {
                return false;
            }
            else
            {
                lastSearchData = searchContent;
            }
            // The snapshot is taken from PhotosInAlbum before it is filtered, so it is the full
            // album as long as it is null or empty on the first search.
            if (this.cachePhotoInAlbum == null || this.cachePhotoInAlbum.Count == 0)
            {
                this.cachePhotoInAlbum = PhotosInAlbum.ToList<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();
            }
            if (Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    PhotosInAlbum.Clear();
                    // Restoring from cachesPhotoDataList instead of the snapshot brings back
                    // photos deleted from the cache and excludes those removed since the snapshot.
                    if (selectPhotoAlbumItem != null)
                    {
                        foreach (var key in cachesPhotoDataList)
                        {
                            if (key.Key == selectPhotoAlbumItem.AlbumId)
                            {
                                foreach (var item in key.Value)
                                {
                                    PhotosInAlbum.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in cachePhotoInAlbum)
                        {
                            PhotosInAlbum.Add(item);
                        }
                    }

                    IsHasPhotoData = Visibility.Collapsed;
                    IsShowPhoto = Visibility.Visible;
                    cachePhotoInAlbum = null;
                }));
                return true;
            }
            else
            {
                // Example: the search "Img 01" becomes "img01" and matches the name
                // "IMG_img01.jpg" after that name is lowercased and stripped of spaces too.
                searchContent = searchContent.ToLower().Replace(" ", "");
                List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> searchResult = cachePhotoInAlbum.FindAll(
                    photo =>
                    {
                        // Each name is lowercased with spaces removed before the match, and so
                        // is searchContent.
                        return photo.NamePM.ToLower().Replace(" ", "").Contains(searchContent);
                    });
                if (searchResult != null && searchResult.Count > 0)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            PhotosInAlbum.Clear();
                            foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel item in searchResult)
                            {
                                PhotosInAlbum.Add(item);
                            }

                            IsHasPhotoData = Visibility.Collapsed;
                            IsShowPhoto = Visibility.Visible;
                        }));
                    }
                }
                else
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            IsHasPhotoData = Visibility.Visible;
                            IsShowPhoto = Visibility.Collapsed;
                            PhotosInAlbum.Clear();
                        }));
                    }
                }
                // The matching Invoke calls above are synchronous, so this count already reflects
                // the new contents.
                if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Forgets the search snapshot and the last query, and clears the search box text. The next
        /// SearchData then snapshots the album afresh, and even a repeated query runs again.
        /// </summary>
        public void InitSearch()
        {
            cachePhotoInAlbum = null;
            lastSearchData = "";
            ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
        }
        #endregion

        /// <summary>
        /// Exports photos into a fresh temp folder, which is emptied first, one subfolder per
        /// album. It then collects every exported file path, keyed by album folder name, for an
        /// import to another device. exportCount is added to, not reset, so callers can total
        /// several categories.
        /// </summary>
        public Dictionary<string, List<string>> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            albumCount = 0;
            _totalProgress = 0;

            Dictionary<string, List<string>> list = new Dictionary<string, List<string>>();
            string appOtherTempFolderPath = RecoverySingle.CreateInstence().ExportPath;
            string serialNumFolderPath = "";
            if (!string.IsNullOrEmpty(appOtherTempFolderPath))
            {
                serialNumFolderPath = System.IO.Path.Combine(appOtherTempFolderPath, "Temp");
                serialNumFolderPath = System.IO.Path.Combine(serialNumFolderPath, this.menuItemModel.ItemCategory.ToString());
                if (System.IO.Directory.Exists(serialNumFolderPath))
                {
                    ToolsHelperView.DeleteFolderFiles(serialNumFolderPath);
                }

                if (!System.IO.Directory.Exists(serialNumFolderPath))
                {
                    System.IO.Directory.CreateDirectory(serialNumFolderPath);
                }
            }
            // In the all-items path every album is exported. IsSkip ends the loop between albums,
            // and CheckSuspendThread is called before each album.
            if (isAllItem)
            {
                bool isBreak = false;
                albumCount = photoAlbumGroup.Count;
                foreach (var item in photoAlbumGroup)
                {
                    if (this.IsSkip)
                    {
                        break;
                    }
                    CheckSuspendThread();

                    AdHttpCommLibrary.Model.HttpPhotoAlbumModel album = AllAlbumDatas.Find(p => p.albumId == item.Key);
                    string folderName = album == null ? item.Key : album.name;
                    // Folder name is the album's display name, or its id when unknown. A name that
                    // GetPathInFolder rejects makes this album write into the temp root itself.
                    string albumFolderPath = GetPathInFolder(serialNumFolderPath, folderName) ?? serialNumFolderPath;
                    if (!System.IO.Directory.Exists(albumFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(albumFolderPath);
                    }
                    List<AdHttpCommLibrary.Model.HttpPhotoModel> containList = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                    foreach (HttpPhotoModel contact in item.Value)
                    {
                        containList.Add(contact);
                    }
                    exportCount = exportCount + containList.Count;
                    if (_httpPhoto != null && containList.Count > 0)
                    {
                        _httpPhoto.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(adPhoto_SingleTransferItemEvent);
                        _httpPhoto.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(adPhoto_TransferProgressEvent);
                        _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                        string resultFlag = _httpPhoto.Export(albumFolderPath, containList);
                        // Only these two result flags are singled out for logging; any other
                        // result passes without a message.
                        if (resultFlag == "0039")
                        {
                            LogMessager.WriteInfo("Disk space not enough");
                        }
                        else if (resultFlag == "0002")
                        {
                            LogMessager.WriteInfo("Device serianumber is null.");
                        }

                        _httpPhoto.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(adPhoto_SingleTransferItemEvent);
                        _httpPhoto.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(adPhoto_TransferProgressEvent);
                        _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                        _httpPhoto.DisposeAndroidCommunicate();
                    }
                    if (isBreak)
                    {
                        break;
                    }
                }
                // Called once after all albums in this branch; the single-album branch calls it
                // after its one Export.
                RecoveryInitStatus();
            }
            else
            {
                // albumCount is 1 here, so adPhoto_TransferProgressEvent passes the album's
                // progress through unscaled.
                albumCount = 1;
                AdHttpCommLibrary.Model.HttpPhotoAlbumModel album = AllAlbumDatas.Find(p => p.albumId == albumsKey);
                string folderName = album == null ? albumName : album.name;
                string albumFolderPath = GetPathInFolder(serialNumFolderPath, folderName) ?? serialNumFolderPath;
                if (!System.IO.Directory.Exists(albumFolderPath))
                {
                    System.IO.Directory.CreateDirectory(albumFolderPath);
                }
                List<AdHttpCommLibrary.Model.HttpPhotoModel> photoModels = new List<HttpPhotoModel>();
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel vm in PhotosInAlbum.Where(c => c.IsSelected).ToList())
                {
                    photoModels.Add(vm._photoModel);
                }

                exportCount = exportCount + photoModels.Count();

                if (photoModels != null && photoModels.Count() > 0 && _httpPhoto != null)
                {
                    _httpPhoto.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(adPhoto_SingleTransferItemEvent);
                    _httpPhoto.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(adPhoto_TransferProgressEvent);
                    _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    string resultFlag = _httpPhoto.Export(albumFolderPath, photoModels.ToList());
                    if (resultFlag == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (resultFlag == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }
                    _httpPhoto.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(adPhoto_SingleTransferItemEvent);
                    _httpPhoto.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(adPhoto_TransferProgressEvent);
                    _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    RecoveryInitStatus();
                    _httpPhoto.DisposeAndroidCommunicate();
                }
            }


            // Folder scan example: subfolders Camera and Trip, holding 3 and 2 files, give keys
            // from Tools.CorrectFileName of each folder name, with 3 and 2 paths, and log 5. Files
            // in deeper folders count toward their top-level album.
            int exportTotalCount = 0;
            string[] albumFolders = System.IO.Directory.GetDirectories(serialNumFolderPath);
            if (albumFolders != null && albumFolders.Count() > 0)
            {
                foreach (string albumPath in albumFolders)
                {
                    List<string> fileList = new List<string>();
                    GetFilesFormDirectory(albumPath, ref fileList);
                    string folderKey = Tools.CorrectFileName(System.IO.Path.GetFileName(albumPath));

                    if (fileList.Count() > 0)
                    {
                        exportTotalCount += fileList.Count();
                        List<string> albumFiles = new List<string>();
                        foreach (string filePath in fileList)
                        {
                            albumFiles.Add(filePath);
                        }

                        if (albumFiles.Count() > 0)
                        {
                            list.Add(folderKey, albumFiles);
                        }
                    }
                }
            }
            else
            {
                // With no album subfolders, files directly in the temp root are grouped under the
                // category name instead.
                List<string> fileList = new List<string>();
                GetFilesFormDirectory(serialNumFolderPath, ref fileList);
                exportTotalCount += fileList.Count();
                if (fileList.Count() > 0)
                {
                    list.Add(menuItemModel.ItemCategory.ToString(), fileList);
                }
            }
            _totalProgress = 0;
            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", this.menuItemModel.MenuItemName, exportTotalCount));
            return list;
        }

        /// <summary>
        /// Records, by photo name, each photo that a skipped device transfer would have sent: all
        /// albums or just the current selection.
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            if (isAllItem)
            {
                foreach (var item in photoAlbumGroup)
                {
                    foreach (HttpPhotoModel photo in item.Value)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(photo.name);
                    }
                }
            }
            else
            {
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel vm in PhotosInAlbum.Where(c => c.IsSelected).ToList())
                {
                    ResultDataManager.getInstence().AddSkipToCollection(vm._photoModel.name);
                }
            }
        }

        /// <summary>
        /// Shared success counter: each successful report adds its count, so a batch report of 5
        /// adds 5. Failed reports add nothing.
        /// </summary>
        void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
        }
        void adPhoto_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        /// <summary>
        /// Spreads per-album progress over albumCount albums. Example with 2 albums: the first at
        /// 50 gives 25; at 100 it is banked, giving 50; the second at 50 gives (100 + 50) / 2 = 75.
        /// </summary>
        void adPhoto_TransferProgressEvent(double progress)
        {
            double result;
            if (progress >= 100)
            {
                _totalProgress += progress;
                result = _totalProgress;
            }
            else
            {
                result = _totalProgress + progress;
            }
            double overallProgress = result / albumCount;

            OnTransferProgressEvent(overallProgress);
        }

        /// <summary>
        /// Appends every file path under the folder, recursing into each subfolder after the
        /// folder's own files.
        /// </summary>
        private void GetFilesFormDirectory(string folderPath, ref List<string> fileList)
        {
            string[] files = System.IO.Directory.GetFiles(folderPath);
            if (files != null && files.Count() > 0)
            {
                fileList.AddRange(files);
            }
            string[] foldersList = System.IO.Directory.GetDirectories(folderPath);
            if (foldersList != null && foldersList.Count() > 0)
            {
                foreach (string path in foldersList)
                {
                    GetFilesFormDirectory(path, ref fileList);
                }
            }
        }

        /// <summary>
        /// Imports the collected folders to the target device, one ImportDocument call per album
        /// key. If the clone flag is set, the device is erased first, and if the distinct flag is
        /// set, Distinct is called before each album. Per-item results go to OnImportResultEvent,
        /// while progress reports are received and not forwarded.
        /// </summary>
        public void AndroidDataToAndroidDevice(Dictionary<string, List<string>> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpPhoto.EraseDevice();
                }
                LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpPhoto.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpPhoto.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);

                foreach (var importObj in importData)
                {
                    if (ProgramCaches.getInstence().IsDistinctSelect)
                    {
                        _httpPhoto.Distinct();
                    }
                    _httpPhoto.ImportDocument(importObj.Value, importObj.Key, true);
                }
                _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpPhoto.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpPhoto.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                RecoveryInitStatus();
                _httpPhoto.DisposeAndroidCommunicate();
            }
        }
        void ad_TransferProgressEvent(double progress)
        {
        }

        void ad_SingleTransferItemEvent(string itemName)
        {
            this.OnTransferFileInfoEvent(itemName);
        }

        void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            this.OnImportResultEvent(isSucess, count);
        }
        #region Preview files
        /// <summary>
        /// With no selection, a tip window opens; with a selection, the first selected photo is
        /// picked.
        /// </summary>
        public override void PreViewData()
        {
            if (PhotosInAlbum == null)
            {
                return;
            }
            IEnumerable<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> selectDatas = PhotosInAlbum.Where(p => p.IsSelected);

            if (selectDatas != null && selectDatas.Count() > 0)
            {
                AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel dataSelected = selectDatas.First();
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"));
            }
        }
        #endregion
        #region Utils


        /// <summary>
        /// Returns the text after the first colon with all colons removed, such as "album:12:3"
        /// giving "123". A name that starts with a colon gives an empty string, and a name without
        /// a colon comes back unchanged.
        /// </summary>
        private string getAlbumRecordGuid(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                return "";
            }
            string result = "";

            if (recordName.Contains(":"))
            {
                int index = recordName.IndexOf(":");
                if (index <= 0)
                {
                    return "";
                }

                result = recordName.Substring(index, recordName.Length - index);
                if (!string.IsNullOrEmpty(result))
                {
                    result = result.Replace(":", "");
                }
            }
            else
            {
                result = recordName;
            }
            return result;
        }

        /// <summary>
        /// Toggles selection for the whole album: a true or null select-all state clears every
        /// item, and false selects every item. An empty album leaves everything unchanged.
        /// </summary>
        public void IsAllCheckedEvent()
        {
            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                bool check = false;
                if (this.IsAllChecked != false)
                {
                    check = false;
                    this.IsAllChecked = false;
                }
                else
                {
                    this.IsAllChecked = true;
                    check = true;
                }
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel item in PhotosInAlbum)
                {
                    item.IsSelected = check;
                }
            }
        }

        /// <summary>
        /// Recomputes the select-all state from the items: all selected gives true, some gives
        /// null, and none gives false. An empty or null album keeps the previous value, which is
        /// also returned.
        /// </summary>
        public bool? CheckAllCheckBox()
        {
            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                int countAll = 0;
                int countSelect = 0;
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel item in PhotosInAlbum)
                {
                    countAll++;
                    if (item.IsSelected)
                    {
                        countSelect++;
                    }
                }
                if (countSelect >= countAll)
                {
                    IsAllChecked = true;
                }
                else
                {
                    if (countSelect > 0)
                    {
                        IsAllChecked = null;
                    }
                    else
                    {
                        IsAllChecked = false;
                    }
                }
            }
            return IsAllChecked;
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }

        /// <summary>
        /// Resumes first so that a paused transfer is released and can notice the skip flag set
        /// next.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();

            this.IsSkip = true;
            if (_httpPhoto != null)
            {
                _httpPhoto.SkipCommand();
            }
        }

        /// <summary>
        /// Pauses this view model and the device client together; ReStartCommand releases both.
        /// </summary>
        public override void PauseCommand()
        {
            this.IsSuspend = true;
            if (_httpPhoto != null)
            {
                _httpPhoto.PauseCommand();
            }
        }

        /// <summary>
        /// autoReset comes from the base class; setting it releases a thread waiting on it during a
        /// pause.
        /// </summary>
        public override void ReStartCommand()
        {
            this.IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpPhoto != null)
            {
                _httpPhoto.StartCommand();
            }
        }

        /// <summary>
        /// Marks every loaded photo, across all albums, as skipped by name in the shared result
        /// collection.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (this.photoAlbumGroup != null && this.photoAlbumGroup.Count > 0)
            {
                foreach (var item in photoAlbumGroup)
                {
                    foreach (HttpPhotoModel photo in item.Value)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(photo.name);
                    }
                }
            }
        }

        /// <summary>
        /// Resizes cells to fill the given width with whole 144-wide columns, sharing the leftover
        /// width evenly as an even number. Example: width 460 gives 3 columns, 28 left over, 28 / 3
        /// = 9 by integer division, made even as 8, so the cell is 152 and the photo 130. Under 144
        /// it returns without changing sizes.
        /// </summary>
        public void ReSetPhotoSize(double width)
        {
            int cellColumnCount = (int)(width / defaultPhotoItemWidth);
            if (cellColumnCount <= 0)
            {
                return;
            }
            int addWidth = (int)(width - (cellColumnCount * defaultPhotoItemWidth)) / cellColumnCount;
            
            if (addWidth % 2 != 0)
            {
                addWidth--;
            }
            PhotoItemWidth = defaultPhotoItemWidth + addWidth;
            PhotoItemHeight = defaultPhotoItemHeight + addWidth;
            PhotoWidth = defaultPhotoWidth + addWidth;
            PhotoHeight = defaultPhotoHeight + addWidth;
        }


        #region new Album folder
        /// <summary>
        /// Tells AddNewFolderNameChangeEvent which dialog is open: true while creating an album,
        /// false while renaming, and null otherwise.
        /// </summary>
        private bool? isCreateNew = null;

        private AddTextWindow addTextWindow;
        private PhotoAlbumModel photoAlbumItem;
        /// <summary>
        /// Prepares a new album tile with default title and icons, then opens the name dialog
        /// modally. The handler is attached only while ShowDialog blocks, and the mode is reset to
        /// null after the dialog closes.
        /// </summary>
        public void GroupCreateNew()
        {
            isCreateNew = true;
            photoAlbumItem = new PhotoAlbumModel();
            photoAlbumItem.AlbumKey = -1000;
            photoAlbumItem.AlbumTitle = LanguageResManager.GetResourceValue("PhotoNewAlbum");
            photoAlbumItem.iconImageKey = "MoveToiOSPhotoLocalAlbum";
            photoAlbumItem.IconImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoLocalAlbum")));
            photoAlbumItem.iconHoverImageKey = "MoveToiOSPhotoLocalAlbumHover";
            photoAlbumItem.IconHoverImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSPhotoLocalAlbumHover")));

            addTextWindow = new AddTextWindow("", MenuItemCategory.Photos, false);
            addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
            addTextWindow.WindowStartupLocation = addTextWindow.Owner == null ? System.Windows.WindowStartupLocation.CenterScreen : System.Windows.WindowStartupLocation.CenterOwner;
            addTextWindow.AddingContentEvent += new AddTextWindow.AddingContentHandler(AddNewFolderNameChangeEvent);
            addTextWindow.ShowDialog();
            addTextWindow.AddingContentEvent -= new AddTextWindow.AddingContentHandler(AddNewFolderNameChangeEvent);
            isCreateNew = null;
        }
        private string newName;
        string oldPath;
        string newPath;
        /// <summary>
        /// Handles the name dialog for both create and rename, and does nothing when it was
        /// cancelled. Names with forbidden characters, or that match a listed non-hidden album
        /// title exactly and case-sensitively, close the dialog with a message. Both creating and
        /// renaming run only when at least one album is listed.
        /// </summary>
        void AddNewFolderNameChangeEvent(string addContent)
        {
            if (!addTextWindow.IsCancel)
            {
                if (this.CheckSpecialChar(addContent, true))
                {
                    string specialChar = " \\ / : * ? \" < > | .";
                    addTextWindow.Close();
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), specialChar));
                    return;
                }
                if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                {
                    // The hidden album is skipped in this check, so a name equal to its title is
                    // accepted.
                    if (PhotoAlbumList.FirstOrDefault(p => p.AlbumTitle.Equals(addTextWindow.InputValue) && !p.IsHideImgAlbum) != null)
                    {
                        addTextWindow.Close();
                        ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("PhotoView_id_4"), addContent));
                        return;
                    }
                    if (isCreateNew == true)
                    {
                        photoAlbumItem.AlbumTitle = addTextWindow.InputValue;
                        // This node is used only until the device replies; on success the tile
                        // takes its id and title from the returned album data.
                        photoAlbumItem.PhotoAlbumNode = "/DCIM/" + photoAlbumItem.AlbumTitle;

                        // Save AlbumGroup.
                        HttpCreatePhotoGroupTrack track = _httpPhoto.CreateAlbumGroup(addContent);
                        // The device creates the album together with one photo. The tile,
                        // AllAlbumDatas, photoAlbumGroup, AllAPKDatas, the menu count and the
                        // cache all get that single photo, so the new album behaves like a loaded
                        // one without a refresh.
                        if (track != null && track.bucketData != null && track.photoData != null)
                        {
                            photoAlbumItem.AlbumId = track.bucketData.albumId;
                            photoAlbumItem.AlbumKey = -1000;
                            photoAlbumItem.AlbumTitle = track.bucketData.name;
                            photoAlbumItem.AlbumCount = 1;
                            photoAlbumItem.IsSelected = true;
                            this.PhotoAlbumList.Add(photoAlbumItem);

                            this.AllAlbumDatas.Add(track.bucketData);

                            List<AdHttpCommLibrary.Model.HttpPhotoModel> photoData = new List<HttpPhotoModel>();
                            photoData.Add(track.photoData);

                            if (!this.photoAlbumGroup.ContainsKey(track.bucketData.albumId))
                            {
                                this.photoAlbumGroup.Add(track.bucketData.albumId, photoData);
                            }
                            else
                            {
                                this.photoAlbumGroup[track.bucketData.albumId].AddRange(photoData);
                            }

                            if (this.AllAPKDatas == null)
                            {
                                this.AllAPKDatas = new List<AdHttpCommLibrary.Model.HttpPhotoModel>();
                            }
                            photoData.ForEach(p => { this.AllAPKDatas.Add(p); });

                            this.menuItemModel.CountNumber = this.AllAPKDatas != null ? this.AllAPKDatas.Count : 0;

                            List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel> panelPhotoVMList = new List<AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel>();

                            AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel panelPhotoVM = new AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel(photoData[0]);
                            panelPhotoVM.PhotoThumbnailImage = _defaultPhotoImage;
                            panelPhotoVMList.Add(panelPhotoVM);

                            if (!this.cachesPhotoDataList.ContainsKey(track.bucketData.albumId))
                            {
                                this.cachesPhotoDataList.Add(track.bucketData.albumId, panelPhotoVMList);
                            }
                        }
                        else
                        {
                            addTextWindow.Close();
                            ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("photoView_id_10")));
                            return;
                        }
                    }
                    else if (isCreateNew == false)
                    {
                        if (selectPhotoAlbumItem != null)
                        {
                            if (_httpPhoto != null)
                            {
                                if (selectPhotoAlbumItem != null)
                                {
                                    addTextWindow.Close();
                                    // The device path is "/storage/emulated/0" plus the album's
                                    // node, unless the node already holds that full path. The new
                                    // path replaces the old title in that string
                                    // with the entered name, so "/DCIM/Trip" renamed to "Beach"
                                    // gives "/storage/emulated/0/DCIM/Beach".
                                    oldPath = (selectPhotoAlbumItem.PhotoAlbumNode ?? "").StartsWith("/storage/emulated/0") ? selectPhotoAlbumItem.PhotoAlbumNode : "/storage/emulated/0" + selectPhotoAlbumItem.PhotoAlbumNode;
                                    // Replace swaps every occurrence of the old title in the path,
                                    // not only its last segment.
                                    newPath = oldPath.Replace(selectPhotoAlbumItem.AlbumTitle, addContent);
                                    newName = addContent;
                                    ProgramCaches.getInstence();
                                    deleteWindow = new DeleteProgressWindow();
                                    string msg = LanguageResManager.GetResourceValue("PhotoRenameAlbum");
                                    this.SetDeleteTip(msg);
                                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(RenameAlbumWindow_LoadCompleted);
                                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                                }
                            }
                        }
                    }
                }
                // Reached after a successful create or when a rename has started; the dialog is
                // closed in every non-cancelled case.
                addTextWindow.Close();
            }
        }
        /// <summary>
        /// Sends the rename to the device once the progress window raises LoadSucessEvent, then
        /// closes the window. Nothing is sent if either path was already cleared.
        /// </summary>
        void RenameAlbumWindow_LoadCompleted()
        {
            if (!string.IsNullOrEmpty(this.oldPath) && !string.IsNullOrEmpty(this.newPath))
            {
                _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(_adPhoto_SingleTransferSuccessEvent);
                _httpPhoto.RenameAlbumGroup(this.oldPath, this.newPath);
                _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(_adPhoto_SingleTransferSuccessEvent);
            }
            if (deleteWindow != null)
            {
                deleteWindow.Close();
            }
        }

        /// <summary>
        /// On success, applies the new name and strips the device storage prefix from the new path,
        /// so the node has the same form as nodes built elsewhere, such as "/DCIM/Beach". The
        /// pending names are then cleared.
        /// </summary>
        void _adPhoto_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                if (selectPhotoAlbumItem != null)
                {
                    this.selectPhotoAlbumItem.AlbumTitle = newName;
                    this.selectPhotoAlbumItem.PhotoAlbumNode = newPath.Substring("/storage/emulated/0".Length);
                }
                this.newName = string.Empty;
                this.oldPath = string.Empty;
                this.newPath = string.Empty;
            }
        }

        /// <summary>
        /// Returns true if the text contains any character forbidden in Windows file names. For
        /// folder names '.' is also refused, so "a.b" passes as a file name but fails as a folder
        /// name.
        /// </summary>
        public bool CheckSpecialChar(string ValidateString, bool Folder)
        {
            string[] nameArrayDevice = new string[9] { @"\", @"/", ":", "*", "?", "\"", "<", ">", "|" };
            string[] nameArrayFolder = new string[10] { @"\", @"/", ":", "*", "?", "\"", "<", ">", "|", "." };
            var hasSpecialChar = false;
            if (Folder) //the (.) can't be create in folder name. 
            {
                foreach (var item in nameArrayFolder)//文件夹
                {
                    if (ValidateString.Contains(item))
                    {
                        hasSpecialChar = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (var item in nameArrayDevice)//文件
                {
                    if (ValidateString.Contains(item))
                    {
                        hasSpecialChar = true;
                        break;
                    }
                }
            }
            return hasSpecialChar;
        }

        /// <summary>
        /// Opens the name dialog prefilled with the selected album's title. It needs both a device
        /// client and a selected album; otherwise it returns at once.
        /// </summary>
        public void GroupRename()
        {
            if (_httpPhoto == null || selectPhotoAlbumItem == null)
            {
                return;
            }
            isCreateNew = false;
            addTextWindow = new AddTextWindow(selectPhotoAlbumItem.AlbumTitle, MenuItemCategory.Photos, false);
            addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
            addTextWindow.WindowStartupLocation = addTextWindow.Owner == null ? System.Windows.WindowStartupLocation.CenterScreen : System.Windows.WindowStartupLocation.CenterOwner;
            addTextWindow.AddingContentEvent += new AddTextWindow.AddingContentHandler(AddNewFolderNameChangeEvent);
            addTextWindow.ShowDialog();
            addTextWindow.AddingContentEvent -= new AddTextWindow.AddingContentHandler(AddNewFolderNameChangeEvent);
            isCreateNew = null;
        }

        /// <summary>
        /// Asks for confirmation, then deletes the whole selected album once the progress window
        /// raises LoadSucessEvent.
        /// </summary>
        public void GroupDelete()
        {
            if (_httpPhoto != null && selectPhotoAlbumItem != null)
            {
                string msg = LanguageResManager.GetResourceValue("PhotoDeleteAlbum");
                if (ToolsHelperView.OpenConfirmWindow(msg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    msg = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    this.SetDeleteTip(msg);
                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(DeleteAlbumWindow_LoadCompleted);
                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                }
            }
        }

        /// <summary>
        /// 删除整个相册的时候，实现
        /// </summary>
        void DeleteAlbumWindow_LoadCompleted()
        {
            // Photo ids are keys of a dictionary, so they must be unique within the album;
            // Dictionary.Add throws on a repeated key. Only the ids are sent to Delete.
            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                Dictionary<string, string> deleteDic = new Dictionary<string, string>();
                foreach (AndroidTransfer.Model.AndroidModel.AndroidPhotoDataModel item in PhotosInAlbum)
                {
                    deleteDic.Add(item.IdPM, item.ImageurlPM);
                }
                _httpPhoto.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(DeleteAlbumGroup_Completed);
                _httpPhoto.Delete(deleteDic.Keys.ToList());
                _httpPhoto.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(DeleteAlbumGroup_Completed);
            }
            if (deleteWindow != null)
            {
                deleteWindow.Close();
            }
        }

        /// <summary>
        /// After a successful album delete, the tile is removed. When more albums remain, or a
        /// single non-hidden one, the first remaining album becomes selected. When nothing remains,
        /// or only the hidden album, the whole screen switches to the no-data state.
        /// </summary>
        void DeleteAlbumGroup_Completed(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                PhotoAlbumList.Remove(selectPhotoAlbumItem);
                bool isDataShowVisiable = true;
                if (PhotoAlbumList.Count > 0)
                {
                    if (PhotoAlbumList.Count == 1 && !PhotoAlbumList[0].IsHideImgAlbum)
                    {
                        isDataShowVisiable = false;
                    }
                    else if (PhotoAlbumList.Count > 1)
                    {
                        isDataShowVisiable = false;
                    }
                    if (!isDataShowVisiable)
                    {
                        selectPhotoAlbumItem = PhotoAlbumList[0];
                        SwitchAlbumPhoto(selectPhotoAlbumItem);
                    }
                }
                if (isDataShowVisiable)
                {
                    this.IsHasData = Visibility.Visible;
                    this.IsShowCollection = Visibility.Collapsed;
                    this.IsShowPhoto = Visibility.Collapsed;
                    this.IsHasPhotoData = Visibility.Collapsed;
                }
            }
        }

        #endregion
        #endregion
    }
}
