/*
 * Loads the iCloud calendars and their events through the shared cloud client, shows the events of
 * one calendar at a time, fetches an event's details on demand, and copies all loaded events to an
 * Android device. LoadiCloudData must run first: it fills DataTypeItems with one entry per
 * calendar, fills cacheCalendarItems with every event of every calendar, and marks the first
 * calendar selected. GetTypeCategoryCalendarDetail then copies the events of one calendar from
 * that cache into DataItems, the list the view binds to. ExportToAndroid converts the whole cache
 * into HTTP calendar models and runs an AndroidImportViewModel, whose progress and messages are
 * passed on and which follows this view model's pause, resume and stop calls.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.iCloud;
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using CommonModelLibrary.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
namespace ralviTo.ViewModel.iCloudViewModel
{
    public class iCloudCalendarViewModel : CloudBaseViewModel
    {
        /// <summary>
        /// One entry per calendar from the last successful ReadCalendarTypes; it is cleared and
        /// rebuilt on every load.
        /// </summary>
        private ObservableCollection<CalendarTypeItemModel> _dataTypeItems = new ObservableCollection<CalendarTypeItemModel>();
        public ObservableCollection<CalendarTypeItemModel> DataTypeItems
        {
            get
            {
                return _dataTypeItems;
            }
            set
            {
                _dataTypeItems = value;
                this.OnPropertyChanged("DataTypeItems");
            }
        }
        /// <summary>
        /// Holds only the events of the calendar last passed to GetTypeCategoryCalendarDetail, as a
        /// filtered view over cacheCalendarItems.
        /// </summary>
        private ObservableCollection<CalendarItemModel> _dataItems = new ObservableCollection<CalendarItemModel>();
        public ObservableCollection<CalendarItemModel> DataItems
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
        /// Every event of every calendar from the last event read, and the source for filtering,
        /// statistics and export. The same CalendarItemModel instances are placed in DataItems, so
        /// IsCheck and IsSelected set in the view are also seen here.
        /// </summary>
        public List<CalendarItemModel> cacheCalendarItems = new List<CalendarItemModel>();

        /// <summary>
        /// Set to the first raw calendar of the type response during a load; nothing in this class
        /// changes it afterwards.
        /// </summary>
        public iCloudCalendarEventModel SelectedCalendarType;
        public CalendarTypeItemModel CurrentSelectedCalendarType;
        public iCloudCalendarTypeResponse calendarTypeResponse;
        /// <summary>
        /// Stays null until an event read returns result 0; GetTypeCategoryCalendarDetail does
        /// nothing while it is null.
        /// </summary>
        public iCloudCalendarEventResponse calendarEventResponse;

        /// <summary>
        /// Starts collapsed and becomes visible once a load adds at least one calendar;
        /// GetTypeCategoryCalendarDetail collapses it again when the chosen calendar has no events.
        /// </summary>
        private Visibility _isShowControl = Visibility.Collapsed;
        public Visibility IsShowControl
        {
            get
            {
                return _isShowControl;
            }
            set
            {
                _isShowControl = value;
                this.OnPropertyChanged("IsShowControl");
            }
        }
        private Visibility _isShowTypeControl = Visibility.Collapsed;
        public Visibility IsShowTypeControl
        {
            get
            {
                return _isShowTypeControl;
            }
            set
            {
                _isShowTypeControl = value;
                this.OnPropertyChanged("IsShowTypeControl");
            }
        }
        CalendarItemModel _selectCalendarItem = null;
        public CalendarItemModel SelectCalendarItem
        {
            get
            {
                return _selectCalendarItem;
            }
            set
            {
                _selectCalendarItem = value;
                OnPropertyChanged("SelectCalendarItem");
            }
        }
        /// <summary>
        /// Made visible by GetTypeCategoryCalendarDetail only when the chosen calendar has no
        /// events, and collapsed when it has some.
        /// </summary>
        private Visibility _isHasCalendarDetail = Visibility.Collapsed;
        public Visibility IsHasCalendarDetail
        {
            get
            {
                return _isHasCalendarDetail;
            }
            set
            {
                _isHasCalendarDetail = value;
                this.OnPropertyChanged("IsHasCalendarDetail");
            }
        }

        /// <summary>
        /// Null until the first ExportToAndroid call; the thread-control overrides pass their flags
        /// on to it only once it exists.
        /// </summary>
        AndroidImportViewModel androidImportViewModel;
        public iCloudCalendarViewModel(iCloudClient icloudClient, MenuItemModel icloudCategory)
            : base(icloudClient)
        {
            this.icloudDataItem = icloudCategory;
        }
        public override void LoadiCloudData()
        {
            // The bound collection is cleared through the dispatcher when a WPF application is
            // running, and directly when there is none.
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(() => DataItems.Clear());
            else
                DataItems.Clear();
            // Passed by ref to the client reads, where 0 means success; the same variable is
            // reused for the event read below.
            int result = 0;
            if (IsHasData == Visibility.Visible)
            {
                IsHasData = Visibility.Collapsed;
            }
            // The event cache is emptied here only when an application is running; the event read
            // further down clears it again before refilling.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (DataTypeItems != null)
                    {
                        DataTypeItems.Clear();
                    }
                    if (DataItems != null)
                    {
                        DataItems.Clear();
                    }
                    if (cacheCalendarItems != null)
                    {
                        cacheCalendarItems.Clear();
                    }
                });
            }
            string strResponseValue = "";
            strResponseValue = CloudClient.ReadCalendarTypes(ref result);
            // An empty response or a non-zero result shows the no-data state, reports the
            // statistics and returns without reading any events.
            if (!string.IsNullOrEmpty(strResponseValue)
                && result == 0)
            {
                try
                {
                    // A null result or an exception while parsing is only logged; the method still
                    // goes on to read events.
                    this.calendarTypeResponse = iCloudClient.Deserialize<iCloudCalendarTypeResponse>(strResponseValue);
                    if (calendarTypeResponse != null)
                    {
                        if (calendarTypeResponse.Collection != null
                        && calendarTypeResponse.Collection.Count > 0)
                        {
                            // Without an application the method returns here, before filling
                            // calendars, reading events or reporting statistics.
                            if (Application.Current == null)
                            {
                                return;
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (DataTypeItems != null
                        && DataTypeItems.Count > 0)
                                {
                                    DataTypeItems.Clear();
                                }
                            });
                            foreach (var item in calendarTypeResponse.Collection)
                            {
                                // Each calendar is added in its own synchronous dispatcher call,
                                // since DataTypeItems is bound to the view.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CalendarTypeItemModel calendarType = new CalendarTypeItemModel(item);
                                    DataTypeItems.Add(calendarType);
                                });
                            }
                            if (DataTypeItems.Count == 0)
                            {
                                this.IsShowTypeControl = Visibility.Collapsed;
                                this.IsShowControl = Visibility.Collapsed;
                                this.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                this.IsShowTypeControl = Visibility.Visible;
                                this.IsShowControl = Visibility.Visible;
                                this.IsHasData = Visibility.Collapsed;
                            }
                            this.SelectedCalendarType = calendarTypeResponse.Collection[0];
                        }
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Deserialize calendar type event failed.");
                        ToolsHelper.SysLog.LogMessager.WriteInfo("ReadCalendarTypes result:" + strResponseValue);
                    }
                }
                catch (System.Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Deserialize calendar type event failed.message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                    ToolsHelper.SysLog.LogMessager.WriteInfo("ReadCalendarTypes result:" + strResponseValue);
                }
            }
            else
            {
                this.IsShowTypeControl = Visibility.Collapsed;
                this.IsShowControl = Visibility.Collapsed;
                this.IsHasData = Visibility.Visible;
                StatisticalData();
                return;
            }
            // The parse below is not inside the try block above, so an exception thrown while
            // reading the event response reaches the caller.
            strResponseValue = CloudClient.ReadCalendarEventDatas(ref result);
            if (result == 0)
            {
                this.calendarEventResponse = iCloudClient.Deserialize<iCloudCalendarEventResponse>(strResponseValue);
                if (calendarEventResponse != null &&
                calendarEventResponse.Event != null)
                {
                    // Clearing first keeps repeated loads from adding the same events twice.
                    if (cacheCalendarItems != null
                    && cacheCalendarItems.Count > 0)
                    {
                        cacheCalendarItems.Clear();
                    }
                    // Events of all calendars go into the cache together; DataItems stays empty
                    // until a calendar is chosen.
                    foreach (var item in calendarEventResponse.Event)
                    {
                        CalendarItemModel calendarEventModel = new CalendarItemModel(item);
                        cacheCalendarItems.Add(calendarEventModel);
                    }
                }
            }
            if (DataTypeItems != null
                && DataTypeItems.Count > 0)
            {
                // Only marks the first calendar as selected; DataItems is filled when
                // GetTypeCategoryCalendarDetail is called with a calendar guid.
                DataTypeItems[0].IsSelected = true;
            }
            StatisticalData();
        }

        /// <summary>
        /// Loads an event's details at most once and keeps them on its iCloud event model. Returns
        /// true when the details were already there or were just fetched. Returns false when the
        /// item has no event model, the fetch returns null, or no application is running.
        /// </summary>
        public bool GetCalendarDetailData(CalendarItemModel viewModel)
        {
            iCloudCalendarEventModel _detailApp = viewModel._icloudCalendarItem;
            if (_detailApp == null)
            {
                return false;
            }
            if (_detailApp.CalendarDetailData == null)
            {
                // The fetch is keyed by the parent calendar guid and the event's own guid.
                CalendarDetailModel getAppDetail = CloudClient.ReadCalendarDetailData(_detailApp.pGuid, _detailApp.Guid);
                if (getAppDetail != null)
                {
                    if (Application.Current == null)
                    {
                        return false;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The details are stored on the UI thread, and later calls return true
                        // without fetching again.
                        _detailApp.CalendarDetailData = getAppDetail;
                    });
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the events whose parent guid equals typeGuid and selects the first one. For
        /// example, with events A and B under calendar X and C under Y, passing X leaves DataItems
        /// as A and B with only A selected.
        /// </summary>
        public void GetTypeCategoryCalendarDetail(string typeGuid)
        {
            if (calendarEventResponse != null)
            {
                if (DataItems != null
                && DataItems.Count > 0)
                {
                    DataItems.Clear();
                }
                // IsSelected is reset on each event so that, after the step below, only the first
                // one is selected even if others were selected on an earlier visit.
                foreach (var items in cacheCalendarItems.Where(items => items._icloudCalendarItem.pGuid == typeGuid).ToList())
                {
                    items.IsSelected = false;
                    DataItems.Add(items);
                }
                if (DataItems != null
                && DataItems.Count > 0)
                {
                    DataItems[0].IsSelected = true;
                }
                if (DataItems.Count == 0)
                {
                    this.IsShowControl = Visibility.Collapsed;
                    this.IsHasCalendarDetail = Visibility.Visible;
                    return;
                }
                else
                {
                    this.IsShowControl = Visibility.Visible;
                    this.IsHasCalendarDetail = Visibility.Collapsed;
                }
            }
        }

        public override void RefreshData()
        {
        }

        /// <summary>
        /// Returns a new list of the items to operate on and stores its size in totalCount, or
        /// returns null when there is nothing to operate on.
        /// </summary>
        private List<CalendarItemModel> GetOperationItems(bool isAllItem)
        {
            if (DataItems == null)
            {
                return null;
            }
            List<CalendarItemModel> lstSelectedItems = null;
            if (isAllItem)
            {
                // With isAllItem set, check marks and the calendar currently shown are both
                // ignored.
                lstSelectedItems = this.cacheCalendarItems;
            }
            else
            {
                // Checked events are collected across all calendars, not only the one shown in
                // DataItems.
                var checkItems = this.cacheCalendarItems.Where(m => m.IsCheck).ToList();
                if (checkItems != null)
                {
                    lstSelectedItems = checkItems;
                }
            }
            if (lstSelectedItems != null && lstSelectedItems.Count() > 0)
            {
                totalCount = lstSelectedItems.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("icloudCalendar Total Count:" + totalCount);
                return lstSelectedItems.ToList();
            }

            return null;
        }
        /// <summary>
        /// Counts only the checked events of the calendar now shown. With 2 checked there and 3
        /// checked in another calendar it returns 2, while GetOperationItems(false) would return 5
        /// items.
        /// </summary>
        public override int GetSelectCount()
        {
            if (this.DataItems == null || this.DataItems.Count == 0)
            {
                return 0;
            }
            var checkItems = this.DataItems.Where(m => m.IsCheck).ToList();
            if (checkItems != null && checkItems.Count() > 0)
            {
                return checkItems.Count();
            }
            return 0;
        }
        /// <summary>
        /// Reports the number of cached events across all calendars as the first figure and 0 as
        /// the second, and returns that number.
        /// </summary>
        public int StatisticalData()
        {
            int CalendarCount = cacheCalendarItems != null ? cacheCalendarItems.Count : 0;
            StatisticalDatas(CalendarCount, 0);
            return CalendarCount;
        }
        /// <summary>
        /// Pauses this view model's work and, if an export has started, the Android import as well.
        /// </summary>
        public override void SuspendThread()
        {
            this.IsSuspend = true;
            this.CheckSuspendThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = true;
                androidImportViewModel.CheckSuspendThread();
            }
        }
        public override void BeginSetThread()
        {
            this.IsSuspend = false;
            this.ResetThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.ResetThread();
            }
        }
        /// <summary>
        /// Marks the work as skipped and clears any pause, on this view model and, if an export has
        /// started, on the Android import, which is then asked to skip.
        /// </summary>
        public override void StopThread()
        {
            this.IsSkip = true;
            this.IsSuspend = false;
            this.ResetThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSkip = true;
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.SkipCommand();
            }
        }
        public override void ModifyData()
        {
        }
        public override void ExportData(bool isAllExport)
        {
        }

        public override void AddData()
        {
        }
        public override void DeleteData()
        {
        }
        /// <summary>
        /// Exports every cached event, checked or not and from every calendar, as one batch.
        /// SuccessCount counts completion callbacks and TotalCount the events.
        /// </summary>
        public override void ExportToAndroid(ARDeviceInfo androidDevice)
        {
            SuccessCount = 0;
            TotalCount = 0;
            if (cacheCalendarItems.Count > 0)
            {
                List<ImportAndroidTempData> lstImportToAndroidData = new List<ImportAndroidTempData>();
                // A single batch entry, marked as iCloud calendar data, carries all converted
                // events.
                ImportAndroidTempData andTempData = new ImportAndroidTempData();
                andTempData.IsiCloudData = true;
                andTempData.ItemCategory = MenuItemCategory.Calendar;
                foreach (CalendarItemModel message in cacheCalendarItems)
                {
                    HttpCalendarEventModel desSms = iCloudDataToAndroidData(message);
                    andTempData.TransferData.Add(desSms);
                }
                TotalCount = cacheCalendarItems.Count;
                lstImportToAndroidData.Add(andTempData);
                this.androidImportViewModel = new AndroidImportViewModel(lstImportToAndroidData, androidDevice);
                // The handlers are attached only for the duration of StartProgress, so only events
                // raised before it returns reach this view model.
                androidImportViewModel.ImportDownLoadCompletedEvent += new AndroidImportViewModel.ImportDownLoadCompletedHandler(AndroidImportViewModel_ImportDownLoadCompletedEvent);
                androidImportViewModel.ImportDownLoadProgressValueEvent += new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                androidImportViewModel.ImportDownLoadErrorEvent += new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                androidImportViewModel.ImportDownLoadMessageEvent += new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                androidImportViewModel.StartProgress();
                androidImportViewModel.ImportDownLoadCompletedEvent -= new AndroidImportViewModel.ImportDownLoadCompletedHandler(AndroidImportViewModel_ImportDownLoadCompletedEvent);
                androidImportViewModel.ImportDownLoadProgressValueEvent -= new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                androidImportViewModel.ImportDownLoadErrorEvent -= new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                androidImportViewModel.ImportDownLoadMessageEvent -= new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                // The count of completion callbacks is lowered by one and kept at zero or above: 3
                // callbacks give 2, and 0 callbacks give -1, which is clamped to 0.
                SuccessCount--;
                SuccessCount = SuccessCount >= 0 ? SuccessCount : 0;
            }
        }

        void AndroidImportViewModel_ImportDownLoadMessageEvent(string message)
        {
            OnTransferFileInfoEvent(message);
        }

        void AndroidImportViewModel_ImportDownLoadErrorEvent()
        {
        }

        /// <summary>
        /// Progress is passed on as it is; isTransferToDevice is not used.
        /// </summary>
        void AndroidImportViewModel_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            OnTransferProgressEvent(progressValue);
        }

        void AndroidImportViewModel_ImportDownLoadCompletedEvent()
        {
            SuccessCount++;
        }

        /// <summary>
        /// Maps the event's summary to title, and copies description and location as they are.
        /// Start and end are set only when present and otherwise keep the model's default.
        /// </summary>
        private HttpCalendarEventModel iCloudDataToAndroidData(CalendarItemModel calendar)
        {
            HttpCalendarEventModel AndroidCalendarEventModel = new HttpCalendarEventModel();
            AndroidCalendarEventModel.description = calendar.Description;
            AndroidCalendarEventModel.title = calendar.Summary;
            if (calendar.StartDateTime != null)
                AndroidCalendarEventModel.dtstart = (calendar.StartDateTime.Value.ToUniversalTime().Ticks - 621355968000000000L) / 10000;
            if (calendar.EndDateTime != null)
                AndroidCalendarEventModel.dtend = (calendar.EndDateTime.Value.ToUniversalTime().Ticks - 621355968000000000L) / 10000;
            AndroidCalendarEventModel.location = calendar.Location;
            return AndroidCalendarEventModel;
        }
    }
}
