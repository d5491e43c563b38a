using SyncLibrary.Parsers.SyncPlaylist;
using Xunit;

namespace SyncLibrary.Tests
{
    public class SyncPlaylistFactoryTests
    {
        /// <summary>
        /// A version below 4 selects SnycPlaylistToCDB_BelowIOS4, while 4.0 selects
        /// SyncPlaylistToCDB_BelowIOS5.
        /// </summary>
        [Theory]
        [InlineData("3.1.3", typeof(SnycPlaylistToCDB_BelowIOS4))]
        [InlineData("4.0", typeof(SyncPlaylistToCDB_BelowIOS5))]
        public void TheDeviceVersionChoosesThePlaylistWriter(string version, System.Type expected)
        {
            Assert.IsType(expected, SyncPlaylistFactory.GetSyncInstance(DeviceStandIn.Disconnected(version)));
        }

        [Fact]
        public void NoDeviceGivesNoWriter()
        {
            // A missing device yields null rather than an exception.
            Assert.Null(SyncPlaylistFactory.GetSyncInstance(null));
        }
    }
}
