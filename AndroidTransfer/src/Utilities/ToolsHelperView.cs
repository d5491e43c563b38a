/*
 * Static helpers shared by the WPF views. They parse version strings, check free disk space,
 * choose a device backup folder, map menu categories to localized labels and sync node types,
 * format sizes and timestamps, and build open-file dialog filters. Further helpers probe the
 * registry for mobile device support components, show modal windows, launch processes and delete
 * folder trees. State is shared through singletons: LanguageResManager for culture and text,
 * ProgramCaches for the main window and driver flag, ProgramValidTools for trial counters. Window
 * helpers run on Application.Current.Dispatcher through synchronous Invoke, so a worker-thread
 * caller blocks until the dialog closes. Most I/O helpers log through LogMessager and return "",
 * null or a default instead of throwing.
 */
namespace AndroidTransfer.Utilities
{
    using AndroidTransfer;
    using AndroidTransfer.Model;
    using AndroidTransfer.Model.BugReport;
    using AndroidTransfer.View.WindowView;
    using AndroidTransfer.ViewModel;
    using AndroidTransfer.ViewModel.WindowViewModel;
    using iTunesAnalyze.Util;
    using SyncLibrary;
    using SyncLibrary.CommonEnum;
    using SyncLibrary.CPod;
    using SyncLibrary.Parsers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;

