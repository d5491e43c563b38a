using AndroidTransfer.Utilities;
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
            bool wasRegistered = SoftwareInfo.IsRegister;
            int freeItems = tools.FreeItems;
            try
            {
                SoftwareInfo.IsRegister = false;
                tools.FreeItems = 2;
                Assert.Equal(new[] { "a", "b" }, tools.CheckImportDeviceData(new[] { "a", "b", "c", "d", "e" }));
                Assert.True(tools.IsExceedLimit);

                Assert.Equal(new[] { "a", "b" }, tools.CheckImportDeviceData(new[] { "a", "b" }));
                Assert.False(tools.IsExceedLimit);

                // A registered copy takes at most 1000 items a transfer and is never flagged.
                SoftwareInfo.IsRegister = true;
                Assert.Equal(1000, tools.CheckImportDeviceData(new string[1001]).Length);
                Assert.False(tools.IsExceedLimit);
            }
            finally
            {
                SoftwareInfo.IsRegister = wasRegistered;
                tools.FreeItems = freeItems;
            }
        }
    }
}
