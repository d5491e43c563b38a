/*
 * Wraps another window in a backing window 20 units larger that follows it, so the backing layer
 * can draw a drop shadow around it. The constructor sizes this window from the wrapped one. On
 * Loaded this window becomes the wrapped window's owner, subscribes to its move, state, activation
 * and closing events, and shows it. When the wrapped window loads, its first Grid grows from 0.65
 * to full scale, and only after that animation ends do activation changes swap the shadow. The
 * wrapped window's close is deferred by a 0.2-second timer that reactivates this window's owner
 * and then closes this window.
 */
using AndroidTransfer.Utilities;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CloudModernUI;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// CommonLayeredWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CommonLayeredWindow : Window
    {

        /// <summary>
        /// The wrapped window; when null, the event and sizing methods return early and Loaded
        /// closes this window.
        /// </summary>
        private Window _topLayerWindow;
        private DropShadowEffect shadowEffect;
        public HwndSource _HwndkaifaSource;
        private const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// Set once RegEventShowWindow has hooked the wrapped window; blocks repeat registration on
        /// later Loaded events and stops OnLocationChanged from moving this window before then.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Becomes true when the expand animation completes; until then activation changes apply no
        /// shadow.
        /// </summary>
        private bool isAnimationed = false;
        private Storyboard windowExpandStoryboard;
        private DispatcherTimer _waitTimer;


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public CommonLayeredWindow(Window window)
        {
            _topLayerWindow = window;
            this.InitializeComponent();
            InitLayeredWindow();
            FullScreenManager.RepairWpfWindowFullScreenBehavior(this);
        }

        private void InitLayeredWindow()
        {
            if (_topLayerWindow == null)
            {
                return;
            }
            // The wrapped window is centered on its owner, which RegEventShowWindow sets to this
            // window, and its later size changes are mirrored here.
            this._topLayerWindow.ShowInTaskbar = false;
            this._topLayerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this._topLayerWindow.SizeChanged += _topLayerWindow_SizeChanged;


            // A 10-unit margin on each side leaves room for the shadow: a 400 x 300 wrapped window
            // gives a 420 x 320 backing window.
            this.Width = _topLayerWindow.Width + 20;
            this.Height = _topLayerWindow.Height + 20;
            this.MinWidth = _topLayerWindow.MinWidth + 20;
            this.MinHeight = _topLayerWindow.MinHeight + 20;
        }

        private void _topLayerWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWindowSize(e.NewSize.Width, e.NewSize.Height);
        }

        public void UpdateWindowSize(double width, double height)
        {

            // Unlike the constructor, Min and Max are pinned to the same value, so this window
            // cannot be resized on its own; a new size of 500 x 350 fixes it at 520 x 370.
            this.Width = width + 20;
            this.Height = height + 20;
            this.MinWidth = width + 20;
            this.MinHeight = height + 20;
            this.MaxHeight = height + 20;
            this.MaxWidth = width + 20;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded)
            {
                // Without a wrapped window registration fails, and both windows are closed rather
                // than leaving an empty backing layer.
                if (RegEventShowWindow())
                {
                    isLoaded = true;
                }
                else
                {
                    if (_topLayerWindow != null)
                    {
                        _topLayerWindow.Close();
                    }
                    this.Close();
                }
            }
        }

        /// <summary>
        /// When its events are hooked, the wrapped window's Close goes through OnWindowClosing,
        /// which cancels it and starts the delay timer; this window closes at once.
        /// </summary>
        public void CloseLayerWindow()
        {
            if (_topLayerWindow != null)
            {
                _topLayerWindow.Close();
            }
            this.Close();
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            if (_topLayerWindow == null)
            {
                return;
            }
            if (isLoaded)
            {
                // The -10 offsets match the 10-unit margin, keeping the wrapped window centered
                // inside this one.
                this.Left = _topLayerWindow.Left - 10;
                this.Top = _topLayerWindow.Top - 10;
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            if (_topLayerWindow == null)
            {
                return;
            }
            // RegWinMaximizedProc is registered only around the state copy when maximizing, and
            // unregistered right after it.
            if (_topLayerWindow.WindowState == WindowState.Maximized)
            {
                FullScreenManager.RegWinMaximizedProc(this);
            }
            this.WindowState = _topLayerWindow.WindowState;
            if (_topLayerWindow.WindowState == WindowState.Maximized)
            {
                FullScreenManager.UnRegMaximizedProc(this);
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (_waitTimer == null)
            {
                _waitTimer = new DispatcherTimer();
                _waitTimer.Tick += OnWaitTimer;
                _waitTimer.Interval = TimeSpan.FromSeconds(0.2);
            }
            _waitTimer.Start();
            // Cancelling keeps the wrapped window open for the 0.2-second delay; the timer is
            // created lazily, and a second close request before it fires just restarts the same
            // timer.
            e.Cancel = true;
        }

        private void OnWaitTimer(object sender, EventArgs e)
        {
            if (this.Owner != null)
            {
                // Activating the owner before closing hands focus back to the window beneath.
                this.Owner.Activate();
            }
            _waitTimer.Stop();
            // Clearing the field lets the next close request build a fresh timer.
            _waitTimer = null;
            this.Close();
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            if (isAnimationed)
            {
                // Inactive shadow uses blur 8 and depth 0, against blur 10 and depth 0.2 in
                // ActivatedWindows.
                shadowEffect = new DropShadowEffect();
                shadowEffect.BlurRadius = 8;
                shadowEffect.Color = Colors.Black;
                shadowEffect.ShadowDepth = 0;
                shadowEffect.Opacity = 0.5;
                BgLayered.Effect = shadowEffect;
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            ActivatedWindows();
        }

        private void ActivatedWindows()
        {
            if (isAnimationed)
            {
                shadowEffect = new DropShadowEffect();
                shadowEffect.BlurRadius = 10;
                shadowEffect.Color = Colors.Black;
                shadowEffect.ShadowDepth = 0.2;
                shadowEffect.Opacity = 0.5;
                BgLayered.Effect = shadowEffect;
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The first Grid found must exist, since the scale animation targets its
            // RenderTransform; without one an exception is thrown.
            var childGrid = UITools.FindVisualChild<Grid>(this._topLayerWindow);
            if (childGrid != null)
            {
                var tfg = new ScaleTransform();
                // Scale 0 hides the content until the storyboard takes over at 0.65; centering at
                // half the size makes it grow from the middle, e.g. 200, 150 for a 400 x 300
                // window.
                tfg.ScaleX = 0;
                tfg.ScaleY = 0;
                tfg.CenterX = _topLayerWindow.Width / 2;
                tfg.CenterY = _topLayerWindow.Height / 2;
                childGrid.RenderTransform = tfg;
            }
            else
            {
                throw new Exception("Please create the Grid root element to the window!");
            }
            WindowExpandAnimation(childGrid);
        }

        private bool RegEventShowWindow()
        {
            if (_topLayerWindow == null)
            {
                return false;
            }
            this._topLayerWindow.StateChanged += OnStateChanged;
            this._topLayerWindow.Closing += OnWindowClosing;
            this._topLayerWindow.LocationChanged += OnLocationChanged;
            this._topLayerWindow.Deactivated += OnDeactivated;
            this._topLayerWindow.Activated += OnActivated;
            // Making this window the owner lets CenterOwner place the wrapped window over it and
            // keeps it above this layer.
            this._topLayerWindow.Owner = this;
            this._topLayerWindow.ShowInTaskbar = false;
            // Loaded is hooked before Show so the expand animation starts when the window first
            // loads.
            this._topLayerWindow.Loaded += OnWindowLoaded;
            this._topLayerWindow.Show();
            return true;
        }

        public void WindowExpandAnimation(Grid mainGrid)
        {
            windowExpandStoryboard = new Storyboard();
            // Both axes animate from 0.65 to 1.0 over 0.1 seconds; the property paths need the
            // ScaleTransform that OnWindowLoaded set as RenderTransform.
            var a1 = new DoubleAnimation(0.65, 1.0, new Duration(TimeSpan.FromSeconds(0.1)));
            Storyboard.SetTarget(a1, mainGrid);
            Storyboard.SetTargetProperty(a1, new PropertyPath("RenderTransform.ScaleX"));
            windowExpandStoryboard.Children.Add(a1);

            var a2 = new DoubleAnimation(0.65, 1.0, new Duration(TimeSpan.FromSeconds(0.1)));
            Storyboard.SetTarget(a2, mainGrid);
            Storyboard.SetTargetProperty(a2, new PropertyPath("RenderTransform.ScaleY"));
            windowExpandStoryboard.Children.Add(a2);

            windowExpandStoryboard.Completed += OnWindowExpandCompleted;
            // SnapshotAndReplace replaces any animation already running on these properties.
            mainGrid.BeginStoryboard(windowExpandStoryboard, HandoffBehavior.SnapshotAndReplace);
        }

        private void OnWindowExpandCompleted(object sender, EventArgs e)
        {
            this.isAnimationed = true;
            // Detached so the handler runs once for this storyboard.
            windowExpandStoryboard.Completed -= OnWindowExpandCompleted;
            // A shadow left by an earlier activation change is reused; otherwise the active shadow
            // is applied now that isAnimationed permits it.
            if (shadowEffect != null)
            {
                BgLayered.Effect = this.shadowEffect;
            }
            else
            {
                ActivatedWindows();
            }
        }
    }
}
