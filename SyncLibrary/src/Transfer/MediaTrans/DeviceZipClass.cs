// SyncLibrary's zip of a folder on an iOS device (its callers name it
// CalrivioPodLib.Transfer.MediaTrans.DeviceZipClass), e.g. a book kept as an .epub folder: its files
// are read through the IPhone's AFC connection straight into a zip file on the computer. An
// EPUB's "mimetype" file goes first and uncompressed, as the format asks.
using Ionic.Zip;
using Ionic.Zlib;
using IPhoneConnector;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyncLibrary.Transfer.MediaTrans
{
    public class DeviceZipClass
    {
        /// <summary>The length of the file being added and the bytes of this step.</summary>
        public delegate void FileProcessValueHandler(long fileLength, int byteCopy);
        public event FileProcessValueHandler FileProcessValueEvent;

        private readonly IPhone iphone;

        public DeviceZipClass(IPod ipod)
        {
            iphone = ipod.iPhoneObject;
        }

        public void CompressDeviceFolderFiles(string sourceFolder, string zipPath)
        {
            string root = sourceFolder.TrimEnd('/');
            List<string> files = new List<string>();
            CollectFiles(root, files);
            files = files.OrderBy(f => RelativePath(root, f) == "mimetype" ? 0 : 1).ToList();
            using (ZipOutputStream zip = new ZipOutputStream(zipPath))
            {
                foreach (string file in files)
                {
                    string name = RelativePath(root, file);
                    zip.CompressionLevel = name == "mimetype" ? CompressionLevel.None : CompressionLevel.Default;
                    zip.PutNextEntry(name);
                    using (IPhoneFile source = new IPhoneFile(iphone, file, OpenMode.Read))
                    {
                        long length = source.Length;
                        byte[] buffer = new byte[64 * 1024];
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            zip.Write(buffer, 0, read);
                            FileProcessValueEvent?.Invoke(length, read);
                        }
                    }
                }
            }
        }

        private void CollectFiles(string folder, List<string> files)
        {
            List<IPhoneFileInfo> items = iphone.GetItemsInDirectory(folder, DirectoryItems.All);
            if (items == null)
            {
                return;
            }
            foreach (IPhoneFileInfo item in items)
            {
                string path = folder + "/" + item.Name;
                if (item.Type == FileType.Folder)
                {
                    CollectFiles(path, files);
                }
                else
                {
                    files.Add(path);
                }
            }
        }

        private static string RelativePath(string root, string path)
        {
            return path.Substring(root.Length).TrimStart('/');
        }
    }
}
