using System;
using ToolsHelper.SysLog;

namespace AndroidTransfer.CustomControls
{
    /// <summary>
    /// Reads the analytics source the program was started with ("-track=&lt;source&gt;" or
    /// "/track:&lt;source&gt;", as a partner installer passes it); that source then stands for the
    /// product detail name in the analytics reports.
    /// </summary>
    public class GoogleSubmitManager
    {
        private static GoogleSubmitManager _instance;

        public static bool IsCustomTrack { get; set; }

        public static string trackSource { get; set; } = string.Empty;

        public static GoogleSubmitManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleSubmitManager();
            }
            return _instance;
        }

        public void AnalysisStartupArguments()
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                string a = (arg ?? string.Empty).Trim();
                foreach (string prefix in new[] { "-track=", "/track:" })
                {
                    if (a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && a.Length > prefix.Length)
                    {
                        trackSource = a.Substring(prefix.Length).Trim('"');
                        IsCustomTrack = true;
                        LogMessager.WriteInfo("Startup track source:" + trackSource);
                        return;
                    }
                }
            }
        }
    }
}
