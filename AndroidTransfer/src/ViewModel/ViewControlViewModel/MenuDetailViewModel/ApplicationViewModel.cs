/*
 * Backs the device's application list view. On construction it finds the connected device by
 * serial number, reads the app export and import settings from the device's config plist, parses
 * the installed app list and fills ApplicationCollection on the UI thread. LoadAppDetailData then
 * fills in icons, sizes and versions on a background thread, and Refresh repeats the whole load.
 * GetSelectCount captures the selection into _selectTrackList, which Delete and the iTunes export
 * read afterwards. Import opens a transfer view, while the iTunes and PC exports run item by item,
 * only for device versions below 8.3.0, and report progress through base class events. Search
 * swaps the visible collection for a filtered subset of a cached full list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.WindowViewModel;
using SyncLibrary;
using SyncLibrary.Applications;
using SyncLibrary.ConfigerPlists;
using SyncLibrary.CPod;
using IPhoneConnector;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// View model for the application menu. It shares state with its base class, including the
    /// device in _ipod, menuItemModel, IsHasData, the transfer counters and the drop-import flags,
    /// and provides Refresh and Delete through IRefreshAndDel.
    /// </summary>
    public class ApplicationViewModel : DetailManagerBase, IRefreshAndDel
    {

        #region propertys
        /// <summary>
        /// Set from the device's AppObject in InitAppData. LoadAppDetailData later calls
        /// LoadDeviceApps on it, and it only does so when a device exists, so the manager has been
        /// set by then.
        /// </summary>
        public AppManager appManager;

        /// <summary>
        /// Serial number copied from the device in InitAppData and used to look the device up again
        /// when reading its config plist.
        /// </summary>
        private string _identify = "";

        /// <summary>
        /// Entries parsed with ParseAppList(false). These are the ones shown in
        /// ApplicationCollection and counted on the menu item, and StatisticalData uses them to
        /// decide whether there is anything to total. LoadAppDetailData replaces this list from its
        /// background thread.
        /// </summary>
        private List<ApplicationEntry> _appEntryList = new List<ApplicationEntry>();
        public List<ApplicationEntry> AppEntryList
        {
            get { return this._appEntryList; }
            set { this._appEntryList = value; }
        }

        /// <summary>
        /// Entries parsed with ParseAppList(true). They are kept here but this view model does not
        /// display them.
        /// </summary>
        private List<ApplicationEntry> _appSystemtEntryList = new List<ApplicationEntry>();
        public List<ApplicationEntry> AppSystemtEntryList
        {
            get { return this._appSystemtEntryList; }
            set { this._appSystemtEntryList = value; }
        }
        /// <summary>
        /// Raises change notification so a bound view picks up the new drag-and-drop setting.
        /// </summary>
        private bool _isAllowFileDrop = true;
        public bool IsAllowFileDrop
        {
            get { return this._isAllowFileDrop; }
            set
            {
                _isAllowFileDrop = value;
                this.OnPropertyChanged("IsAllowFileDrop");
            }
        }
        /// <summary>
        /// Appmodle集合
        /// </summary>
        private ObservableCollection<ApplicationItemModel> _applicationCollection = new ObservableCollection<ApplicationItemModel>();
        /// <summary>
        /// Items bound to the list view. Every change goes through the dispatcher, because an
        /// ObservableCollection bound in WPF must be changed on the UI thread. The setter skips
        /// notification when the same instance is assigned again.
        /// </summary>
        public ObservableCollection<ApplicationItemModel> ApplicationCollection
        {
            get
            {
                return _applicationCollection;
            }
            set
            {
                if (_applicationCollection == value)
                {
                    return;
                }
                _applicationCollection = value;
                this.OnPropertyChanged("ApplicationCollection");
            }
        }

        /// <summary>
        /// Archive types that GetAppConfigInfo reads from the device config plist. If reading
        /// fails, they are reset to the enum default.
        /// </summary>
        public ArchiveTypeEnum ExportToiTunesType;
        public ArchiveTypeEnum ExportToPCType;
        public ArchiveTypeEnum ExportToDeviceType;

        /// <summary>
        /// Lazy query over ApplicationCollection, filtered to selected items and assigned by
        /// GetSelectCount. It is not materialized, so each enumeration re-reads the current
        /// selection. Delete and AddToiTunes read it, and both exports set it to null when they
        /// finish.
        /// </summary>
        public IEnumerable<ApplicationItemModel> _selectTrackList;

        /// <summary>
        /// apps备份缓存
        /// </summary>
        private List<ApplicationItemModel> CachesApps = null;


        /// <summary>
        /// 设置是否仅保留安装包
        /// </summary>
        public bool IsImportJustData = true;

        /// <summary>
        /// 设置是否启用升级覆盖
        /// </summary>
        public bool IsUpgrade = true;

        /// <summary>
        /// 设置是否启用降级覆盖
        /// </summary>
        public bool IsDowngrade = false;

        /// <summary>
        /// Each read builds a new command that starts AddData. The constructor passes it to the
        /// no-data control, so importing stays available while the list is empty.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    AddData();
                });
            }
            set
            {
                _importCommand = value;
            }
        }
        private ICommand _importCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// The device is looked up first because InitAppData reads _ipod. The basic list loads
        /// synchronously here, while icons and detailed sizes wait for LoadAppDetailData.
        /// </summary>
        public ApplicationViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            CreateNoDataControl(ImportCommand);
            InitAppData(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the config before parsing so the export and import settings match this device. If
        /// no device is found, the lists keep their previous contents. LoadAppData still runs so
        /// the no-data panel and totals are updated, and UpdateLoadDataProgress and LoadComplete
        /// bracket the whole load.
        /// </summary>
        private void InitAppData(bool isLoadName)
        {
            this.UpdateLoadDataProgress();
            if (_ipod != null)
            {
                _identify = this._ipod.DeviceInfo.SerialNumber;
                appManager = _ipod.AppObject;

                GetAppConfigInfo(_identify);
                AppEntryList = appManager.ParseAppList(false);
                AppSystemtEntryList = appManager.ParseAppList(true);
            }
            if (AppEntryList != null)
            {
                // The menu count is the number of parsed apps, whatever a later search leaves
                // visible.
                menuItemModel.CountNumber = AppEntryList.Count;
            }
            this.LoadAppData(AppEntryList);
            this.LoadComplete();
        }

        /// <summary>
        /// Returns the file dialog filter for this menu's category. It returns an empty string when
        /// there is no device or its version string is empty.
        /// </summary>
        public string GetAppFilter()
        {
            if (_ipod == null)
            {
                return string.Empty;
            }
            string version = _ipod.DeviceInfo.Version;
            bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
            string filter = string.Empty;
            if (!string.IsNullOrEmpty(version))
            {
                filter = ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, isSupportVideo);
            }
            return filter;
        }

        /// <summary>
        /// Rebuilds ApplicationCollection from the parsed entries. The clear and each add run
        /// through the dispatcher, while the item models are built on the calling thread. A null or
        /// empty list shows the no-data panel and adds nothing.
        /// </summary>
        private void LoadAppData(List<ApplicationEntry> AppDatas)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ApplicationCollection.Count > 0)
                {
                    ApplicationCollection.Clear();
                }
            }));

            if (AppDatas != null)
            {
                if (AppDatas.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            if (AppDatas != null && AppDatas.Count() > 0)
            {
                foreach (var item in AppDatas)
                {
                    ApplicationItemModel appItem = new ApplicationItemModel(item);
                    appItem.AppKey = item.AppKey;
                    appItem.AppName = item.AppName;

                    // Placeholder text shown where a size is zero or less, meaning it is not known
                    // yet. LoadAppDetailData later writes the formatted size over it.
                    string dataloading = LanguageResManager.GetResourceValue("Common_id_1") + "...";

                    // ApplicationSize keeps the raw byte count, which StatisticalData sums through
                    // the entity. AppSize holds the text formatted with two decimals.
                    if (item.AppSize > 0)
                    {
                        appItem.ApplicationSize = item.AppSize;
                        appItem.AppSize = ToolsHelperView.GetFileSizeString(item.AppSize, 2, true);
                    }
                    else
                    {
                        appItem.AppSize = dataloading;
                    }
                    if (item.DocumentSize > 0)
                    {
                        appItem.AppDocumentSize = item.DocumentSize;
                        appItem.DocumentSize = ToolsHelperView.GetFileSizeString(item.DocumentSize, 2, true);
                    }
                    else
                    {
                        appItem.DocumentSize = dataloading;
                    }
                    appItem.Version = item.Version;
                    appItem.MinimumOSVersion = item.MinimumOSVersion;
                    if (item.AppShareOpen)
                    {
                        appItem.AppShareFilesVisibility = Visibility.Visible;
                    }
                    else
                    {
                        appItem.AppShareFilesVisibility = Visibility.Collapsed;
                    }

                    // Icons are built inside the dispatcher call because a WPF bitmap belongs to
                    // the thread that creates it. An entry without icon bytes gets the default
                    // image named in the language resources. Icon bytes that fail to decode leave
                    // AppIcon unset.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (item.AppIcon != null)
                        {
                            BitmapSource bSource = ImageHelper.GetBitMapSource(item.AppIcon);
                            if (bSource != null)
                            {
                                appItem.AppIcon = bSource;
                            }
                        }
                        else
                        {
                            appItem.AppIcon = new BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("DefaultAppImage")));
                        }

                        ApplicationCollection.Add(appItem);
                    }));
                }
            }
            // Totals are computed once every item has been added.
            this.StatisticalData();
        }

        /// <summary>
        /// Fills in icons and details on a background thread and returns at once. StatisticalData
        /// therefore runs before the thread has updated any sizes. No thread starts when the
        /// collection is empty or there is no device.
        /// </summary>
        public void LoadAppDetailData()
        {
            if (ApplicationCollection != null && ApplicationCollection.Count() > 0)
            {
                if (_ipod == null)
                {
                    return;
                }
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    // The icon helper is created once and kept on the device object for later
                    // calls.
                    if (_ipod.AppTools == null)
                    {
                        _ipod.AppTools = new AppInfoTools(_ipod);
                    }
                    if (_ipod.AppTools.OpenAppSpringBoard())
                    {
                        for (int i = 0; i < ApplicationCollection.Count; i++)
                        {
                            // The count is checked again inside the loop because the UI thread can
                            // clear or shrink the collection while this thread runs, for example
                            // through Refresh or a search.
                            if (i >= ApplicationCollection.Count)
                            {
                                break;
                            }
                            var AppItemModel = ApplicationCollection[i];

                            // Items that already hold icon bytes are skipped. When fetched bytes
                            // decode, they are also written back to the underlying entry.
                            if (AppItemModel.IconByte == null)
                            {
                                AppItemModel.IconByte = _ipod.AppTools.GetAppIconData(AppItemModel.AppKey);

                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    BitmapSource bSource = ImageHelper.GetBitMapSource(AppItemModel.IconByte);
                                    if (bSource != null)
                                    {
                                        AppItemModel.ApplicationEntity.AppIcon = AppItemModel.IconByte;
                                        AppItemModel.AppIcon = bSource;
                                    }
                                }));
                            }
                        }
                        // The springboard connection is closed only on the path where it was
                        // opened.
                        _ipod.AppTools.CloseAppSpringBoard();
                    }
                    // Second pass: the app list is reloaded with details and merged into the
                    // existing item objects by AppKey, so those objects and their selection stay
                    // the same. Items with no matching key keep their current text.
                    AppEntryList = appManager.LoadDeviceApps(true);
                    if (AppEntryList != null)
                    {
                        for (int i = 0; i < ApplicationCollection.Count; i++)
                        {
                            if (i >= ApplicationCollection.Count)
                            {
                                break;
                            }
                            var AppItemModel = ApplicationCollection[i];

                            if (AppItemModel != null)
                            {
                                var item = AppEntryList.Find((ApplicationEntry a) =>
                                {
                                    return a.AppKey == AppItemModel.AppKey;
                                });

                                if (item != null)
                                {
                                    AppItemModel.AppSize = ToolsHelperView.GetFileSizeString(item.AppSize, 2, true);
                                    AppItemModel.DocumentSize = ToolsHelperView.GetFileSizeString(item.DocumentSize, 2, true);
                                    AppItemModel.Version = item.Version;
                                    AppItemModel.MinimumOSVersion = item.MinimumOSVersion;
                                    // The view button is enabled only for apps whose share-files
                                    // indicator LoadAppData made visible.
                                    if (AppItemModel.AppShareFilesVisibility == Visibility.Visible)
                                    {
                                        AppItemModel.ViewBtnEnable = true;
                                    }
                                }
                            }
                        }
                    }
                }));
                thread.Name = "LoadAppDetailDataThread";
                thread.Start();
            }
            this.StatisticalData();
        }
        /// <summary>
        /// Reads the export types and import options from the device's app config plist. If the
        /// device can't be found, the current values stay. If reading throws, the error is logged
        /// and the values are reset: the archive types to default and all three import flags to
        /// true.
        /// </summary>
        private void GetAppConfigInfo(string _serialnumber)
        {
            var _cPod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
            if (_cPod != null)
            {
                try
                {
                    AppConfigPlist configPlist = new AppConfigPlist(_cPod);
                    this.ExportToiTunesType = configPlist.AppExportToiTunesType;
                    this.ExportToPCType = configPlist.AppExportToPCType;
                    this.ExportToDeviceType = configPlist.AppExportToDeviceType;

                    this.IsImportJustData = configPlist.IsAppImportJustData;
                    this.IsUpgrade = configPlist.IsAppUpgrade;
                    this.IsDowngrade = configPlist.IsAppDowngrade;
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    // 设置初始值
                    this.ExportToiTunesType = default(ArchiveTypeEnum);
                    this.ExportToPCType = default(ArchiveTypeEnum);
                    this.ExportToDeviceType = default(ArchiveTypeEnum);

                    this.IsImportJustData = true;
                    this.IsUpgrade = true;
                    this.IsDowngrade = true;
                }
            }
        }

        /// <summary>
        /// Reports the item count and total byte size of the listed apps. The check uses
        /// AppEntryList, but the numbers come from ApplicationCollection, so during a search they
        /// cover only the matching items. Example: two listed apps of 100 and 250 bytes give a
        /// count of 2 and a size of 350.
        /// </summary>
        private void StatisticalData()
        {
            int itemCounts = 0;
            long itemSize = 0;
            if (this.AppEntryList != null && this.AppEntryList.Count > 0)
            {
                itemCounts = ApplicationCollection.Count;
                itemSize = ApplicationCollection.Sum((ApplicationItemModel a) =>
                {
                    return a.ApplicationEntity.AppSize;
                });
            }
            else
            {
                itemCounts = 0;
                itemSize = 0;
            }

            this.StatisticalDatas(itemCounts, itemSize);
        }

        /// <summary>
        /// Creates the view model for browsing an app's documents, with file dropping turned off
        /// and the file system view switched to app exploring.
        /// </summary>
        public AppDocBrowseViewModel CreateAppDocBrowseViewModel(ApplicationItemModel appItem, string serialNo)
        {
            AppDocBrowseViewModel viewmodle = new AppDocBrowseViewModel(appItem, serialNo);
            viewmodle.FileSystemViewModel.IsAllowFileDrop = false;
            viewmodle.FileSystemViewModel.IsAppExplore = true;
            return viewmodle;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // Without a running WPF application, nothing is refreshed.
            if (Application.Current == null)
            {
                return;
            }
            // Tool buttons are disabled and the list is cleared on the UI thread before reloading.
            // The buttons come back on once the detail thread has been started, not when it
            // finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetDetailToolsBtnEnable(false);
                if (this.ApplicationCollection != null && this.ApplicationCollection.Count > 0)
                {
                    this.ApplicationCollection.Clear();
                }
            }));

            this.InitAppData(true);
            this.LoadAppDetailData();
            this.SetDetailToolsBtnEnable(true);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns>删除结果提示</returns>
        public bool Delete()
        {
            string strMsg = "";

            // GetSelectCount also refreshes _selectTrackList, which the deletion below reads, so
            // it has to run first.
            int selectCount = GetSelectCount();
            if (selectCount > 0)
            {
                // A single selection uses a different confirmation text than a multiple selection.
                if (selectCount == 1)
                {
                    strMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    strMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(strMsg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    // Each delete creates a new manager. Every removed item is taken out of the
                    // collection through RemoveAppItemEvent, and when the procedure completes,
                    // Refresh reloads the whole list.
                    deleteM = new DeleteDataManager();
                    deleteM.RemoveAppItemEvent += new DeleteDataManager.RemoveAppItemHandler(deleteM_RemoveCollectionEvent);
                    deleteM.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                    // ToList snapshots the selected items, so the manager gets a fixed list even
                    // as removed items leave the collection.
                    deleteM.DeleteAppData(_selectTrackList.ToList());
                }
            }
            else
            {
                // With nothing selected, the message reports that there is no data when the empty
                // panel is showing. Otherwise it asks the user to select items.
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }

            // The result is true whether or not anything was confirmed or deleted.
            return true;
        }
        private DeleteDataManager deleteM;
        private void deleteM_ProcedureCompeleteEvent()
        {
            this.Refresh();
        }
        /// <summary>
        /// Removes a deleted item on the UI thread. It does nothing without a running WPF
        /// application.
        /// </summary>
        private void deleteM_RemoveCollectionEvent(ApplicationItemModel app)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ApplicationCollection.Remove(app);
            }));
        }
        /// <summary>
        /// 导入
        /// </summary>
        public override void AddData()
        {
            // Import needs a device. Files come either from a drag-and-drop, via IsDropImport and
            // DropFilePathes, or from a multi-select file dialog using the apps filter.
            if (this._ipod == null)
            {
                return;
            }
            Version version = new Version(this._ipod.DeviceInfo.Version);
            Version _verCom = new Version("8.3.0");
            string[] files = null;
            if (this.IsDropImport)
            {
                if (this.DropFilePathes != null)
                {
                    files = this.DropFilePathes;
                }
            }
            else
            {
                string filter = ToolsHelperView.GetMediaFilter(MenuItemCategory.Apps);
                if (string.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Apps Filter Error.");
                    return;
                }
                files = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // With no files, the drop flag is cleared so the next import opens the dialog again.
            if (files == null || files.Count() == 0)
            {
                this.IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            // The import runs in its own view model. The two handlers below close its view and
            // refresh the list, and each one detaches itself when called.
            transferVM = new ControlViewModel.ImportViewModel(files, this.menuItemModel.ItemCategory, this._ipod);

            transferVM.ImportCompletedEvent += this.transferVM_ImportCompletedEvent;
            transferVM.CloseExportViewEvent += this.transferVM_CloseExportViewEvent;

            TransferExportControl tView = new TransferExportControl(this.menuItemModel);
            tView.DataContext = this.transferVM;
            this.OnOpenTransferViewEvent(tView);
        }

        /// <summary>
        /// Drops the import view model and closes its view. It detaches only the close handler and
        /// leaves the completion handler to detach itself.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            this.transferVM.CloseExportViewEvent -= this.transferVM_CloseExportViewEvent;
            transferVM = null;
            this.OnCloseTransferViewEvent();
        }
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            // transferVM is null here if the close handler has already run.
            if (transferVM != null)
            {
                transferVM.ImportCompletedEvent -= this.transferVM_ImportCompletedEvent;
            }

            // Clears the dropped paths and the flag so a later import isn't treated as a drop,
            // then reloads the list to show the imported apps.
            if (this.IsDropImport)
            {
                this.DropFilePathes = null;
            }
            this.IsDropImport = false;

            this.Refresh();
        }

        /// <summary>
        /// 导出到iTunes
        /// </summary>
        /// <param name="isAllExport">是否导出所有</param>
        public override void AddToiTunes(bool isAllExport)
        {
            // The counters are reset because the progress handlers for this transfer share them.
            this.copySize = 0;
            this.totalSize = 0;
            this.successCount = 0;

            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            List<ApplicationItemModel> exportItems = null;
            // Exports either all items or the selection last captured by GetSelectCount. Unlike
            // ExportToPC, this path does not go through GetOperationItems, so no item limit
            // applies.
            if (isAllExport)
            {
                exportItems = ApplicationCollection.ToList();
                totalCount = ApplicationCollection.Count;
            }
            else
            {
                exportItems = _selectTrackList.ToList();
                totalCount = _selectTrackList.Count();
            }

            // With nothing to export, progress is reported as complete (1) and the method returns.
            if (exportItems == null || exportItems.Count() == 0)
            {
                this.OnTransferProgressEvent(1);
                return;
            }

            Version version = ToolsHelper.Tool.CommonTools.ConverStringToVersion(this._ipod.DeviceInfo.Version);
            Version _verCom = ToolsHelper.Tool.CommonTools.ConverStringToVersion("8.3.0");
            // Export runs only for device versions below 8.3.0; otherwise only a message is shown.
            // Example: a device reporting 8.2 exports, while one reporting 9.0 gets the message.
            if (version < _verCom)
            {
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress += this.FileSystem_FileCopyProgress;
                }

                ExportToiTunesManager exportManager = new ExportToiTunesManager(menuItemModel);             

                // When CheckDataToiTunes fails, every item is recorded as failed instead of being
                // exported.
                if (exportManager.CheckDataToiTunes())
                {
                    exportManager.TransferFileInfoEvent += new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                    exportManager.AppProgressEvent += new ExportToiTunesManager.AppProgressHandler(exportManager_AppProgressEvent);
                    for (int i = 0; i < exportItems.Count; i++)
                    {
                        var item = exportItems[i];
                        // Once IsSkip is set, each remaining item is recorded as skipped rather
                        // than exported.
                        if (this.IsSkip)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(item.AppName);
                            continue;
                        }
                        CheckSuspendThread();
                        int reuslt = exportManager.ExportAppToiTunes(item.ApplicationEntity, item.AppName, item.AppKey, item.Version);
                        // 磁盘空间不足。直接退出循环。
                        if (reuslt == -39)
                        {
                            // The current item and every later one are recorded as skipped.
                            // Example: with five items and this result on the third, items three
                            // to five are skipped.
                            for (int k = i; k < exportItems.Count(); k++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(exportItems[k].AppName);
                            }
                            break;
                        }
                    }

                    exportManager.TransferFileInfoEvent -= new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                    exportManager.AppProgressEvent -= new ExportToiTunesManager.AppProgressHandler(exportManager_AppProgressEvent);
                }
                else {
                    for (int i = 0; i < exportItems.Count; i++) {
                        ResultDataManager.getInstence().AddFailedToCollection(exportItems[i].AppName);
                    }
                }

                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= this.FileSystem_FileCopyProgress;
                }

                // The success count comes from the manager and the total from the chosen items.
                // RecoveryInitStatus and clearing _selectTrackList then end the transfer state.
                this.OnTransferCountEvent(exportManager.SuccessCount, totalCount);
                RecoveryInitStatus();
                _selectTrackList = null;
                exportManager = null;
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_Device_Edition_Too_high"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }
        private void exportManager_TransferResultEvent(double successCount)
        {
            double pValue = successCount / totalCount;
            this.OnTransferProgressEvent(pValue);
        }

        /// <summary>
        /// 导出到电脑
        /// </summary>
        /// <param name="isAllExport">是否导出所有</param>
        public override void ExportToPC(bool isAllExport)
        {
            // Resets the counters and the folder flag shared with the progress handlers. currCount
            // tracks how many items have been handled, for the per-app progress.
            this.isCreateFloderSuccess = true;
            this.copySize = 0;
            this.totalSize = 0;
            this.successCount = 0;
            this.currCount = 0;

            LogMessager.WriteInfo(string.Format("Transfer {0} to PC start!", menuItemModel.MenuItemName));

            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));

            // GetOperationItems applies the item limit and sets totalCount. It returns null when
            // there is nothing to export.
            List<ApplicationItemModel> exportItems = this.GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                this.OnTransferProgressEvent(1);
                return;
            }

            Version version = ToolsHelper.Tool.CommonTools.ConverStringToVersion(this._ipod.DeviceInfo.Version);
            Version _verCom = ToolsHelper.Tool.CommonTools.ConverStringToVersion("8.3.0");
            if (version < _verCom)
            {
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress += this.FileSystem_FileCopyProgress;
                }
                ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, _ipod);
                // An empty ExportFolder means there is no target folder. The method returns before
                // the export manager handlers are attached, so only the copy progress handler is detached.
                if (string.IsNullOrEmpty(exportManager.ExportFolder))
                {
                    if (_ipod != null)
                    {
                        _ipod.FileSystem.FileCopyProgress -= this.FileSystem_FileCopyProgress;
                    }
                    this.isCreateFloderSuccess = false;
                    this.OnTransferCountEvent(-1, -1); // 为了区别导出成功数的0数据
                    return;
                }

                exportManager.AppProgressEvent += this.exportManager_AppProgressEvent;
                exportManager.TransferFileInfoEvent += this.exportManager_TransferFileInfoEvent;
                for (int i = 0; i < exportItems.Count; i++)
                {
                    // currCount rises before the skip check, so skipped items also advance the
                    // position shown.
                    currCount++;
                    var item = exportItems[i];
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(item.AppName);
                        continue;
                    }
                    CheckSuspendThread();
                    int result = exportManager.ExportAppToPC(item.ApplicationEntity, item.AppName, item.AppKey, item.Version);
                    // 磁盘空间不足。直接退出循环。
                    if (result == -39)
                    {
                        // As in the iTunes export, the current item and all later ones are
                        // recorded as skipped.
                        for (int k = i; k < exportItems.Count(); k++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItems[k].AppName);
                        }
                        break;
                    }
                }
                exportManager.TransferFileInfoEvent -= this.exportManager_TransferFileInfoEvent;
                exportManager.AppProgressEvent -= this.exportManager_AppProgressEvent;
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= this.FileSystem_FileCopyProgress;
                }

                this.OnTransferCountEvent(exportManager.SuccessCount, totalCount);
                RecoveryInitStatus();
                _selectTrackList = null;
                exportManager = null;
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_Device_Edition_Too_high"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to PC end!", menuItemModel.MenuItemName));
        }
        /// <summary>
        /// Turns the manager's value into a fraction by dividing by 100, so 40 becomes 0.4. It
        /// reports that fraction with the current position and the total, for example item 2 of 5.
        /// </summary>
        private void exportManager_AppProgressEvent(long fileLength)
        {
            double pValue = fileLength / 100d;
            this.OnTransferAppProgressEvent(pValue, currCount, totalCount);
        }
        /// <summary>
        /// Passes the name of the file being transferred on to the base class event.
        /// </summary>
        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Adds each copied chunk to copySize and reports copySize divided by totalSize. Example:
        /// with totalSize at 1000, two chunks of 250 bytes give 0.5.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            this.copySize = copySize + byteCopy;
            double pValue = (double)copySize / totalSize;
            this.OnTransferProgressEvent(pValue);
        }

        public override void ImportToDevice()
        {
        }
        /// <summary>
        /// As a side effect, stores the lazy selected-items query in _selectTrackList. Returns how
        /// many items are selected, or 0 when the collection is empty.
        /// </summary>
        public override int GetSelectCount()
        {
            if (ApplicationCollection == null || ApplicationCollection.Count == 0)
            {
                return 0;
            }
            this._selectTrackList = ApplicationCollection.Where(m => m.IsSelected == true);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Picks the items to export and sets totalCount. For all items, the FreeItems cap applies
        /// only when the program is neither registered nor a free program; for a selection, it
        /// applies whenever the program isn't registered. When capped, IsExceedLimit is set and,
        /// for example with FreeItems at 5 and 8 items, the first 5 are returned. Returns null when
        /// nothing is left.
        /// </summary>
        private List<ApplicationItemModel> GetOperationItems(bool isAllItem)
        {
            List<ApplicationItemModel> exportItems = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
                {
                    ProgramValidTools validHelper = ProgramValidTools.getInstance();
                    if (ApplicationCollection.Count > validHelper.FreeItems)
                    {
                        validHelper.IsExceedLimit = true;
                        exportItems = ApplicationCollection.ToList().GetRange(0, validHelper.FreeItems);
                    }
                    else
                    {
                        exportItems = ApplicationCollection.ToList();
                    }
                }
                else
                {
                    exportItems = ApplicationCollection.ToList();
                }
            }
            else
            {
                List<ApplicationItemModel> selectApps = ApplicationCollection.Where(m => m.IsSelected == true).ToList();

                if (selectApps != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validHelper = ProgramValidTools.getInstance();
                        if (selectApps.Count() > validHelper.FreeItems)
                        {
                            validHelper.IsExceedLimit = true;
                            exportItems = selectApps.GetRange(0, validHelper.FreeItems);
                        }
                        else
                        {
                            exportItems = selectApps;
                        }
                    }
                    else
                    {
                        exportItems = selectApps;
                    }
                }
            }

            if (exportItems != null && exportItems.Count() > 0)
            {
                totalCount = exportItems.Count();
                return exportItems.ToList();
            }
            return null;
        }



        /// <summary>
        /// 过滤搜索
        /// </summary>
        /// <param name="searchContent"></param>
        /// <returns></returns>
        public override bool SearchData(string searchContent)
        {
            // The first search snapshots the full list into CachesApps. Later searches filter that
            // snapshot, not the already filtered collection.
            if (this.CachesApps == null)
            {
                this.CachesApps = ApplicationCollection.ToList();
            }

            // Without a running WPF application, the search stops here, after the snapshot has
            // been taken.
            if (Application.Current == null)
            {
                return false;
            }

            // An empty query restores the full list. Selection carries over through
            // IsSearchSelected, so choices made while filtered are kept. The cache is then
            // dropped, so the next search takes a fresh snapshot.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (this.CachesApps != null && this.CachesApps.Count > 0)
                {
                    foreach (ApplicationItemModel appVM in CachesApps)
                    {
                        appVM.IsSearchSelected = appVM.IsSelected;
                    }
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ApplicationCollection.Clear();
                    foreach (ApplicationItemModel appVM in CachesApps)
                    {
                        appVM.IsSelected = appVM.IsSearchSelected;
                        ApplicationCollection.Add(appVM);
                    }

                    this.CachesApps.Clear();
                    this.CachesApps = null;

                    if (this.ApplicationCollection.Count > 0)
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

            // Case-insensitive substring match on the app name: searching "map" matches both
            // "Maps" and "Road Map".
            List<ApplicationItemModel> contactVMList = this.CachesApps.FindAll(b => b.AppName.ToLower().Contains(searchContent.ToLower()));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                foreach (ApplicationItemModel appVM in contactVMList)
                {
                    appVM.IsSearchSelected = appVM.IsSelected;
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ApplicationCollection.Clear();
                        foreach (ApplicationItemModel appVM in contactVMList)
                        {
                            appVM.IsSelected = appVM.IsSearchSelected;
                            ApplicationCollection.Add(appVM);
                        }
                    }));
                }
            }
            else
            {
                ApplicationCollection.Clear();
            }
            // Returns true and hides the no-data panel only when at least one item is shown.
            if (this.ApplicationCollection != null && this.ApplicationCollection.Count > 0)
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

        public override void MoveToIOSDevice(bool isAll)
        {

        }
        #endregion

    }
}
