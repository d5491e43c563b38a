/*
 * Loads the APK files on a connected Android device into a bindable list, and runs that list's
 * import, export, delete, search and transfer-control actions over one HttpDocument connection.
 * Loading runs on a worker thread. QueryData pages through the device's apk search results,
 * LoadApkTracks builds one AndroidDocumentDataModel per result on the UI dispatcher, and LoadIcon
 * then fetches real icons on a background thread. ApkList is what the view shows. CachesApkList
 * holds the full list while a search filter is active, and data keeps the raw device records used
 * for clone erasing and deletion. Each transfer subscribes handlers to HttpDocument events for one
 * blocking call, unsubscribes afterwards, and adds up successCount through those handlers.
 */
namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    #region 引用

    using AdHttpCommLibrary.Communicate.Document;
    using AdHttpCommLibrary.Model;
    using AndroidTransfer.Model;
    using AndroidTransfer.Model.AndroidModel;
    using AndroidTransfer.Transfer;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.View.CustomControl;
    using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
    using AndroidTransfer.View.WindowView.Dialog;
    using AndroidTransfer.ViewModel.ControlViewModel;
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
    using ToolsHelper.GoogleTracing;
    using ToolsHelper.ResultData;
    using ToolsHelper.SysLog;

    #endregion

    /// <summary>
    /// View model for the APK detail page. It gets its progress, counting and transfer events from
    /// DetailManagerBase and adds Refresh and Delete on top of them.
    /// </summary>
    public class ARApkViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region 属性和字段

        /// <summary>
        /// Used only by CheckCheckBoxState, and only when it and its _baseCheck are both set.
        /// </summary>
        public AndroidTransfer.View.ViewControl.AndroidControl.DetailControl.ARApkControl viewControl;

        /// <summary>
        /// Created on the first QueryData call from the menu item's address and port. It is then
        /// reused by the thumbnail, export, import, delete and skip/pause/restart calls.
        /// </summary>
        public HttpDocument _httpDocument = null;
        /// <summary>
        /// Raw records from the last successful query. RemoveCollection drops deleted entries from
        /// it, and AndroidDataToAndroidDevice passes it to EraseBook when cloning.
        /// </summary>
        private List<HttpDocumentModel> data;

        /// <summary>
        /// Every change this class makes to the collection goes through the application dispatcher,
        /// because the bound view receives its change notifications.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AndroidDocumentDataModel> ApkList
        {
            get { return _apkList; }
            set { _apkList = value; }
        }
        private ObservableCollection<AndroidDocumentDataModel> _apkList = new ObservableCollection<AndroidDocumentDataModel>();

        #endregion

        public ARApkViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Shows the no-data placeholder first, then starts loading. Loading runs on its own
            // thread, so the constructor returns before any items arrive.
            this.CreateNoDataControl(null, null, null, true);
            InitApkData();
        }

        #region 方法

        /// <summary>
        /// Runs the load on a new thread. The finally block always restores the page state, even
        /// when loading throws: the count badge, the no-data placeholder, the tool buttons, the
        /// refresh guard and the search cache.
        /// </summary>
        private void InitApkData()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    this.UpdateLoadDataProgress();
                    LoadApkTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android apk exception:" + ex.Message);
                }
                finally
                {
                    // The count comes from whatever ApkList holds after loading. With 3 apks,
                    // CountNumber is 3, the badge is shown and the placeholder hidden. With 0, the
                    // title key switches to DM_Connect_Nodata and the placeholder is shown.
                    this.menuItemModel.CountNumber = this.ApkList != null ? this.ApkList.Count : 0;
                    if (this.menuItemModel.CountNumber > 0)
                    {
                        this.menuItemModel.CountVisibiliy = System.Windows.Visibility.Visible;
                        this.IsHasData = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        this.menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
                        this.IsHasData = System.Windows.Visibility.Visible;
                    }
                    this.IsDataLoading = System.Windows.Visibility.Collapsed;
                    // Re-enables the tool buttons that LoadApkTracks disabled at its start.
                    this.SetDetailToolsBtnEnable(true);
                    this.menuItemModel.IsBtnEnabled = true;
                    this.menuItemModel.IsLoadComplete = true;
                    // Resets the guard that Refresh checks, so another refresh can start once this
                    // load has finished.
                    this.IsRefreshData = false;
                    this.CheckCheckBoxState();
                    // Drops any search snapshot, so the next SearchData call snapshots the freshly
                    // loaded list instead of the old one.
                    this.CachesApkList = null;
                }
            })); ;
            thread.Name = "ApkThread";
            thread.Start();
        }

        /// <summary>
        /// Load Tracks
        /// </summary>
        private void LoadApkTracks()
        {
            // Shows the loading indicator and disables the tool buttons for the whole query.
            // InitApkData's finally block reverses both.
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);

            try
            {
                LogMessager.WriteInfo("Query android apk from apk");
                // QueryData returns null if it throws and an empty list if the device reports
                // nothing. The checks below treat both cases the same way.
                this.data = QueryData();
                if (data != null && data.Count > 0)
                {
                    LogMessager.WriteInfo("Query android apk from apk end.count:" + data.Count);
                }
                else
                {
                    LogMessager.WriteInfo("Query android apk from apk failed");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query Device apk Is Error. Exception:" + ex.Message);
            }

            // With no WPF application (for example during shutdown), the list is left untouched.
            // The caller's finally block still runs.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Clears the previous entries first, so a refresh replaces the list instead of
            // appending to it.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ApkList != null && ApkList.Count > 0)
                {
                    ApkList.Clear();
                }
            }));

            if (data != null && data.Count >= 1)
            {
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A single default image, read from the DefaultApkImage resource as a URI, is
                    // shared by every item until LoadIcon replaces it.
                    BitmapSource defaultImage = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("DefaultApkImage")));
                    foreach (HttpDocumentModel apkItem in data)
                    {
                        // This Invoke is issued from the dispatcher's own thread, so WPF runs the
                        // delegate at once. Items are therefore added in query order.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            AndroidDocumentDataModel apkModel = new AndroidDocumentDataModel(apkItem);
                            apkModel.Title = apkItem.displayName;
                            apkModel.Url = apkItem.filePath;
                            apkModel.Size = apkItem.fileSize;
                            // The device timestamp is converted by GetDateTimeFromTimeStamp1970
                            // and shown in yyyy-MM-dd HH:mm:ss form.
                            apkModel.Time = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp1970(apkItem.time).ToString("yyyy-MM-dd HH:mm:ss");
                            // A missing extension shows as Unknown, and any other value is
                            // upper-cased, so apk becomes APK. SearchData also matches against
                            // this value.
                            if (string.IsNullOrEmpty(apkItem.extension))
                            {
                                apkModel.Mimetype = "Unknown";
                            }
                            else
                            {
                                apkModel.Mimetype = apkItem.extension.ToUpper();
                            }
                            // A missing package name or version is shown as two dashes.
                            apkModel.PackName = string.IsNullOrEmpty(apkItem.packageName) ? "--" : apkItem.packageName;
                            apkModel.VersionName = string.IsNullOrEmpty(apkItem.version) ? "--" : apkItem.version;
                            apkModel.FileIcon = defaultImage;
                            ApkList.Add(apkModel);
                            // Updated after each add, so it tracks how many items are in the list
                            // so far.
                            this.LoadDataCount = ApkList.Count;
                        }));
                    }
                }));

                // Icons are fetched only after the whole list is built. The list appears with
                // default icons first, and real ones replace them as they arrive.
                LoadIcon();
            }

            // Runs even when the query found nothing, and then reports a count of 0 and a size of
            // 0.
            this.StatisticalData();

        }

        /// <summary>
        /// Copies ApkList into a plain list before looping. A search or deletion that changes the
        /// collection meanwhile then does not disturb the iteration. The thread is marked as
        /// background.
        /// </summary>
        private void LoadIcon()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (ApkList != null && ApkList.Count > 0)
                {
                    List<AndroidDocumentDataModel> list = ApkList.ToList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        this.GetThumbnail(list[i]);
                    }
                }
            }));
            thread.Name = "LoadIconThread";
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Reads the icon bytes on the calling thread and decodes them on the dispatcher. If
        /// decoding yields null, the item keeps the default icon but is still marked loaded. If no
        /// bytes come back, IsLoadedIcon is not touched.
        /// </summary>
        private void GetThumbnail(AndroidDocumentDataModel ApkModelItem)
        {
            byte[] imageByte = this._httpDocument.GetThumbnailData(ApkModelItem._documentM);
            if (imageByte != null && System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BitmapSource bitImg = ImageHelper.GetAPPThumbnailData(imageByte);
                    if (bitImg != null)
                    {
                        ApkModelItem.FileIcon = bitImg;
                    }
                    ApkModelItem.IsLoadedIcon = true;
                }));
            }
        }

        /// <summary>
        /// Fetches the device's apk list in pages of up to 100, feeding back the start offset the
        /// device returns, until it returns -1. For 230 files with returned offsets 100, 200, then
        /// -1, three calls add 100, 100 and 30 records. A null page stops early and keeps the pages
        /// already read. Any exception makes the method return null.
        /// </summary>
        private List<HttpDocumentModel> QueryData()
        {
            try
            {
                if (_httpDocument == null)
                {
                    // The connection is also stored as arCommunicate in the base class.
                    _httpDocument = new HttpDocument(this.menuItemModel.IPAddressPort);
                    this.arCommunicate = this._httpDocument;
                }

                List<HttpDocumentModel> _list = new List<HttpDocumentModel>();

                int start = 0;
                HttpDocumentRoot root = null;
                do
                {
                    int limit = 100;
                    root = _httpDocument.SearchFile<HttpDocumentRoot>("apk", start, limit);
                    if (root == null)
                    {
                        break;
                    }
                    start = root.start;
                    if (root.list != null)
                    {
                        root.list.ForEach(p => _list.Add(p));
                    }
                } while (root.start != -1);

                return _list;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Start Query Compress Exception:{0}", ex.StackTrace));
                return null;
            }
        }

        /// <summary>
        /// Brings the select-all checkbox in line with the items. It is called from worker threads,
        /// so the check runs on the dispatcher.
        /// </summary>
        private void CheckCheckBoxState()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.viewControl != null && viewControl._baseCheck != null)
                    {
                        viewControl.CheckSelectAllBoxState();
                    }
                })); ;
            }
        }
        #endregion

        #region Add && Delete

        /// <summary>
        /// Takes paths either from a pending drag-and-drop or from a multi-select file dialog
        /// limited to .apk files. The drop flags are cleared at once, so the next add opens the
        /// dialog.
        /// </summary>
        public override void AddData()
        {
            string[] pathes = null;
            if (this.IsDropImport)
            {
                if (this.DropFilePathes != null)
                {
                    pathes = this.DropFilePathes;
                }
                this.IsDropImport = false;
                this.DropFilePathes = null;
            }
            else
            {
                string filter = "|*.apk";
                if (string.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Apk Filter Error.");
                    return;
                }
                pathes = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // Nothing chosen ends the add before any import view or analytics event is created.
            if (pathes == null || pathes.Count() == 0)
            {
                IsDropImport = false; LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            // When the count exceeds the AddDataCount resource value, this shows a notice only;
            // the import still goes ahead with every chosen path.
            if (pathes.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
            }
            LogMessager.WriteInfo(string.Format("Import android {0} file count:{1}", this.menuItemModel.ItemCategory, pathes.Count()));

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android, EventAction.Import, DetailOp.ListOp, this.menuItemModel.ItemCategory.ToString(), pathes.Count());
            // The import view model uses the same connection as the list. Its completion reloads
            // the list, and closing it detaches it again.
            androidTransferVM = new AndroidImportViewModel(pathes, menuItemModel, this._httpDocument);
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);

            AndroidTransferExportControl transferControl = new AndroidTransferExportControl(menuItemModel);
            transferControl.DataContext = androidTransferVM;

            // Raises an event so the host can show the transfer control bound to the import view
            // model.
            this.OnOpenTransferViewEvent(transferControl);
        }

        /// <summary>
        /// Records the imported count and unsubscribes this handler. It then clears any leftover
        /// drop state and reloads the list so new apks appear.
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android, EventAction.ImportedCount, DetailOp.ListOp, this.menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
            {
                androidTransferVM.ImportCompletedEvent -= new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            IsDropImport = false;
            this.Refresh();
        }

        /// <summary>
        /// Unsubscribes, releases the import view model, and then asks the host to close the
        /// transfer view.
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            androidTransferVM = null;
            this.OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Builds the filter from ToolsHelperView for this menu item's category. AddData uses its
        /// own fixed apk filter instead.
        /// </summary>
        public string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(this.menuItemModel.ItemCategory,true);
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        #region 导出

        /// <summary>
        /// To PC
        /// </summary>
        /// <param name="isAllExport"></param>
        public override void ExportToPC(bool isAllExport)
        {
            this.isCreateFloderSuccess = true;
            this.copySize = 0;
            this.totalSize = 0;
            this.successCount = 0;
            this.currCount = 0;

            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", this.menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            // GetOperationItems also sets totalCount and totalSize, and applies the free-item
            // limit for unregistered copies.
            IEnumerable<AndroidDocumentDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                this.OnTransferProgressEvent(100);
                return;
            }

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android, EventAction.Import, DetailOp.ToComputer, this.menuItemModel.ItemCategory.ToString(), exportItems.Count());
            List<HttpDocumentModel> list = new List<HttpDocumentModel>();
            foreach (AndroidDocumentDataModel bookItem in exportItems)
            {
                list.Add(bookItem._documentM);
            }

            this.totalCount = list.Count;
            DateTime startTime = DateTime.Now;
            string targetPath = "";

            // For a drag export, the first dropped path is the target and the drag flag is
            // cleared. If no path was dropped, the default export folder for the category is used.
            if (this.IsDragExport)
            {
                this.IsDragExport = false;
                if (this.DropFilePathes.Length > 0)
                {
                    targetPath = this.DropFilePathes[0];
                }
            }

            if (string.IsNullOrEmpty(targetPath))
            {
                targetPath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }

            // The handlers are attached only for this call. After Export returns they are removed,
            // and DisposeAndroidCommunicate is called on the connection. With no connection,
            // nothing is copied, but progress and counts are still reported.
            if (this._httpDocument != null)
            {
                this._httpDocument.SingleTransferItemEvent += adBook_SingleTransferItemEvent;
                this._httpDocument.TransferProgressEvent += adBook_TransferProgressEvent;
                this._httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                string exportResult = this._httpDocument.Export(targetPath, list);
                LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.", this.menuItemModel.MenuItemName, exportResult));
                this._httpDocument.SingleTransferItemEvent -= adBook_SingleTransferItemEvent;
                this._httpDocument.TransferProgressEvent -= adBook_TransferProgressEvent;
                this._httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                this._httpDocument.DisposeAndroidCommunicate();
            }
            this.OnTransferProgressEvent(100);

            DateTime finishTime = DateTime.Now;

            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android, EventAction.ImportedCount, DetailOp.ToComputer, this.menuItemModel.ItemCategory.ToString(), this.successCount);
            // successCount holds the sum added by communicateContact_SingleTransferSuccessEvent
            // while Export ran.
            this.OnTransferCountEvent(this.successCount, this.totalCount);
            this.RecoveryInitStatus();
            // The elapsed export time is the absolute difference between the start and finish
            // ticks, logged in seconds.
            TimeSpan start = new TimeSpan(startTime.Ticks);
            TimeSpan finish = new TimeSpan(finishTime.Ticks);
            TimeSpan caseTime = start.Subtract(finish).Duration();
            LogMessager.WriteInfo("Export Time:" + caseTime.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Forwards the name of the item being exported to the transfer view.
        /// </summary>
        void adBook_SingleTransferItemEvent(string itemName)
        {
            this.OnTransferFileInfoEvent(itemName);
        }

        /// <summary>
        /// Forwards the connection's export progress to the transfer view unchanged.
        /// </summary>
        void adBook_TransferProgressEvent(double progress)
        {
            this.OnTransferProgressEvent(progress);
        }

        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// To Device
        /// </summary>
        public List<string> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            List<string> resultList = new List<string>();
            string destPath = Utilities.RecoverySingle.CreateInstence().ExportPath;
            string targetFloderPath = "";

            if (!string.IsNullOrEmpty(destPath))
            {
                targetFloderPath = Path.Combine(destPath, "Temp");
                targetFloderPath = Path.Combine(targetFloderPath, menuItemModel.ItemCategory.ToString());
                if (Directory.Exists(targetFloderPath))
                {
                    ToolsHelperView.DeleteFolderFiles(targetFloderPath);
                }

                if (!Directory.Exists(targetFloderPath))
                {
                    Directory.CreateDirectory(targetFloderPath);
                }
            }

            List<AdHttpCommLibrary.Model.HttpDocumentModel> list = new List<AdHttpCommLibrary.Model.HttpDocumentModel>();
            IEnumerable<AndroidDocumentDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidDocumentDataModel it in exportItems)
                {
                    list.Add(it._documentM);
                }
            }

            exportCount = list.Count();
            if (!string.IsNullOrEmpty(targetFloderPath) && Directory.Exists(targetFloderPath))
            {
                if (this._httpDocument != null)
                {
                    this._httpDocument.SingleTransferItemEvent += document_SingleTransferItemEvent;
                    this._httpDocument.TransferProgressEvent += document_TransferProgressEvent;
                    this._httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                    string importResult = _httpDocument.Export(targetFloderPath, list);
                    // These two result codes are logged with their messages; other results pass
                    // without extra logging.
                    if (importResult == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (importResult == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }

                    this._httpDocument.SingleTransferItemEvent -= document_SingleTransferItemEvent;
                    this._httpDocument.TransferProgressEvent -= document_TransferProgressEvent;
                    this._httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    // RecoveryInitStatus runs before the connection's transfer resources are
                    // released.
                    this.RecoveryInitStatus();
                    this._httpDocument.DisposeAndroidCommunicate();
                }

                // The result list is read back from the folder, not from the export's return
                // value.
                string[] files = Directory.GetFiles(targetFloderPath);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        resultList.Add(file);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", this.menuItemModel.MenuItemName, resultList.Count));
            return resultList;
        }

        /// <summary>
        /// Records the titles of the items that would have been transferred as skipped. Selection
        /// follows the same rules as GetOperationItems, including the free-item limit.
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            IEnumerable<AndroidDocumentDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidDocumentDataModel it in exportItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(it.Title);
                }
            }
        }

        /// <summary>
        /// Adds count to successCount only for successful reports. Export and delete both share
        /// this handler.
        /// </summary>
        void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                this.successCount += count;
            }
        }

        void document_SingleTransferItemEvent(string itemName)
        {
            this.OnTransferFileInfoEvent(itemName);
        }

        void document_TransferProgressEvent(double progress)
        {
            this.OnTransferProgressEvent(progress);
        }

        #endregion
        #region 导入

        /// <summary>
        /// 格式选择框菜单Count
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            if (ApkList == null || ApkList.Count == 0)
            {
                return 0;
            }
            IEnumerable<AndroidDocumentDataModel> query = ApkList.Where(m => m.IsSelected == true);

            if (query != null && query.Count() > 0)
            {
                return query.Count();
            }
            return 0;
        }

        /// <summary>
        /// Returns every item or only the selected ones. Unregistered copies are cut to the first
        /// FreeItems entries in list order and IsExceedLimit is set: with FreeItems 20 and 25
        /// selected, the first 20 are returned. An empty result gives null. A non-empty result also
        /// sets totalCount and totalSize.
        /// </summary>
        private IEnumerable<AndroidDocumentDataModel> GetOperationItems(bool isAllItem)
        {
            //获取选中的
            List<AndroidDocumentDataModel> exportItems = null;
            if (isAllItem)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    if (ApkList.Count > validTools.FreeItems)
                    {
                        validTools.IsExceedLimit = true;
                        exportItems = ApkList.ToList().GetRange(0, validTools.FreeItems);
                    }
                    else
                    {
                        exportItems = ApkList.ToList();
                    }
                }
                else
                {
                    exportItems = ApkList.ToList();
                }
            }
            else
            {
                List<AndroidDocumentDataModel> items = ApkList.Where(m => m.IsSelected == true).ToList();
                if (items != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTools = ProgramValidTools.getInstance();
                        if (items.Count() > validTools.FreeItems)
                        {
                            validTools.IsExceedLimit = true;
                            exportItems = items.GetRange(0, validTools.FreeItems);
                        }
                        else
                        {
                            exportItems = items;
                        }
                    }
                    else
                    {
                        exportItems = items;
                    }
                }
            }

            if (exportItems != null && exportItems.Count() > 0)
            {
                this.totalCount = exportItems.Count();

                //得到全部数据大小
                this.totalSize = exportItems.Sum(t => t.Size);
                LogMessager.WriteInfo("Android apk Total Size:" + this.totalSize + " Total Count:" + totalCount);
                return exportItems;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Imports local files onto the device. On a cloned device, the records loaded by the last
        /// query are erased first through EraseBook. Per-item outcomes reach the host through
        /// OnImportResultEvent.
        /// </summary>
        public void AndroidDataToAndroidDevice(List<string> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                if (AndroidTransfer.Utilities.ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpDocument.EraseBook(data);
                }
                LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", this.menuItemModel.MenuItemName, importData.Count()));
                _httpDocument.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
                _httpDocument.SingleTransferItemEvent += ad_SingleTransferItemEvent;
                _httpDocument.TransferProgressEvent += ad_TransferProgressEvent;
                _httpDocument.Import(importData);
                _httpDocument.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                _httpDocument.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                _httpDocument.TransferProgressEvent -= ad_TransferProgressEvent;
            }
        }
        /// <summary>
        /// Progress reported during this import is not forwarded.
        /// </summary>
        void ad_TransferProgressEvent(double progress)
        {
            return;
        }

        void ad_SingleTransferItemEvent(string itemName)
        {
            this.OnTransferFileInfoEvent(itemName);
        }

        /// <summary>
        /// Passes each item's success flag and count to the host as an import result.
        /// </summary>
        void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            this.OnImportResultEvent(isSucess, count);
        }

        #endregion

        /// <summary>
        /// Filters the visible list while keeping the full list in CachesApkList. Repeating the
        /// previous text returns false and changes nothing. Empty text restores the full list,
        /// clears the cache and returns true. Any other text keeps the items whose title or type
        /// contains it, and returns whether any matched.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == this.lastSearchData)
            {
                return false;
            }
            this.lastSearchData = searchContent;

            // The snapshot is taken on the first search after a load or restore, so later searches
            // always start from the complete list.
            if (CachesApkList == null)
            {
                CachesApkList = this.ApkList.ToList();
            }

            if (System.Windows.Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesApkList != null && CachesApkList.Count > 0)
                {
                    // Each item's selection is stored in IsSearchSelected and written back after
                    // the item is re-added, so checked items stay checked across the clear and
                    // re-add.
                    foreach (AndroidDocumentDataModel model in CachesApkList)
                    {
                        model.IsSearchSelected = model.IsSelected;
                    }
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ApkList.Clear();
                    foreach (AndroidDocumentDataModel model in CachesApkList)
                    {
                        model.IsSelected = model.IsSearchSelected;
                        ApkList.Add(model);
                    }
                    CachesApkList = null;
                    if (ApkList != null && ApkList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }));
                return true;
            }

            // Titles, types and the search text are all lowercased and stripped of spaces before
            // matching. Matching always runs against the cached full list, never against the
            // currently filtered list.
            string searchKey = searchContent.ToLower().Replace(" ", "");
            // Searching for apk matches every item whose type was set to APK. Searching for my app
            // matches a title such as MyApp.apk.
            List<AndroidDocumentDataModel> contactVMList = CachesApkList.FindAll(b => b.Title.ToLower().Replace(" ","").Contains(searchKey) || b.Mimetype.ToLower().Replace(" ","").Contains(searchKey));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                foreach (AndroidDocumentDataModel model in contactVMList)
                {
                    model.IsSearchSelected = model.IsSelected;
                }

                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ApkList.Clear();
                        foreach (AndroidDocumentDataModel model in contactVMList)
                        {
                            model.IsSelected = model.IsSearchSelected;
                            ApkList.Add(model);
                        }
                    }));
                }

            }
            else
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ApkList.Clear();
                    }));
                }
            }

            // The placeholder visibility and the return value both follow whether any item is left
            // in the filtered list.
            if (ApkList != null && ApkList.Count > 0)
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

        public override void PreViewData()
        {
        }

        /// <summary>
        /// Reports the item count and summed size of ApkList as it is now. After a search this is
        /// only the filtered items.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = this.menuItemModel.MenuItemName;

            int count = 0;
            long totalSize = 0;
            if (ApkList != null && ApkList.Count > 0)
            {
                count = ApkList.Count;

                totalSize = ApkList.Sum(t => t.Size);
            }
            StatisticalDatas(count, totalSize);
        }

        /// <summary>
        /// IsRefreshData blocks overlapping reloads until InitApkData's finally block clears it.
        /// The reload thread only calls InitApkData, which starts the actual loading thread.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            Thread loadthread = new Thread(new ThreadStart(() =>
            {
                this.InitApkData();
            }));
            loadthread.Name = "AndroidApkRefreshThread";
            loadthread.Start();

        }

        #region Delete
        /// <summary>
        /// The progress window of the deletion in progress. SetDeleteTip updates it from the
        /// dispatcher.
        /// </summary>
        DeleteProgressWindow deleteWindow = null;
        /// <summary>
        /// The device records chosen for deletion, held until the deletion thread has finished.
        /// </summary>
        private List<HttpDocumentModel> ariBookDeleteList;
        /// <summary>
        /// Full list saved during a search; it is null when no search is active.
        /// </summary>
        private List<AndroidDocumentDataModel> CachesApkList;

        /// <summary>
        /// Asks for confirmation, using the singular message for one item and the plural for more.
        /// If confirmed, it opens a progress window whose load event starts the deletion. With
        /// nothing selected, an empty list gets a no-data notice and a non-empty list gets a prompt
        /// to select items. The method always returns true.
        /// </summary>
        public bool Delete()
        {
            ariBookDeleteList = GetADData(false);
            if (ariBookDeleteList != null && ariBookDeleteList.Count > 0)
            {
                string tip = "";

                if (ariBookDeleteList.Count == 1)
                {
                    tip = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    tip = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (AndroidTransfer.Utilities.ToolsHelperView.OpenConfirmWindow(tip, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    // Resets successCount, so the completion message counts only this deletion.
                    successCount = 0;
                    Utilities.ProgramCaches.getInstence();

                    deleteWindow = new DeleteProgressWindow();
                    tip = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(tip);

                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                    AndroidTransfer.Utilities.ToolsHelperView.OpenTipsWindow(deleteWindow);// 正在删除中...
                }
            }
            else if (this.IsHasData == Visibility.Visible)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory))
                    , ButtonType.Ok, false, "", ImageType.Alert);
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            return true;
        }

        /// <summary>
        /// Collects the device records behind all items or behind the selected ones, with no
        /// free-item limit. An empty selection gives an empty list, not null.
        /// </summary>
        public List<HttpDocumentModel> GetADData(bool isAllItem)
        {
            List<HttpDocumentModel> list = new List<HttpDocumentModel>();
            IEnumerable<AndroidDocumentDataModel> dataList = null;
            if (isAllItem)
            {
                dataList = ApkList;
            }
            else
            {
                dataList = ApkList.Where(m => m.IsSelected == true);
            }
            if (dataList != null && dataList.Count() > 0)
            {
                foreach (AndroidDocumentDataModel item in dataList)
                {
                    list.Add(item._documentM);
                }
            }
            return list;
        }

        /// <summary>
        /// Runs the deletion on a new thread so the progress window stays responsive. Each deleted
        /// path is removed from the lists as it is reported. The window then shows the result, the
        /// search is cleared, and the statistics, placeholder and checkbox are updated.
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                _httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                _httpDocument.SingleDeleteADTrackEvent += _httpiBook_SingleDeleteADTrackEvent;
                _httpDocument.Delete(ariBookDeleteList);
                _httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                _httpDocument.SingleDeleteADTrackEvent -= _httpiBook_SingleDeleteADTrackEvent;

                string tip = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(tip, true);

                ariBookDeleteList = null;
                ClearSearch(true);
                StatisticalData();
                if (ApkList != null && ApkList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
                CheckCheckBoxState();
            }));
            thread.Name = "delete_Apk_thread";
            thread.Start();
        }

        /// <summary>
        /// The id reported for each deleted item is matched against file paths in RemoveCollection.
        /// </summary>
        void _httpiBook_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Updates the window asynchronously through BeginInvoke. On success it hides the progress
        /// bar and shows the count. A count of 0 or 1 uses the singular text, and 3 uses the
        /// ComPlex text.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        if (successCount <= 1)
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        }
                        else
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Removes a deleted path from the raw records, from the visible list and from any search
        /// snapshot. A later search restore then cannot bring the item back.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var itemArr = this.data.FirstOrDefault(p => p.filePath == vID);
                    if (itemArr != null)
                    {
                        this.data.Remove(itemArr);
                    }
                    var item = ApkList.FirstOrDefault(p => p.Url == vID);
                    if (item != null)
                    {
                        ApkList.Remove(item);
                    }
                    var cacheItem = CachesApkList?.FirstOrDefault(p => p.Url == vID);
                    if(cacheItem!=null)
                    {
                        CachesApkList.Remove(cacheItem);
                    }                  
                }));
            }
        }
        #endregion
        #endregion


        public override void MoveToIOSDevice(bool isAll)
        {
            
        }

        /// <summary>
        /// Resumes a paused transfer first, so a thread waiting on autoReset can move on. It then
        /// marks the skip and passes it to the connection.
        /// </summary>
        public override void SkipCommand()
        {
            this.ReStartCommand();
            this.IsSkip = true;
            if (this._httpDocument != null)
            {
                this._httpDocument.SkipCommand();
            }
        }

        /// <summary>
        /// Sets the suspended flag and forwards the pause to the connection, if one exists.
        /// </summary>
        public override void PauseCommand()
        {
            this.IsSuspend = true;
            if (this._httpDocument != null)
            {
                this._httpDocument.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the suspended flag, signals autoReset to release a waiting thread, and tells the
        /// connection to continue.
        /// </summary>
        public override void ReStartCommand()
        {
            this.IsSuspend = false;
            if (this.autoReset != null)
            {
                this.autoReset.Set();
            }
            if (this._httpDocument != null)
            {
                this._httpDocument.StartCommand();
            }
        }

        /// <summary>
        /// Records every item in the list as currently shown as skipped, with no regard to
        /// selection.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (ApkList != null && ApkList.Count > 0)
            {
                foreach(AndroidDocumentDataModel it in ApkList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(it.Title);
                }
            }
        }
    }
}
