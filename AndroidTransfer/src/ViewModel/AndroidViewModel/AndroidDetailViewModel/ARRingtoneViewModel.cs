/*
 * Presents an Android device's ringtones as a bindable list and runs the operations on them:
 * loading, searching, export to PC or to the AddToiTunes target, staging for a device transfer,
 * import and delete. Loading runs on worker threads, which call `_httpRingtone` synchronously;
 * every change to `RingtoneList` inside a dispatcher call runs on the UI thread. `_httpRingtone`
 * is created only by the first load, so the export, delete and command methods rely on a load
 * having run first. Each transfer resets the shared base counters, lets `GetOperationItems` pick
 * the items and set `totalCount`/`totalSize`, then adds to `successCount` through event handlers.
 * Handlers are attached before a blocking client call and detached after it. Search keeps a full
 * snapshot in `CachesRingtoneList` and swaps filtered or restored items into `RingtoneList`.
 */
using AdHttpCommLibrary.Communicate.Ringtone;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Detail page for the ringtone menu item; `IRefreshAndDel` is met by the public `Refresh` and
    /// `Delete` methods.
    /// </summary>
    public class ARRingtoneViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Backing collection bound to the view; it holds the filtered subset while a search is
        /// active and the full list otherwise.
        /// </summary>
        ObservableCollection<AndroidRingtoneDataModel> ringtoneList = new ObservableCollection<AndroidRingtoneDataModel>();
        public ObservableCollection<AndroidRingtoneDataModel> RingtoneList { get { return ringtoneList;} set { ringtoneList = value; } }
        /// <summary>
        /// Device client shared by load, export, delete and the pause/skip commands; it stays null
        /// until `LoadRingtoneTracks` first runs.
        /// </summary>
        public HttpRingtone _httpRingtone;

        /// <summary>
        /// Raw result of the last device query; it is replaced on every load or refresh.
        /// </summary>
        private List<HttpRingtoneModel> data;
        public ARRingtoneControl viewControl;
        /// <summary>
        /// Snapshot of the full list taken by the first search; null means no search is active, and
        /// a reload resets it so a later search cannot restore stale rows.
        /// </summary>
        public List<AndroidRingtoneDataModel> CachesRingtoneList = null;

        /// <summary>
        /// Tracks chosen in `Delete`, held until the progress window reports it has loaded and the
        /// delete thread consumes them.
        /// </summary>
        private List<HttpRingtoneModel> arRingToneDeleteList = null;

        /// <summary>
        /// Progress window of the current delete; `SetDeleteTip` writes into its named elements.
        /// </summary>
        private DeleteProgressWindow deleteWindow = null;
        /// <summary>
        /// Builds the empty-state control before the first load starts, because `InitRingtoneData`
        /// returns at once and loads on its own thread.
        /// </summary>
        public ARRingtoneViewModel(MenuItemModel menuItem) : base(menuItem)
        {
            CreateNoDataControl();
            InitRingtoneData();
        }

        /// <summary>
        /// Initial load on a background thread; the finally block runs even when loading throws, so
        /// the menu count, the loading indicator and the enabled toolbar buttons are always
        /// restored.
        /// </summary>
        public void InitRingtoneData()
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    UpdateLoadDataProgress();
                    LoadRingtoneTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android Ringtone exception:" + ex.Message);
                }
                finally
                {
                    // The menu badge count comes from whatever reached `RingtoneList`, so a failed
                    // query yields 0 and the empty-state view is shown.
                    menuItemModel.CountNumber = RingtoneList != null ? RingtoneList.Count : 0;
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    menuItemModel.IsLoadComplete = true;
                    IsDataLoading = Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    IsRefreshData = false;
                    menuItemModel.IsBtnEnabled = true;
                    // `Application.Current` can be null while the application shuts down, so the
                    // UI callback is skipped in that case.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (viewControl != null && viewControl._baseCheck != null)
                            {
                                viewControl.CheckSelctAllBoxState();
                            }
                        });
                    }
                }
            });
            thread.Name = "RingtoneThread";
            thread.Start();
        }

        /// <summary>
        /// Called on a worker thread by both `InitRingtoneData` and `Refresh`. It clears the list,
        /// blocks on the device query, and then builds row models on the UI thread. `IsRefreshData`
        /// is reset in both the data and no-data branches, which is what lets the next `Refresh`
        /// run.
        /// </summary>
        private void LoadRingtoneTracks()
        {
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);

            // The client is created once, for the device address in the menu item, and stored in
            // the base `arCommunicate` as well, so base-class operations use the same connection.
            if (_httpRingtone == null)
            {
                _httpRingtone = new HttpRingtone(menuItemModel.IPAddressPort);
                arCommunicate = _httpRingtone;
            }
            if (Application.Current == null)
            {
                return;
            }
            // `Invoke` is synchronous, so the list is already empty before the blocking query
            // starts.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (RingtoneList != null&&RingtoneList.Count > 0)
                {
                    RingtoneList.Clear();
                }
                CachesRingtoneList = null;
            }));
            // Blocking HTTP query on this worker thread; a null or empty result goes to the
            // no-data branch.
            data = _httpRingtone.Query<List<HttpRingtoneModel>>();
            if (data != null && data.Count >= 1)
            {
                LoadDataCount = data.Count;
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // A single default icon instance is shared by every row instead of loading
                        // one per ringtone.
                        BitmapSource image = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Default_Ringtone_Icon")));
                        foreach (HttpRingtoneModel model in data)
                        {
                            AndroidRingtoneDataModel ringToneModel = new AndroidRingtoneDataModel(model);
                            // `Duration` divided by 1000 is formatted as seconds; for example, a
                            // Duration of 215000 passes 215 to `GetTimeString`.
                            ringToneModel.BindTime = ToolsHelperView.GetTimeString(Convert.ToInt64(ringToneModel.Duration / 1000));
                            ringToneModel.RingtoneImage = image;
                            RingtoneList.Add(ringToneModel);
                        }
                        // Runs in the same dispatcher call after every row is added, so the count
                        // and size totals cover the whole list.
                        StatisticalData();
                    }));
                // Because the preceding `Invoke` has completed, the list is fully populated when
                // this check runs.
                if (RingtoneList != null && RingtoneList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
                IsDataLoading = Visibility.Collapsed;
                IsRefreshData = false;
            }
            else
            {
                IsHasData = Visibility.Visible;
                IsDataLoading = Visibility.Collapsed;
                SetDetailToolsBtnEnable(true);
                IsRefreshData = false;
            }
        }

        /// <summary>
        /// Imports local files to the device. The paths come from a drop or from a multi-select
        /// file dialog limited by the category's media filter. Going over the `AddDataCount`
        /// resource only shows a warning and does not trim the selection. The import itself runs in
        /// a transfer view that receives the shared `_httpRingtone`.
        /// </summary>
        public override void AddData()
        {
            string[] fliePathes = null;
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    fliePathes = DropFilePathes;
                }
            }
            else
            {
                string mediaFilter = GetMediaFilter();
                if (string.IsNullOrEmpty(mediaFilter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                fliePathes = ToolsHelperView.FileChooseDialog(mediaFilter, true);
            }

            // An empty selection clears `IsDropImport`, so a later add falls back to the file
            // dialog.
            if (fliePathes == null || fliePathes.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            if (fliePathes.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))));
            }
            LogMessager.WriteInfo(string.Format("Import Android {0} file count:{1}", menuItemModel.ItemCategory, fliePathes.Count()));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidDevice, EventAction.EXPORT, DetailOp.FILE, menuItemModel.ItemCategory.ToString(), fliePathes.Count());
            // The import view model gets the same client this page uses; completion and close are
            // reported back through the two handlers below.
            androidTransferVM = new AndroidImportViewModel(fliePathes, menuItemModel, _httpRingtone);
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);

            AndroidTransferExportControl control = new AndroidTransferExportControl(menuItemModel);
            control.DataContext = androidTransferVM;
            // Only hands the view to the host; the import continues there, and
            // `transferVM_ImportCompletedEvent` reloads this list afterwards.
            OnOpenTransferViewEvent(control);
        }

        /// <summary>
        /// Records the success count, detaches itself, clears any drop state and reloads the device
        /// list so new ringtones appear. The close handler stays attached until the view closes.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidDevice, EventAction.EXPORT_RESULT, DetailOp.FILE, menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
            {
                androidTransferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            }
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            IsDropImport = false;
            Refresh();
        }

        /// <summary>
        /// Detaches the close handler and drops the import view model before asking the host to
        /// close the transfer view.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            if (androidTransferVM != null)
            {
                androidTransferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
                androidTransferVM = null;
            }
            OnCloseTransferViewEvent();
        }

        public string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, true);
        }

        /// <summary>
        /// Transfers the chosen ringtones synchronously through a new `AdRingtoneToiTunes` manager
        /// built on the shared client. Counters are reset first, and `GetOperationItems` then sets
        /// `totalCount`/`totalSize`. An empty selection only reports 100% progress. The final
        /// `successCount` is read from the manager after `ToiTunes` returns.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidRingtoneDataModel> items = GetOperationItems(isAllExport);
            if (items == null || items.Count() == 0)
            {
                OnTransferProgressEvent(100.0);
                return;
            }
            List<HttpRingtoneModel> httpRTModel = new List<HttpRingtoneModel>();
            foreach (AndroidRingtoneDataModel model in items)
            {
                httpRTModel.Add(model.RingtoneTrack);
            }
            adToiTunesManager = new AdRingtoneToiTunes(_httpRingtone);
            // Handlers are attached before the blocking `ToiTunes` call and detached right after
            // it, so one run's events never reach a later run.
            adToiTunesManager.TransferProgressEvent += new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent += new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);
            adToiTunesManager.ConvertProcessEvent += new AdToiTunesBase.ConvertProcessHandler(adToiTunesManager_ConvertProcessEvent);
            adToiTunesManager.ToiTunes(menuItemModel,httpRTModel);
            adToiTunesManager.TransferProgressEvent -= adToiTunesManager_TransferProgressEvent;
            adToiTunesManager.SingleTransferItemEvent -= adToiTunesManager_SingleTransferItemEvent;
            adToiTunesManager.ConvertProcessEvent -= new AdToiTunesBase.ConvertProcessHandler(adToiTunesManager_ConvertProcessEvent);
            successCount = adToiTunesManager.successCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            adToiTunesManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// The manager reports a fraction, and the view expects a percentage; for example, 0.42
        /// becomes 42.
        /// </summary>
        void adToiTunesManager_TransferProgressEvent(double process)
        {
            OnTransferProgressEvent(process * 100);
        }

        void adToiTunesManager_SingleTransferItemEvent(string name)
        {
            OnTransferFileInfoEvent(name);
        }

        private void adToiTunesManager_ConvertProcessEvent(short process)
        {
            OnConvertFileInfoEvent(process);
        }

        /// <summary>
        /// Exports the chosen ringtones to a PC folder: the first dropped path for a drag export,
        /// otherwise the category's default export path. `Export` blocks while the three handlers
        /// relay item names, progress and per-item success into `successCount`. 100% and the final
        /// counts are reported even when no client exists.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidRingtoneDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100.0);
                return;
            }
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidDevice, EventAction.EXPORT, DetailOp.DATA, menuItemModel.ItemCategory.ToString(), exportItems.Count());
            List<HttpRingtoneModel> httpRTModel = new List<HttpRingtoneModel>();
            foreach (AndroidRingtoneDataModel model in exportItems)
            {
                httpRTModel.Add(model.RingtoneTrack);
            }
            DateTime startTime = DateTime.Now;
            string filePath = "";

            if (IsDragExport)
            {
                // The drag flag is cleared at once, so the next export uses the default path
                // unless another drag sets it.
                IsDragExport = false;
                if (DropFilePathes.Length > 0)
                {
                    filePath = DropFilePathes[0];
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }
            if (_httpRingtone != null)
            {
                _httpRingtone.SingleTransferItemEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferItemHandler(_httpRingtone_SingleTransferItemEvent);
                _httpRingtone.TransferProgressEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.TransferProgressHandler(_httpRingtone_TransferProgressEvent);
                _httpRingtone.SingleTransferSuccessEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                string result = _httpRingtone.Export(filePath, httpRTModel);
                LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.",menuItemModel.MenuItemName,result));
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                _httpRingtone.SingleTransferItemEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferItemHandler(_httpRingtone_SingleTransferItemEvent);
                _httpRingtone.TransferProgressEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.TransferProgressHandler(_httpRingtone_TransferProgressEvent);
                _httpRingtone.SingleTransferSuccessEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                // Called after the handlers are detached, at the end of every export run.
                _httpRingtone.DisposeAndroidCommunicate();
            }
            OnTransferProgressEvent(100.0);
            DateTime endTime = DateTime.Now;
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.AndroidDevice, EventAction.EXPORT_RESULT, DetailOp.DATA, menuItemModel.ItemCategory.ToString(), successCount);
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            // `Duration()` makes the result positive whatever the subtraction order; for example,
            // a start at 10.0 s and an end at 12.5 s logs 2.5.
            TimeSpan s1 = new TimeSpan(startTime.Ticks);
            TimeSpan s2 = new TimeSpan(endTime.Ticks);
            TimeSpan ss = s1.Subtract(s2).Duration();
            LogMessager.WriteInfo("Export Time:" + ss.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }

        void _httpRingtone_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        void _httpRingtone_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// Counts checked rows in the visible list, so during a search only the matching rows
        /// count. A `Where` result is never null; the null test never triggers.
        /// </summary>
        public override int GetSelectCount()
        {
            if (RingtoneList == null || RingtoneList.Count == 0)
            {
                return 0;
            }
            IEnumerable<AndroidRingtoneDataModel> query = RingtoneList.Where(m => m.IsSelected == true);
            if (query != null && query.Count() > 0)
            {
                return query.Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Stages the chosen ringtones as files for a transfer to another device. The folder is
        /// `&lt;ExportPath&gt;/Temp/&lt;ItemCategory&gt;`, and the method returns every file path
        /// found in it. If `ExportPath` is empty, no folder is created and an empty list is
        /// returned.
        /// </summary>
        public List<string> GetToDeviceTracks(bool isAllItem)
        {
            List<string> filePathes = new List<string>();
            string recPath = RecoverySingle.CreateInstence().ExportPath;
            string tempPath = "";
            if (!string.IsNullOrEmpty(recPath))//创建临时文件夹
            {
                tempPath = Path.Combine(recPath, "Temp");
                tempPath = Path.Combine(tempPath, menuItemModel.ItemCategory.ToString());
                // Existing files are deleted first, so the folder listing mostly reflects this
                // run.
                if (Directory.Exists(tempPath))
                {
                    ToolsHelperView.DeleteFolderFiles(tempPath);
                }
                // Checked again after the delete step, in case the folder itself no longer exists.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            List<HttpRingtoneModel> httpRTModel = new List<HttpRingtoneModel>();
            IEnumerable<AndroidRingtoneDataModel> items = GetOperationItems(isAllItem);
            if (items != null && items.Count() > 0)
            {
                foreach (AndroidRingtoneDataModel model in items)
                {
                    httpRTModel.Add(model.RingtoneTrack);
                }
            }

            // `Export` still runs when no items were selected; the folder listing then decides
            // what is returned.
            if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
            {
                if (_httpRingtone != null)
                {
                    _httpRingtone.SingleTransferItemEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferItemHandler(adRingtone_SingleTransferItemEvent);
                    _httpRingtone.TransferProgressEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.TransferProgressHandler(adRingtone_TransferProgressEvent);
                    _httpRingtone.SingleTransferSuccessEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    string result=_httpRingtone.Export(tempPath, httpRTModel);
                    // Only these two result codes are logged; any other result is ignored, and the
                    // folder is listed regardless.
                    if (result == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (result == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }
                    _httpRingtone.SingleTransferItemEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferItemHandler(adRingtone_SingleTransferItemEvent);
                    _httpRingtone.TransferProgressEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.TransferProgressHandler(adRingtone_TransferProgressEvent);
                    _httpRingtone.SingleTransferSuccessEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    RecoveryInitStatus();
                    _httpRingtone.DisposeAndroidCommunicate();
                }
                // `Directory.GetFiles` lists only the top level of the temp folder, not
                // subfolders.
                string[] files = Directory.GetFiles(tempPath);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        filePathes.Add(file);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, filePathes.Count));
            return filePathes;
        }

        /// <summary>
        /// Writes the titles of the chosen ringtones to the shared skip collection instead of
        /// transferring them. `GetOperationItems` also updates `totalCount`/`totalSize` and may set
        /// the free-item limit flag.
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            IEnumerable<AndroidRingtoneDataModel> items = GetOperationItems(isAllItem);
            if (items != null && items.Count() > 0)
            {
                foreach (AndroidRingtoneDataModel model in items)
                {
                   ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(model.Title);
                }
            }
        }

        /// <summary>
        /// Shared success handler for export, staging and delete; it adds `count` only on success,
        /// and its `totalCount` parameter hides the field without being used.
        /// </summary>
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
        }

        void adRingtone_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        void adRingtone_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Selects the items for an operation: the whole list, or only the checked rows. An
        /// unregistered copy keeps only the first `FreeItems` items and sets `IsExceedLimit`. A
        /// non-empty result also sets `totalCount` and `totalSize`. The result is null when nothing
        /// qualifies, and the totals are then left as they were.
        /// </summary>
        private IEnumerable<AndroidRingtoneDataModel> GetOperationItems(bool isAllItem)
        {
            List<AndroidRingtoneDataModel> exportItems = null;
            if (isAllItem == true)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools tools = ProgramValidTools.getInstance();
                    if (RingtoneList.Count > tools.FreeItems)
                    {
                        tools.IsExceedLimit = true;
                        // `GetRange` keeps list order; for example, with 25 ringtones and
                        // `FreeItems` = 10, rows 0 to 9 are used.
                        exportItems = RingtoneList.ToList().GetRange(0, tools.FreeItems);
                    }
                    else
                    {
                        exportItems = RingtoneList.ToList();
                    }
                }
                else
                {
                    exportItems = RingtoneList.ToList();
                }
            }
            else
            {
                // `ToList` never returns null, so the null test below always passes; an empty
                // selection reaches the final null return.
                List<AndroidRingtoneDataModel> temp = RingtoneList.ToList().Where(m => m.IsSelected == true).ToList();
                if (temp != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools tools = ProgramValidTools.getInstance();
                        if (temp.Count() > tools.FreeItems)
                        {
                            tools.IsExceedLimit = true;
                            exportItems = temp.GetRange(0, tools.FreeItems);
                        }
                        else
                        {
                            exportItems = temp;
                        }
                    }
                    else
                    {
                        exportItems = temp;
                    }
                }
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                totalCount = exportItems.Count();
                // `totalSize` sums `Size` over only the capped items, so progress based on size
                // matches what is actually sent.
                totalSize = exportItems.Sum(t => t.Size);
                LogMessager.WriteInfo("Andorid ringtone Total Size:" + totalSize + " Total Count:" + totalCount);
                return exportItems;
            }
            return null;
        }

        /// <summary>
        /// Filters the visible list by title. Repeating the same query returns false without any
        /// work. The first query snapshots the full list, so later queries always filter the full
        /// set and never the previous results. An empty query restores the snapshot and ends the
        /// search session. Returns whether anything is visible afterwards.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData)
            {
                return false;
            }
            lastSearchData = searchContent;
            // Only the first search after a load or a restore takes the snapshot; later keystrokes
            // reuse it.
            if (CachesRingtoneList == null)
            {
                CachesRingtoneList = RingtoneList.ToList();
            }

            if (Application.Current == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(searchContent))
            {
                if (CachesRingtoneList != null && CachesRingtoneList.Count > 0)
                {
                    // The row objects are shared between the snapshot and the visible list, so a
                    // check made while filtered is kept when the list is restored.
                    foreach (AndroidRingtoneDataModel model in CachesRingtoneList)
                    {
                        model.IsSearchSelected = model.IsSelected;
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RingtoneList.Clear();
                    foreach (AndroidRingtoneDataModel model in CachesRingtoneList)
                    {
                        model.IsSelected = model.IsSearchSelected;
                        RingtoneList.Add(model);
                    }
                    if (RingtoneList != null && RingtoneList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    // Clearing the snapshot ends the search session, so the next search snapshots
                    // the list as it then stands.
                    CachesRingtoneList = null;
                }));
                return true;
            }

            // Titles are lower-cased and stripped of spaces before matching, so "My Tone" matches
            // "mytone"; searchContent is normalized the same way.
            string normalizedSearch = searchContent.ToLower().Replace(" ", "");
            List<AndroidRingtoneDataModel> contactVMList = CachesRingtoneList.FindAll(b => b.Title.ToLower().Replace(" ", "").Contains(normalizedSearch));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                foreach (AndroidRingtoneDataModel model in contactVMList)
                {
                    model.IsSearchSelected = model.IsSelected;
                }
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        RingtoneList.Clear();
                        foreach (AndroidRingtoneDataModel model in contactVMList)
                        {
                            model.IsSelected = model.IsSearchSelected;
                            RingtoneList.Add(model);
                        }
                    }));
                }
            }
            else
            {
                // No matches: the visible list is emptied, while the snapshot keeps the full set
                // for the next query.
                RingtoneList.Clear();
            }
            if (RingtoneList != null && RingtoneList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
                return false;
            }
        }

        public override void PreViewData()
        {
        }

        /// <summary>
        /// Sends the item name, count and total byte size of the current list to the base summary;
        /// an empty list reports 0 and 0.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int itemCount = 0;
            long itemSize = 0;
            if (RingtoneList != null && RingtoneList.Count > 0)
            {
                itemCount = RingtoneList.Count;
                itemSize = RingtoneList.Sum(t => t.Size);
            }
            StatisticalDatas(itemCount, itemSize);
        }

        /// <summary>
        /// Reloads on a worker thread unless a reload is already running; `LoadRingtoneTracks`
        /// clears `IsRefreshData` at its end. This path skips the menu-count update that
        /// `InitRingtoneData` does in its finally block.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            Thread thread = new Thread(() => { LoadRingtoneTracks(); });
            thread.Name = "AndroidRingToneRefreshThread";
            thread.Start();
        }

        /// <summary>
        /// Deletes only the checked ringtones. The count picks a singular or plural confirmation
        /// message. On confirmation a progress window opens, and the deletion starts when that
        /// window reports it has loaded. With nothing chosen, the message names the empty category
        /// or asks for a selection. Always returns false, since the work finishes asynchronously.
        /// </summary>
        public bool Delete()
        {
            arRingToneDeleteList = GetADData(false);
            if (arRingToneDeleteList != null && arRingToneDeleteList.Count > 0)
            {
                string message = "";
                if (arRingToneDeleteList.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                
                bool isConfirmed = ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO);
                if (isConfirmed)
                {
                    successCount = 0;
                    ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(message, false);
                    // Subscribed before the window is opened, so its load notification reaches the
                    // handler that starts the deletion.
                    deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                    ToolsHelperView.OpenTipsWindow(deleteWindow);
                }
            }
            else if (IsHasData == Visibility.Visible)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)));
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"));
            }
            return false;
        }

        /// <summary>
        /// Unwraps the chosen rows into device models; it returns an empty list, never null, and is
        /// subject to the same free-item cap.
        /// </summary>
        public List<HttpRingtoneModel> GetADData(bool isAllItem)
        {
            List<HttpRingtoneModel> httpRingToneModel = new List<HttpRingtoneModel>();
            IEnumerable<AndroidRingtoneDataModel> items = GetOperationItems(isAllItem);
            if (items != null && items.Count() > 0)
            {
                foreach (AndroidRingtoneDataModel model in items)
                {
                    httpRingToneModel.Add(model.RingtoneTrack);
                }
            }
            return httpRingToneModel;
        }

        /// <summary>
        /// Deletes on a worker thread using the list captured by `Delete`. `successCount` is built
        /// by the success handler, and the progress window then shows the completion tip with that
        /// count. `Refresh` reloads the device list so deleted rows disappear.
        /// </summary>
        private void deleteWindow_LoadSucessEvent()
        {
            Thread thread = new Thread(() =>
            {
                _httpRingtone.SingleTransferSuccessEvent += new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                _httpRingtone.Delete(arRingToneDeleteList);
                _httpRingtone.SingleTransferSuccessEvent -= new AdHttpCommLibrary.Communicate.BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                string tips = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(tips, true);
                Refresh();
            });
            thread.Name = "delete_Music_thread";
            thread.Start();
        }

        /// <summary>
        /// Updates the delete window asynchronously on the UI thread; `successCount` is read when
        /// the callback runs. A success call hides the progress border and shows the completed
        /// count.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                    }
                }
            }));
        }

        public override void MoveToIOSDevice(bool isAll)
        {
           
        }

        /// <summary>
        /// Resumes first, so a paused transfer can wake and see the skip, then forwards the skip to
        /// the device client.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            IsSkip = true;
            if (_httpRingtone != null)
            {
                _httpRingtone.SkipCommand();
            }
        }

        /// <summary>
        /// Sets the shared suspend flag and forwards the pause to the device client.
        /// </summary>
        public override void PauseCommand()
        {
            IsSuspend = true;
            if (_httpRingtone != null)
            {
                _httpRingtone.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the suspend flag, releases any thread waiting on `autoReset`, and resumes the
        /// device client.
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpRingtone != null)
            {
                _httpRingtone.StartCommand();
            }
        }

        /// <summary>
        /// Marks every visible ringtone as skipped; during a search only the matching rows are
        /// recorded.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (RingtoneList != null && RingtoneList.Count > 0)
            {
                foreach (AndroidRingtoneDataModel model in RingtoneList)
                {
                   ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(model.Title);
                }
            }
        }

    }
}
