using System;
using System.IO;
using AndroidTransfer.Utilities;
using ToolsHelper.Tool;
using ToolsHelper.RegisterInfo;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class FreeUseLimitTests
    {
        [Fact]
        public void UnregisteredTransferKeepsOnlyTheFreeItems()
        {
            // Every transfer to a device passes its file list through the free-use limit first.
            ProgramValidTools tools = ProgramValidTools.getInstance();
            // The tools object and SoftwareInfo are process-wide. Their state is saved here and
            // put back in finally.
            bool wasRegistered = SoftwareInfo.IsRegister;
            int freeItems = tools.FreeItems;
            try
            {
                SoftwareInfo.IsRegister = false;
                tools.FreeItems = 2;
                // With 2 free items, five names give the first two and set the flag.
                Assert.Equal(new[] { "a", "b" }, tools.CheckImportDeviceData(new[] { "a", "b", "c", "d", "e" }));
                Assert.True(tools.IsExceedLimit);

                // A list that fits exactly is not over the limit.
                Assert.Equal(new[] { "a", "b" }, tools.CheckImportDeviceData(new[] { "a", "b" }));
                Assert.False(tools.IsExceedLimit);

                // A registered copy takes at most 1000 items a transfer and is never flagged.
                SoftwareInfo.IsRegister = true;
                // 1001 entries, one over the cap, come back as 1000.
                Assert.Equal(1000, tools.CheckImportDeviceData(new string[1001]).Length);
                Assert.False(tools.IsExceedLimit);
            }
            finally
            {
                SoftwareInfo.IsRegister = wasRegistered;
                tools.FreeItems = freeItems;
            }
        }

        [Fact]
        public void UsedFreeItemsAreStoredEncryptedAndExpireTheTrialAtZero()
        {
            // After each unregistered transfer the remaining allowance is written back to the
            // config and read again; an item-limited trial at zero is expired.
            ProgramValidTools tools = ProgramValidTools.getInstance();
            string configPath = tools.ConfigIniPath;
            int freeItems = tools.FreeItems;
            bool expired = tools.IsExpired;
            string config = Path.Combine(Path.GetTempPath(), "a2-config-" + Guid.NewGuid().ToString("N") + ".plist");
            try
            {
                // IsTimeLimit False makes the trial item-limited, the case in which zero expires
                // it.
                CommonTools.WriteConfigValue(config, "IsTimeLimit", "False");
                // A temporary config, so the program's own file is not written.
                tools.ConfigIniPath = config;

                tools.RecordTransFreeCount(3);
                Assert.Equal(3, tools.FreeItems);
                Assert.False(tools.IsExpired);
                // The stored value is not the plain number.
                Assert.NotEqual("3", CommonTools.GetConfigValue(config, "FreeItems"));

                // A negative remainder is kept as 0: -2 reads back as 0.
                tools.RecordTransFreeCount(-2);
                Assert.Equal(0, tools.FreeItems);
                Assert.True(tools.IsExpired);
            }
            finally
            {
                tools.ConfigIniPath = configPath;
                tools.FreeItems = freeItems;
                tools.IsExpired = expired;
                File.Delete(config);
            }
        }
    }
}
