// Stands in for AdCommLibrary.MonitorDevice.ARMonitorDevice of the absent AdCommLibrary: watches
// phones on USB with "adb devices", forwards a local port to the companion app on each phone
// (its port from the setting AndroidAppPort) and reports the phone connected, with its storage, once
// the app answers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using AdCommLibrary.Communicate;
using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;

namespace AdCommLibrary.MonitorDevice
{
    public class ARMonitorDevice
    {
        public delegate void ARAppStatusHandler(ARDeviceInfo deviceInfo, int statusCode);
        public delegate void QRScanConnectHandler();
        public delegate void ARDeviceConnectingHandler(ARDeviceInfo deviceInfo);
        public delegate void ARDeviceConnectedHandler(ARDeviceInfo deviceInfo);
        public delegate void ARDeviceDisconnectHandler(ARDeviceInfo deviceInfo);
        public delegate void ARChangeConnectTypeHandler(ARDeviceInfo deviceInfo);
        public delegate void ARInstallADBDriveHandler(string serialNumber, string driverName, string vpid, bool isUniversal);
        public delegate bool AROpenDebugModelHandler(string deviceName, string serialNumber, string vpid, bool isUnauthorized, bool isCheckDrive);
        public delegate void AROpenDebugCompleteHandler();
        public delegate void ARDeviceOffLineHandler(string serialNumber, string vpid);
        public delegate void ARDeviceConnectErrorHandler(string errorMsg, string errorCode, int level);
        public delegate void ARNormalConnectErrorHandler(string devicename, string serialNumber, string vpid);
        public delegate bool ARInstallAPKDeniedHandler(string deviceName);
        public delegate bool ARInstallAPKFailedHandler();
        public delegate void ARConnectMessageHandler(string resourceName);

        public event ARAppStatusHandler ARAppStatusEvent;
        public event QRScanConnectHandler QRScanConnectEvent;
        public event ARDeviceConnectingHandler ARDeviceConnectingEvent;
        public event ARDeviceConnectedHandler ARDeviceConnectedEvent;
        public event ARDeviceDisconnectHandler ARDeviceDisconnectEvent;
        public event ARChangeConnectTypeHandler ARChangeConnectTypeEvent;
        public event ARInstallADBDriveHandler ARInstallADBDriveEvent;
        public event AROpenDebugModelHandler AROpenDebugModelEvent;
        public event AROpenDebugCompleteHandler AROpenDebugCompleteEvent;
        public event ARDeviceOffLineHandler ARDeviceOffLineEvent;
        public event ARDeviceConnectErrorHandler ARDeviceConnectErrorEvent;
        public event ARNormalConnectErrorHandler ARNormalConnectErrorEvent;
        public event ARInstallAPKDeniedHandler ARInstallAPKDeniedEvent;
        public event ARInstallAPKFailedHandler ARInstallAPKFailedEvent;
        public event ARConnectMessageHandler ARConnectMessageEvent;

        public const string AppPortSetting = "AndroidAppPort";

        private readonly Dictionary<string, ARDeviceInfo> connectedDevices = new Dictionary<string, ARDeviceInfo>();
        /// <summary>serial → last state reported by adb</summary>
        private readonly Dictionary<string, string> knownStates = new Dictionary<string, string>();

        public ARMonitorDevice(SupportDeviceEnum supportDevice)
        {
        }

        /// <summary>
        /// Starts watching; -1 when adb.exe is missing, -3 when the adb server does not start, 0 otherwise.
        /// </summary>
        public int RegisterDevicesMonitor()
        {
            if (!System.IO.File.Exists(AdbCommand.AdbPath))
            {
                return -1;
            }
            if (AdbCommand.Run("start-server") == null)
            {
                return -3;
            }
            new Thread(() =>
            {
                while (true)
                {
                    CheckDevices();
                    Thread.Sleep(2000);
                }
            }) { IsBackground = true, Name = "ARMonitorDevice" }.Start();
            return 0;
        }

        public void DisConnection(ARDeviceInfo deviceInfo)
        {
            lock (connectedDevices)
            {
                connectedDevices.Remove(deviceInfo.SerialNumber);
            }
            RemoveForward(deviceInfo.SerialNumber);
            ARDeviceDisconnectEvent?.Invoke(deviceInfo);
        }

