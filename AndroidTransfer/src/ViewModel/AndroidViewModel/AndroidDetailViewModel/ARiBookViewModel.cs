/*
 * Loads the document list from an Android device through an HttpiBook client, sorts it into six
 * document categories and backs the import, export (to PC, iTunes and another device), search and
 * delete actions of the document page. The constructor starts a background load: LoadiBookTracks
 * queries the device, rebuilds the collections on the UI thread, and InitTypeData files each
 * document into its category and AllDataList. LoadTypeData then fills BookList, the visible rows,
 * from the selected category. Each transfer subscribes handlers to the client's events, makes one
 * blocking call and then unsubscribes. Search keeps a snapshot of the unfiltered rows in
 * CachesBookList, and deletions are removed from every list by file path.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.iBook;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.AndroidViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// 应用程序的ViewModle层
    /// </summary> 
    public class ARiBookViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region 定义变量
        /// <summary>
        /// Only CheckCheckBoxState reads it, after a null check; nothing in this class assigns it.
        /// </summary>
        public ARBookControl viewControl;

        #region 全局变量
        /// <summary>
        /// GridView属性
        /// </summary>
        private ObservableCollection<AndroidDocumentDataModel> bookList = new ObservableCollection<AndroidDocumentDataModel>();
        /// <summary>
        /// Rows currently shown: the children of the selected category or a search result drawn
        /// from them. The setter raises no property change, so the code clears and refills this
        /// instance instead of replacing it.
        /// </summary>
        public ObservableCollection<AndroidDocumentDataModel> BookList
        {
            get { return bookList; }
            set
            {
                bookList = value;
            }
        }

        /// <summary>
        /// 数据集合属性
        /// </summary>
        private ObservableCollection<AndroidDocumentDataModel> _allDataList = new ObservableCollection<AndroidDocumentDataModel>();
        /// <summary>
        /// Every loaded document that matched one of the six categories. It is the source for
        /// export selection, the menu count and the size statistics, and it is not narrowed by the
        /// selected category or by search.
        /// </summary>
        public ObservableCollection<AndroidDocumentDataModel> AllDataList
        {
            get { return _allDataList; }
            set
            {
                _allDataList = value;
            }
        }

        /// <summary>
        /// 分类属性
        /// </summary>
        private ObservableCollection<DocumentTypeModel> _typeList = new ObservableCollection<DocumentTypeModel>();
        /// <summary>
        /// Category nodes built once by InitTypeList. Each one owns a ChildList of its documents,
        /// and the node with IsSelected set chooses what LoadTypeData shows and which file filter
        /// AddData uses.
        /// </summary>
        public ObservableCollection<DocumentTypeModel> TypeList
        {
            get { return _typeList; }
            set
            {
                _typeList = value;
            }
        }

        /// <summary>
        /// GridView显示属性
        /// </summary>
        private Visibility _isGridViewVisiable = Visibility.Hidden;
        /// <summary>
        /// Starts Hidden. The two Switch methods below always set this pair to opposite values and
        /// notify the view of each change.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        /// <summary>
        /// TileView显示属性
        /// </summary>
        private Visibility _isTileViewVisiable;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set 
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// 记录是否列表显示
        /// </summary>
        public bool isListView = false;

        /// <summary>
        /// Http通信
        /// </summary>
        public HttpiBook _httpiBook;
        /// <summary>
        /// Raw device list from the last successful Query. If Query throws, the previous list is
        /// kept and rebuilt again. RemoveCollection drops deleted entries from it, and clone
        /// imports pass it to EraseBook.
        /// </summary>
        private List<HttpDocumentModel> data;

        /// <summary>
        /// 缓存的数据
        /// </summary>
        public List<AndroidDocumentDataModel> CachesBookList = null;

        //图标缓存
        private Dictionary<DocumentTypeEnum, BitmapSource> ImgCacheDic = null;

        private ARDetailBaseControlViewModel arDetailVM = null;

        private ToolButtonModel cacheAddBtn = null;
        private int btnIndex = 0;

        /// <summary>
        /// Filled by Delete from the checked visible rows, read by the delete thread, then set back
        /// to null.
        /// </summary>
        private List<HttpDocumentModel> ariBookDeleteList = null;
        /// <summary>
        /// Kept in a field so SetDeleteTip, called from the delete thread, can update the dialog
        /// through the dispatcher.
        /// </summary>
        private DeleteProgressWindow deleteWindow = null;
        #endregion

        #endregion

        /// <summary>
        /// Loading begins at once on a background thread, so the constructor returns before any
        /// collection is filled.
        /// </summary>
        public ARiBookViewModel(MenuItemModel menuItem, ARDetailBaseControlViewModel arControlDetailVM)
            : base(menuItem)
        {
            CreateNoDataControl();

            this.arDetailVM = arControlDetailVM;

            InitBookData();
        }

        #region 加载数据

        /// <summary>
        /// The load runs on a named background thread. Exceptions are logged and not rethrown. The
        /// finally block runs whether the query worked or not: it publishes the count, re-enables
        /// the buttons, marks the load complete and syncs the select-all box.
        /// </summary>
        private void InitBookData()
        {
            Thread trackThread = new Thread(() =>
            {
                try
                {
                    UpdateLoadDataProgress();
                    LoadiBookTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android ibook exception:" + ex.Message);
                }
                finally
                {
                    // The count comes from AllDataList, so documents that fit no category are left
                    // out. A zero count leaves CountVisibiliy as it was.
                    menuItemModel.CountNumber = AllDataList == null ? 0
                    : AllDataList.Count;
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                    }
                    IsDataLoading = Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    menuItemModel.IsBtnEnabled = true;


                    menuItemModel.IsLoadComplete = true;
                    // Clearing the flag here reopens the Refresh guard only after the whole reload
                    // has finished.
                    IsRefreshData = false;

                    CheckCheckBoxState();

                    // The snapshot pointed at rows from before the reload, so it is dropped. The
                    // next search takes a fresh one.
                    CachesBookList = null;
                }
            });
            trackThread.Name = "iBookThread";
            trackThread.Start();
        }

        /// <summary>
        /// Runs the select-all sync on the UI thread. Invoke blocks the loading or deleting thread
        /// until it returns. Nothing happens when no WPF Application exists.
        /// </summary>
        private void CheckCheckBoxState()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (viewControl != null && viewControl._baseCheck != null)
                    {
                        viewControl.CheckSelectAllBoxState();
                    }
                });
            }
        }

        /// <summary>
        /// Runs on a background thread. It queries the device, then does all collection changes
        /// through the dispatcher because the lists are bound to the view. Existing category nodes
        /// are emptied rather than rebuilt, so the user's selected category survives a refresh.
        /// </summary>
        private void LoadiBookTracks()
        {
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);

            try
            {
                LogMessager.WriteInfo("Query android ibook from apk");

                // The client is created once with the device address and also stored in the base
                // arCommunicate. Later refreshes reuse it.
                if (_httpiBook == null)
                {
                    _httpiBook = new HttpiBook(menuItemModel.IPAddressPort);
                    arCommunicate = _httpiBook;
                }

                // A null or empty result is only logged. The rest of the method treats it as "no
                // documents" and shows the placeholder.
                data = _httpiBook.Query<List<HttpDocumentModel>>();

                if (data != null && data.Count > 0)
                {
                    LogMessager.WriteInfo("Query android ibook from apk end.count:" + data.Count);
                }
                else
                {
                    LogMessager.WriteInfo("Query android ibook from apk failed");
                }

            }
            catch (Exception err)
            {
                LogMessager.WriteInfo("Query Device ibook Is Error. Exception:" + err.Message);
            }

            // Returning here skips the clear and the rebuild, but the finally block in
            // InitBookData still runs.
            if (Application.Current == null)
            {
                return;
            }
            //清空数据
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (BookList != null && BookList.Count > 0)
                {
                    BookList.Clear();
                }

                if (AllDataList != null && AllDataList.Count > 0)
                {
                    AllDataList.Clear();
                }

                // The nodes are kept and only their children cleared, so IsSelected is preserved.
                // InitTypeList runs only when TypeList is empty, normally on the first load.
                if (TypeList != null && TypeList.Count > 0)
                {
                    TypeList.ToList().ForEach(p =>
                    {
                        p.ChildList.Clear();
                    });
                }
                else
                {
                    InitTypeList();
                }
            });

            // Only a non-empty result is converted. Otherwise the lists stay empty from the clear
            // above.
            if (data != null && data.Count >= 1)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (HttpDocumentModel item in data)
                    {
                        // This already runs on the UI thread, and Dispatcher.Invoke on the
                        // dispatcher's own thread runs the delegate directly, so each item is
                        // handled in order.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            AndroidDocumentDataModel docModel = new AndroidDocumentDataModel(item);
                            docModel.Title = item.displayName;
                            docModel.Url = item.filePath;
                            docModel.Size = item.fileSize;
                            // item.time is cast to double and converted by CommonTool's 1970-based
                            // timestamp helper. It is shown as four-digit year, month, day and
                            // 24-hour time.
                            docModel.Time = CommonTool.GetDateTimeFromTimeStamp1970((double)item.time).ToString("yyyy-MM-dd HH:mm:ss");
                            // The extension is upper-cased, e.g. "pdf" becomes "PDF". A missing
                            // extension gives "Unknown". Classification and the type part of
                            // search both read this value.
                            if (!String.IsNullOrEmpty(item.extension))
                            {
                                docModel.Mimetype = item.extension.ToUpper();
                            }
                            else
                            {
                                docModel.Mimetype = "Unknown";
                            }
                            InitTypeData(docModel);
                        });
                    }

                    // After every item is filed, BookList is filled from whichever category is
                    // selected. LoadTypeData needs a non-null node here.
                    var firstSelModel = TypeList.FirstOrDefault(p => p.IsSelected == true);
                    LoadTypeData(firstSelModel);
                });
            }
            else
            {
                // The no-data placeholder is shown because BookList was cleared above.
                IsHasData = Visibility.Visible;
            }
            // Counts and statistics are both taken from AllDataList after the rebuild.
            LoadDataCount = AllDataList.Count;
            StatisticalData();
        }

        /// <summary>
        /// Builds the six category nodes in fixed order: Word, Excel, PPT, PDF, Txt, Epub. Display
        /// names and icon URIs come from language resources by key, and keyTypeName keeps that key.
        /// </summary>
        private void InitTypeList()
        {
            DocumentTypeModel wordModel = new DocumentTypeModel();
            wordModel.keyTypeName = "DocumentType_Word";
            wordModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_Word");
            wordModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_Word")));
            wordModel.DetailType = DocumentTypeEnum.Word;
            // Word starts selected, so the first load shows Word documents and GetMediaFilter has
            // a category to work from.
            wordModel.IsSelected = true;
            TypeList.Add(wordModel);

            DocumentTypeModel excelModel = new DocumentTypeModel();
            excelModel.keyTypeName = "DocumentType_Excel";
            excelModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_Excel");
            excelModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_Excel")));
            excelModel.DetailType = DocumentTypeEnum.Excel;
            TypeList.Add(excelModel);

            DocumentTypeModel pptModel = new DocumentTypeModel();
            pptModel.keyTypeName = "DocumentType_PPT";
            pptModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_PPT");
            pptModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_PPT")));
            pptModel.DetailType = DocumentTypeEnum.PPT;
            TypeList.Add(pptModel);

            DocumentTypeModel pdfModel = new DocumentTypeModel();
            pdfModel.keyTypeName = "DocumentType_PDF";
            pdfModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_PDF");
            pdfModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_PDF")));
            pdfModel.DetailType = DocumentTypeEnum.PDF;
            TypeList.Add(pdfModel);

            DocumentTypeModel txtModel = new DocumentTypeModel();
            txtModel.keyTypeName = "DocumentType_Txt";
            txtModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_Txt");
            txtModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_Txt")));
            txtModel.DetailType = DocumentTypeEnum.Txt;
            TypeList.Add(txtModel);

            DocumentTypeModel epubModel = new DocumentTypeModel();
            epubModel.keyTypeName = "DocumentType_Epub";
            epubModel.TypeName = LanguageResManager.GetResourceValue("DocumentType_Epub");
            epubModel.TypeIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DocumentType_Img_Epub")));
            epubModel.DetailType = DocumentTypeEnum.Epub;
            TypeList.Add(epubModel);
        }

        /// <summary>
        /// Classifies one document from its Mimetype. GetDocumentType also returns, through the ref
        /// argument, the extension used to fetch an icon. A document is added to its category and
        /// to AllDataList only when a node with that DetailType exists, so other types are neither
        /// shown nor counted.
        /// </summary>
        private void InitTypeData(AndroidDocumentDataModel dataModel)
        {
            // The icon cache is created on first use and kept across refreshes, so GetIcon runs at
            // most once per document type for this view model.
            if (ImgCacheDic == null)
            {
                ImgCacheDic = new Dictionary<DocumentTypeEnum, BitmapSource>();
            }
            string expandName = "";
            DocumentTypeEnum docType = FileImageManager.GetDocumentType(dataModel.Mimetype, ref expandName);

            // Cached per type, not per extension. Two extensions that map to the same type share
            // whichever icon was fetched first.
            if (ImgCacheDic.ContainsKey(docType))
            {
                dataModel.FileIcon = ImgCacheDic[docType];
            }
            else
            {
                BitmapSource src = FileImageManager.GetIcon(expandName);
                dataModel.FileIcon = src;
                ImgCacheDic.Add(docType, src);
            }

            DocumentTypeModel typeModel = TypeList.FirstOrDefault(p => p.DetailType == docType);
            if (typeModel != null && typeModel.ChildList != null)
            {
                typeModel.ChildList.Add(dataModel);
                AllDataList.Add(dataModel);
            }
        }

        /// <summary>
        /// Clears the check on every child of the given category, visible or not. The ToList
        /// snapshot is what gets enumerated.
        /// </summary>
        public void CleanSelect(DocumentTypeModel typeModel)
        {
            typeModel.ChildList.ToList().ForEach(p =>
            {
                p.IsSelected = false;
            });
        }

        /// <summary>
        /// Replaces the visible rows with the given category's children. The argument must not be
        /// null, and because BookList is bound, callers here run it on the UI thread.
        /// </summary>
        public void LoadTypeData(DocumentTypeModel typeModel)
        {
            BookList.Clear();
            typeModel.ChildList.ToList().ForEach(p =>
            {
                BookList.Add(p);
            });

            // Shows the no-data placeholder when the category is empty and hides it otherwise.
            int count = BookList == null ? 0 : BookList.Count;
            IsHasData = count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 初始化搜索
        /// </summary>
        public void InitSearch()
        {
            // Resetting lastSearchData means the next SearchData call with the old text is not
            // skipped as a repeat. An empty search still is, because it equals the reset value.
            CachesBookList = null;
            lastSearchData = "";
            ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
        }

        /// <summary>
        /// 列表视图切换到网格视图
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            // This pair and the one below toggle between the two layouts by setting one visible
            // and the other collapsed.
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }

        /// <summary>
        /// 网格视图切换到列表视图
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        #endregion

        #region 导入
        /// <summary>
        /// Files come from one of two sources. If a drop is pending, the dropped paths are used
        /// once and the drop state is cleared. Otherwise a file dialog opens, filtered to the
        /// selected category. The chosen files go to an AndroidImportViewModel that shares this
        /// client, and its completion triggers a Refresh.
        /// </summary>
        public override void AddData()
        {
            string[] files = null;
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    files = DropFilePathes;
                }
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                // An empty filter means no category is selected, so the import stops before a
                // dialog opens.
                string expandName = GetMediaFilter();
                if (String.IsNullOrEmpty(expandName))
                {
                    LogMessager.WriteInfo("Get Document Filter Error.");
                    return;
                }
                files = ToolsHelperView.FileChooseDialog(expandName, true);
            }

            //弹出文件选择框
            if (files == null || files.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // The limit is read from the "AddDataCount" resource and shown in a tip. Execution
            // then carries on to the import below.
            if (files.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(String.Format(
                    LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
                    , ButtonType.Ok, false, "", ImageType.Alert);
            }

            LogMessager.WriteInfo(string.Format("Import android {0} file count:{1}",
                menuItemModel.ItemCategory, files.Count()));

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidFile,
                EventAction.Start, DetailOp.Import, menuItemModel.ItemCategory.ToString(), files.Count());

            // The transfer view model gets the same HttpiBook client. Both events are hooked
            // before the view opens so no notification is missed.
            androidTransferVM = new AndroidImportViewModel(files, menuItemModel, _httpiBook);
            androidTransferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
            androidTransferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
            AndroidTransferExportControl tranferControl = new AndroidTransferExportControl(menuItemModel);
            tranferControl.DataContext = androidTransferVM;
            OnOpenTransferViewEvent(tranferControl);
        }

        /// <summary>
        /// Runs when the import view finishes. It records the analytics end with the success count,
        /// unhooks itself and clears any drop state. Refresh then reloads the list so imported
        /// files appear.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence()
                .CreateActionToAnayticsLibrary(CategoryEnum.AndroidFile, EventAction.End,
                DetailOp.Import, menuItemModel.ItemCategory.ToString(), successCount);

            if (androidTransferVM != null)
            {
                // Only the completion handler is removed here. The close handler stays attached
                // until the view closes.
                androidTransferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            }

            if (IsDropImport)
            {
                DropFilePathes = null;
            }

            IsDropImport = false;
            Refresh();
        }

        /// <summary>
        /// Unhooks and drops the import view model. If close arrives before completion, the
        /// completion handler finds it null and skips its own unhook.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Maps the selected category to a dialog filter fragment that starts with "|". For
        /// example, Excel gives "|*.xls;*.xlsx". With no selected category it returns "", which
        /// AddData treats as an error.
        /// </summary>
        public String GetMediaFilter()
        {
            String expandName = "";

            #region 列表获取数据
            var firstSelModel = TypeList.FirstOrDefault(p => p.IsSelected == true);
            if (firstSelModel != null)
            {
                switch (firstSelModel.DetailType)
                {
                    case DocumentTypeEnum.Word:
                        expandName = "|*.doc;*.docx;*.word";
                        break;
                    case DocumentTypeEnum.Excel:
                        expandName = "|*.xls;*.xlsx";
                        break;
                    case DocumentTypeEnum.PPT:
                        expandName = "|*.ppt;*.pptx";
                        break;
                    case DocumentTypeEnum.PDF:
                        expandName = "|*.pdf";
                        break;
                    case DocumentTypeEnum.Txt:
                        expandName = "|*.txt";
                        break;
                    case DocumentTypeEnum.Epub:
                        expandName = "|*.epub;*.zyepub";
                        break;
                }
            }
            #endregion

            return expandName;
        }
        #endregion

        #region 传输到iTunes
        /// <summary>
        /// Resets the counters and picks items with GetOperationItems, which also sets totalCount
        /// and totalSize. It then runs AdBookToiTunes synchronously, relaying its progress and item
        /// names. successCount is copied from the manager after ToiTunes returns.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            copySize = 0d;
            totalSize = 0;
            successCount = 0;

            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));

            OnTransferMessageEvent(String.Format(
                LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            var exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                // An empty selection reports 100% and returns without raising the count event.
                OnTransferProgressEvent(100d);
                return;
            }
            List<HttpDocumentModel> exportData = new List<HttpDocumentModel>();
            foreach (AndroidDocumentDataModel item in exportItems)
            {
                exportData.Add(item._documentM);
            }
            adToiTunesManager = new AdBookToiTunes(_httpiBook);
            adToiTunesManager.TransferProgressEvent += adToiTunesManager_TransferProgressEvent;
            adToiTunesManager.SingleTransferItemEvent += adToiTunesManager_SingleTransferItemEvent;
            adToiTunesManager.ToiTunes(menuItemModel, exportData);
            // Unhooked right after the blocking call so a later transfer does not get duplicate
            // notifications.
            adToiTunesManager.TransferProgressEvent -= adToiTunesManager_TransferProgressEvent;
            adToiTunesManager.SingleTransferItemEvent -= adToiTunesManager_SingleTransferItemEvent;
            successCount = adToiTunesManager.successCount;

            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));

            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            adToiTunesManager = null;

            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }
        private void adToiTunesManager_TransferProgressEvent(double process)
        {
            OnTransferProgressEvent(process);
        }

        private void adToiTunesManager_SingleTransferItemEvent(string name)
        {
            OnTransferFileInfoEvent(name);
        }
        #endregion

        #region 传输到PC
        /// <summary>
        /// Exports the chosen documents to a folder on the PC. The destination is the first dropped
        /// path after a drag-export, otherwise the configured path for this category. successCount
        /// grows through the shared success handler while Export blocks. After that, progress is
        /// set to 100%, analytics are recorded and the elapsed time is logged.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0d;
            totalSize = 0;
            successCount = 0;

            // currCount is reset together with the other counters before any events arrive.
            currCount = 0;

            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));

            OnTransferMessageEvent(String.Format(
                LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            var exportItems = GetOperationItems(isAllExport);

            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100d);
                return;
            }

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidFile,
                 EventAction.Start, DetailOp.Export,
                 menuItemModel.ItemCategory.ToString(), exportItems.Count());

            List<HttpDocumentModel> exportData = new List<HttpDocumentModel>();
            foreach (AndroidDocumentDataModel item in exportItems)
            {
                exportData.Add(item._documentM);
            }

            totalCount = exportData.Count;

            DateTime startTime = DateTime.Now;
            string exportPath = "";
            // The drag flag is used only once, so the next export falls back to the configured
            // path.
            if (IsDragExport)
            {
                IsDragExport = false;
                if (DropFilePathes.Length > 0)
                {
                    exportPath = DropFilePathes[0];
                }
            }
            if (String.IsNullOrEmpty(exportPath))
            {
                exportPath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }

            // With no client yet, nothing is exported, but the method still reports 100% and a
            // success count of 0.
            if (_httpiBook != null)
            {
                _httpiBook.SingleTransferItemEvent += adBook_SingleTransferItemEvent;
                _httpiBook.TransferProgressEvent += adBook_TransferProgressEvent;
                _httpiBook.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;

                // Blocks until the export ends. The returned result string is only logged.
                string result = _httpiBook.Export(exportPath, exportData);
                LogMessager.WriteInfo(String.Format("Transfer android {0} result:{1}.", menuItemModel.MenuItemName, result));

                _httpiBook.SingleTransferItemEvent -= adBook_SingleTransferItemEvent;
                _httpiBook.TransferProgressEvent -= adBook_TransferProgressEvent;
                _httpiBook.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                _httpiBook.DisposeAndroidCommunicate();
            }

            OnTransferProgressEvent(100d);

            DateTime endTime = DateTime.Now;
            LogMessager.WriteInfo(String.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidFile,
                EventAction.End, DetailOp.Export,
                menuItemModel.ItemCategory.ToString(), successCount);

            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            // Subtracting and taking Duration gives the absolute elapsed time. For example, a
            // start at 10 s and an end at 12.5 s logs 2.5.
            TimeSpan start_ts = new TimeSpan(startTime.Ticks);
            TimeSpan end_ts = new TimeSpan(endTime.Ticks);
            TimeSpan SubTime = start_ts.Subtract(end_ts).Duration();
            LogMessager.WriteInfo("Export Time:" + SubTime.TotalSeconds);

            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }
        private void adBook_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        private void adBook_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }
        #endregion

        #region 传输到Device
        /// <summary>
        /// 获取导出到Device数据
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <param name="exportCount"></param>
        /// <returns></returns>
        public List<String> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            List<String> importData = new List<string>();
            string rootPath = RecoverySingle.CreateInstence().ExportPath;
            string tempExportPath = "";
            // With no root export path, no folder is made and no export runs. An empty list comes
            // back, though exportCount is still set.
            if (!String.IsNullOrEmpty(rootPath))
            {
                tempExportPath = System.IO.Path.Combine(rootPath, "Temp");
                tempExportPath = System.IO.Path.Combine(tempExportPath, menuItemModel.ItemCategory.ToString());

                if (System.IO.Directory.Exists(tempExportPath))
                {
                    // Old files are deleted first so the returned list holds only files from this
                    // run.
                    ToolsHelperView.DeleteFolderFiles(tempExportPath);
                }

                if (!System.IO.Directory.Exists(tempExportPath))
                {
                    System.IO.Directory.CreateDirectory(tempExportPath);
                }
            }

            List<HttpDocumentModel> exportData = new List<HttpDocumentModel>();
            var exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidDocumentDataModel item in exportItems)
                {
                    exportData.Add(item._documentM);
                }
            }
            exportCount = exportData.Count();

            //开始导出
            if (!String.IsNullOrEmpty(tempExportPath) && System.IO.Directory.Exists(tempExportPath))
            {
                if (_httpiBook != null)
                {
                    _httpiBook.SingleTransferItemEvent += document_SingleTransferItemEvent;
                    _httpiBook.TransferProgressEvent += document_TransferProgressEvent;
                    _httpiBook.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                    string ret = _httpiBook.Export(tempExportPath, exportData);

                    // Only these two result codes get their own log line. Any other result passes
                    // without logging.
                    if (ret == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (ret == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }

                    _httpiBook.SingleTransferItemEvent -= document_SingleTransferItemEvent;
                    _httpiBook.TransferProgressEvent -= document_TransferProgressEvent;
                    _httpiBook.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;

                    RecoveryInitStatus();
                    _httpiBook.DisposeAndroidCommunicate();
                }

                //获取导出数据
                string[] exportFiles = System.IO.Directory.GetFiles(tempExportPath);
                if (exportFiles != null && exportFiles.Length > 0)
                {
                    foreach (string file in exportFiles)
                    {
                        importData.Add(file);
                    }
                }
            }

            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, importData.Count));

            return importData;
        }

        /// <summary>
        /// 跳过
        /// </summary>
        /// <param name="isAllItem"></param>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            // Records each chosen item's title as skipped. GetOperationItems still sets totalCount
            // and totalSize and applies the free-item limit here too.
            var exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidDocumentDataModel item in exportItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                }
            }
        }

        /// <summary>
        /// Shared by the PC export, the device staging export and delete. It adds the reported
        /// count only on success. Delete resets successCount before starting, and ExportToPC resets
        /// it on entry.
        /// </summary>
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
        }

        private void document_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        private void document_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        #endregion

        #region 获取数据
        /// <summary>
        /// 获取选中数据的数量
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Counts only the visible rows, i.e. the current category or search result. This
            // differs from GetOperationItems, which checks all of AllDataList.
            if (BookList == null || BookList.Count == 0)
            {
                return 0;
            }
            var selItems = BookList.Where(m => m.IsSelected == true);
            if (selItems != null && selItems.Count() > 0)
            {
                return selItems.Count();
            }
            return 0;
        }
        /// <summary>
        /// 根据条件获取导入数据
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        private IEnumerable<AndroidDocumentDataModel> GetOperationItems(bool isAllItem)
        {
            IEnumerable<AndroidDocumentDataModel> selItems = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    var validTool = ProgramValidTools.getInstance();
                    if (AllDataList.Count > validTool.FreeItems)
                    {
                        validTool.IsExceedLimit = true;
                        selItems = AllDataList.ToList().GetRange(0, validTool.FreeItems);
                    }
                    else
                    {
                        selItems = AllDataList.ToList();
                    }
                }
                else
                {
                    selItems = AllDataList.ToList();
                }
            }
            else
            {
                var exItems = AllDataList.ToList().Where(m => m.IsSelected == true).ToList();
                if (exItems != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        var validTool = ProgramValidTools.getInstance();
                        if (exItems.Count() > validTool.FreeItems)
                        {
                            validTool.IsExceedLimit = true;
                            selItems = exItems.GetRange(0, validTool.FreeItems);
                        }
                        else
                        {
                            selItems = exItems;
                        }
                    }
                    else
                    {
                        selItems = exItems;
                    }
                }
            }

            if (selItems != null && selItems.Count() > 0)
            {
                // totalSize is the sum of each document's Size, and callers use it for progress
                // accounting.
                totalCount = selItems.Count();
                totalSize = selItems.Sum(t => t.Size);

                LogMessager.WriteInfo("Android iBook Total Size:"
                    + totalSize + " Total Count:" + totalCount);
                return selItems;
            }
            return null;
        }

        #endregion

        #region android设备导入
        /// <summary>
        /// Sends staged files to the device through the client, which must already exist from a
        /// load. In clone mode it first passes the last queried device list to EraseBook. Item
        /// names and per-item results are forwarded while Import blocks.
        /// </summary>
        public void AndroidDataToAndroidDevice(List<string> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpiBook.EraseBook(data);
                }

                LogMessager.WriteInfo(String.Format("AndroidDataToAndroidDevice method,"
                    +"Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));

                _httpiBook.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
                _httpiBook.SingleTransferItemEvent += ad_SingleTransferItemEvent;
                _httpiBook.TransferProgressEvent += ad_TransferProgressEvent;

                _httpiBook.Import(importData);

                _httpiBook.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                _httpiBook.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                _httpiBook.TransferProgressEvent -= ad_TransferProgressEvent;
            }
        }

        private void ad_TransferProgressEvent(double progress)
        {
        }

        private void ad_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        /// <summary>
        /// Each per-item result is passed on as an import result with its count.
        /// </summary>
        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            OnImportResultEvent(isSucess, count);
        }

        #endregion

        #region 搜索
        /// <summary>
        /// Filters the rows of the category being viewed. The first search snapshots BookList into
        /// CachesBookList, and later searches filter that snapshot, not the already filtered rows.
        /// Empty text restores the snapshot and discards it. A repeat of the previous text returns
        /// false with no change. Otherwise the result is true when rows are shown.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData)
            {
                return false;
            }

            lastSearchData = searchContent;

            if (CachesBookList == null)
            {
                // The snapshot is taken only once per search session, so narrowing and then
                // widening the text still searches the full category.
                CachesBookList = BookList.ToList();
            }

            if (Application.Current == null)
            {
                return false;
            }

            // Empty text ends the search. Check states are carried through IsSearchSelected, and
            // the full rows are restored on the UI thread.
            if (String.IsNullOrEmpty(searchContent))
            {
                if (CachesBookList != null && CachesBookList.Count > 0)
                {
                    foreach (AndroidDocumentDataModel item in CachesBookList)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BookList.Clear();
                    foreach (AndroidDocumentDataModel item in CachesBookList)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        BookList.Add(item);
                    }
                    CachesBookList = null;
                    if (BookList != null && BookList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                });

                return true;
            }
            else
            {
                // The type is matched too, so "pdf" or "p df" matches every row whose Mimetype is
                // "PDF".
                List<AndroidDocumentDataModel> contactVMList = CachesBookList.FindAll(
                    delegate (AndroidDocumentDataModel b)
                    {
                        // Title, type and searchContent are lowercased with spaces removed, so
                        // "my book" matches "My Book".
                        return b.Title.ToLower().Replace(" ", "").Contains(searchContent.ToLower().Replace(" ", ""))
                        || b.Mimetype.ToLower().Replace(" ", "").Contains(searchContent.ToLower().Replace(" ", ""));
                    });
                if (contactVMList != null && contactVMList.Count > 0)
                {
                    foreach (AndroidDocumentDataModel item in contactVMList)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BookList.Clear();
                            foreach (AndroidDocumentDataModel item in contactVMList)
                            {
                                item.IsSelected = item.IsSearchSelected;
                                BookList.Add(item);
                            }
                        });
                    }
                }
                else
                {
                    // No matches empties the visible rows, and the placeholder below is then
                    // shown.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BookList.Clear();
                        });
                    }
                }

                if (BookList != null && BookList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                    return true;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
            }
            return false;
        }
        #endregion

        #region 统计数据
        /// <summary>
        /// Passes the count and total byte size of AllDataList to the base statistics. Both are
        /// zero when the list is empty.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;

            int count = 0;
            Int64 size = 0;
            if (AllDataList != null && AllDataList.Count > 0)
            {
                count = AllDataList.Count;
                size = AllDataList.Sum(t => t.Size);
            }
            StatisticalDatas(count, size);
        }
        #endregion

        #region 刷新数据
        /// <summary>
        /// Starts a reload unless one is already running. The flag is set here, before the thread
        /// starts, and cleared in InitBookData's finally block, so overlapping calls are dropped.
        /// The new thread only calls InitBookData, which starts the real loading thread, so Refresh
        /// returns at once.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            Thread refreshThread = new Thread(() =>
            {
                InitBookData();
            });
            refreshThread.Name = "AndroidiBookRefreshThread";
            refreshThread.Start();
        }
        #endregion

        #region 删除方法

        /// <summary>
        /// Collects the checked visible rows and asks for confirmation, with a singular message for
        /// one item and a plural one otherwise. On yes it opens the progress dialog, and the actual
        /// deletion starts from the dialog's load event. With nothing checked, it shows a no-data
        /// message when the placeholder is visible, otherwise a tip to select items. It always
        /// returns true.
        /// </summary>
        public bool Delete()
        {
            ariBookDeleteList = GetADData(false);
            if (ariBookDeleteList != null && ariBookDeleteList.Count > 0)
            {
                String message = "";
                if (ariBookDeleteList.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                bool isOK = ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO,
                    false, "", ImageType.Alert);
                if (isOK)
                {
                    // successCount is reset so the completion text counts only this deletion.
                    successCount = 0;

                    ProgramCaches caches = ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(message);
                    deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                }
            }
            else
            {
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"),
                        ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok,
                        false, "", ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),
                        ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            return true;
        }

        /// <summary>
        /// Works on BookList, the visible rows, and returns an empty list rather than null when
        /// nothing qualifies.
        /// </summary>
        public List<HttpDocumentModel> GetADData(bool isAllItem)
        {
            List<HttpDocumentModel> ARets = new List<HttpDocumentModel>();
            IEnumerable<AndroidDocumentDataModel> selItems = null;
            if (isAllItem)
            {
                selItems = BookList;
            }
            else
            {
                selItems = BookList.Where(m => m.IsSelected == true);
            }

            if (selItems != null && selItems.Count() > 0)
            {
                foreach (AndroidDocumentDataModel item in selItems)
                {
                    ARets.Add(item._documentM);
                }
            }

            return ARets;
        }

        /// <summary>
        /// Deletion runs off the UI thread once the dialog has loaded. While Delete blocks,
        /// successes are counted and each removed path is taken out of every collection. After
        /// that, the dialog shows completion, the base ClearSearch runs, and the statistics,
        /// placeholder and select-all box are brought up to date.
        /// </summary>
        private void deleteWindow_LoadSucessEvent()
        {
            Thread deleteThread = new Thread(() =>
            {
                _httpiBook.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                _httpiBook.SingleDeleteADTrackEvent += _httpiBook_SingleDeleteADTrackEvent;
                _httpiBook.Delete(ariBookDeleteList);
                _httpiBook.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                _httpiBook.SingleDeleteADTrackEvent -= _httpiBook_SingleDeleteADTrackEvent;

                String message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(message, true);

                ariBookDeleteList = null;

               #region 刷新数据               
                ClearSearch(true);
                #endregion

                StatisticalData();

                if (BookList != null && BookList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }

                CheckCheckBoxState();
            });
            deleteThread.Name = "delete_iBook_thread";
            deleteThread.Start();
        }

        /// <summary>
        /// The id is a device file path, matched against filePath and Url in RemoveCollection.
        /// </summary>
        private void _httpiBook_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// BeginInvoke queues the update without blocking the delete thread, so successCount is
        /// read when the queued action runs. The completion text uses the singular resource for 0
        /// or 1 and the plural one otherwise, e.g. 3 uses "…_ComPlex".
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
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
        /// Removes the document with this path from the raw list, AllDataList, BookList, the
        /// selected category's children and the search snapshot. Invoke blocks the delete thread
        /// until this finishes, so each removal is done before the next notification.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        HttpDocumentModel item = data.FirstOrDefault(p => p.filePath == vID);
                        if (item != null)
                        {
                            data.Remove(item);
                        }

                        AndroidDocumentDataModel itemVMDevice = AllDataList.FirstOrDefault(p => p.Url == vID);
                        if (itemVMDevice != null)
                        {
                            AllDataList.Remove(itemVMDevice);
                        }

                        AndroidDocumentDataModel itemVMMove = BookList.FirstOrDefault(p => p.Url == vID);
                        if (itemVMMove != null)
                        {
                            BookList.Remove(itemVMMove);
                        }

                        // Only the selected category is searched. Deleted rows come from BookList,
                        // which was filled from that category.
                        DocumentTypeModel selTypeModel = TypeList.FirstOrDefault(p => p.IsSelected == true);
                        if (selTypeModel != null)
                        {
                            AndroidDocumentDataModel itemVM = selTypeModel.ChildList.FirstOrDefault(t => t.Url == vID);
                            if (itemVM != null)
                            {
                                selTypeModel.ChildList.Remove(itemVM);
                            }
                        }

                        // The snapshot exists only while a search is active, hence the
                        // null-conditional lookup.
                        AndroidDocumentDataModel cacheItem = CachesBookList?.FirstOrDefault(p => p.Url == vID);
                        if (cacheItem != null)
                        {
                            CachesBookList.Remove(cacheItem);
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }
        #endregion

        #region 传输iOS设备
        /// <summary>导入多媒体到手机端　.</summary>
        public override void ImportToDevice()
        {
        }

        /// <summary>预览多媒体.</summary>
        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }
        #endregion

        #region 跳过,暂停，开始命令
        /// <summary>
        /// 跳过
        /// </summary>
        public override void SkipCommand()
        {
            // Clears any pause first (flag, autoReset signal and client start), then sets IsSkip
            // and forwards the skip to the client.
            ReStartCommand();
            IsSkip = true;
            if (_httpiBook != null)
            {
                _httpiBook.SkipCommand();
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public override void PauseCommand()
        {
            // Sets the pause flag and also asks the client to pause, if it exists.
            IsSuspend = true;
            if (_httpiBook != null)
            {
                _httpiBook.PauseCommand();
            }
        }

        /// <summary>
        /// 重新开始
        /// </summary>
        public override void ReStartCommand()
        {
            // Clears the pause flag, releases anything waiting on autoReset, and tells the client
            // to carry on.
            IsSuspend = false;
            if (autoReset!=null)
            {
                autoReset.Set();
            }
            if (_httpiBook != null)
            {
                _httpiBook.StartCommand();
            }
        }

        /// <summary>
        /// Records the title of every visible row as skipped, whether checked or not.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (BookList != null && BookList.Count > 0)
            {
                foreach (AndroidDocumentDataModel item in BookList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                }
            }
        }
        #endregion
    }
}