    using SqliteDAO.Utility;
    using ToolsHelper;
    using ToolsHelper.AESManager;
    using ToolsHelper.Plist;
    using ToolsHelper.RegisterInfo;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    /// <summary>
    /// Holds only static members, so every helper can be called without an instance. The shell
    /// enums at the bottom feed the two P/Invoke declarations.
    /// </summary>
    public static class ToolsHelperView
    {
        /// <summary>
        /// Win32 shell launch used by OpenWebPage and Open_DriverInstall. The nShowCmd argument
        /// takes the numbers listed in ShowWindowCommands below: 5 shows the window and 4 shows it
        /// without activating.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        /// <summary>
        /// Shell change notification used by RefreshDeskTop. The event and flag values come from
        /// the two enums declared at the end of the class.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);
        public static Version ConverStringToVersion(string version)
        {
            // Fallback returned when the string yields no parts, for example "" or ".", because
            // RemoveEmptyEntries leaves an empty array.
            Version parsedVersion = new Version(6, 0, 0);
            try
            {
                // Empty segments are dropped, so "7..1" splits into ["7","1"] and becomes 7.1.0
                // rather than failing.
                string[] versionParts = version.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                if ((versionParts != null) && (versionParts.Count<string>() > 0))
                {
                    int major = Convert.ToInt32(versionParts[0]);
                    int minor = 0;
                    if (versionParts.Count<string>() > 1)
                    {
                        minor = Convert.ToInt32(versionParts[1]);
                    }
                    int build = 0;
                    if (versionParts.Count<string>() > 2)
                    {
                        build = Convert.ToInt32(versionParts[2]);
                    }
                    // A negative part such as "-1" parses, but the Version constructor then
                    // throws. The catch below turns that into 6.0.0.
                    parsedVersion = new Version(major, minor, build);
                }
            }
            catch (Exception exception)
            {
                // A null input also lands here, because Split on null throws. The raw string is
                // logged on the next line to help diagnose bad device data.
                LogMessager.WriteInfo(string.Format("Exception:{0}\r\n StackTrace:{1}", exception.Message, exception.StackTrace));
                LogMessager.WriteInfo("Current version:" + version);
                parsedVersion = new Version(6, 0, 0);
            }
            return parsedVersion;
        }
        /// <summary>
        /// Returns true when the drive holding drivePath has strictly more free bytes than
        /// compareSize. It also returns true when the free space reads as 0. Example: 500 bytes
        /// free against 500 needed returns false.
        /// </summary>
        public static bool CheckDriveFreeSpace(string drivePath, long compareSize)
        {
            long availableFreeSpace = 0L;
            try
            {
                // GetPathRoot reduces "D:\Backups\x" to "D:\". A relative path gives an empty
                // root, DriveInfo throws, and the value stays 0.
                DriveInfo info = new DriveInfo(Path.GetPathRoot(drivePath));
                availableFreeSpace = info.AvailableFreeSpace;
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo(string.Format("Get the path {0} Drive Available FreeSpace Exception:{1}", drivePath, exception.Message));
            }
            // A reading of 0 is treated as unknown and lets the operation go ahead rather than
            // blocking it.
            if (availableFreeSpace == 0L)
            {
                return true;
            }
            if (availableFreeSpace > compareSize)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks for a folder named after the serial number under two roots: the recovery backup
        /// path and the path from GetiTunesBackupPath. If both exist, the one with the later
        /// LastWriteTime wins; on a tie the second root is returned. If only one exists, that one
        /// is returned. Null means neither exists or no serial was given.
        /// </summary>
        public static string GetDeviceBackupPath(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            RecoverySingle single = RecoverySingle.CreateInstence();
            // InitRecoveryConfig runs before BackupPath is read on every call, so a changed
            // recovery setting is picked up here.
            single.InitRecoveryConfig();
            string path = Path.Combine(single.BackupPath, serialNumber);
            string iTunesBackupPath = ToolsHelper.Tool.Tools.GetiTunesBackupPath();
            iTunesBackupPath = Path.Combine(iTunesBackupPath, serialNumber);
            if (Directory.Exists(path) && Directory.Exists(iTunesBackupPath))
            {
                DirectoryInfo recoveryBackupInfo = new DirectoryInfo(path);
                DirectoryInfo iTunesBackupInfo = new DirectoryInfo(iTunesBackupPath);
                // Strict comparison: equal timestamps fall through to the second root.
                if (recoveryBackupInfo.LastWriteTime > iTunesBackupInfo.LastWriteTime)
                {
                    return path;
                }
                return iTunesBackupPath;
            }
            if ((Directory.Exists(path) && !Directory.Exists(iTunesBackupPath)))
            {
                return path;
            }
            if ((!Directory.Exists(path) && Directory.Exists(iTunesBackupPath)))
            {
                return iTunesBackupPath;
            }
            return null;
        }
        /// <summary>
        /// Starts filePath with the given arguments and does not wait for it. A failure to start is
        /// only logged, so the caller gets no signal that nothing ran.
        /// </summary>
        public static void OpenStartProcessS(string filePath, string Arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = filePath,
                Arguments = Arguments
            };
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Start Deamon Error, Exception:" + exception.Message);
            }
        }
        /// <summary>
        /// Finds the running program's name through three sources in order, stopping at the first
        /// non-empty one. First comes the main module name with ".exe" removed, so "Foo.exe" gives
        /// "Foo". The replace is case-sensitive, so "FOO.EXE" is left whole. Then comes the
        /// AppDomain friendly name, then the executing assembly's manifest module name. Returns ""
        /// if every source fails.
        /// </summary>
        public static string GetRunProgramName()
        {
            string programName = "";
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                if (currentProcess != null)
                {
                    // MainModule can throw, for example when access to process modules is denied.
                    // That exception is caught and the fallbacks below run.
                    string moduleName = currentProcess.MainModule.ModuleName;
                    if (!string.IsNullOrEmpty(moduleName))
                    {
                        programName = moduleName.Replace(".exe", "");
                    }
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("GetCurrentProcess ModuleName Exception:" + exception.Message);
                programName = "";
            }
            if (string.IsNullOrEmpty(programName))
            {
                try
                {
                    if ((AppDomain.CurrentDomain != null) && !string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                    {
                        // Keeps only the text before the first dot, so a friendly name of
                        // "Foo.vshost.exe" gives "Foo".
                        string[] friendlyNameParts = AppDomain.CurrentDomain.FriendlyName.Split(new char[] { '.' });
                        if ((friendlyNameParts != null) && (friendlyNameParts.Length != 0))
                        {
                            programName = friendlyNameParts[0];
                        }
                        else
                        {
                            programName = Assembly.GetExecutingAssembly().ManifestModule.Name;
                            if (!string.IsNullOrEmpty(programName))
                            {
                                // Dots and the letters "exe" in either case are stripped. The
                                // sibling branch below removes only the lowercase "exe".
                                programName = programName.Replace(".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        programName = Assembly.GetExecutingAssembly().ManifestModule.Name;
                        if (!string.IsNullOrEmpty(programName))
                        {
                            programName = programName.Replace(".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception exception2)
                {
                    LogMessager.WriteInfo("GetExecutingAssembly ManifestModule Name Exception:" + exception2.Message);
                    programName = "";
                }
            }
            return programName;
        }
        /// <summary>
        /// Maps the current UI culture to a site suffix, needing an exact match. "ja-JP" gives
        /// "jp", "de-DE" gives "de", "fr-FR" gives "fr", and everything else, including "de-AT",
        /// gives "com".
        /// </summary>
        public static string GetURLDomainName()
        {
            string domainSuffix = "";
            if (LanguageResManager.Culture == "en-US")
            {
                return "com";
            }
            if (LanguageResManager.Culture == "ja-JP")
            {
                domainSuffix = "jp";
                return domainSuffix;
            }
            if (LanguageResManager.Culture == "de-DE")
            {
                domainSuffix = "de";
                return domainSuffix;
            }
            if (LanguageResManager.Culture == "fr-FR")
            {
                domainSuffix = "fr";
                return domainSuffix;
            }
            return "com";
        }
        /// <summary>
        /// Same mapping for an explicitly passed culture, except that this overload also maps
        /// "es-ES" to "es". The parameterless one sends Spanish to "com".
        /// </summary>
        public static string GetURLDomainName(string systemLan)
        {
            string domainSuffix = "";
            if (systemLan == "en-US")
            {
                return "com";
            }
            if (systemLan == "ja-JP")
            {
                domainSuffix = "jp";
                return domainSuffix;
            }
            if (systemLan == "es-ES")
            {
                domainSuffix = "es";
                return domainSuffix;
            }
            if (systemLan == "de-DE")
            {
                domainSuffix = "de";
                return domainSuffix;
            }
            if (systemLan == "fr-FR")
            {
                domainSuffix = "fr";
                return domainSuffix;
            }
            return "com";
        }
        /// <summary>
        /// Returns the WinForms startup folder. If that is empty or throws, it falls back to the
        /// AppDomain base directory. The result can still be "" when both fail, which
        /// VerifyRegisterDllSigner checks for.
        /// </summary>
        public static string GetStartupPath()
        {
            string path = "";
            try
            {
                path = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    path = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return path;
        }
        /// <summary>
        /// Builds the localized display name of a category from "MenuItem_id_" resources. It runs
        /// in two passes. The first switch picks a label that is then lowercased unless the culture
        /// string contains "de". The second switch overwrites the label for categories whose text
        /// must keep its resource casing. A category listed in neither switch gets the lowercased
        /// resource 81.
        /// </summary>
        public static string MatchNoDataItemName(MenuItemCategory itemCategory)
        {
            // Default for categories not matched by either switch; it is lowercased together with
            // the first-pass results.
            string resourceValue = LanguageResManager.GetResourceValue("MenuItem_id_81");
            string beginString = "MenuItem_id_";
            switch (itemCategory)
            {
                case MenuItemCategory.Music:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "1"));
                    break;
                case MenuItemCategory.RingTones:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "79"));
                    break;
                case MenuItemCategory.AudioBooks:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "73"));
                    break;
                case MenuItemCategory.Playlists:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "84"));
                    break;
                case MenuItemCategory.VoiceMemos:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "74"));
                    break;
                case MenuItemCategory.Movies:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "70"));
                    break;
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.PhotoLibrary:
                    // Every photo-type category shares resource 77, and the system-storage
                    // categories below share 81.
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "77"));
                    break;
                case MenuItemCategory.MyAlbums:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "80"));
                    break;
                case MenuItemCategory.Apps:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "75"));
                    break;
                case MenuItemCategory.Podcasts:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "72"));
                    break;
                case MenuItemCategory.Bookmarks:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "59"));
                    break;
                case MenuItemCategory.Notes:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "60"));
                    break;
                case MenuItemCategory.VoiceMail:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "27"));
                    break;
                case MenuItemCategory.Message:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "76"));
                    break;
                case MenuItemCategory.Contacts:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "61"));
                    break;
                case MenuItemCategory.Calendar:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "62"));
                    break;
                case MenuItemCategory.System:
                case MenuItemCategory.JailbreakSystem:
                case MenuItemCategory.UserStorage:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "81"));
                    break;
                case MenuItemCategory.CallHistory:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "18"));
                    break;
                case MenuItemCategory.Backups:
                case MenuItemCategory.iCloud:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "69"));
                    break;
            }
            // The lowercasing sits between the two switches, so only first-pass labels are
            // affected. Any culture text containing "de" skips it. ToLower uses the current thread
            // culture.
            if (!LanguageResManager.Culture.Contains("de"))
            {
                resourceValue = resourceValue.ToLower();
            }
            // Categories handled here keep the resource text exactly as stored, because this
            // switch runs after the lowercasing.
            switch (itemCategory)
            {
                case MenuItemCategory.iTunesU:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "16"));
                    break;
                case MenuItemCategory.SafariHistory:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "37"));
                    break;
                case MenuItemCategory.HomeVideo:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "50"));
                    break;
                case MenuItemCategory.TVShows:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "71"));
                    break;
                case MenuItemCategory.MusicVideos:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "78"));
                    break;
                case MenuItemCategory.PhotoVideo:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "24"));
                    break;
                case MenuItemCategory.PhotoBursts:
                    // Compound labels join two resources with a space. Example: PhotoBursts is
                    // resource 47 followed by resource 77.
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "47")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "77"));
                    break;
                case MenuItemCategory.Panoramas:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "49")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "77"));
                    break;
                case MenuItemCategory.PhotoTimeLapse:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "48")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "82"));
                    break;
                case MenuItemCategory.SlowMovie:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "51")) + " " + LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "82"));
                    break;
                case MenuItemCategory.iBooks:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "55"));
                    break;
                case MenuItemCategory.Document:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "88"));
                    break;
                case MenuItemCategory.Compressed:
                    resourceValue = LanguageResManager.GetResourceValue(SplicingResourceName(beginString, "87"));
                    break;
                case MenuItemCategory.Apk:
                    // Apk is the only category that reads a resource outside the "MenuItem_id_"
                    // family.
                    resourceValue = LanguageResManager.GetResourceValue("MyFilesGroupNameAPK");
                    break;
            }
            return resourceValue;
        }
        /// <summary>
        /// Concatenates prefix and suffix. ("MenuItem_id_", "77") gives "MenuItem_id_77", the key
        /// passed to LanguageResManager.
        /// </summary>
        public static string SplicingResourceName(string beginString, string name)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(beginString);
            builder.Append(name);
            return builder.ToString();
        }
        /// <summary>
        /// Overwrites both ref arguments with the app version and release time from the
        /// SoftwareInfo singleton. Any values the caller passed in are discarded.
        /// </summary>
        public static void LoadProductVersionInfo(ref string version, ref string build)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo instence = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            version = instence.ProgramBaseInfo.AppVersion;
            build = instence.ReleaseTime;
        }
        /// <summary>
        /// Returns true only when the startup folder is known, JadActivate.dll exists there, and
        /// CommonTools.GetNameOfSigner accepts its signature for the expected signer name held in
        /// str. Any other case returns false.
        /// </summary>
        public static bool VerifyRegisterDllSigner()
        {
            bool flag = false;
            string str = "Dana Whitlock";
            string startupPath = GetStartupPath();
            if (string.IsNullOrEmpty(startupPath))
            {
                return flag;
            }
            string filename = Path.Combine(startupPath, "JadActivate.dll");
            if (File.Exists(filename))
            {
                flag = ToolsHelper.Tool.CommonTools.GetNameOfSigner(filename, str);
            }
            return flag;
        }
        /// <summary>
        /// Only builds the path to ConfigReg.plist in the register ini folder; it does not check
        /// whether the file exists.
        /// </summary>
        public static string GetSoftwareConfigFile()
        {
            return Path.Combine(ToolsHelper.Tool.CommonTools.GetRegisterIniFolderPath(), "ConfigReg.plist");
        }
        /// <summary>
        /// Returns true as soon as the device manager reports one or more devices, and false for a
        /// null or empty list.
        /// </summary>
        public static bool CheckMultiDevice()
        {
            List<IPod> list = global::SyncLibrary.CPod.CIPodManager.getInstence().GetAllCIPod();
            if ((list != null) && (list.Count > 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A device counts as present only if the manager knows the key and its file system can
        /// still list the root directory. A probe that throws, typically after a disconnect, is
        /// logged and reported as false.
        /// </summary>
        public static bool IsDeviceExist(string identityKey)
        {
            IPod ipod = global::SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(identityKey);
            bool exists = false;
            try
            {
                exists = (ipod != null) ? ipod.FileSystem.DirectoryExists("/") : false;
            }
            catch
            {
                LogMessager.WriteInfo("-----------disconnect iphoneObject not exist------------");
            }
            return exists;
        }
        /// <summary>
        /// Formats a byte count with a unit chosen by size. Under 1024 bytes it prints the raw
        /// count with the B unit. Above 1024 MB it prints GB, rounded to one decimal with banker's
        /// rounding. Above 1024 KB it prints MB, otherwise KB, both rounded away from zero to
        /// decimalPoints. Every non-byte value is printed with two decimals. setSpace only adds a
        /// space before the unit. decimalPoints must be 0 to 15 or Math.Round throws.
        /// </summary>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints, bool setSpace)
        {
            double sizeInMB = fileSizeBytes / 1048576.0;
            double sizeInKB = fileSizeBytes / 1024.0;
            if (setSpace)
            {
                // Negative sizes also take this branch and print as bytes, for example "-5 B".
                if (fileSizeBytes < 0x400L)
                {
                    return (fileSizeBytes + " " + LanguageResManager.GetResourceValue("MSG_Size_B"));
                }
                if (sizeInMB > 1024.0)
                {
                    // Example: 2684354560 bytes is 2.5 GB, rounds to 2.5 and prints "2.50". The
                    // second decimal is always 0 because rounding keeps one place.
                    return (Math.Round(fileSizeBytes / 1073741824.0, 1, MidpointRounding.ToEven).ToString("0.00") + " " + LanguageResManager.GetResourceValue("MSG_Size_GB"));
                }
                // Boundaries are strict: exactly 1048576 bytes is 1024 KB, which is not > 1024, so
                // it prints "1024.00 KB" rather than "1.00 MB".
                if (sizeInKB > 1024.0)
                {
                    // Example with decimalPoints 1: 1.26 MB rounds to 1.3 and the "0.00" format
                    // prints "1.30".
                    return (Math.Round(sizeInMB, decimalPoints, MidpointRounding.AwayFromZero).ToString("0.00") + " " + LanguageResManager.GetResourceValue("MSG_Size_MB"));
                }
                return (Math.Round(sizeInKB, decimalPoints, MidpointRounding.AwayFromZero).ToString("0.00") + " " + LanguageResManager.GetResourceValue("MSG_Size_KB"));
            }
            // Same thresholds and rounding as above, with the unit appended directly, for example
            // "1.30MB".
            if (fileSizeBytes < 0x400L)
            {
                return (fileSizeBytes + LanguageResManager.GetResourceValue("MSG_Size_B"));
            }
            if (sizeInMB > 1024.0)
            {
                return (Math.Round(fileSizeBytes / 1073741824.0, 1, MidpointRounding.ToEven).ToString("0.00") + LanguageResManager.GetResourceValue("MSG_Size_GB"));
            }
            if (sizeInKB > 1024.0)
            {
                return (Math.Round(sizeInMB, decimalPoints, MidpointRounding.AwayFromZero).ToString("0.00") + LanguageResManager.GetResourceValue("MSG_Size_MB"));
            }
            return (Math.Round(sizeInKB, decimalPoints, MidpointRounding.AwayFromZero).ToString("0.00") + LanguageResManager.GetResourceValue("MSG_Size_KB"));
        }
        /// <summary>
        /// Maps a UI category to the sync library's node type. Audio and Music both map to Music,
        /// as do Videos and Movies to Movies, and MyAlbums and PhotoLibrary to PhotoLibrary. Any
        /// category not listed returns Audio, so Audio can come back only as that default.
        /// </summary>
        public static global::SyncLibrary.CommonEnum.Nodes ConvertNodesEnumByName(MenuItemCategory itemCategory)
        {
            global::SyncLibrary.CommonEnum.Nodes defaultNode = global::SyncLibrary.CommonEnum.Nodes.Audio;
            switch (itemCategory)
            {
                case MenuItemCategory.iBooks:
                    return global::SyncLibrary.CommonEnum.Nodes.Books;

                case MenuItemCategory.Podcasts:
                    return global::SyncLibrary.CommonEnum.Nodes.Podcasts;

                case MenuItemCategory.iTunesU:
                    return global::SyncLibrary.CommonEnum.Nodes.iTunesU;

                case MenuItemCategory.Audio:
                case MenuItemCategory.Music:
                    return global::SyncLibrary.CommonEnum.Nodes.Music;

                case MenuItemCategory.CloudMusic:
                    return global::SyncLibrary.CommonEnum.Nodes.CloudMusic;

                case MenuItemCategory.RingTones:
                    return global::SyncLibrary.CommonEnum.Nodes.RingTones;

                case MenuItemCategory.AudioBooks:
                    return global::SyncLibrary.CommonEnum.Nodes.AudioBooks;

                case MenuItemCategory.Playlists:
                    return global::SyncLibrary.CommonEnum.Nodes.Playlists;

                case MenuItemCategory.VoiceMemos:
                    return global::SyncLibrary.CommonEnum.Nodes.VoiceMemos;

                case MenuItemCategory.Videos:
                case MenuItemCategory.Movies:
                    return global::SyncLibrary.CommonEnum.Nodes.Movies;

                case MenuItemCategory.HomeVideo:
                    return global::SyncLibrary.CommonEnum.Nodes.HomeVideo;

                case MenuItemCategory.PhotoVideo:
                    return global::SyncLibrary.CommonEnum.Nodes.PhotoVideo;

                case MenuItemCategory.TVShows:
                    return global::SyncLibrary.CommonEnum.Nodes.TVShows;

                case MenuItemCategory.MyAlbums:
                case MenuItemCategory.PhotoLibrary:
                    return global::SyncLibrary.CommonEnum.Nodes.PhotoLibrary;

                case MenuItemCategory.MusicVideos:
                    return global::SyncLibrary.CommonEnum.Nodes.MusicVideos;

                case MenuItemCategory.Apps:
                    return global::SyncLibrary.CommonEnum.Nodes.Apps;

                case MenuItemCategory.Document:
                    return global::SyncLibrary.CommonEnum.Nodes.Document;

                case MenuItemCategory.Compressed:
                    return global::SyncLibrary.CommonEnum.Nodes.Compressed;

                case MenuItemCategory.Apk:
                    return global::SyncLibrary.CommonEnum.Nodes.Apk;
            }
            return defaultNode;
        }
        /// <summary>
        /// Shows no window. On the UI thread it updates the ProgramValidTools trial state after an
        /// export and always clears IsExceedLimit at the end. Returns at once when no WPF
        /// application exists.
        /// </summary>
        public static void OpenRegisterWindowAfterExport()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                ProgramValidTools tools = ProgramValidTools.getInstance();
                // A time-limited trial expires only when it is on its last free day and no free
                // items remain. A count-limited trial expires as soon as FreeItems reaches 0 or
                // below.
                if (tools.IsTimeLimit)
                {
                    if ((tools.FreeDays == 1) && (tools.FreeItems <= 0))
                    {
                        tools.IsExpired = true;
                    }
                }
                else if (tools.FreeItems <= 0)
                {
                    tools.IsExpired = true;
                }
                // Persisting runs only when the limit was exceeded and the trial is now expired.
                // The encrypted "true" is written under IsExpiredForever in the config file at
                // SoftwareInfo.CalrivioConfigPath.
                if (tools.IsExceedLimit)
                {
                    if (tools.IsExpired)
                    {
                        string s = AESManage.AESEncrypt("true", true);
                        // The write is skipped when encryption yields an empty string, so nothing
                        // is persisted in that case.
                        if (!string.IsNullOrEmpty(s))
                        {
                            ToolsHelper.Tool.CommonTools.WriteConfigValue(ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath, "IsExpiredForever", s);
                        }
                    }
                    int freeItems = tools.FreeItems;
                }
                // Reset on every call, so a following export starts with the flag cleared whatever
                // happened above.
                tools.IsExceedLimit = false;
            });
        }
        /// <summary>
        /// Returns true if the text contains any of ten characters: the nine that Windows forbids
        /// in file names, plus ".". So "a.txt" is rejected and "" passes. A null argument throws on
        /// Contains.
        /// </summary>
        public static bool CheckSpecialChar(string ValidateString)
        {
            string[] specialChars = new string[] { @"\", ".", "/", ":", "*", "?", "\"", "<", ">", "|" };
            bool hasSpecialChar = false;
            foreach (string specialChar in specialChars)
            {
                if (ValidateString.Contains(specialChar))
                {
                    hasSpecialChar = true;
                    break;
                }
            }
            return hasSpecialChar;
        }
        /// <summary>
        /// Verifies the mobile device support stack in four stages and returns false at the first
        /// stage that fails. First, the support InstallDir must name a folder containing
        /// CoreFoundation.dll. Second, AirTrafficHostDLL must have a non-empty registry value; its
        /// file is not checked. Third, iTunesMobileDeviceDLL must name an existing file. Fourth,
        /// all three DLLs must be signed by signerName. Each value is read from the plain key first
        /// and the Wow6432Node key second. Success at stage three also runs the driver installer.
        /// </summary>
        public static bool VerifyIsiTunesDriverInstall()
        {
            LogMessager.WriteInfo("-------Verify Is iTunes Driver Install--------");
            string coreFoundationPath = "";
            bool isInstalled = false;
            string airTrafficHostDll = "";
            string mobileDeviceDll = "";
            string supportInstallDir = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir");
            // Only the first key holding a non-empty InstallDir is used. If that folder lacks
            // CoreFoundation.dll, the Wow6432Node key is not tried.
            if (!string.IsNullOrEmpty(supportInstallDir))
            {
                coreFoundationPath = Path.Combine(supportInstallDir, "CoreFoundation.dll");
                if (File.Exists(coreFoundationPath))
                {
                    isInstalled = true;
                }
                LogMessager.WriteInfo("Apple Application Support 32bit");
            }
            else
            {
                supportInstallDir = ReadRegisterLocalMachineValue(@"SOFTWARE\Wow6432Node\Apple Inc.\Apple Application Support", "InstallDir");
                if (!string.IsNullOrEmpty(supportInstallDir))
                {
                    coreFoundationPath = Path.Combine(supportInstallDir, "CoreFoundation.dll");
                    if (File.Exists(coreFoundationPath))
                    {
                        isInstalled = true;
                    }
                }
                LogMessager.WriteInfo("Apple Application Support 64bit");
            }
            if (isInstalled)
            {
                airTrafficHostDll = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "AirTrafficHostDLL");
                // Falls back to the Wow6432Node key only when the plain key has no value. The log
                // text labels which registry view supplied the value.
                if (string.IsNullOrEmpty(airTrafficHostDll))
                {
                    airTrafficHostDll = ReadRegisterLocalMachineValue(@"SOFTWARE\Wow6432Node\Apple Inc.\Apple Mobile Device Support\Shared", "AirTrafficHostDLL");
                    if (string.IsNullOrEmpty(airTrafficHostDll))
                    {
                        isInstalled = false;
                        LogMessager.WriteInfo("AirTrafficHostDLL not found");
                    }
                    else
                    {
                        isInstalled = true;
                        LogMessager.WriteInfo("AirTrafficHostDLL 32bit");
                    }
                }
                else
                {
                    isInstalled = true;
                    LogMessager.WriteInfo("AirTrafficHostDLL 64bit");
                }
                if (isInstalled)
                {
                    mobileDeviceDll = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL");
                    if (string.IsNullOrEmpty(mobileDeviceDll))
                    {
                        mobileDeviceDll = ReadRegisterLocalMachineValue(@"SOFTWARE\Wow6432Node\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL");
                        // In the fallback branch the file must also exist before the stage counts
                        // as passed.
                        if (!string.IsNullOrEmpty(mobileDeviceDll) && File.Exists(mobileDeviceDll))
                        {
                            isInstalled = true;
                            LogMessager.WriteInfo("iTunesMobileDeviceDLL 32bit");
                        }
                        else
                        {
                            // When only the device DLL is missing and the isPlatform32 resource
                            // flag is set, ProgramCaches.Install64Driver is raised. Other code can
                            // read this flag to offer a different driver.
                            if (LanguageResManager.GetResourceBoolValue("isPlatform32") && (!string.IsNullOrEmpty(coreFoundationPath) && !string.IsNullOrEmpty(airTrafficHostDll)))
                            {
                                ProgramCaches.getInstence().Install64Driver = true;
                            }
                            isInstalled = false;
                            LogMessager.WriteInfo("iTunesMobileDeviceDLL not found");
                        }
                    }
                    else if (!File.Exists(mobileDeviceDll))
                    {
                        if (LanguageResManager.GetResourceBoolValue("isPlatform32") && (!string.IsNullOrEmpty(coreFoundationPath) && !string.IsNullOrEmpty(airTrafficHostDll)))
                        {
                            ProgramCaches.getInstence().Install64Driver = true;
                        }
                        isInstalled = false;
                        LogMessager.WriteInfo("iTunesMobileDeviceDLL not found");
                    }
                    else
                    {
                        LogMessager.WriteInfo("iTunesMobileDeviceDLL 64bit");
                        isInstalled = true;
                    }
                    // Runs the installer named by the apple64_driver resource whenever stage three
                    // passes. Calling this check therefore has a side effect, not just a result.
                    if (isInstalled && File.Exists(mobileDeviceDll))
                    {
                        string resourceValue = LanguageResManager.GetResourceValue("apple64_driver");
                        new InstallDriveTool().DoInstallDrive(resourceValue, "");
                    }
                }
                else
                {
                    isInstalled = false;
                }
                // The signature checks are chained: once one file fails, later checks are skipped
                // and the result stays false.
                if (isInstalled)
                {
                    string signerName = "Apple Inc.";
                    if (ToolsHelper.Tool.CommonTools.GetNameOfSigner(coreFoundationPath, signerName))
                    {
                        isInstalled = true;
                    }
                    else
                    {
                        isInstalled = false;
                    }
                    if (isInstalled && ToolsHelper.Tool.CommonTools.GetNameOfSigner(airTrafficHostDll, signerName))
                    {
                        isInstalled = true;
                    }
                    else
                    {
                        isInstalled = false;
                    }
                    if (isInstalled && ToolsHelper.Tool.CommonTools.GetNameOfSigner(mobileDeviceDll, signerName))
                    {
                        isInstalled = true;
                    }
                    else
                    {
                        isInstalled = false;
                    }
                }
            }
            LogMessager.WriteInfo("Verify Result:" + isInstalled.ToString());
            return isInstalled;
        }
        /// <summary>
        /// Reads one value from HKEY_LOCAL_MACHINE and returns its text. Returns "" when the subkey
        /// or value is missing, the value is null, or the read throws. Callers treat "" as absent
        /// through IsNullOrEmpty.
        /// </summary>
        public static string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string valueText = "";
            try
            {
                ToolsHelper.RegisterInfo.Register register = new ToolsHelper.RegisterInfo.Register(RegisterPath, RegDomain.LocalMachine);
                if (register.IsSubKeyExist() && register.IsRegeditKeyExist(KeyName))
                {
                    object registryValue = register.ReadRegeditKey(KeyName);
                    valueText = (registryValue != null) ? registryValue.ToString() : "";
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Read Register LocalMachine Exception:" + exception.Message);
                LogMessager.WriteInfo("Register Path:" + RegisterPath);
                LogMessager.WriteInfo("Register Key Name:" + KeyName);
            }
            return valueText;
        }
        /// <summary>
        /// Deletes one value under HKEY_LOCAL_MACHINE and returns the text form of whatever
        /// DeleteRegeditKey returned. Returns "" when the subkey or value does not exist or the
        /// delete throws; the failure is logged with path and key.
        /// </summary>
        public static string DeleteRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string resultText = "";
            try
            {
                ToolsHelper.RegisterInfo.Register register = new ToolsHelper.RegisterInfo.Register(RegisterPath, RegDomain.LocalMachine);
                if (register.IsSubKeyExist() && register.IsRegeditKeyExist(KeyName))
                {
                    object deleteResult = register.DeleteRegeditKey(KeyName);
                    resultText = (deleteResult != null) ? deleteResult.ToString() : "";
                }
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Delete Register LocalMachine Exception:" + exception.Message);
                LogMessager.WriteInfo("Delete Path:" + RegisterPath);
                LogMessager.WriteInfo("Delete Key Name:" + KeyName);
            }
            return resultText;
        }
        /// <summary>
        /// Returns true for a null device, for a non-iOS device, or for an iOS version whose major
        /// part is below 5. Returns false for iOS with an empty version or a major of 5 or more.
        /// Example: "4.3.5" gives major 4 and returns true. The version text must be something
        /// System.Version can parse, with at least major and minor.
        /// </summary>
        public static bool CheckIos5below(global::SyncLibrary.IPod ipod)
        {
            if (ipod == null)
            {
                return true;
            }
            if (ipod.DeviceInfo.IsIosDevice)
            {
                if (!string.IsNullOrEmpty(ipod.DeviceInfo.Version))
                {
                    Version version = new Version(ipod.DeviceInfo.Version);
                    if (version.Major < 5)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Black glow with ShadowDepth 0, so the shadow spreads evenly around the element instead
        /// of being offset. The activated state gets a larger, darker blur: 6 at 0.8 against 4 at
        /// 0.6.
        /// </summary>
        public static DropShadowEffect CreateDropShadowEffect(bool isActivated)
        {
            DropShadowEffect effect = new DropShadowEffect
            {
                Color = System.Windows.Media.Colors.Black
            };
            if (isActivated)
            {
                effect.BlurRadius = 6.0;
                effect.Opacity = 0.8;
            }
            else
            {
                effect.BlurRadius = 4.0;
                effect.Opacity = 0.6;
            }
            effect.ShadowDepth = 0.0;
            return effect;
        }
        /// <summary>
        /// Shows a folder picker and returns SelectedPath, or "" when it is empty. The dialog
        /// result itself is not checked.
        /// </summary>
        public static string folderDialog()
        {
            string selectedPath = "";
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                selectedPath = dialog.SelectedPath;
            }
            return selectedPath;
        }
        /// <summary>
        /// Same as the parameterless overload, with a caption set on the dialog.
        /// </summary>
        public static string folderDialog(string description)
        {
            string selectedPath = "";
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = description;
            dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                selectedPath = dialog.SelectedPath;
            }
            return selectedPath;
        }
        /// <summary>
        /// Single-file picker. Returns the chosen path only when the user confirms with OK,
        /// otherwise "". An empty or null filter leaves the dialog's default filter in place; the
        /// filter uses the "Label|patterns|Label|patterns" form built by the helpers below.
        /// </summary>
        public static string FileChooseDialog(string filter)
        {
            string fileName = "";
            OpenFileDialog dialog = new OpenFileDialog();
            if (!string.IsNullOrEmpty(filter))
            {
                dialog.Filter = filter;
            }
            dialog.Multiselect = false;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                fileName = dialog.FileName;
            }
            return fileName;
        }
        /// <summary>
        /// Multi-file picker. Multi-selection is switched on, every chosen path is returned, and
        /// the result is null rather than an empty array when the dialog is not confirmed with OK.
        /// </summary>
        public static string[] FileChooseDialog(string filter, bool canMultiSelect)
        {
            List<string> list = new List<string>();
            OpenFileDialog dialog = new OpenFileDialog();
            if (!string.IsNullOrEmpty(filter))
            {
                dialog.Filter = filter;
            }
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.FileNames;
            }
            return null;
        }
        /// <summary>
        /// Builds a WinForms filter string from "Label (patterns)|patterns" pairs joined by "|".
        /// The first entry, All Supported Format, depends on the flags. With video it is a broad
        /// list of audio, video, book, image and app types. Without video on iOS it covers audio,
        /// books, images and apps. Without video on other devices it covers audio only. Then come
        /// Audio, Video only with video support, and Image, Books and Apps only for iOS. All Files
        /// always closes the list.
        /// </summary>
        public static string getAddContentFilter(bool isSupportVideo, bool isIOSDevice = true)
        {
            string allSupportedPatterns = "";
            string videoPatterns = "";
            string audioPatterns = "*.mp3;*.m4a;*.m4b;*.m4r;*.wma;*.wav;*.rm;*.mdi;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;";
            StringBuilder filter = new StringBuilder();
            if (isSupportVideo)
            {
                // Example, both flags false: the output is "All Supported Format
                // (audio)|audio|Audio Files (audio)|audio|All Files (*.*)|*.*", where audio is the
                // audio pattern list.
                allSupportedPatterns = "*.mp3;*.m4a;*.m4b;*.m4r;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wma;*.wav;*.rm;*.mdi;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                filter.Append(string.Format("All Supported Format ({0})|{1}", allSupportedPatterns, allSupportedPatterns));
            }
            else
            {
                if (isIOSDevice)
                {
                    allSupportedPatterns = "*.mp3;*.m4a;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;*.m4b;*.m4r;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wma;*.wav;*.rm;*.mdi;";
                }
                else
                {
                    allSupportedPatterns = "*.mp3;*.m4a;*.m4b;*.m4r;*.wma;*.wav;*.rm;*.mdi;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;";
                }
                filter.Append(string.Format("All Supported Format ({0})|{1}", allSupportedPatterns, allSupportedPatterns));
            }
            filter.Append(string.Format("|Audio Files ({0})|{1}", audioPatterns, audioPatterns));
            if (isSupportVideo)
            {
                videoPatterns = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                filter.Append(string.Format("|Video Files ({0})|{1}", videoPatterns, videoPatterns));
            }
            if (isIOSDevice)
            {
                string bookPatterns = "*.epub;*.pdf;";
                // The image list is assigned twice with the same value. Duplicate patterns such as
                // *.gif do not change which files the dialog shows.
                string imagePatterns = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                imagePatterns = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                filter.Append(string.Format("|Image Files ({0})|{1}", imagePatterns, imagePatterns));
                filter.Append(string.Format("|Books ({0})|{1}", bookPatterns, bookPatterns));
                string appPatterns = "*.ipa;*.pxl;";
                filter.Append(string.Format("|Apps ({0})|{1}", appPatterns, appPatterns));
            }
            filter.Append("|All Files (*.*)|*.*");
            return filter.ToString();
        }
        /// <summary>
        /// Fixed filter for Android targets in the order All Supported, Audio, Video, Image,
        /// Document, Contacts and Apps. Unlike getAddContentFilter it has no All Files entry, so
        /// the dialog cannot show other file types.
        /// </summary>
        public static string getAndroidAddContentFilter()
        {
            string allSupportedPatterns = "";
            string videoPatterns = "*.mp4;*.m4v;*.mov;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
            string audioPatterns = "*.mp3;*.m4a;*.m4b;*.wav;*.wma;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;";
            StringBuilder filter = new StringBuilder();
            allSupportedPatterns = "*.mp3;*.m4a;*.m4b;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.doc;*.docx;*.xlsx;*.ppt;*.pptx;*.txt;*.png;*.jpg;*.gif;*.jpeg;*.bmp;*.apk;*.wma;*.wav;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;*.vcf;";
            filter.Append(string.Format("All Supported Format ({0})|{1}", allSupportedPatterns, allSupportedPatterns));
            filter.Append(string.Format("|Audio Files ({0})|{1}", audioPatterns, audioPatterns));
            filter.Append(string.Format("|Video Files ({0})|{1}", videoPatterns, videoPatterns));
            string documentPatterns = "*.epub;*.pdf;*.doc;*.docx;*.xlsx;*.ppt;*.pptx;*.txt;";
            string contactPatterns = "*.vcf;";
            string imagePatterns = "*.png;*.jpg;*.gif;*.jpeg;*.bmp;";
            imagePatterns = "*.png;*.jpg;*.gif;*.jpeg;*.bmp;";
            filter.Append(string.Format("|Image Files ({0})|{1}", imagePatterns, imagePatterns));
            filter.Append(string.Format("|Document ({0})|{1}", documentPatterns, documentPatterns));
            filter.Append(string.Format("|Contacts ({0})|{1}", contactPatterns, contactPatterns));
            string appPatterns = "*.apk;";
            filter.Append(string.Format("|Apps ({0})|{1}", appPatterns, appPatterns));
            return filter.ToString();
        }
        /// <summary>
        /// One-entry filter limited to JPEG images and contact files (vcf, csv).
        /// </summary>
        public static string getAddToiCloudFilter()
        {
            StringBuilder filter = new StringBuilder();
            string patterns = "*.jpg;*.jpeg;*.vcf;*.csv;";
            filter.Append(string.Format("Files ({0})|{1}", patterns, patterns));
            return filter.ToString();
        }
        /// <summary>
        /// Extension method: maps the category to a node, then passes the node's enum name, for
        /// example "Music", to CommonTools.GetSupportFilterFile. The patterns are wrapped as "Media
        /// Files(p)|p". An empty pattern list stays "", so callers can tell there is no filter, and
        /// FileChooseDialog then keeps its default.
        /// </summary>
        public static string GetMediaFilter(this MenuItemCategory itemCategory, bool isSupportVideo = false)
        {
            global::SyncLibrary.CommonEnum.Nodes node = ConvertNodesEnumByName(itemCategory);
            string filter = ToolsHelper.Tool.CommonTools.GetSupportFilterFile(node.ToString(), isSupportVideo);
            string label = "Media Files";
            if (!string.IsNullOrEmpty(filter))
            {
                filter = string.Format("{0}({1})|{2}", label, filter, filter);
            }
            return filter;
        }
        public static string GetAndroidAddDataFilter(MenuItemCategory itemCategory)
        {
            global::SyncLibrary.CommonEnum.Nodes nodes = ConvertNodesEnumByName(itemCategory);
            return "";
        }
        /// <summary>
        /// Returns the major component of a version string through
        /// CommonTools.ConverStringToVersion, or 0 if the conversion throws.
        /// </summary>
        private static int CheckLowDevice(string version)
        {
            int major = 0;
            try
            {
                major = ToolsHelper.Tool.CommonTools.ConverStringToVersion(version).Major;
            }
            catch
            {
                major = 0;
            }
            return major;
        }
        /// <summary>
        /// Shows a modal confirmation built from a ConfirmViewModel and returns its ConfirmResult
        /// after the dialog closes. Invoke is synchronous, so the result is read only after
        /// ShowDialog returns. The nested Invoke inside OpenTipsWindow runs inline because it is
        /// already on the dispatcher thread. If an owned window already carries windowtag, nothing
        /// is shown and the model's initial result is returned. Without a WPF application the
        /// answer is false.
        /// </summary>
        public static bool OpenConfirmWindow(string message, ButtonType buttonType = ButtonType.Ok, bool isStop = false, string windowtag = "", ImageType imageType = ImageType.Alert)
        {
            bool confirmResult = false;
            if (System.Windows.Application.Current == null)
            {
                return false;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                ProgramCaches caches = ProgramCaches.getInstence();
                ConfirmViewModel model = new ConfirmViewModel(message, buttonType, imageType, isStop);
                ConfirmWindow window = new ConfirmWindow(buttonType)
                {
                    DataContext = model
                };
                OpenTipsWindow(window, windowtag);
                confirmResult = model.ConfirmResult;
            });
            return confirmResult;
        }
        /// <summary>
        /// Opens the sync help dialog modally, centered on the main window, and blocks the caller
        /// until it closes. Does nothing when no WPF application exists.
        /// </summary>
        public static void OpenSyncHelpWindow()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(delegate{
                ProgramCaches caches = ProgramCaches.getInstence();
                Window window = new SyncHelpWindow();
                window.Owner = caches.MainWindowObject;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            });
        }
        /// <summary>
        /// Modal dialog that shows a message with a link, centered on the main window and owned by
        /// it.
        /// </summary>
        public static void OpenLinkConfirmWindow(string message, string linkURL)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(delegate{
                ProgramCaches caches = ProgramCaches.getInstence();
                Window window = new LinkConfirmWindow(message, linkURL);
                window.Owner = caches.MainWindowObject;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            });
        }
        public static void OpeniCloudWindow(AndroidTransfer.Model.MenuItemModel menuItem)
        {
        }
        /// <summary>
        /// The view model is filled through InitResultDataInfo before the window is created, so
        /// bindings see the data on first render. ResultWindow is wrapped in an OwnerLayeredWindow,
        /// which is the window actually shown.
        /// </summary>
        public static void OpenResultWindow()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(delegate{
                AndroidTransfer.ViewModel.WindowViewModel.ResultViewModel viewModel = new AndroidTransfer.ViewModel.WindowViewModel.ResultViewModel();
                viewModel.InitResultDataInfo();
                AndroidTransfer.View.WindowView.OwnerLayeredWindow window = new AndroidTransfer.View.WindowView.OwnerLayeredWindow(new AndroidTransfer.View.WindowView.ResultWindow()
                {
                    DataContext = viewModel
                });
                // The owner is set only when a main window exists. CenterOwner is still requested
                // either way.
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    window.Owner = ProgramCaches.getInstence().MainWindowObject;
                }
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            });
        }
        /// <summary>
        /// Launches BugReport.exe from the base directory with the report settings serialized as
        /// JSON. Nothing happens when the executable is absent. With isResatrt set, the JSON also
        /// carries the current process id.
        /// </summary>
        public static void OpenSendLogWindow(bool isResatrt = false)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BugReport.exe");
            if (File.Exists(fileName))
            {
                ProcessStartInfo psi = new ProcessStartInfo(fileName);
                string arguments = CreateBugReportArgument(isResatrt);
                // Double quotes would be read as argument delimiters on the Windows command line,
                // so each one is replaced by "||" before the JSON is passed as a single argument
                // string.
                arguments = arguments.Replace("\"", "||");
                if (!string.IsNullOrEmpty(arguments))
                {
                    psi.Arguments = arguments;
                    Process.Start(psi);
                }
            }
        }
        /// <summary>
        /// Fills the ReportModel read by the bug reporter: the logo as PNG bytes, product name,
        /// culture, zip name, and no screen capture. It lists two folders whose ErrorLog entries
        /// are collected. One is the app data path itself; the other is an UpdateHelper folder
        /// beside it. Example: "...\Roaming\Prog" adds "...\Roaming\UpdateHelper".
        /// </summary>
        private static string CreateBugReportArgument(bool isRestart)
        {
            ReportModel model = new ReportModel();
            BitmapSource resourceValue = (BitmapSource)LanguageResManager.GetImageSourceValue("CommonWindowLogoImg");
            model.IconPath = ImageSourceToByte(resourceValue);
            model.ProductName = LanguageResManager.GetResourceValue("Product_Name_compny");
            model.Language = LanguageResManager.Culture;
            model.LogZipName = "LogZip";
            model.IsScreenCapture = false;
            if (isRestart)
            {
                // The process id is included only for a restart request, so the reporter knows
                // which running process is meant.
                model.ProcessId = Process.GetCurrentProcess().Id;
            }
            model.ContainFolderList = new List<ContainFolderModel>();
            string folderPath = ToolsHelper.Tool.Tools.GetAPPDATAPath();
            ContainFolderModel item = new ContainFolderModel
            {
                ParentFolderPath = folderPath,
                ChildFileName = new List<string> { "ErrorLog" }
            };
            model.ContainFolderList.Add(item);
            DirectoryInfo info = new DirectoryInfo(folderPath);
            item = new ContainFolderModel
            {
                ParentFolderPath = Path.Combine(info.Parent.FullName, "UpdateHelper"),
                ChildFileName = new List<string> { "ErrorLog" }
            };
            model.ContainFolderList.Add(item);
            return JsonSerializer.Stringify(model);
        }
        /// <summary>
        /// Converts a WPF bitmap to PNG bytes by copying its pixels into a GDI+ bitmap. The
        /// destination uses 4 bytes per pixel, so the source is expected to be 32 bits per pixel.
        /// Format32bppRgb keeps no alpha, so any transparency is lost.
        /// </summary>
        private static byte[] ImageSourceToByte(BitmapSource image)
        {
            byte[] buffer = null;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image.PixelWidth, image.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                // Int32Rect.Empty copies the whole image. The buffer size of Height × Stride
                // matches the locked GDI+ data exactly.
                image.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
                bitmap.UnlockBits(bitmapData);
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    // The stream is rewound before reading; otherwise Read would start at the end
                    // and return nothing.
                    stream.Position = 0L;
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, (int)stream.Length);
                }
            }
            return buffer;
        }
        /// <summary>
        /// Resolves the roaming AppData folder, first through Environment and then through the
        /// current user's Shell Folders registry entry. It appends three backup subfolders and
        /// creates them if missing. Returns null only when no base folder can be found. Errors from
        /// creating the folders are not caught.
        /// </summary>
        public static string GetBackupFolderPath()
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + exception.Message);
                path = "";
            }
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    Register register = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", RegDomain.CurrentUser);
                    if (register.IsSubKeyExist())
                    {
                        path = register.ReadRegeditKey("AppData").ToString();
                    }
                }
                catch (Exception exception2)
                {
                    LogMessager.WriteInfo("Register FolderPath Error," + exception2.Message);
                    path = "";
                }
            }
            if (!string.IsNullOrEmpty(path))
            {
                string backupPath = Path.Combine(path, "Apple Computer");
                backupPath = Path.Combine(backupPath, "MobileSync");
                backupPath = Path.Combine(backupPath, "Backup");
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
                return backupPath;
            }
            return null;
        }
        /// <summary>
        /// Returns the "Media Download" folder under the app data path and creates it on first use.
        /// Returns null when the app data path is empty.
        /// </summary>
        public static string GetMediaDownLoadCacheFolder()
        {
            string appDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            if (!string.IsNullOrEmpty(appDataPath))
            {
                appDataPath = Path.Combine(appDataPath, "Media Download");
            }
            if (!string.IsNullOrEmpty(appDataPath))
            {
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
                return appDataPath;
            }
            return null;
        }
        public static string GetDownLoadTempPath()
        {
            string downloadsPath = ToolsHelper.Tool.CommonTools.GetApplicationDataPath();
            downloadsPath = downloadsPath.Substring(0, downloadsPath.IndexOf("AppData"));
            downloadsPath = Path.Combine(downloadsPath, "Downloads");
            if (!string.IsNullOrEmpty(downloadsPath))
            {
                return downloadsPath;
            }
            return null;
        }
        /// <summary>
        /// Converts seconds since 2001-01-01 to a DateTime. With timeOffset 0 the value is taken as
        /// UTC and converted to local time. Otherwise the offset in seconds is added and no
        /// time-zone conversion happens. Example: 0 with offset 28800 gives 2001-01-01 08:00. If
        /// adding seconds overflows, as with a millisecond value such as 6e11, the catch
        /// reinterprets it as milliseconds, giving about 2020.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timestamp, long timeOffset)
        {
            DateTime time = new DateTime(2001, 1, 1, 0, 0, 0);
            try
            {
                if (timeOffset != 0L)
                {
                    return time.AddSeconds(timestamp + ((double)timeOffset));
                }
                return time.AddSeconds(timestamp).ToLocalTime();
            }
            catch (Exception)
            {
                return time.AddMilliseconds(timestamp).ToLocalTime();
            }
        }
        /// <summary>
        /// Same rules as the 2001 version, counted from 1970-01-01. The offset path returns the
        /// shifted time without local conversion, and an overflow falls back to reading the value
        /// as milliseconds.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(double timestamp, long timeOffset)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime dateTime;
            try
            {
                if (timeOffset == 0L)
                {
                    dateTime = epoch.AddSeconds(timestamp);
                    dateTime = dateTime.ToLocalTime();
                }
                else
                {
                    dateTime = epoch.AddSeconds(timestamp + timeOffset);
                }
            }
            catch (Exception)
            {
                dateTime = epoch.AddMilliseconds(timestamp).ToLocalTime();
            }
            return dateTime;
        }
        /// <summary>
        /// Integer-valued overload for seconds since 1970, picked for long and int arguments
        /// instead of the double overload. The value 3130000000 and any conversion failure both
        /// return the fixed 1970-01-01 08:00.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(long times, long timeOffset = 0)
        {
            if (times != 3130000000L)
            {
                try
                {
                    if (timeOffset == 0L)
                    {
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
                        DateTime time2 = time.AddSeconds(times);
                        return time2.ToLocalTime();
                    }
                    DateTime time3 = new DateTime(1970, 1, 1, 0, 0, 0);
                    return time3.AddSeconds(times + timeOffset);
                }
                catch (Exception)
                {
                    return new DateTime(1970, 1, 1, 8, 0, 0);
                }
            }
            return new DateTime(1970, 1, 1, 8, 0, 0);
        }
        /// <summary>
        /// Formats a duration or date for display depending on the parameter and the runtime type
        /// of value. A parameter containing "voice" uses Helpers.FormatTime. Any other non-empty
        /// parameter gives "". With no parameter, uint and long go to Helpers.GetTimeString. A
        /// decimal is read as seconds since 2001 (0x7d1) and printed in local time as "yyyy-MM-dd
        /// HH:mm:ss". Other types give "".
        /// </summary>
        public static string GetTimeLength(object value, object parameter)
        {
            string timeString = "";
            if ((parameter != null) && !string.IsNullOrEmpty(parameter.ToString()))
            {
                if (parameter.ToString().Contains("voice"))
                {
                    timeString = Helpers.FormatTime(value);
                }
            }
            else
            {
                try
                {
                    if (value is uint)
                    {
                        timeString = Helpers.GetTimeString(uint.Parse(value.ToString()));
                        return timeString;
                    }
                    if (value is uint)
                    {
                        timeString = Helpers.GetTimeString(long.Parse(value.ToString()));
                        return timeString;
                    }
                    if (value is long)
                    {
                        timeString = Helpers.GetTimeString((long)value);
                        return timeString;
                    }
                    if (value is decimal)
                    {
                        try
                        {
                            DateTime dt = new DateTime(0x7d1, 1, 1, 0, 0, 0).AddSeconds((double)(decimal)value).ToLocalTime();
                            timeString = dt.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch (Exception exception)
                        {
                            // A decimal outside the DateTime range is only logged, and the method
                            // returns "" for it.
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), LogMessager.LogMessageType.Info);
                        }
                    }
                    return timeString;
                }
                catch
                {
                    // A parse or formatting failure in the typed branches shows as "00:00".
                    timeString = "00:00";
                }
            }
            return timeString;
        }
        /// <summary>
        /// Chooses a label by elapsed seconds since convertTime, not by calendar day. Under 24
        /// hours it shows the time; under 48 hours the localized "yesterday"; under 7 days the
        /// weekday name; otherwise the short date. Example: an item 23 hours old from the previous
        /// evening still shows its time. Future times give a negative age and also show the time.
        /// DayOfWeek.ToString gives the English enum name.
        /// </summary>
        public static string ConvertDateTimeToDateText(DateTime convertTime)
        {
            DateTime now = DateTime.Now;
            double totalSeconds = new TimeSpan(now.Ticks - convertTime.Ticks).TotalSeconds;
            string timeText = "";
            if (totalSeconds < 86400.0)
            {
                timeText = convertTime.ToLongTimeString();
            }
            else if (totalSeconds < 172800.0)
            {
                timeText = LanguageResManager.GetResourceValue("MSG_Date_Yesterday");
            }
            else if (totalSeconds < 604800.0)
            {
                timeText = convertTime.DayOfWeek.ToString();
            }
            else
            {
                timeText = convertTime.ToShortDateString();
            }
            return timeText;
        }
        /// <summary>
        /// Same age thresholds as ConvertDateTimeToDateText, with a time part added. Example: 30
        /// hours ago at 9:05 gives "Yesterday 09:05", using the localized yesterday text.
        /// </summary>
        public static string ConvertDateTimeToDateDetailedText(DateTime convertTime)
        {
            DateTime now = DateTime.Now;
            double totalSeconds = new TimeSpan(now.Ticks - convertTime.Ticks).TotalSeconds;
            string timeText = "";
            if (totalSeconds < 86400.0)
            {
                timeText = LanguageResManager.GetResourceValue("MSG_Date_Today") + " " + convertTime.ToLongTimeString();
            }
            else if (totalSeconds < 172800.0)
            {
                timeText = LanguageResManager.GetResourceValue("MSG_Date_Yesterday") + " " + ConvertTimeToString(convertTime.Hour) + ":" + ConvertTimeToString(convertTime.Minute);
            }
            else if (totalSeconds < 604800.0)
            {
                timeText = convertTime.DayOfWeek.ToString() + " " + ConvertTimeToString(convertTime.Hour) + ":" + ConvertTimeToString(convertTime.Minute);
            }
            else
            {
                timeText = convertTime.ToShortDateString() + ", " + ConvertTimeToString(convertTime.Hour) + ":" + ConvertTimeToString(convertTime.Minute);
            }
            return timeText;
        }
        /// <summary>
        /// Zero-pads hour and minute values to two digits: 7 gives "07" and 12 stays "12".
        /// </summary>
        private static string ConvertTimeToString(int value)
        {
            if (value < 10)
            {
                return ("0" + value);
            }
            return value.ToString();
        }
        /// <summary>
        /// Splits fileType on ';' and searches choosedFolder and all subfolders once per pattern.
        /// Folders whose names match are returned as well as files, because GetFileSystemEntries is
        /// used. An entry matching two patterns appears twice. Returns null for an empty folder
        /// path or an empty type list.
        /// </summary>
        public static string[] GetFolderFiles(string choosedFolder, string fileType)
        {
            if (string.IsNullOrEmpty(choosedFolder))
            {
                return null;
            }
            List<string> matchedEntries = new List<string>();
            if (!string.IsNullOrEmpty(fileType))
            {
                string[] patterns = fileType.Split(new char[] { ';' });
                foreach (string pattern in patterns)
                {
                    matchedEntries.AddRange(Directory.GetFileSystemEntries(choosedFolder, pattern, SearchOption.AllDirectories));
                }
            }
            else
            {
                return null;
            }
            return matchedEntries.ToArray();
        }
        /// <summary>
        /// Finds the first free numbered name "fileName-N" in FolderPath, counting from 1, and
        /// never returns the name without a number. Example: with song-1.mp3 present, ("C:\out",
        /// "song", "mp3") returns "C:\out\song-2.mp3". A missing leading dot is added to the
        /// extension. Only files are checked, so a folder with the same name does not count as
        /// taken.
        /// </summary>
        public static string GetNewFileName(string FolderPath, string fileName, string fileExtension)
        {
            if (!string.IsNullOrEmpty(fileExtension) && !fileExtension.StartsWith("."))
            {
                fileExtension = "." + fileExtension;
            }
            string numberedName = "";
            string path = "";
            int suffixNumber = 1;
            while (true)
            {
                numberedName = fileName + "-" + suffixNumber;
                if (fileExtension == null)
                {
                    path = Path.Combine(FolderPath, numberedName);
                }
                else
                {
                    path = Path.Combine(FolderPath, numberedName + fileExtension);
                }
                if (!File.Exists(path))
                {
                    break;
                }
                suffixNumber++;
            }
            return path;
        }
        /// <summary>
        /// Splits a second count into hours, minutes and seconds, each padded to two digits. Hours
        /// appear only when non-zero, and minutes always appear. Example: 3725 gives 62 minutes,
        /// then 1 hour and 2 minutes, with 5 seconds left, so "01:02:05". 45 gives "00:45". In the
        /// custom format "00:" the colon is a literal, so 1 prints "01:".
        /// </summary>
        public static string GetTimeString(long seconds)
        {
            int minutes = (int)(seconds / 60L);
            int hours = minutes / 60;
            minutes -= hours * 60;
            seconds = (seconds - (minutes * 60)) - (hours * 3600);
            string timeString = "";
            if (hours != 0)
            {
                timeString = timeString + hours.ToString("00:");
            }
            if (minutes != 0)
            {
                timeString = timeString + minutes.ToString("00:");
            }
            if (minutes == 0)
            {
                timeString = timeString + "00:";
            }
            return (timeString + seconds.ToString("00"));
        }
        /// <summary>
        /// Reads Manifest.plist in the backup folder and sets the ref flags only when the matching
        /// key is present. A BackupKeyBag entry sets IsModel4 to true, and IsEncrypted is copied
        /// when present and non-null. Otherwise the caller's values stay as they were, so callers
        /// must start both at false.
        /// </summary>
        public static void GetIsEncryptedBackup(string BackupPath, ref bool IsModel4, ref bool IsEncrypted)
        {
            if (!string.IsNullOrEmpty(BackupPath))
            {
                Dictionary<string, object> infoDic = GetInfoDic(BackupPath);
                if ((infoDic != null) && (infoDic.Count > 0))
                {
                    if (infoDic.ContainsKey("BackupKeyBag"))
                    {
                        IsModel4 = true;
                    }
                    if (infoDic.ContainsKey("IsEncrypted") && (infoDic["IsEncrypted"] != null))
                    {
                        IsEncrypted = Convert.ToBoolean(infoDic["IsEncrypted"]);
                    }
                }
            }
        }
        /// <summary>
        /// Loads Manifest.plist from dirPath as a key/value dictionary. Returns null when the path
        /// is empty, the file is missing, or the file cannot be read or is not a top-level
        /// dictionary; the failed cast is inside the try and is also caught and logged.
        /// </summary>
        public static Dictionary<string, object> GetInfoDic(string dirPath)
        {
            Dictionary<string, object> manifestInfo = null;
            if (!string.IsNullOrEmpty(dirPath))
            {
                string manifestPath = Path.Combine(dirPath, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    try
                    {
                        manifestInfo = (Dictionary<string, object>)PListReadWrite.readPlist(manifestPath);
                    }
                    catch (Exception exception)
                    {
                        manifestInfo = null;
                        LogMessager.WriteInfo("Read Manifest.plist exception:" + exception.Message);
                    }
                }
            }
            return manifestInfo;
        }
        /// <summary>
        /// Returns the media folder reported by UtilTool, or "" when the lookup throws.
        /// </summary>
        public static string ExportDefaultiTunesPath()
        {
            string iTunesMediaFolder = "";
            try
            {
                iTunesMediaFolder = UtilTool.GetiTunesMediaFolder();
            }
            catch (Exception)
            {
                iTunesMediaFolder = "";
                LogMessager.WriteInfo("Get Export iTunes Path Is Error.");
            }
            return iTunesMediaFolder;
        }
        /// <summary>
        /// Empties FolderPath recursively but keeps the folder itself. Failures deleting a file or
        /// a subfolder are swallowed without logging. A locked file therefore leaves its subfolder
        /// behind, because the non-recursive Directory.Delete fails on a folder that is not empty.
        /// Errors from listing files or folders are not caught.
        /// </summary>
        public static void DeleteFolderFiles(string FolderPath)
        {
            if (Directory.Exists(FolderPath))
            {
                string[] files = Directory.GetFiles(FolderPath);
                if ((files != null) && (files.Length != 0))
                {
                    foreach (string file in files)
                    {
                        if (File.Exists(file))
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                string[] directories = Directory.GetDirectories(FolderPath);
                if ((directories != null) && (directories.Length != 0))
                {
                    foreach (string directory in directories)
                    {
                        DeleteFolderFiles(directory);
                        try
                        {
                            Directory.Delete(directory);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes deleteDirectory and everything under it, depth-first. Each entry that is not an
        /// existing file is treated as a folder and recursed into. Every failure is logged and
        /// skipped. The final non-recursive Delete then fails, and is logged, if anything
        /// underneath could not be removed. A path that does not exist is ignored.
        /// </summary>
        public static void DeleteFolder(string deleteDirectory)
        {
            if (Directory.Exists(deleteDirectory))
            {
                string[] fileSystemEntries = null;
                try
                {
                    fileSystemEntries = Directory.GetFileSystemEntries(deleteDirectory);
                }
                catch (Exception exception)
                {
                    fileSystemEntries = null;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), LogMessager.LogMessageType.Info);
                }
                if ((fileSystemEntries != null) && (fileSystemEntries.Length != 0))
                {
                    foreach (string entry in fileSystemEntries)
                    {
                        if (File.Exists(entry))
                        {
                            try
                            {
                                File.Delete(entry);
                            }
                            catch (Exception exception2)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception2.StackTrace, exception2.Message), LogMessager.LogMessageType.Info);
                            }
                        }
                        else
                        {
                            DeleteFolder(entry);
                        }
                    }
                }
                try
                {
                    Directory.Delete(deleteDirectory);
                }
                catch (Exception exception3)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception3.StackTrace, exception3.Message), LogMessager.LogMessageType.Info);
                }
            }
        }
        /// <summary>
        /// Opens the URL with the shell "open" verb and show mode 5. ShellExecute reports failure
        /// through its return value, which is not read, so the Process.Start fallback runs only
        /// when the call itself throws.
        /// </summary>
        public static void OpenWebPage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    ShellExecute(IntPtr.Zero, "open", url, null, null, 5);
                }
                catch (Exception)
                {
                    Process.Start(url);
                }
            }
        }
        /// <summary>
        /// Launches the installer at Path with parms, parented to winIntPtr and shown without
        /// activation (4). If the call throws, the fallback starts Path with no parameters.
        /// </summary>
        public static void Open_DriverInstall(IntPtr winIntPtr, string Path, string parms)
        {
            try
            {
                ShellExecute(winIntPtr, "open", Path, parms, null, 4);
            }
            catch (Exception exception)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), LogMessager.LogMessageType.Info);
                Process.Start(Path);
            }
        }
        /// <summary>
        /// Creates or truncates an empty file and marks it hidden while the creating stream is
        /// still open. Setting Attributes replaces all existing attributes with Hidden alone. Only
        /// IOException is caught; other errors, such as access denied, reach the caller.
        /// </summary>
        public static void CreateDragItemTempFile(string dragItemTempFileName)
        {
            try
            {
                using (new FileStream(dragItemTempFileName, FileMode.Create))
                {
                    FileInfo info = new FileInfo(dragItemTempFileName)
                    {
                        Attributes = System.IO.FileAttributes.Hidden
                    };
                }
            }
            catch (IOException)
            {
                LogMessager.WriteInfo("Drag Drop error");
            }
        }
        /// <summary>
        /// Tells the shell that file associations changed, with no specific item, so Explorer
        /// refreshes icons and associations.
        /// </summary>
        public static void RefreshDeskTop()
        {
            SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Keeps the files whose extension occurs anywhere in the filter text, ignoring case.
        /// Example: "a.MP3" is kept when the filter contains "*.mp3". Files without an extension
        /// are dropped. Because the match is a substring test, a short extension such as ".mp" also
        /// passes against "*.mp3". Null arguments throw.
        /// </summary>
        public static string[] FilterLegalImportFiles(string[] importFiles, string filter)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < importFiles.Length; i++)
            {
                string extension = Path.GetExtension(importFiles[i]);
                if (!string.IsNullOrEmpty(extension) && filter.ToLower().Contains(extension.ToLower()))
                {
                    list.Add(importFiles[i]);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Shows window modally on the UI thread, owned by and centered on the main window, or
        /// centered on screen when there is none. A window that is already loaded is ignored. A
        /// non-empty tag is stamped on the window, and showing is skipped if any window owned by
        /// the main window already has exactly that tag. This prevents duplicate tagged dialogs.
        /// </summary>
        public static void OpenTipsWindow(Window window, string tag = "")
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    if ((window != null) && !window.IsLoaded)
                    {
                        bool canShow = true;
                        if (!string.IsNullOrEmpty(tag))
                        {
                            window.Tag = tag;
                            Window mainWindowObject = ProgramCaches.getInstence().MainWindowObject;
                            if (mainWindowObject != null)
                            {
                                foreach (object owned in mainWindowObject.OwnedWindows)
                                {
                                    Window ownedWindow = owned as Window;
                                    string ownedTag = ownedWindow?.Tag?.ToString();
                                    // Matching here is exact equality, while CloseChildWindow uses
                                    // a substring test.
                                    if (!string.IsNullOrEmpty(ownedTag) && (tag == ownedTag))
                                    {
                                        canShow = false;
                                        break;
                                    }
                                }
                            }
                        }
                        // Owner and start position are set even when the window will not be shown
                        // because of a duplicate tag.
                        if (ProgramCaches.getInstence().MainWindowObject != null)
                        {
                            window.Owner = ProgramCaches.getInstence().MainWindowObject;
                            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        else
                        {
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        if (canShow)
                        {
                            window.ShowDialog();
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Closes every window owned by the main window whose tag contains the given text, and
        /// returns true if at least one was closed. Because this is a substring test, closing
        /// "Confirm" also closes a window tagged "ConfirmDelete". An empty tag or a missing WPF
        /// application returns false without touching any window.
        /// </summary>
        public static bool CloseChildWindow(string tag)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(tag))
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(delegate
                    {
                        Window mainWindowObject = ProgramCaches.getInstence().MainWindowObject;
                        if (mainWindowObject != null)
                        {
                            foreach (object owned in mainWindowObject.OwnedWindows)
                            {
                                Window ownedWindow = owned as Window;
                                string ownedTag = ownedWindow?.Tag?.ToString();
                                if (!string.IsNullOrEmpty(ownedTag) && ownedTag.Contains(tag))
                                {
                                    ownedWindow?.Close();
                                    result = true;
                                }
                            }
                        }
                    });
                    // Dispatcher.Invoke is synchronous, so result already reflects the closes when
                    // it is returned here.
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Shell change-event codes passed as the first argument of SHChangeNotify. Each is a
        /// distinct bit so events can be combined, and SHCNE_ALLEVENTS sets every bit up to
        /// int.MaxValue.
        /// </summary>
        [Flags]
        public enum HChangeNotifyEventID
        {
            SHCNE_ALLEVENTS = 2147483647,
            SHCNE_ASSOCCHANGED = 134217728,
            SHCNE_ATTRIBUTES = 2048,
            SHCNE_CREATE = 2,
            SHCNE_DELETE = 4,
            SHCNE_DRIVEADD = 256,
            SHCNE_DRIVEADDGUI = 65536,
            SHCNE_DRIVEREMOVED = 128,
            SHCNE_EXTENDED_EVENT = 67108864,
            SHCNE_FREESPACE = 262144,
            SHCNE_MEDIAINSERTED = 32,
            SHCNE_MEDIAREMOVED = 64,
            SHCNE_MKDIR = 8,
            SHCNE_NETSHARE = 512,
            SHCNE_NETUNSHARE = 1024,
            SHCNE_RENAMEFOLDER = 131072,
            SHCNE_RENAMEITEM = 1,
            SHCNE_RMDIR = 16,
            SHCNE_SERVERDISCONNECT = 16384,
            SHCNE_UPDATEDIR = 4096,
            SHCNE_UPDATEIMAGE = 32768
        }

        /// <summary>
        /// Describes what the two item pointers of SHChangeNotify contain. The low values 0 to 6
        /// are item-type codes rather than separate bits; the flush values are real bits that can
        /// be added to them.
        /// </summary>
        [Flags]
        public enum HChangeNotifyFlags
        {
            SHCNF_DWORD = 3,
            SHCNF_IDLIST = 0,
            SHCNF_PATHA = 1,
            SHCNF_PATHW = 5,
            SHCNF_PRINTERA = 2,
            SHCNF_PRINTERW = 6,
            SHCNF_FLUSH = 4096,
            SHCNF_FLUSHNOWAIT = 8192
        }

        /// <summary>
        /// Names for the show-mode numbers passed to ShellExecute. Several are aliases with the
        /// same value, for example SW_NORMAL and SW_SHOWNORMAL are both 1. The calls above pass the
        /// raw numbers 4 and 5, not these names.
        /// </summary>
        private enum ShowWindowCommands
        {
            SW_HIDE,
            SW_SHOWNORMAL,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_MAX = 10
        }
    }
}
