/*
 * Downloads a URL into a file in chunks and reports progress as a percentage and the result as a
 * success flag, both through events. DownloadFile first calls GetResponseObject, which also stores
 * the content length in totalByte. GetWebStream then opens the response body, and each failed read
 * makes tryGetResponseStream send a ranged request that starts at the count of bytes already
 * written. totalByte, transferedByte and both streams are instance fields shared by these methods
 * and kept between calls. Errors go to Program.OutputMessgae instead of being thrown.
 */
using System;
using System.IO;
using System.Net;

namespace UpdateHelper.Tool.Dwonload
{
    class DownloadHelper
    {
        /// <summary>
        /// The percentage is rounded to two decimals; for example, 512 of 2048 bytes gives 25.
        /// </summary>
        public event Action<double> DownloadProgress;

        /// <summary>
        /// Raised with false for an empty url. After a download it is raised with true only if
        /// transferedByte reached totalByte. It is never raised when no response was obtained.
        /// </summary>
        public event Action<bool> DownloadComplete;

        #region 下载字段
        /// <summary>
        /// Content length of the latest response from GetResponseObject. HttpWebResponse reports -1
        /// when the length is unknown, and DownloadFile then stops at its first check.
        /// </summary>
        private long totalByte;
        /// <summary>
        /// Bytes written to the file so far. It also serves as the start offset for a ranged retry.
        /// </summary>
        private long transferedByte;
        private Stream webStream;
        private Stream fileStream;
        #endregion

