/*
 * Collects data from an Android device over HTTP and sends backup files back to it. AndroidData
 * queries several data categories at once, up to four at a time; each result is parsed into one
 * shared SELLEVEXDevice and merged into it under a lock, and QueryCompletedEvent reports the
 * running count for that category. HttpBackup turns a category into a request URL and fetches its
 * raw bytes. HttpRestore uploads files or streams to the device's restore endpoints. It keeps each
 * running uploader in a dictionary keyed by task ID, so that pause, resume and skip calls from
 * ThreadControl reach the uploads in progress.
 */
using Android.Data.Message;
using AdHttpCommLibrary.Communicate;
using Android.Support.Utility;
using Handy;
using Handy.Extensions;
using Handy.Net;
using Handy.Threading;
using Project.Enums.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web;

namespace Android.Data
{
    /// <summary>
    /// Fills one SELLEVEXDevice object across many threads; it is created by the first category
    /// that returns data, and later categories are merged into it.
    /// </summary>
    public class AndroidData
    {
        /// <summary>
        /// Raised inside the merge lock with the category and the count read from the merged
        /// object, so the count includes earlier merges and not just the latest response.
        /// </summary>
        public event Action<DataCategory, int> QueryCompletedEvent;

        /// <summary>
        /// Passed to HttpBackup.Query for each category; it only changes the request made for
        /// Photo.
        /// </summary>
        private bool _isQueryDeleteData;
        private string _deiviceIP;
        private Object _lockInit = new Object();     
        /// <summary>
        /// Four slots per instance; the query loop takes a slot before starting each thread, so it
        /// blocks while four category threads are running.
        /// </summary>
        private Semaphore _semaphore = new Semaphore(4, 4);      
        /// <summary>
        /// Stays null until some category returns data, so callers can get null back if every query
        /// fails or returns nothing.
        /// </summary>
        private SELLEVEXDevice _service;

        public AndroidData(string deviceIP)
        {
            _deiviceIP = deviceIP;
        }

        /// <summary>
        /// isQueryDelete set to false makes Photo queries send an isDelete=false body; set to true,
        /// Photo is fetched with a plain GET.
        /// </summary>
        public AndroidData(string deviceIP, bool isQueryDelete)
        {
            _isQueryDeleteData = isQueryDelete;
            _deiviceIP = deviceIP;
        }

        /// <summary>
        /// Loads every category only when nothing has been loaded yet; once any data is present, it
        /// returns what is cached without querying again.
        /// </summary>
        public SELLEVEXDevice GetDataService()
        {
            if (_service == null)
            {
                this.GetAllData();
            }
            return _service;
        }

        /// <summary>
        /// Always queries the given categories, even if some were loaded before, and merges the
        /// results into the existing object.
        /// </summary>
        public SELLEVEXDevice GetDataService(List<DataCategory> dataTypes)
        {
            this.GetData(dataTypes);
            return _service;
        }

        /// <summary>
        /// Ringtone is missing from this list because the Audio thread queries it after Audio.
        /// </summary>
        public void GetAllData()
        {
            List<DataCategory> needLoadTypeList = new List<DataCategory>
            {
                DataCategory.Apk,
                DataCategory.SmsChat,
                DataCategory.Video,
                DataCategory.Photo,
                DataCategory.Document,
                DataCategory.SimContact,
                DataCategory.Contact,
                DataCategory.CallLog,
                DataCategory.Calendar,
                DataCategory.Audio,
                DataCategory.Files,
            };
            GetData(needLoadTypeList);
        }

        public void GetData(List<DataCategory> dataTypes)
        {
            QueryData(dataTypes);
        }

