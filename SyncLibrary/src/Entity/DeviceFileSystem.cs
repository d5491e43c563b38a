// SyncLibrary's file system of a connected iOS device (its callers name the namespace
// CalrivioPodLib.Entity): paths under DriveLetter ("/") reach the device's media area through the
// IPhone's AFC connection (or the whole file system for the IPhone of a jailbroken device).
using IPhoneConnector;
using SyncLibrary.IPodDevice.FileSystems;
using System.Collections.Generic;

namespace SyncLibrary.Entity
{
    public class DeviceFileSystem
    {
        private readonly IPhone iphone;

        public event FileCopyProgressHandler FileCopyProgress;

        public string DriveLetter { get { return "/"; } }

        public DeviceFileSystem(IPhone iphone)
        {
            this.iphone = iphone;
            iphone.FileCopyProgress += (length, copied, step) => FileCopyProgress?.Invoke(length, copied, step);
        }

        /// <summary>The IPhone behind this file system.</summary>
        public object GetProvider()
        {
            return iphone;
        }

        public bool FileExists(string path)
        {
            return iphone.ItemExists(path) && !iphone.IsDirectory(path);
        }

        public bool DirectoryExists(string path)
        {
            return iphone.ItemExists(path) && iphone.IsDirectory(path);
        }

        public bool CreateDirectory(string path)
        {
            return iphone.CreateDirectory(path);
        }

        public void Rename(string sourcePath, string destPath)
        {
            iphone.Rename(sourcePath, destPath);
        }

        public void DeleteItem(string path)
        {
            iphone.DeleteItem(path);
        }

        public void DeleteFile(string path)
        {
            iphone.DeleteFile(path);
        }

        public void CopyFileToDevice(string localPath, string devicePath)
        {
            iphone.CopyFileToDevice(localPath, devicePath);
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            iphone.CopyFileFromDevice(devicePath, localPath);
        }

        public void AsyncCopyFileFromDevice(string devicePath, string localPath)
        {
            iphone.AsyncCopyFileFromDevice(devicePath, localPath);
        }

        public List<FileInfoEntity> GetAllFiles(string path)
        {
            return LoadMediaLibrary.Instence().GetAllFiles(path, iphone);
        }

        public List<FileInfoEntity> GetAllFolders(string path)
        {
            return LoadMediaLibrary.Instence().GetAllFolders(path, iphone);
        }
    }
}
