using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IPhoneConnector;
using ToolsHelper.Plist;
using Xunit;

namespace IPhoneConnector.Tests
{
    /// <summary>
    /// The IPhone logic that runs without Apple's device library: device paths, what an IPhoneFile
    /// keeps when there is no AFC connection, the plist messages sent to device services, and the
    /// point where the device path reaches the library.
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
            // AFC takes paths as NUL-terminated UTF-8.
            byte[] cpath = AppleMobileDeviceAPI.StringToCString("/DCIM/é.jpg");
            Assert.Equal(Encoding.UTF8.GetBytes("/DCIM/é.jpg").Concat(new byte[] { 0 }), cpath);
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
        public void BuildMessage_FramesBinaryPlistWithBigEndianLength()
        {
            Dictionary<string, object> message = new Dictionary<string, object>();
            message.Add("command", "getIconPNGData");
            message.Add("bundleId", "com.example.app");

            byte[] data = UtilityTool.BuildMessage(message);

            int length = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
            Assert.Equal(data.Length - 4, length);
            Assert.Equal("bplist00", Encoding.ASCII.GetString(data, 4, 8));
            Dictionary<string, object> parsed = (Dictionary<string, object>)PListReadWrite.readPlist(data.Skip(4).ToArray());
            Assert.Equal("getIconPNGData", parsed["command"]);
            Assert.Equal("com.example.app", parsed["bundleId"]);
        }

        [Fact]
        public void DevicePath_ReachesAppleMobileDeviceLibrary()
        {
            // The session calls go straight to iTunesMobileDevice.dll, which is not on this machine.
            DllNotFoundException ex = Assert.Throws<DllNotFoundException>(() => NewPhone().AMDeviceConnectOrCheck());
            Assert.Contains("iTunesMobileDevice", ex.Message);
        }
    }
}
