using System.IO;
using System.Net;
using System.Threading.Tasks;
using ToolsHelper.Tool.Download;
using Xunit;

namespace ToolsHelper.Tests
{
    public class DownloadHelperTests
    {
        [Fact]
        public void DriverPackageIsSavedWithProgressAndAMissingOneFails()
        {
            string folder = TestData.NewFolder();
            byte[] package = TestData.Random(300000);
            // The listener answers exactly two requests, one for each DownloadFile call below; any
            // other request would go unanswered.
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:48233/driver/");
                listener.Start();
                Task server = Task.Run(() =>
                {
                    // Two iterations match the two downloads, the found package and the missing
                    // one, so the server task can end and the Wait below returns.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath.EndsWith("driver.7z"))
                        {
                            context.Response.ContentLength64 = package.Length;
                            context.Response.OutputStream.Write(package, 0, package.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                });

                DownloadHelper helper = new DownloadHelper();
                double lastProgress = 0;
                bool? completed = null;
                helper.DownloadProgress += p => lastProgress = p;
                helper.DownloadComplete += ok => completed = ok;
                string target = Path.Combine(folder, "driver.7z");
                // The asserts that follow need both events to have fired by the time DownloadFile
                // returns.
                helper.DownloadFile("http://127.0.0.1:48233/driver/driver.7z", target);
                Assert.True(completed);
                Assert.Equal(100, lastProgress);
                Assert.Equal(package, File.ReadAllBytes(target));

                // The same helper is reused, so completed still holds true from the first download
                // until the 404 sets it to false.
                helper.DownloadFile("http://127.0.0.1:48233/driver/missing.7z", Path.Combine(folder, "missing.7z"));
                Assert.False(completed);
                server.Wait(10000);
            }
        }
    }
}
