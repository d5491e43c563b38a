// Stands in for VideoDownload.VideoOperation of the absent VideoDownload library: searches online
// video through the search service at the URL of the "VideoSearchUrl" app setting (JSON answer:
// nextPageToken, items of title, description, publishedAt, webpageUrl, thumbnail), fetches
// thumbnails, and downloads media files over HTTP, at most MaxTasks at once, resuming a stopped
// file with a Range request.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using VideoDownload.EventHandle;
using VideoDownload.Model;

namespace VideoDownload
{
    public class VideoOperation
    {
        public event Action<SearchEventHandler> SearchCallback;
        public event Action<ProgressEventhandler> Progress;
        public event Action<FinishEventhandler> FinishEvent;

        private const int MaxTasks = 3;

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly SemaphoreSlim slots = new SemaphoreSlim(MaxTasks, MaxTasks);
        private readonly ConcurrentDictionary<string, CancellationTokenSource> running = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>Asks the search service for the text (or the next page of the last answer); the answer comes by SearchCallback.</summary>
        public void SearchVideo(SearchTextModel model)
        {
            string url = ConfigurationManager.AppSettings["VideoSearchUrl"];
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new InvalidOperationException("The video search URL (VideoSearchUrl) is not set.");
                }
                string query = url + (url.Contains("?") ? "&" : "?") + "q=" + Uri.EscapeDataString(model.SearchText ?? "")
                    + "&limit=" + model.SearchLimit
                    + (string.IsNullOrEmpty(model.SearchToken) ? "" : "&pageToken=" + Uri.EscapeDataString(model.SearchToken));
                JObject answer = JObject.Parse(client.GetStringAsync(query).Result);
                List<VideoInfo> list = new List<VideoInfo>();
                foreach (JToken item in (JArray)answer["items"] ?? new JArray())
                {
                    list.Add(new VideoInfo
                    {
                        title = (string)item["title"],
                        description = (string)item["description"],
                        publishedAt = (string)item["publishedAt"],
                        webUrl = (string)item["webpageUrl"],
                        thumbnailsurl = (string)item["thumbnail"]
                    });
                }
                model.SearchResultList = list;
                model.SearchToken = (string)answer["nextPageToken"];
                model.IsSearchSuccess = true;
            }
            catch (Exception ex)
            {
                model.IsSearchSuccess = false;
                model.ErrorMessage = (ex is AggregateException ? ex.InnerException : ex).Message;
            }
            SearchCallback?.Invoke(new SearchEventHandler { SearchModel = model });
        }

        /// <summary>The image bytes at the address, or null when it cannot be read.</summary>
        public byte[] GetThumb(string url)
        {
            try
            {
                return client.GetByteArrayAsync(url).Result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>True when every download slot is busy, so a new task waits.</summary>
        public bool GetIsTaksNeedWaitting()
        {
            return slots.CurrentCount == 0;
        }

        /// <summary>Downloads to localSavePath\name.extension; blocks until the task ends (FinishEvent).</summary>
        public void DownloadVideo(DownloadEntity entity)
        {
            Run(entity, false);
        }

        /// <summary>Continues a stopped download from the bytes already saved.</summary>
        public void RestartTask(DownloadEntity entity)
        {
            Run(entity, true);
        }

        public void StopDownload(string taskid)
        {
            CancellationTokenSource cts;
            if (running.TryGetValue(taskid, out cts))
            {
                cts.Cancel();
            }
        }

        private void Run(DownloadEntity entity, bool resume)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            running[entity.taskid] = cts;
            FinishEventhandler result = new FinishEventhandler { TaskId = entity.taskid };
            string path = Path.Combine(entity.localSavePath, entity.name + "." + entity.extension);
            try
            {
                slots.Wait(cts.Token);
                try
                {
                    Directory.CreateDirectory(entity.localSavePath);
                    long done = resume && File.Exists(path) ? new FileInfo(path).Length : 0;
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, entity.url);
                    if (done > 0)
                    {
                        request.Headers.Range = new RangeHeaderValue(done, null);
                    }
                    using (HttpResponseMessage response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).Result)
                    {
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            result.Destination = "forbidden";
                            return;
                        }
                        response.EnsureSuccessStatusCode();
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                        {
                            done = 0;
                        }
                        long total = done + (response.Content.Headers.ContentLength ?? Math.Max(entity.size - done, 0));
                        using (Stream input = response.Content.ReadAsStreamAsync().Result)
                        using (FileStream output = new FileStream(path, done > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                cts.Token.ThrowIfCancellationRequested();
                                output.Write(buffer, 0, read);
                                done += read;
                                if (total > 0)
                                {
                                    Progress?.Invoke(new ProgressEventhandler { TaskId = entity.taskid, LoadSize = done * 100.0 / total });
                                }
                            }
                        }
                    }
                    result.Success = true;
                    result.Destination = path;
                }
                finally
                {
                    slots.Release();
                }
            }
            catch (Exception ex)
            {
                Exception inner = ex is AggregateException ? ex.InnerException : ex;
                result.Destination = cts.IsCancellationRequested ? "stopped" : inner.Message;
            }
            finally
            {
                running.TryRemove(entity.taskid, out cts);
                FinishEvent?.Invoke(result);
            }
        }
    }
}
