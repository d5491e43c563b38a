/*
 * Code-behind for a WPF user control that lists Android document items from the view model's
 * CompressList and keeps their IsSelected flags, a header select-all check box and a file toolbar
 * in step with each other. List selection, the select-all click and keyboard shortcuts all write
 * IsSelected, and each selection change then recomputes the select-all state and the toolbar
 * buttons. Context menu commands, refresh and toolbar changes go to a per-device detail view
 * model, which is looked up by the menu item's serial number through the ProgramCaches singleton.
 * The rest sizes the overlays and columns to the control, keeps the title scroll bar in step with
 * the list, hands dropped files to a helper and opens previews.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARCompressControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARCompressControl : UserControl
    {
        /// <summary>
        /// Set once the control has loaded; until then selection changes are not copied into the
        /// items.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// True while the select-all click is writing IsSelected on every item, so the selection
        /// events this causes are ignored rather than handled item by item.
        /// </summary>
        private bool isAllChecking = false;
        /// <summary>
        /// The header select-all check box, captured when it loads; it stays null until then, and
        /// state updates are skipped while it is null.
        /// </summary>
        public CheckBox _baseCheck;
        /// <summary>
        /// The device chosen from a context submenu item, held until the "toDevices" command uses
        /// it and then cleared.
        /// </summary>
        private DeviceDataViewModel deviceDataVM;

        /// <summary>
        /// Base column widths in device-independent pixels; any width beyond MinListViewWidth is
        /// shared equally on top of them.
        /// </summary>
        private const double trackColumnWidth = 510.0;
        private const double timeColumnWidth = 190.0;
        private const double sizeColumnWidth = 190.0;
        private const double MinListViewWidth = 900;
        bool isFirstLoad = true;

        public ARCompressControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            isLoaded = true;
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            if (this.DataContext is ARCompressViewModel)
            {
                ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;
                viewModel.viewControl = this;
                if (viewModel != null && viewModel.IsRefreshData)
                {
                    // Setting Collapsed and then Visible leaves the loading overlay visible, after
                    // first changing it to a different value.
                    viewModel.IsDataLoading = System.Windows.Visibility.Collapsed;
                    viewModel.IsDataLoading = System.Windows.Visibility.Visible;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;
            this.noDataControl.Width = newWidth;
            this.noDataControl.Height = newHeight;
            this.LoadingControl.Width = newWidth;
            this.LoadingControl.Height = newHeight;

            //根据视图宽度动态调整listView列的宽度
            double spaceWidth = newWidth - MinListViewWidth;
            // Example: a width of 1200 gives 300 spare, so 100 is added to each column (610, 290,
            // 290); below 900 the average is negative and the columns keep their last widths.
            double averageWidth = spaceWidth / 3;
            if (averageWidth >= 0)
            {
                SetListViewColumnWidth(averageWidth);
            }
        }

        private void SetListViewColumnWidth(double averageWidth)
        {
            this.trackColumn.Width = trackColumnWidth + averageWidth;
            this.timeColumn.Width = timeColumnWidth + averageWidth;
            this.sizeColumn.Width = sizeColumnWidth + averageWidth;
        }

        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+A marks every item selected but does not set Handled, so the key press still
            // reaches the list view.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var vm = this.DataContext as ARCompressViewModel;
                if (vm != null && vm.CompressList.Count > 0)
                    foreach (var item in vm.CompressList)
                    {
                        item.IsSelected = true;
                    }
            }
            if (e.Key == Key.Delete || e.Key == Key.F5)
            {
                // F5 and Delete work through the IRefreshAndDel interface, so any data context
                // that implements it gets these keys.
                var vm = this.DataContext as IRefreshAndDel;
                if (vm != null)
                {
                    if (e.Key == Key.F5)
                        vm.Refresh();
                    else
                        vm.Delete();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                var vm = this.DataContext as ARCompressViewModel;
                if (vm != null)
                {
                    // Enter opens a preview only when exactly one item is selected, yet the key is
                    // marked handled whenever the view model is present.
                    List<AndroidDocumentDataModel> preview_list = vm.CompressList.ToList().FindAll(p => p.IsSelected == true);
                    if (preview_list.Count == 1)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, preview_list[0]._documentM);
                    }
                    e.Handled = true;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored before Loaded and during a select-all click, when the item flags are already
            // being written directly.
            if (!isLoaded || isAllChecking)
                return;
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
            //修改全选checkBox 状态
            CheckSelectAllBoxState();

            SetContextMenuTool();
        }

        /// <summary>
        /// Sets the header box from the counts: with 5 items, 5 selected gives true, 2 gives null
        /// (indeterminate) and 0 gives false.
        /// </summary>
        public void CheckSelectAllBoxState()
        {
            bool? state = null;
            int count = 0;
            ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;
            if (viewModel != null)
            {
                if (viewModel.CompressList == null) return;
                count = viewModel.CompressList.Count();
            }
            else
                return;
            int selCount = 0;
            viewModel.CompressList.ToList().ForEach(p =>
            {
                if (p.IsSelected)
                    selCount++;
            });
            if (selCount >= count)
                state = true;
            else if (selCount > 0)
                state = null;
            else
                state = false;

            if (_baseCheck != null)
            {
                _baseCheck.IsChecked = state;
                // An empty list makes selCount >= count true, so this turns the box back to
                // unchecked when there are no items.
                if (selCount == 0 && count == 0)
                    _baseCheck.IsChecked = false;
            }
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!isAllChecking)
            {
                isAllChecking = true;
                CheckBox thisCheck = sender as CheckBox;
                bool isChecked = false;
                // An indeterminate box (no value) counts as unchecked, so clicking it deselects
                // every item.
                if (thisCheck.IsChecked.HasValue)
                    isChecked = thisCheck.IsChecked.Value;

                ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;

                if (viewModel != null && viewModel.CompressList != null)
                {
                    for (int i = 0; i < viewModel.CompressList.Count; i++)
                     {
                        viewModel.CompressList[i].IsSelected = isChecked;
                    }
                    // With no items, the box is forced back to unchecked so it cannot show a
                    // checked state over an empty list.
                    if (viewModel.CompressList.Count <= 0)
                    {
                        thisCheck.IsChecked = false;
                    }
                }
                isAllChecking = false;

            }
        }

        private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }

        private void ContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;
            var detailVM = GetDetailControlVM(viewModel);

            if (detailVM != null)
            {
                List<ToolButtonModel> fileMenuList = detailVM.FileMenuList.ToList();
                // The menu is rebuilt from the detail view model's file menu list each time it
                // opens, so it reflects the current toolbar entries.
                ListViewContextMenuManager.GetInstance().CreateMenuItem(sender, this, fileMenuList, true);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // A device submenu item carries its DeviceDataViewModel in Tag; it is stored here for
            // the following "toDevices" command.
            deviceDataVM = (DeviceDataViewModel)(sender as MenuItem).Tag;
        }

        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(this.DataContext is ARCompressViewModel))
                return;
            ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;
            var detailVM = GetDetailControlVM(viewModel);
            if (detailVM == null)
                return;

            // The MenuItem's Tag chooses the command; a tag matching no case does nothing.
            string tag = (sender as MenuItem).Tag.ToString();
            switch (tag)
            {
                case "refresh":
                    detailVM.OnRefreshCommand();
                    break;
                case "toiTunes":
                    detailVM.OnToiTunesCommand();
                    break;
                case "toDevices":
                    // "toDevices" needs both a selected list row and a device stored earlier by
                    // Item_Click; if either is missing an alert is shown and nothing is sent.
                    if (DataContainerListView.SelectedItem != null)
                    {
                        if (deviceDataVM != null)
                        {
                            detailVM.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                            // Cleared after use, so each transfer needs a fresh device choice.
                            deviceDataVM = null;
                        }
                        else
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                            return;
                        }
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                        return;
                    }
                    break;
            }
        }

        private void ItemCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Expects a non-null view model with menuItemModel set; it returns null when the serial
        /// number is empty or the main window view model is not yet available.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARCompressViewModel ARCompressVM)
        {
            string serialNo = ARCompressVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNo))
                return null;
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM != null)
            {
                return programCaches.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }
            return null;
        }

        private ScrollViewer scrollViewer;
        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree, so the flag
            // keeps the collection handler from being attached more than once.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView listView = sender as ListView;
                if (listView != null)
                {
                    // Caches the list's inner ScrollViewer for the item-change handler.
                    if (this.scrollViewer == null)
                        this.scrollViewer = UITools.FindVisualChild<ScrollViewer>(listView);
                    ((System.Collections.Specialized.INotifyCollectionChanged)listView.Items).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        /// <summary>
        /// Runs on every add, remove or reset of the list's items: it refreshes the title scroll
        /// bar and ends with the list scrolled to the top.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.scrollViewer != null)
                this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset);
            UITools.SetTitleListViewScrollBar(this.DataContainerListView);
            var verScroll = UITools.FindVisualChild<ScrollViewer>(this.DataContainerListView);
            if (verScroll != null)
            {
                verScroll.ScrollToHome();
            }
        }

        private void TitleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list view takes its size from the title view, so the two keep the same size.
            this.DataContainerListView.Height = e.NewSize.Height;
            this.DataContainerListView.Width = e.NewSize.Width;
        }

        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Any scroll, including horizontal, updates the title scroll bar so the header stays
            // aligned with the rows.
            UITools.SetTitleListViewScrollBar(this.DataContainerListView);
        }

        private void DataContainerListView_Drop(object sender, DragEventArgs e)
        {
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        private void DataContainerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement control;
            // Uses the DataContext of the clicked element, so double-clicking anywhere inside a
            // row previews that row's document, and clicks on elements without a document context
            // do nothing.
            if ((control = e.OriginalSource as FrameworkElement) != null)
            {
                AndroidDocumentDataModel document;
                if ((document = control.DataContext as AndroidDocumentDataModel) != null)
                {
                    PreviewHelper.GetInstance().PreviewFile(this, document._documentM);
                }
            }
        }

        /// <summary>
        /// Switches the detail toolbar between its default buttons when nothing is selected and its
        /// file buttons when one or more items are selected; it does nothing while the detail view
        /// model cannot be found.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARCompressViewModel viewModel = this.DataContext as ARCompressViewModel;
            var detailVM = viewModel == null ? null : GetDetailControlVM(viewModel);
            if (detailVM != null)
            {
                List<AndroidDocumentDataModel> selects = viewModel.CompressList.ToList().FindAll(p => p.IsSelected == true);
                if (selects == null || selects.Count == 0)
                {
                    detailVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                    return;
                }
                if (selects.Count > 1 || selects.Count == 1)
                {
                    detailVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }
            }
        }
    }
}