        /// <summary>Forgets a phone so that it is connected again from the start (after a driver install)</summary>
        public void ReGetConnectedDevice(string serialNumber, string uniqueId)
        {
            lock (connectedDevices)
            {
                connectedDevices.Remove(serialNumber);
                knownStates.Remove(serialNumber);
            }
            CheckDevices();
        }

        public void WakeupDeviceScreen(string serialNumber)
        {
            AdbCommand.Run(string.Format("-s {0} shell input keyevent KEYCODE_WAKEUP", serialNumber));
        }

        private void CheckDevices()
        {
            string output = AdbCommand.Run("devices");
            if (output == null)
            {
                return;
            }
            Dictionary<string, string> states = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Select(p => p.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());

            foreach (KeyValuePair<string, string> pair in states)
            {
                string last;
                lock (connectedDevices)
                {
                    knownStates.TryGetValue(pair.Key, out last);
                    knownStates[pair.Key] = pair.Value;
                }
                bool isConnected;
                lock (connectedDevices)
                {
                    isConnected = connectedDevices.ContainsKey(pair.Key);
                }
                if (pair.Value == "device" && !isConnected)
                {
                    Connect(pair.Key);
                }
                else if (pair.Value == "unauthorized" && last != pair.Value)
                {
                    // USB debugging is not allowed on the phone yet.
                    AROpenDebugModelEvent?.Invoke(pair.Key, pair.Key, string.Empty, true, false);
                }
                else if (pair.Value == "offline" && last != pair.Value)
                {
                    ARDeviceOffLineEvent?.Invoke(pair.Key, string.Empty);
                }
            }

            List<ARDeviceInfo> gone;
            lock (connectedDevices)
            {
                gone = connectedDevices.Values.Where(p => !states.ContainsKey(p.SerialNumber)).ToList();
                foreach (string serial in knownStates.Keys.Where(p => !states.ContainsKey(p)).ToList())
                {
                    knownStates.Remove(serial);
                }
            }
            foreach (ARDeviceInfo device in gone)
            {
                DisConnection(device);
            }
        }

        private void Connect(string serialNumber)
        {
            ARDeviceInfo device = new ARDeviceInfo { SerialNumber = serialNumber, DeviceName = serialNumber, ConnectType = DeviceConnectEnum.USB };
            string appPort = ConfigurationManager.AppSettings[AppPortSetting] ?? Environment.GetEnvironmentVariable(AppPortSetting) ?? "18089";
            int localPort;
            if (!int.TryParse((AdbCommand.Run(string.Format("-s {0} forward tcp:0 tcp:{1}", serialNumber, appPort)) ?? string.Empty).Trim(), out localPort))
            {
                ARDeviceConnectErrorEvent?.Invoke("adb forward failed", serialNumber, 0);
                return;
            }
            lock (QueryConfigManager.ForwardedPorts)
            {
                QueryConfigManager.ForwardedPorts[serialNumber] = localPort;
            }
            device.IPAddressPort = "127.0.0.1:" + localPort;
            ARDeviceConnectingEvent?.Invoke(device);

            int statusCode;
            DeviceBaseInfo baseInfo = ARMonitorHttpWifiDevice.RequestDeviceBaseInfo(device.IPAddressPort, out statusCode);
            if (baseInfo == null)
            {
                // The companion app is not running or refuses: the program asks the user to open it.
                RemoveForward(serialNumber);
                ARAppStatusEvent?.Invoke(device, statusCode);
                return;
            }
            device.DeviceBaseData = baseInfo;
            device.DeviceStorage = ARMonitorHttpWifiDevice.RequestDeviceStorage(device.IPAddressPort);
            device.DeviceName = string.IsNullOrEmpty(baseInfo.deviceName) ? baseInfo.deviceModel : baseInfo.deviceName;
            lock (connectedDevices)
            {
                connectedDevices[serialNumber] = device;
            }
            DeviceManager.getInstence().AddConnectedDevice(device);
            ARDeviceConnectedEvent?.Invoke(device);
        }

        private static void RemoveForward(string serialNumber)
        {
            int port;
            lock (QueryConfigManager.ForwardedPorts)
            {
                if (!QueryConfigManager.ForwardedPorts.TryGetValue(serialNumber, out port)) return;
                QueryConfigManager.ForwardedPorts.Remove(serialNumber);
            }
            AdbCommand.Run(string.Format("-s {0} forward --remove tcp:{1}", serialNumber, port));
        }
    }
}
