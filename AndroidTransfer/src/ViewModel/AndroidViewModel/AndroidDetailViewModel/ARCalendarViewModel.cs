/*
 * Backs the Android calendar page: a worker thread queries the device over HTTP, wraps each
 * returned calendar as an account group in AccountDataItem, and shows the titled events of the
 * selected group in DataItems. AllCalendarEvent flattens the titled events of every group and is
 * rebuilt before counting or collecting items, so check marks set in the list carry into export,
 * delete and transfer. Export writes text or CSV files, and transfers go either to another Android
 * device through the HTTP client or into an iOS backup database. Edits, inserts and deletes end
 * with Refresh, which reloads all collections.
 */
using AdHttpCommLibrary.Communicate.Calendar;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using SyncLibrary.Parsers.Information.Interface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    ///  Android Calendar detail view model
    /// </summary>
    public class ARCalendarViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region Private Fields
        /// <summary>
        /// sericvice
        /// </summary>
        private IServiceCalendar service;
        /// <summary>
        /// calendar control
        /// </summary>
        public ARCalendarControl dataControl;
        /// <summary>
        /// http Calendar
        /// </summary>
        public HttpCalendar _httpCalendar;
        /// <summary>
        /// 获取修改后的数据
        /// </summary>

        private IEnumerable<CalendarEventViewModel> _selectDataList;

        private List<CalendarEventViewModel> cachesCalendars;
        /// <summary>
        /// selected calendar
        /// </summary>
        private CalendarEventViewModel _selectedCalendar;
        /// <summary>
        /// show calendar control or hidden
        /// </summary>
        private System.Windows.Visibility calendarShowVis;
        /// <summary>
        /// show or hidden add buttons
        /// </summary>
        private System.Windows.Visibility _isShowControl = Visibility.Collapsed;

        /// <summary>
        /// Backs IsShowTypeControl; starts collapsed and is made visible once at least one account
        /// group has been loaded.
        /// </summary>
        private System.Windows.Visibility _isShowTypeControl = Visibility.Collapsed;
        /// <summary>
        /// Calendar control
        /// </summary>
        public ARCalendarControl viewControl;

        /// <summary>
        /// 搜索缓存
        /// </summary>
        private List<CalendarEventViewModel> currentCache;

        /// <summary>
        /// The account group last passed to LoadAccCalendarEvent, that is, the group whose events
        /// DataItems currently lists.
        /// </summary>
        private AndroidCalendarDataModel _selectCalendarGroup;

        /// <summary>
        /// Backs IsHasCalendarDetail; LoadAccCalendarEvent makes it visible when the chosen group
        /// yields no titled events to list.
        /// </summary>
        private System.Windows.Visibility _isHasCalendarDetail = Visibility.Collapsed;

        /// <summary>
        /// Backs CalendarEditVis; AddData sets it visible and CalendarShowVis collapsed to switch
        /// the detail area into editing a new event.
        /// </summary>
        private System.Windows.Visibility calendarEditVis = Visibility.Collapsed;

        /// <summary>
        /// Models captured by Delete when the user confirms, read later on the delete worker
        /// thread, and set back to null once the HTTP delete has finished.
        /// </summary>
        private List<HttpCalendarEventModel> calendarsDeleted;

        /// <summary>
        /// Progress dialog opened by Delete; SetDeleteTip writes its status text and final count,
        /// and its LoadSucessEvent starts the actual deletion.
        /// </summary>
        private DeleteProgressWindow deleteWindow;

        /// <summary>
        /// Guard for InsertData: set before the import task starts and cleared at the end of that
        /// task, so a second call made meanwhile returns without doing anything.
        /// </summary>
        private bool isOperating = false;

        /// <summary>
        /// Events of the selected account group, or the subset matching the current search;
        /// replaced as a whole by SearchData, so bindings rely on the DataItems change
        /// notification.
        /// </summary>
        private ObservableCollection<CalendarEventViewModel> _dataItems = new ObservableCollection<CalendarEventViewModel>();

        /// <summary>
        /// One entry per device calendar that has events; changes to it drive
        /// AccountPanelVisibility through AccountDataItem_CollectionChanged.
        /// </summary>
        private ObservableCollection<AndroidCalendarDataModel> _accountDataItem = new ObservableCollection<AndroidCalendarDataModel>();

        /// <summary>
        /// Titled events of all account groups flattened into one list; selection counts, export,
        /// delete and transfer all read from it.
        /// </summary>
        private ObservableCollection<CalendarEventViewModel> _allCalendarEvent = new ObservableCollection<CalendarEventViewModel>();

        /// <summary>
        /// Backs AccountText, the account name of the group shown in DataItems.
        /// </summary>
        private string _accountText = "";

        /// <summary>
        /// Backs AccountPanelVisibility; collapsed while there are fewer than two account groups.
        /// </summary>
        private Visibility _AccountPanelVisibility = Visibility.Collapsed;

        private List<AndroidCalendarDataModel> cacheGroupList;
        #endregion

        #region Binding Propertys
        /// <summary>
        /// Currently select the calendar 
        /// </summary>
        public CalendarEventViewModel SelectedCalendar
        {
            get { return _selectedCalendar; }
            set
            {
                _selectedCalendar = value;
                OnPropertyChanged("SelectedCalendar");
            }
        }

        /// <summary>
        /// select calendar data model
        /// </summary>
        public AndroidCalendarDataModel SelectCalendarGroup
        {
            get { return _selectCalendarGroup; }
            set { _selectCalendarGroup = value; }
        }

        /// <summary>
        /// The object set of Calendar Info
        /// </summary>
        new public ObservableCollection<CalendarEventViewModel> DataItems
        {
            // Declared with new, so this hides any inherited DataItems; code holding a
            // DetailManagerBase reference does not reach this collection.
            get { return _dataItems; }
            set
            {
                // SearchData and callers assign whole new collections here, so the notification is
                // what makes the list control rebind to the new instance.
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        /// <summary>
        /// Account  group & calendar
        /// </summary>
        public ObservableCollection<AndroidCalendarDataModel> AccountDataItem
        {
            get { return _accountDataItem; }
            set
            {
                _accountDataItem = value;
                OnPropertyChanged("AccountDataItem");
            }
        }

        /// <summary>
        /// whole calendar events
        /// </summary>
        public ObservableCollection<CalendarEventViewModel> AllCalendarEvent
        {
            get { return _allCalendarEvent; }
            set
            {
                _allCalendarEvent = value;
                OnPropertyChanged("AllCalendarEvent");
            }
        }

        /// <summary>
        /// Testing whether to show editing or browsing memos
        /// </summary>
        new public Visibility IsShowControl
        {
            // Also declared with new; GetDatas, AddData and LoadAccCalendarEvent switch it to show
            // the event list once there is data.
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        /// <summary>
        /// Determine whether there is a calendar details, namely whether or not the right. 
        /// </summary>
        public Visibility IsHasCalendarDetail
        {
            get { return _isHasCalendarDetail; }
            set
            {
                _isHasCalendarDetail = value;
                OnPropertyChanged("IsHasCalendarDetail");
            }
        }

        /// <summary>
        /// Whether to show the Add control
        /// </summary>
        new public Visibility IsShowTypeControl
        {
            get { return _isShowTypeControl; }
            set
            {
                _isShowTypeControl = value; OnPropertyChanged("IsShowTypeControl");
            }
        }

        /// <summary>
        /// Editing the state of the organization
        /// </summary>
        public Visibility CalendarEditVis
        {
            get { return calendarEditVis; }
            set
            {
                calendarEditVis = value;
                OnPropertyChanged("CalendarEditVis");
            }
        }

        /// <summary>
        /// The state of the organization browsing
        /// </summary>
        public Visibility CalendarShowVis
        {
            get { return calendarShowVis; }
            set
            {
                calendarShowVis = value;
                OnPropertyChanged("CalendarShowVis");
            }
        }

        /// <summary>
        ///  select account name
        /// </summary>
        public string AccountText
        {
            get { return _accountText; }
            set
            {
                _accountText = value;
                OnPropertyChanged("AccountText");
            }
        }

        /// <summary>
        /// Account panel Visibility
        /// </summary>
        public Visibility AccountPanelVisibility
        {
            get { return _AccountPanelVisibility; }
            set
            {
                _AccountPanelVisibility = value;
                OnPropertyChanged("AccountPanelVisibility");
            }
        }
        #endregion

        #region Construct

        /// <summary>
        /// The base constructor runs first, then the no-data placeholder is created, and only then
        /// is loading started on a worker thread.
        /// </summary>
        public ARCalendarViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Builds the placeholder shown while nothing is loaded; the arguments are passed
            // through to the base class unchanged.
            CreateNoDataControl(null, true, menuItem, true);

            InitCalendarData();
            // Attached after InitCalendarData has started its thread, so the account panel follows
            // every later change to the group list.
            AccountDataItem.CollectionChanged += AccountDataItem_CollectionChanged;
        }

        /// <summary>
        ///  Triggered when account dataitem collection change 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccountDataItem_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The account picker only makes sense with a choice: two groups give Visible, while
            // one or none collapse the panel.
            if (AccountDataItem.Count > 1)
            {
                AccountPanelVisibility = Visibility.Visible;
            }
            else
            {
                AccountPanelVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Initialize data
        /// </summary>
        private void InitCalendarData()
        {

            // Loading runs off the UI thread; GetDatas marshals every collection change back
            // through the dispatcher itself.
            Thread calendarThread = new Thread(() =>
            {
                try
                {
                    // The client is bound to the device address kept in the menu item and is also
                    // stored in the base field arCommunicate.
                    _httpCalendar = new HttpCalendar(menuItemModel.IPAddressPort);
                    arCommunicate = _httpCalendar;
                    if (_httpCalendar != null)
                    {
                        GetDatas();
                    }
                }
                catch (System.Exception ex)
                {
                    // Load errors are only logged; the finally block below still restores the
                    // buttons and loading state so the page never stays locked.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Load Android Calendar Exception:" + ex.Message);
                }
                finally
                {
                    // Runs whether or not GetDatas succeeded: hides the loading indicator,
                    // re-enables tool buttons and marks the menu entry as loaded.
                    IsDataLoading = System.Windows.Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    menuItemModel.IsBtnEnabled = true;
                    menuItemModel.IsLoadComplete = true;
                    IsRefreshData = false;
                    // Selects the first account group again and loads its events, so any groups
                    // added before a failure are still shown.
                    if (AccountDataItem != null && AccountDataItem.Count > 0)
                    {
                        AndroidCalendarDataModel selectGroup = AccountDataItem.First();
                        selectGroup.IsSelected = true;
                        LoadAccCalendarEvent(selectGroup);
                    }
                }

            });
            calendarThread.Name = "CalendarThread";
            calendarThread.Start();
        }

        /// <summary>
        /// Check the data item selected state of selection 
        /// </summary>
        private void CheckSelectCheckBoxState()
        {
            // Unchecks the select-all box after a reload; Dispatcher.Invoke waits for the UI
            // thread, and nothing happens without an application or a bound view.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (viewControl != null)
                    {
                        viewControl.SelectAllCheck.IsChecked = false;
                    }
                }));
            }
        }
        /// <summary>
        /// 加载所有账户的日历事件信息
        /// </summary>
        public void LoadCalendarData()
        {
            // With no account groups the method returns without starting a thread, and
            // AllCalendarEvent keeps whatever it held.
            if (AccountDataItem != null && AccountDataItem.Count > 0)
            {
                // Filling runs on its own thread so the caller, usually GetDatas, is not held up;
                // GetDatas does not wait for it to finish.
                Thread calendarThread = new Thread(() =>
                {
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Adds without clearing, relying on GetDatas having cleared
                            // AllCalendarEvent; untitled events are left out. Example: groups with
                            // three and two titled events plus one untitled give LoadDataCount 5.
                            LoadDataCount = 0;
                            foreach (var item in AccountDataItem)
                            {
                                if (item.CalendarEventVM != null)
                                {
                                    foreach (var calendarEvent in item.CalendarEventVM)
                                    {
                                        if (!string.IsNullOrEmpty(calendarEvent.TitleCalendarEvent))
                                        {
                                            AllCalendarEvent.Add(calendarEvent);
                                            ++LoadDataCount;
                                        }
                                    }
                                }
                            }
                        }));
                    }
                    // Back on the worker thread after Invoke has returned, so the list is complete
                    // here; the first event is marked selected before the count is reported.
                    if (AllCalendarEvent != null && AllCalendarEvent.Count > 0)
                    {
                        if (cachesCalendars == null)
                        {
                            cachesCalendars = AllCalendarEvent.ToList();
                        }
                        AllCalendarEvent[0].IsSelected = true;
                    }
                    StatisticalData();
                });
                calendarThread.Name = "LoadAndroidCalendarThread";
                calendarThread.Start();
            }
        }
        /// <summary>
        /// Statistical calendar data
        /// </summary>
        private void StatisticalData()
        {
            // The reported total is the flattened event count, 0 when the list is missing.
            int Totalcount = AllCalendarEvent != null ? AllCalendarEvent.Count : 0;
            StatisticalDatas(Totalcount, 0);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Obtain data
        /// </summary>
        private void GetDatas()
        {
            // Without a running application there is no dispatcher to update the collections, so
            // loading is skipped.
            if (System.Windows.Application.Current == null) return;
            List<HttpCalendarDataModel> AllAPKDatas = new List<HttpCalendarDataModel>();
            // Clears every collection and the search cache on the UI thread before querying, so a
            // refresh never merges old and new events.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                AllAPKDatas = null;
                DataItems.Clear();
                AccountDataItem.Clear();
                AllCalendarEvent.Clear();
                currentCache = null;
            }));

            UpdateLoadDataProgress();

            IsDataLoading = System.Windows.Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query android calendar from apk");
                // Blocking HTTP call on the calling worker thread; it returns one model per device
                // calendar.
                AllAPKDatas = _httpCalendar.Query<List<HttpCalendarDataModel>>();
                if (AllAPKDatas != null && AllAPKDatas.Count > 0)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query android calendar from apk end.count:" + AllAPKDatas.Count.ToString());
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var item in AllAPKDatas)
                            {
                                AndroidCalendarDataModel calendarModel = new AndroidCalendarDataModel(item);
                                // A calendar becomes an account group only if its wrapper reports
                                // IsNeedAdd and it has at least one event. Example: three
                                // calendars returned, one of them empty, give two groups.
                                if (calendarModel.IsNeedAdd && calendarModel.CalendarEventVM != null && calendarModel.CalendarEventVM.Count > 0)
                                {
                                    AccountDataItem.Add(calendarModel);
                                }
                            }
                        }));
                    }

                }
            }
            catch (System.Exception ex)
            {
                // If Query throws, AllAPKDatas is still the null assigned during clearing, so the
                // no-data branch below runs.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device calendar Is Error. Exception:" + ex.Message);
            }

            // The menu badge counts account groups, not events; it is made visible here but not
            // hidden again when the count is zero.
            menuItemModel.CountNumber = AccountDataItem != null ? AccountDataItem.Count : 0;
            if (menuItemModel.CountNumber > 0)
            {
                menuItemModel.CountVisibiliy = Visibility.Visible;
            }
            // IsHasData is visible for a null or empty query result; a non-empty result collapses
            // it here, though the branch below shows it again if every calendar was filtered out.
            if (AllAPKDatas != null)
            {
                if (AllAPKDatas.Count == 0)
                {
                    IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
                    IsHasData = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                IsHasData = System.Windows.Visibility.Visible;
            }

            // With at least one group, the list and add controls are shown and the first group is
            // selected and loaded into DataItems.
            if (AccountDataItem != null && AccountDataItem.Count > 0)
            {
                IsShowControl = System.Windows.Visibility.Visible;
                IsHasCalendarDetail = System.Windows.Visibility.Collapsed;
                IsShowTypeControl = System.Windows.Visibility.Visible;
                AccountDataItem.First().IsSelected = true;
                LoadAccCalendarEvent(AccountDataItem.First());
            }
            else
            {
                IsShowControl = System.Windows.Visibility.Collapsed;
                IsHasCalendarDetail = System.Windows.Visibility.Collapsed;
                IsShowTypeControl = System.Windows.Visibility.Collapsed;
                IsHasData = System.Windows.Visibility.Visible;
            }
            // Starts the flattening of all groups into AllCalendarEvent on another thread; the
            // flags below are reset without waiting for it.
            LoadCalendarData();
            IsDataLoading = System.Windows.Visibility.Collapsed;
            // Clearing IsRefreshData here lets Refresh accept the next request.
            IsRefreshData = false;

            CheckSelectCheckBoxState();
        }

        public override void AddObjectData()
        {

        }

        /// <summary>
        /// 新建
        /// </summary>
        public override void AddData()
        {
            // The new event borrows its calendarId from the currently selected event, so adding is
            // refused with an alert when nothing is selected.
            if (SelectedCalendar == null)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("add_calendarNoType_tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            if (IsHasData == System.Windows.Visibility.Visible)
            {
                IsHasData = System.Windows.Visibility.Collapsed;
            }
            if (IsShowControl == System.Windows.Visibility.Collapsed)
            {
                IsShowControl = System.Windows.Visibility.Visible;
            }
            CalendarEditVis = System.Windows.Visibility.Visible;
            CalendarShowVis = System.Windows.Visibility.Collapsed;
            // SelectedCalendar on the right side is read before the assignment, so the old
            // selection's calendarId is copied. The id is the list size plus one: with four listed
            // events it is "5".
            SelectedCalendar = new CalendarEventViewModel(new HttpCalendarEventModel() { id = (DataItems.Count + 1).ToString(), calendarId = SelectedCalendar._calendarEventModel.calendarId, title = "", });
            // Start and end both default to the current moment. Example at 14:20: start hour 14
            // minute 20, end hour 14 minute 21, since only the minute gets the extra minute.
            SelectedCalendar.StartTimeCalender = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            SelectedCalendar.DateTime_Time_Hour = DateTime.Now.Hour.ToString();
            SelectedCalendar.DateTime_Time_Munite = DateTime.Now.Minute.ToString();
            SelectedCalendar.EndTimeCalendarEvent = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            SelectedCalendar.ToDateTime_Time_Hour = DateTime.Now.Hour.ToString();
            SelectedCalendar.ToDateTime_Time_Munite = DateTime.Now.AddMinutes(1).Minute.ToString();
            SelectedCalendar.TitleCalendarEvent = "";
            SelectedCalendar.AddOrEdit = 1;
        }
        /// <summary>
        /// PC转iTunes
        /// </summary>
        public override void AddToiTunes(bool isAllExport) { }

        /// <summary>
        /// 转出到PC
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            #region 生成文件
            // Resets the progress counters shared with the base class; GetOperationItems then sets
            // totalCount for this export.
            isCreateFloderSuccess = true;
            copySize = 0.0;
            totalSize = 0;
            successCount = 0;
            totalCount = 0;
            List<CalendarEventViewModel> operationItems = GetOperationItems(isAllExport);
            // Nothing to export: progress jumps to 100 and the method returns before any count
            // event is raised.
            if (operationItems == null || operationItems.Count() == 0)
            {
                OnTransferProgressEvent(100);
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Export, ToolsHelper.GoogleTracing.EventAction.StartDelivery, ToolsHelper.GoogleTracing.DetailOp.NOInfo, menuItemModel.ItemCategory.ToString(), operationItems.Count());
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            string path = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            // An empty export path marks folder creation as failed and reports -1 for both counts.
            if (string.IsNullOrEmpty(path))
            {
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }

            exportDatas = new ExportCalendarGenerateFile();
            exportDatas.ExportFolder = path;
            exportDatas.androidCalendarList = operationItems;
            exportDatas.TransferFileInfoEvent += exportDatas_TransferFileInfoEvent;
            exportDatas.TransferResultEvent += exportDatas_TransferResultEvent;
            // The file format follows the recovery format setting: ".txt" writes text files, any
            // other value writes CSV.
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Calendar) == ".txt")
            {
                exportDatas.CreateAndroidTextMethod();
            }
            else
            {
                exportDatas.CreateAndroidCsvMethod();
            }

            OnTransferProgressEvent(100);
            // SuccessCount is read right after the create call returns, and that number is what
            // the analytics, log and count event report.
            successCount = exportDatas.SuccessCount;

            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Export, ToolsHelper.GoogleTracing.EventAction.SuccessDelivery, ToolsHelper.GoogleTracing.DetailOp.NOInfo, menuItemModel.ItemCategory.ToString(), successCount);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed Android {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            // Drops the selection query kept by GetSelectCount.
            _selectDataList = null;

            #endregion

        }
        /// <summary>
        /// 生成文件结果上报
        /// </summary>
        /// <param name="count"></param>
        private void exportDatas_TransferResultEvent(double count)
        {
            // Converts the generator's running count into a fraction of the items being exported.
            // Example: 3 of 12 gives 0.25. totalCount is above zero here, since ExportToPC returns
            // before generating when no items were found.
            double progress = count / totalCount;
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// 生成文件信息
        /// </summary>
        /// <param name="FileName">文件名称</param>
        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }


        /// <summary>
        /// 转入设备
        /// </summary>
        public override void ImportToDevice()
        {


        }

        /// <summary>
        /// IsRefreshData blocks overlapping reloads: it is set here and cleared at the end of
        /// GetDatas, so repeated clicks during a load are ignored.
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
                GetDatas();
            });
            refreshThread.Name = "AndroidCalendarRefreshThread";
            refreshThread.Start();
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete()
        {
            #region Local event

            // Takes checked events from AllCalendarEvent as it stands; unlike GetSelectCount this
            // path does not rebuild that list first.
            calendarsDeleted = GetSelectedItems();
            if (calendarsDeleted != null && calendarsDeleted.Count > 0)
            {
                string message = "";

                // One item uses the singular confirmation text and several use the plural one.
                if (calendarsDeleted.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }

                // On confirmation only the progress window opens; deletion starts when that window
                // raises LoadSucessEvent.
                if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    successCount = 0;
                    ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(message);
                    deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                }
            }
            else
            {
                // Nothing is checked: with the no-data view showing, the alert names the empty
                // category, otherwise it asks the user to select items.
                if (IsHasData == System.Windows.Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            #endregion
            // Returns true whether or not anything was deleted or the user declined.
            return true;
        }

        /// <summary>
        /// delete data event handle
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            #region Run Child Threading
            // Deletion runs off the UI thread. The success handler is attached only for this call
            // so that successCount counts the deleted items, then the dialog shows the result and
            // the page reloads.
            Thread threadInsert = new Thread(() =>
            {
                _httpCalendar.SingleTransferSuccessEvent += _httpCalendar_SingleTransferSuccessEvent;
                _httpCalendar.Delete(calendarsDeleted);
                _httpCalendar.SingleTransferSuccessEvent -= _httpCalendar_SingleTransferSuccessEvent;
                string message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(message, true);
                calendarsDeleted = null;
                // Refresh reloads everything from the device, so deleted events vanish from every
                // collection.
                Refresh();
            });
            threadInsert.Name = "delete_calendar_thread";
            threadInsert.Start();
            #endregion
        }

        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // BeginInvoke queues the update without waiting, so successCount is read when the UI
            // thread runs it rather than when this method is called.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = System.Windows.Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = System.Windows.Visibility.Visible;
                        // Zero or one deleted item uses the singular description, and two or more
                        // use the plural one, each formatted with the count.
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
            }), null);
        }

        /// <summary>
        /// 获取已选的项
        /// </summary>
        /// <returns></returns>
        public List<HttpCalendarEventModel> GetSelectedItems()
        {
            // Returns an empty list, not null, when nothing is checked; the entries are the device
            // models held by the checked view models.
            List<HttpCalendarEventModel> getCalendars = new List<HttpCalendarEventModel>();
            foreach (var item in AllCalendarEvent.Where(m => m.IsChecked == true))
            {
                getCalendars.Add(item._calendarEventModel);
            }
            return getCalendars;
        }

        /// <summary>
        /// 统计选中项
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Rebuilds AllCalendarEvent from all groups first, so the count covers checked events
            // in every account, not just the one shown.
            LoadTransferData();
            if (AllCalendarEvent == null || AllCalendarEvent.Count == 0)
            {
                return 0;
            }
            // Where is lazy: _selectDataList is a query, and each Count() call walks
            // AllCalendarEvent again.
            _selectDataList = AllCalendarEvent.Where(m => m.IsChecked == true);
            if (_selectDataList != null && _selectDataList.Count() > 0)
            {
                return _selectDataList.Count();
            }
            return 0;
        }

        /// <summary>
        /// 导出到PC 获取选中项
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        private List<CalendarEventViewModel> GetOperationItems(bool isAllItem)
        {
            // Rebuilds the flattened list first, then picks either every event or only the checked
            // ones.
            List<CalendarEventViewModel> targetCalendars = null;
            LoadTransferData();
            if (isAllItem)
            {
                // Without registration the export is cut to the free limit. Example: 50 events and
                // FreeItems 20 give the first 20, with IsExceedLimit set.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    if (AllCalendarEvent.Count > validTool.FreeItems)
                    {
                        validTool.IsExceedLimit = true;
                        targetCalendars = AllCalendarEvent.ToList().GetRange(0, validTool.FreeItems);
                    }
                    else
                    {
                        targetCalendars = AllCalendarEvent.ToList();
                    }
                }
                else
                {
                    targetCalendars = AllCalendarEvent.ToList();
                }
            }
            else
            {
                List<CalendarEventViewModel> selectCalendarList = AllCalendarEvent.Where(m => m.IsChecked == true).ToList();
                if (selectCalendarList != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTool = ProgramValidTools.getInstance();
                        if (selectCalendarList.Count > validTool.FreeItems)
                        {
                            validTool.IsExceedLimit = true;
                            targetCalendars = selectCalendarList.GetRange(0, validTool.FreeItems);
                        }
                        else
                        {
                            targetCalendars = selectCalendarList;
                        }
                    }
                    else
                    {
                        targetCalendars = selectCalendarList;
                    }
                }
            }
            // Stores the chosen count in totalCount for progress reporting; an empty choice
            // returns null, which callers test for.
            if (targetCalendars != null && targetCalendars.Count() > 0)
            {
                totalCount = targetCalendars.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("Calendar Total Count:" + totalCount);
                return targetCalendars;
            }
            return null;
        }

        /// <summary>
        /// 选中项导出到iCloud
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        private List<CalendarEventViewModel> GetToiCloudItems(bool isAllItem)
        {
            // Unlike GetOperationItems this neither rebuilds AllCalendarEvent nor applies the
            // free-item limit, but it sets totalCount the same way.
            if (AllCalendarEvent == null) return null;
            List<CalendarEventViewModel> targetCalendars = null;
            if (isAllItem)
            {
                targetCalendars = AllCalendarEvent.ToList();
            }
            else
            {
                List<CalendarEventViewModel> selectCalendarList = AllCalendarEvent.Where(m => m.IsChecked == true).ToList();
                if (selectCalendarList != null)
                {
                    targetCalendars = selectCalendarList;
                }
            }
            if (targetCalendars != null && targetCalendars.Count() > 0)
            {
                totalCount = targetCalendars.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("android device to icloud calendar Total Count:" + totalCount);
                return targetCalendars.ToList();
            }
            return null;

        }

        /// <summary>
        /// 修改已有的数据
        /// </summary>
        internal void ModifyData()
        {
            // Sends the selected event back to the device as an edit; it does nothing without a
            // client or a selection.
            if (_httpCalendar == null)
            {
                return;
            }

            if (SelectedCalendar == null)
            {
                return;
            }
            List<HttpCalendarEventModel> insertCalendars = new List<HttpCalendarEventModel>();
            insertCalendars.Add(SelectedCalendar.ToServiceModel());
            if (insertCalendars != null && insertCalendars.Count > 0)
            {
                foreach (var item in insertCalendars)
                {
                    // The client returns "0000" on success, which triggers a full reload; any
                    // other result shows an alert.
                    if (_httpCalendar.Edit(item) == "0000")
                    {
                        Refresh();
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Transfer_error_id_2"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                }

            }
        }

        /// <summary>
        ///  插入数据
        /// </summary>
        internal void InsertData()
        {
            // A second insert while one is still importing is ignored.
            if (isOperating == true)
            {
                return;
            }

            if (_httpCalendar != null)
            {
                isOperating = true;
                string result = null;
                var blockItem = SelectedCalendar.ToServiceModel();
                List<HttpCalendarEventModel> calendars = new List<HttpCalendarEventModel>();
                calendars.Add(blockItem);
                // Distinct is called on the client before the single new event is imported.
                _httpCalendar.Distinct();
                // The import and the result handling run through FunctionInvoke as a task, so the
                // caller returns at once; isOperating is cleared at the end of that task.
                FunctionInvoke.InvokeByTaskFactory(() =>
                {
                    result = _httpCalendar.Import(calendars);
                    if (result == "0000")
                    {
                        Refresh();
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Transfer_error_id_2"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    isOperating = false;
                }, 0);
            }
        }

        /// <summary>
        /// Check change date things
        /// </summary>
        /// <returns></returns>
        internal bool CheckCalendarDate()
        {
            if (SelectedCalendar == null)
            {
                return false;
            }
            // PackageDate is called first so the start and end read next reflect the edited date
            // fields.
            SelectedCalendar.PackageDate();
            DateTime dtBegin = SelectedCalendar.GetStartDateTime();
            // If reading the end time throws, the event keeps a default end one hour after its
            // start.
            DateTime dtEnd = dtBegin.AddHours(1);
            try
            {
                dtEnd = SelectedCalendar.GetEndDateTime();//当稍后数据有错误的时候进行正确替换。
            }
            catch (Exception) { }
            // An end not later than the start is rejected. Example: start and end both 09:00 fail;
            // start 09:00 with an unreadable end becomes 10:00 and passes.
            if (dtEnd.Ticks <= dtBegin.Ticks)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("text_calendar_error_1"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取转入设备中服务器的数据模型
        /// </summary>
        /// <returns></returns>
        public List<SyncLibrary.Parsers.Information.Model.CalendarEvent> GetDataToServiceCalendar(bool isAllItem)
        {
            // Converts the chosen events into library calendar entities, skipping any for which
            // CreateCalendarEntity returns null; an empty list is returned when nothing is chosen.
            List<SyncLibrary.Parsers.Information.Model.CalendarEvent> calendars = new List<SyncLibrary.Parsers.Information.Model.CalendarEvent>();

            List<CalendarEventViewModel> getCalendars = GetOperationItems(isAllItem);
            if (getCalendars != null && getCalendars.Count > 0)
            {
                foreach (var item in getCalendars)
                {
                    var calendar = item.CreateCalendarEntity();
                    if (calendar != null)
                    {
                        calendars.Add(calendar);
                    }
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, calendars.Count));
            return calendars;
        }
        /// <summary>
        /// 获取转入设备需要迁移的数据
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        public List<HttpCalendarEventModel> GetToDeviceContent(bool isAllItem)
        {
            // Returns an empty list rather than null when nothing is chosen; that early return
            // also skips the reset and dispose calls below.
            List<CalendarEventViewModel> getCalendars = GetOperationItems(isAllItem);
            if (getCalendars == null || getCalendars.Count == 0)
            {
                return new List<HttpCalendarEventModel>();
            }
            List<HttpCalendarEventModel> calendars = new List<HttpCalendarEventModel>();
            foreach (var item in getCalendars)
            {
                if (item._calendarEventModel != null)
                {
                    calendars.Add(item._calendarEventModel);
                }
            }
            // The device models are collected before the source connection is disposed.
            RecoveryInitStatus();
            _httpCalendar.DisposeAndroidCommunicate();
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, calendars.Count));
            return calendars;
        }

        /// <summary>
        /// Get ios data
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {
            // Converts the chosen Android events into SQLite calendar rows and inserts them into
            // the target backup database; nothing is opened when no rows result.
            List<SqliteDAO.Model.CalendarModel> calendars = new List<SqliteDAO.Model.CalendarModel>();
            var getData = GetToDeviceContent(isAll);
            if (getData != null && getData.Count > 0)
            {
                foreach (var item in getData)
                {
                    var blockItem = CreateDataModel(item);
                    if (blockItem != null)
                    {
                        calendars.Add(blockItem);
                    }
                }
            }
            ToolsHelper.Tool.InfoHelpSingle helper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            if (calendars.Count > 0)
            {
                // The data access layer is built for the target iOS version and opened on the
                // target backup path kept by InfoHelpSingle.
                SqliteDAO.DeviceData.CalendarDataDAL calendarData = new SqliteDAO.DeviceData.CalendarDataDAL(helper.TargetIOSVersion);
                calendarData.InitNormalDataBase(helper.TargetBackupPath);
                new DeviceRecoverDLL.RecoveryDevice.Calendar.CalendarRecoverDetail(calendarData).StartInsertData(calendars);
            }
        }

        /// <summary>
        ///  create database model
        /// </summary>
        /// <param name="eventCalendar"></param>
        /// <returns></returns>
        private SqliteDAO.Model.CalendarModel CreateDataModel(HttpCalendarEventModel eventCalendar)
        {
            SqliteDAO.Model.CalendarModel ioscalendar = new SqliteDAO.Model.CalendarModel();
            ioscalendar.Summary = eventCalendar.title;
            ioscalendar.Description = eventCalendar.description;
            ioscalendar.Location = eventCalendar.location;
            // A non-zero start is converted from a millisecond 1970-based stamp to a 2001-based
            // stamp; a zero start marks the row all-day and keeps 0.
            if (eventCalendar.dtstart != 0)
            {
                ioscalendar.StartTime = SqliteDAO.Utility.CommonTool.Get2001TimeStampFromDate(SqliteDAO.Utility.CommonTool.GetDateTimeFromMiliTimeStamp1970(eventCalendar.dtstart));
            }
            else
            {
                ioscalendar.AllDay = 1;
                ioscalendar.StartTime = eventCalendar.dtstart;
            }
            // With no end, the row becomes all-day and ends at 23:59:59 on the start's day.
            // Example: a start at 15:30 with dtend 0 ends at 23:59:59 that day.
            if (eventCalendar.dtend != 0)
            {
                ioscalendar.EndTime = SqliteDAO.Utility.CommonTool.Get2001TimeStampFromDate(SqliteDAO.Utility.CommonTool.GetDateTimeFromMiliTimeStamp1970(eventCalendar.dtend));
            }
            else
            {
                ioscalendar.AllDay = 1;
                if (eventCalendar.dtstart != 0)
                {
                    var dt = SqliteDAO.Utility.CommonTool.GetDateTimeFromMiliTimeStamp1970(eventCalendar.dtstart);
                    var accurateTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                    ioscalendar.EndTime = SqliteDAO.Utility.CommonTool.Get2001TimeStampFromDate(accurateTime);
                }
                else
                {
                    ioscalendar.EndTime = eventCalendar.dtend;
                }
            }
            return ioscalendar;
        }

        /// <summary>
        /// 一个Android转入另一个Android
        /// </summary>
        /// <param name="calendarsEntity"></param>
        public void AndroidDataToAndroidDevice(List<HttpCalendarEventModel> calendarsEntity)
        {
            // Writes events from another device into the device behind this view model's own
            // client; an empty or null list does nothing.
            if (calendarsEntity != null && calendarsEntity.Count > 0)
            {
                // In clone mode EraseDevice is called before any event is imported.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpCalendar.EraseDevice();
                }
                foreach (var item in calendarsEntity)
                {
                    // Events without a calendarId get the selected event's calendar, or else the
                    // first flattened event's; with neither, the id stays empty.
                    if (string.IsNullOrEmpty(item.calendarId))
                    {
                        if (SelectedCalendar != null)
                        {
                            item.calendarId = SelectedCalendar._calendarEventModel.calendarId;
                        }
                        else if (AllCalendarEvent != null && AllCalendarEvent.Count > 0)
                        {
                            item.calendarId = AllCalendarEvent[0]._calendarEventModel.calendarId;
                        }
                    }
                }
                // The handlers are attached only around Import, so counts and item names from this
                // transfer reach the progress events.
                _httpCalendar.SingleTransferSuccessEvent += _httpCalendar_SingleTransferSuccessEvent;
                _httpCalendar.SingleTransferItemEvent += _httpCalendar_SingleTransferItemEvent;
                // Distinct is called before importing only when the user chose it.
                if (ProgramCaches.getInstence().IsDistinctSelect)
                {
                    _httpCalendar.Distinct();
                }
                _httpCalendar.Import(calendarsEntity);
                _httpCalendar.SingleTransferSuccessEvent -= _httpCalendar_SingleTransferSuccessEvent;
                _httpCalendar.SingleTransferItemEvent -= _httpCalendar_SingleTransferItemEvent;
                RecoveryInitStatus();
                _httpCalendar.DisposeAndroidCommunicate();
            }
        }
        /// <summary>
        ///转目标设备上报信息回调
        /// </summary>
        /// <param name="itemName"></param>
        private void _httpCalendar_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);

        }

        /// <summary>
        /// 转出事件
        /// </summary>
        /// <param name="isSucess"></param>
        /// <param name="count"></param>
        void _httpCalendar_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            // Only successful batches add to successCount, and failures are still reported.
            // Example: a batch of 10 succeeding and then 5 failing leaves successCount at 10.
            if (isSucess)
            {
                successCount += count;
            }
            OnImportResultEvent(isSucess, count);
        }

        /// <summary>
        /// Searching  Calendar info
        /// </summary>
        /// <param name="searchContent"></param>
        /// <returns></returns>
        public override bool SearchData(string searchContent)
        {
            // Repeating the last text returns false and changes nothing.
            if (searchContent == this.lastSearchData)
            {
                return false;
            }
            this.lastSearchData = searchContent;

            // The first search snapshots the current group's list; later searches filter that
            // snapshot instead of the already filtered DataItems.
            if (currentCache == null)
            {
                currentCache = DataItems.ToList();
            }

            //静态数据的查询
            if (string.IsNullOrEmpty(searchContent))
            {
                // An empty text restores the snapshot and drops the cache, so the next search
                // takes a fresh one.
                DataItems = new ObservableCollection<CalendarEventViewModel>(currentCache);
                currentCache = null;
            }
            else
            {
                //缓存为空的状态下重设缓存，如果缓存不为空则继续使用已缓存数据进行快速搜索
                searchContent = searchContent.ToLower().Replace(" ", "");
                // Matching ignores case and spaces. Example: "Team Meet" becomes "teammeet", which
                // is found in "weeklyteammeeting".
                List<CalendarEventViewModel> selecItems = currentCache.FindAll(p => p.TitleCalendarEvent.ToLower().Replace(" ", "").Contains(searchContent));
                DataItems.Clear();
                if (selecItems != null)
                {
                    DataItems = new ObservableCollection<CalendarEventViewModel>(selecItems);
                }
            }
            // The first hit is selected and the no-data view follows whether anything matched.
            if (DataItems.Count > 0)
            {
                DataItems.First().IsSelected = true;
                IsHasData = System.Windows.Visibility.Collapsed;//有数据
            }
            else
            {
                IsHasData = System.Windows.Visibility.Visible;//没有数据
            }
            return true;
        }

        /// <summary>
        /// 预览
        /// </summary>
        public override void PreViewData() { }

        /// <summary>
        /// 检测全选选择框状态
        /// </summary>
        /// <returns>boolean</returns>

        public bool? IsAllItemCheck()
        {
            // Three-state result for the select-all box: true when all listed items are checked,
            // null when only some are, false when none are or the list is empty. Example: 2 of 5
            // checked give null.
            bool? allItemChecked = false;
            if (DataItems != null && DataItems.Count > 0)
            {

                int totalItem = 0;
                int selectItem = 0;
                foreach (var item in DataItems)
                {
                    totalItem++;
                    if (item.IsChecked)
                    {
                        selectItem++;
                    }
                }
                if (selectItem >= totalItem)
                {
                    allItemChecked = true;
                }
                else if (selectItem > 0)
                {
                    allItemChecked = null;
                }
                else
                {
                    allItemChecked = false;
                }
            }
            return allItemChecked;
        }
        /// <summary>
        /// 检测账户显示区域是否都选中
        /// </summary>
        /// <returns></returns>
        public bool? IsAccountAllItemCheck()
        {
            // Always returns false.
            bool? allItemChecked = false;
            return allItemChecked;
        }
        /// <summary>
        /// 加载账户中的日历事件
        /// </summary>
        /// <param name="accItem" >选中的账户分组</param>
        public void LoadAccCalendarEvent(AndroidCalendarDataModel accItem)
        {
            if (System.Windows.Application.Current != null)
            {
                // Runs synchronously on the UI thread, so callers on worker threads wait until
                // DataItems has been refilled.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AccountText = accItem.AccountNameCalendarData;
                    SelectCalendarGroup = accItem;
                    if (accItem != null && accItem.CalendarEventVM.Count > 0)
                    {
                        IsHasData = System.Windows.Visibility.Collapsed;
                        DataItems.Clear();
                        foreach (CalendarEventViewModel item in accItem.CalendarEventVM)
                        {
                            // Only events with a non-empty title are listed, the same filter used
                            // for AllCalendarEvent.
                            if (item != null && !string.IsNullOrEmpty(item.TitleCalendarEvent))
                            {
                                DataItems.Add(item);
                            }
                        }
                        if (DataItems != null && DataItems.Count > 0)
                        {
                            IsShowControl = System.Windows.Visibility.Visible;
                            IsShowTypeControl = System.Windows.Visibility.Visible;
                            IsHasCalendarDetail = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            // The group has events but none with a title: the list is hidden and
                            // the empty-detail view is shown.
                            IsShowControl = System.Windows.Visibility.Collapsed;
                            IsShowTypeControl = System.Windows.Visibility.Visible;
                            IsHasCalendarDetail = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        IsHasCalendarDetail = System.Windows.Visibility.Visible;
                    }
                }));
            }
        }

        /// <summary>
        /// 加载传输数据
        /// </summary>
        private void LoadTransferData()
        {
            // Rebuilds the flattened list from every group on each call; the same event objects
            // are added back, so check marks set in the list are kept.
            if (AllCalendarEvent != null && AllCalendarEvent.Count > 0)
            {
                AllCalendarEvent.Clear();
            }

            if (AccountDataItem != null && AccountDataItem.Count > 0)
            {
                foreach (var item in AccountDataItem)
                {
                    if (item.CalendarEventVM != null)
                    {
                        foreach (var calendarEvent in item.CalendarEventVM)
                        {
                            if (!string.IsNullOrEmpty(calendarEvent.TitleCalendarEvent))
                            {
                                AllCalendarEvent.Add(calendarEvent);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region 传输事件
        /// <summary>
        /// 跳过
        /// </summary>
        public override void SkipCommand()
        {
            // Skipping first resumes a paused transfer, then flags the skip locally and on the
            // HTTP client.
            ReStartCommand();
            IsSkip = true;
            if (_httpCalendar != null)
            {
                _httpCalendar.SkipCommand();
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        public override void PauseCommand()
        {
            // Sets the shared IsSuspend flag and pauses the client's transfer.
            IsSuspend = true;
            if (_httpCalendar != null)
            {
                _httpCalendar.PauseCommand();
            }
        }
        /// <summary>
        /// 继续
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            // Signals autoReset so that anything waiting on it can continue, then tells the client
            // to resume.
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpCalendar != null)
            {
                _httpCalendar.StartCommand();
            }
        }

        /// <summary>
        /// 写入历史记录
        /// </summary>
        public override void WriteSkipItem()
        {
            // Records the title of every event in AllCalendarEvent as skipped, not only the items
            // left unsent.
            if (AllCalendarEvent != null && AllCalendarEvent.Count > 0)
            {
                foreach (var item in AllCalendarEvent)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.TitleCalendarEvent);
                }
            }
        }

        /// <summary>
        /// Resets the search state so the next SearchData call, even with an empty text, takes a
        /// fresh snapshot; the search box is cleared only when the base view exists.
        /// </summary>
        public void InitSearch()
        {
            currentCache = null;
            lastSearchData = "";
            ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
        }

        #endregion
    }
}
