/*
 * Loads an Android device's call log over HTTP and shows it grouped by phone number, with search,
 * delete, export to files on the PC, copy to another Android device and writing into an iOS
 * backup. Loading runs on a background thread: GetDatas queries the raw records into allAPKDatas,
 * then LoadDetailData builds the grouped DataItems on the UI thread. Search filters a snapshot
 * held in cachesCallLogs, and deletion drops that snapshot and reloads. Export and device
 * transfers share GetOperationItems, which applies the checkbox selection and the free-item limit
 * for unregistered use. They report progress through the shared counters totalCount and
 * successCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Calllog;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using DeviceRecoverDLL.RecoveryDevice.CallHistory;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;
using Utility = SqliteDAO.Utility.CommonTool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Each DataItems entry is a group model whose CallmodelList holds one child model per call
    /// record. Selection, counting and export all walk this two-level structure.
    /// </summary>
    public class ARCallLogsViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Set from outside the class. While it is null, the select-all checkbox update after
        /// loading is skipped.
        /// </summary>
        public ARCallLogsControl viewControl;
        /// <summary>
        /// Created by the load thread and null until then, which is why the command methods check
        /// it before use.
        /// </summary>
        public HttpCallLog _httpCallLog;
        /// <summary>
        /// Raw records from the last query, one per call. It is set to null at the start of each
        /// load and stays null if the query throws. GetToDeviceContent returns this same list for
        /// an all-items transfer.
        /// </summary>
        public List<HttpCallLogModel> allAPKDatas = new List<HttpCallLogModel>();
        /// <summary>
        /// Snapshot of the full group list, taken on the first load or the first search so a search
        /// can filter and later restore it. Null means there is no snapshot yet; deletion nulls it
        /// so the reload takes a fresh one.
        /// </summary>
        private List<AndroidCallLogDataModel> cachesCallLogs;
        private Visibility _isShowControl = Visibility.Collapsed;

        public AndroidCallLogDataModel SelectedData
        {
            get { return _selectedData; }
            set
            {
                _selectedData = value;
                OnPropertyChanged("SelectedData");
            }
        }

        private AndroidCallLogDataModel _selectedData;
        public ObservableCollection<AndroidCallLogDataModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        private ObservableCollection<AndroidCallLogDataModel> _dataItems = new ObservableCollection<AndroidCallLogDataModel>();
        /// <summary>
        /// Kept so SetDeleteTip can update the window's text after the delete thread finishes.
        /// </summary>
        private DeleteProgressWindow deleteWindow;
        /// <summary>
        /// Records picked by Delete, held until the progress window reports it has loaded and the
        /// delete thread sends them; nulled afterwards.
        /// </summary>
        List<AdHttpCommLibrary.Model.HttpCallLogModel> deleteCallLog = new List<HttpCallLogModel>();

        /// <summary>
        /// Loading starts at once on its own thread, so DataItems is still empty when the
        /// constructor returns and fills later.
        /// </summary>
        public ARCallLogsViewModel(MenuItemModel menuItem) : base(menuItem)
        {
            CreateNoDataControl(null, true, menuItem, true);
            InitCallLogsData();
            RadioNotification.getInstence().SwitchThemeEvent += new AndroidTransfer.Utilities.RadioNotification.SwitchThemeHandler(ARCallLogsViewModel_SwitchThemeEvent);
        }

        /// <summary>
        /// Calls ChangeCallLogImage on every child record so each call's type icon is reloaded for
        /// the new theme; the group models are not touched.
        /// </summary>
        void ARCallLogsViewModel_SwitchThemeEvent()
        {
            if (DataItems != null)
            {
                for (int i = 0; i < DataItems.Count; i++)
                {
                    if (DataItems[i].CallmodelList != null)
                    {
                        for (int j = 0; j < DataItems[i].CallmodelList.Count; j++)
                        {
                            DataItems[i].CallmodelList[j].ChangeCallLogImage("Type");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole load off the UI thread. The finally block clears the loading state,
        /// re-enables the buttons and marks the menu item loaded even when connecting or querying
        /// throws, so a failed load does not leave the view busy.
        /// </summary>
        private void InitCallLogsData()
        {
            Thread thread = new Thread(delegate()
            {
                try
                {
                    
                    _httpCallLog = new HttpCallLog(menuItemModel.IPAddressPort);
                    if (_httpCallLog != null)
                    {
                        // arCommunicate gets the same object, so code in the base class reaches
                        // the device through this connection.
                        arCommunicate = _httpCallLog;
                        GetDatas();
                    }
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Load Android CallLog Exception:" + e.Message);
                }
                finally
                {
                    IsDataLoading = Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    this.menuItemModel.IsBtnEnabled = true;
                    this.menuItemModel.IsLoadComplete = true;
                    IsRefreshData = false;
                    // Runs last so the select-all checkbox reflects the list just rebuilt.
                    CheckSelectCheckBoxState();
                }
            });
            thread.Name = "CallLogsThread";
            thread.Start();
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has updated the checkbox. With no
        /// running application nothing happens.
        /// </summary>
        private void CheckSelectCheckBoxState()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (viewControl != null)
                    {
                        viewControl.SetSelectAllCheck(this);
                    }
                }));
            }
        }

        /// <summary>
        /// Called from a background thread. The UI-bound list is cleared on the dispatcher first,
        /// the query then runs on the calling thread, and LoadDetailData rebuilds the groups. It
        /// ends by clearing IsRefreshData, which lets Refresh start again.
        /// </summary>
        private void GetDatas()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Because of this reset, a query that throws leaves allAPKDatas null, and the
                // checks below treat that like an empty result.
                allAPKDatas = null;                
                DataItems.Clear();
            }));
            UpdateLoadDataProgress();
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query android calllog from apk");
                allAPKDatas = _httpCallLog.Query<List<HttpCallLogModel>>();
                if (allAPKDatas != null && allAPKDatas.Count > 0)
                {
                    LoadDataCount = allAPKDatas.Count;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query android calllog from apk end.count:" + allAPKDatas.Count);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device calllog Is Error. Exception:" + ex.Message);
            }
            // CountNumber is 0 both for an empty result and for a failed query. This method only
            // turns CountVisibiliy on, so a count of 0 leaves it as it was.
            this.menuItemModel.CountNumber = allAPKDatas != null ? allAPKDatas.Count : 0;
            if (this.menuItemModel.CountNumber > 0)
            {
                this.menuItemModel.CountVisibiliy = Visibility.Visible;
            }
            // Null and empty results both show the no-data view; only a non-empty list shows the
            // call log control.
            if (allAPKDatas != null)
            {
                if (allAPKDatas.Count == 0)
                {
                    IsShowControl = Visibility.Collapsed;
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsShowControl = Visibility.Visible;
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsShowControl = Visibility.Collapsed;
                IsHasData = Visibility.Visible;
            }
            LoadDetailData();
            IsDataLoading = Visibility.Collapsed;
            IsRefreshData = false;
        }

        /// <summary>
        /// Rebuilds the groups on the main thread from allAPKDatas. Each record is checked against
        /// the groups built so far, and the first matching group wins; otherwise a new group is
        /// created from that record. In both cases a separate child model for the record is added
        /// when its IsNeedAdd is true. The work grows with the number of records times the number
        /// of groups.
        /// </summary>
        public void LoadDetailData()
        {
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                DataItems.Clear();
                if (allAPKDatas != null && allAPKDatas.Count > 0)
                {                    
                    AndroidCallLogDataModel model = null;
                    // One default head image is created here and shared by every new group.
                    BitmapSource defaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactHeadDefaultImg")));
                    allAPKDatas.ForEach(item =>
                        {
                            // Every group scanned while looking for a match has its IsChecked
                            // cleared.
                            foreach (AndroidCallLogDataModel info in DataItems)
                            {
                                info.IsChecked = false;
                                // Calls are grouped by number. Two numbers of five characters or
                                // fewer join the same group only if they are equal. Two longer
                                // numbers join if their last four characters match, so
                                // "13800001234" and "+8613900001234" share a group through "1234".
                                // A short number and a long one never group together. A call
                                // with no number (a private caller) counts as a short number, so
                                // such calls group together.
                                if ((info.Number ?? "").Length <= 5 && (item.number ?? "").Length <= 5)
                                {
                                    if (item.number == info.Number)
                                    {
                                        model = info;                                        
                                        break;
                                    }
                                }
                                else if (info.Number?.Length > 5 && item.number?.Length > 5)
                                {
                                    string info_number = info.Number.Substring(info.Number.Length - 4);
                                    string item_number = item.number.Substring(item.number.Length - 4);
                                    if (info_number == item_number)
                                    {
                                        model = info;
                                        break;
                                    }
                                }
                            }
                            // A record with no cached name shows its number instead; for example
                            // an empty name with number 5551234 becomes 5551234. A record with
                            // neither keeps its empty name.
                            if (string.IsNullOrEmpty(item.cachedname) && !string.IsNullOrEmpty(item.number))
                            {
                                item.cachedname = item.number;
                            }
                            // A group is built from the first record that lands in it, so its
                            // Number and name come from that record. Later long numbers that match
                            // only on their last four characters can differ in full.
                            if (model == null)
                            {
                                model = new AndroidCallLogDataModel(item);
                                model.ContactImage = defaultImage;
                                DataItems.Add(model);
                            }
                            var tempItem = new AndroidCallLogDataModel(item);
                            if (tempItem.IsNeedAdd)
                            {
                                model.CallmodelList.Add(tempItem);
                            }
                            // Reset so the next record starts unmatched, because the lambda shares
                            // this variable across all records.
                            model = null;
                        });
                    // The snapshot is filled only when null, so a snapshot already held, as during
                    // a search, is kept rather than replaced. The first group is selected so the
                    // detail pane has something to show.
                    if (DataItems != null && DataItems.Count > 0)
                    {
                        if (cachesCallLogs == null)
                        {
                            cachesCallLogs = DataItems.ToList();
                        }
                        DataItems[0].IsSelected = true;
                    }
                }
                // Runs even when there is no data, so the statistics then show zero.
                StatisticalData();
            }));
        }

        /// <summary>
        /// Counts calls, not groups: three groups holding 2, 5 and 1 calls report 8. The second
        /// argument is 0 here.
        /// </summary>
        private void StatisticalData()
        {
            int count = 0;
            foreach (AndroidCallLogDataModel info in DataItems)
            {
                count += info.CallmodelList.Count;
            }
            StatisticalDatas(count, 0);
        }

        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        /// <summary>
        /// Writes the chosen groups to files in the export folder as HTML or text, depending on the
        /// call history format setting, then reports successCount against totalCount. Progress in
        /// between comes through exportDatas_TransferResultEvent while the file generator runs.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            totalCount = 0;
            // GetOperationItems may trim the list for unregistered use and uncheck calls past the
            // free limit. It also adds to totalCount, which the next line resets, so only the
            // count computed below is reported.
            List<AndroidCallLogDataModel> exportItems = GetOperationItems(isAllExport);
            totalCount = 0;
            // For an all-items export every call counts; otherwise only checked calls do. Example:
            // groups of 4 calls (1 checked) and 3 calls (all checked) give 7 for all and 4 for a
            // selection.
            foreach (AndroidCallLogDataModel info in exportItems ?? new List<AndroidCallLogDataModel>())
            {
                if (info.CallmodelList != null)
                {
                    if (isAllExport)
                    {
                        totalCount += info.CallmodelList.Count;
                    }
                    else
                    {
                        List<AndroidCallLogDataModel> selectedItems = info.CallmodelList.ToList().FindAll(p => p.IsChecked != false);
                        if (selectedItems != null)
                        {
                            totalCount += selectedItems.Count;
                        }
                    }
                }
            }
            // With nothing to export, progress is still driven to 100 so the progress view can
            // finish, but no count event is raised.
            if (exportItems == null || exportItems.Count() == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100);
                return;
            }
            DateTime dtStart = DateTime.Now;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.FileManager, EventAction.Export, DetailOp.isAndroid, menuItemModel.ItemCategory.ToString(),
                exportItems.Count());
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            string filePath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            // A missing export folder is reported as counts of -1 and -1, with
            // isCreateFloderSuccess false.
            if (string.IsNullOrEmpty(filePath))
            {
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            exportDatas = new ExportCallLogsGenerateFile(isAllExport)
            {
                ExportFolder = filePath,
                androidCallLogList = exportItems
            };
            exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            // Only the exact string ".html" selects HTML output; any other format value produces
            // text.
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.CallHistory) == ".html")
            {
                exportDatas.CreateHtmlMethod();
            }
            else
            {
                exportDatas.CreateTextMethod();
            }                
            OnTransferProgressEvent(100);
            DateTime dtEnd = DateTime.Now;
            // The two tick values are subtracted and Duration makes the result positive, which
            // gives the elapsed seconds for the log.
            TimeSpan ts1 = new TimeSpan(dtStart.Ticks);
            TimeSpan ts2 = new TimeSpan(dtEnd.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export Time:" + ts3.TotalSeconds);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.FileManager, EventAction.ExportSucc, DetailOp.isAndroid, menuItemModel.ItemCategory.ToString(),
                successCount);
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
        }

        /// <summary>
        /// Each report sets successCount to the generator's running total and turns it into a
        /// fraction of totalCount: 3 of 12 gives 0.25.
        /// </summary>
        void exportDatas_TransferResultEvent(double successCount)
        {
            this.successCount = (int)successCount;
            double progress = successCount / totalCount;
            OnTransferProgressEvent(progress);
        }

        void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }
        public override void ImportToDevice()
        {
        }

        #region IRefreshAndDel 成员

        /// <summary>
        /// IsRefreshData blocks a second refresh while one is running; GetDatas clears it when it
        /// is done.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            Thread refreshThread = new Thread(delegate()
            {
                GetDatas();
            });
            refreshThread.Name = "AndroidCallLogRefreshThread";
            refreshThread.Start();
        }

        /// <summary>
        /// Collects the checked calls, asks for confirmation with singular or plural text, and
        /// opens the progress window. The deletion itself starts only when that window raises its
        /// loaded event. With nothing checked it shows the no-data message when the list is empty,
        /// and otherwise a prompt to select items. Returns true in every case.
        /// </summary>
        public bool Delete()
        {
            totalCount = 0;
            successCount = 0;
            deleteCallLog = GetSelectedItems();
            if (deleteCallLog != null && deleteCallLog.Count > 0)
            {
                string message = "";
                if (deleteCallLog.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO))
                {
                    // ad_SingleTransferSuccessEvent adds to successCount during deletion, and
                    // SetDeleteTip reads it for the final message.
                    successCount = 0;
                    ProgramCaches.getInstence();                    
                    deleteWindow = new DeleteProgressWindow();
                    message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(message);
                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                    ToolsHelperView.OpenTipsWindow(deleteWindow);                    
                }
            }
            else if (IsHasData == Visibility.Visible)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok);
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
            }
            return true;
        }

        /// <summary>
        /// Deletes on a new thread so the window stays responsive. The success handler is attached
        /// only around the Delete call, so successCount counts deleted records. The snapshot, last
        /// search text and search box are then cleared before Refresh, so the reloaded list shows
        /// unfiltered and a new snapshot is taken.
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            Thread deleteThrd = new Thread(delegate()
            {
                _httpCallLog.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpCallLog.Delete(deleteCallLog);
                // Removing a new delegate instance works because delegates with the same target
                // and method compare equal.
                _httpCallLog.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                string message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(message, true);
                deleteCallLog = null; 
                cachesCallLogs = null;
                lastSearchData = "";
                ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
                Refresh();
            });
            deleteThrd.Name = "delete_calendar_thread";
            deleteThrd.Start();
        }

        /// <summary>
        /// BeginInvoke queues the update without waiting, so calling this from the delete thread
        /// does not block. With isSucess the progress bar is hidden, and the result text uses the
        /// plural form only when more than one record was deleted; 0 and 1 both use the singular
        /// text.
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
                        deleteWindow.progressBorder.Visibility = System.Windows.Visibility.Hidden;
                        deleteWindow.sucessMsg.Visibility = System.Windows.Visibility.Visible;
                        if (successCount > 1)
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                        }
                        else
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        }
                    }
                }
            }));
        }
        #endregion

        /// <summary>
        /// Counts checked calls in every group, whatever the group's own selection state, while
        /// GetSelectedItems looks only inside selected groups.
        /// </summary>
        public override int GetSelectCount()
        {
            int count = 0;
            if (DataItems != null && DataItems.Count > 0)
            {
                foreach (AndroidCallLogDataModel info in DataItems)
                {
                    foreach (AndroidCallLogDataModel model in info.CallmodelList)
                    {
                        if (model.IsChecked)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Chooses the groups for an operation: all groups, or those whose IsSelectCachedName is
        /// true or null, since the test is != false. When the software is unregistered and the
        /// total Childcount exceeds the free allowance, groups are kept in order until the
        /// allowance runs out. Returns null when there are no groups, and a new list otherwise.
        /// </summary>
        private List<AndroidCallLogDataModel> GetOperationItems(bool isAllItem)
        {
            if (DataItems == null || DataItems.Count == 0)
                return null;
            ProgramValidTools validInstance = ProgramValidTools.getInstance();
            bool isRegisterd = SoftwareInfo.IsRegister;
            int freeCount = validInstance.FreeItems;
            List<AndroidCallLogDataModel> selectedList = null;
            int itemCount = 0;
            if (!isAllItem)
            {
                selectedList = new List<AndroidCallLogDataModel>();
                foreach (AndroidCallLogDataModel info in DataItems)
                {
                    if (info.IsSelectCachedName != false)
                    {
                        selectedList.Add(info);
                        itemCount += info.Childcount;
                    }
                }
            }
            else
            {
                selectedList = DataItems.ToList();
                foreach (AndroidCallLogDataModel info in selectedList)
                {
                    itemCount += info.Childcount;
                }
            }
            // Example with a free allowance of 20 and groups of 8, 15 and 5 children. The first
            // group is kept, leaving 12. The second is kept with its first 12 calls left as they
            // were and its last 3 unchecked. The loop then stops and drops the third group.
            // IsExceedLimit is set in this case.
            if (!SoftwareInfo.IsRegister && itemCount > freeCount)
            {
                validInstance.IsExceedLimit = true;
                List<AndroidCallLogDataModel> templaist = new List<AndroidCallLogDataModel>();
                foreach (AndroidCallLogDataModel objItem in selectedList)
                {
                    if (freeCount <= 0)
                        break;
                    if (freeCount >= objItem.Childcount)
                    {
                        templaist.Add(objItem);
                        freeCount -= objItem.Childcount;
                    }
                    else
                    {
                        foreach (AndroidCallLogDataModel subItem in objItem.CallmodelList)
                        {
                            if (freeCount <= 0)
                            { 
                                // Unchecking changes the live models, so calls past the limit stay
                                // unchecked in the view after the operation.
                                subItem.IsChecked = false;
                            }
                            else
                            {
                                freeCount--;
                            }
                        }
                        templaist.Add(objItem);
                    }
                }
                selectedList = templaist;
            }
            // Adds every call of each kept group to totalCount, checked or not, on top of any
            // value it already holds.
            foreach (AndroidCallLogDataModel info in selectedList)
            {
                if (info.CallmodelList != null)
                {
                    totalCount += info.CallmodelList.Count;
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("CallLog Total Count:" + totalCount);
            return selectedList.ToList();
        }

        /// <summary>
        /// Returns the underlying records of checked calls inside groups whose IsSelectCachedName
        /// is true or null. No free-limit trimming is applied here; Delete uses this list.
        /// </summary>
        public List<HttpCallLogModel> GetSelectedItems()
        {
            List<HttpCallLogModel> lstItems = new List<HttpCallLogModel>();
            if (DataItems != null && DataItems.Count > 0)
            {
                foreach (AndroidCallLogDataModel info in DataItems)
                {
                    if (info.IsSelectCachedName != false)
                    {
                        foreach (AndroidCallLogDataModel item in info.CallmodelList)
                        {
                            if (item.IsChecked)
                            {
                                lstItems.Add(item.Callmodel);
                            }
                        }
                    }
                }
            }
            return lstItems;
        }

        /// <summary>
        /// Writes records to the device this view model is connected to; null or empty input does
        /// nothing. In clone mode the device's call log is erased first, and when the distinct
        /// option is set, Distinct runs before Import. The handlers are attached only around
        /// Import, so success counts and item names reach this view model's events. The
        /// communicator is disposed at the end.
        /// </summary>
        public void AndroidDataToAndroidDevice(List<HttpCallLogModel> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpCallLog.EraseDevice();
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                _httpCallLog.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpCallLog.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpCallLog.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                if (ProgramCaches.getInstence().IsDistinctSelect)
                {
                    _httpCallLog.Distinct();
                }
                _httpCallLog.Import(importData);
                _httpCallLog.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpCallLog.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpCallLog.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                RecoveryInitStatus();
                _httpCallLog.DisposeAndroidCommunicate();
            }
        }

        /// <summary>
        /// Import progress is received here but not used.
        /// </summary>
        void ad_TransferProgressEvent(double progress)
        {            
        }

        void ad_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        /// <summary>
        /// Adds the count only for successful batches, but reports every batch, successful or not,
        /// to listeners.
        /// </summary>
        void ad_SingleTransferSuccessEvent(bool isSucess, int count,int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
            OnImportResultEvent(isSucess, count);
        }

        /// <summary>
        /// Supplies records for another device. For all items it returns allAPKDatas itself, which
        /// may be null after a failed load, with no free-limit trimming. For a selection it runs
        /// GetOperationItems, so the free limit applies, and keeps only checked calls that have a
        /// record. Both paths reset the transfer status and dispose the communicator, but an empty
        /// selection returns null before either happens.
        /// </summary>
        public List<HttpCallLogModel> GetToDeviceContent(bool isAllItem)
        {
            if (isAllItem)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, allAPKDatas.Count));
                RecoveryInitStatus();
                _httpCallLog.DisposeAndroidCommunicate();
                return allAPKDatas;
            }
            else
            {
                List<AndroidCallLogDataModel> exportItems = GetOperationItems(isAllItem);
                if (exportItems == null || exportItems.Count == 0)
                {
                    return null;
                }
                List<HttpCallLogModel> lstItems = new List<HttpCallLogModel>();
                foreach (AndroidCallLogDataModel info in exportItems)
                {
                    if (info.CallmodelList != null)
                    {
                        foreach (AndroidCallLogDataModel item in info.CallmodelList)
                        {
                            if (item.Callmodel != null && item.IsChecked)
                            {
                                lstItems.Add(item.Callmodel);
                            }
                        }
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, lstItems.Count));
                RecoveryInitStatus();
                _httpCallLog.DisposeAndroidCommunicate();
                return lstItems;
            }
        }

        /// <summary>
        /// Converts the chosen records into iOS call history rows and inserts them into the
        /// database at helper.TargetBackupPath, opened for helper.TargetIOSVersion. Nothing is
        /// written when no rows result, and totalCount becomes the number of rows.
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {
            List<CallHistoryModel> lstCallHistory = new List<CallHistoryModel>();
            List<HttpCallLogModel> lstCallLog = GetToDeviceContent(isAll);
            InfoHelpSingle helper = InfoHelpSingle.CreateInstence();
            if (lstCallLog != null && lstCallLog.Count > 0)
            {
                foreach (HttpCallLogModel info in lstCallLog)
                {
                    CallHistoryModel callDalNode = CreateDataModel(info);
                    if (callDalNode != null)
                    {
                        lstCallHistory.Add(callDalNode);
                    }
                }
            }
            if (lstCallHistory.Count > 0)
            {
                totalCount = lstCallHistory.Count;
                CallHistoryDataDAL dataDAL = new CallHistoryDataDAL(helper.TargetIOSVersion);
                dataDAL.InitNormalDataBase(helper.TargetBackupPath);
                CallRecoverDetail detail = new CallRecoverDetail(dataDAL);
                detail.StartInsertData(lstCallHistory);
            }
        }

        /// <summary>
        /// Maps one record: the number becomes Address, duration is converted to an integer, and
        /// Date is read as milliseconds since 1970, so a Date of 1000 is one second after the start
        /// of 1970. For a target iOS major version above 7 the date is stored as a 2001-based
        /// timestamp, otherwise as a 1970-based one; a null version takes the 1970 form.
        /// </summary>
        private CallHistoryModel CreateDataModel(HttpCallLogModel apkModel)
        {
            InfoHelpSingle helper = InfoHelpSingle.CreateInstence();
            CallHistoryModel callDalModel = new CallHistoryModel();
            callDalModel.Address = apkModel.number;
            callDalModel.Duration = Convert.ToInt32(apkModel.duration);
            DateTime date = Utility.GetDateTimeFromMiliTimeStamp1970(Convert.ToInt64(apkModel.Date));
            if (helper.TargetIOSVersion != null && helper.TargetIOSVersion.Major > 7)
            {
                callDalModel.Date = Utility.Get2001TimeStampFromDate(date);
            }
            else
            {
                callDalModel.Date = Utility.Get1970TimeStampFromDate(date);
            }
            GetCallHistoryType(apkModel.type, callDalModel);
            return callDalModel;
        }

        /// <summary>
        /// Sets the direction and answer fields from the record's type string. Only "2" sets
        /// ZOriginated to 1, and only "1" sets Answered to 1. "2" and "5" set Flags to 1, "4" and
        /// "6" leave Flags as it was, and "3", "10" and any unlisted value set all three to 0.
        /// </summary>
        private string GetCallHistoryType(string type, CallHistoryModel callDalModel)
        {
            string phonoType = string.Empty;
            switch (type)
            {
                case "1":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 1;
                    callDalModel.Flags = 0;
                    break;
                case "2":
                    callDalModel.ZOriginated = 1;
                    callDalModel.Answered = 0;
                    callDalModel.Flags = 1;
                    break;
                case "3":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    callDalModel.Flags = 0;
                    break;
                case "4":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    break;
                case "5":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    callDalModel.Flags = 1;
                    break;
                case "6":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    break;
                case "10":
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    callDalModel.Flags = 0;
                    break;
                default:
                    callDalModel.ZOriginated = 0;
                    callDalModel.Answered = 0;
                    callDalModel.Flags = 0;
                    break;
            }
            return phonoType;
        }

        /// <summary>
        /// Filters groups by name. Repeating the last search does nothing and returns false. The
        /// first search takes a snapshot of the full list, and later searches filter that snapshot
        /// rather than the current DataItems, so both narrowing and widening the text work. Returns
        /// true when at least one group is shown.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData)
            {
                return false;
            }
            lastSearchData = searchContent;
            if (cachesCallLogs == null)
            {
                cachesCallLogs = DataItems.ToList();
            }
            // Empty text restores the full list from the snapshot, clears every selection, then
            // selects the first group. It drops the snapshot so the next search takes a fresh one,
            // and returns true even when the restored list is empty.
            if (string.IsNullOrEmpty(searchContent))
            {
                DataItems.Clear();
                foreach (AndroidCallLogDataModel info in cachesCallLogs)
                {
                    info.IsSelected = false;
                    DataItems.Add(info);
                }
                cachesCallLogs.Clear();
                cachesCallLogs = null;
                if (DataItems != null && DataItems.Count > 0)
                {
                    DataItems.First().IsSelected = true;
                    IsHasData = Visibility.Collapsed;
                }
                return true;
            }
            // Names and searchContent are both lowercased and stripped of spaces: "Home Office"
            // is matched by "homeoffice", "office", "Office" and "Home Office".
            string searchKey = searchContent.ToLower().Replace(" ", "");
            // Only each group's Cachedname is compared, so searching by a number matches only
            // where that number appears in the name.
            List<AndroidCallLogDataModel> filterList = cachesCallLogs.FindAll(b => b.Cachedname.ToLower().Replace(" ", "").Contains(searchKey));
            if (filterList != null && filterList.Count > 0)
            {
                // The filtered list is swapped in on the UI thread; if no application is running,
                // DataItems is left unchanged.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DataItems.Clear();
                            foreach (AndroidCallLogDataModel info in filterList)
                            {
                                DataItems.Add(info);
                            }
                        }));
                }
            }
            else
            {
                DataItems.Clear();
            }            
            if (DataItems != null && DataItems.Count > 0)
            {
                DataItems.First().IsSelected = true;
                IsHasData = Visibility.Collapsed;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            if (DataItems.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void PreViewData()
        {
        }

        /// <summary>
        /// ReStartCommand runs first, so a paused transfer is woken before the skip flag is set and
        /// passed on to the communicator.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            IsSkip = true;
            if (_httpCallLog != null)
            {
                _httpCallLog.SkipCommand();
            }
        }

        public override void PauseCommand()
        {
            IsSuspend = true;
            if (_httpCallLog != null)
            {
                _httpCallLog.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the suspended state, signals autoReset to release a thread waiting on it, and
        /// restarts the communicator. SkipCommand also calls this.
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpCallLog != null)
            {
                _httpCallLog.StartCommand();
            }
        }

        /// <summary>
        /// Records one entry per group, its Number, rather than one per call. It covers the groups
        /// now in DataItems, which during a search are only the filtered ones.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (DataItems != null && DataItems.Count > 0)
            {
                foreach (AndroidCallLogDataModel info in DataItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(info.Number);
                }
            }
        }
    }    
}
