/*
 * Copies one app's chat database and its attachment files from a source iOS backup into a target
 * backup, then brings the target's file index into line with the copied files.
 * MergeInsertDataToDataBase handles the chats the user selected and renames attachment paths
 * through a map supplied by the DAL. CloneAppDataToDataBase copies every attachment record that
 * matches a domain and path pattern. Both entry points check the DAL and both paths, read version
 * information from the InfoHelpSingle singleton, and call CopyDataBase. They then run one of four
 * attachment routines, chosen by whether the source and target major versions are below 10, and
 * finish with UpdateManifest. Backups below major version 10 keep their index in an mbdb file that
 * is read whole, changed in memory and written back. Newer backups get new records through the
 * DAL's InsertManifestDB.
 */
using iOSBackup.Manifest.Model;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.BackupTools;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.Viber
{
    /// <summary>
    /// Moves one app's chat database and attachment files from a source backup into the current
    /// (target) backup and keeps the target's file index in step. Backups at major version 10 or
    /// higher use two-character subfolders and a manifest database; lower versions keep files flat
    /// and use an mbdb index.
    /// </summary>
    public class ViberDeviceRecovery : RecoveryDeviceBase
    {

        /// <summary>
        /// Holds every piece of state shared between the steps: the chat list, the attachment
        /// rename map viberAttaList, the database key and path, the layout flag isOverTenVersion,
        /// and the manifest helpers. Every method except the constructors reads through it, so
        /// Merge and Clone depend on the values CopyDataBase and GetSourceBackupInfo leave here.
        /// </summary>
        private ViberDataDAL _dataDal;
        /// <summary>
        /// Exact domain used by the Merge paths to pick attachment records; the Clone paths instead
        /// match any domain containing _viberLikeDomainName, case-insensitively.
        /// </summary>
        private const string _viberDomainName = "AppDomainGroup-group.viber.share.container";
        /// <summary>
        /// The Clone paths lowercase each record's domain before calling Contains with this value,
        /// so it has to stay lowercase for any record to match.
        /// </summary>
        private const string _viberLikeDomainName = "viber";

        /// <summary>
        /// Both paths must be non-empty for Merge or Clone to do anything. The source backup
        /// supplies files, but UpdateManifest also rewrites the source's index entry for the
        /// database.
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// The target backup receives every copied file and every new index record.
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// This constructor leaves both backup paths empty, so MergeInsertDataToDataBase and
        /// CloneAppDataToDataBase return false at their path check when built this way.
        /// </summary>
        public ViberDeviceRecovery(ViberDataDAL dataDal)
        {
            _dataDal = dataDal;
            // _isEncrypt is a base-class field filled from the DAL. No code in this class reads
            // it.
            _isEncrypt = _dataDal.GetBackupEnctyptionType();
        }

        /// <summary>
        /// This constructor does not set _isEncrypt, unlike the single-argument one.
        /// </summary>
        public ViberDeviceRecovery(ViberDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            // The DAL passed here is used as given. Paths are stored without being checked; Merge
            // and Clone do the empty-path check later.
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// Returns at most one chat: only the first selected, non-deleted entry is taken, even when
        /// several match. Merge only checks that the list is non-empty before copying the database.
        /// </summary>
        public List<ViberChatModel> GetRecoverDeviceData()
        {
            // A missing DAL gives null rather than an empty list. MergeInsertDataToDataBase treats
            // null and empty the same way and skips the database copy.
            if (_dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ViberDataDAL is null.");
                return null;
            }

            List<ViberChatModel> tDevChatModelList = new List<ViberChatModel>();
            // When the DAL has no chat list, the result is an empty list and not null.
            if (_dataDal.AddViberChatItemList != null)
            {
                List<ViberChatModel> tChatModel = _dataDal.AddViberChatItemList.FindAll(n => n.IsSelected == true && n.IsDeleteData == false);
                if (tChatModel != null && tChatModel.Count > 0)
                {
                    // Only the first match in list order is kept. For example, with three selected
                    // live chats only the one at the lowest index is returned.
                    tDevChatModelList.Add(tChatModel[0]);
                }
            }
            // This is empty when nothing is selected or every selected chat is marked deleted.
            return tDevChatModelList;
        }

        /// <summary>
        /// Unlike GetRecoverDeviceData, this returns every selected chat marked as deleted, not
        /// just the first.
        /// </summary>
        public List<ViberChatModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ViberDataDAL is null.");
                return null;
            }

            List<ViberChatModel> tDevChatModelList = new List<ViberChatModel>();
            if (_dataDal.AddViberChatItemList != null)
            {
                // The filter is the mirror of GetRecoverDeviceData. It keeps selected entries
                // whose IsDeleteData flag is true.
                List<ViberChatModel> tChatModel = _dataDal.AddViberChatItemList.FindAll(n => n.IsSelected == true && n.IsDeleteData == true);
                if (tChatModel != null)
                {
                    // Items are copied into a new list, so adding to or removing from the result
                    // leaves the DAL's list unchanged. The chat objects themselves are still
                    // shared.
                    foreach (var item in tChatModel)
                    {
                        tDevChatModelList.Add(item);
                    }
                }
            }
            return tDevChatModelList;
        }
    
        /// <summary>
        /// Order matters: database copy, then attachment transfer, then UpdateManifest. A database
        /// copy failure is logged and returns false before attachments and the index update run.
        /// </summary>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ViberDataDAL is null.");
                return false;
            }

            // A null or empty path on either side stops here, before any singleton lookup or file
            // work.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // The source and target versions come from this singleton and not from the backup
            // folders. The same instance is read again by UpdateManifest and the transfer
            // routines.
            ToolsHelper.Tool.InfoHelpSingle tInfoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            // For an iCloud9 backup the source info is not read from disk, and only the source
            // version is recorded on the DAL.
            if (!tInfoHelper.IsiCloud9Backup)
            {
                // The source version and source path are handed to the DAL so that later DAL calls
                // such as CopyDataBase can work with the source backup.
                _dataDal.GetSourceBackupInfo(tInfoHelper.SourceiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = tInfoHelper.SourceiOSVersion;
            }

            try
            {
                // By this point the DAL is known to be non-null, so this result is a list,
                // possibly an empty one.
                List<ViberChatModel> tViberRecoverModels = GetRecoverDeviceData();
                if (tViberRecoverModels != null && tViberRecoverModels.Count > 0)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Ready common data insert to viber count:" + tViberRecoverModels.Count);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge ViberData start");
                    // CopyDataBase is called once however many chats are selected. The chat list
                    // only decides whether it runs.
                    _dataDal.CopyDataBase();
                    ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge ViberData finished");
                }
                else {
                    // With no selected chat the database is not copied. The attachment step and
                    // UpdateManifest still run, and the method still returns true.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get recovery viber is null.");
                }
               
            }
            catch (Exception ex)
            {
                // An exception from the chat lookup or the database copy ends the merge with
                // false. No attachment or index work has run yet at that point.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert line data Failed. Message:" + ex.ToString());
                return false;
            }


            // The attachment map comes from the DAL; when it is null or empty no attachment files
            // are moved, but UpdateManifest still runs.
            if (_dataDal.viberAttaList != null && _dataDal.viberAttaList.Count > 0)
            {
                // The four branches cover every pairing of old and new layouts, split at major
                // version 10, for source and target. Exactly one runs.
                if (tInfoHelper.SourceiOSVersion.Major < 10 && tInfoHelper.TargetIOSVersion.Major < 10)
                {             
                    // Example: a source at major 8 and a target at major 9 take this branch. Both
                    // sides use flat files and mbdb indexes.
                    TransferLineAttachement();
                }
                else if (tInfoHelper.SourceiOSVersion.Major >= 10 && tInfoHelper.TargetIOSVersion.Major < 10)
                {
                    // The source uses two-character subfolders and the target is flat, so files
                    // move out of subfolders and into the target mbdb.
                    TransferAttachmentHightToLow();
                }
                else if (tInfoHelper.SourceiOSVersion.Major < 10 && tInfoHelper.TargetIOSVersion.Major >= 10)
                {
                    // Example: a source at major 9 and a target at major 12 take this branch. It
                    // reads the flat source mbdb and writes into the target's subfolders through
                    // InsertManifestDB.
                    TransferAttachmentLowToHight();
                }
                else if (tInfoHelper.SourceiOSVersion.Major >= 10 && tInfoHelper.TargetIOSVersion.Major >= 10)
                {
                    // Both sides use subfolders, and new records reach the target only through
                    // InsertManifestDB.
                    TransferAttachmentHightToHight();
                }
            }

            // Failures inside the attachment routines and UpdateManifest are logged there and not
            // rethrown, so reaching this line returns true whatever they did.
            UpdateManifest();
            return true;
        }

        /// <summary>
        /// Clones all app files rather than the chosen chats. Like Merge, a database copy failure
        /// is logged and returns false.
        /// </summary>
        public override bool CloneAppDataToDataBase()
        {
            // These guards match MergeInsertDataToDataBase. A missing DAL or path returns false
            // before anything is copied.
            if (_dataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ViberDataDAL is null.");
                return false;
            }

            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Version detection and source setup mirror the Merge path, so the DAL holds the same
            // source details before the copy.
            ToolsHelper.Tool.InfoHelpSingle tInfoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            if (!tInfoHelper.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(tInfoHelper.SourceiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = tInfoHelper.SourceiOSVersion;
            }

            try
            {
                // There is no chat-selection gate here. The database copy always runs once the
                // guards have passed.
                _dataDal.CopyDataBase();
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Merge ViberData finished");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Insert line data Failed. Message:" + ex.ToString());
                return false;
            }
        
            // No attachment map is needed here; each Copy method selects files by domain and path
            // pattern instead.
            if (tInfoHelper.SourceiOSVersion.Major < 10 && tInfoHelper.TargetIOSVersion.Major < 10)
            {
                // Both sides are flat, so files keep their key and are listed in the target mbdb.
                CopyAppAttachementLowToLow();
            }
            else if (tInfoHelper.SourceiOSVersion.Major >= 10 && tInfoHelper.TargetIOSVersion.Major < 10)
            {
                CopyAppAttachmentHightToLow();
            }
            else if (tInfoHelper.SourceiOSVersion.Major < 10 && tInfoHelper.TargetIOSVersion.Major >= 10)
            {
                // The source is flat and the target uses subfolders, so new records go to the
                // manifest database one file at a time.
                CopyAppAttachmentLowToHight();
            }
            else if (tInfoHelper.SourceiOSVersion.Major >= 10 && tInfoHelper.TargetIOSVersion.Major >= 10)
            {
                CopyAppAttachmentHightToHight();
            }
         
            // UpdateManifest runs after the attachment routine, and the method returns true
            // whatever that routine logged.
            UpdateManifest();
            return true;
        }

        /// <summary>
        /// Writes the working database file into the target backup, then refreshes the index
        /// entries for dbKeyName in both source and target. Any exception is logged and swallowed,
        /// so callers cannot tell whether it failed.
        /// </summary>
        private void UpdateManifest()
        {
            // The singleton supplies the source version. The target layout is taken from the DAL's
            // isOverTenVersion flag instead.
            ToolsHelper.Tool.InfoHelpSingle tInfoHelper = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            try
            {
                // With an empty target path the method does nothing, and no index is touched.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string tTargetdbBackupPath = "";
                    string tTargetBackupPath = "";
                    // The new layout stores a file under a folder named by the key's first two
                    // characters. For example, key "ab12..." goes to <backup>/ab/ab12...; the old
                    // layout stores it directly under <backup>.
                    if (_dataDal.isOverTenVersion)
                    {
                        // Substring(0, 2) throws when dbKeyName is null or shorter than two
                        // characters. The catch at the end of this method then logs it and ends
                        // the whole update.
                        var tRangePath = _dataDal.dbKeyName.Substring(0, 2);
                        tTargetBackupPath = Path.Combine(_currentBackupPath, tRangePath);
                        tTargetdbBackupPath = Path.Combine(tTargetBackupPath, _dataDal.dbKeyName);
                    }
                    else {
                        tTargetBackupPath = _currentBackupPath;
                        tTargetdbBackupPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }
                    //执行数据库文件合并
                    if (File.Exists(_dataDal.dbPath))
                    {
                        // The size and content are taken from the DAL's working copy at dbPath,
                        // not from the source backup.
                        FileInfo tFileInfo = new FileInfo(_dataDal.dbPath);
                        // The existing target file is replaced only if it could be deleted first;
                        // otherwise the old file stays in place and is still re-indexed below.
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(tTargetdbBackupPath))
                        {
                            // CopyTo is called without the overwrite flag, so it relies on the
                            // delete just above having removed the old target file.
                            tFileInfo.CopyTo(tTargetdbBackupPath);
                        }
                    }
                    string tSourceBackupPath = "";
                    // The source layout is decided by the singleton's source version,
                    // independently of the target flag used above. For example, a source at major
                    // 11 with a flat target still looks in the source's subfolder.
                    if (tInfoHelper.SourceiOSVersion.Major >= 10)
                    {
                        var tRangePath = _dataDal.dbKeyName.Substring(0, 2);
                        tSourceBackupPath = Path.Combine(_sourceBackupPath, tRangePath);
                    }
                    else
                    {
                        tSourceBackupPath = _sourceBackupPath;
                    }
                    // The source database path is checked before its index entry is refreshed from
                    // the file on disk.
                    CheckDBIsOpen(Path.Combine(tSourceBackupPath, _dataDal.dbKeyName));
          
                    // The source backup's index entry for the database is also recalculated, so
                    // its recorded length and hash match the file.
                    if (tInfoHelper.SourceiOSVersion.Major >= 10)
                    {
                        long fileLength;
                        byte[] dataHash;
                        // The length and hash are measured from the file in its subfolder. The
                        // manifest update that follows is given the backup root, because the
                        // manifest database lives there and not in the subfolder.
                        UpdateManifestDBFile(tSourceBackupPath, _dataDal.dbKeyName, out fileLength, out dataHash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, fileLength, dataHash);
                    }
                    else
                    {
                        // For a flat source, the database entry in the source mbdb is refreshed
                        // from the file in the backup root.
                        UpdateTargetBackupItemMBDBFile(tSourceBackupPath, _dataDal.dbKeyName);
                    }


                    if (_dataDal.isOverTenVersion)
                    {
                        long fileLength;
                        byte[] dataHash;
                        UpdateManifestDBFile(tTargetBackupPath, _dataDal.dbKeyName, out fileLength, out dataHash);
                        // The target is refreshed the same way as a new-layout source: measure the
                        // file in its subfolder, then record length and hash in the target
                        // manifest at the root.
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, fileLength, dataHash);
                    }
                    else
                    {
                        // When the database record came from the source backup, it is appended to
                        // the target mbdb before the entry is refreshed. Otherwise the target
                        // index would have no entry for the copied file.
                        if (_dataDal.IsFromSource)
                        {

                            // The whole target mbdb is read, the DAL's stored record for the
                            // database is appended, and the full list is written back before the
                            // entry is refreshed.
                            List<MBFileRecord> tReadTargetFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_currentBackupPath);
                            tReadTargetFiles.Add(_dataDal.DBMbfile);
                            WriteNewBackupItemMbdbFiles(tReadTargetFiles, _currentBackupPath);
                        }
                        // This refresh runs whether or not a record was appended just above, so an
                        // existing target entry is also brought up to date.
                        UpdateTargetBackupItemMBDBFile(tTargetBackupPath, _dataDal.dbKeyName);
                    }
                }

            }
            catch (Exception)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
            }
        }

        #region TransferAttachement

          /// <summary>
        /// 低版本相互直接附件转移到相同版本的设备
        /// </summary>
        private void TransferLineAttachement()
        {
            // Keys of this map are path fragments found in source records, and values are their
            // replacements in the target.
            Dictionary<string, string> tAttachementPair = _dataDal.viberAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferLineAttachement method.Merge Line copy attachement files");
            if (tAttachementPair == null || tAttachementPair.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both indexes are read in full before any copying. The target list is changed only in
            // memory until the single write at the end of the method.
            List<MBFileRecord> tSourceFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_sourceBackupPath);
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> tTargetFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_currentBackupPath);
            if (tSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            // Example: key "Attachments/a" and value "Attachments/b" turn the source path
            // "Documents/Attachments/a/1.jpg" into "Documents/Attachments/b/1.jpg". That changes
            // the file key, so the file is stored under a new name in the target.
            foreach (var item in tAttachementPair)
            {
                // This is a substring match on the path, so one key can select several records,
                // for example every file under a renamed folder.
                List<MBFileRecord> sourceFindItem = tSourceFiles.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _viberDomainName; });
                if (sourceFindItem == null || sourceFindItem.Count == 0)
                {
                    continue;
                }

                foreach (var findItem in sourceFindItem)
                {
                    if (findItem == null)
                    {
                        continue;
                    }

                    // In the flat layout a file is stored directly under the backup root, named by
                    // its key.
                    string iSourceFilePath = Path.Combine(_sourceBackupPath, findItem.key);
                    // The key is derived from domain and path, so the renamed path gives a new
                    // file key and a new file name in the target.
                    string pathStr = findItem.Path.Replace(item.Key, item.Value);
                    MBFileRecord iMbFileRecord = CreateMBFileRecordObject(findItem, pathStr);

                    // The destination uses the key computed from the renamed path, so it differs
                    // from the source file name whenever the path changed.
                    string tDestFilePath = Path.Combine(_currentBackupPath, iMbFileRecord.key);
                    // A destination file that already exists is neither overwritten nor
                    // re-indexed.
                    if (!File.Exists(tDestFilePath))
                    {

                        // An index record is added only if no target record already has the same
                        // path and domain, so no duplicate entries are created.
                        if (!(tTargetFiles.Find((MBFileRecord t) => { return t.Path == iMbFileRecord.Path && t.Domain == iMbFileRecord.Domain; }) != null))
                        {
                            tTargetFiles.Add(iMbFileRecord);
                        }
                        // The index record may already have been added before this copy runs.
                        // Non-zero results other than RetCode.Ex_Op_NoSpace_PC are not acted on,
                        // and the loop moves to the next record.
                        int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                        // The result -39 stops copying for the current map entry only; the outer
                        // loop continues with the next key.
                        if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            break;
                        }
                    }
                }
            }

            //删除
            List<MBFileRecord> tVoiceList = tTargetFiles.FindAll((MBFileRecord t) => { return t.Domain == _viberDomainName &&  t.Path.Contains("Voicemail") ; }).OrderBy((MBFileRecord s) => { return s.Path; }).ToList();
            for (int j = 0; j < tVoiceList.Count; j++)
            {
                // The records are taken out here and added back below, so after the refresh they
                // sit at the end of the list in path order.
                tTargetFiles.Remove(tVoiceList[j]);
            }

            try
            {
                foreach (var item in tVoiceList)
                {
                    // Despite the variable name, this points into the target backup. The hash is
                    // recomputed from the file that is actually in the target.
                    string iSourceFilePath = Path.Combine(_currentBackupPath, item.key);
                    // When the file is missing, the record is added back with its old hash
                    // unchanged.
                    if (File.Exists(iSourceFilePath))
                    {
                        // The returned hash replaces DataHash only when it differs.
                        string hash = ToolsHelper.BackupTools.mbdb.UpdateMBDBContentFileInfo(iSourceFilePath, item);
                        if (item.DataHash != hash)
                        {
                            item.DataHash = hash;
                        }
                    }

                    // Re-adding by key keeps one record per key even when the list held the same
                    // key more than once.
                    if (!(tTargetFiles.Find((MBFileRecord t) => { return t.key  == item.key; }) != null))
                    {
                        tTargetFiles.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the re-adding partway. Voicemail records not yet re-added
                // stay out of the list written below, because they were removed before this loop.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer voiceMail attachment failed.Message:" + ex.ToString());
            }

            // The whole in-memory list replaces the target mbdb, including records added during
            // the loop above.
            WriteNewBackupItemMbdbFiles(tTargetFiles, _currentBackupPath);
        }

        /// <summary>
        /// 低版本附件转移到高版本的设备
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            // Unlike the routines with a flat target, this one writes no mbdb and has no voicemail
            // step. New records reach the target only through InsertManifestDB.
            Dictionary<string, string> attachementPair = _dataDal.viberAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge line copy attachement files");
            if (attachementPair == null || attachementPair.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<MBFileRecord> tReadSourceFiles = null;
            List<MBFileRecord> tReadTargetFiles = null;
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                tReadSourceFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_sourceBackupPath);
                // The target list comes from the DAL because the target uses the newer layout. It
                // is used only for duplicate checks and is never written back.
                tReadTargetFiles = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _viberDomainName);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }

            // This list keeps growing across all map entries and is never cleared between them.
            List<MBFileRecord> mDBModelList = new List<MBFileRecord>();
            if (tReadSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            // An empty source index ends the routine before any entry is processed.
            if (tReadSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }


            foreach (var item in attachementPair)
            {
                List<MBFileRecord> sourceFindItem = tReadSourceFiles.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _viberDomainName; });
                if (sourceFindItem == null || sourceFindItem.Count == 0)
                {
                    continue;
                }

                foreach (var findItem in sourceFindItem)
                {
                    if (findItem == null)
                    {
                        continue;
                    }

                    // The source is flat, so its file sits at the root under its original key.
                    string iSourceFilePath = Path.Combine(_sourceBackupPath, findItem.key);
                    string pathStr = findItem.Path.Replace(item.Key, item.Value);
                    MBFileRecord iMbFileRecord = CreateMBFileRecordObject(findItem, pathStr);
                    // The target subfolder comes from the new key's first two characters, not from
                    // the source key's, because renaming the path changes the key.
                    string tempRangePath = iMbFileRecord.key.Substring(0, 2);
                    string tDestFilePath = Path.Combine(Path.Combine(_currentBackupPath, tempRangePath), iMbFileRecord.key);
                    if (!File.Exists(tDestFilePath))
                    {
                        // Besides the target manifest check, this also skips keys already queued
                        // in mDBModelList, because that list builds up across every map entry.
                        if (!(tReadTargetFiles.Find((MBFileRecord t) => { return t.Path == iMbFileRecord.Path && t.Domain == iMbFileRecord.Domain; }) != null) && !(mDBModelList.Find((MBFileRecord mbob) => { return mbob.key == iMbFileRecord.key; }) != null))
                        {
                            mDBModelList.Add(iMbFileRecord);
                        }
                        // A record can be queued even when its copy later fails, as the copy
                        // result is checked only for RetCode.Ex_Op_NoSpace_PC.
                        int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                        if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            // Breaking here leaves only the current map entry. The insert below
                            // still runs for that entry with everything queued so far.
                            break;
                        }
                    }
                  
                }

                try
                {
                    // This runs once per map entry with the whole list built so far, so records
                    // from earlier entries are passed again. A failure is logged and the loop
                    // moves to the next entry.
                    _dataDal.InsertManifestDB(_currentBackupPath, mDBModelList);
                }
                catch (Exception e)
                {
                    // A failed insert for one map entry does not stop later entries, and those
                    // later inserts still include the earlier records.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer Line attachment failed.Message:" + e.ToString());
                    continue;
                }
            }
        }

        /// <summary>
        /// 高版本附件转移到低版本的设备
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            Dictionary<string, string> attachementPair = _dataDal.viberAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge line copy attachement files");
            if (attachementPair == null || attachementPair.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The target is flat, so its whole mbdb is loaded, changed in memory and written back
            // at the end.
            List<MBFileRecord> tReadTargetFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_currentBackupPath);
            if (tReadTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> tReadSourceFiles = null;
            // The source records come from the DAL's manifest reader for the exact domain, because
            // the source uses the newer layout.
            tReadSourceFiles = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _viberDomainName);
            if (tReadSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tReadSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            if (tReadSourceFiles != null && tReadSourceFiles.Count > 0)
            {
                foreach (var item in attachementPair)
                {
                    List<MBFileRecord> sourceFindItem = tReadSourceFiles.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _viberDomainName; });
                    if (sourceFindItem == null || sourceFindItem.Count == 0)
                    {
                        continue;
                    }

                    foreach (var findItem in sourceFindItem)
                    {
                        if (findItem == null)
                        {
                            continue;
                        }

                        // The source is in the new layout, so the file sits under a subfolder
                        // named by the first two characters of its key.
                        string tRangePath = findItem.key.Substring(0, 2);
                        string iSourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tRangePath), findItem.key);
                        string pathStr = findItem.Path.Replace(item.Key, item.Value);
                        MBFileRecord iMbFileRecord = CreateMBFileRecordObject(findItem, pathStr);
                        // The target is flat, so the renamed file goes directly under the target
                        // root.
                        string tDestFilePath = Path.Combine(_currentBackupPath, iMbFileRecord.key);
                        if (!File.Exists(tDestFilePath))
                        {
                            if (!(tReadTargetFiles.Find((MBFileRecord t) => { return t.Path == iMbFileRecord.Path && t.Domain == iMbFileRecord.Domain; }) != null))
                            {
                                tReadTargetFiles.Add(iMbFileRecord);
                            }

                            // As in the other routines, the record may already be in the target
                            // list even if this copy does not produce a file.
                            int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                            if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                // Only the current map entry stops. Voicemail refresh and the mbdb
                                // write still run afterwards.
                                break;
                            }
                        }
                    }
                }
            }

            //删除
            List<MBFileRecord> tVoiceList = tReadTargetFiles.FindAll((MBFileRecord t) => { return t.Domain == _viberDomainName && t.Path.Contains("Voicemail") ; }).OrderBy((MBFileRecord s) => { return s.Path; }).ToList();
            for (int j = 0; j < tVoiceList.Count; j++)
            {
                tReadTargetFiles.Remove(tVoiceList[j]);
            }

            try
            {
                foreach (var item in tVoiceList)
                {
                    string iSourceFilePath = Path.Combine(_currentBackupPath, item.key);
                    if (File.Exists(iSourceFilePath))
                    {
                        string hash = ToolsHelper.BackupTools.mbdb.UpdateMBDBContentFileInfo(iSourceFilePath, item);
                        if (item.DataHash != hash)
                        {
                            item.DataHash = hash;
                        }
                    }

                    if (!(tReadTargetFiles.Find((MBFileRecord t) => { return t.key == item.key; }) != null))
                    {
                        // Each voicemail record goes back once, keyed by its key, after its hash
                        // has been refreshed.
                        tReadTargetFiles.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown here, voicemail records not yet re-added are missing
                // from the list written below.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
            // The rewritten list replaces the flat target's mbdb.
            WriteNewBackupItemMbdbFiles(tReadTargetFiles, _currentBackupPath);
        }
    
        /// <summary>
        /// 高版本附件移动到高版本的设备
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            Dictionary<string, string> tAttachementPair = _dataDal.viberAttaList;

            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge line copy attachement files");
            if (tAttachementPair == null || tAttachementPair.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The version singleton is fetched here, but the copy decisions below depend only on
            // the DAL lists.
            InfoHelpSingle tInfoHelper = InfoHelpSingle.CreateInstence();
            List<MBFileRecord> tReadTargetFiles = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _viberDomainName);
            // Records collected across every map entry, inserted in one call at the end rather
            // than once per entry as in TransferAttachmentLowToHight.
            List<MBFileRecord> tTransferList = new List<MBFileRecord>();
            if (tReadTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }


            List<MBFileRecord> tReadSourceFiles = null;

            // The source list comes from the DAL for the exact domain, like the target list above.
            tReadSourceFiles = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _viberDomainName);
            if (tReadSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tReadSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }


            foreach (var item in tAttachementPair)
            {
                List<MBFileRecord> sourceFindItem = tReadSourceFiles.FindAll(p => { return p.Path.Contains(item.Key) && p.Domain == _viberDomainName; });
                if (sourceFindItem == null || sourceFindItem.Count == 0)
                {
                    continue;
                }

                foreach (var findItem in sourceFindItem)
                {
                    if (findItem == null)
                    {
                        continue;
                    }

                    // Source and target subfolders are computed separately, because the source key
                    // and the renamed key usually start with different characters.
                    string tRangePath = findItem.key.Substring(0, 2);
                    string iSourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tRangePath), findItem.key);
                    string pathStr = findItem.Path.Replace(item.Key, item.Value);
                    MBFileRecord iMbFileRecord = CreateMBFileRecordObject(findItem, pathStr);
                    string tempRangePath = iMbFileRecord.key.Substring(0, 2);
                    string tDestFilePath = Path.Combine(Path.Combine(_currentBackupPath, tempRangePath), iMbFileRecord.key);
                    if (!File.Exists(tDestFilePath))
                    {
                        // Records are queued only when absent from the target manifest. Because
                        // each renamed path gives a new key, the same key can't be queued twice
                        // within one map entry.
                        if (!(tReadTargetFiles.Find((MBFileRecord t) => { return t.Path == iMbFileRecord.Path && t.Domain == iMbFileRecord.Domain; }) != null))
                        {
                            tTransferList.Add(iMbFileRecord);
                        }
                        // Files already present at the destination are skipped without a copy and
                        // without being queued.
                        int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                        if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            // The break leaves only the current map entry. Queued records are
                            // still inserted below.
                            break;
                        }

                    }
                }
            }

            try
            {
                // The insert is skipped when nothing new was queued.
                if (tTransferList.Count > 0)
                {
                    // A single insert covers every record queued by all map entries.
                    _dataDal.InsertManifestDB(_currentBackupPath, tTransferList);
                }

            }
            catch (Exception ex)
            {
                // An insert failure is only logged. Files already copied stay in the target
                // without new manifest records.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());                
            }
        }

        /// <summary>
        /// 拷贝与Viber相关的附件/低版本到低版本设备
        /// </summary>
        private void CopyAppAttachementLowToLow() {
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferLineAttachement method.Clone Viber copy attachement files LowtoLow");
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");

            // The target mbdb is loaded first. A missing target index ends the routine before the
            // source is read.
            List<MBFileRecord> tTargetFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_currentBackupPath);
            if (tTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            // ToLower is applied only to the domain; the path checks stay case-sensitive.
            List<MBFileRecord> tSourceFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_sourceBackupPath).FindAll(p => { return p.Domain.ToLower().Contains(_viberLikeDomainName) && (p.Path.Contains("Documents/Attachments") || p.Path.StartsWith("com.viber")); });
            if (tSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file Count is Zero.");
                return;
            }

            try
            {
                // Records are cloned without renaming, so the destination file name is the same
                // key as in the source.
                foreach (var findItem in tSourceFiles)
                {
                    if (findItem == null)
                    {
                        continue;
                    }

                    string iSourceFilePath = Path.Combine(_sourceBackupPath, findItem.key);

                    // In the flat target the file goes directly under the root, named by the
                    // unchanged key.
                    string tDestFilePath = Path.Combine(_currentBackupPath, findItem.key);
                    if (!File.Exists(tDestFilePath))
                    {

                        if (!(tTargetFiles.Find((MBFileRecord t) => { return t.Path == findItem.Path && t.Domain == findItem.Domain; }) != null))
                        {
                            // The source record object itself is added to the target list, not a
                            // copy of it.
                            tTargetFiles.Add(findItem);
                        }
                        int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                        if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            // Unlike the Merge routines, this break ends the whole loop, so no
                            // later source files are copied.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, the records gathered so far are still written by the line
                // below.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer Viber attachment failed.Message:" + ex.ToString());
            }

            WriteNewBackupItemMbdbFiles(tTargetFiles, _currentBackupPath);
        }

        /// <summary>
        /// 拷贝与Viber相关的附件/低版本到高版本设备
        /// </summary>
        private void CopyAppAttachmentLowToHight() {
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferLineAttachement method.Clone Viber copy attachement files LowtoHight");
            List<MBFileRecord> tSourceFiles = null;
            List<MBFileRecord> tTargetFiles = null;
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                // Reading and filtering the source sit inside the try, so a failure there is
                // logged and the routine returns without copying.
                tSourceFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_sourceBackupPath).FindAll(p => { return p.Domain.ToLower().Contains(_viberLikeDomainName) && ( p.Path.Contains("Documents/Attachments")  || p.Path.StartsWith("com.viber")); });
                // The target records are loaded with the lowercase domain fragment, matching the
                // domain filter used on the source.
                tTargetFiles = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _viberLikeDomainName);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }

            // Holds every record queued so far. It is passed whole to InsertManifestDB after each
            // new file.
            List<MBFileRecord> mDBModelList = new List<MBFileRecord>();
            if (tSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var findItem in tSourceFiles)
            {
                if (findItem == null)
                {
                    continue;
                }

                string iSourceFilePath = Path.Combine(_sourceBackupPath, findItem.key);
                string tempRangePath = findItem.key.Substring(0, 2);
                // The key is unchanged, so the target subfolder uses the first two characters of
                // the source key.
                string tDestFilePath = Path.Combine(Path.Combine(_currentBackupPath, tempRangePath), findItem.key);
                if (!File.Exists(tDestFilePath))
                {
                    // The key check against the queued list stops a record from being queued
                    // twice, but records already inserted are passed again on each later call.
                    if (!(tTargetFiles.Find((MBFileRecord t) => { return t.Path == findItem.Path && t.Domain == findItem.Domain; }) != null) && !(mDBModelList.Find((MBFileRecord mbob) => { return mbob.key == findItem.key; }) != null))
                    {
                        mDBModelList.Add(findItem);
                    }

                    // The record for this file is queued before its copy. If the copy returns
                    // RetCode.Ex_Op_NoSpace_PC, the break below runs before the insert, so that
                    // last record is never written.
                    int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                    if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                    {
                        break;
                    }

                    try
                    {
                        // The insert runs once per newly copied file, inside the loop, unlike the
                        // single batched insert in CopyAppAttachmentHightToHight.
                        _dataDal.InsertManifestDB(_currentBackupPath, mDBModelList);
                    }
                    catch (Exception e)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer Line attachment failed.Message:" + e.ToString());
                        // A failed insert is logged and the next source file is tried.
                        continue;
                    }
                }
            }
        }

        /// <summary>
        ///  拷贝与Viber相关的附件/高版本到低版本设备
        /// </summary>
        private void CopyAppAttachmentHightToLow() {
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Clone Viber copy attachement files Hight to Low");
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The flat target mbdb is loaded whole so the records found below can be added and
            // written back.
            List<MBFileRecord> tTargetFiles = ToolsHelper.BackupTools.mbdb.ReadMBDB(_currentBackupPath);
            if (tTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> tSourceFiles = null;
            // Only the domain filter is applied by the DAL; the path pattern is applied here.
            tSourceFiles = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _viberLikeDomainName).FindAll(p => { return p.Path.Contains("Documents/Attachments") || p.Path.StartsWith("com.viber"); });
            if (tSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }            
            try
            {
                foreach (var findItem in tSourceFiles)
                {
                    if (findItem == null)
                    {
                        continue;
                    }

                    string tRangePath = findItem.key.Substring(0, 2);
                    // The source is in the newer layout, so the file is read from the subfolder
                    // named by its key's first two characters.
                    string iSourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tRangePath), findItem.key);                    
                    // The key is kept, so the file lands at the flat target root under the same
                    // name.
                    string tDestFilePath = Path.Combine(_currentBackupPath, findItem.key);
                    if (!File.Exists(tDestFilePath))
                    {
                        if (!(tTargetFiles.Find((MBFileRecord t) => { return t.Path == findItem.Path && t.Domain == findItem.Domain; }) != null))
                        {
                            // The source record object is added directly, so the written mbdb
                            // carries the source's hash and length.
                            tTargetFiles.Add(findItem);
                        }

                        int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                        if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            // This break ends the whole loop. Records collected up to this point
                            // are still written below.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }            
            // The full list, old and new records, replaces the target mbdb.
            WriteNewBackupItemMbdbFiles(tTargetFiles, _currentBackupPath);
        }

        /// <summary>
        ///  拷贝与Viber相关的附件/高版本到高版本设备
        /// </summary>
        private void CopyAppAttachmentHightToHight() {
            ToolsHelper.SysLog.LogMessager.WriteInfo("-----Step-----:CopyAppAttachmentHightToHight method.Clone Viber copy attachement files Heiht to Heiht");
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            InfoHelpSingle tInfoHelper = InfoHelpSingle.CreateInstence();
          
            // The target records use the same lowercase domain fragment as the source filter, so
            // duplicate checks cover the same set of domains.
            List<MBFileRecord> tTargetFiles = _dataDal.CreateLikeManifestMBDBObject(_currentBackupPath, _viberLikeDomainName);
            List<MBFileRecord> tTransferList = new List<MBFileRecord>();
            if (tTargetFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> tSourceFiles = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sourceBackup mbdb file.");

            // The DAL applies the domain fragment and the path pattern is applied here, matching
            // the other Clone routines.
            tSourceFiles = _dataDal.CreateLikeManifestMBDBObject(_sourceBackupPath, _viberLikeDomainName).FindAll(p => { return p.Path.Contains("Documents/Attachments") || p.Path.StartsWith("com.viber"); });
            if (tSourceFiles == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (tSourceFiles.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var findItem in tSourceFiles)
            {
                if (findItem == null)
                {
                    continue;
                }

                string tRangePath = findItem.key.Substring(0, 2);
                string iSourceFilePath = Path.Combine(Path.Combine(_sourceBackupPath, tRangePath), findItem.key);              
                string tempRangePath = findItem.key.Substring(0, 2);
                // Source and destination share one prefix here, because the key is not changed
                // when cloning.
                string tDestFilePath = Path.Combine(Path.Combine(_currentBackupPath, tempRangePath), findItem.key);
                if (!File.Exists(tDestFilePath))
                {
                    if (!(tTargetFiles.Find((MBFileRecord t) => { return t.Path == findItem.Path && t.Domain == findItem.Domain; }) != null))
                    {
                        // Records are queued only when the target manifest lacks the same path and
                        // domain. Files already on disk are skipped before this check.
                        tTransferList.Add(findItem);
                    }

                    int result = ToolsHelper.Tool.Tools.TryCopyFile(iSourceFilePath, tDestFilePath);
                    if (result != 0 && result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                    {
                        // The break ends the whole loop, and whatever was queued is still inserted
                        // below.
                        break;
                    }
                }
            }

        
            try
            {
                if (tTransferList.Count > 0)
                {
                    // One insert covers every queued record, and it is skipped when nothing new
                    // was found.
                    _dataDal.InsertManifestDB(_currentBackupPath, tTransferList);
                }

            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer line attachment failed.Message:" + ex.ToString());
            }
        }

    #endregion

        #region Common Method

        /// <summary>
        /// Builds a copy of a source record with a new path and a key derived from domain and path.
        /// Every other field, including hash, length and timestamps, is copied unchanged.
        /// </summary>
        private MBFileRecord CreateMBFileRecordObject(MBFileRecord source, string path)
        {
            MBFileRecord mDBModel = new MBFileRecord();

            // The domain fields are copied as they are, because a renamed record stays in the same
            // domain. Only the path fields and the key are recomputed.
            mDBModel.Domain = source.Domain;
            mDBModel.DomainBytes = source.DomainBytes;
            mDBModel.DomainByte1 = source.DomainByte1;
            mDBModel.Path = path;
            // PathBytes is rebuilt from the new path, so the byte form and the string stay in step
            // after a rename.
            mDBModel.PathBytes = Encoding.UTF8.GetBytes(path);
            // The path length is stored in a single byte, so it wraps for UTF-8 paths longer than
            // 255 bytes.
            mDBModel.PathByte1 = (byte)mDBModel.PathBytes.Length;
            // The key input is "<domain>-<path>", lowercased after hashing, so the same domain and
            // path always give the same file name in the target.
            string tHashValue = string.Format("{0}-{1}", mDBModel.Domain, mDBModel.Path);
            mDBModel.key = _dataDal.CreateManifestFileKey(tHashValue).ToLower();

            mDBModel.AlwaysByte0 = source.AlwaysByte0;
            mDBModel.AlwaysByte1 = source.AlwaysByte1;
            mDBModel.AlwaysBytes = source.AlwaysBytes;

            mDBModel.LinkByte0 = source.LinkByte0;
            mDBModel.LinkByte1 = source.LinkByte1;

            mDBModel.propertybyte = source.propertybyte;
            mDBModel.Properties = source.Properties;
            mDBModel.PropertyCount = source.PropertyCount;

            mDBModel.aTimeSpan = source.aTimeSpan;
            mDBModel.aTime = source.aTime;

            mDBModel.bTimeSpan = source.bTimeSpan;
            mDBModel.bTime = source.bTime;

            mDBModel.cTimeSpan = source.cTimeSpan;
            mDBModel.cTime = source.cTime;

            mDBModel.UserId = source.UserId;

            mDBModel.GroupId = source.GroupId;

            mDBModel.Mode = source.Mode;
            mDBModel.flag = source.flag;

            // The length and hash are copied unchanged, because the file content is copied byte
            // for byte and only its path and key change.
            mDBModel.FileLength = source.FileLength;
            mDBModel.inode = source.inode;
            mDBModel.data = source.data;

            mDBModel.dbyte = source.dbyte;
            mDBModel.Encryption_Key = source.Encryption_Key;
            mDBModel.DataHash = source.DataHash;
            return mDBModel;
        }

        /// <summary>
        /// Recovering deleted data is not supported here; this always reports false.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            // Callers get false straight away. No files or indexes are touched.
            return false;
        }

        #endregion

    }
}
