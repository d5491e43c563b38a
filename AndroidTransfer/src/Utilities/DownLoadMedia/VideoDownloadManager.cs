using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.DownLoadMedia
{
    /// <summary>
    /// Analyses a video page with the downloader program (DownloadHelp.exe beside the program, run
    /// through CmdManager): the program is given the page address and a result file; when it
    /// exits, fetchURLEvent reports the result file (the "#AnyTransVDL#" records the analyse view
    /// reads), or errorEvent the reason nothing was found.
    /// </summary>
    public class VideoDownloadManager
    {
        public delegate void ErrorEventHandler(string guid, string errorMsg);
        public delegate void FechURLEventHandler(string guid, string urlPath);

        public const string HelperProgram = "DownloadHelp.exe";

        public static readonly VideoDownloadManager instance = new VideoDownloadManager();

        public event ErrorEventHandler errorEvent;
        public event FechURLEventHandler fetchURLEvent;

        private readonly CmdManager cmdManager = new CmdManager();
        /// <summary>guid → result file of a running analysis.</summary>
        private readonly Dictionary<string, string> resultFiles = new Dictionary<string, string>();
        /// <summary>guid → last line the program printed.</summary>
        private readonly Dictionary<string, string> lastOutput = new Dictionary<string, string>();

        private VideoDownloadManager()
        {
            cmdManager.cmdResultEvent += CmdResult;
        }

        /// <summary>
        /// Starts the analysis of a page; the answer comes through fetchURLEvent or errorEvent with the same guid.
        /// </summary>
        public void FetchURL(string url, string guid)
        {
            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelperProgram);
            if (!File.Exists(helper))
            {
                LogMessager.WriteInfo("Video analysis: " + HelperProgram + " is missing.");
                errorEvent?.Invoke(guid, HelperProgram + " is missing.");
                return;
            }
            string resultFile = Path.Combine(CommonTools.GetProgramTempPath("VideoAnalyze"), guid + ".txt");
            lock (resultFiles)
            {
                resultFiles[guid] = resultFile;
                lastOutput.Remove(guid);
            }
            cmdManager.AsyncCmdExcute(HelperProgram, string.Format("\"{0}\" \"{1}\"", url, resultFile), guid);
        }

        /// <summary>
        /// Stops an analysis; nothing is reported for it afterwards.
        /// </summary>
        public void StopFetchURL(string guid)
        {
            lock (resultFiles)
            {
                resultFiles.Remove(guid);
            }
            cmdManager.StopProcess(guid);
        }

        private void CmdResult(string guid, string cmdResult)
        {
            string resultFile;
            lock (resultFiles)
            {
                if (!resultFiles.TryGetValue(guid, out resultFile))
                {
                    return;
                }
                if (cmdResult != "NormalTip:Exit!")
                {
                    lastOutput[guid] = cmdResult;
                    return;
                }
                resultFiles.Remove(guid);
            }
            if (File.Exists(resultFile) && new FileInfo(resultFile).Length > 0)
            {
                fetchURLEvent?.Invoke(guid, resultFile);
            }
            else
            {
                string message;
                lock (resultFiles)
                {
                    lastOutput.TryGetValue(guid, out message);
                    lastOutput.Remove(guid);
                }
                errorEvent?.Invoke(guid, string.IsNullOrEmpty(message) ? "No video found." : message);
            }
        }
    }
}
