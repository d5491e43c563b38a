/*
 * Code-behind for a WPF user control that lists the apps on an Android device and passes user
 * actions to the ARAppViewModel in its DataContext. The checkbox, selection and uninstall handlers
 * keep each AndroidAppDataModel's IsSelected flag and the header select-all checkbox in step.
 * After a selection change, the toolbar is rebuilt through the device's detail view model. The
 * context menu is rebuilt from that detail view model's FileMenuList each time it opens, and
 * MenuButton_Click dispatches each item by its ToolButtonType tag. Scrolling collects the rows the
 * virtualizing panel has realized and asks the view model to load icons for that range only.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq; 
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARAppControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARAppControl : UserControl
    {
        /// <summary>
        /// Header select-all checkbox, taken from the sender in SelectAllCheckBox_Loaded. It stays
        /// null until that event fires, and the handlers that use it skip their work while it is
        /// null.
        /// </summary>
        public CheckBox selectAllCheckBox = null;

        /// <summary>
        /// ScrollViewer inside the title list view, found once on the first load and reused by
        /// ListViewItemsCount_Changed.
        /// </summary>
        ScrollViewer scrollViewer = null;

        /// <summary>
        /// Target device chosen in the To Device submenu by Item_Click. The ToDevice menu case
        /// consumes it and resets it to null, so each choice applies to one transfer.
        /// </summary>
        DeviceDataViewModel deviceDataVM;

        /// <summary>
        /// Makes TitleListView_Loaded do its work once. Loaded can fire again when the control is
        /// shown again, and subscribing to CollectionChanged a second time would run the handler
        /// twice per change.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Reused buffer of apps whose icons are requested on scroll; it is cleared at the start of
        /// every LoadScrollAppIconThumbnail call.
        /// </summary>
        private List<AndroidAppDataModel> loadArtworkList = new List<AndroidAppDataModel>();

        #region Column Percent
        /// <summary>
        /// Fractions of the border width given to each column by SetColumsWidth. For example, a
        /// width of 1000 gives name 466, version 310 and size 330. The operation fraction is not
        /// applied there.
        /// </summary>
        double nameColumProportion = 0.466;
        double versionColumProportion = 0.31;
        double sizeColumProportion = 0.33;
        double operationColumProportion = 0.2;
        #endregion

        public ARAppControl()
        {
            InitializeComponent();
        }

        private void AppView_DropFile(object sender, DragEventArgs e)
        {
            // The drop is handed to the shared FileDropHelper instance; this control does no
            // handling of its own.
            FileDropHelper.CreatInstance().ListView_Drop(e);
        }

        private void UnInstalButton_Clicked(object sender, RoutedEventArgs e)
        {
            ARAppViewModel vm = GetDataContext();
            if (vm != null && sender is Button)
            {
                Button tmpbtn = sender as Button;
                if (tmpbtn.DataContext is AndroidAppDataModel)
                {
                    AndroidAppDataModel appModel = tmpbtn.DataContext as AndroidAppDataModel;
                    // Every row is unchecked first and then only the clicked row is checked. This
                    // makes the uninstall act on this single app rather than on whatever was
                    // checked before.
                    vm.SetChildCheckBoxState(false);
                    appModel.IsSelected = true;
                    vm.UnInstallApp(appModel);
                }
            }
        }

        /// <summary>
        /// Returns the DataContext as ARAppViewModel, or null when it is unset or of another type;
        /// every caller here checks for null.
        /// </summary>
        private ARAppViewModel GetDataContext()
        {
            ARAppViewModel viewModel = null;
            if (this.DataContext is ARAppViewModel)
            {
                viewModel = this.DataContext as ARAppViewModel;
            }
            return viewModel;
        }

        #region CheckBox Seclect/UnSelect All
        /// <summary>
        /// Selection state of all sub-items modified by the main checkbox
        /// </summary>
        private void SelectAll_Clicked(object sender, RoutedEventArgs e)
        {
            ARAppViewModel vm = GetDataContext();
            if (vm != null && selectAllCheckBox!=null)
            {
                // Pushes the header's checked state down to every row through the view model.
                vm.SetChildCheckBoxState((bool)selectAllCheckBox.IsChecked);
            }
        }

        private void ChildCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ARAppViewModel vm = GetDataContext();
            if (vm != null && selectAllCheckBox != null)
            {
                // After one row changes, the header is recomputed from all rows, so it shows
                // checked only when the view model reports that every row is selected.
                selectAllCheckBox.IsChecked = vm.CheckSelectAllState();
            }
        }

        private void SelectAllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                selectAllCheckBox = sender as CheckBox;
            }

            ARAppViewModel viewmodel = GetDataContext();
            if (viewmodel != null && selectAllCheckBox != null)
            {
                // Syncs the header with the rows' current state when it loads, covering selections
                // made before the header existed.
                selectAllCheckBox.IsChecked = viewmodel.CheckSelectAllState();
            }
        }
        #endregion

        private void TitleListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                //Capturing the scrollViewer
                ListView lv = sender as ListView;
                if (lv != null)
                {
                    // FindVisualChild searches the ListView's visual tree for its ScrollViewer.
                    // The next line subscribes to changes in the item collection so that a refresh
                    // of the list can reset the scroll position.
                    if (scrollViewer == null)
                    {
                        scrollViewer = UITools.FindVisualChild<ScrollViewer>(lv);
                    }
                    (lv.Items as INotifyCollectionChanged).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (scrollViewer != null)
            {
                // Re-applies the current vertical offset. The header is then realigned
                // horizontally, and the list's own ScrollViewer is sent back to the top after each
                // change to the items.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset);
            }
            UITools.SetTitleListViewScrollBar(AppListView, true);
            var sv=UITools.FindVisualChild<ScrollViewer>(AppListView);
            sv?.ScrollToHome();
        }

        private void AppListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AndroidAppDataModel tagObject = null;
            // Selecting a row in the list also checks it and switches its operation button to the
            // hover style. Rows leaving the selection are unchecked and get the normal style back,
            // so list selection and the checkboxes share the same IsSelected flag.
            if (e.AddedItems != null)
            {
                foreach (var item in e.AddedItems)
                {
                    tagObject = item as AndroidAppDataModel;
                    if (tagObject != null)
                    {
                        tagObject.IsSelected = true;
                        tagObject.OperationButtonStyle = "ViewBtnHoverStyle";
                    }
                }
            }

            if (e.RemovedItems != null)
            {
                foreach (var item in e.RemovedItems)
                {
                    tagObject = item as AndroidAppDataModel;
                    if (tagObject != null)
                    {
                        tagObject.IsSelected = false;
                        tagObject.OperationButtonStyle = "ViewBtnStyle";
                    }
                }
            }

            // The header and the toolbar both follow the new selection.
            if (selectAllCheckBox != null)
            {
                ARAppViewModel viewmodel = GetDataContext();
                if (viewmodel != null && selectAllCheckBox != null)
                {
                    selectAllCheckBox.IsChecked = viewmodel.CheckSelectAllState();
                }
            }

            SetContextMenuTool();
        }

        #region RightMenu
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            ARAppViewModel currentVm = GetDataContext();
            // Returns at once when no detail view model can be found, which happens when the
            // device serial is empty or the main window view model is missing.
            ARDetailBaseControlViewModel detailVM = GetDetailControlVM(currentVm);
            if (detailVM == null)
            {
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            if (currentVm != null && menuItem != null)
            {
                if (menuItem.Tag != null)
                {
                    //Get the menu ViewModel
                    ARDetailBaseControlViewModel vm = GetDetailControlVM(currentVm);
                    menuItem.Tag.ToString();
                    object temp = menuItem.Tag;
                    // Tag holds the boxed ToolButtonType set in CreateContextMenuItems. Tags that
                    // match no case do nothing.
                    switch (temp)
                    {
                        case ToolButtonType.Refresh:
                            {
                                vm.OnRefreshCommand();
                            }
                            break;
                        case ToolButtonType.ToPC:
                            {
                                vm.OnToPCCommand();
                            }
                            break;
                        case ToolButtonType.Install:
                            {
                                vm.InstallOrUnInstallCommand(ToolButtonType.Install);
                            }
                            break;
                        case ToolButtonType.ToDevice:
                            // Sending to a device needs both a selected row and a device picked
                            // from the submenu; if either is missing, an alert window is shown
                            // instead.
                            if (AppListView.SelectedItem != null)
                            {
                                if (deviceDataVM != null)
                                {
                                    vm.OnMenuTabSelectionDeviceChangedEvent(deviceDataVM);
                                    // Cleared so that the next To Device action needs a fresh
                                    // choice.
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
                        case ToolButtonType.UnInstall:
                            {
                                vm.InstallOrUnInstallCommand(ToolButtonType.UnInstall);
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Get the ViewModel of the device's detail view.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARAppViewModel ARMusicVM)
        {
            // The detail view model is looked up by device serial through the main window view
            // model kept in ProgramCaches. An empty serial or a missing main window view model
            // yields null.
            string deviceID = ARMusicVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(deviceID))
            {
                return null;
            }
            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowVM != null)
            {
                return cache.MainWindowVM.GetAndroidDetailManageViewModel(deviceID);
            }
            return null;
        }
        #endregion

        #region ToDevice
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Rebuilt on every opening so the menu matches the current FileMenuList.
            CreateContextMenuItems(sender as ContextMenu);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The submenu item's Tag carries the target DeviceDataViewModel. Any other Tag leaves
            // the field null.
            deviceDataVM = (sender as MenuItem).Tag as DeviceDataViewModel;
        }
        #endregion


        #region - Slide the mouse to load the picture. -
        private void TitleListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //Synchronize the horizontal position of the list title and the items in the list.
            UITools.SetTitleListViewScrollBar(AppListView, true);
            // No icon loading is done when the list is empty or while the view model is refreshing
            // its data.
            if (AppListView.Items.Count == 0)
            {
                return;
            }
            ARAppViewModel itemsVM = this.DataContext as ARAppViewModel;
            if (itemsVM.IsRefreshData)
            {
                return;
            }
            // A virtualizing panel only holds realized rows, so its children approximate the rows
            // currently in view.
            VirtualizingStackPanel stackPanel = UITools.FindVisualChild<VirtualizingStackPanel>(AppListView);
            if (stackPanel != null)
            {
                List<AndroidAppDataModel> panelAudioList = new List<AndroidAppDataModel>();
                if (App.Current == null)
                {
                    return;
                }
                // Invoke runs the loop synchronously on the UI thread, so panelAudioList is
                // complete before it is passed on.
                App.Current.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < stackPanel.Children.Count; i++)
                    {
                        //Iterate through all loaded app projects.
                        AndroidAppDataModel dm = ((stackPanel.Children[i] as ListViewItem)).DataContext as AndroidAppDataModel;
                        panelAudioList.Add(dm);
                    }
                });

                LoadScrollAppIconThumbnail(itemsVM, panelAudioList);
            }
        }

        private void LoadScrollAppIconThumbnail(ARAppViewModel pdvm, List<AndroidAppDataModel> loadList)
        {
            if (loadList == null) return;
            // index is the position of the first realized row within APPList, and couted is the
            // number of realized rows.
            int index = 0; //Start to retrieve the index value of the thumbnail image of the specified file.
            int couted = 0;
            if (loadList != null && loadList.Count > 0)
            {
                AndroidAppDataModel file = loadList[0];
                index = pdvm.APPList.IndexOf(file);
                couted = loadList.Count;
            }

            loadArtworkList.Clear();
            // For example, with 100 apps, index 90 and 8 rows, items 90 to 97 are taken. With
            // index 95 the sum 103 exceeds 100, so the else branch takes items 95 to 99. If
            // IndexOf returns -1, the loop runs from -1 and skips the negative index.
            if ((couted + index) <= pdvm.APPList.Count)
            {
                for (int i = index; i < (couted + index); i++)
                {
                    //Iterate through all loaded app projects.
                    if (i >= 0)
                    {
                        AndroidAppDataModel model = pdvm.APPList[i];
                        if (model != null)
                        {
                            loadArtworkList.Add(model);
                        }
                    }
                }
            }
            else
            {
                for (int i = index; i < pdvm.APPList.Count; i++)
                {
                    //Iterate through all loaded app projects.
                    if (pdvm.APPList.Count > i)
                    {
                        loadArtworkList.Add(pdvm.APPList[i]);
                    }
                }
            }
            if (loadArtworkList != null && loadArtworkList.Count > 0)
            {
                // Icons are requested only for a non-empty range.
                pdvm.LoadAppIcon(loadArtworkList);
            }
            // Empties the caller's list after use.
            loadList.Clear();
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ARAppViewModel viewmodel = this.GetDataContext();
            if (viewmodel != null)
            {
                // Gives the view model a reference back to this control.
                viewmodel.viewControl = this;
            }
        }

        private void SetColumsWidth(double newWidth)
        {
            // Only the name, version and size columns are resized; the operation column keeps its
            // own width.
            NameColumn.Width = newWidth * nameColumProportion;
            versionName.Width = newWidth * versionColumProportion;
            SizeColumn.Width = newWidth * sizeColumProportion;
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list follows the border's width so that the column proportions apply to the
            // visible area.
            AppListView.Width = e.NewSize.Width;
            SetColumsWidth(e.NewSize.Width);
        }

        private void AppListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the header aligned horizontally with the items.
            UITools.SetTitleListViewScrollBar(AppListView, true);
        }

        public void SetContextMenuTool()
        {
            ARAppViewModel vm = this.DataContext as ARAppViewModel;
            ARDetailBaseControlViewModel detailcontrolVM = GetDetailControlVM(vm);
            if (detailcontrolVM == null)
            {
                return;
            }
            // Checked apps are collected from APPList, whether they were checked by checkbox or by
            // list selection.
            List<AndroidAppDataModel> selectedPhotoList = vm.APPList.ToList().FindAll((AndroidAppDataModel p) => { return p.IsSelected == true; });
            // With no checked apps, the default button set is shown; with one or more, the file
            // button set is shown.
            if (selectedPhotoList == null || selectedPhotoList.Count == 0)
            {
                //Initial menu buttons 
                detailcontrolVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
            }
            else if ( (selectedPhotoList.Count > 1) || (selectedPhotoList.Count == 1))
            {
                //Initial menu buttons 
                detailcontrolVM.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
            }
        }

        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            ARAppViewModel vm = this.DataContext as ARAppViewModel;
            ARDetailBaseControlViewModel detailcontrolVM = GetDetailControlVM(vm);
            if (detailcontrolVM == null)
            {
                return;
            }
            // Cleared first so that repeated openings don't stack duplicate entries.
            contextMenu.Items.Clear();
            for (int i = 0; i < detailcontrolVM.FileMenuList.Count; i++)
            {
                ToolButtonModel toolInfo = detailcontrolVM.FileMenuList[i];
                // The Setting entry is left out of the context menu.
                if (toolInfo.ToolBtnType != ToolButtonType.Setting)
                {
                    // Tag carries the ToolButtonType that MenuButton_Click switches on, and the
                    // ListViewMenuItem style comes from application resources.
                    MenuItem item = new MenuItem()
                    {
                        Header = toolInfo.ToolBtnName,
                        Tag = toolInfo.ToolBtnType,
                        Style = (System.Windows.Style)Application.Current.TryFindResource("ListViewMenuItem")
                    };
                    item.DataContext = toolInfo;
                    item.Click += MenuButton_Click;
                    contextMenu.Items.Add(item);
                }
            }
        }
    }
}
