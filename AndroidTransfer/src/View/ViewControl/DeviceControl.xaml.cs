/*
 * Code-behind for a WPF device page control that stacks two panels in ContentPanel and slides
 * between them by animating its top margin. The slide is triggered by two radio buttons or the
 * mouse wheel, and the chosen view is saved through INIFileTool so the constructor and Loaded can
 * restore the order on the next start. Clicking a folder menu item loads its items and grows
 * FolderItemListPanel with a pointing triangle, hides the bottom controls and dims the other
 * items; the collapse completion undoes all of that. Non-folder items go to the main window view
 * model. The fields _currentItemModel, _IsItemFolderExpanded and _IsAnimationFinished are shared
 * by the click, mouse-up and completion handlers, so a new expand or collapse starts only after
 * the previous one's Completed handler has cleared the gate.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ToolsHelper.INIFile;

namespace AndroidTransfer.View.ViewControl
{
    /// <summary>
    /// 设备页面中展示页面，主要展示设备信息，连接动画等
    /// </summary>
    public partial class DeviceControl : UserControl
    {
        /// <summary>
        /// Indicator triangle found inside the clicked folder button's parent panel; the collapse
        /// in OnPreviewMouseLeftButtonUp reuses it, which works because a collapse needs
        /// _IsItemFolderExpanded, and that is only set after a folder click has stored this path.
        /// </summary>
        private Path _trianglePath;
        /// <summary>
        /// Folder item whose list is (or was last) shown; null until the first folder click, and it
        /// is only ever assigned folder items.
        /// </summary>
        private MenuItemModel _currentItemModel;
        /// <summary>
        /// Set when an expand starts and cleared when a collapse starts, not when either animation
        /// completes.
        /// </summary>
        private bool _IsItemFolderExpanded;
        /// <summary>
        /// True after a slide with negative delta, meaning the lower child of ContentPanel is in
        /// view; SizeChanged uses it to keep the offset equal to the new height.
        /// </summary>
        private bool _IsShowToolView;
        /// <summary>
        /// True while the slide storyboard runs; the mouse wheel is ignored during that time.
        /// </summary>
        private bool _IsAnimation;
        /// <summary>
        /// Gate for folder animations: cleared just before an expand or collapse starts and set
        /// again only in the two Completed handlers.
        /// </summary>
        private bool _IsAnimationFinished = true;
        /// <summary>
        /// Target margin of the latest slide, reapplied as the local value once the storyboard is
        /// removed.
        /// </summary>
        private Thickness _toThickness = new Thickness(0);
        /// <summary>
        /// Sign of the last slide direction; starts positive, matching margin 0 (upper child
        /// shown), and the radio handlers compare against it so they don't repeat a slide already
        /// done.
        /// </summary>
        private int _currDelta = 120;
        private double _cachesHeight;

        /// <summary>
        /// The expand animation's To and the collapse animation's From are overwritten on each
        /// folder click (250 for Photos, 140 otherwise), and the expand animation drives both the
        /// panel height and the triangle's Canvas.Top.
        /// </summary>
        private DoubleAnimation _expandMenuItemFolderAnimation;  //展开动画
        private DoubleAnimation _collapseMenuItemFolderAnimation;  //收起动画
        private DoubleAnimation _TriangleSlideUpAnimation;      //三角形上移动画
        private DoubleAnimation _triangleFadeOutAnimation;		//三角形淡出动画
        private DoubleAnimation _triangleFadeInAnimation;		//三角形渐入动画

        /// <summary>
        /// Storyboard of the slide in progress; null when no slide is running.
        /// </summary>
        private Storyboard _moveStoryboard = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DeviceControl()
        {
            // CreateAnimation must run before any click handler, because every folder handler uses
            // the animation fields it fills.
            InitializeComponent();

            this.CreateAnimation();
            // Runs before first layout so that the reordered children are what the user first
            // sees.
            this.DynamicSetLayout();
        }

        /// <summary>
        /// 动态布局切换界面
        /// </summary>
        private void DynamicSetLayout()
        {
            // A positive stored state (MenuViewRaddio and the wheel write 120) moves the first
            // child to the end in both ContentPanel and SwitchBtnPanel, which puts the menu view
            // on top; otherwise the order is left as is.
            if (INIFileTool.getInstence().GetViewState() > 0)
            {
                UIElement element2 = ContentPanel.Children[0];
                ContentPanel.Children.RemoveAt(0);
                ContentPanel.Children.Add(element2);

                UIElement element1 = SwitchBtnPanel.Children[0];
                SwitchBtnPanel.Children.RemoveAt(0);
                SwitchBtnPanel.Children.Add(element1);
                // Margins are swapped to follow the new button order.
                ToolBtnViewRaddio.Margin = new Thickness(0, 10, 0, 0);
                MenuViewRaddio.Margin = new Thickness(0, 0, 0, 0);
                // Tag is the index of the ContentPanel child the button reveals: "0" slides to the
                // top child (margin 0), "1" to the lower one; the click and wheel handlers read
                // it.
                MenuViewRaddio.Tag = "0";
                ToolBtnViewRaddio.Tag = "1";
            }
        }

        /// <summary>
        /// 控制尺寸改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //右布局的宽度
            double width = e.NewSize.Width;
            // Every stacked part is sized to the full control, so one page of ContentPanel equals
            // one control height.
            double height = e.NewSize.Height;
            menuScrollViewer.Height = height;
            menuScrollViewer.Width = width;
            menuSelectPanel.Height = menuScrollViewer.Height;
            menuSelectPanel.Width = width;
            categoryControl.Height = menuScrollViewer.Height;
            categoryControl.Width = width;
            lineImgTop.Width = width;
            lineImgBottom.Width = width;
            bgBorder.Width = width;
            BgImg.Width = width;
            if (_IsShowToolView)
            {
                // Keeps the lower child in view after a resize, since the offset must equal the
                // new page height exactly.
                ContentPanel.Margin = new Thickness(0, -menuScrollViewer.Height, 0, 0);
            }
            else
            {
                ContentPanel.Margin = new Thickness(0);
            }
            // Centres the menu list vertically and shifts it 30 down, e.g. height 500 and list 300
            // give (500-300)/2+30 = 130; skipped before the list has been laid out (ActualHeight
            // 0).
            double menuListhight = menuListPanel.ActualHeight;
            if (menuListhight > 0)
            {
                double topSpace = (height - menuListhight) / 2 + 30;
                menuListPanel.Margin = new Thickness(0, topSpace, 0, 0);
            }
        }

        /// <summary>
        /// 控件加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the bound radio states agree with the layout chosen in the constructor: stored
            // state above 0 checks the menu radio, anything else checks the tool radio.
            if (DataContext is DeviceViewModel)
            {
                DeviceViewModel viewModel = DataContext as DeviceViewModel;
                if (INIFileTool.getInstence().GetViewState() > 0)
                {
                    viewModel.ToolButtonViewChecked = false;
                    viewModel.MenuViewChecked = true;
                }
                else
                {
                    viewModel.ToolButtonViewChecked = true;
                    viewModel.MenuViewChecked = false;
                }
            }
            // Removing before adding keeps a single subscription when Loaded fires more than once
            // for the same control.
            RadioNotification.getInstence().SwitchThemeEvent -= new RadioNotification.SwitchThemeHandler(radioNotification_SwitchThemeEvent);
            RadioNotification.getInstence().SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(radioNotification_SwitchThemeEvent);
            _cachesHeight = this.ActualHeight;
        }

        /// <summary>
        /// 切换皮肤，重设菜单栏图标
        /// </summary>
        private void radioNotification_SwitchThemeEvent()
        {
            // Reads three directory prefixes for the current theme and prepends them to each
            // item's stored image names; an empty name leaves its path unchanged.
            String imgRootDict = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath");
            String detailImgDict = LanguageResManager.GetResourceValue("DeviceViewDetailMenuDictPath");
            String transferImgDict = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");

            // The loops below need DataContext to be a DeviceViewModel; with `as` any other
            // context gives null.
            DeviceViewModel _viewModel = this.DataContext as DeviceViewModel;
            foreach (MenuItemModel itemModel in _viewModel.DeviceMenuItemsSecondLineList)
            {
                if (!String.IsNullOrEmpty(itemModel.ImgName))
                {
                    itemModel.ImagePath = imgRootDict + itemModel.ImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.DetailImgName))
                {
                    itemModel.DetailImgPath = detailImgDict + itemModel.DetailImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.TransferImgName))
                {
                    itemModel.TransferImgPath = transferImgDict + itemModel.TransferImgName;
                }
            }
            foreach (MenuItemModel itemModel in _viewModel.DeviceMenuItemsFirstLineList)
            {
                if (!String.IsNullOrEmpty(itemModel.ImgName))
                {
                    itemModel.ImagePath = imgRootDict + itemModel.ImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.DetailImgName))
                {
                    itemModel.DetailImgPath = detailImgDict + itemModel.DetailImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.TransferImgName))
                {
                    itemModel.TransferImgPath = transferImgDict + itemModel.TransferImgName;
                }
            }
            // The same three rebuilds are applied to each of the three menu lists.
            foreach (MenuItemModel itemModel in _viewModel.AllMenuItemsList)
            {
                if (!String.IsNullOrEmpty(itemModel.ImgName))
                {
                    itemModel.ImagePath = imgRootDict + itemModel.ImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.DetailImgName))
                {
                    itemModel.DetailImgPath = detailImgDict + itemModel.DetailImgName;
                }
                if (!String.IsNullOrEmpty(itemModel.TransferImgName))
                {
                    itemModel.TransferImgPath = transferImgDict + itemModel.TransferImgName;
                }
            }
        }

        /// <summary>
        /// 文件夹视图按钮，子目录点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderButtonControl_Click(object sender, RoutedEventArgs e)
        {
            // Each folder button's DataContext is the MenuItemModel it shows; the handler does
            // nothing when the main window view model is not cached.
            Button button = sender as Button;
            MenuItemModel menuItemModel = button.DataContext as MenuItemModel;
            DeviceViewModel _viewModel = this.DataContext as DeviceViewModel;
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (mainViewModel == null) return;

            // The triangle lookup depends on the item template: the parent StackPanel's last child
            // is a StackPanel whose first child Canvas holds the triangle Path at index 1, so
            // changing that XAML breaks this cast chain.
            StackPanel parent = LogicalTreeHelper.GetParent(button) as StackPanel; ;
            if (menuItemModel.ItemType == MenuItemType.folder)
            {
                //获取操作效果指示符
                Path indicatorTrianglePath = ((parent.Children[parent.Children.Count - 1] as StackPanel).Children[0] as Canvas).Children[1] as Path;
                _trianglePath = indicatorTrianglePath;
            }

            //当前为空, 即第一次进入这个方法。
            if (_currentItemModel == null)
            {
                if (menuItemModel.ItemType == MenuItemType.folder)
                {
                    _currentItemModel = menuItemModel;
                    // The folder's items are loaded into the view model before the panel starts to
                    // grow.
                    _viewModel.GetFolderItemsList(menuItemModel.ItemCategory);
                    //文件夹视图容器高度设定
                    if (menuItemModel.ItemCategory.ToString().Equals("Photos"))
                    {
                        _expandMenuItemFolderAnimation.To = 250;
                        _collapseMenuItemFolderAnimation.From = 250;
                    }
                    else
                    {
                        _expandMenuItemFolderAnimation.To = 140;
                        _collapseMenuItemFolderAnimation.From = 140;
                    }
                    // The bottom radios and the three action buttons stay hidden while a folder is
                    // open; only the collapse Completed handler shows them again.
                    menuItemModel.IndicatorTriangleVisibility = Visibility.Visible;
                    MenuViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                    ToolBtnViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                    LowMuneItem.Visibility = Visibility.Hidden; //隐藏设备窗口底部3个操作按钮
                    // Expands only when nothing is open and no folder animation runs; the gate is
                    // reopened in _expandMenuItemFolderAnimation_Completed.
                    if (!_IsItemFolderExpanded && _IsAnimationFinished)
                    {
                        //文件夹视图的伸缩动画
                        _IsAnimationFinished = false;
                        //向上移动三角形动画,伸缩文件夹视图
                        _trianglePath.BeginAnimation(OpacityProperty, _triangleFadeOutAnimation);
                        // The triangle's Canvas.Top runs over the same 0 to height range as the
                        // panel.
                        _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                        FolderItemListPanel.BeginAnimation(HeightProperty, _expandMenuItemFolderAnimation);
                        _IsItemFolderExpanded = true;
                    }
                }
                else
                {
                    // A non-folder item opens the detail view directly and leaves
                    // _currentItemModel unchanged.
                    mainViewModel.SwitchDetailMainControlView(menuItemModel);
                }
            }
            else
            {
                // Clicking the open folder again toggles it: collapse if expanded, expand
                // otherwise.
                if (menuItemModel == _currentItemModel)
                {
                    if (menuItemModel.ItemType == MenuItemType.folder)
                    {
                        MenuViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                        ToolBtnViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                        LowMuneItem.Visibility = Visibility.Hidden; //隐藏设备窗口底部3个操作按钮
                        if (_IsItemFolderExpanded)
                        {
                            //文件夹视图的伸缩动画 
                            if (_IsAnimationFinished)
                            {
                                _IsAnimationFinished = false;
                                //向下移动三角形动画,伸缩文件夹视图
                                _trianglePath.BeginAnimation(OpacityProperty, _triangleFadeInAnimation);
                                // Collapse moves the triangle Top from 140 to 0 whatever height
                                // the panel had.
                                _trianglePath.BeginAnimation(Canvas.TopProperty, _TriangleSlideUpAnimation);
                                FolderItemListPanel.BeginAnimation(HeightProperty, _collapseMenuItemFolderAnimation);
                                _IsItemFolderExpanded = false;
                            }
                        }
                        else
                        {
                            if (_IsAnimationFinished)
                            {
                                // Toggles the triangle back on before re-expanding, since the
                                // collapse completion toggled it off: Visible after the first
                                // expand, Collapsed after collapse, Visible again here.
                                menuItemModel.IndicatorTriangleVisibility = menuItemModel.IndicatorTriangleVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                                //文件夹视图的伸缩动画
                                _IsAnimationFinished = false;
                                //向上移动三角形动画，伸缩文件夹视图
                                _trianglePath.BeginAnimation(OpacityProperty, _triangleFadeOutAnimation);
                                _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                                FolderItemListPanel.BeginAnimation(HeightProperty, _expandMenuItemFolderAnimation);
                                _IsItemFolderExpanded = true;
                            }
                        }
                    }
                    else
                    {
                        mainViewModel.SwitchDetailMainControlView(menuItemModel);
                    }
                }
                else if (menuItemModel != _currentItemModel)
                {
                    if (menuItemModel.ItemType == MenuItemType.folder)
                    {
                        _viewModel.GetFolderItemsList(menuItemModel.ItemCategory);

                        if (menuItemModel.ItemCategory.ToString().Equals("Photos"))
                        {
                            _expandMenuItemFolderAnimation.To = 250;
                            _collapseMenuItemFolderAnimation.From = 250;
                        }
                        else
                        {
                            _expandMenuItemFolderAnimation.To = 140;
                            _collapseMenuItemFolderAnimation.From = 140;
                        }
                        // Moves the visible triangle from the previous item to the new one.
                        menuItemModel.IndicatorTriangleVisibility = Visibility.Visible;
                        _currentItemModel.IndicatorTriangleVisibility = Visibility.Collapsed;
                        MenuViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                        ToolBtnViewRaddio.Visibility = Visibility.Hidden; //隐藏设备窗口底部单选按钮菜单
                        LowMuneItem.Visibility = Visibility.Hidden; //隐藏设备窗口底部3个操作按钮
                        if (!_IsItemFolderExpanded)
                        {
                            //文件夹视图的伸缩动画
                            if (_IsAnimationFinished)
                            {
                                _IsAnimationFinished = false;
                                //向上移动三角形动画，伸缩文件夹视图
                                _trianglePath.BeginAnimation(OpacityProperty, _triangleFadeOutAnimation);
                                _trianglePath.BeginAnimation(Canvas.TopProperty, _expandMenuItemFolderAnimation);
                                FolderItemListPanel.BeginAnimation(HeightProperty, _expandMenuItemFolderAnimation);
                                _IsItemFolderExpanded = true;
                            }
                        }
                        else
                        {
                            //文件夹视图的伸缩动画
                            if (menuItemModel.ItemCategory.ToString().Equals("Photos"))
                            {
                                // A new animation with no Completed handler, so the gate and the
                                // opacity handlers are not run by a resize.
                                DoubleAnimation _animation = new DoubleAnimation();
                                _animation.From = 140;
                                _animation.To = 250;
                                _animation.Duration = TimeSpan.FromSeconds(0.2);
                                FolderItemListPanel.BeginAnimation(HeightProperty, _animation);
                            }
                            else if (_currentItemModel.ItemCategory.ToString().Equals("Photos"))
                            {
                                DoubleAnimation _animation2 = new DoubleAnimation();
                                _animation2.From = 250;
                                _animation2.To = 140;
                                _animation2.Duration = TimeSpan.FromSeconds(0.2);
                                FolderItemListPanel.BeginAnimation(HeightProperty, _animation2);
                            }
                            //前一个文件夹视图菜单的透明度
                            _currentItemModel.MenuItemOpacity = 0.5;
                            menuItemModel.MenuItemOpacity = 1.0;
                        }
                        // The new folder becomes current in both branches, even when the gate
                        // blocked the expand.
                        _currentItemModel = menuItemModel;
                    }
                    else
                    {
                        mainViewModel.SwitchDetailMainControlView(menuItemModel);
                    }
                }
            }
        }

        /// <summary>
        /// Preview of the left button release: when the element under the release is a Border, an
        /// open folder is collapsed under the same gate as the click handler.
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                if (_IsItemFolderExpanded && _IsAnimationFinished)
                {
                    _IsAnimationFinished = false;
                    _trianglePath.BeginAnimation(OpacityProperty, _triangleFadeInAnimation);
                    _trianglePath.BeginAnimation(Canvas.TopProperty, _TriangleSlideUpAnimation);
                    FolderItemListPanel.BeginAnimation(HeightProperty, _collapseMenuItemFolderAnimation);
                    _IsItemFolderExpanded = false;
                }
            }

            // On every release the hint popup is closed and the main window is asked to close its
            // popup operate menu.
            if (popupMenu.IsOpen)
            {
                popupMenu.IsOpen = false;
            }
            MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.ClosePopupOperateMenu();
            }
        }

        /// <summary>
        /// 创建动画
        /// </summary>
        private void CreateAnimation()
        {
            //文件夹视图数据加载界面伸缩动画
            _expandMenuItemFolderAnimation = new DoubleAnimation();
            // Starting values only; From 0 stays fixed while To is set per folder on each click.
            _expandMenuItemFolderAnimation.From = 0;
            _expandMenuItemFolderAnimation.To = 250;
            _expandMenuItemFolderAnimation.Duration = TimeSpan.FromSeconds(0.2);
            // The two Completed handlers are where _IsAnimationFinished becomes true again, so a
            // folder animation that never completes leaves all later folder clicks without
            // animation.
            _expandMenuItemFolderAnimation.Completed += new EventHandler(_expandMenuItemFolderAnimation_Completed);

            _collapseMenuItemFolderAnimation = new DoubleAnimation();
            _collapseMenuItemFolderAnimation.From = 250;
            _collapseMenuItemFolderAnimation.To = 0;
            _collapseMenuItemFolderAnimation.Duration = TimeSpan.FromSeconds(0.2);
            _collapseMenuItemFolderAnimation.Completed += new EventHandler(_collapseMenuItemFolderAnimation_Completed);

            //三角形上移动画
            _TriangleSlideUpAnimation = new DoubleAnimation();
            // Triangle Top for the collapse, from 140 to 0.
            _TriangleSlideUpAnimation.From = 140;
            _TriangleSlideUpAnimation.To = 0;
            _TriangleSlideUpAnimation.Duration = TimeSpan.FromSeconds(0.2);

            //三角形动画
            _triangleFadeOutAnimation = new DoubleAnimation();
            _triangleFadeOutAnimation.From = 100.0;
            _triangleFadeOutAnimation.To = 0.0;
            _triangleFadeOutAnimation.Duration = TimeSpan.FromSeconds(0.2);
            // FillBehavior.Stop makes the opacity return to its non-animated value when the fade
            // ends, instead of holding the final value.
            _triangleFadeOutAnimation.FillBehavior = FillBehavior.Stop;
            _triangleFadeInAnimation = new DoubleAnimation();
            _triangleFadeInAnimation.From = 0.0;
            _triangleFadeInAnimation.To = 100.0;
            _triangleFadeInAnimation.FillBehavior = FillBehavior.Stop;
            _triangleFadeInAnimation.Duration = TimeSpan.FromSeconds(0.2);
            _triangleFadeInAnimation.FillBehavior = FillBehavior.Stop;
        }

        /// <summary>
        /// 设备视图菜单下属菜单释放事件    
        /// 文件夹动画完成
        /// 实现了几个菜单相互的淡入和淡出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _expandMenuItemFolderAnimation_Completed(object sender, EventArgs e)
        {
            // Reopens the gate, then dims to 0.3 every first-line item whose category differs from
            // the current folder's and every second-line item; the match is by ItemCategory, not
            // by reference.
            _IsAnimationFinished = true;
            if (this.DataContext is DeviceViewModel)
            {
                DeviceViewModel _viewModel = this.DataContext as DeviceViewModel;
                if (_viewModel.DeviceMenuItemsFirstLineList != null && _viewModel.DeviceMenuItemsFirstLineList.Count > 0)
                {
                    foreach (MenuItemModel item in _viewModel.DeviceMenuItemsFirstLineList)
                    {
                        if (item.ItemCategory != _currentItemModel.ItemCategory)
                        {
                            item.MenuItemOpacity = 0.3;
                        }
                    }
                }
                if (_viewModel.DeviceMenuItemsSecondLineList != null && _viewModel.DeviceMenuItemsSecondLineList.Count > 0)
                {
                    foreach (MenuItemModel item in _viewModel.DeviceMenuItemsSecondLineList)
                    {
                        item.MenuItemOpacity = 0.3;
                    }
                }
            }
        }

        /// <summary>
        /// 设备视图菜单下属菜单收缩事件
        /// 文件夹动画完成  实现了几个菜单相互五淡入淡出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _collapseMenuItemFolderAnimation_Completed(object sender, EventArgs e)
        {
            // Toggles the current item's triangle (Visible becomes Collapsed after a normal
            // collapse) and reopens the gate; both need a current item, which exists after any
            // folder click.
            if (_currentItemModel != null)
            {
                _currentItemModel.IndicatorTriangleVisibility = _currentItemModel.IndicatorTriangleVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                _IsAnimationFinished = true;
            }

            // Restores full opacity on both lists, clearing the 0.3 and 0.5 values set while the
            // folder was open.
            if (this.DataContext is DeviceViewModel)
            {
                DeviceViewModel _viewModel = this.DataContext as DeviceViewModel;
                if (_viewModel.DeviceMenuItemsFirstLineList != null && _viewModel.DeviceMenuItemsFirstLineList.Count > 0)
                {
                    foreach (MenuItemModel item in _viewModel.DeviceMenuItemsFirstLineList)
                    {
                        item.MenuItemOpacity = 1.0;
                    }
                }
                if (_viewModel.DeviceMenuItemsSecondLineList != null && _viewModel.DeviceMenuItemsSecondLineList.Count > 0)
                {
                    foreach (MenuItemModel item in _viewModel.DeviceMenuItemsSecondLineList)
                    {
                        item.MenuItemOpacity = 1.0;
                    }
                }
            }

            // Shows again the bottom controls that each folder click hid.
            MenuViewRaddio.Visibility = Visibility.Visible; //显示设备窗口底部单选按钮菜单
            ToolBtnViewRaddio.Visibility = Visibility.Visible; //显示设备窗口底部单选按钮菜单
            LowMuneItem.Visibility = Visibility.Visible; //显示设备窗口底部3个操作按钮
        }

        #region 面板缓动动画

        /// <summary>
        /// Only the sign of delta matters: negative sets the target margin top to
        /// -menuSelectPanel.ActualHeight, e.g. 400 gives (0,-400,0,0) and shows the lower child;
        /// zero or positive returns to 0.
        /// </summary>
        private void SlidePanelAnimation(int delta)
        {
            _currDelta = delta;
            _IsShowToolView = delta < 0;
            // The radios stay disabled until OnMoveStoryboardCompleted, so no second slide can
            // start from them mid-way.
            MenuViewRaddio.IsEnabled = false;
            ToolBtnViewRaddio.IsEnabled = false;
            if (delta < 0)
                _toThickness = new Thickness(0, -menuSelectPanel.ActualHeight, 0, 0);
            else
                _toThickness = new Thickness(0);
            // A new storyboard for every slide; its completion handler is detached again in
            // OnMoveStoryboardCompleted.
            _moveStoryboard = new Storyboard();
            var animation = new ThicknessAnimation(_toThickness,
                                                   new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(animation, ContentPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(MarginProperty));
            _moveStoryboard.Children.Add(animation);
            _moveStoryboard.Completed += OnMoveStoryboardCompleted;
            // SnapshotAndReplace starts from the current animated margin, and the controllable
            // flag lets Remove take the storyboard off ContentPanel afterwards.
            ContentPanel.BeginStoryboard(_moveStoryboard, HandoffBehavior.SnapshotAndReplace, true);
            _IsAnimation = true;
        }

        /// <summary>
        /// Removing the storyboard drops the animated margin, so the target is then written as the
        /// local Margin; without that the panel would jump back to its old margin.
        /// </summary>
        private void OnMoveStoryboardCompleted(object sender, EventArgs e)
        {
            if (_moveStoryboard != null)
            {
                _moveStoryboard.Completed -= OnMoveStoryboardCompleted;
                _moveStoryboard.Remove(ContentPanel);
                _moveStoryboard = new Storyboard();
                _moveStoryboard = null;
            }
            // Reenables the radios and the wheel once the slide has ended.
            MenuViewRaddio.IsEnabled = true;
            ToolBtnViewRaddio.IsEnabled = true;
            _IsAnimation = false;
            ContentPanel.Margin = _toThickness;
        }
        #endregion

        private void ToolBtnViewRaddio_Click(object sender, RoutedEventArgs e)
        {
            // Adjusts the hint popup, then shows it at this button unless the skip setting is "1",
            // which FontButtonControl_Click stores.
            this.SetShowWitchPopup();
            if (INIFileTool.getInstence().GetSkipVersion() != "1")
            {
                // Closing first makes the popup open again with the new target and placement.
                popupMenu.IsOpen = false;
                popupMenu.PlacementTarget = ToolBtnViewRaddio;
                popupMenu.Placement = PlacementMode.Center;
                popupMenu.IsOpen = true;
            }
            // Tag "0" slides to the upper child only when the last slide went down (_currDelta <
            // 0); Tag "1" slides down only when the last slide went up, so clicking the
            // already-shown view does nothing.
            if (ToolBtnViewRaddio.Tag.ToString() == "0")
            {
                if (_currDelta < 0)
                {
                    SlidePanelAnimation(120);
                }
            }
            else
            {
                if (_currDelta > 0)
                {
                    SlidePanelAnimation(-120);
                }
            }
            // Stores -120, so on the next start DynamicSetLayout keeps the default order and
            // Loaded checks the tool radio.
            INIFileTool.getInstence().WriteViewState(-120);
        }

        private void MenuViewRaddio_Click(object sender, RoutedEventArgs e)
        {
            this.SetShowWitchPopup();
            if (INIFileTool.getInstence().GetSkipVersion() != "1")
            {
                popupMenu.IsOpen = false;
                popupMenu.PlacementTarget = MenuViewRaddio;
                popupMenu.Placement = PlacementMode.Center;
                popupMenu.IsOpen = true;
            }
            if (MenuViewRaddio.Tag.ToString() == "0")
            {
                if (_currDelta < 0)
                {
                    SlidePanelAnimation(120);
                }
            }
            else
            {
                if (_currDelta > 0)
                {
                    SlidePanelAnimation(-120);
                }
            }
            // Stores 120, so on the next start the menu view is moved to the top and its radio is
            // checked.
            INIFileTool.getInstence().WriteViewState(120);

        }

        /// <summary>
        /// 调节Popup位置
        /// </summary>
        private void SetShowWitchPopup()
        {
            // Picks between the top hint (PopupOfTop, 60 up) and the side hint (PopupOfLeft, 120
            // left) depending on screen room; nothing changes when no main window is cached.
            MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                System.Windows.Point windowLocation = mainWindow.PointToScreen(new System.Windows.Point(0, 0));
                double width = mainWindow.Width;
                double _Sw = System.Windows.SystemParameters.WorkArea.Width;
                // For cultures containing "ar" the side hint is used when the window's left edge
                // is under 100.
                if (LanguageResManager.Culture.Contains("ar"))
                {
                    if (mainWindow.Left < 100)
                    {
                        PopupOfTop.Visibility = Visibility.Hidden;
                        PopupOfLeft.Visibility = Visibility.Visible;
                        popupMenu.Placement = PlacementMode.Left;
                        popupMenu.VerticalOffset = 0;
                        popupMenu.HorizontalOffset = -120;
                    }
                    else
                    {
                        PopupOfTop.Visibility = Visibility.Visible;
                        PopupOfLeft.Visibility = Visibility.Hidden;
                        popupMenu.Placement = PlacementMode.Center;
                        popupMenu.VerticalOffset = -60;
                        popupMenu.HorizontalOffset = 0;
                    }
                }
                else
                {
                    // Otherwise the side hint is used when the window's right edge plus 100 passes
                    // the work area width, e.g. X 1000 and width 900 give 2000 > 1920.
                    if (windowLocation.X + width + 100 > _Sw)
                    {
                        PopupOfTop.Visibility = Visibility.Hidden;
                        PopupOfLeft.Visibility = Visibility.Visible;
                        popupMenu.Placement = PlacementMode.Left;
                        popupMenu.VerticalOffset = 0;
                        popupMenu.HorizontalOffset = -120;
                    }
                    else
                    {
                        PopupOfTop.Visibility = Visibility.Visible;
                        PopupOfLeft.Visibility = Visibility.Hidden;
                        popupMenu.Placement = PlacementMode.Center;
                        popupMenu.VerticalOffset = -60;
                        popupMenu.HorizontalOffset = 0;
                    }
                }
            }
        }

        private void menuScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel turn closes the hint, and turns during a slide are ignored.
            if (popupMenu.IsOpen)
            {
                popupMenu.IsOpen = false;
            }
            if (!_IsAnimation)
            {
                // Scrolling up (positive Delta) reveals the upper child and scrolling down the
                // lower one; with the tool radio tagged "0" the tool view is on top, otherwise the
                // menu view is, hence the swapped checks.
                if (ToolBtnViewRaddio.Tag.ToString() == "0")
                {
                    if (e.Delta > 0 && ToolBtnViewRaddio.IsChecked == false)
                    {
                        // Each slide runs only when the radio for the target view is not checked
                        // yet, so repeated turns in one direction don't replay it; e.Delta becomes
                        // _currDelta.
                        SlidePanelAnimation(e.Delta);
                        ToolBtnViewRaddio.IsChecked = true;
                        MenuViewRaddio.IsChecked = false;
                    }
                    else if (e.Delta < 0 && MenuViewRaddio.IsChecked == false)   //向下滚
                    {
                        SlidePanelAnimation(e.Delta);
                        MenuViewRaddio.IsChecked = true;
                        ToolBtnViewRaddio.IsChecked = false;
                    }
                }
                else
                {
                    if (e.Delta > 0 && MenuViewRaddio.IsChecked == false)
                    {
                        SlidePanelAnimation(e.Delta);
                        ToolBtnViewRaddio.IsChecked = false;
                        MenuViewRaddio.IsChecked = true;
                    }
                    else if (e.Delta < 0 && ToolBtnViewRaddio.IsChecked == false)   //向下滚
                    {
                        SlidePanelAnimation(e.Delta);
                        ToolBtnViewRaddio.IsChecked = true;
                        MenuViewRaddio.IsChecked = false;
                    }
                }
                // The checked radio decides the stored state: -120 for tools, 120 for menu.
                if (ToolBtnViewRaddio.IsChecked == true)
                {
                    INIFileTool.getInstence().WriteViewState(-120);
                }
                else if (MenuViewRaddio.IsChecked == true)
                {
                    INIFileTool.getInstence().WriteViewState(120);
                }
            }
        }


        private void SettingWindow_click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Closes the hint and stores "1" as the skip setting, which stops both radio handlers from
        /// opening it again.
        /// </summary>
        private void FontButtonControl_Click(object sender, RoutedEventArgs e)
        {
            popupMenu.IsOpen = false;
            INIFileTool.getInstence().WirteSkipVersion("1");
        }


    }
}
