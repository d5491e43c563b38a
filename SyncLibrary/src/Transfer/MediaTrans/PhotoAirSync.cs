/*
 * Syncs photos from the PC to an iOS device over the ATH host connection that LoadMediaLibrary
 * exposes. PrepareData copies the device's Photos.sqlite and its -shm and -wal files to a local
 * temp folder. It then builds PhotoLibrary.plist with SyncPhotoPlistBuilder and rewrites the
 * library paths to PhotoData_1. StartTransfer opens the ATH service and subscribes six handlers,
 * which the device drives in order: sync request, metadata sync (uploads the plist and starts a
 * ping thread), per-asset transfer (writes images under /Airlock and reports each asset as
 * completed or failed), and finally complete or failed. Completion, failure, a forced stop and a
 * watchdog timer all detach the handlers and raise SyncFinishedEvent, while fields carry the
 * shared state between these callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using IPhoneConnector;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using SyncLibrary.Transfer.Entity;
using SyncLibrary.Transfer.Util.Photo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Transfer.MediaTrans
{
    /// <summary>
    /// One instance serves one sync session, and PrepareData must succeed before StartTransfer. The
    /// transfer handler reads _plistBuilder and TotalItem, which only PrepareData sets.
    /// </summary>
    public class PhotoAirSync
    {
        #region Events
        /// <summary>
        /// 进度条变化委托
        /// </summary>
        /// <param name="percentage"></param>
        public delegate void PhotoProgressValueHandler(double percentage);
        /// <summary>
        /// Raised from OnTransferMediaFileEvent with CurrentItem / TotalItem rounded to three
        /// decimals. For example, 2 of 3 items gives 0.667.
        /// </summary>
        public event PhotoProgressValueHandler PhotoProgressValueEvent;

        public delegate void SyncFinishedHandler(bool isSuccess);
        /// <summary>
        /// Raised with true only from OnSyncCompleteEvent, which the device's completion and the
        /// watchdog timer both reach. OnSyncFailedEvent and StopIOS5Sync raise it with false.
        /// </summary>
        public event SyncFinishedHandler SyncFinishedEvent;
        #endregion
        #region Fields
        /// <summary>
        /// ATH服务的模型
        /// </summary>
        private AthServiceEntity athEntity = null;
        /// <summary>
        /// 介质同步的路径
        /// </summary>
        private const string _mediaSyncPath = "/iTunes_Control/Sync/Media/";
        /// <summary>
        /// 照片同步中，本地数据的路径
        /// </summary>
        private const string _photoSyncPath = "/Photos/Sync/";
        /// <summary>
        /// 记录上一次同步信息的文件路径
        /// </summary>
        private const string _lastSyncedPath = "/Photos/Sync/PhotoLibrary.plist.lastsynced";
        /// <summary>
        /// 替换的照片库名字，iphone 4s必须使用替换名字
        /// </summary>
        private const string _replaceName = "PhotoData_1";

        /// <summary>
        /// Set false when the metadata sync starts and true when the first transfer message
        /// arrives. The ping thread started in OnSendMetadataSyncEvent stops once it turns true.
        /// </summary>
        private bool _isTransfer = false;
        /// <summary>
        /// Built in PrepareData. Its LibraryDictionary keys are matched against the asset IDs the
        /// device requests, and each value is the photo path passed to SendAssetPhotoMethod.
        /// </summary>
        private SyncPhotoPlistBuilder _plistBuilder;
        /// <summary>
        /// Holds the local source paths and device target paths of the plist and cig files. It is
        /// created in PrepareData, or in OnSendMetadataSyncEvent if it is still null there.
        /// </summary>
        private SyncDataEntity syncDataItem = null;
        private IPhone currPod;
        private List<PhotoModel> _syncPhotos = new List<PhotoModel>();
        /// <summary>
        /// Chooses the branch in OnTransferMediaFileEvent: only Add sends images, and the listed
        /// other values refuse every asset. PrepareData also passes whether it is not Delete to the
        /// plist builder.
        /// </summary>
        private SyncCtrType CtrType;

        /// <summary>
        /// Doubles, so CurrentItem / TotalItem divides as a fraction rather than as integer
        /// division. TotalItem is the number of library entries, and CurrentItem counts matched
        /// assets as they are sent.
        /// </summary>
        private double TotalItem;
        private double CurrentItem;
        /// <summary>
        /// Watchdog created by WaitDeviceSyncComplete. Every exit path stops it and sets it to
        /// null, so a later WaitDeviceSyncComplete can create a fresh one.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Guards OnSyncCompleteEvent so its teardown runs once. PrepareData resets it, and the
        /// failure and stop paths set it so a late timer tick does nothing.
        /// </summary>
        private bool _syncCompleted = false;
        /// <summary>
        /// 同步并行锁
        /// </summary>
        protected object syncLocker = new object();

        #endregion
        /// <summary>
        /// 数据处理方法
        /// </summary>
        /// <param name="ipod"></param>
        public PhotoAirSync(IPhone ipod, SyncCtrType ctrType)
        {
            // The constructor only stores the device and the operation. No device or file I/O
            // happens until PrepareData.
            currPod = ipod;
            CtrType = ctrType;
        }
        /// <summary>
        /// 准备数据，用于同步
        /// </summary>
        public bool PrepareData()
        {
            // Returns true only when the local database copy exists, the plist is built and the
            // library dictionary has at least one entry. An empty library therefore counts as
            // failure.
            bool isSuccess = false;
            // The returned local path is the same whether or not a copy happened, so the
            // File.Exists check below is the real test of the backup.
            string backupCachePath = CopyBackupPhotoToPC();
            if (File.Exists(backupCachePath))
            {
                syncDataItem = new SyncDataEntity();
                // Sets the device target (/Photos/Sync/PhotoLibrary.plist) and the local source
                // path, deleting any old file at either place.
                CreateSyncFilePath(syncDataItem);
                // PC to device
                _plistBuilder = new SyncPhotoPlistBuilder(currPod, CtrType != SyncCtrType.Delete);
                _plistBuilder.CachesDBPath = backupCachePath;
                try
                {
                    // Writes the plist to SourcePhotoPath. OnSendMetadataSyncEvent later uploads
                    // that file to TargetPhotoPath.
                    if (_plistBuilder.CreatePlistHeadAndContent(syncDataItem.SourcePhotoPath))
                    {
                        if (_plistBuilder.LibraryDictionary != null && _plistBuilder.LibraryDictionary.Count > 0)
                        {
                            // The loop enumerates a snapshot of the keys, so writing values back
                            // into the dictionary does not disturb the enumeration.
                            foreach (string key in _plistBuilder.LibraryDictionary.Keys.ToList())
                            {
                                string str = _plistBuilder.LibraryDictionary[key];
                                // Each "PhotoData" in a path becomes "PhotoData_1", so
                                // "/PhotoData/DCIM/a.jpg" becomes "/PhotoData_1/DCIM/a.jpg". This
                                // matches the folder CopyBackupPhotoToPC reads from.
                                _plistBuilder.LibraryDictionary[key] = str.Replace("PhotoData", _replaceName);
                            }
                            // This count is the denominator of the progress value, so it must be
                            // set before any transfer message is handled.
                            TotalItem = _plistBuilder.LibraryDictionary.Count;
                            if (currPod.ItemExists(_lastSyncedPath))
                            {
                                currPod.DeleteFile(_lastSyncedPath);
                            }
                            // Resets the completion guard so this session's OnSyncCompleteEvent
                            // runs its teardown even if an earlier session on this instance
                            // finished.
                            _syncCompleted = false;
                            isSuccess = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while building the list is logged, and the method reports
                    // failure.
                    isSuccess = false;
                    LogMessager.WriteInfo("Current sync photo Path:" + syncDataItem.SourcePhotoPath);
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                }
            }
            else
            {
                LogMessager.WriteInfo("Photos file not exists,path: " + backupCachePath);
            }
            return isSuccess;
        }

        /// <summary>
        /// 从设备备份Photo.sqlite数据库
        /// </summary>
        private string CopyBackupPhotoToPC()
        {
            // Builds the cache folder <temp>/<device serial>/PhotoData, creating each level if
            // missing. Devices with different serials therefore keep separate copies.
            string localApplicationData = Path.Combine(Tools.GetTempPath(), currPod.DeviceInfo.SerialNumber);
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData);
            }
            localApplicationData = Path.Combine(localApplicationData, "PhotoData");
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData);
            }
            // The main database plus its SQLite shared-memory and write-ahead-log files. Copying
            // all three lets the local copy include changes still held in the WAL.
            string localPhotoFile = Path.Combine(localApplicationData, "Photos.sqlite");
            string localPhotoShmFile = Path.Combine(localApplicationData, "Photos.sqlite-shm");
            string localPhotoWalFile = Path.Combine(localApplicationData, "Photos.sqlite-wal");

            // Reads from /PhotoData_1 on the device, the same name PrepareData writes into the
            // library paths.
            string devicePhotoFile = "/PhotoData_1/Photos.sqlite";
            string devicePhotoShmFile = "/PhotoData_1/Photos.sqlite-shm";
            string devicePhotoWalFile = "/PhotoData_1/Photos.sqlite-wal";
            // Photo.sqlite
            if (Tools.TryDeleteFile(localPhotoFile))
            {
                if (currPod.ItemExists(devicePhotoFile))
                {
                    currPod.CopyFileFromDevice(devicePhotoFile, localPhotoFile);
                }
            }
            // Photo.sqlite-shm
            if (Tools.TryDeleteFile(localPhotoShmFile))
            {
                if (currPod.ItemExists(devicePhotoShmFile))
                {
                    currPod.CopyFileFromDevice(devicePhotoShmFile, localPhotoShmFile);
                }
            }
            // Photo.sqlite-wal
            if (Tools.TryDeleteFile(localPhotoWalFile))
            {
                if (currPod.ItemExists(devicePhotoWalFile))
                {
                    currPod.CopyFileFromDevice(devicePhotoWalFile, localPhotoWalFile);
                }
            }

            // Returns the database path whether or not the copy happened. The caller decides by
            // checking that the file exists.
            return localPhotoFile;
        }

        /// <summary>
        /// 5.0、5.1系统开始同步方法
        /// </summary>
        public void StartTransfer()
        {
            LogMessager.WriteInfo("StartTransfer method.start transfer.");
            // If a service is already open, it is closed and any running ATH process is killed
            // before a new service is created.
            athEntity = LoadMediaLibrary.Instence().AthServiceInfo;
            if (LoadMediaLibrary.Instence().AthServiceInfo != null)
            {
                LoadMediaLibrary.Instence().CloseSync();
                KillATHSync();
            }

            // A create call that reports success still counts as failure when the entity is
            // missing or its ThreadValue is 0.
            bool issuccess = LoadMediaLibrary.Instence().CreateIOS5Service();
            athEntity = LoadMediaLibrary.Instence().AthServiceInfo;
            if (null == athEntity || athEntity.ThreadValue == 0)
            {
                issuccess = false;
                LogMessager.WriteInfo("ATH Open Failed, ThreadValue is 0!");
            }
            if (!issuccess)
            {
                // On failure, StopIOS5Sync tears down and raises SyncFinishedEvent(false) before
                // any handler has been attached.
                StopIOS5Sync();
                LogMessager.WriteInfo("Create AirSync service error.");
                return;
            }

            // The handlers are attached only after the service is up. Every exit path (complete,
            // failed, stop) detaches the same six handlers.
            LoadMediaLibrary.Instence().SendSyncRequestEvent += new LoadMediaLibrary.SendSyncRequestHandler(OnSendSyncRequestEvent);
            LoadMediaLibrary.Instence().SendMetadataSyncEvent += new LoadMediaLibrary.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            LoadMediaLibrary.Instence().TransferMediaFileEvent += new LoadMediaLibrary.TransferMediaFileHandler(OnTransferMediaFileEvent);
            LoadMediaLibrary.Instence().TransferMediaFileErrorEvent += new LoadMediaLibrary.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
            LoadMediaLibrary.Instence().SyncCompleteEvent += new LoadMediaLibrary.SyncCompleteHandler(OnSyncCompleteEvent);
            LoadMediaLibrary.Instence().SyncFailedEvent += new LoadMediaLibrary.SyncFailedHandler(OnSyncFailedEvent);
            // SyncHandleStep advances 0 → 1 (request sent) → 2 (metadata sent) → 3 (transferring),
            // and is set to 4 on failure or stop, by the handlers below.
            LoadMediaLibrary.Instence().SyncHandleStep = 0;
            // Listening starts only after all six subscriptions, so the first device message
            // already finds its handler attached.
            LoadMediaLibrary.Instence().StartAthListenMessage();
        }

        /// <summary>
        /// 获取grapp加密内容
        /// </summary>
        /// <returns></returns>
        private byte[] GetGrappaData()
        {
            // 84-byte Grappa payload placeholder
            return new byte[84];
        }
        /// <summary>
        /// 发送数据信使消息(同步开始前)
        /// </summary>
        /// <returns></returns>
        private bool OnSendSyncRequestEvent()
        {
            LogMessager.WriteInfo("----------OnSendSyncRequestEvent----------");

            bool issuccess = true;
            // CoreFoundation.dll is loaded only to look up the exported kCFTypeArrayCallBacks.
            // That address becomes the callbacks of both CFArrays built below, and the handle is
            // freed right after the lookup.
            int libraryHandle = DLLWrapper.LoadLibrary("CoreFoundation.dll");
            if (libraryHandle == 0)
            {
                LogMessager.WriteInfo("Dllwrapper LoadLibrary CoreFoundation.dll is failed.");
                issuccess = false;
            }
            if (issuccess)
            {
                IntPtr functionHandle = DLLWrapper.GetFunctionAddress(libraryHandle, "kCFTypeArrayCallBacks");
                DLLWrapper.FreeLibrary(libraryHandle);
                unsafe
                {
                    // athEntity.CFBoolean holds the address of a CF boolean reference. It is
                    // dereferenced once to get the value passed to the power assertion.
                    void* lpCFBoolean = (void*)(*(long*)athEntity.CFBoolean);
                    int ret = iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, lpCFBoolean);//发送请求信使消息(第一)
                    // The request message is built only when the power assertion returns 0. Any
                    // other value logs, sets step 4 and stops the sync.
                    if (ret == 0)
                    {
                        // Despite its name, this dictionary is sent under the "HostInfo" key. It
                        // holds LibraryID, SyncHostName, SyncedDataclasses ["Data"], Version and,
                        // further down, Grappa.
                        void* lpCFDataclassAnchors = iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);

                        iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, ConvertToCFString("LibraryID"), ConvertToCFString(athEntity.iTunesLibID));
                        iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, ConvertToCFString("SyncHostName"), ConvertToCFString(athEntity.ComputerName));
                        IntPtr lpCFSyncTypes = iTunesAPI.CFArrayCreateMutable(0, 0, (void*)functionHandle);
                        iTunesAPI.CFArrayAppendValue((void*)lpCFSyncTypes, ConvertToCFString("Data"));
                        iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, ConvertToCFString("SyncedDataclasses"), (void*)lpCFSyncTypes);
                        iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, ConvertToCFString("Version"), ConvertToCFString(athEntity.iTunesVer));

                        // Despite its name, this dictionary is sent under "DataclassAnchors". Its
                        // one entry maps "Photo" to the string "0".
                        void* lpCFBookmarks = iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);
                        // The Dataclasses array ends up as ["Keybag", "Photo"], in that order.
                        void* lpCFDataclasses = (void*)iTunesAPI.CFArrayCreateMutable(0, 0, (void*)functionHandle);

                        iTunesAPI.CFArrayAppendValue(lpCFDataclasses, ConvertToCFString("Keybag"));
                        // The same CFString serves as the anchor key and as the array element.
                        void* lpCFMedia = ConvertToCFString(SyncTypeName.Photo.ToString());
                        iTunesAPI.CFDictionaryAddValue(lpCFBookmarks, lpCFMedia, ConvertToCFString("0"));
                        iTunesAPI.CFArrayAppendValue(lpCFDataclasses, lpCFMedia);

                        if (issuccess)
                        {
                            //加密内容
                            GCHandle handle = GCHandle.Alloc(GetGrappaData(), GCHandleType.Pinned);
                            IntPtr lpGrappa = handle.AddrOfPinnedObject();
                            // The pinned buffer is wrapped as an 84-byte CFData and stored under
                            // "Grappa" in the HostInfo dictionary.
                            void* lpCFGrappaData = iTunesAPI.CFDataCreate(0, lpGrappa, 84);

                            //组织数据key-value
                            iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, (void*)iTunesAPI.StringToCFString("Grappa"), lpCFGrappaData);
                            void* lpCFMessage = iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);
                            iTunesAPI.CFDictionarySetValue(lpCFMessage, (void*)iTunesAPI.StringToCFString("Dataclasses"), lpCFDataclasses);
                            iTunesAPI.CFDictionarySetValue(lpCFMessage, (void*)iTunesAPI.StringToCFString("DataclassAnchors"), lpCFBookmarks);
                            iTunesAPI.CFDictionarySetValue(lpCFMessage, (void*)iTunesAPI.StringToCFString("HostInfo"), lpCFDataclassAnchors);
                            // The three dictionaries are wrapped into a "RequestingSync" message
                            // tagged with the connection's current session number.
                            void* lpCFTaskMessage = iTunesAPI.ATCFMessageCreate(iTunesAPI.ATHostConnectionGetCurrentSessionNumber(athEntity.ThreadValue), (void*)iTunesAPI.StringToCFString("RequestingSync"), lpCFMessage);

                            if (null != currPod && LoadMediaLibrary.Instence().AllowAthSync)
                            {
                                ret = iTunesAPI.ATHostConnectionSendMessage(athEntity.ThreadValue, lpCFTaskMessage);//发送请求信使消息(第二)
                            }
                            if (ret == 0)
                            {
                                issuccess = true;
                            }
                            else
                            {
                                LogMessager.WriteInfo("ATHostConnectionSendSyncRequest Is Failed.ret:" + ret);
                                issuccess = false;
                            }
                        }
                        else
                        {
                            issuccess = false;
                            LogMessager.WriteInfo("Thread Break.");
                        }
                    }
                    else
                    {
                        issuccess = false;
                        LogMessager.WriteInfo("ATHostConnectionSendPowerAssertion is Failed.ret:" + ret);
                    }
                }
            }
            // Step 1 tells LoadMediaLibrary that the request went out. On failure, step 4 is set
            // before StopIOS5Sync also sets it and detaches the handlers.
            if (issuccess)
            {
                LoadMediaLibrary.Instence().SyncHandleStep = 1;
            }
            else
            {
                LoadMediaLibrary.Instence().SyncHandleStep = 4;
                StopIOS5Sync();
            }
            return issuccess;
        }

        /// <summary>
        /// 发送数据(同步开始之后)
        /// </summary>
        /// <param name="msgid"></param>
        /// <returns></returns>
        private bool OnSendMetadataSyncEvent(long msgid)
        {
            LogMessager.WriteInfo("----------OnSendMetadataSyncEvent----------");

            bool issuccess = true;
            // Clearing the flag keeps the ping thread started below running until the first
            // transfer message arrives.
            _isTransfer = false;
            // GetSyncFileTempName reads the "Media" entry of this DataclassAnchors parameter. For
            // example, {"Media": "42"} gives CigName "42", and a missing or empty value gives "0".
            IntPtr lpParamValue = iTunesAPI.ATCFMessageGetParam(msgid, ConverToCFStringIntPrt(SyncTypeName.DataclassAnchors.ToString()));
            if (syncDataItem == null)
            {
                syncDataItem = new SyncDataEntity();
            }
            syncDataItem.CigName = GetSyncFileTempName(lpParamValue, SyncTypeName.Media.ToString());
            // Uses CigName to name Sync_<8 digits>.plist and .plist.cig on the device and in the
            // local Cig temp folder.
            CreateSyncCigFilePath(syncDataItem);

            unsafe
            {
                void* lpCFBoolean = (void*)(*(long*)athEntity.CFBoolean);
                int ret = -1;

                // Uploads the PhotoLibrary.plist built in PrepareData to
                // /Photos/Sync/PhotoLibrary.plist before the metadata-finished message is sent.
                CopyLocalTempFileToDevice(syncDataItem.SourcePhotoPath, syncDataItem.TargetPhotoPath);
                if (issuccess)
                {
                    if (null != currPod && LoadMediaLibrary.Instence().AllowAthSync)
                    {
                        ret = iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, lpCFBoolean);// 第二次发请求信使消息
                    }
                    if (0 == ret)
                    {
                        void* lpCFDataclassAnchors = iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);

                        //创建keybag值，顺序要注意
                        GCHandle h = GCHandle.Alloc(0x01, GCHandleType.Pinned);
                        void* p = (void*)h.AddrOfPinnedObject();
                        iTunesAPI.CFDictionarySetValue(lpCFDataclassAnchors, ConvertToCFString(SyncTypeName.Keybag.ToString()), iTunesAPI.CFNumberCreate(0, 0x0003, p));

                        void* lpCFBookmarks = iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);

                        // With a null name, Photo maps to the number 1 in the anchors dictionary.
                        // With CigName, Photo maps to the anchor string in the bookmarks
                        // dictionary.
                        AddCFDictionaryAddValue(lpCFDataclassAnchors, SyncTypeName.Photo, p, null);
                        AddCFDictionaryAddValue(lpCFBookmarks, SyncTypeName.Photo, null, syncDataItem.CigName);

                        LogMessager.WriteInfo("ATH SendMetadataSyncFinished.");

                        if (null != currPod && LoadMediaLibrary.Instence().AllowAthSync)
                        {
                            //发送同步完成消息
                            ret = iTunesAPI.ATHostConnectionSendMetadataSyncFinished(athEntity.ThreadValue, lpCFDataclassAnchors, lpCFBookmarks);
                        }
                        if (0 == ret)
                        {
                            // Sends a ping every 300 ms until the first transfer sets _isTransfer,
                            // or the device or service info becomes null. The thread is a
                            // foreground thread by default, so it keeps the process alive until
                            // one of these conditions holds.
                            Thread functh = new Thread(new ThreadStart(() =>
                            {
                                while (true)
                                {
                                    if (_isTransfer || null == currPod || null == LoadMediaLibrary.Instence().AthServiceInfo)
                                    {
                                        break;
                                    }
                                    iTunesAPI.ATHostConnectionSendPing(LoadMediaLibrary.Instence().AthServiceInfo.ThreadValue);
                                    Thread.Sleep(300);
                                }
                            }));
                            functh.Start();
                            issuccess = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("ATHostConnectionSendMetadataSyncFinished Is Error, ret:" + ret);
                            issuccess = false;
                        }
                    }
                    else
                    {
                        issuccess = false;
                        LogMessager.WriteInfo("ATHostConnectionSendPowerAssertion Is Error, ret:" + ret);
                    }
                }
            }

            // Step 2 marks the metadata as sent. On failure, step 4 is set only while a device is
            // present, then StopIOS5Sync detaches the handlers.
            if (issuccess)
            {
                LoadMediaLibrary.Instence().SyncHandleStep = 2;
            }
            else
            {
                if (null != currPod)
                {
                    LoadMediaLibrary.Instence().SyncHandleStep = 4;
                }
                StopIOS5Sync();
            }
            return issuccess;
        }

        /// <summary>
        /// 处理每一个item数据发送事件
        /// </summary>
        /// <param name="msgid"></param>
        /// <returns></returns>
        private bool OnTransferMediaFileEvent(long msgid)
        {
            // The lock makes transfer messages that arrive together run one at a time, so
            // CurrentItem updates and the per-asset device messages do not interleave.
            lock (syncLocker)
            {
                LoadMediaLibrary.Instence().SyncHandleStep = 3;
                LogMessager.WriteInfo("Begin transfer media file.operation syncCtrType:" + CtrType.ToString());
                // Setting the flag ends the ping loop started in OnSendMetadataSyncEvent.
                _isTransfer = true;
                List<ParamsAssetEntity> AssetIdList = null;
                // Add sends images. Modify, Delete and both photo-stream values refuse every
                // requested asset through OnTransferMediaFileErrorEvent, and any other value sends
                // nothing.
                switch (CtrType)
                {
                    case SyncCtrType.Add:
                        try
                        {
                            // Reads the AssetManifest, listing Photo entries before Media entries.
                            // If this throws, the list is null, so nothing is sent and no watchdog
                            // starts.
                            AssetIdList = GetAssetEntity(msgid);
                        }
                        catch
                        {
                            LogMessager.WriteInfo(" SyncCtrType.AddFile occured error");
                            AssetIdList = null;
                        }

                        if (AssetIdList != null && AssetIdList.Count() > 0)
                        {
                            var sourcePhotoList = _plistBuilder != null ? _plistBuilder.LibraryDictionary : null;
                            for (int i = 0; i < AssetIdList.Count; i++)
                            {
                                // Only assets whose AssetID is a key of the rewritten library
                                // dictionary get a thumbnail. Any other requested asset, and one
                                // whose thumbnail could not be sent, gets a file error so the
                                // device does not keep waiting for it.
                                if (sourcePhotoList.ContainsKey(AssetIdList[i].AssetID))
                                {
                                    string photoPath = sourcePhotoList[AssetIdList[i].AssetID];
                                    string fileName = Path.GetFileName(photoPath);

                                    // Writes the image for this asset into /Airlock and reports it
                                    // completed. It returns false if building the image or sending
                                    // the message failed.
                                    bool sent = SendAssetPhotoMethod(photoPath, AssetIdList[i]);

                                    // Counts every matched asset, whether or not its send worked.
                                    // With TotalItem 4, the third matched asset reports Round(3/4,
                                    // 3) = 0.75.
                                    CurrentItem++;
                                    double percentage = System.Math.Round(CurrentItem / TotalItem, 3);
                                    if (PhotoProgressValueEvent != null)
                                        PhotoProgressValueEvent(percentage);
                                    if (sent)
                                        continue;
                                }
                                unsafe
                                {
                                    void* assetIdPtr = (void*)iTunesAPI.StringToCFString(AssetIdList[i].AssetID);
                                    void* mediaTypePtr = (void*)iTunesAPI.StringToCFString(AssetIdList[i].MediaTypeStr);
                                    if (null != currPod && LoadMediaLibrary.Instence().AllowAthSync)
                                    {
                                        // Uses the same error code 3 as
                                        // OnTransferMediaFileErrorEvent. The message is skipped
                                        // when no device is set or ATH sync is not allowed.
                                        iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, assetIdPtr, mediaTypePtr, 3);
                                    }
                                }
                            }
                            // Runs after every Add batch, but only the first call starts a timer,
                            // so later batches do not restart the countdown.
                            WaitDeviceSyncComplete();
                        }
                        break;
                    case SyncCtrType.Modify:
                    case SyncCtrType.Delete:
                    case SyncCtrType.PhotoStreamReady:
                    case SyncCtrType.PhotoStreamList:
                        OnTransferMediaFileErrorEvent(msgid);
                        break;
                    default:
                        break;
                }
            }
            // Returns true for every operation, even when individual assets were refused or
            // failed.
            return true;
        }

        private void WaitDeviceSyncComplete()
        {
            // A System.Timers.Timer with a 100000 ms (100 s) interval. Its Elapsed handler runs on
            // a thread-pool thread, not on the UI thread.
            if (_timer == null)
            {
                _timer = new System.Timers.Timer();
                _timer.Interval = 100000;
                _timer.Elapsed += new ElapsedEventHandler(MonitorSyncCompleteTime);
                _timer.Start();
            }
        }

        /// <summary>
        /// On the first tick the timer is stopped and cleared. If no completion, failure or stop
        /// has happened by then, the sync is treated as complete, so 100 s of silence after the
        /// first batch ends with SyncFinishedEvent(true).
        /// </summary>
        private void MonitorSyncCompleteTime(object sender, ElapsedEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (!_syncCompleted)
                OnSyncCompleteEvent();
        }

        /// <summary>
        /// 发送单张照片数据到手机上。
        /// </summary>
        /// <param name="photoPath"></param>
        /// <param name="assetItem"></param>
        /// <returns></returns>
        private unsafe bool SendAssetPhotoMethod(string photoPath, ParamsAssetEntity assetItem)
        {
            string assetID = assetItem.AssetID;
            // The Airlock folder is named after the manifest key the asset came from, for example
            // /Airlock/Photo for entries listed under "Photo".
            string tempPathPrefix = string.Format(@"/Airlock/{0}", assetItem.MediaTypeStr);
            if (null != currPod)
            {
                if (!currPod.ItemExists(tempPathPrefix))
                {
                    currPod.CreateDirectory(tempPathPrefix);
                }
            }
            bool ret = false;
            try
            {
                string savePhotoPath = Path.Combine(tempPathPrefix, assetID.ToString());
                // The thumbnail class depends on the device model and iOS version. Any exception
                // from choosing it, setting its path or writing the image is caught below and
                // gives false.
                var photoAirlock = LoadPhotoAirlockThmb(assetID);
                photoAirlock.UpdateSyncPhotoPath(photoPath, assetItem.AssetID);
                ret = photoAirlock.CreateSyncImage(savePhotoPath);
            }
            catch (Exception ex)
            {
                ret = false; ;
                LogMessager.WriteInfo("Create photo airlock file exception:" + ex.Message);
            }
            if (ret)
            {
                // The completion message names the thumbnail as Photos/Thumbs/<asset ID>.mthmb.
                // The result is true only if the message was actually sent.
                string assetIDNameInDevice = string.Format("Photos/Thumbs/{0}.mthmb", assetItem.AssetID);
                if (null != currPod && LoadMediaLibrary.Instence().AllowAthSync)
                {
                    iTunesAPI.ATHostConnectionSendAssetCompleted(
                        athEntity.ThreadValue,
                        (void*)iTunesAPI.StringToCFString(assetID),
                        (void*)iTunesAPI.StringToCFString(assetItem.MediaTypeStr),
                        (void*)iTunesAPI.StringToCFString(assetIDNameInDevice));
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        private AbstractPhotoThmb LoadPhotoAirlockThmb(string assetID)
        {
            AbstractPhotoThmb photoAirlock = null;
            // The device's version string is compared against 5.0.0 and 6.1.0 as System.Version
            // values.
            Version currVersion = CommonTools.ConverStringToVersion(currPod.DeviceInfo.Version);
            Version airlockVersion = new Version("5.0.0");
            // The character just before the first comma is read as a digit. For "iPod3,1" it is 3,
            // and with iOS 5.0.0 or later that gives PhotoSpecialAirlock. A non-digit there makes
            // Convert.ToInt32 throw, which SendAssetPhotoMethod catches.
            string modelFamily = currPod.DeviceInfo.Family.ToString();
            if (!string.IsNullOrEmpty(modelFamily) && modelFamily.Contains(","))
            {
                int commaIndex = modelFamily.IndexOf(",");
                if (Convert.ToInt32(modelFamily.Substring(commaIndex - 1, 1)) == 3
                    && currVersion >= airlockVersion
                    && modelFamily.ToLower().Contains("ipod"))
                {
                    photoAirlock = new PhotoSpecialAirlock(currPod, this);
                }
                else if (modelFamily.Contains("iPad"))
                {
                    Version lastIpad1Version = new Version("6.1.0");
                    if (currVersion > lastIpad1Version)
                    {
                        photoAirlock = new PhotoSpecialAirlock_ipad2(currPod, this);
                    }
                    else
                    {
                        photoAirlock = new PhotoSpecialAirlock_ipad1(currPod, this);
                    }
                }
                // iPad 3&iPod 4
                else
                {
                    // Any other family with a comma, and any family without one (below), gets
                    // PhotoUsuallyAirlock.
                    photoAirlock = new PhotoUsuallyAirlock(currPod, this);
                }
            }
            else
            {
                photoAirlock = new PhotoUsuallyAirlock(currPod, this);
            }
            return photoAirlock;
        }

        /// <summary>
        /// 出现异常，返回错误
        /// </summary>
        /// <param name="msgid"></param>
        /// <returns></returns>
        private unsafe void OnTransferMediaFileErrorEvent(long msgid)
        {
            //获取AssetIDParam
            List<ParamsAssetEntity> AssetIdList = GetAssetEntity(msgid);
            // Each manifest asset gets file error code 3. The loop stops at the first asset found
            // with no device or with ATH sync not allowed, so the remaining assets get no message.
            foreach (ParamsAssetEntity item in AssetIdList)
            {
                void* assetIdPtr = (void*)iTunesAPI.StringToCFString(item.AssetID);
                void* mediaTypePtr = (void*)iTunesAPI.StringToCFString(item.MediaTypeStr);
                if (null == currPod || !LoadMediaLibrary.Instence().AllowAthSync)
                {
                    break;
                }
                iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, assetIdPtr, mediaTypePtr, 3);
            }
        }

        /// <summary>
        /// Stops the watchdog first. A second call returns true at once, so the device's completion
        /// and the timer tick do not both tear down.
        /// </summary>
        private bool OnSyncCompleteEvent()
        {
            bool issuccess = true;
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_syncCompleted)
            {
                return issuccess;
            }
            _syncCompleted = true;
            // The service is stopped before the six handlers are detached. Removing freshly
            // created delegates works because delegate equality compares target and method.
            LoadMediaLibrary.Instence().ManualStopIOS5Service();
            LoadMediaLibrary.Instence().SendSyncRequestEvent -= new LoadMediaLibrary.SendSyncRequestHandler(OnSendSyncRequestEvent);
            LoadMediaLibrary.Instence().SendMetadataSyncEvent -= new LoadMediaLibrary.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            LoadMediaLibrary.Instence().TransferMediaFileEvent -= new LoadMediaLibrary.TransferMediaFileHandler(OnTransferMediaFileEvent);
            LoadMediaLibrary.Instence().TransferMediaFileErrorEvent -= new LoadMediaLibrary.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
            LoadMediaLibrary.Instence().SyncCompleteEvent -= new LoadMediaLibrary.SyncCompleteHandler(OnSyncCompleteEvent);
            LoadMediaLibrary.Instence().SyncFailedEvent -= new LoadMediaLibrary.SyncFailedHandler(OnSyncFailedEvent);
            if (SyncFinishedEvent != null)
                SyncFinishedEvent(true);
            return issuccess;
        }
        /// <summary>
        /// 同步失败
        /// </summary>
        private void OnSyncFailedEvent(int errorCode)
        {
            // Unlike the other exit paths, this one leaves the ATH service running. It detaches
            // handlers only while a device is set, and always raises SyncFinishedEvent(false).
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            _syncCompleted = true;
            if (null != currPod)
            {
                LoadMediaLibrary.Instence().SendSyncRequestEvent -= new LoadMediaLibrary.SendSyncRequestHandler(OnSendSyncRequestEvent);
                LoadMediaLibrary.Instence().SendMetadataSyncEvent -= new LoadMediaLibrary.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
                LoadMediaLibrary.Instence().TransferMediaFileEvent -= new LoadMediaLibrary.TransferMediaFileHandler(OnTransferMediaFileEvent);
                LoadMediaLibrary.Instence().TransferMediaFileErrorEvent -= new LoadMediaLibrary.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
                LoadMediaLibrary.Instence().SyncCompleteEvent -= new LoadMediaLibrary.SyncCompleteHandler(OnSyncCompleteEvent);
                LoadMediaLibrary.Instence().SyncFailedEvent -= new LoadMediaLibrary.SyncFailedHandler(OnSyncFailedEvent);
            }

            CommonTools.SetMaxWorkingSpace(-1);
            if (SyncFinishedEvent != null)
                SyncFinishedEvent(false);
        }
        /// <summary>
        /// 强制结束同步
        /// </summary>
        /// <returns></returns>
        public bool StopIOS5Sync()
        {
            // Called from outside and from every failing step above. It marks the session
            // completed so a pending timer tick cannot report success afterwards.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            _syncCompleted = true;
            if (null != currPod)
            {
                LoadMediaLibrary.Instence().ManualStopIOS5Service();
                LoadMediaLibrary.Instence().SyncHandleStep = 4;
                LoadMediaLibrary.Instence().SendSyncRequestEvent -= new LoadMediaLibrary.SendSyncRequestHandler(OnSendSyncRequestEvent);
                LoadMediaLibrary.Instence().SendMetadataSyncEvent -= new LoadMediaLibrary.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
                LoadMediaLibrary.Instence().TransferMediaFileEvent -= new LoadMediaLibrary.TransferMediaFileHandler(OnTransferMediaFileEvent);
                LoadMediaLibrary.Instence().TransferMediaFileErrorEvent -= new LoadMediaLibrary.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
                LoadMediaLibrary.Instence().SyncCompleteEvent -= new LoadMediaLibrary.SyncCompleteHandler(OnSyncCompleteEvent);
                LoadMediaLibrary.Instence().SyncFailedEvent -= new LoadMediaLibrary.SyncFailedHandler(OnSyncFailedEvent);
            }
            if (null != athEntity && 0 < athEntity.ThreadValue)
            {
                // The sync-failed message with code 2 is sent only when a connection value above 0
                // exists.
                iTunesAPI.ATHostConnectionSendSyncFailed(athEntity.ThreadValue, 2);
            }
            // A forced stop reports false to SyncFinishedEvent, the same value as a failed
            // sync.
            if (SyncFinishedEvent != null)
                SyncFinishedEvent(false);
            // Always returns true, whether or not there was anything to stop.
            return true;
        }

        /// <summary>
        /// 添加键-值对
        /// </summary>
        /// <param name="lpdic"></param>
        /// <param name="syncTypeName"></param>
        /// <param name="lpv"></param>
        private unsafe void AddCFDictionaryAddValue(void* lpdic, SyncTypeName syncTypeName, void* lpv, string CigName)
        {
            // With no name, the key maps to a CFNumber of type 3 read through lpv. Otherwise it
            // maps to the name as a CFString.
            if (String.IsNullOrEmpty(CigName))
            {
                iTunesAPI.CFDictionaryAddValue(lpdic, (void*)iTunesAPI.StringToCFString(syncTypeName.ToString()), iTunesAPI.CFNumberCreate(0, 3, lpv));
            }
            else
            {
                iTunesAPI.CFDictionaryAddValue(lpdic, (void*)iTunesAPI.StringToCFString(syncTypeName.ToString()), (void*)iTunesAPI.StringToCFString(CigName));
            }
        }

        private void CreateSyncCigFilePath(SyncDataEntity syncDataItem)
        {
            // Creates /iTunes_Control/Sync/Media/ on the device if missing.
            if (!currPod.ItemExists(_mediaSyncPath))
            {
                currPod.CreateDirectory(_mediaSyncPath);
            }
            string actionID = "";
            string syncFileName = "";
            string cigFileName = "";
            string cigName = syncDataItem.CigName;

            try
            {
                // The anchor is zero-padded to eight digits: "42" gives "00000042". A non-numeric
                // or overflowing anchor falls back to 0, giving "00000000".
                actionID = string.Format("{0:D8}", Convert.ToInt32(cigName));
            }
            catch
            {
                cigName = "0";
                actionID = string.Format("{0:D8}", Convert.ToInt32(cigName));
            }

            // "00000042" gives Sync_00000042.plist and Sync_00000042.plist.cig.
            syncFileName = string.Format("Sync_{0}.plist", actionID);
            cigFileName = string.Format("Sync_{0}.plist.cig", actionID);

            string syncMedisPath = Path.Combine(_mediaSyncPath, syncFileName);
            string syncMediaCigPath = Path.Combine(_mediaSyncPath, cigFileName);

            // Any files left on the device under these names are removed before new ones are
            // recorded.
            DeleteDeviceFile(syncMedisPath);
            DeleteDeviceFile(syncMediaCigPath);

            syncDataItem.TargetMediaPath = syncMedisPath;
            syncDataItem.TargetCigPath = syncMediaCigPath;

            // Overwrites LocalTempFolder with the base temp path, and the matching files in its
            // Cig subfolder are deleted.
            syncDataItem.LocalTempFolder = Tools.GetTempPath();
            string localTempPath = Path.Combine(syncDataItem.LocalTempFolder, "Cig");
            if (!Directory.Exists(localTempPath))
                Directory.CreateDirectory(localTempPath);

            string photoMediaPath = Path.Combine(localTempPath, syncFileName);
            string photoCigPath = Path.Combine(localTempPath, cigFileName);

            Tools.TryDeleteFile(photoMediaPath);
            Tools.TryDeleteFile(photoCigPath);

            syncDataItem.SourceMediaPath = photoMediaPath;
            syncDataItem.SourceCigPath = photoCigPath;
        }

        private void CreateSyncFilePath(SyncDataEntity syncDataItem)
        {
            // Keeps an existing LocalTempFolder and fills it in only when empty.
            if (string.IsNullOrEmpty(syncDataItem.LocalTempFolder))
            {
                syncDataItem.LocalTempFolder = Tools.GetTempPath();
            }

            string syncFileName = "PhotoLibrary.plist";

            // step1
            // 删除掉设备上的照片文件
            syncDataItem.TargetPhotoPath = CreateSyncTargetPath(_photoSyncPath, syncFileName);
            // step2
            // 创建本地的临时文件
            syncDataItem.SourcePhotoPath = CreateSyncLocalTempPath(syncDataItem.LocalTempFolder, SyncTypeName.Photo.ToString(), syncFileName);
        }

        private void DeleteDeviceFile(string filePath)
        {
            // Deletes only what exists, so a missing file is not an error. A failed delete
            // propagates to the caller.
            if (currPod.ItemExists(filePath))
            {
                currPod.DeleteFile(filePath);
            }
        }
        /// <summary>
        /// 设备上创建备份的文体路径
        /// </summary>
        /// <param name="syncFoldreName"></param>
        /// <param name="syncFileName"></param>
        /// <returns></returns>
        private string CreateSyncTargetPath(string syncFoldreName, string syncFileName)
        {
            // Creates the device folder if missing. A failed delete of an old file is only logged,
            // and the path is still returned.
            if (!currPod.ItemExists(syncFoldreName))
            {
                currPod.CreateDirectory(syncFoldreName);
            }

            string deviceSyncPath = Path.Combine(syncFoldreName, syncFileName);
            if (currPod.ItemExists(deviceSyncPath))
            {
                try
                {
                    currPod.DeleteFile(deviceSyncPath);
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("Delete Device Sync Target Path Is Error.");
                }
            }
            return deviceSyncPath;
        }
        /// <summary>
        /// 创建本地的临时文件的路径
        /// </summary>
        /// <param name="photoTempPath"></param>
        /// <param name="syncItemName"></param>
        /// <param name="syncfileName"></param>
        /// <returns></returns>
        private string CreateSyncLocalTempPath(string localTempPath, string syncItemName, string syncfileName)
        {
            // A failed delete is only logged, so the returned path may still point to an old file.
            string savePath = Path.Combine(localTempPath, syncItemName);
            //如果文件目录不存在,则创建。
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            string localFilePath = Path.Combine(savePath, syncfileName);
            //如果文件已经存在，则删除文件。
            try
            {
                if (File.Exists(localFilePath))
                    File.Delete(localFilePath);
            }
            catch
            {
                LogMessager.WriteInfo("Delete " + localFilePath + " Is Failed.");
            }
            return localFilePath;
        }

        private bool CopyLocalTempFileToDevice(string sourcePath, string targetPath)
        {
            // Without a device, or when the local source is missing, it returns false without
            // touching the device.
            if (null == currPod)
            {
                return false;
            }
            if (File.Exists(sourcePath))
            {
                bool issucess = false;
                try
                {
                    // The old target is removed first, and success is judged by whether the file
                    // exists on the device after the copy, not by the copy call.
                    if (currPod.ItemExists(targetPath))
                    {
                        currPod.DeleteFile(targetPath);
                    }
                    currPod.CopyFileToDevice(sourcePath, targetPath);
                    if (currPod.ItemExists(targetPath))
                    {
                        issucess = true;
                    }
                    else
                    {
                        issucess = false;
                    }
                }
                catch (Exception ex)
                {
                    issucess = false;
                    LogMessager.WriteInfo("Copy File [" + sourcePath + "] is error. Exception:" + ex.Message);
                }
                return issucess;
            }
            else
            {
                LogMessager.WriteInfo("File Not Exist. File path:" + sourcePath);
                return false;
            }
        }


        /// <summary>
        /// 通过msgid获取发送的数据
        /// </summary>
        /// <param name="msgid"></param>
        /// <returns></returns>
        private List<ParamsAssetEntity> GetAssetEntity(long msgid)
        {
            // Returns an empty list when the message has no AssetManifest. Photo entries come
            // before Media entries, and each is tagged with the key it came from.
            List<ParamsAssetEntity> AssetItemList = new List<ParamsAssetEntity>();
            IntPtr paramerPtr = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString("AssetManifest"));
            if (paramerPtr != IntPtr.Zero)
            {
                GetEachAssetEntity(AssetItemList, paramerPtr, SyncTypeName.Photo.ToString());
                GetEachAssetEntity(AssetItemList, paramerPtr, SyncTypeName.Media.ToString());
            }
            return AssetItemList;
        }

        private unsafe void GetEachAssetEntity(List<ParamsAssetEntity> AssetIDList, IntPtr paramValue, string MediaTypeStr)
        {
            int count = 0;
            IntPtr assetEntries = IntPtr.Zero;
            // Each entry of the array under MediaTypeStr is read as a dictionary. Entries without
            // an AssetID are skipped.
            assetEntries = iTunesAPI.CFDictionaryGetValue((void*)paramValue, ConverToCFStringIntPrt(MediaTypeStr));
            if (assetEntries != IntPtr.Zero)
            {
                count = iTunesAPI.CFArrayGetCount(assetEntries);
                for (int i = 0; i < count; i++)
                {
                    IntPtr assetIdRef = iTunesAPI.CFDictionaryGetValue(iTunesAPI.CFArrayGetValueAtIndex((void*)assetEntries, i), ConverToCFStringIntPrt("AssetID"));
                    if (!assetIdRef.Equals(IntPtr.Zero))
                    {
                        string assetID = iTunesAPI.CFStringRefToString(assetIdRef);
                        AssetIDList.Add(new ParamsAssetEntity() { AssetID = assetID, MediaTypeStr = MediaTypeStr });
                    }
                }
            }
        }

        private IntPtr ConverToCFStringIntPrt(string KeyName)
        {
            // Both helpers wrap StringToCFString and differ only in returning an IntPtr or a void
            // pointer.
            return iTunesAPI.StringToCFString(KeyName);
        }

        private unsafe void* ConvertToCFString(string KeyName)
        {
            return (void*)iTunesAPI.StringToCFString(KeyName);
        }

        /// <summary>
        /// 杀掉ATH服务
        /// </summary>
        private void KillATHSync()
        {
            try
            {
                // Kills every local process named ATH. Errors, such as a process that has already
                // exited, are logged and ignored.
                Process[] processes = Process.GetProcessesByName("ATH");
                if (processes != null && processes.Count() > 0)
                {
                    foreach (Process item in processes)
                    {
                        item.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// 获取缓存键值
        /// </summary>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        private unsafe string GetSyncFileTempName(IntPtr paramValue, string keyName)
        {
            // Returns the string under keyName. A missing key, an empty value or a conversion that
            // throws all give "0".
            string key = "";
            IntPtr keyValue = iTunesAPI.CFDictionaryGetValue((void*)paramValue, ConverToCFStringIntPrt(keyName));
            if (!keyValue.Equals(IntPtr.Zero))
            {
                try
                {
                    key = iTunesAPI.CFStringRefToString(keyValue);
                }
                catch
                {
                    key = "0";
                }
            }
            if (string.IsNullOrEmpty(key))
            {
                key = "0";
            }
            return key;
        }
    }
}
