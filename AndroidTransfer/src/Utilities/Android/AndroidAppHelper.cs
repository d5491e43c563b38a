/*
 * Runs adb.exe and aapt.exe from the application's startup folder as hidden child processes and
 * turns their text output into dictionaries and string status codes. An APK path goes through
 * GetInstallOrUnInstallApkData, which dumps it with aapt and keeps selected badging lines.
 * InstallOrUpdateApp first lists the device's packages, then calls InstallApp, which checks that
 * the serial appears in adb devices, wakes the screen if it reports off, and installs with -r,
 * retrying with -s unless the failure is a user restriction or -99. Results are codes such as
 * "0000" for success, "0002" for already installed, "0025" for device not found, "DEFAULT", or the
 * parsed failure reason. All members are static; startaaptcmd writes the shared errorCode field
 * and GetAdbDevices resets WaitDeviceTime after each wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.Android
{
    public class AndroidAppHelper
    {
        /// <summary>
        /// Argument templates passed to adb; {0} is always the device serial and {1} is either the
        /// APK path, which callers wrap in quotes, or a package name.
        /// </summary>
        private const string shell_packages = "-s {0} shell pm list packages";
        private const string shell_installapp = "-s {0} install -r {1}";
        private const string shell_installapp_sdcard = "-s {0} install -s {1}";
        private const string shell_uninstallapp = "-s {0} uninstall {1}";
        private const string shell_package_info = "-s {0} shell dumpsys package {1}";
        private const string aaptName = "aapt.exe";

        private const string find_device = "devices";

        /// <summary>
        /// Key event 26 is Android's power key, which toggles the screen, so Wakeupscreen sends it
        /// only when the display is reported off.
        /// </summary>
        private const string shell_keyevent = "-s {0} shell input keyevent 26";
        private const string shell_power = "-s {0} shell dumpsys power";
        /// <summary>
        /// Line prefixes kept from aapt's badging dump; a line must start with one of these to
        /// reach the result dictionary.
        /// </summary>
        static string[] filterArgument = new string[] { "package", "sdkVersion", "targetSdkVersion", "launchable-activity" };
        static string command_dumpapk = "dump badging {0}";
        /// <summary>
        /// Holds aapt's stderr from the last startaaptcmd call, or its stdout when stderr was
        /// empty.
        /// </summary>
        private static string errorCode = "";
        /// <summary>
        /// Value that GetAdbDevices passes to the three-argument startcmd for a serial-specific
        /// wait; it is put back to 4000 after every such call.
        /// </summary>
        private static int WaitDeviceTime = 4000;
        /// <summary>
        /// Returns null for an empty path, a missing aapt or APK, or empty aapt output; otherwise
        /// it returns the dictionary built by filterApkData.
        /// </summary>
        public static Dictionary<string, Object> GetInstallOrUnInstallApkData(string apkfullPath)
        {
            if (!String.IsNullOrEmpty(apkfullPath))
            {
                KillProgram(aaptName);

                String apkDetailes = GetApkDetailes(apkfullPath);
                if (!String.IsNullOrEmpty(apkDetailes))
                {
                    return filterApkData(apkDetailes);
                }
            }
            return null;
        }

        private static Dictionary<string, Object> filterApkData(string apkDetailes)
        {
            Dictionary<string, Object> dic = null;
            // aapt output is split on Windows line endings, so each badging entry becomes one
            // line.
            String[] lines = apkDetailes.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines != null && lines.Length > 0)
            {
                dic = new Dictionary<string, Object>();
                foreach (var tmp in lines)
                {
                    // Every prefix is tested against every line, and for each prefix only the
                    // first matching line is stored. "sdkVersion" does not match a
                    // "targetSdkVersion" line, because StartsWith compares from the first
                    // character.
                    for (int i = 0; i < filterArgument.Length; i++)
                    {
                        if (tmp.StartsWith(filterArgument[i]))
                        {
                            // Example: "package: name='com.demo' versionCode='3'
                            // versionName='1.2'" becomes " name='com.demo' versionCode='3'
                            // versionName='1.2'". Splitting on spaces yields three tokens, so the
                            // entry is stored as a nested dictionary: name=com.demo,
                            // versionCode=3, versionName=1.2.
                            String apkInfo = tmp.Replace(filterArgument[i] + ":", "");
                            String[] argumentArr = apkInfo.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (argumentArr != null && argumentArr.Length > 1)
                            {
                                var argumentDic = new Dictionary<String, string>();
                                foreach (String argument in argumentArr)
                                {
                                    String[] subArguments = argument.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (subArguments != null && subArguments.Length > 1)
                                    {
                                        // Single quotes are removed only from nested values. A
                                        // token without a value after '=' is skipped.
                                        argumentDic.Add(subArguments.First(), subArguments[1].Replace("'", ""));
                                    }
                                }
                                if (!dic.ContainsKey(filterArgument[i]))
                                {
                                    dic.Add(filterArgument[i], argumentDic);
                                }
                            }
                            else
                            {
                                // A line with a single token, such as "sdkVersion:'19'", is stored
                                // as the plain string "'19'", and its quotes are kept.
                                if (!dic.ContainsKey(filterArgument[i]))
                                {
                                    dic.Add(filterArgument[i], apkInfo);
                                }
                            }
                        }
                    }
                }
            }
            return dic;
        }

        private static string GetApkDetailes(string apkfullPath)
        {
            String aaptfullpath = getLocationAaptPath();
            if (!String.IsNullOrEmpty(aaptfullpath))
            {
                if (File.Exists(apkfullPath))
                {
                    var apkName = Path.GetFileName(apkfullPath);
                    // The APK path is wrapped in quotes so that a path with spaces reaches aapt as
                    // one argument to "dump badging".
                    return startaaptcmd(aaptfullpath, String.Format(command_dumpapk, String.Format("\"{0}\"", apkfullPath)));
                }
                else
                {
                    LogMessager.WriteInfo("aapt dump apk file not exist!");
                }
            }
            return "";
        }

        /// <summary>
        /// Returns aapt's stdout. If the process fails to start or throws, the exception is logged
        /// and an empty string (or whatever was read before the failure) is returned. The working
        /// directory is aapt's own folder.
        /// </summary>
        private static string startaaptcmd(String fullpath, String argument)
        {
            string result = "";
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = fullpath;
                process.StartInfo.Arguments = argument;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(fullpath);
                process.Start();

                // Stdout is read to the end before stderr, and both reads finish before
                // WaitForExit.
                result = process.StandardOutput.ReadToEnd();
                errorCode = process.StandardError.ReadToEnd();
                if (string.IsNullOrEmpty(errorCode)) errorCode = result;

                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Start adb Exception:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns "0001" when adb is missing or the package list is empty or unreadable. It
        /// returns "0000" when no line equals "package:" plus PackageName, and "0002" when one
        /// does, in which case the package is also recorded as skipped.
        /// </summary>
        private static String checkWhetherInstallApp(String serialNumber, String PackageName, String deviceVersionName)
        {
            String adbPath = getadbPath();
            if (String.IsNullOrEmpty(adbPath))
            {
                return "0001";
            }
            String result = startcmd(adbPath, String.Format(shell_packages, serialNumber));
            if (!String.IsNullOrEmpty(result))
            {
                string[] AppList = result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (AppList != null && AppList.Length > 0)
                {
                    // Each line reads "package:<name>"; only a line naming PackageName itself
                    // counts as installed, not one whose name merely contains it.
                    if (String.IsNullOrEmpty(AppList.ToList().Find(s => s == "package:" + PackageName)))
                    {
                        LogMessager.WriteInfo("PackageName:" + PackageName + ", pm list packages - Not installed.");
                        return "0000";
                    }
                    else
                    {
                        //安装包存在
                        ResultDataManager.getInstence().AddSkipToCollection(PackageName, "MSG_TranResult_Skiped_Existed");
                        return "0002";
                    }
                }
                else
                {
                    LogMessager.WriteInfo("pm list packages - Packages Data Invalid.");
                    return "0001";
                }
            }
            LogMessager.WriteInfo("pm list packages failed.");
            return "0001";
        }


        /// <summary>
        /// Reads the text that follows the "Packages:" marker in dumpsys package output and returns
        /// the first line containing versionName, without its key. For example, "
        /// versionName=2.1.0" gives "2.1.0". It returns "" when the marker or the line is missing.
        /// </summary>
        static String GetAPKVersionName(String apkData)
        {
            String ApksVersionName = "";
            String sstr = "Packages:";
            int index = apkData.IndexOf(sstr);
            if (index > 0)
            {
                int li = index + sstr.Length;
                String latterstr = apkData.Substring(li, apkData.Length - li);
                if (!String.IsNullOrEmpty(latterstr))
                {
                    string[] temps = latterstr.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    if (temps != null && temps.Count() > 0)
                    {
                        foreach (var tmp in temps)
                        {
                            if (tmp.Contains("versionName"))
                            {
                                ApksVersionName = tmp.Trim().Replace("versionName=", "");
                                break;
                            }
                        }
                    }
                }

            }
            return ApksVersionName;
        }

        /// <summary>
        /// Returns null only when adb is missing. Either branch goes through the three-argument
        /// startcmd, so stdout and stderr come back joined by "\r\n".
        /// </summary>
        private static String GetAdbDevices(String serialNumber = null)
        {
            String adbPath = getadbPath();
            if (String.IsNullOrEmpty(adbPath))
            {
                LogMessager.WriteInfo("GetAdbDevices adb file adbPath not exist!");
                return null;
            }
            string result = "";
            if (!string.IsNullOrEmpty(serialNumber))
            {
                LogMessager.WriteInfo("wait for device, device serialNumber:" + serialNumber);
                // With a serial, adb first waits for that device and then prints the device list.
                result = startcmd(adbPath, string.Format("-s {0} wait-for-device devices", serialNumber), WaitDeviceTime);
                WaitDeviceTime = 4000;
            }
            else
            {
                result = startcmd(adbPath, find_device, 20 * 1000);
            }
            return result;
        }

        public static void Wakeupscreen(String serialNumber)
        {
            if (GetDisplayPowerState(serialNumber) == 1)
            {
                cmdAdb(String.Format(shell_keyevent, serialNumber));
            }
        }

        /// <summary>
        /// Returns 1 for a display reported OFF, 0 for ON, and -1 when adb or the serial is
        /// missing, there is no output, or no line names Display Power. Example: a piece ending
        /// "Display Power: state=OFF" gives 1.
        /// </summary>
        public static int GetDisplayPowerState(String serialNumber)
        {
            String adbPath = getadbPath();
            if (String.IsNullOrEmpty(adbPath) || String.IsNullOrEmpty(serialNumber))
            {
                return -1;
            }
            int state = -1;
            String powerData = startcmd(adbPath, String.Format(shell_power, serialNumber));
            if (!String.IsNullOrEmpty(powerData))
            {
                // dumpsys output is split on a doubled carriage return, and the first piece
                // containing "Display Power" decides the state through its last characters.
                String[] arr = powerData.Split(new string[] { "\r\r" }, StringSplitOptions.RemoveEmptyEntries);

                if (arr != null && arr.Count() > 0)
                {
                    var info = arr.ToList().Find(a => a.Contains("Display Power"));
                    if (!String.IsNullOrEmpty(info))
                    {
                        if (info.EndsWith("OFF"))
                        {
                            //sleep
                            state = 1;
                        }
                        else if (info.EndsWith("ON"))
                        {
                            //wakeup
                            state = 0;
                        }
                    }
                }
            }
            return state;
        }
        /// <summary>
        /// The device list is checked before installing: a null list, or a non-empty list that does
        /// not contain the serial (ignoring case), returns "0025". An empty list still lets the
        /// install go ahead.
        /// </summary>
        public static String InstallApp(String serialNumber, String appName)
        {
            String deviceData = GetAdbDevices(null);
            if (deviceData == null || (!String.IsNullOrEmpty(deviceData) && !deviceData.ToLower().Contains(serialNumber.ToLower())))
            {
                LogMessager.WriteInfo(String.Format("Not find device,deviceList:{0},serialNumber:{1}", deviceData, serialNumber));
                return "0025";
            }
            Wakeupscreen(serialNumber);
            // Install with -r, then map the reply: empty gives "DEFAULT", any reply containing
            // "Success" gives "0000", and anything else is parsed for a failure reason.
            String result = cmdAdb(String.Format(shell_installapp, serialNumber, String.Format("\"{0}\"", appName)));
            LogMessager.WriteInfo(String.Format("Install Application {0} result:{1}", appName, result));
            if (String.IsNullOrEmpty(result))
            {
                return "DEFAULT";
            }
            else if (result.Contains("Success"))
            {
                return "0000";
            }
            else
            {
                String failedErrCode = GetInstallAPKFailedError(result);
                // Any other reason triggers a second attempt with -s. If that attempt also fails,
                // its own parsed reason is returned, and an empty second reply parses to
                // "DEFAULT".
                if (failedErrCode != "INSTALL_FAILED_USER_RESTRICTED" && failedErrCode != "-99")
                {
                    result = cmdAdb(String.Format(shell_installapp_sdcard, serialNumber, String.Format("\"{0}\"", appName)));
                    LogMessager.WriteInfo("Two install Application result:" + result);
                    if (result.Contains("Success"))
                    {
                        return "0000";
                    }
                    failedErrCode = GetInstallAPKFailedError(result);
                }
                else if (failedErrCode == "-99")
                {
                    // Example: a reply of "Failure [-99]" parses to "-99", which is reported as
                    // "DEFAULT" without a retry.
                    failedErrCode = "DEFAULT";
                }
                return failedErrCode;
            }
        }

        /// <summary>
        /// Takes the text after "Failure", cuts it at "ErrorCode" when that appears further on,
        /// strips CR, LF and brackets, and trims. Example: "Failure
        /// [INSTALL_FAILED_USER_RESTRICTED]\r\n" gives "INSTALL_FAILED_USER_RESTRICTED". When
        /// nothing is extracted, the result is "DEFAULT".
        /// </summary>
        private static String GetInstallAPKFailedError(String installResult)
        {
            string errorInfo = "";
            String sstr = "Failure";
            int index = installResult.IndexOf(sstr);
            if (index > 0)
            {
                try
                {
                    int li = index + sstr.Length;
                    errorInfo = installResult.Substring(li, installResult.Length - li);
                    if (errorInfo.Contains("ErrorCode"))
                    {
                        int errorCodeIndex = errorInfo.IndexOf("ErrorCode");
                        if (errorCodeIndex > 0)
                        {
                            errorInfo = errorInfo.Substring(0, errorCodeIndex);
                        }
                    }

                    if (!string.IsNullOrEmpty(errorInfo))
                    {
                        errorInfo = errorInfo.Replace("\r", "").Replace("\n", "").Replace("[", "").Replace("]", "");
                        if (!string.IsNullOrEmpty(errorInfo))
                        {
                            errorInfo = errorInfo.Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Get install android apk exception:" + ex.Message);
                }
            }
            if (string.IsNullOrEmpty(errorInfo))
            {
                return "DEFAULT";
            }
            return errorInfo;
        }

        /// <summary>
        /// Succeeds only when adb's reply contains "Success". An empty reply, which is also what
        /// cmdAdb returns when adb is missing, gives false.
        /// </summary>
        public static bool unInstallApp(String serialNumber, String packgeName)
        {
            String result = cmdAdb(String.Format(shell_uninstallapp, serialNumber, packgeName));
            if (string.IsNullOrEmpty(result))
            {
                LogMessager.WriteInfo("UnInstall Application no result info. return false;");
                return false;
            }
            else
            {
                if (result.Contains("Success"))
                {
                    return true;
                }
                else
                {
                    LogMessager.WriteInfo("UnInstall Application:" + result);
                    return false;
                }
            }
        }

        #region apk相关
        public static String InstallOrUpdateApp(String serialNumber, String packgeName, String apkFullPath, String versionName)
        {
            LogMessager.WriteInfo("Install update android apk to device, SerialNumber:" + serialNumber);
            String result = "0000";
            // The package check decides the path: "0000" and "0001" both lead to an install, so an
            // unreadable package list does not block it. Any other code, such as "0002" for an
            // existing package, is returned unchanged and no install happens.
            var checkresult = checkWhetherInstallApp(serialNumber, packgeName, versionName);
            if (checkresult == "0000" || checkresult == "0001")
            {
                // 直接安装
                result = InstallApp(serialNumber, apkFullPath);
            }
            else if (checkresult == "0003")
            {
                if (unInstallApp(serialNumber, packgeName))
                {
                    result = InstallApp(serialNumber, apkFullPath);
                }
                else
                {
                    result = "0000";
                    LogMessager.WriteInfo("UnInstall app apk failed.");
                }
            }
            else
            {
                result = checkresult;
            }
            LogMessager.WriteInfo("Install update apk to device, result:" + result);
            return result;
        }
        #endregion
        #region cmd命令

        /// <summary>
        /// Returns "" without starting a process when adb.exe is not found, so callers see the same
        /// result as an empty reply.
        /// </summary>
        static String cmdAdb(String cmd)
        {
            String adbPath = getadbPath();
            if (!String.IsNullOrEmpty(adbPath))
            {
                return startcmd(adbPath, cmd);
            }
            return "";
        }

        /// <summary>
        /// Only stdout is read and returned. Stderr is redirected but never read, so error text
        /// from adb does not appear in the result. Exceptions are logged and give "".
        /// </summary>
        static String startcmd(String fullPath, String argument)
        {
            StringBuilder sb = new StringBuilder();
            String output = "";
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = fullPath;
                process.StartInfo.Arguments = argument;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = global::ToolsHelper.Tool.Tools.GetStartupPath();
                process.Start();
                output = process.StandardOutput.ReadToEnd();

                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Start adb Exception:" + ex.Message);
            }
            if (!string.IsNullOrEmpty(output))
            {
                sb.Append(output);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unlike the two-argument overload, this one returns stdout, then "\r\n", then stderr. A
        /// successful run therefore never yields an empty string, even when adb printed nothing.
        /// </summary>
        static String startcmd(String fullPath, String argument, int milliseconds)
        {
            StringBuilder sb = new StringBuilder();
            String output = "";
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = fullPath;
                process.StartInfo.Arguments = argument;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = global::ToolsHelper.Tool.Tools.GetStartupPath();
                process.Start();
                string ReadOutput = process.StandardOutput.ReadToEnd();

                string errOutput = process.StandardError.ReadToEnd();
                StringBuilder builder = new StringBuilder();
                builder.Append(ReadOutput);
                builder.Append("\r\n");
                builder.Append(errOutput);
                output = builder.ToString();

                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Start adb Exception:" + ex.Message);
            }
            if (!string.IsNullOrEmpty(output))
            {
                sb.Append(output);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the full path of adb.exe in the startup folder, or "" when that folder is empty
        /// or the file is absent. Callers treat "" as adb being unavailable.
        /// </summary>
        static String getadbPath()
        {
            String filePath = "";
            String baseDir = global::ToolsHelper.Tool.Tools.GetStartupPath();
            if (!String.IsNullOrEmpty(baseDir))
            {
                filePath = Path.Combine(baseDir, "adb.exe");
                if (!File.Exists(filePath))
                {
                    LogMessager.WriteInfo("AndroidAppHelper getadbPath adb file adbPath not exist!");
                    filePath = "";
                }
            }
            return filePath;
        }

        /// <summary>
        /// Same lookup as getadbPath but for aapt.exe. GetApkDetailes returns "" when this path is
        /// empty.
        /// </summary>
        static String getLocationAaptPath()
        {
            String aaptfullpath = "";
            String localApkNative = global::ToolsHelper.Tool.Tools.GetStartupPath();
            if (!String.IsNullOrEmpty(localApkNative))
            {
                aaptfullpath = Path.Combine(localApkNative, aaptName);
                if (!File.Exists(aaptfullpath))
                {
                    LogMessager.WriteInfo("aapt file not exist!");
                    aaptfullpath = "";
                }
            }
            return aaptfullpath;
        }

        /// <summary>
        /// Kills each process returned for programName. Because the try block wraps the whole loop,
        /// one failed Kill is logged and the remaining processes are left running.
        /// </summary>
        public static void KillProgram(String programName)
        {
            try
            {
                Process[] processList = Process.GetProcessesByName(programName);
                if (processList != null && processList.Count() > 0)
                {
                    foreach (var p in processList)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Kill " + programName + " Exception." + ex.Message);
            }
        }
        #endregion

    }
}
