/*
 * Manages the WPF application's lifetime: startup settings, a single-instance check, the UI
 * culture, a global crash handler and cleanup at exit. OnStartup first hooks the
 * unhandled-exception handler and quits if another process with a matching name is running. It
 * then starts logging and the singletons, picks a culture, stores a new main view model in
 * ProgramCaches and shows StartupWindow. The crash handler uses versionText and releaseDate, which
 * are set during startup, and may start BugReport.exe. On exit, devices are disconnected before
 * leftover processes are killed.
 */
using AndroidTransfer.CustomControls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudManagerment;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Threading;
using DeviceRecoverDLL;
using System.Text;
using iOS9iCloud;
using Microsoft.Win32;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.GoogleTracing;



namespace AndroidTransfer
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// These are filled in OnStartup after base.OnStartup, so a crash before that point reports
        /// them as empty strings.
        /// </summary>
        private string versionText = "";
        private string tracingVersion = "";
        private string releaseDate = "";

        protected override void OnExit(ExitEventArgs e)
        {
            // Devices are disconnected before the adb processes are killed.
            OnExitDisconnect();
            KillResidualProgress("adb");
            // The current process name is matched as a substring, so every process whose name
            // contains it is targeted, including this one.
            string pName = Process.GetCurrentProcess().ProcessName;
            KillResidualProgress(pName);

            base.OnExit(e);
        }


        protected override void OnStartup(StartupEventArgs e)
        {                     
            // Hooked before anything else so that failures in the rest of startup still reach the
            // crash handler.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;

            if(ProcessHasBeenlaunched())
            {
                // Shutdown runs before logging or any singleton is set up, so a second instance
                // leaves no trace in the log.
                Shutdown();
                return;
            }

            //初始化日志记录文件；
            ToolsHelper.SysLog.LogMessager.Init();
            // These two values only choose the startup banner here; versionLang is used again
            // below when picking the culture.
            bool isx86 =  LanguageResManager.GetBooleanValue("isPlatform32");
            string versionLang = LanguageResManager.GetResourceValue("VersionLang");
            if (isx86)
            {
                if (versionLang == "ja-JP")
                    ToolsHelper.SysLog.LogMessager.WriteInfo("---------AndroidTrans JP 32 bit Startup----------");
                else
                    ToolsHelper.SysLog.LogMessager.WriteInfo("---------Startup AnyDroid 32 Bit----------");

            }
            else
            {
                if(versionLang == "ja-JP")
                    ToolsHelper.SysLog.LogMessager.WriteInfo("---------AndroidTrans JP 64 bit Startup----------");
                else
                    ToolsHelper.SysLog.LogMessager.WriteInfo("---------Startup AnyDroid 64 Bit----------");

            }

            InstallDriverTool.getInstence().RegisterEvent();
            GoogleSubmitManager.GetInstance().AnalysisStartupArguments();


            SkinManager.StartupPath = System.Windows.Forms.Application.StartupPath;
            SoftwareInfo.getInstence();
            RecoverySingle.CreateInstence().InitRecoveryConfig();

            base.OnStartup(e);
            versionText = LanguageResManager.GetResourceValue("Product_Version");
            tracingVersion = LanguageResManager.GetResourceValue("Product_Tracing_Version");
            releaseDate = LanguageResManager.GetResourceValue("Product_ReleaseDate");
            ToolsHelper.SysLog.LogMessager.WriteInfo("Product version:" + versionText);
            ToolsHelper.SysLog.LogMessager.WriteInfo("Release date:" + releaseDate);
            // The saved setting wins. If it is empty, a ja-JP build forces ja-JP; otherwise the
            // thread culture's prefix is mapped. For example, "fr-CA" becomes "fr-FR" and "pt-BR"
            // falls through to "en-US".
            string culture = "";
            try
            {
                culture = AndroidTransfer.Properties.Settings.Default.Culture.Trim();
                if (string.IsNullOrEmpty(culture))
                {
                    if(versionLang == "ja-JP")
                    {
                        culture = "ja-JP";
                    }
                    else
                    {
                        // The null-conditional chain plus the fallback below make sure StartsWith
                        // is never called on null.
                        string name = Thread.CurrentThread?.CurrentCulture?.Name;
                        if (name == null)
                        {
                            name = "";
                        }
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Thread culture: " + name);

                        if (name.StartsWith("es-"))
                        {
                            culture = "es-MX";
                        }
                        else if (name.StartsWith("fr-"))
                        {
                            culture = "fr-FR";
                        }
                        else if (name.StartsWith("ar-"))
                        {
                            culture = "ar-AR";
                        }
                        else if (name.StartsWith("de-"))
                        {
                            culture = "de-DE";
                        }
                        else if (name.StartsWith("ja-"))
                        {
                            culture = "ja-JP";
                        }
                        else
                        {
                            culture = "en-US";
                        }
                    }
              
                }
            }
            catch
            {
                culture = "en-US";
            }

            SoftwareInfo.VersionNumber = versionText;
            // The tracing version falls back to the product version when its resource is empty.
            TracingUserAction.getInstence().SoftwareVersion = String.IsNullOrEmpty(tracingVersion)? versionText :  tracingVersion;
            SoftwareInfo.CurrentLang = culture;
            // A custom tracking source replaces the product detail name from resources.
            if (GoogleSubmitManager.IsCustomTrack)
            {
                SoftwareInfo.ProductDetailName = GoogleSubmitManager.trackSource;
            }
            else
            {
                SoftwareInfo.ProductDetailName = LanguageResManager.GetResourceValue("Product_Detail_Name");
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Default language:" + culture);
            LanguageResManager.SetCurrCulture(culture);
            // This raises the number of concurrent HTTP connections allowed per endpoint above the
            // .NET Framework default.
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;

            ToolsHelper.SysLog.LogMessager.WriteInfo("Set Net DefaultConnectionLimit:" + 200);
            ProgramCaches programCac = ProgramCaches.getInstence();
            // With OnExplicitShutdown, closing StartupWindow or any other window does not end the
            // app; only an explicit Shutdown call does. It is set before any window is shown.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            HomeMainViewModel homeMainVM = new HomeMainViewModel();

            // The main view model is created here and cached globally before StartupWindow
            // appears.
            programCac.MainWindowVM = homeMainVM;

            StartupWindow win = new StartupWindow();
            win.Show();
        }

        /// <summary>
        /// Only the first argument is checked, and it must exactly match "airbackup",
        /// case-sensitively, to set SwitchAirbackup.
        /// </summary>
        private void AchieveArgs(HomeMainViewModel homeMainVM, StartupEventArgs e)
        {
            if(e.Args != null && e.Args.Count() > 0)
            {
                if(e.Args[0] == "airbackup")
                {
                    homeMainVM.SwitchAirbackup = true;
                }
            }
        }

        /// <summary>
        /// The flag is set true only when ironsrc.plist in the base directory has a dictionary root
        /// with an "ironsrc" key. A missing file or key leaves the flag unchanged, and a read error
        /// sets it false.
        /// </summary>
        private void CheckIsironsrcMode()
        {
            try
            {
                string plistPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ironsrc.plist");
                if (File.Exists(plistPath))
                {
                    object rootObj = PListReadWrite.readPlist(plistPath);
                    if ((rootObj != null) && (rootObj is Dictionary<string, object>) && (rootObj as Dictionary<string, object>).ContainsKey("ironsrc"))
                    {
                        LanguageResManager.IcCustomMade = true;
                    }
                }
            }
            catch 
            {
                LanguageResManager.IcCustomMade = false;
            }
        }

        /// <summary>
        /// 判断是否有AnyTrans程序已经启动
        /// </summary>
        /// <returns></returns>
        private bool ProcessHasBeenlaunched()
        {
            try
            {
                Process[] processes = Process.GetProcesses();
                string AppProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                // Contains is a substring match, so other processes whose names contain this name
                // also count. The current process matches itself, which is why more than one match
                // is needed.
                var appProcces = processes.Where(p => p.ProcessName.Contains(AppProcessName));
                if (appProcces != null && appProcces.Count() > 1)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("AnyTrans Program Has started.");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // If the process list cannot be read, the method returns false and startup goes on
                // as a single instance.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get AnyTrans Processes Exception, message:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 根据名称杀死后台残留进程
        /// </summary>
        private void KillResidualProgress(string processName)
        {
            try
            {
                // Where is lazy and never returns null. The try wraps the whole loop, so the first
                // Kill that throws stops the rest of the kills.
                var pross = Process.GetProcesses().Where(p => p.ProcessName.Contains(processName));
                if (pross != null)
                {
                    foreach (var proc in pross)
                    {
                        proc.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Kill process error ! Message: " + ex.Message);
            }
        }


        /// <summary>
        /// 全局异常捕捉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            StringBuilder errorReport = new StringBuilder();
            // The handler is attached to AppDomain.CurrentDomain, so sender is that domain.
            var setting = (sender as AppDomain).SetupInformation;
            errorReport.Append("Version:" + versionText + "    ReleaseDate:" + releaseDate + "\r\n");
            errorReport.Append("====================================================\r\n");
            errorReport.Append(setting.AppDomainManagerAssembly + "\r\n");
            errorReport.Append(setting.ApplicationBase + "\r\n");

            // IO and out-of-memory exceptions get extra handling when they are terminating: the
            // user sees a restart message, an IO exception also resets the saved skin to the
            // default, and the bug reporter is started with isRestart set.
            if (e.ExceptionObject is IOException || e.ExceptionObject is OutOfMemoryException)
            {
                Exception ex = e.ExceptionObject as Exception;
                errorReport.Append("Exception:" + ex.Message + "\r\n");
                errorReport.Append("StackTrace:" + ex.StackTrace + "\r\n");

                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Exception, EventAction.SYS_UnHandledExceptionOccur, "Exception message:" + errorReport.ToString(),true);

                ToolsHelper.SysLog.LogMessager.WriteInfo(errorReport.ToString());
                if (e.IsTerminating)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("ErrorOccurred_Restart"), ButtonType.Ok, false);
                    if (e.ExceptionObject is IOException)
                    {
                        ToolsHelper.INIFile.INIFileTool.getInstence().WirteSkinName(SkinManager.DefSkinName);
                    }
                    OnStartBugReport(true);
                }
            }
            else if (e.ExceptionObject is Exception)
            {
                Exception ex = e.ExceptionObject as Exception;
                errorReport.Append("Exception:" + ex.Message + "\r\n");
                errorReport.Append("StackTrace:" + ex.StackTrace + "\r\n");
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Exception, EventAction.SYS_UnHandledExceptionOccur, "Exception message:" + errorReport.ToString(),true);

                ToolsHelper.SysLog.LogMessager.WriteInfo(errorReport.ToString());
                if (e.IsTerminating)
                {
                    OnStartBugReport();
                }
            }

        }


        /// <summary>
        /// 启动BugReport程序;
        /// </summary>
        private void OnStartBugReport(bool isRestart = false)
        {
            // BugReport.exe is started only if it sits in the base directory. Its arguments are
            // the culture and the program name with spaces replaced by underscores, so the name
            // stays one token; for example "My App" becomes "My_App".
            string bugReportPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BugReport.exe");
            if (File.Exists(bugReportPath))
            {
                var startInfo = new ProcessStartInfo(bugReportPath);
                var runProgramName = ToolsHelperView.GetRunProgramName();
                startInfo.Arguments = LanguageResManager.Culture + " " + runProgramName.Replace(" ","_");
                Process.Start(startInfo);
            }
            // The photo cache is cleared whether or not the bug reporter was found.
            string AppApplicationDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();

            if (!string.IsNullOrEmpty(AppApplicationDataPath))
            {
                string path = Path.Combine(AppApplicationDataPath, "AndroidCachePhoto");
                if (Directory.Exists(path))
                {
                    ToolsHelperView.DeleteFolderFiles(path);
                }
            }
        }

        /// <summary>
        /// 退出断开所有连接;
        /// </summary>
        private void OnExitDisconnect()
        {

            // Called first in OnExit so device connections are closed before the adb processes are
            // killed.
            DeviceManager.getInstence().DisAllConnected();
        }
    }
}
