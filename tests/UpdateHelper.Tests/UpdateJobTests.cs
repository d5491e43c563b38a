using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace UpdateHelper.Tests
{
    /// <summary>
    /// Runs UpdateHelper.exe as the main program does: a config file in the temp Setup folder,
    /// the archive served over HTTP on 127.0.0.1, `true` on stdin to install.
    /// </summary>
    public class UpdateJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own work folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "uhtest" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();
        private readonly string baseUrl;
        private byte[] archive;

        public UpdateJobTests()
        {
            Directory.CreateDirectory(work);
            // Port 0 lets the system pick a free port, which is then handed to the HTTP listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port + "/";
            server.Prefixes.Add(baseUrl);
            server.Start();
            // A background thread does not keep the test process alive after the run.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the server, and that ends the loop.
                try { ctx = server.GetContext(); } catch { return; }
                // Any other path, or no archive set yet, is answered with 404.
                if (ctx.Request.Url.AbsolutePath == "/update.7z" && archive != null)
                {
                    ctx.Response.ContentLength64 = archive.Length;
                    ctx.Response.OutputStream.Write(archive, 0, archive.Length);
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
                ctx.Response.Close();
            }
        }

        private string WriteConfig(string url, string installFolder, string logFolder)
        {
            // A GUID name keeps configs from different tests apart in the shared Setup folder.
            string name = Guid.NewGuid().ToString("N");
            string setup = Path.Combine(Path.GetTempPath(), "calriVio", "Setup");
            Directory.CreateDirectory(setup);
            // The main program writes spaces as "_"; these paths have neither.
            File.WriteAllText(Path.Combine(setup, name), url + ";" + installFolder + ";" + "Program.exe" + ";" + logFolder + ";\n");
            return name;
        }

        private List<string> Run(string configName, string answer)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateHelper.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + configName)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            var lines = new List<string>();
            using (Process p = Process.Start(info))
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    lines.Add(line);
                    // The prefix is matched as spelled; the answer goes on stdin only after the
                    // download reports completion.
                    if (line.StartsWith("DwonloadComplete:"))
                    {
                        p.StandardInput.WriteLine(answer);
                        p.StandardInput.Flush();
                    }
                }
                // The helper must exit within 60 s, or the test fails.
                Assert.True(p.WaitForExit(60000));
            }
            return lines;
        }

        [Fact]
        public void DownloadsUnpacksAndInstallsTheUpdate()
        {
            string content = Path.Combine(work, "content");
            Directory.CreateDirectory(Path.Combine(content, "lang"));
            File.WriteAllText(Path.Combine(content, "readme.txt"), "new version");
            File.WriteAllText(Path.Combine(content, "lang", "en.xml"), "<root/>");
            string archivePath = Path.Combine(work, "update.7z");
            // Archiving "." from the content folder keeps entry paths relative, such as readme.txt
            // and lang/en.xml.
            var zip = Process.Start(new ProcessStartInfo("7z", "a \"" + archivePath + "\" .") { WorkingDirectory = content, UseShellExecute = false, RedirectStandardOutput = true });
            // Stdout is drained before WaitForExit so that a full pipe cannot stall 7z.
            zip.StandardOutput.ReadToEnd();
            zip.WaitForExit();
            archive = File.ReadAllBytes(archivePath);
            string install = Path.Combine(work, "install");
            string logs = Path.Combine(work, "logs");

            List<string> lines = Run(WriteConfig(baseUrl + "update.7z", install, logs), "true");

            Assert.Contains("StartSuccess:", lines);
            Assert.Contains("DwonloadProgress:100", lines);
            Assert.Contains("DwonloadComplete:True", lines);
            Assert.Contains("InstallStart:", lines);
            string log = string.Join("\n", Directory.GetFiles(logs, "log-*.txt").Select(File.ReadAllText));
            // The helper's log text serves as the failure message.
            Assert.True(File.Exists(Path.Combine(install, "readme.txt")), log);
            Assert.Equal("new version", File.ReadAllText(Path.Combine(install, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(install, "lang", "en.xml")));
            // setup.ini holding "000" marks a finished install.
            Assert.Equal("000", File.ReadAllText(Path.Combine(install, "setup.ini")).Trim());
            Assert.Single(Directory.GetFiles(logs, "log-*.txt"));
        }

        [Fact]
        public void ReportsAFailedInstallWhenTheArchiveIsCorrupt()
        {
            // Eight bytes that do not form a 7z archive.
            archive = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // The install folder is created up front so that setup.ini can be read after the
            // failed install.
            string install = Directory.CreateDirectory(Path.Combine(work, "install")).FullName;

            Run(WriteConfig(baseUrl + "update.7z", install, Path.Combine(work, "logs")), "true");

            Assert.DoesNotContain("000", File.ReadAllText(Path.Combine(install, "setup.ini")));
        }

        [Fact]
        public void ReportsADownloadErrorWhenTheServerAnswers404()
        {
            string install = Path.Combine(work, "install");

            List<string> lines = Run(WriteConfig(baseUrl + "missing.7z", install, Path.Combine(work, "logs")), "true");

            Assert.Contains("StartSuccess:", lines);
            Assert.Contains("DwonloadError:Get Response is null.", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("InstallStart"));
            // After a download error the install folder is never created.
            Assert.False(Directory.Exists(install));
        }

        public void Dispose()
        {
            server.Close();
            try { Directory.Delete(work, true); } catch { }
        }
    }
}
