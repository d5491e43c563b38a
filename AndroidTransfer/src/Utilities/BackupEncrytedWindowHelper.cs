/*
 * Keeps at most one BackupEncrytedWindow alive. GetInstance creates it on the WPF UI thread under
 * a lock and returns that same window until its Closed event clears the cached reference and
 * resets both status flags.
 */
using AndroidTransfer.View.WindowView;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// 解决BackupEncrytedWindow在桌面端被杀死时，因为AnyDroid未主动关闭该窗口而重复创建的问题
    /// </summary>
    public class BackupEncrytedWindowHelper
    {
        private static BackupEncrytedWindow backupEncryted = null;
        private static object lockObject = new object();

        /// <summary>
        /// A call from another thread is re-run on the dispatcher, so the cached field is read and
        /// the window created on the UI thread. With no WPF application, the current field,
        /// possibly null, is returned.
        /// </summary>
        public static BackupEncrytedWindow GetInstance(string deviceName, string deviceType)
        {
            var app = System.Windows.Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(() => GetInstance(deviceName, deviceType));
            }

            lock (lockObject)
            {
                if (backupEncryted == null && System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        backupEncryted = new BackupEncrytedWindow(deviceName, deviceType);
                        backupEncryted.Closed += BackupEncryted_Closed;
                    });
                }

                return backupEncryted;
            }
        }

        private static void BackupEncryted_Closed(object sender, System.EventArgs e)
        {
            backupEncryted = null;
            isWindowLoaded = false;
            isBuckupEncryted = false;
        }

        public static bool isWindowLoaded = false;
        public static bool isBuckupEncryted = false;
    }
}
