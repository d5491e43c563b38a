namespace AndroidTransfer.iCloud
{
    /// <summary>
    /// A device backup kept in the account's iCloud, as iCloudClient lists it.
    /// </summary>
    public class iCloudBackup
    {
        public string Uuid { get; set; }
        public int SnapshotID { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public string ProductType { get; set; }
        public string ShortProductType { get; set; }
        public string IOSVersion { get; set; }
        public long BackupSize { get; set; }
        /// <summary>Seconds since 1970.</summary>
        public long LastModified { get; set; }
        /// <summary>The folder the backup was downloaded to, empty until then.</summary>
        public string DownloadFolderPath { get; set; }
    }
}
