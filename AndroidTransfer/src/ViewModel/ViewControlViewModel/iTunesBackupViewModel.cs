/*
 * Builds and keeps up to date the list of device backup folders offered for transfer, and hands
 * the chosen one on. InitBackupList decides whether to start LoadBackupList, which scans a folder
 * on a worker thread and keeps the folders that JudgeIsBackupList accepts. Each accepted folder
 * becomes a BackupDataModel through CreateBackupList, which reads plist metadata and measures
 * folder size in a background task. Collection changes are dispatched to the main thread, while
 * the loading flags and IsNodata are set from the worker thread and also drive the Next button and
 * select-other link of the ToAndroidDetailViewModel. GetSelectiTunesBackup is meant for after a
 * load has finished; it checks the selection and runs decryption for encrypted backups.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl;
using AndroidTransfer.ViewModel.AndroidViewModel;
using SyncLibrary.IPodDevice.FileSystems;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    public class iTunesBackupViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so it is shared by every instance of this view model: size computations started
        /// by CreateBackupList run one at a time across all of them.
        /// </summary>
        private static object SizeLock = new object();

        /// <summary>
        ///     ToAndroidDetailViewModel
        /// </summary>
        private ToAndroidDetailViewModel toAndroidDetailVM;

        /// <summary>
        /// Bound list of backup entries. Additions, inserts, removals and clearing go through
        /// FunctionInvoke.InvokeByMainThread so the bound collection changes on the UI thread;
        /// reads such as FirstOrDefault and Count also happen on the loader thread.
        /// </summary>
        public ObservableCollection<BackupDataModel> BackupCollection
        {
            get { return _iTunesBackupList; }
            set
            {
                _iTunesBackupList = value;
                OnPropertyChanged("BackupCollection");
            }
        }

        /// <summary>
        ///     The iTunes backup path
        /// </summary>
        private string iTunesBackupPath = "";


        private bool isLoadingBackupList;

        /// <summary>
        /// Besides notifying, the setter mirrors the loading state onto the detail view model:
        /// while true the select-other link is collapsed and Next is disabled, and setting false
        /// makes both available again. InitBackupList sets it true on the calling thread; the
        /// loader thread sets it false.
        /// </summary>
        public bool IsLoadingBackupList
        {
            get => isLoadingBackupList;
            set
            {
                if (toAndroidDetailVM != null)
                {
                    toAndroidDetailVM.SelectOtherVisibility = value ? Visibility.Collapsed : Visibility.Visible;
                    toAndroidDetailVM.NextBtnIsEnabled = !value;
                }

                isLoadingBackupList = value;
                OnPropertyChanged("IsLoadingBackupList");
            }
        }

        private bool _isNodata;

        public bool IsNodata
        {
            get => _isNodata;
            set
            {
                // Setting true disables Next; setting false leaves Next as it is, so Next is
                // re-enabled only when IsLoadingBackupList becomes false.
                if (value)
                {
                    if (toAndroidDetailVM != null)
                    {
                        toAndroidDetailVM.NextBtnIsEnabled = false;
                    }
                }

                _isNodata = value;
                OnPropertyChanged("IsNodata");
            }
        }

        /// <summary>
        /// Becomes true when the first LoadBackupList pass ends, whether or not the folder existed
        /// or any backup was found, and is never reset here; InitBackupList and
        /// GetSelectiTunesBackup both test it.
        /// </summary>
        public bool isLoadCompleted;

        /// <summary>
        /// Cleared when LoadBackupList starts and set as the last step of its worker thread; the
        /// silent reload branch of InitBackupList only runs while it is true.
        /// </summary>
        private bool isThreadEnd;

        private ObservableCollection<BackupDataModel> _iTunesBackupList = new ObservableCollection<BackupDataModel>();

        /// <summary>
        /// The default backup folder is resolved once here; loads without an explicit path and
        /// every silent reload use this stored value.
        /// </summary>
        public iTunesBackupViewModel(
            ToAndroidDetailViewModel toAndroidDetailViewModel)
        {
            toAndroidDetailVM = toAndroidDetailViewModel;

            iTunesBackupPath = Tools.GetiTunesBackupPath();
        }

        /// <summary>
        /// Chooses which kind of load to start. The first call (isLoadCompleted false) always runs
        /// a visible load of backupFolderPath, or of the default folder when it is empty. After a
        /// load has completed, a user-chosen path (isAddPath) or an empty list triggers another
        /// visible load; otherwise a silent reload of the default folder runs only if the previous
        /// worker has ended. In every other case the call does nothing.
        /// </summary>
        public void InitBackupList(string backupFolderPath = "", bool isAddPath = false)
        {
            // A second visible load is refused while one is running, but a user-chosen folder is
            // still accepted and starts another load alongside it.
            if (IsLoadingBackupList && !isAddPath)
            {
                return;
            }

            if (isLoadCompleted)
            {
                // Both operands are plain bool values, so | gives the same result as ||.
                if (IsNodata | isAddPath)
                {
                    IsNodata = false;
                    IsLoadingBackupList = true;
                    LoadBackupList(backupFolderPath);
                    return;
                }
                else if (isThreadEnd)
                {
                    //静默加载当前路径
                    LoadBackupList(iTunesBackupPath, true);
                    return;
                }
            }
            else
            {
                IsNodata = false;
                IsLoadingBackupList = true;
                LoadBackupList(backupFolderPath);
            }
        }

        /// <summary>
        /// Runs the scan on a worker thread named ThreadLoadiTunesBackup and returns at once. An
        /// empty path falls back to the default folder and is treated as the main list: it is
        /// cleared and new items are appended. Any non-empty path, including the stored default
        /// passed in by the silent reload, counts as another path: existing items stay and new ones
        /// are inserted at the top. Items already listed are not duplicated, because
        /// CreateBackupList returns the existing entry for the same FolderPath.
        /// </summary>
        private void LoadBackupList(string backupFolderPath, bool isSilentLoad = false)
        {
            bool isOtherPath = false;
            if (string.IsNullOrEmpty(backupFolderPath))
            {
                backupFolderPath = iTunesBackupPath;
            }
            else
            {
                isOtherPath = true;
            }

            isThreadEnd = false;
            FunctionInvoke.InvokeByThread(() =>
            {
                // A missing or empty folder skips the scan but still clears the loading flag and
                // marks the load completed, so the list ends with no data if nothing was loaded
                // before.
                if (!string.IsNullOrEmpty(backupFolderPath) && Directory.Exists(backupFolderPath))
                {
                    try
                    {
                        // A chosen folder that is itself a backup is taken alone. Otherwise, and
                        // always on a silent reload, only its direct subfolders are tested, one
                        // level deep.
                        List<string> backupIndentifierList = new List<string>();
                        //路径本身是备份
                        if (isOtherPath && JudgeIsBackupList(backupFolderPath) && !isSilentLoad)
                        {
                            backupIndentifierList.Add(backupFolderPath);
                            LogMessager.WriteInfo("Select path is a backup.");
                        }
                        else
                        {
                            var dirs = Directory.GetDirectories(backupFolderPath);
                            foreach (var item in dirs)
                            {
                                if (JudgeIsBackupList(item))
                                {
                                    backupIndentifierList.Add(item);
                                }
                            }

                            LogMessager.WriteInfo("All files Count:" + dirs.Count() + "    Backup files count:" +
                                                  backupIndentifierList.Count);
                        }

                        // When no backup is found, the existing list is left as it is and not
                        // cleared, even for the default folder.
                        if (backupIndentifierList != null && backupIndentifierList.Count > 0)
                        {
                            // Clearing happens only for the default-folder scan (isOtherPath
                            // false). It is dispatched to the main thread before the
                            // CreateBackupList calls dispatch their additions.
                            FunctionInvoke.InvokeByMainThread(() =>
                            {
                                if (!isOtherPath)
                                {
                                    this.BackupCollection.Clear();
                                }
                            });
                            foreach (var item in backupIndentifierList)
                            {
                                CreateBackupList(item, isOtherPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from listing folders or building items are logged and swallowed;
                        // items created before the failure stay in the list.
                        LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                    }

                    IsLoadingBackupList = false;
                    isLoadCompleted = true;
                }
                else
                {
                    IsLoadingBackupList = false;
                    isLoadCompleted = true;
                }

                // Only the silent reload prunes. Entries whose folder has been deleted since the
                // last scan are collected first and removed afterwards, because removing while
                // enumerating BackupCollection would invalidate the enumerator. Each removal is
                // dispatched to the main thread.
                var toDelPathList = new List<string>();
                if (isSilentLoad && this.BackupCollection != null && this.BackupCollection.Count > 0)
                {
                    foreach (var item in this.BackupCollection)
                    {
                        if (!Directory.Exists(item.FolderPath))
                        {
                            toDelPathList.Add(item.FolderPath);
                        }
                    }

                    if (toDelPathList != null && toDelPathList.Count > 0)
                    {
                        foreach (var delPath in toDelPathList)
                        {
                            var backupModel = this.BackupCollection.FirstOrDefault(p => p.FolderPath == delPath);
                            if (backupModel != null)
                            {
                                FunctionInvoke.InvokeByMainThread(() => { this.BackupCollection.Remove(backupModel); });
                            }
                        }
                    }
                }

                // Marks the first entry selected so that a backup is preselected; earlier
                // selections are not cleared here. An empty collection sets IsNodata, which also
                // disables Next.
                if (this.BackupCollection != null && this.BackupCollection.Count > 0)
                {
                    IsNodata = false;
                    this.BackupCollection.First().IsSelected = true;
                }
                else
                {
                    IsNodata = true;
                }

                // Set last, so the silent reload branch of InitBackupList waits until the pruning
                // and selection above have run.
                isThreadEnd = true;
            }, "ThreadLoadiTunesBackup");
        }

        /// <summary>
        /// Builds one list entry from a backup folder and returns it. It returns the existing entry
        /// instead when BackupCollection already holds one with the same FolderPath, and null when
        /// reading the metadata throws. With isUnlock true the entry is neither sized nor added to
        /// the list, and the caller fills those in. Otherwise the size is measured in a background
        /// task and the entry is appended, or inserted at index 0 when isOtherPath is true.
        /// </summary>
        private BackupDataModel CreateBackupList(string backupPath, bool isOtherPath, bool isUnlock = false)
        {
            string folderName = "";
            try
            {
                // GetDirectoryName returns the parent of backupPath, e.g. X\Backups\abc gives
                // X\Backups, and that parent path is what FolderName stores. A failure is only
                // logged and leaves FolderName empty.
                folderName = Path.GetDirectoryName(backupPath);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Error path", backupPath), LogMessager.LogMessageType.Error);
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.Error);
            }

            //判断是否已经初始化
            var backupDataItem = this.BackupCollection.FirstOrDefault(p => p.FolderPath == backupPath);
            if (backupDataItem != null)
            {
                return backupDataItem;
            }

            //初始化
            backupDataItem = new BackupDataModel();

            //backupFolderName
            backupDataItem.FolderName = folderName;

            //完整路径
            backupDataItem.FolderPath = backupPath;

            try
            {
                bool isModel4 = false;
                bool isEncrypted = false;
                // The encryption flags are copied onto the entry; IsEncrypted later decides
                // whether GetSelectiTunesBackup opens the decrypt window, and IsModel4 is passed
                // on to it.
                ToolsHelperView.GetIsEncryptedBackup(backupPath, ref isModel4, ref isEncrypted);
                backupDataItem.IsModel4 = isModel4;
                backupDataItem.IsEncrypted = isEncrypted;
                backupDataItem.IsiTunes = true;
                string deviceClass = "";
                string deviceSerialNum = "";
                string deviceVersion = "";
                // Defaults to the current time and stays so when neither plist supplies a date
                // that can be parsed.
                DateTime dt = DateTime.Now;
                var resultDeviceName = QueryBackupDeviceName(backupPath, ref deviceClass, ref deviceSerialNum,
                    ref deviceVersion, ref dt);

                backupDataItem.RestoreName = !string.IsNullOrEmpty(resultDeviceName) ? resultDeviceName : "";

                // ToLocalTime treats Unspecified or UTC values as UTC and converts them; a Local
                // value such as the DateTime.Now default is returned unchanged. DateTicks and
                // BackupDate then hold the same local instant, the latter as yyyy-MM-dd HH:mm
                // text.
                dt = dt.ToLocalTime();
                //备份日期
                backupDataItem.DateTicks = dt.Ticks;
                backupDataItem.BackupDate = dt.ToString("yyyy-MM-dd HH:mm");

                //Serial Number
                backupDataItem.SerialNumber = !string.IsNullOrEmpty(deviceSerialNum) ? deviceSerialNum : "N/A";
                // Missing serial and version become N/A. An N/A version later makes new Version
                // throw in StatisticsBackupSize, which sends sizing to the fallback in the catch
                // below.
                backupDataItem.IOSVersion = !string.IsNullOrEmpty(deviceVersion) ? deviceVersion : "N/A";
                //机型图片
                SetBackupDeviceImage(backupDataItem, deviceClass);
                if (!isUnlock)
                {
                    // Sizing runs off the loader thread under the static SizeLock, so the entry is
                    // listed before its size is known, and RestoreSize and BackupSize are set
                    // later by that task.
                    FunctionInvoke.InvokeByTaskFactory(() =>
                    {
                        lock (SizeLock)
                        {
                            try
                            {
                                //根据iOS版本加载大小信息到列表
                                StatisticsBackupSize(backupDataItem, backupPath);
                            }
                            catch (Exception ex)
                            {
                                // Fallback for when StatisticsBackupSize throws, for example on an
                                // N/A or unparseable version: measure with the two-level method
                                // and keep the values only when positive.
                                long size = GetIOS10FolderContentSize(backupPath);
                                if (size > 0)
                                {
                                    backupDataItem.RestoreSize = CommonTool.GetFileSizeString(size, 2);
                                    backupDataItem.BackupSize = size;
                                }

                                LogMessager.Write(
                                    string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                                    LogMessager.LogMessageType.Error);
                            }
                        }
                    }, 0);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading metadata drops the entry: null is returned and nothing
                // is added to the list.
                backupDataItem = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.Error);
            }

            // The add is dispatched to the main thread because BackupCollection is bound to the
            // UI.
            FunctionInvoke.InvokeByMainThread(() =>
            {
                if (backupDataItem != null && !isUnlock)
                {
                    if (isOtherPath)
                    {
                        BackupCollection.Insert(0, backupDataItem);
                    }
                    else
                    {
                        BackupCollection.Add(backupDataItem);
                    }
                }
            });

            return backupDataItem;
        }

        /// <summary>
        ///     Judges the is backup list.
        /// </summary>
        /// <param name="itemPath">The item path.</param>
        /// <returns>true：is backup file</returns>
        private bool JudgeIsBackupList(string itemPath)
        {
            // A folder counts as a backup only when it holds a manifest database (Manifest.mbdb or
            // Manifest.db) and also an Info.plist or Manifest.plist. For example, Manifest.db plus
            // Manifest.plist without Info.plist passes, while Info.plist alone fails.
            bool isBackup = false;

            string iplistPath = Path.Combine(itemPath, "Manifest.mbdb");
            string macholistPath = Path.Combine(itemPath, "Manifest.db");

            if (File.Exists(iplistPath) || File.Exists(macholistPath))
            {
                isBackup = true;
            }

            if (isBackup)
            {
                string iplistPath2 = Path.Combine(itemPath, "Info.plist");
                string iplistPath3 = Path.Combine(itemPath, "Manifest.plist");
                if (File.Exists(iplistPath2) || File.Exists(iplistPath3))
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
        /// Reads device name, product type, serial number, version and backup date from Info.plist
        /// first. Only when version or serial is still empty is the Lockdown dictionary in
        /// Manifest.plist read. Any key found there overwrites the Info.plist value, the device
        /// name included, and its Date likewise overwrites dt. After an exception, which is logged,
        /// the ref outputs keep what was set before it, and so does the returned name.
        /// </summary>
        private string QueryBackupDeviceName(string backupPath, ref string deviceClass, ref string deviceSerialNum,
            ref string deviceVersion, ref DateTime dt)
        {
            Dictionary<string, object> mDict = null;
            string deviceName = "";
            try
            {
                string iplistPath = Path.Combine(backupPath, "Info.plist");

                if (File.Exists(iplistPath))
                {
                    mDict = (Dictionary<string, object>) PListReadWrite.readPlist(iplistPath);
                    if (mDict.ContainsKey("Device Name"))
                    {
                        deviceName = mDict["Device Name"] != null ? mDict["Device Name"].ToString() : "";
                    }

                    if (mDict.ContainsKey("Product Type"))
                    {
                        deviceClass = mDict["Product Type"] != null ? mDict["Product Type"].ToString() : "";
                    }

                    if (mDict.ContainsKey("Serial Number"))
                    {
                        deviceSerialNum = mDict["Serial Number"] != null ? mDict["Serial Number"].ToString() : "";
                    }

                    if (mDict.ContainsKey("Product Version"))
                    {
                        deviceVersion = mDict["Product Version"] != null ? mDict["Product Version"].ToString() : "";
                    }

                    if (mDict.ContainsKey("Last Backup Date"))
                    {
                        var backupDate = mDict["Last Backup Date"];
                        if (backupDate != null)
                        {
                            try
                            {
                                // A date that cannot be converted is logged, and dt keeps its
                                // previous value.
                                dt = Convert.ToDateTime(backupDate);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Get Last Backup Date Exception:" + ex.Message);
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(deviceVersion) || string.IsNullOrEmpty(deviceSerialNum))
                {
                    iplistPath = Path.Combine(backupPath, "Manifest.plist");
                    if (File.Exists(iplistPath))
                    {
                        mDict = (Dictionary<string, object>) PListReadWrite.readPlist(iplistPath);
                        // The type check skips a Lockdown value that is missing or not a
                        // dictionary; Date is still read in that case.
                        if (mDict.ContainsKey("Lockdown") && mDict["Lockdown"] is Dictionary<string, object>)
                        {
                            var dictLockDown = mDict["Lockdown"] as Dictionary<string, object>;
                            if (dictLockDown.ContainsKey("DeviceName"))
                            {
                                deviceName = dictLockDown["DeviceName"] != null ? dictLockDown["DeviceName"].ToString() : "";
                            }

                            if (dictLockDown.ContainsKey("ProductType"))
                            {
                                deviceClass = dictLockDown["ProductType"] != null
                                    ? dictLockDown["ProductType"].ToString()
                                    : "";
                            }

                            if (dictLockDown.ContainsKey("SerialNumber"))
                            {
                                deviceSerialNum = dictLockDown["SerialNumber"] != null
                                    ? dictLockDown["SerialNumber"].ToString()
                                    : "";
                            }

                            if (dictLockDown.ContainsKey("ProductVersion"))
                            {
                                deviceVersion = dictLockDown["ProductVersion"] != null
                                    ? dictLockDown["ProductVersion"].ToString()
                                    : "";
                            }
                        }

                        if (mDict.ContainsKey("Date"))
                        {
                            var backupDate = mDict["Date"];
                            if (backupDate != null)
                            {
                                try
                                {
                                    dt = Convert.ToDateTime(backupDate);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Get Last Backup Date Exception:" + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mDict = null;
                LogMessager.WriteInfo("Read Backup DeviceName Plist is Failed:" + ex.ToString());
            }

            LogMessager.WriteInfo("Query Backup DeviceName:" + deviceName);
            return deviceName;
        }

        /// <summary>
        /// Chooses how to measure by the entry's IOSVersion. Below 10.0.0 only files directly in
        /// the backup folder are summed; otherwise files in its immediate subfolders are added as
        /// well. Example: 9.3.5 compares below 10.0.0 and uses GetFolderContentSize, while 12.1
        /// does not and uses GetIOS10FolderContentSize. A size of 0 leaves the entry fields
        /// unchanged.
        /// </summary>
        private void StatisticsBackupSize(BackupDataModel restoreDataVm, string BackupItem)
        {
            if (string.IsNullOrEmpty(BackupItem))
            {
                return;
            }

            if (new Version(restoreDataVm.IOSVersion) < new Version("10.0.0"))
            {
                long size = GetFolderContentSize(BackupItem);
                if (size > 0)
                {
                    restoreDataVm.RestoreSize = CommonTool.GetFileSizeString(size, 2);
                    restoreDataVm.BackupSize = size;
                }
            }
            else
            {
                long size = GetIOS10FolderContentSize(BackupItem);
                if (size > 0)
                {
                    restoreDataVm.RestoreSize = CommonTool.GetFileSizeString(size, 2);
                    restoreDataVm.BackupSize = size;
                }
            }
        }

        /// <summary>
        /// Total bytes of the files directly in Path plus the files directly in each immediate
        /// subfolder; deeper levels are not visited. A missing folder gives 0.
        /// </summary>
        private long GetIOS10FolderContentSize(string Path)
        {
            long size = 0;
            if (Directory.Exists(Path))
            {
                size = size + GetFolderContentSize(Path);
                string[] files = Directory.GetDirectories(Path);
                if (files != null && files.Length > 0)
                {
                    foreach (var item in files)
                    {
                        size = size + GetFolderContentSize(item);
                    }
                }
            }
            else
            {
                return 0;
            }

            return size;
        }

        /// <summary>
        /// Sums the lengths of files directly inside Path, without recursion. A missing folder and
        /// an empty one both give 0, and callers treat 0 as no size.
        /// </summary>
        private long GetFolderContentSize(string Path)
        {
            long size = 0;
            if (Directory.Exists(Path))
            {
                string[] files = Directory.GetFiles(Path);
                if (files != null && files.Length > 0)
                {
                    foreach (var item in files)
                    {
                        FileInfo fileInfo = new FileInfo(item);
                        size = size + fileInfo.Length;
                    }
                }
            }
            else
            {
                return 0;
            }

            return size;
        }

        /// <summary>
        /// Picks the icon resource key by substring match on the product type, case-sensitively.
        /// The listed identifiers are checked before the generic iPhone test because they also
        /// contain iPhone and would otherwise get the plain iPhone icon. An empty type is treated
        /// as iPhone, and anything containing neither iPhone nor iPad falls through to the iPod
        /// icon. deviceIconKey keeps the key and DeviceIcon the value resolved from
        /// LanguageResManager.
        /// </summary>
        private void SetBackupDeviceImage(BackupDataModel restoreDataVm, string deviceClass)
        {
            if (string.IsNullOrEmpty(deviceClass))
            {
                deviceClass = DeviceTypeEnum.iPhone.ToString();
            }

            if (deviceClass.Contains("iPhone10,3") || deviceClass.Contains("iPhone10,6") ||
                deviceClass.Contains("iPhone11,8") || deviceClass.Contains("iPhone11,2") ||
                deviceClass.Contains("iPhone11,4") || deviceClass.Contains("iPhone11,6"))
            {
                restoreDataVm.deviceIconKey = "BackupiPhonexImage";
                restoreDataVm.DeviceIcon = LanguageResManager.GetResourceValue("BackupiPhonexImage");
                return;
            }

            if (deviceClass.Contains(DeviceTypeEnum.iPhone.ToString()))
            {
                restoreDataVm.deviceIconKey = "BackupiPhoneImage";
                restoreDataVm.DeviceIcon = LanguageResManager.GetResourceValue("BackupiPhoneImage");
                return;
            }

            if (deviceClass.Contains(DeviceTypeEnum.iPad.ToString()))
            {
                restoreDataVm.deviceIconKey = "BackupiPadImage";
                restoreDataVm.DeviceIcon = LanguageResManager.GetResourceValue("BackupiPadImage");
                return;
            }

            restoreDataVm.deviceIconKey = "BackupiPodImage";
            restoreDataVm.DeviceIcon = LanguageResManager.GetResourceValue("BackupiPodImage");
        }

        /// <summary>
        /// Returns the backup to use for transfer, or null. It returns nothing while a load is
        /// running or before the first load completes. With no selection a hint is shown. A
        /// selected folder that was deleted from disk is removed, the first remaining entry is
        /// selected and a hint is shown. An unencrypted entry is returned as it is. For an
        /// encrypted one the decrypt window is opened and its view model's result is read once the
        /// call returns. On success a new entry for the decrypted folder is returned; otherwise the
        /// method ends with null.
        /// </summary>
        public BackupDataModel GetSelectiTunesBackup()
        {
            BackupDataModel bakcupModel = BackupCollection.FirstOrDefault(p => p.IsSelected);

            if (!IsLoadingBackupList && isLoadCompleted)
            {
                if (bakcupModel == null)
                {
                    ToolsHelperView.OpenConfirmWindow(
                        LanguageResManager.GetResourceValue("HintMessage_SelectOneiTunesBackup"), ButtonType.Ok, false,
                        "", ImageType.Alert);
                    return null;
                }
                else
                {
                    if (!Directory.Exists(bakcupModel.FolderPath))
                    {
                        // Removing the entry and reselecting happen on the main thread because the
                        // collection is bound to the UI.
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            BackupCollection.Remove(bakcupModel);
                            bakcupModel = BackupCollection.FirstOrDefault();
                            if (bakcupModel != null)
                            {
                                bakcupModel.IsSelected = true;
                            }
                        });
                        ToolsHelperView.OpenConfirmWindow(
                            LanguageResManager.GetResourceValue("HintMessage_SelectBackupNotExists"), ButtonType.Ok,
                            false, "", ImageType.Alert);
                        return null;
                    }
                    else
                    {
                        if (bakcupModel.IsEncrypted)
                        {
                            CrackParaModel pm = new CrackParaModel();
                            pm.IsModel4 = bakcupModel.IsModel4;
                            pm.BackupPath = bakcupModel.FolderPath;
                            pm.IsEncrypted = bakcupModel.IsEncrypted;
                            BackupFileDecrytViewModel bakcupFileDevm =
                                new BackupFileDecrytViewModel(pm, bakcupModel);
                            var backupWin = new BackupFileDecryptView(pm);
                            backupWin.DataContext = bakcupFileDevm;
                            ToolsHelperView.OpenTipsWindow(backupWin, "");
                            if (bakcupFileDevm.isSuccessful && !string.IsNullOrEmpty(bakcupFileDevm.DecryptPath))
                            {
                                // With isUnlock true the decrypted copy stays out of the list and
                                // is not sized, so size and flags are copied from the encrypted
                                // entry. If the list already holds an entry for DecryptPath, that
                                // existing entry is returned and changed instead.
                                var unlockedItem =
                                    CreateBackupList(bakcupFileDevm.DecryptPath, false, true);
                                if (unlockedItem != null)
                                {
                                    unlockedItem.IsEncrypted = false;
                                    unlockedItem.RestoreSize = bakcupModel.RestoreSize;
                                    unlockedItem.BackupSize = bakcupModel.BackupSize;
                                }

                                return unlockedItem;
                            }
                        }
                        else
                        {
                            return bakcupModel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The dialog result is not checked; only a non-empty SelectedPath after the dialog closes
        /// starts a load. The path is passed with isAddPath, so the load runs even during another
        /// one and its backups are inserted at the top of the existing list.
        /// </summary>
        public void SelectBackupPath()
        {
            FolderBrowserDialog openPath = new FolderBrowserDialog();
            string strFilePath = "";
            openPath.SelectedPath = strFilePath;
            openPath.ShowDialog();
            strFilePath = openPath.SelectedPath;
            if (!string.IsNullOrEmpty(strFilePath))
            {
                LogMessager.WriteInfo(string.Format("Select backup path:{0}", strFilePath));
                InitBackupList(strFilePath, true);
            }
        }
    }
}
