namespace ToolsHelper.PublicUtility
{
    /// <summary>
    /// The kind of device a backup is restored to.
    /// </summary>
    public enum DeviceCategory
    {
        OtherDevice
    }

    /// <summary>
    /// The download state of an iCloud backup. No state has the value 0, so a state never set
    /// (the enum default) stands apart from None.
    /// </summary>
    public enum DownloadState
    {
        None = -1,
        Wait = 1,
        Request = 2,
        Downloading = 3
    }
}
