/*
 * Hosts the pages of a multi-step transfer flow in P_TransferContent: device or file selection, a
 * registration page built by EnterHarassmentView, and later pages handed in through
 * CreateNextContentControlToView. Page changes can slide over a snapshot of the old page. The
 * current step is written to the TransferAllManagerViewModel before each page is shown. On the
 * registration page an optional countdown of ten one-second circle animations keeps cancel
 * disabled, then may reveal the next button with a free-try fade. Cancelling, or unplugging the
 * current device, tears the flow down and resets flags in the shared ProgramCaches singleton.
 */
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate
{
    /// <summary>
    /// Interaction logic for TransferAllManagerControl.xaml
    /// </summary>
    public partial class TransferAllManagerControl : UserControl
    {
        /// <summary>
        /// Each storyboard field is kept so later calls can stop, pause or remove it; null means
        /// that animation is not running.
        /// </summary>
        private Storyboard _freeTryStoryboard = null;
        private Storyboard _leftSlideStoryboard = null;
        private Storyboard _opacityStoryboard = null;
        /// <summary>
        /// Looping arrow animations for BtnLeftBack and BtnRightNext, created by
        /// StartMoveLeftButton and StartMoveRightButton and cleared by the matching Close methods.
        /// </summary>
        private Storyboard _moveStoryboard = null;
        private Storyboard _moveRightStoryboard = null;
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// One reusable 0-to-100 animation; each time it completes counts as one tick of the
        /// registration countdown.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// Ticks left in the countdown. It starts at 10 and each run lasts one second, so the wait
        /// is about ten seconds; the value is shown in TxtCountNumber after each tick.
        /// </summary>
        private int _limitCount = 10;
        /// <summary>
        /// Stays None unless the control is built with AllExportTypeEnum.Clone; it is passed to the
        /// registration page and decides what happens when the countdown ends.
        /// </summary>
        private CommandType operationType = CommandType.None;

        public TransferAllManagerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only Clone changes operationType; every other operation keeps None.
        /// </summary>
        public TransferAllManagerControl(AllExportTypeEnum operation)
        {
            this.InitializeComponent();

            if (operation == AllExportTypeEnum.Clone)
            {
                this.operationType = CommandType.Clone;
            }
        }

        #region control
        /// <summary>
        /// Sizes the content host to the control's new size, so swapped pages and the snapshot
        /// rectangle used during a slide cover the whole area.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            this.P_TransferContent.Width = e.NewSize.Width;
            this.P_TransferContent.Height = e.NewSize.Height;
        }

        /// <summary>
        /// Registers this control in ProgramCaches, subscribes to device disconnects and gives the
        /// view model a back-reference. It then disables the main window's page and skin menus and
        /// shows the first page. The DataContext must already be a TransferAllManagerViewModel
        /// here, because transferVM is read below.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().ARTransferView2 = this;

            //加载FreeTry 图标
            LoadFreeTryImage();

            // The handler closes the flow only for the device currently selected in the main
            // window; see radioNotification_DisconnectDeviceEvent.
            RadioNotification.getInstence().DisconnectDeviceEvent
                += radioNotification_DisconnectDeviceEvent;

            TransferAllManagerViewModel transferVM = null;

            if (this.DataContext is TransferAllManagerViewModel)
            {
                transferVM = this.DataContext as TransferAllManagerViewModel;
                transferVM.ToDeviceControl = this;
            }

            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;

            if (mainVM != null)
            {
                //禁用项目转移入口菜单
                mainVM.IsPageBtnEnable = false;

                //禁用皮肤菜单
                mainVM.IsSkinMenuEnabled = false;
            }

            // ContentToDevice and Clone start at device selection; every other transfer type
            // starts at file selection. isSwitch is false, so the first page is placed directly
            // with no slide.
            if (transferVM.transferType == AllExportTypeEnum.ContentToDevice
                || transferVM.transferType == AllExportTypeEnum.Clone)
            {
                this.ToSelectDeviceView(transferVM, false);
            }
            else
            {
                this.ToSelectMenuView(transferVM, false);
            }
        }

        /// <summary>
        /// Does nothing when the DataContext is not the transfer view model; otherwise it hides the
        /// top panel, records the harassment step and builds that page.
        /// </summary>
        public void ShowHarassmentView()
        {
            TransferAllManagerViewModel transferVM = this.DataContext as TransferAllManagerViewModel;

            if (transferVM != null)
            {
                this.topPanel.Visibility = Visibility.Collapsed;
                transferVM._currentStep = TransferStepEnum.harassment;
                this.EnterHarassmentView();
            }
        }

        /// <summary>
        /// The step is stored before the page is requested, and the request key is the enum name
        /// "selectDevice". A null control leaves the current page in place.
        /// </summary>
        public void ToSelectDeviceView(TransferAllManagerViewModel transferVM, bool isSwitch)
        {
            transferVM._currentStep = TransferStepEnum.selectDevice;
            UserControl userControl = transferVM.GetSelectDeviceControl(
                TransferStepEnum.selectDevice.ToString());
            if (userControl != null)
            {
                this.CreateNextContentControlToView(userControl, isSwitch);
            }
        }

        /// <summary>
        /// Same pattern as ToSelectDeviceView, using the "selectFiles" step and key.
        /// </summary>
        public void ToSelectMenuView(TransferAllManagerViewModel transferVM, bool isSwitch)
        {
            transferVM._currentStep = TransferStepEnum.selectFiles;
            UserControl userControl = transferVM.GetSelectMenuControl(
                TransferStepEnum.selectFiles.ToString());
            if (userControl != null)
            {
                this.CreateNextContentControlToView(userControl, isSwitch);
            }
        }

        /// <summary>
        /// Hides the next button and builds the registration page with the PrepareT timing and the
        /// current operation type, then slides it in. The next button comes back either from a
        /// successful registration or at the end of the countdown.
        /// </summary>
        public void EnterHarassmentView()
        {
            this.BtnRightNext.Visibility = Visibility.Collapsed;
            HarassmentViewModel vm = new HarassmentViewModel(TimingEnum.PrepareT,
                operationType);
            HarassmentControl harassment = new HarassmentControl(operationType == CommandType.Clone);
            harassment.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
            harassment.DataContext = vm;

            ProgramValidTools tool = ProgramValidTools.getInstance();
            // With the new page style and an unregistered copy, the back button is hidden so the
            // user cannot leave this page backwards.
            if (ProgramCaches.isUseNewHarassment && ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
            {
                //已经显示了骚扰界面
                this.BtnLeftBack.Visibility = Visibility.Collapsed;
            }

            // The countdown runs only when OpenRegisterWindow(PrepareT) returns true and the old
            // page style is in use. Cancel stays disabled until the last tick; in every other case
            // cancel is enabled at once.
            if (tool.OpenRegisterWindow(TimingEnum.PrepareT) && !ProgramCaches.isUseNewHarassment)
            {
                this.btnCancel.IsEnabled = false;
                this.CirularPanel.Visibility = Visibility.Visible;
                //启动等待时间
                this.OpenWaitNumber();
            }
            else
            {
                this.btnCancel.IsEnabled = true;
            }

            this.CreateNextContentControlToView(harassment, true);
        }

        /// <summary>
        /// Raised by the registration page. Transfer restarts whether or not registration
        /// succeeded; only a successful registration ends the countdown early.
        /// </summary>
        private void harassmentControl_RegisterCompleteEvent()
        {
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                if (_circleRoundAnimation != null)
                {
                    // Detaching the handler means the run already in progress finishes without a
                    // tick, so the countdown stops and _limitCount keeps its value.
                    _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;
                }

                this.CirularPanel.Visibility = Visibility.Collapsed;
                this.BtnRightNext.Visibility = Visibility.Visible;
                this.btnCancel.IsEnabled = true;
            }

            //重启启动转移
            if (this.DataContext is TransferAllManagerViewModel)
            {
                (this.DataContext as TransferAllManagerViewModel)
                    .StartTransferDeviceData();
            }
        }


        /// <summary>
        /// FillBehavior.Stop returns Percentage to its base value after each run, so the next
        /// BeginAnimation starts again from 0. Each run of 0 to 100 over one second is one tick.
        /// </summary>
        private void OpenWaitNumber()
        {

            //从0到100的动画
            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            _circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            _circleRoundAnimation.Completed += OnCircleRoundAnimation_Completed;
            //执行动画
            this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// Decrements and then displays the count. Starting at 10, the first completion shows 9 and
        /// restarts the run; the tenth completion shows 0 and ends the countdown.
        /// </summary>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            _limitCount--;
            this.TxtCountNumber.Text = _limitCount.ToString();

            if (_limitCount > 0)
            {
                //从新执行动画
                this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                // At zero, cancel is enabled and the handler is detached so no further ticks
                // occur.
                this.btnCancel.IsEnabled = true;
                _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;

                //clone 直接跳过等待过程
                if (operationType == CommandType.Clone)
                {
                    this.CirularPanel.Visibility = Visibility.Collapsed;
                    this.BtnRightNext.Visibility = Visibility.Collapsed;
                    return;
                }

                ProgramValidTools tool = ProgramValidTools.getInstance();
                // Both free items and free days must be positive for the free-try fade to play and
                // the next button to appear; otherwise the panel and the next button are both
                // hidden.
                if (tool.FreeItems > 0 && tool.FreeDays > 0)
                {
                    this.displayFreeTryAnimation();

                    this.CirularPanel.Visibility = Visibility.Collapsed;
                    this.BtnRightNext.Visibility = Visibility.Visible;
                }
                else
                {
                    this.CirularPanel.Visibility = Visibility.Collapsed;
                    this.BtnRightNext.Visibility = Visibility.Collapsed;
                }
            }

        }


        /// <summary>
        /// 传输图片时，出去手机断开连接
        /// </summary>
        /// <param name="serialNumber"></param>
        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            // The event may arrive off the UI thread. An empty serial, or no running Application,
            // ends the handler before any dispatch.
            if (string.IsNullOrEmpty(serialNumber) || Application.Current == null)
            {
                return;
            }

            if (Application.Current == null)
            {
                return;
            }

            //转到UI线程处理
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Invoke blocks the caller until this lambda has run on the UI thread. A
                // disconnect of any device other than the one currently selected in the main
                // window is ignored.
                if (this.DataContext is TransferAllManagerViewModel)
                {
                    ProgramCaches ptc = ProgramCaches.getInstence();
                    LogMessager.WriteInfo("TransferAllManagerControl Common disconnect device.");
                    //当前连接的设备已经断开
                    if (ptc.MainWindowVM != null
                        && ptc.MainWindowVM.MenuTabControlVM != null
                        && ptc.MainWindowVM.MenuTabControlVM
                        .GetCurrAndroidDeviceSerialNumber() == serialNumber)
                    {
                        this.CloseTransferWindows();
                    }
                }

            });

        }
        #endregion

        #region create page

        /// <summary>
        /// create next user control to view.
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            this.btnCancel1.Visibility = Visibility.Visible;

            if (!isSwitch)
            {
                this.P_TransferContent.Content = userControl;

                return;
            }

            if (isSwitch)
            {
                // Back, next and btnCancel1 are disabled before the slide. Result pages re-enable
                // btnCancel1 but hide it; registration pages only re-enable it.
                this.BtnLeftBack.IsEnabled = false;
                this.BtnRightNext.IsEnabled = false;
                this.btnCancel1.IsEnabled = false;
                //结果页
                if (userControl.DataContext is ExportCompletedViewModel)
                {
                    this.btnCancel1.IsEnabled = true;
                    this.btnCancel1.Visibility = Visibility.Collapsed;
                }

                //骚扰界面
                if (userControl.DataContext is HarassmentViewModel)
                {
                    this.btnCancel1.IsEnabled = true;
                }

                // The VisualBrush must wrap the old page before Content is replaced, because it
                // then serves as P_Animation1's background. That lets the old page's image stay on
                // screen while the shared sideslip animation moves between P_TransferContent and
                // P_Animation1.
                DrawingVisual visual = new DrawingVisual();
                VisualBrush visualBrush = new VisualBrush(this.P_TransferContent.Content as FrameworkElement);
                using (DrawingContext dc = visual.RenderOpen())
                {
                    dc.DrawRectangle(visualBrush, null, new Rect(0, 0, this.P_TransferContent.ActualWidth, this.P_TransferContent.ActualHeight));
                    dc.Close();
                }

                //显示当前提示
                this.P_TransferContent.Content = userControl;

                this.P_Animation1.Background = visualBrush;
                SwitchAnimationManager.GetInstance().AnimationSideslippingToLeft(this.P_TransferContent, this.P_Animation1, null);
            }

        }

        /// <summary>
        /// create back user control to view.
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateBackContentControlToView(UserControl userControl)
        {

        }

        #endregion

        #region storyboard动画

        /// <summary>
        /// 左箭头位移动画
        /// </summary>
        public void StartMoveLeftButton()
        {
            _moveStoryboard = new Storyboard();

            //创建一个厚度动画对象
            ThicknessAnimationUsingKeyFrames marginAnimation = new ThicknessAnimationUsingKeyFrames();
            //设置关键帧时间和属性值
            EasingThicknessKeyFrame easingThicknessKeyFrame = new EasingThicknessKeyFrame();
            easingThicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easingThicknessKeyFrame.Value = new Thickness(20, 0, 0, 0);
            PowerEase pEase = new PowerEase { EasingMode = EasingMode.EaseOut };
            pEase.Power = 3;
            easingThicknessKeyFrame.EasingFunction = pEase;
            marginAnimation.KeyFrames.Add(easingThicknessKeyFrame);
            //设置动画目标
            Storyboard.SetTarget(marginAnimation, this.BtnLeftBack);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));

            _moveStoryboard.RepeatBehavior = RepeatBehavior.Forever; //设置为无限次重复
            _moveStoryboard.AutoReverse = true; //设置自动反转
            _moveStoryboard.Children.Add(marginAnimation);
            // SnapshotAndReplace replaces any animation already running on Margin. isControllable
            // true is what allows Stop, Remove, Pause and Resume to act on this storyboard later.
            this.BtnLeftBack.BeginStoryboard(_moveStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// 右箭头位移动画
        /// </summary>
        public void StartMoveRightButton()
        {
            _moveRightStoryboard = new Storyboard();

            //创建一个厚度动画对象
            ThicknessAnimationUsingKeyFrames marginAnimation = new ThicknessAnimationUsingKeyFrames();
            //设置关键帧时间和属性值
            EasingThicknessKeyFrame easingThicknessKeyFrame = new EasingThicknessKeyFrame();
            easingThicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easingThicknessKeyFrame.Value = new Thickness(0, 0, 20, 0);
            PowerEase pEase = new PowerEase { EasingMode = EasingMode.EaseOut };
            pEase.Power = 3;
            easingThicknessKeyFrame.EasingFunction = pEase;
            marginAnimation.KeyFrames.Add(easingThicknessKeyFrame);
            //设置动画目标
            Storyboard.SetTarget(marginAnimation, this.BtnRightNext);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));

            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever; //设置为无限次重复
            _moveRightStoryboard.AutoReverse = true; //设置自动反转
            _moveRightStoryboard.Children.Add(marginAnimation);
            this.BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Stop and Remove release the animation clocks so Margin falls back to its local value.
        /// Nulling the field makes later pause or resume calls do nothing.
        /// </summary>
        public void CloseMoveLeftButton()
        {
            if (_moveStoryboard != null)
            {
                _moveStoryboard.Stop();
                _moveStoryboard.Remove(this.BtnLeftBack);
                _moveStoryboard = null;
            }
        }

        /// <summary>
        /// Same teardown as CloseMoveLeftButton, for the right arrow.
        /// </summary>
        public void CloseMoveRightButton()
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard.Remove(this.BtnRightNext);
                _moveRightStoryboard = null;
            }
        }

        /// <summary>
        /// 移入暂停
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Pause(this.BtnRightNext);
            }
        }

        /// <summary>
        /// 开启运行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Resume(this.BtnRightNext);
            }
        }

        #endregion

        /// <summary>
        /// A Tag of "Close" only adds a behaviour report before the normal cancel logic. When the
        /// transfer is complete or not running, the share check runs, the global complete flag is
        /// set and the flow closes at once.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Button gBtn = sender as Button;
            if (gBtn != null && gBtn.Tag != null && gBtn.Tag.ToString() == "Close")
            {
                BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");
            }
            if (ProgramCaches.isStartControlLoaded)
            {
                ProgramCaches.isStartControlLoaded = false;
            }
            if (this.DataContext is TransferAllManagerViewModel)
            {
                TransferAllManagerViewModel transfervm = this.DataContext as TransferAllManagerViewModel;
                if (transfervm.isTransferComplete || !transfervm.isTransfering)
                {
                    ShareHelper.GetInstence().CheckIsShare();

                    ProgramCaches.isTransferComplete = true;

                    this.CloseTransferWindows();
                    return;
                }

                if (transfervm != null)
                {
                    //stop clone or merge operation.
                    string warningMsg = LanguageResManager.GetResourceValue("Main_Window_Stop_Tips");
                    // The transfer is paused before the confirm dialog opens. Yes calls
                    // SkipCommand to stop the operation; No calls StartCommand to resume it.
                    transfervm.PauseCommand();

                    if (ToolsHelperView.OpenConfirmWindow(warningMsg, ButtonType.YesNO,
                        false, "", ImageType.Alert))
                    {
                        LogMessager.WriteInfo("stop clone or merge operation.");
                        transfervm.SkipCommand();
                    }
                    else
                    {
                        transfervm.StartCommand();
                    }
                }


            }
        }

        /// <summary>
        /// Clears the view model's caches and asks the main window to close the transfer view. It
        /// then resets the shared transfer and clone flags and re-enables the main window's page
        /// button.
        /// </summary>
        private void CloseTransferWindows()
        {
            LogMessager.WriteInfo("MoveToIOSTransferControl CloseTransferWindows method.");
            if (this.DataContext is TransferAllManagerViewModel)
            {
                (this.DataContext as TransferAllManagerViewModel).CleanCaches();
            }

            ProgramCaches pc = ProgramCaches.getInstence();

            //通知UI
            MainWindow mainWindow = pc.MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, false);
            }

            //更新转移状态
            pc.IsTransfering = false;
            pc.IsCloneAndroidDevice = false;

            //恢复账号菜单功能
            HomeMainViewModel homeMainVM = pc.MainWindowVM;
            if (homeMainVM != null)
            {
                homeMainVM.IsPageBtnEnable = true;
            }
        }

        /// <summary>
        /// 显示试用机会动画效果
        /// </summary>
        private void displayFreeTryAnimation()
        {
            this._freeTryStoryboard = new Storyboard();
            DoubleAnimation _opacityAnimation = new DoubleAnimation(
                1, new System.Windows.Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(_opacityAnimation, this.freetryImg);
            Storyboard.SetTargetProperty(_opacityAnimation, new PropertyPath(UserControl.OpacityProperty));
            this._freeTryStoryboard.Children.Add(_opacityAnimation);

            //完成回调
            this._freeTryStoryboard.Completed += this.OnFreeTryStoryboard_Completed;
            this._freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            this.freetryImg.BeginStoryboard(this._freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Detaches itself, stops and removes the clocks, then sets a local Opacity of 1 so the
        /// image stays fully visible once the animation lets go of the property.
        /// </summary>
        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            if (this._freeTryStoryboard != null)
            {
                this._freeTryStoryboard.Completed -= this.OnFreeTryStoryboard_Completed;
                this._freeTryStoryboard.Stop(this.freetryImg);
                this._freeTryStoryboard.Remove(this.freetryImg);
                this._freeTryStoryboard = null;
                this.freetryImg.Opacity = 1;
            }
        }

        /// <summary>
        /// Picks the free-try image resource by testing the culture name for substrings in the
        /// order ja, fr, de, ar, zh, es. The first match wins and anything else gets the English
        /// image. Each resource value must be an absolute URI string, or new Uri(string) throws.
        /// </summary>
        private void LoadFreeTryImage()
        {
            if (Application.Current == null)
            {
                return;
            }

            //必须转到UI线程去运行
            Application.Current.Dispatcher.Invoke(() =>
            {
                string cul = LanguageResManager.Culture;

                if (cul.Contains("ja"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (cul.Contains("fr"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (cul.Contains("de"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (cul.Contains("ar"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (cul.Contains("zh"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else if (cul.Contains("es"))
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else
                {
                    this.freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            });
        }

        /// <summary>
        /// Keeps the looping right arrow in step with the button's enabled state: paused while
        /// disabled, resumed when enabled. Without a running storyboard the calls are skipped, and
        /// any exception is swallowed.
        /// </summary>
        private void BtnRightNext_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                bool isEnabled = (bool)e.NewValue;
                if (isEnabled)
                {
                    this._moveRightStoryboard?.Resume(this.BtnRightNext);
                }
                else
                {
                    this._moveRightStoryboard?.Pause(this.BtnRightNext);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows exactly one of the two panels: the close panel when isCloseBtn is true, the back
        /// panel otherwise.
        /// </summary>
        public void SetBtnVisibility(bool isCloseBtn)
        {
            this.Btn_Back_Panel.Visibility = isCloseBtn ? Visibility.Collapsed : Visibility.Visible;
            this.Btn_Close_Panel.Visibility = isCloseBtn ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
