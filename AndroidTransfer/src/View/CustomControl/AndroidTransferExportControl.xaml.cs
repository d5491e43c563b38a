/*
 * Runs a transfer screen: it shows a progress animation, starts the transfer on whichever
 * supported view model is the DataContext, and for unregistered installs first shows a limit panel
 * that the user must pass. On load, a registered install picks an animation and starts the
 * transfer after a one-shot 0.4 s timer. An unregistered install shows limit content in
 * LimitControl instead; registration completing or the next button runs OnRightNextMethod, which
 * slides TransferPanel in and starts the transfer when the slide ends. The chosen animation is
 * kept in commonAnimation, and later calls to SpeedReductionAnimation and StopAnimationContorl act
 * on it. A device-disconnect handler is attached on load and detached on unload.
 */
namespace AndroidTransfer.View.CustomControl
{
    using Controls;
    using Model;
    using ProgressControl;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Utilities;
    using Utilities.BrowserTool;
    using ViewControl.BuyOptimize.First;
    using ViewModel.AndroidViewModel;
    using ViewModel.ControlViewModel;
    using ViewModel.ViewControlViewModel;
    using ViewModel.WindowViewModel;

    public partial class AndroidTransferExportControl : UserControl
    {
        public bool _isCreateNewComplete = true;

        /// <summary>
        /// True only when the parameterless or ToAndroidSourceType constructor built the control;
        /// the menu-item and image-path constructors leave it false. It selects the limit content
        /// and harassment view model in UserControl_Loaded, gates the free-try offer after the
        /// countdown, and decides whether RegisterSuccessEvent is raised.
        /// </summary>
        private bool isToAndroid;

        /// <summary>
        /// Passed to AndroidMoverNotFreeControl only, and only when isToAndroid is true.
        /// </summary>
        private ToAndroidSourceType sourceType;
        /// <summary>
        /// Signature of RegisterSuccessEvent; StartTransferContent passes this control as the
        /// argument.
        /// </summary>
        public delegate void RegisterSuccessHandler(AndroidTransferExportControl harraseControl);

        /// <summary>
        /// Tracks whether StartWaitAnimation or StopWaitAnimation was called last; nothing else
        /// here reads it.
        /// </summary>
        private bool _isAnimation;

        private Storyboard _moveStoryboard;
        /// <summary>
        /// Endless back-and-forth motion of BtnRightNext. It exists only after StartMoveRightButton
        /// and is cleared by CloseMoveRightButton, so every user checks it for null.
        /// </summary>
        private Storyboard _moveRightStoryboard;
        /// <summary>
        /// Fade-in of freetryImg; OnFreeTryStoryboard_Completed detaches and clears it.
        /// </summary>
        private Storyboard _freeTryStoryboard;

        /// <summary>
        /// Animation chosen by PrepareAnimation and shown in animationControl.
        /// SpeedReductionAnimation and StopAnimationContorl act on it, and CreateNewCompleteControl
        /// sets it to null once the completion view has slid in.
        /// </summary>
        private UserControl commonAnimation;
        /// <summary>
        /// End image for the animation, used only when menuItem is null.
        /// </summary>
        private string imagePath = "";
        /// <summary>
        /// When set, its ImagePath is used in place of imagePath, and a Music category selects the
        /// music animation.
        /// </summary>
        private MenuItemModel menuItem = null;

        /// <summary>
        /// Fades LimitControl out in OnRightNextMethod; SwitchStoryboard_Completed stops it and
        /// clears it.
        /// </summary>
        private Storyboard _opacityStoryboard;
        /// <summary>
        /// Shared by StartSwitchControlView and OnRightNextMethod. Each call replaces the field
        /// with a new storyboard, so the completion handlers act on whichever storyboard was
        /// created last.
        /// </summary>
        private Storyboard _leftSlideStoryboard;
        /// <summary>
        /// Reused for every countdown step: Percentage runs from 0 to 100 in one second and then
        /// reverts.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// Countdown steps left. Each step lasts one second, so the starting value of 10 keeps the
        /// cancel button disabled for about ten seconds.
        /// </summary>
        private int _limitCount = 10;

        public event RegisterSuccessHandler RegisterSuccessEvent;

        /// <summary>
        /// Used for transfers to Android without a specific source type, so sourceType keeps its
        /// default value.
        /// </summary>
        public AndroidTransferExportControl()
        {
            isToAndroid = true;
            // InitializeComponent must run before InitSkinProgress, because that method uses the
            // named ProgressControl element that it creates.
            InitializeComponent();
            DisableHomePageBtn();
            InitSkinProgress();
        }

        /// <summary>
        /// Same as the parameterless constructor, but keeps the source type for
        /// AndroidMoverNotFreeControl.
        /// </summary>
        public AndroidTransferExportControl(ToAndroidSourceType type)
        {
            isToAndroid = true;
            sourceType = type;
            InitializeComponent();
            DisableHomePageBtn();
            InitSkinProgress();
        }

        /// <summary>
        /// Export of a specific menu item; it records a usage event and leaves isToAndroid false.
        /// DisableHomePageBtn is static and touches only the main view model, so calling it before
        /// InitializeComponent is harmless.
        /// </summary>
        public AndroidTransferExportControl(MenuItemModel menuItemModel)
        {
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_Export_DetailToPC);
            this.menuItem = menuItemModel;
            DisableHomePageBtn();
            InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// Export that ends on the given image; isToAndroid stays false and menuItem stays null.
        /// </summary>
        public AndroidTransferExportControl(string imgPath)
        {
            this.imagePath = imgPath;
            DisableHomePageBtn();
            InitializeComponent();
            InitSkinProgress();
        }

