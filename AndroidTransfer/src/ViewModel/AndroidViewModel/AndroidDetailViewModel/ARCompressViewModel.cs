/*
 * Lists the zip archives found on a connected Android device and lets the user import, export,
 * search and delete them. Loading runs on a worker thread. QueryData pages through the device's
 * search results into data, LoadCompressTracks turns each record into an AndroidDocumentDataModel
 * on the UI dispatcher, and the finally block in InitCompressData resets counts and visibility.
 * Export, to-device copy, import and delete all go through the shared _httpDocument, which the
 * first load creates. Each of them attaches its event handlers only for one synchronous call.
 * Searching filters CompressList from a snapshot kept in CachesCompressList; deletes update that
 * snapshot and a reload discards it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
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
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Model;
using SqliteDAO.Utility;
using ToolsHelper.GoogleTracing;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// desc   :  Android compress ViewModel
    /// </summary>
    public class ARCompressViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region Private Fields
        /// <summary>
        /// View that shows the list. CheckCheckBoxState calls into it only once it and its
        /// _baseCheck are set, so it may still be null while data loads.
        /// </summary>
        public ARCompressControl viewControl; //control object
        /// <summary>
        /// Device connection for document requests. QueryData creates it on the first load, and
        /// later transfer, delete and command methods reuse it.
        /// </summary>
        public HttpDocument _httpDocument;
        /// <summary>
        /// Raw records from the last QueryData call. RemoveCollection drops deleted entries from
        /// it, and AndroidDataToAndroidDevice passes it to EraseBook when cloning.
        /// </summary>
        List<HttpDocumentModel> data; //this document list to save HttpDocumentModel
        /// <summary>
        /// Backing store of CompressList. Every change this class makes to it is done inside a
        /// Dispatcher call.
        /// </summary>
        private ObservableCollection<AndroidDocumentDataModel> _compressList = new ObservableCollection<AndroidDocumentDataModel>(); // document list
        /// <summary>
        /// Full, unfiltered list saved when a search starts; non-null means a search is active.
        /// Clearing the search text restores it into CompressList and sets it back to null, and
        /// InitCompressData also nulls it after a reload.
        /// </summary>
        private List<AndroidDocumentDataModel> CachesCompressList; // cache Compress List
        /// <summary>
        /// Models chosen in Delete. They are kept until the progress window finishes loading and
        /// deleteWindow_LoadSucessEvent sends them to the device.
        /// </summary>
        List<HttpDocumentModel> arCompressDeleteList;//save delete ad list.
        /// <summary>
        /// Progress window for the current delete; SetDeleteTip writes its messages and the result
        /// count into it.
        /// </summary>
        DeleteProgressWindow deleteWindow;//delete progress window
        #endregion

        #region Public Properties

        /// <summary>
        /// Bound list of archives shown in the view. Selection, search results and the items an
        /// operation acts on are all read from it.
        /// </summary>
        public ObservableCollection<AndroidDocumentDataModel> CompressList
        {
            get { return _compressList; }
            set { _compressList = value; }
        }
        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ARCompressViewModel"/> class.
        /// </summary>
        /// <param name="menuItem">The menu item.</param>
        #endregion
        public ARCompressViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Shows the empty-state view before loading starts; InitCompressData hides it again
            // once items arrive.
            CreateNoDataControl(null, null, null, true);
            // Starts the first load on a worker thread, so the constructor returns before any data
            // is present.
            InitCompressData();
        }

        #region Private Method

        /// <summary>
        /// desc:初始化compress数据
        /// </summary>
        private void InitCompressData()
        {
            // The load runs off the UI thread because QueryData makes blocking requests page by
            // page. All list changes are marshalled back through the dispatcher.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    UpdateLoadDataProgress();
                    LoadCompressTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android ibook exception:" + ex.Message);
                }
                finally
                {
                    // The finally block runs even when loading throws, so the loading indicator,
                    // buttons and counters are reset either way. The count comes from what
                    // actually reached CompressList: 12 loaded rows give CountNumber 12 and
                    // collapse the empty view, while 0 shows it.
                    menuItemModel.CountNumber = this.CompressList != null ? CompressList.Count : 0;
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    IsDataLoading = Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    menuItemModel.IsBtnEnabled = true;
                    menuItemModel.IsLoadComplete = true;
                    // Clearing this lets the next Refresh call start a new load; Refresh refuses
                    // to start while it is true.
                    IsRefreshData = false;

                    CheckCheckBoxState();
                    // The list was rebuilt from the device, so any search snapshot is stale and is
                    // dropped. The next SearchData call takes a fresh one.
                    CachesCompressList = null;
                }
            }))
            {
                Name = "CompressThread",
            }.Start();
        }
    

        /// <summary>
        /// 加载 Compress 数据
        /// </summary>
        private void LoadCompressTracks()
        {
            // Shows the loading indicator and disables the detail toolbar until the finally block
            // in InitCompressData re-enables it.
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            try
            {
                ///从手机端获取　ad数据
                LogMessager.WriteInfo("Query android compress from apk");
                // data is replaced even when the query fails. On an exception QueryData returns
                // null, so nothing is added below and the list ends up empty.
                data = QueryData();
                if (data != null && data.Count > 0)
                {
                    LogMessager.WriteInfo("Query android compress from apk end.count:" + data.Count);
                }
                else
                {
                    LogMessager.WriteInfo("Query android compress from apk failed");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query Device compress Is Error. Exception:" + ex.Message);
            }

            // Without a running WPF application there is no dispatcher to marshal to. The method
            // then returns before touching the list or the statistics.
            if (Application.Current == null) return;
            // The old entries are cleared first on the UI thread, so a reload that returns no
            // records leaves an empty list rather than the previous one.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (CompressList != null && CompressList.Count > 0)
                    CompressList.Clear();
            }));
            if (data != null && data.Count >= 1)
            {
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    // One default archive icon is created here and shared by every row, instead of
                    // loading an image per file.
                    BitmapSource defaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("File_Zip_Img")));
                    foreach (var item in data)
                    {
                        // This inner Invoke already runs on the UI thread, so the dispatcher
                        // executes it inline. Each record is converted and added one at a time.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            AndroidDocumentDataModel documentDataModel = new AndroidDocumentDataModel(item);
                            documentDataModel.Title = item.displayName;
                            documentDataModel.Url = item.filePath;
                            documentDataModel.Size = item.fileSize;
                            // The device time is turned into a DateTime by the common helper and
                            // stored as text in the fixed pattern yyyy-MM-dd HH:mm:ss.
                            documentDataModel.Time = CommonTool.GetDateTimeFromTimeStamp1970(item.time).ToString("yyyy-MM-dd HH:mm:ss");
                            // A missing extension is shown as Unknown; otherwise it is
                            // upper-cased, so zip becomes ZIP. SearchData later lowercases this
                            // again for matching.
                            if (string.IsNullOrEmpty(item.extension))
                            {
                                documentDataModel.Mimetype = "Unknown";
                            }
                            else
                            {
                                documentDataModel.Mimetype = item.extension.ToUpper();
                            }
                            documentDataModel.FileIcon = defaultImage;
                            CompressList.Add(documentDataModel);
                            // Updated after every add, so the loading progress reflects how many
                            // rows are already shown.
                            LoadDataCount = CompressList.Count;
                        }));
                    }
                }));
            }
            // Totals are recomputed from the final list, whether or not any records arrived.
            StatisticalData();
        }

        /// <summary>Queries the data.</summary>
        /// <returns></returns>
        private List<HttpDocumentModel> QueryData()
        {
            try
            {
                // The connection is created lazily on the first query and also assigned to
                // arCommunicate, so the base class works with the same object.
                if (_httpDocument == null)
                {
                    _httpDocument = new HttpDocument(menuItemModel.IPAddressPort);
                    arCommunicate = _httpDocument;
                }
                List<HttpDocumentModel> listData = new List<HttpDocumentModel>();
                int start = 0;
                // Pages are requested 100 at a time. Each response carries the start offset for
                // the next request, and -1 ends the loop. For example, responses carrying 100, 200
                // and then -1 cause three requests, at offsets 0, 100 and 200. A null response
                // stops early and returns what was gathered so far.
                do
                {
                    int tempStart = start;
                    int pageLimit = 100;
                    HttpDocumentRoot retRoot = _httpDocument.SearchFile<HttpDocumentRoot>("zip", tempStart, pageLimit);
                    if (retRoot == null) break;
                    start = retRoot.start;
                    // A page with no list adds nothing, but the loop still continues from the
                    // start value that page returned.
                    if (retRoot.list != null)
                        retRoot.list.ForEach(p =>
                        {
                            listData.Add(p);
                        });
                } while (start != -1);
                return listData;
            }
            catch (Exception ex)
            {
                // Any exception discards the pages already collected: only the stack trace is
                // logged and null is returned.
                LogMessager.Write(string.Format("Start Query Compress Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
            }
            return null;
        }
        #endregion

        #region Override Method
        /// <summary>
        /// 检测CheckBox状态
        /// </summary>
        private void CheckCheckBoxState()
        {
            // The select-all box lives in the view, so its state is recomputed on the UI thread,
            // and only once the control and its check box exist.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (viewControl != null && viewControl._baseCheck != null)
                    {
                        viewControl.CheckSelectAllBoxState();
                    }
                }));
            }
        }

        /// <summary>设置导入数据.</summary>
        public override void AddData()
        {
            string[] files = null;
            // A drag-and-drop import takes its paths from DropFilePathes. The drop state is reset
            // right away, so a later click opens the file dialog instead.
            if (IsDropImport)
            {
                if (DropFilePathes != null) files = DropFilePathes;
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                var fileExtenFilter = "|*.zip";
                files = ToolsHelperView.FileChooseDialog(fileExtenFilter, true);
            }
            // Nothing chosen, or a cancelled dialog, ends here without opening the transfer view.
            if (files == null || files.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            // When more files are chosen than the AddDataCount resource allows, a tip naming that
            // limit is shown with an OK button. The method then carries on with the full array.
            if (files.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                string strTip = string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")));
                ToolsHelperView.OpenConfirmWindow(strTip, ButtonType.Ok);
            }

            LogMessager.WriteInfo(string.Format("Import android {0} file count:{1}", menuItemModel.ItemCategory, files.Count()));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android_Tool, EventAction.add, DetailOp.EndTransfer, menuItemModel.ItemCategory.ToString(), files.Count());
            // The import view model receives the current _httpDocument, so the import uses the
            // connection made by the last load. Its completion and close events are wired here,
            // and each handler unsubscribes itself.
            androidTransferVM = new AndroidImportViewModel(files, menuItemModel, _httpDocument);
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            AndroidTransferExportControl exportControl = new AndroidTransferExportControl(menuItemModel);
            exportControl.DataContext = androidTransferVM;
            // Hands the transfer view to the host; AndroidImportViewModel, not this class, drives
            // the import itself.
            OnOpenTransferViewEvent(exportControl);
        }

        /// <summary>
        /// Returns the media filter for this category from the shared helper; AddData builds its
        /// own .zip filter instead.
        /// </summary>
        private string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, true);

        }


        /// <summary>
        /// Called when the import ends. It logs the success count, detaches itself, clears any drop
        /// state and reloads the list from the device so new archives appear.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android_Tool, EventAction.complete, DetailOp.EndTransfer, menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
                androidTransferVM.ImportCompletedEvent -= new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            IsDropImport = false;
            Refresh();
        }
        /// <summary>
        /// Detaches the close handler and drops the import view model before asking the host to
        /// close the transfer view.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>导出多媒体到ITunes.</summary>
        public override void AddToiTunes(bool isAllExport)
        {
        }

        //Export Data To PC

        /// <summary>Exports the data.</summary>
        /// <param name="isAllExport"></param>
        public override void ExportToPC(bool isAllExport)
        {
            // These counters are shared with the base class and updated by the transfer events
            // during Export, so they are reset first.
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            // GetOperationItems also sets totalCount and totalSize, and may cut the set down to
            // the free-version limit.
            var exportItems = GetOperationItems(isAllExport);
            // With nothing to export, progress is still pushed to 100 so the transfer view can
            // finish.
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100);
                return;
            }
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android_Tool, EventAction.add, DetailOp.Transfer, menuItemModel.ItemCategory.ToString(), exportItems.Count());
            List<HttpDocumentModel> listCompress = new List<HttpDocumentModel>();
            foreach (var item in exportItems)
            {
                // Export works on the device records, so each row's underlying HttpDocumentModel
                // is collected.
                listCompress.Add(item._documentM);
            }
            totalCount = listCompress.Count;
            DateTime start = DateTime.Now;

            string savePath = "";
            // A drag export saves to the first dropped path. If there is none, or it is empty, the
            // category's configured export path is used.
            if (IsDragExport)
            {
                IsDragExport = false;
                if (DropFilePathes.Length > 0) savePath = DropFilePathes[0];
            }
            if (string.IsNullOrEmpty(savePath))
            {
                savePath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }

            if (_httpDocument != null)
            {
                // Handlers are attached only for the synchronous Export call and removed right
                // after it, so later calls on the shared _httpDocument do not report into this
                // export.
                _httpDocument.SingleTransferItemEvent += Compress_SingleTransferItemEvent;
                _httpDocument.TransferProgressEvent += Compress_TransferProgressEvent;
                _httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                var result = _httpDocument.Export(savePath, listCompress);
                LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.", menuItemModel.MenuItemName, result));
                _httpDocument.SingleTransferItemEvent -= Compress_SingleTransferItemEvent;
                _httpDocument.TransferProgressEvent -= Compress_TransferProgressEvent;
                _httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                // The connection's transfer resources are released after each export; the
                // _httpDocument object itself is kept for later calls.
                _httpDocument.DisposeAndroidCommunicate();
            }

            // Progress is forced to 100, and the success count gathered from the transfer events
            // is reported, whatever Export returned.
            OnTransferProgressEvent(100);
            DateTime end = DateTime.Now;
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Android_Tool, EventAction.complete, DetailOp.Transfer, menuItemModel.ItemCategory.ToString(), successCount);
            //Update file count
            OnTransferCountEvent(successCount, totalCount);

            RecoveryInitStatus();
            // Elapsed time is the absolute difference of the two tick counts. A start at 10:00:00
            // and an end at 10:00:05 give -5 seconds before Duration and 5 after.
            TimeSpan ts1 = new TimeSpan(start.Ticks);
            TimeSpan ts2 = new TimeSpan(end.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            LogMessager.WriteInfo("Export Time:" + ts3.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Forwards the name of the file being copied to the transfer view.
        /// </summary>
        private void Compress_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        private void Compress_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        /// <summary>导入多媒体到手机端　.</summary>
        public override void ImportToDevice()
        {
        }

        /// <summary>Gets to device tracks.</summary>
        /// <param name="isAllItem">isAllItem</param>
        /// <returns></returns>
        public List<string> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            // Exports the chosen archives into a temporary folder and returns the paths of the
            // files found there, so they can be sent on. exportCount receives how many items were
            // requested, even when nothing is exported.
            List<string> retList = new List<string>();
            var toDevicePath = RecoverySingle.CreateInstence().ExportPath;
            var exportPath = "";
            if (!string.IsNullOrEmpty(toDevicePath))
            {
                // The temporary folder is ExportPath\Temp\<category>. Existing files in it are
                // removed first, so only this run's files are returned.
                exportPath = Path.Combine(toDevicePath, "Temp");
                exportPath = Path.Combine(exportPath, menuItemModel.ItemCategory.ToString());
                if (Directory.Exists(exportPath))
                    ToolsHelperView.DeleteFolderFiles(exportPath);
                // The folder is recreated if missing. When ExportPath is empty no folder is used,
                // and the method returns an empty list.
                if (!Directory.Exists(exportPath))
                    Directory.CreateDirectory(exportPath);
            }
            List<HttpDocumentModel> listCompress = new List<HttpDocumentModel>();
            var exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    listCompress.Add(item._documentM);
                }
            }
            exportCount = listCompress.Count();
            if (!string.IsNullOrEmpty(exportPath) && Directory.Exists(exportPath))
            {
                if (_httpDocument != null)
                {
                    _httpDocument.SingleTransferItemEvent += document_SingleTransferItemEvent;
                    _httpDocument.TransferProgressEvent += document_TransferProgressEvent;
                    _httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                    var result = _httpDocument.Export(exportPath, listCompress);
                    // Two result codes are logged with their own messages; any other result,
                    // including success, just continues.
                    if (result == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (result == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }
                    _httpDocument.SingleTransferItemEvent -= document_SingleTransferItemEvent;
                    _httpDocument.TransferProgressEvent -= document_TransferProgressEvent;
                    _httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    RecoveryInitStatus();
                    _httpDocument.DisposeAndroidCommunicate();
                }
                // The returned list is every file in the folder after the export, not a per-item
                // result, so its count can differ from exportCount.
                var files = Directory.GetFiles(exportPath);
                if (files != null && files.Length > 0)
                {
                    foreach (var item in files)
                    {
                        retList.Add(item);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, retList.Count));
            return retList;
        }

        /// <summary>
        /// get compress data to device
        /// </summary>
        /// <param name="isAllItem"></param>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            // Instead of copying anything, records the title of each chosen item as skipped in the
            // shared result collection.
            var exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                }
            }
        }

        /// <summary>
        /// Shared success counter for export, to-device copy and delete. Each successful report
        /// adds its count, and failures add nothing.
        /// </summary>
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess) successCount += count;
        }

        /// <summary>
        /// Document transfer item event
        /// </summary>
        private void document_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        private void document_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        //Get Selected Item Count

        /// <summary>Gets the select count.</summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Counts rows with IsSelected set; an empty or missing list gives 0.
            if (CompressList == null || CompressList.Count == 0) return 0;
            var res = CompressList.Where(m => m.IsSelected);
            if (res != null && res.Count() > 0)
            {
                return res.Count();
            }
            return 0;
        }

        /// <summary>Gets the operation items.</summary>
        /// <param name="isAllItem">isAllItem</param>
        /// <returns></returns>
        private IEnumerable<AndroidDocumentDataModel> GetOperationItems(bool isAllItem)
        {
            // Picks the items an operation acts on: the whole list when isAllItem is true,
            // otherwise only the selected rows.
            List<AndroidDocumentDataModel> operationItems = null;
            if (isAllItem)
            {
                // Unregistered copies are capped at FreeItems and set IsExceedLimit. With
                // FreeItems 20 and 35 items, the first 20 in list order are used.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools tools = ProgramValidTools.getInstance();
                    if (this.CompressList.Count > tools.FreeItems)
                    {
                        tools.IsExceedLimit = true;
                        operationItems = this.CompressList.ToList().GetRange(0, tools.FreeItems);
                    }
                    else
                        operationItems = this.CompressList.ToList();
                }
                else
                    operationItems = this.CompressList.ToList();
            }
            else
            {
                var list = CompressList.Where(m => m.IsSelected).ToList();
                if (list != null)
                {

                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools tools = ProgramValidTools.getInstance();
                        if (list.Count() > tools.FreeItems)
                        {
                            tools.IsExceedLimit = true;
                            operationItems = list.GetRange(0, tools.FreeItems);
                        }
                        else
                            operationItems = list;
                    }
                    else
                        operationItems = list;
                }
            }
            // As a side effect, totalCount and totalSize are set for the transfer progress. An
            // empty result returns null rather than an empty list, so callers check for null.
            if (operationItems != null && operationItems.Count() > 0)
            {
                totalCount = operationItems.Count();
                // Sums Size over the chosen items; sizes 1000, 2500 and 500 give 4000.
                totalSize = operationItems.Sum<AndroidDocumentDataModel>(t => t.Size);
                LogMessager.WriteInfo("Android compress Total Size:" + totalSize + " Total Count:" + totalCount);
                return operationItems;
            }
            return null;
        }

        /// <summary>导入　android数据到android 设备.</summary>
        /// <param name="importData">The import data.</param>
        public void AndroidDataToAndroidDevice(List<string> importData)
        {
            // Sends files from the PC to the device; null or empty input does nothing.
            if (importData != null && importData.Count() > 0)
            {
                // In clone mode, the device's existing archives from the last load are erased
                // before importing.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpDocument.EraseBook(data);
                }

                LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                // Handlers are attached only for the synchronous Import call. Success reports go
                // to OnImportResultEvent rather than to successCount.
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
        /// Progress from imports is received here but not forwarded.
        /// </summary>
        private void ad_TransferProgressEvent(double progress)
        {

        }

        private void ad_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            OnImportResultEvent(isSucess, count);
        }
        #endregion

        #region Public Method

        /// <summary>异步搜索.</summary>
        /// <param name="searchContent">The search content.</param>
        public override bool SearchData(string searchContent)
        {
            // Repeating the same search text is ignored and returns false.
            if (searchContent == lastSearchData) return false;
            lastSearchData = searchContent;
            // The first search saves the full list, so every later search filters the complete set
            // rather than the previous result.
            if (CachesCompressList == null)
            {
                CachesCompressList = _compressList.ToList();
            }
            if (Application.Current == null) return false;
            // Empty text ends the search. The saved rows are put back, the snapshot is cleared,
            // and the empty view follows the restored count.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesCompressList != null && CachesCompressList.Count > 0)
                {
                    foreach (var item in CachesCompressList)
                    {
                        // Each row's selection is copied into IsSearchSelected and written back
                        // after the row is re-added, so selections survive the list being rebuilt.
                        item.IsSearchSelected = item.IsSelected;
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CompressList.Clear();
                    foreach (var item in CachesCompressList)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        CompressList.Add(item);
                    }
                    CachesCompressList = null;
                    if (CompressList != null && CompressList.Count > 0)
                        IsHasData = Visibility.Collapsed;
                    else
                        IsHasData = Visibility.Visible;
                }));
                return true;
            }

            // The search text, titles and types are all lowercased with spaces removed: a title
            // "My Archive.zip" is compared as "myarchive.zip", which both "archive" and "My Archive" match.
            string searchKey = searchContent.ToLower().Replace(" ", "");
            // Matches on title or file type; searching zip finds every row whose type is ZIP.
            List<AndroidDocumentDataModel> contactVMList = CachesCompressList.FindAll(b => b.Title.ToLower().Replace(" ", "").Contains(searchKey) || b.Mimetype.ToLower().Replace(" ", "").Contains(searchKey));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                foreach (var item in contactVMList)
                {
                    item.IsSearchSelected = item.IsSelected;
                }
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CompressList.Clear();
                        foreach (var item in contactVMList)
                        {
                            item.IsSelected = item.IsSearchSelected;
                            CompressList.Add(item);
                        }
                    }));
                }
            }
            else
            {
                // No match leaves an empty list; the method then shows the empty view and returns
                // false.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CompressList.Clear();
                    }));
                }
            }
            // Returns true only when the filtered list has rows.
            if (CompressList != null && CompressList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }
            IsHasData = Visibility.Visible;

            return false;
        }

        /// <summary>预览多媒体.</summary>
        public override void PreViewData()
        {
        }

        /// <summary>
        /// Publishes the item name plus the count and total size of the rows currently in
        /// CompressList. The local totals shadow the transfer counters, so those are left
        /// unchanged.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int totalCount = 0;
            long totalSize = 0;
            if (this.CompressList != null && this.CompressList.Count > 0)
            {
                totalCount = this.CompressList.Count;
                totalSize = this.CompressList.Sum<AndroidDocumentDataModel>(t => t.Size);
            }
            StatisticalDatas(totalCount, totalSize);
        }
        #endregion

        #region Interface Method

        /// <summary>刷新数据.</summary>
        public void Refresh()
        {
            // Only one refresh runs at a time: IsRefreshData stays true until the finally block in
            // InitCompressData clears it.
            if (IsRefreshData) return;
            IsRefreshData = true;
            // The outer thread only calls InitCompressData, which starts its own worker thread for
            // the load.
            new Thread(new ThreadStart(() =>
            {
                InitCompressData();
            }))
            {
                Name = "AndroidCompressRefreshThread",
            }.Start();
        }

        /// <summary>删除ad数据.</summary>
        public bool Delete()
        {
            // Delete acts on selected rows only.
            arCompressDeleteList = GetADData(false);
            if (arCompressDeleteList != null && arCompressDeleteList.Count > 0)
            {
                string messageConfirm = "";
                // A single item uses the singular confirmation text; two or more use the plural
                // one.
                if (arCompressDeleteList.Count == 1) messageConfirm = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                else messageConfirm = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                if (ToolsHelperView.OpenConfirmWindow(messageConfirm, ButtonType.YesNO, false))
                {
                    // successCount is reset so the completion message counts only this delete.
                    successCount = 0;
                    ProgramCaches.getInstence();

                    ///打开　删除进度条窗口
                    deleteWindow = new DeleteProgressWindow();
                    messageConfirm = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(messageConfirm, false);
                    // The actual deletion waits until the progress window reports that it has
                    // loaded, in deleteWindow_LoadSucessEvent.
                    deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                    ToolsHelperView.OpenTipsWindow(deleteWindow,"");
                }
            }
            else if (IsHasData == Visibility.Visible)
            {
                // With nothing selected, the message depends on the list. An empty list gets the
                // category's no-data message; otherwise the user is asked to select items.
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok);
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
            }
            // Returns true in every case, including when nothing was deleted.
            return true;
        }
        //Get Android compress data

        /// <summary>Gets the ad data.</summary>
        /// <param name="isAllItem">isAllItem</param>
        /// <returns></returns>
        public List<HttpDocumentModel> GetADData(bool isAllItem)
        {
            // Maps rows to their device records: all rows when isAllItem is true, otherwise only
            // selected ones. The result is never null, at worst empty.
            List<HttpDocumentModel> retList = new List<HttpDocumentModel>();
            IEnumerable<AndroidDocumentDataModel> exportItems = null;
            if (isAllItem)
            {
                exportItems = CompressList;
            }
            else
            {
                exportItems = CompressList.Where(m => m.IsSelected);
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    retList.Add(item._documentM);
                }
            }
            return retList;
        }
        private void deleteWindow_LoadSucessEvent()
        {
            // Runs on a worker thread so the device calls do not block the progress window.
            new Thread(new ThreadStart(() =>
            {
                _httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                // Each item the device reports as deleted is removed from the lists at once
                // through RemoveCollection.
                _httpDocument.SingleDeleteADTrackEvent += _httpiBook_SingleDeleteADTrackEvent;
                _httpDocument.Delete(arCompressDeleteList);
                _httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                _httpDocument.SingleDeleteADTrackEvent -= _httpiBook_SingleDeleteADTrackEvent;
                string messageConfirm = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                // Switches the window to its completion state, showing the success count.
                SetDeleteTip(messageConfirm, true);
                arCompressDeleteList = null;
                ClearSearch(true);
                // The totals and the empty view are then recalculated from the rows that remain.
                StatisticalData();
                if (CompressList != null && CompressList.Count > 0)
                    IsHasData = Visibility.Collapsed;
                else
                    IsHasData = Visibility.Visible;
                CheckCheckBoxState();
            }))
            {
                Name = "delete_compress_thread",
            }.Start();
        }
        private void _httpiBook_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null) return;
            // BeginInvoke queues the update without waiting, so the delete thread is not held up
            // by the UI.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        // A successCount of 0 or 1 uses the singular text, and more uses the
                        // plural text; 3 deleted items show the plural form with 3.
                        if (successCount <= 1)
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        else
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                    }
                }
            }));
        }

        /// <summary>
        /// remove deleted item from collections
        /// </summary>
        /// <param name="vID"></param>
        private void RemoveCollection(string vID)
        {
            // The id is matched against filePath in data and Url in both lists, so it is expected
            // to be a file path. It is removed from the search snapshot too, so clearing a search
            // does not bring deleted rows back. Exceptions inside are caught and discarded.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        var deleteHDM = data.FirstOrDefault(p => p.filePath == vID);
                        if (deleteHDM != null) data.Remove(deleteHDM);
                        var deleteView = CompressList.FirstOrDefault(p => p.Url == vID);
                        if (deleteView != null) CompressList.Remove(deleteView);
                        var deleteAView = CachesCompressList?.FirstOrDefault(p => p.Url == vID);
                        if (deleteAView != null) CachesCompressList.Remove(deleteAView);
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Moving archives to an iOS device does nothing.
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {
            return;
        }

        /// <summary>
        /// Tri-state for the select-all box: true when every row is selected, null when only some
        /// are, false when none are or the list is empty. Five rows with two selected give null.
        /// </summary>
        public bool? IsAllItemCheck()
        {
            bool? selectState = false;
            if (CompressList != null && CompressList.Count > 0)
            {
                int allCount = 0;
                int selectedCount = 0;
                foreach (var m in CompressList)
                {
                    allCount++;
                    if (m.IsSelected)
                    {
                        selectedCount++;
                    }
                }
                if (selectedCount >= allCount)
                {
                    selectState = true;
                }
                else if (selectedCount > 0)
                {
                    selectState = null;
                }
                else
                {
                    selectState = false;
                }
            }
            return selectState;
        }
        #endregion

        #region Export Skip Failed Methods
        /// <summary>Skips the command.</summary>
        public override void SkipCommand()
        {
            // Restarting first releases a paused transfer, then the skip flag is set and the skip
            // is passed to the connection.
            ReStartCommand();
            IsSkip = true;
            if (_httpDocument != null)
                _httpDocument.SkipCommand();
        }

        /// <summary>Pauses the command.</summary>
        public override void PauseCommand()
        {
            // Marks the view model as suspended and asks the connection to pause.
            IsSuspend = true;
            if (_httpDocument != null)
                _httpDocument.PauseCommand();
        }

        /// <summary>Re starts the command.</summary>
        public override void ReStartCommand()
        {
            // Clears the suspended flag, signals autoReset if present to release any wait on it,
            // and tells the connection to continue.
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpDocument != null)
                _httpDocument.StartCommand();
        }

        /// <summary>写跳过的记录</summary>
        public override void WriteSkipItem()
        {
            // Records every row in CompressList as skipped; during a search, that is only the
            // filtered rows.
            if (CompressList != null && CompressList.Count > 0)
            {
                foreach (var item in CompressList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                }
            }
        }
        #endregion
    }
}
