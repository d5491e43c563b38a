/*
 * Draws a background window with a shadow behind another window, which is handed in through the
 * constructor. The layered window is 20 units larger than the owner in each dimension and sits 10
 * units up and left of it, so the shadow shows around the owner. On Loaded it subscribes to the
 * owner's state, closing, location, activation and resize events, makes itself the owner's Owner,
 * and shows the owner. After that, moves, maximize state and closing carry over from the owner to
 * this window. Resizes go the other way: the owner asks, this window is resized through a system
 * command, and the owner is then sized to match.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Effects;


    public partial class OwnerLayeredWindow : Window
    {
        #region 变量
        /// <summary>
        /// Set once in the constructor; every handler reads this window.
        /// </summary>
        private Window _ownerWindow;//关联Owner窗体
        /// <summary>
        /// Holds the shadow last made by OnActivated or OnDeactivated; it is null until one of them
        /// runs. OnResizeEvent and OnWindowLoaded reapply it.
        /// </summary>
        DropShadowEffect shadowEffect;
        /// <summary>
        /// OnResizeEvent does nothing unless this is set and has a non-zero handle.
        /// </summary>
        public HwndSource _HwndkaifaSource;
        
        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Becomes true only after the owner's events are registered, so owner moves before Loaded
        /// don't reposition this window.
        /// </summary>
        private bool isLoaded = false;
        #endregion

       
        #region 无边框窗口调整大小方法
        //自绘时，整个窗体大小减小20(有阴影的区域被裁掉)，阴影不被裁掉，
        //所以边框会出现一条缝隙，解决办法为传递消息时
        //修改关联窗口的大小和位置
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        public OwnerLayeredWindow(Window ownerWindow)//传入一个Window用来构造图层窗口
        {
            this._ownerWindow = ownerWindow;
            this.InitializeComponent();
            this.InitLayeredWindow();
            //解决全屏时出现不必要的最小化的问题
            FullScreenManager.RepairWpfWindowFullScreenBehavior(this);
        }

        /// <summary>
        /// Adds a 10-unit margin on each side. For example, an 800x600 owner with a 400x300 minimum
        /// gives a layered window of 820x620 with a 420x320 minimum.
        /// </summary>
        private void InitLayeredWindow()//绑定关联窗口
        {
            // Hiding the owner from the taskbar leaves this window as the taskbar entry.
            this._ownerWindow.ShowInTaskbar = false;//作为关联窗口的工具栏图层窗口
            this._ownerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;//layered窗口绑定到的是关联窗口的中心方向
            this.Width = this._ownerWindow.Width + 20;
            this.Height = this._ownerWindow.Height + 20;
            this.MinWidth = this._ownerWindow.MinWidth + 20;
            this.MinHeight = this._ownerWindow.MinHeight + 20;
        }
        #region 事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.RegEventShowWindow();
            this.isLoaded = true;
        }
        private void OnLocationChanged(object sender, EventArgs e)
        {
           
            if (this.isLoaded)
            {
                // Keeps the 10-unit inset: an owner at (100,100) puts this window at (90,90).
                this.Left = this._ownerWindow.Left - 10;
                this.Top = this._ownerWindow.Top - 10;
            }
        }
        private void OnStateChanged(object sender, EventArgs e)
        {
            // Registration happens only when the owner is maximized. It wraps the WindowState copy
            // and is removed straight afterward.
            if (this._ownerWindow.WindowState == WindowState.Maximized)
            {
                FullScreenManager.RegWinMaximizedProc(this);
            }
            this.WindowState = this._ownerWindow.WindowState;
            if (this._ownerWindow.WindowState == WindowState.Maximized)
            {
                FullScreenManager.UnRegMaximizedProc(this);
            }
        }
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Closing the owner closes this window too.
            this.Close();
        }
        private void OnDeactivated(object sender, EventArgs e)
        {
            // An inactive owner gets a tighter shadow (blur 10, depth 0) than an active one (blur
            // 15, depth 0.2).
            this.shadowEffect = new DropShadowEffect();
            this.shadowEffect.BlurRadius = 10.0;
            this.shadowEffect.Color = Colors.Black;
            this.shadowEffect.ShadowDepth = 0;
            this.shadowEffect.Opacity = 0.5;
            this.BgLayered.Effect = this.shadowEffect;
            // Deactivation also notifies RadioNotification and closes the popups held by
            // ProgramCaches.
            RadioNotification.getInstence().OnWindowDragOrDeactivatedEvent();
            ProgramCaches.getInstence().ClosePopups();
        }
        private void OnActivated(object sender, EventArgs e)
        {
            this.shadowEffect = new DropShadowEffect();
            this.shadowEffect.BlurRadius = 15.0;
            this.shadowEffect.Color = Colors.Black;
            this.shadowEffect.ShadowDepth = 0.2;
            this.shadowEffect.Opacity = 0.5;
            this.BgLayered.Effect = this.shadowEffect;

        }
        /// <summary>
        /// While the resize runs, the shadow is swapped for a flat look: alpha 0xff - 0x87 = 0x78
        /// (120 of 255) white, no effect and a light 1-unit border. An AppDocBrowseWindow owner
        /// also shows its own LayeredBorder with the same tint.
        /// </summary>
        private void OnResizeEvent(ResizeDirection resizeDirection)
        {
            if (this._HwndkaifaSource != null && this._HwndkaifaSource.Handle != IntPtr.Zero)
            {
                //setup the ui status when instance the layeredwindow

                this.BgLayered.Background = new SolidColorBrush(Color.FromArgb(0xff - 0x87, 0xff, 0xff, 0xff));
                this.BgLayered.Effect = null;
                this.BgLayered.BorderThickness = new Thickness(1.0);
                this.BgLayered.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xe5, 0xe5, 0xe5));


                if (this._ownerWindow is AppDocBrowseWindow)
                {
                    AppDocBrowseWindow _appDocWindow = this._ownerWindow as AppDocBrowseWindow;
                    _appDocWindow.LayeredBorder.Background = new SolidColorBrush(Color.FromArgb(0xff - 0x87, 0xff, 0xff, 0xff));
                    _appDocWindow.LayeredBorder.Visibility = Visibility.Visible;
                    _appDocWindow.MainPanel.BorderThickness = new Thickness(1);
                }

                //subscribe layeredwindow'sizechanged event
                this.SizeChanged += LayeredWindow_SizeChanged;
                // The wParam is the base value 61440 plus the ResizeDirection value, sent to this
                // window's own handle.
                SendMessage(this._HwndkaifaSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)resizeDirection), IntPtr.Zero);

                // Resizing from the left or top moves this window's origin, so the owner is moved
                // back to its 10-unit inset; right and bottom edges leave the origin unchanged.
                if (resizeDirection == ResizeDirection.Left)
                {
                    this._ownerWindow.Left = this.Left + 10;
                }

                else if (resizeDirection == ResizeDirection.Top)
                    this._ownerWindow.Top = this.Top + 10;

                //unsubscribe layeredwindow'sizechanged event
                this.SizeChanged -= LayeredWindow_SizeChanged;


                //setup the ui status when instance the layeredwindow
                if (this._ownerWindow is AppDocBrowseWindow)
                {
                    AppDocBrowseWindow _appDocWindow = this._ownerWindow as AppDocBrowseWindow;
                    _appDocWindow.MainPanel.BorderThickness = new Thickness(0);
                    // The owner takes the final size minus the 20-unit margin, e.g. 900x700 gives
                    // 880x680. Owners other than these two types are not resized here.
                    _appDocWindow.Width = this.ActualWidth - 20;
                    _appDocWindow.Height = this.ActualHeight - 20;
                    _appDocWindow.LayeredBorder.Background = null;
                    _appDocWindow.LayeredBorder.Visibility = Visibility.Collapsed;
                }
                else if (this._ownerWindow is ResultWindow)
                {
                    this._ownerWindow.Width = this.ActualWidth - 20;
                    this._ownerWindow.Height = this.ActualHeight - 20;
                }

                // Restores the normal background, the stored shadow and no border after the
                // resize.
                this.BgLayered.Background = LanguageResManager.GetBrushValue("ChildWindowBackground");
                this.BgLayered.Effect = this.shadowEffect;
                this.BgLayered.BorderThickness = new Thickness(0);
            }
        }
        private void LayeredWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AppDocBrowseWindow _appDocWindow = this._ownerWindow as AppDocBrowseWindow;
            if (_appDocWindow != null)
            {
                if (_appDocWindow.LayeredBorder != null)
                {
                    // WPF does not accept a negative Width or Height, so sizes are clamped. A new
                    // width of 15 gives 15-20 = -5, which becomes 0, while 820 gives 800.
                    if (e.NewSize.Width - 20 > 0)
                    {
                        _appDocWindow.LayeredBorder.Width = e.NewSize.Width - 20;
                    }
                    else
                    {
                        _appDocWindow.LayeredBorder.Width = 0;
                    }
                    if (e.NewSize.Height - 20 > 0)
                    {
                        _appDocWindow.LayeredBorder.Height = e.NewSize.Height - 20;
                    }
                    else
                    {
                        _appDocWindow.LayeredBorder.Height = 0;
                    }
                }
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on the owner's Loaded event, which is subscribed just before the owner is
            // shown.
            this.BgLayered.Background = LanguageResManager.GetBrushValue("ChildWindowBackground");
            this.BgLayered.Effect = this.shadowEffect;
        }
        #endregion
        private void RegEventShowWindow()
        {
            this._ownerWindow.StateChanged += new EventHandler(this.OnStateChanged);
            this._ownerWindow.Closing += new CancelEventHandler(this.OnWindowClosing);
            this._ownerWindow.LocationChanged += new EventHandler(this.OnLocationChanged);
            this._ownerWindow.Deactivated += new EventHandler(this.OnDeactivated);
            this._ownerWindow.Activated += new EventHandler(this.OnActivated);
            // Only these two owner types raise ResizeEvent, so other owners never reach
            // OnResizeEvent.
            if (this._ownerWindow is AppDocBrowseWindow)
            {
                (this._ownerWindow as AppDocBrowseWindow).ResizeEvent += new AppDocBrowseWindow.ResizeHanlder(this.OnResizeEvent);
            }
            else if (this._ownerWindow is ResultWindow)
            {
                (this._ownerWindow as ResultWindow).ResizeEvent += new ResultWindow.ResizeHanlder(this.OnResizeEvent);
            }

            // Making this window the Owner keeps the owner drawn above its shadow. This must be
            // done before Show.
            this._ownerWindow.Owner = this;
            this._ownerWindow.Loaded += new RoutedEventHandler(this.OnWindowLoaded);
            this._ownerWindow.Show();
        }
        
    }
}
