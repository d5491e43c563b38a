// SyncLibrary's connected iOS device (its callers name it CalrivioPodLib.IPod): the device's
// description, its file systems and app tools, all reached through IPhoneConnector's IPhone.
using IPhoneConnector;
using SyncLibrary.Entity;
using DeviceInfo = SyncLibrary.IPodDevice.DeviceInfo;

namespace SyncLibrary
{
    /// <summary>Device families; the program reads iPhone X to iPhone 11 Pro Max as 2021 to 2027.</summary>
    public enum IPodFamily
    {
        Unknown = 0,
        iPhone = 2001,
        iPad = 2002,
        iPod_Touch = 2003,
        iPhoneX = 2021,
        iPhoneXS = 2022,
        iPhoneXS_Max = 2023,
        iPhoneXR = 2024,
        iPhone11 = 2025,
        iPhone11_Pro = 2026,
        iPhone11_Pro_Max = 2027
    }

    /// <summary>How much of a device is loaded when it connects.</summary>
    public enum IPodLoadAction
    {
        BasicDataT
    }

    public interface IPod
    {
        DeviceInfo DeviceInfo { get; }
        IPhone iPhoneObject { get; }
        DeviceFileSystem FileSystem { get; }
        /// <summary>The root file system of a jailbroken device, else null.</summary>
        DeviceFileSystem JailbreakFileSystem { get; }
        string DriveLetter { get; }
        bool IsConnected { get; }
        bool IsJailbreaked { get; }
        AppTools AppTools { get; }
        void RefreshTotalDataAvailable();
    }

    /// <summary>Reads app icons through the device's SpringBoard service.</summary>
    public class AppTools
    {
        private readonly IPhone iphone;

        public AppTools(IPhone iphone)
        {
            this.iphone = iphone;
        }

        public bool OpenAppSpringBoard()
        {
            return iphone.InitAppIconSpringBoard();
        }

        public byte[] GetAppIconData(string appKey)
        {
            return iphone.GetAppIconDatas(appKey);
        }

        public void CloseAppSpringBoard()
        {
            iphone.CloseAppIconconnect();
        }
    }

    /// <summary>An IPod over a connected IPhone.</summary>
    public class IPhonePod : IPod
    {
        public IPhonePod(IPhone iphone)
        {
            iPhoneObject = iphone;
            iphone.QueryDeviceInfo();
            DeviceInfo = new DeviceInfo(iphone);
            FileSystem = new DeviceFileSystem(iphone);
            if (iphone.JailbreakIPhone != null)
            {
                JailbreakFileSystem = new DeviceFileSystem(iphone.JailbreakIPhone);
            }
            AppTools = new AppTools(iphone);
        }

        public DeviceInfo DeviceInfo { get; private set; }
        public IPhone iPhoneObject { get; private set; }
        public DeviceFileSystem FileSystem { get; private set; }
        public DeviceFileSystem JailbreakFileSystem { get; private set; }
        public AppTools AppTools { get; private set; }
        public string DriveLetter { get { return FileSystem.DriveLetter; } }
        public bool IsConnected { get { return iPhoneObject.IsConnected; } }
        public bool IsJailbreaked { get { return JailbreakFileSystem != null; } }

        public void RefreshTotalDataAvailable()
        {
            DeviceInfo.TotalDataAvailable = iPhoneObject.RefreshDiskAvailableData();
        }
    }
}
