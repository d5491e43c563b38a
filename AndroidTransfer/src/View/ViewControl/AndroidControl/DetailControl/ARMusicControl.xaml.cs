/*
 * Code-behind for a WPF user control that shows a device's music list both as a column list and as
 * a tile grid, bound to an ARMusicViewModel through DataContext. Row selection is copied onto each
 * item's IsSelected flag. That flag drives a three-state header checkbox and the toolbar mode set
 * on a per-device detail view model, which is looked up by serial number. Keyboard shortcuts,
 * double-click and a context menu rebuilt on every opening pass refresh, import, export, delete
 * and preview actions to those view models. Scrolling the grid collects the items currently
 * realized and asks the view model to load their artwork.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.VirutalPanel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARMusicControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARMusicControl : UserControl
    {
        /// <summary>
        /// Set in UserControl_Loaded; selection and scroll handlers do nothing until then, so
        /// events raised while the control is being built are ignored.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Reusable buffer of items whose artwork is requested; LoadScrollArtWorkThumbnail clears
        /// and refills it on every call.
        /// </summary>
        private List<AndroidAudioDataModel> loadArtworkList = new List<AndroidAudioDataModel>();
        /// <summary>
        /// Ensures the CollectionChanged subscription in DataContainerListView_Loaded happens once,
        /// even if Loaded fires again after the control is re-shown.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// True while CheckBox_Click applies a bulk select or deselect, so
        /// DataContainerListView_SelectionChanged skips the events that bulk change raises.
        /// </summary>
        private bool isAllChecking = false;
        /// <summary>
        /// Header "select all" checkbox, captured by CheckBox_Loaded; it stays null until the
        /// column header template has loaded.
        /// </summary>
        public CheckBox _baseCheck = null;

        /// <summary>
        /// Target device picked from a context submenu; held until the Devices command uses it,
        /// then reset to null.
        /// </summary>
        private DeviceDataViewModel deviceDataVM;

       
        /// <summary>
        /// Base column widths; together they sum to 895, just under MinListViewWidth, and each
        /// grows by the same amount when the control is wider.
        /// </summary>
        private const double imageColumnWidth = 70;
        private const double trackColumnWidth = 245; 
        private const double timeColumnWidth = 120;
        private const double artistColumnWidth = 165;
        private const double AlbumColumnWidth = 165;
        private const double sizeColumnWidth = 130;

        /// <summary>
        /// Width below which columns keep their base widths (or the last widths applied); above it,
        /// the surplus is split six ways.
        /// </summary>
        private const double MinListViewWidth = 900;

        public ARMusicControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;

            // Makes the shared search box visible whenever this view is shown.
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            if (this.DataContext is ARMusicViewModel)
            {
                ARMusicViewModel medliaTabPage = this.DataContext as ARMusicViewModel;
                if (medliaTabPage != null)
                {
                    // Gives the view model a reference back to this control so it can call into
                    // the view.
                    medliaTabPage.viewControl = this;
                    if (medliaTabPage.IsRefreshData == true)
                    {
                        // Sets Collapsed first so that assigning Visible is always a change from a
                        // different value, and the loading indicator ends up shown while data is
                        // being refreshed.
                        medliaTabPage.IsDataLoading = Visibility.Collapsed;
                        medliaTabPage.IsDataLoading = Visibility.Visible;
                    }
                }
            }

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var _width = e.NewSize.Width;
            var _height = e.NewSize.Height;
            noDataControl.Width = _width;
            noDataControl.Height = _height;
            DataContainerListView.Width = _width;
            // The list sits below a 24-pixel header strip, so it gets the remaining height.
            DataContainerListView.Height = _height - 24;
            LoadingControl.Width = _width;
            LoadingControl.Height = _height;

            // Surplus width is shared equally among the six columns. Example: width 1200 gives
            // (1200 - 900) / 6 = 50, so the track column becomes 295 and all columns total 1195.
            double averageWidth = ((_width) - MinListViewWidth)/6;
            // A negative surplus (width under 900) leaves the widths as they are rather than
            // shrinking columns below their base.
            if (averageWidth >= 0)
                SetListViewColumnWidth(averageWidth);

        }

        /// <summary>
        /// Adds the same surplus to every column's base width; called only with a non-negative
        /// value.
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

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A marks every item selected in the view model; the event is not marked handled,
            // so the ListView can still process the key itself.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var audioVM = DataContext as ARMusicViewModel;
                if (audioVM != null)
                {
                    if (audioVM.AudioList.Count > 0)
                    {
                        foreach (var item in audioVM.AudioList)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }

            // Delete and F5 go through the IRefreshAndDel interface, so any view model that
            // implements it can handle them, not only ARMusicViewModel.
            if ((e.Key == Key.Delete) || (e.Key == Key.F5))
            {
                var detailVM = DataContext as IRefreshAndDel;
                if (detailVM != null)
                {
                    if (e.Key == Key.F5)
                    {
                        detailVM.Refresh();
                    }
                    else
                    {
                        detailVM.Delete();
                    }
                    e.Handled = true;
                    return;
                }
            }

            else if (e.Key == Key.Return)
            {
                var audioVM = DataContext as ARMusicViewModel;
                if (audioVM != null)
                {
                    // Preview opens only when exactly one item is selected; with none or several,
                    // Enter is still consumed and nothing happens.
                    var audios = audioVM.AudioList.ToList().FindAll(p => p.IsSelected == true);
                    if (audios.Count == 1)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, audios[0].Audiotrack);
                    }
                    e.Handled = true;
                }
            }
        }



        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void DataContainerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips events raised before load and during a header-checkbox bulk change, because
            // clearing SelectedItems there raises this event again.
            if (isLoaded == false || isAllChecking == true)
            {
                return;
            }

            // Copies the ListView's selection delta onto the models, so IsSelected stays the
            // single source that the header checkbox and toolbar read.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    (item as AndroidAudioDataModel).IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    (item as AndroidAudioDataModel).IsSelected = false;
                }
            }
            //////// 设置标题CheckBox的选择状态
            CheckSelactAllState();

            //右键菜单的状态更新
            SetContextMenuTool();
        }

        /// <summary>
        /// Computes the header checkbox state from the count of selected items: all selected gives
        /// true, some gives null (indeterminate), none gives false. Example: 10 items with 3
        /// selected gives null.
        /// </summary>
        public void CheckSelactAllState()
        {
            bool? IsChecked = new bool?();
            int totalCount = 0;

            var detailVM = this.DataContext as ARMusicViewModel;
            if (detailVM != null)
            {
                if (detailVM.AudioList == null)
                    return;
                totalCount = detailVM.AudioList.Count();
            }
            else
            {
                return;
            }

            var selCount = 0;
            detailVM.AudioList.ToList().ForEach(p => { if (p.IsSelected) { selCount += 1; } });

            // Uses >= so an empty list (0 of 0) first counts as all selected; the check below then
            // turns it back to unchecked.
            if (selCount >= totalCount)
            {
                IsChecked = true;
            }
            else if (selCount > 0)
            {
                IsChecked = null;
            }
            else
            {
                IsChecked = false;
            }

            if (_baseCheck != null)
            {
                _baseCheck.IsChecked = IsChecked;
                if (selCount == 0 && totalCount == 0)
                {
                    _baseCheck.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Applies the header checkbox to every item; isAllChecking blocks re-entry and stops the
        /// SelectionChanged handler from fighting the bulk update.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (isAllChecking == false)
            {
                isAllChecking = true;
                CheckBox cb = sender as CheckBox;
                bool isCheck = false;
                // The indeterminate state (null) is treated as unchecked, so clicking from a
                // partial selection clears all items.
                if (cb.IsChecked != null)
                {
                    isCheck = (bool)cb.IsChecked;
                }
                var detailViewModel = this.DataContext as ARMusicViewModel;
                if (detailViewModel != null && detailViewModel.AudioList != null)
                {
                    for (int i = 0; i < detailViewModel.AudioList.Count; i++)
                    {
                        detailViewModel.AudioList[i].IsSelected = isCheck;
                    }
                }
                if (!isCheck)
                {
                    // Only deselection clears the ListView's own selection; selecting all sets
                    // model flags only.
                    this.DataContainerListView.SelectedItems.Clear();
                }

                // With no items the checkbox is forced back to unchecked, so a click on an empty
                // list leaves it clear.
                if (detailViewModel.AudioList.Count <= 0)
                {
                    cb.IsChecked = false;
                }

                isAllChecking = false;
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }


        /// <summary>
        /// The menu is rebuilt on every opening so its entries match the current FileMenuList of
        /// the device's detail view model.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            CreateContextMenuItems(sender as ContextMenu);
        }
        /// <summary>
        /// keep the selected phone device for the menu click.
        /// 保留选择的设备，因为菜单点击的时候会清空选中项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The submenu item's Tag holds the chosen device; MenuItem_Click needs it later,
            // because clicking the menu clears the selected item.
            this.deviceDataVM = (DeviceDataViewModel)((MenuItem)sender).Tag;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            /// 确保数据正确
            if (!(this.DataContext is ARMusicViewModel))
            {
                return;
            }
            var mediaVM = this.DataContext as ARMusicViewModel;
            // Commands run on the per-device detail view model, not on the music view model;
            // nothing happens if that lookup fails.
            var detailBaseVM = GetDetailControlVM(mediaVM);
            if (detailBaseVM == null)
            {
                return;
            }
            var menu = sender as MenuItem;
            var tag = menu.Tag.ToString();
            // Tag is the ToolButtonType set in CreateContextMenuItems; tags of any other type fall
            // through without action.
            if (menu.Tag is ToolButtonType)
            {
                switch ((ToolButtonType)menu.Tag)
                {
                    case ToolButtonType.Refresh:
                        detailBaseVM.OnRefreshCommand();
                        break;
                    case ToolButtonType.Import:
                        detailBaseVM.OnAddCommand();
                        break;
                    case ToolButtonType.Devices:
                        // Sending to another device needs both a selected row and a device chosen
                        // via Item_Click; otherwise an alert explains what is missing.
                        if (this.DataContainerListView.SelectedItem != null)
                        {
                            if (this.deviceDataVM != null)
                            {
                                detailBaseVM.OnMenuTabSelectionDeviceChangedEvent(this.deviceDataVM);
                                // The chosen device is used once; a later Devices command needs a
                                // new pick.
                                this.deviceDataVM = null;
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
                    case ToolButtonType.Export:
                        detailBaseVM.OnToPCCommand();
                        break;
                    case ToolButtonType.Delete:
                        detailBaseVM.OnDeleteCommand();
                        break;
                    case ToolButtonType.iTunes:
                        detailBaseVM.OnToiTunesCommand();
                        break;
                }
                return;
            }
        }

        /// <summary>
        /// Resolves the detail view model through the main window view model, keyed by the device
        /// serial number; returns null when the serial is empty or no main window view model
        /// exists.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARMusicViewModel ARMusicVM)
        {
            string snKey = ARMusicVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(snKey))
            {
                return null;
            }

            ProgramCaches cache = ProgramCaches.getInstence();
            if (null != cache.MainWindowVM)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(snKey);
            }

            return null;
        }

        private void DataContainerListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            /////  update the images
            if (VideoGridView.Items.Count == 0 || !isLoaded)
            {
                return;
            }

            var detailVM = this.DataContext as ARMusicViewModel;
            if (detailVM.IsRefreshData)
            {
                // 在列表刷新过程中，禁止加载缩略图
                return;
            }
            // The wrap panel's Children are the realized containers, so the models gathered here
            // are roughly the items currently on screen.
            VirtualWrapPanel panel = UITools.FindVisualChild<VirtualWrapPanel>(VideoGridView);
            if (panel != null)
            {
                List<AndroidAudioDataModel> panelAudioList = new List<AndroidAudioDataModel>();
                if (Application.Current == null) return;
                // Invoke runs the loop synchronously, so panelAudioList is full before
                // LoadScrollArtWorkThumbnail is called.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        var item = panel.Children[i] as ListViewItem;
                        var model = item.DataContext as AndroidAudioDataModel;
                        panelAudioList.Add(model);
                    }
                });

                LoadScrollArtWorkThumbnail(detailVM, panelAudioList);
            }
        }

        /// <summary>
        /// Finds where the first realized item sits in AudioList and requests artwork for a run of
        /// the same length starting there. Example: 100 tracks, first realized at 40, 12 realized
        /// gives items 40 to 51.
        /// </summary>
        private void LoadScrollArtWorkThumbnail(ARMusicViewModel pdvm, List<AndroidAudioDataModel> loadList)
        {
            if (loadList == null)
            {
                return;
            }

            int index = 0;
            int pageCount = 0;
            if (null != loadList && loadList.Count > 0)
            {
                var photo = loadList[0];
                // IndexOf returns -1 when the item is not in AudioList; the loop below skips
                // negative indexes, so a run of 12 then covers items 0 to 10.
                index = pdvm.AudioList.IndexOf(photo);
                pageCount = loadList.Count;
            }
            loadArtworkList.Clear();
            // When the run would pass the end, it is cut at the last item. Example: start 95 with
            // 12 realized on 100 tracks gives items 95 to 99.
            if ((pageCount + index) <= pdvm.AudioList.Count)
            {
                for (int i = index; i < pageCount + index; i++)
                {
                    if (i < 0)
                    {
                        continue;
                    }
                    var photo = pdvm.AudioList[i];
                    if (photo != null)
                    {
                        loadArtworkList.Add(photo);
                    }
                }
            }
            else
            {
                for (int i = index; i < pdvm.AudioList.Count; i++)
                {
                    if (pdvm.AudioList.Count > i)
                        loadArtworkList.Add(pdvm.AudioList[i]);
                }
            }
            if (null != loadArtworkList && loadArtworkList.Count > 0)
            {
                pdvm.LoadArtWork(loadArtworkList);
            }
            // Empties the caller's list once its contents have been turned into requests.
            loadList.Clear();
        }

        public void OnSwitchToImageView()
        {
            var detailVM = this.DataContext as ARMusicViewModel;
            if (detailVM != null)
                detailVM.SwitchMediaViewToTileViewMethod();
        }
        public void OnSwitchToListView()
        {
            var detailVM = this.DataContext as ARMusicViewModel;
            if (detailVM != null)
                detailVM.SwitchMediaViewToGrieViewMethod();
        }

        /// <summary>
        /// Caches the list's ScrollViewer and hooks item-count changes only on the first load, so
        /// the handler is never attached twice.
        /// </summary>
        private void DataContainerListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
                ListView listView = sender as ListView;
                if (listView != null)
                {
                    if (this.scrollViewer == null)
                    {
                        this.scrollViewer = UITools.FindVisualChild<ScrollViewer>(listView);
                    }
                    ((INotifyCollectionChanged)listView.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(this.ListViewItemsCount_Changed);
                }
            }
        }

        private ScrollViewer scrollViewer;
        private ScrollViewer gridScrollViewer;
        /// <summary>
        /// After any change to the item collection, both the column list and the tile grid scroll
        /// back to the top, and the header scroll bar is re-synced.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.scrollViewer != null)
            {
                // Reapplies the current vertical offset before the scroll to home below.
                this.scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }
            UITools.SetTitleListViewScrollBar(this.DataContainerListView, true, 0);

            var listScrollViewer = UITools.FindVisualChild<ScrollViewer>(DataContainerListView);
            if (listScrollViewer != null)
            {
                listScrollViewer.ScrollToHome();
            }

            var gridScrollViewer = UITools.FindVisualChild<ScrollViewer>(VideoGridView);
            if (gridScrollViewer != null)
            {
                gridScrollViewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Keeps the grid the size of its host and reapplies the grid's current offset after the
        /// resize; the grid ScrollViewer is looked up once and cached.
        /// </summary>
        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            VideoGridView.Height = e.NewSize.Height;
            VideoGridView.Width = e.NewSize.Width;
            if (this.gridScrollViewer == null)
            {
                this.gridScrollViewer = UITools.FindVisualChild<ScrollViewer>(VideoGridView);
            }
            if (this.gridScrollViewer != null)
            {
                this.gridScrollViewer.ScrollToVerticalOffset(gridScrollViewer.VerticalOffset);
            }
        }
        private void TitleListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the header strip's scroll bar in step with the list whenever the list scrolls.
            UITools.SetTitleListViewScrollBar(this.DataContainerListView, true, 0);
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }
        ////调整大小
        private void PhotoPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The tile panel's new width is passed to the view model, which resizes the tile
            // layout from it.
            ARMusicViewModel pdvm = this.DataContext as ARMusicViewModel;
            if (pdvm != null)
                pdvm.ResetSize(e.NewSize.Width);
        }

        private void DataContainerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element;
            // OriginalSource is the inner element that was clicked; its inherited DataContext is
            // the row's audio model, so clicks on the header or empty space preview nothing.
            if ((element = e.OriginalSource as FrameworkElement) != null)
            {
                AndroidAudioDataModel audio;
                if ((audio = element.DataContext as AndroidAudioDataModel) != null)
                {
                    PreviewHelper.GetInstance().PreviewFile(this, audio.Audiotrack);
                }
            }
        }

        /// <summary>
        /// Picks the toolbar mode from the selection: no selected items gives the default tool set,
        /// one or more gives the file tool set.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARMusicViewModel mediaVM = this.DataContext as ARMusicViewModel;
            var detailBaseVM = mediaVM == null ? null : GetDetailControlVM(mediaVM);
            if (detailBaseVM != null)
            {
                var images = mediaVM.AudioList.ToList().FindAll(p => p.IsSelected == true);
                if (images == null || images.Count == 0)
                {
                    detailBaseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                    return;
                }
                if (images.Count > 1 || images.Count == 1)
                {
                    detailBaseVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                    return;
                }
            }
        }

        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            /// 确保数据正确
            ARMusicViewModel mediaVM = this.DataContext as ARMusicViewModel;
            var detailBaseVM = GetDetailControlVM(mediaVM);
            if (detailBaseVM == null)
            {
                return;
            }
            // Entries are created from the detail view model's FileMenuList, leaving out Setting;
            // each Tag carries the ToolButtonType that MenuItem_Click switches on.
            contextMenu.Items.Clear();
            for (int i = 0; i < detailBaseVM.FileMenuList.Count; i++)
            {
                var button = detailBaseVM.FileMenuList[i];
                if (button.ToolBtnType != ToolButtonType.Setting)
                {
                    var item = new MenuItem { Header = button.ToolBtnName, Tag = button.ToolBtnType, Style = Application.Current.TryFindResource("ListViewMenuItem") as Style };
                    item.DataContext = button;
                    item.Click += MenuItem_Click;
                    contextMenu.Items.Add(item);
                }
            }
        }
    }
}
