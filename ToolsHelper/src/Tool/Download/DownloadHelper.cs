/*
 * Streams one URL into a file in 80 KB chunks, raising DownloadProgress with a percentage after
 * each chunk and DownloadComplete exactly once with the result. The work is synchronous, so both
 * events fire on the caller's thread, and handlers must be attached before DownloadFile is called.
 */
using System;
using System.IO;
using System.Net;

namespace ToolsHelper.Tool.Download
{
    /// <summary>
    /// Downloads one file over HTTP(S) to a path, reporting the percentage done and the result.
    /// </summary>
    public class DownloadHelper
    {
        public event Action<double> DownloadProgress;

        public event Action<bool> DownloadComplete;

        public void DownloadFile(string url, string saveFullPath)
        {
            bool ok = false;
            try
            {
                // An empty url skips the request and reports false.
                if (!string.IsNullOrEmpty(url))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    // Timeout bounds GetResponse; reads from the stream are limited by
                    // ReadWriteTimeout, left at its default here.
                    request.Timeout = 30 * 1000;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = new FileStream(saveFullPath, FileMode.Create, FileAccess.Write))
                    {
                        long total = response.ContentLength;
                        long done = 0;
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            // ContentLength is -1 when the server sends none, and then no progress
                            // is raised.
                            if (total > 0)
                            {
                                // 40960 of 163840 bytes gives 25.
                                DownloadProgress?.Invoke(Math.Round(done * 100.0 / total, 2));
                            }
                        }
                        // Without a known length any stream read to its end counts as success;
                        // with one, the byte count must match exactly.
                        ok = total <= 0 || done == total;
                    }
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Download " + url + " failed:" + ex.Message);
                ok = false;
            }
            DownloadComplete?.Invoke(ok);
        }
    }
}
