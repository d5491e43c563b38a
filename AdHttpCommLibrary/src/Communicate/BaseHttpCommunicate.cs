/*
 * Base for every category client of the phone-side app. Each operation is an HTTP POST to an
 * address built from RequestIP, the subclass's category and an action name. All traffic goes
 * through Send, which records the in-flight request so SkipCommand and DisposeAndroidCommunicate
 * can abort it from another thread. Export and ImportDocument handle items one at a time and block
 * on a ManualResetEvent before each one, so PauseCommand and StartCommand take effect between
 * items. Subclasses supply GetItemInfo and GetRecordName to map their models to an id, name,
 * remote path, size and time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using System.Diagnostics;
using CommonModelLibrary.WindowModel;

namespace AdHttpCommLibrary.Communicate
{
    /// <summary>
    /// 与手机端助手App通讯的基类: 查询、导出到电脑、导入、删除, 以及传输的暂停/继续/跳过。
    /// 返回码: "0000" 成功, "0001" 请求失败, "0002" 设备地址为空, "0039" 磁盘空间不足。
    /// </summary>
    public class BaseHttpCommunicate
    {
        public delegate void TransferProgressHandler(double progress);
        public delegate void SingleTransferItemHandler(string itemName);
        /// <summary>
        /// The meaning of count differs by caller: Export passes the running number of successes,
        /// ImportDocument passes 1 or 0 for the single item, and DeleteIds passes how many ids the
        /// phone deleted.
        /// </summary>
        public delegate void SingleTransferSuccessHandler(bool isSucess, int count, int totalCount);
        public delegate void SingleTransferItemErrorHandler(string message, string errorCode);
        public delegate void SingleDeleteADTrackHandler(string id);
        public delegate void ImportFailedHandler(int type, object data);

        /// <summary>进度 0-100 (导出为当前文件的进度, 导入为整批的进度)</summary>
        public event TransferProgressHandler TransferProgressEvent;
        public event SingleTransferItemHandler SingleTransferItemEvent;
        public event SingleTransferSuccessHandler SingleTransferSuccessEvent;
        public event SingleTransferItemErrorHandler SingleTransferItemErrorEvent;
        public event SingleDeleteADTrackHandler SingleDeleteADTrackEvent;
        public event ImportFailedHandler ImportFailedEvent;

        public const string Success = "0000";
        public const string RequestFailed = "0001";
        public const string NoDevice = "0002";
        public const string DiskFull = "0039";

        /// <summary>
        /// When this is null or empty, Export, ImportDocument and PostResult return NoDevice, and
        /// Send returns null without a request.
        /// </summary>
        public string RequestIP { get; set; }

        /// <summary>isGetPath 为 true 时, 导出后 exportPath 为最后保存的文件路径</summary>
        public bool isGetPath;
        /// <summary>
        /// This is written only after a successful download, so after a failed run it still holds
        /// an earlier path.
        /// </summary>
        public string exportPath;

        /// <summary>
        /// SkipCommand sets this, and nothing in this class clears it. Until a caller resets it,
        /// every later export or import loop stops before its first item.
        /// </summary>
        public bool IsSkip { get; set; }

        /// <summary>
        /// Distinct sets this and only DisposeAndroidCommunicate clears it. While set, GetURL adds
        /// distinct=true to Import and Upload addresses.
        /// </summary>
        protected bool isDistinct;
        /// <summary>导出的文件保留手机上的时间</summary>
        protected bool keepFileTime;
        /// <summary>
        /// Used both as the URL path segment and as the key into importTypes.
        /// </summary>
        protected readonly string category;
        protected readonly AdHttpRequestURLManager urlManager = AdHttpRequestURLManager.getInstance();
        /// <summary>
        /// Starts signaled, so transfers run until PauseCommand resets it.
        /// </summary>
        private readonly ManualResetEvent runEvent = new ManualResetEvent(true);
        /// <summary>
        /// Send sets this and clears it in its finally block; SkipCommand and
        /// DisposeAndroidCommunicate read it from another thread to abort.
        /// </summary>
        private HttpWebRequest currentRequest;
        /// <summary>请求超时 (毫秒)</summary>
        protected int timeout = 10 * 60 * 1000;
        /// <summary>上次失败请求的 HTTP 状态码; 无应答为 0</summary>
        protected int lastStatusCode;
        /// <summary>导入失败时随数据报告的分类 (CategoryDataType), 重试按它归类</summary>
        private static readonly Dictionary<string, CategoryDataType> importTypes = new Dictionary<string, CategoryDataType>
        {
            { AdHttpRequestURLManager.Audio, CategoryDataType.Music },
            { AdHttpRequestURLManager.Calendar, CategoryDataType.Calendar },
            { AdHttpRequestURLManager.CallLog, CategoryDataType.CallHistory },
            { AdHttpRequestURLManager.Contact, CategoryDataType.Contact },
            { AdHttpRequestURLManager.Document, CategoryDataType.Documents },
            { AdHttpRequestURLManager.Book, CategoryDataType.iBooks },
            { AdHttpRequestURLManager.Photo, CategoryDataType.Photo },
            { AdHttpRequestURLManager.Ringtone, CategoryDataType.Ringtones },
            { AdHttpRequestURLManager.Sms, CategoryDataType.SMS },
            { AdHttpRequestURLManager.Video, CategoryDataType.VideoPhoto },
        };

        public BaseHttpCommunicate(string ipAddressPort, string category)
        {
            RequestIP = ipAddressPort;
            this.category = category;
        }

        #region 传输控制
        public void StartCommand()
        {
            // Releases a loop blocked in WaitRun.
            runEvent.Set();
        }

        public void PauseCommand()
        {
            // Only the next WaitRun blocks. An item already being sent runs to completion.
            runEvent.Reset();
        }

        public void SkipCommand()
        {
            // The flag is set before the event so a paused loop wakes up and sees the skip. The
            // abort then makes the in-flight Send throw and return null, so that item is reported
            // as failed before the loop breaks. Exceptions from Abort are ignored, because the
            // request may already have ended.
            IsSkip = true;
            runEvent.Set();
            try
            {
                currentRequest?.Abort();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 结束一次操作: 中止未完成的请求, 恢复传输状态
        /// </summary>
        public void DisposeAndroidCommunicate()
        {
            try
            {
                currentRequest?.Abort();
            }
            catch (Exception)
            {
            }
            // Leaves IsSkip as it is, so a skip survives this reset.
            currentRequest = null;
            isDistinct = false;
            // Signals the event so a thread paused in WaitRun is released.
            runEvent.Set();
        }

        /// <summary>
        /// 下次导入时跳过手机上已有的同名数据
        /// </summary>
        public void Distinct()
        {
            isDistinct = true;
        }

        /// <summary>
        /// 清空手机上本分类的数据 (克隆手机前)
        /// </summary>
        public string EraseDevice()
        {
            // The body is a serialized empty AdHttpRequestBody, which is JSON content, unlike a
            // null body, which sends zero bytes.
            return PostResult(AdHttpRequestURLManager.Erase, new AdHttpRequestBody());
        }

        internal string OpenSetting()
        {
            // The reply is the trimmed response code, or NoDevice or RequestFailed.
            return PostResult(AdHttpRequestURLManager.Setting, null);
        }

        /// <summary>等待暂停结束; 跳过时返回 false</summary>
        protected bool WaitRun()
        {
            // Blocks while paused. Because the flag is read after waking, a skip issued during a
            // pause ends the loop at once.
            runEvent.WaitOne();
            return !IsSkip;
        }
        #endregion

        #region 查询
        public virtual T Query<T>()
        {
            // Subclasses change the endpoint by overriding QueryAction, or replace the whole
            // method, as the document client does.
            return Request<T>(QueryAction, null);
        }

        public T QueryList<T>(string id, int start, int count)
        {
            // The same id goes into both path and albumId, so one call serves folder listings and
            // album listings; start and count select the page.
            return Request<T>(AdHttpRequestURLManager.List, new AdHttpRequestBody { path = id, albumId = id, start = start, count = count });
        }

        protected virtual string QueryAction
        {
            get { return AdHttpRequestURLManager.Query; }
        }

        public virtual byte[] GetThumbnailData(object item)
        {
            // Items the subclass cannot map return null with no request. Otherwise the item's
            // remote path is posted to the Thumbnail action and the raw reply bytes are returned.
            ItemInfo info = GetItemInfo(item);
            if (info == null)
            {
                return null;
            }
            return RequestBytes(AdHttpRequestURLManager.Thumbnail, new AdHttpRequestBody { path = info.Path });
        }
        #endregion

        #region 导出
        /// <summary>
        /// 把一项或一组数据 (Http*Model) 从手机下载到文件夹 path
        /// </summary>
        public virtual string Export(string path, object exportData)
        {
            // Checked before anything touches the disk, so a missing address creates no folder.
            if (string.IsNullOrEmpty(RequestIP))
            {
                return NoDevice;
            }

            List<ItemInfo> items = new List<ItemInfo>();
            IEnumerable list = exportData as IEnumerable;
            // A string is excluded because it is itself IEnumerable of chars. A lone string goes
            // to GetItemInfo as one item, where the shown subclasses return null.
            if (list != null && !(exportData is string))
            {
                foreach (object obj in list)
                {
                    ItemInfo info = GetItemInfo(obj);
                    if (info != null) items.Add(info);
                }
            }
            else
            {
                ItemInfo info = GetItemInfo(exportData);
                if (info != null) items.Add(info);
            }

            Directory.CreateDirectory(path);
            // The check compares the summed sizes with the drive's free space. For example, three
            // 100 MB items need 300 MB free, or nothing is downloaded. Items with size 0 add
            // nothing.
            if (!HasFreeSpace(path, items.Sum(p => p.Size)))
            {
                return DiskFull;
            }

            string result = Success;
            int count = 0;
            foreach (ItemInfo info in items)
            {
                // Checked before each item. A break keeps the result reached so far, so a skip
                // after all-successful items still returns Success.
                if (!WaitRun())
                {
                    break;
                }

                SingleTransferItemEvent?.Invoke(info.Name);
                // Never overwrites an existing local file; a clashing name gets a numbered suffix.
                string savePath = GetUniqueFilePath(path, info.Name);
                string error = DownloadFile(info.Path, savePath);
                if (error == null)
                {
                    count++;
                    if (keepFileTime && info.Time > 0)
                    {
                        // Time is milliseconds since 1970-01-01 UTC, converted to local time; for
                        // example, 86400000 becomes one day after the epoch.
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(info.Time).ToLocalTime();
                        File.SetCreationTime(savePath, time);
                        File.SetLastWriteTime(savePath, time);
                    }
                    if (isGetPath)
                    {
                        exportPath = savePath;
                    }
                    SingleTransferSuccessEvent?.Invoke(true, count, items.Count);
                }
                else
                {
                    // Once an item fails the overall result stays RequestFailed, but the loop goes
                    // on with the remaining items.
                    result = RequestFailed;
                    SingleTransferItemErrorEvent?.Invoke(error, RequestFailed);
                    SingleTransferSuccessEvent?.Invoke(false, count, items.Count);
                }
            }
            return result;
        }

        /// <summary>手机上一项数据的名称、路径和大小</summary>
        protected class ItemInfo
        {
            /// <summary>
            /// Delete uses Id and falls back to Path. Download and thumbnail use Path, and the
            /// free-space check uses Size.
            /// </summary>
            public string Id;
            public string Name;
            public string Path;
            public long Size;
            /// <summary>手机上的修改时间 (1970年起的毫秒数)</summary>
            public long Time;
        }

        /// <summary>
        /// The default maps nothing, so Export and Delete drop every item and GetThumbnailData
        /// returns null unless a subclass overrides this.
        /// </summary>
        protected virtual ItemInfo GetItemInfo(object item)
        {
            return null;
        }

        /// <summary>
        /// Any failure to inspect the drive returns true, so the export goes ahead without the
        /// space check.
        /// </summary>
        private static bool HasFreeSpace(string path, long size)
        {
            try
            {
                DriveInfo drive = new DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)));
                return drive.AvailableFreeSpace >= size;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Tries name, then name(1), name(2) and so on, keeping the extension. For example, if
        /// song.mp3 and song(1).mp3 exist, it returns song(2).mp3. Numbering restarts at 1 on each
        /// call.
        /// </summary>
        private static string GetUniqueFilePath(string folder, string name)
        {
            string savePath = Path.Combine(folder, name);
            int index = 1;
            while (File.Exists(savePath))
            {
                savePath = Path.Combine(folder, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(name), index++, Path.GetExtension(name)));
            }
            return savePath;
        }
        #endregion

        #region 导入
        /// <summary>
        /// 导入: 字符串为电脑上的文件路径 (上传), 其他为记录 (JSON)
        /// </summary>
        public virtual string Import(IList importData)
        {
            // A null folder means UploadFile adds no path query; isAlbum is passed as false.
            return ImportDocument(importData, null, false);
        }

        /// <summary>
        /// 导入到手机上的文件夹/相册 folder
        /// </summary>
        public virtual string ImportDocument(IList importData, string folder, bool isAlbum)
        {
            if (string.IsNullOrEmpty(RequestIP))
            {
                return NoDevice;
            }
            if (importData == null || importData.Count == 0)
            {
                // Empty or null input returns Success and raises no events.
                return Success;
            }

            string result = Success;
            int count = 0;
            int index = 0;
            CategoryDataType importType;
            // If the category is not in the table, importType keeps the enum's default.
            importTypes.TryGetValue(category, out importType);
            foreach (object data in importData)
            {
                if (!WaitRun())
                {
                    break;
                }

                string file = data as string;
                // A string is a local file path and is uploaded. Anything else is a record, posted
                // as a one-element JSON array to the Import action.
                string name = file != null ? Path.GetFileName(file) : GetRecordName(data);
                SingleTransferItemEvent?.Invoke(name);
                string itemResult = file != null
                    ? UploadFile(AdHttpRequestURLManager.Upload, file, folder)
                    : PostResult(AdHttpRequestURLManager.Import, new[] { data });
                index++;
                if (itemResult == Success)
                {
                    count++;
                    // Unlike Export, count here is 1 for this item, not a running total.
                    SingleTransferSuccessEvent?.Invoke(true, 1, importData.Count);
                }
                else
                {
                    // The overall result keeps the code of the most recent failure, such as
                    // RequestFailed or a code the phone replied with.
                    result = itemResult;
                    SingleTransferItemErrorEvent?.Invoke(name, itemResult);
                    // Passes the category type and the original item so the caller can group
                    // failed items for a retry.
                    ImportFailedEvent?.Invoke((int)importType, data);
                    SingleTransferSuccessEvent?.Invoke(false, 0, importData.Count);
                }
                // Batch progress after each item; for example, with 4 items it reports 25, 50, 75
                // and 100. Uploads send no per-file progress, because Send reports progress only
                // when writing to an output stream.
                TransferProgressEvent?.Invoke(index * 100.0 / importData.Count);
            }
            return result;
        }

        /// <summary>
        /// The default name is empty, so the per-item name event and error message carry "" unless
        /// a subclass overrides this.
        /// </summary>
        protected virtual string GetRecordName(object data)
        {
            return string.Empty;
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除一组数据; 返回手机已删除的 id 数组 (JSON), 失败时返回 null
        /// </summary>
        public virtual string Delete(IList deleteData)
        {
            List<string> ids = new List<string>();
            foreach (object obj in deleteData)
            {
                // Strings are used directly as ids. Other objects go through GetItemInfo, and
                // items it cannot map are dropped.
                ItemInfo info = obj as string != null ? new ItemInfo { Id = (string)obj } : GetItemInfo(obj);
                if (info != null) ids.Add(info.Id ?? info.Path);
            }
            // Returns the JSON of the ids the phone reports as deleted, or null if the request or
            // parsing failed.
            return DeleteIds(AdHttpRequestURLManager.Delete, ids);
        }

        /// <summary>报告一次操作的成败 (SingleTransferSuccessEvent), 供子类的单项操作使用</summary>
        protected void OnSingleTransferSuccess(bool isSucess, int count, int totalCount)
        {
            SingleTransferSuccessEvent?.Invoke(isSucess, count, totalCount);
        }

        protected string DeleteIds(string action, List<string> ids)
        {
            // The phone replies with the ids it actually deleted, which may be fewer than were
            // sent.
            string[] deleted = Request<string[]>(action, new AdHttpRequestBody { ids = ids });
            if (deleted == null)
            {
                return null;
            }
            foreach (string id in deleted)
            {
                SingleDeleteADTrackEvent?.Invoke(id);
            }
            // For example, 5 ids requested and 3 deleted raises (true, 3, 5).
            SingleTransferSuccessEvent?.Invoke(true, deleted.Length, ids.Count);
            return JsonConvert.SerializeObject(deleted);
        }
        #endregion

        #region HTTP
        protected string GetURL(string action)
        {
            string url = urlManager.GetURL(RequestIP, category, action);
            // Only import and upload addresses carry the flag. UploadFile checks for the "?" so it
            // joins its own parameters with "&".
            if (isDistinct && (action == AdHttpRequestURLManager.Import || action == AdHttpRequestURLManager.Upload))
            {
                url += "?distinct=true";
            }
            return url;
        }

        /// <summary>POST JSON, 应答反序列化为 T; 失败返回 default(T)</summary>
        protected T Request<T>(string action, object body)
        {
            // A failed request and a reply that cannot be parsed both return default(T). Parse
            // errors are written to Trace with the category and action.
            byte[] data = RequestBytes(action, body);
            if (data == null)
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0} {1} response error:{2}", category, action, ex.Message));
                return default(T);
            }
        }

        /// <summary>POST JSON; 失败时 statusCode 为 HTTP 状态码 (无应答为 0)</summary>
        protected T RequestStatus<T>(string action, out int statusCode)
        {
            // Always posts with no body. statusCode comes from the shared lastStatusCode, which
            // Send reset at the start of this request, so 0 means either success or no HTTP
            // response.
            T result = Request<T>(action, null);
            statusCode = lastStatusCode;
            return result;
        }

        /// <summary>POST JSON, 应答码: "0000" 成功</summary>
        protected string PostResult(string action, object body)
        {
            if (string.IsNullOrEmpty(RequestIP))
            {
                return NoDevice;
            }
            byte[] data = RequestBytes(action, body);
            // The phone replies with a JSON string, for example "0000" inside quotes. Trimming the
            // quotes leaves the bare code to compare with Success.
            return data == null ? RequestFailed : Encoding.UTF8.GetString(data).Trim('"');
        }

        protected byte[] RequestBytes(string action, object body)
        {
            // A null body sends zero bytes rather than the JSON text null.
            byte[] content = body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            return Send(GetURL(action), content, "application/json", null);
        }

        /// <summary>上传文件, 查询串带文件名与目标文件夹</summary>
        protected string UploadFile(string action, string file, string folder)
        {
            // A missing local file fails before any request and raises no transfer progress.
            if (!File.Exists(file))
            {
                return RequestFailed;
            }
            string url = GetURL(action);
            // The file name is URL-escaped; for example, my song.mp3 becomes my%20song.mp3. A
            // folder, when given, is escaped the same way and added as path.
            url += (url.Contains("?") ? "&" : "?") + "name=" + Uri.EscapeDataString(Path.GetFileName(file));
            if (!string.IsNullOrEmpty(folder))
            {
                url += "&path=" + Uri.EscapeDataString(folder);
            }
            // The whole file is read into memory and sent as one octet-stream body.
            byte[] data = Send(url, File.ReadAllBytes(file), "application/octet-stream", null);
            return data == null ? RequestFailed : Encoding.UTF8.GetString(data).Trim('"');
        }

        /// <summary>下载手机上的文件; 成功返回 null, 否则返回错误信息</summary>
        protected string DownloadFile(string remotePath, string savePath)
        {
            string error = null;
            byte[] content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new AdHttpRequestBody { path = remotePath }));
            // FileMode.Create truncates an existing file; GetUniqueFilePath has already picked a
            // name that did not exist.
            using (FileStream fs = new FileStream(savePath, FileMode.Create))
            {
                if (Send(GetURL(AdHttpRequestURLManager.Download), content, "application/json", fs) == null)
                {
                    error = string.Format("Download {0} failed.", remotePath);
                }
            }
            // The partial file is deleted after the using block has closed the stream. A failure
            // to delete is ignored.
            if (error != null)
            {
                try
                {
                    File.Delete(savePath);
                }
                catch (Exception)
                {
                }
            }
            return error;
        }

        /// <summary>
        /// 发送 POST; output 不为空时应答写入 output (带进度), 返回空数组; 失败返回 null
        /// </summary>
        private byte[] Send(string url, byte[] content, string contentType, Stream output)
        {
            // With no address nothing is sent, and callers treat the null as a failure.
            if (string.IsNullOrEmpty(RequestIP))
            {
                return null;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = contentType;
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                lastStatusCode = 0;
                request.ContentLength = content.Length;
                // Recorded before the request stream opens, so a skip can abort during an upload
                // as well as during a download.
                currentRequest = request;
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(content, 0, content.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // Without an output stream the reply is collected in memory and returned.
                    Stream target = output ?? new MemoryStream();
                    // ContentLength is -1 when the server does not send a length; the total > 0
                    // check below then suppresses progress events.
                    long total = response.ContentLength;
                    long done = 0;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        done += read;
                        if (output != null && total > 0)
                        {
                            // Per-file progress; for example, 2 MB read of 8 MB reports 25.
                            TransferProgressEvent?.Invoke(done * 100.0 / total);
                        }
                    }
                    // An empty array marks success when writing to an output stream, which keeps
                    // it distinct from the null that means failure.
                    return output == null ? ((MemoryStream)target).ToArray() : new byte[0];
                }
            }
            catch (Exception ex)
            {
                // Only a WebException that carries an HTTP response sets the status code, for
                // example 404. Timeouts, aborts and other errors leave it at 0.
                HttpWebResponse errorResponse = (ex as WebException)?.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    lastStatusCode = (int)errorResponse.StatusCode;
                    errorResponse.Close();
                }
                Trace.WriteLine(string.Format("Request {0} failed:{1}", url, ex.Message));
                return null;
            }
            finally
            {
                // Always cleared, so a later skip does not abort a request that has already
                // finished.
                currentRequest = null;
            }
        }
        #endregion
    }
}
