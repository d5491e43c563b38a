using System;
using System.Configuration;
using System.Net;
using System.Threading;

namespace ToolsHelper.GoogleTracing
{
    public enum CategoryEnum
    {
        device_connection
    }

    public enum EventAction
    {
        FinishConnectDevice
    }

    /// <summary>
    /// Sends usage events (category, action, label) to the analytics service named by the
    /// program's settings (appSettings "AnalyticsUrl" and "AnalyticsTrackingId"); with either
    /// setting empty nothing is sent.
    /// </summary>
    public class TracingUserAction
    {
        private static TracingUserAction _instence;
        private readonly string _clientId = Guid.NewGuid().ToString();

        public static TracingUserAction getInstence()
        {
            if (_instence == null)
                _instence = new TracingUserAction();
            return _instence;
        }

        /// <summary>
        /// Sends one event; it is sent on a background thread unless waitForSend is set. A failed
        /// send is only logged.
        /// </summary>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, string label, bool waitForSend)
        {
            string url = ConfigurationManager.AppSettings["AnalyticsUrl"];
            string trackingId = ConfigurationManager.AppSettings["AnalyticsTrackingId"];
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(trackingId))
                return;
            string body = string.Format("v=1&tid={0}&cid={1}&t=event&ec={2}&ea={3}&el={4}",
                Uri.EscapeDataString(trackingId), _clientId, Uri.EscapeDataString(category.ToString()),
                Uri.EscapeDataString(action.ToString()), Uri.EscapeDataString(label ?? ""));
            ThreadStart send = () =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadString(url, body);
                    }
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("Analytics event not sent: " + ex.Message);
                }
            };
            if (waitForSend)
                send();
            else
                new Thread(send) { IsBackground = true }.Start();
        }
    }
}
