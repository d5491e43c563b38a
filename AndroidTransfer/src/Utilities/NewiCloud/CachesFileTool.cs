using System.Collections.Generic;
using System.IO;
using iOSBackup.Manifest;
using SqliteDAO.Interface;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.NewiCloud
{
    /// <summary>
    /// Finds the databases of an iCloud backup downloaded file by file (iOS 9 and later): the
    /// download folder is laid out as a backup (Manifest.db and the files under their keys), and
    /// each category asks for its database by the domain and path the device keeps it under.
    /// </summary>
    public class CachesFileTool
    {
        private static CachesFileTool instence;

        private string downloadFolder;

        public static CachesFileTool getInstence()
        {
            return instence ?? (instence = new CachesFileTool());
        }

        /// <summary>Where the files of the backup being read were downloaded.</summary>
        public void InitDownloadConfig(string backupFolder)
        {
            downloadFolder = backupFolder;
        }

        public Dictionary<DBTypeEnum, string> GetSingleFileDBPath(FileEnum file, DBTypeEnum dbType)
        {
            Dictionary<DBTypeEnum, string> result = new Dictionary<DBTypeEnum, string>();
            string path = null;
            switch (file)
            {
                case FileEnum.Calendar:
                    path = FindFile("HomeDomain", "Library/Calendar/Calendar.sqlitedb");
                    break;
                case FileEnum.CameraRoll:
                    path = FindFile("CameraRollDomain", "Media/PhotoData/Photos.sqlite");
                    break;
                case FileEnum.Contact:
                    path = FindFile("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
                    break;
                case FileEnum.CallHistory:
                    path = FindFile("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata")
                        ?? FindFile("WirelessDomain", "Library/CallHistory/call_history.db");
                    break;
            }
            if (!string.IsNullOrEmpty(path))
            {
                result[dbType] = path;
            }
            return result;
        }

        public Dictionary<DBTypeEnum, string> GetContactDBPath()
        {
            Dictionary<DBTypeEnum, string> result = GetSingleFileDBPath(FileEnum.Contact, DBTypeEnum.Contact);
            string images = FindFile("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb");
            if (!string.IsNullOrEmpty(images))
            {
                result[DBTypeEnum.ContactImage] = images;
            }
            return result;
        }

        public Dictionary<DBTypeEnum, string> GetSMSDBPath()
        {
            Dictionary<DBTypeEnum, string> result = new Dictionary<DBTypeEnum, string>();
            string path = FindFile("HomeDomain", "Library/SMS/sms.db");
            if (!string.IsNullOrEmpty(path))
            {
                result[DBTypeEnum.SMS] = path;
            }
            return result;
        }

        public Dictionary<DBTypeEnum, string> GetCallHistoryDBPath()
        {
            return GetSingleFileDBPath(FileEnum.CallHistory, DBTypeEnum.CallHistory);
        }

        /// <summary>The downloaded file of domain-relativePath; null when it was not downloaded.</summary>
        private string FindFile(string domain, string relativePath)
        {
            if (string.IsNullOrEmpty(downloadFolder))
            {
                return null;
            }
            string key = ManifestDB.BuildFileKey(domain, relativePath);
            foreach (string path in new[] { Path.Combine(downloadFolder, key.Substring(0, 2), key), Path.Combine(downloadFolder, key) })
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }
            LogMessager.WriteInfo("iCloud backup: not downloaded " + domain + "-" + relativePath);
            return null;
        }
    }
}