        /// <summary>
        /// Blocks the caller until every category thread has finished, whether it succeeded or
        /// failed.
        /// </summary>
        private void QueryData(List<DataCategory> list)
        {
            AutoResetEvent dataQueryFinishedSignal = new AutoResetEvent(false);
            int totalCount = list.Count; //需要加载的分类数量
            int queryedCount = 0; //已经完成的分类数量
            foreach (var type in list)
            {
                // Taken on the calling thread before the thread starts and released as the
                // thread's last step, so at most four category queries overlap.
                _semaphore.WaitOne();
                new Thread(() =>
                {
                    try
                    {
                        // Ringtone runs on the same thread and in the same slot as Audio, so
                        // Audio's completion is counted only after Ringtone has also finished.
                        this.QueryData(type);
                        if (type == DataCategory.Audio)
                        {
                            this.QueryData(DataCategory.Ringtone);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and swallowed so the thread still counts itself
                        // done; otherwise the wait below would never end.
                        Trace.TraceError("load \"{0}\" ex:{1}", type, ex);
                    }

                    // The shared counter is incremented atomically; for example, with 11
                    // categories the thread that raises it to 11 sets the signal.
                    Interlocked.Increment(ref queryedCount);
                    if (totalCount == queryedCount)
                    {
                        dataQueryFinishedSignal.Set();
                    }
                    _semaphore.Release();
                })
                { Name = string.Format("QueryAndroid{0}Thread", type), IsBackground = true }.Start();
            }

            // The closures capture this local event and counter, so each call to QueryData(list)
            // tracks its own batch.
            dataQueryFinishedSignal.WaitOne();
        }

        /// <summary>
        /// Public entry point for a single category; it runs on the caller's thread and takes part
        /// in the same merge lock as the batch threads.
        /// </summary>
        public void QueryData(DataCategory dataType)
        {
            // SMS is fetched through AndroidMessage instead of HttpBackup, and the whole fetch
            // runs inside the lock, so it holds back merges from other categories while it runs.
            if (dataType == DataCategory.SmsChat)
            {
                lock (_lockInit)
                {
                    AndroidMessage androidMessage = new AndroidMessage(_deiviceIP);
                    var smsChats = androidMessage.GetMessage();
                    if (_service == null)
                    {
                        _service = new SELLEVEXDevice();
                    }

                    // Appends the conversations to the shared list rather than replacing it.
                    _service.SmsChat.AddRange(smsChats);

                    if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.SmsChat.ToList().Sum(p => p.SmsMessage.Count));
                }
                return;
            }
            // The HTTP fetch happens outside the lock so that several categories can download in
            // parallel; only the parse and the merge are serialized.
            HttpBackup uti = new HttpBackup(_deiviceIP);

            byte[] src = uti.Query(dataType, this._isQueryDeleteData);
            // A null response leaves the shared object unchanged and raises no event.
            if (src == null)
            {
                return;
            }

            lock (_lockInit)
            {
                // The first response becomes the shared object itself, and each later one is
                // parsed separately and merged into it.
                if (_service == null)
                {
                    _service = SELLEVEXDevice.Parser.ParseFrom(src);
                }
                else
                {
                    _service.MergeFrom(SELLEVEXDevice.Parser.ParseFrom(src));
                }
                // Categories with no case here, such as SimContact and Files, are merged but raise
                // no event.
                switch (dataType)
                {
                    case DataCategory.Apk:
                        if (QueryCompletedEvent != null) QueryCompletedEvent(dataType, _service.Apk.Count);
                        break;
                    case DataCategory.Document:
                        if (QueryCompletedEvent != null) QueryCompletedEvent(dataType, _service.Document.Count);
                        break;
                    case DataCategory.Calendar:
                        if (QueryCompletedEvent != null) QueryCompletedEvent(dataType, _service.Account.Count);
                        break;
                    case DataCategory.CallLog:
                        if (QueryCompletedEvent != null) QueryCompletedEvent(dataType, _service.CallContact.Count);
                        break;
                    case DataCategory.Contact:
                        if (QueryCompletedEvent != null) QueryCompletedEvent(dataType, _service.Contact.Count);
                        break;
                    case DataCategory.SmsChat:
                        if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.SmsChat.ToList().Sum(p => p.SmsMessage.Count));
                        break;
                    case DataCategory.Audio:
                        if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.Audio.Count);
                        break;
                    case DataCategory.Photo:
                        // Photos are counted across all albums, for example two albums holding 3
                        // and 5 photos report 8.
                        if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.Album.ToList().Sum(p => p.Photo.Count));
                        break;
                    case DataCategory.Video:
                        if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.Video.Count);
                        break;
                    case DataCategory.Ringtone:
                        if (this.QueryCompletedEvent != null) this.QueryCompletedEvent(dataType, _service.Ringtone.Count);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// One instance per device address; each query creates a new HTTP client.
    /// </summary>
    public class HttpBackup
    {
        private string _requestIP;

