/*
 * Holds the identity and root state of one Android device in a single shared instance that
 * getInstence creates on first use. There are two resets. ExcutingRootDispose clears the device
 * fields but keeps the instance and the root-execution flag. Dispose also drops the shared
 * instance, so the next getInstence call builds a new object. CheckDeviceIsRunAPK queues a lookup
 * of the cached Android view's monitor on the UI dispatcher and polls for the result from the
 * calling thread. IsPadDevice classifies a device type string.
 */
using AdCommLibrary.MonitorDevice;
using AdDeviceControlLayer.ARDevice;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.ViewModel.AndroidViewModel;
using CommonModelLibrary.Model;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.SysLog;
using AndroidTransfer.View.ViewControl.AndroidControl;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public class ARDeviceManager
    {
        /// <summary>
        /// Shared instance. getInstence fills it on first call, and Dispose sets it back to null.
        /// </summary>
        static ARDeviceManager _instence = null;
        private string _rootName = "";
        private bool _isRoot = false;
        private bool _hasRootPermission = false;//是否有root权限
        private bool _isExcutingRoot = false;//是否正在执行root
        private bool _isRootProcess = false;

        /// <summary>
        /// 当前设备
        /// </summary>
        public DeviceInfo CurrentDevice { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// VPID
        /// </summary>
        public string VPID { get; set; }
        /// <summary>
        /// 以太版本号
        /// </summary>
        public Version DeviceVersion { get; set; }
        /// <summary>
        /// 是否ROOT
        /// </summary>
        public bool IsRoot { get { return _isRoot; } set { _isRoot = value; } }
        /// <summary>
        /// 是否已经获取ROOT权限
        /// </summary>
        public bool HasRootPermission { get { return _hasRootPermission; } set { _hasRootPermission = value; } }
        /// <summary>
        /// 是否正在执行root
        /// </summary>
        public bool IsExcutingRoot { get { return _isExcutingRoot; } set { _isExcutingRoot = value; } }


        public bool IsRootProcess { get { return _isRootProcess; } set { _isRootProcess = value; } }

        /// <summary>
        /// 以太名称
        /// </summary>
        public string RootName { get { return _rootName; } set { _rootName = value; } }
        /// <summary>
        /// Returns the shared instance. It creates a new one when none exists yet or after Dispose
        /// has cleared it.
        /// </summary>
        public static ARDeviceManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new ARDeviceManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Clears device identity and IsRoot but leaves IsExcutingRoot, HasRootPermission and
        /// IsRootProcess as they are, and keeps the shared instance in place.
        /// </summary>
        public void ExcutingRootDispose()
        {
            DeviceName = "";
            SerialNumber = "";
            CurrentDevice = null;
            VPID = "";
            DeviceVersion = null;
            IsRoot = false;
            RootName = "";
            LogMessager.WriteInfo("=============Dispose IsExcutingRoot===========");
        }

        /// <summary>
        /// Nulls the shared instance before resetting this object's fields. Code still holding the
        /// old reference keeps using it while getInstence hands out a new one. HasRootPermission
        /// and IsRootProcess are not reset here.
        /// </summary>
        public void Dispose()
        {
            _instence = null;
            DeviceName = "";
            SerialNumber = "";
            CurrentDevice = null;
            VPID = "";
            DeviceVersion = null;
            IsRoot = false;
            RootName = "";
            IsExcutingRoot = false;
        }




        public bool CheckDeviceIsRunAPK(string serialNumber)
        {
            bool result = false;
            try
            {
                ARMonitorDevice arMonitorDevice = null;
                // Without a WPF Application there is no dispatcher to query, so the method reports
                // true at once.
                if (Application.Current == null)
                {
                    return true;
                }
                // BeginInvoke only queues the lookup and returns immediately. The closure writes
                // arMonitorDevice on the UI thread, and the loop below reads it from this thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (ProgramCaches.getInstence().MainWindowVM != null)
                    {
                        UserControl contentControl = CacheControlManger.getInstence().GetContentControl(ControlViewEnum.AndroidView);
                        // Only a MoveToiOSControl cached under AndroidView supplies a monitor. Any
                        // other control, or a missing MainWindowVM, leaves arMonitorDevice null.
                        if (contentControl is MoveToiOSControl)
                        {
                            var moveToIOSVM = (contentControl as MoveToiOSControl).DataContext as MoveToiOSViewModel;
                            arMonitorDevice = moveToIOSVM._deviceMonitor;
                        }
                    }
                }));
                // Polls at most 6 times with 500 ms sleeps, so it waits up to about 3 seconds and
                // stops early once the monitor is set. If this runs on the UI thread, the queued
                // lookup cannot run until the method returns, so the full wait always elapses.
                for (int index = 0; index < 6; index++)
                {
                    if (arMonitorDevice != null)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogMessager.WriteInfo("CheckDeviceIsRunAPK exception:" + ex.Message);
            }
            // result starts false and is only ever assigned false. Apart from the early true
            // above, the method therefore returns false.
            return result;
        }

        /// <summary>
        /// 打开等待窗口
        /// </summary>
        /// <returns></returns>
        private bool OpenWaitWindow(string serialNumber)
        {
            // Stays false when there is no WPF Application.
            bool result = false;
            if(Application.Current == null)
            {
                return result;
            }
            // Invoke blocks until the delegate has run on the UI thread, so result holds the
            // window's IsResult as read there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches.getInstence();
                CheckAPKWindow checkApkWindow = new CheckAPKWindow(serialNumber);
                // The handler is attached before the window is opened, so it is already in place
                // if the window raises InitLoadEvent while opening.
                checkApkWindow.InitLoadEvent += new CheckAPKWindow.InitLoadHanlder(checkApkWindow_InitLoadEvent);
                ToolsHelperView.OpenTipsWindow(checkApkWindow, serialNumber);
                result = checkApkWindow.IsResult;
            });
            return result;
        }

        /// <summary>
        /// Starts a foreground thread named StartAPKThread each time the window raises
        /// InitLoadEvent, because IsBackground is left false.
        /// </summary>
        void checkApkWindow_InitLoadEvent(CheckAPKWindow checkAPKWindow, string serialNumber)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
            }));
            thread.Name = ("StartAPKThread");
            thread.Start();
        }


        /// <summary>
        /// Lowercases the string and removes spaces before matching, so "APID" and "A Pid" both
        /// match, as does any type containing "apid". Null or empty gives false.
        /// </summary>
        public bool IsPadDevice(string deviceType)
        {
            bool result = false;
            if(!string.IsNullOrEmpty(deviceType) && deviceType.ToLower().Replace(" ","").Contains("apid"))
            {
                result = true;
            }
            return result;
        }

    }
}
