/*
 * A WPF code-behind for a photo album view that shows the same photos in a list view and in a tile
 * grid, and forwards user actions to an ARPhotosViewModel taken from DataContext. On load it asks
 * the view model for its first data load, once. When either view scrolls, it reads the photos
 * behind the item containers currently realized in that view's items panel, then hands the
 * matching contiguous slice of PhotosInAlbum to LoadPhoto2. Selection is mirrored between the
 * ListView, each photo's IsSelected flag and a tri-state header checkbox, with isAllChecking
 * guarding the bulk update. Context menu commands and enablement come from a detail view model
 * looked up by device serial number through ProgramCaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using AndroidTransfer.Utilities;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// Interaction logic for ARPhotosControl.xaml
    /// </summary>
    public partial class ARPhotosControl : UserControl
    {
        private object loadlock = new object();
        /// <summary>
        /// True only while AllCheckBox_Click is setting IsSelected on every photo;
        /// PhotoListView_SelectionChanged returns early while it is set, so selection events raised
        /// by the bulk change do not rewrite the header checkbox state.
        /// </summary>
        private bool isAllChecking = false;
        /// <summary>
        /// Header checkbox captured by AllCheckBox_Loaded; it stays null until that event fires,
        /// and SelectionChanged skips updating it while null.
        /// </summary>
        private CheckBox allCheckBox = null;
        /// <summary>
        /// Buffer that LoadPhotoThumbnail clears and refills on every call before passing it to
        /// LoadPhoto2.
        /// </summary>
        List<AndroidPhotoDataModel> gridViewPhotoList = new List<AndroidPhotoDataModel>();


        public ARPhotosControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set at the end of UserControl_Loaded; the scroll and selection handlers do nothing
        /// before that.
        /// </summary>
        bool isLoaded = false;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().SetSeachControlVisibility(true);

            if (this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel)
            {
                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
                // AlreadyLoad keeps repeated Loaded events (for example when the control is shown
                // again) from reloading the photo data.
                if (!pvm.AlreadyLoad)
                {
                    pvm.LoadPhotoDataToView();
                }
            }

            this.isLoaded = true;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            #region 设置Listview大小
            double w = e.NewSize.Width;
            double h = e.NewSize.Height;
            // The list, the grid, the no-data control and the loading control all take the
            // control's full new size, so they occupy the same area.
            this.PhotoListView.Height = h;
            this.PhotoListView.Width = w;
            this.PhotoGridView.Height = h;
            this.PhotoGridView.Width = w;
            this.PhotoListView.Width = w;
            this.PhotoListView.Height = h;
            this.noDataControl.Width = w;
            this.noDataControl.Height = h;
            this.LoadingControl.Width = w;
            this.LoadingControl.Height = h;
            #endregion

            #region 动态扩展Listview的列宽
            // The spare width above MinListViewWidth is shared equally by the five list columns.
            // Example: a width of 1500 gives (1500 - 1000) / 5 = 100, so the image column becomes
            // 250 and the name column 330. Below 1000 the result is negative and the columns keep
            // their last widths.
            double averageWith = (w - MinListViewWidth) / 5;   //TreeListview初始宽度最小时，Listview的宽度
            if (averageWith >= 0)
            {
                SetListViewColumnWidth(averageWith);
            }
            #endregion
        }

        private void SetListViewColumnWidth(double averageWidth)
        {
            imageColumn1.Width = imageColumnWidth + averageWidth;
            nameColumn1.Width = nameColumnWidth + averageWidth;
            formatColumn1.Width = formatColumnWidth + averageWidth;
            timeColumn1.Width = timeColumnWidth + averageWidth;
            sizeColumn1.Width = sizeColumnWidth + averageWidth;
        }

        /// <summary>
        /// Base widths of the five list columns; SetListViewColumnWidth adds the same extra amount
        /// to each.
        /// </summary>
        const double imageColumnWidth = 150;
        const double nameColumnWidth = 230;
        const double formatColumnWidth = 200;
        const double timeColumnWidth = 200;
        const double sizeColumnWidth = 175;
        const double MinListViewWidth = 1000;

        private void PhotoGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (PhotoGridView.Items.Count == 0)
                return;

            // Scroll events can fire while the control is being built; until Loaded has run, the
            // view model may not have started its load.
            if (!isLoaded)
                return;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            if (pdvm.IsRefreshLoad)
                return;

            // The panel's Children are the realized item containers, and their DataContexts are
            // the photos whose thumbnails are requested.
            var panel = AndroidTransfer.Utilities.UITools.FindVisualChild<AndroidTransfer.VirutalPanel.VirtualWrapPanel>(PhotoGridView);
            if (panel != null)
            {
                List<AndroidPhotoDataModel> panelPhotoVM = new List<AndroidPhotoDataModel>();
                
                if (Application.Current == null)
                    return;

                // The photo list is filled synchronously here, so it is complete before
                // LoadPhotoThumbnail reads it.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        AndroidPhotoDataModel vm = (panel.Children[i] as ListViewItem).DataContext as AndroidPhotoDataModel;
                        panelPhotoVM.Add(vm);
                    }
                });

                LoadPhotoThumbnail(pdvm, panelPhotoVM);
            }
        }

        /// <summary>
        /// Uses the first realized photo's position in PhotosInAlbum as the start and the number of
        /// realized photos as the length. Example: 12 realized photos starting at index 40 in an
        /// album of 100 yield indices 40 to 51; in an album of 45 the second branch clips the range
        /// to 40 to 44. With an empty list the start is 0 and the length 0, so LoadPhoto2 receives
        /// an empty list.
        /// </summary>
        private void LoadPhotoThumbnail(AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm, List<AndroidPhotoDataModel> panelPhotoVM)
        {
            if (panelPhotoVM == null)
                return;

            int firstItemIndex = 0;
            int lentotal_right = 0;
            if (panelPhotoVM != null && panelPhotoVM.Count > 0)
            {

                AndroidPhotoDataModel firstItem = panelPhotoVM[0];
                // IndexOf returns -1 when the photo is not in PhotosInAlbum; the i >= 0 check in
                // the first loop then skips that index, so -1 with 12 items loads indices 0 to 10.
                firstItemIndex = pdvm.PhotosInAlbum.IndexOf(firstItem);
                lentotal_right = panelPhotoVM.Count;
            }

            gridViewPhotoList.Clear();
            if ((lentotal_right + firstItemIndex) <= pdvm.PhotosInAlbum.Count)
            {
                for (int i = firstItemIndex; i < (lentotal_right + firstItemIndex); i++)
                {
                    if (i >= 0)
                    {
                        AndroidPhotoDataModel pvm = pdvm.PhotosInAlbum[i];
                        if (pvm == null)
                            continue;

                        gridViewPhotoList.Add(pvm);
                    }
                }
            }
            else
            {
                for (int i = firstItemIndex; i < pdvm.PhotosInAlbum.Count; i++)
                {
                    if (pdvm.PhotosInAlbum.Count > i)
                    {
                        gridViewPhotoList.Add(pdvm.PhotosInAlbum[i]);
                    }
                }
            }
            pdvm.LoadPhoto2(gridViewPhotoList);

            // Empties the caller's list once its contents have been copied into gridViewPhotoList.
            panelPhotoVM.Clear();
        }

        private void PhotoListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            
            // Sizes the line under the column header. When the item count times 80 exceeds the
            // height minus 24, offsetHeight scales the scroll offset to the viewport. Example:
            // offset 500, extent 2000 and viewport 400 give 500 / 2000 * 400 = 100, which is above
            // 24, so the line spans the full width; otherwise it is 8 narrower.
            if (((lv.Items == null)?0:lv.Items.Count) * 80 > lv.ActualHeight - 24)
            {
                double offsetHeight = 0;
                if (e.ExtentHeight > 0)
                {
                    offsetHeight = e.VerticalOffset / e.ExtentHeight * e.ViewportHeight;
                }

                if (offsetHeight > 24)
                {
                    HeadColumnBottomLine.Width = lv.ActualWidth;
                }
                else
                {
                    //如果没有滚动条，表头的下面一根的颜色条出去，会出现滚动条
                    if (lv.ActualWidth >= 8)
                    {
                        HeadColumnBottomLine.Width = lv.ActualWidth - 8;
                    }
                }
            }
            else
            {
                HeadColumnBottomLine.Width = lv.ActualWidth;
            }

            // From here the handler does the same thumbnail loading as the grid handler, reading
            // the ListView's VirtualizingStackPanel instead.
            if (PhotoListView.Items.Count == 0)
                return;

            if (!isLoaded)
                return;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            if (pdvm.IsRefreshLoad)
                return;

            var panel = AndroidTransfer.Utilities.UITools.FindVisualChild<VirtualizingStackPanel>(PhotoListView);
            if (panel != null)
            {
                List<AndroidPhotoDataModel> panelPhotoVM = new List<AndroidPhotoDataModel>();
                
                if (Application.Current == null)
                    return;

                Application.Current.Dispatcher.Invoke(delegate
               {
                   for (int i = 0; i < panel.Children.Count; i++)
                   {
                       AndroidPhotoDataModel vm = (panel.Children[i] as ListViewItem).DataContext as AndroidPhotoDataModel;
                       panelPhotoVM.Add(vm);
                   }
               });
                LoadPhotoThumbnail(pdvm, panelPhotoVM);
            }
        }

        /// <summary>
        /// Switches to the tile view through the view model; does nothing when DataContext is not
        /// an ARPhotosViewModel.
        /// </summary>
        public void OnSwitchToImageView()
        {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToTileViewMethod();
            }
        }

        /// <summary>
        /// Calls SwitchMediaViewToGrieViewMethod, the view model's switch back to the list view.
        /// </summary>
        public void OnSwitchToListView()
        {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            if (pdvm != null)
            {
                pdvm.SwitchMediaViewToGrieViewMethod();
            }
        }

        #region Menu Click Event

        /// <summary>
        /// Dispatches on the menu item's Tag. Only "refresh", "toiTunes" and "toPC" run a command;
        /// any other tag, including "add" and "delete", does nothing here.
        /// </summary>
        private void PhotoListView_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel))
                return;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel vm = GetDetailControlVM(pdvm);

            if (vm == null)
                return;


            string tag = (sender as MenuItem).Tag.ToString();
            switch (tag)
            {
                case "refresh":
                    {
                        vm.OnRefreshCommand();
                        break;
                    }

                case "toiTunes":
                    vm.OnToiTunesCommand();
                    break;

                case "toPC":
                    vm.OnToPCCommand();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Looks up the detail view model for the device by its serial number. Returns null when
        /// the serial number is null or empty, or when ProgramCaches has no MainWindowVM; callers
        /// then ignore the menu action.
        /// </summary>
        private AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel GetDetailControlVM(AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel photoVM)
        {
            string serialNo = photoVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(serialNo))
                return null;

            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowVM != null)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }
            return null;
        }


        #endregion


        #region User Control Event

        private void InnerBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AndroidPhotoDataModel vm = (sender as Border).DataContext as AndroidPhotoDataModel;
                if ((this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel).PhotosInAlbum == null)
                    return;
            }
        }

        /// <summary>
        /// Ctrl+A selects every photo by setting IsSelected directly rather than through the
        /// ListView's selection.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;

                if (pdvm != null)
                {
                    if (pdvm.PhotosInAlbum.Count > 0)
                    {
                        foreach (AndroidPhotoDataModel vm in pdvm.PhotosInAlbum)
                        {
                            vm.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A left click on the grid clears IsSelected on every photo in the album.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;

            if (pdvm != null)
            {
                if (pdvm.PhotosInAlbum.Count > 0)
                {
                    foreach (AndroidPhotoDataModel vm in pdvm.PhotosInAlbum)
                    {
                        vm.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// An indeterminate (null) IsChecked counts as unchecked, so it clears every photo.
        /// </summary>
        private void AllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isAllChecking)
            {
                isAllChecking = true;
                CheckBox cb = sender as CheckBox;
                AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;

                bool isChecked = false;
                if (cb.IsChecked.HasValue)
                {
                    isChecked = cb.IsChecked.Value;
                }

                // isAllChecking is reset before this early return; if it stayed true, every later
                // click and SelectionChanged event would be ignored.
                if (pdvm.PhotosInAlbum == null)
                {
                    isAllChecking = false;
                    return;
                }

                foreach (AndroidPhotoDataModel pvm in pdvm.PhotosInAlbum)
                {
                    pvm.IsSelected = isChecked;
                }
                isAllChecking = false;
            }
        }

        private void AllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            allCheckBox = sender as CheckBox;
        }

        /// <summary>
        /// Copies the ListView's added and removed items into IsSelected, then sets the header
        /// checkbox: true when the selected count reaches the album's count, null (indeterminate)
        /// for a partial selection, false for none. Example: 3 of 10 photos selected gives null.
        /// </summary>
        private void PhotoListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoaded)
                return;

            if (isAllChecking)
                return;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;

            if (pdvm != null && pdvm.PhotosInAlbum == null)
                return;


            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object o in e.AddedItems)
                {
                    (o as AndroidPhotoDataModel).IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object o in e.RemovedItems)
                {
                    (o as AndroidPhotoDataModel).IsSelected = false;
                }
            }


            ListView lv = sender as ListView;
            bool? checkState = null;
            int vmCount = pdvm.PhotosInAlbum.Count;
            int count1 = e.AddedItems.Count;
            int ListViewSelectCount = 0;
            if (lv != null)
            {
                ListViewSelectCount = lv.SelectedItems == null ? 0 : lv.SelectedItems.Count;
            }

            if (ListViewSelectCount >= vmCount)
            {
                checkState = true;
            }
            else if (ListViewSelectCount > 0)
            {
                checkState = null;
            }
            else
            {
                checkState = false;
            }
            if (allCheckBox != null)
                allCheckBox.IsChecked = checkState;
        }
        #endregion

        /// <summary>
        /// For each menu item, looks for a tool button of the matching type in the detail view
        /// model and disables the item when there is none. This handler never sets IsEnabled back
        /// to true.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel))
                return;

            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel pdvm = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARPhotosViewModel;
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel vm = GetDetailControlVM(pdvm);

            if (vm == null)
                return;


            ContextMenu menu = sender as ContextMenu;

            foreach (MenuItem item in menu.Items)
            {
                if (item == null)
                    continue;

                string tag = item.Tag.ToString();
                switch (tag)
                {
                    case "refresh":
                        {
                            if (vm.ToolButtonCollection.ToList().Find(toolsBtn => toolsBtn.ToolBtnType == ToolButtonType.Refresh) == null) item.IsEnabled = false;
                            break;
                        }

                    case "add":
                        {
                            if (vm.ToolButtonCollection.ToList().Find(toolsBtn => toolsBtn.ToolBtnType == ToolButtonType.Add) == null) item.IsEnabled = false;
                            break;
                        }
                    case "delete":
                        {
                            if (vm.ToolButtonCollection.ToList().Find(toolsBtn => toolsBtn.ToolBtnType == ToolButtonType.Delete) == null) item.IsEnabled = false;
                            break;
                        }

                    case "toiTunes":
                        {
                            if (vm.ToolButtonCollection.ToList().Find(toolsBtn => toolsBtn.ToolBtnType == ToolButtonType.ToiTunes) == null) item.IsEnabled = false;

                            break;
                        }

                    case "toPC":
                        {
                            if (vm.ToolButtonCollection.ToList().Find(toolsBtn => toolsBtn.ToolBtnType == ToolButtonType.ToPC) == null) item.IsEnabled = false;
                            break;
                        }

                    default:
                        break;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            

        }

        /// <summary>
        /// Previews the item under the double-clicked element through PreviewHelper, but only when
        /// that element's DataContext is an HttpPhotoModel; otherwise it does nothing.
        /// </summary>
        private void PhotoListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source == null)
                return;

            AdHttpCommLibrary.Model.HttpPhotoModel vm = source.DataContext as AdHttpCommLibrary.Model.HttpPhotoModel;
            if (vm == null)
                return;

            PreviewHelper.GetInstance().PreviewFile(this,vm);
        }
    }
}
