/*
 * Loads a connected device's media library and runs a device sync session through native
 * ATHostConnection calls, with all state held on one shared instance. LoadMediaData parses the
 * device's iTunesCDB database, then the artwork database and the purchases, and then builds the
 * IdGenerator. When the database is missing, ParseCDB uploads an empty one and retries; the Tracks
 * getter starts the load lazily. For syncing, CreateIOS5Service opens and announces the host
 * connection, and StartAthListenMessage starts a thread that runs ReadMessage, which routes each
 * incoming message by name to subscriber events raised on new threads. SyncHandleStep, a public
 * value not changed here, decides which messages still start a handler, and CloseSync ends both
 * the connection and the read loop.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using IPhoneConnector;
using SyncLibrary.Entity;
using SyncLibrary.Exceptions;
using SyncLibrary.Model;
using SyncLibrary.Parsers;
using SyncLibrary.Parsers.Artwork;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Purchases;
using SyncLibrary.Transfer.Entity;
using SyncLibrary.Transfer.Util;
using SyncLibrary.Util;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Plist;
namespace SyncLibrary
{
    /// <summary>
    /// One instance, obtained through Instence, holds both the parsed library and the sync
    /// connection state, so the library and sync code act on the same device.
    /// </summary>
    public class LoadMediaLibrary
    {
        /// <summary>
        /// Raised with the id of a ReadyForSync message when SyncHandleStep is 1; the dispatcher
        /// ignores the bool result.
        /// </summary>
        public delegate bool SendMetadataSyncHandler(long msgid);

        /// <summary>
        /// Receives the plist parsed from an AssetMetrics message, or null after a sync failure so
        /// that listeners can reset.
        /// </summary>
        public delegate void SyncAssetMetricsHandler(object AssetMetricesData);

        public delegate bool SyncCompleteHandler();

        /// <summary>
        /// Receives the ErrorCode from a SyncFailed or ConnectionInvalid message: -1 when no code
        /// could be read, 0 when the key held null.
        /// </summary>
        public delegate void SyncFailedHandler(int faildedval);

        public delegate bool SendSyncRequestHandler();

        public delegate void MessageDispatchHandle(string messageName, long msgid);

        /// <summary>
        /// Receives the id of an AssetManifest message; it is raised for every manifest unless
        /// SyncHandleStep is 4.
        /// </summary>
        public delegate bool TransferMediaFileHandler(long msgid);

        public delegate void TransferMediaFileErrorHandler(long msgid);

        /// <summary>
        /// Shared instance, created by the first call to Instence and returned to every later
        /// caller.
        /// </summary>
        private static LoadMediaLibrary _instence;

        private AthServiceEntity _athServiceInfo;

        private PurchasesInfo _purchases;

        /// <summary>
        /// True while LoadMediaData runs, so a second caller waits on musicDBEvent instead of
        /// starting another parse over the same fields.
        /// </summary>
        private bool isMisicDBLoading;

        private IdGenerator _idGenerator;

        private IPhone _iphone;

        private MusicDatabase _mediadb;

        /// <summary>
        /// Comes from the parsed database or is set by ParseCDB on failure; while it is true,
        /// Tracks makes no further lazy load attempts.
        /// </summary>
        private bool isDataBaseDamage;

        private ArtworkDB _artworkDB;

        private Thread _listenAthThread;

        /// <summary>
        /// Lock object taken only by the Tracks getter around its lazy load.
        /// </summary>
        private object _refresh = new object();

        /// <summary>
        /// Signalled when a load finishes; each released waiter sets it again, so the next waiting
        /// caller is released in turn.
        /// </summary>
        private AutoResetEvent musicDBEvent = new AutoResetEvent(false);

        private bool _allowAthSync = false;

        private string _mediaDBPath = "";

        /// <summary>
        /// Fixed-length bytes copied out of a ReadyForSync message by GetGrappaData.
        /// </summary>
        private byte[] grappaData;

        /// <summary>
        /// Checked on every pass of ReadMessage; clearing it, as CloseSync does, ends the read
        /// loop.
        /// </summary>
        public bool listenState = false;

        /// <summary>
        /// Compared by the dispatcher: at 0, SyncAllowed sends the sync request; at 1, ReadyForSync
        /// sends metadata; at 4, AssetManifest messages are ignored.
        /// </summary>
        public double SyncHandleStep = 0;

        /// <summary>
        /// Creates the instance on the first call; every later call returns that same object.
        /// </summary>
        public static LoadMediaLibrary Instence()
        {
            if (_instence == null)
            {
                _instence = new LoadMediaLibrary(); // 如果为空重新创建对象
                return _instence;
            }
            return _instence; // 已经创建直接返回对象
        }

        public IdGenerator IdGenerator
        {
            get { return this._idGenerator; }
            set { this._idGenerator = value; }
        }

        public IPhone Iphone
        {
            get { return this._iphone; }
            set { this._iphone = value; }
        }

        public string MediaDBPath
        {
            get { return this._mediaDBPath; }
            set { this._mediaDBPath = value; }
        }

        internal MusicDatabase Mediadb
        {
            get { return this._mediadb; }
            set { this._mediadb = value; }
        }

        /// <summary>The device's bought items, read by LoadMediaData.</summary>
        public PurchasesInfo Purchases
        {
            get { return this._purchases; }
        }

        public bool IsDataBaseDamage
        {
            get { return this.isDataBaseDamage; }
            set { this.isDataBaseDamage = value; }
        }

        public ArtworkDB ArtworkDB
        {
            get { return this._artworkDB; }
            set { this._artworkDB = value; }
        }

        /// <summary>
        /// Replaced by StartAthListenMessage and set to null by CloseSync.
        /// </summary>
        public Thread ListenAthThread
        {
            get { return this._listenAthThread; }
            set { this._listenAthThread = value; }
        }

        /// <summary>
        /// Set to true when a SyncAllowed message arrives and back to false by CloseSync.
        /// </summary>
        public bool AllowAthSync
        {
            get { return this._allowAthSync; }
            set { this._allowAthSync = value; }
        }

        /// <summary>
        ///	Actual list of all tracks in loaded from device media database.
        /// </summary>
        public TrackList Tracks
        {
            get
            {
                try
                 {
                       

                // A load starts only when nothing is loaded and the database is not marked
                // damaged; if the load leaves _mediadb null, reading TracksList throws and the
                // catch returns null.
                if (this._mediadb == null && !IsDataBaseDamage)
                {
                    // Lets only one getter at a time start the load; LoadMediaData's own loading
                    // flag also turns away a concurrent load started elsewhere.
                    lock (_refresh)
                    {
                        LoadMediaData();
                    }
                }
                return this._mediadb.TracksList;
               }
                catch  {

                    return null;

                    }
               
            }
        }

        /// <summary>
        ///	Actual list of all playlists loaded from device DB.
        ///	Note: triggers an write cycle when any of playlist changed.
        /// </summary>
        public PlaylistList Playlists
        {
            get
            {
                // Unlike Tracks, this getter never starts a load; it returns null until
                // LoadMediaData has produced a database.
                if (this._mediadb == null)
                {
                    return null;
                }
                return this._mediadb.PlaylistsList;
            }
        }

        /// <summary>
        /// Only stores the device; LoadMediaData or Tracks must run afterwards before any library
        /// data exists.
        /// </summary>
        public void InitiDeviceLibrary(IPhone iphone)
        {
            this._iphone = iphone;
        }

        /// <summary>
        ///	Parses the device's media database to produce the <see cref="Tracks"/> and
        ///	<see cref="Playlists"/> lists. Should be called after the device instance has been
        ///	initialized.
        /// </summary>

        public bool LoadMediaData()
        {
            // Without a device nothing can be read, so the call returns false before any state
            // changes.
            if (this._iphone == null)
            {
                return false;
            }
            // An earlier, finished load is discarded: its binding lists are emptied so bound views
            // drop their rows, and then the database reference is released before reparsing.
            if (this._mediadb != null && !isMisicDBLoading)
            {
                if (this._mediadb.TracksList != null)
                {
                    this._mediadb.TracksList.BindingList.Clear();
                }
                if (this._mediadb.PlaylistsList != null)
                {
                    this._mediadb.PlaylistsList.BindingList.Clear();
                }
                this._mediadb = null;
                GC.Collect();
            }
            // A concurrent caller blocks until the running load signals, passes the signal on to
            // the next waiter, and returns false without reloading; the loop body runs at most
            // once.
            while (isMisicDBLoading)
            {
                musicDBEvent.WaitOne();
                musicDBEvent.Set();
                return false;
            }
            this.isMisicDBLoading = true;
            // Passed by reference so that ParseCDB's recursive retries after an upload share one
            // limit.
            int parseCount = 0;
            ParseCDB(ref parseCount);//Parse the media library

            RefreshArtWork();//Parse the artwork 

            ParsePurchasesData();//Parse purchases list

            try
            {
                // A failure here is only logged, so the load still returns true and IdGenerator
                // keeps its previous value.
                this._idGenerator = new IdGenerator(this._iphone);//Initialization 
            }
            catch (Exception ex_)
            {
                LogMessager.WriteInfo("Init IdGenerator Exception:" + ex_.Message);
            }

            // The flag is cleared before the event is set, so released waiters see that no load is
            // running.
            this.isMisicDBLoading = false;
            musicDBEvent.Set();
            return true;
        }

        /// <summary>
        /// Any failure is logged and leaves Purchases at its previous value, so purchases never
        /// make a library load fail.
        /// </summary>
        private void ParsePurchasesData()
        {
            try
            {
                LogMessager.WriteInfo("ParsePurchasesData method start.");
                PurchaseOperation purchaseOperator = new PurchaseOperation(this._iphone);
                this._purchases = purchaseOperator.GetPurchases();
                LogMessager.WriteInfo("ParsePurchasesData method end.");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }
        }
        /// <summary>
        /// _artworkDB is replaced before Parse runs, so if Parse throws, the new instance stays in
        /// place and the exception is only logged.
        /// </summary>
        public void RefreshArtWork()
        {
            try
            {
                LogMessager.WriteInfo("RefreshArtWork method start.");
                _artworkDB = new ArtworkDB(this._iphone);
                _artworkDB.Parse();
                LogMessager.WriteInfo("RefreshArtWork method end.");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Write the changes to device;
        /// 写入设备中的变化。
        /// </summary>
        public void SaveChanges()
        {
            // Only SQLite errors reach the caller, rethrown as SQLiteOperationException with a
            // message key; any other failure is logged and swallowed, and nothing is written when
            // no database is loaded.
            try
            {

                LogMessager.WriteInfo("unsafe code tracking:save music change");
                //　Triggers a write on iPod.
                if (this._mediadb != null)
                {
                    this._mediadb.Save();
                }
                LogMessager.WriteInfo("unsafe code tracking:save music change succeed");
            }
            catch (SQLiteException ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
                throw new SQLiteOperationException("MSG_Sqlite_Error");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }
        }
        /// <summary>
        /// Parse CDB Database
        /// </summary>
        /// <param name="parseCount"></param>
        public void ParseCDB(ref int parseCount)
        {
            LogMessager.WriteInfo("Start Parse CDB.");
            bool hasCDB = false;
            try
            {
                //解析媒体库
                if (this._iphone.ItemExists("/iTunes_Control/iTunes/iTunesCDB"))
                {
                    string currPhoneVerson = this._iphone.ProductVersion;
                    // A non-numeric version part makes Convert.ToInt32 throw, and the general
                    // catch below then marks the database damaged.
                    this.ConverStringToVersion(currPhoneVerson);
                    // Extraction runs before MusicDatabase is created and parsed.
                    ExtractDeviceDBFiles extractDBfiles = new ExtractDeviceDBFiles(this._iphone, ExtractType.MediaLibrary);
                    extractDBfiles.StartExtract();
                    this._mediadb = new MusicDatabase(this._iphone);
                    this._mediadb.Parse();
                    this.IsDataBaseDamage = this._mediadb.DataBaseDamage;
                    hasCDB = true;
                }
            }
            catch (ITunesLockException lockex)
            {
                // A lock error still counts as an existing database, so the empty template does
                // not overwrite it.
                hasCDB = true;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", lockex.StackTrace, lockex.Message), LogMessager.LogMessageType.Exclamation);
            }
            catch (InvalidIPodDriveException ex)
            {
                // This is the only failure that leads to uploading the empty template.
                hasCDB = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }
            catch (Exception ex)
            {
                // Any other failure marks the database damaged, which also keeps Tracks from
                // starting another load.
                this.IsDataBaseDamage = true;
                hasCDB = true;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }

            if (!hasCDB)
            {
                LogMessager.WriteInfo("iTunesCDB not exist.");
                bool result = false;
                try
                {
                    // Looks up the bundled empty database under the temp path; an empty path or a
                    // missing file returns without uploading or retrying.
                    string cdbPath = UtilTools.InitResourceiTunesCDB(Tools.GetTempPath());
                    if (string.IsNullOrEmpty(cdbPath))
                    {
                        LogMessager.WriteInfo("Error. Empty iTunesCDB not find!");
                        return;
                    }
                    if (!File.Exists(cdbPath))
                    {
                        LogMessager.WriteInfo("Empty iTunesCDB is missing in application folder.");
                        return;
                    }
                    if (this._iphone != null && this._iphone.IsConnected)
                    {
                        string remotepath = "/iTunes_Control/iTunes/iTunesCDB";
                        // The remote file is deleted first, and the template is copied only if
                        // that delete took effect.
                        if (this._iphone.ItemExists(remotepath))
                        {
                            this._iphone.DeleteFile(remotepath);
                        }
                        if (!this._iphone.ItemExists(remotepath))
                        {
                            this._iphone.CopyFileToDevice(cdbPath, remotepath);
                            result = true;
                        }
                        else
                        {
                            this.IsDataBaseDamage = true; //如果媒体库不存在， 而且不能上传， 就尝试本地解析
                            result = false;
                        }
                    }
                    else
                    {

                        result = false;
                    }
                }
                catch
                {
                    LogMessager.WriteInfo("Copy empty iTunesCDB to device failed.");
                    result = false;
                }
                // Retry trace: the first call has parseCount 0, and each successful upload raises
                // it and recurses. The calls at 1, 2 and 3 are retries, and the call at 3 does not
                // recurse, so there are at most three retries after the first parse.
                if (result && parseCount < 3)
                {
                    parseCount += 1;
                    ParseCDB(ref parseCount);
                }
            }
            LogMessager.WriteInfo("End parse CDB.");
        }

        /// <summary>
        /// Example: "12.4" gives 12.4.0 and "10.3.3" gives 10.3.3, while "" or ".." leave no parts
        /// and give the 1.0.0 fallback. Parts after the third are ignored, and a null string
        /// throws.
        /// </summary>
        public Version ConverStringToVersion(string version)
        {
            string[] versionNumbers = version.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (versionNumbers != null && versionNumbers.Count() > 0)
            {
                int major = Convert.ToInt32(versionNumbers[0]);
                int minor = 0;
                if (versionNumbers.Count() > 1)
                {
                    minor = Convert.ToInt32(versionNumbers[1]);
                }
                int build = 0;
                if (versionNumbers.Count() > 2)
                {
                    build = Convert.ToInt32(versionNumbers[2]);
                }
                return new Version(major, minor, build);
            }
            return new Version(1, 0, 0);
        }

        /// <summary>
        ///	Ensures that the device media database is writable, throws an <see cref="ReadOnlyException"/>
        ///	when the database is read only. Since the current implementation triggers a write for each
        ///	change in the playlists, it should not be necessary to trigger this explicitly.
        /// </summary>
        public void AssertIsWritable()
        {
            // Does nothing when no database is loaded.
            if (this._mediadb != null)
            {
                this._mediadb.AssertIsWritable();
            }
        }



        #region  iOS5 Version SyncSource

        /// <summary>
        /// Filled from ReadyForSync messages; it keeps the previous bytes when a message carries
        /// none.
        /// </summary>
        public byte[] GrappaData
        {
            get { return grappaData; }
            set { grappaData = value; }
        }

        /// <summary>
        /// Null until CreateIOS5Service runs, and null again after CloseSync; ReadMessage stops
        /// when it is null.
        /// </summary>
        public AthServiceEntity AthServiceInfo
        {
            get { return _athServiceInfo; }
        }

        /// <summary>
        /// SyncManager Source
        /// </summary>
        #region Event&Delegate
        public event SyncAssetMetricsHandler SyncAssetMetricsEvent; //ATH Message Callback

        public event SendSyncRequestHandler SendSyncRequestEvent;

        public event SendMetadataSyncHandler SendMetadataSyncEvent;

        public event TransferMediaFileHandler TransferMediaFileEvent;

        public event TransferMediaFileErrorHandler TransferMediaFileErrorEvent;
        
        public event SyncCompleteHandler SyncCompleteEvent;
     
        public event SyncFailedHandler SyncFailedEvent;

        public event MessageDispatchHandle MessageDispatchEvent;
        #endregion

        #region Open And Close 

        /// <summary>
        /// Returns true only when the power assertion, retain and host-info calls all return 0. Any
        /// exception is logged and gives false, and the AthServiceInfo created at the start stays
        /// in place either way.
        /// </summary>
        public unsafe bool CreateIOS5Service()
        {
            bool result = false;
            try
            {
                Tools.KillAirSyncProcess();
                this._athServiceInfo = new AthServiceEntity();
                string tunesver = GlobalTools.GetiTunesVersion();
                // The library id is set to the same string as the version, and both fall back to
                // the same literal when no version is found.
                this._athServiceInfo.iTunesVer = (!string.IsNullOrEmpty(tunesver)) ? tunesver : "11.3.0.54";
                this._athServiceInfo.iTunesLibID = (!string.IsNullOrEmpty(tunesver)) ? tunesver : "11.3.0.54";
                if (!string.IsNullOrEmpty(this.AthServiceInfo.iTunesVer) && !string.IsNullOrEmpty(this.AthServiceInfo.iTunesLibID))
                {
                    string connUsageStr = SoftwareInfo.GetATHSetupPath();

                    // The device id is preferred, and the serial number for hashing is used when
                    // the id is empty.
                    string uniqueId = _iphone.DeviceId;
                    if (string.IsNullOrEmpty(uniqueId))
                        uniqueId = this._iphone.DeviceInfo.SerialNumberForHashing;

                    this._athServiceInfo.ThreadValue = iTunesAPI.ATHostConnectionCreateWithLibrary(iTunesAPI.StringToCFString(this.AthServiceInfo.iTunesLibID), iTunesAPI.StringToCFString(uniqueId), iTunesAPI.StringToCFString(connUsageStr));//Create ATH Service Connection
                    //创建ios 同步的 一些 CF类型
                    this._athServiceInfo.CFBoolean = this._iphone.GetkCFBooleanTrue();
                    this._athServiceInfo.kCFTypeDictionaryKeyCallBacks = this._iphone.GetkCFTypeDictionaryKeyCallBacks();
                    this._athServiceInfo.kCFTypeDictionaryValueCallBacks = this._iphone.GetkCFTypeDictionaryValueCallBacks();
                    unsafe
                    {
                        // CFBoolean holds the address of the boolean reference, so it is read once
                        // through a pointer to get the value sent as the power assertion.
                        void* powerassertionkeyCFBoolean = (void*)(*(long*)this._athServiceInfo.CFBoolean);
                        if (iTunesAPI.ATHostConnectionSendPowerAssertion(this._athServiceInfo.ThreadValue, ((void*)powerassertionkeyCFBoolean)) == 0)
                        {
                            if (iTunesAPI.ATHostConnectionRetain(this._athServiceInfo.ThreadValue) == 0)
                            {

                                // The host info dictionary gets LibraryID, SyncHostName, an empty
                                // SyncedDataclasses array and Version, and is then sent in one
                                // call.
                                void* hostinfodict = iTunesAPI.CFDictionaryCreateMutable(0, 0, this._athServiceInfo.kCFTypeDictionaryKeyCallBacks, this._athServiceInfo.kCFTypeDictionaryValueCallBacks);

                                this._athServiceInfo.ComputerName = Environment.MachineName;

                                iTunesAPI.CFDictionarySetValue(hostinfodict, iTunesAPI.StringToCFString("LibraryID"), iTunesAPI.StringToCFString(this._athServiceInfo.iTunesLibID));
                                iTunesAPI.CFDictionarySetValue(hostinfodict, iTunesAPI.StringToCFString("SyncHostName"), iTunesAPI.StringToCFString(this._athServiceInfo.ComputerName));

                                // No data classes are added to this array before the host info is
                                // sent.
                                IntPtr syncedDataclasses = iTunesAPI.CFArrayCreateMutable(0, 0, (void*)0);

                                #region Support the Data Classes

                                iTunesAPI.CFDictionarySetValue(hostinfodict, iTunesAPI.StringToCFString("SyncedDataclasses"), syncedDataclasses);
                                iTunesAPI.CFDictionarySetValue(hostinfodict, iTunesAPI.StringToCFString("Version"), iTunesAPI.StringToCFString(this._athServiceInfo.iTunesVer));

                                #endregion

                                int infoResult = iTunesAPI.ATHostConnectionSendHostInfo(this._athServiceInfo.ThreadValue, hostinfodict);
                                if (infoResult == 0)
                                {
                                    result = true;
                                }
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("ATH Service - ATHostConnectionSendPowerAssertion Is Error.");
                        }
                    }

                }
                else
                {
                    LogMessager.WriteInfo("ATH Service - LoadLibrary CoreFoundation Is Error.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exclamation);
            }

            return result;
        }
        /// <summary>
        /// listenState is set before the thread starts, so ReadMessage does not exit on its first
        /// check. The result is true only once the thread has left the Unstarted state; a failed
        /// construction or start returns false.
        /// </summary>
        public bool StartAthListenMessage()
        {
            listenState = true;
            try
            {
                LogMessager.WriteInfo("Start Listen Ath Message Thread");
                this.ListenAthThread = new Thread(new ThreadStart(this.ReadMessage));
                this.ListenAthThread.Name = "Listen Ath Message Thread";
                this.ListenAthThread.Start();
            }catch{}

            if (ListenAthThread != null && this.ListenAthThread.ThreadState != System.Threading.ThreadState.Unstarted)
                return true;

            return false;
        }

        /// <summary>
        /// Serializes the native message to XML plist data, copies it into a managed array and
        /// parses it with PListReadWrite; a failure at either step gives null.
        /// </summary>
        private object GetSyncPlistData(long msgid)
        {
            byte[] plistdata = null;
            object plist;
            try
            {
                unsafe
                {
                    // msgid is used directly as the native message pointer.
                    void* cfdata = iTunesAPI.CFPropertyListCreateXMLData(0, (void*)msgid); 
                    IntPtr cfstrptr = (IntPtr)iTunesAPI.CFDataGetBytePtr(cfdata);
                    int alloclen = iTunesAPI.CFDataGetLength(cfdata);
                    plistdata = new byte[alloclen];
                    System.Runtime.InteropServices.Marshal.Copy(cfstrptr, plistdata, 0, alloclen);                
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read Message Assetmetrics Exception:"+ex.Message);
                plistdata = null;
            }
            
            plist = null;
            if (plistdata != null && plistdata.Length > 0)
            {
                try
                {
                    plist = PListReadWrite.readPlist(plistdata);
                }
                catch
                {
                    plist = null;
                }
            }
            return plist;
        }

        /// <summary>
        /// Read ATHService Sync Message
        /// </summary>
        public void ReadMessage()
        {
            // Polls until listenState, the service entry or the device is cleared; CloseSync
            // clears the first two.
            string read = "";
            while (true)
            {
                //Listen to ios messages while the service connection is open
                //Read AirSync Message
                if (!listenState || this.AthServiceInfo == null || this._iphone == null)
                {
                    LogMessager.WriteInfo("AirSync Stop, Break read message!");
                    break;
                }
                long msgid = iTunesAPI.ATHostConnectionReadMessage(this.AthServiceInfo.ThreadValue);
                //msgid: Message IDs identifying iDevice-to-iTunes messages, valid for duration of current session
                if (msgid != 0)
                {
                    read = this.MessageGetName(msgid);//Read Message
                    // Only AssetMetrics is parsed and forwarded here, and only when there is a
                    // subscriber; it is still passed to the dispatcher below, which has no case
                    // for it.
                    if (!string.IsNullOrEmpty(read) && read.ToLower() == "assetmetrics" && this.SyncAssetMetricsEvent != null)
                    {
                        object ocmsg = GetSyncPlistData(msgid);
                        if (ocmsg != null)
                        {
                            this.SyncAssetMetricsEvent.Invoke(ocmsg);
                        }
                    }               
                    //Dispatch the event that ios issue on Windows SyncService;
                    this.ProcessSyncMessageDispatch(read, msgid);
                }
            }
        }

        /// <summary>
        /// Unknown names, including the empty name from MessageGetName, are ignored. Handlers run
        /// on new threads so that the read loop keeps polling while they work.
        /// </summary>
        private void ProcessSyncMessageDispatch(string messageName, long msgid)
        {
            switch (messageName)
            {
                case "SyncAllowed":
                    {                  
                       if(!this.AllowAthSync)
                       { 
                           this.AllowAthSync = true; 
                       }
                       // SyncAllowed starts a sync request only at step 0, so a repeat during a
                       // later step only updates AllowAthSync.
                       if (SyncHandleStep == 0)
                       {
                           Thread allowedThread = new Thread(() =>
                           {
                               //Send Sync MsgName Mediafile Callback
                               if (this.SendSyncRequestEvent != null)
                               {
                                   this.SendSyncRequestEvent.Invoke();
                               }
                           });
                           allowedThread.Start();
                       }
                    }
                    break;
                case "ReadyForSync":
                    {
                        Thread readyThread = new Thread(() =>
                        {
                            //Save Grapp data
                            byte[] grapp = GetGrappaData(msgid);
                            if (grapp != null)
                            {
                                this.GrappaData = grapp;
                            }
                            if (SyncHandleStep == 1)
                            {
                                //Send Sync MsgName Mediafile Callback
                                if (this.SendMetadataSyncEvent != null)
                                {
                                    this.SendMetadataSyncEvent.Invoke(msgid);
                                }
                            }                           
                        });
                        readyThread.Start();
                    }
                    break;
                case "AssetManifest":
                    {
                        if (this.TransferMediaFileEvent != null)
                        {
                            // At step 4, manifests are ignored; otherwise each manifest starts its
                            // own transfer thread, so several transfers can run at the same time.
                            if (SyncHandleStep != 4)
                            {
                                Thread assetManifestThread = new Thread(() =>
                                {
                                    this.TransferMediaFileEvent.Invoke(msgid);
                                });
                                assetManifestThread.Start();
                            }
                        }
                    }
                    break;
                case "SyncFinished":
                    {
                        Thread syncThread = new Thread(() =>
                        {
                            LogMessager.WriteInfo("Sync Finished.");
                            if (this.SyncCompleteEvent != null)
                            {
                                this.SyncCompleteEvent.Invoke();
                            }
                        });
                        syncThread.Start();
                    }
                    break;
                // A dropped connection is handled the same way as a reported failure.
                case "ConnectionInvalid":
                case "SyncFailed":
                    {
                        Thread failedThread = new Thread(() =>
                        {     
                            // The connection is closed first, so the read loop stops before
                            // subscribers hear of the failure.
                            CloseSync();
                            //Parse Error Code
                            int failedType = -1;
                            object msg = GetSyncPlistData(msgid);
                            if (msg != null && msg is Dictionary<string, object>)
                            {
                                Dictionary<string, object> failedDataDic = msg as Dictionary<string, object>;
                                if (failedDataDic != null && failedDataDic.ContainsKey("Params") && failedDataDic["Params"]!=null && failedDataDic["Params"] is Dictionary<string, object>)
                                {
                                    Dictionary<string, object> paramsDic = failedDataDic["Params"] as Dictionary<string, object>;
                                    if (paramsDic.ContainsKey("ErrorCode"))
                                    {                                      
                                        failedType = paramsDic["ErrorCode"] != null ? Convert.ToInt32(paramsDic["ErrorCode"]) : 0;
                                    }
                                }
                            }
                            LogMessager.WriteInfo("Sync Failed. Error Code:" + failedType);
                            if (this.SyncFailedEvent != null)
                            {
                                this.SyncFailedEvent.Invoke(failedType);
                            }

                            //reset sync UI when failed happened.
                            if (this.SyncAssetMetricsEvent != null)
                            {
                                this.SyncAssetMetricsEvent.Invoke(null);
                            }
                            
                        });
                        failedThread.Start();
                    }
                    break;
            }
        }

        /// <summary>
        /// Read Message
        /// </summary>
        /// <param name="msgid">ATH Message</param>
        /// <returns>Message Name</returns>
        private string MessageGetName(long msgid)
        {

            string read = "";
            unsafe
            {
                if (iTunesAPI.CFDictionaryContainsKey((System.IntPtr)msgid, iTunesAPI.StringToCFString("Command")))//atc name
                {
                    read = iTunesAPI.CFStringRefToString(iTunesAPI.ATCFMessageGetName(msgid));
                }
            }
            return read;
        }
        /// <summary>
        /// Stop the ATH sync service
        /// </summary>
        /// <returns>Close result</returns>
        public bool ManualStopIOS5Service()
        {
            return CloseSync();
        }
        /// <summary>
        /// Clears listenState and AllowAthSync first so ReadMessage exits on its next check, then
        /// invalidates and releases the connection. The result is true only if both native calls
        /// ran without throwing. The service entry and thread reference are dropped in every case,
        /// so CreateIOS5Service must run again before another sync.
        /// </summary>
        internal bool CloseSync()
        {
            LogMessager.WriteInfo("Close ATH Sync Service.");
            bool result = false;
            listenState = false;
            this.AllowAthSync = false;
            if (this.AthServiceInfo != null && this.AthServiceInfo.ThreadValue > 0)
            {
                try
                {
                    iTunesAPI.ATHostConnectionInvalidate(this.AthServiceInfo.ThreadValue);
                    iTunesAPI.ATHostConnectionRelease(this.AthServiceInfo.ThreadValue);
                    result = true;
                }
                catch { }
            }
            else
            {
                LogMessager.WriteInfo("AthService ThreadValue 0");
            }
            _athServiceInfo = null;
            this.ListenAthThread = null;
            GC.Collect();
            return result;
        }
        #endregion

        #region iOS5 Version Methods

        /// <summary>
        /// Walks from Params to DeviceInfo to the Grappa value inside the message, and returns null
        /// if Params or DeviceInfo is missing or zero.
        /// </summary>
        private byte[] GetGrappaData(long msgid)
        {
            unsafe
            {
                if (iTunesAPI.CFDictionaryContainsKey((IntPtr)msgid, iTunesAPI.StringToCFString("Params")))
                {
                    IntPtr ParamsDicRef = iTunesAPI.CFDictionaryGetValue((void*)msgid, iTunesAPI.StringToCFString("Params"));

                    if (!ParamsDicRef.Equals(IntPtr.Zero))
                    {
                        if (iTunesAPI.CFDictionaryContainsKey(ParamsDicRef, iTunesAPI.StringToCFString("DeviceInfo")))//atc key
                        {
                            IntPtr DeviceInfoDicRef = iTunesAPI.CFDictionaryGetValue((void*)ParamsDicRef, iTunesAPI.StringToCFString("DeviceInfo"));//atc value

                            if (!DeviceInfoDicRef.Equals(IntPtr.Zero))
                            {
                                IntPtr grapaStrRef = (IntPtr)iTunesAPI.CFDataGetBytePtr((void*)iTunesAPI.CFDictionaryGetValue((void*)DeviceInfoDicRef, iTunesAPI.StringToCFString("Grappa")));
                                // A fixed 83 bytes are copied from the start of the Grappa data.
                                byte[] grapaStrData = new byte[83];
                                System.Runtime.InteropServices.Marshal.Copy(grapaStrRef, grapaStrData, 0, 83);
                                return grapaStrData;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion


        #region Transfer File Source

        //
        // 摘要:
        //     Get file list
        //
        // 参数:
        //   fileName:
        //     The directory name
        //
        // 返回结果:
        //     The directory items

        public List<FileInfoEntity> GetAllFiles(string fileName, IPhone currPhone)
        {
            // Returns null, not an empty list, when the directory listing is null or holds no
            // files.
            List<FileInfoEntity> fileList = null;
            List<IPhoneFileInfo> iDeviceFiles = currPhone.GetItemsInDirectory(fileName, DirectoryItems.Files);
            if (iDeviceFiles != null && iDeviceFiles.Count > 0)
            {
                fileList = new List<FileInfoEntity>();           
                foreach (IPhoneFileInfo info in iDeviceFiles)
                {
                    // Both the raw byte length and a formatted size string are kept; LastEdited is
                    // stored as text through ToString.
                    fileList.Add(new FileInfoEntity()
                    {
                        FileName = info.Name,
                        FilePath=info.Path,
                        ByteLenth=info.Size,
                        FileSize =Tools.GetFileSizeString(info.Size, 0),
                        LastEditedTime = info.LastEdited.ToString()
                    });                     
                }
            }
            return fileList;
        }
        
        /// <summary>
        /// Works like GetAllFiles but lists subfolders, leaves the size fields at their defaults
        /// and returns null when there are none.
        /// </summary>
        public List<FileInfoEntity> GetAllFolders(string fileName, IPhone currPhone)
        {
            List<FileInfoEntity> folder = null;
            List<IPhoneFileInfo> iDeviceFolders = currPhone.GetItemsInDirectory(fileName,DirectoryItems.Folders);
            if (iDeviceFolders != null && iDeviceFolders.Count > 0)
            {
                folder = new List<FileInfoEntity>(); 
                foreach (IPhoneFileInfo info in iDeviceFolders)
                {
                    folder.Add(new FileInfoEntity()
                    {
                        FileName = info.Name,
                        FilePath = info.Path,
                        LastEditedTime = info.LastEdited.ToString()                     
                    });
                }
            }
            return folder;
        }
        #endregion
        
        #endregion
    }

   



}
