// SyncLibrary's photo libraries of the connected iOS devices (its callers name it
// CalrivioPodLib.Parsers.Photo.PhotoManage): the device's photo database (/PhotoData/Photos.sqlite
// with its -wal and -shm files) is copied to the program's temp folder and read once per device,
// until it is refreshed or the device leaves.
using CalrivioLib.Parsers.Photo;
using IPhoneConnector;
using SyncLibrary.CPod;
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Parsers.Photo
{
    public class PhotoManage
    {
        private const string PhotoDatabasePath = "/PhotoData/Photos.sqlite";
        private static PhotoManage instence;
        private static readonly object lockObj = new object();
        private readonly Dictionary<string, PhotoDataAccess> caches = new Dictionary<string, PhotoDataAccess>();

        public static PhotoManage getInstence()
        {
            lock (lockObj)
            {
                return instence ?? (instence = new PhotoManage());
            }
        }

        /// <summary>The device's photo library, read on first use; null when the device or its database cannot be read.</summary>
        public PhotoDataAccess GetPhotoDataAccess(string serialNo)
        {
            lock (caches)
            {
                PhotoDataAccess access;
                if (serialNo == null)
                {
                    return null;
                }
                if (!caches.TryGetValue(serialNo, out access))
                {
                    access = Load(serialNo);
                    if (access != null)
                    {
                        caches[serialNo] = access;
                    }
                }
                return access;
            }
        }

        /// <summary>Reads the device's photo library again.</summary>
        public PhotoDataAccess RefreshPhotoData(string serialNo)
        {
            RemovePhotoDataCaches(serialNo);
            return GetPhotoDataAccess(serialNo);
        }

        public void RemovePhotoDataCaches(string serialNo)
        {
            lock (caches)
            {
                if (serialNo != null)
                {
                    caches.Remove(serialNo);
                }
            }
        }

        private static PhotoDataAccess Load(string serialNo)
        {
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);
            if (ipod == null)
            {
                return null;
            }
            IPhone iphone = ipod.iPhoneObject;
            string localPath = Path.Combine(CommonTools.GetProgramTempPath(Path.Combine("PhotoData", serialNo)), "Photos.sqlite");
            try
            {
                foreach (string suffix in new[] { "", "-wal", "-shm" })
                {
                    if (File.Exists(localPath + suffix))
                    {
                        File.Delete(localPath + suffix);
                    }
                    if (iphone.ItemExists(PhotoDatabasePath + suffix))
                    {
                        iphone.CopyFileFromDevice(PhotoDatabasePath + suffix, localPath + suffix);
                    }
                }
                return File.Exists(localPath) ? new PhotoDataAccess(iphone, localPath) : null;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read photo database exception:" + ex.Message);
                return null;
            }
        }
    }
}
