using Handy.Threading;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Android.Support.Utility
{
    /// <summary>
    /// Uploads one file to the device: a POST of the raw bytes, with the name, merge flag and task
    /// ID in the query. Pause holds the upload between blocks; skip ends it with false.
    /// </summary>
    public class ImportAndroidUtils : ThreadControl
    {
        private const int BlockSize = 64 * 1024;

        /// <summary>task ID, bytes sent so far</summary>
        public event Action<string, double> UploadSizeEvent;

        /// <summary>task ID, percent sent</summary>
        public event Action<string, double> UploadProgressEvent;

        /// <summary>
        /// fileName comes URL-encoded; a timeout of zero or less leaves the default.
        /// </summary>
        public bool UploadFile(string url, Stream stream, string fileName, bool merge, string taskID, int timeOut)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}?name={1}&merge={2}&taskId={3}", url, fileName, merge.ToString().ToLower(), taskID));
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.AllowWriteStreamBuffering = false;
                if (timeOut > 0)
                {
                    request.Timeout = timeOut;
                    request.ReadWriteTimeout = timeOut;
                }
                long total = stream.Length - stream.Position;
                request.ContentLength = total;

                long sent = 0;
                var buffer = new byte[BlockSize];
                using (var body = request.GetRequestStream())
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (!WaitIfPaused())
                        {
                            request.Abort();
                            return false;
                        }
                        body.Write(buffer, 0, read);
                        sent += read;
                        UploadSizeEvent?.Invoke(taskID, sent);
                        UploadProgressEvent?.Invoke(taskID, total == 0 ? 100 : sent * 100.0 / total);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("upload \"{0}\" to \"{1}\" failed: {2}", fileName, url, ex.Message);
                return false;
            }
        }
    }
}
