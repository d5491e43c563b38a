/*
 * Backs a view that browses a connected device's file system, in one of four modes picked by the
 * constructor: the regular or jailbreak file system, a general_storage folder, a crash-log tree
 * read through a native handle, or an app's documents. All navigation goes through GetChildren,
 * which sets currentExpandedFolder and CurrentPath and refills DataItems on the UI thread, while
 * two history lists drive back and forward. GetSelectCount stores the selection in _selectItems.
 * Export, delete and rename read that field, so GetSelectCount has to run before them. Import,
 * export and delete work is handed to separate manager objects, and their completion paths end in
 * Refresh, which reloads the current folder.
 */
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.WindowViewModel;
using IPhoneConnector;
using SyncLibrary;
using SyncLibrary.CPod;
using SyncLibrary.Entity;
using SyncLibrary.IPodDevice.FileSystems;
using System;
using AndroidTransfer.Converts.IconConvert;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

public class SystemViewModel : DetailManagerBase, IRefreshAndDel, IRenameAndCreate
{
    /// <summary>
    /// The folder whose contents DataItems shows. It is the import target, the parent for rename
    /// and create, and the entry pushed onto the history lists when navigating away. In crash-log
    /// mode it holds only a FilePath.
    /// </summary>
    private FolderItemViewModel currentExpandedFolder;

    /// <summary>
    /// Either the regular or the jailbreak file system of the device, chosen in the constructor.
    /// Listing, rename and the provider used for _iphone all come from it.
    /// </summary>
    private DeviceFileSystem fileSystem;

    /// <summary>
    /// Connection object taken from fileSystem's provider. Rename uses it for existence checks and
    /// crash-log mode uses it for every read.
    /// </summary>
    private IPhoneConnector.IPhone _iphone;

    /// <summary>
    /// Copied onto every folder model, so child listings stay on the same file system as their
    /// parent.
    /// </summary>
    private bool isjailbreak;

    private string _appKey;

    private string _appName;

    /// <summary>
    /// Root of the general_storage mode, built from the drive letter and created on the device if
    /// it is missing.
    /// </summary>
    private string _userSotragePath;

    /// <summary>
    /// When true, navigation and refresh go through the string-path crash-log overload of
    /// GetChildren instead of FolderItemViewModel listing.
    /// </summary>
    private bool _isCrashLog;

    /// <summary>
    /// Dialog shared by rename and create-folder. SystemOperationComplete closes it once the
    /// operation finishes.
    /// </summary>
    private AddTextWindow addTextWindow;

    /// <summary>
    /// Set by GetSelectCount to a deferred LINQ query over DataItems, so each enumeration re-reads
    /// the current IsSelected flags. GetOperationItems later replaces it with a concrete list.
    /// </summary>
    private IEnumerable<FolderItemViewModel> _selectItems;

    /// <summary>
    /// Snapshot of the full listing, taken on the first search call and cleared when the query is
    /// emptied, so a search filters the snapshot rather than the filtered DataItems.
    /// </summary>
    private List<FolderItemViewModel> CachesFolders;

    private bool _isAppDocFileSystem;

    private AppDocBrowseViewModel _appDocVM;

    private bool _isAppExplore;

    private bool _isDropImport;

    private string[] _dropFilePathes;

    /// <summary>
    /// Plain property with no change notification. When true, the unregistered item cap is skipped
    /// in exports, tool-button toggling is skipped in Refresh, and the progress window is closed
    /// after import.
    /// </summary>
    public bool IsAppDocFileSystem
    {
        get
        {
            return _isAppDocFileSystem;
        }
        set
        {
            _isAppDocFileSystem = value;
        }
    }

    public AppDocBrowseViewModel AppDocVM
    {
        get
        {
            return _appDocVM;
        }
        set
        {
            _appDocVM = value;
        }
    }

    /// <summary>
    /// Path of the top folder that InitRootFolder lists. Some constructors set it from the drive
    /// letter or general_storage; the first constructor leaves it at this initial value.
    /// </summary>
    private string initFilePath = "";

    /// <summary>
    /// Native handle for crash-log reads. A zero handle stops LoadCrashLogFileItems before any item
    /// is read.
    /// </summary>
    private IntPtr _crashLogPtr = IntPtr.Zero;

    /// <summary>
    /// Icon cache shared by all listing paths. File icons are keyed by extension, which
    /// Path.GetExtension returns with its leading dot, so no file key can collide with the "folder"
    /// key.
    /// </summary>
    private Dictionary<string, ImageSource> allFileIcons = new Dictionary<string, ImageSource>();

    /// <summary>
    /// Items shown by the view. The setter raises a change notification, which matters where the
    /// crash-log loader replaces the whole collection instead of clearing it.
    /// </summary>
    private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();

    private bool _isAllowFileDrop = true;

    private Visibility _isGridViewVisiable;

    private Visibility _isTileViewVisiable = Visibility.Hidden;

    private Visibility _isSwitchMenuVisiable;

    private Visibility _isAddBtnVisiable;

    private Visibility _isRenameVisiable;

    private Visibility _isCreateVisiable;

    private Visibility _isDeleteVisiable;

    private Visibility _isNewFolderVisiable;

    private Visibility _isToDeviceVisble;

    private string _currentPath = "";

    private bool _backwardButtonEnable;

    private bool _forwardButtonEnable;

    /// <summary>
    /// Folders visited before the current one, with the most recent last. Backward pops from the
    /// end.
    /// </summary>
    private List<FolderItemViewModel> backwardHistory = new List<FolderItemViewModel>();

    /// <summary>
    /// Folders left by Backward, with the most recent last. Any new OpenFolder empties it, as a
    /// browser's forward stack would be emptied.
    /// </summary>
    private List<FolderItemViewModel> forwardHistory = new List<FolderItemViewModel>();

    private ICommand _backwardCommand;

    private ICommand _forwardCommand;

    /// <summary>
    /// Name typed in the rename dialog, read by OnRenameEvent to build the destination path.
    /// </summary>
    private string newName = "";

    private AppDocProgressWindow progressWindow;

    /// <summary>
    /// Item chosen for renaming, kept so the dialog's event handler can compare the typed name
    /// against its Title and IsFolder.
    /// </summary>
    private FolderItemViewModel model;

    public ObservableCollection<FolderItemViewModel> DataItems
    {
        get
        {
            return _dataItems;
        }
        set
        {
            _dataItems = value;
            OnPropertyChanged("DataItems");
        }
    }

    /// <summary>
    /// When true, AddData shows a modal progress window instead of raising the transfer-view event.
    /// </summary>
    public bool IsAppExplore
    {
        get
        {
            return _isAppExplore;
        }
        set
        {
            _isAppExplore = value;
        }
    }

    /// <summary>
    /// Chooses whether AddData takes DropFilePathes or opens a file dialog. It is reset after an
    /// empty selection or a finished import.
    /// </summary>
    public bool IsDropImport
    {
        get
        {
            return _isDropImport;
        }
        set
        {
            _isDropImport = value;
        }
    }

    public string[] DropFilePathes
    {
        get
        {
            return _dropFilePathes;
        }
        set
        {
            _dropFilePathes = value;
        }
    }

    public bool IsAllowFileDrop
    {
        get
        {
            return _isAllowFileDrop;
        }
        set
        {
            _isAllowFileDrop = value;
            OnPropertyChanged("IsAllowFileDrop");
        }
    }

