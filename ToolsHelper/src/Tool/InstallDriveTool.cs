using System;
using System.Diagnostics;
using System.IO;
using ToolsHelper.SysLog;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// Installs a device driver through the driver installer DriverInstall.exe beside the program
    /// (a host program).
    /// </summary>
    public class InstallDriveTool
    {
        /// <summary>
        /// Runs DriverInstall.exe "driverName" arguments and waits for it; true when it ends with 0.
        /// </summary>
        public bool DoInstallDrive(string driverName, string arguments)
        {
            string exe = Path.Combine(Tools.GetStartupPath(), "DriverInstall.exe");
            if (!File.Exists(exe))
            {
                LogMessager.WriteInfo("DoInstallDrive: DriverInstall.exe not found.");
                return false;
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(exe, ("\"" + driverName + "\" " + arguments).Trim())
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Tools.GetStartupPath()
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    LogMessager.WriteInfo("DoInstallDrive " + driverName + " exit code: " + process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("DoInstallDrive failed: " + ex.Message);
                return false;
            }
        }
    }
}
