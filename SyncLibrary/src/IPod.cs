// SyncLibrary's connected iOS device (its callers name it CalrivioPodLib.IPod): the device's
// description, its file systems and app tools, all reached through IPhoneConnector's IPhone.
using IPhoneConnector;
using SyncLibrary.Applications;
using SyncLibrary.ConfigerPlists;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Purchases;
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
        /// <summary>Reads the apps' icons; the program may set a new one.</summary>
        AppInfoTools AppTools { get; set; }
        AppManager AppObject { get; }
        /// <summary>The tracks of the device's media database, read on first use.</summary>
        TrackList Tracks { get; }
        /// <summary>The playlists of the media database once it is read, else null.</summary>
        PlaylistList Playlists { get; }
        PurchasesInfo Purchase { get; }
        /// <summary>True when the media database could not be read.</summary>
        bool MediaDamage { get; }
        /// <summary>Set by the program once it has asked for the artwork.</summary>
        bool IsLoadArtwork { get; set; }
        /// <summary>Reads the media database, its artwork and the purchases again.</summary>
        void RefreshMusic();
        void RefreshArtWork(bool isNotReadDB = false);
        void RefreshTotalDataAvailable();
        /// <summary>Ends the sync the device shows (its lock file is released).</summary>
        void EndSync();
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
            AppTools = new AppInfoTools(this);
        }

        public DeviceInfo DeviceInfo { get; private set; }
        public IPhone iPhoneObject { get; private set; }
        public DeviceFileSystem FileSystem { get; private set; }
        public DeviceFileSystem JailbreakFileSystem { get; private set; }
        public AppInfoTools AppTools { get; set; }
        public AppManager AppObject { get { return appObject ?? (appObject = new AppManager(this)); } }
        private AppManager appObject;
        public TrackList Tracks { get { return Library().Tracks; } }
        public PlaylistList Playlists { get { return Library().Playlists; } }
        public PurchasesInfo Purchase { get { return Library().Purchases; } }
        public bool MediaDamage { get { return Library().IsDataBaseDamage; } }
        public bool IsLoadArtwork { get; set; }
        public string DriveLetter { get { return FileSystem.DriveLetter; } }
        public bool IsConnected { get { return iPhoneObject.IsConnected; } }
        public bool IsJailbreaked { get { return JailbreakFileSystem != null; } }

        public void RefreshTotalDataAvailable()
        {
            DeviceInfo.TotalDataAvailable = iPhoneObject.RefreshDiskAvailableData();
        }

        public void RefreshMusic()
        {
            Library().LoadMediaData();
        }

        /// <summary>Reads the artwork database again; the media database is left as it is read.</summary>
        public void RefreshArtWork(bool isNotReadDB = false)
        {
            Library().RefreshArtWork();
        }

        /// <summary>The media library, which holds one device at a time: turned to this one (and read) when it holds another.</summary>
        private LoadMediaLibrary Library()
        {
            LoadMediaLibrary library = LoadMediaLibrary.Instence();
            if (library.Iphone != iPhoneObject)
            {
                library.InitiDeviceLibrary(iPhoneObject);
                library.LoadMediaData();
            }
            return library;
        }

        public void EndSync()
        {
            iPhoneObject.EndSync();
        }
    }
}
