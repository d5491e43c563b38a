/*
 * Runs download sessions through a separate helper executable and turns the downloaded plist files
 * into update, trial-limit and share-screen data. Each of the three session methods first waits
 * for the shared ProgramCaches.IsUpdateExeRuning flag to clear and then claims it. It deletes the
 * old target file, kills leftover helper processes and starts a new one, confirms that with a WMI
 * process query, and does a "ready" handshake before sending XML requests that name a local file
 * and a URL. The helper's one-word reply is mapped to UpdateStatueEnum, and a downloaded file is
 * parsed only if it exists after the session; since the old copy was deleted first, it can only
 * have been written during that session. The flag is cleared at the end so the next waiting
 * session can start. DownFile works on its own, fetching over HTTP directly without the helper or
 * the flag.
 */
using SyncLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using ToolsHelper.SysLog;
using AndroidTransfer.Model;
using NamePipe;
using System.Threading;
using System.Diagnostics;
using System.Management;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Plist;
using ToolsHelper.Tool;
using AndroidTransfer.Utilities.ActivityTool;
using AndroidTransfer.Utilities.Android;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Drives the external calriVioUpdate.exe helper. It starts the helper hidden, talks to it over
    /// the local named pipe "DownLoadFile", and has it download plist files and images into
    /// per-user cache folders. Every public entry point blocks the calling thread until the helper
    /// session ends.
    /// </summary>
    public class AutoUpdate : IDisposable
    {
        /// <summary>
        /// Single shared instance, created on the first getInstence call.
        /// </summary>
        private static AutoUpdate _instence;
        private AutoUpdate()
        {

        }
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static AutoUpdate getInstence()
        {
            if (_instence == null)
            {
                _instence = new AutoUpdate();
                return _instence;
            }
            return _instence;
        }

        #region 外部接口
        /// <summary>
        /// Blocks until the helper session ends. updateItem is replaced only when the helper left
        /// config-update.plist behind; otherwise the caller's value comes back unchanged. response
        /// is assigned on every path.
        /// </summary>
        internal void GetUpdateInfo(ref UpdateInfo updateItem, out UpdateStatueEnum response, string UpdatePath)
        {
            CheckUpdate(ref updateItem, out response, UpdatePath);
        }
        #endregion

        #region 假更新
        /// <summary>
        /// 检测更新程序是否存在
        /// </summary>
        /// <returns></returns>
        private string CheckExistUpdateProgram()
        {
            // Looks for the helper in the application's startup folder and returns its full path.
            // It returns null, after logging, when the startup path is empty or the file is
            // missing, and every caller then ends the session as Failed.
            string startupPath = ToolsHelperView.GetStartupPath();
            if (string.IsNullOrEmpty(startupPath))
            {
                LogMessager.WriteInfo("calriVioUpdate.exe Not Exist!");
                return null;
            }
            string execPath = System.IO.Path.Combine(startupPath, "calriVioUpdate.exe");
            if (System.IO.File.Exists(execPath))
            {
                return execPath;
            }
            else
            {
                LogMessager.WriteInfo("calriVioUpdate.exe Not Exist!");
                return null;
            }

        }
        /// <summary>
        /// 尝试杀死更新进程
        /// </summary>
        private void KillUpdateProgram()
        {
            try
            {
                // GetProcessesByName takes the name without the .exe extension, unlike the WMI
                // query in CheckStartUpdateProcessState. One try wraps the whole loop, so an error
                // killing one process is logged and leaves any later ones running.
                Process[] processes = Process.GetProcessesByName("calriVioUpdate");
                if (processes != null && processes.Count() > 0)
                {
                    foreach (var p in processes)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }

        }
        /// <summary>
        /// 检测启动更新进程是否成功(最多等待5秒)
        /// </summary>
        /// <returns></returns>

        private bool CheckStartUpdateProcessState()
        {
            // Polls WMI up to 10 times and sleeps 500 ms after each miss, so a helper that never
            // appears costs about 10 × 500 ms = 5 s plus query time. A hit breaks out at once
            // without sleeping.
            int checkNumber = 0;
            bool isStarup = false;
            while (checkNumber < 10)
            {
                try
                {
                    // Matches any process with that image name, not only the one just launched.
                    using (ManagementObjectSearcher MOSearcher = new ManagementObjectSearcher("Select * From Win32_Process Where Name=\"calriVioUpdate.exe\""))
                    {
                        using (ManagementObjectCollection searcher = MOSearcher.Get())
                        {
                            if (searcher.Count > 0)
                            {
                                isStarup = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed WMI query is logged and counted as a miss, and the remaining checks
                    // still run.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
                checkNumber++;
                if (!isStarup)
                {
                    Thread.Sleep(500);
                }
            }
            return isStarup;
        }

        /// <summary>
        /// Downloads the update configuration from UpdatePath into config-update.plist and parses
        /// it. response is Failed when the file can't be prepared, the helper is missing, or it
        /// doesn't start; otherwise it comes from the helper's reply.
        /// </summary>
        private void CheckUpdate(ref UpdateInfo updateItem, out UpdateStatueEnum response, string UpdatePath)
        {
            // Waits in 100 ms steps until no other helper session is marked running, then claims
            // the flag. The flag is released at the end of this method.
            while (ProgramCaches.getInstence().IsUpdateExeRuning)
            {
                Thread.Sleep(100);
            }
            ProgramCaches.getInstence().IsUpdateExeRuning = true;
            bool isPrepared = true;
            // Fixed target file inside the per-user AutoUpdate cache folder.
            string localSavePath = System.IO.Path.Combine(GetUpdateCachePath(), "config-update.plist");
            if (string.IsNullOrEmpty(localSavePath))
            {
                isPrepared = false;
            }
            // Removing the previous copy means the File.Exists check after the session can only
            // see a file written in this session. If the delete throws, the session is skipped and
            // response becomes Failed.
            if (System.IO.File.Exists(localSavePath))
            {
                try
                {
                    System.IO.File.Delete(localSavePath);
                }
                catch
                {
                    isPrepared = false;
                }
            }
            if (isPrepared)
            {
                string execPath = CheckExistUpdateProgram();
                if (!String.IsNullOrEmpty(execPath))
                {
                    // Runs before the launch, so the helper started next is the only process with
                    // that name.
                    KillUpdateProgram();
                    string downLoadUrl = UpdatePath;
                    // Same text that CreateRequestXml builds: the local path for the helper to
                    // write and the URL for it to fetch, inserted as given.
                    string requestXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><plist><FilePath>" + localSavePath + "</FilePath><URI>" + downLoadUrl + "</URI></plist>";
                    IInterProcessConnection clientPipeConnection = null;
                    String recvStr = "";
                    int checkNumber = 0;
                    bool isSuccess = false;
                    Process p = null;
                    try
                    {
                        // Launched hidden with the single argument "calriVioUpdate". Whether it
                        // started is judged by the WMI check, not by the returned Process object.
                        p = Process.Start(new ProcessStartInfo(execPath) { WindowStyle = ProcessWindowStyle.Hidden, Arguments = "calriVioUpdate" });
                        isSuccess = CheckStartUpdateProcessState();
                    }
                    catch (Exception e)
                    {
                        isSuccess = false;
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);


                    }
                    if (isSuccess)
                    {
                        try
                        {
                            // "." is the local machine. Each message below uses its own Connect,
                            // Write, Read and Close cycle on this one connection object.
                            clientPipeConnection = new ClientPipeConnection("DownLoadFile", ".");
                            string message = "";
                            checkNumber = 0;
                            isSuccess = false;
                            // Handshake with at most 5 attempts: checkNumber reaches 6 on the
                            // sixth pass and breaks. Each attempt waits 600 ms before connecting,
                            // and a failed one waits 500 ms more, about 5 × 1.1 s = 5.5 s at
                            // worst. Only the exact reply "ready" counts; a thrown pipe error just
                            // moves on to the next attempt.
                            while (message != "ready")
                            {
                                checkNumber++;
                                if (checkNumber >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    System.Threading.Thread.Sleep(600);
                                    clientPipeConnection.Connect();
                                    clientPipeConnection.Write("ready");
                                    message = clientPipeConnection.Read();
                                    clientPipeConnection.Close();
                                    if (message == "ready")
                                    {
                                        isSuccess = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    message = "";
                                }
                                Thread.Sleep(500);
                            }
                            if (isSuccess)
                            {
                                // Sends the request and reads the one-word status. It then sends
                                // "quit" on a fresh connect, as the last message of the session,
                                // without reading any reply.
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write(requestXml);
                                recvStr = clientPipeConnection.Read();
                                clientPipeConnection.Close();
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write("quit");
                                clientPipeConnection.Close();
                            }
                            else
                            {
                                // Handshake failed, so the pipe is released and this helper is
                                // killed. recvStr stays empty and maps to Failed below.
                                clientPipeConnection.Dispose();
                                if (!p.HasExited)
                                {
                                    p.Kill();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Pipe errors after the handshake land here. recvStr keeps whatever
                            // was read before the error, so a status received before the quit step
                            // still counts.
                            clientPipeConnection.Dispose();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                            if (!p.HasExited)
                            {
                                p.Kill();
                            }
                        }
                        #region 解析更新服务器推送过来的信息

                        // An empty or unknown reply, including the empty string left by a failed
                        // handshake, becomes Failed.
                        switch (recvStr)
                        {
                            case "Success":
                                response = UpdateStatueEnum.Success;
                                break;
                            case "Failed":
                                response = UpdateStatueEnum.Failed;
                                break;
                            case "NoNetwork":
                                response = UpdateStatueEnum.NoNetwork;
                                break;
                            case "NetworkNotAllowAccess":
                                response = UpdateStatueEnum.NetworkNotAllowAccess;
                                break;
                            case "ServerRespondError":
                                response = UpdateStatueEnum.ServerRespondError;
                                break;
                            case "BadRequest":
                                response = UpdateStatueEnum.BadRequest;
                                break;
                            default:
                                response = UpdateStatueEnum.Failed;
                                break;
                        }
                        // Parsed whenever the helper left the file, even when the reply was not
                        // "Success". Without the file, updateItem keeps the caller's value.
                        if (System.IO.File.Exists(localSavePath))
                        {
                            updateItem = ParseUpdateXml(localSavePath);
                        }
                        #endregion

                    }
                    else
                    {
                        // Launch or WMI check failed: stop the process if one was started, and
                        // report Failed.
                        if (p != null && !p.HasExited)
                        {
                            p.Kill();
                        }
                        response = UpdateStatueEnum.Failed;
                    }
                }
                else
                {
                    response = UpdateStatueEnum.Failed;
                }
            }
            else
            {
                response = UpdateStatueEnum.Failed;
            }
            // Lets the next waiting session claim the flag.
            ProgramCaches.getInstence().IsUpdateExeRuning = false;
        }

        /// <summary>
        /// Blocking entry for the trial-limit download. Nothing is returned; the results are
        /// written to ProgramLimitHelper.
        /// </summary>
        internal void GetLimitUpdateInfo(string UpdatePath)
        {
            CheckLimitUpdate(UpdatePath);
        }

        /// <summary>
        /// Same session sequence as CheckUpdate, using limitupdate.plist in the LimitUpdate cache
        /// folder. The differences: the mapped status is stored in
        /// ProgramLimitHelper.LimitUpdateStatus, and the file is read by ParseLimitUpdateXml.
        /// </summary>
        private void CheckLimitUpdate(string UpdatePath)
        {
            while (ProgramCaches.getInstence().IsUpdateExeRuning)
            {
                Thread.Sleep(100);
            }
            ProgramCaches.getInstence().IsUpdateExeRuning = true;
            bool isPrepared = true;
            string localSavePath = System.IO.Path.Combine(GetLimitCachePath(), "limitupdate.plist");
            if (string.IsNullOrEmpty(localSavePath))
            {
                isPrepared = false;
            }
            // Deleting first means the later Exists check can only see this session's download; a
            // failed delete skips the session.
            if (System.IO.File.Exists(localSavePath))
            {
                try
                {
                    System.IO.File.Delete(localSavePath);
                }
                catch
                {
                    isPrepared = false;
                }
            }
            // Starting value only; every path below assigns response before it is stored.
            UpdateStatueEnum response = UpdateStatueEnum.NoNetwork;
            if (isPrepared)
            {
                string execPath = CheckExistUpdateProgram();
                if (!String.IsNullOrEmpty(execPath))
                {
                    KillUpdateProgram();
                    string downLoadUrl = UpdatePath;
                    string requestXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><plist><FilePath>" + localSavePath + "</FilePath><URI>" + downLoadUrl + "</URI></plist>";
                    IInterProcessConnection clientPipeConnection = null;
                    String recvStr = "";
                    int checkNumber = 0;
                    bool isSuccess = false;
                    Process p = null;
                    try
                    {
                        p = Process.Start(new ProcessStartInfo(execPath) { WindowStyle = ProcessWindowStyle.Hidden, Arguments = "calriVioUpdate" });
                        isSuccess = CheckStartUpdateProcessState();
                    }
                    catch (Exception e)
                    {
                        isSuccess = false;
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                    }
                    if (isSuccess)
                    {
                        try
                        {
                            clientPipeConnection = new ClientPipeConnection("DownLoadFile", ".");
                            string message = "";
                            checkNumber = 0;
                            isSuccess = false;
                            // Same bounded handshake as in CheckUpdate: up to 5 attempts of 600 ms
                            // plus 500 ms.
                            while (message != "ready")
                            {
                                checkNumber++;
                                if (checkNumber >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    System.Threading.Thread.Sleep(600);
                                    clientPipeConnection.Connect();
                                    clientPipeConnection.Write("ready");
                                    message = clientPipeConnection.Read();
                                    clientPipeConnection.Close();
                                    if (message == "ready")
                                    {
                                        isSuccess = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    message = "";
                                }
                                Thread.Sleep(500);
                            }
                            if (isSuccess)
                            {
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write(requestXml);
                                recvStr = clientPipeConnection.Read();
                                clientPipeConnection.Close();
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write("quit");
                                clientPipeConnection.Close();
                            }
                            else
                            {
                                clientPipeConnection.Dispose();
                                if (!p.HasExited)
                                {
                                    p.Kill();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            clientPipeConnection.Dispose();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                            if (!p.HasExited)
                            {
                                p.Kill();
                            }
                        }
                        #region 解析更新服务器推送过来的信息

                        // Unknown or empty replies map to Failed, as in CheckUpdate.
                        switch (recvStr)
                        {
                            case "Success":
                                response = UpdateStatueEnum.Success;
                                break;
                            case "Failed":
                                response = UpdateStatueEnum.Failed;
                                break;
                            case "NoNetwork":
                                response = UpdateStatueEnum.NoNetwork;
                                break;
                            case "NetworkNotAllowAccess":
                                response = UpdateStatueEnum.NetworkNotAllowAccess;
                                break;
                            case "ServerRespondError":
                                response = UpdateStatueEnum.ServerRespondError;
                                break;
                            case "BadRequest":
                                response = UpdateStatueEnum.BadRequest;
                                break;
                            default:
                                response = UpdateStatueEnum.Failed;
                                break;
                        }
                        // Limit values are applied whenever the file exists, independent of the
                        // reply.
                        if (System.IO.File.Exists(localSavePath))
                        {
                            ParseLimitUpdateXml(localSavePath);
                        }
                        #endregion

                    }
                    else
                    {
                        if (p != null && !p.HasExited)
                        {
                            p.Kill();
                        }
                        response = UpdateStatueEnum.Failed;
                    }
                }
                else
                {
                    response = UpdateStatueEnum.Failed;
                }
            }
            else
            {
                response = UpdateStatueEnum.Failed;
            }
            // Published in every outcome, including Failed, before the shared flag is released.
            ProgramLimitHelper.getInstence().LimitUpdateStatus = response;
            ProgramCaches.getInstence().IsUpdateExeRuning = false;
        }

        /// <summary>
        /// Reads the top-level keys limitCount, limitDay, limitMediaCount and version into
        /// ProgramLimitHelper. A missing key leaves the previous value in place, and a count key
        /// holding null sets 0. A plist that can't be read, or isn't a non-empty dictionary,
        /// changes nothing.
        /// </summary>
        private void ParseLimitUpdateXml(string LocalConfPath)
        {
            if (System.IO.File.Exists(LocalConfPath))
            {
                Dictionary<string, object> pDic = null;
                try
                {
                    // A readPlist exception is swallowed and treated the same as an empty file.
                    pDic = PListReadWrite.readPlist(LocalConfPath) as Dictionary<string, object>;
                }
                catch
                {
                    pDic = null;
                }
                if (pDic!=null&&pDic.Count>0)
                {
                    if (pDic.ContainsKey("limitCount"))
                    {
                        // Convert.ToInt32 accepts a plist integer or a numeric string, e.g. "7"
                        // gives 7.
                        ProgramLimitHelper.getInstence().LimitCount = pDic["limitCount"]!=null? Convert.ToInt32(pDic["limitCount"]):0;
                    }
                    if (pDic.ContainsKey("limitDay"))
                    {
                        ProgramLimitHelper.getInstence().LimitDays = pDic["limitDay"]!=null?Convert.ToInt32(pDic["limitDay"]):0;
                    }
                    if (pDic.ContainsKey("limitMediaCount"))
                    {
                        ProgramLimitHelper.getInstence().LimitMediaCount = pDic["limitMediaCount"] != null ? Convert.ToInt32(pDic["limitMediaCount"]) : 0;
                    }
                    if (pDic.ContainsKey("version"))
                    {
                        ProgramLimitHelper.getInstence().LimitVersion = pDic["version"].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 获取分享画面数据
        /// </summary>
        public Dictionary<string, object> GetShareViewData()
        {
            // Blocks like the other sessions, then in one helper session downloads ShareView.plist
            // from the URL in the language resource AnyDroid_ShareView_Url, followed by each image
            // it lists. Returns the parsed dictionary, or null when preparation, the launch, the
            // handshake, the plist download or its processing fails.
            while (ProgramCaches.getInstence().IsUpdateExeRuning)
            {
                Thread.Sleep(100);
            }
            ProgramCaches.getInstence().IsUpdateExeRuning = true;
            Dictionary<string, object> pDic = null;
            string localSavePath = System.IO.Path.Combine(GetUpdateCachePath(), "ShareView.plist");
            string downLoadUrl = LanguageResManager.GetResourceValue("AnyDroid_ShareView_Url");
            bool isPrepared = true;
            // Either value empty skips the session; both values are logged to show which one was
            // missing.
            if (string.IsNullOrEmpty(localSavePath) || string.IsNullOrEmpty(downLoadUrl))
            {
                isPrepared = false;
                LogMessager.WriteInfo("localSavePath: " + localSavePath + "\tdownloadUrl" + downLoadUrl);
            }
            if (System.IO.File.Exists(localSavePath))
            {
                try
                {
                    System.IO.File.Delete(localSavePath);
                }
                catch
                {
                    isPrepared = false;
                }
            }
            if (isPrepared)
            {
                string execPath = CheckExistUpdateProgram();
                if (!String.IsNullOrEmpty(execPath))
                {
                    KillUpdateProgram();

                    // Later image requests reuse this layout with their own path and URL.
                    string requestXml = CreateRequestXml(localSavePath, downLoadUrl);
                    IInterProcessConnection clientPipeConnection = null;
                    String recvStr = "";
                    int checkNumber = 0;
                    bool isSuccess = false;
                    Process p = null;
                    try
                    {
                        p = Process.Start(new ProcessStartInfo(execPath) { WindowStyle = ProcessWindowStyle.Hidden, Arguments = "calriVioUpdate" });
                        isSuccess = CheckStartUpdateProcessState();
                    }
                    catch (Exception e)
                    {
                        isSuccess = false;
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                    }
                    if (isSuccess)
                    {
                        try
                        {
                            clientPipeConnection = new ClientPipeConnection("DownLoadFile", ".");
                            string message = "";
                            checkNumber = 0;
                            isSuccess = false;
                            while (message != "ready")
                            {
                                checkNumber++;
                                if (checkNumber >= 6)
                                {
                                    break;
                                }
                                try
                                {
                                    System.Threading.Thread.Sleep(600);
                                    clientPipeConnection.Connect();
                                    clientPipeConnection.Write("ready");
                                    message = clientPipeConnection.Read();
                                    clientPipeConnection.Close();
                                    if (message == "ready")
                                    {
                                        isSuccess = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                    message = "";
                                }
                                Thread.Sleep(500);
                            }
                            // After the handshake, the plist request, every image request and the
                            // final quit all go through the same helper session.
                            if (isSuccess)
                            {
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write(requestXml);
                                recvStr = clientPipeConnection.Read();
                                clientPipeConnection.Close();
                                System.Threading.Thread.Sleep(100);
                                // Only a "Success" reply with the file present is parsed. Any
                                // other reply is logged and pDic stays null, but the helper is
                                // still told to quit.
                                if (recvStr == "Success" && System.IO.File.Exists(localSavePath))
                                {
                                    try
                                    {
                                        pDic = PListReadWrite.readPlist(localSavePath) as Dictionary<string, object>;
                                        if (pDic != null && pDic.Count > 0)
                                        {
                                            if (pDic.ContainsKey("pic-win") && pDic["pic-win"] != null)
                                            {
                                                // picUrls is the same list object stored in pDic, so
                                                // rewriting its items below changes the dictionary
                                                // that is returned.
                                                List<object> picUrls = pDic["pic-win"] as List<object>;
                                                if (picUrls != null && picUrls.Count > 0)
                                                {
                                                    // Each string item at index i is saved as
                                                    // shareBg{i}.png in the AutoUpdate cache folder and
                                                    // replaced in place by that local path, or by "" if
                                                    // the download fails. Non-string items are left as
                                                    // they are, but still use up an index. Example:
                                                    // [urlA, urlB] where only urlA succeeds becomes
                                                    // [path of shareBg0.png, ""].
                                                    for (int i = 0; i < picUrls.Count; i++)
                                                    {
                                                        if (picUrls[i] is string)
                                                        {
                                                            localSavePath = System.IO.Path.Combine(GetUpdateCachePath(), string.Format("shareBg{0}.png", i));
                                                            // A previous image of the same name is removed
                                                            // first, so the Exists check below looks for this
                                                            // download. A failed delete is ignored.
                                                            if (System.IO.File.Exists(localSavePath))
                                                            {
                                                                try
                                                                {
                                                                    System.IO.File.Delete(localSavePath);
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                            System.Threading.Thread.Sleep(100);
                                                            requestXml = CreateRequestXml(localSavePath, picUrls[i] as string);
                                                            // One more request on the already-open helper
                                                            // session, sent before the final quit.
                                                            clientPipeConnection.Connect();
                                                            clientPipeConnection.Write(requestXml);
                                                            recvStr = clientPipeConnection.Read();
                                                            clientPipeConnection.Close();
                                                            if (recvStr == "Success" && System.IO.File.Exists(localSavePath))
                                                            {
                                                                picUrls[i] = localSavePath;
                                                            }
                                                            else
                                                            {
                                                                picUrls[i] = "";
                                                                LogMessager.WriteInfo("====== GetShareViewData(Png) ======:" + recvStr);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Any error while reading the plist or fetching images
                                        // discards the whole result, so the caller gets null
                                        // rather than a partly rewritten dictionary.
                                        pDic = null;
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("====== GetShareViewData(Plist) ======:" + recvStr);
                                }
                                // quit is sent whatever the plist outcome, once the handshake has
                                // succeeded.
                                clientPipeConnection.Connect();
                                clientPipeConnection.Write("quit");
                                clientPipeConnection.Close();
                            }
                            else
                            {
                                clientPipeConnection.Dispose();
                                if (!p.HasExited)
                                {
                                    p.Kill();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            clientPipeConnection.Dispose();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                            if (!p.HasExited)
                            {
                                p.Kill();
                            }
                        }
                    }
                    else
                    {
                        if (p != null && !p.HasExited)
                        {
                            p.Kill();
                        }
                    }
                }
            }
            // Released on every path that reaches here; pDic is then returned, possibly null.
            ProgramCaches.getInstence().IsUpdateExeRuning = false;
            return pDic;
        }

        /// <summary>
        /// 创建请求XML
        /// </summary>
        /// <param name="localSavePath"></param>
        /// <param name="downLoadUrl"></param>
        /// <returns></returns>
        private string CreateRequestXml(string localSavePath, string downLoadUrl)
        {
            // Appends the two values verbatim after the XML declaration, e.g. (P, U) gives
            // <plist><FilePath>P</FilePath><URI>U</URI></plist>.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<plist><FilePath>");
            sb.Append(localSavePath);
            sb.Append("</FilePath><URI>");
            sb.Append(downLoadUrl);
            sb.Append("</URI></plist>");
            return sb.ToString();
        }

        /// <summary>
        /// 获取已加载的PhoneRescue程序集版本 【废弃】
        /// </summary>
        /// <returns></returns>
        private Version GetLocalAppVersion()
        {
            Version version = null;
            // Picks out the versions of loaded assemblies whose simple name is PhoneRescue; First
            // takes the first one found.
            IEnumerable<Version> verions = from ass in AppDomain.CurrentDomain.GetAssemblies()
                                           where ass.GetName().Name == "PhoneRescue"
                                           select ass.GetName().Version;
            if (verions != null)
            {
                version = verions.First();
            }
            return version;
        }

        /// <summary>
        /// Downloads StrUri straight into FilePath over HTTP, without the helper or the shared
        /// flag, and reports the outcome as UpdateStatueEnum.
        /// </summary>
        public void DownFile(string FilePath, string StrUri, out UpdateStatueEnum response)
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(StrUri);
            HttpWebResponse webResponse = null;
            string statusCode = "";
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                // Only WebException is caught, and the name of its Status picks the response
                // below. HttpWebRequest throws with ProtocolError for HTTP error statuses, so
                // those end up as ServerRespondError.
                statusCode = webEx.Status.ToString();
                webResponse = null;
            }
            // Mapping: NameResolutionFailure gives NoNetwork, ProtocolError gives
            // ServerRespondError, ConnectFailure gives NetworkNotAllowAccess, and any other
            // WebException status gives Failed.
            if (webResponse != null)
            {
                long contentLength = webResponse.ContentLength;
                Stream responseStream = webResponse.GetResponseStream();
                // FileMode.Append means that if FilePath already exists, the downloaded bytes are
                // added after its current content rather than replacing it.
                Stream fileStream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.Write);
                long bytesWritten = 0L;
                // Copies in 1024-byte (0x400) chunks until Read returns 0.
                byte[] buffer = new byte[0x400];
                int count = responseStream.Read(buffer, 0, buffer.Length);
                while (count > 0)
                {
                    bytesWritten = count + bytesWritten;
                    // Pumps the Windows Forms message queue once per chunk while the copy runs on
                    // the caller's thread.
                    System.Windows.Forms.Application.DoEvents();
                    fileStream.Write(buffer, 0, count);
                    count = responseStream.Read(buffer, 0, buffer.Length);
                }
                fileStream.Close();
                responseStream.Close();
                // Any response that GetResponse returned without throwing counts as Success once
                // its body is copied.
                response = UpdateStatueEnum.Success;
            }
            else if (statusCode == "NameResolutionFailure")
            {
                response = UpdateStatueEnum.NoNetwork;
            }
            else if (statusCode == "ProtocolError")
            {
                response = UpdateStatueEnum.ServerRespondError;
            }
            else if (statusCode == "ConnectFailure")
            {
                response = UpdateStatueEnum.NetworkNotAllowAccess;
            }
            else
            {
                response = UpdateStatueEnum.Failed;
            }

        }
        /// <summary>
        /// Builds an UpdateInfo from config-update.plist. A missing or unreadable file, or one that
        /// isn't a non-empty dictionary, yields a default UpdateInfo. Besides the return value, it
        /// hands the raw dictionary to ActivityHelp and may replace
        /// SoftwareInfo.CalrivioConfigList.
        /// </summary>
        private UpdateInfo ParseUpdateXml(string LocalConfPath)
        {
            UpdateInfo updateItem = new UpdateInfo();
            if (File.Exists(LocalConfPath))
            {
                Dictionary<string, object> pDic = null;
                try
                {
                    pDic = PListReadWrite.readPlist(LocalConfPath) as Dictionary<string, object>;

                    // Runs inside the try, so an exception from the activity analysis also sets
                    // pDic to null and skips all parsing below.
                    ActivityHelp.getInstence().AnalyzeUpdateConfigActivity(pDic);

                }
                catch
                {
                    pDic = null;
                }
                #region 解析正式信息
                if (pDic != null && pDic.Count > 0)
                {
                    if (pDic.ContainsKey("win") && pDic["win"] != null)
                    {
                        Dictionary<string, object> winDic = pDic["win"] as Dictionary<string, object>;
                        if (winDic != null && winDic.Count > 0)
                        {
                            // Trial limits live under win/limit. A timelimit dictionary sets
                            // IsTimeLimit along with itemCount and limitDay. countlimit is checked
                            // afterwards, so it wins when both exist. Example: timelimit
                            // {itemCount 20, limitDay 7} plus countlimit 50 gives IsTimeLimit
                            // false, LimitItems 50, LimitDays 7.
                            if (winDic.ContainsKey("limit"))
                            {
                                Dictionary<string, object> limitDic = winDic["limit"] as Dictionary<string, object>;
                                #region 解析试用版信息
                                if (limitDic.ContainsKey("timelimit"))
                                {
                                    updateItem.IsTimeLimit = true;
                                    Dictionary<string, object> timelimitDic = limitDic["timelimit"] as Dictionary<string, object>;
                                    if (timelimitDic.ContainsKey("itemCount"))
                                    {
                                        updateItem.LimitItems = timelimitDic["itemCount"] != null ? Convert.ToInt32(timelimitDic["itemCount"]) : 0;
                                    }
                                    if (timelimitDic.ContainsKey("limitDay"))
                                    {
                                        updateItem.LimitDays = timelimitDic["limitDay"] != null ? Convert.ToInt32(timelimitDic["limitDay"]) : 0;
                                    }
                                }
                                if (limitDic.ContainsKey("countlimit"))
                                {
                                    updateItem.IsTimeLimit = false;
                                    updateItem.LimitItems = limitDic["countlimit"] != null ? Convert.ToInt32(limitDic["countlimit"]) : 0;
                                }
                                #endregion
                            }
                            if (winDic.ContainsKey("config"))
                            {
                                Dictionary<string, object> configDic = winDic["config"] as Dictionary<string, object>;
                                if (configDic != null && configDic.Count > 0)
                                {
                                    // A non-empty server list replaces
                                    // SoftwareInfo.CalrivioConfigList entirely, storing each item
                                    // via ToString; an empty or missing list keeps the current
                                    // one. The source list is then cleared, which also empties it
                                    // inside pDic.
                                    if (configDic.ContainsKey("server"))
                                    {
                                        List<object> Urls = configDic["server"] as List<object>;
                                        if (Urls != null && Urls.Count > 0)
                                        {
                                            SoftwareInfo.CalrivioConfigList.Clear();
                                            foreach (var s in Urls)
                                            {
                                                SoftwareInfo.CalrivioConfigList.Add(s.ToString());
                                            }
                                            Urls.Clear();
                                        }
                                    }
                                }
                            }
                            if (winDic.ContainsKey("update") && winDic["update"] != null)
                            {
                                Dictionary<string, object> updateDic = winDic["update"] as Dictionary<string, object>;
                                if (updateDic != null && updateDic.Count > 0)
                                {
                                    #region 更新版本信息获取

                                    if (updateDic.ContainsKey("product") && updateDic["product"] != null)
                                    {
                                        Dictionary<string, object> productDic = updateDic["product"] as Dictionary<string, object>;
                                        if (productDic != null && productDic.Count > 0)
                                        {
                                            // build and min are kept as plain text.
                                            if (productDic.ContainsKey("build") && productDic["build"] != null)
                                            {
                                                updateItem.ReleaseTime = productDic["build"].ToString();
                                            }
                                            if (productDic.ContainsKey("min") && productDic["min"] != null)
                                            {
                                                updateItem.MinTime = productDic["min"].ToString();
                                            }
                                            // The trimmed version text must be in System.Version
                                            // form with at least major.minor, such as "3.2.1".
                                            // This runs outside the try, so a value the
                                            // constructor rejects throws out of this method.
                                            if (productDic.ContainsKey("version") && productDic["version"] != null)
                                            {
                                                updateItem.AppVersion = new Version(productDic["version"].ToString().Trim());
                                            }
                                        }
                                    }

                                    #endregion

                                    #region 版本更新日志

                                    // Release notes: text is a list of dictionaries, and each
                                    // becomes one ReleaseLog with language, url and its text
                                    // lines, with null lines dropped. Items that aren't
                                    // dictionaries, or are empty, are skipped. ReleaseLogList is
                                    // not assigned when the list is missing or empty.
                                    if (updateDic.ContainsKey("text") && updateDic["text"] != null)
                                    {
                                        List<object> logsurl = updateDic["text"] as List<object>;
                                        if (logsurl != null && logsurl.Count > 0)
                                        {
                                            updateItem.ReleaseLogList = new List<ReleaseLog>();
                                            foreach (var l in logsurl)
                                            {
                                                Dictionary<string, object> thedic = l as Dictionary<string, object>;
                                                if (thedic != null && thedic.Count > 0)
                                                {
                                                    ReleaseLog log = new ReleaseLog();
                                                    if (thedic.ContainsKey("language") && thedic["language"] != null)
                                                    {
                                                        log.Language = thedic["language"].ToString();
                                                    }
                                                    if (thedic.ContainsKey("text") && thedic["text"] != null)
                                                    {
                                                        List<object> texts = thedic["text"] as List<object>;
                                                        if (texts != null && texts.Count > 0)
                                                        {
                                                            log.Details = new List<string>();
                                                            foreach (var s in texts)
                                                            {
                                                                if (s != null)
                                                                {
                                                                    log.Details.Add(s.ToString());
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (thedic.ContainsKey("url") && thedic["url"] != null)
                                                    {
                                                        log.Url = thedic["url"].ToString();
                                                    }
                                                    updateItem.ReleaseLogList.Add(log);
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            return updateItem;
        }
        #endregion

        #region 获取用户的配置信息
        /// <summary>
        /// Returns the AutoUpdate folder under the application-data path from CommonTools, creating
        /// it if needed. When that base path is null or empty, it is returned as is and no folder
        /// is created.
        /// </summary>
        private string GetUpdateCachePath()
        {
            string path = CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(path,"AutoUpdate");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            return path;
        }

        /// <summary>
        /// Same as GetUpdateCachePath, but for the LimitUpdate folder used by CheckLimitUpdate.
        /// </summary>
        private string GetLimitCachePath()
        {
            string path = CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(path, "LimitUpdate");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            return path;
        }
        #endregion

        #region 本地更新文件(use less)
        private void GetLocalUpdateInfo()
        {

        }
        private void WriteUpdateXml()
        {

        }
        #endregion

        #region IDisposable imp
        /// <summary>
        /// Only forwards to OnDispose, which does nothing in this class.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose() { }
        #endregion
    }
}
