/*
 * Code-behind for a WPF user control that shows a device's book entries from
 * ARiBookViewModel.BookList in two views, DataContainerListView and DataGridViewList, beside a
 * left type list. It copies each view's selection into the items' IsSelected flags and updates a
 * header select-all checkbox to show all, some or none selected. The checkbox is captured when it
 * loads. isLoaded blocks the selection handlers until the control's Loaded has run, and
 * isAllChecking mutes them while the header checkbox changes every item at once. Keyboard and
 * context-menu commands go to a detail view model, found through the main window view model by the
 * menu item's serial number.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Model.AndroidModel;
using System.Linq;
using System.Windows.Input;
using AndroidTransfer.ViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// 书籍内容
    /// </summary>
    public partial class ARBookControl : UserControl
    {
        /// <summary>
        /// Set true in UserControl_Loaded and never reset; both selection handlers and
        /// LeftTypeList_SelectionChanged do nothing before then.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// True only while CheckBox_Click sets every item's IsSelected, so the selection handlers
        /// return early instead of recounting and resetting the header state for each item.
        /// </summary>
        private bool isAllChecking = false;
        /// <summary>
        /// Makes DataContainerListView_Loaded subscribe to CollectionChanged only once, even if
        /// Loaded fires again after the control re-enters the visual tree.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Header select-all checkbox, assigned in CheckBox_Loaded; CheckSelectAllBoxState skips
        /// updating it while it is still null.
        /// </summary>
        public CheckBox _baseCheck = null;
        /// <summary>
        /// Device picked through Item_Click, read and cleared by the "toDevices" menu case.
        /// </summary>
        private DeviceDataViewModel deviceDataVM = null;
        /// <summary>
        /// Base widths of the four list columns; SetListViewColumnWidth adds the same extra amount
        /// to each of them.
        /// </summary>
        private const double trackColumnWidth = 340;
        private const double typeColumnWidth = 110;
        private const double dateColumnWidth = 140;
        private const double sizeColumnWidth = 100;
        /// <summary>
        /// Window width below which the columns get no extra width.
        /// </summary>
        private const double MinListViewWidth = 900;
        /// <summary>
        /// ScrollViewer inside DataContainerListView, looked up once on the list's first Loaded.
        /// </summary>
        private ScrollViewer scrollViewer;
       
        public ARBookControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registers this control as the view model's viewControl so the view model can reach the
        /// view, and shows the search control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            if (this.DataContext is ARiBookViewModel)
            {
                ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
                vm.viewControl = this;
                if (vm != null && vm.IsRefreshData)
                {
                    // Setting Collapsed first makes the following Visible a real change of value,
                    // so a setter that only notifies on change still reports the loading state
                    // again.
                    vm.IsDataLoading = Visibility.Collapsed;
                    vm.IsDataLoading = Visibility.Visible;
                }
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;

            // The empty-data placeholder covers only the area to the right of the left type list.
            noDataControl.Width = newWidth - LeftTypeList.ActualWidth;
            noDataControl.Height = newHeight;

            LoadingControl.Width = newWidth;
            LoadingControl.Height = newHeight;

            // Width above 900 is split evenly over the four columns, e.g. a width of 1300 gives
            // (1300-900)/4 = 100, so the columns become 440, 210, 240 and 200.
            double calcWidth = (newWidth - MinListViewWidth) / 4;
            // When narrower than 900 nothing is set, so the columns keep the widths from the last
            // call.
            if (calcWidth >= 0)
            {
                SetListViewColumnWidth(calcWidth);
            }

        }


        /// <summary>
        /// Adds averageWidth to each column's base width.
        /// </summary>
        private void SetListViewColumnWidth(double averageWidth)
        {
            trackColumn.Width = trackColumnWidth + averageWidth;
            mimeTypeColumn.Width = typeColumnWidth + averageWidth;
            dateColumn.Width = dateColumnWidth + averageWidth;
            sizeColumn.Width = sizeColumnWidth + averageWidth;
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A sets only the items' IsSelected flags, not the views' SelectedItems, and
            // leaves the key unhandled.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {//Ctrl+A 
                ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
                if (vm != null && vm.BookList.Count > 0)
                {
                    foreach (var item in vm.BookList)
                    {
                        item.IsSelected = true;
                    }
                }
            }
            else if (e.Key == Key.Delete || e.Key == Key.F5)
            {//Delete Key
                // F5 and Delete go through IRefreshAndDel, so they work with any DataContext that
                // implements it, not only ARiBookViewModel.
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
                    e.Handled = true;//必须指定为true，否则键盘事件无法响应，因为listBox进行默认处理了
                }

            }
            else if (e.Key == Key.Enter)
            {
                ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
                if (vm != null)
                {
                    // Preview runs only when exactly one item is selected; Enter is marked handled
                    // whenever the view model exists, even if nothing is previewed.
                    List<AndroidDocumentDataModel> selDataModels = vm.BookList.ToList().FindAll(p => p.IsSelected);
                    if (selDataModels.Count == 1)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, selDataModels[0]._documentM);
                    }
                    e.Handled = true;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //如果是点击的空白区域，如果列表中有被选中的，则取消选中
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            // Clears only the model flags; the header checkbox and toolbar state are not
            // recalculated here.
            if (vm != null && vm.BookList.Count > 0)
            {
                foreach (var item in vm.BookList)
                {
                    item.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Mirrors the list view's selection changes into the items' IsSelected flags, then updates
        /// the header checkbox; items are expected to be AndroidDocumentDataModel.
        /// </summary>
        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoaded || isAllChecking)
            {
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = false;
                }
            }
            CheckSelectAllBoxState();
        }

        /// <summary>
        /// 根据当前选择的列表进行查询，检查是否都选择，来判断标题的全选按钮能都打
        /// </summary>
        public void CheckSelectAllBoxState()
        {
            //将标题栏上的全选按钮设置成相应状态
            bool? selState;
            // Total number of items, compared with the selected count below.
            int destCount = 0;
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            if (vm != null)
            {
                if (vm.BookList == null)
                {
                    return;
                }
                destCount = vm.BookList.Count;
            }
            else
            {
                return;
            }
            int selCount = 0;
            // Iterates over a copy of BookList made by ToList, counting the items whose IsSelected
            // is true.
            vm.BookList.ToList().ForEach(p =>
            {
                if (p.IsSelected)
                {
                    selCount++;
                }
            });

            // Example: with 5 items, 5 selected gives true, 2 gives null (the checkbox's
            // indeterminate state) and 0 gives false.
            if (selCount >= destCount)
            {
                selState = true;
            }
            else
            {
                if (selCount > 0)
                {
                    selState = null;
                }
                else
                {
                    selState = false;
                }
            }
            if (_baseCheck != null)
            {
                _baseCheck.IsChecked = selState;
                // With an empty list, 0 >= 0 has already chosen true, so the checkbox is forced
                // back to unchecked here.
                if (selCount == 0 && destCount == 0)
                {
                    _baseCheck.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Applies the header checkbox's state to every item; a null IsChecked counts as unchecked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isAllChecking)
            {
                // Raised before the loop so the SelectionChanged handlers ignore the changes
                // caused by the bulk update.
                isAllChecking = true;
                CheckBox chk = sender as CheckBox;
                bool isSelAll = false;
                if (chk.IsChecked.HasValue)
                {
                    isSelAll = chk.IsChecked.Value;
                }

                ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
                if (vm != null && vm.BookList != null)
                {
                    for (int i = 0; i < vm.BookList.Count; i++)
                    {
                        vm.BookList[i].IsSelected = isSelAll;
                    }
                    if (isSelAll == false)
                    {//如果是不选，则要手动移除，否则后边选择图片时，显示数量不对

                        // Also clears the view's own selection so it agrees with the cleared
                        // flags.
                        DataContainerListView.SelectedItems.Clear();
                    }
                    if (vm.BookList.Count <= 0)
                    {
                        // An empty list leaves the header checkbox unchecked.
                        chk.IsChecked = false;
                    }
                    isAllChecking = false;
                }
            }
        }
       
        /// <summary>
        /// Captures the header checkbox when it loads so CheckSelectAllBoxState can update it
        /// later.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }

        /// <summary>
        /// Builds the context menu from the detail view model's FileMenuList; isMenuPC becomes
        /// false when the selected left-list type is DocumentTypeEnum.Other.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            bool isMenuPC = true;
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            if (vm != null && vm.TypeList != null)
            {
                // Uses the first type whose IsSelected is true; if none is selected, isMenuPC
                // stays true.
                var selTypeM = vm.TypeList.FirstOrDefault(p => p.IsSelected);
                if (selTypeM != null && selTypeM.DetailType == DocumentTypeEnum.Other)
                {
                    isMenuPC = false;
                }
            }
            ARDetailBaseControlViewModel detailVM = GetDetailControlVM(vm);
            if (detailVM != null)
            {
                ListViewContextMenuManager.GetInstance().CreateMenuItem(sender, this, detailVM.FileMenuList.ToList(), isMenuPC);
            }

        }
        /// <summary>
        /// Stores the device carried in the clicked menu item's Tag for a later "toDevices"
        /// command.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            deviceDataVM = (DeviceDataViewModel)((MenuItem)sender).Tag;

        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ARiBookViewModel == false)
            {
                return;
            }
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            ARDetailBaseControlViewModel detailVM = GetDetailControlVM(vm);
            if (detailVM == null)
            {
                return;
            }
            // Dispatches on the menu item's Tag string; unknown tags fall to default and do
            // nothing.
            switch ((((MenuItem)sender)).Tag.ToString())
            {
                case "refresh":
                    detailVM.OnRefreshCommand();
                    break;
                case "topc":
                    detailVM.OnToPCCommand();
                    break;
                case "toDevices":
                    // Sending to a device needs a selected list item and a device chosen through
                    // Item_Click; the device is cleared after use, so each transfer needs a new
                    // pick.
                    if (DataContainerListView.SelectedItem != null)
                    {
                        if (deviceDataVM != null)
                        {
                            detailVM.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                            deviceDataVM = null;
                        }
                        else
                        {
                            // No device was picked: an alert is shown and nothing is sent.
                            ToolsHelperView.OpenConfirmWindow(
                                LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"),
                                ButtonType.Ok, false, "", ImageType.Alert);
                        }
                    }
                    else
                    {
                        // No item is selected in the list view: an alert is shown instead.
                        ToolsHelperView.OpenConfirmWindow(
                            LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"),
                            ButtonType.Ok, false, "", ImageType.Alert);
                    }


                    break;
                case "add":
                    detailVM.OnAddCommand();
                    break;
                case "delete":
                    detailVM.OnDeleteCommand();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 根据ContentVM获取Android设备的ControlVM
        /// </summary>
        /// <param name="ARiBookVM"></param>
        /// <returns></returns>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARiBookViewModel ARiBookVM)
        {
            // The menu item's serial number is the key for the detail view model; an empty one, or
            // a missing main window view model, returns null and callers skip their action.
            string mcode = ARiBookVM.menuItemModel.SerialNo;
            if (String.IsNullOrEmpty(mcode))
            {
                return null;
            }
            ProgramCaches pc = ProgramCaches.getInstence();
            if (pc.MainWindowVM != null)
            {
                return pc.MainWindowVM.GetAndroidDetailManageViewModel(mcode);
            }
            return null;
        }
        /// <summary>
        /// On first load, caches the list's ScrollViewer and subscribes to changes of its Items so
        /// scrolling and the header scrollbar follow each reload.
        /// </summary>
        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView lv = sender as ListView;
                if (lv != null)
                {
                    if (scrollViewer == null)
                    {
                        scrollViewer = UITools.FindVisualChild<ScrollViewer>(lv);
                    }

                    ((System.Collections.Specialized.INotifyCollectionChanged)lv.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ListViewItemsCount_Changed);
                }
            }
        }
        /// <summary>
        /// Runs after each change to the list's items: it keeps the current offset, syncs the
        /// header scrollbar, then scrolls both views back to the top.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }
            UITools.SetTitleListViewScrollBar(DataContainerListView);
            UITools.FindVisualChild<ScrollViewer>(DataContainerListView)?.ScrollToHome();
            UITools.FindVisualChild<ScrollViewer>(DataGridViewList)?.ScrollToHome();
        }

        /// <summary>
        /// Keeps the list view the same size as its header area.
        /// </summary>
        private void TitleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataContainerListView.Height = e.NewSize.Height;
            DataContainerListView.Width = e.NewSize.Width;
        }
        /// <summary>
        /// Keeps the header in step each time the list scrolls.
        /// </summary>
        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UITools.SetTitleListViewScrollBar(DataContainerListView);
        }

        /// <summary>
        /// Hands dropped files to FileDropHelper.
        /// </summary>
        private void DataContainerListView_Drop(object sender, DragEventArgs e)
        {
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        /// <summary>
        /// Only the first removed and first added type are used: selection under the old type is
        /// cleared, the new type's data is loaded, search is reset and both views scroll to the
        /// top.
        /// </summary>
        private void LeftTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoaded)
            {
                ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
                if (vm != null)
                {
                    if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                    {
                        DocumentTypeModel removeVM = e.RemovedItems[0] as DocumentTypeModel;
                        vm.CleanSelect(removeVM);
                    }
                    if (e.AddedItems != null && e.AddedItems.Count > 0)
                    {
                        DocumentTypeModel destCategoryM = e.AddedItems[0] as DocumentTypeModel;
                        vm.LoadTypeData(destCategoryM);
                        vm.InitSearch();
                    }
                    ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(DataContainerListView);
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToHome();
                    }
                    ScrollViewer gridScrollViewer = UITools.FindVisualChild<ScrollViewer>(DataGridViewList);
                    if (gridScrollViewer != null)
                    {
                        gridScrollViewer.ScrollToHome();
                    }
                }
            }
        }



        /// <summary>
        /// Keeps DataGridViewList the same size as its container.
        /// </summary>
        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGridViewList.Height = e.NewSize.Height;
            DataGridViewList.Width = e.NewSize.Width;
        }

        private void DataGridViewList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }
        
        /// <summary>
        /// Same flag mirroring as the list view handler, and it also updates the toolbar buttons
        /// through SetContextMenuTool.
        /// </summary>
        private void DataGridViewList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoaded || isAllChecking)
            {
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = false;
                }
            }
            CheckSelectAllBoxState();
            SetContextMenuTool();
        }
        /// <summary>
        /// 切换到图片模式
        /// </summary>
        public void OnSwitchToImageView()
        {
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            if (vm != null)
            {
                vm.SwitchMediaViewToTileViewMethod();
                vm.isListView = false;
            }
        }
        /// <summary>
        /// 申请去列表模式
        /// </summary>
        public void OnSwitchToListView()
        {
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            if (vm != null)
            {
                vm.SwitchMediaViewToGrieViewMethod();
                vm.isListView = true;
            }
        }
        /// <summary>
        /// 根据选择的状态来控制工具菜单列表状态
        /// </summary>
        public void SetContextMenuTool()
        {
            ARiBookViewModel vm = this.DataContext as ARiBookViewModel;
            ARDetailBaseControlViewModel detailVM = vm == null ? null : GetDetailControlVM(vm);
            if (detailVM != null)
            {
                List<AndroidDocumentDataModel> selDataModels = vm.BookList.ToList().FindAll(p => p.IsSelected);
                if (selDataModels == null || selDataModels.Count == 0)
                {
                    detailVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (selDataModels.Count > 1 || selDataModels.Count == 1)
                {
                    detailVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }

            }
        }
        /// <summary>
        /// 双击预览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext decides the target, so double-clicks on parts not
            // bound to an AndroidDocumentDataModel do nothing.
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                AndroidDocumentDataModel fileModel = fe.DataContext as AndroidDocumentDataModel;
                if (fileModel != null)
                {
                    PreviewHelper.GetInstance().PreviewFile(this, fileModel._documentM);
                }
            }
        }
      
       
    }

}
