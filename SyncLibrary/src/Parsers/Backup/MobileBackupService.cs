using System;
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Backup
{
    public enum BackupTypeEnum
    {
        Full,
        Increase
    }

    /// <summary>
    /// Writes the Info.plist of a device backup from the device's lockdown values, in the keys
    /// iTunes gives it.
    /// </summary>
    public class MobileBackupService
    {
        private IPhone iphone;

        public MobileBackupService(IPhone phone)
        {
            iphone = phone;
        }

        /// <summary>
        /// A full backup gets a new Info.plist; an incremental one keeps the keys already in the
        /// file. With replace false an existing file is left as it is. False when the device
        /// gives no values or the file cannot be written.
        /// </summary>
        public bool CreateInfoPlist(string infoPath, BackupTypeEnum backupType, bool replace)
        {
            if (File.Exists(infoPath) && !replace)
            {
                return true;
            }
            Dictionary<string, object> deviceInfo = iphone.GetDeviceInfo();
            if (deviceInfo == null)
            {
                LogMessager.WriteInfo("CreateInfoPlist: no device info.");
                return false;
            }
            Dictionary<string, object> info = null;
            if (backupType != BackupTypeEnum.Full && File.Exists(infoPath))
            {
                info = PListReadWrite.readPlist(infoPath) as Dictionary<string, object>;
            }
            if (info == null)
            {
                info = new Dictionary<string, object>();
            }
            string udid = ValueOf(deviceInfo, "DeviceUUID");
            info["Build Version"] = ValueOf(deviceInfo, "BuildVersion");
            info["Device Name"] = ValueOf(deviceInfo, "DeviceName");
            info["Display Name"] = ValueOf(deviceInfo, "DeviceName");
            info["GUID"] = Guid.NewGuid().ToString("N").ToUpper();
            info["ICCID"] = ValueOf(deviceInfo, "IntegratedCircuitCardIdentity");
            info["IMEI"] = ValueOf(deviceInfo, "InternationalMobileEquipmentIdentity");
            info["Last Backup Date"] = DateTime.Now;
            info["Phone Number"] = ValueOf(deviceInfo, "PhoneNumber");
            info["Product Type"] = ValueOf(deviceInfo, "ProductType");
            info["Product Version"] = ValueOf(deviceInfo, "ProductVersion");
            info["Serial Number"] = iphone.SerialNumber ?? "";
            info["Target Identifier"] = udid;
            info["Target Type"] = "Device";
            info["Unique Identifier"] = udid.ToUpper();
            try
            {
                string folder = Path.GetDirectoryName(infoPath);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                PListReadWrite.writeXml(info, infoPath);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("CreateInfoPlist failed:" + ex.Message);
                return false;
            }
        }

        private static string ValueOf(Dictionary<string, object> dic, string key)
        {
            return dic.ContainsKey(key) && dic[key] != null ? dic[key].ToString() : "";
        }
    }
}
