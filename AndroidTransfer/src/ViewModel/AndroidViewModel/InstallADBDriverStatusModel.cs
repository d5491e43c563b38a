/*
 * Holds one device's ADB driver install state: a driver name, a serial number, a unique id and
 * three flags, all plain get/set properties with no checks.
 */
namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public class InstallADBDriverStatusModel
    {
        // Fields
        private string _driverName;
        /// <summary>
        /// The string fields have no initializer, so they read null until set.
        /// </summary>
        private string _deviceSeriaNumber;
        private string _deviceUniqueId;
        /// <summary>
        /// All three flags start false until a caller sets them.
        /// </summary>
        private bool _isInstalling = false;
        private bool _isAlreadyInstalDriver = false;
        private bool _installStatus = false;


        // Properties
        public string DriverName
        {
            get { return _driverName; }
            set { _driverName = value; }
        }

        public string DeviceSeriaNumber
        {
            get { return _deviceSeriaNumber; }
            set { _deviceSeriaNumber = value; }
        }

        public string DeviceUniqueId
        {
            get { return _deviceUniqueId; }
            set { _deviceUniqueId = value; }
        }

        public bool IsInstalling
        {
            get { return _isInstalling; }
            set { _isInstalling = value; }
        }

        public bool IsAlreadyInstalDriver
        {
            get { return _isAlreadyInstalDriver; }
            set { _isAlreadyInstalDriver = value; }
        }

        /// <summary>
        /// Setting this leaves IsInstalling unchanged, and the reverse is also true.
        /// </summary>
        public bool InstallStatus
        {
            get { return _installStatus; }
            set { _installStatus = value; }
        }
    }
}
