/*
 * A connecting window for a device identified by an IP-and-port string. While it is loaded, a
 * rotating ring and a four-frame WiFi image animation play, and TryConnectTask can retry the
 * connection in the background until the device reports connected, then close the window. The
 * frame animation runs as a background loop that reads the shared isStopAnimation and imageIndex
 * fields and sets each frame through the main thread. Closing the window calls
 * StopWiFiConnectingAnimation, which sets the flag that ends that loop, while ReleaseTask ends the
 * connect loop through _cts and _isBreak.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CloudModernUI.Windows.Controls;
using ToolsHelper;
using System.Threading.Tasks;
using AndroidTransfer.Utilities;
using AndroidTransfer.Controls;
using ToolsHelper.SysLog;
using CommonModelLibrary.Utility;
using AndroidTransfer.View.ViewControl.AndroidMover;

namespace AndroidTransfer.View.ViewControl.ConnectStatusCotrol
{
    /// <summary>
    /// DeviceDisConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceDisConnectControl : ModernWindow
    {
        #region 变量定义
        /// <summary>
        /// 结束连接动画标识符
        /// </summary>
        private bool isStopAnimation;
        /// <summary>
        /// 当前播放的连接图片索引
        /// </summary>
        private int imageIndex;
        /// <summary>
        /// 连接状态图片数组
        /// </summary>
        private ImageSource[] connectingIMG;
        /// <summary>
        /// Source for the current connect loop; each TryConnectTask cancels the previous one before
        /// replacing it.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by ReleaseTask and never cleared, so afterwards any later connect loop ends on its
        /// first check.
        /// </summary>
        private bool _isBreak = false;
        private string _iPAddressPort = "";
        #endregion 变量定义

        #region 属性操作
        /// <summary>
        /// Set by the connect loop when the device reports connected; once true, another
        /// TryConnectTask skips the loop and only closes the window.
        /// </summary>
        public bool IsConnected { get; set; }
        #endregion 属性操作

        #region 操作方法
        /// <summary>
        /// 初始化新实例，设备连接状态窗体
        /// </summary>
        /// <param name="iPAddressPort">设备连接信息</param>
        public DeviceDisConnectControl(string iPAddressPort)
        {
            this.IsConnected = false;
            this._iPAddressPort = iPAddressPort;
            InitializeComponent();
            // The field starts null in each new instance, so the four-slot array is created here;
            // frames WiFi1 to WiFi4 fill indices 0 to 3, which the frame animation cycles through.
            if (connectingIMG == null)
            {
                connectingIMG = new ImageSource[4];
            }
            connectingIMG[0] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi1");
            connectingIMG[1] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi2");
            connectingIMG[2] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi3");
            connectingIMG[3] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi4");
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.AnimationWiFiConnecting();
        }

        /// <summary>
        /// 开始WiFi连接中的动画，启动一个线程播放WiFi图片动画效果
        /// </summary>
        private void AnimationWiFiConnecting()
        {
            //播放外圆旋转动画
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                // The ring turns to 360 degrees every 3 seconds and repeats forever until
                // StopWiFiConnectingAnimation removes it with a null animation.
                P_ConnectingPanel.Visibility = Visibility.Visible;
                DoubleAnimation animationOne = new DoubleAnimation();
                animationOne.To = 360;
                animationOne.Duration = TimeSpan.FromSeconds(3);
                animationOne.RepeatBehavior = RepeatBehavior.Forever;
                this.P_CircleIMG_TT.BeginAnimation(RotateTransform.AngleProperty, animationOne);
            }));
            //播放WiFi图片帧动画
            this.isStopAnimation = false;
            // The frame loop sleeps 600 ms and then checks isStopAnimation, so it ends up to 600
            // ms after the flag is set; the flag is reset to false just before, so a loop started
            // after a stop keeps running.
            FunctionInvoke.InvokeByTaskFactory(new Action(() =>
            {
                while (true)
                {
                    Thread.Sleep(600);
                    if (this.isStopAnimation)
                        break;
                    // Frames cycle 1, 2, 3, 0: the index goes up before each frame, and once it
                    // passes 2 it is set to -1 so the next increment gives 0. From 0 the ticks
                    // show frame 1, then 2, then 3 (after which the index becomes -1), then 0.
                    this.imageIndex++;
                    FunctionInvoke.InvokeByMainThread(
                        new Action(() =>
                        {
                            // Clamps an index past the end to the last frame, 3 for the four
                            // frames.
                            if (this.imageIndex >= connectingIMG.Length)
                            {
                                this.imageIndex = connectingIMG.Length - 1;
                            }
                            P_WiFiIMG.Source = connectingIMG[this.imageIndex];
                        }));
                    if (this.imageIndex > 2)
                    {
                        this.imageIndex = -1;
                    }
                }
            }));
        }
        /// <summary>
        /// 停止连接动画
        /// </summary>
        private void StopWiFiConnectingAnimation()
        {
            // Runs the whole stop on the main thread: it sets the flag that ends the frame loop,
            // shows frame 0, removes the ring's rotation by passing null to BeginAnimation and
            // hides the connecting panel.
            FunctionInvoke.InvokeByMainThread(new Action (() =>
            {
                this.isStopAnimation = true;
                this.imageIndex = 0;
                this.P_WiFiIMG.Source = this.connectingIMG[0];
                this.P_CircleIMG_TT.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
                P_ConnectingPanel.Visibility = Visibility.Collapsed;   
            }));
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            //如果窗体关闭了，需要关闭动画效果线程
            this.StopWiFiConnectingAnimation();
        }

        #region MEW控制
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.OriginalSource is Grid) && (e.LeftButton == MouseButtonState.Pressed))
            {
                this.DragMove();
            }
        }
        #endregion
        /// <summary>
        /// 将控制修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisconnectPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window takes the panel's new size, so it grows and shrinks with its content.
            this.Height = e.NewSize.Height;
            this.Width= e.NewSize.Width;
        }

        /// <summary>
        /// 重连设备按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_disConnect_Click(object sender, RoutedEventArgs e)
        {
            // Hands the device to the move view model's disconnect handler. When other devices are
            // still connected, it then opens a ConnectView tips window whose flag is true when
            // ConnectType differs from the enum default. The window closes whether or not the
            // device was found.
            DeviceManager deviceManager = DeviceManager.getInstence();
            CommonModelLibrary.Model.ARDeviceInfo deviceInfo = deviceManager.FindDeviceByDeviceIPAddressPort(_iPAddressPort);
            if(deviceInfo!=null)
            {
                ProgramCaches.getInstence().MoveToiOSVM.deviceMonitor_ARDeviceDisconnectEvent(deviceInfo);
                if (deviceManager.ConnectedDevices.Count>0)
                ToolsHelperView.OpenTipsWindow(new ConnectView(deviceInfo.ConnectType != default(CommonModelLibrary.Model.DeviceConnectEnum)), "");
            }
            this.Close();
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 尝试连接设备
        /// </summary>
        public void TryConnectTask()
        {
            if (this._cts != null)
            {
                this._cts.Cancel();
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            this._cts = cts;
            Task t = new Task(() =>
            {
                // Each pass calls TryConnect with 5000 as its second argument and then asks
                // whether the device is connected. Cancellation and _isBreak are checked only at
                // the top of a pass, so an attempt in progress completes first, and there is no
                // pause between passes.
                while (!this.IsConnected)
                {
                    if (cts.IsCancellationRequested||_isBreak)
                    {
                        break;
                    }
                    CommonModelLibrary.Utility.DeviceManager manager = DeviceManager.getInstence();
                    manager.TryConnect(_iPAddressPort, 5000);
                    if (manager.IsConnectedDevice(this._iPAddressPort))
                    {
                        this.IsConnected = true;
                        break;
                    }
                }
                // The close is moved to the UI thread through the dispatcher and is skipped if
                // Application.Current is null.
                if (IsConnected && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { this.Close(); }));
                }
            }, token);
            // Logs when this source is cancelled, by a later TryConnectTask or by ReleaseTask.
            token.Register(() => { LogMessager.WriteInfo("DeviceDisConnectControl Cancle TryConnectTask"); });
            t.Start();
        }
        /// <summary>
        /// 释放任务资源
        /// </summary>
        public void ReleaseTask()
        {
            // Does nothing before the first TryConnectTask; _isBreak is set whether or not Cancel
            // throws, so the loop stops either way.
            if (_cts != null)
            {
                try
                {
                    _cts.Cancel();
                    _isBreak = true;
                }
                catch (Exception ex)
                {
                    _isBreak = true;
                }
            }
        }

        private void WiFiConnectFailedPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion 操作方法

    }
}
