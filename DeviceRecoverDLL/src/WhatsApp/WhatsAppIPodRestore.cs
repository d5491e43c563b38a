/*
 * Merges a WhatsApp msgstore.db and the files in its Media folder into the backup at backupPath.
 * Restore reads chat ids from msgstore.db and copies each numerically named media file into the
 * backup as a key-named blob. It builds Manifest records for those files and for the folder tree
 * they need. It then passes the media list to WhatsAppAndroidToiPhone.MergeData, which merges the
 * messages into the backup's message database. Next it refreshes that database's Manifest entry
 * and inserts the new records, after checkManifestDB has dropped any whose Path already exists in
 * the WhatsApp shared domain.
 */
using AdHttpCommLibrary.Communicate.WhatsApp.entity;
using iOSBackup.Manifest.Model;
using CalrivioPodLib;
using SqliteDAO.DeviceData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using WathsAppManager;
using WhatsAppLib;
using WhatsAppLib.util;

namespace DeviceRecoverDLL.RecoveryDevice.WhatsApp
{
    public class WhatsAppIPodRestore : RecoveryDeviceBase
    {
        public void Restore(string backupPath, string sourceBackupPath, IPod pod, List<WhatsAppContactData> whatsAppContactDatas, List<OldWhatsAppMediaData> webWhatsAppMediaDatas)
        {
            LogMessager.WriteInfo("----------Start Merge WhatsApp ----------");
            string msgStorePath = Path.Combine(sourceBackupPath, "msgstore.db");
            // Maps a media id to its chat id. Media files whose id is missing here are not
            // restored, and the value "-1" gets no chat folder.
            Dictionary<int, string> keyRemoteJid = WhatsAppOperateDbUtil.getKeyRemoteJid(msgStorePath);
            string[] mediaFiles;
            try
            {
                // A missing or unreadable Media folder is logged and treated as empty, so only the
                // folder records and the message merge go ahead.
                mediaFiles = Directory.GetFiles(Path.Combine(sourceBackupPath, "Media"));
            }
            catch (Exception ex)
            {
                LogMessager.WriteWarn("Get WhatsApp Media Failed:" + ex.Message);
                mediaFiles = new string[0];
            }
            LogMessager.WriteInfo("Get media Local Files Count:" + mediaFiles.Length);
            List<WhatsAppMediaData> mediaList = new List<WhatsAppMediaData>();
            List<MBFileRecord> manifestRecords = new List<MBFileRecord>();
            // Built from the device version and backupPath, this DAL generates Manifest keys and
            // reads and updates Manifest.db.
            WhatsAppDataDAL whatsAppDataDAL = new WhatsAppDataDAL(new Version(pod.DeviceInfo.Version), backupPath, false);
            // Holds the folder paths that will get records. The Contains checks keep each path
            // once. "Message" and "Message/Media" are always present, plus one folder per chat id.
            List<string> folderPaths = new List<string>();
            folderPaths.Add("Message");
            folderPaths.Add("Message/Media");
            foreach (string chatJid in keyRemoteJid.Values)
            {
                if (chatJid != "-1" && !folderPaths.Contains("Message/Media/" + chatJid))
                {
                    folderPaths.Add("Message/Media/" + chatJid);
                }
            }
            // This inode counter is shared by the file and folder records and incremented once per
            // record, so each new record gets a distinct value.
            ulong nextInode = WhatsAppOperateDbUtil.GetLastLine(Path.Combine(backupPath, "Manifest.db"));
            for (int i = 0; i < mediaFiles.Length; i++)
            {
                // A fresh random 32-character lowercase name for each file. Its first two
                // characters become two nested folder levels.
                string uniqueName = GenerateUniqueId.Generate(32).ToLower();
                WhatsAppMediaData whatsAppMediaData = new WhatsAppMediaData();
                // Files whose name is not numeric are skipped.
                int mediaId;
                if (!int.TryParse(Tools.TryGetFileNameWithoutExtension(mediaFiles[i], true), out mediaId))
                {
                    continue;
                }
                whatsAppMediaData._id = mediaId;
                if (keyRemoteJid.ContainsKey(whatsAppMediaData._id))
                {
                    string value = keyRemoteJid[whatsAppMediaData._id];
                    // Chat id J, unique name ab12… and file 17.jpg give "/Media/J/a/b/ab12….jpg".
                    // That path goes into the merge data, and with "Message" in front it becomes
                    // the Manifest path.
                    whatsAppMediaData.thumb_image = string.Concat(new string[]
                    {
                        "/Media/",
                        value,
                        "/",
                        uniqueName[0].ToString(),
                        "/",
                        uniqueName[1].ToString(),
                        "/",
                        uniqueName,
                        Tools.TryGetExtension(mediaFiles[i])
                    });
                    mediaList.Add(whatsAppMediaData);
                    // Both nested folders are collected here so that folder records exist for them
                    // later.
                    if (!folderPaths.Contains("Message/Media/" + value + "/" + uniqueName[0].ToString()))
                    {
                        folderPaths.Add("Message/Media/" + value + "/" + uniqueName[0].ToString());
                    }
                    if (!folderPaths.Contains(string.Concat(new string[]
                    {
                        "Message/Media/",
                        value,
                        "/",
                        uniqueName[0].ToString(),
                        "/",
                        uniqueName[1].ToString()
                    })))
                    {
                        folderPaths.Add(string.Concat(new string[]
                        {
                            "Message/Media/",
                            value,
                            "/",
                            uniqueName[0].ToString(),
                            "/",
                            uniqueName[1].ToString()
                        }));
                    }
                    MBFileRecord mBFileRecord = new MBFileRecord();
                    mBFileRecord.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                    // File records carry the source file's length and protection class 3. Folder
                    // records use length 0 and class 0.
                    mBFileRecord.FileLength = new FileInfo(mediaFiles[i]).Length;
                    mBFileRecord.UserId = 501u;
                    mBFileRecord.GroupId = 501u;
                    mBFileRecord.Path = "Message" + whatsAppMediaData.thumb_image;
                    mBFileRecord.ProtectionClass = 3;
                    mBFileRecord.Mode = 33188;
                    mBFileRecord.inode = nextInode;
                    nextInode += 1uL;
                    mBFileRecord.flag = 3;
                    // The key comes from "Domain-Path" and is lowercased. Its first two characters
                    // name the subfolder the blob is copied into: key 5e90… goes to
                    // backupPath/5e/5e90….
                    string manifestKeySource = string.Format("{0}-{1}", mBFileRecord.Domain, mBFileRecord.Path);
                    mBFileRecord.key = whatsAppDataDAL.CreateManifestFileKey(manifestKeySource).ToLower();
                    try
                    {
                        DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(backupPath, mBFileRecord.key.Substring(0, 2)));
                        // If the copy fails, the error is logged and the Manifest record is left
                        // out. The item already added to mediaList is still passed to the merge.
                        File.Copy(mediaFiles[i], Path.Combine(directoryInfo.FullName, mBFileRecord.key));
                        manifestRecords.Add(mBFileRecord);
                    }
                    catch (Exception ex2)
                    {
                        LogMessager.WriteWarn("Copy file failed:" + ex2.ToString());
                    }
                }
            }
            LogMessager.WriteInfo("Create whatsappMedia Complete");
            // Folder records are built after all files, so their inode values follow those of the
            // files.
            foreach (string folderPath in folderPaths)
            {
                MBFileRecord folderRecord = new MBFileRecord();
                folderRecord.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                folderRecord.FileLength = 0L;
                folderRecord.UserId = 501u;
                folderRecord.GroupId = 501u;
                folderRecord.Path = folderPath;
                folderRecord.ProtectionClass = 0;
                folderRecord.Mode = 16877;
                folderRecord.inode = nextInode;
                nextInode += 1uL;
                folderRecord.flag = 0;
                string manifestKeySource = string.Format("{0}-{1}", folderRecord.Domain, folderRecord.Path);
                folderRecord.key = whatsAppDataDAL.CreateManifestFileKey(manifestKeySource).ToLower();
                manifestRecords.Add(folderRecord);
            }
            LogMessager.WriteInfo("Create whatsappFolder Complete");
            // Drops records whose paths the Manifest already has, so folders that already exist,
            // such as "Message", are not inserted again.
            manifestRecords = this.checkManifestDB(manifestRecords, backupPath, whatsAppDataDAL);
            // The message database blob already in the backup is the merge target. It sits in a
            // two-character subfolder, like the copied media blobs.
            string targetMsgStorePath = Path.Combine(backupPath, "7c", "7c7fba66680ef796b916b067077cc246adacf01d");
            WhatsAppAndroidToiPhone whatsAppAndroidToiPhone = new WhatsAppAndroidToiPhone();
            whatsAppAndroidToiPhone.MergeData(msgStorePath, targetMsgStorePath, mediaList, whatsAppContactDatas, webWhatsAppMediaDatas);
            LogMessager.WriteInfo("Merge Data Complete");
            long length;
            byte[] fileHash;
            // Length and hash are read after MergeData has run on this file, so the refreshed
            // Manifest entry matches its merged content.
            UpdateManifestDBFile(backupPath, "7c/7c7fba66680ef796b916b067077cc246adacf01d", out length, out fileHash);
            whatsAppDataDAL.UpdateManifestDB(backupPath, "7c7fba66680ef796b916b067077cc246adacf01d", length, fileHash);
            // Records are inserted sorted by Path. A parent folder's path is a prefix of its
            // children's paths, so it sorts before them.
            manifestRecords = manifestRecords.OrderBy((MBFileRecord p) => p.Path).ToList<MBFileRecord>();
            whatsAppDataDAL.InsertManifestDB(backupPath, manifestRecords);
            LogMessager.WriteInfo("----------End Merge WhatsApp ----------");
        }
        /// <summary>
        /// Returns the same list after removing in place any record whose Path matches one already
        /// stored under the WhatsApp shared domain. With no stored records, the list comes back
        /// unchanged.
        /// </summary>
        public List<MBFileRecord> checkManifestDB(List<MBFileRecord> mBFileRecords, string backupPath, WhatsAppDataDAL whatsAppDataDAL)
        {
            LogMessager.WriteInfo("In CheckManifestDB Method");
            List<MBFileRecord> existingRecords = whatsAppDataDAL.CreateManifestMBDBObject(backupPath, "AppDomainGroup-group.net.whatsapp.WhatsApp.shared");
            if (existingRecords == null || existingRecords.Count == 0)
            {
                return mBFileRecords;
            }
            foreach (MBFileRecord item in existingRecords)
            {
                // string.Equals compares paths ordinally and case-sensitively. Each stored record
                // scans the whole new list.
                mBFileRecords.RemoveAll((MBFileRecord p) => p.Path.Equals(item.Path));
            }
            return mBFileRecords;
        }
    }
}
