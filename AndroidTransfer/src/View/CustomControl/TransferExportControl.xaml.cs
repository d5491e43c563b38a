/*
 * Runs the screen shown while files move between a device and the PC: a countdown or limit panel
 * first for unregistered users, then a sliding transfer panel that hosts a progress control and a
 * rotating transfer animation. On load, a registered copy goes straight to the slide-in. Otherwise
 * a HarassmentControl is shown, and either its register-complete event or a click on BtnRightNext
 * triggers the same slide. When the slide ends, StartTransferContent hands this control to
 * whichever of three view models is the DataContext and starts its work. That view model can later
 * call back into the public animation methods to show waiting, slowing or completion.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.View.CustomControl.Animation;
using AndroidTransfer.View.CustomControl.ProgressControl;
using AndroidTransfer.View.ViewControl.BuyOptimize.First;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToolsHelper.SysLog;


namespace AndroidTransfer.View.CustomControl {
    /// <summary>
    /// TransferExportControl.xaml 的交互逻辑
    /// </summary>
    public partial class TransferExportControl : UserControl {
        #region Fields

        /// <summary>
        /// Backing store for IsAnimation. It is set only by StartWaitAnimation and
        /// StopWaitAnimation.
        /// </summary>
        private bool _isAnimation;
        private Storyboard _moveStoryboard;
        private Storyboard _moveRightStoryboard;
        /// <summary>
        /// A single animation instance that is reused for every countdown tick, so its Completed
        /// handler must be attached only once and detached when the countdown ends.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        private Storyboard _freeTryStoryboard;
        /// <summary>
        /// The animation control currently placed in animationControl. PrepareAnimation sets it,
        /// and CreateNewCompleteControl clears it once its slide finishes. The speed and stop
        /// methods do nothing when it is null.
        /// </summary>
        private UserControl commonAnimation;
        /// <summary>
        /// Image handed to the animation when no menu item was supplied. The parameterless
        /// constructor leaves it as the empty string.
        /// </summary>
        private string imagePath = "";
        /// <summary>
        /// When set, it limits disconnect handling to this device's serial number and picks the
        /// music animation or the end image.
        /// </summary>
        private MenuItemModel menuItem;
        private Storyboard _opacityStoryboard;
        private Storyboard _leftSlideStoryboard;
        /// <summary>
        /// Number of one-second countdown ticks. With 10, the counter text shows 9, 8 … 0, so the
        /// cancel button stays disabled for about ten seconds.
        /// </summary>
        private int _limitCount = 10;

        #endregion

        #region Constructors

        /// <summary>
        /// Each constructor disables the main window's skin menu and page buttons before building
        /// the XAML, then installs the default progress control.
        /// </summary>
        public TransferExportControl() {
            DisableHomePageBtn();
            InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// Keeps the menu item, which later filters device disconnects and selects the animation
        /// and its end image.
        /// </summary>
        public TransferExportControl(MenuItemModel menuItemModel) {
            menuItem = menuItemModel;
            DisableHomePageBtn();
            InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// Keeps an end image path for the animation when no menu item exists.
        /// </summary>
        public TransferExportControl(string imgPath) {
            imagePath = imgPath;
            DisableHomePageBtn();
            InitializeComponent();
            InitSkinProgress();
        }

        #endregion

        #region Properties

        /// <summary>
        /// 动画是否已经完成
        /// </summary>
        public bool IsAnimation {
            get {
                return _isAnimation;
            }
            set {
                _isAnimation = value;
            }
        }
        #endregion

        #region 进度条
        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void InitSkinProgress() {
            // StartWaitAnimation and StopWaitAnimation find their methods by name on whatever
            // object sits in ProgressControl.Content, so a replacement progress control needs
            // methods with the same names.
            ProgressControl.Content = new CommonProgress();
        }
        #endregion

        #region Methods

        /// <summary>
        /// 加载界面后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Called through Dispatcher.Invoke. Because Loaded already runs on the UI thread, the
            // image is set synchronously before the rest of this handler runs.
            LoadFreeTryImage();
            ProgramValidTools tools = ProgramValidTools.getInstance();
            // Subscribed on every load and never removed in this class.
            RadioNotification.getInstence().DisconnectDeviceEvent += radioNotification_DisconnectDeviceEvent;
            TransferPanel.Opacity = 0;
            // Registered users skip the limit panel. OnRightNextMethod then slides the panel in
            // and starts the transfer once the slide ends.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister) {
                OnRightNextMethod();
                return;
            }
            // Pushes the panel one full width to the right. OnRightNextMethod later animates the
            // margin back to 0 so that the panel slides in from the right.
            TransferPanel.Margin = new Thickness(TransferPanel.ActualWidth, 0, 0, 0); //Grid在Home页行首，暂时只能通过这种方式来显示。
            // Marks on the active view model that the limit panel is showing. btnCancel_Click
            // reads this flag to decide between leaving and asking to stop.
            if (this.DataContext is ExportViewModel) {
                (this.DataContext as ExportViewModel).IsLimitWinOcurd = true;
            } else if (this.DataContext is ImportViewModel) {
                (this.DataContext as ImportViewModel).IsLimitWinOcurd = true;
            } else if (this.DataContext is ImportSystemFileViewModel) {
                (this.DataContext as ImportSystemFileViewModel).IsLimitWinOcurd = true;
            }
            // The limit panel is built and shown in every unregistered case. Only the countdown
            // below depends on the register-window check.
            var harmassmentVM = new HarassmentViewModel(TimingEnum.PrepareT);
            var limitControl = new HarassmentControl(false);
            limitControl.RegisterCompleteEvent += harassmentControl_RegisterCompleteEvent;
            limitControl.DataContext = harmassmentVM;
            LimitControl.Content = limitControl;
            LimitControl.Visibility = Visibility.Visible;
            // With the old-style prompt active, cancel is locked while the circular ten-tick
            // countdown runs. OnCircleRoundAnimation_Completed unlocks it when the count reaches
            // 0.
            if (tools.OpenRegisterWindow(TimingEnum.PrepareT) && !ProgramCaches.isUseNewHarassment) {
                btnCancel.IsEnabled = false;
                CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            } else {
                btnCancel.IsEnabled = true;
            }
        }
        /// <summary>
        /// Leaves the screen when a device disconnects, but only if no transfer is in progress. An
        /// empty serial is ignored. When a menu item is known, disconnects from any other device
        /// are also ignored.
        /// </summary>
        private void radioNotification_DisconnectDeviceEvent(string serialNumber) {
            if (String.IsNullOrEmpty(serialNumber)) {
                return;
            }
            if (menuItem != null && menuItem.SerialNo != serialNumber) //排除不同的设备
            {
                return;
            }
            if (Application.Current == null) {
                return;
            }
            // The event may be raised off the UI thread, so the view-model navigation is
            // marshalled to the dispatcher.
            Application.Current.Dispatcher.Invoke(() => {
                if (!ProgramCaches.getInstence().IsTransfering) {
                    LogMessager.WriteInfo("TranferExportConrol radioNotification_DisconnectDeviceEvent method.");
                    if (this.DataContext is ExportViewModel) {
                        (this.DataContext as ExportViewModel).OnBackViewCommand();
                    } else if (this.DataContext is ImportViewModel) {
                        (this.DataContext as ImportViewModel).OnBackViewCommand();
                    } else if (this.DataContext is ImportSystemFileViewModel) {
                        (this.DataContext as ImportSystemFileViewModel).OnBackViewCommand();
                    }
                }
            });
        }

        /// <summary>
        /// 开始等待状态的动画
        /// </summary>
        public void StartWaitAnimation() {
            // Both wait methods do nothing when ProgressControl has no content. IsAnimation
            // changes only when a progress control exists.
            var progressControl = ProgressControl.Content;
            if (progressControl != null) {
                IsAnimation = true;
                // Resolved by reflection, so any content type that has a public StartWaitAnimation
                // method works.
                progressControl.GetType().GetMethod("StartWaitAnimation").Invoke(progressControl, null);
            }
        }

        /// <summary>
        /// 停止等待状态的动画
        /// </summary>
        public void StopWaitAnimation() {
            var progressControl = ProgressControl.Content;
            if (progressControl != null) {
                IsAnimation = false;
                progressControl.GetType().GetMethod("StopWaitAnimation").Invoke(progressControl, null);
            }
        }

        /// <summary>
        /// disable主页滚动按钮
        /// </summary>
        private static void DisableHomePageBtn() {
            // Static, and runs before InitializeComponent, so it touches only the main window's
            // view model and none of this control's elements. If that view model is not yet
            // cached, nothing happens.
            var viewModel = ProgramCaches.getInstence().MainWindowVM;
            if (viewModel != null) {
                viewModel.IsSkinMenuEnabled = false;
                viewModel.IsPageBtnEnable = false;
            }
        }

        /// <summary>
        /// Chooses the localized free-trial image by checking the culture name for substrings in a
        /// fixed order, and the first match wins. For example, "fr-FR" picks FreeTryFRImg, and a
        /// culture matching none of the codes falls back to FreeTryENImg.
        /// </summary>
        private void LoadFreeTryImage() {
            if (Application.Current == null) {
                return;
            }
            Application.Current.Dispatcher.Invoke(() => {
                var cultureName = LanguageResManager.Culture;
                // The resource values are passed to the Uri(string) constructor, which accepts
                // only absolute URIs, so each resource must hold one.
                if (cultureName.Contains("ja")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                } else if (cultureName.Contains("fr")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                } else if (cultureName.Contains("de")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                } else if (cultureName.Contains("ar")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                } else if (cultureName.Contains("zh")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                } else if (cultureName.Contains("es")) {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                } else {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            });
        }

        /// <summary>
        /// Raised by the HarassmentControl when registration finishes. It clears the limit flag so
        /// that a later cancel asks before stopping, then runs the same slide-in and start as the
        /// next button.
        /// </summary>
        void harassmentControl_RegisterCompleteEvent() {
            if (this.DataContext is ExportViewModel) {
                (this.DataContext as ExportViewModel).IsLimitWinOcurd = false;
            } else if (this.DataContext is ImportViewModel) {
                (this.DataContext as ImportViewModel).IsLimitWinOcurd = false;
            } else if (this.DataContext is ImportSystemFileViewModel) {
                (this.DataContext as ImportSystemFileViewModel).IsLimitWinOcurd = false;
            }
            OnRightNextMethod();
        }

        /// <summary>
        /// One pass fills the circle from 0 to 100 percent in one second.
        /// OnCircleRoundAnimation_Completed restarts the same animation until _limitCount reaches
        /// 0.
        /// </summary>
        private void OpenWaitNumber() {
            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = System.TimeSpan.FromSeconds(1);
            // Stop lets Percentage snap back to its base value after each pass, so every restart
            // begins with an empty circle.
            _circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            // Attached once here and removed when the count ends, because the animation object is
            // reused for each tick.
            _circleRoundAnimation.Completed += OnCircleRoundAnimation_Completed;
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// Each finished pass lowers the count and shows it. After the tenth pass (count 0), cancel
        /// is re-enabled and the circle panel is hidden.
        /// </summary>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e) {
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0) {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            } else {
                btnCancel.IsEnabled = true;
                _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;

                // If free items and free days both remain, the free-trial image fades in and the
                // bouncing next button appears. Otherwise both the circle and the next button are
                // hidden, which leaves the limit panel for the user.
                if (ProgramValidTools.getInstance().FreeItems > 0 && ProgramValidTools.getInstance().FreeDays > 0) {
                    displayFreeTryAnimation();
                    CirularPanel.Visibility = Visibility.Collapsed;
                    BtnRightNext.Visibility = Visibility.Visible;
                    StartMoveRightButton();
                } else {
                    CirularPanel.Visibility = Visibility.Collapsed;
                    BtnRightNext.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Fades freetryImg to full opacity over 0.4 s, starting from its current opacity because
        /// no From value is given.
        /// </summary>
        private void displayFreeTryAnimation() {
            _freeTryStoryboard = new Storyboard();
            var animation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(animation, freetryImg);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            _freeTryStoryboard.Children.Add(animation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            // Because of Stop, the animated opacity would drop back when the storyboard ends. The
            // Completed handler therefore sets Opacity to 1 directly.
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            // Passing true makes the storyboard controllable, which the Stop and Remove calls in
            // the Completed handler rely on.
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Detaches the handler, stops and removes the storyboard from the image, and drops the
        /// field so the cleanup runs only once. It then fixes the final opacity as a local value.
        /// </summary>
        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e) {
            if (_freeTryStoryboard != null) {
                _freeTryStoryboard.Completed -= OnFreeTryStoryboard_Completed;
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1;
            }
        }

        /// <summary>
        /// 准备动画完成类
        /// </summary>
        private void PrepareAnimation() {
            // Music items always get the music animation and leave the shared rotation seed
            // untouched.
            if (menuItem != null && menuItem.ItemCategory == MenuItemCategory.Music) {
                commonAnimation = new MusicAnimationControl();
            } else {
                var programCaches = ProgramCaches.getInstence();
                // The seed lives in ProgramCaches, so consecutive transfer screens cycle through
                // common, car and boat animations. For example, a seed of 2 picks boat and becomes
                // 3, which the next screen resets to 0 and so picks common.
                if (programCaches.AnimationSeed > 2)
                    programCaches.AnimationSeed = 0;
                if (menuItem != null) {
                    switch (programCaches.AnimationSeed) {
                        case 0:
                            commonAnimation = new CommonAnimationControl(menuItem.ImagePath);
                            break;
                        case 1:
                            commonAnimation = CreateCarAnimationControl(menuItem.ImagePath);
                            break;
                        case 2:
                            commonAnimation = CreateBoatAnimationControl(menuItem.ImagePath);
                            break;
                    }
                } else {
                    switch (programCaches.AnimationSeed) {
                        case 0:
                            commonAnimation = new CommonAnimationControl(imagePath);
                            break;
                        case 1:
                            commonAnimation = CreateCarAnimationControl(imagePath);
                            break;
                        case 2:
                            commonAnimation = CreateBoatAnimationControl(imagePath);
                            break;
                    }
                }
                // Advanced after use, so the next screen shows the next animation in the cycle.
                programCaches.AnimationSeed++;
            }
            animationControl.Content = commonAnimation;
        }

        /// <summary>
        /// With a "thanksgiving" skin assembly, the car animation is loaded from that assembly's
        /// XAML and given its end image by reflection. Any exception is logged and the built-in
        /// CarAnimationControl is used instead.
        /// </summary>
        private UserControl CreateCarAnimationControl(string endImgPath) {
            UserControl userControl = null;
            if (SkinManager.CurrAssemblyName.Contains("thanksgiving")) {
                try {
                    object resource = Application.LoadComponent(new Uri(String.Format("/{0};component/View/CustomControl/Animation/CarAnimationControl.xaml", SkinManager.CurrAssemblyName), UriKind.Relative));
                    if (resource is UserControl) {
                        userControl = resource as UserControl;
                        userControl.GetType().GetMethod("SetCarEndImage").Invoke(userControl, new object[] { endImgPath });
                    }
                } catch (Exception ex) {
                    LogMessager.WriteInfo("Create CarAnimation Failed,message: " + ex.Message);
                    userControl = new CarAnimationControl(endImgPath);
                }
            }
            // Also covers the cases where the skin name does not match or the loaded resource is
            // not a UserControl.
            if (userControl == null) {
                userControl = new CarAnimationControl(endImgPath);
            }
            return userControl;
        }

        /// <summary>
        /// Works like CreateCarAnimationControl, but loads the boat XAML and calls SetBoatEndImage,
        /// with BoatAnimationControl as the fallback.
        /// </summary>
        private UserControl CreateBoatAnimationControl(string endImgPath) {
            UserControl userControl = null;
            if (SkinManager.CurrAssemblyName.Contains("thanksgiving")) {
                try {
                    object resource = Application.LoadComponent(new Uri(String.Format("/{0};component/View/CustomControl/Animation/BoatAnimationControl.xaml", SkinManager.CurrAssemblyName), UriKind.Relative));
                    if (resource is UserControl) {
                        userControl = resource as UserControl;
                        userControl.GetType().GetMethod("SetBoatEndImage").Invoke(userControl, new object[] { endImgPath });
                    }
                } catch (Exception ex) {
                    LogMessager.WriteInfo("Create CarAnimation Failed,message: " + ex.Message);
                    userControl = new BoatAnimationControl(endImgPath);
                }
            }
            if (userControl == null) {
                userControl = new BoatAnimationControl(endImgPath);
            }
            return userControl;
        }
        /// <summary>
        ///导出文件操作
        /// </summary>
        public void StartTransferContent() {
            // Gives the active view model a reference to this control before starting it. Export
            // view models branch on commandOperation: AddToPC exports files, and any other
            // operation runs StartToiTunesFiles.
            if (this.DataContext is ExportViewModel) {
                ExportViewModel viewModel = this.DataContext as ExportViewModel;
                viewModel.ExprotControl = this;
                if (viewModel.commandOperation == CommandType.AddToPC) {
                    viewModel.StartExportFiles();
                } else {
                    viewModel.StartToiTunesFiles();
                }
            } else if (this.DataContext is ImportViewModel) {
                ImportViewModel viewModel = this.DataContext as ImportViewModel;
                viewModel.ExprotControl = this;
                viewModel.StartProgress();
            } else if (this.DataContext is ImportSystemFileViewModel) {
                ImportSystemFileViewModel viewModel = this.DataContext as ImportSystemFileViewModel;
                viewModel.ExprotControl = this;
                viewModel.StartProgress();
            }
        }

        /// <summary>
        /// Acts only when the current animation's type name contains "CarAnimation", which covers
        /// both the built-in car control and a skin-loaded one.
        /// </summary>
        public void SpeedReductionAnimation() {
            if (commonAnimation == null) {
                return;
            }
            Type animaitonControlType = commonAnimation.GetType();
            // Other animation types have no speed-reduction step, so they are left alone.
            if (!animaitonControlType.Name.Contains("CarAnimation")) {
                return;
            }
            var invokeResult = false;
            try {
                animaitonControlType.GetMethod("SetSpeedReduction").Invoke(commonAnimation, null);
                invokeResult = true;
            } catch (Exception e) {
                invokeResult = false;
                LogMessager.WriteInfo("Invoke TransitionToCompleted Method Exception:" + e.Message);
            }
            // The direct call is a fallback used only when the reflective call threw. A successful
            // invoke is never repeated.
            if (!invokeResult && commonAnimation is CarAnimationControl) {
                (commonAnimation as CarAnimationControl).SetSpeedReduction();
            }
        }

        /// <summary>
        /// 停止动画
        /// </summary>
        public void StopAnimationContorl() {
            // With the new-style prompt and an unregistered copy, the completion panel slides in
            // first. The current animation is still asked to finish below, because commonAnimation
            // is cleared only when that slide ends 500 ms later.
            if (ProgramCaches.isUseNewHarassment) {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister) {
                    CreateNewCompleteControl();
                }
            }
            // Built-in animation types are called directly. An unknown type from a "christmas" or
            // "thanksgiving" skin is called by reflection, and a failure is only logged.
            if (commonAnimation is CommonAnimationControl) {
                (commonAnimation as CommonAnimationControl).TransitionToComplete();
            } else if (commonAnimation is MusicAnimationControl) {
                (commonAnimation as MusicAnimationControl).TransitionToComplete();
            } else if (commonAnimation is CarAnimationControl) {
                (commonAnimation as CarAnimationControl).TransitionToComplete();
            } else if (commonAnimation is BoatAnimationControl) {
                (commonAnimation as BoatAnimationControl).TransitionToComplete();
            } else if (SkinManager.CurrAssemblyName.Contains("christmas") || SkinManager.CurrAssemblyName.Contains("thanksgiving")) {
                // Reflection failures are logged and swallowed, so a skin animation without
                // TransitionToComplete leaves the animation running without crashing.
                try {
                    commonAnimation.GetType().GetMethod("TransitionToComplete").Invoke(commonAnimation, null);
                } catch (Exception e) {
                    LogMessager.WriteInfo("Invoke TransitionToCompleted Method Exception:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Slides the transfer panel out to the left while a new TransferCompleteControl slides in
        /// from the right, both in 500 ms.
        /// </summary>
        private void CreateNewCompleteControl() {
            var currentTranslate = new TranslateTransform();
            TransferPanel.RenderTransform = currentTranslate;
            UserControl userControl = null;
            userControl = new TransferCompleteControl();
            var newTranslate = new TranslateTransform();
            // For example, with a panel 800 wide, the new border starts at X = 800 and moves to 0
            // while the old panel moves from 0 to -800.
            newTranslate.X = P_AnimationPanel.ActualWidth;
            var gridPanel = new Border();
            gridPanel.Width = P_AnimationPanel.ActualWidth;
            gridPanel.Height = P_AnimationPanel.ActualHeight;
            gridPanel.RenderTransform = newTranslate;
            gridPanel.Child = userControl;
            P_AnimationPanel.Children.Add(gridPanel);

            var currentAni = new DoubleAnimation();
            // Starts from the transform's current X, which is 0 because a fresh TranslateTransform
            // was just assigned to the panel.
            currentAni.To = -P_AnimationPanel.ActualWidth;
            currentAni.Duration = TimeSpan.FromMilliseconds(500);
            // Once the old panel is off-screen, the animation is detached and forgotten, so later
            // StopAnimationContorl or SpeedReductionAnimation calls find no animation.
            currentAni.Completed += (a, b) => {
                animationControl.Content = null;
                commonAnimation = null;
            };
            currentTranslate.BeginAnimation(TranslateTransform.XProperty, currentAni);

            var newAni = new DoubleAnimation();
            newAni.To = 0;
            newAni.Duration = TimeSpan.FromMilliseconds(500);
            newTranslate.BeginAnimation(TranslateTransform.XProperty, newAni);
        }

        /// <summary>
        /// The same rules apply to all three view models. A finished transfer, or an unfinished one
        /// whose limit panel is still visible, simply goes back. Otherwise the transfer is paused
        /// and the user confirms.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            BrowserManager.SubmitUserBehiver(String.Empty, "Click to close ad annoy AnyTrans for Android", String.Empty, String.Empty);
            // Clears the shared flag before navigation.
            if (ProgramCaches.isStartControlLoaded) {
                ProgramCaches.isStartControlLoaded = false;
            }
            if (this.DataContext is ExportViewModel) {
                ExportViewModel obj = this.DataContext as ExportViewModel;
                // Completion is checked first, so a finished transfer goes back without any
                // prompt.
                if (obj.IsTransferComplete) {
                    obj.OnBackViewCommand();
                } else if (obj.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible) {
                    obj.OnBackViewCommand();
                } else {
                    // Paused before the blocking confirm dialog. Choosing Yes skips the transfer,
                    // and choosing No resumes it with StartCommand.
                    obj.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert)) {
                        obj.SkipCommand();
                    } else {
                        obj.StartCommand();
                    }
                }
            } else if (this.DataContext is ImportViewModel) {
                ImportViewModel obj = this.DataContext as ImportViewModel;
                if (obj.IsTransferComplete) {
                    obj.OnBackViewCommand();
                } else if (obj.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible) {
                    obj.OnBackViewCommand();
                } else {
                    obj.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert)) {
                        obj.SkipCommand();
                    } else {
                        obj.StartCommand();
                    }
                }
            } else if (this.DataContext is ImportSystemFileViewModel) {
                ImportSystemFileViewModel obj = this.DataContext as ImportSystemFileViewModel;
                if (obj.IsTransferComplete) {
                    obj.OnBackViewCommand();
                } else if (obj.IsLimitWinOcurd && LimitControl.Visibility == Visibility.Visible) {
                    obj.OnBackViewCommand();
                } else {
                    obj.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert)) {
                        obj.SkipCommand();
                    } else {
                        obj.StartCommand();
                    }
                }
            }
        }

        /// <summary>
        /// Hovering freezes the bouncing next button, and leaving resumes it. Both need the
        /// controllable storyboard started in StartMoveRightButton.
        /// </summary>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e) {
            if (_moveRightStoryboard != null) {
                _moveRightStoryboard.Pause(BtnRightNext);
            }
        }

        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e) {
            if (_moveRightStoryboard != null) {
                _moveRightStoryboard.Resume(BtnRightNext);
            }
        }

        /// <summary>
        /// Runs the same slide-in and start path as a registered user or a completed registration.
        /// </summary>
        private void BtnRightNext_Click(object sender, RoutedEventArgs e) {
            OnRightNextMethod();
        }

        /// <summary>
        /// Hides the limit panel at once and then fades its opacity to 0 over 0.1 s. At the same
        /// time it makes the transfer panel visible and eases its margin to 0 over one second. The
        /// transfer starts only after that slide finishes.
        /// </summary>
        private void OnRightNextMethod() {
            PrepareAnimation(); //显示界面第一个界面
            RightNextBorder.Visibility = Visibility.Collapsed;

            //先隐藏Limit界面，让其播放消失Grid的动画
            LimitControl.Visibility = Visibility.Collapsed;
            // A new storyboard is built on each call, so any earlier one held in this field is
            // simply replaced.
            _opacityStoryboard = new Storyboard();
            var opacityAnimation = new DoubleAnimationUsingKeyFrames();
            var easeDoubleKeyFrame = new EasingDoubleKeyFrame();
            easeDoubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            easeDoubleKeyFrame.Value = 0;
            var exponEase = new PowerEase { EasingMode = EasingMode.EaseOut };
            exponEase.Power = 3;
            easeDoubleKeyFrame.EasingFunction = exponEase;
            opacityAnimation.KeyFrames.Add(easeDoubleKeyFrame);

            Storyboard.SetTarget(opacityAnimation, LimitControl);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
            _opacityStoryboard.Children.Add(opacityAnimation);
            LimitControl.BeginStoryboard(_opacityStoryboard, HandoffBehavior.SnapshotAndReplace, true);

            //将第一个界面移动到跟Limit重合
            TransferPanel.Opacity = 1;
            // The margin animates from its current value, which is one panel width when the load
            // handler pushed it aside, down to 0 with a cubic ease-out.
            _leftSlideStoryboard = new Storyboard();
            var slideAnimation = new ThicknessAnimationUsingKeyFrames();
            var easeThicknessKeyFrame = new EasingThicknessKeyFrame();
            easeThicknessKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easeThicknessKeyFrame.Value = new Thickness(0);
            var leftExponEase = new PowerEase { EasingMode = EasingMode.EaseOut };
            leftExponEase.Power = 3;
            easeThicknessKeyFrame.EasingFunction = leftExponEase;
            slideAnimation.KeyFrames.Add(easeThicknessKeyFrame);

            Storyboard.SetTarget(slideAnimation, TransferPanel);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(MarginProperty));
            _leftSlideStoryboard.Children.Add(slideAnimation);
            _leftSlideStoryboard.Completed += OnLeftSlideStoryboard_Completed;
            // Controllable, with SnapshotAndReplace, so the slide takes over from any margin
            // animation already running on the panel.
            TransferPanel.BeginStoryboard(_leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e) {
            //完成动画执行导出操作
            _leftSlideStoryboard.Completed -= OnLeftSlideStoryboard_Completed;
            // The handler is removed before starting, so each slide starts the transfer exactly
            // once.
            StartTransferContent();
        }

        /// <summary>
        /// Removing the storyboard from BtnRightNext drops its animated margin. Clearing the field
        /// makes the hover handlers do nothing afterwards.
        /// </summary>
        public void CloseMoveRightButton() {
            if (_moveRightStoryboard != null) {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard.Remove(BtnRightNext);
                _moveRightStoryboard = null;
            }
        }

        /// <summary>
        /// The next button's right margin eases out to 20 over one second and then back, forever,
        /// which gives a continuous nudge toward it.
        /// </summary>
        public void StartMoveRightButton() {
            _moveRightStoryboard = new Storyboard();
            var slideAnimation = new ThicknessAnimationUsingKeyFrames();
            var easeKeyFrame = new EasingThicknessKeyFrame();
            easeKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easeKeyFrame.Value = new Thickness(0, 0, 20, 0);
            var exponEase = new PowerEase { EasingMode = EasingMode.EaseOut };
            exponEase.Power = 3;
            easeKeyFrame.EasingFunction = exponEase;
            slideAnimation.KeyFrames.Add(easeKeyFrame);

            Storyboard.SetTarget(slideAnimation, BtnRightNext);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(MarginProperty));
            // AutoReverse with Forever repetition gives the back-and-forth motion without a second
            // key frame.
            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(slideAnimation);
            // Controllable begin is required for the Pause, Resume and Remove calls that target
            // BtnRightNext.
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Closes the transfer view through the main window, if one is cached, passing false for
        /// both arguments.
        /// </summary>
        private void btnFreeTrial_Click(object sender, RoutedEventArgs e) {
            var mainWindow = ProgramCaches.getInstence().MainWindowObject;
            mainWindow?.CloseTransferControlView(false, false);
        }
        #endregion

    }
}
