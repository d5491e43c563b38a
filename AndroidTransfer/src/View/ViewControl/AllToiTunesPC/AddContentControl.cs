/*
 * Runs a multi-step transfer page. MainGrid holds the file-type list, and contentGrid stacks inner
 * frames on top of it. On load the control links itself to its AddContentViewModel and disables
 * the main window's skin menu and page buttons. It then branches on SoftwareInfo.IsRegister: a
 * registered copy gets the pulsing Next button and the file chooser, while an unregistered copy
 * gets a HarassmentControl frame and possibly a ten-step countdown ring before Next reappears.
 * OnNextTransferView is the shared step-forward routine, reached from the Next button and from the
 * registration-complete event. Cancel and the device-disconnect notification both end in
 * CloseTransferView.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using System.Windows.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AndroidTransfer.View.CustomControl;
using ToolsHelper.SysLog;

namespace AndroidTransfer.View.ViewControl.AllToiTunesPC
{
    /// <summary>
    /// Interaction logic for AddContentControl.xaml
    /// </summary>
    public partial class AddContentControl : UserControl
    {
        /// <summary>
        /// Slides a newly added frame in from the right. StartSwitchControlView creates it, and
        /// OnLeftSlideStoryboard_Completed stops it and nulls it.
        /// </summary>
        private Storyboard _leftSlideStoryboard = null;
        /// <summary>
        /// Stopped and cleared together with the slide storyboard when a frame switch completes.
        /// </summary>
        private Storyboard _opacityStoryboard = null;
        /// <summary>
        /// Endless back-and-forth margin animation on BtnRightNext. The mouse enter and leave
        /// handlers pause and resume it on that button.
        /// </summary>
        private Storyboard _moveRightStoryboard = null;
        /// <summary>
        /// Fade-in of the free-try image, released in its Completed handler.
        /// </summary>
        private Storyboard _freeTryStoryboard = null;
        /// <summary>
        /// Becomes true once the countdown ring finishes its first cycle. OnNextTransferView and
        /// the registration-complete handler read it to restore the background and slide
        /// transferPanel out. They reset it to false first, so the slide runs at most once per
        /// countdown.
        /// </summary>
        private bool _isDisplayAnimation = false;

        /// <summary>
        /// Remaining countdown steps. Each one-second ring cycle subtracts one: starting at 10, the
        /// tenth completion brings it to 0 and the ring stops.
        /// </summary>
        private int _limitCount = 10;
        /// <summary>
        /// One animation object is reused for every countdown cycle. OpenWaitNumber attaches its
        /// Completed handler, and the handler detaches it when the count reaches zero.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();


        /// <summary>
        /// Only builds the XAML tree; binding to the view model and the registration branch wait
        /// for UserControl_Loaded.
        /// </summary>
        public AddContentControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sizes the panel, the grid and the current frame (child 0) to the control's new size.
        /// Frames at higher indexes are not resized here.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double nWidth = e.NewSize.Width;
            double nHeight = e.NewSize.Height;

            transferPanel.Height = nHeight;
            transferPanel.Width = nWidth;

            contentGrid.Height = nHeight;
            contentGrid.Width = nWidth;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    ContentControl contentControl = contentGrid.Children[0] as ContentControl;
                    contentControl.Width = nWidth;
                    contentControl.Height = nHeight;
                }
            }
            // Hides FileTypeControl and FileListControl if a leave animation left them nearly
            // transparent.
            ChangeControlLoaction();
            // 如果是偶数，则Margin为0;否则为1;
            if (nHeight % 2 == 0)
            {
                if (nWidth % 2 == 0)
                {
                    MainGrid.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    MainGrid.Margin = new Thickness(1, 0, 0, 0);
                }
            }
            else
            {
                if (nWidth % 2 == 0)
                {
                    MainGrid.Margin = new Thickness(0, 1, 0, 0);
                }
                else
                {
                    MainGrid.Margin = new Thickness(1, 1, 0, 0);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The image source is chosen before the registration branch, so it is ready when the
            // countdown later fades the image in.
            LoadFreeTryImage();
            // Subscribes to the shared notification singleton, so unplugging the device this page
            // uses closes the page when no transfer is running.
            RadioNotification.getInstence().DisconnectDeviceEvent += new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
            AddContentViewModel viewModel = null;
            if (this.DataContext is AddContentViewModel)
            {
                viewModel = this.DataContext as AddContentViewModel;
                // Hands the view model a reference to this control.
                viewModel.AddContentControl = this;
            }
            HomeMainViewModel mainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (mainViewModel != null)
            {
                // Locks the main window's skin menu and page buttons while this page is open.
                // CloseTransferView turns the page buttons back on.
                mainViewModel.IsSkinMenuEnabled = false;
                mainViewModel.IsPageBtnEnable = false;
            }
            //判断是否注册、激活
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)//是否注册
            {
                // Registered path: start the Next pulse, and open the file chooser only if nothing
                // has been selected yet.
                StartMoveRightButton();
                if (viewModel != null)
                {
                    if (!viewModel.IsSelectFiles)
                    {
                        viewModel.ChooseNeedToTransferFiles();
                    }
                }
            }
            else
            {
                // Unregistered path: swap the background and hide MainGrid before the
                // HarassmentControl frame is pushed over it.
                Grid.Background = LanguageResManager.GetBrushValue("TransferControlBackground");
                MainGrid.Visibility = Visibility.Hidden;
                EnterHarassmentView();
            }
        }

        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            OnNextTransferView();
        }

        public void EnterHarassmentView()
        {
            BtnRightNext.Visibility = Visibility.Hidden;//Next按钮隐藏
            ProgramCaches.getInstence().TransferType = 4;
            HarassmentViewModel viewModel = new HarassmentViewModel(TimingEnum.PrepareT);
            HarassmentControl control = new HarassmentControl(false);
            // Completing registration in the pushed control leads to
            // harassmentControl_RegisterCompleteEvent, which resumes the normal flow through
            // OnNextTransferView.
            control.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
            control.DataContext = viewModel;
            // When OpenRegisterWindow returns true, Cancel stays disabled and the ten-second
            // countdown starts; OnCircleRoundAnimation_Completed re-enables Cancel when it ends.
            // Otherwise Cancel is usable at once.
            if (ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT))
            {
                btnCancel.IsEnabled = false;
                CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            }
            else
            {
                btnCancel.IsEnabled = true;
            }

            // btnCancel_Click reads IsLimitWinOcurd together with the free-try image's visibility
            // to decide whether Cancel simply closes the page.
            if (this.DataContext is AddContentViewModel)
            {
                (this.DataContext as AddContentViewModel).IsLimitWinOcurd = true;
            }

            // Added with isSwitch false, so the frame appears at once with no slide and Next stays
            // as it is.
            CreateNextContentControlToView(control, false);
        }

        /// <summary>
        /// Undoes what EnterHarassmentView set up: background, limit flag and ring. Then it moves
        /// on through OnNextTransferView, which will not slide again because _isDisplayAnimation
        /// was already cleared here.
        /// </summary>
        private void harassmentControl_RegisterCompleteEvent()
        {
            // 重置备份Page页面背景色
            Grid.Background = LanguageResManager.GetBrushValue("AddContentBackgroundColor");

            if (this.DataContext is AddContentViewModel)
            {
                (this.DataContext as AddContentViewModel).IsLimitWinOcurd = false;
            }


            CirularPanel.Visibility = Visibility.Hidden;
            if (_isDisplayAnimation)
            {
                _isDisplayAnimation = false;
                // Slides transferPanel from margin 0 to a negative left margin of the control
                // width plus the panel width. For example, 900 plus 900 gives -1800, which moves
                // it fully off the left edge. The completion handler then removes contentGrid
                // child 0, which is the pushed frame.
                ShowTransferControlAnimation(new Thickness(0), new Thickness(-(this.ActualWidth + transferPanel.ActualWidth), 0, 0, 0), TimeSpan.FromSeconds(0.5));
            }
            btnCancel.IsEnabled = true;
            // MainGrid is shown before OnNextTransferView runs, because that method's later
            // branches hide it again when they proceed.
            MainGrid.Visibility = Visibility.Visible;

            OnNextTransferView();
        }

        /// <summary>
        /// 下一步
        /// </summary>
        private void OnNextTransferView()
        {
            // 重置备份Page页面背景色
            if (_isDisplayAnimation)
            {
                // The background only needs restoring when the countdown ran, because that path
                // swapped it in UserControl_Loaded.
                Grid.Background = LanguageResManager.GetBrushValue("AddContentBackgroundColor");
            }

            // Has three outcomes. With no files chosen yet, it brings MainGrid back and reopens
            // the chooser. With items present but none checked, it shows an alert and stays.
            // Otherwise it hides MainGrid, Next and the free-try image and calls
            // InitMethod(false).
            if (this.DataContext is AddContentViewModel)
            {
                // Stays true only if every item's IsChecked is false. The first item that is true
                // or null (partly checked) flips it and ends the loop. For example, [false, null,
                // false] stops at index 1 and proceeds.
                bool isChecked = true;
                AddContentViewModel viewModel = this.DataContext as AddContentViewModel;
                if (!viewModel.IsSelectFiles)
                {
                    if (_isDisplayAnimation)
                    {
                        _isDisplayAnimation = false;
                        ShowTransferControlAnimation(new Thickness(0), new Thickness(-(this.ActualWidth + transferPanel.ActualWidth), 0, 0, 0), TimeSpan.FromSeconds(0.5));
                    }
                    // MainGrid slides from a left margin equal to the control width to 0 and fades
                    // from 0 to 1. HoldEnd keeps it in place afterwards.
                    ShowGridControlAnimation(new Thickness(this.ActualWidth, 0, 0, 0), new Thickness(0, 0, 0, 0), TimeSpan.FromSeconds(0.5));
                    freetryImg.Visibility = Visibility.Hidden;
                    viewModel.ChooseNeedToTransferFiles();
                    return;
                }
                // The registered and unregistered branches run the same empty-selection check.
                // When AddContentItems is null or empty, the check is skipped and the transfer
                // starts.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)//是否注册
                {
                    if (viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                    {
                        for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                        {
                            if (viewModel.AddContentItems[i].IsChecked == true || viewModel.AddContentItems[i].IsChecked == null)
                            {
                                isChecked = false;
                                break;
                            }
                        }

                        if (isChecked)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                            return;
                        }
                    }

                    MainGrid.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Hidden;
                    freetryImg.Visibility = Visibility.Hidden;
                    viewModel.InitMethod(false);
                }
                else
                {
                    // Same all-unchecked check as the registered branch.
                    if (viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                    {
                        for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                        {
                            if (viewModel.AddContentItems[i].IsChecked == true || viewModel.AddContentItems[i].IsChecked == null)
                            {
                                isChecked = false;
                                break;
                            }
                        }

                        // 当为全选被不选时
                        if (isChecked)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                            return;
                        }
                    }


                    MainGrid.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Hidden;
                    freetryImg.Visibility = Visibility.Hidden;
                    // InitMethod runs here only while IsSelectFiles is still true.
                    if (viewModel.IsSelectFiles)
                    {
                        viewModel.InitMethod(false);
                    }
                }
            }
        }

        /// <summary>
        /// 加载试用等待数字
        /// </summary>
        private void OpenWaitNumber()
        {
            // Each cycle drives the ring from 0 to 100 percent in one second. FillBehavior.Stop
            // lets the value fall back after each run, so the same animation can start again from
            // 0. Ten steps take about ten seconds.
            _circleRoundAnimation.From = 0.0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            _circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            _circleRoundAnimation.Completed += new EventHandler(OnCircleRoundAnimation_Completed);
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// 等待显示动画事件结束后相关操作
        /// </summary>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            // Set on the first completion, so any later OnNextTransferView knows the countdown was
            // shown.
            _isDisplayAnimation = true;

            // 设置显示数字
            _limitCount--;
            // The number counts down 9, 8, … 0, one per completed second.
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                // At zero: re-enable Cancel and stop listening. A new delegate instance still
                // removes the handler, because delegate equality compares target and method.
                btnCancel.IsEnabled = true;
                // 结束事件管理
                _circleRoundAnimation.Completed -= new EventHandler(OnCircleRoundAnimation_Completed);
                // The free-try image and the Next button appear only when both FreeItems and
                // FreeDays are positive. Otherwise the ring and Next are both hidden.
                if (ProgramValidTools.getInstance().FreeItems > 0 && ProgramValidTools.getInstance().FreeDays > 0)
                {
                    displayFreeTryAnimation();
                    CirularPanel.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Visible;
                    StartMoveRightButton();
                }
                else
                {
                    CirularPanel.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Hidden;
                }
            }
        }


        /// <summary>
        /// 获取下一帧控件
        /// </summary>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            // 取得当前帧控件
            ContentControl control = null;
            // Only child 0 counts as the current frame. If it is not a ContentControl, nothing is
            // added. With an empty grid, control stays null and no old frame is faded out.
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    control = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            ContentControl contentControl = new ContentControl();
            contentControl.HorizontalAlignment = HorizontalAlignment.Center;
            contentControl.VerticalAlignment = VerticalAlignment.Top;

            // Uses transferPanel's rendered size, which is zero before the first layout pass.
            contentControl.Width = transferPanel.ActualWidth;
            contentControl.Height = transferPanel.ActualHeight;
            contentControl.Content = userControl;

            if (isSwitch) // 帧控件切换时
            {
                // When switching, the frame starts with a left margin equal to its own width, so
                // it sits off to the right. StartSwitchControlView eases that margin to 0.
                contentControl.Margin = new Thickness(contentControl.Width, 0, 0, 0);
            }

            // The new frame goes on top as the last child; the old one stays at index 0 until the
            // slide finishes.
            contentGrid.Children.Add(contentControl);
            if (isSwitch) // 帧控件切换时
            {
                // Next is disabled while frames are switching.
                BtnRightNext.IsEnabled = false;
                // 主界面切换,实现动画
                StartSwitchControlView(contentControl, control);
            }
        }

        #region 注册关闭通知事件

        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            // The event is ignored for an empty serial, with no running Application, during an
            // active transfer, or for any device other than the one held in viewModel._ipod.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            // Invoke runs synchronously on the UI dispatcher and blocks the caller until the check
            // and any close are done.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (!ProgramCaches.getInstence().IsTransfering)
                {
                    if (this.DataContext is AddContentViewModel)
                    {
                        AddContentViewModel viewModel = this.DataContext as AddContentViewModel;
                        LogMessager.WriteInfo("AddContentViewModel radioNotification_DisconnectDeviceEvent method.");

                        if (viewModel._ipod != null && viewModel._ipod.DeviceInfo != null)
                        {
                            if (viewModel._ipod.DeviceInfo.SerialNumber == serialNumber)
                            {
                                CloseTransferView();
                            }
                        }
                    }
                }
            }));
        }

        #endregion

        #region 处理取消备份按钮

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Records the click before any branching, so every Cancel press is reported.
            Utilities.BrowserTool.BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");
            if (this.DataContext is AddContentViewModel)
            {
                AddContentViewModel viewModel = this.DataContext as AddContentViewModel;
                // Closes at once when all data has been added, or when the limit frame is up and
                // the free-try image is showing.
                if (viewModel.isAddAllDataComplete)
                {
                    CloseTransferView();
                }
                else if (viewModel.IsLimitWinOcurd && freetryImg.Visibility == Visibility.Visible)
                {
                    CloseTransferView();
                }
                else
                {
                    // With no transfer running, Cancel closes the page directly.
                    if (!viewModel._isTransfering)
                    {
                        CloseTransferView();
                        return;
                    }
                    if (viewModel != null)
                    {
                        // Pauses first so the transfer holds still while the Yes/No prompt is
                        // open. A true result calls SkipCommand; a false result resumes with
                        // StartCommand.
                        viewModel.PauseCommand();
                        bool bResult = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert);
                        if (bResult)
                        {
                            viewModel.SkipCommand();
                        }
                        else
                        {
                            viewModel.StartCommand();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 关闭导出页面
        /// </summary>
        private void CloseTransferView()
        {
            // 清除内存中
            if (this.DataContext is AddContentViewModel)
            {
                (this.DataContext as AddContentViewModel).CleanCaches();
            }

            // The view model's caches are cleared before the main window removes this view. Then
            // the left-side page buttons are enabled again.
            ProgramCaches cache = ProgramCaches.getInstence();
            MainWindow window = cache.MainWindowObject;
            if (window != null)
            {
                window.CloseTransferControlView(false, false);
            }

            // 左侧导航使能
            HomeMainViewModel mainWindowVM = cache.MainWindowVM;
            if (mainWindowVM != null)
            {
                mainWindowVM.IsPageBtnEnable = true;
            }

        }
        #endregion

        #region 帧控件创建
        /// <summary>
        /// 获取导出控件
        /// </summary>
        public void CreateExportControl(UserControl userControl)
        {
            // Unlike CreateNextContentControlToView, this uses transferPanel's Width and Height
            // properties, not its rendered size. It appends without checking existing children or
            // animating.
            ContentControl contentControl = new ContentControl();
            contentControl.HorizontalAlignment = HorizontalAlignment.Center;
            contentControl.VerticalAlignment = VerticalAlignment.Top;

            contentControl.Width = transferPanel.Width;
            contentControl.Height = transferPanel.Height;
            contentControl.Content = userControl;
            contentGrid.Children.Add(contentControl);
        }
        #endregion

        #region 切换动画
        /// <summary>
        /// 向左滑动切换帧控件
        /// </summary>
        private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            // The outgoing frame vanishes at once instead of fading, so only the incoming frame is
            // seen moving.
            if (opacityControl != null)
            {
                opacityControl.Opacity = 0;
            }

            _leftSlideStoryboard = new Storyboard();

            // 左滑帧控件
            ThicknessAnimationUsingKeyFrames thicknessAnimationUsingKeyFrames = new ThicknessAnimationUsingKeyFrames();

            // A single key frame eases the margin to 0 over one second with cubic ease-out (Power
            // 3). From a starting left margin of 825, the frame decelerates as it reaches 0.
            EasingThicknessKeyFrame frame1 = new EasingThicknessKeyFrame();
            frame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            frame1.Value = new Thickness(0);
            frame1.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };

            // 使用滑动帧控件

            thicknessAnimationUsingKeyFrames.KeyFrames.Add(frame1);

            Storyboard.SetTarget(thicknessAnimationUsingKeyFrames, slideControl);
            Storyboard.SetTargetProperty(thicknessAnimationUsingKeyFrames, new PropertyPath(ContentControl.MarginProperty));


            _leftSlideStoryboard.Children.Add(thicknessAnimationUsingKeyFrames);
            _leftSlideStoryboard.Completed += new EventHandler(OnLeftSlideStoryboard_Completed);
            // SnapshotAndReplace takes over any margin animation already running on the frame.
            // isControllable true keeps the storyboard controllable after it starts.
            slideControl.BeginStoryboard(_leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }


        /// <summary>
        /// Clears both switch storyboards, then removes child 0, the older frame. The new frame
        /// becomes child 0, the one later switches and resizes work on.
        /// </summary>
        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            // 停止帧控件备份左滑动画
            if (_leftSlideStoryboard != null)
            {
                _leftSlideStoryboard.Completed -= new EventHandler(OnLeftSlideStoryboard_Completed);
                _leftSlideStoryboard.Stop();
                _leftSlideStoryboard = null;
            }
            // 停止透明度动画
            if (_opacityStoryboard != null)
            {
                _opacityStoryboard.Stop();
                _opacityStoryboard = null;
            }

            // 先滑动，在删除上一帧
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children != null && contentGrid.Children.Count > 0)
                {
                    contentGrid.Children.RemoveAt(0);
                }
            }
        }

        public void StartMoveRightButton()
        {
            // Shown again here because the unregistered path hides Next in EnterHarassmentView.
            BtnRightNext.Visibility = Visibility.Visible;
            _moveRightStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames thicknessAnimationUsingKeyFrames = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame frame1 = new EasingThicknessKeyFrame();
            frame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            // Each one-second run eases the button toward a right margin of 20. AutoReverse brings
            // it back, so a full bounce takes two seconds and repeats forever.
            frame1.Value = new Thickness(0, 0, 20, 0);
            frame1.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };

            // 使用滑动帧控件
            thicknessAnimationUsingKeyFrames.KeyFrames.Add(frame1);

            Storyboard.SetTarget(thicknessAnimationUsingKeyFrames, BtnRightNext);
            Storyboard.SetTargetProperty(thicknessAnimationUsingKeyFrames, new PropertyPath(ContentControl.MarginProperty));

            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;

            _moveRightStoryboard.Children.Add(thicknessAnimationUsingKeyFrames);
            // isControllable true is needed for the Pause and Resume calls in the hover handlers.
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                // Pause and Resume name BtnRightNext because the storyboard was begun on that
                // element.
                _moveRightStoryboard.Pause(BtnRightNext);
            }
        }

        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Resume(BtnRightNext);
            }
        }
        #endregion

        /// <summary>
        /// 显示freeTry
        /// </summary>
        private void displayFreeTryAnimation()
        {
            _freeTryStoryboard = new Storyboard();
            // Fades freetryImg from its current opacity to 1 in 0.4 seconds.
            DoubleAnimation doubleAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));

            Storyboard.SetTarget(doubleAnimation, freetryImg);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Image.OpacityProperty));

            _freeTryStoryboard.Children.Add(doubleAnimation);
            _freeTryStoryboard.Completed += new EventHandler(OnFreeTryStoryboard_Completed);
            // Stop would drop the image back to its base opacity, so the Completed handler sets
            // Opacity to 1 locally after removing the storyboard.
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            // 停止freetry显示动画管理
            if (_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= new EventHandler(OnFreeTryStoryboard_Completed);
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1;
            }
        }

        private void LoadFreeTryImage()
        {
            // Dispatcher.Invoke is synchronous, so when called from Loaded the source is already
            // set when it returns.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Substring checks run in a fixed order and the first match wins; a culture such
                // as zh-CN gets the ZH image and an unlisted one gets EN. Each resource value must
                // be an absolute URI, or the Uri constructor throws.
                String lang = LanguageResManager.Culture;
                if (lang.Contains("ja"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (lang.Contains("fr"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (lang.Contains("de"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (lang.Contains("es"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else if (lang.Contains("ar"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (lang.Contains("zh"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }

        #region 下一步事件处理
        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            string buttonTag;
            if (sender is ImageBtnControl)
            {
                // The button Tag is matched against each item's FilesType name.
                buttonTag = (sender as ImageBtnControl).Tag.ToString();
                if (this.DataContext is AddContentViewModel)
                {
                    AddContentViewModel viewModel = this.DataContext as AddContentViewModel;
                    if (viewModel != null && viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                    {
                        viewModel._isDetailsPage = true;
                        // The loop does not stop at a match, so with duplicate types the last one
                        // becomes the selection. With no match, the previous AddContentItem and
                        // FileList stay, though _isDetailsPage is still set.
                        for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                        {
                            if (viewModel.AddContentItems[i].FilesType.ToString() == buttonTag)
                            {
                                viewModel.AddContentItem = viewModel.AddContentItems[i];
                                viewModel.FileList = viewModel.AddContentItems[i].ItemsFileList;
                            }
                        }
                    }
                }
            }

            // The list's scroll bar stays hidden while the details panel slides.
            // _FileListControlStoryLeave_Completed sets it back to Auto.
            ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(allContentList);
            if (scrollViewer != null)
            {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            // FileListControl moves from a left margin of 825 to 0 in 0.5 seconds while fading in
            // over 0.4 seconds.
            ShowFileListControlAnimation(new Thickness(825, 0, 0, 0), new Thickness(0, 0, 0, 0), TimeSpan.FromSeconds(0.5), true);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Reverse move: the margin goes back to 825 in 0.4 seconds while opacity falls from 1
            // to 0 over a full second.
            ShowFileListControlAnimation(new Thickness(0, 0, 0, 0), new Thickness(825, 0, 0, 0), TimeSpan.FromSeconds(0.4));
        }
        #endregion

        #region 视图控件跳转动画
        /// <summary>
        /// 窗口尺寸改变设置控件转移
        /// </summary>
        private void ChangeControlLoaction()
        {
            // A panel left under 0.2 opacity by its HoldEnd fade is set Hidden, as after Back, so
            // it stays invisible after the resize.
            if (FileTypeControl.Opacity < 0.2)
            {
                FileTypeControl.Visibility = Visibility.Hidden;
            }
            if (FileListControl.Opacity < 0.2)
            {
                FileListControl.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 转移控件动画
        /// </summary>
        private void ShowTransferControlAnimation(Thickness from, Thickness to, TimeSpan time)
        {
            //在动画期间禁用右侧下一步按钮
            BtnRightNext.IsEnabled = false;

            // Finds transferPanel by its own name and animates it only if it is a Border. The
            // margin moves over the given time, and the opacity goes from 1 to 0 over a fixed
            // second.
            object namedElement = this.FindName(transferPanel.Name);
            if (namedElement is Border)
            {
                Border border = namedElement as Border;
                border.Visibility = Visibility.Visible;
                Storyboard sb = new Storyboard();

                ThicknessAnimation ta = new ThicknessAnimation();
                ta.From = from;
                ta.To = to;
                ta.Duration = time;
                Storyboard.SetTarget(ta, border);
                Storyboard.SetTargetProperty(ta, new PropertyPath(Border.MarginProperty));

                DoubleAnimation da = new DoubleAnimation();
                da.From = 1;
                da.To = 0;
                da.Duration = TimeSpan.FromSeconds(1);
                Storyboard.SetTarget(da, border);
                Storyboard.SetTargetProperty(da, new PropertyPath(Border.OpacityProperty));

                sb.Children.Add(da);
                sb.Children.Add(ta);

                // With FillBehavior.Stop the panel's margin and opacity revert when done. The
                // Completed handler has removed the frame by then.
                sb.FillBehavior = FillBehavior.Stop;
                sb.Completed += new EventHandler(_TransferControlStoryLeave_Completed);

                // The storyboard is started on FileListControl, but each child animation names its
                // target explicitly, so it is transferPanel that moves.
                FileListControl.BeginStoryboard(sb, HandoffBehavior.SnapshotAndReplace, true);
            }
        }


        /// <summary>
        /// Ends the transfer-panel leave: re-enables Next, which ShowTransferControlAnimation
        /// disabled, clears the grid background and removes child 0.
        /// </summary>
        private void _TransferControlStoryLeave_Completed(object sender, EventArgs e)
        {
            // 动画结束时，启用右边按钮操作
            BtnRightNext.IsEnabled = true;
            this.contentGrid.Background = null;
            // 先滑动，在删除上一帧
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                contentGrid.Children.RemoveAt(0);
            }
        }



        /// <summary>
        /// 转移控件动画
        /// </summary>
        private void ShowGridControlAnimation(Thickness from, Thickness to, TimeSpan time)
        {
            // Border.MarginProperty and Border.OpacityProperty are the inherited FrameworkElement
            // and UIElement properties, so they apply to this Grid as well.
            object namedElement = this.FindName("MainGrid");
            if (namedElement is Grid)
            {
                Grid grid = namedElement as Grid;
                grid.Visibility = Visibility.Visible;
                Storyboard sb = new Storyboard();

                ThicknessAnimation ta = new ThicknessAnimation();
                ta.From = from;
                ta.To = to;
                ta.Duration = time;
                Storyboard.SetTarget(ta, grid);
                Storyboard.SetTargetProperty(ta, new PropertyPath(Border.MarginProperty));

                DoubleAnimation da = new DoubleAnimation();
                da.From = 0;
                da.To = 1;
                da.Duration = TimeSpan.FromSeconds(0.4);
                Storyboard.SetTarget(da, grid);
                Storyboard.SetTargetProperty(da, new PropertyPath(Border.OpacityProperty));

                sb.Children.Add(da);
                sb.Children.Add(ta);

                // HoldEnd keeps MainGrid at its final margin and full opacity. No Completed
                // handler is attached.
                sb.FillBehavior = FillBehavior.HoldEnd;
                FileListControl.BeginStoryboard(sb, HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        /// <summary>
        /// 二级视图动画
        /// </summary>
        private void ShowFileListControlAnimation(Thickness from, Thickness to, TimeSpan time, bool _isEnter = false)
        {
            // _isEnter chooses a 0.4-second fade-in or a one-second fade-out. The margin always
            // moves over the given time.
            object namedElement = this.FindName("FileListControl");
            if (namedElement is Border)
            {
                Border grid = namedElement as Border;
                grid.Visibility = Visibility.Visible;
                Storyboard sb = new Storyboard();

                ThicknessAnimation ta = new ThicknessAnimation();
                ta.From = from;
                ta.To = to;
                ta.Duration = time;
                Storyboard.SetTarget(ta, grid);
                Storyboard.SetTargetProperty(ta, new PropertyPath(Border.MarginProperty));

                DoubleAnimation da = new DoubleAnimation();
                if (_isEnter)
                {
                    da.From = 0;
                    da.To = 1;
                    da.Duration = TimeSpan.FromSeconds(0.4);
                }
                else
                {
                    da.From = 1;
                    da.To = 0;
                    da.Duration = TimeSpan.FromSeconds(1);
                }
                Storyboard.SetTarget(da, grid);
                Storyboard.SetTargetProperty(da, new PropertyPath(Border.OpacityProperty));

                sb.Children.Add(da);
                sb.Children.Add(ta);

                // HoldEnd leaves the panel at its final state; after Back that is opacity 0, which
                // ChangeControlLoaction later turns into Hidden.
                sb.FillBehavior = FillBehavior.HoldEnd;
                sb.Completed += new EventHandler(_FileListControlStoryLeave_Completed);
                FileListControl.BeginStoryboard(sb, HandoffBehavior.SnapshotAndReplace, true);
            }
        }
        /// <summary>
        /// Runs after both entering and leaving, restoring the list's automatic scroll bar that
        /// ImageBtnControl_Click hid.
        /// </summary>
        private void _FileListControlStoryLeave_Completed(object sender, EventArgs e)
        {
            ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(allContentList);
            if (scrollViewer != null)
            {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }
        #endregion
    }
}
