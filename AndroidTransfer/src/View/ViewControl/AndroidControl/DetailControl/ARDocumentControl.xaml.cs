/*
 * Code-behind for a WPF user control that lists Android documents in a ListView with a header
 * select-all checkbox, a checkbox on each item and a context menu. Each interaction updates the
 * items' IsSelected or IsChecked flags on the ARDocumentViewModel in DataContext. It then
 * recomputes the header checkbox from IsAllItemCheck, so the ListView selection, the item flags
 * and the header stay consistent. While a header click is pushing its state to every item, the
 * isAllChecking flag makes SelectionChanged ignore the resulting events. Opening the context menu
 * picks a target device into deviceDataVM, which the "toDevices" action later hands to the detail
 * view model found by the device serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARDoucmentControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARDocumentControl : UserControl
    {
        #region ==========字段==========

        /// <summary>
        /// Stays false until UserControl_Loaded runs, so selection changes raised before the
        /// control is loaded do not touch the items' IsSelected flags; no shown code resets it to
        /// false.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// True only while CheckBox_Click is writing IsSelected to every item, so the
        /// SelectionChanged events this produces are skipped instead of being copied back one by
        /// one.
        /// </summary>
        private bool isAllChecking = false;

        /// <summary>
        /// The header checkbox, captured in CheckBox_Loaded; it is null until then, which is why
        /// every update of the header checks for null first.
        /// </summary>
        private CheckBox _baseCheck;

        /// <summary>
        /// Device chosen as the transfer target: set in ContextMenu_Opened when exactly one device
        /// is found, or by Item_Click when several are listed, and cleared after a "toDevices"
        /// action uses it.
        /// </summary>
        private DeviceDataViewModel deviceDataVM;

        // ListView 各列的宽度
        private const Double trackColumnWidth = 470;
        private const Double typeColumnWidth = 180;
        private const Double sizeColumnWidth = 180;
        private const Double timeColumnWidth = 190;
        /// <summary>
        /// The four base widths add up to 1020. Extra width beyond MinListViewWidth is split evenly
        /// over the columns: a width of 1400 gives (1400 - 1000) / 4 = 100, so the columns become
        /// 570, 280, 280 and 290.
        /// </summary>
        private const Double MinListViewWidth = 1000;

        #endregion

        #region ==========构造方法==========

        public ARDocumentControl()
        {
            InitializeComponent();
        }

        #endregion

        #region ==========事件处理==========

        /// <summary>
        /// 控件加载完毕时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The search control is made visible each time this page loads.
            ProgramCaches.getInstence().SetSeachControlVisibility(true);

            isLoaded = true;

            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null)
            {
                // 在切换过程中，恢复全选状态
                if (_baseCheck != null)
                {
                    // When the control is loaded again, for example after switching away and back,
                    // _baseCheck still holds the header from the earlier load, so its state is
                    // rebuilt from the current items.
                    _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
                }

                // 需要刷新时，重新触发载入
                if (aRDocumentVM.IsRefreshData)
                {
                    // Setting Collapsed first makes the following assignment of Visible a real
                    // change even when the value was already Visible, so the reload requested
                    // through IsRefreshData fires again.
                    aRDocumentVM.IsDataLoading = Visibility.Collapsed;
                    aRDocumentVM.IsDataLoading = Visibility.Visible;
                }
            }
            
            HomeMainViewModel homeMainVM = ProgramCaches.getInstence().MainWindowVM;
            if (homeMainVM != null)
            {
                homeMainVM.SetSearchControlVisibility(true);
            }
        }

        /// <summary>
        /// 控件大小改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Double newWidth = e.NewSize.Width;
            Double newHeight = e.NewSize.Height;

            // The empty-data view, the list and the loading view are all stretched to the full
            // control size and overlap in the same area.
            noDataControl.Width = newWidth;
            noDataControl.Height = newHeight;
            DataContainerListView.Width = newWidth;
            DataContainerListView.Height = newHeight;

            LoadingControl.Width = newWidth;
            LoadingControl.Height = newHeight;

            // 动态改版 ListView 的宽度
            Double remainWitdh = (newWidth - MinListViewWidth) / 4;
            // A width below 1000 gives a negative share; the columns are then left at their last
            // widths and never shrink below the base widths set here.
            if (remainWitdh >= 0)
            {
                SetListViewColumnWidth(remainWitdh);
            }
        }

        /// <summary>
        /// 设置视图上 Column 的宽度
        /// </summary>
        /// <param name="averageWidth">剩余宽度的平均值</param>
        private void SetListViewColumnWidth(Double averageWidth)
        {
            // Each column receives its fixed base width plus the same share of the leftover width.
            trackColumn.Width = trackColumnWidth + averageWidth;
            mimeTypeColumn.Width = typeColumnWidth + averageWidth;
            sizeColumn.Width = sizeColumnWidth + averageWidth;
            timeColumn.Width = timeColumnWidth + averageWidth;
        }

        /// <summary>
        /// 捕获键盘全选事件、重而设置选中状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A marks every item both checked and selected in the model. The event is not
            // marked handled, so it still reaches the ListView afterwards.
            if ((e.Key == Key.A) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
                if (aRDocumentVM != null && aRDocumentVM.DocumentList.Count > 0)
                {
                    //更新ListView的选中状态
                    foreach (var item in aRDocumentVM.DocumentList)
                    {
                        item.IsChecked = true;
                        item.IsSelected = true;
                    }
                    if (_baseCheck != null)
                    {
                        _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
                    }
                }
            }
        }

        /// <summary>
        /// 在Grid上单击时，取消对ListView的选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the grid background clears only IsSelected and leaves IsChecked
            // untouched. The header then reflects whatever IsAllItemCheck reports for that state.
            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null && aRDocumentVM.DocumentList.Count > 0)
            {
                //更新ListView的选中状态
                foreach (var item in aRDocumentVM.DocumentList)
                {
                    item.IsSelected = false;
                }
                if (_baseCheck != null)
                {
                    _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
                }
            }
        }

        /// <summary>
        /// Document 列表中的选中项改变时，更新文档数据集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataContainerListView_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Ignores events raised before loading, or while the header checkbox is applying its
            // state to all items.
            if(!isLoaded || isAllChecking)
            {
                return;
            }

            // Copies the ListView's selection delta onto the model, so IsSelected follows added
            // and removed rows.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = true;
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    (item as AndroidDocumentDataModel).IsSelected = false;
                }
            }

            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null)
            {
                if (_baseCheck != null)
                {
                    // The header is recomputed after every user-driven selection change.
                    _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
                }
            }
        }

        /// <summary>
        /// 列表头全选checkbox提交数据集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(Object sender, RoutedEventArgs e)
        {
            // Guards against re-entry while a select-all is already in progress.
            if (!isAllChecking)
            {
                isAllChecking = true;

                CheckBox theCheckBox = sender as CheckBox;

                Boolean isChecked = false;
                // An indeterminate (null) header state counts as unchecked, so all items get
                // deselected.
                if (theCheckBox.IsChecked != null)
                {
                    isChecked = theCheckBox.IsChecked.Value;
                }

                ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
                if (aRDocumentVM != null && aRDocumentVM.DocumentList != null)
                {
                    for (int i = 0; i < aRDocumentVM.DocumentList.Count; i++)
                    {
                        // Each assignment can raise SelectionChanged, which returns early because
                        // isAllChecking is set.
                        aRDocumentVM.DocumentList[i].IsSelected = isChecked;
                    }

                    if (!isChecked)
                    {
                        // When unchecking, the ListView's own selection is cleared as well;
                        // setting the model flags alone would leave rows highlighted.
                        DataContainerListView.SelectedItems.Clear();
                    }

                    // With an empty list the header cannot stay checked, so it is forced back to
                    // unchecked.
                    if (aRDocumentVM.DocumentList.Count <= 0)
                    {
                        theCheckBox.IsChecked = false;
                    }
                    isAllChecking = false;
                }
            }
        }

        /// <summary>
        /// 全选框初始化时，根据已有ListViewItem选中状态，初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores the header checkbox for later updates. With an empty list its initial state
            // is left as it is.
            _baseCheck = sender as CheckBox;

            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null && aRDocumentVM.DocumentList.Count > 0 && _baseCheck != null)
            {
                _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
            }
        }

        /// <summary>
        /// 右键菜单加载时发生。用于配置该右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opened(Object sender, RoutedEventArgs e)
        {
            // 文档详细页的右键菜单上，根据检测到的 iOS 设备，配置“到设备”菜单项
            if (this.DataContext is ARDocumentViewModel)
            {
                HomeMainViewModel homeMainVM = ProgramCaches.getInstence().MainWindowVM;
                if (homeMainVM == null)
                {
                    return;
                }
                if (homeMainVM.MenuTabControlVM == null)
                {
                    return;
                }

                // Devices come from getIOSDevice on the main window view model, and the result
                // decides how the "to device" submenu is filled.
                List<DeviceDataViewModel> deviceList = homeMainVM.getIOSDevice();

                // The submenu is rebuilt on every opening, so entries and click handlers from the
                // previous opening are dropped.
                toDeviceGridMenu.Items.Clear();

                if (deviceList != null && deviceList.Count > 0)
                {
                    // With several devices each entry carries its device in Tag, and the user
                    // picks one through Item_Click. With exactly one device it is chosen at once
                    // and no entries are added. With none, deviceDataVM keeps its previous value.
                    if (deviceList.Count > 1)
                    {
                        MenuItem item = null;
                        deviceList.ForEach(p =>
                        {
                            item = new MenuItem()
                            {
                                Header = p.DeviceName,
                                Tag = p
                            };
                            item.Click += Item_Click;
                            toDeviceGridMenu.Items.Add(item);
                        });
                    }
                    else
                    {
                        deviceDataVM = deviceList.First<DeviceDataViewModel>();
                    }
                }
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The device stored in the clicked entry's Tag becomes the transfer target.
            deviceDataVM = (DeviceDataViewModel)(sender as MenuItem).Tag;
        }

        /// <summary>
        /// 单项选中取消，触发全选更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null && aRDocumentVM.DocumentList.Count > 0 && _baseCheck != null)
            {
                _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
            }
        }

        /// <summary>
        /// 在Grid上松开鼠标时，更新全选框状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;
            if (aRDocumentVM != null && aRDocumentVM.DocumentList.Count > 0 && _baseCheck != null)
            {
                _baseCheck.IsChecked = aRDocumentVM.IsAllItemCheck();
            }
        }

        /// <summary>
        /// 右键菜单项的单击时，执行动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is ARDocumentViewModel))
            {
                return;
            }
            ARDocumentViewModel aRDocumentVM = this.DataContext as ARDocumentViewModel;

            ARDetailBaseControlViewModel detailControlVM = GetDetailControlVM(aRDocumentVM);
            if (detailControlVM == null)
            {
                return;
            }

            // The menu item's Tag selects the action: "refresh", "toiTunes" or "toDevices". Any
            // other tag does nothing.
            String actionType = (sender as MenuItem).Tag.ToString();
            switch (actionType)
            {
                case "refresh":
                    detailControlVM.OnRefreshCommand();
                    break;
                case "toiTunes":
                    detailControlVM.OnToiTunesCommand();
                    break;
                case "toDevices":
                    // A transfer needs a selected row and a chosen device; otherwise an alert with
                    // the matching localized message is shown.
                    if (DataContainerListView.SelectedItem != null)
                    {
                        if (deviceDataVM != null)
                        {
                            detailControlVM.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                            // Cleared after use, so the next transfer needs a device to be chosen
                            // again.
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
            }
        }

        /// <summary>
        /// 根据文档详情页，获取该详情页是哪个设备的
        /// </summary>
        /// <param name="ARDocumentVM"></param>
        /// <returns></returns>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARDocumentViewModel ARDocumentVM)
        {
            // The detail view model is looked up by the serial number of the device this page
            // belongs to. A null or empty serial, or no main window view model, yields null, and
            // MenuItem_Click then returns without acting.
            String deviceSerial = ARDocumentVM.menuItemModel.SerialNo;
            if (String.IsNullOrEmpty(deviceSerial))
            {
                return null;
            }

            ProgramCaches cache = ProgramCaches.getInstence();

            if (cache.MainWindowVM != null)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(deviceSerial);
            }
            return null;
        }

        #endregion
    }
}
