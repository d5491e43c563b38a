/*
 * Keeps one shared helper that holds the device document connection and sorts each document it
 * reports by its parentName category. ReadDocumentData creates or retargets the HttpDocument, runs
 * Query, then raises CollectDataCompletedEvent. Documents arriving through DocumentChangedEvent
 * are appended to the music, video or photo cache lists, or handed on through the book, document
 * or compressed events. OnRelease detaches the handler and drops the connection, so the next read
 * builds a new one and subscribes once again. This class only ever adds to the cache lists, so
 * repeated reads accumulate entries.
 */
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Model;
using System;
using System.Collections.Generic;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public class ARDocumentHelper
    {
        private static Object syncLock = new Object();
        private bool IsInstence = false;

        /// <summary>
        /// http document communiate
        /// </summary>
        public HttpDocument _httpDocument = null;

        /// <summary>
        /// 音乐类型文件列表
        /// </summary>
        private List<HttpDocumentModel> _cacheMusicList = new List<HttpDocumentModel>();
        public List<HttpDocumentModel> CacheMusicList
        {
            get { return this._cacheMusicList; }
            set { this._cacheMusicList = value; }
        }

        /// <summary>
        /// 视频类型文件列表
        /// </summary>
        private List<HttpDocumentModel> _cacheVideoList = new List<HttpDocumentModel>();
        public List<HttpDocumentModel> CacheVideoList
        {
            get { return this._cacheVideoList; }
            set { this._cacheVideoList = value; }
        }

        /// <summary>
        /// 图片类型文件列表
        /// </summary>
        private List<HttpDocumentModel> _cachePhotoList = new List<HttpDocumentModel>();
        public List<HttpDocumentModel> CachePhotoList
        {
            get { return this._cachePhotoList; }
            set { this._cachePhotoList = value; }
        }

        private static volatile ARDocumentHelper _instence = null;
        public ARDocumentHelper() { }

        /// <summary>
        /// Returns the shared helper, creating it under syncLock while none exists; the view model
        /// calls this repeatedly and relies on getting the same object, so its event subscriptions
        /// and _httpDocument are shared.
        /// </summary>
        public static ARDocumentHelper getInstence()
        {
            if (_instence == null)
            {
                lock (syncLock)
                {
                    _instence = new ARDocumentHelper();
                }
            }
            return _instence;
        }

        /// <summary>
        /// The serial number becomes the RequestIP of an existing connection instead of building a
        /// new one. CollectDataCompletedEvent fires as soon as Query returns; an exception from
        /// Query propagates before it, so callers must raise completion themselves on failure.
        /// </summary>
        public void ReadDocumentData(string serialNumber)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Query device document data.");
            if (_httpDocument == null)
            {
                _httpDocument = new HttpDocument(serialNumber);
                // Subscribing only when the connection is created keeps the handler attached once,
                // however many reads follow.
                _httpDocument.DocumentChangedEvent += OnDocumentChangedEvent;
            }
            else
            {
                _httpDocument.RequestIP = serialNumber;
            }

            // Query is called with HttpDocumentModel as its type argument.
            _httpDocument.Query<HttpDocumentModel>();
            if (CollectDataCompletedEvent != null)
            {
                CollectDataCompletedEvent.Invoke();
            }
        }

        public void OnRelease()
        {
            if (_httpDocument != null)
            {
                _httpDocument.DocumentChangedEvent -= OnDocumentChangedEvent;
                _httpDocument = null;
            }
        }

        private void OnDocumentChangedEvent(HttpDocumentModel documentModel)
        {
            // Enum.Parse throws when parentName is not a DocumentMIME member name, and names
            // outside the listed cases are ignored; a parentName of "AUDIO", for example, lands in
            // CacheMusicList.
            switch ((AdCommLibrary.Enum.DocumentMIME)Enum.Parse(typeof(AdCommLibrary.Enum.DocumentMIME), documentModel.parentName))
            {
                case AdCommLibrary.Enum.DocumentMIME.BOOK:
                    if (CollectBookEvent != null)
                    {
                        CollectBookEvent.Invoke(documentModel);
                    }
                    break;
                case AdCommLibrary.Enum.DocumentMIME.AUDIO:
                    CacheMusicList.Add(documentModel);
                    break;
                case AdCommLibrary.Enum.DocumentMIME.VIDEO:
                    CacheVideoList.Add(documentModel);
                    break;
                case AdCommLibrary.Enum.DocumentMIME.PICTURE:
                    CachePhotoList.Add(documentModel);
                    break;
                case AdCommLibrary.Enum.DocumentMIME.OTHER:
                    if (CollectDocumentEvent != null)
                    {
                        CollectDocumentEvent.Invoke(documentModel);
                    }
                    break;
                case AdCommLibrary.Enum.DocumentMIME.COMPRESSED:
                    if (CollectCompressedEvent != null)
                    {
                        CollectCompressedEvent.Invoke(documentModel);
                    }
                    break;
            }
        }

       /// <summary>
       /// Each event is raised only after a null check, so categories nobody subscribes to are
       /// dropped silently.
       /// </summary>
       public delegate void CollectBookHandler(HttpDocumentModel documentModel);
       public event CollectBookHandler CollectBookEvent;

       public delegate void CollectDocumentHandler(HttpDocumentModel documentModel);
       public event CollectDocumentHandler CollectDocumentEvent;

       public delegate void CollectCompressedHandler(HttpDocumentModel documentModel);
       public event CollectCompressedHandler CollectCompressedEvent;

       public delegate void CollectDataCompletedHanlder();
       public event CollectDataCompletedHanlder CollectDataCompletedEvent;
    }
}
