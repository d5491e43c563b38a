using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// File, path, time and process helpers shared by every part; the Try* methods never throw.
    /// </summary>
    public static class Tools
    {
        private static readonly DateTime Time1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Time2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Replaces each character that a file name cannot hold with "_".
        /// </summary>
        public static string CorrectFileName(this string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(invalid.Contains(c) ? '_' : c);
            return sb.ToString();
        }

        /// <summary>
        /// A folder or file name without the characters Windows refuses and, for a folder, without
        /// trailing dots and spaces.
        /// </summary>
        public static string TryCheckDirNameOrFileName(string name, bool isFile)
        {
            string result = CorrectFileName(name);
            if (!isFile && result != null)
                result = result.TrimEnd('.', ' ');
            return result;
        }

        public static bool TryDeleteFile(this string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryDeleteFolder(this string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies with overwrite, creating the target folder. 0 on success, -39 when the disk is
        /// full, -1 on any other failure.
        /// </summary>
        public static int TryCopyFile(this string sourcePath, string targetPath)
        {
            try
            {
                string dir = Path.GetDirectoryName(targetPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.Copy(sourcePath, targetPath, true);
                return 0;
            }
            catch (Exception ex)
            {
                return HResultPublic(ex) == 112 ? -39 : -1;
            }
        }

        public static void TryCopyFileToErrorLogFolder(string filePath)
        {
            TryCopyFile(filePath, Path.Combine(GetErrorLogPath(), TryGetFileName(filePath)));
        }

        public static string TryGetExtension(this string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                int index = path == null ? -1 : path.LastIndexOf('.');
                return index < 0 ? "" : path.Substring(index);
            }
        }

        public static string TryGetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (Exception)
            {
                return path == null ? "" : path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            }
        }

        /// <summary>
        /// The name without its extension; with isReturnSource the whole input when no name can be
        /// taken.
        /// </summary>
        public static string TryGetFileNameWithoutExtension(this string path, bool isReturnSource = false)
        {
            string name = TryGetFileName(path) ?? "";
            int index = name.LastIndexOf('.');
            if (index >= 0)
                name = name.Substring(0, index);
            return string.IsNullOrEmpty(name) && isReturnSource ? path : name;
        }

        public static string TryGetFolderName(this string path)
        {
            return TryGetFileName(path == null ? null : path.TrimEnd('\\', '/'));
        }

        /// <summary>
        /// The Win32 error code of an exception (112 is "disk full").
        /// </summary>
        public static int HResultPublic(this Exception ex)
        {
            return ex.HResult & 0xFFFF;
        }

        public static string GetStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// %APPDATA%\calriVio, created when missing.
        /// </summary>
        public static string GetAPPDATAPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "calriVio");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// %TEMP%\calriVio, created when missing.
        /// </summary>
        public static string GetTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "calriVio");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetErrorLogPath()
        {
            string path = Path.Combine(GetAPPDATAPath(), "Log");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The folder where iTunes keeps device backups.
        /// </summary>
        public static string GetiTunesBackupPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup");
        }

        /// <summary>
        /// Seconds since 2001-01-01 UTC, the time base of newer iOS databases.
        /// </summary>
        public static double ConvertCurrentToHightTime()
        {
            return (DateTime.UtcNow - Time2001).TotalSeconds;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ConvertCurrentToLowTime()
        {
            return (long)(DateTime.UtcNow - Time1970).TotalSeconds;
        }

        public static DateTime ConvertLowToTime(long seconds)
        {
            return Time1970.AddSeconds(seconds).ToLocalTime();
        }

        public static DateTime ConvertMiniLowToTime(double milliseconds)
        {
            return Time1970.AddMilliseconds(milliseconds).ToLocalTime();
        }

        public static string ComputeMD5(string filePath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Size with its unit, e.g. 1536 with two decimals gives "1.50 KB".
        /// </summary>
        public static string GetFileSizeString(long size, int decimals)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("F" + decimals) + " " + units[unit];
        }

        /// <summary>
        /// The path of fileName in folder, or "name(1).ext", "name(2).ext" ... when it is taken.
        /// </summary>
        public static string GetAvailableFilePath(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            for (int i = 1; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, string.Format("{0}({1}){2}", name, i, ext));
            return path;
        }

        /// <summary>
        /// Runs a command line through cmd.exe and waits for it.
        /// </summary>
        public static void RunCmd(string command)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/c " + command)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("RunCmd failed: " + command + ", " + ex.Message);
            }
        }
    

        /// <summary>
        /// A name for a file written on the computer: characters Windows refuses become "_",
        /// surrounding spaces and trailing dots are dropped.
        /// </summary>
        public static string CorrectFormat(string name)
        {
            string result = CorrectFileName(name);
            return result == null ? null : result.Trim().TrimEnd('.');
        }

        /// <summary>
        /// The temp folder that iCloud downloads of one Apple ID go to, created when missing; ""
        /// when it cannot be made.
        /// </summary>
        public static string GetTempOfiCloud(string appleId)
        {
            try
            {
                string path = Path.Combine(GetTempPath(), "iCloud", CorrectFileName(appleId ?? ""));
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("GetTempOfiCloud failed: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// The plist that lists the downloaded skins (WinSkinTotalModel: SkinName, CacheSkinPath).
        /// </summary>
        public static string GetSkinPlistCacheFilePath()
        {
            return Path.Combine(GetAPPDATAPath(), "Skin", "SkinConfig.plist");
        }

        /// <summary>
        /// Ends the sync helper processes (ATH) that a sync session left running.
        /// </summary>
        public static void KillAirSyncProcess()
        {
            foreach (Process process in Process.GetProcessesByName("ATH"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("KillAirSyncProcess failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// iTunes' program folder (OnlyiTunesFolder) or the user's iTunes library folder
        /// (OrgFolder); empty when it is not there.
        /// </summary>
        public static string iTunesFolderPath(FolderType folderType)
        {
            string path = "";
            if (folderType == FolderType.OnlyiTunesFolder)
            {
                foreach (string keyPath in new string[] { @"SOFTWARE\Apple Computer, Inc.\iTunes", @"SOFTWARE\WOW6432Node\Apple Computer, Inc.\iTunes" })
                {
                    path = new RegisterInfo.Register(keyPath, RegisterInfo.RegDomain.LocalMachine).ReadRegeditKey("InstallDir") as string ?? "";
                    if (!string.IsNullOrEmpty(path))
                        break;
                }
            }
            else
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
            }
            return Directory.Exists(path) ? path : "";
        }
    }
}
