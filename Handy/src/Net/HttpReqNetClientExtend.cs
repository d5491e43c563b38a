using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Handy.Net
{
    /// <summary>
    /// Sends one HTTP request and returns the body of the answer.
    /// </summary>
    public class HttpReqNetClientExtend
    {
        /// <summary>
        /// An empty method is a GET; request data goes as a UTF-8 body. Returns null when the request fails.
        /// </summary>
        public byte[] RequestHttpByteData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            try {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = string.IsNullOrEmpty(requestMethod) ? "GET" : requestMethod.ToUpperInvariant();
                request.Timeout = timeOut;
                request.ReadWriteTimeout = timeOut;
                if (!string.IsNullOrEmpty(requestData)) {
                    var body = Encoding.UTF8.GetBytes(requestData);
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream()) {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream()) {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            } catch (Exception ex) {
                Trace.TraceError("request \"{0}\" failed: {1}", url, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The answer as UTF-8 text; empty when the request fails.
        /// </summary>
        public string RequestHttpData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            var data = RequestHttpByteData(url, timeOut, requestMethod, requestData);
            return data == null ? "" : Encoding.UTF8.GetString(data);
        }
    }
}
