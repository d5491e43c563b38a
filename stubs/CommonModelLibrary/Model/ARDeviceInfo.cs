// Stands in for CommonModelLibrary.Model of the absent CommonModelLibrary: the data the program
// keeps about one connected Android phone. The phone's companion app reports the lower-case fields
// (DeviceBaseInfo, StorageModel); the device monitor fills them and registers the device with
// CommonModelLibrary.Utility.DeviceManager.
using System.Collections.Generic;

namespace CommonModelLibrary.Model
{
    public enum DeviceConnectEnum
    {
        USB,
        WiFi,
        DCT_SerialPort
    }

    public class DeviceBaseInfo
    {
        public string androidVersion { get; set; }
        public string appStore { get; set; }
        public string deviceBrand { get; set; }
        public string deviceFirm { get; set; }
        public string deviceModel { get; set; }
        public string deviceName { get; set; }
    }

    public class StorageModel
    {
        public string rootPath { get; set; }
        public string description { get; set; }
        public string storageKind { get; set; }
        public long totalSize { get; set; }
        public long available { get; set; }
    }

    public class ARDeviceInfo
    {
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        /// <summary>"ip:port" of the companion app, the key the device is known by.</summary>
        public string IPAddressPort { get; set; }
        public DeviceConnectEnum ConnectType { get; set; }
        public string subPlatform { get; set; }
        public bool isSetSMSApp { get; set; }
        public DeviceBaseInfo DeviceBaseData { get; set; }
        public List<StorageModel> DeviceStorage { get; set; }
    }
}
