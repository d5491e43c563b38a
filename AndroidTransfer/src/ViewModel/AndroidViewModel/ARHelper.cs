/*
 * Static form of the wait-window helpers in ARDeviceManager. OpenWaitWindow builds a
 * CheckAPKWindow for a serial number on the UI thread, hooks its InitLoadEvent, opens it through
 * ToolsHelperView and returns the window's IsResult. CheckDeviceIsRunAPK takes the monitor as an
 * argument and returns false.
 */
using AdCommLibrary.MonitorDevice;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using System.Threading;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public static class ARHelper
    {
        public static bool CheckDeviceIsRunAPK(ARMonitorDevice arMonitorDevice, string serialNumber)
        {
            return false;
        }

        /// <summary>
        /// 打开等待窗口
        /// </summary>
        /// <returns></returns>
        private static bool OpenWaitWindow(string serialNumber)
        {
            bool result = false;
            // Returns false when no WPF Application exists.
            if (Application.Current == null)
            {
                return result;
            }
            // Invoke blocks until the window has been opened and IsResult read on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches.getInstence();
                CheckAPKWindow checkApkWindow = new CheckAPKWindow(serialNumber);
                checkApkWindow.InitLoadEvent += new CheckAPKWindow.InitLoadHanlder(checkApkWindow_InitLoadEvent);
                ToolsHelperView.OpenTipsWindow(checkApkWindow, serialNumber);
                result = checkApkWindow.IsResult;
            });
            return result;
        }

        /// <summary>
        /// Starts a foreground thread named StartAPKThread each time the window raises
        /// InitLoadEvent.
        /// </summary>
        private static void checkApkWindow_InitLoadEvent(CheckAPKWindow checkApkWindow, string serialNumber)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
            }));
            thread.Name = ("StartAPKThread");
            thread.Start();
        }
    }
}
