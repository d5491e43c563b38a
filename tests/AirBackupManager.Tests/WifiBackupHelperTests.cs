using System;
using System.Collections.Generic;
using System.IO;
using AirBackupManager.Manager;
using AirBackupManager.Model;
using AirBackupManager.Utility;
using ToolsHelper.Model;
using Xunit;

namespace AirBackupManager.Tests
{
    public class WifiBackupHelperTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "AirBackupTests", Guid.NewGuid().ToString("N"));
        private readonly string oldBackupPath = SettingTools.GetInstance().BackupPath;

        public WifiBackupHelperTests()
        {
            SettingTools.GetInstance().BackupPath = root;
            WiFiDaemoDeviceManager._currentBackupDevice = "";
        }

        public void Dispose()
        {
            SettingTools.GetInstance().BackupPath = oldBackupPath;
            WiFiDaemoDeviceManager._currentBackupDevice = "";
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void BackupThatCannotStartReportsAnErrorAndFreesTheSlot()
        {
            var helper = new WifiBackupHelper(new WifiDeviceModel { SerialNumber = "SER123", SerialNumberForHashing = "00008030-ABC" });
            var errors = new List<string>();
            helper.ProgressErrorMessageEvent += (code, desc) => errors.Add(code + "|" + desc);

            // No backup program stands beside the tests, so starting the device backup fails.
            helper.BackupDevice();

            Assert.Equal(new[] { "DeviceBackUp is Exception|-1002" }, errors);
            Assert.Equal("", WiFiDaemoDeviceManager._currentBackupDevice);
            Assert.False(Directory.Exists(Path.Combine(root, "backupTemp")));
        }

        [Theory]
        [InlineData("SER123")]
        [InlineData("OTHER")]
        public void RequestWhileAnyDeviceBacksUpEndsNotComplete(string backingUp)
        {
            var helper = new WifiBackupHelper(new WifiDeviceModel { SerialNumber = "SER123", SerialNumberForHashing = "00008030-ABC" });
            var completes = new List<bool>();
            var errors = new List<string>();
            helper.BackUpCompleteEvent += complete => completes.Add(complete);
            helper.ProgressErrorMessageEvent += (code, desc) => errors.Add(code);
            WiFiDaemoDeviceManager._currentBackupDevice = backingUp;

            helper.BackupDevice();

            Assert.Equal(new[] { false }, completes);
            Assert.Empty(errors);
            Assert.Equal(backingUp, WiFiDaemoDeviceManager._currentBackupDevice);
        }
    }
}
