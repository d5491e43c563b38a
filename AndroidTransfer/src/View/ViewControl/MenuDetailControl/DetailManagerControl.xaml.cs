/*
 * Code-behind for a detail page that has a category picker and a row of tool buttons. On load, it
 * subscribes to app-wide drag and language events, registers itself with its
 * DetailControlViewModel, and builds a category context menu from the current device's
 * DeviceViewModel menu lists. Clicking the picker checks the entry that matches the view model's
 * CurrMenuItem, then opens the menu. Choosing a different entry asks the main window view model to
 * switch the detail view. Loaded handlers on the tool buttons and radio buttons give their bound
 * models a reference back to the control.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.View.ViewControl.MenuDetailControl
{
    /// <summary>
    /// DetailManagerControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetailManagerControl : UserControl
    {
        Storyboard _moveStoryboard = null;
        Storyboard _movetoHideStoryboard = null;


        public DetailManagerControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Keeps detailControl filling the whole width and the height left under topPanel; for
        /// example, a 600-high control with a 50-high topPanel gives detailControl 550.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            detailControl.Width = width;
            detailControl.Height = height - topPanel.ActualHeight;
        }

        /// <summary>
        /// Checks first so the right entry is marked before the menu shows; the width of 225
        /// replaces the 200 set when the menu was built.
        /// </summary>
        private void CategorySelCheckBox_Click(object sender, RoutedEventArgs e)
        {

            SetMenuSelectItem();

            if (CategorySelCheckBox.ContextMenu != null)
            {
                CategorySelCheckBox.ContextMenu.Width = 225;
                CategorySelCheckBox.ContextMenu.IsOpen = true;
            }

        }

        /// <summary>
        /// Runs on every Loaded, and each run adds another handler to the singleton's events. It
        /// then hands this view to the view model and builds the menu.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            RadioNotification radioNotificatin = RadioNotification.getInstence();
            radioNotificatin.WindowDragOrDeactivatedEvent += new RadioNotification.WindowDragOrDeactivatedHandler(radioNotificatin_WindowDragOrDeactivatedEvent);
            radioNotificatin.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(RadioNotificatin_UpdateLanguageEvent);

            if (this.DataContext is DetailControlViewModel)
            {
                ((DetailControlViewModel)this.DataContext).DetailControlView = this;
            }
            CreateCategoryMenuItems();
        }

        /// <summary>
        /// Rebuilding replaces the whole menu, so each header is read again from its model's
        /// MenuItemName.
        /// </summary>
        private void RadioNotificatin_UpdateLanguageEvent()
        {
            CreateCategoryMenuItems();
        }

        /// <summary>
        /// Also called on a left mouse press inside this control, so the device popup closes on
        /// drag, deactivation or a click here.
        /// </summary>
        void radioNotificatin_WindowDragOrDeactivatedEvent()
        {
            if (PopupToDeviceMenu != null)
            {
                PopupToDeviceMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// 创建Category菜单
        /// </summary>
        private void CreateCategoryMenuItems()
        {
            // With no main window view model yet, the method returns and the checkbox keeps
            // whatever menu it had.
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (mainViewModel is null)
                return;
            string currDeviceSerialNumber = mainViewModel.MenuTabControlVM.GetCurrDeviceSerialNumber();
            // The menu depends on the device that is selected now; without a cached DeviceView
            // whose DataContext is a DeviceViewModel, no menu is built or replaced.
            UserControl deviceControl = CacheControlManger.getInstence().GetContentControl(ControlViewEnum.DeviceView, currDeviceSerialNumber);

            if (deviceControl != null && deviceControl.DataContext is DeviceViewModel)
            {
                // Placed under the checkbox, with negative offsets that pull it 40 up and 10 left
                // so it overlaps the picker.
                ContextMenu menu = new ContextMenu()
                {
                    Width = 200,
                    Style = (Style)this.TryFindResource("categoryContextMenu"),
                    Placement = PlacementMode.Bottom,
                    PlacementTarget = this.CategorySelCheckBox,
                    VerticalOffset = -40,
                    HorizontalOffset = -10,
                };

                DeviceViewModel deviceViewModel = deviceControl.DataContext as DeviceViewModel;
                // The full item list serves as the pool where folder children are looked up; a
                // null AllMenuItemsList just means folders get no children.
                List<MenuItemModel> deviceMenuItemsSecondLineList = deviceViewModel.AllMenuItemsList?.ToList();
                // First-line items are added before second-line items, and that order is the order
                // in the menu.
                CommonCreateMenuItems(menu, deviceViewModel.DeviceMenuItemsFirstLineList.ToList(), deviceMenuItemsSecondLineList);
                CommonCreateMenuItems(menu, deviceViewModel.DeviceMenuItemsSecondLineList.ToList(), deviceMenuItemsSecondLineList);

                this.CategorySelCheckBox.ContextMenu = menu;
            }
        }

        /// <summary>
        /// Builds at most two levels. Top items come from menuItemList, and a folder's children are
        /// the items in allItemList whose ParentItemCategory equals the folder's ItemCategory. A
        /// child that is itself a folder gets neither children nor a click handler.
        /// </summary>
        private void CommonCreateMenuItems(ContextMenu contextMenu, List<MenuItemModel> menuItemList, List<MenuItemModel> allItemList)
        {
            foreach (MenuItemModel menuItemTmp in menuItemList)
            {
                // 设置菜单集合
                var menuItem = new MenuItem()
                {
                    DataContext = menuItemTmp,
                    Header = menuItemTmp.MenuItemName,
                    Style = (Style)this.TryFindResource("menuItemStyle"),
                };

                // 设置菜单图标
                var img = new Image()
                {
                    Source = new BitmapImage(new Uri(menuItemTmp.DetailImgPath)),
                    Width = 20,
                    Height = 20,
                };
                menuItem.Icon = img;



                // Only leaf items switch views; a folder only opens its submenu.
                if (menuItemTmp.ItemType != MenuItemType.folder)
                {
                    menuItem.Click += new RoutedEventHandler(OnMenuItemClick);
                }
                else if (allItemList != null && allItemList.Count > 0)
                {
                    // FindAll returns an empty list, never null, when no item names this folder as
                    // parent, and then the folder gets no children.
                    List<MenuItemModel> menuItemList3 = allItemList.FindAll(t => t.ParentItemCategory == menuItemTmp.ItemCategory);
                    if (menuItemList3 != null && allItemList.Count > 0)
                    {
                        foreach (MenuItemModel detailMenuItemTmp in menuItemList3)
                        {

                            // 设置菜单集合
                            var detailMenuItem = new MenuItem()
                            {
                                DataContext = detailMenuItemTmp,
                                Style = (Style)this.TryFindResource("menuItemStyle"),
                            };

                            // 设置菜单图标
                            var detailImg = new Image()
                            {
                                Source = new BitmapImage(new Uri(detailMenuItemTmp.DetailImgPath)),
                                Width = 20,
                                Height = 20,
                            };
                            detailMenuItem.Icon = detailImg;

                            detailMenuItem.Header = detailMenuItemTmp.MenuItemName;
                            if (detailMenuItemTmp.ItemType != MenuItemType.folder)
                            {
                                detailMenuItem.Click += new RoutedEventHandler(OnMenuItemClick);
                            }
                            menuItem.Items.Add(detailMenuItem);
                        }
                    }
                }
                contextMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Clears every check, then marks the entry whose ItemCategory matches CurrMenuItem. For a
        /// child of folder F, both the child and F are checked. Every item must be a MenuItem whose
        /// DataContext is a MenuItemModel, as CommonCreateMenuItems builds them.
        /// </summary>
        private void SetMenuSelectItem()
        {
            if (this.DataContext is DetailControlViewModel)
            {
                MenuItemModel selectMenuItemModel = ((DetailControlViewModel)this.DataContext).CurrMenuItem;
                if (selectMenuItemModel != null)
                {
                    var myContextMenu = CategorySelCheckBox.ContextMenu;
                    if (myContextMenu != null)
                    {

                        ItemCollection itemCollection = myContextMenu.Items;
                        if (itemCollection != null && itemCollection.Count > 0)
                        {
                            foreach (var itemTmp in itemCollection)
                            {
                                // Unchecked before comparing, so the check left from an earlier
                                // selection is removed.
                                MenuItem tmpMenuItem1 = (MenuItem)itemTmp;
                                tmpMenuItem1.IsChecked = false;
                                var curModel1 = tmpMenuItem1.DataContext as MenuItemModel;
                                if (curModel1.ItemType == MenuItemType.folder)
                                {
                                    // Each child is reset before comparing, so only the matching
                                    // child and its folder stay checked.
                                    foreach (var itemTmp2 in tmpMenuItem1.Items)
                                    {
                                        MenuItem tmpMenuItem2 = (MenuItem)itemTmp2;
                                        tmpMenuItem2.IsChecked = false;
                                        MenuItemModel modelTmp = tmpMenuItem2.DataContext as MenuItemModel;
                                        if (modelTmp.ItemCategory == selectMenuItemModel.ItemCategory)
                                        {
                                            tmpMenuItem2.IsChecked = true;
                                            tmpMenuItem1.IsChecked = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (curModel1.ItemCategory == selectMenuItemModel.ItemCategory)
                                    {
                                        tmpMenuItem1.IsChecked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Comparing with CurrMenuItem means choosing the category already shown does nothing; any
        /// other leaf makes the main window view model switch the detail view.
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is DetailControlViewModel))
                return;
            MenuItemModel selectMenuItemModel = ((DetailControlViewModel)this.DataContext).CurrMenuItem;
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.DataContext is MenuItemModel)
            {
                MenuItemModel menuItemModel = menuItem.DataContext as MenuItemModel;
                if (menuItemModel.ItemCategory != selectMenuItemModel.ItemCategory)
                {
                    ProgramCaches.getInstence().MainWindowVM.SwitchDetailMainControlView(menuItemModel);
                }
            }
        }

        /// <summary>
        /// Marking the right-button release as handled stops it from opening the context menu, so
        /// the menu opens only through the left-click handler.
        /// </summary>
        private void CategorySelCheckBox_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (CategorySelCheckBox.ContextMenu != null)
            {
                CategorySelCheckBox.ContextMenu.IsOpen = false;
            }
        }

        private void leftCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // centerLine can still be null if Checked fires while the XAML is loading, before the
            // named field is set.
            if (centerLine != null)
            {
                centerLine.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Gives the bound ToolButtonModel a reference to its ToolBtnControl; other DataContext
        /// types are left alone.
        /// </summary>
        private void ToolBtnControl_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBtnControl toolBtnControl = sender as ToolBtnControl;
            if (toolBtnControl.DataContext is ToolButtonModel)
            {
                ((ToolButtonModel)toolBtnControl.DataContext).ToolBtnControlObj = toolBtnControl;
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radioNotificatin_WindowDragOrDeactivatedEvent();
        }

        /// <summary>
        /// Same pattern for the radio buttons: the SwitchButtonModel keeps the RadioButton that
        /// shows it.
        /// </summary>
        private void leftCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton.DataContext is SwitchButtonModel)
            {
                ((SwitchButtonModel)radioButton.DataContext).ToolBtnControlObj = radioButton;
            }
        }

        /// <summary>
        /// Marks Space as handled so the key press goes no further along its route.
        /// </summary>
        private void ToolBtnControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