    public Visibility IsGridViewVisiable
    {
        get
        {
            return _isGridViewVisiable;
        }
        set
        {
            _isGridViewVisiable = value;
            OnPropertyChanged("IsGridViewVisiable");
        }
    }

    public Visibility IsTileViewVisiable
    {
        get
        {
            return _isTileViewVisiable;
        }
        set
        {
            _isTileViewVisiable = value;
            OnPropertyChanged("IsTileViewVisiable");
        }
    }

    public Visibility IsSwitchMenuVisiable
    {
        get
        {
            return _isSwitchMenuVisiable;
        }
        set
        {
            _isSwitchMenuVisiable = value;
            OnPropertyChanged("IsSwitchMenuVisiable");
        }
    }

    public Visibility IsAddBtnVisiable
    {
        get
        {
            return _isAddBtnVisiable;
        }
        set
        {
            _isAddBtnVisiable = value;
            OnPropertyChanged("IsAddBtnVisiable");
        }
    }

    public Visibility IsRenameVisiable
    {
        get
        {
            return _isRenameVisiable;
        }
        set
        {
            _isRenameVisiable = value;
            OnPropertyChanged("IsRenameVisiable");
        }
    }

    public Visibility IsCreateVisiable
    {
        get
        {
            return _isCreateVisiable;
        }
        set
        {
            _isCreateVisiable = value;
            OnPropertyChanged("IsCreateVisiable");
        }
    }

    public Visibility IsDeleteVisiable
    {
        get
        {
            return _isDeleteVisiable;
        }
        set
        {
            _isDeleteVisiable = value;
            OnPropertyChanged("IsDeleteVisiable");
        }
    }

    public Visibility IsNewFolderVisiable
    {
        get
        {
            return _isNewFolderVisiable;
        }
        set
        {
            _isNewFolderVisiable = value;
            OnPropertyChanged("IsNewFolderVisiable");
        }
    }

    public Visibility IsToDeviceVisible
    {
        get
        {
            return _isToDeviceVisble;
        }
        set
        {
            _isToDeviceVisble = value;
            OnPropertyChanged("IsToDeviceVisible");
        }
    }

    /// <summary>
    /// Path of the folder being listed. In crash-log mode it is also the input that decides between
    /// reading the root and reading a child directory.
    /// </summary>
    public string CurrentPath
    {
        get
        {
            return _currentPath;
        }
        set
        {
            _currentPath = value;
            OnPropertyChanged("CurrentPath");
        }
    }

    /// <summary>
    /// Opens the regular or jailbreak file system, chosen by the flag, with every editing button
    /// visible. The listing is loaded at once from the initial value of initFilePath.
    /// </summary>
    public SystemViewModel(MenuItemModel menuItem, bool Jailbreak)
        : base(menuItem)
    {
        base.IsSearchVisiable = Visibility.Collapsed;
        _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
        _isAppDocFileSystem = false;
        _isAddBtnVisiable = Visibility.Visible;
        _isRenameVisiable = Visibility.Visible;
        _isCreateVisiable = Visibility.Visible;
        _isDeleteVisiable = Visibility.Visible;
        _isNewFolderVisiable = Visibility.Visible;
        if (menuItem != null)
        {
            menuItemModel = menuItem;
            base.ItemName = menuItem.MenuItemName;
        }
        if (Jailbreak)
        {
            isjailbreak = true;
            fileSystem = _ipod.JailbreakFileSystem;
        }
        else
        {
            isjailbreak = false;
            fileSystem = _ipod.FileSystem;
        }
        // GetProvider returns object. All later existence checks and crash-log reads go
        // through this instance.
        _iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider();
        InitRootFolder(null);
    }

    /// <summary>
    /// Roots the view at a general_storage folder on the regular file system and creates that
    /// folder through _iphone when ItemExists reports it missing.
    /// </summary>
    public SystemViewModel(MenuItemModel menuItem)
        : base(menuItem)
    {
        base.IsSearchVisiable = Visibility.Collapsed;
        ProgramCaches.getInstence();
        _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
        _isAppDocFileSystem = false;
        _isAddBtnVisiable = Visibility.Visible;
        _isCreateVisiable = Visibility.Visible;
        _isRenameVisiable = Visibility.Visible;
        _isDeleteVisiable = Visibility.Visible;
        _isNewFolderVisiable = Visibility.Visible;
        if (menuItem != null)
        {
            menuItemModel = menuItem;
            base.ItemName = menuItem.MenuItemName;
        }
        fileSystem = _ipod.FileSystem;
        string storageFolderName = "general_storage";
        // Plain string concatenation with no separator added, so any separator between the drive
        // letter and the folder name must already end DriveLetter.
        _userSotragePath = _ipod.FileSystem.DriveLetter + storageFolderName;
        _iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider();
        if (_iphone != null && !_iphone.ItemExists(_userSotragePath))
        {
            _iphone.CreateDirectory(_userSotragePath);
        }
        initFilePath = _userSotragePath;
        InitRootFolder(null);
    }

