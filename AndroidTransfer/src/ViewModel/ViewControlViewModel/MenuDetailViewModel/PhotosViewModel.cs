/*
 * Shows and manages the photos of one category (camera roll, photo library, a smart album,
 * panoramas and so on) of a connected device, and drives import, export, deletion and preview for
 * it. Construction runs InitPhotoData, whose ReadPhotoDataBase matches the category to one album
 * and caches its photos in _cachesPhotos. LoadPhotoDataToView then builds PhotosInAlbum from that
 * cache on a background thread. Checkbox changes flow from each item view model back to its
 * NewPhoto, where GetSelectCount collects them into _selectTrackList for the export, delete and
 * transfer methods. Those methods share the totalCount, totalSize, copySize and successCount
 * counters that drive the progress events.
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
using SyncLibrary;
using SyncLibrary.CommonEnum;
using SyncLibrary.Parsers;
using Nodes = SyncLibrary.CommonEnum.Nodes;
using SyncLibrary.Parsers.Photo;
using CalrivioLib.Parsers.Photo;
using ToolsHelper;
using ToolsHelper.ResultData;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.Windows;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using ToolsHelper.Tool;
using System.Windows.Controls;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using SyncLibrary.CPod;
using SyncLibrary.IPodDevice.FileSystems;
using SyncLibrary.Parsers.iTunesDB;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class PhotosViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Category copied from the menu model in the constructor; AddData passes it to
        /// ImportViewModel.
        /// </summary>
        private MenuItemCategory _menuItem;
        /// <summary>
        /// Recomputed from the menu category on every InitPhotoData call.
        /// </summary>
        private Nodes _nodeEnum = Nodes.NODE_BASE;
        /// <summary>
        /// Album that ReadPhotoDataBase matched for the category, or null when no album in the
        /// photo database fits. Delete refuses to run while it is null and passes its Key to the
        /// delete manager.
        /// </summary>
        private NewPhotoAlbum _photoAlbumItem;
        /// <summary>
        /// Placeholder thumbnail given to every new item in LoadPhotoDataToView. It stays null
        /// until CreatePhotoDefaultImage runs, and until then items start with no thumbnail at all.
        /// </summary>
        private BitmapImage _defaultPhotoImage;
        private BitmapImage _selPhotoImage;
        private BitmapImage _hoverPhotoImage;
        private BitmapImage _selPanoramasImage;
        private BitmapImage _hoverPanoramasImage;
        /// <summary>
        /// Progress window for camera-roll deletes; SetDeleteTip updates it only while this is
        /// non-null.
        /// </summary>
        private DeleteProgressWindow deleteWindow;
        /// <summary>
        /// Held only while a non-camera-roll delete is running; the completion handler unsubscribes
        /// from it and sets it back to null.
        /// </summary>
        private DeleteDataManager deleteDataManager;

        /// <summary>
        /// Made visible by ReadPhotoDataBase when the camera roll holds at least one iCloud photo.
        /// </summary>
        private Visibility _iCloudPhotoMsgVisibility = Visibility.Collapsed;
        public Visibility ICloudPhotoMsgVisibility
        {
            get { return _iCloudPhotoMsgVisibility; }
            set
            {
                _iCloudPhotoMsgVisibility = value;
                OnPropertyChanged("ICloudPhotoMsgVisibility");
            }
        }

        /// <summary>
        /// Stores the constructor's isRefresh argument.
        /// </summary>
        private bool IsRefresh = false;

        /// <summary>
        /// Width of each thumbnail in pixels. It defaults to 140 and becomes 460 for Panoramas. No
        /// change is raised, so it must be set before LoadPhotoDataToView copies it into each item.
        /// </summary>
        private double _itemPhotoWidth = 140;
        public double ItemPhotoWidth
        {
            set { _itemPhotoWidth = value; }
            get { return _itemPhotoWidth; }
        }

        /// <summary>
        /// Height of each thumbnail; it stays 140 for every category, Panoramas included, so
        /// panoramas get a 460 by 140 strip.
        /// </summary>
        private double _itemPhotoHeight = 140;
        public double ItemPhotoHeight
        {
            set { _itemPhotoHeight = value; }
            get { return _itemPhotoHeight; }
        }

        /// <summary>
        /// Width of the item cell that holds a thumbnail. It is kept 12 pixels larger than
        /// ItemPhotoWidth (160 against 140, or 472 against 460 for Panoramas) and raises
        /// PropertyChanged so the bound layout can resize.
        /// </summary>
        private double _vwpItemWidth = 160;
        public double VwpItemWidth
        {
            set
            {
                _vwpItemWidth = value;
                OnPropertyChanged("VwpItemWidth");
            }
            get
            {
                return _vwpItemWidth;
            }
        }

        /// <summary>
        /// Height of the item cell, 12 pixels above ItemPhotoHeight (160 against 140, 152 against
        /// 140 for Panoramas).
        /// </summary>
        private double _vwpItemHeight = 160;
        public double VwpItemHeight
        {
            set
            {
                _vwpItemHeight = value;
                OnPropertyChanged("VwpItemHeight");
            }
            get { return _vwpItemHeight; }
        }

        /// <summary>
        /// Photos of the matched album as returned by the data access layer. Counts, selection,
        /// export and delete all read this list, and removeIndexOfPhotos keeps it in step with
        /// PhotosInAlbum after a delete.
        /// </summary>
        private List<NewPhoto> _cachesPhotos;
        /// <summary>
        /// File names appended by GetSelectTracks.
        /// </summary>
        private List<string> DeletePhotos = new List<string>();

        private PhotoDataAccess _photoDataAccess;
        /// <summary>
        /// Selected photos captured by the latest GetSelectCount call. Export methods set it to
        /// null when they finish, and removeIndexOfPhotos empties it after a delete.
        /// </summary>
        private List<NewPhoto> _selectTrackList;
        /// <summary>
        /// Key of the matched album. Zero means no album was matched, and AddData then does
        /// nothing.
        /// </summary>
        private int albumsKey = 0;
        /// <summary>
        /// Import target name and the Album value given to tracks in GetToDevicePhotoTracks. For
        /// PhotoLibrary it holds a localized resource string instead of the album title.
        /// </summary>
        private string albumName = "";
        /// <summary>
        /// Collection bound to the view. In this class every Clear, Add and RemoveAt on it goes
        /// through the application dispatcher, because most callers run on worker threads.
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

        /// <summary>
        /// Chooses the camera-roll delete path in Delete. It is private and not assigned here, so
        /// it keeps its default false, and camera-roll deletes open the portable-device window.
        /// </summary>
        private bool _supportDelCR;

        /// <summary>
        /// True while InitPhotoData or the load thread is filling data; the load thread sets it
        /// back to false when it ends.
        /// </summary>
        private bool _isRefreshLoad = false;
        public bool IsRefreshLoad
        {
            get { return _isRefreshLoad; }
            set { _isRefreshLoad = value; }
        }

        /// <summary>
        /// Grid and tile visibilities are switched together by the two Switch methods, so exactly
        /// one of them is visible after either call.
        /// </summary>
        private Visibility _isGridViewVisiable;
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                this.OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                this.OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// Set to true by the load thread once it has queued its last item, or at once when the
        /// cache is empty.
        /// </summary>
        private bool _alreadyLoad = false;
        public bool AlreadyLoad
        {
            get { return _alreadyLoad; }
            set { _alreadyLoad = value; }
        }

        /// <summary>
        /// Badge images built by CreatePhotoDefaultImage and picked per photo by MatchPhotoImage;
        /// TipsImg1 to TipsImg6 have no change notification, so bindings see only values set before
        /// they are read.
        /// </summary>
        private BitmapImage _tipsImg1;
        public BitmapImage TipsImg1
        {
            get { return _tipsImg1; }
            set { _tipsImg1 = value; }
        }

        private BitmapImage _tipsImg2;
        public BitmapImage TipsImg2
        {
            get { return _tipsImg2; }
            set { _tipsImg2 = value; }
        }

        private BitmapImage _tipsImg3;
        public BitmapImage TipsImg3
        {
            get { return _tipsImg3; }
            set { _tipsImg3 = value; }
        }

        private BitmapImage _tipsImg4;
        public BitmapImage TipsImg4
        {
            get { return _tipsImg4; }
            set { _tipsImg4 = value; }
        }

        private BitmapImage _tipsImg5;
        public BitmapImage TipsImg5
        {
            get { return _tipsImg5; }
            set { _tipsImg5 = value; }
        }

        private BitmapImage _tipsImg6;
        public BitmapImage TipsImg6
        {
            get { return _tipsImg6; }
            set { _tipsImg6 = value; }
        }

        /// <summary>
        /// Whether files can be dropped on the view. The constructor turns it on only for
        /// PhotoLibrary. AddData turns it off while an import runs, and the cancel, completion and
        /// close paths turn it back on.
        /// </summary>
        private bool _isAllowDrop = true;
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set
            {
                _isAllowDrop = value;
                OnPropertyChanged("IsAllowDrop");
            }
        }

        /// <summary>
        /// Each read of the getter builds a new RelayCommand that runs AddData.
        /// </summary>
        private ICommand _importCommand;
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param => AddData());
            }
            set { _importCommand = value; }
        }

        /// <summary>
        /// The import command is handed to the no-data control first, so the empty-state import
        /// button also runs AddData. The constructor then loads the photo database synchronously
        /// through InitPhotoData.
        /// </summary>
        public PhotosViewModel(MenuItemModel menuItem, bool isRefresh) : base(menuItem)
        {
            CreateNoDataControl(ImportCommand);

            this.IsRefresh = isRefresh;
            this._menuItem = menuItemModel.ItemCategory;
            // Only the photo library category accepts dropped files; the PhotoLibrary branch
            // writes the backing field directly and raises no change.
            if (this._menuItem == MenuItemCategory.PhotoLibrary)
            {
                this._isAllowDrop = true;
            }
            else
                this.IsAllowDrop = false;
            if (menuItem.ItemCategory == MenuItemCategory.CameraRoll)
            {
                this.LoadLocPortableDevice();
            }
            InitPhotoData();
        }

        /// <summary>
        /// Loads the category synchronously on the calling thread. It shows the loading state,
        /// disables the tool buttons, reads the database, updates the menu's count and size, then
        /// restores the tools and reports the totals. It does not build the item view models;
        /// LoadPhotoDataToView does that afterwards.
        /// </summary>
        private void InitPhotoData()
        {
            this._isRefreshLoad = true;
            this.IsDataLoading = Visibility.Visible;
            this.SetDetailToolsBtnEnable(false);
            UpdateLoadDataProgress();
            // Without a running WPF application the method stops here, before any data is read,
            // and the loading state stays on.
            if (Application.Current == null)
            {
                return;
            }
            // The clear is queued to the UI thread with BeginInvoke and is not waited for; the
            // reading below goes on at once.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if ((this.PhotosInAlbum != null))
                {
                    this.PhotosInAlbum.Clear();
                }
            }), null);
            this._nodeEnum = ToolsHelperView.ConvertNodesEnumByName(menuItemModel.ItemCategory);
            ReadPhotoDataBase();
            // Menu totals come from the cache. For example, photos of 1 MB, 2 MB and 3 MB give
            // CountNumber 3 and FileSize 6 MB; an empty or missing cache gives zeros and hides the
            // counter.
            if (_cachesPhotos != null && _cachesPhotos.Count > 0)
            {
                menuItemModel.CountNumber = _cachesPhotos.Count;
                menuItemModel.FileSize = _cachesPhotos.Sum(s => s.FileSize);
                menuItemModel.CountVisibiliy = Visibility.Visible;
            }
            else
            {
                menuItemModel.CountNumber = 0;
                menuItemModel.FileSize = 0;
                menuItemModel.CountVisibiliy = Visibility.Collapsed;
            }
            IsDataLoading = Visibility.Collapsed;
            this.SetDetailToolsBtnEnable(true);
            StatisticalDatas(menuItemModel.CountNumber, menuItemModel.FileSize);
            LoadComplete();
        }

        public void LoadLocPortableDevice()
        {
        }

        /// <summary>
        /// Opens the portable-device window as a modal dialog centered on the main window and
        /// blocks until it closes; Delete uses it for camera-roll deletes.
        /// </summary>
        private void OpenPortableDeviceWindow()
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            var ccmWindow = new PortableDeviceWindow();
            CommonLayeredWindow commonLayer = new CommonLayeredWindow(ccmWindow)
            {
                Owner = programCaches.MainWindowObject,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            commonLayer.ShowDialog();
        }

        /// <summary>
        /// Resolves the device and its photo data access by serial number, then picks one album for
        /// the category. If an album is found, it fills albumsKey, albumName and _cachesPhotos from
        /// it. Neither _photoAlbumItem nor _cachesPhotos is cleared first, so when no data access
        /// or no album is found they keep whatever an earlier call set.
        /// </summary>
        private void ReadPhotoDataBase()
        {
            string serialNo = this.menuItemModel.SerialNo;
            this._ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);
            this._photoDataAccess = PhotoManage.getInstence().GetPhotoDataAccess(serialNo);
            if (this._photoDataAccess != null)
            {
                switch (this.menuItemModel.ItemCategory)
                {
                    case MenuItemCategory.CameraRoll:
                    case MenuItemCategory.PhotoLibrary:
                        // CameraRoll and PhotoLibrary share the same lookup and differ only in
                        // album type: CAMERAROLL for the camera roll, ALLPHOTOS for the library.
                        AlbumTypeEnum albumTypeEnum = AlbumTypeEnum.CAMERAROLL;
                        if (this.menuItemModel.ItemCategory == MenuItemCategory.CameraRoll)
                        {
                            albumTypeEnum = AlbumTypeEnum.CAMERAROLL;
                        }
                        else
                        {
                            albumTypeEnum = AlbumTypeEnum.ALLPHOTOS;
                        }
                        // List.Find returns the first matching album, or null when none matches.
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == albumTypeEnum;
                        });
                        break;
                    // The smart-album categories below each match a Smart album by its
                    // CustomerType.
                    case MenuItemCategory.LivePhoto:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.LIVE_PHOTO;
                        });
                        break;
                    case MenuItemCategory.Screenshot:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.SCREEN_SHOT;
                        });
                        break;
                    case MenuItemCategory.Selfies:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.SELFIES;
                        });
                        break;
                    case MenuItemCategory.Location:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.LOCATION;
                        });
                        break;
                    case MenuItemCategory.Favorite:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.FAVORITE;
                        });
                        break;
                    case MenuItemCategory.PhotoStream:
                        // Photo Stream takes the first user-defined album in the list.
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.UserDefine;
                        });
                        break;
                    case MenuItemCategory.PhotoVideo:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.VIDEOS;
                        });
                        break;
                    case MenuItemCategory.PhotoTimeLapse:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.TIME_LAPSE;
                        });
                        break;
                    case MenuItemCategory.SlowMovie:
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.AlbumType == AlbumTypeEnum.Smart && p.CustomerType == CustomerTypeEnum.SLO_MO;
                        });
                        break;
                    // Panoramas match on CustomerType alone and switch to wide item sizes before
                    // any item is built.
                    case MenuItemCategory.Panoramas:
                        this.ItemPhotoWidth = 460d;
                        this.ItemPhotoHeight = 140d;
                        this.VwpItemWidth = 472d;
                        this.VwpItemHeight = 152d;
                        this._photoAlbumItem = this._photoDataAccess.PhotoAlbumList.Find((NewPhotoAlbum p) =>
                        {
                            return p.CustomerType == CustomerTypeEnum.PANORAMAS;
                        });
                        break;
                    // These categories select no album, so _photoAlbumItem keeps its previous
                    // value.
                    case MenuItemCategory.HomeVideo:
                        break;
                    case MenuItemCategory.TVShows:
                        break;
                    case MenuItemCategory.MusicVideos:
                        break;
                    case MenuItemCategory.PhotoShare:
                        break;
                    case MenuItemCategory.MyAlbums:
                        break;
                    case MenuItemCategory.PhotoBursts:
                        break;
                }
                if ((this._photoAlbumItem != null))
                {
                    this.albumsKey = this._photoAlbumItem.Key;
                    // The library shows a localized name instead of the stored title, and AddData
                    // later uses that name as the import album name.
                    if (this.menuItemModel.ItemCategory == MenuItemCategory.PhotoLibrary)
                    {
                        string defaultAddAlbum = LanguageResManager.GetResourceValue("photoView_id_5");
                        this.albumName = defaultAddAlbum;
                    }
                    else
                        this.albumName = this._photoAlbumItem.Title;
                    this._cachesPhotos = this._photoDataAccess.GetPhotoInfoByAlbum(this._photoAlbumItem);
                }
            }
            // An empty result shows the no-data view and skips the iCloud check below.
            if ((this._cachesPhotos == null || this._cachesPhotos.Count == 0))
            {
                IsHasData = Visibility.Visible;
                return;
            }
            IsHasData = Visibility.Collapsed;
            if (this.menuItemModel.ItemCategory == MenuItemCategory.CameraRoll)
            {
                // The iCloud notice appears only for the camera roll, and only when at least one
                // cached photo is marked as an iCloud photo.
                List<NewPhoto> iClous = this._cachesPhotos.FindAll(f => f.IsICloudPhoto);
                if (iClous != null && iClous.Count > 0)
                {
                    this.ICloudPhotoMsgVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Returns the file-dialog filter for the category, allowing video types when the device
        /// reports video support. It returns an empty string when no device was resolved.
        /// </summary>
        public string GetPhotoFilter()
        {
            if (_ipod == null)
            {
                return string.Empty;
            }
            var supportVideo = _ipod.DeviceInfo.IsSupportVideo;
            return this.menuItemModel.ItemCategory.GetMediaFilter(supportVideo);
        }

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
        /// Creates the placeholder and badge images on the UI thread, which also owns them. Each
        /// image is created only while its field is still null, so repeated calls reuse the first
        /// ones. Nothing is done when no WPF application is running.
        /// </summary>
        private void CreatePhotoDefaultImage()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_defaultPhotoImage == null)
                    {
                        _defaultPhotoImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
                    }

                    if (TipsImg1 == null)
                    {
                        TipsImg1 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPanoramic")));
                    }

                    if (TipsImg2 == null)
                    {
                        TipsImg2 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewBurstsImg")));
                    }

                    if (TipsImg3 == null)
                    {
                        TipsImg3 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSlomo")));
                    }

                    if (TipsImg4 == null)
                    {
                        TipsImg4 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewTimeLampes")));
                    }

                    if (TipsImg5 == null)
                    {
                        TipsImg5 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewVideos")));
                    }

                    if (TipsImg6 == null)
                    {
                        TipsImg6 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewiCloud")));
                    }
                });
            }
        }

        /// <summary>
        /// Builds one PhotoItemViewModel per cached photo on a thread named LoadPhotosThread,
        /// newest CreateDate first. Each item is added through a synchronous Dispatcher.Invoke, so
        /// the thread waits for the UI to take each item before building the next. The catch below
        /// covers only creating and starting the thread; the loop runs later on that thread.
        /// </summary>
        public void LoadPhotoDataToView()
        {
            try
            {
                Thread createPhotoThread = new Thread(new ThreadStart(() =>
                {
                    if (_cachesPhotos != null && _cachesPhotos.Count > 0)
                    {
                        this._isRefreshLoad = true;
                        // Sorting works on a copy, so _cachesPhotos keeps its own order; if photo
                        // B was created after photo A, B is added first.
                        var orderPhtos = _cachesPhotos.OrderByDescending(p => p.CreateDate).ToList();
                        foreach (var item in orderPhtos)
                        {
                            PhotoItemViewModel photoItemVM = new PhotoItemViewModel(item);
                            // This subscription is what carries a checkbox change back to the
                            // underlying NewPhoto, which is where GetSelectCount looks for
                            // selections.
                            photoItemVM.PropertyChanged += photoItemVM_PropertyChanged;
                            photoItemVM.PhotoID = item.Key;
                            photoItemVM.FileName = item.FileName;
                            photoItemVM.AlbumName = item.AlbumTitle;
                            photoItemVM.FilePath = item.FilePath;
                            photoItemVM.OriginalWidth = item.OriginalWidth;
                            photoItemVM.OriginalHeigth = item.OriginalHeigth;
                            // PhotoTime takes the photo's CreateDate, while the item's CreateDate
                            // takes the photo's CreateTime.
                            photoItemVM.PhotoTime = item.CreateDate;
                            photoItemVM.CreateDate = item.CreateTime;
                            photoItemVM.FileSize = item.FileSize;
                            photoItemVM.PhotoIsVideo = item.IsVideo;
                            // Every item starts with the shared placeholder; GetPhotoThumbnail
                            // swaps in the real image later.
                            photoItemVM.PhotoThumbnail = _defaultPhotoImage;
                            photoItemVM.PhotoHeight = ItemPhotoHeight;
                            photoItemVM.PhotoWidth = ItemPhotoWidth;
                            photoItemVM.PhotoThumbnailDirectory = item.ThumbnailImageDirectory;
                            // If the application has shut down, the loop stops and the remaining
                            // photos are not added, but the flags below are still set.
                            if (Application.Current == null)
                            {
                                break;
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                                {
                                    PhotosInAlbum.Add(photoItemVM);
                                });
                        }
                    }
                    this._isRefreshLoad = false;
                    this.AlreadyLoad = true;
                }))
                { Name = "LoadPhotosThread" };
                createPhotoThread.Start();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Load PhotoData to view exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Copies an item's IsSelected value into its NewPhoto. Selection only reaches the export
        /// and delete paths through this handler, because those paths read the NewPhoto objects and
        /// not the view models.
        /// </summary>
        private void photoItemVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                if (sender is PhotoItemViewModel)
                {
                    PhotoItemViewModel itemVM = sender as PhotoItemViewModel;
                    itemVM.NewPhotoItem.IsSelected = itemVM.IsSelected;
                }
            }
        }

        /// <summary>
        /// Sets an item's badge and tooltip. An iCloud photo gets the iCloud badge whatever its
        /// type; otherwise the photo type picks the badge, and any other type hides the badge. The
        /// tooltip shows name and size only when the full file exists on the device; otherwise, and
        /// when no device is known, it shows the localized missing-file message formatted with the
        /// file name.
        /// </summary>
        private void MatchPhotoImage(NewPhoto item, PhotoItemViewModel photoItemVM)
        {
            if (item.IsICloudPhoto)
            {
                photoItemVM.TipImage = this.TipsImg6;
            }
            else if (item.PhotoType == PhotoTypeEnum.LivePhoto)
            {
                photoItemVM.TipImage = this.TipsImg1;
            }
            else if (item.PhotoType == PhotoTypeEnum.Panoramas)
            {
                photoItemVM.TipImage = this.TipsImg2;
            }
            else if (item.PhotoType == PhotoTypeEnum.SlowMovie)
            {
                photoItemVM.TipImage = this.TipsImg3;
            }
            else if (item.PhotoType == PhotoTypeEnum.TimeLapse)
            {
                photoItemVM.TipImage = this.TipsImg4;
            }
            else if (item.PhotoType == PhotoTypeEnum.Video || item.PhotoType == PhotoTypeEnum.MUSICVIDEO)
            {
                photoItemVM.TipImage = this.TipsImg5;
            }
            else
            {
                photoItemVM.TipImageVisibility = Visibility.Collapsed;
            }
            if (this._ipod != null)
            {
                if (this._ipod.FileSystem.FileExists(item.FilePath))
                {
                    photoItemVM.TipsContent = item.FileName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(item.FileSize, 2, true);
                }
                else
                {
                    string fileNotExist = LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
                    photoItemVM.TipsContent = string.Format(fileNotExist, item.FileName);
                }
            }
            else
            {
                string fileNotExist = LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
                photoItemVM.TipsContent = string.Format(fileNotExist, item.FileName);
            }
        }

        /// <summary>
        /// Entry point for loading one item's real thumbnail; a null item is ignored.
        /// </summary>
        public void GetPhotoThumbnail(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel == null) return;
            ReadImgThumbnailData(photoItemViewModel);
        }

        /// <summary>
        /// Fetches the thumbnail bytes once and caches them in ImgDataByte, so later calls skip the
        /// device read. The fetch runs on the caller's thread, and only decoding is sent to the UI
        /// thread. The isICloud flag passed to the data access is true for LivePhoto items.
        /// </summary>
        private void ReadImgThumbnailData(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel.ImgDataByte == null)
            {
                bool isICloud = photoItemViewModel.NewPhotoItem.PhotoType == PhotoTypeEnum.LivePhoto ? true : false;
                string thumDir = photoItemViewModel.NewPhotoItem != null ? photoItemViewModel.NewPhotoItem.ThumFilePath : "";
                photoItemViewModel.ImgDataByte = _photoDataAccess.GetPhotoThumbnailData(photoItemViewModel.FilePath, thumDir, isICloud);
            }
            if (photoItemViewModel.ImgDataByte != null)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // IsLoadedThumbnail keeps an item from being decoded twice. On a
                            // decode failure it is reset to false so a later call tries again with
                            // the bytes already cached.
                            if (!photoItemViewModel.IsLoadedThumbnail)
                            {
                                photoItemViewModel.PhotoThumbnail = ImageHelper.ConvertBytesToBitmapSource(photoItemViewModel.ImgDataByte);
                                photoItemViewModel.IsLoadedThumbnail = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            photoItemViewModel.IsLoadedThumbnail = false;
                            ToolsHelper.SysLog.LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Imports files into the matched album. Files come from a drop or from a file dialog, and
        /// the album target is stored in the shared PhotoOperateInfo before the import view is
        /// opened. Nothing happens when no album was matched (albumsKey 0) or the album name is
        /// empty. A missing device reports progress 1 and returns.
        /// </summary>
        public override void AddData()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Step:Add {0} Start!", this.menuItemModel.ItemCategory.ToString()));
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (ipod == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                this.OnTransferProgressEvent(1);
                return;
            }
            if (this.albumsKey != 0 && !string.IsNullOrEmpty(this.albumName))
            {
                string[] choose = null;
                // A drop import uses the dropped paths; otherwise the user picks files with the
                // category filter, which here never includes video types.
                if (this.IsDropImport)
                {
                    if (this.DropFilePathes != null)
                    {
                        choose = this.DropFilePathes;
                    }
                }
                else
                {
                    string filter = this.menuItemModel.ItemCategory.GetMediaFilter(false);
                    if (string.IsNullOrEmpty(filter))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                        return;
                    }
                    choose = ToolsHelperView.FileChooseDialog(filter, true);
                }
                // A cancelled dialog or an empty drop resets the drop state so the view accepts
                // drops again.
                if (choose == null || choose.Count() == 0)
                {
                    this.IsAllowDrop = true;
                    this.IsDropImport = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                    return;
                }
                this.IsAllowDrop = false;
                // Exceeding the resource limit only shows a warning; the import still goes on with
                // every chosen file. For example, with a limit of 500 and 600 files chosen, the
                // warning names 500 and all 600 paths are passed on.
                if (choose.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", menuItemModel.ItemCategory, choose.Count()));

                // PhotoOperateInfo is a shared instance, so these values are what the import
                // reads: add to the existing album with this key and name, and do not create
                // albums.
                PhotoOperateInfo photoOperate = PhotoOperateInfo.getInstence();
                photoOperate.IsAddToDefAlbum = true;
                photoOperate.IsCreateAlbums = false;
                photoOperate.AlbumKey = this.albumsKey;
                photoOperate.AlbumName = this.albumName;
                string defaultAddAlbum = LanguageResManager.GetResourceValue("MSG_AddPhotoToDefaultAlbum");
                if (this._photoDataAccess != null && this._photoDataAccess.PhotoAlbumList != null)
                {
                    // Looks for the album whose title equals the localized default-album name;
                    // when one exists, its key is registered as the default album for this
                    // device's serial number.
                    NewPhotoAlbum photoAlbum = this._photoDataAccess.PhotoAlbumList.Find(p => p.Title == defaultAddAlbum);
                    if (photoAlbum != null)
                    {
                        photoOperate.SetDefAlbumKey(ipod?.DeviceInfo?.SerialNumber, photoAlbum.Key);
                    }
                }
                // The import view model runs the transfer. Its completion and close events lead
                // back to the two handlers below, which undo these subscriptions and restore the
                // drop state.
                transferVM = new ImportViewModel(choose, this._menuItem, ipod);
                transferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
                transferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
                var exportWindow = new TransferExportControl(this.menuItemModel) { DataContext = this.transferVM };
                this.OnOpenTransferViewEvent(exportWindow);
            }
        }

        /// <summary>
        /// Runs when the import view closes. It unsubscribes before dropping the reference so the
        /// old view model can no longer call back, re-enables drops and tells the host to close the
        /// transfer view.
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            this.transferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            this.transferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
            this.transferVM = null;
            this.IsAllowDrop = true;
            this.OnCloseTransferViewEvent();
        }

        /// <summary>
        /// After an import completes, the drop paths are cleared and a background Refresh reloads
        /// the album so new photos appear. The event subscriptions stay until the close handler
        /// removes them.
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (this.IsDropImport)
            {
                this.DropFilePathes = null;
            }
            this.IsAllowDrop = true;
            this.Refresh();
            this.IsDropImport = false;
            GC.Collect();
        }

        #region 导出到本地

        /// <summary>
        /// Exports the selected photos, or all of them, to the iTunes folder one at a time. Byte
        /// progress comes from the device file system and file names from the export manager.
        /// Before returning it reports the success count against totalCount, resets status and sets
        /// _selectTrackList to null so the next operation reads the selection again.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            // The shared counters are reset here; GetOperationItems then sets totalCount and
            // totalSize for the progress handlers.
            copySize = 0; totalSize = 0; successCount = 0;
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);

            if (ipod == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to iTunes stop.");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", this.menuItemModel.MenuItemName));
            List<NewPhoto> operaPhotos = GetOperationItems(isAllExport);

            if (operaPhotos == null || operaPhotos.Count == 0)
            {
                this.OnTransferProgressEvent(1);
                return;
            }
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
            }
            ExportToiTunesManager exportManager = new ExportToiTunesManager(menuItemModel);
            // An empty export folder is reported as a count of -1 and -1, which marks a folder
            // that could not be created.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }
            // When the iTunes check fails, no file is copied and every item is recorded as failed.
            if (exportManager.CheckDataToiTunes())
            {
                exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
                exportManager.TransferResultEvent += exportManager_TransferResultEvent;
                for (var i = 0; i < operaPhotos.Count; i++)
                {
                    var item = operaPhotos[i];
                    // Once the user chooses skip, each remaining photo in the loop is recorded as
                    // skipped and none is exported.
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(item.FileName);
                    }
                    else
                    {
                        CheckSuspendThread();
                        string fileExtension = Tools.TryGetExtension(item.FilePath);
                        string fileName = Tools.TryGetFileNameWithoutExtension(item.FileName);
                        string sourceFilePath = "";
                        // When the full-size file is missing on the device, the thumbnail file is
                        // exported instead.
                        if (!ipod.FileSystem.FileExists(item.FilePath))
                        {
                            sourceFilePath = item.ThumFilePath;
                        }
                        else
                        {
                            sourceFilePath = item.FilePath;
                        }
                        int transResult = exportManager.ExportVoicememosToiTunes(sourceFilePath, fileName, fileExtension);
                        // A result of -39 records the current photo and every one after it as
                        // skipped for lack of disk space, then ends the loop. With 10 photos and
                        // -39 at index 3, photos 3 to 9 (seven of them) are recorded.
                        if (transResult == -39)
                        {
                            for (var j = i; j < operaPhotos.Count(); j++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(operaPhotos[j].FileName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                    }
                }
                exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
            }
            else
            {
                for (var i = 0; i < operaPhotos.Count; i++)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(operaPhotos[i].FileName, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
            }
            successCount = exportManager.SuccessCount;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", this.successCount, this.menuItemModel.MenuItemName));
            this.OnTransferCountEvent(this.successCount, this.totalCount);
            this.RecoveryInitStatus();
            this._selectTrackList = null;
            exportManager = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Reports progress as the share of finished files. For example, 3 successes out of a
        /// totalCount of 12 give 0.25.
        /// </summary>
        private void exportManager_TransferResultEvent(double successCount)
        {
            var per = successCount / this.totalCount;
            this.OnTransferProgressEvent(per);
        }

        /// <summary>
        /// Exports the selected photos, or all of them, to a PC folder. Which files are written per
        /// photo depends on the thumbnail setting and on any edited versions. Copy progress and
        /// per-file names are raised as it goes, and the same counters and final reports as
        /// AddToiTunes are used.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            //导出缩略图
            bool isDownloadThumb = RecoverySingle.CreateInstence().IsDownloadThumbPhotos;

            isCreateFloderSuccess = true;
            copySize = 0; totalSize = 0; successCount = 0;
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);

            if (ipod == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return;
            }
            DateTime dateTime1 = System.DateTime.Now;//计时
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", this.menuItemModel.MenuItemName));
            List<NewPhoto> operaPhotos = GetOperationItems(isAllExport);

            if (operaPhotos == null || operaPhotos.Count == 0)
            {
                this.OnTransferProgressEvent(1);
                return;
            }
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            var setting = SettingModel.GetInstance();
            ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, ipod);
            // The empty-folder check runs on the manager's own folder before a drag target folder
            // replaces it below.
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }
            if (IsDragExport && !string.IsNullOrEmpty(this.DragExportFolderPath))
            {
                exportManager.ExportFolder = this.DragExportFolderPath;
            }
            exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress += FileSystem_FileCopyProgress;
            }

            PhotoConfigSingle _configSingle = PhotoConfigSingle.CreateInstence();
            List<string> exportFiles = new List<string>();
            bool isNoDiskSpace = false;
            for (var i = 0; i < operaPhotos.Count; i++)
            {
                var item = operaPhotos[i];
                // On the first pass where skip is set, every photo in the list, starting from
                // index 0, is recorded as skipped, and the loop ends.
                if (this.IsSkip)
                {
                    for (var j = 0; j < operaPhotos.Count; j++)
                    {
                        string sourceFilePath = "";
                        if (!ipod.FileSystem.FileExists(operaPhotos[j].FilePath))
                        {
                            sourceFilePath = operaPhotos[j].ThumFilePath;
                        }
                        else
                        {
                            sourceFilePath = operaPhotos[j].FilePath;
                        }
                        ResultDataManager.getInstence().AddSkipToCollection(sourceFilePath);
                    }
                    break;
                }
                else
                {
                    CheckSuspendThread();
                    string sourceFilePath = "";
                    if (!ipod.FileSystem.FileExists(item.FilePath))
                    {
                        sourceFilePath = item.ThumFilePath;
                    }
                    else
                    {
                        sourceFilePath = item.FilePath;
                    }
                    exportFiles.Clear();
                    // With thumbnail download on, the source file and all adjustment files are
                    // exported. With it off, only the adjustment files go when there are any, and
                    // the source goes only when there are none. A photo with two adjustment files
                    // therefore yields three exports in the first case and two in the second.
                    if (isDownloadThumb)
                    {
                        exportFiles.Add(sourceFilePath);
                        if (item.AdjustmentsList != null && item.AdjustmentsList.Count > 0)
                        {
                            exportFiles.AddRange(item.AdjustmentsList);
                        }
                    }
                    else
                    {
                        if (item.AdjustmentsList != null && item.AdjustmentsList.Count > 0)
                        {
                            exportFiles.AddRange(item.AdjustmentsList);
                        }
                        else
                        {
                            exportFiles.Add(sourceFilePath);
                        }
                    }
                    for (var f = 0; f < exportFiles.Count; f++)
                    {
                        int transResult = 0;
                        string filePath = exportFiles[f];
                        // With the save-photo setting on, the variant that keeps the photo's
                        // creation time on the written file is used.
                        if (_configSingle.IsSavePhotoSetting)
                        {
                            transResult = exportManager.ExportPhotosToPCFromDeviceHoldCreateTime(filePath, item.FileNameNoExtension, item.FileExtension, item.CreateDateTime);
                        }
                        else
                        {
                            transResult = exportManager.ExportPhotosToPCFromDevice(filePath, item.FileNameNoExtension, item.FileExtension);
                        }
                        // No disk space marks the current photo and all later ones as skipped.
                        // isNoDiskSpace then breaks the outer loop too, because the inner break
                        // only leaves the per-file loop.
                        if (transResult == -39)
                        {
                            for (var j = i; j < operaPhotos.Count(); j++)
                            {
                                string sourceFilePath1 = "";
                                if (!ipod.FileSystem.FileExists(operaPhotos[j].FilePath))
                                {
                                    sourceFilePath1 = operaPhotos[j].ThumFilePath;
                                }
                                else
                                {
                                    sourceFilePath1 = operaPhotos[j].FilePath;
                                }
                                ResultDataManager.getInstence().AddSkipToCollection(sourceFilePath1, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            isNoDiskSpace = true;
                            break;
                        }
                    }
                    if (isNoDiskSpace)
                    {
                        break;
                    }
                }
            }
            if (ipod != null)
            {
                ipod.FileSystem.FileCopyProgress -= FileSystem_FileCopyProgress;
            }
            exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
            successCount = exportManager.SuccessCount;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
            this.OnTransferCountEvent(this.successCount, this.totalCount);
            this.RecoveryInitStatus();
            this._selectTrackList = null;
            exportManager = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", this.menuItemModel.MenuItemName));

            // Elapsed time is the absolute difference of the two clock readings in seconds; for
            // example, readings 90 seconds apart log 90.
            DateTime dateTime2 = System.DateTime.Now;
            TimeSpan start = new TimeSpan(dateTime1.Ticks);
            TimeSpan end = new TimeSpan(dateTime2.Ticks);
            TimeSpan result = start.Subtract(end).Duration();
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export Time:" + result.TotalSeconds);//秒
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Passes the export manager's current file name on to the view's transfer-info event.
        /// </summary>
        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds each copied chunk to copySize and reports copySize divided by totalSize, the same
        /// scale on which 1 means done elsewhere here. For example, 25 MB copied of a 100 MB total
        /// reports 0.25.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            this.copySize += byteCopy;
            var per = this.copySize / totalSize;
            this.OnTransferProgressEvent(per);
        }
        #endregion

        #region 导入到本地

        public override void ImportToDevice()
        {
        }

        #endregion
        #region 删除
        /// <summary>
        /// Deletes the selected photos after confirmation. It returns false when the cache is
        /// empty, when no album was matched or when nothing is selected. It returns true in every
        /// other case, including when the user answers No.
        /// </summary>
        public bool Delete()
        {
            if (this._cachesPhotos == null || this._cachesPhotos.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            if (this._photoAlbumItem == null)
            {
                return false;
            }
            // Besides counting, GetSelectCount refreshes _selectTrackList, which the delete
            // manager receives below.
            int selCount = this.GetSelectCount();
            string tip = "";
            if (selCount == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            else
            {
                // A single selection gets the singular confirmation text and anything more gets
                // the plural one.
                if (selCount == 1)
                    tip = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                else
                    tip = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            if (ToolsHelperView.OpenConfirmWindow(tip, ButtonType.YesNO, false, "", ImageType.Alert))
            {
                // The camera roll does not go through DeleteDataManager; it opens either the
                // delete progress window or the portable-device window.
                if (this.menuItemModel.ItemCategory == MenuItemCategory.CameraRoll)
                {
                    if (_supportDelCR)
                    {
                        deleteWindow = new DeleteProgressWindow();
                        ProgramCaches programCaches = ProgramCaches.getInstence();
                        CommonLayeredWindow commonLayer = new CommonLayeredWindow(deleteWindow);
                        if (programCaches.MainWindowObject != null)
                        {
                            commonLayer.Owner = programCaches.MainWindowObject;
                        }
                        tip = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                        // The deleting state is queued to the window's dispatcher before the modal
                        // ShowDialog starts; the dialog's message loop then runs it.
                        SetDeleteTip(tip, false, true);
                        deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                        commonLayer.Owner = ProgramCaches.getInstence().MainWindowObject;
                        commonLayer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        commonLayer.ShowDialog();
                    }
                    else
                    {
                        OpenPortableDeviceWindow();
                    }
                }
                else
                {
                    // Other albums are deleted by album key; the completion handler then removes
                    // the same photos from the view and the cache.
                    deleteDataManager = new DeleteDataManager();
                    deleteDataManager.ProcedureCompeleteEvent += deleteM_ProcedureCompeleteEvent;
                    deleteDataManager.DeletePhoto(_photoDataAccess, _photoAlbumItem.Key, _selectTrackList);
                }
            }
            return true;
        }


        /// <summary>
        /// Unsubscribes and releases the delete manager before updating the lists, so a later
        /// delete starts with a new manager.
        /// </summary>
        private void deleteM_ProcedureCompeleteEvent()
        {
            this.deleteDataManager.ProcedureCompeleteEvent -= deleteM_ProcedureCompeleteEvent;
            this.deleteDataManager = null;
            this.removeIndexOfPhotos(this._selectTrackList);
        }

        /// <summary>
        /// Removes each deleted photo from PhotosInAlbum, matching by Key and removing on the UI
        /// thread, and also from _cachesPhotos. It then recomputes the menu totals from what the
        /// view still shows. Because the list passed in is _selectTrackList itself, the finally
        /// block leaves the selection list empty.
        /// </summary>
        private void removeIndexOfPhotos(List<NewPhoto> removePhotos)
        {
            try
            {
                for (int i = 0; i < removePhotos.Count; i++)
                {
                    var removePhoto = PhotosInAlbum.Where(p => p.NewPhotoItem.Key == removePhotos[i].Key);
                    if (removePhoto != null && removePhoto.Count() > 0)
                    {
                        int index = PhotosInAlbum.IndexOf(removePhoto.First());
                        if (index >= 0)
                        {
                            // If the application is gone, the method returns here, but the finally
                            // block still clears the list.
                            if (Application.Current == null)
                            {
                                return;
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                PhotosInAlbum.RemoveAt(index);
                            });
                        }
                    }

                    if (this._cachesPhotos != null && this._cachesPhotos.Count > 0)
                    {
                        var index = this._cachesPhotos.IndexOf(removePhotos[i]);
                        if (index <= this._cachesPhotos.Count)
                        {
                            this._cachesPhotos.RemoveAt(index);
                        }
                    }
                }


                // Totals now come from the view collection. For example, deleting 2 of 5 items
                // leaves CountNumber 3 and the sum of the remaining sizes; deleting all of them
                // shows the no-data view.
                if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
                {
                    menuItemModel.CountNumber = PhotosInAlbum.Count;
                    menuItemModel.FileSize = PhotosInAlbum.Sum(s => s.FileSize);
                    menuItemModel.CountVisibiliy = Visibility.Visible;
                    this.IsHasData = Visibility.Collapsed;
                }
                else
                {
                    if (this._cachesPhotos != null)
                    {
                        this._cachesPhotos.Clear();
                    }
                    menuItemModel.CountNumber = 0;
                    menuItemModel.FileSize = 0;
                    menuItemModel.CountVisibiliy = Visibility.Collapsed;
                    this.IsHasData = Visibility.Visible;
                }
                this.StatisticalDatas(menuItemModel.CountNumber, menuItemModel.FileSize);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("RemoveAt Photos Exception:" + ex.Message);
            }
            finally
            {
                if (removePhotos != null)
                {
                    removePhotos.Clear();
                }
            }
        }

        private void deleteWindow_LoadSucessEvent()
        {
            Thread createPhotoThread = new Thread(new ThreadStart(() =>
            {
            }))
            { Name = "DelCameraRollThread" };
            createPhotoThread.Start();
        }

        #endregion

        /// <summary>
        /// Updates the delete progress window on the UI thread without waiting. It does nothing
        /// when no window or no application exists. While deleting, the progress bar is shown and
        /// the result text hidden; afterwards this is reversed.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false, bool isDeletting = false)
        {
            if (this.deleteWindow != null)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                        deleteWindow.deleteTip.Text = message;
                        if (!isDeletting)
                        {
                            deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
                            deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                            if (isSucess)
                            {
                                // Success uses the plural template when more than one photo was
                                // deleted; for example, successCount 3 gives the plural text with
                                // 3, and 1 gives the singular text. A failure shows the singular
                                // text with 0.
                                if (successCount > 1)
                                {
                                    deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                                }
                                else
                                {
                                    deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                                }
                            }
                            else
                            {
                                deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), 0);
                            }
                        }
                        else
                        {
                            deleteWindow.progressBorder.Visibility = Visibility.Visible;
                            deleteWindow.sucessMsg.Visibility = Visibility.Collapsed;
                        }
                    }), null);
                }
            }
        }

        /// <summary>
        /// Reloads everything on a thread named RefreshPhotoThread. It refreshes the photo data
        /// access, runs InitPhotoData and then starts LoadPhotoDataToView, which uses yet another
        /// thread to fill the view.
        /// </summary>
        public void Refresh()
        {
            Thread refreshThread = new Thread(new ThreadStart(() =>
            {
                this.IsDataLoading = Visibility.Visible;
                this.SetDetailToolsBtnEnable(false);
                string serialNo = this.menuItemModel.SerialNo;
                this._photoDataAccess = PhotoManage.getInstence().RefreshPhotoData(serialNo);
                this.InitPhotoData();
                this.LoadPhotoDataToView();
            }))
            { Name = "RefreshPhotoThread" };
            refreshThread.Start();
        }

        /// <summary>
        /// Counts the cached photos whose IsSelected flag is set and stores them in
        /// _selectTrackList as a side effect. With an empty cache it returns 0 and leaves the
        /// previous list untouched.
        /// </summary>
        public override int GetSelectCount()
        {
            if (this._cachesPhotos == null || this._cachesPhotos.Count == 0) return 0;
            this._selectTrackList = this._cachesPhotos.FindAll(m => m.IsSelected);
            if (this._selectTrackList != null && this._selectTrackList.Count() > 0)
            {
                return this._selectTrackList.Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Appends the file names of selected non-header items to DeletePhotos without clearing it
        /// first, so a second call adds the names again.
        /// </summary>
        private void GetSelectTracks()
        {
            var selects = PhotosInAlbum.Where(p => p.IsSelected && p.IsGroupName == Visibility.Collapsed);
            if (selects != null && selects.Count() > 0)
            {
                foreach (var item in selects)
                {
                    DeletePhotos.Add(item.FileName);
                }
            }
        }

        /// <summary>
        /// Picks all cached photos or the current selection. An unregistered copy of the software
        /// is capped at FreeItems and the limit flag is set. The result sets totalCount and
        /// totalSize for progress reporting, and an empty result returns null.
        /// </summary>
        private List<NewPhoto> GetOperationItems(bool isAllItem)
        {
            List<NewPhoto> exportItems = null;
            if (isAllItem)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programValid = ProgramValidTools.getInstance();
                    if (_cachesPhotos.Count > programValid.FreeItems)
                    {
                        programValid.IsExceedLimit = true;
                        // The cap keeps the first FreeItems photos in cache order, not the
                        // newest-first order of the view. For example, with FreeItems 20 and 35
                        // photos, items 0 to 19 are returned.
                        exportItems = _cachesPhotos.GetRange(0, programValid.FreeItems);
                    }
                    else
                    {
                        // The all-items path returns _cachesPhotos itself, not a copy.
                        exportItems = _cachesPhotos;
                    }
                }
                else
                {
                    exportItems = _cachesPhotos;
                }
            }
            else
            {
                this.GetSelectCount();
                if (_selectTrackList != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools programValid = ProgramValidTools.getInstance();
                        if (_selectTrackList.Count() > programValid.FreeItems)
                        {
                            programValid.IsExceedLimit = true;
                            exportItems = _selectTrackList.GetRange(0, programValid.FreeItems);
                        }
                        else
                        {
                            exportItems = _selectTrackList;
                        }
                    }
                    else
                    {
                        exportItems = _selectTrackList;
                    }
                }
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                this.totalCount = exportItems.Count();
                this.totalSize = exportItems.Sum(t => t.FileSize);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                return exportItems;
            }
            return null;
        }

        /// <summary>
        /// Copies the chosen photos into a temporary folder, ExportPath/Temp/&lt;category&gt;,
        /// which is emptied first. It then groups the files found there by subfolder. Each
        /// subfolder becomes one dictionary entry keyed by its corrected folder name; with no
        /// subfolders, all files go under the category name. exportCount receives the number of
        /// photos chosen, not the number of files written.
        /// </summary>
        public Dictionary<string, List<string>> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            Dictionary<string, List<string>> multiToDeviceTracks = new Dictionary<string, List<string>>();
            string exportPath = RecoverySingle.CreateInstence().ExportPath;
            string albumFile = "";
            if (!string.IsNullOrEmpty(exportPath))
            {
                albumFile = Path.Combine(exportPath, "Temp");
                albumFile = Path.Combine(albumFile, this.menuItemModel.ItemCategory.ToString());
                if (Directory.Exists(albumFile))
                {
                    ToolsHelperView.DeleteFolderFiles(albumFile);
                }
                if (!Directory.Exists(albumFile))
                {
                    Directory.CreateDirectory(albumFile);
                }
            }
            this.copySize = 0; this.totalSize = 0; this.successCount = 0; this.currCount = 0;
            List<NewPhoto> exportItemList = GetOperationItems(isAllItem) ?? new List<NewPhoto>();
            exportCount = exportItemList.Count();
            if (!string.IsNullOrEmpty(albumFile) && Directory.Exists(albumFile))
            {
                IOSToAndroidExportIOSDataManager exportManager = new IOSToAndroidExportIOSDataManager(_ipod);
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress += ExportIOSData_FileCopyProgress;
                }
                exportManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;

                ToolsHelper.SysLog.LogMessager.WriteInfo("exportItemList count:" + exportItemList.Count());
                for (var i = 0; i < exportItemList.Count; i++)
                {
                    var item = exportItemList[i];
                    if (IsSkip)
                    {
                        for (var j = 0; j < exportItemList.Count; j++)
                        {
                            string sourceFilePath = "";
                            if (!_ipod.FileSystem.FileExists(exportItemList[j].FilePath))
                            {
                                sourceFilePath = exportItemList[j].ThumFilePath;
                            }
                            else
                            {
                                sourceFilePath = exportItemList[j].FilePath;
                            }
                            ResultDataManager.getInstence().AddSkipToCollection(sourceFilePath);
                        }
                        break;
                    }
                    else
                    {
                        CheckSuspendThread();
                        string sourceFilePath = "";
                        string FileExtension = item.FileExtension;
                        // An edited photo exports its first adjustment file; for MUSICVIDEO, the
                        // first adjustment whose path contains the photo's extension
                        // (case-insensitive) is used. That file is used only if it exists on the
                        // device.
                        if (item.AdjustmentsList != null && item.AdjustmentsList.Count > 0)
                        {
                            if (item.PhotoType == PhotoTypeEnum.MUSICVIDEO)
                            {
                                sourceFilePath = item.AdjustmentsList.FirstOrDefault(p => p.ToLower().Contains(FileExtension.ToLower()));
                            }
                            else
                            {
                                sourceFilePath = item.AdjustmentsList.FirstOrDefault();
                            }
                            if (string.IsNullOrEmpty(sourceFilePath) || !_ipod.FileSystem.FileExists(sourceFilePath))
                            {
                                sourceFilePath = "";
                            }
                            else
                            {
                                // The extension is taken from the first dot in the adjustment
                                // path; for example, Adjustments/FullSizeRender.jpg gives .jpg.
                                FileExtension = sourceFilePath.Substring(sourceFilePath.IndexOf("."));
                            }
                        }
                        // With no usable adjustment file, the original is used, or the thumbnail
                        // when the original is missing.
                        if (string.IsNullOrEmpty(sourceFilePath))
                        {
                            if (!_ipod.FileSystem.FileExists(item.FilePath))
                            {
                                sourceFilePath = item.ThumFilePath;
                            }
                            else
                            {
                                sourceFilePath = item.FilePath;
                            }
                        }

                        int transResult = exportManager.ExportPhotosToPCFromDevice(sourceFilePath, item.FileNameNoExtension, FileExtension, albumFile);
                        // Lack of disk space stops the loop; unlike ExportToPC, no skip entries
                        // are recorded for the remaining photos.
                        if (transResult == -39)//磁盘空間不足
                        {
                            break;
                        }
                    }
                }
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= ExportIOSData_FileCopyProgress;
                }
                exportManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
                this.RecoveryInitStatus();
            }

            int total = 0;
            // When subfolders exist, files lying directly in the temp folder itself are not
            // collected; only the subfolders' contents are.
            string[] albumFolders = Directory.GetDirectories(albumFile);
            if (albumFolders != null && albumFolders.Count() > 0)
            {
                foreach (var aFolder in albumFolders)
                {
                    List<string> aTempFileList = new List<string>();
                    GetFilesFormDirectory(aFolder, ref aTempFileList);
                    string AlbumName = ToolsHelper.Tool.Tools.CorrectFileName(Path.GetFileName(aFolder));
                    if (aTempFileList.Count > 0)
                    {
                        total += aTempFileList.Count;
                        List<String> addOperationTracks = new List<String>();
                        foreach (string filePath in aTempFileList)
                        {
                            addOperationTracks.Add(filePath);
                        }
                        if (addOperationTracks.Count > 0)
                        {
                            multiToDeviceTracks.Add(AlbumName, addOperationTracks);
                        }
                    }
                }
            }
            else
            {
                List<String> addOperationTracks = new List<String>();
                GetFilesFormDirectory(albumFile, ref addOperationTracks);
                total += addOperationTracks.Count;
                if (addOperationTracks.Count > 0)
                {
                    multiToDeviceTracks.Add(this.menuItemModel.ItemCategory.ToString(), addOperationTracks);
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get ios to android  {0} data to device,data count:{1}", menuItemModel.MenuItemName, total));
            return multiToDeviceTracks;
        }

        /// <summary>
        /// Appends every file under folderPath, depth first: a folder's own files come before those
        /// of its subfolders.
        /// </summary>
        private void GetFilesFormDirectory(string folderPath, ref List<string> fileList)
        {
            string[] filepaths = Directory.GetFiles(folderPath);
            if (filepaths != null && filepaths.Count() > 0)
            {
                fileList.AddRange(filepaths);
            }

            string[] subFolders = Directory.GetDirectories(folderPath);
            if (subFolders != null && subFolders.Count() > 0)
            {
                foreach (var folder in subFolders)
                {
                    GetFilesFormDirectory(folder, ref fileList);
                }
            }
        }

        /// <summary>
        /// Unlike FileSystem_FileCopyProgress, this reports a percentage. For example, 30 MB copied
        /// of 120 MB reports 25.
        /// </summary>
        private void ExportIOSData_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            this.copySize += byteCopy;
            double per = this.copySize / totalSize * 100;
            this.OnTransferProgressEvent(per);
        }

        /// <summary>
        /// Takes items from the view collection, either all of them or the selected ones, header
        /// rows included. It sets totalCount and returns a new list, or null when nothing matches.
        /// </summary>
        private List<PhotoItemViewModel> GetToiCloudItems(bool isAllItem)
        {
            if (this.PhotosInAlbum == null) return null;
            List<PhotoItemViewModel> selectList = null;
            if (isAllItem)
            {
                selectList = PhotosInAlbum.ToList<PhotoItemViewModel>();
            }
            else
            {
                var select = PhotosInAlbum.Where(m => m.IsSelected).ToList<PhotoItemViewModel>();
                if (select != null)
                {
                    selectList = select;
                }
            }
            if (selectList != null && selectList.Count() > 0)
            {
                this.totalCount = selectList.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("device to icloud Photo Total Count:" + this.totalCount);
                return selectList.ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns true without filtering anything.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            return true;
        }

        /// <summary>
        /// Turns the chosen photos into NewTrack entries for transfer to a device. Photos whose
        /// full file is missing on the device are left out, so the list can be shorter than the
        /// selection. Video, time-lapse and slow-motion categories are marked as video tracks.
        /// </summary>
        public List<NewTrack> GetToDevicePhotoTracks(bool isAllItem)
        {
            List<NewPhoto> operPhotoItems = GetOperationItems(isAllItem);
            if (operPhotoItems == null || operPhotoItems.Count() == 0) return null;
            string serialNo = menuItemModel.SerialNo;
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);
            List<NewTrack> photoTracks = new List<NewTrack>();
            foreach (var item in operPhotoItems)
            {
                NewTrack newTrack = new NewTrack();
                if (this.menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo ||
                    this.menuItemModel.ItemCategory == MenuItemCategory.PhotoTimeLapse ||
                    this.menuItemModel.ItemCategory == MenuItemCategory.SlowMovie)
                {
                    newTrack.IsVideo = true;
                    newTrack.DBMediaType = MediaType.Video;
                }
                else
                {
                    newTrack.IsVideo = false;
                    newTrack.DBMediaType = MediaType.Photo;
                }
                if (ipod.FileSystem.FileExists(item.FilePath))
                {
                    newTrack.FilePath = item.FilePath;
                    newTrack.fileSize = item.FileSize;
                    newTrack.IsToDevice = true;
                    newTrack.Title = item.FileName;
                    newTrack.Album = this.albumName;
                    newTrack.CreateTime = item.CreateDateTime;
                    photoTracks.Add(newTrack);
                }
            }
            return photoTracks;
        }

        /// <summary>
        /// Previews the first selected non-header item in a modal window that also receives the
        /// whole item list. A selected video returns without showing anything, and no selection
        /// shows the select-items alert.
        /// </summary>
        public override void PreViewData()
        {
            if (this.PhotosInAlbum == null) return;
            var selects = PhotosInAlbum.Where(p => p.IsSelected && p.IsGroupName == Visibility.Collapsed);
            if (selects != null && selects.Count() > 0)
            {
                PhotoItemViewModel selectedPhoto = selects.First();
                if (selectedPhoto.PhotoIsVideo) return;

                PreviewView preview = new PreviewView(selectedPhoto, this.PhotosInAlbum.ToList(), _ipod.iPhoneObject);
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    preview.Owner = mainWindow;
                }
                preview.ShowDialog();
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }

        /// <summary>
        /// Gives the state for a select-all checkbox: true when every item is selected, null when
        /// only some are, and false when none are or the collection is empty. For example, 5 items
        /// with 2 selected give null.
        /// </summary>
        public bool? CheckAllCheckBox()
        {
            bool? result = true;
            if (this.PhotosInAlbum != null && this.PhotosInAlbum.Count > 0)
            {
                int totalCount = 0;
                int selCount = 0;
                foreach (var item in this.PhotosInAlbum)
                {
                    totalCount += 1;
                    if (item.IsSelected)
                    {
                        selCount += 1;
                    }
                }
                if (selCount >= totalCount)
                {
                    result = true;
                }
                else if (selCount > 0)
                {
                    result = null;
                }
                else
                {
                    result = false;
                }
                if (selCount == 0 && totalCount == 0)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
    }
}
