// SyncLibrary's device kinds and the file-copy progress callback (its callers name the namespace
// CalrivioPodLib.IPodDevice.FileSystems).
namespace SyncLibrary.IPodDevice.FileSystems
{
    public enum DeviceTypeEnum
    {
        iPhone,
        iPad,
        iPod,
        iPhoneX,
        Android,
        USBMass
    }

    /// <summary>Progress of a file copy: the file's length, the bytes copied so far, the bytes of this step.</summary>
    public delegate void FileCopyProgressHandler(long fileLength, long bytesCopied, int byteCopy);
}
