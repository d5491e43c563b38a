/*
 * Drives the add-content step of a transfer flow. On load it registers itself in ProgramCaches,
 * disables the main window's skin menu and page buttons, starts the pulsing next button and, if no
 * files are chosen yet, asks the view model to choose them. The next button first checks device
 * status when a device is set. Registered software goes straight on. Otherwise the first press
 * slides in a HarassmentControl with a ten-tick countdown, and a later press or that control's
 * register-complete event goes on. Going on either reopens file choice or, once at least one item
 * is checked, calls InitMethod. The fields isContinueNextStep, _isDisplayAnimation and _limitCount
 * carry this flow between handlers, and cancel or a device disconnect ends it through
 * CloseTransferView.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView.DeviceManagerWindow;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System.Collections.Generic;
using AndroidTransfer.Controls;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.AnyDroid.Share;

namespace AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate
{
    /// <summary>
    /// AddAndroidContentControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddAndroidContentControl : UserControl
    {
        /// <summary>
        /// Created by StartSwitchControlView and stopped and set to null again in
        /// OnLeftSlideStoryboard_Completed.
        /// </summary>
        private Storyboard _leftSlideStoryboard;
        private Storyboard _opacityStoryboard;
        /// <summary>
        /// One animation reused for every countdown tick. OpenWaitNumber sets it up and
        /// OnCircleRoundAnimation_Completed restarts it after each run.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// Set on the first countdown tick. It tells harassmentControl_RegisterCompleteEvent and
        /// OnNextTransferView to slide transferPanel out, and each of them clears it after doing
        /// so, so the slide runs once.
        /// </summary>
        private bool _isDisplayAnimation = false;
        /// <summary>
        /// The endless back-and-forth of BtnRightNext. The mouse-enter and mouse-leave handlers
        /// pause and resume it.
        /// </summary>
        private Storyboard _moveRightStoryboard;
        Storyboard _freeTryStoryboard;

        #region Constructor
        public AddAndroidContentControl()
        {
            InitializeComponent();
        }
        #endregion

        #region UserControl Event
        /// <summary>
        /// Sizes transferPanel and contentGrid to the full width and to the height left below
        /// transferPanel's top margin. Example: a height of 600 with a top margin of 50 gives 550.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = e.NewSize.Width;
            var height = e.NewSize.Height;

            this.transferPanel.Height = height - transferPanel.Margin.Top;
            this.transferPanel.Width = width;
            this.contentGrid.Height = height - transferPanel.Margin.Top;
            this.contentGrid.Width = width;

            // Collapses faded-out panels before the margin is adjusted.
            ChangeControlLoaction();
            // An odd width or height gets a one-pixel offset on that axis. Example: 801 by 600
            // gives Thickness(1,0,0,0). Sizes are doubles, so a fractional size such as 600.5
            // leaves 0.5 and takes the odd branch.
            if (height % 2 == 0)
            {
                if (width % 2 == 0)
                    this.MainGrid.Margin = new Thickness(0, 0, 0, 0);
                else
                    this.MainGrid.Margin = new Thickness(1, 0, 0, 0);
            }
            else
            {
                if (width % 2 == 0)
                    this.MainGrid.Margin = new Thickness(0, 1, 0, 0);
                else
                    this.MainGrid.Margin = new Thickness(1, 1, 0, 0);
            }
        }

        /// <summary>
        /// Countdown ticks left. Each completed one-second circle run decrements it, so starting at
        /// 10 the wait lasts about ten seconds. The value is shown in TxtCountNumber.
        /// </summary>
        private int _limitCount = 10;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Publishes this instance so other code can reach the view through ProgramCaches.
            ProgramCaches.getInstence().ARAddContentView = this;
            LoadFreeTryImage();
            // The handler runs on the notifier's thread and marshals to the UI itself.
            RadioNotification.getInstence().DisconnectDeviceEvent += new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
            var viewModel = this.DataContext as AddAndroidContentViewModel;
            if (viewModel != null)
            {
                // Gives the view model a back-reference to this control.
                viewModel.AddContentControl = this;
            }
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                // These stay off while the view is shown. CloseTransferView turns IsPageBtnEnable
                // back on.
                mainVM.IsSkinMenuEnabled = false;
                mainVM.IsPageBtnEnable = false;
            }
            // The pulse starts here and is paused at the end of this method. The button therefore
            // sits still until the first mouse leave resumes it.
            StartMoveRightButton();
            if (viewModel != null && viewModel.IsSelectFiles == false)
            {
                // With no files picked yet, file choice opens as soon as the view loads.
                viewModel.ChooseNeedToTransferFiles();
            }
            _moveRightStoryboard?.Pause(this.BtnRightNext);
        }
        #endregion

        #region Method
        /// <summary>
        /// Sets isContinueNextStep first, so the next RightNextMethod call skips the selection
        /// check and goes to OnNextTransferView.
        /// </summary>
        public void ShowHarassmentView()
        {
            isContinueNextStep = true;
            this.Grid.Background = LanguageResManager.GetBrushValue("TransferControlBackground");
            EnterHarassmentView();
        }

        #region Next button Click

        /// <summary>
        /// With a view model and a current device, it proceeds only if the status check for that
        /// device's IP address and port reports true in its callback. If MoveToiOSVM is null in
        /// that case, nothing happens. With no view model or no device, it proceeds at once.
        /// </summary>
        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            AddAndroidContentViewModel viewModel = this.DataContext as AddAndroidContentViewModel;
            if (viewModel != null && viewModel._currentDevice != null)
            {
                MoveToiOSViewModel moveVM = ProgramCaches.getInstence().MoveToiOSVM;
                if (moveVM != null)
                {
                    moveVM.CheckDeviceStatus(viewModel._currentDevice.IPAddressPort, (object senderObj, bool isRet) =>
                    {
                        if (isRet)
                        {
                            RightNextMethod();
                        }
                    });
                }
            }
            else
            {
                RightNextMethod();
            }
            return;
        }

        /// <summary>
        /// Registered software always goes straight to OnNextTransferView. Unregistered, the first
        /// call needs at least one item whose IsChecked is not false (null counts as checked) and
        /// then shows the HarassmentControl. Later calls go on, because ShowHarassmentView set
        /// isContinueNextStep.
        /// </summary>
        private void RightNextMethod()
        {
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                OnNextTransferView();
                return;
            }
            if (!isContinueNextStep)
            {
                var viewModel = this.DataContext as AddAndroidContentViewModel;
                if (viewModel != null)
                {
                    // A null or empty item list skips the check and falls through to
                    // ShowHarassmentView.
                    bool isAllUnchecked = true;
                    if (viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                    {
                        for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                        {
                            if (viewModel.AddContentItems[i].IsChecked != false)
                            {
                                isAllUnchecked = false;
                                break;
                            }
                        }
                        if (isAllUnchecked)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
                            return;
                        }
                    }
                }
                ShowHarassmentView();
            }
            else
            {
                OnNextTransferView();
            }
        }

        /// <summary>
        /// Hides the next button, marks the transfer type and builds a HarassmentControl bound to a
        /// PrepareT view model. If OpenRegisterWindow returns true and the new variant is off,
        /// cancel is disabled and the countdown circle starts. Otherwise cancel stays usable at
        /// once.
        /// </summary>
        public void EnterHarassmentView()
        {
            this.BtnRightNext.Visibility = Visibility.Collapsed;
            ProgramCaches.getInstence().TransferType = TransferType.obviousTransfer;
            var viewModel = new HarassmentViewModel(TimingEnum.PrepareT);
            HarassmentControl control = new HarassmentControl(false);
            // Subscribed before the control is shown, so completing registration returns through
            // harassmentControl_RegisterCompleteEvent.
            control.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
            control.DataContext = viewModel;
            if (ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT) == true && !ProgramCaches.isUseNewHarassment)
            {
                btnCancel.IsEnabled = false;
                CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            }
            else
                btnCancel.IsEnabled = true;
            if (this.DataContext is AddAndroidContentViewModel)
                (this.DataContext as AddAndroidContentViewModel).IsLimitWinOcurd = true;
            // Passing false leaves BtnRightNext enabled when contentGrid was empty.
            CreateNextContentControlToView(control, false);
        }

        /// <summary>
        /// Restores the background, flag, countdown panel, cancel button and MainGrid, and then
        /// continues to OnNextTransferView.
        /// </summary>
        void harassmentControl_RegisterCompleteEvent()
        {
            Grid.Background = LanguageResManager.GetBrushValue("AddContentBackgroundColor");
            if (this.DataContext is AddAndroidContentViewModel)
                (this.DataContext as AddAndroidContentViewModel).IsLimitWinOcurd = false;
            this.CirularPanel.Visibility = Visibility.Collapsed;
            if (_isDisplayAnimation)
            {
                _isDisplayAnimation = false;
                // Slides transferPanel left from a zero margin by the control width plus the panel
                // width. Example: 800 plus 800 gives a left margin of -1600.
                ShowTransferControlAnimation(new Thickness(0, 0, 0, 0), new Thickness(-(this.ActualWidth + transferPanel.ActualWidth), 0, 0, 0), TimeSpan.FromSeconds(0.5));
            }
            this.btnCancel.IsEnabled = true;
            MainGrid.Visibility = Visibility.Visible;
            OnNextTransferView();
        }

        private bool isContinueNextStep = false;
        /// <summary>
        /// With no files selected, MainGrid slides in from the right, transferPanel slides out if
        /// the countdown ran, and file choice reopens. With files selected, at least one item must
        /// be checked, and InitMethod then gets false when registered and true otherwise.
        /// </summary>
        private void OnNextTransferView()
        {
            if (_isDisplayAnimation)
                this.Grid.Background = LanguageResManager.GetBrushValue("AddContentBackgroundColor");

            if (this.DataContext is AddAndroidContentViewModel)
            {
                bool isAllUnchecked = true;
                AddAndroidContentViewModel viewModel = this.DataContext as AddAndroidContentViewModel;
                if (viewModel.IsSelectFiles == false)
                {
                    if (_isDisplayAnimation)
                    {
                        _isDisplayAnimation = false;
                        ShowTransferControlAnimation(new Thickness(0, 0, 0, 0), new Thickness(-(this.ActualWidth + transferPanel.ActualWidth), 0, 0, 0), TimeSpan.FromSeconds(0.5));
                    }
                    // The left margin animates from ActualWidth to 0, so MainGrid enters from the
                    // right edge while fading in.
                    ShowGridControlAnimation(new Thickness(this.ActualWidth, 0, 0, 0), new Thickness(0, 0, 0, 0), TimeSpan.FromSeconds(0.5));
                    this.freetryImg.Visibility = Visibility.Collapsed;
                    viewModel.ChooseNeedToTransferFiles();
                }
                else
                {
                    if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        // Only the registered path disables btnCancel1 here, and it does so before
                        // the selection check, so the button stays disabled even if the check
                        // returns early.
                        btnCancel1.IsEnabled = false;
                        if (viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                        {
                            for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                            {
                                if (viewModel.AddContentItems[i].IsChecked != false)
                                {
                                    isAllUnchecked = false;
                                    break;
                                }
                            }
                            // With nothing checked, a tip is shown and no transfer starts. An
                            // empty or null list skips this check.
                            if (isAllUnchecked)
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
                                return;
                            }
                        }
                        freetryImg.Visibility = Visibility.Collapsed;
                        viewModel.InitMethod(false);
                    }
                    else
                    {
                        if (viewModel.AddContentItems != null && viewModel.AddContentItems.Count > 0)
                        {
                            for (int i = 0; i < viewModel.AddContentItems.Count; i++)
                            {
                                if (viewModel.AddContentItems[i].IsChecked != false)
                                {
                                    isAllUnchecked = false;
                                    break;
                                }
                            }
                            if (isAllUnchecked)
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
                                return;
                            }
                        }

                        freetryImg.Visibility = Visibility.Collapsed;
                        // This branch is reached only with IsSelectFiles true, so InitMethod(true)
                        // runs whenever the selection check passes.
                        if (viewModel.IsSelectFiles)
                        {
                            viewModel.InitMethod(true);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// FillBehavior.Stop lets the percentage drop back after each one-second 0-to-100 sweep, so
        /// each restart begins again from 0.
        /// </summary>
        private void OpenWaitNumber()
        {
            this._circleRoundAnimation.From = 0;
            this._circleRoundAnimation.To = 100;
            this._circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            this._circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            this._circleRoundAnimation.Completed += new EventHandler(OnCircleRoundAnimation_Completed);
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// Each finished sweep marks _isDisplayAnimation, decrements the counter and shows it.
        /// Starting at 10, the tenth sweep shows 0. Cancel is then enabled and the handler
        /// detached. If FreeItems and FreeDays are both positive, freetryImg fades in and the next
        /// button returns pulsing. Otherwise both the circle and the next button are hidden,
        /// leaving cancel as the way out.
        /// </summary>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            this._isDisplayAnimation = true;
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount <= 0)
            {
                btnCancel.IsEnabled = true;
                this._circleRoundAnimation.Completed -= new EventHandler(OnCircleRoundAnimation_Completed);
                if (ProgramValidTools.getInstance().FreeItems > 0 && ProgramValidTools.getInstance().FreeDays > 0)
                {
                    displayFreeTryAnimation();
                    this.CirularPanel.Visibility = Visibility.Collapsed;
                    this.BtnRightNext.Visibility = Visibility.Visible;
                    StartMoveRightButton();
                }
                else
                {
                    this.CirularPanel.Visibility = Visibility.Collapsed;
                    this.BtnRightNext.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Not finished yet, so the same animation runs again for the next tick.
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
        }

        /// <summary>
        /// With content already present, the new control replaces it behind a snapshot slide. With
        /// contentGrid empty, the control is set directly and transferPanel slides in over
        /// P_SelectPanel. Only in that case does isSwitch disable BtnRightNext.
        /// </summary>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            if (this.contentGrid.Content != null)
            {
                AnimationTransferPanel(userControl);
            }
            else
            {
                this.contentGrid.Content = userControl;
                SwitchAnimationManager.GetInstance().AnimationSideslippingToLeft(this.transferPanel, this.P_SelectPanel);
                if (isSwitch)
                {
                    this.BtnRightNext.IsEnabled = false;
                }
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// A VisualBrush of the outgoing content becomes P_Animation's background, so the old view
        /// still shows on P_Animation while contentGrid already holds the new control and
        /// transferPanel slides in over it.
        /// </summary>
        private void AnimationTransferPanel(UserControl control)
        {
            DrawingVisual dv = new DrawingVisual();
            VisualBrush _visualBrush = new VisualBrush(this.contentGrid.Content as FrameworkElement);
            _visualBrush.Stretch = Stretch.None;

            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(_visualBrush, null, new Rect(0, 0, this.contentGrid.ActualWidth, this.contentGrid.ActualHeight));
                dc.Close();
            }
            this.P_Animation.Background = _visualBrush;
            this.P_Animation.Visibility = Visibility.Visible;
            this.contentGrid.Content = control;
            SwitchAnimationManager.GetInstance().AnimationSideslippingToLeft(this.transferPanel, this.P_Animation);
        }

        /// <summary>
        /// Ignores an empty serial number and calls while a transfer runs. Dispatcher.Invoke runs
        /// the check synchronously on the UI thread, and the view closes only when the serial
        /// number matches the current device.
        /// </summary>
        void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (!ProgramCaches.getInstence().IsTransfering)
                {
                    if (this.DataContext is AddAndroidContentViewModel)
                    {
                        LogMessager.WriteInfo("AddAndroidContentViewModel radioNotification_DisconnectDeviceEvent method.");
                        AddAndroidContentViewModel apair = this.DataContext as AddAndroidContentViewModel;
                        if (apair._currentDevice != null && apair._currentDevice != null && apair._currentDevice.SerialNumber == serialNumber)
                        {
                            CloseTransferView();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// A button tagged "Close" first records a behavior event. After that, the view closes if
        /// all data was added (marking the transfer complete and running the share check), if the
        /// limit window is up with freetryImg visible, or if nothing is transferring. During a
        /// transfer it pauses and asks for confirmation: yes skips, no resumes.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null && btn.Tag != null && btn.Tag.ToString() == "Close")
            {
                BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");
            }
            if (this.DataContext is AddAndroidContentViewModel)
            {
                AddAndroidContentViewModel viewModel = this.DataContext as AddAndroidContentViewModel;
                if (ProgramCaches.isStartControlLoaded)
                {
                    // Cleared on every cancel, whichever branch runs next.
                    ProgramCaches.isStartControlLoaded = false;
                }
                if (viewModel.isAddAllDataComplete == true)
                {
                    ShareHelper.GetInstence().CheckIsShare();
                    ProgramCaches.isTransferComplete = true;
                    CloseTransferView();
                }
                else if (viewModel.IsLimitWinOcurd && this.freetryImg.Visibility == Visibility.Visible)
                {
                    CloseTransferView();
                }
                else
                {
                    if (!viewModel._isTransfering)
                    {
                        CloseTransferView();
                    }
                    else
                    {
                        if (viewModel != null)
                        {
                            viewModel.PauseCommand();
                            if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO) == true)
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
        }

        /// <summary>
        /// Marks the transfer complete and clears view-model caches before asking the main window
        /// to remove the view. Page buttons are turned back on afterwards.
        /// </summary>
        private void CloseTransferView()
        {
            ProgramCaches.isTransferComplete = true;
            if (this.DataContext is AddAndroidContentViewModel)
                (this.DataContext as AddAndroidContentViewModel).CleanCaches();
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false);
            }
            var mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                mainVM.IsPageBtnEnable = true;
            }
        }

        /// <summary>
        /// Makes opacityControl fully transparent and eases slideControl's margin to 0 over one
        /// second with a cubic ease-out (PowerEase power 3). When the slide completes,
        /// OnLeftSlideStoryboard_Completed empties contentGrid.
        /// </summary>
        private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            if (opacityControl != null)
                opacityControl.Opacity = 0;

            this._leftSlideStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames share_X_Animation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame eThicknessKey = new EasingThicknessKeyFrame();
            eThicknessKey.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            eThicknessKey.Value = new Thickness(0);
            PowerEase powerEase = new PowerEase();
            powerEase.EasingMode = EasingMode.EaseOut;
            powerEase.Power = 3;
            eThicknessKey.EasingFunction = powerEase;
            share_X_Animation.KeyFrames.Add(eThicknessKey);

            Storyboard.SetTarget(share_X_Animation, slideControl);
            Storyboard.SetTargetProperty(share_X_Animation, new PropertyPath(ContentControl.MarginProperty));
            this._leftSlideStoryboard.Children.Add(share_X_Animation);


            this._leftSlideStoryboard.Completed += new EventHandler(OnLeftSlideStoryboard_Completed);
            // isControllable true with SnapshotAndReplace replaces any running storyboard on the
            // control and keeps this one stoppable.
            slideControl.BeginStoryboard(this._leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Unhooks and stops both storyboards and sets them to null, then empties contentGrid so
        /// the slid-away content is released.
        /// </summary>
        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            if (this._leftSlideStoryboard != null)
            {
                this._leftSlideStoryboard.Completed -= new EventHandler(OnLeftSlideStoryboard_Completed);
                this._leftSlideStoryboard.Stop();
                this._leftSlideStoryboard = null;
            }
            if (this._opacityStoryboard != null)
            {
                this._opacityStoryboard.Stop();
                this._opacityStoryboard = null;
            }
            this.contentGrid.Content = null;
        }

        /// <summary>
        /// Moves BtnRightNext to a right margin of 20 over one second and back, forever, with
        /// AutoReverse, so each full cycle takes two seconds. A new storyboard replaces the
        /// previous one on each call. It is controllable, so the hover handlers can pause and
        /// resume it on BtnRightNext.
        /// </summary>
        public void StartMoveRightButton()
        {
            this.BtnRightNext.Visibility = Visibility.Visible;
            this._moveRightStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames share_X_Animation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame eThicknessKey = new EasingThicknessKeyFrame();
            eThicknessKey.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            eThicknessKey.Value = new Thickness(0, 0, 20, 0);
            PowerEase powerEase = new PowerEase();
            powerEase.EasingMode = EasingMode.EaseOut;
            powerEase.Power = 3;
            eThicknessKey.EasingFunction = powerEase;
            share_X_Animation.KeyFrames.Add(eThicknessKey);
            Storyboard.SetTarget(share_X_Animation, this.BtnRightNext);
            Storyboard.SetTargetProperty(share_X_Animation, new PropertyPath(Button.MarginProperty));
            this._moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            this._moveRightStoryboard.AutoReverse = true;
            this._moveRightStoryboard.Children.Add(share_X_Animation);
            this.BtnRightNext.BeginStoryboard(this._moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Holds the pulse still while the pointer is over the button.
        /// </summary>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this._moveRightStoryboard != null)
            {
                this._moveRightStoryboard.Pause(BtnRightNext);
            }
        }

        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this._moveRightStoryboard != null)
            {
                this._moveRightStoryboard.Resume(BtnRightNext);
            }
        }

        /// <summary>
        /// Fades freetryImg's opacity to 1 over 0.4 seconds, starting from its current value.
        /// </summary>
        private void displayFreeTryAnimation()
        {
            this._freeTryStoryboard = new Storyboard();

            DoubleAnimation _freeTryDoubleAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(_freeTryDoubleAnimation,freetryImg);
            Storyboard.SetTargetProperty(_freeTryDoubleAnimation,new PropertyPath(Button.OpacityProperty));

            _freeTryStoryboard.Children.Add(_freeTryDoubleAnimation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            // With FillBehavior.Stop, the opacity would fall back once the storyboard ends. The
            // completed handler therefore sets it to 1 locally.
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Detaches, stops and removes the storyboard from freetryImg, then fixes Opacity at 1 so
        /// the image stays visible.
        /// </summary>
        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            if (this._freeTryStoryboard != null)
            {
                this._freeTryStoryboard.Completed -= new EventHandler(OnFreeTryStoryboard_Completed);
                this._freeTryStoryboard.Stop(freetryImg);
                this._freeTryStoryboard.Remove(freetryImg);
                this._freeTryStoryboard = null;
                freetryImg.Opacity = 1;
            }
        }
        #region Load Image language

        /// <summary>
        /// Loads the image resource for the culture by substring match, in the order ja, fr, de,
        /// es, ar, zh. The first match wins and anything else gets the EN image. Example: "de-DE"
        /// picks FreeTryDEImg. Invoke runs this synchronously on the UI thread.
        /// </summary>
        private void LoadFreeTryImage()
        {
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string lan = LanguageResManager.Culture;
                    if (lan.Contains("ja"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                    }
                    else if (lan.Contains("fr"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                    }
                    else if (lan.Contains("de"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                    }
                    else if (lan.Contains("es"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                    }
                    else if (lan.Contains("ar"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                    }
                    else if (lan.Contains("zh"))
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                    }
                    else
                    {
                        this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                    }
                }));
        }
        #endregion

        #region Animation

        /// <summary>
        /// Compares the button's Tag text with each item's FilesType name. For every match it sets
        /// AddContentItem and FileList, stamps the item image on each file and opens a details
        /// window bound to the same view model. _isDetailsPage is set before the loop.
        /// </summary>
        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageBtnControl)
            {
                string type = (sender as ImageBtnControl).Tag.ToString();
                if (this.DataContext is AddAndroidContentViewModel)
                {
                    AddAndroidContentViewModel AddContentVM = this.DataContext as AddAndroidContentViewModel;
                    if (AddContentVM != null && AddContentVM.AddContentItems != null && AddContentVM.AddContentItems.Count > 0)
                    {
                        AddContentVM._isDetailsPage = true;
                        for (int i = 0; i < AddContentVM.AddContentItems.Count; i++)
                        {
                            if (AddContentVM.AddContentItems[i].FilesType.ToString() == type)
                            {
                                AddContentVM.AddContentItem = AddContentVM.AddContentItems[i];
                                AddContentVM.FileList = AddContentVM.AddContentItems[i].ItemsFileList;

                                //ToList,避免修改列表导致foreach出错
                                AddContentVM.FileList.ToList().ForEach(delegate(AddContentItemsFileModel p) 
                                {
                                    p.FileImage = AddContentVM.AddContentItem.ItemsImage;
                                });
                                ToolsHelperView.OpenTipsWindow(new AddContentItemDetailsWindow() { DataContext = AddContentVM });
                            }
                        }
                    }
                }
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Slides FileListControl to a left margin of 825 over 0.4 seconds while it fades out
            // over one second.
            ShowFileListControlAnimation(new Thickness(0, 0, 0, 0), new Thickness(825, 0, 0, 0), TimeSpan.FromSeconds(0.4));
        }

        /// <summary>
        /// Collapses panels that are nearly transparent (opacity below 0.2), so faded-out panels
        /// stop taking layout and input.
        /// </summary>
        private void ChangeControlLoaction()
        {
            if (FileTypeControl.Opacity < 0.2)
                FileTypeControl.Visibility = Visibility.Collapsed;
            if (FileListControl.Opacity < 0.2)
                FileListControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the next button, shows transferPanel, then animates its margin from one value
        /// to the other and its opacity from 1 to 0 over one second. FillBehavior.Stop restores
        /// both values afterwards. On completion the next button is enabled again and contentGrid's
        /// content and background are cleared.
        /// </summary>
        private void ShowTransferControlAnimation(Thickness from, Thickness to, TimeSpan time)
        {
            this.BtnRightNext.IsEnabled = false;
            var view = this.FindName("transferPanel");
            if (view is Border)
            {
                Border _currentView = view as Border;
                _currentView.Visibility = Visibility.Visible;

                Storyboard _currentViewStory = new Storyboard();

                ThicknessAnimation _currentViewActionAnimation = new ThicknessAnimation();
                _currentViewActionAnimation.From = from;
                _currentViewActionAnimation.To = to;
                _currentViewActionAnimation.Duration = time;
                Storyboard.SetTarget(_currentViewActionAnimation, _currentView);
                Storyboard.SetTargetProperty(_currentViewActionAnimation, new PropertyPath(Border.MarginProperty));

                DoubleAnimation _OpcityAnimation = new DoubleAnimation();
                _OpcityAnimation.From = 1;
                _OpcityAnimation.To = 0;
                _OpcityAnimation.Duration = TimeSpan.FromSeconds(1);
                Storyboard.SetTarget(_OpcityAnimation, _currentView);
                Storyboard.SetTargetProperty(_OpcityAnimation, new PropertyPath(Border.OpacityProperty));

                _currentViewStory.Children.Add(_OpcityAnimation);
                _currentViewStory.Children.Add(_currentViewActionAnimation);
                _currentViewStory.FillBehavior = FillBehavior.Stop;
                _currentViewStory.Completed += new EventHandler(_TransferControlStoryLeave_Completed);
                this.FileListControl.BeginStoryboard(_currentViewStory, HandoffBehavior.SnapshotAndReplace, true);
            }

        }

        void _TransferControlStoryLeave_Completed(object sender, EventArgs e)
        {
            this.BtnRightNext.IsEnabled = true;
            contentGrid.Background = null;
            this.contentGrid.Content = null;
        }
        /// <summary>
        /// Shows MainGrid, animating its margin from one value to the other and fading it in over
        /// 0.4 seconds. HoldEnd keeps the final margin and opacity.
        /// </summary>
        private void ShowGridControlAnimation(Thickness from, Thickness to, TimeSpan time)
        {
            var view = this.FindName("MainGrid");
            if (view is Grid)
            {
                Grid _currentView = view as Grid;
                _currentView.Visibility = Visibility.Visible;
                Storyboard _currentViewStory = new Storyboard();
                ThicknessAnimation _currentViewActionAnimation = new ThicknessAnimation();
                _currentViewActionAnimation.From = from;
                _currentViewActionAnimation.To = to;
                _currentViewActionAnimation.Duration = time;
                Storyboard.SetTarget(_currentViewActionAnimation, _currentView);
                Storyboard.SetTargetProperty(_currentViewActionAnimation, new PropertyPath(Grid.MarginProperty));

                DoubleAnimation _OpcityAnimation = new DoubleAnimation();
                _OpcityAnimation.From = 0;
                _OpcityAnimation.To = 1;
                _OpcityAnimation.Duration = TimeSpan.FromSeconds(0.4);
                Storyboard.SetTarget(_OpcityAnimation, _currentView);
                Storyboard.SetTargetProperty(_OpcityAnimation, new PropertyPath(Grid.OpacityProperty));

                _currentViewStory.Children.Add(_OpcityAnimation);
                _currentViewStory.Children.Add(_currentViewActionAnimation);
                _currentViewStory.FillBehavior = FillBehavior.HoldEnd;
                this.FileListControl.BeginStoryboard(_currentViewStory, HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        /// <summary>
        /// With _isEnter set, the panel fades in over 0.4 seconds; otherwise it fades out over one
        /// second. The margin uses the given time. HoldEnd keeps the end state, and on completion
        /// the list's scroll bar returns to Auto.
        /// </summary>
        private void ShowFileListControlAnimation(Thickness from, Thickness to, TimeSpan time, bool _isEnter = false)
        {
            var view = this.FindName("FileListControl");
            if (view is Border)
            {
                Border _currentView = view as Border;
                _currentView.Visibility = Visibility.Visible;

                Storyboard _currentViewStory = new Storyboard();

                ThicknessAnimation _currentViewActionAnimation = new ThicknessAnimation();
                _currentViewActionAnimation.From = from;
                _currentViewActionAnimation.To = to;
                _currentViewActionAnimation.Duration = time;
                Storyboard.SetTarget(_currentViewActionAnimation, _currentView);
                Storyboard.SetTargetProperty(_currentViewActionAnimation, new PropertyPath(Border.MarginProperty));

                DoubleAnimation _OpcityAnimation = new DoubleAnimation();
                if (_isEnter)
                {
                    _OpcityAnimation.From = 0;
                    _OpcityAnimation.To = 1;
                    _OpcityAnimation.Duration = TimeSpan.FromSeconds(0.4);
                }
                else
                {
                    _OpcityAnimation.From = 1;
                    _OpcityAnimation.To = 0;
                    _OpcityAnimation.Duration = TimeSpan.FromSeconds(1);
                }
                Storyboard.SetTarget(_OpcityAnimation, _currentView);
                Storyboard.SetTargetProperty(_OpcityAnimation, new PropertyPath(Border.OpacityProperty));

                _currentViewStory.Children.Add(_OpcityAnimation);
                _currentViewStory.Children.Add(_currentViewActionAnimation);
                _currentViewStory.FillBehavior = FillBehavior.HoldEnd;
                _currentViewStory.Completed += new EventHandler(_FileListControlStoryLeave_Completed);
                this.FileListControl.BeginStoryboard(_currentViewStory, HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        void _FileListControlStoryLeave_Completed(object sender, EventArgs e)
        {
            // Takes the first ScrollViewer found inside allContentList. If there is none, nothing
            // changes.
            ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(this.allContentList);
            if (scrollViewer != null)
            {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// IsSelectAll false means uncheck: true and null items become false. IsSelectAll true or
        /// null means check: false items become true and null items stay null. Example: IsSelectAll
        /// false with [true, null, false] gives all false; IsSelectAll true with the same items
        /// gives [true, null, true].
        /// </summary>
        private void SellectAll_Click(object sender, RoutedEventArgs e)
        {
            AddAndroidContentViewModel viewModel = this.DataContext as AddAndroidContentViewModel;
            if (viewModel != null && viewModel.AddContentItems != null)
            {
                // Works on a copied list, so changes to AddContentItems during the loop do not
                // break iteration.
                List<AddContentItemsModel> ContentList = viewModel.AddContentItems.ToList();
                bool _checked = viewModel.IsSelectAll != true && viewModel.IsSelectAll != null ? false : true;

                for (int i = 0; i < ContentList.Count; i++)
                {
                    if (_checked == false)
                    {
                        if (ContentList[i].IsChecked != true && ContentList[i].IsChecked != null)
                            continue;
                        ContentList[i].IsChecked = false;
                    }
                    else
                    {
                        if (ContentList[i].IsChecked == false)
                            ContentList[i].IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Exactly one of the back and close panels is visible: close when isCloseBtn is true, back
        /// otherwise.
        /// </summary>
        public void SetBtnVisibility(bool isCloseBtn)
        {
            Btn_Back_Panel.Visibility = isCloseBtn ? Visibility.Collapsed : Visibility.Visible;
            Btn_Close_Panel.Visibility = isCloseBtn ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #endregion
    }
}
