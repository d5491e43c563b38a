/*
 * Finds and launches the AdDriver.exe driver installer, first making sure its files are present.
 * In a Windows Store build, CheckAdDriver looks for the installer and its helper files in an
 * AdDriver folder under the app-data path. If any is missing, it opens a downloader window and
 * checks once more. In other builds it reports success, and the installer is taken from the
 * application folder. Both OpenInstallDriverWindow overloads and the DLL-check event handler run
 * this check first and use the folder it returns when that is non-empty.
 */
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.WindowViewModel;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Model;
using SyncLibrary.Parsers.iTunesCDB;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.Android
{
    public class InstallDriverTool
    {
        /// <summary>
        /// Holds the shared instance, which getInstence creates on its first call and returns
        /// afterwards.
        /// </summary>
        private static InstallDriverTool _instence;
        public static InstallDriverTool getInstence()
        {
            if (_instence == null)
            {
                _instence = new InstallDriverTool();
            }
            return _instence;
        }

        /// <summary>
        /// Opens the install driver window.
        /// </summary>
        public void OpenInstallDriverWindow()
        {
            string newSaveFolder = "";
            // The check may download the driver first; when it fails, the installer is not
            // started.
            if (!CheckAdDriver(true, ref newSaveFolder))
            {
                return;
            }
            string driverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdDriver.exe");
            if (!string.IsNullOrEmpty(newSaveFolder))
            {
                driverPath = Path.Combine(newSaveFolder, "AdDriver.exe");
            }

            // A missing installer is skipped without a log line here; a start failure is only
            // logged.
            if (File.Exists(driverPath))
            {
                ProcessStartInfo start = new ProcessStartInfo(driverPath);
                try
                {
                    Process.Start(start);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Open install android driver exe failed,message: " + ex.Message);
                }
            }
        }

        public void OpenInstallDriverWindow(IntPtr WindowIntPtr, string driverName, string vpid, bool isUniversal)
        {
            string newSaveFolder = "";
            if (!CheckAdDriver(true, ref newSaveFolder))
            {
                return;
            }
            // Builds the argument string "vpid;driver;handle;", so vpid "V", a non-universal
            // install, an empty driverName and handle 1234 give "V;currency;1234;".
            StringBuilder argsBuilder = new StringBuilder();
            argsBuilder.Append(vpid);
            argsBuilder.Append(";");

            if (isUniversal)
            {
                // The middle field is "local" for universal installs, "currency" when no driver
                // name is given, and otherwise the lowercased, trimmed driver name.
                argsBuilder.Append("local");
            }
            else
            {
                if (string.IsNullOrEmpty(driverName))
                {
                    argsBuilder.Append("currency");
                }
                else
                {
                    argsBuilder.Append(driverName.ToLower().Trim());
                }
            }

            argsBuilder.Append(";");
            // The owner window handle is written as its 64-bit integer value.
            argsBuilder.Append(WindowIntPtr.ToInt64());
            argsBuilder.Append(";");
            StartupDriverInstall(argsBuilder.ToString(), newSaveFolder);
        }

        private static void StartupDriverInstall(string argument, string saveFolderPath)
        {
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Here the default folder comes from Tools.GetStartupPath, while the parameterless
            // overload uses the AppDomain base directory.
            string driverPath = Path.Combine(global::ToolsHelper.Tool.Tools.GetStartupPath(), "AdDriver.exe");
            if (!string.IsNullOrEmpty(saveFolderPath))
            {
                driverPath = Path.Combine(saveFolderPath, "AdDriver.exe");
            }
            if (!File.Exists(driverPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("not found driver install program.");
                return;
            }

            // For accounts in the built-in Users role, the installer is started with the "runas"
            // verb, which asks Windows to run it elevated, and receives the argument string;
            // otherwise it is started directly by path.
            if (windowsPrincipal.IsInRole(WindowsBuiltInRole.User))//should Ordinary permission start up process.
            {
                ProcessStartInfo proc = new ProcessStartInfo();
                proc.FileName = driverPath;
                proc.Verb = "runas";
                proc.Arguments = argument;
                try
                {
                    Process.Start(proc);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Start driver install application Error, Exception:" + ex.Message);
                }
            }
            else
            {
                try
                {
                    Process.Start(driverPath);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Start driver install application Error, Exception:" + ex.Message);
                }
            }
        }


        /// <summary>
        /// register driver install event.
        /// </summary>
        public void RegisterEvent()
        {
            // Both the Hdfm and ITunesCDBRoot libraries raise EventCheckDLL, and one handler
            // serves both by returning the folder that holds the driver files.
            Hdfm.EventCheckDLL += Hdfm_EventCheckDLL;
            ITunesCDBRoot.EventCheckDLL += Hdfm_EventCheckDLL;
        }

        private string Hdfm_EventCheckDLL()
        {
            string newSaveFolder = "";
            // In a Windows Store build this returns the app-data AdDriver folder even when the
            // check fails, because CheckAdDriver assigns the folder before testing it; in other
            // builds it returns the application base directory.
            if (CheckAdDriver(true, ref newSaveFolder))
            {
                if (string.IsNullOrEmpty(newSaveFolder))
                {
                    newSaveFolder = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
            return newSaveFolder;
        }

        private static bool CheckAdDriver(bool isExcuteDownload, ref string saveFolderPath)
        {
            // Outside a Windows Store build, the driver files are taken to sit next to the
            // program, so saveFolderPath is left untouched.
            if (!ProgramCaches.isWindowsStore)
            {
                return true;
            }
            string newSaveFolder = Path.Combine(global::ToolsHelper.Tool.Tools.GetAPPDATAPath(), "AdDriver");
            saveFolderPath = newSaveFolder;
            bool isNotExistsDriver = true;
            // CreateDirectory does nothing when the folder already exists, so this is safe to
            // repeat on every check.
            Directory.CreateDirectory(newSaveFolder);

            // The set counts as complete only when AdDriver.exe, Ionic.Zlib.dll and the DPInst
            // executable matching the OS bitness are all present.
            if (IsExistsFile(newSaveFolder, "AdDriver.exe") && IsExistsFile(newSaveFolder, "Ionic.Zlib.dll"))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    if (IsExistsFile(newSaveFolder, "DPInst_x64.exe"))
                    {
                        isNotExistsDriver = false;
                    }
                }
                else
                {
                    if (IsExistsFile(newSaveFolder, "DPInst32.exe"))
                    {
                        isNotExistsDriver = false;
                    }
                }
            }

            if (isNotExistsDriver)
            {
                if (isExcuteDownload)
                {
                    DownloaderViewModel downloaderViewModel = new DownloaderViewModel(URLManager.URLManagerHelper.url_AndroidDriver, Path.Combine(newSaveFolder, "driver.7z"));
                    DownloaderWindow downloader = new DownloaderWindow();
                    downloader.DataContext = downloaderViewModel;

                    ToolsHelperView.OpenTipsWindow(downloader, "");
                    // The recheck passes false, so a second failure returns false instead of
                    // opening the downloader again.
                    return CheckAdDriver(false, ref saveFolderPath);
                }
                return false;
            }
            return true;
        }

        private static bool IsExistsFile(string folder, string exeNme)
        {
            return File.Exists(Path.Combine(folder, exeNme));
        }
    }
}
