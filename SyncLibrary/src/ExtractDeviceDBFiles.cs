using System.IO;
using IPhoneConnector;
using ToolsHelper.Tool;

namespace SyncLibrary
{
    /// <summary>
    /// Copies one of the device's databases, with its -shm and -wal companions, into the temp
    /// folder so that it can be opened with SQLite. The media library path is kept in
    /// LoadMediaLibrary.MediaDBPath; NativeDbPath gives the copy of any kind.
    /// </summary>
    public class ExtractDeviceDBFiles
    {
        private IPhone _iPod;
        private ExtractType _type;

        public ExtractDeviceDBFiles(IPhone iPod, ExtractType type)
        {
            _iPod = iPod;
            _type = type;
        }

        public string NativeDbPath { get; private set; }

        internal static string DevicePath(ExtractType type)
        {
            switch (type)
            {
                case ExtractType.iTunesCDB:
                    return "/iTunes_Control/iTunes/iTunesCDB";
                case ExtractType.MediaLibrary:
                    return "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";
                case ExtractType.PhotoData:
                    return "/PhotoData/Photos.sqlite";
                default:
                    return "/Books/Sync/Books.sqlitedb";
            }
        }

        public void StartExtract()
        {
            string devicePath = DevicePath(_type);
            if (!_iPod.ItemExists(devicePath))
            {
                return;
            }
            string folder = Path.Combine(Tools.GetTempPath(), _type.ToString());
            Directory.CreateDirectory(folder);
            string localPath = Path.Combine(folder, Path.GetFileName(devicePath));
            foreach (string suffix in new string[] { "", "-shm", "-wal" })
            {
                Tools.TryDeleteFile(localPath + suffix);
                if (suffix == "" || _iPod.ItemExists(devicePath + suffix))
                {
                    _iPod.CopyFileFromDevice(devicePath + suffix, localPath + suffix);
                }
            }
            NativeDbPath = localPath;
            if (_type == ExtractType.MediaLibrary)
            {
                LoadMediaLibrary.Instence().MediaDBPath = localPath;
            }
        }
    }
}
