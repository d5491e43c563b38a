// Stands in for the absent iOS9iCloud library: sign-in to Apple's iCloud backup service (iOS 9
// and later) and the download of a backup from it. Apple's sign-in service is not rebuilt: this
// stand-in keeps the account it is given and answers every sign-in with ServiceUnavailable, so
// the program goes on as with a failed sign-in (no backups listed, a download reports an error).
using System;
using System.Collections.Generic;

namespace iOS9iCloud
{
    public class DeviceBackup
    {
        public string SnapshotID { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceVersion { get; set; }
        public double BackupSize { get; set; }
        /// <summary>Seconds since 1970.</summary>
        public double CreateTime { get; set; }
        public string DownloadFolderPath { get; set; }
    }

    public class iCloud9Login
    {
        public const int ServiceUnavailable = 503;

        public delegate void StartDonwloadHandler(long totalSize);
        public delegate void DonwloadProgressHandler(long completeSize, long totalSize);
        public delegate void DonwloadErrorHandler(string message);

        public event StartDonwloadHandler StartDonwloadEvent;
        public event DonwloadProgressHandler DonwloadProgressEvent;
        public event DonwloadErrorHandler DonwloadErrorEvent;

        private static iCloud9Login instence;

        public string UserName { get; private set; }
        public bool LoginStatus { get; private set; }
        public bool IsDoubleAuth { get; set; }

        public static iCloud9Login getInstence()
        {
            return instence ?? (instence = new iCloud9Login());
        }

        public void InitiCloud(string userName, string pwd = null)
        {
            if (UserName != userName)
            {
                LoginStatus = false;
            }
            UserName = userName;
        }

        /// <summary>The password with the two-factor code, for accounts with two-factor sign-in.</summary>
        public void SetDoubleAuthPassword(string pwd, string code)
        {
            IsDoubleAuth = true;
        }

        /// <summary>0 when signed in, else the service's error code.</summary>
        public int LoginiCloudLibrary()
        {
            LoginStatus = false;
            return ServiceUnavailable;
        }

        public List<DeviceBackup> GetiCloudBackups()
        {
            return new List<DeviceBackup>();
        }

        /// <summary>Downloads the backup; folderPath stays empty when nothing was downloaded.</summary>
        public void DownloadiCloudBackup(DeviceBackup backup, ref string folderPath)
        {
            folderPath = "";
            DonwloadErrorEvent?.Invoke(LoginStatus ? "The iCloud backup service is not available." : "Not signed in to iCloud.");
        }
    }
}

namespace iOS9iCloud.cloud.auth
{
    /// <summary>Asks Apple to send a two-factor code to the account's devices (not rebuilt: nothing is sent).</summary>
    public class iCloudBackupDoubleAuthentication
    {
        public bool Request(string userName, string password)
        {
            return false;
        }
    }
}
