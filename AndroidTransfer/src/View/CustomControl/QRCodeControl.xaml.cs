/*
 * Shows a WiFi pairing QR code and reacts to connection progress reported by the shared
 * ARMonitorHttpWifiDevice instance. On Loaded the control builds the code image on a background
 * task and subscribes to the device's connecting, invalid-QR and connect-error events. Unloaded
 * stops the expiry timer, detaches those handlers and stops the animation. A connecting event
 * starts a rotating ring plus a four-frame WiFi image cycle driven by a worker loop, and a connect
 * error or unload ends it through the isStopAnimation flag. A failed internet check, a null QR
 * result, an invalid-QR event or a timer tick each show a default image with a refresh button that
 * reruns CreateQRCode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using ToolsHelper;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using AndroidTransfer.Utilities;
using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;

namespace AndroidTransfer.View.CustomControl
{
    public partial class QRCodeControl : UserControl
    {
        /// <summary>
        /// Bindable flag, false by default; OnConnectTipChanged pushes each change to the
        /// connect-tip panel's visibility.
        /// </summary>
        public static readonly DependencyProperty IsShowConnectTipProperty =
                   DependencyProperty.Register("IsShowConnectTip", typeof(bool), typeof(QRCodeControl), new PropertyMetadata(false, OnConnectTipChanged));

        public bool IsShowConnectTip
        {
            get
            {
                return (bool)GetValue(IsShowConnectTipProperty);
            }
            set
            {
                SetValue(IsShowConnectTipProperty, value);
            }
        }

        /// <summary>
        /// Runs only when the value actually changes: true makes the tip panel Visible, false makes
        /// it Collapsed, and a sender that is not a QRCodeControl is ignored.
        /// </summary>
        private static void OnConnectTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QRCodeControl control = d as QRCodeControl;
            if (control != null)
            {
                control.P_ConnectTipPanel.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Expiry timer built by CreateTimer; it is null whenever no timer is running, which is
        /// what UnRegisterTimer checks.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Frames of the connecting animation, indexed 0 to 3 by imageIndex.
        /// </summary>
        private ImageSource[] connectingIMG;

        public QRCodeControl()
        {
            this.InitializeComponent();
            // Frames are loaded once here, so the animation loop and StopWiFiConnectingAnimation
            // read them without further resource lookups.
            if (this.connectingIMG == null) this.connectingIMG = new ImageSource[4];
            this.connectingIMG[0] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi1");
            this.connectingIMG[1] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi2");
            this.connectingIMG[2] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi3");
            this.connectingIMG[3] = LanguageResManager.GetImageSourceValue("WiFiConnecting_WiFi4");
        }

        private bool loaded;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.CreateQRCode();
            loaded = true;

            // Handlers are attached to a process-wide instance, so UserControl_Unloaded must
            // remove them, or the instance keeps this control reachable and keeps calling it.
            ARMonitorHttpWifiDevice mListenCurrentDeviceInstance = ARMonitorHttpWifiDevice.getInstence();
            mListenCurrentDeviceInstance.ARConnectingWifiEvent += new ARMonitorHttpWifiDevice.ARConnectingWifiHandler(QRCodeControl_ARConnectingWifiEvent);
            mListenCurrentDeviceInstance.ARWifiQRInvalidEvent += new ARMonitorHttpWifiDevice.ARWifiQRInvalidHandler(WifiConnect_ARWifiQRInvalidEvent);
            mListenCurrentDeviceInstance.ARConnectErrorWifiEvent += new ARMonitorHttpWifiDevice.ARConnectErrorWifiHandler(WifiConnect_ARConnectErrorWifiEvent);
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnRegisterTimer();

            ARMonitorHttpWifiDevice mListenCurrentDeviceInstance = ARMonitorHttpWifiDevice.getInstence();
            // Removing a newly built delegate works because delegate removal matches on target and
            // method, not on the delegate instance.
            mListenCurrentDeviceInstance.ARConnectingWifiEvent -= new ARMonitorHttpWifiDevice.ARConnectingWifiHandler(QRCodeControl_ARConnectingWifiEvent);
            mListenCurrentDeviceInstance.ARWifiQRInvalidEvent -= new ARMonitorHttpWifiDevice.ARWifiQRInvalidHandler(WifiConnect_ARWifiQRInvalidEvent);
            mListenCurrentDeviceInstance.ARConnectErrorWifiEvent -= new ARMonitorHttpWifiDevice.ARConnectErrorWifiHandler(WifiConnect_ARConnectErrorWifiEvent);

            this.StopWiFiConnectingAnimation();
        }

        private void WifiConnect_ARConnectErrorWifiEvent(ARDeviceInfo deviceInfo, int statusCode)
        {
            this.StopWiFiConnectingAnimation();
        }
        /// <summary>
        /// The check and the UI changes are marshalled to the UI thread because Timer_Tick touches
        /// controls; reusing Timer_Tick gives the same expired state as the 180 second timer.
        /// </summary>
        private void WifiConnect_ARWifiQRInvalidEvent(bool isInvalid)
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                // The notification is ignored once the control is no longer loaded, or when
                // isInvalid is false.
                if (this.IsLoaded && isInvalid)
                {
                    this.Timer_Tick(null, null);
                }
            });
        }
        private void QRCodeControl_ARConnectingWifiEvent(ARDeviceInfo deviceInfo)
        {
            this.AnimationWiFiConnecting();
        }

        /// <summary>
        /// Either shows the offline fallback and returns at once, or shows the busy spinner and
        /// generates the code on a background task.
        /// </summary>
        private void CreateQRCode()
        {
            // Offline path: default image and refresh button, then a worker polls every 500 ms
            // until the main-thread check finds the main window loaded, shows the alert there and
            // ends the loop.
            if (!RegisterManage.VerifyInternetConnected())
            {
                this.P_CodeIMG.Source = LanguageResManager.GetImageSourceValue("NotConnect_DetaultQRCode");
                this.P_QRCodeRefresh.Visibility = Visibility.Visible;

                MainWindow main = ProgramCaches.getInstence().MainWindowObject;
                if (main != null)
                {
                    FunctionInvoke.InvokeByTaskFactory(() =>
                    {
                        bool isBreak = false;
                        while (true)
                        {
                            FunctionInvoke.InvokeByMainThread(() =>
                            {
                                if (main.IsLoaded)
                                {
                                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Tips2"), ButtonType.Ok, false, "", ImageType.Alert);
                                    isBreak = true;
                                }
                            });

                            if (isBreak) break;

                            Thread.Sleep(500);
                        }
                    });
                }
                return;
            }

            // Online path: hide refresh, connecting panel and QR border, and show the checked
            // spinner until the task below finishes.
            this.P_QRCodeRefresh.Visibility = Visibility.Collapsed;
            this.P_ConnectingPanel.Visibility = Visibility.Collapsed;
            this.P_QRBorder.Visibility = Visibility.Collapsed;
            this.P_Animation.Visibility = Visibility.Visible;
            this.P_Animation.IsChecked = true;
            this.P_CodeIMG.Source = null;

            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                // Generation runs off the UI thread; the bytes are turned into a bitmap on the UI
                // thread, where it is assigned to P_CodeIMG.
                byte[] qrcByte = new Utilities.QRCodeManager.QRCodeTool().CreateNewQRData();
                if (qrcByte != null)
                {
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        BitmapSource temp = ImageHelper.GetBitmapSource(qrcByte);
                        this.P_CodeIMG.Source = temp;
                    });
                }
                else
                {
                    // A null result means no code could be made, so the same fallback as the
                    // offline path is shown.
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        this.P_CodeIMG.Source = LanguageResManager.GetImageSourceValue("NotConnect_DetaultQRCode");
                        this.P_QRCodeRefresh.Visibility = Visibility.Visible;
                    });
                }

                // Runs after either branch, so the spinner is hidden and the border shown whether
                // or not generation succeeded.
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    this.P_Animation.Visibility = Visibility.Collapsed;
                    this.P_Animation.IsChecked = false;
                    this.P_QRBorder.Visibility = Visibility.Visible;
                });
            }, 500);
        }

        private void RefreshCode_Click(object sender, RoutedEventArgs e)
        {
            this.CreateQRCode();
        }

        #region 计时器方法
        /// <summary> 创建定时器 </summary>
        private void CreateTimer()
        {
            //先释放旧的定时器
            this.UnRegisterTimer();
            // The old timer is released first so only one Tick subscription exists; it fires after
            // 180 seconds and Timer_Tick stops it, so it behaves as a one-shot.
            this.timer = new System.Windows.Threading.DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(180.0);
            this.timer.Tick += new EventHandler(Timer_Tick);
            this.timer.Start();
        }
        /// <summary> 销毁计时器 </summary>
        private void UnRegisterTimer()
        {
            if (this.timer != null)
            {
                // Detaching and dropping the reference keeps a stopped timer from calling
                // Timer_Tick again.
                this.timer.Tick -= new EventHandler(Timer_Tick);
                this.timer.Stop();
                this.timer = null;
            }
        }
        #endregion

        #region 清除
        /// <summary> 定时器事件 </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Also called directly with null arguments by WifiConnect_ARWifiQRInvalidEvent;
            // stopping the timer first makes the expiry fire once.
            this.UnRegisterTimer();
            this.P_CodeIMG.Source = LanguageResManager.GetImageSourceValue("NotConnect_DetaultQRCode");
            this.P_QRCodeRefresh.Visibility = Visibility.Visible;
        }
        #endregion

        #region Wifi连接动画
        /// <summary>
        /// Current frame in connectingIMG; the worker loop advances it and
        /// StopWiFiConnectingAnimation resets it to 0.
        /// </summary>
        private int imageIndex;
        /// <summary>
        /// Set on the UI thread by StopWiFiConnectingAnimation and polled by the worker after each
        /// 600 ms sleep, so the loop ends within one sleep of a stop.
        /// </summary>
        private bool isStopAnimation;
        /// <summary> 开启Wifi玻连接动画 </summary>
        private void AnimationWiFiConnecting()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                this.P_Tip_Connect.Visibility = System.Windows.Visibility.Collapsed;
                this.P_Tip_Connecting.Visibility = System.Windows.Visibility.Visible;
                this.P_ConnectingPanel.Visibility = System.Windows.Visibility.Visible;
                // Spins the ring to 360 degrees over 3 seconds and repeats forever until
                // StopWiFiConnectingAnimation clears the animation.
                DoubleAnimation animationCircle = new DoubleAnimation();
                animationCircle.To = 360;
                animationCircle.Duration = TimeSpan.FromSeconds(3);
                animationCircle.RepeatBehavior = RepeatBehavior.Forever;
                this.P_CircleIMG_TT.BeginAnimation(RotateTransform.AngleProperty, animationCircle);
            });
            // Cleared before the worker starts so an earlier stop does not end the new loop at
            // once.
            this.isStopAnimation = false;
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                while (true)
                {
                    Thread.Sleep(600);
                    if (this.isStopAnimation) break;
                    // Starting from 0 after a stop, frames shown are 1, 2, 3; once the index
                    // exceeds 2 it becomes -1, so the next increment gives 0 and the cycle 0, 1,
                    // 2, 3 repeats.
                    imageIndex++;
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        // The callback reads the shared imageIndex when it runs, so the value is
                        // clamped to the last frame to stay inside the array.
                        if (imageIndex >= connectingIMG.Length) { imageIndex = connectingIMG.Length - 1; }
                        this.P_WiFiIMG.Source = connectingIMG[imageIndex];
                    });
                    if (imageIndex > 2) { imageIndex = -1; }
                }
            });
        }
        /// <summary> 停止Wifi玻连接动画 </summary>
        private void StopWiFiConnectingAnimation()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                // Runs on the UI thread: flags the worker to stop, shows frame 0 and swaps the
                // connecting tip back to the connect tip.
                this.isStopAnimation = true;
                this.imageIndex = 0;
                this.P_WiFiIMG.Source = connectingIMG[0];
                // Passing null as the animation removes the running rotation from AngleProperty.
                this.P_CircleIMG_TT.BeginAnimation(RotateTransform.AngleProperty, null);
                this.P_ConnectingPanel.Visibility = System.Windows.Visibility.Collapsed;

                this.P_Tip_Connect.Visibility = System.Windows.Visibility.Visible;
                this.P_Tip_Connecting.Visibility = System.Windows.Visibility.Collapsed;
            });
        }
        #endregion
    }
}
