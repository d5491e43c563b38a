/*
 * Loads a selected iTunes or iCloud backup so its contacts, calendars, call logs and photos can be
 * sent to Android. StartAnalysis checks the backup folder and stores its path in
 * ProgramCaches.analysisPath. It then sets the backup kind and source iOS version on the shared
 * InfoHelpSingle instance, and CreateAnalysisItem attaches one view model to each supported menu
 * item. Each view model's StartAnalysis reads that path and those InfoHelpSingle values to choose
 * and open its database, so they must be set before any of them runs. One background task starts
 * each item's analysis in list order, while a second task polls the items' IsLoadComplete flags
 * and raises AnalysisCompleteEvent once all are set.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.NewiCloud;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ToolsHelper;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    /// <summary>
    /// Drives one analysis run. AnalysisCompleteEvent is raised on the early-exit paths in
    /// StartAnalysis and its helpers, and also after every remaining menu item reports completion.
    /// </summary>
    public class AnalysisBackup : ViewModelBase
    {
        public event Action AnalysisCompleteEvent;

        private BackupDataModel analysisBackupItem;
        private List<MenuItemModel> analysisMenuItems;
        private ToAndroidDetailViewModel toAndroidVM;

        /// <summary>
        /// A null backup is only logged here, with the stack trace; StartAnalysis later sees it,
        /// raises AnalysisCompleteEvent and returns.
        /// </summary>
        public AnalysisBackup(BackupDataModel item, List<MenuItemModel> menuItems, ToAndroidDetailViewModel toAndroidDetail)
        {
            if (item == null)
            {
                LogMessager.WriteInfo("Select backup is null.");
                LogMessager.WriteInfo("Current StackTrace:" + Environment.StackTrace);
            }
            this.toAndroidVM = toAndroidDetail;
            this.analysisMenuItems = menuItems;
            this.analysisBackupItem = item;
        }

        public void StartAnalysis()
        {
            if (analysisBackupItem == null)
            {
                AnalysisCompleteEvent?.Invoke();
                return;
            }

            // Completion is signalled before the alert is shown, so listeners are told the run has
            // ended whatever the user does with the window.
            if (!Directory.Exists(analysisBackupItem.FolderPath))
            {
                AnalysisCompleteEvent?.Invoke();
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("HintMessage_SelectBackupNotExists"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            // The per-category view models read this static path in their own StartAnalysis, so it
            // must be set before CreateAnalysisItem starts them.
            ProgramCaches.analysisPath = analysisBackupItem.FolderPath;

            // IsiTunes decides where the iOS version comes from: Info.plist or Manifest.plist
            // inside the folder for iTunes, or the IOSVersion string stored on the item for
            // iCloud.
            if (analysisBackupItem.IsiTunes)
            {
                AnalysisiTunesBackup();
            }
            else
            {
                AnalysisiCloudBackup();
            }
        }

        /// <summary>
        /// Reads the iOS version and product type from Info.plist and stores them on the shared
        /// handle. It falls back to the Lockdown dictionary in Manifest.plist only when no version
        /// was found. If neither file yields a version, the run ends with an alert and no menu
        /// items are built, because every data-access class is constructed from SourceiOSVersion.
        /// </summary>
        private void AnalysisiTunesBackup()
        {
            string backupPath = analysisBackupItem.FolderPath;
            InfoHelpSingle handle = InfoHelpSingle.CreateInstence();
            // The shared handle can still hold the iCloud flags from an earlier iCloud analysis,
            // so both are reset for an iTunes backup.
            handle.IsiCloud9Backup = false;
            handle.IsiCloudBackup = false;
            string version = "";

            string plistPath = System.IO.Path.Combine(backupPath, "Info.plist");
            if (File.Exists(plistPath))
            {
                try
                {
                    object plistObj = PListReadWrite.readPlist(plistPath);
                    if (plistObj is Dictionary<string, object>)
                    {
                        Dictionary<string, object> plistDic = plistObj as Dictionary<string, object>;
                        if (plistDic.ContainsKey("Product Version"))
                        {
                            // A missing or null value leaves version empty, and that is what
                            // triggers the Manifest.plist fallback below.
                            version = plistDic["Product Version"] != null ? plistDic["Product Version"].ToString() : "";
                        }

                        if (plistDic.ContainsKey("Unique Identifier") && plistDic["Unique Identifier"] != null)
                        {
                            var uid = plistDic["Unique Identifier"].ToString();
                        }
                        if (plistDic.ContainsKey("Product Type"))
                        {
                            var type = plistDic["Product Type"] != null ? plistDic["Product Type"].ToString() : "";
                            // The product type is stored lower-cased; a null value becomes an
                            // empty string.
                            handle.IOSFamily = type.ToString().ToLower();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A plist that cannot be read is only logged; version stays empty, so the
                    // manifest is tried next.
                    LogMessager.WriteInfo("Read backup info plist failed,message :"+ ex.Message);
                    LogMessager.WriteInfo("Read backup path :" + plistPath);
                }
            }

            // Manifest.plist holds the same facts under a nested Lockdown dictionary, with keys
            // written without spaces.
            if (string.IsNullOrEmpty(version))
            {
                LogMessager.WriteInfo("Analysis Backup: read version again.");
                string manifestPath = System.IO.Path.Combine(backupPath, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    try
                    {
                        object plistObj = PListReadWrite.readPlist(manifestPath);
                        if (plistObj is Dictionary<string, object>)
                        {
                            Dictionary<string, object> plistDic = plistObj as Dictionary<string, object>;
                            if (plistDic.ContainsKey("Lockdown") && plistDic["Lockdown"] is Dictionary<string, object>)
                            {
                                Dictionary<string, object> lockdownDic = plistDic["Lockdown"] as Dictionary<string, object>;

                                if (lockdownDic.ContainsKey("ProductVersion"))
                                {
                                    version = lockdownDic["ProductVersion"] != null ? lockdownDic["ProductVersion"].ToString() : "";
                                }

                                if (lockdownDic.ContainsKey("UniqueDeviceID") && lockdownDic["UniqueDeviceID"] != null)
                                {
                                    var uid = lockdownDic["UniqueDeviceID"].ToString();
                                }

                                if (lockdownDic.ContainsKey("ProductType"))
                                {
                                    var type = lockdownDic["ProductType"] != null ? lockdownDic["ProductType"].ToString() : "";
                                    // This can overwrite a product type already taken from
                                    // Info.plist, since that file may have had a type but no
                                    // version.
                                    handle.IOSFamily = type.ToString().ToLower();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Read backup manifest plist failed,message :" + ex.Message);
                        LogMessager.WriteInfo("Read backup path :" + manifestPath);
                    }
                }
                else {
                    LogMessager.WriteInfo("Analysis Backup: plist is not exists.");
                }             
            }

            if (!string.IsNullOrEmpty(version))
            {
                handle.SourceiOSVersion = ConverStringToVersion(version);
            }
            else
            {
                // SourceiOSVersion is cleared so the shared handle does not keep a version from an
                // earlier backup.
                handle.SourceiOSVersion = null;
                LogMessager.WriteInfo("Analysis Backup: ios version is null.");
                AnalysisCompleteEvent?.Invoke();
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("HintMessage_BackupVersionIsNull"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }

            LogMessager.WriteInfo(string.Format("Analysis Backup: select backup version:{0}", version));
            // The version and backup flags are now set on the shared handle, which the view models
            // created here depend on.
            CreateAnalysisItem();
        }

        public static Version ConverStringToVersion(string version)
        {
            string[] versionItems = version.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (versionItems != null && versionItems.Count() > 0)
            {
                int idx_one = Convert.ToInt32(versionItems[0]);
                int idx_two = 0;
                if (versionItems.Count() > 1)
                {
                    idx_two = Convert.ToInt32(versionItems[1]);
                }
                int idx_three = 0;
                if (versionItems.Count() > 2)
                {
                    idx_three = Convert.ToInt32(versionItems[2]);
                }

                return new Version(idx_one, idx_two, idx_three);
            }   

            return new Version(1, 0, 0);
        }

        /// <summary>
        /// iCloud backups carry their version on the backup item itself, and an empty version ends
        /// the run without an alert. IsNewCloud selects which iCloud flag is set. The view models
        /// check IsiCloud9Backup to decide whether to read databases through CachesFileTool or
        /// directly from the backup folder.
        /// </summary>
        private void AnalysisiCloudBackup()
        {
            if (string.IsNullOrEmpty(analysisBackupItem.IOSVersion))
            {
                LogMessager.WriteInfo("Analysis Backup: select backup version is empty.");
                AnalysisCompleteEvent?.Invoke();
                return;
            }

            InfoHelpSingle deviceHandle = InfoHelpSingle.CreateInstence();
            if (analysisBackupItem.IsNewCloud)
            {
                deviceHandle.IsiCloud9Backup = true;
                deviceHandle.IsiCloudBackup = false;
            }
            else
            {
                deviceHandle.IsiCloud9Backup = false;
                deviceHandle.IsiCloudBackup = true;
            }
            deviceHandle.SourceiOSVersion = ConverStringToVersion(analysisBackupItem.IOSVersion);
            CreateAnalysisItem();
        }

        /// <summary>
        /// Resets each menu item, attaches a view model by category and removes the categories that
        /// have none. It then switches the detail view to the analysis step and starts the analysis
        /// and polling tasks. When the menu list is null, nothing is built and
        /// AnalysisCompleteEvent is not raised here.
        /// </summary>
        private void CreateAnalysisItem()
        {
            if (analysisMenuItems != null)
            {
                for (int i = 0; i < analysisMenuItems.Count; i++)
                {
                    MenuItemModel menuItem = analysisMenuItems[i];
                    // The menu items are reset because they can keep counts and flags from a
                    // previous analysis.
                    menuItem.CountNumber = 0;
                    menuItem.IsLoadComplete = false;
                    menuItem.IsOnlyForShow = false;
                    // IsHasData starts true; each view model clears it when its analysis finds no
                    // records.
                    menuItem.IsHasData = true;
                    menuItem.IsBtnEnabled = false;
                    switch (menuItem.ItemCategory)
                    {
                        case MenuItemCategory.Contacts:
                            menuItem.BackViewModel = new BackupContactViewModel(menuItem);
                            break;
                        case MenuItemCategory.Calendar:
                            menuItem.BackViewModel = new BackupCalendarViewModel(menuItem);
                            break;
                        case MenuItemCategory.Message:
                            menuItem.BackViewModel = new BackupMessageViewModel(menuItem);
                            break;
                        case MenuItemCategory.PhotoVideo:
                            menuItem.BackViewModel = new BackupPhotoVideoViewModel(menuItem);
                            break;
                        case MenuItemCategory.CallHistory:
                            menuItem.BackViewModel = new BackupCallLogViewModel(menuItem);
                            break;
                        case MenuItemCategory.PhotoLibrary:
                            menuItem.BackViewModel = new BackupPhotoViewModel(menuItem);
                            break;
                        case MenuItemCategory.Bookmarks:
                        case MenuItemCategory.SafariHistory:
                        case MenuItemCategory.Safari:
                        // Items are removed inside the for loop, and i-- keeps the next item from
                        // being skipped. For example, removing Bookmarks at index 2 moves the
                        // following item to index 2, and i-- followed by i++ visits index 2 again.
                        default:
                            analysisMenuItems.Remove(menuItem);
                            i--;
                            break;
                    }
                }
                // This runs on the calling thread before either task is queued, so the detail view
                // shows step 3 with only the remaining menu items.
                if (toAndroidVM != null)
                {
                    toAndroidVM.SetCurrentStep(3);
                    toAndroidVM.ClipRadius = 5;
                    toAndroidVM.ThicknessMenuItemBorder = new Thickness(1);
                    toAndroidVM.CreateiCloudAndiTunesMenuItem(analysisMenuItems);
                    toAndroidVM.IsBackupListView = false;
                    toAndroidVM.toAndroidDetailControl.AnimationBackupListControl(false);
                }

                // When both photo categories are present, PhotoLibrary is not started on its own.
                // Handlers already attached to its events at this point are also subscribed to the
                // PhotoVideo model's events.
                BackupPhotoVideoViewModel photoAlbum = analysisMenuItems.FirstOrDefault(p => p.ItemCategory == MenuItemCategory.PhotoVideo)?.BackViewModel as BackupPhotoVideoViewModel;
                BackupPhotoViewModel photoIOS = analysisMenuItems.FirstOrDefault(p => p.ItemCategory == MenuItemCategory.PhotoLibrary)?.BackViewModel as BackupPhotoViewModel;

                bool isAnalysisPhoto = true;
                if (photoAlbum != null && photoIOS != null)
                {
                    isAnalysisPhoto = false;
                    photoAlbum.AnalysisPhotoEvent += photoIOS.AnalysisPhotoEvent;
                    photoAlbum.AnalysisPhotoCompleteEvent += photoIOS.AnalysisPhotoCompleteEvent;
                }

                // Each StartAnalysis call returns before the next item's call is made, so the
                // items are analysed one after another on this task.
                FunctionInvoke.InvokeByTaskFactory(new Action(() => {
                    foreach (var menuItem in analysisMenuItems)
                    {
                        if (menuItem.BackViewModel != null)
                        {
                            if (menuItem.ItemCategory != MenuItemCategory.PhotoLibrary || isAnalysisPhoto)
                            {
                                menuItem.BackViewModel.StartAnalysis();
                            }
                        }
                    }
                }), 0);

                // Polls every 300 ms until no item has IsLoadComplete false. It then deselects
                // items and raises AnalysisCompleteEvent. There is no timeout: the loop ends only
                // once every remaining item reports that it is complete.
                FunctionInvoke.InvokeByTaskFactory(new Action(() =>
                {
                    while (true)
                    {
                        // Is complete all
                        var item = analysisMenuItems.FirstOrDefault(p => p.IsLoadComplete == false);
                        if (item == null)
                        {
                            foreach (var menuItem in analysisMenuItems)
                            {
                                // Items with zero records are deselected, and PhotoVideo is
                                // deselected even when it found data.
                                if (menuItem.CountNumber == 0 || menuItem.ItemCategory == MenuItemCategory.PhotoVideo)
                                {
                                    menuItem.IsSelected = false;
                                }
                            }
                            AnalysisCompleteEvent?.Invoke();
                            break;
                        }
                        Thread.Sleep(300);
                    }
                }), 1000);
            }
        }

        /// <summary>
        /// Only sets each view model's stop flag; the items stay in the list. analysisMenuItems is
        /// used without a null check, so this relies on the list passed to the constructor.
        /// </summary>
        public void StopAnalysisItem()
        {
            for (int i = 0; i < analysisMenuItems.Count; i++)
            {
                analysisMenuItems[i].BackViewModel?.StopAnalysis();
            }
        }
    }

    /// <summary>
    /// Collects calendar events from the backup through CalendarDataDAL and converts them to HTTP
    /// event models for transfer.
    /// </summary>
    public class BackupCalendarViewModel : BackupViewModelBase
    {
        List<CalendarModel> calendars = new List<CalendarModel>();
        public CalendarDataDAL CalendarDAL = null;

        public BackupCalendarViewModel(MenuItemModel itemModel) : base(itemModel)
        {
        }

        /// <summary>
        /// Opens the calendar database for the current backup kind, then runs the query while the
        /// progress handler collects each event. Exceptions inside the try are swallowed, and
        /// IsLoadComplete is then set so the polling loop in AnalysisBackup can finish.
        /// </summary>
        public override void StartAnalysis()
        {
            InfoHelpSingle deviceHandle = InfoHelpSingle.CreateInstence();
            // The DAL is assigned before the query runs so that StopAnalysis can set IsSkip on it
            // partway through.
            CalendarDAL = new CalendarDataDAL(deviceHandle.SourceiOSVersion);
            bool isGetData = false;
            try
            {
                
                string itunesBackupPath = ProgramCaches.analysisPath;
                if (!string.IsNullOrEmpty(itunesBackupPath) && Directory.Exists(itunesBackupPath))
                {
                    // New-style iCloud backups are read from database paths resolved by
                    // CachesFileTool; other backups open their databases directly under the backup
                    // folder.
                    if (deviceHandle.IsiCloud9Backup)
                    {
                        CachesFileTool cachesFileTool = CachesFileTool.getInstence();
                        cachesFileTool.InitDownloadConfig(itunesBackupPath);

                        Dictionary<SqliteDAO.Interface.DBTypeEnum, string> dics = cachesFileTool.GetSingleFileDBPath(FileEnum.Calendar, SqliteDAO.Interface.DBTypeEnum.Calendar20_DB);
                        isGetData = CalendarDAL.InitDFUDataBase(dics);
                    }
                    else
                    {
                        isGetData = CalendarDAL.InitNormalDataBase(itunesBackupPath);
                    }
                }

                if (isGetData)
                {
                    // Records arrive one at a time through AnalysisProgressEvent during
                    // QueryDataBaseData. The handler is attached only for the length of the query.
                    CalendarDAL.AnalysisProgressEvent += ContactDAL_AnalysisProgressEvent;
                    isGetData = CalendarDAL.QueryDataBaseData();
                    CalendarDAL.AnalysisProgressEvent -= ContactDAL_AnalysisProgressEvent;
                }
            }
            catch (Exception ex)
            {
            }

            menuItem.IsLoadComplete = true;
            // The result depends only on how many records arrived, not on isGetData. A query that
            // failed after delivering some events still counts as having data.
            if (calendars.Count > 0)
            {
                menuItem.IsBtnEnabled = true;
                menuItem.IsHasData = true;
                menuItem.IsSelected = true;
            }
            else
            {
                menuItem.IsHasData = false;
                menuItem.IsBtnEnabled = false;
            }
        }

        public override void StopAnalysis()
        {
            if (CalendarDAL != null)
                CalendarDAL.IsSkip = true;
        }

        /// <summary>
        /// dtstart and dtend are the values from Get1970TimeStampFromDate multiplied by 1000; for
        /// example, 1600000000 becomes 1600000000000.
        /// </summary>
        public override List<object> GetTransferData()
        {
            List<object> items = new List<object>();
            foreach (var calendar in this.calendars)
            {
                HttpCalendarEventModel item = new HttpCalendarEventModel()
                {
                    title = calendar.Summary,
                    description = calendar.Description,
                    location = calendar.Location,
                    dtstart = CommonTool.Get1970TimeStampFromDate(calendar.StartDateTime) * 1000,
                    dtend = CommonTool.Get1970TimeStampFromDate(calendar.EndDateTime) * 1000
                };
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Runs once per record during the query. CountNumber feeds the count shown on the item and
        /// the zero-count deselection in AnalysisBackup.
        /// </summary>
        private void ContactDAL_AnalysisProgressEvent(CalendarModel calendarItem)
        {
            this.calendars.Add(calendarItem);
            menuItem.CountVisibiliy = Visibility.Visible;
            menuItem.CountNumber++;
        }
    }

    /// <summary>
    /// Collects call history records from the backup through CallHistoryDataDAL, following the same
    /// steps as the calendar model.
    /// </summary>
    public class BackupCallLogViewModel : BackupViewModelBase
    {
        List<CallHistoryModel> callLogs = new List<CallHistoryModel>();
        private CallHistoryDataDAL callHistoryDAL = null;

        public BackupCallLogViewModel(MenuItemModel itemModel) : base(itemModel)
        {
        }

        /// <summary>
        /// The flow is the same as the calendar analysis: open the database, collect records
        /// through the event, then set IsLoadComplete and the data flags from the number of
        /// records.
        /// </summary>
        public override void StartAnalysis()
        {
            InfoHelpSingle deviceHandle = InfoHelpSingle.CreateInstence();
            callHistoryDAL = new CallHistoryDataDAL(deviceHandle.SourceiOSVersion);

            bool isGetData = false;
            try
            {

                string itunesBackupPath = ProgramCaches.analysisPath;
                if (!string.IsNullOrEmpty(itunesBackupPath) && Directory.Exists(itunesBackupPath))
                {
                    if (deviceHandle.IsiCloud9Backup)
                    {
                        CachesFileTool cachesFileTool = CachesFileTool.getInstence();
                        cachesFileTool.InitDownloadConfig(itunesBackupPath);

                        // Call history uses its own path lookup on CachesFileTool rather than the
                        // single-file lookup used for calendars.
                        Dictionary<SqliteDAO.Interface.DBTypeEnum, string> dics = cachesFileTool.GetCallHistoryDBPath();
                        isGetData = callHistoryDAL.InitDFUDataBase(dics);
                    }
                    else
                    {
                        isGetData = callHistoryDAL.InitNormalDataBase(itunesBackupPath);
                    }
                }

                if (isGetData)
                {
                    callHistoryDAL.AnalysisProgressEvent += callHistoryDAL_AnalysisProgressEvent;
                    isGetData = callHistoryDAL.QueryDataBaseData();
                    callHistoryDAL.AnalysisProgressEvent -= callHistoryDAL_AnalysisProgressEvent;
                }
            }
            catch (Exception ex)
            {
            }

            menuItem.IsLoadComplete = true;
            // This branches on callLogs.Count only; the query's return value does not change the
            // outcome.
            if (callLogs.Count > 0)
            {
                menuItem.IsBtnEnabled = true;
                menuItem.IsHasData = true;
                menuItem.IsSelected = true;
            }
            else
            {
                menuItem.IsHasData = false;
                menuItem.IsBtnEnabled = false;
            }
        }

        public override void StopAnalysis()
        {
            if (callHistoryDAL != null)
                callHistoryDAL.IsSkip = true;
        }

        /// <summary>
        /// Each record is converted using the shared source iOS version, which is read again for
        /// every record.
        /// </summary>
        public override List<object> GetTransferData()
        {
            List<object> items = new List<object>();
            foreach (var callHistory in callLogs)
            {
                HttpCallLogModel model = Utilities.APKModelConvert.APKModelConvertHelper.ConvertToCallLog(callHistory, InfoHelpSingle.CreateInstence().SourceiOSVersion);
                items.Add(model);
            }
            return items;
        }

        private void callHistoryDAL_AnalysisProgressEvent(CallHistoryModel callHistoryItem)
        {
            this.callLogs.Add(callHistoryItem);
            menuItem.CountVisibiliy = Visibility.Visible;
            menuItem.CountNumber++;
        }
    }

    /// <summary>
    /// Collects contacts from the backup through ContactDataDAL and converts each one with
    /// APKModelConvertHelper for transfer.
    /// </summary>
    public class BackupContactViewModel : BackupViewModelBase
    {
        List<ContactDALModel> contacts = new List<ContactDALModel>();
        public ContactDataDAL ContactDAL = null;

        public BackupContactViewModel(MenuItemModel itemModel) : base(itemModel)
        {
        }

        /// <summary>
        /// The flow is the same as the other backup view models: open the database, collect records
        /// through the event, then set IsLoadComplete and the data flags from the number of
        /// records.
        /// </summary>
        public override void StartAnalysis()
        {
            InfoHelpSingle deviceHandle = InfoHelpSingle.CreateInstence();
            ContactDAL = new ContactDataDAL(deviceHandle.SourceiOSVersion);

            bool isGetData = false;
            try
            {
                string itunesBackupPath = ProgramCaches.analysisPath;
                if (!string.IsNullOrEmpty(itunesBackupPath) && Directory.Exists(itunesBackupPath))
                {
                    if (deviceHandle.IsiCloud9Backup)
                    {
                        CachesFileTool cachesFileTool = CachesFileTool.getInstence();
                        cachesFileTool.InitDownloadConfig(itunesBackupPath);

                        // Contact databases are located with GetContactDBPath for new-style iCloud
                        // backups.
                        Dictionary<SqliteDAO.Interface.DBTypeEnum, string> dics = cachesFileTool.GetContactDBPath();
                        isGetData = ContactDAL.InitDFUDataBase(dics);
                    }
                    else
                    {
                        isGetData = ContactDAL.InitNormalDataBase(itunesBackupPath);
                    }
                }

                if (isGetData)
                {
                    ContactDAL.AnalysisProgressEvent += ContactDAL_AnalysisProgressEvent;
                    isGetData = ContactDAL.QueryDataBaseData();
                    ContactDAL.AnalysisProgressEvent -= ContactDAL_AnalysisProgressEvent;
                }
            }
            catch (Exception ex)
            {
            }

            menuItem.IsLoadComplete = true;
            if (contacts.Count > 0)
            {
                menuItem.IsBtnEnabled = true;
                menuItem.IsHasData = true;
                menuItem.IsSelected = true;
            }
            else
            {
                menuItem.IsHasData = false;
                menuItem.IsBtnEnabled = false;
            }
        }

        public override void StopAnalysis()
        {
            if (ContactDAL != null)
                ContactDAL.IsSkip = true;
        }

        public override List<object> GetTransferData()
        {
            List<object> items = new List<object>();
            foreach (var contact in this.contacts)
            {
                HttpContactModel model = Utilities.APKModelConvert.APKModelConvertHelper.ConvertToContact(contact);
                items.Add(model);
            }

            return items;
        }

        /// <summary>
        /// Runs once per contact during QueryDataBaseData, adding it to the list and raising the
        /// visible count.
        /// </summary>
        private void ContactDAL_AnalysisProgressEvent(ContactDALModel contactItem)
        {
            this.contacts.Add(contactItem);
            menuItem.CountVisibiliy = Visibility.Visible;
            menuItem.CountNumber++;
        }
    }
}
