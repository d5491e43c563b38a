using System;
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using Xunit;

namespace IPhoneConnector.Tests
{
    /// <summary>
    /// The IPhone logic that runs without Apple's device library: device paths, what an IPhoneFile
    /// keeps when there is no AFC connection, and the point where the device path reaches the library.
    /// </summary>
    public class IPhoneTests
    {
        // A phone object as the connection listener makes it, before any connection is opened.
        static IPhone NewPhone()
        {
            return new IPhone(IntPtr.Zero, FileSystemAccess.Standard, false);
        }

        [Theory]
        [InlineData("/a", "../../b", "/b")]
        [InlineData(null, null, "/")]
        [InlineData("a", "./b/../c/", "/a/c")]
        [InlineData("/a/b", "/x//y", "/x/y")]
        public void FullPath_JoinsAndFoldsDevicePaths(string path1, string path2, string expected)
        {
            Assert.Equal(expected, NewPhone().FullPath(path1, path2));
        }

        [Fact]
        public void GetFullPath_TurnsWindowsPathsIntoDevicePaths()
        {
            Assert.Equal("/iTunes_Control/iTunes/MediaLibrary.sqlitedb", NewPhone().GetFullPath(@"\iTunes_Control\iTunes\MediaLibrary.sqlitedb"));
        }

        [Fact]
        public void IPhoneFile_WithoutConnection_ReportsFailedOpenAndReadsEmpty()
        {
            IPhone phone = NewPhone();
            List<long> failures = new List<long>();
            phone.EventFileOrDirectoryOpenFailed += (p, code) => failures.Add(code);

            using (IPhoneFile file = new IPhoneFile(phone, @"\Photos\a.jpg", OpenMode.Read))
            {
                Assert.NotEqual(0, file._openState);
                Assert.Equal(0, file.Length);
                Assert.Equal(0, file.Read(new byte[16], 0, 16));
                Assert.Equal(file._openState, file.result);
                Assert.Throws<IOException>(() => file.Write(new byte[1], 0, 1));
            }
            Assert.Equal(new List<long> { IPhoneFile.NotConnected }, failures);
            Assert.False(phone.ItemExists("/Photos/a.jpg"));
            Assert.Null(phone.GetItemsInDirectory("/Photos", DirectoryItems.All));
        }

        [Fact]
        public void CalculateUdid_KeepsNewStyleIdAndHashesOldStyleOne()
        {
            IPhone phone = NewPhone();
            Action<string, object> set = (name, value) => typeof(IPhone).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(phone, value);
            set("_uuid", "0123456789abcdef0123456789abcdef01234567");
            Assert.Equal("0123456789abcdef0123456789abcdef01234567", phone.CalculateUdid());

            // Newer devices report an id with a dash; the hashing id is then SHA-1 of serial,
            // ECID, Wi-Fi and Bluetooth addresses.
            set("_uuid", "00008030-001A2B3C4D5E6F70");
            set("_serialNumber", "C39ABC");
            set("_ecid", 1234L);
            phone.IPhoneProperty["WiFiAddress"] = "aa:bb:cc:dd:ee:ff";
            phone.IPhoneProperty["BluetoothAddress"] = "aa:bb:cc:dd:ee:00";
            Assert.Equal("78ff800973feb572f0b50affc73b6e14a5afbca9", phone.CalculateUdid());
        }

        [Fact]
        public void Connect_WithoutDeviceLibrary_ReportsFailureAndStopsConnecting()
        {
            // The session calls go straight to iTunesMobileDevice.dll, which is not on this
            // machine: the listener hands the failure on instead of losing its thread.
            IPhoneConnectionListener listener = new IPhoneConnectionListener(FileSystemAccess.Standard, false);
            IPhone phone = NewPhone();
            List<string> failures = new List<string>();
            bool connected = false;
            IPhoneConnectionListener.FailToConnectHandler onFail = msg => failures.Add(msg);
            listener.IPhoneConnected += p => connected = true;
            IPhoneConnectionListener.FailToConnect += onFail;
            try
            {
                listener.Connect(phone);
            }
            finally
            {
                IPhoneConnectionListener.FailToConnect -= onFail;
            }
            Assert.Single(failures);
            Assert.Contains("iTunesMobileDevice", failures[0]);
            Assert.False(phone.IsConnecting);
            Assert.False(connected);
        }
    }
}
