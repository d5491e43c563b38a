/*
 * A WPF splash window plays a chain of intro animations and then opens the main window as a modal
 * dialog. On load it starts a background theme loader, subscribes to a device-connecting
 * notification, creates the main window and registers it for device monitoring, then reveals the
 * startup border half a second later. Each stage's Completed handler starts the next: border
 * scale, water rise and bubble fill, logo slide, fade-out, and finally hiding this window and
 * showing the main one. The isConnecting flag lengthens the water stages and shortens the pause
 * before the fade. A 0.3-second timer spawns rising bubbles until the fade-out clears isAnimation.
 */
namespace AndroidTransfer {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    using AndroidTransfer.Utilities;
    using AndroidTransfer.Utilities.ModuleDownload;
    using AndroidTransfer.ViewModel.WindowViewModel;

    using ToolsHelper;
    using ToolsHelper.GoogleTracing;
    using ToolsHelper.INIFile;
    using ToolsHelper.Plist;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    /// <summary>
    /// Interaction logic for StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow: Window, IComponentConnector {
        /// <summary>
        /// Bubble spawner. StartBrimWaterAnimation replaces this instance before it is ever
        /// started, and the timer stops itself on its first tick after isAnimation becomes false.
        /// </summary>
        DispatcherTimer _bubbleTimer = new DispatcherTimer();
        /// <summary>
        /// True until the fade-out completes. OnWaitTime reads it on every tick to choose between
        /// spawning a bubble and stopping the bubble timer.
        /// </summary>
        bool isAnimation = true;
        private Storyboard _brimStory;
        private Storyboard _brim1Story;
        private Storyboard _startupScaleStory;
        private Storyboard _moveLogStory;
        /// <summary>
        /// One-shot delay timer. It fires once, half a second after Loaded, and is then stopped and
        /// set to null.
        /// </summary>
        private DispatcherTimer _waitAnimation;
        /// <summary>
        /// Created in RegisterDeviceMonitor during Loaded and shown modally after the fade-out.
        /// While it is null, the final stage only hides nothing and the splash stays on screen.
        /// </summary>
        private MainWindow _layeredWindow = null;
        /// <summary>
        /// Set by the device-connecting event and read only when a stage starts. A connection
        /// reported mid-animation therefore affects only the stages that have not begun yet.
        /// </summary>
        private bool isConnecting = false;
        
        public StartupWindow() {
            this.InitializeComponent();
        }

