/*
 * Bindable item for one entry in a device file tree, holding its title, path, type, size and date
 * as display text, links to its Parent and Children, and download progress and button state.
 * Setters of displayed values raise OnPropertyChanged so bound views refresh, while flags such as
 * IsRoot, IsTopFolder, IsSDCard and ParentPath change without a notice. Size and type text are
 * derived: ItemByteLenth formats ItemSize, and ItemTypeKey looks up ItemType in the language
 * resources. Both are redone when the language changes, through the weak subscription each
 * constructor makes.
 */
using System;
using System.Collections.Generic;

using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;

namespace AndroidTransfer.Model
{
    public class FolderItemViewModel : ViewModelBase
    {
        private string _title = "";
        /// <summary>
        /// 文件名
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        private bool _isRoot = false;

        public bool IsRoot
        {
            get { return _isRoot; }
            set { _isRoot = value; }
        }
        private bool _isSDCard = false;
        /// <summary>
        /// 是SDCard
        /// </summary>
        public bool IsSDCard
        {
            get { return _isSDCard; }
            set { _isSDCard = value; }
        }
        private string _filePath = "";
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; OnPropertyChanged("FilePath"); }
        }

        private string _parentPath = "";

        public string ParentPath
        {
            get { return _parentPath; }
            set { _parentPath = value; }
        }
        private bool _isTopFolder = false;
        /// <summary>
        /// 是不是顶级父目录
        /// </summary>
        public bool IsTopFolder
        {
            get { return _isTopFolder; }
            set { _isTopFolder = value; }
        }
        private bool _isFolder = false;
        /// <summary>
        /// 是不是文件夹
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
            set
            {
                _isFolder = value;
                OnPropertyChanged("IsFolder");
            }
        }

        private string _modifyDate;
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate
        {
            get { return _modifyDate; }
            set { _modifyDate = value; OnPropertyChanged("ModifyDate"); }
        }
        private string _itemType;
        /// <summary>
        /// 文件类型
        /// </summary>
        public string ItemType
        {
            get { return _itemType; }
            set
            {
                _itemType = value;
                OnPropertyChanged("ItemType");
            }
        }
        private string _itemSize;
        /// <summary>
        /// 文件大小
        /// </summary>
        public string ItemSize
        {
            get { return _itemSize; }
            set
            {
                _itemSize = value;
                OnPropertyChanged("ItemSize");
            }
        }
        /// <summary>
        /// Raw size in bytes; setting it also rewrites the ItemSize text.
        /// </summary>
        private long _itemByteLenth = 0;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long ItemByteLenth
        {
            get { return _itemByteLenth; }
            set
            {
                _itemByteLenth = value;
                // Zero or negative sizes show "--". A positive value is formatted by
                // ToolsHelperView.GetFileSizeString, and ItemSize raises its own notice before
                // ItemByteLenth does.
                if (value <= 0)
                {
                    ItemSize = "--";
                }
                else
                {
                    ItemSize = ToolsHelperView.GetFileSizeString(value, 2, true);
                }
                OnPropertyChanged("ItemByteLenth");
            }
        }

        private bool _isJailbreak = false;

        public bool IsJailbreak
        {
            get { return _isJailbreak; }
            set { _isJailbreak = value;
            OnPropertyChanged("IsJailbreak");
            }
        }
        /// <summary>
        /// The setter does not add this item to the parent's Children list and raises no notice, so
        /// the caller links both sides.
        /// </summary>
        private FolderItemViewModel _parent = null;
        /// <summary>
        /// 父节点
        /// </summary>
        public FolderItemViewModel Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;


            }
        }

        private ImageSource _folderItemIcon;
        /// <summary>
        /// 设备文件夹图片
        /// </summary>
        public System.Windows.Media.ImageSource FolderItemIcon
        {
            get { return _folderItemIcon; }
            set
            {
                _folderItemIcon = value; OnPropertyChanged("FolderItemIcon");
            }
        }
        /// <summary>
        /// Starts as an empty list, so HasChildren is false until items are added. Adding to the
        /// list raises no notice; only replacing the list does.
        /// </summary>
        private List<FolderItemViewModel> _children = new List<FolderItemViewModel>();
        /// <summary>
        /// 子项
        /// </summary>
        public List<FolderItemViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        /// <summary>
        /// 检查是否有子节点
        /// </summary>
        public bool HasChildren
        {
            // True only for a non-null list with at least one item. It has no change notice, so a
            // view sees a new value only when it reads the property again.
            get
            {
                if (Children != null && Children.Count>0)
                    return true;
                else
                    return false;
            }
        }



        private bool _isAlreadyAddChild = false;
        /// <summary>
        /// 已经添加过子项
        /// </summary>
        public bool IsAlreadyAddChild
        {
            get { return _isAlreadyAddChild; }
            set { _isAlreadyAddChild = value; OnPropertyChanged("IsAlreadyAddChild"); }
        }

        //字體顏色
        private string _fileForeGround = "#000000";

        /// <summary>
        /// The getter ignores the stored value and always returns the RoutineStrFontColor resource,
        /// so setting it only raises a notice that makes the view read the resource again.
        /// </summary>
        public string FileForeGround
        {
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }
            set { this._fileForeGround = value; OnPropertyChanged("FileForeGround"); }

        }

        private bool _isEnable = true;
        /// <summary>
        /// 设置备份项是否可以使用
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set { this._isEnable = value; OnPropertyChanged("IsEnable"); }
        }


        private ICommand _cancelDownloadCommand;

        /// <summary>
        /// Command the owner supplies to cancel this item's download; replacing it raises no
        /// notice.
        /// </summary>
        public ICommand CancelDownloadCommand
        {
            get { return _cancelDownloadCommand; }
            set { _cancelDownloadCommand = value; }
        }


        /// <summary>
        /// Starts as Hidden, which in WPF keeps the layout space but draws nothing.
        /// </summary>
        private Visibility _downLoadingVisibility = Visibility.Hidden;

        public Visibility DownLoadingVisibility
        {
            get { return _downLoadingVisibility; }
            set { _downLoadingVisibility = value; OnPropertyChanged("DownLoadingVisibility"); }
        }

        private double _downloadProgressPercent = 0.0;

        public double DownloadProgressPercent
        {

            get { return _downloadProgressPercent; }
            set
            {
                _downloadProgressPercent = value;
                OnPropertyChanged("DownloadProgressPercent");

            }
        }

        private string _setTips = "";

        public string SetTips
        {
            // Tooltip text built on each read: empty for folders, otherwise Title, ItemSize and
            // FilePath on separate lines, skipping empty parts. For example, Title "a.txt",
            // ItemSize "2 KB" and FilePath "/sdcard/a.txt" give "a.txt\n2 KB\n/sdcard/a.txt". The
            // result is stored back in _setTips, and only a non-empty Title replaces the stored
            // text.
            get
            {
                if (IsFolder)
                {
                    return "";
                }
                if (!String.IsNullOrEmpty(Title))
                {
                    this._setTips = Title;
                }
                if (!String.IsNullOrEmpty(ItemSize))
                {
                    _setTips = _setTips + "\n" + ItemSize;

                }
                if (!String.IsNullOrEmpty(FilePath))
                {
                    this._setTips = this._setTips + "\n" + FilePath;

                }
                return _setTips;
            }
            set { _setTips = value;
            this.OnPropertyChanged("SetTips");
            }

        }

        /// <summary>
        /// Both constructors subscribe to the language event through a weak reference, so the
        /// notifier does not keep the item alive.
        /// </summary>
        public FolderItemViewModel()
        {
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.FolderItemViewModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Redoes the language-dependent text. ItemSize is rebuilt from the stored byte count with
        /// the same rule as ItemByteLenth, and ItemType is rebuilt from ItemTypeKey when a key is
        /// set.
        /// </summary>
        void FolderItemViewModel_UpdateLanguageEvent()
        {
            if (ItemByteLenth <= 0)
            {
                ItemSize = "--";
            }
            else
            {
                ItemSize = ToolsHelperView.GetFileSizeString(ItemByteLenth, 2, true);
            }
            if (!string.IsNullOrEmpty(ItemTypeKey))
            {
                ItemType = LanguageResManager.GetResourceValue(ItemTypeKey);
            }
        }

        /// <summary>
        /// Keeps the given document in androidDocument and subscribes to language changes the same
        /// way as the parameterless constructor.
        /// </summary>
        public FolderItemViewModel(AdHttpCommLibrary.Model.HttpDocumentModel document)
        {
            androidDocument = document;
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.FolderItemViewModel_UpdateLanguageEvent());
        }

        public AdHttpCommLibrary.Model.HttpDocumentModel androidDocument;

        /// <summary>
        /// Looks up the localized type name; an empty key leaves ItemType unchanged.
        /// </summary>
        private void SetItemType()
        {

            if (!string.IsNullOrEmpty(ItemTypeKey))
            {
                ItemType = LanguageResManager.GetResourceValue(ItemTypeKey);
            }
        }

        private bool _isTransfering = false;

        public bool IsTransfering
        {
            get { return _isTransfering; }
            set { _isTransfering = value; }
        }

        string _extension;

        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        bool _isHasChildFloder = false;

        public bool IsHasChildFloder
        {
            get { return _isHasChildFloder; }
            set { _isHasChildFloder = value; }
        }


        private string _itemTypeKey;

        public string ItemTypeKey
        {
            get { return _itemTypeKey; }
            set
            {
                // Setting the key translates it at once, so ItemType matches the current language
                // without waiting for a language event.
                _itemTypeKey = value;
                SetItemType();
            }
        }

       

        #region 传输按钮、进度条状态

        /// <summary>
        /// It has no initial value, so it starts as Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _cancelButtonVisibility;
        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set { _cancelButtonVisibility = value; this.OnPropertyChanged("CancelButtonVisibility"); }
        }        


        /// <summary>
        /// Null until a caller sets a brush.
        /// </summary>
        private System.Windows.Media.Brush _progressValueBackground = null;
        public System.Windows.Media.Brush ProgressValueBackground
        {
            get { return _progressValueBackground; }
            set { _progressValueBackground = value; this.OnPropertyChanged("ProgressValueBackground"); }

        }
        #endregion

    }
}
