/*
 * Builds a browsable folder tree from a file listing fetched over HTTP, and lets the view move
 * through it by opening folders and going back and forward. The constructor starts a background
 * thread that creates an HttpDocument for the menu item's address, subscribes to its document
 * events and runs a query. Each event is passed to the UI thread, where its path is split into
 * folder segments and merged into cacheFileList: folders are created along the way and files are
 * added as leaves. When the query returns, the root level becomes DataItems and the file count is
 * published on the menu item. OpenFloder and the back and forward commands then swap DataItems
 * between levels of the tree, keeping backwardList, forwardList and selectPathList in step so that
 * SelectPath and the button states follow.
 */
using System;
using AndroidTransfer.Converts.IconConvert;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Windows;
using System.Collections.Generic;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;
using System.Windows.Media;
using AndroidTransfer.Model;
using System.Collections.ObjectModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public class ARFileSystemViewModel : DetailManagerBase,IRefreshAndDel,IRenameAndCreate
    {

        #region Properity
        
        /// <summary>
        /// Created on the loading thread in LoadSystemFiles; its events are what fill the tree.
        /// </summary>
        private AdHttpCommLibrary.Communicate.Document.HttpDocument _httpDocument;
        /// <summary>
        /// Icon cache keyed by file extension, plus the single key "folder" shared by every folder,
        /// so IconExtractor runs once per distinct key. Keys are case-sensitive, so "jpg" and "JPG"
        /// are fetched separately.
        /// </summary>
        private Dictionary<string, ImageSource> allFileIcons = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Root level of the tree built by MatchFile, where each folder's Children holds the next
        /// level. It is only changed on the UI thread during loading, then copied into DataItems.
        /// </summary>
        private List<FolderItemViewModel> cacheFileList = new List<FolderItemViewModel>();
        #region View property
        private Visibility _titleViewVisibility = Visibility.Collapsed;
        public Visibility TitleViewVisibility
        {
            get
            { 
                return _titleViewVisibility;
            }
            set
            {
                _titleViewVisibility = value;
                OnPropertyChanged("TitleViewVisibility");
            }
        }
        private Visibility _gridViewVisibility;
        public Visibility GridViewVisibility
        {
            get
            {
                return _gridViewVisibility;
            }
            set
            {
                _gridViewVisibility = value;
                OnPropertyChanged("GridViewVisibility");
            }
        }

        /// <summary>
        /// CheckButtonEnable recomputes both enable flags after every navigation step.
        /// </summary>
        private bool _backwardButtonEnable;
        public bool BackwardButtonEnable
        {
            get { return _backwardButtonEnable; }
            set
            {
                _backwardButtonEnable = value;
                OnPropertyChanged("BackwardButtonEnable");
            }
        }
        private bool _forwardButtonEnable;
        public bool ForwardButtonEnable
        {
            get { return _forwardButtonEnable; }
            set
            {
                _forwardButtonEnable = value;
                OnPropertyChanged("ForwardButtonEnable");
            }
        }
        #endregion View property

        //tree item path list
        private List<string> selectPathList = new List<string>() { "\\" };

        //current select floder item
        private FolderItemViewModel _selectFloderItem;
        /// <summary>
        /// OpenFloder and forward set this to the folder now shown; back sets it to the folder
        /// being left, or null when returning to the root.
        /// </summary>
        public FolderItemViewModel SelectFloderItem
        {
            get { return _selectFloderItem; }
            set
            {
                _selectFloderItem = value;
                OnPropertyChanged("SelectFloderItem");
            }
        }

        /// <summary>
        /// Rebuilt by SetSelectPath from selectPathList, e.g. "\A\B" after opening A and then B.
        /// </summary>
        private string _selectPath = "\\";
        public string SelectPath
        {
            get { return _selectPath; }
            set
            {
                _selectPath = value;
                OnPropertyChanged("SelectPath");
            }
        }

        //all file items
        private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();
        /// <summary>
        /// The current listing: either the root of cacheFileList or one folder's Children. Some
        /// steps replace the collection, which raises the change notification, while others clear
        /// and refill the existing one.
        /// </summary>
        public ObservableCollection<FolderItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                base.OnPropertyChanged("DataItems");
            }
        }
       
        #region Backward Forward
        private ICommand _backwardCommand;
        public ICommand BackwardCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand that calls OnBackwardCommand
                // and ignores the command parameter.
                return new RelayCommand((p) =>
                {
                    OnBackwardCommand();
                });
            }
            set
            {
                _backwardCommand = value;
                OnPropertyChanged("BackwardCommand");
            }
        }

        private ICommand _forwardCommand;
        public ICommand ForwardCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand that calls OnForwardCommand.
                return new RelayCommand((p) =>
                {
                    OnForwardCommand();
                });
            }
            set
            {
                _forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        #endregion Backward Forward

        //store backward tmp
        private List<FolderItemViewModel> backwardList;

        //store forward tmp
        private List<FolderItemViewModel> forwardList;
        #endregion

        #region public method

        /// <summary>
        /// Loading starts at once on a background thread, so DataItems is still empty when the
        /// constructor returns.
        /// </summary>
        public ARFileSystemViewModel(MenuItemModel menuItem) : base(menuItem)
        {
            CreateNoDataControl();
            LoadSystemFiles();
        }

        private void LoadSystemFiles()
        {
            // CreateFileModel increments totalCount for each file, so it must be reset before a
            // new load.
            totalCount = 0;
            if (DataItems == null)
            {
                DataItems = new ObservableCollection<FolderItemViewModel>();
            }
            else
            {
                DataItems.Clear();
            }
            // Clearing the cache first keeps a repeated load from merging into the old tree.
            cacheFileList.Clear();
            new Thread(() =>
            {
                UpdateLoadDataProgress();
                IsDataLoading = Visibility.Visible;                    
                // Subscribing before Query makes sure events raised during the query reach the
                // handler.
                _httpDocument = new HttpDocument(menuItemModel.IPAddressPort);
                _httpDocument.DocumentChangedEvent += _adDocument_DocumentChangedEvent;
                _httpDocument.Query<List<HttpDocumentModel>>();

                // Reached once Query returns. Only folders can appear at the root level, because
                // MatchFile ignores paths that have no folder segment.
                IsDataLoading = Visibility.Collapsed;
                menuItemModel.IsLoadComplete = true;
                if (cacheFileList != null && cacheFileList.Count > 0)
                {
                    DataItems = new ObservableCollection<FolderItemViewModel>(cacheFileList);
                    
                    menuItemModel.CountVisibiliy = Visibility.Visible;
                    // CountNumber is the number of file models created; folders are not counted.
                    menuItemModel.CountNumber = totalCount;
                }
                else
                {
                    ShowNoDataView();
                }                   
            })
            { Name = "LoadFileSystemThreaad" }.Start();
        }

        void _adDocument_DocumentChangedEvent(HttpDocumentModel documentModel)
        {
            // Example: "/Music/Rock/song.mp3" splits into "", "Music", "Rock", "song.mp3". The
            // empty segment from the leading slash is dropped, and for a file its own name is
            // dropped too, leaving Music, Rock as the parent chain. A folder event keeps its own
            // name as the last segment.
            List<string> floder = documentModel.filePath.Split(new char[] { '/' }).ToList();
            if (floder != null && floder.Count > 0 && string.IsNullOrEmpty(floder[0]))
            {
                floder.RemoveAt(0);
            }
            if (documentModel.isFile && floder != null && floder.Count > 0)
            {
                floder.RemoveAt(floder.Count - 1);
            }
            if (cacheFileList != null && App.Current != null)
            {
                // Invoke blocks until MatchFile has finished on the UI thread, so the tree is only
                // ever changed there.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MatchFile(cacheFileList, floder, documentModel);
                }));
            }
        }

        /// <summary>
        /// Walks one level per call. It consumes the first segment of parentFloder (the caller's
        /// list is changed), descends into the matching item and, at the last segment, adds the
        /// file under that folder. A segment with no match creates the whole remaining chain
        /// through CreateFloder. Trace: with Music/Rock present, song.mp3 matches Music, recurses
        /// with Rock, matches it and is added to Rock.Children. An empty segment list adds nothing.
        /// </summary>
        private void MatchFile(List<FolderItemViewModel> floderList, List<string> parentFloder, HttpDocumentModel documentModel)
        {
            if (parentFloder.Count == 0)
            {
                return;
            }
            FolderItemViewModel floderItem = null;

            if (floderList != null)
            {
                floderItem = floderList.FirstOrDefault(p => p.TitleName == parentFloder[0]);
                // A folder event for a folder that already exists reaches neither inner branch, so
                // repeated folder events create no duplicates. A match whose Children is null also
                // leaves the tree unchanged.
                if (floderItem != null && floderItem.Children != null)
                {
                    parentFloder.RemoveAt(0);
                    if (parentFloder.Count > 0)
                    {
                        MatchFile(floderItem.Children, parentFloder, documentModel);
                        // Folders created during the recursion into an empty Children list come
                        // back with no Parent; they are linked here, and this folder is marked as
                        // having subfolders.
                        foreach (FolderItemViewModel child in floderItem.Children.Where(c => c.Parent == null))
                        {
                            child.Parent = floderItem;
                            floderItem.IsHasChildFloder = true;
                        }
                    }
                    else if (documentModel.isFile)
                    {
                        FolderItemViewModel fileItemModel = CreateFileModel(documentModel);
                        fileItemModel.Parent = floderItem;
                        if (floderItem.Children == null)
                        {
                            floderItem.Children = new List<FolderItemViewModel>();
                        }
                        floderItem.Children.Add(fileItemModel);
                    }
                }
                else if (floderItem == null)
                {
                    // Builds the rest of the chain in one step, e.g. Rock and then song.mp3 inside
                    // it, and returns the top folder of that chain.
                    floderItem = CreateFloder(parentFloder, documentModel);
                    // All items in one list share a parent, so the parent is copied from the first
                    // item. On an empty list it stays null here, and a calling MatchFile sets it.
                    if (floderList.Count > 0)
                    {
                        floderItem.Parent = floderList[0].Parent;
                        if (floderItem.Parent != null)
                        {
                            floderItem.Parent.IsHasChildFloder = true;
                        }
                    }
                    if (floderItem != null)
                    {
                        floderList.Add(floderItem);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively creates one nested folder per remaining segment, consuming the list, and
        /// puts the file in the deepest folder when the event is a file. It returns null only for a
        /// null or empty list. Inner folders get their Parent here; the caller must set the Parent
        /// of the returned top folder.
        /// </summary>
        private FolderItemViewModel CreateFloder(List<string> newFloderNameList, HttpDocumentModel documentModel)
        {
            if (newFloderNameList == null || newFloderNameList.Count == 0)
            {
                return null;
            }
            FolderItemViewModel floderItem = null;
            string name = newFloderNameList[0];
            floderItem = new FolderItemViewModel();
            floderItem.TitleName = name;
            floderItem.IsFolder = true;
            floderItem.Children = new List<FolderItemViewModel>();
            // Folders get a fixed type key; files get an extension-based ItemType instead.
            floderItem.ItemTypeKey = "Bookmark_id_6";

            // Every folder shares one icon, taken from the path of whichever event creates the
            // first folder.
            if (!allFileIcons.ContainsKey("folder"))
            {
                ImageSource imgSource = IconExtractor.GetIcon(documentModel.filePath, false, true);
                allFileIcons.Add("folder", imgSource);
            }
            floderItem.FolderItemIcon = allFileIcons["folder"];

            newFloderNameList.RemoveAt(0);
            if (newFloderNameList.Count > 0)
            {
                FolderItemViewModel new_floder = CreateFloder(newFloderNameList, documentModel);
                if (new_floder != null)
                {
                    new_floder.Parent = floderItem;
                    floderItem.Children.Add(new_floder);
                    floderItem.IsHasChildFloder = true;
                }
            }
            else if (documentModel.isFile)
            {
                FolderItemViewModel fileItemModel = CreateFileModel(documentModel);
                fileItemModel.Parent = floderItem;
                if (floderItem.Children == null)
                {
                    floderItem.Children = new List<FolderItemViewModel>();
                }
                floderItem.Children.Add(fileItemModel);
            }
            return floderItem;
        }

        private FolderItemViewModel CreateFileModel(HttpDocumentModel documentModel)
        {
            FolderItemViewModel fileItemModel = new FolderItemViewModel();
            fileItemModel.Extension = documentModel.extension;
            fileItemModel.Title = documentModel.displayName;
            // The time is a Unix-epoch timestamp converted by the shared helper. "hh" gives a
            // 12-hour hour with no AM/PM marker, so 14:05 appears as 02:05.
            fileItemModel.ModifyDate = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp1970(documentModel.time).ToString("MM/dd/yyyy hh:mm:ss");
            // This is the name MatchFile compares segments against; an empty extension gives a
            // trailing dot, e.g. "notes.".
            fileItemModel.TitleName = documentModel.displayName + "." + documentModel.extension;
            fileItemModel.FilePath = documentModel.filePath;
            fileItemModel.ItemByteLenth = documentModel.fileSize;
            fileItemModel.IsFolder = !documentModel.isFile;
            // An extension such as "pdf" becomes the type "PDF". Without an extension a fixed type
            // key is used and no icon is set.
            if (!string.IsNullOrEmpty(documentModel.extension))
            {
                fileItemModel.ItemType = documentModel.extension.ToUpper();
            }
            else
            {
                fileItemModel.ItemTypeKey = "MenuItem_id_81";
            }

            if (!string.IsNullOrEmpty(documentModel.extension) && !allFileIcons.ContainsKey(documentModel.extension))
            {
                ImageSource imgSource = IconExtractor.GetIcon(documentModel.filePath, false, false);
                allFileIcons.Add(documentModel.extension, imgSource);
            }
            if (!string.IsNullOrEmpty(documentModel.extension))
            {
                fileItemModel.FolderItemIcon = allFileIcons[documentModel.extension];
            }

            // Every file model adds one here, and the load publishes the total as CountNumber.
            totalCount++;

            return fileItemModel;
        }
        #endregion public method]

        #region not support

        /// <summary>
        /// These are operations this view does not offer: each override and interface member does
        /// nothing, reports zero selected items or returns false.
        /// </summary>
        public override void AddData() { }

        public override void AddToiTunes(bool isAllExport) { }

        public override void ExportToPC(bool isAllExport) { }

        public override void ImportToDevice() { }

        public override int GetSelectCount()
        {
            return 0;
        }

        public override bool SearchData(string searchContent) { return false; }

        public override void PreViewData() { }

        public override void MoveToIOSDevice(bool isAll) { }


        public bool Delete()
        {
            return false;
        }

        public void Refresh()
        {
        }

        public void RenameFile()
        {
        }

        public void CreateDir()
        {
        }
        #endregion not support

        #region Navigation cmd
        /// <summary>
        /// backwardList holds the chain of opened folders, with the current one last. Going back
        /// pops it, shows the listing it was opened from (its parent's Children, or the root cache
        /// for a top-level folder) and pushes it onto forwardList. Trace: after opening A and then
        /// B, back shows A's children with path "\A"; back again clears the path and shows the
        /// root.
        /// </summary>
        private void OnBackwardCommand()
        {

            if (backwardList != null && backwardList.Count > 0)
            {
                FolderItemViewModel model = backwardList.Last();
                DataItems.Clear();
                if (model.Parent == null)
                {
                    // Clearing the list also drops its initial "\" entry; SetSelectPath still
                    // gives "\" because it starts from the root.
                    selectPathList.Clear();
                    SelectFloderItem = null;
                    DataItems = new ObservableCollection<FolderItemViewModel>(cacheFileList);
                }
                else
                {
                    SelectFloderItem = model;
                    if (model.Parent.Children != null && model.Parent.Children.Count > 0)
                    {
                        foreach (FolderItemViewModel item in model.Parent.Children)
                        {
                            DataItems.Add(item);
                        }
                    }
                    else
                    {
                        ShowNoDataView();
                    }
                }
                if (forwardList == null)
                {
                    forwardList = new List<FolderItemViewModel>();
                }
                forwardList.Add(model);
                // The guard is needed because the root case above has already emptied the list.
                if (selectPathList.Count > 0)
                {
                    selectPathList.RemoveAt(selectPathList.Count - 1);
                }
                backwardList.Remove(model);
                SetSelectPath();
            }
            CheckButtonEnable();
        }

        /// <summary>
        /// The last entry in forwardList is the folder most recently backed out of, so forward
        /// reopens folders in the reverse of the order back left them. It shows that folder's
        /// children, pushes it onto backwardList again and adds its name back to the path.
        /// </summary>
        private void OnForwardCommand()
        {
            if (forwardList != null && forwardList.Count > 0)
            {
                FolderItemViewModel model = forwardList.Last();
                SelectFloderItem = model;
                DataItems.Clear();
                if (model.Children != null && model.Children.Count > 0)
                {
                    foreach (FolderItemViewModel item in model.Children)
                    {
                        DataItems.Add(item);
                    }
                }
                else
                {
                    ShowNoDataView();
                }

                if (backwardList == null)
                {
                    backwardList = new List<FolderItemViewModel>();
                }
                backwardList.Add(model);

                selectPathList.Add(model.TitleName);

                forwardList.Remove(model);
                SetSelectPath();
            }
            CheckButtonEnable();
        }
        #endregion

        #region public method
        /// <summary>
        /// Items that are not folders are ignored. Opening a folder starts a new branch, so any
        /// forward history is discarded.
        /// </summary>
        public void OpenFloder(FolderItemViewModel fileItemModel)
        {
            if (!fileItemModel.IsFolder)
            {
                return;
            }
            SelectFloderItem = fileItemModel;
            selectPathList.Add(SelectFloderItem.TitleName);
            if (backwardList == null)
            {
                backwardList = new List<FolderItemViewModel>();
            }
            backwardList.Add(fileItemModel);
            if (forwardList != null && forwardList.Count > 0)
            {
                forwardList.Clear();
            }

            DataItems.Clear();
            if (fileItemModel.Children != null && fileItemModel.Children.Count > 0)
            {
                // A new collection built from Children, so later clears of DataItems leave the
                // tree untouched.
                DataItems = new ObservableCollection<FolderItemViewModel>(fileItemModel.Children);
            }
            else
            {
                ShowNoDataView();
            }
            SetSelectPath();
            CheckButtonEnable();
        }
        #endregion public method

        #region private method

        private void ShowNoDataView()
        {

        }

        private void CheckButtonEnable()
        {

            if (backwardList != null && backwardList.Count > 0)
            {
                BackwardButtonEnable = true;
            }
            else
            {
                BackwardButtonEnable = false;
            }

            if (forwardList != null && forwardList.Count > 0)
            {
                ForwardButtonEnable = true;
            }
            else
            {
                ForwardButtonEnable = false;
            }
        }

        /// <summary>
        /// Rebuilds the display path with Path.Combine. The initial "\" segment is rooted, so
        /// combining it with "\" still gives "\"; then A and B give "\A\B".
        /// </summary>
        private void SetSelectPath()
        {
            SelectPath = "\\";
            foreach (string item in selectPathList)
            {
                SelectPath = Path.Combine(SelectPath, item);
            }
        }
        #endregion private method
    }
}
