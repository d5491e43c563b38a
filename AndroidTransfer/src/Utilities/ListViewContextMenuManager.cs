/*
 * Builds and handles the right-click menu of a WPF list view from a list of toolbar buttons.
 * CreateMenuItem fills the ContextMenu with one item per button, skipping Setting, and binds each
 * item to the view's DetailManagerBase view model. For most item categories it also adds a submenu
 * of the other connected Android devices. MenuItem_Click later finds the device's detail view
 * model by serial number and runs the command matching the clicked item's ToolButtonType. The
 * target device for exporting to another Android device is kept in contentToDeviceDataVM and
 * cleared after use, and callers share one instance through GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using ToolsHelper.SysLog;
namespace AndroidTransfer.Utilities
{
    public class ListViewContextMenuManager
    {
        /// <summary>
        /// Target device for Export2Android. GetDeviceList and Item_Click write it, and
        /// MenuItem_Click reads and resets it. Because the instance is shared, every menu built
        /// through this class uses the same field.
        /// </summary>
        private DeviceDataViewModel contentToDeviceDataVM;

        private static ListViewContextMenuManager contextMenuManager = null;
        private static object lockObject = new object();

        /// <summary>
        /// 单例实现 线程安全
        /// </summary>
        /// <returns></returns>
        public static ListViewContextMenuManager GetInstance()
        {
            // The lock keeps two threads from each creating an instance when the first calls race.
            lock (lockObject)
            {
                if (contextMenuManager == null)
                {
                    contextMenuManager = new ListViewContextMenuManager();
                }
                return contextMenuManager;
            }
        }

        /// <summary>
        /// 创建右键菜单内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="userControl"></param>
        public void CreateMenuItem(Object sender, System.Windows.Controls.UserControl userControl, List<ToolButtonModel> toolsList, bool isShowAdd = true)
        {
            DetailManagerBase detailViewModel = userControl.DataContext as DetailManagerBase;

            //托盘菜单不会获得DataContext上下文.
            string serialNo = "";
            MenuItemCategory itemCategory = MenuItemCategory.Other;

            // With a view model, an empty serial number aborts the menu. Without one, serialNo
            // stays "" and the category stays Other.
            if (detailViewModel != null && detailViewModel.menuItemModel != null)
            {
                serialNo = detailViewModel.menuItemModel.SerialNo;

                if (string.IsNullOrEmpty(serialNo))
                {
                    return;
                }
                itemCategory = detailViewModel.menuItemModel.ItemCategory;
            }

            //菜单是ContextMenu
            ContextMenu menu = sender as ContextMenu;
            if (menu == null)
            {
                return;
            }

            //清空菜单项
            menu.Items.Clear();
            // The menu is cleared before this check, so a missing style leaves an empty menu that
            // is never opened.
            if (Application.Current.TryFindResource("ListViewMenuItem") == null)
            {
                return;
            }

            for (int i = 0; i < toolsList.Count; i++)
            {
                ToolButtonModel toolItem = toolsList[i];

                //设置按钮需要在右键菜单中移除
                if (toolItem.ToolBtnType == ToolButtonType.Setting)
                {
                    continue;
                }

                #region ---创建MenuItem---
                MenuItem menuItem = new MenuItem()
                {
                    Header = toolItem.ToolBtnName,
                    Tag = toolItem.ToolBtnType,
                    Style = Application.Current.TryFindResource("ListViewMenuItem") as Style
                };

                // 每个菜单都需要绑定的Model对应，或是父菜单去绑定，由于各个菜单的绑定代码类似，所以这里是抽象出来的一部分
                menuItem.DataContext = detailViewModel;

                menuItem.Click += new RoutedEventHandler(MenuItem_Click);
                menu.Items.Add(menuItem);

                // Ring tones and apps get no device submenu. Every other category, including Other
                // from a menu without a view model, queries the other devices.
                switch (itemCategory)
                {
                    case MenuItemCategory.RingTones:
                    case MenuItemCategory.Apk:

                        break;
                    default:
                        // Called once per item, so each item gets its own device submenu and the
                        // stored target is reset each time.
                        GetDeviceList(menuItem, serialNo);
                        break;
                }
                #endregion
            }

            // The menu is opened from code after it has been filled.
            menu.IsOpen = true;
        }

        /// <summary>
        /// 获取其余的设备列表
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="deviceNumber"></param>
        private void GetDeviceList(MenuItem menuItem, string deviceNumber)
        {
            List<DeviceDataViewModel> AndroidList = new List<DeviceDataViewModel>();
            // Reset on every call, so a target chosen for an earlier menu is not reused.
            contentToDeviceDataVM = null;
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM == null || mainVM.MenuTabControlVM == null)
            {
                return;
            }

            // Asks the tab control for the devices other than the one with this serial number.
            AndroidList = mainVM.MenuTabControlVM.GetOtherAndroidDeviceDataVM(deviceNumber);
            // With several other devices, each one becomes a submenu entry carrying the device in
            // Tag. With exactly one, it is chosen at once and no submenu is shown. With none, the
            // target stays cleared.
            if (AndroidList != null && AndroidList.Count > 0)
            {
                if (AndroidList.Count > 1)
                {
                    MenuItem item = null;

                    AndroidList.ForEach(p =>
                    {
                        item = new MenuItem
                        {
                            Header = p.DeviceName,
                            Tag = p,
                        };
                        item.Click += Item_Click;
                        menuItem.Items.Add(item);
                    });
                }
                else
                {
                    contentToDeviceDataVM = AndroidList[0];
                }
            }
        }

        #region 菜单选择方法
        /// <summary>
        /// 点击选择菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var menu = sender as MenuItem;

            // Only the target is stored here. Click is a bubbling routed event, so it then reaches
            // the parent item's MenuItem_Click, which performs the export with this device.
            contentToDeviceDataVM = (DeviceDataViewModel)menu.Tag;
        }

        /// <summary>
        /// 右键菜单的选择操作.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string serialNo = "";

            // Tag carries the ToolButtonType set in CreateMenuItem; without it no command can be
            // chosen.
            if (menuItem == null || menuItem.Tag == null)
            {
                return;
            }

            DetailManagerBase detailViewModel = menuItem.DataContext as DetailManagerBase;
            if (null == detailViewModel || detailViewModel.menuItemModel == null)
            {
                return;
            }

            serialNo = detailViewModel.menuItemModel.SerialNo;

            ProgramCaches caches = ProgramCaches.getInstence();
            ARDetailBaseControlViewModel detailManageViewModel = null;
            if (caches.MainWindowVM != null)
            {
                // The detail view model is looked up by the same serial number the menu was built
                // for; if it is not found, nothing runs.
                detailManageViewModel= caches.MainWindowVM.GetAndroidDetailManageViewModel(serialNo);
            }
            
            if (detailManageViewModel == null)
            {
                return;
            }

            if (menuItem.Tag != null)
            {
                // Stop, Export and Star have no action from this menu.
                switch ((ToolButtonType)menuItem.Tag)
                {
                    case ToolButtonType.Refresh:
                        detailManageViewModel.OnRefreshCommand();
                        break;
                    case ToolButtonType.Add:
                        detailManageViewModel.OnAddCommand();
                        break;
                    case ToolButtonType.Import:
                        detailManageViewModel.OnImportDataCommand();
                        break;
                    case ToolButtonType.Stop:
                    case ToolButtonType.Export:
                        break;
                    case ToolButtonType.Export2PC:
                        detailManageViewModel.OnToPCCommand();
                        break;
                    case ToolButtonType.Export2Android:
                        // The alert is shown when no target device was chosen or found.
                        if (contentToDeviceDataVM != null)
                        {
                            detailManageViewModel.OnMenuTabSelectionDeviceChangedEvent(contentToDeviceDataVM);
                            // Cleared so the next export has to pick its target again.
                            contentToDeviceDataVM = null;
                        }
                        else
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                        }

                        break;
                    case ToolButtonType.Export2iTunes:
                        detailManageViewModel.OnToiTunesCommand();
                        break;
                    case ToolButtonType.Delete:
                        detailManageViewModel.OnDeleteCommand();
                        break;
                    case ToolButtonType.Star:
                        break;
                    case ToolButtonType.Install:
                        detailManageViewModel.InstallOrUnInstallCommand(ToolButtonType.Install);
                        break;
                    case ToolButtonType.UnInstall:
                        detailManageViewModel.InstallOrUnInstallCommand(ToolButtonType.UnInstall);
                        break;
                }
            }
        }
        #endregion
    }
}
