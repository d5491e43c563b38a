// Stands in for the adb access of the absent AdCommLibrary: runs adb.exe from the program's folder
// (the host program, as AndroidAppHelper also starts it) and returns what it prints.
using System;
using System.Diagnostics;
using System.IO;

namespace AdCommLibrary.MonitorDevice
{
    internal static class AdbCommand
    {
        public static string AdbPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"); }
        }

        /// <summary>Output of "adb args", or null when adb cannot be run</summary>
        public static string Run(string args)
        {
            if (!File.Exists(AdbPath))
            {
                return null;
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(AdbPath, args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(30000);
                    return output;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("adb " + args + " failed:" + ex.Message);
                return null;
            }
        }
    }
}
