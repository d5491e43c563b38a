using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IPhoneConnector
{
    /// <summary>
    /// A stream over one file on the device, read and written through AFC, and the static AFC
    /// helpers the IPhone class uses for file information and folder listings. Every call goes
    /// through the house-arrest connection while the phone's IsAppAFCHandle is set, otherwise
    /// through its main AFC connection.
    /// </summary>
    public class IPhoneFile : Stream
    {
        /// <summary>
        /// Open state and result when the phone has no AFC connection to open the file on.
        /// </summary>
        internal const int NotConnected = -1;

        private readonly IPhone _phone;
        private readonly IntPtr _connection;
        private readonly string _path;
        private readonly OpenMode _mode;
        private long _position;
        private long _length;

        /// <summary>
        /// AFC file reference; 0 when the file is not open.
        /// </summary>
        internal long _fileHandle;

        /// <summary>
        /// Result of opening the file; 0 when it opened.
        /// </summary>
        public long _openState { get; private set; }

        /// <summary>
        /// Result of the last AFC call on this file (open, read, write, lock).
        /// </summary>
        public long result;

        /// <summary>
        /// Errors met by copy threads, kept for the thread that waits on them.
        /// </summary>
        public Exception FileExMsg { get; set; }
        public IOException FileIoExMsg { get; set; }

        public IPhoneFile(IPhone phone, string path, OpenMode mode)
        {
            _phone = phone;
            _mode = mode;
            _path = phone.GetFullPath(path);
            _connection = Connection(phone);
            if (_connection == IntPtr.Zero)
                result = NotConnected;
            else
                result = AppleMobileDeviceAPI.AFCFileRefOpen(_connection, _path, mode, ref _fileHandle);
            _openState = result;
            if (result != 0)
            {
                _fileHandle = 0;
                phone.OnEventFileOrDirectoryOpenFailed(result);
                return;
            }
            if (mode != OpenMode.WriteNew)
                _length = GetFileSize(phone, _path);
        }

        public override bool CanRead
        {
            get { return _fileHandle != 0 && _mode != OpenMode.WriteNew; }
        }

        public override bool CanWrite
        {
            get { return _fileHandle != 0 && _mode != OpenMode.Read; }
        }

        public override bool CanSeek
        {
            get { return _fileHandle != 0; }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get { return _position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Reads up to count bytes; a file that did not open reads as empty and keeps its open
        /// result in <see cref="result"/>.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_fileHandle == 0)
                return 0;
            byte[] data = offset == 0 ? buffer : new byte[count];
            uint length = (uint)count;
            result = AppleMobileDeviceAPI.AFCFileRefRead(_connection, _fileHandle, data, ref length);
            if (result != 0)
                throw new IOException(string.Format("AFCFileRefRead ({0}): {1}", _path, result));
            if (data != buffer)
                Array.Copy(data, 0, buffer, offset, (int)length);
            _position += length;
            return (int)length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_fileHandle == 0)
                throw new IOException(string.Format("File not open ({0}): {1}", _path, _openState));
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
            }
            result = AppleMobileDeviceAPI.AFCFileRefWrite(_connection, _fileHandle, data, (uint)count);
            if (result != 0)
                throw new IOException(string.Format("AFCFileRefWrite ({0}): {1}", _path, result));
            _position += count;
            if (_position > _length)
                _length = _position;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // SeekOrigin's values are the AFC whence values (0 set, 1 current, 2 end).
            result = AppleMobileDeviceAPI.AFCFileRefSeek(_connection, _fileHandle, offset, (long)origin);
            if (result != 0)
                throw new IOException(string.Format("AFCFileRefSeek ({0}): {1}", _path, result));
            long position = 0;
            AppleMobileDeviceAPI.AFCFileRefTell(_connection, _fileHandle, ref position);
            _position = position;
            return position;
        }

        public override void SetLength(long value)
        {
            result = AppleMobileDeviceAPI.AFCFileRefSetFileSize(_connection, _fileHandle, value);
            if (result != 0)
                throw new IOException(string.Format("AFCFileRefSetFileSize ({0}): {1}", _path, result));
            _length = value;
        }

        /// <summary>
        /// Nothing is buffered here: each Write goes to the device at once.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Tries to take the file lock up to the given number of times, 200 ms apart, as another
        /// sync client may hold it for a moment.
        /// </summary>
        public bool Lock(int attempts)
        {
            for (int i = 0; i < attempts; i++)
            {
                result = AppleMobileDeviceAPI.AFCFileRefLock(_connection, _fileHandle);
                if (result == 0)
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }

        public void Unlock()
        {
            result = AppleMobileDeviceAPI.AFCFileRefUnlock(_connection, _fileHandle);
        }

        protected override void Dispose(bool disposing)
        {
            if (_fileHandle != 0)
            {
                AppleMobileDeviceAPI.AFCFileRefClose(_connection, _fileHandle);
                _fileHandle = 0;
            }
            base.Dispose(disposing);
        }

        #region AFC helpers

        static IntPtr Connection(IPhone phone)
        {
            return phone.IsAppAFCHandle ? phone.AppAFCHandle : phone.AFCHandle;
        }

        public static int DirectoryOpen(IPhone phone, string path, ref IntPtr directoryHandle)
        {
            IntPtr connection = Connection(phone);
            int ret = connection == IntPtr.Zero ? NotConnected : AppleMobileDeviceAPI.AFCDirectoryOpen(connection, phone.GetFullPath(path), ref directoryHandle);
            phone.OnEventFileOrDirectoryOpenFailed(ret);
            return ret;
        }

        public static int DirectoryRead(IPhone phone, IntPtr directoryHandle, ref string item)
        {
            return AppleMobileDeviceAPI.AFCDirectoryRead(Connection(phone), directoryHandle, ref item);
        }

        public static int DirectoryClose(IPhone phone, IntPtr directoryHandle)
        {
            return AppleMobileDeviceAPI.AFCDirectoryClose(Connection(phone), directoryHandle);
        }

        /// <summary>
        /// Information on one path, or null when it cannot be read (missing, no access, or no
        /// connection).
        /// </summary>
        public static IPhoneFileInfo GetFileInfo(IPhone phone, string path)
        {
            IntPtr connection = Connection(phone);
            if (connection == IntPtr.Zero)
                return null;
            path = phone.GetFullPath(path);
            IntPtr infoHandle = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AFCFileInfoOpen(connection, path, ref infoHandle, 2000.0D) != 0)
                return null;
            Dictionary<string, string> values = AppleMobileDeviceAPI.ReadDictionary(infoHandle);
            IPhoneFileInfo info = new IPhoneFileInfo();
            info.Path = path;
            info.Name = path.Substring(path.LastIndexOf('/') + 1);
            string value;
            if (values.TryGetValue("st_size", out value))
                info.Size = Int64.Parse(value);
            if (values.TryGetValue("st_birthtime", out value))
                info.BirthTime = Int64.Parse(value);
            if (values.TryGetValue("st_mtime", out value))
                info.LastEdited = Int64.Parse(value);
            if (values.TryGetValue("st_ifmt", out value))
            {
                info.Type = ToFileType(value);
                // A link counts as a folder when it opens as one.
                if (info.Type == FileType.Link)
                {
                    IntPtr directoryHandle = IntPtr.Zero;
                    if (AppleMobileDeviceAPI.AFCDirectoryOpen(connection, path, ref directoryHandle) == 0)
                    {
                        info.Type = FileType.Folder;
                        AppleMobileDeviceAPI.AFCDirectoryClose(connection, directoryHandle);
                    }
                }
            }
            return info;
        }

        internal static FileType ToFileType(string ifmt)
        {
            switch (ifmt)
            {
                case "S_IFDIR":
                    return FileType.Folder;
                case "S_IFBLK":
                    return FileType.BlockDevice;
                case "S_IFCHR":
                    return FileType.CharDevice;
                case "S_IFIFO":
                    return FileType.FIFO;
                case "S_IFLNK":
                    return FileType.Link;
                case "S_IFMT":
                    return FileType.FileMask;
                case "S_IFSOCK":
                    return FileType.Socket;
                default:
                    return FileType.File;
            }
        }

        /// <summary>
        /// The entries of one folder (not its subfolders); null when the folder cannot be opened.
        /// Files means every entry that is not a folder.
        /// </summary>
        public static List<IPhoneFileInfo> GetItemsInDirectory(IPhone phone, string path, DirectoryItems directoryItems)
        {
            IntPtr directoryHandle = IntPtr.Zero;
            if (DirectoryOpen(phone, path, ref directoryHandle) != 0)
                return null;
            List<IPhoneFileInfo> items = new List<IPhoneFileInfo>();
            string item = null;
            DirectoryRead(phone, directoryHandle, ref item);
            while (item != null)
            {
                if (item != "." && item != "..")
                {
                    IPhoneFileInfo info = GetFileInfo(phone, phone.FullPath(path, item));
                    if (info != null && (directoryItems == DirectoryItems.All || (directoryItems == DirectoryItems.Folders) == (info.Type == FileType.Folder)))
                        items.Add(info);
                }
                DirectoryRead(phone, directoryHandle, ref item);
            }
            DirectoryClose(phone, directoryHandle);
            return items;
        }

        public static long GetFileSize(IPhone phone, string path)
        {
            IPhoneFileInfo info = GetFileInfo(phone, path);
            return info == null ? 0 : info.Size;
        }

        public static long GetFileCreateTime(IPhone phone, string path)
        {
            IPhoneFileInfo info = GetFileInfo(phone, path);
            return info == null ? 0 : info.BirthTime;
        }

        /// <summary>
        /// Adds the size of a file, or of every file below a folder, to itemSize.
        /// </summary>
        public static void GetItemSize(IPhone phone, string path, ref long itemSize)
        {
            int itemCount = 0;
            GetItemSizeAndFileCount(phone, path, ref itemSize, ref itemCount);
        }

        /// <summary>
        /// Adds the size of a file, or of every file below a folder, to itemSize, and the number of
        /// those files to itemCount.
        /// </summary>
        public static void GetItemSizeAndFileCount(IPhone phone, string path, ref long itemSize, ref int itemCount)
        {
            IPhoneFileInfo info = GetFileInfo(phone, path);
            if (info == null)
                return;
            if (info.Type != FileType.Folder)
            {
                itemSize += info.Size;
                itemCount++;
                return;
            }
            List<IPhoneFileInfo> items = GetItemsInDirectory(phone, info.Path, DirectoryItems.All);
            if (items == null)
                return;
            foreach (IPhoneFileInfo item in items)
                GetItemSizeAndFileCount(phone, item.Path, ref itemSize, ref itemCount);
        }

        /// <summary>
        /// Adds the path of every file and folder below a folder to PathList.
        /// </summary>
        public static void GetItemPaths(IPhone phone, string path, ref List<string> PathList)
        {
            List<IPhoneFileInfo> items = GetItemsInDirectory(phone, path, DirectoryItems.All);
            if (items == null)
                return;
            foreach (IPhoneFileInfo item in items)
            {
                PathList.Add(item.Path);
                if (item.Type == FileType.Folder)
                    GetItemPaths(phone, item.Path, ref PathList);
            }
        }

        /// <summary>
        /// Adds the full paths of a folder's subfolders and of its other entries (one level).
        /// </summary>
        public static void GetDirectoryItems(IPhone phone, string path, ref List<string> FolderPathList, ref List<string> FilePathList)
        {
            List<IPhoneFileInfo> items = GetItemsInDirectory(phone, path, DirectoryItems.All);
            if (items == null)
                return;
            foreach (IPhoneFileInfo item in items)
            {
                if (item.Type == FileType.Folder)
                    FolderPathList.Add(item.Path);
                else
                    FilePathList.Add(item.Path);
            }
        }

        #endregion
    }
}
