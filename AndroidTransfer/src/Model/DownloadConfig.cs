/*
 * Runs the update download through one shared DownloadConfig. It empties an AutoUpdate folder
 * under the application data path, checks that the local config path and the download URL are both
 * set, and finds the updater executable beside the program. It then kills any old updater process,
 * starts a new one hidden, waits for it to appear and talks to it over the local named pipe
 * "DownLoadFile". The updater's text reply is mapped to a StatueEnum and kept in StatueTypeEnum.
 * Nothing else here sets the URL, so SetDownLoadPath or the DownLoadPath setter has to run before
 * DownLoadCalrivioConfigFiles, and most steps log and swallow their own exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using ToolsHelper.Tool;
using AndroidTransfer.Utilities;
using System.Diagnostics;
using System.Threading;
using ToolsHelper.SysLog;
using NamePipe;
using System.Management;


namespace AndroidTransfer.Model
{
    public class DownloadConfig
    {
        /// <summary>
        /// Shared instance, created on the first getInstence call; all paths and the status below
        /// live on it, so every caller sees the same values.
        /// </summary>
        private static DownloadConfig _instence;

        /// <summary>
        /// Outcome of the last DownLoadCalrivioConfigFiles run; it starts as Waiting and goes back
        /// to Waiting only through CleanDownloadCaches.
        /// </summary>
        public StatueEnum StatueTypeEnum
        {
            get { return _statueTypeEnum; }
            set { _statueTypeEnum = value; }
        }
        
        /// <summary>
        /// Path of update.xml inside the AutoUpdate folder; CleanLocalDownFolder sets it, and it is
        /// sent to the updater as the FilePath element.
        /// </summary>
        public string LocalConfigPath
        {
            get { return _localConfigPath; }
            set { _localConfigPath = value; }
        }
        /// <summary>
        /// Download URL sent to the updater as the URI element; it stays empty unless
        /// SetDownLoadPath or a caller sets it.
        /// </summary>
        public string DownLoadPath
        {
            get { return _downLoadPath; }
            set { _downLoadPath = value; }
        }
        

         
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static DownloadConfig getInstence()
        {
            if (_instence == null)
            {
                _instence = new DownloadConfig();
                return _instence;
            }
            return _instence;
        }

        

        /// <summary>
        /// Returns true only when LocalConfigPath and DownLoadPath are both non-empty. For example,
        /// an empty DownLoadPath gives false, which DownLoadCalrivioConfigFiles records as
        /// StartError.
        /// </summary>
        private bool VerifyFilesIsNullOrEmpty()
        {
            bool bothSet = false;
            if (!string.IsNullOrEmpty(LocalConfigPath))
            {
                bothSet = true;
            }
            if (bothSet)
            {
                if(!string.IsNullOrEmpty(DownLoadPath))
                {
                    bothSet = true;
                }
                else
                {
                    bothSet = false;
                }
            }
            return bothSet;
        }

        /// <summary>
        /// Deletes and recreates the AutoUpdate folder so each download starts from an empty
        /// folder, then points LocalConfigPath at update.xml inside it. If the data path is empty
        /// or any step throws, LocalConfigPath keeps its earlier value, which on a fresh instance
        /// is empty and so fails the path check.
        /// </summary>
        private void CleanLocalDownFolder()
        {
            string appDataPath = CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(appDataPath))
            {
                try
                {
                    string updatePath = Path.Combine(appDataPath, "AutoUpdate");
                    if (Directory.Exists(updatePath))
                    {
                        ToolsHelperView.DeleteFolder(updatePath);
                    }

                    // This runs whether or not a delete happened, so the folder also exists on
                    // first use.
                    if (!Directory.Exists(updatePath))
                    {
                        Directory.CreateDirectory(updatePath);
                    }
                    LocalConfigPath = Path.Combine(updatePath, "update.xml");
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Looks for the updater executable in the program's startup folder and returns its full
        /// path. It returns an empty string when the startup path is empty or the file is missing,
        /// yet DonwLoadStartupPath keeps the combined path even when the file does not exist.
        /// </summary>
        public string GetDownLoadStartupPath()
        {
            string startupPath = ToolsHelperView.GetStartupPath();
            if (!string.IsNullOrEmpty(startupPath))
            {
                DonwLoadStartupPath =  Path.Combine(startupPath, "CyvevioPhotoUpdate.exe");
                if(File.Exists(DonwLoadStartupPath))
                {
                    return DonwLoadStartupPath;
                }
                return "";
                
            }
            return "";
        }

        /// <summary>
        /// Kills every running process with the given name before a new updater is started. If one
        /// Kill throws, the rest of the list is left running and the error is only logged.
        /// </summary>
        public void KilliMobieUpdateProcess()
        {
            try
            {
                Process[] runingProcessList = Process.GetProcessesByName("calriVioUpdate");
                if (runingProcessList != null && runingProcessList.Length > 0)
                {
                    foreach (Process p in runingProcessList)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message),LogMessager.LogMessageType.Error);
            }
            
        }

        /// <summary>
        /// Command-line argument passed to the updater on start; it is the same text as the process
        /// name KilliMobieUpdateProcess looks for.
        /// </summary>
        private readonly string PROCESS_ARGUMENTS = "calriVioUpdate";

        /// <summary>
        /// Starts the executable at startupPath with a hidden window and returns true as soon as
        /// Process.Start returns without throwing. It does not wait for the process, so
        /// VerifyingStartIsSuccess is what checks that the updater is running.
        /// </summary>
        public bool StartCalrivioUpdateApplication(string startupPath)
        {
            bool started = false;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(startupPath);


                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Arguments = PROCESS_ARGUMENTS;
                Process.Start(startInfo);
                started = true;
            }
            catch (Exception ex)
            {
                started = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message),LogMessager.LogMessageType.Error);
            }
            return started;
        }

        /// <summary>
        /// Polls for a process whose name contains "CyvevioPhotoUpdate". The counter breaks at 3, so
        /// there are at most two checks with a one-second sleep after each. That gives about two
        /// seconds before returning false.
        /// </summary>
        public bool VerifyingStartIsSuccess()
        {
            int attempt = 0;
            bool isRunning = false;
            do
            {
                attempt++;
                if (attempt >= 3)
                {
                    break;
                }
                try
                {
                    var processlist = Process.GetProcesses().Where(p => p.ProcessName.Contains("CyvevioPhotoUpdate"));
                    if (processlist != null && processlist.Count() > 0)
                    {
                        isRunning = true;
                        break;
                    }
                }
                catch (ManagementException me)
                {
                    // A ManagementException counts as a running updater, so the loop ends after
                    // this pass's one-second sleep.
                    isRunning = true;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",me.StackTrace,me.Message),LogMessager.LogMessageType.Error);
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message), LogMessager.LogMessageType.Error);

                }
                Thread.Sleep(1000);
            }
            while (!isRunning);
            LogMessager.WriteInfo("Start calriVioUpdate Result:" + isRunning.ToString());
            return isRunning;
        }

        /// <summary>
        /// Builds the request document with LocalConfigPath in FilePath and DownLoadPath in URI,
        /// both inserted into the text as they are.
        /// </summary>
        private string CreateRequestXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<plist>");
            sb.Append("<FilePath>");
            sb.Append(LocalConfigPath);
            sb.Append("</FilePath>");
            sb.Append("<URI>");
            sb.Append(DownLoadPath);
            sb.Append("</URI>");
            sb.Append("</plist>");
            return sb.ToString();
        }

        /// <summary>
        /// Talks to the updater over the pipe and returns its reply to the request. The result is
        /// an empty string if the updater was not seen running, the handshake never got ready, or
        /// the request failed before a reply was read, and GetLoadDownResultStatus maps that empty
        /// string to Failed.
        /// </summary>
        private string OpenClientPipeService()
        {
            string result = "";
            ClientPipeConnection client = null;
            string message = "";
            int sendStreamCount = 0;
            bool isReady = false;
            if (VerifyingStartIsSuccess())
            {
                try
                {
                    // The server name "." means the pipe is opened on the local machine.
                    client = new ClientPipeConnection("DownLoadFile", ".");
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace ,ex.Message), LogMessager.LogMessageType.Error);
                }
                
                // In the handshake, each pass connects, sends ready, reads the reply and closes.
                // The counter breaks at 6, so there are at most five tries, with a half-second
                // pause after each one that does not get ready: about two and a half seconds in
                // all.
                while (message != "ready")
                {
                    sendStreamCount++;
                    if (sendStreamCount >= 6)
                    {
                        break;
                    }
                    try
                    {
                        client.Connect();
                        client.Write("ready");
                        message = client.Read();
                        client.Close();

                        if (message == "ready")
                        {
                            isReady = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Clearing the reply keeps the loop going after a failed exchange.
                        message = "";
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message),LogMessager.LogMessageType.Error);
                    }
                    Thread.Sleep(500);
                }
                
                if (isReady)
                {
                    try
                    {
                        // The request goes over a new connection and its reply is the status text.
                        // A third connection then sends quit; if that last exchange throws, result
                        // still holds the reply already read.
                        client.Connect();
                        string xmtContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<plist>" + "<FilePath>" + LocalConfigPath + "</FilePath>" + "<URI>" + DownLoadPath + "</URI>" + "</plist>";
                        client.Write(xmtContent);
                        result = client.Read();
                        client.Close();
                        client.Connect();
                        client.Write("quit");
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Read download file error." + ex.Message);
                    }
                    
                }
                else if (client != null)
                {
                    // Only the path where the handshake failed disposes the client here.
                    client.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves DownLoadPath unchanged when no URL is configured. Call this before
        /// DownLoadCalrivioConfigFiles, which reports StartError while DownLoadPath is empty.
        /// </summary>
        public void SetDownLoadPath()
        {
            // The URL comes from the product's UpdateUrl setting.
            string updateUrl = AgentsCustom.CreateInstence().GetProductAssignUrl("UpdateUrl");
            if(!string.IsNullOrEmpty(updateUrl))
            {
                DownLoadPath = updateUrl;
            }

        }

        /// <summary>
        /// Runs the whole flow and stores the outcome in StatueTypeEnum instead of returning it.
        /// Missing paths give StartError, a missing updater executable gives NoDownLoadDLL, a
        /// failed start gives StartError, and otherwise the updater's reply is mapped. The calling
        /// thread blocks through the Thread.Sleep waits in the process check and the pipe
        /// handshake.
        /// </summary>
        public void DownLoadCalrivioConfigFiles()
        {
            // Cleaning has to come first because it sets LocalConfigPath, which the check on the
            // next line needs.
            this.CleanLocalDownFolder();
            if (this.VerifyFilesIsNullOrEmpty())
            {
                string startUpPath = this.GetDownLoadStartupPath();
                if (!string.IsNullOrEmpty(startUpPath))
                {
                    KilliMobieUpdateProcess();
                    if (StartCalrivioUpdateApplication(startUpPath))
                    {
                        string resultStatus = OpenClientPipeService();
                        StatueTypeEnum = this.GetLoadDownResultStatus(resultStatus);
                    }
                    else
                    {
                        StatueTypeEnum = StatueEnum.StartError;
                    }
                }
                else
                {
                    StatueTypeEnum = StatueEnum.NoDownLoadDLL;
                }
            }
            else
            {
                StatueTypeEnum = StatueEnum.StartError;
            }
        }

        /// <summary>
        /// Maps the updater's reply text to a status. NoNetwork and NetworkNotAllowAccess share one
        /// value, and any other text becomes Failed, including the empty string from a failed pipe
        /// exchange. Every branch overwrites the initial value, so Waiting is never returned.
        /// </summary>
        public StatueEnum GetLoadDownResultStatus(string resultStatus)
        {
            StatueEnum result = StatueEnum.Waiting;
            switch (resultStatus)
            {
                case "Success":
                    result = StatueEnum.Success;
                    break;
                case "Failed":
                    result = StatueEnum.Failed;
                    break;
                case "NoNetwork":
                case "NetworkNotAllowAccess":
                    result = StatueEnum.NetworkOrNotAllowAccess;
                    break;
                case "ServerRespondError":
                    result = StatueEnum.ServerRespondError;
                    break;
                case "BadRequest":
                    result = StatueEnum.BadRequest;
                    break;
                default:
                    result = StatueEnum.Failed;
                    break;
            }
            return result;
        }

        private StatueEnum _statueTypeEnum = StatueEnum.Waiting;
        private string _localConfigPath = "";
        private string _downLoadPath = "";
        /// <summary>
        /// Public field that GetDownLoadStartupPath fills with the last updater path it computed.
        /// </summary>
        public string DonwLoadStartupPath = "";

        /// <summary>
        /// Resets only the status to Waiting; LocalConfigPath, DownLoadPath and the updater path
        /// stay as they are.
        /// </summary>
        public void CleanDownloadCaches()
        {
            _statueTypeEnum = StatueEnum.Waiting;
        }
    }
}
