/*
 * Loads browser history records from a device's local backup into an observable list that the view
 * binds to, and exports all or selected records to the PC as CSV or HTML. The constructor finds
 * the device through the pod manager, resolves its backup folder, builds the data access object
 * for the device's OS version and calls GetDatas. GetDatas clears the list and opens the backup
 * database, then receives each record through a progress event that adds it on the UI dispatcher.
 * Search filters a cached snapshot of the full list and restores that snapshot when the search
 * text is empty. Export takes its items from GetOperationItems, which also sets the totalCount
 * used for progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;


using SqliteDAO.DeviceData;
using SqliteDAO.Model;

using AndroidTransfer.View;
using AndroidTransfer.Model;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Detail page for browser history: holds the displayed records, the backup status text and the
    /// export and search behaviour that the base detail manager calls.
    /// </summary>
    public class SafariHistoryViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Holds a deferred LINQ query, not a list, so each enumeration re-reads the current
        /// IsSelected flags.
        /// </summary>
        private IEnumerable<SafariHistoryItemModel> _selectTrackList;

        private string currentDeviceBackupPath = "";

        /// <summary>
        /// Snapshot of the full list taken on the first search; null whenever no search is active.
        /// </summary>
        private List<SafariHistoryItemModel> CachesSafariHistory;

        /// <summary>
        /// Kept so that a language change can rebuild the backup tip without reading the backup
        /// date again.
        /// </summary>
        private DateTime backupTime;
        private string _backupProgressTips = "";
        public string BackupProgressTips
        {
            get
            {
                return _backupProgressTips;
            }
            set
            {
                _backupProgressTips = value;
                this.OnPropertyChanged("BackupProgressTips");
            }
        }

        /// <summary>
        /// Created only when the device is found, so it stays null when there is no device.
        /// </summary>
        private SafariHistoryDataDAL safariHistoryDAL;
        private System.Collections.ObjectModel.ObservableCollection<SafariHistoryItemModel> _safariHistoryList = new System.Collections.ObjectModel.ObservableCollection<SafariHistoryItemModel>();
        public System.Collections.ObjectModel.ObservableCollection<SafariHistoryItemModel> SafariHistoryList
        {
            get
            {
                return this._safariHistoryList;
            }
            set
            {
                this._safariHistoryList = value;
                this.OnPropertyChanged("SafariHistoryList");
            }
        }

        private System.Windows.Input.ICommand _importCommand = null;
        /// <summary>
        /// Each get builds a new RelayCommand that calls AddData; the backing field assigned by the
        /// setter is not read here.
        /// </summary>
        public System.Windows.Input.ICommand ImportCommand
        {
            get
            {
				return new RelayCommand((param) =>
				{
					AddData();
                });
            }
            set
            {
                this._importCommand = value;
            }
        }

        public SafariHistoryViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Looks up the connected device by the menu item's serial number; the result may be
            // null.
            _ipod = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(this.menuItemModel.SerialNo);

            // Sets up the empty-state control wired to ImportCommand before any data is loaded.
            this.CreateNoDataControl(this.ImportCommand, null, null, false);

            if (this._ipod != null)
            {
                string deviceID = this._ipod.DeviceInfo.SerialNumberForHashing;
                // Backup path is keyed by the device's hashing serial number; it may come back
                // empty, and GetDatas retries it.
                currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(deviceID);

                // The device's version string is parsed into a Version, so the data access can
                // match the OS version.
                this.safariHistoryDAL = new SafariHistoryDataDAL(new Version(this._ipod.DeviceInfo.Version));
                if (this.safariHistoryDAL != null)
                    this.GetDatas();
            }
            this.menuItemModel.IsBtnEnabled = true;
            // Subscribes to language changes so that BackupProgressTips is re-translated.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(Radio_UpdateLanguageEvent);
        }

        /// <summary>
        /// Picks the same message that GetDatas picked: the backup prompt when the list is empty,
        /// otherwise the formatted last backup time.
        /// </summary>
        private void Radio_UpdateLanguageEvent()
        {
            if (SafariHistoryList == null || SafariHistoryList.Count == 0)
            {
                BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
            }
            else
            {
                BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Loads synchronously. It shows the loading state and disables the tool buttons, then
        /// fills the list through safariHistoryDAL_AnalysisProgressEvent, and restores the UI state
        /// and reports counts even when an exception is logged.
        /// </summary>
        public void GetDatas()
        {
            // Without a running application there is no dispatcher, so nothing is loaded.
            if (Application.Current == null) return;
            // Invoke is synchronous, so the list is empty before any record arrives from the
            // query.
            Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    SafariHistoryList.Clear();
                })
            );

            this.IsDataLoading = Visibility.Visible;
            this.SetDetailToolsBtnEnable(false);
            this.UpdateLoadDataProgress();
            this.menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query safarihistory from backup");
                bool isSucc = false;

                // Second attempt to resolve the path, for the case where the constructor got an
                // empty one.
                if (string.IsNullOrEmpty(this.currentDeviceBackupPath))
                {
                    this.currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(this._ipod.DeviceInfo.SerialNumberForHashing);
                }

                if (!string.IsNullOrEmpty(this.currentDeviceBackupPath))
                {
                    // The query runs only if the backup database opens; otherwise isSucc stays
                    // false and the list remains empty.
                    isSucc = this.safariHistoryDAL.InitNormalDataBase(this.currentDeviceBackupPath);
                }

                //Backup has SafariHistory datas  
                if (isSucc)
                {
                    // The handler is attached only for this query, so repeated loads do not stack
                    // handlers and add records twice.
                    this.safariHistoryDAL.AnalysisProgressEvent += safariHistoryDAL_AnalysisProgressEvent;
                    isSucc = this.safariHistoryDAL.QueryDataBaseData();
                    this.safariHistoryDAL.AnalysisProgressEvent -= safariHistoryDAL_AnalysisProgressEvent;
                }

                if (SafariHistoryList != null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query safarihistory from backup end.count:" + SafariHistoryList.Count.ToString());
                }

                // The empty case shows the no-data overlay and the backup prompt. Otherwise the
                // last backup date goes into the tip, in the format yyyy-MM-dd HH:mm:ss.
                if (SafariHistoryList == null || SafariHistoryList.Count == 0)
                {
                    BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    backupTime = AirBackupManager.Utility.BakcupTools.GetLastBackupDate(this.currentDeviceBackupPath);
                    BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    this.IsHasData = Visibility.Collapsed;

                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device safarihistory Is Error. Exception:" + ex.Message);
            }

            // Runs after the try block, so the menu count is updated even when loading failed.
            this.StatisticalData();

            this.IsDataLoading = Visibility.Collapsed;
            this.SetDetailToolsBtnEnable(true);
            this.LoadComplete();
        }

        /// <summary>
        /// Called once per record during QueryDataBaseData. It wraps the record and converts its
        /// last visit time, then adds it on the UI thread.
        /// </summary>
        private void safariHistoryDAL_AnalysisProgressEvent(SafariHistoryModel safariHistoryModel)
        {
            if (Application.Current == null) return;

            var safariHistoryVM = new SafariHistoryItemModel(safariHistoryModel);
            // The raw LastVisitDate is converted using the device's UTC offset, so the time shown
            // follows the device's time zone.
            safariHistoryVM.LastSafariTime = ToolsHelperView.GetDateTimeFromTimeStamp2001(safariHistoryModel.LastVisitDate, this._ipod.DeviceInfo.TimeZoneOffsetFromUTC);
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                SafariHistoryList.Add(safariHistoryVM);
            })
            );
        }

        /// <summary>
        /// Reports the displayed count as the first value and zero as the second, then shows the
        /// count badge only when CountNumber is positive.
        /// </summary>
        private void StatisticalData()
        {
            int Count1 = SafariHistoryList != null ? SafariHistoryList.Count : 0;
            StatisticalDatas(Count1, 0);

            this.menuItemModel.IsBtnEnabled = true;
            if (this.menuItemModel.CountNumber > 0)
                this.menuItemModel.CountVisibiliy = Visibility.Visible;
        }

        #region Operation
        public override void AddData() { }
        public override void AddToiTunes(bool isAllExport)
        {
        }

        /// <summary>
        /// Resets the transfer counters and gets the items to export, returning early if there are
        /// none. It builds the export generator for the chosen folder and format, then reports the
        /// success count and clears the selection query.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            base.isCreateFloderSuccess = true;
            base.copySize = 0;
            base.totalSize = 0; base.successCount = 0;
            IEnumerable<SafariHistoryItemModel> selectedTracks = GetOperationItems(isAllExport);
            if (selectedTracks == null || selectedTracks.Count() == 0)
                return;

            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", this.menuItemModel.MenuItemName));
            base.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));
            // An empty path means no export folder is available; the count event is raised with
            // -1, -1 and nothing is written.
            string strPath = SingleTransfer.GetInstance().GetExportPath(base.menuItemModel.ItemCategory);
            if (string.IsNullOrEmpty(strPath))
            {
                base.isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }
            this.exportDatas = new ExportSafariGenerateFile();
            this.exportDatas.ExportFolder = strPath;

            this.exportDatas.childSafari = selectedTracks.ToList();
            // Both handlers forward the generator's progress and file names to the base transfer
            // events.
            this.exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            this.exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            // Only the exact format text ".csv" selects CSV; any other value produces HTML.
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.SafariHistory) == ".csv")
            {
                exportDatas.CreateCsvMethod();
            }
            else
            {
                this.exportDatas.CreateHtmlMethod();
            }

            // The success count is read from the generator after the create call returns.
            successCount = this.exportDatas.SuccessCount;

            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", this.successCount, this.menuItemModel.MenuItemName));
            OnTransferCountEvent(this.successCount, this.totalCount);

            this.RecoveryInitStatus();
            _selectTrackList = null;
        }

        /// <summary>
        /// Turns the generator's running success count into a fraction of totalCount; for example,
        /// 3 of 12 items gives 0.25.
        /// </summary>
        private void exportDatas_TransferResultEvent(double successCount)
        {
            double progress = successCount / this.totalCount;
            base.OnTransferProgressEvent(progress);
        }

        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }

        public override void ImportToDevice()
        {
        }
        #endregion

        #region RefreshAndDel
        public void Refresh()
        {
        }

        public bool Delete()
        {
            return false;
        }
        #endregion

        #region Search
        /// <summary>
        /// Counts items whose IsSelected is set, and leaves _selectTrackList holding that query.
        /// </summary>
        public override int GetSelectCount()
        {
            if (this.SafariHistoryList == null || SafariHistoryList.Count == 0)
                return 0;
            _selectTrackList = SafariHistoryList.Where(m => m.IsSelected);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }

        /// <summary>
        /// Returns the items for an operation and sets totalCount from them, or returns null when
        /// the result is empty. In unregistered builds the item count is capped at FreeItems.
        /// </summary>
        private IEnumerable<SafariHistoryItemModel> GetOperationItems(bool isAllItem)
        {
            List<SafariHistoryItemModel> items = null;
            if (isAllItem)
            {
                // Exporting everything is uncapped for registered or free builds. Otherwise, with
                // FreeItems at 20 and 50 records, only the first 20 are taken and IsExceedLimit is
                // set.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister || ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    items = SafariHistoryList.ToList<SafariHistoryItemModel>();
                }
                else
                {
                    ProgramValidTools ProgramValidTools = ProgramValidTools.getInstance();
                    if (this.SafariHistoryList.Count > ProgramValidTools.FreeItems)
                    {
                        ProgramValidTools.IsExceedLimit = true;
                        items = SafariHistoryList.ToList<SafariHistoryItemModel>().GetRange(0, ProgramValidTools.FreeItems);
                    }
                }
            }
            else
            {
                List<SafariHistoryItemModel> selectedTracks = SafariHistoryList.Where(m => m.IsSelected).ToList<SafariHistoryItemModel>();
                if (selectedTracks != null)
                {
                    // For selected items only the registration flag lifts the cap; IsFreeProgram
                    // is not checked on this path.
                    if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        items = selectedTracks;
                    }
                    else
                    {
                        ProgramValidTools ProgramValidTools = ProgramValidTools.getInstance();
                        if (selectedTracks.Count() > ProgramValidTools.FreeItems)
                        {
                            ProgramValidTools.IsExceedLimit = true;
                            items = selectedTracks.GetRange(0, ProgramValidTools.FreeItems);
                        }
                    }
                }
            }

            // totalCount is set here, before export, and exportDatas_TransferResultEvent divides
            // by it.
            if (items != null && items.Count() > 0)
            {
                this.totalCount = items.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo(" Total Count:" + this.totalCount);
                return items;
            }

            return null;
        }

        /// <summary>
        /// Filters by title against the cached full list, so a new search text always starts from
        /// all records and not from the previous result. An empty text puts the cache back and
        /// drops it. Returns whether any rows are shown.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            // The snapshot is taken only when no search is active, so it holds the unfiltered
            // list.
            if (CachesSafariHistory == null)
                CachesSafariHistory = SafariHistoryList.ToList();
            if (Application.Current == null) return false;


            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesSafariHistory != null && CachesSafariHistory.Count() > 0)
                {
                    foreach (SafariHistoryItemModel history in CachesSafariHistory)
                    {
                        // Selection is saved into IsSearchSelected before the list is rebuilt and
                        // written back as each item is re-added, so checks carry over between
                        // searches.
                        history.IsSearchSelected = history.IsSelected;
                    }
                }

                Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        SafariHistoryList.Clear();
                        foreach (SafariHistoryItemModel itemModel in CachesSafariHistory)
                        {
                            itemModel.IsSelected = itemModel.IsSearchSelected;
                            SafariHistoryList.Add(itemModel);
                        }
                        // Dropping the cache means the next search takes a fresh snapshot of the
                        // restored list.
                        CachesSafariHistory.Clear();
                        CachesSafariHistory = null;
                        if (SafariHistoryList.Count > 0)
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                        else
                        {
                            IsHasData = Visibility.Visible;
                        }
                    }));

                return true;
            }

            // Both Title and the search text are lowercased, so matching ignores case.
            string lowerContent = searchContent.ToLower();
            // A title matches when it contains the text anywhere; for example, "news" matches
            // "Daily News Page".
            List<SafariHistoryItemModel> searchHistorys = CachesSafariHistory.FindAll(b => b.Title.ToLower().Contains(lowerContent));
            if (searchHistorys != null && searchHistorys.Count > 0)
            {
                foreach (SafariHistoryItemModel history in searchHistorys)
                {
                    // The same selection save and restore as in the empty-text branch, applied to
                    // the matches only.
                    history.IsSearchSelected = history.IsSelected;
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            SafariHistoryList.Clear();
                            foreach (SafariHistoryItemModel itemModel in searchHistorys)
                            {
                                itemModel.IsSelected = itemModel.IsSearchSelected;
                                SafariHistoryList.Add(itemModel);
                            }
                        }));
                }
            }
            else
            {
                SafariHistoryList.Clear();
            }

            // The no-data overlay follows the displayed count, and the return value reports
            // whether any match is shown.
            if (SafariHistoryList != null && SafariHistoryList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }

            IsHasData = Visibility.Visible;

            return false;
        }

        #endregion

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }


    }
}
