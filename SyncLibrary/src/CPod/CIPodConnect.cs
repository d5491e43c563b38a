// SyncLibrary's watch on iOS devices (its callers name it CalrivioPodLib.CPod.CIPodConnect): it
// listens through IPhoneConnector's IPhoneConnectionListener, makes an IPod for each connected
// device, registers it with CIPodManager and tells the program (connected, created, disconnected).
using IPhoneConnector;
using System;
using System.Collections.Generic;

namespace SyncLibrary.CPod
{
    public class CIPodConnect
    {
        public delegate void DeviceConnectedHandler(object sender, EventArgs e);
        public delegate void DeviceDisconnectedHandlder(object sender, EventArgs e);
        public delegate void IPodCreatedFinishedEventHander(string serialNumber);
        public delegate void NeedCreateXMLExtentionHandler(ref bool runHelperExe);

        /// <summary>A device was seen; sender is the IPhone, before its IPod is made.</summary>
        public event DeviceConnectedHandler OnIPodConnected;
        /// <summary>A device left; sender is its serial number.</summary>
        public event DeviceDisconnectedHandlder OnIPodDisconnected;
        public event IPodCreatedFinishedEventHander OnIPodCreatedFinished;
        /// <summary>Kept for the program's handler; the media database here needs no helper program, so it is not raised.</summary>
        public event NeedCreateXMLExtentionHandler NeedCreateXMLEvent;

        private static CIPodConnect instance;
        private IPhoneConnectionListener listener;
        private IntPtr windowHandle;

        public bool IsCigSupport { get; private set; }

        public static CIPodConnect GetInstance()
        {
            return instance ?? (instance = new CIPodConnect());
        }

        /// <summary>Checks that Apple's device library can be loaded.</summary>
        public bool VerifyCigSupport()
        {
            IsCigSupport = IPhone.IsMobileDeviceDllAvailable;
            return IsCigSupport;
        }

        /// <summary>Device changes arrive from Apple's device library, so the window is only kept.</summary>
        public void ListenForDeviceChanges(IntPtr winHandle)
        {
            windowHandle = winHandle;
        }

        public int StartListen()
        {
            if (listener == null)
            {
                listener = new IPhoneConnectionListener(FileSystemAccess.Standard, true);
                listener.IPhoneConnected += Listener_IPhoneConnected;
                listener.IPhoneDisconnected += Listener_IPhoneDisconnected;
            }
            return listener.StartListen();
        }

        /// <summary>Reports every device already registered, as if it had just been created.</summary>
        public void ConnectedAllIPod(IPodLoadAction action)
        {
            foreach (IPod pod in CIPodManager.getInstence().GetAllCIPod())
            {
                OnIPodCreatedFinished?.Invoke(pod.DeviceInfo.SerialNumber);
            }
        }

        private void Listener_IPhoneConnected(IPhone iPhone)
        {
            OnIPodConnected?.Invoke(iPhone, EventArgs.Empty);
            IPod pod = new IPhonePod(iPhone);
            CIPodManager.getInstence().AddCIPod(pod.DeviceInfo.SerialNumber, pod);
            OnIPodCreatedFinished?.Invoke(pod.DeviceInfo.SerialNumber);
        }

        private void Listener_IPhoneDisconnected(IPhone iPhone)
        {
            string serial = iPhone.SerialNumber;
            CIPodManager.getInstence().DestoryCIPodByKey(serial);
            OnIPodDisconnected?.Invoke(serial, EventArgs.Empty);
        }
    }
}
