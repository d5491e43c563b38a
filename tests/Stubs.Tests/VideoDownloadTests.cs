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
                string path = context.Request.Url.AbsolutePath;
                if (path == "/search")
                {
                    byte[] json = Encoding.UTF8.GetBytes("{\"nextPageToken\":\"p2\",\"items\":[{\"title\":\"Clip " + context.Request.QueryString["q"] + "\",\"webpageUrl\":\"http://v/1\",\"thumbnail\":\"http://t/1\"}]}");
                    context.Response.OutputStream.Write(json, 0, json.Length);
                }
                else if (path == "/video.mp4")
                {
                    context.Response.ContentLength64 = Body.Length;
                    context.Response.OutputStream.Write(Body, 0, Body.Length);
                }
                else
                {
                    context.Response.StatusCode = 403;
                }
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

        [Fact]
        public void AForbiddenLinkFinishesAsForbidden()
        {
            using (LocalServer server = Serve())
            {
                VideoOperation operation = new VideoOperation();
                FinishEventhandler finish = null;
                operation.FinishEvent += f => finish = f;

                operation.DownloadVideo(new DownloadEntity { url = server.Url + "expired", localSavePath = Path.GetTempPath(), name = "x", extension = "mp4", taskid = "t2" });

                Assert.False(finish.Success);
                Assert.Equal("forbidden", finish.Destination);
            }
        }

        [Fact]
        public void SearchReturnsTheServiceResultsAndNextPageToken()
        {
            using (LocalServer server = Serve())
            {
                VideoOperation operation = new VideoOperation { SearchUrl = server.Url + "search" };
                SearchEventHandler answer = null;
                operation.SearchCallback += s => answer = s;

                operation.SearchVideo(new SearchTextModel { SearchText = "cats" });

                Assert.True(answer.SearchModel.IsSearchSuccess);
                Assert.Equal("p2", answer.SearchModel.SearchToken);
                Assert.Equal("Clip cats", answer.SearchModel.SearchResultList.Single().title);
                Assert.Equal("http://v/1", answer.SearchModel.SearchResultList[0].webUrl);
            }
        }
    }
}
