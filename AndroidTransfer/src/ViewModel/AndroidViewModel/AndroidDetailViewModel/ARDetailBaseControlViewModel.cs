/*
 * Drives the detail area for an Android device: it builds per-category page view models on a
 * background thread, turns a selected menu item into a cached page control, and fills the toolbar
 * and view-switch buttons to match the page and the current selection. Page view models and
 * controls live in CachePageModel entries found by serial number and then by category name, so
 * returning to a category reuses its control, its toolbar layout and its last search text. Toolbar
 * button models are created once into a private cache, then copied into ToolButtonCollection and
 * FileMenuList by the layout methods. Toolbar commands first check reachability and permission
 * through the shared MoveToiOSVM. They then act on the page view model held in
 * CurrDetailView.DataContext, opening export or device-to-device transfer views in the main
 * window.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using AndroidTransfer.Model;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using System.Collections.Generic;
using IPhoneConnector;
using SyncLibrary;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.View.WindowView;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using ToolsHelper.GoogleTracing;
using ToolsHelper.ResultData;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.CustomControl;
using System.Windows.Threading;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public class ARDetailBaseControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised with the device serial number when InitialDevice finishes. For a null or empty
        /// menu list it fires at once on the calling thread; otherwise it fires from the loader
        /// thread after every menu item reports loaded.
        /// </summary>
        public delegate void InitDataCompleteHandler(string serialNumber);
        public event InitDataCompleteHandler InitDataCompleteEvent;

        public delegate bool CheckDeviceIsRunAPKHandler(string serialNumber);

        /// <summary>
        /// Set from outside. Every use here goes through the null-conditional operator or a null
        /// check, so without an attached view the search clearing, the page animation and the
        /// to-device popup are skipped.
        /// </summary>
        public ARDetailBaseControl ARDetailView = null;
        /// <summary>
        /// Supplies the current device (GetSingleMenuItemDetailVM), the menu list
        /// (GetARDeviceMenuList) and the back navigation target (MoveToiOSVM).
        /// </summary>
        public AndroidDeviceViewModel _arDeviceVM = null;

        /// <summary>
        /// Holds one CachePageModel per serial number. FindCachePage adds entries on demand, and
        /// RemoveCachePage calls CleanCachePageDict on an entry but leaves that entry in the list.
        /// </summary>
        public List<CachePageModel> _cachePageList = new List<CachePageModel>();
        /// <summary>
        /// Holds every toolbar button model built by CreateToolButtons. Each button type is created
        /// at most once and then reused by all later categories and layouts.
        /// </summary>
        private List<ToolButtonModel> _cacheToolBtnList = new List<ToolButtonModel>();
        /// <summary>
        /// Holds the View/List switch pair for each menu category, filled by CreateSwitchButon on
        /// that category's first visit.
        /// </summary>
        private Dictionary<MenuItemCategory, List<SwitchButtonModel>> _cacheSwitchBtnList = new Dictionary<MenuItemCategory, List<SwitchButtonModel>>();

        /// <summary>
        /// Menu item of the page last opened by SwitchViewControl; most layout filters and commands
        /// read its category.
        /// </summary>
        public MenuItemModel CurrMenuItem;
        /// <summary>
        /// Holds the latest device-to-device transfer view model, assigned in
        /// ContinueToDeviceMethod.
        /// </summary>
        public ViewModelBase TransferVM;
        /// <summary>
        /// Set to true on the loader thread by WaitLoadedAndroidData once every menu item has
        /// loaded; nothing here sets it back to false.
        /// </summary>
        private bool isInitComplete = false;
        public bool IsInitComplete
        {
            get { return this.isInitComplete; }
            set { this.isInitComplete = value; }
        }

        /// <summary>
        /// 当前分类显示的名称
        /// </summary>
        private string _selCategoryText = "";
        /// <summary>
        /// Bound title text for the open page, written by CreateCategoryText.
        /// </summary>
        public string SelCategoryText
        {
            get { return _selCategoryText; }
            set
            {
                _selCategoryText = value;
                base.OnPropertyChanged("SelCategoryText");
            }
        }

        private bool isBackEnable = true;
        /// <summary>
        /// False while a device-to-device transfer view is open: ContinueToDeviceMethod clears it,
        /// and the transfer's completion event sets it again.
        /// </summary>
        public bool IsBackEnable
        {
            get { return isBackEnable; }
            set { isBackEnable = value; this.OnPropertyChanged("IsBackEnable"); }
        }

        private System.Windows.Controls.UserControl _currdetailView = null;
        public System.Windows.Controls.UserControl CurrDetailView
        {
            get { return _currdetailView; }
            set
            {
                _currdetailView = value;
                if (_currdetailView != null)
                {
                    // Removing the handler before adding it keeps a single handler even when a
                    // cached control is assigned again on a later visit.
                    _currdetailView.Loaded -= _currdetailView_Loaded;
                    _currdetailView.Loaded += _currdetailView_Loaded;
                }
                // Records page use for the new control before bindings are notified;
                // SubmitUMSRecord decides which control types get recorded.
                SubmitUMSRecord();
                base.OnPropertyChanged("CurrDetailView");
            }
        }

        /// <summary>
        /// Loaded fires each time the control enters the visual tree, so the search box is cleared
        /// on every page switch and not only on first creation.
        /// </summary>
        private void _currdetailView_Loaded(object sender, RoutedEventArgs e)
        {
            //切换的时候清空搜索内容
            ARDetailView?.btn_Search.ClearText(true);
        }

        private Visibility _switchBtnVisibility = Visibility.Collapsed;
        /// <summary>
        /// Showing the switch also gives it a right margin of 14; hiding it drops the margin to 0,
        /// so no gap is left behind.
        /// </summary>
        public Visibility SwitchBtnVisibility
        {
            get { return _switchBtnVisibility; }
            set
            {
                _switchBtnVisibility = value;
                if (SwitchBtnVisibility == Visibility.Visible)
                {
                    SwitchBtnThickness = new System.Windows.Thickness(0, 0, 14, 0);
                }
                else
                {
                    SwitchBtnThickness = new System.Windows.Thickness(0);
                }
                base.OnPropertyChanged("SwitchBtnVisibility");
            }
        }

        /// <summary>
        /// Starts with the 14-unit right margin while the switch starts collapsed; the
        /// SwitchBtnVisibility setter is what keeps the two in step afterwards.
        /// </summary>
        private Thickness _switchBtnThickness = new System.Windows.Thickness(0, 0, 14, 0);
        public Thickness SwitchBtnThickness
        {
            get { return _switchBtnThickness; }
            set
            {
                _switchBtnThickness = value;
            }
        }

        private MenuTabControlViewModel _menuTabControlVM;
        /// <summary>
        /// Built lazily by CreateToDeviceSelectionMenu to list the target devices shown in the
        /// to-device popup.
        /// </summary>
        public MenuTabControlViewModel MenuTabControlVM
        {
            get { return _menuTabControlVM; }
            set { _menuTabControlVM = value; base.OnPropertyChanged("MenuTabControlVM"); }
        }

        /// <summary>
        /// Visible for the default toolbar layout; the file, folder and mixed selection layouts
        /// collapse it.
        /// </summary>
        public Visibility _searchToolBarVisibility = Visibility.Visible;
        public Visibility SearchToolBarVisibility
        {
            get { return _searchToolBarVisibility; }
            set
            {
                _searchToolBarVisibility = value;
                base.OnPropertyChanged("SearchToolBarVisibility");
            }
        }

        private ICommand _backCommand = null;
        /// <summary>
        /// Each read builds a new RelayCommand that calls BackARDeviceCommandMethod.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(a => BackARDeviceCommandMethod());
            }
            set
            {
                _backCommand = value;
                base.OnPropertyChanged("BackCommand");
            }
        }

        private ObservableCollection<ToolButtonModel> _toolButtonCollection = new ObservableCollection<ToolButtonModel>();
        /// <summary>
        /// Shared by reference. CreateToolBtnVarDifFile stores this same collection on the page
        /// view model, and SwitchViewControl assigns it back when the page is revisited.
        /// </summary>
        public ObservableCollection<ToolButtonModel> ToolButtonCollection
        {
            get
            {
                return _toolButtonCollection;
            }
            set
            {
                _toolButtonCollection = value;
                base.OnPropertyChanged("ToolButtonCollection");
            }
        }

        private ObservableCollection<ToolButtonModel> _fileMenuList = new ObservableCollection<ToolButtonModel>();
        /// <summary>
        /// Filled in step with ToolButtonCollection by the layout methods. For a single selected
        /// file it leaves out the To PC button that ToolButtonCollection still gets.
        /// </summary>
        public ObservableCollection<ToolButtonModel> FileMenuList
        {
            get
            {
                return _fileMenuList;
            }
            set
            {
                _fileMenuList = value;
                base.OnPropertyChanged("FileMenuList");
            }
        }


        private ObservableCollection<SwitchButtonModel> _switchBtnCollection = new ObservableCollection<SwitchButtonModel>();
        /// <summary>
        /// Replaced by a new collection whenever a category shows the switch; the collection wraps
        /// that category's cached button models.
        /// </summary>
        public ObservableCollection<SwitchButtonModel> SwitchBtnCollection
        {
            get
            {
                return _switchBtnCollection;
            }
            set
            {
                _switchBtnCollection = value;
                base.OnPropertyChanged("SwitchBtnCollection");
            }
        }

        /// <summary>
        /// app是否是Google版本号;true:Google版本
        /// </summary>
        public bool IsOfficial { get; internal set; } = false;
        /// <summary>
        /// Subscribes to the language notification singleton so the title's item words follow a
        /// language change; nothing here unsubscribes.
        /// </summary>
        public ARDetailBaseControlViewModel(AndroidDeviceViewModel ARDeviceVM)
        {
            _arDeviceVM = ARDeviceVM;
            AndroidTransfer.Utilities.RadioNotification.getInstence().UpdateLanguageEvent += new AndroidTransfer.Utilities.RadioNotification.UpdateLanguageHandler(ARDetailBaseControlViewModel_UpdateLanguageEvent);
        }

        /// <summary>
        /// Rebuilds the title from CurrMenuItem; CreateCategoryText returns early when no page has
        /// been opened yet.
        /// </summary>
        void ARDetailBaseControlViewModel_UpdateLanguageEvent()
        {
            CreateCategoryText(CurrMenuItem);
        }

        /// <summary>
        /// 当前选中的菜单
        /// </summary>
        /// <param name="propertyName"></param>
        private void CurrMenuItem_PropertyChanged(string propertyName)
        {
            // Hooked to the current menu item by SwitchViewControl. Only CountNumber changes are
            // handled, which keeps the count in the title up to date.
            switch (propertyName)
            {
                case "CountNumber":
                    {
                        CreateCategoryText(CurrMenuItem);
                    }
                    break;
            }
        }

        #region ToolBar Create Method

        /// <summary>
        /// 从缓存的ToolButton集合中取到对应的对象
        /// </summary>
        /// <param name="toolBtnType"></param>
        /// <returns></returns>
        public ToolButtonModel FindCacheToolButton(ToolButtonType toolBtnType)
        {
            // Returns null for an empty cache as well as for a miss, so callers build the button
            // whenever null comes back.
            if (_cacheToolBtnList == null || _cacheToolBtnList.Count == 0)
            { return null; }
            else
            {
                return _cacheToolBtnList.Find(c => c.ToolBtnType == toolBtnType);
            }
        }


        /// <summary>
        /// Makes sure the cache holds every button model the category may need. It only clears
        /// ToolButtonCollection and never fills it; CreateToolBtnVarDifFile picks the visible
        /// buttons afterwards. Refresh and To PC are always created; the others depend on the menu
        /// item's flags and category. It ends by rebuilding the switch buttons.
        /// </summary>
        private void CreateToolButtons(MenuItemModel menuItem)
        {
            if (ToolButtonCollection != null)
            {
                ToolButtonCollection.Clear();
            }
            // Each block looks in the cache first, so a model is built only for the first category
            // that needs it. From then on it keeps its command and the localized name it received
            // at creation.
            ToolButtonModel toolButtonModel = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.Refresh);
            if (toolButtonModel == null)
            {
                toolButtonModel = new ToolButtonModel();
                toolButtonModel.StyleName = "refreshStyle";
                toolButtonModel.IsBtnEnabled = true;
                toolButtonModel.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.Refresh;
                toolButtonModel.ToolBtnNameKey = "Common_id_1";
                toolButtonModel.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_1");
                toolButtonModel.ToolButtonCommand = new RelayCommand(a => OnRefreshCommand());
                _cacheToolBtnList.Add(toolButtonModel);
            }

            // The flags work as written: IsImportData creates the Add button, and IsAddData
            // creates the Import button.
            if (menuItem.IsImportData == true)
            {
                ToolButtonModel toolBtnItem = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.Add);
                if (toolBtnItem == null)
                {
                    toolBtnItem = new ToolButtonModel();
                    toolBtnItem.StyleName = "addStyle";
                    toolBtnItem.IsBtnEnabled = true;
                    toolBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.Add;
                    toolBtnItem.ToolBtnNameKey = "Common_id_7";
                    toolBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_7");
                    toolBtnItem.ToolButtonCommand = new RelayCommand(a => OnAddCommand());
                    _cacheToolBtnList.Add(toolBtnItem);
                }
            }

            if (menuItem.IsAddData == true)
            {
                ToolButtonModel toolBtnItem = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.Import);
                if (toolBtnItem == null)
                {
                    toolBtnItem = new ToolButtonModel();
                    toolBtnItem.StyleName = "todeviceStyle";
                    toolBtnItem.IsBtnEnabled = true;
                    toolBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.Import;
                    toolBtnItem.ToolBtnNameKey = "Menu_Import_Contact";
                    toolBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Menu_Import_Contact");
                    toolBtnItem.ToolButtonCommand = new RelayCommand(a => OnImportDataCommand());
                    _cacheToolBtnList.Add(toolBtnItem);
                }
            }

            ToolButtonModel topcBtnItem = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.ToPC);
            if (topcBtnItem == null)
            {
                topcBtnItem = new ToolButtonModel();
                topcBtnItem.StyleName = "topcStyle";
                topcBtnItem.IsBtnEnabled = true;
                topcBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.ToPC;
                topcBtnItem.ToolBtnNameKey = "Menu_ToPc";
                topcBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Menu_ToPc");
                topcBtnItem.ToolButtonCommand = new RelayCommand(a => OnToPCCommand());
                _cacheToolBtnList.Add(topcBtnItem);
            }

            //ToDevice
            if (menuItem.IsToDeviceBtn == true)
            {
                ToolButtonModel toDeviceBtnItem = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.ToDevice);
                if (toDeviceBtnItem == null)
                {
                    toDeviceBtnItem = new ToolButtonModel();
                    toDeviceBtnItem.StyleName = "ToAndroidStyle";
                    toDeviceBtnItem.IsBtnEnabled = true;
                    toDeviceBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.ToDevice;
                    toDeviceBtnItem.ToolBtnNameKey = "Menu_ToDevice";
                    toDeviceBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Menu_ToDevice");
                    toDeviceBtnItem.ToolButtonCommand = new RelayCommand(a => OnToDeviceCommand(toDeviceBtnItem));
                    _cacheToolBtnList.Add(toDeviceBtnItem);
                }
            }

            //Delete
            if (menuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.RingTones && menuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.Apps)
            {
                ToolButtonModel deleteBtnItem = FindCacheToolButton(AndroidTransfer.Utilities.ToolButtonType.Delete);
                if (deleteBtnItem == null)
                {
                    deleteBtnItem = new ToolButtonModel();
                    deleteBtnItem.StyleName = "deleteStyle";
                    deleteBtnItem.IsBtnEnabled = true;
                    deleteBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.Delete;
                    deleteBtnItem.ToolBtnNameKey = "Menu_Delete";
                    deleteBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Menu_Delete");
                    deleteBtnItem.ToolButtonCommand = new RelayCommand(a => OnDeleteCommand());
                    _cacheToolBtnList.Add(deleteBtnItem);
                }
            }
            // AndroidStorage also gets Create folder and Rename. Both route through
            // OperateFileSystemCommand, which tells them apart by the button type.
            switch (menuItem.ItemCategory)
            {
                case MenuItemCategory.AndroidStorage:
                    {
                        ToolButtonModel createSystemBtnItem = FindCacheToolButton(ToolButtonType.Create);
                        if (createSystemBtnItem == null)
                        {
                            createSystemBtnItem = new ToolButtonModel();
                            createSystemBtnItem.StyleName = "createDirStyle";
                            createSystemBtnItem.IsBtnEnabled = true;
                            createSystemBtnItem.ToolBtnNameKey = "Common_id_19";
                            createSystemBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_19");
                            createSystemBtnItem.ToolButtonCommand = new RelayCommand(a => OperateFileSystemCommand(createSystemBtnItem));
                            createSystemBtnItem.ToolBtnType = ToolButtonType.Create;
                            _cacheToolBtnList.Add(createSystemBtnItem);
                        }
                        ToolButtonModel renameSystemBtnItem = FindCacheToolButton(ToolButtonType.Rename);
                        if (renameSystemBtnItem == null)
                        {
                            renameSystemBtnItem = new ToolButtonModel();
                            renameSystemBtnItem.StyleName = "renameFileStyle";
                            renameSystemBtnItem.IsBtnEnabled = true;
                            renameSystemBtnItem.ToolBtnNameKey = "Common_id_8";
                            renameSystemBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_8");
                            renameSystemBtnItem.ToolButtonCommand = new RelayCommand(a => OperateFileSystemCommand(renameSystemBtnItem));
                            renameSystemBtnItem.ToolBtnType = ToolButtonType.Rename;
                            _cacheToolBtnList.Add(renameSystemBtnItem);
                        }
                        break;
                    }
                case MenuItemCategory.Apps:
                    {
                        //Install apps
                        ToolButtonModel installBtnItem = FindCacheToolButton(ToolButtonType.Install);
                        if (installBtnItem == null)
                        {
                            installBtnItem = new ToolButtonModel();
                            installBtnItem.StyleName = "addStyle";
                            installBtnItem.IsBtnEnabled = true;
                            installBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.Install;
                            installBtnItem.ToolBtnNameKey = "Common_id_21";
                            installBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_21");
                            // The lambda reads ToolBtnType when the command runs; it is Install
                            // here and UnInstall for the next button.
                            installBtnItem.ToolButtonCommand = new RelayCommand(a => InstallOrUnInstallCommand(installBtnItem.ToolBtnType));
                            _cacheToolBtnList.Add(installBtnItem);
                        }

                        //Uninstall apps
                        ToolButtonModel unInstallBtnItem = FindCacheToolButton(ToolButtonType.UnInstall);
                        if (unInstallBtnItem == null)
                        {
                            unInstallBtnItem = new ToolButtonModel();
                            unInstallBtnItem.StyleName = "deleteStyle";
                            unInstallBtnItem.IsBtnEnabled = true;
                            unInstallBtnItem.ToolBtnType = AndroidTransfer.Utilities.ToolButtonType.UnInstall;
                            unInstallBtnItem.ToolBtnNameKey = "Common_id_22";
                            unInstallBtnItem.ToolBtnName = LanguageResManager.GetResourceValue("Common_id_22");
                            unInstallBtnItem.ToolButtonCommand = new RelayCommand(a => InstallOrUnInstallCommand(unInstallBtnItem.ToolBtnType));
                            _cacheToolBtnList.Add(unInstallBtnItem);
                        }
                    }
                    break;
            }
            CreateSwitchButon(menuItem);
        }

        /// <summary>
        /// Switch buttons belong to a category. The first visit builds a "View"/"List" pair, with
        /// "View" checked as each page opens in its image view, and caches it. Later visits wrap
        /// the cached models in a new collection, so their checked state carries over. Categories
        /// without IsSwitchBtn hide the switch.
        /// </summary>
        public void CreateSwitchButon(MenuItemModel menuItem)
        {
            if (SwitchBtnCollection != null)
            {
                SwitchBtnCollection.Clear();
            }
            if (menuItem.IsSwitchBtn == true)
            {
                SwitchBtnVisibility = Visibility.Visible;
                if (_cacheSwitchBtnList.ContainsKey(menuItem.ItemCategory))
                {
                    SwitchBtnCollection = new ObservableCollection<SwitchButtonModel>(_cacheSwitchBtnList[menuItem.ItemCategory]);
                    return;
                }
                List<SwitchButtonModel> lstSwitchBtnItem = new List<SwitchButtonModel>();
                SwitchButtonModel switchBtnModel = new SwitchButtonModel();
                switchBtnModel.TitleName = "View";
                switchBtnModel.TemplateName = "LeftImageCheckBoxTemplate";
                switchBtnModel.IsSwitchBtnChecked = true;
                switchBtnModel.IsBtnEnabled = true;
                switchBtnModel.SwitchBtnCommand = new RelayCommand(a => OnSwitchToImageView());
                lstSwitchBtnItem.Add(switchBtnModel);

                SwitchButtonModel switchListBtnItem = new SwitchButtonModel();
                switchListBtnItem.TitleName = "List";
                switchListBtnItem.TemplateName = "RightListCheckBoxTemplate";
                switchListBtnItem.IsBtnEnabled = true;
                switchListBtnItem.SwitchBtnCommand = new RelayCommand(a => OnSwitchToListView());
                lstSwitchBtnItem.Add(switchListBtnItem);

                SwitchBtnCollection = new ObservableCollection<SwitchButtonModel>(lstSwitchBtnItem);
                _cacheSwitchBtnList.Add(menuItem.ItemCategory, lstSwitchBtnItem);
            }
            else
            {
                SwitchBtnVisibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Rebuilds both toolbar lists from scratch according to the enum value. File and Folder
        /// give single-item layouts, while Files and Folders pass isMoreCount true for several
        /// items. No button appears unless CreateToolButtons has cached it.
        /// </summary>
        public void CreateToolBtnVarDifFile(ToolBtnShowEnum toolBtn)
        {
            if (ToolButtonCollection != null)
            {
                ToolButtonCollection.Clear();
            }
            if (FileMenuList != null)
            {
                FileMenuList.Clear();
            }
            switch (toolBtn)
            {
                case ToolBtnShowEnum.Default:
                    {
                        CreateDefaultToolBtn();
                        break;
                    }
                case ToolBtnShowEnum.File:
                    {
                        CreateFileToolBtn();
                        break;
                    }
                case ToolBtnShowEnum.Files:
                    {
                        CreateFileToolBtn(true);
                        break;
                    }
                case ToolBtnShowEnum.Folder:
                    {
                        CreateFolderToolBtn();
                        break;
                    }
                case ToolBtnShowEnum.Folders:
                    {
                        CreateFolderToolBtn(true);
                        break;
                    }
                case ToolBtnShowEnum.FileAndFolder:
                    {
                        CreateFileAndFolderToolBtn();
                        break;
                    }
            }
            // Saving the shared collection and the enum on the page view model lets
            // SwitchViewControl restore this exact layout when the user returns to the page.
            if (CurrMenuItem != null)
            {
                DetailManagerBase menuDetailVM = FindCachePage(CurrMenuItem.SerialNo).GetPageViewModel(CurrMenuItem.ItemCategory.ToString());
                menuDetailVM.ToolButtonCollection = ToolButtonCollection;
                menuDetailVM.CurToolBtnEnum = toolBtn;
            }
        }

        /// <summary>
        /// 默认的ToolBtn
        /// </summary>
        private void CreateDefaultToolBtn()
        {
            //Fresh
            ToolButtonModel freshBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Refresh);
            // A button type missing from the cache is simply left out; Setting appears only when a
            // model of that type is cached.
            if (freshBtnItem != null)
            {
                ToolButtonCollection.Add(freshBtnItem);
                FileMenuList.Add(freshBtnItem);
            }

            //Setting
            ToolButtonModel settingBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Setting);
            if (settingBtnItem != null)
            {
                ToolButtonCollection.Add(settingBtnItem);
                FileMenuList.Add(settingBtnItem);
            }
            //Create folder

            if (CurrMenuItem != null && CurrMenuItem.ItemCategory == MenuItemCategory.AndroidStorage)
            {
                ToolButtonModel createDirBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Create);
                if (createDirBtnItem != null)
                {
                    ToolButtonCollection.Add(createDirBtnItem);
                    FileMenuList.Add(createDirBtnItem);
                }
            }
            // Add is offered for every category except RingTones, Apps, CallHistory, Message and
            // Apk, provided the cache holds it.
            if (CurrMenuItem != null && CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.RingTones &&
                    CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.Apps &&
                    CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.CallHistory &&
                    CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.Message && CurrMenuItem.ItemCategory != MenuItemCategory.Apk)
            {
                var addBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Add);
                if (addBtnItem != null)
                {
                    ToolButtonCollection.Add(addBtnItem);
                    FileMenuList.Add(addBtnItem);
                }
            }
            //Import
            if (CurrMenuItem != null && CurrMenuItem.IsAddData == true)
            {
                var toDeviceBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Import);
                if (toDeviceBtnItem != null)
                {
                    ToolButtonCollection.Add(toDeviceBtnItem);
                    FileMenuList.Add(toDeviceBtnItem);
                }
            }

            //Install apps
            if (CurrMenuItem?.ItemCategory == MenuItemCategory.Apps)
            {
                ToolButtonModel installBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Install);
                if (installBtnItem != null)
                {
                    ToolButtonCollection.Add(installBtnItem);
                    FileMenuList.Add(installBtnItem);
                }
            }
            // The default layout is the only one that shows the search toolbar; every selection
            // layout collapses it.
            SearchToolBarVisibility = Visibility.Visible;
        }

        /// <summary>
        /// 文件夹按钮
        /// </summary>
        /// <param name="isMoreCount"></param>
        private void CreateFolderToolBtn(bool isMoreCount = false)
        {
            //刷新
            ToolButtonModel freshBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Refresh);
            // Refresh leads every layout, whenever it is cached.
            if (freshBtnItem != null)
            {
                ToolButtonCollection.Add(freshBtnItem);
                FileMenuList.Add(freshBtnItem);
            }
            //重命名
            if (isMoreCount == false)
            {
                // Rename is offered only for a single folder, that is, when isMoreCount is false.
                ToolButtonModel renameBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Rename);
                if (renameBtnItem != null)
                {
                    ToolButtonCollection.Add(renameBtnItem);
                    FileMenuList.Add(renameBtnItem);
                }
            }

            //To PC
            ToolButtonModel toPCBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToPC);
            // To PC, To iTunes, To Device and Delete follow whenever cached; this layout applies
            // no category filter.
            if (toPCBtnItem != null)
            {
                ToolButtonCollection.Add(toPCBtnItem);
                FileMenuList.Add(toPCBtnItem);
            }
            //To iTunes
            ToolButtonModel toiTunesBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToiTunes);
            if (toiTunesBtnItem != null)
            {
                ToolButtonCollection.Add(toiTunesBtnItem);
                FileMenuList.Add(toiTunesBtnItem);
            }
            //To Device
            ToolButtonModel toDeviceBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToDevice);
            if (toDeviceBtnItem != null)
            {
                ToolButtonCollection.Add(toDeviceBtnItem);
                FileMenuList.Add(toDeviceBtnItem);
            }
            //Delete
            ToolButtonModel deleteBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Delete);
            if (deleteBtnItem != null)
            {
                ToolButtonCollection.Add(deleteBtnItem);
                FileMenuList.Add(deleteBtnItem);
            }
            SearchToolBarVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 文件按钮
        /// </summary>
        /// <param name="isMoreCount"></param>
        private void CreateFileToolBtn(bool isMoreCount = false)
        {
            //刷新
            ToolButtonModel freshBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Refresh);
            if (freshBtnItem != null)
            {
                ToolButtonCollection.Add(freshBtnItem);
                FileMenuList.Add(freshBtnItem);
            }
            //add
            if (CurrMenuItem != null && CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.CallHistory &&
                    CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.RingTones &&
                    CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.Message)
            {
                // In the file layout, Add is skipped only for CallHistory, RingTones and Message,
                // a shorter exclusion list than the default layout's.
                var addBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Add);
                if (addBtnItem != null)
                {
                    ToolButtonCollection.Add(addBtnItem);
                    FileMenuList.Add(addBtnItem);
                }
            }
            // Import appears only on the Contacts page here, whatever the IsAddData flag that the
            // default layout checks.
            if (CurrMenuItem != null && CurrMenuItem.ItemCategory == MenuItemCategory.Contacts)
            {
                //Import
                var toDeviceBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Import);
                if (toDeviceBtnItem != null)
                {
                    ToolButtonCollection.Add(toDeviceBtnItem);
                    FileMenuList.Add(toDeviceBtnItem);
                }
            }
            //重命名
            if (CurrMenuItem != null && CurrMenuItem.ItemCategory == MenuItemCategory.AndroidStorage && isMoreCount == false)
            {
                // Rename needs the AndroidStorage category and exactly one selected file.
                var renameBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Rename);
                if (renameBtnItem != null)
                {
                    ToolButtonCollection.Add(renameBtnItem);
                    FileMenuList.Add(renameBtnItem);
                }
            }

            //To PC
            var toPCBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToPC);
            // To PC always joins ToolButtonCollection, but FileMenuList gets it only when several
            // files are selected. With one photo selected, FileMenuList has no To PC; with two
            // selected, it does.
            if (toPCBtnItem != null)
            {
                ToolButtonCollection.Add(toPCBtnItem);
                if (isMoreCount)
                {
                    FileMenuList.Add(toPCBtnItem);
                }
            }
            //To iTunes
            if (CurrMenuItem != null && CurrMenuItem.IsToiTunesBtn == true)
            {
                // To iTunes and To Device follow the menu item's flags rather than its category.
                var toiTunesBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToiTunes);
                if (toiTunesBtnItem != null)
                {
                    ToolButtonCollection.Add(toiTunesBtnItem);
                    FileMenuList.Add(toiTunesBtnItem);
                }
            }
            //To Device
            if (CurrMenuItem != null && CurrMenuItem.IsToDeviceBtn == true)
            {
                var toDeviceBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToDevice);
                if (toDeviceBtnItem != null)
                {
                    ToolButtonCollection.Add(toDeviceBtnItem);
                    FileMenuList.Add(toDeviceBtnItem);
                }
            }

            // Apps shows UnInstall, and the next block keeps Delete away from Apps and RingTones.
            if (CurrMenuItem != null && CurrMenuItem.ItemCategory == MenuItemCategory.Apps)
            {
                var uninstallBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.UnInstall);
                if (uninstallBtnItem != null)
                {
                    ToolButtonCollection.Add(uninstallBtnItem);
                    FileMenuList.Add(uninstallBtnItem);
                }
            }

            if (CurrMenuItem != null && CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.Apps && CurrMenuItem.ItemCategory != AndroidTransfer.Utilities.MenuItemCategory.RingTones)
            {
                var deleteBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Delete);
                if (deleteBtnItem != null)
                {
                    ToolButtonCollection.Add(deleteBtnItem);
                    FileMenuList.Add(deleteBtnItem);
                }
            }
            SearchToolBarVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 文件和文件夹按钮
        /// </summary>
        private void CreateFileAndFolderToolBtn()
        {
            //刷新
            ToolButtonModel freshBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Refresh);
            // A mixed selection gets only Refresh, To PC, To iTunes, To Device and Delete, each
            // when cached. It has no Add, Rename or category-specific buttons.
            if (freshBtnItem != null)
            {
                ToolButtonCollection.Add(freshBtnItem);
                FileMenuList.Add(freshBtnItem);
            }
            //To PC
            var toPCBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToPC);
            if (toPCBtnItem != null)
            {
                ToolButtonCollection.Add(toPCBtnItem);
                FileMenuList.Add(toPCBtnItem);
            }
            //To iTunes
            var toiTunesBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == ToolButtonType.ToiTunes);
            if (toiTunesBtnItem != null)
            {
                ToolButtonCollection.Add(toiTunesBtnItem);
                FileMenuList.Add(toiTunesBtnItem);
            }
            //To Device
            var toDeviceBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.ToDevice);
            if (toDeviceBtnItem != null)
            {
                ToolButtonCollection.Add(toDeviceBtnItem);
                FileMenuList.Add(toDeviceBtnItem);
            }

            //Delete
            var deleteBtnItem = _cacheToolBtnList.Find(s => s.ToolBtnType == AndroidTransfer.Utilities.ToolButtonType.Delete);
            if (deleteBtnItem != null)
            {
                ToolButtonCollection.Add(deleteBtnItem);
                FileMenuList.Add(deleteBtnItem);
            }
            SearchToolBarVisibility = Visibility.Collapsed;
        }

        #endregion

        #region Page data load

        /// <summary>
        /// 创建各个菜单选项，加载设备相关菜单上的数量
        /// </summary>
        /// <param name="MenuItemList"></param>
        public void InitialDevice(List<MenuItemModel> MenuItemList, string serialNumber)
        {
            // A null or empty list finishes at once, so InitDataCompleteEvent fires on the
            // caller's thread before this method returns.
            if (MenuItemList == null || MenuItemList.Count == 0)
            {
                if (InitDataCompleteEvent != null)
                {
                    InitDataCompleteEvent(serialNumber);
                }
                return;
            }

            // Page view model construction and the load wait run on a separate foreground thread
            // named LoadDataThread. The caller returns immediately, and completion events later
            // come from that thread.
            Thread loadDataThread = new Thread(() =>
            {
                // FindCachePage already adds a page for any non-empty serial, so this branch runs
                // only for a null or empty serial with no existing page.
                CachePageModel _cachePageModel = FindCachePage(serialNumber);
                if (_cachePageModel == null)
                {
                    _cachePageModel = new CachePageModel();
                    _cachePageModel.SerialNo = serialNumber;
                    if (this._cachePageList == null || this._cachePageList.Count == 0)
                    {
                        _cachePageModel.PageNum = 0;
                    }
                    else
                    {
                        _cachePageModel.PageNum += 1;
                    }
                    this._cachePageList.Add(_cachePageModel);
                }

                // Pages are built in three groups: storage-style pages (books, documents,
                // archives, storage, APKs), then media and apps, then personal information. iBooks
                // and Document both use ARiBookViewModel.
                List<MenuItemModel> ifiTunesLibraryLst = MenuItemList.FindAll(m => m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.iBooks || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Document || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Compressed || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.AndroidStorage || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Apk);
                if (ifiTunesLibraryLst != null && ifiTunesLibraryLst.Count > 0)
                {
                    DetailManagerBase menuDetailVM = null;
                    foreach (var item in ifiTunesLibraryLst)
                    {
                        AndroidTransfer.Utilities.MenuItemCategory pageCategory = item.ItemCategory;
                        switch (pageCategory)
                        {
                            case AndroidTransfer.Utilities.MenuItemCategory.iBooks:
                                {
                                    menuDetailVM = new ARiBookViewModel(item, this);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Document:
                                {
                                    menuDetailVM = new ARiBookViewModel(item, this);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Compressed:
                                {
                                    menuDetailVM = new ARCompressViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.AndroidStorage:
                                {
                                    menuDetailVM = new ARFileSystemViewModel(item);
                                }
                                break;
                            case MenuItemCategory.Apk:
                                {
                                    menuDetailVM = new ARApkViewModel(item);
                                }
                                break;
                        }
                        // Each page view model reports the opening and closing of its transfer
                        // view back here, and those handlers forward to the main window. The page
                        // is stored under its category's enum name.
                        menuDetailVM.OpenTransferViewEvent += new DetailManagerBase.OpenTransferViewHandler(OnOpenTransferViewNotice);
                        menuDetailVM.CloseTransferViewEvent += new DetailManagerBase.CloseTransferViewHandler(OnCloseTransferViewNotice);
                        _cachePageModel.SetPageUserViewModel(pageCategory.ToString(), menuDetailVM);
                    }
                }

                List<MenuItemModel> mediaLibraryLst = MenuItemList.FindAll(m => m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Music || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Movies || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.PhotoLibrary || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.RingTones || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Apps);
                if (mediaLibraryLst != null && mediaLibraryLst.Count > 0)
                {
                    DetailManagerBase menuDetailVM = null;
                    foreach (var item in mediaLibraryLst)
                    {
                        AndroidTransfer.Utilities.MenuItemCategory pageCategory = item.ItemCategory;
                        switch (pageCategory)
                        {
                            case AndroidTransfer.Utilities.MenuItemCategory.Music:
                                {
                                    menuDetailVM = new ARMusicViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Movies:
                                {
                                    menuDetailVM = new ARVideoViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.PhotoLibrary:
                                {
                                    menuDetailVM = new ARPhotosViewModel(item, this);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.RingTones:
                                {
                                    menuDetailVM = new ARRingtoneViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Apps:
                                {
                                    menuDetailVM = new ARAppViewModel(item);
                                }
                                break;
                        }
                        menuDetailVM.OpenTransferViewEvent += new DetailManagerBase.OpenTransferViewHandler(OnOpenTransferViewNotice);
                        menuDetailVM.CloseTransferViewEvent += new DetailManagerBase.CloseTransferViewHandler(OnCloseTransferViewNotice);
                        _cachePageModel.SetPageUserViewModel(pageCategory.ToString(), menuDetailVM);
                    }
                }

                List<MenuItemModel> infoCenterLst = MenuItemList.FindAll(m => m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Message || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Contacts || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.CallHistory || m.ItemCategory == AndroidTransfer.Utilities.MenuItemCategory.Calendar);
                if (infoCenterLst != null && infoCenterLst.Count > 0)
                {
                    foreach (var item in infoCenterLst)
                    {
                        DetailManagerBase menuDetailVM = null;
                        AndroidTransfer.Utilities.MenuItemCategory pageCategory = item.ItemCategory;
                        switch (pageCategory)
                        {
                            case AndroidTransfer.Utilities.MenuItemCategory.Message:
                                {
                                    // Copying IsOfficial onto Message and CallHistory items makes
                                    // SwitchViewControl show a tip window instead of opening those
                                    // pages.
                                    item.IsOfficialShow = IsOfficial;
                                    menuDetailVM = new ARMessageViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Contacts:
                                {
                                    menuDetailVM = new ARContactViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.CallHistory:
                                {
                                    item.IsOfficialShow = IsOfficial;
                                    menuDetailVM = new ARCallLogsViewModel(item);
                                }
                                break;
                            case AndroidTransfer.Utilities.MenuItemCategory.Calendar:
                                {
                                    menuDetailVM = new ARCalendarViewModel(item);
                                }
                                break;
                        }
                        if (menuDetailVM != null)
                        {
                            menuDetailVM.OpenTransferViewEvent += new DetailManagerBase.OpenTransferViewHandler(OnOpenTransferViewNotice);
                            menuDetailVM.CloseTransferViewEvent += new DetailManagerBase.CloseTransferViewHandler(OnCloseTransferViewNotice);
                            _cachePageModel.SetPageUserViewModel(pageCategory.ToString(), menuDetailVM);
                        }
                    }
                }

                // Runs on the loader thread and blocks it until every menu item has loaded.
                WaitLoadedAndroidData(MenuItemList, serialNumber);
            });
            loadDataThread.Name = "LoadDataThread";
            loadDataThread.Start();
        }

        private void WaitLoadedAndroidData(List<MenuItemModel> MenuItemList, string serialNumber)
        {
            // Polls once a second with no time limit. doneCount counts items from the front until
            // the first unloaded one, so the loop ends only when all items are loaded. With flags
            // true, false, true, doneCount is 1 and the loop sleeps again. The sleep comes before
            // each test, so even a fully loaded list waits one second.
            int menuCount = MenuItemList.Count;
            int doneCount = 0;
            do
            {
                doneCount = 0;
                foreach (var item in MenuItemList)
                {
                    if (item.IsLoadComplete == false)
                    {
                        break;
                    }
                    doneCount++;
                }
                Thread.Sleep(1000);
            } while (doneCount != menuCount);

            // Completion is announced in a fixed order: the instance event, then the notification
            // singleton's device-data event, then a menu language refresh invoked synchronously on
            // the UI dispatcher.
            this.IsInitComplete = true;

            long totalLoadDataCount = 0;
            CachePageModel cachePageModel = FindCachePage(serialNumber);
            if (cachePageModel != null && cachePageModel.PageViewModelDict != null)
            {
                foreach (var pageItem in cachePageModel.PageViewModelDict)
                {
                    totalLoadDataCount += pageItem.Value.LoadDataCount;
                }
            }
            if (InitDataCompleteEvent != null)
            {
                InitDataCompleteEvent(serialNumber);
            }
            var radioNotification = AndroidTransfer.Utilities.RadioNotification.getInstence();
            radioNotification.OnLoadDeviceDataCompleteEvent(serialNumber);
            if (Application.Current != null)
            {
                //修改菜单语言
                Application.Current.Dispatcher.Invoke(new Action(() => { radioNotification.OnUpdateLanguageNotification(); }));
            }
        }

        public List<DetailManagerBase> GetMenuItemDetailVM(List<MenuItemModel> MenuItemList)
        {
            // Every item is looked up in the page of the first item's serial number. An empty list
            // makes First throw, and categories without a page view model are skipped.
            if (MenuItemList == null)
            {
                return null;
            }
            MenuItemModel menuItemModel = MenuItemList.First();
            CachePageModel cachePageModel = FindCachePage(menuItemModel.SerialNo);
            if (cachePageModel == null)
            {
                return null;
            }
            List<DetailManagerBase> lstMenuDetailVM = new List<DetailManagerBase>();
            foreach (var item in MenuItemList)
            {
                AndroidTransfer.Utilities.MenuItemCategory pageCategory = item.ItemCategory;
                DetailManagerBase menuDetailVM = cachePageModel.GetPageViewModel(pageCategory.ToString());
                if (menuDetailVM != null)
                {
                    lstMenuDetailVM.Add(menuDetailVM);
                }
            }
            return lstMenuDetailVM;
        }

        public DetailManagerBase GetSingleMenuItemDetailVM(MenuItemModel menuItemModel)
        {
            // Uses the current device's serial rather than the menu item's SerialNo; only the
            // item's category is read.
            if (_arDeviceVM.currDevice == null)
            {
                return null;
            }
            CachePageModel cachePageModel = FindCachePage(_arDeviceVM.currDevice.SerialNumber);
            if (cachePageModel == null)
            {
                return null;
            }
            return cachePageModel.GetPageViewModel(menuItemModel.ItemCategory.ToString());
        }

        public CachePageModel FindCachePage(string serialNo)
        {
            // Works as get-or-create: a miss with a non-empty serial adds a new page, so callers
            // get null only for a null or empty serial.
            var rt = this._cachePageList.Find(c => c.SerialNo == serialNo);
            if (rt == null && !string.IsNullOrEmpty(serialNo))
            {
                rt = new CachePageModel();
                rt.SerialNo = serialNo;
                if (this._cachePageList == null || this._cachePageList.Count == 0)
                {
                    rt.PageNum = 0;
                }
                else
                {
                    rt.PageNum += 1;
                }
                this._cachePageList.Add(rt);
            }
            return rt;
        }

        public void RemoveCachePage(string serialNo)
        {
            if (string.IsNullOrEmpty(serialNo))
            { return; }

            // The page stays in _cachePageList after CleanCachePageDict, so a later FindCachePage
            // for this serial returns the same object. Setting rt to null only clears the local
            // variable.
            var rt = _cachePageList.Find(c => c.SerialNo == serialNo);
            if (rt != null)
            {
                rt.CleanCachePageDict();
                rt = null;
            }
        }

        #endregion

        #region General Method

        private void OnOpenTransferViewNotice(System.Windows.Controls.UserControl userControl)
        {
            // Does nothing for a null control or when the main window has not been cached.
            if (userControl == null)
            {
                return;
            }
            var mainwindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainwindow != null)
            {
                mainwindow.OpenTransferControlView(userControl);
            }
        }

        private void OnCloseTransferViewNotice()
        {
            // Closes with both flags false, whereas closing an export view passes true as the
            // second flag.
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, false);
            }
        }

        /// <summary>
        /// Returns true only when a control was found or built for the category. It returns false
        /// for an item without a serial number, for an IsOfficialShow item (after showing a tip),
        /// or for a category that no control case handles.
        /// </summary>
        public bool SwitchViewControl(MenuItemModel menuItem)
        {
            if (string.IsNullOrEmpty(menuItem.SerialNo))
            {
                return false;
            }
            if (menuItem.IsOfficialShow)
            {
                //Google显示信件和通话记录的提示
                ToolsHelperView.OpenTipsWindow(new OfficiaAppTipWindow());
                return false;
            }
            ProgramCaches programCaches = ProgramCaches.getInstence();
            CurrMenuItem = menuItem;
            if (CurrMenuItem != null)
            {
                // The tracker records the current page and logs the switch before anything is
                // built; a second analytics call below logs the detail-page entry.
                TracingUserAction.getInstence().SwitchCurrentPage = menuItem.ItemCategory.ToString();
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ARDeviceUI, EventAction.Operation, menuItem.ItemCategory.ToString(), false);
                // The current item's property event is subscribed on every switch to this page, so
                // the title's count stays up to date.
                CurrMenuItem.MenuItemModelPropertyChangeEvent += new MenuItemModel.MenuItemModelPropertyChangeHanle(CurrMenuItem_PropertyChanged);
            }
            CreateCategoryText(menuItem);
            System.Windows.Controls.UserControl currDetailView = null;

            #region Create&Find Detail View

            CachePageModel cachePageModel = FindCachePage(menuItem.SerialNo);
            if (cachePageModel == null)
            {
                cachePageModel = new CachePageModel();
                cachePageModel.SerialNo = menuItem.SerialNo;
                if (this._cachePageList == null || this._cachePageList.Count == 0)
                {
                    cachePageModel.PageNum = 0;
                }
                else
                {
                    cachePageModel.PageNum += 1;
                }
                this._cachePageList.Add(cachePageModel);
            }
            MenuItemCategory pageCategory = menuItem.ItemCategory;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ARDeviceUI, EventAction.Operation, DetailOp.ToDetailUI, CurrMenuItem.ItemCategory.ToString());

            string ResourceName = LanguageResManager.GetResourceValue(menuItem.ResourceName);
            // The control and the view model both come from the page cache under the category's
            // enum name. InitialDevice stored the view model; the control is stored further down
            // after its first creation.
            currDetailView = cachePageModel.GetPageControl(pageCategory.ToString());
            var detailVM = cachePageModel.GetPageViewModel(pageCategory.ToString());
            // First visit: build the control bound to the cached view model, make sure the toolbar
            // cache holds this category's buttons, and show the default layout.
            if (currDetailView == null)
            {
                switch (pageCategory)
                {
                    case AndroidTransfer.Utilities.MenuItemCategory.Music:
                        {
                            currDetailView = new ARMusicControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Movies:
                        {
                            currDetailView = new ARVideoControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.RingTones:
                        {
                            currDetailView = new ARRingtoneControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.iBooks:
                        {
                            currDetailView = new ARBookControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.PhotoLibrary:
                        {
                            currDetailView = new ARPhotoAlbumControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Message:
                        {
                            currDetailView = new ARMessageControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Contacts:
                        {
                            currDetailView = new ARContactControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.CallHistory:
                        {
                            currDetailView = new ARCallLogsControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Calendar:
                        {
                            currDetailView = new ARCalendarControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Compressed:
                        {
                            currDetailView = new ARCompressControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Document:
                        {
                            currDetailView = new ARBookControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.AndroidStorage:
                        {
                            currDetailView = new ARFileSystemControl { DataContext = detailVM };
                        }
                        break;
                    case AndroidTransfer.Utilities.MenuItemCategory.Apps:
                        {
                            currDetailView = new ARAppControl { DataContext = detailVM };
                        }
                        break;
                    case MenuItemCategory.Apk:
                        {
                            currDetailView = new ARApkControl { DataContext = detailVM };
                        }
                        break;
                }

                CreateToolButtons(menuItem);
                CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
            }
            else
            {
                // Revisit: restore the switch buttons, take back the toolbar collection saved on
                // the page view model, and rebuild the layout it last used. A page left with two
                // files selected returns in the Files layout.
                CreateSwitchButon(menuItem);
                ToolButtonCollection = detailVM.ToolButtonCollection;
                CreateToolBtnVarDifFile(detailVM.CurToolBtnEnum);
            }

            // These categories show the global search control. AndroidStorage is not listed, so
            // opening it leaves the search visibility as it was.
            switch (pageCategory)
            {
                case MenuItemCategory.Apps:
                case MenuItemCategory.CallHistory:
                case MenuItemCategory.Message:
                case MenuItemCategory.Contacts:
                case MenuItemCategory.Calendar:
                case MenuItemCategory.Music:
                case MenuItemCategory.RingTones:
                case MenuItemCategory.Movies:
                case MenuItemCategory.PhotoLibrary:
                case MenuItemCategory.iBooks:
                case MenuItemCategory.Compressed:
                case MenuItemCategory.Document:
                case MenuItemCategory.Apk:
                    {
                        SetSearchControlVisibility(true);
                    }
                    break;
            }

            #endregion

            if (currDetailView != null)
            {
                var homeMainVM = programCaches.MainWindowVM;
                if (homeMainVM != null)
                {
                    // Sets a bottom border of 1 while a detail page is shown;
                    // BackARDeviceCommandMethod sets it back to 0.
                    homeMainVM.TopBorderThickness = new Thickness(0, 0, 0, 1);
                }
                // Caching the control before assigning CurrDetailView means the next visit to this
                // category takes the revisit path.
                cachePageModel.SetPageUserControl(pageCategory.ToString(), currDetailView);
                ARDetailView?.AnimationSwitchDetailPage();
                CurrDetailView = currDetailView;
                if (detailVM != null)
                {
                    // Restores the search text last used on this page into the shared search
                    // control.
                    SetSearchControlSearchData(detailVM.lastSearchData);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 切换到图片视图视图
        /// </summary>
        private void OnSwitchToImageView()
        {
            // Forwards to whichever control type is current; other page types ignore the switch.
            // On ARFileSystemControl the image view is reached through SwitchToGridView.
            if (this.CurrDetailView is ARPhotoAlbumControl)
            {
                (this.CurrDetailView as ARPhotoAlbumControl).OnSwitchToImageView();
            }
            else if (this.CurrDetailView is ARVideoControl)
            {
                (this.CurrDetailView as ARVideoControl).OnSwitchToImageView();
            }
            else if (this.CurrDetailView is ARMusicControl)
            {
                (this.CurrDetailView as ARMusicControl).OnSwitchToImageView();
            }
            else if (this.CurrDetailView is ARFileSystemControl)
            {
                (this.CurrDetailView as ARFileSystemControl).SwitchToGridView();
            }
            else if (this.CurrDetailView is ARBookControl)
            {
                (this.CurrDetailView as ARBookControl).OnSwitchToImageView();
            }
        }

        /// <summary>
        /// 切换到列表视图
        /// </summary>
        private void OnSwitchToListView()
        {
            // Uses the same type dispatch as OnSwitchToImageView, but calls each control's
            // list-view method.
            if (this.CurrDetailView is ARPhotoAlbumControl)
            {
                (this.CurrDetailView as ARPhotoAlbumControl).OnSwitchToListView();
            }
            else if (this.CurrDetailView is ARVideoControl)
            {
                (this.CurrDetailView as ARVideoControl).OnSwitchToListView();
            }
            else if (this.CurrDetailView is ARMusicControl)
            {
                (this.CurrDetailView as ARMusicControl).OnSwitchToListView();
            }
            else if (this.CurrDetailView is ARFileSystemControl)
            {
                (this.CurrDetailView as ARFileSystemControl).SwitchToListView();
            }
            else if (this.CurrDetailView is ARBookControl)
            {
                (this.CurrDetailView as ARBookControl).OnSwitchToListView();
            }
        }

        /// <summary>
        /// 返回到Android设备页面
        /// </summary>
        public void BackARDeviceCommandMethod()
        {
            // Needs both the device view model and its MoveToiOSVM; without them the back command
            // does nothing.
            if (_arDeviceVM != null && _arDeviceVM.MoveToiOSVM != null)
            {
                var homeVM = ProgramCaches.getInstence().MainWindowVM;
                if (homeVM != null)
                {
                    homeVM.TopBorderThickness = new Thickness(0, 0, 0, 0);
                }
                _arDeviceVM.MoveToiOSVM.OnBackCommand();
                SetSearchControlVisibility(false);
            }
        }

        #region Toolbar Command

        public void OnRefreshCommand()
        {
            var programCaches = ProgramCaches.getInstence();
            var moveToIosVm = programCaches.MoveToiOSVM;
            if (moveToIosVm == null || CurrMenuItem == null)
            {
                return;
            }
            // The action runs only when CheckDeviceStatus reports through its callback that the
            // device at IPAddressPort is reachable; when isReachable is false nothing happens here. The
            // other toolbar commands follow the same pattern.
            moveToIosVm.CheckDeviceStatus(CurrMenuItem.IPAddressPort, (o, isReachable) =>
             {
                 if (isReachable)
                 { OperateCommonICommand(ToolButtonType.Refresh); }
             });
        }

        public void OnToPCCommand()
        {
            var programCaches = ProgramCaches.getInstence();
            var moveToIosVm = programCaches.MoveToiOSVM;
            if (moveToIosVm == null || CurrMenuItem == null)
            {
                return;
            }
            moveToIosVm.CheckDeviceStatus(CurrMenuItem.IPAddressPort, (o, isReachable) =>
             {
                 if (isReachable)
                 {
                     OperateMethod(ToolButtonType.ToPC);
                 }
             });
        }

        public void OnDeleteCommand()
        {

            var programCaches = ProgramCaches.getInstence();
            var moveToIosVm = programCaches.MoveToiOSVM;
            if (moveToIosVm == null || CurrMenuItem == null)
            {
                return;
            }
            moveToIosVm.CheckDeviceStatus(CurrMenuItem.IPAddressPort, (o, isReachable) =>
             {
                 if (isReachable)
                 { OperateCommonICommand(ToolButtonType.Delete); }
             });

        }

        public void OnAddCommand()
        {
            var programCaches = ProgramCaches.getInstence();
            var moveToIosVm = programCaches.MoveToiOSVM;
            if (moveToIosVm == null || CurrMenuItem == null)
            {
                return;
            }
            moveToIosVm.CheckDeviceStatus(CurrMenuItem.IPAddressPort, (o, isReachable) =>
            {
                if (isReachable)
                {
                    OperateMethod(ToolButtonType.Add);
                }
            });
        }

        public void OnImportDataCommand()
        {
            MoveToiOSViewModel moveiOSVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (moveiOSVM == null || CurrMenuItem == null)
            {
                return;
            }
            moveiOSVM.CheckDeviceStatus(CurrMenuItem.IPAddressPort, new Action<object, bool>((o, isReachable) =>
            {
                if (isReachable == true)
                {
                    OperateMethod(ToolButtonType.Import);
                }
            }));
        }

        #endregion

        #region Operate Add/ToPC

        /// <summary>
        /// Re-entry flags for three command paths: isOperating for refresh and delete, isAdding for
        /// add, import and To PC, and isTodevice for device transfer. Each entry point clears the
        /// other two flags before it checks its own.
        /// </summary>
        private bool isOperating = false;
        private bool isAdding = false;
        private bool isTodevice = false;
        /// <summary>
        /// Target device chosen in the to-device flow. ContinueToDeviceMethod and the SMS helper
        /// read it later, and it is cleared when the transfer view closes.
        /// </summary>
        private ARDeviceInfo targetTransferDevice = null;

        private void OperateMethod(ToolButtonType operation)
        {
            isOperating = false;
            isTodevice = false;
            DetailManagerBase menuDetailVM = null;
            if (CurrDetailView == null)
            {
                return;
            }
            // isAdding blocks a second add, import or To PC until OperateMethodCallBack clears it.
            // Every path that finds a device view model calls OperateMethodCallBack whatever the
            // connection type. When the DataContext is not a DetailManagerBase, no callback runs.
            if (isAdding == false)
            {
                isAdding = true;
                ProgramCaches programCaches = ProgramCaches.getInstence();
                if (CurrDetailView.DataContext is DetailManagerBase)
                {
                    menuDetailVM = CurrDetailView.DataContext as DetailManagerBase;
                    if (programCaches.MainWindowVM.MenuTabControlVM != null)
                    {
                        var deviceVM = programCaches.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(menuDetailVM.menuItemModel.SerialNo);
                        if (deviceVM != null)
                        {
                            if (deviceVM.ConnectType != DeviceConnectEnum.DCT_SerialPort)
                            {
                                OperateMethodCallBack(operation);
                                return;
                            }
                            else
                            {
                                OperateMethodCallBack(operation);
                                return;
                            }
                        }
                        else
                        {
                            OperateMethodCallBack(operation);
                        }
                    }
                }
            }
        }

        private void AsyncCallback(IAsyncResult ar)
        {
            isAdding = false;
            if (ar.AsyncState != null)
            {
                // The async state carries the button type as text, and Enum.Parse turns it back;
                // text that is not a ToolButtonType name makes Enum.Parse throw.
                ToolButtonType currentBtnType = (ToolButtonType)Enum.Parse(typeof(ToolButtonType), ar.AsyncState.ToString());
                OperateMethodCallBack(currentBtnType);
            }
        }

        private void OperateMethodCallBack(ToolButtonType currentBtnType)
        {
            isAdding = false;
            DetailManagerBase managerVM = null;
            if (Application.Current == null)
            {
                return;
            }
            else
            {
                // The work runs synchronously on the UI dispatcher. Add and Import wait for the
                // device permission check before calling the page view model; To PC goes straight
                // to the export view without that check.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (CurrDetailView.DataContext is DetailManagerBase)
                    {
                        managerVM = CurrDetailView.DataContext as DetailManagerBase;
                    }
                    if (managerVM != null)
                    {
                        var devieinfo = ProgramCaches.getInstence().MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(managerVM.menuItemModel.SerialNo);
                        switch (currentBtnType)
                        {
                            case ToolButtonType.Add:
                                ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(devieinfo, new Action<object, bool>((devicInfo, result) =>
                                 {
                                     if (result)
                                     {
                                         managerVM.AddData();
                                     }
                                 }));
                                break;
                            case ToolButtonType.Import:
                                ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(devieinfo, new Action<object, bool>((devicInfo, result) =>
                                 {
                                     if (result)
                                     {
                                         managerVM.ImportToDevice();
                                     }
                                 }));
                                break;
                            case ToolButtonType.ToPC:
                                ExportAndroidData(CommandType.AddToPC);
                                break;
                        }
                    }
                }));
            }
        }

        private void OnSettingCommand()
        {

        }

        public void OnToiTunesCommand()
        {
            if (CurrDetailView == null)
            {
                return;
            }
            if (CurrDetailView.DataContext is DetailManagerBase)
            {
                // Stops with an alert when iTunes is not installed. Otherwise at least one
                // selected item is needed before the export view opens with AddToiTunes.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsInstallITunes == false)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Android to iTunes from details view,need install iTunes.");
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("AndroidToiTunes_CanNotFindiTunesTips"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("OnToiTunesCommand method,andoid {0} detail view click event", CurrMenuItem.MenuItemName));
                }
                DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
                if (detailManagerBase.GetSelectCount() > 0)
                {
                    SetSearchControlVisibility(false);
                    AndroidExportViewModel exportVM = new AndroidExportViewModel(detailManagerBase);
                    exportVM.commandOperation = CommandType.AddToiTunes;
                    exportVM.CloseExportViewEvent += new AndroidExportViewModel.CloseExportViewHandler(exportVM_CloseExportViewEvent);
                    AndroidTransferExportControl exportControl = new AndroidTransferExportControl(detailManagerBase.menuItemModel);
                    exportControl.DataContext = exportVM;
                    var window = ProgramCaches.getInstence().MainWindowObject;
                    if (window != null)
                    {
                        window.OpenTransferControlView(exportControl);
                    }
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
        }

        /// <summary>
        /// 传输到其他设备
        /// </summary>
        private void OnToDeviceCommand(ToolButtonModel toDeviceBtnModel)
        {
            isOperating = false;
            isAdding = false;
            if (CurrDetailView == null)
            {
                return;
            }
            // isTodevice stays true only on the single-target path, until that flow finishes or
            // fails. With several candidate devices a popup lets the user pick one; with exactly
            // one it is chosen directly; with none, or with nothing selected, an alert is shown.
            if (isTodevice == false)
            {
                if (CurrDetailView.DataContext is DetailManagerBase)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("OnToDeviceCommand method,andoid {0} detail view click event", CurrMenuItem.MenuItemName));
                    DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
                    if (detailManagerBase.GetSelectCount() > 0)
                    {
                        var deviceCollection = CreateToDeviceSelectionMenu();
                        if (deviceCollection.Count() > 1)
                        {
                            if (ARDetailView != null)
                            {
                                // Removing the callback before adding it keeps one subscription
                                // across repeated clicks. The popup is anchored to the To Device
                                // button's control.
                                ARDetailView.PopupToDeviceMenu.CustomPopupPlacementCallback -= new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(this.CustomPopupCallBack);
                                ARDetailView.PopupToDeviceMenu.PlacementTarget = (UIElement)toDeviceBtnModel.ToolBtnControlObj;
                                ARDetailView.PopupToDeviceMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                                ARDetailView.PopupToDeviceMenu.CustomPopupPlacementCallback += new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(
                                    this.CustomPopupCallBack);
                                ARDetailView.PopupToDeviceMenu.IsOpen = true;
                            }

                            isTodevice = false;
                        }
                        else if (deviceCollection.Count() == 1)
                        {
                            isTodevice = true;
                            this.OnMenuTabSelectionDeviceChangedEvent(deviceCollection.First());
                        }
                        else
                        {
                            isTodevice = false;
                            ToolsHelper.SysLog.LogMessager.WriteInfo("there is no device 1");
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                    }
                    else
                    {
                        isTodevice = false;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("there is no device 2");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                }
            }
        }

        private CustomPopupPlacement[] CustomPopupCallBack(Size popupSize, Size targetSize, Point offset)
        {
            // Returns one placement at the target's left edge, one unit above its bottom, so the
            // popup overlaps the button's bottom border. A 32-high button places the popup at (0,
            // 31) relative to the button.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new System.Windows.Point(0, targetSize.Height - 1), System.Windows.Controls.Primitives.PopupPrimaryAxis.None);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[]
            {
                placement1
            };
            return ttplaces;
        }

        private IEnumerable<DeviceDataViewModel> CreateToDeviceSelectionMenu()
        {
            var homeMainVM = ProgramCaches.getInstence().MainWindowVM;
            if (homeMainVM == null)
            {
                return null;
            }
            if (homeMainVM.MenuTabControlVM == null)
            {
                return null;
            }
            List<DeviceDataViewModel> retCollection = new List<DeviceDataViewModel>();
            // Candidates are Android device tabs that are not the selected device. Each is
            // unmarked and added to this view model's tab list, which is cleared first.
            var tmpDeviceCollection = homeMainVM.MenuTabControlVM.DeviceCollection.Where(c => c.MenuTypeEnum == (MenuTabEnum.AndroidDevice) && c.SelectDevice == false);
            if (tmpDeviceCollection == null)
            {
                return null;
            }
            if (tmpDeviceCollection.Count() > 0)
            {
                if (this.MenuTabControlVM == null)
                {
                    this.MenuTabControlVM = new MenuTabControlViewModel(false);
                }
                // The handler is added on every call and removed in
                // OnMenuTabSelectionDeviceChangedEvent once a device is picked.
                this.MenuTabControlVM.SelectionDeviceChangedEvent += new MenuTabControlViewModel.SelectionDeviceChangedHander(this.OnMenuTabSelectionDeviceChangedEvent);
                this.MenuTabControlVM.CleanMenuTabContent();
                foreach (var deviceItem in tmpDeviceCollection)
                {
                    deviceItem.IsSelected = false;
                    this.MenuTabControlVM.AddDetailDeviceToMenuContent(deviceItem);
                    retCollection.Add(deviceItem);
                }
            }
            return retCollection;
        }

        public void OnMenuTabSelectionDeviceChangedEvent(DeviceDataViewModel deviceDataVm)
        {
            if (MenuTabControlVM != null)
            {
                this.MenuTabControlVM.SelectionDeviceChangedEvent -= new MenuTabControlViewModel.SelectionDeviceChangedHander(this.OnMenuTabSelectionDeviceChangedEvent);
            }
            if (ARDetailView != null)
            {
                ARDetailView.PopupToDeviceMenu.IsOpen = false;
            }
            ARDeviceInfo selectIpod = deviceDataVm._arDevice;
            if (CurrDetailView == null || selectIpod == null)
            {
                isTodevice = false;
                return;
            }
            targetTransferDevice = selectIpod;
            // Targets on the Google app store, and pad targets, cannot receive Message or
            // CallHistory. A Google target shows the app tip window, a pad shows an unsupported
            // message. The store name is compared after lowercasing, and a missing value counts as
            // not Google.
            var isGoogle = targetTransferDevice.DeviceBaseData?.appStore?.ToLower() == "google";//google 商店
            var isPad = ARDeviceManager.getInstence().IsPadDevice(targetTransferDevice.subPlatform);//pad
            if (isGoogle || isPad)
            {
                if (CurrMenuItem.ItemCategory == MenuItemCategory.Message ||
                    CurrMenuItem.ItemCategory == MenuItemCategory.CallHistory)
                {
                    isTodevice = false;
                    if (isGoogle)
                    {
                        ToolsHelperView.OpenTipsWindow(new OfficiaAppTipWindow());
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("AM_Pad_unSupport_tip"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    return;
                }
            }
            // Once permission is granted, Message transfers first check the SMS default app on a
            // background thread; every other category continues on the UI thread.
            ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(targetTransferDevice, new Action<object, bool>((devicInfo, result) =>
             {
                 if (result)
                 {
                     if (CurrMenuItem.ItemCategory == MenuItemCategory.Message)
                     {
                         new Thread(() =>
                         {
                             SetAndroidSMSDefaultAppManager setSMSApp = new SetAndroidSMSDefaultAppManager(targetTransferDevice);
                             setSMSApp.CheckISSetSMSDefaultAppCompleteEvent += SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent;
                             setSMSApp.CheckIsDefaultAPK();
                             // Cleared on the background thread once CheckIsDefaultAPK returns.
                             this.isTodevice = false;
                         })
                         { IsBackground = true }.Start();
                     }
                     else
                     {
                         if (Application.Current != null)
                         {
                             Application.Current.Dispatcher.Invoke(new Action(() => { this.ContinueToDeviceMethod(); }));
                         }
                     }
                 }
                 else
                 {
                     this.isTodevice = false;
                 }
             }));
        }

        private void SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent(SetAndroidSMSDefaultAppManager setSMSApp)
        {
            // Unsubscribes first so each helper reports only once. The transfer continues only
            // when IsSetSMSApp is true; otherwise the flow ends with no message.
            setSMSApp.CheckISSetSMSDefaultAppCompleteEvent -= new SetAndroidSMSDefaultAppManager.CheckISSetSMSDefaultAppCompleteHandler(this.SetSMSApp_CheckISSetSMSDefaultAppCompleteEvent);
            if (setSMSApp.IsSetSMSApp && Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { this.ContinueToDeviceMethod(); }));
            }
        }

        private void ContinueToDeviceMethod()
        {
            isTodevice = false;
            var homeVM = ProgramCaches.getInstence();
            // The selection is checked again here; with nothing selected, an alert is shown and no
            // transfer view opens.
            var detailVM = CurrDetailView.DataContext as DetailManagerBase;
            if (detailVM != null)
            {
                var deviceVM = homeVM.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(detailVM.menuItemModel.SerialNo);
                if (detailVM.GetSelectCount() == 0)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
                MenuItemModel menuItemModel = detailVM.menuItemModel;
                // The transfer view model gets a map that holds only the current page's category
                // and its view model.
                var menuVMDic = new Dictionary<MenuItemCategory, DetailManagerBase>();
                menuVMDic.Add(menuItemModel.ItemCategory, detailVM);
                SetSearchControlVisibility(false);
                AndroidToAndroidDeviceViewModel toDeviceVM = new AndroidToAndroidDeviceViewModel(targetTransferDevice, menuVMDic, false);
                TransferVM = toDeviceVM;
                // InformationToDeviceCheck adds the target device's matching page view model to
                // toDeviceInfors; a false result drops the transfer.
                bool isCheckAvailSpace = this.InformationToDeviceCheck(menuItemModel, targetTransferDevice, toDeviceVM);
                if (isCheckAvailSpace)
                {
                    toDeviceVM.ClosetoDeviceViewEvent += new AndroidToAndroidDeviceViewModel.ClosetoDeviceViewHandler(this.toDeviceVM_ClosetoDeviceViewEvent);
                    toDeviceVM.ToDeviceCompletedEvent += new AndroidToAndroidDeviceViewModel.ToDeviceCompletedHandler(this.toDeviceVM_ToDeviceCompletedEvent);
                    AndroidTransferExportControl exportControl = new AndroidTransferExportControl(menuItemModel);
                    exportControl.DataContext = toDeviceVM;
                    var window = homeVM.MainWindowObject;
                    if (window != null)
                    {
                        // The back button stays disabled until ToDeviceCompletedEvent fires.
                        this.SetBackBtnEnable(false);
                        window.OpenTransferControlView(exportControl);
                    }
                }
                else
                {
                    toDeviceVM = null;
                }
            }
        }

        private void toDeviceVM_ToDeviceCompletedEvent()
        {
            this.SetBackBtnEnable(true);
        }

        private bool InformationToDeviceCheck(MenuItemModel sourceMenuItem, ARDeviceInfo targetIpod,
            AndroidToAndroidDeviceViewModel toDeviceVM)
        {
            // Returns false only when the main window has no detail view model for the target
            // serial. A target without a page of this category still returns true, just without an
            // entry in toDeviceInfors, and an existing entry for the category is kept as it is.
            bool ret = true;
            ARDetailBaseControlViewModel targetDetailVM = null;
            var mainWindowVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainWindowVM != null)
            {
                targetDetailVM = mainWindowVM.GetAndroidDetailManageViewModel(targetIpod.SerialNumber);
            }
            if (targetDetailVM != null)
            {
                CachePageModel targetCachePageModel = targetDetailVM.FindCachePage(targetIpod.SerialNumber);
                if (targetCachePageModel != null)
                {
                    DetailManagerBase targetDetaiVM = targetCachePageModel.GetPageViewModel(sourceMenuItem.ItemCategory.ToString());
                    if (targetDetaiVM != null && !toDeviceVM.toDeviceInfors.ContainsKey(sourceMenuItem.ItemCategory))
                    {
                        InformationCacheModel informationCacheModel = new InformationCacheModel();
                        informationCacheModel.TargetInformationVM = targetDetaiVM;
                        toDeviceVM.toDeviceInfors.Add(sourceMenuItem.ItemCategory, informationCacheModel);
                    }
                }
            }
            else
            {
                ret = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("there is no device 2");
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            return ret;
        }

        private void toDeviceVM_ClosetoDeviceViewEvent(AndroidToAndroidDeviceViewModel toDeviceVM)
        {
            toDeviceVM.ClosetoDeviceViewEvent -= new AndroidToAndroidDeviceViewModel.ClosetoDeviceViewHandler(this.toDeviceVM_ClosetoDeviceViewEvent);
            var window = ProgramCaches.getInstence().MainWindowObject;
            if (window != null)
            {
                window.CloseTransferControlView(false, false);
            }
            toDeviceVM = null;
            targetTransferDevice = null;
            // When the transfer view closes, files in a Temp folder under the export path are
            // deleted, and search is shown again.
            string tempPath = Path.Combine(RecoverySingle.CreateInstence().ExportPath, "Temp");
            if (!string.IsNullOrEmpty(tempPath) && System.IO.Directory.Exists(tempPath))
            {
                ToolsHelperView.DeleteFolderFiles(tempPath);
            }
            SetSearchControlVisibility(true);
        }

        #region Ipod

        private bool CheckTargetIsPhone(IPod targetIPod)
        {
            bool Value = false;
            // Does a case-insensitive substring test on the device family; a null family gives
            // false. A family that renders as "iPhone" becomes "iphone" and matches.
            string familyString = targetIPod.DeviceInfo.Family == null ? "" : targetIPod.DeviceInfo.Family.ToString();
            if (!string.IsNullOrEmpty(familyString))
            {
                familyString = familyString.ToLower();
                if (familyString.Contains("iphone"))
                {
                    Value = true;
                }
            }
            return Value;
        }

        public int ExcuteVerify(IPod targetPod)
        {
            // Recurses while VerifyRestoreExcute returns -1, which happens after the user chose to
            // continue past a prompt, so every check runs again. It returns 0 when all checks
            // pass, -2 when the user cancels, and -3 for any other code, including a missing
            // iPhone object. Each retry adds a stack frame.
            int ret = this.VerifyRestoreExcute(targetPod);
            if (ret != 0)
            {
                if (ret == -1)
                {
                    return this.ExcuteVerify(targetPod);
                }
                else if (ret == -2)
                {
                    return -2;
                }
                else
                {
                    return -3;
                }
            }
            else
            {
                return 0;
            }
        }

        private int VerifyRestoreExcute(IPod targetPod)
        {
            // Checks run in order: Find My device, screen lock, then backup encryption. Each
            // prompt returns -1 if the user continues and -2 if they cancel. Backup encryption is
            // checked only when the screen is not locked. The result is 0 when no check triggers.
            IPhone iphoneObj = targetPod.iPhoneObject;
            if (iphoneObj != null)
            {
                bool isOpenFindMyIphone = iphoneObj.IsOpenFindMyDevice();
                ToolsHelper.SysLog.LogMessager.WriteInfo("Is Open Find My Device:" + isOpenFindMyIphone);
                if (isOpenFindMyIphone == true)
                {
                    if (this.OpenFindMyIPhoneWindow())
                    {
                        return -1;
                    }
                    else
                    {
                        return -2;
                    }
                }
                bool isEncrypt = iphoneObj.IsCheckInputPass();
                ToolsHelper.SysLog.LogMessager.WriteInfo("Device is Lock screen:" + isEncrypt);
                if (isEncrypt == true)
                {
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Android_unlock_iOS_message"), ButtonType.ContinueCancel, false, "", ImageType.Alert))
                    {
                        return -1;
                    }
                    else
                    {
                        return -2;
                    }
                }
                else
                {
                    bool isBackUpEncryption = iphoneObj.GetDeviceBackUpEncryption();
                    ToolsHelper.SysLog.LogMessager.WriteInfo("BackUp Encryption:" + isBackUpEncryption);
                    //iTunes备用是否加密
                    if (isBackUpEncryption == true)
                    {
                        if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Recovery_View_Tips3"), ButtonType.ContinueCancel, false, "", ImageType.Alert))
                        {
                            return -1;
                        }
                        else
                        {
                            return -2;
                        }
                    }
                }
            }
            else
            {
                return -3;
            }
            return 0;
        }

        private bool OpenFindMyIPhoneWindow()
        {
            bool result = false;
            if (Application.Current == null)
            {
                result = false;
            }
            else
            {
                // Shows the modal dialog synchronously on the UI dispatcher and returns the
                // control's IsContinue; without a running application it returns false.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var tmpProgramCaches = ProgramCaches.getInstence();
                    FindMyIPhoneWindow findPhoneControl = new FindMyIPhoneWindow();
                    AndroidTransfer.View.WindowView.CommonLayeredWindow backUpWindow = new View.WindowView.CommonLayeredWindow(findPhoneControl);
                    if (tmpProgramCaches.MainWindowObject != null)
                    {
                        backUpWindow.Owner = tmpProgramCaches.MainWindowObject;
                    }
                    backUpWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    backUpWindow.ShowDialog();
                    result = findPhoneControl.IsContinue;
                }));
            }
            return result;
        }

        #endregion

        #endregion

        #region Common ICommand

        public void OperateCommonICommand(ToolButtonType toolBtnItem)
        {
            isTodevice = false;
            isAdding = false;
            if (CurrDetailView == null)
            {
                return;
            }
            // isOperating blocks repeat refresh or delete until OperateCommonCallBack clears it.
            // It is also cleared when the DataContext is not a DetailManagerBase.
            if (isOperating == false)
            {
                isOperating = true;
                ProgramCaches programCaches = ProgramCaches.getInstence();
                DetailManagerBase detailManagerBase = null;
                if (CurrDetailView.DataContext is DetailManagerBase)
                {
                    detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
                    if (programCaches.MainWindowVM.MenuTabControlVM != null)
                    {
                        var deviceVM = programCaches.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(detailManagerBase.menuItemModel.SerialNo);
                        if (deviceVM != null)
                        {
                            if (deviceVM.ConnectType != DeviceConnectEnum.DCT_SerialPort)
                            {
                                OperateCommonCallBack(toolBtnItem);
                                return;
                            }
                            else
                            {
                                OperateCommonCallBack(toolBtnItem);
                                return;
                            }
                        }
                        else
                        {
                            OperateCommonCallBack(toolBtnItem);
                        }
                    }
                }
                else
                {
                    isOperating = false;
                }
            }
        }

        /// <summary>
        /// 谷歌统计刷新和删除按钮
        /// </summary>
        private void GoogleTraceRefreshAndDel(DetailOp detailOp)
        {
            // Logs the category's enum name along with the operation; pages without a menu item
            // are not logged.
            DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
            if (detailManagerBase != null && detailManagerBase.menuItemModel != null)
            {
                string currCategory = detailManagerBase.menuItemModel.ItemCategory.ToString();
                if (string.IsNullOrEmpty(currCategory) == false)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ARDeviceUI, EventAction.DetailOperation, detailOp, currCategory);
                }
            }
        }

        private void CommonIAsyncCallback(IAsyncResult ar)
        {
            isOperating = false;
            if (ar.AsyncState != null)
            {
                ToolButtonType currentBtnType = (ToolButtonType)Enum.Parse(typeof(ToolButtonType), ar.AsyncState.ToString());
                OperateCommonCallBack(currentBtnType);
            }
        }

        private void OperateCommonCallBack(ToolButtonType currentBtnType)
        {
            isOperating = false;
            if (Application.Current == null)
            {
                return;
            }
            else
            {
                // Runs on the UI dispatcher, and only page view models that implement
                // IRefreshAndDel act. Each action is logged to analytics and then waits for the
                // permission check. devieinfo stays null when the tab view model is missing.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IRefreshAndDel commonVM = CurrDetailView.DataContext as IRefreshAndDel;
                    if (commonVM != null)
                    {
                        DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
                        ProgramCaches programCaches = ProgramCaches.getInstence();
                        ARDeviceInfo devieinfo = null;
                        if (programCaches.MainWindowVM.MenuTabControlVM != null)
                        {
                            devieinfo = programCaches.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(detailManagerBase.menuItemModel.SerialNo);
                        }
                        switch (currentBtnType)
                        {
                            case ToolButtonType.Refresh:
                                {
                                    GoogleTraceRefreshAndDel(DetailOp.Refresh);
                                    ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(devieinfo, new Action<object, bool>((devicInfo, result) =>
                                     {
                                         if (result)
                                         {
                                             commonVM.Refresh();
                                         }
                                     }));
                                }
                                break;
                            case ToolButtonType.Delete:
                                {
                                    GoogleTraceRefreshAndDel(DetailOp.Delete);
                                    ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(devieinfo, new Action<object, bool>((devicInfo, result) =>
                                     {
                                         if (result)
                                         {
                                             commonVM.Delete();
                                         }
                                     }));
                                }
                                break;
                        }
                    }
                }));
            }
        }

        public void OperateFileSystemCommand(ToolButtonModel toolBtnItem)
        {
            if (CurrDetailView == null)
            {
                return;
            }
            // Only page view models that implement IRenameAndCreate respond, and the button's type
            // picks CreateDir or RenameFile. Unlike refresh or delete, this path has no
            // reachability or permission check.
            IRenameAndCreate commonVM = CurrDetailView.DataContext as IRenameAndCreate;
            if (commonVM != null)
            {
                switch (toolBtnItem.ToolBtnType)
                {
                    case ToolButtonType.Create:
                        {
                            commonVM.CreateDir();
                        }
                        break;
                    case ToolButtonType.Rename:
                        {
                            commonVM.RenameFile();
                        }
                        break;
                }
            }
        }

        public void InstallOrUnInstallCommand(ToolButtonType tooButtonType)
        {
            if (CurrDetailView == null)
            {
                return;
            }
            DetailManagerBase detailMangerVM = null;
            if (CurrDetailView.DataContext is DetailManagerBase)
            {
                detailMangerVM = CurrDetailView.DataContext as DetailManagerBase;
            }
            // Only page view models that implement IInstallAndUninstall act. Both calls pass null
            // and run without the reachability check used by refresh and delete.
            IInstallAndUninstall commonVM = CurrDetailView.DataContext as IInstallAndUninstall;
            if (commonVM != null)
            {
                switch (tooButtonType)
                {
                    case ToolButtonType.Install:
                        {
                            commonVM.InstallApp<object>(null);
                        }
                        break;
                    case ToolButtonType.UnInstall:
                        {
                            commonVM.UnInstallApp<object>(null);
                        }
                        break;
                }
            }
        }

        private void HideImageCommand(ToolButtonType tooButtonType)
        {
            ARPhotosViewModel photoVM = null;
            // Acts only on the photo page: Hide calls HideShow(false) and any other type calls
            // HideShow(true), each logged under "Photo Library".
            if (CurrDetailView.DataContext is ARPhotosViewModel)
            {
                photoVM = CurrDetailView.DataContext as ARPhotosViewModel;
                if (tooButtonType == ToolButtonType.Hide)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ARDeviceUI, EventAction.DetailOperation, DetailOp.Hide, "Photo Library");
                    photoVM.HideShow(false);
                }
                else
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ARDeviceUI, EventAction.DetailOperation, DetailOp.Show, "Photo Library");
                    photoVM.HideShow(true);
                }
            }
        }

        #endregion

        #region Export Pc Views

        private void ExportAndroidData(CommandType exportType)
        {
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (CurrDetailView.DataContext is DetailManagerBase)
            {
                DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
                // With items selected, this hides search and opens the export view with the
                // requested command type. With none selected, the alert depends on IsHasData:
                // Visible gets the message naming the page's item kind, anything else gets the
                // generic select-items tip. In both cases the drag-export flag and folder are
                // reset.
                if (detailManagerBase.GetSelectCount() > 0)
                {
                    SetSearchControlVisibility(false);
                    AndroidExportViewModel exportVM = new AndroidExportViewModel(detailManagerBase);
                    exportVM.commandOperation = exportType;
                    exportVM.CloseExportViewEvent += new AndroidExportViewModel.CloseExportViewHandler(exportVM_CloseExportViewEvent);
                    AndroidTransferExportControl exportControl = new AndroidTransferExportControl(detailManagerBase.menuItemModel);
                    exportControl.DataContext = exportVM;
                    if (mainWindow != null)
                    {
                        mainWindow.OpenTransferControlView(exportControl);
                    }
                }
                else
                {
                    if (detailManagerBase.IsHasData == Visibility.Visible)
                    {
                        ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager. GetResourceValue("MSG_COM_transfer"),ToolsHelperView.MatchNoDataItemName(CurrMenuItem.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Export_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    detailManagerBase.IsDragExport = false;
                    detailManagerBase.DragExportFolderPath = "";
                }
            }
        }

        private void exportVM_CloseExportViewEvent(AndroidExportViewModel exportVM)
        {
            // Unsubscribes, resets the drag-export state on the current page, and closes the
            // transfer view with the second flag true.
            exportVM.CloseExportViewEvent -= new AndroidExportViewModel.CloseExportViewHandler(exportVM_CloseExportViewEvent);
            DetailManagerBase detailManagerBase = CurrDetailView.DataContext as DetailManagerBase;
            if (detailManagerBase != null)
            {
                detailManagerBase.IsDragExport = false;
                detailManagerBase.DragExportFolderPath = "";
            }
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, true);
            }
            exportVM = null;
        }

        #endregion

        #region Tool Method

        private void SetSearchControlVisibility(bool isVisibility)
        {
            // The search box lives in the shared program cache rather than in this view model.
            ProgramCaches.getInstence().SetSeachControlVisibility(isVisibility);
        }

        private void SetSearchControlSearchData(string searchData)
        {
            ProgramCaches.getInstence().SetSearchControlText(searchData);
        }

        /// <summary>
        /// 设备的分类、文件名文本
        /// </summary>
        public void CreateCategoryText(MenuItemModel menuItemModel)
        {
            // Releases the shared result data on every call, even for a null item.
            ResultDataManager.getInstence().ReleaseResultData();
            if (menuItemModel == null)
            {
                return;
            }
            // Items under a file-system folder show only their name, with no count.
            if (menuItemModel.ParentItemCategory == MenuItemCategory.FileSystemFolder)
            {
                SelCategoryText = menuItemModel.MenuItemName;
                return;
            }
            var cultureEnum = LanguageResManager.GetCultureDomainName();
            // CountNumber 5 gives MenuItemName + " (5 " + the plural resource text + ")"; counts
            // of 0 and 1 use the singular resource key.
            if (menuItemModel.CountNumber > 1)
            {
                string itemStr = LanguageResManager.GetResourceValue("MSG_Item_id_2");
                SelCategoryText = menuItemModel.MenuItemName + " (" + menuItemModel.CountNumber + " " + itemStr + ")";
            }
            else
            {
                string itemStr = LanguageResManager.GetResourceValue("MSG_Item_id_1");
                SelCategoryText = menuItemModel.MenuItemName + " (" + menuItemModel.CountNumber + " " + itemStr + ")";
            }
        }

        public List<MenuItemModel> GetARDeviceMenuList()
        {
            if (_arDeviceVM == null)
            {
                return null;
            }
            // Returns a new list holding the device's current menu items.
            return _arDeviceVM.MenuItemCollection.ToList();
        }

        private void SetBackBtnEnable(bool Value)
        {
            this.IsBackEnable = Value;
        }

        #region 提交UMS

        public void SubmitUMSRecord()
        {
            // AirBackupView marks "no match", so only a recognised detail control is recorded. The
            // first matching type wins, which is why Document pages, built as ARBookControl in
            // SwitchViewControl, are recorded as Book.
            var ctrlEnum = ControlViewEnum.AirBackupView;
            if (_currdetailView is ARApkControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_APK;
            }
            else if (_currdetailView is ARAppControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_APP;
            }
            else if (_currdetailView is ARBookControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Book;
            }
            else if (_currdetailView is ARCalendarControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Calendar;
            }
            else if (_currdetailView is ARCallLogsControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_CallLog;
            }
            else if (_currdetailView is ARCompressControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Compress;
            }
            else if (_currdetailView is ARContactControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Contact;
            }
            else if (_currdetailView is ARDocumentControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Document;
            }
            else if (_currdetailView is ARMessageControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Message;
            }
            else if (_currdetailView is ARMusicControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Music;
            }
            else if (_currdetailView is ARPhotoAlbumControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_PhotoAlbum;
            }
            else if (_currdetailView is ARPhotosControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Photos;
            }
            else if (_currdetailView is ARRingtoneControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Riongtone;
            }
            else if (_currdetailView is ARVideoControl)
            {
                ctrlEnum = ControlViewEnum.UMS_DetailControl_Video;
            }
            if (ctrlEnum != ControlViewEnum.AirBackupView)
            {
                UMSReportUseRecordManager.GetInstence().Record(ctrlEnum);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