        public bool IsAnimation
        {
            get
            {
                return this._isAnimation;
            }

            set
            {
                this._isAnimation = value;
            }
        }

        /// <summary>
        /// Puts a CommonProgress into ProgressControl. StartWaitAnimation and StopWaitAnimation
        /// reach that content by reflection, not through a typed reference.
        /// </summary>
        private void InitSkinProgress()
        {
            this.ProgressControl.Content = new CommonProgress();
        }

        /// <summary>
        /// Turns off the skin menu and page buttons on the main window view model. If no main view
        /// model is cached, it does nothing.
        /// </summary>
        private static void DisableHomePageBtn()
        {
            HomeMainViewModel vmMain = ProgramCaches.getInstence().MainWindowVM;
            if (vmMain != null)
            {
                vmMain.IsSkinMenuEnabled = false;
                vmMain.IsPageBtnEnable = false;
            }
        }

        /// <summary>
        /// Looks up a public parameterless StartWaitAnimation by name on whatever content
        /// ProgressControl holds, so any progress skin exposing that method works. An empty
        /// ProgressControl is ignored and IsAnimation is left unchanged.
        /// </summary>
        public void StartWaitAnimation()
        {
            object progressSkinControl = this.ProgressControl.Content;
            if (progressSkinControl == null)
            {
                return;
            }
            this.IsAnimation = true;
            progressSkinControl.GetType().GetMethod("StartWaitAnimation").Invoke(progressSkinControl, null);
        }

        /// <summary>
        /// Mirror of StartWaitAnimation; the content must expose a public parameterless
        /// StopWaitAnimation.
        /// </summary>
        public void StopWaitAnimation()
        {
            object progressSkinControl = this.ProgressControl.Content;
            if (progressSkinControl == null)
            {
                return;
            }
            this.IsAnimation = false;
            progressSkinControl.GetType().GetMethod("StopWaitAnimation").Invoke(progressSkinControl, null);
        }