        public HttpBackup(string requestIP)
        {
            _requestIP = requestIP;
        }

        /// <summary>
        /// Maps the category to a URL template from AdHttpRequestURLManager, fills in the device
        /// IP, and returns the response bytes, all with a ten-minute timeout.
        /// </summary>
        public byte[] Query(DataCategory dataTypeEnum, bool isQueryDeleteData)
        {
            Trace.TraceInformation("begin query {0}", dataTypeEnum);
            string url = "";
            switch (dataTypeEnum)
            {
                case DataCategory.Apk:
                    url = AdHttpRequestURLManager.getInstance().requestBackupApkURL;
                    break;
                case DataCategory.Audio:
                    url = AdHttpRequestURLManager.getInstance().requestBackupAudioURL;
                    break;
                case DataCategory.Ringtone:
                    url = AdHttpRequestURLManager.getInstance().requestBackupRingtoneURL;
                    break;
                case DataCategory.Photo:
                    url = AdHttpRequestURLManager.getInstance().requestBackupPhotoURL;
                    break;
                case DataCategory.Video:
                    url = AdHttpRequestURLManager.getInstance().requestBackupVideoURL;
                    break;
                case DataCategory.Calendar:
                    url = AdHttpRequestURLManager.getInstance().requestBackupCalendarURL;
                    break;
                case DataCategory.CallLog:
                    url = AdHttpRequestURLManager.getInstance().requestBackupCallLogURL;
                    break;
                case DataCategory.Contact:
                    url = AdHttpRequestURLManager.getInstance().requestBackupContactURL;
                    break;
                case DataCategory.SimContact:
                    url = AdHttpRequestURLManager.getInstance().requestSimContactURL;
                    break;
                case DataCategory.Document:
                    url = AdHttpRequestURLManager.getInstance().requestBackupDocumentURL;
                    break;
                case DataCategory.SmsChat:
                    url = AdHttpRequestURLManager.getInstance().requestBackupMessageURL;
                    break;
                case DataCategory.Zip:
                    url = AdHttpRequestURLManager.getInstance().requestBackupZipURL;
                    break;
                case DataCategory.Book:
                    url = AdHttpRequestURLManager.getInstance().requestBackupBookURL;
                    break;
                case DataCategory.App:
                    url = AdHttpRequestURLManager.getInstance().requestBackupAppURL;
                    break;
                case DataCategory.Files:
                    url = AdHttpRequestURLManager.getInstance().requestBackupFilesURL;
                    break;
                default:
                    // Unsupported categories are only logged here; the request below still runs
                    // with the empty URL.
                    Trace.WriteLine(string.Format("category {0} is not support to query", dataTypeEnum));
                    break;
            }
            // The device IP is substituted into the template's {0} placeholder.
            var requestUrl = string.Format(url, this._requestIP);

            // Files posts a JSON body that names the root of emulated storage as parentId; Photo
            // without deleted data posts isDelete=false; every other case, including Photo with
            // deleted data, is a GET with no body.
            if (dataTypeEnum == DataCategory.Files)
            {
                return RequestHttpByteData(requestUrl, 10 * 60 * 1000, "Post", "{\"parentId\":\"/storage/emulated/0/\"}");
            }
            else if (!isQueryDeleteData && dataTypeEnum == DataCategory.Photo)
                return RequestHttpByteData(requestUrl, 10 * 60 * 1000, "Post", "{\"isDelete\":\"false\"}");
            else
            {
                return RequestHttpByteData(requestUrl, 10 * 60 * 1000, "Get", string.Empty);
            }
        }

