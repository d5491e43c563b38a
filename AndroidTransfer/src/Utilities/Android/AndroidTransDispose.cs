/*
 * Frees memory held by the current process: forces a full garbage collection, waits for pending
 * finalizers, then on Windows NT asks the system to trim the process working set.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.Android
{
    public class AndroidTransDispose
    {
        /// <summary>
        /// Dll import call,method of release memory
        /// </summary>
        /// <param name="process"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);

        /// <summary>
        /// method of release memory.
        /// </summary>
        public static void ClearMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the working set.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }
}
