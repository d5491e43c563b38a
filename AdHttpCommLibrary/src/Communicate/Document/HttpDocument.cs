/*
 * Handles the phone's file system for the Document category. It browses, searches, exports,
 * uploads and deletes files, and creates, renames and moves folders. An SD-card flag set in
 * advance is sent with query, search, create, rename and move, but not with import, export or
 * delete. Query raises an event for each file it receives before returning the list. Subclasses
 * can reuse this class for other file-like categories through the protected constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Document
{
    /// <summary>
    /// 手机文件 (文件管理、文档、安装包、压缩包): 浏览、查找、导出、导入、删除、新建文件夹、重命名、移动
    /// </summary>
    public class HttpDocument : BaseHttpCommunicate
    {
        /// <summary>
        /// Raised once per file, in reply order, before Query returns.
        /// </summary>
        public delegate void DocumentChangedHandler(HttpDocumentModel documentModel);
        /// <summary>查询时每收到一个文件触发一次</summary>
        public event DocumentChangedHandler DocumentChangedEvent;

        /// <summary>
        /// Stays in effect until SetIsSdCard is called again.
        /// </summary>
        private bool isSdCard;

        public HttpDocument(string ipAddressPort) : this(ipAddressPort, AdHttpRequestURLManager.Document)
        {
        }

        /// <summary>
        /// Lets derived classes reuse the file operations under a different category segment.
        /// </summary>
        protected HttpDocument(string ipAddressPort, string category) : base(ipAddressPort, category)
        {
        }

        /// <summary>之后的写操作针对SD卡</summary>
        public void SetIsSdCard(bool isSdCard)
        {
            this.isSdCard = isSdCard;
        }

        public bool CheckSDPermission()
        {
            // Always asks about the SD card, whatever isSdCard is set to. Only a reply of exactly
            // 0000 counts as true.
            return PostResult(AdHttpRequestURLManager.SdCard, new AdHttpRequestBody { sdCard = true }) == Success;
        }

        public T SearchFile<T>(string extension, int start, int count)
        {
            // The extension goes in the name field; start and count select the page of results.
            return Request<T>(AdHttpRequestURLManager.Search, new AdHttpRequestBody { name = extension, start = start, count = count, sdCard = isSdCard });
        }

        /// <summary>
        /// 上传电脑上的文件到手机文件夹 folder
        /// </summary>
        public string ImportDocument(string filePath, string folder)
        {
            // Runs the base batch import with one file, so the item and batch progress events fire
            // just as for a list.
            return ImportDocument(new List<string> { filePath }, folder, false);
        }

        /// <summary>
        /// 查询全部文件, 每个文件触发 DocumentChangedEvent
        /// </summary>
        public override T Query<T>()
        {
            // The request is always read as a list of HttpDocumentModel, whatever T is.
            List<HttpDocumentModel> documents = Request<List<HttpDocumentModel>>(QueryAction, new AdHttpRequestBody { sdCard = isSdCard });
            if (documents == null)
            {
                return default(T);
            }
            foreach (HttpDocumentModel document in documents)
            {
                DocumentChangedEvent?.Invoke(document);
            }
            // If T cannot hold that list, the events have still fired but default(T) is returned.
            return documents is T ? (T)(object)documents : default(T);
        }

        /// <summary>
        /// 擦除手机上已有的同名文件 (导入前)
        /// </summary>
        public void EraseBook(IList fileNames)
        {
            List<string> ids = new List<string>();
            foreach (object name in fileNames)
            {
                // Strings are used as names directly; models contribute their file path.
                ids.Add(name as string ?? GetItemInfo(name)?.Path);
            }
            // The phone's reply is discarded, so the caller gets no result from the erase.
            Request<string[]>(AdHttpRequestURLManager.Erase, new AdHttpRequestBody { ids = ids });
        }

        public string CreateFolder(string parentPath, string name)
        {
            return PostResult(AdHttpRequestURLManager.CreateFolder, new AdHttpRequestBody { path = parentPath, name = name, sdCard = isSdCard });
        }

        public string RenameFileOrFolder(string path, string newPath)
        {
            return PostResult(AdHttpRequestURLManager.Rename, new AdHttpRequestBody { path = path, target = newPath, sdCard = isSdCard });
        }

        public string MoveFileOrFolder(HttpDocumentModel document, string targetPath)
        {
            // The document's filePath is the source; targetPath is the destination.
            return PostResult(AdHttpRequestURLManager.Move, new AdHttpRequestBody { path = document.filePath, target = targetPath, sdCard = isSdCard });
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpDocumentModel document = item as HttpDocumentModel;
            // The file path serves as both the id and the remote path. A missing display name
            // falls back to the last segment of the path. Size and time feed the export space
            // check and the file-time copy.
            return document == null ? null : new ItemInfo { Id = document.filePath, Name = document.displayName ?? Path.GetFileName(document.filePath), Path = document.filePath, Size = document.fileSize, Time = document.time };
        }
    }

    /// <summary>
    /// 文件分页查询的应答
    /// </summary>
    public class HttpDocumentRoot
    {
        /// <summary>
        /// start is the offset of this page and list holds its files.
        /// </summary>
        public int start { get; set; }
        public List<HttpDocumentModel> list { get; set; }
    }
}
