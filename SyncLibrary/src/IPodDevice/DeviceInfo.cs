// SyncLibrary's description of a connected iOS device (its callers name the namespace
// CalrivioPodLib.IPodDevice): IPhoneConnector's DeviceInfo, with what the program reads besides:
// the family as an IPodFamily (the product type stays in ProType), the device type and the
// capacities, read from the lockdown values IPhone.QueryDeviceInfo collects in IPhone.IPhoneProperty.
using IPhoneConnector;
using SyncLibrary.IPodDevice.FileSystems;
using System.Collections.Generic;

namespace SyncLibrary.IPodDevice
{
    public class DeviceInfo : IPhoneConnector.DeviceInfo
    {
        private readonly IPhone iphone;
        private string deviceName;

        public DeviceInfo(IPhone iphone) : base(iphone)
        {
            this.iphone = iphone;
            ProType = base.Family;
            Family = FamilyOf(ProType);
            DeviceType = TypeOf(Family);
            TotalDataAvailable = GetLong("TotalDataAvailable");
        }

        /// <summary>The name the device gives, or the one the program set after renaming it.</summary>
        public new string DeviceName
        {
            get { return deviceName ?? base.DeviceName; }
            set { deviceName = value; }
        }

        /// <summary>The product type, e.g. "iPhone12,1".</summary>
        public string ProType { get; private set; }
        public new IPodFamily Family { get; private set; }
        public DeviceTypeEnum DeviceType { get; private set; }
        public string UniqueChipID { get { return Get("UniqueChipID"); } }
        /// <summary>Free bytes; IPod.RefreshTotalDataAvailable reads it again.</summary>
        public long TotalDataAvailable { get; set; }
        public long TotalDiskCapacity { get { return GetLong("TotalDiskCapacity"); } }
        public long TotalSystemCapacity { get { return GetLong("TotalSystemCapacity"); } }
        public long MobileApplicationUsage { get { return GetLong("MobileApplicationUsage"); } }

        private string Get(string key)
        {
            Dictionary<string, string> values = iphone.IPhoneProperty;
            string value;
            return values != null && values.TryGetValue(key, out value) ? value : null;
        }

        private long GetLong(string key)
        {
            long value;
            return long.TryParse(Get(key), out value) ? value : 0;
        }

        private static readonly Dictionary<string, IPodFamily> families = new Dictionary<string, IPodFamily>
        {
            { "iPhone10,3", IPodFamily.iPhoneX }, { "iPhone10,6", IPodFamily.iPhoneX },
            { "iPhone11,2", IPodFamily.iPhoneXS },
            { "iPhone11,4", IPodFamily.iPhoneXS_Max }, { "iPhone11,6", IPodFamily.iPhoneXS_Max },
            { "iPhone11,8", IPodFamily.iPhoneXR },
            { "iPhone12,1", IPodFamily.iPhone11 },
            { "iPhone12,3", IPodFamily.iPhone11_Pro },
            { "iPhone12,5", IPodFamily.iPhone11_Pro_Max }
        };

        /// <summary>The family of a product type ("iPhone11,8" is iPhoneXR); unlisted ones by their prefix.</summary>
        public static IPodFamily FamilyOf(string productType)
        {
            IPodFamily family;
            if (string.IsNullOrEmpty(productType))
                return IPodFamily.Unknown;
            if (families.TryGetValue(productType, out family))
                return family;
            if (productType.StartsWith("iPhone"))
                return IPodFamily.iPhone;
            if (productType.StartsWith("iPad"))
                return IPodFamily.iPad;
            if (productType.StartsWith("iPod"))
                return IPodFamily.iPod_Touch;
            return IPodFamily.Unknown;
        }

        private static DeviceTypeEnum TypeOf(IPodFamily family)
        {
            if (family == IPodFamily.iPad)
                return DeviceTypeEnum.iPad;
            if (family == IPodFamily.iPod_Touch)
                return DeviceTypeEnum.iPod;
            return DeviceTypeEnum.iPhone;
        }
    }
}
