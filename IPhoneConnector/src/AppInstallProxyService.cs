using System.Collections.Generic;
using ToolsHelper.Plist;

namespace IPhoneConnector
{
    /// <summary>
    /// Lists the installed apps through com.apple.mobile.installation_proxy ("Browse").
    /// </summary>
    public class AppInstallProxyService
    {
        private readonly IPhone _phone;
        private long _socket;
        private long _service;

        /// <summary>
        /// True while the service is open.
        /// </summary>
        public bool AppInstallProxyStatus { get; private set; }

        public AppInstallProxyService(IPhone phone)
        {
            _phone = phone;
            AppInstallProxyStatus = phone.AppStartInstallProxy(out _socket, out _service);
        }

        /// <summary>
        /// The user apps (or those of applicationType, e.g. "System") keyed by CFBundleIdentifier, each with its attribute dictionary. The
        /// device answers in several messages (Status "BrowsingApplications" with a CurrentList)
        /// and ends with Status "Complete"; the service is closed afterwards.
        /// </summary>
        public Dictionary<string, object> GetAppDetailInfo(string applicationType = "User")
        {
            Dictionary<string, object> apps = new Dictionary<string, object>();
            Dictionary<string, object> command = new Dictionary<string, object>();
            command.Add("Command", "Browse");
            command.Add("ClientOptions", new Dictionary<string, object>() { { "ApplicationType", applicationType } });
            try
            {
                if (!UtilityTool.SendMessage(_service, command))
                    return apps;
                while (true)
                {
                    byte[] data = UtilityTool.ReceiveMessage(_service);
                    Dictionary<string, object> reply = data == null ? null : PListReadWrite.readPlist(data) as Dictionary<string, object>;
                    if (reply == null)
                        break;
                    object list;
                    if (reply.TryGetValue("CurrentList", out list) && list is List<object>)
                    {
                        foreach (object item in (List<object>)list)
                        {
                            Dictionary<string, object> app = item as Dictionary<string, object>;
                            object bundleId;
                            if (app != null && app.TryGetValue("CFBundleIdentifier", out bundleId) && bundleId != null)
                                apps[bundleId.ToString()] = app;
                        }
                    }
                    object status;
                    if (reply.ContainsKey("Error") || !reply.TryGetValue("Status", out status) || "Complete".Equals(status))
                        break;
                }
            }
            finally
            {
                _phone.AppStopInstallProxy(_service);
                AppInstallProxyStatus = false;
            }
            return apps;
        }
    }
}
