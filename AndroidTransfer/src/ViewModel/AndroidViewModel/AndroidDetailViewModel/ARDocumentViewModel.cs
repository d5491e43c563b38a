/*
 * Shows the device documents that the shared ARDocumentHelper classes as OTHER, and sends chosen
 * ones on through a temporary export folder. InitDocumentData clears the list, subscribes to the
 * helper's events and, when IsRefreshData is set, starts a read. Each reported document becomes an
 * AndroidDocumentDataModel added on the UI dispatcher, and completion updates counts, visibility
 * and button state, then clears IsRefreshData. GetToDeviceTracks picks items (capped at the
 * free-item limit when unregistered), fits them to the device's free space, exports them through
 * the helper's HttpDocument and returns the files found in the folder. SearchData filters against
 * a cached full copy, and Skip, Pause and ReStart forward to that same HttpDocument.
 */
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public class ARDocumentViewModel : DetailManagerBase, IRefreshAndDel
    {
        private ObservableCollection<AndroidDocumentDataModel> documentList = new ObservableCollection<AndroidDocumentDataModel>();
        public ObservableCollection<AndroidDocumentDataModel> DocumentList
        {
            get { return documentList; }
            set
            {
                documentList = value;
            }
        }
        private List<AndroidDocumentDataModel> CachesDocumentList;

        public ARDocumentViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            this.CreateNoDataControl(null, null, null, true);
            InitDocumentData();
        }

        /// <summary>
        /// Without Application.Current the method returns before touching anything, including the
        /// read. DocumentList is changed only through the dispatcher in this class.
        /// </summary>
        public void InitDocumentData()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.documentList.Clear();
            }));
            this.IsDataLoading = Visibility.Visible;
            this.SetDetailToolsBtnEnable(false);

            ARDocumentHelper _documentHelper = ARDocumentHelper.getInstence();
            // Handlers are added before the read because ReadDocumentData raises completion right
            // after Query returns; a handler added afterwards would miss it.
            _documentHelper.CollectDocumentEvent += OnCollectDocumentEvent;
            _documentHelper.CollectDataCompletedEvent += OnCollectDataCompletedEvent;
            // When IsRefreshData is false no read runs and the list stays cleared; Refresh sets
            // the flag before calling this on a worker thread.
            if (this.IsRefreshData)
            {
                try
                {
                    _documentHelper.ReadDocumentData(menuItemModel.SerialNo);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Load Android document exception:" + ex.Message);
                    // Completion is raised by hand so the loading indicator, the counts and the
                    // tool buttons are restored even when the read throws.
                    OnCollectDataCompletedEvent();
                }
            }
            UpdateLoadDataProgress();
        }

        private void OnCollectDocumentEvent(HttpDocumentModel documentModel)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Each item is built inside the dispatcher call because it is added to the
                // observable list straight away.
                AndroidDocumentDataModel documentItem = new AndroidDocumentDataModel(documentModel);
                documentItem.Title = documentModel.displayName;
                documentItem.Url = documentModel.filePath;

                documentItem.Size = documentModel.fileSize;
                // A missing extension shows as "Unknown"; otherwise it is upper-cased, so "pdf"
                // displays as "PDF".
                if (string.IsNullOrEmpty(documentModel.extension))
                {
                    documentItem.Mimetype = "Unknown";
                }
                else
                {
                    documentItem.Mimetype = documentModel.extension.ToUpper();
                }

                // The document time is treated as a timestamp counted from 1970 and formatted as
                // yyyy-MM-dd HH:mm:ss.
                documentItem.Time = CommonTool.GetDateTimeFromTimeStamp1970(documentModel.time).ToString("yyyy-MM-dd HH:mm:ss");

                this.documentList.Add(documentItem);
                // LoadDataCount follows the list size as each item arrives.
                this.LoadDataCount = documentList.Count;
            }));
        }

        //更新列表数据
        private void OnCollectDataCompletedEvent()
        {
            // Removing the document handler stops later helper reads from adding to this list
            // until InitDocumentData subscribes again.
            ARDocumentHelper.getInstence().CollectDocumentEvent -= OnCollectDocumentEvent;
            StatisticalData();
            menuItemModel.CountNumber = documentList == null ? 0 : documentList.Count;
            // A count of zero shows the no-data panel; CountVisibiliy is left as it was in that
            // branch.
            if (menuItemModel.CountNumber > 0)
            {
                this.menuItemModel.CountVisibiliy = Visibility.Visible;
                IsHasData = Visibility.Collapsed;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            this.menuItemModel.IsLoadComplete = true;
            this.IsDataLoading = Visibility.Collapsed;
            this.SetDetailToolsBtnEnable(true);

            // Clearing the flag lets Refresh start another load.
            IsRefreshData = false;
        }

        /// <summary>
        /// Exports the chosen items into ExportPath\Temp\&lt;ItemCategory&gt; and returns every
        /// file found there. An item is taken while the running total of sizes seen so far, skipped
        /// items included, stays below the deviceFreeSpace passed in. Each taken item's size is subtracted from
        /// deviceFreeSpace, and the caller sees the new value.
        /// </summary>
        public List<String> GetToDeviceTracks(bool isAllItem, ref long deviceFreeSpace)
        {
            List<String> workList = new List<string>();
            string exportPath = RecoverySingle.CreateInstence().ExportPath;
            string tempFilesFolder = "";
            // With no ExportPath the folder stays empty, so export and file listing are skipped
            // and an empty list comes back, though the selection loop below has still reduced
            // deviceFreeSpace.
            if (!string.IsNullOrEmpty(exportPath))
            {
                tempFilesFolder = System.IO.Path.Combine(exportPath, "Temp");
                tempFilesFolder = System.IO.Path.Combine(tempFilesFolder, menuItemModel.ItemCategory.ToString());
                // An existing folder is passed to DeleteFolderFiles and created again if it is
                // gone, since GetFiles below returns everything in it.
                if (System.IO.Directory.Exists(tempFilesFolder))
                {
                    ToolsHelperView.DeleteFolderFiles(tempFilesFolder);
                }
                if (!System.IO.Directory.Exists(tempFilesFolder))
                {
                    System.IO.Directory.CreateDirectory(tempFilesFolder);
                }
            }

            List<HttpDocumentModel> documentModelList = new List<HttpDocumentModel>();
            IEnumerable<AndroidDocumentDataModel> temp = GetOperationItems(isAllItem);
            if (temp != null && temp.Count() > 0)
            {
                long itemSize = 0;
                // Sizes are compared against the free space as it was on entry, using a strict
                // less-than. With 100 free and sizes 40, 50 and 30, the totals are 40 (taken), 90
                // (taken) and 120 (skipped), so deviceFreeSpace ends at 10.
                long freeSpace = deviceFreeSpace;
                foreach (AndroidDocumentDataModel documentModel in temp)
                {
                    itemSize += documentModel.Size;
                    if (itemSize < freeSpace)//device free space
                    {
                        documentModelList.Add(documentModel._documentM);
                        deviceFreeSpace = deviceFreeSpace - documentModel.Size;
                    }
                    else
                    {
                        // Each skipped item is recorded with the out-of-space key so the result
                        // view can report why.
                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(documentModel.Title,
                            "Ex_Op_OutOfSpace_AndroidToIOS_File");
                    }
                }
            }

            ARDocumentHelper _documentHelper = ARDocumentHelper.getInstence();
            if (!string.IsNullOrEmpty(tempFilesFolder) && System.IO.Directory.Exists(tempFilesFolder))
            {
                if (_documentHelper._httpDocument != null)
                {
                    // The transfer handlers stay attached only for the Export call, so its
                    // progress reaches this view model alone.
                    _documentHelper._httpDocument.SingleTransferItemEvent += document_SingleTransferItemEvent;
                    _documentHelper._httpDocument.TransferProgressEvent += document_TransferProgressEvent;
                    _documentHelper._httpDocument.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;

                    string exportResult = _documentHelper._httpDocument.Export(tempFilesFolder, documentModelList);

                    // These two result codes are only logged; any result still goes on to list
                    // whatever files the folder holds.
                    if (exportResult == "0039")
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (exportResult == "0002")
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Device serianumber is null.");
                    }

                    // Handlers are detached before the communicator is disposed.
                    _documentHelper._httpDocument.SingleTransferItemEvent -= document_SingleTransferItemEvent;
                    _documentHelper._httpDocument.TransferProgressEvent -= document_TransferProgressEvent;
                    _documentHelper._httpDocument.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    RecoveryInitStatus();
                    _documentHelper._httpDocument.DisposeAndroidCommunicate();
                }
                // GetFiles returns full paths, which become the returned work list.
                string[] files = System.IO.Directory.GetFiles(tempFilesFolder);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        workList.Add(file);
                    }
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, workList.Count));
            return workList;
        }

        /// <summary>
        /// Records every operation item as skipped without a reason key. GetOperationItems also
        /// sets the totals and may set IsExceedLimit here.
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            IEnumerable<AndroidDocumentDataModel> temp = GetOperationItems(isAllItem);
            if (temp != null && temp.Count() > 0)
            {
                foreach (AndroidDocumentDataModel documentModel in temp)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(documentModel.Title);
                }
            }
        }

        // 单项传输成功事件
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {

        }

        //开始传输
        private void document_SingleTransferItemEvent(string itemName)
        {
            // Forwards the name of the item now being sent to the base transfer-info event.
            this.OnTransferFileInfoEvent(itemName);
        }

        // 进度条更新事件
        private void document_TransferProgressEvent(double progress)
        {
            // Forwards the export progress unchanged to the base progress event.
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Counts IsSelected items in the displayed DocumentList, so items hidden by a search are
        /// not counted.
        /// </summary>
        public override int GetSelectCount()
        {
            if (DocumentList == null || DocumentList.Count == 0)
            {
                return 0;
            }
            IEnumerable<AndroidDocumentDataModel> temp = DocumentList.Where<AndroidDocumentDataModel>(m => m.IsSelected);
            if (temp != null && temp.Count() > 0)
            {
                return temp.Count();
            }
            return 0;
        }

        /// <summary>
        /// Returns either the whole displayed list or its selected items. When the software is
        /// unregistered, only the first FreeItems entries in list order are kept and IsExceedLimit
        /// is set; with a limit of 20 and 35 selected, items 0 to 19 are used. As a side effect it
        /// sets totalCount and totalSize, and it returns null rather than an empty list when
        /// nothing qualifies.
        /// </summary>
        private IEnumerable<AndroidDocumentDataModel> GetOperationItems(bool isAllItem)
        {
            List<AndroidDocumentDataModel> workList = null;
            if (isAllItem)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validInstence = ProgramValidTools.getInstance();
                    if (DocumentList.Count > validInstence.FreeItems)
                    {
                        validInstence.IsExceedLimit = true;
                        workList = DocumentList.ToList<AndroidDocumentDataModel>().GetRange(0, validInstence.FreeItems);
                    }
                    else
                    {
                        workList = DocumentList.ToList<AndroidDocumentDataModel>();
                    }
                }
                else
                {
                    workList = DocumentList.ToList<AndroidDocumentDataModel>();
                }
            }
            else
            {
                // ToList never yields null, so this check always passes and an empty selection
                // reaches the null return below.
                List<AndroidDocumentDataModel> selectItems = DocumentList.Where<AndroidDocumentDataModel>(m => m.IsSelected).ToList();
                if (selectItems != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validInstence = ProgramValidTools.getInstance();
                        if (selectItems.Count() > validInstence.FreeItems)
                        {
                            validInstence.IsExceedLimit = true;
                            workList = selectItems.GetRange(0, validInstence.FreeItems);
                        }
                        else
                        {
                            workList = selectItems;
                        }
                    }
                    else
                    {
                        workList = selectItems;
                    }
                }
            }
            if (workList != null && workList.Count() > 0)
            {
                totalCount = workList.Count();
                totalSize = workList.Sum<AndroidDocumentDataModel>(t => t.Size);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                return workList;
            }
            return null;
        }

        /// <summary>
        /// The first call takes a snapshot of the full list into CachesDocumentList, and searches
        /// filter that snapshot. Empty search text restores it and drops the cache, so the next
        /// search takes a new snapshot. Check state survives through IsSearchSelected.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (this.CachesDocumentList == null)
            {
                this.CachesDocumentList = this.DocumentList.ToList<AndroidDocumentDataModel>();
            }
            if (Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                if (this.CachesDocumentList != null && this.CachesDocumentList.Count > 0)
                {
                    foreach (AndroidDocumentDataModel contactDetail in this.CachesDocumentList)
                    {
                        // IsChecked is copied to IsSearchSelected and back inside the dispatcher
                        // call, carrying checks made while the list was filtered over to the
                        // restored list.
                        contactDetail.IsSearchSelected = contactDetail.IsChecked;
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.DocumentList.Clear();
                    foreach (AndroidDocumentDataModel contactDetail in this.CachesDocumentList)
                    {
                        contactDetail.IsChecked = contactDetail.IsSearchSelected;
                        this.DocumentList.Add(contactDetail);
                    }
                    IsHasData = Visibility.Collapsed;
                    // Setting the cache to null marks the search as finished.
                    this.CachesDocumentList.Clear();
                    this.CachesDocumentList = null;
                }));
                return true;
            }
            else
            {
                // The lowercased Title and Mimetype are tested with Contains against the lowercased
                // searchContent.
                searchContent = searchContent.ToLower();
                List<AndroidDocumentDataModel> contactVMList = this.CachesDocumentList.FindAll(b => b.Title.ToLower().Contains(searchContent)
                    || b.Mimetype.ToLower().Contains(searchContent)
                    );
                // With no match the list is emptied and the no-data panel shown, but the cache is
                // kept for the next search.
                if (contactVMList != null && contactVMList.Count > 0)
                {
                    foreach (AndroidDocumentDataModel contactDetail in contactVMList)
                    {
                        contactDetail.IsSearchSelected = contactDetail.IsChecked;
                    }
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.DocumentList.Clear();
                            foreach (AndroidDocumentDataModel contactDetail in contactVMList)
                            {
                                contactDetail.IsChecked = contactDetail.IsSearchSelected;
                                this.DocumentList.Add(contactDetail);
                            }
                            IsHasData = Visibility.Collapsed;
                        }));
                    }
                }
                else
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsHasData = Visibility.Visible;
                            this.DocumentList.Clear();
                        }));
                    }

                }
            }

            // Reports whether the displayed list holds anything after filtering.
            if (DocumentList != null && DocumentList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Totals the count and the sizes of the displayed list, and passes zero for both when it
        /// is empty.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int totalCount = 0;
            long sumSize = 0;
            if (documentList != null && documentList.Count > 0)
            {
                totalCount = documentList.Count;
                sumSize = documentList.Sum<AndroidDocumentDataModel>(t => t.Size);
            }

            StatisticalDatas(totalCount, sumSize);
        }

        /// <summary>
        /// The IsRefreshData guard stops a second load from starting while one runs;
        /// OnCollectDataCompletedEvent clears it. The load runs on a named worker thread, and
        /// InitDocumentData marshals its list changes to the dispatcher.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
                return;
            this.IsRefreshData = true;
            Thread refreshThread = new Thread(() =>
            {
                InitDocumentData();
            });
            refreshThread.Name = "AndroidDocumentRefreshThread";
            refreshThread.Start();
        }

        /// <summary>
        /// Deletion is not offered for documents, so this always reports false.
        /// </summary>
        public bool Delete()
        {
            return false;
        }

        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        public override void ExportToPC(bool isAllExport)
        {
        }

        public override void ImportToDevice()
        {
        }

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {

        }
        /// <summary>
        /// Tri-state check result: true when every item is selected, null when only some are (3 of
        /// 5, for example), and false when none are or the list is empty.
        /// </summary>
        public bool? IsAllItemCheck()
        {
            bool? isAllItemCheck = false;
            if (DocumentList != null && DocumentList.Count > 0)
            {
                int allCount = 0;
                int selectCount = 0;
                foreach (AndroidDocumentDataModel document in DocumentList)
                {
                    allCount++;
                    if (document.IsSelected)
                    {
                        selectCount++;
                    }
                }
                if (selectCount >= allCount)
                {
                    isAllItemCheck = true;
                }
                else if (selectCount > 0)
                {
                    isAllItemCheck = null;
                }
                else
                {
                    isAllItemCheck = false;
                }
            }
            return isAllItemCheck;
        }

        /// <summary>
        /// Restarting first releases a paused transfer and clears IsSuspend, so the skip can take
        /// effect before HttpDocument is told to skip.
        /// </summary>
        public override void SkipCommand()
        {
            this.ReStartCommand();
            this.IsSkip = true;
            ARDocumentHelper _documentHelper = ARDocumentHelper.getInstence();
            if (_documentHelper._httpDocument != null)
            {
                _documentHelper._httpDocument.SkipCommand();
            }
        }

        /// <summary>
        /// Marks the view model suspended and asks the helper's HttpDocument to pause; nothing is
        /// sent when no connection exists.
        /// </summary>
        public override void PauseCommand()
        {
            this.IsSuspend = true;
            ARDocumentHelper _documentHelper = ARDocumentHelper.getInstence();
            if (_documentHelper._httpDocument != null)
            {
                _documentHelper._httpDocument.PauseCommand();
            }
        }

        /// <summary>
        /// Setting autoReset releases anything waiting on it in the base class before the device
        /// transfer is told to start again.
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }

            ARDocumentHelper _documentHelper = ARDocumentHelper.getInstence();
            if (_documentHelper._httpDocument != null)
            {
                _documentHelper._httpDocument.StartCommand();
            }
        }
    }
}
