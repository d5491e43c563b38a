using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using IPhoneConnector.Exceptions;
using ToolsHelper.SysLog;

namespace IPhoneConnector
{
    /// <summary>
    /// Subscribes to the device library's attach and detach notifications, makes an IPhone for each
    /// device that attaches and connects it on its own thread. Connection failures go to the static
    /// events the program subscribes to; FailToConnect gets a resource key (the exception's
    /// message).
    /// </summary>
    public class IPhoneConnectionListener
    {
        public delegate void FailToConnectHandler(string errMsg);
        public delegate void OpenServiceFaildHandler(int rel);
        public delegate void IPhoneNeedInputPasscodeHandler(ref bool isContinue, IPhone iPhone);
        public delegate void IPhoneHandler(IPhone iPhone);

        public static event FailToConnectHandler FailToConnect;
        public static event OpenServiceFaildHandler OpenServiceFaildEvent;
        /// <summary>
        /// Raised when the device asks for its passcode (or trust); a handler that sets isContinue
        /// makes the listener try to connect again.
        /// </summary>
        public static event IPhoneNeedInputPasscodeHandler IPhoneNeedInputPasscodeEvent;

        /// <summary>
        /// Raised once an attached device is connected.
        /// </summary>
        public event IPhoneHandler IPhoneConnected;
        public event IPhoneHandler IPhoneDisconnected;

        /// <summary>
        /// Result handed to OpenServiceFaildEvent when the Apple Mobile Device service is not
        /// running.
        /// </summary>
        public const int ServiceNotRunning = -10;
        const string AppleMobileDeviceServiceName = "Apple Mobile Device Service";
        const uint DeviceAttached = 1;
        const uint DeviceDetached = 2;

        private readonly FileSystemAccess _access;
        private readonly bool _supportWifi;
        // Kept in a field so the delegate lives as long as the native subscription.
        private readonly AppleMobileDeviceAPI.DeviceNotificationCallback _callback;
        private IntPtr _notification = IntPtr.Zero;
        private readonly Dictionary<IntPtr, IPhone> _devices = new Dictionary<IntPtr, IPhone>();

        /// <summary>
        /// Lets a device in recovery mode start normally again: auto-boot on, then a reboot.
        /// </summary>
        public static int ExitRecovery(IntPtr recoveryDevice)
        {
            int ret = AppleMobileDeviceAPI.AMRecoveryModeDeviceSetAutoBoot(recoveryDevice, 1);
            if (ret == 0)
            {
                ret = AppleMobileDeviceAPI.AMRecoveryModeDeviceReboot(recoveryDevice);
            }
            return ret;
        }

        public IPhoneConnectionListener(FileSystemAccess access, bool supportWifi)
        {
            _access = access;
            _supportWifi = supportWifi;
            _callback = new AppleMobileDeviceAPI.DeviceNotificationCallback(DeviceNotification);
        }

        /// <summary>
        /// Starts listening; returns 0, or the failure also handed to OpenServiceFaildEvent.
        /// </summary>
        public int StartListen()
        {
            int ret = ServiceNotRunning;
            using (ServiceController service = new ServiceController(AppleMobileDeviceServiceName))
            {
                try
                {
                    if (service.Status == ServiceControllerStatus.Running)
                        ret = AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(_callback, 0, 0, IntPtr.Zero, ref _notification);
                }
                catch (InvalidOperationException)
                {
                    // The service is not installed.
                }
            }
            if (ret != 0 && OpenServiceFaildEvent != null)
                OpenServiceFaildEvent(ret);
            return ret;
        }

        void DeviceNotification(ref AppleMobileDeviceAPI.AMDeviceNotificationCallbackInfo info, IntPtr context)
        {
            IPhone phone = null;
            if (info.msg == DeviceAttached)
            {
                phone = new IPhone(info.dev, _access, _supportWifi);
                lock (_devices)
                    _devices[info.dev] = phone;
                new Thread(() => Connect(phone)) { Name = "IPhoneConnectThread", IsBackground = true }.Start();
            }
            else if (info.msg == DeviceDetached)
            {
                lock (_devices)
                {
                    if (_devices.TryGetValue(info.dev, out phone))
                        _devices.Remove(info.dev);
                }
                if (phone != null)
                {
                    phone.OnDisconnect();
                    if (IPhoneDisconnected != null)
                        IPhoneDisconnected(phone);
                }
            }
        }

        /// <summary>
        /// Connects the device; after a passcode request it tries again (as a retry) for as long
        /// as the passcode handler says to continue.
        /// </summary>
        internal void Connect(IPhone phone)
        {
            bool isRetry = false;
            while (true)
            {
                try
                {
                    phone.InitDeviceConnect(isRetry);
                    if (phone.IsConnected && IPhoneConnected != null)
                        IPhoneConnected(phone);
                    return;
                }
                catch (IPhoneNeedInputPasscodeException)
                {
                    phone.IsConnecting = false;
                    bool isContinue = false;
                    IPhoneNeedInputPasscodeHandler handler = IPhoneNeedInputPasscodeEvent;
                    if (handler != null)
                        handler(ref isContinue, phone);
                    if (!isContinue)
                        return;
                    isRetry = true;
                }
                catch (Exception ex)
                {
                    // The known failures carry a resource key; for any other the program shows
                    // its generic failure text.
                    phone.IsConnecting = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    if (FailToConnect != null)
                        FailToConnect(ex.Message);
                    return;
                }
            }
        }
    }
}
