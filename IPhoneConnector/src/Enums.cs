namespace IPhoneConnector
{
    /// <summary>
    /// Kind of an entry on the device, from the st_ifmt value of its AFC file info.
    /// </summary>
    public enum FileType
    {
        File,
        Folder,
        Link,
        BlockDevice,
        CharDevice,
        FIFO,
        FileMask,
        Socket
    }

    /// <summary>
    /// Which AFC service is opened: com.apple.afc, or com.apple.afc2 on a jailbroken device.
    /// </summary>
    public enum FileSystemAccess
    {
        Standard,
        RootIfAvailable
    }

    /// <summary>
    /// Which entries of a folder are listed.
    /// </summary>
    public enum DirectoryItems
    {
        All,
        Files,
        Folders
    }

    /// <summary>
    /// Interface type reported by AMDeviceGetInterfaceType; 2 is Wi-Fi.
    /// </summary>
    public enum ConnetTypeEnum
    {
        Unknown = 0,
        USB = 1,
        Wifi = 2
    }

    /// <summary>
    /// Archive type of installation_proxy; its name is sent as the "ArchiveType" option.
    /// </summary>
    public enum ArchiveTypeEnum
    {
        ArchiveTypeNone,
        ApplicationOnly,
        APP_ARCHIVE,
        APP_ONLY_ARCHIVE,
        ArchiveType_Full,
        Object,
        PhysicalExternal
    }

    /// <summary>
    /// AFC open modes, passed to AFCFileRefOpen as they are: 1 read only, 2 read and write
    /// ("r+"), 3 write with create and truncate ("w").
    /// </summary>
    public enum OpenMode
    {
        None = 0,
        Read = 1,
        ReadWrite = 2,
        WriteNew = 3
    }

    /// <summary>
    /// How much the IPhone class writes to the trace.
    /// </summary>
    public enum TraceLevel
    {
        Off,
        All
    }

    /// <summary>
    /// Called by the notification proxy with the notification name (a CFString).
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void DeviceEventSink(System.IntPtr str, System.IntPtr user);

    /// <summary>
    /// Called by installation_proxy with a progress dictionary.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void APP_Callback(System.IntPtr callback);

    /// <summary>
    /// File system values read by AFCDeviceInfoOpen.
    /// </summary>
    public class AFCDeviceInfo
    {
        public string Model { get; set; }

        public long FileSystemFreeBytes { get; set; }

        public long FileSystemTotalBytes { get; set; }

        public int FileSystemBlockSize { get; set; }
    }
}