        #region 下载文件
        public void DownloadFile(string url, string saveFullPath)
        {
            // An empty url ends with a failure event and sends no request.
            if (string.IsNullOrEmpty(url))
            {
                if (DownloadComplete != null)
                {
                    DownloadComplete(false);
                }
                return;
            }
            var rep = GetResponseObject(url);//第一次获取response对象
            if (rep != null && totalByte > 0)//如果获取到了rep且总数据量大于0，即可以断点下载
            {
                if (DownloadProgress != null)
                {
                    DownloadProgress(Math.Round((Convert.ToDouble(transferedByte) / Convert.ToDouble(totalByte) * 100), 2));
                }

                webStream = GetWebStream(rep, url);
                if (webStream != null)
                {
                    // FileMode.Create overwrites any existing file at saveFullPath.
                    fileStream = new FileStream(saveFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                else
                {
                    Program.OutputMessgae(OperationEnum.DwonloadError, "Get WebStream is null.");
                }

                if (fileStream != null)
                {
                    // A ten-second read timeout makes a stalled connection throw, and the inner
                    // catch turns that into a retry.
                    webStream.ReadTimeout = 10 * 1000;
                    byte[] buffer = new byte[848576];
                    int bytesRead = 0;
                    try
                    {
                        while (true)
                        {
                            try
                            {
                                bytesRead = webStream.Read(buffer, 0, buffer.Length);
                            }
                            catch (Exception)
                            {
                                // A real Read never returns -22, so this value marks a failed read
                                // for the retry branch below.
                                bytesRead = -22;
                            }

                            if (bytesRead == -22)
                            {
                                //状态码为 -22时，需要重试重新获取webStream
                                if (webStream != null)
                                {
                                    webStream.Close();
                                }
                                if (rep != null)//拿到上一次未下载完的WebResponse对象
                                {
                                    rep.Close();
                                }
                                // The retry asks only for the bytes still missing, and the loop
                                // keeps appending to the same file. For example, after 300 of 1000
                                // bytes it requests the range 300 to 1000.
                                webStream = tryGetResponseStream(url, rep, Convert.ToInt32(transferedByte), Convert.ToInt32(totalByte));
                                if (webStream == null)//重试仍未获取到stream则跳出循环
                                {
                                    break;
                                }
                            }
                            else
                            {
                                transferedByte += bytesRead;//已下载的数据量
                                if (DownloadProgress != null)
                                {
                                    DownloadProgress(Math.Round((Convert.ToDouble(transferedByte) / Convert.ToDouble(totalByte) * 100), 2));
                                }

                                fileStream.Write(buffer, 0, bytesRead);
                                // A read of zero bytes means the stream has ended. Stopping once
                                // totalByte is reached avoids another blocking read after all
                                // expected bytes have arrived.
                                if (bytesRead == 0 || transferedByte >= totalByte)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.OutputMessgae(OperationEnum.DwonloadError, "Download failed, message: " + ex.Message);
                    }
                    finally
                    {
                        // Runs on success, on break and on exception, so the file, the stream and
                        // the first response are closed on every path.
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }
                        if (webStream != null)
                        {
                            webStream.Close();
                        }
                        if (rep != null)
                        {
                            rep.Close();
                        }
                    }
                }
                if (DownloadComplete != null)
                {
                    // Success is judged only by the byte count, so a stream that ended early or a
                    // retry that failed reports false.
                    DownloadComplete(transferedByte >= totalByte ? true : false);
                }
            }
            else
            {
                // DownloadComplete is not raised on this path.
                Program.OutputMessgae(OperationEnum.DwonloadError, "Get Response is null.");
            }
        }

        /// <summary>
        /// 获取WebResponse对象
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private HttpWebResponse GetResponseObject(string url)
        {
            HttpWebRequest req = null;
            HttpWebResponse rsp = null;
            // A non-OK status or an exception leads to another attempt. After three attempts it
            // returns the last response it got, which may not be OK, or null if every attempt
            // threw.
            for (int i = 0; i < 3; i++)//重试3次获取WebResponse对象
            {
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(url);
                    // The timeout grows with each attempt: 20000 ms, then 40000 ms, then 80000 ms.
                    req.Timeout = i == 0 ? 20000 : 40000 * i;
                    rsp = (HttpWebResponse)req.GetResponse();
                    // Every response that arrives overwrites totalByte, so the value always
                    // belongs to the latest response.
                    totalByte = rsp.ContentLength;
                }
                catch
                {
                    if (req != null)
                    {
                        req.Abort();
                    }
                }
                if (rsp != null && rsp.StatusCode == HttpStatusCode.OK)
                {
                    break;
                }
            }
            return rsp;
        }

        /// <summary>
        /// Returns a body stream only for an OK response. If GetResponseStream fails, it closes
        /// that response and fetches a new one, up to three times, and returns null when every
        /// attempt fails.
        /// </summary>
        public Stream GetWebStream(HttpWebResponse response, string url)
        {
            Stream stream = null;
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        stream = response.GetResponseStream();
                    }
                    catch
                    {
                    }

                    if (stream != null)
                    {
                        break;
                    }
                    else
                    {
                        if (response != null)
                        {
                            response.Close();
                        }
                        // GetResponseObject also refreshes totalByte here.
                        response = GetResponseObject(url);
                        if (response == null)
                        {
                            break;
                        }
                    }
                }
            }
            return stream;
        }

        /// <summary>
        /// Opens a new ranged request after a read failure. It returns null on any exception, which
        /// makes the download loop stop.
        /// </summary>
        private Stream tryGetResponseStream(string url, HttpWebResponse currResponse, int fromRange, int toRange)
        {
            Stream stream = null;
            try
            {
                if (currResponse != null)
                {
                    currResponse.Close();
                }
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // ReadWriteTimeout limits reads on the new stream to 15 s, because the ten-second
                // ReadTimeout was set only on the first stream. Timeout limits GetResponse to 40
                // s.
                webRequest.ReadWriteTimeout = 15000;
                webRequest.Timeout = 40000;
                // AddRange(from, to) sends the header "Range: bytes=from-to", in which the end is
                // inclusive.
                webRequest.AddRange(fromRange, toRange);
                currResponse = (HttpWebResponse)webRequest.GetResponse();
                stream = currResponse.GetResponseStream();
            }
            catch (Exception ex)
            {
                Program.OutputMessgae(OperationEnum.DwonloadError, "Get stream again failed: " + ex.Message);
            }
            return stream;
        }
        #endregion
    }
}
