/*
 * Shows a waiting screen while no phone is connected and, if nothing connects within a minute, a
 * "can't connect?" tip with a link to a help dialog. On load it fills three background frames from
 * language resources, subscribes to theme and language notifications, and starts the one-minute
 * timer. ConnetingSwitchImage and CloseSwitchTimer start and stop a half-second timer that cycles
 * those frames. When the one-minute timer fires, the tip is built from a resource string unless an
 * iOS device is listed or the view model already shows its hyperlink.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AndroidTransfer.View.ViewControl
{
    /// <summary>
    /// NoConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class NoConnectControl : UserControl
    {
        /// <summary>
        /// The three frames shown in turn while connecting; the first is also the resting image.
        /// </summary>
        private BitmapImage _bgImage1;
        private BitmapImage _bgImage2;
        private BitmapImage _bgImage3;
        private DispatcherTimer _timer;
        /// <summary>
        /// Step counter for the frame cycle, running 1, 2, then 3 before wrapping back to 0.
        /// </summary>
        private int speedCount = 0;
        private System.Windows.Threading.DispatcherTimer _connectWaitTimer = null; // 手机连接等待计时

        public NoConnectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据窗口大小改变控件的宽高自动缩放
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dWidth = e.NewSize.Width;
            double dHeight = e.NewSize.Height;
            // Only the width follows the control; the height is left to the layout.
            this.BgBorder.Width = dWidth;
            this.BgImg.Width = dWidth;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Resource values are parsed as absolute URIs, so each frame's resource key must hold
            // a full image address.
            this._bgImage1 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg1")));
            this._bgImage2 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg2")));
            this._bgImage3 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg3")));
            //注册换肤事件
            RadioNotification notification = RadioNotification.getInstence();
            notification.SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(radioNotification_SwitchThemeEvent);
            // Shows the first frame straight away, before any cycling timer runs.
            this.BgImg.Source = this._bgImage1;

            // Starts the one-minute wait as soon as the control loads.
            CreateConnectWaitTimer();

            // 界面语言有变化处理
            notification.UpdateLanguageEvent += RadioNotification_UpdateLanguageEvent;

        }

        /// <summary>
        /// 界面语言有变化处理
        /// </summary>
        private void RadioNotification_UpdateLanguageEvent()
        {
            if (Application.Current == null)
            {
                return;
            }

            // Invoke runs the rebuild on the application's dispatcher, which owns the tip's inline
            // elements.
            Application.Current.Dispatcher.Invoke(new Action(
            delegate ()
            {
                // 如果“无法连接”的提示已经出现，刷新界面提示
                if (this.unableConnectTips.Visibility == Visibility.Visible)
                {
                    // Rebuilding reloads the tip text in the new language; nothing is built if the
                    // tip was never shown.
                    CreateUnabletoConnectTips();
                }
            }));
        }

        /// <summary>
        /// 图片样式切换事件
        /// </summary>
        private void radioNotification_SwitchThemeEvent()
        {
            this._bgImage1 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg1")));
            this._bgImage2 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg2")));
            this._bgImage3 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("NoConnectBg3")));
            // Resets to the first frame so the new theme shows at once; a running cycle picks up
            // the new frames on its next tick.
            this.BgImg.Source = this._bgImage1;
        }

        /// <summary>
        /// 连接中转圈时参数
        /// </summary>
        public void ConnetingSwitchImage()
        {
            // A timer is created and its Tick handler attached only when none exists, so repeated
            // calls restart one timer rather than stacking handlers.
            if (this._timer == null)
            {
                this._timer = new DispatcherTimer();
                this._timer.Tick += new System.EventHandler(this.OnWaitTime);
                this._timer.Interval = TimeSpan.FromSeconds(0.5d);
            }
            this._timer.Start();
        }

        /// <summary>
        /// 关闭连接时的转圈
        /// </summary>
        public void CloseSwitchTimer()
        {
            if (this._timer != null)
            {
                this._timer.Stop();
                // Dropping the reference makes the next ConnetingSwitchImage build a fresh timer;
                // speedCount is kept, so the next cycle continues from where this one stopped.
                this._timer = null;
                this.BgImg.Source = this._bgImage1;
            }
        }

        /// <summary>
        /// 连接提示时间每0.5S转圈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWaitTime(object sender, EventArgs e)
        {
            // Each half-second tick advances one frame: count 1 shows frame 1, 2 shows frame 2,
            // and 3 shows frame 3 and resets to 0, giving a 1.5-second loop.
            this.speedCount++;
            if (this.speedCount == 1)
            {
                this.BgImg.Source = this._bgImage1;
            }
            else if (this.speedCount == 2)
            {
                this.BgImg.Source = this._bgImage2;
            }
            else
            {
                this.BgImg.Source = this._bgImage3;
                this.speedCount = 0;
            }
        }

        // 创建等待1分钟的
        private void CreateConnectWaitTimer()
        {
            // Created only once; a timer still pending is simply started again.
            if (null == this._connectWaitTimer)
            {
                this._connectWaitTimer = new DispatcherTimer();
                this._connectWaitTimer.Tick += new System.EventHandler(this.OnConnectWaitTime);
                this._connectWaitTimer.Interval = TimeSpan.FromMinutes(1);//经过1分钟还不能连接成功显示“无法连接”提示
            }

            this._connectWaitTimer.Start();
        }

        // 1分钟后，连接不成功。
        private void OnConnectWaitTime(object sender, EventArgs e)
        {
            // 计时器停止
            if (null != this._connectWaitTimer)
            {
                // Stopping and clearing the timer makes it fire only once per start.
                this._connectWaitTimer.Stop();
                this._connectWaitTimer = null;
            }

            ProgramCaches caches = ProgramCaches.getInstence();
            HomeMainViewModel mainViewModel = caches.MainWindowVM;

            if (null != mainViewModel && null != mainViewModel.MenuTabControlVM && null != mainViewModel.MenuTabControlVM.DeviceCollection)
            {
                // 如果变化成苹果设备，不用处理
                List<DeviceDataViewModel> iosDevices = mainViewModel.MenuTabControlVM.DeviceCollection.ToList<DeviceDataViewModel>().FindAll(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice);

                if (null != iosDevices && iosDevices.Count > 0)
                {
                    return;
                }
            }

            // 还是不能连接
            if (this.DataContext is NoConnectViewModel)
            {
                // A visible hyperlink means the view model already offers help, so the tip is
                // skipped.
                if (this.DataContext is NoConnectViewModel model && model.HyperlinkVisible != Visibility.Visible)
                {
                    //显示“无法连接？”提示
                    CreateUnabletoConnectTips();
                }
            }
        }

        // 创建“无法连接”的提示
        public void CreateUnabletoConnectTips()
        {
            if (this.DataContext is NoConnectViewModel)
            {
                NoConnectViewModel model = this.DataContext as NoConnectViewModel;

                // The HyperlinkVisible check keeps a second call from rebuilding or replacing the
                // help the view model already shows.
                if (model.HyperlinkVisible != Visibility.Visible)
                {
                    // 不用此前的 "等待. " 行了
                    model.HyperlinkVisible = Visibility.Collapsed;
                    model.ConnectTextVisual = Visibility.Collapsed;

                    // 重新建立提示
                    unableConnectTips.Inlines.Clear();

                    // 分成连续的三块。
                    // 中间的[点击这里] 样式不同。
                    string[] tipsStringArray = LanguageResManager.GetResourceValue("connect_help_unableconnect_Tips").Split(new string[] { "XXXX" }, StringSplitOptions.None);

                    // 第一块
                    Run leftTips = new Run();
                    leftTips.Text = tipsStringArray[0];
                    leftTips.FontSize = 14;
                    leftTips.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    unableConnectTips.Inlines.Add(leftTips);

                    // The link-styled button sits inline between the two runs; the bottom
                    // alignment and -4 bottom margin line it up with the text baseline.
                    FontButtonControl clickHere = UITools.CreateReviewBtn("ClickHereStyle");
                    clickHere.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    clickHere.Margin = new Thickness(2, 0, 0, -4);
                    clickHere.FontSize = 14;

                    // 打开“无法连接诊断向导”
                    clickHere.Command = new RelayCommand(delegate (object parms)
                    {
                        OpenUnableToConnectDevcieTips();
                    });
                    unableConnectTips.Inlines.Add(clickHere);

                    // 最后一块
                    Run rightTips = new Run();
                    rightTips.Text = tipsStringArray[1];
                    rightTips.FontSize = 14;
                    rightTips.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    unableConnectTips.Inlines.Add(rightTips);

                    // 现在显示提示
                    unableConnectTips.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 打开“无法连接”的窗口
        /// </summary>
        private void OpenUnableToConnectDevcieTips()
        {
            // 打开“无法”连接窗口
            ProgramCaches caches = ProgramCaches.getInstence();
            ConnectHelpWindow dhWind = new ConnectHelpWindow();
            // Without a main window the dialog opens unowned at its default position.
            if (null != caches.MainWindowObject)
            {
                dhWind.Owner = caches.MainWindowObject;
                dhWind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // ShowDialog blocks until the help window closes.
            dhWind.ShowDialog();
        }
    }
}
