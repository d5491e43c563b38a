/*
 * WPF code-behind for a user control that shows a device's videos in two forms: a column ListView
 * and a tile grid hosted in a virtualizing wrap panel. It sends keyboard shortcuts, check box
 * clicks, list selection, context menu clicks and double clicks to the ARVideoViewModel in
 * DataContext. Toolbar and menu actions go to a detail view model looked up by the device serial
 * number through the ProgramCaches singleton. Selection lives in each item's IsSelected flag,
 * which list selection and the header check box both write; CheckSelectAllState then recomputes
 * the header box, and isAllChecking keeps a bulk update from feeding back through
 * SelectionChanged. Scrolling the grid collects the items its wrap panel has realized and asks the
 * view model to load thumbnails for that range.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.Model;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    public partial class ARVideoControl : UserControl
    {
        /// <summary>
        /// Set only in UserControl_Loaded; until then selection and scroll handlers return without
        /// doing anything.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Makes DataContainerListView_Loaded attach its collection-changed handler once, even if
        /// the list raises Loaded again.
        /// </summary>
        bool isFirstLoad = true;
        bool isAllChecking = false;//避免主动取消所有选中时，又触发选中所有
        /// <summary>
        /// Header check box, captured when it loads; while it is null CheckSelectAllState computes
        /// the state but has nowhere to show it.
        /// </summary>
        public CheckBox _baseCheck;

        /// <summary>
        /// Reused buffer of items whose thumbnails should load, cleared at the start of every pass
        /// in LoadScrollArtWorkThumbnail.
        /// </summary>
        private List<AndroidVideoDataModel> loadArtworkList = new List<AndroidVideoDataModel>();
        /// <summary>
        /// Target device picked in a submenu by Item_Click; the ToIOSDevice menu action consumes it
        /// and sets it back to null.
        /// </summary>
        private DeviceDataViewModel deviceDataVM = null;

        /// <summary>
        /// Base column widths; together they come to 895, just under MinListViewWidth.
        /// </summary>
        private const double imageColumnWidth = 70;
        private const double trackColumnWidth = 245;
        private const double timeColumnWidth = 120;
        private const double artistColumnWidth = 165;
        private const double AlbumColumnWidth = 165;
        private const double sizeColumnWidth = 130;
        /// <summary>
        /// Control width below which columns keep their previous widths; any width above it is
        /// shared equally by the six columns.
        /// </summary>
        private const double MinListViewWidth = 900;

        /// <summary>
        /// Scroll viewer inside DataContainerListView, found once when the list first loads.
        /// </summary>
        private ScrollViewer scrollViewer = null;

        /// <summary>
        /// Scroll viewer inside VideoGridView, looked up on the first grid resize that can find it.
        /// </summary>
        private ScrollViewer gridScrollViewer = null;

        public ARVideoControl()
        {
            InitializeComponent();
        }

        #region UserControl事件

        /// <summary>
        /// Marks the control loaded, shows the search box and registers this control as the view
        /// model's viewControl. When a refresh is pending, IsDataLoading is set to Collapsed before
        /// Visible so the property really changes value even if it already held Visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;

            ProgramCaches.getInstence().SetSeachControlVisibility(true);

            if (this.DataContext is ARVideoViewModel)
            {
                ARVideoViewModel ARVideoVM = this.DataContext as ARVideoViewModel;
                if (ARVideoVM != null)
                {
                    ARVideoVM.viewControl = this;
                    if (ARVideoVM.IsRefreshData)
                    {
                        ARVideoVM.IsDataLoading = Visibility.Collapsed;
                        ARVideoVM.IsDataLoading = Visibility.Visible;
                    }
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;
            // The no-data and loading overlays always cover the whole control.
            noDataControl.Width = newWidth;
            noDataControl.Height = newHeight;

            LoadingControl.Width = newWidth;
            LoadingControl.Height = newHeight;



            // Example: a width of 1200 gives (1200 - 900) / 6 = 50, so the image column becomes
            // 120 and the track column 295. Below 900 the result is negative and the columns are
            // left unchanged.
            double averageWidth = (newWidth - MinListViewWidth) / 6;
            if (averageWidth >= 0)
            {
                SetListViewColumnWidth(averageWidth);
            }
        }
        #endregion

        /// <summary>
        /// Adds the same extra width to each of the six columns on top of its base width.
        /// </summary>
        private void SetListViewColumnWidth(double averageWidth)
        {
            imageColumn.Width = imageColumnWidth + averageWidth;
            trackColumn.Width = trackColumnWidth + averageWidth;
            timeColumn.Width = timeColumnWidth + averageWidth;
            artistColumn.Width = artistColumnWidth + averageWidth;
            AlbumColumn.Width = AlbumColumnWidth + averageWidth;
            sizeColumn.Width = sizeColumnWidth + averageWidth;
        }

        /// <summary>
        /// Ctrl+A marks every item selected, Delete and F5 go through IRefreshAndDel, and Return
        /// previews the selection. The Ctrl+A branch neither sets e.Handled nor updates the header
        /// check box.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (this.DataContext is ARVideoViewModel)
                {
                    ARVideoViewModel viewModel = this.DataContext as ARVideoViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.VideoList.Count > 0)
                        {
                            foreach (AndroidVideoDataModel back in viewModel.VideoList)
                            {
                                back.IsSelected = true;
                            }
                        }
                    }
                }
            }

            //Delete键
            if (e.Key == Key.Delete || e.Key == Key.F5)
            {
                // Delete and F5 share one branch; either key is marked handled only when the
                // DataContext implements IRefreshAndDel.
                if (this.DataContext is IRefreshAndDel)
                {
                    IRefreshAndDel refreshDelVM = this.DataContext as IRefreshAndDel;
                    if (refreshDelVM != null)
                    {
                        if (e.Key == Key.F5)
                        {
                            refreshDelVM.Refresh();
                        }
                        else
                        {
                            refreshDelVM.Delete();
                        }
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                // Return is marked handled whenever the DataContext is an ARVideoViewModel, but a
                // preview opens only when exactly one item is selected.
                ARVideoViewModel PDVM = this.DataContext as ARVideoViewModel;
                if (PDVM != null)
                {
                    List<AndroidVideoDataModel> selectedMedias = PDVM.VideoList.ToList().FindAll(p => p.IsSelected);
                    if (selectedMedias.Count == 1)
                    {
                        Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, selectedMedias[0]._apkVideoModel);
                    }
                    e.Handled = true;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//每次发生ItemsController绑定的ObverableCollection的集合变化，都会触发，而不是根据IsSelected是否改变
            // Before Loaded, or while the header check box is updating every item, list selection
            // events are ignored so they cannot overwrite the IsSelected values being set.
            if (!isLoaded || isAllChecking)
            {
                return;
            }
            // Copies only the selection delta into IsSelected: added items become true and removed
            // ones false. Items outside the delta keep their flags, so selections made by Ctrl+A
            // or the header box survive.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (AndroidVideoDataModel nitem in e.AddedItems)
                {
                    nitem.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (AndroidVideoDataModel item in e.RemovedItems)
                {
                    item.IsSelected = false;
                }
            }

            // After each change the header box and the toolbar buttons are recomputed from the
            // IsSelected flags.
            CheckSelectAllState();

            SetContextMenuTool();
        }

        /// <summary>
        /// Counts selected items and maps the count to a three-state box. With 10 items, 10
        /// selected gives true, 3 gives null (indeterminate) and 0 gives false. An empty list first
        /// yields true because 0 &gt;= 0, and the later check turns that into false.
        /// </summary>
        public void CheckSelectAllState()
        {
            bool? isSelectAll = null;
            int count = 0;

            ARVideoViewModel PDVM = this.DataContext as ARVideoViewModel;
            if (PDVM != null)
            {
                if (PDVM.VideoList == null) { return; }
                count = PDVM.VideoList.Count();
            }
            else
            {
                return;
            }
            int selCount = 0;
            PDVM.VideoList.ToList().ForEach(p =>
            {
                if (p.IsSelected) selCount++;
            });
            if (selCount >= count)
            {
                isSelectAll = true;
            }
            else if (selCount > 0)
            {//当数据设备选择的音乐数小于设备列表里的音乐数并且大于0时，设置全选复选框成三态
                isSelectAll = null;
            }
            else//否则任关闭选择框
            {
                isSelectAll = false;
            }
            if (_baseCheck != null)
            {
                _baseCheck.IsChecked = isSelectAll;
                if (selCount == 0 && count == 0)
                {
                    _baseCheck.IsChecked = false;
                }
            }
        }

        //点击Checkbox,CheckBox的IsChecked属性的改变 才 触发，点击其他地方或不点击弹出框，不触发
        //如果Ctrl+A不会触发，不是代码触发，而是Ctrl+A窗口交互操作触发
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // isAllChecking stays true during the loop and the Clear call, so the SelectionChanged
            // events they raise return early.
            if (!isAllChecking)
            {
                isAllChecking = true;
                CheckBox cb = sender as CheckBox;
                // An indeterminate (null) state counts as unchecked, so a click that leaves the
                // box at null deselects everything.
                bool isChecked = false;
                if (cb.IsChecked != null)
                {
                    isChecked = (bool)cb.IsChecked;
                }
                if (this.DataContext is ARVideoViewModel)
                {
                    ARVideoViewModel pdvm = this.DataContext as ARVideoViewModel;
                    if (pdvm != null && pdvm.VideoList != null)
                    {
                        for (int i = 0; i < pdvm.VideoList.Count; i++)
                        {
                            pdvm.VideoList[i].IsSelected = isChecked;
                        }

                        if (!isChecked)
                        {//如果全选按钮从选中变成取消，取消所有已选中的项目
                            // Unchecking also clears the ListView's own selection so highlighted
                            // rows match the cleared flags.
                            DataContainerListView.SelectedItems.Clear();
                        }

                        // With no items the box cannot stay checked and is forced back to false.
                        if (pdvm.VideoList.Count <= 0)
                        {
                            cb.IsChecked = false;
                        }
                        isAllChecking = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a reference to the header check box for CheckSelectAllState.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, so it reflects the current FileMenuList.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            CreateContextMenuItems(sender as ContextMenu);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // Direct cast: the clicked item's Tag must hold a DeviceDataViewModel. The value waits
            // in deviceDataVM for the ToIOSDevice action.
            deviceDataVM = (DeviceDataViewModel)(sender as MenuItem).Tag;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Runs the command named by the ToolButtonType in the clicked item's Tag. It does
            // nothing when no detail view model exists for the device's serial number.
            if (this.DataContext is ARVideoViewModel)
            {
                ARVideoViewModel ARVideoVM = this.DataContext as ARVideoViewModel;
                ARDetailBaseControlViewModel vm = this.GetDetailControlVM(ARVideoVM);
                if (vm == null)
                {
                    return;
                }
                MenuItem item = (sender as MenuItem);
                string tagText = item.Tag.ToString();
                if (item.Tag is ToolButtonType)
                {
                    ToolButtonType tooBtnType = (ToolButtonType)item.Tag;
                    switch (tooBtnType)
                    {
                        case ToolButtonType.Refresh:
                            vm.OnRefreshCommand();
                            break;
                        case ToolButtonType.Add:
                            vm.OnAddCommand();
                            break;
                        case ToolButtonType.ToPc:
                            vm.OnToPCCommand();
                            break;
                        case ToolButtonType.Delete:
                            vm.OnDeleteCommand();
                            break;
                        case ToolButtonType.ToiTunes:
                            vm.OnToiTunesCommand();
                            break;
                        case ToolButtonType.ToIOSDevice:

                            // Sending to an iOS device needs at least one selected item and a
                            // device picked through Item_Click; otherwise a localized alert is
                            // shown. The picked device is cleared after use, so each send needs a
                            // fresh pick.
                            if (ARVideoVM.GetSelectCount() > 0)
                            {
                                if (deviceDataVM != null)
                                {
                                    vm.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                                    deviceDataVM = null;
                                }
                                else
                                {
                                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                                }
                            }
                            else
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                            }
                            break;
                        default: break;
                    };
                }
            }
        }

        /// <summary>
        /// Looks up the detail view model by serial number through the cached main window view
        /// model. Returns null when the serial is empty or no main window view model is cached.
        /// ARVideoVM is dereferenced without a check, so callers must pass a non-null view model.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARVideoViewModel ARVideoVM)
        {
            string serialNumber = ARVideoVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowVM != null)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(serialNumber);
            }
            return null;
        }

        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only on the first load: finds the list's scroll viewer and subscribes to changes in
            // its Items, which an ItemCollection reports through INotifyCollectionChanged.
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
                    ((INotifyCollectionChanged)lv.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(ListViewItemsCount_Changed);
                }

            }
        }

        /// <summary>
        /// Every add, remove or reset of list items re-applies the current offset, updates the
        /// title list scroll bar and scrolls both the list and the grid back to the top.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            #region 这种处理当ScrollViewer就不是空的时候有效果
            if (scrollViewer != null) scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            #endregion

            UITools.SetTitleListViewScrollBar(DataContainerListView, true, 0);

            UITools.FindVisualChild<ScrollViewer>(DataContainerListView)?.ScrollToHome();
            UITools.FindVisualChild<ScrollViewer>(VideoGridView)?.ScrollToHome();

        }

        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Nothing is loaded when the list is empty, before Loaded, or while the view model is
            // refreshing. DataContext is cast without a null check.
            if (DataContainerListView.Items.Count == 0 || !isLoaded)
            {
                return;
            }

            ARVideoViewModel artist = this.DataContext as ARVideoViewModel;
            if (artist.IsRefreshData)
            {
                return;
            }

            // The wrap panel's children are only the item containers it has realized, so their
            // data contexts give roughly the visible range of videos.
            VirutalPanel.VirtualWrapPanel panel = UITools.FindVisualChild<VirutalPanel.VirtualWrapPanel>(VideoGridView);

            if (panel != null)
            {
                List<AndroidVideoDataModel> panelVideoList = new List<AndroidVideoDataModel>();
                if (Application.Current == null)
                {
                    return;
                }
                // The scroll event already runs on the UI thread, where Dispatcher.Invoke runs the
                // delegate at once, so the list is filled before the thumbnail load below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {

                        AndroidVideoDataModel p = (panel.Children[i] as ListViewItem).DataContext as AndroidVideoDataModel;
                        panelVideoList.Add(p);
                    }
                });
                LoadScrollArtWorkThumbnail(artist, panelVideoList);

            }
        }

        /// <summary>
        /// Loads thumbnails for a run of VideoList starting at the first realized item, with as
        /// many entries as were realized, cut at the list end. Example: 12 realized starting at
        /// index 30 of 50 loads 30 to 41; of 38 it loads 30 to 37. If the first item is not found,
        /// IndexOf returns -1, index -1 is skipped and indexes 0 to 10 load.
        /// </summary>
        private void LoadScrollArtWorkThumbnail(ARVideoViewModel pdvm, List<AndroidVideoDataModel> loadList)
        {
            if (loadList == null)
            {
                return;
            }

            int startIndex = 0;
            int loadNumbers = 0;
            if (loadList != null && loadList.Count > 0)
            {
                AndroidVideoDataModel lastLoadData = loadList[0];
                startIndex = pdvm.VideoList.IndexOf(lastLoadData);
                loadNumbers = loadList.Count;
            }

            loadArtworkList.Clear();

            if ((loadNumbers + startIndex) <= pdvm.VideoList.Count)
            {
                for (int i = startIndex; i < (loadNumbers + startIndex); i++)
                {
                    if (i >= 0)
                    {
                        AndroidVideoDataModel itunesVideoModel = pdvm.VideoList[i];
                        if (itunesVideoModel != null)
                        {
                            loadArtworkList.Add(itunesVideoModel);
                        }
                    }
                }
            }
            else
            {
                for (int i = startIndex; i < pdvm.VideoList.Count; i++)
                {
                    if (pdvm.VideoList.Count > i)
                    {
                        loadArtworkList.Add(pdvm.VideoList[i]);
                    }
                }
            }

            if (loadArtworkList != null && loadArtworkList.Count > 0)
            {
                pdvm.LoadArtWork(loadArtworkList);
            }

            // Empties the caller's list once its items have been copied into loadArtworkList.
            loadList.Clear();
        }

        /// <summary>
        /// Asks the view model to switch to the tile presentation.
        /// </summary>
        public void OnSwitchToImageView()
        {
            ARVideoViewModel pdvm = this.DataContext as ARVideoViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToTileViewMethod();
            }
        }

        /// <summary>
        /// Asks the view model to switch to the list presentation.
        /// </summary>
        public void OnSwitchToListView()
        {
            ARVideoViewModel pdvm = this.DataContext as ARVideoViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToGrieViewMethod();
            }
        }

        private void DataContainerListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so comparing its string with "True" tests whether the list
            // just became visible.
            if (e.NewValue.ToString() == "True")
            {
                UITools.SetTitleListViewScrollBar(DataContainerListView, true, 0);
            }
        }

        private void TitilView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list gets the full width of its container and its height minus 24.
            DataContainerListView.Height = e.NewSize.Height - 24;
            DataContainerListView.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Resizes the grid to its container and re-applies the grid's current scroll offset after
        /// the resize.
        /// </summary>
        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            VideoGridView.Height = e.NewSize.Height;
            VideoGridView.Width = e.NewSize.Width;
            if (gridScrollViewer == null)
            {
                gridScrollViewer = UITools.FindVisualChild<ScrollViewer>(VideoGridView);
            }
            if (gridScrollViewer != null)
            {
                gridScrollViewer.ScrollToVerticalOffset(gridScrollViewer.VerticalOffset);
            }
        }

        /// <summary>
        /// Recomputes the list's scroll bar on every scroll change.
        /// </summary>
        private void TitleListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //当子项等于一行时，不显示滚动条
            UITools.SetTitleListViewScrollBar(DataContainerListView, true, 0);
        }

        private void DataContainerListView_Drop(object sender, DragEventArgs e)
        {
            // Dropped files are passed to the shared drop helper.
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        private void PhotoPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The tile panel's new width goes to the view model so it can recompute its layout.
            ARVideoViewModel AIVuew = this.DataContext as ARVideoViewModel;
            if (AIVuew != null)
            {
                AIVuew.ResetSize(e.NewSize.Width);
            }
        }

        private void VideoGridView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element inherits its tile's DataContext, so a double-click anywhere
            // inside a tile previews that video; clicks elsewhere find no video model and do
            // nothing.
            FrameworkElement ele = e.OriginalSource as FrameworkElement;
            if (ele != null)
            {
                AndroidVideoDataModel selectedMedia = ele.DataContext as AndroidVideoDataModel;
                if (selectedMedia != null)
                {
                    Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, selectedMedia._apkVideoModel);
                }
            }
        }

        /// <summary>
        /// Switches the device toolbar between its Default buttons, when nothing is selected, and
        /// its Files buttons, when one or more items are selected.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARVideoViewModel ARVideoVM = this.DataContext as ARVideoViewModel;
            ARDetailBaseControlViewModel vm = ARVideoVM == null ? null : this.GetDetailControlVM(ARVideoVM);
            if (vm != null)
            {
                List<AndroidVideoDataModel> selectedMedias = ARVideoVM.VideoList.ToList().FindAll(p => p.IsSelected);

                if (selectedMedias == null || selectedMedias.Count == 0)
                {
                    vm.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (selectedMedias.Count > 1 || selectedMedias.Count == 1)
                {
                    vm.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }

            }
        }

        /// <summary>
        /// Rebuilds the menu from the detail view model's FileMenuList, skipping Setting. Each
        /// entry's Tag is its ToolButtonType, which MenuItem_Click switches on. The style comes
        /// from application resources and is null if the key is missing.
        /// </summary>
        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            ARVideoViewModel ARVideoVM = this.DataContext as ARVideoViewModel;
            ARDetailBaseControlViewModel vm = this.GetDetailControlVM(ARVideoVM);
            if (vm != null)
            {
                contextMenu.Items.Clear();
                for (int i = 0; i < vm.FileMenuList.Count; i++)
                {
                    ToolButtonModel item = vm.FileMenuList[i];
                    if (item.ToolBtnType == ToolButtonType.Setting)
                    {
                        continue;
                    }
                    MenuItem menuItem = new MenuItem() { Header = item.ToolBtnName, Tag = item.ToolBtnType, Style = Application.Current.TryFindResource("ListViewMenuItem") as Style };
                    menuItem.DataContext = item;
                    menuItem.Click += new RoutedEventHandler(MenuItem_Click);
                    contextMenu.Items.Add(menuItem);
                }
            }
        }
    }
}
