// Stands in for CloudManagerment.CouldEventManager of the absent CloudManagerment library: the
// browser part of a third-party sign-in. The service's OAuth page is opened with a redirect to a
// one-shot listener on 127.0.0.1; what the service sends back there is handed to the registered
// action as (0 signed in | 1 account still to create, with its ThirdAccountInfo | -1 failed).
using CloudManagerment.Model;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CloudManagerment
{
    public static class CouldEventManager
    {
        private static Action<int, ThirdAccountInfo> loginThirdAction;
        private static Action activeLoadingAction;
        private static bool isOnce;

        private const int WaitTimeOut = 300000;

        public static void RegisterLoginThridAction(Action<int, ThirdAccountInfo> action, bool once, Action activeLoading = null)
        {
            loginThirdAction = action;
            isOnce = once;
            activeLoadingAction = activeLoading;
        }

        internal static void RunBrowserSignIn(string baseUrl, string path, string bindToken, bool openBrowser)
        {
            if (baseUrl == null)
            {
                Raise(-1, null);
                return;
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string redirect = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(redirect);
            listener.Start();
            string url = baseUrl + path + "?redirect_uri=" + Uri.EscapeDataString(redirect)
                + (bindToken == null ? "" : "&bind_token=" + Uri.EscapeDataString(bindToken));
            if (openBrowser)
            {
                Process.Start(url);
            }
            activeLoadingAction?.Invoke();
            new Thread(() =>
            {
                int ret = -1;
                ThirdAccountInfo account = null;
                try
                {
                    IAsyncResult wait = listener.BeginGetContext(null, null);
                    if (wait.AsyncWaitHandle.WaitOne(WaitTimeOut))
                    {
                        HttpListenerContext context = listener.EndGetContext(wait);
                        ret = CloudManager.CompleteBrowserSignIn(context.Request.QueryString, out account);
                        byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this page now.</body></html>");
                        context.Response.ContentType = "text/html";
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                }
                finally
                {
                    listener.Close();
                }
                Raise(ret, account);
            }) { IsBackground = true }.Start();
        }

        private static void Raise(int ret, ThirdAccountInfo account)
        {
            Action<int, ThirdAccountInfo> action = loginThirdAction;
            if (isOnce)
            {
                loginThirdAction = null;
            }
            action?.Invoke(ret, account);
        }
    }
}
