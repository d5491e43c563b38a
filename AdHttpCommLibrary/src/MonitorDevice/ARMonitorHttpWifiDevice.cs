/*
 * Polls each configured phone address every two seconds for device info and keeps a table of
 * connected phones keyed by address. A first answer builds an ARDeviceInfo, registers it with
 * DeviceManager and raises the connecting and then the connected event. A later empty answer drops
 * the phone and raises disconnect, unless a positive status code came back, which raises the error
 * event instead. Addresses closed through DisConnection are skipped from then on. The same loop
 * expires the pairing QR code five minutes after it was made.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AdHttpCommLibrary.Communicate;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using QRCoder;

namespace AdHttpCommLibrary.MonitorDevice
{
    /// <summary>
    /// Wi-Fi 连接的手机: 轮询设置 AndroidDeviceAddress (AppSettings 或同名环境变量, 逗号分隔的 IP:端口)
    /// 中的手机端App, 应答设备信息即为连接, 不再应答即为断开。
    /// </summary>
    public class ARMonitorHttpWifiDevice
    {
        public delegate void ARConnectingWifiHandler(ARDeviceInfo deviceInfo);
        public delegate void ARConnectedWifiHandler(ARDeviceInfo deviceInfo);
        public delegate void ARDisconnectWifiHandler(ARDeviceInfo deviceInfo);
        public delegate void ARConnectErrorWifiHandler(ARDeviceInfo deviceInfo, int statusCode);
        public delegate void ARWifiQRInvalidHandler(bool isInvalid);
        public delegate void ARAppStatusHandler(ARDeviceInfo deviceInfo, int statusCode);

        public event ARConnectingWifiHandler ARConnectingWifiEvent;
        public event ARConnectedWifiHandler ARConnectedWifiEvent;
        public event ARDisconnectWifiHandler ARDisconnectWifiEvent;
        public event ARConnectErrorWifiHandler ARConnectErrorWifiEvent;
        public event ARWifiQRInvalidHandler ARWifiQRInvalidEvent;
        public event ARAppStatusHandler ARAppStatusEvent;

        public const string AddressSetting = "AndroidDeviceAddress";
        /// <summary>二维码的有效时间</summary>
        private static readonly TimeSpan QRLifeTime = TimeSpan.FromMinutes(5);

        private static ARMonitorHttpWifiDevice instence;
        /// <summary>
        /// Guards instence, connectedDevices and closedDevices, and every event in this class is
        /// raised outside it.
        /// </summary>
        private static readonly object lockObj = new object();
        private readonly Dictionary<string, ARDeviceInfo> connectedDevices = new Dictionary<string, ARDeviceInfo>();
        /// <summary>
        /// Nothing in this class removes an address from this set, so a closed phone stays ignored
        /// for the rest of the process.
        /// </summary>
        private readonly HashSet<string> closedDevices = new HashSet<string>();
        /// <summary>
        /// MaxValue means there is no live QR code: now minus MaxValue is negative, so the expiry
        /// check in MonitorLoop can't fire.
        /// </summary>
        private DateTime qrCreateTime = DateTime.MaxValue;

        public static ARMonitorHttpWifiDevice getInstence()
        {
            lock (lockObj)
            {
                if (instence == null)
                {
                    instence = new ARMonitorHttpWifiDevice();
                    // Starts the only polling thread, once, together with the instance; as a
                    // background thread, its endless loop does not keep the process alive.
                    new Thread(instence.MonitorLoop) { IsBackground = true, Name = "ARMonitorHttpWifiDevice" }.Start();
                }
                return instence;
            }
        }

        /// <summary>
        /// 手机端App扫描的二维码 (PNG): 本机的 IPv4 地址
        /// </summary>
        public byte[] RequestQuickMarkData()
        {
            // Joins every IPv4 address of this machine with commas, so two adapters give two
            // addresses and one comma; IPv6 addresses are left out.
            string content = string.Join(",", Dns.GetHostAddresses(Dns.GetHostName())
                .Where(p => p.AddressFamily == AddressFamily.InterNetwork).Select(p => p.ToString()));
            // Set before encoding, this starts the five-minute window that MonitorLoop watches.
            qrCreateTime = DateTime.Now;
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            {
                return new PngByteQRCode(data).GetGraphic(10);
            }
        }

        /// <summary>
        /// 断开手机; 之后不再连接它
        /// </summary>
        public void DisConnection(ARDeviceInfo deviceInfo)
        {
            lock (lockObj)
            {
                // Marking the address closed first makes MonitorLoop's next pass skip it instead
                // of connecting it again.
                closedDevices.Add(deviceInfo.IPAddressPort);
                connectedDevices.Remove(deviceInfo.IPAddressPort);
            }
            ARDisconnectWifiEvent?.Invoke(deviceInfo);
        }

        public static List<string> GetDeviceAddresses()
        {
            // AppSettings wins, and the environment variable is read only when the setting is
            // absent.
            string setting = ConfigurationManager.AppSettings[AddressSetting] ?? Environment.GetEnvironmentVariable(AddressSetting);
            // Splits on commas and semicolons, drops empty entries and trims spaces, so " a:1 ;;
            // b:2," gives "a:1" and "b:2".
            return string.IsNullOrEmpty(setting) ? new List<string>() : setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
        }

        private void MonitorLoop()
        {
            while (true)
            {
                // The list is read again on every pass, and addresses are checked one after
                // another, so a slow phone delays the rest.
                foreach (string address in GetDeviceAddresses())
                {
                    lock (lockObj)
                    {
                        if (closedDevices.Contains(address)) continue;
                    }
                    CheckDevice(address);
                }

                // Fires once per QR code, because the time is reset to MaxValue before the event;
                // a code made at time t expires on the first pass after t plus five minutes.
                if (DateTime.Now - qrCreateTime > QRLifeTime)
                {
                    qrCreateTime = DateTime.MaxValue;
                    ARWifiQRInvalidEvent?.Invoke(true);
                }
                Thread.Sleep(2000);
            }
        }

        private void CheckDevice(string address)
        {
            ARDeviceInfo device;
            lock (lockObj)
            {
                connectedDevices.TryGetValue(address, out device);
            }

            int statusCode;
            DeviceBaseInfo baseInfo = RequestDeviceBaseInfo(address, out statusCode);
            // Only an address not yet in the table connects, and a known phone that answers again
            // is left as it is.
            if (device == null && baseInfo != null)
            {
                // SerialNumber is the address itself, and the name falls back to deviceModel when
                // deviceName is null or empty. Storage comes from a second request and may be
                // null.
                device = new ARDeviceInfo
                {
                    SerialNumber = address,
                    IPAddressPort = address,
                    DeviceName = string.IsNullOrEmpty(baseInfo.deviceName) ? baseInfo.deviceModel : baseInfo.deviceName,
                    ConnectType = DeviceConnectEnum.WiFi,
                    DeviceBaseData = baseInfo,
                    DeviceStorage = RequestDeviceStorage(address)
                };
                ARConnectingWifiEvent?.Invoke(device);
                lock (lockObj)
                {
                    // The device is stored before DeviceManager is told, so a connected handler
                    // already finds it in the table.
                    connectedDevices[address] = device;
                }
                DeviceManager.getInstence().AddConnectedDevice(device);
                ARConnectedWifiEvent?.Invoke(device);
            }
            else if (baseInfo == null && statusCode > 0)
            {
                // App 应答但拒绝 (未授权等)
                ARDeviceInfo errorDevice = device ?? new ARDeviceInfo { SerialNumber = address, IPAddressPort = address, ConnectType = DeviceConnectEnum.WiFi };
                // An unknown address gets a bare ARDeviceInfo with only its address and Wi-Fi
                // type, while a connected phone keeps its table entry.
                ARConnectErrorWifiEvent?.Invoke(errorDevice, statusCode);
            }
            else if (device != null && baseInfo == null)
            {
                // This branch is reached only for a known phone whose request returned nothing and
                // a status code that isn't positive.
                lock (lockObj)
                {
                    connectedDevices.Remove(address);
                }
                ARDisconnectWifiEvent?.Invoke(device);
            }
        }

        /// <summary>
        /// 请求手机端App的设备信息; 失败返回 null, statusCode 为 HTTP 状态码 (无应答为 0)
        /// </summary>
        public static DeviceBaseInfo RequestDeviceBaseInfo(string address, out int statusCode)
        {
            return new DeviceInfoRequest(address).Request(out statusCode);
        }

        /// <summary>
        /// 请求手机的存储列表 (第一项为整机, 其后为内部存储与SD卡); 失败返回 null
        /// </summary>
        public static List<StorageModel> RequestDeviceStorage(string address)
        {
            return new DeviceInfoRequest(address).RequestStorage();
        }

        private class DeviceInfoRequest : BaseHttpCommunicate
        {
            public DeviceInfoRequest(string address) : base(address, AdHttpRequestURLManager.Device)
            {
                // timeout is inherited, and 3000 applies to both the info and the storage request,
                // since each pass waits on every address in turn.
                timeout = 3000;
            }

            public DeviceBaseInfo Request(out int statusCode)
            {
                // RequestStatus also returns the status code that CheckDevice uses to tell a
                // refusal from silence.
                return RequestStatus<DeviceBaseInfo>(AdHttpRequestURLManager.Info, out statusCode);
            }

            public List<StorageModel> RequestStorage()
            {
                return Request<List<StorageModel>>(AdHttpRequestURLManager.Storage, null);
            }
        }
    }
}
