/*
 * Backs the voice memo page of one connected device. The constructor finds the device by serial
 * number, wraps it in a RecordingFile and loads its recordings into MediaTrackList through the UI
 * dispatcher. Export to the PC or to iTunes first picks items through GetOperationItems, which
 * sets totalCount and totalSize. It then copies them one by one while FileSystem_FileCopyProgress
 * turns the device's copy callbacks into a fraction of totalSize. Delete and the search filter
 * work on the same MediaTrackList the view shows. _selectTrackList is refreshed by GetSelectCount
 * and set to null at the end of each export run, so the selection must be read again before every
 * operation.
 */
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using SyncLibrary;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Recordings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// View model for the voice memo page of one connected iOS device: the recordings its
    /// Recordings.db lists, exported to the PC or the iTunes library, searched and deleted.
    /// </summary>
    public class VoiceMemosViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region variable
        private IPod _ipod;
        /// <summary>
        /// Reads and edits the device's recordings; stays null when no device matched, which makes
        /// InitMediaData return at once.
        /// </summary>
        private RecordingFile _recordingFile;
        private ObservableCollection<TrackModel> _mediaTrackList = new ObservableCollection<TrackModel>();
        /// <summary>
        /// The items marked IsSelected at the last GetSelectCount call; null before that and after
        /// each export run.
        /// </summary>
        private IEnumerable<TrackModel> _selectTrackList;
        /// <summary>
        /// Full list saved when a search starts, so filtering can always return to every item; set
        /// back to null when the search text is cleared.
        /// </summary>
        private List<TrackModel> CachesVoiceMemos;
        /// <summary>
        /// Items handed to the last delete, kept until its completion handler clears them.
        /// </summary>
        private List<TrackModel> deleteTrackList = new List<TrackModel>();
        #endregion

        public ObservableCollection<TrackModel> MediaTrackList
        {
            get { return _mediaTrackList; }
            set { _mediaTrackList = value; OnPropertyChanged("MediaTrackList"); }
        }

        #region constructor
        public VoiceMemosViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            CreateNoDataControl(null);
            // The device is looked up by the menu item's serial number; a device that is not
            // connected gives null, and then no recordings are read.
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (_ipod != null)
            {
                _recordingFile = new RecordingFile(_ipod);
            }
            InitMediaData();
        }
        #endregion

        #region Method
        /// <summary>
        /// Reads the device's recordings into MediaTrackList and updates the counts.
        /// </summary>
        void InitMediaData()
        {
            // Without a device there is nothing to read, and without a running WPF application
            // there is no dispatcher to update the view through.
            if (_recordingFile == null || Application.Current == null)
            {
                return;
            }
            // UI-bound state is changed through the dispatcher because Refresh runs this method on
            // a worker thread; Invoke blocks, so the list is empty before reading starts.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                IsDataLoading = Visibility.Visible;
                SetDetailToolsBtnEnable(false);
                MediaTrackList.Clear();
            }));

            // The device read happens outside the dispatcher calls, so the UI thread is not held
            // while the recordings are read.
            List<Track> recordings = _recordingFile.GetRecordings();
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                foreach (Track t in recordings)
                {
                    TrackModel trackModel = new TrackModel(t);
                    // Names are cleaned with CorrectFileName, and the extension comes from the
                    // file's path on the device.
                    trackModel.Name = ToolsHelper.Tool.Tools.CorrectFileName(trackModel.Name);
                    trackModel.FileExtension = ToolsHelper.Tool.Tools.TryGetExtension(t.FilePath);
                    MediaTrackList.Add(trackModel);
                }
                // IsHasData controls the no-data view, so it is Visible when the list is empty and
                // Collapsed when it has items.
                IsHasData = MediaTrackList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                IsDataLoading = Visibility.Collapsed;
                SetDetailToolsBtnEnable(true);
                StatisticalData();
            }));
            // The menu item's totals come from the raw recordings; for example, three recordings
            // of 1,000, 2,000 and 500 bytes give CountNumber 3 and FileSize 3,500.
            menuItemModel.CountNumber = recordings.Count;
            menuItemModel.FileSize = recordings.Sum(s => s.FileSize.ByteCount);
            LogMessager.WriteInfo(menuItemModel.MenuItemName + ": " + recordings.Count + " items");
            // Runs only after both dispatcher calls have returned, because Invoke is synchronous.
            LoadComplete();
        }

        void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            // Reports the count and the summed ByteCount of whatever the list shows now.
            StatisticalDatas(MediaTrackList.Count, MediaTrackList.Sum(t => t.ByteCount));
        }

        /// <summary>
        /// Returns all items or the selected ones; unregistered copies keep only the first
        /// FreeItems and set IsExceedLimit. Sets totalCount and totalSize for progress.
        /// </summary>
        private List<TrackModel> GetOperationItems(bool isAllItem)
        {
            List<TrackModel> items = null;
            // isAllItem takes every listed item; otherwise the selection is read fresh through
            // GetSelectCount.
            if (isAllItem)
            {
                items = MediaTrackList.ToList();
            }
            else if (GetSelectCount() > 0)
            {
                items = _selectTrackList.ToList();
            }
            // Null rather than an empty list tells the export methods to report full progress and
            // copy nothing.
            if (items == null || items.Count == 0)
            {
                return null;
            }
            // Unregistered copies are capped at FreeItems: with FreeItems 5 and 8 items, only the
            // first 5 are kept and IsExceedLimit is set.
            if (!SoftwareInfo.IsRegister)
            {
                ProgramValidTools pv = ProgramValidTools.getInstance();
                if (items.Count > pv.FreeItems)
                {
                    pv.IsExceedLimit = true;
                    items = items.GetRange(0, pv.FreeItems);
                }
            }
            // The progress handler and the final count event read totalCount and totalSize, so
            // both must be set before copying starts; totalSize sums the tracks' file sizes.
            totalCount = items.Count;
            totalSize = items.Sum(t => t.TrackItem.FileSize.ByteCount);
            LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
            return items;
        }

        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            // copySize accumulates bytes over every file of the run; for example, 30,000 bytes
            // copied of a 120,000-byte total reports 0.25.
            copySize += byteCopy;
            OnTransferProgressEvent((double)copySize / totalSize);
        }
        #endregion

        #region override
        public void Refresh()
        {
            // The read runs on a named worker thread, and InitMediaData marshals its own UI
            // updates.
            Thread tR = new Thread(new ThreadStart(() =>
            {
                InitMediaData();
            }));
            tR.Name = "VoiceMemosRefreshThread";
            tR.Start();
        }

        /// <summary>
        /// Deletes the selected recordings from the device and from its Recordings.db.
        /// </summary>
        public bool Delete()
        {
            // With nothing listed, the no-data message is shown and nothing is deleted.
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            // Called for its side effect of refreshing _selectTrackList from the IsSelected flags.
            GetSelectCount();
            deleteTrackList = _selectTrackList.ToList();
            if (deleteTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            // One item picks the singular confirmation text; more than one picks the plural text.
            string DelConfirmical = LanguageResManager.GetResourceValue(deleteTrackList.Count == 1 ? "MSG_COM_Confirm_Before_Delete_2" : "MSG_COM_Confirm_Before_Delete");
            if (ToolsHelperView.OpenConfirmWindow(DelConfirmical, ButtonType.YesNO, false, "", ImageType.Alert))
            {
                // Recordings are keyed by their database id cast to int, so the ids must be unique
                // or ToDictionary throws.
                Dictionary<int, string> items = deleteTrackList.ToDictionary(t => (int)t.TrackItem.DBId, t => t.TrackItem.FilePath);
                DeleteDataManager deleteM = new DeleteDataManager();
                // The list is reloaded when the manager reports completion, not when this method
                // returns.
                deleteM.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                deleteM.DeleteRecordingFile(items, _recordingFile);
            }
            // Returns true once a selection existed, whether or not the user confirmed the delete.
            return true;
        }

        /// <summary>
        /// Reads the device again once the delete is done, so the list shows what is left.
        /// </summary>
        private void deleteM_ProcedureCompeleteEvent()
        {
            deleteTrackList.Clear();
            InitMediaData();
        }

        /// <summary>
        /// Voice memos are only read and removed here; nothing is added from the PC.
        /// </summary>
        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {
            // The counters are fields shared with the progress handler, so they are reset before
            // every run.
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(String.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            List<TrackModel> items = GetOperationItems(isAllExport);
            if (items == null)
            {
                // Full progress is reported and nothing is copied.
                OnTransferProgressEvent(1.0d); return;
            }
            // Subscribed for this run only and removed after the loop, so a later run does not
            // attach the handler twice.
            _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            ExportToiTunesManager exportiTunesManager = new ExportToiTunesManager(menuItemModel);
            // When CheckDataToiTunes fails, every item is recorded as failed and nothing is
            // copied.
            if (exportiTunesManager.CheckDataToiTunes())
            {
                exportiTunesManager.TransferFileInfoEvent += new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                for (int idx = 0; idx < items.Count; idx++)
                {
                    TrackModel item = items[idx];
                    // Once IsSkip is set, each remaining item is recorded as skipped instead of
                    // exported.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(item.Name); continue;
                    }
                    CheckSuspendThread();
                    // -39: no disk space; this item and the rest are skipped.
                    if (exportiTunesManager.ExportMediaToiTunes(item.TrackItem.FilePath, item.Name, item.FileExtension, item.AlbumName, item.Artist) == -39)
                    {
                        // With five items and a failure at index 2, items 2, 3 and 4 are recorded
                        // with the disk-space reason.
                        for (int n = idx; n < items.Count; n++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(items[n].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }
                exportiTunesManager.TransferFileInfoEvent -= new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            }
            else
            {
                foreach (TrackModel item in items)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(item.Name, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }
            _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            // The success count comes from the manager's own tally, not from this loop.
            successCount = exportiTunesManager.SuccessCount;
            LogMessager.WriteInfo(String.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            // Dropping the selection makes the next operation read it again.
            _selectTrackList = null;
        }

        public override void ExportToPC(bool isAllExport)
        {
            // Assumed true until the export folder check below finds no folder.
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(String.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            List<TrackModel> items = GetOperationItems(isAllExport);
            if (items == null)
            {
                OnTransferProgressEvent(1.0d); return;
            }
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            ExportToPCManager exportpcManager = new ExportToPCManager(menuItemModel, _ipod);
            // An empty export folder sets isCreateFloderSuccess to false and reports -1, -1 as the
            // counts before anything is copied.
            if (string.IsNullOrEmpty(exportpcManager.ExportFolder))
            {
                isCreateFloderSuccess = false; OnTransferCountEvent(-1, -1); return;
            }
            // A drag-and-drop target replaces the default folder, but only when a path was given.
            if (IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath))
            {
                exportpcManager.ExportFolder = DragExportFolderPath;
            }
            _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            exportpcManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            SettingModel settingModel = SettingModel.GetInstance();
            for (int idx = 0; idx < items.Count; idx++)
            {
                TrackModel item = items[idx];
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Name); continue;
                }
                CheckSuspendThread();
                int ret;
                // Keeping the source date needs the track's added date; without it the plain copy
                // is used.
                if (settingModel.IsKeepSourceDate && item.TrackItem.DateAdded != null)
                {
                    ret = exportpcManager.ExportToPCFromDeviceHoldCreateTime(item.TrackItem.FilePath, item.Name, item.FileExtension, item.TrackItem.DateAdded.DateTime);
                }
                else
                {
                    ret = exportpcManager.ExportToPCFromDevice(item.TrackItem.FilePath, item.Name, item.FileExtension);
                }
                // -39: no disk space; this item and the rest are skipped.
                if (ret == -39)
                {
                    for (int n = idx; n < items.Count; n++)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(items[n].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                    }
                    break;
                }
            }
            exportpcManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            // As in the iTunes export, the counts are reported, the state is restored and the
            // selection is dropped.
            successCount = exportpcManager.SuccessCount;
            LogMessager.WriteInfo(String.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
        }

        public override void ImportToDevice()
        {
        }

        public override int GetSelectCount()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                return 0;
            }
            // Recomputed from the IsSelected flags on every call; with an empty list it returns 0
            // without touching _selectTrackList.
            _selectTrackList = MediaTrackList.Where(m => m.IsSelected).ToList();
            return _selectTrackList.Count();
        }

        /// <summary>
        /// Filters the list by name; an empty text restores the full list with its selection.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            // The first search takes a snapshot of the full list, and later searches filter that
            // snapshot rather than the already filtered view.
            if (CachesVoiceMemos == null)
            {
                CachesVoiceMemos = MediaTrackList.ToList();
            }
            if (Application.Current == null)
            {
                return false;
            }
            // Matching is a case-insensitive substring test on Name; for example, "memo" matches
            // "New Memo 3".
            List<TrackModel> shown = string.IsNullOrEmpty(searchContent)
                ? CachesVoiceMemos
                : CachesVoiceMemos.FindAll(b => b.Name.ToLower().Contains(searchContent.ToLower()));
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                MediaTrackList.Clear();
                foreach (TrackModel item in shown)
                {
                    MediaTrackList.Add(item);
                }
                IsHasData = MediaTrackList.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            }));
            // Clearing the text ends the search, so the next search takes a fresh snapshot.
            if (string.IsNullOrEmpty(searchContent))
            {
                CachesVoiceMemos = null;
            }
            // True when at least one item is shown.
            return shown.Count > 0;
        }

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {
        }
        #endregion
    }
}