        /// <summary>
        /// Chooses between the registered path (animate, then start the transfer after a short
        /// delay) and the unregistered path (show limit content and wait for the user or for
        /// registration to complete).
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Publishes this instance in the shared cache so other code can reach the current
            // transfer view.
            ProgramCaches.getInstence().ARTransferView1 = this;
            this.LoadFreeTryImage();
            // TransferPanel and transferPanel are two separate named elements that differ only in
            // case: the first holds the animation and the second hosts contentGrid.
            TransferPanel.Visibility = Visibility.Visible;
            transferPanel.Visibility = Visibility.Hidden;
            ProgramValidTools validTools = ProgramValidTools.getInstance();
            // Removing before adding keeps a single subscription when Loaded fires more than once,
            // for example after the control is re-attached to the visual tree. The new delegate
            // instance matches the existing one because both wrap the same method on the same
            // target.
            RadioNotification.getInstence().DisconnectDeviceEvent -= new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
            RadioNotification.getInstence().DisconnectDeviceEvent += new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                //遮罩画面先不显示
                BtnRightNext.Visibility = Visibility.Hidden;
                // The limit panel never shows for registered users.
                LimitControl.Visibility = Visibility.Hidden;
                this.PrepareAnimation();//设置动画
                // One-shot delay. Dispatcher_Tick stops the timer on its first tick, so the
                // transfer starts once, about 0.4 s after load.
                DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Interval = TimeSpan.FromSeconds(0.4);
                dispatcherTimer.Tick += new EventHandler(Dispatcher_Tick);
                dispatcherTimer.Start();
            }
            else
            {
                // The panel stays invisible but laid out until OnRightNextMethod sets its opacity
                // back to 1.
                TransferPanel.Opacity = 0;
                // Marks the view model as showing the limit window; btnCancel_Click reads this
                // flag, and harassmentControl_RegisterCompleteEvent clears it.
                if (this.DataContext is AndroidImportViewModel)
                {
                    (this.DataContext as AndroidImportViewModel).IsLimitWinOcurd = true;
                }
                else if (this.DataContext is AndroidToAndroidDeviceViewModel)
                {
                    (this.DataContext as AndroidToAndroidDeviceViewModel).IsLimitWinOcurd = true;
                }
                else if (this.DataContext is AndroidExportViewModel)
                {
                    (this.DataContext as AndroidExportViewModel).IsLimitWinOcurd = true;
                }

                // The new limit flow runs when ProgramCaches.isUseNewHarassment is set; otherwise
                // the HarassmentViewModel-based flow in the else branch is used.
                if (ProgramCaches.isUseNewHarassment && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    // The cancel button stays usable in this flow; only the other flow locks it
                    // during the countdown.
                    btnCancel.IsEnabled = true;
                    UserControl harassmentControl = null;
                    if (this.isToAndroid)
                    {
                        harassmentControl = new AndroidMoverNotFreeControl(this.sourceType);
                    }
                    else
                    {
                        // The start screen is shown only once per run: the flag is cleared right
                        // away, so later transfers get HarassmentControl.
                        if (ProgramCaches.IsShowFirstSatrt)
                        {
                            ProgramCaches.IsShowFirstSatrt = false;
                            TransferStartControl startControl = new TransferStartControl();
                            // Clicking free trial is treated the same as completing registration:
                            // the limit panel goes away and the transfer begins.
                            startControl.FreeTrialNowBtn.Click += (s, o) =>
                            {
                                ProgramCaches.isStartControlLoaded = false;
                                this.harassmentControl_RegisterCompleteEvent();
                            };
                            harassmentControl = startControl;
                        }
                        else
                        {
                            HarassmentControl surprise = new HarassmentControl(false);
                            surprise.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
                            harassmentControl = surprise;
                        }
                    }
                    LimitControl.Content = harassmentControl;
                    LimitControl.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // The view model's timing is PrepareT in both directions; to-Android transfers
                    // also pass CommandType.IOSToAndroid.
                    HarassmentViewModel harassmentVM = null;
                    if (isToAndroid)
                    {
                        harassmentVM = new HarassmentViewModel(TimingEnum.PrepareT, CommandType.IOSToAndroid);
                    }
                    else
                    {
                        harassmentVM = new HarassmentViewModel(TimingEnum.PrepareT);
                    }
                    HarassmentControl surprise = new HarassmentControl(isToAndroid);
                    surprise.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
                    surprise.DataContext = harassmentVM;
                    LimitControl.Content = surprise;
                    LimitControl.Visibility = System.Windows.Visibility.Visible;

                    // When the register window reports true, the user must sit through the
                    // countdown: cancel stays disabled until OnCircleRoundAnimation_Completed
                    // reaches zero.
                    if (validTools.OpenRegisterWindow(TimingEnum.PrepareT))
                    {
                        btnCancel.IsEnabled = false;
                        CirularPanel.Visibility = Visibility.Visible;
                        OpenWaitNumber();
                    }
                }
            }
        }

        /// <summary>
        /// Timer handler from the registered path. It detaches and stops the timer before starting,
        /// so StartTransferContent runs once per timer.
        /// </summary>
        void Dispatcher_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dataTimer = sender as DispatcherTimer;
            if (dataTimer != null)
            {
                dataTimer.Tick -= new EventHandler(Dispatcher_Tick);
                dataTimer.Stop();
            }
            this.StartTransferContent();
        }

        /// <summary>
        /// Adds userControl to contentGrid, sized to transferPanel's current size. With isSwitch,
        /// it slides the new page in from the right and hides the previous one. The first child of
        /// contentGrid is treated as the previous page. If that child is not a ContentControl,
        /// nothing is added. When the grid is empty there is no previous page, and the slide still
        /// runs.
        /// </summary>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            ContentControl lastContrlCtl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    lastContrlCtl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            ContentControl nextControl = new ContentControl();
            nextControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            nextControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            nextControl.Width = transferPanel.ActualWidth;
            nextControl.Height = transferPanel.ActualHeight;
            nextControl.Content = userControl;
            if (isSwitch)
            {
                // Starts the page one full width to the right, for example a left margin of 800
                // when transferPanel is 800 wide. StartSwitchControlView animates that margin down
                // to 0.
                nextControl.Margin = new Thickness(nextControl.Width, 0, 0, 0);
            }
            contentGrid.Children.Add(nextControl);
            if (isSwitch)
            {
                // Blocks another switch until SwitchStoryboard_Completed enables the button again.
                BtnRightNext.IsEnabled = false;
                this.StartSwitchControlView(nextControl, lastContrlCtl);
            }
        }

        /// <summary>
        /// The previous page disappears at once (opacity 0) while the new page's margin eases to
        /// zero over one second. The single key frame animates from the current margin, so the
        /// starting offset comes from CreateNextContentControlToView.
        /// </summary>
        private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            if (opacityControl != null)
            {
                opacityControl.Opacity = 0;
            }
            // Hides the animation panel so only the sliding pages are visible.
            TransferPanel.Visibility = Visibility.Hidden;
            this._leftSlideStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames leftSlideAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame thicknessKeyFrame = new EasingThicknessKeyFrame();
            thicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            thicknessKeyFrame.Value = new Thickness(0, 0, 0, 0);
            thicknessKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
            leftSlideAnimation.KeyFrames.Add(thicknessKeyFrame);

            Storyboard.SetTarget(leftSlideAnimation, slideControl);
            Storyboard.SetTargetProperty(leftSlideAnimation, new PropertyPath(MarginProperty));
            this._leftSlideStoryboard.Children.Add(leftSlideAnimation);
            this._leftSlideStoryboard.Completed += SwitchStoryboard_Completed;
            // SnapshotAndReplace replaces any animation already running on the control's Margin.
            // The final true makes the storyboard controllable, so it can be stopped later.
            slideControl.BeginStoryboard(this._leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Ends a page switch: it detaches the handler, stops and drops the slide and opacity
        /// storyboards, and lets the next button work again. The null check makes a second call for
        /// the same switch do nothing.
        /// </summary>
        private void SwitchStoryboard_Completed(object sender, EventArgs e)
        {
            if (this._leftSlideStoryboard != null)
            {
                this._leftSlideStoryboard.Completed -= SwitchStoryboard_Completed;
                this._leftSlideStoryboard.Stop();
                this._leftSlideStoryboard = null;
                if (this._opacityStoryboard != null)
                {
                    this._opacityStoryboard.Stop();
                    this._opacityStoryboard = null;
                }
                BtnRightNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// Leaves the transfer screen when the device being exported from is unplugged. Empty
        /// serial numbers are ignored. Only an AndroidExportViewModel whose detail manager's menu
        /// item has the same serial number reacts; other view models ignore the event.
        /// </summary>
        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            // Invoke runs the work synchronously on the UI thread, because the view model and
            // DataContext belong to that thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("AndroidTranferExportConrol radioNotification_DisconnectDeviceEvent method.");
                if (this.DataContext is AndroidExportViewModel)
                {
                    AndroidExportViewModel exportVM = this.DataContext as AndroidExportViewModel;
                    if (exportVM._detailManagerVM != null)
                    {
                        if (exportVM._detailManagerVM.menuItemModel.SerialNo == serialNumber)
                        {
                            exportVM.OnBackViewCommand();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Picks the localized free-trial image by substring match on the current culture name. The
        /// first match wins, in the order ja, fr, de, ar, zh, es, and anything else falls back to
        /// English. For example, "zh-CN" takes the ZH image. Each resource value must be an
        /// absolute URI string, because the one-argument Uri constructor is used.
        /// </summary>
        private void LoadFreeTryImage()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string currCulture = LanguageResManager.Culture;
                if (currCulture.Contains("ja"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (currCulture.Contains("fr"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (currCulture.Contains("de"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (currCulture.Contains("ar"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (currCulture.Contains("zh"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else if (currCulture.Contains("es"))
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else
                {
                    freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }

        /// <summary>
        /// Runs when registration or the free-trial button completes. It clears the limit-window
        /// flag on the supported view model, then starts the same slide-in and transfer that the
        /// next button triggers.
        /// </summary>
        private void harassmentControl_RegisterCompleteEvent()
        {
            if (this.DataContext is AndroidExportViewModel)
            {
                (this.DataContext as AndroidExportViewModel).IsLimitWinOcurd = false;
            }
            else if (this.DataContext is AndroidToAndroidDeviceViewModel)
            {
                (this.DataContext as AndroidToAndroidDeviceViewModel).IsLimitWinOcurd = false;
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                (this.DataContext as AndroidImportViewModel).IsLimitWinOcurd = false;
            }
            this.OnRightNextMethod();
        }

        /// <summary>
        /// Starts the first one-second step of the countdown ring. Completed is attached here and
        /// detached only when the count reaches zero. FillBehavior.Stop lets the ring fall back
        /// after each pass so the next pass can start from 0.
        /// </summary>
        private void OpenWaitNumber()
        {
            _circleRoundAnimation.From = 0d;
            _circleRoundAnimation.To = 100d;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1.0d);
            _circleRoundAnimation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            _circleRoundAnimation.Completed += OnCircleRoundAnimation_Completed;
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// Each finished pass lowers the count and shows it. Starting from 10, the text reads 9
        /// after one second and 0 after ten passes, at which point the repetition stops and cancel
        /// is enabled again.
        /// </summary>
        private void OnCircleRoundAnimation_Completed(Object sender, EventArgs e)
        {
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                btnCancel.IsEnabled = true;
                _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;
                // The free-try image and the next button appear only when free items and free days
                // are both positive and the transfer is not to Android. Otherwise both the ring
                // and the next button are hidden, leaving only cancel.
                if ((ProgramValidTools.getInstance().FreeItems > 0) && (ProgramValidTools.getInstance().FreeDays > 0) && !this.isToAndroid)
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
        /// Fades freetryImg to full opacity over 0.4 s, starting from whatever opacity it has.
        /// FillBehavior.Stop would drop the animated value at the end, which is why
        /// OnFreeTryStoryboard_Completed sets Opacity to 1 directly.
        /// </summary>
        private void displayFreeTryAnimation()
        {
            _freeTryStoryboard = new Storyboard();
            System.Windows.Media.Animation.DoubleAnimation freeTryAnimation = new System.Windows.Media.Animation.DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(freeTryAnimation, freetryImg);
            Storyboard.SetTargetProperty(freeTryAnimation, new PropertyPath(OpacityProperty));
            _freeTryStoryboard.Children.Add(freeTryAnimation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            _freeTryStoryboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Detaches, stops and removes the fade storyboard, then fixes the final opacity as a local
        /// value so the image stays visible.
        /// </summary>
        private void OnFreeTryStoryboard_Completed(Object sender, EventArgs e)
        {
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
        /// Chooses the animation placed in animationControl. Music menu items always get the music
        /// animation and leave the shared seed alone. Otherwise the seed in ProgramCaches rotates
        /// across instances. For example, seed 0 gives the common animation and becomes 1, 1 gives
        /// the car and becomes 2, and 2 gives the boat and becomes 3. On the next call, 3 is above
        /// 2 and resets to 0. A negative seed matches no case and leaves commonAnimation unchanged.
        /// </summary>
        private void PrepareAnimation()
        {
            if (this.menuItem != null && (this.menuItem.ItemCategory == MenuItemCategory.Music))
            {
                commonAnimation = new Animation.MusicAnimationControl();
            }
            else
            {
                ProgramCaches progCache = ProgramCaches.getInstence();
                if (progCache.AnimationSeed > 2)
                {
                    progCache.AnimationSeed = 0;
                }

                if (this.menuItem != null)
                {
                    switch (progCache.AnimationSeed)
                    {
                        case 0:
                            commonAnimation = new Animation.CommonAnimationControl(menuItem.ImagePath);
                            break;
                        case 1:
                            commonAnimation = this.CreateCarAnimationControl(menuItem.ImagePath);
                            break;
                        case 2:
                            commonAnimation = this.CreateBoatAnimationControl(menuItem.ImagePath);
                            break;
                    }
                }
                else
                {
                    switch (progCache.AnimationSeed)
                    {
                        case 0:
                            commonAnimation = new Animation.CommonAnimationControl(imagePath);
                            break;
                        case 1:
                            commonAnimation = this.CreateCarAnimationControl(imagePath);
                            break;
                        case 2:
                            commonAnimation = this.CreateBoatAnimationControl(imagePath);
                            break;
                    }
                }
                progCache.AnimationSeed++;
            }
            this.animationControl.Content = commonAnimation;
        }

        /// <summary>
        /// Returns the car animation with its end image set. When the skin assembly name contains
        /// "thanksgiving", the skin's own CarAnimationControl XAML is loaded and its SetCarEndImage
        /// is called by reflection. Any exception is logged and the built-in control is used
        /// instead. A loaded object that is not a UserControl also falls back to the built-in
        /// control.
        /// </summary>
        private UserControl CreateCarAnimationControl(string endImgPath)
        {
            UserControl commonAni = null;
            if (SkinManager.CurrAssemblyName.Contains("thanksgiving"))
            {
                try
                {
                    Object skinnObject = Application.LoadComponent(new Uri(string.Format("/{0};component/View/CustomControl/Animation/CarAnimationControl.xaml", SkinManager.CurrAssemblyName), UriKind.Relative));
                    if (skinnObject is UserControl)
                    {
                        commonAni = skinnObject as UserControl;
                        commonAni.GetType().GetMethod("SetCarEndImage").Invoke(commonAni, new object[] { endImgPath });
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create CarAnimation Failed,message: " + ex.Message);
                    commonAni = new Animation.CarAnimationControl(endImgPath);
                }
            }
            if (commonAni == null)
            {
                commonAni = new Animation.CarAnimationControl(endImgPath);
            }
            return commonAni;
        }

        /// <summary>
        /// Boat counterpart of CreateCarAnimationControl: it loads the skin's BoatAnimationControl
        /// and calls SetBoatEndImage, falling back to the built-in boat control on failure or on a
        /// non-UserControl result.
        /// </summary>
        private UserControl CreateBoatAnimationControl(string endImgPath)
        {
            UserControl commonAni = null;
            if (SkinManager.CurrAssemblyName.Contains("thanksgiving"))
            {
                try
                {
                    Object skinnObject = Application.LoadComponent(new Uri(string.Format("/{0};component/View/CustomControl/Animation/BoatAnimationControl.xaml", SkinManager.CurrAssemblyName), UriKind.Relative));
                    if (skinnObject is UserControl)
                    {
                        commonAni = skinnObject as UserControl;
                        commonAni.GetType().GetMethod("SetBoatEndImage").Invoke(commonAni, new object[] { endImgPath });
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create CarAnimation Failed,message: " + ex.Message);
                    commonAni = new Animation.BoatAnimationControl(endImgPath);
                }
            }
            if (commonAni == null)
            {
                commonAni = new Animation.BoatAnimationControl(endImgPath);
            }
            return commonAni;
        }

        /// <summary>
        /// Starts the transfer on the DataContext's view model, after handing it this control
        /// through ExprotControl. For export, AddToPC exports files, FileManager exports system
        /// files, and any other command goes to StartToiTunesFiles. Import is handed to
        /// FunctionInvoke.InvokeByThread, while the other view models start on the calling thread.
        /// An unknown DataContext starts nothing.
        /// </summary>
        public void StartTransferContent()
        {
            if (this.DataContext is AndroidExportViewModel)
            {
                AndroidExportViewModel exportVm = this.DataContext as AndroidExportViewModel;
                exportVm.ExprotControl = this;
                if (exportVm.commandOperation == CommandType.AddToPC)
                {
                    exportVm.StartExportFiles();
                }
                else if (exportVm.commandOperation == CommandType.FileManager)
                {
                    exportVm.StartExportSystemFileToPC();
                }
                else
                {
                    exportVm.StartToiTunesFiles();
                }
            }
            else if (this.DataContext is IOSToAndroidTransferViewModel)
            {
                IOSToAndroidTransferViewModel exportVm = this.DataContext as IOSToAndroidTransferViewModel;
                exportVm.ExprotControl = this;
                exportVm.StartProgress();
            }
            else if (this.DataContext is AndroidToAndroidDeviceViewModel)
            {
                AndroidToAndroidDeviceViewModel exportVm = this.DataContext as AndroidToAndroidDeviceViewModel;
                exportVm.ExprotControl = this;
                exportVm.StartProgress();
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                AndroidImportViewModel importVm = this.DataContext as AndroidImportViewModel;
                importVm.ExprotControl = this;
                FunctionInvoke.InvokeByThread(new Action(() =>
                {
                    importVm.StartProgress();
                }), null);
            }
            // Raised only for to-Android transfers with at least one subscriber, after the
            // transfer has been started and whatever the view model type.
            if (this.isToAndroid && this.RegisterSuccessEvent != null)
            {
                this.RegisterSuccessEvent(this);
            }
        }

        /// <summary>
        /// Slows the car animation and does nothing for the other animations. Matching on the type
        /// name covers both the built-in car control and a skin's control loaded by XAML.
        /// Reflection is tried first; if it throws, the error is logged and a built-in
        /// CarAnimationControl gets a direct call.
        /// </summary>
        public void SpeedReductionAnimation()
        {
            if (commonAnimation == null)
            {
                return;
            }
            Type animationType = commonAnimation.GetType();
            if (!animationType.Name.Contains("CarAnimation"))
            {
                return;
            }
            bool invoked = false;
            try
            {
                animationType.GetMethod("SetSpeedReduction").Invoke(commonAnimation, null);
                invoked = true;
            }
            catch (Exception ex)
            {
                invoked = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Invoke TransitionToCompleted Method Exception:" + ex.Message);
            }
            if (!invoked && commonAnimation is Animation.CarAnimationControl)
            {
                (commonAnimation as Animation.CarAnimationControl).SetSpeedReduction();
            }
        }

        /// <summary>
        /// Returns whether the slide-in completion view should replace the animation. For export
        /// and Android-to-Android view models, the result is CompleteTitleControl.IsHarassment, or
        /// true when there is no title control. A false result also switches the view model from
        /// transfer info to the completion visuals. Import, iOS-to-Android and unknown DataContexts
        /// always yield true.
        /// </summary>
        public bool IsCreateNewComplete()
        {
            bool isCreateNewComplete = false;
            if (this.DataContext is AndroidExportViewModel)
            {
                AndroidExportViewModel exportVm = this.DataContext as AndroidExportViewModel;
                if (exportVm.CompleteTitleControl != null)
                    isCreateNewComplete = exportVm.CompleteTitleControl.IsHarassment;
                else
                    isCreateNewComplete = true;
                if (!isCreateNewComplete)
                {
                    exportVm.TransferInfoVisual = Visibility.Collapsed;
                    exportVm.TransferCompleteVisual = Visibility.Visible;
                }
            }
            else if (this.DataContext is IOSToAndroidTransferViewModel)
            {
                isCreateNewComplete = true;
            }
            else if (this.DataContext is AndroidToAndroidDeviceViewModel)
            {
                AndroidToAndroidDeviceViewModel exportVm = this.DataContext as AndroidToAndroidDeviceViewModel;
                if (exportVm.CompleteTitleControl != null)
                    isCreateNewComplete = exportVm.CompleteTitleControl.IsHarassment;
                else
                    isCreateNewComplete = true;
                if (!isCreateNewComplete)
                {
                    exportVm.TransferInfoVisual = Visibility.Collapsed;
                    exportVm.TransferCompleteVisual = Visibility.Visible;
                }
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                AndroidImportViewModel importVm = this.DataContext as AndroidImportViewModel;
                if (importVm.CompleteTitleControl != null)
                    isCreateNewComplete = importVm.CompleteTitleControl.IsHarassment;
                else
                    isCreateNewComplete = true;
                isCreateNewComplete = true;
            }
            else
            {
                isCreateNewComplete = true;
            }
            return isCreateNewComplete;
        }

        /// <summary>
        /// Ends the progress animation. With the new limit flow on an unregistered install, the
        /// completion control slides in instead. Otherwise the animation's TransitionToComplete
        /// runs: built-in types are called directly, and types from christmas or thanksgiving skins
        /// are called by reflection with exceptions logged. The &amp;&amp; short-circuits, so
        /// IsCreateNewComplete and its visual side effects run only when the first two conditions
        /// hold.
        /// </summary>
        public void StopAnimationContorl()
        {
            if (ProgramCaches.isUseNewHarassment
                && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister
                && this.IsCreateNewComplete())
            {
                this.CreateNewCompleteControl();
            }
            else
            {
                if (commonAnimation is Animation.CommonAnimationControl)
                {
                    (commonAnimation as Animation.CommonAnimationControl).TransitionToComplete();
                }
                else if (commonAnimation is Animation.MusicAnimationControl)
                {
                    (commonAnimation as Animation.MusicAnimationControl).TransitionToComplete();
                }
                else if (commonAnimation is Animation.CarAnimationControl)
                {
                    (commonAnimation as Animation.CarAnimationControl).TransitionToComplete();
                }
                else if (commonAnimation is Animation.BoatAnimationControl)
                {
                    (commonAnimation as Animation.BoatAnimationControl).TransitionToComplete();
                }
                else if (SkinManager.CurrAssemblyName.Contains("christmas") || SkinManager.CurrAssemblyName.Contains("thanksgiving"))
                {
                    try
                    {
                        commonAnimation.GetType().GetMethod("TransitionToComplete").Invoke(commonAnimation, null);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Invoke TransitionToCompleted Method Exception:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Crossfades from TransferPanel to a new TransferCompleteControl over one storyboard, with
        /// a base duration of 500 ms. The panel moves from 0 to -40 px and fades out during 0 to
        /// 500 ms. The completion border starts at 300 ms (0.6 × 500), slides from 60 to 0 and
        /// fades in, ending at 800 ms. Fresh TranslateTransforms are assigned so the
        /// "RenderTransform.X" property paths resolve.
        /// </summary>
        private void CreateNewCompleteControl()
        {
            var transform = new TranslateTransform();
            this.TransferPanel.RenderTransform = transform;
            var storyboard = new Storyboard();
            double duration = 0.5 * 1000;

            var transferAnime = new DoubleAnimation();
            transferAnime.From = 0;
            transferAnime.To = -40;
            transferAnime.Duration = TimeSpan.FromMilliseconds(duration);
            transferAnime.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(transferAnime, this.TransferPanel);
            Storyboard.SetTargetProperty(transferAnime, new PropertyPath("RenderTransform.X"));

            storyboard.Children.Add(transferAnime);

            var transferOpacityAnime = new DoubleAnimation();
            transferOpacityAnime.From = 1;
            transferOpacityAnime.To = 0;
            transferOpacityAnime.Duration = TimeSpan.FromMilliseconds(duration);
            transferOpacityAnime.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(transferOpacityAnime, this.TransferPanel);
            Storyboard.SetTargetProperty(transferOpacityAnime, new PropertyPath(OpacityProperty));

            storyboard.Children.Add(transferOpacityAnime);

            //加载 完成界面
            UserControl createNewOKControl = new TransferCompleteControl();

            var completeTransform = new TranslateTransform();
            var completeBorder = new Border();
            completeBorder.Opacity = 0;
            // The border takes P_AnimationPanel's size at this moment; later resizes do not change
            // it.
            completeBorder.Width = this.P_AnimationPanel.ActualWidth;
            completeBorder.Height = this.P_AnimationPanel.ActualHeight;
            completeBorder.RenderTransform = completeTransform;
            completeBorder.Child = createNewOKControl;
            this.P_AnimationPanel.Children.Add(completeBorder);

            var completeAnime = new DoubleAnimation();
            completeAnime.From = 60;
            completeAnime.To = 0;
            completeAnime.Duration = TimeSpan.FromMilliseconds(duration);
            // Once the completion view has arrived, the old animation is released and
            // TransferPanel is hidden, so a later StopAnimationContorl finds no animation.
            completeAnime.Completed += new EventHandler((s, o) =>
            {
                this.animationControl.Content = null;
                commonAnimation = null;
                TransferPanel.Visibility = Visibility.Hidden;
            });
            completeAnime.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            completeAnime.BeginTime = TimeSpan.FromMilliseconds(duration * 0.6);
            Storyboard.SetTarget(completeAnime, completeBorder);
            Storyboard.SetTargetProperty(completeAnime, new PropertyPath("RenderTransform.X"));
            storyboard.Children.Add(completeAnime);

            var completeOpacityAnime = new DoubleAnimation();
            completeOpacityAnime.From = 0;
            completeOpacityAnime.To = 1;
            completeOpacityAnime.Duration = TimeSpan.FromMilliseconds(duration);
            completeOpacityAnime.BeginTime = TimeSpan.FromMilliseconds(duration * 0.6);
            completeOpacityAnime.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(completeOpacityAnime, completeBorder);
            Storyboard.SetTargetProperty(completeOpacityAnime, new PropertyPath(OpacityProperty));
            storyboard.Children.Add(completeOpacityAnime);
            storyboard.Begin();
        }

        /// <summary>
        /// Hovering freezes the bobbing next button in place; MouseLeave resumes it. The storyboard
        /// exists only after StartMoveRightButton.
        /// </summary>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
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

        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            this.OnRightNextMethod();
        }

        /// <summary>
        /// Moves from the limit panel to the transfer. It prepares the animation, hides the limit
        /// and next-button areas, and fades LimitControl to 0 in 0.1 s. It then restores
        /// TransferPanel's opacity and eases its margin to a left of 0, keeping its current top
        /// margin, over one second. The transfer starts only when that slide completes.
        /// </summary>
        private void OnRightNextMethod()
        {
            this.PrepareAnimation();//设置动画
            RightNextBorder.Visibility = Visibility.Hidden;
            LimitControl.Visibility = Visibility.Hidden;
            this._opacityStoryboard = new Storyboard();
            DoubleAnimationUsingKeyFrames leftStoryTopArrowAnimation = new DoubleAnimationUsingKeyFrames();
            EasingDoubleKeyFrame topArrowDuration = new EasingDoubleKeyFrame();
            topArrowDuration.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            topArrowDuration.Value = 0;
            topArrowDuration.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
            leftStoryTopArrowAnimation.KeyFrames.Add(topArrowDuration);
            Storyboard.SetTarget(leftStoryTopArrowAnimation, LimitControl);
            Storyboard.SetTargetProperty(leftStoryTopArrowAnimation, new PropertyPath(OpacityProperty));
            this._opacityStoryboard.Children.Add(leftStoryTopArrowAnimation);
            LimitControl.BeginStoryboard(this._opacityStoryboard, HandoffBehavior.SnapshotAndReplace, true);

            // Undoes the zero opacity set by the unregistered path in UserControl_Loaded.
            TransferPanel.Opacity = 1;
            this._leftSlideStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames leftSlideAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame thicknessKeyFrame = new EasingThicknessKeyFrame();
            thicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            thicknessKeyFrame.Value = new Thickness(0, TransferPanel.Margin.Top, 0, 0);
            thicknessKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
            leftSlideAnimation.KeyFrames.Add(thicknessKeyFrame);


            Storyboard.SetTarget(leftSlideAnimation, TransferPanel);
            Storyboard.SetTargetProperty(leftSlideAnimation, new PropertyPath(MarginProperty));
            this._leftSlideStoryboard.Children.Add(leftSlideAnimation);
            this._leftSlideStoryboard.Completed += OnLeftSlideStoryboard_Completed;
            TransferPanel.BeginStoryboard(this._leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Detaches itself before starting the transfer so this storyboard triggers
        /// StartTransferContent only once.
        /// </summary>
        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            this._leftSlideStoryboard.Completed -= OnLeftSlideStoryboard_Completed;
            this.StartTransferContent();
        }

        /// <summary>
        /// Stops and removes the next-button motion and drops the storyboard; calling it again does
        /// nothing.
        /// </summary>
        public void CloseMoveRightButton()
        {
            if (this._moveRightStoryboard != null)
            {
                this._moveRightStoryboard.Stop();
                this._moveRightStoryboard.Remove(this.BtnRightNext);
                this._moveRightStoryboard = null;
            }
        }

        /// <summary>
        /// Eases BtnRightNext's margin to (0, 0, 20, 0) in one second and back, forever, giving a
        /// two-second cycle. A new storyboard replaces the field and, through SnapshotAndReplace,
        /// any running margin animation on the button.
        /// </summary>
        public void StartMoveRightButton()
        {
            this._moveRightStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames moveDownAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame thicknessKeyFrame = new EasingThicknessKeyFrame();
            thicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            thicknessKeyFrame.Value = new Thickness(0, 0, 20, 0);
            thicknessKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
            moveDownAnimation.KeyFrames.Add(thicknessKeyFrame);


            Storyboard.SetTarget(moveDownAnimation, BtnRightNext);
            Storyboard.SetTargetProperty(moveDownAnimation, new PropertyPath(MarginProperty));
            this._moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            this._moveRightStoryboard.AutoReverse = true;
            this._moveRightStoryboard.Children.Add(moveDownAnimation);

            BtnRightNext.BeginStoryboard(this._moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Leaves the transfer view through the main window, if one is cached.
        /// </summary>
        private void btnFreeTrial_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, false);
            }
        }

        /// <summary>
        /// Reports the click, clears the start-screen flag for non-to-Android transfers and
        /// releases the shared result data. It then handles each supported view model the same way.
        /// A finished transfer goes back and returns. A visible limit panel with its flag set goes
        /// back. Any other case pauses the transfer and asks for confirmation: yes skips, and no
        /// resumes through StartCommand. An unknown DataContext closes the transfer view.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("", "click to close ad annoy", "", "");
            if (!isToAndroid && ProgramCaches.isStartControlLoaded)
            {
                ProgramCaches.isStartControlLoaded = false;
            }
            ToolsHelper.ResultData.ResultDataManager.getInstence().ReleaseResultData();
            if (this.DataContext is IOSToAndroidTransferViewModel)
            {
                IOSToAndroidTransferViewModel exportVm = this.DataContext as IOSToAndroidTransferViewModel;
                if (exportVm.IsTransferComplete)//传输完成
                {
                    exportVm.OnBackViewCommand();
                    return;
                }
                else if (exportVm.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible)
                {
                    exportVm.OnBackViewCommand();
                }
                else
                {
                    exportVm.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        exportVm.SkipCommand();
                    }
                    else
                    {
                        exportVm.StartCommand();
                    }
                }
            }
            else if (this.DataContext is AndroidToAndroidDeviceViewModel)
            {
                AndroidToAndroidDeviceViewModel exportVm = this.DataContext as AndroidToAndroidDeviceViewModel;
                if (exportVm.IsTransferComplete)//传输完成
                {
                    exportVm.OnBackViewCommand();
                    return;
                }
                else if (exportVm.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible)
                {
                    exportVm.OnBackViewCommand();
                }
                else
                {
                    exportVm.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        exportVm.SkipCommand();
                    }
                    else
                    {
                        exportVm.StartCommand();
                    }
                }
            }
            else if (this.DataContext is AndroidExportViewModel)
            {
                AndroidExportViewModel exportVm = this.DataContext as AndroidExportViewModel;
                if (exportVm.IsTransferComplete)//传输完成
                {
                    exportVm.OnBackViewCommand();
                    return;
                }
                else if (exportVm.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible)
                {
                    exportVm.OnBackViewCommand();
                }
                else
                {
                    exportVm.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        exportVm.SkipCommand();
                    }
                    else
                    {
                        exportVm.StartCommand();
                    }
                }
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                AndroidImportViewModel exportVm = this.DataContext as AndroidImportViewModel;
                if (exportVm.IsTransferComplete)//传输完成
                {
                    exportVm.OnBackViewCommand();
                    return;
                }
                else if (exportVm.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible)
                {
                    exportVm.OnBackViewCommand();
                }
                else
                {
                    exportVm.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        exportVm.SkipCommand();
                    }
                    else
                    {
                        exportVm.StartCommand();
                    }
                }
            }
            else
            {
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    mainWindow.CloseTransferControlView(false, false);
                }
            }
        }

        /// <summary>
        /// Keeps transferPanel and contentGrid the same size as this control; contentGrid's own
        /// handler then passes the size on to its page.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            this.transferPanel.Height = height;
            this.transferPanel.Width = width;
            this.contentGrid.Height = height;
            this.contentGrid.Width = width;
        }

        /// <summary>
        /// Only the first child of contentGrid is resized. Pages added later by
        /// CreateNextContentControlToView keep the size they were given when created.
        /// </summary>
        private void contentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    ContentControl lastContrlCtl = contentGrid.Children[0] as ContentControl;
                    lastContrlCtl.Width = width;
                    lastContrlCtl.Height = height;
                }
            }
        }

        /// <summary>
        /// Opens the support page, using the Japanese URL when the culture domain name contains
        /// "jp". An empty URL opens nothing.
        /// </summary>
        private void ContactUS_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("SupportUrl");
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("SupportUrl_JP");
            }
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        /// <summary>
        /// Shows exactly one of the cancel and close buttons.
        /// </summary>
        public void SetBtnVisibility(bool isCloseBtn)
        {
            btnCancel.Visibility = isCloseBtn ? Visibility.Collapsed : Visibility.Visible;
            btnClose.Visibility = isCloseBtn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Records a NotSet usage event and removes the disconnect handler attached in
        /// UserControl_Loaded, so an unloaded control no longer reacts to device removal.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.NotSet);
            RadioNotification.getInstence().DisconnectDeviceEvent -= new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
        }
    }
}
