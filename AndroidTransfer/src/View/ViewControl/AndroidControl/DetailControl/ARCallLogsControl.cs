/*
 * Code-behind for a two-pane WPF call-log view. The left list (CallList) shows one entry per
 * contact group, and the right list (CallLogDetail) shows the calls of the selected group, both
 * taken from the ARCallLogsViewModel in DataContext. Check state is kept at three levels: each
 * call's IsChecked, each group's three-state IsSelectCachedName and the header SelectAllCheck.
 * Click handlers push changes down or roll them up, then call SetContextMenuTool so the device's
 * detail view model shows the matching toolbar. Size handlers split widths by fixed proportions,
 * header buttons toggle single-key sorts, and the detail list's scroll offset is stored per group
 * in VOffset and restored when the detail items change.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARCallLogsControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARCallLogsControl : UserControl
    {

        #region 列表状态
        /// <summary>
        /// Share of the control's width given to the left column by Grid_SizeChanged; for example,
        /// 0.282 × 1100 gives 310.2, which CorrectWidth turns into 310.
        /// </summary>
        private double leftColumProportion = 0.282;
        /// <summary>
        /// Starting width, used only until the first Grid_SizeChanged replaces it.
        /// </summary>
        private double _leftColumWidth = 310;
        /// <summary>
        /// 是否是第一次 加载
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// 判断 列表索引 是否执行操作
        /// </summary>
        private bool isChange = true;

        /// <summary>
        /// The detail list's inner ScrollViewer, found once in CallLogDetail_Loaded and then read
        /// and scrolled by the scroll-memory handlers.
        /// </summary>
        private ScrollViewer callLogViewer = null;
        #endregion

        #region 联系记录左右列表宽度
        private double _leftColumMinWidth = 300;
        /// <summary>
        /// Each of the three width setters passes the value through CorrectWidth, so the stored
        /// value is always a whole, even number. Setting it does not touch the grid;
        /// SetLeftColumWidth must run afterwards.
        /// </summary>
        public double LeftColumWidth 
        {
            get { return _leftColumWidth; }
            set
            {
                CorrectWidth(ref value);
                _leftColumWidth = value;

            }
        }
        public double LeftColumMinWidth
        {
            get { return _leftColumMinWidth; }
            set
            {
                CorrectWidth(ref value);
                _leftColumMinWidth = value;

            }
        }
        private double _leftColumMaxWidth = 400;
        public double LeftColumMaxWidth
        {
            get { return _leftColumMaxWidth; }
            set
            {
                CorrectWidth(ref value);
                _leftColumMaxWidth = value;
            }
        }
        /// <summary>
        /// Sets the limits before Width so the new width is applied within the latest bounds.
        /// </summary>
        private void SetLeftColumWidth()
        {
            LeftColum.MinWidth = LeftColumMinWidth;
            LeftColum.MaxWidth = LeftColumMaxWidth;
            LeftColum.Width = new GridLength(LeftColumWidth);
        }
        #endregion
        #region 联系记录右侧详细列表宽度
        /// <summary>
        /// The four proportions sum to 1.0 and split the detail list width left after column_1; see
        /// SetColumsWidth.
        /// </summary>
        private double checkColumnProportion = 0.3125;
        private double numberColumnProportion = 0.3125;
        private double timeColumnProportion = 0.1875;
        private double durationColumnProportion = 0.1875;
        #endregion
        /// <summary>
        /// Rounds, then drops an odd result to the even number below. For example, 311.6 rounds to
        /// 312 and stays; 311.2 rounds to 311 and becomes 310. Math.Round rounds halves to even by
        /// default, so 310.5 gives 310.
        /// </summary>
        private void CorrectWidth(ref double width)
        {
            width = Math.Round(width);
            if (width % 2 != 0)
                width -= 1;
        }
        public ARCallLogsControl()
        {
            InitializeComponent();
            // Loaded adds the theme handler and Unloaded removes it, so a hidden control is not
            // refreshed on theme switches.
            this.Unloaded += (s, args) => RadioNotification.getInstence().SwitchThemeEvent -= ARCallLogsControl_SwitchThemeEvent;
        }

        /// <summary>
        /// Runs each time the control is shown, so it rebuilds state that may have changed while it
        /// was hidden.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            int selectCount = 0;
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            if (ARContactVM != null)
            {
                // Gives the view model a back-reference to this control.
                ARContactVM.viewControl = this;
                if (ARContactVM.DataItems.Count > 0)
                {
                    // Only groups whose flag is true are counted, so partly selected (null) groups
                    // count as unselected here. With 4 groups and 2 true the header becomes
                    // indeterminate (null), with 4 true it becomes checked.
                    ARContactVM.DataItems.ToList().ForEach(p =>
                    {
                        if (p.IsSelectCachedName == true)
                            selectCount++;
                    });
                    if (selectCount == 0)
                        this.SelectAllCheck.IsChecked = false;
                    else if (ARContactVM.DataItems.Count == selectCount)
                        this.SelectAllCheck.IsChecked = true;
                    else
                        this.SelectAllCheck.IsChecked = null;
                }
                // Setting Collapsed before Visible means the value always changes on the way to
                // Visible, even if it was already Visible.
                if (ARContactVM.IsRefreshData)
                {
                    ARContactVM.IsDataLoading = Visibility.Collapsed;
                    ARContactVM.IsDataLoading = Visibility.Visible;
                }
            }
            HomeMainViewModel mv = ProgramCaches.getInstence().MainWindowVM;
            if (mv != null)
            {
                mv.SetSearchControlVisibility(true);
            }

            // Removing before adding keeps exactly one subscription, however often Loaded fires.
            RadioNotification.getInstence().SwitchThemeEvent -= ARCallLogsControl_SwitchThemeEvent;
            RadioNotification.getInstence().SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(ARCallLogsControl_SwitchThemeEvent);
        }

        /// <summary>
        /// The first call returns at once because its event args are null. The working step is
        /// Items.Refresh, which regenerates the detail rows so they pick up the new theme.
        /// </summary>
        private void ARCallLogsControl_SwitchThemeEvent()
        {
            this.CallLogDetail_SelectionChanged(null, null);
            this.CallLogDetail.Items.Refresh();
        }
        /// <summary>
        /// Sizes the empty-state and loading overlays to cover the whole control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            toHeight = e.NewSize.Height;
            double toWidth = e.NewSize.Width;
            this.noDataControl.Width = toWidth;
            this.noDataControl.Height = toHeight;
            this.LoadingControl.Width = toWidth;
            this.LoadingControl.Height = toHeight;
        }

        /// <summary>
        /// Pushes the header check state down to every group and every call in it, then updates the
        /// toolbar. With no groups the header is reset to unchecked, so it cannot stay checked over
        /// an empty list.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;

            if (ARContactVM != null && checkbox != null)
            {
                for (int i = 0; i < ARContactVM.DataItems.Count; i++)
                {
                    ARContactVM.DataItems[i].IsSelectCachedName = checkbox.IsChecked.Value;
                    for (int j = 0; j < ARContactVM.DataItems[i].CallmodelList.Count; j++)
                    {
                        ARContactVM.DataItems[i].CallmodelList[j].IsChecked = checkbox.IsChecked.Value;
                    }
                }
                if (ARContactVM.DataItems.Count <= 0)
                {
                    checkbox.IsChecked = false;
                }
            }
            this.SetContextMenuTool();
        }

        /// <summary>
        /// A group checkbox copies its state to all calls of that group; the header state is then
        /// recomputed from all groups.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            if (ARContactVM != null)
            {
                if (ARContactVM.DataItems == null)
                    return;

                var items = (sender as CheckBox).DataContext as AndroidCallLogDataModel;
                if (items != null)
                {
                    items.CallmodelList.ToList().ForEach(p =>
                    {
                        p.IsChecked = Convert.ToBoolean((sender as CheckBox).IsChecked);
                    });
                }
                this.SetSelectAllCheck(ARContactVM);
            }
            this.SetContextMenuTool();
        }

        /// <summary>
        /// Rolls group flags up to the header: all true gives true, none true and no null gives
        /// false, anything else gives null. For example, with 3 groups, 1 true gives null, and 0
        /// true with one null also gives null. An empty list passes the first test (0 &gt;= 0), so
        /// the final check resets it to false.
        /// </summary>
        public void SetSelectAllCheck(ARCallLogsViewModel contactVM)
        {
            if (contactVM != null)
            {
                bool? IsCheckedCachedname = null;

                int countCachedname = contactVM.DataItems.Count;
                int selCountCachedname = contactVM.DataItems != null ? contactVM.DataItems.Count(a => a.IsSelectCachedName == true) : 0;
                if (selCountCachedname >= countCachedname)
                    IsCheckedCachedname = true;
                else
                    if (selCountCachedname > 0 || contactVM.DataItems.Count(a => a.IsSelectCachedName == null) > 0)
                    IsCheckedCachedname = null;
                else
                    IsCheckedCachedname = false;
                SelectAllCheck.IsChecked = IsCheckedCachedname;

                if (contactVM.DataItems.Count <= 0)
                {
                    SelectAllCheck.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Rolls the checked calls of the selected group up to its flag, comparing against
        /// Childcount. For example, with Childcount 5, 0 checked gives false, 5 gives true and 2
        /// gives null.
        /// </summary>
        private void CheckBox_DetailListClick(object sender, RoutedEventArgs e)
        {
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            if (ARContactVM.SelectedData != null)
            {
                int selCount = 0;
                ARContactVM.SelectedData.CallmodelList.ToList().ForEach(p =>
                {
                    if (p.IsChecked)
                    {
                        selCount++;
                    }
                });
                if (selCount == 0)
                    ARContactVM.SelectedData.IsSelectCachedName = false;
                else
                    if (ARContactVM.SelectedData.Childcount == selCount)
                    ARContactVM.SelectedData.IsSelectCachedName = true;
                else
                    ARContactVM.SelectedData.IsSelectCachedName = null;
                this.SetSelectAllCheck(ARContactVM);
            }
            this.SetContextMenuTool();
        }

        /// <summary>
        /// Selecting a group in the left list makes it SelectedData, clears IsSelected on the group
        /// left behind and shows its calls in the detail list. When nothing is added, the detail
        /// list is emptied.
        /// </summary>
        private void DataList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                if (ARContactVM != null)
                {
                    if (e.AddedItems[0] is AndroidCallLogDataModel)
                    {
                        ARContactVM.SelectedData = (e.AddedItems[0] as AndroidCallLogDataModel);
                    }
                    if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                    {
                        if (e.RemovedItems[0] is AndroidCallLogDataModel)
                        {
                            AndroidCallLogDataModel info = e.RemovedItems[0] as AndroidCallLogDataModel;
                            if (info != null)
                            {
                                info.IsSelected = false;
                            }
                        }
                    }
                    if (ARContactVM.SelectedData.CallmodelList != null && ARContactVM.SelectedData.CallmodelList.Count > 0)
                    {
                        CallLogDetail.ItemsSource = ARContactVM.SelectedData.CallmodelList;
                    }
                }
            }
            else
            {
                CallLogDetail.ItemsSource = null;
            }
            if (ARContactVM != null)
            {
                this.SetSelectAllCheck(ARContactVM);
            }
        }

        #region 点击对列表进行排序
        /// <summary>
        /// Always sorts the left list by Cachedname; the button's Tag only has to be non-empty.
        /// Each click flips the button's stored direction: Ascending becomes Descending, and any
        /// other value, including the first click, becomes Ascending. Clearing SortDescriptions
        /// first keeps a single sort key.
        /// </summary>
        private void ListTypeHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CallList.Items != null && this.CallList.Items.Count > 0)
            {
                ListSortHeaderButton button = sender as ListSortHeaderButton;
                String sortByStr = "Cachedname";
                if (string.IsNullOrEmpty(button.Tag != null ? button.Tag.ToString() : ""))
                {
                    return;
                }
                if (this.CallList.Items.SortDescriptions != null)
                    this.CallList.Items.SortDescriptions.Clear();

                ListSortHeaderButton listSortHeaderButton = sender as ListSortHeaderButton;

                if (listSortHeaderButton.SortDirectionVal == SortDirection.Ascending.ToString())
                {
                    listSortHeaderButton.SortDirectionVal = SortDirection.Descending.ToString();
                    this.CallList.Items.SortDescriptions.Add(new SortDescription(sortByStr, ListSortDirection.Descending));
                }
                else
                {
                    listSortHeaderButton.SortDirectionVal = SortDirection.Ascending.ToString();
                    this.CallList.Items.SortDescriptions.Add(new SortDescription(sortByStr, ListSortDirection.Ascending));
                }
            }
        }

        private void ListHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CallLogDetail.Items != null && this.CallLogDetail.Items.Count > 0)
            {
                ListSortHeaderButton button = sender as ListSortHeaderButton;
                String sortByStr = "";
                String sortkey = button.Tag != null ? button.Tag.ToString() : "";
                if (string.IsNullOrEmpty(sortkey))
                {
                    return;
                }
                // Maps the header tag to the row property used as the sort key; Date sorts by
                // Data_Long and Duration by DurationTxt. An unknown tag leaves sortByStr empty and
                // the method returns before clearing the current sort.
                switch (sortkey)
                {
                    case "Type":
                        sortByStr = "Type";
                        break;
                    case "Number":
                        sortByStr = "Number";
                        break;
                    case "Date":
                        sortByStr = "Data_Long";
                        break;
                    case "Duration":
                        sortByStr = "DurationTxt";
                        break;

                    default:
                        break;
                }
                if (string.IsNullOrEmpty(sortByStr))
                {
                    return;
                }
                if (this.CallLogDetail.Items.SortDescriptions != null)
                    this.CallLogDetail.Items.SortDescriptions.Clear();

                ListSortHeaderButton listSortHeaderButton = sender as ListSortHeaderButton;

                if (listSortHeaderButton.SortDirectionVal == SortDirection.Ascending.ToString())
                {
                    listSortHeaderButton.SortDirectionVal = SortDirection.Descending.ToString();
                    this.CallLogDetail.Items.SortDescriptions.Add(new SortDescription(sortByStr, ListSortDirection.Descending));
                }
                else
                {
                    listSortHeaderButton.SortDirectionVal = SortDirection.Ascending.ToString();
                    this.CallLogDetail.Items.SortDescriptions.Add(new SortDescription(sortByStr, ListSortDirection.Ascending));
                }
            }
        }
        #endregion



        #region 底部
        /// <summary>
        /// Keeps the left list 2 pixels taller than its panel.
        /// </summary>
        private void CallPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CallList.Height = e.NewSize.Height + 2;
        }
        #endregion
        #region 联系记录左右列表宽度
        /// <summary>
        /// Recomputes the left column on each resize. Min is set to the new width and max to 100
        /// more, so the user can drag the splitter only wider. For example, a width of 1000 gives
        /// 282 (already even), with min 282 and max 382.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LeftColumWidth = leftColumProportion * e.NewSize.Width;
            LeftColumMinWidth = LeftColumWidth;
            LeftColumMaxWidth = this.LeftColumWidth + 100;
            SetLeftColumWidth();
        }
        #endregion
        #region 联系记录右侧详细列表宽度
        /// <summary>
        /// Written by UserControl_SizeChanged with the control's latest height.
        /// </summary>
        double toHeight;
        /// <summary>
        /// The detail list follows the panel's width, and its columns are resized to match.
        /// </summary>
        private void CallLogsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CallLogDetail.Width = e.NewSize.Width;

            SetColumsWidth(e.NewSize.Width);
        }

        /// <summary>
        /// For example, a width of 800 with column_1 at 40 leaves 760, giving 237.5, 237.5, 142.5
        /// and 132.5. The duration column gives up 10 pixels.
        /// </summary>
        private void SetColumsWidth(double newWidth)
        {
            //减去列1的宽度
            newWidth -= column_1.ActualWidth;
            checkColumn.Width = newWidth * checkColumnProportion;
            numberColumn.Width = newWidth * numberColumnProportion;
            timeColumn.Width = newWidth * timeColumnProportion;
            durationColumn.Width = newWidth * durationColumnProportion - 10;
        }
        #endregion



        /// <summary>
        /// Swaps each row's selected and normal image visibility as rows enter or leave the
        /// selection. A call with null args, as from the theme handler, does nothing.
        /// </summary>
        private void CallLogDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            AndroidCallLogDataModel DataModel;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    DataModel = item as AndroidCallLogDataModel;
                    if (DataModel != null)
                    {
                        DataModel.SelectedImageVisibility = Visibility.Visible;
                        DataModel.NormalImageVisibility = Visibility.Collapsed;
                    }
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    DataModel = item as AndroidCallLogDataModel;
                    if (DataModel != null)
                    {
                        DataModel.SelectedImageVisibility = Visibility.Collapsed;
                        DataModel.NormalImageVisibility = Visibility.Visible;
                    }
                }
            }
        }

        private bool callListFirstLoad = true;
        /// <summary>
        /// Hooks up only on the first Loaded, because Loaded fires again each time the control is
        /// shown and would otherwise add duplicate handlers.
        /// </summary>
        private void CallLogDetail_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView callLogs = sender as ListView;
                if (callLogViewer == null)
                {
                    // The ScrollViewer belongs to the sender, the detail list. Its scroll offset
                    // is saved into the group selected in the left list.
                    callLogViewer = UITools.FindVisualChild<ScrollViewer>(callLogs);
                    //监听事件
                    callLogViewer.ScrollChanged += CallLogViewer_ScrollChanged;
                }
                // Items changes, such as a new group's calls replacing the old ones, trigger a
                // restore of that group's saved offset.
                INotifyCollectionChanged list = callLogs.Items as INotifyCollectionChanged;
                list.CollectionChanged += ARCallLogsControl_CollectionChanged;
            }

        }

        #region 修改记住列表位置问题
        /// <summary>
        /// Restores the selected group's saved detail-list offset; a negative VOffset scrolls to
        /// the top instead.
        /// </summary>
        private void ARCallLogsControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CallList.SelectedItem != null)
            {
                if (callLogViewer != null)
                {
                    AndroidCallLogDataModel model = CallList.SelectedItem as AndroidCallLogDataModel;
                    if (model.VOffset >= 0)
                    {
                        // isChange is cleared around the programmatic scroll so
                        // CallLogViewer_ScrollChanged does not store that offset as a user scroll
                        // if it runs during the call.
                        isChange = false;
                        callLogViewer.ScrollToVerticalOffset(model.VOffset);
                        isChange = true;
                    }
                    else
                    {
                        callLogViewer.ScrollToVerticalOffset(0);
                    }
                }

            }
            UITools.SetTitleListViewScrollBar(this.CallLogDetail, true, 0);
        }

        /// <summary>
        /// Records every scroll of the detail list into the group selected on the left, giving each
        /// group its own remembered position.
        /// </summary>
        private void CallLogViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (CallList.SelectedItem != null)
            {
                if (callLogViewer != null)
                {
                    AndroidCallLogDataModel model = CallList.SelectedItem as AndroidCallLogDataModel;
                    if (isChange)
                    {
                        model.VOffset = callLogViewer.VerticalOffset;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds the context menu items from the FileMenuList of the device's detail view model;
        /// there is no menu when that model cannot be found.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            ARDetailBaseControlViewModel temFileControlBaseViewModel = GetDetailControlVM(ARContactVM);
            if (temFileControlBaseViewModel != null)
            {
                ListViewContextMenuManager.GetInstance().CreateMenuItem(sender, this, temFileControlBaseViewModel.FileMenuList.ToList(), true);
            }
        }

        private void CallLogDetail_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UITools.SetTitleListViewScrollBar(this.CallLogDetail, true, 0);
        }
        #region 初始化右键菜单

        /// <summary>
        /// Looks up the detail view model by the device serial number from the view model's
        /// menuItemModel. It returns null when the serial is empty or the main window view model is
        /// not set.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARCallLogsViewModel ARMusicVM)
        {
            String serialNumber = ARMusicVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM != null)
            {
                return programCaches.MainWindowVM.GetAndroidDetailManageViewModel(serialNumber);
            }
            return null;
        }

        /// <summary>
        /// Any group that is fully or partly selected (true or null) switches the toolbar to Files;
        /// with none selected it returns to Default. The two branches are exhaustive, since the
        /// list count is either zero or at least one.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARCallLogsViewModel ARContactVM = this.DataContext as ARCallLogsViewModel;
            ARDetailBaseControlViewModel temFileControlBaseViewModel = GetDetailControlVM(ARContactVM);
            if (temFileControlBaseViewModel != null)
            {
                List<AndroidCallLogDataModel> list = ARContactVM.DataItems.ToList().FindAll(p => p.IsSelectCachedName == true || p.IsSelectCachedName == null);
                if (list == null || list.Count == 0)
                {
                    temFileControlBaseViewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                    return;
                }
                else if (list.Count > 1 || list.Count == 1)
                {
                    temFileControlBaseViewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Subscribes once, on the first Loaded, for the same reason as CallLogDetail_Loaded.
        /// </summary>
        private void CallList_Loaded(object sender, RoutedEventArgs e)
        {
            if (callListFirstLoad)
            {
                callListFirstLoad = false;
                ListView callLogCha = sender as ListView;
                if (callLogCha != null)
                {
                    INotifyCollectionChanged list = callLogCha.Items as INotifyCollectionChanged;
                    //监听事件
                    list.CollectionChanged += ListViewItemsCount_Changed;
                } 
            }
        }

        /// <summary>
        /// Any change to the left list's items, including a re-sort, scrolls the list back to the
        /// top. The ?. skips this when no ScrollViewer has been generated yet.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            UITools.FindVisualChild<ScrollViewer>(CallList)?.ScrollToHome();
        }
    }
}