        #region 事件
        /// <summary>
        /// First stage, 1.2 s in total. From 0 to 0.2 s the transform's CenterY goes to -50, from
        /// 0.2 to 0.6 s it goes to 100, and from 0.6 to 1.2 s ScaleX and ScaleY grow to 1. No From
        /// values are given, so each animation starts from the current value. StartupBorder's
        /// RenderTransform must expose CenterY, ScaleX and ScaleY, such as a ScaleTransform.
        /// </summary>
        public void StartStartupBorderAnimation() {
            this._startupScaleStory = new Storyboard();
            DoubleAnimation ctrAnimation1 = new DoubleAnimation(-50, new Duration(TimeSpan.FromSeconds(0.2)));
            Storyboard.SetTarget(ctrAnimation1, this.StartupBorder);
            Storyboard.SetTargetProperty(ctrAnimation1, new PropertyPath("RenderTransform.CenterY"));
            this._startupScaleStory.Children.Add(ctrAnimation1);

            // BeginTime equals the first animation's duration, so the two CenterY moves run back
            // to back without overlapping.
            DoubleAnimation ctrAnimation = new DoubleAnimation(100, new Duration(TimeSpan.FromSeconds(0.4))) {
                BeginTime = TimeSpan.FromSeconds(0.2)
            };
            Storyboard.SetTarget(ctrAnimation, this.StartupBorder);
            Storyboard.SetTargetProperty(ctrAnimation, new PropertyPath("RenderTransform.CenterY"));
            this._startupScaleStory.Children.Add(ctrAnimation);

            DoubleAnimation scaleXAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.6))) {
                BeginTime = TimeSpan.FromSeconds(0.6)
            };
            Storyboard.SetTarget(scaleXAnimation, StartupBorder);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
            this._startupScaleStory.Children.Add(scaleXAnimation);

            DoubleAnimation scaleYAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.6))) {
                BeginTime = TimeSpan.FromSeconds(0.6)
            }; ;
            Storyboard.SetTarget(scaleYAnimation, StartupBorder);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
            this._startupScaleStory.Children.Add(scaleYAnimation);

            // Completion chains into the water stage. The handler unsubscribes itself so the
            // storyboard holds no reference to it afterwards.
            this._startupScaleStory.Completed += this.OnStartupScaleStoryCompleted;
            this.StartupBorder.BeginStoryboard(this._startupScaleStory, HandoffBehavior.SnapshotAndReplace,true);
        }
        private void OnStartupScaleStoryCompleted(object sender, EventArgs e) {
            this._startupScaleStory.Completed -= this.OnStartupScaleStoryCompleted;
            this.StartBrimWaterAnimation();
        }

        /// <summary>
        /// Second stage. Worked durations: when not connecting, the water margin takes 4 s and the
        /// bubble-border height takes 1 s; when connecting, they take 8 s and 5 s. Only the
        /// bubble-border storyboard drives the next stage. With the defaults, the logo starts
        /// moving at 1 s while the water is still rising.
        /// </summary>
        public void StartBrimWaterAnimation() {
            var brimSec = 0.0;
            double brimBubbleSec = 0.0;
            if (this.isConnecting) {
                brimSec = 8;
                brimBubbleSec = 5;
            }else {
                brimSec = 4;
                brimBubbleSec = 1;
            }

            this._brimStory = new Storyboard();
            // A single eased key frame moves the margin from its current value to a top of -50.
            // PowerEase with Power 3 and EaseOut decelerates cubically.
            var brimYAnimation = new ThicknessAnimationUsingKeyFrames();
            var frame0 = new EasingThicknessKeyFrame();
            frame0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(brimSec));
            frame0.Value = new Thickness(0, -50, 0, 0);
            frame0.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            brimYAnimation.KeyFrames.Add(frame0);

            Storyboard.SetTarget(brimYAnimation, this.WareBorder);
            Storyboard.SetTargetProperty(brimYAnimation, new System.Windows.PropertyPath(Border.MarginProperty));
            this._brimStory.Children.Add(brimYAnimation);
            this.WareBorder.BeginStoryboard(this._brimStory, HandoffBehavior.SnapshotAndReplace,true);

            this._brim1Story = new Storyboard();
            // Height goes from 0 to 200 over brimBubbleSec. Its Completed event, not the water's,
            // starts StartMoveLogAnimation.
            var brim1Animation = new DoubleAnimation(0, 200, new Duration(TimeSpan.FromSeconds(brimBubbleSec)));
            Storyboard.SetTarget(brim1Animation, this.WareBubbleBorder);
            Storyboard.SetTargetProperty(brim1Animation, new System.Windows.PropertyPath(Border.HeightProperty));
            this._brim1Story.Children.Add(brim1Animation);
            this._brim1Story.Completed += this.OnBrim1Story_Completed;
            this.WareBubbleBorder.BeginStoryboard(this._brim1Story, HandoffBehavior.SnapshotAndReplace,true);

            // A new timer is created on each call and the field is overwritten. Bubbles are
            // spawned every 0.3 s from here on.
            this._bubbleTimer = new DispatcherTimer();
            this._bubbleTimer.Tick += this.OnWaitTime;
            _bubbleTimer.Interval = TimeSpan.FromSeconds(0.3);
            this._bubbleTimer.Start();
        }
        private void OnBrim1Story_Completed(object sender, EventArgs e) {
            this._brim1Story.Completed -= this.OnBrim1Story_Completed;
            this.StartMoveLogAnimation();
        }
        /// <summary>
        /// Tick handler for the bubble timer. While isAnimation is true it adds one bubble.
        /// Afterwards it stops the timer, and any exception from Stop is only logged.
        /// </summary>
        private void OnWaitTime(object sender, EventArgs e) {
            if (this.isAnimation) {
                this.StartBubbleAnimation();
            }else {
                try {
                    if (this._bubbleTimer != null) {
                        this._bubbleTimer.Stop();
                    }
                }catch(Exception ex) {
                    LogMessager.WriteInfo("Stop bubble timer exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Third stage: the logo's margin eases to a bottom of 52 over 0.5 s, and its completion
        /// schedules the fade-out.
        /// </summary>
        private void StartMoveLogAnimation() {
            this._moveLogStory = new Storyboard();
            var logMoveAnimation = new ThicknessAnimationUsingKeyFrames();
            var frame0 = new EasingThicknessKeyFrame();
            frame0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            frame0.Value = new Thickness(0, 0, 0, 52);
            frame0.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            logMoveAnimation.KeyFrames.Add(frame0);

            Storyboard.SetTarget(logMoveAnimation, this.logImg);
            Storyboard.SetTargetProperty(logMoveAnimation, new System.Windows.PropertyPath(System.Windows.Controls.StackPanel.MarginProperty));
            this._moveLogStory.Children.Add(logMoveAnimation);
            this._moveLogStory.Completed += this.OnMoveLogStoryCompleted;
            this.logImg.BeginStoryboard(this._moveLogStory, HandoffBehavior.SnapshotAndReplace,true);
        }
        /// <summary>
        /// Fourth stage: StartupBorder fades to opacity 0 over 0.4 s after a delay. Example: not
        /// connecting, the fade begins 3 s after the logo lands and ends at 3.4 s; connecting, it
        /// begins at 2 s and ends at 2.4 s.
        /// </summary>
        private void OnMoveLogStoryCompleted(object sender, EventArgs e) {
            this._moveLogStory.Completed -= this.OnMoveLogStoryCompleted;
            double sec = 0.0;
            if (this.isConnecting) {
                sec = 2;
            }else {
                sec = 3;
            }
            var startupStory = new Storyboard();
            DoubleAnimation startupOpacityAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.4))) {
                BeginTime = TimeSpan.FromSeconds(sec)
            };
            Storyboard.SetTarget(startupOpacityAnimation, this.StartupBorder);
            Storyboard.SetTargetProperty(startupOpacityAnimation, new System.Windows.PropertyPath(Border.OpacityProperty));
            startupStory.Children.Add(startupOpacityAnimation);
            startupStory.Completed += this.OnStartupOpacityStoryCompleted;
            this.StartupBorder.BeginStoryboard(startupStory, HandoffBehavior.SnapshotAndReplace,true);
        }
        /// <summary>
        /// Final stage. It clears isAnimation, so the next bubble tick stops the timer, records an
        /// analytics action, then hides this window and shows the main window modally.
        /// </summary>
        private void OnStartupOpacityStoryCompleted(object sender, EventArgs e) {
            LogMessager.WriteInfo("OnStartupOpacityStoryCompleted method,Start MainWindow");
            isAnimation = false;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Horizontal_menubar, EventAction.More, "AnyTrans for Android");
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(() => {
                    if (this._layeredWindow != null) {
                        this.Hide();
                        try {
                            // The flag is set and the cached view model is told to continue before
                            // the main window appears. Failures here are only logged, so the main
                            // window is still shown.
                            ProgramCaches.getInstence().IsCloseLanguageWindow = true;
                            if (ProgramCaches.getInstence().MoveToiOSVM != null) {
                                ProgramCaches.getInstence().MoveToiOSVM.SetContinue();
                            }
                        }catch (Exception ex) {
                            LogMessager.WriteInfo("First load choose language failed,message: " + ex.Message);
                        }
                        // The main window gets its view model from the cache now, not when it was
                        // created during Loaded.
                        this._layeredWindow.DataContext = ProgramCaches.getInstence().MainWindowVM;
                        // Closing the main window records an exit action, kills two processes by
                        // image name and shuts the application down. The catch block also calls
                        // Shutdown, so a failure in tracking or the kill commands does not keep
                        // the process alive.
                        this._layeredWindow.Closing += (closingSender, closingArgs) => {
                            try {
                                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Horizontal_menubar, EventAction.Exit, "AnyTrans for Android", true);
                                Tools.RunCmd("TASKKILL /F /IM AnyDroid.exe");
                                Tools.RunCmd("TASKKILL /F /IM DownloadHelp.exe");
                                if (Application.Current != null) {
                                    Application.Current.Shutdown();
                                }
                            }catch {
                                if (Application.Current != null) {
                                    Application.Current.Shutdown();
                                }
                            }
                        };
                        this._layeredWindow.Deactivated += this._layeredWindow_Deactivated;
                        this._layeredWindow.LocationChanged += this._layeredWindow_LocationChanged;
                        // ShowDialog does not return until the main window closes, and this
                        // handler stays on the stack until then.
                        this._layeredWindow.ShowDialog();
                    }
                });
            }
        }

        /// <summary>
        /// Each time the main window moves, its operate menu and the cached popups are closed.
        /// </summary>
        private void _layeredWindow_LocationChanged(object sender, EventArgs e) {
            this._layeredWindow?.ClosePopupOperateMenu();
            ProgramCaches.getInstence().ClosePopups();
        }

        /// <summary>
        /// On deactivation the same popups are closed, and RadioNotification is also notified.
        /// </summary>
        private void _layeredWindow_Deactivated(object sender, EventArgs e) {
            this._layeredWindow?.ClosePopupOperateMenu();
            RadioNotification.getInstence().OnWindowDragOrDeactivatedEvent();
            ProgramCaches.getInstence().ClosePopups();
        }
        /// <summary>
        /// Over 1 s, animates the clip geometry named clipRect to a 1400×1000 rectangle with corner
        /// radii of 600, and grows expansionBorder to 1400×1000. The targets are resolved by name
        /// in the scope of expansionBorder, which is passed to Begin.
        /// </summary>
        private void StartExpnasionAnimation() {
            var scaleStory = new Storyboard();
            var clipGeometryAnimation = new RectAnimation(new Rect(0, 0, 1400, 1000), new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(clipGeometryAnimation, "clipRect");
            Storyboard.SetTargetProperty(clipGeometryAnimation, new System.Windows.PropertyPath(RectangleGeometry.RectProperty));
            scaleStory.Children.Add(clipGeometryAnimation);

            var rxAnimation = new DoubleAnimation(600, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(rxAnimation, "clipRect");
            Storyboard.SetTargetProperty(rxAnimation, new System.Windows.PropertyPath(RectangleGeometry.RadiusXProperty));
            scaleStory.Children.Add(rxAnimation);

            var ryAnimation = new DoubleAnimation(600, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(ryAnimation, "clipRect");
            Storyboard.SetTargetProperty(ryAnimation, new System.Windows.PropertyPath(RectangleGeometry.RadiusYProperty));
            scaleStory.Children.Add(ryAnimation);

            var widthAnimation = new DoubleAnimation(1400, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(widthAnimation, "expansionBorder");
            Storyboard.SetTargetProperty(widthAnimation, new System.Windows.PropertyPath(Border.WidthProperty));
            scaleStory.Children.Add(widthAnimation);

            var heightAnimation = new DoubleAnimation(1000, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(heightAnimation, "expansionBorder");
            Storyboard.SetTargetProperty(heightAnimation, new System.Windows.PropertyPath(Border.HeightProperty));
            scaleStory.Children.Add(heightAnimation);
            scaleStory.Begin(this.expansionBorder);
        }

        /// <summary>
        /// Spawns one bubble: a 10×10 white ellipse at a random left offset, 0.8 opacity, scaled to
        /// 0.3. Over 4 s it grows to full scale and fades to 0. Over 5 s its bottom margin eases up
        /// to 200.
        /// </summary>
        private void StartBubbleAnimation() {
            var kkk = new Ellipse();
            kkk.Width = 10;
            kkk.Height = 10;
            kkk.Fill = new SolidColorBrush(Colors.White);
            kkk.VerticalAlignment = VerticalAlignment.Bottom;
            kkk.HorizontalAlignment = HorizontalAlignment.Left;
            // Random is seeded from the clock ticks truncated to int. Next(10, 200) yields 10 to
            // 199 inclusive.
            var left = new Random((int)DateTime.Now.Ticks).Next(10, 200);
            kkk.Margin = new Thickness(left, 0, 0, 0);
            kkk.Opacity = 0.8;
            var transform = new ScaleTransform();
            transform.ScaleX = 0.3;
            transform.ScaleY = 0.3;
            kkk.RenderTransform = transform;

            this.WareGrid.Children.Add(kkk);
            var scaleStory = new Storyboard();
            var scaleXAnimation = new DoubleAnimation(1d, new Duration(TimeSpan.FromSeconds(4)));
            Storyboard.SetTarget(scaleXAnimation, kkk);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
            scaleStory.Children.Add(scaleXAnimation);
            var scaleYAnimation = new DoubleAnimation(1d, new Duration(TimeSpan.FromSeconds(4)));
            Storyboard.SetTarget(scaleYAnimation, kkk);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
            scaleStory.Children.Add(scaleYAnimation);
            var thicknessAnimation = new ThicknessAnimationUsingKeyFrames();
            var frame0 = new EasingThicknessKeyFrame();
            frame0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5));
            // The left margin is kept at the start value, so the bubble only rises and does not
            // drift sideways.
            frame0.Value = new Thickness(left, 0, 0, 200);
            frame0.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            thicknessAnimation.KeyFrames.Add(frame0);
            Storyboard.SetTarget(thicknessAnimation, kkk);
            Storyboard.SetTargetProperty(thicknessAnimation, new System.Windows.PropertyPath(System.Windows.FrameworkElement.MarginProperty));
            scaleStory.Children.Add(thicknessAnimation);

            var opacityAnimation = new DoubleAnimationUsingKeyFrames();
            var opacityAnimationframe0 = new EasingDoubleKeyFrame();
            opacityAnimationframe0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4));
            opacityAnimationframe0.Value = 0;
            opacityAnimationframe0.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            opacityAnimation.KeyFrames.Add(opacityAnimationframe0);
            Storyboard.SetTarget(opacityAnimation, kkk);
            Storyboard.SetTargetProperty(opacityAnimation, new System.Windows.PropertyPath(UIElement.OpacityProperty));
            scaleStory.Children.Add(opacityAnimation);
            // Completed fires after the longest child, the 5 s margin animation, ends.
            scaleStory.Completed += this.OnScaleStory_Completed;//移除该元素
            kkk.BeginStoryboard(scaleStory, HandoffBehavior.SnapshotAndReplace,true);
        }

        /// <summary>
        /// Removes the element at index 0 of WareGrid rather than the finished ellipse itself.
        /// Bubbles are appended every 0.3 s and each lives 5 s, so completions arrive in the order
        /// the bubbles were added.
        /// </summary>
        private void OnScaleStory_Completed(object sender, EventArgs e) {
            this.WareGrid.Children.RemoveAt(0);
        }

        #endregion

        /// <summary>
        /// Startup order: theme loading goes to a background thread, the connecting event is
        /// subscribed before device monitoring is registered, and then the download URL and browser
        /// lookups run. Last, a 0.5 s timer delays the first animation.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.LoadProgramTheme();
            RadioNotification.getInstence().ConnectingDeviceEvent += this.radioNatification_ConnectingDeviceEvent;
            this.RegisterDeviceMonitor();
            ModuleHelper.getInstence().GetFasttestURL();
            Utilities.BrowserTool.BrowserManager.getInstence().GetLocalBrowsers();
            this._waitAnimation = new DispatcherTimer();
            this._waitAnimation = new DispatcherTimer();
            // OnWaitAnimationTime stops this timer on its first tick, so it acts as a single
            // delay.
            this._waitAnimation.Tick += this.OnWaitAnimationTime;
            _waitAnimation.Interval = TimeSpan.FromSeconds(0.5d);
            this._waitAnimation.Start();
        }
        /// <summary>
        /// Runs on a background thread named LoadThemeThread. It kills a helper process and reads
        /// the skin name from the INI file. An empty name is replaced by the default and written
        /// back. A name other than the default, compared case-insensitively, is resolved to a cache
        /// file through the skin plist and loaded, and a nonzero load result is only logged. If the
        /// plist or the cache file is missing, it falls back to writing the default name.
        /// </summary>
        private void LoadProgramTheme() {
            new Thread(() => {
                Tools.RunCmd("TASKKILL /F /IM DownloadHelp.exe");
                INIFileTool inifile = INIFileTool.getInstence();
                string currSkinName = inifile.GetSkinName();
                if (string.IsNullOrEmpty(currSkinName)) {
                    currSkinName = SkinManager.DefSkinName;
                    inifile.WirteSkinName(currSkinName);
                } else {
                    #region 非默认主题
                    if (currSkinName.ToLower() != SkinManager.DefSkinName.ToLower()) //当前皮肤
                    {
                        string skinPlistPath = Tools.GetSkinPlistCacheFilePath();
                        if (System.IO.File.Exists(skinPlistPath)) {
                            string skinCachePath = this.ReadSkinConfigPlist(skinPlistPath, currSkinName);
                            if (System.IO.File.Exists(skinCachePath)) {
                                if (SkinManager.LoadSkinResourceData(skinCachePath) != 0) {
                                    LogMessager.WriteInfo("Startup Anytrans Load Skin Error.");
                                }
                            } else {
                                currSkinName = SkinManager.DefSkinName;
                                inifile.WirteSkinName(currSkinName);
                            }
                        } else {
                            currSkinName = SkinManager.DefSkinName;
                            inifile.WirteSkinName(currSkinName);
                        }
                    }
                    #endregion
                }
            }) {Name = "LoadThemeThread"}.Start();
        }
        /// <summary>
        /// Returns the CacheSkinPath of the first WinSkinTotalModel entry whose SkinName matches
        /// currSkinName case-insensitively; for example, "Dark" matches an entry named "dark". It
        /// returns an empty string when the name is empty, the plist cannot be read, the root is
        /// not a dictionary, the key is absent or no entry matches.
        /// </summary>
        private string ReadSkinConfigPlist(string skinConfigPath ,string currSkinName) {
            if (string.IsNullOrEmpty(currSkinName)) {
                return "";
            }
            string cacheSkinPath = "";
            object plist = null;
            try {
                plist = PListReadWrite.readPlist(skinConfigPath);
            }catch (Exception exception) {
                plist = null;
                LogMessager.WriteInfo("Read skin plist error:" + exception.Message.ToString());
            }
            if (plist is Dictionary<string, object>) {
                Dictionary<string, object> namesDict = plist as Dictionary<string, object>;
                if (((namesDict != null) && (namesDict.Count > 0)) && namesDict.ContainsKey("WinSkinTotalModel")) {
                    List<object> skinModels = namesDict["WinSkinTotalModel"] as List<object>;
                    if (skinModels != null) {
                        foreach (object item in skinModels) {
                            Dictionary<string, object> skinEntry = item as Dictionary<string, object>;
                            string SkinName = "";
                            if (skinEntry.ContainsKey("SkinName")) {
                                SkinName = skinEntry["SkinName"].ToString();
                            }
                            if ((!string.IsNullOrEmpty(SkinName) && (SkinName.ToLower() == currSkinName.ToLower()))
                                && skinEntry.ContainsKey("CacheSkinPath")) {
                                cacheSkinPath = skinEntry["CacheSkinPath"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            return cacheSkinPath;
        }

        /// <summary>
        /// Fires once: it stops and discards the timer, makes StartupBorder visible and starts the
        /// first animation stage.
        /// </summary>
        private void OnWaitAnimationTime(object sender ,EventArgs e) {
            if (this._waitAnimation != null) {
                this._waitAnimation.Stop();
                this._waitAnimation = null;
            }
            this.StartupBorder.Visibility = Visibility.Visible;
            this.StartStartupBorderAnimation();
        }
        /// <summary>
        /// Only sets the flag; nothing in this window resets it to false.
        /// </summary>
        private void radioNatification_ConnectingDeviceEvent() {
            this.isConnecting = true;
        }

        /// <summary>
        /// Creates the main window that is shown after the fade-out and passes this window's handle
        /// to the view model's device monitor. It is called from Loaded, when this window's native
        /// handle already exists, so Handle is not zero. Without a cached view model, nothing is
        /// registered.
        /// </summary>
        private void RegisterDeviceMonitor() {
            this._layeredWindow = new MainWindow();
            HomeMainViewModel vm = ProgramCaches.getInstence().MainWindowVM;
            if (vm != null) {
                IntPtr ptr = new WindowInteropHelper(this).Handle;
                vm.MonitoredDevice(ptr);
            }
        }
    }
}
