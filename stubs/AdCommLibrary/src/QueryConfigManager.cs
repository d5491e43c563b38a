// Stands in for AdCommLibrary.Communicate of the absent AdCommLibrary: the kinds of device the
// monitor watches, and the adb port forwards it made, released when the program's Android views close.
using System.Collections.Generic;
using AdCommLibrary.MonitorDevice;

namespace AdCommLibrary.Communicate
{
    public enum SupportDeviceEnum
    {
        Android
    }

    public class QueryConfigManager
    {
        /// <summary>serial number → local port forwarded to the phone's companion app</summary>
        internal static readonly Dictionary<string, int> ForwardedPorts = new Dictionary<string, int>();

        /// <summary>Removes every adb port forward made for connected phones.</summary>
        public static void Dispose()
        {
            lock (ForwardedPorts)
            {
                foreach (KeyValuePair<string, int> pair in ForwardedPorts)
                {
                    AdbCommand.Run(string.Format("-s {0} forward --remove tcp:{1}", pair.Key, pair.Value));
                }
                ForwardedPorts.Clear();
            }
        }
    }
}