        public byte[] RequestHttpByteData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            return new HttpReqNetClientExtend().RequestHttpByteData(url, timeOut, requestMethod, requestData);
        }
    }

    /// <summary>
    /// Pushes backup data back to a device: data-category restores, file restores, and on-device
    /// copies.
    /// </summary>
    public class HttpRestore : ThreadControl
    {
        private bool _merge;
        private string _requestIP;
        /// <summary>
        /// Static, so it is shared by every instance, yet each constructor replaces it with a new
        /// empty dictionary.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, ImportAndroidUtils> _uploadTask;
        public HttpRestore(string requestIP, bool merge)
        {
            this._requestIP = requestIP;
            this._merge = merge;
            _uploadTask = new System.Collections.Concurrent.ConcurrentDictionary<string, ImportAndroidUtils>();
        }

        /// <summary>
        /// Restores one data category from a file found at localBackupPath combined with
        /// relativePpath, and returns false without any request if that file does not exist.
        /// </summary>
        public bool UploadInfo(string taskID, DataCategory dataTypeEnum, string localBackupPath, string relativePpath, int timeOut = 1000 * 60)
        {
            // Only one leading backslash is removed, so that Path.Combine treats the path as
            // relative and does not root it.
            if (relativePpath.StartsWith(@"\"))
            {
                relativePpath = relativePpath.Substring(1);
            }
            if (taskID.IsNullOrEmpty())
            {
                // An empty task ID is replaced with a new GUID in 32-digit hex form, so every
                // upload has a dictionary key.
                taskID = Guid.NewGuid().ToString("N");
            }

            var filePath = System.IO.Path.Combine(localBackupPath, relativePpath);
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }

            string url = "";
            switch (dataTypeEnum)
            {
                case DataCategory.CallLog:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreCallLogURL;
                    break;
                case DataCategory.Contact:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreContactURL;
                    break;
                case DataCategory.Calendar:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreCalendarURL;
                    break;
                case DataCategory.SmsChat:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreMessageURL;
                    break;
            }

            var H = new ImportAndroidUtils();
            _uploadTask.TryAdd(taskID, H);
            // Categories outside this switch leave the URL empty.
            var requestUrl = url.ExtFormat(this._requestIP);
            // Adds the delegate that this object holds at this moment; handlers added to
            // HttpRestore during the upload are not forwarded.
            H.UploadProgressEvent += UploadProgressEvent;
            var dataStream = System.IO.File.OpenRead(filePath);
            // Every occurrence of "Card" is removed before URL-encoding, for example
            // "SdCard\calls.xml" becomes "Sd\calls.xml" and is then encoded.
            var B1 = H.UploadFile(requestUrl, dataStream, HttpUtility.UrlEncode(relativePpath.Replace("Card", "")), this._merge, taskID, timeOut);
            H.UploadProgressEvent -= UploadProgressEvent;
            _uploadTask.TryRemove(taskID, out H);

            return B1;
        }

        public event Action<string, double> UploadSizeEvent;
        public event Action<string, double> UploadProgressEvent;

        /// <summary>
        /// Same flow as the file version but reads from a caller-supplied stream, with a 20-second
        /// default timeout, and also supports Wifi.
        /// </summary>
        public bool UploadInfo(string taskID, DataCategory dataTypeEnum, System.IO.Stream fileStream, string relativePpath, int timeOut = 1000 * 20)
        {
            if (relativePpath.StartsWith(@"\"))
            {
                relativePpath = relativePpath.Substring(1);
            }
            if (taskID.IsNullOrEmpty())
            {
                taskID = Guid.NewGuid().ToString("N");
            }

            string url = "";
            switch (dataTypeEnum)
            {
                case DataCategory.CallLog:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreCallLogURL;
                    break;
                case DataCategory.Contact:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreContactURL;
                    break;
                case DataCategory.Calendar:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreCalendarURL;
                    break;
                case DataCategory.SmsChat:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreMessageURL;
                    break;
                case DataCategory.Wifi:
                    url = AdHttpRequestURLManager.getInstance().requestRestoreWifiURL;
                    break;
                case DataCategory.SimContact:
                default:
                    break;
            }

            var H = new ImportAndroidUtils();
            _uploadTask.TryAdd(taskID, H);
            var requestUrl = url.ExtFormat(this._requestIP);
            H.UploadProgressEvent += UploadProgressEvent;

            var B1 = H.UploadFile(requestUrl, fileStream, HttpUtility.UrlEncode(relativePpath.Replace("Card", "")), this._merge, taskID, timeOut);
            H.UploadProgressEvent -= UploadProgressEvent;
            _uploadTask.TryRemove(taskID, out H);
            return B1;
        }

        /// <summary>
        /// Restores an arbitrary file; relativePpath only names it on the device and is sent
        /// without the "Card" removal.
        /// </summary>
        public bool UploadFile(string taskID, string localBackupPath, string relativePpath)
        {
            if (relativePpath.StartsWith(@"\"))
            {
                relativePpath = relativePpath.Substring(1);
            }
            if (taskID.IsNullOrEmpty())
            {
                taskID = Guid.NewGuid().ToString("N");
            }

            // Combine is given one argument, so the file read is localBackupPath itself.
            var filePath = System.IO.Path.Combine(localBackupPath);
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }

            var dataStream = System.IO.File.OpenRead(filePath);

            // Allows one second per 20 KiB of data: a 10,485,760-byte file gives 10240 KiB, then
            // 512, then 512,000 ms, and a file under 20,480 bytes gives 0.
            int timeOut = (int)Math.Min(int.MaxValue, dataStream.Length / 1024 / 20) * 1000;

            var H = new ImportAndroidUtils();
            _uploadTask.TryAdd(taskID, H);

            var requestUrl = AdHttpRequestURLManager.getInstance().requestRestoreFileURL.ExtFormat(this._requestIP);
            H.UploadSizeEvent += UploadSizeEvent;
            H.UploadProgressEvent += UploadProgressEvent;
            var B1 = H.UploadFile(requestUrl, dataStream, HttpUtility.UrlEncode(relativePpath), this._merge, taskID, timeOut);
            H.UploadSizeEvent -= UploadSizeEvent;
            H.UploadProgressEvent -= UploadProgressEvent;
            _uploadTask.TryRemove(taskID, out H);

            return B1;
        }

        /// <summary>
        /// Stream version of the file restore; it also strips a leading forward slash and forwards
        /// only size events, not progress.
        /// </summary>
        public bool UploadFile(string taskID, System.IO.Stream fileStream, string relativePpath)
        {
            if (relativePpath.StartsWith(@"\") || relativePpath.StartsWith(@"/")) { relativePpath = relativePpath.Substring(1); };
            if (taskID.IsNullOrEmpty()) { taskID = Guid.NewGuid().ToString("N"); }

            int timeOut = (int)Math.Min(int.MaxValue, fileStream.Length / 1024 / 20) * 1000;

            var H = new ImportAndroidUtils();
            _uploadTask.TryAdd(taskID, H);

            var requestUrl = AdHttpRequestURLManager.getInstance().requestRestoreFileURL.ExtFormat(this._requestIP);
            H.UploadSizeEvent += UploadSizeEvent;
            var B1 = H.UploadFile(requestUrl, fileStream, HttpUtility.UrlEncode(relativePpath), this._merge, taskID, timeOut);
            H.UploadSizeEvent -= UploadSizeEvent;
            _uploadTask.TryRemove(taskID, out H);
            return B1;
        }

        /// <summary>
        /// The values are copied to a list first, so uploads added or removed while this runs do
        /// not disturb the loop.
        /// </summary>
        public override void OnThreadPaused()
        {
            _uploadTask.Values.ToList().ForEach(I => I.PauseThread());
        }

        public override void OnThreadResumed()
        {
            _uploadTask.Values.ToList().ForEach(I => I.ResumeThread());
        }

        /// <summary>
        /// Passes the skipped handle on to every registered uploader.
        /// </summary>
        public override void OnCurretnThreadSkiped(ThreadHandle handle)
        {
            _uploadTask.Values.ToList().ForEach(I => I.SkipThread(handle, null));
        }

        /// <summary>
        /// Asks the device to copy a file from one path on the device to another, sending a JSON
        /// body with source and target and a ten-second timeout.
        /// </summary>
        public bool UploadFile(string spInDevice, string tpInDevice)
        {
            string responseContent = "";
            try
            {
                var httpUrl = AdHttpRequestURLManager.getInstance().requestFileCopyURL.ExtFormat(this._requestIP);
                var requestNetClientExtend = new Handy.Net.HttpReqNetClientExtend();
                responseContent = requestNetClientExtend.RequestHttpData(httpUrl, 10 * 1000, "POST", Newtonsoft.Json.JsonConvert.SerializeObject(new HttpCopyModel() { source = spInDevice, target = tpInDevice }));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Export To Device Error : " + ex.Message);
            }
            // Success means only that the response text contains "success"; after a caught
            // exception the content stays empty and false is returned.
            return responseContent.Contains("success");
        }
    }

    /// <summary>
    /// The field names are lowercase because Json.NET uses them unchanged as the JSON keys source
    /// and target.
    /// </summary>
    class HttpCopyModel
    {
        public string source;
        public string target;
    }
}
