/*
 * Shows a spinning progress window while a background thread checks a device's connection and
 * permissions, then reports the outcome through the result callback passed to the constructor.
 * Given an address and port, it looks the device up, retries the connection, and may show
 * disconnect or app-closed tips before it checks permissions. Given a device info object, it goes
 * straight to the permission check. Dialogs raised from the worker open on the dispatcher with
 * this window hidden, and the callback is invoked on the dispatcher with this window as the
 * sender.
 */
using AdHttpCommLibrary.Communicate.Permission;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.ConnectStatusCotrol;
using CloudModernUI.Windows.Controls;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// CheckPermissionsView.xaml 的交互逻辑
    /// </summary>
    public partial class CheckPermissionsView : ModernWindow
    {
        /// <summary>
        /// Receives this window and the final result. It is invoked on the dispatcher and may be
        /// null.
        /// </summary>
        private Action<object, bool> _resultAction;
        public CheckPermissionsView()
        {
            InitializeComponent();
        }
        public CheckPermissionsView(string iPAddressPort, Action<object, bool> resultAction)
        {
            _resultAction = resultAction;
            InitializeComponent();
            // The check starts from the constructor, so the worker may report a result before the
            // caller shows the window.
            CheckDeviceStatus(iPAddressPort);
        }
        public CheckPermissionsView(ARDeviceInfo aRDeviceInfo, Action<object, bool> resultAction)
        {
            _resultAction = resultAction;
            InitializeComponent();
            LoadDataCheckDevicePermission(aRDeviceInfo);
        }
        private void Ring_Loaded(object sender, RoutedEventArgs e)
        {
            //旋转动画 
            DoubleAnimation dbAnimation = new DoubleAnimation(0, 360,
                new TimeSpan(0, 0, 0, 1, 0));
            // Turns once per second and repeats forever.
            dbAnimation.RepeatBehavior = RepeatBehavior.Forever;
            Ring_RT.BeginAnimation(RotateTransform.AngleProperty, dbAnimation);
        }

        /// <summary>
        /// 隐藏弹框
        /// </summary>
        private void HideWindow()
        {
            this.Hide();
        }
        /// <summary>
        /// 显示弹框
        /// </summary>
        private void ShowWindow()
        {
            this.Show();
        }

        public void CheckDeviceStatus(string iPAddressPort)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start Check Device Start");
            new Thread(() =>
            {
                DeviceManager manager = DeviceManager.getInstence();
                ARDeviceInfo aRDeviceInfo = manager.FindDeviceByDeviceIPAddressPort(iPAddressPort);
                // If no device matches, the result callback is called with false.
                if (aRDeviceInfo == null)
                {
                    CheckDeviceResultAction(false);
                    return;
                }
                bool isRet = false;
                int timeOut = 4000;
                // A status of 1 counts as connected. Values 0 and -1 to -3 decide which tip window
                // OpenCheckDeviceWindow shows.
                int type = manager.CheckDeviceStatus(iPAddressPort);
                if (type == 1)
                {
                    isRet = true;
                }

                //如果是WIFI，并且不是连接状态，需要再次尝试连接
                if (aRDeviceInfo.ConnectType == DeviceConnectEnum.WiFi && type != 0)
                {
                    //WIFI需要再接连一次
                    if (type != 1)
                    {
                        manager.TryConnect(iPAddressPort, timeOut);
                        type = manager.CheckDeviceStatus(iPAddressPort);
                        if (type != 1)
                        {
                            // After a failed retry, the tip is shown and then one more connection
                            // attempt is made.
                            OpenCheckDeviceWindow(type, iPAddressPort);
                            manager.TryConnect(iPAddressPort, timeOut);
                        }
                    }
                    isRet = type == 1;
                }
                else
                {
                    // Reached by non-WiFi devices and by WiFi devices with status 0. The tip for
                    // the status is shown (status 1 shows none), and then a connection attempt
                    // follows.
                    OpenCheckDeviceWindow(type, iPAddressPort);
                    manager.TryConnect(iPAddressPort, timeOut);
                }

                // A final status check can still set the result to true after the tip and the
                // reconnect.
                if (manager.CheckDeviceStatus(iPAddressPort) == 1)
                {
                    isRet = true;
                }


                if (isRet)
                {
                    // Permissions are checked only when the device ended up connected.
                    isRet = CheckDevicePermission(aRDeviceInfo);
                }
                CheckDeviceResultAction(isRet);
            })
            { IsBackground = true, Name = "CheckDeviceStatusThread" }.Start();
        }

        private void CheckDeviceResultAction(bool isRet)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                _resultAction?.Invoke(this, isRet);
            });
        }

        private void OpenCheckDeviceWindow(int type, string iPAddressPort)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // The progress window is hidden before any tip opens and shown again after
                // OpenTipsWindow returns. Other status values just hide and reshow it.
                HideWindow();
                switch (type)
                {
                    // Values -3 to -1 show the disconnected tip; 0 shows the app-closed tip.
                    case -3:
                    case -2:
                    case -1:
                        ToolsHelperView.OpenTipsWindow(new DeviceDisConnectControl(iPAddressPort), "");
                        break;
                    case 0:
                        ToolsHelperView.OpenTipsWindow(new DeviceAppCloseControl(iPAddressPort), "");
                        break;
                    default:
                        break;
                }
                ShowWindow();
            });
        }

        /// <summary>
        /// 检查设备权限
        /// </summary>
        /// <param name="aRDevice"></param>
        private void LoadDataCheckDevicePermission(ARDeviceInfo aRDevice)
        {
            new Thread(() =>
            {
                bool isRet = CheckDevicePermission(aRDevice);
                CheckDeviceResultAction(isRet);
            })
            { IsBackground = true, Name = "CheckDeviceLoadPermissionThread" }.Start();
        }

        /// <summary>
        /// Recurses while the device reports a nonzero permission value and the user confirms the
        /// prompt. A declined prompt or a null device gives false; a value of 0 gives true.
        /// </summary>
        private bool CheckDevicePermission(ARDeviceInfo aRDevice)
        {
            bool isRet = false;
            if (aRDevice != null)
            {
                if (StartCheckDevicePermission(aRDevice.IPAddressPort) != 0)
                {
                    if (aRDevice != null && OpenPermissionOperWindows(aRDevice))
                    {
                        isRet = CheckDevicePermission(aRDevice);
                    }
                }
                else
                {
                    isRet = true;
                }
            }
            return isRet;
        }

        private int StartCheckDevicePermission(string iPAddressPort)
        {
            // -1 is returned when the HTTP check throws, so a failed request counts as missing
            // permission.
            int permissionvalue = -1;
            try
            {
                permissionvalue = new HttpGrantedPermission(iPAddressPort).CheckDevicePermisson();
            }
            catch (Exception ex)
            {
            }
            return permissionvalue;
        }
        

        public bool OpenPermissionOperWindows(ARDeviceInfo aRDevice)
        {
            bool isRet = false;
            // Invoke blocks the worker until the prompt sequence finishes, so isRet is set before
            // it is returned.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                HideWindow();
                // Set to false while the confirm window is open and set back to true afterward.
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = false;
                PermissionComfirmWindow comfirmWindow = new PermissionComfirmWindow();
                ToolsHelperView.OpenTipsWindow(comfirmWindow, aRDevice?.SerialNumber);
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = true;
                if (comfirmWindow.IsResult)
                {
                    isRet = true;
                }
                ShowWindow();
            });
            return isRet;
        }
    }
}
