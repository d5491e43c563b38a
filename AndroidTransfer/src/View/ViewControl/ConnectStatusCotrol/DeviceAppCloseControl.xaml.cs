/*
 * A window for a device identified by an IP-and-port string, from which the connection can be
 * retried in the background or the device disconnected. TryConnectTask loops on
 * DeviceManager.TryConnect until the device reports connected, then closes the window on the UI
 * thread. ReleaseTask stops that loop through the shared _cts and _isBreak fields.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CloudModernUI.Windows.Controls;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;
using CommonModelLibrary.Utility;
using AndroidTransfer.View.ViewControl.AndroidMover;

namespace AndroidTransfer.View.ViewControl.ConnectStatusCotrol
{
    /// <summary>
    /// DeviceAppCloseControl.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceAppCloseControl : ModernWindow
    {
        #region 变量定义
        /// <summary>
        /// Source for the current connect loop; TryConnectTask cancels the previous one before
        /// replacing it.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by ReleaseTask and never cleared, so after ReleaseTask any later TryConnectTask loop
        /// exits on its first check.
        /// </summary>
        private bool _isBreak = false;
        private string _iPAddressPort = "";
        #endregion 变量定义

        #region 属性操作
        /// <summary>
        /// Set true by the connect loop once DeviceManager reports the device connected; while
        /// true, a later TryConnectTask skips the loop and just closes the window.
        /// </summary>
        public bool IsConnected { get; set; }
        #endregion 属性操作

        #region 操作方法
        /// <summary>
        /// 初始化新实例，设备连接状态窗体
        /// </summary>
        /// <param name="iPAddressPort">设备连接信息</param>
        public DeviceAppCloseControl(string iPAddressPort)
        {
            this.IsConnected = false;
            this._iPAddressPort = iPAddressPort;
            InitializeComponent();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Hands the device to the move view model's disconnect handler. If other devices are still
        /// connected, it then opens a ConnectView tips window whose flag is true when the device's
        /// ConnectType is not the enum default. The window closes even if the device is not found.
        /// </summary>
        private void btn_disConnect_Click(object sender, RoutedEventArgs e)
        {
            DeviceManager deviceManager = DeviceManager.getInstence();
            CommonModelLibrary.Model.ARDeviceInfo deviceInfo = deviceManager.FindDeviceByDeviceIPAddressPort(_iPAddressPort);
            if (deviceInfo!=null)
            {
                ProgramCaches.getInstence().MoveToiOSVM.deviceMonitor_ARDeviceDisconnectEvent(deviceInfo);
                if (deviceManager.ConnectedDevices.Count > 0)
                    ToolsHelperView.OpenTipsWindow(new ConnectView(deviceInfo.ConnectType != default(CommonModelLibrary.Model.DeviceConnectEnum)), "");
            }
            this.Close();
        }
        #region MEW控制
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging starts only when the press lands directly on a Grid, so buttons and other
            // child controls keep their own mouse handling.
            if ((e.OriginalSource is Grid) && (e.LeftButton == MouseButtonState.Pressed))
            {
                this.DragMove();
            }
        }
        #endregion
        private void DisconnectPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void ModernWindow_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 尝试连接设备
        /// </summary>
        public void TryConnectTask()
        {
            if(this._cts!=null)
            {
                this._cts.Cancel();
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            this._cts = cts;
            Task t = new Task(() =>
            {
                // Cancellation and _isBreak are checked only at the top of each pass, so a
                // TryConnect already in progress finishes before the loop exits; passes follow one
                // another with no pause.
                while (!this.IsConnected)
                {
                    if (cts.IsCancellationRequested || _isBreak)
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
                if (IsConnected && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { this.Close(); }));
                }
            }, token);
            // Logs once when this source is cancelled, either by a newer TryConnectTask or by
            // ReleaseTask.
            token.Register(() => { LogMessager.WriteInfo("DeviceDisConnectControl Cancle TryConnectTask"); });
            t.Start();
        }
        /// <summary>
        /// 释放任务资源
        /// </summary>
        public void ReleaseTask()
        {
            // Does nothing before the first TryConnectTask; _isBreak is set even when Cancel
            // throws, so the loop still stops.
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
        #endregion 操作方法


    }
}
