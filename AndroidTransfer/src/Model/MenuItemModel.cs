/*
 * Bindable state for one menu button: texts, image paths, a count, flags for which tool buttons
 * apply, selection, layout margins and load progress. Most setters store the value and raise
 * PropertyChanged through ViewModelBase, while several flags and name properties store without
 * notifying. CountNumber drives the count display. Its setter picks or clears a no-data resource
 * key, then raises MenuItemModelPropertyChangeEvent and PropertyChanged. ItemMenuCount,
 * ItemMenuCountTitle and NoDataBrush compute their values on each read from CountNumber,
 * IsOfficialShow and that key. A language change re-reads the no-data title through a weak
 * subscription made in the constructor.
 */
#region

using System;
using System.Windows;
using System.Windows.Media;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.Backup;

#endregion

namespace AndroidTransfer.Model
{
    /// <summary>
    /// OnPropertyChanged comes from ViewModelBase. Every notifying setter here raises it after
    /// storing the value and never compares with the old value, so assigning the same value still
    /// notifies.
    /// </summary>
    public class MenuItemModel : ViewModelBase
    {
        private bool _canUninstall;

        private string _imageBtnName;
        private string _imagePath;
        private string _detailImgPath;
        private string _transferImgPath;
        private string _menuItemName;

        private ControlViewEnum _menuDetailView;
        private bool _isPhotos;
        private string _resourceName;
        private MenuItemCategory _itemCategory;

        private int _analysisClassType;
        private MenuItemType _itemType;
        private ToolButtonCategory _toolBtnCategory;
        private int _countNumber;

        private long _fileSize;
        private bool _isBtnEnabled;
        private bool _isLoadComplete;

        private bool _initLoadItem;
        private bool _isSwitchBtn;
        private bool _isToiCloudBtn;
        private bool _isCopyDB;

        private bool _isSyncInfo;
        private bool _isToDeviceBtn;
        private bool _isAllToIOSBtn;

        private bool _isToiTunesBtn;
        private bool _isCreateNewObject;
        private bool _isEditObject;
        private bool _isImportData;
        private bool _isAddData;

        private bool _isIOSToAndroid;
        /// <summary>
        /// Starts fully opaque.
        /// </summary>
        private double _menuItemOpacity = 1;
        /// <summary>
        /// Device identifiers start as empty strings rather than null.
        /// </summary>
        private string _serialNo = "";
        private string _ipAddressPort = "";

        private string _imgName = "";
        private string _detailImgName = "";
        private string _transferImgName = "";
        private string _appKey;
        private string _otherAppKey;
        /// <summary>
        /// Stays Other until a parent category is assigned.
        /// </summary>
        private MenuItemCategory _parentItemCategory = MenuItemCategory.Other;

        public MenuItemModel()
        {
            // Subscribes to the shared language event so that a no-data title is re-read in the
            // new language. The singleton holds only a weak reference to this item; the
            // subscription removes itself once the item has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.MenuItemModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Runs on each language change. Only the no-data state leaves a resource key in
        /// itemMennCountTitleKey, so a positive count, whose title is just digits, is left alone.
        /// Assigning the title raises its PropertyChanged so bindings fetch the localized text
        /// again.
        /// </summary>
        private void MenuItemModel_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(itemMennCountTitleKey))
            {
                this.ItemMenuCountTitle = LanguageResManager.GetResourceValue(itemMennCountTitleKey);
            }
        }
        /// <summary>
        /// Signature of the extra change notification. In this class only the CountNumber setter
        /// raises it, with the argument "CountNumber".
        /// </summary>
        public delegate void MenuItemModelPropertyChangeHanle(string changeName);
        /// <summary>
        /// 属性变化
        /// </summary>
        public event MenuItemModelPropertyChangeHanle MenuItemModelPropertyChangeEvent;
        public double MenuItemOpacity
        {
            get { return _menuItemOpacity; }
            set
            {
                _menuItemOpacity = value;
                OnPropertyChanged("MenuItemOpacity");
            }
        }

