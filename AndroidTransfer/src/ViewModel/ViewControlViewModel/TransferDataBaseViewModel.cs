/*
 * Copies or merges selected database records from one device backup into another, then raises a
 * success event. The caller fills the public fields (both devices, both backup paths, isBothIphone
 * and the transferable app list) before calling CopyDBWhileCopyData. That method writes iOS
 * versions and backup paths into the shared InfoHelpSingle instance. Every per-database copy
 * method later reads that instance to open a DAL on the target backup, then hands the DAL to a
 * recover object whose format comes from GetRecoveryFormatEnum. App data is handled separately
 * through an AppDocumentManager, which copies backup domains and then updates the target's MBDB
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidTransfer.Utilities;
using SqliteDAO.DeviceData;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    public class TransferDataBaseViewModel
    {
        /// <summary>
        /// Defaults to Clone, but the constructor always overwrites it. It picks the branch in
        /// CopyDBWhileCopyData and the recovery format for every copy.
        /// </summary>
        private CommandType commandType = CommandType.Clone;
        /// <summary>
        /// Passed to UpdateDeviceSystemRecord when the system config is copied in the clone path
        /// where isHightVersion is true.
        /// </summary>
        public string sourceDeviceName = "";

        /// <summary>
        /// The databases chosen for transfer. It must not be null, since CopyDBWhileCopyData counts
        /// it first and every branch tests membership in it.
        /// </summary>
        List<BackupDataBaseEnum> _selectedDbs;

        /// <summary>
        /// Has no initializer, so it must be assigned before any path reaches
        /// CopyAppDocumentToTargetDevice, which reads its Count.
        /// </summary>
        public List<MenuDetailViewModel.ApplicationItemModel> CouldTransferAppItems;

        /// <summary>
        /// Read only by DeleteAppDomain. It starts empty, so that method does nothing until items
        /// are added.
        /// </summary>
        public List<MenuDetailViewModel.ApplicationItemModel> CantTransferAppItems=new List<MenuDetailViewModel.ApplicationItemModel>();


        /// <summary>
        /// When true, the clone list of all databases also includes CallHistory and VoiceMail.
        /// </summary>
        public bool isBothIphone;

        public string sourceBackupPath = "";

        public string targetBackupPath = "";

        /// <summary>
        /// Both devices must be set before CopyDBWhileCopyData, which reads their version strings
        /// first. One of them also serves as the device that app data is read from.
        /// </summary>
        public CalrivioPodLib.IPod _targetIpod;
          public CalrivioPodLib.IPod _sourceIpod;

        public delegate void CopyDataBaseSuccessEventHandler();
        /// <summary>
        /// Raised at the end of either branch of CopyDBWhileCopyData, on the calling thread, once
        /// all copy steps have returned.
        /// </summary>
        public event CopyDataBaseSuccessEventHandler copyDataBaseSucessEvent;

        public TransferDataBaseViewModel(
            List<BackupDataBaseEnum> selectedDbs, 
            CommandType operateType)
        {
            _selectedDbs = selectedDbs;
            commandType = operateType;
        }

        /// <summary>
        /// copy data base record while copy data or clone device
        /// </summary>
        public void CopyDBWhileCopyData()
        {
            LogMessager.WriteInfo("SelectedBackupDBs Count:" + _selectedDbs.Count().ToString());

            // The same singleton instance is read by every per-database copy method, so the
            // versions and paths set below decide which backup each of them writes into.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();

            string sourceVersionString=_sourceIpod.DeviceInfo.Version;
            string targetVersionString = _targetIpod.DeviceInfo.Version;

            if (commandType == CommandType.Clone)
            {
                // In clone mode the full set of copyable databases is listed here so that the
                // unselected ones can be found. CallHistory and VoiceMail are added only when
                // isBothIphone is true.
                List<BackupDataBaseEnum> alldbs = new List<BackupDataBaseEnum>();
                alldbs.Add(BackupDataBaseEnum.Bookmarks);
                alldbs.Add(BackupDataBaseEnum.Calendar);
                alldbs.Add(BackupDataBaseEnum.Contacts);
                if (isBothIphone)
                {
                    alldbs.Add(BackupDataBaseEnum.CallHistory);
                    alldbs.Add(BackupDataBaseEnum.VoiceMail);
                }
                alldbs.Add(BackupDataBaseEnum.Message);
                alldbs.Add(BackupDataBaseEnum.Notes);
                alldbs.Add(BackupDataBaseEnum.App);
                alldbs.Add(BackupDataBaseEnum.KVS);
                alldbs.Add(BackupDataBaseEnum.Itunesstore2);
                alldbs.Add(BackupDataBaseEnum.Accounts3);

                List<BackupDataBaseEnum> notiPhoneDataBase = new List<BackupDataBaseEnum>();

                // Collects every listed database that is not in _selectedDbs. For example, with
                // Contacts and Notes selected and isBothIphone false, the result is Bookmarks,
                // Calendar, Message, App, KVS, Itunesstore2 and Accounts3. App has no case in
                // MergeDBRecords, so merging it does nothing.
                foreach (var dbItem in alldbs)
                {
                    if (!_selectedDbs.Contains(dbItem))
                    {
                        notiPhoneDataBase.Add(dbItem);
                    }
                }
                // The result chooses the direction of the whole clone; it is logged and then
                // tested twice below.
                bool isHightVersion = CommonTools.CloneMergeHightToLow(sourceVersionString, targetVersionString);
                LogMessager.WriteInfo("Is hightToLow:"+isHightVersion.ToString() );
                if (isHightVersion)
                {
                    // Direct direction: versions and paths stay as given, so every copy method
                    // writes into targetBackupPath.
                    info.SourceiOSVersion = CommonTools.ConverStringToVersion(sourceVersionString);
                    info.TargetIOSVersion = CommonTools.ConverStringToVersion(targetVersionString);
                    info.SourceBackupPath = sourceBackupPath;
                    info.TargetBackupPath = targetBackupPath;
                }
                else
                {
                    // Reversed direction: versions and paths are swapped, so InfoHelpSingle's
                    // target becomes sourceBackupPath and every copy method below writes into it.
                    info.SourceiOSVersion = CommonTools.ConverStringToVersion(targetVersionString);
                    info.TargetIOSVersion = CommonTools.ConverStringToVersion(sourceVersionString);

                    info.TargetBackupPath = sourceBackupPath;
                    info.SourceBackupPath = targetBackupPath;
                }

                if (isHightVersion)
                {
                    // The selected databases are copied one by one with per-database error
                    // logging. The system config record is then updated with sourceDeviceName. App
                    // documents follow only when App was selected, and they are taken from the
                    // source device.
                    ExcuteCopyDatabase();

                    CopySystemConfig();

                    if (_selectedDbs.IndexOf(BackupDataBaseEnum.App) >= 0)
                    {
                        CopyAppDocumentToTargetDevice(_sourceIpod);
                    }
                }
                else
                {
                    // In the swapped direction the unselected databases are merged instead of the
                    // selected ones. Unlike ExcuteCopyDatabase, this loop catches nothing, so an
                    // exception stops the remaining steps and the success event.
                    foreach (var noDb in notiPhoneDataBase)
                    {
                        MergeDBRecords(noDb);
                    }
                    // In this direction the camera roll domain and app documents are copied only
                    // when they were not selected, and the app documents come from the target
                    // device.
                    if (_selectedDbs.IndexOf(BackupDataBaseEnum.CameraRoll) < 0)
                    {
                        CopyCameraRollDomain();
                    }

                    if (_selectedDbs.IndexOf(BackupDataBaseEnum.App) < 0)
                    {
                        CopyAppDocumentToTargetDevice(_targetIpod);
                    }
                }

                // Skipped when no handler is attached.
                if (copyDataBaseSucessEvent != null)
                {
                    copyDataBaseSucessEvent.Invoke();
                }

            }
            else
            {
                /*******merge database********/
                info.SourceiOSVersion = CommonTools.ConverStringToVersion(sourceVersionString);
                // Any command other than Clone keeps the given direction with no version check, so
                // records from the selected databases go into targetBackupPath.
                info.TargetIOSVersion = CommonTools.ConverStringToVersion(targetVersionString);
                info.SourceBackupPath = sourceBackupPath;
                info.TargetBackupPath = targetBackupPath;
                ExcuteCopyDatabase();

                if (_selectedDbs.IndexOf(BackupDataBaseEnum.App) >= 0)
                {
                    CopyAppDocumentToTargetDevice(_sourceIpod);
                }
                if (copyDataBaseSucessEvent != null)
                {
                    copyDataBaseSucessEvent.Invoke();
                }
            }
        }

        /// <summary>
        /// copy selected databse records
        /// </summary>
        private void ExcuteCopyDatabase()
        {
            // Each database is merged separately, and failures are logged and swallowed. One
            // failing database therefore does not stop the rest, and the caller still raises the
            // success event.
            foreach (BackupDataBaseEnum dbEnum in _selectedDbs)
            {
                try
                {
                    MergeDBRecords(dbEnum);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("CopyDBWhileMergeData ocured error!{0}，{1}", ex.StackTrace.ToString(),ex.Message));
                }
            }
        }

        /// <summary>
        /// Dispatches one database type to its copy method. Types with no case, such as App and
        /// CameraRoll, are ignored, and the result is always true whatever the copy did.
        /// </summary>
        private bool MergeDBRecords(BackupDataBaseEnum backupDatabaseType)
        {
            LogMessager.WriteInfo("----Step----:MergeDBRecords method. start copy database.");
            bool result = true;
            switch (backupDatabaseType)
            {
                case BackupDataBaseEnum.Message:
                    CopyMessageDBRecord();
                    break;
                case BackupDataBaseEnum.Contacts:
                    CopyContactsDBRecord();
                    break;
                case BackupDataBaseEnum.Notes:
                    CopyNotesDBRecord();
                    break;
                case BackupDataBaseEnum.CallHistory:
                    CopyCallHistoryDBRecord();
                    break;
                case BackupDataBaseEnum.Calendar:
                    CopyCalendarDBRecord();
                    break;
                case BackupDataBaseEnum.VoiceMail:
                    CopyVoiceMailDBRecord();
                    break;
                case BackupDataBaseEnum.Bookmarks:
                    CopyBookmarksDBRecord();
                    break;
                case BackupDataBaseEnum.KVS:
                    CopyKVSDBRecord();
                    break;
                case BackupDataBaseEnum.Itunesstore2:
                    CopyItunesstore2DBRecord();
                    break;
                case BackupDataBaseEnum.Accounts3:
                    CopyAccounts3DBRecord();
                    break;
            }
            return result;
        }

        private void CopyMessageDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            // The DAL is built for the target iOS version and opened on the target backup path
            // from InfoHelpSingle. The recover object then runs against it in the format derived
            // from commandType. The other Copy...DBRecord methods follow the same steps with their
            // own DAL and recover types.
            SMSDataDAL targetMessageDAL = new SMSDataDAL(info.TargetIOSVersion);
            targetMessageDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Message.MessageRecover messageRecover = new DeviceRecoverDLL.RecoveryDevice.Message.MessageRecover(targetMessageDAL,reformat);
            messageRecover.StartRecoveryData();
        }
        private void CopyContactsDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            ContactDataDAL targetContactDAL = new ContactDataDAL(info.TargetIOSVersion);
            targetContactDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Contact.ContactRecover contactRecover = new DeviceRecoverDLL.RecoveryDevice.Contact.ContactRecover(targetContactDAL,reformat);
            contactRecover.StartRecoveryData();
        }
        private void CopyNotesDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            NoteDataDAL targetNoteDAL = new NoteDataDAL(info.TargetIOSVersion);
            targetNoteDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Notes.NoteRecover noteRecover = new DeviceRecoverDLL.RecoveryDevice.Notes.NoteRecover(targetNoteDAL,reformat);
            noteRecover.StartRecoveryData();
        }
        private void CopyCallHistoryDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            CallHistoryDataDAL targetCallHistoryDAL = new CallHistoryDataDAL(info.TargetIOSVersion);
            targetCallHistoryDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.CallHistory.CallHistoryRecover callHistoryRecover = new DeviceRecoverDLL.RecoveryDevice.CallHistory.CallHistoryRecover(targetCallHistoryDAL,reformat);
            callHistoryRecover.StartRecoveryData();
        }
        private void CopyCalendarDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            CalendarDataDAL targetCalendarDAL = new CalendarDataDAL(info.TargetIOSVersion);
            targetCalendarDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Calendar.CalendarRecover calendarDataRecover = new DeviceRecoverDLL.RecoveryDevice.Calendar.CalendarRecover(targetCalendarDAL,reformat);
            calendarDataRecover.StartRecoveryData();
        }
        private void CopyVoiceMailDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            VoiceMailDataDAL targetVoiceMailDAL = new VoiceMailDataDAL(info.TargetIOSVersion);
            targetVoiceMailDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Voicemail.VoicemailRecover voiceMailRecover = new DeviceRecoverDLL.RecoveryDevice.Voicemail.VoicemailRecover(targetVoiceMailDAL,reformat);
            voiceMailRecover.StartRecoveryData();
        }
        private void CopyBookmarksDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            BookmarkDataDAL targetBookmarkDAL = new BookmarkDataDAL(info.TargetIOSVersion);
            targetBookmarkDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.Bookmarks.BookmarksRecover bookmarksRecover = new DeviceRecoverDLL.RecoveryDevice.Bookmarks.BookmarksRecover(targetBookmarkDAL,reformat);
            bookmarksRecover.StartRecoveryData();
        }
        private void CopyKVSDBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            SystemDataDAL targetSystemDAL = new SystemDataDAL(info.TargetIOSVersion);

            // The system operation is set before InitNormalDataBase, so the DAL is initialised for
            // the KVS type. The next two methods do the same for their own types with the same
            // SystemRecover.
            targetSystemDAL.systemOperation = SystemTypeEnum.kvs;
            targetSystemDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.System.SystemRecover systemRecover = new DeviceRecoverDLL.RecoveryDevice.System.SystemRecover(targetSystemDAL,reformat);
            systemRecover.StartRecoveryData();
        }
        private void CopyItunesstore2DBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            SystemDataDAL targetSystemDAL = new SystemDataDAL(info.TargetIOSVersion);
            targetSystemDAL.systemOperation = SystemTypeEnum.itunesstore2;
            targetSystemDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.System.SystemRecover systemRecover = new DeviceRecoverDLL.RecoveryDevice.System.SystemRecover(targetSystemDAL,reformat);
            systemRecover.StartRecoveryData();
        }
        private void CopyAccounts3DBRecord()
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            SystemDataDAL targetSystemDAL = new SystemDataDAL(info.TargetIOSVersion);

            targetSystemDAL.systemOperation = SystemTypeEnum.accounts3;
            targetSystemDAL.InitNormalDataBase(info.TargetBackupPath);

            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat reformat = GetRecoveryFormatEnum(this.commandType);
            DeviceRecoverDLL.RecoveryDevice.System.SystemRecover systemRecover = new DeviceRecoverDLL.RecoveryDevice.System.SystemRecover(targetSystemDAL,reformat);
            systemRecover.StartRecoveryData();
        }

        private void CopyCameraRollDomain()
        {
          InfoHelpSingle info = InfoHelpSingle.CreateInstence();
          // Unlike the record copies, no backup path is given to this DAL. The detail object takes
          // it as constructed and updates the camera roll backup data.
          SystemDataDAL targetSystemDAL = new SystemDataDAL(info.TargetIOSVersion);

          DeviceRecoverDLL.RecoveryDevice.System.SystemRecoverDetail device_recoverDetail = new DeviceRecoverDLL.RecoveryDevice.System.SystemRecoverDetail(targetSystemDAL);
          device_recoverDetail.UpdateCameraRollBackupData();
        }

        private void CopySystemConfig()
        { 
           InfoHelpSingle info = InfoHelpSingle.CreateInstence();
          SystemDataDAL targetSystemDAL = new SystemDataDAL(info.TargetIOSVersion);

          DeviceRecoverDLL.RecoveryDevice.System.SystemRecoverDetail device_recoverDetail = new DeviceRecoverDLL.RecoveryDevice.System.SystemRecoverDetail(targetSystemDAL);
          // Writes the device system record using sourceDeviceName, with a DAL built only from the
          // target iOS version.
          device_recoverDetail.UpdateDeviceSystemRecord(this.sourceDeviceName );
        }

        /// <summary>
        /// according to selected actions command to gain recovery format enum
        /// </summary>
        /// <param name="recoveryToMenu"></param>
        /// <returns></returns>
        private DeviceRecoverDLL.RecoveryDevice.RecoveryFormat GetRecoveryFormatEnum(CommandType recoveryToMenu)
        {
            // Restore and any unlisted command keep the Data default; Clone maps to Clone and
            // Merge to Merge. In the clone path, both directions therefore use the Clone format.
            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat recoveryFormat = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.Data;

            switch (recoveryToMenu)
            {
                case CommandType.Restore:
                    break;
                case CommandType.Clone:
                    recoveryFormat = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.Clone;
                    break;
                case CommandType.Merge:
                    recoveryFormat = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.Merge;
                    break;
            }

            return recoveryFormat;
        }

        private void CopyAppDocumentToTargetDevice(CalrivioPodLib.IPod source)
        {
            LogMessager.WriteInfo("CopyAppDocumentToTargetDevice method.");
            // The manager works on a SystemDataDAL for the target iOS version. Nothing happens
            // when the app list is empty.
            WindowViewModel.DialogViewModel.AppDocumentManager appManager = new WindowViewModel.DialogViewModel.AppDocumentManager(new SystemDataDAL(InfoHelpSingle.CreateInstence().TargetIOSVersion));
            if (CouldTransferAppItems.Count > 0)
            {
                // The steps run in order: MBDB data is loaded first, then app data is read from
                // the given device, then the domains are copied. The target MBDB file is updated
                // only after all domains are copied.
                appManager.InitMbdbFileData();

                appManager.GetApplicationData(source, CouldTransferAppItems);

                foreach (var appItem in CouldTransferAppItems)
                {
                    if (!string.IsNullOrEmpty(appItem.AppKey))
                    {
                        // Each app contributes its own domain, named "AppDomain-" plus its key,
                        // and one "AppDomainGroup-" domain per group key. An empty key, or a null
                        // or empty group list, is skipped.
                        string keyDomain = "AppDomain-" + appItem.AppKey;
                        appManager.CopyDeviceBackupAppDocument(keyDomain);
                    }
                    if (appItem.AppGroupKey != null && appItem.AppGroupKey.Count > 0)
                    {
                        foreach (var groupKey in appItem.AppGroupKey)
                        {
                            string keyDomain = "AppDomainGroup-" + groupKey;
                            appManager.CopyDeviceBackupAppDocument(keyDomain);
                        }
                    }
                }
                appManager.UpdateTargetBackupItemMBDBFile();
            }
        }

        private void DeleteAppDomain(CalrivioPodLib.IPod source)
        {
            LogMessager.WriteInfo("DeleteAppDomain method.");
            WindowViewModel.DialogViewModel.AppDocumentManager appManager = new WindowViewModel.DialogViewModel.AppDocumentManager(new SystemDataDAL(InfoHelpSingle.CreateInstence().TargetIOSVersion));
            // Mirrors the copy routine for CantTransferAppItems, but queues each app's
            // "AppDomain-" key for deletion instead of copying it; group keys are not queued. The
            // keys are deleted together, then the target MBDB file is updated.
            if (CantTransferAppItems.Count > 0)
            {
                appManager.InitMbdbFileData();

                appManager.GetApplicationData(source, CantTransferAppItems);

                foreach (var appItem in CantTransferAppItems)
                {
                    if (!string.IsNullOrEmpty(appItem.AppKey))
                    {
                        string keyDomain = "AppDomain-" + appItem.AppKey;
                        appManager.AddDeleteKey(keyDomain);
                    }
                }
                appManager.DeleteAppKey();
                appManager.UpdateTargetBackupItemMBDBFile();
            }
        }
    }
}
