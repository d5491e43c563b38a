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
    /// <summary>
    /// Merges chat messages and media from an Android copy into an iPhone backup: copies media into
    /// the backup's hashed layout, adds file and folder records, merges the message store and
    /// updates the file index.
    /// </summary>
    public class WhatsAppIPodRestore : RecoveryDeviceBase
    {
        /// <summary>
        /// Media files are matched to chats by file name, which must be a numeric id found in the
        /// message store's key map. Files not in the map are skipped.
        /// </summary>
        public void Restore(string backupPath, string sourceBackupPath, IPod pod, List<WhatsAppContactData> whatsAppContactDatas, List<OldWhatsAppMediaData> webWhatsAppMediaDatas)
        {
            LogMessager.WriteInfo("----------Start Merge WhatsApp ----------");
            string text = Path.Combine(sourceBackupPath, "msgstore.db");
            Dictionary<int, string> keyRemoteJid = WhatsAppOperateDbUtil.getKeyRemoteJid(text);
            string[] array;
            try
            {
                // A missing or unreadable Media folder is logged and treated as empty, so messages
                // still merge without media.
                array = Directory.GetFiles(Path.Combine(sourceBackupPath, "Media"));
            }
            catch (Exception ex)
            {
                LogMessager.WriteWarn("Get WhatsApp Media Failed:" + ex.Message);
                array = new string[0];
            }
            LogMessager.WriteInfo("Get media Local Files Count:" + array.Length);
            List<WhatsAppMediaData> list = new List<WhatsAppMediaData>();
            List<MBFileRecord> list2 = new List<MBFileRecord>();
            WhatsAppDataDAL whatsAppDataDAL = new WhatsAppDataDAL(new Version(pod.DeviceInfo.Version), backupPath, false);
            // Every parent folder of a copied file needs its own folder record. The set starts
            // with the two fixed parents and gains one entry per chat, then per hashed subfolder.
            List<string> list3 = new List<string>();
            list3.Add("Message");
            list3.Add("Message/Media");
            foreach (string current in keyRemoteJid.Values)
            {
                // Entries of "-1" in the map get no chat folder.
                if (current != "-1" && !list3.Contains("Message/Media/" + current))
                {
                    list3.Add("Message/Media/" + current);
                }
            }
            // New records take inode numbers from here upward, one per file and then one per
            // folder, so each inserted record gets a distinct value.
            ulong num = WhatsAppOperateDbUtil.GetLastLine(Path.Combine(backupPath, "Manifest.db"));
            for (int i = 0; i < array.Length; i++)
            {
                // A random 32-character name. Its first two characters become two folder levels,
                // e.g. "ab12..." is stored under "/Media/<chat>/a/b/ab12...<ext>".
                string text2 = GenerateUniqueId.Generate(32).ToLower();
                WhatsAppMediaData whatsAppMediaData = new WhatsAppMediaData();
                // Files whose name is not numeric are skipped.
                int mediaId;
                if (!int.TryParse(Tools.TryGetFileNameWithoutExtension(array[i], true), out mediaId))
                {
                    continue;
                }
                whatsAppMediaData._id = mediaId;
                if (keyRemoteJid.ContainsKey(whatsAppMediaData._id))
                {
                    string value = keyRemoteJid[whatsAppMediaData._id];
                    whatsAppMediaData.thumb_image = string.Concat(new string[]
                    {
                        "/Media/",
                        value,
                        "/",
                        text2[0].ToString(),
                        "/",
                        text2[1].ToString(),
                        "/",
                        text2,
                        Tools.TryGetExtension(array[i])
                    });
                    list.Add(whatsAppMediaData);
                    if (!list3.Contains("Message/Media/" + value + "/" + text2[0].ToString()))
                    {
                        list3.Add("Message/Media/" + value + "/" + text2[0].ToString());
                    }
                    if (!list3.Contains(string.Concat(new string[]
                    {
                        "Message/Media/",
                        value,
                        "/",
                        text2[0].ToString(),
                        "/",
                        text2[1].ToString()
                    })))
                    {
                        list3.Add(string.Concat(new string[]
                        {
                            "Message/Media/",
                            value,
                            "/",
                            text2[0].ToString(),
                            "/",
                            text2[1].ToString()
                        }));
                    }
                    MBFileRecord mBFileRecord = new MBFileRecord();
                    // Only file records carry the real length and protection class 3. Folder
                    // records below use length 0 and class 0.
                    mBFileRecord.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                    mBFileRecord.FileLength = new FileInfo(array[i]).Length;
                    mBFileRecord.UserId = 501u;
                    mBFileRecord.GroupId = 501u;
                    mBFileRecord.Path = "Message" + whatsAppMediaData.thumb_image;
                    mBFileRecord.ProtectionClass = 3;
                    mBFileRecord.Mode = 33188;
                    mBFileRecord.inode = num;
                    num += 1uL;
                    mBFileRecord.flag = 3;
                    // The backup key is derived from "<domain>-<path>". Its first two characters
                    // name the subfolder that holds the copy.
                    string text3 = string.Format("{0}-{1}", mBFileRecord.Domain, mBFileRecord.Path);
                    mBFileRecord.key = whatsAppDataDAL.CreateManifestFileKey(text3).ToLower();
                    try
                    {
                        DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(backupPath, mBFileRecord.key.Substring(0, 2)));
                        // File.Copy does not overwrite, so an existing target fails here. The
                        // record is added only after a successful copy, so failed files stay out
                        // of the index.
                        File.Copy(array[i], Path.Combine(directoryInfo.FullName, mBFileRecord.key));
                        list2.Add(mBFileRecord);
                    }
                    catch (Exception ex2)
                    {
                        LogMessager.WriteWarn("Copy file failed:" + ex2.ToString());
                    }
                }
            }
            LogMessager.WriteInfo("Create whatsappMedia Complete");
            foreach (string current2 in list3)
            {
                MBFileRecord mBFileRecord2 = new MBFileRecord();
                mBFileRecord2.Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
                mBFileRecord2.FileLength = 0L;
                mBFileRecord2.UserId = 501u;
                mBFileRecord2.GroupId = 501u;
                mBFileRecord2.Path = current2;
                mBFileRecord2.ProtectionClass = 0;
                mBFileRecord2.Mode = 16877;
                mBFileRecord2.inode = num;
                num += 1uL;
                mBFileRecord2.flag = 0;
                string text4 = string.Format("{0}-{1}", mBFileRecord2.Domain, mBFileRecord2.Path);
                mBFileRecord2.key = whatsAppDataDAL.CreateManifestFileKey(text4).ToLower();
                list2.Add(mBFileRecord2);
            }
            LogMessager.WriteInfo("Create whatsappFolder Complete");
            // Drops new records whose path already exists in the backup's index for this domain,
            // so existing folders are not inserted twice.
            list2 = this.checkManifestDB(list2, backupPath, whatsAppDataDAL);
            string text5 = Path.Combine(backupPath, "7c", "7c7fba66680ef796b916b067077cc246adacf01d");
            WhatsAppAndroidToiPhone whatsAppAndroidToiPhone = new WhatsAppAndroidToiPhone();
            whatsAppAndroidToiPhone.MergeData(text, text5, list, whatsAppContactDatas, webWhatsAppMediaDatas);
            LogMessager.WriteInfo("Merge Data Complete");
            long length;
            byte[] value2;
            // The message store is rewritten in place under this fixed key, so its length and
            // metadata are read again and written back to the index.
            UpdateManifestDBFile(backupPath, "7c/7c7fba66680ef796b916b067077cc246adacf01d", out length, out value2);
            whatsAppDataDAL.UpdateManifestDB(backupPath, "7c7fba66680ef796b916b067077cc246adacf01d", length, value2);
            // Sorted by path, so each parent folder is inserted before the files under it.
            list2 = list2.OrderBy((MBFileRecord p) => p.Path).ToList<MBFileRecord>();
            whatsAppDataDAL.InsertManifestDB(backupPath, list2);
            LogMessager.WriteInfo("----------End Merge WhatsApp ----------");
        }
        /// <summary>
        /// Removes in place every record whose path already appears in the backup's index for this
        /// domain, then returns the same list. An empty or null index leaves the list unchanged.
        /// </summary>
        public List<MBFileRecord> checkManifestDB(List<MBFileRecord> mBFileRecords, string backupPath, WhatsAppDataDAL whatsAppDataDAL)
        {
            LogMessager.WriteInfo("In CheckManifestDB Method");
            List<MBFileRecord> list = whatsAppDataDAL.CreateManifestMBDBObject(backupPath, "AppDomainGroup-group.net.whatsapp.WhatsApp.shared");
            if (list == null || list.Count == 0)
            {
                return mBFileRecords;
            }
            foreach (MBFileRecord item in list)
            {
                mBFileRecords.RemoveAll((MBFileRecord p) => p.Path.Equals(item.Path));
            }
            return mBFileRecords;
        }
    }
}