        /// <summary>
        /// 记录当前设备的唯一标示
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set
            {
                _serialNo = value;
                OnPropertyChanged("SerialNo");
            }
        }
        /// <summary>
        /// 记录当前设备的IP地址
        /// </summary>
        public string IPAddressPort
        {
            // Unlike SerialNo, this setter raises no change notification, so a binding keeps
            // showing the old address until something else refreshes it.
            get { return _ipAddressPort; }
            set
            {
                _ipAddressPort = value;
            }
        }

        public string ImageBtnName
        {
            get { return _imageBtnName; }
            set
            {
                _imageBtnName = value;
                OnPropertyChanged("ImageBtnName");
            }
        }

        /// <summary>
        /// ImgName, DetailImgName and TransferImgName store without notifying; the matching Path
        /// properties do notify.
        /// </summary>
        public string ImgName
        {
            get { return _imgName; }
            set
            {
                _imgName = value;
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        public string DetailImgName
        {
            get { return _detailImgName; }
            set
            {
                _detailImgName = value;
            }
        }

        public string DetailImgPath
        {
            get { return _detailImgPath; }
            set
            {
                _detailImgPath = value;
                OnPropertyChanged("DetailImgPath");
            }
        }

        public string TransferImgName
        {
            get { return _transferImgName; }
            set
            {
                _transferImgName = value;
            }
        }

        public string TransferImgPath
        {
            get { return _transferImgPath; }
            set
            {
                _transferImgPath = value;
                OnPropertyChanged("TransferImgPath");
            }
        }
        public string MenuItemName
        {
            get { return _menuItemName; }
            set
            {
                _menuItemName = value;
                OnPropertyChanged("MenuItemName");
            }
        }


        /// <summary>
        /// MenuDetailView, IsPhotos and ResourceName are plain stored values with no change
        /// notification.
        /// </summary>
        public ControlViewEnum MenuDetailView
        {
            get { return _menuDetailView; }
            set { _menuDetailView = value; }
        }

        public bool IsPhotos
        {
            get { return _isPhotos; }
            set { _isPhotos = value; }
        }
        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        public MenuItemCategory ItemCategory
        {
            get { return _itemCategory; }
            set
            {
                _itemCategory = value;
                OnPropertyChanged("ItemCategory");
            }
        }

        public int AnalysisClassType
        {
            get { return _analysisClassType; }
            set
            {
                _analysisClassType = value;
            }
        }

        /// <summary>
        /// 表示当前的菜单的类型  已连接，插入 还是没数据
        /// </summary>
        public MenuItemType ItemType
        {
            get { return _itemType; }
            set
            {
                _itemType = value;
                OnPropertyChanged("ItemType");
            }
        }

        /// <summary>
        /// iPhone2Android界面的切换按钮区分
        /// </summary>
        public ToolButtonCategory ToolBtnCategory
        {
            get { return _toolBtnCategory; }
            set { _toolBtnCategory = value; }
        }

        public MenuItemCategory ParentItemCategory
        {
            get { return _parentItemCategory; }
            set
            {
                _parentItemCategory = value;
                OnPropertyChanged("ParentItemCategory");
            }
        }

        /// <summary>
        /// Stores the count first, because every count getter below reads CountNumber. A count of
        /// zero or less is the no-data state: the key is set to DM_Connect_Nodata so a language
        /// change can re-read the title, and a positive count clears the key.
        /// MenuItemModelPropertyChangeEvent then fires before PropertyChanged for CountNumber.
        /// Example: 0 gives "--" and the localized no-data title, while 12 gives "12" in both
        /// texts.
        /// </summary>
        public int CountNumber
        {
            get { return _countNumber; }
            set
            {
                _countNumber = value;
                // Negative counts take this branch too, so -3 shows the same as 0.
                if (_countNumber <= 0)
                {
                    ItemMenuCount = "--";
                    itemMennCountTitleKey = "DM_Connect_Nodata";
                    ItemMenuCountTitle = LanguageResManager.GetResourceValue("DM_Connect_Nodata");
                    // The brush chosen here follows IsOfficialShow at the moment of assignment;
                    // the NoDataBrush getter applies the same rule on every read.
                    if (IsOfficialShow)
                    {
                        NoDataBrush = LanguageResManager.GetBrushValue("DM_MenuBtn_Count_Des_Fg");
                    }
                    else
                    {
                        NoDataBrush = LanguageResManager.GetBrushValue("DM_MenuBtn_Count_DesIsEnable_Fg");
                    }
                }
                else
                {
                    ItemMenuCount = _countNumber.ToString();
                    itemMennCountTitleKey = "";
                    ItemMenuCountTitle = _countNumber.ToString();
                    NoDataBrush = LanguageResManager.GetBrushValue("DM_MenuBtn_Count_Des_Fg");
                }
                if (MenuItemModelPropertyChangeEvent != null)
                {
                    MenuItemModelPropertyChangeEvent("CountNumber");
                }
                OnPropertyChanged("CountNumber");
            }
        }
        /// <summary>
        /// Computed on each read. Not official with count 7 gives "7". Official with count 7 finds
        /// the key cleared and gives "--". Count 0 set through CountNumber finds DM_Connect_Nodata
        /// and gives its localized text. An item whose CountNumber was never set has an empty key
        /// and gives "--".
        /// </summary>
        public string ItemMenuCountTitle
        {
            get{
                if (!IsOfficialShow && CountNumber > 0)
                {
                    return CountNumber.ToString();
                }else if (!String.IsNullOrEmpty(itemMennCountTitleKey))
                {
                    return LanguageResManager.GetResourceValue(itemMennCountTitleKey);
                }
                return "--";
            }
            // Assigning raises PropertyChanged, and bindings then receive the getter's computed
            // text rather than the assigned string.
            set
            {
                _itemMenuCountTitle = value;
                OnPropertyChanged("ItemMenuCountTitle");
            }
        }
        /// <summary>
        /// A positive count or an official display uses the normal description brush; otherwise the
        /// DesIsEnable brush marks the no-data state. The getter recomputes on every read, so the
        /// setter matters for its change notification.
        /// </summary>
        public Brush NoDataBrush
        {
            get {
                if (CountNumber > 0 || IsOfficialShow)
                {
                   return LanguageResManager.GetBrushValue("DM_MenuBtn_Count_Des_Fg");
                }
                else
                {
                    return LanguageResManager.GetBrushValue("DM_MenuBtn_Count_DesIsEnable_Fg");
                }; 
            }
            set
            {
                _noDataBrush = value;
                OnPropertyChanged("NoDataBrush");
            }
        }
        /// <summary>
        /// Holds DM_Connect_Nodata after a count of zero or less, and is empty after a positive
        /// count or before any count is set. The language handler and ItemMenuCountTitle both
        /// branch on it.
        /// </summary>
        public string itemMennCountTitleKey = "";
        private string _itemMenuCountTitle = "--";
        /// <summary>
        /// Resolved once per instance, when the object is created.
        /// </summary>
        private System.Windows.Media.Brush _noDataBrush = LanguageResManager.GetBrushValue("DM_MenuBtn_Count_Des_Fg");
        private string _itemMenuCount="--";
        /// <summary>
        /// Digits for a positive count and "--" otherwise, whatever was last assigned.
        /// </summary>
        public string ItemMenuCount
        {
            get
            {
                if (CountNumber>0)
                {
                    return CountNumber.ToString();
                }
                return "--";
            }
            set
            {
                _itemMenuCount = value;
                OnPropertyChanged("ItemMenuCount");
            }
        }


        /// <summary>
        /// 从界面上传递过来的需要计算的文件大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { 
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }


        /// <summary>
        /// The count, iCloud and indicator-triangle visibilities all start Collapsed.
        /// </summary>
        private Visibility _countVisibiliy = Visibility.Collapsed;

        public Visibility CountVisibiliy
        {
            get { return _countVisibiliy; }
            set
            {
                _countVisibiliy = value;
                OnPropertyChanged("CountVisibiliy");
            }
        }

        private Visibility _IcloudVisibiliy = Visibility.Collapsed;

        public Visibility IcloudVisibiliy
        {
            get { return _IcloudVisibiliy; }
            set
            {
                _IcloudVisibiliy = value;
                OnPropertyChanged("IcloudVisibiliy");
            }
        }

        private Visibility _indicatorTriangleVisibility = Visibility.Collapsed;
        public Visibility IndicatorTriangleVisibility
        {
            get { return _indicatorTriangleVisibility; }
            set
            {
                _indicatorTriangleVisibility = value;
                OnPropertyChanged("IndicatorTriangleVisibility");
            }
        }

        /// <summary>
        /// 判断当前的按钮是否可以可用
        /// </summary>
        public bool IsBtnEnabled
        {
            get { return _isBtnEnabled; }
            set
            {
                _isBtnEnabled = value;
                OnPropertyChanged("IsBtnEnabled");
            }
        }

        /// <summary>
        /// 判断下载的时候界面下载是否是刷新的
        /// </summary>
        public bool IsLoadComplete
        {
            get { return _isLoadComplete; }
            set { _isLoadComplete = value; }
        }

        /// <summary>
        /// 判断是否是第一次添加菜单
        /// </summary>
        public bool InitLoadItem
        {
            get { return _initLoadItem; }
            set { _initLoadItem = value; }
        }

        /// <summary>
        /// 判断转移的顶部按钮
        /// </summary>
        public bool IsSwitchBtn
        {
            get { return _isSwitchBtn; }
            set { _isSwitchBtn = value; }
        }

        public bool IsToiCloudBtn
        {
            get { return _isToiCloudBtn; }
            set { _isToiCloudBtn = value; }
        }

        public bool IsCopyDB
        {
            get { return _isCopyDB; }
            set { _isCopyDB = value; }
        }

        public bool IsSyncInfo
        {
            get { return _isSyncInfo; }
            set { _isSyncInfo = value; }
        }

        public bool IsToDeviceBtn
        {
            get { return _isToDeviceBtn; }
            set { _isToDeviceBtn = value; }
        }
        public bool IsAllToIOSBtn
        {
            get { return _isAllToIOSBtn; }
            set { _isAllToIOSBtn = value; }
        }

        public bool IsToiTunesBtn
        {
            get { return _isToiTunesBtn; }
            set { _isToiTunesBtn = value; }
        }

        public bool IsCreateNewObject
        {
            get { return _isCreateNewObject; }
            set { _isCreateNewObject = value; }
        }

        public bool IsEditObject
        {
            get { return _isEditObject; }
            set { _isEditObject = value; }
        }

        public bool IsImportData
        {
            get { return _isImportData; }
            set { _isImportData = value; }
        }

        public bool IsAddData
        {
            get { return _isAddData; }
            set { _isAddData = value; }
        }

        public bool IsIOSToAndroid
        {
            get { return _isIOSToAndroid; }
            set { _isIOSToAndroid = value; }
        }

        public bool CanUninstall
        {
            get
            {
                return _canUninstall;
            }

            set
            {
                _canUninstall = value;
            }
        }

        public string AppKey
        {
            get
            {
                return _appKey;
            }

            set
            {
                _appKey = value;
            }
        }

        public string OtherAppKey
        {
            get
            {
                return _otherAppKey;
            }

            set
            {
                _otherAppKey = value;
            }
        }
        #region  加载进度条的数值

        /// <summary>
        /// Starts at a top offset of -14 until ProgressScale replaces it with 76 times the scale.
        /// </summary>
        private Thickness _loadProgress = new Thickness(0, -14, 0, 0);

        /// <summary>
        /// 记录加载中百分比按钮的坐标
        /// </summary>
        public Thickness LoadProgress
        {
            get { return _loadProgress; }
            set
            {
                _loadProgress = value;
                OnPropertyChanged("LoadProgress");
            }
        }

        private double _progressScale = 0;

        /// <summary>
        /// Maps a progress fraction to a top margin of 76 * scale: 0 gives 0, 0.25 gives 19 and 1
        /// gives 76. Only LoadProgress raises PropertyChanged; ProgressScale itself does not
        /// notify.
        /// </summary>
        public double ProgressScale
        {
            get { return _progressScale; }
            set
            {
                _progressScale = value;
                var top = 76 * _progressScale;
                LoadProgress = new Thickness(0, top, 0, 0);
            }
        }

        /// <summary>
        /// Default margins are 22 left, 20 top, 22 right and 0 bottom.
        /// </summary>
        private Thickness _itemThickness = new Thickness(22, 20, 22, 0);

        public Thickness ItemThickness
        {
            get { return _itemThickness; }
            set
            {
                _itemThickness = value;
                OnPropertyChanged("ItemThickness");
            }
        }
        #endregion





        #region NewIPadBackUp




        /// <summary>
        /// Defaults to true, so an item counts as having data until told otherwise.
        /// </summary>
        private bool _isHasData = true;

        public bool IsHasData
        {
            get
            {
                return _isHasData;
            }

            set
            {
                _isHasData = value;
                this.OnPropertyChanged("IsHasData");
            }
        }

        private bool _isSelected = false; //是否选中
        /// <summary>
        /// Parameterless, so handlers read IsSelected to learn the new state.
        /// </summary>
        public delegate  void SelectionChangedHandle();
        public event SelectionChangedHandle SelectionChangedEvent;
        /// <summary>
        /// Each assignment, even of the current value, fires SelectionChangedEvent first and then
        /// PropertyChanged for IsSelected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (SelectionChangedEvent!=null)
                {
                    SelectionChangedEvent();
                }
                this.OnPropertyChanged("IsSelected");
            }
        }

        private int itunesTypeKey;
        public int iTunesTypeKey
        {
            get { return itunesTypeKey; }
            set { itunesTypeKey = value; }
        }

        private bool isOnlyForShow = false; //是否只是用来显示
        public bool IsOnlyForShow
        {
            get { return isOnlyForShow; }
            set
            {
                isOnlyForShow = value;
                this.OnPropertyChanged("IsOnlyForShow");
            }
        }


        /// <summary>
        /// Backup view model attached to this item; a plain auto-property with no change
        /// notification.
        /// </summary>
        public BackupViewModelBase BackViewModel { get; set; }

        private bool isAndroidItem = false;
        public bool IsAndroidItem
        {
            get
            {
                return isAndroidItem;
            }

            set
            {
                isAndroidItem = value;
                this.OnPropertyChanged("IsAndroidItem");
            }
        }



        private bool isiCloudBackupItem = false;
        public bool IsiCloudBackupItem
        {
            get
            {
                return isiCloudBackupItem;
            }

            set
            {
                isiCloudBackupItem = value;
                this.OnPropertyChanged("IsiCloudBackupItem");
            }
        }


        /// <summary>
        /// Feeds ItemMenuCountTitle, NoDataBrush and the brush choice in the CountNumber setter.
        /// Setting it notifies only IsOfficialShow. The count title and brush bindings refresh when
        /// their own PropertyChanged is next raised, for example by assigning CountNumber.
        /// </summary>
        private bool isOfficialShow = false;

        public bool IsOfficialShow
        {
            get {
                return isOfficialShow;
            }

            set {
                isOfficialShow = value;
                this.OnPropertyChanged("IsOfficialShow");
            }
        }

        #endregion
    }




   
  

}
