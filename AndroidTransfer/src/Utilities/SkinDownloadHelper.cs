/*
 * Downloads a file from _downloadUrl into _SavePath on a background thread and passes the
 * progress, completion and error callbacks of a DownLoadHelp instance on through this class's own
 * events. Callers set _downloadUrl and _SavePath before calling DownloadFile. The DownLoadHelp
 * instance is created on first use and kept for later downloads. The class also offers a blocking
 * internet check that shows an alert when offline, and a Windows XP version test.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ToolsHelper.SysLog;
using AndroidTransfer.DownLoadFiles;
using System.Runtime.InteropServices;
namespace AndroidTransfer.Utilities
{
    public class SkinDownloadHelper
    {
        #region   事件   与   委托
        public delegate void DownloadProgressHandler(double progress);
        public delegate void DownloadCompleteHandler(string filepath);
        public delegate void DownloadErrorHandler();
        public event DownloadProgressHandler downloadProgressEvent;
        public event DownloadCompleteHandler downloadCompleteEvent;
        public event DownloadErrorHandler downloadErrorEvent;
        #endregion

        #region 判断网络是否可以联通
        [DllImport("wininet.dll")]
        private static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        /// <summary>
        /// Written by the worker thread in CheckInternat and read only after that thread has been
        /// joined.
        /// </summary>
        private bool InternetValid;			// 描述网络是否有效

        public bool CheckInternat()
        {
            //*************检测 网络状态**********//
            System.Threading.Thread wcThread = new System.Threading.Thread(delegate()
            {
                // The anonymous thread delegate cannot return a value, so the result is stored in
                // a field instead.
                InternetValid = InternetCheckConnection("http://www.apple.com", 1, 0);
            });
            wcThread.Start();
            // Join blocks the caller until the check finishes, so the read below always sees this
            // call's result rather than a stale value.
            wcThread.Join();
            if (!InternetValid)
            {
                LogMessager.WriteInfo("--------------------Internet disconnection---------------------");
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Tips2"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            return true;
        #endregion
        }

        private AndroidTransfer.DownLoadFiles.DownLoadHelp downloadHelp;
        private string _skinSavePath;
        public string _downloadUrl;
        public string _SavePath;
        public void DownloadFile()
        {
            // The old file is removed so the download starts from an empty target. If the delete
            // fails, the failure is only logged and the download still starts.
            if (File.Exists(_SavePath))
            {
                try
                {
                    File.Delete(_SavePath);
                }
                catch (System.Exception ex)
                {
                    LogMessager.WriteInfo("Delete file filed:" + ex.Message.ToString());
                }
            }
            System.Threading.Thread threadDownloadPoll = new Thread(delegate()
            {
                // The helper and its three handler subscriptions are set up only once, so repeated
                // DownloadFile calls do not attach duplicate handlers that would raise each event
                // several times.
                if (downloadHelp == null)
                {
                    downloadHelp = new AndroidTransfer.DownLoadFiles.DownLoadHelp();
                    downloadHelp.DownloadProgressEvent += new DownLoadHelp.DownloadProgressHandler(downLoadHelp_DownloadProgressEvent);
                    downloadHelp.DownloadCompleteEvent += new DownLoadHelp.DownloadCompleteHandler(downLoadHelp_DownloadCompleteEvent);
                    downloadHelp.DownloadErrorEvent += new DownLoadHelp.DownloadErrorHandel(DownloadError);
                }
                downloadHelp.SetWaitTime(500);
                // When DoDownloadFile reports failure, the page buttons and skin menu are enabled
                // again before subscribers hear of the error.
                if (!downloadHelp.DoDownloadFile(_SavePath, _downloadUrl))
                {
                    ProgramCaches caches = ProgramCaches.getInstence();
                    caches.MainWindowVM.IsPageBtnEnable = true;
                    caches.MainWindowVM.IsSkinMenuEnabled = true;
                    if (downloadErrorEvent != null)
                    {
                        downloadErrorEvent();
                    }

                }
            });
            threadDownloadPoll.Name = "SkinPlistDownloadThread";
            threadDownloadPoll.Start();
        }

        private void downLoadHelp_DownloadProgressEvent(double progress)
        {
            if (downloadProgressEvent != null)
            {
                downloadProgressEvent(progress);
            }
        }

        private void downLoadHelp_DownloadCompleteEvent()
        {
            if (downloadCompleteEvent != null)
            {
                // _SavePath is read when completion fires, so a change to it after DownloadFile
                // was called is reported here instead of the path actually used.
                downloadCompleteEvent(_SavePath);
            }
        }

        private void DownloadError()
        {
            if (downloadErrorEvent != null)
            {
                downloadErrorEvent();
            }
        }
        /// <summary>
        /// is computer xp
        /// </summary>
        /// <returns></returns>
        public bool VerifySystemIsXp()
        {
            bool isXp = false;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Only NT version 5.1 counts. For example, 6.1 or 5.2 both give false, and any
                // platform other than Win32NT also gives false.
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
                {
                    isXp = true;
                }
                else
                {
                    isXp = false;
                }
            }
            return isXp;
        }
    }
}
