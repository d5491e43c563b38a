/*
 * Wraps one native device handle and drives it through the mobile device library. It covers
 * lockdown connect and session control, AFC file access on the main, house-arrest and crash-log
 * connections, the installation proxy, the springboard, diagnostics-relay and notification
 * services, and many lockdown value reads. Most public methods first call AMDeviceConnectOrCheck
 * and AMDeviceStartSession, whose IsAMDeviceConnect and IsAMDeviceStartSession flags let repeated
 * calls reuse one connection and session; failure paths undo them with DeviceStopSession and
 * DeviceDisconnect. Connecting runs InitDeviceConnect, ConnectToDevice, the pairing checks, then
 * WirelessConn or WiredConn, which open the main AFC handle and set IsConnected. File methods
 * convert paths with StandardPathToIPhonePath and FullPath, and the springboard, diagnostics-relay
 * and restart features all share the single socket_id field.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System;
using System.Text;
using System.ServiceProcess;
using System.Resources;
using System.IO;
using System.Security.Cryptography;
using ToolsHelper.Tool;
using System.Linq;
using ToolsHelper.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Driver;
using ToolsHelper.BackupTools;
using Log = ToolsHelper.SysLog.LogMessager;

namespace IPhoneConnector
{
    /// <summary>
    /// Each instance holds the state for one device handle. Only lockdown session start and stop
    /// run under a lock; the other shared fields, such as socket_id, _afcHandle, isSkip and the
    /// copy queues, are read and written by callers and by worker threads without one.
    /// </summary>
    public class IPhone
    {
        #region Events

        /// <summary>
        /// Raised during copies with the length used for progress, the bytes done so far and the
        /// size of the latest block. Several copy methods raise it once with 0 bytes before the
        /// first block and once more when a read returns nothing, so subscribers must accept a
        /// block size of 0.
        /// </summary>
        public event FileCopyProgressHandler FileCopyProgress;
        /// <summary>
        /// The third argument is the size of the block just handled; it is 0 for the opening call
        /// and can be 0 or negative for the closing call made when a read ends.
        /// </summary>
        public delegate void FileCopyProgressHandler(long fileLength, long bytesCopied, int byteCopy);
        /// <summary>
        /// Receives one installer progress dictionary that AppCallBack has already turned into XML
        /// bytes with NUL bytes replaced by spaces.
        /// </summary>
        public delegate void AppProxyProgreeHandler(byte[] plistdata);
        /// <summary>
        /// Raised from AppCallBack while archive, remove-archive, install or uninstall calls are
        /// running, and only when the XML holds at least one byte.
        /// </summary>
        public event AppProxyProgreeHandler AppProxyProgreeEvent;

        /// <summary>
        /// Raised by DeviceNotification2 when the notification proxy delivers the sync-cancel
        /// request string; every other notification string is ignored.
        /// </summary>
        public event System.EventHandler SyncCancelled;

        /// <summary>
        /// Raised by InitDeviceConnect only when ConnectToDevice returns true; the sender is this
        /// instance and the event arguments are null.
        /// </summary>
        public event System.EventHandler Connected;
        /// <summary>
        /// Raised by OnDisconnect after the main AFC handle has been closed and the device has been
        /// disconnected.
        /// </summary>
        public event System.EventHandler Disconnected;

        public delegate void WaitForAFCDelegate();

        #endregion Events

        #region Internal Fields

        /// <summary>
        /// Category string passed to Trace.WriteLine by the directory, rename, remove and crash-log
        /// operations.
        /// </summary>
        internal const string TraceCategory = "IPhoneConnector";

        #endregion Internal Fields

        #region Private Fields

        /// <summary>
        /// Static, so one field serves every instance. Each archive, remove-archive, install or
        /// uninstall call assigns a new callback here before the native call and removes it
        /// afterwards, which leaves the field null between calls.
        /// </summary>
        private static APP_Callback _app_callbacl;
        /// <summary>
        /// Service connection returned by the house-arrest start in AppConnection; the app AFC
        /// connection in _appafcHandle is opened on top of it.
        /// </summary>
        private IntPtr _socketid = IntPtr.Zero;
        /// <summary>
        /// Directory handle used by GetApplicationRootPath; it is reset to zero before each listing
        /// so an earlier handle is not read again.
        /// </summary>
        private IntPtr lpDirectory = IntPtr.Zero;
        /// <summary>
        /// Crash-log AFC connection opened by OpenCrashLogConnect and closed by
        /// CloseCrashLogConnect, whatever handle the caller passes to the close.
        /// </summary>
        private IntPtr _afcConnection = IntPtr.Zero;
        /// <summary>
        /// Service connection shared by the springboard, diagnostics-relay and restart code.
        /// Starting any of them overwrites the value, and CloseAppIconconnect, CloseDiagnostics and
        /// StopRestartDeviceSecurService each close whatever it currently holds and set it back to
        /// 0, so only one of these services can be in use at a time.
        /// </summary>
        private Int64 socket_id = 0;

        /// <summary>
        /// Non-null while StartSync holds the sync lock file; EndSync unlocks, closes and clears
        /// it, and StartSync returns at once while it is set.
        /// </summary>
        private IPhoneFile _syncLockFile;

        /// <summary>
        /// Notification proxy connection stored by OpenNotificationProxy on the wired path;
        /// StartSync and EndSync post sync notices through it. It stays zero when that proxy was
        /// never started, for example after a Wi-Fi connect.
        /// </summary>
        private IntPtr _notificationsHandle = IntPtr.Zero;

        /// <summary>
        /// Secure AFC service connection started by WirelessConn; its socket and secure context
        /// back the Wi-Fi AFC handle.
        /// </summary>
        private long afc_soketid = 0;
        /// <summary>
        /// Secure AFC service connection filled in by OpenAFCService;
        /// OpenAFCServiceSetSecureContext reads its secure context after the AFC connection has
        /// been opened.
        /// </summary>
        private long soketid = 0;

        /// <summary>
        /// Copy of the first AFC handle opened by WirelessConn, OpenAfcStartService or
        /// OpenAFCServiceSetSecureContext, kept apart from _afcHandle, which can be replaced later
        /// through the setter or CopyFileFromDeviceByACFhandler.
        /// </summary>
        private IntPtr _originhandle;

        /// <summary>
        /// Lock taken by AMDeviceStartSession and DeviceStopSession so the session flag and the
        /// device session change together.
        /// </summary>
        private object lockOperationSession = new object();

        /// <summary>
        /// Main AFC connection used by file operations while IsAppAFCHandle is false. It is zero
        /// until a connect path opens it, and OnDisconnect closes and zeroes it.
        /// </summary>
        private IntPtr _afcHandle = IntPtr.Zero;
        /// <summary>
        /// House-arrest AFC connection opened by AppConnection and closed by CloseAppConnection.
        /// </summary>
        private IntPtr _appafcHandle = IntPtr.Zero;

        private IntPtr _afcHandle2 = IntPtr.Zero;

        /// <summary>
        /// Base folder for relative paths passed to FullPath. The constructor sets it to "/" and
        /// nothing else in this class changes it, so relative paths always resolve from the root.
        /// </summary>
        private string _directory;

        private TraceLevel _traceLevel;
        private FileSystemAccess _access;

        /// <summary>
        /// Buffer size of 524288 bytes used by CopyFile for copies between two paths on this
        /// device.
        /// </summary>
        private int BUFFER_SIZE = 512 * 1024;

        /// <summary>
        /// Cache of device values keyed by lockdown name, filled through FillDictionary by
        /// GetDeviceBaseInfo, GetDeviceProperty, GetDeviceBarDatas and the usage refreshes.
        /// CalculateUdid reads WiFiAddress and BluetoothAddress from it, so GetDeviceProperty must
        /// have run first.
        /// </summary>
        public Dictionary<string, string> _dic = new Dictionary<string, string>();

        /// <summary>
        /// Set by GetDeviceProperty from the SupportsWifiSyncing value.
        /// </summary>
        internal bool _supportWifi = false;
        /// <summary>
        /// Set by GetDeviceProperty from the SupportsAirTraffic value.
        /// </summary>
        internal bool _airSync = false;
        internal bool _wifiState = false;
        /// <summary>
        /// Interface type read by ConnectToDevice; 2 takes the Wi-Fi path and any other value the
        /// wired path.
        /// </summary>
        internal int _connectType = 0;

        /// <summary>
        /// Passed in by the constructor. When false, a device reached over Wi-Fi has its session
        /// and connection closed instead of being connected.
        /// </summary>
        internal bool IsSupportWifi = true;

        /// <summary>
        /// Kept in a field so the notification delegate given to native code stays reachable for as
        /// long as native code may call it.
        /// </summary>
        private DeviceEventSink DeviceHandleEventSink;

        private bool _isInputPass;
        private bool _isAMDeviceStartSession;
        private bool _isPasswordProtection;

        private string _firmwareVersion;
        private string _productVersion;
        private string _serialNumber;
        private string _uuid;
        private string _productType;
        /// <summary>
        /// ECID read by GetDeviceBaseInfo; CalculateUdid writes it in decimal into the hash input.
        /// </summary>
        private long _ecid;

        /// <summary>
        /// Remaining bytes of the file being sent by TempCopyFileToDevice, counted down as each
        /// view is written.
        /// </summary>
        private static long FILE_SIZE;
        /// <summary>
        /// Reset to 0 by AsyncCopyFileFromDevice at the start of each call.
        /// </summary>
        private long bytesCopied;
        /// <summary>
        /// Reassigned by the reader thread in AsyncCopyFileFromDevice to a fresh array for each
        /// block, so a queued block is never written over.
        /// </summary>
        private byte[] copyBuffer;
        private AsyncState state;

        /// <summary>
        /// Split characters for FullPath; only forward slashes separate parts, so backslashes must
        /// be converted first by StandardPathToIPhonePath.
        /// </summary>
        private char[] path_separators = new char[] { '/' };
        private object lockObject = new object();

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Result of the last copy or directory creation: 0 for success and 1 when a device file
        /// could not be opened. Methods set it only on the branches they reach, so a call that
        /// returns early leaves the previous value in place.
        /// </summary>
        public int OpertingResult = 0;
        /// <summary>
        /// Set to true when the afc2 service starts, on either the secure or the plain start path.
        /// </summary>
        internal bool connectJailbreakedStatus;
        /// <summary>
        /// Last result code from the connect steps. WiredConn sets it to 10000 on success and to 0
        /// on some failures, while the pairing and session steps store the raw native result codes.
        /// </summary>
        public int ConnectResult = 0;
        /// <summary>
        /// Used by AsyncCopyFileFromDevice to encrypt each block while isBackupEncrypt is true; it
        /// must be assigned before such a copy runs.
        /// </summary>
        public ToolsHelper.BackupTools.AES_Tool AESTool = null;
        /// <summary>
        /// Cancel flag polled by the copy loops and their worker threads. AsyncCopyFileToDevice and
        /// CopyFileFromDevice set it back to false when they start, so it must be raised after a
        /// copy has begun.
        /// </summary>
        public bool isSkip;
        /// <summary>
        /// Parsed from ProductVersion by GetDeviceBaseInfo; it is null before that and when the
        /// version text cannot be parsed. WiredConn and SupportImportVoiceMemo compare against it.
        /// </summary>
        public Version Device_VERSION;
        /// <summary>
        /// Shared with the WaitForAFCRestart thread; QueryDeviceInfo creates it with Flag 0 and
        /// sets Flag to 1 when the query ends.
        /// </summary>
        public AsyncWaitData asyncWait;

        #endregion Public Fields

        #region Internal Constructors

        /// <summary>
        /// Only stores the handle and settings; no device call is made until InitDeviceConnect or
        /// another method connects.
        /// </summary>
        internal IPhone(IntPtr device, FileSystemAccess access,bool supportWifi)
        {
            _directory = "/";
            _access = access;
            DeviceHandle = device;
            IsSupportWifi = supportWifi;
        }

        #endregion Internal Constructors

        #region Properties

        /// <summary>
        /// Set by AMDeviceConnectOrCheck after a successful native connect and cleared by
        /// DeviceDisconnect after a successful disconnect.
        /// </summary>
        private bool IsAMDeviceConnect { get; set; }

        /// <summary>
        /// Set to true at the end of WirelessConn or WiredConn and to false by OnDisconnect and by
        /// failed wired connects. Many file methods return early while it is false.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Set by ConnectToDevice when connecting starts and cleared by InitDeviceConnect and by
        /// the connect paths when they finish.
        /// </summary>
        public bool IsConnecting { get; set; }

        public bool isRamdiskMode { get; set; }

        /// <summary>
        /// When true, AsyncCopyFileFromDevice writes AESTool-encrypted blocks instead of the plain
        /// data.
        /// </summary>
        public bool isBackupEncrypt { get; set; }

        public bool WifiState {
            get {
                // Every read runs a connection and session check and asks the device for its buddy
                // flags, so reading it is a device round trip, not a cached value.
                return GetWifiState();
            }
        }

        /// <summary>
        /// Polled by CopyFileFromDevice between blocks; setting it to true stops that copy. The
        /// method clears it when it starts.
        /// </summary>
        public bool CloseCopy { get; set; }

        public Dictionary<string, string> IPhoneProperty
        {
            get {
                // Returns the live cache, so callers see later FillDictionary updates.
                return _dic;
            }
            set {
                // Replacing the dictionary moves later FillDictionary writes and CalculateUdid
                // lookups to the new object.
                _dic = value;
            }
        }

        public bool SupportWifi
        {
            get
            {
                // False until GetDeviceProperty has run, which QueryDeviceInfo triggers.
                return _supportWifi;
            }
        }
        public bool AirSync
        {
            get {
                // False until GetDeviceProperty has run.
                return _airSync;
            }
        }

        /// <summary>
        /// connect type
        /// </summary>
        public ConnetTypeEnum ConnectType {
            get {
                // Casts the stored interface type straight to the enum; 2 is the value
                // ConnectToDevice treats as Wi-Fi.
                return (ConnetTypeEnum)_connectType;
            }
        }
        /// <summary>
        /// Gets the device handle provided by Apple's library
        /// </summary>
        public IntPtr DeviceHandle { get; private set; }

        /// <summary>
        /// Gets or sets the jailbroken device used for manipulating
        /// </summary>
        public IPhone JailbreakIPhone { get; set; }

        /// <summary>
        /// Gets or sets the trace level on the IPhone class
        /// </summary>
        public TraceLevel TraceLevel
        {
            get {
                return _traceLevel;
            }
            set {
                _traceLevel = value;
            }
        }


        /// <summary>
        /// Gets or sets the handle to the open AFC connection
        /// </summary>
        public IntPtr AFCHandle
        {
            get {
                // Setting it replaces the connection that this instance's file methods use while
                // IsAppAFCHandle is false.
                return _afcHandle;
            }
            set {
                _afcHandle = value;
            }
        }

        public IntPtr AppAFCHandle
        {
            get {
                // Setting it replaces the connection that file methods use while IsAppAFCHandle is
                // true.
                return _appafcHandle;
            }
            set {
                _appafcHandle = value;
            }
        }

        /// <summary>
        /// True from a successful AppConnection until CloseAppConnection; CreateDirectory, Rename,
        /// DeleteFile and DeleteFolder read it to choose their handle.
        /// </summary>
        public bool IsAppAFCHandle { get; set; } = false;

        /// <summary>
        /// Gets the product version
        /// </summary>
        public string ProductVersion
        {
            get {
                // Filled by GetGAProperty, GetDeviceBaseInfo and GetDeviceProperty from the
                // ProductVersion lockdown value; null until one of them runs.
                return _productVersion;
            }
        }

        /// <summary>
        /// Gets the Firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get {
                // Filled by GetDeviceBaseInfo and GetDeviceProperty.
                return _firmwareVersion;
            }
        }

        /// <summary>
        /// Gets the device UUID
        /// </summary>
        public string DeviceId
        {
            get {
                // Comes from the device identifier string, or from UniqueDeviceID when that string
                // is empty; CalculateUdid can derive a 40-character form from it.
                return _uuid;
            }
        }

        /// <summary>
        /// Gets the ProductType
        /// </summary>
        public string ProductType
        {
            get {
                // Filled only by GetGAProperty; GetDeviceBaseInfo writes its ProductType value
                // into the cache dictionary instead of this field.
                return _productType;
            }
        }

        /// <summary>
        /// Gets the serial number
        /// </summary>
        public string SerialNumber
        {
            get {
                // Filled by GetDeviceBaseInfo with NUL characters removed, and later by
                // GetDeviceProperty without that cleanup.
                return _serialNumber;
            }
        }

        private DeviceInfo _deviceInfo;

        /// <summary>
        /// Created once on first access, with this instance passed in; later reads return the same
        /// object.
        /// </summary>
        public DeviceInfo DeviceInfo { get { return _deviceInfo ?? (_deviceInfo = new DeviceInfo(this)); } }

        public Int64 ECID
        {
            get {
                return _ecid;
            }
        }

        public bool IsInputPass
        {
            get {
                // Set to false on the passcode and driver failures during pairing and AFC start,
                // and to true on the passcode failure in OpenAFCService.
                return _isInputPass;
            }
            set {
                _isInputPass = value;
            }
        }
        /// <summary>
        /// com.apple.mobile.lockdown StartSession
        /// </summary>
        public bool IsAMDeviceStartSession
        {
            get {
                // Managed by AMDeviceStartSession and DeviceStopSessionWithoutLock; setting it by
                // hand makes those methods believe a session is open or closed when it may not be.
                return _isAMDeviceStartSession;
            }
            set {
                _isAMDeviceStartSession = value;
            }
        }

        /// <summary>
        /// Is device enabled for backup password
        /// </summary>
        public bool IsPasswordProtection {
            get {
                // Updated only by GetDeviceDetailedDatas and GetDeviceInfo from the
                // PasswordProtected value; false until one of them runs.
                return _isPasswordProtection;
            }
        }

        /// <summary>
        /// Is support import voice memo
        /// </summary>
        public bool SupportImportVoiceMemo {
            // Device_VERSION must have been set by GetDeviceBaseInfo first. For example, a device
            // at 14.8 gives true and one at 15.1 gives false.
            get
            {
                // Voice memo import is offered only below iOS 15.
                return (Device_VERSION < new Version(15, 0, 0));
            }
        }

        #endregion Properties

        #region  application

        /// <summary>
        /// Reads the DeletedApplications value from the "com.apple.iTunes" domain through lockdown,
        /// serialises it to XML and parses it back into managed objects. Returns null when
        /// connecting fails, when the session fails, when the value is not an array, or on an
        /// exception. No path stops the session or disconnects, so both stay open for later calls.
        /// </summary>
        public List<object> GetDeletedApplications()
        {
            List<object> Ret = null;
            if (AMDeviceConnectOrCheck() == 0)
            {
                if (AMDeviceStartSession() == 0)
                {
                    string localapp = "com.apple.iTunes";
                    IntPtr maintext = IntPtr.Zero;
                    try
                    {
                        // CF strings for the domain and key; both must be non-zero before the
                        // value is requested.
                        IntPtr maindomain = AppleMobileDeviceAPI.StringToCFString(localapp);
                        IntPtr deletedkey = AppleMobileDeviceAPI.StringToCFString("DeletedApplications");
                        if (deletedkey != IntPtr.Zero && maindomain != IntPtr.Zero)
                        {
                            // Returns the CF value stored under the key in that domain, or zero
                            // when the device has none.
                            maintext = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, maindomain, deletedkey);
                            // Serialises the value to XML property-list data; when nothing comes
                            // back, the length and pointer below stay at zero.
                            IntPtr xmlpathrowtext = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, maintext);
                            int nBytes = 0;
                            IntPtr bytePtrRow = IntPtr.Zero;
                            if (xmlpathrowtext != IntPtr.Zero)
                            {
                                nBytes = AppleMobileDeviceAPI.CFDataGetLength(xmlpathrowtext);
                                bytePtrRow = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlpathrowtext);
                            }



                            // When conversion fails, an empty array is parsed.
                            Byte[] RowBytes = new byte[nBytes];

                            if (bytePtrRow != IntPtr.Zero)
                            {
                                // Copies the native bytes one at a time into the managed array.
                                for (int i = 0; i < nBytes; ++i)
                                {
                                    byte currentByte = Marshal.ReadByte(bytePtrRow, i);
                                    RowBytes[i] = currentByte;
                                }
                            }

                            // Parses the XML bytes with the shared plist reader; a root that is
                            // not an array gives null through the cast below.
                            object MobileAPPInfo = ToolsHelper.Plist.PListReadWrite.readPlist(RowBytes);

                            if (MobileAPPInfo != null)
                            {
                                Ret = MobileAPPInfo as List<object>;
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the native calls or the parser are logged, and the
                        // method returns null.
                        Log.WriteInfo("get deleted application ex:" + ex.Message);
                    }
                }
                else
                {
                    Log.WriteInfo("get deleted application open session failed");
                }
            }


            // Null means no result; an empty list means the device returned an empty array.
            return Ret;
        }



        /// <summary>
        /// Lists installed applications through the installation lookup and returns the result as
        /// XML bytes with NUL bytes turned into spaces. Null means the main connection is down or
        /// the connect or session step failed; an empty array means the lookup produced nothing to
        /// serialise. The session and connection stay open on success.
        /// </summary>
        public byte[] GetApplicationContent(bool IsAppData)
        {
            // Unlike the other lookup methods, this overload requires the main AFC connection to
            // be up first.
            if (!IsConnected)
                return null;

            if (AMDeviceConnectOrCheck() != 0)
            {
                // A connect failure disconnects and returns null.
                DeviceDisconnect();
                return null;
            }
            if (AMDeviceStartSession() != 0)
            {
                // A session failure stops any session and disconnects before returning null.
                DeviceStopSession();
                DeviceDisconnect();
                return null;
            }

            // Options dictionary passed to the lookup; its contents depend on the flag.
            IntPtr newMobInstproxyOptions = IntPtr.Zero;

            // The flag chooses system apps; when false, user apps are listed with the chosen
            // attributes.
            if (IsAppData)
            {
                IntPtr appTypeKey = AppleMobileDeviceAPI.StringToCFString("ApplicationType");
                IntPtr appTypeValue = AppleMobileDeviceAPI.StringToCFString("System");
                // A one-entry immutable dictionary with no callbacks; no ReturnAttributes entry is
                // added in this branch, so only the type filter is sent.
                newMobInstproxyOptions = AppleMobileDeviceAPI.CFDictionaryCreate(IntPtr.Zero, ref appTypeKey, ref appTypeValue, 1, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                IntPtr key = AppleMobileDeviceAPI.StringToCFString("ApplicationType");
                IntPtr value = AppleMobileDeviceAPI.StringToCFString("User");
                unsafe
                {
                    // Standard CF type callbacks make the dictionary retain and release its keys
                    // and values.
                    var keysCallBacks = GetkCFTypeDictionaryKeyCallBacks();
                    var valueCallBacks = GetkCFTypeDictionaryValueCallBacks();
                    // Mutable dictionary, so that both ApplicationType and ReturnAttributes can be
                    // set on it.
                    var newMobInstproxyMutableOptions = AppleMobileDeviceAPI.CFDictionaryCreateMutable(0, 0, keysCallBacks, valueCallBacks);
                    AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)key, (void*)value);


                    IntPtr arr = IntPtr.Zero;
                    // Only these attributes are asked for in user-app lookups. "StaticDiskUsage"
                    // is listed twice.
                    string[] strArray = new string[] { "CFBundleIdentifier", "CFBundleDisplayName", "CFBundleVersion", "CFBundleShortVersionString","iTunesMetadata" ,"StaticDiskUsage" ,"CFBundleName" ,"MinimumOSVersion" ,"UIFileSharingEnabled", "StaticDiskUsage","Entitlements" , "SignerIdentity","CFBundleDocumentTypes"};
                    IntPtr[] appTypeKey = new IntPtr[strArray.Length];
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        // Each attribute name becomes a CF string for the array.
                        appTypeKey[i] = AppleMobileDeviceAPI.StringToCFString(strArray[i]);
                    }
                    // Array of the attribute names, used as the ReturnAttributes value.
                    arr = AppleMobileDeviceAPI.CFArrayCreate(IntPtr.Zero, appTypeKey, appTypeKey.Length, arr);
                    AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)AppleMobileDeviceAPI.StringToCFString("ReturnAttributes"), (void*)arr);

                    // The unmanaged pointer is carried as an IntPtr to the lookup call.
                    newMobInstproxyOptions = (IntPtr)newMobInstproxyMutableOptions;
                }
            }

            IntPtr lookupResult = IntPtr.Zero;
            // The lookup result code is not checked; on failure lookupResult stays zero and the
            // method ends with an empty array.
            AppleMobileDeviceAPI.AMDeviceLookupApplications(DeviceHandle, newMobInstproxyOptions, ref lookupResult);

            // Serialises the lookup dictionary to XML data so the managed plist reader can parse
            // it later.
            IntPtr xmlData = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, lookupResult);

            int length = 0;

            IntPtr NewBytePtr = IntPtr.Zero;
            if (xmlData != IntPtr.Zero)
            {
                // Length and pointer are read only when serialisation produced data.
                length = AppleMobileDeviceAPI.CFDataGetLength(xmlData);
                NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlData);
            }

            // Sized to the XML length, or to zero when nothing was produced.
            Byte[] xmlinfobytes = new Byte[length];

            if (NewBytePtr != IntPtr.Zero)
            {
                Byte currentByte = 0;
                for (int i = 0; i < length; i++)
                {
                    currentByte = Marshal.ReadByte(NewBytePtr, i);
                    // NUL bytes in the XML are replaced with spaces, so the byte count stays the
                    // same and string conversion downstream does not stop early.
                    xmlinfobytes[i] = (currentByte == 0) ? Convert.ToByte(' ') : currentByte;
                }
            }
            // The session and connection stay open for the next call.
            return xmlinfobytes;
        }

        /// <summary>
        /// Same user-app lookup as the user branch of the bool overload, but only the bundle
        /// identifier and DynamicDiskUsage are asked for. It does not check IsConnected; null means
        /// the connect or session step failed, and an empty array means nothing was returned.
        /// </summary>
        public byte[] GetApplicationDocumentSize()
        {
            if (AMDeviceConnectOrCheck() != 0)
            {
                DeviceDisconnect();
                return null;
            }
            if (AMDeviceStartSession() != 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return null;
            }

            IntPtr newMobInstproxyOptions = IntPtr.Zero;
            IntPtr key = AppleMobileDeviceAPI.StringToCFString("ApplicationType");
            IntPtr value = AppleMobileDeviceAPI.StringToCFString("User");

            unsafe
            {
                var keysCallBacks = GetkCFTypeDictionaryKeyCallBacks();
                var valueCallBacks = GetkCFTypeDictionaryValueCallBacks();
                var newMobInstproxyMutableOptions = AppleMobileDeviceAPI.CFDictionaryCreateMutable(0, 0, keysCallBacks, valueCallBacks);
                AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)key, (void*)value);

                IntPtr arr = IntPtr.Zero;
                // The attribute list; each app in the result carries these two keys when the
                // device provides them.
                string[] strArray = new string[] { "CFBundleIdentifier", "DynamicDiskUsage" };
                IntPtr[] appTypeKey = new IntPtr[strArray.Length];
                for (int i = 0; i < strArray.Length; i++)
                {
                    appTypeKey[i] = AppleMobileDeviceAPI.StringToCFString(strArray[i]);
                }
                arr = AppleMobileDeviceAPI.CFArrayCreate(IntPtr.Zero, appTypeKey, appTypeKey.Length, arr);
                AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)AppleMobileDeviceAPI.StringToCFString("ReturnAttributes"), (void*)arr);

                newMobInstproxyOptions = (IntPtr)newMobInstproxyMutableOptions;
            }

            IntPtr lookupResult = IntPtr.Zero;
            // The lookup result code is not checked; a failure yields an empty array.
            AppleMobileDeviceAPI.AMDeviceLookupApplications(DeviceHandle, newMobInstproxyOptions, ref lookupResult);

            IntPtr xmlData = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, lookupResult);

            int length = 0;

            IntPtr NewBytePtr = IntPtr.Zero;
            if (xmlData != IntPtr.Zero)
            {
                length = AppleMobileDeviceAPI.CFDataGetLength(xmlData);
                NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlData);
            }

            Byte[] xmlinfobytes = new Byte[length];

            if (NewBytePtr != IntPtr.Zero)
            {
                Byte currentByte = 0;
                for (int i = 0; i < length; i++)
                {
                    currentByte = Marshal.ReadByte(NewBytePtr, i);
                    // NUL bytes become spaces here too, as in the other lookups, so the array
                    // length equals the XML length.
                    xmlinfobytes[i] = (currentByte == 0) ? Convert.ToByte(' ') : currentByte;
                }
            }
            return xmlinfobytes;
        }

        //get app info
        public byte[] GetApplicationContent()
        {
            // Looks up applications with no options at all, so no type filter and no attribute
            // list are sent. Null means the connect or session step failed.
            if (AMDeviceConnectOrCheck() != 0)
            {
                DeviceDisconnect();
                return null;
            }
            if (AMDeviceStartSession() != 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return null;
            }

            IntPtr newMobInstproxyOptions = IntPtr.Zero;
            IntPtr lookupResult = IntPtr.Zero;

            // A zero options pointer is passed to the lookup.
            AppleMobileDeviceAPI.AMDeviceLookupApplications(DeviceHandle, newMobInstproxyOptions, ref lookupResult);
            IntPtr xmlresult = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, lookupResult);

            int length = 0;
            IntPtr NewBytePtr = IntPtr.Zero;
            if (xmlresult != IntPtr.Zero)
            {
                length = AppleMobileDeviceAPI.CFDataGetLength(xmlresult);
                NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlresult);
            }
            Byte[] xmlinfobytes = new Byte[length];
            if (NewBytePtr != IntPtr.Zero)
            {
                Byte currentByte = 0;
                for (int i = 0; i < length; i++)
                {
                    currentByte = Marshal.ReadByte(NewBytePtr, i);
                    // NUL bytes become spaces, keeping the array length equal to the XML length.
                    xmlinfobytes[i] = (currentByte == 0) ? Convert.ToByte(' ') : currentByte;
                }
            }
            return xmlinfobytes;
        }

        //获取所有 软件用户路径
        List<string> GetApplicationRootPath(string AppKey)
        {
            // Opens the app's house-arrest AFC connection and closes it again before returning. A
            // null result means the connection could not be opened.
            if (!AppConnection(AppKey))
                return null;
            // Reset so a stale handle from an earlier listing is not read.
            lpDirectory = IntPtr.Zero;
            if (IsConnected)
                AppleMobileDeviceAPI.AFCDirectoryOpen(_appafcHandle, "/", ref lpDirectory);
            string buffer = null;
            // The first read fills buffer with the first entry name; a null name ends the loop.
            AppleMobileDeviceAPI.AFCDirectoryRead(_appafcHandle, lpDirectory, ref buffer);
            List<string> ret = new List<string>();
            while (buffer != null)
            {
                // The "." and ".." entries are left out, so the list holds only the real names in
                // the app's container root.
                if (buffer != "." && buffer != "..")
                {
                     ret.Add(buffer);
                }
                // Each read replaces buffer; read errors are not checked, and the loop ends once
                // the name is null.
                AppleMobileDeviceAPI.AFCDirectoryRead( _appafcHandle, lpDirectory, ref buffer);
            }
            AppleMobileDeviceAPI.AFCDirectoryClose(_appafcHandle, lpDirectory);
            // Closing the app connection clears IsAppAFCHandle, so later file methods go back to
            // the main connection.
            CloseAppConnection();
            return ret;
        }

        /// <summary>
        /// Lists AppPath inside the app's container and gives the .app entry the bytes of the first
        /// artwork file found there. Returns null when the app connection fails or the path does
        /// not exist; in every case past the connection the app connection is closed before
        /// returning.
        /// </summary>
        public List<IPhoneFileInfo> GetAppDirectory(string AppKey, string AppPath)
        {
            if (!AppConnection(AppKey))
                return null;
            List<IPhoneFileInfo> filelist = null;
            // The existence check runs while IsAppAFCHandle is true, so the path is looked up
            // through the app connection.
            if (ItemExists(AppPath))
            {
                filelist = GetItemsInDirectory(AppPath, DirectoryItems.All);
                if (filelist != null && filelist.Count > 0)
                {
                    byte[] IconBytes = null;
                    // The first entry whose name contains "artwork" is used as the icon and
                    // attached to the .app entry.
                    var ImgFileInfo = filelist.Find(p => p.Name.ToLower().Contains("artwork"));
                    if (ImgFileInfo != null)
                    {
                        // The icon path is read relative to the container root, with a leading "/"
                        // added.
                        IconBytes = ExportAppIconImg("/" + ImgFileInfo.Path);
                    }
                    // Only the first entry ending in ".app" gets the icon; when there is none the
                    // icon bytes are dropped.
                    var AppDocInfo = filelist.Find(p => p.Name.ToLower().EndsWith(".app"));
                    if (AppDocInfo != null)
                    {
                        AppDocInfo.Icon = IconBytes;
                    }
                }
            }
            // The app connection is closed before returning, so the list refers to paths that can
            // only be read again after a new AppConnection.
            CloseAppConnection();
            return filelist;
        }



        /// <summary>
        /// This overload leaves the app connection open; the caller must call CloseAppConnection.
        /// </summary>
        public List<IPhoneFileInfo> GetiPhoneAppDirectory(string AppKey, string AppPath)
        {
            // Returns null when the app connection fails, leaving nothing open from this call.
            if (!AppConnection(AppKey))
                return null;

            List<IPhoneFileInfo> filelist = null;
            // The folder is listed only when the path exists; otherwise null is returned with the
            // app connection still open, so the caller must still call CloseAppConnection.
            if (ItemExists(AppPath))
            {
                filelist = GetItemsInDirectory(AppPath, DirectoryItems.All);
            }
            return filelist;
        }

        //获取 应用程序信息路径
        public string GetFullPath(string path)
        {
            // Converts backslashes and resolves against the base folder; for example "Logs\\A"
            // becomes "/Logs/A" and "" becomes "/".
            path = StandardPathToIPhonePath(path);
            path = FullPath(_directory, path);
            return path;
        }

        //获取 lpDirectory
        public IntPtr GetDirectoryHandle(string full_path)
        {
            // Local handle; it shadows the field of the same name.
            IntPtr lpDirectory;
            lpDirectory = new IntPtr();

            // Stays 0 when the device is not connected, so in that case the open is skipped and
            // the zero handle from the constructor is returned.
            Int64 error = 0;
            try
            {
                if (IsConnected)
                    error = AppleMobileDeviceAPI.AFCDirectoryOpen(_afcHandle, full_path, ref lpDirectory);
            }
            catch (Exception)
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, lpDirectory);
            }
            if (_traceLevel == TraceLevel.All)
                Log.WriteInfo(string.Format("AFCDirectoryOpen: ({0}): {1}", full_path, error));
            // A failed open returns a zero handle, so callers test for zero before reading.
            if (error != 0)
                return IntPtr.Zero;
            return lpDirectory;
        }

        //获取 目录string
        public string GetDirectoryBuffer(string full_path, IntPtr directoryHandle)
        {
            // A null buffer means the directory has no more entries.
            string buffer = null;
            // Reads the next entry name on the main AFC connection; the caller must pass a handle
            // from GetDirectoryHandle.
            Int64 error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, directoryHandle, ref buffer);
            if (_traceLevel == TraceLevel.All)
                Log.WriteInfo(string.Format("AFCDirectoryRead: ({0}): {1}", full_path, error));
            return buffer;
        }

        //获取 ipad app 信息路径
        public IPhoneFileInfo GetItemsInDirectoryInfo(string full_path, IntPtr directoryHandle, string buffer)
        {
            // Joins the directory path and the entry name through FullPath and looks up that
            // item's info; the handle argument is not used.
            return IPhoneFile.GetFileInfo(this, FullPath(full_path, buffer));
        }

        // 读取目录string/
        public string ReadBuffer(IntPtr directoryHandle, string buffer, string full_path)
        {
            // Reads one more entry; null is returned both on a read error and at the end of the
            // listing, and the trace line is written only on success.
            long error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, directoryHandle, ref buffer);
            if (error != 0)
                return null;
            if (_traceLevel == TraceLevel.All)
                Log.WriteInfo(string.Format("AFCDirectoryRead: ({0}): {1}", full_path, error));
            return buffer;
        }

        // 关闭目录
        public void CloseDirectory(IntPtr directoryHandle)
        {
            // Must be called once for each non-zero handle from GetDirectoryHandle.
            AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, directoryHandle);
        }
        #endregion

        /// <summary>
        /// 获取 设备 app 图像路径
        /// </summary>
        /// <returns></returns>
        public Byte[] GetDeviceAppIcon()
        {
            // Path to the artwork file at the root of the connection currently in use.
            string artworkPath = "/iTunesArtwork";
            byte[] iconbytes = null;
            // Returns null when the file does not exist.
            if (ItemExists(artworkPath))
            {
                using (IPhoneFile _file = new IPhoneFile(this, artworkPath, OpenMode.Read))
                {
                    // The array is sized to the reported length and filled with one read call.
                    iconbytes = new Byte[_file.Length];
                    _file.Read(iconbytes, 0, iconbytes.Length);
                }
            }
            return iconbytes;
        }

        #region CrashLog
        /// <summary>
        /// 打开与 crashlog 的连接
        /// </summary>
        /// <returns></returns>
        public IntPtr OpenCrashLogConnect()
        {
            // Returns the AFC connection for crash logs, or zero when connecting, the session or
            // the service fails. When only the AFC open fails, the field may still hold a value
            // that is returned.
            if (AMDeviceConnectOrCheck() != 0)
            {
                // Nothing has been opened yet, so nothing is undone here.
                return IntPtr.Zero;
            }
            // A failed session start disconnects before returning zero.
            if (AMDeviceStartSession() != 0)
            {
                DeviceDisconnect();
                return IntPtr.Zero;
            }
            // Service connection for the crash-report copy service.
            IntPtr socketid = IntPtr.Zero;
            // Starts the service with the plain, non-secure start call.
            if (0 != AppleMobileDeviceAPI.AMDeviceStartService(DeviceHandle, "com.apple.crashreportcopymobile", ref socketid, IntPtr.Zero))
            {
                DeviceStopSession();
                DeviceDisconnect();
                return IntPtr.Zero;
            }
            // Opens an AFC connection on that service into the shared crash-log field.
            var SocketStatus = AppleMobileDeviceAPI.AFCConnectionOpen(socketid, 0, ref _afcConnection);
            if (SocketStatus != 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
            }
            // The caller passes this handle to the crash-log read, info and delete methods and
            // finally to CloseCrashLogConnect.
            return _afcConnection;
        }

        /// <summary>
        /// 关闭 与 crashlog的连接
        /// </summary>
        /// <param name="afcconn">OpenCrashLogConnect 返回的 结果</param>
        public void CloseCrashLogConnect(IntPtr afcconn)
        {
            // The stored connection is closed instead of the argument, and the session and device
            // connection are closed as well.
            try
            {
                // Zero means no crash-log connection was opened.
                if (_afcConnection != IntPtr.Zero)
                {
                    AppleMobileDeviceAPI.AFCConnectionClose(_afcConnection);
                }
                // The session and device connection opened by OpenCrashLogConnect are closed too,
                // so the next device call reconnects.
                DeviceStopSession();
                DeviceDisconnect();
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown.
                Log.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// 读取 设备 crashlog文件（文件）
        /// </summary>
        /// <param name="afcConn">OpenCrashLogConnect 返回的 结果</param>
        /// <returns></returns>
        public List<string> ReadDeviceCrashLog(IntPtr afcConn)
        {
            // Paths of the top-level entries, each with a leading "/".
            List<string> childfolders = new List<string>();
            IntPtr directoryDescriptor = IntPtr.Zero;
            // A failed open returns null without anything to close.
            if (AppleMobileDeviceAPI.AFCDirectoryOpen(afcConn, "/", ref directoryDescriptor) != 0)
            {
                return null;
            }
            string item = null;
            // A failed first read closes the directory and returns null instead of an empty list.
            if (AppleMobileDeviceAPI.AFCDirectoryRead(afcConn, directoryDescriptor, ref item) != 0)
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(afcConn, directoryDescriptor);
                return null;
            }
            // Loops until a read gives a null name; errors on later reads are not checked.
            while (item != null)
            {
                if (item != "." && item != "..")
                {
                    // Entries are returned as root paths; an entry named "a" becomes "/a".
                    string filepath = "/" + item;
                    childfolders.Add(filepath);
                }
                AppleMobileDeviceAPI.AFCDirectoryRead(afcConn, directoryDescriptor, ref item);
            }
            // The directory is closed on the normal path.
            AppleMobileDeviceAPI.AFCDirectoryClose(afcConn, directoryDescriptor);

            return childfolders;
        }

        /// <summary>
        /// 读取 设备 crashlog文件
        /// </summary>
        /// <param name="afcConn">OpenCrashLogConnect 返回的 结果</param>
        /// <param name="filePath">路径</param>
        /// <returns></returns>
        public List<string> ReadChildDirectory(IntPtr afcConn, string filePath)
        {
            List<string> childfolders = new List<string>();
            IntPtr directoryDescriptor = IntPtr.Zero;
            // GetFullPath turns backslashes into slashes and makes the path absolute, so a
            // relative folder name works here.
            filePath = GetFullPath(filePath);
            if (String.IsNullOrEmpty(filePath))
            {
                return null;
            }
            // Null when the folder cannot be opened on the crash-log connection.
            if (AppleMobileDeviceAPI.AFCDirectoryOpen(afcConn, filePath, ref directoryDescriptor) != 0)
            {
                return null;
            }
            string item = null;
            if (AppleMobileDeviceAPI.AFCDirectoryRead(afcConn, directoryDescriptor, ref item) != 0)
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(afcConn, directoryDescriptor);
                return null;
            }
            while (item != null)
            {
                if (item != "." && item != "..")
                {
                    // Children are built by plain concatenation, so "/Logs" and entry "a" give
                    // "/Logs/a".
                    string filepath = filePath + "/" + item;
                    childfolders.Add(filepath);
                }
                AppleMobileDeviceAPI.AFCDirectoryRead(afcConn, directoryDescriptor, ref item);
            }
            AppleMobileDeviceAPI.AFCDirectoryClose(afcConn, directoryDescriptor);

            return childfolders;
        }

        /// <summary>
        /// 读取 设备 crashlog文件
        /// </summary>
        /// <param name="afcconn">OpenCrashLogConnect 返回的 结果</param>
        /// <param name="path">全路径</param>
        /// <returns></returns>
        public IPhoneFileInfo GetCrashLogFileInfo(IntPtr afcconn, string path)
        {
            IPhoneFileInfo info = new IPhoneFileInfo();
            try
            {
                info = new IPhoneFileInfo();
                info.Path = path;
                info.Name = System.IO.Path.GetFileName(path);
                IntPtr crashlogFileHandle = new IntPtr();
                // Returns null when the path cannot be statted, and a partly filled info object
                // when parsing throws.
                if (AppleMobileDeviceAPI.AFCFileInfoOpen(afcconn, path, ref crashlogFileHandle, 2000.0D) != 0)
                {
                    return null;
                }
                else
                {
                    // The info handle's key and value pairs are read into a dictionary of strings.
                    Dictionary<string, string> fileinfodic = AppleMobileDeviceAPI.ReadDictionary(crashlogFileHandle);
                    if (fileinfodic.ContainsKey("st_size"))
                    {
                        // Int64.Parse throws on a non-numeric size, which the catch below turns
                        // into a logged error.
                        info.Size = Int64.Parse(fileinfodic["st_size"]);
                    }
                    if (fileinfodic.ContainsKey("st_birthtime"))
                    {
                        // Birth and modification times are stored as the raw numbers the device
                        // reports.
                        info.BirthTime = Int64.Parse(fileinfodic["st_birthtime"]);
                    }
                    if (fileinfodic.ContainsKey("st_mtime"))
                    {
                        info.LastEdited = Int64.Parse(fileinfodic["st_mtime"]);
                    }

                    if (fileinfodic.ContainsKey("st_ifmt"))
                    {
                        // The st_ifmt text chooses the file type; an unknown text leaves the type
                        // at its default.
                        string typestart = fileinfodic["st_ifmt"];
                        switch (typestart)
                        {
                            case "S_IFDIR":
                                info.Type = FileType.Folder;
                                break;
                            case "S_IFREG":
                                info.Type = FileType.File;
                                break;
                            case "S_IFBLK":
                                info.Type = FileType.BlockDevice;
                                break;
                            case "S_IFCHR":
                                info.Type = FileType.CharDevice;
                                break;
                            case "S_IFIFO":
                                info.Type = FileType.FIFO;
                                break;
                            case "S_IFLNK":
                                info.Type = FileType.Link;
                                // A link is reported as a folder when it can be opened as a
                                // directory.
                                if (IsConnected)
                                {
                                    IntPtr isfolder = new IntPtr();
                                    // A link that can be opened as a directory is reported as a
                                    // folder, and the test handle is closed at once.
                                    if (AppleMobileDeviceAPI.AFCDirectoryOpen(afcconn, path, ref isfolder) == 0)
                                    {
                                        info.Type = FileType.Folder;
                                        AppleMobileDeviceAPI.AFCDirectoryClose(afcconn, isfolder);
                                    }
                                }
                                break;
                            case "S_IFMT":
                                info.Type = FileType.FileMask;
                                break;
                            case "S_IFSOCK":
                                info.Type = FileType.Socket;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the partly filled info object is returned.
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return info;
        }

        /// <summary>
        /// 删除设备 crashlog 文件
        /// </summary>
        /// <param name="afcconn">OpenCrashLogConnect 返回的 结果</param>
        /// <param name="path"></param>
        /// <returns></returns>
        public void DeleteCrashLogFile(IntPtr afcconn, string path)
        {
            try
            {
                // Only backslashes are converted; the path is not made absolute, so callers pass
                // the full paths returned by the crash-log read methods.
                string full_path = StandardPathToIPhonePath(path);
                // The remove result is only traced at level All and never returned, so callers
                // cannot tell a failed delete from a successful one.
                Int64 error = AppleMobileDeviceAPI.AFCRemovePath(afcconn, full_path);
                if (_traceLevel == TraceLevel.All)
                {
                    Trace.WriteLine(string.Format("AFCRemovePath: ({0}): {1}", full_path, error), TraceCategory);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 从 设备上 复制文件到 电脑
        /// </summary>
        /// <param name="afcconn">OpenCrashLogConnect 返回的 结果</param>
        /// <param name="path"></param>
        /// <returns></returns>
        public void CopyCrashLogFileFromDevice(IntPtr afcconn, string path)
        {
            
        }
        #endregion

        #region software App
        public bool? CheckAppDirExsit(string AppKey, string AppPath)
        {
            // Null means the app connection failed, false means the path was not found in the
            // container.
            if (!AppConnection(AppKey))
                return null;
            bool? returnCode = ItemExists(AppPath);
            // The app connection is closed before the result is returned.
            CloseAppConnection();
            return returnCode;
        }

        //创建AppIconCache目录
        public bool? CreateAppDir(string AppKey, string AppPath)
        {
            // Null when the app connection failed; otherwise the CreateDirectory result, made in
            // the app's container while the flag is set.
            if (!AppConnection(AppKey))
                return null;
            bool? returnCode = CreateDirectory(AppPath);
            CloseAppConnection();
            return returnCode;
        }

        //获取软件的显示名称和库
        public AppRootPath GetApplicationRootInfo(string AppKey)
        {
            // Null when the container root could not be listed or is empty.
            AppRootPath arootPath = null;
            // Root listing of the app's container; the listing call opens and closes the app
            // connection itself.
            List<string> appPathList = GetApplicationRootPath(AppKey);
            if (appPathList != null && appPathList.Count > 0)
            {
                arootPath = new AppRootPath();
                foreach (var appPath in appPathList)
                {
                    if (appPath != null)
                    {
                        // Matching is case-insensitive. Later matches overwrite earlier ones, and
                        // one name can fill more than one field; for example "iTunesArtwork.plist"
                        // sets both AppArtwork and AppPlist.
                        string appPathTmp = appPath.ToLower();
                        if (appPathTmp.EndsWith(".app"))
                        {
                            arootPath.AppName = appPath;
                        }
                        if (appPathTmp.Contains("artwork"))
                        {
                            arootPath.AppArtwork = appPath;
                        }
                        if (appPathTmp.EndsWith(".plist"))
                        {
                            arootPath.AppPlist = appPath;
                        }
                    }
                }
            }
            return arootPath;
        }

        //导出软件文件
        public void ExportAppFileToPc(string AppKey, string sourceFileName, string targetFileName)
        {
            // Nothing is copied when the app connection cannot be opened.
            if (!AppConnection(AppKey))
                return;
            // Copies from the app's container to the local path; CopyFileFromDevice requires
            // IsConnected and opens the file through this instance.
            CopyFileFromDevice(sourceFileName, targetFileName);
            CloseAppConnection();
        }

        //导出软件图标
        public byte[] GetApplicationIcon(string AppKey, string AppIcon)
        {
            // Null when the app connection fails or the icon name is empty.
            byte[] result = null;
            if (!AppConnection(AppKey))
                return null;
            // An empty icon name returns null, but the connection is still opened and closed.
            if (!String.IsNullOrEmpty(AppIcon))
            {
                // The icon name is relative to the container root.
                AppIcon = "/" + AppIcon;
                result = ExportAppIconImg(AppIcon);
            }
            CloseAppConnection();
            return result;
        }

        //获取软件的（appleid，purchase date）信息
        public AppPlistInfo GetAppPlistInfo(string AppKey, string AppPlist)
        {
            // Returns null only when the app connection fails; otherwise an info object that stays
            // empty when the plist is missing, empty or unreadable.
            AppPlistInfo appinfo = new AppPlistInfo();
            if (!AppConnection(AppKey))
                return null;
            if (!String.IsNullOrEmpty(AppPlist))
            {
                // The plist name is relative to the container root.
                string sourceFileName = "/" + AppPlist;
                byte[] data = null;
                long openstate = 0;
                // Opened in read-write mode; the data is read with one call sized to the reported
                // length.
                using (IPhoneFile iphonefile = new IPhoneFile(this, sourceFileName, OpenMode.ReadWrite))
                {
                    data = new byte[iphonefile.Length];
                    iphonefile.Read(data, 0, data.Length);
                    // The open state is kept so the check below can drop data from a failed open.
                    openstate = iphonefile.result;
                }
                // An open state of 10 is treated as unreadable, and the data is dropped.
                if (openstate == 10)
                {
                    data = null;
                }
                if (data != null && data.Length > 0)
                {
                    Dictionary<string, object> AppliationInfo = null;
                    try
                    {
                        // A root that is not a dictionary throws in the cast and is handled as no
                        // data.
                        AppliationInfo = (Dictionary<string, object>)ToolsHelper.Plist.PListReadWrite.readPlist(data);
                    }
                    catch (Exception)
                    {
                        AppliationInfo = null;
                    }
                    if (AppliationInfo != null)
                    {
                        // The account comes from downloadInfo when it is there; otherwise the
                        // top-level appleId is used. The purchase date falls back to the top level
                        // only when downloadInfo did not give one.
                        if (AppliationInfo.ContainsKey("com.apple.iTunesStore.downloadInfo"))
                        {
                            // The nested downloadInfo dictionary; a value of another type is
                            // skipped.
                            var dict_info = AppliationInfo["com.apple.iTunesStore.downloadInfo"] as Dictionary<string, object>;
                            if (dict_info != null)
                            {
                                if (dict_info.ContainsKey("accountInfo"))
                                {
                                    var dict_account = dict_info["accountInfo"] as Dictionary<string, object>;
                                    if (dict_account.ContainsKey("AppleID"))
                                    {
                                        appinfo.AppleID = dict_account["AppleID"].ToString();
                                    }
                                }

                                // The purchase date inside downloadInfo wins over the top-level
                                // one checked further down.
                                if (dict_info.ContainsKey("purchaseDate"))
                                {
                                    appinfo.PurchaseDate = dict_info["purchaseDate"].ToString();
                                }
                            }
                        }
                        else if (AppliationInfo.ContainsKey("appleId"))
                        {
                            appinfo.AppleID = AppliationInfo["appleId"].ToString();
                        }

                        if (string.IsNullOrEmpty(appinfo.PurchaseDate) && AppliationInfo.ContainsKey("purchaseDate"))
                        {
                            appinfo.PurchaseDate = AppliationInfo["purchaseDate"].ToString();
                        }

                        // When both key spellings exist, the lowercase one is applied last and
                        // wins.
                        if (AppliationInfo.ContainsKey("Copyright"))
                        {
                            appinfo.Copyright = AppliationInfo["Copyright"].ToString();
                        }
                        if (AppliationInfo.ContainsKey("copyright"))
                        {
                            appinfo.Copyright = AppliationInfo["copyright"].ToString();
                            //soft版权信息obj key是小写copyright
                        }
                    }
                }
            }
            // The connection is closed whether or not data was found.
            CloseAppConnection();
            return appinfo;
        }
       
        public Dictionary<string, object> AgentReadAppsInfo()
        {
            // Details are requested only when the proxy service reports its status as ready;
            // otherwise null is returned.
            AppInstallProxyService service = new AppInstallProxyService(this);
            if (service.AppInstallProxyStatus)
            {
                return service.GetAppDetailInfo();
            }
            return null;
        }

        //获取软件文档大小
        public long GetAppSize(string AppKey, string rootPath)
        {
            // Total that accumulates across the recursive walk below.
            long len = 0;
            // Returns -1 when the app connection fails, and 0 when the folder is empty.
            if (!AppConnection(AppKey))
                return -1;
            // The walk runs inside the app container while the app connection is open.
            GetAppSize(rootPath, ref len);
            // Example: a folder with files of 10 and 20 bytes and a subfolder holding one 5-byte
            // file gives 35.
            CloseAppConnection();
            return len;
        }
        void GetAppSize(string AppPath, ref long AppSize)
        {
            // A null listing, for example when the device is not connected, adds nothing.
            List<IPhoneFileInfo> filelist = GetItemsInDirectory(AppPath, DirectoryItems.All);
            if (filelist != null && filelist.Count > 0)
            {
                // Sizes of non-folder entries are added up, and each subfolder is walked
                // recursively into the same total.
                var FilesList = filelist.FindAll(p => p.Type != FileType.Folder);
                if (FilesList != null && FilesList.Count > 0)
                {
                    // Links and other non-folder types are counted by their reported size.
                    AppSize += FilesList.Select(item => item.Size).Sum();
                }
                var FolderList = filelist.FindAll(p => p.Type == FileType.Folder);
                if (FolderList != null && FolderList.Count > 0)
                {
                    foreach (var FolderItem in FolderList)
                    {
                        // Recursion uses the entry's own path, so the walk follows the real tree
                        // and adds into the same total.
                        GetAppSize(FolderItem.Path, ref AppSize);
                    }
                }
            }
        }

        //获取 图像数据
        byte[] ExportAppIconImg(string IconPath)
        {
            // Reads the whole file with one call sized to its reported length; the caller must
            // have the right connection open.
            byte[] bytes = null;
            using (IPhoneFile _file = new IPhoneFile(this, IconPath, OpenMode.Read))
            {
                bytes = new Byte[_file.Length];
                _file.Read(bytes, 0, bytes.Length);
            }
            return bytes;
        }

        //打开 fb 或者 other 客户段套接口
        public bool AppConnection(string AppKey)
        {
            // Each step undoes the earlier ones on failure, so a false result leaves no session or
            // connection open from this call.
            int AMDeviceSocketStatus = 0;
            // Connect step; an exception counts as failure status 1.
            try
            {
                AMDeviceSocketStatus = AMDeviceConnectOrCheck();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                AMDeviceSocketStatus = 1;
            }
            if (AMDeviceSocketStatus != 0)
            {
                // Nothing is open yet, so a connect failure only logs.
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} AMDeviceConnect Failed!", AppKey));
                return false;
            }
            
            try
            {
                // Session step; an exception counts as failure.
                AMDeviceSocketStatus = AMDeviceStartSession();
            }
            catch (Exception ex)
            {
                AMDeviceSocketStatus = 1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (AMDeviceSocketStatus != 0)
            {
                // A session failure disconnects before returning.
                DeviceDisconnect();
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} AMDevice StartSession Failed!", AppKey));
                return false;
            }

            IntPtr value = IntPtr.Zero;
            try
            {
                // The app key is passed to the house-arrest start as a CF string.
                value = AppleMobileDeviceAPI.StringToCFString(AppKey);
                // Cleared so a failed start does not leave an earlier service value behind.
                _socketid = IntPtr.Zero;
                // Opens the app's container service on the device; the resulting service
                // connection lands in _socketid.
                AMDeviceSocketStatus = AppleMobileDeviceAPI.AMDeviceStartHouseArrestService(DeviceHandle, value, IntPtr.Zero, ref _socketid, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                AMDeviceSocketStatus = 1;
            }
            if (AMDeviceSocketStatus != 0)
            {
                // A service failure stops the session and disconnects; the return codes of that
                // cleanup are not used.
                AMDeviceSocketStatus = DeviceStopSession();
                AMDeviceSocketStatus = DeviceDisconnect();
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} AMDevice StartHouseArrestService Failed!", AppKey));
                return false;
            }
            
            long AMDevicesConnectStatus = 0;
            try
            {
                // Opens an AFC connection on the house-arrest service into _appafcHandle.
                AMDevicesConnectStatus = AppleMobileDeviceAPI.AFCConnectionOpen(_socketid, 0, ref _appafcHandle);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                AMDevicesConnectStatus = 1;
            }
            if (AMDevicesConnectStatus != 0)
            {
                // A handle that the failed open may have set is closed before the session is
                // stopped.
                if (_appafcHandle != IntPtr.Zero)
                    AppleMobileDeviceAPI.AFCConnectionClose(_appafcHandle);
                AMDeviceSocketStatus = DeviceStopSession();
                AMDeviceSocketStatus = DeviceDisconnect();
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} AMDevice Connection Open Failed!",AppKey));
                return false;
            }
            // While this flag is set, file operations use the app connection instead of the main
            // one.
            IsAppAFCHandle = true;
            // True means the app AFC connection, the session and the device connection are all
            // open until CloseAppConnection.
            return true;
        }

        //关闭 fb 或者 其他 客户段套接口
        public void CloseAppConnection()
        {
            // Only the app AFC connection is closed; the lockdown session and device connection
            // opened by AppConnection stay open for later calls.
            try
            {
                // The flag is cleared before closing, so path operations go back to the main
                // handle even if the close throws.
                IsAppAFCHandle = false;
                if (_appafcHandle != IntPtr.Zero)
                    AppleMobileDeviceAPI.AFCConnectionClose(_appafcHandle);
            }
            catch (Exception ex)
            {
                // Exceptions during the close are logged and swallowed.
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Opens only the device connection and a session, for callers that then use system
        /// services; SystemAppDisConnection undoes both.
        /// </summary>
        public bool SystemAppConnect()
        {
            int AMDeviceSocketStatus = 0;
            try
            {
                AMDeviceSocketStatus = AMDeviceConnectOrCheck();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                AMDeviceSocketStatus = 1;
            }
            if (AMDeviceSocketStatus != 0)
            {
                // Unlike AppConnection, a failed connect still calls DeviceDisconnect.
                DeviceDisconnect();
                return false;
            }
            
            try
            {
                AMDeviceSocketStatus = AMDeviceStartSession();
            }
            catch (Exception ex)
            {
                AMDeviceSocketStatus = 1;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (AMDeviceSocketStatus != 0)
            {
                AMDeviceSocketStatus = DeviceStopSession();
                AMDeviceSocketStatus = DeviceDisconnect();
                return false;
            }
            // True leaves the connection and session open.
            return true;
        }

        public void SystemAppDisConnection()
        {
            // Stops the session first and then disconnects, the reverse of the opening order.
            DeviceStopSession();
            DeviceDisconnect();
        }

        //压缩软件
        public bool CompressApplication(ArchiveTypeEnum archiveType, string AppKey, Int64 socket_fd)
        {
            // socket_fd is the installation-proxy socket from AppStartInstallProxy; 0 returns
            // false without calling the device.
            if (socket_fd != 0)
            {
                // The callback is stored in a static field so the delegate stays alive while
                // native code may call it. Only one app operation should run at a time.
                _app_callbacl = new APP_Callback(AppCallBack);
                unsafe
                {
                    // Pointer to the native boolean-true value used for SkipUninstall.
                    var value = GetkCFBooleanTrue();
                    var keysCallBacks = GetkCFTypeDictionaryKeyCallBacks();
                    var valueCallBacks = GetkCFTypeDictionaryValueCallBacks();
                    var newMobInstproxyMutableOptions = AppleMobileDeviceAPI.CFDictionaryCreateMutable(0, 0, keysCallBacks, valueCallBacks);
                    // When no archive type is given, application-only is used.
                    if (archiveType == ArchiveTypeEnum.ArchiveTypeNone)
                    {
                        archiveType = ArchiveTypeEnum.ApplicationOnly;
                    }
                    // The archive type is sent as its enum name, for example "ApplicationOnly"
                    // when none was given.
                    AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)AppleMobileDeviceAPI.StringToCFString("ArchiveType"), (void*)AppleMobileDeviceAPI.StringToCFString(archiveType.ToString()));
                    // The value stored is read through the boolean-true reference returned by the
                    // native helper.
                    AppleMobileDeviceAPI.CFDictionarySetValue(newMobInstproxyMutableOptions, (void*)AppleMobileDeviceAPI.StringToCFString("SkipUninstall"), (void*)(*(long*)value));

                    // Progress arrives through AppCallBack via the stored delegate; a result of 0
                    // is success.
                    var ret = AppleMobileDeviceAPI.AMDeviceArchiveApplication(socket_fd, (void*)AppleMobileDeviceAPI.StringToCFString(AppKey), newMobInstproxyMutableOptions, _app_callbacl, null);
                    // Removing the only target leaves the static field null after the call.
                    _app_callbacl -= new APP_Callback(AppCallBack);
                    return ret == 0;
                }
            }
            return false;
        }

        //移除压缩软件
        public bool RemoveApplicationArchive(string AppKey, Int64 socket_fd)
        {

            // No device call is made for a zero socket.
            if (socket_fd != 0)
            {
                _app_callbacl = new APP_Callback(AppCallBack);
                unsafe
                {
                    // No options dictionary is passed; progress still goes through AppCallBack.
                    var ret = AppleMobileDeviceAPI.AMDeviceRemoveApplicationArchive(socket_fd, (void*)AppleMobileDeviceAPI.StringToCFString(AppKey), null, _app_callbacl, null);
                    _app_callbacl -= new APP_Callback(AppCallBack);
                    return ret == 0;
                }
            }
            return false;
        }

        //安装软件 
        public bool ApplicationInstall(string AppKey, Int64 socket_fd)
        {

            // socket_fd must come from AppStartInstallProxy; 0 gives false at once.
            if (socket_fd != 0)
            {
                _app_callbacl = new APP_Callback(AppCallBack);
                unsafe
                {
                    // The string is passed as the first argument of the native install call; no
                    // options are sent.
                    var ret = AppleMobileDeviceAPI.AMDeviceInstallApplication(socket_fd, (void*)AppleMobileDeviceAPI.StringToCFString(AppKey), null, _app_callbacl, null);
                    _app_callbacl -= new APP_Callback(AppCallBack);

                    // Only negative results are logged; every non-zero result still returns false.
                    if (ret < 0)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Install Application ret:{0}", ret));
                    }

                    // Only 0 is success.
                    return ret == 0;
                }
            }
            return false;
        }

        //卸载软件
        public bool ApplicationUninstall(string AppKey, Int64 socket_fd)
        {
            // A zero socket returns false without a device call.
            if (socket_fd != 0)
            {
                _app_callbacl = new APP_Callback(AppCallBack);
                unsafe
                {
                    // Uninstalls the app with the given key over the installation proxy; no
                    // options are sent.
                    var ret = AppleMobileDeviceAPI.AMDeviceUninstallApplication(socket_fd, (void*)AppleMobileDeviceAPI.StringToCFString(AppKey), null, _app_callbacl, null);
                    _app_callbacl -= new APP_Callback(AppCallBack);
                    return ret == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts each progress dictionary from the installer to XML, replaces NUL bytes with
        /// spaces, and passes it to AppProxyProgreeEvent.
        /// </summary>
        void AppCallBack(IntPtr callback)
        {
            // The callback value is serialised to XML so subscribers get plain bytes instead of a
            // CF pointer.
            IntPtr xmlresult = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, callback);
            int length = AppleMobileDeviceAPI.CFDataGetLength(xmlresult);
            IntPtr NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlresult);

            Byte[] xmlinfobytes = new Byte[length];
            Byte currentByte = 0;
            for (int i = 0; i < length; i++)
            {
                currentByte = Marshal.ReadByte(NewBytePtr, i);
                xmlinfobytes[i] = currentByte != 0 ? currentByte : Convert.ToByte(' ');
            }
            // The event is raised only when a subscriber exists and the XML has at least one byte.
            if (xmlinfobytes != null && xmlinfobytes.Length > 0 && AppProxyProgreeEvent != null)
                AppProxyProgreeEvent(xmlinfobytes);
        }
        #region 启动 installation_proxy

        /// <summary>
        /// Opens the connection, a session and the secure installation-proxy service. On true,
        /// socket_fd and service are set and the session stays open until AppStopInstallProxy; on
        /// false, the session has been stopped and the device disconnected.
        /// </summary>
        public bool AppStartInstallProxy(out long socket_fd, out Int64 service)
        {
            // Both outputs stay 0 unless the service starts.
            service = 0;
            socket_fd = 0;
            if (AMDeviceConnectOrCheck() != 0)
            {
                DeviceDisconnect();
                return false;
            }
            if (AMDeviceStartSession() != 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // Secure start; service receives the service connection reference.
            if (AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobile.installation_proxy", IntPtr.Zero, ref service) != 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // The raw socket behind the service connection; 0 means no usable socket.
            socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(service);
            if (socket_fd == 0)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // A negative secure IO context is treated as a failed service start.
            if (0 > AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(service))
            {
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            return true;
        }

        public bool AppStopInstallProxy(Int64 service)
        {
            // Only positive service references are released. The session and connection are closed
            // either way.
            if (service > 0)
            {
                // Releases the CF reference of the service connection.
                AppleMobileDeviceAPI.CFRelease(service);
            }
            DeviceStopSession();
            DeviceDisconnect();
            // Always returns true.
            return true;
        }

        //字节序反转
        byte[] ReByte(byte[] SourceByte)
        {
            // Reading the length before the null check means a null array throws here.
            byte[] NewByte = new byte[SourceByte.Length];
            // Example: { 0x2C, 0x01, 0x00, 0x00 } becomes { 0x00, 0x00, 0x01, 0x2C }.
            if (SourceByte != null && SourceByte.Length > 0)
            {
                // Index of the last source byte, walked down as the new array is filled from the
                // front.
                int newbytelen = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    NewByte[i] = SourceByte[newbytelen];
                    newbytelen--;
                }
            }
            return NewByte;
        }
        #endregion
        #endregion
        #region 图标（读取\修改\刷新）app，文件，网页
        //打开连接
        public bool InitAppIconSpringBoard()
        {
            // Connect first; a failure returns false with nothing opened.
            int ret = AMDeviceConnectOrCheck();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("InitAppIconSpringBoard AMDeviceConnect result:" + ret);
                return false;
            }
            // Session next; a failure disconnects.
            ret = AMDeviceStartSession();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("InitAppIconSpringBoard AMDeviceStartSession result:" + ret);
                DeviceDisconnect();
                return false;
            }

            // Cleared so the shared socket field does not keep a service from another feature.
            socket_id = 0;
            // Secure start of the springboard service into the shared socket_id.
            ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.springboardservices", IntPtr.Zero, ref this.socket_id);
            // When the springboard service fails, the session and connection are fully dropped and
            // rebuilt once, then the start is tried again.
            if (ret != 0)
            {
                //添加解决'夹心'问题bug,按照先断连再连接的次序
                socket_id = 0;
                DeviceStopSession();
                DeviceDisconnect();
                ret = AMDeviceConnectOrCheck();
                if (ret == 0)
                {
                    ret = AMDeviceStartSession();
                    if (ret == 0)
                    {
                        ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.springboardservices", IntPtr.Zero, ref this.socket_id);
                        if (ret != 0)
                        {
                            DeviceStopSession();
                            DeviceDisconnect();
                            return false;
                        }
                    }
                }

            }
            // When the reconnect itself fails, the method still returns true with socket_id left
            // at 0.
            AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(socket_id);
            return true;
        }

        //关闭链接
        public void CloseAppIconconnect()
        {
            // Only positive values are treated as an open service.
            if (socket_id > 0)
            {
                // The service connection is released only after it has been invalidated
                // successfully.
                if (0 == AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_id)))
                    if (socket_id > 0)
                        AppleMobileDeviceAPI.CFRelease(socket_id);
                // Cleared even when invalidation fails, so later calls see no service.
                socket_id = 0;
            }
        }
        /// <summary>
        /// 获取apkey和displayname
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAppKeyAndDisplayName(ref List<string> AppKeyList, ref Dictionary<string, string> deleteKeyList)
        {
            // Both output collections are cleared when given, so earlier results do not mix in.
            if (AppKeyList != null)
                AppKeyList.Clear();
            if (deleteKeyList != null)
                deleteKeyList.Clear();

            // Maps each key to the first display name seen.
            Dictionary<string, string> AppDisplayNameDictionary = new Dictionary<string, string>();

            Dictionary<string, object> dicGetIconState = new Dictionary<string, object>();
            // Same getIconState request as GetAppIconState, asking for the format-2 layout.
            dicGetIconState.Add("command", "getIconState");
            dicGetIconState.Add("destinationState", false);
            dicGetIconState.Add("formatVersion", 2);
            // The request goes over the shared socket_id, so InitAppIconSpringBoard must have run
            // first.
            Byte[] data = UtilityTool.SendMsgWaitReceiveData( socket_id, dicGetIconState);
            if (data != null && data.Length > 0)
            {
                object AppInfo = null;
                try
                {
                    AppInfo = ToolsHelper.Plist.PListReadWrite.readPlist(data);
                }
                catch
                {
                    AppInfo = null;
                }
                if (AppInfo != null)
                {
                    // The root is expected to be an array of pages; each page is an array of
                    // items. Any other root shape returns an empty dictionary and leaves both
                    // lists empty.
                    if (AppInfo is List<object>)
                    {
                        List<object> AppInfoArrList = AppInfo as List<object>;
                        foreach (object AppListItem in AppInfoArrList)
                        {
                            // Pages that are not arrays are skipped.
                            List<object> AppPageInfoArray = AppListItem as List<object>;
                            if (AppPageInfoArray != null)
                            {
                                foreach (object AppPageInfo in AppPageInfoArray)
                                {
                                    if (AppPageInfo is Dictionary<string, object>)
                                    {
                                        Dictionary<string, object> AppInfoDic = AppPageInfo as Dictionary<string, object>;
                                        if (AppInfoDic != null)
                                        {
                                            // An item with iconLists is a folder; its lists hold
                                            // the app entries inside it.
                                            if (AppInfoDic.ContainsKey("iconLists"))
                                            {
                                                List<object> AppDefaultList = AppInfoDic["iconLists"] as List<object>;
                                                if (AppDefaultList != null)
                                                {
                                                    foreach (object AppDefaultListItem in AppDefaultList)
                                                    {
                                                        // Each folder list is an array of entry
                                                        // dictionaries.
                                                        List<object> AppPageInfoArray1 = AppDefaultListItem as List<object>;
                                                        if (AppPageInfoArray1 != null)
                                                        {
                                                            foreach (var AppPageInfo1 in AppPageInfoArray1)
                                                            {
                                                                // The key comes from bundleIdentifier first, then
                                                                // displayIdentifier; an entry with neither is
                                                                // skipped.
                                                                string apikey = "";
                                                                Dictionary<string, object> dicPageInfo1 = AppPageInfo1 as Dictionary<string, object>;
                                                                if (dicPageInfo1.ContainsKey("bundleIdentifier"))
                                                                {
                                                                    apikey = dicPageInfo1["bundleIdentifier"].ToString();
                                                                }
                                                                else if (dicPageInfo1.ContainsKey("displayIdentifier"))
                                                                {
                                                                    apikey = dicPageInfo1["displayIdentifier"].ToString();
                                                                }
                                                                if (!string.IsNullOrEmpty(apikey))
                                                                {
                                                                    // Every keyed entry is added to AppKeyList, even
                                                                    // without displayName, so the list can hold repeats
                                                                    // across pages.
                                                                    AppKeyList.Add(apikey);    
                                                                    if (dicPageInfo1.ContainsKey("displayName"))
                                                                    {

                                                                        string AppDisplayName = dicPageInfo1["displayName"] != null ? dicPageInfo1["displayName"].ToString() : "";
                                                                        // The first display name seen for a key wins; later
                                                                        // pages do not overwrite it.
                                                                        if (!AppDisplayNameDictionary.ContainsKey(apikey))
                                                                        {
                                                                            AppDisplayNameDictionary.Add(apikey, AppDisplayName);
                                                                        }
                                                                        // Entries without a bundle version and without a
                                                                        // web-clip URL go into deleteKeyList. Each key is
                                                                        // added once, so repeated icons on several pages do
                                                                        // not throw.
                                                                        if (!dicPageInfo1.ContainsKey("bundleVersion") && !deleteKeyList.ContainsKey(apikey)&&!dicPageInfo1.ContainsKey("webClipURL"))
                                                                        {
                                                                            deleteKeyList.Add(apikey, AppDisplayName);
                                                                        }                                                                        
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A plain app item on the page; the same key rules
                                                // apply as for folder entries.
                                                string apikey = "";
                                                if (AppInfoDic.ContainsKey("bundleIdentifier"))
                                                {
                                                    apikey = AppInfoDic["bundleIdentifier"].ToString();
                                                }
                                                else if (AppInfoDic.ContainsKey("displayIdentifier"))
                                                {
                                                    apikey = AppInfoDic["displayIdentifier"].ToString();
                                                }
                                                if (!string.IsNullOrEmpty(apikey))
                                                {
                                                    if (AppInfoDic.ContainsKey("displayName"))
                                                    {
                                                        string AppDisplayName = AppInfoDic["displayName"] != null ? AppInfoDic["displayName"].ToString() : "";
                                                        if (!AppDisplayNameDictionary.ContainsKey(apikey))
                                                        {
                                                            AppDisplayNameDictionary.Add(apikey, AppDisplayName);
                                                        }
                                                        if (!AppInfoDic.ContainsKey("bundleVersion") && !deleteKeyList.ContainsKey(apikey)&& !AppInfoDic.ContainsKey("webClipURL"))
                                                        {
                                                            deleteKeyList.Add(apikey, AppDisplayName);
                                                        }
                                                    }
                                                    // Added after the name handling, so every keyed item
                                                    // reaches the list, as in the folder branch.
                                                    AppKeyList.Add(apikey);
                                                }
                                            }
                                        }
                                    }
                                    else if (AppPageInfo is List<object>)
                                    {
                                        // An item that is itself an array contributes display
                                        // names only, not keys or delete entries.
                                        List<object> AppInfoArrList1 = AppPageInfo as List<object>;
                                        if (AppInfoArrList1 != null)
                                        {
                                            foreach (object AppListItem1 in AppInfoArrList1)
                                            {
                                                if (AppListItem1 is Dictionary<string, object>)
                                                {
                                                    Dictionary<string, object> appminfo = AppListItem1 as Dictionary<string, object>;
                                                    if (appminfo != null)
                                                    {
                                                        // Names from nested arrays follow the same
                                                        // first-wins rule.
                                                        GetAppDisplayNameToDictionary(AppDisplayNameDictionary, appminfo);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // AppKeyList and deleteKeyList are returned through the ref parameters.
            return AppDisplayNameDictionary;
        }

        /// <summary>
        /// Saves the raw icon state as a binary plist in cachePath and returns the saved path; an
        /// empty string means no reply was received.
        /// </summary>
        public string GetAppSpringboardIconState(string cachePath)
        {
            Dictionary<string, string> AppKeyList = new Dictionary<string, string>();
            Dictionary<string, object> dicGetIconState = new Dictionary<string, object>();
            // Unlike the other icon-state requests, no destinationState or formatVersion is sent,
            // so the reply is whatever the device returns without them.
            dicGetIconState.Add("command", "getIconState");
            // Sent over the shared socket_id, which must hold the springboard service.
            Byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, dicGetIconState);
            string plistPath = "";
            if (data != null && data.Length > 0)
            {
                // The cache folder is created when it is missing.
                if (!Directory.Exists(cachePath))
                    Directory.CreateDirectory(cachePath);                                        
                // The cache file name is fixed, so each call replaces the previous file.
                plistPath = Path.Combine(cachePath, "SpringboardIconState.plist");
                if (File.Exists(plistPath))
                {
                    try
                    {
                        File.Delete(plistPath);
                    }
                    catch
                    {
                        // When the old cache file cannot be deleted, a name based on the current
                        // time is used. The format uses MM for both month and minute.
                        string fileName = DateTime.Now.ToString("yyyyMMddHHMMss") + ".plist";
                        plistPath = Path.Combine(cachePath, fileName);
                    }
                }
                try
                {
                    // The reply is parsed and written back out as a binary plist; a parse or write
                    // failure is only logged, and the path is still returned.
                    ToolsHelper.Plist.PListReadWrite.writeBinary(ToolsHelper.Plist.PListReadWrite.readPlist(data), plistPath);
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Write App SpringboardIconState.plist Is Failed.");                    
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get App SpringboardIconState.plist Is Failed.");                
            }
            return plistPath;
        }

        private void GetAppDisplayNameToDictionary(Dictionary<string, string> DisplayNameDictionary, Dictionary<string, object> appDictionary)
        {
            // Entries without displayName are ignored.
            if (appDictionary != null && appDictionary.ContainsKey("displayName"))
            {
                string apikey = "";
                if (appDictionary.ContainsKey("bundleIdentifier"))
                {
                    // A null identifier value counts as missing.
                    apikey = appDictionary["bundleIdentifier"] != null ? appDictionary["bundleIdentifier"].ToString() : "";
                }
                else if (appDictionary.ContainsKey("displayIdentifier"))
                {
                    apikey = appDictionary["displayIdentifier"] != null ? appDictionary["displayIdentifier"].ToString() : "";
                }
                if (!string.IsNullOrEmpty(apikey))
                {
                    string AppDisplayName = appDictionary["displayName"] != null ? appDictionary["displayName"].ToString() : "";
                    // First name wins, as in the main walk.
                    if (!DisplayNameDictionary.ContainsKey(apikey))
                    {
                        DisplayNameDictionary.Add(apikey, AppDisplayName);
                    }
                }
            }
        }
        
        //获取springben 图标状态信息
        public List<object> GetAppIconState()
        {
            // Request for the springboard layout in format 2.
            Dictionary<string, object> sendDictionary = new Dictionary<string, object>();
            sendDictionary.Add("command", "getIconState");
            sendDictionary.Add("destinationState", false);
            sendDictionary.Add("formatVersion", 2);

            // Needs the springboard service open in socket_id.
            Byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, sendDictionary);
            List<object> objlist = null;
            if (data != null && data.Length > 0)
            {
                try
                {
                    object plistobj = ToolsHelper.Plist.PListReadWrite.readPlist(data);
                    // Only an array root is returned; a dictionary or other root gives null.
                    if (plistobj is List<object>)
                    {
                        objlist = plistobj as List<object>;
                    }
                }
                catch (Exception ex)
                {
                    objlist = null;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Convert IconState data exception:" + ex.Message);
                }
            }
            // The list can be changed and passed back to SetAppIconState.
            return objlist;
        }

        //修改springben 图标状态信息
        public bool SetAppIconState(List<object> iconState)
        {
            // Sends the given layout back to the springboard; true means every byte was accepted,
            // and no reply is read.
            Dictionary<string, object> sendDictionary = new Dictionary<string, object>();
            sendDictionary.Add("command", "setIconState");
            // The layout goes in as the iconState value.
            sendDictionary.Add("iconState", iconState);

            // Serialised as a binary plist before framing.
            Byte[] data = ToolsHelper.Plist.PListReadWrite.writeBinary(sendDictionary);

            // Body length used both for the header value and for the second send.
            int imsglen = data.Length;

            // Messages on this service are framed by a 4-byte big-endian length before the binary
            // plist. BitConverter gives little-endian on Windows, so the bytes are reversed; for
            // example, 300 becomes 00 00 01 2C.
            byte[] msglen = ReByte(System.BitConverter.GetBytes(imsglen));

            // Sending fails when fewer than all 4 header bytes are accepted. The body is then
            // never sent, so the stream is never left half framed by this call.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, msglen, 4) != 4)
            {
                return false;
            }

            // A partial body send returns false after the header has already gone out.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, data, imsglen) != imsglen)
            {
                return false;
            }

            return true;
        }

        //获取app 图像
        public Byte[] GetAppIconDatas(string AppKey)
        {
            // Parsed reply, or null when it is not a dictionary.
            Dictionary<string, object> recvDictionary = null;
            Dictionary<string, object> sendDict = new Dictionary<string, object>();
            // The app is named by its bundle identifier.
            sendDict.Add("bundleId", AppKey);
            sendDict.Add("command", "getIconPNGData");

            // Needs the springboard service open in socket_id.
            Byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, sendDict);
            if (data != null && data.Length>0)
            {
                try
                {
                    // A reply that is not a dictionary makes the cast null, and the raw bytes are
                    // returned.
                    recvDictionary = ToolsHelper.Plist.PListReadWrite.readPlist(data) as Dictionary<string, object>;
                    if (recvDictionary != null && recvDictionary.ContainsKey("pngData"))
                    {
                        // When the reply has no pngData entry, the raw reply bytes are returned
                        // unchanged.
                        return (Byte[])recvDictionary["pngData"];
                    }
                    else
                    {
                        return data;
                    }
                }
                catch(Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("AppIconDatas exception:" + ex.Message);
                    // A parse exception is logged and returns null.
                    return null;
                }
            }
            else
                return null;
        }
        #endregion

        #region syn
        public void StartSync()
        {
            // A lock file that is still held means sync is already open, and nothing is sent
            // again.
            if (_syncLockFile != null)
            {
                return;
            }
            Log.WriteInfo("open device sync");
            // Posts the sync-will-start notice through the notification proxy handle, which only
            // the wired connect path sets; the result is logged, not checked.
            var ret=AppleMobileDeviceAPI.AMDPostNotification(_notificationsHandle, AppleMobileDeviceAPI.StringToCFString("com.apple.itunes-mobdev.syncWillStart"), 0);
            Log.WriteInfo(string.Format("post notification result:{0}", ret));

            // The lock file is created after the will-start notice and before the lock request.
            // The order follows the sync notices sent to the device.
            _syncLockFile = new IPhoneFile(this, "/com.apple.itunes.lock_sync", OpenMode.ReadWrite);

            // Tells the device a sync lock is requested, after the lock file exists.
            ret=AppleMobileDeviceAPI.AMDPostNotification(_notificationsHandle, AppleMobileDeviceAPI.StringToCFString("com.apple.itunes-mobdev.syncLockRequest"), 0);
            Log.WriteInfo(string.Format("post notification create lock file result:{0}", ret));
            // Short pause between the lock request and taking the lock.
            System.Threading.Thread.Sleep(200);

            // The lock is taken with an argument of 40; its meaning depends on IPhoneFile.Lock.
            _syncLockFile.Lock(40);

            // The lock file stays open in _syncLockFile until EndSync.
            Log.WriteInfo("device sync opened");
        }

        public void EndSync()
        {
            Log.WriteInfo("stop device sync");
            try
            {
                // A null field means no sync was started, and only the finish notice is posted.
                if (_syncLockFile != null)
                {
                    _syncLockFile.Unlock();
                    _syncLockFile.Close();
                }

                // The field is cleared before the finish notice, so StartSync can run again even
                // when the notice fails.
                _syncLockFile = null;
                // Posts the sync-did-finish notice.
                var ret=AppleMobileDeviceAPI.AMDPostNotification(_notificationsHandle, AppleMobileDeviceAPI.StringToCFString("com.apple.itunes-mobdev.syncDidFinish"), 0);
                Log.WriteInfo(string.Format("stop device sync result:{0}", ret));
                // Short pause after the finish notice before returning.
                System.Threading.Thread.Sleep(200);
            }
            catch (Exception ex)
            {
                // Unlock, close or post failures are logged and swallowed.
                Log.WriteInfo("stop device sync ex:" + ex.Message);
            }
        }


        #endregion

        #region Connect/Disconnect

        public void InitDeviceConnect(bool isRetry)
        {
            // Pairing and driver exceptions from ConnectToDevice are not caught here and pass to
            // the caller.
            if (ConnectToDevice(isRetry))
            {
                if (Connected != null)
                    Connected(this, null);
            }
            // Runs after both success and failure, but not when ConnectToDevice throws, which
            // leaves IsConnecting true.
            IsConnecting = false;
        }

        /// <summary>
        /// Connect To Device.
        /// </summary>
        private bool ConnectToDevice(bool isRetry)
        {
            bool isOpened = false;

            // Cleared again by the connect paths or by InitDeviceConnect.
            IsConnecting = true;
            Log.WriteInfo("connect to apple device");
            // The connect result is only logged; the steps below continue even when it failed.
            int ret = AMDeviceConnectOrCheck();
            Log.WriteInfo($"check connect state: {ret}");

            // Reads ProductVersion and ProductType without a session, for the usage label below.
            GetGAProperty();

            // The usage event is sent only on first attempts, and only when a product type could
            // be read.
            if (!isRetry && !String.IsNullOrEmpty(ProductType))
            {
                Dictionary<string, long> MaxMemory;
                Dictionary<string, MediaFormat> mediaFormat;
                // Looks up a friendly device class for the product type; the two out values are
                // not used here.
                iDeviceClass deviceTypeName = iDeviceConfigManager.Instance.Query(ProductType, out MaxMemory, out mediaFormat);

                StringBuilder eventLable = new StringBuilder();
                eventLable.Append("OS:IOS;");
                eventLable.Append("Version:" + ProductVersion + ";");
                // The friendly name is used when known, otherwise the raw product type.
                eventLable.Append("Device:" + (deviceTypeName?.friendlyname ?? ProductType));
                eventLable.Append("Way:USB");

                // Sends the built label to the usage-tracking helper as a connection-finished
                // action.
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.device_connection, ToolsHelper.GoogleTracing.EventAction.FinishConnectDevice, eventLable.ToString(), false);
            }

            // An unpaired device that reports no error skips the session start. Connecting then
            // goes on, and the Wi-Fi or wired path opens its own session.
            bool isDevicePaired = DevicePaired();
            // The pairing result is only logged; a false result skips the session start below.
            Log.WriteInfo($"check device is paired: {isDevicePaired}");

            if (isDevicePaired)
            {
                // Session start for a paired device; failure stops the session, disconnects and
                // returns false.
                ret = AMDeviceStartSession();
                Log.WriteInfo($"start session result: {ret}");
                if (ret != 0)
                {
                    ret = DeviceStopSession();
                    ret = DeviceDisconnect();
                    return false;
                }

            }

            // An interface type of 2 is handled as Wi-Fi; every other value goes down the wired
            // path.
            _connectType = AppleMobileDeviceAPI.AMDeviceGetInterfaceType(DeviceHandle);
            // Logs "wifi" only for type 2.
            Log.WriteInfo($"device connect type: {(_connectType == 2 ? "wifi" : "usb")}");
            if (_connectType == 2)
            {
                // The Wi-Fi connect runs only when enabled through the constructor.
                if (IsSupportWifi)
                {
                    isOpened = WirelessConn();
                }
                else
                {
                    // Wi-Fi not allowed: the session and connection are closed, and the method
                    // returns false.
                    ret = DeviceStopSession();
                    ret = DeviceDisconnect();
                }

            }
            else
            {
                // Any non-Wi-Fi interface goes through the wired connect.
                isOpened = WiredConn(1);
            }

            Log.WriteInfo($"connect to apple device result: {isOpened}");
 
            // True only when the chosen path opened the main AFC connection.
            return isOpened;
        }
        
        public int AMDeviceConnectOrCheck()
        {
            int iResult = 0;
            // Connect is called only once per connected state. Callers can run this before every
            // operation, and it returns 0 without touching the device when the connection is
            // already marked open.
            if (!IsAMDeviceConnect)
            {
                // Native connect; its result is returned unchanged.
                iResult = AppleMobileDeviceAPI.AMDeviceConnect(DeviceHandle);

                if (iResult == 0)
                    IsAMDeviceConnect = true;

            }
            // 0 means connected now or already marked connected.
            return iResult;
        }

        bool DevicePaired()
        {
            // 0 means no pairing record, so pairing is attempted.
            int ret = AppleMobileDeviceAPI.AMDeviceIsPaired(DeviceHandle);
            Log.WriteInfo($"check device paired result: {ret}");
            if (ret == 0)
            {
                // Asks the device to pair; the result decides which exception, if any, is thrown.
                ret = AppleMobileDeviceAPI.AMDevicePair(DeviceHandle);
                Log.WriteInfo($"pair device result: {ret}");
                // The code turns these pairing results into exceptions for the caller's UI.
                // Unknown non-zero results are kept in ConnectResult and reported as not paired,
                // without an exception.
                if (ret == -402653158)
                {
                    IsInputPass = false;
                    // The device is disconnected before the exception is thrown.
                    DeviceDisconnect();
                    throw new IPhoneConnector.Exceptions.IPhoneNeedInputPasscodeException();
                }
                else if (ret == -402653174 || ret == -402653147)
                {
                    IsInputPass = false;
                    DeviceDisconnect();
                    // The same two codes lead to the same exception in the validation step below.
                    throw new IPhoneConnector.Exceptions.DownloadNewtestiTunesException();
                }
                else if (ret != 0)
                {
                    ConnectResult = ret;
                    Log.WriteInfo("device pair result not processed");
                    return false;
                }
            }
            // Pairing is validated even when the device was already paired, so a stale pairing
            // record surfaces here.
            ret = AppleMobileDeviceAPI.AMDeviceValidatePairing(DeviceHandle);
            // A failed validation leads to one of the exceptions below or to false.
            Log.WriteInfo($"validate pairing result: {ret}");
            if (ret != 0)
            {
                if (ret == -402653156)
                {
                    DeviceDisconnect();
                    throw new IPhoneConnector.Exceptions.IPhoneNeedInputPasscodeException();
                }
                else if (ret == -402653174 || ret == -402653147)
                {
                    IsInputPass = false;
                    DeviceDisconnect();
                    throw new IPhoneConnector.Exceptions.DownloadNewtestiTunesException();
                }
                else
                {
                    // Other validation failures return false without disconnecting.
                    Log.WriteInfo("device validate pairing result not processed");
                    return false;
                }
            }
            // True when the device is paired and the pairing validated.
            return true;
        }

        /// <summary>
        /// com.apple.mobile.lockdown StartSession
        /// </summary>
        public int AMDeviceStartSession()
        {
            // All session start and stop calls on this device go through this lock, so the session
            // flag and the device session change state together.
            lock (lockOperationSession)
            {
                // Result of the session start; also 0 when a session is already marked open and
                // still answers.
                int ret = 0;

                //当发现本地状态session为打开，但实际获取不到SerialNumber的值时，需要强制关掉session
                if (IsAMDeviceStartSession)
                {
                    // Probes the session by asking for SerialNumber; a zero pointer is taken as a
                    // dead session.
                    if (AppleMobileDeviceAPI.AMDeviceCopyValue_Int(DeviceHandle, 0, AppleMobileDeviceAPI.StringToCFString("SerialNumber")) == IntPtr.Zero)
                    {
                        // The version without the lock is used because this lock is already held
                        // here, and taking it again through DeviceStopSession would not add
                        // anything.
                        DeviceStopSessionWithoutLock();
                        DeviceDisconnect();

                        // Reconnects so the start below has a connection; its result is not
                        // checked here.
                        AMDeviceConnectOrCheck();
                    }
                }
                if (!IsAMDeviceStartSession)
                {
                    // Native session start; it runs only when the flag says no session is open.
                    ret = AppleMobileDeviceAPI.AMDeviceStartSession(DeviceHandle);
                    // For this specific result the connection is dropped and rebuilt, and the
                    // session start is tried exactly once more.
                    if (ret == -402653155)
                    {
                        DeviceDisconnect();
                        ret = AMDeviceConnectOrCheck();
                        if (ret == 0)
                        {
                            // Second and last attempt.
                            ret = AppleMobileDeviceAPI.AMDeviceStartSession(DeviceHandle);
                        }
                    }
                    if (ret == 0)
                    {
                        // The flag is set only on success, so a failed start is retried on the
                        // next call.
                        IsAMDeviceStartSession = true;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// com.apple.mobile.lockdown StopSession
        /// </summary>
        public int DeviceStopSession()
        {
            int ret;
            lock (lockOperationSession)
            {
                // Takes the same lock as AMDeviceStartSession, so a stop never runs in the middle
                // of a start.
                ret = DeviceStopSessionWithoutLock();
            }

            return ret;
        }

        /// <summary>
        /// com.apple.mobile.lockdown StopSession
        /// </summary>
        private int DeviceStopSessionWithoutLock()
        {
            // 0 when no session is marked open, so a second stop returns 0 without a device call.
            int ret = 0;
            if (IsAMDeviceStartSession)
            {
                // Native stop; its result is returned.
                ret = AppleMobileDeviceAPI.AMDeviceStopSession(DeviceHandle);
                if (ret == -402653154)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Session is inactive error!");
                }
                // The flag is cleared even when stop fails, so the next start always asks the
                // device for a new session.
                IsAMDeviceStartSession = false;
            }

            return ret;
        }

        /// <summary>
        /// Connects over Wi-Fi: reads device info, starts the secure AFC service, opens AFC on its
        /// socket and attaches the secure context. It does not start a session itself;
        /// ConnectToDevice opens one for paired devices.
        /// </summary>
        bool WirelessConn()
        {
            Log.WriteInfo("connect wifi apple device");

            // Fills the base fields and the cache, including Device_VERSION.
            GetDeviceBaseInfo();

            long service = 0;
            long securecontext = 0;
            // On Wi-Fi the AFC service is always started through the secure start call, and the
            // resulting connection gets its secure context before use.
            if (StartSecureAFCService(ref afc_soketid) != 0)
            {
                // A failed service start stops the session and disconnects.
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }

            // The plain socket of the service connection; 0 ends the attempt.
            service = AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(afc_soketid);
            if (service == 0)
            {
                Log.WriteInfo("can not get connection socket");
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // A negative value means no secure context could be read.
            securecontext = AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(afc_soketid);
            if (securecontext < 0)
            {
                Log.WriteInfo("can not get secure io context");
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // The handle as first opened is kept in _originhandle, because _afcHandle can later be
            // swapped for a while (see CopyFileFromDeviceByACFhandler).
            long ret = AppleMobileDeviceAPI.AFCConnectionOpen(new IntPtr(service), 0, ref _afcHandle);
            // Saved before the result check, so it holds whatever the open left in _afcHandle.
            _originhandle = _afcHandle;
            if (ret != 0)
            {
                Log.WriteInfo("can not open connection");
                // Returns false here without stopping the session or disconnecting.
                return false;
            }
            // The secure context must be attached before the AFC connection is used.
            if (AppleMobileDeviceAPI.AFCConnectionSetSecureContext(_afcHandle, securecontext) != 0)
            {
                Log.WriteInfo("can not set secure context");
                return false;
            }
            DeviceHandleEventSink = new DeviceEventSink(DeviceNotification2);

            // Marks the device usable for file operations.
            IsConnected = true;
            IsConnecting = false;
            return true;
        }

        private int StartSecureAFCService(ref long soketid)
        {
            // With root access requested, only the afc2 service is tried, and its result is
            // returned even on failure. The second branch is therefore reached only for Standard
            // access; any other access mode returns 1.
            if (_access == FileSystemAccess.RootIfAvailable)
            {
                // afc2 service, started through the secure call.
                int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.afc2", IntPtr.Zero, ref soketid);

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceSecureStartService (AFC2): {0}", soketid));

                // Marks the device as reached through afc2.
                if (ret == 0)
                    connectJailbreakedStatus = true;
                return ret;
            }
            if (_access == FileSystemAccess.Standard || _access == FileSystemAccess.RootIfAvailable)
            {
                // Standard AFC service.
                int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.afc", IntPtr.Zero, ref soketid);

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceSecureStartService (AFC): {0}", soketid));
                return ret;
            }
            // 1 for any other access mode.
            return 1;
        }

        void DeviceNotification2(IntPtr str, IntPtr user)
        {
            // Converts the CF notification name to a managed string.
            string message = AppleMobileDeviceAPI.CFStringRefToStringA(str);

            if (message == "com.apple.itunes-client.syncCancelRequest")
            {
                if (SyncCancelled != null)
                    SyncCancelled(this, null);
            }
        }

        private bool GetWifiState()
        {
            // False when connecting or the session fails.
            bool result = false;

            if (AMDeviceConnectOrCheck() == 0)
            {
                bool sessionOpened = false;

                if (AMDeviceStartSession() == 0)
                {
                    sessionOpened = true;
                }

                if (sessionOpened)
                {
                    int value = 0;
                    // The call's return code is not checked; value stays 0 and reads as off when
                    // it fails.
                    AppleMobileDeviceAPI.AMDeviceGetWirelessBuddyFlags(DeviceHandle, ref value);

                    // Buddy flags of 0 or 1 are read as Wi-Fi off; any other value as on.
                    if (value == 0 || value == 1)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }

            // The session and connection remain open.
            return result;
        }

        public bool EnableWifi(bool state)
        {
            // False unless the flags were written.
            bool result = false;

            int value = 0;

            if (state)
            {
                // Turning Wi-Fi on writes 2 and turning it off writes 0.
                value = 2;
            }
            else if (!state)
            {
                value = 0;
            }

            try
            {
                if (AMDeviceConnectOrCheck() == 0)
                {
                    bool sessionOpened = false;

                    if (AMDeviceStartSession() == 0)
                    {
                        sessionOpened = true;
                    }

                    // The flags are written only when the session is open; 0 from the set call
                    // means success.
                    if (sessionOpened && AppleMobileDeviceAPI.AMDeviceSetWirelessBuddyFlags(DeviceHandle, value) == 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and give false.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Set Wireless Buddy Flags Exception:" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Connects the specified device
        /// </summary>
        private bool WiredConn(int AfcStartService)
        {
            // Wired connect: reads base data in a session, probes the sync service, opens the
            // notification proxy and then the AFC connection chosen by iOS version. IsConnected
            // becomes true only when the AFC step succeeds, and ConnectResult ends as 10000 on
            // success.
            bool connStatus = false;

            // Starts the session and reads base info, which sets Device_VERSION for the checks
            // below.
            connStatus = GetDeviceBaseData();
            if (connStatus == false)
            {
                // Failure to read base data clears the connect state and reports 0.
                ConnectResult = 0;
                IsConnected = false;
                IsConnecting = false;
                return connStatus;
            }
            
            try
            {
                int ret = 0;
                //获取设备是否已经初始化
                long servicePort = 0;
                // Socket from the plain service start.
                IntPtr hsocket = IntPtr.Zero;
                // Below major version 13 the sync service is started by the non-secure start and
                // wrapped in a service connection. From 13 on, the secure start is used.
                if (Device_VERSION.Major < new Version("13.0.0").Major)
                {
                    // Plain start of the sync service for versions below 13, for example 12.5.7.
                    ret = AppleMobileDeviceAPI.AMDeviceStartService(DeviceHandle, "com.apple.mobilesync", ref hsocket, IntPtr.Zero);
                    if (ret == 0)
                    {
                        // Wraps the plain socket in a service connection so it can be closed the
                        // same way as the secure one.
                        servicePort = AppleMobileDeviceAPI.AMDServiceConnectionCreate(hsocket, IntPtr.Zero, IntPtr.Zero);
                    }
                }
                else
                {
                    // Secure start of the sync service for 13 and later.
                    ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobilesync", IntPtr.Zero, ref servicePort);
                    if (ret == 0)
                    {
                        // The returned context is not kept.
                        AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(servicePort);
                    }
                }
                // ret holds the sync service start result, which decides the check below.
                Log.WriteInfo($"check if the device is initialized: {ret}");
                // The sync service is opened only to check the result code. The connection is
                // closed straight away.
                if (servicePort > 0)
                {
                    // Invalidated first; the reference is released only when invalidation returns
                    // 0.
                    if (0 == AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(servicePort)))
                    {
                        if (servicePort > 0)
                        {
                            AppleMobileDeviceAPI.CFRelease(servicePort);
                        }
                    }
                }

                // The code treats these two results as a device that cannot be used yet.
                // Connecting stops with the code kept in ConnectResult.
                if (ret == -402653139 || ret == -402653091)
                {
                    connStatus = false;
                    ConnectResult = ret;
                    return connStatus;
                }
            }
            catch (Exception ex)
            {
                // Exceptions here, such as a null Device_VERSION, are logged and connecting
                // continues.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Check device initialized state error: " + ex.Message);
            }

            //打开 notificationProxy
            OpenNotificationProxy();


            // Devices below 12.4 use the plain AFC start; 12.4 and later need the secure
            // connection path.
            if (Device_VERSION < new Version(12, 4))
            {
                // The plain path returns 0 on success.
                connStatus = OpenAfcStartService() == 0 ? true : false;
            }
            else
            {
                // The secure path opens AFC and attaches the secure context.
                connStatus = OpenAFCServiceSetSecureContext();
            }

            if (connStatus == false)
            {
                ConnectResult = 0;
                IsConnected = false;
                IsConnecting = false;
                return connStatus;
            }
            else
            {
                // On success ConnectResult is set to 10000, which callers read as success instead
                // of 0.
                ConnectResult = 10000;
            }
            // Marks the device connected for file operations.
            IsConnected = true;
            IsConnecting = false;
            return true;
        }
       
        /// <summary>
        /// 打开 notficationproxy 服务
        /// </summary>
        /// <returns></returns>
        private bool OpenNotificationProxy()
        {
            int ret = 0;

            // Usually returns 0 at once, because WiredConn already opened the session.
            ret = AMDeviceStartSession();

            if (ret != 0)
            {
                // The session error is kept for callers before cleanup.
                ConnectResult = ret;
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceStartSession Is Failed, AMDeviceStartSession: {0}", ret));
                ret = DeviceStopSession();
                ret = DeviceDisconnect();

                // This one code is turned into the driver-too-old exception after cleanup.
                if (ConnectResult == -402653165)
                {
                    throw new IPhoneConnector.Exceptions.MobileDriverVersionTooLowException();
                }

                // Other session errors return false.
                return false;
            }

            long notificationPort = 0;

            // Secure start of the notification proxy.
            ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobile.notification_proxy", IntPtr.Zero, ref notificationPort);
            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StartService (Notifications): {0}", ret));

            // Called even when the start failed; its result is not kept.
            AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(notificationPort);

            if (ret == 0)
            {
                // Stored for the sync notices posted by StartSync and EndSync.
                _notificationsHandle = new IntPtr(notificationPort);
                DeviceHandleEventSink = new DeviceEventSink(DeviceNotification2);
                // Starts delivery of device notifications to DeviceNotification2; a failure is
                // only logged.
                if (AppleMobileDeviceAPI.AMDListenForNotifications(notificationPort, DeviceHandleEventSink, IntPtr.Zero) != 0)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("AMDListenForNotifications is error. AMDListenForNotifications: {0}", ret));
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("AMDObserveNotification is error. AMDObserveNotification: {0}", ret));
            }

            // True even when the proxy could not be started.
            return true;
        }

        /// <summary>
        /// 打开 afcstartservice
        /// </summary>
        /// <returns></returns>
        private int OpenAfcStartService()
        {
            int ret = 0;

            // The session should already be open from GetDeviceBaseData.
            ret = AMDeviceStartSession();

            if (ret != 0)
            {
                ConnectResult = ret;
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceStartSession Is Failed, AMDeviceStartSession: {0}", ret));
                ret = DeviceStopSession();
                ret = DeviceDisconnect();

                if (ConnectResult == -402653165)
                {
                    throw new IPhoneConnector.Exceptions.MobileDriverVersionTooLowException();
                }

                return ret;
            }

            if (_access == FileSystemAccess.Standard)
            {
                // Plain start of standard AFC; the service socket is written into _afcHandle.
                ret = AppleMobileDeviceAPI.AMDeviceStartService(DeviceHandle, "com.apple.afc", ref _afcHandle, IntPtr.Zero);

                if (ret != 0)
                {
                    // This code is turned into the passcode exception after the session and
                    // connection are closed.
                    if (ret == -402653158)
                    {
                        IsInputPass = false;
                        DeviceStopSession();
                        DeviceDisconnect();
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Need Input Passcode.");
                        throw new IPhoneConnector.Exceptions.IPhoneNeedInputPasscodeException();
                    }

                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("com.apple.afc AMDeviceStartService ret: {0}", ret));
                }
            }
            else if (_access == FileSystemAccess.RootIfAvailable)
            {
                // Plain start of afc2 for root access.
                ret = AppleMobileDeviceAPI.AMDeviceStartService(DeviceHandle, "com.apple.afc2", ref _afcHandle, IntPtr.Zero);

                if (ret == 0)
                    connectJailbreakedStatus = true;
                else
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("com.apple.afc2 AMDeviceStartService ret: {0}", ret));
            }

            // A failed service start keeps its code in ConnectResult.
            if (ret != 0)
            {
                ConnectResult = ret;
                return ret;
            }
            // The service handle is passed both as the connection source and as the output, so
            // _afcHandle is overwritten by the opened AFC connection.
            AppleMobileDeviceAPI.AFCConnectionOpen(_afcHandle, 0, ref _afcHandle);
            _originhandle = _afcHandle;//录下连接初始的pointer
            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("AMDeviceStartService AFCConnectionOpen: {0}", ret));
            return ret;
        }

        private bool OpenAFCServiceSetSecureContext()
        {
            // Socket behind the secure AFC service.
            Int64 afc_socket = 0;
            Int64 securecontext = 0;

            // Starts the session and the secure AFC service; false means it has already cleaned
            // up.
            bool ret = OpenAFCService(ref afc_socket, ref soketid, ref securecontext);
            if (ret == false)
                return ret;


            // Opens AFC on the plain socket of the secure service.
            long hrret = AppleMobileDeviceAPI.AFCConnectionOpen(new IntPtr(afc_socket), 0, ref _afcHandle);

            _originhandle = _afcHandle;//录下连接初始的pointer



            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("AMDeviceStartSecureService AFCConnectionOpen: {0}", hrret));
            // A failed open returns false without cleanup.
            if (hrret != 0)
                return false;

            // The secure context is read from the service and attached to the AFC connection
            // before the connection is used.
            securecontext = AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(soketid);
            if (securecontext < 0)
            {
                // A missing context stops the session and disconnects.
                hrret = DeviceStopSession();
                hrret = DeviceDisconnect();
                return false;
            }

            // The attach result is not checked; true is returned once the AFC connection is open.
            hrret = AppleMobileDeviceAPI.AFCConnectionSetSecureContext(_afcHandle, securecontext);

            return true;
        }

        private bool OpenAFCService(ref Int64 afc_socket_port, ref Int64 soketid, ref Int64 secureContext)
        {
            // The session should already be open from earlier steps.
            int ret = AMDeviceStartSession();
            if (ret != 0)
            {
                ConnectResult = ret;
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("[OpenAFCService] [AMDeviceStartSession] Failed, AMDeviceStartSession: {0}", ret));
                ret = DeviceStopSession();
                ret = DeviceDisconnect();
                // Driver exception after cleanup.
                if (ConnectResult == -402653165)
                {
                    throw new IPhoneConnector.Exceptions.MobileDriverVersionTooLowException();
                }
                return false;
            }
            // Chooses afc or afc2 by access mode; the service connection lands in soketid.
            ret = StartSecureAFCService(ref soketid);
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("OpenAfcStartService ret: {0}", ret));
                if (ret == -402653158)
                {
                    // This path sets IsInputPass to true before throwing, while the other passcode
                    // paths set it to false.
                    IsInputPass = true;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Need Input Passcode.");
                    ret = DeviceStopSession();
                    ret = DeviceDisconnect();
                    throw new IPhoneConnector.Exceptions.IPhoneNeedInputPasscodeException();
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Open afc service is error.");
                    ret = DeviceStopSession();
                    ret = DeviceDisconnect();
                    ConnectResult = ret;
                    return false;
                }
            }

            // Plain socket of the service; 0 ends with cleanup.
            afc_socket_port = AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(soketid);
            if (afc_socket_port == 0)
            {
                ret = DeviceStopSession();
                ret = DeviceDisconnect();
                return false;
            }
            // afc_socket_port now holds the socket for the AFC open.
            return true;
        }

        internal void OnDisconnect()
        {
            // Cleared first so copy loops and worker threads that poll it stop.
            IsConnected = false;

            // The main AFC connection is closed and zeroed, so later file methods see no handle.
            if (_afcHandle != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(_afcHandle);
                _afcHandle = IntPtr.Zero;
            }

            if (DeviceHandle != IntPtr.Zero)
            {
                // Marks the device as not connected at the library level.
                DeviceDisconnect();
            }

            if (Disconnected != null)
                Disconnected(this, null);
        }

        /// <summary>
        /// Disconnects from the device
        /// </summary>
        public int DeviceDisconnect()
        {
            // Native disconnect; the result is returned unchanged.
            int ret = AppleMobileDeviceAPI.AMDeviceDisconnect(DeviceHandle);
            // The connect flag is cleared only when the disconnect succeeds. A failed disconnect
            // leaves the next connect check as a no-op.
            if (ret == 0)
                IsAMDeviceConnect = false;
            return ret;
        }

        #endregion Connect/Disconnect

        #region Backup

        //备份
        public bool StopBackUp()
        {
            // Cancels backup or restore for this device's identifier; true when the call returns
            // 0.
            return AppleMobileDeviceAPI.AMSCancelBackupRestore(AppleMobileDeviceAPI.AMDeviceCopyDeviceIdentifier(DeviceHandle)) == 0;
        }

        public Byte[] FormatPlistToXMLData(Byte[] databyte)
        {
            Byte[] data = null;
            if (databyte != null && databyte.Length > 0)
            {
                // Parses any plist format from bytes and returns it as XML data, or null when the
                // input is empty or cannot be converted.
                IntPtr bytePtr = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
                // Zero means the CF data could not be created, and null is returned.
                if (bytePtr != IntPtr.Zero)
                {
                    char[] criticalError = new char[1000];
                    // Parses the bytes in any property-list format; the char array receives error
                    // text from the library.
                    IntPtr cfPropertyListData = AppleMobileDeviceAPI.CFPropertyListCreateWithData(IntPtr.Zero, bytePtr, 0, IntPtr.Zero, criticalError);
                    // Converts to XML; a parse failure leaves no result and the method returns
                    // null.
                    IntPtr result = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, cfPropertyListData);
                    if (result != IntPtr.Zero)
                    {
                        int length = AppleMobileDeviceAPI.CFDataGetLength(result);
                        IntPtr NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(result);
                        // Copies every byte, NULs included.
                        data = new Byte[length];
                        if (NewBytePtr != IntPtr.Zero)
                        {
                            Byte currentByte = 0;
                            for (int i = 0; i < length; i++)
                            {
                                currentByte = Marshal.ReadByte(NewBytePtr, i);
                                data[i] = currentByte;
                            }
                        }
                    }
                }
            }
            return data;
        }

        public Byte[] FormatPlistFromXMLData(Byte[] databyte)
        {
            Byte[] data = null;

            // A null input throws on its Length.
            IntPtr bytePtr = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (bytePtr != IntPtr.Zero)
            {
                char[] criticalError = new char[1000];
                // Parses XML only; other formats give zero and a null result.
                IntPtr cfPropertyListData = AppleMobileDeviceAPI.CFPropertyListCreateFromXMLData(IntPtr.Zero, bytePtr, 0, criticalError);
                if (cfPropertyListData != IntPtr.Zero)
                {
                    char[] createDataError = new char[1000];
                    // Re-serialises as binary plist; 200 is the format value passed to the
                    // library.
                    IntPtr binaryData = AppleMobileDeviceAPI.CFPropertyListCreateData(IntPtr.Zero, cfPropertyListData, 200, 0, createDataError);
                    if (binaryData != IntPtr.Zero)
                    {
                        int binaryLength = AppleMobileDeviceAPI.CFDataGetLength(binaryData);
                        // An empty result returns null.
                        if (binaryLength > 0)
                        {
                            IntPtr NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(binaryData);
                            data = new byte[binaryLength];
                            if (NewBytePtr != IntPtr.Zero)
                            {
                                byte currentByte = 0;
                                for (int i = 0; i < binaryLength; i++)
                                {
                                    currentByte = Marshal.ReadByte(NewBytePtr, i);
                                    data[i] = currentByte;
                                }
                            }
                        }
                    }
                }
            }
            return data;
        }

        public bool IsCheckInputPass()
        {
            // False on every failure path.
            bool isPasswordProtected = false;
            // Starts as failure, so an exception in the connect keeps the session step from
            // running.
            int flagResult = 1;
            try
            {
                flagResult = AMDeviceConnectOrCheck();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (flagResult == 0)
            {
                try
                {
                    flagResult = AMDeviceStartSession();

                    if (flagResult == 0)
                    {
                        // Reads PasswordProtected from the global domain.
                        string value = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "", "PasswordProtected");

                        if (!string.IsNullOrEmpty(value))
                        {
                            try
                            {
                                // Only "1" counts as protected.
                                if (value == "1")
                                {
                                    isPasswordProtected = true;
                                }
                                else
                                {
                                    isPasswordProtected = false;
                                }
                            }
                            catch (Exception)
                            {
                                isPasswordProtected = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            // The session and connection stay open.
            return isPasswordProtected;
        }

        #region devices information

        public string GetDeviceUUID()
        {
            string result = "";
            // Empty when connecting or the session fails.
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                // Reads UniqueDeviceID from the global domain.
                result = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "UniqueDeviceID").ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads one lockdown value as text. It does not connect or start a session itself, so the
        /// caller must have both open.
        /// </summary>
        public string CopyValueForStr(string key, string domain)
        {
            string value = "";
            if (!string.IsNullOrEmpty(key))
            {
                // With no domain the global value is read, and with a domain the domain lookup is
                // used. With no key but a domain, the whole domain is returned as UTF-8 XML.
                if (domain == null || domain == "")
                {
                    value = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle,0, key);
                }
                else
                {
                    value = AppleMobileDeviceAPI.AMDeviceCopyValueStr(DeviceHandle, domain, key);
                }
            }
            else if (!string.IsNullOrEmpty(domain))
            {
                // Copies the whole domain as one CF value.
                IntPtr domainValues = AppleMobileDeviceAPI.AMDeviceCopyValueIntPtr(DeviceHandle, domain);
                IntPtr result = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, domainValues);
                int length = 0;
                IntPtr NewBytePtr = IntPtr.Zero;
                if (result != IntPtr.Zero)
                {
                    length = AppleMobileDeviceAPI.CFDataGetLength(result);
                    NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(result);
                }
                Byte[] Xmlbytes = new Byte[length];
                if (NewBytePtr != IntPtr.Zero)
                {
                    Byte currentByte = 0;
                    for (int i = 0; i < length; i++)
                    {
                        currentByte = Marshal.ReadByte(NewBytePtr, i);
                        Xmlbytes[i] = currentByte;
                    }
                }
                // Empty when nothing was returned.
                value = Encoding.UTF8.GetString(Xmlbytes);
            }
            else
            {
                value = "";
            }
            return value;
        }

        /// <summary>
        /// Reads one lockdown value as a number; 0 when connecting or the session fails or the text
        /// value is empty.
        /// </summary>
        public Int64 CopyValueForInt(string key, string domain)
        {
            Int64 value = 0;
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                if (domain == null || domain == "")
                {
                    // Global domain, read as an integer.
                    value = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, key);
                }
                else
                {
                    string retstr = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, domain, key);
                    // Convert.ToInt64 throws on text that is not a number, and nothing here
                    // catches it.
                    if (!string.IsNullOrEmpty(retstr))
                        value = Convert.ToInt64(retstr);
                    else
                        value = 0;
                }
            }
            return value;
        }

        /// <summary>
        /// Reads WillEncryptBackups from the backup domain; false only when the value is exactly
        /// "0" or the connection or session fails.
        /// </summary>
        public bool GetDeviceBackupEncryStatus()
        {
            var result = false;
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                // Anything other than "0", including an empty value, counts as encrypted.
                result = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.backup", "WillEncryptBackups") == "0" ? false : true;
            }
            return result;
        }

        /// <summary>
        /// Reads WillEncrypt; true only for "1". An empty value gives false here, while an empty
        /// value in GetDeviceBackupEncryStatus gives true.
        /// </summary>
        public bool GetDeviceBackUpEncryption()
        {
            bool result = false;
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                string ret = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.backup", "WillEncrypt");
                if (!string.IsNullOrEmpty(ret)&&ret=="1")
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// returns true if find my iphone is on and false if it's off
        /// </summary>
        /// <returns>bool</returns>
        public bool IsOpenFindMyDevice()
        {
            // False when connecting or the session fails.
            bool result = false;
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                // Reads IsAssociated from the fmip domain.
                string ret = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.fmip", "IsAssociated");
                if (!string.IsNullOrEmpty(ret))
                {
                    bool isNumeric = false;
                    // The value counts as numeric only when its last character is a digit, because
                    // each character overwrites isNumeric.
                    char[] ch = ret.ToCharArray();
                    // Example: "1" ends in a digit and gives true; "0" gives false; "true" is not
                    // numeric and gives false.
                    if (ch != null && ch.Count() > 0)
                    {
                        foreach (char cr in ch)
                        {
                            if (Char.IsNumber(cr))
                                isNumeric = true;
                            else
                                isNumeric = false;
                        }
                    }
                    if (isNumeric)
                    {
                        // Any non-zero number means Find My is on.
                        if (Convert.ToBoolean(Convert.ToInt32(ret)))
                            result = true;
                        else
                            result = false;
                    }
                }
            }
            return result;
        }

        public Dictionary<string, object> GetiTunesSettings()
        {
            Dictionary<string, object> AppliationInfo = null;
            // Null when connecting or the session fails.
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0)
            {
                // Native helper that returns the iTunes domain settings as a CF value.
                IntPtr iTunesSettings = AppleMobileDeviceAPI.getiTunesSetting(DeviceHandle, "com.apple.iTunes");
                IntPtr xmlResult = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, iTunesSettings);
                int length = 0;
                IntPtr NewBytePtr = IntPtr.Zero;
                if (xmlResult != IntPtr.Zero)
                {
                    length = AppleMobileDeviceAPI.CFDataGetLength(xmlResult);
                    NewBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(xmlResult);
                }
                Byte[] XmlBytes = new Byte[length];
                if (NewBytePtr != IntPtr.Zero)
                {
                    Byte currentByte = 0;
                    for (int i = 0; i < length; i++)
                    {
                        currentByte = Marshal.ReadByte(NewBytePtr, i);
                        XmlBytes[i] = currentByte;
                    }
                }
                // A non-dictionary root gives null through the cast below.
                object plistobj = ToolsHelper.Plist.PListReadWrite.readPlist(XmlBytes);
                if (plistobj != null)
                {
                    AppliationInfo = plistobj as Dictionary<string, object>;
                }
            }
            return AppliationInfo;
        }

        public Byte[] CreateCFData(Byte[] databyte)
        {
            Byte[] data = null;
            // Wraps the bytes in a CF data object and copies them back out; null when creation
            // fails.
            IntPtr cfresult = AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (cfresult != IntPtr.Zero)
            {
                IntPtr newBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(cfresult);
                int nBytes = AppleMobileDeviceAPI.CFDataGetLength(cfresult);
                data = new byte[nBytes];
                if (newBytePtr != IntPtr.Zero)
                {
                    Byte currentByte;
                    for (int i = 0; i < nBytes; ++i)
                    {
                        currentByte = Marshal.ReadByte(newBytePtr, i);//对指针ptr偏移i并读取其值
                        data[i] = currentByte;
                    }
                }
            }
            return data;
        }

        #endregion

        #endregion
        public static bool IsMobileDeviceDllAvailable
        {
            get {
                // True when the helper finds a path for the device library.
                if (!string.IsNullOrEmpty(AppleMobileDeviceAPI.GetMobileDeviceDllPathInfo()))
                    return true;
                return false;

            }
        }

        #region Change backupPassword
        public int ChangeBackupPassword(string uuid, string oldP, string newP)
        {
            // The backup services must be initialised before each call; the result code is
            // returned unchanged.
            AppleMobileDeviceAPI.AMSInitialize();
            // The uuid argument chooses the device; this instance's handle is not used.
            ToolsHelper.SysLog.LogMessager.WriteInfo("ChangeBackupPassword method,uuid:" + uuid);
            // The old and new passwords go straight to the native call.
            int result = AppleMobileDeviceAPI.AMChangeBackupPassword(uuid, oldP, newP);
            ToolsHelper.SysLog.LogMessager.WriteInfo("ChangeBackupPassword result:" + result);
            return result;
        }
        #endregion

        #region EraseDevice
        public int EraseDevice(string uuid)
        {
            AppleMobileDeviceAPI.AMSInitialize();
            ToolsHelper.SysLog.LogMessager.WriteInfo("AMSEraseDevice method,uuid:" + uuid);
            // Erase request for the device with that identifier; the native result code is
            // returned.
            int result = AppleMobileDeviceAPI.AMSEraseDevice(uuid);
            ToolsHelper.SysLog.LogMessager.WriteInfo("AMSEraseDevice result:" + result);
            return result;
        }
        #endregion


        /// <summary>
        /// Stores the st_size of the file in fileSize, replacing the value passed in; the path is
        /// used as given, not resolved.
        /// </summary>
        public void GetPDFfileSize(string filePath, ref long fileSize)
        {
            try
            {
                IntPtr Handle = new IntPtr();
                // Stays -1 when not connected, so nothing is read and fileSize is unchanged.
                Int64 error = -1;
                if (IsConnected)
                {
                    // Stat on the main AFC connection, whatever IsAppAFCHandle says.
                    error = AppleMobileDeviceAPI.AFCFileInfoOpen(_afcHandle, filePath, ref Handle, 2000.0D);
                }
                if (error != 0)
                    return;
                Dictionary<string, string> fileInfo = AppleMobileDeviceAPI.ReadDictionary(Handle);

                if (fileInfo.ContainsKey("st_size"))
                {
                    // Int64.Parse throws on non-numeric text, which the catch logs.
                    fileSize = Int64.Parse(fileInfo["st_size"]);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

        }

        /// <summary>
        /// Adds the sizes of every regular file under filePath to fileSize, walking subfolders.
        /// Links and other non-folder types are not counted, unlike GetAppSize. Example: files of 3
        /// and 4 bytes plus a subfolder file of 5 bytes add 12.
        /// </summary>
        public void GetEPUBFileSize(string filePath, ref long fileSize)
        {
            List<IPhoneFileInfo> filelist = GetItemsInDirectory(filePath, DirectoryItems.All);
            if (filelist != null && filelist.Count > 0)
            {
                // Only entries typed File count.
                var FilesList = filelist.FindAll(p => p.Type == FileType.File);
                if (FilesList != null && FilesList.Count > 0)
                {
                    fileSize += FilesList.Sum(f => f.Size);
                }
                var FolderList = filelist.FindAll(p => p.Type == FileType.Folder);
                if (FolderList != null && FolderList.Count > 0)
                {
                    foreach (var FolderItem in FolderList)
                    {
                        // Recursion keeps adding into the same total.
                        GetEPUBFileSize(FolderItem.Path, ref fileSize);
                    }
                }
            }
        }

        //搜索路径
        public string GetBookOPFfilePath(string folderPath)
        {
            // "" when the folder opens but holds no .opf entry; null when the open fails.
            string resultPath = "";
            folderPath = StandardPathToIPhonePath(folderPath);

            // Local handle; it shadows the field of the same name.
            IntPtr lpDirectory = new IntPtr();
            // Example: "Books\\x" becomes "/Books/x".
            string fullpath = FullPath(_directory, folderPath);
            Int64 error = 0;
            try
            {
                if (IsConnected)
                    error = AppleMobileDeviceAPI.AFCDirectoryOpen(_afcHandle, fullpath, ref lpDirectory);
            }
            catch (Exception)
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, lpDirectory);
            }
            if (error != 0)
                return null;

            string buffer = null;
            List<IPhoneFileInfo> filelist = new List<IPhoneFileInfo>();
            // First entry; a null name means the folder is empty.
            error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, lpDirectory, ref buffer);
            while (buffer != null)
            {
                if (buffer != "." && buffer != "..")
                {
                    // Stops at the first name that contains ".opf" and returns the full path; it
                    // returns an empty string when none is found.
                    if (buffer.Contains(".opf") || buffer.Contains(".opf"))
                    {
                        // Example: folder "/Books/x" and entry "content.opf" give
                        // "/Books/x/content.opf". Only the top level is searched.
                        resultPath = FullPath(fullpath, buffer);
                        break;
                    }

                }
                error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, lpDirectory, ref buffer);
            }
            // The directory is closed on both the found and the not-found paths.
            AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, lpDirectory);
            return resultPath;
        }


        #region copy book

        /// <summary>
        /// Copies a folder tree from this device to the target, level by level. Subfolders are made
        /// first and copied after the directory handle has been closed.
        /// </summary>
        public bool CopyBookToDeive(string path, IPhone targetPhone)
        {
            // A disconnected source returns false.
            if (!IsConnected)
                return false;

            if (targetPhone == null)
                return false;

            // The same path is used on both devices, so the tree keeps its layout.
            path = StandardPathToIPhonePath(path);

            IntPtr lpDirectory = new IntPtr();
            string fullpath = FullPath(_directory, path);
            Int64 error = 0;
            try
            {
                // Opens on the source's main AFC connection.
                error = AppleMobileDeviceAPI.AFCDirectoryOpen(_afcHandle, fullpath, ref lpDirectory);
            }
            catch (Exception)
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, lpDirectory);
            }
            if (_traceLevel == TraceLevel.All)
                Trace.WriteLine(string.Format("AFCDirectoryOpen: ({0}): {1}", fullpath, error), TraceCategory);
            if (error != 0)
                return false;

            string buffer = null;
            error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, lpDirectory, ref buffer);
            // Subfolders to copy after this directory handle is closed.
            List<string> deletDirs = new List<string>();
            while (buffer != null)
            {
                if (buffer != "." && buffer != "..")
                {
                    string path1 = FullPath(fullpath, buffer);
                    // Entries whose info cannot be read are skipped.
                    IPhoneFileInfo _info = IPhoneFile.GetFileInfo(this, path1);
                    if (_info == null)
                    {
                        error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, lpDirectory, ref buffer);
                        continue;
                    }
                    if (_info.Type == FileType.Folder)
                    {
                        // Missing target folders are created before their contents are copied.
                        if (!targetPhone.ItemExists(path1))
                        {
                            targetPhone.CreateDirectory(path1);
                        }
                        deletDirs.Add(path1);
                    }
                    else if (_info.Type == FileType.File)
                    {
                        // The source file is opened read-write through GetIPhoneFile.
                        using (IPhoneFile sourceFile = GetIPhoneFile(path1))
                        {
                            // 0 means the source file opened.
                            if (sourceFile._openState == 0)
                            {
                                // WriteNew creates or replaces the target file.
                                using (IPhoneFile targetFile = new IPhoneFile(targetPhone, path1, OpenMode.WriteNew))
                                {
                                    if (targetFile._openState == 0)
                                    {
                                        // 512 KiB buffer for each file.
                                        byte[] copyBuffer = new byte[512 * 1024];
                                        // read/write files
                                        while (true)
                                        {
                                            int dataRead = sourceFile.Read(copyBuffer, 0, copyBuffer.Length);
                                            if (dataRead <= 0)
                                                break;
                                            // Only the bytes read are written.
                                            targetFile.Write(copyBuffer, 0, dataRead);
                                        }
                                    }
                                    else
                                    {
                                        targetFile.Close();
                                    }
                                }
                            }
                            else
                            {
                                sourceFile.Close();
                            }
                        }
                    }
                }
                error = AppleMobileDeviceAPI.AFCDirectoryRead(_afcHandle, lpDirectory, ref buffer);
            }
            AppleMobileDeviceAPI.AFCDirectoryClose(_afcHandle, lpDirectory);

            if (deletDirs != null && deletDirs.Count > 0)
            {
                foreach (var item in deletDirs)
                {
                    // One level at a time; each recursive call opens its own directory handle on
                    // the source.
                    CopyBookToDeive(item, targetPhone);
                }
            }

            // True once the tree has been walked, whatever happened to single files.
            return true;
        }

        #endregion

        #region RestartDevice
        public bool InitRestartDeviceSpringBoard(bool isRestart)
        {
            // The device API is called directly here, bypassing the connected and session flags
            // kept by the helper methods.
            if (AppleMobileDeviceAPI.AMDeviceConnect(DeviceHandle) != 0)
            {
                return false;
            }
            if (AppleMobileDeviceAPI.AMDeviceStartSession(DeviceHandle) != 0)
            {
                DeviceDisconnect();
                return false;
            }
            // Cleared so the restart service starts from a clean field.
            socket_id = 0;
            // Sends the restart or shutdown request; a failure stops the session and disconnects.
            if (!RestartUserDevice(isRestart))
            {
                DeviceStopSession();
                DeviceDisconnect();
                return false;
            }
            // On true, the service stays open in socket_id until CloseRestartDeviceconnect.
            return true;
        }

        void StopRestartDeviceSecurService()
        {
            // Any non-zero value is invalidated; only a positive one is released.
            if (socket_id != 0)
            {
                if (0 == AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_id)))
                {
                    if (socket_id > 0)
                        AppleMobileDeviceAPI.CFRelease(socket_id);
                }
                // Cleared on every path where a value was set.
                socket_id = 0;
            }
        }

        public void CloseRestartDeviceconnect()
        {
            // Closes the service, then the session, then the connection.
            StopRestartDeviceSecurService();
            DeviceStopSession();
            DeviceDisconnect();
        }

        bool RestartUserDevice(bool isRestart)
        {
            bool requestSent = false;
            // Secure start of the diagnostics relay into socket_id; a failure returns false with
            // nothing sent.
            if (AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobile.diagnostics_relay", IntPtr.Zero, ref socket_id) != 0)
            {
                return requestSent;
            }
            // The returned context is not kept.
            AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(socket_id);
            Dictionary<string, object> request = new Dictionary<string, object>();
            // The Request value chooses restart or shutdown.
            if (isRestart)
            {
                request.Add("Request", "Restart");
            }
            else
            {
                request.Add("Request", "Shutdown");
            }
            // Binary plist body.
            byte[] data = ToolsHelper.Plist.PListReadWrite.writeBinary(request);
            int length = data.Length;
            // The restart or shutdown request uses the same 4-byte big-endian length framing as
            // springboard messages.
            byte[] msglen = ReByte(BitConverter.GetBytes(length));
            // A short header send returns false.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, msglen, 4) != 4)
            {
                return requestSent;
            }
            // Returns true once the header has been sent, whether or not the body is fully sent.
            requestSent = true;
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, data, length) != length)
            {
                return requestSent;
            }
            requestSent = true;
            return requestSent;
        }
        #endregion

        #region Diagnostics
        public unsafe void* GetkCFBooleanTrue()
        {
            // Pointer to the native boolean-true constant used in option dictionaries.
            return AppleMobileDeviceAPI.kCFBooleanTrue();
        }
        public unsafe void* GetkCFTypeDictionaryKeyCallBacks()
        {
            // Key callbacks that make a CF dictionary retain and release its keys.
            return AppleMobileDeviceAPI.kCFTypeDictionaryKeyCallBacks();
        }

        public unsafe void* GetkCFTypeDictionaryValueCallBacks()
        {
            // Value callbacks that make a CF dictionary retain and release its values.
            return AppleMobileDeviceAPI.kCFTypeDictionaryValueCallBacks();
        }
        /// <summary>
        /// Opens the diagnostics relay on the shared socket_id, with one full reconnect on failure.
        /// It overwrites socket_id, so a springboard service left open there is no longer
        /// referenced.
        /// </summary>
        public bool StartDiagnostics()
        {
            int ret = AMDeviceConnectOrCheck();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("StartDiagnostics AMDeviceConnect result:" + ret);
                return false;
            }
            ret = AMDeviceStartSession();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("StartDiagnostics AMDeviceStartSession result:" + ret);
                DeviceDisconnect();
                return false;
            }

            socket_id = 0;
            // Secure start of the diagnostics relay.
            ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobile.diagnostics_relay", IntPtr.Zero, ref this.socket_id);
            if (ret != 0)
            {
                // The first failure resets the field and reconnects once, as the springboard start
                // does.
                socket_id = 0;
                DeviceStopSession();
                DeviceDisconnect();
                ret = AMDeviceConnectOrCheck();
                if (ret == 0)
                {
                    ret = AMDeviceStartSession();
                    if (ret == 0)
                    {
                        ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, "com.apple.mobile.diagnostics_relay", IntPtr.Zero, ref this.socket_id);
                        if (ret != 0)
                        {
                            DeviceStopSession();
                            DeviceDisconnect();
                            return false;
                        }
                    }
                }

            }
            // The returned context is not kept. As in InitAppIconSpringBoard, a failed reconnect
            // still reaches this line and returns true.
            AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(socket_id);
            return true;
        }

        public void CloseDiagnostics()
        {
            // Same close steps as CloseAppIconconnect, on the same field.
            if (socket_id > 0)
            {
                if (0 == AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_id)))
                {
                    if (socket_id > 0)
                        AppleMobileDeviceAPI.CFRelease(socket_id);
                }
                socket_id = 0;
            }
        }
        #endregion

        #region internal
        /// <summary>
        /// Reads SysCfgData from the internal domain as raw bytes; null on any failure. The session
        /// and connection stay open.
        /// </summary>
        public byte[] GetSyscfgData()
        {
            byte[] data = null;
            int ret = AMDeviceConnectOrCheck();
            if (ret == 0)
            {
                ret = AMDeviceStartSession();
                if (ret == 0)
                {
                    string localapp = "com.apple.mobile.internal";
                    IntPtr maintext = IntPtr.Zero;
                    try
                    {
                        IntPtr maindomain = AppleMobileDeviceAPI.StringToCFString(localapp);
                        IntPtr internalkey = AppleMobileDeviceAPI.StringToCFString("SysCfgData");
                        if (internalkey != IntPtr.Zero && maindomain != IntPtr.Zero)
                        {
                            // The value is read as CF data, not as a string.
                            maintext = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, maindomain, internalkey);
                            if (maintext != IntPtr.Zero)
                            {
                                IntPtr newBytePtr = IntPtr.Zero;
                                newBytePtr = AppleMobileDeviceAPI.CFDataGetBytePtr(maintext);
                                if (newBytePtr != IntPtr.Zero)
                                {
                                    int nBytes = AppleMobileDeviceAPI.CFDataGetLength(maintext);
                                    // An empty value returns null.
                                    if (nBytes > 0)
                                    {
                                        data = new byte[nBytes];
                                        for (int i = 0; i < nBytes; ++i)
                                        {
                                            Byte currentByte = Marshal.ReadByte(newBytePtr, i);//对指针ptr偏移i并读取其值
                                            data[i] = currentByte;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and null is returned.
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("AMDeviceStartSession Result:{0}", ret), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            return data;
        }


        #endregion

        #region  import to photos

        /// <summary>
        /// Sets whether video goes to the photo library and adds formats to the list. Formats are
        /// appended, so repeated calls can add duplicates, and a first call with formats creates
        /// the list without ".mov".
        /// </summary>
        public void SetVideoFormatImportToPhotos(bool isToPhoto, List<string> supportFormat = null)
        {
            isVideoToPhoto = isToPhoto;
            if (supportFormat != null && supportFormat.Count > 0)
            {
                // Created empty here, so the ".mov" default is not added.
                if (photoSupportFormat == null)
                    photoSupportFormat = new List<string>();
                photoSupportFormat.AddRange(supportFormat);
            }
            // Turning photo import off drops the format list, so the default ".mov" list is built
            // again on the next read.
            if (!isToPhoto)
                photoSupportFormat = null;
        }

        public bool IsImportVideoToPhoto
        {
            get {
                // The flag last set by SetVideoFormatImportToPhotos; false by default.
                return isVideoToPhoto;
            }
        }

        public List<string> GetPhotoSupportVideoFormat()
        {
            // The list is created lazily with ".mov" when nothing has been set.
            if (photoSupportFormat == null)
            {
                photoSupportFormat = new List<string>() { ".mov" };
            }
            // Returns the live list, so changes made by callers affect later reads.
            return photoSupportFormat;
        }

        #endregion

        #region Private
        /// <summary>
        /// Null until formats are added or the default is built.
        /// </summary>
        private List<string> photoSupportFormat = null;
        private bool isVideoToPhoto = false;
        #endregion
        #region events

        public event Action<IPhone, long> EventFileOrDirectoryOpenFailed;

        /// <summary>
        /// Raises the open-failure event with the device result code.
        /// </summary>
        public void OnEventFileOrDirectoryOpenFailed(long resultCode)
        {
            // A result code of 0 means success and raises no event.
            if (resultCode == 0)
                return;
            // Callers pass the code from a failed file or directory open.
            if (EventFileOrDirectoryOpenFailed != null)
                EventFileOrDirectoryOpenFailed(this, resultCode);
        }

        /// <summary>
        /// Raised once per AsyncCopyFileFromDevice with the first 12 bytes of the first block.
        /// </summary>
        public event Action<byte[]> EventFileFormatConvert;

        /// <summary>
        /// When several handlers are attached, the stream returned by the last one is used.
        /// </summary>
        public event Func<Stream, Stream> EventConvertFile;
        /// <summary>
        /// Lets a subscriber replace the source stream before a copy between devices.
        /// </summary>
        public Stream OnEventConvertFile(Stream stream)
        {
            if (EventConvertFile != null)
            {
                return EventConvertFile(stream);
            }
            // With no converter attached, the original stream is returned.
            return stream;
        }


        #endregion
        #region GetNewUdid
        /// <summary>
        /// A 40-character ID without dashes is returned as it is. Otherwise the ID is the lowercase
        /// hex SHA-1 of serial, ECID, Wi-Fi address and Bluetooth address joined together. Both
        /// addresses must already be in _dic, or the lookup throws.
        /// </summary>
        public string CalculateUdid()
        {
            // Example: a 40-character hex identifier without dashes passes through unchanged.
            if (_uuid.Length == 40 && !_uuid.Contains("-"))
            {
                return _uuid;
            }

            // SHA-1 gives 20 bytes, which become 40 hex characters.
            var sha1 = new SHA1CryptoServiceProvider();
            // Missing keys throw KeyNotFoundException; ECID is written in decimal.
            string tmpUdid = string.Format("{0}{1}{2}{3}", _serialNumber, ECID, _dic["WiFiAddress"], _dic["BluetoothAddress"]);
            // The UTF-8 bytes of the joined string are hashed.
            var btHash = Encoding.UTF8.GetBytes(tmpUdid);
            string newUdid = "";


            var shaHash = sha1.ComputeHash(btHash);

            for (int i = 0; i < shaHash.Length; ++i)
            {
                // Each hash byte gives two hex digits, so the result is 40 characters long.
                newUdid += shaHash[i].ToString("x2");
            }
            // The hex digits are already lowercase.
            return newUdid.ToLower();
        }

        #endregion

        #region setup wizard
        public bool IsSetupDown()
        {
            // Reads SetupDone from the com.apple.purplebuddy domain; true only for "1". It does
            // not connect or start a session itself.
            return AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.purplebuddy", "SetupDone") == "1";
        }
        #endregion

        #region Private Methods

        //获取设备信息
        private bool GetDeviceBaseData()
        {
            // Starts the session and fills the base info; on a session failure it stores the code
            // and returns false.
            Log.WriteInfo("get device infomation");

            // Session for the value reads below.
            int ret = AMDeviceStartSession();
            if (ret != 0)
            {
                Log.WriteInfo("get device infomation failed, can not open session");
                ConnectResult = ret;
                ret = DeviceStopSession();
                ret = DeviceDisconnect();

                if (ConnectResult == -402653165)
                {
                    // Driver exception for this code, after cleanup.
                    throw new IPhoneConnector.Exceptions.MobileDriverVersionTooLowException();
                }

                return false;
            }

            // Fills the serial, ECID, versions, identifier and cache values.
            GetDeviceBaseInfo();

            // ret still holds the session start result here, which was 0, so this branch never
            // runs after a successful start.
            if (ret != 0)
            {
                ConnectResult = ret;
                Log.WriteInfo("AMDeviceStopSession is error. ret:" + ret);
                return false;
            }
            // True after a successful session start.
            return true;
        }

        //获取 基础信息
        private void GetDeviceBaseInfo()
        {
            // NUL characters are stripped from the device name, serial and class before caching.
            string deviceName = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceName");
            if (!string.IsNullOrEmpty(deviceName))
            {
                deviceName = deviceName.Replace("\0", "");
            }
            FillDictionary("DeviceName", deviceName);
            _serialNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SerialNumber");
            if (!string.IsNullOrEmpty(_serialNumber))
            {
                _serialNumber = _serialNumber.Replace("\0", "");
            }
            FillDictionary("SerialNumber", _serialNumber);
            // ECID through a native helper.
            _ecid = AppleMobileDeviceAPI.GetNormalDeviceECID(DeviceHandle);
            string machineType = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceClass");

            if (!string.IsNullOrEmpty(machineType))
            {
                machineType = machineType.Replace("\0", "");
            }
            FillDictionary("DeviceClass", machineType);
            string productVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            // Cached as read, without NUL stripping.
            FillDictionary("ProductVersion", productVersion);
            // Parsed version; for example "14.7.1" becomes 14.7.1.
            Device_VERSION = GetDeviceVersion(productVersion);//OS Version

            // The device identifier string is preferred for _uuid.
            IntPtr uidinfo = AppleMobileDeviceAPI.AMDeviceCopyDeviceIdentifier(DeviceHandle);
            _uuid = AppleMobileDeviceAPI.CFStringRefToString(uidinfo);
            if (String.IsNullOrEmpty(_uuid))
            {
                // When the identifier string is empty, UniqueDeviceID from lockdown is used
                // instead.
                _uuid = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "UniqueDeviceID");
            }

            _firmwareVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "FirmwareVersion");
            // Read again for the public property.
            _productVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            //获取 设备 电量
            var BatteryCurrentCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.battery", "BatteryCurrentCapacity");
            // Battery level cached under BatteryCurrentCapacity.
            FillDictionary("BatteryCurrentCapacity", BatteryCurrentCapacity);
            //获取 设备 可用空间
            var totalDataAvailable = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDataAvailable");
            // Free data space cached as text.
            FillDictionary("TotalDataAvailable", totalDataAvailable);
            var totalDiskCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDiskCapacity");
            FillDictionary("TotalDiskCapacity", totalDiskCapacity);
            // ProductType is cached with NULs removed; _productType is not changed here.
            string productType = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductType").Replace("\0", "");
            FillDictionary("ProductType", productType);
            string strRegion = AppleMobileDeviceAPI.AMDeviceCopyValueStr(DeviceHandle, "com.apple.mobile.iTunes.store", "Storefront");
        }

        //获取设备版本
        private Version GetDeviceVersion(string version)
        {
            // Default that TryParse overwrites.
            Version VERSION = new Version("1.0.0");
            try
            {
                string productVersion = _dic["ProductVersion"];

                // A version string that cannot be parsed leaves VERSION null.
                Version.TryParse(version, out VERSION);

            }
            catch (Exception ex)
            {
                Log.WriteInfo("Get device version is exception:" + ex.Message);
            }
            // Example: "16.1" gives Major 16, Minor 1 and Build -1.
            return VERSION;
        }

        /// <summary>
        /// Adds the key or overwrites its value, so repeated reads never throw on duplicate keys.
        /// </summary>
        private void FillDictionary(string key, string value)
        {
            if (_dic.ContainsKey(key))
            {
                _dic[key] = value;
            }
            else
            {
                _dic.Add(key, value);
            }
        }

        /// <summary>
        /// Reads a fixed set of lockdown values into a new dictionary, with integer flags turned
        /// into booleans; null when connecting or the session fails. It also updates
        /// IsPasswordProtection.
        /// </summary>
        public Dictionary<string, object> GetDeviceDetailedDatas()
        {
            Log.WriteInfo("get device detail info");

            int ret = AMDeviceConnectOrCheck();
            if (ret != 0)
            {
                Log.WriteInfo(string.Format("AMDeviceConnect Is Failed, AMDeviceConnect: {0}", ret));
                return null;
            }

            ret = AMDeviceStartSession();
            if (ret != 0)
            {
                Log.WriteInfo(string.Format("AMDeviceStartSession Is Failed, AMDeviceStartSession: {0}", ret));
                ret = DeviceStopSession();
                ret = DeviceDisconnect();
                return null;
            }

            Dictionary<string, object> DeviceInfo = new Dictionary<string, object>();
            object DeviceName = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceName");
            // Text values are stored as objects; the caller must cast.
            DeviceInfo.Add("DeviceName", DeviceName);
            string DeviceClass = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceClass");

            DeviceInfo.Add("DeviceClass", DeviceClass);
            object ProductType = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductType");


            DeviceInfo.Add("ProductType", ProductType);
            object ProductVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            DeviceInfo.Add("ProductVersion", ProductVersion);
            object UniqueDeviceID = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "UniqueDeviceID");
            DeviceInfo.Add("DeviceUUID", UniqueDeviceID);
            object ModelNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ModelNumber");
            DeviceInfo.Add("ModelNumber", ModelNumber);
            object BuildVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BuildVersion");
            DeviceInfo.Add("BuildVersion", BuildVersion);
            object HardwareModel = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "HardwareModel");
            DeviceInfo.Add("HardwareModel", HardwareModel);
            object DeviceColor = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceColor");
            DeviceInfo.Add("DeviceColor", DeviceColor);
            object RegionInfo = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "RegionInfo");
            DeviceInfo.Add("RegionInfo", RegionInfo);
            object CPUArchitecture = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "CPUArchitecture");
            DeviceInfo.Add("CPUArchitecture", CPUArchitecture);
            object WiFiAddress = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "WiFiAddress");
            DeviceInfo.Add("WiFiAddress", WiFiAddress);
            object BluetoothAddress = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BluetoothAddress");
            DeviceInfo.Add("BluetoothAddress", BluetoothAddress);
            object FirmwareVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "FirmwareVersion");
            DeviceInfo.Add("FirmwareVersion", FirmwareVersion);
            object ActivationState = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ActivationState");
            DeviceInfo.Add("ActivationState", ActivationState);
            Int64 ActivationStateAcknowledged = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "ActivationStateAcknowledged");
            // Integer flags become booleans; for example 1 gives true and 0 false.
            DeviceInfo.Add("ActivationStateAcknowledged", ActivationStateAcknowledged == 0 ? false : true);
            object BasebandVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BasebandVersion");
            DeviceInfo.Add("BasebandVersion", BasebandVersion);
            object BasebandBootloaderVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BasebandBootloaderVersion");
            DeviceInfo.Add("BasebandBootloaderVersion", BasebandBootloaderVersion);
            Int64 BasebandChipId = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "BasebandChipId");
            DeviceInfo.Add("BasebandChipId", BasebandChipId);
            Int64 BasebandGoldCertId = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "BasebandGoldCertId");
            DeviceInfo.Add("BasebandGoldCertId", BasebandGoldCertId);
            object IntegratedCircuitCardIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "IntegratedCircuitCardIdentity");
            DeviceInfo.Add("IntegratedCircuitCardIdentity", IntegratedCircuitCardIdentity);
            object InternationalMobileEquipmentIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "InternationalMobileEquipmentIdentity");
            DeviceInfo.Add("InternationalMobileEquipmentIdentity", InternationalMobileEquipmentIdentity);
            object InternationalMobileSubscriberIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "InternationalMobileSubscriberIdentity");
            DeviceInfo.Add("InternationalMobileSubscriberIdentity", InternationalMobileSubscriberIdentity);
            object MLBSerialNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "MLBSerialNumber");
            DeviceInfo.Add("MLBSerialNumber", MLBSerialNumber);
            Int64 PasswordProtected = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "PasswordProtected");
            // Also updates the value behind IsPasswordProtection.
            _isPasswordProtection = PasswordProtected == 0 ? false : true;
            DeviceInfo.Add("PasswordProtected", _isPasswordProtection);
            object PhoneNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "PhoneNumber");
            DeviceInfo.Add("PhoneNumber", PhoneNumber);
            Int64 ProductionSOC = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "ProductionSOC");
            DeviceInfo.Add("ProductionSOC", ProductionSOC == 0 ? false : true);
            object SDIOProductInfo = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SDIOProductInfo");
            DeviceInfo.Add("SDIOProductInfo", SDIOProductInfo);
            object SIMStatus = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SIMStatus");
            DeviceInfo.Add("SIMStatus", SIMStatus);
            Int64 TimeIntervalSince1970 = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeIntervalSince1970");
            DeviceInfo.Add("TimeIntervalSince1970", TimeIntervalSince1970);
            object TimeZone = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "TimeZone");
            DeviceInfo.Add("TimeZone", TimeZone);
            Int64 TimeZoneOffsetFromUTC = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeZoneOffsetFromUTC");
            DeviceInfo.Add("TimeZoneOffsetFromUTC", TimeZoneOffsetFromUTC);
            Int64 UniqueChipID = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "UniqueChipID");
            DeviceInfo.Add("UniqueChipID", UniqueChipID);
            Int64 Uses24HourClock = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "Uses24HourClock");
            DeviceInfo.Add("Uses24HourClock", Uses24HourClock == 0 ? false : true);
            Int64 iTunesHasConnected = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "iTunesHasConnected");
            DeviceInfo.Add("iTunesHasConnected", iTunesHasConnected == 0 ? false : true);

            #region  获取 电量
            string BatteryIsCharging = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.battery", "BatteryIsCharging");
            // Any value other than "0", including an empty one, counts as charging.
            DeviceInfo.Add("BatteryIsCharging", BatteryIsCharging == "0" ? false : true);

            var BatteryCurrentCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.battery", "BatteryCurrentCapacity");
            DeviceInfo.Add("BatteryCurrentCapacity", BatteryCurrentCapacity);
            #endregion

            Log.WriteInfo("get device detail info end");
            // The session and connection stay open.
            return DeviceInfo;
        }

        #region disk values
        /// <summary>
        /// Refreshes the property cache and then reads file system info from the main AFC
        /// connection; a blank result is returned when AFC cannot answer.
        /// </summary>
        public AFCDeviceInfo QueryDeviceInfo()
        {
            Log.WriteInfo("quert device file system info");

            IntPtr afcdeviceinfo = new IntPtr();
            AFCDeviceInfo afcdeviceresult = new AFCDeviceInfo();
            Int64 error = 0;
            try
            {
                // Fills the cache with device values; an exception is logged and the AFC query
                // still runs.
                GetDeviceProperty();
            }
            catch (Exception ex)
            {
                Log.WriteInfo(string.Format("get device property ex:{0}", ex));
            }
            // A watcher thread tries to restart AFC while the info query is running. Setting the
            // flag to 1 afterwards stops its retries.
            asyncWait = new AsyncWaitData();
            asyncWait.Flag = 0;
            try
            {
                // The query and the watcher thread run only when the main AFC connection is open.
                if (_afcHandle != IntPtr.Zero)
                {
                    System.Threading.Thread thd = new System.Threading.Thread(new System.Threading.ThreadStart(WaitForAFCRestart));
                    thd.Name = "afc_wait_thread";
                    thd.Start();
                    // Asks the main AFC connection for device file system info.
                    error = AppleMobileDeviceAPI.AFCDeviceInfoOpen(_afcHandle, ref afcdeviceinfo, 3000);
                }
            }
            catch (Exception ex)
            {
                Log.WriteInfo("device info open ex: " + ex.Message);
            }
            if (error == 0)
            {
                // Keys come back as text; numbers are parsed with TryParse, so bad values keep the
                // defaults.
                Dictionary<string, string> diskvalues = AppleMobileDeviceAPI.ReadDictionary(afcdeviceinfo);
                if (diskvalues != null)
                {
                    if (diskvalues.ContainsKey("Model"))
                    {
                        afcdeviceresult.Model = diskvalues["Model"];
                    }
                    if (diskvalues.ContainsKey("FSFreeBytes") && diskvalues["FSFreeBytes"] != null)
                    {
                        Int64 freebytes = 0;

                        if (Int64.TryParse(diskvalues["FSFreeBytes"], out freebytes))
                        {
                            afcdeviceresult.FileSystemFreeBytes = freebytes;
                        }
                    }
                    if (diskvalues.ContainsKey("FSTotalBytes") && diskvalues["FSTotalBytes"] != null)
                    {
                        Int64 totalbytes = 0;

                        if (Int64.TryParse(diskvalues["FSTotalBytes"], out totalbytes))
                        {
                            afcdeviceresult.FileSystemTotalBytes = totalbytes;
                        }
                    }
                    if (diskvalues.ContainsKey("FSBlockSize") && diskvalues["FSBlockSize"] != null)
                    {
                        int blocksize = 0;
                        if (int.TryParse(diskvalues["FSBlockSize"], out blocksize))
                        {
                            afcdeviceresult.FileSystemBlockSize = blocksize;
                        }
                    }
                }
            }
            // Stops the watcher's retries on both success and failure.
            asyncWait.Flag = 1;

            Log.WriteInfo("quert device file system info end");
            return afcdeviceresult;
        }

        /// <summary>
        /// Reads ProductVersion and ProductType without starting a session; nothing is read when
        /// connecting fails.
        /// </summary>
        void GetGAProperty()
        {
            if (AMDeviceConnectOrCheck() != 0)
            {
                return;
            }
            _productVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            _productType = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductType");
        }

        /// <summary>
        /// Fills the cache and several fields from lockdown; it returns quietly when connecting or
        /// the session fails.
        /// </summary>
        void GetDeviceProperty()
        {
            if (AMDeviceConnectOrCheck() != 0)
            {
                return;
            }
            if (AMDeviceStartSession() != 0)
            {
                return;
            }

            IntPtr uidinfo = AppleMobileDeviceAPI.AMDeviceCopyDeviceIdentifier(DeviceHandle);
            // The identifier only fills _uuid when it is still empty; an existing value is kept.
            if (String.IsNullOrEmpty(_uuid))
                _uuid = AppleMobileDeviceAPI.CFStringRefToString(uidinfo);
            _firmwareVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "FirmwareVersion");
            _productVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            _serialNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SerialNumber");
            //启动 使用情况统计
            AppleMobileDeviceAPI.AMDeviceCopyValueStr(DeviceHandle, "com.apple.disk_usage", "CalculateDiskUsage");
            //TotalDataAvailable
            var TotalDataAvailable = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDataAvailable");
            FillDictionary("TotalDataAvailable", TotalDataAvailable);
            //TotalDataCapacity
            var TotalDataCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDataCapacity");
            FillDictionary("TotalDataCapacity", TotalDataCapacity);
            //TotalDiskCapacity
            var TotalDiskCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDiskCapacity");
            FillDictionary("TotalDiskCapacity", TotalDiskCapacity);
            //TotalSystemAvailable
            var TotalSystemAvailable = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalSystemAvailable");
            FillDictionary("TotalSystemAvailable", TotalSystemAvailable);
            //TotalSystemCapacity
            var TotalSystemCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalSystemCapacity");
            FillDictionary("TotalSystemCapacity", TotalSystemCapacity);
            //获取 软件所占用空间
            string MobileApplicationUsage = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "MobileApplicationUsage");
            FillDictionary("MobileApplicationUsage", MobileApplicationUsage);
            //获取电量，可用空间
            GetDeviceBarDatas();
            //获取硬件版本
            try
            {
                // Cached under HardwareModel.
                object ModelNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "HardwareModel");
                if (ModelNumber != null)
                {
                    FillDictionary("HardwareModel", ModelNumber.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteInfo("get device hardware model ex:" + ex.Message);
            }
            //获取Distinct identity
            var unid = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "", "UniqueChipID");
            // UniqueChipID read as text from the global domain.
            FillDictionary("UniqueChipID", unid);
            //wirzard加密
            string Encryption = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.backup", "WillEncrypt");
            // Backup encryption flag cached under Encryption.
            FillDictionary("Encryption", Encryption);

            // Each key is read from the global domain and cached under the same name.
            string[] arry = new string[] { "ActivationState", "RegionInfo", "DeviceName", "DeviceColor", "DeviceClass", "PhoneNumber", "ProductType", "ProductVersion", "SerialNumber", "TimeZone", "TimeZoneOffsetFromUTC", "UniqueDeviceID", "WiFiAddress", "BluetoothAddress" };
            for (int i = 0; i < arry.Length; i++)
            {
                string value = "";
                // This key is read as a number and stored as its decimal text.
                if ("TimeZoneOffsetFromUTC" == arry[i].ToString())
                {
                    value = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, arry[i]).ToString();

                }
                else
                {
                    // Other keys are read as text with NULs removed.
                    value = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, arry[i]).Replace("\0", "");
                }
                FillDictionary(arry[i], value);
            }

            // Any value other than "0", including empty, counts as supported.
            _supportWifi = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.wireless_lockdown", "SupportsWifiSyncing") == "0" ? false : true;
            _airSync = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.iTunes", "SupportsAirTraffic") == "0" ? false : true;
        }

        /// <summary>
        /// Reads clock, zone and airplane values into the cache; it does not connect or start a
        /// session itself.
        /// </summary>
        public void GetDeviceBarDatas()
        {
            Int64 AirplaneMode = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "AirplaneMode");
            // Cached as decimal text.
            FillDictionary("AirplaneMode", AirplaneMode.ToString());

            Int64 TimeIntervalSince1970 = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeIntervalSince1970");
            FillDictionary("TimeIntervalSince1970", TimeIntervalSince1970.ToString());
            object TimeZone = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "TimeZone");
            FillDictionary("TimeZone", TimeZone.ToString());
            Int64 TimeZoneOffsetFromUTC = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeZoneOffsetFromUTC");
            FillDictionary("TimeZoneOffsetFromUTC", TimeZoneOffsetFromUTC.ToString());
            Int64 Uses24HourClock = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "Uses24HourClock");
            // Cached as "true" or "false" text.
            FillDictionary("Uses24HourClock", Uses24HourClock == 0 ? "false" : "true");
        }

        /// <summary>
        /// wait for afc restart
        /// </summary>
        public void WaitForAFCRestart()
        {
            // Waits 4 seconds, then retries every 2 seconds while the query has not finished. Each
            // retry recurses, so the stack grows with the number of retries.
            System.Threading.Thread.Sleep(4000);
            // Retries only while the query flag is 0.
            if (asyncWait != null && asyncWait.Flag == 0)
            {
                if (AMDeviceConnectOrCheck() == 0)
                {
                    if (AMDeviceStartSession() == 0)
                    {
                        Int64 soketid = 0;
                        // Restarts the AFC service; the new service value is kept only in a local
                        // variable and not stored in any field.
                        StartSecureAFCService(ref soketid);
                    }
                }
                System.Threading.Thread.Sleep(2000);
                if (asyncWait != null && asyncWait.Flag == 0)
                {
                    WaitForAFCRestart();
                }
            }
        }

        //刷新使用统计
        public void RefreshAppUsage()
        {
            // Asks the disk usage domain to recalculate and then caches MobileApplicationUsage;
            // nothing happens when connecting or the session fails.
            if (AMDeviceConnectOrCheck() == 0)
            {
                if (AMDeviceStartSession() == 0)
                {
                    //启动 使用情况统计
                    AppleMobileDeviceAPI.AMDeviceCopyValueStr(DeviceHandle, "com.apple.disk_usage", "CalculateDiskUsage");
                    //获取 软件所占用空间
                    string MobileApplicationUsage = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "MobileApplicationUsage");
                    FillDictionary("MobileApplicationUsage", MobileApplicationUsage);
                }
            }
        }

        /// <summary>
        /// Returns free data bytes, or 0 when connecting or the session fails or the value is
        /// empty.
        /// </summary>
        public Int64 RefreshDiskAvailableData()
        {
            Int64 TotalDataAvailable = 0;
            if (AMDeviceConnectOrCheck() == 0)
            {
                if (AMDeviceStartSession() == 0)
                {
                    var TotalDataAvailableStr = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDataAvailable");
                    // long.Parse throws on non-numeric text, and nothing here catches it.
                    if (!string.IsNullOrEmpty(TotalDataAvailableStr))
                        TotalDataAvailable = long.Parse(TotalDataAvailableStr);
                }
            }
            return TotalDataAvailable;
        }
        #endregion


        //edit device name
        public bool SetDeviceNameMethod(string deviceName)
        {
            // Empty names are refused without any device call.
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }
            bool result = false;
            // Each step runs only if the previous one returned 0; true only when the value was
            // written.
            if (AMDeviceConnectOrCheck() == 0 && AMDeviceStartSession() == 0 && AppleMobileDeviceAPI.AMDDeviceSetValueMethod(DeviceHandle, 0, "DeviceName", deviceName) == 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reads four identity values without connecting or starting a session; each read has its
        /// own catch, so a failure leaves "" for that key only.
        /// </summary>
        public Dictionary<string, string> OnceAgainDeviceProperty()
        {
            Dictionary<string, string> deviceInfo = new Dictionary<string, string>();

            string buildVersion = "";
            try
            {
                buildVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BuildVersion");
            }
            catch
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read device buildversion is error.");
                buildVersion = "";
            }
            deviceInfo.Add("BuildVersion", buildVersion);

            string ICCID = "";
            try
            {
                ICCID = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "IntegratedCircuitCardIdentity");
            }
            catch
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read device ICCID is error.");
                ICCID = "";
            }
            deviceInfo.Add("ICCID", ICCID);
            string IMEI = "";
            try
            {
                IMEI = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "InternationalMobileEquipmentIdentity");
            }
            catch
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read device IMEI is error.");
                IMEI = "";
            }
            deviceInfo.Add("IMEI", IMEI);

            string targetIdentifier = "";
            try
            {
                targetIdentifier = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "UniqueDeviceID");
            }
            catch
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read device uniqueID is error.");
                targetIdentifier = "";
            }
            deviceInfo.Add("TargetIdentifier", targetIdentifier);


            return deviceInfo;
        }

        #endregion

        #region shut down device and restart
        /// <summary>
        /// Same reads as GetDeviceDetailedDatas plus RegulatoryModelNumber, EthernetAddress and
        /// TotalDiskCapacity; null when connecting or the session fails. The session and connection
        /// stay open.
        /// </summary>
        public Dictionary<string, object> GetDeviceInfo()
        {
            int ret = AMDeviceConnectOrCheck();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceConnect Is Failed, AMDeviceConnect: {0}", ret));
                return null;
            }

            ret = AMDeviceStartSession();
            if (ret != 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AMDeviceStartSession Is Failed, AMDeviceStartSession: {0}", ret));
                ret = DeviceStopSession();
                ret = DeviceDisconnect();
                return null;
            }

            Dictionary<string, object> DeviceInfo = new Dictionary<string, object>();
            object DeviceName = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceName");
            DeviceInfo.Add("DeviceName", DeviceName);
            string DeviceClass = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceClass");

            DeviceInfo.Add("DeviceClass", DeviceClass);
            object ProductType = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductType");


            DeviceInfo.Add("ProductType", ProductType);
            object ProductVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ProductVersion");
            DeviceInfo.Add("ProductVersion", ProductVersion);
            object UniqueDeviceID = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "UniqueDeviceID");
            DeviceInfo.Add("DeviceUUID", UniqueDeviceID);
            object ModelNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ModelNumber");
            DeviceInfo.Add("ModelNumber", ModelNumber);
            object BuildVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BuildVersion");
            DeviceInfo.Add("BuildVersion", BuildVersion);
            object HardwareModel = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "HardwareModel");
            DeviceInfo.Add("HardwareModel", HardwareModel);
            object DeviceColor = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "DeviceColor");
            DeviceInfo.Add("DeviceColor", DeviceColor);
            object RegionInfo = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "RegionInfo");
            DeviceInfo.Add("RegionInfo", RegionInfo);
            object CPUArchitecture = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "CPUArchitecture");
            DeviceInfo.Add("CPUArchitecture", CPUArchitecture);
            object WiFiAddress = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "WiFiAddress");
            DeviceInfo.Add("WiFiAddress", WiFiAddress);
            object BluetoothAddress = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BluetoothAddress");
            DeviceInfo.Add("BluetoothAddress", BluetoothAddress);
            object FirmwareVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "FirmwareVersion");
            DeviceInfo.Add("FirmwareVersion", FirmwareVersion);
            object ActivationState = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "ActivationState");
            DeviceInfo.Add("ActivationState", ActivationState);
            Int64 ActivationStateAcknowledged = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "ActivationStateAcknowledged");
            DeviceInfo.Add("ActivationStateAcknowledged", ActivationStateAcknowledged == 0 ? false : true);
            object BasebandVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BasebandVersion");
            DeviceInfo.Add("BasebandVersion", BasebandVersion);
            object BasebandBootloaderVersion = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "BasebandBootloaderVersion");
            DeviceInfo.Add("BasebandBootloaderVersion", BasebandBootloaderVersion);
            Int64 BasebandChipId = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "BasebandChipId");
            DeviceInfo.Add("BasebandChipId", BasebandChipId);
            Int64 BasebandGoldCertId = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "BasebandGoldCertId");
            DeviceInfo.Add("BasebandGoldCertId", BasebandGoldCertId);
            object IntegratedCircuitCardIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "IntegratedCircuitCardIdentity");
            DeviceInfo.Add("IntegratedCircuitCardIdentity", IntegratedCircuitCardIdentity);
            object InternationalMobileEquipmentIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "InternationalMobileEquipmentIdentity");
            DeviceInfo.Add("InternationalMobileEquipmentIdentity", InternationalMobileEquipmentIdentity);
            object InternationalMobileSubscriberIdentity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "InternationalMobileSubscriberIdentity");
            DeviceInfo.Add("InternationalMobileSubscriberIdentity", InternationalMobileSubscriberIdentity);
            object MLBSerialNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "MLBSerialNumber");
            DeviceInfo.Add("MLBSerialNumber", MLBSerialNumber);
            Int64 PasswordProtected = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "PasswordProtected");
            // Also updates the value behind IsPasswordProtection.
            _isPasswordProtection = PasswordProtected == 0 ? false : true;
            DeviceInfo.Add("PasswordProtected", _isPasswordProtection);
            object PhoneNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "PhoneNumber");
            DeviceInfo.Add("PhoneNumber", PhoneNumber);
            Int64 ProductionSOC = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "ProductionSOC");
            DeviceInfo.Add("ProductionSOC", ProductionSOC == 0 ? false : true);
            object SDIOProductInfo = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SDIOProductInfo");
            DeviceInfo.Add("SDIOProductInfo", SDIOProductInfo);
            object SIMStatus = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "SIMStatus");
            DeviceInfo.Add("SIMStatus", SIMStatus);
            Int64 TimeIntervalSince1970 = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeIntervalSince1970");
            DeviceInfo.Add("TimeIntervalSince1970", TimeIntervalSince1970);
            object TimeZone = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "TimeZone");
            DeviceInfo.Add("TimeZone", TimeZone);
            Int64 TimeZoneOffsetFromUTC = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "TimeZoneOffsetFromUTC");
            DeviceInfo.Add("TimeZoneOffsetFromUTC", TimeZoneOffsetFromUTC);
            Int64 UniqueChipID = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "UniqueChipID");
            DeviceInfo.Add("UniqueChipID", UniqueChipID);
            Int64 Uses24HourClock = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "Uses24HourClock");
            DeviceInfo.Add("Uses24HourClock", Uses24HourClock == 0 ? false : true);
            Int64 iTunesHasConnected = AppleMobileDeviceAPI.AMDeviceCopyValueForInt(DeviceHandle, 0, "iTunesHasConnected");
            DeviceInfo.Add("iTunesHasConnected", iTunesHasConnected == 0 ? false : true);
            string BatteryIsCharging = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.battery", "BatteryIsCharging");
            // Any value other than "0" counts as charging.
            DeviceInfo.Add("BatteryIsCharging", BatteryIsCharging == "0" ? false : true);
            string BatteryCurrentCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.mobile.battery", "BatteryCurrentCapacity");
            DeviceInfo.Add("BatteryCurrentCapacity", BatteryCurrentCapacity);
            string RegulatoryModelNumber = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "RegulatoryModelNumber");
            DeviceInfo.Add("RegulatoryModelNumber", RegulatoryModelNumber);
            object EthernetAddress = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, 0, "EthernetAddress");
            DeviceInfo.Add("EthernetAddress", EthernetAddress);
            string TotalDiskCapacity = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, "com.apple.disk_usage", "TotalDiskCapacity");
            DeviceInfo.Add("TotalDiskCapacity", TotalDiskCapacity);

            return DeviceInfo;
        }

        /// <summary>
        /// Sends any request dictionary over the shared socket_id and returns the parsed reply, or
        /// null; it talks to whichever service currently holds that field.
        /// </summary>
        public object GetDeviceInfo(Dictionary<string, object> sendDictionary)
        {
            // Reply bytes, or null or empty when nothing came back.
            byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, sendDictionary);
            object result = null;
            if (data != null && data.Length > 0)
            {
                try
                {
                    result = ToolsHelper.Plist.PListReadWrite.readPlist(data);
                }
                catch (Exception ex)
                {
                    result = null;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("GetDeviceInfo Exception:"+ex.ToString());
                }
            }

            return result;
        }

        //获取起始屏幕背景图片
        public byte[] getHomeScreenWallpaper(string path = "")
        {
            // Request sent to the springboard service in socket_id, which must already be open.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("command", "getHomeScreenWallpaperPNGData");

            byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, dict);
            if (data != null && data.Length > 0)
            {

                // The reply is parsed outside any try, so a parse error reaches the caller.
                var wallpaper = ToolsHelper.Plist.PListReadWrite.readPlist(data) as Dictionary<string, object>;
                if (wallpaper != null && wallpaper.ContainsKey("pngData"))
                {
                    // PNG bytes of the home screen wallpaper.
                    var imgdata= (Byte[])wallpaper["pngData"];
                    //保存图片到本地
                    if(!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            // The image is written only when the old file could be removed.
                            if (ToolsHelper.Tool.Tools.TryDeleteFile(path))
                            {
                                // FileMode.Create replaces any file of that name.
                                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    using (BinaryWriter bw = new BinaryWriter(fs))
                                    {
                                        bw.Write(imgdata);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Write home screen background image exception:"+ex.Message);
                        }
                    }
                    // Returned whether or not saving worked.
                    return  imgdata;
                }
            }
            // Null when there was no reply or no pngData.
            return null;
        }


        //获取预览背景图片
        public byte[] getScreenPreview()
        {
            // Opens the springboard service first; an empty array means it could not be opened,
            // and null means no preview was returned.
            if (!InitAppIconSpringBoard())
            {
                // An empty array, not null, when the service could not be opened.
                return new byte[0];
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("command", "getWallpaperPreviewImage");
            // Asks for the preview of the home screen wallpaper.
            dict.Add("wallpaperName", "homescreen");

            // The service opened above stays open after this method.
            byte[] data = UtilityTool.SendMsgWaitReceiveData(socket_id, dict);
            if (data != null && data.Length > 0)
            {
                try
                {
                    var wallpaper = ToolsHelper.Plist.PListReadWrite.readPlist(data) as Dictionary<string, object>;
                    if (wallpaper != null && wallpaper.ContainsKey("pngData"))
                    {
                       return  (byte[])wallpaper["pngData"];
                    }
                }
                catch(Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Convert home screen background preview exception:"+ex.Message);
                }
            }

            return null;
        }
        #endregion

        #region screenshot
        /// <summary>
        /// The existing springboard connection is closed and reopened before the screenshot
        /// exchange. Returns the received reply, or null when the exchange fails.
        /// </summary>
        public byte[] getScreenShot()
        {
            // Closes any service in socket_id before opening the springboard service again.
            CloseAppIconconnect();
            if (!InitAppIconSpringBoard())
            {
                return null;
            }
            List<object> sl = null;
            // The version exchange must come before the screenshot request; the reply is read and
            // thrown away.
            Byte[] message = ToolsHelper.Plist.PListReadWrite.writeBinary(new List<object>() { "DLMessageVersionExchange", "DLVersionsOk", 100 });

            // Body length for the header.
            int imsglen = message.Length;

            // Big-endian 4-byte header, as in SetAppIconState.
            byte[] msglen = ReByte(BitConverter.GetBytes(imsglen));

            // A short header send closes the session and connection.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, msglen, 4) != 4)
            {
                DeviceStopSession();
                DeviceDisconnect();
                return null;
            }

            AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, message, imsglen);

            Byte[] recvDataheadLen = new byte[4];

            // Reads the reply header; its result is not checked.
            AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_id, recvDataheadLen, 4);
            // The received 4-byte header is big-endian and is reversed before being read as an
            // int.
            int recvdatalen = BitConverter.ToInt32(ReByte(recvDataheadLen), 0);

            // Sized from the header; the reply is read in one call.
            Byte[] recvData = new byte[recvdatalen];

            AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_id, recvData, recvdatalen);
            // Parsed and discarded.
            ToolsHelper.Plist.PListReadWrite.readPlist(recvData);


            // Screenshot request: a process-message array with a dictionary that gives the message
            // type.
            List<object> screenShotRequest = new List<object> { "DLMessageProcessMessage" };

            Dictionary<string, object> objDict = new Dictionary<string, object>();
            objDict.Add("MessageType", "ScreenShotRequest");
            screenShotRequest.Add(objDict);

            message = ToolsHelper.Plist.PListReadWrite.writeBinary(screenShotRequest);

            imsglen = message.Length;

            // New header for the screenshot request.
            msglen = ReByte(BitConverter.GetBytes(imsglen));
            AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, msglen, 4);

            AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_id, message, imsglen);

            recvDataheadLen = new byte[4];

            // Header of the screenshot reply.
            AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_id, recvDataheadLen, 4);

            // Example: header 00 00 10 00 gives 4096 bytes.
            int length = BitConverter.ToInt32(ReByte(recvDataheadLen), 0);

            int recvflag = 0;
            // A zero or negative length returns null.
            if (length > 0)
            {
                //准备容器来接收数据
                List<byte> datalist = new List<byte>();
                byte[] readbyte = null;
                try
                {
                    readbyte = new byte[length];
                    // The receive can return fewer bytes than asked for.
                    recvflag = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_id, readbyte, length);
                }
                catch
                {
                    readbyte = null;
                }
                //返回空则结束本次调用
                if (readbyte == null)
                    return null;
                //短时间的调用来接收比较多的数据
                if (recvflag != length)
                {
                    //一直循环调用知道数据收完
                    while (true)
                    {
                        // Stops when a receive returns nothing or fails.
                        if (recvflag <= 0)
                            break;
                        //将收到的数据放到List<byte>中
                        for (var i = 0; i < recvflag; i++)
                        {
                            // Each chunk is appended in order.
                            datalist.Add(readbyte[i]);
                        }
                        //如果已经接受的数据等于完整的大小则结束循环
                        if (recvflag == length)
                        {
                            break;
                        }
                        //如果没有接收到完整的数据则改变参数来接收后面的数据保证所有数据都收到
                        else
                        {
                            // Length becomes the number of bytes still missing, so each later
                            // receive asks only for the remainder.
                            length = length - recvflag;
                            readbyte = new byte[length];
                            // Example: for 1000 bytes, a first receive of 600 leaves 400 to ask
                            // for next; a receive of those 400 ends the loop with all 1000 bytes
                            // collected.
                            recvflag = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_id, readbyte, length);
                        }
                    }
                    var datalistarr = datalist.ToArray();
                    // Null when the last receive returned nothing, even after some chunks arrived.
                    return recvflag > 0 ? datalistarr : null;
                }
                // A single full receive returns the buffer directly.
                return readbyte;
            }
            return null;
        }
        #endregion

        #region File System

        /// <summary>
        /// Joins two device paths and folds "." and "..". A ".." never climbs above the root; for
        /// example, FullPath("/a", "../../b") gives "/b".
        /// </summary>
        public string FullPath(string path1, string path2)
        {
            // Null or empty parts count as the root, so FullPath(null, null) returns "/".
            if (path1 == null || path1 == String.Empty)
                path1 = "/";
            // Same rule for the second part.
            if (path2 == null || path2 == String.Empty)
                path2 = "/";

            string[] pathParts;
            // An absolute second path replaces the first path completely.
            if (path2[0] == '/')
            {
                // Example: "/a/b" splits into "", "a" and "b"; the empty part is skipped below.
                pathParts = path2.Split(path_separators);
            }
            else if (path1[0] == '/')
            {
                // A relative second part is appended to an absolute first part.
                pathParts = (path1 + "/" + path2).Split(path_separators);
            }
            else
            {
                // A relative first part is made absolute with a leading "/".
                pathParts = ("/" + path1 + "/" + path2).Split(path_separators);
            }

            // At most as many parts as were split.
            string[] resultParts = new string[pathParts.Length];
            int count = 0;
            for (int i = 0; i < pathParts.Length; i++)
            {
                if (pathParts[i] == "..")
                {
                    // ".." removes the last kept part when there is one.
                    if (count > 0)
                        count--;
                }
                else if (pathParts[i] != "." && pathParts[i] != "")
                {
                    // Empty and "." parts are dropped, so "a//b/./c" gives "/a/b/c".
                    resultParts[count++] = pathParts[i];
                }
            }
            // The result always starts with exactly one "/" and never ends with one, except for
            // the root itself.
            return "/" + String.Join("/", resultParts, 0, count);
        }

        /// <summary>
        /// Only turns backslashes into slashes. Whether the path is relative or absolute is decided
        /// later by FullPath.
        /// </summary>
        internal static string StandardPathToIPhonePath(string path)
        {
            // A null path throws NullReferenceException.
            return path.Replace("\\", "/");
        }

        public bool CreateDirectory(string path)
        {
            // Stays 1 when no handle is open, so the method returns false.
            Int64 error = 1;
            path = StandardPathToIPhonePath(path);
            // Example: "Books\\New" becomes "/Books/New".
            string full_path = FullPath(_directory, path);
            // Apps opened through house-arrest have their own AFC connection. All path operations
            // go through it while IsAppAFCHandle is true, so CloseAppConnection must be called to
            // get back to the main file system.
            IntPtr handle = IsAppAFCHandle ? AppAFCHandle : AFCHandle;
            if (handle != IntPtr.Zero)
            {
                // Creates the folder on the chosen connection; 0 means success.
                error = AppleMobileDeviceAPI.AFCDirectoryCreate(handle, full_path);
            }
            // Writes to the trace every time, unlike other operations that trace only at level
            // All.
            Trace.WriteLine(string.Format("AFCDirectoryCreate: ({0}): {1}", full_path, error), TraceCategory);
            // OpertingResult is set only on success.
            if (error == 0)
                OpertingResult = 0;
            return error == 0;
        }

        public List<IPhoneFileInfo> GetItemsInDirectory(string path, DirectoryItems directoryItems)
        {
            // Null when not connected.
            if (!IsConnected)
                return null;
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            // Lists the folder through IPhoneFile with the chosen item kinds.
            return IPhoneFile.GetItemsInDirectory(this, full_path, directoryItems);
        }

        public long GetFileSize(string path)
        {
            path = StandardPathToIPhonePath(path);
            // The path is not resolved against the base folder; only its slashes are fixed.
            return IPhoneFile.GetFileSize(this, path);
        }

        public long GetFileCreateTime(string path)
        {
            path = StandardPathToIPhonePath(path);
            // Same path handling as GetFileSize.
            return IPhoneFile.GetFileCreateTime(this, path);
        }

        public void GetItemSize(string path, ref long itemSize)
        {
            // Nothing happens when not connected or the path is empty; itemSize is passed through
            // to IPhoneFile.
            if (!IsConnected)
                return;
            if (String.IsNullOrEmpty(path))
                return;
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            IPhoneFile.GetItemSize(this, full_path, ref itemSize);
        }

        public void GetItemSizeAndFileCount(string path, ref long itemSize, ref int itemCount)
        {
            // Same guards; size and count are passed through to IPhoneFile.
            if (!IsConnected)
                return;
            if (String.IsNullOrEmpty(path))
                return;
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            IPhoneFile.GetItemSizeAndFileCount(this, full_path, ref itemSize, ref itemCount);
        }

        public void GetItemPaths(string path, ref List<string> PathList)
        {
            // Same guards; PathList is filled by IPhoneFile.
            if (!IsConnected)
                return;
            if (String.IsNullOrEmpty(path))
                return;
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            IPhoneFile.GetItemPaths(this, full_path, ref PathList);
        }

        public void GetDirectoryItems(string path, ref List<string> FolderPathList, ref List<string> FilePathList)
        {
            // Same guards; folder and file paths go into the two lists.
            if (!IsConnected)
                return;
            if (String.IsNullOrEmpty(path))
                return;
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            IPhoneFile.GetDirectoryItems(this, full_path, ref FolderPathList, ref FilePathList);
        }

        public void Rename(string sourceName, string destName)
        {
            sourceName = StandardPathToIPhonePath(sourceName);
            destName = StandardPathToIPhonePath(destName);
            // The connection check runs after both paths are converted.
            if (!IsConnected)
                return;
            Int64 error = 0;
            try
            {
                // Both names are resolved against the base folder and renamed on the chosen
                // connection.
                error = AppleMobileDeviceAPI.AFCRenamePath(IsAppAFCHandle ? AppAFCHandle : AFCHandle, FullPath(_directory, sourceName), FullPath(_directory, destName));
            }
            catch
            {
                // An exception counts as error 1; the result is only traced and never returned.
                error = 1;
            }
            if (_traceLevel == TraceLevel.All)
                Trace.WriteLine(string.Format("AFCRenamePath: ({0} > {1}): {2}", sourceName, destName, error), TraceCategory);
        }

        /// <summary>
        /// Exists when file info can be read. Any failure to stat the path, including lack of
        /// access, is reported as not existing.
        /// </summary>
        public bool ItemExists(string path)
        {
            // Empty paths never exist.
            if (String.IsNullOrEmpty(path))
                return false;
            path = StandardPathToIPhonePath(path);
            // Resolved against "/", which equals the base folder here.
            path = FullPath("/", path);
            bool exists = false;
            if (IPhoneFile.GetFileInfo(this, path) != null)
                exists = true;
            return exists;
        }

        public bool IsDirectory(string path)
        {
            bool isDirectory = false;
            path = StandardPathToIPhonePath(path);
            // False when not connected.
            if (!IsConnected)
                return false;
            // The path is passed as converted, not resolved.
            IPhoneFileInfo info = IPhoneFile.GetFileInfo(this, path);
            // Only folders count; a link is whatever type GetFileInfo reports.
            if (info != null && info.Type == FileType.Folder)
                isDirectory = true;
            return isDirectory;
        }

        public IPhoneFileInfo GetFileInfo(string path)
        {
            path = StandardPathToIPhonePath(path);
            // Null when not connected.
            if (!IsConnected)
                return null;
            return IPhoneFile.GetFileInfo(this, path);
        }

        public void DeleteItem(string path)
        {
            path = StandardPathToIPhonePath(path);
            // Resolved path used for the folder test.
            string full_path = FullPath(_directory, path);
            // The path is tested for being a folder after it has been made absolute, but the
            // relative path is what gets passed on. Both resolve against the same _directory.
            if (IsDirectory(full_path))
            {
                InternalDeleteDirectory(path);
                return;
            }
            // Files go through DeleteFile, which checks existence first.
            DeleteFile(path);
        }

        /// <summary>
        /// Files are removed before subfolders, and the folder itself is removed last. Removing a
        /// folder that still has content through the device file service is expected to fail, so
        /// this order matters.
        /// </summary>
        private void InternalDeleteDirectory(string path)
        {
            // Absolute path for the final folder removal.
            string full_path = FullPath(_directory, path);
            // Lists the folder's files and subfolders.
            List<IPhoneFileInfo> items = GetItemsInDirectory(path, DirectoryItems.All);
            // GetItemsInDirectory returns null when the device is not connected, and this loop
            // would then throw.
            foreach (IPhoneFileInfo item in items)
            {
                if (item.Type == FileType.File)
                    DeleteFile(item.Path);
            }
            foreach (IPhoneFileInfo item in items)
            {
                if (item.Type == FileType.Folder)
                    InternalDeleteDirectory(item.Path);
            }
            // Example: for "/a" holding file "f" and folder "s" with file "g", the order is /a/f,
            // /a/s/g, /a/s and then /a.
            DeleteFolder(full_path);
        }

        /// <summary>
        /// Removes everything under the folder and then the folder itself, the same end result as
        /// DeleteItem on a folder; nothing happens when the path is not a folder.
        /// </summary>
        public void DeleteAllSubDirAndFiles(string path)
        {
            string full_path = FullPath(_directory, path);
            if (IsDirectory(full_path))
            {
                // IsDirectory returns false when disconnected, so this block runs only while
                // connected.
                List<IPhoneFileInfo> items = GetItemsInDirectory(path, DirectoryItems.All);
                foreach (IPhoneFileInfo item in items)
                {
                    if (item.Type == FileType.File)
                        DeleteFile(item.Path);
                }
                foreach (IPhoneFileInfo item in items)
                {
                    if (item.Type == FileType.Folder)
                        InternalDeleteDirectory(item.Path);
                }
                DeleteFolder(full_path);
            }
        }

        public void DeleteFile(string path)
        {
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            // Removes only when the file exists; missing paths do nothing.
            if (ItemExists(full_path))
            {
                Int64 error = 0;
                try
                {
                    // Uses the app connection while IsAppAFCHandle is true.
                    error = AppleMobileDeviceAPI.AFCRemovePath(IsAppAFCHandle ? AppAFCHandle : AFCHandle, full_path);
                }
                catch
                {
                    // Errors are swallowed; only tracing records them.
                    error = 1;
                }
                if (_traceLevel == TraceLevel.All)
                    Trace.WriteLine(string.Format("AFCRemovePath: ({0}): {1}", full_path, error), TraceCategory);
            }
        }

        /// <summary>
        /// Expects an absolute path; there is no existence check and no recursion, so the folder's
        /// contents must be removed first.
        /// </summary>
        public void DeleteFolder(string full_path)
        {
            Int64 error = 0;
            try
            {
                // Same handle choice as DeleteFile.
                error = AppleMobileDeviceAPI.AFCRemovePath(IsAppAFCHandle ? AppAFCHandle : AFCHandle, full_path);
            }
            catch
            {
                error = 1;
            }
            if (_traceLevel == TraceLevel.All)
                Trace.WriteLine(string.Format("AFCRemovePath ({0}): {1}", full_path, error), TraceCategory);
        }

        public void CopyFileToDevice(string sourceFileName, string deviceFileName)
        {
            // The device path is converted but not resolved here.
            deviceFileName = StandardPathToIPhonePath(deviceFileName);
            // Progress reports bytes sent so far against the local file length. OpertingResult is
            // 0 only when the device file opened.
            long totalCopied = 0;
            try
            {
                // A missing local file returns without changing OpertingResult.
                if (File.Exists(sourceFileName))
                {
                    using (Stream sourceFile = File.OpenRead(sourceFileName))
                    {
                        using (IPhoneFile deviceFile = new IPhoneFile(this, deviceFileName, OpenMode.WriteNew))
                        {
                            if (deviceFile._openState == 0)
                            {
                                // Example: a 300000-byte file uses a 204800-byte buffer and is
                                // written in blocks of 204800 and 95200 bytes.
                                byte[] buffer = new byte[getBlockSize(sourceFile.Length)];
                                while (true)
                                {
                                    int dataRead = sourceFile.Read(buffer, 0, buffer.Length);
                                    if (dataRead <= 0)
                                        break;
                                    deviceFile.Write(buffer, 0, dataRead);
                                    totalCopied += dataRead;
                                    if (FileCopyProgress != null)
                                        FileCopyProgress(sourceFile.Length, totalCopied, dataRead);
                                }
                                // Set after the last block.
                                OpertingResult = 0;
                            }
                            else
                            {
                                // The device file did not open.
                                OpertingResult = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the file name.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + ex.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + sourceFileName);
            }
        }

        public void TempCopyFileToDevice(string sourceFileName, string deviceFileName)
        {
            // Device path with slashes fixed.
            deviceFileName = StandardPathToIPhonePath(deviceFileName);
            // Read position in the mapped file.
            long offset = 0;
            try
            {
                if (File.Exists(sourceFileName))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Import system file start time:{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    FileInfo sourceInfo = new FileInfo(sourceFileName);
                    // FILE_SIZE is a static field and is counted down during the copy. Two
                    // instances copying at the same time share this one value.
                    FILE_SIZE = sourceInfo.Length;
                    // The map name is fixed, so two maps created at the same time in one session
                    // use the same name.
                    using (System.IO.MemoryMappedFiles.MemoryMappedFile mappedFile = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(sourceFileName, FileMode.Open, "MapTest"))
                    {
                        // 20971520 and 10485760 bytes.
                        long largeBlock = 20 * 1024 * 1024;
                        long middleBlock = 10 * 1024 * 1024;
                        try
                        {
                            // WriteNew creates or replaces the device file.
                            using (IPhoneFile deviceFile = new IPhoneFile(this, deviceFileName, OpenMode.WriteNew))
                            {
                                byte[] buffer = null;
                                // Buffer size by file size: above 20 MB a 20 MB buffer, from just
                                // over 10 MB up to 20 MB a 10 MB buffer, otherwise 20480 bytes.
                                // For example, a 15 MB file is sent in 10 MB pieces.
                                if (FILE_SIZE > largeBlock)
                                    buffer = new byte[largeBlock];
                                else if (FILE_SIZE <= largeBlock && FILE_SIZE > middleBlock)
                                    buffer = new byte[middleBlock];
                                else if (FILE_SIZE <= middleBlock)
                                    buffer = new byte[20480];

                                do
                                {
                                    // A skipped copy stops between views.
                                    if (isSkip)
                                        break;
                                    // Each view covers at most one buffer length, starting at the
                                    // running offset. The buffer shrinks to the remaining size
                                    // once fewer bytes are left than it holds.
                                    using (System.IO.MemoryMappedFiles.MemoryMappedViewStream viewStream = mappedFile.CreateViewStream(offset, FILE_SIZE > buffer.Length ? buffer.Length : FILE_SIZE))
                                    {
                                        // Reads up to the view's length into the buffer.
                                        int dataRead = viewStream.Read(buffer, 0, buffer.Length);
                                        // Only the bytes read from the view are written.
                                        deviceFile.Write(buffer, 0, dataRead);
                                        offset += dataRead;
                                        FILE_SIZE -= dataRead;
                                        // Example: a 25 MB file (26214400 bytes) is sent as
                                        // 20971520 bytes, then the buffer shrinks to 5242880 and
                                        // the rest goes in one view.
                                        if (FILE_SIZE < buffer.Length)
                                            buffer = new byte[FILE_SIZE];
                                        // The first argument here is the remaining byte count, not
                                        // the total.
                                        if (FileCopyProgress != null)
                                            FileCopyProgress(FILE_SIZE, offset, dataRead);
                                    }
                                } while (FILE_SIZE > 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors while writing are logged; the end-time log below still runs.
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                        }
                    }
                    // Logged after the mapped file has been released.
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Import system file end time:{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + ex.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + sourceFileName);
            }
        }

        private static uint GetHighWord(ulong intValue)
        {
            // Example: 0x100000002 gives 1.
            return Convert.ToUInt32(intValue >> 32);
        }

        private static uint GetLowWord(ulong intValue)
        {
            // Example: 0x100000002 gives 2.
            return Convert.ToUInt32(intValue & 0xFFFFFFFFUL);
        }

        /// <summary>
        /// Block size by length: above 512000 bytes it is 512000, from 102401 to 512000 it is
        /// 204800, and otherwise 20480. A zero length gives 20480, never 0.
        /// </summary>
        private int getBlockSize(long length)
        {
            int blockSize = 0;
            if (length > 512000)
                blockSize = 512000;
            else if (length <= 512000 && length > 102400)
                blockSize = 204800;
            else if (length <= 102400)
                blockSize = 20480;
            return blockSize;
        }

        /// <summary>
        /// Copies a local file to the device with a reader thread and a writer thread sharing a
        /// queue; the calling thread waits until the writer ends. Returns false when the file is
        /// missing, the device file has no handle, or the writer throws.
        /// </summary>
        public bool AsyncCopyFileToDevice(string sourceFileName, string deviceFileName)
        {
            // Cleared so an earlier cancel does not stop this copy.
            isSkip = false;
            deviceFileName = StandardPathToIPhonePath(deviceFileName);
            // Queue of blocks and their valid lengths; both lists are kept in step.
            List<byte[]> BufferList = new List<byte[]>();
            List<int> ReadLengths = new List<int>();
            long Asyncoffset = 0;
            bool result = true;
            bool isReadEnd = false;
            // Signalled by the writer when it ends.
            System.Threading.AutoResetEvent copyResetEvent = new System.Threading.AutoResetEvent(false);
            if (!File.Exists(sourceFileName))
                return false;

            using (Stream fileStream = File.OpenRead(sourceFileName))
            {
                using (IPhoneFile deviceFile = new IPhoneFile(this, deviceFileName, OpenMode.WriteNew))
                {
                    // A positive handle means the device file opened.
                    if (deviceFile._fileHandle > 0)
                    {
                        System.Threading.Thread readThread = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                while (true)
                                {
                                    // A new buffer for each block, because the queued array
                                    // belongs to the writer until written.
                                    byte[] readBuffer = new byte[getBlockSize(fileStream.Length)];
                                    // The reader does not wait for the writer, so the queue can
                                    // hold many blocks at once.
                                    int dataRead = fileStream.Read(readBuffer, 0, readBuffer.Length);
                                    // The reader also stops when the copy is skipped; the writer
                                    // then drains what is queued or stops on the skip.
                                    if (dataRead <= 0 || isSkip)
                                        break;
                                    lock (BufferList)
                                    {
                                        // Null checks guard against the writer having cleared the
                                        // lists.
                                        if (BufferList != null)
                                            BufferList.Add(readBuffer);
                                        if (ReadLengths != null)
                                            ReadLengths.Add(dataRead);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device read data exception:" + ex.Message);
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name[read data]:" + sourceFileName);
                            }
                            // Set after the loop ends, also after an exception.
                            isReadEnd = true;
                        });
                        readThread.Name = "ReadThread";
                        readThread.Start();

                        System.Threading.Thread writeThread = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                while (true)
                                {
                                    lock (BufferList)
                                    {
                                        // The stop test runs under the same lock as the queue, so
                                        // the writer never sees "read finished" while a block the
                                        // reader has just added is still unseen. It leaves only
                                        // after the queue is empty, the copy is skipped, or the
                                        // device is gone.
                                        if ((isReadEnd && BufferList.Count == 0) || isSkip || !IsConnected)
                                        {
                                            copyResetEvent.Set();
                                            break;
                                        }
                                        if (BufferList.Count > 0 && ReadLengths.Count > 0)
                                        {
                                            // The oldest block is taken first, so blocks are
                                            // written in read order.
                                            int length = ReadLengths[0];
                                            byte[] data = BufferList[0];
                                            // The offset is advanced before the write, so progress
                                            // includes the block being written.
                                            Asyncoffset += length;
                                            if (data != null && data.Length > 0)
                                            {
                                                // Only the valid part of the block is written.
                                                deviceFile.Write(data, 0, length);
                                                if (FileCopyProgress != null)
                                                    FileCopyProgress(fileStream.Length, Asyncoffset, length);
                                            }
                                            // Both lists lose their first element together.
                                            if (BufferList.Count > 0)
                                                BufferList.RemoveAt(0);
                                            if (ReadLengths.Count > 0)
                                                ReadLengths.RemoveAt(0);
                                        }
                                    }
                                }
                                // Clears the lists so the reader's null checks stop adding.
                                BufferList = null;
                                ReadLengths = null;
                            }
                            catch (Exception ex)
                            {
                                // A write failure makes the method return false and releases the
                                // wait.
                                result = false;
                                copyResetEvent.Set();
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device write data exception:" + ex.Message);
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name[write data]:" + sourceFileName);
                            }
                        });
                        writeThread.Name = "WriteThread";
                        writeThread.Start();

                        // This blocks until the writer thread signals. The writer signals on
                        // normal end, on skip, on disconnect or on an exception, so every exit
                        // path of the writer releases this wait.
                        copyResetEvent.WaitOne();
                        // Closed after the writer has ended.
                        deviceFile.Close();
                        OpertingResult = 0;
                    }
                    else
                    {
                        result = false;
                        OpertingResult = 1;
                        // When the device file has no handle, the copy is retried synchronously.
                        // The method still returns false, so callers cannot tell from the result
                        // alone whether that retry worked.
                        CopyFileToDevice(sourceFileName, deviceFileName);
                    }
                }
            }
            // The retry in the else branch does not change this value.
            return result;
        }

        public void CopyFileFromDevice(string deviceFileName, string destinationFileName)
        {
            // Clears earlier cancel requests.
            isSkip = false;
            CloseCopy = false;
            // The device path is converted but not resolved.
            deviceFileName = StandardPathToIPhonePath(deviceFileName);
            long totalCopied = 0;
            // Not connected: nothing is opened and OpertingResult is unchanged.
            if (!IsConnected)
                return;

            long fileLength = 0;
            // Opened read-only.
            using (IPhoneFile deviceFile = new IPhoneFile(this, deviceFileName, OpenMode.Read))
            {
                fileLength = deviceFile.Length;
                // Nothing is written when the device file did not open or is empty, and
                // OpertingResult becomes 1 in that case. A zero-length device file therefore never
                // creates a local file.
                if (deviceFile._openState == 0 && fileLength > 0)
                {
                    // The local file is created or replaced and shared for reading and writing.
                    using (Stream destinationFile = new FileStream(destinationFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        byte[] buffer = null;
                        // Buffer size by file length: 512000, 102400 or 50240 bytes. A file of
                        // exactly 512000 bytes is read in 102400-byte pieces.
                        if (fileLength > 512000)
                            buffer = new byte[512000];
                        else if (fileLength <= 512000 && fileLength > 102400)
                            buffer = new byte[102400];
                        else if (fileLength <= 102400)
                            buffer = new byte[50240];

                        // Reports 0 bytes before the first block.
                        if (FileCopyProgress != null)
                            FileCopyProgress(fileLength, totalCopied, 0);

                        while (true)
                        {
                            // Cancel checks run before each block.
                            if (isSkip)
                                break;
                            buffer.Initialize();
                            if (CloseCopy)
                                break;
                            if (!IsConnected)
                                break;
                            // Reads the next block from the device.
                            int dataRead = deviceFile.Read(buffer, 0, buffer.Length);
                            if (dataRead <= 0)
                            {
                                // Final report with the read result, which is 0 or negative.
                                if (FileCopyProgress != null)
                                    FileCopyProgress(fileLength, totalCopied, dataRead);
                                break;
                            }
                            // Only the bytes read are written.
                            destinationFile.Write(buffer, 0, dataRead);
                            totalCopied += dataRead;
                            if (FileCopyProgress != null)
                                FileCopyProgress(fileLength, totalCopied, dataRead);
                            // Flushed after each block.
                            destinationFile.Flush();
                            // The local write position is kept in step with the device read
                            // position after every block.
                            destinationFile.Position = deviceFile.Position;
                        }
                    }
                    // Flushes the device file before it is disposed.
                    deviceFile.Flush();
                    // The success path leaves OpertingResult unchanged.
                    return;
                }
                OpertingResult = 1;
            }
        }

        /// <summary>
        /// Copies a device file to a local path with a reader thread and a writer thread; worker
        /// exceptions are stored and rethrown after the copy. The device path is used as given,
        /// without conversion.
        /// </summary>
        public void AsyncCopyFileFromDevice(string sourcePath, string targetPath)
        {
            // Resets the shared fields used by the reader.
            bytesCopied = 0;
            copyBuffer = null;
            long Asyncoffset = 0;
            List<byte[]> BufferList = new List<byte[]>();
            List<int> ReadLengths = new List<int>();
            // Not connected: returns without opening anything.
            if (!IsConnected)
                return;

            // Set by the reader when it stops.
            bool isReadEnd = false;
            long fileSize = 0;
            // Released by the writer, or by either thread on an exception.
            System.Threading.AutoResetEvent copyResetEvent = new System.Threading.AutoResetEvent(false);
            using (IPhoneFile deviceFile = new IPhoneFile(this, sourcePath, OpenMode.Read))
            {
                fileSize = deviceFile.Length;
                // The threads run only when the file opened and has data; the checks below throw
                // for an unopened or empty file.
                if (deviceFile._openState == 0 && fileSize > 0)
                {
                    bool isFormatChecked = false;
                    // Holds the first 12 bytes for the format event.
                    byte[] fileFormatCheckByte = new byte[12];
                    // Creates or replaces the local file.
                    using (FileStream destinationFile = new FileStream(targetPath, FileMode.Create))
                    {
                        System.Threading.Thread readThread = new System.Threading.Thread(() =>
                        {
                            while (true)
                            {
                                // Cancel stops reading.
                                if (isSkip)
                                    break;
                                // A new buffer is allocated for every read, because each array is
                                // queued and owned by the writer until it has been written.
                                // Reusing one array would overwrite blocks that are still waiting
                                // in the queue.
                                copyBuffer = new byte[getBlockSize(fileSize)];
                                // A disconnect stops reading, and the writer then drains what is
                                // queued.
                                if (!IsConnected)
                                    break;
                                try
                                {
                                    // Example: a 300000-byte file uses 204800-byte blocks, read as
                                    // 204800 and then 95200 bytes.
                                    int dataRead = deviceFile.Read(copyBuffer, 0, copyBuffer.Length);
                                    if (dataRead <= 0)
                                        break;
                                    // Only the first block is checked, and only when a subscriber
                                    // is attached. Its first 12 bytes are passed out, presumably
                                    // so a listener can look at the file header.
                                    if (EventFileFormatConvert != null && !isFormatChecked)
                                    {
                                        isFormatChecked = true;
                                        // The block is at least 20480 bytes long, so 12 bytes can
                                        // always be copied, even when fewer were read.
                                        Array.Copy(copyBuffer, fileFormatCheckByte, 12);
                                        EventFileFormatConvert(fileFormatCheckByte);
                                    }
                                    // Adds under the same lock the writer uses.
                                    lock (BufferList)
                                    {
                                        if (BufferList != null)
                                            BufferList.Add(copyBuffer);
                                        if (ReadLengths != null)
                                            ReadLengths.Add(dataRead);
                                    }
                                }
                                catch (IOException ex)
                                {
                                    // Stored so the calling thread can rethrow it after the wait.
                                    deviceFile.FileIoExMsg = ex;
                                    copyResetEvent.Set();
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file export read data exception:" + ex.Message);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    deviceFile.FileExMsg = ex;
                                    copyResetEvent.Set();
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file export read data exception:" + ex.Message);
                                    break;
                                }
                            }
                            // Set after any exit from the loop.
                            isReadEnd = true;
                        });
                        readThread.Name = "ReadThread";
                        readThread.Start();

                        System.Threading.Thread writeThread = new System.Threading.Thread(() =>
                        {
                            while (true)
                            {
                                try
                                {
                                    // Cancel releases the wait and ends the writer.
                                    if (isSkip)
                                    {
                                        copyResetEvent.Set();
                                        break;
                                    }
                                    lock (BufferList)
                                    {
                                        // The writer stops only when the reader has finished and
                                        // every queued block has been written. A block read just
                                        // before the reader sets its flag is still taken out of
                                        // the queue first.
                                        if (isReadEnd && BufferList.Count == 0)
                                        {
                                            copyResetEvent.Set();
                                            break;
                                        }
                                        if (BufferList.Count > 0 && ReadLengths.Count > 0)
                                        {
                                            int length = ReadLengths[0];
                                            // Oldest block first.
                                            byte[] data = BufferList[0];
                                            // When backups are encrypted, each block is replaced
                                            // by its encrypted form. The whole returned array is
                                            // written, because its length can differ from the
                                            // plain read length.
                                            if (isBackupEncrypt)
                                                data = AESTool.EncryptCBC(data, length);
                                            // The offset counts plain bytes read from the device,
                                            // not bytes written. Progress therefore stays
                                            // comparable to fileSize even when encryption changes
                                            // the block length.
                                            Asyncoffset += length;
                                            if (data != null && data.Length > 0)
                                            {
                                                if (!isBackupEncrypt)
                                                    destinationFile.Write(data, 0, length);
                                                else
                                                    destinationFile.Write(data, 0, data.Length);
                                                // Progress counts plain bytes against fileSize.
                                                if (FileCopyProgress != null)
                                                    FileCopyProgress(fileSize, Asyncoffset, length);
                                            }
                                            // Both lists lose their first element together.
                                            if (BufferList.Count > 0)
                                                BufferList.RemoveAt(0);
                                            if (ReadLengths.Count > 0)
                                                ReadLengths.RemoveAt(0);
                                        }
                                    }
                                }
                                catch (IOException ex)
                                {
                                    // Stored for rethrow after the wait.
                                    deviceFile.FileIoExMsg = ex;
                                    copyResetEvent.Set();
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file export read data exception:" + ex.ToString());
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    deviceFile.FileExMsg = ex;
                                    copyResetEvent.Set();
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file export write data exception:" + ex.ToString());
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name[write data]:" + sourcePath);
                                    break;
                                }
                            }
                            // Clears the lists so the reader's null checks stop adding.
                            BufferList = null;
                            ReadLengths = null;
                        });
                        writeThread.Name = "WriteThread";
                        writeThread.Start();

                        // Waits for the writer or a stored error.
                        copyResetEvent.WaitOne();
                        if (deviceFile != null)
                            deviceFile.Close();
                        // Set to 0 even when an error was stored; the checks below then throw.
                        OpertingResult = 0;
                    }
                }
                // Errors stored by the worker threads are rethrown here, after the copy threads
                // have been released. The order of checks decides which exception a caller sees:
                // open state first, then an empty file, then a general error, then an I/O error.
                if (deviceFile != null)
                {
                    Exception fileException = deviceFile.FileExMsg;
                    IOException fileIoException = deviceFile.FileIoExMsg;
                    // Flushed before any exception is thrown.
                    deviceFile.Flush();
                    if (deviceFile._openState != 0)
                    {
                        // The progress handlers are cleared before each throw, so subscribers from
                        // this transfer are not called by later copies.
                        FileCopyProgress = null;
                        throw new IPhoneConnector.Exceptions.DeviceFileOpenException("Open File State Exception:" + deviceFile._openState.ToString());
                    }
                    if (fileSize == 0)
                    {
                        FileCopyProgress = null;
                        throw new IPhoneConnector.Exceptions.DeviceFileEmptyException();
                    }
                    if (fileException != null)
                    {
                        FileCopyProgress = null;
                        throw new Exception(fileException.Message);
                    }
                    if (fileIoException != null)
                    {
                        FileCopyProgress = null;
                        throw new IOException(fileIoException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a whole device file into memory; null when not connected.
        /// </summary>
        public byte[] ReadFileFromDevice(string deviceFileName)
        {
            deviceFileName = StandardPathToIPhonePath(deviceFileName);
            long totalRead = 0;
            if (!IsConnected)
                return null;

            byte[] fileData = null;
            long fileLength = 0;
            using (IPhoneFile deviceFile = new IPhoneFile(this, deviceFileName, OpenMode.Read))
            {
                // Length reported by the device file.
                fileLength = deviceFile.Length;
                // The result array is sized from the reported length before the open state is
                // checked. A failed open can therefore return an array that is empty or has
                // nothing filled in.
                fileData = new byte[fileLength];
                if (deviceFile._openState == 0 && fileLength > 0)
                {
                    byte[] buffer = null;
                    // Example: 300000 bytes use a 102400-byte buffer and arrive as 102400, 102400
                    // and 95200 bytes.
                    if (fileLength > 512000)
                        buffer = new byte[512000];
                    else if (fileLength <= 512000 && fileLength > 102400)
                        buffer = new byte[102400];
                    else if (fileLength <= 102400)
                        buffer = new byte[50240];

                    // Reports 0 bytes before the first block.
                    if (FileCopyProgress != null)
                        FileCopyProgress(fileLength, totalRead, 0);

                    while (true)
                    {
                        buffer.Initialize();
                        // A disconnect stops reading and returns what was read so far.
                        if (!IsConnected)
                            break;
                        int dataRead = deviceFile.Read(buffer, 0, buffer.Length);
                        if (dataRead <= 0)
                        {
                            if (FileCopyProgress != null)
                                FileCopyProgress(fileLength, totalRead, dataRead);
                            break;
                        }
                        // Each block is appended at totalRead. This assumes the device never
                        // returns more bytes than the length it reported.
                        Array.Copy(buffer, 0L, fileData, totalRead, dataRead);
                        // Running position in the result array.
                        totalRead += dataRead;
                        if (FileCopyProgress != null)
                            FileCopyProgress(fileLength, totalRead, dataRead);
                    }
                    deviceFile.Flush();
                }
                else
                {
                    // The file did not open or is empty.
                    OpertingResult = 1;
                }
            }
            // The array is always the reported length, even when the read stopped early.
            return fileData;
        }

        /// <summary>
        /// Copies a device folder tree to a local folder; the second parameter is the local target
        /// folder.
        /// </summary>
        public void CopyDirectoryFromDevice(string sourceFileName, string deviceFileName)
        {
            // Folders are copied first and recursively; files that already exist locally are left
            // as they are.
            List<IPhoneFileInfo> folders = GetItemsInDirectory(sourceFileName, DirectoryItems.Folders);
            // Subfolders first, each created locally when missing.
            if (folders != null && folders.Count > 0)
            {
                foreach (IPhoneFileInfo folder in folders)
                {
                    string localFolder = Path.Combine(deviceFileName, folder.Name);
                    if (!Directory.Exists(localFolder))
                        Directory.CreateDirectory(localFolder);
                    // Recursion into the new local folder.
                    CopyDirectoryFromDevice(folder.Path, localFolder);
                }
            }
            List<IPhoneFileInfo> files = GetItemsInDirectory(sourceFileName, DirectoryItems.Files);
            if (files != null && files.Count > 0)
            {
                foreach (IPhoneFileInfo file in files)
                {
                    string localFile = Path.Combine(deviceFileName, file.Name);
                    // Files that already exist locally are left as they are; the device file must
                    // still exist.
                    if (!File.Exists(localFile) && ItemExists(file.Path))
                        CopyFileFromDevice(file.Path, localFile);
                }
            }
        }

        public void CopyFileFromDeviceByACFhandler(string sourceFileName, string targetFileName, IntPtr afcHandler)
        {
            // The shared AFC handle is swapped for the one passed in, for the length of the copy.
            // The finally block restores it even when the copy throws.
            IntPtr originalHandle = _afcHandle;
            // When no main AFC connection is open, nothing is copied at all, even if a valid
            // handle is passed in.
            if (_afcHandle != IntPtr.Zero)
            {
                // For the rest of the copy, every main-connection operation of this instance uses
                // the passed handle.
                _afcHandle = afcHandler;
                try
                {
                    CopyFileFromDevice(sourceFileName, targetFileName);
                }
                catch (IOException ex)
                {
                    // Only I/O exceptions are caught; other exceptions pass to the caller after
                    // the handle is restored.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("copy file from crash log fail:" + ex.Message.ToString());
                }
                finally
                {
                    _afcHandle = originalHandle;
                }
            }
        }

        /// <summary>
        /// Copies a file to another path on the same device; a missing or empty source copies
        /// nothing.
        /// </summary>
        public void CopyFile(string sourceFileName, string targetFileName)
        {
            sourceFileName = StandardPathToIPhonePath(sourceFileName);
            targetFileName = StandardPathToIPhonePath(targetFileName);
            long totalCopied = 0;
            try
            {
                if (!IsConnected)
                    return;
                long fileLength = 0;
                using (IPhoneFile sourceFile = new IPhoneFile(this, sourceFileName, OpenMode.ReadWrite))
                {
                    fileLength = sourceFile.Length;
                    if (sourceFile._openState == 0 && fileLength > 0)
                    {
                        using (IPhoneFile targetFile = new IPhoneFile(this, targetFileName, OpenMode.WriteNew))
                        {
                            if (targetFile._openState == 0)
                            {
                                byte[] buffer = new byte[BUFFER_SIZE];
                                if (FileCopyProgress != null)
                                    FileCopyProgress(fileLength, totalCopied, 0);
                                while (true)
                                {
                                    int dataRead = sourceFile.Read(buffer, 0, buffer.Length);
                                    // The loop also stops once the reported length has been
                                    // copied, even if the source could still return data.
                                    if (dataRead <= 0 || fileLength == 0 || totalCopied >= fileLength)
                                    {
                                        if (FileCopyProgress != null)
                                            FileCopyProgress(fileLength, totalCopied, dataRead);
                                        break;
                                    }
                                    targetFile.Write(buffer, 0, dataRead);
                                    totalCopied += dataRead;
                                    if (FileCopyProgress != null)
                                        FileCopyProgress(fileLength, totalCopied, dataRead);
                                }
                                OpertingResult = 0;
                            }
                            else
                            {
                                OpertingResult = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + ex.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + sourceFileName);
            }
        }

        public void CopyFileDeviceBetween(string sourceFileName, string targetFileName, string sourcedriverletter, string targetdriverletter, object SouecObj)
        {
            // Paths without the given drive prefix get it added; with a null source object the
            // copy goes from PC to device.
            if (!sourceFileName.StartsWith(sourcedriverletter))
                sourceFileName = Path.Combine(sourcedriverletter, sourceFileName);
            if (!targetFileName.StartsWith(targetdriverletter))
                targetFileName = Path.Combine(targetdriverletter, targetFileName);

            long bytesCopied = 0;
            if (SouecObj == null)
            {
                targetFileName = StandardPathToIPhonePath(targetFileName);
                try
                {
                    if (!IsConnected)
                        return;
                    using (FileStream localFile = File.OpenRead(sourceFileName))
                    {
                        using (IPhoneFile deviceFile = new IPhoneFile(this, targetFileName, OpenMode.WriteNew))
                        {
                            if (deviceFile._openState == 0)
                            {
                                byte[] buffer = new byte[getBlockSize(localFile.Length)];
                                while (true)
                                {
                                    buffer.Initialize();
                                    int dataRead = localFile.Read(buffer, 0, buffer.Length);
                                    if (dataRead <= 0)
                                    {
                                        if (FileCopyProgress != null)
                                            FileCopyProgress(localFile.Length, bytesCopied, dataRead);
                                        break;
                                    }
                                    deviceFile.Write(buffer, 0, dataRead);
                                    bytesCopied += dataRead;
                                    if (FileCopyProgress != null)
                                        FileCopyProgress(localFile.Length, bytesCopied, dataRead);
                                }
                                OpertingResult = 0;
                            }
                            else
                            {
                                OpertingResult = 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + ex.Message);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + sourceFileName);
                }
            }
            else
            {
                IPhone sourcePhone = SouecObj as IPhone;
                if (sourcePhone != null)
                {
                    sourceFileName = StandardPathToIPhonePath(sourceFileName);
                    targetFileName = StandardPathToIPhonePath(targetFileName);
                    try
                    {
                        if (!IsConnected)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("copy file between device fail, device is disconnected");
                            return;
                        }
                        IPhoneFile sourceDeviceFile = sourcePhone.GetIPhoneFile(sourceFileName);
                        if (sourceDeviceFile._fileHandle > 0 && sourceDeviceFile.Length > 0)
                        {
                            Stream sourceFile = sourceDeviceFile;
                            // A subscriber on the source device can swap in a converted stream.
                            // The converted stream's length is then used for progress and for
                            // choosing the block size.
                            Stream convertedFile = sourcePhone.OnEventConvertFile(sourceDeviceFile);
                            if (convertedFile != null)
                                sourceFile = convertedFile;
                            long sourceFileLength = sourceFile.Length;
                            using (IPhoneFile targetFile = new IPhoneFile(this, targetFileName, OpenMode.WriteNew))
                            {
                                if (targetFile._fileHandle > 0)
                                {
                                    byte[] copyBuffer = new byte[getBlockSize(sourceFileLength)];
                                    // Sources larger than 30 MB (31457280 bytes) are copied by a
                                    // reader thread and a writer thread. Smaller files use the
                                    // plain loop below.
                                    if (sourceFileLength > 30 * 1024 * 1024)
                                    {
                                        object lockRead = new object();
                                        bool isReadComplete = false;
                                        List<byte[]> readList = new List<byte[]>();
                                        System.Threading.AutoResetEvent copyResetEvent = new System.Threading.AutoResetEvent(false);

                                        System.Threading.Thread readThread = new System.Threading.Thread(() =>
                                        {
                                            while (true)
                                            {
                                                // The reader waits while more than 3 blocks are
                                                // queued, which caps the data held in memory. For
                                                // example, with 512000-byte blocks that is about 2
                                                // MB.
                                                if (readList.Count > 3)
                                                {
                                                    System.Threading.Thread.Sleep(200);
                                                    continue;
                                                }
                                                copyBuffer.Initialize();
                                                int dataRead = sourceFile.Read(copyBuffer, 0, copyBuffer.Length);
                                                if (dataRead == 0)
                                                {
                                                    isReadComplete = true;
                                                    return;
                                                }
                                                // Each block is copied into an exactly sized array,
                                                // because copyBuffer is reused on the next read.
                                                // Queuing copyBuffer itself would let later reads
                                                // change blocks that have not been written yet.
                                                byte[] block = new byte[dataRead];
                                                for (int i = 0; i < dataRead; i++)
                                                {
                                                    block[i] = copyBuffer[i];
                                                }
                                                lock (lockRead)
                                                {
                                                    readList.Add(block);
                                                }
                                            }
                                        });
                                        readThread.Name = "ReadThread";
                                        readThread.Start();

                                        System.Threading.Thread writeThread = new System.Threading.Thread(() =>
                                        {
                                            while (true)
                                            {
                                                if (readList.Count == 0 && isReadComplete)
                                                {
                                                    copyResetEvent.Set();
                                                    return;
                                                }
                                                byte[] block = null;
                                                lock (lockRead)
                                                {
                                                    block = readList.FirstOrDefault();
                                                    if (readList.Count > 0)
                                                        readList.RemoveAt(0);
                                                }
                                                if (block != null)
                                                {
                                                    targetFile.Write(block, 0, block.Length);
                                                    bytesCopied += block.Length;
                                                    if (FileCopyProgress != null)
                                                        FileCopyProgress(sourceFileLength, bytesCopied, block.Length);
                                                }
                                            }
                                        });
                                        writeThread.Name = "WriteThread";
                                        writeThread.Start();

                                        copyResetEvent.WaitOne();
                                    }
                                    else
                                    {
                                        while (true)
                                        {
                                            copyBuffer.Initialize();
                                            int dataRead = sourceFile.Read(copyBuffer, 0, copyBuffer.Length);
                                            if (dataRead <= 0)
                                            {
                                                if (FileCopyProgress != null)
                                                    FileCopyProgress(sourceFileLength, bytesCopied, dataRead);
                                                break;
                                            }
                                            targetFile.Write(copyBuffer, 0, dataRead);
                                            bytesCopied += dataRead;
                                            if (FileCopyProgress != null)
                                                FileCopyProgress(sourceFileLength, bytesCopied, dataRead);
                                        }
                                    }
                                    OpertingResult = 0;
                                }
                                else
                                {
                                    OpertingResult = 1;
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("copy file between device fail, file:" + targetFileName + ", file handle is zero");
                                }
                            }
                        }
                        else
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("copy file between device fail, file:{0}, file handle:{1}, file length: {2}", sourceFileName, sourceDeviceFile._fileHandle, sourceDeviceFile.Length));
                        }
                        // The source file is disposed here by hand rather than by a using block.
                        // Any exception thrown before this point skips the release.
                        sourceDeviceFile.FlushAsync();
                        sourceDeviceFile.Dispose();
                        sourceDeviceFile = null;
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + ex.Message);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + sourceFileName);
                    }
                }
            }
        }

        public void CopyDeviceFolderToDevice(IPhone sourceIphone, string sourcePath, string targetPath)
        {
            targetPath = StandardPathToIPhonePath(targetPath);
            // The target folder is created when it is missing; subfolders are copied after the
            // source directory has been closed.
            if (!ItemExists(targetPath))
                CreateDirectory(targetPath);
            sourcePath = StandardPathToIPhonePath(sourcePath);

            IntPtr directoryHandle = new IntPtr();
            if (IPhoneFile.DirectoryOpen(sourceIphone, sourcePath, ref directoryHandle) != 0)
                return;

            Dictionary<string, string> subFolders = new Dictionary<string, string>();
            string item = null;
            IPhoneFile.DirectoryRead(sourceIphone, directoryHandle, ref item);
            while (item != null)
            {
                if (item == "." || item == "..")
                {
                    IPhoneFile.DirectoryRead(sourceIphone, directoryHandle, ref item);
                    continue;
                }
                string sourceItemPath = FullPath(sourcePath, item);
                IPhoneFileInfo info = IPhoneFile.GetFileInfo(sourceIphone, sourceItemPath);
                if (info != null)
                {
                    if (info.Type == FileType.Folder)
                    {
                        string targetFolderPath = FullPath(targetPath, item);
                        if (!ItemExists(targetFolderPath))
                            CreateDirectory(targetFolderPath);
                        subFolders.Add(sourceItemPath, targetFolderPath);
                    }
                    else
                    {
                        string targetFilePath = FullPath(targetPath, item);
                        CopyFileDeviceBetween(sourceItemPath, targetFilePath, "/", "/", sourceIphone);
                    }
                }
                IPhoneFile.DirectoryRead(sourceIphone, directoryHandle, ref item);
            }
            IPhoneFile.DirectoryClose(sourceIphone, directoryHandle);

            if (subFolders != null && subFolders.Count > 0)
            {
                foreach (KeyValuePair<string, string> folder in subFolders)
                {
                    CopyDeviceFolderToDevice(sourceIphone, folder.Key, folder.Value);
                }
            }
        }

        public IPhoneFile GetIPhoneFile(string sourceFileName)
        {
            sourceFileName = StandardPathToIPhonePath(sourceFileName);
            IPhoneFile file = null;
            // Returns null when the path does not exist; the caller owns the returned file and
            // must dispose it.
            if (ItemExists(sourceFileName))
                file = new IPhoneFile(this, sourceFileName, OpenMode.ReadWrite);
            return file;
        }

        public void DeleteSubItem(string path)
        {
            path = StandardPathToIPhonePath(path);
            string full_path = FullPath(_directory, path);
            if (IsDirectory(full_path))
            {
                InternalDeleteSubDirectory(path);
                return;
            }
            DeleteFile(path);
        }

        /// <summary>
        /// Deletes everything inside the folder but keeps the folder itself, unlike
        /// InternalDeleteDirectory.
        /// </summary>
        private void InternalDeleteSubDirectory(string path)
        {
            FullPath(_directory, path);
            List<IPhoneFileInfo> items = GetItemsInDirectory(path, DirectoryItems.All);
            if (items != null)
            {
                foreach (IPhoneFileInfo item in items)
                {
                    if (item.Type == FileType.File)
                        DeleteFile(item.Path);
                }
                foreach (IPhoneFileInfo item in items)
                {
                    if (item.Type == FileType.Folder)
                        InternalDeleteDirectory(item.Path);
                }
            }
        }

        #endregion
    }
}
