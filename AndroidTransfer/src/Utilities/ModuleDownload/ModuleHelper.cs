/*
 * Picks a download mirror for a module archive and builds the request URL for it. GetFasttestURL
 * starts one thread per mirror and returns at once without waiting for them; the first mirror to
 * answer with HTTP 200 is stored in fastestURL. GetRequestURL uses that value if it is set.
 * Otherwise it chooses a mirror not yet recorded in useURL, then appends the archive name for a
 * 32- or 64-bit platform.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ToolsHelper;
using ToolsHelper.SysLog;
namespace AndroidTransfer.Utilities.ModuleDownload
{
    public class ModuleHelper
    {
        private static ModuleHelper _instence;
        /// <summary>
        /// Empty until a probe succeeds or GetRequestURL picks a mirror. Probe threads write it
        /// under lockObject.
        /// </summary>
        public string fastestURL = "";  // 最快URL
        private object lockObject = new object();

        private List<string> useURL = new List<string>(); // 下載完畢后的URL，組成新的List 用與保存上次最快的URL
        private List<string> downloadSites = new List<string>() { "http://dl.mirror-main.example/module/", "http://dlde.mirror-main.example/module/", "http://dljp.mirror-main.example/module/" };

        public static ModuleHelper getInstence()
        {
            if (_instence == null)
            {
                _instence = new ModuleHelper();
            }
            return _instence;
        }

        public void GetFasttestURL()
        {
            foreach (var site in downloadSites)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(site));
                        var webRes = (HttpWebResponse)httpWebRequest.GetResponse();
                        if (webRes.StatusCode == HttpStatusCode.OK)
                        {
                            // The lock together with the empty check means only the first
                            // successful mirror is stored. Later successes just close their
                            // response.
                            lock (lockObject)
                            {
                                if (string.IsNullOrEmpty(fastestURL))
                                {
                                    fastestURL = site;
                                }
                                webRes.Close();
                                httpWebRequest.Abort();
                            }
                        }
                        else
                        {
                            webRes.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Network failures and error statuses thrown by GetResponse are only
                        // logged here, so a failed mirror never sets fastestURL.
                        LogMessager.WriteInfo("Get HttpWebResponse exception:" + ex.Message);
                    }
                });
                thread.Start();
            }
        }

        public bool CheckLocalModule()
        {
            return true;
        }

        public void GetRequestURL(ref string requestURL, ref string fileName)
        {
            requestURL = "";
            fileName = "";
            if (string.IsNullOrEmpty(fastestURL))
            {
                // Example with three mirrors: when nothing has been recorded, the first mirror is
                // taken. If the first is already recorded, the second is taken, and so on.
                if (useURL == null || useURL.Count == 0)
                {
                    fastestURL = downloadSites[0];
                }
                else
                {
                    foreach (var url in downloadSites)
                    {
                        if (string.IsNullOrEmpty(useURL.Find((u) => { return u == url; })))
                        {
                            fastestURL = url;
                            break;
                        }
                    }
                }
            }
            if (LanguageResManager.GetBooleanValue("isPlatform32"))
            {
                fileName = "VIDEOHEIC_32.7z";
            }
            else
            {
                fileName = "VIDEOHEIC_64.7z";
            }
            requestURL = fastestURL + fileName;
            // Every request records its mirror. Once the record holds as many entries as there are
            // mirrors, it is cleared and the rotation starts over.
            useURL.Add(fastestURL);
            if (useURL != null && downloadSites != null && useURL.Count == downloadSites.Count)  // 對比URL是否已經下載完。
            {
                useURL.Clear(); // 如果下載完，需要清空已下載的對象。
            }
        }
    }
}
