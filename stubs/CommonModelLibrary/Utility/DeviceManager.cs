// Stands in for CommonModelLibrary.Utility.DeviceManager of the absent CommonModelLibrary: the
// registry of connected Android phones, keyed by the "ip:port" of each phone's companion app.
// Whether a phone is reachable is found by opening a TCP connection to that address.
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace CommonModelLibrary.Utility
{
    public class DeviceManager
    {
        private static DeviceManager instence;
        private static readonly object lockObj = new object();
        private readonly List<ARDeviceInfo> knownDevices = new List<ARDeviceInfo>();

        /// <summary>The phones whose companion app answered the last connection attempt.</summary>
        public List<ARDeviceInfo> ConnectedDevices { get; } = new List<ARDeviceInfo>();

        public static DeviceManager getInstence()
        {
            lock (lockObj)
            {
                if (instence == null)
                {
                    instence = new DeviceManager();
                }
                return instence;
            }
        }

        /// <summary>Called by the device monitor when a phone connects; replaces an older entry of the same address.</summary>
        public void AddConnectedDevice(ARDeviceInfo device)
        {
            lock (lockObj)
            {
                knownDevices.RemoveAll(p => p.IPAddressPort == device.IPAddressPort);
                ConnectedDevices.RemoveAll(p => p.IPAddressPort == device.IPAddressPort);
                knownDevices.Add(device);
                ConnectedDevices.Add(device);
            }
        }

        public ARDeviceInfo FindDeviceByDeviceIPAddressPort(string iPAddressPort)
        {
            lock (lockObj)
            {
                return knownDevices.FirstOrDefault(p => p.IPAddressPort == iPAddressPort);
            }
        }

        public bool IsConnectedDevice(string iPAddressPort)
        {
            lock (lockObj)
            {
                return ConnectedDevices.Any(p => p.IPAddressPort == iPAddressPort);
            }
        }

        /// <summary>Tries to reach a known phone; it counts as connected again when it answers within timeOut ms.</summary>
        public bool TryConnect(string iPAddressPort, int timeOut)
        {
            ARDeviceInfo device = FindDeviceByDeviceIPAddressPort(iPAddressPort);
            if (device == null)
            {
                return false;
            }
            bool ok = Probe(iPAddressPort, timeOut) == 1;
            lock (lockObj)
            {
                ConnectedDevices.Remove(device);
                if (ok)
                {
                    ConnectedDevices.Add(device);
                }
            }
            return ok;
        }

        /// <summary>
        /// 1: the companion app answers; 0: the phone is there but refuses (the app is closed);
        /// -1: unknown address; -2: no answer in time; -3: the network failed otherwise.
        /// </summary>
        public int CheckDeviceStatus(string iPAddressPort)
        {
            if (FindDeviceByDeviceIPAddressPort(iPAddressPort) == null)
            {
                return -1;
            }
            return Probe(iPAddressPort, 4000);
        }

        /// <summary>Forgets every connection (on exit); the phones stay known for a reconnect.</summary>
        public void DisAllConnected()
        {
            lock (lockObj)
            {
                ConnectedDevices.Clear();
            }
        }

        private static int Probe(string iPAddressPort, int timeOut)
        {
            int split = iPAddressPort == null ? -1 : iPAddressPort.LastIndexOf(':');
            int port;
            if (split <= 0 || !int.TryParse(iPAddressPort.Substring(split + 1), out port))
            {
                return -1;
            }
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(iPAddressPort.Substring(0, split), port, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(timeOut))
                    {
                        return -2;
                    }
                    client.EndConnect(result);
                    return 1;
                }
            }
            catch (SocketException ex)
            {
                return ex.SocketErrorCode == SocketError.ConnectionRefused ? 0 : -3;
            }
        }
    }
}
