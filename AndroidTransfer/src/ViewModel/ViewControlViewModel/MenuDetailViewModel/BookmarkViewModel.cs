/*
 * Drives the bookmark pane for one connected device. It reads every bookmark from a device service
 * into the flat AllBookmarks list and builds a lazily expanded folder tree in RootItems. It also
 * lists the non-folder entries of the selected folder in DisplayItems. Every device operation
 * follows the same steps: bind service.devicePod to the device found by the menu item's serial
 * number, open the bookmark service, act, then close it. Insert and a successful delete run on
 * worker threads and finish with Refresh, which reloads everything. Modify patches the edited item
 * in place instead. operateItemModel, set by SelectionChanged, is the shared target for adding,
 * editing and right-click deleting.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.Transfer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Factory;
using SyncLibrary.Parsers.Information.Model;
using SyncLibrary.Parsers.Information.Service;
using AndroidTransfer.ViewModel.WindowViewModel.DialogViewModel;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ToolsHelper.ResultData;
using ToolsHelper.RegisterInfo;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;


namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Feeds loading state, statistics and transfer progress into members it inherits from
    /// DetailManagerBase, such as IsDataLoading, totalCount, exportDatas and the OnTransfer
    /// notifications.
    /// </summary>
    public class BookmarkViewModel : DetailManagerBase, IRefreshAndDel
    {

        /// <summary>
        /// Raised from ToDeviceBookmarks each time the device service reports a bookmark as added;
        /// the bookmark name is passed on unchanged.
        /// </summary>
        public delegate void AddBookmarkHandler(string bookmarkName);
        public event AddBookmarkHandler AddBookmarkEvent;

        #region private members
        private ObservableCollection<BookmarkItemModel> _rootItems = new ObservableCollection<BookmarkItemModel>();
        /// <summary>
        /// Holds the single synthetic root folder that GetDatas rebuilds on each reload; deeper
        /// levels are filled on demand by GetChilren.
        /// </summary>
        public ObservableCollection<BookmarkItemModel> RootItems
        {
            get { return _rootItems; }
            set
            {
                _rootItems = value;
                OnPropertyChanged("RootItems");
            }

        }
        /// <summary>
        /// Flat list of every bookmark read from the device. Hierarchy exists only through each
        /// entry's ParentKeys, and an empty ParentKeys marks a top-level entry. It is replaced on
        /// each query, cleared at the start of a reload, and extended in place by InsertData.
        /// </summary>
        public List<SyncLibrary.Parsers.Information.Model.Bookmark> AllBookmarks = new List<SyncLibrary.Parsers.Information.Model.Bookmark>();
        /// <summary>
        /// Created once in the constructor and shared by every thread here; each use rebinds
        /// devicePod, opens the service and closes it again afterwards.
        /// </summary>
        private SyncLibrary.Parsers.Information.Interface.IServiceBookmark service;
        /// <summary>
        /// Deferred query over the checked DisplayItems, assigned by GetSelectCount and set back to
        /// null after an export.
        /// </summary>
        private IEnumerable<BookmarkItemModel> _selectTrackList;
        /// <summary>
        /// Node most recently passed to SelectionChanged. It is the parent for new bookmarks, the
        /// target of Modify and of a right-click delete, and it is set to null at the start of
        /// every reload.
        /// </summary>
        public BookmarkItemModel operateItemModel;
        /// <summary>
        /// Snapshot of DisplayItems taken on the first search. It stays non-null while a search is
        /// active and is discarded when the search text becomes empty.
        /// </summary>
        private List<BookmarkItemModel> CachesBookmark;
        private ICommand _importCommand;
        /// <summary>
        /// Last bookmark built by either Insert overload; reset to null at the start of each call.
        /// </summary>
        private Bookmark newBookmark;
        /// <summary>
        /// Handed to the no-data panel; each get builds a new command whose action opens the import
        /// dialog through AddData.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.AddData();
                });
            }
            set { _importCommand = value; }
        }

        /// <summary>
        /// Copied from DeleteData's argument so that the delete worker thread knows whether to
        /// delete only operateItemModel or every checked list item.
        /// </summary>
        private bool rightButtonDownDelete;
        private ObservableCollection<BookmarkItemModel> _displayItems = new ObservableCollection<BookmarkItemModel>();
        /// <summary>
        /// Right-hand list showing either the single selected bookmark or the non-folder children
        /// of the selected folder. Search, checked counts, export and toolbar delete all read from
        /// it.
        /// </summary>
        public ObservableCollection<BookmarkItemModel> DisplayItems
        {
            get { return _displayItems; }
            set
            {
                _displayItems = value;
                OnPropertyChanged("DisplayItems");
            }
        }
        #endregion
        /// <summary>
        /// Batch that InsertData sends to the device. AddData replaces it with the dialog's import
        /// result, while Insert clears it and adds one new bookmark.
        /// </summary>
        private List<Bookmark> _insertBookmarkList = new List<Bookmark>();

        /// <summary>
        /// The first load runs synchronously on the constructing thread. If the factory returns no
        /// service, nothing is loaded and the menu count is not set here.
        /// </summary>
        public BookmarkViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            service = InformationFactory.CreateServiceBookmark();
            // Shows the no-data panel, wired to the import command.
            this.CreateNoDataControl(ImportCommand);
            if (service != null)
            {
                GetDatas();
                // GetDatas sets the count only on the path where a query runs. This also covers
                // the other paths, where the list was emptied at the start of the reload and the
                // count becomes 0.
                if (AllBookmarks != null)
                {
                    this.menuItemModel.CountNumber = AllBookmarks.Count;
                }

            }
            // Re-reads the root node caption whenever the language changes; the handler is
            // attached once per view model instance.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotification_UpdateLanguageEvent);
        }

        #region void
        /// <summary>
        /// Only root nodes carry a localized caption. Every other node shows its device-supplied
        /// name and is left untouched.
        /// </summary>
        private void RadioNotification_UpdateLanguageEvent()
        {
            if (RootItems != null && RootItems.Count > 0)
            {
                for (int i = 0; i < RootItems.Count; i++)
                {
                    RootItems[i].Name = LanguageResManager.GetResourceValue("Bookmark_id_1");//Bookmark
                }
            }
        }

        /// <summary>
        /// Full reload used by the constructor and by Refresh. It clears the bound collections on
        /// the dispatcher, shows the loading state and queries the device. It then rebuilds the
        /// root node and statistics before signalling completion. Without a WPF application it
        /// returns immediately, before any of this.
        /// </summary>
        private void GetDatas()
        {
            if (Application.Current == null)
            {
                return;
            }
            // The clears go through the dispatcher because GetDatas also runs on Refresh's worker
            // thread, and these collections are bound to the view.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.RootItems.Clear();
                this.DisplayItems.Clear();
                if (this.AllBookmarks != null)
                {
                    this.AllBookmarks.Clear();
                }
                this.operateItemModel = null;//先将要操作的对象清空，防止在获取数据完毕前向选择了对象，添加删除等操作
            }));

            // The loading indicator stays shown and the tool buttons stay disabled until the end
            // of this method.
            this.IsDataLoading = Visibility.Visible;
            this.SetDetailToolsBtnEnable(false);
            this.UpdateLoadDataProgress();
            // Rebinds the shared service to the current device object before every open, and
            // stores the same object in _ipod.
            service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
            _ipod = service.devicePod;

            // If the service cannot be opened, nothing is queried and AllBookmarks stays as the
            // list emptied above, so the view shows no data.
            if (service.OpenBookmarkService())
            {
                // Bookmarks are read only when CheckICloudIsOpen returns true, which means
                // CheckBookmarkValid returned false. Otherwise the iCloud notice is made visible
                // and the list stays empty.
                if (this.CheckICloudIsOpen())
                {
                    this.menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                    try
                    {
                        LogMessager.WriteInfo("Query bookmark from service");
                        // An exception leaves the emptied list in place. A null return makes
                        // AllBookmarks null, which the later steps guard against and count as 0.
                        this.AllBookmarks = service.QueryBookmarks();
                        if (this.AllBookmarks != null)
                        {
                            LogMessager.WriteInfo("Query bookmark from service end .count:" + AllBookmarks.Count.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Query Device Bookmarks Is Error. Exception:" + ex.Message);
                    }

                    this.menuItemModel.IsBtnEnabled = true;
                    this.menuItemModel.CountNumber = this.AllBookmarks != null ? this.AllBookmarks.Count : 0;
                }
                else
                {
                    this.menuItemModel.IcloudVisibiliy = Visibility.Visible;
                }
            }
            // Reached on every path, including when opening the service failed.
            service.CloseBookmarkService();
            // A null list changes neither state, so the no-data panel keeps whatever it showed
            // before.
            if (this.AllBookmarks != null)
            {
                if (this.AllBookmarks.Count == 0)
                {
                    this.IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.IsHasData = System.Windows.Visibility.Collapsed;
                }
            }

            // Runs after the service is closed, because building the tree needs only the in-memory
            // AllBookmarks.
            InitRootItemModel();

            this.StatisticalData();
            this.IsDataLoading = Visibility.Collapsed;
            this.SetDetailToolsBtnEnable(true);
            this.LoadComplete();
        }

        /// <summary>
        /// Creates the synthetic root folder on the dispatcher thread. If any top-level bookmark
        /// exists, it adds one empty placeholder child so the tree shows an expander, and
        /// GetChilren later replaces it with real nodes. Example: entries whose ParentKeys counts
        /// are 0, 1 and 0 still give the root a single placeholder.
        /// </summary>
        private void InitRootItemModel()
        {
            BookmarkItemModel rootModel = null;
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                rootModel = new BookmarkItemModel()
                {
                    IsFolder = true,
                    IsRoot = true,
                    Key = "root",
                    Name = LanguageResManager.GetResourceValue("Bookmark_id_1"),//Bookmark
                };
            }));
            if (this.AllBookmarks != null && this.AllBookmarks.Count > 0)
            {
                // Top-level entries are those with no parent keys, the same test GetChilren uses
                // for the root.
                List<Bookmark> rootBookmarks = AllBookmarks.FindAll(b => b.ParentKeys.Count == 0);//获取根目录
                if (rootBookmarks != null && rootBookmarks.Count > 0)
                {
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        rootModel.Children.Add(new BookmarkItemModel());
                    }));
                }
            }

            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The root is added only after it is fully built, so the view never sees it
                // without its placeholder.
                this.RootItems.Add(rootModel);
                rootModel.IsExpanded = true;
            }));

        }

        /// <summary>
        /// Fills a folder node's Children from AllBookmarks, replacing any placeholder. The root
        /// receives the entries with no parent keys. Any other folder receives every entry whose
        /// ParentKeys contains its Key, so an entry listing two parents appears under both. Null
        /// and non-folder models are ignored.
        /// </summary>
        public void GetChilren(BookmarkItemModel model)
        {
            if (model == null)
            {
                return;
            }
            if (!model.IsFolder)
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing first removes the placeholder and prevents duplicates when the same
                // folder is loaded again.
                model.Children.Clear();
            }));

            if (this.AllBookmarks != null && this.AllBookmarks.Count > 0)
            {
                List<Bookmark> children = null;
                if (model.IsRoot)
                {
                    children = AllBookmarks.FindAll(b => b.ParentKeys.Count == 0);//获取根目录
                }
                else
                {
                    // Matching is by Key, not name, so folders with the same name keep separate
                    // contents.
                    children = AllBookmarks.FindAll(p => p.ParentKeys.Contains(model.Key));
                }

                if (children != null && children.Count > 0)
                {
                    // Folders sort before bookmarks, because true ranks above false in descending
                    // order, and each group is then sorted by name. Example: link A, folder C and
                    // folder B become folder B, folder C, link A.
                    children = children.OrderByDescending(b => b.IsFolder).ThenBy(b => b.Name).ToList();
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in children)
                        {
                            BookmarkItemModel modelChildren = new BookmarkItemModel()
                            {
                                ServiceBookmarks = item,
                                IsFolder = item.IsFolder,
                                Key = item.Key,
                                Name = item.Name,
                                Url = item.Url,
                                Parent = model,
                            };
                            // A child folder gets a placeholder only if it has children of its
                            // own, so empty folders show no expander. This costs one scan of the
                            // whole list per child folder.
                            if (modelChildren.IsFolder)
                            {
                                List<Bookmark> folderChildren = AllBookmarks.FindAll(p => p.ParentKeys.Contains(item.Key));
                                if (folderChildren != null && folderChildren.Count > 0)
                                {
                                    modelChildren.Children.Add(new BookmarkItemModel());
                                }
                            }
                            model.Children.Add(modelChildren);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread so that loading children does not block the UI. It records the
        /// model as operateItemModel, then lists either the single bookmark itself or the
        /// non-folder children of the folder.
        /// </summary>
        public void SelectionChanged(BookmarkItemModel model)
        {
            if (Application.Current == null)
            {
                return;
            }
            new Thread(new ThreadStart(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Set even when model is null, which clears the target for later add, edit and
                    // right-click delete actions.
                    operateItemModel = model;
                    DisplayItems.Clear();
                }));
                if (model == null)
                {
                    return;
                }
                if (!model.IsFolder)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DisplayItems.Add(model);
                    }));
                    return;//非文件夹，直接在视图上展示
                }
                // A collapsed folder is reloaded so any placeholder is replaced by real nodes
                // before listing; an expanded folder's current children are used as they are.
                if (!model.IsExpanded)
                {
                    GetChilren(model);
                }

                // Only non-folder children are listed; subfolders stay in the tree only.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (model.Children.Count > 0)
                    {
                        foreach (var item in model.Children)
                        {
                            if (!item.IsFolder)
                            {
                                DisplayItems.Add(item);
                            }
                        }
                    }
                }));

            })) { Name = "BookmarkThread" }.Start();

        }

        /// <summary>
        /// Must be called while the service is open; it returns the inverse of CheckBookmarkValid.
        /// </summary>
        private bool CheckICloudIsOpen()
        {
            if (!service.CheckBookmarkValid())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports only non-folder bookmarks, with 0 as the second figure. Example: 3 folders and 5
        /// links report 5. The no-data panel depends on the full count, so a device that holds only
        /// folders hides the panel while reporting 0.
        /// </summary>
        private void StatisticalData()
        {
            List<Bookmark> specificBookmarks = null;
            if (AllBookmarks != null && AllBookmarks.Count > 0)
            {
                specificBookmarks = AllBookmarks.FindAll(b => !b.IsFolder);
            }
            int specificBookmarksCount = specificBookmarks == null ? 0 : specificBookmarks.Count;

            this.StatisticalDatas(specificBookmarksCount, 0);
            if (this.AllBookmarks != null)
            {
                if (this.AllBookmarks.Count == 0)
                {
                    this.IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.IsHasData = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens the import dialog modally, passing the device serial through Tag. On OK with a
        /// non-null result, the imported bookmarks become the insert batch, and they are then
        /// written to the device by InsertData.
        /// </summary>
        public override void AddData()
        {
            LogMessager.WriteInfo("AddData method start.Add bookmark");
            ImportBookmarkViewModel windowModel = new ImportBookmarkViewModel();
            ImportBookmarkWindow window = new ImportBookmarkWindow();
            window.DataContext = windowModel;
            if (ProgramCaches.getInstence().MainWindowObject != null)
            {
                window.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.Tag = this.menuItemModel.SerialNo;
            window.ShowDialog();
            if (window.DialogResult == true && windowModel.AllInsertedBookmark != null)
            {
                this._insertBookmarkList = windowModel.AllInsertedBookmark;
                // Only when the import is not from a browser and a non-root node is selected are
                // the items reparented to that node. In all other cases they keep the parent keys
                // the dialog gave them.
                if (!windowModel.IsImportFromBrowser && this.operateItemModel != null && !this.operateItemModel.IsRoot)
                {
                    foreach (var item in this._insertBookmarkList)
                    {
                        // Each item gets a new single-entry list, which replaces any parents it
                        // already had rather than adding to them.
                        List<string> key = new List<string>();
                        key.Add(this.operateItemModel.Key);
                        item.ParentKeys = key;
                    }
                }
                this.InsertData();
            }
        }

        public override void AddToiTunes(bool isAllExport)
        {

        }

        /// <summary>
        /// Writes the chosen non-folder bookmarks to a file in the category's export folder. The
        /// counters are reset first. An empty selection returns silently, and a folder that cannot
        /// be created is reported as (-1, -1). The success count from the generator is reported
        /// against the totalCount set by GetOperationItems.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            this.isCreateFloderSuccess = true;
            this.copySize = 0;
            this.totalSize = 0;
            this.successCount = 0;

            //先获取需要传输的数据内容
            List<BookmarkItemModel> operationItems = this.GetOperationItems(isAllExport);
            if (operationItems == null || operationItems.Count() == 0)
            {
                return;
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", this.menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));
            //创建传输目录，返回传输目录
            string exportPath = SingleTransfer.GetInstance().GetExportPath(this.menuItemModel.ItemCategory);
            if (string.IsNullOrEmpty(exportPath))
            {
                this.isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }

            this.exportDatas = new ExportBookmarksGenerateFile();
            this.exportDatas.ExportFolder = exportPath;
            this.exportDatas.childBookmarks = operationItems;
            this.exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            this.exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            // The Safari bookmark recovery format setting chooses the output: exactly ".csv" gives
            // CSV, and any other value gives HTML.
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.SafariBookmark) == ".csv")
            {
                this.exportDatas.CreateCsvMethod();
            }
            else
            {
                this.exportDatas.CreateHtmlMethod();
            }

            // Read after the Create call returns, so the count covers the whole run.
            this.successCount = this.exportDatas.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
            this.OnTransferCountEvent(successCount, totalCount);

            this.RecoveryInitStatus();
            this._selectTrackList = null;

        }

        /// <summary>
        /// Progress is successes divided by totalCount. Example: 3 of 12 gives 0.25. This handler
        /// is attached only after GetOperationItems returned a non-empty list, so totalCount is at
        /// least 1.
        /// </summary>
        void exportDatas_TransferResultEvent(double successCount)
        {
            double proValue = (double)successCount / (double)this.totalCount;
            this.OnTransferProgressEvent(proValue);
        }
        /// <summary>
        /// Passes the name of the file being written on to the base class notification unchanged.
        /// </summary>
        void exportDatas_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds one folder or one bookmark, as the caller chooses, under the selected node. It does
        /// nothing unless that node is a folder. A folder needs a title; a bookmark needs a title
        /// and text in the URL box. The title goes through Tools.CorrectFileName. When the root is
        /// selected, the new entry gets no parent keys and lands at the top level.
        /// </summary>
        public void Insert(bool folder)
        {
            this.newBookmark = null;
            if (operateItemModel != null && operateItemModel.IsFolder)
            {
                AddBookmarkWindow bookWindow = new AddBookmarkWindow(folder);
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    bookWindow.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                    bookWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                bookWindow.Tag = this.menuItemModel.SerialNo;
                bookWindow.ShowDialog();

                if (bookWindow.Result)
                {
                    var isInputValid = true;
                    if (folder && string.IsNullOrEmpty(bookWindow.Bookmark_Title))
                    {
                        isInputValid = false;
                    }
                    else if (!folder)
                    {
                        if (string.IsNullOrEmpty(bookWindow.Bookmark_Title) 
                            || string.IsNullOrEmpty(bookWindow.url_infor.Text))
                        {
                            isInputValid = false;
                        }
                    }
                    if (isInputValid)
                    {
                        string fileName = Tools.CorrectFileName(bookWindow.Bookmark_Title);

                        if (operateItemModel.IsRoot)
                        {
                            this.newBookmark = this.CreateBookmark(fileName, bookWindow.Bookmark_Url, folder, null);
                        }
                        else
                        {
                            this.newBookmark = this.CreateBookmark(fileName, bookWindow.Bookmark_Url, folder, operateItemModel.Key);
                        }

                        // CreateBookmark returns null for a bookmark whose Bookmark_Url is empty,
                        // which ends the call without inserting anything.
                        if (this.newBookmark != null)
                        {
                            this._insertBookmarkList.Clear();
                            this._insertBookmarkList.Add(newBookmark);
                            this.InsertData();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as Insert(bool), except that the dialog decides whether a folder is created;
        /// its IsFolder value is read after the dialog closes.
        /// </summary>
        public void Insert()
        {
            this.newBookmark = null;
            if (operateItemModel != null && operateItemModel.IsFolder)
            {
                bool folder = false;
                AddBookmarkWindow bookWindow = new AddBookmarkWindow();
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    bookWindow.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                    bookWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                bookWindow.Tag = this.menuItemModel.SerialNo;
                bookWindow.ShowDialog();
                folder = bookWindow.IsFolder;
                if (bookWindow.Result)
                {
                    var isInputValid = true;
                    if (folder && string.IsNullOrEmpty(bookWindow.Bookmark_Title))
                    {
                        isInputValid = false;
                    }
                    if (!folder)
                    {
                        if (string.IsNullOrEmpty(bookWindow.Bookmark_Title) 
                            || string.IsNullOrEmpty(bookWindow.url_infor.Text))
                        {
                            isInputValid = false;
                        }
                    }
                    if (isInputValid)
                    {
                        string fileName = Tools.CorrectFileName(bookWindow.Bookmark_Title);

                        if (operateItemModel.IsRoot)
                        {
                            this.newBookmark = this.CreateBookmark(fileName, bookWindow.Bookmark_Url, folder, null);
                        }
                        else
                        {
                            this.newBookmark = this.CreateBookmark(fileName, bookWindow.Bookmark_Url, folder, operateItemModel.Key);
                        }
                        if (this.newBookmark != null)
                        {
                            this._insertBookmarkList.Clear();
                            this._insertBookmarkList.Add(newBookmark);
                            this.InsertData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends _insertBookmarkList to the device on a worker thread, appends it to AllBookmarks,
        /// updates the statistics, and then always calls Refresh. The insert is skipped when
        /// operateItemModel is null, which is the state right after a reload.
        /// </summary>
        private void InsertData()
        {
            if (service == null)
            {
                return;
            }
            Thread t = new Thread(new ThreadStart(() =>
            {
                service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
                if (service.OpenBookmarkService() && this.operateItemModel != null)
                {
                    service.InsertBookmarks(this._insertBookmarkList);
                    if (this.AllBookmarks != null)
                    {
                        // Appending keeps the counts current until Refresh replaces the list with
                        // the device's data.
                        this.AllBookmarks.AddRange(this._insertBookmarkList);
                    }
                    this.StatisticalData();
                }
                service.CloseBookmarkService();

                this.Refresh();
            }));
            t.Start();
            t.Name = "BookmarkServiceAddThread";
        }

        /// <summary>
        /// Builds a bookmark that is not yet on the device. An empty parentKey leaves ParentKeys
        /// empty, which means top level. A non-folder without a URL yields null, and a folder never
        /// receives a URL.
        /// </summary>
        public Bookmark CreateBookmark(string bookmarkTitle, string bookmarkUrl, bool isFolder, string parentKey)
        {
            Bookmark newBookmark = new Bookmark();
            newBookmark.Name = bookmarkTitle;
            if (!string.IsNullOrEmpty(parentKey))
            {
                newBookmark.ParentKeys.Add(parentKey);
            }
            if (!isFolder)
            {
                newBookmark.Url = bookmarkUrl;
            }
            if (!isFolder && string.IsNullOrEmpty(bookmarkUrl))
            {
                return null;//url 为null且是文件时撤销并返回
            }
            newBookmark.IsFolder = isFolder;
            bool isRepeat = false;
            // Draws keys from Bookmark.GetBookmarkKey until one matches no key in AllBookmarks. A
            // null list counts as empty, so the first key drawn is accepted.
            do
            {
                isRepeat = false;
                newBookmark.Key = Bookmark.GetBookmarkKey();
                foreach (var item in AllBookmarks ?? new List<Bookmark>())
                {
                    if (item.Key == newBookmark.Key)
                    {
                        isRepeat = true;
                        break;
                    }
                }
            }
            while (isRepeat);
            return newBookmark;
        }

        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// Edits the selected node in place, and only when it is backed by a device bookmark, which
        /// the synthetic root is not. A folder needs a non-empty title that differs from the old
        /// one. A bookmark needs both boxes filled and a changed title or URL. The corrected title
        /// and the URL are written to the device object, and ModifyData sends it.
        /// </summary>
        public void Modify()
        {
            if (operateItemModel != null && operateItemModel.ServiceBookmarks != null)
            {
                AddBookmarkWindow addbm = new AddBookmarkWindow(operateItemModel.IsFolder, operateItemModel.Name, operateItemModel.Url);
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    addbm.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                    addbm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                addbm.Tag = this.menuItemModel.SerialNo;
                addbm.ShowDialog();
                if (addbm.Result)
                {
                    var isValidChange = true;
                    if (operateItemModel.IsFolder)
                    {
                        if (string.IsNullOrEmpty(addbm.Bookmark_Title))
                        {
                            isValidChange = false;
                        }
                        else if (addbm.Bookmark_Title == operateItemModel.Name)
                        {
                            isValidChange = false;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(addbm.Bookmark_Title)
                            || string.IsNullOrEmpty(addbm.url_infor.Text))
                        {
                            isValidChange = false;
                        }
                        else if (addbm.Bookmark_Title == operateItemModel.Name 
                            && addbm.Bookmark_Url == operateItemModel.Url)
                        {
                            isValidChange = false;
                        }
                    }
                    if (isValidChange)
                    {
                        string fileName = Tools.CorrectFileName(addbm.Bookmark_Title);
                        operateItemModel.ServiceBookmarks.Name = fileName;
                        operateItemModel.ServiceBookmarks.Url = addbm.Bookmark_Url;
                        this.ModifyData();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the edited device object on a worker thread, then copies its name and URL back
        /// onto the tree item through the dispatcher. No full reload follows.
        /// </summary>
        private void ModifyData()
        {
            if (service != null)
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
                    if (service.OpenBookmarkService() && operateItemModel != null && operateItemModel.ServiceBookmarks != null)
                    {
                        List<Bookmark> modifyList = new List<Bookmark>();
                        modifyList.Add(operateItemModel.ServiceBookmarks);
                        service.ModifyBookmarks(modifyList);
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            operateItemModel.Name = operateItemModel.ServiceBookmarks.Name;
                            operateItemModel.Url = operateItemModel.ServiceBookmarks.Url;
                        }));
                    }
                    service.CloseBookmarkService();
                }));
                t.Start();
            }
        }

        /// <summary>
        /// Always returns true, because the confirmation and the deletion both finish after this
        /// call and their outcome is not reported back.
        /// </summary>
        public bool Delete()
        {
            this.DeleteData(false);
            return true;
        }

        /// <summary>
        /// Asks for confirmation and starts a delete. From the toolbar it needs at least one
        /// checked list item and picks the singular or plural prompt by count. With nothing checked
        /// it shows a hint and stops. A right-click delete always asks the singular question about
        /// operateItemModel.
        /// </summary>
        public void DeleteData(bool rightButtonDownDelete)
        {
            bool existWaitingDelete = false;
            string msg = "";
            this.rightButtonDownDelete = rightButtonDownDelete;
            if (!rightButtonDownDelete)//顶部删除和右击删除操作有差异
            {
                List<BookmarkItemModel> operationItems = GetSelectedItems();
                if (operationItems != null && operationItems.Count > 0)
                {
                    if (operationItems.Count == 1)
                    {
                        msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");//Are you sure to delete the selected item ?
                    }
                    else
                    {
                        msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");//Are you sure to delete these selected %1 items?
                    }
                    existWaitingDelete = true;
                }
                else
                {
                    // The no-data wording is used when the list is empty; otherwise the user is
                    // simply asked to select something.
                    if (this.IsHasData == Visibility.Visible)
                    {
                        ToolsHelperView.OpenConfirmWindow(
                           string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"),
                           ToolsHelperView.MatchNoDataItemName(this.menuItemModel.ItemCategory)),
                           ButtonType.Ok, false, string.Empty, ImageType.Alert);//Please select %1 first!
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(
                            LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),//please select
                            ButtonType.Ok, false, string.Empty, ImageType.Alert);
                    }

                    existWaitingDelete = false;
                }
            }
            else
            {
                //不是从顶部的删除，也不存在展示内容
                msg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");//Are you sure to delete the selected item ?
                existWaitingDelete = true;
            }
            if (existWaitingDelete)
            {
                // Only a Yes answer starts the device work; No leaves everything unchanged.
                if (ToolsHelperView.OpenConfirmWindow(msg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    this.OnDeleteDataEvent();
                }
            }
        }

        /// <summary>
        /// Deletes on a worker thread, re-reading the checked items after confirmation. A
        /// right-click removes only operateItemModel's bookmark; otherwise every checked item that
        /// has a device bookmark goes in one call. If the service cannot be opened, each checked
        /// item is recorded as failed. Only a true result triggers Refresh.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            if (service == null)
            {
                return;
            }
            Thread t = new Thread(new ThreadStart(() =>
            {
                List<BookmarkItemModel> operationItems = GetSelectedItems();
                bool result = false;
                service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
                if (service.OpenBookmarkService())
                {
                    if (rightButtonDownDelete)
                    {
                        if (operateItemModel != null && operateItemModel.ServiceBookmarks != null)
                        {
                            List<Bookmark> bookmarksToBeDeleted = new List<Bookmark>();
                            bookmarksToBeDeleted.Add(operateItemModel.ServiceBookmarks);
                            result = this.service.DeleteBookmarks(bookmarksToBeDeleted);
                        }
                    }
                    else
                    {
                        result = false;
                        if (operationItems != null && operationItems.Count > 0)
                        {
                            // Items without a backing device bookmark are left out of the batch.
                            List<Bookmark> bookmarksToBeDeleted = operationItems.Where(b => b.ServiceBookmarks != null)
                                .Select(b => b.ServiceBookmarks).ToList();
                            result = this.service.DeleteBookmarks(bookmarksToBeDeleted);
                        }
                    }

                }
                else if (operationItems != null)
                {
                    foreach (var item in operationItems)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(item.Name, "MSG_COM_Delete_Failed");//Delete Failed.
                    }
                }

                service.CloseBookmarkService();
                if (result)
                {
                    this.Refresh();
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Inserts a prepared list synchronously on the calling thread. The completion handler is
        /// attached only around InsertBookmarks, so AddBookmarkEvent fires only for bookmarks added
        /// during this call.
        /// </summary>
        public void ToDeviceBookmarks(List<Bookmark> insertedBookmark)
        {
            if (service != null)
            {
                service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
                if (service.OpenBookmarkService())
                {
                    Service_Bookmark sb = service.getBookmarkObject() as Service_Bookmark;
                    sb.AddBoomarkCompleteEvent += this.serviceBookmark_AddBoomarkCompleteEvent; 
                    service.InsertBookmarks(insertedBookmark);
                    sb.AddBoomarkCompleteEvent -= this.serviceBookmark_AddBoomarkCompleteEvent;
                }
                service.CloseBookmarkService();
            }
        }
        private void serviceBookmark_AddBoomarkCompleteEvent(string bookmarkName)
        {
            if (AddBookmarkEvent != null)
            {
                AddBookmarkEvent(bookmarkName);
            }
        }

        /// <summary>
        /// Runs GetDatas on its own named thread, so the caller returns before the reload finishes.
        /// </summary>
        public void Refresh()
        {
            new Thread(new ThreadStart(() =>
            {
                this.GetDatas();//修改完后重新获取数据
            })) { Name = "BookmarkRefreshThread" }.Start();
        }
        /// <summary>
        /// 获取当前选中数，去掉所有无效数据及文件夹
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Counts the checked items in DisplayItems. The query is kept in _selectTrackList and
            // is evaluated again on each Count call.
            if (this.DisplayItems == null || this.DisplayItems.Count == 0)
            {
                return 0;
            }
            _selectTrackList = this.DisplayItems.Where(m => m.IsSelected == true);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }

        /// <summary>
        /// 获取传输的记录
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        private List<BookmarkItemModel> GetOperationItems(bool isAllItem)
        {
            // For all items, it converts every non-folder in AllBookmarks into a new item model
            // without a Parent; otherwise it takes the checked DisplayItems. When the software is
            // unregistered, the list is cut to FreeItems and IsExceedLimit is set. Example: 30
            // items with a limit of 20 keep the first 20.
            List<BookmarkItemModel> selectItems = null;
            if (isAllItem)
            {
                List<BookmarkItemModel> allItems = new List<BookmarkItemModel>();
                if (AllBookmarks != null && AllBookmarks.Count > 0)
                {
                    foreach (var item in AllBookmarks)
                    {
                        BookmarkItemModel itemModel = new BookmarkItemModel()
                        {
                            ServiceBookmarks = item,
                            IsFolder = item.IsFolder,
                            Key = item.Key,
                            Name = item.Name,
                            Url = item.Url
                        };
                        if (!itemModel.IsFolder)
                        {
                            allItems.Add(itemModel);
                        }
                    }
                }
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programValidTools = ProgramValidTools.getInstance();
                    if (allItems.Count > programValidTools.FreeItems)
                    {
                        programValidTools.IsExceedLimit = true;
                        selectItems = allItems.GetRange(0, programValidTools.FreeItems);
                    }
                    else
                    {
                        selectItems = allItems;
                    }
                }
                else
                {
                    selectItems = allItems;
                }
            }
            else
            {
                List<BookmarkItemModel> selectedItems = DisplayItems.Where(m => m.IsSelected == true).ToList();
                if (selectedItems != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools programValidTools = ProgramValidTools.getInstance();
                        if (selectedItems.Count() > programValidTools.FreeItems)
                        {
                            programValidTools.IsExceedLimit = true;
                            selectItems = new List<BookmarkItemModel>(selectedItems).GetRange(0, programValidTools.FreeItems);
                        }
                        else
                        {
                            selectItems = selectedItems;
                        }
                    }
                    else
                    {
                        selectItems = selectedItems;
                    }
                }
            }
            // totalCount is updated only when a non-empty list is returned; an empty result gives
            // null and leaves totalCount unchanged.
            if (selectItems != null && selectItems.Count() > 0)
            {
                this.totalCount = selectItems.Count();
                LogMessager.WriteInfo(" Total Count:" + this.totalCount);
                return selectItems.ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is checked or the list is empty.
        /// </summary>
        public List<BookmarkItemModel> GetSelectedItems()
        {
            if (DisplayItems != null && DisplayItems.Count > 0)
            {
                IEnumerable<BookmarkItemModel> selectedItems = DisplayItems.Where(n => n.IsSelected == true);
                if (selectedItems != null && selectedItems.Count() > 0)
                {
                    return selectedItems.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the service only for this check. The result is true when CheckBookmarkValid
        /// returned true, and false when the service cannot be opened.
        /// </summary>
        public bool IsiCloudRelevance()
        {
            bool isRelevance = false;
            service.devicePod = CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);
            if (service.OpenBookmarkService())
            {
                if (this.CheckICloudIsOpen())
                {
                    isRelevance = false;
                }
                else
                {
                    isRelevance = true;
                }
            }
            service.CloseBookmarkService();
            return isRelevance;
        }
        #endregion
        /// <summary>
        /// 搜索数据
        /// </summary>
        /// <param name="searchContent"></param>
        /// <returns></returns>
        public override bool SearchData(string searchContent)
        {
            // The first search snapshots the current list, and every later search filters that
            // snapshot rather than the already narrowed list.
            if (CachesBookmark == null)
            {
                CachesBookmark = DisplayItems.ToList();
            }
            if (Application.Current == null)
            {
                return false;
            }
            // Empty text restores the snapshot and sets the no-data panel from the restored count.
            if (string.IsNullOrEmpty(searchContent))//没有搜索内容展示全部数据
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DisplayItems.Clear();
                        foreach (var item in CachesBookmark)
                        {
                            DisplayItems.Add(item);
                        }
                        // Discarding the snapshot makes the next search take a new one from the
                        // restored list.
                        CachesBookmark.Clear();
                        CachesBookmark = null;
                        if (DisplayItems.Count > 0)
                        {
                            IsHasData = Visibility.Collapsed;

                        }
                        else
                        {
                            IsHasData = Visibility.Visible;
                        }
                    }));

                }
                return true;
            }
            // Case-insensitive substring match on Name. Example: "new" matches "News" and "Renew".
            List<BookmarkItemModel> searchBookmarks = CachesBookmark.FindAll(b => b.Name.ToLower().Contains(searchContent.ToLower()));

            if (searchBookmarks != null && searchBookmarks.Count > 0)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DisplayItems.Clear();
                        foreach (var item in searchBookmarks)
                        {
                            DisplayItems.Add(item);
                        }
                    }));
                }
            }
            else
            {
                DisplayItems.Clear();
            }
            // Returns true when at least one item is shown, and shows the no-data panel otherwise.
            if (DisplayItems != null && DisplayItems.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
                return false;
            }
        }

        /// <summary>
        /// Prepares bookmarks for copying into another device's view model. For all items it
        /// returns this device's whole list unchanged. Selected items are first trimmed to the free
        /// limit when the software is unregistered. They are then grouped under a target folder
        /// named after the first item's parent.
        /// </summary>
        public List<Bookmark> GetToDeviceBookmarkContent(bool isAllItem, BookmarkViewModel targetBookmark)
        {
            if (isAllItem)
            {
                if (AllBookmarks != null && AllBookmarks.Count > 0)
                {
                    return AllBookmarks;
                }
                return null;
            }
            else
            {
                IEnumerable<BookmarkItemModel> selectItems = this.GetSelectedItems();
                if (selectItems == null)
                {
                    return null;
                }
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programValidTools = ProgramValidTools.getInstance();
                    if (selectItems.Count() > programValidTools.FreeItems)
                    {
                        programValidTools.IsExceedLimit = true;
                        selectItems = new List<BookmarkItemModel>(selectItems).GetRange(0, programValidTools.FreeItems);
                    }
                }
                if (selectItems != null && selectItems.Count() > 0)
                {
                    // Only the first item's parent is used; if that item has no Parent, nothing is
                    // returned.
                    BookmarkItemModel bookmarkParent = selectItems.First().Parent;
                    if (bookmarkParent == null)
                    {
                        return null;
                    }
                    List<Bookmark> targetBookmarks = new List<Bookmark>();
                    Bookmark findBookmark = null;
                    if (targetBookmark.AllBookmarks != null && targetBookmark.AllBookmarks.Count > 0)
                    {
                        // Matched by name alone across the whole target list; the first match is
                        // reused as the container.
                        findBookmark = targetBookmark.AllBookmarks.Find(r => r.Name == bookmarkParent.Name);
                    }
                    // Without a match, a new top-level folder is created and placed first in the
                    // result, so it reaches the device before its children.
                    if (findBookmark == null)
                    {
                        findBookmark = this.CreateBookmark(bookmarkParent.Name, null, true, null);
                        targetBookmarks.Add(findBookmark);
                    }


                    foreach (var item in selectItems)
                    {
                        if (item.ServiceBookmarks != null)
                        {
                            Bookmark newBookmark = new Bookmark();
                            newBookmark.Name = item.ServiceBookmarks.Name;
                            newBookmark.Url = item.ServiceBookmarks.Url;
                            newBookmark.IsFolder = item.ServiceBookmarks.IsFolder;
                            newBookmark.Key = item.ServiceBookmarks.Key;
                            // Each copy keeps its own key and gets exactly one parent key, the
                            // container's, replacing its original parents.
                            newBookmark.ParentKeys = new List<string>();
                            newBookmark.ParentKeys.Add(findBookmark.Key);
                            targetBookmarks.Add(newBookmark);
                        }
                    }
                    return targetBookmarks;
                }
            }
            return null;
        }

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {

        }

    }
}
