using System;
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using ToolsHelper.SysLog;

namespace AirBackupManager.Utility
{
    using AirBackupManager.Model;

    /// <summary>
    /// The media stage of a Wi-Fi backup: copies the photos and videos of the device (/DCIM) into
    /// the Media folder of the backup; a file already there with the same size is not copied again.
    /// </summary>
    public class DeviceBackupDataTool
    {
        public delegate void ProgressValueHandler(double provalue);
        public event ProgressValueHandler ProgressValueEvent;

        private WifiDeviceModel backupPod;

        public bool IsSkip { get; set; }

        /// <summary>
        /// The backup folder that holds the Media folder.
        /// </summary>
        public string LocalPath { get; private set; }

        public DeviceBackupDataTool(WifiDeviceModel device, string backupPath)
        {
            backupPod = device;
            LocalPath = backupPath;
        }

        public void StartBackupMediaDataToPC()
        {
            IPhone phone = backupPod._phone;
            if (phone == null || !phone.ItemExists("/DCIM"))
            {
                ProgressValueEvent?.Invoke(100);
                return;
            }
            List<string> folders = new List<string>();
            List<string> files = new List<string>();
            IPhoneFile.GetDirectoryItems(phone, "/DCIM", ref folders, ref files);
            string mediaDir = Path.Combine(LocalPath, "Media");
            for (int i = 0; i < files.Count && !IsSkip; i++)
            {
                string target = Path.Combine(mediaDir, files[i].TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                try
                {
                    if (!File.Exists(target) || new FileInfo(target).Length != phone.GetFileSize(files[i]))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        phone.CopyFileFromDevice(files[i], target);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Backup media file failed:" + files[i] + "," + ex.Message);
                }
                ProgressValueEvent?.Invoke(Math.Round((i + 1) * 100.0 / files.Count, 2));
            }
        }

        /// <summary>
        /// Called when the backup has moved to its final folder.
        /// </summary>
        public void UpdateLocalPath(string path)
        {
            LocalPath = path;
        }
    }
}
