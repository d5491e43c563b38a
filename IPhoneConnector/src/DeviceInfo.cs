using System;

namespace IPhoneConnector
{
    /// <summary>
    /// The device facts the media and photo sync code reads, taken from the connected IPhone.
    /// Every device reached through this connector is an iOS device, which plays every media kind.
    /// </summary>
    public class DeviceInfo
    {
        private IPhone _iphone;

        public DeviceInfo(IPhone iphone)
        {
            _iphone = iphone;
        }

        public string DeviceName { get { return Property("DeviceName"); } }

        public string Version { get { return _iphone.ProductVersion; } }

        public string SerialNumber { get { return _iphone.SerialNumber; } }

        /// <summary>
        /// The UDID, which also names the device's backup folder.
        /// </summary>
        public string SerialNumberForHashing { get { return _iphone.DeviceId; } }

        /// <summary>
        /// The model identifier, for example "iPhone10,3" or "iPad2,1".
        /// </summary>
        public string Family { get { return _iphone.ProductType; } }

        /// <summary>
        /// Seconds east of UTC, from the lockdown values the IPhone collected when it connected.
        /// </summary>
        public long TimeZoneOffsetFromUTC
        {
            get
            {
                long seconds;
                return long.TryParse(Property("TimeZoneOffsetFromUTC"), out seconds) ? seconds : 0;
            }
        }

        public bool IsIosDevice { get { return true; } }

        public bool IsAirSync { get { return _iphone.AirSync; } }

        public bool IsSupportMusic { get { return true; } }
        public bool IsSupportVideo { get { return true; } }
        public bool IsSupportMovie { get { return true; } }
        public bool IsSupportiPodcast { get { return true; } }
        public bool IsSupportAudioBook { get { return true; } }
        public bool IsSupportMV { get { return true; } }
        public bool IsSupportTVShow { get { return true; } }
        public bool IsSupportRingtone { get { return true; } }
        public bool IsSupportiTunesU { get { return true; } }
        public bool IsSupportIBook { get { return true; } }

        private string Property(string key)
        {
            string value;
            return _iphone.IPhoneProperty != null && _iphone.IPhoneProperty.TryGetValue(key, out value) ? value : null;
        }
    }
}
