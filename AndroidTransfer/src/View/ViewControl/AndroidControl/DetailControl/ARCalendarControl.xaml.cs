/*
 * Drives a WPF calendar view with an account list in a popup, a list of calendar events, and a
 * detail area that switches between a read-only panel and an edit form. Handlers read the
 * ARCalendarViewModel from DataContext and keep the two select-all header boxes, each account's
 * check state and each event's check state in step, then refresh the toolbar through
 * SetContextMenuTool. Editing starts in EditDataEvent, which copies the selected event into cevm
 * and fades to the edit panel. QuitModify_click restores from that copy, and SaveCalendar_click
 * inserts or modifies. Four time boxes take two-digit input through KeyDown handlers, each with
 * its own three second DispatcherTimer and flag, while TextChanged handlers pad them to two
 * characters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AndroidTransfer.Controls;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.Model;
using System.Windows.Media.Animation;
using System.Collections.Specialized;
using System.Globalization;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    public partial class ARCalendarControl : UserControl
    {
        /// <summary>
        /// Header select-all box of the event list, captured when it loads. Click handlers read its
        /// toggled state and then write it back from IsAllItemCheck after each change.
        /// </summary>
        private CheckBox _baseCheck;
        /// <summary>
        /// Select-all box of the account list. UserControl_Loaded puts a plain CheckBox here when
        /// none has loaded yet, and SelectAccountAllCheck_Loaded replaces it with the real one.
        /// </summary>
        private CheckBox _accountBaseCheck;
        /// <summary>
        /// Copy of the selected event's title, location, description and times, taken by
        /// EditDataEvent and used by QuitModify_click to undo edits. It is null when no edit is
        /// pending.
        /// </summary>
        CalendarEventViewModel cevm;
        /// <summary>
        /// Each flag and timer pair belongs to one time box: start hour, start minute, end hour or
        /// end minute. The flag is true while that box's three second window for a second digit is
        /// open, and the timer's tick closes the window, so windows in different boxes run
        /// independently.
        /// </summary>
        private Boolean _isTimerOfHourStart = false;
        private DispatcherTimer _timerOfHour = null;
        private Boolean _isTimerOfMuniteStart = false;
        private DispatcherTimer _timerOfMunite = null;
        private Boolean _isTimerOfToHourStart = false;
        private DispatcherTimer _timerOfToHour = null;
        private Boolean _isTimerOfToMuniteStart = false;
        private DispatcherTimer _timerOfToMunite = null;
        /// <summary>
        /// Fractions of the grid width used by Grid_SizeChanged. At a width of 1300 they give
        /// 309.66 and 364 before rounding.
        /// </summary>
        private double leftColumProportion = 0.2382;
        private double centerColumProportion = 0.28;
        /// <summary>
        /// Starting values that hold until the first Grid_SizeChanged replaces them.
        /// </summary>
        private double _leftColumWidth = 310;
        public double LeftColumWidth
        {
            get => _leftColumWidth;
            // Every width setter passes the value through CorrectWidth first, so stored widths are
            // whole, even numbers.
            set
            {
                CorrectWidth(ref value);
                _leftColumWidth = value;
            }
        }
        private double _leftColumMinWidth = 300;
        public double LeftColumMinWidth
        {
            get => _leftColumMinWidth;
            set
            {
                CorrectWidth(ref value);
                _leftColumMinWidth = value;
            }
        }

        private double _leftColumMaxWidth = 400;
        public double LeftColumMaxWidth
        {
            get => _leftColumMaxWidth;
            set
            {
                CorrectWidth(ref value);
                _leftColumMaxWidth = value;
            }
        }
        private double _centerColumWidth = 310;
        public double CenterColumWidth
        {
            get => _centerColumWidth;
            set
            {
                CorrectWidth(ref value);
                _centerColumWidth = value;
            }
        }
        private double _centerColumMinWidth = 300;
        public double CenterColumMinWidth
        {
            get => _centerColumMinWidth;
            set
            {
                CorrectWidth(ref value);
                _centerColumMinWidth = value;
            }
        }
        private double _centerColumMaxWidth = 400;
        public double CenterColumMaxWidth
        {
            get => _centerColumMaxWidth;
            set
            {
                CorrectWidth(ref value);
                _centerColumMaxWidth = value;
            }
        }

        public ARCalendarControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the center column's stored minimum, maximum and width onto CenterColum, with the
        /// width as a pixel GridLength. Grid_SizeChanged calls it after all six values are
        /// recomputed.
        /// </summary>
        private void SetLeftColumWidth()
        {
            CenterColum.MinWidth = CenterColumMinWidth;
            CenterColum.MaxWidth = CenterColumMaxWidth;
            CenterColum.Width = new GridLength(CenterColumWidth);
        }

        /// <summary>
        /// Rounds to a whole number, then lowers an odd result by one so it is even. Math.Round
        /// uses banker's rounding by default, so 290.5 becomes 290. For 290.604 the rounding gives
        /// 291, which is odd and becomes 290, while 309.66 rounds to 310 and stays.
        /// </summary>
        private void CorrectWidth(ref double width)
        {
            width = Math.Round(width);
            if ((width % 2) != 0)
            {
                width = width - 1;
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control is shown, so this handler re-syncs the
        /// headers and the selection from the view model on every load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps one SetPopupPlace subscription, however
            // many times Loaded fires.
            this.PopupAccountList.CustomPopupPlacementCallback -= SetPopupPlace;
            this.PopupAccountList.CustomPopupPlacementCallback += SetPopupPlace;
            // A placeholder box lets the null checks below pass before the account list's real
            // select-all box has loaded.
            if (_accountBaseCheck == null)
            {
                _accountBaseCheck = new CheckBox();
            }
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null)
            {
                // Gives the view model a reference back to this control.
                ViewModel.viewControl = this;
                if (ViewModel.DataItems.Count > 0)
                {
                    // When the edit form is not shown, the read-only panel is made visible. An
                    // open edit form is left as it is.
                    if (ViewModel.CalendarEditVis == Visibility.Collapsed)
                    {
                        ViewModel.CalendarShowVis = Visibility.Visible;
                        ViewModel.CalendarEditVis = Visibility.Collapsed;
                    }
                    // The header boxes are recomputed from the items, so they match the check
                    // states held in the view model.
                    if (ViewModel.AccountDataItem.Count > 0 && _accountBaseCheck != null)
                    {
                        _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
                    }
                    if (ViewModel.DataItems.Count > 0 && _baseCheck != null)
                    {
                        _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
                    }
                    // On a refresh request, IsDataLoading is set to Collapsed and then to Visible.
                    // It ends Visible, after passing through a different value even when it was
                    // already Visible.
                    if (ViewModel.IsRefreshData)
                    {
                        ViewModel.IsDataLoading = Visibility.Collapsed;
                        ViewModel.IsDataLoading = Visibility.Visible;
                    }
                    // When the selection changes, selecting the first row raises
                    // ListView_SelectionChanged, which makes that row the SelectedCalendar.
                    if (listview.Items.Count > 0)
                    {
                        listview.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Guards listview_Loaded so the collection-changed handler is attached only on the first
        /// load.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Stores the sender so the click handlers can read and reset it. When there are events, it
        /// also sets the box from IsAllItemCheck.
        /// </summary>
        private void SelectAllCheck_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null && ViewModel.DataItems.Count > 0 && _baseCheck != null)
            {
                _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
            }
        }

        /// <summary>
        /// Same as the event header, but for the account box. It syncs only when DataItems, the
        /// event list, has items.
        /// </summary>
        private void SelectAccountAllCheck_Loaded(object sender, RoutedEventArgs e)
        {
            _accountBaseCheck = sender as CheckBox;
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null && ViewModel.DataItems.Count > 0 && _accountBaseCheck != null)
            {
                _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
            }
        }

        /// <summary>
        /// Sizes the event list to the control's height minus the header's current height, and
        /// stretches the empty-state and loading overlays over the whole control. For example, a
        /// control 600 tall with a 40 px header leaves 560 for the list.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double NewHeight = e.NewSize.Height;
            double NewWidth = e.NewSize.Width;
            listview.Height = NewHeight - CalendarHeadBorder.ActualHeight;
            noDataControl.Width = NewWidth;
            noDataControl.Height = NewHeight;
            LoadingControl.Width = NewWidth;
            LoadingControl.Height = NewHeight;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only additions matter here. A change that only removes rows leaves SelectedCalendar
            // untouched.
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
            {
                ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
                // When the edit form is not showing, selecting a row shows the read-only panel. An
                // open edit form stays open.
                if (ViewModel.CalendarEditVis == Visibility.Collapsed)
                {
                    ViewModel.CalendarShowVis = Visibility.Visible;
                    ViewModel.CalendarEditVis = Visibility.Collapsed;
                }
                if (ViewModel != null)
                {
                    if (e.AddedItems[0] is CalendarEventViewModel)
                    {
                        // The newly selected row becomes the view model's SelectedCalendar.
                        ViewModel.SelectedCalendar = e.AddedItems[0] as CalendarEventViewModel;
                    }
                    // The row that lost the selection has IsSelected cleared, so the flag follows
                    // the list selection.
                    if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0) && e.RemovedItems[0] is CalendarEventViewModel)
                    {
                        CalendarEventViewModel vm = e.RemovedItems[0] as CalendarEventViewModel;
                        if (vm != null)
                        {
                            vm.IsSelected = false;
                        }
                    }
                }
            }
        }

        private void AccountListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Search state is reset on every account change, before the popup check.
            ARCalendarViewModel ViewMode = this.DataContext as ARCalendarViewModel;
            if (ViewMode != null)
            {
                ViewMode.InitSearch();
            }
            // Events are loaded only when the popup is open, and the popup is closed first. A
            // change while it is closed only resets the search.
            if (this.PopupAccountList.IsOpen)
            {
                this.PopupAccountList.IsOpen = false;
                if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
                {
                    ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
                    if (vm != null)
                    {
                        if (e.AddedItems[0] is AndroidCalendarDataModel)
                        {
                            AndroidCalendarDataModel item = e.AddedItems[0] as AndroidCalendarDataModel;
                            // LoadAccCalendarEvent is given the chosen account, whose events then
                            // become the DataItems read below.
                            vm.LoadAccCalendarEvent(item);
                        }
                        if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0) && e.RemovedItems[0] is CalendarEventViewModel)
                        {
                            CalendarEventViewModel item = e.RemovedItems[0] as CalendarEventViewModel;
                            if (item != null)
                            {
                                item.IsSelected = false;
                            }
                        }
                        // If no loaded event is marked IsSelected, the first one is marked. An
                        // empty list is skipped.
                        if (vm.DataItems != null && vm.DataItems.Count > 0)
                        {
                            bool isSelectedShow = true;
                            foreach (CalendarEventViewModel canlenVM in vm.DataItems)
                            {
                                if (canlenVM.IsSelected)
                                {
                                    isSelectedShow = false;
                                    break;
                                }
                            }
                            if (isSelectedShow)
                            {
                                vm.DataItems[0].IsSelected = true;
                            }
                        }
                    }
                    // After the event list changes, both header boxes are recomputed from the new
                    // contents.
                    if (_accountBaseCheck != null && _baseCheck != null)
                    {
                        _accountBaseCheck.IsChecked = vm.IsAccountAllItemCheck();
                        _baseCheck.IsChecked = vm.IsAllItemCheck();
                    }
                }
                ProgramCaches.getInstence().SetListViewVoffset(this.listview, true);
            }
        }

        /// <summary>
        /// Click is raised after the box has toggled, so IsChecked already holds the new state.
        /// That state goes to each selected account's IsCheckedStatu and its events, then to every
        /// row in DataItems.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null && _baseCheck != null && _accountBaseCheck != null)
            {
                foreach (AndroidCalendarDataModel acalvm in ViewModel.AccountDataItem)
                {
                    if (acalvm.IsSelected)
                    {
                        acalvm.IsCheckedStatu = _baseCheck.IsChecked.Value;
                        foreach (CalendarEventViewModel calvm in acalvm.CalendarEventVM)
                        {
                            calvm.IsChecked = _baseCheck.IsChecked.Value;
                        }
                    }
                }
                for (int i = 0; i < ViewModel.DataItems.Count; i++)
                {
                    ViewModel.DataItems[i].IsChecked = _baseCheck.IsChecked.Value;
                }
                // Both headers are then read back from the view model, so they show what the items
                // hold rather than the raw click.
                _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
                _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
            }
            // Refreshes the toolbar for the new number of checked events.
            SetContextMenuTool();
        }

        /// <summary>
        /// Unlike the event header, this box applies its state to every account, selected or not,
        /// and then to every loaded event.
        /// </summary>
        private void SelectAccountAllCheck_Click(object sender, RoutedEventArgs e)
        {
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null && _baseCheck != null && _accountBaseCheck != null)
            {
                foreach (AndroidCalendarDataModel acalvm in ViewModel.AccountDataItem)
                {
                    acalvm.IsCheckedStatu = _accountBaseCheck.IsChecked.Value;
                    for (int i = 0; i < acalvm.CalendarEventVM.Count; i++)
                    {
                        acalvm.CalendarEventVM[i].IsChecked = _accountBaseCheck.IsChecked.Value;
                    }
                }
                if (ViewModel.DataItems != null && ViewModel.DataItems.Count > 0)
                {
                    foreach (CalendarEventViewModel canlendVm in ViewModel.DataItems)
                    {
                        canlendVm.IsChecked = _accountBaseCheck.IsChecked.Value;
                    }
                }

                _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
                _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
            }
            SetContextMenuTool();
        }

        /// <summary>
        /// Switches the detail area to a blank edit form. The edit panel becomes visible, and the
        /// read-only panel, the no-data view and the detail view are hidden.
        /// </summary>
        internal void AddDataEvent()
        {
            ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
            vm.CalendarEditVis = Visibility.Visible;
            vm.CalendarShowVis = Visibility.Collapsed;
            vm.IsHasData = Visibility.Collapsed;
            vm.IsHasCalendarDetail = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks or unchecks all events of one account. Nothing happens for an account with no
        /// events, apart from the toolbar refresh.
        /// </summary>
        private void CheckAccountBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            AndroidCalendarDataModel arCalDM = cb.DataContext as AndroidCalendarDataModel;
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            if (ViewModel != null && arCalDM != null && arCalDM.CalendarEventVM.Count > 0)
            {
                arCalDM.IsCheckedStatu = cb.IsChecked.Value;
                // The account is found again by IdCalendarData in a copy of AccountDataItem. The
                // first match is the one whose events change.
                AndroidCalendarDataModel tempArCalDM = ViewModel.AccountDataItem.ToList().Find((AndroidCalendarDataModel calendar) =>
                {
                    return calendar.IdCalendarData == arCalDM.IdCalendarData;
                });
                if (tempArCalDM != null)
                {
                    foreach (CalendarEventViewModel calendarModel in tempArCalDM.CalendarEventVM)
                    {
                        calendarModel.IsChecked = cb.IsChecked.Value;
                    }
                    // The same lookup runs again and gets its event list assigned from the first
                    // match. The null check above keeps this from running when nothing matched.
                    ViewModel.AccountDataItem.ToList().Find((AndroidCalendarDataModel calendar) =>
                    {
                        return calendar.IdCalendarData == arCalDM.IdCalendarData;
                    }).CalendarEventVM = tempArCalDM.CalendarEventVM;
                }
                // For the account whose events are on screen, a reload carries the new check
                // states into DataItems.
                if (arCalDM.IsSelected)
                {
                    ViewModel.LoadAccCalendarEvent(arCalDM);
                }

                _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
                _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
            }
            SetContextMenuTool();
        }
        /// <summary>
        /// Handles one event's check box. Its DataContext is the CalendarEventViewModel whose id is
        /// matched below.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARCalendarViewModel ViewModel = this.DataContext as ARCalendarViewModel;
            CheckBox cb = sender as CheckBox;
            CalendarEventViewModel calEvtVM = cb.DataContext as CalendarEventViewModel;
            if (ViewModel != null && _accountBaseCheck != null && _baseCheck != null)
            {
                // The event header is recomputed first, because its value is copied into the
                // selected account's IsCheckedStatu further down.
                if (ViewModel != null && ViewModel.DataItems.Count > 0 && ViewModel.DataItems.Count > 0 && _baseCheck != null)
                {
                    _baseCheck.IsChecked = ViewModel.IsAllItemCheck();
                }
                if (ViewModel.AccountDataItem != null && ViewModel.AccountDataItem.Count > 0)
                {
                    foreach (AndroidCalendarDataModel item in ViewModel.AccountDataItem)
                    {
                        if (item.IsSelected)
                        {
                            // In each selected account, the event with the same IdCalendarEvent
                            // gets the box's state, so the account's own list agrees with the row
                            // on screen.
                            CalendarEventViewModel calendal = item.CalendarEventVM.Find((CalendarEventViewModel tempCalendal) =>
                            {
                                return tempCalendal.IdCalendarEvent == calEvtVM.IdCalendarEvent;
                            });
                            if (calendal != null)
                            {
                                item.CalendarEventVM.Find((CalendarEventViewModel tempCalendal) =>
                                {
                                    return tempCalendal.IdCalendarEvent == calEvtVM.IdCalendarEvent;
                                }).IsChecked = cb.IsChecked.Value;
                                // The header's nullable IsChecked is copied without .Value, so a
                                // null state carries over.
                                item.IsCheckedStatu = _baseCheck.IsChecked;
                            }
                        }
                    }
                    _accountBaseCheck.IsChecked = ViewModel.IsAccountAllItemCheck();
                }
            }
            SetContextMenuTool();
        }

        /// <summary>
        /// Toggles a sort by event title. The old sort is cleared so only one sort description
        /// remains. A button whose SortDirectionVal is not "Ascending", including one never
        /// clicked, sorts ascending next.
        /// </summary>
        private void ListHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if ((listview.Items != null) && (listview.Items.Count > 0))
            {
                // SortDescription looks up this property by name on the row items.
                String binddingPropertyName = "TitleCalendarEvent";
                if (listview.Items.SortDescriptions != null)
                {
                    listview.Items.SortDescriptions.Clear();
                }
                ListSortHeaderButton button = sender as ListSortHeaderButton;
                if (button.SortDirectionVal == SortDirection.Ascending.ToString())
                {
                    button.SortDirectionVal = SortDirection.Descending.ToString();
                    listview.Items.SortDescriptions.Add(new SortDescription(binddingPropertyName, ListSortDirection.Descending));
                }
                else
                {
                    button.SortDirectionVal = SortDirection.Ascending.ToString();
                    listview.Items.SortDescriptions.Add(new SortDescription(binddingPropertyName, ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>
        /// Keeps the event list as tall as its panel.
        /// </summary>
        private void CalendarEventPanelSizehanged(object sender, SizeChangedEventArgs e)
        {
            listview.Height = e.NewSize.Height;
        }

        private void CalendarGroupPanelSizehanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Recomputes both columns from the grid width. At 1220 wide, the left column is 0.2382 ×
        /// 1220 = 290.604, which CorrectWidth turns into 290, with a maximum of 390. The center
        /// column is 341.6, which becomes 342, with a maximum of 442.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LeftColumWidth = leftColumProportion * e.NewSize.Width;
            LeftColumMinWidth = LeftColumWidth;
            // Adding 100 to an even width keeps the maximum even before CorrectWidth sees it.
            LeftColumMaxWidth = LeftColumWidth + 100;
            CenterColumWidth = centerColumProportion * e.NewSize.Width;
            CenterColumMinWidth = CenterColumWidth;
            CenterColumMaxWidth = CenterColumWidth + 100;
            SetLeftColumWidth();
        }

        /// <summary>
        /// Sizes the event stack panel to fill the detail panel.
        /// </summary>
        private void CalendarDetailPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalendarEventStackPanel.Width = e.NewSize.Width;
            CalendarEventStackPanel.Height = e.NewSize.Height;
        }

        private void EditCalendar_click(object sender, RoutedEventArgs e)
        {
            EditDataEvent();
        }

        /// <summary>
        /// Opens the edit form for SelectedCalendar. DataContext must be an ARCalendarViewModel
        /// that has a SelectedCalendar.
        /// </summary>
        public void EditDataEvent()
        {
            ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
            cevm = vm.SelectedCalendar;
            // The copy is a fresh object holding the five field values, so later edits to
            // SelectedCalendar leave it unchanged.
            cevm = new CalendarEventViewModel();
            cevm.TitleCalendarEvent = vm.SelectedCalendar.TitleCalendarEvent;
            cevm.Location = vm.SelectedCalendar.Location;
            cevm.DescriptionCalendarEvent = vm.SelectedCalendar.DescriptionCalendarEvent;
            cevm.StartTimeCalender = vm.SelectedCalendar.StartTimeCalender;
            cevm.EndTimeCalendarEvent = vm.SelectedCalendar.EndTimeCalendarEvent;
            // A string that cannot be parsed falls back to the current time. The text is read with
            // the MM/dd/yyyy HH:mm:ss pattern and culture that wrote it.
            DateTime start = DateTime.Now;
            DateTime end = DateTime.Now;
            try
            {
                start = DateTime.ParseExact(vm.SelectedCalendar.StartTimeCalender, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
            }
            catch { }
            try
            {
                end = DateTime.ParseExact(vm.SelectedCalendar.EndTimeCalendarEvent, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
            }
            catch { }
            // Splits start and end into hour and minute fields without padding. A start of 14:05
            // gives hour "14" and minute "5".
            vm.SelectedCalendar.DateTime_Time_Munite = start.Minute.ToString();
            vm.SelectedCalendar.DateTime_Time_Hour = start.Hour.ToString();
            vm.SelectedCalendar.ToDateTime_Time_Hour = end.Hour.ToString();
            vm.SelectedCalendar.ToDateTime_Time_Munite = end.Minute.ToString();
            // Fades the read-only panel out and the edit form in.
            SwitchAnimation(true);
        }

        /// <summary>
        /// The edit view gets the panel's height minus the button panel's top and bottom margins
        /// and a further 32, and the panel's width minus its own horizontal margins. A 500 px panel
        /// with 10 px margins above and below gives a height of 448.
        /// </summary>
        private void CalendarEditStackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            EditCalendarView.Height = e.NewSize.Height - editBtnPanel.Margin.Top - editBtnPanel.Margin.Bottom - 32;
            EditCalendarView.Width = e.NewSize.Width - EditCalendarView.Margin.Left - EditCalendarView.Margin.Right;
        }

        /// <summary>
        /// Any left click on the grid closes the date popups.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClosePopups();
        }

        /// <summary>
        /// Closes the start and end date popups, whichever is open.
        /// </summary>
        private void ClosePopups()
        {
            if (Calendar.IsOpen)
            {
                Calendar.IsOpen = false;
            }
            if (ToCalendar.IsOpen)
            {
                ToCalendar.IsOpen = false;
            }

        }

        /// <summary>
        /// Saves the edit form. An empty title shows an alert and stops, and otherwise the view
        /// model's CheckCalendarDate must pass.
        /// </summary>
        private void SaveCalendar_click(object sender, RoutedEventArgs e)
        {
            ARCalendarViewModel CalendarViewModel = this.DataContext as ARCalendarViewModel;
            if (CalendarViewModel != null && CalendarViewModel.SelectedCalendar != null)
            {
                if (string.IsNullOrEmpty(CalendarViewModel.SelectedCalendar.TitleCalendarEvent))
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Calendar_id_8"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
                if (CalendarViewModel != null && CalendarViewModel.CheckCalendarDate())
                {
                    // An AddOrEdit of 1 marks a new event, which is inserted. Any other value
                    // updates the existing one.
                    if (CalendarViewModel.SelectedCalendar.AddOrEdit == 1)
                    {
                        CalendarViewModel.InsertData();
                    }
                    else
                    {
                        CalendarViewModel.ModifyData();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels editing. It does nothing unless the event list has a selected row.
        /// </summary>
        private void QuitModify_click(object sender, RoutedEventArgs e)
        {
            if (listview.SelectedItem != null)
            {
                ARCalendarViewModel CalendarViewModel = this.DataContext as ARCalendarViewModel;
                if (listview.SelectedItem is CalendarEventViewModel)
                {
                    // Without a copy, the list's selected row becomes SelectedCalendar again. With
                    // one, its five fields are written back into SelectedCalendar and the copy is
                    // cleared.
                    if (cevm == null)
                    {
                        CalendarViewModel.SelectedCalendar = listview.SelectedItem as CalendarEventViewModel;
                    }
                    else
                    {
                        CalendarViewModel.SelectedCalendar.TitleCalendarEvent = cevm.TitleCalendarEvent;
                        CalendarViewModel.SelectedCalendar.Location = cevm.Location;
                        CalendarViewModel.SelectedCalendar.DescriptionCalendarEvent = cevm.DescriptionCalendarEvent;
                        CalendarViewModel.SelectedCalendar.StartTimeCalender = cevm.StartTimeCalender;
                        CalendarViewModel.SelectedCalendar.EndTimeCalendarEvent = cevm.EndTimeCalendarEvent;
                        cevm = null;
                    }
                    // Fades back to the read-only panel in both cases.
                    SwitchAnimation(false);
                }
            }
        }

        private void SavePathCheckbox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the start date popup with the date in DateTimeCheckBox preselected. ClosePopups
        /// runs first, so the end date popup is not left open beside it.
        /// </summary>
        private void DateTimeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ClosePopups();
            if (!Calendar.IsOpen)
            {
                DateTime currentsTime = DateTime.Now;
                try
                {
                    // Content that does not match the pattern leaves the current time selected.
                    currentsTime = DateTime.ParseExact(DateTimeCheckBox.Content.ToString(), "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
                }
                catch { }
                ChooseDataPanel.SelectedDate = currentsTime;
                Calendar.IsOpen = true;
            }

        }

        /// <summary>
        /// Writes the chosen start date into SelectedCalendar. Closing the popups first makes the
        /// popup shut as soon as a date is picked.
        /// </summary>
        private void ChooseDataPanel_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            ClosePopups();
            if (this.DataContext is ARCalendarViewModel)
            {
                ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
                if (vm != null)
                {
                    // A cleared selection leaves the stored start time unchanged.
                    if (!ChooseDataPanel.SelectedDate.HasValue)
                    {
                        return;
                    }
                    // The value goes through its current-culture string and back before
                    // formatting. In the pattern, "/" stands for the culture's date separator,
                    // which matches the ParseExact calls above.
                    DateTime selectedDate = DateTime.Parse(ChooseDataPanel.SelectedDate.ToString());
                    vm.SelectedCalendar.StartTimeCalender = selectedDate.ToString("MM/dd/yyyy HH:mm:ss");
                }
            }
        }

        /// <summary>
        /// Moving into a time box closes any open date popup.
        /// </summary>
        private void TimeTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            ClosePopups();
        }

        private void HourTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            string boxText = HourTextbox.Text;
            // Takes the last character of the key name, so D7 and NumPad7 both give "7". Keys such
            // as A or Back give a non-digit, and typedDigit stays -1.
            string key = e.Key.ToString().Last().ToString();
            int boxValue = -1;
            int typedDigit = -1;
            if (!String.IsNullOrEmpty(boxText))
            {
                try
                {
                    // boxValue is the number already shown, so "02" reads as 2.
                    boxValue = Convert.ToInt32(boxText);
                }
                catch (Exception)
                {
                    boxValue = -1;
                }
            }
            try
            {
                typedDigit = Convert.ToInt32(key);
            }
            catch (Exception)
            {
                typedDigit = -1;
            }

            // Every key, digit or not, is marked handled before the switch. The box text changes
            // only through the assignments below.
            e.Handled = true;
            // Hours are typed as two digits. A first digit of 1 or 2 shows "01" or "02" and opens
            // a 3 second window in which one more digit completes the hour. 0 and 3 to 9 cannot
            // start 10 to 23, so they are written at once as "00" or "03" to "09". Inside the
            // window, 1 then 9 gives "19", 2 then 3 gives "23", 2 then 0 gives "20" and 2 then 5
            // gives "00". Once two digits are in, boxValue is 10 or more and further keys change
            // nothing until the window closes.
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    // Inside the window a 0 completes the hour, so "01" gives "10" and "02" gives
                    // "20".
                    if (_isTimerOfHourStart)
                    {
                        if (boxValue == 3)
                        {
                            HourTextbox.Text = "00";
                        }
                        if (boxValue < 3 && typedDigit < 4)
                        {
                            HourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                        else if (boxValue < 2)
                        {
                            HourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    else
                    {
                        HourTextbox.Text = "00";
                    }
                    break;
                case Key.D1:
                case Key.D2:
                case Key.NumPad1:
                case Key.NumPad2:
                    // Outside a window, a 1 or 2 opens one. A new timer starts, the digit is shown
                    // as "01" or "02", and the text takes the RoutineFontColor resource until the
                    // tick restores ExplainFontColor.
                    if (!_isTimerOfHourStart)
                    {
                        _timerOfHour = new DispatcherTimer();
                        _isTimerOfHourStart = true;
                        _timerOfHour.Interval = TimeSpan.FromSeconds(3);
                        _timerOfHour.Tick += _timerOfHour_Tick;
                        _timerOfHour.Start();
                        HourTextbox.Text = typedDigit.ToString("00");
                        BrushConverter brushCon = new BrushConverter();
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                HourTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("RoutineFontColor"));
                            }));
                        }
                    }
                    else
                    {
                        // Inside the window the digit is appended to a one-digit value, so "01"
                        // then 2 gives "12" and "02" then 1 gives "21".
                        if (boxValue <= 3)
                        {
                            HourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    break;
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    if (_isTimerOfHourStart)
                    {
                        if (boxValue < 2)
                        {
                            HourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                        else if (boxValue < 3)
                        {
                            // Hours 24 to 29 do not exist, so these keys reset the box rather than
                            // append.
                            if (typedDigit >= 4)
                            {
                                HourTextbox.Text = "00";
                            }
                            else
                            {
                                HourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                            }
                        }
                    }
                    else
                    {
                        HourTextbox.Text = typedDigit.ToString("00");
                    }
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes the start hour window. It clears the flag, restores the ExplainFontColor colour,
        /// and detaches and stops the timer, so each timer ticks once and the next 1 or 2 creates a
        /// new one.
        /// </summary>
        private void _timerOfHour_Tick(object sender, EventArgs e)
        {
            _isTimerOfHourStart = false;
            BrushConverter brushCon = new BrushConverter();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HourTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("ExplainFontColor"));
                }));
            }
            if (_timerOfHour != null)
            {
                _timerOfHour.Tick -= _timerOfHour_Tick;
                _timerOfHour.Stop();
                _timerOfHour = null;
            }
        }

        /// <summary>
        /// Keeps the box at two characters. Empty text becomes "00", spaces are removed, and a
        /// single digit gets a leading zero with the caret moved to the end.
        /// </summary>
        private void HourTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(HourTextbox.Text))
            {
                if (HourTextbox.Text.Replace(" ", "") == "00")
                {
                    HourTextbox.Text = "00";
                }
                else
                {
                    HourTextbox.Text = ConvertNumberToString(HourTextbox.Text.Replace(" ", ""));
                    HourTextbox.SelectionStart = HourTextbox.Text.Length;
                }
            }
            else
            {
                HourTextbox.Text = "00";
            }
        }

        /// <summary>
        /// Trims the text, pads a single character with "0" and strips inner spaces. "7" gives
        /// "07", "12" stays "12", and null or empty gives "".
        /// </summary>
        private string ConvertNumberToString(string CheckText)
        {
            if (string.IsNullOrEmpty(CheckText))
            {
                return "";
            }
            CheckText = CheckText.Trim();
            if (CheckText.Length == 1)
            {
                return "0" + CheckText;
            }
            return CheckText.Replace(" ", "");
        }

        /// <summary>
        /// Works like the hour box, except that the text mapped straight to "00" is a lone "0".
        /// </summary>
        private void MinuteTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(MinuteTextbox.Text))
            {
                if (MinuteTextbox.Text.Replace(" ", "") == "0")
                {
                    MinuteTextbox.Text = "00";
                }
                else
                {
                    MinuteTextbox.Text = ConvertNumberToString(MinuteTextbox.Text.Replace(" ", ""));
                    MinuteTextbox.SelectionStart = MinuteTextbox.Text.Length;
                }
            }
            else
            {
                MinuteTextbox.Text = "00";
            }
        }

        private void MinuteTextbox_KeyDown(object sender, KeyEventArgs e)
        {

            string boxText = MinuteTextbox.Text;
            string key = e.Key.ToString().Last().ToString();
            int boxValue = -1;
            int typedDigit = -1;
            if (!String.IsNullOrEmpty(boxText))
            {
                try
                {
                    boxValue = Convert.ToInt32(boxText);
                }
                catch (Exception)
                {
                    boxValue = -1;
                }
            }
            try
            {
                typedDigit = Convert.ToInt32(key);
            }
            catch (Exception)
            {
                typedDigit = -1;
            }

            e.Handled = true;
            // Minutes are typed as two digits. A first digit of 1 to 5 shows "01" to "05" and
            // opens the window. 0 gives "00", and 6 to 9 give "06" to "09" with no window, since
            // none of them can be a tens digit. Inside the window the second digit is appended, so
            // 4 then 7 gives "47" and 5 then 0 gives "50". After two digits boxValue is 10 or more and
            // every branch leaves the text alone, which keeps minutes within 00 to 59.
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    // Inside the window a 0 is appended, so "04" gives "40".
                    if (_isTimerOfMuniteStart)
                    {
                        if (boxValue == 6)
                        {
                            MinuteTextbox.Text = "00";
                        }
                        if (boxValue < 6)
                        {
                            MinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }

                    }
                    else
                    {
                        MinuteTextbox.Text = "00";
                    }
                    break;

                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                    // Digits 1 to 5 can be the tens of a minute, so they open a window with the
                    // same timer and colour change as the hour box.
                    if (!_isTimerOfMuniteStart)
                    {
                        _timerOfMunite = new DispatcherTimer();
                        _isTimerOfMuniteStart = true;
                        _timerOfMunite.Interval = TimeSpan.FromSeconds(3);

                        _timerOfMunite.Tick += _timerOfMunite_Tick;
                        _timerOfMunite.Start();
                        MinuteTextbox.Text = typedDigit.ToString("00");
                        BrushConverter brushCon = new BrushConverter();
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MinuteTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("RoutineFontColor"));
                            }));
                        }
                    }
                    else
                    {
                        // The check on 9 passes only while one digit is shown, so "03" then 2
                        // gives "32" and a third digit changes nothing.
                        if (boxValue <= 9)
                        {
                            MinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    break;
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    // After a tens digit of 1 to 5, the digits 6 to 9 are appended, so "05" then 9
                    // gives "59".
                    if (_isTimerOfMuniteStart)
                    {
                        if (boxValue <= 5)
                        {
                            MinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    else
                    {
                        MinuteTextbox.Text = typedDigit.ToString("00");
                    }
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes the start minute window in the same way as the hour tick: flag cleared, colour
        /// restored, timer detached and dropped.
        /// </summary>
        private void _timerOfMunite_Tick(object sender, EventArgs e)
        {
            _isTimerOfMuniteStart = false;
            BrushConverter brushCon = new BrushConverter();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MinuteTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("ExplainFontColor"));
                }));
            }
            if (_timerOfMunite != null)
            {
                _timerOfMunite.Tick -= _timerOfMunite_Tick;
                _timerOfMunite.Stop();
                _timerOfMunite = null;
            }
        }

        private void DayTypeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ClosePopups();
        }

        /// <summary>
        /// Copies the chosen day type into SelectedCalendar.SelectDayType. The date popups close
        /// whether or not the item was a day type.
        /// </summary>
        private void DayTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0) && (e.AddedItems[0] is CalendarEventViewModel.SelectDyaType))
            {
                CalendarEventViewModel.SelectDyaType select = e.AddedItems[0] as CalendarEventViewModel.SelectDyaType;
                ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
                if (vm != null)
                {
                    vm.SelectedCalendar.SelectDayType = select.DayType;
                }
            }
            ClosePopups();
        }

        /// <summary>
        /// Marks the query handled without setting CanExecute, which stays at its default of false,
        /// so the bound command reports that it cannot run.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// End date counterpart of DateTimeCheckBox_Click. It reads DateTimeToCheckBox and opens
        /// ToCalendar.
        /// </summary>
        private void DateTimeToCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ClosePopups();
            if (!ToCalendar.IsOpen)
            {
                DateTime currentsTime = DateTime.Now;
                try
                {
                    currentsTime = DateTime.ParseExact(DateTimeToCheckBox.Content.ToString(), "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
                }
                catch { }
                ToChooseDataPanel.SelectedDate = currentsTime;
                ToCalendar.IsOpen = true;
            }
        }

        /// <summary>
        /// End date counterpart of ChooseDataPanel_SelectedDatesChanged. It writes
        /// EndTimeCalendarEvent in the same pattern.
        /// </summary>
        private void ToChooseDataPanel_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            ClosePopups();
            if (this.DataContext is ARCalendarViewModel)
            {
                ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
                if (vm != null)
                {
                    if (!ToChooseDataPanel.SelectedDate.HasValue)
                    {
                        return;
                    }
                    DateTime selectedDate = DateTime.Parse(ToChooseDataPanel.SelectedDate.ToString());
                    vm.SelectedCalendar.EndTimeCalendarEvent = selectedDate.ToString("MM/dd/yyyy HH:mm:ss");
                }
            }
        }

        /// <summary>
        /// End hour box, with the same two-digit rules as the start hour box. It has its own flag
        /// and timer, so a window open in one box does not affect the other.
        /// </summary>
        private void ToHourTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            string boxText = ToHourTextbox.Text;
            string key = e.Key.ToString().Last().ToString();
            int boxValue = -1;
            int typedDigit = -1;
            if (!String.IsNullOrEmpty(boxText))
            {
                try
                {
                    boxValue = Convert.ToInt32(boxText);
                }
                catch (Exception)
                {
                    boxValue = -1;
                }
            }
            try
            {
                typedDigit = Convert.ToInt32(key);
            }
            catch (Exception)
            {
                typedDigit = -1;
            }

            // As in the start hour box, every key is handled before the switch.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    if (_isTimerOfToHourStart)
                    {
                        if (boxValue == 3)
                        {
                            ToHourTextbox.Text = "00";
                        }
                        // Inside the window a 0 completes "01" or "02" as "10" or "20".
                        if (boxValue < 3 && typedDigit < 4)
                        {
                            ToHourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                        else if (boxValue < 2)
                        {
                            ToHourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    else
                    {
                        ToHourTextbox.Text = "00";
                    }
                    break;
                case Key.D1:
                case Key.D2:
                case Key.NumPad1:
                case Key.NumPad2:
                    // A 1 or 2 outside a window starts _timerOfToHour and shows "01" or "02".
                    if (!_isTimerOfToHourStart)
                    {
                        _timerOfToHour = new DispatcherTimer();
                        _isTimerOfToHourStart = true;
                        _timerOfToHour.Interval = TimeSpan.FromSeconds(3);
                        _timerOfToHour.Tick += _timerOfToHour_Tick;
                        _timerOfToHour.Start();
                        ToHourTextbox.Text = typedDigit.ToString("00");
                        BrushConverter brushCon = new BrushConverter();
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ToHourTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("RoutineFontColor"));
                            }));
                        }
                    }
                    else
                    {
                        // A second digit is appended while one digit is shown, for example "02"
                        // then 1 gives "21".
                        if (boxValue <= 3)
                        {
                            ToHourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    break;
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    if (_isTimerOfToHourStart)
                    {
                        if (boxValue < 2)
                        {
                            ToHourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                        else if (boxValue < 3)
                        {
                            // Hours from 24 to 29 reset the end hour to "00".
                            if (typedDigit >= 4)
                            {
                                ToHourTextbox.Text = "00";
                            }
                            else
                            {
                                ToHourTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                            }
                        }
                    }
                    else
                    {
                        ToHourTextbox.Text = typedDigit.ToString("00");
                    }
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes the end hour window and restores its colour. The timer is dropped so the next
        /// window gets a new one.
        /// </summary>
        private void _timerOfToHour_Tick(object sender, EventArgs e)
        {
            _isTimerOfToHourStart = false;
            BrushConverter brushCon = new BrushConverter();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ToHourTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("ExplainFontColor"));
                }));
            }
            if (_timerOfToHour != null)
            {
                _timerOfToHour.Tick -= _timerOfToHour_Tick;
                _timerOfToHour.Stop();
                _timerOfToHour = null;
            }
        }

        /// <summary>
        /// Pads the end hour to two characters, with empty text becoming "00".
        /// </summary>
        private void ToHourTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ToHourTextbox.Text))
            {
                if (ToHourTextbox.Text.Replace(" ", "") == "00")
                {
                    ToHourTextbox.Text = "00";
                }
                else
                {
                    ToHourTextbox.Text = ConvertNumberToString(ToHourTextbox.Text.Replace(" ", ""));
                    ToHourTextbox.SelectionStart = ToHourTextbox.Text.Length;
                }
            }
            else
            {
                ToHourTextbox.Text = "00";
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// End minute box, with the same rules as the start minute box but driven by
        /// _timerOfToMunite.
        /// </summary>
        private void ToMinuteTextbox_KeyDown(object sender, KeyEventArgs e)
        {

            string boxText = ToMinuteTextbox.Text;
            string key = e.Key.ToString().Last().ToString();
            int boxValue = -1;
            int typedDigit = -1;
            if (!String.IsNullOrEmpty(boxText))
            {
                try
                {
                    boxValue = Convert.ToInt32(boxText);
                }
                catch (Exception)
                {
                    boxValue = -1;
                }
            }
            try
            {
                typedDigit = Convert.ToInt32(key);
            }
            catch (Exception)
            {
                typedDigit = -1;
            }

            e.Handled = true;
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    if (_isTimerOfToMuniteStart)
                    {
                        if (boxValue == 6)
                        {
                            ToMinuteTextbox.Text = "00";
                        }
                        // Inside the window a 0 is appended, so "05" gives "50".
                        if (boxValue < 6)
                        {
                            ToMinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }

                    }
                    else
                    {
                        ToMinuteTextbox.Text = "00";
                    }
                    break;

                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                    // A first digit of 1 to 5 opens the end minute window.
                    if (!_isTimerOfToMuniteStart)
                    {
                        _timerOfToMunite = new DispatcherTimer();
                        _isTimerOfToMuniteStart = true;
                        _timerOfToMunite.Interval = TimeSpan.FromSeconds(3);

                        _timerOfToMunite.Tick += _timerOfToMunite_Tick;
                        _timerOfToMunite.Start();
                        ToMinuteTextbox.Text = typedDigit.ToString("00");
                        BrushConverter brushCon = new BrushConverter();
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ToMinuteTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("RoutineFontColor"));
                            }));
                        }
                    }
                    else
                    {
                        // While one digit is shown, the next one is appended, for example "02"
                        // then 4 gives "24".
                        if (boxValue <= 9)
                        {
                            ToMinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    break;
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    if (_isTimerOfToMuniteStart)
                    {
                        // After a tens digit of 1 to 5, the digits 6 to 9 complete the minute, for
                        // example "03" then 8 gives "38".
                        if (boxValue <= 5)
                        {
                            ToMinuteTextbox.Text = boxValue.ToString() + typedDigit.ToString();
                        }
                    }
                    else
                    {
                        ToMinuteTextbox.Text = typedDigit.ToString("00");
                    }
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes the end minute window and restores its colour.
        /// </summary>
        private void _timerOfToMunite_Tick(object sender, EventArgs e)
        {
            _isTimerOfToMuniteStart = false;
            BrushConverter brushCon = new BrushConverter();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ToMinuteTextbox.Foreground = (Brush)brushCon.ConvertFromString(LanguageResManager.GetResourceValue("ExplainFontColor"));
                }));
            }
            if (_timerOfToMunite != null)
            {
                _timerOfToMunite.Tick -= _timerOfToMunite_Tick;
                _timerOfToMunite.Stop();
                _timerOfToMunite = null;
            }
        }

        /// <summary>
        /// Pads the end minute to two characters. Like the hour boxes, it maps "00" straight
        /// through.
        /// </summary>
        private void ToMinuteTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ToMinuteTextbox.Text))
            {
                if (ToMinuteTextbox.Text.Replace(" ", "") == "00")
                {
                    ToMinuteTextbox.Text = "00";
                }
                else
                {
                    ToMinuteTextbox.Text = ConvertNumberToString(ToMinuteTextbox.Text.Replace(" ", ""));
                    ToMinuteTextbox.SelectionStart = ToMinuteTextbox.Text.Length;
                }
            }
            else
            {
                ToMinuteTextbox.Text = "00";
            }
        }

        private void toDayTypeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ClosePopups();
        }

        /// <summary>
        /// Copies the chosen day type into SelectedCalendar.SelectToDayType, then closes the date
        /// popups.
        /// </summary>
        private void toDayTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0) && (e.AddedItems[0] is CalendarEventViewModel.SelectDyaType))
            {
                CalendarEventViewModel.SelectDyaType select = e.AddedItems[0] as CalendarEventViewModel.SelectDyaType;
                ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
                if (vm != null)
                {
                    vm.SelectedCalendar.SelectToDayType = select.DayType;
                }
            }
            ClosePopups();
        }

        /// <summary>
        /// Builds the context menu items from the device's detail view model, passing a copy of
        /// FileMenuList. Nothing is added when that view model cannot be found.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
            ARDetailBaseControlViewModel detailControlViewModel = GetDetailControlVM(vm);
            if (detailControlViewModel != null)
            {
                ListViewContextMenuManager.GetInstance().CreateMenuItem(sender, this, detailControlViewModel.FileMenuList.ToList(), true);
            }
        }

        /// <summary>
        /// Finds the detail view model by the menu item's SerialNo. It returns null when the serial
        /// is empty or the main window view model is not set.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARCalendarViewModel ARMusicVM)
        {
            string serialNo = ARMusicVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNo))
            {
                return null;
            }
            ProgramCaches caches = ProgramCaches.getInstence();
            if (caches.MainWindowVM != null)
            {
                return caches.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }
            return null;
        }

        /// <summary>
        /// Switches the toolbar between the Default set, when no event in DataItems is checked, and
        /// the Files set, when one or more are. Every check handler calls it after changing check
        /// states.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARCalendarViewModel vm = this.DataContext as ARCalendarViewModel;
            ARDetailBaseControlViewModel detailControlViewModel = GetDetailControlVM(vm);
            if (detailControlViewModel != null)
            {
                List<CalendarEventViewModel> checkedData = vm.DataItems.ToList().FindAll(p => p.IsChecked == true);
                if (checkedData == null || checkedData.Count == 0)
                {
                    detailControlViewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (checkedData.Count > 1 || checkedData.Count == 1)
                {
                    detailControlViewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }
            }
        }

        /// <summary>
        /// Opens the account popup over SelectBoxPanel at 220 px wide. Its position comes from
        /// SetPopupPlace.
        /// </summary>
        private void AccountSelCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.PopupAccountList.PlacementTarget = SelectBoxPanel;
            this.PopupAccountList.Width = 220;
            this.PopupAccountList.IsOpen = true;
        }

        /// <summary>
        /// Centres the popup on the target and raises it so that only its bottom 18 px overlap the
        /// target's top. A 300 px target with a 220 × 200 popup gives an offset of (40, -182).
        /// </summary>
        private CustomPopupPlacement[] SetPopupPlace(Size popupSize, Size targetSize, Point offset)
        {
            double mid = (targetSize.Width - popupSize.Width) / 2;
            double H = popupSize.Height - 18;
            CustomPopupPlacement myPopupPlacement = new CustomPopupPlacement(new Point(mid, -H), PopupPrimaryAxis.None);
            return new CustomPopupPlacement[] { myPopupPlacement };
        }

        /// <summary>
        /// Loaded can fire again when the list is shown again, so isFirstLoad keeps the handler
        /// from being attached twice.
        /// </summary>
        private void listview_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                if (sender is ListView listview)
                {
                    ((INotifyCollectionChanged)listview.Items).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        /// <summary>
        /// Any change to the list's items scrolls the list back to the top. Nothing happens when no
        /// ScrollViewer is found in its visual tree.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScrollViewer scroll = UITools.FindVisualChild<ScrollViewer>(listview);
            scroll?.ScrollToHome();
        }

        /// <summary>
        /// True only while SwitchAnimation's completion handler swaps the panels.
        /// Panel_IsVisibleChanged leaves opacity alone while it is set.
        /// </summary>
        bool isAnimation = false;
        /// <summary>
        /// Cross-fades the two detail panels. The outgoing panel fades to 0 over 150 ms and is then
        /// set Hidden, which keeps its layout space. The incoming panel is then made visible and
        /// fades to 1 over 300 ms.
        /// </summary>
        void SwitchAnimation(bool isShowEdit)
        {
            Panel hiddenPanel = isShowEdit ? CalendarShowStackPanel : CalendarEditStackPanel;
            Panel displayPanel = isShowEdit ? CalendarEditStackPanel : CalendarShowStackPanel;
            QuadraticEase ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            QuadraticEase displayEase = new QuadraticEase() { EasingMode = EasingMode.EaseIn };
            DoubleAnimation da = new DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
            da.EasingFunction = ease;
            // The swap waits for the fade-out to finish, so the outgoing panel stays visible until
            // it is fully transparent.
            da.Completed += (object sender, EventArgs e) =>
            {
                isAnimation = true;
                hiddenPanel.Visibility = Visibility.Hidden;
                displayPanel.Visibility = Visibility.Visible;
                DoubleAnimation paintDa = new DoubleAnimation(1, TimeSpan.FromMilliseconds(300));
                paintDa.EasingFunction = displayEase;
                displayPanel.BeginAnimation(OpacityProperty, paintDa);
                isAnimation = false;
            };
            // The fade starts from the panel's current opacity. After it ends, the animation holds
            // 0 until another animation replaces it or it is removed.
            hiddenPanel.BeginAnimation(OpacityProperty, da);
        }

        /// <summary>
        /// Restores full opacity on a panel that becomes visible while still at 0, such as one left
        /// faded out by an earlier switch. The animation is removed with null first, because a
        /// finished animation keeps holding its end value and setting Opacity alone would not show
        /// the panel.
        /// </summary>
        private void Panel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Panel panel)
            {
                if (e.NewValue is bool visibility)
                {
                    if (visibility && panel.Opacity == 0 && !isAnimation)
                    {
                        panel.BeginAnimation(OpacityProperty, null);
                        panel.Opacity = 1;
                    }
                }
            }
        }
    }

}
