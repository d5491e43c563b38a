using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.Backup;

namespace AirBackupManager.Utility
{
    using ToolsHelper.Model;
    using ToolsHelper.SysLog;
    using ToolsHelper.Plist;
    using SysLog = ToolsHelper.SysLog;

    using AirBackupManager.Model;

    /// <summary>
    /// Static helpers that locate, validate, copy, rename and annotate device backup folders under
    /// the configured backup root.
    /// </summary>
    public static class BakcupTools
    {
        /// <summary>
        /// Backup IDs named as predecessors by the candidates checked so far; GetLatestBackupPath
        /// resets it on each call, and CheckParentFolder fills it as a side effect.
        /// </summary>
        public static List<string> BackupRelationList = new List<string>();

        /// <summary>
        /// Returns the newest usable backup folder for the serial number, "" when none qualifies,
        /// or null if enumeration throws.
        /// </summary>
        public static string GetLatestBackupPath(string currBackupPath, string serialNumber, string iosVersiong)
        {
            var backupPath = "";
            BackupRelationList = new List<string>();
            try
            {
                // CreateDirectory also returns the existing folder, so a missing root yields an
                // empty list instead of an exception.
                var allBackup = Directory.CreateDirectory(currBackupPath).GetDirectories().ToList();
                if (allBackup != null && allBackup.Count() > 0)
                {
                    var allTargetBackup = allBackup.FindAll((p => p.Name.Contains(serialNumber)));
                    if (allTargetBackup != null && allTargetBackup.Count > 0)
                    {
                        // Sorted oldest first, so the walk starts at the last index and moves
                        // backwards to older backups.
                        allTargetBackup = allTargetBackup.OrderBy((DirectoryInfo p) => p.CreationTime).ToList();
                        var index = allTargetBackup.Count - 1; ;
                        DirectoryInfo LatestOne = allTargetBackup[index];
                        while (true)
                        {
                            // A folder already listed as a predecessor of a newer candidate is
                            // skipped rather than chosen as the base.
                            if (string.IsNullOrEmpty(BackupRelationList.FirstOrDefault(p => LatestOne.Name.Equals(p))))  //不包含的备份
                            {
                                if (CheckPathAvailable(currBackupPath, LatestOne, iosVersiong)) //判断该备份是否可用（由它形成的备份路径是否存在,以及是否可用）
                                {
                                    backupPath = LatestOne.FullName;
                                    break;
                                }
                            }
                            // Post-decrement: the loop ends after index 0 has been checked, so
                            // every candidate is tried once and the list is never read at -1.
                            if (index-- == 0)
                            {
                                break;
                            }
                            LatestOne = allTargetBackup[index];
                        }
                    }
                    else
                    {
                        SysLog.LogMessager.WriteInfo("Increase Backup Get Latest BackupPath - Not find Backup.");
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Increase Backup Get Latest BackupPath - Not find Backup.");
                    backupPath = "";
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Increase Backup Get Latest BackupPath Error:" + ex.Message);
                backupPath = null;
            }
            return backupPath;
        }

        /// <summary>
        /// A candidate is usable only if it has manifest files, the same iOS major version, is no
        /// older than 180 days, and is either a full backup or has a complete chain of
        /// predecessors.
        /// </summary>
        private static bool CheckPathAvailable(string backupDir, DirectoryInfo target, string iosVersiong)
        {
            bool flag2 = false;
            if (JudgeIsBackupList(target.FullName) && JudgeBackupiOSVersion(target.FullName, iosVersiong))
            {
                // Creation time plus 180 days is compared with today's midnight, so a folder made
                // 180 days ago at any hour still passes.
                if (target.CreationTime + TimeSpan.FromDays(180) >= DateTime.Now.Date)
                {
                    // A full backup needs no predecessors, so the chain check is skipped.
                    if (target.Name.Contains("FullBackup"))
                    {
                        return true;
                    }
                    ParentFolderModel model = new ParentFolderModel(target.FullName);
                    string parentPath = Path.Combine(backupDir, model.FolderPath);
                    if (CheckParentFolder(model, backupDir))
                    {
                        flag2 = true;
                    }
                }
            }
            return flag2;
        }

        /// <summary>
        /// Only the major version must match; for example "12.4" against "12.1.2" passes, "13.0"
        /// against "12.4" fails. An unparsable requested version always fails.
        /// </summary>
        private static bool JudgeBackupiOSVersion(string fullName, string iosVersiong)
        {
            bool flag = false;
            string path = Path.Combine(fullName, "Info.plist");
            Version version = new Version();
            if (File.Exists(path) && Version.TryParse(iosVersiong, out version))
            {
                Dictionary<string, object> dictionary = PListReadWrite.readPlist(path) as Dictionary<string, object>;
                if ((dictionary != null) && ((dictionary.Count > 0) && dictionary.ContainsKey("Product Version")))
                {
                    object obj2 = dictionary["Product Version"];
                    string str = obj2 as string;
                    if (!string.IsNullOrEmpty(str))
                    {
                        Version version2;
                        if (Version.TryParse(str, out version2) && (version2.Major == version.Major))
                        {
                            flag = true;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Every entry in PreviousBackupIDList must exist under backupDir as a backup folder; one
        /// missing entry makes the whole chain unusable.
        /// </summary>
        public static bool CheckParentFolder(ParentFolderModel parentFolder, string backupDir)
        {
            var isAvailable = true;
            string str = Path.Combine(Path.Combine(backupDir, parentFolder.FolderPath), "info.plist");
            if (File.Exists(str))
            {
                Dictionary<string, object> dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(str);
                if (dictionary.ContainsKey("PreviousBackupIDList"))
                {
 
                    // The loop keeps going after a failure so every predecessor ID is still
                    // recorded in BackupRelationList.
                    foreach (object obj2 in dictionary["PreviousBackupIDList"] as List<object>)
                    {
                        string previousBackupPath = Path.Combine(backupDir, (string)obj2);
                        if (!Directory.Exists(previousBackupPath) || !JudgeIsBackupList(previousBackupPath))
                        {
                            isAvailable = false;
                        }
                        BackupRelationList.Add((string)obj2);
                    }
                }
                else
                {
                    isAvailable = false;
                }
            }
            else
            {
                isAvailable = false;
            }
            return isAvailable;
        }

        /// <summary>
        /// A backup folder needs a manifest database (Manifest.mbdb or Manifest.db) and at least
        /// one of Info.plist or Manifest.plist.
        /// </summary>
        public static bool JudgeIsBackupList(string itemPath)
        {
            bool flag = false;
            string path = Path.Combine(itemPath, "Manifest.mbdb");
            string str2 = Path.Combine(itemPath, "Manifest.db");
            if (File.Exists(path) || File.Exists(str2))
            {
                flag = true;
            }
            if (flag)
            {
                string str3 = Path.Combine(itemPath, "Info.plist");
                string str4 = Path.Combine(itemPath, "Manifest.plist");
                if (File.Exists(str3) || File.Exists(str4))
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }


        /// <summary>
        /// An unreadable or missing Manifest.plist reads as not encrypted.
        /// </summary>
        public static bool JudgeBackupIsEncrypt(string fullName)
        {
            bool flag = false;
            string path = Path.Combine(fullName, "Manifest.plist");
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                try
                {
                    dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(path);
                }
                catch (Exception)
                {
                    dictionary = null;
                }
            }
            if (((dictionary != null) && (dictionary.Count > 0)) && ((dictionary.ContainsKey("IsEncrypted") && (dictionary["IsEncrypted"] != null))))
            {
                flag = Convert.ToBoolean(dictionary["IsEncrypted"]);
            }
            return flag;
        }

        /// <summary>
        /// Copies the first earlier backup written by this program into the temp folder under the
        /// device's hashing serial, and returns the source path so it can be deleted later; "" if
        /// none is found.
        /// </summary>
        public static string GetLastBackupPath(WifiDeviceModel backupPod, string tempBackupPath)
        {
            var config = SettingTools.GetInstance();
            var backUpDir = config.BackupPath;
            string targetBackupPath = Path.Combine(backUpDir,backupPod.SerialNumberForHashing);
            tempBackupPath = Path.Combine(tempBackupPath,backupPod.SerialNumberForHashing);
            // Directory.GetDirectories returns full paths, so the Contains check on
            // targetBackupPath matches folders whose names start with the serial, such as the
            // renamed "_AirBackup" results.
            List<string> allTargetBackup = Directory.GetDirectories(config.BackupPath).ToList().FindAll(p => p.Contains(targetBackupPath) && p.Contains("AirBackup"));
            string path2 = "";
            DateTime now = DateTime.Now;
            foreach (string str3 in allTargetBackup)
            {
                if (JudgeIsBackupList(str3))
                {
                    string filename = Path.Combine(str3, "Info.plist");
                    if (File.Exists(filename))
                    {
                        Dictionary<string, object> dictionary = (Dictionary<string, object>)PListReadWrite.readPlist(filename);
                        if ((dictionary != null) && dictionary.ContainsKey("BackupProgram"))
                        {
                            // Only backups stamped with one of these BackupProgram values are
                            // reused; others are left untouched.
                            if (dictionary["BackupProgram"].ToString().Equals("Anytrans for iOS Wifi") || dictionary["BackupProgram"].ToString().Equals("Anytrans Wifi"))
                            {
                                if (!Directory.Exists(tempBackupPath))
                                {
                                    Directory.CreateDirectory(tempBackupPath);
                                }
                                CopyFolder(str3, tempBackupPath);
                                path2 = str3;
                                break;
                            }
                        }
                    }
                }
            }
            return path2;
        }

        /// <summary>
        /// Recursive copy that overwrites existing files; errors are logged and skipped, so a
        /// partial copy is never reported to the caller.
        /// </summary>
        private static void CopyFolder(string sourcePath, string targetPath)
        {
            if (!Directory.Exists(sourcePath))
            {
                SysLog.LogMessager.WriteWarn("\"" + sourcePath + "\" is not exists");
            }
            else
            {
                try
                {
                    foreach (string item in Directory.GetFileSystemEntries(sourcePath))
                    {
                        var finfo = new FileInfo(item);
                        var tempPath = Path.Combine(targetPath, finfo.Name);
                        if (Directory.Exists(item))
                        {
                            if (!Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }

                            CopyFolder(item, tempPath);
                        }
                        else
                        {
                            try
                            {
                                if (!finfo.Exists)
                                {
                                    SysLog.LogMessager.WriteWarn("\"" + item + "\" is not exists");
                                }
                                else
                                {
                                    finfo.CopyTo(tempPath, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                SysLog.LogMessager.WriteInfo("CopyFolder CopyTo failed Exception:" + ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("CopyFolder failed Exception:" + ex.Message);
                }

            }
        }


        /// <summary>
        /// Adds file sizes into totalSize recursively; the caller must start it at zero, and
        /// unreadable files are left out of the sum.
        /// </summary>
        public static void GetFolderSize(string folder, ref long totalSize)
        {
            if (Directory.Exists(folder))
            {
                foreach (var item in Directory.GetFileSystemEntries(folder))
                {
                    if (Directory.Exists(item))
                    {
                        GetFolderSize(item, ref totalSize);
                    }
                    else
                    {
                        try
                        {
                            var file = new FileInfo(item);
                            totalSize += file.Length;
                        }
                        catch(Exception ex)
                        {
                            SysLog.LogMessager.WriteInfo(string.Format("GetFolderSize failed Exception:{0} == File:{1}",ex.Message,item));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the finished temp backup to targetPath plus "_yyyyMMddHHmmss_AirBackup", named
        /// after the last backup date, and returns that path; on failure it returns the source
        /// path.
        /// </summary>
        public static string GetRenameBackupFolder(string sBackupPath, string targetPath)
        {
            SysLog.LogMessager.WriteInfo("rename backup path, source: " + sBackupPath + ", target: " + targetPath);
            string targetBackupPath = sBackupPath;
            if (!string.IsNullOrEmpty(sBackupPath))
            {
                string bakDirPath = sBackupPath;
                try
                {
                    if (!Directory.Exists(targetPath))
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                }
                catch (System.Exception ex)
                {
                    SysLog.LogMessager.Write("GetRenameBackupFolder Create targetPath failed :" + ex.Message,
                        SysLog.LogMessager.LogMessageType.Error);
                }
                if (Directory.Exists(bakDirPath) && Directory.Exists(targetPath))
                {
                    targetBackupPath = bakDirPath;
                    DirectoryInfo dir = new DirectoryInfo(bakDirPath);
                    string name = GetLastBackupDate(bakDirPath).ToString("_yyyyMMddHHmmss");
                    if (!string.IsNullOrEmpty(name))
                    {
                        try
                        {
                            // The suffix is appended to the path string, not combined with it, so
                            // the result is a sibling folder, e.g.
                            // "...\SERIAL_20240101120000_AirBackup".
                            string destDirName = targetPath + name + "_AirBackup";
                            // On a name clash the folder's creation time is used instead; if that
                            // name also exists, the copy merges into it.
                            if (Directory.Exists(destDirName))
                            {
                                name = dir.CreationTime.ToString("_yyyyMMddHHmmss");
                                destDirName = targetPath + name + "_AirBackup";
                            }
                            Directory.CreateDirectory(destDirName);
                            CopyFolder(bakDirPath, destDirName);
                            targetBackupPath = destDirName;
                        }
                        catch (System.Exception exception)
                        {
                            SysLog.LogMessager.WriteInfo(string.Format("move device backup folder error before backup!---StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message));
                        }
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("RenameOldBackupFolder - Not find Backup.");
                }
            }
            SysLog.LogMessager.WriteInfo("renamed backup path: " + targetBackupPath);
            return targetBackupPath;
        }

        /// <summary>
        /// Prefers "Last Backup Date" from Info.plist and falls back to the folder's creation time
        /// when the key is missing or unparsable.
        /// </summary>
        public static DateTime GetLastBackupDate(string backupPath)
        {
            DateTime now = DateTime.Now;
            string path = Path.Combine(backupPath, "Info.plist");
            if (File.Exists(path))
            {
                object infoPlist = PListReadWrite.readPlist(path);
                if ((infoPlist != null) && (infoPlist is Dictionary<string, object>))
                {
                    Dictionary<string, object> dictionary = infoPlist as Dictionary<string, object>;
                    if (dictionary.ContainsKey("Last Backup Date"))
                    {
                        try
                        {
                            object obj2 = dictionary["Last Backup Date"];
                            if (obj2 != null)
                            {
                                return Convert.ToDateTime(obj2);
                            }
                        }
                        catch (Exception)
                        {
                            SysLog.LogMessager.WriteInfo("Convert Last Backup Date Error.");
                        }
                    }
                }
            }
            DirectoryInfo info = new DirectoryInfo(backupPath);
            return info.CreationTime;
        }

        /// <summary>
        /// Sets one key in info.plist and rewrites the file; nothing happens when the folder, the
        /// file or its contents are missing or empty.
        /// </summary>
        public static void RecordBackupInfo(string keyStr, string valueStr, string path)
        {
            bool flag = false;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            string filename = Path.Combine(path, "info.plist");
            if (File.Exists(filename))
            {
                Dictionary<string, object> dictionary = PListReadWrite.readPlist(filename) as Dictionary<string, object>;
                if ((dictionary != null) && (dictionary.Count > 0))
                {
                    if (dictionary.ContainsKey(keyStr))
                    {
                        dictionary[keyStr] = valueStr;
                    }
                    else
                    {
                        dictionary.Add(keyStr, valueStr);
                    }
                    try
                    {
                        if (File.Exists(filename))
                        {
                            // The old file is deleted before writing, so a failed write leaves no
                            // info.plist at all.
                            File.Delete(filename);
                        }
                        PListReadWrite.InsertLineBreaks = true;
                        PListReadWrite.writeXml(dictionary, filename);
                        flag = true;
                    }
                    catch (Exception exception)
                    {
                        SysLog.LogMessager.WriteInfo(string.Format("Write info.plist Key-Value failed, reason: {0}", exception.Message));
                        flag = false;
                    }
                    SysLog.LogMessager.WriteInfo("Create Info Plist Result:" + flag.ToString());
                }
            }
        }
    }
}
