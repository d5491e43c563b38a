namespace AirBackupManager.Manager
{
    /// <summary>
    /// State shared by the Wi-Fi backups: one device backs up at a time.
    /// </summary>
    public class WiFiDaemoDeviceManager
    {
        public static readonly object _lockBackuping = new object();

        /// <summary>
        /// Serial number of the device backing up now; "" when none.
        /// </summary>
        public static string _currentBackupDevice = "";
    }
}
