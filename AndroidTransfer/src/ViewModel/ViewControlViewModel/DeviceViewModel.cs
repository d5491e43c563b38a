/*
 * Builds and holds the menu of one connected device for the device box view. The constructor asks
 * DeviceMenuManager for every menu item and splits them into a first and a second display line.
 * GetFolderItemsList fills a third collection with the children of a chosen folder category.
 * LoadDeviceData hands the items flagged for initial loading to a DetailControlViewModel. The
 * display collections hold the same MenuItemModel objects as AllMenuItemsList, so a rename on a
 * language change or a select-all reaches every line. The end of the detail load comes back
 * through detailManagerVM_InitDataCompleteEvent. That handler updates program-wide caches and
 * re-raises InitDeviceDataCompleteEvent with the same serial number and result.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.MenuDetailControl;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SyncLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    /// <summary>
    /// The device box view model.
    /// </summary>
    public class DeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Capacity of the first line. DistributeMenuItems splits items across two lines only when
        /// there are more plain items than this, and it also uses the value to size the first line.
        /// </summary>
        private int _firstLineCount = 7;
        private double _itemPanelWidth = 900;
        private bool _menuViewChecked;
        /// <summary>
        /// Starts true, so the tool button view is the checked one until something changes it.
        /// </summary>
        private bool _toolButtonViewChecked = true;

        /// <summary>
        /// Gets or sets width of the item panel.
        /// </summary>
        public double ItemPanelWidth
        {
            get { return _itemPanelWidth; }
            set
            {
                _itemPanelWidth = value;
                this.OnPropertyChanged("ItemPanelWidth");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether menu view checked.
        /// </summary>
        public bool MenuViewChecked
        {
            get { return _menuViewChecked; }
            set
            {
                _menuViewChecked = value;
                this.OnPropertyChanged("MenuViewChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tool button view checked.
        /// </summary>
        public bool ToolButtonViewChecked
        {
            get { return _toolButtonViewChecked; }
            set
            {
                _toolButtonViewChecked = value;
                this.OnPropertyChanged("ToolButtonViewChecked");
            }
        }

        /// <summary>
        /// Raised once for each detail load, from detailManagerVM_InitDataCompleteEvent, whether
        /// the load succeeded or failed, with the device serial number.
        /// </summary>
        public event InitDeviceDataCompleteHandler InitDeviceDataCompleteEvent;

        public delegate void InitDeviceDataCompleteHandler(string serialNumber, bool isSuccess);

        /// <summary>
        /// Every menu item created for the device. The first-line, second-line and folder
        /// collections are filled with objects taken from this list.
        /// </summary>
        private List<MenuItemModel> _allMenuItemsList = new List<MenuItemModel>();

        public List<MenuItemModel> AllMenuItemsList
        {
            get { return _allMenuItemsList; }
            set { _allMenuItemsList = value; }
        }

        private ObservableCollection<MenuItemModel> _deviceMenuItemsSecondLineList = new ObservableCollection<MenuItemModel>();

        public ObservableCollection<MenuItemModel> DeviceMenuItemsSecondLineList
        {
            get { return _deviceMenuItemsSecondLineList; }
            set
            {
                _deviceMenuItemsSecondLineList = value;
                this.OnPropertyChanged("DeviceMenuItemList");
            }
        }

        private ObservableCollection<MenuItemModel> _deviceMenuItemsFirstLineList = new ObservableCollection<MenuItemModel>();

        public ObservableCollection<MenuItemModel> DeviceMenuItemsFirstLineList
        {
            get
            {
                return _deviceMenuItemsFirstLineList;
            }
            set
            {
                _deviceMenuItemsFirstLineList = value;
                this.OnPropertyChanged("DeviceMenuFolderList");
            }
        }

        private ObservableCollection<MenuItemModel> _folderMenuItemsList = new ObservableCollection<MenuItemModel>();

        public ObservableCollection<MenuItemModel> FolderMenuItemsList
        {
            get { return _folderMenuItemsList; }
            set
            {
                _folderMenuItemsList = value;
                this.OnPropertyChanged("FolderMenuItemsList");
            }
        }

        private DeviceMenuManager _deviceMenu;

        private IPod _ipod;

        public DetailControlViewModel detailManagerVM;

        /// <summary>
        /// The device is kept for the language handler and GetDeviceIPodObject. The menu is
        /// distributed at once from the passed device, so the lines are ready when construction
        /// returns.
        /// </summary>
        public DeviceViewModel(IPod ipod)
        {
            this._ipod = ipod;
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(radioNotification_UpdateLanguageEvent);
            // Distribute the menu items
            DistributeMenuItems(ipod);
        }

        /// <summary>
        /// Runs on the UI thread through a synchronous Dispatcher.Invoke and renames every item
        /// from its ResourceName. Because the line and folder collections hold these same objects,
        /// they get the new names as well. It does nothing when there is no WPF application, no
        /// device or no items.
        /// </summary>
        private void radioNotification_UpdateLanguageEvent()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this._ipod != null && this.AllMenuItemsList != null && this.AllMenuItemsList.Count > 0)
                {
                    foreach (MenuItemModel model in this.AllMenuItemsList)
                    {
                        model.MenuItemName = LanguageResManager.GetResourceValue(model.ResourceName);
                    }
                }
            });

        }

        /// <summary>
        /// Distribute the menu items list to associate cchar
        /// </summary>
        /// <param name="ipod">The device object</param>
        private void DistributeMenuItems(IPod ipod)
        {
            // A new manager is created for every call, and CreateMenuItems is called with false as
            // its second argument.
            this._deviceMenu = new DeviceMenuManager();

            this.AllMenuItemsList = this._deviceMenu.CreateMenuItems(ipod, false);

            if (this.AllMenuItemsList != null && this.AllMenuItemsList.Count > 0)
            {
                #region Split item from folder
                // All items' type is item except the root folder item
                List<MenuItemModel> itemContents =
                            this.AllMenuItemsList.FindAll(p => p.ItemType == MenuItemType.item);

                if (itemContents == null)
                {
                    return;
                }

                // With more than _firstLineCount plain items, iOS devices fill the first line with
                // folders followed by Other-category items, and other devices split the plain
                // items six and the rest. With seven or fewer, every plain item goes on the first
                // line.
                if (itemContents.Count > this._firstLineCount)// for 1 line items or 2 lines items
                {
                    if (ipod.DeviceInfo.IsIosDevice)
                    {
                        // On iOS, folders take the first slots of the first line, in list order.
                        List<MenuItemModel> folderItemList = new List<MenuItemModel>();
                        folderItemList = this.AllMenuItemsList.FindAll(p => p.ItemType == MenuItemType.folder);
                        if (folderItemList != null && 0 < folderItemList.Count)
                        {
                            foreach (MenuItemModel firstLineItem in folderItemList)
                            {
                                this._deviceMenuItemsFirstLineList.Add(firstLineItem);
                            }
                        }

                        int firstlineItemCount = folderItemList.Count;
                        // Counts the slots left for Other-category items after the folders.
                        // Example: 2 folders leave 7 - 2 = 5. If there are only 4 Other items,
                        // charmItemList holds 6, which is under 7, so the count becomes 6 - 2 = 4
                        // and all four go on the first line.
                        int itemToFistItemCharmCount = _firstLineCount - firstlineItemCount;

                        List<MenuItemModel> charmItemList = this.AllMenuItemsList.FindAll(p => p.ItemType == MenuItemType.folder || p.ParentItemCategory == MenuItemCategory.Other);
                        if (charmItemList != null && 0 < charmItemList.Count)
                        {
                            if (charmItemList.Count < _firstLineCount)
                            {
                                itemToFistItemCharmCount = charmItemList.Count - firstlineItemCount;
                            }
                        }

                        if (this.AllMenuItemsList.Count > 0)
                        {
                            // Walks the items in list order and places only non-folder items of
                            // category Other. These fill the remaining first-line slots, and the
                            // rest go to the second line with a 40 top margin. Items of other
                            // categories appear on neither line. Example: with 2 folders and 8
                            // Other items, the first 5 go on line one and the last 3 on line two.
                            for (int index = 0; index < this.AllMenuItemsList.Count; index++)
                            {
                                if (_allMenuItemsList[index].ItemType != MenuItemType.folder)
                                {
                                    if (AllMenuItemsList[index].ParentItemCategory == MenuItemCategory.Other)
                                    {
                                        MenuItemModel item = AllMenuItemsList[index];
                                        if (itemToFistItemCharmCount > 0)
                                        {
                                            this._deviceMenuItemsFirstLineList.Add(item);
                                            itemToFistItemCharmCount--;
                                        }
                                        else
                                        {
                                            item.ItemThickness = new Thickness(22, 40, 22, 0);
                                            this._deviceMenuItemsSecondLineList.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only list the charm items
                        for (int index = 0; index < itemContents.Count; index++)
                        {
                            // Non-iOS devices put indices 0 to _firstLineCount - 2 on the first
                            // line, so it holds six items with a 20 top margin. The rest go to the
                            // second line with a 40 top margin. Example: with 10 items, indices
                            // 0-5 form line one and indices 6-9 form line two.
                            MenuItemModel item = itemContents[index];
                            if (index < _firstLineCount - 1)   // Distrubute charm items to two lines
                            {
                                item.ItemThickness = new Thickness(34, 20, 34, 0);
                                this._deviceMenuItemsFirstLineList.Add(item);
                            }
                            else
                            {
                                item.ItemThickness = new Thickness(34, 40, 34, 0);
                                this._deviceMenuItemsSecondLineList.Add(item);
                            }
                        }
                    }
                }
                else  // Add the charm item if less enough
                {
                    // With seven or fewer plain items, all of them form the first line in list
                    // order and keep whatever margin they already had. Folder items are not
                    // placed.
                    this._deviceMenuItemsFirstLineList = new ObservableCollection<MenuItemModel>(itemContents);
                }
                #endregion
            }
        }

        /// <summary>
        /// Select all the menu items' status.
        /// </summary>
        public void SelectAllMenuItemsStatus()
        {
            // Only items not yet selected are gathered and set, so items already selected are left
            // as they are.
            List<MenuItemModel> selectMenuItemList = this.AllMenuItemsList.Where(m => m.IsSelected == false).ToList();
            if (selectMenuItemList != null && selectMenuItemList.Count > 0)
            {
                foreach (MenuItemModel model in selectMenuItemList)
                {
                    model.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Get the folder items from the static items list
        /// </summary>
        /// <param name="folderCategory">The category of the folder</param>
        public void GetFolderItemsList(MenuItemCategory folderCategory)
        {
            // The current collection is emptied first, so a category with no children leaves an
            // empty list in the view.
            if (this.FolderMenuItemsList != null)
            {
                this.FolderMenuItemsList.Clear();
            }

            // Take the items belong to this folder
            List<MenuItemModel> folderItems = this._allMenuItemsList.FindAll(p =>
                p.ParentItemCategory == folderCategory);

            // Add folder items to the FolderMenuItemsList
            if (folderItems != null && folderItems.Count > 0)
            {
                string dictPath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath");
                string detailDictPath = LanguageResManager.GetResourceValue("DeviceViewDetailMenuDictPath");
                string transferDictPath = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");

                // When children exist, a new collection replaces the cleared one, and the setter
                // raises the change notification for the new instance.
                this.FolderMenuItemsList = new ObservableCollection<MenuItemModel>();
                foreach (MenuItemModel folderItem in folderItems)
                {
                    // Each image path is the resource folder path joined to the image name by
                    // plain concatenation. An empty name leaves the item's earlier path untouched.
                    if (!string.IsNullOrEmpty(folderItem.ImgName))
                    {
                        folderItem.ImagePath = dictPath + folderItem.ImgName;
                    }

                    if (!string.IsNullOrEmpty(folderItem.DetailImgName))
                    {
                        folderItem.DetailImgPath = detailDictPath + folderItem.DetailImgName;
                    }

                    if (!string.IsNullOrEmpty(folderItem.TransferImgName))
                    {
                        folderItem.TransferImgPath = transferDictPath + folderItem.TransferImgName;
                    }

                    // The display name is reloaded from resources each time the folder is opened,
                    // so it follows the current language.
                    folderItem.MenuItemName = Utilities.LanguageResManager.GetResourceValue(folderItem.ResourceName);

                    folderItem.ItemThickness = new Thickness(22, 16, 22, 0);
                    this.FolderMenuItemsList.Add(folderItem);
                }
            }
        }

        private DetailManagerControl _detailControlBase;
        public DetailManagerControl DetailControlBase
        {
            get { return _detailControlBase; }
            set { _detailControlBase = value; }
        }

        /// <summary>
        /// Initialize the ipod object
        /// </summary>
        public void LoadDeviceData(IPod ipod)
        {
            // Returns without loading when there is no main window model or no WPF application. In
            // those cases no completion event is raised.
            if (ProgramCaches.getInstence().MainWindowVM == null)
            {
                return;
            }
            // Only items flagged InitLoadItem are passed to the detail view model.
            List<MenuItemModel> initLoadItemsContent =
                this.AllMenuItemsList.FindAll(f => f.InitLoadItem == true);
            if (initLoadItemsContent == null)
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            // The detail control is a WPF element, so it is created on the UI thread. Invoke
            // blocks until the work is done, which ensures detailManagerVM is set before the
            // subscription below. The first call creates both the control and the view model, and
            // later calls reuse the control and read the view model back from its DataContext.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    if (this.DetailControlBase == null)
                    {
                        this.detailManagerVM = new DetailControlViewModel();
                        this.DetailControlBase = new DetailManagerControl();
                        this.DetailControlBase.DataContext = this.detailManagerVM;
                    }
                    else
                    {
                        this.detailManagerVM = this.DetailControlBase.DataContext as DetailControlViewModel;
                    }
                });

            // The handler is attached before InitialDevice so that a completion raised during the
            // call is still received. The handler removes itself after it fires, so each load gets
            // one callback.
            this.detailManagerVM.InitDataCompleteEvent += new DetailControlViewModel.InitDataCompleteHandler(detailManagerVM_InitDataCompleteEvent);
            this.detailManagerVM.InitialDevice(initLoadItemsContent, ipod.DeviceInfo.SerialNumber, false);
        }

        private double _useCapacityScale;
        /// <summary>
        /// Gets or sets the use capacity scale.
        /// </summary>
        public double UseCapacityScale
        {
            get { return _useCapacityScale; }
            set
            {
                _useCapacityScale = value;
                this.OnPropertyChanged("UseCapacityScale");
            }
        }

        private long _freeCapacity;
        /// <summary>
        /// Gets or sets the free capacity.
        /// </summary>
        public long FreeCapacity
        {
            get { return _freeCapacity; }
            set
            {
                _freeCapacity = value;
                this.OnPropertyChanged("FreeCapacity");
            }
        }

        public bool ThisDeviceBtnEnabled = false;
        /// <summary>
        /// On success, sets ThisDeviceBtnEnabled and enables the detail of the matching entry in
        /// the menu tab's device collection, found by serial number. It also sets
        /// IsAllToContentDevice true when at least two devices are loaded, and false otherwise.
        /// Whether or not the load succeeded, it detaches itself and forwards the result.
        /// </summary>
        private void detailManagerVM_InitDataCompleteEvent(string serialNumber, bool isSuccess)
        {
            if (isSuccess)
            {
                ThisDeviceBtnEnabled = true;
                ProgramCaches program_caches = ProgramCaches.getInstence();
                if (program_caches.MainWindowVM != null && program_caches.MainWindowVM.MenuTabControlVM != null)
                {
                    MenuTabControlViewModel mt_vm = program_caches.MainWindowVM.MenuTabControlVM;
                    if (mt_vm.DeviceCollection != null && mt_vm.DeviceCollection.Count > 0)
                    {
                        DeviceDataViewModel deviceVM = mt_vm.DeviceCollection.ToList().Find(d => d.DeviceIdentity == serialNumber);
                        if (deviceVM != null)
                        {
                            deviceVM.IsDeviceDetailEnable = true;
                        }
                    }
                }

                if (program_caches.LoadedDeviceList.Count >= 2)
                {
                    program_caches.IsAllToContentDevice = true;
                }
                else
                {
                    program_caches.IsAllToContentDevice = false;
                }
            }
            if (this.detailManagerVM != null)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method, so this undoes the subscription made in LoadDeviceData.
                this.detailManagerVM.InitDataCompleteEvent -= new DetailControlViewModel.InitDataCompleteHandler(detailManagerVM_InitDataCompleteEvent);
            }

            if (this.InitDeviceDataCompleteEvent != null)
            {
                this.InitDeviceDataCompleteEvent(serialNumber, isSuccess);
            }
        }

        /// <summary>
        /// get ipod object of mobliedivice
        /// </summary>
        public IPod GetDeviceIPodObject()
        {
            // Returns the device given to the constructor, or null if none was given.
            if (this._ipod != null)
            {
                return this._ipod;
            }
            return null;
        }
    }
}
