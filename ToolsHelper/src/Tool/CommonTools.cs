using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ToolsHelper.Plist;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// Version, path, hash and settings helpers; settings files are plists of string values.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// "8.3" or "10.2.1 (14D27)" to a Version; null when no number can be read.
        /// </summary>
        public static Version ConverStringToVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
                return null;
            string versionNumber = version.Trim().Split(' ')[0];
            List<int> parts = new List<int>();
            foreach (string part in versionNumber.Split('.'))
            {
                int value;
                if (!int.TryParse(part, out value))
                    break;
                parts.Add(value);
            }
            if (parts.Count == 0)
                return null;
            if (parts.Count == 1)
                parts.Add(0);
            return parts.Count == 2 ? new Version(parts[0], parts[1]) : parts.Count == 3 ? new Version(parts[0], parts[1], parts[2]) : new Version(parts[0], parts[1], parts[2], parts[3]);
        }

        public static string GetAPPDATAPath()
        {
            return Tools.GetAPPDATAPath();
        }

        public static string GetApplicationDataPath()
        {
            return Tools.GetAPPDATAPath();
        }

        public static string GetStartupPath()
        {
            return Tools.GetStartupPath();
        }

        /// <summary>
        /// The program's temp folder, or its sub folder for one device; created when missing.
        /// </summary>
        public static string GetProgramTempPath(string subFolder = null)
        {
            string path = string.IsNullOrEmpty(subFolder) ? Tools.GetTempPath() : Path.Combine(Tools.GetTempPath(), subFolder);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Lower-case hex MD5 of a file's content; "" when it cannot be read.
        /// </summary>
        public static string GetFileMd5(string filePath)
        {
            try
            {
                return Tools.ComputeMD5(filePath);
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("GetFileMd5 failed: " + ex.Message);
                return "";
            }
        }

        public static string GetFileSizeString(long size, int decimals)
        {
            return Tools.GetFileSizeString(size, decimals);
        }

        /// <summary>
        /// The path itself when free, else "name(1).ext", "name(2).ext" ... beside it.
        /// </summary>
        public static string GetAvailablePath(this string path)
        {
            return Tools.GetAvailableFilePath(Path.GetDirectoryName(path), Path.GetFileName(path));
        }

        /// <summary>
        /// A value of the settings plist at configPath, or null when the file or key is missing.
        /// </summary>
        public static string GetConfigValue(string configPath, string key)
        {
            try
            {
                if (!File.Exists(configPath))
                    return null;
                var dic = PListReadWrite.readPlist(configPath) as Dictionary<string, object>;
                object value;
                if (dic != null && dic.TryGetValue(key, out value) && value != null)
                    return value.ToString();
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("GetConfigValue failed: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sets one value of the settings plist at configPath, creating the file when missing.
        /// </summary>
        public static bool WriteConfigValue(string configPath, string key, string value)
        {
            try
            {
                Dictionary<string, object> dic = null;
                if (File.Exists(configPath))
                    dic = PListReadWrite.readPlist(configPath) as Dictionary<string, object>;
                if (dic == null)
                    dic = new Dictionary<string, object>();
                dic[key] = value;
                string dir = Path.GetDirectoryName(configPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                PListReadWrite.writeBinary(dic, configPath);
                return true;
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("WriteConfigValue failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the file carries an Authenticode signature whose subject names signerName.
        /// </summary>
        public static bool GetNameOfSigner(string filePath, string signerName)
        {
            try
            {
                X509Certificate certificate = X509Certificate.CreateFromSignedFile(filePath);
                return certificate.Subject.IndexOf(signerName, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    

        /// <summary>
        /// The settings plists of exports, photos and ringtones in the application data folder;
        /// an empty one is made when missing.
        /// </summary>
        public static string GetExportSettingConfig()
        {
            return GetSettingConfig("ExportSetting.plist");
        }

        public static string GetPhotoSettingConfig()
        {
            return GetSettingConfig("PhotoSetting.plist");
        }

        public static string GetRingtoneSettingConfig()
        {
            return GetSettingConfig("RingtoneSetting.plist");
        }

        private static string GetSettingConfig(string fileName)
        {
            string path = Path.Combine(Tools.GetAPPDATAPath(), fileName);
            if (!File.Exists(path))
                PListReadWrite.writeBinary(new Dictionary<string, object>(), path);
            return path;
        }

        /// <summary>
        /// The values of a settings plist; empty when the file is missing, null when it cannot be read.
        /// </summary>
        public static Dictionary<string, object> ReadExportSettingConfig(string path)
        {
            if (!File.Exists(path))
                return new Dictionary<string, object>();
            try
            {
                return PListReadWrite.readPlist(path) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("ReadExportSettingConfig failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The folder of the registration files.
        /// </summary>
        public static string GetRegisterIniFolderPath()
        {
            return Tools.GetAPPDATAPath();
        }

        /// <summary>
        /// True when the source backup's iOS version is the same as or higher than the target's,
        /// so its records are merged down into the target.
        /// </summary>
        public static bool CloneMergeHightToLow(string sourceVersion, string targetVersion)
        {
            Version source = ConverStringToVersion(sourceVersion);
            Version target = ConverStringToVersion(targetVersion);
            if (source == null || target == null)
                return source != null;
            return source >= target;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumSize, IntPtr maximumSize);

        /// <summary>
        /// Sets the largest working set of this process; -1 trims it to what is in use now.
        /// </summary>
        public static void SetMaxWorkingSpace(int maxSize)
        {
            try
            {
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)maxSize);
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("SetMaxWorkingSpace failed: " + ex.Message);
            }
        }

        private const string SupportAudio = "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.aac;*.aif;*.aiff;";
        private const string SupportVideo = "*.mp4;*.m4v;*.mov;";
        private const string ConvertAudio = "*.wma;*.rm;*.mdi;*.amr;*.ape;*.ogg;*.ac3;*.mka;*.flac;";
        private const string ConvertVideo = "*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";

        /// <summary>
        /// The file patterns ("*.mp3;*.m4a;...") an iOS device plays as they are for a sidebar node
        /// (a Nodes name), and whether the node takes video and audio. Video is offered only when
        /// the device plays video.
        /// </summary>
        public static string GetSupportFile(string nodeName, out bool supportVideo, out bool supportAudio, bool deviceSupportVideo)
        {
            supportVideo = false;
            supportAudio = false;
            switch (nodeName)
            {
                case "Category_Music":
                case "Category_Ringtone":
                case "Category_Audiobook":
                case "Category_VoiceMemos":
                    supportAudio = true;
                    return SupportAudio;
                case "Category_Movies":
                case "Category_MusicVideo":
                case "Category_HomeVideo":
                case "Category_TVShow":
                case "Category_PhotoVideo":
                    supportVideo = deviceSupportVideo;
                    return deviceSupportVideo ? SupportVideo : "";
                case "Category_iBooks":
                    return "*.epub;*.pdf;";
                case "Category_Photos":
                    return "*.png;*.jpg;*.gif;*.jpeg;*.bmp;*.tiff;";
                default:
                    supportAudio = true;
                    supportVideo = deviceSupportVideo;
                    return deviceSupportVideo ? SupportAudio + SupportVideo : SupportAudio;
            }
        }

        /// <summary>
        /// The patterns a device plays for a page node (a CommonEnum.Nodes name such as "Music" or
        /// "Movies"), with or without video.
        /// </summary>
        public static string GetSupportFilterFile(string nodeName, bool isSupportVideo)
        {
            bool supportVideo, supportAudio;
            string categoryName;
            switch (nodeName)
            {
                case "Music": case "Song": case "Audio": case "PurchaseMusic": case "CloudMusic": case "Podcasts": case "iTunesU":
                    categoryName = "Category_Music"; break;
                case "RingTones": categoryName = "Category_Ringtone"; break;
                case "AudioBooks": categoryName = "Category_Audiobook"; break;
                case "VoiceMemos": categoryName = "Category_VoiceMemos"; break;
                case "Movies": case "MovieRent": categoryName = "Category_Movies"; break;
                case "MusicVideos": categoryName = "Category_MusicVideo"; break;
                case "HomeVideo": case "PrivateVedios": categoryName = "Category_HomeVideo"; break;
                case "TVShow": case "TVShows": categoryName = "Category_TVShow"; break;
                case "PhotoVideo": categoryName = "Category_PhotoVideo"; break;
                case "Books": categoryName = "Category_iBooks"; break;
                case "PhotoLibrary": categoryName = "Category_Photos"; break;
                default: categoryName = nodeName; break;
            }
            return GetSupportFile(categoryName, out supportVideo, out supportAudio, isSupportVideo);
        }

        /// <summary>
        /// The patterns an Android phone takes for a node: media for AndroidMarketing, media, apps,
        /// books and documents for Android and AndroidDataExchange, else the node's media.
        /// </summary>
        public static string GetAndroidSupportFile(string nodeName)
        {
            string media = SupportAudio + ConvertAudio + SupportVideo + ConvertVideo + "*.3gp;*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.webp;*.heic;";
            switch (nodeName)
            {
                case "AndroidMarketing":
                    return media;
                case "Android":
                case "AndroidDataExchange":
                    return media + "*.apk;*.epub;*.pdf;*.txt;*.doc;*.docx;*.xls;*.xlsx;*.ppt;*.pptx;*.zip;*.rar;*.7z;";
                default:
                    return GetSupportFilterFile(nodeName, true);
            }
        }

        /// <summary>
        /// The file patterns that must be converted before a device of that node plays them.
        /// </summary>
        public static string GetConvertFile(string nodeName)
        {
            switch (nodeName)
            {
                case "Category_Music":
                case "Category_Ringtone":
                case "Category_Audiobook":
                case "Category_VoiceMemos":
                    return ConvertAudio;
                case "Category_Movies":
                case "Category_MusicVideo":
                case "Category_HomeVideo":
                case "Category_TVShow":
                case "Category_PhotoVideo":
                    return ConvertVideo;
                case "Category_iBooks":
                case "Category_Photos":
                    return "";
                default:
                    return ConvertAudio + ConvertVideo;
            }
        }
    }
}
