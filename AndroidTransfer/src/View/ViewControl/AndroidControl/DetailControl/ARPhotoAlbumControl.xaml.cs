namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    using AndroidTransfer.AttachBehavior.SelectionHelper;
    using AndroidTransfer.Controls;
    using AndroidTransfer.Model;
    using AndroidTransfer.Model.AndroidModel;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.Utilities.FilePreview;
    using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
    using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
    using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
    using AndroidTransfer.ViewModel.WindowViewModel;
    using AndroidTransfer.VirutalPanel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// ARPhotoAlbumControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARPhotoAlbumControl : UserControl
    {
        #region private member
#pragma warning restore CS0169

        private object loadlock = new object();
        private bool isAllChecking = false;


        /// <summary>
        /// Header select-all checkbox, captured in AllCheckBox_Loaded. It stays null until then, so
        /// every handler that updates it checks for null first.
        /// </summary>
        public CheckBox allCheckBox = null;
        /// <summary>
        /// Set at the end of UserControl_Loaded. Both scroll handlers return early while it is
        /// false, so thumbnail loading waits until the control has loaded.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Base widths of the five list-view columns; together they add up to 665.
        /// SetListViewColumnWidth adds the same extra width to each of them.
        /// </summary>
        private const double imageColumnWidth = 100.0;
        private const double nameColumnWidth = 160.0;
        private const double formatColumnWidth = 140.0;
        private const double timeColumnWidth = 150.0;
        private const double sizeColumnWidth = 115.0;
        /// <summary>
        /// Width the control must exceed before the columns grow. Any width above it is split
        /// equally among the five columns in UserControl_SizeChanged.
        /// </summary>
        private const double MinListViewWidth = 875;
        /// <summary>
        /// Target device for the ToDevice menu command. It is set when the context menu opens and
        /// finds exactly one other Android device, or when one of the device submenu items is
        /// clicked, and it is cleared once the command has used it.
        /// </summary>
        private DeviceDataViewModel deviceDataVM;
        /// <summary>
        /// ScrollViewer of the list view, looked up once on the first PhotoList_Loaded and reused
        /// by ListViewItemsCount_Changed.
        /// </summary>
        private ScrollViewer scrollViewer;
        /// <summary>
        /// ScrollViewer of the tile view, looked up lazily in GridView_SizeChanged the first time
        /// it can be found.
        /// </summary>
        private ScrollViewer gridScrollViewer;
        /// <summary>
        /// Reused buffer of photos queued for thumbnail loading. LoadPhotoThumbnail clears it at
        /// the start of every call before passing it to LoadPhoto2.
        /// </summary>
        List<AndroidPhotoDataModel> gridViewPhotoList = new List<AndroidPhotoDataModel>();

        #endregion

        public ARPhotoAlbumControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the shared search box and then marks the control as loaded, which lets the scroll
        /// handlers start requesting thumbnails.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {


            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            if (DataContext is ARPhotosViewModel)
            {
                ARPhotosViewModel pdvm = DataContext as ARPhotosViewModel;
                if (pdvm != null && pdvm.AllAPKDatas != null && pdvm.AllAPKDatas.Count > 0)
                {
                    var phoneAppInfo = pdvm.selectPhotoAlbumItem;
                }
            }
            isLoaded = true;
        }

        /// <summary>
        /// Sizes the child panels to the new control size. The photo area gets the width left after
        /// the album list, and the album list loses the add-album button's height plus a 20-pixel
        /// margin.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            noDataControl.Width = width;
            noDataControl.Height = height;
            this.PhotoViewList.Width = width - collectionList.ActualWidth;
            this.PhotoViewList.Height = height;
            this.collectionList.Height = height - AddAlbumBtn.ActualHeight - 20;
            this.LoadingControl.Width = width;
            this.LoadingControl.Height = height;
            // Example: at a width of 1125, (1125 - 875) / 5 = 50, so the image column becomes 150
            // and the name column 210. Below 875 the result is negative, and the columns keep
            // whatever widths they already had.
            double averageWidth = (width - MinListViewWidth) / 5;
            if (averageWidth >= 0)
            {
                SetListViewColumnWidth(averageWidth);
            }
        }

        /// <summary>
        /// Adds the same amount to each base width, so the differences between the columns stay
        /// fixed as the control grows.
        /// </summary>
        private void SetListViewColumnWidth(double averageWidth)
        {
            this.imageColumn.Width = imageColumnWidth + averageWidth;
            this.nameColumn.Width = nameColumnWidth + averageWidth;
            this.formatColumn.Width = formatColumnWidth + averageWidth;
            this.timeColumn.Width = timeColumnWidth + averageWidth;
            this.sizeColumn.Width = sizeColumnWidth + averageWidth;
        }

        /// <summary>
        /// Read by PhotoList_Loaded so that its one-time setup runs only once, since WPF can raise
        /// Loaded more than once for the same element.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Handles a change of album in collectionList: both views go back to the top, the album is
        /// recorded on the view model, its photos are shown, and the search state is reset.
        /// </summary>
        private void collectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (DataContext is ARPhotosViewModel)
            {
                // Runs before the album switch, so the new album's photos start at the top in both
                // views.
                ReSetScrollOffset();

                PhotoAlbumModel dataModel = collectionList.SelectedItem as PhotoAlbumModel;
                if (dataModel != null)
                {
                    ARPhotosViewModel vm = DataContext as ARPhotosViewModel;
                    // The chosen album is stored as the view model's current one before
                    // SwitchAlbumPhoto is asked to show its photos.
                    vm.selectPhotoAlbumItem = dataModel;
                    vm.SwitchAlbumPhoto(dataModel);
                    //搜索字段置空 切换媒体库重新搜索
                    ProgramCaches.getInstence().SetSearchControlText("");
                    // Called after the shared search text has been set to empty, so the new search
                    // state starts with no search term.
                    vm.InitSearch();
                }
            }
        }

        /// <summary>
        /// 刷新列表时滚动条回到顶部
        /// </summary>
        public void ReSetScrollOffset()
        {
            ScrollViewer scrollViewer = null;
            // FindVisualChild can return null for either list, so each view's scroll position is
            // reset only when its ScrollViewer is found.
            scrollViewer = UITools.FindVisualChild<ScrollViewer>(PhotoViewList);
            if (scrollViewer != null)
            {

                scrollViewer.ScrollToVerticalOffset(0);
            }

            scrollViewer = UITools.FindVisualChild<ScrollViewer>(PhotoList);
            if (scrollViewer != null)
            {

                scrollViewer.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Tile-view scroll handler. It returns early when there are no items, before Loaded, or
        /// while the view model's IsRefreshLoad is set. Otherwise it collects the photos behind the
        /// containers the VirtualWrapPanel currently holds and passes them to LoadPhotoThumbnail.
        /// </summary>
        private void PhotoGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (PhotoViewList.Items.Count == 0 || !isLoaded)
            {
                return;
            }

            ARPhotosViewModel pdvm = DataContext as ARPhotosViewModel;
            //滚动加载图源
            if (pdvm.IsRefreshLoad)
            {
                return;
            }
            VirtualWrapPanel panel = UITools.FindVisualChild<VirtualWrapPanel>(PhotoViewList);
            if (panel != null)
            {
                List<AndroidPhotoDataModel> panelPhotoVM = new List<AndroidPhotoDataModel>();
                if (Application.Current == null)
                {
                    return;
                }
                // Dispatcher.Invoke blocks until the loop has finished, so panelPhotoVM is
                // complete before LoadPhotoThumbnail reads it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        // Each realized ListViewItem's DataContext is the photo it displays.
                        // Children are read in panel order, so the first entry is the first
                        // realized photo.
                        AndroidPhotoDataModel p = (panel.Children[i] as ListViewItem).DataContext as AndroidPhotoDataModel;
                        panelPhotoVM.Add(p);
                    }
                });
                LoadPhotoThumbnail(pdvm, panelPhotoVM);
            }
        }


        /// <summary>
        /// Maps the realized photos back to a range of PhotosInAlbum: the range starts at the index
        /// of the first realized photo and spans as many items as were realized. Photos in that
        /// range that still need loading are then passed to LoadPhoto2.
        /// </summary>
        private void LoadPhotoThumbnail(ARPhotosViewModel pdvm, List<AndroidPhotoDataModel> panelPhotoVM)
        {
            if (panelPhotoVM == null)
            {
                return;
            }
            int firstIndex = 0, count = 0;
            if (panelPhotoVM != null && panelPhotoVM.Count > 0)
            {
                AndroidPhotoDataModel item = panelPhotoVM[0];
                // IndexOf returns -1 when the first realized photo is not in PhotosInAlbum. The i
                // >= 0 check below skips such negative indexes.
                firstIndex = pdvm.PhotosInAlbum.IndexOf(item);
                count = panelPhotoVM.Count;
            }

            // The buffer is emptied on every call, so each request covers only the currently
            // realized range.
            gridViewPhotoList.Clear();
            // Example: 20 realized photos starting at index 40 of 100. Since 60 <= 100, indexes 40
            // to 59 are visited, and only photos with IsDownloadSuccess false are queued.
            if (count + firstIndex <= pdvm.PhotosInAlbum.Count)
            {
                for (int i = firstIndex; i < count + firstIndex; i++)
                {
                    if (i >= 0)
                    {
                        AndroidPhotoDataModel photoTemp = pdvm.PhotosInAlbum[i];
                        if (photoTemp != null && !photoTemp.IsDownloadSuccess)
                        {
                            gridViewPhotoList.Add(photoTemp);
                        }
                    }
                }
            }
            else
            {
                // When the range would run past the end, every photo from firstIndex to the end is
                // queued without the IsDownloadSuccess filter. Example: firstIndex 90 and count 20
                // in a 100-photo album gives 110 > 100, so indexes 90 to 99 are queued.
                for (int i = firstIndex; i < pdvm.PhotosInAlbum.Count; i++)
                {
                    if (pdvm.PhotosInAlbum.Count > i)
                    {
                        gridViewPhotoList.Add(pdvm.PhotosInAlbum[i]);
                    }
                }
            }

            if (gridViewPhotoList != null && gridViewPhotoList.Count > 0)
            {
                // LoadPhoto2 is only called when at least one photo has been queued.
                pdvm.LoadPhoto2(gridViewPhotoList);
            }

            panelPhotoVM.Clear();
        }

        private void PhotoList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }




        /// <summary>
        /// Public switch to the tile view. It tells the view model to change layout, clears its
        /// isListView flag, and then refreshes the header checkbox from CheckAllCheckBox.
        /// </summary>
        public void OnSwitchToImageView()
        {
            ARPhotosViewModel pdvm = DataContext as ARPhotosViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToTileViewMethod();
                pdvm.isListView = false;
            }
            if (allCheckBox != null)
            {
                allCheckBox.IsChecked = pdvm.CheckAllCheckBox();
            }
        }

        /// <summary>
        /// Public switch to the list view, the counterpart of OnSwitchToImageView. It sets
        /// isListView to true after changing the layout and then refreshes the header checkbox.
        /// </summary>
        public void OnSwitchToListView()
        {
            ARPhotosViewModel pdvm = DataContext as ARPhotosViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToGrieViewMethod();
                pdvm.isListView = true;
            }

            if (allCheckBox != null)
            {
                allCheckBox.IsChecked = pdvm.CheckAllCheckBox();
            }
        }

        /// <summary>
        /// Click handler for the photo context-menu items. Each item's Tag holds a ToolButtonType
        /// that picks the command to run on the device's detail view model, except ShowHide, which
        /// goes to the photo view model. Tags that are not a ToolButtonType, and types with an
        /// empty case or no case, do nothing.
        /// </summary>
        private void PhotoListView_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ARPhotosViewModel))
            {
                return;
            }

            ARPhotosViewModel pVM = DataContext as ARPhotosViewModel;
            ARDetailBaseControlViewModel vm = GetDetailControlVM(pVM);
            if (vm == null)
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            menuItem.Tag.ToString();
            object tag = menuItem.Tag;
            if (tag != null)
            {
                if (tag is ToolButtonType)
                {
                    ToolButtonType type = (ToolButtonType)tag;
                    switch (type)
                    {
                        case ToolButtonType.DeleteApk:
                        case ToolButtonType.InstallApk:
                        case ToolButtonType.Docs_AddFile:
                        case ToolButtonType.Docs_Export:
                        case ToolButtonType.Docs_Delete:
                            break;
                        case ToolButtonType.Refresh:
                            vm.OnRefreshCommand();
                            break;
                        case ToolButtonType.ToPC:
                            vm.OnToPCCommand();
                            break;
                        case ToolButtonType.ToDevice:
                            // ToDevice needs a selected tile and a target device chosen when the
                            // menu opened or from its submenu. The target is cleared after one
                            // use, so the next transfer needs a fresh choice.
                            if (PhotoViewList.SelectedItem != null)
                            {
                                if (deviceDataVM != null)
                                {
                                    vm.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                                    deviceDataVM = null;
                                }
                                else
                                {
                                    // Reached when an item is selected but no target device has
                                    // been chosen; an alert is shown instead of the transfer.
                                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                                }
                            }
                            else
                            {
                                // Reached when nothing is selected in the tile view; a
                                // selection-tip alert is shown.
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                            }
                            break;
                        case ToolButtonType.AddApple:
                            vm.OnAddCommand();
                            break;

                        case ToolButtonType.Delete:
                            vm.OnDeleteCommand();
                            break;

                        case ToolButtonType.ShowHide:
                            pVM.HideShow(null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the detail view model for this control's device by asking the main window view
        /// model with the device serial. It returns null when the serial is empty or no main window
        /// view model is set, and every caller stops when it gets null.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARPhotosViewModel photoVM)
        {

            string serialNo = photoVM.menuItemModel.SerialNo;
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

        private void InnerBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AndroidPhotoDataModel photoDataModel = (sender as Border).DataContext as AndroidPhotoDataModel;
                //双击预览暂时没什么作用
                if ((DataContext as ARPhotosViewModel).PhotosInAlbum != null)
                {
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts, handled in the tunnelling preview phase so they run before the child
        /// lists see the key. Ctrl+A checks every photo, Delete and F5 go through IRefreshAndDel,
        /// and Enter previews a single selected photo.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A sets IsChecked on every photo but does not mark the event handled, so the key
            // still reaches the focused list afterwards.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ARPhotosViewModel viewModel = this.DataContext as ARPhotosViewModel;
                if (viewModel != null && viewModel.PhotosInAlbum.Count > 0)
                {
                    foreach (AndroidPhotoDataModel media in viewModel.PhotosInAlbum)
                    {
                        media.IsChecked = true;
                    }
                }
                if (allCheckBox != null)
                {
                    allCheckBox.IsChecked = viewModel.CheckAllCheckBox();
                }
            }
            // Delete and F5 only act when the DataContext implements IRefreshAndDel. In that case
            // the key is marked handled and the method returns.
            if (e.Key == Key.Delete || e.Key == Key.F5)
            {
                IRefreshAndDel pVM = this.DataContext as IRefreshAndDel;
                if (pVM != null)
                {
                    if (e.Key == Key.F5)
                    {
                        pVM.Refresh();
                    }
                    else
                    {
                        pVM.Delete();
                    }
                    e.Handled = true;
                    return;
                }
            }
            // Enter opens a preview only when exactly one photo has IsSelected. With zero or
            // several selected, the key is still marked handled and goes no further.
            if (e.Key == Key.Enter)
            {
                //等同于调用预览事件
                ARPhotosViewModel pVM = this.DataContext as ARPhotosViewModel;
                if (pVM != null)
                {
                    // ToList takes a snapshot of the collection so that List.FindAll can filter
                    // it.
                    List<AndroidPhotoDataModel> medias = pVM.PhotosInAlbum.ToList().FindAll(p =>
                    {
                        return p.IsSelected;
                    });
                    if (medias.Count == 1)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, medias[0]._photoModel);
                    }
                    e.Handled = true;
                }
            }

        }



        /// <summary>
        /// 取消所选中媒体文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ARPhotosViewModel pVM = this.DataContext as ARPhotosViewModel;
            if (e.OriginalSource != null)
            {
                // Only a click whose original source is the ScrollViewer itself, and not an
                // element inside it, clears the selection.
                if (e.OriginalSource is ScrollViewer)
                {
                    if (pVM != null && pVM.PhotosInAlbum.Count > 0)
                    {
                        for (int i = 0; i < pVM.PhotosInAlbum.Count; i++)
                        {
                            // Clears both IsSelected and IsChecked on every photo and resets
                            // IsAllChecked, so the view model and both views agree that nothing is
                            // selected.
                            pVM.PhotosInAlbum[i].IsSelected = false;
                            pVM.PhotosInAlbum[i].IsChecked = false;
                            pVM.IsAllChecked = false;
                        }
                    }

                    if (allCheckBox != null)
                    {
                        allCheckBox.IsChecked = pVM.CheckAllCheckBox();
                    }
                }
            }
        }

        /// <summary>
        /// Header checkbox click. IsAllCheckedEvent first lets the view model update its check
        /// state, and CheckAllCheckBox then decides whether every photo is added to or removed from
        /// both lists' SelectedItems. The header checkbox ends up showing that same value.
        /// </summary>
        private void AllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARPhotosViewModel viewModel = this.DataContext as ARPhotosViewModel;
            if (viewModel != null && viewModel.PhotosInAlbum != null && viewModel.PhotosInAlbum.Count > 0)
            {
                viewModel.IsAllCheckedEvent();
                bool isCheck = viewModel.CheckAllCheckBox().Value;
                foreach (AndroidPhotoDataModel media in viewModel.PhotosInAlbum)
                {
                    if (isCheck)
                    {
                        // Adding to SelectedItems raises the lists' SelectionChanged handlers,
                        // which mirror the item into the other list. The Contains checks here and
                        // in those handlers stop the same item from being added twice.
                        if (!PhotoViewList.SelectedItems.Contains(media))
                        {
                            PhotoViewList.SelectedItems.Add(media);
                        }
                        if (!PhotoList.SelectedItems.Contains(media))
                        {
                            PhotoList.SelectedItems.Add(media);
                        }
                    }
                    else
                    {
                        if (PhotoViewList.SelectedItems.Contains(media))
                        {
                            PhotoViewList.SelectedItems.Remove(media);
                        }
                        if (PhotoList.SelectedItems.Contains(media))
                        {
                            PhotoList.SelectedItems.Remove(media);
                        }
                    }
                }
                if (allCheckBox != null && viewModel != null)
                {
                    allCheckBox.IsChecked = isCheck;
                }
            }
        }

        /// <summary>
        /// Captures the header checkbox when its template loads, so that the other handlers can
        /// update it, and initialises its state from the view model.
        /// </summary>
        private void AllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            allCheckBox = sender as CheckBox;
            ARPhotosViewModel viewModel = this.DataContext as ARPhotosViewModel;
            if (allCheckBox != null && viewModel != null)
            {
                allCheckBox.IsChecked = viewModel.CheckAllCheckBox();
            }
        }

        /// <summary>
        /// Mirrors list-view selection changes. Each added photo gets IsSelected set to true and is
        /// added to both lists' SelectedItems if it is missing there, and each removed photo gets
        /// the reverse. The header checkbox and the toolbar buttons are refreshed afterwards.
        /// </summary>
        private void PhotoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ARPhotosViewModel viewModel = this.DataContext as ARPhotosViewModel;
            //此处享用getter方法来获取当前界面尚未加载铺满的数据集合    
            if (viewModel != null && viewModel.PhotosInAlbum == null)
            {
                return;
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object addedItem in e.AddedItems)
                {
                    AndroidPhotoDataModel p = addedItem as AndroidPhotoDataModel;
                    p.IsSelected = true;
                    //同步选中数据
                    if (!PhotoViewList.SelectedItems.Contains(addedItem))
                    {
                        PhotoViewList.SelectedItems.Add(addedItem);
                    }
                    if (!PhotoList.SelectedItems.Contains(addedItem))
                    {
                        PhotoList.SelectedItems.Add(addedItem);
                    }
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object removedItem in e.RemovedItems)
                {
                    AndroidPhotoDataModel p = removedItem as AndroidPhotoDataModel;
                    p.IsSelected = false;
                    //同步选中数据
                    if (PhotoViewList.SelectedItems.Contains(removedItem))
                    {
                        PhotoViewList.SelectedItems.Remove(removedItem);
                    }
                    if (PhotoList.SelectedItems.Contains(removedItem))
                    {
                        PhotoList.SelectedItems.Remove(removedItem);
                    }
                }
            }
            if (allCheckBox != null)
            {
                allCheckBox.IsChecked = viewModel.CheckAllCheckBox();
            }
            SetContextMenuTool();
        }

        private void PhotoViewList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionHelper._isStartDragItem)
            {

            }
        }
        /// <summary>
        /// 右键菜单显示时创建菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Both device submenus are emptied every time the menu opens, so the items added below
            // reflect the devices present at that moment.
            toDeviceGridMenu.Items.Clear();
            toDeviceTitleMenu.Items.Clear();
            // When the DataContext is not an ARPhotosViewModel, the whole menu is rebuilt from the
            // detail view model's FileMenuList instead.
            ARPhotosViewModel pVM = this.DataContext as ARPhotosViewModel;

            ContextMenu menu = sender as ContextMenu;
            if (pVM != null)
            {

                HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                List<DeviceDataViewModel> vms = null;
                if (mainVM == null)
                {
                    return;
                }
                if (mainVM.MenuTabControlVM == null)
                {
                    return;
                }
                // Returns the Android devices other than the one whose serial this control shows.
                vms = mainVM.MenuTabControlVM.GetOtherAndroidDeviceDataVM(pVM.menuItemModel.SerialNo);
                if (vms != null && vms.Count > 0)
                {


                    // With two or more other devices, one submenu item per device is added under
                    // toDeviceGridMenu, tagged with that device's view model. With exactly one,
                    // that device becomes the target at once and no submenu items are added.
                    if (vms.Count > 1)
                    {
                        MenuItem item = null;
                        vms.ForEach(p =>
                        {
                            item = new MenuItem()
                            {
                                Header = p.DeviceName,
                                Tag = p
                            };
                            // Item_Click stores the device the user picks, which the ToDevice
                            // command then reads.
                            item.Click += Item_Click;
                            toDeviceGridMenu.Items.Add(item);
                        });

                    }
                    else
                    {
                        deviceDataVM = vms.First();
                    }

                }
            }
            else
            {
                CreateContextMenuItems(menu);
            }
        }

        /// <summary>
        /// Stores the clicked submenu's device as the target for the next ToDevice command.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            deviceDataVM = (sender as MenuItem).Tag as DeviceDataViewModel;
        }


    

        /// <summary>
        /// Per-photo checkbox click; the header checkbox is recomputed from the view model's
        /// current check state.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARPhotosViewModel viewModel = this.DataContext as ARPhotosViewModel;
            if (viewModel != null && allCheckBox != null)
            {
                allCheckBox.IsChecked = viewModel.CheckAllCheckBox();
            }
        }

        /// <summary>
        /// Stops the view model's image-loading thread when the control leaves the visual tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ARPhotosViewModel pmdvm = DataContext as ARPhotosViewModel;
            if (pmdvm != null)
            {
                pmdvm.StopLoadImageThread();
            }
        }

        /// <summary>
        /// Tile-view counterpart of PhotoList_SelectionChanged. It drives IsChecked instead of
        /// IsSelected and only touches items that are photos, but mirrors the selection into both
        /// lists in the same way. It refreshes the toolbar but not the header checkbox.
        /// </summary>
        private void PhotoGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                foreach (object addedItem in e.AddedItems)
                {
                    if (addedItem is AndroidPhotoDataModel)
                    {
                        (addedItem as AndroidPhotoDataModel).IsChecked = true;
                    }
                    if (!PhotoViewList.SelectedItems.Contains(addedItem))
                    {
                        PhotoViewList.SelectedItems.Add(addedItem);
                    }
                    if (!PhotoList.SelectedItems.Contains(addedItem))
                    {
                        PhotoList.SelectedItems.Add(addedItem);
                    }
                }
            }

            if (e.RemovedItems != null)
            {
                foreach (object removedItem in e.RemovedItems)
                {
                    if (removedItem is AndroidPhotoDataModel)
                    {
                        (removedItem as AndroidPhotoDataModel).IsChecked = false;
                    }
                    if (PhotoViewList.SelectedItems.Contains(removedItem))
                    {
                        PhotoViewList.SelectedItems.Remove(removedItem);
                    }
                    if (PhotoList.SelectedItems.Contains(removedItem))
                    {
                        PhotoList.SelectedItems.Remove(removedItem);
                    }
                }
            }
            SetContextMenuTool();
        }
        #region ScrollViewer

        /// <summary>
        /// On the first Loaded only, caches the list's ScrollViewer and subscribes to changes in
        /// its Items collection. isFirstLoad stops the handler from being attached more than once.
        /// </summary>
        private void PhotoList_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView listView = sender as ListView;
                if (listView != null)
                {
                    if (scrollViewer == null)
                    {
                        scrollViewer = UITools.FindVisualChild<ScrollViewer>(listView);
                    }
                    ((INotifyCollectionChanged)listView.Items).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        /// <summary>
        /// Runs whenever the list view's items change. It resets the title list's scroll bar
        /// through UITools and scrolls both views back to the top.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }
            UITools.SetTitleListViewScrollBar(PhotoList, true, 0);
            ScrollViewer photoViewScrollViewer = UITools.FindVisualChild<ScrollViewer>(PhotoViewList);
            if (photoViewScrollViewer != null)
            {
                photoViewScrollViewer.ScrollToHome();
            }
            ScrollViewer photoScrollViewer = UITools.FindVisualChild<ScrollViewer>(PhotoList);
            if (photoScrollViewer != null)
            {
                photoScrollViewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Makes the list view fill its container whenever the container is resized.
        /// </summary>
        private void TitleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PhotoList.Height = e.NewSize.Height;
            PhotoList.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Makes the tile view fill its container and looks up its ScrollViewer on first use,
        /// keeping it for later resizes.
        /// </summary>
        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PhotoViewList.Height = e.NewSize.Height;
            PhotoViewList.Width = e.NewSize.Width;
            if (gridScrollViewer == null)
            {
                gridScrollViewer = UITools.FindVisualChild<ScrollViewer>(PhotoViewList);
            }
            if (gridScrollViewer != null)
            {
                gridScrollViewer.ScrollToVerticalOffset(gridScrollViewer.VerticalOffset);
            }
        }

        /// <summary>
        /// List-view counterpart of PhotoGridView_ScrollChanged: it reads the
        /// VirtualizingStackPanel's realized items to request thumbnails and also refreshes the
        /// header checkbox. SetTitleListViewScrollBar runs on every call, before any of the early
        /// returns.
        /// </summary>
        private void TitleListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UITools.SetTitleListViewScrollBar(this.PhotoList, true, 0);
            if (PhotoList.Items.Count == 0 || !isLoaded)
            {
                return;
            }

            ARPhotosViewModel pdvm = DataContext as ARPhotosViewModel;
            //滚动加载图源
            if (pdvm.IsRefreshLoad)
            {
                return;
            }
            VirtualizingStackPanel panel = UITools.FindVisualChild<VirtualizingStackPanel>(PhotoList);
            if (panel != null)
            {
                List<AndroidPhotoDataModel> panelPhotoVM = new List<AndroidPhotoDataModel>();
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        AndroidPhotoDataModel p = (panel.Children[i] as ListViewItem).DataContext as AndroidPhotoDataModel;
                        panelPhotoVM.Add(p);
                    }
                });
                LoadPhotoThumbnail(pdvm, panelPhotoVM);
            }
            if (allCheckBox != null)
            {
                allCheckBox.IsChecked = pdvm.CheckAllCheckBox();
            }

        }


        #endregion


        /// <summary>
        /// Files dropped on the album list are handed to the FileDropHelper instance.
        /// </summary>
        private void collectionList_Drop(object sender, DragEventArgs e)
        {
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        /// <summary>
        /// Passes the panel's new width to the view model, which resizes the photos so the list
        /// layout can fill the row.
        /// </summary>
        private void PhotoPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ARPhotosViewModel photoDataVM = this.DataContext as ARPhotosViewModel;
            if (photoDataVM != null)
            {
                //因为list模式是stackpanel 排列方式竖着的不是wrappanel，所以要提前计算self的宽度来使图片平铺
                photoDataVM.ReSetPhotoSize(e.NewSize.Width);
            }
        }


        /// <summary>
        /// Click handler for the album context menu. Refresh goes through the device's detail view
        /// model, while AddApple, Delete and ReName become the photo view model's GroupCreateNew,
        /// GroupDelete and GroupRename.
        /// </summary>
        private void PhotoAlbum_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ARPhotosViewModel pVM = DataContext as ARPhotosViewModel;
            if (pVM == null)
            {
                return;
            }
            ARDetailBaseControlViewModel vm = GetDetailControlVM(pVM);
            if (vm == null)
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            string tag = menuItem.Tag.ToString();
            object t = menuItem.Tag;
            if (t != null)
            {
                if (t is ToolButtonType)
                {
                    ToolButtonType type = (ToolButtonType)t;
                    switch (type)
                    {
                        case ToolButtonType.DeleteApk:
                        case ToolButtonType.InstallApk:
                        case ToolButtonType.Docs_AddFile:
                        case ToolButtonType.Docs_Export:
                        case ToolButtonType.Docs_Delete:
                            break;
                        case ToolButtonType.Refresh:
                            vm.OnRefreshCommand();
                            break;
                        case ToolButtonType.AddApple:
                            pVM.GroupCreateNew();
                            break;
                        case ToolButtonType.Delete:
                            pVM.GroupDelete();
                            break;
                        case ToolButtonType.ReName:
                            pVM.GroupRename();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Button route to GroupCreateNew, the same call the AddApple item of the album context
        /// menu makes.
        /// </summary>
        private void ImgTextBtnControl_Click(object sender, RoutedEventArgs e)
        {
            ARPhotosViewModel pVM = DataContext as ARPhotosViewModel;
            if (pVM != null)
            {
                pVM.GroupCreateNew();
            }
        }

        private void GroupContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Previews the photo under the pointer. The double-clicked element inherits the item's
        /// photo as its DataContext, so clicks outside an item find no photo and are ignored.
        /// </summary>
        private void PhotoList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement)
            {
                FrameworkElement firstControl = e.OriginalSource as FrameworkElement;
                if (firstControl != null)
                {
                    AndroidPhotoDataModel photoDataModel = firstControl.DataContext as AndroidPhotoDataModel;
                    if (photoDataModel != null)
                    {
                        PreviewHelper.GetInstance().PreviewFile(this, photoDataModel._photoModel);
                    }
                }
            }
        }


        /// <summary>
        /// Picks the toolbar button set from the current selection: Default when no photo has
        /// IsSelected, and Files when one or more photos do. It is called after selection changes
        /// in both views.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARPhotosViewModel pVM = DataContext as ARPhotosViewModel;
            ARDetailBaseControlViewModel vm = GetDetailControlVM(pVM);
            if (vm != null)
            {
                List<AndroidPhotoDataModel> medias = pVM.PhotosInAlbum.ToList().FindAll(p =>
                {
                    return p.IsSelected;
                });
                if (medias == null || medias.Count == 0)
                {
                    vm.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (medias.Count > 1 || medias.Count == 1)
                {
                    vm.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }

            }
        }


        /// <summary>
        /// 列表的右键菜单项的创建
        /// </summary>
        /// <param name="contextMenu"></param>
        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            ARPhotosViewModel pVM = DataContext as ARPhotosViewModel;
            ARDetailBaseControlViewModel vm = GetDetailControlVM(pVM);
            if (vm != null)
            {
                contextMenu.Items.Clear();
                // Builds one menu item per FileMenuList entry except Setting. Each item's Tag
                // holds its ToolButtonType so PhotoListView_MenuItem_Click can dispatch it, and
                // the menu is cleared first so reopening it does not duplicate entries.
                for (int i = 0; i < vm.FileMenuList.Count; i++)
                {
                    ToolButtonModel model = vm.FileMenuList[i];
                    if (model.ToolBtnType != ToolButtonType.Setting)
                    {
                        MenuItem item = new MenuItem()
                        {
                            Header = model.ToolBtnName,
                            Tag = model.ToolBtnType,
                            Style = Application.Current.TryFindResource("ListViewMenuItem") as Style,
                            DataContext = model,
                        };
                        item.Click += PhotoListView_MenuItem_Click;
                        contextMenu.Items.Add(item);
                    }
                }
            }
        }


    }
}
