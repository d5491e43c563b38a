/*
 * Keeps a cache page for each connected device serial number, holding one detail view model per
 * menu category, and hands these to the menu views on request. InitialDevice finds the device and
 * makes sure it has a page. It then splits the menu items into contact/calendar items and media
 * items and builds a manager for each recognised category on a worker thread. Each manager's
 * open/close transfer-view events are wired to the main window. GetMenuItemDetailVM and
 * GetSingleMenuItemDetailVM read the managers back by category name, so they only find what that
 * thread has already stored. The remaining properties are bindable state for toolbars, switch
 * buttons and view toggles, most of them raising a change notification by property name.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.MenuDetailControl;
using AndroidTransfer.ViewModel.ControlViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class DetailControlViewModel : ViewModelBase
    {
        /// <summary>
        /// One CachePageModel per device serial number, added by InitialDevice or FindCachePage.
        /// Each page maps a category name, produced by MenuItemCategory.ToString(), to the manager
        /// built for that category.
        /// </summary>
        public List<CachePageModel> _cachePageList = new List<CachePageModel>();
        public MenuItemModel CurrMenuItem;
        public DetailManagerControl DetailControlView;

        /// <summary>
        /// Signature of InitDataCompleteEvent. isSuccess is false when the serial is empty or no
        /// device is registered under it, and true once the device thread has finished building
        /// managers.
        /// </summary>
        public delegate void InitDataCompleteHandler(string serialNumber, bool isSuccess);


        public bool isDragExport = false;
        /// <summary>
        /// Set to true by the device thread after the managers are stored; nothing in this class
        /// resets it to false.
        /// </summary>
        public bool isInitComplete = false;

        private Visibility _contentMenuItemsVisiable = Visibility.Collapsed;
        private ViewModelBase _detailBaseControlVM;
        private UserControl _detailBaseControl;
        private UserControl _tranferUserControl;
        private bool _listToImageRightChecked = false;
        private bool _imageToListRightChecked = false;

        /// <summary>
        /// Failures are raised synchronously on the caller's thread, but success is raised on
        /// DeviceDataThread, so a handler that touches WPF elements has to go through the
        /// dispatcher itself.
        /// </summary>
        public event InitDataCompleteHandler InitDataCompleteEvent;

        private List<ToolButtonModel> _cacheToolBtnList = new List<ToolButtonModel>();
        private Dictionary<MenuItemCategory, List<SwitchButtonModel>> _cacheSwitchBtnList =
            new Dictionary<MenuItemCategory, List<SwitchButtonModel>>();

        public string dragExportPath = "";


        
        private MenuTabControlViewModel _menuTabControlVM;

        private string _selCategoryText = "";


        /// <summary>
        /// The arrow image is read from the language resources once, when the instance is created.
        /// </summary>
        private string _categoryArrowImg = LanguageResManager.GetResourceValue("CategoryCheckBoxArrow");
        private Visibility _switchBtnVisibility = Visibility.Collapsed;
        /// <summary>
        /// Matches the Visible case of SwitchBtnVisibility, which is 14 units of right margin.
        /// </summary>
        private Thickness _switchBtnThickness = new Thickness(0, 0, 14, 0);


        /// <summary>
        /// In each toggle pair the left option starts checked and the right option starts
        /// unchecked; the image/list pair below follows the same pattern.
        /// </summary>
        private bool _listToImgeLeftChecked = true;

        private bool _imageToListLeftChecked = true;
        #region 属性变更时通知

        private ObservableCollection<ToolButtonModel> _toolButtonCollection = new ObservableCollection<ToolButtonModel>();

        public ObservableCollection<ToolButtonModel> ToolButtonCollection
        {
            get { return _toolButtonCollection; }
            set
            {
                _toolButtonCollection = value;
                this.OnPropertyChanged("ToolButtonCollection");
            }
        }

        private ObservableCollection<SwitchButtonModel> _switchBtnCollection = new ObservableCollection<SwitchButtonModel>();


        public ViewModelBase DetailControlVM
        {
            get { return _detailBaseControlVM; }
            set
            {
                _detailBaseControlVM = value;
                this.OnPropertyChanged("DetailControlVM");
            }
        }

        public UserControl DetailBaseControl
        {
            get
            {
                return _detailBaseControl;
            }
            set
            {
                _detailBaseControl = value; this.OnPropertyChanged("DetailBaseControl");
            }
        }

        public UserControl TranferUserControl
        {
            get
            {
                return _tranferUserControl;
            }
            set
            {
                _tranferUserControl = value; this.OnPropertyChanged("TranferUserControl");
            }
        }

        public ObservableCollection<SwitchButtonModel> SwitchBtnCollection
        {
            get { return _switchBtnCollection; }
            set
            {
                _switchBtnCollection = value;
                this.OnPropertyChanged("SwitchBtnCollection");
            }
        }

        public Visibility ContentMenuItemsVisiable
        {
            get { return _contentMenuItemsVisiable; }
            set
            {
                _contentMenuItemsVisiable = value;
                this.OnPropertyChanged("ContentMenuItemsVisiable");
            }
        }

        public MenuTabControlViewModel MenuTabControlVM
        {
            get { return _menuTabControlVM; }
            set
            {
                _menuTabControlVM = value;
                this.OnPropertyChanged("MenuTabControlVM");
            }
        }


        public string SelCategoryText
        {
            get
            {
                return _selCategoryText;
            }
            set
            {
                _selCategoryText = value;
                this.OnPropertyChanged("SelCategoryText");
            }
        }
        public string CategoryArrowImg
        {
            get { return _categoryArrowImg; }
            set
            {
                _categoryArrowImg = value;
                this.OnPropertyChanged("CategoryArrowImg");
            }
        }

        public Visibility SwitchBtnVisibility
        {
            get { return _switchBtnVisibility; }
            set
            {
                _switchBtnVisibility = value;
                // The margin follows visibility: Visible gives a right margin of 14, while
                // Collapsed or Hidden gives 0, so no gap is kept for hidden switch buttons. The
                // thickness is assigned before the visibility notification is raised.
                if (_switchBtnVisibility == Visibility.Visible)
                {
                    SwitchBtnThickness = new Thickness(0, 0, 14, 0);
                }
                else
                {
                    SwitchBtnThickness = new Thickness(0);
                }
                this.OnPropertyChanged("SwitchBtnVisibility");
            }
        }

        /// <summary>
        /// Setting this raises no change notification; in this class it is only assigned from the
        /// SwitchBtnVisibility setter.
        /// </summary>
        public Thickness SwitchBtnThickness
        {
            get { return _switchBtnThickness; }
            set { _switchBtnThickness = value; }
        }

        public bool ListToImgeLeftChecked
        {
            get
            {
                return _listToImgeLeftChecked;
            }
            set
            {
                _listToImgeLeftChecked = value;
                this.OnPropertyChanged("ListToImgeLeftChecked");
            }
        }

        public bool ListToImageRightChecked
        {
            get
            {
                return _listToImageRightChecked;
            }
            set
            {
                _listToImageRightChecked = value;
                this.OnPropertyChanged("ListToImageRightChecked");
            }
        }


        public bool ImageToListLeftChecked
        {
            get
            {
                return _imageToListLeftChecked;
            }
            set
            {
                _imageToListLeftChecked = value;
                this.OnPropertyChanged("ImageToListLeftChecked");
            }
        }
        public bool ImageToListRightChecked
        {
            get
            {
                return _imageToListRightChecked;
            }
            set
            {
                _imageToListRightChecked = value;
                this.OnPropertyChanged("ImageToListRightChecked");
            }
        }
        

        #endregion 属性变更时通知

        /// <summary>
        /// Publishes this instance as the detail view model in ProgramCaches, replacing any earlier
        /// one, and subscribes to language changes with a handler that has an empty body.
        /// </summary>
        public DetailControlViewModel()
        {
            ProgramCaches.getInstence().detailContorlVM = this;
            RadioNotification.getInstence().UpdateLanguageEvent += DetailControlViewModel_UpdateLanguageEvent;
        }

        private void DetailControlViewModel_UpdateLanguageEvent()
        {
        }

        /// <summary>
        /// 初始一个设备的数据
        /// </summary>
        /// <param name="MenuItemList"></param>
        /// <param name="serialNo"></param>
        public void InitialDevice(List<MenuItemModel> MenuItemList, string serialNo, bool isRefresh = false)
        {
            //切换设备时，清空manager中的所有数据
            ToolsHelper.BackupTools.ManifestManager.CreateInstence().CleanData();
            // An empty serial reports failure at once, on the calling thread, and no worker thread
            // is started.
            if (string.IsNullOrEmpty(serialNo))
            {
                if (InitDataCompleteEvent != null)
                {
                    InitDataCompleteEvent(serialNo, false);
                }
                return;
            }

            // The device object found here is captured by the worker closure below, which reads
            // MediaDamage and DeviceInfo from it.
            SyncLibrary.IPod ipod = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(serialNo);

            // A serial with no registered device also fails synchronously, before any cache page
            // is created for it.
            if (ipod == null)
            {
                if (InitDataCompleteEvent != null)
                {
                    InitDataCompleteEvent(serialNo, false);
                }
                return;
            }


            // For a non-empty serial that has no page yet, FindCachePage itself creates one and
            // adds it to _cachePageList.
            CachePageModel cachePage = FindCachePage(serialNo);
            if (cachePage == null)
            {
                cachePage = new CachePageModel();
                cachePage.SerialNo = serialNo;
                if (_cachePageList == null || _cachePageList.Count == 0)
                {
                    cachePage.PageNum = 0;
                }
                else
                {
                    cachePage.PageNum = cachePage.PageNum + 1;
                }
                _cachePageList.Add(cachePage);
            }


            // The media list takes every category except Notes, Contacts, Bookmarks and Calendar.
            List<MenuItemModel> MediaDataList = MenuItemList.FindAll(
                m =>
                    {
                        if (m.ItemCategory != MenuItemCategory.Notes &&
                            m.ItemCategory != MenuItemCategory.Contacts &&
                            m.ItemCategory != MenuItemCategory.Bookmarks &&
                            m.ItemCategory != MenuItemCategory.Calendar)
                        {
                            return true;
                        }
                        return false;
                    });

            // The information list takes only Contacts and Calendar, so Notes and Bookmarks fall
            // in neither list and never get a manager here.
            List<MenuItemModel> InformationList = MenuItemList.FindAll(
                m =>
                {
                    if (m.ItemCategory == MenuItemCategory.Contacts ||
                        m.ItemCategory == MenuItemCategory.Calendar)
                    {
                        return true;
                    }
                    return false;
                });

          
            // Managers are built off the UI thread, and the closure captures the two lists, ipod,
            // cachePage, serialNo and isRefresh. InitialDevice returns as soon as the thread
            // starts, before any manager exists, so code that reads managers has to wait for
            // InitDataCompleteEvent or the device-data-complete notification.
            Thread deviceThread = new Thread(new ThreadStart(delegate
                 {
                     #region Information

                     if (InformationList != null)
                     {
                         //在加载InforMationControl之前清空照片缓存，否则InformationLoad的时候会把全部的照片都加载进来，
                         //InformationLoad是加载所有Categories的头像照片
                         SyncLibrary.Parsers.Photo.PhotoManage.getInstence().RemovePhotoDataCaches(serialNo);

                         foreach (MenuItemModel itemModel in InformationList)
                         {
                             DetailManagerBase managerObj = null;
                             MenuItemCategory itemCategory = itemModel.ItemCategory;
                             // Only Contacts and Calendar map to a manager here; any other
                             // category leaves managerObj null and is skipped.
                             switch (itemCategory)
                             {
                                 case MenuItemCategory.Contacts:
                                     managerObj = new ContactViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.Calendar:
                                     managerObj = new CalendarViewModel(itemModel);
                                     break;
                             }

                             if (managerObj != null)
                             {
                                 // Each manager's requests to show or hide a transfer view are
                                 // sent to the main window through the two handlers further down.
                                 managerObj.OpenTransferViewEvent += OnOpenTransferViewNotice;
                                 managerObj.CloseTransferViewEvent += OnCloseTransferViewNotice;
                                 // Stored under the enum name, for example "Contacts", which is
                                 // the same key that GetMenuItemDetailVM and
                                 // GetSingleMenuItemDetailVM build from ItemCategory.ToString().
                                 cachePage.SetPageUserViewModel(itemCategory.ToString(), managerObj);
                             }
                         }
                     }
                     else
                     {
                         ToolsHelper.SysLog.LogMessager.WriteInfo("Information list is null!");
                     }
                     #endregion
                     #region MediaData
                     if (MediaDataList != null)
                     {
                         foreach (MenuItemModel itemModel in MediaDataList)
                         {
                             // A null entry ends the whole loop, so items after it get no manager,
                             // yet completion is still reported with true.
                             if (itemModel == null)
                             {
                                 break;
                             }
                             DetailManagerBase managerObj = null;
                             MenuItemCategory itemCategory = itemModel.ItemCategory;
                             switch (itemCategory)
                             {
                                 case MenuItemCategory.Message:
                                     managerObj = new MessageViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.CallHistory:
                                     managerObj = new CallHistoryViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.iBooks:
                                     managerObj = new IBookViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.VoiceMemos:
                                     managerObj = new VoiceMemosViewModel(itemModel);
                                     break;
                                 // Music and CloudMusic share MediaViewModel but are stored under
                                 // separate keys, and only this case checks whether the device's
                                 // media database is flagged as damaged.
                                 case MenuItemCategory.Music:
                                 case MenuItemCategory.CloudMusic:
                                     managerObj = new MediaViewModel(itemModel);
                                     #region iTunes cdb damaged
                                     // The damage flag and message are stored in ProgramCaches
                                     // before any dialog is shown, so they are kept even when no
                                     // loaded window is there to show them.
                                     if (ipod.MediaDamage)
                                     {
                                         ProgramCaches programCaches = ProgramCaches.getInstence();
                                         programCaches.IsCDBDamaged = true;
                                         string deviceName = ipod.DeviceInfo.DeviceName;
                                         programCaches.DamagedTips = string.Format(LanguageResManager.GetResourceValue("MSG_COM_iTunesCBD_Damaged"), deviceName);

                                         if (Application.Current != null)
                                         {
                                             // Dispatcher.Invoke is synchronous, so the device
                                             // thread waits here until the confirm dialog is
                                             // closed, which also delays the remaining managers
                                             // and the completion event. Choosing OK opens the
                                             // send-log window.
                                             Application.Current.Dispatcher.Invoke(new Action((() =>
                                             {
                                                 if (programCaches.MainWindowObject != null && programCaches.MainWindowObject.IsWindowLoaded)
                                                 {
                                                     if (ToolsHelperView.OpenConfirmWindow(programCaches.DamagedTips, ButtonType.OkCancel, false, "", ImageType.Alert))
                                                     {
                                                         ToolsHelperView.OpenSendLogWindow(false);
                                                     }
                                                 }
                                             })));
                                         }
                                     }
                                     #endregion
                                     break;
                                 case MenuItemCategory.Podcasts:
                                 case MenuItemCategory.iTunesU:
                                 case MenuItemCategory.AudioBooks:
                                 case MenuItemCategory.Movies:
                                 case MenuItemCategory.HomeVideo:
                                 case MenuItemCategory.TVShows:
                                 case MenuItemCategory.MusicVideos:
                                     managerObj = new MediaViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.RingTones:
                                     managerObj = new RingTonesViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.Playlists:
                                     managerObj = new PlaylistViewModel(itemModel);
                                     break;
                                 case MenuItemCategory.SlowMovie:
                                 case MenuItemCategory.CameraRoll:
                                 case MenuItemCategory.PhotoStream:
                                 case MenuItemCategory.PhotoVideo:
                                 case MenuItemCategory.PhotoTimeLapse:
                                 case MenuItemCategory.Panoramas:
                                 case MenuItemCategory.PhotoLibrary:
                                 case MenuItemCategory.LivePhoto:
                                 case MenuItemCategory.Screenshot:
                                 case MenuItemCategory.Selfies:
                                 case MenuItemCategory.Location:
                                 case MenuItemCategory.Favorite:
                                     // Only the photo view models receive the isRefresh flag that
                                     // was passed to InitialDevice.
                                     managerObj = new PhotosViewModel(itemModel, isRefresh);
                                     break;
                                 case MenuItemCategory.PhotoShare:
                                 case MenuItemCategory.MyAlbums:
                                 case MenuItemCategory.PhotoBursts:
                                     managerObj = new PhotoAlbumViewModel(itemModel);
                                     break;
                             }

                             if (managerObj != null)
                             {
                                 managerObj.OpenTransferViewEvent += OnOpenTransferViewNotice;
                                 managerObj.CloseTransferViewEvent += OnCloseTransferViewNotice;
                                 cachePage.SetPageUserViewModel(itemCategory.ToString(), managerObj);
                             }
                         }
                     }
                     else
                     {
                         ToolsHelper.SysLog.LogMessager.WriteInfo("Media data list list is null!");
                     }


                     #endregion
                     // Completion is reported in this order: first the flag, then this instance's
                     // event with true, then the program-wide notification, all of it on
                     // DeviceDataThread.
                     isInitComplete = true;
                     if (InitDataCompleteEvent != null)
                     {
                         InitDataCompleteEvent(serialNo, true);
                     }
                    RadioNotification.getInstence().OnLoadDeviceDataCompleteEvent(serialNo);
                 }));
            // The name identifies the thread in debuggers. A new Thread is a foreground thread by
            // default, so it keeps the process alive until it finishes.
            deviceThread.Name = "DeviceDataThread";
            deviceThread.Start();
        }

        /// <summary>
        /// Returns the stored managers for a set of menu items, in list order, and skips categories
        /// that have no manager. The first item's serial chooses the cache page for every item, so
        /// all items must belong to one device. An empty list makes First() throw
        /// InvalidOperationException.
        /// </summary>
        public List<DetailManagerBase> GetMenuItemDetailVM(List<MenuItemModel> MenuItemList)
        {
            if (MenuItemList == null)
            {
                return null;
            }
            MenuItemModel menuItemModel = MenuItemList.First();
            // Null comes back when the first item's serial is null or empty and no page carries
            // that value.
            CachePageModel cachePage = FindCachePage(menuItemModel.SerialNo);
            if (cachePage == null)
            {
                return null;
            }

            List<DetailManagerBase> managerList = new List<DetailManagerBase>();

            foreach (MenuItemModel itemModel in MenuItemList)
            {
                MenuItemCategory itemCategory = itemModel.ItemCategory;

                DetailManagerBase managerObj = cachePage.GetPageViewModel(itemCategory.ToString());
                if (managerObj != null)
                {
                    managerList.Add(managerObj);
                }
            }
            return managerList;
        }

        /// <summary>
        /// The single-item form of GetMenuItemDetailVM: the item's own serial chooses the page, its
        /// category name chooses the manager, and the result is whatever GetPageViewModel returns
        /// for that key.
        /// </summary>
        public DetailManagerBase GetSingleMenuItemDetailVM(MenuItemModel menuItemModel)
        {
            if (menuItemModel == null)
            {
                return null;
            }
            CachePageModel cachePage = FindCachePage(menuItemModel.SerialNo);
            if (cachePage == null)
            {
                return null;
            }

            MenuItemCategory itemCategory = menuItemModel.ItemCategory;
            DetailManagerBase managerObj = cachePage.GetPageViewModel(itemCategory.ToString());


            return managerObj;
        }



        /// <summary>
        /// Handles a manager's OpenTransferViewEvent by passing the control to the main window with
        /// false as the second argument. A null control, or no registered main window, means
        /// nothing is shown.
        /// </summary>
        private void OnOpenTransferViewNotice(UserControl userControl)
        {
            if (userControl == null)
            {
                return;
            }
            MainWindow mainWin = ProgramCaches.getInstence().MainWindowObject;
            if (mainWin != null)
            {
                mainWin.OpenTransferControlView(userControl, false);
            }
        }

        /// <summary>
        /// Handles CloseTransferViewEvent; the request is dropped when no main window is
        /// registered.
        /// </summary>
        private void OnCloseTransferViewNotice()
        {
            MainWindow mainWin = ProgramCaches.getInstence().MainWindowObject;
            if (mainWin != null)
            {
                mainWin.CloseTransferControlView(false, false);
            }
        }

        /// <summary>
        /// 在缓存中查找对应Pod的CachePage，不存在返回null
        /// </summary>
        /// <param name="serialNo"></param>
        /// <returns></returns>
        public CachePageModel FindCachePage(string serialNo)
        {
            // For a serial with no page, a new page is created and added only if the serial is
            // non-empty, so a null or empty serial returns null unless some page already carries
            // that value. For example, a first call with "A" on an empty list adds a page with
            // PageNum 0.
            CachePageModel model = _cachePageList.Find(c => c.SerialNo == serialNo);

            if (model == null && !string.IsNullOrEmpty(serialNo))
            {
                model = new CachePageModel();
                model.SerialNo = serialNo;
                if (_cachePageList == null || _cachePageList.Count == 0)
                {
                    model.PageNum = 0;
                }
                else
                {
                    model.PageNum = model.PageNum + 1;
                }
                _cachePageList.Add(model);
            }

            return model;
        }

        /// <summary>
        /// Clears the page's cached managers through CleanCachePageDict and ignores empty serials.
        /// The page object itself stays in _cachePageList, so a later FindCachePage or
        /// InitialDevice for the same serial reuses it.
        /// </summary>
        public void RemoveCachePage(string serialNo)
        {
            if (string.IsNullOrEmpty(serialNo))
            {
                return;
            }
            CachePageModel model = _cachePageList.Find(c => c.SerialNo == serialNo);
            if (model != null)
            {
                model.CleanCachePageDict();
                model = null;
            }
        }

    }
}
