/*
 * Code-behind for a WPF user control that shows an Android device's files in a table view and a
 * tile view, and slides between that file panel and a transfer panel that hosts another control.
 * On load it registers itself in the shared ProgramCaches singleton and with the
 * AndroidFileManageViewModel in DataContext, subscribes to device-disconnect notifications, and
 * watches the item collections of both list views. Most input (clicks, double-clicks, Enter,
 * Delete, file drops, menus and selection changes) is passed to the view model, which owns the
 * items and the commands. EnterHarassmentView can show a ten-round countdown ring, then a bouncing
 * next button that leads to OnNextTransferView. MoveToHideBorder slides back to the file panel,
 * and its completion handler resets the transfer-side UI. The steps share state through fields
 * such as _limitCount, clicknum, isHassControlLoaded and the storyboard fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.AttachBehavior.SelectionHelper;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate
{
    /// <summary>
    /// 文件管理界面WPF
    /// </summary>
    public partial class AndroidFileManagerControl : UserControl
    {
        /// <summary>
        /// 进度条
        /// </summary>
        Brush progressBarBrush;
        /// <summary>
        /// 进度条选中时
        /// </summary>
        Brush progressBarBrushSelected;
        /// <summary>
        /// 左滑动动画
        /// </summary>
        private Storyboard _leftSlideStoryboard;
        /// <summary>
        /// 右滑动动画
        /// </summary>
        private Storyboard _rightSlideStoryboard;
        /// <summary>
        /// 不透明动画
        /// </summary>
        private Storyboard _opacityStoryboard;
        /// <summary>
        /// 免费尝试下一步动画
        /// </summary>
        private Storyboard _freeTryStoryboard;
        /// <summary>
        /// 动画按钮动画
        /// </summary>
        private Storyboard _moveRightStoryboard;
        /// <summary>
        /// 消失动画
        /// </summary>
        private Storyboard _movetoHideStoryboard;
        /// <summary>
        /// 滚动容器1
        /// </summary>
        ScrollViewer gridviewer;
        /// <summary>
        /// 滚动容器2
        /// </summary>
        ScrollViewer titleViewer;
        /// <summary>
        /// 控件是否加载
        /// </summary>
        public bool isHassControlLoaded = false;
        /// <summary>
        /// 点击次数
        /// </summary>
        int clicknum = 0;
        /// <summary>
        /// 定时控制的动画
        /// </summary>
        DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// 等待的数字
        /// </summary>
        int _limitCount = 10;
        /// <summary>
        /// 构造函数
        /// </summary>
        public AndroidFileManagerControl()
        {
            // Builds the XAML-declared elements (contentGrid, TransferPanel, FileMansgePanel, the
            // list views and buttons) that every other member uses; all other wiring waits for the
            // Loaded event.
            InitializeComponent();
        }

        /// <summary>
        /// 界面大小改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The content host and both sliding panels are sized to the whole control so they
            // overlap exactly; the slide animations then move them only through translate offsets.
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            contentGrid.Width = e.NewSize.Width;
            contentGrid.Height = e.NewSize.Height;
            TransferPanel.Height = height;
            TransferPanel.Width = width;
            FileMansgePanel.Width = width;
            FileMansgePanel.Height = height;
            //文件列大小控制
            nameColumn.Width = width * ( 40 / 106.0 );
            dateColumn.Width = width * ( 0x19 / 106.0 );
            typeColumn.Width = width * ( 0x16 / 106.0 );
            sizeColumn.Width = width * ( 18.5 / 106.0 );
        }

        /// <summary>
        /// 界面加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Publishes this instance through the shared cache first, so other code that reads
            // ARFileView reaches this control.
            ProgramCaches.getInstence().ARFileView = this;
            //创建分类中目录的菜单
            CreateCategoryMenuItems();
            //预加载免费尝试的图片，防止一开始出现显示不全的问题
            LoadFreeTryImage();
            RadioNotification notification = RadioNotification.getInstence();
            // Removing the handler before adding it keeps a single subscription when Loaded runs
            // more than once for the same instance.
            notification.DisconnectDeviceEvent -= radioNotification_DisconnectDeviceEvent;
            notification.DisconnectDeviceEvent += radioNotification_DisconnectDeviceEvent;
            AndroidFileManageViewModel androidFileManagerVM = null;
            // Gives the view model a back reference to this control; the rest of the handler still
            // reads DataContext directly.
            if (DataContext is AndroidFileManageViewModel)
            {
                androidFileManagerVM = DataContext as AndroidFileManageViewModel;
                androidFileManagerVM.androidFileManagerControl = this;
            }
            ProgramCaches caches = ProgramCaches.getInstence();
            HomeMainViewModel mainWindowVM = caches.MainWindowVM;
            if (mainWindowVM != null)
            {
                // Locks the main window's skin menu and page buttons while this view is open;
                // CloseTransferView later turns only the page buttons back on.
                mainWindowVM.IsSkinMenuEnabled = false;
                mainWindowVM.IsPageBtnEnable = false;
            }
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                // For a registered copy, IsSwitch starts false; OnNextTransferView is the step
                // that sets it true.
                androidFileManagerVM.IsSwitch = false;

            }
            // The transfer panel starts hidden until CreateNextContentControlToView pushes content
            // into it.
            TransferPanel.Visibility = Visibility.Collapsed;
            //动态检测collection 发生变化
            ((INotifyCollectionChanged)FileSystemGridView.Items).CollectionChanged += TitleView_CollectionChanged;
            ((INotifyCollectionChanged)listview.Items).CollectionChanged += GridView_CollectionChanged1;
            // One brush is for the progress bars of unselected rows and one for selected rows;
            // listview_SelectionChanged swaps between them.
            progressBarBrush = LanguageResManager.GetBrushValue("iCloudProgressBarValColor");
            progressBarBrushSelected = LanguageResManager.GetBrushValue("FileManagerProgressSelected");
            caches.FileManagerControl = this;
            // Making the control focusable and focusing it lets UserControl_PreviewKeyDown receive
            // Delete before the user clicks anywhere.
            this.Focusable = true;
            this.Focus();
        }

        /// <summary>
        /// Collection 发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridView_CollectionChanged1(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The ScrollViewer belongs to the tile ListView's template, so it is found by walking
            // the visual tree and then cached; while the lookup finds nothing, the field stays
            // null and the search runs again on the next change.
            if (gridviewer == null)
            {
                //获得ListView中包含的ScrollViewer控件对象
                gridviewer = UITools.FindVisualChild<ScrollViewer>(listview);
            }
            if (gridviewer != null)
            {
                // Scrolls to the offset the viewer already has, which asks the viewer to keep its
                // current position after the items change.
                gridviewer.ScrollToVerticalOffset(gridviewer.VerticalOffset);
            }
        }

        /// <summary>
        /// Collection 发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same lookup-and-cache pattern as GridView_CollectionChanged1, but for the
            // ScrollViewer inside the table view (FileSystemGridView).
            if (titleViewer == null)
            {
                //获得ListView中包含的ScrollViewer控件对象
                titleViewer = UITools.FindVisualChild<ScrollViewer>(FileSystemGridView);
            }
            if (titleViewer != null)
            {
                titleViewer.ScrollToVerticalOffset(titleViewer.VerticalOffset);
            }
        }

        #region 动画相关(骚扰主窗口控制)
        /// <summary>
        /// 进入注册提示界面
        /// </summary>
        public void EnterHarassmentView()
        {
            // isHassControlLoaded marks the registration prompt as showing. btnCancel_Click checks
            // it to close only the prompt, and harassmentControl_RegisterCompleteEvent clears it.
            isHassControlLoaded = true;
            // The countdown restarts at 10 on every entry. Each one-second round of OpenWaitNumber
            // takes one off, so the close buttons unlock after about ten seconds.
            _limitCount = 10;
            TxtCountNumber.Text = _limitCount.ToString();
            HarassmentViewModel viewModel = new HarassmentViewModel(TimingEnum.PrepareT);
            HarassmentControl harassmentControl = new HarassmentControl(false);
            // The completion handler attached here slides back to the file panel and goes on to
            // the next transfer step.
            harassmentControl.RegisterCompleteEvent += harassmentControl_RegisterCompleteEvent;
            harassmentControl.DataContext = viewModel;
            // When OpenRegisterWindow returns true, both close buttons are locked. The countdown
            // that unlocks them starts only when free days and free items are both above zero; on
            // this path nothing else here unlocks them.
            if (ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT))
            {
                btnCancel.IsEnabled = false;
                closeHasse.IsEnabled = false;
                if (ProgramValidTools.getInstance().FreeDays > 0 && ProgramValidTools.getInstance().FreeItems > 0)
                {
                    CirularPanel.Visibility = Visibility.Visible;
                    OpenWaitNumber();
                }
            }
            else
            {
                btnCancel.IsEnabled = true;
                closeHasse.IsEnabled = true;
            }
            // IsLimitWinOcurd stays true while the prompt is up;
            // harassmentControl_RegisterCompleteEvent sets it back to false.
            if (DataContext is AndroidFileManageViewModel)
            {
                (DataContext as AndroidFileManageViewModel).IsLimitWinOcurd = true;
            }
            // Pushes the prompt into contentGrid with the slide transition, taking the snapshot
            // path if contentGrid already holds a control.
            CreateNextContentControlToView(harassmentControl, true);
        }

        /// <summary>
        /// 注册完成时
        /// </summary>
        private void harassmentControl_RegisterCompleteEvent()
        {
            // Clears the prompt flags first, then slides back over 500 ms, then runs the next-step
            // logic while the slide is still playing.
            isHassControlLoaded = false;
            if (DataContext is AndroidFileManageViewModel)
            {
                (DataContext as AndroidFileManageViewModel).IsLimitWinOcurd = false;
            }
            MoveToHideBorder(500);
            OnNextTransferView();
        }

        /// <summary>
        /// 进入下一步传输
        /// </summary>
        private void OnNextTransferView()
        {
            if (DataContext is AndroidFileManageViewModel)
            {
                // Stops the countdown from both sides: the counter is set low and the Completed
                // handler is removed, so a round that is still running will not start another
                // round or show the free-try image.
                CirularPanel.Visibility = Visibility.Collapsed;
                _limitCount = 1;
                if (_circleRoundAnimation != null)
                {
                    _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;
                }
                BtnRightNext.Visibility = Visibility.Collapsed;
                fastDrivePanel.Visibility = Visibility.Visible;
                AndroidFileManageViewModel androidFileManagerVM = DataContext as AndroidFileManageViewModel;
                if (androidFileManagerVM != null)
                {
                    // IsSwitch is turned on for every operation. Only the Camera fast-drive
                    // operation also starts TransferData here.
                    androidFileManagerVM.IsSwitch = true;
                    if (androidFileManagerVM.fastDriveOperate == OperateTypeEnum.Camera)
                    {
                        androidFileManagerVM.TransferData();
                    }
                }
            }
            // Resetting clicknum lets BtnRightNext_Click act again the next time the button is
            // shown.
            clicknum = 0;
        }

        /// <summary>
        /// 导出界面关闭时
        /// </summary>
        private void ExportViewModel_CloseExportViewEvent(AndroidExportViewModel exportVM)
        {
            // Closing the export view uses the same 500 ms slide back to the file panel as the
            // other exits.
            MoveToHideBorder(500);
        }

        /// <summary>
        /// 打开等待
        /// </summary>
        private void OpenWaitNumber()
        {
            // Each round animates the ring's Percentage from 0 to 100 in one second and holds the
            // end value. Completed drives the next round. The handler is attached once per call,
            // so every call needs its own matching detach.
            _circleRoundAnimation.From = 0.0;
            _circleRoundAnimation.To = 100.0;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            _circleRoundAnimation.FillBehavior = FillBehavior.HoldEnd;
            _circleRoundAnimation.Completed += OnCircleRoundAnimation_Completed;
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }
       
        /// <summary>
        /// 倒计时动画完成一轮时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            // Trace from 10: the completed rounds show 9, 8 and so on down to 1 while the ring
            // restarts from 0, and the tenth completion shows 0 and takes the else branch.
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                btnCancel.IsEnabled = true;
                closeHasse.IsEnabled = true;
                // The handler is removed once the count reaches zero, so later completions of this
                // shared animation object do nothing.
                _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;
                // The follow-up runs only while the ring is still visible; OnNextTransferView
                // collapses it, so a user who already moved on skips this. Free items and days are
                // checked again here. If both remain, the free-try image fades in and the bouncing
                // next button appears; otherwise both are hidden.
                if (CirularPanel.Visibility == Visibility.Visible)
                {
                    if (ProgramValidTools.getInstance().FreeItems > 0 && ProgramValidTools.getInstance().FreeDays > 0)
                    {
                        displayFreeTryAnimation();
                        CirularPanel.Visibility = Visibility.Collapsed;
                        BtnRightNext.Visibility = Visibility.Visible;
                        StartMoveRightButton();
                    }
                    else
                    {
                        CirularPanel.Visibility = Visibility.Collapsed;
                        BtnRightNext.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// 选中下一个界面
        /// </summary>
        /// <param name="userControl"></param>
        /// <param name="isSwitch"></param>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            // There are two paths. If contentGrid already holds a control, an image of it is
            // painted onto the P_Animation overlay, the new control is swapped in, and the overlay
            // slides out while TransferPanel slides in. If it is empty, the new control is placed
            // and the whole file panel slides out instead.
            TransferPanel.Visibility = Visibility.Visible;
            if (contentGrid.Content != null)
            {
                DrawingVisual objvisual = new DrawingVisual();

                // The brush must be built from the outgoing content before contentGrid.Content is
                // replaced below; after the swap, the same expression would return the new
                // control.
                VisualBrush objBrush = new VisualBrush(contentGrid.Content as FrameworkElement);
                objBrush.Stretch = Stretch.None;
                using (DrawingContext context = objvisual.RenderOpen())
                {
                    // Draws a rectangle the size of contentGrid's current rendered size, filled
                    // with the brush; the overlay's background uses the same brush object.
                    context.DrawRectangle(objBrush, null, new Rect(0, 0, contentGrid.ActualWidth, contentGrid.ActualHeight));
                    context.Close();
                }
                contentGrid.Content = userControl;
                P_Animation.Background = objBrush;
                P_Animation.Visibility = Visibility.Visible;
                Animation(P_Animation, TransferPanel);
            }
            else
            {
                contentGrid.Content = userControl;
                // Fresh TranslateTransforms are needed because the storyboard animates
                // "RenderTransform.X", which only resolves when RenderTransform is a
                // TranslateTransform. Replacing them also clears offsets left by earlier slides.
                TransferPanel.RenderTransform = new TranslateTransform();
                FileMansgePanel.RenderTransform = new TranslateTransform();
                Animation(FileMansgePanel, TransferPanel);
            }
        }

        /// <summary>
        /// 两个面板之间切换动画
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        private void Animation(FrameworkElement p1, FrameworkElement p2)
        {
            // With time at 500 ms, p1 slides from 0 to -40 and fades from 1 to 0 between 0 and 500
            // ms. p2 starts at 300 ms (0.6 × 500), sliding from 60 to 0 and fading in until 800
            // ms, so the two movements overlap.
            double time = 500;
            Storyboard story = new Storyboard();
            DoubleAnimation animation2 = new DoubleAnimation();
            animation2.From = 60;
            animation2.To = 0;
            animation2.Duration = TimeSpan.FromMilliseconds(time);
            animation2.BeginTime = TimeSpan.FromMilliseconds(time * 0.6);
            animation2.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            // Targets are set as element objects rather than by name, so the storyboard needs no
            // name scope.
            Storyboard.SetTarget(animation2, p2);
            Storyboard.SetTargetProperty(animation2, new PropertyPath("RenderTransform.X"));
            story.Children.Add(animation2);

            // A zero-length animation sets p2's opacity to 0 at once, so p2 stays invisible during
            // the 300 ms before its fade-in starts.
            DoubleAnimation animation4 = new DoubleAnimation();
            animation4.To = 0;
            animation4.Duration = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTarget(animation4, p2);
            Storyboard.SetTargetProperty(animation4, new PropertyPath(OpacityProperty));
            story.Children.Add(animation4);

            DoubleAnimation animation5 = new DoubleAnimation();
            animation5.From = 0;
            animation5.To = 1;
            animation5.Duration = TimeSpan.FromMilliseconds(time);
            animation5.BeginTime = TimeSpan.FromMilliseconds(time * 0.6);
            animation5.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation5, p2);
            Storyboard.SetTargetProperty(animation5, new PropertyPath(OpacityProperty));
            story.Children.Add(animation5);

            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = -40;
            animation.Duration = TimeSpan.FromMilliseconds(time);
            animation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation, p1);
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.X"));
            story.Children.Add(animation);

            DoubleAnimation animation3 = new DoubleAnimation();
            animation3.From = 1;
            animation3.To = 0;
            animation3.Duration = TimeSpan.FromMilliseconds(time);
            animation3.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation3, p1);
            Storyboard.SetTargetProperty(animation3, new PropertyPath(OpacityProperty));
            story.Children.Add(animation3);

            // The storyboard completes after its longest child, at 800 ms, and only then is p1
            // collapsed; this keeps the outgoing element rendered for its whole fade.
            story.Completed += delegate(object a, EventArgs b)
            {
                p1.Visibility = Visibility.Collapsed;
            };
            story.Begin();
        }

        /// <summary>
        /// 清除界面
        /// </summary>
        public void ClearNextContentControlToView()
        {
            // With a time of 0, every duration and start delay in MoveToHideBorder becomes zero,
            // so the switch back is immediate. The content is cleared right away here, and again
            // in OnMoveStoryboard_Completed.
            MoveToHideBorder(0);
            contentGrid.Content = null;
        }
        #endregion

        /// <summary>
        /// 设备断开连接时
        /// </summary>
        /// <param name="serialNumber"></param>
        void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            // An empty serial number is ignored. While a transfer is running the view is kept open
            // and the refusal is logged.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.IsTransfering)
            {
                LogMessager.WriteInfo("Can't close transfer view on transfering.");
                return;
            }
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // The notification may arrive on a non-UI thread, so the work is sent to the UI thread
            // with Invoke, which waits until it has run. The view closes only when the serial
            // matches the device currently selected in the main window's tab control.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //退出界面
                if (DataContext is AndroidFileManageViewModel)
                {
                    LogMessager.WriteInfo("AndroidFileManageViewModel radioNotification_DisconnectDeviceEvent method.");
                    HomeMainViewModel mainWindowVM = programCaches.MainWindowVM;
                    if (mainWindowVM != null)
                    {
                        if (mainWindowVM.MenuTabControlVM != null && mainWindowVM.MenuTabControlVM.GetCurrAndroidDeviceSerialNumber() == serialNumber)
                        {
                            CloseTransferView();
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// 点击按钮时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A click raised by a ToolBtnControl counts only while the pointer is over it; a click
            // raised while the pointer is elsewhere is dropped.
            if (sender is ToolBtnControl && !(sender as ToolBtnControl).IsMouseOver)
            {
                return;
            }
            // While the registration prompt is showing, cancel closes just the prompt with a slide
            // and leaves the file view open.
            if (isHassControlLoaded)
            {
                isHassControlLoaded = false;
                MoveToHideBorder(500);
                return;
            }
            if (DataContext is AndroidFileManageViewModel)
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                // During an operation the transfer is paused before the confirm dialog. Yes skips
                // the rest and closes the view; No resumes it with StartCommand.
                if (viewModel.isOperating)
                {
                    if (viewModel != null)
                    {
                        viewModel.PauseCommand();
                        if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false))
                        {
                            viewModel.SkipCommand();
                            CloseTransferView();
                        }
                        else
                        {
                            viewModel.StartCommand();
                        }
                    }
                }
                else
                {
                    // With no operation running, the share check runs and the static completion
                    // flag is set before the view closes.
                    ShareHelper.GetInstence().CheckIsShare();
                    ProgramCaches.isTransferComplete = true;
                    CloseTransferView();
                }
            }
        }

        /// <summary>
        /// 关闭传输界面
        /// </summary>
        private void CloseTransferView()
        {
            // Order of steps: the view model's caches are cleaned first, then the main window
            // closes this view, then the search control is hidden and the page buttons are turned
            // back on.
            if (DataContext is AndroidFileManageViewModel)
            {
                (DataContext as AndroidFileManageViewModel).CleanCaches();
            }
            ProgramCaches caches = ProgramCaches.getInstence();
            MainWindow wind = caches.MainWindowObject;
            if (wind != null)
            {
                wind.CloseTransferControlView(false);
            }
            caches.SetSeachControlVisibility(false);
            HomeMainViewModel mainWindowVM = caches.MainWindowVM;
            if (mainWindowVM != null)
            {
                mainWindowVM.IsPageBtnEnable = true;
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            // The first click brings clicknum to 1 and proceeds. OnNextTransferView then sets it
            // back to 0 and collapses the button, so the next accepted click can only come after
            // the button is shown again.
            clicknum++;
            if (clicknum != 1)
            {
                return;
            }
            OnNextTransferView();
        }

        /// <summary>
        /// 菜单单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void system_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is AndroidFileManageViewModel))
            {
                return;
            }
            AndroidFileManageViewModel vm = DataContext as AndroidFileManageViewModel;
            // The menu item's Tag, as a string, picks the view-model command; any tag not listed
            // does nothing.
            string operateKey = (sender as MenuItem).Tag.ToString();
            switch (operateKey)
            {
                case "refresh":
                    vm.OnRefreshCommand();
                    break;
                case "add":
                    vm.OnAddCommand();
                    break;
                case "rename":
                    vm.OnRenameCommand();
                    break;
                case "delete":
                    vm.OnDeleteCommand();
                    break;
                case "toPC":
                    vm.OnToPCCommand();
                    break;
                case "create":
                    vm.OnAddFolderCommand();
                    break;
                case "movefile":
                    vm.PrepareMoveFile();
                    break;

            }
        }

        /// <summary>
        /// 滚动时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSystemGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Rows are counted at 32 px against the list height minus 24. For example, with an
            // ActualHeight of 400 and 12 items, 384 > 376 takes the first branch: near the top
            // (offset under 6) the header line is 6 px shorter than the list, and further down it
            // matches the list width.
            UITools.SetTitleListViewScrollBar(FileSystemGridView, true);
            ListView lv = sender as ListView;
            if ((lv.Items != null ? lv.Items.Count : 0) * 32 > lv.ActualHeight - 24)
            {
                if (e.VerticalOffset < 6)
                {
                    HeadColumnBottomLine.Width = lv.ActualWidth > 6 ? lv.ActualWidth - 6 : 0;
                }
                else
                {
                    HeadColumnBottomLine.Width = lv.ActualWidth > 0 ? lv.ActualWidth : 0;
                }
            }
            else
            {
                // If the items fit, the line spans the full list width; the check keeps a negative
                // width from being assigned.
                if (lv.ActualWidth >= 0)
                    HeadColumnBottomLine.Width = lv.ActualWidth;
            }
        }

        /// <summary>
        /// 左单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Folder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                // Only a double click (ClickCount 2) acts: folders open in the view model and
                // other items open in the file preview. The item is read from the DataContext of
                // the Grid that sent the event.
                if (e.ClickCount == 2)
                {
                    Grid grid = sender as Grid;
                    FolderItemViewModel itemVM = grid.DataContext as FolderItemViewModel;
                    if (itemVM != null)
                    {
                        if (itemVM.IsFolder)
                        {
                            viewModel.OpenFolder(itemVM);
                        }
                        else
                        {
                            Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, itemVM.androidDocument);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 双击文件预览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileGridView_MouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                // The item comes from the DataContext of the element actually hit; when that is
                // not a FolderItemViewModel, the double click is ignored.
                FrameworkElement element = e.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    FolderItemViewModel itemVM = element.DataContext as FolderItemViewModel;
                    if (itemVM != null)
                    {
                        if (itemVM.IsFolder)
                        {
                            viewModel.OpenFolder(itemVM);
                        }
                        else
                        {
                            Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, itemVM.androidDocument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 拖放文件到文件管理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSystem_fileDroped(object sender, DragEventArgs e)
        {
            AndroidFileManageViewModel systemVM = DataContext as AndroidFileManageViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            { // 检查拖动内容是否包含文件
                string[] DropedFilePathes = (string[])e.Data.GetData(DataFormats.FileDrop); // 获取拖动文件路径
                if (systemVM != null && DropedFilePathes != null)
                {
                    // A single dropped file is ignored when it sits directly in the temp directory
                    // and its name starts with the "__ATADragNDrop__Temp__" prefix. GetTempPath
                    // ends with a separator, so GetDirectoryName of it yields the temp directory
                    // itself, which is then compared with the dropped file's parent directory.
                    if (DropedFilePathes.Length == 1)
                    {
                        string iTunesFolder = Path.GetTempPath();
                        if (Path.GetDirectoryName(DropedFilePathes[0]) == Path.GetDirectoryName(iTunesFolder)
                            && Path.GetFileName(DropedFilePathes[0]).StartsWith("__ATADragNDrop__Temp__"))
                        {
                            return;
                        }
                    }
                    // Both properties must be set before OnAddCommand runs, because that command
                    // reads them to import the dropped paths instead of asking for files.
                    systemVM.IsDropImport = true;//如果是有拖拽的方法，那么就认为是导入方法
                    systemVM.DropFilePathes = DropedFilePathes;
                    // The new thread only sends the call back to the UI thread. OnAddCommand
                    // therefore runs on the UI thread once the drop handler has returned, instead
                    // of inside the drop event.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            systemVM.OnAddCommand();//执行传入文件
                        }));
                    }));
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// 界面抬起之后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release on the ScrollViewer itself, meaning empty space rather than an item,
            // clears every item's IsSelected flag; the fast-drive tips are refreshed afterwards.
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                if (viewModel != null)
                {
                    if (viewModel.DataItems != null && viewModel.DataItems.Count > 0)
                    {
                        foreach (FolderItemViewModel itemVM in viewModel.DataItems)
                        {
                            itemVM.IsSelected = false;
                        }
                    }

                    viewModel.SetFastDriveTips();
                }
            }
        }

        /// <summary>
        /// 以表的形式查看列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowGridView_Click(object sender, RoutedEventArgs e)
        {
            // The table view and the tile view take turns: showing one collapses the other.
            fsBorder.Visibility = Visibility.Visible;
            listview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 以平铺的形式查看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowTileView_Click(object sender, RoutedEventArgs e)
        {
            fsBorder.Visibility = Visibility.Collapsed;
            listview.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 切换成图片视图后的回调
        /// </summary>
        public void OnSwitchToImageView()
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                // Callback for the image-view switch; the matching view-model method does the
                // work, and nothing happens without the view model.
                viewModel.SwitchMediaViewToTileViewMethod();
            }
        }

        /// <summary>
        /// 切换成列表视图后的方法
        /// </summary>
        public void OnSwitchToListView()
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                viewModel.SwitchMediaViewToGrieViewMethod();
            }
        }

        /// <summary>
        /// 选择操作变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While SelectionHelper is dragging an item, selection changes are ignored entirely:
            // brushes, counts and toolbar stay as they are.
            if (SelectionHelper._isStartDragItem)
            {
                return;
            }
            if (FileSystemGridView.HasItems)
            {
                // If the attached selection behavior is not currently true on the table view, it
                // is set to false and then true, so it ends enabled after passing through a value
                // change.
                if (!FileSystemGridView.GetValue(SelectionHelper.EnableSelectionProperty).Equals(true))
                {
                    FileSystemGridView.SetValue(SelectionHelper.EnableSelectionProperty, false);
                    FileSystemGridView.SetValue(SelectionHelper.EnableSelectionProperty, true);
                }
            }

            ListView lv = sender as ListView;
            // Newly selected items get the selected flag and the selected progress brush;
            // deselected items get the normal brush and lose the flag.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    FolderItemViewModel itemM = item as FolderItemViewModel;
                    itemM.IsSelected = true;
                    itemM.ProgressValueBackground = progressBarBrushSelected;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    FolderItemViewModel itemM = item as FolderItemViewModel;
                    itemM.ProgressValueBackground = progressBarBrush;
                    itemM.IsSelected = false;
                }
            }
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                viewModel.SetSelectedCount();
                viewModel.SetFastDriveTips();
                // renameModel is cleared on every change and set again only when exactly one item
                // is selected.
                viewModel.renameModel = null;
                // The toolbar layout follows the selection. One enabled item gives Folder or File,
                // and none gives Default. With several, only enabled items are counted: two
                // folders and a file give FileAndFolder, files alone give Files, folders alone
                // give Folders, and if none are enabled the toolbar is left unchanged.
                if (lv.SelectedItems.Count == 1)
                {
                    FolderItemViewModel itemM = lv.SelectedItem as FolderItemViewModel;
                    viewModel.renameModel = itemM;
                    if (itemM != null && itemM.IsEnable)
                    {
                        if (itemM.IsFolder)
                        {
                            viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Folder);
                        }
                        else
                        {
                            viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.File);
                        }
                    }
                }
                else if (lv.SelectedItems.Count == 0)
                {
                    viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (lv.SelectedItems.Count > 0)
                {
                    int folderNum = 0;
                    int fileNum = 0;
                    foreach (object item in lv.SelectedItems)
                    {
                        FolderItemViewModel itemM = item as FolderItemViewModel;
                        if (itemM != null && itemM.IsEnable)
                        {
                            if (itemM.IsFolder)
                            {
                                folderNum++;
                            }
                            else
                            {
                                fileNum++;
                            }
                        }
                    }
                    if (fileNum > 0 && folderNum > 0)
                    {
                        viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.FileAndFolder);
                    }
                    else if (fileNum > 0 && folderNum == 0)
                    {
                        viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                    }
                    else if (fileNum == 0 && folderNum > 0)
                    {
                        viewModel.CreateToolBtnVarDifFile(ToolBtnShowEnum.Folders);
                    }
                }
            }
        }

        /// <summary>
        /// 完成按钮单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeHasse_Click(object sender, RoutedEventArgs e)
        {
            // Hides the free-try image and the next button, then slides back using the default 500
            // ms.
            freetryImg.Opacity = 0;
            BtnRightNext.Visibility = Visibility.Collapsed;
            MoveToHideBorder();
        }


        /// <summary>
        /// 移动或移动到隐藏
        /// </summary>
        /// <param name="time"></param>
        public void MoveToHideBorder(double time= 500)
        {
            // Mirror of Animation. FileMansgePanel is made visible again, since an earlier slide
            // collapsed it. It is hidden at once, then from 0.6 × time it slides from -40 to 0 and
            // fades in, while TransferPanel slides from 0 to 60 and fades out; with the default
            // 500 ms that is 300–800 ms against 0–500 ms.
            FileMansgePanel.Visibility = Visibility.Visible;
            // New TranslateTransforms let the "RenderTransform.X" paths resolve and start both
            // panels from zero offset.
            TransferPanel.RenderTransform = new TranslateTransform();
            FileMansgePanel.RenderTransform = new TranslateTransform();
            Storyboard story = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = -40;
            animation.To = 0;
            animation.Duration = TimeSpan.FromMilliseconds(time);
            animation.BeginTime = TimeSpan.FromMilliseconds(time * 0.6);
            animation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation, FileMansgePanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.X"));
            story.Children.Add(animation);

            DoubleAnimation animation4 = new DoubleAnimation();
            animation4.To = 0;
            animation4.Duration = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTarget(animation4, FileMansgePanel);
            Storyboard.SetTargetProperty(animation4, new PropertyPath(OpacityProperty));
            story.Children.Add(animation4);

            DoubleAnimation animation5 = new DoubleAnimation();
            animation5.From = 0;
            animation5.To = 1;
            animation5.Duration = TimeSpan.FromMilliseconds(time);
            animation5.BeginTime = TimeSpan.FromMilliseconds(time * 0.6);
            animation5.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation5, FileMansgePanel);
            Storyboard.SetTargetProperty(animation5, new PropertyPath(OpacityProperty));
            story.Children.Add(animation5);


            DoubleAnimation animation2 = new DoubleAnimation();
            animation2.From = 0;
            animation2.To = 60;
            animation2.Duration = TimeSpan.FromMilliseconds(time);
            animation2.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation2, TransferPanel);
            Storyboard.SetTargetProperty(animation2, new PropertyPath("RenderTransform.X"));
            story.Children.Add(animation2);

            DoubleAnimation animation3 = new DoubleAnimation();
            animation3.From = 1;
            animation3.To = 0;
            animation3.Duration = TimeSpan.FromMilliseconds(time);
            animation3.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(animation3, TransferPanel);
            Storyboard.SetTargetProperty(animation3, new PropertyPath(OpacityProperty));
            story.Children.Add(animation3);
            
            // Every call builds its own storyboard with its own completion subscription, so
            // overlapping calls each run OnMoveStoryboard_Completed.
            story.Completed += OnMoveStoryboard_Completed;
            story.Begin();
        }

        /// <summary>
        /// 完成后调用的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMoveStoryboard_Completed(object sender, EventArgs e)
        {
            // Completion resets the transfer side: the panel, the next button, the free-try image
            // and the close button are hidden, and the fast-drive panel is shown.
            fastDrivePanel.Visibility = Visibility.Visible;
            TransferPanel.Visibility = Visibility.Collapsed;
            BtnRightNext.Visibility = Visibility.Collapsed;
            freetryImg.Opacity = 0;
            closeHasse.Visibility = Visibility.Collapsed;
            // Stops and drops the bouncing next-button storyboard so the BtnRightNext mouse
            // handlers find null and do nothing.
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard = null;
            }
            if (_movetoHideStoryboard != null)
            {
                _movetoHideStoryboard.Completed -= OnMoveStoryboard_Completed;
                _movetoHideStoryboard.Stop();
                _movetoHideStoryboard = null;
            }
            // Clearing the content makes the next CreateNextContentControlToView take the branch
            // that slides the file panel out instead of a snapshot of the old content.
            contentGrid.Content = null;
        }
        /// <summary>
        /// 预览免费尝试动画
        /// </summary>
        private void displayFreeTryAnimation()
        {
            // Fades freetryImg from its current opacity to 1 over 0.4 s. Starting it as
            // controllable (the final true) is what lets the completion handler stop and remove it
            // on freetryImg.
            _freeTryStoryboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation(1.00, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(doubleAnimation, freetryImg);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Image.OpacityProperty));
            _freeTryStoryboard.Children.Add(doubleAnimation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            // With FillBehavior.Stop the animated value is dropped at the end, which is why the
            // completion handler sets Opacity to 1 itself.
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// 免费页尝试动画完成
        /// </summary>
        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            // The null check and field reset make this run once per storyboard. Opacity is set
            // only after Remove, so the local value of 1 is what stays.
            if (_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= OnFreeTryStoryboard_Completed;
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1;
            }
        }

        /// <summary>
        /// 预加载免费尝试的图片
        /// </summary>
        private void LoadFreeTryImage()
        {
            // Called from Loaded on the UI thread, where Invoke runs the delegate straight away.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The culture is matched by substring in a fixed order (ja, fr, de, es, ar, zh,
                // then English), so a culture string containing two of these codes gets the
                // earlier one; for example, "de-DE" selects the DE image. new Uri(string) accepts
                // only absolute URIs, so each resource value must hold one.
                string culture = LanguageResManager.Culture;
                if (culture.Contains("ja"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (culture.Contains("fr"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (culture.Contains("de"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (culture.Contains("es"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else if (culture.Contains("ar"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (culture.Contains("zh"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        public void StartMoveRightButton()
        {
            // The button's Margin eases to a right margin of 20 over one second with a cubic
            // ease-out. AutoReverse and Forever make a two-second back-and-forth loop. The single
            // key frame starts from the current margin, and SnapshotAndReplace takes over any
            // margin animation already running.
            BtnRightNext.Visibility = Visibility.Visible;
            _moveRightStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames moveRightAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame keyFrame = new EasingThicknessKeyFrame();
            keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            keyFrame.Value = new Thickness(0, 0, 20, 0);
            keyFrame.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            moveRightAnimation.KeyFrames.Add(keyFrame);
            Storyboard.SetTarget(moveRightAnimation, BtnRightNext);
            Storyboard.SetTargetProperty(moveRightAnimation, new PropertyPath(MarginProperty));
            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(moveRightAnimation);
            // Starting it as controllable on BtnRightNext is needed for the Pause and Resume calls
            // in the mouse handlers.
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// 鼠标进入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                // Hovering freezes the bounce so the button holds still under the pointer; leaving
                // resumes it. Both do nothing once the storyboard has been cleared.
                _moveRightStoryboard.Pause(BtnRightNext);
            }
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Resume(BtnRightNext);
            }
        }

        /// <summary>
        /// 顶部菜单键盘按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// 用户界面上敲键盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Because this is a preview handler on the control, Delete is seen before the list
            // views get it. It deletes only when refresh is enabled and at least one item is
            // selected, and marking it handled stops further processing.
            if (e.Key == Key.Delete)
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                if (viewModel != null)
                {
                    if (viewModel.IsRefreshEnable && viewModel.GetSelectCount() > 0)
                    {
                        viewModel.OnDeleteCommand();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// 文件grid视图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The tile list takes the container's new size exactly.
            listview.Height = e.NewSize.Height;
            listview.Width = e.NewSize.Width;
        }

        /// <summary>
        /// 窗体改变大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitileView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The table view is kept 22 px shorter than its container; for example, a height of
            // 500 gives 478.
            FileSystemGridView.Height = e.NewSize.Height - 22;
            FileSystemGridView.Width = e.NewSize.Width;
        }

        /// <summary>
        /// 容器打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt on every open, so it always reflects the view model's current
            // FileMenuList.
            CreateContextMenuItems(sender as ContextMenu);
        }

        /// <summary>
        /// 创建右键菜单
        /// </summary>
        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                // Old items are cleared first. Every entry except the Setting type becomes a menu
                // item bound to that entry's command, with Tag holding the ToolBtnType. The style
                // is looked up in application resources and stays null if missing.
                contextMenu.Items.Clear();
                for (int i = 0; i < viewModel.FileMenuList.Count; i++)
                {
                    AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel.ToolButtonModel toolButtonModel = viewModel.FileMenuList[i];
                    if (toolButtonModel.ToolBtnType != ToolButtonType.Setting)
                    {
                        MenuItem menuItem = new MenuItem()
                        {
                            Header = toolButtonModel.ToolBtnName,
                            Tag = toolButtonModel.ToolBtnType,
                            Style = System.Windows.Application.Current.TryFindResource("ListViewMenuItem") as System.Windows.Style,
                        };
                        menuItem.DataContext = toolButtonModel;
                        menuItem.Command = toolButtonModel.ToolButtonCommand;
                        contextMenu.Items.Add(menuItem);
                    }
                }
            }
        }

        /// <summary>
        /// 视图切换时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded guard drops selection changes raised while the control is still being
            // built; after that, only the first added item is passed to the view model.
            if (IsLoaded)
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                if (viewModel != null)
                {
                    if (e.AddedItems != null && e.AddedItems.Count > 0)
                    {
                        AndroidFileTypeModel fileTypeModel = e.AddedItems[0] as AndroidFileTypeModel;
                        viewModel.LoadSelectionGroupContent(fileTypeModel);
                    }
                }
            }
        }

        /// <summary>
        /// 选择checkbox点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategorySelCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CategorySelCheckBox.ContextMenu != null)
            {
                CategorySelCheckBox.ContextMenu.PlacementTarget = CategorySelCheckBox;
                // Detaching before attaching keeps one placement callback however often the
                // checkbox is clicked. The Custom placement set here replaces the Bottom placement
                // chosen when the menu was built.
                CategorySelCheckBox.ContextMenu.CustomPopupPlacementCallback -= CustomPopupCallBack;
                CategorySelCheckBox.ContextMenu.Placement = PlacementMode.Custom;
                CategorySelCheckBox.ContextMenu.CustomPopupPlacementCallback += CustomPopupCallBack;
                CategorySelCheckBox.ContextMenu.Width = CategorySelCheckBox.ContextMenu.Width = 225;//225px
                CategorySelCheckBox.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 下拉菜单出现的位置，位于CheckBox的下方
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private CustomPopupPlacement[] CustomPopupCallBack(Size popupSize, Size targetSize, Point offset)
        {
            // Puts the popup's top-left corner at the target's left edge, 1 px above its bottom,
            // so it overlaps the checkbox by one pixel; for a checkbox 30 px high, y is 29.
            return new[]
                {
                    new CustomPopupPlacement(new Point(0, targetSize.Height - 1),
                                             PopupPrimaryAxis.None)
                };
        }

        /// <summary>
        /// 分类鼠标右键单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategorySelCheckBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-button release handled and closes the menu, so a right click does
            // not leave it open.
            e.Handled = true;
            CategorySelCheckBox.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// 屏蔽空格键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolBtnControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Space keeps the key from activating the tool button.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 创建菜单
        /// </summary>
        public void CreateCategoryMenuItems()
        {
            if (DataContext is AndroidFileManageViewModel)
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                // Each disk entry becomes one menu item. With fewer than two entries the checkbox
                // is disabled. Each call builds a new menu that replaces the previous one.
                List<FolderItemViewModel> allItemList = viewModel.GetDiskListMenuList();

                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Width = 160;
                contextMenu.Style = this.TryFindResource("categoryContextMenu") as Style;//加载样式
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.PlacementTarget = CategorySelCheckBox;
                // These offsets stay on the menu when CategorySelCheckBox_Click later switches it
                // to Custom placement.
                contextMenu.VerticalOffset = -40;
                contextMenu.HorizontalOffset = -10;
                CommonCreateMenuItems(contextMenu, allItemList);
                CategorySelCheckBox.ContextMenu = contextMenu;
                if (allItemList.Count < 2)
                {
                    CategorySelCheckBox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 创建磁盘菜单
        /// </summary>
        /// <param name="contextMenu"></param>
        /// <param name="allItemList"></param>
        private void CommonCreateMenuItems(ContextMenu contextMenu, List<FolderItemViewModel> allItemList)
        {
            for (int i = 0; i < allItemList.Count; i++)
            {
                MenuItem menuItem = new MenuItem();
                // The item's view model is stored as DataContext so OnMenuItemClick can read it
                // back.
                menuItem.DataContext = allItemList[i];
                menuItem.Header = allItemList[i].TitleName;
                menuItem.Style = this.TryFindResource("menuItemStyle") as Style;//加载样式
                menuItem.Click += OnMenuItemClick;
                contextMenu.Items.Add(menuItem);
            }

        }

        /// <summary>
        /// 菜单单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is AndroidFileManageViewModel))
            {
                return;
            }
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            // Choosing the entry that matches the current path does nothing. Otherwise the
            // selected flags move to the chosen entry and the view model switches to its path,
            // passing false.
            FolderItemViewModel fileTypeModel = viewModel.CurrMenuItem;
            MenuItem item = sender as MenuItem;
            if (item.DataContext is FolderItemViewModel)
            {
                FolderItemViewModel tmpModel = item.DataContext as FolderItemViewModel;
                if (tmpModel.FilePath != fileTypeModel.FilePath)
                {
                    fileTypeModel.IsSelected = false;
                    tmpModel.IsSelected = true;
                    viewModel.SwitchPathContent(tmpModel, false);
                }
            }
        }

        /// <summary>
        /// 搜索按钮输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="msg"></param>
        private void SearchBtnControl_SearchEvent(object sender, string msg)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Search text is sent to the UI thread before it reaches the view model; Invoke runs
            // inline when already on that thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
                if (viewModel != null)
                {
                    viewModel.SearchScanData(msg);
                }
            }));
        }

        /// <summary>
        /// 图片左键单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                // Clicking the image sends the view back to the root path through the view model.
                viewModel.ClickRootPath();
            }
        }

        /// <summary>
        /// 重命名可操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            AndroidFileManageViewModel viewModel;
            if ((viewModel = DataContext as AndroidFileManageViewModel) != null)
            {
                // CanExecute follows the view model's check. Without a matching view model it
                // keeps its default of false.
                if (!viewModel.CanExcuteRenameCommand())
                {
                    e.CanExecute = false;
                    return;
                }
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// 重命名方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AndroidFileManageViewModel viewModel;
            if ((viewModel = DataContext as AndroidFileManageViewModel) != null)
            {
                // The check is repeated at execution time, so rename never runs when the view
                // model refuses it.
                if (!viewModel.CanExcuteRenameCommand())
                {
                    return;
                }
                viewModel.OnRenameCommand();
            }
        }
        /// <summary>
        /// 回车键方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnterCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel != null)
            {
                FolderItemViewModel itemVM = null;
                // Enter acts on whichever view the view model marks visible, checking the tile
                // view first. It needs exactly one selected item; a folder opens and anything else
                // is previewed.
                if (viewModel.IsTileViewVisiable == Visibility.Visible)
                {
                    if (listview.SelectedItems != null && listview.SelectedItems.Count == 1
                        && listview != null && listview.SelectedItem != null)
                    {
                        itemVM = listview.SelectedItem as FolderItemViewModel;
                        if (itemVM.IsFolder)
                        {
                            viewModel.OpenFolder(itemVM);
                        }
                        else
                        {
                            Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, itemVM.androidDocument);
                        }
                    }
                }
                else if (viewModel.IsGridViewVisiable == Visibility.Visible)
                {
                    if (FileSystemGridView.SelectedItems != null && FileSystemGridView.SelectedItems.Count == 1
                        && FileSystemGridView != null && FileSystemGridView.SelectedItem != null)
                    {
                        itemVM = FileSystemGridView.SelectedItem as FolderItemViewModel;
                        if (itemVM != null)
                        {
                            if (itemVM.IsFolder)
                            {
                                viewModel.OpenFolder(itemVM);
                            }
                            else
                            {
                                Utilities.FilePreview.PreviewHelper.GetInstance().PreviewFile(this, itemVM.androidDocument);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否选择所有
        /// </summary>
        public bool? IsSelectedAll
        {
            // Three states: true when all items are selected, false when none are, and null when
            // some are; SelectedAll_Click_1 keeps it in step.
            get { return (bool?)GetValue(IsSelectedAllProperty); }
            set { SetValue(IsSelectedAllProperty, value); }
        }
        /// <summary>
        /// 选择所有
        /// </summary>
        public static readonly DependencyProperty IsSelectedAllProperty =
            DependencyProperty.Register("IsSelectedAll", typeof(bool?), typeof(AndroidFileManagerControl), new PropertyMetadata(false));

        /// <summary>
        /// 全选或全不选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedAll_Click(object sender, RoutedEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Null (partial) or true selects every item; false clears them all. For example, with
            // 3 of 10 selected (null), all 10 become selected. Flags are written only when they
            // change.
            bool isSelectedAll = IsSelectedAll == null || IsSelectedAll == true;
            for (int i = 0; i < viewModel.DataItems.Count; i++)
            {
                FolderItemViewModel itemVM = viewModel.DataItems[i];
                if (isSelectedAll)
                {
                    if (!itemVM.IsSelected)
                    {
                        itemVM.IsSelected = true;
                    }
                }
                else
                {
                    if (itemVM.IsSelected)
                    {
                        itemVM.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 根据选中数量更新全选状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedAll_Click_1(object sender, RoutedEventArgs e)
        {
            AndroidFileManageViewModel viewModel = DataContext as AndroidFileManageViewModel;
            if (viewModel == null)
            {
                return;
            }
            // 0 selected gives false, all selected gives true, anything else gives null; for
            // example, 3 of 10 gives null. An empty DataItems list gives false.
            List<FolderItemViewModel> selectItems = viewModel.DataItems.ToList().FindAll(p => p.IsSelected);
            if (selectItems == null || selectItems.Count == 0)
            {
                IsSelectedAll = false;
            }
            else if (selectItems.Count == viewModel.DataItems.Count)
            {
                IsSelectedAll = true;
            }
            else
            {
                IsSelectedAll = null;
            }
        }

        /// <summary>
        /// 设置Btn的可见性
        /// </summary>
        /// <param name="isCloseBtn"></param>
        public void SetBtnVisibility(bool isCloseBtn)
        {
            // Exactly one of the back and close panels is visible at a time; true shows the close
            // panel.
            Btn_Back_Panel.Visibility = isCloseBtn ? Visibility.Collapsed : Visibility.Visible;
            Btn_Close_Panel.Visibility = isCloseBtn ? Visibility.Visible : Visibility.Collapsed;
        }

    }
}
