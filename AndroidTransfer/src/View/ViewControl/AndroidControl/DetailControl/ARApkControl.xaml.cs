/*
 * Shows a list of APK entries from an ARApkViewModel and keeps each row's IsSelected flag in step
 * with the list's own selection and a header select-all check box. A selection change updates the
 * row flags, then recomputes the header box and asks the detail view model to rebuild its tool
 * buttons. That detail view model is looked up through ProgramCaches by the device serial number.
 * The right-click menu is rebuilt from the detail view model's file menu list each time it opens,
 * and its clicks are dispatched by ToolButtonType. Shared state includes the isAllChecking guard,
 * the header box captured when it loads, and a target device stored by Item_Click and used once by
 * the ToDevices branch of MenuItem_Click.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// * 
    /// * @brief       arapk detail  container.
    /// * @details     This module used to show all data about arapk.
    /// * 
    public partial class ARApkControl : UserControl
    {
        /// <summary>
        /// Guards the one-time hookup in DataContainerListView_Loaded, since Loaded can fire again
        /// whenever the control re-enters the visual tree.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Set in UserControl_Loaded; until then, selection changes are ignored.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// True while CheckBox_Click is writing every row's flag, so SelectionChanged events raised
        /// by that bulk change skip per-item syncing.
        /// </summary>
        private bool isAllChecking;
        /// <summary>
        /// The header select-all check box, captured by CheckBox_Loaded and written by
        /// CheckSelectAllBoxState.
        /// </summary>
        public CheckBox _baseCheck;

        /// <summary>
        /// Target device chosen through Item_Click; MenuItem_Click consumes it for ToDevices and
        /// then clears it.
        /// </summary>
        DeviceDataViewModel deviceDataVM;

        /// <summary>
        /// Base widths of the five columns; their sum is 285+195+120+150+140 = 890.
        /// </summary>
        private const double trackColumnWidth = 285;
        private const double packageNameColumnWidth = 195;
        private const double versionColumnWidth = 120;
        private const double dateColumnWidth = 150;
        private const double sizeColumnWidth = 140;

        /// <summary>
        /// Width up to which columns keep their base sizes; any width beyond it is shared equally
        /// among the five columns.
        /// </summary>
        private const double MinListViewWidth = 900;

        /// <summary>
        /// ScrollViewer inside the list, found once on the first Loaded.
        /// </summary>
        private ScrollViewer scrollViewer;

        /// * 
        /// * @brief    Constructor.
        /// * @details  none.
        /// * @param    none.
        /// * @param    none.
        /// * @return   none.
        /// * 
        public ARApkControl()
        {
            InitializeComponent();
        }

        /// * 
        /// * @brief    load event of this uesrcontrol.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;

            // Asks the shared cache to show the search control while this view is loaded.
            ProgramCaches.getInstence().SetSeachControlVisibility(true);

            if (this.DataContext is ARApkViewModel)
            {
                ARApkViewModel vm = (ARApkViewModel)this.DataContext;
                // Gives the view model a reference back to this control.
                vm.viewControl = this;

                if (vm != null)
                {
                    if (vm.IsRefreshData)
                    {
                        // Setting Collapsed and then Visible makes the property actually change,
                        // so the loading overlay is shown again on a refresh even if it was
                        // already Visible.
                        vm.IsDataLoading = Visibility.Collapsed;
                        vm.IsDataLoading = Visibility.Visible;
                    }
                }
            }
        }

        /// * 
        /// * @brief    size changed event of this uesrcontrol.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double w = e.NewSize.Width;
            double h = e.NewSize.Height;
            // The no-data and loading overlays are sized to cover the whole control.
            noDataControl.Width = w;
            noDataControl.Height = h;

            LoadingControl.Width = w;
            LoadingControl.Height = h;

            // Example: at a width of 1400, (1400 - 900) / 5 = 100, so each column grows by 100 and
            // the track column becomes 385. At a width of 850 the share is -10, and the widths are
            // left as they were.
            double averageWidth = (w - MinListViewWidth) / 5;
            if (averageWidth >= 0)
            {
                SetListViewColumnWidth(averageWidth);
            }
        }

        /// * 
        /// * @brief    Set Column Width of listview header.
        /// * @details  none.
        /// * @param    averageWidth.
        /// * @return   none.
        /// * 
        private void SetListViewColumnWidth(double averageWidth)
        {
            // Each column receives the same extra share on top of its base width.
            trackColumn.Width = trackColumnWidth + averageWidth;
            packageNameColumn.Width = packageNameColumnWidth + averageWidth;
            versionColumn.Width = versionColumnWidth + averageWidth;
            dateColumn.Width = dateColumnWidth + averageWidth;
            sizeColumn.Width = sizeColumnWidth + averageWidth;
        }

        /// * 
        /// * @brief    Previe key down event of this uesrcontrol.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A marks every row selected through the model flag only; Handled is not set, so
            // the list can still process the key itself.
            if (e.Key == Key.A)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    ARApkViewModel vm = this.DataContext as ARApkViewModel;
                    if (vm != null && vm.ApkList.Count > 0)
                    {
                        foreach (var item in vm.ApkList)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
            else if (e.Key == Key.Delete || e.Key == Key.F5)
            {
                // Delete and F5 work with any DataContext that implements IRefreshAndDel, and are
                // marked handled only when such a view model is present.
                IRefreshAndDel vm = this.DataContext as IRefreshAndDel;
                if (vm != null)
                {
                    if (e.Key == Key.F5)
                    {
                        vm.Refresh();
                    }
                    else
                    {
                        vm.Delete();
                    }

                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Return)
            {
                ARApkViewModel vm = this.DataContext as ARApkViewModel;
                if (vm != null)
                {
                    // Enter previews only when exactly one row is flagged; the key is consumed
                    // whenever the view model exists, even if nothing is previewed.
                    List<AndroidDocumentDataModel> selectedList = vm.ApkList.ToList().FindAll(p => p.IsSelected == true);
                    if (selectedList.Count == 1)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, selectedList[0]._documentM);
                    }
                    e.Handled = true;
                }
            }
        }

        /// * 
        /// * @brief    Left Button Down event of this uesrcontrol.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// * 
        /// * @brief    Selection changed event of this listview.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips events before the control has loaded, and events raised during a select-all
            // bulk update.
            if (!isLoaded || isAllChecking)
                return;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    AndroidDocumentDataModel listViewItem = item as AndroidDocumentDataModel;
                    // Copies the list's own selection change into the row model, which keeps the
                    // model flags the single source used by the counting below.
                    listViewItem.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    AndroidDocumentDataModel listViewItem = item as AndroidDocumentDataModel;
                    listViewItem.IsSelected = false;
                }
            }

            // The header box and the tool buttons are refreshed only after both the added and
            // removed items have been applied.
            CheckSelectAllBoxState();
            SetContextMenuTool();
        }

        /// * 
        /// * @brief    check box state.
        /// * @details  none.
        /// * @param    none.
        /// * @return   none.
        /// * 
        public void CheckSelectAllBoxState()
        {
            // The result is three-valued: true means all rows selected, null means some
            // (indeterminate), false means none.
            bool? isAllBoolOut;
            isAllBoolOut = null;

            int totalCount = 0;
            ARApkViewModel vm = this.DataContext as ARApkViewModel;
            if (vm != null)
            {
                if (vm.ApkList == null)
                {
                    return;
                }
                totalCount = vm.ApkList.Count();
            }
            else
            {
                return;
            }

            int selCount = 0;
            // Counts selected rows. Example: 10 rows with 3 selected gives null; 10 of 10 gives
            // true; 0 of 10 gives false.
            vm.ApkList.ToList().ForEach(p =>
            {
                if (p.IsSelected)
                    selCount++;
            });


            if (selCount >= totalCount)
            {
                isAllBoolOut = true;
            }
            else
            {
                if (selCount > 0)
                {
                    isAllBoolOut = null;
                }
                else
                {
                    isAllBoolOut = false;
                }
            }

            if (_baseCheck != null)
            {
                _baseCheck.IsChecked = isAllBoolOut;
                // With an empty list, 0 >= 0 would have yielded true, so the box is forced back to
                // false.
                if (selCount == 0 && totalCount == 0)
                {
                    _baseCheck.IsChecked = false;
                }
            }
        }

        /// * 
        /// * @brief    Check event of check box.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Re-entry guard; the flag also silences SelectionChanged while the rows are
            // rewritten.
            if (isAllChecking)
            {
                return;
            }
            isAllChecking = true;
            CheckBox allChoose = sender as CheckBox;
            // An indeterminate (null) state after the click counts as unchecked, so that click
            // clears every row.
            bool isAllChoose = false;
            if (allChoose.IsChecked.HasValue)
            {
                isAllChoose = allChoose.IsChecked.Value;
            }
            ARApkViewModel vm = this.DataContext as ARApkViewModel;
            if (vm != null && vm.ApkList != null)
            {
                for (int i = 0; i < vm.ApkList.Count; i++)
                {
                    vm.ApkList[i].IsSelected = isAllChoose;
                }
                if (!isAllChoose)
                {
                    // Clearing the list's selection keeps its highlight in step with the rows that
                    // were just unflagged.
                    DataContainerListView.SelectedItems.Clear();
                }

                if (vm.ApkList.Count <= 0)
                {
                    // A click on an empty list never leaves the box checked.
                    allChoose.IsChecked = false;
                }
            }
            isAllChecking = false;
        }

        /// * 
        /// * @brief    load event of check box.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the header check box so CheckSelectAllBoxState can set it later.
            _baseCheck = sender as CheckBox;
        }

        /// * 
        /// * @brief    open event of context menu.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Items are rebuilt on every open, so the menu reflects the detail view model's
            // current FileMenuList.
            CreateContextMenuItems(sender as ContextMenu);
        }

        /// * 
        /// * @brief    click event of menu item.
        /// * @details  none.
        /// * @param    sender.
        /// * @param    e.
        /// * @return   none.
        /// * 
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries a DeviceDataViewModel here; it is remembered for a later
            // ToDevices click.
            this.deviceDataVM = (DeviceDataViewModel)((MenuItem)sender).Tag;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is ARApkViewModel))
            {
                return;
            }
            ARApkViewModel theArApkViewModel = this.DataContext as ARApkViewModel;
            // Nothing happens when no detail view model can be found for this device.
            ARDetailBaseControlViewModel detailBaseVM = GetDetailControlVM(theArApkViewModel);
            if (detailBaseVM == null)
            {
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            string res = menuItem.Tag.ToString();
            object tag;
            // Only ToolButtonType tags are handled: Refresh and ToItunes run at once, ToDevices
            // goes on to the checks below, and any other value does nothing.
            if ((tag = menuItem.Tag) != null && tag is ToolButtonType)
            {
                ToolButtonType TBT = (ToolButtonType)tag;
                switch (TBT)
                {
                    case ToolButtonType.Refresh:
                        detailBaseVM.OnRefreshCommand();
                        return;
                    case ToolButtonType.ToItunes:
                        detailBaseVM.OnToiTunesCommand();
                        return;
                    case ToolButtonType.ToDevices:
                        break;
                    default:
                        return;
                }
                // ToDevices needs at least one selected row; otherwise a tip window is shown
                // instead.
                if (DataContainerListView.SelectedItem == null)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    return;
                }
                if (deviceDataVM != null)
                {
                    // The stored device is passed on and then cleared, so each transfer needs a
                    // fresh device choice.
                    detailBaseVM.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                    this.deviceDataVM = null;
                    return;
                }
                // Reached when ToDevices is clicked without a device chosen through Item_Click.
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }

        /// <summary>
        /// Finds the detail view model for this device by serial number; returns null if the serial
        /// is empty or the main window view model is not yet set.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARApkViewModel ARApkVM)
        {
            string serialNo = ARApkVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNo)) { return null; }
            ProgramCaches caches = ProgramCaches.getInstence();
            if (caches.MainWindowVM != null)
            {
                return caches.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }
            return null;
        }

        /// <summary>
        /// Runs its body only on the first Loaded, so the CollectionChanged handler is attached
        /// exactly once.
        /// </summary>
        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView listView = sender as ListView;

                if (listView != null)
                {
                    if (scrollViewer == null)
                    {
                        // The list's inner ScrollViewer is located once and cached for
                        // ListViewItemsCount_Changed.
                        scrollViewer = UITools.FindVisualChild<ScrollViewer>(listView);
                    }

                    ((System.Collections.Specialized.INotifyCollectionChanged)listView.Items)
                        .CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        /// <summary>
        /// On any add, remove or reset of list items, updates the title scroll bar and returns the
        /// list to the top.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }

            UITools.SetTitleListViewScrollBar(DataContainerListView, true, 0);

            // Looks up the ScrollViewer again rather than relying on the cached one, and tolerates
            // its absence.
            ScrollViewer sv = UITools.FindVisualChild<ScrollViewer>(DataContainerListView);
            sv?.ScrollToHome();
        }

        private void TitleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list is sized to follow the title view exactly.
            DataContainerListView.Height = e.NewSize.Height;
            DataContainerListView.Width = e.NewSize.Width;
        }

        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the title header's scroll bar in step on every scroll of the list.
            UITools.SetTitleListViewScrollBar(DataContainerListView, true, 0);
        }

        private void DataContainerListView_Drop(object sender, DragEventArgs e)
        {
            // Dropped files are handed to the shared drop helper.
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        public void SetContextMenuTool()
        {
            ARApkViewModel VM = this.DataContext as ARApkViewModel;
            ARDetailBaseControlViewModel detailBaseVM = VM == null ? null : GetDetailControlVM(VM);
            if (detailBaseVM != null)
            {
                // Chooses the toolbar layout from the number of flagged rows.
                List<AndroidDocumentDataModel> selectedList = VM.ApkList.ToList().FindAll(p => p.IsSelected == true);
                if (selectedList == null || selectedList.Count == 0)
                {
                    //No Select Items, only show addData
                    detailBaseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                    return;
                }
                // One or more flagged rows both lead to the Files tool set.
                if (selectedList.Count > 1)
                {
                    detailBaseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                    return;
                }
                if (selectedList.Count == 1)
                {
                    detailBaseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }
            }
        }

        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            ARApkViewModel theArApkViewModel = this.DataContext as ARApkViewModel;
            ARDetailBaseControlViewModel detailBaseVM = GetDetailControlVM(theArApkViewModel);
            if (detailBaseVM != null)
            {
                // Existing items are removed first, so reopening the menu never duplicates
                // entries.
                contextMenu.Items.Clear();
                for (int i = 0; i < detailBaseVM.FileMenuList.Count; i++)
                {
                    ToolButtonModel item = detailBaseVM.FileMenuList[i];
                    // The Setting button is kept off the right-click menu.
                    if (item.ToolBtnType == ToolButtonType.Setting)
                    {
                        continue;
                    }
                    MenuItem newMenuItem = new MenuItem();
                    newMenuItem.Header = item.ToolBtnName;
                    // The Tag holds the ToolButtonType that MenuItem_Click switches on.
                    newMenuItem.Tag = item.ToolBtnType;

                    // Uses the shared ListViewMenuItem style when the application defines it.
                    newMenuItem.Style = Application.Current.TryFindResource("ListViewMenuItem") as Style;

                    // The menu item's DataContext is set to its ToolButtonModel, so the style can
                    // bind to it.
                    newMenuItem.DataContext = item;

                    newMenuItem.Click += new RoutedEventHandler(MenuItem_Click);
                    contextMenu.Items.Add(newMenuItem);
                }
            }
        }
    }
}
