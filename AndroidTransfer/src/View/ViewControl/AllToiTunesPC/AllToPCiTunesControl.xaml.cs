/*
 * Hosts a multi-step transfer flow inside one WPF control: views are added to contentGrid and,
 * when switching, slide in over one second while the previous view fades out and is then removed.
 * On load it registers itself with its AllToPCiTunesViewModel and disables the main window's page
 * and skin controls. It then shows either the export menu with a bouncing next button (registered)
 * or a HarassmentControl, where a ten-step circular countdown keeps cancel disabled. Cancel and
 * device-disconnect both lead to CloseTransferView, which clears the view model's caches and hands
 * control back to the main window. Storyboard fields carry animation state between the methods
 * that start them and the Completed handlers that stop, remove or null them.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.View.ViewControl.AllToiTunesPC
{
    /// <summary>
    /// AllToPCiTunesControl.xaml 的交互逻辑
    /// </summary>
    public partial class AllToPCiTunesControl : UserControl
    {
        /// <summary>
        /// Slide-in storyboard built by StartSwitchControlView; it is replaced on each switch, and
        /// OnLeftSlideStoryboard_Completed unsubscribes, stops and nulls it.
        /// </summary>
        private Storyboard _leftSlideStoryboard;
        /// <summary>
        /// Fade-out storyboard for the outgoing view; it stays null when a switch had no previous
        /// view.
        /// </summary>
        private Storyboard _opacityStoryboard;
        /// <summary>
        /// Fade-in for freetryImg, cleared again in OnFreeTryStoryboard_Completed.
        /// </summary>
        private Storyboard _freeTryStoryboard;
        /// <summary>
        /// Endlessly repeating nudge on BtnRightNext; the mouse handlers and CloseMoveRightButton
        /// check it for null before using it.
        /// </summary>
        private Storyboard _moveRightStoryboard;
        /// <summary>
        /// One instance is reused for every countdown tick, so the Completed handler is attached
        /// once in OpenWaitNumber and detached when the count reaches zero.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// Countdown start value: with 10 the label shows 9 down to 0 over about ten one-second
        /// sweeps.
        /// </summary>
        private int _limitCount = 10;

        public AllToPCiTunesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 进入下次View界面
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {            
            // The current view is taken to be child 0; on an empty grid it stays null and
            // StartSwitchControlView then skips the fade. If child 0 is not a ContentControl, the
            // method returns without adding anything.
            ContentControl oldConControl = null;
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
            {
                if (this.contentGrid.Children[0] is ContentControl)
                {
                    oldConControl = this.contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            ContentControl newControl = new ContentControl();
            newControl.HorizontalAlignment = HorizontalAlignment.Center;
            newControl.VerticalAlignment = VerticalAlignment.Top;
            // Uses the rendered ActualWidth/ActualHeight, while CreateBackContentControlToView
            // uses the Width/Height that UserControl_SizeChanged assigns.
            newControl.Width = transferPanel.ActualWidth;
            newControl.Height = transferPanel.ActualHeight;
            newControl.Content = userControl;
            if (isSwitch)
            {
                // A left margin equal to the width starts the view just off to the right; the
                // slide animates the margin to 0. For a width of 800 the margin goes from 800 to
                // 0, so the view moves in from the right.
                newControl.Margin = new Thickness(newControl.Width, 0, 0, 0);
            }
            // Appended after the old view, so index 0 stays the old view until the slide completes
            // and OnLeftSlideStoryboard_Completed removes it.
            this.contentGrid.Children.Add(newControl);

            // Without isSwitch no storyboard starts, so the new view appears in place with no
            // slide; EnterHarassmentView uses this path.
            if (isSwitch)
            {
                StartSwitchControlView(newControl, oldConControl);
            }
        }

        /// <summary>
        /// 返回上次View界面
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateBackContentControlToView(UserControl userControl)
        {
            // Same rule as the forward case: a non-ContentControl at index 0 aborts, and an empty
            // grid means there is nothing to fade.
            ContentControl oldConControl = null;
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
            {
                if (this.contentGrid.Children[0] is ContentControl)
                {
                    oldConControl = this.contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            ContentControl newControl = new ContentControl();
            newControl.HorizontalAlignment = HorizontalAlignment.Center;
            newControl.VerticalAlignment = VerticalAlignment.Top;
            // Width/Height here are the explicit values set by UserControl_SizeChanged.
            newControl.Width = transferPanel.Width;
            newControl.Height = transferPanel.Height;
            newControl.Content = userControl;
            // A negative left margin starts the view off to the left, so it slides in from the
            // left, the reverse of the forward switch. For a width of 800 the margin goes from
            // -800 to 0.
            newControl.Margin = new Thickness(-newControl.Width, 0, 0, 0);
            this.contentGrid.Children.Add(newControl);
            StartSwitchControlView(newControl, oldConControl);
        }

        /// <summary>
        /// 开始切换界面动画
        /// </summary>
        /// <param name="slideControl"></param>
        /// <param name="opacityControl"></param>
        private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            // The old view fades to opacity 0 in 0.1 s with a cubic (Power 3) ease-out, so it is
            // gone well before the one-second slide ends.
            if (opacityControl != null)
            {
                _opacityStoryboard = new Storyboard();
                DoubleAnimationUsingKeyFrames opacityDataAnimation = new DoubleAnimationUsingKeyFrames();
                EasingDoubleKeyFrame opacityFrame = new EasingDoubleKeyFrame();
                opacityFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
                opacityFrame.Value = 0;
                PowerEase opacityExponEase = new PowerEase() { EasingMode = EasingMode.EaseOut };
                opacityExponEase.Power = 3;
                opacityFrame.EasingFunction = opacityExponEase;
                opacityDataAnimation.KeyFrames.Add(opacityFrame);
                Storyboard.SetTarget(opacityDataAnimation, opacityControl);
                Storyboard.SetTargetProperty(opacityDataAnimation, new PropertyPath(ContentControl.OpacityProperty));
                _opacityStoryboard.Children.Add(opacityDataAnimation);
                // SnapshotAndReplace takes over any animation already running on the property; the
                // final true makes the storyboard controllable so it can later be stopped.
                opacityControl.BeginStoryboard(_opacityStoryboard, HandoffBehavior.SnapshotAndReplace, true);
            }


            // The incoming view's margin is animated to 0 over 1 s with a cubic ease-out,
            // whichever side it starts from.
            _leftSlideStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames marginAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame marginFrame = new EasingThicknessKeyFrame();
            marginFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            marginFrame.Value = new Thickness(0);
            PowerEase marginExponEase = new PowerEase() { EasingMode = EasingMode.EaseOut };
            marginExponEase.Power = 3;
            marginFrame.EasingFunction = marginExponEase;
            marginAnimation.KeyFrames.Add(marginFrame);
            Storyboard.SetTarget(marginAnimation, slideControl);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(ContentControl.MarginProperty));
            _leftSlideStoryboard.Children.Add(marginAnimation);
            // The Completed handler removes the old view, so the outgoing view stays in the grid
            // until this slide finishes.
            _leftSlideStoryboard.Completed += new EventHandler(OnLeftSlideStoryboard_Completed);
            slideControl.BeginStoryboard(_leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal when
            // their target and method match.
            _leftSlideStoryboard.Completed -= new EventHandler(OnLeftSlideStoryboard_Completed);
            _leftSlideStoryboard.Stop();
            _leftSlideStoryboard = null;
            if (_opacityStoryboard != null)
            {
                _opacityStoryboard.Stop();
                _opacityStoryboard = null;
            }

            // Only with at least two children is index 0 removed; after a switch index 0 is the
            // old view and index 1 the new one, so the new view becomes index 0.
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 1)
            {
                this.contentGrid.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// 开始右边按钮移动动画
        /// </summary>
        public void StartMoveRightButton()
        {
            // Animates the button's margin toward a 20-pixel right margin over 1 s. AutoReverse
            // plus Forever makes it swing out and back endlessly, with each round trip taking 2 s.
            _moveRightStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames marginAnimation = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame marginFrame = new EasingThicknessKeyFrame();
            marginFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            marginFrame.Value = new Thickness(0, 0, 20, 0);
            PowerEase marginExponEase = new PowerEase() { EasingMode = EasingMode.EaseOut };
            marginExponEase.Power = 3;
            marginFrame.EasingFunction = marginExponEase;
            marginAnimation.KeyFrames.Add(marginFrame);
            Storyboard.SetTarget(marginAnimation, this.BtnRightNext);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(ContentControl.MarginProperty));
            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(marginAnimation);
            // Controllable, so the mouse handlers can pause and resume it and CloseMoveRightButton
            // can remove it.
            this.BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void CloseMoveRightButton()
        {
            // Stop then Remove detaches the animation from BtnRightNext so its margin returns to
            // the base value; nulling the field makes the hover handlers do nothing afterwards.
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard.Remove(this.BtnRightNext);
                _moveRightStoryboard = null;
            }
        }

        /// <summary>
        /// Freezes the nudge while the pointer is over the button.
        /// </summary>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Pause(this.BtnRightNext);
            }
        }

        /// <summary>
        /// Continues the nudge from where it was paused once the pointer leaves.
        /// </summary>
        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Resume(this.BtnRightNext);
            }
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The click is reported through SubmitUserBehiver before anything else.
            Utilities.BrowserTool.BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");

            if (this.DataContext is AllToPCiTunesViewModel)
            {
                AllToPCiTunesViewModel vm = this.DataContext as AllToPCiTunesViewModel;
                // Closes at once when the transfer has finished or never started. Otherwise the
                // running export is paused while the user is asked whether to stop.
                if (vm.isAllToPCComplete || !vm.isAllToPCTransfering)
                {
                    this.CloseTransferView();
                }
                else
                {
                    if (vm._allExportingVM != null)
                    {
                        // Paused before the dialog so the export does not run while the user
                        // decides; Yes calls SkipCommand and No resumes it with StartCommand.
                        vm._allExportingVM.PauseCommand();
                        if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                        {
                            vm._allExportingVM.SkipCommand();
                        }
                        else
                        {
                            vm._allExportingVM.StartCommand();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 关闭传输界面切换回原始界面
        /// </summary>
        private void CloseTransferView()
        {
            // The view model's caches are cleared before the main window closes this view.
            if (this.DataContext is AllToPCiTunesViewModel)
            {
                ((AllToPCiTunesViewModel)this.DataContext).CleanCaches();
            }

            // The main window and its view model come from the ProgramCaches singleton; each is
            // null-checked, and page buttons disabled in UserControl_Loaded are re-enabled.
            ProgramCaches caches = ProgramCaches.getInstence();
            MainWindow mainWindow = caches.MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, false);
            }
            HomeMainViewModel mainVM = caches.MainWindowVM;
            if (mainVM != null)
            {
                mainVM.IsPageBtnEnable = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The free-try image is loaded up front so it is already set when the countdown may
            // fade it in.
            LoadFreeTryImage();
            // Listens for device removal so a disconnect can close the view when no transfer is
            // running.
            RadioNotification.getInstence().DisconnectDeviceEvent += radioNotification_DisconnectDeviceEvent;

            if (this.DataContext is AllToPCiTunesViewModel)
            {
                AllToPCiTunesViewModel vm = this.DataContext as AllToPCiTunesViewModel;
                // Lets the view model reach this control.
                vm.AllToPCiTunesView = this;
                HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                if(mainVM != null)
                {
                    // Skin menu and page buttons are locked while this view is open;
                    // CloseTransferView re-enables only the page buttons.
                    mainVM.IsSkinMenuEnabled = false;
                    mainVM.IsPageBtnEnable = false;
                }

                // Registered users get an enabled cancel button, the top panel, the export menu
                // and the bouncing next button; others get the collapsed top panel and the
                // HarassmentView path.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    btnCancel.IsEnabled = true;
                    this.topPanel.Visibility = Visibility.Visible;
                    vm.setupViewEnum = SetupViewEnum.SelectMenuView;
                    vm.LoadExportSelMenuView(false);
                    StartMoveRightButton();
                }
                else
                {
                    this.topPanel.Visibility = Visibility.Collapsed;
                    vm.setupViewEnum = SetupViewEnum.HarassmentView;
                    EnterHarassmentView();
                }
            }
        }

        public void EnterHarassmentView()
        {
            // The next button stays hidden until registration completes or the countdown finds
            // free items and days left.
            this.BtnRightNext.Visibility = Visibility.Collapsed;
            if (this.DataContext is AllToPCiTunesViewModel && 
                ((AllToPCiTunesViewModel)this.DataContext).AllExportType == AllExportTypeEnum.iTunes)
            {
                // This is set only for exports to iTunes, before the register window check runs.
                ProgramCaches.getInstence().TransferType = 5;
            }

            // The view model and control are both created for the PrepareT timing, and the
            // register-complete event is wired before the control is shown.
            HarassmentViewModel vm = new HarassmentViewModel(TimingEnum.PrepareT);
            HarassmentControl control = new HarassmentControl(false);
            control.RegisterCompleteEvent += harassmentControl_RegisterCompleteEvent;
            control.DataContext = vm;

            // When OpenRegisterWindow returns true, cancel stays disabled and the countdown circle
            // runs; otherwise cancel is usable at once.
            if (ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT))
            {
                this.btnCancel.IsEnabled = false;
                this.CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            }
            else
            {
                this.btnCancel.IsEnabled = true;
            }
            // Shown without a slide, replacing nothing visible.
            CreateNextContentControlToView(control, false);
        }

        private void harassmentControl_RegisterCompleteEvent()
        {
            // Reveals the next button only if registration actually took effect, then always asks
            // the view model to move forward.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                this.BtnRightNext.Visibility = Visibility.Visible;
            }

            if (this.DataContext is AllToPCiTunesViewModel)
            {
                ((AllToPCiTunesViewModel)this.DataContext).ForwordCommandMethod();
            }
        }

        private void OpenWaitNumber()
        {
            // One run sweeps the percentage from 0 to 100 in 1 s; FillBehavior.Stop lets the value
            // drop back so each restart begins from 0.
            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            _circleRoundAnimation.FillBehavior= FillBehavior.Stop;
            // Attached here and detached only when the count reaches zero, so each tick runs the
            // handler once.
            _circleRoundAnimation.Completed += new EventHandler(OnCircleRoundAnimation_Completed);
            this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            // Each sweep lowers the count and shows it. Starting at 10, the label reads 9 after
            // the first sweep and 0 after the tenth, and the animation is restarted nine times.
            this._limitCount--;
            this.TxtCountNumber.Text = this._limitCount.ToString();
            if (this._limitCount > 0)
            {
                this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                this.btnCancel.IsEnabled = true;
                _circleRoundAnimation.Completed -= new EventHandler(OnCircleRoundAnimation_Completed);

                // At zero cancel is enabled again. Only when both FreeItems and FreeDays are
                // positive is the free-try image faded in and the next button shown and animated;
                // otherwise the circle and the button are both hidden.
                if (ProgramValidTools.getInstance().FreeItems > 0 
                    && ProgramValidTools.getInstance().FreeDays > 0)
                {
                    this.displayFreeTryAnimation();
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
        }

        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            // An empty serial number cannot match a device, so it is ignored.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }

            // Without a current Application there is no dispatcher to run the check on.
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            // Invoke runs the check on the UI thread, where DataContext and the controls can be
            // accessed.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.DataContext is AllToPCiTunesViewModel)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("AllToPCiTunesViewModel radioNotification_DisconnectDeviceEvent method.");
                    // A disconnect during a running transfer does not close the view; otherwise
                    // only the device whose serial number matches the view model's deviceIPod
                    // closes it.
                    if (!ProgramCaches.getInstence().IsTransfering)
                    {
                        AllToPCiTunesViewModel m = this.DataContext as AllToPCiTunesViewModel;
                        if (m.deviceIPod != null && 
                            m.deviceIPod.DeviceInfo != null && 
                            m.deviceIPod.DeviceInfo.SerialNumber == serialNumber)
                        {
                            CloseTransferView();
                        }
                    }
                }
            }));
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new size is copied onto the panels and the grid, and the explicit Width/Height
            // set here are what CreateBackContentControlToView reads.
            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;

            this.transferPanel.Height = newHeight;
            this.transferPanel.Width = newWidth;

            this.topPanel.Width = newWidth;

            this.contentGrid.Height = newHeight;
            this.contentGrid.Width = newWidth;

            // Only child 0 is resized, so during a slide the incoming view at index 1 keeps the
            // size it was created with.
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
            {
                if (this.contentGrid.Children[0] is ContentControl)
                {
                    ContentControl control = this.contentGrid.Children[0] as ContentControl;
                    control.Width = newWidth;
                    control.Height = newHeight;
                }
            }
        }

        private void displayFreeTryAnimation()
        {
            _freeTryStoryboard = new Storyboard();
            // Animates opacity from its current value to 1 over 0.4 s. Because FillBehavior is
            // Stop, the value would revert at the end, so the completion handler sets Opacity to 1
            // directly.
            DoubleAnimation fadeinAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(fadeinAnimation, this.freetryImg);
            Storyboard.SetTargetProperty(fadeinAnimation, new PropertyPath(Image.OpacityProperty));
            _freeTryStoryboard.Children.Add(fadeinAnimation);
            _freeTryStoryboard.Completed += new EventHandler(OnFreeTryStoryboard_Completed);
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            this.freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            // The null check makes a repeated completion harmless once the storyboard has been
            // cleared.
            if(_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= new EventHandler(OnFreeTryStoryboard_Completed);
                _freeTryStoryboard.Stop(this.freetryImg);
                _freeTryStoryboard.Remove(this.freetryImg);
                _freeTryStoryboard = null;
                this.freetryImg.Opacity = 1;
            }
        }

        private void LoadFreeTryImage()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The culture string is checked by substring, in this order, and the first match
                // wins: for example "ja-JP" picks FreeTryJPImg and "es-ES" picks FreeTrySPImg.
                // Anything unmatched falls back to FreeTryENImg.
                string c = LanguageResManager.Culture;
                if (c.Contains("ja"))
                {
                    // Each resource value is passed to new Uri(string), which throws for text that
                    // is not an absolute URI.
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (c.Contains("fr"))
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (c.Contains("de"))
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if(c.Contains("ar"))
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if(c.Contains("zh"))
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else if(c.Contains("es"))
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else
                {
                    this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }    
    }
}
