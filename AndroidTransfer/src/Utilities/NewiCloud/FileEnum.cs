namespace AndroidTransfer.Utilities.NewiCloud
{
    /// <summary>
    /// The files of a downloaded iCloud backup a category reads, by where the backup keeps them.
    /// </summary>
    public enum FileEnum
    {
        Contact,
        CallHistory,
        Calendar,
        CameraRoll
    }
}
