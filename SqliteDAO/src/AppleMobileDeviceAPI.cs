/*
 * Declares P/Invoke entry points into CoreFoundation.dll with the cdecl convention, and every
 * CoreFoundation object comes back as a raw IntPtr handle. A caller can wrap bytes with
 * CFDataCreate, turn that data into a property list or serialise a list back into data, then read
 * the result through CFDataGetLength and CFDataGetBytePtr. Under CoreFoundation's Create rule,
 * each handle from a Create function belongs to the caller and is passed to CFRelease once.
 */
using System;
using System.Runtime.InteropServices;

namespace SqliteDAO
{
    class AppleMobileDeviceAPI
    {
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, uint length);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr cfdata, int flags, IntPtr listformat, char[] buffer);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr cfdata, int fomrat, int flags, char[] buffer);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateXMLData(IntPtr cxl, IntPtr dic);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateFromXMLData(IntPtr cxl, IntPtr dic, int flag, char[] error);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFDataGetLength(IntPtr data);
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataGetBytePtr(IntPtr data);
        /// <summary>
        /// Balance each Create call with one release, and don't use a handle after releasing it.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(IntPtr lpObj);
    }
}
