/*
 * Declares the native entry points of AirTrafficHost.dll and CoreFoundation.dll, all cdecl, plus
 * kernel32's INI reader and library loader. An ATH connection travels as a long, returned by
 * ATHostConnectionCreateWithLibrary or ATHostConnectionRetain and passed to every other
 * ATHostConnection call. CoreFoundation objects travel as raw void* or IntPtr values. Strings
 * cross into CoreFoundation through the two forwarding helpers, and LoadResource writes embedded
 * files to disk so they exist as real paths. No method here releases what the natives return; any
 * Release or Invalidate call is left to the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using IPhoneConnector;

namespace SyncLibrary
{
    /// <summary>
    /// Apple's AirTrafficHost.dll (the ATH sync session) and CoreFoundation.dll, reached by
    /// P/Invoke, with the CFString conversions (IPhoneConnector's) and the unpacking of the
    /// library's own resources.
    /// </summary>
    public static unsafe class iTunesAPI
    {
        /// <summary>
        /// Both libraries are named by file name alone, so the Windows DLL search path at load time
        /// decides which copy is used.
        /// </summary>
        private const string ATH = "AirTrafficHost.dll";
        private const string CF = "CoreFoundation.dll";

        /// <summary>
        /// The three arguments pass through as raw pointers; the returned long is the connection
        /// handle the other ATHostConnection calls take.
        /// </summary>
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern long ATHostConnectionCreateWithLibrary(IntPtr libraryID, IntPtr deviceID, IntPtr connectionUsage);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendPowerAssertion(long connection, void* enable);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern long ATHostConnectionRetain(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendHostInfo(long connection, void* hostInfo);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern long ATHostConnectionReadMessage(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionInvalidate(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionRelease(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionGetCurrentSessionNumber(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendMessage(long connection, void* message);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendMetadataSyncFinished(long connection, void* anchors, void* bookmarks);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendPing(long connection);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendFileError(long connection, void* assetID, void* dataclass, int errorCode);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendAssetCompleted(long connection, void* assetID, void* dataclass, void* path);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendSyncFailed(long connection, int errorCode);
        /// <summary>
        /// Takes an int session number, the type ATHostConnectionGetCurrentSessionNumber returns,
        /// with name and parameters as CoreFoundation pointers.
        /// </summary>
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* ATCFMessageCreate(int sessionNumber, void* name, void* parameters);
        /// <summary>
        /// Both take the message as a long, the type ATHostConnectionReadMessage returns, so a read
        /// message can be queried without conversion.
        /// </summary>
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetName(long message);
        [DllImport(ATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetParam(long message, IntPtr name);

        /// <summary>
        /// An allocator of 0 selects the default CoreFoundation allocator; the callback pointers
        /// decide how keys and values are retained, and null callbacks mean no retain or release.
        /// </summary>
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFDictionaryCreateMutable(int allocator, int capacity, void* keyCallBacks, void* valueCallBacks);
        /// <summary>
        /// Two overloads bind the same export, for IntPtr and for void* arguments; both replace a
        /// value already stored under the key, whereas CFDictionaryAddValue leaves an existing
        /// key's value unchanged.
        /// </summary>
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionarySetValue(void* dictionary, IntPtr key, IntPtr value);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionarySetValue(void* dictionary, void* key, void* value);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionaryAddValue(void* dictionary, void* key, void* value);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CFDictionaryContainsKey(IntPtr dictionary, IntPtr key);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDictionaryGetValue(void* dictionary, IntPtr key);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFArrayCreateMutable(int allocator, int capacity, void* callBacks);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFArrayAppendValue(void* array, void* value);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFArrayGetCount(IntPtr array);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFArrayGetValueAtIndex(void* array, int index);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFDataCreate(int allocator, IntPtr bytes, int length);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFDataGetBytePtr(void* data);
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFDataGetLength(void* data);
        /// <summary>
        /// numberType selects the CoreFoundation number type that value points at; the number is
        /// read through the pointer.
        /// </summary>
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFNumberCreate(int allocator, int numberType, void* value);
        /// <summary>
        /// Serializes a property list such as a built dictionary to XML, returned as CFData whose
        /// bytes CFDataGetBytePtr and CFDataGetLength expose.
        /// </summary>
        [DllImport(CF, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFPropertyListCreateXMLData(int allocator, void* propertyList);

        /// <summary>
        /// Reads one key of an INI file into value; size is the buffer's capacity in characters,
        /// the result is the count of characters copied, and defaultValue is used when the key is
        /// missing.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        /// <summary>
        /// Both helpers forward unchanged to AppleMobileDeviceAPI, so the two classes share one
        /// conversion.
        /// </summary>
        public static IntPtr StringToCFString(string text)
        {
            return AppleMobileDeviceAPI.StringToCFString(text);
        }

        public static string CFStringRefToString(IntPtr text)
        {
            return AppleMobileDeviceAPI.CFStringRefToString(text);
        }

        /// <summary>
        /// Writes an embedded resource of this library to folder\fileName and returns that path;
        /// empty when the library holds no such resource.
        /// </summary>
        public static string LoadResource(string folder, string resourceName, string fileName)
        {
            // The resource name must match the manifest name exactly; an unknown name yields a
            // null stream and nothing is created on disk.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return "";
                }
                // CreateDirectory does nothing when the folder exists, and File.Create overwrites
                // any file already at path.
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, fileName);
                using (FileStream file = File.Create(path))
                {
                    stream.CopyTo(file);
                }
                return path;
            }
        }
    }

    /// <summary>
    /// kernel32's library loading, used to find exported CoreFoundation symbols.
    /// </summary>
    public static class DLLWrapper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int LoadLibrary(string fileName);

        /// <summary>
        /// Aliases GetProcAddress; returns IntPtr.Zero when the module exports no function of that
        /// name.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetFunctionAddress(int module, string name);

        /// <summary>
        /// Lowers the module's load count; it unloads once every LoadLibrary on it has been
        /// matched.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(int module);
    }
}
