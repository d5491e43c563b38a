using Android.Support.Utility;
using Project.Enums.Data;
using System.Collections.Generic;

namespace Android.Data.Message
{
    /// <summary>
    /// Reads the device's message threads from its message backup URL.
    /// </summary>
    public class AndroidMessage
    {
        private string _deviceIP;

        public AndroidMessage(string deviceIP)
        {
            _deviceIP = deviceIP;
        }

        /// <summary>
        /// The threads with their messages; empty when the device does not answer.
        /// </summary>
        public List<SmsChat> GetMessage()
        {
            var src = new HttpBackup(_deviceIP).Query(DataCategory.SmsChat, false);
            if (src == null)
            {
                return new List<SmsChat>();
            }
            return new List<SmsChat>(SELLEVEXDevice.Parser.ParseFrom(src).SmsChat);
        }
    }
}
