/*
 * Code-behind for a category selection panel bound to a SelectMenuViewModel. It keeps the panel
 * sized to the control, drives item selection through the select-all box and the per-item check
 * boxes, and builds a destination menu on demand. Picking a destination updates the view model's
 * display text, current type and ExportLocation, and copies that location into the RecoverySingle
 * instance's ExportPath. Each selection change ends with vm.SelectItemHandle(), so the view model
 * recomputes its state after items change.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia;

namespace AndroidTransfer.View.ViewControl.MergeClone
{
    /// <summary>
    /// SelectMenuCategoryControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectMenuCategoryControl : UserControl
    {
        public SelectMenuCategoryControl()
        {


            InitializeComponent();

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stretches mainPanel to the control's new size, so its size follows the control's.
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            mainPanel.Width = width;
            mainPanel.Height = height;
        }

        private void listContent_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void mainPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top margin depends on whether the new height is even: a height of 100 gives a
            // 1-pixel top margin, and 101 gives none.
            if (e.NewSize.Height % 2 == 0)
            {
                contentBorder.Margin = new Thickness(0, 1, 0, 0);
            }
            else
            {
                contentBorder.Margin = new Thickness(0, 0, 0, 0);
            }
        }


        private void SellectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectMenuViewModel vm = this.DataContext as SelectMenuViewModel;
            if (vm != null)
            {
                if (vm.AllExportMenuItems.Count > 0)
                {
                    var selectItems = vm.AllExportMenuItems.ToList().FindAll(p => p.IsSelected);

                    // IsChecked is a nullable bool. If it is null, no item changes, but
                    // SelectItemHandle below still runs.
                    if (SelectAll.IsChecked == false)
                    {
                        vm.AllExportMenuItems.ToList().ForEach(p => p.IsSelected = false);

                    }
                    else if (SelectAll.IsChecked == true)
                    {
                        vm.AllExportMenuItems.ToList().ForEach(p => p.IsSelected = true);
                    }
                    // Runs after every bulk change so the view model can react to the new
                    // IsSelected values. The whole block is skipped when AllExportMenuItems is
                    // empty.
                    vm.SelectItemHandle();

                }
            }
        }

        private void DistinctSelectAll_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SelectMenuViewModel vm = this.DataContext as SelectMenuViewModel;
            if (vm != null)
            {
                // A single item's check box has already toggled its own IsSelected through
                // binding; this only tells the view model to re-evaluate.
                vm.SelectItemHandle();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SelectMenuViewModel vm = this.DataContext as SelectMenuViewModel;
            if (vm != null)
            {
                // Sets IsDistinctSelect every time the control loads, as long as the DataContext
                // is already a SelectMenuViewModel.
                vm.IsDistinctSelect = true;
            }
        }

        private void operateBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateCategoryMenuItems();
        }
        /// <summary>
        /// 创建菜单项
        /// </summary>
        public void CreateCategoryMenuItems()
        {
            if (Application.Current != null)
            {
                // Dispatcher.Invoke runs the menu construction on the UI thread, so this method
                // can be called from other threads. A new ContextMenu is built on every call.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ContextMenu itemsPanelContextMenu = new ContextMenu();
                    itemsPanelContextMenu.Width = 160;
                    itemsPanelContextMenu.Style = this.TryFindResource("DownLoadCheckboxContextMenu") as Style;
                    itemsPanelContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    // These offsets move the Bottom-placed menu 40 pixels up and 10 pixels left of
                    // the default position below this control.
                    itemsPanelContextMenu.VerticalOffset = -40;
                    itemsPanelContextMenu.HorizontalOffset = -10;

                    CommonCreateMenuItems(itemsPanelContextMenu);
                    // The placement target must be set before IsOpen so the Bottom placement is
                    // measured against this control.
                    itemsPanelContextMenu.PlacementTarget = this;
                    // The menu is built to be shown: open it below this control.
                    itemsPanelContextMenu.IsOpen = true;
                }));
            }
        }
        /// <summary>
        /// 通用创建菜单项
        /// </summary>
        /// <param name="contextMenu"></param>
        private void CommonCreateMenuItems(ContextMenu contextMenu)
        {



            if (this.DataContext is SelectMenuViewModel)
            {
                SelectMenuViewModel vm = this.DataContext as SelectMenuViewModel;
                if (vm != null)
                {
                    // Adds one menu item per DownLoadToModel, in collection order. Each item
                    // carries its model as DataContext so OnMenuItemClick can read it back.
                    foreach (DownLoadToModel sitem in vm.DownLoadToType)
                    {
                        MenuItem newMenuItem = new MenuItem();
                        newMenuItem.DataContext = sitem;
                        newMenuItem.Header = sitem.DisplayType;
                        newMenuItem.Style = this.TryFindResource("downloadMenuItemStyle") as Style;
                        newMenuItem.Click += new RoutedEventHandler(OnMenuItemClick);
                        contextMenu.Items.Add(newMenuItem);
                    }
                }

            }
        }

        /// <summary>
        /// 菜单项点击操作事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is SelectMenuViewModel)) { return; }
            SelectMenuViewModel vm = this.DataContext as SelectMenuViewModel;
            if (vm != null)
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem.DataContext is DownLoadToModel)
                {
                    DownLoadToModel downLoadMediaModel = menuItem.DataContext as DownLoadToModel;
                    if (downLoadMediaModel != null)
                    {
                        #region 下载到类型
                        // Only the Other type asks the user for a folder. Every other type uses
                        // its preset path and shows its DisplayType.
                        if (downLoadMediaModel.DownloadType == DownLoadType.Other)
                        {
                            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                downLoadMediaModel.DownLoadPath = dialog.SelectedPath;
                                // After C# unescaping the pattern is ^[A-Z]{1}:\\$, which matches
                                // only an uppercase drive root such as "D:\".
                                var regex = "^[A-Z]{1}:\\\\$";
                                if (Regex.IsMatch(dialog.SelectedPath, regex))
                                {
                                    // A drive root is shown without its backslash, so "D:\" is
                                    // displayed as "D:".
                                    vm.CurrentDownLoadStr = downLoadMediaModel.DownLoadPath.Replace("\\", "");
                                }
                                else
                                {
                                    // A deeper folder is shown through the view model's
                                    // GetDirectoryName.
                                    vm.CurrentDownLoadStr = vm.GetDirectoryName(downLoadMediaModel.DownLoadPath);
                                }
                                vm.CurrentDownLoadType = downLoadMediaModel;
                            }
                        }
                        else
                        {
                            vm.CurrentDownLoadStr = downLoadMediaModel.DisplayType;
                            vm.CurrentDownLoadType = downLoadMediaModel;
                        }
                        // Runs even when the folder dialog is cancelled. In that case
                        // ExportLocation is set to whatever DownLoadPath the Other model already
                        // held.
                        vm.ExportLocation = downLoadMediaModel.DownLoadPath;
                        // Copies the chosen location into the shared RecoverySingle instance so
                        // that it sees the same export path.
                        RecoverySingle.CreateInstence().ExportPath = vm.ExportLocation;
                        #endregion
                    }
                }
            }


        }


    }
}
