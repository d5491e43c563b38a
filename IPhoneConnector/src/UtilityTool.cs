using System;
using ToolsHelper.BackupTools;
using ToolsHelper.Plist;

namespace IPhoneConnector
{
    /// <summary>
    /// Plist messages on a device service connection (springboardservices, diagnostics_relay,
    /// installation_proxy): each message is a binary plist after its length in 4 big-endian bytes.
    /// </summary>
    public static class UtilityTool
    {
        /// <summary>
        /// Sends one message and returns the plist bytes of the reply, or null when sending or
        /// receiving fails.
        /// </summary>
        public static byte[] SendMsgWaitReceiveData(long service, object message)
        {
            if (!SendMessage(service, message))
                return null;
            return ReceiveMessage(service);
        }

        public static bool SendMessage(long service, object message)
        {
            byte[] data = BuildMessage(message);
            return AppleMobileDeviceAPI.AMDServiceConnectionSend(service, data, data.Length) == data.Length;
        }

        /// <summary>
        /// The binary plist of the message after its length in 4 big-endian bytes.
        /// </summary>
        internal static byte[] BuildMessage(object message)
        {
            byte[] body = PListReadWrite.writeBinary(message);
            byte[] data = new byte[4 + body.Length];
            BigEndianBitConverter.ReverseBytes(BitConverter.GetBytes(body.Length), 0, 4).CopyTo(data, 0);
            body.CopyTo(data, 4);
            return data;
        }

        public static byte[] ReceiveMessage(long service)
        {
            byte[] header = Receive(service, 4);
            if (header == null)
                return null;
            int length = BigEndianBitConverter.ToInt32(header, 0);
            if (length <= 0)
                return null;
            return Receive(service, length);
        }

        /// <summary>
        /// Receives exactly length bytes, over as many calls as the connection needs.
        /// </summary>
        static byte[] Receive(long service, int length)
        {
            byte[] data = new byte[length];
            int received = 0;
            while (received < length)
            {
                byte[] chunk = received == 0 ? data : new byte[length - received];
                int count = AppleMobileDeviceAPI.AMDServiceConnectionReceive(service, chunk, length - received);
                if (count <= 0)
                    return null;
                if (chunk != data)
                    Array.Copy(chunk, 0, data, received, count);
                received += count;
            }
            return data;
        }
    }
}
