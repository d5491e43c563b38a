/*
 * Code-behind for a WPF user control that shows the folders of a file system in two alternative
 * views, a grid view and a title view, backed by an ARFileSystemViewModel in the DataContext.
 * Double clicks on a folder's Grid, on a ListView selection or on a templated Button all end in
 * the view model's OpenFloder, after GetDataContext confirms the DataContext has that type. When
 * either view's item collection changes, the control finds that view's inner ScrollViewer and
 * scrolls it to the top. Switching between the views changes two visibility properties on the view
 * model, not on the controls.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    #region
     /// <summary>
    /// ARFileSystemControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARFileSystemControl
    {
        /// <summary>
        /// Cached ScrollViewer of the grid view, found in the visual tree on the first item change;
        /// titleViewer below does the same for the title view.
        /// </summary>
        private ScrollViewer gridViewer;
        private ScrollViewer titleViewer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ARFileSystemControl" /> class.
        /// </summary>
        public ARFileSystemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Folders the mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Folder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click (ClickCount of 2) on a Grid opens a folder; single clicks are
            // ignored here.
            if (e.ClickCount == 2 && sender is Grid)
            {
                var gridSender = sender as Grid;

                if (gridSender.DataContext is FolderItemViewModel)
                {
                    var floder = gridSender.DataContext as FolderItemViewModel;

                    // Null when the DataContext is missing or of another type, in which case the
                    // double click does nothing.
                    var dataContext = GetDataContext();

                    if (dataContext != null)
                    {
                        dataContext.OpenFloder(floder);
                    }
                }
            }
        }

        /// <summary>
        /// The file grid view_ mouse double clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void FileGridView_MouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Acts on the ListView's current selection rather than on the element that was
            // clicked.
            if (sender is ListView)
            {
                var listView = sender as ListView;
                if (listView != null && listView.SelectedItem != null)
                {
                    var selectedItem = listView.SelectedItem as FolderItemViewModel;

                    var dataContext = GetDataContext();

                    if (dataContext != null)
                    {
                        dataContext.OpenFloder(selectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// The file system grid view_ scroll changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FileSystemGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// The file system grid view_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FileSystemGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 拖动的情况下出现的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSystem_fileDroped(object sender, DragEventArgs e)
        {
        }

        private void system_MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void fsBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Items is an ItemCollection, which implements INotifyCollectionChanged, so adds, removes
        /// and resets of either view's items reach the handlers below.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((INotifyCollectionChanged)FileSystemGridView.Items).CollectionChanged += AndroidFileSystemControlGridView_CollectionChanged;
            ((INotifyCollectionChanged)FileSystemTitleView.Items).CollectionChanged += AndroidFileSystemControlTitleView_CollectionChanged;
        }

        private void AndroidFileSystemControlGridView_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // The ScrollViewer is looked up lazily because it only exists once the ListView is
            // templated; if the lookup returns null, it is tried again on the next change.
            if (gridViewer == null)
            {
                gridViewer = UITools.FindVisualChild<ScrollViewer>(FileSystemGridView);
            }

            if (gridViewer != null)
            {
                // After the items are replaced, for example when a new folder is opened, the grid
                // starts at its first row instead of keeping the previous scroll offset.
                gridViewer.ScrollToTop();
            }
        }

        private void AndroidFileSystemControlTitleView_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Same lazy lookup and retry as the grid view, kept in its own cached field because
            // each view has its own ScrollViewer.
            if (titleViewer == null)
            {
                titleViewer = UITools.FindVisualChild<ScrollViewer>(FileSystemTitleView);
            }

            if (titleViewer != null)
            {
                titleViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// Returns the DataContext typed as ARFileSystemViewModel, or null for any other value;
        /// every caller checks for null before use.
        /// </summary>
        private ViewModel.AndroidViewModel.AndroidDetailViewModel.ARFileSystemViewModel
            GetDataContext()
        {
            ViewModel.AndroidViewModel.AndroidDetailViewModel.ARFileSystemViewModel
                viewModel = null;

            if (DataContext is ViewModel.AndroidViewModel.AndroidDetailViewModel.ARFileSystemViewModel)
            {
                viewModel = DataContext as ViewModel.AndroidViewModel.AndroidDetailViewModel.ARFileSystemViewModel;
            }

            return viewModel;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both views take the Grid's new size, including the one that is currently hidden, so
            // switching modes shows a view that is already sized.
            FileSystemTitleView.Width = e.NewSize.Width;
            FileSystemTitleView.Height = e.NewSize.Height;
            FileSystemGridView.Width = e.NewSize.Width;
            FileSystemGridView.Height = e.NewSize.Height;
        }

        #endregion

        private void Backward_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 切换到GridView模式
        /// </summary>
        public void SwitchToGridView()
        {
            var viewModel = GetDataContext();
            if (viewModel != null)
            {
                // Grid mode: the grid view is shown and the title view is collapsed; if there is
                // no view model, the call changes nothing.
                viewModel.GridViewVisibility = Visibility.Visible;
                viewModel.TitleViewVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 切换到ListView模式
        /// </summary>
        public void SwitchToListView()
        {
            var viewModel = GetDataContext();
            if (viewModel != null)
            {
                // List mode is the reverse of SwitchToGridView: the title view is shown and the
                // grid view is collapsed.
                viewModel.GridViewVisibility = Visibility.Collapsed;
                viewModel.TitleViewVisibility = Visibility.Visible;
            }
        }

        private void FileItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button)
            {
                Button button = sender as Button;

                // Buttons whose DataContext is not a FolderItemViewModel are ignored, so only
                // folder items open on a double click.
                if (button.DataContext is FolderItemViewModel)
                {
                    var folder = button.DataContext as FolderItemViewModel;
                    var dataContext = GetDataContext();
                    if (dataContext != null)
                    {
                        dataContext.OpenFloder(folder);
                    }
                }
            }
        }
    }
}