    /// <summary>
    /// Read-only crash-log mode: every add, rename, create, delete, switch and to-device control is
    /// collapsed. Listing goes through the native handle; the handle is stored only when non-zero,
    /// otherwise _crashLogPtr stays zero and no items load.
    /// </summary>
    public SystemViewModel(MenuItemModel menuItem, bool isJailBreak, bool isCrashLog, IntPtr crashLogPtr)
    {
        base.IsSearchVisiable = Visibility.Collapsed;
        ProgramCaches.getInstence();
        _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItem.SerialNo);
        _isCrashLog = isCrashLog;
        if (crashLogPtr != IntPtr.Zero)
        {
            _crashLogPtr = crashLogPtr;
        }
        if (menuItem != null)
        {
            menuItemModel = menuItem;
            base.ItemName = menuItem.MenuItemName;
        }
        _isAddBtnVisiable = Visibility.Collapsed;
        _isRenameVisiable = Visibility.Collapsed;
        _isCreateVisiable = Visibility.Collapsed;
        _isNewFolderVisiable = Visibility.Collapsed;
        _isDeleteVisiable = Visibility.Collapsed;
        _isSwitchMenuVisiable = Visibility.Collapsed;
        _isAppDocFileSystem = true;
        _isToDeviceVisble = Visibility.Collapsed;
        if (isJailBreak)
        {
            isjailbreak = true;
            fileSystem = _ipod.JailbreakFileSystem;
        }
        else
        {
            isjailbreak = false;
            fileSystem = _ipod.FileSystem;
        }
        _iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider();
        initFilePath = ((!isjailbreak) ? _ipod.FileSystem.DriveLetter : _ipod.JailbreakFileSystem.DriveLetter);
        InitRootFolder(null);
    }

    /// <summary>
    /// App-documents mode, which builds its own MenuItemModel from the browse view model's serial
    /// number. Unlike the other constructors it does not call InitRootFolder, so the owner must
    /// call it before anything is listed.
    /// </summary>
    public SystemViewModel(bool Jailbreak, AppDocBrowseViewModel appDocVM, string appkey, string appName)
    {
        menuItemModel = new MenuItemModel();
        menuItemModel.ItemCategory = MenuItemCategory.FileSystemFolder;
        menuItemModel.SerialNo = appDocVM.SerialNo;
        ProgramCaches.getInstence();
        _appDocVM = appDocVM;
        _ipod = CIPodManager.getInstence().GetCIPodByKey(appDocVM.SerialNo);
        if (Jailbreak)
        {
            isjailbreak = true;
            fileSystem = _ipod.JailbreakFileSystem;
        }
        else
        {
            isjailbreak = false;
            fileSystem = _ipod.FileSystem;
        }
        _iphone = (IPhoneConnector.IPhone)fileSystem.GetProvider();
        _isAddBtnVisiable = Visibility.Visible;
        _isRenameVisiable = Visibility.Visible;
        _isCreateVisiable = Visibility.Visible;
        _isNewFolderVisiable = Visibility.Visible;
        _isDeleteVisiable = Visibility.Visible;
        _isSwitchMenuVisiable = Visibility.Collapsed;
        IsToDeviceVisible = Visibility.Collapsed;
        _isAppDocFileSystem = true;
        _appKey = appkey;
        _appName = appName;
        // For IsHighVersion the root is the Documents folder under the drive letter; otherwise the
        // root is the drive letter itself.
        if (appDocVM.IsHighVersion)
        {
            initFilePath = (isjailbreak ? Path.Combine(_ipod.JailbreakFileSystem.DriveLetter, "Documents") : Path.Combine(_ipod.FileSystem.DriveLetter, "Documents"));
        }
        else
        {
            initFilePath = ((!isjailbreak) ? _ipod.FileSystem.DriveLetter : _ipod.JailbreakFileSystem.DriveLetter);
        }
    }

    /// <summary>
    /// Resets the listing and both histories synchronously on the UI thread, then lists a new top
    /// folder built from initFilePath and isjailbreak. The appkey argument is not read here.
    /// </summary>
    public void InitRootFolder(string appkey)
    {
        // Invoke blocks until the UI work is done, so the clear finishes before GetChildren starts
        // adding items.
        Application.Current.Dispatcher.Invoke(delegate
        {
            DataItems.Clear();
            forwardHistory.Clear();
            ForwardButtonEnable = false;
            backwardHistory.Clear();
            BackwardButtonEnable = false;
        });
        if (_ipod == null)
        {
            return;
        }
        base.IsDataLoading = Visibility.Visible;
        FolderItemViewModel parent = new FolderItemViewModel
        {
            FilePath = initFilePath,
            IsTopFolder = true,
            IsJailbreak = isjailbreak,
            IsFolder = true
        };
        GetChildren(parent);
    }

    /// <summary>
    /// Crash-log counterpart of InitRootFolder. An empty path makes LoadCrashLogFileItems read the
    /// root through ReadDeviceCrashLog.
    /// </summary>
    public void InitCrashLogRootFolder(IntPtr crashLogPtr)
    {
        Application.Current.Dispatcher.Invoke(delegate
        {
            DataItems.Clear();
            forwardHistory.Clear();
            ForwardButtonEnable = false;
            backwardHistory.Clear();
            BackwardButtonEnable = false;
        });
        if (_ipod == null)
        {
            return;
        }
        GetChildren(crashLogPtr, string.Empty);
    }

    /// <summary>
    /// Crash-log navigation step. It records the path as a bare folder model so the history lists
    /// can hold it, then loads synchronously on the UI thread between the loading indicator's on
    /// and off states.
    /// </summary>
    private void GetChildren(IntPtr crashLogPtr, string parentPath)
    {
        if (_iphone == null)
        {
            return;
        }
        currentExpandedFolder = new FolderItemViewModel
        {
            FilePath = parentPath
        };
        CurrentPath = parentPath;
        if (Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                base.IsDataLoading = Visibility.Visible;
                DataItems.Clear();
                LoadCrashLogFileItems();
                base.IsDataLoading = Visibility.Collapsed;
            });
        }
    }

    /// <summary>
    /// Runs inside the UI-thread Invoke from GetChildren, so each nested Invoke runs inline. An
    /// empty CurrentPath reads the crash-log root; any other path reads that child directory
    /// through the native handle.
    /// </summary>
    private void LoadCrashLogFileItems()
    {
        List<string> list = new List<string>();
        List<FolderItemViewModel> allItems = new List<FolderItemViewModel>();
        list = ((!string.IsNullOrEmpty(CurrentPath)) ? _iphone.ReadChildDirectory(_crashLogPtr, CurrentPath) : _iphone.ReadDeviceCrashLog(_crashLogPtr));
        if (list != null && list.Count > 0)
        {
            foreach (string fileItem in list)
            {
                // Checked per item, so a handle that becomes zero stops the loop partway through.
                if (_crashLogPtr == IntPtr.Zero)
                {
                    break;
                }
                IPhoneConnector.IPhoneFileInfo FileInfo = _iphone.GetCrashLogFileInfo(_crashLogPtr, fileItem);
                Application.Current.Dispatcher.Invoke(delegate
               {
                   FolderItemViewModel item = new FolderItemViewModel();
                   if (FileInfo.Type == IPhoneConnector.FileType.File)
                   {
                       item.IsFolder = false;
                       string extension = Path.GetExtension(fileItem);
                       if (!allFileIcons.ContainsKey(extension))
                       {
                           ImageSource value = IconExtractor.GetIcon(fileItem, small: false, linkOverlay: false);
                           allFileIcons.Add(extension, value);
                       }
                       item.FolderItemIcon = allFileIcons[extension];
                   }
                   else
                   {
                       // Entries that are neither files nor folders return from the delegate
                       // before being added, so they are left out of the list.
                       if (FileInfo.Type != IPhoneConnector.FileType.Folder)
                       {
                           return;
                       }
                       item.IsFolder = true;
                       if (!allFileIcons.ContainsKey("folder"))
                       {
                           ImageSource folderIcon = IconExtractor.GetIcon(fileItem, small: false, linkOverlay: true);
                           allFileIcons.Add("folder", folderIcon);
                       }
                       item.FolderItemIcon = allFileIcons["folder"];
                   }
                   item.Title = FileInfo.Name;
                   // Dropping the last nine digits truncates the timestamp by 10^9. For example,
                   // 1600000000123456789 becomes 1600000000, which is then converted with the
                   // device's UTC offset.
                   DateTime dateTimeFromTimeStamp1970 = ToolsHelperView.GetDateTimeFromTimeStamp1970(long.Parse(FileInfo.LastEdited.ToString().Substring(0, FileInfo.LastEdited.ToString().Length - 9)), _ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                   item.ModifyDate = dateTimeFromTimeStamp1970.ToString("yyyy-MM-dd HH:mm");
                   item.ItemSize = ToolsHelperView.GetFileSizeString(FileInfo.Size, 2, true);
                   item.FilePath = fileItem;
                   item.IsJailbreak = _ipod.IsJailbreaked;
                   item.Parent = new FolderItemViewModel
                   {
                       FilePath = CurrentPath
                   };
                   allItems.Add(item);
               });
            }
        }
        if (allItems.Count > 0)
        {
            // OrderBy on !IsFolder puts folders (false) before files (true). The sort is stable,
            // so device order is kept within each group. With no items, DataItems stays as
            // GetChildren cleared it.
            DataItems = new ObservableCollection<FolderItemViewModel>(allItems.OrderBy((FolderItemViewModel p) => !p.IsFolder));
        }
        if (Application.Current != null)
        {
            // Empty-state indicator: shown when there are no items or the collection is null,
            // hidden otherwise.
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (DataItems != null)
                {
                    if (DataItems.Count == 0)
                    {
                        base.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        base.IsHasData = Visibility.Collapsed;
                    }
                }
                else
                {
                    base.IsHasData = Visibility.Visible;
                }
            });
        }
    }

    /// <summary>
    /// Only folders are opened. The forward list is emptied and the current folder pushed onto the
    /// back list before loading, because GetChildren overwrites currentExpandedFolder.
    /// </summary>
    public void OpenFolder(FolderItemViewModel folder)
    {
        if (folder != null && folder.IsFolder)
        {
            forwardHistory.Clear();
            ForwardButtonEnable = false;
            backwardHistory.Add(currentExpandedFolder);
            BackwardButtonEnable = true;
            if (_isCrashLog)
            {
                GetChildren(_crashLogPtr, folder.FilePath);
            }
            else
            {
                GetChildren(folder);
            }
        }
    }

    /// <summary>
    /// Sets the current folder and path, clears the view, and starts the background load on the UI
    /// thread. A null parent changes nothing.
    /// </summary>
    private void GetChildren(FolderItemViewModel parent)
    {
        if (parent != null)
        {
            currentExpandedFolder = parent;
            CurrentPath = parent.FilePath;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DataItems.Clear();
                    _loadingWindow_LoadDataEvent();
                });
            }
        }
    }

    /// <summary>
    /// Loads on a new thread so device calls do not block the UI. Folders are added first, then
    /// files, each item marshalled to the UI thread one at a time so the list fills progressively.
    /// Both loops stop if _ipod becomes null.
    /// </summary>
    private void _loadingWindow_LoadDataEvent()
    {
        Thread thread = new Thread((ThreadStart)delegate
        {
            List<FileInfoEntity> allFolders = GetAllFolders(currentExpandedFolder.FilePath, currentExpandedFolder.IsJailbreak);
            if (allFolders != null && allFolders.Count > 0)
            {
                foreach (FileInfoEntity folder in allFolders)
                {
                    if (_ipod == null)
                    {
                        break;
                    }
                    // Parsed on the worker thread so the UI delegate only converts. The nine-digit
                    // truncation matches the crash-log loader.
                    long dateLong = long.Parse(folder.LastEditedTime.Substring(0, folder.LastEditedTime.Length - 9));
                    Application.Current.Dispatcher.Invoke(delegate
                   {
                       DateTime dateTimeFromTimeStamp1970 = ToolsHelperView.GetDateTimeFromTimeStamp1970(dateLong, _ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                       FolderItemViewModel folderItemViewModel = new FolderItemViewModel();
                       folderItemViewModel.Title = folder.FileName;
                       folderItemViewModel.ModifyDate = dateTimeFromTimeStamp1970.ToString("yyyy-MM-dd HH:mm");
                       folderItemViewModel.ItemSize = folder.FileSize;
                       folderItemViewModel.IsJailbreak = currentExpandedFolder.IsJailbreak;
                       folderItemViewModel.Parent = currentExpandedFolder;
                       folderItemViewModel.FilePath = folder.FilePath;
                       folderItemViewModel.IsFolder = true;
                       folderItemViewModel.ItemType = LanguageResManager.GetResourceValue("Bookmark_id_6");
                       if (!allFileIcons.ContainsKey("folder"))
                       {
                           ImageSource value = IconExtractor.GetIcon(folder.FilePath, small: false, linkOverlay: true);
                           allFileIcons.Add("folder", value);
                       }
                       folderItemViewModel.FolderItemIcon = allFileIcons["folder"];
                       DataItems.Add(folderItemViewModel);
                   });
                }
            }
            // Read after all folder items are queued, so files always appear below folders in the
            // list.
            List<FileInfoEntity> allFiles = GetAllFiles(currentExpandedFolder.FilePath, currentExpandedFolder.IsJailbreak);
            if (allFiles != null && allFiles.Count > 0)
            {
                foreach (FileInfoEntity file in allFiles)
                {
                    if (_ipod == null)
                    {
                        break;
                    }
                    long dateLong = long.Parse(file.LastEditedTime.Substring(0, file.LastEditedTime.Length - 9));
                    Application.Current.Dispatcher.Invoke(delegate
                   {
                       DateTime dateTimeFromTimeStamp1970 = ToolsHelperView.GetDateTimeFromTimeStamp1970(dateLong, _ipod.DeviceInfo.TimeZoneOffsetFromUTC);
                       FolderItemViewModel folderItemViewModel = new FolderItemViewModel();
                       folderItemViewModel.Title = file.FileName;
                       folderItemViewModel.ModifyDate = dateTimeFromTimeStamp1970.ToString("yyyy-MM-dd HH:mm");
                       folderItemViewModel.ItemSize = file.FileSize;
                       folderItemViewModel.ItemByteLenth = file.ByteLenth;
                       folderItemViewModel.IsJailbreak = currentExpandedFolder.IsJailbreak;
                       folderItemViewModel.Parent = currentExpandedFolder;
                       folderItemViewModel.FilePath = file.FilePath;
                       folderItemViewModel.IsFolder = false;
                       folderItemViewModel.ItemType = LanguageResManager.GetResourceValue("MenuItem_id_81");
                       string extension = Path.GetExtension(file.FilePath);
                       if (!allFileIcons.ContainsKey(extension))
                       {
                           ImageSource value = IconExtractor.GetIcon(file.FilePath, small: false, linkOverlay: false);
                           allFileIcons.Add(extension, value);
                       }
                       folderItemViewModel.FolderItemIcon = allFileIcons[extension];
                       DataItems.Add(folderItemViewModel);
                   });
                }
            }
            // Runs after both loops, so the empty-state flag reflects folders and files together.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
               {
                   if (DataItems != null)
                   {
                       if (DataItems.Count == 0)
                       {
                           base.IsHasData = Visibility.Visible;
                       }
                       else
                       {
                           base.IsHasData = Visibility.Collapsed;
                       }
                   }
                   else
                   {
                       base.IsHasData = Visibility.Visible;
                   }
               });
            }
        });
        thread.Start();
    }

    /// <summary>
    /// Returns null when the file system throws, which the loader treats the same as an empty
    /// folder. The jailBreak argument is not used; the choice was fixed when fileSystem was set.
    /// </summary>
    private List<FileInfoEntity> GetAllFolders(string path, bool jailBreak)
    {
        List<FileInfoEntity> result = null;
        try
        {
            result = fileSystem.GetAllFolders(path);
            return result;
        }
        catch (Exception)
        {
            return result;
        }
    }

    /// <summary>
    /// Same contract as GetAllFolders: an exception gives null, which the caller skips.
    /// </summary>
    private List<FileInfoEntity> GetAllFiles(string path, bool jailBreak)
    {
        List<FileInfoEntity> result = null;
        try
        {
            result = fileSystem.GetAllFiles(path);
            return result;
        }
        catch (Exception)
        {
            return result;
        }
    }

    public bool BackwardButtonEnable
    {
        get
        {
            return _backwardButtonEnable;
        }
        set
        {
            _backwardButtonEnable = value;
            OnPropertyChanged("BackwardButtonEnable");
        }
    }

    public bool ForwardButtonEnable
    {
        get
        {
            return _forwardButtonEnable;
        }
        set
        {
            _forwardButtonEnable = value;
            OnPropertyChanged("ForwardButtonEnable");
        }
    }

    /// <summary>
    /// Each read builds a new RelayCommand that calls Backward. The setter stores into a field the
    /// getter does not return.
    /// </summary>
    public ICommand BackwardCommand
    {
        get
        {
            return new RelayCommand(delegate
            {
                Backward();
            });
        }
        set
        {
            _backwardCommand = value;
        }
    }

    public ICommand ForwardCommand
    {
        get
        {
            return new RelayCommand(delegate
            {
                Forward();
            });
        }
        set
        {
            _forwardCommand = value;
        }
    }

    /// <summary>
    /// Pushes the current folder onto the forward list, then loads the last back entry before
    /// removing it, since the load reads Last(). For example, after A, B, C: back [A,B], current C;
    /// Backward gives forward [C], loads B, and back becomes [A].
    /// </summary>
    public void Backward()
    {
        if (backwardHistory.Count <= 0)
        {
            return;
        }
        forwardHistory.Add(currentExpandedFolder);
        ForwardButtonEnable = true;
        if (_isCrashLog)
        {
            // Crash-log history entries carry only a path. An empty path reloads the crash-log
            // root.
            if (string.IsNullOrEmpty(backwardHistory.Last().FilePath))
            {
                GetChildren(_crashLogPtr, string.Empty);
            }
            else
            {
                GetChildren(_crashLogPtr, backwardHistory.Last().FilePath);
            }
        }
        else
        {
            GetChildren(backwardHistory.Last());
        }
        backwardHistory.RemoveAt(backwardHistory.Count - 1);
        if (backwardHistory.Count == 0)
        {
            BackwardButtonEnable = false;
        }
    }

    /// <summary>
    /// Mirror of Backward: the current folder goes onto the back list, the last forward entry is
    /// loaded, and then it is removed from the forward list.
    /// </summary>
    public void Forward()
    {
        if (forwardHistory.Count <= 0)
        {
            return;
        }
        backwardHistory.Add(currentExpandedFolder);
        BackwardButtonEnable = true;
        if (_isCrashLog)
        {
            if (string.IsNullOrEmpty(forwardHistory.Last().FilePath))
            {
                GetChildren(_crashLogPtr, string.Empty);
            }
            else
            {
                GetChildren(_crashLogPtr, forwardHistory.Last().FilePath);
            }
        }
        else
        {
            GetChildren(forwardHistory.Last());
        }
        forwardHistory.RemoveAt(forwardHistory.Count - 1);
        if (forwardHistory.Count == 0)
        {
            ForwardButtonEnable = false;
        }
    }

    /// <summary>
    /// Switches between the list and tile layouts. The list view is Hidden while tiles show,
    /// whereas the tile view is Collapsed while the list shows.
    /// </summary>
    public void SwitchMediaViewToGrieViewMethod()
    {
        IsGridViewVisiable = Visibility.Visible;
        IsTileViewVisiable = Visibility.Hidden;
    }

    public void SwitchMediaViewToTileViewMethod()
    {
        IsGridViewVisiable = Visibility.Collapsed;
        IsTileViewVisiable = Visibility.Visible;
    }

    /// <summary>
    /// Collects source paths from a drop or a multi-select file dialog, trims them to the free
    /// limit when unregistered, and starts an import into the current folder. Cancelling the dialog
    /// returns at once.
    /// </summary>
    public override void AddData()
    {
        List<string> list = new List<string>();
        if (IsDropImport)
        {
            if (DropFilePathes != null)
            {
                list = DropFilePathes.ToList();
            }
        }
        else
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                list = openFileDialog.FileNames.ToList();
            }
            else
            {
                return;
            }
        }
        if (list == null || list.Count() == 0)
        {
            IsDropImport = false;
            LogMessager.WriteInfo("Choose Files Is Null.");
            return;
        }
        List<string> importFiles = null;
        // Unregistered use keeps only the first FreeItems paths and flags the overflow. For
        // example, 12 paths with FreeItems 5 import the first 5 and set IsExceedLimit.
        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
        {
            ProgramValidTools instance = ProgramValidTools.getInstance();
            if (list.Count() > instance.FreeItems)
            {
                instance.IsExceedLimit = true;
                importFiles = list.GetRange(0, instance.FreeItems);
            }
            else
            {
                importFiles = list;
            }
        }
        else
        {
            importFiles = list;
        }
        LogMessager.WriteInfo($"Import {menuItemModel.ItemCategory} file count:{importFiles.Count()}");
        importSystemVM = new ImportSystemFileViewModel(importFiles, currentExpandedFolder.FilePath, menuItemModel.ItemCategory, _ipod);
        importSystemVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
        importSystemVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
        // Outside app exploration the import control is handed to the host through
        // OnOpenTransferViewEvent. Otherwise a modal progress window drives the import.
        if (!IsAppExplore)
        {
            TransferExportControl transferExportControl = new TransferExportControl(menuItemModel);
            transferExportControl.DataContext = importSystemVM;
            OnOpenTransferViewEvent(transferExportControl);
            return;
        }
        // The window's load event starts the import and closing it sets IsSkip, so both handlers
        // must be attached before ShowDialog.
        progressWindow = new AppDocProgressWindow();
        progressWindow.LoadSucessEvent += OnLoadSucessEvent;
        progressWindow.Closing += OnProgressWindowClosing;
        progressWindow.DataContext = importSystemVM;
        CommonLayeredWindow commonLayeredWindow = new CommonLayeredWindow(progressWindow);
        // The dialog is owned by the app-documents window when there is one, otherwise by the main
        // window if it is cached.
        if (_appDocVM != null && _appDocVM.AppDocWindow != null)
        {
            commonLayeredWindow.Owner = _appDocVM.AppDocWindow;
        }
        else
        {
            ProgramCaches instence = ProgramCaches.getInstence();
            if (instence.MainWindowObject != null)
            {
                commonLayeredWindow.Owner = instence.MainWindowObject;
            }
        }
        commonLayeredWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Blocks until the progress window closes. The completion handler closes it after import.
        commonLayeredWindow.ShowDialog();
    }

    /// <summary>
    /// Closing the window early asks the import view model to skip what remains.
    /// </summary>
    private void OnProgressWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (importSystemVM != null)
        {
            importSystemVM.IsSkip = true;
        }
    }

    /// <summary>
    /// Runs once the progress window has loaded. It stops the wait animation in app-document mode
    /// and then starts the import with a 300-unit progress bar.
    /// </summary>
    private void OnLoadSucessEvent()
    {
        if (_isAppDocFileSystem && Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (progressWindow != null)
                {
                    progressWindow.StopWaitAnimation();
                }
            });
        }
        if (importSystemVM != null)
        {
            importSystemVM.ProbarWidth = 300.0;
            importSystemVM.StartProgress();
        }
    }

    /// <summary>
    /// Detaches and drops the import view model before asking the host to close the transfer view,
    /// so a later AddData starts with a fresh one.
    /// </summary>
    private void transferVM_CloseExportViewEvent()
    {
        importSystemVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
        importSystemVM = null;
        OnCloseTransferViewEvent();
    }

    /// <summary>
    /// Clears the drop state, closes the progress window in app-document mode, and reloads the
    /// folder so imported items appear. The counts passed in are not used here.
    /// </summary>
    private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
    {
        if (importSystemVM != null)
        {
            importSystemVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
        }
        if (IsDropImport)
        {
            DropFilePathes = null;
        }
        IsDropImport = false;
        if (_isAppDocFileSystem && Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }
            });
        }
        Refresh();
    }

    public override void AddToiTunes(bool isAllExport)
    {
    }

    /// <summary>
    /// Exports the selected or all items to the PC folder chosen by ExportToPCManager, reporting
    /// byte progress through OnFileCopyProgress and the final count through OnTransferCountEvent.
    /// </summary>
    public override void ExportToPC(bool isAllExport)
    {
        isCreateFloderSuccess = true;
        copySize = 0.0;
        totalSize = 0L;
        successCount = 0;
        LogMessager.WriteInfo($"Transfer {menuItemModel.MenuItemName} to pc start!");
        OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
        // GetOperationItems also computes totalSize and totalCount through PrepareExportData,
        // which the progress ratio and the final count event depend on.
        List<FolderItemViewModel> operationItems = GetOperationItems(isAllExport);
        if (operationItems == null || operationItems.Count() == 0)
        {
            // An empty selection reports progress as complete and returns without a count event.
            OnTransferProgressEvent(1.0);
            return;
        }
        if (_ipod != null)
        {
            _ipod.FileSystem.FileCopyProgress += OnFileCopyProgress;
        }
        ExportToPCManager exportToPCManager = new ExportToPCManager(menuItemModel);
        // An empty export folder sets isCreateFloderSuccess to false and reports -1, -1 as the
        // count pair.
        if (string.IsNullOrEmpty(exportToPCManager.ExportFolder))
        {
            isCreateFloderSuccess = false;
            OnTransferCountEvent(-1, -1);
            return;
        }
        // A drag-out export overrides the chosen folder with the drop target.
        if (base.IsDragExport && !string.IsNullOrEmpty(base.DragExportFolderPath))
        {
            exportToPCManager.ExportFolder = base.DragExportFolderPath;
        }
        exportToPCManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
        for (int i = 0; i < operationItems.Count; i++)
        {
            FolderItemViewModel folderItemViewModel = operationItems[i];
            // Once IsSkip is set, every remaining item is recorded as skipped instead of exported.
            if (base.IsSkip)
            {
                ResultDataManager.getInstence().AddSkipToCollection(folderItemViewModel.FilePath);
                continue;
            }
            CheckSuspendThread();
            int exportResult = exportToPCManager.ExportDirToPCFromDevice(folderItemViewModel.FilePath);
            // A -39 result records the current item and every item after it as skipped with the
            // no-disk-space reason, then stops the loop.
            if (exportResult == -39)
            {
                for (int j = i; j < operationItems.Count(); j++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(operationItems[j].FilePath, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                }
                break;
            }
        }
        exportToPCManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
        if (_ipod != null)
        {
            _ipod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
        }
        OnTransferCountEvent(exportToPCManager.SuccessCount, totalCount);
        RecoveryInitStatus();
        _selectItems = null;
        exportToPCManager = null;
        LogMessager.WriteInfo($"Transfer {menuItemModel.MenuItemName} to pc end!");
    }

    /// <summary>
    /// App-document variant of ExportToPC. It uses the given folder, only the current selection and
    /// no unregistered cap, and raises no final count event.
    /// </summary>
    public void ExportAppDocToPC(string exportPath)
    {
        copySize = 0.0;
        totalSize = 0L;
        successCount = 0;
        LogMessager.WriteInfo($"Transfer {"App document"} to pc start!");
        OnTransferMessageEvent(LanguageResManager.GetResourceValue("Transfer_text_id_1"));
        List<FolderItemViewModel> operationItems = GetOperationItems(isAllItem: false);
        if (operationItems == null || operationItems.Count() == 0)
        {
            OnTransferProgressEvent(1.0);
            return;
        }
        if (_ipod != null)
        {
            _ipod.FileSystem.FileCopyProgress += OnFileCopyProgress;
        }
        ExportToPCManager exportToPCManager = new ExportToPCManager(menuItemModel);
        exportToPCManager.ExportFolder = exportPath;
        if (base.IsDragExport && !string.IsNullOrEmpty(base.DragExportFolderPath))
        {
            exportToPCManager.ExportFolder = base.DragExportFolderPath;
        }
        exportToPCManager.TransferFileInfoEvent += exportManager_TransferFileInfoEvent;
        for (int i = 0; i < operationItems.Count; i++)
        {
            FolderItemViewModel folderItemViewModel = operationItems[i];
            if (base.IsSkip)
            {
                ResultDataManager.getInstence().AddSkipToCollection(folderItemViewModel.FilePath);
                continue;
            }
            CheckSuspendThread();
            int exportResult = exportToPCManager.ExportDirToPCFromDevice(folderItemViewModel.FilePath);
            if (exportResult == -39)
            {
                for (int j = i; j < operationItems.Count(); j++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(operationItems[j].FilePath, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                }
                break;
            }
        }
        exportToPCManager.TransferFileInfoEvent -= exportManager_TransferFileInfoEvent;
        if (_ipod != null)
        {
            _ipod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
        }
        RecoveryInitStatus();
        _selectItems = null;
        exportToPCManager = null;
        LogMessager.WriteInfo($"Transfer {"App document"} to pc end!");
    }

    /// <summary>
    /// Adds each chunk to copySize and reports the share of totalSize. For example, 512 of 2048
    /// bytes gives 0.25. With totalSize 0 the double division gives infinity or NaN instead of
    /// throwing.
    /// </summary>
    private void OnFileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
    {
        copySize += byteCopy;
        double progress = (double)copySize / (double)totalSize;
        OnTransferProgressEvent(progress);
    }

    private void exportManager_TransferFileInfoEvent(string FileName)
    {
        OnTransferFileInfoEvent(FileName);
    }

    /// <summary>
    /// Totals the size and file count of _selectItems for progress reporting. Folders use the
    /// device's recursive size and child count; files add their size and count one each. It reads
    /// the device currently selected in ProgramCaches, not _ipod.
    /// </summary>
    public void PrepareExportData()
    {
        IPod iPod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
        if (iPod == null)
        {
            return;
        }
        IPhoneConnector.IPhone iPhoneObject = iPod.iPhoneObject;
        if (iPhoneObject == null)
        {
            return;
        }
        if (_selectItems == null || _selectItems.Count() == 0)
        {
            return;
        }
        totalSize = 0L;
        totalCount = 0;
        long length = 0L;
        int numberOfChildFile = 0;
        foreach (FolderItemViewModel selectItem in _selectItems)
        {
            string filePath = selectItem.FilePath;
            if (string.IsNullOrEmpty(filePath))
            {
                continue;
            }
            if (selectItem.IsFolder)
            {
                // length and numberOfChildFile are overwritten per folder through ref and then
                // added to the running totals.
                iPhoneObject.GetItemSizeAndFileCount(filePath, ref length, ref numberOfChildFile);
                totalSize += length;
                totalCount += numberOfChildFile;
            }
            else
            {
                long fileSize = iPhoneObject.GetFileSize(filePath);
                totalSize += fileSize;
                totalCount++;
            }
        }
    }

    public override void ImportToDevice()
    {
    }

    /// <summary>
    /// Reloads the current folder on a named background thread. Outside app-document mode the tool
    /// buttons are disabled around the reload; for the normal file system the listing continues on
    /// its own thread, so the buttons come back once the load has been started.
    /// </summary>
    public void Refresh()
    {
        new Thread((ThreadStart)delegate
        {
            if (!_isAppDocFileSystem)
            {
                SetDetailToolsBtnEnable(isEnable: false);
            }
            if (_isCrashLog)
            {
                GetChildren(_crashLogPtr, CurrentPath);
            }
            else
            {
                GetChildren(currentExpandedFolder);
            }
            if (!_isAppDocFileSystem)
            {
                SetDetailToolsBtnEnable(isEnable: true);
            }
        })
        {
            Name = "SystemRefreshThread"
        }.Start();
    }

    /// <summary>
    /// Returns false only when nothing is selected. The return is true whenever something was
    /// selected, including when the user declines the confirmation.
    /// </summary>
    public bool Delete()
    {
        int selectCount = GetSelectCount();
        if (selectCount > 0)
        {
            string confirmText = "";
            // A single item gets its own confirmation text; two or more use the general one.
            confirmText = ((selectCount != 1) ? LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete") : LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2"));
            if (ToolsHelperView.OpenConfirmWindow(confirmText, ButtonType.YesNO, false, "", ImageType.Alert))
            {
                successCount = 0;
                DeleteDataManager deleteDataManager = new DeleteDataManager();
                // The completion handler is attached only for the duration of DeleteSystemFile, so
                // only a completion raised during that call prunes history and refreshes.
                deleteDataManager.ProcedureCompeleteEvent += deleteM_ProcedureCompeleteEvent;
                deleteDataManager.DeleteSystemFile(_selectItems.ToList(), false);
                deleteDataManager.ProcedureCompeleteEvent -= deleteM_ProcedureCompeleteEvent;
            }
        }
        else
        {
            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes forward entries whose path matches a deleted item, then refreshes. It walks from the
    /// end so RemoveAt does not shift indices not yet visited. The back list is not pruned.
    /// </summary>
    private void deleteM_ProcedureCompeleteEvent()
    {
        if (forwardHistory != null && forwardHistory.Count > 0)
        {
            for (int i = forwardHistory.Count - 1; i >= 0; i--)
            {
                if (_selectItems.ToList().Find((FolderItemViewModel folder) => folder.FilePath == forwardHistory[i].FilePath) != null)
                {
                    forwardHistory.RemoveAt(i);
                }
            }
            if (forwardHistory.Count == 0)
            {
                ForwardButtonEnable = false;
            }
        }
        Refresh();
    }

    /// <summary>
    /// Renaming needs exactly one selected item. The chosen item is kept in model for the dialog
    /// handler, and the handler is attached only while the modal dialog is open.
    /// </summary>
    public void RenameFile()
    {
        if (GetSelectCount() <= 0)
        {
            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
            return;
        }
        if (GetSelectCount() > 1)
        {
            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("System_id_1"), ButtonType.Ok, false, "", ImageType.Alert);
            return;
        }
        model = _selectItems.First();
        addTextWindow = new AddTextWindow(model.Title, MenuItemCategory.System);
        // Dialog owner: the main window outside app-document mode, otherwise the app-documents
        // window, and Topmost when neither exists.
        if (!_isAppDocFileSystem)
        {
            addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
        }
        else if (_appDocVM != null && _appDocVM.AppDocWindow != null)
        {
            addTextWindow.Owner = _appDocVM.AppDocWindow;
        }
        else
        {
            addTextWindow.Topmost = true;
        }
        addTextWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        addTextWindow.AddingContentEvent += renameWindow_AddingContentEvent;
        addTextWindow.ShowDialog();
        addTextWindow.AddingContentEvent -= renameWindow_AddingContentEvent;
    }

    /// <summary>
    /// Ignores a cancelled dialog. Names with forbidden characters raise an alert listing them, and
    /// folders also forbid '.'. An unchanged name does nothing, so the dialog stays open.
    /// </summary>
    private void renameWindow_AddingContentEvent(string addContent)
    {
        if (model != null && !addTextWindow.IsCancel)
        {
            if (CheckSpecialChar(addContent, model.IsFolder))
            {
                string invalidChars = (model.IsFolder ? " \\ / : * ? \" < > | ." : " \\ / : * ? \" < > |");
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), invalidChars), ButtonType.Ok, false, "", ImageType.Alert);
            }
            else if (model.Title != addContent)
            {
                // The new name is taken from the dialog's InputValue, not from the event argument
                // used in the checks above.
                newName = addTextWindow.InputValue;
                OnRenameEvent();
            }
        }
    }

    /// <summary>
    /// Renames only when nothing already exists at the destination in the current folder. The model
    /// is updated only if, afterwards, the old path is gone and the new one exists. The dialog is
    /// closed and the folder refreshed whether or not the rename happened.
    /// </summary>
    private void OnRenameEvent()
    {
        FolderItemViewModel fileItem = _selectItems.First();
        string newPath = Path.Combine(currentExpandedFolder.FilePath, newName);
        if (!_iphone.ItemExists(newPath))
        {
            try
            {
                fileSystem.Rename(fileItem.FilePath, newPath);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("rename filesystem error!---StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (!_iphone.ItemExists(fileItem.FilePath) && _iphone.ItemExists(newPath))
                {
                    fileItem.Title = newName;
                    // On Windows Path.Combine joins with a backslash, so "/Documents" and "a" give
                    // "/Documents\a", which becomes "/Documents/a" here.
                    fileItem.FilePath = newPath.Replace("\\", "/");
                }
            });
        }
        SystemOperationComplete();
    }

    /// <summary>
    /// Returns true if ValidateString contains any forbidden character. Folders also reject '.', so
    /// "a.b" is rejected as a folder name but accepted as a file name.
    /// </summary>
    public bool CheckSpecialChar(string ValidateString, bool Folder)
    {
        string[] forbiddenFileChars = new string[9] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };
        string[] forbiddenFolderChars = new string[10] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", "." };
        bool result = false;
        if (Folder)
        {
            foreach (string value in forbiddenFolderChars)
            {
                if (ValidateString.Contains(value))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        foreach (string value in forbiddenFileChars)
        {
            if (ValidateString.Contains(value))
            {
                result = true;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Opens the name dialog for a new folder in the current folder. Owner selection matches
    /// RenameFile, and only the main-window case tags the dialog with the device serial number.
    /// </summary>
    public void CreateDir()
    {
        addTextWindow = new AddTextWindow(MenuItemCategory.System);
        addTextWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        addTextWindow.AddingContentEvent += addTextWindow_AddingContentEvent;
        if (!_isAppDocFileSystem)
        {
            addTextWindow.Owner = ProgramCaches.getInstence().MainWindowObject;
            addTextWindow.Tag = menuItemModel.SerialNo;
        }
        else if (_appDocVM != null && _appDocVM.AppDocWindow != null)
        {
            addTextWindow.Owner = _appDocVM.AppDocWindow;
        }
        else
        {
            addTextWindow.Topmost = true;
        }
        addTextWindow.ShowDialog();
        addTextWindow.AddingContentEvent -= addTextWindow_AddingContentEvent;
    }

    /// <summary>
    /// Picks a free name through CreateFolderPath, creates the directory through _ipod.FileSystem
    /// and adds the item at once; the refresh from SystemOperationComplete then reloads the list.
    /// If creation throws, the error is logged and SystemOperationComplete is not reached, so the
    /// dialog stays open.
    /// </summary>
    private void addTextWindow_AddingContentEvent(string addContent)
    {
        string fileName = "";
        string folderPath = "";
        CreateFolderPath(ref folderPath, ref fileName, addContent);
        try
        {
            if (!string.IsNullOrEmpty(folderPath))
            {
                _ipod.FileSystem.CreateDirectory(folderPath);
                FolderItemViewModel item = new FolderItemViewModel
                {
                    Title = fileName,
                    FilePath = folderPath,
                    IsFolder = true,
                    Parent = currentExpandedFolder,
                    IsJailbreak = currentExpandedFolder.IsJailbreak
                };
                if (!allFileIcons.ContainsKey("folder"))
                {
                    ImageSource value = IconExtractor.GetIcon(item.FilePath, small: false, linkOverlay: true);
                    allFileIcons.Add("folder", value);
                }
                item.FolderItemIcon = allFileIcons["folder"];
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DataItems.Add(item);
                });
            }
            SystemOperationComplete();
        }
        catch
        {
            LogMessager.WriteInfo("Create System Folder Is Error.");
        }
    }

    /// <summary>
    /// Recursively finds a free folder name in the current folder. "New" taken gives "New(1)", and
    /// if that is also taken the numeric suffix goes up to "New(2)". "A(x)" becomes "A(x1)". "(5)"
    /// has its bracket at index 0, so it becomes "(5)(1)". Replace swaps every matching bracketed
    /// occurrence, not only the last.
    /// </summary>
    private void CreateFolderPath(ref string folderPath, ref string fileName, string inputValue)
    {
        folderPath = Path.Combine(currentExpandedFolder.FilePath, inputValue);
        if (_ipod.FileSystem.DirectoryExists(folderPath))
        {
            if (inputValue.EndsWith(")"))
            {
                int bracketIndex = inputValue.LastIndexOf("(");
                if (bracketIndex > 0)
                {
                    string suffix = inputValue.Substring(bracketIndex, inputValue.Length - bracketIndex);
                    suffix = suffix.Replace("(", "").Replace(")", "");
                    // Only an all-digit bracket suffix is incremented; any other bracket suffix gets
                    // a 1 appended.
                    if (IsNumber(suffix))
                    {
                        int nextNumber = Convert.ToInt32(suffix) + 1;
                        fileName = inputValue.Replace("(" + suffix + ")", "(" + nextNumber + ")");
                    }
                    else
                    {
                        fileName = inputValue.Replace("(" + suffix + ")", "(" + suffix + "1)");
                    }
                }
                else
                {
                    fileName = inputValue + "(1)";
                }
                folderPath = Path.Combine(currentExpandedFolder.FilePath, fileName);
            }
            else
            {
                fileName = inputValue + "(1)";
                folderPath = Path.Combine(currentExpandedFolder.FilePath, fileName);
            }
            // Recurses with the candidate until DirectoryExists is false; the base case stores the
            // free name in fileName.
            CreateFolderPath(ref folderPath, ref fileName, fileName);
        }
        else
        {
            fileName = inputValue;
        }
    }

    /// <summary>
    /// False for null or empty; otherwise true only if every character passes char.IsNumber.
    /// </summary>
    private bool IsNumber(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        bool result = true;
        for (int i = 0; i < name.Length; i++)
        {
            if (!char.IsNumber(name[i]))
            {
                result = false;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Closes the rename or create dialog on the UI thread, then reloads the folder.
    /// </summary>
    private void SystemOperationComplete()
    {
        if (Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (addTextWindow != null)
                {
                    addTextWindow.StopAnimation();
                    addTextWindow.Close();
                }
                Refresh();
            });
        }
    }

    /// <summary>
    /// Also stores the deferred selection query in _selectItems. An empty or null DataItems returns
    /// 0 and leaves the previous _selectItems in place.
    /// </summary>
    public override int GetSelectCount()
    {
        if (DataItems == null || DataItems.Count == 0)
        {
            return 0;
        }
        _selectItems = from d in DataItems
                       where d.IsSelected
                       select d;
        return _selectItems?.Count() ?? 0;
    }

    /// <summary>
    /// Chooses all items or the current selection, applies the unregistered FreeItems cap outside
    /// app-document mode, then stores the result as a concrete list in _selectItems and computes
    /// totals. It returns null when nothing is left.
    /// </summary>
    private List<FolderItemViewModel> GetOperationItems(bool isAllItem)
    {
        List<FolderItemViewModel> list = null;
        if (isAllItem)
        {
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !_isAppDocFileSystem)
            {
                ProgramValidTools instance = ProgramValidTools.getInstance();
                if (DataItems.Count > instance.FreeItems)
                {
                    instance.IsExceedLimit = true;
                    list = DataItems.ToList().GetRange(0, instance.FreeItems);
                }
                else
                {
                    list = DataItems.ToList();
                }
            }
            else
            {
                list = DataItems.ToList();
            }
        }
        else if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !_isAppDocFileSystem)
        {
            ProgramValidTools instance2 = ProgramValidTools.getInstance();
            if (_selectItems.Count() > instance2.FreeItems)
            {
                instance2.IsExceedLimit = true;
                list = _selectItems.ToList().GetRange(0, instance2.FreeItems);
            }
            else
            {
                list = _selectItems.ToList();
            }
        }
        else
        {
            list = _selectItems.ToList();
        }
        if (list != null && list.Count() > 0)
        {
            _selectItems = list;
            PrepareExportData();
            return list;
        }
        return null;
    }

    /// <summary>
    /// Filters the cached full listing by a case-insensitive substring match on Title. An empty
    /// query restores the full listing and discards the cache. IsSearchSelected carries each item's
    /// selection across the swap.
    /// </summary>
    public override bool SearchData(string searchContent)
    {
        if (CachesFolders == null)
        {
            // The cache is taken only when none exists, so later searches filter the original
            // listing rather than earlier results.
            CachesFolders = DataItems.ToList();
        }
        if (Application.Current == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(searchContent))
        {
            if (CachesFolders != null && CachesFolders.Count > 0)
            {
                foreach (FolderItemViewModel cachesFolder in CachesFolders)
                {
                    cachesFolder.IsSearchSelected = cachesFolder.IsSelected;
                }
            }
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DataItems.Clear();
                    foreach (FolderItemViewModel cachesFolder2 in CachesFolders)
                    {
                        cachesFolder2.IsSelected = cachesFolder2.IsSearchSelected;
                        DataItems.Add(cachesFolder2);
                    }
                    CachesFolders.Clear();
                    CachesFolders = null;
                    if (DataItems.Count > 0)
                    {
                        base.IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        base.IsHasData = Visibility.Visible;
                    }
                });
            }
            return true;
        }
        // Titles and the query are both lower-cased, so matching ignores case.
        List<FolderItemViewModel> searchFiles = CachesFolders.FindAll((FolderItemViewModel b) => b.Title.ToLower().Contains(searchContent.ToLower()));
        if (searchFiles != null && searchFiles.Count > 0)
        {
            foreach (FolderItemViewModel item in searchFiles)
            {
                item.IsSearchSelected = item.IsSelected;
            }
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DataItems.Clear();
                    foreach (FolderItemViewModel searchFile in searchFiles)
                    {
                        searchFile.IsSelected = searchFile.IsSearchSelected;
                        DataItems.Add(searchFile);
                    }
                });
            }
        }
        else
        {
            // No match empties the view; the cache keeps the items for the next query.
            DataItems.Clear();
        }
        if (DataItems != null && DataItems.Count > 0)
        {
            base.IsHasData = Visibility.Collapsed;
            return true;
        }
        base.IsHasData = Visibility.Visible;
        return false;
    }

    public override void PreViewData()
    {
    }

    public override void MoveToIOSDevice(bool isAll)
    {
    }
}
