using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using ToolsHelper.Tool;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// What the program knows about itself: registration state, its settings plist, the service
    /// addresses and the Apple software it needs.
    /// </summary>
    public class SoftwareInfo
    {
        private static SoftwareInfo _instence;

        public static SoftwareInfo getInstence()
        {
            if (_instence == null)
                _instence = new SoftwareInfo();
            return _instence;
        }

        /// <summary>
        /// Set only by the licence check after the registration code is verified; unregistered
        /// until then.
        /// </summary>
        public static bool IsRegister = false;
        public static bool isOutDate = false;
        public static string RegCodeText = "";
        public static string CurrentLang = "";
        public static string ProductDetailName = "";
        public static string VersionNumber = "";
        public static string ProgramAppName = AppDomain.CurrentDomain.FriendlyName;

        /// <summary>
        /// Service addresses sent by the update feed, tried in turn before DefCigPath.
        /// </summary>
        public static List<string> CalrivioConfigList = new List<string>();

        /// <summary>
        /// The default service address, from the program's settings (appSettings "DefCigPath").
        /// </summary>
        public static string DefCigPath = ConfigurationManager.AppSettings["DefCigPath"] ?? "";

        /// <summary>
        /// The program's settings plist in the application data folder.
        /// </summary>
        public static string CalrivioConfigPath
        {
            get { return Path.Combine(Tools.GetAPPDATAPath(), "Config.plist"); }
        }

        /// <summary>
        /// This build is the paid edition; no free-edition setting exists.
        /// </summary>
        public static bool IsFreeProgram()
        {
            return false;
        }

        /// <summary>
        /// Whether the media converter (ffmpeg.exe beside the program) is there.
        /// </summary>
        public bool IsSupportConverter
        {
            get { return File.Exists(Path.Combine(Tools.GetStartupPath(), "ffmpeg.exe")); }
        }

        public static bool IsInstallITunes
        {
            get
            {
                return ReadLocalMachine(@"SOFTWARE\Apple Computer, Inc.\iTunes", "InstallDir") != null
                    || ReadLocalMachine(@"SOFTWARE\WOW6432Node\Apple Computer, Inc.\iTunes", "InstallDir") != null;
            }
        }

        /// <summary>
        /// The install folder of Apple Application Support (AirTrafficHost and its helpers).
        /// </summary>
        public static string GetATHSetupPath()
        {
            return ReadLocalMachine(@"SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Apple", "Apple Application Support");
        }

        /// <summary>
        /// The program's name and version as the registration and update code read them.
        /// </summary>
        public ProgramInfo ProgramBaseInfo { get; } = new ProgramInfo();

        /// <summary>
        /// The build date of the program (yyyyMMdd of its executable).
        /// </summary>
        public string ReleaseTime
        {
            get
            {
                string exe = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                return string.IsNullOrEmpty(exe) || !File.Exists(exe) ? "" : File.GetLastWriteTime(exe).ToString("yyyyMMdd");
            }
        }

        /// <summary>
        /// Puts the folders of Apple's device library and of Apple Application Support on this
        /// process's PATH, so the P/Invoke calls into iTunesMobileDevice.dll find it and its
        /// dependencies.
        /// </summary>
        public static void LoadiTunesMobiedll()
        {
            string dll = ReadLocalMachine(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL")
                ?? ReadLocalMachine(@"SOFTWARE\WOW6432Node\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL")
                ?? ReadLocalMachine(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "MobileDeviceDLL");
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            foreach (string folder in new[] { string.IsNullOrEmpty(dll) ? null : Path.GetDirectoryName(dll), GetATHSetupPath() })
            {
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && path.IndexOf(folder, StringComparison.OrdinalIgnoreCase) < 0)
                    path = folder + Path.PathSeparator + path;
            }
            Environment.SetEnvironmentVariable("PATH", path);
        }

        private static string ReadLocalMachine(string keyPath, string name)
        {
            return new Register(keyPath, RegDomain.LocalMachine).ReadRegeditKey(name) as string;
        }
    }

    public class ProgramInfo
    {
        public string AppName
        {
            get { return SoftwareInfo.ProgramAppName; }
        }

        public string AppVersion
        {
            get { return SoftwareInfo.VersionNumber; }
        }
    }
}
