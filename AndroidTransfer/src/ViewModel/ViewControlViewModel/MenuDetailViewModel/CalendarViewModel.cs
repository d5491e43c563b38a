/*
 * Backs a calendar page. It loads calendar types (domains) and events from a device through a
 * calendar service, wraps each event in a CalendarItemModel, and shows the events of one selected
 * domain or of a text search. Loading, inserting, editing and deleting each set the device, open
 * the service, run a check that decides whether to go on or show the iCloud prompt, do the work
 * and close the service. Slow work runs on new threads, and collection edits are sent to the WPF
 * dispatcher. AllCalendarEvents holds the raw events and AllDataItems holds their wrappers, and
 * later lookups match the two by Key. Export to PC and transfers to another device share
 * GetOperationItems, which picks checked or all items, caps them when the copy is unregistered,
 * and sets totalCount for progress.
 */
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AdHttpCommLibrary.Model;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.Information.Factory;
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Model;
using SyncLibrary.Parsers.Information.Service;
using ToolsHelper;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Collections.ObjectModel;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class CalendarViewModel : DetailManagerBase, IRefreshAndDel
    {
        private IServiceCalendar serviceCalendar;
        /// <summary>
        /// Raw events from the last QueryCalendar call. It is null before a load, while GetDatas
        /// clears the page, and after a query returns null. Edits and deletes look up events here
        /// by Key.
        /// </summary>
        public List<CalendarEvent> AllCalendarEvents;
        /// <summary>
        /// Domain key of the last inserted event. When no domain is already selected, GetDatas
        /// selects this domain after reloading and then resets the key to empty.
        /// </summary>
        private string _addOrEditKey = "";

        /// <summary>
        /// Events currently on screen: either those of the selected domain (set by GetTypeEvent) or
        /// the rows matching a search (set by SearchData).
        /// </summary>
        private ObservableCollection<CalendarItemModel> _dataItems = new ObservableCollection<CalendarItemModel>();
        public ObservableCollection<CalendarItemModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }
        /// <summary>
        /// Wrappers for every non-null event in AllCalendarEvents, across all domains. Selection
        /// counts, deletion and export all work from this list, not from the filtered DataItems.
        /// </summary>
        private ObservableCollection<CalendarItemModel> _allDataItems = new ObservableCollection<CalendarItemModel>();
        public ObservableCollection<CalendarItemModel> AllDataItems
        {
            get { return _allDataItems; }
            set
            {
                _allDataItems = value;
                OnPropertyChanged("AllDataItems");
            }
        }
        /// <summary>
        /// Holds the lazy query built by GetSelectCount. ExportToPC sets it back to null when it
        /// finishes.
        /// </summary>
        private IEnumerable<CalendarItemModel> _selectTrackList = null;

        /// <summary>
        /// Snapshot of DataItems taken at the first search, so that an empty search text can
        /// restore the rows. It is null when no search is active.
        /// </summary>
        public List<CalendarItemModel> CachesCalendar = null;

        private ObservableCollection<CalendarDomainViewModel> _calendarDomains = new ObservableCollection<CalendarDomainViewModel>();
        public ObservableCollection<CalendarDomainViewModel> CalendarDomains
        {
            get { return _calendarDomains; }
            set
            {
                _calendarDomains = value;
                OnPropertyChanged("CalendarDomains");
            }
        }

        private System.Windows.Input.ICommand _importCommand;
        /// <summary>
        /// Each read builds a command that calls AddData, which shows the list and editor area. The
        /// constructor hands this command to the no-data control.
        /// </summary>
        public System.Windows.Input.ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    AddData();
                });
            }
            set
            {
                _importCommand = value;
            }
        }

        private CalendarItemModel _selectCalendarItem;
        public CalendarItemModel SelectCalendarItem
        {
            get { return _selectCalendarItem; }
            set
            {
                _selectCalendarItem = value;
                this.OnPropertyChanged("SelectCalendarItem");
            }
        }

        private CalendarItemModel _noteModelItem;
        public CalendarItemModel NoteModelItem
        {
            get { return _noteModelItem; }
            set
            {
                _noteModelItem = value;
                this.OnPropertyChanged("NoteModelItem");
            }
        }

        /// <summary>
        /// IsShowControl shows the event list and editor area, IsShowTypeControl shows the domain
        /// list, and IsHasCalendarDetail shows the empty-detail placeholder. The methods below set
        /// these three together to switch between states.
        /// </summary>
        private Visibility _isShowControl = Visibility.Collapsed;
        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        private Visibility _isShowTypeControl = Visibility.Collapsed;
        public Visibility IsShowTypeControl
        {
            get { return _isShowTypeControl; }
            set
            {
                _isShowTypeControl = value;
                OnPropertyChanged("IsShowTypeControl");
            }
        }

        private Visibility _isHasCalendarDetail = Visibility.Collapsed;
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
        /// Loading runs synchronously inside construction, so the page is filled, or shows no data,
        /// by the time the constructor returns. If the factory gives no service, nothing is loaded.
        /// </summary>
        public CalendarViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            serviceCalendar = InformationFactory.CreateServiceCalendar();
            CreateNoDataControl(ImportCommand);
            if (serviceCalendar != null)
            {
                GetDatas();
            }
        }

        private void QueryCalendarDomain()
        {
            try
            {
                // The interface is cast to the concrete Service_Calendar to reach
                // QueryCalendarTypes. If the service is another type, the cast throws, the catch
                // below only logs it, and CalendarDomains stays empty.
                SyncLibrary.Parsers.Information.Service.Service_Calendar serviceCalendar2 = (SyncLibrary.Parsers.Information.Service.Service_Calendar)serviceCalendar;
                List<CalendarDomainEvent> calendarDomain = serviceCalendar2.QueryCalendarTypes();
                if (calendarDomain != null && calendarDomain.Count > 0)
                {
                    if (System.Windows.Application.Current == null)
                    {
                        return;
                    }
                    // Invoke is synchronous, so the domains are already in CalendarDomains when
                    // GetDatas checks their count after this method returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {

                        foreach (CalendarDomainEvent item in calendarDomain)
                        {
                            CalendarDomainViewModel calendarDomainModel = new CalendarDomainViewModel(item);
                            CalendarDomains.Add(calendarDomainModel);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query calendar domain exception:" + ex.Message);
            }            
        }

        /// <summary>
        /// 根据类别获取日历事件
        /// </summary>
        /// <param name="calDomain"></param>
        public void GetTypeEvent(CalendarDomainViewModel calDomain)
        {
            // Rebuilds DataItems from AllDataItems, keeping only events whose DomainKey equals the
            // chosen domain's KeyID. For example, with loaded events keyed A, B, A and domain A
            // chosen, DataItems gets the first and third. The list is cleared first, so a domain
            // with no events leaves it empty and shows the detail placeholder instead of the list.
            if (DataItems != null && DataItems.Count > 0)
            {
                DataItems.Clear();
            }

            if (AllDataItems != null && AllDataItems.Count > 0)
            {
                IsShowControl = Visibility.Visible;
                IsHasCalendarDetail = Visibility.Collapsed;
                foreach (CalendarItemModel item in AllDataItems)
                {
                    if (item != null && item.DomainKey == calDomain.KeyID)
                    {
                        DataItems.Add(item);
                    }
                }
                if (DataItems != null && DataItems.Count > 0)
                {
                    IsShowControl = System.Windows.Visibility.Visible;
                    IsHasCalendarDetail = Visibility.Collapsed;
                    // An existing row selection is kept. Otherwise the first row is selected so
                    // the detail pane has an item to show.
                    if (DataItems.ToList().Find(a => a.IsSelected) == null)
                    {
                        DataItems.First().IsSelected = true;
                    }
                }
                else
                {
                    IsShowControl = System.Windows.Visibility.Collapsed;
                    IsHasCalendarDetail = Visibility.Visible;
                }

            }
            else
            {
                // Nothing is loaded at all, so the list area is hidden whichever domain was
                // chosen.
                IsShowControl = System.Windows.Visibility.Collapsed;
                IsHasCalendarDetail = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reloads everything from the device. It runs on the caller's thread (the constructor or
        /// the Refresh thread) and uses the dispatcher only for collection edits. It opens the
        /// service twice: first to read domains, then to read events. The event read is skipped
        /// when no domain was found.
        /// </summary>
        private void GetDatas()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Old state is cleared first so the per-domain counts below start from new domain
            // models.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                AllCalendarEvents = null;
                DataItems.Clear();
                CalendarDomains.Clear();
                AllDataItems.Clear();
            }));
            // The loading indicator stays on and the tool buttons stay disabled until the end of
            // this method, on both paths.
            IsDataLoading = System.Windows.Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            UpdateLoadDataProgress();
            // The device is looked up by the menu item's serial number on every operation, so the
            // service talks to the device this page belongs to.
            serviceCalendar.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (serviceCalendar.OpenCalendarService())
            {

                // True lets the load go on and hides the iCloud prompt. False shows the prompt and
                // reads no domains, which leads to the no-data branch below.
                if (CheckICloudIsOpen())
                {
                    QueryCalendarDomain();
                    menuItemModel.IcloudVisibiliy = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    menuItemModel.IcloudVisibiliy = System.Windows.Visibility.Visible;
                }
            }
            // The service is closed even when opening failed, as in the other operations here.
            serviceCalendar.CloseCalendarService();

            // Events are read only when at least one domain was found. An empty domain list is
            // treated as no calendar data.
            if (CalendarDomains != null && CalendarDomains.Count > 0)
            {
                if (serviceCalendar.OpenCalendarService())
                {
                    menuItemModel.IcloudVisibiliy = System.Windows.Visibility.Collapsed;
                    try
                    {
                        LogMessager.WriteInfo("Query calendar from service");
                        AllCalendarEvents = serviceCalendar.QueryCalendar();
                        if (AllCalendarEvents != null)
                        {
                            LogMessager.WriteInfo("Query calendar from service end.count:" + AllCalendarEvents.Count);
                            if (AllCalendarEvents.Count > 0)
                            {
                                if (System.Windows.Application.Current != null)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        foreach (CalendarEvent item in AllCalendarEvents)
                                        {
                                            if (item != null)
                                            {
                                                AllDataItems.Add(new CalendarItemModel(item));
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                        else
                        {
                            // A null result shows the detail placeholder. An empty list just
                            // leaves AllDataItems empty.
                            IsHasCalendarDetail = Visibility.Visible;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogMessager.WriteInfo("Query Device Calendar Is Error. Exception:" + ex.Message);
                    }
                    menuItemModel.IsBtnEnabled = true;
                    // The menu count is the raw event count, so null entries that were not wrapped
                    // are still counted.
                    menuItemModel.CountNumber = AllCalendarEvents == null ? 0 : AllCalendarEvents.Count;
                }

                IsShowTypeControl = Visibility.Visible;
                IsHasData = Visibility.Collapsed;
                serviceCalendar.CloseCalendarService();
                //修改每个类型中分组的条数

                if (CalendarDomains != null && CalendarDomains.Count > 0)
                {
                    if (AllDataItems != null && AllDataItems.Count > 0)
                    {
                        // Counts events per domain. Each wrapper adds one to the domain whose
                        // KeyID matches its DomainKey, and an event whose key matches no domain is
                        // not counted anywhere.
                        foreach (CalendarItemModel item in AllDataItems)
                        {
                            foreach (CalendarDomainViewModel calendardomain in CalendarDomains)
                            {
                                if (calendardomain.KeyID == item.DomainKey)
                                {
                                    calendardomain.ChildCount += 1;
                                }
                            }
                        }
                    }


                    // Domain selection order: an already selected domain is kept; otherwise the
                    // domain of the last insert (_addOrEditKey); otherwise the first domain. For
                    // example, after an insert into domain B, the reload selects B if none is
                    // selected and then clears the key, so later reloads fall back to the first
                    // domain.
                    CalendarDomainViewModel calendarDomainModel = CalendarDomains.ToList().Find(a => a.IsSelected);
                    if (calendarDomainModel == null)
                    {
                        if (string.IsNullOrEmpty(_addOrEditKey))
                        {
                            CalendarDomains.First().IsSelected = true;
                        }
                        else
                        {
                            calendarDomainModel = CalendarDomains.ToList().Find(c => c.KeyID == _addOrEditKey);
                            if (calendarDomainModel != null)
                            {
                                calendarDomainModel.IsSelected = true;
                            }
                            else
                            {
                                CalendarDomains.First().IsSelected = true;
                            }
                            _addOrEditKey = "";
                        }
                    }
                }
            }
            else
            {
                // No domains: hide the domain list and show the no-data control.
                IsShowTypeControl = Visibility.Collapsed;
                IsHasData = Visibility.Visible;
            }

            // Statistics, the loading indicator and the tool buttons are reset on both paths, and
            // LoadComplete runs last.
            StatisticalCalendar();
            IsDataLoading = System.Windows.Visibility.Collapsed;
            SetDetailToolsBtnEnable(true);
            LoadComplete();
        }

        /// <summary>
        /// Returns the opposite of CheckCalendarValid. Every caller treats true as leave to read or
        /// change calendars and false as the case for the iCloud prompt, so flipping this result
        /// inverts all of them.
        /// </summary>
        public bool CheckICloudIsOpen()
        {
            var isValid = serviceCalendar.CheckCalendarValid();
            if (!isValid)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Passes the raw event count as the total, and zero as the second figure, to
        /// StatisticalDatas. The total is 0 when nothing is loaded.
        /// </summary>
        private void StatisticalCalendar()
        {
            int totalDataCount = AllCalendarEvents == null ? 0 : AllCalendarEvents.Count;

            StatisticalDatas(totalDataCount, 0);
        }


        public override void AddData()
        {
            // Only shows the list and editor area. Saving a new event goes through InsertData.
            IsShowControl = Visibility.Visible;
        }

        public override void AddToiTunes(bool isAllExport)
        {

        }

        /// <summary>
        /// Exports the checked items, or all items when isAllExport is true, to a folder given by
        /// SingleTransfer. Progress comes back through the two handlers below. When nothing
        /// qualifies, the method returns without a message. When no folder path is returned, it
        /// reports -1, -1 as the count.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;

            copySize = 0;
            totalSize = 0;
            successCount = 0;
            // This call also sets totalCount, which the progress handler divides by.
            List<CalendarItemModel> exportCalendars = GetOperationItems(isAllExport);
            if (exportCalendars == null || exportCalendars.Count() == 0)
            {
                return;
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            string ExportFolder = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);


            if (string.IsNullOrEmpty(ExportFolder))
            {
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            exportDatas = new ExportCalendarGenerateFile();
            exportDatas.ExportFolder = ExportFolder;
            exportDatas.calendarList = exportCalendars;
            exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            // The recovery format setting picks the writer: exactly ".txt" gives a text file, and
            // any other value gives CSV.
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Calendar) == ".txt")
            {
                exportDatas.CreateTextMethod();

            }
            else
            {
                exportDatas.CreateCsvMethod();
            }
   
            // The writer's SuccessCount is read after the create method returns and is reported
            // against totalCount.
            successCount = exportDatas.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
        }

        /// <summary>
        /// Turns a running success count into a fraction of totalCount for the progress bar; for
        /// example, 5 of 20 exported gives 0.25. The parameter hides the field of the same name.
        /// </summary>
        void exportDatas_TransferResultEvent(double successCount)
        {
            double tempPercent = successCount / totalCount;
            OnTransferProgressEvent(tempPercent);
        }

        void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        public override void ImportToDevice()
        {
            
        }

        /// <summary>
        /// Reloads on a new named thread so the caller is not blocked. Any exception from GetDatas
        /// is caught and dropped, so a failed reload just ends the thread.
        /// </summary>
        public void Refresh()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    GetDatas();
                }
                catch
                {
                }
            }));
            thread.Name = "CalendarRefreshThread";
            thread.Start();
        }

        /// <summary>
        /// Deletes the checked events after the user confirms. The deletion itself starts from the
        /// progress window's LoadSucessEvent, and the modal ShowDialog holds this method until that
        /// window closes. Refresh runs at the end on every path, including a cancel or an empty
        /// selection, and the method always returns true.
        /// </summary>
        public bool Delete()
        {
            // The selection is taken from all loaded items, so checked events in other domains are
            // deleted too.
            calendarsDeleted = GetSelectedItems();
            if (calendarsDeleted != null && calendarsDeleted.Count > 0)
            {
                string message = "";
                // One checked item uses the singular confirmation text; more than one uses the
                // plural text.
                if (calendarsDeleted.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO, false,
                    "", ImageType.Alert))
                {

                    serviceCalendar.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
                    if (serviceCalendar.OpenCalendarService())
                    {
                        if (CheckICloudIsOpen())
                        {
                            successCount = 0;
                            ProgramCaches programCache = ProgramCaches.getInstence();
                            deleteWindow = new DeleteProgressWindow();
                            message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                            SetDeleteTip(message);
                            // The progress bar is hidden before the window shows, because deletion
                            // reports only a text tip, not a percentage.
                            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
                            }));
                            // The handler is attached before ShowDialog so the deletion thread
                            // starts once the window has loaded.
                            deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                            CommonLayeredWindow progressWindow = new CommonLayeredWindow(deleteWindow);
                            if (programCache.MainWindowObject != null)
                            {
                                progressWindow.Owner = (Window)programCache.MainWindowObject;
                            }
                            progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            progressWindow.ShowDialog();
                        }
                        else
                        {
                            // When the check fails, each selected event is recorded as a failed
                            // delete, and then the iCloud prompt opens.
                            foreach (CalendarEvent calendar in calendarsDeleted)
                            {
                                ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(calendar.RecordEntityName, "MSG_COM_Delete_Failed");
                            }
                            ToolsHelperView.OpeniCloudWindow(menuItemModel);
                        }
                    }
                    else
                    {
                        // The service could not be opened, so every selected event is recorded as
                        // a failed delete.
                        foreach (CalendarEvent calendar in calendarsDeleted)
                        {
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(calendar.RecordEntityName, "MSG_COM_Delete_Failed");
                        }
                    }
                    serviceCalendar.CloseCalendarService();
                }
            }
            else
            {
                // With nothing checked, the message shown depends on whether the page is in its
                // no-data state.
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"),
                        ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)),
                    ButtonType.Ok, false, "", ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),
                      ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            Refresh();
            return true;
        }

        /// <summary>
        /// Runs the deletion on its own thread so the progress window stays responsive. Once
        /// DeleteCalendars returns, successCount is set to the number of selected events, and the
        /// window then shows the completion text with that count.
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                serviceCalendar.DeleteCalendars(calendarsDeleted);
                successCount = calendarsDeleted.Count;
                string message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(message, true);
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    List<CalendarItemModel> calendarItemModels = DataItems.ToList();
                    foreach (CalendarEvent item in calendarsDeleted)
                    {
                        // Rows are removed from DataItems by Key, using a copy of the list taken
                        // before removal. AllDataItems and AllCalendarEvents are not changed here;
                        // only a reload rebuilds them.
                        DataItems.Remove(calendarItemModels.Find(p => p.Key == item.Key));
                    }
                }));

                // An empty list shows the detail placeholder; otherwise the list stays visible. In
                // both cases the no-data control stays hidden.
                if (DataItems != null)
                {
                    if (DataItems.Count == 0)
                    {
                        IsHasData = Visibility.Collapsed;
                        IsShowControl = System.Windows.Visibility.Collapsed;
                        IsHasCalendarDetail = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                        IsShowControl = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                    IsShowControl = System.Windows.Visibility.Collapsed;
                    IsHasCalendarDetail = Visibility.Visible;
                }
                StatisticalCalendar();
            }));
            thread.Name = "delete_calendar_thread";
            thread.Start();
        }

        /// <summary>
        /// Updates the delete window's text through BeginInvoke, so this method returns before the
        /// text changes. With isSucess true it also hides the progress bar and shows the completion
        /// text filled in with successCount. It does nothing if the window was never created.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = System.Windows.Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                    }
                }
            }));
        }

        /// <summary>
        /// Get selcet Count
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Counts checked items across all loaded events, not only the filtered DataItems.
            // Returns 0 for an empty or missing list.
            if (AllDataItems == null || AllDataItems.Count == 0)
            {
                return 0;
            }

            _selectTrackList = AllDataItems.Where(m => m.IsCheck);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }

            return 0;
        }

        private List<CalendarEvent> calendarsDeleted;
        public List<CalendarEvent> GetSelectedItems()
        {
            // Maps each checked wrapper back to its raw event by Key, in AllDataItems order. This
            // local list hides the field of the same name; Delete stores the result in that field.
            List<CalendarEvent> calendarsDeleted = new List<CalendarEvent>();
            foreach (CalendarItemModel item in AllDataItems.Where(n => n.IsCheck))
            {
                CalendarEvent calendar = AllCalendarEvents.Find(p => p.Key == item.Key);
                calendarsDeleted.Add(calendar);
            }
            return calendarsDeleted;
        }

        private List<CalendarItemModel> GetOperationItems(bool isAllItem)
        {
            // Picks items for export or transfer: all items when isAllItem is true, otherwise the
            // checked ones. An unregistered copy keeps only the first FreeItems items and sets
            // IsExceedLimit; for example, with 30 items and a limit of 20, items 0 to 19 are
            // taken. A non-empty result also sets totalCount for progress, and an empty one
            // returns null.
            List<CalendarItemModel> itemModels = null;
            if (isAllItem)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools tools = ProgramValidTools.getInstance();
                    if (AllDataItems.Count > tools.FreeItems)
                    {
                        tools.IsExceedLimit = true;
                        itemModels = AllDataItems.ToList().GetRange(0, tools.FreeItems);
                    }
                    else
                    {
                        itemModels = AllDataItems.ToList();
                    }
                }
                else
                {
                    itemModels = AllDataItems.ToList();
                }
            }
            else
            {
                List<CalendarItemModel> selectItems = AllDataItems.Where(m => m.IsCheck).ToList();
                if (selectItems != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools tools = ProgramValidTools.getInstance();
                        if (selectItems.Count() > tools.FreeItems)
                        {
                            tools.IsExceedLimit = true;
                            itemModels = selectItems.GetRange(0, tools.FreeItems);
                        }
                        else
                        {
                            itemModels = selectItems;
                        }
                    }
                    else
                    {
                        itemModels = selectItems;
                    }
                }
            }

            if (itemModels != null && itemModels.Count() > 0)
            {
                totalCount = itemModels.Count;
                LogMessager.WriteInfo(" Total Count:" + totalCount);
                return itemModels.ToList();
            }

            return null;
        }
        /// <summary>
        /// To iCloud
        /// </summary>
        /// <returns></returns>
        private List<CalendarItemModel> GetToiCloudItems(bool isAllItem)
        {
            // Works like GetOperationItems but with no free-item cap. It also sets totalCount and
            // returns null when nothing qualifies.
            if (AllDataItems == null)
            {
                return null;
            }
            List<CalendarItemModel> itemModels = null;
            if (isAllItem)
            {

                itemModels = AllDataItems.ToList();
            }
            else
            {
                List<CalendarItemModel> selectItems = AllDataItems.Where(m => m.IsCheck).ToList();
                if (selectItems != null)
                {
                    itemModels = selectItems;
                }
            }

            if (itemModels != null && itemModels.Count() > 0)
            {
                totalCount = itemModels.Count;
                LogMessager.WriteInfo("device to icloud Calendar Total Count:" + totalCount);
                return itemModels.ToList();
            }

            return null;
        }
        public bool CheckCalendarDate()
        {
            // Returns false without an alert when no item is selected.
            if (SelectCalendarItem == null)
            {
                return false;
            }
            DateTime startDate = SelectCalendarItem.GetStartDateTime();
            DateTime endDate = SelectCalendarItem.GetEndDateTime();
            // The end must be strictly after the start: equal times such as 10:00 to 10:00 fail
            // with an alert.
            if (endDate.Ticks <= startDate.Ticks)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue( "text_calendar_error_1"), ButtonType.Ok, false,
                    "", ImageType.Alert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves edits to the selected event on a new thread. The matching raw event in
        /// AllCalendarEvents is changed in place, so the cached list holds the new values before
        /// ModifyCalendars answers. The service gets a list with the one changed event plus the
        /// full list.
        /// </summary>
        public void ModifyData()
        {
            if (serviceCalendar != null)
            {
                if (SelectCalendarItem == null)
                {
                    return;
                }
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    serviceCalendar.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
                    if (serviceCalendar.OpenCalendarService())
                    {
                        if (CheckICloudIsOpen())
                        {
                            if (AllCalendarEvents != null && AllCalendarEvents.Count > 0)
                            {
                                DateTime startDate = SelectCalendarItem.GetStartDateTime();
                                DateTime endDate = SelectCalendarItem.GetEndDateTime();
                                CalendarEvent modifieddata = AllCalendarEvents.Find(p => p.Key == SelectCalendarItem.Key);
                                if (modifieddata != null)
                                {
                                    modifieddata.Summary = SelectCalendarItem.Summary;
                                    modifieddata.Url = SelectCalendarItem.Url;
                                    modifieddata.Description = SelectCalendarItem.Description;
                                    modifieddata.Location = SelectCalendarItem.Location;
                                    modifieddata.TimeStarted = startDate;
                                    modifieddata.TimeEnded = endDate;
                                    modifieddata.DomainKey = SelectCalendarItem.DomainKey;
                                    List<CalendarEvent> data = new List<CalendarEvent>();
                                    data.Add(modifieddata);
                                    // The visible row is refreshed from the changed event only on
                                    // success. On failure no message is shown and the row keeps
                                    // its old text.
                                    if (serviceCalendar.ModifyCalendars(data, AllCalendarEvents))
                                    {
                                        if (System.Windows.Application.Current == null)
                                        {
                                            return;
                                        }
                                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                        {
                                            IEnumerable<CalendarItemModel> itemModels = DataItems.Where(d => d.Key == SelectCalendarItem.Key);
                                            if (itemModels != null && itemModels.Count() > 0)
                                            {
                                                itemModels.First().UpdateCalendarItemModel(modifieddata);
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                        else
                        {
                            ToolsHelperView.OpeniCloudWindow(menuItemModel);
                        }
                    }
                    serviceCalendar.CloseCalendarService();
                }));
                thread.Start();
            }
        }

        /// <summary>
        /// Adds the selected item as a new event. The dates are read on the calling thread before
        /// the worker starts. The worker hides the editor and inserts; on success it reloads
        /// through Refresh, otherwise it shows an error alert.
        /// </summary>
        public void InsertData()
        {
            if (serviceCalendar != null && SelectCalendarItem != null)
            {
                serviceCalendar.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
                DateTime startDate = SelectCalendarItem.GetStartDateTime();
                DateTime endDate = SelectCalendarItem.GetEndDateTime();
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    IsShowControl = System.Windows.Visibility.Collapsed;
                    bool isSucess = false;
                    if (serviceCalendar.OpenCalendarService())
                    {

                        CalendarEvent calendarEvent = new CalendarEvent();
                        calendarEvent.Summary = SelectCalendarItem.Summary;
                        calendarEvent.Url = SelectCalendarItem.Url;
                        calendarEvent.Description = SelectCalendarItem.Description;
                        calendarEvent.Location = SelectCalendarItem.Location;
                        calendarEvent.TimeStarted = startDate;
                        calendarEvent.TimeEnded = endDate;
                        calendarEvent.DomainKey = SelectCalendarItem.DomainKey;
                        List<CalendarEvent> data = new List<CalendarEvent>();                        
                        data.Add(calendarEvent);
                        isSucess = serviceCalendar.InsertCalendars(data);

                        // Remembered so the reload selects the domain the event was added to.
                        _addOrEditKey = calendarEvent.DomainKey;
                    }
                    serviceCalendar.CloseCalendarService();
                    if (isSucess)
                    {
                        Refresh();
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Transfer_error_id_2"), ButtonType.Ok, false,
                   "", ImageType.Alert);
                    }
                }));
                thread.Start();
            }
        }

        private DeleteProgressWindow deleteWindow;
        /// <summary>
        /// Returns the raw events behind the chosen items, using the same selection and free cap as
        /// export and skipping wrappers with no event. Returns null when nothing qualifies.
        /// </summary>
        public List<CalendarEvent> GetToDeviceCalendarContent(bool isAllItem)
        {
            List<CalendarItemModel> calendars = GetOperationItems(isAllItem);
            if (calendars == null || calendars.Count == 0)
            {
                return null;
            }
            List<CalendarEvent> iosCalendarEvents = new List<CalendarEvent>();
            foreach (CalendarItemModel calendar in calendars)
            {
                if (calendar.serviceCalendarEvent != null)
                {
                    iosCalendarEvents.Add(calendar.serviceCalendarEvent);
                }
            }

            return iosCalendarEvents;
        }

        /// <summary>
        /// Raised for each message the service reports while toDeviceCalendars inserts, so a caller
        /// can show progress.
        /// </summary>
        public event AddCalendarHandler AddCalendarEvent;
        public delegate void AddCalendarHandler(string sumery);

        /// <summary>
        /// Kept after a transfer so SkipCommand can set the service's skip flag.
        /// </summary>
        private SyncLibrary.Parsers.Information.Service.Service_Calendar calendar;
        /// <summary>
        /// Writes events from another device into the first domain of this device: each event's
        /// DomainKey is overwritten with that domain's KeyID before inserting. Does nothing when no
        /// domain is loaded. The progress handler is attached only for the insert call and removed
        /// right after.
        /// </summary>
        public void toDeviceCalendars(List<CalendarEvent> calendarsEntity)
        {
            if (CalendarDomains != null && CalendarDomains.Count > 0 && serviceCalendar != null)
            {
                serviceCalendar.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
                if (serviceCalendar.OpenCalendarService())
                {
                    if (serviceCalendar.getCalendarObject() is SyncLibrary.Parsers.Information.Service.Service_Calendar)
                    {

                        foreach (CalendarEvent item in calendarsEntity)
                        {
                            item.DomainKey = CalendarDomains.First().KeyID;
                        }
                        calendar = serviceCalendar as SyncLibrary.Parsers.Information.Service.Service_Calendar;
                        calendar.AddCalendarEvent += new SyncLibrary.Parsers.Information.Service.Service_Calendar.AddCalendarHandler(serviceCalendar_AddCalendarEvent);
                        calendar.InsertCalendars(calendarsEntity);
                        // Removing a new delegate of the same method and target detaches the
                        // handler added above, because delegates compare by target and method.
                        calendar.AddCalendarEvent -= new SyncLibrary.Parsers.Information.Service.Service_Calendar.AddCalendarHandler(serviceCalendar_AddCalendarEvent);
                    }
                    RecoveryInitStatus();
                }
                serviceCalendar.CloseCalendarService();
            }

            
        }

        void serviceCalendar_AddCalendarEvent(string message)
        {
            if (AddCalendarEvent != null)
            {
                AddCalendarEvent(message);
            }
        }

        /// <summary>
        /// ios to android
        /// </summary>
        public List<HttpCalendarEventModel> GetToDeviceContent(bool isAllItem)
        {
            // Turns the chosen items, using the same selection and free cap as export, into HTTP
            // event models for an Android device. Items that give no model are skipped, and the
            // result is null when nothing qualifies.
            List<CalendarItemModel> calendars = GetOperationItems(isAllItem);
            if (calendars == null || calendars.Count == 0)
            {
                return null;
            }
            List<HttpCalendarEventModel> iosCalendarEvents = new List<HttpCalendarEventModel>();
            foreach (CalendarItemModel calendar in calendars)
            {
                HttpCalendarEventModel eventModel = calendar.CreateCalendarEventModel();
                if (eventModel != null)
                {
                    iosCalendarEvents.Add(eventModel);
                }
            }
            LogMessager.WriteInfo(string.Format("Get IOS to android {0} data to device,data count:{1}", menuItemModel.MenuItemName, iosCalendarEvents.Count));
            return iosCalendarEvents;
        }

        /// <summary>
        /// Filters the shown rows by summary text. The first search stores DataItems in
        /// CachesCalendar, and every later search filters that stored list, not the already
        /// filtered rows. An empty search text puts the stored rows back. Returns true when rows
        /// are shown or the text was empty.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (CachesCalendar == null || CachesCalendar.Count == 0)
            {
                CachesCalendar = DataItems.ToList();
            }

            if (System.Windows.Application.Current == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(searchContent))
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            DataItems.Clear();
                            foreach (CalendarItemModel item in CachesCalendar)
                            {
                                DataItems.Add(item);
                            }
                            IsShowControl = System.Windows.Visibility.Visible;
                            // Dropping the cache ends the search, so the next non-empty search
                            // takes a fresh snapshot of DataItems.
                            CachesCalendar.Clear();
                            CachesCalendar = null;

                        }));
                    if (DataItems.Count > 0)
                    {
                        DataItems.First().IsSelected = true;
                        IsHasData = Visibility.Collapsed;
                        IsHasCalendarDetail = Visibility.Collapsed;
                    }
                    else
                    {
                        // When domains are loaded, an empty result keeps the no-data control
                        // hidden; only a page with no domains shows it.
                        if (CalendarDomains != null && CalendarDomains.Count > 0)
                            IsHasData = Visibility.Collapsed;
                        else
                        {
                            IsHasData = Visibility.Visible;

                        }
                        IsHasCalendarDetail = Visibility.Visible;
                    }
                }
                return true;
            }

            // The summary and the search text are both lowercased, so matching ignores case:
            // "den" and "Den" both find "Dentist".
            List<CalendarItemModel> contactVMList = CachesCalendar.FindAll(b => b.Summary.ToLower().Contains(searchContent.ToLower()));

            //Search Items
            if (contactVMList != null && contactVMList.Count > 0)
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        DataItems.Clear();
                        foreach (CalendarItemModel item in contactVMList)
                        {
                            DataItems.Add(item);
                        }
                        IsHasCalendarDetail = Visibility.Collapsed;
                        IsShowControl = System.Windows.Visibility.Visible;
                    }));
                }
            }
            else
            {
                IsHasCalendarDetail = Visibility.Visible;
                IsShowControl = System.Windows.Visibility.Collapsed;
                DataItems.Clear();
            }

            // If any rows match, the first is selected and both empty-state panels are hidden.
            if (DataItems != null && DataItems.Count > 0)
            {
                DataItems.First().IsSelected = true;
                IsHasCalendarDetail = Visibility.Collapsed;
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                if (CalendarDomains != null && CalendarDomains.Count > 0)
                    IsHasData = Visibility.Collapsed;
                else
                {
                    IsHasData = Visibility.Visible;

                }
                IsHasCalendarDetail = Visibility.Visible;
            }
            return false;
        }

        public override void PreViewData()
        {

        }

        public override void MoveToIOSDevice(bool isAll)
        {

        }


        public override void SkipCommand()
        {
            // Wakes a paused transfer through ReStartCommand, then sets the skip flag here and on
            // the service kept by toDeviceCalendars, if there is one.
            ReStartCommand();
            IsSkip = true;
            if (calendar != null)
            {
                calendar.isSkip = true;
            }
        }

        public override void PauseCommand()
        {
            // Only sets the pause flag; ReStartCommand clears it and signals autoReset.
            IsSuspend = true;
        }
        public override void ReStartCommand()
        {
            // Clears the pause flag and, if autoReset exists, signals it to release anything
            // waiting on it.
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }
    }
}
