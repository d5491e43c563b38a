/*
 * Code-behind for a WPF user control that hosts a detail page with a category drop-down, tool and
 * switch buttons, a search box and a page-switch animation. On Loaded it registers itself with the
 * ProgramCaches singleton, sets the top title, subscribes to two RadioNotification events and
 * builds the category ContextMenu from the view model's menu list. Unloaded reverses the
 * registration and the subscriptions, so Loaded and Unloaded must stay paired. Clicking the
 * category checkbox marks the current category and opens the menu at a custom position. Picking a
 * different category asks the view model to switch views.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.SwitchControlAnimation;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl {
    
    
    /// <summary>
    /// ARDetailBaseControl
    /// </summary>
    public partial class ARDetailBaseControl : System.Windows.Controls.UserControl {
        
        public ARDetailBaseControl() {
            InitializeComponent();
        }
        
        /// <summary>
        /// Gives detailControl the full width and whatever height remains below topPanel and
        /// firstRow. For example, a new height of 600 with topPanel at 50 and firstRow at 40 gives
        /// 510. It reads their ActualHeight at resize time, so the result follows their current
        /// layout.
        /// </summary>
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            var w = e.NewSize.Width;
            var h = e.NewSize.Height;

            this.detailControl.Width = w;
            this.detailControl.Height = h- this.topPanel.ActualHeight - this.firstRow.ActualHeight;
        }

        /// <summary>
        /// 返回按钮、下拉列表
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            ProgramCaches instence = ProgramCaches.getInstence();
            instence.ARBaseView = this;
            instence.MainWindowVM?.SetTopTitle("Main_Menu_DM");
            instence.IsDistinctSelect = true;

            RadioNotification radioNotificatin = RadioNotification.getInstence();
            // Removing before adding keeps exactly one subscription if Loaded runs again. A new
            // delegate for the same target and method compares equal, so -= removes the earlier
            // one.
            radioNotificatin.WindowDragOrDeactivatedEvent -= new RadioNotification.WindowDragOrDeactivatedHandler(this.RadioNotificatin_WindowDragOrDeactivatedEvent);
            radioNotificatin.WindowDragOrDeactivatedEvent += new RadioNotification.WindowDragOrDeactivatedHandler(this.RadioNotificatin_WindowDragOrDeactivatedEvent);//窗口位置修改时,关闭关时菜单
            radioNotificatin.UpdateLanguageEvent -= this.RadioNotificatin_UpdateLanguageEvent;
            radioNotificatin.UpdateLanguageEvent += this.RadioNotificatin_UpdateLanguageEvent;

            // The as-cast and the is-check test the same DataContext, so the view model is
            // non-null inside the branch. It gets a back reference to this view before
            // SubmitUMSRecord runs.
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel arDetailBaseControlVM = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel;
            if (this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel) {
                arDetailBaseControlVM.ARDetailView = this;
                arDetailBaseControlVM.SubmitUMSRecord();
            }
            // With any other DataContext type no menu is built here, and CategorySelCheckBox keeps
            // whatever ContextMenu it already had.
            this.CreateCategoryMenuItems();
        }

        /// <summary>
        /// 更新语言
        /// </summary>
        private void RadioNotificatin_UpdateLanguageEvent() {
            // The whole ContextMenu is replaced, so the headers take the MenuItemName values the
            // view model returns now.
            this.CreateCategoryMenuItems();
        }

        /// <summary>
        /// 创建Category菜单
        /// </summary>
        private void CreateCategoryMenuItems() {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel arDetailBaseControlVM = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel;
            if (this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel) {
                List<AndroidTransfer.Model.MenuItemModel> allItemList = arDetailBaseControlVM.GetARDeviceMenuList();
                // A new menu is built on every call. Its Bottom placement and 200 width are
                // overridden by CategorySelCheckBox_Click before it opens.
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Width = 200d;
                contextMenu.Style = this.TryFindResource("categoryContextMenu") as Style;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.PlacementTarget = this.CategorySelCheckBox;
                contextMenu.VerticalOffset = -40d;
                contextMenu.HorizontalOffset = -10d;
                this.CommonCreateMenuItems(contextMenu, allItemList);

                this.CategorySelCheckBox.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// 通用创建菜单
        /// </summary>
        private void CommonCreateMenuItems(ContextMenu contextMenu, List<AndroidTransfer.Model.MenuItemModel> allItemList) {
            // Creates one MenuItem per model, in list order, and keeps the model as DataContext so
            // selection and click handling can compare ItemCategory. An empty list gives an empty
            // menu.
            foreach (var item in allItemList) {
                MenuItem menuItem = new MenuItem();
                menuItem.DataContext = item;
                menuItem.Header = item.MenuItemName;
                menuItem.Style = this.TryFindResource("menuItemStyle") as Style;
                Image headerImg = new Image();
                // DetailImgPath must be an absolute URI string, because the Uri constructor throws
                // UriFormatException on a relative one.
                headerImg.Source = new BitmapImage(new Uri(item.DetailImgPath));
                headerImg.Stretch = Stretch.None;
                headerImg.VerticalAlignment = VerticalAlignment.Center;
                menuItem.Icon = headerImg;

                menuItem.Click += new RoutedEventHandler(this.OnMenuItemClick);
                contextMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// 设置菜单选中
        /// </summary>
        private void SetMenuSelectItem() {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel contextM = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel;
            // Matching is by ItemCategory, not by reference. Every item is unchecked first, then
            // any item whose category equals the current one is checked. Nothing changes when
            // CurrMenuItem is null.
            AndroidTransfer.Model.MenuItemModel currItem = contextM.CurrMenuItem;
            if (currItem != null) {
                ItemCollection menuItems = this.CategorySelCheckBox.ContextMenu.Items;
                if (menuItems != null && menuItems.Count > 0) {
                    // The cast to MenuItem holds because CommonCreateMenuItems only adds MenuItem
                    // objects.
                    foreach (MenuItem item in menuItems) {
                        item.IsChecked = false;
                        if ((item.DataContext as AndroidTransfer.Model.MenuItemModel).ItemCategory == currItem.ItemCategory) {
                            item.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 点击菜单进行界面切换
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e) {
            AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel contextM = this.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel;
            if (!(this.DataContext is AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.ARDetailBaseControlViewModel)) {
                return;
            }
            AndroidTransfer.Model.MenuItemModel currItem = contextM.CurrMenuItem;
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.DataContext is AndroidTransfer.Model.MenuItemModel) {
                AndroidTransfer.Model.MenuItemModel menuModel = menuItem.DataContext as AndroidTransfer.Model.MenuItemModel;
                // Choosing the category that is already shown does nothing. Only a different
                // category passes the chosen model to SwitchViewControl.
                if (menuModel.ItemCategory != currItem.ItemCategory) {
                    contextM.SwitchViewControl(menuModel);
                }
            }
        }

        /// <summary>
        /// 拖动窗体关时菜单
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Runs in the tunnelling preview phase, so any left press inside the control closes
            // PopupToDeviceMenu before child elements handle the press.
            this.RadioNotificatin_WindowDragOrDeactivatedEvent();
        }

        /// <summary>
        /// 拖动窗体关时菜单
        /// </summary>
        private void RadioNotificatin_WindowDragOrDeactivatedEvent() {
            // Closes the popup only when the PopupToDeviceMenu field is set.
            if(this.PopupToDeviceMenu!=null)
            this.PopupToDeviceMenu.IsOpen = false;
        }

        /// <summary>
        /// 按下空格屏蔽空格
        /// </summary>
        private void ToolBtnControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Marks Space as handled so the key is not processed further for the tool button.
            if (e.Key == Key.Space) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 工具按钮
        /// </summary>
        private void ToolBtnControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Stores the loaded control on its ToolButtonModel so the view model can reach the
            // control instance. Other DataContext types are left untouched.
            AndroidTransfer.Controls.ToolBtnControl objInstance = sender as AndroidTransfer.Controls.ToolBtnControl;
            if (objInstance.DataContext is AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.ToolButtonModel) {
                (objInstance.DataContext as AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.ToolButtonModel).ToolBtnControlObj = objInstance;
            }
        }

        /// <summary>
        /// 工具按钮
        /// </summary>
        private void leftCheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Stores the RadioButton on its SwitchButtonModel in the same way as the tool buttons.
            RadioButton objInstance = sender as RadioButton;
            if (objInstance.DataContext is AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.SwitchButtonModel) {
                (objInstance.DataContext as AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.SwitchButtonModel).ToolBtnControlObj = objInstance;
            }
        }

            /// <summary>
            /// 切换按钮
            /// </summary>
            private void leftCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // Makes centerLine visible whenever any bound left button becomes checked, provided
            // the element is present.
            if (this.centerLine != null) { this.centerLine.Visibility = Visibility.Visible; }
        }

        /// <summary>
        /// 设备分类
        /// </summary>
        private void CategorySelCheckBox_Click(object sender, RoutedEventArgs e) {
            // The check marks are refreshed first, so the menu reflects CurrMenuItem at the moment
            // it opens.
            this.SetMenuSelectItem();
            if (this.CategorySelCheckBox.ContextMenu != null) {
                this.CategorySelCheckBox.ContextMenu.PlacementTarget = this.CategorySelCheckBox;
                // Removing and re-adding keeps a single placement callback across repeated clicks.
                // Switching to Custom placement makes the popup use CustomPopupCallBack.
                this.CategorySelCheckBox.ContextMenu.CustomPopupPlacementCallback -= this.CustomPopupCallBack;
                this.CategorySelCheckBox.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                this.CategorySelCheckBox.ContextMenu.CustomPopupPlacementCallback += this.CustomPopupCallBack;
                // Overrides the 200 width set when the menu was built.
                this.CategorySelCheckBox.ContextMenu.Width = 225d;
                this.CategorySelCheckBox.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 设置菜单弹出位置,CustomPopupPlacementCallback 不会自动回收
        /// </summary>
        private CustomPopupPlacement[] CustomPopupCallBack(Size popupSize, Size targetSize, Point offset) {
            // Puts the popup's top-left corner at the target's left edge, one pixel above its
            // bottom. For a target 32 high this is (0, 31), so the menu overlaps the checkbox by
            // one pixel.
            return new CustomPopupPlacement[] {
                new CustomPopupPlacement(new Point(0,targetSize.Height-1),PopupPrimaryAxis.None)
            };
        }

        /// <summary>
        /// 设备分类
        /// 屏蔽右键
        /// </summary>
        private void CategorySelCheckBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            // Handling the right-button release and closing the menu stops a right click from
            // opening the category menu.
            e.Handled = true;
            this.CategorySelCheckBox.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// AR控制视图离开的时候
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            ProgramCaches instence = ProgramCaches.getInstence();
            // Clears the title set in Loaded. The event subscriptions are removed here and added
            // again by the next Loaded.
            instence.MainWindowVM?.SetTopTitle("");
            // Clears ARBaseView so the cache no longer refers to this control after it leaves the
            // tree.
            instence.ARBaseView = null;
            RadioNotification radioNotificatin = RadioNotification.getInstence();
            radioNotificatin.WindowDragOrDeactivatedEvent -= new RadioNotification.WindowDragOrDeactivatedHandler(this.RadioNotificatin_WindowDragOrDeactivatedEvent);
            radioNotificatin.UpdateLanguageEvent -= this.RadioNotificatin_UpdateLanguageEvent;
        }

        /// <summary>
        /// 搜索按钮
        /// </summary>
        private void SearchBtnControl_SearchEvent(object sender, string msg) {
            // Forwards the search text to the main window view model. The search is ignored when
            // MainWindowVM is null.
            AndroidTransfer.ViewModel.WindowViewModel.HomeMainViewModel windowViewVM = ProgramCaches.getInstence().MainWindowVM;
            if (windowViewVM != null) {
                windowViewVM.SearchScanData(msg);
            }
        }

        /// <summary>
        /// 切换页面动画
        /// </summary>
        public void AnimationSwitchDetailPage() {
            DrawingVisual drawingVisual = new DrawingVisual();
            // The VisualBrush paints the current detailControl content over a rectangle the size
            // of detailControl.
            VisualBrush brush = new VisualBrush(this.detailControl.Content as FrameworkElement);
            using (DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                drawingContext.DrawRectangle(brush, null, new Rect(0, 0, this.detailControl.ActualWidth, this.detailControl.ActualHeight));
                drawingContext.Close();
            }

            // With the brush as its background, P_AnimationDetailPanel shows the current page
            // while SwitchAnimationManager animates.
            this.P_AnimationDetailPanel.Background = brush;

            // The completion callback clears the panel background, so the painted copy of the page
            // does not stay behind once the animation ends.
            SwitchAnimationManager.GetInstance().AnimationSwitchDetailPage(this.detailControl, this.P_AnimationDetailPanel, () => {
                this.P_AnimationDetailPanel.Background = null;
            });
        }
    }
}
