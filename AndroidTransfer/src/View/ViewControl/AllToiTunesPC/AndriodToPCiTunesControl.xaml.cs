/*
 * Hosts a step-by-step transfer panel whose steps are user controls stacked in contentGrid. On
 * load this control registers itself with its view model, which then calls
 * CreateNextContentControlToView or CreateBackContentControlToView. The new step slides in from
 * the right or left over one second while the old step fades out in 100 ms, and the slide's
 * completion handler removes the old step at index 0. A repeating margin animation nudges the next
 * button until CloseMoveRightButton stops it, and it pauses while the mouse is over the button.
 * Cancel either closes the panel or pauses the running export and asks for confirmation, and a
 * device-disconnect subscription made on load closes the panel when the matching serial number is
 * reported.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.WindowViewModel;
using ToolsHelper.SysLog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.View.ViewControl.AllToiTunesPC
{
    /// <summary>
    /// AndriodToPCiTunesControl.xaml 的交互逻辑
    /// </summary>
    public partial class AndriodToPCiTunesControl : UserControl
    {
        /// <summary>
        /// Set by StartSwitchControlView and cleared in OnLeftSlideStoryboard_Completed; a non-null
        /// _opacityStoryboard there means an old step is still at index 0 and must be removed.
        /// </summary>
        private Storyboard _leftSlideStoryboard;
        private Storyboard _opacityStoryboard;
        private Storyboard _freeTryStoryboard;
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        private int _limitCount = 10;
        /// <summary>
        /// Non-null only while the next-button nudge runs; the mouse handlers and
        /// CloseMoveRightButton check it before using the storyboard.
        /// </summary>
        private Storyboard _moveRightStoryboard;
        public AndriodToPCiTunesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 创建界面
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            // Only the element at index 0 counts as the current step. If it is not a
            // ContentControl the method returns without adding anything, and an empty grid leaves
            // preControl null, so no fade-out runs.
            ContentControl preControl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    preControl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            //创建新的ContentControl
            var control = new ContentControl();
            control.HorizontalAlignment = HorizontalAlignment.Center;
            control.VerticalAlignment = VerticalAlignment.Top;
            // Uses the rendered size of transferPanel, which UserControl_SizeChanged keeps equal
            // to this control's size.
            control.Width = transferPanel.ActualWidth;
            control.Height = transferPanel.ActualHeight;
            control.Content = userControl;
            if (isSwitch)
            {
                // The step starts one full width to the right; for example, 800 wide gives
                // Margin.Left 800, which the slide eases to 0. Without isSwitch the step is added
                // at its final place, and the previous step is neither faded nor removed.
                control.Margin = new Thickness(control.Width, 0, 0, 0);
            }
            contentGrid.Children.Add(control);
            if (isSwitch)
            {
                StartSwitchControlView(control, preControl);
            }

        }

        /// <summary>
        /// 显示上一步界面
        /// </summary>
        /// <param name="userControl"></param>
        public void CreateBackContentControlToView(UserControl userControl)
        {
            ContentControl preControl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    preControl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            //创建新的ContentControl
            var control = new ContentControl();
            control.HorizontalAlignment = HorizontalAlignment.Center;
            control.VerticalAlignment = VerticalAlignment.Top;
            // Reads the Width and Height that UserControl_SizeChanged assigns to transferPanel,
            // not its rendered ActualWidth and ActualHeight.
            control.Width = transferPanel.Width;
            control.Height = transferPanel.Height;
            control.Content = userControl;
            // A negative left margin of one full width puts the previous step off to the left so
            // it slides in rightwards; the slide always runs here, with or without an old step.
            control.Margin = new Thickness(-control.Width, 0, 0, 0);
            contentGrid.Children.Add(control);
            StartSwitchControlView(control, preControl);
        }

        /// <summary>
        /// Fade and slide start together: the old control reaches opacity 0 after 100 ms while the
        /// new control's margin eases to zero over one second, and only the slide's Completed event
        /// drives cleanup.
        /// </summary>
        void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            if (opacityControl != null)
            {
                _opacityStoryboard = new Storyboard();
                var animation = new DoubleAnimationUsingKeyFrames();
                var doubleKeyFrame = new EasingDoubleKeyFrame();
                doubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 100));
                doubleKeyFrame.Value = 0.0;
                doubleKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
                animation.KeyFrames.Add(doubleKeyFrame);
                Storyboard.SetTarget(animation, opacityControl);
                Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
                _opacityStoryboard.Children.Add(animation);
                opacityControl.BeginStoryboard(_opacityStoryboard, HandoffBehavior.SnapshotAndReplace, true);
            }
            _leftSlideStoryboard = new Storyboard();
            var leftAnimation = new ThicknessAnimationUsingKeyFrames();
            var leftDoubleKeyFrame = new EasingThicknessKeyFrame();
            leftDoubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 1));
            leftDoubleKeyFrame.Value = new Thickness(0, 0, 0, 0);
            leftDoubleKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
            leftAnimation.KeyFrames.Add(leftDoubleKeyFrame);
            Storyboard.SetTarget(leftAnimation, slideControl);
            Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(MarginProperty));
            _leftSlideStoryboard.Children.Add(leftAnimation);
            // Each switch builds a new storyboard, so the handler is attached once per instance
            // and detached when it completes.
            _leftSlideStoryboard.Completed += OnLeftSlideStoryboard_Completed;
            slideControl.BeginStoryboard(_leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// When an old step was faded, it sits at index 0 ahead of the new one, so RemoveAt(0)
        /// drops it and leaves the new step first for the next switch. With no old step, nothing is
        /// removed.
        /// </summary>
        void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            _leftSlideStoryboard.Completed -= OnLeftSlideStoryboard_Completed;
            _leftSlideStoryboard.Stop();
            _leftSlideStoryboard = null;
            if (_opacityStoryboard != null)
            {
                _opacityStoryboard.Stop();
                _opacityStoryboard = null;
                if (contentGrid.Children != null && contentGrid.Children.Count > 0)
                {
                    contentGrid.Children.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Eases BtnRightNext's right margin to 20 over one second, auto-reversing and repeating
        /// forever, so the button moves back and forth until CloseMoveRightButton runs.
        /// </summary>
        public void StartMoveRightButton()
        {
            _moveRightStoryboard = new Storyboard();
            var animation = new ThicknessAnimationUsingKeyFrames();
            var doubleKeyFrame = new EasingThicknessKeyFrame();
            doubleKeyFrame.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 1));
            doubleKeyFrame.Value = new Thickness(0, 0, 20, 0);
            doubleKeyFrame.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };

            animation.KeyFrames.Add(doubleKeyFrame);
            Storyboard.SetTarget(animation, BtnRightNext);
            Storyboard.SetTargetProperty(animation, new PropertyPath(MarginProperty));
            _moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(animation);
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void CloseMoveRightButton()
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                // Remove takes the element because the storyboard was begun on BtnRightNext as
                // controllable; Pause and Resume below rely on the same thing.
                _moveRightStoryboard.Remove(BtnRightNext);
                _moveRightStoryboard = null;
            }
        }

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
        /// <summary>
        /// Reports the click through BrowserManager first. If the transfer is complete or not
        /// running, the panel closes at once. Otherwise the export is paused while the confirmation
        /// window is open, then skipped if the window returns true or started again if it returns
        /// false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");
            if (this.DataContext is AndriodToPCiTunesViewModel)
            {
                AndriodToPCiTunesViewModel iyViewVM = this.DataContext as AndriodToPCiTunesViewModel;
                if (iyViewVM.isAllToPCComplete || !iyViewVM.isAllToPCTransfering)
                {
                    CloseTransferView();
                    return;
                }
                if (iyViewVM._allExportingVM != null)
                {
                    iyViewVM._allExportingVM.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        iyViewVM._allExportingVM.SkipCommand();
                    }
                    else
                    {
                        iyViewVM._allExportingVM.StartCommand();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the view model's caches, then has the main window remove this view, then
        /// re-enables the page buttons disabled on load; each step is skipped when its object is
        /// missing.
        /// </summary>
        private void CloseTransferView()
        {
            if (this.DataContext is AllToPCiTunesViewModel)
            {
                ((AllToPCiTunesViewModel)this.DataContext).CleanCaches();
            }
            ProgramCaches caches = ProgramCaches.getInstence();
            MainWindow mainWindow = caches.MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.CloseTransferControlView(false, false);
            }

            HomeMainViewModel _mainwindowVM = caches.MainWindowVM;
            if (_mainwindowVM != null)
            {
                _mainwindowVM.IsPageBtnEnable = true;
            }
        }

        /// <summary>
        /// Sets up the first step: the view model gets a reference to this control, the skin menu
        /// and page buttons are disabled until CloseTransferView, the view model is set to
        /// SelectMenuView and asked to load its menu, and the next-button nudge starts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFreeTryImage();
            RadioNotification.getInstence().DisconnectDeviceEvent += new RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);
            if (this.DataContext is AndriodToPCiTunesViewModel)
            {
                ((AndriodToPCiTunesViewModel)this.DataContext).AllToPCiTunesView = this;
                HomeMainViewModel _mainwindowVM = ProgramCaches.getInstence().MainWindowVM;
                if (_mainwindowVM != null)
                {
                    _mainwindowVM.IsSkinMenuEnabled = false;
                    _mainwindowVM.IsPageBtnEnable = false;
                }
                btnCancel.IsEnabled = true;
                this.topPanel.Visibility = Visibility.Visible;
                ((AndriodToPCiTunesViewModel)this.DataContext).setupViewEnum = SetupViewEnum.SelectMenuView;
                ((AndriodToPCiTunesViewModel)this.DataContext).LoadExportSelMenuView(false);
                StartMoveRightButton();
            }
        }
        /// <summary>
        /// Empty serials and a missing Application are ignored, and the work is run through
        /// Dispatcher.Invoke before DataContext is touched. The panel closes only when the view
        /// model's device serial equals the reported one, so other devices disconnecting leave it
        /// open.
        /// </summary>
        void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (this.DataContext is AllToPCiTunesViewModel)
                {
                    LogMessager.WriteInfo("AllToPCiTunesViewModel radioNotification_DisconnectDeviceEvent method.");
                    AllToPCiTunesViewModel iyViewVM = this.DataContext as AllToPCiTunesViewModel;
                    if (iyViewVM != null && iyViewVM.deviceIPod != null && iyViewVM.deviceIPod.DeviceInfo.SerialNumber == serialNumber)
                    {
                        CloseTransferView();
                    }
                }
            }));
        }
        /// <summary>
        /// Keeps the panel, top bar, grid and the step at index 0 matching the new size; steps at
        /// higher indexes keep the size they were created with.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            transferPanel.Height = height;
            transferPanel.Width = width;
            topPanel.Width = width;
            contentGrid.Height = height;
            contentGrid.Width = width;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    ContentControl preControl = contentGrid.Children[0] as ContentControl;
                    preControl.Width = width;
                    preControl.Height = height;
                }
            }
        }

        /// <summary>
        /// Fades freetryImg's opacity to 1 over 0.4 s. FillBehavior.Stop drops the animated value
        /// at the end, so the completion handler sets Opacity to 1 locally to keep the image
        /// visible.
        /// </summary>
        private void displayFreeTryAnimation()
        {
            _freeTryStoryboard = new Storyboard();
            var animation = new DoubleAnimation(1.0, new Duration(TimeSpan.FromSeconds(0.4)));

            Storyboard.SetTarget(animation, freetryImg);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            _freeTryStoryboard.Children.Add(animation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            _freeTryStoryboard.FillBehavior = FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            if (_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= OnFreeTryStoryboard_Completed;
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1.0;
            }
        }
        /// <summary>
        /// Picks the image by substring checks on the culture name, in fixed order, with the first
        /// match winning. For example, "zh-CN" contains "zh" and gets FreeTryZHImg, while a culture
        /// matching none falls back to FreeTryENImg. Each resource value must be an absolute URI
        /// string, since new Uri throws otherwise.
        /// </summary>
        private void LoadFreeTryImage()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                string cultureName = LanguageResManager.Culture;
                if (cultureName.Contains("ja"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (cultureName.Contains("fr"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (cultureName.Contains("de"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (cultureName.Contains("ar"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (cultureName.Contains("zh"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else if (cultureName.Contains("es"))
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else
                {
                    this.freetryImg.Source = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }
    }
}
