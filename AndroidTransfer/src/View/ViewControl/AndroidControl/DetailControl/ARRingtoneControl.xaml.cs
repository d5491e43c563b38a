/*
 * Shows a device's ringtones in a ListView and keeps three selection views in step: the ListView's
 * own selection, the IsSelected flag on each AndroidRingtoneDataModel in
 * ARRingtoneViewModel.RingtoneList, and a tri-state header CheckBox. Selection changes write into
 * the flags, then recompute the header state and the toolbar buttons. The isAllChecking flag stops
 * ListView events fired during a bulk header toggle from writing back into the flags. Menu and
 * toolbar actions go to a detail-manage view model, which is looked up on each use by the ringtone
 * view model's serial number through the ProgramCaches singleton. The control also stretches the
 * columns to fit its width and handles Ctrl+A, F5, Enter and double-click preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;

using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARRingtoneControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARRingtoneControl : UserControl
    {
        // 窗口是否载入完成的标识
        bool isLoaded = false;
        // 是否正在修改列表中所标识的选择状态
        bool isAllChecking = false;
        // 列表上部选中标识按钮
        public CheckBox _baseCheck = null;

        // 链接的设备数据Model
        private DeviceDataViewModel deviceDataVM;

        //******************* 以下为各栏目的宽度 *******************//

        private const double imageColumnWidth = 70;
        /// <summary>
        /// The six base widths add up to 895. Any width beyond MinListViewWidth is split evenly
        /// across these columns by SetListViewColumnWidth.
        /// </summary>
        private const double trackColumnWidth = 245;
        private const double timeColumnWidth = 120;
        private const double artistColumnWidth = 165;
        private const double AlbumColumnWidth = 165;
        private const double sizeColumnWidth = 130;
        /// <summary>
        /// ListView展示所需的最小宽度
        /// </summary>
        private const double MinListViewWidth = 900;

        // ListView 滚动条
        ScrollViewer scrollViewer;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. This flag keeps the
        /// CollectionChanged subscription in DataContainerListView_Loaded from being added more
        /// than once.
        /// </summary>
        private bool isFirstLoad = true;

        public ARRingtoneControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Until this is set, DataContainerListView_SelectionChanged ignores every event, so
            // selection changes made during initial binding never reach the IsSelected flags.
            isLoaded = true;

            // 显示搜索框
            ProgramCaches.getInstence().SetSeachControlVisibility(true);

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
            if (vm != null)
            {
                //将本页面的UI记录到VM当中
                vm.viewControl = this;

                if (vm.IsRefreshData == true)
                {
                    // Assigning Collapsed first means the following assignment of Visible is a
                    // real change of value even when the loading state was already Visible.
                    vm.IsDataLoading = Visibility.Collapsed;
                    vm.IsDataLoading = Visibility.Visible;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 窗口大小改变

            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;

            this.noDataControl.Width = newWidth; //设备断开的图标显示
            this.noDataControl.Height = newHeight;

            this.LoadingControl.Width = newWidth;//加载的图标显示
            this.LoadingControl.Height = newHeight;

            // For example, a width of 1200 gives (1200 - 900) / 6 = 50, so the image column
            // becomes 120 and the track column 295.
            double averageWidth = (newWidth - MinListViewWidth) / 6;//各栏宽度的平均增量

            // When the control is narrower than MinListViewWidth the increment is negative. The
            // columns then keep their last widths instead of shrinking below the base sizes.
            if (averageWidth >= 0)
            {
                this.SetListViewColumnWidth(averageWidth);
            }
        }

        /// <summary>
        /// 根据宽度均派值，设置ListView中列表的宽度
        /// </summary>
        /// <param name="averageWidth">均派值</param>
        private void SetListViewColumnWidth(double averageWidth)
        {
            imageColumn.Width = imageColumnWidth + averageWidth;
            trackColumn.Width = trackColumnWidth + averageWidth;
            timeColumn.Width = timeColumnWidth + averageWidth;
            artistColumn.Width = artistColumnWidth + averageWidth;
            AlbumColumn.Width = AlbumColumnWidth + averageWidth;
            sizeColumn.Width = sizeColumnWidth + averageWidth;

        }

        #region 键盘事件

        /// <summary>
        /// Ctrl+A sets only the IsSelected flags. It does not touch the ListView's SelectedItems or
        /// the header CheckBox, and the key is not marked handled.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
                if (vm != null) {
                    if (vm.RingtoneList.Count > 0) {
                        foreach (var ringtone in vm.RingtoneList) {
                            ringtone.IsSelected = true;
                        }
                    }
                }
            }

            // F5 depends only on the DataContext implementing IRefreshAndDel. The key is marked
            // handled only when it does.
            if (e.Key == Key.F5) {
                AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface.IRefreshAndDel model = this.DataContext as AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface.IRefreshAndDel;
                if (model != null) {
                    if (e.Key == Key.F5) {
                        model.Refresh();
                    }

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return) {
                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
                if (vm != null) {
                    // Selection is read from the IsSelected flags, not from the ListView. A
                    // preview opens only when exactly one ringtone is flagged, but Enter is
                    // consumed whenever the view model is present.
                    List<AndroidRingtoneDataModel> selectedRingtoneList = vm.RingtoneList.ToList().FindAll(p => p.IsSelected);
                    if (selectedRingtoneList.Count == 1) {
                        AndroidTransfer.Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, selectedRingtoneList[0].RingtoneTrack);
                    }

                    e.Handled = true;
                }
            }
        }

        #endregion

        #region checkbox 点击事件

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        #region 列表选择变化事件

        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // 如果窗口还没有载入完成，不做任何处理
            // 如果正在批量勾选选择框，则直接中断处理，防止不必要的时间消耗与数据不一致的状况
            if (isLoaded == false || isAllChecking == true) {
                return;
            }

            // 设置选择项目的IsSelected为true
            if (e.AddedItems != null && e.AddedItems.Count > 0) {
                // 新选择的项目
                foreach (var item in e.AddedItems) {
                    AndroidRingtoneDataModel ARRingtoneData = item as AndroidRingtoneDataModel;
                    ARRingtoneData.IsSelected = true;
                }
            }

            // 设置非选择项目的IsSelected为false
            if (e.RemovedItems != null && e.RemovedItems.Count > 0) {
                // 取消选择的项目
                foreach (var item in e.RemovedItems) {
                    AndroidRingtoneDataModel ARRingtoneData = item as AndroidRingtoneDataModel;
                    ARRingtoneData.IsSelected = false;
                }
            }

            // 变换列表头部的CheckBox选择状态
            this.CheckSelctAllBoxState();
            SetContextMenuTool(); //控制右键菜单
        }

        /// <summary>
        /// 列表头部的CheckBox选择状态的判定
        /// </summary>
        public void CheckSelctAllBoxState() {

            bool? isAllSelect = false; // 列表头部状态，选中、非选中或中立

            // 列表数量
            int listCount = 0;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
            if (vm != null) {

                if (vm.RingtoneList == null) {
                    return;
                }

                listCount = vm.RingtoneList.Count();
            } else {
                return;
            }

            // 列表中被选中的Item数量
            int selCount = 0;
            vm.RingtoneList.ToList().ForEach(p => {
                if (p.IsSelected) {
                    selCount++;
                }
            });

            // 如果列表中所有项目都被选中了，则将列表头部置为选中状态
            if (selCount >= listCount) {
                isAllSelect = true;
            }
            else if (selCount > 0) {
                isAllSelect = null; // 中间状态
            }
            else {
                isAllSelect = false;
            }

            if (_baseCheck != null) {
                _baseCheck.IsChecked = isAllSelect;

                // 没有加载时，所有checkbox勾选去除
                if (selCount == 0 && listCount == 0) {
                    _baseCheck.IsChecked = false;
                }
            }
        }
        #endregion

        #region Head 勾选事件


        /// <summary>
        ///  头部的全选按钮被点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The guard stops re-entry. Setting the flag before the loop makes the
            // SelectionChanged events caused by the Clear below return early.
            if (!isAllChecking)
            {
                isAllChecking = true;
                CheckBox allSelectCheckBox = sender as CheckBox;

                bool allCheck = false;
                // An indeterminate header (null) is treated as false, so a click that leaves the
                // box in that state deselects everything.
                if (allSelectCheckBox.IsChecked != null)
                {
                    allCheck = (bool)allSelectCheckBox.IsChecked;
                }

                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
                if (vm != null && vm.RingtoneList != null)
                {

                    for (int i = 0; i < vm.RingtoneList.Count; i++)
                    {
                        vm.RingtoneList[i].IsSelected = allCheck;
                    }

                    // Only unchecking clears the ListView selection. Checking sets the flags but
                    // adds nothing to SelectedItems, and neither path calls SetContextMenuTool.
                    if (!allCheck)
                    {
                        this.DataContainerListView.SelectedItems.Clear();

                    }
                    if (vm.RingtoneList.Count <= 0)
                    {
                        // With no items the header is forced back to unchecked, so it cannot stay
                        // ticked over an empty list.
                        allSelectCheckBox.IsChecked = false;
                    }
                }
                isAllChecking = false;
            }
        }


        /// <summary>
        /// 载入时获取CheckBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the header CheckBox when its template loads. CheckSelctAllBoxState updates
            // the header through this reference.
            _baseCheck = sender as CheckBox;
        }
        #endregion


        #region 右键菜单

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt every time it opens, so it reflects the current FileMenuList of
            // the detail-manage view model.
            CreateContextMenuItems(sender as ContextMenu);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            deviceDataVM = (DeviceDataViewModel)(sender as MenuItem).Tag;
        }

        /// <summary>
        /// 菜单项目被点击时事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel))
            {
                return;
            }

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel ARRingtoneVM = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel baseVM = this.GetDetailControlVM(ARRingtoneVM);

            if (baseVM == null)
            {
                return;
            }

            MenuItem mItem = sender as MenuItem;
            string mString = mItem.Tag.ToString();

            // The Tag holds the ToolButtonType assigned in CreateContextMenuItems. Only Refresh
            // and SaveToPC trigger an action here; every other menu entry does nothing.
            switch (mItem.Tag)
            {
                case ToolButtonType.Refresh:
                    baseVM.OnRefreshCommand();
                    break;
                case ToolButtonType.SaveToPC:
                    baseVM.OnToPCCommand();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 通过ARRingtoneVM获取AndroidDetailManageViewModel
        /// </summary>
        /// <param name="ARRingtoneVM">ViewModel</param>
        /// <returns>AndroidDetailManageViewModel</returns>
        private AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel GetDetailControlVM(AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel ARRingtoneVM)
        {
            // The serial number selects which device's detail-manage view model is used. An empty
            // serial, or no main window view model, yields null, and callers then do nothing.
            string serialNo = ARRingtoneVM.menuItemModel.SerialNo;

            if (string.IsNullOrEmpty(serialNo))
            {
                return null;
            }

            ProgramCaches cache = ProgramCaches.getInstence();

            if (cache.MainWindowVM != null)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }

            return null;
        }
        #endregion

        #region ListView滚动条计算列表头部的宽度
        /// <summary>
        /// ListView自动滚动，隐藏信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            // 列表头部的展示区域的滚动事件，当滚动时，跟随列表内容一起滚动
            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
                // Finds the ListView's inner ScrollViewer once and subscribes to item-collection
                // changes. Both steps are guarded by isFirstLoad.
                ListView listView = sender as ListView;
                if (listView != null)
                {
                    // 取得列表内容的滚动条
                    if (scrollViewer == null)
                    {
                        scrollViewer = UITools.FindVisualChild<ScrollViewer>(listView);
                    }

                    ((INotifyCollectionChanged)listView.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(ListViewItemsCount_Changed);
                }
            }
        }

        /// <summary>
        /// After each add, remove or reset of items, it re-applies the current vertical offset,
        /// updates the title scroll bar through UITools, and finally scrolls to the top. The net
        /// result is that the list always ends at its start.
        /// </summary>
        void ListViewItemsCount_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (scrollViewer != null)
            {
                //重新定位—就是滚动条向下滚动相同偏移量
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }

            UITools.SetTitleListViewScrollBar(this.DataContainerListView, true, 0);
            // The null-conditional skips the scroll when no ScrollViewer is found in the visual
            // tree.
            UITools.FindVisualChild<ScrollViewer>(this.DataContainerListView)?.ScrollToHome();
        }
        #endregion

        /// <summary>
        /// 显示列表区域的框的大小变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 调整ListView的大小
            {
                // Keeps the ListView exactly the size of the area that hosts it.
                DataContainerListView.Height = e.NewSize.Height;
                DataContainerListView.Width = e.NewSize.Width;
            }
        }

        /// <summary>
        /// 在ListView滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The same UITools call made after collection changes is repeated on every scroll.
            UITools.SetTitleListViewScrollBar(this.DataContainerListView, true, 0);
        }

        private void DataContainerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element actually clicked. Inside a row, its DataContext is the
            // ringtone item. Clicks on the header or on empty space have a different DataContext
            // and are ignored.
            FrameworkElement frameworkElement = (e.OriginalSource as FrameworkElement);
            if (frameworkElement != null)
            {
                AndroidRingtoneDataModel model = frameworkElement.DataContext as AndroidRingtoneDataModel;
                if (model != null)
                {
                    AndroidTransfer.Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, model.RingtoneTrack);
                }
            }
        }

        /// <summary>
        /// Switches the toolbar between the Default button set (nothing flagged) and the Files set
        /// (one or more flagged). If either view model is missing, the toolbar is left unchanged.
        /// </summary>
        public void SetContextMenuTool()
        {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
            // Checks vm for null before GetDetailControlVM, which reads vm.menuItemModel directly.
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel baseVM = vm == null ? null : this.GetDetailControlVM(vm);

            if (baseVM != null) {
                List<AndroidRingtoneDataModel> selectedRingtoneList = vm.RingtoneList.ToList().FindAll(p => p.IsSelected);

                if (selectedRingtoneList == null || selectedRingtoneList.Count == 0) {
                    baseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                } else if (selectedRingtoneList.Count > 1 || selectedRingtoneList.Count == 1) {
                    baseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }
            }
        }

        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel vm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARRingtoneViewModel;
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel baseVM = this.GetDetailControlVM(vm);

            if (baseVM != null)
            {
                // Clearing first keeps repeated openings from piling up duplicate entries.
                contextMenu.Items.Clear();
                for (int i = 0; i < baseVM.FileMenuList.Count; i++)
                {
                    AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.ToolButtonModel itemModel = baseVM.FileMenuList[i];
                    // Setting entries are left out of the context menu. Every other entry in
                    // FileMenuList appears in the same order.
                    if (itemModel.ToolBtnType != ToolButtonType.Setting)
                    {
                        MenuItem meuItem = new MenuItem
                        {
                            Header = itemModel.ToolBtnName,
                            Tag = itemModel.ToolBtnType,
                            Style = Application.Current.TryFindResource("ListViewMenuItem") as Style
                        };

                        meuItem.DataContext = itemModel;
                        // MenuItem_Click dispatches on the Tag set above, so Tag must stay the
                        // ToolButtonType.
                        meuItem.Click += MenuItem_Click;
                        contextMenu.Items.Add(meuItem);
                    }
                }
            }
        }
    }
}
