/*
 * Code-behind for a view that shows an iTunes library's playlists and tracks, with an
 * iTunesLibraryViewModel expected as its DataContext. On load it hands itself to the view model,
 * subscribes to window drag and deactivate notifications, and starts loading library data when
 * both the static flag and the view model's status allow it. Resizing and switching playlists
 * recompute the track list size and the column widths, spreading any width above 1000 over seven
 * columns. Selection in the track ListView is mirrored into each track's IsSelected and into a
 * tri-state header checkbox, and isAllChecking keeps the select-all loop from re-entering that
 * sync. The context menu is rebuilt on each open, with refresh, export to PC and send-to-device
 * entries for one or several Android devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ToolsHelper.SysLog;
using CommonModelLibrary;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel;

namespace AndroidTransfer.View.ViewControl
{
    /// <summary>
    /// Interaction logic for iTunesLibraryControl.xaml
    /// Mediate iTunes database function
    /// </summary>
    public partial class iTunesLibraryControl : UserControl
    {
        /// <summary>
        /// Header select-all checkbox, stored by AllCheckBox_Loaded;
        /// LibraryTrackListView_SelectionChanged writes its tri-state value.
        /// </summary>
        private CheckBox allCheckBox=null;
        /// <summary>
        /// Set at the end of UserControl_Loaded; until then selection changes are not synced to the
        /// header checkbox.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// True while CheckBox_Click pushes a select-all or clear into the list, so the
        /// SelectionChanged events this raises skip the header recalculation.
        /// </summary>
        bool isAllChecking = false;
        /// <summary>
        /// Base column widths in pixels; SetListViewColumnWidth adds an equal share of any width
        /// above MinListViewWidth to each. The first five are switched between two presets by
        /// playlist kind.
        /// </summary>
        double nameColumnWidth = 200, timeColumnWidth = 70, artistColumnWidth = 150,
           albumColumnWidth = 200, sizeColumnWidth = 85, genreColumnWidth = 120, MinListViewWidth = 1000;

        /// <summary>
        /// Loaded can fire each time the control enters the visual tree, so this flag keeps a
        /// single NoDataControl that is reused across loads.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Placeholder shown in noDataControl and updated with the selected playlist's kind when
        /// playlists are switched.
        /// </summary>
        private View.CustomControl.NoDataControl _noData;

        public iTunesLibraryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the shared search box text each time this view is loaded.
            ProgramCaches.getInstence().SetSearchControlText("");
            if(isFirstLoad)
            {
                _noData = new View.CustomControl.NoDataControl();
                isFirstLoad = false;
            }
            noDataControl.Content = _noData;

            // Closes the open popup menu whenever the window is dragged or deactivated.
            RadioNotification.getInstence().WindowDragOrDeactivatedEvent += new RadioNotification.WindowDragOrDeactivatedHandler(radioNotificatin_WindowDragOrDeactivatedEvent);

            // Assumes DataContext is an iTunesLibraryViewModel; the view model gets a
            // back-reference to this control.
            iTunesLibraryViewModel viewModel = this.DataContext as iTunesLibraryViewModel;
            viewModel.iTunesControlView = this;

            // Data is loaded only when the static IsAddedDataToiTunes flag and InitLibraryStatus
            // are both true; InitiTunesDatas clears the flag, so later loads skip this until it is
            // set again.
            if (iTunesLibraryViewModel.IsAddedDataToiTunes && viewModel.InitLibraryStatus)
            {
                LogMessager.WriteInfo("Init isTunes Datas!");
                InitiTunesDatas(viewModel);
            }
            // From here on, selection changes update the header checkbox.
            isLoaded = true;
        }

        private void radioNotificatin_WindowDragOrDeactivatedEvent()
        {
            ClosePopupOperateMenu();
        }
      

        /// <summary>
        /// Check iTunes database is loading
        /// </summary>
        private void CheckiTunesLibraryStatus()
        {
            iTunesLibraryViewModel viewModel = this.DataContext as iTunesLibraryViewModel;
            // When the library is not yet initialized, a yes/no confirm is shown; on yes the data
            // is loaded and InitLibraryStatus set, so the prompt is not repeated.
            if (!viewModel.InitLibraryStatus)
            {
                if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_ItunesLib_Confirm_Init"), ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    InitiTunesDatas(viewModel);
                    viewModel.InitLibraryStatus = true;
                }
            }
        }

        /// <summary>
        /// init iTunesLibrary
        /// </summary>
        /// <param name="itunesLibraryVM"></param>
        private void InitiTunesDatas(iTunesLibraryViewModel itunesLibraryVM)
        {
            // Starts loading, clears the static flag, then subscribes to LoadingFinishedEvent; the
            // handler removes itself, so each subscription runs once.
            itunesLibraryVM.InitiTunesData();
            iTunesLibraryViewModel.IsAddedDataToiTunes = false;
            itunesLibraryVM.LoadingFinishedEvent += new iTunesLibraryViewModel.LoadingFinishedHandler(itunesLibraryVM_LoadingFinishedEvent);
        }

        /// <summary>
        /// Playlist radio button handler: picks the column preset, sets the device button's enabled
        /// state, resizes columns and list, switches the track items and updates the no-data view.
        /// </summary>
        private void SwitchItunesLibraryContentItems_Check(object sender, RoutedEventArgs e)
        {
            iTunesLibraryViewModel iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            var playlistItemViewModel = (sender as RadioButton).DataContext as iTunesLibraryPlaylistItemViewModel;

            if (playlistItemViewModel != null)
            {
                // Kind -2 uses a narrower preset (name 120, time 80, artist 100, album 100, size
                // 90); any other kind restores the defaults. Genre width is not changed here.
                if (playlistItemViewModel.DistinguishedKind == -2)
                {
                    nameColumnWidth = 120; timeColumnWidth = 80; artistColumnWidth = 100;
                    albumColumnWidth = 100; sizeColumnWidth = 90; 
                }else
                {
                    nameColumnWidth = 200; timeColumnWidth = 70; artistColumnWidth = 150;
                    albumColumnWidth = 200; sizeColumnWidth = 85;
                }

                // The device button is disabled only for kind 18, as decided by
                // CheckMenuItemIsEnabled.
                deviceNameBtn.IsEnabled = CheckMenuItemIsEnabled(playlistItemViewModel);

                // Width above 1000 is split over seven columns: ActualWidth 1350 gives 50 each, so
                // name becomes 250 under the default preset. Below 1000 the share is negative and
                // the columns are left as they were.
                double averageWidth = (this.ActualWidth - MinListViewWidth) / 7;
                if (averageWidth >= 0)
                {
                    SetListViewColumnWidth(averageWidth);
                }
                iTunesLibraryVM.SwitchItunesLibraryContentItems(playlistItemViewModel);
            }

            // The track list fills the whole width when the playlist pane is collapsed, otherwise
            // only the width beside it.
            if(this.PlayListBorder.Visibility==Visibility.Collapsed)
                LibraryTrackListView.Width = this.ActualWidth ;
            else
                LibraryTrackListView.Width = this.ActualWidth - PlayListBorder.ActualWidth;

            // Uses the selected playlist's DistinguishedKind to pick the placeholder content.
            _noData.UpdateNoDataView(playlistItemViewModel.DistinguishedKind);
        }

        /// <summary>
        /// Refresh iTunes Library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshedBtn_click(object sender, RoutedEventArgs e)
        {
            iTunesLibraryViewModel iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;

            if (iTunesLibraryVM != null)
            {
                // The refresh itself runs through the menu item's Command; this only hooks the
                // self-removing finish handler.
                iTunesLibraryVM.LoadingFinishedEvent += new iTunesLibraryViewModel.LoadingFinishedHandler(itunesLibraryVM_LoadingFinishedEvent);
            }
        }

        /// <summary>
        /// iTunes Database loading is finished
        /// </summary>
        void itunesLibraryVM_LoadingFinishedEvent()
        {
            (this.DataContext as iTunesLibraryViewModel).LoadingFinishedEvent -= new iTunesLibraryViewModel.LoadingFinishedHandler(itunesLibraryVM_LoadingFinishedEvent);
        }

        /// <summary>
        /// ListView ScrollChanged event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var lv = sender as ListView;
            // Rows count as 32 pixels and the header as 24: 20 items give 640, which overflows a
            // 500 pixel list (476 usable). On overflow the header line is 8 pixels narrower while
            // at the top and full width once scrolled; otherwise it is full width.
            if ((lv.Items?.Count ?? 0) * 32 > lv.ActualHeight - 24)
            {
                if (e.VerticalOffset < 1)
                {
                    if (LibraryTrackListView.ActualWidth >= 8)
                    {
                        HeadColumnBottomLine.Width = LibraryTrackListView.ActualWidth - 8;
                    }
                }
                else
                {
                    if (LibraryTrackListView.ActualWidth > 0)
                    {
                        HeadColumnBottomLine.Width = LibraryTrackListView.ActualWidth;
                    }
                }
            }
            else
            {
                if (LibraryTrackListView.ActualWidth > 0)
                {
                    HeadColumnBottomLine.Width = LibraryTrackListView.ActualWidth;
                }
            }
        }

        /// <summary>
        /// UserControl SizeChanged event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The track list takes the width beside the playlist pane and the height below the
            // toolbar; the playlist pane matches that height, and the loading and default overlays
            // cover the whole control.
            var viewWidth = e.NewSize.Width;
            var viewHeight = e.NewSize.Height;
            LibraryTrackListView.Width = viewWidth - PlayListBorder.ActualWidth;
            LibraryTrackListView.Height =  viewHeight - TopToolbarBorder.ActualHeight;
            PlaylistView.Height = LibraryTrackListView.Height;

            LoadingControl.Width = viewWidth;
            LoadingControl.Height = viewHeight;
            DefaultViewControl.Width = viewWidth;
            DefaultViewControl.Height = viewHeight;
            // Same column spreading as on playlist switch, based on the new width.
            double averageWidth = (viewWidth - MinListViewWidth) / 7;
            if (averageWidth >= 0)
            {
                SetListViewColumnWidth(averageWidth);
            }

        }

        /// <summary>
        /// Adds the same share to all seven columns on top of the current preset widths.
        /// </summary>
        private void SetListViewColumnWidth(double averageWidth)
        {
            namecolumn.Width = nameColumnWidth + averageWidth;
            timecolumm.Width = timeColumnWidth + averageWidth;
            artistColumn.Width = artistColumnWidth + averageWidth;
            albumColumn.Width = albumColumnWidth + averageWidth;
            filesizecolumn.Width = sizeColumnWidth + averageWidth;
            genreColumn.Width = genreColumnWidth + averageWidth;
            ratingColumn.Width= genreColumnWidth + averageWidth;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a select-all is already running; the flag is reset once the tracks are
            // updated.
            if (isAllChecking == false)
            {
                isAllChecking = true;
                var allCheckBox = sender as CheckBox;
                // A null (indeterminate) state after the click is treated as check all and forced
                // to true; otherwise its bool value is applied to every track.
                if (allCheckBox.IsChecked == null)
                {
                    SetTracksCheckbox(true);
                    allCheckBox.IsChecked = true;
                }
                else
                    SetTracksCheckbox(allCheckBox.IsChecked.Value);
                isAllChecking = false;
            }
        }

        /// <summary>
        /// Sets IsSelected on every track and mirrors it into SelectedItems; the Contains checks
        /// avoid duplicate adds and failed removes. Does nothing when the track list is null or
        /// empty.
        /// </summary>
        private void SetTracksCheckbox(bool isChecked)
        {
            iTunesLibraryViewModel iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM.ItunesTrackItems is null || iTunesLibraryVM.ItunesTrackItems.Count == 0)
                return;
            foreach (var iTrackItem in iTunesLibraryVM.ItunesTrackItems)
            {
                iTrackItem.IsSelected = isChecked;
                if (isChecked)
                {
                    if (!LibraryTrackListView.SelectedItems.Contains(iTrackItem))
                        LibraryTrackListView.SelectedItems.Add(iTrackItem);

                }
                else if (LibraryTrackListView.SelectedItems.Contains(iTrackItem))
                    LibraryTrackListView.SelectedItems.Remove(iTrackItem);

            }
        }

        private void AllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the header checkbox so SelectionChanged can set its state.
            allCheckBox = sender as CheckBox;
        }

        private void LibraryTrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change closes the popup menu, even before load or during select-all.
            ClosePopupOperateMenu();

            // Skips syncing before load, or while SetTracksCheckbox is changing many items, so the
            // header is not recalculated per item.
            if (!isLoaded || isAllChecking)
                return;

            var _listView = sender as ListView;
            bool? isChecked = null;

            // Mirrors added and removed items into each track's IsSelected; the casts assume every
            // item is an iTunesLibraryTrackItemViewModel.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach(var item in e.AddedItems)
                {
                    (item as iTunesLibraryTrackItemViewModel).IsSelected = true;
                    if (!LibraryTrackListView.SelectedItems.Contains(item))
                        LibraryTrackListView.SelectedItems.Add(item);
                }
            }
           

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    (item as iTunesLibraryTrackItemViewModel).IsSelected = false;
                    if (LibraryTrackListView.SelectedItems.Contains(item))
                        LibraryTrackListView.SelectedItems.Remove(item);
                }
            }

            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM.ItunesTrackItems is null)
                return;
            // Header state: all selected gives true, some give null (indeterminate), none give
            // false; with 10 tracks, 3 selected gives null and 10 gives true.
            int totalCount = iTunesLibraryVM.ItunesTrackItems.Count;
            int selectedCount = _listView.SelectedItems != null? _listView.SelectedItems.Count: 0;

            if (selectedCount >= totalCount)
                isChecked = true;
            else if (selectedCount > 0)
                isChecked = null;
            else
                isChecked = false;

            if (selectedCount == 0)
                isChecked = false;

            // Relies on AllCheckBox_Loaded having stored the checkbox.
            allCheckBox.IsChecked = isChecked;
        }

        /// <summary>
        /// Opens the device popup; it is closed on selection change, left click, and window drag or
        /// deactivation.
        /// </summary>
        private void deviceNameBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!popupMenu.IsOpen)
                popupMenu.IsOpen = true;
        }

        /// <summary>
        /// Also called from window drag or deactivate notifications, left clicks and selection
        /// changes.
        /// </summary>
        public void ClosePopupOperateMenu()
        {
            if (popupMenu.IsOpen)
                popupMenu.IsOpen = false;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ClosePopupOperateMenu();
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Rebuilt on every open, so the device entries and their enabled state follow the current
        /// devices and playlist.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is iTunesLibraryViewModel)
            {
                var libraryVM = this.DataContext as iTunesLibraryViewModel;
                if (libraryVM != null)
                {
                    var contextMenu = sender as ContextMenu;
                    // Clearing first keeps repeated opens from stacking duplicate items.
                    contextMenu.Items.Clear();

                    MenuItem refreshMenuItem = new MenuItem();
                    refreshMenuItem.Header = LanguageResManager.GetResourceValue("Common_id_1");
                    refreshMenuItem.Style = (Style)TryFindResource("ListViewMenuItem");
                    refreshMenuItem.Command = libraryVM.RefreshCommand;
                    // The Command performs the refresh; the Click handler only subscribes to the
                    // finish event.
                    refreshMenuItem.Click += new RoutedEventHandler(RefreshedBtn_click);
                    contextMenu.Items.Add(refreshMenuItem);
              

                    MenuItem exportMenuItem = new MenuItem();
                    exportMenuItem.Header = LanguageResManager.GetResourceValue("Menu_ToPc");
                    exportMenuItem.Style = (Style)TryFindResource("ListViewMenuItem");
                    exportMenuItem.Command = libraryVM.ExportToPcCommand;
                    contextMenu.Items.Add(exportMenuItem);

                    var mainVM = ProgramCaches.getInstence().MainWindowVM;
                    if (mainVM != null && mainVM.MenuTabControlVM != null)
                    {
                        bool isEnabled = true;
                        // Send-to-device entries are disabled when the current playlist has kind
                        // 18; with no current playlist they stay enabled.
                        if (libraryVM._currPlaylist != null)
                            isEnabled = CheckMenuItemIsEnabled(libraryVM._currPlaylist);
                        var allAndroidDevices = mainVM.MenuTabControlVM.GetALLAndroidDeviceDataVM();
                        // One device gives a direct item tagged with it; several give a parent
                        // item with one child per device, named by DeviceName and tagged with that
                        // device; none gives no send entry.
                        if (allAndroidDevices.Count == 1)
                        {
                            MenuItem toDeviceMenuItem = new MenuItem();
                            toDeviceMenuItem.Header = LanguageResManager.GetResourceValue("Menu_ToDevice");
                            toDeviceMenuItem.Click += new RoutedEventHandler(AddToPlaylistMenuItem_Click);
                            toDeviceMenuItem.Tag = allAndroidDevices[0];
                            toDeviceMenuItem.IsEnabled = isEnabled;
                            contextMenu.Items.Add(toDeviceMenuItem);
                        }
                        else if (allAndroidDevices.Count > 1)
                        {
                            MenuItem toDeviceMenuItem = new MenuItem();
                            toDeviceMenuItem.Header = LanguageResManager.GetResourceValue("Menu_ToDevice");
                            toDeviceMenuItem.Style = (Style)TryFindResource("ListViewMenuItem");
                            toDeviceMenuItem.IsEnabled = isEnabled;
                            foreach (var device in allAndroidDevices)
                            {
                                MenuItem deviceItem = new MenuItem();
                                deviceItem.Header = device._arDevice.DeviceName;
                                deviceItem.Tag = device;
                                deviceItem.Style = (Style)TryFindResource("ListViewMenuItem");
                                deviceItem.Click += new RoutedEventHandler(AddToPlaylistMenuItem_Click);
                                toDeviceMenuItem.Items.Add(deviceItem);
                            }
                            contextMenu.Items.Add(toDeviceMenuItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add to playlist menuitem clicked event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddToPlaylistMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is iTunesLibraryViewModel)
            {
                var libraryVM = this.DataContext as iTunesLibraryViewModel;
                if (libraryVM != null)
                {
                    var menuItem = sender as MenuItem;
                    // The clicked item's Tag becomes the target device before the transfer starts
                    // with a null argument.
                    libraryVM.selectAndroidDevice = menuItem.Tag as DeviceDataViewModel;
                    libraryVM.iTunesToAndroid(null);
                }
            }
        }

        /// <summary>
        /// Check whether the menu item enabled
        /// </summary>
        /// <param name="playlistItemViewModel"></param>
        /// <returns></returns>
        private bool CheckMenuItemIsEnabled(iTunesLibraryPlaylistItemViewModel playlistItemViewModel)
        {
            // Returns false only for kind 18; a null playlist or any other kind returns true.
            bool isEnabled = true;
            if (playlistItemViewModel != null && playlistItemViewModel.DistinguishedKind == 18)
                isEnabled = false;
            return isEnabled;
        }
    }
}
