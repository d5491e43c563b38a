/*
 * Helpers over backup folders on disk, where each backup is a directory holding manifest and plist
 * files. GetLatestBackupPath walks one device's folders from newest to oldest and returns the
 * first that CheckPathAvailable accepts. That check combines JudgeIsBackupList's file test, a
 * major iOS version match and a 180-day age limit, plus, for non-full backups, CheckParentFolder's
 * check of the earlier backups the folder lists. CheckParentFolder records those earlier IDs in
 * the static BackupRelationList, which the walk uses to skip them. GetLastBackupPath and
 * GetRenameBackupFolder move backups between the temp area and timestamped
 * "<serial>_<time>_AirBackup" folders through the recursive CopyFolder.
 */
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

    public static class BakcupTools
    {
        /// <summary>
        /// Names of earlier backups referenced by the folders checked so far. It is reset at the
        /// start of each GetLatestBackupPath call and appended to by CheckParentFolder, so its
        /// contents are shared by every caller of this static class.
        /// </summary>
        public static List<string> BackupRelationList = new List<string>();

        /// <summary>
        /// Returns the full path of the newest usable backup whose folder name contains
        /// serialNumber. It returns "" when none qualifies and null when listing the folders
        /// throws. A folder already named in BackupRelationList is skipped because a newer
        /// candidate listed it as one of its earlier backups.
        /// </summary>
        public static string GetLatestBackupPath(string currBackupPath, string serialNumber, string iosVersiong)
        {
            var backupPath = "";
            BackupRelationList = new List<string>();
            try
            {
                // CreateDirectory creates the root if it is missing and otherwise just returns its
                // DirectoryInfo, so an absent root yields an empty list instead of an exception.
                var allBackup = Directory.CreateDirectory(currBackupPath).GetDirectories().ToList();
                if (allBackup != null && allBackup.Count() > 0)
                {
                    var allTargetBackup = allBackup.FindAll((p => p.Name.Contains(serialNumber)));
                    if (allTargetBackup != null && allTargetBackup.Count > 0)
                    {
                        // Sorted by creation time ascending and read from the end, so the newest
                        // folder is tried first.
                        allTargetBackup = allTargetBackup.OrderBy((DirectoryInfo p) => p.CreationTime).ToList();
                        var index = allTargetBackup.Count - 1; ;
                        DirectoryInfo LatestOne = allTargetBackup[index];
                        while (true)
                        {
                            if (string.IsNullOrEmpty(BackupRelationList.FirstOrDefault(p => LatestOne.Name.Equals(p))))  //不包含的备份
                            {
                                if (CheckPathAvailable(currBackupPath, LatestOne, iosVersiong)) //判断该备份是否可用（由它形成的备份路径是否存在,以及是否可用）
                                {
                                    backupPath = LatestOne.FullName;
                                    break;
                                }
                            }
                            // Post-decrement: the test sees the index just tried and then lowers
                            // it. With three folders the loop tries indexes 2, 1 and 0 and stops
                            // after 0.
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
                // Null, unlike "", marks a failure while reading the folders rather than the
                // absence of a match.
                backupPath = null;
            }
            return backupPath;
        }

        /// <summary>
        /// A folder qualifies when it has the backup files, matches the requested major iOS version
        /// and was created at most 180 days before today. A name containing "FullBackup" is then
        /// accepted at once; any other name also needs CheckParentFolder to find all its listed
        /// earlier backups.
        /// </summary>
        private static bool CheckPathAvailable(string backupDir, DirectoryInfo target, string iosVersiong)
        {
            bool isAvailable = false;
            if (JudgeIsBackupList(target.FullName) && JudgeBackupiOSVersion(target.FullName, iosVersiong))
            {
                // Compared with today's midnight: a folder created 180 days ago at 09:00 gives
                // today 09:00, which passes, while one created 181 days ago at 23:59 gives
                // yesterday 23:59 and fails.
                if (target.CreationTime + TimeSpan.FromDays(180) >= DateTime.Now.Date)
                {
                    if (target.Name.Contains("FullBackup"))
                    {
                        return true;
                    }
                    ParentFolderModel model = new ParentFolderModel(target.FullName);
                    string parentPath = Path.Combine(backupDir, model.FolderPath);
                    // CheckParentFolder reads info.plist from backupDir combined with the model's
                    // FolderPath, and fills BackupRelationList as a side effect.
                    if (CheckParentFolder(model, backupDir))
                    {
                        isAvailable = true;
                    }
                }
            }
            return isAvailable;
        }

        /// <summary>
        /// True only when Info.plist exists, both version strings parse and their major numbers
        /// match. For example, requested "14.7.1" and backup "14.2" match, while "15.0" does not.
        /// Version.TryParse needs at least major.minor, so a bare "14" on either side gives false.
        /// </summary>
        private static bool JudgeBackupiOSVersion(string fullName, string iosVersiong)
        {
            bool isSameMajorVersion = false;
            string path = Path.Combine(fullName, "Info.plist");
            Version requestedVersion = new Version();
            if (File.Exists(path) && Version.TryParse(iosVersiong, out requestedVersion))
            {
                Dictionary<string, object> info = PListReadWrite.readPlist(path) as Dictionary<string, object>;
                if ((info != null) && ((info.Count > 0) && info.ContainsKey("Product Version")))
                {
                    object productVersionValue = info["Product Version"];
                    string productVersion = productVersionValue as string;
                    if (!string.IsNullOrEmpty(productVersion))
                    {
                        Version backupVersion;
                        if (Version.TryParse(productVersion, out backupVersion) && (backupVersion.Major == requestedVersion.Major))
                        {
                            isSameMajorVersion = true;
                        }
                    }
                }
            }
            return isSameMajorVersion;
        }

        /// <summary>
        /// Requires the folder's info.plist to have a PreviousBackupIDList, and every ID in it must
        /// name a folder under backupDir that passes JudgeIsBackupList. A missing plist or a
        /// missing key gives false.
        /// </summary>
        public static bool CheckParentFolder(ParentFolderModel parentFolder, string backupDir)
        {
            var isAvailable = true;
            string infoPath = Path.Combine(Path.Combine(backupDir, parentFolder.FolderPath), "info.plist");
            if (File.Exists(infoPath))
            {
                // The casts assume a dictionary root and an array value for the list key; any
                // other shape throws here or in the foreach below.
                Dictionary<string, object> info = (Dictionary<string, object>)PListReadWrite.readPlist(infoPath);
                if (info.ContainsKey("PreviousBackupIDList"))
                {
 
                    foreach (object previousBackupId in info["PreviousBackupIDList"] as List<object>)
                    {
                        // The loop does not stop at the first bad ID, so every listed ID is still
                        // added to BackupRelationList and later skipped by GetLatestBackupPath.
                        string previousBackupPath = Path.Combine(backupDir, (string)previousBackupId);
                        if (!Directory.Exists(previousBackupPath) || !JudgeIsBackupList(previousBackupPath))
                        {
                            isAvailable = false;
                        }
                        BackupRelationList.Add((string)previousBackupId);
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
        /// A folder counts as a backup when it has a manifest database (Manifest.mbdb or
        /// Manifest.db) and also Info.plist or Manifest.plist; if either group is missing the
        /// result is false.
        /// </summary>
        public static bool JudgeIsBackupList(string itemPath)
        {
            bool isBackup = false;
            string mbdbPath = Path.Combine(itemPath, "Manifest.mbdb");
            string manifestDbPath = Path.Combine(itemPath, "Manifest.db");
            if (File.Exists(mbdbPath) || File.Exists(manifestDbPath))
            {
                isBackup = true;
            }
            if (isBackup)
            {
                string infoPlistPath = Path.Combine(itemPath, "Info.plist");
                string manifestPlistPath = Path.Combine(itemPath, "Manifest.plist");
                if (File.Exists(infoPlistPath) || File.Exists(manifestPlistPath))
                {
                    isBackup = true;
                }
                else
                {
                    isBackup = false;
                }
            }
            return isBackup;
        }


        /// <summary>
        /// Reads IsEncrypted from Manifest.plist. A missing file, an unreadable plist, or an absent
        /// or null key all give false. Convert.ToBoolean accepts a bool or a "True"/"False" string,
        /// and throws FormatException on other text.
        /// </summary>
        public static bool JudgeBackupIsEncrypt(string fullName)
        {
            bool isEncrypted = false;
            string path = Path.Combine(fullName, "Manifest.plist");
            Dictionary<string, object> manifest = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                try
                {
                    manifest = (Dictionary<string, object>)PListReadWrite.readPlist(path);
                }
                catch (Exception)
                {
                    manifest = null;
                }
            }
            if (((manifest != null) && (manifest.Count > 0)) && ((manifest.ContainsKey("IsEncrypted") && (manifest["IsEncrypted"] != null))))
            {
                isEncrypted = Convert.ToBoolean(manifest["IsEncrypted"]);
            }
            return isEncrypted;
        }

        /// <summary>
        /// Copies the first earlier backup written by this program into the temp folder under the
        /// device's hashing serial, and returns the source path so it can be deleted later; "" if
        /// none is found. A failed copy throws, so no source path is returned.
        /// </summary>
        public static string GetLastBackupPath(WifiDeviceModel backupPod, string tempBackupPath)
        {
            var config = SettingTools.GetInstance();
            var backUpDir = config.BackupPath;
            string targetBackupPath = Path.Combine(backUpDir,backupPod.SerialNumberForHashing);
            // The copy lands in tempBackupPath\<hashing serial>, the same backupTemp subfolder
            // WifiBackupHelper then backs the device up into.
            tempBackupPath = Path.Combine(tempBackupPath,backupPod.SerialNumberForHashing);
            // GetDirectories returns full paths, so this keeps folders whose path contains
            // "<BackupPath>\<hashing serial>" and "AirBackup". That matches the
            // "<serial>_<time>_AirBackup" folders GetRenameBackupFolder creates. They are taken in
            // the order the file system lists them, not by date.
            List<string> allTargetBackup = Directory.GetDirectories(config.BackupPath).ToList().FindAll(p => p.Contains(targetBackupPath) && p.Contains("AirBackup"));
            string copiedBackupPath = "";
            DateTime now = DateTime.Now;
            foreach (string backupFolder in allTargetBackup)
            {
                if (JudgeIsBackupList(backupFolder))
                {
                    string filename = Path.Combine(backupFolder, "Info.plist");
                    if (File.Exists(filename))
                    {
                        Dictionary<string, object> info = (Dictionary<string, object>)PListReadWrite.readPlist(filename);
                        if ((info != null) && info.ContainsKey("BackupProgram"))
                        {
                            // Only a folder whose BackupProgram equals one of these two exact
                            // strings is taken; a folder without the key or with another value is
                            // passed over.
                            if (info["BackupProgram"].ToString().Equals("Anytrans for iOS Wifi") || info["BackupProgram"].ToString().Equals("Anytrans Wifi"))
                            {
                                if (!Directory.Exists(tempBackupPath))
                                {
                                    Directory.CreateDirectory(tempBackupPath);
                                }
                                CopyFolder(backupFolder, tempBackupPath);
                                copiedBackupPath = backupFolder;
                                break;
                            }
                        }
                    }
                }
            }
            return copiedBackupPath;
        }

        /// <summary>
        /// Recursive copy that overwrites existing files; an error is logged and thrown on, so the
        /// caller learns that the copy is incomplete.
        /// </summary>
        private static void CopyFolder(string sourcePath, string targetPath)
        {
            // A missing source is only warned about and returns normally, unlike a failing file
            // copy.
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
                        // A FileInfo is created for every entry, directories included; for a
                        // directory only its Name is used.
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
                                    // Overwrite is true, so files already in the target are
                                    // replaced, while target files with no source counterpart
                                    // stay.
                                    finfo.CopyTo(tempPath, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                SysLog.LogMessager.WriteInfo("CopyFolder CopyTo failed Exception:" + ex.Message);
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors rethrown by nested calls pass through here too, so one failure is
                    // logged once per directory level on its way up.
                    SysLog.LogMessager.WriteInfo("CopyFolder failed Exception:" + ex.Message);
                    throw;
                }

            }
        }


        /// <summary>
        /// Adds the length of every readable file under folder, recursing into subfolders, to
        /// totalSize; the caller supplies the starting value. A missing folder adds nothing. A file
        /// whose length can't be read is logged and left out, so the sum can fall short.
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
        /// Copies sBackupPath into a new folder next to targetPath, named targetPath + "_" + 14
        /// time digits + "_AirBackup", and returns that new path. On any failure, or a missing
        /// source, it returns sBackupPath unchanged; BackupMedia compares against that to detect a
        /// failed copy. targetPath itself is only created, not written to.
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
                    // The time comes from the backup's Last Backup Date, or the folder's creation
                    // time. The leading underscore is a literal in the format, so the name looks
                    // like "_yyyyMMddHHmmss".
                    string name = GetLastBackupDate(bakDirPath).ToString("_yyyyMMddHHmmss");
                    if (!string.IsNullOrEmpty(name))
                    {
                        try
                        {
                            string destDirName = targetPath + name + "_AirBackup";
                            // When that name is taken, the source folder's creation time is tried
                            // instead. If that also exists, CreateDirectory leaves it as it is and
                            // CopyFolder overwrites files inside it.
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
                            // After a failed copy targetBackupPath still equals the source path; a
                            // partly written destination folder is left in place.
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
        /// Prefers Info.plist's Last Backup Date. A missing file, a non-dictionary root, an absent
        /// or null key, or a value Convert.ToDateTime rejects all fall back to the folder's
        /// creation time.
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
                    Dictionary<string, object> backupInfo = infoPlist as Dictionary<string, object>;
                    if (backupInfo.ContainsKey("Last Backup Date"))
                    {
                        try
                        {
                            object lastBackupDate = backupInfo["Last Backup Date"];
                            if (lastBackupDate != null)
                            {
                                return Convert.ToDateTime(lastBackupDate);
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
        /// Sets keyStr to valueStr, always stored as a string, in path\info.plist, adding the key
        /// if absent. Nothing happens when path is empty or missing, when the plist is missing, or
        /// when it parses to nothing or to an empty dictionary.
        /// </summary>
        public static void RecordBackupInfo(string keyStr, string valueStr, string path)
        {
            bool isWritten = false;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            string filename = Path.Combine(path, "info.plist");
            if (File.Exists(filename))
            {
                Dictionary<string, object> info = PListReadWrite.readPlist(filename) as Dictionary<string, object>;
                if ((info != null) && (info.Count > 0))
                {
                    if (info.ContainsKey(keyStr))
                    {
                        info[keyStr] = valueStr;
                    }
                    else
                    {
                        info.Add(keyStr, valueStr);
                    }
                    try
                    {
                        if (File.Exists(filename))
                        {
                            // The old file is deleted before writeXml runs; if the write then
                            // throws, the failure is only logged and the method returns without
                            // rethrowing.
                            File.Delete(filename);
                        }
                        // InsertLineBreaks is a static setting on PListReadWrite, so it stays on
                        // for later writes made anywhere through that class.
                        PListReadWrite.InsertLineBreaks = true;
                        PListReadWrite.writeXml(info, filename);
                        isWritten = true;
                    }
                    catch (Exception exception)
                    {
                        SysLog.LogMessager.WriteInfo(string.Format("Write info.plist Key-Value failed, reason: {0}", exception.Message));
                        isWritten = false;
                    }
                    SysLog.LogMessager.WriteInfo("Create Info Plist Result:" + isWritten.ToString());
                }
            }
        }
    }
}
