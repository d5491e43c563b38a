using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VideoDownload;
using VideoDownload.EventHandle;
using VideoDownload.Model;
using Xunit;

namespace Stubs.Tests
{
    public class VideoDownloadTests
    {
        private static byte[] Body = Encoding.ASCII.GetBytes(new string('v', 200000));

        private static LocalServer Serve()
        {
            return new LocalServer(context =>
            {
                context.Response.ContentLength64 = Body.Length;
                context.Response.OutputStream.Write(Body, 0, Body.Length);
            });
        }

        [Fact]
        public void DownloadsToTheSavePathWithProgressAndFinish()
        {
            using (LocalServer server = Serve())
            {
                string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                VideoOperation operation = new VideoOperation();
                List<double> progress = new List<double>();
                FinishEventhandler finish = null;
                operation.Progress += p => progress.Add(p.LoadSize);
                operation.FinishEvent += f => finish = f;

                operation.DownloadVideo(new DownloadEntity { url = server.Url + "video.mp4", localSavePath = dir, name = "clip", extension = "mp4", taskid = "t1" });

                Assert.True(finish.Success);
                Assert.Equal("t1", finish.TaskId);
                Assert.Equal(Body, File.ReadAllBytes(Path.Combine(dir, "clip.mp4")));
                Assert.Equal(100, progress.Last(), 3);
            }
        }
    }
}
