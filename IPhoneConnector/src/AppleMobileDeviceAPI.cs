/*
 * Binds the process to the native device library and to CoreFoundation, and wraps the calls that
 * take text so that callers pass .NET strings. Text goes to the device as new CFStrings or as
 * NUL-terminated UTF-8 byte arrays. Values come back through CFTypeToString, which turns any CF
 * value into text. Raw imports hand out CF objects and AFC handles that the caller must release or
 * close. The managed helpers release what they copy, and they read data only while its native
 * owner is still alive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace IPhoneConnector
{
    /// <summary>
    /// P/Invoke declarations for Apple's device library (iTunesMobileDevice.dll) and CoreFoundation,
    /// with the helpers that turn managed strings into CFStrings and C strings and back. Each
    /// Create/Copy call returns a new object that the caller owns and must pass to CFRelease exactly
    /// once; pointers from CFDataGetBytePtr stay valid only while their CFData is alive.
    /// </summary>
    public class AppleMobileDeviceAPI
    {
        /// <summary>
        /// Both libraries are bound by file name, so the process must be able to load them when the
        /// first call is made. GetMobileDeviceDllPathInfo reports where the device library is
        /// installed.
        /// </summary>
        const string MobileDeviceDll = "iTunesMobileDevice.dll";
        const string CoreFoundationDll = "CoreFoundation.dll";

        /// <summary>
        /// CoreFoundation's identifiers for the encodings passed to CFStringGetCString and the
        /// number types passed to CFNumberGetValue. They must equal the native values.
        /// </summary>
        const uint kCFStringEncodingASCII = 0x0600;
        const uint kCFStringEncodingUTF8 = 0x08000100;
        const int kCFNumberSInt64Type = 4;
        const int kCFNumberFloat64Type = 6;

        #region CoreFoundation

        /// <summary>
        /// All imports use Cdecl. CF objects are pointers, so IntPtr keeps them the width of the
        /// process.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, uint length);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr cfdata, int flags, IntPtr listformat, char[] buffer);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr cfdata, int fomrat, int flags, char[] buffer);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateXMLData(IntPtr cxl, IntPtr dic);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateFromXMLData(IntPtr cxl, IntPtr dic, int flag, char[] error);
        /// <summary>
        /// CFDataGetLength and CFDataGetBytePtr give the byte count and address used to copy a
        /// CFData into a managed array, as CFTypeToString does.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFDataGetLength(IntPtr data);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataGetBytePtr(IntPtr data);
        /// <summary>
        /// Releasing the same handle twice, or a handle the caller did not create, corrupts
        /// CoreFoundation's reference count.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(IntPtr lpObj);
        /// <summary>
        /// The same release, for callers that keep handles as long.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(long lpObj);
        /// <summary>
        /// numValues is how many entries the native side reads from values, so it must not exceed
        /// the array's length.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, long numValues, IntPtr callBacks);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDictionaryCreate(IntPtr allocator, ref IntPtr keys, ref IntPtr values, long numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);
        /// <summary>
        /// Passing the addresses from kCFTypeDictionaryKeyCallBacks and
        /// kCFTypeDictionaryValueCallBacks makes the dictionary retain what CFDictionarySetValue
        /// stores. The caller can then release its own key and value.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* CFDictionaryCreateMutable(long allocator, long capacity, void* keyCallBacks, void* valueCallBacks);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void CFDictionarySetValue(void* dict, void* key, void* value);

        /// <summary>
        /// CharSet.Unicode marshals the string as UTF-16, which is what this function reads.
        /// numChars counts UTF-16 units.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFStringCreateWithCharacters(IntPtr allocator, string chars, long numChars);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        static extern long CFStringGetLength(IntPtr str);
        /// <summary>
        /// CoreFoundation's Boolean is one byte. The U1 return marshalling here and on the other
        /// boolean imports stops the marshaller from reading a four-byte BOOL.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFStringGetCString(IntPtr str, byte[] buffer, long bufferSize, uint encoding);
        /// <summary>
        /// The ID returned for a value is compared with each type's own ID to choose how
        /// CFTypeToString converts it.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        static extern ulong CFGetTypeID(IntPtr cf);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        static extern ulong CFStringGetTypeID();
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        static extern ulong CFNumberGetTypeID();
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        static extern ulong CFBooleanGetTypeID();
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFBooleanGetValue(IntPtr boolean);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFNumberIsFloatType(IntPtr number);
        /// <summary>
        /// The type constant must match the ref variable: kCFNumberSInt64Type with long,
        /// kCFNumberFloat64Type with double. Otherwise the native side writes the wrong width.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFNumberGetValue(IntPtr number, int theType, ref long value);
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFNumberGetValue(IntPtr number, int theType, ref double value);

        /// <summary>
        /// DllImport binds only functions. These two reach CoreFoundation's exported data symbols.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr LoadLibrary(string fileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// Address of a data symbol that CoreFoundation exports (kCFBooleanTrue, the dictionary
        /// callback structures).
        /// </summary>
        static unsafe void* CoreFoundationSymbol(string name)
        {
            // LoadLibrary returns CoreFoundation's module handle and loads it if needed.
            // GetProcAddress then returns the symbol's address, or null when the symbol is not
            // exported.
            return (void*)GetProcAddress(LoadLibrary(CoreFoundationDll), name);
        }

        /// <summary>
        /// Address of the exported kCFBooleanTrue variable; dereference it for the CFBoolean.
        /// </summary>
        public static unsafe void* kCFBooleanTrue()
        {
            return CoreFoundationSymbol("kCFBooleanTrue");
        }

        /// <summary>
        /// Unlike kCFBooleanTrue, this address is passed as it is: it is the callback structure
        /// itself, not a pointer to dereference.
        /// </summary>
        public static unsafe void* kCFTypeDictionaryKeyCallBacks()
        {
            return CoreFoundationSymbol("kCFTypeDictionaryKeyCallBacks");
        }

        public static unsafe void* kCFTypeDictionaryValueCallBacks()
        {
            return CoreFoundationSymbol("kCFTypeDictionaryValueCallBacks");
        }

        #endregion

        #region CFString and C string helpers

        /// <summary>
        /// A new CFString holding the UTF-16 text; null gives IntPtr.Zero.
        /// </summary>
        public static IntPtr StringToCFString(string value)
        {
            // The copy-value wrappers rely on this to pass a missing domain as a null pointer.
            if (value == null)
                return IntPtr.Zero;
            // The length counts UTF-16 units: "Héllo" passes 5, and a character outside the basic
            // plane counts 2.
            return CFStringCreateWithCharacters(IntPtr.Zero, value, value.Length);
        }

        public static string CFStringRefToString(IntPtr str)
        {
            // UTF-8 keeps non-ASCII text, such as a device name, intact.
            return CFStringToManaged(str, kCFStringEncodingUTF8, Encoding.UTF8);
        }

        /// <summary>
        /// Reads the CFString as ASCII text, as notification names are.
        /// </summary>
        public static string CFStringRefToStringA(IntPtr str)
        {
            // CFStringGetCString fails for characters it cannot convert to ASCII, so such a string
            // gives null.
            return CFStringToManaged(str, kCFStringEncodingASCII, Encoding.ASCII);
        }

        static string CFStringToManaged(IntPtr str, uint cfEncoding, Encoding encoding)
        {
            if (str == IntPtr.Zero)
                return null;
            long length = CFStringGetLength(str);
            // CFStringGetLength counts UTF-16 units. Four bytes per unit plus one covers the
            // longest UTF-8 form and the NUL: a 3-unit string gets 13 bytes.
            byte[] buffer = new byte[length * 4 + 1];
            // False when the buffer is too small or the text cannot be converted. Either way the
            // result is null.
            if (!CFStringGetCString(str, buffer, buffer.Length, cfEncoding))
                return null;
            // The buffer is zero-filled past the converted text, and the read stops at the first
            // NUL.
            return CStringBytesToString(buffer, encoding);
        }

        /// <summary>
        /// A NUL-terminated UTF-8 copy of the text, as the AFC calls take their paths.
        /// </summary>
        internal static byte[] StringToCString(string value)
        {
            // Null becomes an empty string, so a null path is sent as a single NUL byte.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(value ?? "");
            byte[] cstring = new byte[utf8Bytes.Length + 1];
            // A new array is zero-filled, so the last byte is already the terminating NUL: "abc"
            // gives 4 bytes, with 0 last.
            Array.Copy(utf8Bytes, cstring, utf8Bytes.Length);
            return cstring;
        }

        /// <summary>
        /// The text before the first NUL byte (all of it when there is none).
        /// </summary>
        internal static string CStringBytesToString(byte[] bytes, Encoding encoding)
        {
            // Bytes 61 62 00 63 give "ab". With no zero byte, the whole array is decoded.
            int end = Array.IndexOf(bytes, (byte)0);
            return encoding.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        static string PtrToUtf8String(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            int length = 0;
            // The pointer must lead to NUL-terminated memory. The bytes are copied, so the string
            // does not depend on that memory afterwards.
            while (Marshal.ReadByte(ptr, length) != 0)
                length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// A lockdown value as text: strings as they are, numbers in invariant digits, booleans as
        /// "1" or "0", anything else as its XML plist; a missing value gives "".
        /// </summary>
        static string CFTypeToString(IntPtr value)
        {
            // A missing value and an empty string both give "", so callers cannot tell them apart.
            if (value == IntPtr.Zero)
                return "";
            ulong type = CFGetTypeID(value);
            // A string that fails to convert also gives "".
            if (type == CFStringGetTypeID())
                return CFStringRefToString(value) ?? "";
            if (type == CFBooleanGetTypeID())
                return CFBooleanGetValue(value) ? "1" : "0";
            if (type == CFNumberGetTypeID())
            {
                // Floating values are read as 64-bit doubles. The invariant culture writes 2.5 as
                // "2.5", never "2,5".
                if (CFNumberIsFloatType(value))
                {
                    double d = 0;
                    CFNumberGetValue(value, kCFNumberFloat64Type, ref d);
                    return d.ToString(CultureInfo.InvariantCulture);
                }
                long n = 0;
                // Integers are read as 64-bit, so values wider than 32 bits, such as UniqueChipID,
                // fit.
                CFNumberGetValue(value, kCFNumberSInt64Type, ref n);
                return n.ToString(CultureInfo.InvariantCulture);
            }
            // Every other type, such as dictionaries, arrays and data, falls through to its XML
            // property list text.
            IntPtr xml = CFPropertyListCreateXMLData(IntPtr.Zero, value);
            if (xml == IntPtr.Zero)
                return "";
            byte[] bytes = new byte[CFDataGetLength(xml)];
            // The bytes are copied before the release, because the pointer stops being valid once
            // the CFData is freed.
            Marshal.Copy(CFDataGetBytePtr(xml), bytes, 0, bytes.Length);
            CFRelease(xml);
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion

        #region AMDevice

        /// <summary>
        /// The wrappers below pass these return codes back unchanged.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnect(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnect(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceIsPaired(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePair(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairing(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSession(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSession(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetInterfaceType(IntPtr device);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetWirelessBuddyFlags(IntPtr device, ref int flags);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSetWirelessBuddyFlags(IntPtr device, int flags);
        /// <summary>
        /// The raw form takes CFStrings and returns an owned CF object. IntPtr.Zero as the domain
        /// reads the global domain, and IntPtr.Zero as the key returns the whole domain.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceSetValue(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceStartService(IntPtr device, IntPtr serviceName, ref IntPtr handle, IntPtr unknown);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDeviceSecureStartService(IntPtr device, IntPtr serviceName, IntPtr options, ref long service);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartHouseArrestService(IntPtr device, IntPtr bundleId, IntPtr options, ref IntPtr handle, IntPtr unknown);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceLookupApplications(IntPtr device, IntPtr options, ref IntPtr result);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int AMDeviceArchiveApplication(long socket, void* bundleId, void* options, APP_Callback callback, void* context);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int AMDeviceRemoveApplicationArchive(long socket, void* bundleId, void* options, APP_Callback callback, void* context);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int AMDeviceInstallApplication(long socket, void* path, void* options, APP_Callback callback, void* context);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int AMDeviceUninstallApplication(long socket, void* bundleId, void* options, APP_Callback callback, void* context);

        /// <summary>
        /// Called by the device library when a device attaches (message 1) or detaches (2).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo info, IntPtr context);

        /// <summary>
        /// Sequential layout mirrors the native structure, so the order and types of dev, msg and
        /// subscription must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AMDeviceNotificationCallbackInfo
        {
            public IntPtr dev;
            public uint msg;
            public IntPtr subscription;
        }

        /// <summary>
        /// The callback delegate must stay referenced, for example in a field, for as long as the
        /// subscription lasts. Otherwise the garbage collector frees it while native code still
        /// calls it.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused0, uint unused1, IntPtr context, ref IntPtr notification);

        /// <summary>
        /// The string overloads turn the service name into a new CFString before the call.
        /// </summary>
        public static int AMDeviceStartService(IntPtr device, string serviceName, ref IntPtr handle, IntPtr unknown)
        {
            return AMDeviceStartService(device, StringToCFString(serviceName), ref handle, unknown);
        }

        public static int AMDeviceSecureStartService(IntPtr device, string serviceName, IntPtr options, ref long service)
        {
            return AMDeviceSecureStartService(device, StringToCFString(serviceName), options, ref service);
        }

        /// <summary>
        /// A value of the global domain (the domain argument is 0) as text.
        /// </summary>
        public static string AMDeviceCopyValue(IntPtr device, int domain, string key)
        {
            // Passing null for the domain makes the string overload read the global domain.
            return AMDeviceCopyValue(device, null, key);
        }

        /// <summary>
        /// A value as text; a null or empty domain reads the global domain.
        /// </summary>
        public static string AMDeviceCopyValue(IntPtr device, string domain, string key)
        {
            // An empty domain is mapped to null, so "" and null both reach the device as a null
            // pointer.
            IntPtr value = AMDeviceCopyValue(device, StringToCFString(string.IsNullOrEmpty(domain) ? null : domain), StringToCFString(key));
            string text = CFTypeToString(value);
            // CFRelease must not get a null pointer, so only a returned value is released. It is
            // released after CFTypeToString has read it.
            if (value != IntPtr.Zero)
                CFRelease(value);
            return text;
        }

        /// <summary>
        /// Same result as AMDeviceCopyValue with a string domain.
        /// </summary>
        public static string AMDeviceCopyValueStr(IntPtr device, string domain, string key)
        {
            return AMDeviceCopyValue(device, domain, key);
        }

        /// <summary>
        /// The raw value of the global domain; the caller owns it.
        /// </summary>
        public static IntPtr AMDeviceCopyValue_Int(IntPtr device, int domain, IntPtr key)
        {
            return AMDeviceCopyValue(device, IntPtr.Zero, key);
        }

        /// <summary>
        /// The whole domain as a CF dictionary; the caller owns it.
        /// </summary>
        public static IntPtr AMDeviceCopyValueIntPtr(IntPtr device, string domain)
        {
            // IntPtr.Zero as the key asks for every key of the domain at once.
            return AMDeviceCopyValue(device, StringToCFString(domain), IntPtr.Zero);
        }

        public static IntPtr getiTunesSetting(IntPtr device, string domain)
        {
            return AMDeviceCopyValueIntPtr(device, domain);
        }

        /// <summary>
        /// A numeric (or boolean) value of the global domain; 0 when missing or not a number.
        /// </summary>
        public static long AMDeviceCopyValueForInt(IntPtr device, int domain, string key)
        {
            long result;
            // TryParse leaves 0 when it fails. A boolean's "1" gives 1, a number "42" gives 42,
            // and a floating "1.5" gives 0 because only integer text is accepted.
            long.TryParse(AMDeviceCopyValue(device, null, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        public static long GetNormalDeviceECID(IntPtr device)
        {
            // 0 when the device does not report UniqueChipID as an integer.
            return AMDeviceCopyValueForInt(device, 0, "UniqueChipID");
        }

        /// <summary>
        /// Sets a string value of the global domain (the domain argument is 0).
        /// </summary>
        public static int AMDDeviceSetValueMethod(IntPtr device, int domain, string key, string value)
        {
            // A null value is sent as a null pointer.
            return AMDeviceSetValue(device, IntPtr.Zero, StringToCFString(key), StringToCFString(value));
        }

        #endregion

        #region Recovery mode

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceSetAutoBoot(IntPtr device, byte autoBoot);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceReboot(IntPtr device);

        #endregion

        #region AMDServiceConnection and notifications

        /// <summary>
        /// Connections are passed as long, the same type that AMDeviceSecureStartService fills in
        /// through its service argument.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDServiceConnectionCreate(IntPtr socket, IntPtr secureContext, IntPtr options);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocket(long service);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDServiceConnectionGetSecureIOContext(long service);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionInvalidate(IntPtr service);
        /// <summary>
        /// length is how many bytes the native side reads from or writes into data, so it must not
        /// exceed the array's length.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSend(long service, byte[] data, int length);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceive(long service, byte[] data, int length);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDPostNotification(IntPtr service, IntPtr notification, int userInfo);
        /// <summary>
        /// Like the notification callback, the sink delegate must stay referenced while
        /// notifications can arrive.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDListenForNotifications(long service, DeviceEventSink callback, IntPtr user);

        #endregion

        #region AMS (backup services)

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSInitialize();
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AMSEraseDevice(IntPtr deviceId);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSCancelBackupRestore(IntPtr deviceId);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AMSChangeBackupPassword(IntPtr deviceId, IntPtr oldPassword, IntPtr newPassword);

        /// <summary>
        /// The device id is turned into a new CFString before the call.
        /// </summary>
        public static int AMSEraseDevice(string uuid)
        {
            return AMSEraseDevice(StringToCFString(uuid));
        }

        public static int AMChangeBackupPassword(string uuid, string oldPassword, string newPassword)
        {
            // A null password is passed as a null pointer.
            return AMSChangeBackupPassword(StringToCFString(uuid), StringToCFString(oldPassword), StringToCFString(newPassword));
        }

        #endregion

        #region AFC

        /// <summary>
        /// AFC calls return 0 on success. AFCDirectoryRead and ReadDictionary below treat any other
        /// value as failure or end.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpen(IntPtr socket, uint timeout, ref IntPtr connection);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionClose(IntPtr connection);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionSetSecureContext(IntPtr connection, long secureContext);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDeviceInfoOpen(IntPtr connection, ref IntPtr info, int timeout);
        /// <summary>
        /// Paths are NUL-terminated UTF-8 byte arrays made by StringToCString.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCFileInfoOpen(IntPtr connection, byte[] path, ref IntPtr info, double timeout);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCKeyValueRead(IntPtr dict, ref IntPtr key, ref IntPtr value);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCKeyValueClose(IntPtr dict);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCDirectoryOpen(IntPtr connection, byte[] path, ref IntPtr dir);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCDirectoryRead(IntPtr connection, IntPtr dir, ref IntPtr entry);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryClose(IntPtr connection, IntPtr dir);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCDirectoryCreate(IntPtr connection, byte[] path);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCRemovePath(IntPtr connection, byte[] path);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCRenamePath(IntPtr connection, byte[] oldPath, byte[] newPath);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCFileRefOpen(IntPtr connection, byte[] path, long mode, ref long handle);
        /// <summary>
        /// length is passed by reference, so the native call can change it. buffer must hold at
        /// least that many bytes.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefRead(IntPtr connection, long handle, byte[] buffer, ref uint length);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWrite(IntPtr connection, long handle, byte[] buffer, uint length);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefClose(IntPtr connection, long handle);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeek(IntPtr connection, long handle, long offset, long whence);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefTell(IntPtr connection, long handle, ref long position);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSetFileSize(IntPtr connection, long handle, long size);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefLock(IntPtr connection, long handle);
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefUnlock(IntPtr connection, long handle);

        /// <summary>
        /// The path wrappers convert each path with StringToCString, so a null path is sent as an
        /// empty string.
        /// </summary>
        public static int AFCFileInfoOpen(IntPtr connection, string path, ref IntPtr info, double timeout)
        {
            return AFCFileInfoOpen(connection, StringToCString(path), ref info, timeout);
        }

        public static int AFCDirectoryOpen(IntPtr connection, string path, ref IntPtr dir)
        {
            return AFCDirectoryOpen(connection, StringToCString(path), ref dir);
        }

        /// <summary>
        /// Reads the next entry name of an open folder; null after the last one.
        /// </summary>
        public static int AFCDirectoryRead(IntPtr connection, IntPtr dir, ref string buffer)
        {
            IntPtr entry = IntPtr.Zero;
            int ret = AFCDirectoryRead(connection, dir, ref entry);
            // The entry is read only on success. On any error the caller gets null.
            buffer = ret == 0 ? PtrToUtf8String(entry) : null;
            return ret;
        }

        public static int AFCDirectoryCreate(IntPtr connection, string path)
        {
            return AFCDirectoryCreate(connection, StringToCString(path));
        }

        public static int AFCRemovePath(IntPtr connection, string path)
        {
            return AFCRemovePath(connection, StringToCString(path));
        }

        public static int AFCRenamePath(IntPtr connection, string oldPath, string newPath)
        {
            return AFCRenamePath(connection, StringToCString(oldPath), StringToCString(newPath));
        }

        public static int AFCFileRefOpen(IntPtr connection, string path, OpenMode mode, ref long handle)
        {
            // The mode is passed as its numeric value.
            return AFCFileRefOpen(connection, StringToCString(path), (long)mode, ref handle);
        }

        /// <summary>
        /// Reads all key/value pairs of an AFC info dictionary (file or device info) and closes it.
        /// </summary>
        public static Dictionary<string, string> ReadDictionary(IntPtr dict)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            IntPtr key = IntPtr.Zero;
            IntPtr value = IntPtr.Zero;
            // The loop ends on a non-zero return or when a key or value is null.
            while (AFCKeyValueRead(dict, ref key, ref value) == 0 && key != IntPtr.Zero && value != IntPtr.Zero)
            {
                // Both strings are copied before the next read. A key that appears twice keeps its
                // last value.
                values[PtrToUtf8String(key)] = PtrToUtf8String(value);
            }
            // The dictionary is closed even when nothing was read, so the caller must not use or
            // close it again.
            AFCKeyValueClose(dict);
            return values;
        }

        #endregion

        /// <summary>
        /// Path of the device library that Apple Mobile Device Support registers, or "" when it is
        /// not installed.
        /// </summary>
        public static string GetMobileDeviceDllPathInfo()
        {
            // HKEY_LOCAL_MACHINE is opened in the registry view of the process's own bitness, so a
            // 32-bit process may see redirected keys.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared"))
            {
                if (key != null)
                {
                    // The two names are tried in order, and the first one naming an existing file
                    // wins.
                    foreach (string name in new[] { "MobileDeviceDLL", "iTunesMobileDeviceDLL" })
                    {
                        // A value that is not a string becomes null and is skipped.
                        string path = key.GetValue(name) as string;
                        if (!string.IsNullOrEmpty(path) && File.Exists(path))
                            return path;
                    }
                }
            }
            return "";
        }
    }
}
