using IPhoneConnector;

namespace AirBackupManager.Model
{
    /// <summary>
    /// One iPhone seen over Wi-Fi: its serial numbers and its connection.
    /// </summary>
    public class WifiDeviceModel
    {
        public string SerialNumber { get; set; }

        /// <summary>
        /// The device identifier a backup folder is named after.
        /// </summary>
        public string SerialNumberForHashing { get; set; }

        public IPhone _phone;
    }
}
