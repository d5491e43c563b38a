using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ToolsHelper.GoogleTracing;
using ToolsHelper.INIFile;
using ToolsHelper.PhotoTool;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;
using Xunit;

namespace ToolsHelper.Tests
{
    public class ToolsHelperJobsTests
    {
        [Fact]
        public void IniFileKeepsWindowSkinAndViewSettings()
        {
            string folder = TestData.NewFolder();
            // The singleton is shared, so its path is swapped here and restored in finally.
            INIFileTool ini = INIFileTool.getInstence();
            string oldPath = ini.IniFilePath;
            ini.IniFilePath = Path.Combine(folder, "Config.ini");
            try
            {
                File.WriteAllText(ini.IniFilePath, "; kept\n[Skin]\nSkinName=Dark\n");
                ini.CreateWindowDefaultINIConfig(1060, 635);
                ini.WriteWindowResizeToConfig(1200.5, 700);
                // A second call after the resize must keep the stored size; the asserts below
                // expect 1200.5 x 700.
                ini.CreateWindowDefaultINIConfig(1060, 635);
                ini.WriteViewState(-120);
                ini.WirteSkinName("Blue");

                ini.GetWindowSizeInfo();
                Assert.Equal(1200.5, ini.WindowWidth);
                Assert.Equal(700, ini.WindowHeight);
                Assert.Equal(0, ini.IsFullSize);
                Assert.Equal(-120, ini.GetViewState());
                Assert.Equal("Blue", ini.GetSkinName());
                Assert.Equal("", ini.GetSkipVersion());
                string text = File.ReadAllText(ini.IniFilePath);
                Assert.StartsWith("; kept", text);
                // The existing [Skin] section is rewritten in place, so the header appears exactly
                // once.
                Assert.Equal(1, text.Split(new[] { "[Skin]" }, StringSplitOptions.None).Length - 1);
            }
            finally
            {
                ini.IniFilePath = oldPath;
            }
        }

        [Fact]
        public void ResultSummaryCountsEveryItemAndNamesTheReason()
        {
            ResultDataManager manager = ResultDataManager.getInstence();
            // ReleaseResultData clears the counts only while isCanReleaseData is true, which the
            // test checks both ways below.
            manager.isCanReleaseData = true;
            manager.ReleaseResultData();
            manager.SuccessCount = 3;
            manager.AddFailedToCollection("a.mp3");
            manager.AddSkipToCollection("b.mp3", "MSG_TranResult_Skiped_Existed");
            manager.AddTransferResult(EnumTransferResult.REPEAT, "c.mp3");

            // 3 successes plus one failed, one skipped and one repeated item give 6.
            Assert.Equal(6, manager.TotalCount);
            // A failure added without a reason is stored with "-1".
            Assert.Equal("-1", manager.FailedCollection[0].Reason);
            Assert.Equal("MSG_TranResult_Skiped_Existed", manager.SkipCollection[0].Reason);

            manager.isCanReleaseData = false;
            manager.ReleaseResultData();
            Assert.Equal(6, manager.TotalCount);
            manager.isCanReleaseData = true;
            manager.ReleaseResultData();
            Assert.Equal(0, manager.TotalCount);
        }

        [Fact]
        public void Heic2JpgLeavesOtherPicturesAsTheyAre()
        {
            string folder = TestData.NewFolder();
            string jpg = Path.Combine(folder, "IMG_0001.JPG");
            byte[] data = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1 };
            File.WriteAllBytes(jpg, data);

            // A non-HEIC extension returns the input path and leaves the picture untouched, with
            // no second file beside it.
            Assert.Equal(jpg, HEIFHelper.Heic2Jpg(".JPG", jpg, "IMG_0001", Path.Combine(folder, "Temp")));
            Assert.Equal(data, File.ReadAllBytes(jpg));
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void MergeDirectionAndSettingsFiles()
        {
            // True when the first version is higher or equal. "9.3.5" against "10.0" gives false,
            // so the parts compare as numbers, not as text.
            Assert.True(CommonTools.CloneMergeHightToLow("12.1", "11.4.1"));
            Assert.True(CommonTools.CloneMergeHightToLow("12.1", "12.1"));
            Assert.False(CommonTools.CloneMergeHightToLow("9.3.5", "10.0"));

            string folder = TestData.NewFolder();
            // A missing file gives an empty result and an unreadable one gives null, so callers
            // can tell the two apart.
            Assert.Empty(CommonTools.ReadExportSettingConfig(Path.Combine(folder, "missing.plist")));
            string broken = Path.Combine(folder, "broken.plist");
            File.WriteAllText(broken, "not a plist");
            Assert.Null(CommonTools.ReadExportSettingConfig(broken));
        }

        [Fact]
        public async Task AnalyticsEventIsPostedToTheConfiguredService()
        {
            // The test's app.config points AnalyticsUrl at this listener.
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:48231/collect/");
                listener.Start();
                // Only one request is taken, the event posted below.
                Task<string> received = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return body;
                });
                TracingUserAction tracing = TracingUserAction.getInstence();
                tracing.SwitchCurrentPage = "AndroidView";
                tracing.CreateActionToAnayticsLibrary(CategoryEnum.Android, EventAction.Import, DetailOp.ListOp, "Music", 4);

                // The 10 s delay keeps the test from hanging when nothing is posted. Assert.Same
                // requires the request to arrive first.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                // The body is form-encoded; decoding it lets "ListOp: Music" match with its colon
                // and space.
                string sent = WebUtility.UrlDecode(await received);
                Assert.Contains("tid=UA-TEST", sent);
                // el joins the detail op and the text, and cd carries SwitchCurrentPage as set
                // above.
                Assert.Contains("ec=Android&ea=Import&el=ListOp: Music&ev=4&cd=AndroidView", sent);
            }
        }
    }
}
