using AdHttpCommLibrary.Model;
using Xunit;

namespace AdHttpCommLibrary.Tests
{
    public class HttpToolsTests
    {
        [Fact]
        public void GetExtensionTakesWhatFollowsTheLastDot()
        {
            Assert.Equal("mp3", HttpTools.GetExtension("http://127.0.0.1:8080/music/a.b/song.mp3"));
            Assert.Equal("", HttpTools.GetExtension(null));
            Assert.Equal("", HttpTools.GetExtension("README"));
        }

        [Fact]
        public void ClearExistExtensionNameKeepsTheBareFileName()
        {
            Assert.Equal("song.final", HttpTools.ClearExistExtensionName("/sdcard/Music/song.final.mp3"));
        }
    }
}
